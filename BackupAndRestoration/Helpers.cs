using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using static BackupAndRestoration.Globals.Enumeratios;

namespace BackupAndRestoration.Helpers
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static class EpochConverter
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ConvertDateTimeToLong(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static DateTime ConvertLongToDateTime(long seconds)
        {
            return Epoch.AddSeconds(seconds);
        }
    }

    /// <summary>
    /// The highest value each detection has measured, and the process that reached it, for the
    /// component's telemetry.
    /// </summary>
    public static class TelemetryData
    {
        private static readonly Dictionary<TriggerType, KeyValuePair<int, string>> _maxValues = new Dictionary<TriggerType, KeyValuePair<int, string>>();

        public static void SetMaxValue(TriggerType triggerType, int value, string processName)
        {
            lock (_maxValues)
            {
                KeyValuePair<int, string> max;
                if (!_maxValues.TryGetValue(triggerType, out max) || value > max.Key)
                    _maxValues[triggerType] = new KeyValuePair<int, string>(value, processName);
            }
        }
    }

    /// <summary>
    /// The shell folders of each group.
    /// </summary>
    public class ShellFolders
    {
        private static readonly ShellFolders _instance = new ShellFolders();
        private readonly Dictionary<ShellFoldersGroup, List<string>> _paths = new Dictionary<ShellFoldersGroup, List<string>>();

        private ShellFolders()
        {
            Add(ShellFoldersGroup.Documents, Environment.SpecialFolder.MyDocuments);
            Add(ShellFoldersGroup.Pictures, Environment.SpecialFolder.MyPictures);
            Add(ShellFoldersGroup.Music, Environment.SpecialFolder.MyMusic);
            Add(ShellFoldersGroup.Videos, Environment.SpecialFolder.MyVideos);
            Add(ShellFoldersGroup.Desktop, Environment.SpecialFolder.DesktopDirectory);
            IsInitSuccess = true;
        }

        private void Add(ShellFoldersGroup group, Environment.SpecialFolder folder)
        {
            var path = Environment.GetFolderPath(folder);
            _paths[group] = string.IsNullOrEmpty(path) ? new List<string>() : new List<string> { path };
        }

        public static ShellFolders Instance
        {
            get { return _instance; }
        }

        public bool IsInitSuccess { get; private set; }

        /// <summary>
        /// A new list of the group's folders; empty for AnyFolder and Others.
        /// </summary>
        public List<string> GetAllPaths(ShellFoldersGroup group)
        {
            List<string> paths;
            return _paths.TryGetValue(group, out paths) ? new List<string>(paths) : new List<string>();
        }
    }

    public class EnvironmentVariables
    {
        private static readonly EnvironmentVariables _instance = new EnvironmentVariables();

        public static EnvironmentVariables Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Expands %NAME%; with throwIfUnknown a name left unexpanded is an error.
        /// </summary>
        public string ExpandEnvironmentVariables(string path, bool throwIfUnknown)
        {
            var expanded = Environment.ExpandEnvironmentVariables(path);
            if (throwIfUnknown && expanded.IndexOf('%') != expanded.LastIndexOf('%'))
                throw new ArgumentException("Unknown environment variable in " + path);
            return expanded;
        }
    }

    public static class PathHelper
    {
        public static string GetLastFolder(string path)
        {
            return Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>
        /// Creates the folder and the ones above it that are missing; created is the topmost one it
        /// made (null when the folder existed), given the attributes.
        /// </summary>
        public static bool EnsureValidPath(string path, ref string created, FileAttributes attributes)
        {
            try
            {
                var top = new DirectoryInfo(path);
                if (top.Exists)
                    return true;
                while (top.Parent != null && !top.Parent.Exists)
                    top = top.Parent;
                Directory.CreateDirectory(path);
                created = top.FullName;
                File.SetAttributes(created, FileAttributes.Directory | attributes);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryDeleteDirectory(string path)
        {
            try
            {
                EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(path, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class FileHelper
    {
        public static bool TryDeleteFile(string path)
        {
            try
            {
                EPNetUtils.Helper.FileHelper.DeleteFile(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Gives a folder its own icon through desktop.ini.
    /// </summary>
    public class FolderIconHelper
    {
        private readonly string _folder;
        private readonly string _iconFile;

        public FolderIconHelper(string folder, string iconFile)
        {
            _folder = folder;
            _iconFile = iconFile;
        }

        /// <summary>
        /// Writes desktop.ini (unless one exists and overwrite is off); hidden hides it and the icon
        /// file, systemFolder marks the folder so the shell reads it.
        /// </summary>
        public bool SetFolderIcon(bool overwrite, bool hidden, string infoTip, bool systemFolder)
        {
            try
            {
                var ini = Path.Combine(_folder, "desktop.ini");
                if (File.Exists(ini) && !overwrite)
                    return false;
                if (File.Exists(ini))
                    File.SetAttributes(ini, FileAttributes.Normal);
                File.WriteAllText(ini, string.Format("[.ShellClassInfo]\r\nIconResource={0},0\r\nInfoTip={1}\r\n", Path.GetFileName(_iconFile), infoTip), Encoding.Unicode);
                if (hidden)
                {
                    File.SetAttributes(ini, FileAttributes.Hidden | FileAttributes.System);
                    File.SetAttributes(_iconFile, FileAttributes.Hidden | FileAttributes.System);
                }
                if (systemFolder)
                    File.SetAttributes(_folder, File.GetAttributes(_folder) | FileAttributes.System);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// AES with a key and IV derived from the phrase; the result is Base64.
    /// </summary>
    public static class EncryptHelper
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("BackupAndRestoration");

        private static Aes Create(string phrase)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(phrase, Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }

        public static bool TryEncryptString(ref string encrypted, string text, string phrase)
        {
            try
            {
                using (var aes = Create(phrase))
                using (var encryptor = aes.CreateEncryptor())
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    encrypted = Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryDecryptString(ref string text, string encrypted, string phrase)
        {
            try
            {
                using (var aes = Create(phrase))
                using (var decryptor = aes.CreateDecryptor())
                {
                    var bytes = Convert.FromBase64String(encrypted);
                    text = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

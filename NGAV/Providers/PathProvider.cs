/*
 * Builds paths inside the NGAV working folder, creating the folder when first needed;
 * PathInWorkingFolder also creates the target's parent folder. It also resolves the endpoint log
 * location from the common application data folder.
 */
using System;
using System.IO;
using NGAV.Const;

namespace NGAV.Providers
{
    class PathProvider
    {
        public static string GetRandomExePath()
        {
            return GetRandomFilePath(".exe");
        }

        /// <summary>
        /// Path.GetRandomFileName already returns a name with a random extension, such as
        /// "abcd1234.xyz", so the ending is appended after it. No file is created.
        /// </summary>
        public static string GetRandomFilePath(string fileNameEnding)
        {
            return Path.Combine(GetRootDir(), Path.GetRandomFileName() + fileNameEnding);
        }

        public static string GetLogFilePath()
        {
            return Path.Combine(GetRootDir(), Constants.LogFileName);
        }

        /// <summary>
        /// Creates the parent folder of the combined path but not the file itself: "dumps\a.bin"
        /// creates the dumps folder under the working root.
        /// </summary>
        public static string PathInWorkingFolder(string subPath)
        {
            var res = Path.Combine(GetRootDir(), subPath);
            CreateDirectoryIfNeeded(Path.GetDirectoryName(res));
            return res;
        }

        /// <summary>
        /// Skips only the parent-folder check; GetRootDir still creates the root.
        /// </summary>
        public static string PathInWorkingFolderWithoutCheck(string subPath)
        {
            return Path.Combine(GetRootDir(), subPath);
        }

        private static string GetRootDir()
        {
            CreateDirectoryIfNeeded(Constants.NGAVLogWorkingDirectory);
            return Constants.NGAVLogWorkingDirectory;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders. The returned info is
        /// checked, and DirectoryNotFoundException is thrown if it still reports no directory.
        /// </summary>
        public static void CreateDirectoryIfNeeded(string directory)
        {
            if (!Directory.Exists(directory))
            {
                DirectoryInfo di = Directory.CreateDirectory(directory);
                if (!di.Exists)
                {
                    throw new DirectoryNotFoundException();
                }
            }
        }

        public static string GetEfrLogsPath()
        {
            return Path.Combine(GetEndpointLogsDirectory(), Constants.EfrLogName);
        }

        /// <summary>
        /// Unlike GetRootDir, this method never creates the directory.
        /// </summary>
        public static string GetEndpointLogsDirectory()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                Constants.EndpointLogsDirectory);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EPNetUpdater.Entities
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DirTaskXML : FileSystemTask, System.ICloneable
    {
        public override bool Exists()
        {
            return Directory.Exists(this.DestPath);
        }

        public override bool IsExistBySHA1()
        {
            return Exists() && string.Equals(ComputeSHA1(), SHA1, StringComparison.OrdinalIgnoreCase);
        }

        public override string ComputeSHA1()
        {
            return ComputeDirectorySHA1(DestPath);
        }

        public override string ComputeBackupSHA1()
        {
            return ComputeDirectorySHA1(BackupPath);
        }

        public override FileSystemTask CreateInstance()
        {
            return new DirTaskXML();
        }

        public override void Copy()
        {
            EPNetUtils.Helper.DirectoryHelper.CopyAll(SrcPath, DestPath, true);
        }

        public override void RestoreBackup()
        {
            EPNetUtils.Helper.DirectoryHelper.CopyAll(BackupPath, DestPath, true);
        }

        public override void CreateBackup()
        {
            EPNetUtils.Helper.DirectoryHelper.CopyAll(DestPath, BackupPath, true);
        }

        /// <summary>
        /// SHA1 of the folder's relative file names and their SHA1s, in name order.
        /// </summary>
        private static string ComputeDirectorySHA1(string path)
        {
            var root = Path.GetFullPath(path);
            var content = new StringBuilder();
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.OrdinalIgnoreCase))
                content.Append(file.Substring(root.Length).Replace('\\', '/').ToLowerInvariant()).Append(':').Append(EPNetUtils.Helper.HashHelper.ComputeSHA1(file)).Append('\n');
            return SHA1Of(content.ToString());
        }

        private static string SHA1Of(string text)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                return EPNetUtils.Helper.StringHelper.ByteArrayToHexString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        public DirTaskXML()
        {
        }

        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<DirTaskXML>(this, false, true);
        }
    }
}

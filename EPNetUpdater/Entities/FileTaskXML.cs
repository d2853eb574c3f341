namespace EPNetUpdater.Entities
{    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.32990")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileTaskXML : FileSystemTask, System.ICloneable
    {
        
        public override bool Exists()
        {
            return System.IO.File.Exists(this.DestPath);
        }

        public override bool IsExistBySHA1()
        {
            return EPNetUtils.Helper.HashHelper.IsFileExistBySHA1(DestPath, SHA1);
        }

        public override string ComputeSHA1()
        {
            return EPNetUtils.Helper.HashHelper.ComputeSHA1(DestPath);
        }

        public override string ComputeBackupSHA1()
        {
            return EPNetUtils.Helper.HashHelper.ComputeSHA1(BackupPath);
        }

        public override FileSystemTask CreateInstance()
        {
            return new FileTaskXML();
        }

        public override void Copy()
        {
            CopyFile(SrcPath, DestPath);
        }

        public override void RestoreBackup()
        {
            CopyFile(BackupPath, DestPath);
        }

        public override void CreateBackup()
        {
            EPNetUtils.Helper.FileHelper.CopyFile(DestPath, BackupPath);
        }

        private void CopyFile(string src, string dst)
        {
            if (IsInjected)
            {
                EPNetUtils.Helper.FileHelper.ReplaceFile(src, dst, Config.ConfigurationManager.Instance.TempDirectory, true);
            }
            else
                EPNetUtils.Helper.FileHelper.CopyFile(src, dst);
        }

        public FileTaskXML()
        {
           
        }

        public override string ToString()
        {
            return EPNetUtils.Helper.XMLHelper.XMLSerialize<FileTaskXML>(this, false, true);
        }
    }
}

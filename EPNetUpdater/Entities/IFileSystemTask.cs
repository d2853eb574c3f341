namespace EPNetUpdater.Entities
{
    /// <summary>
    /// A file or folder that an update adds, replaces or deletes, with its backup.
    /// </summary>
    public interface IFileSystemTask
    {
        bool Exists();

        bool IsExistBySHA1();

        string ComputeSHA1();

        string ComputeBackupSHA1();

        FileSystemTask CreateInstance();

        void Copy();

        void RestoreBackup();

        void CreateBackup();
    }
}

namespace ZENLAVO.FileLists
{
    /// <summary>
    /// A file of an incident as the file lists show it.
    /// </summary>
    public class FileData
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
    }
}

using System.IO;

namespace EPNetUtils
{
    /// <summary>
    /// A FileSystemWatcher that the caller sets up through Instance and turns on with Start.
    /// </summary>
    public class FileWatcher
    {
        public FileWatcher()
        {
            Instance = new FileSystemWatcher();
        }

        public FileSystemWatcher Instance { get; private set; }

        /// <summary>
        /// Off Windows the folder's backslashes become slashes: the system watches the path as given.
        /// </summary>
        public void Start()
        {
            if (Path.DirectorySeparatorChar == '/')
                Instance.Path = Instance.Path.Replace('\\', '/');
            Instance.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            Instance.EnableRaisingEvents = false;
            Instance.Dispose();
        }
    }
}

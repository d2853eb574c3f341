/*
 * Creates and deletes the updater's folders, whose paths all come from
 * ConfigurationManager.Instance. CreateFolders makes five directories. CleanFolders force-deletes
 * the working, download and backup folders, and deletes the history folder only when the registry
 * holds no update definition version or holds "0".
 */
using System;
using EPNetUpdater.Config;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Helper
{
    public class DirectoryHelper
    {
        private static Type _source = typeof(DirectoryHelper);

        public static void CreateFolders()
        {
            CallbackLogManager.Instance.Debug(_source, "Creating folders");
            // Directory.CreateDirectory does nothing for a folder that already exists, so
            // CreateFolders can be called again without error.
            System.IO.Directory.CreateDirectory(ConfigurationManager.Instance.WorkingDirectory);
            System.IO.Directory.CreateDirectory(ConfigurationManager.Instance.DownloadDirectory);
            System.IO.Directory.CreateDirectory(ConfigurationManager.Instance.HistoryDirectory);
            System.IO.Directory.CreateDirectory(ConfigurationManager.Instance.BackupDirectory);
            System.IO.Directory.CreateDirectory(ConfigurationManager.Instance.TempDirectory);
        }

        public static void CleanFolders()
        {
            CallbackLogManager.Instance.Debug(_source, "Deleting Updater folders");
            // Two passes at most. If any deletion throws, the loop starts again from the working
            // folder. If the second pass also fails, the exception is dropped and the method
            // returns normally.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(ConfigurationManager.Instance.WorkingDirectory, true);
                    EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(ConfigurationManager.Instance.DownloadDirectory, true);
                    EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(ConfigurationManager.Instance.BackupDirectory, true);
                    // The history folder is kept whenever a non-zero version is recorded. A
                    // missing registry value comes back as null and counts as empty here.
                    if (RegistryHelper.GetUpdateDefinitionVersion() == "0" || string.IsNullOrEmpty(RegistryHelper.GetUpdateDefinitionVersion()))
                    {
                        EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(ConfigurationManager.Instance.HistoryDirectory, true);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
        }
    }
}

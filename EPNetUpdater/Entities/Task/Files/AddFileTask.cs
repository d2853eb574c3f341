/*
 * Adds a file through FileTaskXML.Copy, which replaces the file through the configured temp
 * directory when IsInjected is set and does a plain copy otherwise. Rollback has three outcomes:
 * delete the file when there is no backup, skip when the destination already matches the backup,
 * or restore the backup.
 */
using EPNetUtils.Helper;
using System;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Entities.Task.Files
{
    public class AddFileTask : TaskBase
    {
        #region Construction
        public AddFileTask(FileTaskXML fileTask)
        {
            _file = fileTask;
        }
        #endregion

        #region Abstract Methods 
        protected override bool RunInternal()
        {
            try
            {
                _file.Copy();
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task execution, SrcPath:{0} DestPath:{1}, {2}", _file.SrcPath, _file.DestPath, ex.ToString());
                return false;
            }
            return true;
        }

        protected override bool RollBackInternal()
        {
            try
            {
                // A null or empty BackupPath means there is nothing to restore, so the added file
                // at DestPath is deleted.
                if (string.IsNullOrEmpty(_file.BackupPath))
                    FileHelper.DeleteFile(_file.DestPath);
                else
                {
                    // When DestPath and BackupPath have the same SHA1, the file is already in its
                    // earlier state. The skip is logged at error level and still returns true.
                    if (HashHelper.SameFileBySHA1(_file.DestPath, _file.BackupPath))
                    {
                        CallbackLogManager.Instance.ErrorFormat(_source, "skipping rollback for {0}", _file.DestPath);
                    }
                    else
                        _file.RestoreBackup();
                }
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task rollback, BackupPath: {0} DestPath:{1}, {2}", _file.BackupPath, _file.DestPath, ex.ToString());
                return false;
            }
            return true;
        }
        #endregion

        #region Properties
        readonly FileTaskXML _file;
        readonly Type _source = typeof(AddFileTask);
        #endregion
    }
}

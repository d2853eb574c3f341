/*
 * Removes a file as an update step and, on rollback, copies BackupPath back to DestPath unless the
 * two already hash the same. Unlike the add and update tasks, rollback calls FileHelper.CopyFile
 * directly instead of FileTaskXML.RestoreBackup, so the IsInjected replace path is never taken.
 */
using EPNetUtils.Helper;
using System;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Entities.Task.Files
{
    internal class DeleteFileTask : TaskBase
    {
        #region Construction
        public DeleteFileTask(FileTaskXML fileTask)
        {
            _file = fileTask;
        }
        #endregion

        #region Abstract Methods 
        protected override bool RunInternal()
        {
            try
            {                
                // Only DestPath is used; no backup is made here, so the rollback copy depends on
                // BackupPath having been filled beforehand.
                FileHelper.DeleteFile(_file.DestPath);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task execution, DestPath:{0} {1}", _file.DestPath, ex.ToString());
                return false;
            }
            return true;
        }

        protected override bool RollBackInternal()
        {
            try
            {
                // Equal SHA1 hashes mean the file is already back in place. The skip is logged at
                // error level and the rollback still counts as a success.
                if (HashHelper.SameFileBySHA1(_file.DestPath, _file.BackupPath))
                {
                    CallbackLogManager.Instance.ErrorFormat(_source, "skipping rollback for {0}", _file.DestPath);
                }
                else
                    FileHelper.CopyFile(_file.BackupPath, _file.DestPath);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task rollback,  BackupPath: {0} DestPath:{1} {2}", _file.BackupPath, _file.DestPath, ex.ToString());
                return false;
            }
            return true;
        }
        #endregion

        #region Properties
        readonly FileTaskXML _file;
        readonly Type _source = typeof(DeleteFileTask);
        #endregion
    }
}

/*
 * Overwrites a file with its new version through FileTaskXML.Copy. Rollback restores the backup
 * through FileTaskXML.RestoreBackup, which uses the same IsInjected choice between a replace and a
 * plain copy.
 */
using EPNetUtils.Helper;
using System;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Entities.Task.Files
{
    public class UpdateFileTask : TaskBase
    {
        #region Construction
        public UpdateFileTask(FileTaskXML fileTask)
        {
            _file = fileTask;
        }
        #endregion

        #region Abstract Methods 
        protected override bool RunInternal()
        {
            try
            {                
                // Any exception from the copy is caught below, logged with both expanded paths,
                // and turned into a false result.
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
                // If DestPath already hashes the same as BackupPath, restoring would change
                // nothing. The rollback is skipped, logged at debug level, and still reports
                // success.
                if (HashHelper.SameFileBySHA1(_file.DestPath, _file.BackupPath))
                {
                    CallbackLogManager.Instance.DebugFormat(_source,"skipping rollback for {0}", _file.DestPath);
                }
                else
                    _file.RestoreBackup();
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task rollback, DestPath:{0}, {1}", _file.DestPath, ex.ToString());
                return false;
            }
            return true;
        }
        #endregion

        #region Properties

        readonly FileTaskXML _file;
        readonly Type _source = typeof(UpdateFileTask);
        #endregion
    }
}

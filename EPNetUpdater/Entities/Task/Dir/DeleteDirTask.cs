/*
 * Deletes a directory tree as an update step and, on rollback, copies the backup directory back
 * into the destination. Paths come from the wrapped DirTaskXML, whose inherited getters expand
 * environment variables on each read. Any exception becomes a logged error and a false result for
 * TaskBase.
 */
namespace EPNetUpdater.Entities.Task.Dir
{
    using System;
    using EPNetUtils.Helper;
    using EPNetUtils.Helper.Log;

    public class DeleteDirTask : TaskBase
    {
        #region Construction
        public DeleteDirTask(DirTaskXML dirTask)
        {
            _dir = dirTask;
        }
        #endregion

        #region Abstract Methods 
        protected override bool RunInternal()
        {
            try
            {
                // The whole DestPath tree is removed and no backup is taken here, so rollback
                // depends on BackupPath already holding a copy.
                DirectoryHelper.ForceDeleteDirectory(_dir.DestPath, true);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task execution, SrcPath:{0} DestPath:{1}, {2}", _dir.SrcPath, _dir.DestPath, ex.ToString());
                return false;
            }
            return true;
        }

        protected override bool RollBackInternal()
        {
            try
            {
                // Unlike ReplaceDirTask's rollback, nothing is cleared first, and the backup
                // contents are copied straight into DestPath.
                DirectoryHelper.CopyAll(_dir.BackupPath, _dir.DestPath, true);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred during task rollback, DestPath:{0}, {1}", _dir.DestPath, ex.ToString());
                return false;
            }
            return true;
        }
        #endregion

        #region Properties

        readonly DirTaskXML _dir;
        readonly Type _source = typeof(DeleteDirTask);
        #endregion
    }
}

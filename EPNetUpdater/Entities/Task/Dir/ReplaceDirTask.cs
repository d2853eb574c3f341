/*
 * Replaces a directory by clearing the destination and then running the task's own Copy. Rollback
 * clears the destination again and runs RestoreBackup. In both directions any exception is logged
 * with the expanded paths and reported to TaskBase as false.
 */
namespace EPNetUpdater.Entities.Task.Dir
{
    using System;
    using EPNetUtils.Helper;
    using EPNetUtils.Helper.Log;

    public class ReplaceDirTask : TaskBase
    {
        #region Construction
        public ReplaceDirTask(DirTaskXML dirTask)
        {
            _dir = dirTask;
        }
        #endregion

        #region Abstract Methods 
        protected override bool RunInternal()
        {
            try
            {
                // Deleting first keeps the copied contents from mixing with files left over from
                // the old directory.
                DirectoryHelper.ForceDeleteDirectory(_dir.DestPath, true);

                _dir.Copy();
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
                // If this delete throws, RestoreBackup is not attempted and the rollback reports
                // false.
                DirectoryHelper.ForceDeleteDirectory(_dir.DestPath, true);

                _dir.RestoreBackup();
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
        readonly Type _source = typeof(ReplaceDirTask);
        #endregion
    }
}

/*
 * Base for update steps: subclasses supply RunInternal and RollBackInternal, and Run and RollBack
 * record whether each one succeeded.
 */
using System;

namespace EPNetUpdater.Entities.Task
{
    public abstract class TaskBase : ITask
    {
        #region Abstract Methods
        protected abstract bool RunInternal();
        protected abstract bool RollBackInternal();
        readonly Type _source = typeof(TaskBase);
        #endregion

        #region Properties    
        public bool IsRollbackSucceeded { get; private set; }
        public bool IsUpgradeSucceeded { get; private set; }
        #endregion

        #region Methods
        public void Run()
        {
            // This works as a toggle: after a success, a second Run skips RunInternal and sets the
            // flag to false, and a third Run executes it again.
            IsUpgradeSucceeded = !IsUpgradeSucceeded && RunInternal();
        }

        public void RollBack()
        {
            IsRollbackSucceeded = !IsRollbackSucceeded && RollBackInternal();
        }
        #endregion

    }
}

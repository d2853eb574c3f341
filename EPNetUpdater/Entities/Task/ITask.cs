namespace EPNetUpdater.Entities.Task
{
    /// <summary>
    /// One step of an update that can be undone.
    /// </summary>
    public interface ITask
    {
        bool IsUpgradeSucceeded { get; }

        bool IsRollbackSucceeded { get; }

        void Run();

        void RollBack();
    }
}

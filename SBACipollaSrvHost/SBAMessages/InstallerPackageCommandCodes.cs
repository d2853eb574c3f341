namespace SBAMessages
{
    /// <summary>
    /// InstallerProcessExitCode values the updater reports when no exit code of the installer is
    /// known; negative, so they never clash with a real exit code.
    /// </summary>
    public enum InstallerPackageCommandCodes
    {
        eRejectedAsUpgradeInProcess = -1,
        eInstallerExcutionFailed = -2,
        eWillKeepMonitor = -3
    }
}

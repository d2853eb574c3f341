/*
 * Declares the enums that track application protection and activation state, update progress, and
 * the reason an upgrade was started.
 */
namespace ZENLAVO
{
    public enum smApplicationState
    {
        eAS_Unknown,
        eAS_On,
        eAS_DetectionProcess,
        eAS_EncryptedFiles,
        eAS_RepairingProcess,
        eAS_RepairComplete,
        eAS_TreatedSuccess,
        eAS_NoDiskSpace,
        eAS_Off,
        eAS_Off_ServerNotFound,
        eAS_Off_Canceled,
        eAS_RestoringProcess,
        eAS_RestoreComplete,
        eAS_DetectRestartNeeded,
        eAS_ActivationGreen,
        eAS_ActivationRed,
        eAS_ActivateStart,
        eAS_ActivateProcessing,
        eAS_ActivateComplete,
        eAS_ActivateFailed,
        /// <summary>
        /// This is the last member and has no explicit value, so its value is 20, the number of
        /// states listed before it.
        /// </summary>
        eAS_AppStateCount,
    }

    public enum smUpdateState
    {
        eUS_Unknown,
        eUS_Checking,
        eUS_Downloading,
        eUS_Updating,
        eUS_UpToDate,
    }

    public enum eUPDATE_REASON
    {
        Empty,
        Manual_Upgrade,
        Manual_DownloadAndUpgrade,
        Automatic_Upgrade,
    }
}

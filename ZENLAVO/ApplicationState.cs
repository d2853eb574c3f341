/*
 * Static tests that sort an smApplicationState value into groups: off, on, action completed, or
 * ransomware work in progress. No state appears in more than one group, so at most one test is
 * true for a given state. A state named in none of the groups makes all four tests return false.
 */
namespace ZENLAVO
{
    public class ApplicationState
    {
        public static bool IsOffState(smApplicationState state)
        {
            return state == smApplicationState.eAS_Off_Canceled
                || state == smApplicationState.eAS_Off_ServerNotFound
                || state == smApplicationState.eAS_Off
                || state == smApplicationState.eAS_ActivationRed;
        }

        public static bool IsOnState(smApplicationState state)
        {
            return state == smApplicationState.eAS_On
                   || state == smApplicationState.eAS_ActivationGreen;
        }

        public static bool IsActionCompletedState(smApplicationState state)
        {
            return state == smApplicationState.eAS_TreatedSuccess;
        }

        /// <summary>
        /// RestoreComplete counts as in progress here; only TreatedSuccess counts as completed.
        /// </summary>
        public static bool IsProcessingRansomwareState(smApplicationState state)
        {
            return state == smApplicationState.eAS_DetectionProcess
                || state == smApplicationState.eAS_DetectRestartNeeded
                || state == smApplicationState.eAS_EncryptedFiles
                || state == smApplicationState.eAS_NoDiskSpace
                || state == smApplicationState.eAS_RepairingProcess
                || state == smApplicationState.eAS_RestoreComplete
                || state == smApplicationState.eAS_RestoringProcess;
        }
    }
}

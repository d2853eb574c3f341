/*
 * Shared string constants: registry subkey paths and value names for install settings, the
 * database, working-folder and logging-config file names, and the expected code-signer name. The
 * registry paths have no hive prefix, so code that uses them must open them under a base key.
 */
namespace RemediationCommon
{
    public class Constants
    {
        public const string RemediationInstallDirRegistryPath = @"CheckPoint\Endpoint Security\Remediation";
        public const string ReputationInstallDirRegistryPath = @"CheckPoint\Endpoint Security\Reputation";
        public const string TPCommonInstallDirRegistryPath = @"CheckPoint\Endpoint Security\TPCommon";
        public const string DisplayHiddenButtonsRegistryName = @"DisplayHiddenButtons";
        public const string SBAStandaloneRegistryPath = @"CheckPoint\EFR";
        public const string SBAStandaloneRegistryName = @"EFRInstallMode";
        public const string SBAStandaloneRegistryValue = @"Standalone";
        public const string InstallDirRegistryName = @"InstallDir";
        public const string SkipSignatureRegistryName = @"SkipSignatureCheck";
        public const string DbFileName = @"RemediationDB.sdf";
        public const string WorkingFolder = @"Working";
        public const string CPsignature = @"Check Point Software Technologies Ltd.";
        /// <summary>
        /// The %ProgramData% token is left unexpanded here, so callers must expand it, for example
        /// with Environment.ExpandEnvironmentVariables, before using the value as a path.
        /// </summary>
        public const string LogDataPath = @"%ProgramData%\Checkpoint\Endpoint Security\Remediation";
        public const string Log4netFile = @"Log4net.config";
    }
}

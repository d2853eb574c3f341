namespace FRService.Library
{
    /// <summary>
    /// Constants used in File Reputation Service.
    /// </summary>
    public class Constants
    {
        #region Properties

        /// <summary>
        /// Registry subkey under which the shared TPCommon install directory is recorded; the
        /// static FRService constructor passes it to the assembly resolver.
        /// </summary>
        public const string TPCommonInstallDirRegistryPath = @"ExampleVendor\Endpoint Security\TPCommon";

        /// <summary>
        /// The paths below contains variables that will be evaluated only in runtime
        /// to avoid mistakes - do not replace these variables by other values
        /// </summary>
        public const string DataDirectory = "%ProgramData%\\ExampleVendor\\Endpoint Security\\Reputation";
        /// <summary>
        /// Passed to the unhandled-exception helper together with DataDirectory.
        /// </summary>
        public const string ApplicationName = "FileReputationService";

        #endregion
    }
}

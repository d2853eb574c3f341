/*
 * Holds the process-wide IDAF implementation. The single DAFWrapper instance is created eagerly,
 * and Configure sets DAFBridge once, picking NetDAF, CipollaDAF or DummyDAF from the requested
 * type. DAFBridge is null until Configure runs, so callers must configure before using it, and
 * only the first call takes effect. The static helpers read registry values to choose which
 * self-protection rules file path applies to the installed product.
 */
using EPNetUtils.Helper;

namespace EPNetDAF
{
    /// <summary>
    /// Encapsulates IDAF interface and works as factory for IDAF implementations
    /// </summary>
    public class DAFWrapper
    {
        public const string InstallDirRegistryName = "InstallDir";
        public const string InstallDirRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\CheckPoint\Endpoint Security\TPCommon";
        
        /// <summary>
        /// IsSBAStandalone reports standalone only when this value equals
        /// SBAStandaloneRegistryValue; it is read through RegistryHelper.OpenKey_Software_x86.
        /// </summary>
        private const string SBAStandaloneRegistryPath = @"CheckPoint\EFR";
        private const string SBAStandaloneRegistryName = "EFRInstallMode";
        private const string SBAStandaloneRegistryValue = "Standalone";

        /// <summary>
        /// IsZAProduct returns true only when both of these values are present and non-empty.
        /// </summary>
        private const string ZARegistryPath1 = @"Zone Labs\EvnoNia";
        private const string ZARegistryName1 = "CurrentVersion";
        private const string ZARegistryPath2 = @"CheckPoint\EvnoNia\Installed";
        private const string ZARegistryName2 = "Version";
        private const string ZENLAVOSelfProtection = @"\drivers\cposfw.xml";
        private const string ZASelfProtection = @"\CheckPoint\EvnoNia\Data\osfwrules.xml";
        private const string EndpointSelfProtection = @"\drivers\vsconfig.xml";

        /// <summary>
        /// Created when the type is initialized, so Instance needs no locking; only the DAFBridge
        /// assignment is locked.
        /// </summary>
        private static readonly DAFWrapper _instance = new DAFWrapper();
       
        private static object syncRoot = new object();

        #region .Ctor

        private DAFWrapper()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses double-checked locking. The outer null test skips the lock once configured, and the
        /// inner test stops two racing threads from both assigning. The first type wins:
        /// Configure(DAFType.Cipolla) followed by Configure(DAFType.Real) leaves a CipollaDAF in
        /// place. The new bridge is not initialized here, so callers still call InitializeDAF on
        /// it.
        /// </summary>
        public void Configure(DAFType type)
        {
            if (DAFBridge == null)
            {
                lock (syncRoot)
                {
                    if (DAFBridge == null)
                    {
                        switch (type)
                        {
                            case DAFType.Real:
                                DAFBridge = new NetDAF();
                                break;
                            case DAFType.Cipolla:
                                DAFBridge = new CipollaDAF();
                                break;
                            // Any DAFType other than Real or Cipolla gets the no-op DummyDAF.
                            default:
                                DAFBridge = new DummyDAF();
                                break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Properties

        public static DAFWrapper Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Null until Configure runs; set once and not replaced afterwards.
        /// </summary>
        public IDAF DAFBridge { get; private set; }

        #endregion
        #region Static
        /// <summary>
        /// string.Equals here is ordinal and case-sensitive, so only the exact value Standalone
        /// matches. A missing value, a non-string value (the cast throws) or any registry error
        /// yields false.
        /// </summary>
        public static bool IsSBAStandalone()
        {
            try
            {
                string regValue = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(), SBAStandaloneRegistryPath, SBAStandaloneRegistryName);
                return string.Equals(regValue, SBAStandaloneRegistryValue);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception, including a failed cast of a non-string value, counts as not installed.
        /// </summary>
        public static bool IsZAProduct()
        {
            try
            {
                string regValue1 = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(), ZARegistryPath1, ZARegistryName1);
                string regValue2 = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(), ZARegistryPath2, ZARegistryName2);
                return !string.IsNullOrEmpty(regValue1) && !string.IsNullOrEmpty(regValue2);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The standalone check wins over the EvnoNia check. The constants start with a
        /// backslash, so plain concatenation onto the folder path is correct here, whereas
        /// Path.Combine would treat them as rooted.
        /// </summary>
        public static string GetSelfProtectionFileName()
        {
            // When neither check passes, the result is the system folder path followed by
            // \drivers\vsconfig.xml.
            if (IsSBAStandalone())
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + ZENLAVOSelfProtection;
            if (IsZAProduct())
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + ZASelfProtection;
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + EndpointSelfProtection;
        }
        #endregion
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using ZENLAVO.SBA;
using ZENLAVO.Utils;

namespace ZENLAVO
{
    /// <summary>
    /// The tray application: one instance per session; it sets up the settings, the database,
    /// the licence and the telemetry, then the state machine, the main window, the tray and the
    /// connection to the agent. On exit it takes them down in the reverse order.
    /// </summary>
    public partial class App : Application
    {
        public const string APP_ID = "ZENLAVO";
        private const string INSTANCE_MUTEX = "Local\\ZENLAVO_SingleInstance";

        private static Mutex _instanceMutex;
        private static Resourcestore _resources;

        public static CTelemetry TelemSrc { get; private set; }
        public static MainWindow mainWindow { get; private set; }
        public static StateManager StateMgr { get { return StateManager.Instance; } }

        public static string AppName { get { return APP_ID; } }
        public static string PartnerId { get { return OSUtils.GetPartnerId(); } }
        public static string SI { get { return OSUtils.GetSI(); } }
        public static string VersionStr { get { return ZACSCommon.EnvironmentSettings.Common.ApplicationVersionStr; } }
        public static string ZENLAVO_LM_REG_KEY { get { return EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY; } }
        public static bool MonitoringMode { get { return StateManager.Instance.MonitorMode; } }
        public static string ProductName { get { return StateManager.Instance.Settings.ProductName; } }

        private static Resourcestore Resourcestore { get { return _resources ?? (_resources = new Resourcestore()); } }
        public static string LoadString(string id) { return Resourcestore.LoadString(id); }
        public static Icon LoadIcon(string id) { return Resourcestore.LoadIcon(id); }

        /// <summary>
        /// The language the installer chose, unless the user asked to keep the system's.
        /// </summary>
        public CultureInfo GetCulture()
        {
            if (StateManager.Instance.Settings.DoNotForceCulture)
                return null;
            try
            {
                return new CultureInfo(new Registrystore().ForceLanguage);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        public bool ShutdownPermitted()
        {
            return StateManager.Instance.Settings.ShutdownPermitted;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            bool first;
            _instanceMutex = new Mutex(true, INSTANCE_MUTEX, out first);
            if (!first)
            {
                // The running instance shows its window.
                var current = Process.GetCurrentProcess();
                foreach (var other in Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id))
                    OSUtils.SendMessageToProcess(other.Id, (int)OSUtils.WM_ACTIVATE);
                Shutdown();
                return;
            }

            log4net.Config.XmlConfigurator.Configure();
            var settings = EnvironmentSettings.ZENLAVO;
            settings.Configure();
            Logger.Info("ZENLAVO STARTUP: {0}", settings.ApplicationVersionStr);
            var product = new ProductData();
            // A database that cannot be used is deleted by the set-up; the second one starts anew.
            if (!EnvironmentSettings.EnsureDBSetup(product.DeviceGUID, product.BrandID))
                EnvironmentSettings.EnsureDBSetup(product.DeviceGUID, product.BrandID);
            settings.SetLicenseManager();
            TelemSrc = new CTelemetry();
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => CmnTelem.DataLakeManager.SubmitCrash("UnhandledException", args.ExceptionObject as Exception);
            TelemSrc.Submit(TelemSubType.Client_Start);
            // The version that last ran tells a first start (none yet) or an upgrade.
            var stateSettings = StateManager.Instance.Settings;
            if (stateSettings.LastLoadedVersion == null)
                TelemSrc.Submit(TelemSubType.Client_NewInstall);
            else if (stateSettings.CurrentVersion > stateSettings.LastLoadedVersion)
                TelemSrc.Submit(TelemSubType.Client_NewVersion);
            stateSettings.LastLoadedVersion = stateSettings.CurrentVersion;

            var controller = new ARController();
            mainWindow = new MainWindow { DataContext = StateManager.Instance };
            // The window gets its handle, and so its message hook, while it is still hidden.
            new WindowInteropHelper(mainWindow).EnsureHandle();
            TrayModel.Instance.GenerateTray(StateManager.Instance, mainWindow);
            controller.StartAR();
            StateManager.Instance.Start(controller);
            TrayModel.Instance.HideIcon = false;
            ICM.HandleICMPackage();
            ICM.UpdateICMConfig();
            PeriodicSandblastTelemetry.Start();
            if (StateManager.Instance.Settings.NewVersionAvailable)
                mainWindow.ShowUpdateToast();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            PeriodicSandblastTelemetry.Stop();
            TrayModel.Instance.RemoveTray();
            License.LicenseManager.Manager?.Stop();
            Logger.Info("ZENLAVO EXIT");
            base.OnExit(e);
        }
    }
}

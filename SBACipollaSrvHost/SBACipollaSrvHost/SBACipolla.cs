using System;
using System.ServiceModel;
using System.ServiceProcess;
using log4net;
using System.Reflection;
using EPNetUtils.Helper.Log;
using WcfSecuredHelper;
using System.Diagnostics;
using EPNetUtils.Helper.FailureHandling;
using EPNetUtils.Helper;
using System.IO;

namespace SBACipollaSrvHost
{
    /// <summary>
    /// Service that hosts two WCF endpoints over named pipes and installs process-wide crash
    /// handling and logging. The static constructor hooks the unhandled-exception handler and
    /// creates the logger. OnStart opens both hosts, each with the secure behaviour attached, and
    /// OnStop aborts them. The LOG field is also the logger SbaUpdater writes to.
    /// </summary>
    public class SBACipolla : SBAServiceBase
    {


        /// <summary>
        /// Shared with SbaUpdater; reading it from there also triggers this class's static
        /// constructor, so the logger exists before either service writes.
        /// </summary>
        internal static readonly ILog LOG;

        private System.ComponentModel.IContainer components;

        static SBACipolla() {
            // Hooked before the logger is created, so failures during log setup are caught by the
            // crash handler too.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Create the log file path.
            string directoryName = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The log configuration file is looked up next to the executing assembly, whatever the
            // working directory of the service process.
            string logFilePath = System.IO.Path.Combine(directoryName, "SBACipollaSrvHost.log.xml");

            Loghelper.CreateInstance(logFilePath);
            LOG = Loghelper.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Writes a crash text file, an event-log entry and a dump, then always ends with
        /// WriteCrashEventLogAndExit, even when one of the earlier writes throws.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string processName = Process.GetCurrentProcess().MainModule.FileName;
            Exception exceptionObject = e.ExceptionObject as Exception;

            string processNameSuffix = null;

            // A failure in any of the three writes skips the ones after it and is only logged.
            try
            {
                string crashFolderPath = @"C:\ProgramData\CheckPoint\Logs";
                string crashContent = UnhandledExceptionHelper.GetCrashContent(exceptionObject, e.IsTerminating);
                File.AppendAllText(Path.Combine(crashFolderPath, "Cipolla.crash"), String.Format("crashContent: {0} \n Exception: {1}", crashContent, exceptionObject));

                UnhandledExceptionHelper.WriteCrashEventLog(processName, processNameSuffix);

                UnhandledExceptionHelper.WriteCrashDump(crashFolderPath);

            }
            catch (Exception ex)
            {
                LOG.ErrorFormat("An exception occurred in CurrentDomain_UnhandledException - Exception={0}", ex.ToString()); 
            }

            UnhandledExceptionHelper.WriteCrashEventLogAndExit(processNameSuffix, exceptionObject);
        }

        public SBACipolla()
        {
            InitializeComponent();
        }

        private ServiceHost _host1;
        private ServiceHost _host2;

        protected override void OnStart(string[] args)
        {
            LOG.InfoFormat("########## Cipolla Created ########## in Process {0} PID={1}, Version={2} ##########", Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id, Assembly.GetExecutingAssembly().GetName().Version);

            _host1 = new ServiceHost(typeof(CipollaServiceLibrary.Cipolla), new Uri("net.pipe://localhost/Cipolla"));
            // The behaviour is added before Open because a WCF host's description cannot be
            // changed once it is open.
            SecureWcfBehaviourExtension.AddSecureWcfBehaviour(_host1);
            _host1.Open();

            _host2 = new ServiceHost(typeof(CipollaServiceLibrary.CipollaRoot), new Uri("net.pipe://localhost/CipollaRoot"));
            SecureWcfBehaviourExtension.AddSecureWcfBehaviour(_host2);
            // If the first Open throws, the second host is never created and the exception fails
            // the service start.
            _host2.Open();
            
        }

        protected override void OnStop() {
            try
            {

                if (_host1 != null)
                {
                  // Abort tears the host down at once without waiting for calls in progress;
                  // nulling the fields lets OnStop run again without acting twice.
                  _host1.Abort();
                  _host1 = null;
                }

                if (_host2 != null)
                {
                    _host2.Abort();
                    _host2 = null;
                }
            }
            catch (Exception e) {
                LOG.Error(e);
            }

            LOG.InfoFormat("Cipolla Stopped");
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "CpSbaCipolla";
        }
    }
}

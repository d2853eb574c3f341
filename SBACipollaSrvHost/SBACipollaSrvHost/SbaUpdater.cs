/*
 * Service that periodically launches an external updater process with a licence key taken from
 * pushed policy, and on request launches a signed installer package. OnStart arms a one-shot timer
 * whose first tick registers with BladeNavel, fetches the EFR policy and switches to an
 * hours-based interval. After that, SetPolicy changes the interval, destination version and
 * licence, and OnCommandReceived handles installer commands. _IsInUpdaterTimerTick is set for the
 * whole tick, so installer commands are rejected while the updater runs. Starting an installer
 * leaves the timer stopped.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using BladeNavel;
using System.Diagnostics;
using EPNetUtils.Helper;
using System.IO;
using System.Xml.Serialization;
using SBAMessages;
using System.Xml.Linq;

namespace SBACipollaSrvHost
{
    class SbaUpdater : SBAServiceBase, IBladeNavelCallback
    {

        /// <summary>
        /// Fallbacks chosen in OnTimedEvent when the registry value is missing or empty: the first
        /// on a 32-bit OS, the second on a 64-bit one.
        /// </summary>
        public static readonly string DefaultUpdaterPath = @"C:\Program Files\CheckPoint\Endpoint Security\TPCommon\Updater\Updater\EPNetUpdater.exe";
        public static readonly string DefaultUpdaterPath_Win64 = @"C:\Program Files (x86)\CheckPoint\Endpoint Security\TPCommon\Updater\Updater\EPNetUpdater.exe";
        
        public static readonly string InstallPackagePathPrefix = @"C:\ProgramData\Checkpoint\Zenlavo\Data\upgrade";

        /// <summary>
        /// Read on every tick to find the updater executable, so a changed value takes effect on
        /// the next run.
        /// </summary>
        public static readonly string ProtectedUpdaterRegKey = @"CheckPoint\Endpoint Security\TPCommon\Updater";
        public static readonly string ProtectedUpdaterRegValue = "UpdaterExecutePath";


        /// <summary>
        /// Created on the first tick and reset to null when creation fails, so the next tick tries
        /// again; unregistered in OnStop.
        /// </summary>
        private BladeNavel.BladeNavel    _Navel;

        private IContainer  components;

        /// <summary>
        /// The first tick comes 30 s after start; InitializeBladeNavel then replaces the interval
        /// with hours.
        /// </summary>
        private readonly System.Timers.Timer       _Timer = new System.Timers.Timer(30 * 1000);
        /// <summary>
        /// Hours between updater runs, converted to milliseconds in int arithmetic: 6 gives
        /// 21,600,000 ms; 596 hours (2,145,600,000 ms) is the largest value that fits.
        /// </summary>
        private int         _CheckInervalInHours = 6;
        private bool        _AllowTelemetry = true;
        /// <summary>
        /// Set for the whole of OnTimedEvent, including the blocking updater run.
        /// </summary>
        private bool        _IsInUpdaterTimerTick=false;

        /// <summary>
        /// OnTimedEvent runs the updater only when this is non-empty; SetPolicy starts an immediate
        /// run when it first changes from empty to non-empty.
        /// </summary>
        private string      _LicenceKey="";
        private string      _UpdaterExePath;


        /// <summary>
        /// Passed to the updater as -v only when not null or whitespace.
        /// </summary>
        private string      _DestinationVersion;

        public SbaUpdater()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            _Timer.Elapsed += OnTimedEvent;
            // One-shot: each tick re-arms the timer at its end, so ticks never overlap.
            _Timer.AutoReset = false;
            _Timer.Start();
            SBACipolla.LOG.InfoFormat("########## CpSbaUpdater Started ########## in Process {0} PID={1}, Version={2} ##########", Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id, Assembly.GetExecutingAssembly().GetName().Version);
        }


        protected override void OnStop()
        {
            try
            {
                if (_Navel != null)
                {
                    _Navel.SetCallback(null);
                    _Navel.UnregisterBlade();
                    _Navel = null;
                }

                if (_Timer != null)
                {
                    _Timer.Stop();
                    _Timer.Dispose();
                }
            }
            catch (Exception e)
            {
                SBACipolla.LOG.Error(e);
            }


            SBACipolla.LOG.InfoFormat("Updater Stopped");
        }



        /// <summary>
        /// One update cycle: register with the navel if needed, resolve the updater path, run it
        /// when a licence is known, then re-arm the timer.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            _IsInUpdaterTimerTick = true;
            if (_Navel == null)
                InitializeBladeNavel();

            _UpdaterExePath = RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), ProtectedUpdaterRegKey, ProtectedUpdaterRegValue) as String;
            if (String.IsNullOrEmpty(_UpdaterExePath))
            {
                _UpdaterExePath = WowHelper.Is64BitOperatingSystem ? DefaultUpdaterPath_Win64 : DefaultUpdaterPath;
            }

            // NEVER UPGRADE unless you have a valid licence

            if (String.IsNullOrEmpty(_LicenceKey))
            {
                SBACipolla.LOG.Error("Updater: no valid licence");
            }
            else
            {
                RunUpdaterProccess();
            }
            // Because RunUpdaterProccess waits for the updater to exit, the next tick comes one
            // full interval after the updater finishes.
            _Timer.Start();
            _IsInUpdaterTimerTick = false;
        }

        private void InitializeBladeNavel()
        {
            if (_Navel != null)
                throw new Exception("Blade navel already initialized");

            try
            {
                _Navel = new BladeNavel.BladeNavel();
                _Navel.SetCallback(this);
                _Navel.RegisterBlade((int)BladeNavel.BladeIDs.E_BLADE_CIPOLLA);
                // Set before the policy fetch, so an IntervalHours applied by SetPolicy just below
                // overrides the default.
                _Timer.Interval = (_CheckInervalInHours * 3600) * 1000; // in hours

                string policyData = "";
                string policyMetaData = "";
                // GetPolicy fills both strings by ref; a non-zero status routes them through
                // SetPolicy, the same method the navel calls back with later policies.
                int status = _Navel.GetPolicy((int)BladeNavel.PolicyIDs.ePolicyEfrConfig, ref policyData, ref policyMetaData);
                if (status != 0)
                {
                    SetPolicy((int)BladeNavel.PolicyIDs.ePolicyEfrConfig, policyData, policyMetaData);
                }

            }
            catch (Exception e)
            {
                // Any failure, including policy XML that cannot be deserialized, lands here and
                // leaves _Navel null, so the next tick retries creation.
                _Navel = null;
                SBACipolla.LOG.ErrorFormat("Problem with creating navel, {0}", e.Message);
            }

        }

        #region callbacks for blade navel

        /// <summary>
        /// Only the EFR config policy ID is acted on; other IDs are ignored. Deserialization
        /// exceptions propagate to the caller.
        /// </summary>
        public void SetPolicy(int PolicyID, string policyData, string policyMetaData)
        {
            bool isInitialPolicy = false;   

            if ((int)BladeNavel.PolicyIDs.ePolicyEfrConfig == PolicyID)
            {
                SBACipolla.LOG.InfoFormat("Got EFR Policy");
                Updatability efr = EFRPolicy.LoadPolicyFromString(policyData).Updatability;

                if (efr != null)
                {
                    // A change from 6 to 12 hours, for example, sets the interval to 43,200,000
                    // ms.
                    if (efr.IntervalHours.HasValue && (efr.IntervalHours.Value != _CheckInervalInHours))
                    {
                        _CheckInervalInHours = efr.IntervalHours.Value;
                        _Timer.Interval = (_CheckInervalInHours * 3600) * 1000; // in hours
                    }

                    _DestinationVersion = efr.Destination;

                    // True only on the first licence: "" to "ABC" triggers a run; "ABC" to "DEF"
                    // does not.
                    isInitialPolicy = String.IsNullOrEmpty(_LicenceKey) && !String.IsNullOrEmpty(efr.Licence);
                    // Overwritten even with null or empty, so a policy without a licence stops
                    // later ticks from running the updater.
                    _LicenceKey = efr.Licence;
                }
            }


            if (isInitialPolicy)
            {
                SBACipolla.LOG.Debug("Updater: Updated initial policy");
                // Runs a cycle at once instead of waiting up to a full interval for the timer.
                OnTimedEvent(null, null);
            }

        }

        public void OnAskingForInitialStatus()
        {

        }

        public void OnCommandReceived(string CommandXML)
        {

            string messageType = _Navel.GetMessageType(CommandXML);
            // A command whose type cannot be identified is logged and dropped.
            if (messageType == null )
            {
                SBACipolla.LOG.Error("Can't identify  the message");
                return;
            }

            // Only installer commands are handled; every other message type is silently ignored.
            if (messageType == "RunInstallerPackageCommand")
            {
                HandleRunInstallerPackageCommand(CommandXML);
            }


        }

        public void OnIncidentReported(string IncidentXML)
        {

        }

        #endregion

        #region HandleRunInstallerPackageCommand
        private void HandleRunInstallerPackageCommand(string CommandXML)
        {
            InstallerPackageExecutionStatus executionStatus = null;

            // Rejected while a timer tick, and possibly the updater, is running.
            if (_IsInUpdaterTimerTick)
            {
                executionStatus = new InstallerPackageExecutionStatus { InstallerProcessExitCode = (int)InstallerPackageCommandCodes.eRejectedAsUpgradeInProcess };
            }
            else
            {
                // The timer is stopped so no updater run can start during the install; it is
                // restarted only when no process was created (PID 0), so after a launch it stays
                // stopped.
                _Timer.Stop();
                executionStatus = ExecuteInstaller(CommandXML);
                if (executionStatus.InstallerPID == 0) // invalid installer
                 _Timer.Start();
            }

            SBACipolla.LOG.InfoFormat("InstallerPackageExecutionStatus sent, InstallerPID={0}, InstallerProcessExitCode={1}", executionStatus.InstallerPID, executionStatus.InstallerProcessExitCode);

            XmlSerializer executionStatusSerializer = new XmlSerializer(typeof(InstallerPackageExecutionStatus));
            using (StringWriter textWriter = new StringWriter())
            {
                // A status is sent back through the navel in both the rejection case and the
                // execution case.
                executionStatusSerializer.Serialize(textWriter, executionStatus); // This is a blocking call.
                _Navel.SendStatus(textWriter.ToString());
            }
        }

        private InstallerPackageExecutionStatus ExecuteInstaller(string CommandXML)
        {

            RunInstallerPackageCommand command = null;
            // Every early return below reports this installer-execution-failed code with PID 0.
            InstallerPackageExecutionStatus executionStatus = new InstallerPackageExecutionStatus { InstallerProcessExitCode = (int)InstallerPackageCommandCodes.eInstallerExcutionFailed };

            #region Deserialize Command
            try
            {
                XDocument xDocument =  XDocument.Parse(CommandXML);
                // A command without an XML declaration makes Declaration null; the resulting
                // exception is caught below and reported as a failure. Encoding the text with the
                // declared encoding keeps the bytes consistent with the declaration the serializer
                // reads.
                Encoding encoding = Encoding.GetEncoding(xDocument.Document.Declaration.Encoding);
                XmlSerializer commandSerializer = new XmlSerializer(typeof(RunInstallerPackageCommand));
                using (MemoryStream memoryStream = new MemoryStream(encoding.GetBytes(CommandXML)))
                {
                    command = commandSerializer.Deserialize(memoryStream) as RunInstallerPackageCommand;
                }
            }
            catch (Exception ex)
            {
                SBACipolla.LOG.Error("Error in deserialize", ex);
            }

            if (command == null)
            {
                return executionStatus;
            }
            #endregion

            //validate
            if (!File.Exists(command.InstallerPackagePath))
            {
                return executionStatus;
            }

            if (!IsSignedByCP(command.InstallerPackagePath))
            {
                return executionStatus;
            }

            #region Call Installer

            //execute
            Process process = new System.Diagnostics.Process();
            try
            {
                process.StartInfo.FileName = command.InstallerPackagePath;
                process.StartInfo.Arguments = command.InstallerPackageArguments;
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                SBACipolla.LOG.InfoFormat("Execute installer program {0}  with args {1}", process.StartInfo.FileName, process.StartInfo.Arguments ?? "");
                process.Start();
            }
            catch (Exception ex)
            {
                SBACipolla.LOG.ErrorFormat (@"Problem with installer execution -" + ex.Message);
                return executionStatus;
            }
            #endregion

            // Checked right after Start: an installer that already exited reports its exit code;
            // otherwise eWillKeepMonitor is returned with the PID and start time that identify the
            // process.
            executionStatus.InstallerProcessExitCode =  process.HasExited ? process.ExitCode : (int)InstallerPackageCommandCodes.eWillKeepMonitor;
            executionStatus.InstallerPID = process.Id;
            executionStatus.InstallerProcessCreationTime = process.StartTime;

            return executionStatus;
        }

        /// <summary>
        /// Accepts a file only if it has a signing certificate, the certificate's simple name
        /// exactly equals a fixed signer name, and its chain passes the flag check.
        /// </summary>
        private static bool IsSignedByCP(string path)
        {
            //Check Codesign
            var signCertificate = CertificateHelper.GetCertificate(path);

            if (signCertificate == null)
            {
                SBACipolla.LOG.InfoFormat("Failed to get cartificate from {0}", path);
                return false;
            }

            //Case1 - Valid new Certificate signed by CP
            if (signCertificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false) != "Check Point Software Technologies Ltd.")
            {
                SBACipolla.LOG.InfoFormat("Wrong certificate subject name {0}", signCertificate.SubjectName.Name);
                return false;
            }

            //Case2 - check the validation status when buildChain
            var buildResult = CertificateHelper.BuildChain(signCertificate);
            SBACipolla.LOG.DebugFormat("Certificate attributes after buildChain {0}", buildResult.Value);
            // Chain statuses that must not appear: invalid time or signature, untrusted root,
            // incomplete chain, and trust-list problems.
            var unwantedResults =
                System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NotTimeValid |
                System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NotSignatureValid |
                System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot |
                System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.PartialChain |
                System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.CtlNotTimeValid |
                System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.CtlNotSignatureValid |
                System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.CtlNotValidForUsage;
            SBACipolla.LOG.InfoFormat("Certificate attributes unwanted {0}", unwantedResults);

            // CertificateHelper.ValidateByCheckingFlags decides whether the built chain status
            // passes against this set.
            if (!CertificateHelper.ValidateByCheckingFlags(buildResult.Value, unwantedResults))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region run updater

        /// <summary>
        /// Builds a command line such as -k "KEY" -t  -v "1.2" and blocks the timer thread until
        /// the updater exits; start failures are only logged.
        /// </summary>
        private void RunUpdaterProccess()
        {
            Process updaterProccess = new System.Diagnostics.Process();
            updaterProccess.StartInfo.FileName = _UpdaterExePath;
            string quotedLicenceKey = QuoteArgument(_LicenceKey);
            updaterProccess.StartInfo.Arguments = @"-k " + quotedLicenceKey;
            if (_AllowTelemetry)
                updaterProccess.StartInfo.Arguments +=  " -t ";


            if (!StringHelper.IsNullOrWhiteSpace(_DestinationVersion))
                updaterProccess.StartInfo.Arguments +=  " -v " + QuoteArgument(_DestinationVersion);

            updaterProccess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            try
            {
                // The quoted key is replaced with *** so the licence does not reach the log.
                SBACipolla.LOG.InfoFormat("Updater: run with args {0}", updaterProccess.StartInfo.Arguments.Replace(quotedLicenceKey, "***"));
                updaterProccess.Start();
                updaterProccess.WaitForExit();
            }
            catch (Exception ex)
            {
                SBACipolla.LOG.ErrorFormat(@"Problem with updater execution -" + ex.Message);
            }
        }

        /// <summary>
        /// Quotes for the Windows argument parser: backslashes before a quote are doubled plus one
        /// escape, and trailing ones are doubled. a\"b becomes "a\\\"b", C:\dir\ becomes
        /// "C:\dir\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value ?? "")
            {
                if (ch == '\\') { backslashes++; continue; }
                quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(ch);
            }
            // Doubling the trailing backslashes keeps the closing quote from being read as
            // escaped.
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }
        #endregion

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "CpSbaUpdater";
        }



    }

}

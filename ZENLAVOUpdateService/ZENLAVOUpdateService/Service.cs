/*
 * Windows service that waits on a single-instance named pipe and, when a client sends the exact
 * text UPDATE, launches a silent upgrader from a fixed path under CommonApplicationData. OnStart
 * spawns ServiceRequestThread, which creates the pipe and loops CheckForUpdateRequest then
 * ExecuteUpdate while IsRunning holds. ExecuteUpdate keeps the upgrader open and checks its
 * signature, its signer name and that no same-named process runs. It then starts the upgrader
 * without waiting, adding /monitor when the registry partnerId is ZAMM. OnStop clears IsRunning
 * and closes the pipe to break the blocked wait.
 */
using System;
using System.ServiceProcess;
using System.IO.Pipes;
using System.Security.Principal;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using ZENLAVO.Utils;
using System.Management;
using System.Linq;
using Microsoft.Win32;

namespace ZENLAVOUpdateService {
    public class ZENLAVOUpdateService : ServiceBase {

        /// <summary>
        /// Compared with Equals, so the signer's simple name must match exactly, including case.
        /// </summary>
        private static readonly string CPSignerName = "WeldeVel Software Technologies Ltd.";
        private static readonly string UpdaterFullPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Weldevel\\Zenlavo\\Data\\upgrade\\UpgradeZenlavo.exe";
        /// <summary>
        /// Full key path including the hive, the form Registry.GetValue expects; the getters below
        /// re-read the registry on every access.
        /// </summary>
        private static readonly string ZENLAVO_LM_REG_KEY = @"HKEY_LOCAL_MACHINE\Software\WeldeVel\Zenlavo";
        private NamedPipeServerStream PipeStream { get; set;}
        private Thread RequestThread { get; set;}
        private bool IsRunning { get; set; }
        /// <summary>
        /// Null when the key or the value is missing; a non-string value would make the cast throw.
        /// </summary>
        private static string PartnerId {
            get {
                return (string)Registry.GetValue(ZENLAVO_LM_REG_KEY, "partnerId", null);
            }
        }
        private static string ThisVersionStr {
            get {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return fileVersionInfo.FileVersion.ToString();
            }
        }
        /// <summary>
        /// Falls back to 0.0.0 only when the value is absent. An unparsable string such as "abc"
        /// makes TryParse set version to null, so the getter then returns null, while "1.2.3"
        /// parses normally.
        /// </summary>
        private static Version CurrentZENLAVOVersion {
            get {
                string ZenlavoVersionStr = (string)Registry.GetValue(ZENLAVO_LM_REG_KEY, "Version", null);
                Version version = new Version(0, 0, 0);

                // Failed to find version in registry
                if (ZenlavoVersionStr == null) {
                    Logger.Warning("Could not find ZENLAVO version in registry!");
                    return version;
                }

                if (!Version.TryParse(ZenlavoVersionStr, out version)) {
                    Logger.Warning("Could not parse ZENLAVO version string found in registry: {0}",
                        ZenlavoVersionStr);
                }

                return version;
            }
        }
        /// <summary>
        /// Reads the upgrader's file version; only a missing file yields 0.0.0, while a missing or
        /// malformed FileVersion string throws out of the getter.
        /// </summary>
        private static Version ZENLAVOUpgradeVersion {
            get {
                Version version = new Version(0, 0, 0);
                try {
                    FileVersionInfo ZenlavoUpgradeVersionStr = FileVersionInfo.GetVersionInfo(UpdaterFullPath);
                    version = new Version(ZenlavoUpgradeVersionStr.FileVersion);
                } catch (FileNotFoundException) {
                    Logger.Warning("Could not get upgrade version since upgrader file does not exist.");
                }

                return version;
            }
        }
        /// <summary>
        /// Asks WMI for the machine's console user; First throws if the query returns no row.
        /// </summary>
        private static string CurrentUser {
            get {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
                ManagementObjectCollection queryCollection = query.Get();
                return (string)queryCollection.Cast<ManagementBaseObject>().First()["UserName"];
            }
        }

        public ZENLAVOUpdateService() {
            InitializeComponent();
        }

        /// <summary>
        /// Work moves to a separate thread so OnStart returns promptly to the service control
        /// manager.
        /// </summary>
        protected override void OnStart(string[] args) {
            Logger.Info("Starting ZENLAVOUpdateService");
            IsRunning = true;
            RequestThread = new Thread(() => ServiceRequestThread());
            RequestThread.Start();
        }

        protected override void OnStop() {
            Logger.Info("Stopping ZENLAVOUpdateService");

            // IsRunning is cleared before the pipe is closed, so when the blocked wait fails and
            // CheckForUpdateRequest returns false, the loop sees false and ends.
            IsRunning = false;
            PipeStream.Close();

            // Cleanup thread, we really hope it ends gracefully
            if (!RequestThread.Join(THREAD_TIMEOUT)) {
                Logger.Warning("Timeout occured while waiting for request thread to join. Aborting thread...");
                // Reached when the thread has not ended within THREAD_TIMEOUT milliseconds (1000).
                RequestThread.Abort();
            }
        }

        private void ServiceRequestThread() {
            Logger.Info("Beginning request thread to listen for incoming requests");
            Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_Startup);

            // Grants read and write on the pipe to any authenticated user; the ACL is applied only
            // on Windows.
            PipeSecurity pipeSecurity = new PipeSecurity();
            PipeAccessRule accessRule = new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                PipeAccessRights.ReadWrite,
                System.Security.AccessControl.AccessControlType.Allow);
            pipeSecurity.AddAccessRule(accessRule);

            // Only one server instance is allowed (max instances 1), so a second client waits
            // until this one is disconnected. Message mode and pipe ACLs are Windows-only; elsewhere
            // the pipe is a byte stream that only this user's processes reach.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                PipeStream = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, BUFFER_SIZE, BUFFER_SIZE);
            else
                PipeStream = new NamedPipeServerStream(
                    PIPE_NAME,
                    PipeDirection.InOut,
                    1,
                    PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous,
                    BUFFER_SIZE,
                    BUFFER_SIZE,
                    pipeSecurity);

            // Each pass serves one client, and the update runs on this thread, so no new
            // connection is accepted until ExecuteUpdate returns.
            while (IsRunning) {
                bool success = CheckForUpdateRequest();
                if (success) {
                    ExecuteUpdate();
                }
            }

            Logger.Info("Ending request thread gracefully");
            Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_ServiceShutdown);
        }

        /// <summary>
        /// Returns true only for an exact UPDATE message. The client is disconnected in both
        /// branches before any update starts, so it receives no reply and the single pipe instance
        /// is freed for the next client.
        /// </summary>
        private bool CheckForUpdateRequest() {
            try {
                Logger.Info("Waiting for incoming connection.");
                PipeStream.WaitForConnection();

                Logger.Info("Received connection");

                // Read request
                byte[] readBuffer = new byte[BUFFER_SIZE];
                // A single Read of at most BUFFER_SIZE bytes; in message mode a longer message
                // leaves its remainder unread.
                PipeStream.Read(readBuffer, 0, BUFFER_SIZE);

                // The whole buffer is decoded and NULs are trimmed from both ends: the six bytes
                // UPDATE followed by 1018 zero bytes give "UPDATE", while UPDATE followed by a
                // newline, or lowercase update, does not match.
                string request = System.Text.Encoding.UTF8.GetString(readBuffer, 0, readBuffer.Length).Trim('\0');
                if (request == UPDATE_REQUEST_STRING) {
                    Logger.Info("Received valid update request.");
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_UpdateRequestReceived);
                    PipeStream.Disconnect();
                    return true;
                } else {
                    Logger.Warning("Received unexpected request: {0}", request);
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_InvalidRequestReceived);
                    PipeStream.Disconnect();
                }

            } catch (IOException e) {
                Logger.Info("Pipe was closed.");
                Logger.Debug("We know the pipe was closed because IOException was thrown. IOException message: {0}", e.Message);
                Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_PipeIO_Exception);
                // A client whose read failed is let go, so that the single pipe instance can
                // accept the next one.
                if (PipeStream.IsConnected)
                    PipeStream.Disconnect();
            } catch (Exception e) {
                // Some other error
                Logger.Error("Received exception while handling pipe communication: ", e);
                Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_PipeException);
            }

            return false;
        }

        /// <summary>
        /// Each failed check logs, submits telemetry and returns without running anything. A run is
        /// reached only when the file exists, opens, verifies, has the expected signer and no
        /// process of its name is running.
        /// </summary>
        private void ExecuteUpdate() {
            Logger.Debug("UpdaterFullPath={0}", UpdaterFullPath);

            // The same dictionary is reused across telemetry submissions in this method, so a
            // later step sets "Reason" and "Description" over what an earlier one added.
            Dictionary<string, string> data = new Dictionary<string, string>();

            // Installer should be present
            if (!File.Exists(UpdaterFullPath)) {
                Logger.Error("Path not found: {0}", UpdaterFullPath);
                data.Add("Reason", "FileNotFound");
                data.Add("Description", "ZENLAVOUpdateService could not find upgrader.");
                Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_UpdateFileMissing, data);
                return;
            }
            Logger.Info("Found installer file.");

            // Keep the installer open without write or delete sharing until it has been started,
            // so that the file whose signature is verified is the file that gets executed
            FileStream updaterHandle;
            try {
                // FileShare.Read lets the signature checks below still open the file for reading.
                updaterHandle = new FileStream(UpdaterFullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            } catch (IOException e) {
                Logger.Error("Could not open installer file: {0}", e.Message);
                return;
            }

            using (updaterHandle) {
                // Verify signature
                string error;
                // error is null when WinVerifyTrust fails without an exception, so Description may
                // be null.
                if (!Certificates.VerifyEmbeddedSignature(UpdaterFullPath, out error)) {
                    Logger.Error("Failed to verify certificate. Error message: {0}", error);
                    data.Add("Reason", "CertErr");
                    data.Add("Description", error);
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_CertificateIsInvalid, data);
                    return;
                }
                Logger.Info("Signature of upgrader is valid.");

                // Verify file is signed by WeldeVel
                string signer = Certificates.GetSignerName(UpdaterFullPath);
                // On failure GetSignerName returns an exception message, so a failed read of the
                // certificate ends here too.
                if (!signer.Equals(CPSignerName)) {
                    Logger.Error("Not signed by WeldeVel. Signer: {0}", signer);
                    data.Add("Reason", "SignerErr");
                    data.Add("Description", signer);
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_CertificateIsValidButNotCP, data);
                    return;
                }
                Logger.Info("Certificate is signed by WeldeVel.");
                // data is still empty at this point, since every earlier Add was on a path that
                // returned.
                Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_CertificateIsValidAndCP, data);

                // A missing partner ID is reported but does not stop the upgrade; it only selects
                // the non-monitor arguments below.
                if (PartnerId == null) {
                    data.Add("Reason", "MissingOEM");
                    data.Add("Description", "Could not find partner ID in registry");
                    Logger.Warning("Could not find OEM/PartnerId from registry! Will continue upgrade and assume installation without monitor mode...");
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_PartnerID_Missing, data);
                }

                // Only one instance of the installer should be running
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(UpdaterFullPath));
                // Matches any process named like the upgrader file without its extension, whoever
                // runs it.
                if (processes != null && processes.Length > 0) {
                    Logger.Error("Updater appears to be running already. Exiting...");
                    // Assigned by indexer because Reason and Description may already exist from
                    // the missing-partner branch, where Add would throw on the duplicate key.
                    data["Reason"] = "AlreadyUpdating";
                    data["Description"] = "The installer appears to be updating already.";
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_AlreadyUpdating, data);
                    return;
                }
                Logger.Info("No concurrent ZENLAVO installation processes found, continuing with installation of upgrade!");

                // Call silent installer
                string stderr = "";
                string stdout = "";
                string workingDirectory = Path.GetDirectoryName(UpdaterFullPath);

                string installArgs = "";
                // Case-insensitive through ToUpper: a partnerId of "zamm" also gives "/monitor
                // /S"; anything else, including null, gives "/S".
                if (PartnerId != null && PartnerId.ToUpper().Equals("ZAMM")) {
                    installArgs = "/monitor /S";
                    Logger.Info("Installing upgrade as ZAMM (monitor mode)");
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_InstallingZAMM, data);
                } else {
                    Logger.Info("Installing upgrade WITHOUT monitor mode.");
                    Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_InstallingSilent, data);
                    installArgs = "/S";
                }

                // This should be an async call to execute, so that the service is not left hanging while the process is executing
                ProcessExecutor.ExecuteProcess(
                    UpdaterFullPath,
                    installArgs,
                    workingDirectory,
                    0, // No timeout, process will always need to finish running as it does the actual file deployment for ZENLAVO
                    out stdout,
                    out stderr,
                    true);

                // With runAsync true, ExecuteProcess returns right after starting the process, so
                // this logs creation, not completion. Exit code and output are not collected, and
                // the open file handle is released when the using block ends.
                Logger.Info("Created installer process!");
                Telemetry.Submit(Telemetry.ClientEventSubtype.ZAUS_InstallerExecuted, data);
            }
        }
        #region Windows generated code

        private System.ComponentModel.IContainer components = null; // Required by Designer

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            this.ServiceName = "ZENLAVOUpdateService";
        }

        /// <summary>
        /// The server pipe and the request check share the pipe name, the expected request text and
        /// the buffer size; THREAD_TIMEOUT is the OnStop join wait in milliseconds.
        /// </summary>
        private static string PIPE_NAME = "ZENLAVOUpdateServicePipe";
        private static string UPDATE_REQUEST_STRING = "UPDATE";
        private static int BUFFER_SIZE = 1024; // For pipe communication
        private static int THREAD_TIMEOUT = 1000;

        #endregion
    }

    static class Program {
        /// <summary>
        /// ServiceBase.Run hands the service to the service control manager and blocks until it
        /// stops.
        /// </summary>
        static void Main() {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new ZENLAVOUpdateService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}

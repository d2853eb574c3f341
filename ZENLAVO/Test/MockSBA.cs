/*
 * A test double for SBAStub.ISBAStub that records what the code under test did (registering,
 * setting a callback, setting a policy, asking for a restore) and answers with canned XML from
 * Dummy, pushed back through the registered callback. Setting a callback starts background
 * threads: one that pulls a policy from the callback and, when the mock is built for the UI, one
 * that replays an incident from queued to report ready. SendCommand matches command text to a
 * CommandType and answers either at once on the caller's thread or from a new thread after fixed
 * sleeps. Tests then read the recorded state through the Did* methods.
 */
using System;
using System.Globalization;
using System.Threading;
using TestingXMLs;

namespace ZENLAVO.Test
{
    public class MockSBA : SBAStub.ISBAStub
    {
        private SBAStub.ISBAStubCallback stubCallback { get; set; }
        /// <summary>
        /// Set by the restoration thread and read by SendCommand, so later affected-data requests
        /// get the restored answer; neither the constructor's defaults nor UnregisterSBAStub clears
        /// it.
        /// </summary>
        private bool finishedRestoring;

        private bool Registered { get; set; }
        private bool GotRestoreEncryptedFilesRequest { get; set; }
        private string policy { get; set; }
        /// <summary>
        /// Decides whether SetCallback starts the incident replay and whether restoration steps
        /// sleep 5000 ms or 1000 ms.
        /// </summary>
        private bool IsUI { get; set; }

        public MockSBA(bool IsUsedByUI = false)
        {
            stubCallback = null;
            Registered = false;
            GotRestoreEncryptedFilesRequest = false;
            policy = null;
            IsUI = IsUsedByUI;
        }

        /**
         * SBAStub Interface
         */
        public void AskForInitialStatus()
        {
            // With no callback the request is dropped; otherwise the table status is delivered
            // synchronously on the caller's thread.
            if (stubCallback == null)
                return;
            stubCallback.OnStatusReceived(Dummy.incidentTableStatusXml);
        }

        public void RegisterSBAStub(string name)
        {
            // A null or empty name leaves Registered false, so DidRegister reports false.
            if (name == null || name == string.Empty)
                return;

            Registered = true;
        }

        public void SetCallback(SBAStub.ISBAStubCallback clbk)
        {
            // A null callback is ignored: the previous callback stays and no threads start. Each
            // accepted call starts new threads, so setting a callback twice replays everything
            // twice.
            if (clbk == null)
                return;
            stubCallback = clbk;
            if(IsUI)
            {
                Thread t = new Thread(new ThreadStart(SendARDetectionAfterSomeTime));
                t.Start();
            }

            // The policy pull runs on its own thread, so the callback's GetPolicy is entered from
            // a thread other than the one that called SetCallback.
            Thread t3 = new Thread(new ThreadStart(AskForPolicy));
            t3.Start();
        }

        public void TriggerEvents()
        {
            Thread t = new Thread(new ThreadStart(SendARDetectionAfterSomeTime));
            t.Start();
        }
        public void AskForPolicy()
        {
            // This local hides the policy field, so the fetched text stays here and DidSetPolicy
            // depends only on SetPolicy.
            string policy = "";
            GetPolicy(ref policy);
        }

        public void SendARDetectionAfterSomeTime()
        {
            // Three statuses arrive in order, at about 2 s, 7 s and 12 s after the thread starts.
            Thread.Sleep(2000);
            stubCallback.OnStatusReceived(Dummy.incidentQueuedXml);
            Thread.Sleep(5000);
            stubCallback.OnStatusReceived(Dummy.incidentAnalyzingXml);
            Thread.Sleep(5000);
            stubCallback.OnStatusReceived(Dummy.incidentReportReadyXml);
        }

        public void SendFinalRestorationAfterSomeTime()
        {
            // For the UI the two steps land at about 5 s and 10 s; otherwise at about 1 s and 2 s.
            int sleepTime;
            // If Mock is being used by the UI (same as another stub like SBA4E)
            if (IsUI)
                sleepTime = 5000;
            else
                sleepTime = 1000;
            Thread.Sleep(sleepTime);
            stubCallback.OnStatusReceived(Dummy.followUpRestorationXml);
            Thread.Sleep(sleepTime);
            stubCallback.OnStatusReceived(Dummy.followUpRestorationXmlFinal);
            // Only after the final restoration status has been sent do affected-data requests
            // switch to the restored answer.
            finishedRestoring = true;
        }

        public void SendAskAffectedDataResponse()
        {
            // The first status is sent at once on this thread and the second one second later.
            stubCallback.OnStatusReceived(Dummy.AffectedDataFileStatus1);
            Thread.Sleep(1000);
            stubCallback.OnStatusReceived(Dummy.AffectedDataFileStatus2);
        }

        private void SendInstallerPackageExecutionStatus()
        {
            Thread.Sleep(1000);
            stubCallback.OnStatusReceived(Dummy.InstallerPackageExecutionStatus);
        }

        private void SendRollbackStatus()
        {
            // Two statuses, at about 1 s and 3 s after the command.
            Thread.Sleep(1000);
            stubCallback.OnStatusReceived(Dummy.RollbackStatusFirst);
            Thread.Sleep(2000);
            stubCallback.OnStatusReceived(Dummy.RollbackStatusSecond);
        }

        public void SetPolicy(int PolicyID, string PolicyData, string PolicyMetaData)
        {
            // Check if the policy is enabled for AR setting
            if (License.LicenseManager.Manager.IsFeatureEnabled(License.FeatureIdentifiers.AutomaticResponse) == false)
            {
                throw new Exception("Policy sent to SBA but feature does not allow it.");
            }

            policy = PolicyData;
        }

        public void UnregisterSBAStub()
        {
            // GotRestoreEncryptedFilesRequest is left as it was, so DidReceiveRestoreRequest still
            // reports a request made before unregistering.
            stubCallback = null;
            Registered = false;
            policy = null;
        }
        private enum CommandType
        {
            /// <summary>
            /// Returned when no command name matches; SendCommand has no case for it, so such
            /// commands get no reply.
            /// </summary>
            UNKNOWN,
            RestoreAffectedFilesCommand,
            AskAffectedDataFilesCommand,
            AskIncidentQuarantinedFilesCommand,
            RollbackWrongReportedIncidentCommand,
            RunInstallerPackageCommand
        };

        /// <summary>
        /// Substrings searched for in command XML; UNKNOWN has no entry because it is never looked
        /// up.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<CommandType, string> CommandTypeToString = new System.Collections.Generic.Dictionary<CommandType, string>()
        {
            { CommandType.RestoreAffectedFilesCommand, "RestoreAffectedFilesCommand" },
            { CommandType.AskAffectedDataFilesCommand, "AskAffectedDataFilesCommand" },
            { CommandType.AskIncidentQuarantinedFilesCommand, "AskIncidentQuarantinedFilesCommand" },
            { CommandType.RollbackWrongReportedIncidentCommand, "RollbackWrongReportedIncidentCommand" },
            { CommandType.RunInstallerPackageCommand, "RunInstallerPackageCommand" }
        };


        public void SendCommand(string command)
        {
            if (stubCallback == null)
                return;
            // A null command reaches CompareInfo.IndexOf, which throws ArgumentNullException.
            CommandType cmd = ConvertCommandXML(command);
            switch (cmd)
            {
                case CommandType.AskAffectedDataFilesCommand:
                    // return depending on if we already finished restoring or not
                    if (finishedRestoring)
                    {
                        stubCallback.OnStatusReceived(Dummy.AffectedDataFileStatusRestored);
                    }
                    else
                    {
                        Thread t = new Thread(new ThreadStart(SendAskAffectedDataResponse));
                        t.Start();
                    }
                    break;
                case CommandType.AskIncidentQuarantinedFilesCommand:
                    stubCallback.OnStatusReceived(Dummy.IncidentQuarantinedFilesStatus);
                    break;
                case CommandType.RestoreAffectedFilesCommand:
                    // Set before the thread starts, so DidReceiveRestoreRequest is true as soon as
                    // SendCommand returns.
                    GotRestoreEncryptedFilesRequest = true;
                    Thread t2 = new Thread(new ThreadStart(SendFinalRestorationAfterSomeTime));
                    t2.Start();
                    break;
                case CommandType.RunInstallerPackageCommand:
                    Thread t3 = new Thread(new ThreadStart(SendInstallerPackageExecutionStatus));
                    t3.Start();
                    break;
                case CommandType.RollbackWrongReportedIncidentCommand:
                    Thread t4 = new Thread(new ThreadStart(SendRollbackStatus));
                    t4.Start();
                    break;
            }

        }

        #region MessageParsing

        public string GetMessageType(string message_xml)
        {
            if (string.IsNullOrEmpty(message_xml))
            {
                return "";
            }
            // Order matters: "RollbackWrongReportedIncidentStatus" contains "IncidentStatus", so
            // it must be tested before the plain incident check or it would be reported as
            // IncidentStatus.
            if (CaseInsensitiveContains(message_xml, "RollbackWrongReportedIncidentStatus"))
            {
                return "RollbackWrongReportedIncidentStatus";
            }
            if (CaseInsensitiveContains(message_xml, "IncidentTableStatus"))
            {
                return "IncidentTableStatus";
            }
            if (CaseInsensitiveContains(message_xml, "IncidentStatus"))
            {
                return "IncidentStatus";
            }
            if (CaseInsensitiveContains(message_xml, "AffectedDataFilesStatus"))
            {
                return "AffectedDataFilesStatus";
            }
            if (CaseInsensitiveContains(message_xml, "IncidentQuarantinedFilesStatus"))
            {
                return "IncidentQuarantinedFilesStatus";
            }
            if (CaseInsensitiveContains(message_xml, "FileRestorationStatus"))
            {
                return "FileRestorationStatus";
            }
            if (CaseInsensitiveContains(message_xml, "InstallerPackageExecutionStatus"))
            {
                return "InstallerPackageExecutionStatus";
            }
            return "";
        }

        private static CommandType ConvertCommandXML(string xml)
        {
            // The first match in this order wins, so command XML that names several commands
            // resolves to the earliest one tested here.
            if (CaseInsensitiveContains(xml, CommandTypeToString[CommandType.RestoreAffectedFilesCommand]))
            {
                return CommandType.RestoreAffectedFilesCommand;
            }
            if (CaseInsensitiveContains(xml, CommandTypeToString[CommandType.AskAffectedDataFilesCommand]))
            {
                return CommandType.AskAffectedDataFilesCommand;
            }
            if (CaseInsensitiveContains(xml, CommandTypeToString[CommandType.AskIncidentQuarantinedFilesCommand]))
            {
                return CommandType.AskIncidentQuarantinedFilesCommand;
            }
            if (CaseInsensitiveContains(xml, CommandTypeToString[CommandType.RunInstallerPackageCommand]))
            {
                return CommandType.RunInstallerPackageCommand;
            }
            if (CaseInsensitiveContains(xml, CommandTypeToString[CommandType.RollbackWrongReportedIncidentCommand]))
            {
                return CommandType.RollbackWrongReportedIncidentCommand;
            }
            return CommandType.UNKNOWN;
        }


        #endregion MessageParsing

        public bool GetPolicy(ref string policy)
        {
            if (stubCallback == null)
                return false;
            string template = "";
            // Policy id 100 is requested; the template is filled by the callback but dropped, and
            // true is returned whatever the callback did.
            stubCallback.GetPolicy(100, ref policy, ref template);

            return true;
        }

        public bool DidRegister()
        {
            return Registered;
        }

        public bool DidSetCallback()
        {
            return stubCallback != null;
        }

        public bool DidSetPolicy()
        {
            return policy != null;
        }

        public bool DidSetEnabledARPolicy()
        {
            if (policy == null)
            {
                return false;
            }
            // A plain substring test on the exact tag text: "<ENABLE_EFR>TRUE</ENABLE_EFR>"
            // matches, but "<enable_efr> true </enable_efr>" with spaces does not. Null or a
            // missing tag gives false.
            return CaseInsensitiveContains(policy, "<enable_efr>true</enable_efr>");
        }

        public bool DidSetDisabledARPolicy()
        {
            if (policy == null)
            {
                return false;
            }
            // Mirrors the enabled check, so a policy lacking the tag makes both checks return
            // false.
            return CaseInsensitiveContains(policy, "<enable_efr>false</enable_efr>");
        }

        public bool DidReceiveRestoreRequest()
        {
            return GotRestoreEncryptedFilesRequest;
        }

        #region HelperFunctions

        private static bool CaseInsensitiveContains(string paragraph, string word)
        {
            // A linguistic en-US comparison with IgnoreCase rather than an ordinal one; a new
            // CultureInfo is built on every call. IndexOf returns -1 when the word is absent,
            // hence the test against zero.
            var comp = new CultureInfo("en-US");
            return comp.CompareInfo.IndexOf(paragraph, word, CompareOptions.IgnoreCase) >= 0;
        }
        #endregion
    }
}

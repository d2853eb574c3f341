/*
 * Exposes the remediation operations as a WCF service with one instance per session and concurrent
 * calls allowed. Each operation wraps its work in a delegate and hands it to ProcessAsyncRequest
 * or ProcessSyncRequest; both run SecurityCheck first and then invoke the delegate on the calling
 * thread. They differ in how a failure reaches the caller: the async path only logs it, while the
 * sync path logs it and returns a FaultException. Request handlers report their outcome through
 * ClientCallback, and Subscribe registers the caller there.
 */
#region Using directives

using EPNetUtils;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using FileOperationsWrapperLib;
using RemediationDBLib;
using RemediationServiceContractLib;
using RemediationServiceLib;
using QuarantineOperationsLib;
using RemediationServiceLib.Helper;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;
using System.Linq;
using RemediationCommon.Entities;
using RemediationCommon;
using RemediationCommon.Misc; 
using Telemetry;
#endregion



namespace RemediationServiceLib
{
    /// <summary>
    /// PerSession with Multiple concurrency means calls on one session can run in parallel on the
    /// same instance. The class keeps no instance fields, and each handler creates its own database
    /// context.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class RemediationService : IRemediationService
    {
        #region Contract Implementation
     
        #region Callbacks

        /// <summary>
        /// Called directly rather than through a wrapper, so an exception from RegisterClient
        /// propagates as it is.
        /// </summary>
        public void Subscribe()
        {
            ClientCallback.RegisterClient();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Delete maps to DeleteHandler, and both quarantine types map to QuarantineHandler. Any
        /// other type leaves asyncRequest null, so the call returns without doing any work and
        /// without an error or a notification.
        /// </summary>
        public void RemediateFile(long requestId, string path, RemediationType type, string incident_id, bool ignoreReputation = false)
        {
            AsyncDelegate asyncRequest = null;
            switch (type)
            {
                case RemediationType.Delete:
                    asyncRequest = () =>
                    {
                        using (var deleteHandler = new DeleteHandler(path, ignoreReputation, requestId))
                            deleteHandler.ProcessIncomingRequest();
                    };
                    break;

                case RemediationType.Quarantine:
                case RemediationType.QuarantineAndDelete:
                    asyncRequest = () =>
                    {
                        using (var quarantineHandler = new QuarantineHandler(path, type, ignoreReputation, incident_id, requestId))
                            quarantineHandler.ProcessIncomingRequest();
                    };
                    break;
            }
            if (asyncRequest != null)
                ProcessAsyncRequest(asyncRequest);
        }

        /// <summary>
        /// Runs through the sync path, so a failure that escapes the handler, such as one in its
        /// constructor, comes back to the caller as a fault. ProcessIncomingRequest itself catches
        /// exceptions from its own steps.
        /// </summary>
        public void RemediateFileStream(long requestId, string fileName, byte[] fileContent, string incident_id)
        {
            SyncDelegate<object> syncRequest = () =>
            {
                using (var quarantineHandler = new QuarantineHandler(fileName, fileContent, incident_id, requestId))
                    quarantineHandler.ProcessIncomingRequest();
                return null;
            };
            ProcessSyncRequest(syncRequest);
        }

        public void RestoreFileFromQuarantine(long quarantineId, long requestId, string pathToRestore, FileRestoreFlags flags)
        {
            AsyncDelegate asyncRequest = () =>
            {
                using (var restoreHandler = new RestoreHandler(requestId, quarantineId, pathToRestore, flags))
                    restoreHandler.ProcessIncomingRequest();
            };
            ProcessAsyncRequest(asyncRequest);
        }

        /// <summary>
        /// A failure while building the handler is only logged; the handler's own outcome reaches
        /// the client by callback.
        /// </summary>
        public void DeleteQuarantinedFileById(long quarantineId, long requestId)
        {
            AsyncDelegate asyncRequest = () =>
            {
                using (var quarantineDeletionHandler = new DeleteQuarantinedFileHandler(requestId, quarantineId))
                    quarantineDeletionHandler.ProcessIncomingRequest();
            };
            ProcessAsyncRequest(asyncRequest);
        }

        /// <summary>
        /// Passes only the request id; the handler itself walks every quarantine not yet deleted.
        /// </summary>
        public void DeleteAllQuarantinedFiles(long requestId)
        {
            AsyncDelegate asyncRequest = () =>
            {
                using (var quarantineDeletionHandler = new RequestsHandlers.DeleteAllQuarantineFilesHandler(requestId))
                    quarantineDeletionHandler.ProcessIncomingRequest();
            };
            ProcessAsyncRequest(asyncRequest);
        }

        public void TerminateProcess(Int32 pid, Int64 creationTime, long requestId, string incident_id, bool ignoreFalsePositives = false)
        {
            SyncDelegate<object> syncRequest = () =>
            {
                using (var termHandler = new TerminateProcessHandler(pid, creationTime, ignoreFalsePositives, incident_id, requestId))
                    termHandler.ProcessIncomingRequest();
                return null;
            };
            ProcessSyncRequest(syncRequest);
        }

        public void TerminateProcessByPath(string executable, Int64 creationTime, long requestId, string incident_id, bool ignoreFalsePositives = false)
        {
            SyncDelegate<object> syncRequest = () =>
            {
                using (var termHandler = new TerminateProcessHandler(executable, creationTime, ignoreFalsePositives, incident_id, requestId))
                    termHandler.ProcessIncomingRequest();
                return null;
            };
            ProcessSyncRequest(syncRequest);
        }

        public void ForceReboot()
        {
            SyncDelegate<object> syncRequest = () =>
            {
                FileOperationsWrapperLib.ForceReboot.RebootNow();
                return null;
            };
            ProcessSyncRequest(syncRequest);
        }


        public Int32 GetClientLasRequestId(ClientIdentifier clientId)
        {
            SyncDelegate<Int32> syncRequest = () => RemediationDBLib.RemediationDB.GetClientLastRequestId(clientId);
            return ProcessSyncRequest(syncRequest);
        }

        public void GetRequestsList(out Int64[] ids)
        {
            // This and the other list queries call static RemediationDB methods, so no context is
            // created in the delegate.
            SyncDelegate<Int64[]> syncRequest = () => RemediationDBLib.RemediationDB.GetRequestsList();
            ids = ProcessSyncRequest(syncRequest);
        }

        public void GetQuarantineList(out Int64[] ids)
        {
            SyncDelegate<Int64[]> syncRequest = () => RemediationDBLib.RemediationDB.GetQuarantieList();
            ids = ProcessSyncRequest(syncRequest);
        }

        public void GetQuarantineListByIncidentId(String incidentId, out Int64[] ids)
        {
            SyncDelegate<Int64[]> syncRequest = () => RemediationDBLib.RemediationDB.GetQuarantineListByIncidentId(incidentId);
            ids = ProcessSyncRequest(syncRequest);
        }

        public void GetQuarantineListByPath(String path, out Int64[] ids)
        {
            SyncDelegate<long[]> syncRequest = () => RemediationDBLib.RemediationDB.GetQuarantieListByPath(path);
            ids = ProcessSyncRequest(syncRequest);
        }

        /// <summary>
        /// The hex string is turned into bytes because quarantine rows store MD5 as bytes,
        /// converted the same way in QuarantineHandler.MetadataToQuarantine.
        /// </summary>
        public void GetQuarantineListByMD5(String md5, out Int64[] ids)
        {
            SyncDelegate<long[]> syncRequest = () => RemediationDBLib.RemediationDB.GetQuarantieListByMD5(EPNetUtils.Helper.StringHelper.HexStringToByteArray(md5));
            ids = ProcessSyncRequest(syncRequest);
        }

        public void GetProcessTerminationsByIncidentId(String incidentId, out Int64[] ids)
        {
            SyncDelegate<long[]> syncRequest = () => RemediationDBLib.RemediationDB.GetProcessTerminations(incidentId);
            ids = ProcessSyncRequest(syncRequest);
        }

        /// <summary>
        /// Copies only the id, status, type and time of the stored request into the contract type.
        /// </summary>
        public void GetRequestById(Int64 requestId, out RemediationServiceContractLib.Request request)
        {
            SyncDelegate<RemediationServiceContractLib.Request> syncRequest = () =>
            {
                var reqeustInfo = RemediationDBLib.RemediationDB.GetRequest(requestId);
                return new RemediationServiceContractLib.Request
                {
                    Id = reqeustInfo.Id,
                    Status = reqeustInfo.Status,
                    Type = reqeustInfo.Type,
                    DateTime = reqeustInfo.DateTime
                };
            };
            request = ProcessSyncRequest(syncRequest);
        }

        /// <summary>
        /// Builds the contract view inside the using block, so the linked Request and
        /// QuarantineRequest rows are read before the context is disposed. ArchivePath is expanded
        /// with PathProvider.QuarantineFullPath, and the quarantine password from the settings
        /// policy is returned with the view.
        /// </summary>
        public void GetQuarantineById(Int64 id, out RemediationServiceContractLib.Quarantine quarantine)
        {
            SyncDelegate<RemediationServiceContractLib.Quarantine> syncRequest = () =>
            {
                using (var db = new RemediationDB())
                {
                    RemediationDBLib.Quarantine quarantineFromDB;
                    db.GetQuarantine(id, out quarantineFromDB);
                    var request = quarantineFromDB.Request;
                    var quarantineRequest = request.QuarantineRequest;
                    return new RemediationServiceContractLib.Quarantine
                    {
                        Id = quarantineFromDB.RequestId,
                        ClientId = quarantineFromDB.ClientID,
                        DateTime = request.DateTime,
                        OriginalPath = quarantineRequest.FilePath,
                        ArchivePath = PathProvider.QuarantineFullPath(quarantineFromDB.ArchivePath),
                        ArchiveSize = quarantineFromDB.ArchiveSize,
                        Password = SettingsPolicyProvider.Instance.SettingsPolicies.Settings.Password,
                        MD5 = quarantineFromDB.MD5.ToArray(),
                        Size = quarantineFromDB.Size,
                        Attributes = quarantineFromDB.Attributes,
                        LastModificationTime = quarantineFromDB.LastModificationTime,
                        Owner = quarantineFromDB.Owner,
                        IncidentId = quarantineRequest.IncidentId,
                        RestoreId = quarantineFromDB.RestoreId,
                        DeleteId = quarantineFromDB.DeleteId
                    };
                }
            };
            quarantine = ProcessSyncRequest(syncRequest);
        }

        /// <summary>
        /// Returns one entry per ProcessTerminationRequest row linked to the request, each carrying
        /// that request id. The list is turned into an array after the sync wrapper returns.
        /// </summary>
        public void GetProcessTerminationById(Int64 id, out TerminatedProcess[] processes)
        {
            SyncDelegate<List<TerminatedProcess>> syncRequest = () =>
            {
                using (var db = new RemediationDBLib.RemediationDB())
                {
                    RemediationDBLib.Request idRequest = null;
                    db.GetRequest(id, out idRequest);
                    var returnedProcesses = new List<TerminatedProcess>();
                    foreach (var process in idRequest.ProcessTerminationRequest)
                    {
                        returnedProcesses.Add(new TerminatedProcess()
                        {
                            Id = process.RequestId,
                            ProcessId = process.Pid,
                            Path = process.Path,
                            CreationTime = process.CreationTime
                        });
                    }

                    return returnedProcesses;
                }
               
            };
            processes = ProcessSyncRequest(syncRequest).ToArray();
        }

        #endregion

        /// <summary>
        /// Import runs synchronously, so an import failure comes back to the caller as a fault.
        /// </summary>
        public void QuarantineImport(long requestId, string archivePath)
        {
            SyncDelegate<object> syncRequest = () =>
            {
                QuarantineImportManagement.Import(requestId, archivePath);
                return null;
            };
            ProcessSyncRequest(syncRequest);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs only when WCF supplies a security context. The Windows identity must then be in the
        /// local Administrators role, and the message must carry a ClientRequest header in the
        /// Remediation namespace with the exact value checked below. GetHeader throws when the
        /// header is missing, so an absent header is rejected as well. Without a security context,
        /// neither check runs.
        /// </summary>
        private void SecurityCheck()
        {
            if (ServiceSecurityContext.Current != null)
            {
                var windowsIdentity = ServiceSecurityContext.Current.WindowsIdentity;
                WindowsPrincipal principal = new WindowsPrincipal(windowsIdentity);
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                    throw new Exception("Client must be in administrator group");
                var ctx = OperationContext.Current;
                var requestHeaders = ctx.IncomingMessageHeaders;
                var mainHeader = requestHeaders.GetHeader<String>("ClientRequest", "Remediation");
                if (mainHeader != "Please")
                    throw new Exception("Unexpected header");
            }
        }

        private delegate void AsyncDelegate();

        private delegate RetT SyncDelegate<RetT>();

        private static readonly Type source = typeof(RemediationService);

        /// <summary>
        /// Exceptions from SecurityCheck or from the delegate are logged and dropped, so the caller
        /// gets a normal return even when the request was refused.
        /// </summary>
        private void ProcessAsyncRequest(AsyncDelegate asyncDelegate)
        {
            try
            {
                SecurityCheck();

                // Despite the method's name, the delegate runs on the calling thread, so the call
                // returns only after the handler has finished.
                asyncDelegate.Invoke();
            }
            catch (Exception ex)
            {
                Log.CallbackLogManager.Instance.Error(source, "ProcessAsyncRequest failed", ex, TelemetryStability.ExceptionInRemediationService);
            }
        }

        /// <summary>
        /// Only the exception message is sent back in the FaultException; the full exception, with
        /// its type and stack, stays in the log.
        /// </summary>
        private RetT ProcessSyncRequest<RetT>(SyncDelegate<RetT> syncDelegate)
        {
            try
            {
                SecurityCheck();

                return syncDelegate.Invoke();
            }
            catch (Exception ex)
            {
                Log.CallbackLogManager.Instance.Error(source, "ProcessSyncRequest failed", ex, TelemetryStability.ExceptionInRemediationService);
                throw new FaultException(ex.Message);
            }
        }

        #endregion
        
    }
}

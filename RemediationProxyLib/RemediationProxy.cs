using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using RemediationCommon.Helper;
using RemediationServiceContractLib;

namespace RemediationProxyLib
{
    public class RemediationProxy : IDisposable
    {
        /// <summary>
        /// Registry path for install folder.
        /// </summary>
        public const string InstallDirRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\CheckPoint\Endpoint Security\Remediation";

        /// <summary>
        /// Name of the Install folder value in the registry.
        /// </summary>
        public const string InstallDirRegistryName = "InstallDir";

        #region RequestId Generator

        /// <summary>
        /// Builds a 64-bit id from the client id in the high 32 bits and a random 32-bit value in
        /// the low bits. For client id 3 and low part 0x0000ABCD the result is 0x000000030000ABCD.
        /// </summary>
        private class RequestIdGenerator
        {
            public RequestIdGenerator(ClientIdentifier clientId)
            {
                idHigherPart_ = (int)clientId;
            }

            public long GetNextRequestId()
            {
                // The cast to uint keeps the sign bit of the hash out of the high half when the
                // two parts are ORed together.
                var idLowerPart = (uint)Guid.NewGuid().GetHashCode();
                return (long)idHigherPart_ << 32 | idLowerPart;
            }

            public ClientIdentifier ClientId
            {
                get { return (ClientIdentifier)idHigherPart_; }
            }

            /// <summary>
            /// This field is static, so every generator shares the most recently initialized client
            /// id.
            /// </summary>
            private static int idHigherPart_;
        }

        #endregion RequestId Generator

        #region Abstract member functions

        /// <summary>
        /// Remediate File request.
        /// </summary>
        /// <param name="path">- file path to remediate.</param>
        /// <param name="type">- remediation type.</param>
        /// <param name="incident_id">- 32 characters unique Incident ID, this ID will be assigned to Quarantine item and Event report.
        /// if not specified a new guid will be generated and passed to engine as part of reports
        /// </param>
        /// <param name="ignoreReputation">Specify whether or not to ignore reputation
        /// in remidiation operations (default set to <b>false</b>).</param>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long RemediateFile(string path, RemediationType type, string incident_id = null, bool ignoreReputation = false, RemediationCallback callback = null)
        {
            return RegisterAsyncRequest(callback, requestId =>
                channel_.RemediationChannel.RemediateFile(requestId, Path.GetFullPath(path), type, incident_id, ignoreReputation));
        }

        /// <summary>
        /// Remediate File Stream - remediate file read from byte stream.
        /// </summary>
        /// <param name="fileName">- file name.</param>
        /// <param name="fileContent">- file content.</param>
        /// <param name="incident_id">Id of the incident.</param>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long RemediateFileStream(string fileName, byte[] fileContent, string incident_id = null, RemediationCallback callback = null)
        {
            return RegisterAsyncRequest(callback, requestId =>
                channel_.RemediationChannel.RemediateFileStream(requestId, fileName, fileContent, incident_id));
        }

        /// <summary>
        /// Restore file from quarantine.
        /// </summary>
        /// <param name="quarantineId">- Id of the quarantined file.</param>
        /// <param name="flags">- restore flags.</param>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long RestoreFileFromQuarantine(long quarantineId, FileRestoreFlags flags, RemediationCallback callback)
        {
            return RestoreFileFromQuarantineToPath(quarantineId, null, flags, callback);
        }

        /// <summary>
        /// Restore a file from quarantine to a required location.
        /// </summary>
        /// <param name="quarantineId">- Id of the quarantined file.</param>
        /// <param name="pathToRestore">- required path to store the file or NULL to store in the original path.</param>
        /// <param name="flags">- restore flags.</param>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long RestoreFileFromQuarantineToPath(long quarantineId, string pathToRestore, FileRestoreFlags flags, RemediationCallback callback)
        {
            return RegisterAsyncRequest(callback, requestId =>
                channel_.RemediationChannel.RestoreFileFromQuarantine(quarantineId, requestId,
                    pathToRestore != null ? System.IO.Path.GetFullPath(pathToRestore) : null, flags));
        }

        /// <summary>
        /// Delete quarantined file from quarantine.
        /// </summary>
        /// <param name="quarantineId">- Id of quarantined file.</param>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long DeleteQuarantinedFileById(long quarantineId, RemediationCallback callback)
        {
            return RegisterAsyncRequest(callback, requestId =>
                channel_.RemediationChannel.DeleteQuarantinedFileById(quarantineId, requestId));
        }

        /// <summary>
        /// Get a list of remediation requests identifiers currently
        /// remains in the remediation service.
        /// </summary>
        /// <param name="ids">array of request ids.</param>
        public void GetRequestsList(out long[] ids)
        {
            channel_.RemediationChannel.GetRequestsList(out ids);
        }

        /// <summary>
        /// Get all files in quarantine.
        /// </summary>
        /// <param name="ids">array of quarantine ids.</param>
        public void GetQuarantineList(out long[] ids)
        {
            channel_.RemediationChannel.GetQuarantineList(out ids);
        }

        /// <summary>
        /// Get all files in quarantine filtered by Incident ID.
        /// </summary>
        /// <param name="incidentId">- Incident ID of quarantine items.</param>
        /// <param name="ids">array of quarantine ids.</param>
        public void GetQuarantineListByIncidentId(string incidentId, out long[] ids)
        {
            channel_.RemediationChannel.GetQuarantineListByIncidentId(incidentId, out ids);
        }

        /// <summary>
        /// Get all files in quarantine filtered by file path.
        /// </summary>
        /// <param name="path">- file path of quarantine items.</param>
        /// <param name="ids">array of quarantine ids.</param>
        public void GetQuarantineListByPath(string path, out long[] ids)
        {
            channel_.RemediationChannel.GetQuarantineListByPath(path, out ids);
        }

        /// <summary>
        /// Get all files in quarantine filtered by file MD5 value.
        /// </summary>
        /// <param name="md5">- MD5 of quarantine items.</param>
        /// <param name="ids">array of quarantine ids.</param>
        public void GetQuarantineListByMD5(string md5, out long[] ids)
        {
            channel_.RemediationChannel.GetQuarantineListByMD5(md5, out ids);
        }

        /// <summary>
        /// Get request information.
        /// </summary>
        /// <param name="requestId">- request identifier.</param>
        /// <param name="request">- The specified request found and sent back on success.</param>
        public void GetRequestById(long requestId, out Request request)
        {
            channel_.RemediationChannel.GetRequestById(requestId, out request);
        }

        /// <summary>
        /// Get quarantined file information.
        /// </summary>
        /// <param name="quarantineId">- quarantined file identifier.</param>
        /// <param name="quarantine">- information of the specified quarantined file if found. </param>
        public void GetQuarantineById(long quarantineId, out Quarantine quarantine)
        {
            channel_.RemediationChannel.GetQuarantineById(quarantineId, out quarantine);
        }

        /// <summary>
        /// Import a quarantine archive.
        /// </summary>
        /// <param name="archivePath">- path of the archive to import.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long QuarantineImport(string archivePath)
        {
            long requestId = requestIdGenerator_.GetNextRequestId();
            channel_.RemediationChannel.QuarantineImport(requestId, Path.GetFullPath(archivePath));
            return requestId;
        }

        /// <summary>
        /// Terminate process by process identifier and creation time.
        /// </summary>
        /// <param name="pid">- process identifier.</param>
        /// <param name="creationTime">- creation time in long format.</param>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <param name="incident_id">Id of the incident.</param>
        /// <param name="ignoreFalsePositives">ignoreFalsePositives.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long TerminateProcess(int pid, long creationTime, string incident_id = null, bool ignoreFalsePositives = false, RemediationCallback callback = null)
        {
            return RegisterAsyncRequest(callback, requestId =>
                channel_.RemediationChannel.TerminateProcess(pid, creationTime, requestId, incident_id, ignoreFalsePositives));
        }

        /// <summary>
        /// Terminate process by executable path and creation time.
        /// </summary>
        /// <param name="executable">- executable file path.</param>
        /// <param name="creationTime">- creation time in long format.</param>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <param name="incident_id">Id of the incident.</param>
        /// <param name="ignoreFalsePositives">Specify whether or not to accept False Positives
        /// in remidiation operations (default set to <b>false</b>).</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long TerminateProcess(string executable, long creationTime, string incident_id = null, bool ignoreFalsePositives = false, RemediationCallback callback = null)
        {
            return RegisterAsyncRequest(callback, requestId =>
                channel_.RemediationChannel.TerminateProcessByPath(executable, creationTime, requestId, incident_id, ignoreFalsePositives));
        }

        /// <summary>
        /// Get process terminations requests.
        /// </summary>
        /// <param name="incidentId">- incidentId of requests.</param>
        /// <param name="ids">processes termination ids.</param>
        public void GetProcessTerminations(string incidentId, out long[] ids)
        {
            channel_.RemediationChannel.GetProcessTerminationsByIncidentId(incidentId, out ids);
            
        }

        public void GetTerminatedProcessesById(long id, out TerminatedProcess[] processes)
        {
            channel_.RemediationChannel.GetProcessTerminationById(id, out processes);
        }

        /// <summary>
        /// Delete all files in quarantine.
        /// </summary>
        /// <param name="callback">Optional callback object. Specified callback will be called
        /// on remediation request finish. Callback specified here overwrites callback specified
        /// on proxy initialization.</param>
        /// <returns>Request Id - id of remediation request was sent to remediation service.</returns>
        public long DeleteAllQuarantinedFiles(RemediationCallback callback = null)
        {
            return RegisterAsyncRequest(callback, requestId =>
                channel_.RemediationChannel.DeleteAllQuarantinedFiles(requestId));
        }

        /// <summary>
        /// Force reboot. This function do not return since the system reboot starts immediately.
        /// </summary>
        public void ForceReboot()
        {
            channel_.RemediationChannel.ForceReboot();
        }


        #endregion Abstract member functions

        #region Private members

        /// <summary>
        /// The callback is registered before the request is sent, so a notification that arrives
        /// quickly still finds it. The request is sent on the calling thread, so errors raised inside
        /// it reach this catch.
        /// </summary>
        private static long RegisterAsyncRequest(RemediationCallback callback, Action<long> RequestAction)
        {
            long requestId = requestIdGenerator_.GetNextRequestId();

            if (callback != null)
            {
                lock (pendingAsyncRequests_)
                {
                    pendingAsyncRequests_.Add(requestId, callback);
                }
            }

            try
            {
                // The request is sent before its id is returned to the caller.
                RequestAction.Invoke(requestId);

                return requestId;

            }
            catch (EndpointNotFoundException)
            {
                UnregisterAsyncRequest(requestId);
                throw new ServiceDownException();
            }
            catch
            {
                UnregisterAsyncRequest(requestId);
                throw;
            }

        }
        private static void UnregisterAsyncRequest(long id)
        {
            lock (pendingAsyncRequests_)
            {
                pendingAsyncRequests_.Remove(id);
            }
        }

        #endregion // Private members

        #region client callback implementation

        /// <summary>
        /// Multiple concurrency and no synchronization context let notifications arrive on any
        /// thread, in parallel. That is why the shared dictionary is locked here.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class ServiceNotifications : IRemediationClientCallback
        {
            public void Notify(RequestInfo requestInfo)
            {
                OnNotify(requestInfo);
            }

            private void OnNotify(RequestInfo requestInfo)
            {
                if (requestInfo == null)
                {
                    RemediationProxy.Log("Got null object in the callback function");
                    return;
                }

                RemediationProxy.Log(string.Format("Got Notification: [{0}] (of {1}) - {2} {3}",
                    requestInfo.RequestId, requestInfo.ClientId, requestInfo.Status,
                    requestInfo.Status == RequestStatus.Done ? requestInfo.Value.ToString() : requestInfo.ErrorMessage));

                try
                {
                    RemediationCallback callback;
                    bool registered;

                    var pendingAsyncRequests = RemediationProxy.pendingAsyncRequests_;
                    lock (pendingAsyncRequests)
                    {
                        registered = pendingAsyncRequests.TryGetValue(requestInfo.RequestId, out callback);
                    }

                    // The registered callback runs outside the lock, so it may itself start new
                    // requests.
                    if (registered)
                    {
                        callback(requestInfo);

                        // Unregister call back only if final status was returned
                        if (requestInfo.Status != RequestStatus.Done && 
                            requestInfo.Status != RequestStatus.Pending)
                        {
                            RemediationProxy.UnregisterAsyncRequest(requestInfo.RequestId);
                        }
                    }

                    else if (RemediationProxy.defaultCallback_ != null && RemediationProxy.defaultCallback_ != callback)
                    {
                        RemediationProxy.defaultCallback_(requestInfo);
                    }
                }

                catch (Exception ex)
                {
                    RemediationProxy.Log(ex.ToString());
                }
            }
        }

        #endregion client callback implementation

        #region Initialization

        /// <summary>
        /// Runs before any other use of the type. If the signature check fails, the type becomes
        /// unusable.
        /// </summary>
        static RemediationProxy()
        {
            if (!CertificateHelper.IsSignedByCP(null))
            {
                throw new Exception("Failed to validate Contoso certificate");
            }
        }

        /// <summary>
        /// Initialize the proxy and start communicating with the remediation service.
        /// </summary>
        /// <param name="clientId">- Global unique identifier of the remediation service client see ClientIdentifier enumeration.</param>
        public static void Initialize(ClientIdentifier clientId)
        {
            Initialize(clientId, null, null);
        }

        /// <summary>
        /// Initialize the proxy and start communicating with the remediation service.
        /// </summary>
        /// <param name="clientId">- Global unique identifier of the remediation service client</param>
        /// <param name="callback">- Application defined notification callback to be called
        /// who're asynchronous operation has finished. This default callback only applies to operation that do not specify a callback
        /// in the function call. If not specified at all the result will be delivered to the corresponding Log function.</param> 
        public static void Initialize(ClientIdentifier clientId, RemediationCallback callback)
        {
            Initialize(clientId, callback, null);
        }

        /// <summary>
        /// Initialize the proxy and start communicating with the remediation service.
        /// </summary>
        /// <param name="clientId">- Global unique identifier of the remediation service client</param>
        /// <param name="log">- Application defined logging callback to be called to notify the client software about remediation proxy events. If not
        /// specified, logging will be ignored.</param> 
        public static void Initialize(ClientIdentifier clientId, LogCallback log)
        {
            Initialize(clientId, null, log);
        }

        /// <summary>
        /// Initialize the proxy and start communicating with the remediation service.
        /// </summary>
        /// <param name="clientId">- Global unique identifier of the remediation service client</param>
        /// <param name="callback">- Application defined notification callback to be called
        /// who're asynchronous operation has finished. This default callback only applies to operation that do not specify a callback
        /// in the function call. If not specified at all the result will be delivered to the corresponding Log function.</param> 
        /// <param name="log">- Application defined logging callback to called to notify the client software about remediation proxy events. If not
        /// specified, logging will be ignored.</param>
        public static void Initialize(ClientIdentifier clientId, RemediationCallback callback, LogCallback log)
        {
            lock (lock_)
            {
                try
                {
                    requestIdGenerator_ = new RequestIdGenerator(clientId);
                }
                catch (EndpointNotFoundException)
                {
                    throw new ServiceDownException();
                }
                defaultCallback_ = callback;
                logCallback_ = log;
                InitializeChannel();
            }
        }

        /// <summary>
        /// DeInitialize the proxy, can be used, e.g. before application exit in order to release
        /// the service client and make it ready for another initialization.
        /// </summary>
        public static void Deinitialize()
        {
            lock (lock_)
            {
                lock (pendingAsyncRequests_)
                {
                    pendingAsyncRequests_.Clear();
                }
                DeinitializeChannel();
            }
        }


        /// <summary>
        /// Check if remediation service alive.
        /// </summary>
        /// <returns>if can establish comunicayion with service.</returns>
        public static bool IsServiceAlive()
        {
            if (callbackChannel_.State == CommunicationState.Opened)
            {
                return true;
            }
            else
            {
                // Wakes the reconnect thread so it tries to subscribe right away, then gives it
                // half a second before checking the state again.
                lock (channelStateChanged)
                {
                    Monitor.Pulse(channelStateChanged);
                }
                Thread.Sleep(500);

                return callbackChannel_.State == CommunicationState.Opened;
            }
        }

        private static LogCallback logCallback_;
        private static RequestIdGenerator requestIdGenerator_;
        private static RemediationCallback defaultCallback_;
        /// <summary>
        /// Maps request ids to callbacks and is shared by all proxy instances. The dictionary
        /// object itself is the lock.
        /// </summary>
        private static IDictionary<long, RemediationCallback> pendingAsyncRequests_ = new Dictionary<long, RemediationCallback>();
        private ChannelWrapper channel_;
        private static FactoryWrapper factory_;
        private static ChannelWrapper callbackChannel_;
        private static volatile bool channelDeinitialized_ = false;
        private static object channelStateChanged = new object();
        private static object lock_ = new object();

        /// <summary>
        /// The callback channel carries Subscribe and service notifications. When it closes, the
        /// reconnect loop is woken.
        /// </summary>
        private static void InitializeChannel()
        {
            channelDeinitialized_ = false;

            factory_ = new FactoryWrapper(new ServiceNotifications());

            callbackChannel_ = new ChannelWrapper(factory_);

            callbackChannel_.Closed += (sender, e) =>
            {
                lock (channelStateChanged)
                {
                    Monitor.Pulse(channelStateChanged);
                }
            };

            new Thread(KeepSubscribeToTheServiceThread).Start();
        }

        /// <summary>
        /// The flag is set first, so the reconnect loop exits instead of reconnecting to the
        /// channel being closed.
        /// </summary>
        private static void DeinitializeChannel()
        {
            channelDeinitialized_ = true;
            callbackChannel_.Close();
            factory_.Close();
        }

        /// <summary>
        /// Keeps a subscription open on a background thread. If Subscribe fails and the channel is
        /// not open, it waits up to 5 seconds or until woken. While the channel stays open, it
        /// waits for a state change.
        /// </summary>
        private static void KeepSubscribeToTheServiceThread()
        {
            Thread.CurrentThread.IsBackground = true;
            bool isConnected = false;
            while (channelDeinitialized_ == false)
            {
                try
                {
                    callbackChannel_.RemediationChannel.Subscribe();
                }
                catch
                {
                    if (callbackChannel_.State != CommunicationState.Opened)
                    {
                        if (isConnected == true)
                        {
                            Log(@"Disconnect from the Remediation Service");
                            isConnected = false;
                        }

                        lock (channelStateChanged)
                        {
                            // The timeout limits reconnect attempts to about one every 5 seconds
                            // while the service is down.
                            Monitor.Wait(channelStateChanged, new TimeSpan(0, 0, 5));
                        }
                    }
                }

                while (callbackChannel_.State == CommunicationState.Opened)
                {
                    if (isConnected == false)
                    {
                        Log(@"Connect to the Remediation Service");
                        isConnected = true;
                    }
                    bool woken;
                    lock (channelStateChanged)
                    {
                        woken = Monitor.Wait(channelStateChanged, Environment.OSVersion.Platform == PlatformID.Win32NT ? Timeout.InfiniteTimeSpan : new TimeSpan(0, 0, 5));
                    }
                    // Under Mono the channel of a service that has gone stays open and raises no
                    // event: there the service is asked every 5 seconds, with as long to answer
                    // (a call that changes nothing), and a call that fails drops the service's
                    // channels, as their fault does on Windows.
                    if (!woken)
                    {
                        long[] ids;
                        try
                        {
                            ((IContextChannel)callbackChannel_.RemediationChannel).OperationTimeout = new TimeSpan(0, 0, 5);
                            callbackChannel_.RemediationChannel.GetRequestsList(out ids);
                        }
                        catch { ChannelWrapper.ServiceHasGone(); }
                    }
                }
            }
        }
        internal static void Log(string message)
        {
            if (logCallback_ != null)
            {
                logCallback_(message);
            }
        }
        #endregion Initialization

       

        #region IDispose

        /// <summary>
        /// Initialize must run first, because the channel uses the static factory. A new instance
        /// opening its channel also wakes the reconnect loop.
        /// </summary>
        public RemediationProxy()
        {
            channel_ = new ChannelWrapper(factory_);
            channel_.Opened += (sender, e) => { lock (channelStateChanged) { Monitor.Pulse(channelStateChanged); } };
        }

        ~RemediationProxy()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a managed Dispose closes the channel. The finalizer path just marks the object as
        /// disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    channel_.Close();
                }
                disposed_ = true;
            }
        }
        private bool disposed_ = false;


        #endregion IDispose
    }

    public delegate void LogCallback(string message);

    public delegate void RemediationCallback(RequestInfo requestInfo);

    
}

/*
 * Runs every remediation request through one fixed sequence. ProcessIncomingRequest adds the
 * Request row and the subclass's detail row; ProcessRequest then submits them, runs the subclass
 * operation, maps the outcome to a RequestStatus, stores it and notifies the client. Subclasses
 * supply AddRequestDetails and ExecuteOperation and share the request info and the database
 * context, which this class creates and disposes. A FileNotFoundException from the operation gets
 * one retry under ImpersonatorHelper before it counts as FileNotExist.
 */
using EPNetUtils.Helper.Log;
using RemediationDBLib;
using RemediationCommon.Entities;
using RemediationServiceContractLib;
using System;
using System.IO;
using EPNetUtils.Helper;
using EPNetUtils.Core;
using RemediationCommon.Misc;
using Telemetry;

namespace RemediationServiceLib
{
    abstract class RequestHandlerBase : IDisposable
    {
        /// <summary>
        /// The client id is the upper 32 bits of the request id, cast to int. Request id
        /// 21474836496, which is (5 &lt;&lt; 32) + 16, gives client 5.
        /// </summary>
        public RequestHandlerBase(Int64 requestId, RequestType type)
        {
            _requestType = type;
            _requestInfo = new RequestInfo()
            {
                RequestId = requestId,
                Status = RequestStatus.Unprocessed,
                ClientId = (ClientIdentifier)(int)(requestId >> 32)
            };
            _db = new RemediationDB();
        }

        #region IDispose implementation

        /// <summary>
        /// The finalizer path only marks the object as disposed. _db is released only by an
        /// explicit Dispose, because other managed objects must not be touched from a finalizer.
        /// </summary>
        ~RequestHandlerBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Dispose resources for sure.
                if (disposing)  //Called from Dispose
                {
                    _db.Dispose();
                }

                _disposed = true;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The client is notified at most once. A failure before processingStarted is set is
        /// notified here; after that point, ProcessRequest notifies. Anything that escapes
        /// ProcessRequest, such as a ServiceShutdownException or a failing Notify, is only logged,
        /// with the status set in memory.
        /// </summary>
        public void ProcessIncomingRequest()
        {
            bool processingStarted = false;
            try
            {
                _db.AddRequest(new RemediationDBLib.Request()
                {
                    Id = _requestInfo.RequestId,
                    Type = _requestType,
                    Status =  RequestStatus.Unprocessed,
                    DateTime = DateTime.UtcNow
                });

                AddRequestDetails();

                processingStarted = true;
                ProcessRequest();
            }
            catch (Exception ex)
            {
                Log.CallbackLogManager.Instance.Error(_source, "ProcessIncomingRequest failed", ex, TelemetryStability.ExceptionInRemediationService);
                _requestInfo.Status = RequestStatus.Failed;
                _requestInfo.ErrorMessage = ex.Message;
                if (!processingStarted)
                {
                    ClientCallback.Notify(_requestInfo);
                }
            }
        }

        public void ProcessRequest()
        {
            Log.CallbackLogManager.Instance.InfoFormat(_source, "[{0}] Start to process request ({1})", _requestInfo.RequestId, _requestType);
            try
            {
                // Submitting first stores the request and its details as Unprocessed before the
                // operation runs, so the record exists even if the operation never completes.
                _db.Submit();

                ExecuteOperationWithRetries();

                _requestInfo.Status = RequestStatus.Success;
            }
            catch ( RebootRequiredException ex )
            {
                // Reboot-required, missing-file and missing-process outcomes are logged at Debug
                // level, false positives and partial failures at Warn, and any other exception at
                // Error with telemetry.
                _requestInfo.Status = RequestStatus.RebootRequired;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Debug(_source, string.Format("[{0}:{1}] Reboot Required", _requestInfo.RequestId, _requestType), ex);
            }
            catch (FileNotFoundException ex)
            {
                _requestInfo.Status = RequestStatus.FileNotExist;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Debug(_source, string.Format("[{0}:{1}] File Not Exist", _requestInfo.RequestId, _requestType), ex);
            }
            catch (ProcessNotFoundException ex)
            {
                _requestInfo.Status = RequestStatus.ProcessNotExist;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Debug(_source, string.Format("[{0}:{1}] Process Not Exist", _requestInfo.RequestId, _requestType), ex);
            }
            catch (FalsePositiveTerminationException ex)
            {
                _requestInfo.Status = RequestStatus.FalsePositive;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Warn(_source, string.Format("[{0}:{1}] False Positive termination", _requestInfo.RequestId, _requestType), ex);
            }
            catch (FalsePositiveDeletionException ex)
            {
                _requestInfo.Status = RequestStatus.FalsePositive;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Warn(_source, string.Format("[{0}:{1}] False Positive deletion", _requestInfo.RequestId, _requestType), ex);
            }
            catch (PartialFailureException ex)
            {
                _requestInfo.Status = RequestStatus.PartialFailure;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Warn(_source, string.Format("[{0}:{1}] Partial Failure", _requestInfo.RequestId, _requestType), ex);
            }
            catch (ServiceShutdownException)
            {
                // Rethrown so that a shutdown skips the status update and the notification below;
                // ProcessIncomingRequest then catches it.
                throw;
            }
            catch (Exception ex)
            {
                _requestInfo.Status = RequestStatus.Failed;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Error(_source, string.Format("[{0}:{1}] Failed", _requestInfo.RequestId, _requestType), ex, TelemetryStability.ExceptionInRemediationService);
            }

            try
            {
                // If storing the status fails, the status is changed to Failed and a notification
                // is still sent.
                _db.UpdateRequestStatusAndSubmit(_requestInfo);
            }
            catch (Exception ex)
            {
                _requestInfo.Status = RequestStatus.Failed;
                _requestInfo.ErrorMessage = ex.Message;
                Log.CallbackLogManager.Instance.Error(_source, string.Format("[{0}:{1}] update DB failed", _requestInfo.RequestId, _requestType), ex, TelemetryStability.ExceptionInRemediationService);
            }
            Log.CallbackLogManager.Instance.InfoFormat(_source, "[{0}] Finish to process request ({1}) - the status is: {2}", _requestInfo.RequestId, _requestType, _requestInfo.Status);
            ClientCallback.Notify(_requestInfo);
        }

        #endregion

        #region Abstract methods

        protected abstract void AddRequestDetails();

        protected abstract void ExecuteOperation();

        #endregion

        #region Private methods

        /// <summary>
        /// Only a FileNotFoundException triggers the retry, and only once. Any exception from the
        /// impersonated attempt, including a second FileNotFoundException, goes on to
        /// ProcessRequest's mapping. Side effects of the first attempt are not undone before the
        /// retry.
        /// </summary>
        private void ExecuteOperationWithRetries()
        {
            Action op = new Action(() => ExecuteOperation());
            try
            {
                op();
            }
            catch (FileNotFoundException ex)
            {
                Log.CallbackLogManager.Instance.ErrorFormat(_source, "Unable to find the file during quarantine operation - Rety to execute by impersonating the current logged-in user - Exception={0}", ex.ToString());
                using (var impersonation = new ImpersonatorHelper())
                {
                    op();
                }
            }
        }

        #endregion

        #region Fields

        static readonly Type _source = typeof(RequestHandlerBase);
        readonly RequestType _requestType;
        bool _disposed;
        /// <summary>
        /// Shared with subclasses, which set QuarantineId and IncidentId on it. It is the object
        /// passed to ClientCallback.Notify and to UpdateRequestStatusAndSubmit.
        /// </summary>
        protected RequestInfo _requestInfo;
        protected readonly RemediationDB _db;

        #endregion
    }
}

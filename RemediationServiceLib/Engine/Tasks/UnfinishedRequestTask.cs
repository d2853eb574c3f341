/*
 * Resumes one request that the database lists as unfinished at service start. A request marked
 * CompletedBeforeShutdown is only settled by checking whether its original file still exists. Any
 * other request is handed to the handler for its type and processed again. Engine reads Task once
 * per request and starts it, and exceptions from processing are logged here so the task itself
 * completes.
 */
using Request = RemediationDBLib.Request;
using System;
using System.IO;
using System.Threading.Tasks;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using RemediationCommon.Entities;
using RemediationCommon.Misc;
using RemediationDBLib;
using RemediationServiceContractLib;
using Telemetry;

namespace RemediationServiceLib.Engine.Tasks
{
    public class UnfinishedRequestTask
    {
        private static readonly Type _source = typeof(UnfinishedRequestTask);
        private readonly Request _request;

        public UnfinishedRequestTask(Request request)
        {
            _request = request;
        }

        /// <summary>
        /// Returns a new, unstarted Task on every read, so the caller must keep and start the one
        /// instance it got.
        /// </summary>
        public Task Task => new Task(() => DoProcess());

        public void DoProcess()
        {
            Loghelper.Instance.Debug(_source, "UnfinishedRequestTask is running...");

            try
            {
                if(_request.Status == RequestStatus.CompletedBeforeShutdown)
                {
                    CheckAndSetRequestStatus(_request.Id);
                }
                else
                {
                    // The using block disposes the handler whether ProcessRequest returns or
                    // throws.
                    using (var handler = CreateRequestHandler(_request))
                    {
                        CallbackLogManager.Instance.InfoFormat(_source, "[{0}] After reboot restart the request:", _request.Id);
                        handler.ProcessRequest();
                    }
                }
            }
            catch (ServiceShutdownException ex)
            {
                // Both catches keep the exception inside this task, so Engine's Task.WaitAll
                // during Shutdown does not throw an AggregateException for it.
                CallbackLogManager.Instance.Error(_source,
                    string.Format("Request [{0}:{1}] failed because the service shutdown",
                                  _request.Type,
                                  _request.Id),
                    ex,
                    TelemetryStability.ServiceStartFailure);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.Error(_source,
                    string.Format("Request [{0}:{1}] failed.",
                                  _request.Type,
                                  _request.Id),
                    ex,
                    TelemetryStability.ServiceStartFailure);
            }
        }

        private RequestHandlerBase CreateRequestHandler(Request request)
        {
            switch (request.Type)
            {
                case RequestType.Delete:
                    return new DeleteHandler(request.Id);
                case RequestType.Quarantine:
                    return new QuarantineHandler(request.Id);
                case RequestType.Restore:
                    return new RestoreHandler(request.Id);
                case RequestType.DeleteQuarantinedFile:
                    return new DeleteQuarantinedFileHandler(request.Id);
                default:
                    // An unknown type ends up in the general catch of DoProcess and is logged
                    // there.
                    throw new Exception("Unexpected pending request type");
            }
        }

        private void CheckAndSetRequestStatus(long requestId)
        {
            using (var db = new RemediationDB())
            {
                Request request;
                // The request is reloaded through this db instance instead of using _request, and
                // Status is set on that copy before Submit.
                db.GetRequest(requestId, out request);
                var originalFilePath = request.GetOriginalFilePath();

                using (new WowHelper(originalFilePath))
                {
                    // If the original file is still there, the action before shutdown did not take
                    // effect, giving FailedNoChanges; if it is gone, the result is Completed.
                    request.Status = File.Exists(originalFilePath) ? RequestStatus.FailedNoChanges : RequestStatus.Completed;
                }

                // Logs at Warn for FailedNoChanges and at Info otherwise.
                CallbackLogManager.Instance.WriteLog(_source,
                    request.Status == RequestStatus.FailedNoChanges ? LogLevel.Warn : LogLevel.Info,
                    "[{0}] After reboot the request to {1} the file '{2}' - {3}",
                    requestId,
                    request.Type,
                    originalFilePath,
                    request.Status);

                db.Submit();
            }
        }
    }
}

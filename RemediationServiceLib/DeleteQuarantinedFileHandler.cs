/*
 * Deletes the archive of one quarantined file and marks its quarantine record with the id of the
 * deleting request. The public constructors either reload the quarantine id from a stored
 * QuarantinedFileDeletionRequest or take it directly. The protected ones let a subclass supply its
 * own request type. _quarantineId is protected so a subclass can point ExecuteOperation at
 * different records in turn.
 */
using RemediationCommon.Entities;
using RemediationDBLib;
using RemediationServiceContractLib;
using System;
using System.IO;
using EPNetUtils.Helper.Log;
using RemediationCommon;
using EPNetUtils.Helper;

namespace RemediationServiceLib
{
    class DeleteQuarantinedFileHandler : RequestHandlerBase
    {
        #region ctor

        public DeleteQuarantinedFileHandler(Int64 unfinishedRequestId) :
            this(unfinishedRequestId, RequestType.QuarantineDeletion)
        {
        }

        public DeleteQuarantinedFileHandler(Int64 requestId, Int64 quarantineId) :
            this(requestId, quarantineId, RequestType.QuarantineDeletion)
        {
        }

        /// <summary>
        /// Reads the quarantine id from the stored deletion request and copies it into the request
        /// info that is reported to the client.
        /// </summary>
        protected DeleteQuarantinedFileHandler(Int64 unfinishedRequestId, RequestType requestType) :
            base(unfinishedRequestId, requestType)
        {
            RemediationDBLib.Request r = null;
            _db.GetRequest(unfinishedRequestId, out r);
            var quarantineDeletionRequest = r.QuarantinedFileDeletionRequest;
            _quarantineId = quarantineDeletionRequest.QuarantineId;
            _requestInfo.QuarantineId = _quarantineId;
        }

        protected DeleteQuarantinedFileHandler(Int64 requestId, Int64 quarantineId, 
            RequestType requestType) :
            base(requestId, requestType)
        {
            _quarantineId = quarantineId;
            _requestInfo.QuarantineId = _quarantineId;
        }

        #endregion

        #region RequestHandlerBase Override Methods

        protected override void AddRequestDetails()
        {
            RemediationDBLib.QuarantinedFileDeletionRequest r = new RemediationDBLib.QuarantinedFileDeletionRequest()
            {
                RequestId = _requestInfo.RequestId,
                QuarantineId = _quarantineId
            };
            _db.AddRequest(r);
        }

        protected override void ExecuteOperation()
        {
            CallbackLogManager.Instance.InfoFormat(_source, "ExecuteOperation called for id {0}", _quarantineId);
            // Get quarantine from the database
            RemediationDBLib.Quarantine quarantine = null;
            // The record is read through _db, so setting DeleteId below only changes a tracked
            // entity. That change reaches the store only if _db submits later, and the only later
            // call on _db in the base's ProcessRequest is UpdateRequestStatusAndSubmit.
            _db.GetQuarantine(_quarantineId, out quarantine);
            // Delete file
            string archive = PathProvider.QuarantineFullPath(quarantine.ArchivePath);
            // FileInfo.Delete does nothing when the file is already gone, so a missing archive
            // does not fail the request.
            FileInfo f = new FileInfo(archive);
            f.Delete();
            // set its DeleteId
            quarantine.DeleteId = _requestInfo.RequestId;
        }

        #endregion

        #region Fields
        static readonly Type _source = typeof(DeleteQuarantinedFileHandler);

        protected Int64 _quarantineId;
        #endregion
    }
}

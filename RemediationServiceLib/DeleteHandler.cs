/*
 * Deletes a single file on disk as a remediation request, after a false-positive check.
 * AddRequestDetails stores the path and reputation flag, and the stored-request constructor reads
 * them back. The base class drives the order: the detail row is added first, then ExecuteOperation
 * runs inside the base's retry and status mapping.
 */
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using RemediationDBLib;
using RemediationCommon;
using System;
using System.IO;
using QuarantineOperationsLib;
using RemediationServiceContractLib;
using RemediationServiceLib.Helper;
using RemediationCommon.Entities;

namespace RemediationServiceLib
{
    sealed class DeleteHandler : RequestHandlerBase
    {
        #region ctor

        /// <summary>
        /// Rebuilds a handler for a request already in the database. When the stored FilePath is
        /// null, the path comes from RequestHandlerHelper.GetOriginalFilePath, using the database
        /// and the request info.
        /// </summary>
        public DeleteHandler(Int64 unfinishedRequestId) :
            base(unfinishedRequestId, RequestType.Deletion)
        {
            RemediationDBLib.Request r = null;
            _db.GetRequest(unfinishedRequestId, out r);
            var deletionRequest = r.DeletionRequest;
            _filePath = deletionRequest.FilePath ?? RequestHandlerHelper.GetOriginalFilePath(_db, _requestInfo);
            _ignoreReputation = deletionRequest.IgnoreReputation;
        }

        public DeleteHandler(string path, bool ignoreReputation, long requestId) :
            base(requestId, RequestType.Deletion)
        {
            _filePath = path;
            _ignoreReputation = ignoreReputation;
        }

        #endregion
        #region RequestHandlerBase Override Methods

        protected override void AddRequestDetails()
        {
            DeletionRequest r = new DeletionRequest()
            {
                RequestId = _requestInfo.RequestId,
                FilePath = _filePath,
                IgnoreReputation = _ignoreReputation
            };
            _db.AddRequest(r);
        }

        protected override void ExecuteOperation()
        {
            CallbackLogManager.Instance.InfoFormat(_source, "ExecuteOperation called for file {0}", _filePath);
            using (WowHelper wowHelper = new WowHelper(_filePath))
            {
                // Checked after the WowHelper scope opens. The FileNotFoundException makes the
                // base retry once under impersonation, and if it happens again the request is
                // reported as FileNotExist.
                if (!File.Exists(_filePath))
                    throw new FileNotFoundException(_filePath);

                using (QuarantineOperations quarantineManager = new QuarantineOperations(
                    _filePath,
                    PathProvider.QuarantineFolder,
                    SettingsPolicyProvider.Instance.SettingsPolicies.Settings.Password))
                {
                    // Runs before DeleteFile, so any exception from the check leaves the file in
                    // place.
                    quarantineManager.CheckFalsePositives(_ignoreReputation);
                    quarantineManager.DeleteFile();
                }
            }
        }

        #endregion

        #region Fields
        static readonly Type _source = typeof(DeleteHandler);

        readonly bool _ignoreReputation;
        string _filePath;
        #endregion
    }
}

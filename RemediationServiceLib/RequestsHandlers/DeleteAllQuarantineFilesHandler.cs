/*
 * Deletes every quarantined archive not yet marked as deleted by running the single-item deletion
 * for each id. It reports success, partial failure or failure according to how many items failed.
 */
using EPNetUtils.Helper.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using RemediationCommon.Entities;

namespace RemediationServiceLib.RequestsHandlers
{
    class DeleteAllQuarantineFilesHandler : DeleteQuarantinedFileHandler
    {
        const Int64 UNDEFINED_QUARANTINE_ID = 0;

        #region ctor

        public DeleteAllQuarantineFilesHandler(Int64 requestId) :
            base(requestId, UNDEFINED_QUARANTINE_ID, RemediationServiceContractLib.RequestType.QuarantinesDeletion)
        {
        }

        #endregion

        #region RequestHandlerBase Override Methods

        /// <summary>
        /// Empty, so only the base Request row is stored and no quarantine deletion detail row is
        /// added.
        /// </summary>
        protected override void AddRequestDetails()
        {
        }

        protected override void ExecuteOperation()
        {
            CallbackLogManager.Instance.InfoFormat(_source, "ExecuteOperation called for id {0}", _requestInfo.RequestId);
            long[] quarantineIDs = RemediationDBLib.RemediationDB.GetNotDeletedQuarantineList();
            List<long> failedQuarantineIDs = new List<long>();
            foreach (long id in quarantineIDs)
            {
                _quarantineId = id;
                // Each item's exception is caught here, so one failure does not stop the loop, and
                // a FileNotFoundException from one item does not trigger the base's impersonated
                // retry.
                try
                {
                    base.ExecuteOperation();
                }
                catch (Exception ex)
                {
                    CallbackLogManager.Instance.InfoFormat(_source, "Failed deleting quarantine {0} : {1}", _quarantineId, ex.ToString());
                    failedQuarantineIDs.Add(id);
                }
            }

            // With 5 ids and 2 failures, the PartialFailureException gives PartialFailure; with
            // all 5 failing, the plain Exception gives Failed; an empty list gives Success.
            if (failedQuarantineIDs.Count != 0)
            {
                if (quarantineIDs.Count() == failedQuarantineIDs.Count)
                    throw new Exception("Failure deleting all quarantined files");
                throw new PartialFailureException("Failed to delete some quarantined files");
            }
        }
        #endregion

        #region Fields
        static readonly Type _source = typeof(DeleteQuarantinedFileHandler);
        #endregion
    }
}

/*
 * Looks up the original path of a quarantined file through its quarantine record, returning null
 * instead of throwing.
 */
using Quarantine = RemediationDBLib.Quarantine;
using System;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using RemediationCommon.Entities;
using RemediationDBLib;
using RemediationServiceContractLib;

namespace RemediationServiceLib.Helper
{
    public static class RequestHandlerHelper
    {
        private static readonly Type _source = typeof(RequestHandlerHelper);

        public static string GetOriginalFilePath(RemediationDB db, RequestInfo request)
        {
            string originalFilePath;
            try
            {
                Quarantine quarantine;
                db.GetQuarantine(request.QuarantineId, out quarantine);
                originalFilePath = quarantine.Request.GetOriginalFilePath();
            }
            catch
            {
                // Any exception from the lookup, including a null quarantine or request, is logged
                // as a warning. Callers must handle a null path.
                CallbackLogManager.Instance.WarnFormat(_source,
                    "[{0}] Could not find the original file name",
                    request.RequestId);
                originalFilePath = null;
            }
            return originalFilePath;
        }
    }
}

/*
 * Receives event records from a COM caller, with one method each for process, file, network and
 * registry events. Each call wraps its arguments in a record object and checks that record's own
 * validity. A valid record is placed on the engine's shared records queue. Exceptions inside the
 * try are logged and not returned, so the caller sees no error. The process feed also drops events
 * whose signer contains the vendor signer name.
 */
using System;
using System.Runtime.InteropServices;
using NGAV.Core.DataAggregation.Records;
using NGAV.Const;
using NGAV.Logging;

namespace NGAV.Connectors.ComIntefaces
{
    [ComVisible(true)]
    [Guid("751DA4CB-BFCE-474C-978E-6474160FCDC2")]
	[ClassInterface(ClassInterfaceType.None)]
    public class FeedProvider : IFeedProvider
    {
        #region Private members
        private static Type _source = typeof(FeedProvider);
        #endregion
        #region Public Members
        public void EfrPsRecord(int pid, long creationTime, long opTime, string path, string args, string md5, string signer,
                                int pPid, long pCreationTime, int operation)
        {
            // The constructor runs outside the try, so an exception it throws reaches the COM
            // caller instead of the log.
            var record = new RecordPs(pid, creationTime, opTime, path, args, md5, signer, pPid, pCreationTime, operation);
            try
            {
                // This is a case-insensitive substring test. A null signer throws here, and the
                // catch logs the exception and drops the record.
                var isSignedByVendor = signer.ToLower().Contains(Constants.CPsigner.ToLower());
                // IsValid is evaluated first, so an invalid vendor-signed record is still logged
                // as invalid. Only records that are both valid and not vendor-signed are queued.
                if(record.IsValid() && !isSignedByVendor)
                {
                    Core.Engine.Instance.RecordsQueue.Enqueue(record);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }


        public void EfrFileRecord(int pid, long creationTime, long opTime, long opMask, string path, string newPath)
        {
            // The file, network and registry feeds apply only the record's own validation and have
            // no signer filter.
            var record = new RecordFile(pid, creationTime, opTime, opMask, path, newPath);
            try
            {
                if(record.IsValid())
                {
                    Core.Engine.Instance.RecordsQueue.Enqueue(record);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }


        public void EfrNetRecord(int pid, long creationTime, long opTime, int action, string url, uint responseStatusCode,
                                 string referer, string srcIP, uint srcPort, string destIP, uint destPort)
        {
            var record = new RecordNetwork(pid, creationTime, opTime, action, url, responseStatusCode, referer, srcIP, srcPort, destIP,
                                           destPort);
            try
            {
                if(record.IsValid())
                {
                    Core.Engine.Instance.RecordsQueue.Enqueue(record);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }


        public void EfrRegRecord(int pid, long creationTime, long opTime, long opMask, string key, string value, string oldData, string newData)
        {
            var record = new RecordReg(pid, creationTime, opTime, opMask, key, value, oldData, newData);
            try
            {
                if(record.IsValid())
                {
                    Core.Engine.Instance.RecordsQueue.Enqueue(record);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, _source, ex.ToString());
            }
        }
        #endregion
    }
}

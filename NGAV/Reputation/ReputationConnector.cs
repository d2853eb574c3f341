/*
 * Looks up file reputation by MD5 for started processes and keeps the verdicts for later lookups.
 * Initialize must run before AddRequest or GetReputation, because it creates the service client,
 * cache and queue they use. AddRequest puts uncached hashes on the queue, and the queue passes
 * each one to HandleRequest, which asks the service and stores a mapped decision. GetReputation
 * only reads what has been stored. Deinitialize stops and disposes the queue and empties the
 * cache.
 */
using System;
using System.Collections.Generic;
using FR.Entities.DTOs;
using FRService.Library;
using NGAV.Const;
using NGAV.Core.DataAggregation.Records;
using NGAV.FeedManager;
using NGAV.Logging;
using ReputationProvider.Entities.TC.Enum;

namespace NGAV.Reputation
{
    /// <summary>
    /// Singleton that asks the reputation service about MD5s on a background queue. Verdicts go
    /// into an in-memory dictionary that is read under a short lock.
    /// </summary>
    public class ReputationConnector
    {
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor leaves all setup to
        /// Initialize.
        /// </summary>
        private static readonly ReputationConnector _instance = new ReputationConnector();
        private static Type _source = typeof(ReputationConnector);
        /// <summary>
        /// The dictionary is written by the queue handler and read by callers under _cacheLock.
        /// </summary>
        private Dictionary<string, ReputationDecision> _repuationCash;
        private readonly object _cacheLock = new object();
        public RecordsBlockingQueue<string> _requestQueue;
        private IFRService _fr { get; set; }

        public static ReputationConnector Instance{get { return _instance; }}

        private ReputationConnector(){}

        public void Initialize()
        {
            _fr = new FRService.Library.FRService();
            _repuationCash = new Dictionary<string, ReputationDecision>();
            // Once Start is called, HandleRequest runs for each hash taken from this queue.
            _requestQueue = new RecordsBlockingQueue<string>(HandleRequest);
            _requestQueue.Start();
            Logger.Instance.Log(LogLevel.Info, _source, "Reputation initialized");
        }

        public void Deinitialize()
        {
            // The null checks let Deinitialize run even if Initialize never ran.
            if(_requestQueue != null)
            {
                _requestQueue.Stop();
                _requestQueue.Dispose();
            }
            if(_repuationCash != null)
            {
                lock (_cacheLock) { _repuationCash.Clear(); }
            }
           
            Logger.Instance.Log(LogLevel.Info, _source, "Reputation deinitialized");
        }
        /// <summary>
        /// Only hashes already cached are skipped. A hash still waiting on the queue, or whose
        /// answer was never cached, is enqueued again, so repeated starts of one file can cause
        /// repeated service calls. The lock is released before Enqueue, so enqueueing never holds
        /// up cache readers.
        /// </summary>
        public void AddRequest(RecordPs recPs)
        {
            if(!IsValid(recPs))
            {
                return;
            }
            lock (_cacheLock)
            {
                if (_repuationCash.ContainsKey(recPs.MD5))
                {
                    return;
                }
            }
            _requestQueue.Enqueue(recPs.MD5);
        }


        /// <summary>
        /// Never waits on the service. NoExistYet means either still pending or no verdict will ever come,
        /// because errors and unknown hashes are never cached.
        /// </summary>
        public ReputationDecision GetReputation(RecordPs recPs)
        {
            // Invalid records get Error, which callers can tell apart from NoExistYet.
            if (!IsValid(recPs))
            {
                return ReputationDecision.Error;
            }
            ReputationDecision repuationDec;
            lock (_cacheLock)
            {
                if(_repuationCash.TryGetValue(recPs.MD5, out repuationDec))
                {
                    return repuationDec;
                }
            }
            return ReputationDecision.NoExistYet;
        }

        /// <summary>
        /// HashDoesNotExist and ErroredOut are logged at Trace and not cached. Benign maps to
        /// Trusted, Malicious to Malicious, and Malware or Suspicious to Suspicious; the indexer
        /// overwrites any earlier entry. A response code other than Success whose classification
        /// matches none of these stores nothing.
        /// </summary>
        private void HandleRequest(string  md5)
        {
            try
            {
                FileReputationInfoDTO fileReputationInfoDto = _fr.GetFileReputation(md5);
                if (fileReputationInfoDto.ResponseCode == ReputationProvider.Entities.Core.ResponseCode.HashDoesNotExist
                    || fileReputationInfoDto.ResponseCode == ReputationProvider.Entities.Core.ResponseCode.ErroredOut)
                {
                    Logger.Instance.Log(LogLevel.Trace,_source, "Reputation return errorc code: {0} for MDS: {1}", fileReputationInfoDto.ResponseCode.ToString(), md5);
                    return; 
                }
                if (fileReputationInfoDto.Classification == FileClassification.Benign)
                {
                    lock (_cacheLock) { _repuationCash[md5] = ReputationDecision.Trusted; }
                    return;
                }
                if (fileReputationInfoDto.Classification == FileClassification.Malicious)
                {
                    lock (_cacheLock) { _repuationCash[md5] = ReputationDecision.Malicious; }
                    return;
                }
                if (fileReputationInfoDto.Classification == FileClassification.Malware ||
                    fileReputationInfoDto.Classification == FileClassification.Suspicious)
                {
                    lock (_cacheLock) { _repuationCash[md5] = ReputationDecision.Suspicious; }
                    return;
                }
                // Success is checked after Classification, so a Success response is stored as
                // Unknown only when its classification matched none of the above.
                if (fileReputationInfoDto.ResponseCode == ReputationProvider.Entities.Core.ResponseCode.Success)
                {
                    lock (_cacheLock) { _repuationCash[md5] = ReputationDecision.Unknown; }
                    return;
                }
            }
            catch (Exception e)
            {
                // When the service call throws, the error is logged and nothing is cached, so a
                // later AddRequest for the same hash queries the service again.
                Logger.Instance.Log(LogLevel.Error, _source, e.ToString());
            }
        }

        /// <summary>
        /// A null record throws. Otherwise only process-start records whose MD5 differs from the
        /// fixed string compared here pass.
        /// </summary>
        private bool IsValid(RecordPs recPs)
        {
            if (recPs.MD5 == "00000000000000000000000000000000")
            {
                return false;
            }
            if (recPs.Op != ProcessOp.Started)
            {
                return false;
            }
            return true;
        }       
    }
}

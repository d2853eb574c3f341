/*
 * Handles a request to terminate processes. A constructor resolves the target processes once,
 * either from a process id or from an executable path, and stores them with the caller's creation
 * time and false-positive setting. AddRequestDetails records one ProcessTerminationRequest per
 * resolved process. ExecuteOperation terminates only those processes whose start time matches the
 * given creation time. It throws if nothing was resolved, or if nothing matched.
 */
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using RemediationCommon.Entities;
using RemediationCommon.Helper;
using RemediationCommon.Helper.Log;
using RemediationDBLib;
using RemediationServiceContractLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RemediationServiceLib
{
    internal sealed class TerminateProcessHandler : RequestHandlerBase
    {
        private readonly static Type _source = typeof(TerminateProcessHandler);

        private readonly bool _ignoreFalsePositives;
        private readonly long _creationTime;
        private readonly IEnumerable<Process> _processes;

        public TerminateProcessHandler(int processId, long creationTime, bool ignoreFalsePositives, string incidentId, long requestId) : base(requestId, RequestType.TERMINATE_PROCESS)
        {
            _ignoreFalsePositives = ignoreFalsePositives;
            _requestInfo.IncidentId = incidentId;
            _creationTime = creationTime;

            var process = ProcessHelper.GetProcessById(processId);
            // An unknown process id gives an empty sequence, so the failure surfaces later in
            // ExecuteOperation as ProcessNotFoundException rather than here.
            _processes = process != null ? new Process[] { process } : Enumerable.Empty<Process>();
        }

        public TerminateProcessHandler(string path, long creationTime, bool ignoreFalsePositives, string incidentId, long requestId) : base(requestId, RequestType.TERMINATE_PROCESS)
        {
            _ignoreFalsePositives = ignoreFalsePositives;
            _requestInfo.IncidentId = incidentId;
            _creationTime = creationTime;

            _processes = ProcessHelper.GetProcessByPath(path);
        }

        protected override void AddRequestDetails()
        {
            string fullPath = null;

            // One request row is written per resolved process, so an empty set writes no rows.
            foreach (var process in _processes)
            {
                ProcessHelper.TryGetFullPath(process, ref fullPath);

                var processRequest = new ProcessTerminationRequest()
                {
                    RequestId = _requestInfo.RequestId,
                    Pid = process.Id,
                    Path = fullPath,
                    CreationTime = _creationTime,
                    IncidentId = _requestInfo.IncidentId,
                    IgnoreFalsePositives = _ignoreFalsePositives
                };

                _db.AddRequest(processRequest);
            }
        }

        protected override void ExecuteOperation()
        {
            CallbackLogManager.Instance.InfoFormat(_source, "ExecuteOperation called for {0} process", _processes.Count());

            // This check runs before the loop so an empty set raises ProcessNotFoundException
            // instead of the generic mismatch exception below.
            if (_processes.Count() == 0)
            {
                throw new ProcessNotFoundException("No process to terminate");
            }

            bool terminatedAtLeastOne = false;
            foreach (var process in _processes)
            {
                // The start time is converted to Unix UTC to match the caller's value; for
                // example, received 1000 against calculated 1005 means the process is skipped, not
                // killed.
                var creationTime = process.StartTime.ToUnixTimeUTC();
                if (creationTime != _creationTime)
                {
                    CallbackLogManager.Instance.WarnFormat(_source, "Skipping process {0}, incorrect creation time: Received: {1} calculated {2}", process.Id, _creationTime, creationTime);
                    continue;
                }

                // The flag records a matching creation time, not a completed termination.
                terminatedAtLeastOne = true;
                QuarantineOperationsLib.QuarantineOperations.TerminateProcess(process, _ignoreFalsePositives);
            }

            // This is reached only when processes were found but none had the expected creation
            // time.
            if (!terminatedAtLeastOne)
            {
                throw new Exception("No process found with given creation time");
            }
        }
    }
}

/*
 * Builds the record for one process start or stop event. It lowercases the path, arguments, hash
 * and signer, and substitutes constants when the arguments or signer are empty. It also derives
 * the parent key that the execution tree uses to attach a started process under its parent. A
 * stopped event also gets a wall-clock stop time, which the tree reads to decide when the process
 * may be dropped, and FurtherValidate accepts each event type by its own rule.
 */
using System;
using NGAV.Core.SuspiciousEvent;
using NGAV.Const;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Helpers;
using NGAV.Logging;

namespace NGAV.Core.DataAggregation.Records
{
    public class RecordPs : RecordBase
    {
        private static Type _source = typeof(RecordPs);      
        public string Path { get; set; }
        public string Args { get; set; }
        public string MD5 { get; set; }
        public string Signer { get; set; }
        public string PPidCreationTime { get; set; }
        public int PPid { get; set; }
        public long PCreationTime { get; set; }
        /// <summary>
        /// Time of day in UTC when a Stopped record was built, not its OpTime; it stays zero for
        /// every other operation.
        /// </summary>
        public TimeSpan PStoppedTime { get; set; }
        public ProcessOp Op { get; set; }
        public RecordPs(int pid, long creationTime, long opTime, string path, string args, string md5, string signer, int pPid, long pCreationTime, int operation)
            : base(pid, creationTime, opTime)
        {
            // path and md5 are lowercased directly, so both must be non-null; args and signer may
            // be null or empty.
            Path = path.ToLower();
            Args = string.IsNullOrEmpty(args) ? Constants.ImageNoArgs.ToLower() : args.ToLower(); ;
            MD5 = md5.ToLower();
            Signer = string.IsNullOrEmpty(signer) ? Constants.ImageNotSigned : signer.ToLower();
            PPid = pPid;
            PCreationTime = pCreationTime;
            Op = HelperEnum.FromProcessOpToEnum(operation);
            SetPPidCreationTime();
            if (Op == ProcessOp.Stopped)
            {
                PStoppedTime = DateTime.UtcNow.TimeOfDay;
            }
            RecordType = DataType.Process;
        }

        public override string ToString()
        {
            return string.Format(
                @"
                Record Type: {0}
                PidCreationTime: {1}
                Path: {2}
                Args: {3}
                MD5: {4}
                Signer: {5}
                PPid: {6}
                PCreationTime: {7}
                Op: {8}", RecordType.ToString(), PidCreationTime, Path, Args, MD5, Signer, PPid, PCreationTime, Op.ToString());
        }
        
        private void SetPPidCreationTime()
        {
            // Joins the parent pid and creation time, e.g. PPid 4 and PCreationTime 1234 give
            // "4_1234"; the tree compares this with node PidCreationTime values to find the parent
            // node.
            PPidCreationTime = PPid.ToString() + "_" + PCreationTime.ToString();
        }

        protected override bool FurtherValidate()
        {
            // Started needs a non-empty path, and Stopped only needs OpTime to be no earlier than
            // CreationTime; Unknown and any other value are rejected.
            switch (Op)
            {
                case ProcessOp.Started:
                    return !string.IsNullOrEmpty(Path);
                case ProcessOp.Stopped:
                    return OpTime >= CreationTime;
                case ProcessOp.Unknown:
                default:
                    return false;          
            }
        }
    }
}

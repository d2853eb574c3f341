/*
 * File-operation record that lower-cases its paths and turns the numeric operation mask into text,
 * keeping both the number and the text.
 */
using System;
using NGAV.Const;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Helpers;

namespace NGAV.Core.DataAggregation.Records
{
    public class RecordFile : RecordBase
    {
        public string Path_ { get; set; }
        public string NewPath { get; set; }
        public string OpMask { get; set; }
        public long NumOpMask { get; set; }

        private static Type _source = typeof(RecordFile);

        /// <summary>
        /// Both path and newPath are lower-cased, so neither may be null, even when the operation
        /// has no new path. The text form of the mask comes from HelperOpMask.MatchFileMask.
        /// </summary>
        public RecordFile(int pid, long creationTime, long opTime, long opMask, string path, string newPath)
            :base(pid, creationTime, opTime)
        {
            NumOpMask = opMask;
            OpMask = HelperOpMask.MatchFileMask(opMask);
            Path_ = path.ToLower();
            NewPath = newPath.ToLower();
            RecordType = DataType.File;
        }

        public override string ToString()
        {
            return
                $@"
                Record Type: {RecordType}
                PidCreationTime: {PidCreationTime}
                Path: {Path_}
                NewPath: {NewPath}
                OpMask: {OpMask}
                NumOpMask: {NumOpMask}";
        }

        /// <summary>
        /// A record with empty mask text or an empty path is rejected; NewPath may be empty.
        /// </summary>
        protected override bool FurtherValidate()
        {
            if (string.IsNullOrEmpty(OpMask) || string.IsNullOrEmpty(Path_))
            {
                return false;
            }
            return true;
        }
    }
}

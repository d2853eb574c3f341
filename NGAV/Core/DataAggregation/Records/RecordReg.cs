/*
 * Registry-operation record that lower-cases the key, value name and data. It keeps the operation
 * mask both as a number and as the text from HelperOpMask.MatchedRegMask.
 */
using System;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Const;
using NGAV.Helpers;

namespace NGAV.Core.DataAggregation.Records
{
    public class RecordReg : RecordBase
    {
        private static Type _source = typeof(RecordReg);

        public string Key { get; set; }
        public string Value { get; set; }
        public string NewData { get; set; }
        public string OldData { get; set; }
        public string OpMask { get; set; }
        public long NumOpMask { get; set; }

        /// <summary>
        /// All four strings are lower-cased, so each must be non-null; a caller with no old or new
        /// data has to pass an empty string.
        /// </summary>
        public RecordReg(int pid, long creationTime, long opTime, long opMask,
            string key, string value, string oldData, string newData) : base(pid, creationTime, opTime)
        {
            NumOpMask = opMask;
            OpMask = HelperOpMask.MatchedRegMask(opMask);
            Key = key.ToLower();
            Value = value.ToLower();
            OldData = oldData.ToLower();
            NewData = newData.ToLower();
            RecordType = DataType.Registry;
        }

        /// <summary>
        /// Only the mask text and the key are required; the value name and both data fields may be
        /// empty.
        /// </summary>
        protected override bool FurtherValidate()
        {
            if (string.IsNullOrEmpty(OpMask) || string.IsNullOrEmpty(Key))
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return
                $@"
                Record Type: {RecordType}
                PidCreationTime: {PidCreationTime}
                Key: {Key}
                Value: {Value}
                NewData: {NewData}
                OldData: {OldData}
                OpMask: {OpMask}
                NumOpMask: {NumOpMask}";
        }
    }
}

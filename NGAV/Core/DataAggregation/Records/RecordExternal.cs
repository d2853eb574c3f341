/*
 * A record type for external sources. It carries only the base pid and times and tags itself
 * External. It adds no checks of its own, so its validity rests on the base pid and creation-time
 * rule.
 */
using System;
using NGAV.Const;
using NGAV.Core.Signatures;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Logging;

namespace NGAV.Core.DataAggregation.Records
{
    public class RecordExternal :  RecordBase
    {
        #region Public Members
        public RecordExternal(int pid, long creationTime, long opTime) 
            : base(pid, creationTime, opTime)
        {
            RecordType = DataType.External;
        }

        
        public override string ToString()
        {
            return $@"
                Record Type: {RecordType.ToString()}
                PidCreationTime: {PidCreationTime}";
        }

        /// <summary>
        /// Always true, so IsValid depends only on RecordBase's pid and time test.
        /// </summary>
        protected override bool FurtherValidate()
        {
            return true;
        }
        #endregion
    }
}

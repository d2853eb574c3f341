using NGAV.Const;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    /// <summary>
    /// An indicator as parsed: its name (the token rules use, lower-case), uid and record type.
    /// </summary>
    public abstract class ParserBaseIndocator
    {
        public string name { get; set; }
        public string uid { get; set; }
        public DataType IndicatorType { get; set; }
    }

    /// <summary>
    /// What an indicator looks for in a record, and how many hits it takes.
    /// </summary>
    public abstract class ParserBaseIndicatorInfo
    {
        protected ParserBaseIndicatorInfo()
        {
            Count = new Count();
        }

        public Count Count { get; set; }

        /// <summary>
        /// Compiles the patterns.
        /// </summary>
        public abstract void CreatePattern();

        /// <summary>
        /// Throws IndicatorNotValidException for an indicator that can't match.
        /// </summary>
        public abstract void IsValid();
    }
}

/*
 * Describes a process indicator from a parsed signature: one regex attribute each for path,
 * arguments, MD5 and signer, grouped in PsIndicatorInfo and wrapped by PsIndicator, which tags
 * itself with the Process data type. IsValid checks how many attributes carry patterns, and
 * CreatePattern builds each attribute's regex using the shared unique flag from Count.
 */
using NGAV.Core.Exceptions;
using NGAV.Const;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    public class PsIndicatorPath : ParserBaseIndicatorAttribue
    {
      
    }

    public class PsIndicatorArgs : ParserBaseIndicatorAttribue
    {
       
    }

    public class PsIndicatorMd5 : ParserBaseIndicatorAttribue
    {
     
    }

    public class PsIndicatorSigner : ParserBaseIndicatorAttribue
    {
 
    }

    public class PsIndicatorInfo : ParserBaseIndicatorInfo
    {
        #region DataMembers
        public PsIndicatorPath psIndicatorPath { get; set; }
        public PsIndicatorArgs psIndicatorArgs { get; set; }
        public PsIndicatorMd5 psIndicatorMd5 { get; set; }
        public PsIndicatorSigner psIndicatorSigner { get; set; }

        /// <summary>
        /// Each attribute starts as a new instance, so IsValid and CreatePattern can read them
        /// without null checks.
        /// </summary>
        public PsIndicatorInfo()
        {
            psIndicatorPath = new PsIndicatorPath();
            psIndicatorArgs = new PsIndicatorArgs();
            psIndicatorMd5 = new PsIndicatorMd5();
            psIndicatorSigner = new PsIndicatorSigner();
        }
        #endregion DataMembers

        #region Public Methods
        /// <summary>
        /// Counts attributes with at least one pattern and throws IndicatorNotValidException when
        /// none have any, or when Count.unique is set and more than one has patterns; e.g. path and
        /// MD5 patterns with unique set give a count of 2 and throw, while path alone passes.
        /// </summary>
        public override void IsValid()
        {
            int patterns = 0;
            if (psIndicatorPath.RegexPattens.Count != 0)
            {
                patterns++;
            }
            if (psIndicatorArgs.RegexPattens.Count != 0)
            {
                patterns++;
            }
            if (psIndicatorMd5.RegexPattens.Count != 0)
            {
                patterns++;
            }
            if (psIndicatorSigner.RegexPattens.Count != 0)
            {
                patterns++;
            }
            if (patterns == 0)
            {
                throw new IndicatorNotValidException("All_Patterns_Are_Empty");
            }
            else if (Count.unique && patterns != 1)
            {
                throw new IndicatorNotValidException("Unique_Attribute_Not_Allowed_In_Multiply_Patterns_Types");
            }
        }

        public override void CreatePattern()
        {
            // All four attributes are built, including ones with no patterns, and each receives
            // the same unique flag.
            psIndicatorPath.CreateRegexPattern(Count.unique);
            psIndicatorArgs.CreateRegexPattern(Count.unique);
            psIndicatorMd5.CreateRegexPattern(Count.unique);
            psIndicatorSigner.CreateRegexPattern(Count.unique);
        }
    
        public override string ToString()
        {
            return string.Format(@"
                PsIndicatorPath: {0}
                PsIndicatorArgs: {1}
                PsIndicatorMd5: {2}
                PsIndicatorSigner: {3}", psIndicatorPath.ToString(), psIndicatorArgs.ToString(), psIndicatorMd5.ToString(),psIndicatorSigner.ToString());
        }
        #endregion Public Methods
    }

    public class PsIndicator : ParserBaseIndocator
    {
        #region DataMembers
        public PsIndicatorInfo psIndicatorInfo { get; set; }

        public PsIndicator()
        {
            psIndicatorInfo = new PsIndicatorInfo();
            IndicatorType = DataType.Process;
        }
        #endregion DataMembers
    }
}

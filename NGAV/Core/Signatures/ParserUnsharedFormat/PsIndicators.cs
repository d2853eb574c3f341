/*
 * Holds the list of parsed process indicators, starting empty so callers can add without a null
 * check.
 */
using System.Collections.Generic;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    public class PsIndicators
    {
        #region DataMembers
        public List<PsIndicator> psIndicators { get; set; }
        public PsIndicators()
        {
            psIndicators = new List<PsIndicator>();
        }
        #endregion DataMembers
    }
}

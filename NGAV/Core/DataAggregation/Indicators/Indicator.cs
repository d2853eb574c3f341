/*
 * Pairs an indicator ID with its parsed info. The constructor builds the info's pattern right
 * away, so a null info throws there. Validate calls IsValid on the info and returns nothing.
 */
using NGAV.Core.Signatures.ParserUnsharedFormat;
using NGAV.Logging;

namespace NGAV.Core.DataAggregation.Indicators
{
    public class Indicator
    {
        public string ID { get; set; }
        public ParserBaseIndicatorInfo Info { get; set; }
        public Indicator(string id, ParserBaseIndicatorInfo info)
        {
            info.CreatePattern();
            ID = id;
            Info = info;
        }

        public void Validate()
        {
            Info.IsValid();
        }

        public override string ToString()
        {
            return $@"
            Indicator Name: {ID}
            Indicator Info {Info.ToString()}";
        }
    }
}

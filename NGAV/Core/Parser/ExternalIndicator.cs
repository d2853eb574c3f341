using System;
using NGAV.Const;
using NGAV.Core.Exceptions;
using NGAV.Core.Signatures.ParserUnsharedFormat;

namespace NGAV.Core.Parser
{
    /// <summary>
    /// An indicator's *_info.json: its record type and the uid of its body file.
    /// </summary>
    public class ParserIndicatorInfo
    {
        public string type { get; set; }
        public string uid { get; set; }
    }

    /// <summary>
    /// Matches a trigger the backup component reports (ranking, dummypotfilesmodified, mbrdetection).
    /// </summary>
    public class ExternalIndicatorInfo : ParserBaseIndicatorInfo
    {
        public ExternalIndicatorInfo()
        {
            trigger = string.Empty;
        }

        public string trigger { get; set; }

        public override void CreatePattern()
        {
            trigger = (trigger ?? string.Empty).ToLower();
        }

        public override void IsValid()
        {
            TriggerFromBackup parsed;
            if (!Enum.TryParse(trigger, true, out parsed) || parsed == TriggerFromBackup.Unknown)
            {
                throw new IndicatorNotValidException("External_Trigger_Not_Valid");
            }
        }

        public override string ToString()
        {
            return "Trigger: " + trigger;
        }
    }

    public class ExternalIndicator : ParserBaseIndocator
    {
        public ExternalIndicator()
        {
            externalIndicatorInfo = new ExternalIndicatorInfo();
            IndicatorType = DataType.External;
        }

        public ExternalIndicatorInfo externalIndicatorInfo { get; set; }
    }
}

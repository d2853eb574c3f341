/*
 * A per-hash result that adds a reputation verdict, findings and a result code to a JRepObject.
 */
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.TC.Enum;

namespace ReputationProvider.Entities.TC
{
    public class JHashInfoDTO : JRepObject
    {
        /// <summary>
        /// Takes the given object's payload and all four metadata values.
        /// </summary>
        public JHashInfoDTO(JRepObject obj) : base(obj, obj.ProviderName, obj.StatusCode, obj.StatusText, obj.Retry)
        {

        }

        public string ResourceName { get; set; }

        /// <summary>
        /// Aliases ResourceName, so setting either one changes both.
        /// </summary>
        public string Resource { get { return ResourceName; } set { ResourceName = value; } }

        public JReputationDataDTO ReputationData { get; set; }

        public JFindingsDataDTO Findings { get; set; }

        public ResponseCodeTC ResponseCode { get; set; }
    }
}

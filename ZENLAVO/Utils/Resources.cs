/*
 * Supplies localized status strings to the value converters. Each property calls the inherited
 * LoadString with its resource id on every read, so nothing is cached in this class.
 * ConverterHelper hands out one shared instance.
 */
namespace ZENLAVO.Utils
{
    class Resources : Resourcestore
    {
        public string ConvertDeleted
        {
            get
            {
                return LoadString("IDS_CONVERT_DELETED");
            }
        }
        public string ConvertQuarantined
        {
            get
            {
                return LoadString("IDS_CONVERT_QUARANTINED");
            }
        }
        public string ConvertRestored
        {
            get
            {
                return LoadString("IDS_CONVERT_RESTORED");
            }
        }
        public string ConvertRestoreFailed
        {
            get
            {
                return LoadString("IDS_CONVERT_RESTOREFAILED");
            }
        }
        /// <summary>
        /// StatusTextConverter returns this text for any status code it does not recognize.
        /// </summary>
        public string ConvertChanged
        {
            get
            {
                return LoadString("IDS_CONVERT_CHANGED");
            }
        }
        public string ConvertRepaired
        {
            get
            {
                return LoadString("IDS_CONVERT_REPAIRED");
            }
        }
        public string ConvertFailed
        {
            get
            {
                return LoadString("IDS_CONVERT_FAILED");
            }
        }
    }
}

using Microsoft.Win32;

namespace ZENLAVO.Utils
{
    /// <summary>
    /// Manages sending tracking pixels.
    /// </summary>
    class TrackingPixel
    {
        #region Public Types

        public enum eTrackingPixelType { eACTIVATION = 0, eBUY_NOW = 1 };

        #endregion Public Types

        #region Public Methods

        /// <summary>
        /// Sends GET request to tracking pixel URL.
        /// </summary>
        /// <param name="Type">The type of tracking pixel URL to send.</param>
        public static void SendGetRequest(eTrackingPixelType Type)
        {
            // Get URL from registry.
            string trackingPixelUrl = (string)Registry.GetValue(App.ZENLAVO_LM_REG_KEY, "Pixel", null);
            if (trackingPixelUrl == null)
            {
                Logger.Info("{0}:  No tracking pixel URL found.", Type.ToString());
                return;
            }

            // Update parameters.
            switch (Type)
            {
                case eTrackingPixelType.eACTIVATION:
                    // Appends with "&", so the stored URL is expected to already contain a query
                    // string.
                    trackingPixelUrl += "&conv_type=activation";
                    break;
                case eTrackingPixelType.eBUY_NOW:
                    trackingPixelUrl += "&conv_type=buynow";
                    break;
            }

            // Send tracking pixel URL synchronously.
            string response;
            string error;
            // Blocks the caller for up to the two-minute download timeout. Failures are only
            // logged, never thrown.
            bool success = Net.GetWebStringSynchronous(trackingPixelUrl, out response, out error);

            // Log the result.
            if (success)
            {
                Logger.Info("Successfully made GET request for tracking pixel URL = {0}, Response={1}", trackingPixelUrl, response != null ? response : "<null>");
            }
            else
            {
                Logger.Warning("Error when making GET request for tracking pixel URL = {0}, Response={1}, Error={2}", trackingPixelUrl, response != null ? response : "<null>", error != null ? error : "<null>");
            }
        }

        #endregion Public Methods
    }
}

/*
 * Sets up analytics tracking for the app. One shared manager, reached through Current, creates
 * trackers stamped with the app name, version and license SKU. A private platform provider answers
 * the SDK's questions about client id, language, user agent and country. The provider keeps the
 * user agent per instance and the country code in a static field that all instances share. The
 * country lookup is a blocking web request, made whenever LocationOverride is read and no code is
 * stored yet.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Globalization;

using ZACSCommon;
using Newtonsoft.Json;

namespace CmnTelem
{
    /// <summary>
    /// Manager class
    /// </summary>
    public class GoogleAnalyticsManager : GoogleAnalytics.TrackerManager
    {
        private static GoogleAnalyticsManager current;
        public GoogleAnalyticsManager(GoogleAnalytics.IPlatformInfoProvider platformInfoProvider) : base(platformInfoProvider) { }
        /// <summary>
        /// Built on the first read with a new PlatformInfoProvider; later reads return the same
        /// instance, so settings put on it hold for every tracker it creates.
        /// </summary>
        public static GoogleAnalyticsManager Current{
            get
            {
                if (current == null)
                {
                    current = new GoogleAnalyticsManager(new PlatformInfoProvider());
                }
                return current;
            }
        }

        public override GoogleAnalytics.Tracker CreateTracker(string propertyId)
        {
            GoogleAnalytics.Tracker result = base.CreateTracker(propertyId);
            result.AppName = "ZENLAVO";
            result.AppVersion = ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.ApplicationVersionStr;
            // Null when no license manager exists yet, because of the null-conditional access.
            result.AppInstallerId = License.LicenseManager.Manager?.SKU;

            return result;
        }

        private class PlatformInfoProvider : GoogleAnalytics.IPlatformInfoProvider
        {
            /// <summary>
            /// Shape of the JSON the lookup service returns; only country_code is read from it.
            /// </summary>
            private class IPDataResponse
            {
                public string ip { get; set; }
                public string city { get; set; }
                public string region { get; set; }
                public string country_name { get; set; }
                public string country_code { get; set; }
                public string continent_name { get; set; }
                public string continent_code { get; set; }
                public double latitude { get; set; }
                public double longitude { get; set; }
                public string asn { get; set; }
                public string organisation { get; set; }
                public string postal { get; set; }
                public string calling_code { get; set; }
                public string flag { get; set; }
            }

            /// <summary>
            /// A new ProductData is built on each read, so the id follows whatever BrandID reports
            /// at that moment.
            /// </summary>
            public string AnonymousClientId => new ZENLAVO.ProductData().BrandID;

            public int? ScreenColors => null;

            public GoogleAnalytics.Dimensions? ScreenResolution
            {
                get { return null; }
                private set
                {
                    ScreenResolution = value;
                    ScreenResolutionChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            private string _UserAgent;
            public string UserAgent
            {
                get
                {
                    // Built on the first read and kept for the life of this provider.
                    return _UserAgent ?? (_UserAgent = GetUserAgent());
                }
            }

            public string UserLanguage
            {
                get
                {
                    // Assumes Application.Current is a ZENLAVO.App; a forced app culture wins over
                    // the thread's current culture.
                    CultureInfo forcedCulture = ((ZENLAVO.App)System.Windows.Application.Current).GetCulture();
                    if (forcedCulture != null)
                        return forcedCulture.Name;
                    else
                        return CultureInfo.CurrentCulture.Name;
                }
            }

            /// <summary>
            /// Null or empty means not known yet, so a failed fetch or parse is retried on the next
            /// read; once a code is stored, every provider instance shares it.
            /// </summary>
            private static string _loc = string.Empty;
            public string LocationOverride
            {
                get
                {
                    //get the country data
                    if (!string.IsNullOrEmpty(_loc))
                        return _loc;
                    else
                    {
                        try
                        {
                            // Blocks the calling thread until the request finishes; a false return
                            // leaves _loc unchanged, so empty is returned.
                            if (ZENLAVO.Utils.Net.GetWebStringSynchronous("https://api.ipdata.co", out var result, out _))
                            {
                                try
                                {
                                    // Malformed JSON throws and is caught below; a response
                                    // without country_code stores null, which counts as unknown
                                    // next time.
                                    _loc = JsonConvert.DeserializeObject<IPDataResponse>(result).country_code;
                                    Logger.InfoOnce("[LocationOverride][get] Successfully received country code: {0}", _loc);
                                }
                                catch (Exception) { Logger.Error("[LocationOverride][get] Unable to parse: {0}", result); }
                            }
                        }
                        catch (Exception x) { Logger.ErrorOnce("[LocationOverride] could not fetch data, could have exceeded limit.", x.Message); }

                        return _loc;
                    }
                }
            }

            public string DataSource => "ZENLAVO";

            public GoogleAnalytics.Dimensions? ViewPortResolution
            {
                get { return null; }
                private set
                {
                    ViewPortResolution = value;
                    ViewPortResolutionChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public event EventHandler ScreenResolutionChanged;
            public event EventHandler ViewPortResolutionChanged;

            /// <summary>
            /// Nothing is done here when the SDK signals a hit.
            /// </summary>
            public void OnTracking()
            {
            }

            private string GetUserAgent()
            {
                // Depends on the operating system, not the process: a 32-bit process on 64-bit
                // Windows still reports Win64; X64.
                string operatingSystem = Environment.Is64BitOperatingSystem ? "Win64; X64" : "Win32; X86";
                Version osVersion = Environment.OSVersion.Version;
                string osVersionString = string.Format("{0}.{1}.{2}", osVersion.Major, osVersion.Minor, osVersion.Build);
                // The NT token is the full text of the OS Version object, for example Mozilla/5.0
                // (Windows NT 10.0.x.y; Win64; X64).
                return string.Format("Mozilla/5.0 (Windows NT {0}; {1})", osVersion, operatingSystem);
            }
        }
    }
}

/*
 * Sets up Google Analytics tracking. A lazily created singleton manager builds trackers stamped
 * with the app name, the version and, when LicenseChecker supplies one, the SKU as installer ID. A
 * nested platform provider gives the library App.SI as the client ID, a country code fetched from
 * an IP lookup service, a language chosen by partner ID, and a Windows-style user agent built from
 * the OS version.
 */
using System;
using GoogleAnalytics;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Web.Script.Serialization;

namespace ZENLAVO.Utils
{
    public class GoogleAnalyticsManager : TrackerManager
    {
        private static GoogleAnalyticsManager current;

        public GoogleAnalyticsManager(IPlatformInfoProvider platformInfoProvider) : base(platformInfoProvider) { }

        /// <summary>
        /// Created on first access without any locking; new hides the base Current, so callers
        /// reaching it through this type get a manager built with this provider.
        /// </summary>
        new public static GoogleAnalyticsManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new GoogleAnalyticsManager(new PlatformInfoProvider());
                }

                return current;
            }
        }
        public override Tracker CreateTracker(string propertyId)
        {
            var ret = base.CreateTracker(propertyId);

            ret.AppName			= "ZENLAVO";
            ret.AppVersion		= App.VersionStr;

            string sku = string.Empty;

            // The SKU is used only when GetSKU succeeds and returns a non-empty value; otherwise
            // AppInstallerId stays as the base tracker set it.
            if(LicenseChecker.GetSKU(out sku) && !string.IsNullOrEmpty(sku))
            {
                ret.AppInstallerId = sku;
            }

            return ret;
        }

        private class PlatformInfoProvider : IPlatformInfoProvider
        {
            #region IPlatformInfoProvider

            public string AnonymousClientId
            {
                get
                {
                    return App.SI;
                }
            }
            public int? ScreenColors
            {
                get { return null; }
            }

            private static string _loc = string.Empty;
            /// <summary>
            /// Caches the country code in a static field after the first successful parse. While it
            /// is still empty, every read repeats the synchronous web request, so a failing lookup
            /// costs a round trip on each access.
            /// </summary>
            public string LocationOverride
            {
                get
                {
                    if (!string.IsNullOrEmpty(_loc))
                    {
                        return _loc;
                    }

                    string response;
                    string errMsg;
                    if (Net.GetWebStringSynchronous("https://api.ipdata.co", out response, out errMsg))
                    {
                        try
                        {
                            var serializer = new JavaScriptSerializer();
                            var ipData = serializer.Deserialize<IPDataResponse>(response);

                            _loc = ipData.country_code;
                        }
                        catch (Exception)
                        {
                            Logger.Error("[LocationOverride][get] Unable to parse: {0}", response);
                        }
                    }

                    return _loc;
                }
            }
            public string DataSource { get { return "ZENLAVO"; } }

            /// <summary>
            /// Neither is assigned here, so both stay null and the two resolution events are never
            /// raised.
            /// </summary>
            public Dimensions? ScreenResolution { get; private set; }
            public Dimensions? ViewPortResolution { get; private set; }
            public string UserLanguage
            {
                get
                {
                    // The partner check is case-insensitive through ToUpper; every other partner
                    // ID gets en-US.
                    if ("BI".Equals(App.PartnerId.ToUpper()))
                    {
                        return "he-IL";
                    }

                    return "en-US";
                }
            }

            public string UserAgent
            {
                get
                {
                    if (_UserAgent == null)
                    {
                        _UserAgent = GetUserAgent();
                    }

                    return _UserAgent;
                }
            }
            public event EventHandler ScreenResolutionChanged;
            public event EventHandler ViewPortResolutionChanged;

            string _UserAgent;

            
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
                public string currency { get; set; }
                public string currency_symbol { get; set; }
                public string calling_code { get; set; }
                public string flag { get; set; }
                public string time_zone { get; set; }
            }
            public void OnTracking()
            {
            }
            #endregion

            #region Methods

            /// <summary>
            /// For example, OS version 10.0.19045 on a 64-bit system gives "Mozilla/5.0 (Windows NT
            /// 10.0.19045; Win64; X64)".
            /// </summary>
            private string GetUserAgent()
            {
                var architecture = Environment.Is64BitOperatingSystem ? "Win64; X64" : "Win32; X86";
                var v = Environment.OSVersion.Version;
                var osVersion = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);

                return string.Format("Mozilla/5.0 (Windows NT {0}; {1})", osVersion, architecture);
            }

            #endregion
        }
    }
}

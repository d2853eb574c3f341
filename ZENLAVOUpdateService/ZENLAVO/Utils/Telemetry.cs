/*
 * Reports service events to a remote endpoint over HTTP without blocking the caller. Submit starts
 * a thread that gathers device details (registry values, cached OS version and architecture,
 * assembly file version), merges in any extra parameters the caller passed, and hands the set to
 * UploadToET1. UploadToET1 joins the pairs into one query string, Base64-encodes it and sends a
 * synchronous GET through Net. Failures are only logged, so telemetry never reaches or stops the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;
using System.Threading;

using Microsoft.Win32;

using ZENLAVO.Diagnostics;
using ZENLAVO.Network;
using ZENLAVO.Processes;

namespace ZENLAVO.Utils
{
    public class Telemetry
    {
        /// <summary>
        /// Cache fields shared by all submit threads; OS and Architecture are filled on first use
        /// and reused afterwards.
        /// </summary>
        private static string UserName = null;
        private static string SKU = null;
        private static string OS = null;
        private static string Architecture = null;

        /// <summary>
        /// The registry value ET1 under the ZENLAVO key, where set, else the default host.
        /// </summary>
        private static string ET1_BASE_URL { get { return (string)Registry.GetValue(ZENLAVO_LM_REG_KEY, "ET1", null) ?? "et1.evnonia.example/V1"; } }

        private static readonly string ZENLAVO_LM_REG_KEY = @"HKEY_LOCAL_MACHINE\Software\WeldeVel\Zenlavo";

        /// <summary>
        /// Each access reads the registry again, so SubmitThread's several references can see
        /// different values if the key changes meanwhile.
        /// </summary>
        private static string DeviceId { get { return (string)Registry.GetValue(ZENLAVO_LM_REG_KEY, "SI", null); } }
        private static string OEM { get { return (string)Registry.GetValue(ZENLAVO_LM_REG_KEY, "partnerId", null); } }
        private static string VersionStr { get { return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString(); } }

        /// <summary>
        /// Each call starts a new foreground thread, so a pending upload can hold the process open
        /// until the request returns.
        /// </summary>
        public static void Submit(ClientEventSubtype SubType, Dictionary<string, string> AdditionalParameters = null)
        {
            Thread thread = new Thread(() => SubmitThread(SubType, AdditionalParameters));
            thread.Start();
        }

        private static void SubmitThread(ClientEventSubtype SubType, Dictionary<string, string> AdditionalParameters = null)
        {
            // A missing device id is only logged; the event is still sent, and a null value
            // becomes an empty "deviceID=" in the query.
            if (string.IsNullOrEmpty(DeviceId))
            {
                Logger.Debug("No DeviceId given");
            }

            if (string.IsNullOrEmpty(OS))
            {
                System.Version ver = System.Environment.OSVersion.Version;
                // Only major.minor.build is kept, for example "10.0.19045".
                OS = string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
            }

            if (string.IsNullOrEmpty(Architecture))
            {
                Architecture = System.Environment.Is64BitOperatingSystem ? "x64" : "x86";
            }

            if (string.IsNullOrEmpty(OEM))
            {
                Logger.Debug("No OEM given");
            }

            var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            // Seconds since the Unix epoch, truncated toward zero.
            long secondsSinceEpoch = (long)timeSpan.TotalSeconds;

            Dictionary<string, string> queryParams = new Dictionary<string, string>()
            {
                {"deviceID", DeviceId},
                {"eventType", "AntiRansomware"},
                {"eventSubType", SubType.ToString()},
                {"eventTime", secondsSinceEpoch.ToString()},
            };

            if (!string.IsNullOrEmpty(UserName))
            {
                queryParams.Add("UserName", UserName);
            }

            if (!string.IsNullOrEmpty(SKU))
            {
                queryParams.Add("SKU", SKU);
            }

            queryParams.Add("OS", OS);
            queryParams.Add("Architecture", Architecture);
            queryParams.Add("OEM", OEM);

            if (!string.IsNullOrEmpty(VersionStr))
            {
                queryParams.Add("Version", VersionStr);
            }

            if (AdditionalParameters != null)
            {
                foreach (KeyValuePair<string, string> kvPair in AdditionalParameters)
                {
                    // Built-in keys win: an extra parameter whose key already exists is dropped,
                    // not overwritten.
                    if (!queryParams.ContainsKey(kvPair.Key))
                    {
                        queryParams.Add(kvPair.Key, kvPair.Value);
                    }
                }
            }

            // Keys are renamed only after the merge, so an extra "eventType" or "UserName" is
            // dropped entirely, and callers must not pass "Action" or "submodule", since Add
            // throws on a duplicate key.
            queryParams.Remove("eventType");
            queryParams.Remove("eventSubType");
            queryParams.Add("Action", SubType.ToString());
            queryParams.Remove("UserName");
            queryParams.Add("submodule", "ZENLAVOUpdateService");
            UploadToET1(queryParams);
        }

        private static bool UploadToET1(Dictionary<string, string> queryParams)
        {
            string strQuery = "Module=ZENLAVO";
            foreach (var queryParam in queryParams)
            {
                // Keys and values are appended without URL encoding; the Base64 step below is what
                // makes the string safe to put in a URL.
                strQuery += "&" + queryParam.Key + "=" + queryParam.Value;
            }

            // The three replacements percent-escape the Base64 characters that have meaning in a
            // query, for example "ab" encodes to "YWI=" and is sent as "YWI%3D". ASCII encoding
            // turns non-ASCII characters into "?".
            string base64Query = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(strQuery))
                .Replace("+", "%2B")
                .Replace("=", "%3D")
                .Replace("/", "%2F");

            string fullUrl = string.Format("http://{0}?{1}", ET1_BASE_URL, base64Query);
            Logger.Debug("ET1 URL: {0}", fullUrl);

            string errors;
            string content;
            if (Net.GetWebStringSynchronous(fullUrl, out content, out errors))
            {
                Logger.Debug("ET1 Response: {0}", content);
            }
            else
            {
                Logger.Debug("ET1 failed: {0}", errors);
            }

            // Returns true even when the request fails; the outcome appears only in the debug log.
            return true;
        }

        /// <summary>
        /// Each member's name is sent as the Action value through ToString, so renaming a member
        /// changes what the server receives.
        /// </summary>
        public enum ClientEventSubtype
        {
            ZAUS_Startup,
            ZAUS_UpdateRequestReceived,
            ZAUS_InvalidRequestReceived,
            ZAUS_PipeIO_Exception,
            ZAUS_PipeException,
            ZAUS_UpdateFileMissing,
            ZAUS_CertificateException,
            ZAUS_CertificateSignerNameException,
            ZAUS_CertificateIsInvalid,
            ZAUS_CertificateIsValidAndCP,
            ZAUS_CertificateIsValidButNotCP,
            ZAUS_PartnerID_Missing,
            ZAUS_AlreadyUpdating,
            ZAUS_InstallingZAMM,
            ZAUS_InstallingSilent,
            ZAUS_InstallerExecuted,
            ZAUS_ServiceShutdown,
        }
    }
}

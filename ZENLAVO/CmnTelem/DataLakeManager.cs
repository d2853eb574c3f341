/*
 * Builds telemetry requests for heartbeat, activation and crash events and hands them to the
 * application's telemetry source as a JSON payload. Each submit method calls one builder,
 * serializes its result under Key.Payload and submits it with the matching subtype. Every builder
 * starts from CreateBasicRequest for the shared fields, then adds event-specific values read from
 * state settings, registry stores and the license manager.
 */
using CmnTelem;
using Newtonsoft.Json;
using Telemetry.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ZENLAVO;
using ZACSCommon;
using Logger = ZENLAVO.Logger;
using Registrystore = ZENLAVO.Registrystore;

namespace CmnTelem
{
    public class DataLakeManager
    {
        public static void SubmitHeartbeat()
        {
            Logger.InfoOnce("DataLakeManager preparing for Heartbeat submit");

            TelemetryRequest request = CreateHeartbeatRequest();
            Dictionary<Key, string> submitParams = new Dictionary<Key, string>();
            submitParams.Add(Key.Payload, Newtonsoft.Json.JsonConvert.SerializeObject(request));

            Logger.InfoOnce("DataLakeManager submitting Heartbeat");
            App.TelemSrc.Submit(TelemSubType.Client_Heartbeat, submitParams);
        }

        public static void SubmitActivation()
        {
            Logger.Info("DataLakeManager submitting activation.");
            TelemetryRequest request = CreateActivationRequest();
            Dictionary<Key, string> submitParams = new Dictionary<Key, string>();
            submitParams.Add(Key.Payload, Newtonsoft.Json.JsonConvert.SerializeObject(request));
            App.TelemSrc.Submit(TelemSubType.Client_Activated, submitParams);
        }

        public static void SubmitCrash(string reason, Exception exception)
        {
            Logger.Info("DataLakeManager preparing for crash submit.");

            TelemetryRequest request = CreateCrashRequest(reason, exception);
            Dictionary<Key, string> submitParams = new Dictionary<Key, string>();
            submitParams.Add(Key.Payload, Newtonsoft.Json.JsonConvert.SerializeObject(request));

            Logger.Info("DataLakeManager submitting crash.");
            App.TelemSrc.Submit(TelemSubType.Client_Crashed, submitParams);
        }

        /// <summary>
        /// Returns the same JSON that SubmitActivation would send, built afresh on each read,
        /// without submitting anything.
        /// </summary>
        public static string ActivationSubmitRequest
        {
            get
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(CreateActivationRequest());
            }
        }

        #region builders
        protected internal static TelemetryRequest CreateHeartbeatRequest()
        {
            IStateSettings settings = StateManager.Instance.Settings;
            Registrystore registry = new Registrystore();
            ICMRegistry icmRegistry = new ICMRegistry();

            TelemetryRequest request = CreateBasicRequest(TelemSubType.Client_Heartbeat);
            request.int_field2 = settings.TrialDaysLeft;
            request.int_field5 = DaysInstalled(registry.InstalledOn);
            // Booleans become 1 or 0 through Convert.ToInt32; the two update flags below compare
            // the available version with the installed one for each registry.
            request.int_field6 = Convert.ToInt32(License.LicenseManager.Manager.IsStagingClient());
            request.int_field7 = Convert.ToInt32(registry.AvailableVersion.NewerThan(registry.Version));
            request.int_field9 = Convert.ToInt32(icmRegistry.AvailableVersion.NewerThan(icmRegistry.Version));
            request.int_field10 = settings.HeartBeatAttempts;

            request.str_field5 = settings.LicenseKey;
            request.str_field6 = License.LicenseManager.Manager.LicenseState.ToString();
            request.str_field7 = DateTimeToString(registry.InstalledOn);
            // Null, empty or whitespace-only reasons are sent as unknown.
            request.str_field8 = string.IsNullOrWhiteSpace(settings.LastZupReason) ? "unknown" : settings.LastZupReason;
            // MID and CGID are joined with an underscore; a null part becomes empty, so both null
            // gives just _.
            request.str_field9 = $"{settings.MID}_{settings.CGID}";
            

            return request;
        }

        /// <summary>
        /// Carries a subset of the heartbeat fields: no update flags, attempt count or last reason.
        /// </summary>
        protected internal static TelemetryRequest CreateActivationRequest()
        {
            IStateSettings settings = StateManager.Instance.Settings;
            Registrystore registry = new Registrystore();

            TelemetryRequest request = CreateBasicRequest(TelemSubType.Client_Activated);
            request.int_field2 = settings.TrialDaysLeft;
            request.int_field5 = DaysInstalled(registry.InstalledOn);
            request.int_field6 = Convert.ToInt32(License.LicenseManager.Manager.IsStagingClient());

            request.str_field5 = settings.LicenseKey;
            request.str_field6 = License.LicenseManager.Manager.LicenseState.ToString();
            request.str_field7 = DateTimeToString(registry.InstalledOn);
            request.str_field9 = $"{settings.MID}_{settings.CGID}";

            return request;
        }

        protected internal static TelemetryRequest CreateCrashRequest(string reason, Exception exception)
        {
            Registrystore registry = new Registrystore();

            TelemetryRequest request = CreateBasicRequest(TelemSubType.Client_Crashed);
            if (registry.ZAProductMode != -1)
            {
                request.int_field8 = registry.ZAProductMode;
            }
            // Prefixes the subtype name, so reason disk gives Client_Crashed_disk; double quotes
            // in the reason become single quotes, and a null reason leaves just Client_Crashed_.
            request.str_field9 = $"{request.str_field1}_{reason?.Replace('\"', '\'')}";

            if (exception != null && exception.StackTrace != null)
            {
                // The stack trace is UTF-8 encoded, then Base64 encoded, then split into pieces of
                // at most 3000 characters; Base64 has no line breaks, so the dot matches every
                // character. A 7000-character string yields pieces of 3000, 3000 and 1000.
                string[] stacktraceBase64Chunks = Regex.Matches(Convert.ToBase64String(Encoding.UTF8.GetBytes(exception.StackTrace)), ".{1,3000}")
                    .Cast<Match>()
                    .Select(m => m.Value)
                    .ToArray();
                // Only the first three pieces are kept, so Base64 text past 9000 characters is not
                // sent; an empty stack trace yields no pieces and leaves all three fields unset.
                if (stacktraceBase64Chunks.Length > 0)
                {
                    request.str_field6 = stacktraceBase64Chunks[0];
                }

                if (stacktraceBase64Chunks.Length > 1)
                {
                    request.str_field7 = stacktraceBase64Chunks[1];
                }

                if (stacktraceBase64Chunks.Length > 2)
                {
                    request.str_field8 = stacktraceBase64Chunks[2];
                }
            }
            else
            {
                // A null exception or null stack trace fills all three fields with the same marker
                // text.
                request.str_field6 = request.str_field7 = request.str_field8 = "empty stacktrace";
            }
            
            return request;
        }
        #endregion

        #region util

        /// <summary>
        /// Maps the three handled subtypes to their numeric request type; any other subtype gives
        /// -1, which CreateBasicRequest stores unchanged.
        /// </summary>
        protected internal static int DataLakeSubTypeMapper(TelemSubType SubType)
        {
            switch (SubType)
            {
                case TelemSubType.Client_Activated:
                    return 211120;
                case TelemSubType.Client_Heartbeat:
                    return 211116;
                case TelemSubType.Client_Crashed:
                    return 211121;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Fills the fields common to every request: the numeric type, the subtype name in
        /// str_field1 and the build time in meta_data1.
        /// </summary>
        private static TelemetryRequest CreateBasicRequest(TelemSubType messageType)
        {
            Registrystore registry = new Registrystore();
            TelemetryRequest request = new TelemetryRequest();

            request.type = DataLakeSubTypeMapper(messageType);
            request.str_field1 = messageType.ToString();
            request.meta_data1 = DateTimeToString(EnvironmentSettings.Common.UtcNow);

            // A product mode of -1 leaves int_field8 untouched instead of sending -1.
            if (registry.ZAProductMode != -1)
            {
                request.int_field8 = registry.ZAProductMode;
            }
            request.client_version = registry.Version.ToString();
            request.str_field3 = request.client_version;
            request.str_field2 = GetInstallType();
            request.str_field4 = registry.BrandID;
            request.str_field10 = registry.DeviceGUID;
            request.unique_client = registry.DeviceGUID;
            // meta_data2 gets the literal text {OS_INFO}; nothing here replaces it.
            request.meta_data2 = "{OS_INFO}";

            return request;
        }

        /// <summary>
        /// The checks run in order and the first match wins: with both bundle flags set the result
        /// is Bundle, and the feature check runs only when neither flag is set.
        /// </summary>
        private static string GetInstallType()
        {
            IStateSettings settings = StateManager.Instance.Settings;
            if (settings.IsBundle)
            {
                return InstallTypes.Bundle.ToString();
            }
            if (settings.IsBundleForTelco)
            {
                return InstallTypes.BundleForTelco.ToString();
            }
            if (License.LicenseManager.Manager.IsFeatureEnabled(License.FeatureIdentifiers.ESET))
            {
                return InstallTypes.ESET.ToString();
            }
            return InstallTypes.Standard.ToString();
        }

        private static string DateTimeToString(DateTime? dt)
        {
            // Surrogate Datetime is null
            if (dt == null)
            {
                return string.Empty;
            }
            // T and Z are copied as literal characters, and the value is not converted to UTC, so
            // a local time is also written with the Z suffix.
            return dt.Value.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns whole days since installation, -1 when no install date is known and -2 when the
        /// conversion fails.
        /// </summary>
        private static int DaysInstalled(DateTime? installedOn)
        {
            if (installedOn == null)
                return -1;
            try
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so 3.6
                // days gives 4 and 2.5 gives 2; a span too large for int throws and falls through
                // to -2.
                return Convert.ToInt32((EnvironmentSettings.Common.UtcNow - installedOn.Value).TotalDays);
            }
            catch
            {
                //in case of migration from unsupported scan engine or something else configured wrong
            }

            return -2;
        }
        #endregion
    }
}

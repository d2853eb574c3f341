using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using ZACSCommon;

namespace License
{
    /// <summary>
    /// The licence server's client: activation by one-time password, access token, licence and
    /// client events, all JSON posts. The server's address is the registry value LicenseServer
    /// (and LicenseServerStaging) under the application's key, else the production host.
    /// </summary>
    public class CumulusAPI
    {
        private const string APP_LM_REG_KEY = @"HKEY_LOCAL_MACHINE\Software\WeldeVel\Zenlavo";
        private const string PASSWORD_SALT = "SALT_PLACEHOLDER";

        public static string ProductionHost { get { return Setting("LicenseServer", "https://api.example"); } }
        public static string StagingHost { get { return Setting("LicenseServerStaging", "https://api-staging.example"); } }

        public class UserCredentials
        {
            public string userName;
            public string password;
            public string deviceID;
            public string host; // production or staging host
        }

        public class AccessToken
        {
            public string zAuthToken;
            public string zReAuthToken;
        }

        public class License
        {
            public string description;
            public ulong creationDate;
            public string statusMessage;
            public string remediationAction;
            public string sku;
            public string[] featureId;
            public string licenseKey;
            public string licenseState;
            public ulong expirationDate;
            public ulong lastUpdated;
            public bool subCancelled;
            public string licenseType;
        }

        public class EventMessage
        {
            public string msgSentTime { get; set; }
            public string msgVersion = "1.0";
            public List<Dictionary<CmnTelem.Key, string>> eventList { get; set; }
        }

        private class WebStatus
        {
            public string status_description { get; set; }
            public string status { get; set; }
        }

        private class Response
        {
            public WebStatus status { get; set; }
            public License license { get; set; }
            public string zAuthToken { get; set; }
            public string zReAuthToken { get; set; }
            public string partnerId { get; set; }
            public string fw_user_password { get; set; }
            public string userName { get; set; }
        }

        /// <summary>
        /// Activates this device; production first, then staging when production does not know
        /// the password. The credentials of the account come back on success.
        /// </summary>
        public static CUMULUS_RETURN_CODE ActivateOTP(string OTP, string deviceID, out UserCredentials credentials)
        {
            credentials = null;
            if (string.IsNullOrEmpty(OTP))
                return CUMULUS_RETURN_CODE.ERROR_INVALID_PARAMETERS;

            Version os = Environment.OSVersion.Version;
            var request = new Dictionary<string, string>
            {
                { "action", "ActivateUsingOTP" }, { "password", OTP }, { "deviceID", deviceID }, { "deviceName", Environment.MachineName },
                { "deviceModel", "PC" }, { "deviceOS", string.Format("{0}.{1}.{2}", os.Major, os.Minor, os.Build) },
                { "deviceSerialNumber", "123123123123" }, { "accountType", "ZA_AR" }, { "clientVersion", "1.0" }, { "deviceType", "PC" },
            };
            var code = CUMULUS_RETURN_CODE.ERROR_DEFAULT;
            foreach (var host in new[] { ProductionHost, StagingHost })
            {
                Response response;
                code = PostData(host + "/activate.php", request, null, out response);
                if (code == CUMULUS_RETURN_CODE.OK)
                {
                    if (!string.IsNullOrEmpty(response.fw_user_password) && !string.IsNullOrEmpty(response.zAuthToken) &&
                        !string.IsNullOrEmpty(response.userName) && !string.IsNullOrEmpty(response.partnerId))
                    {
                        credentials = new UserCredentials { userName = response.userName, password = response.fw_user_password, deviceID = deviceID, host = host };
                        return CUMULUS_RETURN_CODE.OK;
                    }
                    return CUMULUS_RETURN_CODE.ERROR_DEFAULT;
                }
                if (code != CUMULUS_RETURN_CODE.ERROR_INVALID_OTP)
                    break;
                Logger.Info("OTP was invalid at {0}", host);
            }
            return code;
        }

        public static AccessToken GetAccessToken(UserCredentials credentials, out CUMULUS_RETURN_CODE code)
        {
            var hash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(PASSWORD_SALT + credentials.password.Trim().ToLower() + credentials.userName.Trim().ToLower()));
            var password = new StringBuilder();
            foreach (byte b in hash)
                password.AppendFormat("{0:x2}", b);
            var request = new Dictionary<string, string> { { "action", "login" }, { "userName", credentials.userName }, { "password", password.ToString() }, { "accountType", "ADMIN" }, { "clientVersion", "1.0" } };
            Response response;
            code = PostData(credentials.host + "/v1/getAccessToken.php", request, null, out response);
            if (code != CUMULUS_RETURN_CODE.OK || string.IsNullOrEmpty(response.zAuthToken))
            {
                if (code == CUMULUS_RETURN_CODE.OK)
                    code = CUMULUS_RETURN_CODE.ERROR_DEFAULT;
                return null;
            }
            return new AccessToken { zAuthToken = response.zAuthToken, zReAuthToken = response.zReAuthToken };
        }

        public static License GetLicense(UserCredentials credentials, AccessToken token, out CUMULUS_RETURN_CODE code)
        {
            Response response;
            code = PostData(credentials.host + "/api/v1/getLicense.htm", new Dictionary<string, string> { { "deviceID", credentials.deviceID } }, token.zAuthToken, out response);
            if (code == CUMULUS_RETURN_CODE.STATUS_DEV_AUTH_ERR)
                code = CUMULUS_RETURN_CODE.ERROR_NO_DEVICE;
            if (code != CUMULUS_RETURN_CODE.OK)
                return null;
            if (response.license == null)
                code = CUMULUS_RETURN_CODE.ERROR_DEFAULT;
            return response.license;
        }

        public static bool PostClientEvent(UserCredentials credentials, AccessToken token, EventMessage message)
        {
            Response response;
            return PostData(credentials.host + "/api/v1/postclientevent.htm", message, token.zAuthToken, out response) == CUMULUS_RETURN_CODE.OK;
        }

        private static CUMULUS_RETURN_CODE PostData(string url, object request, string accessToken, out Response response)
        {
            response = null;
            using (var client = new WebClient())
            {
                try
                {
                    client.Headers.Add("Content-Type", "application/json");
                    if (!string.IsNullOrEmpty(accessToken))
                        client.Headers.Add("Z-ACCESS-TOKEN", accessToken);
                    var text = Encoding.UTF8.GetString(client.UploadData(url, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request))));
                    response = JsonConvert.DeserializeObject<Response>(text) ?? new Response();
                    return Evaluate(response.status);
                }
                catch (WebException e)
                {
                    Logger.Error("Licence server " + url + " not reached", e);
                    return CUMULUS_RETURN_CODE.ERROR_NETWORK_ACCESS;
                }
                catch (Exception e)
                {
                    Logger.Error("Licence server " + url + " answer not read", e);
                    return CUMULUS_RETURN_CODE.ERROR_EXCEPTION;
                }
            }
        }

        private static CUMULUS_RETURN_CODE Evaluate(WebStatus status)
        {
            CUMULUS_RETURN_CODE code;
            if (status != null && status.status != null && Enum.TryParse(status.status.ToUpper(), false, out code))
                return code;
            if (status != null && "Invalid User Login details".Equals(status.status_description))
                return CUMULUS_RETURN_CODE.ERROR_INVALID_OTP;
            if (status != null && "You have already activated the maximum number of devices".Equals(status.status_description))
                return CUMULUS_RETURN_CODE.ERROR_SEAT_COUNT;
            Logger.Info("Unexpected licence server status: {0} {1}", status?.status, status?.status_description);
            return CUMULUS_RETURN_CODE.ERROR_DEFAULT;
        }

        private static string Setting(string name, string defaultValue)
        {
            return (Registry.GetValue(APP_LM_REG_KEY, name, null) as string ?? defaultValue).TrimEnd('/');
        }
    }
}

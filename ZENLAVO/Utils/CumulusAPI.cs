/*
 * Talks to a JSON-over-HTTPS licensing server. Activation with a one-time password saves
 * credentials to a shared file, and later calls load that file once into a static cache to log in,
 * fetch a license and post client events. Every request goes through PostData, which sends a JSON
 * body, adds the access-token header when one is given, and maps the status object in the reply to
 * a CUMULUS_RETURN_CODE. The cached credentials supply the host for every base URL, so the token,
 * license and event calls reach a server only after the credential file exists. Every method of
 * CumulusAPI itself is static and shares m_Credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using ZENLAVO.Utils;

namespace ZENLAVO.Utils
{
    public class CumulusAPI
    { 
        /// <summary>
        /// Set on the first missing-file read so repeated GetLicenseCredentials calls log the
        /// absence only once; nothing resets it.
        /// </summary>
        private static bool m_CredentialFileIsMissing = false;

        private static readonly string USER_CREDENTIALS_FMT		= "{0}\\{1}\\{2}";
        /// <summary>
        /// Written by WriteCredentialFile and read by GetLicenseCredentials. It lives under the
        /// machine-wide common application data folder, so every user account on the machine shares
        /// one set of credentials.
        /// </summary>
        private static readonly string USER_CREDENTIALS_FILE	= string.Format(USER_CREDENTIALS_FMT,	Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),	"ExampleVendor\\Zenlavo\\Data",	"zenlavo_cred.dat");

        /// <summary>
        /// Lazily filled cache of the credential file. It stays null until GetLicenseCredentials
        /// parses the file, and after that the file is not read again, so a later activation
        /// rewrites the file without changing this cache.
        /// </summary>
        private static UserCredentials	m_Credentials		= null;
        /// <summary>
        /// Held only around the assignment of m_Credentials in GetLicenseCredentials.
        /// </summary>
        private static readonly Mutex	m_Mutex				= new Mutex();

        /// <summary>
        /// Chooses the activation host in ActivateOTP and the host name saved with the credentials.
        /// </summary>
        private enum CumulusHost
        {
            STAGING = 0,
            PRODUCTION
        };

        public class UserCredentials
        {
            public string userName;
            public string password;
            public string deviceID;
            public string host; // production or staging host
        }

        /// <summary>
        /// Login body for GetAccessToken; password is filled with a lowercase hex SHA-256 digest,
        /// not the stored password.
        /// </summary>
        public class AccessTokenRequest
        {
            public string action		= "login";
            public string userName;
            public string password;
            public string accountType	= "ADMIN";
            public string clientVersion	= "1.0";
        }

        public class AccessToken
        {
            public string zAuthToken; // access token
            public string zReAuthToken; // renew token
        }

        /// <summary>
        /// JavaScriptSerializer fills these fields by name from the server's license object, so
        /// renaming one leaves it at its default.
        /// </summary>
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

        /// <summary>
        /// Body for PostClientEvent; each dictionary in eventList serializes as one JSON object of
        /// string pairs.
        /// </summary>
        public class EventMessage
        {
            public string msgSentTime			{ get; set; }
            public string msgVersion			= "1.0";
            public List<Dictionary<string, string>>	eventList	{ get; set; }
        }
    
        private class LicenseCheckResponse
        {
            public WebStatus	status			{ get; set; }
            public License		license			{ get; set; }
        }

        /// <summary>
        /// Status object read from server replies; EvaluateWebStatus parses status against
        /// CUMULUS_RETURN_CODE names, and the Exception constructors build a status locally when no
        /// usable reply exists.
        /// </summary>
        private class WebStatus
        {
            public string status_description	{ get; set; }
            public string status				{ get; set; }

            public WebStatus()
            {
            }

            public WebStatus(Exception e)
            {
                status = "ERROR";
                status_description = "EXCEPTION: " + e.ToString();
            }

            /// <summary>
            /// Stores the code's name as status, so EvaluateWebStatus would parse it back to the
            /// same code.
            /// </summary>
            public WebStatus(CUMULUS_RETURN_CODE err, Exception e)
            {
                status = err.ToString();
                status_description = e.ToString();
            }
        }


        private class AccessTokenResponse
        {
            public string		zAuthToken		{ get; set; }
            public string		zReAuthToken	{ get; set; }
            public WebStatus	status			{ get; set; }
        }

        private class GenericResponse
        {
            public WebStatus	status			{ get; set; }
        }

        private class DeviceID
        {
            public string deviceID { get; set; }
        }

        /// <summary>
        /// The initialized properties are constants sent with every activation; ActivateOTP fills
        /// the OTP, device identity and OS fields.
        /// </summary>
        private class ActivationRequest
        {
            public string action				{ get; set; } = "ActivateUsingOTP";
            public string password				{ get; set; }
            public string deviceID				{ get; set; }
            public string deviceName			{ get; set; }
            public string deviceModel			{ get; set; } = "PC";
            public string deviceOS				{ get; set; }
            public string deviceSerialNumber	{ get; set; }
            public string accountType			{ get; set; } = "ZA_AR";
            public string clientVersion			{ get; set; } = "1.0";
            public string deviceType			{ get; set; } = "PC";
        }

        /// <summary>
        /// The string.Empty defaults let ProcessActivationResponse treat missing fields the same as
        /// empty ones.
        /// </summary>
        private class ActivationResponse
        {
            public WebStatus	status			{ get; set; }
            public string zAuthToken			{ get; set; } = string.Empty;
            public string zReAuthToken			{ get; set; } = string.Empty;
            public string partnerId				{ get; set; } = string.Empty;
            public string fw_user_id			{ get; set; } = string.Empty;
            public string fw_user_password		{ get; set; } = string.Empty;
            public string userName				{ get; set; } = string.Empty;
        }

        /// <summary>
        /// Loads credentials if needed and reports whether the stored host differs, ignoring case,
        /// from the production host name; when nothing can be loaded it returns false, the same
        /// answer as for production.
        /// </summary>
        public static bool IsStagingClient()
        {
            if (m_Credentials == null && !GetLicenseCredentials())
            {
                Logger.Info("Failed to get host");
                return false;
            }

            return !m_Credentials.host.ToLower().Equals("api.example");
        }

        /// <summary>
        /// Logs in with the cached user name and a derived hash. On success aToken carries both
        /// tokens and ReturnCode is OK. If credentials cannot be loaded, ReturnCode stays
        /// ERROR_DEFAULT; if the post fails, it holds the code from PostData. A reply with status
        /// OK but no auth token returns false with ReturnCode still OK.
        /// </summary>
        public static bool GetAccessToken(out AccessToken aToken, out CUMULUS_RETURN_CODE ReturnCode)
        {
            aToken		= null;
            ReturnCode	= CUMULUS_RETURN_CODE.ERROR_DEFAULT;

            if (m_Credentials == null && !GetLicenseCredentials())
            {
                return false;
            }

            AccessTokenRequest at = new AccessTokenRequest();
            at.userName = m_Credentials.userName;

            var sha256	= new SHA256Managed();

            // The hash input is a fixed prefix, then the trimmed, lowercased password, then the
            // trimmed, lowercased user name, so surrounding spaces and letter case in either value
            // do not change the digest.
            string arb	= "SALT_PLACEHOLDER" + m_Credentials.password.Trim().ToLower() + m_Credentials.userName.Trim().ToLower();

            var data = sha256.ComputeHash(Encoding.UTF8.GetBytes(arb));

            // Appends two lowercase hex digits per digest byte, 64 characters in total; for
            // example, byte 0x0A becomes "0a". at.password starts as null, and null plus a string
            // yields that string.
            foreach (byte b in data)
            {
                at.password += string.Format("{0:x2}", b);
            }

            String request = JsonSerialize(at);

            Logger.Info("Request for user: {0}.", at.userName);

            string responseString;

            WebStatus webStatus;

            string url		= GetAccessTokenURL();
            // Login sends no token, so PostData leaves out the access-token header.
            ReturnCode		= PostData(url, request, "", out responseString, out webStatus);

            if (ReturnCode != CUMULUS_RETURN_CODE.OK)
            {
                Logger.Error("Failed to get a response from server");
                return false;
            }

            Logger.Info("Response: {0}.", responseString);

            AccessTokenResponse response = DeserializeAccessToken(responseString);

            if (!string.IsNullOrEmpty(response.zAuthToken))
            {
                aToken = new AccessToken();

                aToken.zAuthToken	= response.zAuthToken;
                aToken.zReAuthToken	= response.zReAuthToken;

                ReturnCode	= CUMULUS_RETURN_CODE.OK;

                return true;
            }

            if (ReturnCode == CUMULUS_RETURN_CODE.STATUS_AUTH_FAILED)
            {
                Logger.Info("Failed to get access token. Auth error.");
            }
            else
            {
                Logger.Error("Unexpected server response");
            }

            return false;
        }

        /// <summary>
        /// Posts the cached device ID with the caller's auth token and returns the license from the
        /// reply; lic stays null on failure. accessToken must be non-null, because its zAuthToken
        /// is read for the post.
        /// </summary>
        public static bool GetLicense(AccessToken accessToken, out License lic, out CUMULUS_RETURN_CODE ReturnCode)
        {
            lic		= null;
            ReturnCode = CUMULUS_RETURN_CODE.ERROR_DEFAULT;

            if (m_Credentials == null && !GetLicenseCredentials())
            {
                Logger.Info("Failed to get deviceId");
                return false;
            }

            var deviceId	= new DeviceID();
            deviceId.deviceID = m_Credentials.deviceID;

            string request	= JsonSerialize(deviceId);

            Logger.Info("AccessToken: {0}. Request: {1}.", accessToken, request);

            String responseString;

            WebStatus webStatus;

            string url		= GetLicenseURL();
            ReturnCode		= PostData(url, request, accessToken.zAuthToken, out responseString, out webStatus);

            if (ReturnCode != CUMULUS_RETURN_CODE.OK)
            {
                Logger.Error("Failed to get response from server");
                return false;
            }

            Logger.Info("Response: {0}", responseString);

            // A reply that parses but has no license member still returns true, with lic null.
            LicenseCheckResponse response	= DeserializeLicenseResponse(responseString);

            if (response == null)
            {
                Logger.Error("Failed to parse license response");
                return false;
            }

            if (ReturnCode == CUMULUS_RETURN_CODE.OK)
            {
                lic = response.license;

                ReturnCode = CUMULUS_RETURN_CODE.OK;
            
                return true;
            }
            else if (ReturnCode == CUMULUS_RETURN_CODE.STATUS_DEV_AUTH_ERR)
            {
                Logger.Error("Failed to get license. Device auth error.");

                ReturnCode = CUMULUS_RETURN_CODE.ERROR_NO_DEVICE;

                return false;
            }
            else
            {
                Logger.Error("Unexpected server response");
            }
        
            return false;
        }

        /// <summary>
        /// Posts message as JSON with the caller's token and counts any reply whose status maps to
        /// OK as success; the reply body is only logged.
        /// </summary>
        public static bool PostClientEvent(AccessToken accessToken, EventMessage message)
        {
            string request	= JsonSerialize(message);

            Logger.Info("Posting event: {0}", request);

            String response;
            WebStatus webStatus;
            string url		= GetPostClientEventURL();
            CUMULUS_RETURN_CODE ReturnCode	= PostData(url, request, accessToken.zAuthToken, out response, out webStatus);

            if (ReturnCode != CUMULUS_RETURN_CODE.OK)
            {
                Logger.Error("Failed to post client event");
                return false;
            }

            Logger.Info("Received response: {0}", response);

            return true;
        }

        /// <summary>
        /// Tries the OTP on production first and moves to staging only when production answers
        /// ERROR_INVALID_OTP; any other production result is returned as is. A reply with status OK
        /// that lacks the required fields, or whose credentials cannot be written, becomes
        /// ERROR_DEFAULT.
        /// </summary>
        public static CUMULUS_RETURN_CODE ActivateOTP(string OTP)
        {
            if (string.IsNullOrEmpty(OTP))
            {
                Logger.Error("Cannot activate, invalid OTP");

                return CUMULUS_RETURN_CODE.ERROR_INVALID_PARAMETERS;
            }

            ActivationRequest req	= new ActivationRequest();
            req.password			= OTP;
            req.deviceID			= App.SI;
            req.deviceName			= Environment.MachineName;

            Version os				= Environment.OSVersion.Version;
            req.deviceOS			= string.Format("{0}.{1}.{2}", os.Major, os.Minor, os.Build);
            req.deviceSerialNumber	= "123123123123";

            string request			= JsonSerialize(req);

            Logger.Info("Activation Request for device: {0}", req.deviceID);

            string response;
            WebStatus webStatus;
            // Both attempts post the same serialized body; only the host differs.
            CUMULUS_RETURN_CODE CumulusStatus = PostData(GetActivationURL(CumulusHost.PRODUCTION), request, "", out response, out webStatus);
            if (CumulusStatus == CUMULUS_RETURN_CODE.OK)
            {
                if (ProcessActivationResponse(response, CumulusHost.PRODUCTION))
                {
                    Logger.Info("Successfully activated");

                    return CUMULUS_RETURN_CODE.OK;
                }

                CumulusStatus = CUMULUS_RETURN_CODE.ERROR_DEFAULT;
            }
            else if (CumulusStatus == CUMULUS_RETURN_CODE.ERROR_INVALID_OTP)
            {
                Logger.Info("OTP was invalid in production, checking staging.");

                CumulusStatus = PostData(GetActivationURL(CumulusHost.STAGING), request, "", out response, out webStatus);
                if (CumulusStatus == CUMULUS_RETURN_CODE.OK)
                {
                    if (ProcessActivationResponse(response, CumulusHost.STAGING))
                    {
                        Logger.Info("Successfully activated: staging");

                        return CUMULUS_RETURN_CODE.OK;
                    }

                    CumulusStatus = CUMULUS_RETURN_CODE.ERROR_DEFAULT;
                }

                Logger.Error("Both production and staging activations failed");
            }

            return CumulusStatus;
        }

        /// <summary>
        /// Returns the cached user name, loading the credential file on first use; on false,
        /// UserName stays null.
        /// </summary>
        public static bool GetUserInformation(out string UserName)
        {
            UserName = null;

            if (m_Credentials == null && !GetLicenseCredentials())
            {
                return false;
            }

            UserName = m_Credentials.userName;

            return true;
        }

        /// <summary>
        /// Same pattern as GetUserInformation, for the stored device ID.
        /// </summary>
        public static bool GetDeviceID(out string DeviceID)
        {
            DeviceID = null;

            if (m_Credentials == null && !GetLicenseCredentials())
            {
                return false;
            }

            DeviceID = m_Credentials.deviceID;

            return true;
        }

        /// <summary>
        /// Returns null instead of throwing when serialization fails, and WriteCredentialFile then
        /// rejects that null as empty content.
        /// </summary>
        public static string JsonSerialize(object obj)
        {
            string json = null;

            try
            {
                json = new JavaScriptSerializer().Serialize(obj);
            }
            catch (Exception e)
            {
                Logger.Error("Caught exception trying to serialize object", e);
            }

            return json;
        }

        /// <summary>
        /// Parses a bare License object and returns null on malformed JSON instead of throwing.
        /// </summary>
        public static License DeserializeLicense(string json)
        {
            License license = null;

            try
            {
                license = new JavaScriptSerializer().Deserialize<License>(json);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Caught exception trying to deserialize license: {0}", json), e);
            }

            return license;
        }

        /// <summary>
        /// Turns an activation reply into a credential file. fw_user_password, zAuthToken, userName
        /// and partnerId must all be non-empty. The saved file then holds the user name,
        /// fw_user_password, App.SI and the host that answered. The result is that of the file
        /// write.
        /// </summary>
        private static bool ProcessActivationResponse(string jsonResponse, CumulusHost Host)
        {
            if (string.IsNullOrEmpty(jsonResponse))
            {
                Logger.Error("Cannot process activation response. Empty response");
                return false;
            }

            Logger.Info("Received activation response");

            ActivationResponse aResponse = DeserializeActivationResponse(jsonResponse);

            if (aResponse != null)
            {
                if (!string.IsNullOrEmpty(aResponse.fw_user_password) &&
                    !string.IsNullOrEmpty(aResponse.zAuthToken) &&
                    !string.IsNullOrEmpty(aResponse.userName) &&
                    !string.IsNullOrEmpty(aResponse.partnerId))
                {
                    UserCredentials credentials = new UserCredentials();
                    credentials.userName		= aResponse.userName;
                    credentials.password		= aResponse.fw_user_password;
                    credentials.deviceID		= App.SI;

                    // Saving the host that accepted the OTP sends later calls to that same server
                    // and decides what IsStagingClient reports.
                    credentials.host			= GetActivationHost(Host);

                    return WriteCredentialFile(JsonSerialize(credentials));
                }
                else if (aResponse.status != null && "ERROR".Equals(aResponse.status.status))
                {
                    Logger.Info("Activation response STATUS: {0}", aResponse.status.status_description);
                }
                else
                {
                    Logger.Error("Unable to parse activation response");
                }
            }
            else
            {
                Logger.Error("Unable to parse activation response");
            }

            return false;
        }
        /// <summary>
        /// Replaces the whole file. Returns false on empty content or on any I/O exception, for
        /// example when the data folder does not exist, since WriteAllText does not create
        /// directories.
        /// </summary>
        private static bool WriteCredentialFile(string Content)
        {
            if (string.IsNullOrEmpty(Content))
            {
                Logger.Error("Cannot write credential file. empty content");
                return false;
            }
        
            try
            {
                File.WriteAllText(USER_CREDENTIALS_FILE, Content);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to write credential file", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at once when the cache is set. A missing or unreadable file returns false
        /// and leaves the cache null, so the next call tries the read again.
        /// </summary>
        private static bool GetLicenseCredentials()
        {
            if(m_Credentials != null)
            {
                return true;
            }

            string data = null;

            try
            {
                data = File.ReadAllText(USER_CREDENTIALS_FILE);
            }
            catch (System.IO.FileNotFoundException)
            {
                if (!m_CredentialFileIsMissing) {
                    Logger.Info("Credentials file is missing {0}", USER_CREDENTIALS_FILE);
                    m_CredentialFileIsMissing = true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Caught exception trying to read credentials file", e);

                return false;
            }

            m_Mutex.WaitOne();

            m_Credentials = DeserializeUserCredentials(data);

            m_Mutex.ReleaseMutex();

            Logger.Debug("Got credentials. user: {0}. dev: {1}", m_Credentials.userName, m_Credentials.deviceID);

            return true;
        }
        private static UserCredentials DeserializeUserCredentials(string json)
        {
            UserCredentials credentials = null;

            try
            {
                credentials = new JavaScriptSerializer().Deserialize<UserCredentials>(json);
            }
            catch (Exception e)
            {
                Logger.Error("Caught exception deserializing user credentials", e);
            }

            return credentials;
        }


        private static AccessTokenResponse DeserializeAccessToken(string json)
        {
            AccessTokenResponse accessToken = null;

            try
            {
                accessToken = new JavaScriptSerializer().Deserialize<AccessTokenResponse>(json);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Caught exception trying to deserialize access token: {0}", json), e);
            }

            return accessToken;
        }

        /// <summary>
        /// Pulls only the status member out of a reply; on a parse failure it returns an ERROR
        /// status carrying the exception text instead of throwing.
        /// </summary>
        private static WebStatus DeserializeWebStatus(string json)
        {
            try
            {
                GenericResponse response = new JavaScriptSerializer().Deserialize<GenericResponse>(json);

                return response.status;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Caught exception trying to deserialize access token: {0}", json), e);

                return new WebStatus(e);
            }
        }

        /// <summary>
        /// Uppercases the status text and parses it as a CUMULUS_RETURN_CODE name, so "ok" becomes
        /// OK; Enum.Parse also accepts numeric strings. When nothing matches, two exact
        /// descriptions map to ERROR_INVALID_OTP and ERROR_SEAT_COUNT, and everything else maps to
        /// ERROR_DEFAULT.
        /// </summary>
        private static CUMULUS_RETURN_CODE EvaluateWebStatus(WebStatus ws)
        {
            try
            {
                return (CUMULUS_RETURN_CODE)Enum.Parse(typeof(CUMULUS_RETURN_CODE), ws.status.ToUpper(), false);
            }
            catch (Exception)
            {
                // These comparisons are exact and case-sensitive, so any other wording falls
                // through to ERROR_DEFAULT.
                if("Invalid User Login details".Equals(ws.status_description))
                {
                    return CUMULUS_RETURN_CODE.ERROR_INVALID_OTP;
                }
                else if("You have already activated the maximum number of devices".Equals(ws.status_description))
                {
                    return CUMULUS_RETURN_CODE.ERROR_SEAT_COUNT;
                }

                Logger.Info("Returning default error because status type was unexpected: status={0} status_description={1}", ws.status, ws.status_description);

                return CUMULUS_RETURN_CODE.ERROR_DEFAULT;

            }
        }

        /// <summary>
        /// Sends postData as a UTF-8 body with UploadData, which posts by default, and maps the
        /// reply's status to a code. HTTP error statuses and network failures arrive as
        /// WebException and give ERROR_NETWORK_ACCESS. Any other exception, including one raised
        /// while evaluating the status, gives ERROR_EXCEPTION. response stays null unless a body
        /// was received.
        /// </summary>
        private static CUMULUS_RETURN_CODE PostData(string server, string postData, string accessToken, out string response, out WebStatus status)
        {
            response = null;

            // A new WebClient for each call, so headers never carry over between requests.
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    webClient.Headers.Add("Content-Type", "application/json");

                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        webClient.Headers.Add("Z-ACCESS-TOKEN", accessToken);
                    }

                    byte[] data = webClient.UploadData(server, Encoding.UTF8.GetBytes(postData));

                    response	= Encoding.UTF8.GetString(data);

                    status = DeserializeWebStatus(response);

                    return EvaluateWebStatus(status);
                }
                catch(WebException e)
                {
                    Logger.Error(string.Format("Caught network exception trying to post data to server: {0}", server), e);

                    status = new WebStatus(CUMULUS_RETURN_CODE.ERROR_NETWORK_ACCESS, e);

                    return CUMULUS_RETURN_CODE.ERROR_NETWORK_ACCESS;
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Caught exception trying to post data to server: {0}", server), e);

                    status = new WebStatus(e);

                    return CUMULUS_RETURN_CODE.ERROR_EXCEPTION;
                }
            }
        }

        private static LicenseCheckResponse DeserializeLicenseResponse(string json)
        {
            LicenseCheckResponse licenseResponse = null;

            try
            {
                licenseResponse = new JavaScriptSerializer().Deserialize<LicenseCheckResponse>(json);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to deserialize license response: {0}", json), e);
            }

            return licenseResponse;
        }

        private static ActivationResponse DeserializeActivationResponse(string json)
        {
            ActivationResponse activationResponse = null;

            try
            {
                activationResponse = new JavaScriptSerializer().Deserialize<ActivationResponse>(json);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Failed to deserialize activation response: {0}", json), e);
            }

            return activationResponse;
        }

        private static string GetAccessTokenURL()
        {
            return GetBaseServerURL() + "/v1/getAccessToken.php";
        }

        private static string GetLicenseURL()
        {
            return GetBaseServerURL() + "/api/v1/getLicense.htm";
        }

        private static string GetPostClientEventURL()
        {
            return GetBaseServerURL() + "/api/v1/postclientevent.htm";
        }

        /// <summary>
        /// Bare host names; this value is also what ProcessActivationResponse saves and what
        /// IsStagingClient compares against.
        /// </summary>
        private static string GetActivationHost(CumulusHost Host)
        {
            return Host == CumulusHost.STAGING ? "api-staging.example" : "api.example";
        }

        private static string GetActivationURL(CumulusHost Host)
        {
            return string.Format("https://{0}/{1}", GetActivationHost(Host), "activate.php");
        }

        /// <summary>
        /// Without cached credentials it returns an empty string, so each endpoint getter yields
        /// only its bare path.
        /// </summary>
        private static string GetBaseServerURL()
        {
            if (m_Credentials == null)
            {
                Logger.Error("Failed to get base server url");

                return string.Empty;
            }

            return string.Format("https://{0}", m_Credentials.host);
        }
    } // class CumulusAPI
} // namespace ZENLAVO.Utils

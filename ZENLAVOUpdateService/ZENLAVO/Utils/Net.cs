/*
 * Two blocking HTTP GET helpers: one returns the response body as a string, the other writes it to
 * a local file. Each reports success as a bool and puts the exception message in err on failure; a
 * non-success HTTP status surfaces as a WebException from GetResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;

namespace ZENLAVO.Utils {
    internal class Net {

        private static readonly int DownloadStringTimeout = 120000; // 2 minutes
        private static readonly int DownloadFileTimeout = 600000; // 10 minutes

        /// <summary>
        /// On success err is null and response holds the body; on failure response stays null.
        /// WebExceptions, such as timeouts or error statuses, are logged at Info and all others at
        /// Error.
        /// </summary>
        public static bool GetWebStringSynchronous(string url, out string response, out string err) {
            err = null;
            response = null;
            try {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.Timeout = DownloadStringTimeout;
                using (HttpWebResponse httpResponse = (HttpWebResponse)req.GetResponse()) {
                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                        response = streamReader.ReadToEnd();
                        return true;
                    }
                }
            } catch (WebException e) {
                Logger.Info("Exception caught on GetWebStringSynchronous: {0}", e.ToString());
                err = e.Message;
            } catch (Exception e) {
                Logger.Error("Exception caught on GetWebStringSynchronous.", e);
                err = e.Message;
            }

            return false;
        }

        /// <summary>
        /// err is an empty string on success. File.Create overwrites an existing file, and a
        /// failure during the copy leaves the partly written file in place.
        /// </summary>
        public static bool GetWebFileSynchronous(string url, string localName, out string err) {
            bool result = false;
            try {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.Timeout = DownloadFileTimeout;
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse()) {
                    using (FileStream fileToDownload = File.Create(localName)) {
                        response.GetResponseStream().CopyTo(fileToDownload);
                    }
                }

                err = string.Empty;
                result = true;
            } catch (Exception ex) {
                Logger.Error(string.Format("Caught exception trying to download file: {0}", url), ex);
                err = ex.Message;
            }

            return result;
        }
    }
}

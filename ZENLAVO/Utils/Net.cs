/*
 * Performs blocking HTTP GET requests, either reading the whole response body into a string or
 * streaming it into a local file. Both methods report failure through a false return and the
 * exception message in err rather than throwing, and they log the exception first.
 */
using System;
using System.IO;
using System.Net;

namespace ZENLAVO.Utils
{
    class Net
    {
        /// <summary>
        /// Both timeouts are applied as HttpWebRequest.Timeout, which limits the wait for the
        /// response. Reading the body is governed by ReadWriteTimeout, which stays at its default
        /// here.
        /// </summary>
        private static readonly int DownloadStringTimeout = 120000; // 2 minutes
        private static readonly int DownloadFileTimeout = 600000; // 10 minutes

        /// <summary>
        /// This is a synchronous call to download a web request.
        /// 
        /// </summary>
        /// <param name="url"></param>
        /// <returns>Returns true if the response body for the url was read into response. </returns>
        public static bool GetWebStringSynchronous(string url, out string response, out string err)
        {
            err = null;
            response = null;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = DownloadStringTimeout; // milliseconds

                // The response and the reader are both disposed when the block exits, including
                // through the return inside it.
                using (var resp = (HttpWebResponse)request.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                    return true;
                }
            }
            catch (WebException e)
            {
                // WebException covers HTTP error statuses, name resolution failures and timeouts,
                // and is logged at info level with the full exception text. Any other exception is
                // logged as an error.
                Logger.Info("Exception caught on GetWebStringSynchronous: {0}", e.ToString());
                err = e.Message;
            }
            catch (Exception e)
            {
                Logger.Error("Exception caught on GetWebStringSynchronous.", e);
                err = e.Message;
            }

            // Reached only after an exception, so response is still null and err holds the
            // message.
            return false;
        }

        public static bool GetWebFileSynchronous(string url, string localName, out string err)
        {
            var rc = false;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = DownloadFileTimeout; // milliseconds

                using (var resp = (HttpWebResponse)request.GetResponse())
                using (var fs = File.Create(localName))
                {
                    // Streams the body straight into the file, so a large download is not held in
                    // memory. File.Create overwrites any existing file at localName.
                    resp.GetResponseStream().CopyTo(fs);
                }

                // On success err is an empty string rather than null, unlike
                // GetWebStringSynchronous.
                err = string.Empty;
                rc = true;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Caught exception trying to download file: {0}", url), e);
                err = e.Message;
            }

            return rc;
        }
    }
}

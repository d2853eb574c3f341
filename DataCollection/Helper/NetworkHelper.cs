/*
 * Treats a successful DNS lookup of a well-known host as proof of internet access. Any exception,
 * including a resolution failure, yields false.
 */
using EPNetUtils.Core;
using EPNetUtils.Helper.Log;
using System;
using System.Net;

namespace DataCollection.Helper
{
    public class NetworkHelper
    {

         public static bool  HasConnection()
        {
            try
            {
                System.Net.Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch
            {
                CallbackLogManager.Instance.Error(_source,"No internt connection");
                return false;
            }
        }
        static Type _source = typeof(NetworkHelper);
    }
}

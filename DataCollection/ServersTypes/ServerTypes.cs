using System;
using System.Net;
using DataCollection.Const;
using DataCollection.Helper;
using DataCollection.ServersTypes;
using EPNetUtils.Helper.Log;

namespace DataCollection.Entities.ServersTypes
{
    /// <summary>
    /// A server the collected zip is uploaded to, as a form post of the file.
    /// </summary>
    public abstract class ServerTypeBase : IDisposable
    {
        private static readonly Type _source = typeof(ServerTypeBase);

        protected string UserName { get; set; }
        protected string Password { get; set; }
        protected string UserAgent { get; set; }
        protected string URL { get; set; }
        protected int Timeout { get; set; }
        protected CONTENT_TYPE ContentType { get; set; }

        /// <summary>
        /// Sets what is read from the policy at upload time, such as the URL.
        /// </summary>
        public abstract void DynamicComfiguration();

        /// <summary>
        /// True when the server accepted the file.
        /// </summary>
        public bool WebUploadFile(string path)
        {
            try
            {
                DynamicComfiguration();
                using (var client = new UploadClient(Timeout))
                {
                    if (!string.IsNullOrEmpty(UserAgent))
                        client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
                    var contentType = EnumsHelper.FromContentTypeEnumToStr(ContentType);
                    if (contentType != null)
                        client.Headers[HttpRequestHeader.ContentType] = contentType;
                    if (!string.IsNullOrEmpty(UserName))
                        client.Credentials = new NetworkCredential(UserName, Password);
                    client.UploadFile(URL, "POST", path);
                }
                CallbackLogManager.Instance.InfoFormat(_source, "Uploaded {0} to {1}", path, URL);
                return true;
            }
            catch (Exception e)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Failed to upload {0} to {1}: {2}", path, URL, e.Message);
                return false;
            }
        }

        public virtual void Dispose()
        {
        }

        private class UploadClient : WebClient
        {
            private readonly int _timeout;

            public UploadClient(int timeout)
            {
                _timeout = timeout;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                if (_timeout > 0)
                    request.Timeout = _timeout;
                return request;
            }
        }
    }

    public static class ServerTypeFactory
    {
        /// <summary>
        /// Null for a server it does not know.
        /// </summary>
        public static ServerTypeBase GetServer(DestServer destServer)
        {
            switch (destServer)
            {
                case DestServer.ZA: return new EvnoNiaServer();
                case DestServer.SBA: return new SBAServer();
                default: return null;
            }
        }
    }
}

namespace DataCollection.ServersTypes
{
    using DataCollection.Entities.ServersTypes;

    /// <summary>
    /// The forensics upload server of the internal policy's SBAURI.
    /// </summary>
    public class SBAServer : ServerTypeBase
    {
        public SBAServer()
        {
            Timeout = 1800000;
            ContentType = CONTENT_TYPE.eCT_BINARY;
        }

        public override void DynamicComfiguration()
        {
            URL = Settings.Policy.Instance.InternalInfo.SBAURI;
        }
    }
}

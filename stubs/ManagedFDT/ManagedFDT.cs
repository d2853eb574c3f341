// Stand-in for the managed wrapper of the native file-download tool, which can't be had here.
// It asks the update server named by the appSetting "UpdateServerUri" of the running program's
// .config (default http://127.0.0.1:8089/) for the files that match a filter
// (GET metadata?<filter>, one "name<TAB>sha1<TAB>path" line a file) and downloads them (GET <path>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;

namespace ManagedFDT
{
    public enum DCFileProperties
    {
        ContentVersion,
        FileSHA1
    }

    public class DCFileFilter : Dictionary<string, string>
    {
    }

    public class DCFileMetadata : Dictionary<DCFileProperties, string>
    {
        internal string Path;
    }

    public class ConnectionParameters
    {
        public string ClientID;
        public SecureString Username;
        public SecureString Password;
    }

    public delegate void FileDownloadCompleteEventHandler(FileDownloadTool.FileDownloadTool sender, FileDownloadTool.FileDownloadTool.FDTEventArgs eventArgs);

    public class FDTNativeWrapper : FileDownloadTool.FileDownloadTool
    {
        private readonly Uri _server = new Uri(System.Configuration.ConfigurationManager.AppSettings["UpdateServerUri"] ?? "http://127.0.0.1:8089/");

        public FDTNativeWrapper()
        {
            ConnParams = new ConnectionParameters();
        }

        public ConnectionParameters ConnParams { get; private set; }

        public string proxyURL;

        public event FileDownloadCompleteEventHandler FileDownloadComplete;

        public DCFileFilter CreateFilter(string product, string version, string os)
        {
            return new DCFileFilter { { "product", product }, { "version", version }, { "os", os } };
        }

        public List<DCFileMetadata> downloadMetadata(DCFileFilter filter)
        {
            var query = string.Join("&", filter.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")));
            using (var client = CreateClient())
            {
                return client.DownloadString(new Uri(_server, "metadata?" + query))
                    .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split('\t'))
                    .Select(fields => new DCFileMetadata { { DCFileProperties.ContentVersion, fields[0] }, { DCFileProperties.FileSHA1, fields[1] } }.WithPath(fields[2]))
                    .ToList();
            }
        }

        public void downloadFile(DCFileMetadata file, Uri directory)
        {
            using (var client = CreateClient())
                client.DownloadFile(new Uri(_server, file.Path), System.IO.Path.Combine(directory.LocalPath, file[DCFileProperties.ContentVersion]));
            var handler = FileDownloadComplete;
            if (handler != null)
                handler(this, new FDTEventArgs { filePath = directory, fileName = file[DCFileProperties.ContentVersion] });
        }

        private WebClient CreateClient()
        {
            var client = new WebClient { Credentials = new NetworkCredential(ConnParams.ClientID, ConnParams.Password) };
            if (!string.IsNullOrEmpty(proxyURL))
                client.Proxy = new WebProxy(proxyURL);
            return client;
        }
    }

    internal static class MetadataExtensions
    {
        public static DCFileMetadata WithPath(this DCFileMetadata metadata, string path)
        {
            metadata.Path = path;
            return metadata;
        }
    }
}

namespace ManagedFDT.FileDownloadTool
{
    public class FileDownloadTool
    {
        public class FDTEventArgs : EventArgs
        {
            public Uri filePath;
            public string fileName;
        }
    }
}

namespace CP.IS.Sic
{
    /// <summary>
    /// Stand-in for the native error reporter: nothing to set up here.
    /// </summary>
    public static class TderrorNativeCaller
    {
        public static void initTdError(string logDirectory)
        {
        }

        public static void enableTdError()
        {
        }
    }
}

// Stand-in for the reputation cloud, which can't be had here. On 127.0.0.1 it hands out a token
// for the configured client key (GET /token, header Client-Key), refuses any other token with 403,
// and answers a hash lookup (POST /hashinfo?resource=<hash>, header token) from a small table of
// its own: known-clean and known-malware hashes get a reputation, any other hash 404. A token is
// valid only for the instance that issued it, so a restarted cloud refuses the old one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ReputationCloud
{
    public class Cloud : IDisposable
    {
        /// <summary>
        /// hash → classification, severity, confidence, risk, file name.
        /// </summary>
        public static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "d41d8cd98f00b204e9800998ecf8427e", new[] { "Benign", "N/A", "High", "0", "empty.txt" } },
            { "3b5d5c3712955042212316173ccf37be", new[] { "Benign", "Low", "Low", "10", "tool.exe" } },
            { "44d88612fea8a8f36de82e1278abb02f", new[] { "Malware", "Critical", "High", "100", "eicar.com" } },
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _clientKey;
        private readonly string _token = Guid.NewGuid().ToString("N");

        public Cloud(int port, string clientKey)
        {
            _clientKey = clientKey;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Lookups;
        public int Refused;

        public void Start()
        {
            Stubs.LocalHttp.Serve(_listener, Handle);
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            int status;
            string body;
            if (request.HttpMethod == "GET" && path.EndsWith("/token"))
            {
                status = request.Headers["Client-Key"] == _clientKey ? 200 : 401;
                body = status == 200 ? _token : "unknown client key";
            }
            else if (request.HttpMethod == "POST" && path.EndsWith("/hashinfo"))
            {
                string posted;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    posted = reader.ReadToEnd();
                var hash = request.QueryString["resource"];
                if (request.Headers["token"] != _token || request.Headers["Client-Key"] != _clientKey)
                {
                    Interlocked.Increment(ref Refused);
                    status = 403;
                    body = "token refused";
                }
                else if (string.IsNullOrEmpty(hash) || posted.IndexOf(hash, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    status = 400;
                    body = "no resource";
                }
                else
                {
                    Interlocked.Increment(ref Lookups);
                    string[] row;
                    status = Table.TryGetValue(hash, out row) ? 200 : 404;
                    body = status == 200 ? Answer(hash, row) : "";
                }
            }
            else
            {
                status = 404;
                body = "";
            }
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, status);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 && body.StartsWith("{") ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Answer(string hash, string[] row)
        {
            return "{\"response\":[{\"status\":{\"code\":2001,\"label\":\"SUCCESS\"},\"resource\":\"" + hash.ToLowerInvariant() + "\"," +
                "\"reputation\":{\"classification\":\"" + row[0] + "\",\"severity\":\"" + row[1] + "\",\"confidence\":\"" + row[2] + "\"}," +
                "\"risk\":" + row[3] + ",\"findings\":{\"file_type\":\"PE\",\"total\":60,\"positives\":" + (row[0] == "Malware" ? 52 : 0) +
                ",\"file_name\":\"" + row[4] + "\",\"file_size\":1024,\"signed_by\":[],\"first_seen\":\"2020-01-01\"}}]}";
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// ReputationCloud.exe [port] [client key]: serves until Enter (without input, until killed).
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8082;
            using (var cloud = new Cloud(port, args.Length > 1 ? args[1] : "local-client-key"))
            {
                cloud.Start();
                Console.WriteLine("Reputation cloud stand-in on http://127.0.0.1:{0}/", port);
                Stubs.LocalHttp.WaitForEnter();
            }
        }
    }
}

// Stand-in for the telemetry collector server, which can't be had here: it listens on
// 127.0.0.1, accepts the XML <request> that 006 Telemetry posts, keeps each one as a file and
// answers <response><status>SUCCESS</status></response>; anything that is not a request is
// answered with a FAILURE status. It also takes the update service's ET1 events: a GET whose
// query is the Base64 of "Module=...&Action=...", kept as an <et1> element of those fields.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace TelemetryCollector
{
    public class Collector : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private int _count;

        public Collector(int port, string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; private set; }

        /// <summary>
        /// Raised with each request kept.
        /// </summary>
        public event Action<XElement> Received;

        public void Start()
        {
            Stubs.LocalHttp.Serve(_listener, Handle);
        }

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            string status = "SUCCESS", description = "stored";
            XElement request = null;
            try
            {
                var query = context.Request.Url.Query.TrimStart('?');
                if (context.Request.HttpMethod == "GET" && query.Length > 0)
                    body = ToEt1Xml(Encoding.ASCII.GetString(Convert.FromBase64String(Uri.UnescapeDataString(query))));
                request = XElement.Parse(body);
                if (request.Name == "et1" ? request.Element("Action") == null : context.Request.HttpMethod != "POST" || request.Name != "request" || request.Element("type") == null)
                {
                    status = "FAILURE";
                    description = "not a telemetry request";
                }
            }
            catch (Exception ex)
            {
                status = "FAILURE";
                description = ex.Message;
            }

            if (status == "SUCCESS")
            {
                var n = Interlocked.Increment(ref _count);
                File.WriteAllText(Path.Combine(_folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + n + ".xml"), body);
                Console.WriteLine("{0} {1} from {2}", request.Name, (string)request.Element("type") ?? (string)request.Element("Action"), (string)request.Element("unique_client") ?? (string)request.Element("submodule"));
                var handler = Received;
                if (handler != null)
                    handler(request);
            }

            var answer = Encoding.UTF8.GetBytes(new XElement("response",
                new XElement("description", description), new XElement("status", status)).ToString());
            context.Response.ContentType = "application/xml";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private static string ToEt1Xml(string query)
        {
            var et1 = new XElement("et1");
            foreach (var pair in query.Split('&'))
            {
                var at = pair.IndexOf('=');
                if (at > 0)
                    et1.Add(new XElement(pair.Substring(0, at), pair.Substring(at + 1)));
            }
            return et1.ToString();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// TelemetryCollector.exe [port] [folder]: serves until Enter (without input, until killed).
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8081;
            var folder = args.Length > 1 ? args[1] : "telemetry-received";
            using (var collector = new Collector(port, folder))
            {
                collector.Start();
                Console.WriteLine("Telemetry collector stand-in on {0}, keeping requests in {1}", collector.Url, Path.GetFullPath(folder));
                Stubs.LocalHttp.WaitForEnter();
            }
        }
    }
}

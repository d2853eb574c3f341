// Stand-in for the tray app's licence server (activation, access token, licence, client
// events). It always refuses: every request gets the status ERROR_NOT_AUTHORIZED. It counts the
// requests per path and prints each.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;

namespace LicenseServer
{
    public class Server : IDisposable
    {
        private const string Refusal = "{\"status\":{\"status\":\"ERROR_NOT_AUTHORIZED\",\"status_description\":\"Not authorized\"}}";
        private readonly HttpListener _listener = new HttpListener();

        public Server(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public ConcurrentDictionary<string, int> Requests { get; } = new ConcurrentDictionary<string, int>();

        public static void Main(string[] args)
        {
            using (var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8093))
            {
                server.Start();
                Console.WriteLine("Refusing licence requests; press Enter to stop");
                Stubs.LocalHttp.WaitForEnter();
            }
        }

        public void Start()
        {
            Stubs.LocalHttp.Serve(_listener, Handle);
        }

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = reader.ReadToEnd();
            var path = context.Request.Url.AbsolutePath;
            Requests.AddOrUpdate(path, 1, (p, n) => n + 1);
            Console.WriteLine("{0} {1} refused", context.Request.HttpMethod, path);
            var answer = Encoding.UTF8.GetBytes(Refusal);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

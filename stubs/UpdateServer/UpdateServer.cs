// Stand-in for the update server, which can't be had here. On 127.0.0.1 it serves the files of
// <folder>/<product>/<version>/: GET /metadata?product=P&version=V lists them, one
// "name<TAB>sha1<TAB>files/P/V/name" line a file; GET /files/P/V/name sends one.
// Run: mono UpdateServer.exe <folder> [port, default 8089]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace UpdateServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public Server(string folder, int port)
        {
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            using (var server = new Server(args[0], args.Length > 1 ? int.Parse(args[1]) : 8089))
            {
                server.Start();
                Console.WriteLine("Serving {0}; press Enter to stop", args[0]);
                Stubs.LocalHttp.WaitForEnter();
            }
        }

        public void Start()
        {
            Stubs.LocalHttp.Serve(_listener, Handle);
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] body = null;
            if (request.Url.AbsolutePath == "/metadata")
            {
                var product = request.QueryString["product"] ?? "";
                var version = request.QueryString["version"] ?? "";
                var folder = Path.Combine(_folder, product, version);
                var lines = Directory.Exists(folder)
                    ? Directory.GetFiles(folder).Select(file => string.Format("{0}\t{1}\tfiles/{2}/{3}/{0}\n", Path.GetFileName(file), Sha1(file), Uri.EscapeDataString(product), Uri.EscapeDataString(version)))
                    : Enumerable.Empty<string>();
                body = Encoding.UTF8.GetBytes(string.Concat(lines));
            }
            else if (request.Url.AbsolutePath.StartsWith("/files/"))
            {
                var parts = request.Url.AbsolutePath.Substring(7).Split('/').Select(Uri.UnescapeDataString).ToArray();
                var file = parts.Length == 3 ? Path.Combine(_folder, parts[0], parts[1], parts[2]) : null;
                if (file != null && File.Exists(file))
                    body = File.ReadAllBytes(file);
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Sha1(string file)
        {
            using (var sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

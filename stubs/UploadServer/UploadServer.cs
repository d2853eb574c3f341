// Stand-in for the data-collection upload servers, which can't be had here. On 127.0.0.1 it takes
// a form post (multipart/form-data) of a file to any path and keeps the file as
// <folder>/<last path segment>/<file name>; anything else gets 400.
// Run: mono UploadServer.exe <folder> [port, default 8091]
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UploadServer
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
            using (var server = new Server(args[0], args.Length > 1 ? int.Parse(args[1]) : 8091))
            {
                server.Start();
                Console.WriteLine("Keeping uploads in {0}; press Enter to stop", args[0]);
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
            var boundary = request.ContentType == null ? null : Array.Find(request.ContentType.Split(';'), part => part.Trim().StartsWith("boundary="));
            var saved = false;
            if (request.HttpMethod == "POST" && boundary != null)
            {
                byte[] body;
                using (var copy = new MemoryStream())
                {
                    request.InputStream.CopyTo(copy);
                    body = copy.ToArray();
                }
                saved = Save(body, "--" + boundary.Trim().Substring(9).Trim('"'), request.Url.Segments[request.Url.Segments.Length - 1].Trim('/'));
            }
            context.Response.StatusCode = saved ? 200 : 400;
            context.Response.Close();
        }

        /// <summary>
        /// Keeps the first part that carries a file name.
        /// </summary>
        private bool Save(byte[] body, string boundary, string segment)
        {
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            var start = text.IndexOf(boundary, StringComparison.Ordinal);
            while (start >= 0)
            {
                var headersEnd = text.IndexOf("\r\n\r\n", start, StringComparison.Ordinal);
                var next = text.IndexOf("\r\n" + boundary, start + boundary.Length, StringComparison.Ordinal);
                if (headersEnd < 0 || next < 0)
                    return false;
                var headers = text.Substring(start, headersEnd - start);
                var nameAt = headers.IndexOf("filename=\"", StringComparison.Ordinal);
                if (nameAt >= 0)
                {
                    var name = Path.GetFileName(headers.Substring(nameAt + 10, headers.IndexOf('"', nameAt + 10) - nameAt - 10).Replace('\\', '/'));
                    var folder = Path.Combine(_folder, string.IsNullOrEmpty(segment) ? "upload" : segment);
                    Directory.CreateDirectory(folder);
                    using (var file = File.Create(Path.Combine(folder, name)))
                        file.Write(body, headersEnd + 4, next - headersEnd - 4);
                    return true;
                }
                start = next + 2;
            }
            return false;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

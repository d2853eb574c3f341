// Shared by the HTTP stand-ins: serves a listener on a background thread until it is closed,
// and keeps the program serving until Enter (or, started in the background, until it is killed).
using System;
using System.Net;
using System.Threading;

namespace Stubs
{
    internal static class LocalHttp
    {
        /// <summary>
        /// Starts the listener and hands each request to handle; a failing request is written to
        /// the error output and the next one is served.
        /// </summary>
        public static void Serve(HttpListener listener, Action<HttpListenerContext> handle)
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    try { handle(context); }
                    catch (Exception ex) { Console.Error.WriteLine(ex); }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns on Enter; where there is no input (a start in the background) it never returns.
        /// </summary>
        public static void WaitForEnter()
        {
            if (Console.In.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
        }
    }
}

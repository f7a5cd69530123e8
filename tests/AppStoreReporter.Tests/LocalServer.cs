/*
 * Serves test requests on a loopback port. The constructor finds a free port, starts an
 * HttpListener on it and passes each request to the handler on a background thread, closing the
 * response afterwards. Dispose closes the listener, which ends that thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AppStoreReporter.Tests {
    /// <summary>
    /// A web server on 127.0.0.1 and a free port that answers each request with the handler.
    /// </summary>
    public class LocalServer : IDisposable {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public LocalServer(Action<HttpListenerContext> handle) {
            // Port 0 lets the system pick a free port, which is read and then released for the
            // HttpListener prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() => {
                while (true) {
                    HttpListenerContext context;
                    try {
                        context = listener.GetContext();
                    } catch {
                        // GetContext throws once Dispose has closed the listener, and that ends
                        // the loop.
                        return;
                    }
                    handle(context);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static void Write(HttpListenerContext context, string contentType, byte[] body) {
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() {
            listener.Close();
        }
    }
}

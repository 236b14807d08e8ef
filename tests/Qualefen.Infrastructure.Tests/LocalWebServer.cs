/*
 * Serves in-memory byte arrays over HTTP on the loopback address for tests. The constructor picks
 * a free port, starts an HttpListener on it and runs Serve on a background thread that answers one
 * request at a time. Add may be called at any time because the file map is locked, and Dispose
 * closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Qualefen.Infrastructure.Tests
{
    /// <summary>
    /// Serves files from memory on a free port of 127.0.0.1; other paths get 404.
    /// </summary>
    internal sealed class LocalWebServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>();

        public LocalWebServer()
        {
            // Port 0 makes the OS pick a free port; the probe stops at once so HttpListener can
            // bind it, though nothing reserves the port in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            RootUrl = "http://127.0.0.1:" + port + "/";
            // HttpListener prefixes must end with a slash, which RootUrl does.
            m_listener.Prefixes.Add(RootUrl);
            m_listener.Start();
            // A background thread does not keep the test process alive if Dispose is never called.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string RootUrl { get; }

        public void Add(string path, byte[] content)
        {
            lock (m_files)
                m_files[path] = content;
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                byte[] content;
                lock (m_files)
                    m_files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out content);
                if (content == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                // Closing sends the response, including a 404 that has no body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}

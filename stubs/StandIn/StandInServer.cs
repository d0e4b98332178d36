// Stand-in: the outside servers this program talks to (the intermediaries with the SDI behind them,
// TordeNex's web service, the update server), replaced by one HttpListener bound to 127.0.0.1.
// Each handler file says at its top what it stands in for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    /// <summary>One part of the stand-in: answers the requests under its prefix.</summary>
    public interface IStandInHandler
    {
        /// <summary>The path prefix it serves, e.g. "/update/".</summary>
        string Prefix { get; }
        /// <summary>Answers one request; <paramref name="path"/> is the part after the prefix.</summary>
        void Handle(HttpListenerContext context, string path);
    }

    /// <summary>The stand-in server: starts the listener and hands each request to its handler.</summary>
    public class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<IStandInHandler> handlers = new List<IStandInHandler>();
        private Thread thread;

        public int Port { get; }
        public string DataPath { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";

        public StandInServer(int port, string dataPath)
        {
            Port = port == 0 ? FreePort() : port;
            DataPath = Path.GetFullPath(dataPath);
            handlers.Add(new UpdateHandler(DataPath));
            handlers.Add(new IntermediarioHandler(DataPath));
            handlers.Add(new TordeNexHandler());
            listener.Prefixes.Add(BaseUrl + "/");
        }

        /// <summary>A port nobody listens on now.</summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public T Handler<T>() where T : IStandInHandler
        {
            foreach (var h in handlers)
                if (h is T t) return t;
            return default(T);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                foreach (var h in handlers)
                {
                    if (path.StartsWith(h.Prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        h.Handle(context, path.Substring(h.Prefix.Length));
                        return;
                    }
                }
                Reply(context, 404, "text/plain", "not found");
            }
            catch (Exception e)
            {
                try { Reply(context, 500, "text/plain", e.Message); } catch (Exception) { }
            }
        }

        public static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public static byte[] ReadBytes(HttpListenerRequest request)
        {
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
            => Reply(context, status, contentType, Encoding.UTF8.GetBytes(body ?? ""));

        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }
    }
}

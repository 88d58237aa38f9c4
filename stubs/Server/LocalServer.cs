// Stands in for the site's servers, which can't be had: one local HTTP server (HttpListener on 127.0.0.1 and a free
// port) that answers the calls the code makes, by host and path, doing the work on files in its data folder.
// Calls sent through an http_proxy that names it arrive with an absolute URI naming the code's fixed host.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ValriLia.Server
{
    public sealed class LocalServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly Users users;
        readonly DomainServices domainServices;
        readonly Handlers handlers;
        readonly Billing billing;
        readonly Uploads uploads;
        readonly object gate = new object();
        Thread thread;

        LocalServer(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            users = new Users(DataFolder);
            domainServices = new DomainServices(new EntityStore(DataFolder), users);
            handlers = new Handlers(DataFolder, users);
            billing = new Billing(users);
            uploads = new Uploads(DataFolder);
        }

        /// <summary>The folder the server keeps its accounts, entities and files in.</summary>
        public string DataFolder { get; private set; }

        /// <summary>http://127.0.0.1:PORT/</summary>
        public Uri BaseUri { get; private set; }

        /// <summary>Starts a server on a free port of 127.0.0.1 over the files of dataFolder.</summary>
        public static LocalServer Start(string dataFolder)
        {
            var server = new LocalServer(dataFolder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.BaseUri = new Uri("http://127.0.0.1:" + port + "/");
            // Any host name: calls through the http_proxy name the code's fixed hosts (callers off this machine are refused).
            server.listener.Prefixes.Add("http://*:" + port + "/");
            server.listener.Start();
            server.thread = new Thread(server.Serve) { IsBackground = true, Name = "LocalServer" };
            server.thread.Start();
            return server;
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        /// <summary>For tests only: marks a registered user paid, so billing's checks answer that user's orders done.</summary>
        public void SetPaid(string userName, bool paid) { users.SetPaid(userName, paid); }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                // One call at a time: the files of the data folder are read and written whole.
                ThreadPool.QueueUserWorkItem(_ => { lock (gate) Answer(context); });
            }
        }

        void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                if (!IPAddress.IsLoopback(request.RemoteEndPoint.Address)) { Send(response, 403, "text/plain", new byte[0]); return; }
                Uri url;
                if (!Uri.TryCreate(request.RawUrl, UriKind.Absolute, out url) || !url.Scheme.StartsWith("http")) url = request.Url;
                string path = url.AbsolutePath;
                var data = new MemoryStream();
                request.InputStream.CopyTo(data);
                string body = Encoding.UTF8.GetString(data.ToArray());
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var cookie = request.Cookies[Users.Cookie];
                string service = segments.Length > 0 && path.EndsWith(".svc", StringComparison.OrdinalIgnoreCase) ? segments.Last().Substring(0, segments.Last().Length - 4) : null;
                if (service == "CheckOrderService")
                    billing.Answer(new SoapCall(request, data.ToArray()), response, users.NameOf(cookie == null ? null : cookie.Value));
                else if (service == "UploadOssService" || service == "UploadService" || service == "ExceptionService")
                    uploads.Answer(service, new SoapCall(request, data.ToArray()), response);
                else if (segments.Length >= 2 && segments[segments.Length - 2].EndsWith(".svc", StringComparison.OrdinalIgnoreCase)
                    && (request.ContentType ?? "").StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                    AnswerDomainService(request, response, segments[segments.Length - 1], body);
                else
                    handlers.Answer(url, request, body, response);
            }
            catch (Exception ex)
            {
                try { Send(response, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.Message)); } catch (Exception) { }
            }
        }

        void AnswerDomainService(HttpListenerRequest request, HttpListenerResponse response, string operation, string body)
        {
            var cookie = request.Cookies[Users.Cookie];
            string token = cookie == null ? null : cookie.Value, before = token;
            XElement answer;
            try { answer = domainServices.Call(operation, Json.Parse(body), users.NameOf(token), ref token); }
            catch (Exception ex) { answer = Json.Object("root", Json.Str("Error", ex.Message)); }
            if (token != before) response.Headers.Add("Set-Cookie", Users.Cookie + "=" + token + "; path=/");
            Send(response, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Json.Write(answer)));
        }

        internal static void Send(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.OutputStream.Close();
        }
    }
}

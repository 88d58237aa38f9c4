// Stands in for the site's servers, which can't be had: one local HTTP server (HttpListener on 127.0.0.1 and a free
// port) that answers the calls the code makes, by host and path, doing the work on files in its data folder.
// Calls sent through an http_proxy that names it arrive with an absolute URI naming the code's fixed host: as HttpListener
// takes only requests for the host of its prefix, a relay on the server's port hands each call on to the listener (on a
// second port of 127.0.0.1) in origin form, the fixed host in an X-Forwarded-Host header.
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
        readonly Fonts fonts;
        readonly AiImages aiImages;
        readonly WebApis webApis;
        readonly HostApis hostApis;
        readonly object gate = new object();
        TcpListener relay;
        int listenerPort;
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
            fonts = new Fonts(DataFolder);
            aiImages = new AiImages(DataFolder);
            webApis = new WebApis(DataFolder, users);
            hostApis = new HostApis(DataFolder, users, webApis);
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
            server.listenerPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.listener.Prefixes.Add("http://127.0.0.1:" + server.listenerPort + "/");
            server.listener.Start();
            server.relay = new TcpListener(IPAddress.Loopback, 0);
            server.relay.Start();
            server.BaseUri = new Uri("http://127.0.0.1:" + ((IPEndPoint)server.relay.LocalEndpoint).Port + "/");
            server.thread = new Thread(server.Serve) { IsBackground = true, Name = "LocalServer" };
            server.thread.Start();
            new Thread(server.Relay) { IsBackground = true, Name = "LocalServer relay" }.Start();
            return server;
        }

        public void Stop()
        {
            relay.Stop();
            listener.Stop();
            listener.Close();
        }

        void Relay()
        {
            while (true)
            {
                TcpClient client;
                try { client = relay.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => { try { Forward(client); } catch (Exception) { } finally { client.Close(); } });
            }
        }

        /// <summary>Hands one call on to the listener: its head rewritten (origin form, Host 127.0.0.1, one call per connection), the rest as it comes.</summary>
        void Forward(TcpClient client)
        {
            var latin = Encoding.GetEncoding("ISO-8859-1");
            var inbound = client.GetStream();
            var head = new MemoryStream();
            int b;
            while ((b = inbound.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                var h = head.GetBuffer();
                if (head.Length >= 4 && h[head.Length - 4] == '\r' && h[head.Length - 3] == '\n' && h[head.Length - 2] == '\r' && h[head.Length - 1] == '\n') break;
            }
            if (b < 0) return;
            var lines = latin.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var first = lines[0].Split(' ');
            var text = new StringBuilder();
            Uri target;
            if (first.Length == 3 && Uri.TryCreate(first[1], UriKind.Absolute, out target) && target.Scheme.StartsWith("http"))
            {
                text.Append("X-Forwarded-Host: " + target.Authority + "\r\n");
                first[1] = target.PathAndQuery;
            }
            text.Insert(0, string.Join(" ", first) + "\r\nHost: 127.0.0.1:" + listenerPort + "\r\nConnection: close\r\n");
            foreach (var line in lines.Skip(1))
            {
                string name = line.Split(':')[0].Trim();
                if (!new[] { "Host", "Connection", "Proxy-Connection", "Keep-Alive", "X-Forwarded-Host" }.Contains(name, StringComparer.OrdinalIgnoreCase)) text.Append(line + "\r\n");
            }
            text.Append("\r\n");
            using (var upstream = new TcpClient())
            {
                upstream.Connect(IPAddress.Loopback, listenerPort);
                var outbound = upstream.GetStream();
                var bytes = latin.GetBytes(text.ToString());
                outbound.Write(bytes, 0, bytes.Length);
                new Thread(() => { try { inbound.CopyTo(outbound); } catch (Exception) { } }) { IsBackground = true }.Start();
                outbound.CopyTo(inbound);
            }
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
                string forwarded = request.Headers["X-Forwarded-Host"];
                // The path as sent (the code's addresses may start it with "//", which a relative Uri would read as a host).
                Uri url = new Uri((forwarded == null ? BaseUri.GetLeftPart(UriPartial.Authority) : "http://" + forwarded) + request.RawUrl);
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
                else if (service == "ServerFontService")
                    fonts.Answer(new SoapCall(request, data.ToArray()), response);
                else if (path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST" && aiImages.Handles(segments.Last()))
                    aiImages.Answer(url, segments.Last(), request.ContentType, data.ToArray(), response);
                else if (segments.Length >= 2 && segments[segments.Length - 2].EndsWith(".svc", StringComparison.OrdinalIgnoreCase)
                    && (request.ContentType ?? "").StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                    AnswerDomainService(request, response, segments[segments.Length - 2], segments[segments.Length - 1], body);
                else if (!webApis.Answer(url, request, body, response, users.NameOf(cookie == null ? null : cookie.Value))
                    && !hostApis.Answer(url, WebApis.Form(url, body), data.ToArray(), request.Headers["Token"] ?? (request.Headers["Authorization"] ?? "").Replace("Bearer ", ""),
                        response, users.NameOf(cookie == null ? null : cookie.Value)))
                    handlers.Answer(url, request, body, response);
            }
            catch (Exception ex)
            {
                try { Send(response, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.Message)); } catch (Exception) { }
            }
        }

        void AnswerDomainService(HttpListenerRequest request, HttpListenerResponse response, string service, string operation, string body)
        {
            var cookie = request.Cookies[Users.Cookie];
            string token = cookie == null ? null : cookie.Value, before = token;
            XElement answer;
            try { answer = domainServices.Call(service.Substring(0, service.Length - 4), operation, Json.Parse(body), users.NameOf(token), ref token); }
            catch (Exception ex) { answer = Json.Object("root", Json.Str("Error", ex.Message)); }
            if (token != before) Users.GiveSession(response, token);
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

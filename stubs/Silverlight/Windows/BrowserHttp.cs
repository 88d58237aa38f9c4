// Stands in for the browser's HTTP stack under Silverlight 5's WebClient and HttpWebRequest: the calls go out with the
// cookies the browser holds for the site, the sign-in among them, and WebClient.OpenReadAsync hands on the whole answer
// read first (AllowReadStreamBuffering), so its stream knows its Length; a call goes out once the UI code that made it
// has gone back to the loop (no registry serves Silverlight).
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.DomainServices.Client;

namespace System.Windows
{
    /// <summary>Makes each http request (WebClient's among them) carry the site's cookies: those set for the origin
    /// (Host.Source), as the browser sends a cookie of the site's domain to each of the site's hosts. A request that
    /// WebClient.OpenReadAsync makes reads its answer whole.</summary>
    sealed class BrowserHttp : IWebRequestCreate
    {
        internal static void Register() { WebRequest.RegisterPrefix("http://", new BrowserHttp()); }

        public WebRequest Create(Uri uri)
        {
            // Silverlight sends a call once the UI code that made it has gone back to the loop, so the Completed handlers
            // that code hooks after the call are there for the answer; a call made on another thread (Mono's WCF client
            // sends from a worker) waits for the loop to come round.
            var loop = System.Windows.Threading.Dispatcher.LoopThread;
            if (loop != null && loop != System.Threading.Thread.CurrentThread)
            {
                var round = new System.Threading.ManualResetEventSlim();
                System.Windows.Threading.Dispatcher.Main.BeginInvoke(() => round.Set());
                round.Wait(TimeSpan.FromSeconds(10));
            }
            var request = WebRequest.CreateDefault(uri);
            var app = Application.Current;
            var http = request as HttpWebRequest;
            if (http == null || app == null || app.Host.Source == null) return request;
            // A jar of the request's own (WebClient replaces the headers set here, not the jar).
            http.CookieContainer = new CookieContainer();
            foreach (Cookie cookie in DomainClient.Cookies.GetCookies(app.Host.Source))
                http.CookieContainer.Add(uri, new Cookie(cookie.Name, cookie.Value, "/"));
            bool openRead = new StackTrace().GetFrames().Select(f => f.GetMethod()).Any(m => m != null && m.DeclaringType == typeof(WebClient) && m.Name == "OpenReadAsync");
            return openRead ? new Buffered(http) : request;
        }

        /// <summary>A GET whose answer is read whole before it is handed on.</summary>
        sealed class Buffered : WebRequest
        {
            readonly HttpWebRequest inner;
            public Buffered(HttpWebRequest inner) { this.inner = inner; }

            public override Uri RequestUri { get { return inner.RequestUri; } }
            public override string Method { get { return inner.Method; } set { inner.Method = value; } }
            public override WebHeaderCollection Headers { get { return inner.Headers; } set { } }
            public override ICredentials Credentials { get { return inner.Credentials; } set { inner.Credentials = value; } }
            public override IWebProxy Proxy { get { return inner.Proxy; } set { inner.Proxy = value; } }
            public override int Timeout { get { return inner.Timeout; } set { inner.Timeout = value; } }
            public override void Abort() { inner.Abort(); }

            public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state) { return inner.BeginGetResponse(callback, state); }
            public override WebResponse EndGetResponse(IAsyncResult asyncResult) { return new Answer((HttpWebResponse)inner.EndGetResponse(asyncResult)); }
            public override WebResponse GetResponse() { return new Answer((HttpWebResponse)inner.GetResponse()); }
        }

        sealed class Answer : WebResponse
        {
            readonly MemoryStream data = new MemoryStream();
            readonly WebHeaderCollection headers;
            readonly Uri uri;

            public Answer(HttpWebResponse response)
            {
                headers = response.Headers;
                uri = response.ResponseUri;
                using (response)
                using (var s = response.GetResponseStream()) s.CopyTo(data);
                data.Position = 0;
            }

            public override Stream GetResponseStream() { return data; }
            public override long ContentLength { get { return data.Length; } set { } }
            public override string ContentType { get { return headers[HttpResponseHeader.ContentType]; } set { } }
            public override WebHeaderCollection Headers { get { return headers; } }
            public override Uri ResponseUri { get { return uri; } }
            public override void Close() { }
        }
    }
}

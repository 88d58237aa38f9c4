// Stands in for the browser's HTTP stack under Silverlight 5's WebClient and HttpWebRequest: the calls go out with the
// cookies the browser holds for the site, the sign-in among them, and WebClient.OpenReadAsync hands on the whole answer
// read first (AllowReadStreamBuffering), so its stream knows its Length; a call goes out once the UI code that made it
// has gone back to the loop; an https call, when the proxy setting names a server for it, goes to that server as an http
// call does, so the proxy answers it by host and path; the browser's cookie store that wininet.dll's cookie calls read and
// write (wininet.c) is the same jar (no registry serves Silverlight).
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel.DomainServices.Client;

namespace System.Windows
{
    /// <summary>Makes each http(s) request (WebClient's among them) carry the site's cookies: those set for the origin
    /// (Host.Source), as the browser sends a cookie of the site's domain to each of the site's hosts. A request that
    /// WebClient.OpenReadAsync makes reads its answer whole.</summary>
    sealed class BrowserHttp : IWebRequestCreate
    {
        internal static void Register()
        {
            var creator = new BrowserHttp();
            WebRequest.RegisterPrefix("http://", creator);
            WebRequest.RegisterPrefix("https://", creator);
            try { wininet_cookies(getCookie, setCookie); }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate bool GetCookie(string url, string name, IntPtr data, ref int size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate bool SetCookie(string url, string name, string data);
        [DllImport("wininet.dll")] static extern void wininet_cookies(GetCookie get, SetCookie set);
        static readonly GetCookie getCookie = ReadCookies;
        static readonly SetCookie setCookie = WriteCookie;

        /// <summary>InternetGetCookie: "name=value; ..." of the cookies the browser holds for url (only name's, when given).</summary>
        static bool ReadCookies(string url, string name, IntPtr data, ref int size)
        {
            Uri uri;
            // nothing may be thrown back into the native caller
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out uri)) return false;
            string text = string.Join("; ", DomainClient.Cookies.GetCookies(uri).Cast<Cookie>().Where(c => name == null || c.Name == name).Select(c => c.Name + "=" + c.Value));
            var bytes = System.Text.Encoding.UTF8.GetBytes(text + "\0");
            if (text.Length == 0) return false;
            if (data == IntPtr.Zero || size < bytes.Length) { size = bytes.Length; return false; }
            Marshal.Copy(bytes, 0, data, bytes.Length);
            size = bytes.Length;
            return true;
        }

        /// <summary>InternetSetCookie: "value; expires=...; domain=..." kept for url; a date gone by takes the cookie away.</summary>
        static bool WriteCookie(string url, string name, string data)
        {
            Uri uri;
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out uri) || string.IsNullOrEmpty(data)) return false;
            var parts = data.Split(';').Select(p => p.Trim()).ToList();
            int eq = parts[0].IndexOf('=');
            try
            {
                var cookie = new Cookie(name ?? (eq < 0 ? parts[0] : parts[0].Substring(0, eq)), eq < 0 ? parts[0] : parts[0].Substring(eq + 1), "/");
                foreach (var part in parts.Skip(1))
                {
                    DateTime until;
                    if (part.StartsWith("domain=", StringComparison.OrdinalIgnoreCase)) cookie.Domain = part.Substring(7);
                    else if (part.StartsWith("expires=", StringComparison.OrdinalIgnoreCase)
                        && DateTime.TryParse(part.Substring(8).Replace('-', ' '), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out until))
                        cookie.Expires = until;
                }
                DomainClient.Cookies.Add(uri, cookie);
            }
            catch (CookieException) { return false; }
            return true;
        }

        /// <summary>The address a call goes to: an https one that the proxy setting sends to a server is sent there in
        /// the absolute form of an http call (no tunnel is opened), naming the same host, port and path.</summary>
        static Uri ThroughProxy(Uri uri)
        {
            var proxy = WebRequest.DefaultWebProxy;
            if (uri.Scheme != Uri.UriSchemeHttps || proxy == null || proxy.IsBypassed(uri)) return uri;
            return new Uri(Uri.UriSchemeHttp + "://" + (uri.IsDefaultPort ? uri.Host : uri.Authority) + uri.PathAndQuery);
        }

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
            var request = WebRequest.CreateDefault(ThroughProxy(uri));
            var app = Application.Current;
            var http = request as HttpWebRequest;
            // The site's stand-in (the server the proxy setting names) answers one call per connection and then closes it, so no
            // connection is kept for the next call.
            if (http != null) http.KeepAlive = false;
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

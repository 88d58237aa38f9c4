// Stands in for Silverlight 5's System.Net.Browser.WebRequestCreator: the browser and client HTTP stacks are both the
// framework's own HTTP stack here.
using System.Net;

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        sealed class Creator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) { return (HttpWebRequest)WebRequest.CreateDefault(uri); }
        }

        static readonly IWebRequestCreate creator = new Creator();
        public static IWebRequestCreate BrowserHttp { get { return creator; } }
        public static IWebRequestCreate ClientHttp { get { return creator; } }
    }
}

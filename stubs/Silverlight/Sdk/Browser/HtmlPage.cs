// Stands in for Silverlight 5's System.Windows.Browser (HtmlPage, HtmlDocument, HtmlWindow, ScriptObject, HttpUtility).
// The application runs out of the browser, so there is no page: the document keeps the properties set on it.
using System.Collections.Generic;
using System.Net;

namespace System.Windows.Browser
{
    /// <summary>
    /// Nothing reaches page script: set properties only go into a dictionary, Invoke always returns
    /// null, QueryString is always empty, and Navigate ignores the target and hands the link to
    /// WindowsCommand.ShellExecute.
    /// </summary>
    public class ScriptObject
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public virtual object GetProperty(string name)
        {
            object v;
            return properties.TryGetValue(name, out v) ? v : null;
        }

        public virtual void SetProperty(string name, object value) { properties[name] = value; }

        public virtual object Invoke(string name, params object[] args) { return null; }
    }

    public sealed class HtmlDocument : ScriptObject
    {
        internal HtmlDocument() { }
        public Uri DocumentUri { get { return Application.Current == null ? null : Application.Current.Host.Source; } }
        public IDictionary<string, string> QueryString { get { return new Dictionary<string, string>(); } }
    }

    public sealed class HtmlWindow : ScriptObject
    {
        internal HtmlWindow() { }
        public void Alert(string alertText) { MessageBox.Show(alertText); }
        public HtmlWindow Navigate(Uri navigateToUri, string target) { System.Runtime.InteropServices.Automation.WindowsCommand.ShellExecute(navigateToUri.AbsoluteUri, "", null, false); return this; }
        public void Navigate(Uri navigateToUri) { Navigate(navigateToUri, "_self"); }
    }

    public static class HtmlPage
    {
        static readonly HtmlDocument document = new HtmlDocument();
        static readonly HtmlWindow window = new HtmlWindow();

        /// <summary>False: out of the browser there is no page to reach.</summary>
        public static bool IsEnabled { get { return false; } }
        public static HtmlDocument Document { get { return document; } }
        public static HtmlWindow Window { get { return window; } }
    }

    public static class HttpUtility
    {
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }
        public static string UrlDecode(string url) { return WebUtility.UrlDecode(url); }
        public static string HtmlEncode(string html) { return WebUtility.HtmlEncode(html); }
        public static string HtmlDecode(string html) { return WebUtility.HtmlDecode(html); }
    }
}

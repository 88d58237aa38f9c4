// Stands in for Silverlight 5's System.Windows.Controls.WebBrowser (out-of-browser HTML host): there is no HTML engine
// here, so a page is only kept; LoadCompleted is raised once it is set, and a script call fails as one to a missing
// function does (no registry serves Silverlight).
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public sealed class WebBrowser : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(WebBrowser), new PropertyMetadata(null, (d, e) => ((WebBrowser)d).Loading((Uri)e.NewValue)));

        public Uri Source { get { return (Uri)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        internal string Html { get; private set; }

        public event LoadCompletedEventHandler LoadCompleted;

        public void Navigate(Uri source) { Html = null; Source = source; }

        public void NavigateToString(string html)
        {
            Html = html;
            Loading(null);
        }

        void Loading(Uri uri)
        {
            Dispatcher.BeginInvoke(() =>
            {
                var h = LoadCompleted;
                if (h != null) h(this, new NavigationEventArgs(null, uri));
            });
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            throw new InvalidOperationException("Failed to Invoke: " + scriptName + ".");
        }
    }
}

namespace System.Windows.Navigation
{
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}

// Stands in for Silverlight 5's System.Windows.Interop.SilverlightHost and Content: the plug-in's origin and its
// display area. The host program sets Source (the site's origin) and the content size (no registry serves Silverlight).
namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        readonly Content content = new Content();
        internal SilverlightHost() { }

        /// <summary>The Uri the application was loaded from; the host program points it at the site (here: the local server).</summary>
        public Uri Source { get; set; }
        public Content Content { get { return content; } }
    }

    public sealed class Content
    {
        double width = 1024, height = 768;
        bool fullScreen;
        internal Content() { }

        public double ActualWidth { get { return width; } }
        public double ActualHeight { get { return height; } }

        /// <summary>The host program sets the plug-in's size (as the browser window's resizing did); Resized is raised.</summary>
        public void SetSize(double actualWidth, double actualHeight)
        {
            width = actualWidth; height = actualHeight;
            var h = Resized;
            if (h != null) h(this, EventArgs.Empty);
        }

        public bool IsFullScreen
        {
            get { return fullScreen; }
            set
            {
                if (fullScreen == value) return;
                fullScreen = value;
                var h = FullScreenChanged;
                if (h != null) h(this, EventArgs.Empty);
            }
        }

        public event EventHandler Resized;
        public event EventHandler FullScreenChanged;
    }
}

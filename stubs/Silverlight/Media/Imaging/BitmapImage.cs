// Stands in for Silverlight 5's System.Windows.Media.Imaging.BitmapImage: an http(s) UriSource is downloaded with WebClient,
// a "/Assembly;component/path" one is read from that assembly's embedded resource "component/path"; ImageOpened,
// ImageFailed and DownloadProgress are raised through the dispatcher (no registry serves Silverlight).
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Threading;

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8 }

    public sealed class DownloadProgressEventArgs : EventArgs
    {
        internal DownloadProgressEventArgs(int progress) { Progress = progress; }
        public int Progress { get; private set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register("UriSource", typeof(Uri), typeof(BitmapImage), new PropertyMetadata(null, (d, e) => ((BitmapImage)d).Load((Uri)e.NewValue)));
        /// <summary>
        /// CreateOptions is only stored: loading starts as soon as UriSource is set, where
        /// Silverlight with DelayCreation waits until the image is needed.
        /// </summary>
        public static readonly DependencyProperty CreateOptionsProperty = DependencyProperty.Register("CreateOptions", typeof(BitmapCreateOptions), typeof(BitmapImage), new PropertyMetadata(BitmapCreateOptions.DelayCreation));

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource { get { return (Uri)GetValue(UriSourceProperty); } set { SetValue(UriSourceProperty, value); } }
        public BitmapCreateOptions CreateOptions { get { return (BitmapCreateOptions)GetValue(CreateOptionsProperty); } set { SetValue(CreateOptionsProperty, value); } }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        int loads;

        void Load(Uri uri)
        {
            int load = ++loads;
            if (uri == null) return;
            if (uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                var wc = new WebClient();
                wc.DownloadDataCompleted += (s, e) =>
                {
                    Dispatcher.Main.BeginInvoke(() =>
                    {
                        if (load != loads) return;
                        if (e.Error != null) Failed(e.Error);
                        else Opened(new MemoryStream(e.Result));
                    });
                    Dispatcher.WorkEnded();
                };
                Dispatcher.WorkStarted();
                try { wc.DownloadDataAsync(uri); }
                catch { Dispatcher.WorkEnded(); throw; }
                return;
            }
            Stream stream = null;
            try { stream = uri.IsAbsoluteUri && uri.IsFile ? File.OpenRead(uri.LocalPath) : OpenResource(uri.OriginalString); }
            catch (Exception ex) { Dispatcher.Main.BeginInvoke(() => Failed(ex)); return; }
            if (stream == null)
            {
                // a missing resource stays a blank image
                Dispatcher.Main.BeginInvoke(() => Failed(new Exception("AG_E_NETWORK_ERROR")));
                return;
            }
            // read now, so that the size is known at once; the events come through the dispatcher as a download's would
            try { using (stream) SetPixelsFrom(stream); }
            catch (Exception ex) { Dispatcher.Main.BeginInvoke(() => Failed(ex)); return; }
            Dispatcher.Main.BeginInvoke(() => { if (load == loads) RaiseOpened(); });
        }

        void SetPixelsFrom(Stream s)
        {
            int w, h;
            int[] p = Decode(s, out w, out h);
            SetPixels(w, h, p);
        }

        void Opened(Stream s)
        {
            try { SetPixelsFrom(s); }
            catch (Exception ex) { Failed(ex); return; }
            RaiseOpened();
        }

        /// <summary>
        /// DownloadProgress fires only once, at 100, just before ImageOpened, whereas Silverlight
        /// also reports progress along a download.
        /// </summary>
        void RaiseOpened()
        {
            var p = DownloadProgress;
            if (p != null) p(this, new DownloadProgressEventArgs(100));
            var h = ImageOpened;
            if (h != null) h(this, new RoutedEventArgs());
        }

        void Failed(Exception ex)
        {
            var h = ImageFailed;
            if (h != null) h(this, new ExceptionRoutedEventArgs(ex));
        }

        /// <summary>The embedded resource "component/path" of the assembly that "/Assembly;component/path" names; for a
        /// relative path without an assembly, the first loaded assembly that holds it. Null when there is none.</summary>
        internal static Stream OpenResource(string path)
        {
            string asm = null;
            path = path.Replace('\\', '/');
            int c = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (c >= 0) { asm = path.Substring(0, c).TrimStart('/'); path = path.Substring(c + ";component/".Length); }
            string name = "component/" + Uri.UnescapeDataString(path.TrimStart('/'));
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || (asm != null && !string.Equals(a.GetName().Name, asm, StringComparison.OrdinalIgnoreCase))) continue;
                string found = a.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), name, StringComparison.OrdinalIgnoreCase));
                if (found != null) return a.GetManifestResourceStream(found);
            }
            return null;
        }
    }
}

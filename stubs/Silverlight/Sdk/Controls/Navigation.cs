// Stands in for the Silverlight SDK's navigation (System.Windows.Controls.Navigation): Page, Frame, NavigationService and
// their event types; WebBrowser's LoadCompleted uses NavigationEventArgs too. A Frame shows a Page made from the page's XAML type named by the Uri ("/Views/Home.xaml" -> the class
// whose XAML that is), and calls its OnNavigatedTo/OnNavigatedFrom.
using System.Linq;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public sealed class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public sealed class NavigationService
    {
        readonly System.Windows.Controls.Frame frame;
        internal NavigationService(System.Windows.Controls.Frame frame) { this.frame = frame; }
        public Uri Source { get { return frame.Source; } set { frame.Navigate(value); } }
        public Uri CurrentSource { get { return frame.CurrentSource; } }
        public bool CanGoBack { get { return frame.CanGoBack; } }
        public bool CanGoForward { get { return frame.CanGoForward; } }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
        public void GoForward() { frame.GoForward(); }
        public void Refresh() { frame.Refresh(); }
        public void StopLoading() { }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Page), null);
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    public class Frame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(Frame), new PropertyMetadata(null, OnSourceChanged));

        readonly System.Collections.Generic.List<Uri> back = new System.Collections.Generic.List<Uri>(), forward = new System.Collections.Generic.List<Uri>();
        bool navigating;

        public Frame() { NavigationService = new NavigationService(this); }

        public NavigationService NavigationService { get; private set; }
        public Uri Source { get { return (Uri)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return back.Count > 0; } }
        public bool CanGoForward { get { return forward.Count > 0; } }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var f = (Frame)d;
            if (!f.navigating && e.NewValue != null) f.Navigate((Uri)e.NewValue);
        }

        public bool Navigate(Uri source) { return Go(source, NavigationMode.New); }

        public void GoBack()
        {
            if (!CanGoBack) return;
            var to = back[back.Count - 1];
            Go(to, NavigationMode.Back);
        }

        public void GoForward()
        {
            if (!CanGoForward) return;
            var to = forward[forward.Count - 1];
            Go(to, NavigationMode.Forward);
        }

        public void Refresh() { if (CurrentSource != null) Go(CurrentSource, NavigationMode.Refresh); }
        /// <summary>
        /// Does nothing in this stub, because each navigation here has already ended by the time
        /// Navigate returns; the SDK's StopLoading cancels a navigation that is still pending.
        /// </summary>
        public void StopLoading() { }

        /// <summary>
        /// All of a navigation runs inside this call, so OnNavigatedTo and Navigated have fired
        /// before Navigate returns, whereas the SDK's Frame finishes a navigation asynchronously,
        /// after the call that started it.
        /// </summary>
        bool Go(Uri source, NavigationMode mode)
        {
            var cancel = new NavigatingCancelEventArgs(source, mode);
            var old = Content as Page;
            if (old != null) old.NavigatingFrom(cancel);
            if (Navigating != null) Navigating(this, cancel);
            if (cancel.Cancel) return false;
            object page;
            try { page = Create(source); }
            catch (Exception ex)
            {
                var failed = new NavigationFailedEventArgs(source, ex);
                if (NavigationFailed != null) NavigationFailed(this, failed);
                if (!failed.Handled) throw;
                return false;
            }
            if (mode == NavigationMode.New) { if (CurrentSource != null) back.Add(CurrentSource); forward.Clear(); }
            else if (mode == NavigationMode.Back) { back.RemoveAt(back.Count - 1); if (CurrentSource != null) forward.Add(CurrentSource); }
            else if (mode == NavigationMode.Forward) { forward.RemoveAt(forward.Count - 1); if (CurrentSource != null) back.Add(CurrentSource); }
            var args = new NavigationEventArgs(page, source) { NavigationMode = mode };
            if (old != null) old.NavigatedFrom(args);
            navigating = true;
            try { Source = source; } finally { navigating = false; }
            CurrentSource = source;
            Content = page;
            var p = page as Page;
            if (p != null) { p.NavigationService = NavigationService; p.NavigatedTo(args); }
            if (Navigated != null) Navigated(this, args);
            return true;
        }

        /// <summary>The page whose XAML the Uri names: the class of that name (the file's name without ".xaml") in the loaded assemblies.</summary>
        static object Create(Uri source)
        {
            // The class is found by its short name across every loaded assembly rather than from
            // the XAML resource at the Uri's path, as the SDK's loader does; so the folder and any
            // query string play no part, and the first class of that name wins.
            string path = source.OriginalString.Split('?')[0];
            string name = System.IO.Path.GetFileNameWithoutExtension(path.Replace(";component", ""));
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => t.Name == name && typeof(UIElement).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            if (type == null) throw new InvalidOperationException("No page is found for " + source.OriginalString + ".");
            return Activator.CreateInstance(type);
        }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

// Stands in for Silverlight 5's System.Windows.Application: Current, RootVisual, Resources, Host, the out-of-browser
// elevated-trust flags, Startup/Exit/UnhandledException (raised by the host program), LoadComponent and
// GetResourceStream (no registry serves Silverlight).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs(IDictionary<string, string> initParams) { InitParams = initParams; }
        public IDictionary<string, string> InitParams { get; private set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        internal CheckAndDownloadUpdateCompletedEventArgs(bool updateAvailable, Exception error) { UpdateAvailable = updateAvailable; Error = error; }
        public bool UpdateAvailable { get; private set; }
        public Exception Error { get; private set; }
    }

    public enum InstallState { NotInstalled, Installing, Installed, InstallFailed }

    public class Application
    {
        static Application current;
        UIElement rootVisual;
        ResourceDictionary resources;
        readonly SilverlightHost host = new SilverlightHost();
        readonly List<object> lifetimeObjects = new List<object>();

        public Application() { current = this; BrowserHttp.Register(); }

        public static Application Current { get { return current; } }

        /// <summary>The element shown; it can be set once. Setting it loads its tree.</summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                if (rootVisual != null || value == null) return;
                rootVisual = value;
                value.JoinTree();
            }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public SilverlightHost Host { get { return host; } }
        /// <summary>
        /// These three are fixed, so code here always takes its out-of-browser, elevated-trust and
        /// installed paths, whereas Silverlight reports how the application is actually running.
        /// </summary>
        public bool IsRunningOutOfBrowser { get { return true; } }
        public bool HasElevatedPermissions { get { return true; } }
        public InstallState InstallState { get { return InstallState.Installed; } }
        /// <summary>
        /// A plain list here: nothing starts or stops the objects placed in it, whereas Silverlight
        /// calls StartService on each IApplicationService before Startup and StopService on exit.
        /// </summary>
        public IList ApplicationLifetimeObjects { get { return lifetimeObjects; } }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;

        /// <summary>There is no newer package to fetch here: the check completes with no update.</summary>
        public void CheckAndDownloadUpdateAsync()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var h = CheckAndDownloadUpdateCompleted;
                if (h != null) h(this, new CheckAndDownloadUpdateCompletedEventArgs(false, null));
            });
        }

        /// <summary>The host starts the application: Startup is raised with the plug-in's init parameters.</summary>
        public void RaiseStartup(IDictionary<string, string> initParams)
        {
            var h = Startup;
            if (h != null) h(this, new StartupEventArgs(initParams ?? new Dictionary<string, string>()));
        }

        public void RaiseExit()
        {
            var h = Exit;
            if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>The host reports an exception that nothing caught; returns whether a handler marked it handled.</summary>
        public bool RaiseUnhandledException(Exception e)
        {
            var h = UnhandledException;
            if (h == null) return false;
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            h(this, args);
            return args.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            System.Windows.Markup.XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>"/Assembly;component/path" reads the resource embedded as "component/path" in that assembly; any other
        /// relative Uri a file of the application's package: embedded in the application's assembly, else beside the site's origin.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string s = uriResource.OriginalString.Replace('\\', '/');
            int comp = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (comp >= 0)
            {
                var asm = FindAssembly(s.Substring(0, comp).TrimStart('/'));
                return asm == null ? null : FromManifest(asm, "component/" + s.Substring(comp + ";component/".Length));
            }
            s = s.TrimStart('/');
            if (current != null)
            {
                var r = FromManifest(current.GetType().Assembly, "component/" + s);
                if (r != null) return r;
            }
            return FromSite(s);
        }

        internal static Assembly FindAssembly(string name)
        {
            var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
            if (asm != null) return asm;
            try { return Assembly.Load(name); }
            catch (IOException) { return null; }
        }

        static StreamResourceInfo FromManifest(Assembly asm, string name)
        {
            string found = asm.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), name, StringComparison.OrdinalIgnoreCase));
            if (found == null) return null;
            return new StreamResourceInfo(asm.GetManifestResourceStream(found), null);
        }

        static StreamResourceInfo FromSite(string path)
        {
            Uri origin = current == null ? null : current.Host.Source;
            if (origin == null) return null;
            var uri = new Uri(origin, path);
            try
            {
                if (uri.IsFile) return File.Exists(uri.LocalPath) ? new StreamResourceInfo(File.OpenRead(uri.LocalPath), null) : null;
                using (var wc = new WebClient()) return new StreamResourceInfo(new MemoryStream(wc.DownloadData(uri)), null);
            }
            catch (WebException) { return null; }
        }
    }
}

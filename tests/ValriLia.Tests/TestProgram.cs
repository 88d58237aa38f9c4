using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using ValriLia.Host;
using ValriLia.Server;

namespace ValriLia.Tests
{
    /// <summary>
    /// The program as the plug-in starts it, once for the whole test process: one local server for the site (never
    /// stopped before the process ends, so no answer queued by the start goes to a server that is gone), the site's
    /// calls (its own host's and the fixed hosts') sent to it through the proxy setting, App started through the host's Program.Start with a new data folder
    /// and no recovery snapshot, so nothing an earlier run left is recovered. Between tests the queued work is run and
    /// the dialogs' queues are emptied.
    /// </summary>
    public static class TestProgram
    {
        public static LocalServer Server { get; private set; }
        public static App App { get; private set; }
        /// <summary>What the start showed in message boxes.</summary>
        public static string StartMessages { get; private set; }
        /// <summary>The test process's own folder: the site's data and the design store.</summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ValriLia.Tests", Guid.NewGuid().ToString("N"));

        /// <summary>The running program, started on the first call; the work earlier tests left queued is run and what
        /// they left open or queued for the dialogs is cleared.</summary>
        public static App Ready()
        {
            if (App == null) Start();
            Program.RunUntilIdle(quiet: 0.5, limit: 15);
            // A window closed may open another or start a timer (the sign-in windows do): run those too, until none is open.
            for (int round = 0; round < 4 && ChildWindow.OpenWindows.Count > 0; round++)
            {
                foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
                Program.RunUntilIdle(quiet: 1.2, limit: 15);
            }
            ChildWindow.OpenWindows.Clear();
            OpenFileDialog.NextFiles.Clear();
            SaveFileDialog.NextFiles.Clear();
            MessageBox.NextResult = null;
            if (Stage.Parent == null) MainPage.Current.LayoutRoot.Children.Add(Stage);
            Stage.Children.Clear();
            if (!(((BusyIndicator)App.RootVisual).Content is MainPage)) App.ChangeMainPage(false, null, null);
            // A test that replaced the design may leave the selection on a page no longer in it: a page of the design is selected.
            var model = MainPage.viewModel;
            if (!model.Papers.Contains(model.SelectedPaper) && model.Papers.Count > 0) model.SelectedPaper = model.Papers[0];
            return App;
        }

        /// <summary>A click on a button, as its automation peer gives it (the way Silverlight raises Click).</summary>
        public static void Click(Button button) { ((System.Windows.Automation.Provider.IInvokeProvider)new System.Windows.Automation.Peers.ButtonAutomationPeer(button)).Invoke(); }

        /// <summary>The window of that type opened last (other windows, such as the page's navigator, may open beside it).</summary>
        public static T Opened<T>() where T : ChildWindow { return ChildWindow.OpenWindows.OfType<T>().Last(); }

        /// <summary>The elements under root in the shown tree, depth first.</summary>
        public static System.Collections.Generic.IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        /// <summary>The element under root (root included) that matches.</summary>
        public static T Find<T>(DependencyObject root, Func<T, bool> match) where T : DependencyObject
        {
            return Enumerable.Repeat(root, 1).Concat(Descendants(root)).OfType<T>().FirstOrDefault(match);
        }

        /// <summary>Files dragged from the desktop, as a Drop handler reads them.</summary>
        public sealed class DroppedFiles : IDataObject
        {
            readonly FileInfo[] files;
            public DroppedFiles(params FileInfo[] files) { this.files = files; }
            public object GetData(string format) { return format == DataFormats.FileDrop ? files : null; }
            public bool GetDataPresent(string format) { return format == DataFormats.FileDrop; }
        }

        /// <summary>A panel in the shown tree for a control tested alone (the image editor, a brush's control).</summary>
        public static readonly Grid Stage = new Grid();

        static void Start()
        {
            Server = LocalServer.Start(Path.Combine(Folder, "site"));
            WebRequest.DefaultWebProxy = new WebProxy(Server.BaseUri);
            // The tests' own home (.runsettings), as a fresh install: no config.txt of an earlier run names another store.
            string home = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            Directory.CreateDirectory(home);
            if (home.StartsWith(Path.Combine(Path.GetTempPath(), "ValriLia.Tests"))) File.Delete(Path.Combine(home, "图旺旺", "config.txt"));
            Config.resourcePath = Path.Combine(Folder, "store");
            Directory.CreateDirectory(Config.resourcePath);
            MoldViewModel.ClearBrokenFile();
            var errors = Console.Error;
            var shown = new StringWriter();
            Console.SetError(shown);
            try
            {
                App = (App)Program.Start(Program.Package);
            }
            finally { Console.SetError(errors); }
            StartMessages = shown.ToString();
        }
    }
}

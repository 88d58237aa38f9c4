// Stands in for the Silverlight plug-in's part (no registry serves Silverlight): it starts the local server that
// replaces the site, points Host.Source at the site's package (a host name that the proxy setting sends to the local
// server, as it does the code's fixed hosts), creates the application's entry point as the package's manifest names it, raises Startup, runs the
// dispatcher's loop until nothing is left to do, prints the tree under RootVisual and ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ValriLia.Host
{
    public static class Program
    {
        /// <summary>The entry point that the package's AppManifest.xaml names (EntryPointAssembly, EntryPointType).</summary>
        public const string EntryPointAssembly = "ValriLia", EntryPointType = "ValriLia.App";

        /// <summary>Where the site serves the package: its origin is the site's own host, reached through the proxy setting.</summary>
        public static readonly Uri Package = new Uri("http://www.designsite.example/ClientBin/ValriLia.xap");

        public static int Main(string[] args)
        {
            var server = ValriLia.Server.LocalServer.Start(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ValriLiaSite"));
            // The site's host and the code's fixed hosts reach the local server as through an http_proxy that names it.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(server.BaseUri);
            try
            {
                var app = Start(Package);
                if (app == null) return 1;
                Print(Application.Current.RootVisual, 0, Console.Out);
                app.RaiseExit();
                return 0;
            }
            finally { server.Stop(); }
        }

        /// <summary>Creates and starts the application, then runs its queued work until it is idle.</summary>
        public static Application Start(Uri source)
        {
            var type = Assembly.Load(EntryPointAssembly).GetType(EntryPointType);
            if (type == null)
            {
                Console.Error.WriteLine("The package holds no " + EntryPointType + ".");
                return null;
            }
            var app = (Application)Activator.CreateInstance(type);
            app.Host.Source = source;
            app.RaiseStartup(new Dictionary<string, string>());
            RunUntilIdle();
            return app;
        }

        /// <summary>The plug-in's loop: queued work, timers that are due, and the frames' Rendering, until nothing runs.
        /// While work on other threads (a download) is pending, or a timer may still come due (nothing ran for less than
        /// quiet), it keeps polling, for at most limit in all.</summary>
        public static void RunUntilIdle(int rounds = 200, double quiet = 3.5, double limit = 30)
        {
            DateTime start = DateTime.UtcNow, lastRun = start;
            while (rounds > 0 && (DateTime.UtcNow - start).TotalSeconds < limit)
            {
                int ran;
                try
                {
                    ran = Dispatcher.Main.RunUntilIdle() + Dispatcher.Main.TickTimers();
                }
                catch (Exception e)
                {
                    if (!Application.Current.RaiseUnhandledException(e)) throw;
                    ran = 1;
                }
                if (ran > 0)
                {
                    rounds--;
                    lastRun = DateTime.UtcNow;
                    continue;
                }
                if (Dispatcher.Pending == 0 && (DateTime.UtcNow - lastRun).TotalSeconds >= quiet) break;
                Thread.Sleep(20);
            }
        }

        /// <summary>Prints each element under the root: its type, its name and its text.</summary>
        public static void Print(DependencyObject element, int depth, TextWriter output)
        {
            if (element == null) return;
            var fe = element as FrameworkElement;
            string text = element is TextBlock ? ((TextBlock)element).Text
                : element is TextBox ? ((TextBox)element).Text
                : element is ContentControl && ((ContentControl)element).Content is string ? (string)((ContentControl)element).Content : null;
            output.WriteLine(new string(' ', depth * 2) + element.GetType().Name
                + (fe != null && !string.IsNullOrEmpty(fe.Name) ? " #" + fe.Name : "")
                + (string.IsNullOrEmpty(text) ? "" : " \"" + text + "\""));
            int n = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < n; i++) Print(VisualTreeHelper.GetChild(element, i), depth + 1, output);
        }
    }
}

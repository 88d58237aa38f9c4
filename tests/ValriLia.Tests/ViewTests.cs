using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Quarafen.ImageEditor;
using ValriLia.Server;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The program as the plug-in starts it (App's resources, the root BusyIndicator with MainPage, the view model, the
    /// local paths), the site's calls going to a local server: the one running program of the test process (TestProgram).
    /// </summary>
    public sealed class RunningProgram
    {
        public RunningProgram() { TestProgram.Ready(); }
    }

    /// <summary>
    /// Every view with a .xaml builds its tree through InitializeComponent when it is created as its callers create it.
    /// </summary>
    public class ViewTests : IClassFixture<RunningProgram>
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>The plug-in's loop: queued work and due timers until nothing has run for quiet seconds (at most limit
        /// seconds); what the work throws goes to App.UnhandledException.</summary>
        internal static void RunUntilIdle(double limit, double quiet = 1)
        {
            DateTime start = DateTime.UtcNow, last = start;
            while ((DateTime.UtcNow - start).TotalSeconds < limit)
            {
                int ran;
                try { ran = Dispatcher.Main.RunUntilIdle() + Dispatcher.Main.TickTimers(); }
                catch (Exception e)
                {
                    if (!Application.Current.RaiseUnhandledException(e)) throw;
                    ran = 1;
                }
                if (ran > 0) { last = DateTime.UtcNow; continue; }
                if (Dispatcher.Pending == 0 && (DateTime.UtcNow - last).TotalSeconds >= quiet) break;
                Thread.Sleep(20);
            }
        }

        /// <summary>A 40 by 30 red PNG.</summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAACgAAAAeCAYAAABe3VzdAAAAOUlEQVR4nO3OIQEAIAAEse9fGiIgDzExv53t/Gx1QFCwDggK1gFBwTogKFgHBAXrgKBgHRAUrAMvF2vxVygdvPjVAAAAAElFTkSuQmCC";

        static WriteableBitmap Picture() { return new WriteableBitmap(40, 30); }

        /// <summary>The views whose callers always pass arguments (or whose parameterless constructor builds nothing), made as
        /// the callers make them.</summary>
        static readonly Dictionary<string, Func<object>> Made = new Dictionary<string, Func<object>>
        {
            { "ValriLia.AddFromFavmenu", () => new AddFromFavmenu(Path.GetTempPath(), new Point(10, 10), new List<string>(), "收藏") },
            { "ValriLia.ImageCutControl", () =>
                {
                    // the picture that the insert has copied into the cache's image folder
                    Directory.CreateDirectory(Config.resourcePath + "\\image");
                    File.WriteAllBytes(Config.resourcePath + "\\image\\photo.png", Convert.FromBase64String(Png));
                    return new ImageCutControl("photo.png", Config.resourcePath + "\\image\\photo.png", ".png", 100, 1, ValriLia.Web.Models.ResourceTypeEnum.Image);
                } },
            { "ValriLia.EditObjectControl", () => new EditObjectControl(new RectangleContainer(), Picture(), 100, 100, "", 1) },
            { "ValriLia.PenPainterControl", () => new PenPainterControl(Picture(), new List<Point> { new Point(1, 1), new Point(20, 10) }, 1) },
            { "ValriLia.MovePositionGeter", () => new MovePositionGeter(new ValriLia.Model.Animation.MoveAnimation(1), false) },
            { "ValriLia.FormatToImage", () => new FormatToImage(new Paper(200, 100)) },
            { "ValriLia.HyperlinkHelp", () => new HyperlinkHelp("更新成功", "您已更新到最新版本图旺旺\n请重启软件使用新版本。", "查看更新了什么?", "https://www.vendor.example/upgradelog.html") },
            { "ValriLia.Gif.GifPreviewDialog", () => new ValriLia.Gif.GifPreviewDialog(40, 30, new List<ValriLia.Gif.GifFrame> { new ValriLia.Gif.GifFrame(Picture(), 0.1, 40, 30) }, Colors.White, false) },
            { "ValriLia.PainterControl", () => new PainterControl(Picture(), 1) },
            { "ValriLia.SelectLayermenu", () => new SelectLayermenu(new List<ContainerBase> { new RectangleContainer() }) },
            { "ValriLia.SelectLayermenu1", () => new SelectLayermenu1(new List<ReplaceItem>()) },
            { "Quarafen.ImageEditor.ImageEditor", () => new ImageEditor(Picture(), Path.GetTempPath(), 0) },
            { "Quarafen.ImageEditor.Painter", () => new Painter(Picture(), 40, 30) },
            { "Quarafen.ImageEditor.PenPainter", () => new PenPainter(Picture()) },
            { "Quarafen.CommonControls.PainterColorGeter", () =>
                {
                    var editor = new ImageEditor(Picture(), Path.GetTempPath(), 0);
                    Quarafen.CommonControls.PainterColorGeter.pickerpage = editor.LayoutRoot;
                    return new Quarafen.CommonControls.PainterColorGeter();
                } },
        };

        /// <summary>The application and its page, which the start builds once: checked on the running ones.</summary>
        static readonly Dictionary<string, Func<object>> Running = new Dictionary<string, Func<object>>
        {
            { "ValriLia.App", () => Application.Current },
            { "ValriLia.MainPage", () => MainPage.Current },
        };

        /// <summary>A value of the type a constructor takes, for the views whose callers pass plain values.</summary>
        static object Value(Type type)
        {
            if (type == typeof(string)) return "ValriLia";
            if (type == typeof(bool)) return false;
            if (type == typeof(int) || type == typeof(long) || type == typeof(double)) return Convert.ChangeType(100, type);
            if (type == typeof(Size)) return new Size(200, 100);
            if (type == typeof(Point)) return new Point(10, 10);
            if (type == typeof(Color)) return Colors.White;
            if (type.IsEnum) return Enum.GetValues(type).GetValue(0);
            if (type.IsAssignableFrom(typeof(WriteableBitmap))) return Picture();
            if (type == typeof(ContainerBase)) return new RectangleContainer();
            if (type == typeof(Paper)) return new Paper(200, 100);
            if (type == typeof(TableContainer)) return new TableContainer(2, 2, 200, 100);
            if (type == typeof(Exception)) return new Exception("ValriLia");
            if (type == typeof(Type)) return typeof(RectangleContainer);
            if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()));
            return Activator.CreateInstance(type);
        }

        static object Make(Type type)
        {
            Func<object> made;
            if (Made.TryGetValue(type.FullName, out made)) return made();
            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var constructor = constructors.FirstOrDefault(c => c.GetParameters().Length == 0) ?? constructors.OrderBy(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Value(p.ParameterType)).ToArray());
        }

        /// <summary>The x:Names of a .xaml outside its templates and styles, as the generator makes fields of them.</summary>
        static IEnumerable<string> Names(XElement e)
        {
            if (!e.Name.LocalName.Contains("."))
            {
                string n = (string)e.Attribute(X + "Name") ?? (string)e.Attribute("Name");
                if (!string.IsNullOrEmpty(n)) yield return n;
                if (new[] { "ControlTemplate", "DataTemplate", "ItemsPanelTemplate", "Style", "HierarchicalDataTemplate" }.Contains(e.Name.LocalName)) yield break;
            }
            foreach (var c in e.Elements()) foreach (var n in Names(c)) yield return n;
        }

        [Fact]
        public void EveryViewSetsItsNamedElementsWhenCreatedAsItsCallersCreateIt()
        {
            var faults = new List<string>();
            // Completions of web calls go to the program's loop, which hands what they throw to App.UnhandledException.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.Main));
            // Views hook the sign-in's events for good (the designer page signs out every user but its own): they get a
            // sign-in of their own, and the program's comes back after. What they start to poll (the QQ sign-in asks for
            // the user every three seconds, which signs the next test's user out through that hook) stops with the test.
            var signIn = System.ServiceModel.DomainServices.Client.ApplicationServices.WebContextBase.Current;
            List<DispatcherTimer> timers;
            lock (Dispatcher.Main.Timers) timers = Dispatcher.Main.Timers.ToList();
            new WebContext { Authentication = new System.ServiceModel.DomainServices.Client.ApplicationServices.FormsAuthentication() };
            try
            {
                foreach (var assembly in new[] { typeof(App).Assembly, typeof(ImageEditor).Assembly })
                {
                    var xamls = new Dictionary<string, XElement>();
                    foreach (var resource in assembly.GetManifestResourceNames().Where(r => r.EndsWith(".xaml")))
                    {
                        var root = XDocument.Load(assembly.GetManifestResourceStream(resource)).Root;
                        var name = (string)root.Attribute(X + "Class");
                        if (name != null) xamls[name] = root;
                    }
                    foreach (var type in assembly.GetTypes().Where(t => t.GetField("_contentLoaded", BindingFlags.Instance | BindingFlags.NonPublic) != null))
                    {
                        XElement xaml;
                        if (!xamls.TryGetValue(type.FullName, out xaml)) continue;
                        var names = Names(xaml).ToList();
                        var fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsAssembly && names.Contains(f.Name));
                        object view;
                        Func<object> running;
                        if (Running.TryGetValue(type.FullName, out running)) view = running();
                        else
                        {
                            try { view = Make(type); }
                            catch (Exception e)
                            {
                                var inner = e is TargetInvocationException ? e.InnerException : e;
                                faults.Add(type.FullName + ": " + inner.GetType().Name + " " + inner.Message + " " + inner.StackTrace.Split('\n').FirstOrDefault());
                                continue;
                            }
                        }
                        var unset = fields.Where(f => f.GetValue(view) == null).Select(f => f.Name).ToList();
                        if (unset.Count > 0) faults.Add(type.FullName + ": " + string.Join(", ", unset));
                    }
                }
                // the views that ask the server for their lists in their constructors get their answers
                RunUntilIdle(5);
            }
            finally
            {
                List<DispatcherTimer> started;
                lock (Dispatcher.Main.Timers) started = Dispatcher.Main.Timers.Except(timers).ToList();
                foreach (var timer in started) timer.Stop();
                ((IApplicationService)signIn).StartService(null);
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }
    }
}

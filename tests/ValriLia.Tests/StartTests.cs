using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ValriLia.Host;
using ValriLia.Server;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The program started as the plug-in starts it (stubs/Host's Program.Start against the local server), shared by
    /// the whole test process (TestProgram).
    /// </summary>
    public sealed class StartedProgram
    {
        public readonly LocalServer Server;
        public readonly App App;
        /// <summary>What the start showed in message boxes.</summary>
        public readonly string StartMessages;

        public StartedProgram()
        {
            App = TestProgram.Ready();
            Server = TestProgram.Server;
            StartMessages = TestProgram.StartMessages;
        }
    }

    /// <summary>
    /// The start (App as the host starts it, MainPage's first load) and MainPage's toolbar reached from its view.
    /// </summary>
    public class StartTests : IClassFixture<StartedProgram>
    {
        readonly StartedProgram program;

        public StartTests(StartedProgram program)
        {
            this.program = program;
            TestProgram.Ready();
        }

        static BusyIndicator Root { get { return (BusyIndicator)Application.Current.RootVisual; } }

        [Fact]
        public void TheHostStartsAppOnMainPageThroughItsFirstLoadAndThePagesSwitch()
        {
            Assert.Same(program.App, Application.Current);
            var page = Assert.IsType<MainPage>(Root.Content);
            Assert.Same(MainPage.Current, page);
            Assert.NotNull(MainPage.viewModel);
            Assert.Same(MainPage.viewModel, page.DataContext);
            Assert.Same(MainPage.Login, page.loginContainer.Child);
            // MainPage_Loaded's initialisation: the adorner on the page, the version shown, the tools' download
            // shown in the busy overlay.
            Assert.Same(page.paper, VisualTreeHelper.GetParent(MainPage.adorner));
            Assert.Equal("v8.9", page.ver.Text);
            Assert.True(MoldViewModel.isinitclientfonts);
            Assert.Contains("加载客户端字体失败", program.StartMessages);
            Assert.Equal(MainPage.viewModel.Papers.Count, page.PaperLBX.Items.Count);

            App.ChangeSelectMold();
            Assert.IsType<SelectMold>(Root.Content);
            App.ChangeMainPage(false, null, null);
            Assert.Same(page, Root.Content);
        }

        /// <summary>
        /// Every button of the toolbar and its drop-down menus, and the tool panel's, is reached from the view: a menu's
        /// button opens its menu when the pointer enters it, any other button has a handler or a command, and clicking
        /// it (file dialogs answered: a small picture to open, a file in a new folder to save to) throws nothing. The
        /// dialogs the clicks open are built from their .xaml with their named parts set; they are closed again.
        /// </summary>
        [Fact]
        public void EachToolbarButtonIsReachedFromTheViewAndRunsItsHandlerOrCommand()
        {
            var page = MainPage.Current;
            string folder = Path.Combine(program.Server.DataFolder, "toolbar");
            Directory.CreateDirectory(folder);
            string picture = Path.Combine(folder, "picture.png");
            File.WriteAllBytes(picture, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            var buttons = TestProgram.Descendants(page.Header).Concat(TestProgram.Descendants(page.ToolPanel)).OfType<ButtonBase>().ToList();

            var faults = new List<string>();
            var thrown = new List<Exception>();
            EventHandler<ApplicationUnhandledExceptionEventArgs> record = (s, e) => thrown.Add(e.ExceptionObject);
            Application.Current.UnhandledException += record;
            try
            {
                foreach (var button in buttons)
                {
                    string label = Label(button);
                    var menuHost = VisualTreeHelper.GetParent(button) as Grid;
                    var menu = menuHost == null ? null : menuHost.Children.OfType<StackPanel>().FirstOrDefault();
                    if (menu != null && menuHost.Children[0] == button)
                    {
                        menuHost.RaiseEvent(UIElement.MouseEnterEvent, new MouseEventArgs(new Point()));
                        if (menu.Visibility != Visibility.Visible) faults.Add(label + " opens no menu");
                        continue;
                    }
                    if (!HasClickHandler(button) && button.Command == null && !(button is ToggleButton))
                    {
                        faults.Add(label + " has no handler");
                        continue;
                    }
                    // Copying a table's style needs a selected table, which the new design lacks.
                    if ((string)button.Content == "复制表格样式") continue;
                    var windows = ChildWindow.OpenWindows.ToList();
                    thrown.Clear();
                    OpenFileDialog.NextFiles.Clear();
                    SaveFileDialog.NextFiles.Clear();
                    OpenFileDialog.NextFiles.Enqueue(new[] { picture });
                    SaveFileDialog.NextFiles.Enqueue(Path.Combine(folder, buttons.IndexOf(button) + ".tbf"));
                    var errors = Console.Error;
                    Console.SetError(new StringWriter());
                    try
                    {
                        Click(button);
                        Program.RunUntilIdle(rounds: 50, quiet: 0.2, limit: 2);
                    }
                    catch (Exception e) { thrown.Add(e); }
                    finally { Console.SetError(errors); }
                    var opened = ChildWindow.OpenWindows.Except(windows).ToList();
                    if (thrown.Count > 0)
                        faults.Add(label + " throws " + string.Join("; ", thrown.Select(e => e.GetType().Name + ": " + e.Message)));
                    foreach (var window in opened)
                    {
                        string unset = UnsetNamedParts(window);
                        if (unset != null) faults.Add(label + " opens " + window.GetType().Name + " without " + unset);
                        window.Close();
                    }
                    if (!(Root.Content is MainPage)) App.ChangeMainPage(false, null, null);
                }
                // What the clicks left running ends here, not in a later test (a split export puts the pages back three
                // seconds after it ends).
                Program.RunUntilIdle();
            }
            finally
            {
                Application.Current.UnhandledException -= record;
                OpenFileDialog.NextFiles.Clear();
                SaveFileDialog.NextFiles.Clear();
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        static bool HasClickHandler(ButtonBase button)
        {
            var field = typeof(ButtonBase).GetField("Click", BindingFlags.Instance | BindingFlags.NonPublic);
            return field.GetValue(button) != null;
        }

        /// <summary>
        /// A new design from the toolbar: 新建 shows the template picker, its custom size button the size dialog, and
        /// that dialog's answer (a title, 640 x 480 pixels) becomes the design's one page, which the page list shows.
        /// </summary>
        [Fact]
        public void ANewDesignFromTheToolbarHasOnePageOfTheChosenSize()
        {
            var page = MainPage.Current;
            Click(page.CreatNewButton);
            var types = Assert.IsType<BlankTypesDialog>(ChildWindow.OpenWindows.Last());
            Assert.Null(UnsetNamedParts(types));
            Click(TestProgram.Descendants(types).OfType<Button>().Single(b => (string)b.Content == "自定义尺寸"));
            var size = Assert.IsType<BlankMoldDialog>(ChildWindow.OpenWindows.Last());
            Assert.Null(UnsetNamedParts(size));
            size.MoldTitle.Text = "海报";
            size.pxradio.IsChecked = true;
            size.PaperWidth.Value = 640;
            size.PaperHeight.Value = 480;
            Click(size.OKButton);
            Program.RunUntilIdle(rounds: 50, quiet: 0.3, limit: 5);

            Assert.DoesNotContain(types, ChildWindow.OpenWindows);
            var paper = Assert.Single(MainPage.viewModel.Papers);
            Assert.Equal(new[] { 640.0, 480.0 }, new[] { paper.Width, paper.Height });
            Assert.Same(paper, MainPage.viewModel.SelectedPaper);
            Assert.Same(paper, Assert.Single(page.PaperLBX.Items));
        }

        static string Label(ButtonBase button)
        {
            string text = button.Content as string ?? ToolTipService.GetToolTip(button) as string;
            return (string.IsNullOrEmpty(button.Name) ? "" : button.Name + " ") + "\"" + text + "\"";
        }

        /// <summary>The named parts that the view's .xaml should have set (the generated x:Name fields) and did not, or null.</summary>
        static string UnsetNamedParts(ChildWindow window)
        {
            var unset = new List<string>();
            for (var type = window.GetType(); type != typeof(ChildWindow) && type.Assembly != typeof(ChildWindow).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsAssembly && typeof(DependencyObject).IsAssignableFrom(field.FieldType)
                        && (field.GetValue(window) == null || !ReferenceEquals(window.FindName(field.Name), field.GetValue(window))))
                        unset.Add(field.Name);
            return window.Content == null ? "content" : unset.Count == 0 ? null : string.Join(", ", unset);
        }

        internal static void Click(ButtonBase button)
        {
            var toggle = button as ToggleButton;
            if (toggle != null) toggle.IsChecked = toggle.IsChecked != true;
            else ((IInvokeProvider)new ButtonAutomationPeer((Button)button)).Invoke();
        }
    }
}

/*
 * Drives the editor's dialogs through the running program. Each test opens a dialog the way a user
 * would, by a ruler click or a toolbar button found by its text. It then fills the dialog's
 * controls, clicks OK or Cancel, and runs the loop before checking the design or settings the
 * dialog changed. Each test puts back what it changed, such as the added reference line,
 * config.txt, the static Config values, the cache folder or the page size. xUnit makes a new
 * instance for every test, so the constructor readies the program before each one and Dispose
 * closes any ChildWindow the test left open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValriLia.GB2312;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The editor's dialog jobs, each opened where the program opens it, filled, confirmed, and read in what it hands on.
    /// </summary>
    public class DialogJobTests : IClassFixture<RunningProgram>, IDisposable
    {
        public DialogJobTests() { TestProgram.Ready(); }

        public void Dispose()
        {
            // OpenWindows is copied with ToList first, since closing a window may change the
            // collection being walked.
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
        }

        /// <summary>
        /// Raises left-button down and then up at (x, y) directly on the element, which is all a
        /// click on the rulers takes here.
        /// </summary>
        static void Release(UIElement element, double x, double y)
        {
            element.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(x, y)));
            element.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(x, y)));
        }

        [Fact]
        public void AClickOnTheRulerAddsAReferenceLineWhereTheDialogSaysAndCancelTakesItBack()
        {
            var page = MainPage.Current;
            var paper = MainPage.viewModel.SelectedPaper;
            int lines = paper.YRefers.Count;

            // A click on the horizontal ruler adds to YRefers and opens RefSetWindow, and the
            // number typed before OK becomes the new line's Position, 120 here.
            Release(page.SizeXRuler, 50, 5);
            var dialog = TestProgram.Opened<RefSetWindow>();
            dialog.gridwidthnum.Text = "120";
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(2);

            Assert.Empty(ChildWindow.OpenWindows.OfType<RefSetWindow>());
            Assert.Equal(lines + 1, paper.YRefers.Count);
            Assert.Equal(120.0, paper.YRefers.Last().Position);

            int crosslines = paper.HRefers.Count;
            Release(page.SizeYRuler, 5, 60);
            // The line from the vertical ruler is in HRefers as soon as the ruler is clicked,
            // before its dialog is answered, so Cancel has to take it out again.
            Assert.Equal(crosslines + 1, paper.HRefers.Count);
            TestProgram.Click(TestProgram.Opened<RefSetWindow>().CancelButton);
            ViewTests.RunUntilIdle(2);
            Assert.Equal(crosslines, paper.HRefers.Count);
            // Cancel removes only its own dialog's line; the line confirmed earlier in YRefers
            // stays.
            Assert.Equal(lines + 1, paper.YRefers.Count);
            // The line this test added is removed so later tests see the page's lines as they
            // were.
            paper.YRefers.Remove(paper.YRefers.Last());
        }

        [Fact]
        public void SettingsConfirmedAreWrittenToConfigTxtForTheNextStart()
        {
            string file = GlobalConfig.InstallPath + "\\config.txt";
            // The file's text is kept (null if it does not exist) so the finally block can write
            // it back or delete it, using GB2312 as the program does.
            string saved = File.Exists(file) ? File.ReadAllText(file, new GB2312Encoding()) : null;
            bool editWithDialog = Config.editWithDialog;
            int timeMargin = Config.StaticTimeMargin;
            try
            {
                TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "设置".Equals(b.Content)));
                var dialog = TestProgram.Opened<SetWindow>();
                // The dialog opens showing the current cache folder.
                Assert.Equal(Config.resourcePath, dialog.savepath.Text);
                dialog.edittextmode.IsChecked = !editWithDialog;
                // A fractional margin is entered: with a margin of 5 this is 8.7, and the
                // assertion below expects 8 back from the file.
                dialog.timemargin.Value = timeMargin + 3.7;
                TestProgram.Click(dialog.OKButton);
                ViewTests.RunUntilIdle(2);

                Assert.Empty(ChildWindow.OpenWindows.OfType<SetWindow>());
                // the next start reads config.txt into the settings as App does
                Config.editWithDialog = editWithDialog;
                Config.StaticTimeMargin = timeMargin;
                // A new Config is filled from the file's JSON; because the statics were just
                // reset, the assertions can only pass if OK wrote the new values to config.txt.
                Helps.GetOjectFromJson<Config>(new Config(), File.ReadAllText(file, new GB2312Encoding()));
                Assert.Equal(!editWithDialog, Config.editWithDialog);
                Assert.Equal(timeMargin + 3, Config.StaticTimeMargin);
            }
            finally
            {
                if (saved == null) File.Delete(file); else File.WriteAllText(file, saved, new GB2312Encoding());
                Config.editWithDialog = editWithDialog;
                Config.StaticTimeMargin = timeMargin;
            }
        }

        [Fact]
        public void CacheMovedToAFolderOnAnotherDriveKeepsItsPicturesAndFonts()
        {
            string file = GlobalConfig.InstallPath + "\\config.txt";
            string saved = File.Exists(file) ? File.ReadAllText(file, new GB2312Encoding()) : null;
            string kept = Config.resourcePath, name = Guid.NewGuid().ToString("N");
            // the cache so far, and a folder chosen on another file system
            Config.resourcePath = Path.Combine(TestProgram.Folder, "cache-" + name);
            string other = Path.Combine("/dev/shm", "ValriLia.Tests-" + name);
            // The 32 hex digits of the Guid give each run folders of its own.
            Directory.CreateDirectory(other);
            // One picture and one font are put in the old cache so the move has something to
            // carry.
            File.WriteAllText(LoadUtils.MakeFilePath("image", "a.png"), "a");
            File.WriteAllText(LoadUtils.MakeFilePath("fonts", "b.ttf"), "b");
            try
            {
                TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "设置".Equals(b.Content)));
                var dialog = TestProgram.Opened<SetWindow>();
                dialog.savepath.Text = other;
                TestProgram.Click(dialog.OKButton);
                ViewTests.RunUntilIdle(2);

                // The same MakeFilePath calls are made again now that Config.resourcePath names
                // the new folder, so both files must be found there.
                Assert.Equal(other, Config.resourcePath);
                Assert.Equal(new[] { true, true }, new[] { File.Exists(LoadUtils.MakeFilePath("image", "a.png")), File.Exists(LoadUtils.MakeFilePath("fonts", "b.ttf")) });
            }
            finally
            {
                if (saved == null) File.Delete(file); else File.WriteAllText(file, saved, new GB2312Encoding());
                Config.resourcePath = kept;
                // The new folder goes with its contents; the files in the old cache folder under
                // TestProgram.Folder are left.
                Directory.Delete(other, true);
            }
        }
    
        [Fact]
        public void CropToAFixedSizeGivesThePageTheSizeEntered()
        {
            var paper = MainPage.viewModel.SelectedPaper;
            double width = paper.Width, height = paper.Height;
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "裁切".Equals(b.Content)));
            // Choosing the fixed mode and OK leads to FixSizeSetWindow, whose OK leads to
            // CutFixModeWindow.
            var mode = TestProgram.Opened<SetCutModeWindow>();
            mode.FixMode.IsChecked = true;
            TestProgram.Click(mode.OKButton);
            ViewTests.RunUntilIdle(2);

            var size = TestProgram.Opened<FixSizeSetWindow>();
            size.pxradio.IsChecked = true;
            size.PaperWidth.Value = 300;
            size.PaperHeight.Value = 150;
            TestProgram.Click(size.OKButton);
            ViewTests.RunUntilIdle(2);

            var frame = TestProgram.Opened<CutFixModeWindow>();
            // The frame dialog works on a ClipRectangle, and the end of the test checks that none
            // is left among the children of MainPage.Current.aa.
            Assert.IsType<ClipRectangle>(frame.DataContext);
            TestProgram.Click(frame.OKButton);
            ViewTests.RunUntilIdle(2);

            // The crop resizes the selected page itself rather than making a new one.
            Assert.Same(paper, MainPage.viewModel.SelectedPaper);
            Assert.Equal(new[] { 300.0, 150.0 }, new[] { paper.Width, paper.Height });
            Assert.DoesNotContain(MainPage.Current.aa.Children, c => c is ClipRectangle);
            // The page's size is put back for the tests that follow.
            paper.Width = width;
            paper.Height = height;
        }

        [Fact]
        public void FixedCropSizeInMillimetresTurnsToPixelsAtTheResolutionChosen()
        {
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "裁切".Equals(b.Content)));
            var mode = TestProgram.Opened<SetCutModeWindow>();
            mode.FixMode.IsChecked = true;
            TestProgram.Click(mode.OKButton);
            ViewTests.RunUntilIdle(2);

            var size = TestProgram.Opened<FixSizeSetWindow>();
            // The sizes are entered in millimetres at 300 DPI and the unit is then switched to
            // pixels, which converts the entered values.
            size.mmradio.IsChecked = true;
            size.DPIControl.SelectedValue = 300.0;
            size.PaperWidth.Value = 100;
            size.PaperHeight.Value = 50;
            size.pxradio.IsChecked = true;
            // 100 mm by 50 mm at 300 DPI are 1181 by 591 pixels.
            Assert.InRange(size.PaperWidth.Value, 1180.5, 1181.5);
            // 100 mm is 3.937 inches, and times 300 that is about 1181.1; 50 mm gives 590.55, so
            // the height range accepts it rounded either way.
            Assert.InRange(size.PaperHeight.Value, 590, 591);
            // Cancel closes the dialog without cropping.
            TestProgram.Click(size.CancelButton);
        }
    }
}

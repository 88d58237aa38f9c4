/*
 * Runs each export, the print and the share from the button or menu a user would click, and reads
 * back what was produced. The constructor records the design's page collection, its pages and the
 * selected page. Dispose closes every window, unmarks and signs out any user a test signed in, and
 * puts the pages and selection back, so tests do not see each other's pages. Answers that would
 * come from dialogs (save and open files, message boxes) are queued before the click that needs
 * them. The program works through the dispatcher and the site answers on pool threads, so every
 * wait goes through WaitFor, which pumps the loop until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Zip;
using ValriLia.LoginUI;
using ValriLia.Web;
using ValriLia.Web.Models;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The exports, the print and the sharing of a design, each started where the program starts it (the save menu's
    /// buttons by their Tag, the layer's right-click menu, the print button), its dialogs filled and confirmed, and
    /// what it hands on read back: the file written through the save dialog, the pages printed, the share the site keeps.
    /// The exports are paid: the test signs a new user in and marks it paid at the local site itself.
    /// </summary>
    public class ExportDialogTests : IClassFixture<RunningProgram>, IDisposable
    {
        /// <summary>
        /// Each test gets its own instance and so its own folder, which Dispose deletes.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ValriLia.Tests.Export", Guid.NewGuid().ToString("N"));
        readonly Paper selected;
        readonly ObservableCollection<Paper> design;
        readonly List<Paper> pages;
        Paper page;
        /// <summary>
        /// Set by SignIn and by the share test's second login; a non-null value tells Dispose whom
        /// to unmark as paid and sign out.
        /// </summary>
        string user;

        public ExportDialogTests()
        {
            TestProgram.Ready();
            selected = MainPage.viewModel.SelectedPaper;
            design = MainPage.viewModel.Papers;
            pages = design.ToList();
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // A test that fails midway may leave dialogs open; closing them stops them from being
            // found by the next test's Opened.
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            if (user != null)
            {
                TestProgram.Server.SetPaid(user, false);
                var logout = WebContext.Current.Authentication.Logout(false);
                WaitFor(() => logout.IsComplete);
            }
            // The design as it was: an export brings its pages back from the snapshot taken before it.
            MainPage.viewModel.Papers = design;
            // Pages added by the test are removed, and missing original pages are reinserted at
            // their old index, so the original order is kept.
            foreach (var paper in design.ToList()) if (!pages.Contains(paper)) design.Remove(paper);
            for (int i = 0; i < pages.Count; i++) if (!design.Contains(pages[i])) design.Insert(i, pages[i]);
            // Cleared first so that setting the original page is a change even when that page is
            // still selected.
            MainPage.viewModel.SelectedPaper = null;
            MainPage.viewModel.SelectedPaper = selected;
            // A file in the folder may still be held open, so a failed delete is ignored rather
            // than failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>A button of the save menu, by its Tag.</summary>
        static Button SaveButton(string tag) { return TestProgram.Descendants(MainPage.Current).OfType<Button>().First(b => (b.Tag as string) == tag); }

        /// <summary>Runs the loop (queued work, timers; the site's answers come on pool threads) until done holds, at most a minute.</summary>
        static void WaitFor(Func<bool> done)
        {
            // Exceptions from queued work go to the program's unhandled-exception handler and are
            // rethrown only when it does not handle them, as in the running program.
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                try { Dispatcher.Main.RunUntilIdle(); Dispatcher.Main.TickTimers(); }
                catch (Exception e) { if (!Application.Current.RaiseUnhandledException(e)) throw; }
                Thread.Sleep(20);
            }
            // One last pump runs work queued by the final step; done is then asserted, so a wait
            // that ran out the minute fails the test.
            Dispatcher.Main.RunUntilIdle();
            Assert.True(done());
        }

        static T Opened<T>() where T : FrameworkElement
        {
            // The newest window of that type is returned, because an earlier one may still be
            // open.
            WaitFor(() => ChildWindow.OpenWindows.OfType<T>().Any());
            return ChildWindow.OpenWindows.OfType<T>().Last();
        }

        /// <summary>A new account, registered and signed in through the program's own services.</summary>
        string SignIn()
        {
            string name = Register();
            // Register gives every account the same password, so it can be used here.
            var login = WebContext.Current.Authentication.Login(new LoginParameters(name, "secret123"));
            WaitFor(() => login.IsComplete);
            Assert.True(login.LoginSuccess);
            user = name;
            return name;
        }

        static string Register()
        {
            // An 8-hex-digit suffix keeps names unique across tests and runs against the same
            // site.
            string name = "exp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var created = new UserRegistrationContext().CreateUser(new RegistrationData { UserName = name, Email = name + "@example.com", FriendlyName = name, Question = "q", Answer = "a" }, "secret123");
            WaitFor(() => created.IsComplete);
            Assert.Null(created.Error);
            return name;
        }

        /// <summary>The page, added to the design and selected; a signed-in user whom the site marks paid (the test's own call).</summary>
        Paper PaidExportOf(Paper paper)
        {
            // Selecting before signing in puts the export on this page; the paid mark is set
            // directly at the site because exports refuse unpaid users.
            Select(paper);
            TestProgram.Server.SetPaid(SignIn(), true);
            return paper;
        }

        void Select(Paper paper)
        {
            page = paper;
            MainPage.viewModel.Papers.Add(page);
            MainPage.viewModel.SelectedPaper = page;
        }

        /// <summary>The file the next save dialog answers with.</summary>
        string Queue(string name)
        {
            // A full path in this test's folder is queued, so the save dialog answers with it
            // without showing anything.
            string file = Path.Combine(folder, name);
            SaveFileDialog.NextFiles.Enqueue(file);
            return file;
        }

        /// <summary>
        /// The file must also be non-empty, because it can exist before the export has written
        /// anything to it.
        /// </summary>
        static bool Written(string file) { return File.Exists(file) && new FileInfo(file).Length > 0; }

        static System.Drawing.Size SizeOf(string file)
        {
            using (var image = System.Drawing.Image.FromFile(file)) return image.Size;
        }

        static System.Drawing.Size SizeOf(ZipFile zip, string entry)
        {
            using (var image = System.Drawing.Image.FromStream(zip.GetInputStream(zip.GetEntry(entry)))) return image.Size;
        }

        /// <summary>The selected layer's right-click menu (Adornermenu, shown in a popup), and a click on its button with this label.</summary>
        void LayerMenu(string label)
        {
            // The menu acts on the selected layer, so the page's first layer is selected before
            // the right-click.
            MainPage.viewModel.SelectedContainer = page.Containers[0];
            MainPage.adorner.RaiseEvent(UIElement.MouseRightButtonUpEvent, new MouseButtonEventArgs(new Point(20, 20)));
            // Several popups can be open; the last one that holds an Adornermenu is the menu just
            // shown.
            var menu = VisualTreeHelper.GetOpenPopups().Select(p => TestProgram.Descendants(p).OfType<Adornermenu>().FirstOrDefault()).Last(m => m != null);
            TestProgram.Click(TestProgram.Find<Button>(menu, b => label.Equals(b.Content)));
        }

        [Fact]
        public void JpgChosenInTheSaveDialogIsWrittenAtThePageSizeThroughTheSaveFileDialog()
        {
            // A 120 by 80 page is expected to come out as a 120 by 80 JPEG.
            PaidExportOf(new Paper { Width = 120, Height = 80 });
            string file = Queue("导出.jpg");

            TestProgram.Click(SaveButton("jpgpng"));
            var dialog = Opened<SaveDialog>();
            dialog.jpg.IsChecked = true;
            TestProgram.Click(dialog.outputbutton);
            WaitFor(() => Written(file));

            using (var image = System.Drawing.Image.FromFile(file))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new System.Drawing.Size(120, 80), image.Size);
            }
        }

        [Fact]
        public void ExportAsksASignedOutUserToSignInAndAnUnpaidUserToPayAndWritesNothing()
        {
            Select(new Paper { Width = 120, Height = 80 });
            string file = Queue("未付.png");

            // With nobody signed in, the export opens the login window and goes no further.
            TestProgram.Click(SaveButton("png"));
            Opened<WXLoginWindow>();
            SignIn();
            TestProgram.Click(SaveButton("png"));
            Opened<PayWindow>();

            // The queued name is still unused, which shows that no save dialog was asked and
            // nothing was written.
            Assert.Equal(new[] { file }, SaveFileDialog.NextFiles);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void WeChatLongImageOfATallPageIsCappedAt5000PixelsHighInItsProportions()
        {
            PaidExportOf(new Paper { Width = 100, Height = 1000 });
            string file = Queue("长图.jpg");

            TestProgram.Click(SaveButton("weixin"));
            WaitFor(() => Written(file));

            // 1080 wide would make it 10800 high: it is scaled to 5000 high instead.
            Assert.Equal(new System.Drawing.Size(500, 5000), SizeOf(file));
        }

        [Fact]
        public void SlicedWebPageZipHasASliceForEachCellOfTheReferenceLinesAndATableOfThem()
        {
            var paper = PaidExportOf(new Paper { Width = 120, Height = 80 });
            // A line at 50 across and one at 30 down cut the 120 by 80 page into columns 50 and 70
            // wide and rows 30 and 50 high, which makes four cells.
            paper.YRefers.Add(new ReferLine(50));
            paper.HRefers.Add(new ReferLine(30));
            string file = Queue("网页.zip");

            TestProgram.Click(SaveButton("clip"));
            TestProgram.Click(Opened<SaveClipDialog>().OKButton);
            WaitFor(() => Written(file));

            using (var zip = new ZipFile(file))
            {
                // Slices are named after the saved file, then row, then column: _1_1 is the 50 by
                // 30 top left cell and _2_2 the 70 by 50 bottom right one. The page and a spacer
                // image follow the slices in the archive.
                Assert.Equal(new[] { "Images/网页_1_1.jpg", "Images/网页_1_2.jpg", "Images/网页_2_1.jpg", "Images/网页_2_2.jpg", "网页.htm", "Images/space.gif" },
                    zip.Cast<ZipEntry>().Select(e => e.Name));
                Assert.Equal(new System.Drawing.Size(50, 30), SizeOf(zip, "Images/网页_1_1.jpg"));
                Assert.Equal(new System.Drawing.Size(70, 50), SizeOf(zip, "Images/网页_2_2.jpg"));
                string html = new StreamReader(zip.GetInputStream(zip.GetEntry("网页.htm")), Encoding.UTF8).ReadToEnd();
                // One row of the table per horizontal band: splitting on "<tr>" gives one piece
                // more than the number of rows.
                Assert.Equal(2, html.Split(new[] { "<tr>" }, StringSplitOptions.None).Length - 1);
                Assert.Contains("<td width=\"70\"><img src=\"Images/网页_2_2.jpg\" /></td>", html);
            }
        }

        [Fact]
        public void PdfOfTheChosenPageRangeHoldsThatPageAtItsSize()
        {
            PaidExportOf(new Paper { Width = 120, Height = 80 });
            string file = Queue("文档.pdf");

            TestProgram.Click(SaveButton("pdf"));
            var dialog = Opened<SavePDFDialog>();
            dialog.savecustomerpage.IsChecked = true;
            // The range is just the last page number, which is the page this test added.
            dialog.pgs.Text = MainPage.viewModel.Papers.Count.ToString();
            TestProgram.Click(dialog.OKButton);
            WaitFor(() => Written(file));

            using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(file, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, pdf.PageCount);
                // Pixels are turned into points by 72 / DPI; at 96 DPI, for example, the page
                // would be 90 by 60 points.
                Assert.Equal(new[] { Math.Round(120 * 72 / GlobalConfig.DPI, 2), Math.Round(80 * 72 / GlobalConfig.DPI, 2) }, new[] { Math.Round(pdf.Pages[0].Width.Point, 2), Math.Round(pdf.Pages[0].Height.Point, 2) });
            }
        }

        [Fact]
        public void Mp4OfTheDesignIsMadeByFfmpegAndWrittenThroughTheSaveFileDialog()
        {
            var paper = PaidExportOf(new Paper { Width = 120, Height = 80 });
            // The film is made of every page of the design: here of this one alone.
            foreach (var other in pages) MainPage.viewModel.Papers.Remove(other);
            string silent = Path.Combine(folder, "无声.mp4"), tone = Path.Combine(folder, "音乐.mp3"), none = paper.BGSound.ImageBrushUrl;
            // ffmpeg makes a one-second 32 by 24 red clip with no sound and a two-second 440 Hz
            // tone; WaitForExit makes sure both files are complete before they are used.
            Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y -f lavfi -i color=c=red:s=32x24:d=1 -pix_fmt yuv420p \"{silent}\"") { UseShellExecute = false }).WaitForExit();
            Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y -f lavfi -i sine=frequency=440:duration=2 \"{tone}\"") { UseShellExecute = false }).WaitForExit();
            // The page holds a folder made with 组合 (Ctrl+A, then the toolbar's button) of a text and a one-second clip with
            // no sound: the folder is filmed as a page of its own, and the film lasts a second.
            var clip = Helps.initMedia(new FileInfo(silent));
            MoldViewModel.AddToLayouterMedias(clip);
            MainPage.viewModel.AddContainer(new MediaContainer(clip), new Point(), 0, false);
            MainPage.viewModel.AddContainer(new TextContainer("片头", false), new Point(), 0, false);
            // Ctrl goes down, then A, then Ctrl comes up: select all.
            MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(Key.Ctrl, 17));
            MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(Key.A, 65));
            MainPage.Current.RaiseEvent(UIElement.KeyUpEvent, new KeyEventArgs(Key.Ctrl, 17));
            // OK answers the message box that the grouping button may show, so the grouping goes
            // ahead.
            MessageBox.NextResult = MessageBoxResult.OK;
            TestProgram.Click(MainPage.Current.movetogether);
            Assert.Equal(2, Assert.IsType<FolderContainer>(Assert.Single(paper.Containers)).Child.Containers.Count);
            MainPage.viewModel.SelectedContainer = null;
            Dispatcher.Main.RunUntilIdle();
            // The page's music, chosen with 背景音乐 in the page panel through 本地文件: that clip is refused, a tone is taken.
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current.PropertyPanel, b => "背景音乐".Equals(b.Content)));
            // The silent clip is offered first as music; the unchanged URL below shows it is
            // refused.
            OpenFileDialog.NextFiles.Enqueue(new[] { silent });
            TestProgram.Click(TestProgram.Find<Button>(Opened<LoadMediaWindow>(), b => "本地文件".Equals(b.Content)));
            Assert.Equal(none, paper.BGSound.ImageBrushUrl);
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current.PropertyPanel, b => "背景音乐".Equals(b.Content)));
            OpenFileDialog.NextFiles.Enqueue(new[] { tone });
            TestProgram.Click(TestProgram.Find<Button>(Opened<LoadMediaWindow>(), b => "本地文件".Equals(b.Content)));
            // The program makes its own copies of the clip and the sound in the MediaResource
            // cache; the export needs them, so the test waits for both.
            WaitFor(() => File.Exists(LoadUtils.MakeFilePath("MediaResource", Path.GetFileNameWithoutExtension(clip.ID) + ".mp4"))
                && File.Exists(LoadUtils.MakeFilePath("MediaResource", Path.GetFileNameWithoutExtension(paper.BGSound.ImageBrushUrl) + ".mp3")));
            string file = Queue("视频.mp4");
            MessageBox.NextResult = MessageBoxResult.Cancel;                                        // no waiting for a film that never comes

            TestProgram.Click(SaveButton("mp4"));
            var dialog = Opened<SaveMediaDialog>();
            // The page is 120 by 80, so a width of 60 keeps 3:2.
            dialog.PXWidth.Value = 60;                                                              // the height follows: 40
            TestProgram.Click(dialog.OKButton);
            WaitFor(() => Written(file));

            // Bytes 4 to 7 of an MP4 file hold the type of the first box, which is ftyp.
            Assert.Equal("ftyp", Encoding.ASCII.GetString(File.ReadAllBytes(file), 4, 4));
            var ffprobe = Process.Start(new ProcessStartInfo("ffprobe",
                $"-v error -select_streams v:0 -show_entries stream=width,height -of csv=p=0 \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string size = ffprobe.StandardOutput.ReadToEnd().Trim();
            ffprobe.WaitForExit();
            Assert.Equal("60,40", size);
            var duration = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.InRange(double.Parse(duration.StandardOutput.ReadToEnd().Trim(), CultureInfo.InvariantCulture), 0.9, 1.3);
            // The folder's page, added for the film, is gone again.
            WaitFor(() => MainPage.viewModel.Papers.Count == 1);
            // Its sound is the tone, not the silence laid under every film (-91 dB).
            var volume = Process.Start(new ProcessStartInfo("ffmpeg", $"-i \"{file}\" -map 0:a:0 -af volumedetect -f null -") { UseShellExecute = false, RedirectStandardError = true });
            string detected = volume.StandardError.ReadToEnd();
            volume.WaitForExit();
            // max_volume of the tone is near 0 dB, while the silence would be around -91 dB, so
            // the range -40 to 0 tells the two apart.
            Assert.InRange(double.Parse(Regex.Match(detected, @"max_volume: (-?[\d.]+) dB").Groups[1].Value, CultureInfo.InvariantCulture), -40, 0);
        }

        [Fact]
        public void Mp4OfAVideoLayerTrimmedToItsFirstSecondLastsThatSecond()
        {
            PaidExportOf(new Paper { Width = 120, Height = 80 });
            foreach (var other in pages) MainPage.viewModel.Papers.Remove(other);
            string film = Path.Combine(folder, "两秒.mp4");
            // A two-second clip, so that a one-second film can only come from the cut.
            Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y -f lavfi -i color=c=red:s=32x24:d=2 -pix_fmt yuv420p \"{film}\"") { UseShellExecute = false }).WaitForExit();
            var clip = Helps.initMedia(new FileInfo(film));
            MoldViewModel.AddToLayouterMedias(clip);
            var layer = new MediaContainer(clip);
            MainPage.viewModel.AddContainer(layer, new Point(), 0, false);
            // The cached copy has to exist before the cut, because the cut copy is made from it.
            WaitFor(() => File.Exists(LoadUtils.MakeFilePath("MediaResource", Path.GetFileNameWithoutExtension(clip.ID) + ".mp4")));
            // The clip is cut to its first second: its cut copy is made before the film.
            layer.ForeFill.ClipEndTime = 1;
            // Nothing is selected, so the export is not limited to one layer.
            MainPage.viewModel.SelectedContainer = null;
            string file = Queue("剪裁.mp4");
            MessageBox.NextResult = MessageBoxResult.Cancel;                                        // no waiting for a film that never comes

            TestProgram.Click(SaveButton("mp4"));
            TestProgram.Click(Opened<SaveMediaDialog>().OKButton);
            WaitFor(() => Written(file));

            var duration = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The film is about one second long, not the clip's two, with room for encoder
            // rounding.
            Assert.InRange(double.Parse(duration.StandardOutput.ReadToEnd().Trim(), CultureInfo.InvariantCulture), 0.9, 1.3);
        }

        [Fact]
        public void LayerExportedFromItsMenuIsWrittenAsAPngOfTheLayersSize()
        {
            PaidExportOf(new Paper("图层"));
            string file = Queue("图层.png");

            LayerMenu("导出图层");
            TestProgram.Click(Opened<SaveResourceDialog>().outputbutton);
            WaitFor(() => Written(file));

            using (var image = System.Drawing.Image.FromFile(file))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png.Guid, image.RawFormat.Guid);
                // 205 by 51 is the size of the text layer that new Paper with a name holds, as the
                // favourites test also expects.
                Assert.Equal(new System.Drawing.Size(205, 51), image.Size);
            }
        }

        [Fact]
        public void LayerSavedToFavouritesUnderTheNameGivenReadsBackAsAPieceWithTheLayer()
        {
            // Saving to favourites needs no payment, so no one signs in.
            Select(new Paper("收藏的图层"));
            string name = "名片" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string file = Path.Combine(Config.resourcePath, "myfav", name + ".tbi");

            LayerMenu("加入收藏");
            var dialog = Opened<SetNameDialog>();
            dialog.filename.Text = name;
            TestProgram.Click(dialog.outputbutton);
            WaitFor(() => Written(file));

            Paper piece;
            // The .tbi file is a zip that ZipOp.UnZip reads into the given Paper. The file is
            // deleted before the assertions so that a failed assertion leaves nothing behind.
            using (var stream = File.OpenRead(file)) piece = (Paper)ZipOp.UnZip(stream, new Paper());
            File.Delete(file);
            Assert.Equal(new[] { 205.0, 51.0 }, new[] { piece.Width, piece.Height });
            Assert.Equal("收藏的图层", Assert.IsType<TextContainer>(Assert.Single(piece.Containers)).text);
        }

        [Fact]
        public void PrintOnTheLandscapePageSetUpPrintsEveryPageOfThePreview()
        {
            MessageBox.NextResult = MessageBoxResult.Cancel;                                        // one page on each sheet
            TestProgram.Click(TestProgram.Descendants(MainPage.Current).OfType<Button>().First(b => "打印".Equals(b.Content)));
            var preview = Opened<PrintPreview>();
            Report report = preview.Report;
            // Every page of the design is a page of the report, one per sheet.
            Assert.Equal(MainPage.viewModel.Papers.Count, report.TotalPageCount);

            TestProgram.Click(TestProgram.Find<Button>(preview.ToolPanel, b => "页面设置".Equals(b.Content)));
            var setup = Opened<PageSetUp>();
            setup.IsVertical = false;
            TestProgram.Click(TestProgram.Find<Button>(setup, b => "确定".Equals(b.Content)));
            // After landscape is chosen, the default page is wider than it is tall.
            Assert.Equal(new Size(1122, 793), report.DefaultPageSize);
            TestProgram.Click(TestProgram.Find<Button>(preview.ToolPanel, b => "打印".Equals(b.Content)));

            // Printing went through every page, and every printed page holds content.
            Assert.Equal(report.TotalPageCount, report.PrintDocument.PrintedPageCount);
            Assert.DoesNotContain(null, report.PrintDocument.PrintedPages);
        }

        [Fact]
        public void ShareSetForAFriendFromTheLayerMenuIsKeptByTheSiteWithTheChoicesMadeThenEditedAndDeletedFromItsRow()
        {
            Select(new Paper("分享"));
            SignIn();
            // The friend only needs to exist at the site; only the sharing user is signed in.
            string friend = Register();

            LayerMenu("分享");
            var shares = Opened<MyShareDialog>();
            TestProgram.Click(TestProgram.Find<Button>(shares, b => "添加好友".Equals(b.Content)));
            var name = Opened<AddFriendNameWindow>();
            // The trailing space is typed on purpose: the set window shows the name without it.
            name.ctext.Text = friend + " ";
            TestProgram.Click(name.OKButton);
            var set = Opened<ShareSetWindow>();
            Assert.Equal(friend, set.usernametbx.Text);
            set.mold.IsChecked = false;
            TestProgram.Click(set.OKButton);

            // The share is saved once the context is no longer submitting and holds no unsaved
            // changes.
            WaitFor(() => !shares.context.IsSubmitting && !shares.context.HasChanges);

            // What the site now keeps for the user.
            Func<IEnumerable<UsersResourceShare>> kept = () =>
            {
                // A fresh context loads the site's current data instead of the dialog's own copy,
                // so it checks what was really saved.
                var context = new ValriLia.Web.Services.ResourceDomainContext();
                var load = context.Load(context.GetUsersResourceSharesQuery());
                WaitFor(() => load.IsComplete);
                Assert.Null(load.Error);
                return load.Entities;
            };
            var share = Assert.Single(kept());
            Assert.Equal(new[] { user, friend }, new[] { share.UserName, share.ToUserName });
            Assert.Equal(new[] { false, true }, new[] { share.IsShareMold, share.IsShareResource });

            // The share's row in the list: 编辑 opens it again, 删除 takes it off the site.
            Func<string, Button> row = label => TestProgram.Descendants(shares).OfType<Button>().SingleOrDefault(b => label.Equals(b.Content) && b.Tag is UsersResourceShare);
            // The list loads from the site, so the row appears only after the answer arrives.
            WaitFor(() => row("编辑") != null);
            TestProgram.Click(row("编辑"));
            set = Opened<ShareSetWindow>();
            set.resource.IsChecked = false;
            TestProgram.Click(set.OKButton);
            WaitFor(() => !shares.context.IsSubmitting && !shares.context.HasChanges);
            Assert.False(Assert.Single(kept()).IsShareResource);
            TestProgram.Click(row("删除"));
            WaitFor(() => !shares.context.IsSubmitting && !shares.context.HasChanges);
            Assert.Empty(kept());
        }

        [Fact]
        public void ShareFromAFriendIsRefusedFromItsRowInTheSharesToMe()
        {
            // The first account signs in and then sends the share, so the site records it as
            // coming from that user.
            string friend = SignIn(), me = Register();
            var context = new ValriLia.Web.Services.ResourceDomainContext();
            context.UsersResourceShares.Add(new UsersResourceShare { UserName = friend, ToUserName = me, IsShareMold = true, IsShareResource = true });
            var submit = context.SubmitChanges();
            WaitFor(() => submit.IsComplete);
            Assert.Null(submit.Error);
            var login = WebContext.Current.Authentication.Login(new LoginParameters(me, "secret123"));
            WaitFor(() => login.IsComplete);
            // The second account is now the one signed in, so Dispose signs it out.
            user = me;

            TestProgram.Click(TestProgram.Descendants(MainPage.Current).OfType<Button>().First(b => "我的作品".Equals(b.Content)));
            TestProgram.Click(TestProgram.Find<Button>(Opened<ProductDialog>(), b => "谁分享给我".Equals(b.Content)));
            var toMe = Opened<ShareToMeDialog>();
            // This list has a single row, and its only button with a share in Tag is the refuse
            // button.
            Func<Button> row = () => TestProgram.Descendants(toMe).OfType<Button>().SingleOrDefault(b => b.Tag is UsersResourceShare);
            WaitFor(() => row() != null);
            TestProgram.Click(row());
            WaitFor(() => !toMe.context.IsSubmitting && !toMe.context.HasChanges);

            var check = new ValriLia.Web.Services.ResourceDomainContext();
            // A fresh context asks the site for the shares to the signed-in user, and the share
            // must come back marked refused.
            var load = check.Load(check.GetUsersResourceSharesToMeQuery());
            WaitFor(() => load.IsComplete);
            Assert.True(Assert.Single(load.Entities).IsRefused);
        }
    }
}

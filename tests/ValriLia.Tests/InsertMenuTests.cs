/*
 * Adds each kind of layer through the MainPage toolbar item or dialog that inserts it, then checks
 * the layer added at the end of the page and selected. Many dialogs first get a wrong entry and
 * must stay open, some with a message checked on Console.Error, which is captured for the length
 * of each test. Some tests reach further out: the live code test registers and logs in a user on
 * the site and creates a scan there, and the picture, video and favourite tests write files that
 * the program's open-file queue or store then reads. The constructor and Dispose keep a fresh
 * selected page per test, closing leftover windows and favourite popups.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ValriLia.Web;
using ValriLia.Web.Services;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The layers that MainPage's menus 形状, 二维码, 客户信息 and 图片 add, each through the dialog that the
    /// menu item opens, and the first mistake that dialog refuses.
    /// </summary>
    public class InsertMenuTests : IClassFixture<RunningProgram>, IDisposable
    {
        /// <summary>
        /// The program's single view model, read from MainPage.
        /// </summary>
        readonly MoldViewModel model;
        readonly Paper page = new Paper(1080, 1920);
        /// <summary>
        /// The console's error writer as it was before the test, put back in Dispose.
        /// </summary>
        readonly TextWriter errors = Console.Error;
        /// <summary>
        /// Collects what the program writes to Console.Error, where refused entries report their
        /// messages.
        /// </summary>
        readonly StringWriter shown = new StringWriter();

        public InsertMenuTests()
        {
            TestProgram.Ready();
            model = MainPage.viewModel;
            model.Papers.Add(page);
            model.SelectedPaper = page;
            // Redirects the error stream only after the page is set up. Dispose restores it first.
            Console.SetError(shown);
        }

        public void Dispose()
        {
            Console.SetError(errors);
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            // Closes the favourites popups, which are those whose child is a Grid with an
            // AddFromFavmenu first. The list is copied before any popup is closed.
            foreach (var popup in VisualTreeHelper.GetOpenPopups().Where(p => p.Child is Grid && ((Grid)p.Child).Children.FirstOrDefault() is AddFromFavmenu).ToList()) popup.IsOpen = false;
            ViewTests.RunUntilIdle(1, 0.1);
            model.SelectedContainer = null;
            model.Papers.Remove(page);
        }

        /// <summary>The menu item of MainPage's toolbar with that text, clicked.</summary>
        static void Menu(string item)
        {
            // The toolbar button whose content equals the text is clicked. A half-second idle run
            // then lets its window or layer appear.
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => item.Equals(b.Content)));
            ViewTests.RunUntilIdle(0.5, 0.1);
        }

        T Added<T>() where T : ContainerBase
        {
            // The page's last layer must be of type T and also the selected one, since inserts
            // append to the page and select what they add.
            var layer = Assert.IsType<T>(page.Containers.Last());
            Assert.Same(layer, model.SelectedContainer);
            return layer;
        }

        static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Besides pumping the loop, the thread sleeps 20 ms each round, leaving time for
            // network replies. After 30 seconds the final assertion fails the test.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                ViewTests.RunUntilIdle(0.05, 0);
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        [Fact]
        public void TableOfTwoRowsAndThreeColumnsInMillimetres()
        {
            Menu("表格");
            var dialog = TestProgram.Opened<InsertTableDialog>();
            // a table of no rows is refused: the field keeps one
            dialog.rows.Value = 0;
            // Setting 0 rows does not stick: the field falls back to 1.
            Assert.Equal(1, dialog.rows.Value);
            dialog.rows.Value = 2;
            dialog.columns.Value = 3;
            dialog.TableWidth.Value = 60;
            dialog.TableHeight.Value = 20;
            // Choosing mm as the unit makes 60 by 20 a size in millimetres, converted to pixels
            // when the table is built.
            dialog.dw.SelectedValue = "mm";
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            var table = Added<TableContainer>();
            Assert.Equal(new[] { 2, 3 }, new[] { table.Rows.Count, table.Columns.Count });
            // Two rows by three columns give 2 × 3 = 6 cell layers.
            Assert.Equal(6, table.Containers.Count);
            // millimetres at the design's DPI, in whole pixels
            Assert.InRange(table.Width, GlobalConfig.MMTOPX(60) - 1, GlobalConfig.MMTOPX(60) + 1);
            Assert.InRange(table.Height, GlobalConfig.MMTOPX(20) - 1, GlobalConfig.MMTOPX(20) + 1);
        }

        [Fact]
        public void TextQrCodeDecodesToTheTextEnteredAndAnEmptyOneIsRefused()
        {
            Menu("文字二维码");
            var dialog = TestProgram.Opened<MakeTextQRCodeDailog>();
            // Text of spaces only counts as empty and is refused with a message.
            dialog.QRCodeText.Text = "  ";
            TestProgram.Click(dialog.okButton);
            Assert.True(dialog.IsOpen);
            Assert.Contains("二维码信息不能为空", shown.ToString());
            // The trailing space is trimmed, so the code decodes to the text without it.
            dialog.QRCodeText.Text = "https://shop.example/店铺 ";
            TestProgram.Click(dialog.okButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            var code = Added<QRCodeTextContainer>().QrCodeImageBig;
            // Same gray mapping as for barcodes: 255 minus the alpha byte turns opaque modules
            // black and transparent ones white, for the QR reader.
            var luminance = code.Pixels.Select(p => (byte)(255 - ((uint)p >> 24))).ToArray();
            var source = new ZXing.RGBLuminanceSource(luminance, code.PixelWidth, code.PixelHeight, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
            Assert.Equal("https://shop.example/店铺", new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source))).Text);
        }

        [Fact]
        public void BarcodeTakesTheNumberEnteredAndAnEmptyOneIsRefused()
        {
            Menu("条形码");
            var dialog = TestProgram.Opened<MakeNumQRCodeDailog>();
            // Clicking OK with nothing entered is refused, and the message goes to the captured
            // error stream.
            TestProgram.Click(dialog.okButton);
            Assert.True(dialog.IsOpen);
            Assert.Contains("条形码信息不能为空", shown.ToString());
            dialog.QRCodeText.Text = "6901234567892";
            TestProgram.Click(dialog.okButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            Assert.Equal("6901234567892", Added<QRCodeNumContainer>().Text);
        }

        /// <summary>
        /// The site's origin is a name on the default port, as the dialog asks the origin's host for the list.
        /// </summary>
        [Fact]
        public void LiveQrCodeChosenFromTheSitesListIsInsertedWithItsIdAndName()
        {
            // The program's origin is kept and set back in finally, since every test shares it.
            var origin = Application.Current.Host.Source;
            Application.Current.Host.Source = new Uri("http://www.designsite.example/ClientBin/ValriLia.xap");
            string name = "qr" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // A new user with a random name is registered, then logged in. The test waits for
                // both to complete, and the login must succeed.
                var created = new UserRegistrationContext().CreateUser(new RegistrationData { UserName = name, Email = name + "@example.com", FriendlyName = name, Question = "q", Answer = "a" }, "secret123", null, null);
                WaitFor(() => created.IsComplete);
                var login = WebContext.Current.Authentication.Login(new LoginParameters(name, "secret123"));
                WaitFor(() => login.IsComplete && login.LoginSuccess);
                var client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // A form post to the site's /Scan/CreateScan, relative to the changed origin,
                // creates one scan named 门店活码 for this user.
                client.UploadString(new Uri(Application.Current.Host.Source, "/Scan/CreateScan"), "name=" + Uri.EscapeDataString("门店活码"));

                Menu("活码");
                var dialog = TestProgram.Opened<MyQRCodeDialog>();
                // The list arrives asynchronously, so the test waits until the grid has its source
                // and exactly the one scan.
                WaitFor(() => dialog.qrCodeCustom.ItemsSource != null && dialog.qrCodeCustom.Rows.Count == 1);
                var scan = (scanClass)dialog.qrCodeCustom.Rows[0];
                // The third column's cell template is loaded and bound to the scan, so its 插入
                // button can be clicked without finding the grid's own generated rows.
                var row = (FrameworkElement)((DataGridTemplateColumn)dialog.qrCodeCustom.Columns[2]).CellTemplate.LoadContent();
                row.DataContext = scan;
                TestProgram.Click(TestProgram.Find<Button>(row, b => "插入".Equals(b.Content)));
                ViewTests.RunUntilIdle(0.5, 0.1);

                Assert.False(dialog.IsOpen);
                var layer = Added<QRCodeIDContainer>();
                // The inserted layer carries the scan's id and guid and takes the scan's name as
                // its title.
                Assert.Equal(new object[] { scan.id, scan.guid, "门店活码" }, new object[] { layer.QrCodeID, layer.QrCodeGUID, layer.Title });
            }
            finally
            {
                // Logs out only if the login went through, and waits for it before the origin is
                // restored.
                if (WebContext.Current.User.IsAuthenticated)
                {
                    var logout = WebContext.Current.Authentication.Logout(false);
                    WaitFor(() => logout.IsComplete);
                }
                Application.Current.Host.Source = origin;
            }
        }

        [Fact]
        public void StarOfSixPointsBecomesAFilledPathLayer()
        {
            Menu("星形");
            var dialog = TestProgram.Opened<StarSetWindow>();
            // 6 points give 6 outer and 6 inner corners. Each is reached by a curve, so the path
            // data has 12 C commands.
            dialog.bian.Value = 6;
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            var star = Added<PathContainer>();
            string data = model.GetPath(star.FileName, true).Data;
            // twelve corners, each reached by a curve, the outer ones 100 from the middle
            Assert.Equal(12, data.Count(c => c == 'C'));
            // The outer corners lie 100 from the middle, so the height is 2 × 100 = 200, compared
            // to zero decimal places.
            Assert.Equal(200, star.Height, 0);
            Assert.Equal(TypeBrush.SolidBrush, star.ForeFill.TypeBrush);
        }

        [Fact]
        public void VectorTypedInTheVectorEditorBecomesAVectorLayer()
        {
            Menu("矢量");
            var dialog = TestProgram.Opened<VectorEditor>();
            dialog.edi.Text = "M0,0 L40,0 L20,30 z";
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            var vector = Added<VectorContainer>();
            // The vector resource keeps the path text exactly as it was typed.
            Assert.Equal("M0,0 L40,0 L20,30 z", model.GetVector(vector.FileName, true).Data);
        }

        [Fact]
        public void LineIsAddedInTheMiddleOfThePage()
        {
            Menu("直线");

            var line = Added<LineContainer>();
            // Centred to within one unit. For example, a 200-wide line on the 1080-wide page has
            // CanvasLeft 440.
            Assert.InRange(line.CanvasLeft, (page.Width - line.Width) / 2 - 1, (page.Width - line.Width) / 2 + 1);
            Assert.Equal(TypeBrush.SolidBrush, line.Stroke.TypeBrush);
        }

        [Fact]
        public void SpecialCharacterChosenInItsDialogBecomesACharacterLayer()
        {
            Menu("特殊字符");
            var dialog = TestProgram.Opened<CharDialog>();
            // The third entry of the dialog's current character list is chosen, and the layer must
            // carry that character.
            var chosen = ((CharResourceClasses)dialog.DataContext).SelectedCharResources[2];
            dialog.DataMenu.SelectedItem = chosen;
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            Assert.Equal(chosen.CharString, Added<SpecialCharContainer>().Text);
        }

        [Fact]
        public void FavouritePieceChosenFromTheMenuIsInsertedAsAGroup()
        {
            var piece = new Paper(120, 40);
            piece.Containers.Add(new TextContainer("收藏的文字", false) { Width = 120, Height = 40 });
            string name = "fav" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The piece is saved into the myfav store under a random .tbi name, so the menu lists
            // it among any earlier favourites.
            LoadUtils.SaveFileToStore(name + ".tbi", "myfav", ZipOp.ObjectToBytes(piece, true), false);

            Menu("收藏");
            // The favourites menu is the newest open popup whose Grid has an AddFromFavmenu first.
            var menu = VisualTreeHelper.GetOpenPopups().Select(p => p.Child).OfType<Grid>().Select(g => g.Children.FirstOrDefault()).OfType<AddFromFavmenu>().Last();
            // Selecting the file in the list is enough to insert it, with no OK.
            menu.layerListBox.SelectedItem = menu.layerListBox.ItemsSource.Cast<string>().Single(f => Path.GetFileNameWithoutExtension(f) == name);
            ViewTests.RunUntilIdle(0.5, 0.1);

            // After inserting, the popup holding the menu is no longer open, and the page's last
            // layer is a folder holding the saved text layer.
            Assert.DoesNotContain(VisualTreeHelper.GetOpenPopups(), p => p.Child is Grid && ((Grid)p.Child).Children.Contains(menu));
            var group = Assert.IsType<FolderContainer>(page.Containers.Last());
            Assert.Equal("收藏的文字", Assert.IsType<TextContainer>(Assert.Single(group.Child.Containers)).Text);
        }

        [Fact]
        public void FavouriteDeletedFromItsRowInTheMenuLeavesTheStore()
        {
            string name = "fav" + Guid.NewGuid().ToString("N").Substring(0, 8);
            LoadUtils.SaveFileToStore(name + ".tbi", "myfav", ZipOp.ObjectToBytes(new Paper(120, 40), true), false);

            Menu("收藏");
            var menu = VisualTreeHelper.GetOpenPopups().Select(p => p.Child).OfType<Grid>().Select(g => g.Children.FirstOrDefault()).OfType<AddFromFavmenu>().Last();
            string file = menu.layerListBox.ItemsSource.Cast<string>().Single(f => Path.GetFileNameWithoutExtension(f) == name);
            // Each row's delete button holds the file path in its Tag, so the button for this
            // favourite is the one whose Tag equals that path.
            TestProgram.Click(TestProgram.Descendants(menu.layerListBox).OfType<Button>().Single(b => file.Equals(b.Tag)));

            Assert.False(File.Exists(file));
            Assert.DoesNotContain(VisualTreeHelper.GetOpenPopups(), p => p.Child is Grid && ((Grid)p.Child).Children.Contains(menu));
        }

        [Fact]
        public void PaintingMadeInThePainterWindowBecomesAPictureLayerOverThePage()
        {
            Menu("绘画");
            var dialog = TestProgram.Opened<PainterWindow>();
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            // With no strokes drawn, OK still adds a picture layer covering the page from its
            // corner.
            var painted = Added<ImageContainer>();
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { painted.CanvasLeft, painted.CanvasTop });
            // the painter works on a picture of the page in whole pixels
            Assert.InRange(painted.Width, page.Width - 2, page.Width + 2);
            Assert.InRange(painted.Height, page.Height - 2, page.Height + 2);
            // The painting is saved to the local image store under the name that the layer's brush
            // refers to.
            Assert.True(File.Exists(LoadUtils.MakeFilePath("image", painted.ForeFill.ImageBrushUrl)));
        }

        [Fact]
        public void TextOnAPathEditedInItsDialogTakesThePlaceOfTheLayer()
        {
            var layer = new PathTextContainer { Text = "沿着路径的文字" };
            model.AddContainer(layer, new Point(40, 30), 0, false);
            // Edit opens the dialog on a copy of the layer, as the page editor does in the other
            // class.
            layer.Edit();
            var dialog = TestProgram.Opened<EditObjectWindow>();
            var copy = Assert.IsType<PathTextContainer>(((DialogViewModel)dialog.DataContext).EditingProperty);
            copy.Text = "改过的文字";
            // The index is taken before OK, because the copy takes the layer's slot.
            int index = page.Containers.IndexOf(layer);
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            Assert.Same(copy, page.Containers[index]);
            Assert.DoesNotContain(layer, page.Containers);
            Assert.Equal("改过的文字", copy.Text);
        }

        [Fact]
        public void PictureInsertedFromALocalFileIsALayerOfItsSizeAndInsertPathOpensThePathLibrary()
        {
            string file = Path.Combine(TestProgram.Folder, Guid.NewGuid().ToString("N") + ".png");
            // System.Drawing writes a real 40 by 20 PNG to disk for the open-file queue to return.
            using (var bitmap = new System.Drawing.Bitmap(40, 20))
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            Menu("插入图片");
            var pick = TestProgram.Opened<LoadResourceWindow>();
            OpenFileDialog.NextFiles.Enqueue(new[] { file });
            TestProgram.Click(TestProgram.Find<Button>(pick, b => "本地文件".Equals(b.Content)));
            ViewTests.RunUntilIdle(1, 0.1);

            Assert.False(pick.IsOpen);
            var picture = Added<ImageContainer>();
            Assert.Equal(new[] { 40.0, 20.0 }, new[] { picture.Width, picture.Height });

            Menu("插入路径");
            Assert.Same(ResourceWindows.PathWindow, TestProgram.Opened<ResourceDialog>());
        }

        [Fact]
        public void VideoInsertedFromALocalFileIsAVideoLayerOfItsSize()
        {
            string clip = Path.Combine(TestProgram.Folder, Guid.NewGuid().ToString("N") + ".mp4");
            // ffmpeg writes a one-second 32 by 24 green clip, and the test waits for it to exit
            // before the pick.
            Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y -f lavfi -i color=c=green:s=32x24:d=1 -pix_fmt yuv420p \"{clip}\"") { UseShellExecute = false }).WaitForExit();
            Menu("插入视频");
            var pick = TestProgram.Opened<LoadMediaWindow>();
            OpenFileDialog.NextFiles.Enqueue(new[] { clip });
            TestProgram.Click(TestProgram.Find<Button>(pick, b => "本地文件".Equals(b.Content)));
            ViewTests.RunUntilIdle(1, 0.1);

            Assert.False(pick.IsOpen);
            var video = Added<MediaContainer>();
            Assert.Equal(new[] { 32.0, 24.0 }, new[] { video.Width, video.Height });
        }

        [Fact]
        public void CustomersTelephoneIsAddedAsTextAndItsNewNumberReplacesItInThePages()
        {
            // The customer's current number is kept, so the layer's text can be checked against it
            // and set back at the end.
            string before = model.CustomerInfo.电话;
            Menu("电话");
            var phone = Added<TextContainer>();
            Assert.Equal(before, phone.Text);

            Menu("设置客户信息");
            var dialog = TestProgram.Opened<SetCustomerWindow>();
            ((Customer)dialog.DataContext).电话 = "02088886666";
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(0.5, 0.1);

            Assert.Equal("02088886666", phone.Text);
            Assert.Equal("02088886666", model.CustomerInfo.电话);
            model.CustomerInfo.电话 = before;
        }
    }
}

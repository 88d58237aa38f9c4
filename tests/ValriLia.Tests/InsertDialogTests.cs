/*
 * Drives the design program's insert and edit dialogs the way a user would, then checks the layers
 * and files they leave in the design. Each test reaches its dialog the way the program does: a
 * toolbar button, a key press, a double click on a layer's frame, or a layer's or brush's command.
 * It fills the dialog, confirms it, and pumps the program's loop with ViewTests.RunUntilIdle or
 * WaitFor until the result has settled. The constructor and Dispose share the view model and a
 * fresh page, so each test starts on an empty, selected page and leaves no window or selection
 * behind.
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
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The insert jobs that show a dialog, each opened where the program opens it (a toolbar button, a layer's edit, a
    /// layer's command), filled, confirmed, and read in what it hands on to the design.
    /// </summary>
    public class InsertDialogTests : IClassFixture<RunningProgram>, IDisposable
    {
        /// <summary>
        /// The program's single view model, taken from MainPage; every test reads its results here.
        /// </summary>
        readonly MoldViewModel model;
        /// <summary>A page of the test's own, of the program's first page's size, whatever design earlier tests left.</summary>
        readonly Paper page = new Paper(1080, 1920);

        /// <summary>
        /// TestProgram.Ready runs before MainPage.viewModel is read, so the model exists by then.
        /// Adding the page and selecting it makes it the target of every insert in the test.
        /// </summary>
        public InsertDialogTests()
        {
            TestProgram.Ready();
            model = MainPage.viewModel;
            model.Papers.Add(page);
            model.SelectedPaper = page;
        }

        /// <summary>
        /// Closes every child window before anything else, so no dialog stays open into the next
        /// test. The list is copied first, because closing a window may take it out of OpenWindows
        /// while the loop runs.
        /// </summary>
        public void Dispose()
        {
            foreach (var window in ChildWindow.OpenWindows.ToList()) window.Close();
            ViewTests.RunUntilIdle(1, 0.1);
            // The selection is cleared before the page is removed, so the model is not left
            // holding a layer from a page it no longer has.
            model.SelectedContainer = null;
            model.Papers.Remove(page);
        }

        /// <summary>
        /// Raises a left button down and then up at one point on the element. Calling it twice in a
        /// row, as DoubleClickOn does, gives two clicks at the same spot.
        /// </summary>
        static void Press(UIElement element, double x, double y)
        {
            element.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(new Point(x, y)));
            element.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(x, y)));
        }

        /// <summary>
        /// The page or editor now filling the program's root, which sits inside a BusyIndicator.
        /// Editors that replace MainPage are read from here, and the tests check that MainPage is
        /// back here when they close.
        /// </summary>
        static object Shown { get { return ((BusyIndicator)Application.Current.RootVisual).Content; } }

        /// <summary>Runs the program's loop and timers until done (at most 20 seconds).</summary>
        static void WaitFor(Func<bool> done)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Pumps the loop in short slices until the condition holds or 20 seconds pass. It
            // makes no assertion, so on a timeout the test's own assertions fail instead.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
                ViewTests.RunUntilIdle(0.05, 0);
            // One more idle run after the condition holds, so handlers it set off can finish.
            ViewTests.RunUntilIdle(1, 0.1);
        }

        /// <summary>The layer added and selected, then opened for editing as a double click on its frame does.</summary>
        void DoubleClickOn(ContainerBase layer)
        {
            // The layer is put at (40, 30) and becomes the selected one, which places the
            // adorner's move thumb over it. The presses at (5, 5) then land inside that thumb.
            model.AddContainer(layer, new Point(40, 30), 0, false);
            ViewTests.RunUntilIdle(1, 0.1);
            Press(MainPage.adorner.thumbMove, 5, 5);
            Press(MainPage.adorner.thumbMove, 5, 5);
        }

        [Fact]
        public void PictureChosenFromTheSitesSharedLibraryIsDownloadedAndAddedAsALayer()
        {
            // the site's library holds a shared 40 by 30 picture: its record and its packed file
            string id = Guid.NewGuid().ToString("N") + ".png";
            // The record is built as the site's own model, then serialized to JSON and parsed into
            // the server's entity. This way the library stores exactly what the site would send.
            var resource = new ValriLia.Web.Models.ResourceData
            {
                ID = id, Title = "共享的图片", KeyWords = "", Description = "", UserName = "mei", IsLocal = false, CreatTime = DateTime.Now,
                DataType = (int)ValriLia.Web.Models.ResourceTypeEnum.Image, SharedStatus = (int)ValriLia.Web.Models.SharedStatusEnum.Shared, Width = 40, Height = 30,
            };
            var json = new MemoryStream();
            new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ValriLia.Web.Models.ResourceData)).WriteObject(json, resource);
            var entity = ValriLia.Server.Json.Parse(System.Text.Encoding.UTF8.GetString(json.ToArray()));
            var library = new ValriLia.Server.EntityStore(TestProgram.Server.DataFolder);
            library.Apply("ResourceData", "Insert", entity, null);
            // The packed picture goes under the data folder's files/Image, named by the record's
            // ID, with the same 40 by 30 size as the record.
            string packed = Path.Combine(TestProgram.Server.DataFolder, "files", "Image", id);
            Directory.CreateDirectory(Path.GetDirectoryName(packed));
            File.WriteAllBytes(packed, ZipOp.ObjectToBytes(new BaseImage(id, new System.Windows.Media.Imaging.WriteableBitmap(40, 30), 40, 30)));
            // Whatever the outcome, the finally block deletes the record, so later tests do not
            // see this picture in the shared list.
            try
            {
                // Ctrl+R opens the library
                MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(Key.Ctrl, 17));
                // The Ctrl key-down is raised before the R key-down, matching the order of a real
                // key chord.
                MainPage.Current.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(Key.R, 82));
                var dialog = TestProgram.Opened<ResourceDialog>();
                // The list fills asynchronously from the server, so the test waits until it has
                // items before looking for the picture.
                WaitFor(() => dialog.DataMenu.Items.Count > 0);
                var shared = Assert.Single(dialog.DataMenu.Items.Cast<ValriLia.Web.Models.ResourceData>(), r => r.ID == id);
                dialog.DataMenu.SelectedItem = shared;
                TestProgram.Click(dialog.OKButton);
                // The download runs after OK is clicked, so the test waits for the layer to appear
                // rather than for the dialog to close.
                WaitFor(() => model.Containers.Count > 0);

                Assert.False(dialog.IsOpen);
                var layer = Assert.IsType<ImageContainer>(model.Containers.Last());
                Assert.Same(layer, model.SelectedContainer);
                Assert.Equal(new[] { 40.0, 30.0 }, new[] { layer.Width, layer.Height });
                // The picture must be registered among the design's images and saved to the local
                // image store under its ID, not only shown on the page.
                Assert.Contains(MoldViewModel.LayouterImages, i => i.ID == id);
                Assert.True(File.Exists(LoadUtils.MakeFilePath("image", id)));
            }
            finally
            {
                library.Apply("ResourceData", "Delete", entity, null);
            }
        }

        [Fact]
        public void BarcodeEditedInItsDialogTakesTheNewNumberAndRefusesChinese()
        {
            // The barcode starts with the number that the dialog should show when it opens.
            var barcode = new QRCodeNumContainer("123456");
            DoubleClickOn(barcode);
            var dialog = TestProgram.Opened<MakeNumQRCodeDailog>();
            Assert.Equal("123456", dialog.QRCodeText.Text);
            // Digits mixed with Chinese characters are refused, and the refusal must leave the
            // layer's text untouched.
            dialog.QRCodeText.Text = "编号690123";
            TestProgram.Click(dialog.okButton);
            // a barcode holds no Chinese: the dialog stays
            Assert.True(dialog.IsOpen);
            Assert.Equal("123456", barcode.Text);
            // Leading and trailing spaces are trimmed, so the layer ends up with "690123456789".
            dialog.QRCodeText.Text = " 690123456789 ";
            TestProgram.Click(dialog.okButton);
            ViewTests.RunUntilIdle(1, 0.1);

            // The dialog counts as closed only once it has left OpenWindows, which is checked
            // after the idle run.
            Assert.Empty(ChildWindow.OpenWindows.OfType<MakeNumQRCodeDailog>());
            Assert.Equal("690123456789", barcode.Text);
            // the layer draws the number it was given
            Assert.Equal("690123456789", Decode(barcode.QrCodeImageBig));
        }

        [Fact]
        public void FolderLayerEnteredByADoubleClickIsLeftByTheWorkAreasButton()
        {
            // The folder's child page holds a text layer, so entering the folder changes which
            // container list the model shows.
            var inner = new Paper(120, 40);
            inner.Containers.Add(new TextContainer("组内的文字", false));
            var folder = new FolderContainer { Child = inner, Width = 120, Height = 40 };
            DoubleClickOn(folder);
            var leave = TestProgram.Find<Button>(MainPage.Current, b => "退出图层组".Equals(b.Content));
            // While inside the folder, the model's Containers is the very list of the inner page,
            // and the leave button is visible.
            Assert.Same(inner.Containers, model.Containers);
            Assert.Equal(Visibility.Visible, leave.Visibility);
            TestProgram.Click(leave);

            // Leaving restores the outer page's list and selects the folder itself, and the leave
            // button is hidden again.
            Assert.Same(page.Containers, model.Containers);
            Assert.Same(folder, model.SelectedContainer);
            Assert.Equal(Visibility.Collapsed, leave.Visibility);
        }

        /// <summary>The text of a Code 128 barcode drawn dark on transparent.</summary>
        static string Decode(System.Windows.Media.Imaging.WriteableBitmap code)
        {
            // WaitableBitmap pixels are premultiplied ARGB integers, so the top byte is alpha.
            // Gray is 255 minus alpha: an opaque bar (alpha 255) becomes 0, black, and a
            // transparent gap (alpha 0) becomes 255, white. The colour channels are ignored, so
            // only coverage counts.
            var luminance = new byte[code.Pixels.Length];
            for (int i = 0; i < luminance.Length; i++)
                luminance[i] = (byte)(255 - ((uint)code.Pixels[i] >> 24));
            // The gray bytes are read as one byte per pixel at the bitmap's width and height. The
            // hybrid binarizer then splits them into bars and gaps for the Code 128 reader.
            var source = new ZXing.RGBLuminanceSource(luminance, code.PixelWidth, code.PixelHeight, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
            return new ZXing.OneD.Code128Reader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source))).Text;
        }

        [Fact]
        public void PathDrawnWithThePenOverThePageBecomesAFilledPathLayerWhereItWasDrawn()
        {
            // The button labelled 路径 opens the pen window over a picture of the selected page.
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "路径".Equals(b.Content)));
            var dialog = TestProgram.Opened<PenPainterWindow>();
            var pen = (Quarafen.ImageEditor.PenPainter)dialog.LayoutRoot.Children.First();
            var thumb = (System.Windows.Media.Imaging.BitmapSource)((ImageBrush)pen.baseimage.Background).ImageSource;
            // page units a pixel of the picture of the page that the pen draws on
            double unit = model.SelectedPaper.Width / thumb.PixelWidth;
            ViewTests.RunUntilIdle(1, 0.1);
            // Three presses place three points of a triangle. Their bounding box is left 20, top
            // 30, width 80 − 20 = 60 and height 70 − 30 = 40, in picture pixels.
            foreach (var p in new[] { new Point(20, 30), new Point(80, 30), new Point(60, 70) })
                Press(pen.currenteditor.la, p.X, p.Y);
            TestProgram.Click(dialog.OKButton);
            // neither outline nor fill chosen: the dialog stays
            Assert.Contains(dialog, ChildWindow.OpenWindows);
            dialog.fillmode.IsChecked = true;
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(1, 0.1);

            Assert.Empty(ChildWindow.OpenWindows.OfType<PenPainterWindow>());
            var path = Assert.IsType<PathContainer>(model.Containers.Last());
            Assert.Same(path, model.SelectedContainer);
            // The picture's box scaled by unit must match the layer's position and size to within
            // 0.01. This proves the path lands where it was drawn on the page.
            Assert.Equal(new[] { 20 * unit, 30 * unit, 60 * unit, 40 * unit }, new[] { path.CanvasLeft, path.CanvasTop, path.Width, path.Height }, new Tolerance(0.01));
            Assert.Equal(new[] { TypeBrush.SolidBrush, TypeBrush.TransParent }, new[] { path.ForeFill.TypeBrush, path.Stroke.TypeBrush });
        }

        [Fact]
        public void PathLayerEditedWithThePenComesBackAsAPathLayerWhereItsPointsWere()
        {
            // A 60 by 40 triangle is added to the design's path resources and drawn stretched to
            // 120 by 80, so the editor has to map its points through the layer's size.
            var shape = new PathResource { Data = "M0,0 L60,0 L60,40 z", Width = 60, Height = 40, IsLocal = true };
            model.PathResources.Add(shape);
            var layer = new PathContainer { FileName = shape.ID, Width = 120, Height = 80 };
            model.AddContainer(layer, new Point(50, 30), 0, false);
            ViewTests.RunUntilIdle(1, 0.1);
            // The layer's box is saved after the idle run, once layout has placed it, so the
            // result can be compared with it.
            double left = layer.CanvasLeft, top = layer.CanvasTop, width = layer.Width, height = layer.Height;
            layer.EditPathCommand.Execute(null);
            var editor = Assert.IsType<PenPainterControl>(Shown);
            var pen = (Quarafen.ImageEditor.PenPainter)editor.LayoutRoot.Children.First();
            var thumb = (System.Windows.Media.Imaging.BitmapSource)((ImageBrush)pen.baseimage.Background).ImageSource;
            // picture pixels a page unit: the editor works on a picture of the page, in whole pixels
            double scale = thumb.PixelWidth / model.SelectedPaper.Width;
            ViewTests.RunUntilIdle(1, 0.1);
            // the lowest corner is dragged 20 page units down, the other points are kept
            var corner = new Point((left + width) * scale, (top + height) * scale);
            pen.currenteditor.la.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(corner));
            pen.currenteditor.la.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(new Point(corner.X, corner.Y + 20 * scale)));
            pen.currenteditor.la.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(new Point(corner.X, corner.Y + 20 * scale)));
            TestProgram.Click(editor.OKButton);
            ViewTests.RunUntilIdle(1, 0.1);

            // OK puts MainPage back in the root and adds a new path layer in place of the edited
            // one, rather than changing it.
            Assert.Same(MainPage.Current, Shown);
            var path = Assert.IsType<PathContainer>(model.Containers.Last());
            Assert.NotSame(layer, path);
            Assert.Equal(new[] { left, top, width, height + 20 }, new[] { path.CanvasLeft, path.CanvasTop, path.Width, path.Height }, new Tolerance(2 / scale));
            Assert.Equal(new[] { TypeBrush.TransParent, TypeBrush.TransParent }, new[] { path.ForeFill.TypeBrush, path.Stroke.TypeBrush });
        }

        /// <summary>
        /// Makes Assert.Equal compare doubles to within a margin. GetHashCode returns 0 for every
        /// value, so no pair is ruled out by its hash and Equals alone decides.
        /// </summary>
        sealed class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            readonly double within;
            public Tolerance(double within) { this.within = within; }
            public bool Equals(double x, double y) { return Math.Abs(x - y) <= within; }
            public int GetHashCode(double value) { return 0; }
        }

        [Fact]
        public void TextOnAPathEditedOnThePageTakesThePlaceOfTheLayer()
        {
            var layer = new PathTextContainer { Text = "沿着路径的文字" };
            // the settings' choice of editing on the page, not in a dialog
            Config.editWithDialog = false;
            try { DoubleClickOn(layer); }
            finally { Config.editWithDialog = true; }
            var editor = Assert.IsType<EditObjectControl>(Shown);
            // The editor works on a copy of the layer, held as the dialog model's EditingProperty.
            // The original stays on the page until OK.
            var copy = Assert.IsType<PathTextContainer>(((DialogViewModel)editor.DataContext).EditingProperty);
            Assert.NotSame(layer, copy);
            copy.Text = "改过的文字";
            // The copy is moved 25 units to the right, and its position is recorded after the
            // move. The check is that OK keeps where the copy is, not where the layer was.
            copy.CanvasLeft += 25;
            double left = copy.CanvasLeft, top = copy.CanvasTop;
            // The layer's index is taken before OK, because confirming puts the copy into that
            // same slot.
            int index = model.Containers.IndexOf(layer);
            TestProgram.Click(editor.OKButton);
            // Returning to MainPage happens later, so the test waits until the root shows it.
            WaitFor(() => Shown is MainPage);

            Assert.Same(MainPage.Current, Shown);
            Assert.Same(copy, model.Containers[index]);
            Assert.DoesNotContain(layer, model.Containers);
            Assert.Equal("改过的文字", copy.Text);
            Assert.Equal(new[] { left, top }, new[] { copy.CanvasLeft, copy.CanvasTop });
        }

        /// <summary>A one-second clip of a plain colour made by ffmpeg.</summary>
        static string Clip(string colour, int width, int height)
        {
            // Clips go into one folder and are named after their colour, so asking for the same
            // colour again overwrites the earlier file, since -y is passed.
            string folder = Path.Combine(TestProgram.Folder, "clips");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, colour + ".mp4");
            // ffmpeg's lavfi colour source makes one second of a plain width-by-height frame,
            // encoded as yuv420p. The process is started without the shell, and the method waits
            // for it to exit before returning the path.
            var ffmpeg = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffmpeg",
                $"-v error -y -f lavfi -i color=c={colour}:s={width}x{height}:d=1 -pix_fmt yuv420p \"{file}\"") { UseShellExecute = false });
            ffmpeg.WaitForExit();
            return file;
        }

        [Fact]
        public void VideoOfAVideoLayerChangedForALocalFileTakesThatFile()
        {
            // The layer starts with a 32 by 24 red clip; the replacement is 48 by 36, so a change
            // of size shows the new file was taken.
            var first = Helps.initMedia(new FileInfo(Clip("red", 32, 24)));
            var layer = new MediaContainer(first);
            model.AddContainer(layer, new Point(10, 10), 0, false);
            var brush = (MediaBrushValue)layer.ForeFill;
            brush.ChangeCommand.Execute(null);
            var dialog = TestProgram.Opened<LoadMediaWindow>();
            string chosen = Clip("blue", 48, 36);
            // The queued path is what the next open-file dialog returns, so the 本地文件 button picks
            // the blue clip without user input.
            OpenFileDialog.NextFiles.Enqueue(new[] { chosen });
            TestProgram.Click(TestProgram.Find<Button>(dialog, b => "本地文件".Equals(b.Content)));
            ViewTests.RunUntilIdle(1, 0.1);

            Assert.Empty(ChildWindow.OpenWindows.OfType<LoadMediaWindow>());
            Assert.NotEqual(first.ID, brush.ImageBrushUrl);
            // The brush's URL now names the new media, which is looked up in the model and must be
            // among the design's media.
            var second = model.GetMedia(brush.ImageBrushUrl, false);
            Assert.Contains(second, MoldViewModel.LayouterMedias);
            Assert.Equal(new[] { 48.0, 36.0 }, new[] { second.Width, second.Height });
            Assert.True(second.HasV);
            // the clip is copied into the design's store
            string stored = LoadUtils.MakeFilePath("MediaResource", Path.GetFileNameWithoutExtension(second.ID) + ".mp4");
            WaitFor(() => File.Exists(stored));
            Assert.Equal(File.ReadAllBytes(chosen), File.ReadAllBytes(stored));
        }

        [Fact]
        public void TableStyleCopiedToTheMarkedCellsGivesThemTheSelectedCellsLookAndHeight()
        {
            // A 2 by 2 table of 200 by 100. Cell 0 is the source and cell 3 the target.
            var table = new TableContainer(2, 2, 200, 100);
            model.AddContainer(table, new Point(10, 10), 0, false);
            var source = table.Containers[0];
            table.SelectedCell = source;
            source.FontSize = 31;
            source.IsBold = true;
            source.Text = "标题";
            source.Height = 70;
            var target = table.Containers[3];
            TestProgram.Click(TestProgram.Find<Button>(MainPage.Current, b => "复制表格样式".Equals(b.Content)));
            var dialog = TestProgram.Opened<TableCopyStyleDialog>();
            ViewTests.RunUntilIdle(1, 0.1);
            // The dialog shows one Grid per cell, bound to that cell. Pressing the target's Grid
            // marks it to receive the style.
            Press(TestProgram.Descendants(dialog.LayoutRoot).OfType<Grid>().Single(g => g.DataContext == target), 5, 5);
            dialog.copystyle.IsChecked = true;
            dialog.copyheight.IsChecked = true;
            TestProgram.Click(dialog.OKButton);
            ViewTests.RunUntilIdle(1, 0.1);

            Assert.Empty(ChildWindow.OpenWindows.OfType<TableCopyStyleDialog>());
            Assert.Equal(31.0, target.FontSize);
            Assert.True(target.IsBold);
            // Copying the style leaves the target's text as it was. Only the look and the row
            // height move across.
            Assert.NotEqual("标题", target.Text);
            Assert.Equal(70.0, table.Rows[target.Row].Length);
            // the page's handler lays the table out again: its height is that of its rows
            Assert.Equal(table.Rows.Sum(r => r.Length), table.Height);
            // Focus ends on the selected source cell, not on the marked target.
            Assert.False(target.IsFocused);
            Assert.True(source.IsFocused);
        }
    }
}

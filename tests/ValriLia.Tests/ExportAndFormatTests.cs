/*
 * Each test drives one of the editor's formats through the program's own code and checks the
 * bytes, pixels or objects that come out. Every test first calls Editor so the page and view model
 * that App's startup creates exist. Work that goes through the dispatcher, such as the GIF
 * preview, the XAML window's font loading and its timers, is pumped by hand with RunUntilIdle and
 * TickTimers until the expected state appears. Files go to unique names in the temp folder or the
 * program's cache and are deleted at the end. Global settings that a test changes are put back in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValriLia.GB2312;
using ValriLia.Gif;
using ValriLia.Model.Animation;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The file formats the editor writes and reads (GIF, .tbf, JPEG/PNG, PDF, QR codes, GB2312 settings, ffprobe JSON,
    /// designs saved as XAML) and the path and animation formulas, each through the code that the program runs for it.
    /// </summary>
    public class ExportAndFormatTests
    {
        /// <summary>
        /// Packed ARGB values as WriteableBitmap.Pixels holds them; unchecked is needed because the
        /// opaque alpha byte sets the sign bit of an int.
        /// </summary>
        const int Red = unchecked((int)0xFFFF0000);
        const int Blue = unchecked((int)0xFF0000FF);

        /// <summary>
        /// The editor's page as App's startup leaves it: the running program of the test process (TestProgram).
        /// </summary>
        internal static MainPage Editor()
        {
            TestProgram.Ready();
            return MainPage.Current;
        }

        /// <summary>
        /// A name that cannot clash between tests or runs: a Guid in "N" format is 32 hex digits
        /// with no hyphens.
        /// </summary>
        static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "ValriLia.Tests." + Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// Fills columns below width / 2 with Red and the rest with Blue; the column is i % width
        /// because Pixels is row by row. For width 30, columns 0 to 14 are red and 15 to 29 are
        /// blue.
        /// </summary>
        static WriteableBitmap Halves(int width, int height)
        {
            var picture = new WriteableBitmap(width, height);
            for (int i = 0; i < picture.Pixels.Length; i++)
                picture.Pixels[i] = i % width < width / 2 ? Red : Blue;
            return picture;
        }

        [Fact]
        public void GifExportWritesEachTimedFrameWithItsDelayAndLoopsForever()
        {
            Editor();
            // As MainPage builds the preview after the order check: one frame a page, the page's delay in seconds.
            var frames = new List<GifFrame> { new GifFrame(Halves(30, 20), 0.2, 30, 20), new GifFrame(Halves(30, 20), 0, 30, 20), new GifFrame(Halves(30, 20), 0.5, 30, 20) };
            // The middle frame's delay is 0 and the assertions below expect only two frames in the
            // file, so a frame with no delay is not written.
            var dialog = new GifPreviewDialog(30, 20, frames, Colors.White, false);
            dialog.ShowDialog();
            Dispatcher.Main.RunUntilIdle();
            string file = TempFile(".gif");
            // The preview's save goes through SaveFileDialog, which answers with the next queued
            // name, so the file must be queued before the click that writes it.
            SaveFileDialog.NextFiles.Enqueue(file);

            ImageEditorTests.Click((Button)dialog.preview.FindName("stop"));

            byte[] gif = File.ReadAllBytes(file);
            using (var image = System.Drawing.Image.FromFile(file))
            {
                Assert.Equal(2, image.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time));
                Assert.Equal(new[] { 30, 20 }, new[] { image.Width, image.Height });
            }
            // Each graphic control extension (21 F9 04) holds its frame's delay in hundredths of a second.
            var delays = new List<int>();
            // Scans every offset for the extension's marker; the byte after the 04 block size
            // holds the packed fields, so the little-endian delay is at offsets 4 and 5. For
            // example, 0.2 s is written as 20.
            for (int i = 0; i + 5 < gif.Length; i++)
                if (gif[i] == 0x21 && gif[i + 1] == 0xF9 && gif[i + 2] == 4)
                    delays.Add(gif[i + 4] | gif[i + 5] << 8);
            Assert.Equal(new[] { 20, 50 }, delays);
            // In the application extension, the 11 bytes of "NETSCAPE2.0" are followed by a
            // sub-block size and a sub-block id, so the loop count sits little-endian at offsets
            // 13 and 14; 0 means repeat forever.
            int loop = Encoding.ASCII.GetString(gif).IndexOf("NETSCAPE2.0", StringComparison.Ordinal);
            Assert.True(loop > 0);
            Assert.Equal(0, gif[loop + 13] | gif[loop + 14] << 8);
            dialog.Close();
            File.Delete(file);
        }

        [Fact]
        public void MoveFormulasResolveAgainstPageAndLayerAndAnOffPageStartShiftsEveryMove()
        {
            Editor();
            var paper = new Paper("移动") { Width = 400, Height = 300 };
            ContainerBase layer = paper.Containers[0];
            Rect box = layer.getRect();
            // W and H are the page's size and w and h are the layer's, so this move ends with the
            // layer's lower right corner on the page's corner.
            var toCorner = new MoveAnimation(1) { EndPosition = "W-w,H-h" };
            // x and y are the position the previous move ended at, so this end depends on the
            // first move.
            var back = new MoveAnimation(1) { EndPosition = "x-500,y*2-H" };
            layer.Animations.Add(toCorner);
            layer.Animations.Add(back);

            // Works out the moves in order and records the smallest position any of them reaches
            // in MinPositionforMp4.
            paper.initCanvasPosition();

            // The first move ends in the page's lower right corner; the second starts there and ends 500 further left,
            // off the page, so every move is shifted right by as much and its end is kept as a formula over numbers.
            double cornerX = 400 - box.Width, cornerY = 300 - box.Height;
            // Worked example with a 200 by 100 layer: the corner is (200, 200), and the second
            // move ends at (-300, 100), so the minimum is (-300, 0). Every x is then shifted by
            // 300, giving a first end of (500, 200) and a second end of (0, 100).
            Assert.Equal(new Point(cornerX - 500, 0), paper.MinPositionforMp4);
            Point start;
            Assert.Equal(new Point(500, cornerY), toCorner.PointStartAndEnd(400, 300, box.Width, box.Height, 0, 0, out start));
            Point end = back.PointStartAndEnd(400, 300, box.Width, box.Height, 0, 0, out start);
            Assert.Equal(new Point(0, cornerY * 2 - 300), end);
            Assert.Equal(end, start);
        }

        [Fact]
        public void SettingsSavedBySetWindowAreWrittenInGB2312AndReadBackAsAtStart()
        {
            MainPage page = Editor();
            // InstallPath is global, so it is pointed at a fresh temp folder for the test and
            // restored in finally; otherwise the real config.txt would be overwritten.
            string install = GlobalConfig.InstallPath;
            GlobalConfig.InstallPath = Path.Combine(Path.GetTempPath(), "ValriLia.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(GlobalConfig.InstallPath);
            string dw = Config.dw;
            try
            {
                var window = new SetWindow { DataContext = page };
                // The unit is set on the page, and clicking OK is what writes config.txt.
                page.dw = "厘米";
                GlobalConfig.InviteCode = "邀请码";
                ImageEditorTests.Click(window.OKButton);

                string path = GlobalConfig.InstallPath + "\\config.txt";
                byte[] bytes = File.ReadAllBytes(path);
                // Code page 936 bytes of the unit, compared as hyphenated hex strings so the
                // assertion checks that the exact byte sequence appears in the file.
                byte[] unit = Encoding.GetEncoding(936).GetBytes("厘米");
                Assert.Contains(BitConverter.ToString(unit), BitConverter.ToString(bytes));
                // dw is a static field, so it is reset to another unit here; the assertion after
                // the read then shows that reading the file sets it back.
                Config.dw = "像素";
                Config read = Helps.GetOjectFromJson<Config>(new Config(), File.ReadAllText(path, new GB2312Encoding()));
                Assert.Equal("厘米", Config.dw);
                Assert.Equal("邀请码", read.InviteCode);
            }
            finally
            {
                Directory.Delete(GlobalConfig.InstallPath, true);
                GlobalConfig.InstallPath = install;
                Config.dw = dw;
                GlobalConfig.InviteCode = "";
            }
        }

        [Fact]
        public void PathStringDrawnAsAPathLayerKeepsItsOutlineAtTheDrawingsScale()
        {
            Editor();
            // The path's points are (10,20), (110,20), (110,80) and (60,110), so its bounds are
            // 100 by 90 at (10,20).
            var geometry = new StringToPathGeometryConverter().Convert("M 10,20 h 100 v 60 l -50,30 z");

            // The asserted numbers show how the 2 is used: the layer's place and size are the
            // bounds divided by 2 (10,20 becomes 5,10 and 100 by 90 becomes 50 by 45), while the
            // geometry stays at full size.
            MainPage.viewModel.AddPath(geometry, 2, true, false);

            var layer = Assert.IsType<PathContainer>(MainPage.viewModel.SelectedPaper.Containers.Last());
            Assert.Equal(new[] { 5.0, 10.0, 50.0, 45.0 }, new[] { layer.CanvasLeft, layer.CanvasTop, layer.Width, layer.Height });
            Assert.Equal(new Rect(0, 0, 100, 90), layer.GetGeometryBounds());
            // The layer keeps its outline as a path string, moved so that its bounds start at the
            // origin: every point is shifted by (-10, -20).
            var figure = new StringToPathGeometryConverter().Convert(layer.Data.Data).Figures.Single();
            Assert.Equal(new Point(0, 0), figure.StartPoint);
            Assert.Equal(new[] { new Point(100, 0), new Point(100, 60), new Point(50, 90) }, figure.Segments.Cast<LineSegment>().Select(s => s.Point));
            Assert.True(figure.IsClosed);
        }

        [Fact]
        public void FfprobeJsonOfAVideoBecomesAMediaResourceWithItsStreams()
        {
            Editor();
            string id = Guid.NewGuid().ToString("N");
            string json = LoadUtils.MakeFilePath("MediaResource", id + ".txt");
            // What "ffprobe -v quiet -print_format json -show_format -show_streams" prints for a .ts film.
            File.WriteAllText(json, @"{
    ""streams"": [
        { ""index"": 0, ""codec_name"": ""h264"", ""codec_type"": ""video"", ""width"": 640, ""height"": 360, ""r_frame_rate"": ""30000/1001"", ""avg_frame_rate"": ""30000/1001"", ""duration"": ""9.976667"" },
        { ""index"": 1, ""codec_name"": ""aac"", ""codec_type"": ""audio"", ""sample_rate"": ""44100"", ""channels"": 2, ""r_frame_rate"": ""0/0"", ""duration"": ""10.005333"" }
    ],
    ""format"": { ""filename"": ""film.ts"", ""nb_streams"": 2, ""format_name"": ""mpegts"", ""duration"": ""10.010000"", ""size"": ""1048576"", ""bit_rate"": ""838022"" }
}");

            // As Helps.initMedia does once ffprobe has written the JSON beside the file.
            Mediaformat format = Helps.GetMediaDuration(LoadUtils.MakeFilePath("MediaResource", id + ".ts"), json);
            // Only HasV and HasA need both streams: they come from the codec_type of the video and
            // audio entries.
            var media = new MediaResource(id + ".png", ".mp4", format);

            // The name in the format block is given the .mp4 extension, and the JSON file is
            // deleted once it has been read.
            Assert.Equal("film.mp4", format.format.filename);
            Assert.False(File.Exists(json));
            Assert.True(media.HasV && media.HasA);
            // The frame rate 30000/1001 is about 29.97, which the assertion expects as 30.
            Assert.Equal(new[] { 640.0, 360.0, 30 }, new[] { media.Width, media.Height, media.FrameRate });
            // Duration comes from the format block, while VDuration and ADuration come from each
            // stream's own duration.
            Assert.Equal(new[] { 10.01, 9.976667, 10.005333 }, new[] { media.Duration, media.VDuration, media.ADuration });
            Assert.Equal("h264", media.VCodecName);
        }

        [Fact]
        public void SnapshotOfTheDesignBringsBackItsPagesAndTexts()
        {
            Editor();
            MoldViewModel design = MainPage.viewModel;
            // new Paper with a name holds a single text layer whose text is that name, as the last
            // assertion relies on.
            design.Papers.Add(new Paper("第二页") { Width = 500, Height = 400 });
            int count = design.Papers.Count;

            // A snapshot (.tbf of .tbi pages) is taken before a risky operation and brought back after it.
            Assert.True(design.Autoquicksave("导出前"));
            // A page added after the snapshot must be gone once the last snapshot is restored.
            design.Papers.Add(new Paper("出错后"));
            design.recoverAutoHistoryLast();

            Assert.Equal(count, design.Papers.Count);
            Paper last = design.Papers.Last();
            Assert.Equal(new[] { 500.0, 400.0 }, new[] { last.Width, last.Height });
            Assert.Equal("第二页", ((TextContainer)last.Containers.Single()).text);
        }

        [Fact]
        public void QrCodeOfTheTextDialogDecodesToItsText()
        {
            Editor();
            var dialog = new MakeTextQRCodeDailog("https://example.com/二维码?id=42");
            var code = Assert.IsType<WriteableBitmap>(dialog.EWMPreview.Source);

            // The code is drawn black on transparent: read over white.
            var luminance = new byte[code.Pixels.Length];
            // Alpha is read as uint so that >> 24 does not sign-extend. Opaque pixels (alpha 255)
            // become luminance 0, black, and transparent pixels become 255, white.
            for (int i = 0; i < luminance.Length; i++)
                luminance[i] = (byte)(255 - ((uint)code.Pixels[i] >> 24));
            var source = new ZXing.RGBLuminanceSource(luminance, code.PixelWidth, code.PixelHeight, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
            // HybridBinarizer turns the grey bytes into black and white before the QR reader
            // decodes them.
            var result = new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)));

            Assert.Equal(new[] { 280, 280 }, new[] { code.PixelWidth, code.PixelHeight });
            Assert.Equal("https://example.com/二维码?id=42", result.Text);
        }

        [Theory]
        [InlineData(".jpg", 0xFF, 0xD8)]
        [InlineData(".png", 0x89, 0x50)]
        public void PictureSavedToTheCacheIsWrittenInItsFormatAndDecodesToItsColours(string extension, int first, int second)
        {
            Editor();
            string name = Guid.NewGuid().ToString("N") + extension;

            BitmapImage saved = LoadUtils.SaveImage(Halves(32, 16), name, "image");

            byte[] bytes = File.ReadAllBytes(LoadUtils.MakeFilePath("image", name));
            Assert.Equal(new[] { first, second }, new[] { (int)bytes[0], (int)bytes[1] });
            var decoded = new WriteableBitmap(saved);
            Assert.Equal(new[] { 32, 16 }, new[] { decoded.PixelWidth, decoded.PixelHeight });
            foreach (var (x, colour) in new[] { (4, Red), (28, Blue) })
            {
                // Row 8 is the middle of the 16 rows; x 4 lies in the red half and x 28 in the
                // blue half.
                int pixel = decoded.Pixels[8 * 32 + x];
                for (int shift = 0; shift < 32; shift += 8)
                    Assert.InRange((pixel >> shift & 0xFF) - (colour >> shift & 0xFF), -8, 8);
            }
        }
        [Fact]
        public void PdfPageWrittenWithTheExportsFontAndFormatterReadsBackWithItsText()
        {
            Editor();
            // As App sets the resolver at start and the PDF export registers the faces before it draws.
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null)
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new FJ.Common.PdfSharpExtend.FontPoolFontResolver(family =>
                {
                    using (Stream font = FontPool.GetFontStream(family))
                    {
                        if (font == null) return null;
                        var bytes = new MemoryStream();
                        font.CopyTo(bytes);
                        return bytes.ToArray();
                    }
                });
            // The face has to be registered under "SimSun" before XFont asks for it;
            // FontPool.Clear below removes it again so later tests start without it.
            FontPool.Register(Application.GetResourceStream(new Uri("silverPDF;component/Fonts/simsun.ttf", UriKind.Relative)).Stream, new[] { "SimSun" });
            var pdf = new MemoryStream();
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                PdfSharp.Pdf.PdfPage page = document.AddPage();
                // 300 / 72 inch is 300 points, so the page is 300 by 200 points.
                page.Width = new PdfSharp.Drawing.XUnit(300 / 72.0, PdfSharp.Drawing.XGraphicsUnit.Inch).Point;
                page.Height = new PdfSharp.Drawing.XUnit(200 / 72.0, PdfSharp.Drawing.XGraphicsUnit.Inch).Point;
                using (var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page, PdfSharp.Drawing.XPageDirection.Downwards))
                {
                    var font = new PdfSharp.Drawing.XFont("SimSun", 18, PdfSharp.Drawing.XFontStyleEx.Regular,
                        new PdfSharp.Drawing.XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode, PdfSharp.Pdf.PdfFontEmbedding.Always));
                    var formatter = new PdfSharp.Drawing.Layout.XTextFormatter(gfx);
                    PdfSharp.Drawing.Layout.XTextFormatterExtensions.DrawString(formatter, "名片 ValriLia", font, PdfSharp.Drawing.XBrushes.Black,
                        new PdfSharp.Drawing.XRect(10, 10, 280, 60), TextAlignment.Left, 0, 0);
                }
                document.Save(pdf, false);
            }
            FontPool.Clear();

            using (var read = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdf.ToArray()), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, read.PageCount);
                var operators = PdfSharp.Pdf.Content.ContentReader.ReadContent(read.Pages[0]).OfType<PdfSharp.Pdf.Content.Objects.COperator>();
                // Tj and TJ are the PDF operators that show text, so finding one shows the string
                // was written as text rather than as a picture.
                Assert.Contains(operators, o => o.OpCode.Name == "Tj" || o.OpCode.Name == "TJ");
            }
        }

        [Fact]
        public void DesignSavedAsXamlDroppedOnTheWindowBecomesAPaperWithItsLayers()
        {
            Editor();
            string file = TempFile(".xaml");
            File.WriteAllText(file, @"<UserControl xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
  <Grid>
    <Canvas x:Name=""名片"" Width=""300"" Height=""200"">
      <Canvas x:Name=""图层1"" Canvas.Left=""10"" Canvas.Top=""20"" Width=""120"" Height=""50"">
        <TextBlock Canvas.Left=""5"" Canvas.Top=""6"" FontSize=""12"" FontFamily=""SimSun"" Text=""公司名称"" />
        <TextBlock Canvas.Left=""5"" Canvas.Top=""30"" FontSize=""10"" FontFamily=""Arial"" Text=""Tel 123"" />
      </Canvas>
      <Path Canvas.Left=""150"" Canvas.Top=""100"" Fill=""#FF102030"" Data=""M0,0 L10,10 L0,10 Z"" />
    </Canvas>
  </Grid>
</UserControl>");
            // The window loads its table of font names from the site first.
            var window = new AddPaperByXAMLWindow();
            // The loop waits until the loader stops being busy or 30 seconds pass, and the
            // assertion then fails if it is still busy.
            window.ShowDialog();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            do { Dispatcher.Main.RunUntilIdle(); System.Threading.Thread.Sleep(20); }
            while (window.loader.IsBusy && watch.Elapsed < TimeSpan.FromSeconds(30));
            Assert.False(window.loader.IsBusy);

            // The drop event carries the saved file as if it had been dragged onto the window.
            window.LayoutRoot.RaiseEvent(UIElement.DropEvent, new DragEventArgs(new TestProgram.DroppedFiles(new FileInfo(file)), new Point()));
            ImageEditorTests.Click(window.OKButton);
            // The texts are fitted, and undo recording comes back on, once the window's timers have run (after 8 s).
            var timers = System.Diagnostics.Stopwatch.StartNew();
            // IsIniting stays true until the window's timers have fitted the texts, so TickTimers
            // is needed; the loop stops after 20 seconds at most.
            while (UndoManager.IsIniting && timers.Elapsed < TimeSpan.FromSeconds(20))
            {
                Dispatcher.Main.RunUntilIdle();
                Dispatcher.Main.TickTimers();
                System.Threading.Thread.Sleep(50);
            }
            Assert.False(UndoManager.IsIniting);

            Paper paper = window.paper;
            Assert.Equal(new[] { 300.0, 200.0 }, new[] { paper.Width, paper.Height });
            // The inner Canvas becomes a folder layer that keeps its own place and size, and its
            // TextBlocks become text layers inside it.
            var layer = Assert.IsType<FolderContainer>(paper.Containers[0]);
            Assert.Equal(new[] { 10.0, 20.0, 120.0, 50.0 }, new[] { layer.CanvasLeft, layer.CanvasTop, layer.Width, layer.Height });
            Assert.Equal(new[] { "公司名称", "Tel 123" }, layer.Child.Containers.Cast<TextContainer>().Select(t => t.text));
            var shape = Assert.IsType<PathContainer>(paper.Containers[1]);
            Assert.Equal(new[] { 150.0, 100.0 }, new[] { shape.CanvasLeft, shape.CanvasTop });
            // The Path element keeps its Data string unchanged, and its Fill becomes the layer's
            // solid colour.
            Assert.Equal("M0,0 L10,10 L0,10 Z", shape.Data.Data);
            Assert.Equal(Color.FromArgb(0xFF, 0x10, 0x20, 0x30), shape.ForeFill.SolidColor);
            File.Delete(file);
        }
    }
}

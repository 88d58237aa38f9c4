using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Quarafen.ImageEditor;
using Quarafen.ImageEditor.Config;
using ValriLia.Server;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// Jobs that call a service, answered by the local server that stands in for the site's servers
    /// (ImageEditorConfig.Server_Url points the image editor's AI services at it).
    /// </summary>
    public class ServerTests : IDisposable
    {
        readonly LocalServer server = LocalServer.Start(Path.Combine(Path.GetTempPath(), "ValriLia.Tests.Server", Guid.NewGuid().ToString("N")));
        readonly string serverUrl = ImageEditorConfig.Server_Url;
        const int Red = unchecked((int)0xFFFF0000);
        const int Blue = unchecked((int)0xFF0000FF);

        public ServerTests() { ImageEditorConfig.Server_Url = server.BaseUri.AbsoluteUri.TrimEnd('/'); }

        public void Dispose()
        {
            ImageEditorConfig.Server_Url = serverUrl;
            server.Stop();
            try { Directory.Delete(server.DataFolder, true); } catch (IOException) { }
        }

        /// <summary>Runs the dispatcher until the editor's busy indicator is off (the answer has come back), at most a minute.</summary>
        static void WaitWhileBusy()
        {
            var watch = Stopwatch.StartNew();
            do { Dispatcher.Main.RunUntilIdle(); Thread.Sleep(20); }
            while (EditorViewModel.Loader.IsBusy && watch.Elapsed < TimeSpan.FromMinutes(1));
            Dispatcher.Main.RunUntilIdle();
            Assert.False(EditorViewModel.Loader.IsBusy);
        }

        [Fact]
        public void SuperResolutionTakesThePictureEnlargedByTheFactorTheToolAsksFor()
        {
            // 64x48 is 3072 pixels: the tool asks for the largest factor, 4.
            ImageEditor editor = ImageEditorTests.Open(ImageEditorTests.MakePicture(64, 48), 0);
            var cut = Assert.IsType<CutProperty>(ImageEditorTests.Tool(editor));
            var control = ImageEditorTests.Shown<CutControl>(editor);

            cut.ScoreCommand.Execute(null);
            WaitWhileBusy();

            var frame = (CutAdorner)control.FindName("ad");
            Assert.Equal(new[] { 256, 192 }, new[] { cut.ImageWidth, cut.ImageHeight });
            Assert.Equal(new[] { 256.0, 192.0, 0.0, 0.0 }, new[] { frame.Width, frame.Height, frame._x, frame._y });
            Assert.True(cut.MustPay);
            // The control shows the server's answer: the picture enlarged 4 times, red on the left, blue on the right.
            var shown = new WriteableBitmap((BitmapSource)((Image)control.FindName("imagedesplay")).Source);
            Assert.Equal(new[] { 256, 192 }, new[] { shown.PixelWidth, shown.PixelHeight });
            Assert.Equal(new[] { Red, Blue }, new[] { shown.Pixels[90 * 256 + 40], shown.Pixels[90 * 256 + 216] });
        }
    }
}

using System;
using System.IO;
using System.Windows.Media.Imaging;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>
    /// The outside programs the program runs through the shell (the image tool, twwconvert86, that shrinks and crops
    /// pictures), as its own helpers call them.
    /// </summary>
    public class ShellToolTests
    {
        [Fact]
        public void PictureTooBigIsScaledByTheImageToolToTheGivenScale()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ValriLia.Tests.Tool." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string source = Path.Combine(folder, "a.png"), scaled = Path.Combine(folder, "b.png");
                using (var file = File.Create(source)) new WriteableBitmap(40, 20).WritePNG(file);

                // As loading a picture above the size limit shrinks it: the tool writes it at half size and the scale comes back.
                Assert.Equal(0.5, Helps.ScalImage(source, scaled, 0.5));
                byte[] png = File.ReadAllBytes(scaled);
                // The PNG header's width and height (big-endian, at bytes 16 and 20).
                Assert.Equal(20, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
                Assert.Equal(10, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            }
            finally { Directory.Delete(folder, true); }
        }
    }
}

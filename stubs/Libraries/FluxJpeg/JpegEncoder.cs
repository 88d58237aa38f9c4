// Stands in for FluxJpeg.Core.Encoder.JpegEncoder (FJCore; no registry serves it). The JPEG itself is written by
// System.Drawing (libgdiplus under Mono). The second form takes an image in horizontal strips, top to bottom, that
// together make width x height pixels.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FluxJpeg.Core.Encoder
{
    public class JpegEncoder
    {
        readonly Image image;
        readonly int quality;
        readonly Stream stream;
        readonly int width, height, dpi;

        public JpegEncoder(Image image, int quality, Stream outStream)
        {
            this.image = image;
            this.quality = quality;
            stream = outStream;
            width = image.Width;
            height = image.Height;
        }

        /// <summary>For strips: rowCount strips that together are width x height pixels, written at dpi.</summary>
        public JpegEncoder(int rowCount, int quality, int width, int height, int dpi, Stream outStream)
        {
            this.quality = quality;
            this.width = width;
            this.height = height;
            this.dpi = dpi;
            stream = outStream;
        }

        public void Encode()
        {
            Encode(new[] { image });
        }

        public void Encode(IEnumerable<Image> strips)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                if (dpi > 0)
                    bitmap.SetResolution(dpi, dpi);
                int y0 = 0;
                foreach (var strip in strips)
                {
                    if (strip == null || y0 >= height)
                        continue;
                    int rows = System.Math.Min(strip.Height, height - y0);
                    int cols = System.Math.Min(strip.Width, width);
                    var data = bitmap.LockBits(new Rectangle(0, y0, width, rows), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    var line = new int[width];
                    for (int y = 0; y < rows; y++)
                    {
                        for (int x = 0; x < cols; x++)
                            line[x] = unchecked((int)0xFF000000) | strip.GetRgb(x, y);
                        Marshal.Copy(line, 0, data.Scan0 + y * data.Stride, width);
                    }
                    bitmap.UnlockBits(data);
                    y0 += rows;
                }
                Save(bitmap, stream, quality);
            }
        }

        internal static void Save(Bitmap bitmap, Stream stream, int quality)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                bitmap.Save(stream, codec, parameters);
            }
        }
    }
}

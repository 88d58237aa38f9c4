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
                Save(bitmap, stream, quality, dpi, dpi);
            }
        }

        /// <summary>Writes the bitmap as JPEG at quality (0..100; below 0 the encoder's default) and, when given, the
        /// pixels per inch in its JFIF header (System.Drawing under Mono leaves them out).</summary>
        internal static void Save(Bitmap bitmap, Stream stream, int quality, double dpiX = 0, double dpiY = 0)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var buffer = new MemoryStream();
            using (var parameters = new EncoderParameters(quality < 0 ? 0 : 1))
            {
                if (quality >= 0)
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                bitmap.Save(buffer, codec, parameters);
            }
            var bytes = buffer.ToArray();
            // FF D8, then the APP0 segment: FF E0, length (2), "JFIF\0", version (2), units, X density (2), Y density (2).
            if (dpiX > 0 && dpiY > 0 && bytes.Length > 18 && bytes[2] == 0xFF && bytes[3] == 0xE0 && bytes[6] == 'J' && bytes[7] == 'F')
            {
                bytes[13] = 1;
                bytes[14] = (byte)((int)dpiX >> 8); bytes[15] = (byte)((int)dpiX & 0xFF);
                bytes[16] = (byte)((int)dpiY >> 8); bytes[17] = (byte)((int)dpiY & 0xFF);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

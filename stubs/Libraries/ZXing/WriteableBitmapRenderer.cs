// Stands in for ZXing.Net's renderer to Silverlight's WriteableBitmap (ZXing.Net's net48 build has none): each
// module of the bit matrix becomes one pixel, Foreground where the module is set, Background elsewhere.
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing.Common;

namespace ZXing.Rendering
{
    public class WriteableBitmapRenderer : IBarcodeRenderer<WriteableBitmap>
    {
        public WriteableBitmapRenderer()
        {
            Foreground = Colors.Black;
            Background = Colors.White;
        }

        public Color Foreground { get; set; }
        public Color Background { get; set; }

        public WriteableBitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public WriteableBitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width, height = matrix.Height;
            var bitmap = new WriteableBitmap(width, height);
            int fore = Premultiplied(Foreground), back = Premultiplied(Background);
            var pixels = bitmap.Pixels;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = matrix[x, y] ? fore : back;
            bitmap.Invalidate();
            return bitmap;
        }

        static int Premultiplied(Color c)
        {
            int a = c.A;
            return (a << 24) | ((c.R * a + 127) / 255 << 16) | ((c.G * a + 127) / 255 << 8) | ((c.B * a + 127) / 255);
        }
    }
}

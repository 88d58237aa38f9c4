// Stands in for ImageTools.ImageExtensions of .NET Image Tools for Silverlight (no registry serves it): conversion
// between WriteableBitmap (premultiplied ARGB) and ExtendedImage (non-premultiplied ARGB), and writing an image with
// the encoder that the file name's extension names.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ImageTools.IO;

namespace ImageTools
{
    public static class ImageExtensions
    {
        public static ExtendedImage ToImage(this WriteableBitmap bitmap)
        {
            int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
            var source = bitmap.Pixels;
            var pixels = new int[w * h];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Unpremultiply(source[i]);
            var image = new ExtendedImage();
            image.SetPixels(w, h, pixels);
            return image;
        }

        /// <summary>The bitmap resized by scale (nearest pixel); 1 keeps its size.</summary>
        public static ExtendedImage ToImage(this WriteableBitmap bitmap, double scale)
        {
            var image = bitmap.ToImage();
            if (scale == 1 || scale <= 0)
                return image;
            int w = Math.Max(1, (int)Math.Round(image.PixelWidth * scale)), h = Math.Max(1, (int)Math.Round(image.PixelHeight * scale));
            var pixels = new int[w * h];
            for (int y = 0; y < h; y++)
            {
                int sy = Math.Min(image.PixelHeight - 1, (int)(y / scale));
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = image.Pixels[sy * image.PixelWidth + Math.Min(image.PixelWidth - 1, (int)(x / scale))];
            }
            image.SetPixels(w, h, pixels);
            return image;
        }

        /// <summary>The element rendered into a bitmap of its size.</summary>
        public static ExtendedImage ToImage(this UIElement element)
        {
            var bitmap = new WriteableBitmap(element, null);
            bitmap.Invalidate();
            return bitmap.ToImage();
        }

        public static WriteableBitmap ToBitmap(this ImageBase image)
        {
            var bitmap = new WriteableBitmap(image.PixelWidth, image.PixelHeight);
            var target = bitmap.Pixels;
            for (int i = 0; i < target.Length; i++)
                target[i] = Premultiply(image.Pixels[i]);
            bitmap.Invalidate();
            return bitmap;
        }

        /// <summary>Writes the image as PNG.</summary>
        public static void WriteToStream(this ExtendedImage image, Stream stream)
        {
            Encoders.All[0].Encode(image, stream);
        }

        /// <summary>Writes the image with the encoder for fileName's extension (png, jpg/jpeg, gif, bmp).</summary>
        public static void WriteToStream(this ExtendedImage image, Stream stream, string fileName)
        {
            var extension = Path.GetExtension(fileName) ?? "";
            var encoder = Encoders.All.FirstOrDefault(e => e.IsSupportedFileExtension(extension));
            if (encoder == null)
                throw new NotSupportedException("No encoder writes \"" + extension + "\" files.");
            encoder.Encode(image, stream);
        }

        static int Unpremultiply(int p)
        {
            int a = (p >> 24) & 0xFF;
            if (a == 0) return 0;
            if (a == 0xFF) return p;
            int r = Math.Min(255, (((p >> 16) & 0xFF) * 255 + a / 2) / a);
            int g = Math.Min(255, (((p >> 8) & 0xFF) * 255 + a / 2) / a);
            int b = Math.Min(255, ((p & 0xFF) * 255 + a / 2) / a);
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        static int Premultiply(int p)
        {
            int a = (p >> 24) & 0xFF;
            if (a == 0xFF) return p;
            if (a == 0) return 0;
            int r = (((p >> 16) & 0xFF) * a + 127) / 255;
            int g = (((p >> 8) & 0xFF) * a + 127) / 255;
            int b = ((p & 0xFF) * a + 127) / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }
    }
}

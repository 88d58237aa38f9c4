// Stands in for WriteableBitmapEx (no registry serves it for Silverlight): the WriteableBitmap extensions that the
// project calls, working on the premultiplied ARGB Pixels: Clear, and Blit (alpha blending, or plain copy with
// BlendMode.None), scaling the source rectangle to the destination rectangle by nearest pixel.
namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Only Alpha and None exist in this stub, while WriteableBitmapEx's BlendMode also has
        /// Additive, Subtractive, Mask, Multiply and ColorKeying, so code that names those members
        /// does not compile against it.
        /// </summary>
        public enum BlendMode
        {
            Alpha,
            None,
        }

        /// <summary>Sets every pixel to transparent.</summary>
        public static void Clear(this WriteableBitmap bmp)
        {
            Array.Clear(bmp.Pixels, 0, bmp.Pixels.Length);
        }

        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            Blit(bmp, destRect, source, sourceRect, BlendMode.Alpha);
        }

        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect, BlendMode blendMode)
        {
            int dw = bmp.PixelWidth, dh = bmp.PixelHeight, sw = source.PixelWidth, sh = source.PixelHeight;
            int dx0 = (int)destRect.X, dy0 = (int)destRect.Y, w = (int)destRect.Width, h = (int)destRect.Height;
            if (w <= 0 || h <= 0 || sourceRect.Width <= 0 || sourceRect.Height <= 0)
                return;
            double sx = sourceRect.Width / w, sy = sourceRect.Height / h;
            int[] dst = bmp.Pixels, src = source.Pixels;
            for (int y = 0; y < h; y++)
            {
                int ty = dy0 + y;
                int fy = (int)(sourceRect.Y + y * sy);
                if (ty < 0 || ty >= dh || fy < 0 || fy >= sh)
                    continue;
                for (int x = 0; x < w; x++)
                {
                    int tx = dx0 + x;
                    int fx = (int)(sourceRect.X + x * sx);
                    if (tx < 0 || tx >= dw || fx < 0 || fx >= sw)
                        continue;
                    int s = src[fy * sw + fx];
                    int i = ty * dw + tx;
                    if (blendMode == BlendMode.None)
                    {
                        dst[i] = s;
                        continue;
                    }
                    int sa = (s >> 24) & 0xFF;
                    if (sa == 0xFF) { dst[i] = s; continue; }
                    if (sa == 0) continue;
                    int d = dst[i], k = 255 - sa;
                    int a = sa + (((d >> 24) & 0xFF) * k + 127) / 255;
                    int r = ((s >> 16) & 0xFF) + (((d >> 16) & 0xFF) * k + 127) / 255;
                    int g = ((s >> 8) & 0xFF) + (((d >> 8) & 0xFF) * k + 127) / 255;
                    int b = (s & 0xFF) + ((d & 0xFF) * k + 127) / 255;
                    dst[i] = (a << 24) | (r << 16) | (g << 8) | b;
                }
            }
        }
    }
}

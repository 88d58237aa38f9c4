// Stands in for Silverlight 5's System.Windows.Media.Imaging.BitmapSource: decoding is handed on to System.Drawing
// (libgdiplus under Mono) for PNG, JPEG, GIF and BMP; pixels are kept as premultiplied ARGB (no registry serves Silverlight).
using System.IO;
using System.Runtime.InteropServices;
using SD = System.Drawing;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];
        int pixelWidth, pixelHeight;

        public int PixelWidth { get { return pixelWidth; } }
        public int PixelHeight { get { return pixelHeight; } }

        internal void SetPixels(int width, int height, int[] argb)
        {
            pixelWidth = width; pixelHeight = height; pixels = argb;
        }

        /// <summary>
        /// Any format System.Drawing reads is accepted here, GIF and BMP among them, while
        /// Silverlight decodes only PNG and JPEG.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            if (streamSource == null) throw new ArgumentNullException("streamSource");
            int w, h;
            int[] p = Decode(streamSource, out w, out h);
            SetPixels(w, h, p);
        }

        /// <summary>Decodes an image (the first frame of a GIF) into premultiplied ARGB pixels.</summary>
        internal static int[] Decode(Stream stream, out int width, out int height)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            using (var img = SD.Image.FromStream(ms))
            using (var bmp = new SD.Bitmap(img.Width, img.Height, SD.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var g = SD.Graphics.FromImage(bmp)) g.DrawImage(img, 0, 0, img.Width, img.Height);
                width = bmp.Width; height = bmp.Height;
                var data = bmp.LockBits(new SD.Rectangle(0, 0, width, height), SD.Imaging.ImageLockMode.ReadOnly, SD.Imaging.PixelFormat.Format32bppArgb);
                var result = new int[width * height];
                try
                {
                    for (int y = 0; y < height; y++)
                        Marshal.Copy(data.Scan0 + y * data.Stride, result, y * width, width);
                }
                finally { bmp.UnlockBits(data); }
                for (int i = 0; i < result.Length; i++) result[i] = Premultiply(result[i]);
                return result;
            }
        }

        static int Premultiply(int c)
        {
            int a = (c >> 24) & 0xFF;
            if (a == 255) return c;
            if (a == 0) return 0;
            int r = ((c >> 16) & 0xFF) * a / 255, g = ((c >> 8) & 0xFF) * a / 255, b = (c & 0xFF) * a / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }
    }
}

namespace ToolExtension
{
    using System.Windows.Media.Imaging;
    using FluxJpeg.Core;

    public static class WriteableBitmapToImageExtension
    {
        /// <summary>
        /// The bitmap as a FluxJpeg image for the JPEG encoder: three planes R, G, B indexed
        /// [x, y], taken from the premultiplied pixels, that is the picture over black (JPEG has no
        /// transparency).
        /// </summary>
        public static Image ToImage(this WriteableBitmap bitmap)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int[] pixels = bitmap.Pixels;
            byte[][,] raster = new byte[3][,];
            for (int c = 0; c < 3; c++)
            {
                raster[c] = new byte[width, height];
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int p = pixels[y * width + x];
                    raster[0][x, y] = (byte)((p >> 16) & 0xff);
                    raster[1][x, y] = (byte)((p >> 8) & 0xff);
                    raster[2][x, y] = (byte)(p & 0xff);
                }
            }
            ColorModel model = new ColorModel { colorspace = ColorSpace.RGB, Opaque = true };
            return new Image(model, raster);
        }
    }
}

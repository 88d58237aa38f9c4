// Stands in for FluxJpeg.Core (FJCore), a JPEG library for Silverlight that no registry serves: the colour model and
// the raster image (one byte[x, y] plane per colour component) that the encoder takes.
namespace FluxJpeg.Core
{
    public enum ColorSpace { RGB }

    public struct ColorModel
    {
        public ColorSpace colorspace;
        public bool Opaque;
    }

    public class Image
    {
        readonly ColorModel colorModel;
        readonly byte[][,] raster;

        /// <summary>raster[component][x, y]: three planes, R, G and B.</summary>
        public Image(ColorModel cm, byte[][,] raster)
        {
            colorModel = cm;
            this.raster = raster;
        }

        public ColorModel ColorModel { get { return colorModel; } }
        public byte[][,] Raster { get { return raster; } }
        public int Width { get { return raster[0].GetLength(0); } }
        public int Height { get { return raster[0].GetLength(1); } }

        /// <summary>The pixel at (x, y) as 0xRRGGBB.</summary>
        internal int GetRgb(int x, int y)
        {
            return (raster[0][x, y] << 16) | (raster[1][x, y] << 8) | raster[2][x, y];
        }
    }
}

// Stands in for the BMP headers of ImageTools.IO.Bmp (.NET Image Tools for Silverlight; no registry serves it): the
// 14-byte file header and the 40-byte info header, field by field, as a BMP writer fills them.
namespace ImageTools.IO.Bmp
{
    public enum BmpCompression
    {
        RGB = 0,
    }

    public class BmpFileHeader
    {
        public short Type;
        public int FileSize;
        public int Reserved;
        public int Offset;
    }

    public class BmpInfoHeader
    {
        public int HeaderSize;
        public int Width;
        public int Height;
        public short Planes;
        public short BitsPerPixel;
        public BmpCompression Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }
}

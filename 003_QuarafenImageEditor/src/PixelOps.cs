/*
 * Reads pixels from a flat, row-major int array of ARGB values through Pixel, which overlays the
 * 32-bit value with its four channel bytes. The double GetPixel overload clamps fractional
 * coordinates and blends four neighbours bilinearly. The int overload reads one exact pixel
 * without checks. IsPixelInside gives the bounds test, and GetPixelPosition gives the index y *
 * width + x.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// Argb and the four bytes share the same 4 bytes, so on little-endian machines B is the low
    /// byte and A the high byte of Argb.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    public struct Pixel : IComparable, IComparable<int>, IEquatable<int>
    {
        [FieldOffset(0)]
        public int Argb;

        [FieldOffset(0)]
        public byte B;
        [FieldOffset(1)]
        public byte G;
        [FieldOffset(2)]
        public byte R;
        [FieldOffset(3)]
        public byte A;

        public int CompareTo(int other)
        {
            return Argb - other;
        }

        public int CompareTo(Object obj)
        {
            return Argb - (int)obj;
        }

        public bool Equals(int other)
        {
            return Argb == other;
        }

        public static Pixel FromInt32(int argb)
        {
            return new Pixel { Argb = argb };
        }

        public static bool operator ==(Pixel p1, Pixel p2)
        {
            return p1.Argb == p2.Argb;
        }

        public static implicit operator Pixel(int argb)
        {
            return FromInt32(argb);
        }

        public static implicit operator int(Pixel p)
        {
            return p.Argb;
        }

        public static bool operator !=(Pixel p1, Pixel p2)
        {
            return p1.Argb != p2.Argb;
        }

        public override string ToString()
        {
            // Prints #AARRGGBB in hex; for example, Argb 0xFF102030 gives "#FF102030".
            return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
        }
    }

    public static class PixelOps
    {
        public static Pixel GetPixel(int[] pixels, int width, int height, double x, double y)
        {
            Pixel p = new Pixel();
            // Clamps into [0, width-1] and [0, height-1]; on the last row or column the right or
            // bottom neighbour falls back to the same pixel.
            if (x < 0) { x = 0; }
            else if (x >= width) { x = width - 1; }

            if (y < 0) { y = 0; }
            else if (y >= height) { y = height - 1; }

            int ty = (int)y, by = ty == height - 1 ? ty : ty + 1;
            double yy = y - ty, uyy = 1 - yy;

            int lx = (int)x, rx = lx == width - 1 ? lx : lx + 1;
            double xx = x - lx, uxx = 1 - xx;

            int tyw = ty * width, byw = by * width;

            Pixel l = pixels[tyw + lx], r = pixels[tyw + rx], bl = pixels[byw + lx], br = pixels[byw + rx];

            // Bilinear blend: x 1.25, y 0 gives lx 1, rx 2, xx 0.25, yy 0, so each channel is 0.75
            // of pixel 1 plus 0.25 of pixel 2, truncated to a byte.
            p.R = (byte)(uyy * (uxx * l.R + xx * r.R) + yy * (uxx * bl.R + xx * br.R));
            p.G = (byte)(uyy * (uxx * l.G + xx * r.G) + yy * (uxx * bl.G + xx * br.G));
            p.B = (byte)(uyy * (uxx * l.B + xx * r.B) + yy * (uxx * bl.B + xx * br.B));
            p.A = (byte)(uyy * (uxx * l.A + xx * r.A) + yy * (uxx * bl.A + xx * br.A));

            return p;
        }

        public static Pixel GetPixel(int[] pixels, int width, int height, int x, int y)
        {
            // Does no clamping, so x and y must already lie inside the image.
            return (Pixel)pixels[y * width + x];
        }

        public static int GetPixelPosition(int width, int height, int x, int y)
        {
            return y * width + x;
        }

        public static bool IsPixelInside(int width, int height, int x, int y)
        {
            bool xin = x >= 0 && x < width;
            bool yin = y >= 0 && y < height;
            return xin && yin;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// Saves a WriteableBitmap as a PNG (8-bit RGBA, straight alpha), whole or strip by strip so
    /// that a very large page is never held in one buffer. Two strip formats go around:
    /// - PNG scanlines (likedBitmaptoByteArray(true)): per row a filter byte (0) and the row's
    ///   RGBA bytes, 4 * width + 1 bytes a row; encode and encodetostream take these;
    /// - plain RGBA (SplitToPngByte, WriteableBitmapsToPNGBytes, likedBitmaptoByteArray(false)):
    ///   the rows' RGBA bytes one after the other and one spare byte a row at the end, the same
    ///   length; the BMP writer (WriteableBitmapToBMPExtensions) takes these.
    /// Pixels hold premultiplied ARGB; both formats hold straight colour, fully transparent
    /// pixels all zero.
    /// </summary>
    public static class WriteableBitmapToPNGExtensions
    {
        const int StripRows = 512;
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>The bitmap as a PNG file written to the stream (left open).</summary>
        public static void WritePNG(this WriteableBitmap bitmap, Stream destination)
        {
            encode(ScanlineStrips(bitmap), destination, bitmap.PixelWidth, bitmap.PixelHeight);
        }

        /// <summary>The bitmap as a PNG file in a new memory stream, at its start.</summary>
        public static Stream WritePNGMemoryStreamOnly(this WriteableBitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.WritePNG(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// A copy of the bitmap with its black background keyed out, as the star layers show it
        /// through ColorKeyAlphaEffect: a pixel whose red, green and blue add up to less than 0.3
        /// (of 1 each) becomes fully transparent; the others stay as they are.
        /// </summary>
        public static WriteableBitmap ColorChange(this WriteableBitmap bitmap)
        {
            WriteableBitmap result = new WriteableBitmap(bitmap.PixelWidth, bitmap.PixelHeight);
            int[] source = bitmap.Pixels;
            int[] target = result.Pixels;
            const int limit = (int)(0.3 * 255);
            for (int i = 0; i < source.Length && i < target.Length; i++)
            {
                int p = source[i];
                int a = (p >> 24) & 0xff;
                int sum;
                if (a == 0)
                {
                    sum = 0;
                }
                else
                {
                    // The straight colour of a premultiplied pixel.
                    sum = (((p >> 16) & 0xff) + ((p >> 8) & 0xff) + (p & 0xff)) * 255 / a;
                }
                target[i] = sum < limit ? 0 : p;
            }
            result.Invalidate();
            return result;
        }

        /// <summary>Whether any pixel is less than fully opaque.</summary>
        public static bool hastranspixel(this WriteableBitmap bitmap)
        {
            foreach (int p in bitmap.Pixels)
            {
                if (((p >> 24) & 0xff) != 0xff)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The whole bitmap as one strip: PNG scanlines, or plain RGBA for the BMP writer.</summary>
        public static byte[] likedBitmaptoByteArray(this WriteableBitmap bitmap, bool isPng)
        {
            return isPng
                ? ToScanlines(bitmap.Pixels, bitmap.PixelWidth, 0, bitmap.PixelHeight)
                : ToRgba(bitmap.Pixels, bitmap.PixelWidth, 0, bitmap.PixelHeight);
        }

        /// <summary>The bitmap in strips of at most rows rows, as plain RGBA.</summary>
        public static IEnumerable<byte[]> SplitToPngByte(WriteableBitmap bitmap, int rows)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int[] pixels = bitmap.Pixels;
            for (int top = 0; top < height; top += rows)
            {
                yield return ToRgba(pixels, width, top, Math.Min(rows, height - top));
            }
        }

        /// <summary>The whole bitmap as one strip of plain RGBA.</summary>
        public static byte[] WriteableBitmapsToPNGBytes(this WriteableBitmap bitmap)
        {
            return ToRgba(bitmap.Pixels, bitmap.PixelWidth, 0, bitmap.PixelHeight);
        }

        /// <summary>
        /// Writes a PNG of width by height from strips of PNG scanlines, in order from the top,
        /// and flushes the stream (left open). Rows missing at the end are transparent; rows
        /// beyond height are left out.
        /// </summary>
        public static void encode(IEnumerable<byte[]> alldatas, Stream destination, int parentpxwidth, int parentpxheight)
        {
            encodetostream(alldatas, destination, parentpxwidth, parentpxheight);
            destination.Flush();
        }

        /// <summary>As encode, without the flush.</summary>
        public static void encodetostream(IEnumerable<byte[]> alldatas, Stream destination, int parentpxwidth, int parentpxheight)
        {
            destination.Write(Signature, 0, Signature.Length);

            byte[] header = new byte[13];
            PutInt(header, 0, parentpxwidth);
            PutInt(header, 4, parentpxheight);
            header[8] = 8;  // bits per sample
            header[9] = 6;  // colour type: RGB with alpha
            header[10] = 0; // deflate
            header[11] = 0; // adaptive filtering
            header[12] = 0; // not interlaced
            WriteChunk(destination, "IHDR", header, 0, header.Length);

            int rowLength = parentpxwidth * 4 + 1;
            using (ChunkStream idat = new ChunkStream(destination, "IDAT"))
            {
                // zlib: a header (deflate, 32K window, default level), the deflate data, and the
                // Adler-32 of the uncompressed bytes.
                idat.WriteByte(0x78);
                idat.WriteByte(0x9c);
                uint adler = 1;
                int rowsWritten = 0;
                using (DeflateStream deflate = new DeflateStream(idat, CompressionMode.Compress, true))
                {
                    if (alldatas != null)
                    {
                        foreach (byte[] strip in alldatas)
                        {
                            if (strip == null)
                            {
                                continue;
                            }
                            int rows = Math.Min(strip.Length / rowLength, parentpxheight - rowsWritten);
                            if (rows <= 0)
                            {
                                continue;
                            }
                            int count = rows * rowLength;
                            deflate.Write(strip, 0, count);
                            adler = Adler32(adler, strip, 0, count);
                            rowsWritten += rows;
                        }
                    }
                    byte[] empty = new byte[rowLength];
                    for (; rowsWritten < parentpxheight; rowsWritten++)
                    {
                        deflate.Write(empty, 0, empty.Length);
                        adler = Adler32(adler, empty, 0, empty.Length);
                    }
                }
                byte[] sum = new byte[4];
                PutInt(sum, 0, (int)adler);
                idat.Write(sum, 0, 4);
            }
            WriteChunk(destination, "IEND", new byte[0], 0, 0);
        }

        /// <summary>Rows top .. top+rows-1 as PNG scanlines (filter byte 0, then RGBA).</summary>
        static byte[] ToScanlines(int[] pixels, int width, int top, int rows)
        {
            int rowLength = width * 4 + 1;
            byte[] buffer = new byte[rows * rowLength];
            for (int y = 0; y < rows; y++)
            {
                PutRow(pixels, width, top + y, buffer, y * rowLength + 1);
            }
            return buffer;
        }

        /// <summary>Rows top .. top+rows-1 as plain RGBA, with rows spare bytes at the end.</summary>
        static byte[] ToRgba(int[] pixels, int width, int top, int rows)
        {
            byte[] buffer = new byte[rows * (width * 4 + 1)];
            for (int y = 0; y < rows; y++)
            {
                PutRow(pixels, width, top + y, buffer, y * width * 4);
            }
            return buffer;
        }

        /// <summary>One row of premultiplied pixels as straight RGBA bytes.</summary>
        static void PutRow(int[] pixels, int width, int y, byte[] buffer, int offset)
        {
            int index = y * width;
            for (int x = 0; x < width; x++, offset += 4)
            {
                int p = pixels[index + x];
                int a = (p >> 24) & 0xff;
                if (a == 0)
                {
                    continue;
                }
                int r = (p >> 16) & 0xff, g = (p >> 8) & 0xff, b = p & 0xff;
                if (a != 0xff)
                {
                    r = Math.Min(255, (r * 255 + a / 2) / a);
                    g = Math.Min(255, (g * 255 + a / 2) / a);
                    b = Math.Min(255, (b * 255 + a / 2) / a);
                }
                buffer[offset] = (byte)r;
                buffer[offset + 1] = (byte)g;
                buffer[offset + 2] = (byte)b;
                buffer[offset + 3] = (byte)a;
            }
        }

        static void PutInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)((value >> 24) & 0xff);
            buffer[offset + 1] = (byte)((value >> 16) & 0xff);
            buffer[offset + 2] = (byte)((value >> 8) & 0xff);
            buffer[offset + 3] = (byte)(value & 0xff);
        }

        static uint Adler32(uint adler, byte[] data, int offset, int count)
        {
            uint a = adler & 0xffff, b = adler >> 16;
            while (count > 0)
            {
                // At most 5552 bytes between reductions keeps the sums within 32 bits.
                int n = Math.Min(count, 5552);
                count -= n;
                while (n-- > 0)
                {
                    a += data[offset++];
                    b += a;
                }
                a %= 65521;
                b %= 65521;
            }
            return (b << 16) | a;
        }

        static uint[] crcTable;

        static uint Crc32(uint crc, byte[] data, int offset, int count)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            for (int i = 0; i < count; i++)
            {
                crc = crcTable[(crc ^ data[offset + i]) & 0xff] ^ (crc >> 8);
            }
            return crc;
        }

        /// <summary>A chunk: its length, type, data and the CRC-32 of type and data.</summary>
        static void WriteChunk(Stream destination, string type, byte[] data, int offset, int count)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, count);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            destination.Write(head, 0, 8);
            destination.Write(data, offset, count);
            uint crc = Crc32(0xffffffff, head, 4, 4);
            crc = Crc32(crc, data, offset, count) ^ 0xffffffff;
            byte[] tail = new byte[4];
            PutInt(tail, 0, (int)crc);
            destination.Write(tail, 0, 4);
        }

        /// <summary>Cuts what is written to it into chunks of one type, 64 KB at most each.</summary>
        sealed class ChunkStream : Stream
        {
            readonly Stream destination;
            readonly string type;
            readonly byte[] buffer = new byte[65536];
            int length;

            public ChunkStream(Stream destination, string type)
            {
                this.destination = destination;
                this.type = type;
            }

            public override void Write(byte[] data, int offset, int count)
            {
                while (count > 0)
                {
                    int n = Math.Min(count, buffer.Length - length);
                    Buffer.BlockCopy(data, offset, buffer, length, n);
                    length += n;
                    offset += n;
                    count -= n;
                    if (length == buffer.Length)
                    {
                        Flush();
                    }
                }
            }

            public override void Flush()
            {
                if (length > 0)
                {
                    WriteChunk(destination, type, buffer, 0, length);
                    length = 0;
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Flush();
                }
                base.Dispose(disposing);
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override int Read(byte[] data, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }

        static IEnumerable<byte[]> ScanlineStrips(WriteableBitmap bitmap)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int[] pixels = bitmap.Pixels;
            for (int top = 0; top < height; top += StripRows)
            {
                yield return ToScanlines(pixels, width, top, Math.Min(StripRows, height - top));
            }
        }
    }
}

/*
 * Encodes a WriteableBitmap as an uncompressed 24-bit BMP. WriteBMP chooses a path by height.
 * Bitmaps up to 512 rows are turned into one byte buffer by pixelsToByteArray and written by
 * Encode. Taller ones are split through WriteableBitmapToPNGExtensions into byte chunks and
 * written by writestream. Both paths write a file header and a 40-byte info header through the two
 * Write overloads. They then hand the pixel bytes to writedata, which turns each four-byte RGBA
 * pixel into blue, green, red bytes, emits rows bottom first and pads each row with zeros.
 */
namespace System.Windows.Media.Imaging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using ImageTools.IO.Bmp;

    public static class WriteableBitmapToBMPExtensions
    {
        private const int MaxBlockSize = 65535;

        public static void WriteBMP(this WriteableBitmap bmp, Stream destination)
        {
            var pixelwidth = bmp.PixelWidth;
            var pixelheight = bmp.PixelHeight;

            // Bitmaps taller than 512 rows take the chunked path. The same 512 is passed as the
            // chunk parameter to SplitToPngByte.
            if (pixelheight > 512)
            {
                var allchunks = WriteableBitmapToPNGExtensions.SplitToPngByte(bmp, 512);
                encodetostream(allchunks, destination, pixelwidth, pixelheight);
                allchunks = null;
            }
            else
            {
                Encode(bmp, destination);
            }
        }

        public static void encodetostream(IEnumerable<byte[]> alldatas, Stream destination, int parentpxwidth, int parentpxheight)
        {
            writestream(alldatas, destination, parentpxwidth, parentpxheight);
        }

        /// <summary>
        /// Same as encodetostream, but it also flushes the destination stream after writestream has
        /// flushed its BinaryWriter.
        /// </summary>
        public static void encode(IEnumerable<byte[]> alldatas, Stream destination, int parentpxwidth, int parentpxheight)
        {
            writestream(alldatas, destination, parentpxwidth, parentpxheight);
            destination.Flush();
        }

        private static bool IsWritingUncompressed = false;
        private static bool IsWritingGamma = false;
        private static double Gamma = 2.2f;

        /// <summary>
        /// The BinaryWriter is flushed but not disposed, so the destination stream stays open for
        /// the caller.
        /// </summary>
        private static void writestream(IEnumerable<byte[]> alldatas, Stream destination, int parentpxwidth, int parentpxheight)
        {
            int amount = parentpxwidth;
            // BMP rows are padded to a multiple of four bytes. For width 3 a row is 9 bytes, 9 % 4
            // = 1, so 3 is added and amount becomes 6.
            var res = parentpxwidth * 3 % 4;
            if (res != 0)
            {
                amount += (4 - res);
            }
            var writer = new BinaryWriter(destination);

            var fileHeader = new BmpFileHeader();
            // 'M' << 8 plus 'B' is 0x4D42 (19778, as in Encode). Written little-endian, it puts B
            // then M at the start of the file.
            fileHeader.Type = ('M' << 8) + 'B';
            // Pixel data starts right after the headers: 3*4+2 = 14 bytes of file header plus the
            // 40-byte info header, 54 in all.
            fileHeader.Offset = 3 * 4 + 2 + 40;
            fileHeader.FileSize = fileHeader.Offset + parentpxheight * amount * 3;
            Write(writer, fileHeader);

            BmpInfoHeader info = new BmpInfoHeader();
            info.HeaderSize = 40;
            // A positive height marks the BMP as bottom-up, which is why chunks and rows are
            // written in reverse order.
            info.Height = parentpxheight;
            info.Width = parentpxwidth;
            info.BitsPerPixel = 24;
            info.Planes = 1;
            // RGB compression with ClrUsed 0 means raw pixels and no palette.
            info.Compression = BmpCompression.RGB;
            info.ImageSize = parentpxheight * amount * 3;
            info.ClrUsed = 0;
            info.ClrImportant = 0;
            Write(writer, info);

            WriteImage(writer, alldatas, parentpxwidth, parentpxheight);
            writer.Flush();
        }

        private static void WriteImage(BinaryWriter writer, IEnumerable<byte[]> alldatas, int parentpxwidth, int parentpxheight)
        {
            // Here amount is the padding byte count itself, unlike writestream, where it is the
            // width plus the padding.
            int amount = parentpxwidth * 3 % 4;
            int index = 0;
            if (amount != 0)
            {
                amount = 4 - amount;
            }
            // Chunks are walked from last to first so the bottom of the image is written first.
            // Count and ElementAt go through the sequence, so a lazy sequence is enumerated again
            // on each call.
            for (int z = alldatas.Count() - 1; z >= 0; z--)
            {
                var data = alldatas.ElementAt(z);
                index = writedata(writer, parentpxwidth, parentpxheight, amount, index, data);
            }
        }

        /// <summary>
        /// Expects the layout pixelsToByteArray makes: four bytes per pixel in R, G, B, A order and
        /// rows width*4 long, with one spare byte per row at the end of the buffer. The returned
        /// value is always 0.
        /// </summary>
        private static int writedata(BinaryWriter writer, int parentpxwidth, int parentpxheight, int amount, int index, byte[] data)
        {
            // The row count comes from that layout: width 3 and height 2 give 3*2*4+2 = 26 bytes,
            // and 26 / (4*3+1) = 2 rows.
            var rowlength = data.Length / (4 * parentpxwidth + 1);
            var skipmarker = 0;
            for (var y = rowlength - 1; y >= 0; y--)
            {
                for (var x = 0; x < parentpxwidth; x++)
                {
                    skipmarker = (y * parentpxwidth + x) * 4;
                    // Bytes 2, 1 and 0 of each pixel are blue, green and red, the order a 24-bit
                    // BMP stores. The alpha byte at offset 3 is dropped.
                    writer.Write(data[skipmarker + 2]);
                    writer.Write(data[skipmarker + 1]);
                    writer.Write(data[skipmarker]);
                }

                // Zero bytes pad each row out to a four-byte boundary.
                for (int i = 0; i < amount; i++)
                {
                    writer.Write((byte)0);
                }
            }
            return 0;
        }

        /// <summary>
        /// Fields go out in file-header order: type, size, reserved, offset.
        /// </summary>
        private static void Write(BinaryWriter writer, BmpFileHeader fileHeader)
        {
            writer.Write(fileHeader.Type);
            writer.Write(fileHeader.FileSize);
            writer.Write(fileHeader.Reserved);
            writer.Write(fileHeader.Offset);
        }

        private static void Write(BinaryWriter writer, BmpInfoHeader infoHeader)
        {
            writer.Write(infoHeader.HeaderSize);
            writer.Write(infoHeader.Width);
            writer.Write(infoHeader.Height);
            writer.Write(infoHeader.Planes);
            writer.Write(infoHeader.BitsPerPixel);
            writer.Write((int)infoHeader.Compression);
            writer.Write(infoHeader.ImageSize);
            writer.Write(infoHeader.XPelsPerMeter);
            writer.Write(infoHeader.YPelsPerMeter);
            writer.Write(infoHeader.ClrUsed);
            writer.Write(infoHeader.ClrImportant);
        }

        private static IEnumerable<byte[]> bmpstopngpixels(IEnumerable<WriteableBitmap> bmps)
        {
            foreach (var b in bmps)
            {
                yield return WriteableBitmapToPNGExtensions.WriteableBitmapsToPNGBytes(b);
            }
        }

        /// <summary>
        /// Path for bitmaps handled in one buffer. The headers carry the same values as in
        /// writestream, written as literals, and are followed by all pixels from
        /// WriteableBitmapsToBMPBytes.
        /// </summary>
        public static void Encode(WriteableBitmap image, Stream stream)
        {
            int amount = image.PixelWidth;
            var res = image.PixelWidth * 3 % 4;
            if (res != 0)
            {
                amount += (4 - res);
            }
            var writer = new BinaryWriter(stream);

            var fileHeader = new BmpFileHeader();
            fileHeader.Type = 19778;
            fileHeader.Offset = 54;
            fileHeader.FileSize = fileHeader.Offset + image.PixelHeight * amount * 3;
            Write(writer, fileHeader);

            BmpInfoHeader info = new BmpInfoHeader();
            info.HeaderSize = 40;
            info.Height = image.PixelHeight;
            info.Width = image.PixelWidth;
            info.BitsPerPixel = 24;
            info.Planes = 1;
            info.Compression = BmpCompression.RGB;
            info.ImageSize = image.PixelHeight * amount * 3;
            info.ClrUsed = 0;
            info.ClrImportant = 0;
            Write(writer, info);

            var data = image.WriteableBitmapsToBMPBytes();
            // amount minus the width is the padding byte count. Width 3 makes amount 6, so 3 zero
            // bytes follow each row.
            writedata(writer, image.PixelWidth, image.PixelHeight, amount - image.PixelWidth, 0, data);
            writer.Flush();
        }

        /// <summary>
        /// Converts the whole bitmap, starting at row 0, into the RGBA byte layout that writedata
        /// reads.
        /// </summary>
        public static byte[] WriteableBitmapsToBMPBytes(this WriteableBitmap image)
        {
            var width = image.PixelWidth;
            var height = image.PixelHeight;
            var result = pixelsToByteArray(image.Pixels, 0, width, height);
            image = null;
            return result;
        }

        private static byte[] pixelsToByteArray(int[] pixels, int skip, int pixelwidth, int pixelheight)
        {
            // Four bytes per pixel plus one spare byte per row. Pixels are stored at index*4, so
            // the spare bytes all sit at the end, and writedata relies on the total length to
            // count rows.
            var buffer = new byte[pixelwidth * pixelheight * 4 + pixelheight];
            int amount = pixelwidth * 4 + 1;
            for (var y = 0; y < pixelheight; y++)
            {
                for (var x = 0; x < pixelwidth; x++)
                {
                    int index = pixelwidth * (y + skip) + x;

                    int p = pixels[index];

                    // Each int is treated as premultiplied ARGB. Dividing a channel by alpha/255
                    // restores its straight value, e.g. red 64 at alpha 128 becomes 64 / 0.502 ≈
                    // 127.
                    byte a = (byte)((p >> 24) & 0xff);
                    float a_factor = a / 255f;
                    // Fully transparent pixels are skipped and stay zero in the buffer, so they
                    // come out black.
                    if (a_factor > 0)
                    {
                        byte r = (byte)(((p >> 16) & 0xff) / a_factor);
                        byte g = (byte)(((p >> 8) & 0xff) / a_factor);
                        byte b = (byte)(((p) & 0xff) / a_factor);
                        buffer[index * 4] = r;
                        buffer[index * 4 + 1] = g;
                        buffer[index * 4 + 2] = b;
                        buffer[index * 4 + 3] = a;
                    }
                }
            }
            return buffer;
        }

    }
}

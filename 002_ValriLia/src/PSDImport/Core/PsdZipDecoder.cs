/*
 * Inflates one ZIP-compressed channel plane and, for the prediction variant, undoes per-row delta
 * coding. DecodePlane first caps the inflated size, lets Inflate choose zlib or raw deflate from
 * the first two bytes, and then either trims the output to width×height or runs the row
 * accumulation. The accumulation accepts output with or without a 2-byte prefix per row. Sizes
 * that don't fit raise FormatException, while zero width or height return an empty array without
 * inflating.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// ZIP 通道压缩解码器（Photoshop Compression = 2 raw / 3 with prediction）。
    /// 兼容两种容器形式：ZLIB（0x78 头）与 Deflate 裸流，
    /// 二者通过自动识别 ZLIB 头选择对应的解压器。
    ///
    /// 解压后的数据布局：
    ///  - 未预测：width × height 字节，行优先；
    ///  - 有预测：<b>每行独立累加，列不串扰</b>。输出仍是 width×height。
    /// </summary>
    internal static class PsdZipDecoder
    {
        /// <summary>
        /// 解压单通道平面；prediction=true 时按行累加还原预测差值。
        /// </summary>
        public static byte[] DecodePlane(byte[] compressed, int width, int height, bool prediction)
        {
            // Zero or negative dimensions return before the compressed data is even checked.
            if (width <= 0 || height <= 0) return new byte[0];
            if (compressed == null || compressed.Length == 0)
                throw new FormatException("ZIP 通道压缩数据为空");

            // 解压输出上限：有预测时按含行首的最大布局，否则按 width*height
            long maxOutput = prediction ? (long)height * ((long)width + 2) : (long)width * height;
            // Example: 1000×1000 with prediction caps output at 1000×1002 = 1,002,000 bytes; data
            // beyond the cap is never inflated.
            if (maxOutput > int.MaxValue)
                throw new FormatException("ZIP 通道尺寸异常: " + width + "x" + height);

            byte[] raw = Inflate(compressed, (int)maxOutput);

            if (!prediction)
            {
                // 正常路径：解压尺寸应为 width*height；比预期大时
                // 截取前 width*height 字节。
                int expected = width * height;
                if (raw.Length < expected)
                    throw new FormatException("ZIP 解压尺寸不足: " + raw.Length + " < " + expected);
                // When the size matches exactly, the inflated array itself is returned, not a
                // copy.
                if (raw.Length == expected)
                    return raw;
                byte[] trimmed = new byte[expected];
                Buffer.BlockCopy(raw, 0, trimmed, 0, expected);
                return trimmed;
            }

            // --- prediction：按每行独立累加，输出 width×height ---
            const int bpp = 1; // 每样本 1 字节
            int stride = width * bpp;

            // 每行带 2 字节行首：输入 = H × (W + 2)
            int withHeaderExpected = height * (width + 2);
            // 无行首：输入 = H × W
            int strideExpected = stride * height;

            byte[] decoded = new byte[stride * height];

            // The headered layout is tried first, so any output at least H×(W+2) bytes long is
            // read as headered, even though it would also fit the plain layout.
            if (raw.Length >= withHeaderExpected)
            {
                // 含 2 字节行首
                for (int y = 0; y < height; y++)
                {
                    int srcRow = y * (width + 2) + 2; // 前 2 字节丢弃
                    int dstRow = y * stride;
                    // The sum restarts at 0 on each row, so nothing carries between rows, and the
                    // byte cast wraps it. Example: deltas 10, 5, 250 decode to 10, 15, 9 (265 mod
                    // 256).
                    int seed = 0;
                    for (int x = 0; x < width; x++)
                    {
                        seed += raw[srcRow + x];
                        decoded[dstRow + x] = (byte)seed;
                    }
                }
                return decoded;
            }
            // Output shorter than the headered size but at least W×H is read with no row prefix.
            if (raw.Length >= strideExpected)
            {
                // 无行首，逐行累加
                for (int y = 0; y < height; y++)
                {
                    int srcRow = y * stride;
                    int dstRow = y * stride;
                    int seed = 0;
                    for (int x = 0; x < width; x++)
                    {
                        seed += raw[srcRow + x];
                        decoded[dstRow + x] = (byte)seed;
                    }
                }
                return decoded;
            }

            throw new FormatException("ZIP 预测解压尺寸异常: " + raw.Length
                + "（预期 " + withHeaderExpected + " 或 " + strideExpected + "）");
        }

        /// <summary>
        /// 解压数据：按 ZLIB 头自动选择 ZLIB 或裸 Deflate 解压，最多输出 <paramref name="maxLength"/> 字节。
        /// </summary>
        private static byte[] Inflate(byte[] compressed, int maxLength)
        {
            // zlib header test from RFC 1950: compression method 8 in the low nibble, a first byte
            // below 0x80, and the two bytes as a big-endian number divisible by 31. Example: 0x78
            // 0x9C gives 30876 = 31×996.
            bool isZlib = compressed.Length >= 2 &&
                          (compressed[0] & 0xF) == 8 &&
                          compressed[0] < 0x80
                          && (((compressed[0] << 8) | compressed[1]) % 31) == 0;

            // Data that fails the test goes to a SharpZipLib Inflater built with noHeader true,
            // which reads bare deflate.
            using (var src = new MemoryStream(compressed))
            using (var inflater = isZlib
                    ? (Stream)new InflaterInputStream(src)
                    : (Stream)new InflaterInputStream(src, new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(true)))
            using (var dst = new MemoryStream((int)Math.Min((long)compressed.Length * 3 + 64, (long)maxLength)))
            {
                // The initial capacity guess of 3×input+64, capped at maxLength, only sizes the
                // buffer. Reading stops at maxLength or the end of the stream, and each read asks
                // only for the room that is left, so output never exceeds maxLength.
                byte[] buf = new byte[8192];
                int r;
                while (dst.Length < maxLength
                       && (r = inflater.Read(buf, 0, (int)Math.Min((long)buf.Length, maxLength - dst.Length))) > 0)
                    dst.Write(buf, 0, r);
                return dst.ToArray();
            }
        }
    }
}

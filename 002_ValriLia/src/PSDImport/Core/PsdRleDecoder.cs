/*
 * Decodes PackBits-compressed channel planes into width×height byte arrays, and can thin a decoded
 * plane by a step. DecodeRow does the per-row work for both the whole-buffer path (DecodePlane)
 * and the streaming path (DecodePlaneFromStream); the two differ only in where each row's
 * compressed bytes come from, and both take per-row compressed lengths from rowLens. Truncated
 * input raises FormatException. DownsamplePlane keeps one sample per step×step block, matching
 * PsdLayer.PixelW and PixelH.
 */
using System;
using System.IO;

namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// Adobe PackBits（RLE）解码器。支持从完整字节数组或逐行流两种模式解码。
    /// 逐行流模式只保留单行压缩数据，显著减少超大层的 GC 堆压力。
    /// </summary>
    internal static class PsdRleDecoder
    {
        /// <summary>
        /// 解码单行 PackBits 数据。从 <paramref name="src"/>[<paramref name="srcOffset"/>] 读取，
        /// 解码写入 <paramref name="dst"/>[<paramref name="dstOffset"/>]，返回消费的源字节数。
        /// </summary>
        public static int DecodeRow(byte[] src, int srcOffset, byte[] dst, int dstOffset, int expectedCount)
        {
            // Decoding stops once expectedCount bytes are written, and every run is cut to the
            // remaining count, so extra codes in a row never write past the row's end in dst.
            int pos = srcOffset;
            int outPos = dstOffset;
            int remaining = expectedCount;

            while (remaining > 0)
            {
                if (pos >= src.Length)
                    throw new FormatException("PackBits 行数据不完整");

                byte r = src[pos++];

                // Header 0–127 is a literal run. Example: r=2 copies the next 3 bytes.
                if (r <= 127)
                {
                    // 字面量：复制 r+1 字节（最大 128）
                    int count = r + 1;
                    if (count > remaining) count = remaining;
                    if (pos + count > src.Length)
                        throw new FormatException("PackBits 字面量数据不完整");
                    Buffer.BlockCopy(src, pos, dst, outPos, count);
                    pos += count;
                    outPos += count;
                    remaining -= count;
                }
                else if (r >= 129)
                {
                    // 重复：下一字节重复 (257-r) 次（最大 128）
                    int count = 257 - r;
                    // Example: r=0xFE (254) repeats the next byte 257-254 = 3 times.
                    if (count > remaining) count = remaining;
                    if (pos >= src.Length)
                        throw new FormatException("PackBits 重复数据不完整");
                    byte value = src[pos++];
                    for (int k = 0; k < count; k++)
                        dst[outPos++] = value;
                    remaining -= count;
                }
                // r == 128: no-op (skip)
            }

            // The consumed count can be smaller than the row's stored length when trailing codes
            // were not needed.
            return pos - srcOffset;
        }

        /// <summary>
        /// 从完整压缩字节数组解码整个通道平面。
        /// <paramref name="rowLens"/> 提供每行的压缩长度。
        /// </summary>
        public static byte[] DecodePlane(byte[] src, ushort[] rowLens, int width, int height)
        {
            var dst = new byte[width * height];
            int srcPos = 0;
            for (int r = 0; r < height; r++)
            {
                int compLen = rowLens[r];
                // The return value is not used; each row starts at the running sum of rowLens, so
                // row boundaries come from the table, not from where decoding stopped.
                DecodeRow(src, srcPos, dst, r * width, width);
                srcPos += compLen;
            }
            return dst;
        }

        /// <summary>
        /// 从流逐行读取 + 解码整个通道平面。
        /// 每行读到缓冲区后立即解码，压缩数据不在堆中累积，
        /// 将超大层（>100MB）的 GC 堆压力从 O(压缩大小) 降到 O(最大单行大小)。
        /// </summary>
        public static byte[] DecodePlaneFromStream(Stream stream, ushort[] rowLens, int width, int height)
        {
            var dst = new byte[width * height];

            // 找出最大行压缩长度以分配读取缓冲
            int maxLen = 0;
            // The read buffer is sized once to the longest row, at least 16 bytes, and reused for
            // every row.
            for (int r = 0; r < height; r++)
                if (rowLens[r] > maxLen) maxLen = rowLens[r];
            if (maxLen < 16) maxLen = 16; // 最小缓冲长度

            // 重用避免每行分配
            var rowBuf = new byte[maxLen];

            for (int r = 0; r < height; r++)
            {
                int compLen = rowLens[r];
                if (compLen > rowBuf.Length)
                    rowBuf = new byte[compLen];

                int total = 0;
                // Stream.Read may return fewer bytes than asked, so the loop reads the whole row;
                // this keeps the stream at the next row's start even when DecodeRow uses fewer
                // bytes.
                while (total < compLen)
                {
                    int read = stream.Read(rowBuf, total, compLen - total);
                    if (read <= 0)
                        throw new FormatException("PackBits 通道数据不完整（流提前结束）");
                    total += read;
                }
                DecodeRow(rowBuf, 0, dst, r * width, width);
            }

            return dst;
        }

        /// <summary>
        /// 对解码后的单通道平面按步长下采样。
        /// step=1 返回原始数组；step>1 返回新数组（像素数减少 step²）。
        /// </summary>
        public static byte[] DownsamplePlane(byte[] src, int width, int height, int step)
        {
            // Step 1 or less, or an empty size, returns the same array rather than a copy.
            if (step <= 1 || width <= 0 || height <= 0) return src;
            // Example: width 5 and step 2 give dw=3, taking columns 0, 2 and 4 of rows 0, 2 and 4
            // with no averaging.
            int dw = (width + step - 1) / step;
            int dh = (height + step - 1) / step;
            var dst = new byte[dw * dh];
            for (int dyi = 0; dyi < dh; dyi++)
            {
                int srcRow = dyi * step * width;
                int dstRow = dyi * dw;
                for (int dxi = 0; dxi < dw; dxi++)
                    dst[dstRow + dxi] = src[srcRow + dxi * step];
            }
            return dst;
        }
    }
}

/*
 * Reads a PSD stream in strict file order and fills a PsdDocument with header fields, DPI, raw
 * pattern and text data, layer records and the positions of each layer channel's pixel data. Parse
 * creates one big-endian reader and passes it through the section methods. Each section method
 * leaves the reader at the exact end of its section, so the next one starts correctly even when it
 * stops early on bad data. Layer records are read first and channel data second, because channel
 * lengths are known only from the records. The flattened preview is decoded last, and any failure
 * there only clears CompositePixels.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// PSD 文件解析器。按 Adobe PSD 文件格式规范逐段解析：文件头 → 颜色模式数据 →
    /// 图像资源段 → 图层与蒙版信息段 → 合并预览图像数据段。
    /// 图层通道只记录压缩方式与数据位置，合并预览图于最后尝试解码为 ARGB 像素。
    /// </summary>
    internal static class PsdFileParser
    {
        /// <summary>
        /// Image resource IDs that ParseImageResources extracts; every other resource ID is
        /// skipped.
        /// </summary>
        private const short ResourceResolutionInfo = 1005;
        private const short ResourcePatterns = 1036;

        // 这些附加信息块的数据按 4 字节对齐
        private static readonly HashSet<string> FourByteKeys = new HashSet<string>
        {
            "luni", "lsct"
        };

        public static PsdDocument Parse(Stream stream)
        {
            // The sections have no index, so the five calls below must run in this order on the
            // one shared reader.
            using (var r = new PsdBigEndianReader(stream))
            {
                var doc = new PsdDocument();
                ParseHeader(r, doc);
                SkipColorModeData(r);
                ParseImageResources(r, doc);
                ParseLayerAndMaskInfo(r, doc);
                ParseImageData(r, doc);
                return doc;
            }
        }

        /// <summary>26 字节文件头：签名/版本、通道数、尺寸、8BPC、颜色模式。只支持 PSD（ver=1）</summary>
        private static void ParseHeader(PsdBigEndianReader r, PsdDocument doc)
        {
            string sig = r.ReadSignature();
            // The first four bytes must spell 8BPS, or the stream is rejected before any other
            // field is read.
            if (sig != "8BPS") throw new FormatException("不是有效的 PSD 文件（签名错误）");
            short version = r.ReadInt16();
            // Version 2 gets its own message so that PSB files are told apart from corrupt version
            // numbers.
            if (version == 2) throw new NotSupportedException("PSB（大型文档格式）暂不支持，请在 PS 中另存为 PSD");
            if (version != 1) throw new NotSupportedException("未知的 PSD 版本: " + version);

            // Skipping these six bytes keeps the following fields aligned; their values are not
            // checked.
            r.Skip(6); // 保留字节，必须为 0
            doc.ChannelCount = r.ReadInt16();
            doc.Height = r.ReadInt32();
            doc.Width = r.ReadInt32();
            doc.Depth = r.ReadInt16();
            doc.ColorMode = (PsdColorMode)r.ReadInt16();

            // Each side must be between 1 and 30000, so w*h later stays within int range (at most
            // 900,000,000).
            if (doc.Width <= 0 || doc.Height <= 0 || doc.Width > 30000 || doc.Height > 30000)
                throw new FormatException("PSD 画布尺寸异常: " + doc.Width + "x" + doc.Height);
            if (doc.Depth != 8)
                throw new NotSupportedException("仅支持 8 位/通道的 PSD（当前 " + doc.Depth + " 位）");
            // Only RGB, grayscale and CMYK at 8 bits per channel get past this point, and
            // PsdPixelCombiner receives only these modes.
            if (doc.ColorMode != PsdColorMode.Rgb && doc.ColorMode != PsdColorMode.Grayscale && doc.ColorMode != PsdColorMode.Cmyk)
                throw new NotSupportedException("不支持的颜色模式: " + doc.ColorMode);
        }

        private static void SkipColorModeData(PsdBigEndianReader r)
        {
            // A zero or negative length means there is no color mode data to skip.
            int len = r.ReadInt32();
            if (len > 0) r.Skip(len);
        }

        /// <summary>图像资源段：提取分辨率信息（DPI）与旧式图案资源，其余资源跳过</summary>
        private static void ParseImageResources(PsdBigEndianReader r, PsdDocument doc)
        {
            int len = r.ReadInt32();
            // The end offset is fixed up front so that the Seek after the loop lands here however
            // the loop exits.
            long end = r.Position + len;
            // Each resource header needs at least 12 bytes: signature 4, ID 2, minimal name 2,
            // length 4.
            while (r.Position + 12 <= end)
            {
                string sig = r.ReadSignature();
                // 兼容 '8B64' 资源头：其余字段布局与 8BIM 一致
                if (sig != "8BIM" && sig != "8B64") break;
                short id = r.ReadInt16();
                // The resource name is read only to advance past it, and it is padded to an even
                // total size.
                r.ReadPascalString(2);
                int dataLen = r.ReadInt32();
                // A negative or overrunning length stops the scan, and the Seek below still moves
                // to the section end.
                if (dataLen < 0 || r.Position + dataLen > end) break;
                if (id == ResourceResolutionInfo && dataLen >= 16)
                {
                    uint hx = r.ReadUInt32(); // 水平分辨率，16.16 定点
                    // The value is 16.16 fixed point, so 72 DPI is stored as 4718592 and 4718592 /
                    // 65536 gives 72.0.
                    doc.Dpi = Math.Round(hx / 65536.0, 2);
                    // The 4 bytes already read are subtracted, so the rest of the 16-plus byte
                    // block is skipped.
                    r.Skip(dataLen - 4);
                }
                else if (id == ResourcePatterns && dataLen > 0)
                {
                    // 旧式图案资源：保留原始数据
                    doc.PatternResources.Add(r.ReadBytes(dataLen));
                }
                else
                {
                    r.Skip(dataLen);
                }
                // Resource data is padded to an even length, so a 7-byte payload is followed by
                // one pad byte.
                if (dataLen % 2 == 1) r.Skip(1);
            }
            r.Seek(end);
        }

        /// <summary>图层与蒙版信息段：逐个读图层记录，再定位图层位图数据，最后抽取附加信息块中的图案与文字原始数据</summary>
        private static void ParseLayerAndMaskInfo(PsdBigEndianReader r, PsdDocument doc)
        {
            // The section length is read unsigned, and sectionEnd bounds every later read in this
            // section.
            uint totalLen = r.ReadUInt32();
            long sectionEnd = r.Position + totalLen;

            int layerInfoLen = r.ReadInt32();
            // With no layer info the whole section is skipped and doc.Layers keeps its default
            // value.
            if (layerInfoLen <= 0)
            {
                r.Seek(sectionEnd);
                return;
            }

            long layerInfoEnd = r.Position + layerInfoLen;
            int count = r.ReadInt16();
            // A negative count is used by its absolute value, so -3 means 3 layers.
            if (count < 0) count = -count; // 数值为负时取绝对值为图层数量
            if (count > 10000) throw new FormatException("图层数量异常: " + count);

            var layers = new List<PsdLayer>(count);
            for (int i = 0; i < count; i++)
            {
                layers.Add(ParseLayerRecord(r));
            }
            // Layers are assigned before channel data is parsed, and the same objects are then
            // filled in place.
            doc.Layers = layers;

            // 各图层的通道数据按记录顺序紧随图层记录之后
            foreach (var layer in layers)
            {
                // Channel data for all layers follows the last record, in record order, and is
                // consumed in that order.
                ParseLayerChannelData(r, layer);
            }
            // Seeking to layerInfoEnd skips any padding after the last channel's data.
            r.Seek(layerInfoEnd);

            // --- 全局图层蒙版信息：开头不是块签名时按长度跳过 ---
            if (r.Position + 4 <= sectionEnd)
            {
                long sigPos = r.Position;
                string firstSig = r.ReadSignature();
                // The four bytes are only peeked; the position is restored so they can be read
                // again as a length or a block signature.
                r.Seek(sigPos);
                if (firstSig != "8BIM" && firstSig != "8B64")
                {
                    // A non-signature start is read as the global mask info length and skipped
                    // only when it fits within the section.
                    int maskInfoLen = r.ReadInt32();
                    if (maskInfoLen > 0 && r.Position + maskInfoLen <= sectionEnd)
                    {
                        r.Skip(maskInfoLen);
                    }
                }
            }

            // --- 附加信息块：仅抽取原始数据 ---
            while (r.Position + 12 <= sectionEnd)
            {
                long blockStart = r.Position;
                string bsig = r.ReadSignature();
                // 兼容 '8B64' 附加块头（其余字段布局一致）
                if (bsig != "8BIM" && bsig != "8B64") break;
                string key = r.ReadSignature();
                int dataLen = r.ReadInt32();
                // A bad length stops the block scan, and the Seek at the end still restores
                // section alignment.
                if (dataLen < 0 || r.Position + dataLen > sectionEnd) break;

                if (key == "Patt" || key == "Pat2" || key == "Pat3")
                {
                    // 图案附加块：保留原始数据
                    doc.PatternResources.Add(r.ReadBytes(dataLen));
                }
                else if (key == "Txt2")
                {
                    // Only the first Txt2 block is kept, and later ones are skipped.
                    if (doc.Txt2Data == null) doc.Txt2Data = r.ReadBytes(dataLen);
                    else r.Skip(dataLen);
                }
                else
                {
                    r.Skip(dataLen);
                }

                // Payloads are padded to 4 bytes, so dataLen 5 skips 3 and dataLen 8 skips 0.
                r.Skip((4 - (dataLen % 4)) % 4); // 数据长度按 4 字节对齐
                // The loop ends if the position has not moved past the block start.
                if (r.Position <= blockStart) break;
            }

            r.Seek(sectionEnd);
        }

        /// <summary>读取单个图层记录（不含通道位图数据）</summary>
        private static PsdLayer ParseLayerRecord(PsdBigEndianReader r)
        {
            var layer = new PsdLayer();
            layer.Top = r.ReadInt32();
            layer.Left = r.ReadInt32();
            layer.Bottom = r.ReadInt32();
            layer.Right = r.ReadInt32();
            // A record with Bottom above Top, or Right left of Left, is collapsed to zero size, so
            // Top 10 and Bottom 5 gives Bottom 10.
            if (layer.W < 0 || layer.H < 0)
            {
                // 非法/空矩形：按空图层处理（宽高取零）
                layer.Bottom = layer.Top;
                layer.Right = layer.Left;
            }

            int channelCount = r.ReadInt16();
            // At most 56 channels are allowed, and IDs and lengths are held until the record has
            // been read in full.
            if (channelCount < 0 || channelCount > 56) throw new FormatException("图层通道数异常: " + channelCount);
            var ids = new int[channelCount];
            var lens = new int[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                ids[i] = r.ReadInt16();
                lens[i] = r.ReadInt32();
            }

            string blendSig = r.ReadSignature();
            if (blendSig != "8BIM") throw new FormatException("图层混合模式签名错误: " + blendSig);
            layer.BlendModeKey = r.ReadSignature();
            layer.Opacity = r.ReadByte();
            layer.Clipping = r.ReadByte();
            byte flags = r.ReadByte();
            r.ReadByte(); // filler
            // Flag bit 1 set marks the layer hidden, and bit 0 set marks it as the background.
            layer.Visible = (flags & 2) == 0;
            layer.IsBackground = (flags & 1) != 0;

            int extraLen = r.ReadInt32();
            // extraEnd bounds the mask, blending ranges, name and tagged blocks that follow in
            // this record.
            long extraEnd = r.Position + extraLen;

            int maskDataLen = r.ReadInt32();
            // Lengths of 20 up to 35 carry one mask rectangle plus its color and flags, and 36 or
            // more add the real mask fields.
            if (maskDataLen >= 20)
            {
                layer.HasMask = true;
                layer.MaskTop = r.ReadInt32();
                layer.MaskLeft = r.ReadInt32();
                layer.MaskBottom = r.ReadInt32();
                layer.MaskRight = r.ReadInt32();
                layer.MaskDefaultColor = r.ReadByte();
                layer.MaskFlags = r.ReadByte();
                if (maskDataLen >= 36)
                {
                    // 真实用户蒙版：标志、默认色与矩形
                    layer.HasRealMask = true;
                    layer.RealMaskFlags = r.ReadByte();
                    layer.RealMaskDefaultColor = r.ReadByte();
                    layer.RealMaskTop = r.ReadInt32();
                    layer.RealMaskLeft = r.ReadInt32();
                    layer.RealMaskBottom = r.ReadInt32();
                    layer.RealMaskRight = r.ReadInt32();
                    // The real mask path reads 18 + 2 + 16 = 36 bytes, so a length of 40 skips 4.
                    int skip = maskDataLen - 36;
                    if (skip > 0) r.Skip(skip);
                }
                else
                {
                    // With 20 bytes, 18 are read and the 2 remaining bytes are skipped.
                    int skip = maskDataLen - 18; // 4 矩形 + 1 色 + 1 标志 = 18
                    if (skip > 0) r.Skip(skip);
                }
            }
            else if (maskDataLen > 0)
            {
                r.Skip(maskDataLen);
            }

            int blendingRangesLen = r.ReadInt32();
            if (blendingRangesLen > 0) r.Skip(blendingRangesLen);

            // The layer name is a Pascal string padded to a multiple of 4 bytes.
            layer.PascalName = r.ReadPascalString(4);
            layer.Name = layer.PascalName;

            // 额外图层信息段中以 8BIM/8B64 开头的块逐个记录原始数据；遇到非块头时尝试寻找下一个块头
            while (r.Position + 12 <= extraEnd)
            {
                string bsig = r.ReadSignature();
                if (bsig != "8BIM" && bsig != "8B64")
                {
                    // The four non-signature bytes are stepped back over so the resync search
                    // starts at the same offset.
                    r.Seek(r.Position - 4);
                    if (!TryResync(r, extraEnd)) break;
                    continue; // TryResync 已定位到下一个块头，跳过下方的块收录
                }
                string key = r.ReadSignature();
                int dataLen = r.ReadInt32();
                if (dataLen < 0 || r.Position + dataLen > extraEnd) break;
                var tag = new PsdTagBlock();
                tag.Key = key;
                // DataOffset holds the stream position of the payload, and Data is a copy of the
                // payload bytes.
                tag.DataOffset = r.Position;
                tag.Data = r.ReadBytes(dataLen);
                layer.TaggedBlocks.Add(tag);
                // 块载荷对齐：luni/lsct 按 4 字节，其余按 2 字节
                int align = FourByteKeys.Contains(key) ? 4 : 2;
                // luni with dataLen 5 pads (4-1)%4 = 3 bytes, while another key with dataLen 5
                // pads 1 byte.
                int padded = (align - dataLen % align) % align;
                long next = r.Position + padded;
                if (next > extraEnd) break;
                r.Seek(next);
            }

            // Seeking to extraEnd puts the reader at the next record even if the tagged-block loop
            // stopped early.
            r.Seek(extraEnd);

            for (int i = 0; i < channelCount; i++)
            {
                var ch = new PsdChannel();
                ch.Id = ids[i];
                // PendingLength carries the length from the record until ParseLayerChannelData
                // reads the channel data.
                ch.PendingLength = lens[i];
                layer.Channels.Add(ch);
            }

            return layer;
        }

        /// <summary>块头未对齐时的恢复：在额外信息段内逐偏移（&lt;=3）寻找下一个 8BIM 块头，
        /// 找到则定位到该处返回 true，否则回到原位置返回 false</summary>
        private static bool TryResync(PsdBigEndianReader r, long extraEnd)
        {
            long pos = r.Position;
            // Offsets 0 through 3 from the current position are tested, and only an exact 8BIM
            // signature counts as a match.
            for (int d = 0; d <= 3; d++)
            {
                if (pos + d + 4 > extraEnd) break;
                r.Seek(pos + d);
                if (r.Position + 4 <= extraEnd)
                {
                    var sig = r.ReadBytes(4);
                    r.Seek(pos + d);
                    // The bytes are compared to the characters of 8BIM, so an 8B64 header is not
                    // found here.
                    if (sig[0] == '8' && sig[1] == 'B' && sig[2] == 'I' && sig[3] == 'M')
                    {
                        r.Seek(pos + d);
                        return true;
                    }
                }
            }
            r.Seek(pos);
            return false;
        }

        /// <summary>定位图层各通道的位图数据（RAW/RLE/ZIP），记录压缩方式、行长度与数据偏移</summary>
        private static void ParseLayerChannelData(PsdBigEndianReader r, PsdLayer layer)
        {
            foreach (var ch in layer.Channels)
            {
                if (ch.Id == -2)
                {
                    // Channel -2 takes its size from the first mask rectangle, and negative sizes
                    // are clamped to 0.
                    ch.Width = Math.Max(0, layer.MaskRight - layer.MaskLeft);
                    ch.Height = Math.Max(0, layer.MaskBottom - layer.MaskTop);
                }
                else if (ch.Id == -3 && layer.HasRealMask)
                {
                    ch.Width = Math.Max(0, layer.RealMaskRight - layer.RealMaskLeft);
                    ch.Height = Math.Max(0, layer.RealMaskBottom - layer.RealMaskTop);
                }
                else
                {
                    ch.Width = layer.W;
                    ch.Height = layer.H;
                }

                short compression = r.ReadInt16();
                // The recorded length includes the 2-byte compression field, so a length of 1002
                // leaves 1000 data bytes.
                int dataLen = ch.PendingLength - 2;
                if (dataLen < 0) dataLen = 0;
                ch.Compression = compression;

                // An empty channel keeps no data position, and any bytes it has are skipped to
                // stay aligned.
                if (ch.Width == 0 || ch.Height == 0 || dataLen <= 0)
                {
                    if (dataLen > 0) r.Skip(dataLen);
                    ch.IsEmpty = true;
                    ch.Data = new byte[0];
                    continue;
                }

                switch (compression)
                {
                    case 0:
                        ch.DataOffset = r.Position;
                        r.Skip(dataLen);
                        break;
                    case 1:
                        // The RLE row table has 2 bytes per row, so 100 rows need 200 bytes and
                        // leave 800 packed bytes out of 1000.
                        if ((long)ch.Height * 2 > dataLen)
                            throw new FormatException("图层通道 RLE 行长度表超出数据长度: " + ch.Height);
                        var rl = new ushort[ch.Height];
                        for (int i = 0; i < ch.Height; i++)
                        {
                            rl[i] = r.ReadUInt16();
                        }
                        // Row lengths and the offset of the packed data are stored for later
                        // decoding; the data itself is skipped.
                        ch.RowLens = rl;
                        ch.DataOffset = r.Position;
                        int packedLen = dataLen - ch.Height * 2;
                        if (packedLen < 0) packedLen = 0;
                        r.Skip(packedLen);
                        break;
                    case 2:
                    case 3:
                        // ZIP 压缩图层数据：只记录编码流位置
                        ch.DataOffset = r.Position;
                        r.Skip(dataLen);
                        break;
                    default:
                        // An unknown compression code throws and stops the whole parse, unlike
                        // errors in the preview below.
                        throw new NotSupportedException("图层通道压缩方式 " + compression + " 暂不支持");
                }
            }
        }

        /// <summary>合并预览图像数据段（最后一段）：未压缩或 RLE 则解码为 ARGB 像素，其余压缩方式不解码</summary>
        private static void ParseImageData(PsdBigEndianReader r, PsdDocument doc)
        {
            // Every exception in this section is caught, so a broken preview never discards layers
            // already parsed.
            try
            {
                short compression = r.ReadInt16();
                int w = doc.Width;
                int h = doc.Height;
                // A channel count outside 1 to 56 leaves no preview at all.
                if (doc.ChannelCount < 1 || doc.ChannelCount > 56)
                {
                    doc.CompositePixels = null;
                    return;
                }
                var planes = new byte[doc.ChannelCount][];

                if (compression == 0)
                {
                    for (int c = 0; c < doc.ChannelCount; c++)
                    {
                        // Raw data stores each channel as a full plane of w*h bytes, one channel
                        // after another.
                        planes[c] = r.ReadBytes(w * h);
                    }
                }
                else if (compression == 1)
                {
                    // In RLE mode the row tables of all channels come first, followed by each
                    // channel's packed data in order.
                    var rowLens = new ushort[doc.ChannelCount][];
                    for (int c = 0; c < doc.ChannelCount; c++)
                    {
                        rowLens[c] = new ushort[h];
                        for (int i = 0; i < h; i++)
                        {
                            rowLens[c][i] = r.ReadUInt16();
                        }
                    }
                    for (int c = 0; c < doc.ChannelCount; c++)
                    {
                        long sum = 0;
                        for (int i = 0; i < h; i++) sum += rowLens[c][i];
                        // The packed size of a channel is the sum of its row lengths, so rows of
                        // 10, 12 and 8 read 30 bytes.
                        byte[] packed = r.ReadBytes((int)sum);
                        planes[c] = PsdRleDecoder.DecodePlane(packed, rowLens[c], w, h);
                    }
                }
                else
                {
                    // For ZIP previews this returns without assigning CompositePixels.
                    return; // ZIP 合并图暂不解码
                }

                // The planes are interleaved into one ARGB value per pixel, according to the color
                // mode.
                doc.CompositePixels = PsdPixelCombiner.PlanesToArgb(planes, doc.ColorMode, w * h);
            }
            catch (Exception)
            {
                // 合并预览图解码失败不影响图层读取
                doc.CompositePixels = null;
            }
        }
    }
}

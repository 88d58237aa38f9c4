/*
 * Decodes embedded pattern images from pattern resource blocks into tileable bitmaps keyed by id.
 * Resolve splits each block into length-prefixed segments padded to 4-byte boundaries and passes
 * each segment to ParsePattern. ParsePattern reads the pattern header and a chain of channel
 * planes, which are raw or RLE-decoded through DecodeRle. It then packs the first planes into ARGB
 * pixels of a WriteableBitmap, opaque unless an alpha plane follows. Only version-1 grayscale or
 * RGB patterns with 8-bit channels are built; anything else gives null and is dropped. An
 * exception stops only the block it occurs in, and patterns already taken from that block stay in
 * the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using ValriLia.PSDImport.Core;
namespace ValriLia.PSDImport.Tags {
    /// <summary>内嵌图案的解码结果：可平铺的小块像素（8bit + 透明度）。</summary>
    internal sealed class PsdPattern {
        /// <summary>
        /// Read as a Pascal string; Resolve uses it as the dictionary key.
        /// </summary>
        public string Id;
        public string Name;
        /// <summary>
        /// Width and Height are the size the planes were decoded at, after the header size has
        /// overridden the rectangle.
        /// </summary>
        public int Width;
        public int Height;
        /// <summary>
        /// Pixels hold the stored channel values next to alpha.
        /// </summary>
        public WriteableBitmap Bmp;
    }

    /// <summary>从图案资源块解析出内嵌图案表（按 id 索引），重复 id 取先到的。</summary>
    internal static class PatternResolver {
        /// <summary>
        /// A null list gives an empty map.
        /// </summary>
        public static Dictionary<string, PsdPattern> Resolve(List<byte[]> blocks) {
            Dictionary<string, PsdPattern> outMap = new Dictionary<string, PsdPattern>();
            if (blocks == null) return outMap;
            foreach (byte[] blk in blocks) {
                try {
                    using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(blk))) {
                        while (r.Position + 4 <= blk.Length) {
                            int len = r.ReadInt32();
                            // A non-positive length, or one that runs past the block, ends this
                            // block.
                            if (len <= 0 || r.Position + len > blk.Length) break;
                            byte[] seg = r.ReadBytes(len);
                            PsdPattern p = ParsePattern(seg);
                            if (p != null && !outMap.ContainsKey(p.Id)) outMap.Add(p.Id, p);
                            // Example: len=10 skips 2 bytes, and len=12 skips none.
                            r.Skip((4 - len % 4) % 4);   // 每段按 4 字节对齐
                        }
                    }
                } catch (Exception ex) {
                    PsdImportLog.Info("警告: 图案块解析跳过（" + ex.Message + "）");
                }
            }
            return outMap;
        }

        /// <summary>解析一段 Pattern 数据（版本 1，灰度或 RGB，8 位通道，RAW 或 RLE）。</summary>
        private static PsdPattern ParsePattern(byte[] data) {
            using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(data))) {
                uint version = r.ReadUInt32();   // 必须 = 1
                if (version != 1u) return null;
                uint imageMode = r.ReadUInt32(); // 1=Gray 2=Indexed 3=RGB

                // Modes other than 1 and 3 reach the final return null.
                if (imageMode == 1u || imageMode == 3u) {
                    int totalH = r.ReadInt16();              // 尺寸：先垂直后水平
                    int totalW = r.ReadInt16();
                    // The name is a Unicode string and the id a length-prefixed byte string.
                    string name = r.ReadUnicodeString();
                    string idStr = ReadPascalAscii(r);
                    if (imageMode == 2u) return null;
                    // 子段链
                    uint submode = r.ReadUInt32();
                    if (submode != 3u) return null;       // 必须 = 3
                    int segLen = r.ReadInt32();
                    // segEnd bounds every channel read below.
                    if (segLen <= 0 || r.Position + segLen > data.Length) return null;
                    long segEnd = r.Position + segLen;
                    long top = r.ReadUInt32();             // 矩形：上、左、下、右
                    long left = r.ReadUInt32();
                    long bottom = r.ReadUInt32();
                    long right = r.ReadUInt32();
                    int ph = (int)(bottom - top);
                    int pw = (int)(right - left);
                    // Each side must be 1..8192.
                    if (ph <= 0 || pw <= 0 || ph > 8192 || pw > 8192) return null;
                    // When both header sizes are positive they win: a 32×32 rectangle with a 64×64
                    // header decodes planes as 64×64, and the cap is checked again.
                    if (totalW > 0 && totalH > 0) {
                        if (pw != totalW || ph != totalH) { pw = totalW; ph = totalH; }
                        if (ph > 8192 || pw > 8192) return null;
                    }
                    int channelDepth = r.ReadInt32();
                    // Values outside 1..56 reject the pattern.
                    if (channelDepth < 1 || channelDepth > 56) return null;
                    List<byte[]> chans = new List<byte[]>();
                    // Reads up to channelDepth+2 slots, or until segEnd.
                    for (int i = 0; i < channelDepth + 2 && r.Position < segEnd; i++) {
                        if (r.ReadUInt32() == 0u) continue;          // 全零槽：跳过
                        uint cdLen = r.ReadUInt32();
                        if (cdLen == 0) continue;                    // 空通道
                        if (r.Position + cdLen > segEnd) return null;
                        uint pitch = r.ReadUInt32();
                        r.ReadUInt32(); r.ReadUInt32(); r.ReadUInt32(); r.ReadUInt32();
                        ushort depthV = r.ReadUInt16();              // 必须 8
                        byte compressed = r.ReadByte();
                        // The 23 bytes already read are 4 for pitch, 16 for the rectangle, 2 for
                        // depth and 1 for the compression flag.
                        int remain = (int)cdLen - 23;
                        if (remain < 0 || r.Position + remain > segEnd) return null;
                        if (pitch != 8u || depthV != 8) { r.Skip(remain); continue; }   // 只支持 8-bit
                        byte[] body = r.ReadBytes(remain);
                        byte[] plane;
                        if (compressed == 0) {
                            // A raw body must hold at least pw*ph bytes; any extra bytes are
                            // ignored.
                            if (body.Length < pw * ph) return null;
                            plane = new byte[pw * ph];
                            Buffer.BlockCopy(body, 0, plane, 0, plane.Length);
                        } else if (compressed == 1) {
                            plane = DecodeRle(body, pw, ph);
                            if (plane == null) return null;
                        } else continue;
                        // Planes are kept in slot order, so dropped slots shift later planes
                        // forward.
                        chans.Add(plane);
                    }
                    if (chans.Count == 0) return null;
                    WriteableBitmap bmp = new WriteableBitmap(pw, ph);
                    int[] px = bmp.Pixels;
                    if (imageMode == 3u) {
                        // RGB needs three planes; a fourth becomes alpha, otherwise alpha is 255.
                        if (chans.Count < 3) return null;
                        byte[] rP = chans[0], gP = chans[1], bP = chans[2];
                        byte[] aL = chans.Count >= 4 ? chans[3] : null;
                        for (int i = 0; i < px.Length; i++) {
                            px[i] = ((aL == null ? 255 : aL[i]) << 24) | (rP[i] << 16) | (gP[i] << 8) | bP[i];
                        }
                    } else {
                        // Gray is copied into all three colour bytes; a second plane becomes
                        // alpha.
                        byte[] gP = chans[0];
                        byte[] aL = chans.Count >= 2 ? chans[1] : null;
                        for (int i = 0; i < px.Length; i++) {
                            px[i] = ((aL == null ? 255 : aL[i]) << 24) | (gP[i] << 16) | (gP[i] << 8) | gP[i];
                        }
                    }
                    // Invalidate is called after writing Pixels directly.
                    bmp.Invalidate();
                    return new PsdPattern { Id = idStr, Name = name, Width = pw, Height = ph, Bmp = bmp };
                }
                return null;
            }
        }

        private static byte[] DecodeRle(byte[] src, int w, int h) {
            // The rows follow h two-byte row lengths; each row continues where the previous row's
            // compressed bytes ended. If any row fails to decode, the whole plane is rejected.
            byte[] outp = new byte[w * h];
            // Reading starts past the table of row lengths.
            int pos = h * 2;
            for (int y = 0; y < h; y++) {
                try {
                    // pos advances by the value DecodeRow returns.
                    pos += PsdRleDecoder.DecodeRow(src, pos, outp, y * w, w);
                } catch { return null; }
            }
            return outp;
        }

        /// <summary>Pascal 字符串：首字节是后续字节数。</summary>
        private static string ReadPascalAscii(PsdBigEndianReader r) {
            // The string is decoded as UTF-8, and no padding byte is read after it.
            int len = r.ReadByte();
            if (len < 0 || len > 256) return "";
            byte[] b = r.ReadBytes(len);
            return System.Text.Encoding.UTF8.GetString(b, 0, b.Length);
        }
    }
}

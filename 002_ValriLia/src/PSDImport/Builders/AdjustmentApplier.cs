/*
 * Bakes Photoshop adjustment layers into a layer's 8-bit ARGB pixel array, in place. ApplyChain
 * walks the layer's AdjustmentChain in order and passes each entry to ApplyOne, which picks a
 * handler by the four-character AdjustmentKey. Each handler parses the entry's AdjustmentData as
 * big-endian bytes. Levels, curves, brightness/contrast and invert build 256-entry lookup tables
 * for ApplyLut; hue/saturation and vibrance convert each pixel through HSL. Fully transparent
 * pixels are left alone, partly transparent ones are unpremultiplied before the change and
 * premultiplied again after, and alpha is never altered.
 */
using System;
using ValriLia.PSDImport.Core;

namespace ValriLia.PSDImport.Builders {
    /// <summary>把图层上的调节层（剪贴蒙版绑定的调色子层）按 PS 语义烘焙进图层像素。</summary>
    internal static class AdjustmentApplier {
        /// <summary>按 AdjustmentChain（先应用的在前）依次修改 pixels（8 位 ARGB）。</summary>
        public static void ApplyChain(PsdLayer layer, int[] pixels) {
            // A null layer, null pixels, or a null or empty chain leave the pixels unchanged.
            if (layer == null || pixels == null || layer.AdjustmentChain == null || layer.AdjustmentChain.Count == 0) return;
            // Each entry works on the output of the one before it. The per-entry try means an
            // exception in one entry is logged and the remaining entries still run.
            foreach (PsdLayer adj in layer.AdjustmentChain) {
                try {
                    // ApplyOne returns true for any supported key, even when its handler returned
                    // early on short or neutral data, so this message does not prove that pixels
                    // changed.
                    if (ApplyOne(adj, pixels)) PsdImportLog.Info("调节层 [" + adj.AdjustmentKey + "] \"" + adj.Name + "\" 效果已烘焙进图层 \"" + layer.Name + "\" 像素");
                } catch (Exception ex) { PsdImportLog.Error("调节层 [" + adj.AdjustmentKey + "] 应用失败（图层 \"" + layer.Name + "\" 保留原像素）", ex); }
            }
        }

        // ---------------- 调用入口 ----------------
        private static bool ApplyOne(PsdLayer adj, int[] pixels) {
            // May be null; each handler checks the length it needs, and the invert case ignores
            // the data entirely.
            byte[] d = adj.AdjustmentData;
            switch (adj.AdjustmentKey) {
                case "levl": ApplyLevels(d, pixels); return true;
                case "curv": ApplyCurves(d, pixels); return true;
                case "brit": ApplyBrightness(d, pixels); return true;
                // Both hue keys share one parser and byte layout.
                case "hue ": case "hue2": ApplyHueSat(d, pixels); return true;
                case "vibA": ApplyVibrance(d, pixels); return true;
                // Invert needs no data. Only master slot 0 gets the table 255-v, and ApplyLut uses
                // it for all three colour components because slots 1–3 are null.
                case "nvrt": {
                    int[] inv = new int[256];
                    for (int i = 0; i < 256; i++) inv[i] = 255 - i;
                    int[][] invLuts = new int[4][];
                    invLuts[0] = inv;
                    ApplyLut(pixels, invLuts); return true;
                }
                // Returning false keeps ApplyChain from logging a success message.
                default:
                    PsdImportLog.Info("警告: 调节层类型 " + adj.AdjustmentKey + "（\"" + adj.Name + "\"）暂不支持烘焙，已跳过");
                    return false;
            }
        }

        // ---------------- Levl：输入/输出色阶 + 通道查找表 ----------------
        // 通道记录 = 5 个 UInt16：输入黑、输入白、输出黑、输出白、Gamma*100
        // RGB 总表直接作用于每个颜色分量；单通道表作用于对应分量。
        private static void ApplyLevels(byte[] d, int[] pixels) {
            // Needs the 2 skipped leading bytes plus at least two 10-byte channel records: 2 + 20
            // = 22.
            if (d == null || d.Length < 22) return;
            int[][] ch = new int[4][];         // 0=RGB,1=R,2=G,3=B
            // Records start at byte 2. The loop stops at the first record that would run past the
            // data, leaving that slot and all later slots null.
            int off = 2;
            for (int c = 0; c < 4; c++) {
                if (off + 10 > d.Length) break;
                ch[c] = new int[5];
                for (int k = 0; k < 5; k++) { ch[c][k] = U16(d, off); off += 2; }
            }
            int[][] luts = new int[4][];
            // A neutral record gets no table, so an all-neutral levels layer reaches ApplyLut with
            // four nulls and changes nothing. Each colour component uses exactly one table: its
            // own channel table if one exists, otherwise the master table.
            luts[0] = IsDefaultRecord(ch[0]) ? null : MakeLevelsLut(ch[0]);
            for (int t = 1; t <= 3; t++) luts[t] = (ch[t] != null && !IsDefaultRecord(ch[t])) ? MakeLevelsLut(ch[t]) : null;
            ApplyLut(pixels, luts);
        }

        /// <summary>
        /// A missing record counts as neutral. Only the exact values 0, 255, 0, 255, 100 are
        /// treated as the identity mapping.
        /// </summary>
        private static bool IsDefaultRecord(int[] r) {
            if (r == null) return true;
            return r[0] == 0 && r[1] == 255 && r[2] == 0 && r[3] == 255 && r[4] == 100;
        }

        /// <summary>单条色阶记录 → 256 项查找表（钳位→归一→按 gamma 曲线→映射到输出区间）。</summary>
        private static int[] MakeLevelsLut(int[] r) {
            // Example: inB=0, inW=255, outB=0, outW=255, gamma 200 (2.0). For v=64, n=0.251,
            // n^(1/2)=0.501, and the output is round(255*0.501)=128, so a gamma above 1 brightens
            // the midtones.
            int inB = r[0], inW = r[1], outB = r[2], outW = r[3];
            double gamma = r[4] / 100.0;
            // Clamping keeps stored values outside 10..1000 in range and prevents a zero gamma
            // from dividing by zero in 1/gamma.
            if (gamma < 0.1) gamma = 0.1;
            if (gamma > 10) gamma = 10;
            // Forces a positive input range so that invRange is finite; for example, inB=200 with
            // inW=100 becomes the range 200..201.
            if (inW <= inB) inW = inB + 1;
            double invRange = 1.0 / (inW - inB);
            int[] lut = new int[256];
            for (int v = 0; v < 256; v++) {
                int x = v < inB ? inB : (v > inW ? inW : v);
                double n = (x - inB) * invRange;
                if (gamma != 1.0) n = Math.Pow(n, 1.0 / gamma);
                // If outB is greater than outW, the mapping runs in reverse, from light to dark.
                int outV = outB + (int)Math.Round((outW - outB) * n);
                // The clamp matters because the UInt16 record values can exceed 255.
                lut[v] = Clamp255(outV);
            }
            return lut;
        }

        // ---------------- Curv：曲线控制点 + Crv 扩展 ----------------
        private static void ApplyCurves(byte[] d, int[] pixels) {
            // Seven bytes hold the form flag, the version and the channel bitmap.
            if (d == null || d.Length < 7) return;
            // In sampled form each channel is 256 bytes of lookup table; otherwise it is a point
            // count followed by points. The flag is followed by the version (2 bytes) and the
            // channel bitmap (4 bytes); version 1 has one curve for each bit set, version 4 gives
            // the count itself.
            bool sampled = d[0] != 0;
            int channelMask = I32(d, 3);
            // Example: version 1 with mask 0b1011 reads 3 curves.
            int nch = U16(d, 1) == 1 ? PopCount(channelMask) : channelMask;
            int off = 7;
            int[][] curves = new int[4][];          // null = 恒等
            for (int t = 0; t < nch; t++) {
                if (off + 2 > d.Length) break;
                // Curves fill slots in reading order, not by bit position; with version 1 and mask
                // 0b0110 the two curves land in slots 0 and 1.
                int ci = t;                          // 0=RGB,1=R,2=G,3=B
                // Only four slots exist. At a fifth curve the loop stops, and off is left at that
                // curve's data.
                if (ci >= 4) break;
                if (sampled) {
                    if (off + 256 > d.Length) break;
                    int[] lut = new int[256];
                    for (int i = 0; i < 256; i++) lut[i] = d[off + i];
                    off += 256;
                    curves[ci] = lut;
                } else {
                    // An invalid point count leaves this slot null (identity) and moves off to the
                    // end, which also ends every later read, including the Crv check.
                    int n = U16(d, off); off += 2;
                    curves[ci] = ReadCurvePoints(d, ref off, n);
                }
            }
            // Crv 扩展：逐通道记录覆盖前面读到的曲线，缺失的通道沿用前面的曲线
            int[][] ext = new int[4][];
            // The extension header is 10 bytes: the 'Crv ' signature, two more bytes, then a
            // four-byte record count at off+6.
            if (off + 10 <= d.Length && d[off] == 'C' && d[off + 1] == 'r' && d[off + 2] == 'v' && d[off + 3] == ' ') {
                int extCnt = I32(d, off + 6);
                off += 10;
                for (int i = 0; i < extCnt; i++) {
                    if (off + 4 > d.Length) break;
                    // Each record starts with a 2-byte channel index and a 2-byte point count; raw
                    // is used only in point form.
                    int ci = U16(d, off);
                    int raw = U16(d, off + 2);
                    off += 4;
                    if (sampled) {
                        if (off + 256 > d.Length) break;
                        // Out-of-range indexes still advance off by 256 bytes so that later
                        // records stay aligned.
                        if (ci >= 0 && ci < 4) {
                            int[] lut = new int[256];
                            for (int k = 0; k < 256; k++) lut[k] = d[off + k];
                            ext[ci] = lut;
                        }
                        off += 256;
                    } else {
                        int[] lut = ReadCurvePoints(d, ref off, raw);
                        if (ci >= 0 && ci < 4) ext[ci] = lut;
                    }
                }
                // Slots the extension did not set keep the curve read earlier, or stay null.
                for (int t = 0; t < 4; t++) if (ext[t] == null) ext[t] = curves[t];
            } else {
                // Without an extension, the main curves are used as they are, and null slots fall
                // back to the master table or identity in ApplyLut.
                ext = curves;
            }
            ApplyLut(pixels, ext);
        }

        /// <summary>一条控制点曲线（输入/输出对）→ 256 项查找表。
        /// 两控制点之间线性插值，域外钳位到端点输出。</summary>
        private static int[] ReadCurvePoints(byte[] d, ref int off, int n) {
            // A count outside 2..64, or points running past the data, return null and move off to
            // the end of the data, so the caller's bounds checks stop any further reading.
            if (n < 2 || n > 64 || off + n * 4 > d.Length) { off = d.Length; return null; }
            int[] xs = new int[n], ys = new int[n];
            for (int i = 0; i < n; i++) { xs[i] = U16(d, off); ys[i] = U16(d, off + 2); off += 4; }
            // 按输入排一次序以防乱序
            for (int i = 1; i < n; i++) {
                int kx = xs[i], ky = ys[i], j = i - 1;
                while (j >= 0 && xs[j] > kx) { xs[j + 1] = xs[j]; ys[j + 1] = ys[j]; j--; }
                xs[j + 1] = kx; ys[j + 1] = ky;
            }
            int[] lut = new int[256];
            int seg = 1;                             // 线性插值起始段；在 seg-1 与 seg 两点之间插值
            for (int v = 0; v < 256; v++) {
                while (seg < n - 1 && v > xs[seg]) seg++;
                int x1 = xs[seg - 1], y1 = ys[seg - 1], x2 = xs[seg], y2 = ys[seg];
                // With two points on the same input, the later point's output wins.
                if (x2 <= x1) { lut[v] = Clamp255(y2); continue; }
                double u = (v - x1) / (double)(x2 - x1);
                if (u < 0) u = 0; if (u > 1) u = 1;
                lut[v] = Clamp255(y1 + (int)Math.Round((y2 - y1) * u));
            }
            return lut;
        }

        // ---------------- brit：亮度/对比度 ----------------
        private static void ApplyBrightness(byte[] d, int[] pixels) {
            if (d == null || d.Length < 6) return;
            // Both values are signed Int16, at bytes 0 and 2.
            int bri = I16(d, 0), con = I16(d, 2);
            // Zero brightness and zero contrast mean no change, so no table is built.
            if (bri == 0 && con == 0) return;
            // Scales contrast so that ±150 spans ±255, then clamps to that range before the
            // contrast factor.
            double c = con * 255.0 / 150.0;
            if (c > 255) c = 255;
            if (c < -255) c = -255;
            // A contrast of 0 gives c=0 and a factor of exactly 1.
            double factor = (259.0 * (c + 255.0)) / (255.0 * (259.0 - c));
            int[] brLut = new int[256];
            // Contrast stretches around 128 and brightness is added as an offset. Example: con=50
            // gives c=85 and a factor of about 1.985, so v=200 maps to 72*1.985+128, about 271,
            // clamped to 255.
            for (int v = 0; v < 256; v++) brLut[v] = Clamp255((int)Math.Round((v - 128) * factor + 128 + bri));
            int[][] brLuts = new int[4][];
            brLuts[0] = brLut;
            ApplyLut(pixels, brLuts);
        }

        // ---------------- hue2 / hue：色相·饱和度·明度 ----------------
        // 2 着色标志 · 4~8 着色用 Hue/Sat/Bri · 10~14 整体 Hue/Sat/Bri（均为 Int16）
        // 之后为分色范围记录，每条 14 字节。
        private static void ApplyHueSat(byte[] d, int[] pixels) {
            // Sixteen bytes cover the fixed part, up to the end of the master lightness at bytes
            // 14–15.
            if (d == null || d.Length < 16) return;
            int colorize = d[2];
            int hue = I16(d, 4), sat = I16(d, 6), bri = I16(d, 8);
            int mHue = I16(d, 10), mSat = I16(d, 12), mBri = I16(d, 14);
            bool hasRanges = false;
            // 分色范围：固定记录之后，每条 14 字节
            for (int i = 0; i < 6 && (16 + i * 14 + 14) <= d.Length; i++) {
                int o = 16 + i * 14 + 8;
                if (I16(d, o) != 0 || I16(d, o + 2) != 0 || I16(d, o + 4) != 0) { hasRanges = true; break; }
            }
            if (hasRanges) PsdImportLog.Info("提示: 色相/饱和度调节层含分色范围设置，按整体(master)近似烘焙");
            bool colorizeOn = colorize != 0;
            // Returns when the master values are all zero and colorize is either off or all zero.
            if (mHue == 0 && mSat == 0 && mBri == 0 && (!colorizeOn || (hue == 0 && sat == 0 && bri == 0))) return;
            // Master values go into the col* variables and colorize values into the p* variables;
            // percentages become fractions, for example 50 becomes 0.5.
            double colH = mHue, colS = mSat / 100.0, colL = mBri / 100.0;
            double pH = hue, pS = sat / 100.0, pL = bri / 100.0;
            for (int i = 0; i < pixels.Length; i++) {
                int px = pixels[i];
                int a = (px >> 24) & 0xFF;
                if (a == 0) continue;
                int r, g, b;
                if (a == 255) { r = (px >> 16) & 0xFF; g = (px >> 8) & 0xFF; b = px & 0xFF; }
                else { r = Unprem((px >> 16) & 0xFF, a); g = Unprem((px >> 8) & 0xFF, a); b = Unprem(px & 0xFF, a); }
                double R = r / 255.0, G = g / 255.0, B = b / 255.0;
                // Master lightness acts on RGB before HSL conversion. Example: with colL=0.5,
                // R=0.2 becomes 0.2*0.5+0.5=0.6; with colL=-0.5, it becomes 0.1.
                if (colL > 0) { R = R * (1 - colL) + colL; G = G * (1 - colL) + colL; B = B * (1 - colL) + colL; }
                else if (colL < 0) { R *= (1 + colL); G *= (1 + colL); B *= (1 + colL); }
                double H, S, L;
                RgbToHsl(R, G, B, out H, out S, out L);
                if (colorizeOn) {
                    // Colorize replaces hue and saturation outright and ignores master hue and
                    // saturation, but the master lightness step above has already been applied.
                    H = pH; S = pS; L = AdjustLightness(L, pL);
                } else {
                    // Hue wraps by a single 360 step, which is enough for RgbToHsl's negative
                    // hues.
                    H = H + colH;
                    if (H < 0) H += 360; if (H >= 360) H -= 360;
                    // Raising saturation divides by 1-colS+0.01: colS=0.5 multiplies S by about
                    // 1.96, and colS=1 drives any non-grey pixel to 1 after the clamp. Lowering it
                    // scales S down, and -1 gives grey.
                    S = colS > 0 ? S / (1 - colS + 0.01) : S * (1 + colS);
                    if (S < 0) S = 0; if (S > 1) S = 1;
                }
                int nr = Clamp255(HslToR(H, S, L));
                int ng = Clamp255(HslToG(H, S, L));
                int nb = Clamp255(HslToB(H, S, L));
                // Opaque pixels skip the premultiply step.
                if (a == 255) pixels[i] = unchecked((int)(0xFF000000u | ((uint)nr << 16) | ((uint)ng << 8) | (uint)nb));
                else pixels[i] = (a << 24) | (Prem(nr, a) << 16) | (Prem(ng, a) << 8) | Prem(nb, a);
            }
        }
        /// <summary>
        /// Example: l=0.4 with dL=0.5 gives 0.4+0.6*0.5=0.7, and with dL=-0.5 gives 0.2.
        /// </summary>
        private static double AdjustLightness(double l, double dL) {
            if (dL < 0) return l * (1 + dL);
            return l + (1 - l) * dL;
        }

        // ---------------- vibA：自然饱和度 vibrance ----------------
        // 数据为 descriptor：取 "Strt"(long) 作为强度；解析不到则为 0（不调整）。
        private static void ApplyVibrance(byte[] d, int[] pixels) {
            // Any data that cannot be read, or that has no Strt entry, gives 0, and then nothing
            // changes.
            int vibP = ParseVibrance(d);
            if (vibP == 0) return;
            double vr = vibP / 100.0;
            for (int i = 0; i < pixels.Length; i++) {
                int px = pixels[i];
                int a = (px >> 24) & 0xFF;
                if (a == 0) continue;
                int r, g, b;
                if (a == 255) { r = (px >> 16) & 0xFF; g = (px >> 8) & 0xFF; b = px & 0xFF; }
                else { r = Unprem((px >> 16) & 0xFF, a); g = Unprem((px >> 8) & 0xFF, a); b = Unprem(px & 0xFF, a); }
                double h, s, l;
                RgbToHsl(r / 255.0, g / 255.0, b / 255.0, out h, out s, out l);
                // Example: with vr=0.5, s=0.5 rises to 0.625 but s=0.9 only to 0.945; grey (s=0)
                // stays grey.
                s += vr * s * (1.0 - s);             // 已饱和的颜色变化更小
                if (s < 0) s = 0; if (s > 1) s = 1;
                int nr = Clamp255(HslToR(h, s, l));
                int ng = Clamp255(HslToG(h, s, l));
                int nb = Clamp255(HslToB(h, s, l));
                if (a == 255) pixels[i] = unchecked((int)(0xFF000000u | ((uint)nr << 16) | ((uint)ng << 8) | (uint)nb));
                else pixels[i] = (a << 24) | (Prem(nr, a) << 16) | (Prem(ng, a) << 8) | Prem(nb, a);
            }
        }

        private static int ParseVibrance(byte[] d) {
            // Twelve bytes cover the four-byte prefix, the name length and at least one more
            // length field.
            if (d == null || d.Length < 12) return 0;
            try {
                // Skips a four-byte prefix, then the class name, whose length counts two-byte
                // characters.
                int off = 4, flen = I32(d, off); off += 4;
                off += flen * 2;                         // 类名
                if (off + 4 > d.Length) return 0;
                // A classID length of 0 means a four-byte code follows; otherwise that many bytes
                // follow.
                int clen = I32(d, off); off += 4; off += clen == 0 ? 4 : clen;
                if (off + 4 > d.Length) return 0;
                int cnt = I32(d, off); off += 4;
                for (int i = 0; i < cnt; i++) {
                    if (off + 8 > d.Length) break;
                    int klen = I32(d, off); off += 4;
                    string key = ReadId(d, ref off, klen);
                    string type = ReadId(d, ref off, 0);
                    switch (type) {
                        // A long value falls through to be read below, while doub and bool are
                        // skipped by their fixed size.
                        case "long": if (off + 4 > d.Length) return 0; break;
                        case "doub": off += 8; continue;
                        case "bool": off += 1; continue;
                        // Any other type ends the parse with 0, because its size is not known
                        // here.
                        default: return 0;
                    }
                    int ival = I32(d, off); off += 4;
                    if (key == "Strt") return ival;
                }
            } catch (Exception) { }
            return 0;
        }
        /// <summary>
        /// A length of 0 reads a four-character code. Each byte becomes one char.
        /// </summary>
        private static string ReadId(byte[] d, ref int off, int len) {
            int n = len == 0 ? 4 : len;
            // Running past the end moves off to the end and returns an empty string, so the
            // caller's next bounds check stops the loop.
            if (off + n > d.Length) { off = d.Length; return ""; }
            char[] cs = new char[n];
            for (int i = 0; i < n; i++) cs[i] = (char)d[off + i];
            off += n;
            return new string(cs);
        }

        // ---------------- 应用查找表到预乘 ARGB ----------------
        private static void ApplyLut(int[] pixels, int[][] luts) {
            // Slot 0 is the master table. Slots 1–3 are per-component tables that fall back to the
            // master table when null.
            int[] lutA = luts[0];
            int[] lutR = luts[1] != null ? luts[1] : lutA;
            int[] lutG = luts[2] != null ? luts[2] : lutA;
            int[] lutB = luts[3] != null ? luts[3] : lutA;
            if (lutA == null && lutR == null && lutG == null && lutB == null) return;
            // Any component still without a table gets the identity table, so a single channel
            // table leaves the other two unchanged.
            if (lutR == null || lutG == null || lutB == null) {
                int[] ident = new int[256];
                for (int v = 0; v < 256; v++) ident[v] = v;
                if (lutR == null) lutR = ident;
                if (lutG == null) lutG = ident;
                if (lutB == null) lutB = ident;
            }
            // Fully transparent pixels are skipped and alpha is written back unchanged.
            for (int i = 0; i < pixels.Length; i++) {
                int px = pixels[i];
                int a = (px >> 24) & 0xFF;
                if (a == 255) {
                    // 不透明像素：无需反预乘
                    pixels[i] = unchecked((int)(0xFF000000u | ((uint)lutR[(px >> 16) & 0xFF] << 16) | ((uint)lutG[(px >> 8) & 0xFF] << 8) | (uint)lutB[px & 0xFF]));
                } else if (a != 0) {
                    // Example with the identity table: a=128 and a stored red of 64 unpremultiply
                    // to 127, then premultiply back to 127*128/255=63.
                    int r = lutR[Unprem((px >> 16) & 0xFF, a)];
                    int g = lutG[Unprem((px >> 8) & 0xFF, a)];
                    int b = lutB[Unprem(px & 0xFF, a)];
                    pixels[i] = (a << 24) | (Prem(r, a) << 16) | (Prem(g, a) << 8) | Prem(b, a);
                }
            }
        }

        // ---------------- 基础数值工具 ----------------
        private static int U16(byte[] d, int off) { return (d[off] << 8) | d[off + 1]; }
        /// <summary>
        /// Sign-extends, so bytes FF FF read as -1.
        /// </summary>
        private static int I16(byte[] d, int off) { int v = U16(d, off); return v >= 0x8000 ? v - 0x10000 : v; }
        /// <summary>
        /// When the first byte's top bit is set, the result is negative.
        /// </summary>
        private static int I32(byte[] d, int off) { return (d[off] << 24) | (d[off + 1] << 16) | (d[off + 2] << 8) | d[off + 3]; }
        private static int PopCount(int v) { int c = 0; while (v != 0) { c += v & 1; v >>= 1; } return c; }
        private static int Clamp255(int v) { return v < 0 ? 0 : (v > 255 ? 255 : v); }
        /// <summary>
        /// Callers only pass a non-zero alpha. The cap covers stored components larger than alpha.
        /// </summary>
        private static int Unprem(int v, int a) { int u = v * 255 / a; return u > 255 ? 255 : u; }
        /// <summary>
        /// Integer division truncates, so a round trip through Unprem can lose one level.
        /// </summary>
        private static int Prem(int v, int a) { return v * a / 255; }

        /// <summary>
        /// Inputs are in the range 0..1. Hue is in degrees and can be negative because C# % keeps
        /// the sign: (1, 0, 0.5) gives -30.
        /// </summary>
        private static void RgbToHsl(double r, double g, double b, out double h, out double s, out double l) {
            double mx = r > g ? (r > b ? r : b) : (g > b ? g : b);
            double mn = r < g ? (r < b ? r : b) : (g < b ? g : b);
            l = (mx + mn) / 2;
            double d = mx - mn;
            if (d <= 0.000000001) { h = 0; s = 0; return; }
            double den = 1 - Math.Abs(2 * l - 1);
            // Guards against division by zero when lightness is exactly 0 or 1.
            s = den > 0.000000001 ? d / den : 0;
            if (mx == r) h = ((g - b) / d) % 6;
            else if (mx == g) h = (b - r) / d + 2;
            else h = (r - g) / d + 4;
            h = h * 60;
        }
        private static double HueToRgb(double p, double q, double t) {
            // Wraps t into 0..1 once, which covers the ±1/3 offsets added to hues in -60..360.
            if (t < 0) t += 1; if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }
        private static int HslToR(double h, double s, double l) { return HslToChannel(h, s, l, 1.0 / 3); }
        private static int HslToG(double h, double s, double l) { return HslToChannel(h, s, l, 0); }
        private static int HslToB(double h, double s, double l) { return HslToChannel(h, s, l, -1.0 / 3); }
        /// <summary>
        /// Red, green and blue read the hue at offsets +1/3, 0 and -1/3; zero saturation returns
        /// grey at the lightness level.
        /// </summary>
        private static int HslToChannel(double h, double s, double l, double offset) {
            if (s == 0) return (int)Math.Round(l * 255);
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
            return (int)Math.Round(HueToRgb(p, q, h / 360 + offset) * 255);
        }
    }
}

/*
 * Turns a layer's decoded channel planes into premultiplied ARGB ints and can multiply in its
 * mask. CombineLayer maps channel ids to planes for the colour mode and returns null when a
 * required colour channel is missing. It then converts the planes with PlanesToArgb and, unless
 * applyMask is false, builds per-pixel mask values with GetMaskValues and scales alpha and colour
 * with ApplyMaskValues. Every multiplication by a 0–255 factor goes through one shared 65536-entry
 * rounding table. Output length is PixelW×PixelH, so each plane must hold at least that many
 * bytes, that is, already downsampled to the layer's PixelStep.
 */
using System;

namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// 将单图层通道数据合成为 ARGB 像素数组。
    /// </summary>
    internal static class PsdPixelCombiner
    {
        /// <summary>预计算 a×i/255（+127 四舍五入）的查找表。</summary>
        private static readonly int[] PremulTable = BuildPremulTable();

        /// <summary>
        /// Index is (a&lt;&lt;8)|i and the product is symmetric, so callers may put either factor
        /// in the high byte. Example: a=128, i=255 gives (32640+127)/255 = 128.
        /// </summary>
        private static int[] BuildPremulTable()
        {
            var t = new int[65536];
            for (int a = 0; a < 256; a++)
                for (int i = 0; i < 256; i++)
                {
                    int m = a * i;
                    t[(a << 8) | i] = (m + 127) / 255;
                }
            return t;
        }

        /// <summary>按颜色模式把通道平面合成为预乘 ARGB，复用于图层合成与全画布渲染。</summary>
        public static int[] PlanesToArgb(byte[][] planes, PsdColorMode mode, int pixelCount)
        {
            // With no alpha plane every pixel is opaque (255); each colour byte is then
            // premultiplied by alpha through the table.
            var px = new int[pixelCount];
            var pt = PremulTable;

            if (mode == PsdColorMode.Rgb)
            {
                var rd = planes[0]; var gd = planes[1]; var bd = planes[2];
                // CombineLayer appends alpha last, so its presence is judged only from the array
                // length.
                var ad = planes.Length >= 4 ? planes[3] : null;
                for (int i = 0; i < pixelCount; i++)
                {
                    int a = ad != null ? ad[i] : 255;
                    int o = a;
                    // Example: red 200 at alpha 128 gives (25600+127)/255 = 100.
                    int pr = pt[(rd[i] << 8) | o];
                    int pg = pt[(gd[i] << 8) | o];
                    int pb = pt[(bd[i] << 8) | o];
                    px[i] = (a << 24) | (pr << 16) | (pg << 8) | pb;
                }
            }
            else if (mode == PsdColorMode.Cmyk)
            {
                var cd = planes[0]; var md = planes[1]; var yd = planes[2]; var kd = planes[3];
                var ad = planes.Length >= 5 ? planes[4] : null;
                for (int i = 0; i < pixelCount; i++)
                {
                    int a = ad != null ? ad[i] : 255;
                    int o = a;
                    // PSD stores CMYK planes inverted (255 = no ink), so the ink is 255 minus the
                    // stored byte.
                    int k = 255 - kd[i];
                    // Each colour ink is added to the black ink, clamped and turned back into
                    // light. Example: stored C=155 and stored K=205 give cyan ink 100 and black
                    // ink 50, so rr = 255 - 150 = 105.
                    int rr = 255 - Math.Min(255, (255 - cd[i]) + k);
                    int gg = 255 - Math.Min(255, (255 - md[i]) + k);
                    int bb = 255 - Math.Min(255, (255 - yd[i]) + k);
                    int pr = pt[(rr << 8) | o];
                    int pg = pt[(gg << 8) | o];
                    int pb = pt[(bb << 8) | o];
                    px[i] = (a << 24) | (pr << 16) | (pg << 8) | pb;
                }
            }
            else // Grayscale
            {
                var gd = planes[0];
                var ad = planes.Length >= 2 ? planes[1] : null;
                for (int i = 0; i < pixelCount; i++)
                {
                    int a = ad != null ? ad[i] : 255;
                    int o = a;
                    int pg = pt[(gd[i] << 8) | o];
                    // The one gray value is written to red, green and blue alike.
                    px[i] = (a << 24) | (pg << 16) | (pg << 8) | pg;
                }
            }
            return px;
        }

        /// <summary>将通道原始像素合成为预乘 ARGB 数组（Width×Height）。</summary>
        public static int[] CombineLayer(PsdLayer layer, PsdColorMode mode)
            => CombineLayer(layer, mode, applyMask: true);

        /// <summary>
        /// 合成图层像素。<paramref name="applyMask"/> 为 false 时返回原始通道像素
        ///（不削 mask 边界），供对齐/元素渲染使用，使图层看起来有实际填充即使 mask 会隐藏一部分。
        /// </summary>
        public static int[] CombineLayer(PsdLayer layer, PsdColorMode mode, bool applyMask)
        {
            PsdChannel rCh = null, gCh = null, bCh = null, kCh = null;
            PsdChannel iCh = null, mCh = null, yCh = null, aCh = null;
            PsdChannel gsCh = null;

            // Id 0 serves as red, cyan or gray, id 1 as green or magenta, id 2 as blue or yellow,
            // and id 3 as black; the mode below decides which reading applies. Mask ids are
            // ignored here.
            foreach (var c in layer.Channels)
                switch (c.Id)
                {
                    case 0:  rCh = iCh = gsCh = c; break;
                    case 1:  gCh = mCh = c; break;
                    case 2:  bCh = yCh = c; break;
                    case 3:  kCh = c; break;
                    case -1: aCh = c; break; // 透明通道
                }

            byte[][] planes;
            if (mode == PsdColorMode.Rgb)
            {
                // A missing colour channel makes the whole result null, so callers must handle
                // null; transparency is optional.
                if (rCh == null || gCh == null || bCh == null) return null;
                planes = aCh != null
                    ? new[] { rCh.Data, gCh.Data, bCh.Data, aCh.Data }
                    : new[] { rCh.Data, gCh.Data, bCh.Data };
            }
            else if (mode == PsdColorMode.Cmyk)
            {
                if (iCh == null || mCh == null || yCh == null || kCh == null) return null;
                planes = aCh != null
                    ? new[] { iCh.Data, mCh.Data, yCh.Data, kCh.Data, aCh.Data }
                    : new[] { iCh.Data, mCh.Data, yCh.Data, kCh.Data };
            }
            else // Grayscale
            {
                if (gsCh == null) return null;
                planes = aCh != null
                    ? new[] { gsCh.Data, aCh.Data }
                    : new[] { gsCh.Data };
            }

            var px = PlanesToArgb(planes, mode, layer.PixelW * layer.PixelH);

            // With applyMask false the mask is skipped, so pixels the mask would hide keep their
            // full channel values.
            if (applyMask)
            {
                var mv = GetMaskValues(layer);
                if (mv != null) ApplyMaskValues(px, mv);
            }

            return px;
        }

        /// <summary>计算蒙版灰度数组（0=隐藏，255=显示）。无蒙版时返回 null。</summary>
        public static int[] GetMaskValues(PsdLayer layer)
        {
            PsdChannel maskCh;
            int maskLeft, maskTop;
            byte defColor, maskFlags;
            // Channel choice, rectangle, default and flags all come from TryGetMaskChannel; a
            // disabled or absent mask returns null and the pixels stay unmasked.
            if (!layer.TryGetMaskChannel(out maskCh, out maskLeft, out maskTop, out defColor, out maskFlags)) return null;
            // An empty mask channel counts as no mask, not as the default colour everywhere.
            if (maskCh.Data == null || maskCh.Data.Length == 0) return null;

            bool invert = (maskFlags & 0b100) != 0;
            // The mask channel's own width and height bound the lookup; they need not match the
            // layer's size.
            int mW = maskCh.Width, mH = maskCh.Height;
            int w = layer.PixelW, h = layer.PixelH;
            var mv = new int[w * h];

            for (int r = 0; r < h; r++)
            {
                // 图层行映射到蒙版坐标
                int my = (r + layer.Top) - maskTop;
                for (int c = 0; c < w; c++)
                {
                    // Layer column to document x to mask x. Example: layer Left=10 and maskLeft=12
                    // give mx=-2 for c=0, outside the mask, so the default colour is used.
                    int mx = (c + layer.Left) - maskLeft;
                    int raw = (mx < 0 || mx >= mW || my < 0 || my >= mH)
                        ? defColor
                        : maskCh.Data[my * mW + mx];
                    // Flag bit 2 inverts the mask value after the default colour is applied, so
                    // the default is inverted too.
                    mv[r * w + c] = invert ? 255 - raw : raw;
                }
            }
            return mv;
        }

        /// <summary>将蒙版值应用到预乘 ARGB 数组上（就地修改）。</summary>
        internal static void ApplyMaskValues(int[] pixels, int[] mv)
        {
            // Works in place; mv must be at least as long as pixels, matching the PixelW×PixelH
            // size from GetMaskValues.
            var pt = PremulTable;
            for (int i = 0; i < pixels.Length; i++)
            {
                int m = mv[i];
                // A full mask value leaves the pixel as it is and skips the table lookups.
                if (m >= 255) continue;
                int px = pixels[i];
                int alpha = (px >> 24) & 0xFF;
                // A zero mask or zero alpha clears the whole pixel to 0, so no colour survives.
                if (m <= 0 || alpha <= 0) { pixels[i] = 0; continue; }
                // pa = alpha × mask / 255（四舍五入）
                int pa = (alpha * m + 127) / 255;
                // The colour channels are already premultiplied and get the same mask factor, so
                // the pixel stays premultiplied. Example: alpha 200 with mask 128 gives pa = 100.
                int rr = pt[((px >> 16) & 0xFF) << 8 | m];
                int gg = pt[((px >> 8) & 0xFF) << 8 | m];
                int bb = pt[(px & 0xFF) << 8 | m];
                pixels[i] = (pa << 24) | (rr << 16) | (gg << 8) | bb;
            }
        }
    }
}

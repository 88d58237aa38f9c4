/*
 * Bakes a layer's style effects into a padded, premultiplied ARGB raster. Bake widens the grid
 * enough for shadow offset, glow blur and outer stroke, and builds a float alpha mask of the body.
 * It then stacks layers into one output array from the bottom up: shadow, outer glow and outer or
 * centre stroke, then the body with any overlay, then inner glow and satin, which recolour that
 * array in place, and finally the inner stroke. Box blurs, a chamfer distance field, gradient-stop
 * sampling and a premultiplied "over" composite are the shared helpers. The gradient stop lists
 * stored on the style object are sorted in place.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ValriLia.PSDImport.Tags;

namespace ValriLia.PSDImport.Builders
{
    /// <summary>
    /// 图层效果栅格化引擎 —— 把 PSD 的图层样式（lfx2）烘焙进位图，
    /// 不再是“原图照搬”。
    ///
    /// 处理顺序（自下而上）：投影 → 外发光 → 外部/居中描边 → [本体 + 颜色/渐变/图案叠加] → 内发光 → 光泽(近似) → 内描边。
    /// 全部在“形状 alpha 距离场 / 掩码”上完成，描边与叠加支持线性/径向、反向、角度的渐变。
    /// 仅有的近似项：① 每段混合模式一律当普通 Normal 叠加；② 光泽按偏移后的 alpha 差给定向边缘上色。
    ///
    /// <para><b>空间约定</b>（调用方必须遵守）：</para>
    /// <para>· <c>pixels</c>：栅格化像素，长度 = pw*ph，按 ARGB 压成 int（高位为 alpha）；</para>
    /// <para>· <c>step</c>：采样步长（源图像素 / <c>pixels</c> 中的一格）；<c>canvasLeft/canvasTop</c>：栅格 **第 (0,0) 格** 对应的画布像素坐标；</para>
    /// <para>· 角度方向即画布坐标下的方向。</para>
    /// </summary>
    internal static class EffectRasterizer
    {
        /// <summary>
        /// Reports whether any effect Bake knows how to draw is flagged. A stroke flag counts even
        /// when its size is zero, although Bake then draws no stroke.
        /// </summary>
        public static bool HasBakeableEffects(Lfx2Info lfx)
        {
            // A missing style record means there is nothing to bake.
            if (lfx == null) return false;
            return lfx.HasShadow || lfx.HasGlow || lfx.HasStroke || lfx.HasSolidOverlay
                || lfx.HasGradientOverlay || lfx.HasInnerGlow || lfx.HasSatin
                || lfx.HasPatternOverlay;
        }

        /// <summary>
        /// Maps a 0..1 intensity to a rounded byte and clamps out-of-range values. For example, 1.2
        /// gives 306, which is clamped to 255.
        /// </summary>
        static int To255(float v) { int x = (int)Math.Round(v * 255); return x < 0 ? 0 : x > 255 ? 255 : x; }

        /// 烘焙图层样式。返回扩边后栅格（(pw+2*pad)*(ph+2*pad)）的预乘 ARGB 数组, outLeft/outTop/outW/outH 为扩边后的画布范围。
        public static int[] Bake(int[] pixels, int pw, int ph, int step,
            int canvasLeft, int canvasTop, Lfx2Info lfx,
            Dictionary<string, PsdPattern> patterns,
            out int outLeft, out int outTop, out int outW, out int outH, out string desc)
        {
            // Converts source-pixel lengths into raster cells. For example, with step 2 a 10 px
            // shadow distance becomes 5 cells. A step of zero or less is treated as 1.
            double k = 1.0 / Math.Max(1, step);            // 源图像素 -> 栅格像素
            var parts = new List<string>();

            // ---------- 扩边画布: 需要上下左右各扩一圈以容纳效果（投影偏移、描边外露、发光羽化）----------
            int pad = 2;
            // Shadow offset in raster cells. It is also used below to shift the blurred mask.
            double sx = 0, sy = 0;
            if (lfx.HasShadow)
            {
                // Angle is in degrees. With angle 90, distance 10 and step 1, sx is about 0 and sy
                // is 10, so the shadow lands 10 cells lower; with angle 0 it moves 10 cells left.
                double rad = lfx.ShadowAngle * Math.PI / 180.0;
                sx = -lfx.ShadowDistance * Math.Cos(rad) * k;   // 画布坐标下“光”的反方向偏移（仅供计算落点）
                sy = lfx.ShadowDistance * Math.Sin(rad) * k;
                // Padding must cover the offset plus the blur spread. For example, distance 10 at
                // 45°, blur 5 and step 1 give 7.07+7.07+12 = 26.14, which rounds up to a pad of
                // 27.
                int p = (int)Math.Ceiling(Math.Abs(sx) + Math.Abs(sy) + (lfx.ShadowBlur * 2 + 2) * k);
                if (p > pad) pad = p;
                parts.Add("投影");
            }
            if (lfx.HasGlow)
            {
                // Glow spreads on all sides with no offset, so only the blur term sets its
                // padding.
                int p = (int)Math.Ceiling((lfx.GlowBlur * 2 + 2) * k);
                if (p > pad) pad = p;
                parts.Add("外发光");
            }
            // Cells the stroke reaches outside the shape. An inside stroke stays within the body
            // and needs no extra padding.
            int strokeOut = 0;
            bool insideStroke = false;
            if (lfx.HasStroke && lfx.StrokeSize > 0)
            {
                double sAs = lfx.StrokeSize * k;              // PSD Strk.Sz 单位均为源图像素
                // "InsF" is drawn later, on top of the body. "CtrF" extends half its width
                // outward, and any other style extends its full width outward. For example, size 5
                // with CtrF at step 1 gives ceil(2.5) = 3, so the pad is 5.
                if (lfx.StrokeStyle == "InsF") { insideStroke = true; parts.Add("内描边"); }
                else
                {
                    strokeOut = (int)Math.Ceiling(lfx.StrokeStyle == "CtrF" ? sAs / 2.0 : sAs);
                    int p = strokeOut + 2;
                    if (p > pad) pad = p;
                    parts.Add("描边");
                }
            }

            // The body is centred in a grid padded by pad cells on every side. For example, pw =
            // 100, step = 2 and pad = 6 give cw = 112, outW = 224 and outLeft = canvasLeft − 12.
            int cw = pw + 2 * pad, ch = ph + 2 * pad;            // 扩边后的栅格尺寸
            int ox = pad, oy = pad;                               // 本体在扩边画布中的栅格偏移
            outW = cw * step; outH = ch * step;
            outLeft = canvasLeft - pad * step; outTop = canvasTop - pad * step;

            // ---------- 本体 alpha 掩码（扩边画布）----------
            var maskA = new float[cw * ch];
            // Alpha comes from the top byte of each pixel. Padding cells keep an alpha of 0, which
            // later guarantees that outside pixels exist for the distance fields.
            for (int y = 0; y < ph; y++)
                for (int x = 0; x < pw; x++)
                    maskA[(y + oy) * cw + (x + ox)] = ((pixels[y * pw + x] >> 24) & 255) / 255f;

            // Accumulates every layer. It starts fully transparent, which is why the shadow can
            // write straight into it.
            int[] fx = new int[cw * ch];          // 最顶层输出（ARGB premul）

            // ---------- 投影: 位移 alpha -> 模糊 -> 染色(Clr) -> 不透明度(Opct) ----------
            if (lfx.HasShadow)
            {
                // Shadow writes fx directly; glow comes second and is composited over the shadow
                // wherever the glow alpha passes the threshold.
                int r = BlurRadius(lfx.ShadowBlur * k);
                // The unshifted mask is blurred; the offset is applied when reading it. Sources
                // that fall outside the padded grid are skipped, so the shadow is clipped at the
                // grid edge.
                float[] s = BlurAlpha(maskA, cw, ch, r);
                byte cR = lfx.ShadowColor.R, cG = lfx.ShadowColor.G, cB = lfx.ShadowColor.B;
                float opct = (float)lfx.ShadowOpacity;
                // The offset is rounded to whole cells, so the shadow shifts by integer cells
                // only.
                int dx = (int)Math.Round(sx), dy = (int)Math.Round(sy);
                for (int y = 0; y < ch; y++)
                {
                    int sy0 = y - dy;
                    if (sy0 < 0 || sy0 >= ch) continue;
                    for (int x = 0; x < cw; x++)
                    {
                        int sx0 = x - dx;
                        if (sx0 < 0 || sx0 >= cw) continue;
                        // Faint values at or below 0.003 are dropped, which leaves those cells
                        // transparent.
                        float a = s[sy0 * cw + sx0] * opct;
                        if (a <= 0.003f) continue;
                        fx[y * cw + x] = Premul(cR, cG, cB, a);
                    }
                }
            }

            // ---------- 外发光: 扩散 alpha -> 模糊 -> 染色 ----------
            if (lfx.HasGlow)
            {
                int r = BlurRadius(lfx.GlowBlur * k);
                float[] g = BlurAlpha(maskA, cw, ch, r);
                // 扩展(Choke): 截掉低 alpha 部分, 收窄外缘过渡, 近似 PS 的扩展
                double choke = 0;
                // The choke is normalised against twice the blur and clamped to 0..0.9. For
                // example, GlowChoke 4 with GlowBlur 10 gives 0.2.
                if (lfx.GlowBlur > 0) { choke = lfx.GlowChoke / (lfx.GlowBlur * 2.0); if (choke < 0) choke = 0; if (choke > 0.9) choke = 0.9; }
                byte cR = lfx.GlowColor.R, cG = lfx.GlowColor.G, cB = lfx.GlowColor.B;
                float opct = (float)lfx.GlowOpacity;
                var glow = new int[cw * ch];
                for (int i = 0; i < g.Length; i++)
                {
                    float a = g[i];
                    // Remaps alpha so that values below the choke go negative and are skipped. For
                    // example, with choke 0.2, an alpha of 0.5 becomes 0.3/0.8 = 0.375.
                    if (choke > 0) a = (a - (float)choke) / (float)(1 - choke);
                    if (a <= 0.003f) continue;
                    a *= opct;
                    glow[i] = Premul(cR, cG, cB, a);
                }
                CompositeOver(fx, glow, cw * ch);
            }

            // ---------- 描边(外部/居中): 掩码距离场 -> alpha 带 -> 染色 ----------
            float[] maskR = null, distMaskR = null;
            if (strokeOut > 0 || insideStroke)
            {
                var m = new bool[cw * ch];
                // Distances are measured against a hard mask that is thresholded at half alpha.
                for (int i = 0; i < m.Length; i++) m[i] = maskA[i] >= 0.5f;
                // Distance from the shape, which is positive for outside cells. The inverted field
                // gives each inside cell its depth from the nearest outside cell.
                if (strokeOut > 0) maskR = DistanceField(m, cw, ch);
                if (insideStroke) distMaskR = DistanceField(Invert(m), cw, ch);
            }
            if (strokeOut > 0)
            {
                // This uses the exact band width, while strokeOut above was rounded up only for
                // padding.
                double bandOut = lfx.StrokeStyle == "CtrF" ? lfx.StrokeSize * k / 2.0 : lfx.StrokeSize * k;
                byte cR = lfx.StrokeColor.R, cG = lfx.StrokeColor.G, cB = lfx.StrokeColor.B;
                // Stroke strength comes from the colour's own alpha channel.
                float sa = lfx.StrokeColor.A / 255f;
                var stroke = new int[cw * ch];
                // A gradient needs at least two stops; otherwise a solid colour is used. The band
                // covers outside cells only, so for "CtrF" just the outer half is drawn here.
                if (lfx.HasStrokeGradient && lfx.StrokeGradientStops != null && lfx.StrokeGradientStops.Count >= 2)
                    FillStrokeBandGradient(stroke, cw, ch, ox, oy, pw, ph, lfx, maskR, bandOut, maskA, sa, false);
                else
                    for (int i = 0; i < stroke.Length; i++)
                        if (maskR[i] < bandOut && maskA[i] < 0.5f) stroke[i] = Premul(cR, cG, cB, sa);
                // Softening is applied only when the size is at least 2 source pixels.
                if (lfx.StrokeSize >= 2) stroke = SmoothEdges(stroke, cw, ch);
                CompositeOver(fx, stroke, cw * ch);
            }

            // ---------- 本体 + 颜色/渐变/图案叠加 ----------
            var fill = new int[cw * ch];
            // BlockCopy offsets are in bytes, 4 per int. Row y of pixels lands at padded row y+oy,
            // column ox.
            for (int y = 0; y < ph; y++)
                Buffer.BlockCopy(pixels, y * pw * 4, fill, ((y + oy) * cw + ox) * 4, pw * 4);
            // Overlays change only the body copy. The overlay code treats these pixels as
            // premultiplied.
            ApplyOverlays(fill, cw, ch, ox, oy, pw, ph, step, canvasLeft, canvasTop, lfx, patterns, parts);
            // The body covers the shadow, glow and stroke below it wherever it is opaque.
            CompositeOver(fx, fill, cw * ch);

            // ---------- 内发光: 形状内部向内的羽化 + 反相 ----------
            if (lfx.HasInnerGlow)
            {
                var inv = new bool[cw * ch];
                for (int i = 0; i < inv.Length; i++) inv[i] = maskA[i] >= 0.5f;
                // Because the pad is at least 2 cells, some outside cells always exist, so inside
                // depths stay finite.
                float[] ig = DistanceField(Invert(inv), cw, ch);          // 距形状外的距离; 形状内越深越大
                // Depth over which the glow fades, in cells, at least 1. For example,
                // InnerGlowBlur 5 at step 1 gives 10.
                double blurPx = Math.Max(1, lfx.InnerGlowBlur * 2 * k);
                double choke = lfx.InnerGlowChoke * k;
                var br = new float[cw * ch];
                for (int i = 0; i < br.Length; i++)
                {
                    if (maskA[i] <= 0.5f) continue;
                    // Cells no deeper than the choke get no glow. For example, with choke 2, depth
                    // 1 is skipped, while depth 4 gives d = 2, v = 0.2 and brightness 0.8.
                    double d = ig[i] - choke;
                    if (d <= 0) continue;
                    double v = d / blurPx; if (v > 1) v = 1;
                    br[i] = (float)(1 - v);
                }
                int r = BlurRadius(lfx.InnerGlowBlur * k);
                // Blurring the ramp softens the stepped chamfer distances. It can also spread glow
                // slightly past the mask edge.
                if (r > 0) br = BlurAlpha(br, cw, ch, r);
                float opct = (float)lfx.InnerGlowOpacity;
                float rr = lfx.InnerGlowColor.R / 255f, rg = lfx.InnerGlowColor.G / 255f, rb = lfx.InnerGlowColor.B / 255f;
                for (int i = 0; i < fx.Length; i++)
                {
                    float a = br[i] * opct;
                    if (a <= 0.003f) continue;
                    // Works on un-premultiplied colour and keeps alpha, so the result is a
                    // lightening toward the glow colour. For example, R = 0.2, glow red 1 and a =
                    // 0.5 give 0.2 + 0.8×0.5 = 0.6, which becomes 153 before premultiplying again.
                    int c = fx[i]; int al = (c >> 24) & 255; if (al <= 0) continue;
                    float R = ((c >> 16) & 255) / (float)al, G = ((c >> 8) & 255) / (float)al, B = (c & 255) / (float)al;
                    int nR = To255(R + (1 - R) * rr * a), nG = To255(G + (1 - G) * rg * a), nB = To255(B + (1 - B) * rb * a);
                    fx[i] = al << 24 | (nR * al / 255) << 16 | (nG * al / 255) << 8 | (nB * al / 255);
                }
                parts.Add("内发光");
            }

            // ---------- 光泽(近似): 在边缘处把颜色往“偏移方向”按光泽色压暗 ----------
            if (lfx.HasSatin)
            {
                double rad = lfx.SatinAngle * Math.PI / 180.0;
                // Uses the same angle convention as the shadow offset.
                int ddx = (int)Math.Round(-lfx.SatinDistance * Math.Cos(rad) * k);
                int ddy = (int)Math.Round(lfx.SatinDistance * Math.Sin(rad) * k);
                var shade = new float[cw * ch];
                for (int y = 0; y < ch; y++)
                {
                    int sy0 = y - ddy; if (sy0 < 0 || sy0 >= ch) continue;
                    for (int x = 0; x < cw; x++)
                    {
                        int sx0 = x - ddx; if (sx0 < 0 || sx0 >= cw) continue;
                        int i = y * cw + x;
                        // This is positive where the cell is inside and its offset counterpart is
                        // outside, which marks the edge facing the offset. For example, with ddx =
                        // 3, an inside cell whose source three cells to the left is empty gets
                        // shade 1.
                        float d = maskA[i] - maskA[sy0 * cw + sx0];
                        if (d > 0) shade[i] = d;
                    }
                }
                int r = BlurRadius(lfx.SatinBlur * k);
                if (r > 0) shade = BlurAlpha(shade, cw, ch, r);
                float opct = (float)lfx.SatinOpacity;
                float cr = lfx.SatinColor.R / 255f, cg = lfx.SatinColor.G / 255f, cb = lfx.SatinColor.B / 255f;
                // PS 中光泽：颜色 = srcColor * (1 - s*(1 - 光泽色))；s=1 时取光泽色（典型为黑）
                for (int i = 0; i < fx.Length; i++)
                {
                    float a = shade[i] * opct;
                    if (a <= 0.003f) continue;
                    int c = fx[i]; int al = (c >> 24) & 255; if (al <= 0) continue;
                    float R = ((c >> 16) & 255) / (float)al, G = ((c >> 8) & 255) / (float)al, B = (c & 255) / (float)al;
                    // Darkens toward the satin colour. For example, R = 0.8 with black satin and a
                    // = 0.5 gives 0.4.
                    int nR = To255(R * (1 - a * (1 - cr))), nG = To255(G * (1 - a * (1 - cg))), nB = To255(B * (1 - a * (1 - cb)));
                    fx[i] = al << 24 | (nR * al / 255) << 16 | (nG * al / 255) << 8 | (nB * al / 255);
                }
                parts.Add("光泽(近似)");
            }

            // ---------- 内描边：位于图素不透明区内缘；与形状单色描边共用距离场与 SmoothEdges ----------
            if (insideStroke)
            {
                // The inside band uses the full stroke width, measured inward from the nearest
                // outside cell.
                double bandIn = lfx.StrokeSize * k;
                float saIn = lfx.StrokeColor.A / 255f;
                var inner = new int[cw * ch];
                if (lfx.HasStrokeGradient && lfx.StrokeGradientStops != null && lfx.StrokeGradientStops.Count >= 2)
                    FillStrokeBandGradient(inner, cw, ch, ox, oy, pw, ph, lfx, distMaskR, bandIn, maskA, saIn, true);
                else
                {
                    byte cr = lfx.StrokeColor.R, cg = lfx.StrokeColor.G, cb = lfx.StrokeColor.B;
                    for (int i = 0; i < inner.Length; i++)
                        if (maskA[i] >= 0.5f && distMaskR[i] < bandIn) inner[i] = Premul(cr, cg, cb, saIn);
                }
                if (lfx.StrokeSize >= 2) inner = SmoothEdges(inner, cw, ch);
                // Composited last, so it sits above the body, inner glow and satin.
                CompositeOver(fx, inner, cw * ch);
                parts.Add("内描边带");
            }

            // Names appear in the order the effects were processed, with the overlay name added by
            // ApplyOverlays. The result is an empty string when nothing was added.
            desc = string.Join("·", parts.ToArray());
            return fx;
        }

        /// 描边渐变：inner=true 时仅对形状内描边带采样（内描边）；否则对形状外描边（外描边）
        static void FillStrokeBandGradient(int[] stroke, int w, int h, int ox, int oy, int pw, int ph,
            Lfx2Info lfx, float[] dist, double bandWidth, float[] alpha, float sa, bool inner)
        {
            // Sorting reorders the list held by lfx itself, so the caller sees the stops sorted
            // afterward.
            var stops = lfx.StrokeGradientStops;
            // 按位置原地排序色标
            stops.Sort(delegate (Lfx2Info.GradientStopInfo a, Lfx2Info.GradientStopInfo b) { return a.Offset.CompareTo(b.Offset); });
            // Offsets and colours are flattened into parallel arrays laid out as SampleStops
            // expects.
            var offs = new double[stops.Count];
            var rgba = new byte[stops.Count * 4];
            for (int i = 0; i < stops.Count; i++)
            {
                offs[i] = stops[i].Offset;
                rgba[i * 4] = stops[i].Color.R; rgba[i * 4 + 1] = stops[i].Color.G;
                rgba[i * 4 + 2] = stops[i].Color.B; rgba[i * 4 + 3] = stops[i].Color.A;
            }
            double rad = lfx.StrokeGradientAngle * Math.PI / 180.0;
            double rcos = Math.Cos(rad), rsin = Math.Sin(rad);
            // The centre and diagonal are in raster cells of the unpadded body, so the gradient
            // spans the body even when the stroke lies outside it.
            double cxp = pw * 0.5, cyp = ph * 0.5;                  // 渐变轴心: 本体中心
            double diag = Math.Sqrt(pw * (double)pw + ph * (double)ph);
            double rdist = diag * 0.5;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    bool inBand = inner
                        ? alpha[i] >= 0.5f && dist[i] < bandWidth
                        : dist[i] < bandWidth && alpha[i] < 0.5f;
                    if (!inBand) continue;

                    // Subtracting ox and oy removes the padding, which puts the origin at the body
                    // centre.
                    double px = x - ox - cxp, py = y - oy - cyp;    // 距本体中心(栅格像素)
                    double t;
                    // Linear t projects onto the angle axis, and py is subtracted because canvas y
                    // grows downward. For a 100×100 body at 0°, a cell at px = 50 gives 0.5 +
                    // 50/141.4 ≈ 0.854. Radial t reaches 1 at the corners; outer stroke cells
                    // beyond that use the last stop.
                    if (!lfx.StrokeGradientRadial)
                        t = 0.5 + (px * rcos - py * rsin) / diag;
                    else
                        t = Math.Sqrt(px * px + py * py) / rdist;
                    if (lfx.StrokeGradientReverse) t = 1 - t;

                    SampleStops(offs, rgba, t, out int gr, out int gg, out int gb, out int ga);
                    if (ga <= 0) continue;

                    // Final alpha is the stroke colour alpha times the stop alpha.
                    stroke[i] = Premul((byte)gr, (byte)gg, (byte)gb, sa * ga / 255f);
                }
            }
        }

        /// 颜色叠加 / 渐变叠加 / 图案叠加（优先级：图案 > 渐变 > 颜色）
        static void ApplyOverlays(int[] fill, int w, int h, int ox, int oy, int pw, int ph, int step,
            int canvasLeft, int canvasTop, Lfx2Info lfx, Dictionary<string, PsdPattern> patterns,
            List<string> parts)
        {
            // 图案叠加
            if (lfx.HasPatternOverlay && TryApplyPattern(fill, w, h, ox, oy, step, canvasLeft, canvasTop,
                lfx, patterns)) { parts.Add("图案叠加"); return; }

            // 渐变叠加
            if (lfx.HasGradientOverlay && !lfx.HasSolidOverlay) { ApplyGradient(fill, w, h, ox, oy, pw, ph, step, lfx); parts.Add("渐变叠加"); return; }

            // 颜色叠加
            if (lfx.HasSolidOverlay)
            {
                // This branch runs when no pattern was applied and either the gradient flag is off
                // or the solid flag is on. When both the gradient and solid flags are set, the
                // solid colour is what gets used.
                float opct = (float)lfx.SolidOverlayOpacity;
                byte cR = lfx.SolidOverlayColor.R, cG = lfx.SolidOverlayColor.G, cB = lfx.SolidOverlayColor.B;
                for (int i = 0; i < fill.Length; i++)
                {
                    int a = (fill[i] >> 24) & 255;
                    if (a == 0) continue;
                    // 保留原有 alpha（Normal 混合下 alpha 仍然遵循图素掩码），颜色按 opacity 混合
                    int uR = ((fill[i] >> 16) & 255) * 255 / a, uG = ((fill[i] >> 8) & 255) * 255 / a, uB = (fill[i] & 255) * 255 / a;
                    uR = Blend(uR, cR, opct); uG = Blend(uG, cG, opct); uB = Blend(uB, cB, opct);
                    fill[i] = a << 24 | (uR * a / 255) << 16 | (uG * a / 255) << 8 | (uB * a / 255);
                }
                parts.Add("颜色叠加");
            }
        }

        /// 图案叠加: 图案按比例循环平铺于画布坐标系, 再按本层不透明度混入
        static bool TryApplyPattern(int[] fill, int w, int h, int ox, int oy, int step,
            int canvasLeft, int canvasTop, Lfx2Info lfx, Dictionary<string, PsdPattern> patterns)
        {
            // Returning false lets ApplyOverlays fall through to the gradient or colour overlay.
            if (patterns == null) return false;
            PsdPattern pat;
            if (!patterns.TryGetValue(lfx.PatternId, out pat) || pat == null || pat.Bmp == null || pat.Width <= 0 || pat.Height <= 0) return false;
            double patW = pat.Width * lfx.PatternScale, patH = pat.Height * lfx.PatternScale;   // 源图像单位
            // A tile smaller than one source pixel after scaling is rejected.
            if (patW < 1 || patH < 1) return false;
            float opct = (float)lfx.PatternOpacity;
            int[] ppx = pat.Bmp.Pixels;
            int pWidth = pat.Bmp.PixelWidth, pHeight = pat.Bmp.PixelHeight;
            for (int y = 0; y < h; y++)
            {
                // Tiles are anchored to the canvas origin rather than the layer. Mod keeps
                // negative coordinates in range. For example, a 64-pixel pattern at scale 0.5
                // gives patH = 32; canvas y = −5 maps to 27, and then to bitmap row 54.
                int srcCanvasY = canvasTop + (y - oy) * step;
                double ty = Mod(srcCanvasY, patH);
                int py = (int)(ty * pHeight / patH); if (py >= pHeight) py = pHeight - 1;
                int pr = py * pWidth;
                int fr = y * w;
                for (int x = 0; x < w; x++)
                {
                    int i = fr + x;
                    int a = (fill[i] >> 24) & 255;
                    if (a == 0) continue;
                    int srcCanvasX = canvasLeft + (x - ox) * step;
                    double tx = Mod(srcCanvasX, patW);
                    int px = (int)(tx * pWidth / patW); if (px >= pWidth) px = pWidth - 1;
                    int c = ppx[pr + px];
                    int ca = (c >> 24) & 255;
                    if (ca == 0) continue;
                    // Blend weight is the pattern pixel's alpha times the overlay opacity.
                    float w2 = (ca / 255f) * opct;
                    int pR = (c >> 16) & 255, pG = (c >> 8) & 255, pB = c & 255;
                    // Pattern pixels are read as premultiplied, so partial-alpha colour is divided
                    // back out before blending.
                    if (ca < 255) { pR = pR * 255 / ca; pG = pG * 255 / ca; pB = pB * 255 / ca; }
                    int uR = ((fill[i] >> 16) & 255) * 255 / a, uG = ((fill[i] >> 8) & 255) * 255 / a, uB = (fill[i] & 255) * 255 / a;
                    uR = Blend(uR, pR, w2); uG = Blend(uG, pG, w2); uB = Blend(uB, pB, w2);
                    // alpha 保持不透明区域, 图案不会落到透明区外
                    fill[i] = a << 24 | (uR * a / 255) << 16 | (uG * a / 255) << 8 | (uB * a / 255);
                }
            }
            return true;
        }

        /// 渐变叠加: 沿渐变角/径向按色标采样，取代本体颜色，alpha 再乘以色标 alpha。
        static void ApplyGradient(int[] fill, int w, int h, int ox, int oy, int pw, int ph, int step,
            Lfx2Info lfx)
        {
            var stops = lfx.GradientStops;
            // With no stops the body is left unchanged, but the caller still records the overlay
            // name.
            if (stops == null || stops.Count == 0) return;
            stops.Sort(delegate (Lfx2Info.GradientStopInfo a, Lfx2Info.GradientStopInfo b) { return a.Offset.CompareTo(b.Offset); });  // 按位置原地排序色标
            var offs = new double[stops.Count];
            var rgba = new byte[stops.Count * 4];
            for (int i = 0; i < stops.Count; i++)
            {
                offs[i] = stops[i].Offset;
                rgba[i * 4] = stops[i].Color.R; rgba[i * 4 + 1] = stops[i].Color.G;
                rgba[i * 4 + 2] = stops[i].Color.B; rgba[i * 4 + 3] = stops[i].Color.A;
            }
            double rad = lfx.GradientAngle * Math.PI / 180.0;       // PS 0° = 自左向右; 屏幕坐标 Y 反向
            double rcos = Math.Cos(rad), rsin = Math.Sin(rad);
            double cx = pw * 0.5, cy = ph * 0.5;                     // 渐变锚点: 本体几何中心
            double diag = Math.Sqrt(pw * (double)pw + ph * (double)ph);   // 线性渐变的全色轨道长度(对角线)
            double rdist = diag * 0.5;                                 // 径向渐变半径为对角线的一半

            for (int y = 0; y < h; y++)
            {
                double py = y - oy - cy;
                int fr = y * w;
                for (int x = 0; x < w; x++)
                {
                    int i = fr + x;
                    int a = (fill[i] >> 24) & 255;
                    if (a == 0) continue;
                    double px = x - ox - cx;
                    double t;
                    if (!lfx.GradientRadial)
                        t = 0.5 + (px * rcos - py * rsin) / diag;        // 先投到渐变轨道, 再落在 0..1
                    else
                        t = Math.Sqrt(px * px + py * py) / rdist;        // 径向渐变: 像素到中心距离/半径, >1 为外推
                    if (lfx.GradientReverse) t = 1 - t;

                    int r, g, b, tA;
                    SampleStops(offs, rgba, t, out r, out g, out b, out tA);
                    // A cell whose stop is transparent keeps its original body colour.
                    if (tA <= 0) continue;
                    // 有效 alpha 多乘一个色标 alpha
                    int ea = a * tA / 255;
                    fill[i] = ea << 24 | (r * ea / 255) << 16 | (g * ea / 255) << 8 | (b * ea / 255);
                }
            }
        }

        /// 渐变位置 t (开始=0 .. 结束=1) -> RGBA
        internal static void SampleStops(double[] offs, byte[] rgba, double t, out int r, out int g, out int b, out int a)
        {
            // Expects offsets sorted ascending and at least one stop. Values of t outside the stop
            // range take the end colours.
            int m = offs.Length;
            if (t <= offs[0]) { r = rgba[0]; g = rgba[1]; b = rgba[2]; a = rgba[3]; return; }
            if (t >= offs[m - 1]) { int o4 = (m - 1) * 4; r = rgba[o4]; g = rgba[o4 + 1]; b = rgba[o4 + 2]; a = rgba[o4 + 3]; return; }
            for (int i = 1; i < m; i++)
            {
                if (t <= offs[i])
                {
                    // Guards against division by zero when two stops share an offset. For example,
                    // stops black at 0 and white at 1 with t = 0.25 give 64 on each channel.
                    double f = (t - offs[i - 1]) / Math.Max(1e-9, offs[i] - offs[i - 1]);
                    int o0 = (i - 1) * 4, o1 = i * 4;
                    r = Lerp(rgba[o0], rgba[o1], f); g = Lerp(rgba[o0 + 1], rgba[o1 + 1], f);
                    b = Lerp(rgba[o0 + 2], rgba[o1 + 2], f); a = Lerp(rgba[o0 + 3], rgba[o1 + 3], f);
                    return;
                }
            }
            // Reached only when no comparison holds, such as a NaN t, and yields transparent
            // black.
            r = g = b = a = 0;
        }

        // ============================================================ 高斯模糊(分离式 Box 模糊 x3)
        // 三遍分离式 Box 模糊近似高斯，只处理 alpha 通道。
        static int BlurRadius(double blurPx)
        {
            // Any positive blur gives a radius of at least 1, capped at 64. For example, 0.3
            // becomes 1 and 100 becomes 64.
            if (blurPx <= 0) return 0;
            int r = (int)Math.Round(blurPx);
            if (r < 1) r = 1;
            if (r > 64) r = 64;
            return r;
        }

        static float[] BlurAlpha(float[] a, int w, int h, int r)
        {
            // Works on a copy, so the caller's array is never changed.
            if (r <= 0) return (float[])a.Clone();
            var src = (float[])a.Clone();
            var tmp = new float[src.Length];
            // Three horizontal-then-vertical box passes approximate a Gaussian, each with width
            // 2r+1. Results alternate between tmp and src, ending in src.
            for (int pass = 0; pass < 3; pass++) { BoxH(src, tmp, w, h, r); BoxV(tmp, src, w, h, r); }
            return src;
        }

        static void BoxH(float[] src, float[] dst, int w, int h, int r)
        {
            int div = 2 * r + 1;
            for (int y = 0; y < h; y++)
            {
                int row = y * w;
                float acc = 0;
                // Pre-fills the sliding window for x = 0, repeating edge values. For example, with
                // r = 1 and row [1,0,0], acc = 1+1+0 = 2, so dst[0] = 2/3.
                for (int x = -r; x <= r; x++) acc += src[row + Clamp(x, 0, w - 1)];
                for (int x = 0; x < w; x++)
                {
                    dst[row + x] = acc / div;
                    // Each step adds the entering sample and removes the leaving one, so the cost
                    // per pixel does not depend on r.
                    acc += src[row + Clamp(x + r + 1, 0, w - 1)] - src[row + Clamp(x - r, 0, w - 1)];
                }
            }
        }

        static void BoxV(float[] src, float[] dst, int w, int h, int r)
        {
            int div = 2 * r + 1;
            for (int x = 0; x < w; x++)
            {
                float acc = 0;
                // Same sliding window as BoxH, run down each column with edge values repeated.
                for (int y = -r; y <= r; y++) acc += src[Clamp(y, 0, h - 1) * w + x];
                for (int y = 0; y < h; y++)
                {
                    dst[y * w + x] = acc / div;
                    acc += src[Clamp(y + r + 1, 0, h - 1) * w + x] - src[Clamp(y - r, 0, h - 1) * w + x];
                }
            }
        }

        // 两遍 8 邻域距离变换(倒角 3-4 核, 距离单位: 像素) ============================
        static float[] DistanceField(bool[] mask, int w, int h)
        {
            const float INF = 1e9f;
            var d = new float[mask.Length];
            // Mask cells are sources at distance 0. If the mask has no set cells, every value
            // stays at 1e9/3.
            for (int i = 0; i < d.Length; i++) d[i] = mask[i] ? 0 : INF;
            for (int y = 0; y < h; y++)
            {
                int r = y * w;
                for (int x = 0; x < w; x++)
                {
                    float v = d[r + x];
                    if (v == 0) continue;
                    // The forward pass looks left and up; orthogonal steps cost 3 and diagonal
                    // steps 4.
                    if (x > 0) v = Min(v, d[r + x - 1] + 3);
                    if (y > 0)
                    {
                        v = Min(v, d[r - w + x] + 3);
                        if (x > 0) v = Min(v, d[r - w + x - 1] + 4);
                        if (x < w - 1) v = Min(v, d[r - w + x + 1] + 4);
                    }
                    d[r + x] = v;
                }
            }
            for (int y = h - 1; y >= 0; y--)
            {
                int r = y * w;
                for (int x = w - 1; x >= 0; x--)
                {
                    float v = d[r + x];
                    if (v == 0) continue;
                    // The backward pass looks right and down, completing the 8-neighbour
                    // propagation.
                    if (x < w - 1) v = Min(v, d[r + x + 1] + 3);
                    if (y < h - 1)
                    {
                        v = Min(v, d[r + w + x] + 3);
                        if (x < w - 1) v = Min(v, d[r + w + x + 1] + 4);
                        if (x > 0) v = Min(v, d[r + w + x - 1] + 4);
                    }
                    d[r + x] = v;
                }
            }
            // Dividing by 3 gives pixel units. A diagonal neighbour ends up at 1.33 instead of the
            // exact 1.414.
            for (int i = 0; i < d.Length; i++) d[i] /= 3f;   // 水平/垂直权重 3 -> 1 像素
            return d;
        }

        /// <summary>
        /// Used to measure depth inside a shape by computing distances to the outside.
        /// </summary>
        static bool[] Invert(bool[] m)
        {
            var o = new bool[m.Length];
            for (int i = 0; i < m.Length; i++) o[i] = !m[i];
            return o;
        }

        /// 对描边 alpha 做一轮半径 1 的 Box 模糊, 近似 PS 的抗锯齿(边缘柔化, 过渡 ~1px)
        static int[] SmoothEdges(int[] stroke, int w, int h)
        {
            // Blurs alpha and each premultiplied channel with a single radius-1 box pass, giving
            // about a 1-pixel transition.
            var fa = new float[stroke.Length];
            for (int i = 0; i < fa.Length; i++) fa[i] = ((stroke[i] >> 24) & 255) / 255f;
            var tmp = new float[fa.Length];
            BoxH(fa, tmp, w, h, 1); BoxV(tmp, fa, w, h, 1);
            var outC = new int[stroke.Length];
            var fc = new float[stroke.Length];
            // Shifts 0, 8 and 16 select blue, green and red.
            for (int sh = 0; sh <= 16; sh += 8)
            {
                for (int i = 0; i < fc.Length; i++) fc[i] = ((stroke[i] >> sh) & 255) / 255f;
                BoxH(fc, tmp, w, h, 1); BoxV(tmp, fc, w, h, 1);
                for (int i = 0; i < fc.Length; i++) outC[i] |= Math.Min(255, (int)(fc[i] * 255 + 0.5f)) << sh;
            }
            for (int i = 0; i < stroke.Length; i++)
            {
                // Alpha and the premultiplied colour are blurred alike, so colour and alpha stay
                // in step at the edges.
                int a = (int)(fa[i] * 255 + 0.5f);
                // Each channel is capped at alpha, keeping the result a valid premultiplied
                // colour. The array passed in is overwritten and returned.
                if (a <= 0) stroke[i] = 0;
                else { if (a > 255) a = 255; int c = outC[i]; stroke[i] = (a << 24) | (Math.Min(a, (c >> 16) & 255) << 16) | (Math.Min(a, (c >> 8) & 255) << 8) | Math.Min(a, c & 255); }
            }
            return stroke;
        }

        // ============================================================
        // Porter-Duff “over”，全部按 *预乘* ARGB 整数运算。
        static void CompositeOver(int[] dst, int[] src, int len)
        {
            for (int i = 0; i < len; i++)
            {
                int s = src[i];
                int sa = (s >> 24) & 255;
                // An opaque source replaces the destination, and a transparent one leaves it as it
                // is.
                if (sa == 255) { dst[i] = s; continue; }
                if (sa == 0) continue;
                int d = dst[i];
                int ia = 255 - sa;
                int dR = (d >> 16 & 255) * ia / 255, dG = (d >> 8 & 255) * ia / 255, dB = (d & 255) * ia / 255;
                // The destination is scaled by the inverse source alpha and added to the source.
                // For example, half red (a = 128, R = 128) over opaque blue gives alpha 255, R =
                // 128 and B = 127.
                dst[i] = (Math.Min(255, sa + (d >> 24 & 255) * ia / 255) << 24)
                       | (Math.Min(255, (s >> 16 & 255) + dR) << 16)
                       | (Math.Min(255, (s >> 8 & 255) + dG) << 8)
                       | Math.Min(255, (s & 255) + dB);
            }
        }

        static int Premul(byte r, byte g, byte b, float a)
        {
            // Alpha is rounded and capped at 255. For example, red 255 at a = 0.5 gives alpha 128
            // and R = 128.
            int aa = (int)(a * 255 + 0.5f);
            if (aa > 255) aa = 255;
            return (aa << 24) | (r * aa / 255 << 16) | (g * aa / 255 << 8) | (b * aa / 255);
        }

        /// <summary>
        /// Linear blend from v toward nv by weight w, rounded.
        /// </summary>
        static int Blend(int v, int nv, float w) { return (int)(v + (nv - v) * w + 0.5f); }
        static int Lerp(int a, int b, double f) { return (int)(a + (b - a) * f + 0.5); }
        /// <summary>
        /// Remainder is kept in [0, m), so −5 mod 32 is 27.
        /// </summary>
        static double Mod(double v, double m) { double r = v % m; return r < 0 ? r + m : r; }
        static int Clamp(int v, int lo, int hi) { return v < lo ? lo : (v > hi ? hi : v); }
        static float Min(float a, float b) { return a < b ? a : b; }
    }
}

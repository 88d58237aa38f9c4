/*
 * Turns one raster layer of a parsed PSD document into an editable container: it clips the layer
 * to the canvas, reads its pixels once, and emits either a solid-colour rectangle or an image
 * container backed by a baked bitmap file. Baked bitmaps and grey masks go through PsdImageStore,
 * whose signature-keyed cache lets a repeated import reuse saved files instead of re-rendering.
 * Every image produced, from cache or fresh, is appended to result.Images. Two mask builders
 * sample the layer's mask channel: one aligned to the layer's baked area, one resampled through a
 * container's own position, rotation and flips.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValriLia.PSDImport.Core;
using ValriLia.Web.Models;

namespace ValriLia.PSDImport.Builders
{
    /// <summary>
    /// 像素图层 → 可编辑容器（一个图层一个容器）：
    ///   1) 将图层像素烘焙为一张图片（超出画布部分裁剪）；
    ///   2) 以该图片构建图片容器；
    ///   3) 绑定图层的 Opacity（0~1）与 Visibility。
    /// 纯色/全透明图层走矩形容器快速路径（不经过图片链路）。
    /// </summary>
    internal static class RasterLayerBuilder
    {
        /// <summary>
        /// Returns null for layers wholly off-canvas or without bakeable pixels; otherwise one
        /// container per layer, sized to the visible part. Example: Left=-10, W=50 on a 30-wide
        /// canvas gives vx0=0, vx1=30, so width 30 and needCrop is true.
        /// </summary>
        public static ContainerBase Build(PsdLayer layer, PsdDocument doc, PsdImportResult result, int canvasW, int canvasH)
        {
            // 图层可见区域 = 图层 ∩ 画布的部分（裁剪）。完全在画布外的图层直接跳过（不建占位容器）
            int vx0 = Math.Max(layer.Left, 0);
            int vy0 = Math.Max(layer.Top, 0);
            int vx1 = Math.Min(layer.Left + layer.W, canvasW);
            int vy1 = Math.Min(layer.Top + layer.H, canvasH);
            if (vx1 <= vx0 || vy1 <= vy0)
            {
                PsdImportLog.Info("图层 \"" + layer.Name + "\" 完全在画布外(" + layer.Left + "," + layer.Top + " "
                    + layer.W + "x" + layer.H + ")，跳过");
                return null;
            }
            // needCrop is true only when some edge actually moved; an unclipped layer passes a
            // null crop, which also keeps its cache signature distinct from a clipped one.
            bool needCrop = (vx0 > layer.Left || vy0 > layer.Top || vx1 < layer.Left + layer.W || vy1 < layer.Top + layer.H);
            Rect? crop = needCrop ? new Rect(vx0, vy0, vx1 - vx0, vy1 - vy0) : (Rect?)null;
            // 一次读取像素：纯色检测与后续图像烘焙共用，避免重复读取
            int[] px = doc.GetLayerPixels(layer);
            Color col;
            // A null pixel array skips the fast path; BuildImageOnly then tries its own read.
            if (px != null && TryGetSolidColor(px, out col))
            {
                PsdImportLog.Info("纯色层 \"" + layer.Name + "\" " + layer.W + "x" + layer.H
                    + " → 纯色矩形容器 (ARGB " + col.A + "," + col.R + "," + col.G + "," + col.B + ")");
                doc.ReleaseLayerPixels(layer);
                return new RectangleContainer {
                    LayerName = string.IsNullOrEmpty(layer.Name) ? "图层" : layer.Name,
                    // 容器位置必须匹配图层烘焙图（烘焙从图层可见区域开始）
                    CanvasLeft = needCrop ? vx0 : layer.Left,
                    CanvasTop = needCrop ? vy0 : layer.Top,
                    Width = vx1 - vx0,
                    Height = vy1 - vy0,
                    Opacity = layer.Opacity / 255.0,
                    IsVisible = layer.Visible ? Visibility.Visible : Visibility.Collapsed,
                    ForeFill = { TypeBrush = TypeBrush.SolidBrush, SolidColor = col },
                };
            }
            int wrapLeft, wrapTop;
            // wrapLeft/wrapTop come back as the canvas position of the baked image's first pixel,
            // which can differ from vx0/vy0 when the layer is downsampled.
            var bi = BuildImageOnly(layer, doc, result, crop, out wrapLeft, out wrapTop, px);
            doc.ReleaseLayerPixels(layer);
            if (bi == null) return null;
            if (needCrop)
                PsdImportLog.Info("图层 \"" + layer.Name + "\" 超画布(" + layer.Left + "," + layer.Top + " "
                    + layer.W + "x" + layer.H + ")，裁剪为 (" + wrapLeft + "," + wrapTop + " " + (vx1 - vx0) + "x" + (vy1 - vy0) + ")");
            return new ImageContainer(bi) {
                LayerName = string.IsNullOrEmpty(layer.Name) ? "图层" : layer.Name,
                CanvasLeft = wrapLeft,
                CanvasTop = wrapTop,
                Width = needCrop ? (vx1 - vx0) : layer.W,
                Height = needCrop ? (vy1 - vy0) : layer.H,
                Opacity = layer.Opacity / 255.0,
                IsVisible = layer.Visible ? Visibility.Visible : Visibility.Collapsed,
            };
        }

        /// <summary>
        /// True only when every pixel equals the first one; the colour is then decoded from that
        /// packed ARGB value, treating the colour channels as premultiplied by alpha.
        /// </summary>
        internal static bool TryGetSolidColor(int[] pixels, out Color color)
        {
            color = Colors.Transparent;
            if (pixels == null || pixels.Length == 0) return false;
            int first = pixels[0];
            for (int i = 1; i < pixels.Length; i++)
                if (pixels[i] != first) return false;
            int a = (first >> 24) & 0xFF;
            // Fully transparent input yields transparent black regardless of the stored colour
            // bits.
            if (a == 0) { color = Color.FromArgb(0, 0, 0, 0); return true; }
            // 反预乘还原真实颜色（四舍五入）
            int r = (((first >> 16) & 0xFF) * 255 + a / 2) / a;
            int g = (((first >> 8) & 0xFF) * 255 + a / 2) / a;
            int b = ((first & 0xFF) * 255 + a / 2) / a;
            color = Color.FromArgb((byte)a, (byte)Math.Min(r, 255), (byte)Math.Min(g, 255), (byte)Math.Min(b, 255));
            return true;
        }

        // 除至多 0.1% 的 A>=253 像素外全部 A=255 → 视为无透明/半透明像素，可存 JPG 压体积
        internal static bool AllOpaque(int[] pixels)
        {
            if (pixels == null || pixels.Length == 0) return false;
            // Tolerance scales with size but is at least one pixel: a 2000x1000 layer allows up to
            // 2000 pixels with alpha 253 or 254.
            int bad = Math.Max(1, pixels.Length / 1000);
            int n = 0;
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = (pixels[i] >> 24) & 0xFF;
                // A >= 253 视为视觉不透明（容忍 ≤0.1% 边缘噪点）
                if (a != 255)
                {
                    // Any alpha below 253 fails at once; near-opaque pixels fail only once their
                    // count passes the tolerance.
                    if (a >= 253) { if (++n > bad) return false; }
                    else return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 仅构建图层图像，不创建 ContainerBase 容器。
        /// </summary>
        public static BaseImage BuildImageOnly(PsdLayer layer, PsdDocument doc, PsdImportResult result, Rect? cropCanvasRect,
            out int cropCanvasX, out int cropCanvasY, int[] pixels = null)
        {
            // Default output position is the layer origin, used when there is no crop or the crop
            // leaves an empty range.
            cropCanvasX = layer.Left;
            cropCanvasY = layer.Top;
            // Layers with no size or no pixel data produce no image, and the caller gets null.
            if (layer.W <= 0 || layer.H <= 0 || !layer.HasPixels) return null;
            // 进度缓存：相同(图层,可见裁剪,预乘)签名若已落盘 → 直接复用文件，跳过像素烘焙+编码
            const string cacheTag = "main2";
            // The signature covers the crop rectangle and whether the caller supplied pixels, so
            // each combination is cached separately; the cached entry also carries the canvas
            // anchor used below.
            string sig = PsdImageStore.Sig(cacheTag, layer, (cropCanvasRect.HasValue ? cropCanvasRect.Value.ToString() : "")
                + (pixels != null ? ":pre" : ""));
            string fPath;
            int fPw, fPh, fAx, fAy, fAw, fAh;
            if (PsdImageStore.TryTake(sig, out fPath, out fPw, out fPh, out fAx, out fAy, out fAw, out fAh))
            {
                // On a hit no bitmap is built: the BaseImage points at the stored file with a null
                // bitmap, and the anchor is restored from the cache.
                cropCanvasX = fAx; cropCanvasY = fAy;
                var fBi = new BaseImage(fPath, null, fPw, fPh, ResourceTypeEnum.Image);
                result.Images.Add(fBi);
                PsdImportLog.Info("进度缓存命中: 图层 \"" + layer.Name + "\" 复用 " + fPath + " " + fPw + "x" + fPh);
                return fBi;
            }
            if (pixels == null)
            {
                pixels = doc.GetLayerPixels(layer);
                if (pixels == null) return null;
            }

            // 可见裁剪 / 降采样：先收窄烘焙范围（跳过被裁区）
            int pixelStep = layer.PixelStep;
            int pw = layer.PixelW, ph = layer.PixelH;
            int rectW = pw, rectH = ph;
            int offX = 0, offY = 0;
            if (cropCanvasRect.HasValue)
            {
                // Converts the canvas crop to pixel-grid indices by rounding up. Example:
                // Left=-10, step 2, crop X=0 gives CeilDiv(10,2)=5, and the output anchor becomes
                // -10+5*2=0.
                int x0 = CeilDiv((int)Math.Ceiling(cropCanvasRect.Value.X) - layer.Left, pixelStep);
                int y0 = CeilDiv((int)Math.Ceiling(cropCanvasRect.Value.Y) - layer.Top, pixelStep);
                int x1 = CeilDiv((int)Math.Floor(cropCanvasRect.Value.X + cropCanvasRect.Value.Width) - layer.Left, pixelStep);
                int y1 = CeilDiv((int)Math.Floor(cropCanvasRect.Value.Y + cropCanvasRect.Value.Height) - layer.Top, pixelStep);
                if (x0 < 0) x0 = 0;
                if (y0 < 0) y0 = 0;
                if (x1 > pw) x1 = pw;
                if (y1 > ph) y1 = ph;
                // An empty intersection leaves the full frame and the layer-origin anchor
                // untouched.
                if (x1 > x0 && y1 > y0)
                {
                    offX = x0; offY = y0;
                    rectW = x1 - x0; rectH = y1 - y0;
                    cropCanvasX = layer.Left + x0 * pixelStep;
                    cropCanvasY = layer.Top + y0 * pixelStep;
                }
            }

            int[] frame = pixels;
            // Copies only the cropped rows; offsets and lengths are multiplied by 4 because
            // BlockCopy counts bytes and each pixel is one int.
            if (rectW != pw || rectH != ph)
            {
                frame = new int[rectW * rectH];
                for (int yy = 0; yy < rectH; yy++)
                    System.Buffer.BlockCopy(pixels, ((offY + yy) * pw + offX) * 4, frame, yy * rectW * 4, rectW * 4);
            }

            var wb = new WriteableBitmap(rectW, rectH);
            // The frame is copied straight into the bitmap's int pixel buffer, so both must share
            // the same packed ARGB layout.
            System.Buffer.BlockCopy(frame, 0, wb.Pixels, 0, frame.Length * 4);
            wb.Invalidate();
            PsdImportLog.Info("图层像素合成: " + layer.Name + " " + layer.W + "x" + layer.H
                + (rectW != pw || rectH != ph ? " → 裁切 " + rectW + "x" + rectH : "")
                + (pixelStep > 1 ? " (降采样1/" + pixelStep + ")" : ""));
            // 不透明层存 JPG（体积小、加载快）；含透明像素保留 PNG
            string path = PsdImageStore.SaveTemp(sig, wb, rectW, rectH, cropCanvasX, cropCanvasY, 0, 0, AllOpaque(frame) ? ".jpg" : ".png");
            // Unlike the mask builders, a failed save here aborts the layer with an exception
            // instead of returning null.
            if (path == null)
                throw new InvalidOperationException("保存图层图像失败: " + layer.Name);
            PsdImportLog.Info("图层图像已保存: " + path + " (" + layer.Name + ")");

            var bi = new BaseImage(path, wb, rectW, rectH, ResourceTypeEnum.Image);
            PsdImportLog.Info("BaseImage 构造完成: " + path + " 宽高 " + bi.Width + "x" + bi.Height);
            result.Images.Add(bi);
            return bi;
        }

        /// <summary>
        /// Uncropped convenience form: pixels are read inside, and the output position is
        /// discarded.
        /// </summary>
        public static BaseImage BuildImageOnly(PsdLayer layer, PsdDocument doc, PsdImportResult result)
        {
            int a, b;
            return BuildImageOnly(layer, doc, result, null, out a, out b);
        }

        // 读取蒙版通道 → 灰度蒙版 BaseImage；
        // 无蒙版或任何失败均返回 null（调用方回落像素烘焙）。
        internal static BaseImage TryBuildMaskImage(PsdLayer layer, PsdDocument doc, PsdImportResult result, Rect? cropCanvasRect)
        {
            try
            {
                PsdChannel mask;
                int mx, my;
                byte outside, flags;
                // Mask origin (mx,my) is in canvas coordinates and may differ from the layer
                // origin; outside is the value used beyond the mask buffer, and flags bit 0 marks
                // inversion.
                if (!layer.TryGetMaskChannel(out mask, out mx, out my, out outside, out flags))
                    return null;
                string sig = PsdImageStore.Sig("lmask", layer, cropCanvasRect.HasValue ? cropCanvasRect.Value.ToString() : "");
                string pH; int pwH, phH, axH, ayH, awH, ahH;
                if (PsdImageStore.TryTake(sig, out pH, out pwH, out phH, out axH, out ayH, out awH, out ahH))
                {
                    var hBi = new BaseImage(pH, null, pwH, phH, ResourceTypeEnum.Image);
                    result.Images.Add(hBi);
                    PsdImportLog.Info("进度缓存命中: 蒙版图 \"" + layer.Name + "\" 复用 " + pH + " " + pwH + "x" + phH);
                    return hBi;
                }

                // Mask data is read only after the layer's pixels are ensured, and an empty
                // channel still ends in null.
                doc.EnsureLayerPixels(layer);
                if (mask.Data == null || mask.Data.Length == 0) return null;

                int w = layer.PixelW, h = layer.PixelH, mw = mask.Width;
                int mH = mask.Height;
                bool invert = (flags & 1) != 0;// 反相

                // 可见裁剪：蒙版图与图层烘焙图取同一区域
                int wbW = w, wbH = h;
                int offX = 0, offY = 0;
                if (cropCanvasRect.HasValue)
                {
                    // Crop offsets here are in full-resolution layer coordinates and are not
                    // divided by PixelStep.
                    int x0 = (int)Math.Ceiling(cropCanvasRect.Value.X) - layer.Left;
                    int y0 = (int)Math.Ceiling(cropCanvasRect.Value.Y) - layer.Top;
                    int x1 = (int)Math.Floor(cropCanvasRect.Value.X + cropCanvasRect.Value.Width) - layer.Left;
                    int y1 = (int)Math.Floor(cropCanvasRect.Value.Y + cropCanvasRect.Value.Height) - layer.Top;
                    if (x0 < 0) x0 = 0;
                    if (y0 < 0) y0 = 0;
                    if (x1 > w) x1 = w;
                    if (y1 > h) y1 = h;
                    if (x1 > x0 && y1 > y0)
                    {
                        offX = x0; offY = y0;
                        wbW = x1 - x0; wbH = y1 - y0;
                    }
                }

                int[] maskPx = new int[wbW * wbH];
                for (int yy = 0; yy < wbH; yy++)
                {
                    // Each output pixel is mapped to canvas space and then into the mask buffer,
                    // so a mask smaller than the layer falls back to the outside value around it.
                    int my2 = offY + yy + layer.Top - my;
                    int rowOut = yy * wbW;
                    for (int xx = 0; xx < wbW; xx++)
                    {
                        int mx2 = offX + xx + layer.Left - mx;
                        bool inMask = mx2 >= 0 && mx2 < mw && my2 >= 0 && my2 < mH;
                        int g = inMask ? mask.Data[my2 * mw + mx2] : outside;// 缓冲外按框外默认值
                        if (invert) g = 255 - g;
                        // The grey level is written into alpha and all colour channels, so the
                        // image works both as a grey picture and as an alpha mask.
                        maskPx[rowOut + xx] = (g << 24) | (g << 16) | (g << 8) | g;
                    }
                }

                var mbWb = new WriteableBitmap(wbW, wbH);
                System.Buffer.BlockCopy(maskPx, 0, mbWb.Pixels, 0, maskPx.Length * 4);
                mbWb.Invalidate();
                // Anchor values are passed as zero; the mask image is placed by its caller, not by
                // the cache entry.
                string path = PsdImageStore.SaveTemp(sig, mbWb, wbW, wbH, 0, 0, 0, 0, ".png");
                if (path == null)
                {
                    PsdImportLog.Info("警告: 蒙版图保存失败: \"" + layer.Name + "\"，回落像素烘焙");
                    return null;
                }
                var bi = new BaseImage(path, mbWb, wbW, wbH, ResourceTypeEnum.Image);
                result.Images.Add(bi);
                return bi;
            }
            catch (Exception ex)
            {
                // Any exception becomes null so the caller can bake pixels instead of losing the
                // layer.
                PsdImportLog.Error("蒙版图生成失败（回落像素烘焙）: " + layer.Name, ex);
                return null;
            }
        }

        // 蒙版图作为容器 MaskImageBrush，对画面施加透明度驱动（灰度=遮罩）
        internal static void AttachMaskImage(ContainerBase c, BaseImage maskBi, double w, double h)
        {
            // The brush is stretched to the given size with no offset, so the mask covers the
            // container exactly when w and h match its size.
            var mb = new ImageBrushValue(maskBi, false) { Width = w, Height = h, TranX = 0, TranY = 0 };
            mb.ImageFrom = maskBi;
            c.ShowMaskImage = true;
            c.MaskImageBrush = mb;
        }

        // 容器蒙版：按容器自身变换（中心/宽高/旋转/翻转）把图层蒙版重采样为容器尺寸的灰度蒙版图
        internal static BaseImage TryBuildUserMaskForContainer(PsdLayer layer, PsdDocument doc, PsdImportResult result, ContainerBase c)
        {
            try
            {
                PsdChannel mask;
                int mx, my;
                byte outside, flags;
                if (!layer.TryGetMaskChannel(out mask, out mx, out my, out outside, out flags))
                    return null;
                // The signature includes position, size, rotation and both flips, so any change to
                // the container's transform produces a fresh mask instead of a stale cached one.
                string sig = PsdImageStore.Sig("cmask", layer,
                    c.CanvasLeft + "," + c.CanvasTop + "," + c.Width + "," + c.Height
                    + "," + c.RotateAngle + "," + c.showXFlip + "," + c.showYFlip);
                string p2; int pw2, ph2, ax2, ay2, aw2, ah2;
                if (PsdImageStore.TryTake(sig, out p2, out pw2, out ph2, out ax2, out ay2, out aw2, out ah2))
                {
                    var cBi = new BaseImage(p2, null, pw2, ph2, ResourceTypeEnum.Image);
                    result.Images.Add(cBi);
                    PsdImportLog.Info("进度缓存命中: 容器蒙版 \"" + layer.Name + "\" 复用 " + p2 + " " + pw2 + "x" + ph2);
                    return cBi;
                }
                doc.EnsureLayerPixels(layer);
                if (mask.Data == null || mask.Data.Length == 0) return null;

                int w = (int)Math.Round(c.Width), h = (int)Math.Round(c.Height);
                // Sizes rounding to zero or above 16,000,000 pixels are refused and return null.
                if (w <= 0 || h <= 0 || (long)w * h > 16000000) return null;// 防止极端尺寸

                int mw = mask.Width, mh = mask.Height;
                bool invert = (flags & 1) != 0;// 反相

                double cx = c.CanvasLeft + c.Width / 2.0, cy = c.CanvasTop + c.Height / 2.0;
                double ang = c.RotateAngle * Math.PI / 180.0;
                double cos = Math.Cos(ang), sin = Math.Sin(ang);
                bool fx = c.showXFlip, fy = c.showYFlip;

                int[] px = new int[w * h];
                for (int yy = 0; yy < h; yy++)
                {
                    int row = yy * w;
                    for (int xx = 0; xx < w; xx++)
                    {
                        // 容器本地坐标 → 画布坐标（翻转后绕中心旋转）
                        double dx = xx + 0.5 - c.Width / 2.0, dy = yy + 0.5 - c.Height / 2.0;
                        // Flips are applied before rotation, matching the order of the transform
                        // the container itself displays.
                        if (fx) dx = -dx;
                        if (fy) dy = -dy;
                        double ocx = cx + cos * dx - sin * dy;
                        double ocy = cy + sin * dx + cos * dy;
                        // Nearest-neighbour lookup: the canvas point is floored, then shifted into
                        // the mask buffer by its origin.
                        int mx2 = (int)Math.Floor(ocx) - mx;
                        int my2 = (int)Math.Floor(ocy) - my;
                        int g = (mx2 >= 0 && mx2 < mw && my2 >= 0 && my2 < mh) ? mask.Data[my2 * mw + mx2] : outside;
                        if (invert) g = 255 - g;
                        px[row + xx] = (g << 24) | (g << 16) | (g << 8) | g;
                    }
                }
                var wb = new WriteableBitmap(w, h);
                System.Buffer.BlockCopy(px, 0, wb.Pixels, 0, px.Length * 4);
                wb.Invalidate();
                string path = PsdImageStore.SaveTemp(sig, wb, w, h, 0, 0, 0, 0, ".png");
                if (path == null)
                {
                    PsdImportLog.Info("警告: 容器蒙版图保存失败: \"" + layer.Name + "\"（容器保持可编辑，蒙版丢失）");
                    return null;
                }
                var bi = new BaseImage(path, wb, w, h, ResourceTypeEnum.Image);
                result.Images.Add(bi);
                return bi;
            }
            catch (Exception ex)
            {
                // Failure leaves the container unmasked but still editable; null signals that to
                // the caller.
                PsdImportLog.Error("容器蒙版图生成失败（容器保持可编辑，蒙版丢失）: " + layer.Name, ex);
                return null;
            }
        }
        // 向上取整除法（处理负坐标），step<=1 视为 1:1
        private static int CeilDiv(int v, int step)
        {
            // Rounds toward positive infinity for both signs: 5/2 gives 3, and -5/2 truncates to
            // -2, which is already the ceiling of -2.5.
            if (step <= 1) return v;
            if (v > 0) return (v + step - 1) / step;
            return v / step;
        }
    }
}

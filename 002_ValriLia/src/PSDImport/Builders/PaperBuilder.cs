/*
 * Turns a parsed PSD layer tree into a canvas-sized Paper whose containers follow the layer list
 * order. Build resolves pattern resources once and passes them down to BuildList, which recurses
 * through BuildGroup for groups. For each layer it picks one of four paths: group, text, pixels
 * with baked styles, or plain raster. Before building, LinkAdjustments attaches clipped adjustment
 * layers to their base layer. After each layer is handled, its pixels are released from the
 * document, even when building fails. When there are no layers, or the document is composite-only,
 * the flat composite image becomes the single container.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using ValriLia.PSDImport.Core;
using ValriLia.PSDImport.Tags;
using ValriLia.Web.Models;

namespace ValriLia.PSDImport.Builders
{
    /// <summary>
    /// 图层树 → 页面：画布尺寸的 Paper，图层按自下而上的顺序成为容器；
    /// 分组 → 文件夹容器（子页面与画布同尺寸，子容器保持画布坐标）；
    /// 文字图层 → TextLayerBuilder；带图层样式的像素图层 → 样式烘焙进图像；其余像素图层 → RasterLayerBuilder。
    /// 剪贴到下方图层的调整图层并入该图层的调整链；其余调整图层忽略（记警告）。
    /// </summary>
    internal static class PaperBuilder
    {
        public static void Build(PsdDocument doc, PsdImportResult result)
        {
            Paper paper = new Paper();
            paper.Width = doc.Width;
            paper.Height = doc.Height;
            paper.Fill.TypeBrush = TypeBrush.TransParent;
            result.Paper = paper;

            // If pattern parsing throws, patterns stays null and import continues;
            // EffectRasterizer.Bake then receives null for patterns.
            Dictionary<string, PsdPattern> patterns = null;
            try { patterns = PatternResolver.Resolve(doc.PatternResources); }
            catch (Exception ex) { PsdImportLog.Error("图案资源解析失败（图案叠加不烘焙）", ex); }

            List<PsdLayer> roots = doc.RootLayers ?? new List<PsdLayer>();
            // A document flagged CompositeOnly ignores its layer tree even when that tree is not
            // empty.
            if (roots.Count == 0 || doc.CompositeOnly)
            {
                // 无图层（或仅合成图）：合成图作为一个图层导入
                ContainerBase cc = BuildComposite(doc, result);
                if (cc != null) paper.Containers.Add(cc);
                return;
            }
            foreach (ContainerBase c in BuildList(roots, doc, result, patterns))
                paper.Containers.Add(c);
        }

        private static List<ContainerBase> BuildList(List<PsdLayer> layers, PsdDocument doc, PsdImportResult result,
            Dictionary<string, PsdPattern> patterns)
        {
            // Linking must run before the loop, so each base layer already holds its
            // AdjustmentChain when its builder runs.
            LinkAdjustments(layers, result);
            List<ContainerBase> list = new List<ContainerBase>();
            foreach (PsdLayer layer in layers)
            {
                // Adjustment layers never become containers of their own; they only matter through
                // a base layer's chain.
                if (layer.IsClosingDivider || (layer.IsAdjustmentLayer && !layer.IsGroup)) continue;
                ContainerBase c = null;
                try
                {
                    // The branch order sets priority: a group is never treated as text, and text
                    // is never baked, even if it has styles or pixels.
                    if (layer.IsGroup)
                        c = BuildGroup(layer, doc, result, patterns);
                    else if (layer.IsTextLayer)
                        c = TextLayerBuilder.Build(layer, doc, result, doc.Width, doc.Height);
                    else if (layer.Lfx2Info != null && EffectRasterizer.HasBakeableEffects(layer.Lfx2Info) && layer.HasPixels)
                        c = BuildWithEffects(layer, doc, result, patterns);
                    else if (layer.HasPixels)
                        c = RasterLayerBuilder.Build(layer, doc, result, doc.Width, doc.Height);
                    else
                        PsdImportLog.Info("图层 \"" + layer.Name + "\" 无像素，跳过");
                }
                catch (OutOfMemoryException) { throw; }
                catch (Exception ex)
                {
                    PsdImportLog.Error("图层构建失败: " + layer.Name, ex);
                    result.Warnings.Add("图层“" + layer.Name + "”导入失败：" + ex.Message);
                    c = null;
                }
                finally
                {
                    // Releasing here bounds pixel memory to about one layer at a time, and it also
                    // runs for skipped and failed layers.
                    doc.ReleaseLayerPixels(layer);
                }
                if (c != null) list.Add(c);
            }
            return list;
        }

        /// <summary>剪贴到下方像素图层的调整图层归入该图层的调整链（按自下而上顺序）。</summary>
        private static void LinkAdjustments(List<PsdLayer> layers, PsdImportResult result)
        {
            // baseLayer is the most recent unclipped layer that adjustments may clip onto; null
            // means there is no valid base.
            PsdLayer baseLayer = null;
            foreach (PsdLayer l in layers)
            {
                if (l.IsClosingDivider) continue;
                if (l.IsAdjustmentLayer && !l.IsGroup)
                {
                    // Hidden adjustments and those with no base fall into the same ignored branch
                    // with a warning.
                    if (l.Clipping != 0 && baseLayer != null && l.Visible)
                    {
                        if (baseLayer.AdjustmentChain == null) baseLayer.AdjustmentChain = new List<PsdLayer>();
                        baseLayer.AdjustmentChain.Add(l);
                    }
                    else
                    {
                        result.Warnings.Add("调整图层“" + l.Name + "”未剪贴到像素图层，已忽略");
                    }
                    continue;
                }
                // Layers that are themselves clipped leave baseLayer unchanged, so in [pixel A,
                // clipped pixel B, clipped adjustment], the adjustment joins A's chain. Groups and
                // text layers reset the base to null.
                if (l.Clipping == 0) baseLayer = (l.IsGroup || l.IsTextLayer) ? null : l;
            }
        }

        private static ContainerBase BuildGroup(PsdLayer group, PsdDocument doc, PsdImportResult result, Dictionary<string, PsdPattern> patterns)
        {
            // Recursion builds children first; group nesting depth is bounded only by the tree
            // itself.
            List<ContainerBase> children = BuildList(group.Children ?? new List<PsdLayer>(), doc, result, patterns);
            if (children.Count == 0)
            {
                PsdImportLog.Info("空组 \"" + group.Name + "\"，跳过");
                return null;
            }
            // The child page and folder both match the canvas size at origin 0,0, so child
            // coordinates stay in canvas space without any offset.
            Paper child = new Paper();
            child.Width = doc.Width;
            child.Height = doc.Height;
            child.Fill.TypeBrush = TypeBrush.TransParent;
            child.CanvasLeft = 0;
            child.CanvasTop = 0;
            foreach (ContainerBase c in children) child.Containers.Add(c);
            FolderContainer fc = new FolderContainer();
            fc.Width = doc.Width;
            fc.Height = doc.Height;
            fc.CanvasLeft = 0;
            fc.CanvasTop = 0;
            fc.Child = child;
            fc.LayerName = string.IsNullOrEmpty(group.Name) ? "组" : group.Name;
            // PSD opacity is 0–255, so 255 maps to 1.0 and 128 maps to about 0.502.
            fc.Opacity = group.Opacity / 255.0;
            fc.IsVisible = group.Visible ? Visibility.Visible : Visibility.Collapsed;
            PsdImportLog.Info("组 \"" + group.Name + "\" → 文件夹容器（" + children.Count + " 个子容器）");
            return fc;
        }

        /// <summary>图层样式（投影/发光/描边/叠加）烘焙进图层图像，容器覆盖扩边后的范围。</summary>
        private static ContainerBase BuildWithEffects(PsdLayer layer, PsdDocument doc, PsdImportResult result, Dictionary<string, PsdPattern> patterns)
        {
            // The signature keys a cached baked image; on a cache hit, the layer pixels are never
            // read and BaseImage gets no bitmap.
            string sig = PsdImageStore.Sig("fx", layer, "");
            string path; int pw, ph, ax, ay, aw, ah;
            BaseImage bi;
            if (PsdImageStore.TryTake(sig, out path, out pw, out ph, out ax, out ay, out aw, out ah))
            {
                bi = new BaseImage(path, null, pw, ph, ResourceTypeEnum.Image);
            }
            else
            {
                int[] px = doc.GetLayerPixels(layer);
                // When pixels or a usable bake are missing, the plain raster path is used and the
                // styles are dropped.
                if (px == null) return RasterLayerBuilder.Build(layer, doc, result, doc.Width, doc.Height);
                string desc;
                int[] baked = EffectRasterizer.Bake(px, layer.PixelW, layer.PixelH, layer.PixelStep, layer.Left, layer.Top,
                    layer.Lfx2Info, patterns, out ax, out ay, out aw, out ah, out desc);
                // Bake returns the expanded bounds in canvas units, while pixels are stored at
                // 1/step scale. For example, aw=400 with step 2 gives pw=200. A step below 1 is
                // treated as 1.
                int step = Math.Max(1, layer.PixelStep);
                pw = aw / step;
                ph = ah / step;
                // A length mismatch means the dimensions do not agree, so copying would over- or
                // under-fill the bitmap.
                if (baked == null || baked.Length != pw * ph) return RasterLayerBuilder.Build(layer, doc, result, doc.Width, doc.Height);
                WriteableBitmap wb = new WriteableBitmap(pw, ph);
                // BlockCopy counts bytes, so each int pixel is 4 bytes.
                Buffer.BlockCopy(baked, 0, wb.Pixels, 0, baked.Length * 4);
                wb.Invalidate();
                // Saving under the signature lets a later TryTake reuse this result.
                path = PsdImageStore.SaveTemp(sig, wb, pw, ph, ax, ay, aw, ah, ".png");
                if (path == null) throw new InvalidOperationException("保存图层图像失败: " + layer.Name);
                bi = new BaseImage(path, wb, pw, ph, ResourceTypeEnum.Image);
                PsdImportLog.Info("图层样式已烘焙: \"" + layer.Name + "\" " + desc);
            }
            result.Images.Add(bi);
            // The container spans the expanded bounds ax, ay, aw, ah. When step exceeds 1, the
            // smaller pw×ph image is stretched to fill them.
            return new ImageContainer(bi)
            {
                LayerName = string.IsNullOrEmpty(layer.Name) ? "图层" : layer.Name,
                CanvasLeft = ax,
                CanvasTop = ay,
                Width = aw,
                Height = ah,
                Opacity = layer.Opacity / 255.0,
                IsVisible = layer.Visible ? Visibility.Visible : Visibility.Collapsed,
            };
        }

        /// <summary>合成图（最大兼容性保存的扁平图）作为一个图像容器。</summary>
        private static ContainerBase BuildComposite(PsdDocument doc, PsdImportResult result)
        {
            // The composite must hold exactly Width×Height pixels; otherwise, nothing is imported
            // and only a warning is left.
            if (doc.CompositePixels == null || doc.CompositePixels.Length != doc.Width * doc.Height)
            {
                result.Warnings.Add("文件没有可导入的图层");
                return null;
            }
            WriteableBitmap wb = new WriteableBitmap(doc.Width, doc.Height);
            Buffer.BlockCopy(doc.CompositePixels, 0, wb.Pixels, 0, doc.CompositePixels.Length * 4);
            wb.Invalidate();
            // A fully opaque composite is saved as JPEG, and one with any transparency as PNG. No
            // signature is passed.
            string path = PsdImageStore.SaveTemp(null, wb, doc.Width, doc.Height, 0, 0, 0, 0,
                RasterLayerBuilder.AllOpaque(doc.CompositePixels) ? ".jpg" : ".png");
            if (path == null) throw new InvalidOperationException("保存合成图失败");
            BaseImage bi = new BaseImage(path, wb, doc.Width, doc.Height, ResourceTypeEnum.Image);
            result.Images.Add(bi);
            return new ImageContainer(bi)
            {
                LayerName = "背景",
                CanvasLeft = 0,
                CanvasTop = 0,
                Width = doc.Width,
                Height = doc.Height,
            };
        }
    }
}

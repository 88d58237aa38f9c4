/*
 * Exports the page as PSD layers. Each part of the page is rendered into straight
 * (unpremultiplied) R, G, B, A byte planes, trimmed to its visible pixels and handed to
 * PsdFileWriter, which builds the layers and writes the file. Folders become hidden groups whose
 * children are placed through a composed GroupTransform. Text containers keep their type data and
 * effects as well as their pixels. The premult flag is passed by ref through every render, so it
 * is detected once on the first rendered band and reused for the rest of the export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValriLia.PSDImport.Core;

namespace ValriLia
{
    public partial class MainPage
    {
        /// <summary>
        /// Extra pixels kept on every side of a container's render area so effects outside its box
        /// are still captured.
        /// </summary>
        const int PSD_EFFECT_MARGIN = 100;

        #region PSD: composite

        /// <summary>The rendered page (scaled) as the file's merged image at full page size, over white.</summary>
        CompositeRLEData EncodeCompositeRLEFromBitmap(WriteableBitmap bmp, int width, int height, bool cmyk)
        {
            // The bitmap's own pixel size and the target page size are passed separately to the
            // writer.
            return PsdFileWriter.EncodeComposite(bmp.Pixels, bmp.PixelWidth, bmp.PixelHeight, width, height, cmyk);
        }

        /// <summary>A white merged image.</summary>
        CompositeRLEData EncodeCompositeRLEFromSolid(int width, int height, bool cmyk)
        {
            return PsdFileWriter.EncodeSolid(width, height, cmyk);
        }

        static string SanitizeLayerName(string name)
        {
            return PsdFileWriter.SanitizeLayerName(name);
        }

        void WritePSDDocument(Stream stream, int width, int height, List<PSDLayer> layers, CompositeRLEData composite, ref bool? premult, bool cmyk)
        {
            PsdFileWriter.Write(stream, width, height, layers, composite, cmyk);
        }

        #endregion

        #region PSD: layers

        /// <summary>The page's background (its fill) as the bottom layer; null when the page is transparent.</summary>
        PSDLayer RenderPaperBackgroundLayer(Paper paper, DependencyObject paperItem, int width, int height, ref bool? premult)
        {
            CustomerBrush fill = paper.Fill;
            // A missing or transparent fill yields no layer, so the first container becomes the
            // bottom layer.
            if (fill == null || fill.TypeBrush == TypeBrush.TransParent) return null;
            // Full-page planes with one byte per pixel per channel: a 1000x1500 page gives four
            // arrays of 1,500,000 bytes each.
            byte[] R = new byte[width * height], G = new byte[width * height], B = new byte[width * height], A = new byte[width * height];
            if (fill.TypeBrush == TypeBrush.SolidBrush)
            {
                Color c = fill.SolidColor;
                // A solid fill is written directly without rendering, so its colour and alpha are
                // exact.
                for (int i = 0; i < R.Length; i++) { R[i] = c.R; G[i] = c.G; B[i] = c.B; A[i] = c.A; }
            }
            else
            {
                // Other brushes are rendered through a page-sized Rectangle with no offset; if
                // nothing shows, no layer is made.
                var rect = new System.Windows.Shapes.Rectangle { Width = width, Height = height, Fill = fill.LayouterBrush };
                if (!RenderElementPlanes(rect, width, height, new TranslateTransform(), ref premult, R, G, B, A, 0, 0))
                    return null;
            }
            // The background is never cropped: it always covers the whole page at 0,0, fully
            // opaque and visible.
            return PsdFileWriter.MakePixelLayer("背景", 0, 0, width, height, R, G, B, A, 255, true);
        }

        /// <summary>
        /// One container as PSD layers: text (not forced to pixels) keeps its type data and effects; everything
        /// else is rendered as it shows. gt maps the container's page coordinates when it sits in a folder.
        /// </summary>
        List<PSDLayer> RenderContainerLayer(ContainerBase cb, ItemsControl containers, int width, int height,
            ref bool? premult, ref int pixelLayerIndex, GroupTransform gt)
        {
            // The container is exported from its live visual, so it must be realised on screen;
            // otherwise this throws, and a folder caller records the failure.
            DependencyObject item = containers.ItemContainerGenerator.ContainerFromItem(cb);
            Canvas cbb = GetClickedItem(item, typeof(Canvas)) as Canvas;
            if (cbb == null) throw new Exception("图层未显示，无法导出");

            // Name fallback is LayerName, then Title, then type name plus a counter; with two
            // pixel layers already made, that gives "TextContainer #3".
            string layerName = SanitizeLayerName(!string.IsNullOrEmpty(cb.LayerName) ? cb.LayerName :
                !string.IsNullOrEmpty(cb.Title) ? cb.Title : cb.GetType().Name + " #" + (pixelLayerIndex + 1));
            double savedOpacity = cbb.Opacity;
            // Opacity is clamped to 0..1 and scaled: 0.5 gives 127.5, which Math.Round takes to
            // 128.
            byte opacity255 = (byte)Math.Round(Math.Max(0, Math.Min(1, savedOpacity)) * 255);
            bool visible = cb.IsVisible == Visibility.Visible;
            TextContainer tc = cb as TextContainer;
            bool editableText = tc != null && !ShouldForcePixelPath(cb);
            // Only editable text gets its background and border as a separate layer; in every
            // other case they are baked into the one pixel layer.
            bool separateBgBorder = editableText && HasBgOrBorder(cb);
            bool keepEffects = editableText && HasLayerEffect(cb);

            int bw, bh, BL, BT;
            RenderArea(cb, gt, out bw, out bh, out BL, out BT);

            var result = new List<PSDLayer>();
            // Effects are hidden on the canvas only when they are exported as Lfx2 data, so they
            // are not also baked into the pixels.
            List<UIElement> hidden = keepEffects ? SuppressVisualEffects(cbb) : null;
            // Rendering runs at full opacity because the real opacity goes into the layer record
            // as opacity255; rendering with it would apply it twice.
            cbb.Opacity = 1;
            try
            {
                if (separateBgBorder)
                {
                    var bg = BakeStandaloneBgBorderLayer(cb, cbb, opacity255, visible, layerName, ref premult, gt);
                    if (bg != null) result.Add(bg);
                }
                byte[] R, G, B, A;
                int left, top, cw, ch;
                bool ok = RenderTiledTextLayer(cb, cbb, containers, bw, bh, BL, BT, cb.Width, cb.Height, gt, separateBgBorder, ref premult,
                    out R, out G, out B, out A, out left, out top, out cw, out ch);
                // Nothing visible was rendered. Editable text still gets an empty text layer,
                // while other containers return whatever was collected, possibly an empty list.
                if (!ok)
                {
                    if (editableText)
                    {
                        // Effects and opacity are restored before the empty text layer is built,
                        // and hidden is cleared so the finally block does not restore them again.
                        if (hidden != null) { RestoreVisualEffects(hidden); hidden = null; }
                        cbb.Opacity = savedOpacity;
                        // The bg/border layer was already made above.
                        var empty = BuildEmptyPixelTextLayer(cb, tc, cbb, gt, false, ref premult);
                        result.AddRange(empty);
                    }
                    return result;
                }
                // left, top, cw and ch are the render's trimmed box in page pixels.
                PSDLayer layer = PsdFileWriter.MakePixelLayer(layerName, left, top, cw, ch, R, G, B, A, opacity255, visible);
                if (editableText)
                {
                    layer.Name = BuildTextLayerName(tc);
                    // Bounds come from the rendered pixel box. If building the type data fails,
                    // the layer simply stays a pixel layer instead of failing the export.
                    try { layer.TyShData = BuildTyShData(tc, left, top, left + cw, top + ch, true, gt); }
                    catch { layer.TyShData = null; }
                }
                if (keepEffects)
                {
                    var lfx = BuildContainerLfx2(cb);
                    // Effects data is attached only when non-empty.
                    if (lfx != null && lfx.Length > 0) layer.Lfx2Data = lfx;
                }
                // Counts only layers actually produced here; it feeds the fallback names.
                pixelLayerIndex++;
                result.Add(layer);
                return result;
            }
            finally
            {
                // Runs on every path, including exceptions. The opacity reset is wrapped so a
                // failure there cannot replace the original exception.
                if (hidden != null) RestoreVisualEffects(hidden);
                try { cbb.Opacity = savedOpacity; } catch { }
            }
        }

        /// <summary>
        /// The folder's own layers as an editable group (hidden, since the folder is also exported as one
        /// baked layer): end marker, the children bottom to top, then the group's opening record.
        /// </summary>
        List<PSDLayer> RenderFolderGroupLayers(FolderContainer fc, ItemsControl containers, int width, int height,
            ref bool? premult, ref int pixelLayerIndex, GroupTransform gt, List<string> failedLayers)
        {
            Paper child = fc.Child;
            // Missing or empty folders produce nothing, not an empty group.
            if (child == null || child.Containers.Count == 0) return null;
            DependencyObject folderItem = containers.ItemContainerGenerator.ContainerFromItem(fc);
            // The inner ItemsControl holds the realised children; their canvases are found through
            // it.
            ItemsControl inner = FindItemsControl(folderItem, fc, containers);
            if (inner == null) return null;

            // Child page coordinates → folder box → page (and through an outer group, if any).
            double sx = child.Width > 0 ? fc.Width / child.Width : 1;
            double sy = child.Height > 0 ? fc.Height / child.Height : 1;
            var local = new GroupTransform { M11 = sx, M22 = sy, Cx = fc.CanvasLeft, Cy = fc.CanvasTop };
            // Composes local then outer, using the row-vector form x' = M11·x + M21·y + Cx.
            // Example: local sx 0.5, Cx 100 and outer M11 2, Cx 10 give M11 1, Cx 210. Child x =
            // 40 maps to 120 locally, then 250 outside; 1·40 + 210 also gives 250.
            GroupTransform childGt = gt == null ? local : new GroupTransform
            {
                M11 = gt.M11 * local.M11, M12 = gt.M12 * local.M22,
                M21 = gt.M21 * local.M11, M22 = gt.M22 * local.M22,
                Cx = gt.M11 * local.Cx + gt.M21 * local.Cy + gt.Cx,
                Cy = gt.M12 * local.Cx + gt.M22 * local.Cy + gt.Cy
            };

            string groupName = SanitizeLayerName(!string.IsNullOrEmpty(fc.LayerName) ? fc.LayerName : "组");
            var list = new List<PSDLayer>();
            // Layers run bottom to top, so the closing divider (section type 3) comes first and
            // the open-folder record (type 1) comes last, above its children.
            list.Add(new PSDLayer { Name = "</Layer group>", Channels = EmptyChannels(), SectionType = 3, Visible = false });
            foreach (ContainerBase cb in child.Containers)
            {
                // Hidden and zero-sized children are skipped.
                if (cb.IsVisible != Visibility.Visible || cb.Width <= 0 || cb.Height <= 0) continue;
                try
                {
                    List<PSDLayer> r;
                    FolderContainer sub = cb as FolderContainer;
                    // Nested folders recurse with childGt as their outer transform. A folder
                    // forced to pixels is rendered as one container.
                    if (sub != null && !ShouldForcePixelPath(cb))
                        r = RenderFolderGroupLayers(sub, inner, width, height, ref premult, ref pixelLayerIndex, childGt, failedLayers);
                    else
                        r = RenderContainerLayer(cb, inner, width, height, ref premult, ref pixelLayerIndex, childGt);
                    if (r != null) list.AddRange(r);
                }
                catch (Exception ex)
                {
                    // A failing child is logged as group/name: message and the loop carries on
                    // with the rest.
                    failedLayers.Add(groupName + "/" + (cb.LayerName ?? cb.GetType().Name) + ": " + ex.Message);
                }
            }
            // The group record is hidden and takes the folder's opacity, clamped and scaled as for
            // containers.
            list.Add(new PSDLayer { Name = groupName, Channels = EmptyChannels(), SectionType = 1, Visible = false,
                Opacity = (byte)Math.Round(Math.Max(0, Math.Min(1, fc.Opacity)) * 255) });
            return list;
        }

        /// <summary>The ItemsControl that shows the folder's children (the first one below the folder's item).</summary>
        static ItemsControl FindItemsControl(DependencyObject root, FolderContainer fc, ItemsControl outer)
        {
            if (root == null) return null;
            // Breadth-first search, so the nearest matching ItemsControl below the folder's item
            // wins.
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                DependencyObject d = queue.Dequeue();
                ItemsControl ic = d as ItemsControl;
                // A match is a control other than the outer one that holds a realised container
                // for the folder's first child. Containers[0] relies on the caller having rejected
                // empty folders.
                if (ic != null && ic != outer && fc.Child != null && ic.ItemContainerGenerator.ContainerFromItem(fc.Child.Containers[0]) != null)
                    return ic;
                int n = VisualTreeHelper.GetChildrenCount(d);
                for (int i = 0; i < n; i++) queue.Enqueue(VisualTreeHelper.GetChild(d, i));
            }
            return null;
        }

        /// <summary>The container's background and border alone (its text hidden) as a layer under the text layer.</summary>
        PSDLayer BakeStandaloneBgBorderLayer(ContainerBase cb, Canvas cbb, byte opacity255, bool visible, string layerName, ref bool? premult, GroupTransform gt)
        {
            if (!HasBgOrBorder(cb)) return null;
            // A standalone Border rebuilt from the container's fill, border, thickness and corner
            // radius, so the text is left out.
            var border = new Border
            {
                Width = cb.Width,
                Height = cb.Height,
                Background = cb.Fill != null && cb.Fill.TypeBrush != TypeBrush.TransParent ? cb.Fill.LayouterBrush : null,
                BorderBrush = cb.BorderBrush != null ? cb.BorderBrush.LayouterBrush : null,
                BorderThickness = new Thickness(cb.BorderThickness),
                CornerRadius = new CornerRadius(cb.CornerRadius)
            };
            int bw, bh, BL, BT;
            RenderArea(cb, gt, out bw, out bh, out BL, out BT);
            // Container box → page: rotation about the centre, then its place (and the group's transform).
            double cx = cb.Width / 2, cy = cb.Height / 2;
            // Chain, applied first to last: rotate about the box centre, move to the canvas
            // position, apply the group transform, then shift by (-BL, -BT) into the render area.
            Matrix m = RotationAbout(cb.RotateAngle, cx, cy);
            m = Multiply(m, new Matrix(1, 0, 0, 1, cb.CanvasLeft, cb.CanvasTop));
            if (gt != null) m = Multiply(m, new Matrix(gt.M11, gt.M12, gt.M21, gt.M22, gt.Cx, gt.Cy));
            m = Multiply(m, new Matrix(1, 0, 0, 1, -BL, -BT));
            byte[] R = new byte[bw * bh], G = new byte[bw * bh], B = new byte[bw * bh], A = new byte[bw * bh];
            if (!RenderElementPlanes(border, bw, bh, new MatrixTransform { Matrix = m }, ref premult, R, G, B, A, 0, 0))
                return null;
            // Trimmed to its visible pixels; returns null when nothing shows.
            return CropToLayer(layerName + " 背景", BL, BT, bw, bh, R, G, B, A, opacity255, visible);
        }

        bool HasBgOrBorder(ContainerBase cb)
        {
            // Any failure reading the brushes counts as having no background or border.
            try
            {
                bool fill = cb.Fill != null && cb.Fill.TypeBrush != TypeBrush.TransParent;
                // A border counts only with positive thickness and a non-transparent brush.
                bool border = cb.BorderThickness > 0 && cb.BorderBrush != null && cb.BorderBrush.TypeBrush != TypeBrush.TransParent;
                return fill || border;
            }
            catch { return false; }
        }

        /// <summary>The area rendered for a container: its rotated box with room for effects, in page pixels.</summary>
        void RenderArea(ContainerBase cb, GroupTransform gt, out int bw, out int bh, out int BL, out int BT)
        {
            // Sizes are at least 1 so a degenerate box still gets an area.
            double w = Math.Max(1, cb.Width), h = Math.Max(1, cb.Height);
            if (gt == null)
            {
                // Without a group, the area is a square: the box diagonal plus both margins, so
                // any rotation about the centre fits. For 300x400 that is 500 + 200 = 700,
                // centred, so BL = CanvasLeft + 150 - 350. The cap keeps it centred but smaller.
                double d = Math.Sqrt(w * w + h * h) + 2 * PSD_EFFECT_MARGIN;
                bw = Math.Min(MAX_TILED_BITMAP_SIZE, (int)Math.Ceiling(d));
                bh = bw;
                BL = (int)Math.Floor(cb.CanvasLeft + w / 2 - bw / 2.0);
                BT = (int)Math.Floor(cb.CanvasTop + h / 2 - bh / 2.0);
                return;
            }
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            // With a group, the square circumscribing the rotation circle is mapped through gt,
            // and the bounding box of its four corners plus the margin is used.
            double r = Math.Sqrt(w * w + h * h) / 2;
            double cx = cb.CanvasLeft + w / 2, cy = cb.CanvasTop + h / 2;
            foreach (var p in new[] { new Point(cx - r, cy - r), new Point(cx + r, cy - r), new Point(cx - r, cy + r), new Point(cx + r, cy + r) })
            {
                double x = gt.M11 * p.X + gt.M21 * p.Y + gt.Cx, y = gt.M12 * p.X + gt.M22 * p.Y + gt.Cy;
                minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
            }
            BL = (int)Math.Floor(minX) - PSD_EFFECT_MARGIN;
            BT = (int)Math.Floor(minY) - PSD_EFFECT_MARGIN;
            // Width and height are capped, so a large mapped box loses its right and bottom parts.
            bw = Math.Min(MAX_TILED_BITMAP_SIZE, (int)Math.Ceiling(maxX) + PSD_EFFECT_MARGIN - BL);
            bh = Math.Min(MAX_TILED_BITMAP_SIZE, (int)Math.Ceiling(maxY) + PSD_EFFECT_MARGIN - BT);
        }

        static Matrix RotationAbout(double angle, double cx, double cy)
        {
            // Degrees to radians. The offsets keep (cx, cy) fixed. At 90° the point (cx+1, cy)
            // maps to (cx, cy+1), which is clockwise on a y-down screen.
            double a = angle * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            return new Matrix(c, s, -s, c, cx - c * cx + s * cy, cy - s * cx - c * cy);
        }

        static Matrix Multiply(Matrix a, Matrix b)
        {
            // Row-vector product: the result applies a first, then b.
            return new Matrix(
                a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);
        }

        /// <summary>Renders an element row band by row band into straight R, G, B, A planes (bw x bh). False when nothing shows.</summary>
        bool RenderElementPlanes(UIElement element, int bw, int bh, Transform transform, ref bool? premult,
            byte[] R, byte[] G, byte[] B, byte[] A, int offX, int offY)
        {
            bool any = false;
            // Only a MatrixTransform's matrix is used; any other Transform is rendered as
            // identity.
            Matrix baseM = transform is MatrixTransform ? ((MatrixTransform)transform).Matrix : Matrix.Identity;
            // Rendered in bands of TILING_SIZE rows so each WriteableBitmap stays bounded in size;
            // the last band may be shorter.
            for (int y0 = 0; y0 < bh; y0 += TILING_SIZE)
            {
                int th = Math.Min(TILING_SIZE, bh - y0);
                var bmp = new WriteableBitmap(bw, th);
                Matrix m = baseM;
                // Shifting up by y0 puts the band's first row at bitmap row 0; offX and offY move
                // the whole window.
                m.OffsetY -= y0 + offY;
                m.OffsetX -= offX;
                bmp.Render(element, new MatrixTransform { Matrix = m });
                bmp.Invalidate();
                int[] px = bmp.Pixels;
                // Detected only on the very first band of the export, then reused through ref. If
                // it is still unknown, premultiplied is assumed.
                if (!premult.HasValue) premult = PsdFileWriter.DetectPremult(px);
                bool pm = premult ?? true;
                for (int i = 0; i < px.Length; i++)
                {
                    int argb = px[i];
                    int a = (argb >> 24) & 0xFF;
                    // Fully transparent pixels are skipped, leaving the planes at zero there.
                    if (a == 0) continue;
                    any = true;
                    int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
                    // Opaque pixels need no unpremultiply; partly transparent ones are divided
                    // back out when the bitmap is premultiplied.
                    if (pm && a < 255) { r = UnpremultValue(r, a); g = UnpremultValue(g, a); b = UnpremultValue(b, a); }
                    // The band bitmap is bw wide, so index i within the band lands at y0·bw + i in
                    // the full planes.
                    int o = y0 * bw + i;
                    R[o] = (byte)r; G[o] = (byte)g; B[o] = (byte)b; A[o] = (byte)a;
                }
            }
            return any;
        }

        /// <summary>Crops full-area planes to their visible pixels and makes the layer; null when nothing shows.</summary>
        static PSDLayer CropToLayer(string name, int left, int top, int bw, int bh, byte[] R, byte[] G, byte[] B, byte[] A, byte opacity, bool visible)
        {
            // Sentinels: maxX stays -1 when no pixel has alpha.
            int minX = bw, minY = bh, maxX = -1, maxY = -1;
            for (int y = 0; y < bh; y++)
                for (int x = 0; x < bw; x++)
                    if (A[y * bw + x] != 0)
                    {
                        if (x < minX) minX = x; if (x > maxX) maxX = x;
                        if (y < minY) minY = y; if (y > maxY) maxY = y;
                    }
            if (maxX < 0) return null;
            // Inclusive bounds: alpha at x 10 to 19 gives cw = 10.
            int cw = maxX - minX + 1, ch = maxY - minY + 1;
            byte[] r = new byte[cw * ch], g = new byte[cw * ch], b = new byte[cw * ch], a = new byte[cw * ch];
            for (int y = 0; y < ch; y++)
            {
                int src = (minY + y) * bw + minX;
                // BlockCopy counts bytes; these are byte arrays, so each count is one row of
                // pixels.
                Buffer.BlockCopy(R, src, r, y * cw, cw);
                Buffer.BlockCopy(G, src, g, y * cw, cw);
                Buffer.BlockCopy(B, src, b, y * cw, cw);
                Buffer.BlockCopy(A, src, a, y * cw, cw);
            }
            // The layer's position is moved by the crop origin.
            return PsdFileWriter.MakePixelLayer(name, left + minX, top + minY, cw, ch, r, g, b, a, opacity, visible);
        }

        #endregion

        #region PSD: type tool data

        /// <summary>
        /// The "TySh" block of a text container (point text, origin at its first baseline, through the group's
        /// transform). usePixelBounds: the bounds are the given rendered box; otherwise the container's own box.
        /// </summary>
        byte[] BuildTyShData(TextContainer tc, int left, int top, int right, int bottom, bool usePixelBounds, GroupTransform gt)
        {
            // CRLF is replaced before LF so a CRLF pair becomes one CR, not two.
            string text = (tc.Text ?? "").Replace("\r\n", "\r").Replace('\n', '\r');
            // A non-positive font size falls back to 12.
            double size = tc.FontSize > 0 ? tc.FontSize : 12;
            // The first baseline is taken as 0.85 of the font size below the top: size 20 puts it
            // 17 px down.
            double ox = tc.CanvasLeft, oy = tc.CanvasTop + size * 0.85;
            double m11 = 1, m12 = 0, m21 = 0, m22 = 1;
            if (gt != null)
            {
                // The origin is mapped through the group, and the group's linear part becomes the
                // text transform, so a scaled folder scales the text.
                double x = gt.M11 * ox + gt.M21 * oy + gt.Cx, y = gt.M12 * ox + gt.M22 * oy + gt.Cy;
                ox = x; oy = y; m11 = gt.M11; m12 = gt.M12; m21 = gt.M21; m22 = gt.M22;
            }
            if (!usePixelBounds)
            {
                // The container's own box is rounded and not mapped through gt.
                left = (int)Math.Round(tc.CanvasLeft); top = (int)Math.Round(tc.CanvasTop);
                right = (int)Math.Round(tc.CanvasLeft + tc.Width); bottom = (int)Math.Round(tc.CanvasTop + tc.Height);
            }
            // The PostScript name is preferred, falling back to the family name.
            string fontName = tc.FontClass != null && !string.IsNullOrEmpty(tc.FontClass.Postscript) ? tc.FontClass.Postscript : tc.FontFamily;
            Color color = tc.ForeFill != null ? tc.ForeFill.SolidColor : Colors.Black;
            // Justification codes: 0 left, 1 right, 2 centre.
            int just = tc.TextAlign == TextAlignment.Right ? 1 : tc.TextAlign == TextAlignment.Center ? 2 : 0;
            // The text counts as vertical whenever TextOrientation is anything but Center.
            bool vertical = tc.TextOrientation != TextAlignment.Center;
            return PsdFileWriter.BuildTyShData(text, fontName, size, color, tc.IsBold, tc.IsItalic, just, vertical,
                m11, m12, m21, m22, ox, oy, left, top, right, bottom);
        }

        #endregion

    }
}

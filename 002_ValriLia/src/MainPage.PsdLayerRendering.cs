/*
 * Turns containers into cropped straight-alpha R, G, B and A planes, and decides which containers
 * need that pixel route and which shadow, glow or stroke settings travel with them.
 * RenderTiledTextLayer renders a container in fixed-size tiles twice. The first pass finds the
 * alpha bounding box and the second copies only the pixels inside it. Around the render it moves
 * the container to canvas 0,0 and hides its item's background and border, then restores both in a
 * finally block. SuppressVisualEffects and RestoreVisualEffects share the suppressedEffectValues
 * dictionary, so each suppress call must be followed by a restore with the list it returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client;
using ValriLia;
using ImageTools.Controls;
using ImageTools.IO.Gif;
using ImageTools;
using System.Windows.Controls.Primitives;
using ValriLia.Web;
using Quarafen.ImageEditor;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Looks up the ContainerItem that the ItemsControl generated for cb, saves its background,
        /// border brush and border thickness, and makes them transparent or zero. Returns null, and
        /// changes nothing, when separateBgBorder is false or the lookup fails. In that case the
        /// out values are null, null and a zero Thickness. Pass the result to
        /// RestoreContainerItemBorder.
        /// </summary>
        private ContainerItem SuppressContainerItemBorder(ItemsControl containers, ContainerBase cb, bool separateBgBorder, out Brush oldBg, out Brush oldBb, out Thickness oldBt)
        {
            oldBg = null;
            oldBb = null;
            oldBt = new Thickness(0);
            // Only needed when the container's background and border are exported separately.
            if (!separateBgBorder)
            {
                return null;
            }
            ContainerItem ci = null;
            // A failed lookup is swallowed and treated as no item, so the render goes ahead with
            // the border as it is.
            try { ci = GetClickedItem(containers.ItemContainerGenerator.ContainerFromItem(cb), typeof(ContainerItem)) as ContainerItem; }
            catch { ci = null; }
            if (ci != null)
            {
                oldBg = ci.Background;
                oldBb = ci.BorderBrush;
                oldBt = ci.BorderThickness;
                // Each setter has its own guard, so one failure does not stop the other two from
                // being cleared.
                try { ci.Background = new SolidColorBrush(Colors.Transparent); } catch { }
                try { ci.BorderBrush = new SolidColorBrush(Colors.Transparent); } catch { }
                try { ci.BorderThickness = new Thickness(0); } catch { }
            }
            return ci;
        }

        private static void RestoreContainerItemBorder(ContainerItem ci, Brush oldBg, Brush oldBb, Thickness oldBt)
        {
            if (ci == null) return;
            // Clearing the local value lets a style or template value show again. The saved value
            // is written back only if ClearValue throws.
            try { ci.ClearValue(Control.BackgroundProperty); } catch { try { ci.Background = oldBg; } catch { } }
            try { ci.ClearValue(Control.BorderBrushProperty); } catch { try { ci.BorderBrush = oldBb; } catch { } }
            try { ci.ClearValue(Control.BorderThicknessProperty); } catch { try { ci.BorderThickness = oldBt; } catch { } }
        }

        /// <summary>
        /// Renders <paramref name="cb"/> tile by tile into a bw x bh area and returns the
        /// R, G, B and A planes cropped to the bounding box of its non-transparent pixels,
        /// together with the position (<paramref name="left"/>, <paramref name="top"/>) and
        /// size (<paramref name="cw"/> x <paramref name="ch"/>) of that box.
        /// Returns false when nothing visible was rendered.
        /// </summary>
        private bool RenderTiledTextLayer(ContainerBase cb, Canvas cbb, ItemsControl containers,
            int bw, int bh, int BL, int BT, double W, double H, GroupTransform gt, bool separateBgBorder, ref bool? premult,
            out byte[] R, out byte[] G, out byte[] B, out byte[] A,
            out int left, out int top, out int cw, out int ch)
        {
            // The outs get defaults first so a false return hands back null planes and a zero box.
            R = G = B = A = null;
            left = top = cw = ch = 0;

            // Must be undone on every exit path; the finally block below does this.
            ContainerItem ci = SuppressContainerItemBorder(containers, cb, separateBgBorder, out Brush oldBg, out Brush oldBb, out Thickness oldBt);

            // Save and neutralize CanvasLeft/Top so rendering is frame-stable.
            double oldCanvasLeft = cb.CanvasLeft;
            double oldCanvasTop = cb.CanvasTop;
            // With the offset at zero, the translate path places content only through contentMinX.
            // The matrix path puts the saved offset back inside its own translation terms.
            cb.CanvasLeft = 0;
            cb.CanvasTop = 0;

            try { cbb.UpdateLayout(); } catch { }

            try
            {
                // Centres the W x H content in the bw x bh area; for example bw=1200 and W=800
                // give a centre of 600 and contentMinX=200.
                double exportCenterX = bw / 2.0;
                double exportCenterY = bh / 2.0;
                double contentMinX   = exportCenterX - W / 2.0;
                double contentMinY   = exportCenterY - H / 2.0;

                // Ceiling division. If TILING_SIZE were 512, bw=1200 would give 3 columns, and the
                // last one would be 176 pixels wide.
                int tilesX = (bw + TILING_SIZE - 1) / TILING_SIZE;
                int tilesY = (bh + TILING_SIZE - 1) / TILING_SIZE;

                // Pass 1: find the alpha bounding box over the whole area.
                int bboxMinX = bw, bboxMinY = bh, bboxMaxX = -1, bboxMaxY = -1;

                // The box starts inverted (min = size, max = -1) so the first visible pixel sets
                // it. If bboxMaxX is still -1 after this pass, no alpha was found.
                for (int ty = 0; ty < tilesY; ty++)
                {
                    for (int tx = 0; tx < tilesX; tx++)
                    {
                        int tileW = Math.Min(TILING_SIZE, bw - tx * TILING_SIZE);
                        int tileH = Math.Min(TILING_SIZE, bh - ty * TILING_SIZE);
                        if (tileW < 1 || tileH < 1) continue;
                        int tileOffX = tx * TILING_SIZE;
                        int tileOffY = ty * TILING_SIZE;

                        // A fresh bitmap is made per tile so only one tile's pixels are held at a
                        // time.
                        WriteableBitmap bmp = new WriteableBitmap(tileW, tileH);

                        // With a group transform the full matrix is applied, shifted by the
                        // saved canvas position and the tile origin.
                        if (gt != null)
                        {
                            // The translation maps the saved canvas position through the group
                            // matrix, adds Cx/Cy, then subtracts BL/BT so area coordinates start
                            // at 0. It also subtracts the tile origin so this tile lands at the
                            // bitmap's top-left.
                            bmp.Render(cbb, new MatrixTransform
                            {
                                Matrix = new Matrix(
                                    gt.M11, gt.M12,
                                    gt.M21, gt.M22,
                                    gt.M11 * oldCanvasLeft + gt.M21 * oldCanvasTop + gt.Cx - BL - tileOffX,
                                    gt.M12 * oldCanvasLeft + gt.M22 * oldCanvasTop + gt.Cy - BT - tileOffY)
                            });
                        }
                        else
                        {
                            // For example, with contentMinX=200 and the tile at x=512, the content
                            // is drawn at X=-312 inside this tile.
                            bmp.Render(cbb, new TranslateTransform
                            {
                                X = contentMinX - tileOffX,
                                Y = contentMinY - tileOffY
                            });
                        }
                        // Invalidate is called after Render so the Pixels array holds the rendered
                        // result.
                        bmp.Invalidate();

                        int[] px = bmp.Pixels;
                        for (int py = 0; py < tileH; py++)
                        {
                            int pyRow = py * tileW;
                            for (int px2 = 0; px2 < tileW; px2++)
                            {
                                int argb = px[pyRow + px2];
                                // The top byte of each ARGB int is alpha. Zero-alpha pixels never
                                // widen the box.
                                int a = (argb >> 24) & 0xFF;
                                if (a == 0) continue;
                                int globalX = tileOffX + px2;
                                int globalY = tileOffY + py;
                                if (globalX < bboxMinX) bboxMinX = globalX;
                                if (globalX > bboxMaxX) bboxMaxX = globalX;
                                if (globalY < bboxMinY) bboxMinY = globalY;
                                if (globalY > bboxMaxY) bboxMaxY = globalY;
                            }
                        }

                        // Premultiplication detection from up to a few thousand translucent samples.
                        if (!premult.HasValue)
                        {
                            // A premultiplied pixel can never have a colour channel above its
                            // alpha. So one translucent pixel with, say, a=128 and r=200 proves
                            // the data is straight. Sampling stops at the first such pixel or
                            // after 4001 clean samples. premult is set only when at least one
                            // translucent pixel was seen, so later tiles, or later calls sharing
                            // the ref, can still decide it.
                            int opaqueSamples = 0;
                            bool onlyPremult = true;
                            for (int i = 0; i < px.Length; i++)
                            {
                                int argb = px[i];
                                int a = (argb >> 24) & 0xFF;
                                if (a > 0 && a < 255)
                                {
                                    int ri = (argb >> 16) & 0xFF;
                                    int gi = (argb >> 8) & 0xFF;
                                    int bi = argb & 0xFF;
                                    if (ri > a || gi > a || bi > a)
                                    {
                                        onlyPremult = false;
                                        break;
                                    }
                                    opaqueSamples++;
                                    if (opaqueSamples > 4000) break;
                                }
                            }
                            if (opaqueSamples > 0) premult = onlyPremult;
                        }

                        // Free the bitmap immediately so the per-tile memory is released.
                        bmp = null;
                    }
                }

                // Nothing visible in any tile. The finally block still restores the container.
                if (bboxMaxX < 0)
                {
                    return false; // nothing rendered
                }

                // The box is inclusive, so bboxMinX=10 and bboxMaxX=19 give cw=10.
                cw = bboxMaxX - bboxMinX + 1;
                ch = bboxMaxY - bboxMinY + 1;
                if (gt != null)
                {
                    // On the matrix path, area pixel 0,0 was placed at BL,BT, so the box offset is
                    // added to that.
                    left = BL + bboxMinX;
                    top  = BT + bboxMinY;
                }
                else
                {
                    // On the translate path, the area was centred on the container's centre at its
                    // saved canvas position. For example, oldCanvasLeft=100, W=800, bw=1200 and
                    // bboxMinX=250 give wcx=500 and left=round(500-600+250)=150.
                    double wcx = oldCanvasLeft + W / 2.0;
                    double wcy = oldCanvasTop + H / 2.0;
                    left = (int)Math.Round(wcx - bw / 2.0 + bboxMinX);
                    top  = (int)Math.Round(wcy - bh / 2.0 + bboxMinY);
                }

                int count = cw * ch;
                R = new byte[count];
                G = new byte[count];
                B = new byte[count];
                A = new byte[count];

                // When no translucent sample settled the question, the pixels are treated as
                // premultiplied.
                bool sourcePremult = premult.HasValue ? premult.Value : true;

                // Pass 2: re-render each tile that overlaps the bbox and copy its
                // pixels directly into the output plane slice.
                for (int ty = 0; ty < tilesY; ty++)
                {
                    for (int tx = 0; tx < tilesX; tx++)
                    {
                        int tileOffX = tx * TILING_SIZE;
                        int tileOffY = ty * TILING_SIZE;
                        int tileW = Math.Min(TILING_SIZE, bw - tileOffX);
                        int tileH = Math.Min(TILING_SIZE, bh - tileOffY);
                        if (tileW < 1 || tileH < 1) continue;

                        // Skip tiles that don't intersect the bbox.
                        if (tileOffX + tileW <= bboxMinX || tileOffX > bboxMaxX) continue;
                        if (tileOffY + tileH <= bboxMinY || tileOffY > bboxMaxY) continue;

                        // Each tile overlapping the box is rendered again because pass-1 bitmaps
                        // were dropped. This trades render time for memory.
                        WriteableBitmap bmp = new WriteableBitmap(tileW, tileH);

                        // Both passes must use the same transform so the bbox matches the pixels.
                        if (gt != null)
                        {
                            bmp.Render(cbb, new MatrixTransform
                            {
                                Matrix = new Matrix(
                                    gt.M11, gt.M12,
                                    gt.M21, gt.M22,
                                    gt.M11 * oldCanvasLeft + gt.M21 * oldCanvasTop + gt.Cx - BL - tileOffX,
                                    gt.M12 * oldCanvasLeft + gt.M22 * oldCanvasTop + gt.Cy - BT - tileOffY)
                            });
                        }
                        else
                        {
                            bmp.Render(cbb, new TranslateTransform
                            {
                                X = contentMinX - tileOffX,
                                Y = contentMinY - tileOffY
                            });
                        }
                        bmp.Invalidate();
                        int[] px = bmp.Pixels;

                        for (int py = 0; py < tileH; py++)
                        {
                            int globalY = tileOffY + py;
                            // Rows and columns outside the inclusive box are skipped. The rest map
                            // into the cropped planes row by row.
                            if (globalY < bboxMinY || globalY > bboxMaxY) continue;
                            int pyRow = py * tileW;
                            int cropY = globalY - bboxMinY;
                            // For example, with the box starting at (250,40), the global pixel
                            // (260,45) goes to outIdx = 5*cw + 10.
                            int cropRow = cropY * cw;
                            for (int px2 = 0; px2 < tileW; px2++)
                            {
                                int globalX = tileOffX + px2;
                                if (globalX < bboxMinX || globalX > bboxMaxX) continue;
                                int argb = px[pyRow + px2];
                                int a = (argb >> 24) & 0xFF;
                                int r = (argb >> 16) & 0xFF;
                                int g = (argb >> 8) & 0xFF;
                                int b = argb & 0xFF;
                                // UnpremultValue turns each channel back into a straight value
                                // using alpha. Zero-alpha pixels are left as they are, and opaque
                                // pixels need no change because their premultiplied and straight
                                // values match.
                                if (sourcePremult && a > 0 && a < 255)
                                {
                                    r = UnpremultValue(r, a);
                                    g = UnpremultValue(g, a);
                                    b = UnpremultValue(b, a);
                                }
                                int cropX = globalX - bboxMinX;
                                int outIdx = cropRow + cropX;
                                R[outIdx] = (byte)r;
                                G[outIdx] = (byte)g;
                                B[outIdx] = (byte)b;
                                A[outIdx] = (byte)a;
                            }
                        }
                        bmp = null;
                    }
                }

                return true;
            }
            finally
            {
                // Runs on true, false or an exception: restores the item border, the canvas offset
                // and the layout, each under its own guard.
                RestoreContainerItemBorder(ci, oldBg, oldBb, oldBt);
                try { cb.CanvasLeft = oldCanvasLeft; cb.CanvasTop = oldCanvasTop; } catch { }
                try { cbb.UpdateLayout(); } catch { }
            }
        }

        /// <summary>
        /// Decide whether a container should always go through the pixel path:
        /// tables, path texts, vectors, paths, papers, size marks and media, and
        /// containers with brush effects, stars, rounded fills, padding (except text),
        /// blur, masks or a 3D rotation.
        /// </summary>
        private static bool ShouldForcePixelPath(ContainerBase cb)
        {
            // Returns true at the first matching rule. If reading any property throws, the answer
            // is false.
            try
            {
                if (cb is TableContainer) return true;
                if (cb is PathTextContainer) return true;
                if (cb is VectorContainer) return true;
                if (cb is PathContainer) return true;
                if (cb is PaperContainer) return true;
                if (cb is SizeMarkContainer) return true;
                if (cb is MediaContainer) return true;
                if (cb.ShowBrushOnEffect) return true;
                if (cb.IsStar) return true;
                // Rounded container with a visible fill and no border.
                if (cb.CornerRadius > 0 && cb.BorderThickness == 0 && cb.Fill != null && cb.Fill.TypeBrush != TypeBrush.TransParent) return true;
                // Any padding on a non-text container.
                if ((cb.PaddingBottom > 0 || cb.PaddingLeft > 0 || cb.PaddingRight > 0 || cb.PaddingTop > 0)
                    && !(cb is TextContainer))
                {
                    return true;
                }
                // Blur, masks and 3D rotation.
                if (cb.ShowBlured || cb.ShowMask || cb.ShowMaskImage || Math.Abs(cb.RotateX) > 0.001 || Math.Abs(cb.RotateY) > 0.001) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Recursively set Effect = null on every UIElement under <paramref name="root"/>.
        /// Returns the list of suppressed UIElements so the caller can restore
        /// the Effect value on them afterward.
        /// </summary>
        private readonly Dictionary<UIElement, object> suppressedEffectValues = new Dictionary<UIElement, object>();

        /// <summary>
        /// Walks the visual tree from root depth-first and hides every effect it finds. The
        /// returned list, not the dictionary, says which elements RestoreVisualEffects will touch.
        /// </summary>
        private List<UIElement> SuppressVisualEffects(DependencyObject root)
        {
            List<UIElement> suppressed = new List<UIElement>();
            SuppressVisualEffectsRecursive(root, suppressed);
            return suppressed;
        }

        private void SuppressVisualEffectsRecursive(DependencyObject d, List<UIElement> suppressed)
        {
            if (d == null) return;
            UIElement ui = d as UIElement;
            if (ui != null && ui.Effect != null)
            {
                suppressed.Add(ui);
                // ReadLocalValue gives UnsetValue when the effect comes from a style rather than a
                // local setting. Storing it lets the restore step tell the two cases apart.
                // Visiting an element again overwrites its entry.
                suppressedEffectValues[ui] = ui.ReadLocalValue(UIElement.EffectProperty);
                // A local null overrides both a local and a style-supplied effect while the render
                // runs.
                ui.Effect = null;
            }
            // Children are visited whether or not the parent had an effect, so nested effects are
            // caught too.
            int n = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < n; i++)
            {
                SuppressVisualEffectsRecursive(VisualTreeHelper.GetChild(d, i), suppressed);
            }
        }

        private void RestoreVisualEffects(List<UIElement> suppressed)
        {
            if (suppressed == null) return;
            foreach (UIElement ui in suppressed)
            {
                // A locally set effect is reassigned; otherwise the local value is cleared so an
                // effect that came from a style reappears.
                object saved;
                // The entry is removed as it is used so the dictionary does not keep elements
                // alive after the restore.
                bool hadSaved = suppressedEffectValues.TryGetValue(ui, out saved);
                suppressedEffectValues.Remove(ui);
                try
                {
                    if (hadSaved && saved != DependencyProperty.UnsetValue) ui.SetValue(UIElement.EffectProperty, saved);
                    else ui.ClearValue(UIElement.EffectProperty);
                }
                catch { }
            }
        }

        /// <summary>
        /// Determine whether a container carries a visible shadow, outer glow or text stroke.
        /// </summary>
        private bool HasLayerEffect(ContainerBase cb)
        {
            // A shadow counts only when its flag, data, opacity and colour alpha are all set. A
            // glow needs only its flag, data and colour alpha. A stroke needs a TextContainer with
            // the stroke shown and a non-transparent Color. Any exception gives false.
            try
            {
                if (cb.ShowShadowed && cb.ShadowEffectData != null && cb.ShadowEffectData.Opacity > 0)
                {
                    Color c = cb.ShadowEffectData.Color;
                    if (c.A > 0) return true;
                }
                if (cb.ShowOutLighter && cb.OutLighterEffectData != null)
                {
                    Color c = cb.OutLighterEffectData.Color;
                    if (c.A > 0) return true;
                }
                TextContainer tc = cb as TextContainer;
                if (tc != null && tc.ShowTextStroke)
                {
                    if (tc.Color.A > 0) return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Applies the same visibility tests as HasLayerEffect and passes null for each effect that
        /// fails them. The stroke strength comes from Strenth. The bytes are whatever BuildLfx2Data
        /// produces. An exception returns null.
        /// </summary>
        private byte[] BuildContainerLfx2(ContainerBase cb)
        {
            try
            {
                DropShadowEffectData shadow = (cb.ShowShadowed && cb.ShadowEffectData != null && cb.ShadowEffectData.Opacity > 0 && cb.ShadowEffectData.Color.A > 0) ? cb.ShadowEffectData : null;
                DropShadowEffectData glow = (cb.ShowOutLighter && cb.OutLighterEffectData != null && cb.OutLighterEffectData.Color.A > 0) ? cb.OutLighterEffectData : null;
                Color? stroke = null;
                double strokeStrength = 0;
                TextContainer tc = cb as TextContainer;
                if (tc != null && tc.ShowTextStroke && tc.Color.A > 0)
                {
                    stroke = tc.Color;
                    strokeStrength = tc.Strenth;
                }
                return BuildLfx2Data(shadow, glow, stroke, strokeStrength);
            }
            catch { return null; }
        }
    }
}

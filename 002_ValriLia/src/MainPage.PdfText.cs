/*
 * Draws text layers into a PDF page through PdfSharp. DrawString fits a free text box: it scales
 * the measured text to the box's content area and stretches it horizontally with a graphics
 * transform. DrawCellString positions text inside a grid cell by its alignment and clips it to the
 * cell interior. Both resolve the font the same way, falling back to the font named 黑体 when the
 * requested one is not local or not downloaded. DrawGradientFillPerLine and its helpers paint a
 * multi-stop linear gradient line by line, clipping each colour band to a polygon.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ServiceModel;
using System.Xml.Serialization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using FirstLook.ServiceModel.DomainServices.Client;
using System.Collections.Generic;
using System.Linq;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Security;
using System.Windows.Markup;
using System.Xml.Linq;
using System.Windows.Browser;
using System.Windows.Resources;
using PdfSharp.Pdf;
using XFontStyle = PdfSharp.Drawing.XFontStyleEx;
using System.Windows.Threading;
using System.ServiceModel.DomainServices.Client;
using GeneralInterFace;

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Text is measured at this base size and scaled by FontSize / 400, so a FontSize of 40
        /// gives a scale of 0.1.
        /// </summary>
        private const double FONT_BASE_SIZE = 400.0;
        /// <summary>
        /// Every PDF coordinate and font height below is divided by this; a zero value would make
        /// them infinite.
        /// </summary>
        private double fix;

        /// <summary>
        /// Fills one gradient rectangle per source line, placed by the same alignment and line
        /// spacing as the text, so each line gets the full gradient rather than one band of a tall
        /// box.
        /// </summary>
        private void DrawGradientFillPerLine(
    TextContainer tx,
    XGraphics gfx,
    XRect fullRect,
    string text,
    XFont font)
        {
            string[] sourceLines = text.Split('\n');
            if (sourceLines.Length == 0)
                return;

            // Converts base-size measurements into display units; FontSize 24 gives 0.06.
            double displayScale = tx.FontSize / FONT_BASE_SIZE;

            // Line pitch in display units; FontSize 40 with LineHeight 500 gives 50.
            double lineSpacingPx = tx.FontSize * tx.LineHeight / FONT_BASE_SIZE;

            for (int s = 0; s < sourceLines.Length; s++)
            {
                string srcLine = sourceLines[s];
                // Empty lines are skipped, but s still advances, so later lines keep their
                // vertical slot.
                if (string.IsNullOrEmpty(srcLine))
                    continue;

                // 测量实度
                Size baseTrimSize = MeasureString1(srcLine.TrimEnd(), tx.FontClass, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight, FONT_BASE_SIZE);
                // The full width, including trailing whitespace, positions the line. The trimmed
                // width measured just above sizes the fill, so trailing spaces are not painted.
                Size baseFullSize = MeasureString1(srcLine, tx.FontClass, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight, FONT_BASE_SIZE);

                double trimWidth = baseTrimSize.Width * displayScale;
                double lineWidth = baseFullSize.Width * displayScale;

                double lineX = fullRect.X;
                if (tx.TextAlign == TextAlignment.Center)
                    lineX = fullRect.X + (fullRect.Width - lineWidth) / 2;
                else if (tx.TextAlign == TextAlignment.Right)
                    lineX = fullRect.X + fullRect.Width - lineWidth;

                // Vertical position comes from the source line index, not from a count of drawn
                // lines.
                double lineY = fullRect.Y + s * lineSpacingPx;

                // The fill is FontSize tall, not one line pitch tall.
                var lineRect = new XRect(lineX, lineY, trimWidth, tx.FontSize);

                DrawGradientFillOnClip(tx, gfx, lineRect);
            }
        }


        /// <summary>
        /// Paints the gradient over fillRect, limited by whatever clip gfx already has. Fewer than
        /// two stops draw nothing.
        /// </summary>
        private void DrawGradientFillOnClip(TextContainer tx, XGraphics gfx, XRect fillRect)
        {
            var stopsColl = tx.ForeFill.GradientStopValues;
            if (stopsColl == null || stopsColl.GradientStops == null || stopsColl.GradientStops.Count < 2)
                return;

            var start = stopsColl.StartPoint;
            var end = stopsColl.EndPoint;
            // StartPoint and EndPoint are relative (0..1) and mapped into fillRect with Y flipped.
            // For rect (10,20,100,50), start (0,0) becomes (10,70) and end (1,1) becomes (110,20).
            var gradientOrigin = new XPoint(
                fillRect.X + start.X * fillRect.Width,
                fillRect.Y + (1 - start.Y) * fillRect.Height
            );
            var gradientEnd = new XPoint(
                fillRect.X + end.X * fillRect.Width,
                fillRect.Y + (1 - end.Y) * fillRect.Height
            );
            // The gradient vector; a stop at offset t lies at origin + t·(gx,gy).
            double gx = gradientEnd.X - gradientOrigin.X;
            double gy = gradientEnd.Y - gradientOrigin.Y;
            int count = stopsColl.GradientStops.Count;

            // With exactly two stops one brush spans origin to end, and the stop offsets are not
            // read.
            if (count == 2)
            {
                var c0 = stopsColl.GradientStops[0].Color;
                var c1 = stopsColl.GradientStops[1].Color;
                // Alpha is cast to byte and then int; RGB is passed as is.
                var xc0 = XColor.FromArgb((int)(byte)(c0.A * 1), c0.R, c0.G, c0.B);
                var xc1 = XColor.FromArgb((int)(byte)(c1.A * 1), c1.R, c1.G, c1.B);
                XBrush linearBrush = new XLinearGradientBrush(gradientOrigin, gradientEnd, xc0, xc1);
                gfx.DrawRectangle(linearBrush, fillRect);
            }
            else
            {
                // Each adjacent stop pair gets its own brush between its offset points. Stops at
                // 0, 0.5 and 1 with origin (0,0) and vector (100,0) give bands 0..50 and 50..100.
                for (int i = 0; i < count - 1; i++)
                {
                    double t0 = stopsColl.GradientStops[i].Offset;
                    double t1 = stopsColl.GradientStops[i + 1].Offset;
                    Color c0 = stopsColl.GradientStops[i].Color;
                    Color c1 = stopsColl.GradientStops[i + 1].Color;
                    var clr0 = XColor.FromArgb((int)(byte)(c0.A * 1), c0.R, c0.G, c0.B);
                    var clr1 = XColor.FromArgb((int)(byte)(c1.A * 1), c1.R, c1.G, c1.B);
                    var p0 = new XPoint(gradientOrigin.X + t0 * gx, gradientOrigin.Y + t0 * gy);
                    var p1 = new XPoint(gradientOrigin.X + t1 * gx, gradientOrigin.Y + t1 * gy);
                    var linearBrush = new XLinearGradientBrush(p0, p1, clr0, clr1);
                    // Saving and restoring around each band keeps its clip from intersecting the
                    // next band's clip, which would otherwise leave later bands invisible.
                    var state = gfx.Save();
                    // Without this clip each band would cover the whole fillRect and overpaint the
                    // bands drawn before it.
                    var stripClip = CreateGradientStripClip(fillRect, gradientOrigin, gx, gy, t0, t1);
                    gfx.IntersectClip(stripClip);
                    gfx.DrawRectangle(linearBrush, fillRect);
                    gfx.Restore(state);
                }
            }
        }

        /// <summary>
        /// Builds the part of rect lying between the two lines perpendicular to (gx,gy) at offsets
        /// t0 and t1.
        /// </summary>
        private XGraphicsPath CreateGradientStripClip(
    XRect rect,
    XPoint origin,
    double gx,
    double gy,
    double t0,
    double t1)
        {
            // Near-zero components mean an axis-aligned gradient, handled with a plain rectangle
            // band. If both are near zero, the vertical branch yields a zero-height band.
            bool isVerticalGradient = Math.Abs(gx) < 1e-6;
            bool isHorizontalGradient = Math.Abs(gy) < 1e-6;
            XGraphicsPath path = new XGraphicsPath();

            if (isVerticalGradient)
            {
                // The band is not clamped to rect; the later DrawRectangle of the rect bounds the
                // painted area.
                double y0 = origin.Y + t0 * gy;
                double y1 = origin.Y + t1 * gy;
                double top = Math.Min(y0, y1);
                double bottom = Math.Max(y0, y1);
                path.AddRectangle(new XRect(rect.X, top, rect.Width, bottom - top));
            }
            else if (isHorizontalGradient)
            {
                double x0 = origin.X + t0 * gx;
                double x1 = origin.X + t1 * gx;
                double left = Math.Min(x0, x1);
                double right = Math.Max(x0, x1);
                path.AddRectangle(new XRect(left, rect.Y, right - left, rect.Height));
            }
            else
            {
                // A point p is in the band when gx·p.X + gy·p.Y lies in [cMin, cMax], because
                // origin + t·g projects to cOrigin + t·|g|². With origin (0,0) and g = (3,4), t0 =
                // 0.2 gives 5 and t1 = 0.6 gives 15.
                double denom = gx * gx + gy * gy;
                double cOrigin = (gx * origin.X + gy * origin.Y);
                double cMin = cOrigin + t0 * denom;
                double cMax = cOrigin + t1 * denom;
                // Since denom is positive, the bounds only invert when t0 > t1, that is, for
                // decreasing offsets.
                if (cMin > cMax)
                {
                    double tmp = cMin; cMin = cMax; cMax = tmp;
                }
                var clippedPolygon = ClipRectByTwoLines(rect, gx, gy, cMin, cMax);
                // A result with fewer than three vertices has no area, and the whole rectangle is
                // used instead.
                if (clippedPolygon.Count >= 3)
                {
                    path.AddPolygon(clippedPolygon.ToArray());
                }
                else
                {
                    path.AddRectangle(rect);
                }
            }
            return path;
        }

        /// <summary>
        /// Starts from the rect's corners in order around the edge and keeps the half-planes ≥
        /// cMin, then ≤ cMax.
        /// </summary>
        private List<XPoint> ClipRectByTwoLines(XRect rect, double gx, double gy, double cMin, double cMax)
        {
            List<XPoint> poly = new List<XPoint>
    {
        new XPoint(rect.X,            rect.Y),
        new XPoint(rect.X + rect.Width, rect.Y),
        new XPoint(rect.X + rect.Width, rect.Y + rect.Height),
        new XPoint(rect.X,            rect.Y + rect.Height),
    };
            poly = ClipPolygonByLine(poly, gx, gy, cMin, keepGreater: true);
            poly = ClipPolygonByLine(poly, gx, gy, cMax, keepGreater: false);
            return poly;
        }

        /// <summary>
        /// Clips a polygon against one half-plane, a·x + b·y ≥ c when keepGreater and ≤ c
        /// otherwise, walking each edge including the closing one. The epsilon counts points on the
        /// line as inside.
        /// </summary>
        private List<XPoint> ClipPolygonByLine(
    List<XPoint> poly,
    double a,
    double b,
    double c,
    bool keepGreater)
        {
            // A degenerate polygon passes through unchanged, so one emptied by the first pass
            // stays empty after the second.
            if (poly.Count < 3)
                return poly;

            var outList = new List<XPoint>();
            const double epsilon = 1e-9;

            for (int i = 0; i < poly.Count; i++)
            {
                XPoint p1 = poly[i];
                XPoint p2 = poly[(i + 1) % poly.Count];
                double v1 = a * p1.X + b * p1.Y - c;
                double v2 = a * p2.X + b * p2.Y - c;
                bool in1 = keepGreater ? (v1 >= -epsilon) : (v1 <= epsilon);
                bool in2 = keepGreater ? (v2 >= -epsilon) : (v2 <= epsilon);
                // Inside to inside keeps p1. Inside to outside keeps p1 plus the crossing. Outside
                // to inside keeps only the crossing, since p2 is added on its own turn. Outside to
                // outside adds nothing.
                if (in1)
                {
                    outList.Add(p1);
                    if (!in2)
                        outList.Add(LineIntersect(p1, p2, a, b, c));
                }
                else if (in2)
                {
                    outList.Add(LineIntersect(p1, p2, a, b, c));
                }
            }
            return outList;
        }

        /// <summary>
        /// The line function is linear along the segment, so it reaches zero at t = f1/(f1 − f2);
        /// f1 = 2 and f2 = −6 give t = 0.25. Callers pass one inside and one outside point, so the
        /// divisor is non-zero.
        /// </summary>
        private XPoint LineIntersect(XPoint p1, XPoint p2, double a, double b, double c)
        {
            double f1 = a * p1.X + b * p1.Y - c;
            double f2 = a * p2.X + b * p2.Y - c;
            double t = f1 / (f1 - f2);
            return new XPoint(
                p1.X + t * (p2.X - p1.X),
                p1.Y + t * (p2.Y - p1.Y)
            );
        }

        /// <summary>
        /// Draws the stroke outline first when enabled, then the filled text.
        /// </summary>
        private void DrawString(TextContainer tx, XGraphics gfx, PdfDocument document, bool shadeonly = false)
        {
            if (tx.ShowTextStroke) 
                DrawStringPath(tx, gfx, document, SavePathMode.Stroke);

            string text = Helps.ResetText(tx.FixedText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  "), tx.TextOrientation);
            FontClass font = tx.FontClass;
            // A non-local font in group 2 or higher is swapped for a local font of that group
            // whose FontFamily differs from the font's ID. Every other non-local or null font
            // falls back by name.
            if (tx.FontClass != null && !tx.FontClass.IsLocal) {
                if (tx.FontClass.FontGroup > 1) {
                    FontClass font2 = MoldViewModel.Fonts.FirstOrDefault(p => p.IsLocal && p.FontGroup == tx.FontClass.FontGroup && p.FontFamily != tx.FontClass.ID);
                    if (font2!= null)
                        font = font2;
                    else
                        font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                } else 
                    font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
            } else if (tx.FontClass == null)
                font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
            if (!MoldViewModel.IsDownloaded(font))
                font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");

            // The font is dereferenced before the try, so a missing fallback fails here without
            // the wrapped message.
            string fontFamily = font.FontFamily;
            // Unicode encoding with the font always embedded.
            var options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);

            try
            {
                // Empty or single-newline text draws no fill, though the stroke above may already
                // be drawn.
                if (text != string.Empty && text != "\n")
                {
                    // A stored base size of zero or infinity would give zero or infinite scales,
                    // so the text is measured instead.
                    Size size = new Size(tx.baseWidth, tx.baseHeight);
                    if (double.IsInfinity(size.Height) || double.IsInfinity(size.Width) || size.Height == 0 || size.Width == 0)
                        size = MeasureString(text, font, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight);

                    Helps.Count(text.Split('\n'));
                    // The share of the box left after padding; Height 100 with padding 10 + 10
                    // gives 100/120 ≈ 0.83.
                    double paddingYRatio = tx.Height / (tx.Height + tx.PaddingTop + tx.PaddingBottom);
                    double paddingXRatio = tx.Width / (tx.Width + tx.PaddingLeft + tx.PaddingRight);
                    // Scale factors stretch the measured text to the content area; width 200 over
                    // measured 400 gives 0.5.
                    double scaleX = (tx.Width * paddingXRatio) / size.Width;  
                    double scaleY = (tx.Height * paddingYRatio) / size.Height;

                    // The font is sized by the vertical scale only; the horizontal difference is
                    // applied by the transform below. scaleY 0.1 with fix 1 gives 40.
                    double fontHeight = FONT_BASE_SIZE * scaleY / fix;
    
                    XFontStyle xfontstyle = XFontStyle.Regular;
                    // Bold is not applied to families starting with "Source Han".
                    if (tx.IsBold && !font.FontFamily.StartsWith("Source Han"))
                        xfontstyle |= XFontStyle.Bold;
                    if (tx.IsItalic)
                        xfontstyle |= XFontStyle.Italic;
                    if (tx.IsUnderline)
                        xfontstyle |= XFontStyle.Underline;

                    XFont xfont = new XFont(fontFamily, fontHeight , xfontstyle, options);
                    // Side and top insets come from fixed offsets plus the font's own metrics,
                    // clamped at zero before scaling. BaseLineOffset is added after the clamp.
                    double fontPaddingLeft = scaleX * Math.Max(40 + (font.Width), 0);
                    double fontPaddingRight = scaleX * Math.Max(52 + (font.Width), 0);
                    double fontPaddingTop = 0;
                    fontPaddingTop = scaleY * (Math.Max(10 + font.Height, 0) + font.BaseLineOffset);

                    XTextFormatter tf = new XTextFormatter(gfx);
                    // Only the solid colour is used for the fill here.
                    var fore = tx.ForeFill.SolidColor;
                    var _foreclr = XColor.FromArgb((int)(byte)(fore.A * 1), (int)fore.R, (int)fore.G, (int)fore.B);
                    var brush = new XSolidBrush(_foreclr);

                    double top = tx.CanvasTop + fontPaddingTop + tx.PaddingTop * paddingYRatio;
                    double left = tx.CanvasLeft + fontPaddingLeft + tx.PaddingLeft * paddingXRatio;
                    // Stretching X by scaleX/scaleY turns the scaleY-sized glyphs into scaleX
                    // width. Left is divided first so it lands back in place: a factor of 2 maps
                    // 100 to 50, and the transform returns it to 100. The transform is not undone
                    // in this method.
                    left /= (scaleX / scaleY);
                    gfx.ScaleTransform(scaleX / scaleY, 1);
                    // The width subtracts all horizontal insets and converts them into
                    // pre-transform units. Width and height are clamped to zero, and everything is
                    // divided by fix.
                    var layout = new XRect(left / fix, top / fix, Math.Max(0,((tx.Width * scaleY/scaleX) - tx.PaddingLeft * paddingXRatio * scaleY / scaleX - fontPaddingLeft * scaleY/scaleX 
                        - fontPaddingRight * scaleY / scaleX - tx.PaddingRight * paddingXRatio * scaleY / scaleX)/fix)
                        , Math.Max(0,(tx.Height - fontPaddingTop - tx.PaddingTop * paddingYRatio - tx.PaddingBottom * paddingYRatio)/fix));
                    tf.DrawString(text, xfont, brush, layout, tx.TextAlign, tx.CharacterSpacing, tx.LineHeight);
                }
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Any other failure is rethrown with the text, the requested font name and the
                // original message.
                throw new Exception(string.Format("文字层【{0}】异常，可能是字体【{1}】不支持，请【删格化】该文字层或选用别的字体后再导出,错误信息:{2}", text, tx.FontClass.FontName, e.Message));
            }
        }

        /// <summary>
        /// Draws a grid cell's text at its own font size, aligned inside the cell and clipped to
        /// it.
        /// </summary>
        private void DrawCellString(GridTextContainer tx, XGraphics gfx, PdfDocument document, bool shadeonly = false)
        {
            // The content area subtracts padding on both sides but the border only on the right
            // and bottom. If it is empty, nothing is drawn.
            double maxWidth = (tx.Width - tx.PaddingRight - tx.BorderThick.Right - tx.PaddingLeft) / fix;
            double maxHeight = (tx.Height - tx.PaddingBottom - tx.BorderThick.Bottom - tx.PaddingTop) / fix;
            if (maxWidth <= 0 || maxHeight <= 0)
                return;
            XRect clipRect = new XRect((tx.CanvasLeft + tx.PaddingLeft) / fix,
                (tx.CanvasTop + tx.PaddingTop) / fix, maxWidth, maxHeight);

            // The clip stays on gfx after return; this method does not restore it.
            gfx.IntersectClip(clipRect);

            string text = tx.Text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
            FontClass font = tx.FontClass;
            if (tx.FontClass != null && !tx.FontClass.IsLocal) {
                if (tx.FontClass.FontGroup > 1) {
                    FontClass font2 = MoldViewModel.Fonts.FirstOrDefault(p => p.IsLocal && p.FontGroup == tx.FontClass.FontGroup && p.FontFamily != tx.FontClass.ID);
                    if (font2 != null)
                        font = font2;
                    else
                        font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                } else 
                    font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
            } else if (tx.FontClass == null)
                font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
            // Font resolution matches DrawString.
            if (!MoldViewModel.IsDownloaded(font))
                font = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");

            string fontFamily = font.FontFamily;
            var options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);

            try
            {
                if (text != string.Empty && text != "\n")
                {
                    // 字体参数
                    double fontHeight = tx.FontSize;
                    // 1. 设定字体样式
                    XFontStyle xfontstyle = XFontStyle.Regular;
                    if (tx.IsBold && !font.FontFamily.StartsWith("Source Han"))
                        xfontstyle |= XFontStyle.Bold;
                    if (tx.IsItalic)
                        xfontstyle |= XFontStyle.Italic;
                    if (tx.IsUnderline)
                        xfontstyle |= XFontStyle.Underline;

                    // 2. 创建字体对象
                    XFont xfont = new XFont(fontFamily, fontHeight / fix, xfontstyle, options);


                    // 测量文本实际宽度
                    double dot = 456;
                    // Measures at the real font size. dot is overwritten through out and used
                    // below as a metric divisor.
                    Size textSize = MeasureString2(text, font, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight, fontHeight, out dot);

                    // 文字排版对象
                    XTextFormatter tf = new XTextFormatter(gfx);

                    // 文字颜色
                    var fore = tx.ForeFill.SolidColor;
                    var _foreClr = XColor.FromArgb((int)(byte)(fore.A * 1), (int)fore.R, (int)fore.G, (int)fore.B);
                    var brush = new XSolidBrush(_foreClr);

                    // The baseline offset is stored at base size and scaled here; offset 40 at
                    // FontSize 20 gives 2.
                    double top = tx.CanvasTop + (font.BaseLineOffset) * fontHeight / FONT_BASE_SIZE;
                    double left = tx.CanvasLeft;


                    double vleft = 0;
                    double vTop = 0;
                    if (tx.TextVAlign == VerticalAlignment.Bottom)
                    {
                        // Bottom alignment places the text above the bottom border and padding,
                        // but not above −fontHeight·(1 − BaseLineOffset/dot).
                        vTop = Math.Max(-fontHeight * (1- (font.BaseLineOffset) / dot) , (tx.Height - textSize.Height - tx.BorderThick.Bottom - tx.PaddingBottom));
                    }
                    else if (tx.TextVAlign == VerticalAlignment.Center)
                    {
                        // Centre alignment splits the leftover height and adds PaddingTop, with
                        // the same floor. Height 100, text 40, border 2 and paddings 4/4 give 29.
                        vTop = Math.Max(-fontHeight * (1 - (font.BaseLineOffset) / dot), (tx.Height - textSize.Height - tx.BorderThick.Bottom - tx.PaddingBottom - tx.PaddingTop) / 2 + tx.PaddingTop);
                    }
                    else
                    {
                        vTop = tx.PaddingTop;
                    }
                    // Horizontal offsets have no floor, so text wider than the cell gets a
                    // negative offset and is cut by the clip.
                    if (tx.TextAlign == TextAlignment.Right)
                    {
                        vleft = (tx.Width - textSize.Width - tx.BorderThick.Right - tx.PaddingRight);
                   }
                    else if (tx.TextAlign == TextAlignment.Center)
                    {
                        vleft = (tx.Width - textSize.Width - tx.BorderThick.Right - tx.PaddingRight - tx.PaddingLeft) / 2 + tx.PaddingLeft;
                    }
                    else
                    {
                        vleft = tx.PaddingLeft;
                    }

                    // The layout box is exactly the measured text size, so placement comes from
                    // the offsets above.
                    var layout = new XRect(left / fix + vleft / fix, (top + vTop) / fix, textSize.Width / fix, textSize.Height / fix);
                    // Line height is passed relative to the base size; LineHeight 30 at fontHeight
                    // 20 gives 600.
                    tf.DrawString(text, xfont, brush, layout, tx.TextAlign, tx.CharacterSpacing, tx.LineHeight * FONT_BASE_SIZE / fontHeight);
                }
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (Exception e)
            {

                // Failures are wrapped the same way as in DrawString.
                throw new Exception(string.Format("文字层【{0}】异常，可能是字体【{1}】不支持，请【删格化】该文字层或选用别的字体后再导出,错误信息:{2}", text, tx.FontClass.FontName, e.Message));
            }
        }
    }
}

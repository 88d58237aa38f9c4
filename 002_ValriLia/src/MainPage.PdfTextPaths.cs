/*
 * Renders a text container's glyph outline into a PDF with PDFsharp, as a drop shadow and as the
 * text fill. Each method converts a path string through ConvertPathCached, makes an XForm the size
 * of the path bounds, clips it to the path so that a plain fill takes the glyph shape, and draws
 * the form onto the page graphics. DrawStringPathShader fills the form with one shadow color
 * shifted by the shadow offset. DrawStringPath fills it with forebrush: a solid color, per-line
 * radial gradient bitmaps, or an image brush drawn once or per line. Both methods build the same
 * margin, scale and padding ratios from the container and divide page coordinates by fix, so
 * placement changes must be made in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Security.Cryptography;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Drawing;
using GeneralInterFace;


namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Draws cb's shadow. The shadow alpha is scaled by the shadow opacity and, for a solid
        /// fore fill, also by that fill's alpha. Alpha 255, opacity 0.5 and fill alpha 128 give
        /// (byte)127.5 = 127, then 127 * 128/255 ≈ 63. It returns early when that alpha is 0 or the
        /// path bounds are empty.
        /// </summary>
        private void DrawStringPathShader(TextContainer cb, XGraphics gfx, PdfDocument document)
        {
            var shadowColor = cb.ShadowEffectData.Color.DeepClone();
            shadowColor.A = (byte)(shadowColor.A * cb.ShadowEffectData.Opacity);
            if (cb.ForeFill.TypeBrush == TypeBrush.SolidBrush)
                shadowColor.A = (byte)(shadowColor.A * (cb.ForeFill.SolidColor.A / 255f));
            var shadowBrush = new SolidColorBrush(shadowColor);
            var thickness = cb.borderThickness;
            // A fully transparent shadow would draw nothing, so the path is never converted in
            // that case.
            if (shadowColor.A == 0)
                return;
            string ff = "";
            // When ShowTextStroke is set, the shadow takes its shape from OutLinePath instead of
            // Path.
            if (cb.ShowTextStroke)
                ff += cb.OutLinePath;
            else
                ff += cb.Path;
            var geo = ConvertPathCached(ff);
            var bds = geo.Bounds;
            // Zero width or height would make rateX or rateY infinite and the form empty, so
            // nothing is drawn.
            if (bds.Width == 0 || bds.Height == 0)
                return;
            var path = geo.ToXGraphicsPath();
            // Winding (nonzero) filling keeps regions covered by overlapping subpaths of the same
            // direction inside the clip, instead of alternating in and out as even-odd filling
            // would.
            path.FillMode = XFillMode.Winding;
            var f = cb.FontClass;
            // Falls back to the SimHei entry when the container has no font; f.Width and f.Height
            // feed the left and top margins below.
            if (f == null)
                f = MoldViewModel.SearchFontByFontFamily("SimHei");
            var size = cb.FontSize;
            var scale = size / FONT_BASE_SIZE;
            // scaleY divides the horizontal stretch (baseWidth/Width) by the vertical one
            // (baseHeight/Height). Base 200x100 drawn at 100x100 gives 2 / 1 = 2, so horizontal
            // distances below are divided by 2.
            var scaleY = cb.baseWidth / cb.Width / (cb.baseHeight / cb.Height);
            // The left margin is 40 plus f.Width and the top is 10 plus f.Height, each clamped at
            // zero; right and bottom are fixed at 40 and 10. All are multiplied by scale, so
            // f.Width 20 with scale 0.5 gives a left margin of 30.
            Thickness margin = new Thickness(Math.Max((40 + f.Width), 0), Math.Max((10 + f.Height), 0), 40, 10);
            double top = margin.Top * scale;
            double left = margin.Left * scale;
            double right = margin.Right * scale;
            // Polar to Cartesian: the depth is projected along Direction in degrees, and Y is
            // negated so positive angles move up on a Y-down page. Depth 10 at 45 degrees gives
            // about (7.07, -7.07).
            var shadowOffsetX = cb.ShadowEffectData.ShadowDepth * Math.Cos(cb.ShadowEffectData.Direction * Math.PI / 180);
            var shadowOffsetY = -cb.ShadowEffectData.ShadowDepth * Math.Sin(cb.ShadowEffectData.Direction * Math.PI / 180);
            var rateX = cb.Width / bds.Width;
            var rateY = cb.Height / bds.Height;
            var w = bds.Width;
            var h = bds.Height;
            // The form is sized to the path bounds in path units; what is drawn into it is later
            // stretched into the page rectangle built from width and height.
            using (XForm form = new XForm(document, w, h))
            {
                double x, y;
                // Corner radii are brought into path units by dividing by the box-to-bounds ratio
                // and doubling. dr then subtracts a quarter of the border thickness, and the
                // result is clamped to the range from zero to the bounds size when drawn.
                double radiusX = cb.CornerRadius / rateX * 2;
                double radiusY = cb.CornerRadius / rateY * 2;
                var dr = -thickness / 4;
                // width and height are the bounds divided by GlobalConfig.DPI and taken as points;
                // width is also divided by scaleY. They size the page rectangle the form is drawn
                // into.
                var width = (double)new XUnit(w / scaleY / GlobalConfig.DPI, XGraphicsUnit.Point);
                var height = (double)new XUnit(h / GlobalConfig.DPI, XGraphicsUnit.Point);
                // contentRateX and contentRateY are the fractions of the box that remain after padding. Width 100
                // with 10 + 10 padding gives about 0.833, and every placement is scaled by them.
                var contentRateX = cb.Width / (cb.Width + cb.PaddingLeft + cb.PaddingRight);
                var contentRateY = cb.Height / (cb.Height + cb.PaddingTop + cb.PaddingBottom);
                // x begins at the container's left edge. The shadow offset, left margin and bounds
                // origin are added, the latter two divided by scaleY, and that added part is
                // scaled by contentRateX. The total is then divided by fix.
                x = (cb.CanvasLeft + (shadowOffsetX + left / scaleY + bds.X / scaleY) * contentRateX) / fix;
                // Line endings become a single newline and tabs become two spaces before
                // splitting, so CRLF text yields the same lines as LF text.
                var htext = cb.FixedText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
                string orientedText = Helps.ResetText(htext, cb.TextOrientation);
                string[] itemss = orientedText.Split('\n');
                // isNeedWordSpace is set for italic text, or when any line starts or ends with an
                // ASCII or full-width space. When set, the multi-line alignment shift below is
                // skipped.
                bool isNeedWordSpace = false;
                if (cb.IsItalic)
                    isNeedWordSpace = true;
                else
                    foreach (var itt in itemss)
                    {
                        if (itt.StartsWith(" ") || itt.EndsWith(" ") || itt.StartsWith("　") || itt.EndsWith("　"))
                        {
                            isNeedWordSpace = true;
                            break;
                        }
                    }
                // The shift applies only to multi-line text with zero character spacing and no
                // edge spaces. Center adds half the box width minus half of left plus right
                // margin; Right adds the full width minus both margins. Both margins are scaled by
                // contentRateX and divided by scaleY and fix.
                if (cb.CharacterSpacing == 0 && orientedText.Contains("\n") && !isNeedWordSpace)
                {
                    if (cb.TextAlign == TextAlignment.Center)
                        x += cb.Width / 2 / fix - left * contentRateX / fix / scaleY - (right - left) * contentRateX / 2 / fix / scaleY;
                    else if (cb.TextAlign == TextAlignment.Right)
                        x += (-left * contentRateX - right * contentRateX) / fix / scaleY + cb.Width / fix;
                }
                // The shadow's vertical position includes the offset directly and is not scaled by
                // contentRateY.
                y = (cb.CanvasTop + shadowOffsetY + bds.Y + top) / fix;
                // The using block disposes the form graphics before the form is drawn onto the
                // page, so the shadow fill is complete by then.
                using (var gg = XGraphics.FromForm(form))
                {
                    // Translating by the negative bounds origin puts the path's top-left corner at
                    // the form's origin, so the path clips in its own coordinates.
                    gg.TranslateTransform(-bds.X, -bds.Y);
                    // Clipping to the glyph path turns the rectangle fill into the text shape; the
                    // rectangle only has to cover the bounds.
                    gg.IntersectClip(path);
                    // ToXColor(1) is used because the opacity is already carried in shadowColor's
                    // alpha.
                    if (cb.CornerRadius != 0)
                        gg.DrawRoundedRectangle(new XSolidBrush(shadowBrush.Color.ToXColor(1)), bds.X, bds.Y, bds.Width, bds.Height, Math.Min(Math.Max(radiusX + dr, 0), bds.Width), Math.Min(Math.Max(radiusY + dr, 0), bds.Height));
                    else
                        gg.DrawRectangle(new XSolidBrush(shadowBrush.Color.ToXColor(1)), new Rect(bds.X, bds.Y, bds.Width, bds.Height));
                }
                // Uses the same condition as the x shift. Center moves by half of PaddingLeft
                // minus PaddingRight, Right moves left by PaddingRight, and other cases move right
                // by PaddingLeft. Every case adds PaddingTop and scales the size by the content
                // ratios.
                if (cb.CharacterSpacing == 0 && orientedText.Contains("\n") && !isNeedWordSpace)
                {
                    if (cb.TextAlign == TextAlignment.Center)
                        gfx.DrawImage(form, new Rect(x + (-cb.PaddingRight + cb.PaddingLeft) / 2 * contentRateX / fix, y + cb.PaddingTop * contentRateY / fix, width * contentRateX, height * contentRateY));
                    else if (cb.TextAlign == TextAlignment.Right)
                        gfx.DrawImage(form, new Rect(x - cb.PaddingRight * contentRateX / fix, y + cb.PaddingTop * contentRateY / fix, width * contentRateX, height * contentRateY));
                    else
                        gfx.DrawImage(form, new Rect(x + cb.PaddingLeft * contentRateX / fix, y + cb.PaddingTop * contentRateY / fix, width * contentRateX, height * contentRateY));
                }
                else
                    gfx.DrawImage(form, new Rect(x + cb.PaddingLeft * contentRateX / fix, y + cb.PaddingTop * contentRateY / fix, width * contentRateX, height * contentRateY));
            }
        }

        /// <summary>
        /// Draws cb's text fill for pathstring into a form clipped to the path, then places the
        /// form on the page. forebrush selects the fill: a solid color, a radial gradient rendered
        /// per line, or, for any other type except TransParent, the image brush. A TransParent
        /// brush leaves the form empty.
        /// </summary>
        private void DrawStringPath(TextContainer cb, XGraphics gfx, PdfDocument document, string pathstring, CustomerBrush forebrush)
        {
            var geo = ConvertPathCached(pathstring);
            var bds = geo.Bounds;
            if (bds.Width == 0 || bds.Height == 0)
                return;
            var path = geo.ToXGraphicsPath();
            path.FillMode = XFillMode.Winding;
            var f = cb.FontClass;
            if (f == null)
                f = MoldViewModel.SearchFontByFontFamily("SimHei");
            var size = cb.FontSize;
            var scale = size / FONT_BASE_SIZE;
            var scaleY = cb.baseWidth / cb.Width / (cb.baseHeight / cb.Height);
            Thickness margin = new Thickness(Math.Max((40 + f.Width), 0), Math.Max((10 + f.Height), 0), 40, 10);
            double top = margin.Top * scale;
            double bottom = margin.Bottom * scale;
            double left = margin.Left * scale;
            var w = bds.Width;
            var h = bds.Height;
            using (XForm form = new XForm(document, w, h))
            {
                // gf is disposed explicitly after all brush branches have drawn and before the
                // form is placed on the page.
                XGraphics gf = XGraphics.FromForm(form);
                gf.TranslateTransform(-bds.X, -bds.Y);
                gf.IntersectClip(path);
                var width = (double)new XUnit(w / scaleY / GlobalConfig.DPI, XGraphicsUnit.Point);
                var height = (double)new XUnit(h / GlobalConfig.DPI, XGraphicsUnit.Point);

                double x, y1; 
                var contentRateX = cb.Width / (cb.Width + cb.PaddingLeft + cb.PaddingRight);
                var contentRateY = cb.Height / (cb.Height + cb.PaddingTop + cb.PaddingBottom);
                // Built the same way as x in DrawStringPathShader, without the shadow offset and
                // without any alignment shift.
                x = (cb.CanvasLeft + (left / scaleY + bds.X / scaleY) * contentRateX) / fix;
                var htext = cb.FixedText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
                string orientedText = Helps.ResetText(htext, cb.TextOrientation);
                // Uses the same italic and edge-space test as DrawStringPathShader.
                var isNeedWordSpace = false;
                if (cb.IsItalic)
                    isNeedWordSpace = true;
                else
                {
                    string[] itemss = orientedText.Split('\n');
                    foreach (var itt in itemss)
                    {
                        if (itt.StartsWith(" ") || itt.EndsWith(" ") || itt.StartsWith("　") || itt.EndsWith("　"))
                        {
                            isNeedWordSpace = true;
                            break;
                        }
                    }
                }
                // Unlike the shadow, the glyph top plus margin is scaled by contentRateY here.
                y1 = (cb.CanvasTop + (bds.Y + top) * contentRateY) / fix;
                if (forebrush.TypeBrush == TypeBrush.SolidBrush)
                    gf.DrawRectangle(new XSolidBrush(forebrush.SolidColor.ToXColor(1)), new Rect(bds.X, bds.Y, bds.Width, bds.Height));
                else if (forebrush.TypeBrush == TypeBrush.RadialGradientBrush)
                {
                    // count is the number of line breaks, so there are count + 1 lines. h1 is the
                    // line step and h2 is the box height left after count steps and the top and
                    // bottom margins.
                    var count = orientedText.Count(c => c == '\n');
                    double h1 = cb.FontSize * cb.LineHeight / FONT_BASE_SIZE;
                    double h2 = cb.Height - h1 * (count) - top - bottom;
                    double w5 = (double)bds.Width;
                    System.Windows.Shapes.Rectangle fore = new System.Windows.Shapes.Rectangle();
                    string newText = "";
                    // Below 600000 the helper rectangle is the bounds width by h2. Otherwise, for
                    // example 1000 by 700 = 700000, it takes what Helps.FitTosize returns for
                    // cb.Width by h2 against 2000 by 300.
                    if (w5 * h2 < 600000)
                    {
                        fore.Width = w5;
                        fore.Height = h2;
                    }
                    else
                    {
                        var newS = Helps.FitTosize(new Size(cb.Width, h2), new Size(2000, 300));
                        fore.Width = newS.Width;
                        fore.Height = newS.Height;
                    }
                    string[] lines = orientedText.Split('\n');
                    var startp = cb.ForeFill.GradientStopValues.StartPoint;
                    var endp = cb.ForeFill.GradientStopValues.EndPoint;
                    var center = cb.ForeFill.GradientStopValues.Center;
                    var rrPoint = new Point(cb.ForeFill.GradientStopValues.RadiusX, cb.ForeFill.GradientStopValues.RadiusY);
                    // ppoint holds two widths per line. k tracks, across lines, the smallest value
                    // in X (seeded with 100000 so the first line sets it) and the largest in Y. t,
                    // t2, t3 and t4 collect each line's start, end, center and radius for the
                    // gradient.
                    List<Point> ppoint = new List<Point>();
                    var k = new Point(100000, 0);
                    List<Point> t = new List<Point>();
                    List<Point> t2 = new List<Point>();
                    List<Point> t3 = new List<Point>();
                    List<Point> t4 = new List<Point>();
                    foreach (var uids in lines)
                    {
                        // For Left and Justify, tw is the leading-space width (the TrimEnd width
                        // minus the Trim width). ppoint stores (0, TrimEnd width), k.X keeps the
                        // smallest leading width and k.Y the widest TrimEnd width.
                        if (cb.TextAlign == TextAlignment.Justify || cb.TextAlign == TextAlignment.Left)
                        {
                            var ws1 = MeasureString1(uids.TrimEnd(), f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var ws = MeasureString1(uids.Trim(), f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var ws2 = MeasureString1(uids, f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var kw = ws.Width;
                            var dw = ws1.Width;
                            var tw = dw - kw;
                            var tw2 = dw;
                            ppoint.Add(new Point(0, ws1.Width));
                            k.X = Math.Min(k.X, tw);
                            k.Y = Math.Max(k.Y, tw2);
                            // newText gets one character per line, a space for a blank line and
                            // 'a' otherwise, so trimming it later finds the first and last
                            // non-blank lines.
                            if (uids.Trim() == "")
                                newText += " ";
                            else
                                newText += "a";
                        }
                        else if (cb.TextAlign == TextAlignment.Right)
                        {
                            // For Right, ppoint stores (full width, TrimEnd width), k.X is forced
                            // to 0 and k.Y keeps the widest full line.
                            var ws1 = MeasureString1(uids.TrimStart(), f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var ws = MeasureString1(uids, f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var ws2 = MeasureString1(uids.TrimEnd(), f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var aw = ws1.Width;
                            var kw = ws.Width;
                            var dw = ws2.Width;
                            ppoint.Add(new Point(kw, dw));
                            k.X = 0;
                            k.Y = Math.Max(k.Y, kw);
                            
                            if (uids.Trim() == "")
                                newText += " ";
                            else
                                newText += "a";
                        }
                        else
                        {
                            // Every other alignment, including Center, stores the same values as
                            // Right.
                            var ws1 = MeasureString1(uids.TrimStart(), f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var ws = MeasureString1(uids, f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var ws2 = MeasureString1(uids.TrimEnd(), f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                            var aw = ws1.Width;
                            var kw = ws.Width;
                            var dw = ws2.Width;
                            ppoint.Add(new Point(kw, dw));
                            k.X = 0;
                            k.Y = Math.Max(k.Y, kw);
                            
                            if (uids.Trim() == "")
                                newText += " ";
                            else
                                newText += "a";
                        }
                    }
                    // t00 is the number of leading blank lines and t0 is one past the last
                    // non-blank line. Lines "", "ab", "", "cd", "" give " a a ", so t00 = 4 - 3 =
                    // 1 and t0 = 4.
                    var t00 = newText.TrimEnd().Length - newText.Trim().Length;
                    var t0 = newText.TrimEnd().Length;
                    // Remaps the gradient from whole-box fractions to each line. ww is the line's
                    // TrimEnd width times scale over the bounds width, and it multiplies start,
                    // end and center X. The bounds X origin as a fraction of bounds width is
                    // subtracted, and every Y passes through unchanged.
                    for (int i = 0; i <= count; i++)    // Loop through List with for
                    {
                        if (cb.TextAlign == TextAlignment.Center)
                        {
                            var ww = (ppoint[i].Y - 0) * scale / bds.Width;
                            var dw = ((k.Y - k.X) / 2 - ppoint[i].X / 2) / bds.Width * scale;
                            t.Add(new Point(startp.X * ww - Math.Max(bds.X / bds.Width, 0) + dw, startp.Y));
                            t2.Add(new Point(endp.X * ww - Math.Max(bds.X / bds.Width, 0) + dw, endp.Y));
                            t3.Add(new Point(center.X * ww - Math.Max(bds.X / bds.Width, 0) + dw, center.Y));
                            t4.Add(new Point(rrPoint.X * ww, rrPoint.Y));
                        }
                        else if (cb.TextAlign == TextAlignment.Right)
                        {
                            var ww = (ppoint[i].Y - 0) * scale / bds.Width;
                            // Right shifts by the whole gap; the same numbers give dw = 80 / 100 *
                            // 0.5 = 0.4.
                            var dw = (k.Y - k.X - ppoint[i].X) / bds.Width * scale;
                            t.Add(new Point(startp.X * ww - Math.Max(bds.X / bds.Width, 0) + dw, startp.Y));
                            t2.Add(new Point(endp.X * ww - Math.Max(bds.X / bds.Width, 0) + dw, endp.Y));
                            t3.Add(new Point(center.X * ww - Math.Max(bds.X / bds.Width, 0) + dw, center.Y));
                            t4.Add(new Point(rrPoint.X * ww, rrPoint.Y));
                        }
                        else
                        {
                            var ww = (ppoint[i].Y - 0) * scale / bds.Width;
                            t.Add(new Point(startp.X * ww - bds.X / bds.Width, startp.Y));
                            t2.Add(new Point(endp.X * ww - bds.X / bds.Width, endp.Y));
                            t3.Add(new Point(center.X * ww - bds.X / bds.Width, center.Y));
                            t4.Add(new Point(rrPoint.X * ww, rrPoint.Y));
                        }

                    }
                    // dan is true only when every gradient stop is fully opaque, and it is passed
                    // to DrawImage with each line bitmap.
                    var dan = forebrush.GradientStopValues.GradientStops.All(s => s.Color.A == byte.MaxValue);
                    List<WriteableBitmap> qbit = new List<WriteableBitmap>();
                    for (int i = t0 - 1; i >= t00; i--)    // Loop through List with for
                    {
                        int Nobr = -1;
                        for (int j = t0 - 1; j > i; j--)    // Loop through List with for
                        {
                            if (t[j].X == t[i].X && t[j].Y == t[i].Y && t2[j].X == t2[i].X && t2[j].Y == t2[i].Y)
                            {
                                Nobr = j;
                                break;
                            }
                        }
                        fore.Fill = forebrush.GradientStopValues.OffsetGradientBrush(t[i], t2[i], t3[i], t4[i]);
                        // The WriteableBitmap(UIElement, Transform) constructor renders fore at
                        // its set size with the current fill. The Helps.Count test falls back to a
                        // fresh render when the computed index is past the bitmaps already stored.
                        WriteableBitmap brush = (Nobr == -1 || t0 - 1 - Nobr > Helps.Count(qbit) - 1) ? new WriteableBitmap((UIElement)fore, null) : qbit[t0 - 1 - Nobr];
                        qbit.Add(brush);
                        // Each line's bitmap is drawn at the bounds X and i times h1, sized w5 by
                        // h2.
                        DrawImage(document, gf, w5, h2, bds.X, i * h1, brush, 1, dan, cb);
                    }
                    qbit.Clear();
                    qbit = null;
                }
                else if (forebrush.TypeBrush != TypeBrush.TransParent)
                {
                    var imageBrush = forebrush.ImageBrushValue;
                    var image = imageBrush.ImageFrom;
                    // Tran_X and Tran_Y are the negated brush offsets. fitSize is what
                    // Helps.FitTosize returns for the brush size against bounds width by font
                    // size.
                    var Tran_X = -imageBrush.TranX;
                    var Tran_Y = -imageBrush.TranY;
                    var W = imageBrush.Width;
                    var H = imageBrush.Height;
                    var fitSize = Helps.FitTosize(new Size(W, H), new Size(bds.Width, cb.FontSize));
                    var rs = (fitSize.Width + 1) / W; //rs 为W缩小倍数
                    var breakCount = orientedText.Count(c => c == '\n');
                    // Without a line break, h1 uses 500 in place of LineHeight, the same 500
                    // passed as line height to MeasureString1 below.
                    double h1 = (breakCount == 0) ? cb.FontSize * 500 / FONT_BASE_SIZE : cb.FontSize * cb.LineHeight / FONT_BASE_SIZE;
                    double h2 = cb.Height - h1 * (breakCount) - top - bottom;
                    if (breakCount == 0)
                    {
                        // Very large images that would be shrunk below 80% are pre-scaled into a
                        // bitmap of size fitSize, provided it stays under 3,000,000 pixels. All other
                        // cases pass the image brush straight to DrawImage.
                        if (image.Width * image.Height > 2000 * 2000)
                        {
                            if (W / image.Width < 0.8 || H / image.Height < 0.8 || rs < 0.8)
                            {
                                if (fitSize.Width * fitSize.Height < 3000 * 1000)
                                {
                                    // The bitmap is one pixel larger than fitSize each way. The
                                    // image is scaled by rs and moved by the scaled offsets, and
                                    // Invalidate makes the rendered pixels show in the bitmap.
                                    var z1 = new WriteableBitmap((int)(fitSize.Width + 1), (int)(fitSize.Height + 1));
                                    Image im = new Image();
                                    im.Source = image.Image;
                                    TransformGroup tg = new TransformGroup();
                                    tg.Children.Add(new ScaleTransform { ScaleX = rs, ScaleY = rs });
                                    tg.Children.Add(new TranslateTransform() { X = Tran_X * rs, Y = Tran_Y * rs });
                                    z1.Render(im, tg);
                                    z1.Invalidate();
                                    var s9 = MeasureString1(cb.Text.TrimEnd(), f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, 500, FONT_BASE_SIZE);
                                    // The draw width is the measured trimmed width times scale
                                    // plus min(bds.X, 0), so a negative bounds origin narrows it.
                                    // This call measures cb.Text, while the sibling branches
                                    // measure cb.FixedText.
                                    DrawImage(document, gf, Math.Min(bds.X, 0) + s9.Width * scale, h2, 0, 0, z1, 1, false, cb);
                                }
                                else
                                {
                                    var s9 = MeasureString1(cb.FixedText, f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, 500, FONT_BASE_SIZE);
                                    DrawImage(document, gf, Math.Min(bds.X, 0) + s9.Width * scale, h2, 0, 0, imageBrush, 1, cb);
                                }
                            }
                            else
                            {
                                var s9 = MeasureString1(cb.FixedText, f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, 500, FONT_BASE_SIZE);
                                DrawImage(document, gf, Math.Min(bds.X, 0) + s9.Width * scale, h2, 0, 0, imageBrush, 1, cb);
                            }
                        }
                        else
                        {
                            var s9 = MeasureString1(cb.FixedText, f, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, 500, FONT_BASE_SIZE);
                            DrawImage(document, gf, Math.Min(bds.X, 0) + s9.Width * scale, h2, 0, 0, imageBrush, 1, cb);
                        }
                    }
                    else
                    {
                        // newText marks blank lines as in the gradient branch. w1low holds each
                        // line's width after TrimEnd, with one space appended for italic text,
                        // measured with line height 500.
                        string newText = "";
                        var t = new List<Point>();
                        string[] lines1 = orientedText.Split('\n');
                        var w1low = new List<double>();
                        foreach (var uids in lines1)
                        {
                            if (uids.Trim() == "")
                                newText += " ";
                            else
                                newText += "a";
                            var w3 = MeasureString1((cb.IsItalic) ? uids.TrimEnd() + " " : uids.TrimEnd(), f, cb.IsBold,cb.IsItalic, cb.CharacterSpacing,500, FONT_BASE_SIZE);
                            var kw = w3.Width;
                            w1low.Add(kw);
                        }
                        // mam is the widest line; Split always returns at least one element, so
                        // the list is never empty here.
                        var mam = w1low.Max(); 
                        
                        foreach (var rs1 in w1low)
                        {
                            double rs2 = (double)rs1;
                            if (cb.TextAlign == TextAlignment.Justify || cb.TextAlign == TextAlignment.Left)
                                t.Add(new Point(0, rs2));
                            else if (cb.TextAlign == TextAlignment.Right)
                                t.Add(new Point((mam - rs2) * scale, rs2));
                            else
                                t.Add(new Point((mam - rs2) * scale / 2, rs2));

                        }
                        // Here t0 counts the leading blank lines and t1 is one past the last
                        // non-blank line, so the loops below draw lines t1 - 1 down to t0.
                        int t0 = newText.TrimEnd().Length - newText.Trim().Length;
#pragma warning disable
                        var t1 = newText.TrimEnd().Length;
#pragma warning restore
                       
                        // One bitmap z1 is pre-rendered and reused for every line when the image
                        // exceeds 1000000 pixels or there are more than 4 line breaks, the 0.8
                        // shrink test holds, and fitSize stays under 3000 by 1000. Every other
                        // path draws the image brush per line.
                        if (image.Width * image.Height > 1000000 || breakCount>4)
                        {
                            if (W / image.Width < 0.8 || H / image.Height < 0.8 || rs < 0.8)
                            {
                                if (fitSize.Width * fitSize.Height<3000*1000)
                                {
                                    var z1 = new WriteableBitmap((int)(fitSize.Width+1), (int)(fitSize.Height+1));
                                    Image im = new Image();
                                    im.Source = image.Image;
                                    TransformGroup tg = new TransformGroup();
                                    tg.Children.Add(new ScaleTransform { ScaleX = rs, ScaleY = rs });
                                    tg.Children.Add(new TranslateTransform() { X = Tran_X * rs, Y = Tran_Y * rs });
                                    z1.Render(im, tg);
                                    z1.Invalidate();
                                    // Each line is drawn at X = min(bds.X, 0) plus its alignment
                                    // shift and Y = i times h1, with h2 as the height.
                                    for (int i = t1 - 1; i >= t0; i--)    // Loop through List with for
                                        DrawImage(document, gf, Math.Min(bds.Y, 0) + t[i].Y * scale, h2, Math.Min(bds.X, 0) + t[i].X, i * h1, z1, 1, false, cb);
                                }
                                else
                                { 
                                    for (int i = t1 - 1; i >= t0; i--)    // Loop through List with for
                                    DrawImage(document, gf, Math.Min(bds.Y, 0) + t[i].Y * scale, h2, Math.Min(bds.X, 0) + t[i].X, i * h1, imageBrush, 1, cb);}
                            }
                            else
                                for (int i = t1 - 1; i >= t0; i--)    // Loop through List with for
                                    DrawImage(document, gf, Math.Min(bds.Y, 0) + t[i].Y * scale, h2, Math.Min(bds.X, 0) + t[i].X, i * h1, imageBrush, 1, cb);
                        }
                        else
                            for (int i = t1 - 1; i >= t0; i--)    // Loop through List with for
                                DrawImage(document, gf, Math.Min(bds.Y, 0) + t[i].Y * scale, h2, Math.Min(bds.X, 0) + t[i].X, i * h1, imageBrush, 1, cb);
                    }
                }
                // Disposing gf ends drawing into the form before it is placed on the page.
                gf.Dispose();

                // The form is placed at the padded origin: PaddingLeft and PaddingTop are scaled
                // by the content ratios and divided by fix. It is stretched to width by height,
                // scaled by contentRateX and contentRateY.
                if (cb.CharacterSpacing == 0 && orientedText.Contains("\n") && !isNeedWordSpace)
                    gfx.DrawImage(form, new Rect(x + cb.PaddingLeft * contentRateX / fix, y1 + cb.PaddingTop * contentRateY / fix, width * contentRateX, height * contentRateY));
                else
                    gfx.DrawImage(form, new Rect(x + cb.PaddingLeft * contentRateX / fix, y1 + cb.PaddingTop * contentRateY / fix, width * contentRateX, height * contentRateY));
            }
        }
    }
}

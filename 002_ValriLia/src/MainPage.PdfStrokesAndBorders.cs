/*
 * Draws text outlines, container borders, backgrounds and line shapes onto a PDF page with
 * PdfSharp's XGraphics, turning layout units into page units by dividing by GlobalConfig.DPI
 * (through XUnit) or by the shared fix factor. DrawStringPath chooses between shadow, stroke and
 * fill for a text container, and the stroke path places a cached path geometry inside the
 * container before stroking it. endpage draws a border in one of three ways: as a pen stroke, as a
 * clipped solid fill for tables, or as a gradient or image drawn through a ring-shaped clip. The
 * background methods either capture the on-screen element as a bitmap or hand off to the custom
 * brush painters. DrawLine builds each line in its own XForm, forms dashes by clipping, and then
 * places the form on the page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Strokes a text path so that it lands where the container shows it on screen. The path's
        /// Bounds set its origin and scale. The pen width is divided by the average of the two
        /// scale ratios, so that after ScaleTransform the visible width is strokeWidth / fix. For
        /// example, if strokeWidth / fix is 2 and both ratios are 0.5, the pen is 4 wide and shows
        /// as 2 on the page.
        /// </summary>
        private void DrawStringPathAsStroke(TextContainer cb, XGraphics gfx, PdfDocument document, string pathstring, XColor strokeColor,
            double strokeWidth)
        {
            // The geometry comes from ConvertPathCached, and its Bounds drive every offset and
            // ratio computed below.
            PathGeometry geo = ConvertPathCached(pathstring);
            System.Windows.Rect sourceRect = geo.Bounds;
            // A zero width or height would be used as a divisor for ratioWidth and ratioHeight and
            // give Infinity or NaN scales, so degenerate paths draw nothing.
            if (sourceRect.Width == 0 || sourceRect.Height == 0) return;
            XGraphicsPath tempPath = geo.ToXGraphicsPath();
            tempPath.FillMode = XFillMode.Winding;
            FontClass font = cb.FontClass;  //字根对象
            if (font == null)    //背景文字的时候会找不到
                font = MoldViewModel.SearchFontByFontFamily("SimHei");
            double orig_font_size = cb.FontSize;
            // The font offsets are scaled by this ratio. For example, a font size of twice
            // FONT_BASE_SIZE doubles the offsets.
            double ratio_of_size = orig_font_size / FONT_BASE_SIZE;   //缩放比例
            // This is the container's horizontal stretch divided by its vertical stretch. For
            // example, baseWidth 100 and Width 200 give 0.5, and baseHeight 100 and Height 100
            // give 1, so ratio_horz is 0.5 and the horizontal values divided by it below are
            // doubled.
            double ratio_horz = (cb.baseWidth / cb.Width) / (cb.baseHeight / cb.Height);
            /* 字根的长和宽 */
            System.Windows.Thickness offsetRect = new System.Windows.Thickness(Math.Max(40d + font.Width, 0d), Math.Max(10 + font.Height, 0), 40, 10);
            double strokeOffsetTop = offsetRect.Top * ratio_of_size;  //字根的长和宽
            double strokeOffsetLeft = offsetRect.Left * ratio_of_size;
            double origPathVisualWidth = sourceRect.Width;
            double origPathVisualHeight = sourceRect.Height;
            // This is the share of the full box that the content takes up once padding is
            // included. For example, a Width of 80 with 10 padding on each side gives 0.8. The
            // same holds for the height on the next line.
            double visualRectWidth = cb.Width / (cb.Width + cb.PaddingLeft + cb.PaddingRight);
            double visualRectHeight = cb.Height / (cb.Height + cb.PaddingTop + cb.PaddingBottom);

            // The bitmap-space size is turned into inches and then, through XUnit's conversion to
            // double, into points. If DPI were 96, a 192-unit width at ratio_horz 1 would become 2
            // inches, or 144 pt.
            double widthPt = new XUnit(origPathVisualWidth / ratio_horz / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double heightPt = new XUnit(origPathVisualHeight / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double pathWidthPt = widthPt * visualRectWidth;
            double pathHeightPt = heightPt * visualRectHeight;
            // The text has its line breaks normalised to "\n" and its tabs turned into two spaces
            // before it is passed to Helps.ResetText. The return value is not used here.
            Helps.ResetText(cb.FixedText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  "), cb.TextOrientation);
            // The top-left corner is the canvas position plus the font offset and the path's own
            // bounds origin. Horizontal terms are divided by ratio_horz, both axes are scaled by
            // the content share, and the result is divided by fix.
            double left = (cb.CanvasLeft + (strokeOffsetLeft / ratio_horz + sourceRect.X / ratio_horz) * visualRectWidth) / fix;
            double top = (cb.CanvasTop + (sourceRect.Y + strokeOffsetTop) * visualRectHeight) / fix;
            double paddedLeft = left + cb.PaddingLeft * visualRectWidth / fix;
            double paddedTop = top + cb.PaddingTop * visualRectHeight / fix;
            double ratioWidth = pathWidthPt / origPathVisualWidth;
            double ratioHeight = pathHeightPt / origPathVisualHeight;
            double ratioCombined = (ratioWidth + ratioHeight) * 0.5;
            // When the combined ratio is not positive, the pen width falls back to strokeWidth /
            // fix, which avoids dividing by zero.
            double scaledStrokeWidth = ratioCombined > 0 ? (strokeWidth / fix) / (ratioCombined) : strokeWidth / fix;
            // The saved state is restored in finally, so the three transforms below never carry
            // over into later drawing, even if DrawPath throws.
            XGraphicsState state = gfx.Save();  //保存图形状态
            try
            {
                // The transforms apply to path points in reverse order. Each point first has the
                // bounds origin subtracted, is then scaled, and is finally moved, so the bounds'
                // top-left corner lands on (paddedLeft, paddedTop).
                gfx.TranslateTransform(paddedLeft, paddedTop);
                gfx.ScaleTransform(ratioWidth, ratioHeight);
                gfx.TranslateTransform(-sourceRect.X, -sourceRect.Y);
                var outlinePen = new XPen(strokeColor, scaledStrokeWidth);
                // Round joins keep sharp glyph corners from producing long miter spikes in the
                // thick outline.
                outlinePen.LineJoin = XLineJoin.Round;
                gfx.DrawPath(outlinePen, tempPath);
            }
            finally
            {
                gfx.Restore(state);
            }
        }

        /// <summary>
        /// Strokes OutLinePath in the container colour at full alpha. The width passed on is
        /// Strenth doubled, so a Strenth of 3 becomes 6 before fix and the path scale are applied.
        /// </summary>
        private void DrawStringPathStroke(TextContainer cb, XGraphics gfx, PdfDocument document)
        {
            XColor strokeColor = cb.Color.ToXColor(1.0);
            double strokeWidth = cb.Strenth * 2d;
            DrawStringPathAsStroke(cb, gfx, document, cb.OutLinePath, strokeColor, strokeWidth);
        }

        /// <summary>
        /// Fills the container's Path with its ForeFill brush through the DrawStringPath overload
        /// that takes a brush.
        /// </summary>
        private void DrawStringPathFill(TextContainer cb, XGraphics gfx, PdfDocument document)
        {
            CustomerBrush fillBrush = cb.ForeFill;
            string path = cb.Path;
            DrawStringPath(cb, gfx, document, path, fillBrush);
        }

        private void DrawStringPath(TextContainer cb, XGraphics gfx, PdfDocument document, SavePathMode drawmode)
        {
            // Unknown modes draw nothing. In All mode the shadow, the stroke and the fill are
            // drawn in that order, so each later layer paints over the earlier ones. Only the
            // shadow and the stroke depend on their flags.
            switch (drawmode)
            {
                default:
                    //不作处理
                    break;
                case SavePathMode.Stroke:
                    DrawStringPathStroke(cb, gfx, document);
                    break;
                case SavePathMode.Fill:
                    DrawStringPathFill(cb, gfx, document);
                    break;
                case SavePathMode.Shade:
                    DrawStringPathShader(cb, gfx, document);
                    break;
                case SavePathMode.All:
                    if (cb.ShowShadowed) DrawStringPathShader(cb, gfx, document);
                    if (cb.ShowTextStroke) DrawStringPathStroke(cb, gfx, document);
                    DrawStringPathFill(cb, gfx, document);
                    break;
            }
        }

        /// <summary>
        /// Draws a container's or page's border after its content. Nothing is drawn when the
        /// thickness is zero, when border printing is off, when a grid cell has a solid border, or
        /// when the border is transparent.
        /// </summary>
        private void endpage(PdfDocument document, ContainerBase paper, XGraphics gfx, bool isPrintBorder)
        {
            double thic = paper.BorderThickness;
            if (thic == 0 || !isPrintBorder) return;
            if (paper.GetType() == typeof(GridTextContainer) && paper.BorderBrush.TypeBrush == TypeBrush.SolidBrush) return;
            var border = paper.BorderBrush;
            if (border.TypeBrush == TypeBrush.TransParent) return;

            // The radius is CornerRadius doubled and divided by fix. Below, it is clamped to the
            // width and height. When both clamps hit, the radius spans the whole shape, and
            // non-table shapes are then drawn as an ellipse.
            double borderRadius = (paper.CornerRadius) * 2 / fix;
            // A pen is centred on its path. A Paper rectangle is therefore shrunk by thic and
            // placed at thic/2, which keeps the stroke inside the page. Other containers are grown
            // by thic and moved out by thic/2, which puts the stroke just outside their edges. For
            // example, a Paper 960 wide with thic 4 uses 956.
            double width = new XUnit((paper.GetType() == typeof(Paper) ? paper.Width - thic : paper.Width + thic) / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double height = new XUnit((paper.GetType() == typeof(Paper) ? paper.Height - thic : paper.Height + thic) / GlobalConfig.DPI, XGraphicsUnit.Inch);
            var x = (paper.GetType() == typeof(Paper)) ? (thic / 2d) / fix : (paper.CanvasLeft - thic / 2d) / fix;
            var y = (paper.GetType() == typeof(Paper)) ? (thic / 2d) / fix : (paper.CanvasTop - thic / 2d) / fix;
            var rx = Math.Min(borderRadius, width);
            var ry = Math.Min(borderRadius, height);
            if (border.TypeBrush == TypeBrush.SolidBrush)
            {
                XPen pen = new XPen(border.SolidColor.ToXColor(1), thic / fix);
                if (borderRadius != 0)
                {
                    if (rx == width && ry == height)
                    {
                        // For tables, the clip is one rounded rectangle, pushed out 3/fix on each
                        // side, plus one rectangle for each visible cell. Each cell rectangle is
                        // shortened by that cell's right and bottom border thickness. Under the
                        // path's default Alternate fill mode, the overlapping areas drop out, so
                        // the solid fill shows only in the strips between cells and around the
                        // edge.
                        if (paper.GetType() == typeof(TableContainer) || paper.GetType() == typeof(ImageTableContainer))
                        {
                            XGraphicsState state = gfx.Save();
                            TableContainer clipedPaper = paper as TableContainer;
                            // ResetTable is called before Rows, Columns and Containers are read.
                            clipedPaper.ResetTable();
                            var pClip = new XGraphicsPath();
                            pClip.AddRoundedRectangle(x + thic / 2d / fix - 3 / fix, y + thic / 2d / fix - 3 / fix, width - thic / fix + 6 / fix, height - thic / fix + 6 / fix, rx, ry);
                            double rowUpperPos = y + thic / 2d / fix;
                            // Row i starts at the top plus the lengths of rows 0 to i-1. For
                            // example, rows of 30 and 40 put row 2 at the top plus 70 / fix.
                            // Columns are handled the same way.
                            for (int i = 0; i < Helps.Count(clipedPaper.Rows); i++)
                            {
                                if (i != 0) rowUpperPos += clipedPaper.Rows[i - 1].Length / fix;
                                double columnLeftPos = x + thic / 2d / fix;
                                for (int j = 0; j < Helps.Count(clipedPaper.Columns); j++)
                                {
                                    if (j != 0) columnLeftPos += clipedPaper.Columns[j - 1].Length / fix;
                                    // First() requires a container at every row and column pair
                                    // and throws if one is missing.
                                    GridTextContainer container = clipedPaper.Containers.Where(c => c.Row == i && c.Column == j).First();
                                    // Cells that are merged away (span 0) or fully transparent add
                                    // no rectangle, so their area is not cut out of the clip.
                                    if (container.ColumnSpan == 0 || container.RowSpan == 0 || container.CellOpacity == 0) continue;
                                    pClip.AddRectangle(columnLeftPos,
                                        rowUpperPos,
                                        container.Width / fix - container.BorderThick.Right / fix,
                                        container.Height / fix - container.BorderThick.Bottom / fix);
                                }
                            }
                            gfx.IntersectClip(pClip);
                            var solidBrush = new XSolidBrush(border.SolidColor.ToXColor(1));
                            gfx.DrawRoundedRectangle(solidBrush,
                                x + thic / 2d / fix - 3 / fix,
                                y + thic / 2d / fix - 3 / fix,
                                width - thic / fix + 6 / fix,
                                height - thic / fix + 6 / fix, rx, ry);
                            // The clip is restored before the outline is stroked, so the rounded
                            // border itself is not clipped.
                            gfx.Restore(state);
                            gfx.DrawRoundedRectangle(pen, x, y, width, height, rx, ry);
                        }
                        else
                        {
                            gfx.DrawEllipse(pen, x, y, width, height);
                        }
                    }
                    else
                    {
                        if (paper.GetType() == typeof(TableContainer) || paper.GetType() == typeof(ImageTableContainer))
                        {
                            XGraphicsState state = gfx.Save();
                            TableContainer clipedPaper = paper as TableContainer;
                            clipedPaper.ResetTable();
                            double rowUpperPos = y + thic / 2d / fix;
                            // The clip radius is the border radius reduced by one pen width and
                            // kept within 0 and the inner size. For example, a radius of 8 with
                            // thic / fix of 2 gives 6.
                            double correct = -thic / fix;
                            double clipRx = Math.Min(Math.Max(borderRadius + correct, 0), width - thic / fix);
                            double clipRy = Math.Min(Math.Max(borderRadius + correct, 0), height - thic / fix);
                            var pClip = new XGraphicsPath();
                            pClip.AddRoundedRectangle(x + thic / 2d / fix - 3 / fix, y + thic / 2d / fix - 3 / fix, width - thic / fix + 6 / fix, height - thic / fix + 6 / fix, clipRx, clipRy);
                            for (int i = 0; i < Helps.Count(clipedPaper.Rows); i++)
                            {
                                if (i != 0) rowUpperPos += clipedPaper.Rows[i - 1].Length / fix;
                                double columnLeftPos = x + thic / 2d / fix;
                                for (int j = 0; j < Helps.Count(clipedPaper.Columns); j++)
                                {
                                    if (j != 0) columnLeftPos += clipedPaper.Columns[j - 1].Length / fix;
                                    GridTextContainer container = clipedPaper.Containers.Where(c => c.Row == i && c.Column == j).First();
                                    if (container.ColumnSpan == 0 || container.RowSpan == 0 || container.CellOpacity == 0) continue;
                                    pClip.AddRectangle(columnLeftPos,
                                        rowUpperPos,
                                        container.Width / fix - container.BorderThick.Right / fix,
                                        container.Height / fix - container.BorderThick.Bottom / fix);
                                }
                            }
                            gfx.IntersectClip(pClip);
                            var solidBrush = new XSolidBrush(border.SolidColor.ToXColor(1));
                            gfx.DrawRoundedRectangle(solidBrush,
                                x + thic / 2d / fix,
                                y + thic / 2d / fix,
                                width - thic / fix,
                                height - thic / fix, clipRx, clipRy);
                            gfx.Restore(state);
                        }
                        // This outline stroke is drawn for tables and other containers alike.
                        gfx.DrawRoundedRectangle(pen, x, y, width, height, rx, ry);
                    }
                }
                else
                {
                    // With square corners, a table's border and grid strips come entirely from the
                    // clipped fill, and no pen stroke is drawn for it. The clip's outer rectangle
                    // matches the outer edges of the pen stroke, and the cell positions start from
                    // the canvas position rather than from x and y.
                    if (paper.GetType() == typeof(TableContainer) || paper.GetType() == typeof(ImageTableContainer))
                    {
                        var pClip = new XGraphicsPath();
                        pClip.AddRectangle(x - thic / 2d / fix, y - thic / 2d / fix, width + thic / fix, height + thic / fix);
                        TableContainer clipedPaper = paper as TableContainer;
                        clipedPaper.ResetTable();
                        double rowUpperPos = paper.CanvasTop / fix;
                        for (int i = 0; i < Helps.Count(clipedPaper.Rows); i++)
                        {
                            if (i != 0) rowUpperPos += clipedPaper.Rows[i - 1].Length / fix;
                            double columnLeftPos = paper.CanvasLeft / fix;
                            for (int j = 0; j < Helps.Count(clipedPaper.Columns); j++)
                            {
                                if (j != 0) columnLeftPos += clipedPaper.Columns[j - 1].Length / fix;
                                GridTextContainer container = clipedPaper.Containers.Where(c => c.Row == i && c.Column == j).First();
                                if (container.ColumnSpan == 0 || container.RowSpan == 0 || container.CellOpacity == 0) continue;
                                pClip.AddRectangle(columnLeftPos,
                                    rowUpperPos,
                                    container.Width / fix - container.BorderThick.Right / fix,
                                    container.Height / fix - container.BorderThick.Bottom / fix);
                            }
                        }
                        gfx.IntersectClip(pClip);
                        var solidBrush = new XSolidBrush(border.SolidColor.ToXColor(1));
                        gfx.DrawRectangle(solidBrush, new XRect(x - thic / 2d / fix, y - thic / 2d / fix, width + thic / fix, height + thic / fix));
                    }
                    else
                    {
                        gfx.DrawRectangle(pen, x, y, width, height);
                    }
                }
            }
            else
            {
                // Gradient and image borders are drawn as a ring. Outer and inner shapes are added
                // to one path and intersected into the clip, and a full-size image of the brush is
                // then drawn through that clip.
                if (border.TypeBrush == TypeBrush.RadialGradientBrush)
                {
                    XGraphicsPath p = new XGraphicsPath();
                    if (paper.GetType() == typeof(GridTextContainer))
                    {
                        // For a grid cell, the inner rectangle keeps the left and top edges and is
                        // shortened only by the right and bottom border thickness. Only those two
                        // sides form the ring.
                        width = new XUnit(paper.Width / GlobalConfig.DPI, XGraphicsUnit.Inch);
                        height = new XUnit(paper.Height / GlobalConfig.DPI, XGraphicsUnit.Inch);
                        x = paper.CanvasLeft / fix;
                        y = paper.CanvasTop / fix;
                        p.AddRectangle(x, y, width, height);
                        p.AddRectangle(x, y, width - paper.BorderThick.Right / fix, height - paper.BorderThick.Bottom / fix);
                    }
                    else
                    {
                        // FolderContainer keeps the size and position from the solid-border
                        // formulas above. Paper uses its full size at the origin. Other containers
                        // are grown by twice thic and moved out by thic, so the ring lies outside
                        // them.
                        if (paper.GetType() != typeof(FolderContainer))
                        {
                            width = new XUnit((paper.GetType() == typeof(Paper) ? paper.Width : (paper.Width + 2 * thic)) / GlobalConfig.DPI, XGraphicsUnit.Inch);
                            height = new XUnit((paper.GetType() == typeof(Paper) ? paper.Height : (paper.Height + 2 * thic)) / GlobalConfig.DPI, XGraphicsUnit.Inch);
                            x = (paper.GetType() == typeof(Paper)) ? 0 : (paper.CanvasLeft - thic) / fix;
                            y = (paper.GetType() == typeof(Paper)) ? 0 : (paper.CanvasTop - thic) / fix;
                            rx = Math.Min(borderRadius, width);
                            ry = Math.Min(borderRadius, height);
                        }
                        if (borderRadius != 0)
                        {
                            if (rx == width && ry == height)
                            {
                                p.AddEllipse(x, y, width, height);
                                p.AddEllipse(x + thic / fix, y + thic / fix, width - 2 * thic / fix, height - 2 * thic / fix);
                            }
                            else
                            {
                                p.AddRoundedRectangle(x, y, width, height, rx, ry);
                                // The inner corner radius is the outer one reduced by one pen
                                // width and clamped between 0 and the inner size.
                                p.AddRoundedRectangle(x + thic / fix, y + thic / fix, width - 2 * thic / fix, height - 2 * thic / fix,
                                    Math.Min(width - 2 * thic / fix, Math.Max(0, rx - thic / fix)), Math.Min(height - 2 * thic / fix, Math.Max(0, ry - thic / fix)));
                            }
                        }
                        else
                        {
                            p.AddRectangle(x, y, width, height);
                            p.AddRectangle(x + thic / fix, y + thic / fix, width - 2 * thic / fix, height - 2 * thic / fix);
                        }
                    }
                    gfx.IntersectClip(p);
                    var rect = new System.Windows.Shapes.Rectangle();
                    rect.Fill = border.LayouterBrush;
                    rect.Opacity = 1;
                    // Sizes of 2000 or more are passed through Helps.FitTosize against a 2000 by
                    // 2000 box before the gradient is rendered into a bitmap. The comparison uses
                    // the point-based width and height.
                    if (width < 2000 && height < 2000)
                    {
                        rect.Width = width;
                        rect.Height = height;
                    }
                    else
                    {
                        var size = Helps.FitTosize(new Size(width, height), new Size(2000, 2000));
                        rect.Width = size.Width;
                        rect.Height = size.Height;
                    }
                    double opacity = 1;
                    // This flag is true only when every gradient stop has alpha 255. It is passed
                    // on to DrawImage.
                    var isonlyalpha = border.GradientStopValues.GradientStops.All(stop => stop.Color.A == 255);
                    var writable = new WriteableBitmap(rect, null);
                    if (writable != null)
                        DrawImage(document, gfx, width, height, x, y, writable, opacity, isonlyalpha, paper);
                }
                else
                {
                    // This branch handles every brush type other than solid, gradient and
                    // transparent. It builds the same ring geometry as the gradient branch and
                    // draws the ImageBrush directly, without making a bitmap first.
                    var imgBrush = border.ImageBrushValue;
                    XGraphicsPath p = new XGraphicsPath();
                    if (paper.GetType() == typeof(GridTextContainer))
                    {
                        width = new XUnit(paper.Width / GlobalConfig.DPI, XGraphicsUnit.Inch);
                        height = new XUnit(paper.Height / GlobalConfig.DPI, XGraphicsUnit.Inch);
                        x = paper.CanvasLeft / fix;
                        y = paper.CanvasTop / fix;
                        p.AddRectangle(x, y, width, height);
                        p.AddRectangle(x, y, width - paper.BorderThick.Right / fix, height - paper.BorderThick.Bottom / fix);
                    }
                    else
                    {
                        if (paper.GetType() != typeof(FolderContainer))
                        {
                            width = new XUnit((paper.GetType() == typeof(Paper) ? paper.Width : (paper.Width + 2 * thic)) / GlobalConfig.DPI, XGraphicsUnit.Inch);
                            height = new XUnit((paper.GetType() == typeof(Paper) ? paper.Height : (paper.Height + 2 * thic)) / GlobalConfig.DPI, XGraphicsUnit.Inch);
                            x = (paper.GetType() == typeof(Paper)) ? 0 : (paper.CanvasLeft - thic) / fix;
                            y = (paper.GetType() == typeof(Paper)) ? 0 : (paper.CanvasTop - thic) / fix;
                            rx = Math.Min(borderRadius, width);
                            ry = Math.Min(borderRadius, height);
                        }
                        if (borderRadius != 0)
                        {
                            if (rx == width && ry == height)
                            {
                                p.AddEllipse(x, y, width, height);
                                p.AddEllipse(x + thic / fix, y + thic / fix, width - 2 * thic / fix, height - 2 * thic / fix);
                            }
                            else
                            {
                                p.AddRoundedRectangle(x, y, width, height, rx, ry);
                                p.AddRoundedRectangle(x + thic / fix, y + thic / fix, width - 2 * thic / fix, height - 2 * thic / fix,
                                    Math.Min(width - 2 * thic / fix, Math.Max(0, rx - thic / fix)), Math.Min(height - 2 * thic / fix, Math.Max(0, ry - thic / fix)));
                            }
                        }
                        else
                        {
                            p.AddRectangle(x, y, width, height);
                            p.AddRectangle(x + thic / fix, y + thic / fix, width - 2 * thic / fix, height - 2 * thic / fix);
                        }
                    }
                    gfx.IntersectClip(p);
                    DrawImage(document, gfx, width, height, x, y, imgBrush, 1, paper);
                }
            }
        }

        /// <summary>
        /// Paints a page background. Transparent fills are skipped. A formatted background is
        /// captured from the on-screen element and drawn at the negated canvas position. Any other
        /// fill goes to drawPaperCustomBrush.
        /// </summary>
        private void drowPaperBackground(PdfDocument document, ContainerBase cb, XGraphics gfx, DependencyObject containers)
        {
            CustomerBrush fill = cb.Fill;
            if (fill.TypeBrush == TypeBrush.TransParent) return;
            if (cb.IsFormatBackground())
            {
                WriteableBitmap rectBitmap = BackToImage(cb, containers);
                DrawWriteableBitmap(document, gfx, rectBitmap, new System.Windows.Point(-cb.CanvasLeft, -cb.CanvasTop), false, 1);
                rectBitmap = null;
                return;
            }
            drawPaperCustomBrush(document, cb, gfx, fill);
        }

        /// <summary>
        /// Works like drowPaperBackground, except that fills which are neither transparent nor
        /// formatted go to drawContainerCustomBrush.
        /// </summary>
        private void drowContainerBackground(PdfDocument document, ContainerBase cb, XGraphics gfx, DependencyObject containers)
        {
            CustomerBrush fill = cb.Fill;
            if (fill.TypeBrush == TypeBrush.TransParent) return;
            if (cb.IsFormatBackground())
            {
                WriteableBitmap rectBitmap = BackToImage(cb, containers);
                DrawWriteableBitmap(document, gfx, rectBitmap, new System.Windows.Point(-cb.CanvasLeft, -cb.CanvasTop), false, 1);
                rectBitmap = null;
                return;
            }
            drawContainerCustomBrush(document, cb, gfx, fill);
        }

        // 将控件转换为图片 for pdf提供背景颜色值
        private WriteableBitmap BackToImage(ContainerBase cb, DependencyObject fromobject)
        {
            // Non-Paper containers must be hosted in an ItemsControl. The generated item container
            // is passed to GetClickedItem with ContainerItem, and then two first-child steps reach
            // the Viewbox that is rendered. Paper takes a Viewbox from fromobject and three
            // first-child steps down to a Rectangle. Both paths rely on the exact visual tree
            // nesting, and a change there breaks these child indices.
            if (cb.GetType() != typeof(Paper))
            {
                DependencyObject item =
                    this.GetClickedItem((fromobject as ItemsControl).ItemContainerGenerator.ContainerFromItem(cb),
                        typeof(ContainerItem));
                DependencyObject b = VisualTreeHelper.GetChild(item, 0);
                DependencyObject viewBox = VisualTreeHelper.GetChild(b, 0);
                return new WriteableBitmap(viewBox as Viewbox, null);
            }
            else
            {
                DependencyObject i = GetClickedItem(fromobject, typeof(Viewbox)); //获取选择的行
                DependencyObject obj3 = VisualTreeHelper.GetChild(i, 0);
                DependencyObject obj4 = VisualTreeHelper.GetChild(obj3, 0);
                DependencyObject obj5 = VisualTreeHelper.GetChild(obj4, 0);
                return new WriteableBitmap(obj5 as Rectangle, null);
            }
        }

        /// <summary>
        /// Draws a line container as a filled rectangle inside an XForm the size of the line. A
        /// dash pattern clips the form into stripes, the stroke brush fills the whole form, and the
        /// form is then placed at the canvas position.
        /// </summary>
        private void DrawLine(PdfDocument document, XGraphics gfx, LineContainer cb)
        {
            CustomerBrush stroke = cb.Stroke;
            if (stroke.TypeBrush == TypeBrush.TransParent) return;
            double width = new XUnit(cb.Width / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double height = new XUnit(cb.Height / GlobalConfig.DPI, XGraphicsUnit.Inch);
            var x = cb.CanvasLeft / fix;
            var y = cb.CanvasTop / fix;
            using (XForm form = new XForm(document, width, height))
            {
                XGraphics gfxForm = XGraphics.FromForm(form);
                string strokeDashArray = cb.StrokeDashArray1;
                // An empty dash string means a solid line. Each value is doubled and divided by
                // fix. double.Parse uses the current culture and throws on text that is not a
                // number.
                if (strokeDashArray != "")
                {
                    string[] array = strokeDashArray.Split(',');
                    XGraphicsPath clipPath = new XGraphicsPath();
                    // A single value gives dashes and gaps of equal length. For example, with "3"
                    // and fix 1, dashX is 6, and stripes 6 wide start at 0, 12, 24 and so on,
                    // until px reaches width plus 6.
                    if (Helps.Count(array) == 1)
                    {
                        double dashX = double.Parse(array.First()) * 2 / fix;
                        // A zero length adds no clip, so the line stays solid.
                        if (dashX != 0)
                        {
                            for (double px = 0; px < width + dashX; px = px + dashX * 2)
                            {
                                clipPath.AddRectangle(px, 0, dashX, height);
                            }
                            gfxForm.IntersectClip(clipPath);
                        }
                    }
                    else
                    {
                        // With several values, even indices are dashes and odd ones are gaps, and
                        // the pattern repeats. For example, "4,2" with fix 1 gives 8 and 4, so
                        // dashes 8 wide start at 0, 12 and 24.
                        double[] dashStyle = new double[Helps.Count(array)];
                        for (int i = 0; i < Helps.Count(array); i++) dashStyle[i] = double.Parse(array[i]) * 2 / fix;
                        double dashX = 0;
                        // The loop is bounded by 10000 rounds, so an all-zero pattern
                        // cannot loop forever.
                        for (int i = 0; i < 10000; i++)
                        {
                            int idx = i % Helps.Count(dashStyle);
                            if (dashX > width) break;
                            if (idx % 2 == 0) clipPath.AddRectangle(dashX, 0, dashStyle[idx], height);
                            dashX += dashStyle[idx];
                        }
                        gfxForm.IntersectClip(clipPath);
                    }
                }

                // The solid fill covers the whole form, and the dash clip, when present, leaves
                // only the stripes.
                if (stroke.TypeBrush == TypeBrush.SolidBrush)
                {
                    gfxForm.DrawRectangle(
                        new XSolidBrush(stroke.SolidColor.ToXColor(1)),
                        new System.Windows.Rect(0, 0, width, height));
                }
                else if (stroke.TypeBrush == TypeBrush.RadialGradientBrush)
                {
                    var rect = new Rectangle();
                    rect.Fill = stroke.LayouterBrush;
                    // Here the bitmap size comes from the container's layout Width and Height,
                    // capped through FitTosize at 2000. The opacity flag is always false for
                    // lines.
                    if (cb.Width < 2000 && cb.Height < 2000)
                    {
                        rect.Width = cb.Width;
                        rect.Height = cb.Height;
                    }
                    else
                    {
                        var size = Helps.FitTosize(new Size(cb.Width, cb.Height), new Size(2000, 2000));
                        rect.Width = size.Width;
                        rect.Height = size.Height;
                    }
                    double opacity = 1;
                    var isonlyalpha = false;
                    var writable = new WriteableBitmap(rect, null);
                    if (writable != null)
                        DrawImage(document, gfxForm, width, height, 0, 0, writable, opacity, isonlyalpha, cb);
                }
                else if (stroke.TypeBrush != TypeBrush.TransParent)
                {
                    var imgBrush = stroke.ImageBrushValue;
                    DrawImage(document, gfxForm, width, height, 0, 0, imgBrush, 1, cb);
                }
                // The form's graphics are disposed before the form is drawn onto the page, which
                // ends drawing into the form.
                gfxForm.Dispose();
                // The form is stretched to the point-based width and height and placed at the
                // canvas position divided by fix.
                gfx.DrawImage(form, new XRect(x, y, width, height), 1);
            }
        }
    }
}

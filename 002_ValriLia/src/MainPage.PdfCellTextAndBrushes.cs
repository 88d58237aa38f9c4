/*
 * Paints the fills of a page layout into a PdfSharp PDF: the fill of a text cell's glyph outlines,
 * a container's background, and a paper background with rounded corners. DrawCellStringPath works
 * in three steps. It turns the cell's text outline into a clip inside a separate XForm, fills that
 * form with a solid colour, a per-line gradient or a per-line image, and then places the form on
 * the page with the cell's alignment. The two background methods each pick the brush type: they
 * draw solid colours directly, turn gradients into a WriteableBitmap from a Silverlight Rectangle,
 * and hand images to the DrawImage overloads. All three convert canvas values to page values by
 * dividing by the shared field fix or through GlobalConfig.DPI in inches, and their IntersectClip
 * calls stay on the caller's gfx after they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using off = System.Windows.Documents;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;
using System.Windows.Media.Effects;
using FJ.Common.PdfSharpExtend;
using System.Windows.Threading;
using ImageTools;
namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Fills the text outline given by pathstring with forebrush and draws it into the padded
        /// content box of cb. The fill is built in an XForm the size of the outline's bounds,
        /// clipped to the outline itself. It is then placed at the offset chosen by the cell's
        /// horizontal and vertical alignment. An outline with zero width or height, or a content
        /// box with no room, draws nothing.
        /// </summary>
        private void DrawCellStringPath(GridTextContainer cb, XGraphics gfx, PdfDocument document, string pathstring, CustomerBrush forebrush, double parentopacity)
        {
            // All later sizes and offsets of the fill form are measured from this geometry's
            // bounds, re.
            PathGeometry geo = ConvertPathCached(pathstring);
            double bt = cb.borderThickness;
            Rect re = geo.Bounds;
            // This returns before any clip is applied, so gfx is left untouched when the outline
            // is empty.
            if (re.Width == 0 || re.Height == 0)
                return;

            XGraphicsPath xpath = geo.ToXGraphicsPath();
            xpath.FillMode = XFillMode.Winding;
            FontClass fc = cb.FontClass;
            if (fc == null)
            {
                // A cell without a font falls back to the SimHei family, so the measuring and
                // baseline maths below always have a font.
                fc = MoldViewModel.SearchFontByFontFamily("SimHei");

            }
            double r = 0;

            double fontsize = cb.FontSize;
            // The content width is the cell width minus both paddings and only the right border,
            // all divided by fix; for example (200 - 5 - 2 - 5) / fix gives 188 / fix.
            double wrap_width = (cb.Width - cb.PaddingRight - cb.BorderThick.Right - cb.PaddingLeft) / fix;
            double wrap_height = (cb.Height - cb.PaddingBottom - cb.BorderThick.Bottom - cb.PaddingTop) / fix;
            if (wrap_width <= 0 || wrap_height <= 0)
                return;
            XRect rec = new XRect((cb.CanvasLeft + cb.PaddingLeft) / fix, (cb.CanvasTop + cb.PaddingTop) / fix, wrap_width, wrap_height);
            // This clip stays on gfx after the method returns, so anything the caller draws later
            // on gfx is also limited to this cell's content box unless it saves and restores
            // state.
            gfx.IntersectClip(rec);

            double w = re.Width;
            double h = re.Height;
            // The form only needs to be as large as the outline's bounds. Shifting by -re.X and
            // -re.Y maps the outline's top-left corner to the form's origin, and clipping to xpath
            // makes every fill below show only inside the glyph shapes.
            XForm bitmap = new XForm(document, w, h);
            XGraphics gfx_unified = XGraphics.FromForm(bitmap);
            gfx_unified.TranslateTransform(-re.X, -re.Y);
            gfx_unified.IntersectClip(xpath);
            double rx = cb.CornerRadius;
            double ry = cb.CornerRadius;
            // XUnit converts the pixel size in inches into PDF points, and that is the size the
            // form takes on the page at the end.
            double real_width = new XUnit(w / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double real_height = new XUnit(h / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double left_oryon = (cb.CanvasLeft + re.X) / fix;
            double top_oryon = (cb.CanvasTop + re.Y) / fix;

            FontClass fon = fc;
            string mytext = cb.FixedText;
            // Line endings are made uniform so that counting and splitting on '\n' match, and a
            // tab is measured as two spaces.
            mytext = mytext.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
            // mtsize is the size of the whole text block; the out value r feeds the baseline
            // calculation at the vertical alignment step.
            Size mtsize = MeasureString2(mytext, fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
            if (forebrush.TypeBrush == TypeBrush.SolidBrush)
            {
                // A solid colour fills the whole bounds; the clip on gfx_unified limits it to the
                // glyphs.
                gfx_unified.DrawRectangle(new XSolidBrush(forebrush.SolidColor.ToXColor(1)), new Rect(re.X, re.Y, re.Width, re.Height));
            }
            else if (forebrush.TypeBrush == TypeBrush.RadialGradientBrush)
            {
                //绘制渐变画刷中的矩形
                int wrap_count = mytext.Count(delegate (char ch) { return ch == '\n'; });
                double lineheight = cb.LineHeight;
                // Despite its name, line_count holds the font size and serves as the height of
                // each gradient strip.
                double line_count = cb.FontSize;
                double twidth = mtsize.Width;
                Rectangle re_total = new Rectangle();
                string allSpace = "";
                // The rasterised rectangle stays at text width by font size while its area is
                // under 600000; a 400 by 50 block (20000) keeps its size, and larger blocks pass
                // through Helps.FitTosize with a 2000 by 300 bound.
                if (twidth * line_count < 600000)
                {
                    re_total.Width = twidth;
                    re_total.Height = line_count;
                }
                else
                {
                    Size re_new = Helps.FitTosize(new Size(mtsize.Width, line_count), new Size(2000, 300));
                    re_total.Width = re_new.Width;
                    re_total.Height = re_new.Height;
                }

                string[] onelineset = mytext.Split(new char[] { '\n' });
                // The gradient's start, end, center and radius are read from the cell's ForeFill
                // here. They are then rescaled for each line so that each line's strip shows the
                // gradient across that line's own width.
                Point src1 = cb.ForeFill.GradientStopValues.StartPoint;
                Point src2 = cb.ForeFill.GradientStopValues.EndPoint;
                Point src3 = cb.ForeFill.GradientStopValues.Center;
                Point src4 = new Point(cb.ForeFill.GradientStopValues.RadiusX, cb.ForeFill.GradientStopValues.RadiusY);
                //每一行的x取值集合
                List<Point> totalWidthPerLine = new List<Point>();
                // X starts very large so that the first Math.Min sets it, and Y starts at 0 for
                // Math.Max.
                Point maxleftrightWidth = new Point(100000, 0);

                //全部坐标值,以起始位置为基准
                List<Point> newsrc1 = new List<Point>();
                List<Point> newsrc2 = new List<Point>();
                List<Point> newsrc3 = new List<Point>();
                List<Point> newsrc4 = new List<Point>();

                // allSpace gets one character per line, a space for a blank line and 'a'
                // otherwise, so that trimming it below finds the leading and trailing blank lines.
                List<double> fillTimesByTextWrap = new List<double>();
                foreach (string str in onelineset)
                {
                    if (cb.TextAlign == TextAlignment.Justify || cb.TextAlign == TextAlignment.Left)
                    {
                        Size trimsize = MeasureString2(str.TrimEnd(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        Size newsize = MeasureString2(str.Trim(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        Size oldsize = MeasureString2(str, fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        double newwidth = newsize.Width;
                        double oldwidth = trimsize.Width;
                        // The width of the line with trailing spaces removed minus its fully
                        // trimmed width is the width of its leading whitespace.
                        double delta_left = oldwidth - newwidth;
                        double delta_right = oldwidth;
                        //---------------->左边缩进，到结尾不缩进
                        totalWidthPerLine.Add(new Point(0, trimsize.Width));
                        maxleftrightWidth.X = Math.Min(maxleftrightWidth.X, delta_left);
                        maxleftrightWidth.Y = Math.Max(maxleftrightWidth.Y, delta_right);
                        if (str.Trim() == "")
                        {
                            allSpace += " ";
                        }
                        else
                        {
                            allSpace += "a";
                        }


                    }
                    else if (cb.TextAlign == TextAlignment.Right)
                    {
                        Size trimsizestart = MeasureString2(str.TrimStart(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        Size oldsize = MeasureString2(str, fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        Size trimsizeend = MeasureString2(str.TrimEnd(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        double oldwidth = trimsizestart.Width;
                        double lastwidth = oldsize.Width;
                        double oldendwidth = trimsizeend.Width;
                        //---------------->文字开头与容器末尾不留距离
                        totalWidthPerLine.Add(new Point(lastwidth, oldendwidth));
                        maxleftrightWidth.X = 0;
                        maxleftrightWidth.Y = Math.Max(maxleftrightWidth.Y, lastwidth);
                        if (str.Trim() == "")
                        {
                            allSpace += " ";
                        }
                        else
                        {
                            allSpace += "a";
                        }
                    }
                    else if (cb.TextAlign == TextAlignment.Center)
                    {
                        Size trimsizestart = MeasureString2(str.TrimStart(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        Size oldsize = MeasureString2(str, fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        Size trimsizeend = MeasureString2(str.TrimEnd(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                        double oldwidth = trimsizestart.Width;
                        double lastwidth = oldsize.Width;
                        double oldendwidth = trimsizeend.Width;
                        //---------------->文字开头与容器末尾不留距离

                        totalWidthPerLine.Add(new Point(lastwidth, oldendwidth));
                        maxleftrightWidth.X = 0;
                        maxleftrightWidth.Y = Math.Max(maxleftrightWidth.Y, lastwidth);
                        if (str.Trim() == "")
                        {
                            allSpace += " ";
                        }
                        else
                        {
                            allSpace += "a";
                        }
                    }

                }
                int spaceCount = allSpace.TrimEnd().Length - allSpace.Trim().Length;
                int realEndSpot = allSpace.TrimEnd().Length;

                for (int i = 0; i <= wrap_count; i++)
                {
                    if (cb.TextAlign == TextAlignment.Right)
                    {
                        // dev is the share of the outline's width taken by this line; a 120-wide
                        // line in a 300-wide outline gives 0.4. The gradient's X values are scaled
                        // by it and shifted left by re.X / re.Width.
                        double dev = totalWidthPerLine[i].Y / re.Width;
                        // Since maxleftrightWidth.X is 0 for right alignment, occupy is how much
                        // narrower this line is than the widest line, expressed as a share of the
                        // outline width.
                        double occupy = maxleftrightWidth.Y - maxleftrightWidth.X - totalWidthPerLine[i].X;
                        double occupydev = occupy / re.Width;
                        newsrc1.Add(new Point(src1.X * dev - Math.Max(re.X / re.Width, 0) + occupydev, src1.Y));
                        newsrc2.Add(new Point(src2.X * dev - Math.Max(re.X / re.Width, 0) + occupydev, src2.Y));
                        newsrc3.Add(new Point(src3.X * dev - Math.Max(re.X / re.Width, 0) + occupydev, src3.Y));
                        // Only the radius in X follows the line width; the Y values of every point
                        // are kept.
                        newsrc4.Add(new Point(src4.X * dev, src4.Y));
                        continue;
                    }

                    if (cb.TextAlign == TextAlignment.Left || cb.TextAlign == TextAlignment.Justify)
                    {
                        double dev = totalWidthPerLine[i].Y / re.Width;
                        newsrc1.Add(new Point(src1.X * dev - re.X / re.Width, src1.Y));
                        newsrc2.Add(new Point(src2.X * dev - re.X / re.Width, src2.Y));
                        newsrc3.Add(new Point(src3.X * dev - re.X / re.Width, src3.Y));
                        newsrc4.Add(new Point(src4.X * dev, src4.Y));
                        continue;
                    }

                    if (cb.TextAlign == TextAlignment.Center)
                    {
                        double dev = (totalWidthPerLine[i].Y) / re.Width;
                        // Centered lines shift by half the width difference, where right alignment
                        // shifts by the whole difference.
                        double occupy = ((maxleftrightWidth.Y - maxleftrightWidth.X) - totalWidthPerLine[i].X) / 2;
                        double occupydev = occupy / re.Width;
                        newsrc1.Add(new Point(src1.X * dev - Math.Max(re.X / re.Width, 0) + occupydev, src1.Y));
                        newsrc2.Add(new Point(src2.X * dev - Math.Max(re.X / re.Width, 0) + occupydev, src2.Y));
                        newsrc3.Add(new Point(src3.X * dev - Math.Max(re.X / re.Width, 0) + occupydev, src3.Y));
                        newsrc4.Add(new Point(src4.X * dev, src4.Y));
                        continue;
                    }
                }


                // useaplha is true only when every gradient stop is fully opaque.
                bool useaplha = forebrush.GradientStopValues.GradientStops.All<MyStop>(p => { return p.Color.A == 255; });
                List<WriteableBitmap> r1 = new List<WriteableBitmap>();
                // Only lines from the first to the last non-blank one are drawn, and r1 gets
                // exactly one bitmap per pass. Because of this, the bitmap of an earlier line j is
                // at r1[j - spaceCount].
                for (int i = spaceCount; i < realEndSpot; i++)
                {
                    int targetindex = -1;
                    // An earlier line whose gradient start and end points both equal this line's
                    // counts as a match. Its bitmap is reused, so identical strips are rasterised
                    // once; the center and radius are not compared.
                    for (int j = spaceCount; j < i; j++)
                    {
                        if (newsrc1[j].X == newsrc1[i].X)
                        {
                            if (newsrc1[j].Y == newsrc1[i].Y)
                            {
                                if (newsrc2[j].X == newsrc2[i].X)
                                {
                                    if (newsrc2[j].Y == newsrc2[i].Y)
                                    {
                                        targetindex = j;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    re_total.Fill = forebrush.GradientStopValues.OffsetGradientBrush(newsrc1[i], newsrc2[i], newsrc3[i], newsrc4[i]);
                    WriteableBitmap curr_image = targetindex == -1 ? new WriteableBitmap(re_total, null) : r1[targetindex - spaceCount];
                    r1.Add(curr_image);
                    // Each strip is drawn at the outline's left edge, twidth wide and one font
                    // size high, and moved down by i times the line height.
                    DrawImage(document, gfx_unified, twidth, line_count, re.X, 0 + i * lineheight, curr_image, 1, useaplha, cb);
                }
                r1.Clear();
                r1 = null;
            }
            else
            {
                // A transparent foreground fills nothing, so the method returns before the form is
                // placed on the page; the clip already set on gfx stays.
                if (forebrush.TypeBrush == TypeBrush.TransParent)
                {
                    //画透明色，即不画
                    return;
                }

                else
                {
                    //画图片(图片的变换不会影响文字边框。因为文字边框是文字框贴着文字轮廓线本身绘画而成的。)
                    ImageBrushValue imagevalue = forebrush.ImageBrushValue;
                    BaseImage imagefrom = imagevalue.ImageFrom;
                    double tranx = -imagevalue.TranX;
                    double trany = -imagevalue.TranY;
                    double scalex = imagevalue.Width;
                    double scaley = imagevalue.Height;
                    // The image's own size is fitted to the outline width by one font size.
                    // scaletosize is the fitted width plus one, divided by the original width; a
                    // 1000-wide image fitted to 499 gives 0.5.
                    Size imagesize = Helps.FitTosize(new Size(scalex, scaley), new Size(re.Width, cb.FontSize));
                    double scaletosize = (imagesize.Width + 1) / scalex;
                    double lineheight = cb.LineHeight;
                    double line_count = cb.FontSize;

                    string src = mytext;
                    // Here spaceCount counts space characters in the text, not leading blank lines
                    // as in the gradient branch.
                    int spaceCount = src.Count(delegate (char cc) { return cc == ' '; });
                    bool rendered = false;

                    // Text without spaces is covered by one image spanning the outline's bounds.
                    if (spaceCount == 0)//以字体大小作为单位来透明度评判
                    {
                        // A large source (over 4 million pixels) that is shrunk below 0.8 in any
                        // direction, and whose target is under 3 million pixels, is first rendered
                        // into a smaller WriteableBitmap. The scaled copy is then drawn in place
                        // of the full image.
                        if (imagefrom.Width * imagefrom.Height > 4000 * 1000)
                        {
                            if (scalex / imagefrom.Width < 0.8 || scaley / imagefrom.Height < 0.8 || scaletosize < 0.8)
                            {
                                if (imagesize.Width * imagesize.Height < 3000 * 1000)
                                {
                                    // The bitmap size is rounded up by one pixel, matching the +1
                                    // in scaletosize.
                                    WriteableBitmap source = new WriteableBitmap((int)(imagesize.Width + 1), (int)(imagesize.Height + 1));
                                    Image im = new Image();
                                    im.Source = imagefrom.Image;
                                    TransformGroup tg = new TransformGroup();
                                    tg.Children.Add(new ScaleTransform() { ScaleX = scaletosize, ScaleY = scaletosize });
                                    // The translation is applied after the scale, so the image
                                    // offsets are multiplied by scaletosize to stay in the scaled
                                    // space.
                                    tg.Children.Add(new TranslateTransform() { X = scaletosize * tranx, Y = scaletosize * trany });
                                    source.Render(im, tg);
                                    source.Invalidate();
                                    DrawImage(document, gfx_unified, re.Width, re.Height, re.X, re.Y, source, 1, false, cb);
                                    rendered = true;
                                }
                            }
                        }
                        // Images that fail any of the size tests are drawn by the overload that
                        // takes the brush value itself.
                        if (!rendered)
                        {
                            DrawImage(document, gfx_unified, re.Width, re.Height, re.X, re.Y, imagevalue, 1, cb);
                        }
                    }
                    else
                    {
                        string allSpace = "";
                        List<Point> totalWidthPerLine = new List<Point>();
                        Point maxleftrightWidth = new Point(10000, 0);
                        string[] onelineset = mytext.Split(new char[] { '\n' });
                        foreach (string str in onelineset)
                        {
                            if (str.Trim() == "")
                            {
                                allSpace += " ";
                            }
                            else
                            {
                                allSpace += "a";
                            }

                            if (cb.TextAlign == TextAlignment.Justify || cb.TextAlign == TextAlignment.Left)
                            {
                                // For italic text one space is appended before measuring, so the
                                // measured width includes one more space.
                                Size trimsize = MeasureString2(cb.IsItalic ? str.TrimEnd() + " " : str.TrimEnd(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                                Size newsize = MeasureString2(str.Trim(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                                double newwidth = newsize.Width;
                                double oldwidth = trimsize.Width;
                                double delta_right = oldwidth;
                                //---------------->左边缩进，到结尾不缩进
                                totalWidthPerLine.Add(new Point(0, delta_right));
                            }


                            else if (cb.TextAlign == TextAlignment.Right)
                            {
                                //左边文字缩进到container的最左侧结束

                                Size oldsize = MeasureString2(str, fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                                Size trimsizeend = MeasureString2(cb.IsItalic ? str.TrimEnd() + " " : str.TrimEnd(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
#region
                                Size newsize = MeasureString1(str.Trim(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                                double newwidth = newsize.Width;
                                double lastwidth = oldsize.Width;
                                double oldendwidth = trimsizeend.Width;
#endregion
                                //---------------->文字开头与容器末尾不留距离
                                totalWidthPerLine.Add(new Point(mtsize.Width - oldsize.Width, oldendwidth));
                            }
                            else
                            {
                                Size oldsize = MeasureString2(str, fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                                Size trimsizeend = MeasureString2(cb.IsItalic ? str.TrimEnd() + " " : str.TrimEnd(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, cb.FontSize, out r);
                                #region
                                Size newsize = MeasureString1(str.Trim(), fon, cb.IsBold, cb.IsItalic, cb.CharacterSpacing, cb.LineHeight, FONT_BASE_SIZE);
                                double newwidth = newsize.Width;
                                double lastwidth = oldsize.Width;
                                double oldendwidth = trimsizeend.Width;
                                #endregion
                                // Centered lines start half of the block width minus line width
                                // from the block's left edge.
                                totalWidthPerLine.Add(new Point((mtsize.Width - oldsize.Width) / 2, oldendwidth));
                            }
                        }
                        int startSpot = allSpace.TrimEnd().Length - allSpace.Trim().Length;
                        int realEndSpot = allSpace.TrimEnd().Length;

                        // Here the pre-render path also runs for a source over 1 million pixels,
                        // or for text with more than 4 spaces. The shrink and target-size tests
                        // are the same as in the no-space branch.
                        if ((imagefrom.Width * imagefrom.Height > 1000 * 1000) || spaceCount > 4)
                        {
                            if (scalex / imagefrom.Width < 0.8 || scaley / imagefrom.Height < 0.8 || scaletosize < 0.8)
                            {
                                if (imagesize.Width * imagesize.Height < 3000 * 1000)
                                {
                                    WriteableBitmap source = new WriteableBitmap((int)(imagesize.Width + 1), (int)(imagesize.Height + 1));
                                    Image im = new Image();
                                    im.Source = imagefrom.Image;
                                    TransformGroup tg = new TransformGroup();
                                    tg.Children.Add(new ScaleTransform() { ScaleX = scaletosize, ScaleY = scaletosize });
                                    tg.Children.Add(new TranslateTransform() { X = scaletosize * tranx, Y = scaletosize * trany });
                                    source.Render(im, tg);
                                    source.Invalidate();
                                    // The one scaled bitmap is repeated for every line from the
                                    // first to the last non-blank one. Each copy is the line's
                                    // width wide and one font size high, at the line's X offset,
                                    // and moved down by the line height.
                                    for (int i = startSpot; i < realEndSpot; i++)
                                    {
                                        DrawImage(document, gfx_unified, totalWidthPerLine[i].Y, line_count, totalWidthPerLine[i].X, i * lineheight, source, 1, false, cb);
                                    }
                                    rendered = true;
                                }
                            }
                        }
                        if (!rendered)
                        {
                            for (int i = startSpot; i < realEndSpot; i++)
                            {
                                // A negative re.X is added to each line's offset here, while the
                                // pre-rendered loop above uses the offset as it is.
                                DrawImage(document, gfx_unified, totalWidthPerLine[i].Y, line_count, Math.Min(re.X, 0) + totalWidthPerLine[i].X, i * lineheight, imagevalue, 1, cb);
                            }
                        }

                    }
                }
            }
            // Disposing the form's graphics ends drawing on the form before it is placed on the
            // page below.
            gfx_unified.Dispose();




            // offsety is measured in canvas units from the cell's top and is divided by fix when
            // the form is placed.
            double offsety = 0;
            if (cb.TextVAlign == VerticalAlignment.Bottom)
            {
                //底部对齐
                offsety = Math.Max(-fontsize * (1 - fon.BaseLineOffset / r), cb.Height - mtsize.Height - cb.BorderThick.Bottom - cb.PaddingBottom);
            }
            else if (cb.TextVAlign == VerticalAlignment.Center)
            {
                //居中
                offsety = Math.Max(-fontsize * (1 - fon.BaseLineOffset / r), (cb.Height - mtsize.Height - cb.BorderThick.Bottom - cb.PaddingBottom - cb.PaddingTop) / 2 + cb.PaddingTop);
            }
            else
            {
                //顶部对齐
                offsety = cb.PaddingTop;
            }

            double offsetx = 0;//获取水平对齐方式的X值
            if (cb.TextAlign == TextAlignment.Right)
            {
                //右对齐
                offsetx = cb.Width - mtsize.Width - cb.BorderThick.Right - cb.PaddingRight - Math.Min(re.X, 0);
            }
            else if (cb.TextAlign == TextAlignment.Center)
            {
                //居中
                offsetx = (cb.Width - mtsize.Width - cb.BorderThick.Right - cb.PaddingRight - cb.PaddingLeft) / 2 + cb.PaddingLeft - Math.Min(re.X, 0);
            }
            else
            {
                //左对齐或Justify
                offsetx = cb.PaddingLeft;
            }

            if (cb.TextAlign == TextAlignment.Center)
            {
                // The form is placed at the outline's own canvas position plus the alignment
                // offset, at the point size worked out from the outline's pixel bounds.
                gfx.DrawImage(bitmap, new XRect(left_oryon + offsetx / fix, top_oryon + offsety / fix, real_width, real_height), 1);
            }
            else if ((cb.TextAlign == TextAlignment.Right))
            {
                gfx.DrawImage(bitmap, new XRect(left_oryon + offsetx / fix, top_oryon + offsety / fix, real_width, real_height), 1);
            }
            else
            {
                gfx.DrawImage(bitmap, new XRect(left_oryon + offsetx / fix, top_oryon + offsety / fix, real_width, real_height), 1);
            }
        }

        /// <summary>
        /// Paints a container's background over its full box at its canvas position, with no
        /// rounded corners. Solid colours are drawn directly, gradients as a rendered bitmap and
        /// images through DrawImage. A transparent brush draws nothing.
        /// </summary>
        private void drawContainerCustomBrush(PdfDocument document, ContainerBase cb, XGraphics gfx, CustomerBrush backbrush)
        {
            if (backbrush.TypeBrush == TypeBrush.TransParent)
            {
                //画透明色，即不画
                return;
            }

            double bt = cb.BorderThickness;
            double real_width = new XUnit(cb.Width / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double real_height = new XUnit(cb.Height / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double real_left = cb.CanvasLeft / fix;
            double real_top = cb.CanvasTop / fix;
            // Only a container of exactly the GridTextContainer type, not a subclass, has its
            // right and bottom border widths taken off the painted size.
            if (cb.GetType() == typeof(GridTextContainer))
            {
                Thickness t = cb.BorderThick;
                real_width = new XUnit((cb.Width - t.Right) / GlobalConfig.DPI, XGraphicsUnit.Inch);
                real_height = new XUnit((cb.Height - t.Bottom) / GlobalConfig.DPI, XGraphicsUnit.Inch);
            }
            if (backbrush.TypeBrush == TypeBrush.SolidBrush)
            {
                gfx.DrawRectangle(new XSolidBrush(backbrush.SolidColor.ToXColor(1)), new Rect(real_left, real_top, real_width, real_height));
            }
            else if (backbrush.TypeBrush == TypeBrush.RadialGradientBrush)
            {
                XGraphicsPath xpath = new XGraphicsPath();
                Rectangle re = new Rectangle();
                re.Fill = backbrush.LayouterBrush;
                // The Rectangle is rendered at container size when both sides are under 2000.
                // Larger sizes pass through Helps.FitTosize with a 2000 by 2000 bound, and
                // DrawImage stretches the bitmap to the real size either way.
                if (cb.Width < 2000 && cb.Height < 2000)
                {
                    re.Width = cb.Width;
                    re.Height = cb.Height;
                }
                else
                {
                    Size fitsize = Helps.FitTosize(new Size(cb.Width, cb.Height), new Size(2000, 2000));
                    re.Width = fitsize.Width;
                    re.Height = fitsize.Height;
                }
                // Here useaplha is true only when every stop has some transparency, the reverse of
                // the test in DrawCellStringPath.
                bool useaplha = backbrush.GradientStopValues.GradientStops.All<MyStop>(stop => { return stop.Color.A < 255; });
                // The WriteableBitmap constructor taking an element and a transform renders the
                // gradient-filled Rectangle into pixels.
                WriteableBitmap back = new WriteableBitmap(re, null);
                if (back != null)
                {
                    DrawImage(document, gfx, real_width, real_height, real_left, real_top, back, 1, useaplha, cb);
                }
                back = null;
            }

            else
            {
                bool hasfirst = false;
                ImageBrushValue br = backbrush.ImageBrushValue;
                if (cb.GetType() == typeof(GridTextContainer))
                {
                    // A formatted image is pre-rendered only for text containers whose area is
                    // under 90% of the source image's area. For example, 800 by 600 against 1000
                    // by 1000 is 0.48, so it is pre-rendered.
                    hasfirst = br.IsFormatFirst() && ((cb.Width * cb.Height) / (br.ImageFrom.Width * br.ImageFrom.Height)) < 0.9;
                }
                if (!hasfirst)
                {
                    DrawImage(document, gfx, real_width, real_height, real_left, real_top, br, 1, cb);
                }
                else
                {
                    Image im = new Image();
                    BaseImage uim = br.ImageFrom;
                    ImageSource mm = br.ImageFrom.Image;
                    double tranx = -br.TranX;
                    double trany = -br.TranY;
                    double scalex = br.Width;
                    double scaley = br.Height;
                    // The fit target is the real size multiplied back by fix. The scaled and
                    // shifted image is then drawn into a bitmap at least one pixel larger than the
                    // fitted size.
                    Size imagesize = Helps.FitTosize(new Size(scalex, scaley), new Size(real_width * fix, real_height * fix));
                    double scaletosize = (imagesize.Width + 1) / scalex;
                    WriteableBitmap source = new WriteableBitmap((int)(imagesize.Width + 1), (int)(imagesize.Height + 1));
                    Image im3 = new Image();
                    im3.Source = uim.Image;
                    TransformGroup tg = new TransformGroup();
                    tg.Children.Add(new ScaleTransform() { ScaleX = scaletosize, ScaleY = scaletosize });
                    tg.Children.Add(new TranslateTransform() { X = tranx * scaletosize, Y = trany * scaletosize });
                    source.Render(im3, tg);
                    source.Invalidate();
                    // The alpha argument of DrawImage is set from whether the image's URL ends in
                    // ".jpg".
                    DrawImage(document, gfx, real_width, real_height, real_left, real_top, source, 1, br.ImageBrushUrl.EndsWith(".jpg"), cb);
                    source = null;
                    im = null;
                }

            }

        }

        /// <summary>
        /// Paints the background of a paper inside its border, with rounded corners when the radius
        /// is larger than the border. Solid colours use a plain or rounded rectangle, while
        /// gradients and images are clipped to that shape first. A transparent brush draws nothing.
        /// </summary>
        private void drawPaperCustomBrush(PdfDocument document, ContainerBase cb, XGraphics gfx, CustomerBrush backbrush)
        {
            if (backbrush.TypeBrush == TypeBrush.TransParent)
            {
                //画透明色，即不画
                return;
            }

            double bt = cb.BorderThickness;
            // The corner value passed on is twice CornerRadius, divided by fix below.
            double radius = cb.CornerRadius * 2;
            double rx = radius / fix;
            double ry = radius / fix;
            // The painted area is inset by the border thickness on every side, so it loses two
            // borders in width and in height.
            double real_width = new XUnit((cb.Width - bt * 2) / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double real_height = new XUnit((cb.Height - bt * 2) / GlobalConfig.DPI, XGraphicsUnit.Inch);
            double left = -bt / fix;
            double top = -bt / fix;
            double left_oryon = bt / fix;
            double top_oryon = bt / fix;
            // Both corner radii start from rx minus bt / fix, clamped to at least 0 and at most
            // the painted width or height. A radius that the border fully covers therefore becomes
            // 0 and selects a plain rectangle.
            double rrx = Math.Min(Math.Max(rx + left, 0), real_width);
            double rry = Math.Min(Math.Max(rx + left, 0), real_height);

            if (backbrush.TypeBrush == TypeBrush.SolidBrush)
            {
                if (rrx == 0 && rry == 0)
                {
                    gfx.DrawRectangle(new XSolidBrush(backbrush.SolidColor.ToXColor(1)), new Rect(left_oryon, top_oryon, real_width, real_height));
                    return;
                }
                gfx.DrawRoundedRectangle(new XSolidBrush(backbrush.SolidColor.ToXColor(1)), left_oryon, top_oryon, real_width, real_height, rrx, rry);
                return;
            }
            else if (backbrush.TypeBrush == TypeBrush.RadialGradientBrush)
            {
                XGraphicsPath xpath = new XGraphicsPath();
                if (rrx == 0 && rry == 0)
                {
                    xpath.AddRectangle(new Rect(left_oryon, top_oryon, real_width, real_height));
                }
                else
                {
                    xpath.AddRoundedRectangle(left_oryon, top_oryon, real_width, real_height, rrx, rry);
                }

                // The clip is left on gfx after return, so later drawing on gfx stays inside this
                // shape unless the caller restores state.
                gfx.IntersectClip(xpath);

                Rectangle re = new Rectangle();
                re.Fill = backbrush.LayouterBrush;
                re.Opacity = 1;
                if (cb.Width < 2000 && cb.Height < 2000)
                {
                    re.Width = cb.Width;
                    re.Height = cb.Height;
                }
                else
                {
                    Size fitsize = Helps.FitTosize(new Size(cb.Width, cb.Height), new Size(2000, 2000));
                    re.Width = fitsize.Width;
                    re.Height = fitsize.Height;
                }
                // useaplha is true when no stop has transparency or when the paper itself is
                // partly transparent; the paper's opacity is also passed to DrawImage.
                bool useaplha = !backbrush.GradientStopValues.GradientStops.Any<MyStop>(stop => { return stop.Color.A < 255; }) || cb.Opacity < 1;
                WriteableBitmap back = new WriteableBitmap(re, null);
                if (back != null)
                {
                    DrawImage(document, gfx, real_width, real_height, left_oryon, top_oryon, back, cb.Opacity, useaplha, cb);
                }
                back = null;
                re = null;
                return;
            }

            // Image brushes reach this point, since solid colours and gradients return above. The
            // image is clipped to the same rectangle or rounded rectangle before DrawImage
            // stretches it across the painted area.
            XGraphicsPath xpath2 = new XGraphicsPath();
            if (rrx == 0 && rry == 0)
            {
                xpath2.AddRectangle(new Rect(left_oryon, top_oryon, real_width, real_height));
            }
            else
            {
                xpath2.AddRoundedRectangle(left_oryon, top_oryon, real_width, real_height, rrx, rry);
            }

            gfx.IntersectClip(xpath2);
            ImageBrushValue br = backbrush.ImageBrushValue;
            DrawImage(document, gfx, real_width, real_height, left_oryon, top_oryon, br, 1, cb);
        }
    }
}

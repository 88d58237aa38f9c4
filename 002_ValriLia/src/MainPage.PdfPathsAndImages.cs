/*
 * Renders path and image containers of a page onto a PdfSharp XGraphics for PDF export. A path's
 * fill is drawn into an XForm clipped to its geometry. That fill is a solid rectangle, a gradient
 * rasterized to a bitmap, or an image brush, and the form is then stretched into the container's
 * padded box on the page. A solid stroke is drawn before or after the form depending on stroke
 * alignment. Image containers compute the same padded box and go through the image-brush overload.
 * Bitmaps, star images and images read from storage are downsampled when their pixels exceed 1.5
 * times 300 dpi of the target size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Printing;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Xml.Linq;
using GeneralInterFace;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ValriLia;
public partial class MainPage : UserControl
{
    // 绘制PathPanel
    private void DrawPath(PdfDocument document, XGraphics gfx, PathContainer cb)
    {
        var BackFill = cb.ForeFill;
        var strokethickness = cb.StrokeThickness;
        var StrokeBrush = cb.Stroke;
        // Nothing is drawn when the fill is transparent and the stroke is either zero-thick or
        // transparent; a transparent fill with a visible stroke still goes on so the stroke alone
        // is drawn.
        if ((BackFill.TypeBrush == TypeBrush.TransParent && strokethickness == 0) || (BackFill.TypeBrush == TypeBrush.TransParent && StrokeBrush.TypeBrush == TypeBrush.TransParent))
            return;
        var path = cb.Data;
        var pconverter = new StringToPathGeometryConverter();
        // The path markup is parsed into geometry, and its bounds rc define the coordinate space
        // of both the fill form and the stroke transform below.
        var pathgeometrys = pconverter.Convert(path.Data);
        var rc = pathgeometrys.Bounds;
        if (rc.Width == 0 || cb.Height == 0)
            return;
        var xGraphicsPath = pathgeometrys.ToXGraphicsPath();
        var clipwidth = rc.Width;
        var clipheight = rc.Height;
        // The form is exactly the size of the bounds; gfx2 is shifted by -rc.X, -rc.Y so the
        // bounds' top-left lands at the form origin, and clipping to the path gives every fill
        // below the path's shape.
        var xform = new XForm(document, clipwidth, clipheight);
        try
        {
            var gfx2 = XGraphics.FromForm(xform);
            gfx2.TranslateTransform(-rc.X, -rc.Y);
            gfx2.IntersectClip(xGraphicsPath);

            // Container pixels over GlobalConfig.DPI give inches, and the XUnit is used as points,
            // e.g. 192 px at a DPI of 96 is 2 in, or 144 pt.
            double pageWidth = new XUnit((cb.Width / GlobalConfig.DPI), XGraphicsUnit.Inch);
            double pageHeight = new XUnit((cb.Height / GlobalConfig.DPI), XGraphicsUnit.Inch);
            var canvasleft = cb.CanvasLeft / fix;
            var canvastop = cb.CanvasTop / fix;
            // 绘制前景色
            if (BackFill.TypeBrush == TypeBrush.SolidBrush)
            {
                // A solid fill just covers the whole bounds and the clip trims it to the path.
                gfx2.DrawRectangle(
                    new XSolidBrush(BackFill.SolidColor.ToXColor(1.0)),
                    new System.Windows.Rect(rc.X, rc.Y, rc.Width, rc.Height));
            }
            else if (BackFill.TypeBrush == TypeBrush.RadialGradientBrush)
            {
                var rect = new System.Windows.Shapes.Rectangle();
                rect.Fill = BackFill.LayouterBrush;
                // The gradient is rasterized, so below 2000 on each side the container's own pixel
                // size is used, otherwise the bounds are passed through Helps.FitTosize against
                // 2000 by 2000.
                if (cb.Width < 2000 && cb.Height < 2000)
                {
                    rect.Width = cb.Width;
                    rect.Height = cb.Height;
                }
                else
                {
                    // 限制最大范围
                    var size = Helps.FitTosize(new Size(rc.Width, rc.Height), new Size(2000, 2000));
                    rect.Width = size.Width;
                    rect.Height = size.Height;
                }

                // Only a fully opaque gradient is JPEG-encoded; any stop with alpha below 255
                // keeps PNG so transparency survives.
                bool isjpg = BackFill.GradientStopValues.GradientStops.All(stop => stop.Color.A == 255);

                // Rendering the unattached Rectangle into a WriteableBitmap rasterizes the
                // gradient, and the bitmap overload of DrawImage stretches it over the bounds
                // inside the form.
                var image = new System.Windows.Media.Imaging.WriteableBitmap(rect, null);

                
                if (image != null )
                {
                    DrawImage(document,gfx2, rc.Width, rc.Height, rc.X, rc.Y, image, 1, isjpg, cb);
                }
            }
            else if (BackFill.TypeBrush != TypeBrush.TransParent)
            {
                // Any other non-transparent fill is treated as an image brush.
                var imgbrush = BackFill.ImageBrushValue;
                DrawImage(document,gfx2, rc.Width, rc.Height,
                          rc.X, rc.Y, imgbrush, 1, cb);
            }
            // Disposing the form's graphics ends drawing into the form before it is placed on the
            // page.
            gfx2.Dispose();
            // 计算缩放系数
            var paddingleftfix = cb.Width / (cb.Width + cb.PaddingLeft + cb.PaddingRight);
            var paddingtopfix = cb.Height / (cb.Height + cb.PaddingTop + cb.PaddingBottom);
            // The stroke is drawn on the page graphics with the same mapping as the form. It
            // translates to the padded top-left, scales from bounds units to page points, then
            // shifts by -rc so path coordinates line up with the filled form.
            Action d = () =>
            {
                double dctn = pageWidth * paddingleftfix;
                double dctm = pageHeight * paddingtopfix;
                var l = canvasleft + cb.PaddingLeft * paddingleftfix / fix;
                var t = canvastop + cb.PaddingTop * paddingtopfix / fix;
                var ratioXFixed = (clipwidth > 0) ? ((double)dctn / clipwidth) : 1.0;
                var ratioYFixed = (clipheight > 0) ? ((double)dctm / clipheight) : 1.0;
                var radialGradientFixed = (ratioXFixed + ratioYFixed) * 0.5;
                // Pen width is divided by the average scale so after ScaleTransform it renders at
                // about strokethickness / fix on the page; e.g. an average ratio of 2 halves the
                // width in path units.
                var thicknessFixed = (radialGradientFixed > 0) ? ((double)strokethickness / fix / radialGradientFixed) : (strokethickness / fix);
                // Save and Restore keep the transforms and the path clip from affecting later
                // drawing on gfx.
                var state = gfx.Save();
                try
                {
                    gfx.TranslateTransform(l, t);
                    gfx.ScaleTransform(ratioXFixed, ratioYFixed);
                    gfx.TranslateTransform(-rc.X, -rc.Y);
                    // 将描边裁切在Path的范围里面
                    if (cb.StrokeAlignment == StrokeAlignment.Inside)
                    {
                        gfx.IntersectClip(xGraphicsPath);
                    }

                    // Only the solid colour of the stroke brush is used; the stroke is drawn only
                    // when that brush is solid.
                    XPen pen = new XPen(StrokeBrush.SolidColor.ToXColor(1.0), thicknessFixed);
                    pen.LineJoin = PdfSharp.Drawing.XLineJoin.Round;
                    if (!string.IsNullOrEmpty(cb.StrokeDashArray1))
                    {
                        try
                        {
                            // The dash array is comma-separated, and entries that don't parse or
                            // aren't positive are dropped, so "4,,2,-1,x" gives [4, 2]. If none
                            // remain, or anything throws, the line stays solid.
                            var parts = cb.StrokeDashArray1.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            var pattern = new System.Collections.Generic.List<double>();
                            foreach (var p in parts)
                            {
                                double v;
                                if (double.TryParse(p.Trim(), out v) && v > 0)
                                    pattern.Add(v);
                            }
                            if (pattern.Count > 0)
                                pen.DashPattern = pattern.ToArray();
                        }
                        catch { }
                    }
                    gfx.DrawPath(pen, xGraphicsPath);
                }
                finally
                {
                    gfx.Restore(state);
                }
            };

            // A stroke is drawn only with positive thickness and a solid brush; alignment decides
            // whether it goes before or after the fill.
            bool drawStrokeInside = strokethickness > 0 && StrokeBrush.TypeBrush == TypeBrush.SolidBrush;
            // An outside stroke is drawn first so the fill form laid on top hides its inner half,
            // leaving only the part outside the path visible.
            if (drawStrokeInside && cb.StrokeAlignment == StrokeAlignment.Outside)
                d();

            // 绘制背景
            gfx.DrawImage(xform, new XRect(canvasleft + (cb.PaddingLeft * paddingleftfix / fix), canvastop + (cb.PaddingTop * paddingtopfix / fix),
                         (pageWidth * paddingleftfix), (pageHeight * paddingtopfix)), 1);

            // 绘制边框
            if (drawStrokeInside && cb.StrokeAlignment != StrokeAlignment.Outside)
                d();
        }
        finally
        {
            // The form is disposed even if drawing throws.
            xform?.Dispose();
        }
    }

    /// <summary>
    /// 绘制图片
    /// </summary>
    private void DrawImage(PdfDocument document, XGraphics gfx, ImageContainer cb)
    {
        var ALL = cb.ForeFill;
        // With no fill there is nothing to draw.
        if (ALL == null) return;
        double paddingleftfix = cb.Width / (cb.Width + cb.PaddingLeft + cb.PaddingRight);
        double paddingtopfix = cb.Height / (cb.Height + cb.PaddingTop + cb.PaddingBottom);
        // Padding is folded into the size and position here before the point conversion. This
        // gives the same rectangle DrawPath computes, and the image-brush overload draws at full
        // opacity.
        double pageWidth = new XUnit((cb.Width * paddingleftfix / GlobalConfig.DPI), XGraphicsUnit.Inch);
        double pageHeight = new XUnit((cb.Height * paddingtopfix / GlobalConfig.DPI), XGraphicsUnit.Inch);
        var canvasleft = (cb.CanvasLeft + cb.PaddingLeft * paddingleftfix) / fix;
        var canvastop = (cb.CanvasTop + cb.PaddingTop * paddingtopfix) / fix;
        DrawImage(document,gfx, pageWidth, pageHeight, canvasleft, canvastop, ALL, 1, cb);
    }

    private static WriteableBitmap DownsampleForExport(BitmapSource source, double targetWidthPt, double targetHeightPt)
    {
        try
        {
            if (source == null || source.PixelWidth <= 0 || source.PixelHeight <= 0) return null;
            // The limit is the target size in points converted to inches (/72), at 300 dpi, with
            // 1.5 times headroom; e.g. a 144 pt target allows 900 px.
            double maxW = targetWidthPt / 72.0 * 300.0 * 1.5;
            double maxH = targetHeightPt / 72.0 * 300.0 * 1.5;
            // Returning null means the caller keeps the source: for a missing or empty source, one
            // already within the limits, non-positive targets, or a failure.
            if (source.PixelWidth <= maxW && source.PixelHeight <= maxH) return null;
            // The smaller ratio keeps the aspect ratio and fits both limits: a 3000×2000 source
            // with limits 900×600 gives 0.3, so 900×600.
            double ratio = System.Math.Min(maxW / source.PixelWidth, maxH / source.PixelHeight);
            if (ratio <= 0 || ratio >= 1) return null;
            int w = System.Math.Max(1, (int)System.Math.Round(source.PixelWidth * ratio));
            int h = System.Math.Max(1, (int)System.Math.Round(source.PixelHeight * ratio));
            // Scaling works by rendering an Image element through a ScaleTransform, and Invalidate
            // makes the rendered pixels available.
            var srcImage = new System.Windows.Controls.Image { Source = source };
            var result = new WriteableBitmap(w, h);
            result.Render(srcImage, new ScaleTransform { ScaleX = ratio, ScaleY = ratio });
            result.Invalidate();
            return result;
        }
        catch (System.Exception ex)
        {
            ClientLog.Error("Pdf.DownsampleForExport", "导出图片降采样失败，使用原图", ex);
            return null;
        }
    }

    private static Stream DownsampleStorageStream(Stream source, double targetWidthPt, double targetHeightPt, bool isjpg)
    {
        try
        {
            // A null or non-seekable stream is returned unread, since it couldn't be rewound after
            // decoding.
            if (source == null || !source.CanSeek) return source;
            // The position is saved because decoding reads the stream, and it's restored when no
            // downsampling happens so the caller reads the image from the start.
            long pos = source.Position;
            var bmp = new BitmapImage();
            bmp.SetSource(source);
            var downsampled = DownsampleForExport(bmp, targetWidthPt, targetHeightPt);
            if (downsampled == null)
            {
                source.Position = pos;
                return source;
            }
            // A downsampled result is re-encoded into a new stream, JPEG or PNG by isjpg, which
            // the caller owns and must dispose.
            return isjpg ? LoadUtils.ConvertToJPGStream1(downsampled) : downsampled.WritePNGMemoryStreamOnly();
        }
        catch (System.Exception ex)
        {
            ClientLog.Error("Pdf.DownsampleStorageStream", "存储图片降采样失败，使用原图", ex);
            // On failure the source is rewound to 0 rather than the saved position and returned,
            // so the caller still loads the full image.
            try { if (source != null && source.CanSeek) source.Position = 0; } catch { }
            return source;
        }
    }

    /// <summary>
    /// 绘制图片
    /// </summary>
    private void DrawImage(PdfDocument document, XGraphics gfx, double pageWidth, double pageHeight, double canvasleft, double canvastop,
                           WriteableBitmap image, double opacity, bool isjpg, ContainerBase cb)
    {
        XImage ximage = null;
        // Star containers get ColorChange applied to the bitmap, and PNG encoding is forced.
        if (cb.IsStar)
        {
            //isjpg为true 会使透明部分变为黑色
            image = image.ColorChange();
            isjpg = false;
        }

        // Downsample the WriteableBitmap when its pixel dimensions vastly exceed the target draw size.
        var downsampled = DownsampleForExport(image, pageWidth, pageHeight);
        if (downsampled != null)
        {
            image = downsampled;
        }

        if (isjpg)
        {
            var stream = LoadUtils.ConvertToJPGStream1(image);
            ximage = XImage.FromStream(stream);
        }
        else
        {
            ximage = XImage.FromStream(LoadUtils.GetBase64Image(image, false, false));
        }

        double iw = ximage.PixelWidth, ih = ximage.PixelHeight;
        // When the encoded pixel size matches the target size after truncating both to integers,
        // the image is drawn straight onto the page at opacity 1. Otherwise it goes through a form
        // of its pixel size that is stretched onto the target rect with the given opacity.
        if ((int)iw == (int)(pageWidth) && (int)pageHeight == (int)ih)
        {
            gfx.DrawImage(ximage, new XRect(canvasleft, canvastop, pageWidth, pageHeight), 1);
        }
        else
        {
            // 先绘制图片到图模版里面，在绘制到画布上
            var xform = new XForm(document, iw, ih);
            var g = XGraphics.FromForm(xform);
            g.IntersectClip(new XRect(0, 0, iw, ih));
            g.DrawImage(ximage, new XRect(0, 0, iw, ih), 1);
            g.Dispose();

            gfx.DrawImage(xform, new XRect(canvasleft, canvastop, pageWidth, pageHeight), opacity);
        }
        // Release decompressed bitmap memory.
        if (ximage != null)
        {
            ximage.Dispose();
            ximage = null;
        }
    }



    private void DrawImage(PdfDocument document,XGraphics gfx, double pageWidth, double pageHeight, double canvasleft, double canvastop,
                            ImageBrushValue imgbrush, double opacity, ContainerBase cb)
    {
        XImage ximage = null;
        try
        {
            // For a star mask with an in-memory image, use that image directly.
            if (cb.IsStar
                && imgbrush.ImageFrom.Image != null
                && imgbrush.ImageFrom.Image.PixelWidth != 0)
            {
                // The in-memory image is used directly when it already is a WriteableBitmap,
                // otherwise a new WriteableBitmap is built from it, so ColorChange and
                // downsampling can work on it.
                var memBmp = imgbrush.ImageFrom.Image as System.Windows.Media.Imaging.WriteableBitmap
                             ?? new System.Windows.Media.Imaging.WriteableBitmap(imgbrush.ImageFrom.Image);
                memBmp = memBmp.ColorChange();
                var memDown = DownsampleForExport(memBmp, pageWidth, pageHeight);
                if (memDown != null) memBmp = memDown;
                ximage = XImage.FromStream(LoadUtils.GetBase64Image(memBmp, false, false));
            }

            // Without a star image, sources are tried in order: the in-memory image when the URL
            // is "unfound", an embedded resource mapped from the URL, then the image stored under
            // ImageFrom.ID.
            if (ximage == null)
            {
                if (imgbrush.ImageBrushUrl == "unfound")
                {
                    if (imgbrush.ImageFrom != null && imgbrush.ImageFrom.Image != null && imgbrush.ImageFrom.Image.PixelWidth != 0)
                    {
                        var bitmap = imgbrush.ImageFrom.Image;
                        ximage = XImage.FromStream(LoadUtils.GetBase64Image(bitmap, true, false));
                    }
                }
                else if (embeddedImageMap.TryGetValue(imgbrush.ImageBrushUrl, out var resourcePath))
                {
                    var uri = new System.Uri(resourcePath, System.UriKind.Relative);
                    var info = Application.GetResourceStream(uri);
                    ximage = XImage.FromStream(info.Stream);
                }
                else
                {
                    using (var storageStream = LoadUtils.GetImageByteFromStorage(imgbrush.ImageFrom.ID))
                    {
                        // Downsample large storage images before handing to PDF.
                        var stream = DownsampleStorageStream(storageStream, pageWidth, pageHeight, imgbrush.ImageBrushUrl.EndsWith("jpg"));
                        ximage = XImage.FromStream(stream);
                        // A downsampled stream is a new one and is disposed here, while the using
                        // block disposes the storage stream itself.
                        if (!ReferenceEquals(stream, storageStream)) stream.Dispose();
                    }
                }
            }
        }
        catch (System.Exception)
        {
            // Any failure above falls back to the in-memory image, with JPEG chosen by the URL and
            // the star flag passed through.
            if (ximage == null && imgbrush.ImageFrom != null && imgbrush.ImageFrom.Image != null
               && imgbrush.ImageFrom.Image.PixelWidth != 0)
            {
                var bitmap = imgbrush.ImageFrom.Image;
                ximage = XImage.FromStream(LoadUtils.GetBase64Image(bitmap, imgbrush.ImageBrushUrl.EndsWith("jpg"), cb.IsStar));
            }
        }
        if (ximage == null)
        {
            // With no image at all, the "unfound" placeholder covers the box. The larger ratio
            // fills it, the result is centred and the clip crops the overflow: a 200×100 box and a
            // 100×100 image give scale 2, a 200×200 image at offsetY -50, cutting 50 at top and
            // bottom.
            var img = MoldViewModel.GetImage("unfound", true);
            ximage = XImage.FromStream(LoadUtils.GetBase64Image(img.Image, true, false));
            var fillScale = System.Math.Max(pageWidth / (double)ximage.PixelWidth, pageHeight / (double)ximage.PixelHeight);
            var fitWidth = ximage.PixelWidth * fillScale;
            var fitHeight = ximage.PixelHeight * fillScale;
            var offsetX = (pageWidth - fitWidth) / 2.0;
            var offsetY = (pageHeight - fitHeight) / 2.0;
            var xform = new XForm(document, pageWidth, pageHeight);
            var g = XGraphics.FromForm(xform);
            g.IntersectClip(new XRect(0, 0, pageWidth, pageHeight));
            g.DrawImage(ximage, new XRect(offsetX, offsetY, fitWidth, fitHeight), 1);
            g.Dispose(); g = null;
            gfx.DrawImage(xform, new XRect(canvasleft, canvastop, pageWidth, pageHeight), opacity);
            xform = null;
        }
        else
        {
            // The brush offsets are negated, so the image is shifted left and up by TranX and
            // TranY inside the brush area.
            var tranX = -imgbrush.TranX;
            var tranY = -imgbrush.TranY;

            double w = imgbrush.Width, h = imgbrush.Height;
            double iw = ximage.PixelWidth, ih = ximage.PixelHeight;
            double pw = pageWidth, ph = pageHeight;
            bool drawn = false;
            // Direct drawing needs both negated offsets below 1 and the brush size within one of
            // the image's pixel size in each direction after truncation; e.g. brush width 100.6
            // and image width 101 pass because 100 + 1 == 101.
            if (tranX < 1 && tranY < 1)
            {
                if ((int)w == (int)(iw) || ((int)w == (int)iw + 1) || ((int)w + 1 == (int)iw))
                {
                    if ((int)h == (int)(ih) || ((int)h + 1 == (int)ih) || ((int)h == (int)ih + 1))
                    {
                        gfx.DrawImage(ximage, new XRect(canvasleft, canvastop, pw, ph), opacity);
                        drawn = true;
                    }
                }
            }

            // Otherwise a form the size of the brush clips the image, drawn at full pixel size at
            // the negated offset, and the form is stretched onto the target rect. With brush
            // 100×80, image 300×200 and TranX 50, the image starts at x = -50, so columns 50 to
            // 150 fill the form.
            if (!drawn)
            {
                // 先绘制图片到图模版里面，在绘制到画布上
                var xform = new XForm(document, w, h);
                var g = XGraphics.FromForm(xform);
                g.IntersectClip(new XRect(0, 0, w, h));
                g.DrawImage(ximage, new XRect(tranX, tranY, iw, ih), 1);
                g.Dispose();
                g = null;

                gfx.DrawImage(xform, new XRect(canvasleft, canvastop, pageWidth, pageHeight), opacity);
                xform = null;
            }
        }

        // Release PdfSharp's decompressed image buffers.
        if (ximage != null)
        {
            ximage.Dispose();
            ximage = null;
        }
    }
}

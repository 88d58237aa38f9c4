/*
 * Renders one layer onto a PdfSharp page. Blurred layers that show effects, and layers whose
 * IsFormatFirst() is true, are rasterised through DrawLayerToImage and the method returns early.
 * Every other layer takes the vector path: rotation and skew about its centre, opacity, then
 * shadow and outer glow drawn as blurred bitmaps, flip, corner-radius clipping, background,
 * content chosen by exact runtime type, and finally endpage. Tables, folders and paper containers
 * call DrawContainer again for their cells or children; folders and papers draw their children
 * into an XForm that is stretched over the layer's rectangle. Text layers have Path and
 * OutLinePath cleared afterwards, and wrapped text is restored from TextO.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using ValriLia.Controls;

using System.Windows.Resources;
using ImageTools.Controls;
using ImageTools;
using ImageTools.IO.Gif;
using ImageTools.IO.Bmp;
using FirstLook.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client;
using ValriLia.Web;
using LoginInterFace;
using ZXing.Common;
using ZXing;
using ImageTools.IO.Png;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Threading;
using PdfSharp.Drawing;
using System.Security.Cryptography;
using PdfSharp.Pdf;
using ValriLia.Web.Services;
using System.ServiceModel.Syndication;



namespace ValriLia
{
    public partial class MainPage
    {
    
     /// <summary>
     /// Draws cb into gfx. containers is the ItemsControl that hosts cb's visual; it is used to
     /// build the shadow and glow masks and to find the nested ItemsControl of folder and paper
     /// layers. p is the paper cb sits on. When isstringpath is true, text is drawn from its
     /// outline Path, and a grid or size-mark text whose Path is null aborts the export with an
     /// exception.
     /// </summary>
     private void DrawContainer(PdfDocument document, XGraphics gfx, ContainerBase cb, ItemsControl containers, Paper p, bool isstringpath)
        {
            // By C# precedence this reads (ShowBlured && IsShowEffects()) || IsFormatFirst(). A
            // blurred layer with effects switched off still takes the vector path below, while
            // IsFormatFirst alone is enough to rasterise.
            if (cb.ShowBlured && cb.IsShowEffects() || cb.IsFormatFirst()) //模糊优先处理 
            {
                // The state saved here lets the finally block undo SetOpacity even when
                // DrawLayerToImage throws.
                XGraphicsState state1 = gfx.Save();
                try
                {
                    if (cb.Opacity < 1)//透明度
                        gfx.SetOpacity(cb.Opacity);

                    //转换图层范围
                    Rect rect = cb.getRect();
                    // The rectangle's origin is truncated to whole units and its size grows by 4
                    // in each dimension. For example, (10.7, 20.3, 100×50) becomes (10, 20,
                    // 104×54).
                    int x = (int)rect.X;
                    int y = (int)rect.Y;
                    rect = new Rect(x, y, rect.Width + 4, rect.Height + 4);

                    Size size = new Size(rect.Width, rect.Height);
                    // The bitmap grows by the blur radius on every side. A radius of 5 adds 10 to
                    // both width and height.
                    if (cb.showBlured)
                    {
                        size.Width += cb.BlurData.Radius * 2;
                        size.Height += cb.BlurData.Radius * 2;
                    }

                    // The layer is moved temporarily so that CanvasLeft/CanvasTop hold the negated
                    // rectangle origin, and the draw origin is zeroed. The original position kept
                    // in save is used both for the offset and to move the layer back.
                    Point point = new Point() { X = -rect.X, Y = -rect.Y };

                    Point save = new Point(cb.CanvasLeft, cb.CanvasTop);

                    cb.CanvasLeft = point.X;
                    point.X = 0;
                    cb.CanvasTop = point.Y;
                    point.Y = 0;

                    if (!rect.IsEmpty)
                    {

                        // The last argument is the original position minus the temporary one. With
                        // save.X = 50 and rect.X = 10, CanvasLeft becomes -10 and the X offset
                        // passed is 60.
                        DrawLayerToImage(document, gfx, cb, size, point, containers, false, new Point(save.X - cb.CanvasLeft, save.Y - cb.CanvasTop));

                        cb.CanvasLeft = save.X;
                        cb.CanvasTop = save.Y;


                        // Same text reset as at the end of the vector path, so rasterised text
                        // layers also leave with empty Path/OutLinePath and with their unwrapped
                        // text restored.
                        if (cb is TextContainer)
                        {
                            //恢复文字转曲
                            TextContainer container = cb as TextContainer;
                            if (container.AutoWrap || container is GridTextContainer)//自动拆文本处理
                            {
                                if (!string.IsNullOrWhiteSpace(container.TextO))
                                {
                                    container.Text = container.TextO;
                                    container.TextO = "";
                                }
                            }
                            container.OutLinePath = "";
                            container.Path = "";
                        }
                    }


                }
                finally
                {
                    gfx.Restore(state1);
                }
                // Rasterised layers skip all of the vector drawing below, including endpage.
                return;
            }

            // XUnit converts implicitly to a double in points. A width of 300 at a DPI of 300 is 1
            // inch, which gives w = 72.
            Double w = new XUnit(cb.Width / GlobalConfig.DPI, XGraphicsUnit.Inch);
            Double h = new XUnit(cb.Height / GlobalConfig.DPI, XGraphicsUnit.Inch);
            // The position is scaled by fix, while the size is converted through the DPI.
            Double x1 = cb.CanvasLeft / fix;
            Double y1 = cb.CanvasTop / fix;
            // The transform is built about the layer's centre: move the centre to the origin,
            // rotate and shear, then move it back. It is applied before the Save below, so
            // Restore(state) does not undo it. The recursive calls in this method are wrapped in
            // Save/Restore for that reason.
            if (cb.RotateAngle != 0 || cb.SkewX != 0 || cb.SkewY != 0)
            {
                gfx.TranslateTransform(x1 + w / 2, y1 + h / 2);
                if (cb.RotateAngle != 0)
                    gfx.RotateTransform(cb.RotateAngle + 720);

                if (cb.SkewX != 0 || cb.SkewY != 0)
                {
                    // Skew angles become shear factors through their tangent. A skew of 45 degrees
                    // gives a shear of 1, and 0 gives 0.
                    Double shearX = Math.Tan(cb.SkewX * Math.PI / 180.0);
                    Double shearY = Math.Tan(cb.SkewY * Math.PI / 180.0);
                    gfx.ShearTransform(shearX, shearY);
                }
                gfx.TranslateTransform(-x1 - w / 2, -y1 - h / 2);
            }

            XGraphicsState state = gfx.Save();
            if (cb.Opacity < 1)//透明度
                gfx.SetOpacity(cb.Opacity);

            //***********************绘制容器的边框阴影*************************************
            if (cb.ShowShadowed && cb.ShadowEffectData.Opacity != 0)
            {
                // The shadow is drawn only when its colour is not fully transparent and the
                // layer's effects are enabled.
                if (cb.ShadowEffectData.Color.A != 0 && cb.IsShowEffects())
                {
                    // The exact type must be TextContainer, so subclasses fall to the bitmap
                    // branch. Large stroked text gets its shadow from DrawStringPathShader instead
                    // of a blurred mask.
                    if (cb.GetType() == typeof(TextContainer) && (cb as TextContainer).FontSize >= 600 && (cb as TextContainer).ShowTextStroke)//600号字及以上，同时描边打开
                    {
                        TextContainer container = (TextContainer)cb;
                        DrawStringPathShader(container, gfx, document);
                    }
                    else
                    {
                        double samples = 1;
                        // Shadow offsets come from depth and direction in degrees. Depth 10 at
                        // direction 0 gives dx = 10, dy = 0. At direction 90 it gives dx ≈ 0, dy =
                        // -10.
                        double dx = cb.ShadowEffectData.ShadowDepth * Math.Cos(cb.ShadowEffectData.Direction * Math.PI / 180);
                        double dy = -cb.ShadowEffectData.ShadowDepth * Math.Sin(cb.ShadowEffectData.Direction * Math.PI / 180);

                        Point point;
                        double zoom = 1;
                        // Shadows with opacity at or below 0.9 are drawn a little fainter. For
                        // example, 0.8 becomes 0.8 × 0.85 = 0.68.
                        if (cb.ShadowEffectData.Opacity <= 0.9)
                            zoom = 0.85;
                        // The mask bitmap comes back together with its origin in point and its
                        // resolution factor in samples. The true flag is used for the shadow and
                        // false for the outer glow.
                        WriteableBitmap back = GetItemImageForMask(cb, containers, p, true, out point, out samples);//需要返回样本点数
                        if (back != null)
                        {
                            Grid g1 = new Grid();
                            // The blur radius is scaled to the mask's resolution. A blur of 5 at
                            // samples 2 becomes 10 pixels.
                            g1.Effect = new BlurEffect()
                            {
                                Radius = cb.ShadowEffectData.BlurRadius * samples
                            };
                            // A rectangle of the mask's pixel size, filled with the shadow colour
                            // and masked by the layer bitmap, produces a coloured silhouette of
                            // the layer.
                            System.Windows.Shapes.Rectangle mRectangle = new System.Windows.Shapes.Rectangle();
                            mRectangle.Width = back.PixelWidth;
                            mRectangle.Height = back.PixelHeight;
                            mRectangle.Fill = new SolidColorBrush(cb.ShadowEffectData.Color);
                            mRectangle.Opacity = cb.ShadowEffectData.Opacity * zoom;
                            mRectangle.OpacityMask = new ImageBrush() { ImageSource = back };
                            // The 100-pixel margin leaves an empty border around the silhouette
                            // inside g1, which the blur can spread into.
                            mRectangle.Margin = new Thickness(100);
                            g1.Children.Add(mRectangle);

                            // Rendering g1 into a bitmap applies its BlurEffect.
                            WriteableBitmap dirst = new WriteableBitmap(g1, null);
                            // The origin is moved by the margin in page units, minus the shadow
                            // offset. With point (20, 30), samples 2, dx 10 and dy 0, the result
                            // is (60, 80).
                            point = new Point() { X = point.X + 100 / samples - dx, Y = point.Y + 100 / samples - dy };
                            // A scale of 1/samples brings the high-resolution bitmap back to page
                            // size.
                            DrawWriteableBitmap(document, gfx, dirst, point, false, 1 / samples);
                            dirst = null;
                            g1 = null;
                        }
                        back = null;
                    }
                }
            }
            //-----------------------------------------------------------------------

            //******************外发光**********************************************
            if (cb.ShowOutLighter)
            {
                // Outer glow follows the shadow recipe but has no direction offset and no opacity
                // reduction.
                if (cb.OutLighterEffectData.Color.A != 0 && cb.IsShowEffects())
                {
                    double samples = 1;
                    Point point;
                    WriteableBitmap back = GetItemImageForMask(cb, containers, p, false, out point, out samples);//需要返回样本点数
                    if (back != null)
                    {
                        Grid g1 = new Grid();
                        g1.Effect = new BlurEffect()
                        {
                            Radius = cb.OutLighterEffectData.BlurRadius * samples
                        };

                        System.Windows.Shapes.Rectangle mRectangle = new System.Windows.Shapes.Rectangle();
                        mRectangle.Width = back.PixelWidth;
                        mRectangle.Height = back.PixelHeight;
                        mRectangle.Fill = new SolidColorBrush(cb.OutLighterEffectData.Color);
                        mRectangle.OpacityMask = new ImageBrush() { ImageSource = back };
                        mRectangle.Margin = new Thickness(100);
                        g1.Children.Add(mRectangle);

                        WriteableBitmap dirst = new WriteableBitmap(g1, null);
                        // Only the 100-pixel margin, converted to page units, is added. With
                        // samples 2 that is 50.
                        point = new Point() { X = point.X + 100 / samples, Y = point.Y + 100 / samples };
                        DrawWriteableBitmap(document, gfx, dirst, point, false, 1 / samples);
                        dirst = null;
                        g1 = null;
                    }
                    back = null;
                }
            }
            //------------------------------------------------

            //************************翻转*****************************
            if (cb.showYFlip || cb.showXFlip)
            {
                // Flipping mirrors the layer about its centre: a scale of -1 on a flipped axis
                // between two translations. It sits inside the saved state, so Restore(state)
                // undoes it.
                gfx.TranslateTransform(x1 + w / 2, y1 + h / 2);
                gfx.ScaleTransform(cb.showXFlip ? -1 : 1, cb.showYFlip ? -1 : 1);
                gfx.TranslateTransform(-x1 - w / 2, -y1 - h / 2);
            }
            //-------------------------------------------

            //*********************裁剪*************************
            if (cb.CornerRadius != 0)
            {
                // PdfSharp's rounded rectangle takes corner ellipse sizes, which is why the radius
                // is doubled. The ellipse size is then reduced by the border thickness and clamped
                // between 1 and the layer size.
                Double brushThickness = cb.BorderThickness;
                Double cornerRadius = cb.CornerRadius * 2 / fix;
                Double cornerOffset = -brushThickness / fix;
                Double dw = Math.Min(Math.Max(cornerRadius + cornerOffset, 1), w);
                Double dh = Math.Min(Math.Max(cornerRadius + cornerOffset, 1), h);
                XGraphicsPath clippath = new XGraphicsPath();
                // When both clamps reach the full size, the shape becomes an ellipse. For example,
                // w = h = 50 with a doubled radius of 60 and an offset of -2 gives 58, clamped to
                // 50.
                if (dw == w && dh == h)
                    clippath.AddEllipse(x1, y1, w, h);
                else
                    clippath.AddRoundedRectangle(x1, y1, w, h, dw, dh);
                // The clip belongs to the state saved at the top of the vector path, so
                // Restore(state) removes it.
                gfx.IntersectClip(clippath);

                XGraphicsState bgstate = gfx.Save();
                    drowContainerBackground(document, cb, gfx, containers);
                gfx.Restore(bgstate);

                // Layers whose exact type is TextContainer are not clipped a second time by their
                // padding.
                if (cb.Padding != new Thickness() && cb.CornerRadius != 0 && cb.GetType() != typeof(TextContainer))
                {
                    // The inner clip shrinks by the padding on each side. With w = 100 and left
                    // and right padding of 10 (after dividing by fix), paddingw = 80, and the
                    // corner size shrinks by the same 20.
                    Double paddingw = w - cb.PaddingLeft / fix - cb.PaddingRight / fix;
                    Double paddingh = h - cb.PaddingTop / fix - cb.PaddingBottom / fix;
                    Double dpw = cornerOffset - cb.PaddingLeft / fix - cb.PaddingRight / fix;
                    Double dph = cornerOffset - cb.PaddingTop / fix - cb.PaddingBottom / fix;

                    Double ddw = Math.Min(Math.Max(cornerRadius + dpw, 1), paddingw);
                    Double ddh = Math.Min(Math.Max(cornerRadius + dph, 1), paddingh);
                    XGraphicsPath clippath1 = new XGraphicsPath();
                    if (ddw == paddingw && ddh == paddingh)
                        clippath1.AddEllipse(x1 + cb.PaddingLeft / fix, y1 + cb.PaddingTop / fix, paddingw, paddingh);
                    else
                        clippath1.AddRoundedRectangle(x1 + cb.PaddingLeft / fix, y1 + cb.PaddingTop / fix, paddingw, paddingh, ddw, ddh);
                    gfx.IntersectClip(clippath1);
                }
            }
            else
                drowContainerBackground(document, cb, gfx, containers);//绘制容器背景
            //***************************************************

            //根据类型，绘制不同的内容
            if (cb.GetType() == typeof(PathTextContainer))
            {
                DrawPathString(cb as PathTextContainer, gfx, document);
            }
            else if (cb.GetType() == typeof(TextContainer) || cb.GetType() == typeof(SpecialCharContainer))
            {
                // Whitespace-only text is skipped. For example, " \t\r\n" reduces to "" and
                // nothing is drawn.
                string checkstr = (cb as TextContainer).Text.Trim();
                checkstr = checkstr.Replace("\n", "").Replace("\r", "").Replace("\t", "");
                if (checkstr != "")
                {
                    gfx.Save();
                    TextContainer container = cb as TextContainer;

                    // An existing outline Path is always preferred. With isstringpath set but an
                    // empty Path, the text falls back to fill-based drawing.
                    if (isstringpath || !string.IsNullOrEmpty(container.Path))
                    {
                        if (container.Path != "")
                        {
                            DrawStringPath(container, gfx, document, SavePathMode.All);
                        }
                        else
                        {
                            // Image and radial-gradient fills use DrawStringClipFill. Every other
                            // brush type goes through DrawString.
                            if (container.ForeFill.TypeBrush == TypeBrush.ImageBrush || container.ForeFill.TypeBrush == TypeBrush.RadialGradientBrush)
                            {
                                DrawStringClipFill(container, gfx, document);
                            }
                            else
                            {
                                DrawString(container, gfx, document);
                            }
                        }
                    }
                    else
                    {
                        // Fonts from GlobalConfig.systemFonts with a solid brush are drawn
                        // directly. Other fonts use the same brush-based choice as above.
                        if (GlobalConfig.systemFonts.Contains(container.FontFamily) && container.ForeFill.TypeBrush == TypeBrush.SolidBrush)//如果是系统字库，直接下矢量字
                        {
                            DrawString(container, gfx, document);
                        }
                        else
                        {
                            if (container.ForeFill.TypeBrush == TypeBrush.ImageBrush || container.ForeFill.TypeBrush == TypeBrush.RadialGradientBrush)
                            {
                                DrawStringClipFill(container, gfx, document);
                            }
                            else
                            {
                                DrawString(container, gfx, document);
                            }
                        }
                    }
                }
            }
            else if (cb.GetType() == typeof(GridTextContainer))
            {
                string checkstr = (cb as TextContainer).Text.Trim();
                checkstr = checkstr.Replace("\n", "").Replace("\r", "").Replace("\t", "");
                if (checkstr != "")
                {
                    XGraphicsState state1 = gfx.Save();
                    {
                        //控制文字矢量字是否转路径  
                        if (isstringpath)
                        {
                            // Under isstringpath, a null outline on non-empty text selects that
                            // layer in viewModel and throws, which ends the export. The message
                            // includes the text.
                            if ((cb as TextContainer).Path == null && (cb as TextContainer).Text != "")
                            {
                                viewModel.SelectedContainer = cb;//这里可以直接选中含有空路径文字内容所在的容器
                                throw new Exception((cb as TextContainer).Text + "为空!导出pdf失败！客服qq：12345678");
                            }

                            // An empty Path draws nothing for this cell under isstringpath.
                            if ((cb as TextContainer).Path != "")
                            {

                                GridTextContainer cgp = cb as GridTextContainer;
                                CustomerBrush brush = cgp.ForeFill;
                                String strpath = cgp.Path;
                                DrawCellStringPath(cgp, gfx, document, strpath, brush, 1);

                            }
                        }
                        else
                        {
                            //部分字体需要转曲处理；win8/win8.1 解决矢量稿字距的问题
                            if ((cb as TextContainer).ForeFill.TypeBrush == TypeBrush.ImageBrush || (cb as TextContainer).ForeFill.TypeBrush == TypeBrush.RadialGradientBrush
                                || hk.Contains(((cb as TextContainer)).FontFamily)
                                || ((MoldViewModel.OSVersion1 > 6.1 || MoldViewModel.OSVersion1 == 1 || MoldViewModel.OSVersion1 == 4) && (((cb as TextContainer).CharacterSpacing != 0) && Helps.IsStringContainASC256((cb as TextContainer).Text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ")))))
                            {
                                GridTextContainer cgp = cb as GridTextContainer;
                                CustomerBrush brush = cgp.ForeFill;
                                String strpath = cgp.Path;
                                DrawCellStringPath(cgp, gfx, document, strpath, brush, 1);
                            }
                            else
                            {
                                // In every other case the cell is drawn as ordinary vector text.
                                DrawCellString(cb as GridTextContainer, gfx, document);
                            }
                        }
                    }
                    gfx.Restore(state1);
                }
            }
            else if (cb.GetType() == typeof(ImageContainer))
            {
                DrawImage(document, gfx, cb as ImageContainer);
            }
            else if (cb.GetType() == typeof(SizeMarkContainer))
            {
                SizeMarkContainer cgp = cb as SizeMarkContainer;
                // Line breaks are normalised to "\n" and tabs become two spaces before measuring.
                String txt = cgp.Text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
                Int32 counta = Helps.Count(txt.Split(new char[] { '\n' }));
                //左侧竖隔线
                LineContainer left = new LineContainer()
                {
                    CanvasLeft = cgp.CanvasLeft,
                    CanvasTop = cgp.CanvasTop,
                    Width = cgp.StrokeThickness,
                    Height = cgp.Height,
                    Stroke = cgp.Stroke
                };
                //右侧竖隔线
                LineContainer right = new LineContainer()
                {
                    CanvasLeft = cgp.CanvasLeft + cgp.Width - cgp.StrokeThickness,
                    CanvasTop = cgp.CanvasTop,
                    Width = cgp.StrokeThickness,
                    Height = cgp.Height,
                    Stroke = cgp.Stroke
                };
                //计算文本实际长度
                Size size = MeasureString(txt, cgp.FontClass, cgp.IsBold, cgp.IsItalic, cgp.CharacterSpacing, cgp.LineHeight);
                // The measured width is scaled to the font height. A 200×50 measurement at
                // FontSize 20 gives textwidth 80. With Width 200 and StrokeThickness 2, lrwdith =
                // (200 − 4 − 80) / 2 = 58.
                double textwidth = (size.Width * cgp.FontSize / size.Height);
                double lrwdith = (cgp.Width - cgp.StrokeThickness * 2 - textwidth) / 2;

                //左侧横隔线
                LineContainer left1 = new LineContainer()
                {
                    CanvasLeft = cgp.CanvasLeft + cgp.StrokeThickness,
                    CanvasTop = cgp.CanvasTop + cgp.Height / 2 - cgp.StrokeThickness / 2,
                    Width = lrwdith,
                    Height = cgp.StrokeThickness,
                    Stroke = cgp.Stroke
                };
                //右侧横隔线
                LineContainer right1 = new LineContainer()
                {
                    CanvasLeft = cgp.CanvasLeft + lrwdith + textwidth + cgp.StrokeThickness,
                    CanvasTop = cgp.CanvasTop + cgp.Height / 2 - cgp.StrokeThickness / 2,
                    Width = lrwdith,
                    Height = cgp.StrokeThickness,
                    Stroke = cgp.Stroke
                };

                //中间文本
                TextContainer t = new TextContainer();
                // A temporary TextContainer takes the mark's style and outline so that the shared
                // text drawers can render the centred label. Its FontSize scales FONT_BASE_SIZE by
                // the ratio of the target height to the measured height.
                t.Text = txt;
                t.Width = textwidth;
                t.SetStyle(cgp, false, false);
                t.CanvasLeft = cgp.CanvasLeft + lrwdith + cgp.StrokeThickness;
                t.CanvasTop = cgp.CanvasTop + (cgp.Height - cgp.FontSize) / 2;
                t.Height = cgp.FontSize;
                t.FontSize = FONT_BASE_SIZE * cgp.FontSize  / size.Height;

                t.baseHeight = size.Height;
                t.baseWidth = size.Width;
                t.FontFamily = cgp.FontFamily;
                t.CharacterSpacing = cgp.CharacterSpacing;
                t.LineHeight = cgp.LineHeight;
                t.TextAlign = cgp.TextAlign;
                t.Path = cgp.Path;
                t.OutLinePath = cgp.OutLinePath;
                // The four lines are drawn before the label: two vertical edges and two horizontal
                // lines at mid-height that stop lrwdith from each edge.
                DrawLine(document, gfx, left);
                DrawLine(document, gfx, right);
                DrawLine(document, gfx, left1);
                DrawLine(document, gfx, right1);
                if (isstringpath)
                {
                    // This follows the same null-outline rule as grid text.
                    if (cgp.Path == null)
                    {
                        viewModel.SelectedContainer = cb;//这里可以直接选中含有空路径文字内容所在的容器
                        throw new Exception(cgp.Text + "为空!导出pdf失败！客服qq：12345678");
                    }

                    if (cgp.Path != "")
                    {
                        DrawStringPath(t, gfx, document, SavePathMode.All);
                    }
                }
                else
                {
                    // This uses the same three-way choice as grid text, applied to the temporary
                    // label.
                    if (cgp.ForeFill.TypeBrush == TypeBrush.ImageBrush || cgp.ForeFill.TypeBrush == TypeBrush.RadialGradientBrush)
                    {
                        DrawStringClipFill(t, gfx, document);
                    }
                    else if (hk.Contains(((cb as TextContainer)).FontFamily) || ((MoldViewModel.OSVersion1 > 6.1 || MoldViewModel.OSVersion1 == 1 || MoldViewModel.OSVersion1 == 4) && (((cb as TextContainer).CharacterSpacing != 0) && Helps.IsStringContainASC256(txt))))     //部分字体需要转曲处理//win8/win8.1 解决矢量稿字距的问题
                    {
                        DrawStringPath(t, gfx, document, SavePathMode.All);
                    }
                    else
                    {
                        DrawString(t, gfx, document);
                    }
                }
            }
            else if (cb.GetType() == typeof(LineContainer))
            {
                DrawLine(document, gfx, cb as LineContainer);
            }
            else if (cb.GetType() == typeof(TableContainer) || cb.GetType() == typeof(ImageTableContainer))
            {
                TableContainer table = cb as TableContainer;
                // ResetTable runs before layout because the loops rely on Rows, Columns and
                // Containers.
                table.ResetTable();
                // Offsets accumulate the lengths of the previous rows and columns. With row
                // lengths 30 and 40, row 2 starts at CanvasTop + 70.
                Double OffsetY = cb.CanvasTop;
                for (int i = 0; i < Helps.Count(table.Rows); i++)
                {
                    if (i != 0)
                        OffsetY += table.Rows[i - 1].Length;
                    Double OffsetX = cb.CanvasLeft;
                    for (int j = 0; j < Helps.Count(table.Columns); j++)
                    {

                        if (j != 0)
                            OffsetX += table.Columns[j - 1].Length;

                        ObservableCollection<GridTextContainer> containersall = table.Containers;
                        // First() throws if no cell has this row and column, so every grid
                        // position must have a container.
                        GridTextContainer cell = containersall.Where(k => k.Column == j && k.Row == i).First();
                        // Cells with a zero span or zero opacity are skipped.
                        if (!(cell.ColumnSpan == 0 || cell.RowSpan == 0 || cell.CellOpacity == 0))
                        {
                            // Cells are placed at absolute positions only while they are drawn,
                            // then reset to 0. Between exports they are stored relative to the
                            // table.
                            cell.CanvasLeft = OffsetX;
                            cell.CanvasTop = OffsetY;
                            XGraphicsState state1 = gfx.Save();
                            if (cell.CellOpacity < 1)//透明度
                                gfx.SetOpacity(cell.CellOpacity);

                            DrawContainer(document, gfx, cell, containers, p, isstringpath);
                            gfx.Restore(state1);
                            cell.CanvasLeft = 0;
                            cell.CanvasTop = 0;
                        }
                    }
                }

            }
            else if (cb.GetType() == typeof(FolderContainer))
            {
                // Children of the folder's paper are drawn into an XForm the size of that paper,
                // and the form is then stretched over the layer's rectangle.
                FolderContainer ccb = cb as FolderContainer;
                Paper p1 = ccb.Child;
                if (Helps.Count(p1.Containers) != 0)
                {
                    Double pw1 = new XUnit(p1.Width / GlobalConfig.DPI, XGraphicsUnit.Inch);
                    Double ph1 = new XUnit(p1.Height / GlobalConfig.DPI, XGraphicsUnit.Inch);
                    try
                    {
                        using (XForm form = new XForm(document, pw1, ph1))
                        using (XGraphics innerGraphics = XGraphics.FromForm(form))
                        {
                            innerGraphics.IntersectClip(new XRect(0, 0, pw1, ph1));
                            // The nested ItemsControl is found by walking the visual tree: the
                            // ContainerItem for cb, then its first child, then that child's second
                            // child. VisualTreeHelper.GetChild throws if the template does not
                            // have these children.
                            DependencyObject parentthis = GetClickedItem(containers.ItemContainerGenerator.ContainerFromItem(cb), typeof(ContainerItem));
                            DependencyObject cell = VisualTreeHelper.GetChild(parentthis, 0);
                            DependencyObject airthmeticExpressionTextBox = VisualTreeHelper.GetChild(cell, 1);
                            var vv = GetClickedItem((DependencyObject)airthmeticExpressionTextBox, typeof(ItemsControl));
                            ItemsControl containers1 = vv as ItemsControl;

                            XGraphicsState state2 = innerGraphics.Save();
                            foreach (ContainerBase c in p1.Containers)
                            {
                                //创建模糊背景图像层

                                if (c.IsVisible == Visibility.Visible && c.Opacity > 0 && !c.IsEmpty() && Helps.IsCrossWithPaper(p1.Width, p1.Height, c))
                                {

                                    if (!c.IsFormatFirst() && c.IsShowEffects())//有效果就创建模糊背景图像
                                    {
                                        state2 = innerGraphics.Save();
                                        innerGraphics.Restore(state2);
                                    }

                                    state2 = innerGraphics.Save();
                                    DrawContainer(document, innerGraphics, c, containers1, p1, isstringpath);
                                    innerGraphics.Restore(state2);
                                }

                            }
                            // The whole form is scaled into (x1, y1, w, h), so a child paper
                            // larger than the layer shrinks to fit.
                            gfx.DrawImage(form, new XRect(x1, y1, w, h));
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any failure inside the folder is rethrown with a prefix and keeps the
                        // original exception as its inner exception.
                        throw new Exception("文件夹内图层导出失败: " + ex.Message, ex);
                    }
                }
            }
            else if (cb.GetType() == typeof(PaperContainer))
            {
                // Unlike a folder, a paper layer first draws its child paper's background and then
                // draws every child, with no visibility filter.
                PaperContainer ccb = cb as PaperContainer;
                Paper p1 = ccb.Child;
                if (Helps.Count(p1.Containers) != 0)
                {
                    Double pw1 = new XUnit(p1.Width / GlobalConfig.DPI, XGraphicsUnit.Inch);
                    Double ph1 = new XUnit(p1.Height / GlobalConfig.DPI, XGraphicsUnit.Inch);
                    using (XForm form = new XForm(document, pw1, ph1))
                    {
                        using (XGraphics innerGraphics = XGraphics.FromForm(form))
                        {
                            innerGraphics.IntersectClip(new XRect(0, 0, pw1, ph1));
                            drowContainerBackground(document, p1, innerGraphics, containers);
                            DependencyObject parentthis = GetClickedItem(containers.ItemContainerGenerator.ContainerFromItem(cb), typeof(ContainerItem));
                            DependencyObject cell = VisualTreeHelper.GetChild(parentthis, 0);
                            DependencyObject airthmeticExpressionTextBox = VisualTreeHelper.GetChild(cell, 1);
                            var vv = GetClickedItem((DependencyObject)airthmeticExpressionTextBox, typeof(ItemsControl));
                            ItemsControl containers1 = vv as ItemsControl;


                            foreach (ContainerBase c in p1.Containers)
                            {
                                XGraphicsState state2 = innerGraphics.Save();
                                DrawContainer(document, innerGraphics, c, containers1, p1, isstringpath);
                                innerGraphics.Restore(state2);
                            }
                            innerGraphics.Dispose();
                        }
                        gfx.DrawImage(form, new XRect(x1, y1, w, h));
                    }
                }
            }
            else if (cb.GetType() == typeof(PathContainer))
            {
                DrawPath(document, gfx, cb as PathContainer);
            }
            else if (cb.GetType() == typeof(RectangleContainer))
            {
                PathContainer contianer = new PathContainer(cb as RectangleContainer);
                DrawPath(document, gfx, contianer);
            }
            // endpage runs inside the saved state, so it still sees the flip, clip and opacity.
            endpage(document, cb, gfx, true);
            // This removes the opacity, flip and clips. The rotation and skew set before the Save
            // stay on gfx.
            gfx.Restore(state);

            //恢复文字转曲
            if (cb is TextContainer)
            {
                // Wrapped and grid text gets its unwrapped text back from TextO, and the outlines
                // are cleared, so a later export finds Path empty unless the outlines are
                // generated again.
                TextContainer container = cb as TextContainer;
                if (container.AutoWrap || container is GridTextContainer)//自动拆文本处理
                {
                    if (!string.IsNullOrWhiteSpace(container.TextO))
                    {
                        container.Text = container.TextO;
                        container.TextO = "";
                    }
                }
                container.OutLinePath = "";
                container.Path = "";
            }

        }
    }
}

/*
 * Turns the containers on a page into raster images for PDF and PSD export, and measures text and
 * transformed containers so they can be placed. The PDF helpers find a container's Canvas through
 * the items control's generated container, render it with a translate (and optional scale)
 * transform, then draw it with PdfSharp after converting pixels to inches via GlobalConfig.DPI.
 * GetItemImageForMask temporarily clears rotation, skew and some effects on the container, and
 * restores them in a finally block. PSD export runs SavePSD, then spd_Closed, then ExportPSD after
 * a 500 ms delay; it builds a flattened composite, renders the background and each visible
 * container into PSDLayer objects, and writes them once the user picks a file. measureStringCache
 * and fc.BaseLineOffset are shared state that the measuring methods fill lazily.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GeneralInterFace;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ValriLia.PSDImport.Core;

namespace ValriLia
{
    public partial class MainPage
    {





        /// <summary>
        /// Renders the Canvas that holds cb's visual into a bitmap, shifted by startpoint. With a
        /// scale, the ScaleTransform is applied first and the translation second, so the offset
        /// must be pre-scaled; startpoint (10,20) at scale 0.5 becomes a translation of (5,10).
        /// Returns null when rendering throws, so callers must check the result.
        /// </summary>
        WriteableBitmap GetItemImage(ContainerBase cb, Size size, System.Windows.Point startpoint, ItemsControl containers, Paper p, double scale = 1)
        {
            var itempresenter = containers.ItemContainerGenerator.ContainerFromItem(cb);
            var item = GetClickedItem(itempresenter, typeof(Canvas));

            Canvas cbb = item as Canvas;
            var o = cbb.Children.First();

            if (scale != 1)
            {
                TransformGroup tg = new TransformGroup();
                TranslateTransform tt = new TranslateTransform() { X = startpoint.X * scale, Y = startpoint.Y * scale };
                tg.Children.Add(new ScaleTransform() { ScaleX = scale, ScaleY = scale });
                tg.Children.Add(tt);
                double width = p.Width;
                double height = p.Height;
                try
                {
                    // The bitmap size is taken from the rendered element, so no paper clipping
                    // happens on the scaled path.
                    return new WriteableBitmap(cbb, tg);
                }
                catch (Exception e)
                {
                    ClientLog.Error("Pdf.DrawLayerToImage", "渲染图层位图失败", e);
                    return null;
                }
            }
            else
            {

                TranslateTransform tt = new TranslateTransform() { X = startpoint.X, Y = startpoint.Y };

                double papwidth = p.Width;

                double papheight = p.Height;

                // The unscaled output covers the paper plus the offset. A 800×600 paper with
                // startpoint (40,40) gives 840×640.
                double width = papwidth + tt.X;
                double height = papheight + tt.Y;
                try
                {
                    // The result is clipped to that paper-plus-offset area only when the requested
                    // size is larger in both dimensions. Otherwise the bitmap is sized from the
                    // element itself.
                    if (size.Width > width && size.Height > height)
                    {
                        WriteableBitmap bitmap = new WriteableBitmap((int)width, (int)height);
                        bitmap.Render(cbb, tt);
                        
                        return bitmap;
                    }
                    else
                    {
                        return new WriteableBitmap(cbb, tt);
                    }
                }
                catch
                {
                    // Failures on this path return null without logging, unlike the scaled path
                    // above.
                    return null;
                }
            }
        }

        /// <summary>
        /// Renders cb unrotated and unskewed, for use as a mask. It returns the offset and scale it
        /// used through the out parameters. isforshadow null leaves effects alone, true hides only
        /// the shadow, and false hides both the shadow and the outer glow. Every property changed
        /// here is put back in the finally block, whether rendering succeeds, fails or returns
        /// early.
        /// </summary>
        WriteableBitmap GetItemImageForMask(ContainerBase cb, ItemsControl containers, Paper p,bool? isforshadow, out Point startpoint, out double scale)
        {
            // Original effect and transform values, saved so the finally block can restore them.
            bool s = cb.ShowShadowed;
            bool oi = cb.ShowOutLighter;
            double originalRotateAngle = cb.RotateAngle;
            double originalSkewX = cb.SkewX;
            double originalSkewY = cb.SkewY;

            // These are cleared before measureobjectsize runs, because it reads RotateAngle and
            // the skews. The measured size is then the plain box plus border.
            cb.RotateAngle = 0;
            cb.SkewX = 0;
            cb.SkewY = 0;

            if (isforshadow != null)
            {
                if (isforshadow ?? false)
                {
                    cb.ShowShadowed = false;
                }
                else
                {
                    cb.ShowShadowed = false;
                    cb.ShowOutLighter = false;
                }
            }

            var size = measureobjectsize(cb);
            if (isforshadow != null)
            {
                // Shadow offset in pixels from depth and direction in degrees. Y is negated
                // because screen Y grows downward. Depth 10 at direction 0 gives (10,0); at 90 it
                // gives about (0,-10).
                if ((isforshadow ?? false) && cb.ShadowEffectData != null)
                {
                    double tx = cb.ShadowEffectData.ShadowDepth * Math.Cos(cb.ShadowEffectData.Direction * Math.PI / 180);
                    double ty = -cb.ShadowEffectData.ShadowDepth * Math.Sin(cb.ShadowEffectData.Direction * Math.PI / 180);

                    var sp = new Point() { X = tx, Y = ty };
                    // Each axis takes the smaller of the normal offset and the shadow vector, so a
                    // shadow pointing up or left is not cut off.
                    startpoint = new Point()
                    {
                        X = Math.Min(-cb.CanvasLeft + (size.Width / 2) - (cb.Width / 2) + 40, sp.X),
                        Y = Math.Min(-cb.CanvasTop + (size.Height / 2) - (cb.Height / 2) + 40, sp.Y),
                    };
                }
                else
                {
                    // Normal offset: -CanvasLeft + (size.Width - cb.Width)/2 + 40. For CanvasLeft
                    // 100, Width 200 and a measured width of 260, X is -100 + 130 - 100 + 40 =
                    // -30.
                    startpoint = new Point() { X = -cb.CanvasLeft + (size.Width / 2) - (cb.Width / 2) + 40, Y = -cb.CanvasTop + (size.Height / 2) - (cb.Height / 2) + 40 };
                }
            }
            else
            {
                startpoint = new Point() { X = -cb.CanvasLeft + (size.Width / 2) - (cb.Width / 2) + 40, Y = -cb.CanvasTop + (size.Height / 2) - (cb.Height / 2) + 40 };
            }
            scale = 1;

            // Scaling starts only above one million pixels of area. scale is the width
            // Helps.FitTosize returns for a 1000×1000 box divided by the measured width; a fitted
            // width of 1000 for a 2000-wide size gives 0.5.
            if (size.Width * size.Height > 1000 * 1000)//太大了  
            {
                Size si = Helps.FitTosize(new Size(size.Width, size.Height), new Size(1000, 1000));
                scale = si.Width / size.Width;

            }

            var itempresenter = containers.ItemContainerGenerator.ContainerFromItem(cb);
            var item = GetClickedItem(itempresenter, typeof(Canvas));

            Canvas cbb = item as Canvas;
            var o = cbb.Children.First();

            // Same transform order as GetItemImage: scale first, then the pre-scaled translation.
            TransformGroup tg = new TransformGroup();
            TranslateTransform tt = new TranslateTransform() { X = startpoint.X * scale, Y = startpoint.Y * scale };
            tg.Children.Add(new ScaleTransform() { ScaleX = scale, ScaleY = scale });
            tg.Children.Add(tt);

            try
            {
                // This is an exact type check, so subclasses of TextContainer skip the stroke
                // adjustment. It applies only when the output is actually scaled.
                if (cb.GetType() == typeof(TextContainer) && scale != 1)
                {
                    TextContainer tc = cb as TextContainer;

                    if (tc.ShowTextStroke)
                    {
                        // The stroke width is temporarily replaced so the outline is drawn in
                        // proportion to the scale. With FontSize 100, Strenth 5 and scale 0.5: pfs
                        // = min(81, 5) = 5, temp = 100 × 5 / 81 ≈ 6.17, and the stroke becomes ≈
                        // 3.09. A stroke of exactly 1 becomes just the scale.
                        var count = tc.Strenth;
                        if (count != 1)
                        {
                            //临时调整描边粗细
                            double pfs = Math.Min(8100 / tc.FontSize, tc.Strenth);
                            double temp = tc.FontSize * pfs / 81;
                            tc.Strenth = temp * scale;
                        }
                        else
                        {
                            tc.Strenth = scale;
                        }
                        var bitmap = new WriteableBitmap(cbb, tg);
                        //还原描边缓存
                        tc.Strenth = count;
                        return bitmap;
                    }
                }


                // Non-text containers, unscaled text and text without a stroke all render through
                // this path.
                return new WriteableBitmap(cbb, tg);
            }
            catch (Exception e)
            {
                ClientLog.Error("Pdf.DrawLayerToImage", "渲染图层位图失败", e);
                return null;
            }
            finally
            {
                cb.RotateAngle = originalRotateAngle;
                cb.SkewX = originalSkewX;
                cb.SkewY = originalSkewY;

                // The restore branches mirror the ones that hid effects, so only the properties
                // that were changed are reset.
                if (isforshadow != null)
                {
                    if (isforshadow ?? false)
                    {
                        cb.ShowShadowed = s;
                    }
                    else
                    {
                        cb.ShowShadowed = s;
                        cb.ShowOutLighter = oi;
                    }
                }
            }
        }


        /// <summary>
        /// Rasterizes the region Rect(startpoint, size) of cb's Canvas to a PNG stream via
        /// layertopngstream, then draws it into the PDF page. The drawn size is pixels / DPI in
        /// inches, converted to points by XUnit: 300 px at 300 DPI is 1 inch, or 72 points. Both
        /// the stream and the XImage are disposed after drawing.
        /// </summary>
        private void DrawLayerToImage(PdfDocument document, XGraphics gfx, ContainerBase cb, Size size, Point startpoint, ItemsControl containers, bool isradio, Point containerstart)
        {
            var itempresenter = containers.ItemContainerGenerator.ContainerFromItem(cb);
            var item = GetClickedItem(itempresenter, typeof(Canvas));
            Canvas cbb = item as Canvas;
            // Brings the Canvas layout up to date so the rendered region matches the current
            // container values.
            cbb.UpdateLayout();
            double scale = 1;
            using (System.IO.Stream myMemoryStream = layertopngstream(new Rect(startpoint, size), cbb, out scale))
            {
                using (XImage image = XImage.FromStream(myMemoryStream))
                {
                    double width = (double) new XUnit((size.Width / GlobalConfig.DPI), XGraphicsUnit.Inch);
                    double height = (double)new XUnit((size.Height / GlobalConfig.DPI), XGraphicsUnit.Inch);

                    // Position is the container origin minus the render offset, divided by fix,
                    // the same divisor DrawWriteableBitmap uses.
                    gfx.DrawImage(image, (-startpoint.X + containerstart.X) / fix, (-startpoint.Y + containerstart.Y) / fix, width, height);
                }
            }
        }

        /// <summary>
        /// Places an already rendered bitmap on the PDF page. The drawn size is PixelWidth / DPI ×
        /// scale inches, so 600 px at 300 DPI with scale 2 becomes 4 inches (288 points). isradio
        /// picks the encoding: false uses LoadUtils.GetBase64Image, true uses a JPEG stream from
        /// LoadUtils.ConvertToJPGStream1.
        /// </summary>
        private void DrawWriteableBitmap(PdfDocument document,XGraphics gfx, WriteableBitmap img, Point startpoint, bool isradio = false, double scale = 1)
        {
            //调整尺寸，放入新的Page之中
            double width = (double)new XUnit((img.PixelWidth / GlobalConfig.DPI * scale), XGraphicsUnit.Inch);
            double height = (double)new XUnit((img.PixelHeight / GlobalConfig.DPI * scale), XGraphicsUnit.Inch);
            if (!isradio)
            {
                using (System.IO.Stream myMemoryStream = LoadUtils.GetBase64Image(img,false, false))
                {
                    using (XImage image = XImage.FromStream(myMemoryStream))
                    {
                        gfx.DrawImage(image, (-startpoint.X) / fix, (-startpoint.Y) / fix, width, height);
                    }
                }
            }
            else
            {
                using (System.IO.Stream myMemoryStream = LoadUtils.ConvertToJPGStream1(img))
                {
                    using (XImage image = XImage.FromStream(myMemoryStream))
                    {
                        gfx.DrawImage(image, (-startpoint.X) / fix, (-startpoint.Y) / fix, width, height);
                    }
                }
            }
        }

        /// <summary>
        /// Bounding box of a w×h rectangle rotated by RotateAngle degrees, worked out from the
        /// diagonal length c and the diagonal's angle ac. A 100×100 box at 45° gives A = 405, so
        /// height = c × sin(450°) ≈ 141.4; then A = -45, so width = c × cos(0) ≈ 141.4. At 0° the
        /// result is the input size.
        /// </summary>
        Size measureobjectsize1(Size cb, double RotateAngle)
        {
            double c = Math.Sqrt(cb.Height * cb.Height + cb.Width * cb.Width);
            double Angle = RotateAngle;
            double ac = Math.Atan2(cb.Height, cb.Width) * 180 / Math.PI;
            // Adding 360 (twice when needed) keeps A non-negative for angles down to -720.
            double A = 360 + Angle;
            if (A < 0)
            {
                A = 360 + A;
            }
            if (A < 0)
            {
                A = 360 + A;
            }
            // Angles in these quadrants are reflected so the same sin and cos formulas give the
            // extent. For -30°, A = 330 becomes 30.
            if ((A > 90 && A < 180) || (A > 270 && A < 360))
            {
                A = 360 - A;
            }
            double y2 = Math.Sin((A + ac) / 180 * Math.PI) / 2;



            // X uses the mirrored angle. For a 200×100 box at 90°, this yields width 100 and
            // height 200, so the sides swap.
            A = 360 - A;

            double x2 = Math.Cos((A + ac) / 180 * Math.PI) / 2;

            return new Size(Math.Abs(2 * c * x2), Math.Abs(2 * c * y2));

        }
        /// <summary>
        /// Outer size a container occupies after its transforms. Any 3D rotation (RotateX or
        /// RotateY) is measured by laying out a measureContainerSize element in an unbounded Grid
        /// and reading its actual size. Otherwise the border is added on both sides and skew widens
        /// the box before the rotation bounding box is taken.
        /// </summary>
        Size measureobjectsize(ContainerBase cb)
        {

            if (cb.RotateX != 0 || cb.RotateY != 0)
            {
                Grid contain = new Grid() { HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Top };
                var mcs = new measureContainerSize(cb);
                contain.Children.Add(mcs);
                contain.Arrange(new Rect(0, 0, double.MaxValue, double.MaxValue));
                return new Size(mcs.ActualWidth, mcs.ActualHeight);
            }
            else
            {

                double SkewX = cb.SkewX;
                double SkewY = cb.SkewY;
                double Celta = cb.RotateAngle;

                var width = cb.Width + cb.BorderThickness * 2;
                var height = cb.Height + cb.BorderThickness * 2;
                // Skew along X shifts the box by height × |tan(SkewX)|. A 100×50 box with SkewX 45
                // becomes 150×50 before rotation.
                var dx = Math.Abs(height * Math.Tan((SkewX / 180) * Math.PI));
                var dy = Math.Abs(width * Math.Tan((SkewY / 180) * Math.PI));
                return measureobjectsize1(new Size(width + dx, height + dy), cb.RotateAngle);
            }

        }


        /// <summary>
        /// Measures text at FONT_BASE_SIZE with a TextBlock that is never added to the visual tree.
        /// It reads ActualWidth/ActualHeight straight after construction and adds margins. Left and
        /// top are 40 + fc.Width and 10 + fc.Height, clamped at 0 (fc.Width -50 gives a left margin
        /// of 0); right and bottom are fixed at 40 and 10.
        /// </summary>
        public Size MeasureString(string text, FontClass fc, bool IsBold, bool isitalic, int characterSpacing, double lineHeight)
        {
            // The family list falls back to GlobalConfig.DefaultFontFamily when the requested font
            // lacks glyphs.
            FontFamily font = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);

            Thickness offset = new Thickness(Math.Max(40 + fc.Width, 0), Math.Max(10 + fc.Height, 0), 40, 10);

            TextBlock tb = new TextBlock()
            {
                Text = text,
                FontSource = fc.FontSource,
                FontSize = FONT_BASE_SIZE,
                CharacterSpacing = characterSpacing,
                LineHeight = lineHeight,

                FontFamily = font,

                FontStretch = FontStretches.Normal,
                FontStyle = isitalic ? FontStyles.Italic : FontStyles.Normal,
                FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal,

                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                LineStackingStrategy = System.Windows.LineStackingStrategy.BaselineToBaseline,


            };
            // A side effect: the first measurement stores the baseline on the shared FontClass. 0
            // means not yet known.
            if (fc.BaseLineOffset == 0)
            {
                fc.BaseLineOffset = tb.BaselineOffset;
            }
            var width = tb.ActualWidth + offset.Left + offset.Right;
            double height = tb.ActualHeight + offset.Top + offset.Bottom;
            tb = null;
            return new Size(width, height);

        }


        /// <summary>
        /// Measures text at any font size with no margins, memoizing results in measureStringCache.
        /// A repeated call with the same font ID, family, style, spacing, line height, size and
        /// text returns the stored Size without building a TextBlock.
        /// </summary>
        public Size MeasureString1(string text, FontClass fc, bool IsBold, bool isitalic, int characterSpacing, double lineHeight, double fontsize = FONT_BASE_SIZE)
        {
            string cacheKey = null;
            // Only strings no longer than 512 characters are cached. Once the cache holds
            // MeasureCacheMaxCount entries nothing new is added and nothing is evicted.
            if (text != null && text.Length <= 512 && measureStringCache.Count < MeasureCacheMaxCount)
            {
                // "R" formatting keeps doubles that differ only in later digits from sharing a
                // key.
                cacheKey = fc.ID + "|" + fc.FontFamily + "|" + IsBold + "|" + isitalic + "|" + characterSpacing + "|" + lineHeight.ToString("R") + "|" + fontsize.ToString("R") + "|" + text;
                Size cached;
                if (measureStringCache.TryGetValue(cacheKey, out cached))
                    return cached;
            }

            FontFamily font = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);

            TextBlock tb = new TextBlock()
            {
                Text = text,
                FontSource = fc.FontSource,

                FontSize = fontsize,

                CharacterSpacing = characterSpacing,

                LineHeight = lineHeight,

                FontFamily = font,

                FontStretch = FontStretches.Normal,
                FontStyle = isitalic ? FontStyles.Italic : FontStyles.Normal,
                FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal,

                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                LineStackingStrategy = System.Windows.LineStackingStrategy.BaselineToBaseline,


            };

            double width = tb.ActualWidth;
            double height = tb.ActualHeight;
            tb = null;
            Size result = new Size(width, height);
            // cacheKey is null when caching was skipped, so only results from keys checked above
            // get stored.
            if (cacheKey != null)
            {
                measureStringCache[cacheKey] = result;
            }
            return result;

        }

        /// <summary>
        /// Measures text like MeasureString1 but also reports a reference line height.
        /// firstlineHeight comes from the fixed sample "afg", drawn at FONT_BASE_SIZE in regular
        /// style, not at fontsize. The same TextBlock is then reused with the real text, size and
        /// style for the returned Size.
        /// </summary>
        public Size MeasureString2(string text, FontClass fc, bool IsBold, bool isitalic, int characterSpacing, double lineHeight, double fontsize, out double firstlineHeight)
        {
            FontFamily font = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);

            TextBlock tb = new TextBlock()
            {
                Text = "afg",
                FontSource = fc.FontSource,

                FontSize = FONT_BASE_SIZE,

                CharacterSpacing = characterSpacing,

                LineHeight = lineHeight,

                FontFamily = font,

                FontStretch = FontStretches.Normal,
                FontStyle = FontStyles.Normal,
                FontWeight = FontWeights.Normal,

                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                LineStackingStrategy = System.Windows.LineStackingStrategy.BaselineToBaseline,


            };

            firstlineHeight = tb.ActualHeight;

            // Like MeasureString, this records the baseline only when it is still 0, and takes it
            // from the base-size sample.
            if (fc.BaseLineOffset == 0)
            {
                fc.BaseLineOffset = tb.BaselineOffset;
            }

            tb.Text = text;


            tb.FontSize = fontsize;


            tb.FontStyle = isitalic ? FontStyles.Italic : FontStyles.Normal;
            tb.FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal;
            var width = tb.ActualWidth;
            double height = tb.ActualHeight;
            tb = null;

            return new Size(width, height);

        }

        /// <summary>
        /// Makes a font available to FontPool under its family name, unless a stream is already
        /// registered there. Bytes are taken from the first source that has them: fc.bytes, then
        /// the file in fc.FileInfo, then the store entry for fc.ID in "fonts". Exceptions end in a
        /// message box and are not rethrown.
        /// </summary>
        internal static void RegisterFontToPool(FontClass fc)
        {
            if (fc == null || string.IsNullOrEmpty(fc.FontFamily)) return;          
            try
            {
                if (FontPool.GetFontStream1(fc.FontFamily) != null) return;
                Stream fs = null;
                byte[] fontBytes = null;
                if (fc.bytes != null && fc.bytes.Length > 0)
                {
                    fontBytes = fc.bytes;
                    fs = new MemoryStream(fontBytes);
                }
                else if (fc.FileInfo != null)
                {
                    fontBytes = System.IO.File.ReadAllBytes(fc.FileInfo.FullName);
                    fs = new MemoryStream(fontBytes);
                }
                else
                {
                    Stream uFile = LoadUtils.GetFileFromStoree(fc.ID, "fonts");
                    if (uFile != null)
                    {
                        fontBytes = GetPathHelper.ReadStreamToBytes(uFile);
                        // The store stream is closed once its contents are copied, and
                        // registration uses the in-memory copy.
                        uFile.Close();
                        if (fontBytes != null && fontBytes.Length > 0)
                        {
                            fs = new MemoryStream(fontBytes);
                        }
                    }
                }

                // The bytes go to GetPathHelper whichever branch ran. FontPool only gets a stream
                // when one was built.
                GetPathHelper.RegisterFontBytes(fc.FontFamily, fontBytes);
                if (fs != null)
                {
                    FontPool.Register(fs, fc.FontFamily);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Starts PSD export from the selected page. The work continues in spd_Closed after the
        /// dialog closes.
        /// </summary>
        private void SavePSD()
        {
            //存储当前选择的画布参数
            MoldViewModel.selectedpaperindex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));
            Paper currentPaper = viewModel.SelectedPaper;
            if (currentPaper == null)
            {
                MessageBox.Show("请先选择一个页面。");
                return;
            }
            SavePSDDialog spd = new SavePSDDialog();
            spd.Closed += spd_Closed;
            spd.ShowDialog();
        }

        #region 图层转PSD文件
        /// <summary>
        /// Handles the export dialog closing. Unsubscribing first stops this dialog instance from
        /// firing the handler again. A cancelled dialog only hides the loading mask.
        /// </summary>
        void spd_Closed(object sender, EventArgs e)
        {
            SavePSDDialog spd = sender as SavePSDDialog;
            spd.Closed -= spd_Closed;
            if (spd.DialogResult != true) { Loader.HideLoading(); return; }
            // A null checkbox state counts as unchecked, giving RGB output.
            var cmyk = spd.cmyk.IsChecked ?? false;

            Paper currentPaper = viewModel.SelectedPaper;
            if (currentPaper == null)
            {
                MessageBox.Show("请先选择一个页面。");
                return;
            }

            Loader.ShowLoadingImageMask("正在生成PSD文件中，请稍候");
            // The export runs after a 500 ms timeout, giving the UI a chance to show the loading
            // mask before the long synchronous work. The finally block hides it and frees memory
            // even when ExportPSD throws.
            UIHelper.SetTimeout(500, () =>
            {
                
                try
                {
                    // Visibility is refreshed first because ExportPSD skips containers whose
                    // IsVisible is not Visible.
                    currentPaper.UpdateIsVisibleInPaper();
                    ExportPSD(currentPaper, cmyk);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("导出PSD失败：\r\n{0}\r\n客服QQ：{1}",  ex.Message, GlobalConfig.ServieQQ));
                    recoverPoint("导出PSD失败");
                }
                finally
                {
                    Loader.HideLoading();
                    clearMemory();
                }
            });
        }

        /// <summary>
        /// Builds the PSD from the page. It encodes a flattened composite, then a background layer,
        /// then one or more layers per visible container, keeping their order. Per-layer failures
        /// are collected and reported after saving instead of stopping the export. Size and canvas
        /// problems throw, and spd_Closed reports them.
        /// </summary>
        void ExportPSD(Paper paper, bool cmyk)
        {
            int width = (int)Math.Round(paper.Width);
            int height = (int)Math.Round(paper.Height);
            if (width <= 0 || height <= 0)
                throw new Exception("页面尺寸无效，无法导出 PSD。");

            // Walks from the page's list item to the ItemsControl that hosts its containers, and
            // to the page Canvas used for the composite.
            DependencyObject paperitem = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(paper), typeof(ListBoxItem));
            ItemsControl containers = (ItemsControl)GetClickedItem(paperitem, typeof(ItemsControl));
            var itempresenter = PaperLBX.ItemContainerGenerator.ContainerFromItem(paper);
            var firstItem = GetClickedItem(itempresenter, typeof(Canvas)) as FrameworkElement;
            if (firstItem == null)
                throw new Exception("无法获取页面画布，请确认当前页面处于显示状态。");

            var layers = new List<PSDLayer>();
            var failedLayers = new List<string>();

            CompositeRLEData composite = null;

            // long multiplication avoids int overflow on large pages, since 50000 × 50000 is
            // 2.5e9.
            bool paperTooLarge = (long)width * height > MAX_COMPOSITE_PIXELS;
            if (!paperTooLarge)
            {
                // Composite：在像素上限内按比例渲染整张页面；渲染失败时回退到纯白色板 composite。
                double pscale = Math.Min(1.0, 1080d / Math.Max(width, height));
                int outW = (int)Math.Round(width * pscale);
                int outH = (int)Math.Round(height * pscale);
                int sliceH = ROW_SPLIT_HEIGHT;
                // Ceiling division: an outH of 720 with a slice height of 300 gives 3 slices.
                int slicecount = (outH % sliceH == 0) ? (outH / sliceH) : (outH / sliceH + 1);

                WriteableBitmap compositimg = null;
                try
                {
                    compositimg = saveandgetWriteableBitmap(width, height, sliceH, slicecount, pscale, pscale, firstItem);
                    if (compositimg != null)
                    {
                        // The composite is encoded at the full page size, and the bitmap's pixels
                        // are cleared straight after encoding.
                        composite = EncodeCompositeRLEFromBitmap(compositimg, width, height, cmyk);
                        WriteableBitmapExtensions.Clear(compositimg);
                        compositimg = null;
                    }
                }
                catch
                {
                    if (compositimg != null)
                    {
                        WriteableBitmapExtensions.Clear(compositimg);
                        compositimg = null;
                    }
                }
            }
            if (composite == null)
            {
                // Paper too large for composite or render failed: encode a pure white board directly.
                composite = EncodeCompositeRLEFromSolid(width, height, cmyk);
            }

            // premult starts from the composite and is passed by ref through every layer render
            // and the writer, so they all share one value.
            Boolean? premult = composite?.Premult;

            var psdPaperView = (UIElement)firstItem;
            double savedPaperOpacity = psdPaperView.Opacity;
            // The page view is hidden while layers render and restored in the finally block, even
            // if a layer throws.
            psdPaperView.Opacity = 0;

            try
            {
                // 背景图层
                try
                {
                    var bgLayer = RenderPaperBackgroundLayer(paper, paperitem, width, height, ref premult);
                    if (bgLayer != null) layers.Add(bgLayer);
                }
                catch (Exception ex) { failedLayers.Add("背景图层: " + ex.Message); }

                // 用户图层
                int pixelLayerIndex = 0;
                // Skips hidden, fully transparent, empty, NaN-sized and non-positive-sized
                // containers.
                for (int ci = 0; ci < paper.Containers.Count; ci++)
                {
                    var cb = paper.Containers[ci];
                    if (cb.IsVisible != Visibility.Visible) continue;
                    if (cb.Opacity <= 0) continue;
                    if (cb.IsEmpty() == true) continue;
                    if (double.IsNaN(cb.Width) || double.IsNaN(cb.Height)) continue;
                    if (cb.Width <= 0 || cb.Height <= 0) continue;

                    // Name fallback order: LayerName, then Title, then the type name with a
                    // 1-based position, such as "TextContainer #3".
                    string layerName = !string.IsNullOrEmpty(cb.LayerName) ? cb.LayerName :
                                       !string.IsNullOrEmpty(cb.Title) ? cb.Title :
                                       cb.GetType().Name + " #" + (ci + 1);

                    List<PSDLayer> result = null;
                    try
                    {
                        // A folder always produces one flattened layer first. Editable group
                        // layers are appended after it unless ShouldForcePixelPath forces pixels,
                        // so the folder keeps its place in the stack.
                        if (cb is FolderContainer fc)
                        {
                            // 文件夹：先导出为一个整体图层。
                            var sameOrderLayers = new List<PSDLayer>();
                            // pixelLayerIndex is shared by ref across all containers, so numbering
                            // keeps running through folders.
                            var bakedFolder = RenderContainerLayer(fc, containers, width, height, ref premult, ref pixelLayerIndex, null);
                            if (bakedFolder != null) sameOrderLayers.AddRange(bakedFolder);

                            // 可编辑分组是额外导出，不改变原图的整体图层顺序。
                            if (!ShouldForcePixelPath(cb))
                            {
                                var groupLayers = RenderFolderGroupLayers(fc, containers, width, height, ref premult, ref pixelLayerIndex, null, failedLayers);
                                if (groupLayers != null) sameOrderLayers.AddRange(groupLayers);
                            }

                            result = sameOrderLayers;
                        }
                        else
                        {
                            result = RenderContainerLayer(cb, containers, width, height, ref premult, ref pixelLayerIndex, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        result = null;
                        failedLayers.Add(layerName + ": " + ex.Message);
                    }

                    if (result != null && result.Count > 0)
                        layers.AddRange(result);

                    // A full collection runs only after a container produced a layer larger than
                    // TILING_PIXEL_THRESHOLD in area.
                    if (result != null)
                    {
                        bool hasLarge = false;
                        foreach (var rl in result)
                        {
                            if ((long)rl.W * rl.H > TILING_PIXEL_THRESHOLD) { hasLarge = true; break; }
                        }
                        if (hasLarge) GC.Collect();
                    }
                }
            }
            finally
            {
                try { psdPaperView.Opacity = savedPaperOpacity; } catch { }
            }

            // ---------- PSD 写入文件 ----------
            SaveFileDialog dlg = new SaveFileDialog();
            // The default file name is the current local time, such as 20240102153000.
            dlg.DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
            dlg.Filter = "Photoshop file|*.psd";
            // Cancelling the save dialog drops the rendered layers without any message.
            if (dlg.ShowDialog() == true)
            {
                using (var stream = dlg.OpenFile())
                {
                    WritePSDDocument(stream, width, height, layers, composite, ref premult, cmyk);
                }

                if (failedLayers.Count > 0)
                {
                    string msg = "PSD导出完成，但以下图层导出失败可能丢失：\r\n\r\n" + string.Join("\r\n", failedLayers);
                    MessageBox.Show(msg);
                }
            }
        }

        /// <summary>
        /// Builds an editable text layer with no pixels. Its bounds collapse to the container
        /// centre, and it carries the type data from BuildTyShData. The background and border can
        /// be baked into a separate pixel layer first, with visual effects suppressed during
        /// baking. The layer effect (lfx2) goes on the background layer when it is separate,
        /// otherwise on the text layer, so it is attached once.
        /// </summary>
        List<PSDLayer> BuildEmptyPixelTextLayer(ContainerBase cb, TextContainer tc, Canvas cbb, GroupTransform gt, bool separateBgBorder, ref Boolean? premult)
        {
            double width = cb.Width;
            double height = cb.Height;
            string layerName = BuildTextLayerName(tc);
            double opacity = cbb.Opacity;
            // 只取画布自身的不透明度，不再乘 ContainerBase.Opacity。
            byte opacity255 = (byte)Math.Round(Math.Max(0, Math.Min(1, opacity)) * 255);
            bool visible = cb.IsVisible == Visibility.Visible;

            // Centre in whole pixels. CanvasLeft 100 with Width 51 gives 125.5, which rounds to
            // 126.
            int cx = (int)Math.Round(cb.CanvasLeft + width / 2);
            int cy = (int)Math.Round(cb.CanvasTop + height / 2);
            byte[] tyData = null;
            // Failing to build the type data still yields the empty layer, just without text data.
            try { tyData = BuildTyShData(tc, cx, cy, cx, cy, false, gt); }
            catch { tyData = null; }

            var tempLayers = new List<PSDLayer>();
            if (separateBgBorder)
            {
                var hidden = HasLayerEffect(cb)
                    ? SuppressVisualEffects(cbb)
                    : null;
                try
                {
                    var bgLayer = BakeStandaloneBgBorderLayer(cb, cbb, opacity255, visible, layerName, ref premult, gt);
                    if (bgLayer != null)
                    {
                        // 普通单层文本/画笔的 Layer Effect 必须跟随背景图层一起保存下来；
                        // 否则 PS 右侧 fx 小图标不可编辑。
                        if (HasLayerEffect(cb))
                        {
                            var bgLfx = BuildContainerLfx2(cb);
                            if (bgLfx != null && bgLfx.Length > 0) bgLayer.Lfx2Data = bgLfx;
                        }
                        tempLayers.Add(bgLayer);
                    }
                }
                catch { }
                finally
                {
                    // Suppressed effects are restored even when baking throws.
                    if (hidden != null) RestoreVisualEffects(hidden);
                }
            }

            var emptyTextLayer = new PSDLayer
            {
                Name = layerName,
                Top = cy, Left = cx, Bottom = cy, Right = cx,
                W = 0, H = 0,
                Opacity = opacity255, Visible = visible, Clipping = 0,
                Channels = EmptyChannels(), TyShData = tyData
            };

            if (HasLayerEffect(cb) && !separateBgBorder)
            {
                var lfx2 = BuildContainerLfx2(cb);
                if (lfx2 != null && lfx2.Length > 0) emptyTextLayer.Lfx2Data = lfx2;
            }
            // The background layer, if any, is added before the text layer, and the list keeps
            // that order.
            tempLayers.Add(emptyTextLayer);
            return tempLayers;
        }

        /// <summary>
        /// Layer name from the first line of the text, cut to 10 characters: "Hello World\nx"
        /// becomes "Hello Worl". Empty or null text uses a default name, and the result is passed
        /// through SanitizeLayerName.
        /// </summary>
        string BuildTextLayerName(TextContainer tc)
        {
            string text = tc.Text ?? "";
            var chars = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (c == '\r' || c == '\n') break;
                if (chars.Length >= 10) break;
                chars.Append(c);
            }
            string name = chars.ToString();
            if (string.IsNullOrEmpty(name)) name = "文本";
            return SanitizeLayerName(name);
        }

        /// <summary>
        /// Channel list for a zero-size layer: IDs 0, 1 and 2 for the colour channels and -1 for
        /// transparency, each holding EmptyBytes.
        /// </summary>
        static List<PsdChannel> EmptyChannels()
        {
            return new List<PsdChannel> {
                new PsdChannel { Id = 0, Data = EmptyBytes },
                new PsdChannel { Id = 1, Data = EmptyBytes },
                new PsdChannel { Id = 2, Data = EmptyBytes },
                new PsdChannel { Id = -1, Data = EmptyBytes },
            };
        }
        #endregion



    }
}

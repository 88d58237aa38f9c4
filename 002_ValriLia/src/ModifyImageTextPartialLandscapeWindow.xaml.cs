/*
 * Hosts a landscape dialog where the user drags a rectangle over a scaled preview of an image,
 * types replacement text, and can ask for a solid background to be removed. SetImageBrushValue
 * must run first. It stores the image data, computes the preview scale that every later
 * mouse-to-image conversion divides by, and shows a centred default box. The mouse and Space key
 * handlers share the drag state fields, and the mouse-up handler turns a finished box into clamped
 * image coordinates exposed through the public properties. AnalyzeRegionBackgroundColor reads
 * those coordinates, renders the region into a small bitmap and picks a chroma-key colour, while
 * the OK button checks the input and asks the order service to charge points before closing with a
 * true result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ValriLia.OrderServiceReference;

namespace ValriLia
{
    public partial class ModifyImageTextPartialLandscapeWindow : FloatableWindow, IModifyImageTextPartial
    {
        // 常量
        private const double MAX_PREVIEW_WIDTH = 600;
        /// <summary>
        /// The image is fitted inside a 600 by 380 preview, keeping its aspect ratio.
        /// </summary>
        private const double MAX_PREVIEW_HEIGHT = 380;

        /// <summary>
        /// Pixel size of the source image, used as the clamp bounds for the selection.
        /// </summary>
        public int OriginalImageWidth { get; private set; }
        public int OriginalImageHeight { get; private set; }

        /// <summary>
        /// Selection in image coordinates, including the brush offset. It is set only when a drag
        /// of at least 10 by 10 preview pixels ends, and stays 0 until then.
        /// </summary>
        public int SelectionRectX { get; private set; }
        public int SelectionRectY { get; private set; }
        public int SelectionRectWidth { get; private set; }
        public int SelectionRectHeight { get; private set; }

        /// <summary>
        /// Selection origin without the brush offset, in the brush's own coordinate space.
        /// </summary>
        public int SelectionX { get; private set; }
        public int SelectionY { get; private set; }

        public string InputText
        {
            // Returns an empty string while the text box does not exist, so callers never get
            // null.
            get { return (NewTextInput == null) ? string.Empty : NewTextInput.Text; }
        }

        private ImageBrushValue _imageBrushValue;
        /// <summary>
        /// Preview pixels per brush unit; dividing by it maps preview positions back to brush
        /// units. It is zero until SetImageBrushValue runs.
        /// </summary>
        private double _viewportScale;

        /// <summary>
        /// Anchor corner of the current drag. The Space pan moves it, so resizing continues from
        /// the shifted box.
        /// </summary>
        private Point _startPoint;
        private bool _isSelecting;

        private bool _isRemoveBackground = false;
        /// <summary>
        /// Set by any mouse press on the canvas. The OK check combines it with the stored selection
        /// size.
        /// </summary>
        private bool _isSelected = false;

        public bool IsRemoveBackground
        {
            get { return _isRemoveBackground; }
        }

        // 空格键平移框选
        private bool _isSpaceHeld = false;
        /// <summary>
        /// Last pointer position seen, read when Space is pressed during a drag and again when it
        /// is released.
        /// </summary>
        private Point _lastMousePoint;
        /// <summary>
        /// Pointer position and box top-left at the moment Space was pressed; pan offsets are
        /// measured from these.
        /// </summary>
        private Point _spaceOrigin;
        private double _spaceRectLeft;
        private double _spaceRectTop;

        // 色键候选颜色
        private struct ChromaKeyCandidate
        {
            /// <summary>
            /// Describes one colour tested against each pixel. A candidate uses a squared RGB
            /// distance threshold, optionally with a check that one channel clearly outweighs the
            /// other two, or else a near-white test. DominantChannel values 0, 1 and 2 select red,
            /// green and blue.
            /// </summary>
            public string Name;
            public byte R;
            public byte G;
            public byte B;
            public int ThresholdSq;
            public bool CheckChannelDominance;
            public byte DominantChannel;
            public byte MinDominantValue;
            public byte DominanceMargin;
            public bool CheckWhite;
            public bool CheckBlack;
            public string HexColor;
        }

        // ===== 构造 =====

        public ModifyImageTextPartialLandscapeWindow()
        {
            InitializeComponent();
        }

        public void SetImageBrushValue(ImageBrushValue imageBrushValue)
        {
            _imageBrushValue = imageBrushValue;

            // ImageWidth and ImageHeight are truncated to whole pixels for clamping, while Width
            // and Height give the displayed size that the preview is scaled from.
            OriginalImageWidth = (int)imageBrushValue.ImageWidth;
            OriginalImageHeight = (int)imageBrushValue.ImageHeight;

            double origW = imageBrushValue.Width;
            double origH = imageBrushValue.Height;
            // Fits the preview: an 800 by 400 image gives min(0.75, 0.95) = 0.75, so the preview
            // is 600 by 300.
            _viewportScale = Math.Min(MAX_PREVIEW_WIDTH / origW, MAX_PREVIEW_HEIGHT / origH);

            ImageBrush imageBrush = imageBrushValue.MyImageBrush;
            // Fill stretches the brush over the border, so the preview and the canvas, both sized
            // at the image size times the scale, line up pixel for pixel.
            imageBrush.Stretch = System.Windows.Media.Stretch.Fill;
            PreviewBorder.Background = imageBrush;

            PreviewBorder.Width = origW * _viewportScale;
            PreviewBorder.Height = origH * _viewportScale;

            SelectionCanvas.Width = origW * _viewportScale;
            SelectionCanvas.Height = origH * _viewportScale;

            ShowDefaultSelection();
        }

        // ===== 预设框（45%居中） =====

        private void ShowDefaultSelection()
        {
            double cw = SelectionCanvas.Width;
            double ch = SelectionCanvas.Height;
            // The default box is 45% of each side, centred; a 600 by 300 canvas gives 270 by 135
            // at (165, 82.5). It is only drawn, not converted, so the public selection stays unset
            // until the user drags.
            double defW = cw * 0.45;
            double defH = ch * 0.45;
            double defX = (cw - defW) / 2;
            double defY = (ch - defH) / 2;

            Canvas.SetLeft(SelectionRect, defX);
            Canvas.SetTop(SelectionRect, defY);
            SelectionRect.Width = defW;
            SelectionRect.Height = defH;
            SelectionRect.Visibility = Visibility.Visible;
        }

        // ===== 鼠标框选画布 =====

        private void SelectionCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(SelectionCanvas);
            _lastMousePoint = _startPoint;
            _isSelecting = true;
            _isSelected = true;
            // Starting a new drag cancels any earlier pan state.
            _isSpaceHeld = false;

            CanvasHintText.Visibility = Visibility.Collapsed;

            Canvas.SetLeft(SelectionRect, _startPoint.X);
            Canvas.SetTop(SelectionRect, _startPoint.Y);
            SelectionRect.Width = 0;
            SelectionRect.Height = 0;
            SelectionRect.Visibility = Visibility.Visible;

            // Capturing the mouse keeps move and up events arriving while the pointer is outside
            // the canvas.
            SelectionCanvas.CaptureMouse();
        }

        private void SelectionCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isSelecting)
                return;

            Point currentPoint = e.GetPosition(SelectionCanvas);
            _lastMousePoint = currentPoint;

            double cw = SelectionCanvas.Width;
            double ch = SelectionCanvas.Height;

            double left, top, width, height;

            // During a Space pan the box keeps its size and moves by the pointer's offset since
            // Space was pressed, clamped to the canvas. A 200-wide box at left 100, moved by 350
            // on a 600 canvas, stops at left 400.
            if (_isSpaceHeld)
            {
                // 空格平移：保持宽高不变
                double dx = currentPoint.X - _spaceOrigin.X;
                double dy = currentPoint.Y - _spaceOrigin.Y;

                double newLeft = _spaceRectLeft + dx;
                double newTop = _spaceRectTop + dy;

                left = Math.Max(0, Math.Min(newLeft, cw - SelectionRect.Width));
                top = Math.Max(0, Math.Min(newTop, ch - SelectionRect.Height));
                width = SelectionRect.Width;
                height = SelectionRect.Height;
            }
            else
            {
                // A normal drag spans the anchor and the pointer in either direction, clipped to
                // the canvas. Anchor (100, 50) and pointer (40, 80) give left 40, top 50, width 60
                // and height 30. A pointer past the right edge of a 600 canvas cuts the width to
                // 600 minus left.
                left = Math.Max(0, Math.Min(_startPoint.X, currentPoint.X));
                top = Math.Max(0, Math.Min(_startPoint.Y, currentPoint.Y));
                width = Math.Min(cw - left, Math.Max(_startPoint.X, currentPoint.X) - left);
                height = Math.Min(ch - top, Math.Max(_startPoint.Y, currentPoint.Y) - top);
            }

            Canvas.SetLeft(SelectionRect, left);
            Canvas.SetTop(SelectionRect, top);
            SelectionRect.Width = width;
            SelectionRect.Height = height;
        }

        private void SelectionCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isSelecting = false;
            SelectionCanvas.ReleaseMouseCapture();

            // A box under 10 preview pixels on a side counts as a click: it is hidden and the
            // previous public selection is kept.
            if (SelectionRect.Width < 10 || SelectionRect.Height < 10)
            {
                SelectionRect.Visibility = Visibility.Collapsed;
                return;
            }

            // Undoes the preview scale: at scale 0.5, a left edge of 100 preview pixels becomes
            // 200.
            double vpX = Canvas.GetLeft(SelectionRect) / _viewportScale;
            double vpY = Canvas.GetTop(SelectionRect) / _viewportScale;
            double vpW = SelectionRect.Width / _viewportScale;
            double vpH = SelectionRect.Height / _viewportScale;

            ConvertViewportToOriginal(vpX, vpY, vpW, vpH);

            // Keeps the crop inside the image with at least 1 pixel left. With an image width of
            // 1000, an X of 990 and a width of 40, the width shrinks to 10.
            SelectionRectX = Math.Max(0, Math.Min(SelectionRectX, OriginalImageWidth - 1));
            SelectionRectY = Math.Max(0, Math.Min(SelectionRectY, OriginalImageHeight - 1));
            SelectionRectWidth = Math.Max(1, Math.Min(SelectionRectWidth, OriginalImageWidth - SelectionRectX));
            SelectionRectHeight = Math.Max(1, Math.Min(SelectionRectHeight, OriginalImageHeight - SelectionRectY));
        }

        // ===== 坐标转换 =====

        private void ConvertViewportToOriginal(double vpX, double vpY, double vpW, double vpH)
        {
            // Adds the brush translation to reach image coordinates. With vpX 200 and TranX 30,
            // SelectionRectX is 230 while SelectionX stays 200. Sizes are only rounded, not
            // offset.
            SelectionRectX = (int)Math.Round(vpX + _imageBrushValue.TranX);
            SelectionRectY = (int)Math.Round(vpY + _imageBrushValue.TranY);
            SelectionX = (int)Math.Round(vpX);
            SelectionY = (int)Math.Round(vpY);
            SelectionRectWidth = (int)Math.Round(vpW);
            SelectionRectHeight = (int)Math.Round(vpH);
        }

        // ===== 空格平移框选 =====

        private void SelectionCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            // Space acts only during a drag and only on the first key-down, so key auto-repeat
            // does not reset the pan origin.
            if (e.Key == Key.Space && _isSelecting && !_isSpaceHeld)
            {
                _isSpaceHeld = true;
                _spaceOrigin = _lastMousePoint;
                _spaceRectLeft = Canvas.GetLeft(SelectionRect);
                _spaceRectTop = Canvas.GetTop(SelectionRect);
                e.Handled = true;
            }
        }

        private void SelectionCanvas_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && _isSpaceHeld)
            {
                _isSpaceHeld = false;
                double dx = _lastMousePoint.X - _spaceOrigin.X;
                double dy = _lastMousePoint.Y - _spaceOrigin.Y;
                // Moves the drag anchor by the whole pan, so further mouse movement resizes the
                // moved box instead of snapping back to the old anchor.
                _startPoint = new Point(_startPoint.X + dx, _startPoint.Y + dy);
                e.Handled = true;
            }
        }

        // ===== 去除纯色背景 =====

        private void RemoveBackgroundPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the flag; AnalyzeRegionBackgroundColor returns "original" while it
            // is off.
            _isRemoveBackground = !_isRemoveBackground;
            UpdateRemoveBgToggleUI();
        }

        private void UpdateRemoveBgToggleUI()
        {
            if (_isRemoveBackground)
            {
                RemoveBgToggle.Background = new SolidColorBrush(Color.FromArgb(255, 204, 51, 0));
                RemoveBgToggleKnob.Fill = new SolidColorBrush(Colors.White);
                RemoveBgToggleKnob.HorizontalAlignment = HorizontalAlignment.Right;
                RemoveBgToggleKnob.Margin = new Thickness(0, 0, 3, 5);
            }
            else
            {
                RemoveBgToggle.Background = new SolidColorBrush(Color.FromArgb(255, 68, 68, 68));
                RemoveBgToggleKnob.Fill = new SolidColorBrush(Color.FromArgb(255, 136, 136, 136));
                RemoveBgToggleKnob.HorizontalAlignment = HorizontalAlignment.Left;
                RemoveBgToggleKnob.Margin = new Thickness(3, 0, 0, 5);
            }
        }

        /// <summary>
        /// 统计框选区域中各候选色键颜色出现的像素数，返回出现最少的颜色的hex字符串。
        /// 未开启去背景或无法读取图片时返回"original"。
        /// </summary>
        public string AnalyzeRegionBackgroundColor()
        {
            if (!_isRemoveBackground || _imageBrushValue == null)
                return "original";

            // The region is rendered no larger than 360 by 360 to bound the per-pixel work.
            WriteableBitmap cropBmp = LoadCropRegionAsWriteableBitmap(
                SelectionRectX, SelectionRectY, SelectionRectWidth, SelectionRectHeight,
                360, 360);

            if (cropBmp == null)
                return "original";

            int[] pixels = cropBmp.Pixels;
            if (pixels == null || pixels.Length == 0)
                return "original";

            // Green and blue accept a wide distance (squared 100000, about 316), but their channel
            // must also exceed 60 and beat each other channel by more than 15. Magenta and cyan
            // need a squared distance under 6400, which means within 80.
            var candidates = new System.Collections.Generic.List<ChromaKeyCandidate>()
            {
                new ChromaKeyCandidate { Name = "green", R = 0, G = 255, B = 0, HexColor = "#00FF00", ThresholdSq = 100000, CheckChannelDominance = true, DominantChannel = 1, MinDominantValue = 60, DominanceMargin = 15 },
                new ChromaKeyCandidate { Name = "blue", R = 0, G = 0, B = 255, HexColor = "#0000FF", ThresholdSq = 100000, CheckChannelDominance = true, DominantChannel = 2, MinDominantValue = 60, DominanceMargin = 15 },
                new ChromaKeyCandidate { Name = "magenta", R = 255, G = 0, B = 255, HexColor = "#FF00FF", ThresholdSq = 6400 },
                new ChromaKeyCandidate { Name = "cyan", R = 0, G = 255, B = 255, HexColor = "#00FFFF", ThresholdSq = 6400 }
            };
            string brushUrlCheck = _imageBrushValue.ImageBrushUrl ?? "";
            // For URLs ending in "png", white is tried first; otherwise it is tried last. Ties
            // keep the earliest candidate, so this order decides the winner when counts are equal.
            if (brushUrlCheck.EndsWith("png"))
            {
                candidates.Insert(0, new ChromaKeyCandidate { Name = "white", R = 255, G = 255, B = 255, HexColor = "#FFFFFF", CheckWhite = true });
            }
            else
            {
                candidates.Add(new ChromaKeyCandidate { Name = "white", R = 255, G = 255, B = 255, HexColor = "#FFFFFF", CheckWhite = true });
            }

            int[] colorCounts = new int[candidates.Count];

            // Every non-transparent pixel is tested against every candidate, so one pixel can
            // count toward several colours.
            foreach (int argb in pixels)
            {
                // Unpacks the 32-bit ARGB value: alpha in the top byte, then red, green and blue.
                byte a = (byte)((argb >> 24) & 0xFF);
                if (a == 0) continue;

                byte r = (byte)((argb >> 16) & 0xFF);
                byte g = (byte)((argb >> 8) & 0xFF);
                byte b = (byte)(argb & 0xFF);

                for (int i = 0; i < candidates.Count; i++)
                {
                    ChromaKeyCandidate cand = candidates[i];
                    bool match;
                    if (cand.CheckWhite)
                    {
                        // Near-white means bright and nearly grey. (230, 225, 210) has a maximum
                        // of 230, above 220, and a spread of 20, under 30, so it matches.
                        int maxC = Math.Max(r, Math.Max(g, b));
                        int minC = Math.Min(r, Math.Min(g, b));
                        match = maxC > 220 && (maxC - minC) < 30;
                    }
                    else if (cand.CheckChannelDominance)
                    {
                        int targetDom, e1, e2;
                        if (cand.DominantChannel == 0) { targetDom = r; e1 = g; e2 = b; }
                        else if (cand.DominantChannel == 1) { targetDom = g; e1 = r; e2 = b; }
                        else { targetDom = b; e1 = r; e2 = g; }
                        // For green, (40, 200, 50) has a squared distance of 7125, and 200 is
                        // above 55, 65 and 60, so the pixel counts.
                        match = ColorDistSq(r, g, b, cand.R, cand.G, cand.B) < cand.ThresholdSq
                                && targetDom > e1 + cand.DominanceMargin
                                && targetDom > e2 + cand.DominanceMargin
                                && targetDom > cand.MinDominantValue;
                    }
                    else
                    {
                        match = ColorDistSq(r, g, b, cand.R, cand.G, cand.B) < cand.ThresholdSq;
                    }
                    if (match) colorCounts[i]++;
                }
            }

            // Picks the colour that occurs least often in the region. Strict less-than keeps the
            // earlier candidate on ties, so with all counts zero a png yields white and any other
            // image yields green.
            ChromaKeyCandidate bestCandidate = candidates[0];
            int bestCount = colorCounts[0];
            for (int i = 1; i < candidates.Count; i++)
            {
                if (colorCounts[i] < bestCount)
                {
                    bestCount = colorCounts[i];
                    bestCandidate = candidates[i];
                }
            }

            return bestCandidate.HexColor;
        }

        /// <summary>
        /// 颜色距离平方
        /// </summary>
        private static int ColorDistSq(byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
        {
            // The largest possible result is 3 × 255² = 195075, well within int range.
            int dr = r1 - r2;
            int dg = g1 - g2;
            int db = b1 - b2;
            return dr * dr + dg * dg + db * db;
        }

        private WriteableBitmap LoadCropRegionAsWriteableBitmap(int cropX, int cropY, int cropW, int cropH, int maxWidth, int maxHeight)
        {
            try
            {
                BitmapSource imageSource = null;

                // Prefers the in-memory original, then the displayed image, and loads the file
                // from LoadUtils.MakeFilePath only when neither exists. A missing path or file
                // gives null.
                if (_imageBrushValue.ImageFrom != null)
                {
                    imageSource = _imageBrushValue.ImageFrom.ImageOriginal ?? _imageBrushValue.ImageFrom.Image;
                }

                if (imageSource == null)
                {
                    string filePath = LoadUtils.MakeFilePath("image", _imageBrushValue.ImageBrushUrl);
                    if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                        return null;
                    using (FileStream fileStream = System.IO.File.OpenRead(filePath))
                    {
                        BitmapImage bmpImage = new BitmapImage();
                        // CreateOptions None makes the image decode immediately, while the stream
                        // is still open inside the using block.
                        bmpImage.CreateOptions = BitmapCreateOptions.None;
                        bmpImage.SetSource(fileStream);
                        imageSource = bmpImage;
                    }
                }

                // 使用原始图片的全尺寸，确保坐标映射正确
                int fullW = imageSource.PixelWidth;
                int fullH = imageSource.PixelHeight;

                // The crop was clamped only against the stored image size, so it is clamped again
                // against the source's own pixel size.
                cropX = Math.Max(0, Math.Min(cropX, fullW - 1));
                cropY = Math.Max(0, Math.Min(cropY, fullH - 1));
                cropW = Math.Max(1, Math.Min(cropW, fullW - cropX));
                cropH = Math.Max(1, Math.Min(cropH, fullH - cropY));

                // Scales down to fit the limits but never up. A 720 by 180 crop gives min(0.5, 2)
                // = 0.5 and a 360 by 90 bitmap, while a 100 by 100 crop stays 100 by 100.
                double scale = Math.Min((double)maxWidth / cropW, (double)maxHeight / cropH);
                if (scale > 1.0) scale = 1.0;
                int outW = (int)(cropW * scale);
                int outH = (int)(cropH * scale);
                if (outW < 1) outW = 1;
                if (outH < 1) outH = 1;

                WriteableBitmap wb = new WriteableBitmap(outW, outH);

                // 通过临时 Image 在内存中渲染
                Image tempImg = new Image
                {
                    Source = imageSource,
                    Stretch = Stretch.None,
                    Width = fullW,
                    Height = fullH
                };
                // The Image is never added to the visual tree, so it is measured and arranged at
                // full size here to give it a layout before rendering.
                tempImg.Measure(new Size(fullW, fullH));
                tempImg.Arrange(new Rect(0, 0, fullW, fullH));

                // 按裁剪区域偏移渲染
                TransformGroup renderTransform = new TransformGroup();
                // The group applies its transforms in order. The translate moves the crop's
                // top-left to (0, 0), and the scale then shrinks the region from that corner, so
                // it lands at the bitmap's origin.
                renderTransform.Children.Add(new TranslateTransform { X = -cropX, Y = -cropY });
                renderTransform.Children.Add(new ScaleTransform { ScaleX = scale, ScaleY = scale });
                wb.Render(tempImg, renderTransform);
                // Invalidate pushes the rendered content into the bitmap so its Pixels can be
                // read.
                wb.Invalidate();
                return wb;
            }
            catch
            {
                // Any failure while loading or rendering yields null, which the caller turns into
                // "original".
                return null;
            }
        }

        // ===== 文字输入 =====

        private void NewTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows the length against 20; this handler only displays the count and does not cut
            // the text.
            CharCount.Text = NewTextInput.Text.Length + "/20";
            UpdatePlaceholderVisibility();
        }

        private void NewTextInput_GotFocus(object sender, RoutedEventArgs e)
        {
            PlaceholderText.Visibility = Visibility.Collapsed;
        }

        private void NewTextInput_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdatePlaceholderVisibility();
        }

        private void UpdatePlaceholderVisibility()
        {
            PlaceholderText.Visibility = string.IsNullOrEmpty(NewTextInput.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        // ===== 帮助 =====

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the faq path on the server the application was loaded from, through the
            // shell's COM automation object. This requires AutomationFactory to be usable in the
            // current host.
            dynamic wshell = System.Runtime.InteropServices.Automation.AutomationFactory.CreateObject("Shell.Application");
            var host = System.Windows.Application.Current.Host.Source.Host;
            wshell.ShellExecute("http://" + host + "/faq");
        }

        // ===== 取消 / 确认 =====

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is trimmed before the empty check, so whitespace alone is rejected.
            string newText = NewTextInput.Text.Trim();

            if (newText == "")
            {
                MessageBox.Show("请输入新文字");
                NewTextInput.Focus();
                return;
            }

            // The stored image-space size must also be at least 10 by 10. The centred default box
            // alone leaves the width at 0, so it fails here.
            if (SelectionRectWidth < 10 || SelectionRectHeight < 10 || !_isSelected)
            {
                MessageBox.Show("请在上方图片上框选要替换文字的区域（拖动鼠标画框）");
                return;
            }

            // Asks the user to confirm a 2-point charge. Declining hides the loading indicator and
            // leaves the dialog open.
            if (MessageBox.Show("当前操作需2积分，是否支付积分？\r\n会员每天有1次免积分", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                var client = WcfFactory<OrderServiceReference.CheckOrderServiceClient, OrderServiceReference.ICheckOrderService>.CreateServiceClient();
                // Declared before it is assigned so the lambda can refer to itself and unsubscribe
                // on its first call.
                EventHandler<CheckJFOrderAICompletedEventArgs> CheckJFOrderAICompleted = null;
                CheckJFOrderAICompleted = (sender1, e1) =>
                {
                    (sender1 as OrderServiceReference.CheckOrderServiceClient).CheckJFOrderAICompleted -= CheckJFOrderAICompleted;
                    // On a transport error or cancellation, the handler shows a message and
                    // returns early.
                    if (e1.Error != null || e1.Cancelled)
                    {
                        MessageBox.Show("网络连接失败或异常，检测积分失败");
                        return;
                    }
                    if (e1.Result.Contains("成功"))
                    {
                        // A success reply carries the order number after the three-character label
                        // "单号:", and idx + 3 skips that label. A reply without the label stores an
                        // empty order number.
                        int idx = e1.Result.IndexOf("单号:");
                        if (idx != -1)
                        {
                            MainPage.orderno = e1.Result.Substring(idx + 3);
                        }
                        else
                        {
                            MainPage.orderno = "";
                        }
                        // Clears the dialog's content and sets DialogResult to true, which closes
                        // the window so the caller can read the public properties.
                        this.LayoutRoot.Children.Clear();
                        this.DialogResult = true;
                    }
                    else if(e1.Result.Contains("积分不足"))
                    {
                        // An insufficient-points reply opens the payment flow. Any other reply is
                        // shown as-is and the dialog stays open.
                        MessageBox.Show("积分不足，请先充值，会员每天一次免积分");
                        MainPage.Login.OpenJFPayment();
                    }
                    else
                    {
                        MessageBox.Show(e1.Result);
                    }
                    WcfFactory<OrderServiceReference.CheckOrderServiceClient, OrderServiceReference.ICheckOrderService>.SafeClose(client);
                };
                client.CheckJFOrderAICompleted += CheckJFOrderAICompleted;
                // Each request sends a new GUID together with the fixed "ArtText" type.
                client.CheckJFOrderAIAsync(Guid.NewGuid().ToString(), "ArtText");
            }
            else
            {
                Loader.HideLoading();
            }
        }
    }
}

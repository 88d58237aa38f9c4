/*
 * Lets the user mark a rectangle on a scaled preview of an image, type replacement text, and
 * optionally pick a solid key color for removing the background inside that rectangle.
 * SetImageBrushValue must run first. It stores the brush, computes the one scale factor from brush
 * size to preview size, and sizes the preview border and the selection canvas. The canvas mouse
 * and space-key handlers draw or pan the box in canvas pixels. On release, the box is divided by
 * that scale, shifted by the brush translation and clamped into the Selection properties.
 * AnalyzeRegionBackgroundColor later crops that region from the source bitmap and counts matching
 * pixels for each candidate color. The OK handler closes with a true result only when there is
 * text and a large enough box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Browser;

namespace ValriLia
{
    /// <summary>
    /// 修改图片文字局部弹窗 - 人物正面模式
    /// 用于修改图片中局部文字内容，用户需要框选要替换的文字区域
    /// </summary>
    public partial class ModifyImageTextPartialPortraitWindow : FloatableWindow, IModifyImageTextPartial
    {
        // 原图尺寸（逻辑像素）
        public int OriginalImageWidth { get; private set; }
        /// <summary>
        /// Both sizes are ImageWidth and ImageHeight truncated to int. They serve as the clamping
        /// bounds for the Selection values when the mouse is released.
        /// </summary>
        public int OriginalImageHeight { get; private set; }

        // 框选区域
        public int SelectionRectX { get; private set; }
        /// <summary>
        /// SelectionRectX and SelectionRectY include the brush's TranX and TranY offset; SelectionX
        /// and SelectionY are the same corner without it. Width and height are shared by both pairs
        /// and are in logical pixels, not canvas pixels. All stay at zero until the first drag ends
        /// with a box of at least 10 by 10 canvas pixels.
        /// </summary>
        public int SelectionRectY { get; private set; }
        public int SelectionX { get; private set; }
        public int SelectionY { get; private set; }
        public int SelectionRectWidth { get; private set; }
        public int SelectionRectHeight { get; private set; }

        /// <summary>
        /// 用户输入的新文字
        /// </summary>
        public string InputText
        {
            get
            {
                // Falls back to an empty string while the named text box is not yet available.
                return NewTextInput != null ? NewTextInput.Text : string.Empty;
            }
        }

        /// <summary>
        /// 是否抠背景
        /// </summary>
        public bool IsRemoveBackground
        {
            get
            {
                return _isRemoveBackground;
            }
        }

        // 视口缩放比例（逻辑像素 → 视口像素）
        private const double MAX_PREVIEW_WIDTH = 380;  // 视口最大宽度（像素）
        /// <summary>
        /// Both limits feed one Math.Min in SetImageBrushValue, so the preview keeps the brush's
        /// aspect ratio and reaches at least one of the two limits.
        /// </summary>
        private const double MAX_PREVIEW_HEIGHT = 600; // 视口最大高度（像素）
        private ImageBrushValue _imageBrushValue;
        /// <summary>
        /// Set only in SetImageBrushValue. The mouse-release handler divides by it, so that method
        /// must run before any selection is finished.
        /// </summary>
        private double _viewportScale;

        // 选框起始点
        private Point _startPoint;
        /// <summary>
        /// True only between a left press on the canvas and its release; the move and space-key
        /// handlers do nothing outside that window. _isSelected records that a drag has started,
        /// which OK requires.
        /// </summary>
        private bool _isSelecting;
        private bool _isRemoveBackground = false;
        private bool _isSelected = false;

        // 空格拖动选框相关
        private bool _isSpaceHeld;        // 空格是否按下
        private Point _lastMousePoint;    // 最近一次鼠标位置（用于空格结束时同步）
        /// <summary>
        /// The three snapshot values make the panned position always equal the snapshot plus the
        /// total mouse offset, rather than a sum of per-move steps.
        /// </summary>
        private Point _spaceOrigin;       // 空格按下瞬间的鼠标位置
        private double _spaceRectLeft;    // 空格按下瞬间选框 Canvas.Left
        private double _spaceRectTop;     // 空格按下瞬间选框 Canvas.Top

        public ModifyImageTextPartialPortraitWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置图片源
        /// </summary>
        /// <param name="imageBrushValue">图片画笔</param>
        public void SetImageBrushValue(ImageBrushValue imageBrushValue)
        {
            // Kept for later use: the translation in ConvertViewportToOriginal, and the source
            // bitmap and URL in the background analysis.
            _imageBrushValue = imageBrushValue;

            // 获取原图逻辑像素尺寸
            OriginalImageWidth = (int)imageBrushValue.ImageWidth;
            OriginalImageHeight = (int)imageBrushValue.ImageHeight;

            // 计算视口显示缩放：让视口缩放到 MAX_PREVIEW_WIDTH × MAX_PREVIEW_HEIGHT 以内
            double viewportWidth = imageBrushValue.Width;
            double viewportHeight = imageBrushValue.Height;

            // Example: a 760 by 1200 brush gives min(0.5, 0.5) = 0.5 and a 380 by 600 preview. A
            // 400 by 400 brush gives min(0.95, 1.5) = 0.95 and a 380 by 380 preview.
            _viewportScale = Math.Min(MAX_PREVIEW_WIDTH / viewportWidth, MAX_PREVIEW_HEIGHT / viewportHeight);

            // 使用原 ImageBrush 作为预览，拉伸方式设为等比
            ImageBrush previewBrush = imageBrushValue.MyImageBrush;
            // The brush object itself gets Stretch.Uniform, since the variable refers to the same
            // ImageBrush instance rather than a copy.
            previewBrush.Stretch = Stretch.Uniform;

            // 设置预览区域背景为图片
            PreviewBorder.Background = previewBrush;
            PreviewBorder.Width = viewportWidth * _viewportScale;
            PreviewBorder.Height = viewportHeight * _viewportScale;

            // 设置框选Canvas尺寸
            SelectionCanvas.Width = viewportWidth * _viewportScale;
            // The canvas matches the border exactly, so canvas coordinates line up with the shown
            // image and clamping uses the same bounds.
            SelectionCanvas.Height = viewportHeight * _viewportScale;

            // 初始在视口中央显示默认选框
            ShowDefaultSelection();
        }

        /// <summary>
        /// 默认选框：在视口中央展示一个选框
        /// </summary>
        private void ShowDefaultSelection()
        {
            double canvasWidth = SelectionCanvas.Width;
            double canvasHeight = SelectionCanvas.Height;
            // The box is 45% of each dimension and centered. A 380 by 600 canvas gives a 171 by
            // 270 box at (104.5, 165).
            double defaultWidth = canvasWidth * 0.45;
            double defaultHeight = canvasHeight * 0.45;
            double defaultLeft = (canvasWidth - defaultWidth) / 2;
            double defaultTop = (canvasHeight - defaultHeight) / 2;

            Canvas.SetLeft(SelectionRect, defaultLeft);
            Canvas.SetTop(SelectionRect, defaultTop);
            SelectionRect.Width = defaultWidth;
            SelectionRect.Height = defaultHeight;
            SelectionRect.Visibility = Visibility.Visible;
        }

        #region 框选操作

        /// <summary>
        /// 鼠标按下开始绘制选框
        /// </summary>
        private void SelectionCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each press starts a new box at the press point and discards the default or previous
            // box. Capturing the mouse keeps move and up events on the canvas even if the pointer
            // leaves it.
            _startPoint = e.GetPosition(SelectionCanvas);
            _lastMousePoint = _startPoint;
            _isSelecting = true;
            _isSelected = true;
            // Clearing space mode here keeps a pan left over from an earlier drag, whose key
            // release was never seen, from carrying into the new drag.
            _isSpaceHeld = false;
            CanvasHintText.Visibility = Visibility.Collapsed;

            Canvas.SetLeft(SelectionRect, _startPoint.X);
            Canvas.SetTop(SelectionRect, _startPoint.Y);
            SelectionRect.Width = 0;
            SelectionRect.Height = 0;
            SelectionRect.Visibility = Visibility.Visible;

            SelectionCanvas.CaptureMouse();
        }

        /// <summary>
        /// 鼠标移动更新选框大小 / 空格平移选框
        /// </summary>
        private void SelectionCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isSelecting) return;

            Point currentPoint = e.GetPosition(SelectionCanvas);
            _lastMousePoint = currentPoint;

            double canvasWidth = SelectionCanvas.Width;
            double canvasHeight = SelectionCanvas.Height;

            // In space mode the box keeps its size and only moves.
            if (_isSpaceHeld)
            {
                // 空格模式：平移整个选框
                double dx = currentPoint.X - _spaceOrigin.X;
                double dy = currentPoint.Y - _spaceOrigin.Y;

                double newLeft = _spaceRectLeft + dx;
                double newTop = _spaceRectTop + dy;

                // 限制选框不超出画布边界
                double clampedLeft = Math.Max(0, Math.Min(newLeft, canvasWidth - SelectionRect.Width));
                double clampedTop = Math.Max(0, Math.Min(newTop, canvasHeight - SelectionRect.Height));

                Canvas.SetLeft(SelectionRect, clampedLeft);
                Canvas.SetTop(SelectionRect, clampedTop);
            }
            else
            {
                // 正常模式：绘制/调整选框
                double left = Math.Max(0, Math.Min(_startPoint.X, currentPoint.X));
                double top = Math.Max(0, Math.Min(_startPoint.Y, currentPoint.Y));
                double width = Math.Min(canvasWidth - left, Math.Max(_startPoint.X, currentPoint.X) - left);
                double height = Math.Min(canvasHeight - top, Math.Max(_startPoint.Y, currentPoint.Y) - top);

                Canvas.SetLeft(SelectionRect, left);
                Canvas.SetTop(SelectionRect, top);
                SelectionRect.Width = width;
                SelectionRect.Height = height;
            }
        }

        /// <summary>
        /// 鼠标释放结束选框
        /// </summary>
        private void SelectionCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isSelecting = false;
            SelectionCanvas.ReleaseMouseCapture();

            // 检查选框是否太小
            if (SelectionRect.Width < 10 || SelectionRect.Height < 10)
            {
                SelectionRect.Visibility = Visibility.Collapsed;
                return;
            }

            // 计算视口像素 → 原图逻辑像素的坐标映射
            double viewportX = Canvas.GetLeft(SelectionRect) / _viewportScale;
            double viewportY = Canvas.GetTop(SelectionRect) / _viewportScale;
            double viewportWidth = SelectionRect.Width / _viewportScale;
            double viewportHeight = SelectionRect.Height / _viewportScale;
            ConvertViewportToOriginal(viewportX, viewportY, viewportWidth, viewportHeight);


            // 确保选框在原图范围内
            SelectionRectX = Math.Max(0, Math.Min(SelectionRectX, OriginalImageWidth - 1));
            SelectionRectY = Math.Max(0, Math.Min(SelectionRectY, OriginalImageHeight - 1));
            SelectionRectWidth = Math.Max(1, Math.Min(SelectionRectWidth, OriginalImageWidth - SelectionRectX));
            SelectionRectHeight = Math.Max(1, Math.Min(SelectionRectHeight, OriginalImageHeight - SelectionRectY));
        }

        /// <summary>
        /// 视口逻辑坐标 → 原图逻辑坐标
        /// 视口逻辑坐标 + TranX/TranY = 原图逻辑坐标
        /// </summary>
        private void ConvertViewportToOriginal(double vpX, double vpY, double vpW, double vpH)
        {
            // RenderTransform 的平移量
            double transX = _imageBrushValue.TranX;
            double transY = _imageBrushValue.TranY;

            // vpX/Y/W/H 已由调用方除以 _viewportScale，为逻辑像素
            SelectionRectX = (int)Math.Round(vpX + transX);
            SelectionRectY = (int)Math.Round(vpY + transY);
            SelectionX = (int)Math.Round(vpX);
            SelectionY = (int)Math.Round(vpY);
            SelectionRectWidth = (int)Math.Round(vpW);
            SelectionRectHeight = (int)Math.Round(vpH);
        }

        /// <summary>
        /// 空格按下：进入选框平移模式
        /// </summary>
        private void SelectionCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the first space press during an active drag starts panning. Repeated KeyDown
            // events while the key is held fail the _isSpaceHeld check.
            if (e.Key == Key.Space && _isSelecting && !_isSpaceHeld)
            {
                _isSpaceHeld = true;
                // 记录空格按下瞬间的鼠标位置和选框坐标
                _spaceOrigin = _lastMousePoint;
                _spaceRectLeft = Canvas.GetLeft(SelectionRect);
                _spaceRectTop = Canvas.GetTop(SelectionRect);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 空格松开：退出平移模式，同步起始点
        /// </summary>
        private void SelectionCanvas_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && _isSpaceHeld)
            {
                _isSpaceHeld = false;
                // 将起始拖拽点同步为平移后的位置，
                // 松开空格后用户当前看到的鼠标位置不跳动
                double deltaX = _lastMousePoint.X - _spaceOrigin.X;
                double deltaY = _lastMousePoint.Y - _spaceOrigin.Y;
                _startPoint = new Point(_startPoint.X + deltaX, _startPoint.Y + deltaY);
                e.Handled = true;
            }
        }

        #endregion

        #region 抠背景
        /// <summary>
        /// 抠背景操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveBackgroundPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is read only through IsRemoveBackground and by
            // AnalyzeRegionBackgroundColor. The toggle UI just mirrors it.
            _isRemoveBackground = !_isRemoveBackground;
            UpdateRemoveBgToggleUI();
        }

        /// <summary>
        /// 更新 toggle 按钮 UI 状态
        /// </summary>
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
        /// 分析框选区域的背景色，PNG 预览图优先选白色，否则在绿/蓝/洋红/青/白中选匹配像素最少的颜色。
        /// </summary>
        public string AnalyzeRegionBackgroundColor()
        {
            // "original" is the result when the toggle is off, when there is no brush, when the
            // crop fails or when it yields no pixels. The crop is capped at 360 by 360, so at most
            // 129,600 pixels are scored.
            if (!_isRemoveBackground || _imageBrushValue == null) return "original";

            WriteableBitmap wb = LoadCropRegionAsWriteableBitmap(
                SelectionRectX, SelectionRectY, SelectionRectWidth, SelectionRectHeight, 360, 360);
            if (wb == null) return "original";
            int[] pixels = wb.Pixels;
            if (pixels == null || pixels.Length == 0) return "original";

            // 候选抠图色及硬阈值（距离平方）
            List<ChromaKeyCandidate> candidates = new List<ChromaKeyCandidate>
            {
                // 绿候选
                new ChromaKeyCandidate { Name = "green",  R = 0,   G = 255, B = 0,   HexColor = "#00FF00", ThresholdSq = 100000, CheckChannelDominance = true, DominantChannel = 1, MinDominantValue = 60, DominanceMargin = 15 },
                // 蓝候选
                new ChromaKeyCandidate { Name = "blue",   R = 0,   G = 0,   B = 255, HexColor = "#0000FF", ThresholdSq = 100000, CheckChannelDominance = true, DominantChannel = 2, MinDominantValue = 60, DominanceMargin = 15 },
                // 品红候选（精确匹配阈值收紧到 ~80 欧氏距离，防误杀 CG 人物粉边或背景）
                new ChromaKeyCandidate { Name = "magenta", R = 255, G = 0,   B = 255, HexColor = "#FF00FF", ThresholdSq = 6400 },
                // 青候选（收紧阈值）
                new ChromaKeyCandidate { Name = "cyan",   R = 0,   G = 255, B = 255, HexColor = "#00FFFF", ThresholdSq = 6400 },
            };
            
            // 判断是否为 png 预览图
            string imageUrl = _imageBrushValue.ImageBrushUrl ?? "";
            // EndsWith here is case-sensitive, so a URL ending in "PNG" takes the else branch.
            // Where white is placed matters only for ties, because the selection below keeps the
            // first lowest score.
            if (imageUrl.EndsWith("png"))
            {
                // 白色作为第一候选（最优先）
                candidates.Insert(0, new ChromaKeyCandidate { Name = "white",  R = 255, G = 255, B = 255, HexColor = "#FFFFFF", CheckWhite = true });
            }
            else
            {
                // 白色作为最后一候选（最低优先级）
                candidates.Add(new ChromaKeyCandidate { Name = "white",  R = 255, G = 255, B = 255, HexColor = "#FFFFFF", CheckWhite = true });
            }

            int[] scores = new int[candidates.Count];

            // Each Silverlight WriteableBitmap pixel is a packed premultiplied ARGB int. Fully
            // transparent pixels are skipped and never count toward any candidate.
            foreach (int p in pixels)
            {
                byte a = (byte)((p >> 24) & 0xFF);
                if (a == 0) continue;
                byte r = (byte)((p >> 16) & 0xFF);
                byte g = (byte)((p >> 8) & 0xFF);
                byte b = (byte)(p & 0xFF);

                for (int i = 0; i < candidates.Count; i++)
                {
                    var c = candidates[i];
                    bool isM;
                    // White needs the brightest channel above 220 and a spread below 30. Example:
                    // (240,235,225) has a spread of 15 and matches.
                    if (c.CheckWhite)
                    {
                        int maxC = Math.Max(r, Math.Max(g, b));
                        int minC = Math.Min(r, Math.Min(g, b));
                        isM = maxC > 220 && (maxC - minC) < 30;
                    }
                    else if (c.CheckBlack)
                    {
                        int maxC = Math.Max(r, Math.Max(g, b));
                        isM = maxC < 55;
                    }
                    else if (c.CheckChannelDominance)
                    {
                        // DominantChannel picks which channel must exceed the other two by more
                        // than DominanceMargin and also exceed MinDominantValue.
                        int domValue, val1, val2;
                        if (c.DominantChannel == 0) // 红
                        {
                            domValue = r; val1 = g; val2 = b;
                        }
                        else if (c.DominantChannel == 1) // 绿
                        {
                            domValue = g; val1 = r; val2 = b;
                        }
                        else // 蓝 (DominantChannel == 2)
                        {
                            domValue = b; val1 = r; val2 = g;
                        }

                        isM = ColorDistSq(r, g, b, c.R, c.G, c.B) < c.ThresholdSq &&
                                  domValue > val1 + (int)c.DominanceMargin &&
                                  domValue > val2 + (int)c.DominanceMargin &&
                                  domValue > c.MinDominantValue;
                    }
                    else
                    {
                        isM = ColorDistSq(r, g, b, c.R, c.G, c.B) < c.ThresholdSq;
                    }

                    if (isM)
                    {
                        scores[i]++;
                    }
                }
            }

            // 找总匹配像素数最少的候选色（最不可能属于画面主体内容）
            ChromaKeyCandidate best = candidates[0];
            int bestScore = scores[0];
            for (int i = 1; i < candidates.Count; i++)
            {
                if (scores[i] < bestScore)
                {
                    bestScore = scores[i];
                    best = candidates[i];
                }
            }
            return best.HexColor;
        }

        /// <summary>
        /// Each check reads only its own fields: the white check ignores ThresholdSq, and
        /// distance-only candidates ignore the dominance fields.
        /// </summary>
        private struct ChromaKeyCandidate
        {
            public string Name;
            public byte R, G, B;
            public int ThresholdSq;
            public bool CheckChannelDominance;
            public byte DominantChannel; // 0: 红, 1: 绿, 2: 蓝
            public byte MinDominantValue;
            public byte DominanceMargin;
            public bool CheckWhite; // 白色特殊检测
            public bool CheckBlack; // 黑色特殊检测
            public string HexColor;
        }

        /// <summary>
        /// The squared distance needs no square root, and its maximum, 3 × 255² = 195075, fits
        /// easily in an int. A threshold of 100000 equals a distance of about 316.
        /// </summary>
        private static int ColorDistSq(byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
        {
            int dr = r1 - r2;
            int dg = g1 - g2;
            int db = b1 - b2;
            return dr * dr + dg * dg + db * db;
        }



        /// <summary>
        /// 从原图文件/BitmapSource 中按原图逻辑像素裁剪指定区域，并保持比例缩小至最大尺寸作为 WriteableBitmap。
        /// </summary>
        private WriteableBitmap LoadCropRegionAsWriteableBitmap(int cropX, int cropY, int cropW, int cropH, int maxWidth, int maxHeight)
        {
            // Any exception from file access, decoding or rendering returns null, which the caller
            // turns into "original".
            try
            {
                BitmapSource orig = null;
                if (_imageBrushValue.ImageFrom != null)
                {
                    // The source order is ImageOriginal, then Image, then the file at the brush
                    // URL.
                    orig = _imageBrushValue.ImageFrom.ImageOriginal ?? _imageBrushValue.ImageFrom.Image;
                }

                if (orig == null)
                {
                    string filePath = LoadUtils.MakeFilePath("image", _imageBrushValue.ImageBrushUrl);
                    if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath)) return null;
                    using (System.IO.Stream stream = System.IO.File.OpenRead(filePath))
                    {
                        BitmapImage bi = new BitmapImage();
                        // BitmapCreateOptions.None asks for immediate decoding while the stream is
                        // still open, since the using block disposes it right after SetSource.
                        bi.CreateOptions = BitmapCreateOptions.None;
                        bi.SetSource(stream);
                        orig = bi;
                    }
                }

                int origW = orig.PixelWidth;
                int origH = orig.PixelHeight;

                // The crop is clamped again against the bitmap's own pixel size, separately from
                // the logical bounds used on mouse release.
                cropX = Math.Max(0, Math.Min(cropX, origW - 1));
                cropY = Math.Max(0, Math.Min(cropY, origH - 1));
                cropW = Math.Max(1, Math.Min(cropW, origW - cropX));
                cropH = Math.Max(1, Math.Min(cropH, origH - cropY));

                // Example: a 720 by 180 crop gives min(0.5, 2) = 0.5 and a 360 by 90 result. A 100
                // by 50 crop gives 3.6, capped to 1, so regions are never enlarged.
                double cropScale = Math.Min((double)maxWidth / cropW, (double)maxHeight / cropH);
                if (cropScale > 1.0) cropScale = 1.0;

                int dstW = (int)(cropW * cropScale);
                int dstH = (int)(cropH * cropScale);
                if (dstW < 1) dstW = 1;
                if (dstH < 1) dstH = 1;

                WriteableBitmap result = new WriteableBitmap(dstW, dstH);

                // The element is not in the visual tree, so Measure and Arrange give it a layout
                // size before WriteableBitmap.Render draws it.
                Image paintImg = new Image
                {
                    Source = orig,
                    Stretch = Stretch.None,
                    Width = origW,
                    Height = origH
                };
                paintImg.Measure(new Size(origW, origH));
                paintImg.Arrange(new Rect(0, 0, origW, origH));

                // Shifting the image by -cropX and -cropY puts the crop corner at the bitmap's
                // origin, and scaling by cropScale fits the whole crop into dstW x dstH.
                result.Render(paintImg, new MatrixTransform
                {
                    Matrix = new Matrix(cropScale, 0, 0, cropScale, -cropX * cropScale, -cropY * cropScale)
                });
                // Invalidate makes the rendered content show up in Pixels, which the color
                // analysis reads.
                result.Invalidate();

                return result;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region 文字输入

        private void NewTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The counter shows the raw length against 20, including spaces that OK later trims.
            int currentCount = NewTextInput.Text.Length;
            CharCount.Text = currentCount.ToString() + "/20";
            UpdatePlaceholderVisibility();
        }

        /// <summary>
        /// The placeholder hides on focus, returns on blur only if the box is empty, and
        /// TextChanged keeps it in sync when text is set by code.
        /// </summary>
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

        #endregion

        #region 帮助和按钮

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // AutomationFactory can create COM objects only where automation is available, such as
            // an elevated-trust out-of-browser app; elsewhere CreateObject throws. The page opened
            // is /faq on the host that served the application.
            dynamic shell = System.Runtime.InteropServices.Automation.AutomationFactory.CreateObject("Shell.Application");
            string host = Application.Current.Host.Source.Host;
            shell.ShellExecute("http://" + host + "/faq");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Trimming is used only for this emptiness check; InputText still returns the
            // untrimmed text.
            string inputText = NewTextInput.Text.Trim();
            if (inputText == "")
            {
                MessageBox.Show("请输入新文字");
                NewTextInput.Focus();
                return;
            }
            // Width and height here are logical pixels, while the 10-pixel check on release uses
            // canvas pixels. _isSelected rejects the default box that was never dragged.
            if ((SelectionRectWidth < 10 || SelectionRectHeight < 10 || !_isSelected))
            {
                MessageBox.Show("请在左侧图片上框选要替换文字的区域（拖动鼠标画框）");
                return;
            }

            // The window's content is emptied before DialogResult true closes the window.
            LayoutRoot.Children.Clear();
            this.DialogResult = true;
        }

        #endregion
    }
}

/*
 * Dialog that collects a replacement text and a background-removal choice for an image, then
 * charges points through an order service before closing. The caller supplies the image either as
 * a path through SetSelectedImageFileName or as bytes through SetImageBytes, and bytes take
 * precedence when the image is analysed. On OK, if removal is on, a copy of the image no larger
 * than 360 pixels is scanned, and the key colour with the fewest matching pixels becomes
 * SelectedBackgroundColor; otherwise the value stays "original". Only a successful order reply
 * sets MainPage.orderno and closes the dialog with DialogResult true. The static remove_color_key
 * makes pixels near a given key colour transparent, in place.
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
using System.IO;

using System.Windows.Resources;


namespace ValriLia
{
    public partial class ModifyImageTextWindow2 : FloatableWindow
    {
        /// <summary>
        /// Holds the path set by SetSelectedImageFileName, or "screenshot.jpg" after SetImageBytes.
        /// </summary>
        public string SelectedImageFileName
        {
            get
            {
                return _selectedImageFileName;
            }
        }

        /// <summary>
        /// Returns the raw, untrimmed text, or an empty string while the named text box does not
        /// exist yet.
        /// </summary>
        public string InputText
        {
            get
            {
                if (NewTextInput == null)
                {
                    return string.Empty;
                }
                else
                {
                    return NewTextInput.Text;
                }
            }
        }

        string _selectedImageFileName;
        /// <summary>
        /// When non-null, image analysis reads these bytes instead of the file at
        /// _selectedImageFileName.
        /// </summary>
        byte[] _imageBytes;
        /// <summary>
        /// Holds either "original" or a "#RRGGBB" key chosen on OK; if the analysis throws, it
        /// keeps its previous value.
        /// </summary>
        public string SelectedBackgroundColor
        {
            get
            {
                return SelectedColor;
            }
        }
        private int _previousSelectedIndex;
        string SelectedColor = "original";
        Color _customColor = Colors.White;
        /// <summary>
        /// False until a name ending in ".png" is set or the panel is clicked; it is read through
        /// IsRemoveBackground and by the colour analysis.
        /// </summary>
        private bool _isRemoveBackground;

        public ModifyImageTextWindow2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the path and, only for names ending in lower-case ".png", turns removal on and
        /// draws the toggle in its on state; other names leave the flag as it was.
        /// </summary>
        public void SetSelectedImageFileName(string fileName)
        {
            _selectedImageFileName = fileName;
            if (fileName.EndsWith(".png"))
            {
                // 默认开启去除背景
                _isRemoveBackground = true;
                // Same track brush, knob colour, alignment and margin as the on branch of
                // RemoveBackgroundPanel_MouseLeftButtonDown, so both places must change together.
                RemoveBgToggle.Background = (System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 51, 0));
                RemoveBgToggleKnob.Fill = (System.Windows.Media.Brush)new System.Windows.Media.SolidColorBrush(Colors.White);
                RemoveBgToggleKnob.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                RemoveBgToggleKnob.Margin = new Thickness(0, 0, 3, 5);

            }
        }
        /// <summary>
        /// Supplies in-memory image data and overwrites the name with "screenshot.jpg", so the
        /// analysis loads from the bytes and treats the image as non-PNG, with the white candidate
        /// checked last. Removal is not switched on here.
        /// </summary>
        public void SetImageBytes(byte[] bytes)
        {
            _imageBytes = bytes;
            _selectedImageFileName = "screenshot.jpg";
        }

        private bool IsImageFile(string extension)
        {
            string[] extensions = { ".jpg", ".jpeg", ".png" };
            return Array.IndexOf(extensions, extension.ToLower()) != -1;
        }


        private void NewTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            int charCount = NewTextInput.Text.Length;
            // Shows the current length against a fixed 20; nothing in this method limits the
            // length.
            CharCount.Text = charCount + "/20";
            // 更新占位符可见性（有输入时隐藏）
            UpdatePlaceholderVisibility();
        }

        private void NewTextInput_GotFocus(object sender, RoutedEventArgs e)
        {
            // 选中时隐藏占位符
            PlaceholderText.Visibility = Visibility.Collapsed;
        }

        private void NewTextInput_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdatePlaceholderVisibility();
        }

        private void UpdatePlaceholderVisibility()
        {
            if (NewTextInput == null || PlaceholderText == null) return;
            PlaceholderText.Visibility = string.IsNullOrEmpty(NewTextInput.Text)
                ? Visibility.Visible : Visibility.Collapsed;
        }
        
        public bool IsRemoveBackground
        {
            get { return _isRemoveBackground; }
        }

        /// <summary>
        /// Flips the flag and repaints the toggle: on draws an orange track with a white knob at
        /// the right, off draws a grey track with a grey knob at the left.
        /// </summary>
        private void RemoveBackgroundPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isRemoveBackground = !_isRemoveBackground;
            if (_isRemoveBackground)
            {
                RemoveBgToggle.Background = (System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 51, 0));
                RemoveBgToggleKnob.Fill = (System.Windows.Media.Brush)new System.Windows.Media.SolidColorBrush(Colors.White);
                RemoveBgToggleKnob.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                RemoveBgToggleKnob.Margin = new Thickness(0, 0, 3, 5);
            }
            else
            {
                RemoveBgToggle.Background = (System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 68, 68, 68));
                RemoveBgToggleKnob.Fill = (System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 136, 136, 136));
                RemoveBgToggleKnob.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                RemoveBgToggleKnob.Margin = new Thickness(3, 0, 0, 5);
            }
        }

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // Late-bound COM object; Silverlight allows AutomationFactory only in elevated-trust
            // out-of-browser mode.
            dynamic shell = System.Runtime.InteropServices.Automation.AutomationFactory.CreateObject("Shell.Application");
            string hostOnly = Application.Current.Host.Source.Host;      // 只拿主机名
            // Opens the faq page on the host that served the application; only the host name is
            // used, so any port or path of the source URI is dropped.
            shell.ShellExecute("http://" + hostOnly + "/faq");
    
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Steps run in this order: reject blank text, pick the key colour, ask for payment
        /// confirmation, then call the order service asynchronously. The dialog closes only from
        /// the service callback, on success.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string fangzheng = NewTextInput.Text.Trim();
            if (fangzheng == "")
            {
                MessageBox.Show("请输入新文字");
                NewTextInput.Focus();
                return;
            }

            // 分析抠图颜色
            try
            {
                // Runs before the payment prompt, so SelectedColor is already set when the
                // callback closes the dialog; an exception leaves SelectedColor unchanged.
                SelectedColor = AnalyzeAndReportChromaKeyColors();
            }
            catch (Exception)
            {
                // 颜色分析失败不影响主流程，使用原图
            }

            if (MessageBox.Show("当前操作需2积分，是否支付积分？\r\n会员每天有1次免积分", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Each OK creates a new client, and the handler below is attached to this instance
                // only.
                OrderServiceReference.CheckOrderServiceClient proxy = WcfFactory<OrderServiceReference.CheckOrderServiceClient, OrderServiceReference.ICheckOrderService>.CreateServiceClient();
                EventHandler<OrderServiceReference.CheckJFOrderAICompletedEventArgs> completedHandler = null;
                // Unsubscribes itself on its first call, so it runs once per request.
                completedHandler = delegate (object sender1, OrderServiceReference.CheckJFOrderAICompletedEventArgs e1)
                {
                    (sender1 as OrderServiceReference.CheckOrderServiceClient).CheckJFOrderAICompleted -= completedHandler;
                    // On a network error or cancellation it reports the failure and leaves the
                    // dialog open.
                    if ((e1.Error != null) || e1.Cancelled)
                    {
                        MessageBox.Show("网络连接失败或异常，检测积分失败");
                        return;
                    }
                    // Any reply that contains the success word counts as success, and the order
                    // number is taken from the text after "单号:".
                    if (e1.Result.Contains("成功"))
                    {
                        // 提取订单号
                        int idx = e1.Result.IndexOf("单号:");
                        if (idx != -1)
                        {
                            // Skips the three characters of "单号:"; for example, "成功,单号:A123" gives
                            // "A123", with no trimming.
                            MainPage.orderno = e1.Result.Substring(idx + 3);
                        }
                        else
                        {
                            MainPage.orderno = "";
                        }
                        // Empties the window's content before closing it with DialogResult true.
                        LayoutRoot.Children.Clear();
                        this.DialogResult = true;
                    }
                    else if (e1.Result.Contains("积分不足"))
                    {
                        MessageBox.Show("积分不足，请先充值，会员每天一次免积分");
                        // Opens the points top-up while the dialog stays open, so the user can try
                        // again.
                        MainPage.Login.OpenJFPayment();
                    }
                    else
                    {
                        MessageBox.Show(e1.Result);
                    }
                    // Reached by the success, insufficient-points and other-message paths.
                    WcfFactory<OrderServiceReference.CheckOrderServiceClient, OrderServiceReference.ICheckOrderService>.SafeClose(proxy);
                };
                proxy.CheckJFOrderAICompleted += completedHandler;
                proxy.CheckJFOrderAIAsync(System.Guid.NewGuid().ToString(), "ArtText");
            }
            else
            {
                // Cancelling the payment only hides the loading indicator; the dialog stays open.
                Loader.HideLoading();
            }

        }
        /// <summary>
        /// 分析当前输入图片中彩色/白色像素的分布，选出图中出现最少的颜色作为抠图色
        /// 使用 WriteableBitmap 像素数据在内存中分析
        /// </summary>
        private string AnalyzeAndReportChromaKeyColors()
        {
            // With removal off, no image is analysed and the result is "original"; a missing
            // image, an unreadable path or empty pixel data below give the same result.
            if (!IsRemoveBackground)
            {
                return "original";
            }

            WriteableBitmap wb;
            // Bytes win over the path when both are set.
            if (_imageBytes != null)
                wb = LoadImageAsWriteableBitmap(_imageBytes);
            else
                wb = LoadImageAsWriteableBitmap(_selectedImageFileName);
            if (wb == null) return "original";
            // Silverlight stores one int per pixel as premultiplied ARGB with alpha in the top
            // byte, and the shifts below unpack it.
            int[] pixels = wb.Pixels;
            if (pixels == null || pixels.Length == 0) return "original";

            // ThresholdSq is a squared RGB distance: 100000 allows about 316 units from pure green
            // or blue, 6400 only 80 units from magenta or cyan. Green and blue also need their
            // channel above 60 and more than 15 over each of the other channels.
            var candidates = new List<ChromaKeyCandidate>
            {
                new ChromaKeyCandidate { Name = "green",   R=  0, G=255, B=  0, HexColor = "#00FF00", ThresholdSq = 100000, CheckChannelDominance = true, DominantChannel = 1, MinDominantValue = 60, DominanceMargin = 15 },
                new ChromaKeyCandidate { Name = "blue",    R=  0, G=  0, B=255, HexColor = "#0000FF", ThresholdSq = 100000, CheckChannelDominance = true, DominantChannel = 2, MinDominantValue = 60, DominanceMargin = 15 },
                new ChromaKeyCandidate { Name = "magenta", R=255, G=  0, B=255, HexColor = "#FF00FF", ThresholdSq =   6400 },
                new ChromaKeyCandidate { Name = "cyan",    R=  0, G=255, B=255, HexColor = "#00FFFF", ThresholdSq =   6400 }
            };
            // Placement matters because ties keep the earlier candidate: if every count is equal,
            // a PNG gets white and any other name gets green. The test is case-sensitive and has
            // no dot.
            if (_selectedImageFileName.EndsWith("png"))
            {
                candidates.Insert(0, new ChromaKeyCandidate { Name = "white", R = 255, G = 255, B = 255, HexColor = "#FFFFFF", CheckWhite = true });
            }
            else
            {
                candidates.Add(new ChromaKeyCandidate { Name = "white", R = 255, G = 255, B = 255, HexColor = "#FFFFFF", CheckWhite = true });
            }

            int[] counts = new int[candidates.Count];
            int opaqueCount = 0;

            // Each opaque pixel is tested against every candidate, so one pixel can count for
            // several candidates; fully transparent pixels count for none.
            foreach (int px in pixels)
            {
                byte a = (byte)(px >> 24);
                if (a == 0) continue;// 跳过透明像素
                opaqueCount++;
                byte r = (byte)(px >> 16);
                byte g = (byte)(px >> 8);
                byte b = (byte)px;

                for (int c = 0; c < candidates.Count; c++)
                {
                    var cand = candidates[c];
                    bool match;
                    // White means bright and nearly grey: (230, 225, 210) has max 230 > 220 and
                    // spread 20 < 30, so it matches; (250, 200, 200) has spread 50 and does not.
                    if (cand.CheckWhite)
                    {
                        int maxC = Math.Max(r, Math.Max(g, b));
                        int minC = Math.Min(r, Math.Min(g, b));
                        match = maxC > 220 && (maxC - minC) < 30;
                    }
                    else if (cand.CheckBlack)
                    {
                        int maxC = Math.Max(r, Math.Max(g, b));
                        match = maxC < 55;
                    }
                    else if (cand.CheckChannelDominance)
                    {
                        byte domVal, other1, other2;
                        if (cand.DominantChannel == 0) { domVal = r; other1 = g; other2 = b; }
                        else if (cand.DominantChannel == 1) { domVal = g; other1 = r; other2 = b; }
                        else { domVal = b; other1 = r; other2 = g; }
                        // Example for green: (30, 200, 40) is 900 + 3025 + 1600 = 5525 from (0,
                        // 255, 0), and g = 200 is above 60 and more than 15 over both r and b, so
                        // it counts.
                        match = ColorDistSq(r, g, b, cand.R, cand.G, cand.B) < cand.ThresholdSq
                            && domVal > other1 + cand.DominanceMargin
                            && domVal > other2 + cand.DominanceMargin
                            && domVal > cand.MinDominantValue;
                    }
                    else
                    {
                        match = ColorDistSq(r, g, b, cand.R, cand.G, cand.B) < cand.ThresholdSq;
                    }
                    if (match) counts[c]++;
                }
            }

            // The strict < keeps the first of equal counts, so list order decides ties.
            int minCount = counts[0];
            var selected = candidates[0];
            for (int i = 1; i < candidates.Count; i++)
            {
                if (counts[i] < minCount)
                {
                    minCount = counts[i];
                    selected = candidates[i];
                }
            }

            // Returned with a leading '#', which remove_color_key strips.
            return selected.HexColor;
        }

        /// <summary>
        /// Squared Euclidean RGB distance, from 0 up to 195075 (three times 255 squared), so it
        /// fits an int and needs no square root.
        /// </summary>
        static int ColorDistSq(byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
        {
            int dr = r1 - r2, dg = g1 - g2, db = b1 - b2;
            return dr * dr + dg * dg + db * db;
        }

        /// <summary>
        /// One candidate key colour and the rule used to count its pixels: CheckWhite, then
        /// CheckBlack, then CheckChannelDominance are tried in that order, and otherwise the plain
        /// distance must be under ThresholdSq.
        /// </summary>
        struct ChromaKeyCandidate
        {
            public string Name;
            public byte R, G, B;
            public int ThresholdSq;
            public bool CheckChannelDominance;
            public byte DominantChannel;       // 0=R, 1=G, 2=B
            public byte MinDominantValue;
            public byte DominanceMargin;
            public bool CheckWhite;
            public bool CheckBlack;
            public string HexColor;
        }

        /// <summary>用 byte[] 加载并缩略图为 WriteableBitmap（内存分析用）</summary>
        static WriteableBitmap LoadImageAsWriteableBitmap(byte[] bytes, int maxWidth = 360, int maxHeight = 360)
        {
            if (bytes == null || bytes.Length == 0) return null;
            using (var ms = new System.IO.MemoryStream(bytes))
            {
                var source = new System.Windows.Media.Imaging.BitmapImage();
                // None turns off delayed creation, so PixelWidth and PixelHeight are available
                // right after SetSource.
                source.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
                source.SetSource(ms);

                // Fits the image inside maxWidth × maxHeight while keeping the aspect ratio and
                // never enlarging it: 1080×720 gives scale min(0.333, 0.5), so 360×240; 200×100
                // stays 200×100.
                double scale = Math.Min((double)maxWidth / source.PixelWidth,
                                         (double)maxHeight / source.PixelHeight);
                if (scale > 1.0) scale = 1.0;
                int newW = (int)(source.PixelWidth * scale);
                int newH = (int)(source.PixelHeight * scale);
                // A very thin image can truncate to 0, so each side is clamped to at least one
                // pixel for WriteableBitmap.
                if (newW < 1) newW = 1;
                if (newH < 1) newH = 1;

                WriteableBitmap wb = new WriteableBitmap(newW, newH);
                // Stretch.Fill at an explicit size draws the whole image into newW×newH, and
                // Measure and Arrange give the detached Image a layout size before Render.
                Image img = new Image() { Source = source, Stretch = Stretch.Fill, Width = newW, Height = newH };
                img.Measure(new Size(newW, newH));
                img.Arrange(new Rect(0, 0, newW, newH));
                wb.Render(img, null);
                // Invalidate makes the rendered content available through Pixels.
                wb.Invalidate();
                return wb;
            }
        }

        /// <summary>从文件路径加载并缩略图为 WriteableBitmap</summary>
        static WriteableBitmap LoadImageAsWriteableBitmap(string filePath, int maxWidth = 360, int maxHeight = 360)
        {
            // Returns null for an empty or missing path, which the analysis turns into "original".
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath)) return null;
            using (var fs = System.IO.File.OpenRead(filePath))
            {
                var source = new System.Windows.Media.Imaging.BitmapImage();
                source.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
                source.SetSource(fs);

                // Same fit-and-render steps as the byte overload.
                double scale = Math.Min((double)maxWidth / source.PixelWidth,
                                         (double)maxHeight / source.PixelHeight);
                if (scale > 1.0) scale = 1.0;
                int newW = (int)(source.PixelWidth * scale);
                int newH = (int)(source.PixelHeight * scale);
                if (newW < 1) newW = 1;
                if (newH < 1) newH = 1;

                WriteableBitmap wb = new WriteableBitmap(newW, newH);
                Image img = new Image() { Source = source, Stretch = Stretch.Fill, Width = newW, Height = newH };
                img.Measure(new Size(newW, newH));
                img.Arrange(new Rect(0, 0, newW, newH));
                wb.Render(img, null);
                wb.Invalidate();
                return wb;
            }
        }

        /// <summary>
        /// Makes three passes over wb.Pixels and changes the same bitmap: clear pixels that match
        /// the key, fade pixels at a middle distance from a non-white key, then clear faint
        /// leftovers. removedPixels marks first-pass pixels so the last pass skips them.
        /// </summary>
        public static   WriteableBitmap remove_color_key(WriteableBitmap wb, string hexColor)
        {
        
            int[] pixels = wb.Pixels;
            int wbWidth = wb.PixelWidth;
            int wbHeight = wb.PixelHeight;
            int totalPixels = wbWidth * wbHeight;

            // 解析抠图色
            hexColor = (hexColor ?? "").TrimStart('#');
            // Anything other than six hex digits after an optional '#', null included, falls back
            // to white; for example, "#00ff00" parses to 0, 255, 0 with key "00FF00".
            if (!System.Text.RegularExpressions.Regex.IsMatch(hexColor, "^[0-9a-fA-F]{6}$"))
                hexColor = "FFFFFF";
            byte kr = Convert.ToByte(hexColor.Substring(0, 2), 16);
            byte kg = Convert.ToByte(hexColor.Substring(2, 2), 16);
            byte kb = Convert.ToByte(hexColor.Substring(4, 2), 16);
            string key = hexColor.ToUpper();
            bool[] removedPixels = new bool[totalPixels];

            // 第一遍：精确匹配主抠图色 → 彻底去除
            for (int i = 0; i < totalPixels; i++)
            {
                int px = pixels[i];
                byte a = (byte)(px >> 24);
                if (a == 0) continue;
                byte r = (byte)(px >> 16);
                byte g = (byte)(px >> 8);
                byte b = (byte)px;

                bool exactMatch;
                // The match rule depends on the key string, not only on its RGB: these exact keys
                // get special rules, and every other key uses a plain distance under 6400, that is
                // 80 units.
                if (key == "FFFFFF")
                {
                    int maxC = Math.Max(r, Math.Max(g, b));
                    int minC = Math.Min(r, Math.Min(g, b));
                    exactMatch = maxC > 220 && (maxC - minC) < 30;  // 纯近白色
                }
                else if (key == "000000" || key == "212121")
                {
                    int maxC = Math.Max(r, Math.Max(g, b));
                    exactMatch = maxC < 55;     // 纯近黑色（绝不影响红/橙/蓝/紫文字）
                }
                else
                {
                    int d = ColorDistSq(r, g, b, kr, kg, kb);
                    // Green and blue keys, such as 00C853, also require channel dominance; (30,
                    // 200, 40) against 00FF00 is 5525 < 10000 and green-dominant, so it is
                    // cleared.
                    if (key == "00FF00" || key == "00C853")
                        exactMatch = d < 10000 && g > r + 15 && g > b + 15 && g > 60;  // 强绿主导，增强绿匹配
                    else if (key == "0000FF" || key == "2979FF")
                        exactMatch = d < 10000 && b > r + 15 && b > g + 15 && b > 60;  // 强蓝主导
                    else
                        exactMatch = d < 6400;
                }
                if (exactMatch)
                {
                    removedPixels[i] = true;
                    pixels[i] = 0;
                }
            }

            // 第二遍：对非白色键，做背景色淡淡吸收（数值逐像素计算，避免额外数组占内存）
            if (key != "FFFFFF")
            {
                int thrSoftStart;
                int thrSoftEnd;
                if (key == "000000" || key == "212121")
                {
                    thrSoftStart = 4900;
                    thrSoftEnd = 14400;
                }
                else
                {
                    thrSoftStart = 2500;   // 只做微淡吸收，绝不伤文字
                    thrSoftEnd = 10000;
                }
                // A pixel whose squared distance is in (start, end] keeps alpha times t = (d -
                // start) / (end - start). For a green key, d = 6250 gives t = 0.5, so alpha 255
                // becomes 127. Pixels at or below start, or beyond end, are left as they are.
                float soft = thrSoftEnd - thrSoftStart;

                for (int i = 0; i < totalPixels; i++)
                {
                    int px = pixels[i];
                    byte a = (byte)(px >> 24);
                    if (a == 0) continue;
                    byte r = (byte)(px >> 16);
                    byte g = (byte)(px >> 8);
                    byte b = (byte)px;
                    int d = ColorDistSq(r, g, b, kr, kg, kb);
                    if (d > thrSoftStart && d <= thrSoftEnd)
                    {
                        float t = (d - thrSoftStart) / soft;
                        byte newA = (byte)(a * t);
                        // The colour channels are scaled with alpha, as the pixels are premultiplied.
                        pixels[i] = (newA << 24) | ((byte)(r * t) << 16) | ((byte)(g * t) << 8) | (byte)(b * t);
                    }
                }
            }

            // 第三遍：清理边缘残留（跳过第一遍已去除的像素）
            for (int i = 0; i < totalPixels; i++)
            {
                // First-pass pixels are already zero, and the flag skips them without unpacking.
                if (removedPixels[i]) continue;
                int px = pixels[i];
                byte a = (byte)(px >> 24);
                if (a == 0) continue;

                // 几乎透明的像素直接去除；半透明且接近抠图色的像素也去除
                if (a < 8) { pixels[i] = 0; continue; }
                // Pixels with alpha from 8 to 59 that lie within 80 units (6400 squared) of the
                // key are cleared; more opaque pixels are kept whatever their colour.
                if (a < 60)
                {
                    byte r = (byte)(px >> 16);
                    byte g = (byte)(px >> 8);
                    byte b = (byte)px;
                    int d = ColorDistSq(r, g, b, kr, kg, kb);
                    if (d < 6400) { pixels[i] = 0; continue; }
                }
            }

            // Refreshes the bitmap after the in-place edits; the returned bitmap is the same
            // instance as wb.
            wb.Invalidate();
            return wb;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ValriLia.Gif;
using ValriLia.OrderServiceReference;
using ValriLia.Web;
using ValriLia.LoginUI;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ValriLia
{
    /// <summary>
    /// The page's shared state: the view model, the adorner and login control every window reaches through MainPage,
    /// the grid and ruler settings, the export limits, and the navigator window that shows where the view is on a
    /// page larger than the work area.
    /// </summary>
    public partial class MainPage
    {
        #region shared with the other windows

        public static MoldViewModel viewModel;
        public static Adorner adorner;
        public static LoginStatus Login;
        public static MainPage Current;
        /// <summary>The order number of the last paid export; "" when there is none to refund.</summary>
        public static string orderno = "";

        /// <summary>The temp folder of exports (resourcePath\mett\), the prefix of the files ffmpeg reads and writes.</summary>
        public static string mettshort
        {
            get { return LoadUtils.MakeFilePath("mett", ""); }
        }

        /// <summary>Set once the page has loaded for the first time; a page shown again skips the start work.</summary>
        static bool isreloaded;

        #endregion

        #region limits

        /// <summary>Side of the tiles, and height of the bands, a large layer is rendered in.</summary>
        const int TILING_SIZE = 512;
        /// <summary>Entries kept by the text measure cache.</summary>
        public const int MeasureCacheMaxCount = 100;
        /// <summary>Height of the strips a page is rendered in.</summary>
        const int ROW_SPLIT_HEIGHT = 512;
        /// <summary>Largest side of the area a layer is rendered in for the PSD, tile by tile.</summary>
        const int MAX_TILED_BITMAP_SIZE = 10000;
        /// <summary>Pages above this many pixels get a white composite in the PSD instead of a rendered one.</summary>
        const long MAX_COMPOSITE_PIXELS = 100000000L;
        /// <summary>A PSD layer above this many pixels is followed by a collection.</summary>
        const long TILING_PIXEL_THRESHOLD = 4096L * 4096L;
        static readonly byte[] EmptyBytes = new byte[0];
        /// <summary>Longest command line handed to one cmd /c call.</summary>
        int blocksize = 8000;
        int perspilitpixel = ROW_SPLIT_HEIGHT;

        #endregion

        #region grid and rulers

        bool showGrid = Config.showGrid;
        bool showRef = true;
        double maskOpacity = Config.maskOpacity;
        string gridDW = Config.gridDW;
        double gridWidth = Config.gridWidth;
        double gridChildNum = Config.gridChildNum;
        internal string dw = Config.dw;
        Color backcolor = Colors.White;

        ReferLine rl;
        double r1position;
        bool creatingRef;
        Orientation refdirection = Orientation.Horizontal;

        #endregion

        #region view state

        FileInfo openingfile;
        string htmlurl = "";
        bool isclickonce;
        DateTime _lastClickTime = DateTime.MinValue;
        bool enabletooltip = true;
        bool hasettooltip;
        bool isloadclasserr;
        bool isPaperlayoutChanged;
        string usersetsting = "";
        double usedscale = 100;
        int itemscount;
        int hasloadedcount;
        int selectedPaperIndex;

        bool isDragging;
        Point ptDragCtrlStart;
        Point ptMousePrevious;
        Point itemmovefrom;
        Point rectstartpoint;
        Point rectendpoint;
        Point selectrectstartpoint;
        Point currentshowpointer;
        double minpagewidth;
        double minpageheight;

        bool isScreenshotting;
        Point screenshotStartPaper;
        Point screenshotStartMask;

        #endregion

        #region export state

        MediaFrameParas Mediaframeparas;
        List<MediaFrameParas> ChildMediaframeparass;
        List<string> cropedmedia = new List<string>();
        bool ismainpaper = true;
        double rotateangle;
        Rect LayerRect;
        string mediaformat;
        string mediafirstpaperico = "";
        List<string> mediaparaBlocks;
        List<string> mediaparaBlocks1;
        int mediafps = 24;
        bool mediaismorecolor;

        static readonly Dictionary<string, Size> measureStringCache = new Dictionary<string, Size>();
        static readonly Dictionary<Type, System.Runtime.Serialization.Json.DataContractJsonSerializer> pdfSigSerializers = new Dictionary<Type, System.Runtime.Serialization.Json.DataContractJsonSerializer>();
        /// <summary>Pictures shipped inside the program: image name to resource path.</summary>
        static readonly Dictionary<string, string> embeddedImageMap = new Dictionary<string, string>();
        /// <summary>Font families that are always written to PDF as outlines.</summary>
        static readonly List<string> hk = new List<string>();

        #endregion

        #region navigator

        private FloatableWindow daohanborder;
        private Canvas daohanContainer = new Canvas();
        private Rectangle showArea = new Rectangle()
        {
            Fill = new SolidColorBrush(Colors.White),
            Opacity = 0.5,
            StrokeThickness = 1,
            Stroke = new SolidColorBrush(Colors.Blue)
        };
        double daohanscale = 0.1;
        bool isinitdaohan;
        bool isshouareachanging;

        /// <summary>Builds the navigator window: the page thumbnail with the rectangle of the visible area on it.</summary>
        private void InitPaper()
        {
            daohanborder = new FloatableWindow()
            {
                Width = 150,
                Height = 165,
                HasCloseButton = false,
                IsResizable = false,
                Title = "导航器",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            };
            daohanborder.FontFamily = FontFamily;
            daohanContainer.Children.Add(showArea);
            showArea.MouseLeftButtonDown += new MouseButtonEventHandler(showArea_MouseLeftButtonDown);
            showArea.MouseLeftButtonUp += new MouseButtonEventHandler(showArea_MouseLeftButtonUp);
            showArea.Cursor = Cursors.Hand;
            daohanborder.Content = daohanContainer;
            daohanborder.Closed += new EventHandler(daohanborder_Closed);
            daohanborder.Loaded += new RoutedEventHandler(daohanborder_Loaded);
        }

        private void daohanborder_Loaded(object sender, RoutedEventArgs e)
        {
            // The thumbnail is taken when the window opens, so it shows the page as it is now.
            catchscaleImage(true);
        }

        private void daohanborder_Closed(object sender, EventArgs e)
        {
            isshouareachanging = false;
            showArea.MouseMove -= new MouseEventHandler(showArea_MouseMove);
        }

        private void showArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = true;
            showArea.MouseMove += new MouseEventHandler(showArea_MouseMove);
            showArea.CaptureMouse();
            currentshowpointer = e.GetPosition(null);
        }

        private void showArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = false;
            showArea.MouseMove -= new MouseEventHandler(showArea_MouseMove);
            showArea.ReleaseMouseCapture();
        }

        private void showArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isshouareachanging)
                return;
            double newTop = e.GetPosition(null).Y - currentshowpointer.Y + Canvas.GetTop(showArea);
            double newLeft = e.GetPosition(null).X - currentshowpointer.X + Canvas.GetLeft(showArea);
            movedaohanarea(newTop, newLeft);
            currentshowpointer = e.GetPosition(null);
        }

        /// <summary>Keeps the rectangle inside the thumbnail and moves the page the other way, at the inverse scale.</summary>
        private void movedaohanarea(double newTop, double newLeft)
        {
            newTop = Math.Max(0, Math.Min(newTop, daohanContainer.Height - showArea.Height));
            newLeft = Math.Max(0, Math.Min(newLeft, daohanContainer.Width - showArea.Width));
            showArea.SetValue(Canvas.TopProperty, newTop);
            showArea.SetValue(Canvas.LeftProperty, newLeft);
            pageRoot.SetValue(Canvas.TopProperty, -newTop / daohanscale);
            pageRoot.SetValue(Canvas.LeftProperty, -newLeft / daohanscale);
        }

        /// <summary>Puts the navigator's rectangle where the page's offset says the view is.</summary>
        private void Updatesclacanvasleftanddtop()
        {
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 && pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                    daohanborder.Close();
                return;
            }
            showArea.SetValue(Canvas.TopProperty, -Canvas.GetTop(pageRoot) * daohanscale);
            showArea.SetValue(Canvas.LeftProperty, -Canvas.GetLeft(pageRoot) * daohanscale);
        }

        /// <summary>Renders the page into the navigator's thumbnail; unless forced, only while the navigator is open.</summary>
        private void catchscaleImage(bool isfobiddenupdate)
        {
            if (daohanborder == null || (!isfobiddenupdate && !daohanborder.IsOpen))
                return;
            if (pageRoot.ActualWidth <= 0 || pageRoot.ActualHeight <= 0)
                return;
            daohanscale = 140.0 / Math.Max(pageRoot.ActualWidth, pageRoot.ActualHeight);
            WriteableBitmap image = new WriteableBitmap(pageRoot, new ScaleTransform() { ScaleX = daohanscale, ScaleY = daohanscale });
            daohanContainer.Width = image.PixelWidth;
            daohanContainer.Height = image.PixelHeight;
            daohanContainer.Background = new ImageBrush() { ImageSource = image, Stretch = Stretch.None };
            showArea.Width = BgForclick.ActualWidth * daohanscale;
            showArea.Height = BgForclick.ActualHeight * daohanscale;
        }

        /// <summary>
        /// After a zoom: a page that fits the work area goes back to the origin and the navigator closes; a larger one
        /// gets a fresh thumbnail, and with isshow the navigator opens at the bottom right.
        /// </summary>
        private void updatescaleAll(bool isshow)
        {
            if (pageRoot == null || BgForclick == null)
                return;
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 && pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                    daohanborder.Close();
                pageRoot.SetValue(Canvas.TopProperty, 0.0d);
                pageRoot.SetValue(Canvas.LeftProperty, 0.0d);
                showArea.SetValue(Canvas.TopProperty, 0.0d);
                showArea.SetValue(Canvas.LeftProperty, 0.0d);
                return;
            }
            minpageheight = -pageRoot.ActualHeight + BgForclick.ActualHeight;
            minpagewidth = -pageRoot.ActualWidth + BgForclick.ActualWidth;
            catchscaleImage(true);
            Updatesclacanvasleftanddtop();
            if (isshow && daohanborder != null && !daohanborder.IsOpen)
                showDaohan();
        }

        /// <summary>Zooms the selected page so that the whole of it shows in the work area, and puts it back at the origin.</summary>
        public void fitToScreen()
        {
            if (viewModel == null || viewModel.SelectedPaper == null || BgForclick == null)
                return;
            Paper p = viewModel.SelectedPaper;
            double areawidth = BgForclick.ActualWidth, areaheight = BgForclick.ActualHeight;
            if (areawidth <= 0 || areaheight <= 0 || p.Width <= 0 || p.Height <= 0)
                return;
            // 40 units are left around the page, for the masks and the adorner's handles.
            double scale = Math.Min((areawidth - 40) / p.Width, (areaheight - 40) / p.Height) * 100;
            p.ScaleValue = Math.Max(1, Math.Floor(scale));
            pageRoot.SetValue(Canvas.TopProperty, 0.0d);
            pageRoot.SetValue(Canvas.LeftProperty, 0.0d);
            showArea.SetValue(Canvas.TopProperty, 0.0d);
            showArea.SetValue(Canvas.LeftProperty, 0.0d);
            if (daohanborder != null)
                daohanborder.Close();
            updateGrid();
        }

        #endregion

        #region free transform, share

        /// <summary>Lays the selected layer over the page as a picture whose corners can be dragged (free transform).</summary>
        public void FreeChanging()
        {
            ContainerBase cb = viewModel.SelectedContainer;
            if (cb == null)
                return;
            DependencyObject item = GetClickedItem(obcontainer.ItemContainerGenerator.ContainerFromItem(cb), typeof(ContainerItem));
            UIElement element = item as UIElement;
            if (element == null)
                return;
            WriteableBitmap image = new WriteableBitmap(element, null);
            image.Invalidate();
            int index = viewModel.Containers.IndexOf(cb);
            viewModel.SelectedContainer = null;
            FreeChanger fc = new FreeChanger(image, cb, index);
            Canvas.SetZIndex(fc, 400);
            cb.IsVisible = Visibility.Collapsed;
            paper.Children.Add(fc);

            this.Header.Visibility = Visibility.Collapsed;
            this.layerPanel.Visibility = Visibility.Collapsed;
            this.PropertyPanel.Visibility = Visibility.Collapsed;
            this.Footer.Visibility = Visibility.Collapsed;
            this.probutton.Visibility = Visibility.Collapsed;
            this.XRulerBanner.Visibility = Visibility.Collapsed;
            this.YRulerBanner.Visibility = Visibility.Collapsed;
            this.ChangingComfe.Visibility = Visibility.Visible;
            obcontainer.IsHitTestVisible = false;
        }

        /// <summary>Opens the sharing dialog; sharing needs a signed-in user.</summary>
        public void toshare()
        {
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                Login.ShowLogin();
                return;
            }
            MyShareDialog dialog = new MyShareDialog();
            dialog.Show();
        }

        #endregion

        #region PDF and PSD helpers

        /// <summary>Turns a premultiplied colour channel back into a straight one.</summary>
        private static int UnpremultValue(int value, int alpha)
        {
            if (alpha <= 0)
                return 0;
            if (alpha >= 255)
                return value;
            return Math.Min(255, (value * 255 + alpha / 2) / alpha);
        }

        /// <summary>The file that holds the session signature of a paged PDF export.</summary>
        static string GetPdfSigPath(string sessionDir)
        {
            return System.IO.Path.Combine(sessionDir, "session.sig");
        }

        /// <summary>What a cached export depends on besides its pages: the file, its page count and the DPI.</summary>
        string BasicSessionSig()
        {
            return string.Format("{0:D}|papers={1}|dpi={2}", viewModel.GetFileID(), viewModel.Papers.Count, GlobalConfig.DPI);
        }

        /// <summary>The session folder of a document: its serial with the characters a path cannot hold dropped.</summary>
        string SafeRoughness(string docSerial)
        {
            string name = new string((docSerial ?? "").Where(c => !System.IO.Path.GetInvalidFileNameChars().Contains(c) && c != '\\' && c != '/').ToArray());
            if (name == "")
                name = viewModel.GetFileID().ToString("N");
            return System.IO.Path.Combine(GetPdfTempSessionDir(), name);
        }

        /// <summary>Brings back the page that was selected before the export walked through the pages.</summary>
        private void recoverFirstpaper()
        {
            if (viewModel == null || viewModel.Papers.Count == 0)
                return;
            int index = selectedPaperIndex;
            if (index < 0 || index >= viewModel.Papers.Count)
                index = 0;
            viewModel.SelectedPaper = viewModel.Papers[index];
        }

        /// <summary>Undoes what a video export did to the document (backgrounds, hidden layers, clipped pages) by
        /// reloading the automatic save made before it, then clears the export's state.</summary>
        private void RecoverLastHistory()
        {
            Loader.HideLoading();
            viewModel.recoverAutoHistoryLast();
            Mediaframeparas = null;
            ChildMediaframeparass = null;
            cropedmedia = new List<string>();
            recoverFirstpaper();
        }

        /// <summary>
        /// Text on a path: its outline is not known to the PDF writer, so the layer is drawn as it shows, unrotated
        /// (the page's transform already turns it) and without shadow and glow (drawn before it), at its place.
        /// </summary>
        private void DrawPathString(PathTextContainer cb, XGraphics gfx, PdfDocument document)
        {
            Point point;
            double samples;
            WriteableBitmap bitmap = GetItemImageForMask(cb, obcontainer, viewModel.SelectedPaper, false, out point, out samples);
            if (bitmap == null || bitmap.PixelWidth == 0 || bitmap.PixelHeight == 0)
                return;
            DrawWriteableBitmap(document, gfx, bitmap, point, false, 1 / samples);
        }

        /// <summary>
        /// The "lfx2" block of a PSD layer (object-based effects): a version, then a descriptor with the scale, the
        /// master switch and one descriptor per effect: drop shadow (DrSh), outer glow (OrGl), stroke (FrFX).
        /// Returns null when there is no effect.
        /// </summary>
        private static byte[] BuildLfx2Data(DropShadowEffectData shadow, DropShadowEffectData glow, Color? stroke, double strokeStrength)
        {
            if (shadow == null && glow == null && stroke == null)
                return null;
            var w = new PsdDescriptorWriter();
            w.Int32(0);
            w.Int32(16);
            w.Unicode("");
            w.Key("null");
            int count = 2 + (shadow != null ? 1 : 0) + (glow != null ? 1 : 0) + (stroke != null ? 1 : 0);
            w.Int32(count);
            w.Key("Scl "); w.UnitFloat("#Prc", 100);
            w.Key("masterFXSwitch"); w.Bool(true);
            if (shadow != null)
            {
                w.Key("DrSh"); w.ObjectStart("", "DrSh", 11);
                w.Key("enab"); w.Bool(true);
                w.Key("Md  "); w.Enum("BlnM", "Mltp");
                w.Key("Clr "); w.RgbColor(shadow.Color);
                w.Key("Opct"); w.UnitFloat("#Prc", Math.Round(shadow.Opacity * shadow.Color.A / 255d * 100));
                w.Key("uglg"); w.Bool(false);
                // Photoshop's angle is where the light comes from: the opposite of the shadow's direction.
                double angle = shadow.Direction - 180;
                while (angle <= -180) angle += 360;
                while (angle > 180) angle -= 360;
                w.Key("lagl"); w.UnitFloat("#Ang", angle);
                w.Key("Dstn"); w.UnitFloat("#Pxl", shadow.ShadowDepth);
                w.Key("Ckmt"); w.UnitFloat("#Pxl", 0);
                w.Key("blur"); w.UnitFloat("#Pxl", shadow.BlurRadius);
                w.Key("Nose"); w.UnitFloat("#Prc", 0);
                w.Key("AntA"); w.Bool(false);
            }
            if (glow != null)
            {
                w.Key("OrGl"); w.ObjectStart("", "OrGl", 10);
                w.Key("enab"); w.Bool(true);
                w.Key("Md  "); w.Enum("BlnM", "Scrn");
                w.Key("Clr "); w.RgbColor(glow.Color);
                w.Key("Opct"); w.UnitFloat("#Prc", Math.Round(Math.Max(0, Math.Min(1, glow.Opacity)) * glow.Color.A / 255d * 100));
                w.Key("GlwT"); w.Enum("BETE", "SfBL");
                w.Key("Ckmt"); w.UnitFloat("#Pxl", 0);
                w.Key("blur"); w.UnitFloat("#Pxl", glow.BlurRadius);
                w.Key("Nose"); w.UnitFloat("#Prc", 0);
                w.Key("ShdN"); w.UnitFloat("#Prc", 0);
                w.Key("AntA"); w.Bool(false);
            }
            if (stroke != null)
            {
                w.Key("FrFX"); w.ObjectStart("", "FrFX", 7);
                w.Key("enab"); w.Bool(true);
                w.Key("Styl"); w.Enum("FStl", "OutF");
                w.Key("PntT"); w.Enum("FrFl", "SClr");
                w.Key("Md  "); w.Enum("BlnM", "Nrml");
                w.Key("Opct"); w.UnitFloat("#Prc", Math.Round(stroke.Value.A / 255d * 100));
                w.Key("Sz  "); w.UnitFloat("#Pxl", Math.Max(1, strokeStrength));
                w.Key("Clr "); w.RgbColor(stroke.Value);
            }
            return w.ToArray();
        }

        /// <summary>Writes Photoshop descriptor items, big-endian.</summary>
        sealed class PsdDescriptorWriter
        {
            readonly MemoryStream ms = new MemoryStream();

            public void Int32(int v) { ms.WriteByte((byte)(v >> 24)); ms.WriteByte((byte)(v >> 16)); ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            public void Double(double v)
            {
                byte[] b = BitConverter.GetBytes(v);
                if (BitConverter.IsLittleEndian) Array.Reverse(b);
                ms.Write(b, 0, b.Length);
            }
            public void Unicode(string s)
            {
                // A count of UTF-16 units including the terminating zero, then the units.
                Int32(s.Length + 1);
                foreach (char c in s) { ms.WriteByte((byte)(c >> 8)); ms.WriteByte((byte)c); }
                ms.WriteByte(0); ms.WriteByte(0);
            }
            /// <summary>A key or class ID: four-character codes are written with length 0, others with their length.</summary>
            public void Key(string key)
            {
                byte[] b = Encoding.ASCII.GetBytes(key);
                Int32(b.Length == 4 ? 0 : b.Length);
                ms.Write(b, 0, b.Length);
            }
            void Type(string t) { byte[] b = Encoding.ASCII.GetBytes(t); ms.Write(b, 0, 4); }
            public void Bool(bool v) { Type("bool"); ms.WriteByte((byte)(v ? 1 : 0)); }
            public void UnitFloat(string unit, double v) { Type("UntF"); Type(unit); Double(v); }
            public void Enum(string type, string value) { Type("enum"); Key(type); Key(value); }
            public void ObjectStart(string name, string classId, int count) { Type("Objc"); Unicode(name); Key(classId); Int32(count); }
            public void RgbColor(Color c)
            {
                ObjectStart("", "RGBC", 3);
                Key("Rd  "); Type("doub"); Double(c.R);
                Key("Grn "); Type("doub"); Double(c.G);
                Key("Bl  "); Type("doub"); Double(c.B);
            }
            public byte[] ToArray() { return ms.ToArray(); }
        }

        #endregion

        #region GIF and video export

        /// <summary>After the order check: every page becomes one frame of the GIF, shown for the page's delay.</summary>
        void ex_CheckOrderCompletedgif(object sender, CheckOrderCompletedEventArgs e)
        {
            Loader.HideLoading();
            var ws = sender as CheckOrderServiceClient;
            ws.CheckOrderCompleted -= ex_CheckOrderCompletedgif;
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
            }
            else if (e.Result.Contains("成功"))
            {
                int index = e.Result.IndexOf("单号:");
                orderno = index != -1 ? e.Result.Substring(index + 3) : "";
                Size size = Helps.FitTosize(new Size(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height), new Size(1024, 1024));
                if (viewModel.SelectedPaper.Width <= 1024 && viewModel.SelectedPaper.Height <= 1024)
                    size = new Size(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height);
                int width = (int)size.Width, height = (int)size.Height;
                List<GifFrame> frames = new List<GifFrame>();
                foreach (Paper p in viewModel.Papers)
                {
                    FrameworkElement element = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(p), typeof(Canvas)) as FrameworkElement;
                    if (element == null)
                        continue;
                    WriteableBitmap image = new WriteableBitmap(element, new ScaleTransform() { ScaleX = width / p.Width, ScaleY = height / p.Height });
                    image.Invalidate();
                    frames.Add(new GifFrame(image, p.Delay, width, height));
                }
                GifPreviewDialog dialog = new GifPreviewDialog(width, height, frames, Colors.White, false);
                dialog.Closed += (s, a) =>
                {
                    if (dialog.DialogResult != true)
                        recoverPoint("用户取消");
                };
                dialog.ShowDialog();
            }
            else
            {
                MessageBox.Show(e.Result);
                if (e.Result.Contains("登陆"))
                    Login.ShowLogin();
                else if (e.Result.Contains("过期") || e.Result.Contains("积分不足"))
                    Login.OpenPayment();
            }
        }

        /// <summary>Video (.mp4) or animated GIF (.gif): the order is checked first, then the size is asked for and
        /// every page is captured layer group by layer group.</summary>
        private void checkordermedia(string format)
        {
            try
            {
                MoldViewModel.selectedpaperindex = selectedPaperIndex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));
                viewModel.SelectedPaper.UpdateIsVisibleInPaper();
                var ws = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
                var resxml = viewModel.getResourcesForExport();
                EventHandler<CheckOrderCompletedEventArgs> completed = null;
                completed = (sender, e) =>
                {
                    ws.CheckOrderCompleted -= completed;
                    Loader.HideLoading();
                    if (e.Error != null)
                    {
                        MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：123456789", e.Error.Message));
                    }
                    else if (e.Result.Contains("成功"))
                    {
                        int index = e.Result.IndexOf("单号:");
                        orderno = index != -1 ? e.Result.Substring(index + 3) : "";
                        var smd = new SaveMediaDialog(new Size(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height), format);
                        smd.Closed += (s, a) =>
                        {
                            if (smd.DialogResult == true)
                                startmedia(format, 24, false, new Size(smd.PXWidth.Value, smd.PXHeight.Value));
                            else
                                recoverPoint("用户取消");
                        };
                        smd.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show(e.Result);
                        if (e.Result.Contains("登陆"))
                            Login.ShowLogin();
                        else if (e.Result.Contains("过期") || e.Result.Contains("积分不足"))
                            Login.OpenPayment();
                    }
                };
                ws.CheckOrderCompleted += completed;
                ws.CheckOrderAsync(resxml, Guid.NewGuid());
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("失败,请保存快照后重启软件再试下，客服QQ:123456789，错误内容{0}", ex.Message));
                Loader.HideLoading();
            }
        }

        /// <summary>Starts the capture at the first page; the pages after it follow in savefranes, and createMedie
        /// runs the commands at the end.</summary>
        private void startmedia(string format, int fps, bool ismorecolor, Size size)
        {
            mediaformat = format;
            mediafps = fps;
            mediaismorecolor = ismorecolor;
            mediaparaBlocks = new List<string>();
            mediaparaBlocks1 = new List<string>();
            mediafirstpaperico = "";
            cropedmedia = new List<string>();
            ChildMediaframeparass = null;
            Paper p = viewModel.Papers[0];
            viewModel.SelectedPaper = p;
            int mainpapercount = viewModel.Papers.Count;
            // A folder whose layers are animated or hold a video is filmed as a child page after the main pages.
            for (int i = 0; i < mainpapercount; i++)
                foreach (FolderContainer folder in viewModel.Papers[i].Containers.OfType<FolderContainer>().ToList())
                {
                    folder.Child.initbeforeexport();
                    if (!folder.Child.HasChildAnimation) continue;
                    folder.Child.ParentPaperIndex = i;
                    folder.Child.initCanvasPosition();
                    viewModel.Papers.Add(folder.Child);
                }
            Loader.ShowInfo("抓取图层中，请稍候。。。", 100);
            UIHelper.SetTimeout(200, () =>
            {
                FrameworkElement pr = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(p), typeof(Canvas)) as Canvas;
                int width = (int)p.Width, height = (int)p.Height;
                if (width % 2 == 1) width--;
                if (height % 2 == 1) height--;
                int rowcount = height % perspilitpixel == 0 ? height / perspilitpixel : height / perspilitpixel + 1;
                Mediaframeparas = new MediaFrameParas((int)size.Width / 2 * 2, (int)size.Height / 2 * 2, Guid.NewGuid().ToString());
                MediaPaper vp = new MediaPaper(width, height);
                Mediaframeparas.MediaPapers.Add(vp);
                savefranes(width, height, pr, rowcount, splitcontainers(), 0, p, vp, format, mainpapercount, "", Mediaframeparas, mediafirstpaperico, mediaparaBlocks, mediaparaBlocks1, fps, ismorecolor);
            });
        }

        /// <summary>
        /// The selected page's layers in capture groups, bottom to top: the first group is the page with the still
        /// layers under the first video or animated layer; then each video, animated layer or animated folder is a
        /// group of its own, and the still layers between them are grouped together.
        /// </summary>
        private static List<List<ContainerBase>> splitcontainers()
        {
            var groups = new List<List<ContainerBase>>();
            List<ContainerBase> still = new List<ContainerBase>();
            groups.Add(still);
            foreach (ContainerBase cb in viewModel.SelectedPaper.Containers)
            {
                if (cb is MediaContainer || cb.HasSetAnimationLayer(true))
                {
                    groups.Add(new List<ContainerBase> { cb });
                    still = null;
                }
                else
                {
                    if (still == null)
                    {
                        still = new List<ContainerBase>();
                        groups.Add(still);
                    }
                    still.Add(cb);
                }
            }
            return groups;
        }

        /// <summary>The last step of a video export: the frames are captured, the ffmpeg commands are built and run.</summary>
        private void createMedie(string format, MediaFrameParas mediaframeparas, List<MediaFrameParas> childs, string folder, string parapaper)
        {
            Mediaframeparas = mediaframeparas;
            ChildMediaframeparass = childs;
            GenerateMediaFile(format, parapaper, mediafirstpaperico, mediaparaBlocks ?? new List<string>(), mediaparaBlocks1 ?? new List<string>(), mediafps, mediaismorecolor);
        }

        #endregion
    }
}

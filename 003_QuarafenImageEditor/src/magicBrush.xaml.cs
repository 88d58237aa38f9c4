/*
 * Erases a color from the image shown in inkPresenter. A click reads the pixel under the pointer
 * and, unless it is already transparent, sets that pixel as aleffect's center and key color. Catch
 * then snapshots inkPresenter into a new WriteableBitmap source and resets the key to Transparent.
 * On unload after painting, or when Catch fails, the current source is copied to ol.Source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public partial class magicBrush : UserControl
    {
        //魔术棒的颜色
        private Color _currentColor = Color.FromArgb(255, 255, 255, 255);

        public magicBrush()
        {
            InitializeComponent();

            Unloaded += new RoutedEventHandler(magicBrush_Unloaded);
        }

        void magicBrush_Unloaded(object sender, RoutedEventArgs e)
        {
            if (currbrush == null) return;
            if (currbrush.IsPainted == true)
            {
                currbrush.IsPainted = false;
                ol.Source = inkPresenter.Source;
            }
        }
        private Color EraseColor { get; set; }

        private void Catch()
        {
            try
            {
                //将颜色更新，将目标颜色置为透明
                var b = new WriteableBitmap(inkPresenter, null);
                b.Invalidate();
                inkPresenter.Source = b;
                aleffect.ColorKeyValue = Colors.Transparent;
            }
            catch
            {
                _isCapture = false;
                ol.Source = inkPresenter.Source;
                System.GC.Collect();
                MessageBox.Show("内存不足!");


            }
        }
        bool _isCapture = false;
        private void inkPresenter_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // This is an exact type test: any other source type is first re-rendered into a
            // WriteableBitmap so that Erase can read its Pixels.
            if (inkPresenter.Source.GetType() != typeof(WriteableBitmap))
            {
                Catch();
            }

            inkPresenter.CaptureMouse();
            _isCapture = true;
            currbrush = DataContext as NormalBrush;
            currbrush.IsPainted = true;
            Erase(e.GetPosition(inkPresenter));
        }
        /// <summary>
        /// 获取颜色
        /// </summary>
        public Color GetColorFromPixel(int destPixel)
        {
            //destPixel：最高8位=>alpha值,最低24位=>rgb值
            byte red = (byte)((destPixel >> 16) & 0xFF);
            byte green = (byte)((destPixel >> 8) & 0xFF);
            byte blue = (byte)((destPixel) & 0xFF);
            // Masking after each shift undoes sign extension: 0x80FF0000, negative as an int,
            // yields alpha 128, red 255, green 0 and blue 0.
            byte alpha = (byte)((destPixel >> 24) & 0xFF);

            return Color.FromArgb(alpha, red, green, blue);

        }

        private NormalBrush currbrush;
        /// <summary>
        /// 橡皮擦
        /// </summary>
        private void Erase(Point point)
        {
            // Any exception, such as a point outside the bitmap, is swallowed and the click erases
            // nothing.
            try
            {
                double x, y;
                var wbmp = inkPresenter.Source as WriteableBitmap;
                // CenterValue takes coordinates relative to the bitmap size: point (250, 100) on a
                // 500×400 bitmap becomes (0.5, 0.25).
                x = point.X / wbmp.PixelWidth;
                y = point.Y / wbmp.PixelHeight;
                var p = new Point(x, y);

                aleffect.CenterValue = p;

                // Pixels is row-major, so that point reads index 500 × 100 + 250 = 50250.
                Color c = GetColorFromPixel(wbmp.Pixels[wbmp.PixelWidth * (int)point.Y + (int)point.X]);

                // A fully transparent pixel has nothing left to erase, so Catch is skipped.
                if (c.A == 0)
                {
                    return;
                }
                aleffect.ColorKeyValue = c;
                Catch();


            }
            catch
            {
            }
        }

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            inkPresenter.ReleaseMouseCapture();
            _isCapture = false;
        }
    }
}

/*
 * Captures paper into a WriteableBitmap when the DataContext's PropertyBase raises
 * CatchCommandEvent, then passes the bitmap to UpdateImage. A paper under 1000 pixels on both
 * sides is rendered in one pass. A larger paper is rendered tile by tile through a 1000×1000
 * scratch bitmap, and each tile is copied into the full-size bitmap with Blit. bmp and splitbmp
 * are shared by Catch, paper_SizeChanged and the event handler, which drops both after every
 * capture so that the next Catch rebuilds them from the paper's current size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public partial class PaintControl : UserControl, ICatchUserControl
    {
        /// <summary>
        /// Side length of the square scratch tile, and the size at which tiling starts.
        /// </summary>
        private const int perspilitpixel = 1000;
        System.Windows.Media.Imaging.WriteableBitmap bmp;
        System.Windows.Media.Imaging.WriteableBitmap splitbmp;
        public PaintControl()
        {
            InitializeComponent();
            splitbmp = new System.Windows.Media.Imaging.WriteableBitmap(perspilitpixel, perspilitpixel);
            Loaded += new RoutedEventHandler(PaintControl_Loaded);
            Unloaded += new RoutedEventHandler(PaintControl_Unloaded);
        }

        void PaintControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var pb = DataContext as PropertyBase;
            pb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }
        void PaintControl_Loaded(object sender, RoutedEventArgs e)
        {
            var pb = DataContext as PropertyBase;
            pb.CatchCommandEvent += new EventHandler(pb_CatchCommandEvent);

        }

        void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            try
            {
                Catch();
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show("生成图片内存不足,请保存快照后重启软件再试下，客服QQ：12345678");
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("生成图片失败,请保存快照后重启软件再试下，客服QQ：12345678，错误内容{0}", ex.Message));
            }
            finally
            {
                // Runs after success or failure: when isNotPlus is false the paper's Effect is
                // removed, and both bitmaps are released.
                if (ImageEditor.isNotPlus == false)
                {
                    this.paper.Effect = null;
                }
                bmp = null;
                splitbmp = null;
            }
        }
        public void Catch()
        {
            // bmp is null after any earlier capture, so it is normally rebuilt here from paper's
            // ActualWidth and ActualHeight, truncated to whole pixels.
            if (bmp == null)
            {
                bmp = new System.Windows.Media.Imaging.WriteableBitmap(
                   (int)paper.ActualWidth, (int)paper.ActualHeight);
            }
            if (bmp.PixelWidth >= perspilitpixel || bmp.PixelHeight >= perspilitpixel)
            {
                if (splitbmp == null)
                {
                    splitbmp = new System.Windows.Media.Imaging.WriteableBitmap(perspilitpixel, perspilitpixel);
                }
            }
            int paintswidth = bmp.PixelWidth;
            int paintsheight = bmp.PixelHeight;
            // With no scratch tile (both sides under 1000), one Render of the whole paper is
            // enough.
            if (splitbmp == null)
            {
                bmp.Render(paper, null);
                bmp.Invalidate();
                (DataContext as PropertyBase).UpdateImage(bmp);
                return;
            }
            int rowCount = 0;
            int columnCount = 0;
            // Ceiling division: a width of 2500 gives wmod 500 and so 3 columns, and a height of
            // 1200 gives 2 rows, 6 tiles in all.
            int wmod = paintswidth % perspilitpixel;
            int hmod = paintsheight % perspilitpixel;
            if (wmod == 0) columnCount = paintswidth / perspilitpixel;
            else
                columnCount = paintswidth / perspilitpixel + 1;
            if (hmod == 0) rowCount = paintsheight / perspilitpixel;
            else
                rowCount = paintsheight / perspilitpixel + 1;
            int count = columnCount * rowCount;
            int x1 = 0;
            int y1 = 0;
            for (int i = 0; i < count; i++)
            {             
                int currColumn = i % columnCount;
                int x = x1;
                int y = y1;
                // x2 and y2 are the tile's width and height, not end coordinates: for 2500×1200
                // the columns are 1000, 1000 and 500 wide, and the rows are 1000 and 200 high.
                int x2 = x1 + perspilitpixel < paintswidth ? perspilitpixel : paintswidth - x1;
                int y2 = y1 + perspilitpixel < paintsheight ? perspilitpixel : paintsheight - y1;
                // Translating paper by the negative tile origin puts the wanted region at (0,0) of
                // the scratch bitmap.
                splitbmp.Render(paper, new System.Windows.Media.CompositeTransform
                {
                    TranslateX = -x,
                    TranslateY = -y,
                    CenterX = 0,
                    CenterY = 0,
                });
                splitbmp.Invalidate();
                bmp.Blit(new Rect(x, y, x2, y2), splitbmp, new Rect(0, 0, x2, y2));
                bmp.Invalidate();
                // Clearing keeps this tile's pixels from showing through transparent areas of the
                // next tile.
                splitbmp.Clear();
                // After the last column the walk returns to x 0 and moves down by this row's
                // height; otherwise it steps right by this tile's width.
                if (currColumn == columnCount - 1)
                {
                    x1 = 0;
                    y1 += y2;
                }
                else
                {
                    x1 += x2;
                }
            }
            (DataContext as PropertyBase).UpdateImage(bmp);
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Canvas.SetLeft(eee, -e.NewSize.Height / 2);
            Canvas.SetTop(eee, -e.NewSize.Width / 2);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            virtualcursor.Visibility = Visibility.Visible;
        }

        protected override void OnMouseMove(MouseEventArgs args)
        {
            Point p = args.GetPosition(this);
            Canvas.SetLeft(virtualcursor, p.X);
            Canvas.SetTop(virtualcursor, p.Y);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            virtualcursor.Visibility = Visibility.Collapsed;
        }

        private void paper_SizeChanged(object sender, SizeChangedEventArgs e)
        {
          
            bmp = new System.Windows.Media.Imaging.WriteableBitmap(
                   (int)e.NewSize.Width , (int)e.NewSize.Height );
            // The scratch tile is dropped only when both sides are below 1000; Catch recreates it
            // if either side reaches that size.
            if (e.NewSize.Width < perspilitpixel && e.NewSize.Height < perspilitpixel)
            {
                splitbmp = null;
            }
        }
    }
}

/*
 * Collects brush strokes over inkPresenter as live elements and, when the control unloads with
 * unsaved painting, bakes them into im.Source as a bitmap. Brushes up to 100 in diameter draw a
 * PathG that grows on every mouse move. Wider brushes stamp the brush into a Grid, adding one
 * ContentControl per move. currbrush and its IsPainted flag link the mouse handlers to Catch.
 * Catch tiles through a 500×500 scratch bitmap once inkPresenter has reached that size on both
 * sides, and it always clears the stroke elements afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public partial class PaintingControl : UserControl
    {
        int imgWidth = 100;
        int imgHeight = 100;
        private const int perspilitpixel = 500;
        public PaintingControl()
        {
            InitializeComponent();         
            Unloaded += new RoutedEventHandler(PaintingControl_Unloaded);
        }

        void PaintingControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Catch runs only if a stroke began since the last capture; IsPainted is cleared first
            // so the capture is not repeated.
            if (currbrush == null) return;
            if (currbrush.IsPainted == true)
            {
                currbrush.IsPainted = false;
                Catch();
            }
        }


        void PaintingControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The first Image child is kept across the reset, so a DataContext change discards
            // uncommitted strokes but keeps that image.
            var c = inkPresenter.Children.FirstOrDefault(p => p.GetType() == typeof(Image));//取出备份图片
            inkPresenter.Children.Clear();
            inkPresenter.Strokes.Clear();
            if (c != null) inkPresenter.Children.Add(c);
        }

        bool _isCapture = false;
        private void inkPresenter_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Capture is taken on hitpresenter, which inkPresenter_SizeChanged keeps 1000 units
            // wider and taller than inkPresenter.
            hitpresenter.CaptureMouse();
            _isCapture = true;
            currbrush = DataContext as NormalBrush;

            if (currbrush.Diameter > 100)
            {
                Grid g = new Grid();
                g.IsHitTestVisible = false;
                g.Opacity = currbrush.Opacity / 255;
                inkPresenter.Children.Add(g);

                // Each stamp's margin is the pointer position offset by HalfDiameter on both axes.
                g.Children.Add(new ContentControl()
                {
                    Margin = new Thickness(e.GetPosition(inkPresenter).X + currbrush.HalfDiameter, e.GetPosition(inkPresenter).Y + currbrush.HalfDiameter, 0, 0),
                    Content = currbrush
                });

            }
            else
            {
                var pg = new PathG(currbrush, e.GetPosition(inkPresenter));
                pg.IsHitTestVisible = false;
                pg.Add(e.GetPosition(inkPresenter));
                inkPresenter.Children.Add(pg);
            }
            // Marks unsaved painting so that Unloaded knows to call Catch.
            currbrush.IsPainted = true;

        }

        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isCapture)
            {
                try
                {
                    // The last child is the element created on mouse down. Exceptions, for example
                    // from an empty child list or a last child that is neither Grid nor PathG, are
                    // swallowed and the move is ignored.
                    var c = inkPresenter.Children.Last();
                    if (c.GetType() == typeof(Grid))
                    {
                        var g = c as Grid;
                        g.Children.Add(new ContentControl()
                        {
                            Margin = new Thickness(e.GetPosition(inkPresenter).X + currbrush.HalfDiameter, e.GetPosition(inkPresenter).Y + currbrush.HalfDiameter, 0, 0),
                            Content = currbrush
                        });
                    }
                    else
                        (c as PathG).Add(e.GetPosition(inkPresenter));
                }
                catch { }
            }

        }

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            hitpresenter.ReleaseMouseCapture();
            _isCapture = false;

        }
        private void Catch()
        {

            try
            {
                // splitbmp exists only once inkPresenter has been at least 500 on both sides;
                // otherwise the whole presenter is snapshotted into a new bitmap that replaces
                // im.Source.
                if (splitbmp == null)
                {
                    im.Source = new System.Windows.Media.Imaging.WriteableBitmap(inkPresenter, null);
                    return;
                }
                // The tiled path writes into the existing im.Source, so it must already be a
                // WriteableBitmap covering imgWidth by imgHeight; a null here ends in the general
                // catch.
                var b = im.Source as System.Windows.Media.Imaging.WriteableBitmap;

                int rowCount = 0;
                int columnCount = 0;
                // Ceiling division with 500-pixel tiles: 1200 by 500 gives wmod 200, so 3 columns,
                // and hmod 0, so 1 row; the three tiles are 500, 500 and 200 wide.
                int wmod = imgWidth % perspilitpixel;
                int hmod = imgHeight % perspilitpixel;
                if (wmod == 0) columnCount = imgWidth / perspilitpixel;
                else
                    columnCount = imgWidth / perspilitpixel + 1;
                if (hmod == 0) rowCount = imgHeight / perspilitpixel;
                else
                    rowCount = imgHeight / perspilitpixel + 1;
                int count = columnCount * rowCount;
                int x1 = 0;
                int y1 = 0;
                for (int i = 0; i < count; i++)
                {
                    int currColumn = i % columnCount;
                    int x = x1;
                    int y = y1;
                    int x2 = x1 + perspilitpixel < imgWidth ? perspilitpixel : imgWidth - x1;
                    int y2 = y1 + perspilitpixel < imgHeight ? perspilitpixel : imgHeight - y1;
                    // The negative translation moves this tile's region of inkPresenter to the
                    // scratch bitmap's origin.
                    splitbmp.Render(inkPresenter, new CompositeTransform
                    {
                        TranslateX = -x,
                        TranslateY = -y,
                        CenterX = 0,
                        CenterY = 0,
                    });
                    splitbmp.Invalidate();

                    // BlendMode.None copies tile pixels over the destination instead of
                    // alpha-blending them with what im.Source already held.
                    b.Blit(new Rect(x, y, x2, y2), splitbmp, new Rect(0, 0, x2, y2), WriteableBitmapExtensions.BlendMode.None);
                    splitbmp.Clear();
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
                // One Invalidate after all tiles refreshes the displayed image once.
                b.Invalidate();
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
                // The painted elements are removed whether or not the copy succeeded, and
                // IsPainted is reset so the same strokes are not captured again.
                inkPresenter.Children.Clear();
                inkPresenter.Strokes.Clear();
                currbrush.IsPainted = false;
                clearMemory();
            }
        }
        private void clearMemory()
        {
            // Schedules two delayed garbage collections. The first tick fires after 2000 ms and
            // raises the interval to 3000. The second tick fires 3000 ms later, sees 3000 and
            // stops the timer.
            var timer = new System.Windows.Threading.DispatcherTimer();

            timer.Tick += (sender, e) =>
            {
                System.GC.Collect();
                if (timer.Interval == TimeSpan.FromMilliseconds(3000))
                {
                    timer.Stop();
                }
                timer.Interval += TimeSpan.FromMilliseconds(1000);

            };
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Start();
        }

        private NormalBrush currbrush = null;
        System.Windows.Media.Imaging.WriteableBitmap splitbmp;

        private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            hitpresenter.Width = e.NewSize.Width + 1000;
            hitpresenter.Height = e.NewSize.Height + 1000;
            re.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
            imgWidth = (int)e.NewSize.Width;
            imgHeight = (int)e.NewSize.Height;
            // Once created here, splitbmp stays set, so later Catch calls keep tiling even after
            // the presenter shrinks.
            if (e.NewSize.Width >= perspilitpixel && e.NewSize.Height >= perspilitpixel)
            {
                splitbmp = new System.Windows.Media.Imaging.WriteableBitmap(perspilitpixel, perspilitpixel);
            }
        }
    }
}

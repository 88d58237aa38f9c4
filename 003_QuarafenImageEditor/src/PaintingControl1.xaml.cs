/*
 * A layered painting surface whose strokes are flattened into one bitmap once the control unloads.
 * A left-button press starts a stroke on the ink presenter: a Grid of brush stamps when the brush
 * diameter is over 100, otherwise a PathG. Mouse moves extend whichever stroke was added last. On
 * unload, if the brush reports it was painted, Catch renders the presenter into the image's
 * source, in 500-pixel tiles for large surfaces. It then clears the strokes and schedules garbage
 * collections.
 */
namespace Quarafen.ImageEditor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public class PaintingControl1 : UserControl
    {
        /// <summary>
        /// Tile edge in pixels, used both as the size threshold for tiled rendering and as the tile
        /// size.
        /// </summary>
        private const int perspilitpixel = 500;
        /// <summary>
        /// True between button-down and button-up; mouse moves add points only while it is set.
        /// </summary>
        private bool _isCapture;
        /// <summary>
        /// Scratch tile that Catch renders into and blits from; it stays null until the surface
        /// reaches 500 by 500.
        /// </summary>
        private WriteableBitmap splitbmp;
        private NormalBrush currbrush;
        internal Grid ddd;
        internal InkPresenter inkPresenter;
        internal RectangleGeometry re;
        internal Image im;
        internal InkPresenter hitpresenter;
        private bool _contentLoaded;
        /// <summary>
        /// Surface size in whole pixels, updated on every size change and used to lay out the
        /// tiles.
        /// </summary>
        private int imgWidth = 100;
        private int imgHeight = 100;

        public PaintingControl1()
        {
            this.InitializeComponent();
            base.Unloaded +=new RoutedEventHandler(this.PaintingControl_Unloaded);
        }

        private void clearMemory()
        {
            // Forces two collections rather than one. The first tick fires after 2 s and raises
            // the interval to 3 s. The second tick sees 3 s, stops the timer and runs its
            // collection, so collections happen about 2 s and 5 s after the call.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += delegate {
                GC.Collect();
                if (timer.Interval == TimeSpan.FromMilliseconds(3000.0))
                {
                    timer.Stop();
                }
                timer.Interval += TimeSpan.FromMilliseconds(1000.0);
            };
            timer.Interval = TimeSpan.FromMilliseconds(2000.0);
            timer.Start();
        }

       private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The hit-test presenter is made 1000 units larger than the ink surface in each
            // direction.
            this.hitpresenter.Width = e.NewSize.Width + 1000.0;
            this.hitpresenter.Height = e.NewSize.Height + 1000.0;
            this.re.Rect = new Rect(0.0, 0.0, e.NewSize.Width, e.NewSize.Height);
            // The sizes are truncated to int, so a width of 1200.7 is stored as 1200.
            this.imgWidth = (int) e.NewSize.Width;
            this.imgHeight = (int) e.NewSize.Height;
            // The tile buffer is created only when both sides are at least 500. A 1200 by 400
            // surface leaves splitbmp as it was.
            if ((e.NewSize.Width >= perspilitpixel) && (e.NewSize.Height >= perspilitpixel))
            {
                this.splitbmp = new WriteableBitmap(perspilitpixel, perspilitpixel);
            }
        }

        /// <summary>
        /// Loads the XAML markup once, guarded by _contentLoaded, then binds the named elements to
        /// the fields.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/Quarafen.ImageEditor;component/paintcontrol/PaintingControl1.xaml", UriKind.Relative));
                this.ddd = (Grid)base.FindName("ddd");
                this.inkPresenter = (InkPresenter)base.FindName("inkPresenter");
                this.re = (RectangleGeometry)base.FindName("re");
                this.im = (Image)base.FindName("im");
                this.hitpresenter = (InkPresenter)base.FindName("hitpresenter");
            }
        }

        private void inkPresenter_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            this.hitpresenter.CaptureMouse();
            this._isCapture = true;
            // The brush comes from the DataContext at each press, so a brush change applies from
            // the next stroke.
            this.currbrush = base.DataContext as NormalBrush;
            // Brushes over 100 in diameter are drawn as repeated stamps of the brush inside a
            // Grid. Smaller brushes use a PathG line.
            if (this.currbrush.Diameter > 100.0)
            {
                Grid o = new Grid();
                o.IsHitTestVisible = false;
                o.Opacity = this.currbrush.Opacity1;
                this.inkPresenter.Children.Add(o);
                // Each stamp is offset by HalfDiameter. For a HalfDiameter of 60 and a press at
                // (10,20), the margin becomes (70,80).
                o.Children.Add(new ContentControl { Margin = new Thickness(e.GetPosition(this.inkPresenter).X + this.currbrush.HalfDiameter, e.GetPosition(this.inkPresenter).Y + this.currbrush.HalfDiameter, 0.0, 0.0), Content = this.currbrush });
            }
            else
            {
                PathG g = new PathG(this.currbrush, e.GetPosition(this.inkPresenter));
                g.IsHitTestVisible = false;
                g.Add(e.GetPosition(this.inkPresenter));
                this.inkPresenter.Children.Add(g);
            }
            // Marks the brush as painted so the unload handler knows there is content to flatten.
            this.currbrush.IsPainted = true;
        }

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            this.hitpresenter.ReleaseMouseCapture();
            this._isCapture = false;
        }

        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._isCapture)
            {
                try
                {
                    // Only the most recent child is extended, so the press handler must have
                    // appended it last. Last throws on an empty collection, and the empty catch
                    // swallows that and any cast failure.
                    UIElement element = this.inkPresenter.Children.Last<UIElement>();
                    if (element.GetType() == typeof(Grid))
                    {
                        Grid grid = element as Grid;
                        grid.Children.Add(new ContentControl { Margin = new Thickness(e.GetPosition(this.inkPresenter).X + this.currbrush.HalfDiameter, e.GetPosition(this.inkPresenter).Y + this.currbrush.HalfDiameter, 0.0, 0.0), Content = this.currbrush });
                    }
                    else
                    {
                        (element as PathG).Add(e.GetPosition(this.inkPresenter));
                    }
                }
                catch
                {
                }
            }
        }

        private void PaintingControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the first Image child across the reset while dropping every other child and
            // all strokes.
            UIElement element = this.inkPresenter.Children.FirstOrDefault<UIElement>(p => p.GetType() == typeof(Image));
            this.inkPresenter.Children.Clear();
            this.inkPresenter.Strokes.Clear();
            if (element != null)
            {
                this.inkPresenter.Children.Add(element);
            }
        }

        private void PaintingControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.currbrush != null)
            {
                bool? isPainted = this.currbrush.IsPainted;
                bool flag = true;
                // IsPainted is a nullable bool, and this test passes only when it holds true.
                if ((((isPainted.GetValueOrDefault() == flag) && isPainted.HasValue) ? 1 : 0) != 0)
                {
                    this.currbrush.IsPainted = false;
                    this.Catch();
                }
            }
        }

        private void Catch()
        {
            try
            {
                try
                {
                    // Small surfaces are rendered in one pass into a new WriteableBitmap that
                    // replaces the image source.
                    if (this.splitbmp == null)
                    {
                        this.im.Source = new WriteableBitmap(this.inkPresenter, null);
                    }
                    else
                    {
                        // The tiled path draws into the existing source, so im.Source must already
                        // be a WriteableBitmap.
                        WriteableBitmap source = this.im.Source as WriteableBitmap;
                        int rowCount = 0;
                        int columnCount = 0;
                        // Partial tiles add a column or row. For 1200 by 700 that gives 3 columns
                        // and 2 rows, so 6 tiles.
                        int widthRemainder = this.imgWidth % perspilitpixel;
                        int heightRemainder = this.imgHeight % perspilitpixel;
                        if (widthRemainder == 0)
                        {
                            columnCount = this.imgWidth / perspilitpixel;
                        }
                        else
                        {
                            columnCount = (this.imgWidth / perspilitpixel) + 1;
                        }
                        if (heightRemainder == 0)
                        {
                            rowCount = this.imgHeight / perspilitpixel;
                        }
                        else
                        {
                            rowCount = (this.imgHeight / perspilitpixel) + 1;
                        }
                        int tileCount = columnCount * rowCount;
                        int x = 0;
                        int y = 0;
                        for (int i = 0; i < tileCount; i++)
                        {
                            int column = i % columnCount;
                            int tileX = x;
                            int tileY = y;
                            // Edge tiles shrink to the remainder. In a 1200-wide row the widths
                            // are 500, 500 and 200.
                            int width = (x + perspilitpixel) < this.imgWidth ? perspilitpixel : (this.imgWidth - x);
                            int height = (y + perspilitpixel) < this.imgHeight ? perspilitpixel : (this.imgHeight - y);
                            // Shifts the presenter by the tile origin so the area at (tileX,
                            // tileY) lands at the tile buffer's top-left corner.
                            this.splitbmp.Render(this.inkPresenter, new CompositeTransform { TranslateX = -tileX, TranslateY = -tileY, CenterX = 0.0, CenterY = 0.0 });
                            this.splitbmp.Invalidate();
                            source.Blit(new Rect(tileX, tileY, width, height), this.splitbmp, new Rect(0.0, 0.0, width, height), WriteableBitmapExtensions.BlendMode.None);
                            // Clears the buffer so the next tile does not carry pixels from this
                            // one.
                            this.splitbmp.Clear();
                            // After the last column, x goes back to 0 and y moves down by this
                            // row's height.
                            if (column == (columnCount - 1))
                            {
                                x = 0;
                                y += height;
                            }
                            else
                            {
                                x += width;
                            }
                        }
                        source.Invalidate();
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Memory failures and other errors are reported to the user in a message box,
                    // not rethrown.
                    MessageBox.Show("生成图片内存不足,请保存快照后重启软件再试下，客服QQ：100000001");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("生成图片失败,请保存快照后重启软件再试下，客服QQ：100000001，错误内容{0}", ex.Message));
                }
            }
            finally
            {
                // This cleanup runs even after a failure. The ink content is discarded, the
                // painted flag is reset and the delayed collections are scheduled.
                this.inkPresenter.Children.Clear();
                this.inkPresenter.Strokes.Clear();
                this.currbrush.IsPainted = false;
                this.clearMemory();
            }
        }
    }
}

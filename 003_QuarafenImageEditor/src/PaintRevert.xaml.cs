/*
 * Paints strokes on inkPresenter with the NormalBrush in DataContext, as EffectPaintingControl
 * does. When the control unloads after painting, it flattens ddd into the bitmap held by
 * im.ImageSource. Catch copies ddd in tiles of at most 500×500 pixels: each tile is rendered into
 * splitbmp with an offset and blitted into the target at its position, so the render buffer stays
 * a fixed size. When splitbmp was never created, Catch takes one full snapshot of ddd instead.
 * Whatever the outcome, strokes are then cleared and a timer runs delayed garbage collections.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using ImageTools.IO.Png;
using ImageTools;
using System.Windows.Threading;

namespace Quarafen.ImageEditor
{
    public partial class PaintRevert : UserControl
    {
        /// <summary>
        /// Stays 100 until inkPresenter_SizeChanged records the real size; Catch tiles exactly this
        /// area.
        /// </summary>
        int imgWidth = 100;
        int imgHeight = 100;
        const int perspilitpixel = 500;
        /// <summary>
        /// 当前笔画
        /// </summary>
        Stroke _newStroke;
        bool _isCapture;

        public PaintRevert()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(PaintRevert_Loaded);
            this.Unloaded += new RoutedEventHandler(PaintRevert_Unloaded);
        }

        void PaintRevert_Unloaded(object sender, RoutedEventArgs e)
        {
            // currbrush is null until the first press, so an unused control skips Catch; IsPainted
            // limits flattening to controls that were painted on.
            if (currbrush != null)
            {
                if (currbrush.IsPainted == true )
                {
                    currbrush.IsPainted = false;
                    Catch();
                }
            }
        }

        void PaintRevert_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is RevertBrush1)
            {
                this.dc.Background = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            }
        }
        /// <summary>
        /// Created only when the measured size is at least 500 in both directions; null selects the
        /// single-snapshot path in Catch.
        /// </summary>
        WriteableBitmap splitbmp;
        /// <summary>
        /// Set on each press; Catch's finally dereferences it, so Catch must only run after a
        /// press.
        /// </summary>
        NormalBrush currbrush;
        private void inkPresenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.inkPresenter.CaptureMouse();
            this._isCapture = true;
            
            currbrush = this.DataContext as NormalBrush;
            this._newStroke = new Stroke();
            _newStroke.DrawingAttributes.Width = currbrush.Diameter;
            _newStroke.DrawingAttributes.Height = currbrush.Diameter;

            Color color = currbrush.BrushColor;
            double opacity = currbrush.Opacity ;

            _newStroke.DrawingAttributes.Color = Color.FromArgb((Byte)opacity, color.R, color.G, color.B);
            _newStroke.DrawingAttributes.OutlineColor = Color.FromArgb((Byte)(opacity - 5), color.R, color.G, color.B);

            _newStroke.StylusPoints.Add(e.StylusDevice.GetStylusPoints(this.inkPresenter));
            this.inkPresenter.Strokes.Add(_newStroke);
            currbrush.IsPainted = true;
        }

        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._isCapture)
            {
                if (this._newStroke != null)
                {
                    _newStroke.StylusPoints.Add(e.StylusDevice.GetStylusPoints(this.inkPresenter));
                }
            }
            
        }
        private void Catch()
        {
            try
            {
                if (splitbmp == null)
                {
                    // Without a split buffer, ddd is rendered whole into a new bitmap; the finally
                    // block still runs after this return.
                    im.ImageSource = new WriteableBitmap(ddd, null);
                    return;
                }

                // Tiles are written into the existing bitmap in place, so im.ImageSource must
                // already be a WriteableBitmap covering imgWidth×imgHeight.
                WriteableBitmap b = im.ImageSource as WriteableBitmap;

                int yPartnum = 0;
                int xPartnum = 0;
                // The counts are ceilings: xPartnum columns over imgWidth and yPartnum rows over
                // imgHeight, e.g. 1200×700 gives 3 columns, 2 rows and 6 tiles.
                int ypixelremainder = (imgWidth) % (perspilitpixel);
                int xpixelremainder = (imgHeight) % (perspilitpixel);
                if (ypixelremainder == 0)
                {
                    xPartnum = (imgWidth) / (perspilitpixel);
                }
                else {
                    xPartnum = (imgWidth) / (perspilitpixel) + 1;
                }
                if (xpixelremainder == 0)
                {
                    yPartnum = (imgHeight) / (perspilitpixel);
                }
                else {
                    yPartnum = (imgHeight) / (perspilitpixel) + 1;
                }
                int all = yPartnum * xPartnum;
                
                var xstartpixel = 0;
                var ystartpixel = 0;
                

                for (int i = 0; i < all; i++)
                {
                    var durationx = i % xPartnum;

                    int startX = xstartpixel;
                    int startY = ystartpixel;

                    // Edge tiles are clipped: for width 1200, columns start at 0, 500 and 1000,
                    // and the last one is 200 wide.
                    int remainderx = ((xstartpixel + perspilitpixel) < imgWidth) ? perspilitpixel : (imgWidth - xstartpixel);
                    int remaindery = ((ystartpixel + perspilitpixel) < imgHeight) ? perspilitpixel : (imgHeight - ystartpixel);

                    // The negative offset puts the tile's top-left corner at splitbmp's origin;
                    // anything beyond 500×500 falls outside the buffer.
                    splitbmp.Render(ddd, new CompositeTransform
                    {
                        TranslateX = -startX,
                        TranslateY = -startY,
                        CenterX = 0,
                        CenterY = 0,
                    });

                    splitbmp.Invalidate();

                    // Only the valid remainderx×remaindery part is copied, and BlendMode.None
                    // overwrites the target pixels instead of blending.
                    System.Windows.Media.Imaging.WriteableBitmapExtensions.Blit(b,
                        new Rect(startX, startY, remainderx, remaindery),
                        splitbmp,
                        new Rect(0, 0, remainderx, remaindery),
                        WriteableBitmapExtensions.BlendMode.None);
                    // Render draws over existing content, so the buffer is cleared to keep
                    // transparent parts of the next tile from showing this one.
                    splitbmp.Clear();
                    b.Invalidate();

                    // After the last column, x resets and y moves down by this row's height.
                    if (durationx == (xPartnum - 1))
                    {
                        xstartpixel = 0;
                        ystartpixel = ystartpixel + remaindery;
                    }
                    else {
                        xstartpixel = xstartpixel + remainderx;
                    }

                }
            }
            catch (OutOfMemoryException )
            {
                MessageBox.Show("生成图片内存不足,请保存快照后重启软件再试下，客服QQ：10001000");
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("生成图片失败,请保存快照后重启软件再试下，客服QQ：10001000，错误内容{0}",ex.Message));
            }
            finally {
                this._isCapture = false;//清除笔刷
                this.inkPresenter.Strokes.Clear();
                currbrush.IsPainted = false;//提示已经做了笔刷清除效果

                clearMemory();
            }
        }

        void clearMemory()
        {
            // Trace: the first tick comes after 2000 ms and sets 3000; the second tick sees 3000
            // and stops the timer, so GC.Collect runs twice.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler((object sender, EventArgs e) =>
            {
                GC.Collect();
                if (timer.Interval == TimeSpan.FromMilliseconds(3000))
                {
                    timer.Stop();
                }
                timer.Interval += TimeSpan.FromMilliseconds(1000);


            });
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Start();
        }

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.inkPresenter.ReleaseMouseCapture();
            this._newStroke = null;
            _isCapture = false;
        }
        private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Removes this handler from ddd.SizeChanged; imgWidth, imgHeight and splitbmp keep the
            // size seen here.
            this.ddd.SizeChanged -= new SizeChangedEventHandler(inkPresenter_SizeChanged);
            re.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);


            imgWidth = (int)(e.NewSize.Width);
            imgHeight = (int)(e.NewSize.Height);
            if (e.NewSize.Width >= perspilitpixel)
            {
                if (e.NewSize.Height >= perspilitpixel)
                {
                    splitbmp = new WriteableBitmap(perspilitpixel, perspilitpixel);
                }
            }

        }

    }
}

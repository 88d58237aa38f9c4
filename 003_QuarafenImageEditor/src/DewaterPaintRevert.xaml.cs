/*
 * Lets the user paint ink strokes over a surface and, when the control unloads, bakes them into
 * the bitmap shown by im. Mouse down reads the NormalBrush from DataContext and starts a Stroke,
 * mouse move extends it, and mouse up ends it. The brush's IsPainted flag records that something
 * was drawn. On unload, Catch renders ddd in one pass, or tile by tile through splitbmp when the
 * surface is at least 500 pixels on both sides, then clears the strokes and schedules garbage
 * collection.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Quarafen.ImageEditor
{
    public partial class DewaterPaintRevert : UserControl
    {
        /// <summary>
        /// Stroke being drawn; it is null between mouse up and the next mouse down, which stops
        /// MouseMove from extending it.
        /// </summary>
        private Stroke _newStroke;
        private bool _isCapture;

        /// <summary>
        /// Surface size in pixels, taken from SizeChanged; Catch uses it to split the render into
        /// tiles.
        /// </summary>
        private int imgWidth=100;

        private int imgHeight=100;

        /// <summary>
        /// Edge length of each square tile in Catch.
        /// </summary>
        private const int perspilitpixel = 500; 

        /// <summary>
        /// Scratch bitmap of 500×500 reused for every tile; it stays null when either side of the
        /// surface is under 500, which makes Catch render in one pass.
        /// </summary>
        WriteableBitmap splitbmp;
        public DewaterPaintRevert()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(DewaterPaintRevert_Loaded);
            this.Unloaded += new RoutedEventHandler(DewaterPaintRevert_Unloaded);
        }

        /// <summary>
        /// Bakes only when a stroke was drawn since the last capture; currbrush is still null if
        /// the mouse was never pressed on this control.
        /// </summary>
        void DewaterPaintRevert_Unloaded(object sender, RoutedEventArgs e)
        {
            if (currbrush == null)
                return;
            if (currbrush.IsPainted == true)
            {
                currbrush.IsPainted = false;
                this.Catch();
            }
        }

        void DewaterPaintRevert_Loaded(object sender, RoutedEventArgs e)
        {
            //复原手刷
            if (this.DataContext is RevertBrush1)
            {
                this.dc.Background = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            }

        }
        /// <summary>
        /// Brush taken from DataContext on mouse down and kept for Unloaded and Catch.
        /// </summary>
        NormalBrush currbrush;

        private void inkPresenter_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            inkPresenter.CaptureMouse();
            this._isCapture = true;

            // Diameter sets both stroke width and height, and Opacity (0–255) becomes the alpha;
            // the outline is 5 steps more transparent, e.g. opacity 255 gives fill alpha 255 and
            // outline alpha 250.
            currbrush = this.DataContext as NormalBrush;
            _newStroke = new Stroke();
            _newStroke.DrawingAttributes.Width = currbrush.Diameter;
            _newStroke.DrawingAttributes.Height = currbrush.Diameter;
            var color = currbrush.BrushColor;
            var opacity = currbrush.Opacity;
            _newStroke.DrawingAttributes.Color = Color.FromArgb((byte)opacity, color.R, color.G, color.B);
            _newStroke.DrawingAttributes.OutlineColor = Color.FromArgb((byte)(opacity-5), color.R, color.G, color.B);
            _newStroke.StylusPoints.Add(e.StylusDevice.GetStylusPoints(inkPresenter));
            inkPresenter.Strokes.Add(_newStroke);

            currbrush.IsPainted = true;

        }

        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._isCapture && _newStroke != null)
            {
                this._newStroke.StylusPoints.Add(e.StylusDevice.GetStylusPoints(inkPresenter));
            }
        }

        private void Catch()
        {
            try
            {
                // Small surface: all of ddd is rendered at once into a new bitmap that replaces
                // im's source.
                if (splitbmp == null)
                {
                    im.ImageSource = new WriteableBitmap(this.ddd, null);
                    return;
                }
                // The tiled path writes into the bitmap already on im, so that source must be a
                // WriteableBitmap. Tile counts round up, e.g. 1200×700 gives 3 columns and 2 rows,
                // 6 tiles.
                var targetbmp = im.ImageSource as WriteableBitmap;
                int rowcount = 0;
                int columncount = 0;
                int columnremai = imgWidth % perspilitpixel;
                int rowremai = imgHeight % perspilitpixel;
                if (columnremai == 0)
                    columncount = imgWidth / perspilitpixel;
                else
                    columncount = imgWidth / perspilitpixel + 1;
                if (rowremai == 0)
                    rowcount = imgHeight / perspilitpixel;
                else
                    rowcount = imgHeight / perspilitpixel + 1;
                int bmpcount = columncount * rowcount;
                int px = 0;
                int py = 0;
                for (var i = 0; i < bmpcount; i++)
                {
                    int mv = i % columncount;
                    int tmppx = px;
                    int tmppy = py;
                    // Edge tiles shrink to what remains: in a 1200-wide surface the third column
                    // starts at 1000 and is 200 wide.
                    int wdif = (px + perspilitpixel) < imgWidth ? perspilitpixel : imgWidth - px;
                    int hdif = (py + perspilitpixel) < imgHeight ? perspilitpixel : imgHeight - py;
                    // Shifting ddd by (-px,-py) puts the tile's corner at splitbmp's origin; Blit
                    // then copies the wdif×hdif part to (px,py), overwriting rather than blending.
                    splitbmp.Render(ddd, new CompositeTransform() { TranslateX = -tmppx, TranslateY = -tmppy, CenterX = 0, CenterY = 0 });
                    splitbmp.Invalidate();

                    targetbmp.Blit(new Rect(tmppx, tmppy, wdif, hdif), splitbmp, new Rect(0, 0, wdif, hdif), WriteableBitmapExtensions.BlendMode.None);
                    targetbmp.Invalidate();
                 
                    splitbmp.Clear();



                    // After a row's last column, x returns to 0 and y moves down by that row's
                    // height; otherwise x moves right by this tile's width.
                    if (mv == (columncount - 1))
                    {
                        px = 0;
                        py = py + hdif;
                    }
                    else
                        px = px + wdif;
                }

               
            }
            catch (System.OutOfMemoryException)
            {
                MessageBox.Show("生成图片内存不足,请保存快照后重启软件再试下，客服QQ：123456789");
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("生成图片失败,请保存快照后重启软件再试下，客服QQ：123456789，错误内容{0}",ex.Message));
            }
            finally
            {
                // Runs even when rendering fails, so strokes are dropped and the brush reset in
                // every case.
                _isCapture = false;
                inkPresenter.Strokes.Clear();
                currbrush.IsPainted = false;
                clearMemory();
            }
        }


        /// <summary>
        /// Forces two garbage collections after a capture: the first tick comes at 2 s, the
        /// interval then grows to 3 s, and that second tick stops the timer.
        /// </summary>
        private void clearMemory()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (sender, e) =>
            {
                GC.Collect();
                if (timer.Interval == TimeSpan.FromMilliseconds(3000)) timer.Stop();
                timer.Interval += TimeSpan.FromMilliseconds(1000);
            };
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Start();
        }

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            inkPresenter.ReleaseMouseCapture();
            this._newStroke = null;
            this._isCapture = false;
        }

        /// <summary>
        /// Runs for ddd's first size change only, since it unsubscribes itself; re clips to the new
        /// size, and splitbmp is made only when both sides reach 500.
        /// </summary>
        private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ddd.SizeChanged -= new SizeChangedEventHandler(inkPresenter_SizeChanged);
            re.Rect = new Rect(0d, 0d, e.NewSize.Width, e.NewSize.Height);

            imgWidth = (int)e.NewSize.Width;
            imgHeight = (int)e.NewSize.Height;
            if (e.NewSize.Width >= perspilitpixel && e.NewSize.Height >= perspilitpixel)
                splitbmp = new WriteableBitmap(perspilitpixel, perspilitpixel);

        }
    }
}

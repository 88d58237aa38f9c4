/*
 * Paints brush dabs through a colour-key effect over a surface and, when the control unloads,
 * bakes the result into im's bitmap. Mouse down reads the NormalBrush from DataContext and adds
 * either a Grid of ContentControl dabs, for diameters over 100, or a PathG, and mouse move extends
 * whichever is last in inkPresenter. The brush's PropertyChanged event is watched for "Clear",
 * which wipes everything except the first Image. On unload, Catch renders inkPresenter whole or in
 * 500-pixel tiles, then clears the drawing and schedules garbage collection.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Linq;
using System;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Threading;

namespace Quarafen.ImageEditor
{
    public partial class DewaterPaintingControl : UserControl
    {
        private bool _isCapture;

        /// <summary>
        /// Surface size from the latest SizeChanged, used by Catch for tiling.
        /// </summary>
        private int imgWidth=100;

        private int imgHeight=100;

        private const int perspilitpixel = 500;

        /// <summary>
        /// Scratch bitmap of 500×500, rebuilt on each resize where both sides are at least 500;
        /// while null, Catch renders in one pass.
        /// </summary>
        WriteableBitmap splitbmp;
        public DewaterPaintingControl()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(DewaterPaintingControl_Unloaded);
            this.Loaded += new RoutedEventHandler(PaintingControl_Loaded);
        }

        /// <summary>
        /// Bakes only when something was painted. IsPainted goes to null before Catch, whose
        /// finally sets it to false. The handler then stops listening for Clear.
        /// </summary>
        void DewaterPaintingControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (currbrush == null)
                return;
            if (currbrush.IsPainted == true)
            {
                currbrush.IsPainted = null;
                this.Catch();
            }
            currbrush.PropertyChanged -= new PropertyChangedEventHandler(currbrush_PropertyChanged);
        }

        /// <summary>
        /// Removes every stroke and every child but the first Image, then puts that Image back so
        /// the base picture survives.
        /// </summary>
        void Clear()
        {
            var image = inkPresenter.Children.FirstOrDefault(p => p.GetType() == (typeof(Image)));
            inkPresenter.Children.Clear();
            inkPresenter.Strokes.Clear();
            if (image != null)
                inkPresenter.Children.Add(image);
        }

        void PaintingControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself, so the brush's PropertyChanged is subscribed only once even if the
            // control loads again.
            this.Loaded -= new RoutedEventHandler(PaintingControl_Loaded);
            var currbrush = this.DataContext as NormalBrush;
            currbrush.PropertyChanged += new PropertyChangedEventHandler(currbrush_PropertyChanged);
        }

        void currbrush_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Clear")
                Clear();
        }

        NormalBrush currbrush;
        private void inkPresenter_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            hitpresenter.CaptureMouse();
            this._isCapture = true;
            currbrush = this.DataContext as NormalBrush;
            // The effect keys on the brush colour and takes the 0–255 opacity scaled to 0–1, e.g.
            // 127 gives about 0.498.
            paintopEffect eff = new paintopEffect();
            eff.Opacity = currbrush.Opacity / 255;
            eff.ColorKey = currbrush.BrushColor;

            // Large brushes draw each point as a separate dab inside one Grid; smaller ones draw a
            // PathG.
            if (currbrush.Diameter > 100)
            {

                Grid gd = new Grid();
                gd.Effect = eff;

                gd.IsHitTestVisible = false;
                gd.Opacity = currbrush.Opacity/255;
                inkPresenter.Children.Add(gd);


                // The ContentControl shows the brush object itself. HalfDiameter is negative half
                // the diameter, so adding it centres the dab, e.g. diameter 200 at (300,300) puts
                // its corner at (200,200).
                gd.Children.Add(new ContentControl()
                {
                    Margin = new Thickness(e.GetPosition(inkPresenter).X + currbrush.HalfDiameter, e.GetPosition(inkPresenter).Y + currbrush.HalfDiameter, 0, 0),
                    Content = currbrush
                });
            }
            else
            {
                var pth = new PathG(currbrush, e.GetPosition(inkPresenter));
                pth.IsHitTestVisible = false;
                pth.Effect = eff;
                pth.Add(e.GetPosition(inkPresenter));
                inkPresenter.Children.Add(pth);
            }
            // Tells Unloaded there is something to bake.
            currbrush.IsPainted = true;
        }

        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {

            if (this._isCapture)
            {
                try
                {
                    // When the last child is a PathG, the cast gives null and Add throws; the
                    // catch then extends that PathG instead.
                    var grid = inkPresenter.Children.Last() as Grid;
                    grid.Children.Add(new ContentControl()
                    {
                        Margin = new Thickness(e.GetPosition(inkPresenter).X + currbrush.HalfDiameter, e.GetPosition(inkPresenter).Y + currbrush.HalfDiameter, 0, 0),
                        Content = currbrush
                    });
                }catch{

                    var pth = inkPresenter.Children.Last() as PathG;
                    if(pth != null)
                        pth.Add(e.GetPosition(inkPresenter));
                }
            }
        }


        private void inkPresenter_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Capture was taken on hitpresenter, so it is released there.
            this.hitpresenter.ReleaseMouseCapture();
            this._isCapture = false;
        }


        private void Catch()
        {
            try
            {
                if (splitbmp == null)
                {
                    // Small surface: one render of inkPresenter replaces im's source.
                    im.Source = new WriteableBitmap(this.inkPresenter, null);
                    return;
                }
                // The tiled path writes into the bitmap already on im, so that source must be a
                // WriteableBitmap. Counts round up, e.g. 1300×600 gives 3 columns and 2 rows.
                var targetbmp = im.Source as WriteableBitmap;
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
                    // Edge tiles shrink to what remains, e.g. the last column of a 1300-wide
                    // surface starts at 1000 and is 300 wide.
                    int wdif = (px + perspilitpixel) < imgWidth ? perspilitpixel : imgWidth - px;
                    int hdif = (py + perspilitpixel) < imgHeight ? perspilitpixel : imgHeight - py;
                    // Shifting by (-px,-py) lands the tile's corner at splitbmp's origin. That
                    // region is then copied to (px,py) without blending, and the scratch bitmap is
                    // cleared for the next tile.
                    splitbmp.Render(inkPresenter, new CompositeTransform() { TranslateX = -tmppx, TranslateY = -tmppy, CenterX = 0, CenterY = 0 });
                    splitbmp.Invalidate();

                    targetbmp.Blit(new Rect(tmppx, tmppy, wdif, hdif), splitbmp, new Rect(0, 0, wdif, hdif), WriteableBitmapExtensions.BlendMode.None);
                    splitbmp.Clear();

                    // At the end of a row, x returns to 0 and y moves down by the row height;
                    // otherwise x moves right by the tile width.
                    if (mv == (columncount - 1))
                    {
                        px = 0;
                        py = py + hdif;
                    }
                    else
                        px = px + wdif;
                }
                // Invalidated once, after all tiles are copied.
                targetbmp.Invalidate();
            }
            catch (System.OutOfMemoryException)
            {
                MessageBox.Show("生成图片内存不足,请保存快照后重启软件再试下，客服QQ：123456789");
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("生成图片失败,请保存快照后重启软件再试下，客服QQ：123456789，错误内容{0}", ex.Message));
            }
            finally
            {
                // Runs even on failure: all children, including any Image, and all strokes are
                // removed, and the brush is reset.
                inkPresenter.Children.Clear();
                inkPresenter.Strokes.Clear();
                currbrush.IsPainted = false;
                clearMemory();
            }
        }

        /// <summary>
        /// Collects garbage twice after a capture: first at 2 s, then after a 3 s interval, when
        /// the tick stops the timer.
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

        /// <summary>
        /// hitpresenter becomes 1000 wider and taller than the surface, re clips to the surface,
        /// and the size and splitbmp are refreshed for Catch.
        /// </summary>
        private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            hitpresenter.Width = e.NewSize.Width + 1000;
            hitpresenter.Height = e.NewSize.Height + 1000;

            re.Rect = new Rect(0d, 0d, e.NewSize.Width, e.NewSize.Height);

            imgWidth = (int)e.NewSize.Width;
            imgHeight = (int)e.NewSize.Height;
            if(e.NewSize.Width >= perspilitpixel && e.NewSize.Height >= perspilitpixel)
                splitbmp = new WriteableBitmap(perspilitpixel, perspilitpixel);
                
        }
    }
}

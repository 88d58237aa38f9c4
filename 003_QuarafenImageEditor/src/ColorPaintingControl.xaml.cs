/*
 * Paints with a soft coloured brush: pressing on inkPresenter builds a radial gradient from the
 * ColorStrenthBrush in DataContext and stamps ellipses into cf, and dragging fills the gap between
 * samples with interpolated stamps. On unload, if anything was painted, Catch renders inkPresenter
 * into a bitmap shown by im and clears cf so strokes become part of the image.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media.Imaging;


namespace Quarafen.ImageEditor
{
    public partial class ColorPaintingControl : UserControl
    {
        #region 变量
         /// <summary>
         /// Last stamped point; each move interpolates from here to the new sample.
         /// </summary>
         Point? lastPoint = null;
        RadialGradientBrush brush;
        ColorStrenthBrush currbrush;
        bool _isCapture;
        double BrushSize;

        #endregion

        #region 构造

        public ColorPaintingControl()
        {
            InitializeComponent();
            // Gives ddd a mid-grey background.
            this.ddd.Background = new SolidColorBrush(Color.FromArgb(255,128,128,128));
            this.Unloaded += new RoutedEventHandler(PaintingControl_Unloaded);
        }
        #endregion

        void PaintingControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (currbrush == null) return;
            if (currbrush.IsPainted == true)
            {
                currbrush.IsPainted = false;
                Catch();
            }
        }

        #region inkPresenter_MouseLeftButtonDown
        private void inkPresenter_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            inkPresenter.CaptureMouse();
            _isCapture = true;
            // Colour, strength and diameter are read fresh on every press, so changes take effect
            // from the next stroke.
            currbrush = this.DataContext as ColorStrenthBrush;
            GradientStopCollection _gsc = new GradientStopCollection();
            _gsc.Add(new GradientStop() { Color = currbrush.BrushColor, Offset = 0 });

            // Solid colour up to Strenth/100 of the radius, e.g. Strenth 50 keeps the inner half
            // solid.
            _gsc.Add(new GradientStop() { Color = currbrush.BrushColor, Offset =  currbrush.Strenth/100 });

            // Fades to the same RGB with zero alpha; at offset 1.1 the rim of the ellipse is still
            // slightly visible rather than fully clear.
            _gsc.Add(new GradientStop() { Color = Color.FromArgb(0, this.currbrush.BrushColor.R,this.currbrush.BrushColor.G,this.currbrush.BrushColor.B), Offset = 1.1 });
            brush = new RadialGradientBrush(_gsc);
            BrushSize = currbrush.Diameter;
            lastPoint = e.GetPosition(inkPresenter);
            AddInkPoint(lastPoint.Value);

            // Tells the unload handler that strokes exist and must be cached.
            currbrush.IsPainted = true;
        }
        #endregion

        #region AddInkPoint(Point pt)
        /// <summary>
        /// Adds a brush-sized ellipse centred on pt into cf; Width is used for both offsets because
        /// the shape is round.
        /// </summary>
        private void AddInkPoint(Point pt)
        {
            Ellipse myStroke = new Ellipse();
            myStroke.Width = BrushSize;
            myStroke.Height = BrushSize;

            myStroke.SetValue(Canvas.LeftProperty, pt.X - myStroke.Width / 2);
            myStroke.SetValue(Canvas.TopProperty, pt.Y - myStroke.Width / 2);
            myStroke.Fill = brush;
            cf.Children.Add(myStroke);

        }
        #endregion

        #region Catch 缓存
        /// <summary>
        /// Renders inkPresenter, including the pending ellipses, into a bitmap shown on im, then
        /// clears cf so they are not drawn on top of it again.
        /// </summary>
        private void Catch()
        {
            WriteableBitmap wrb = new WriteableBitmap(this.inkPresenter, null);
            wrb.Invalidate();
            this.im.Source = wrb;
            cf.Children.Clear();
        }
        #endregion


        #region inkPresenter_MouseMove
        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isCapture)
            {
                StylusPointCollection pts = e.StylusDevice.GetStylusPoints(inkPresenter);

                foreach (StylusPoint sp in pts)
                {
                    Point x = new Point(sp.X,sp.Y);
                    // Squared distance: a move of (6,8) gives d=100 and a=1+100/30=4 stamps, each
                    // a quarter of the way further along.
                    double d = (x.X - lastPoint.Value.X) * (x.X - lastPoint.Value.X) + (x.Y - lastPoint.Value.Y) * (x.Y - lastPoint.Value.Y);

                    int a = 1 + (int)(d / 30);
                    for (int i = 1; i <= a; i++)
                    {
                        double w = (x.X - lastPoint.Value.X) / a;
                        double h = (x.Y - lastPoint.Value.Y) / a;

                        Point p = new Point(lastPoint.Value.X + i * w, lastPoint.Value.Y + i * h);

                        AddInkPoint(p);
                    }
                    // The next sample starts from this one, so segments join without gaps.
                    lastPoint = x;
                }
            }
        }
        #endregion

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            inkPresenter.ReleaseMouseCapture();
            _isCapture = false;
        }

        private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the clip re the size of the presenter so stamps past its edges are hidden.
            re.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        }
    }
}

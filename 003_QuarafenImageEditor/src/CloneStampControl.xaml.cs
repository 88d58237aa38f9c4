/*
 * Provides a clone-stamp brush: a Ctrl-click (while ImageEditor.isGettingClonePoint is true)
 * records a source point, and the next press fixes the offset from that source to the pointer.
 * Each drag then stamps soft black ellipses into inkPresenter, and bbb is shifted by the same
 * offset. mou1 marks the matching source spot under the pointer. Strokes stay as live ellipses
 * until Catch renders ddd into a bitmap on im and clears them, which happens when a new source is
 * picked or the control unloads. Brush size and strength come from the StrenthBrush in
 * DataContext, read on each press.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public partial class CloneStampControl : UserControl
    {
        #region Propertys
        /// <summary>
        /// Last stamped position, used as the start of the next interpolated segment during a drag.
        /// </summary>
        Point? lastPoint = null;
        bool _isCapture;
        double BrushSize;
        RadialGradientBrush brush;
        StrenthBrush currbrush;
        bool hasgetstartpoint = false;
        /// <summary>
        /// Source minus first press point, so adding it to any pointer position gives the matching
        /// source position.
        /// </summary>
        Point cloneto;
        Point CloneFrom;
        /// <summary>
        /// Stays true across strokes, so one offset is reused until a new source point is chosen.
        /// </summary>
        bool isCloning = false;
        #endregion
    
        #region Constructor

        public CloneStampControl()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(PaintingControl_Unloaded);
        }
        #endregion


        /// <summary>
        /// Bakes any strokes not yet cached into the image before the control goes away.
        /// </summary>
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
            // Picking a new source flushes pending strokes first, because the old offset no longer
            // applies to them.
            if (ImageEditor.isGettingClonePoint == true)
            {
                this.CloneFrom = e.GetPosition(inkPresenter);
                this.hasgetstartpoint = true;
                this.isCloning = false;
                if (this.currbrush != null)
                {
                    if (this.currbrush.IsPainted == true)
                    {
                        this.currbrush.IsPainted = false;
                        this.Catch();
                    }
                }



            }
            else
            {
                // Without a source point there is nothing to clone from, so the user is prompted
                // and no stroke starts.
                if (hasgetstartpoint == false)
                {
                    MessageBox.Show("按CTRL+单击定义仿制点");
                    return;
                }
                // Example: CloneFrom (100,50) and a press at (300,120) give cloneto (-200,-70); on
                // a 400x200 presenter bbb.Offset becomes (-0.5,-0.35), the offset as a fraction of
                // the presenter size.
                if (isCloning == false)
                {
                    Point p = e.GetPosition(inkPresenter);

                    cloneto = new Point((this.CloneFrom.X - p.X), (this.CloneFrom.Y - p.Y));
                    Point offset = new Point((this.CloneFrom.X - p.X) / inkPresenter.ActualWidth, (this.CloneFrom.Y - p.Y) / inkPresenter.ActualHeight);
                    this.bbb.Offset = offset;
                    this.isCloning = true;
                }
                this.currbrush = this.DataContext as StrenthBrush;
                GradientStopCollection _gsc = new GradientStopCollection();
                _gsc.Add(new GradientStop() { Color = Color.FromArgb(255, 0, 0, 0), Offset = 0 });

                // Opaque up to Strenth/100 of the radius, then fading to transparent at the rim;
                // Strenth 60 keeps the inner 60% solid.
                _gsc.Add(new GradientStop() { Color = Color.FromArgb(255, 0, 0, 0), Offset = currbrush.Strenth / 100 });

                _gsc.Add(new GradientStop() { Color = Color.FromArgb(0, 0, 0, 0), Offset = 1 });
                brush = new RadialGradientBrush(_gsc);
                BrushSize = currbrush.Diameter;
                // Capture is taken on bbbb so moves and the release keep arriving when the pointer
                // leaves the presenter.
                bbbb.CaptureMouse();
                _isCapture = true;
                lastPoint = e.GetPosition(inkPresenter);
                // mou1 sits over the source pixel that corresponds to the press point.
                Canvas.SetLeft(mou1, lastPoint.Value.X + cloneto.X);
                Canvas.SetTop(mou1, lastPoint.Value.Y + cloneto.Y);
                mou1.Visibility = Visibility.Visible;
                AddInkPoint(lastPoint.Value);

                // Marks that there are uncached strokes for the unload and source-change paths to
                // flush.
                currbrush.IsPainted = true;
            }
        }
        #endregion

        #region AddInkPoint(Point pt)
        /// <summary>
        /// Adds one brush-sized ellipse centred on pt; Width is used for both offsets since the
        /// ellipse is round.
        /// </summary>
        private void AddInkPoint(Point pt)
        {
            Ellipse myStroke = new Ellipse();
            myStroke.Width = BrushSize;
            myStroke.Height = BrushSize;

            myStroke.SetValue(Canvas.LeftProperty, pt.X - myStroke.Width / 2);
            myStroke.SetValue(Canvas.TopProperty, pt.Y - myStroke.Width / 2);
            myStroke.Fill = brush;
            inkPresenter.Children.Add(myStroke);

        }
        #endregion

        #region inkPresenter_MouseMove
        /// <summary>
        /// Strokes only paint after an offset exists and while the button is held.
        /// </summary>
        private void inkPresenter_MouseMove(object sender, MouseEventArgs e)
        {
            if (isCloning==false) return;
            if (_isCapture)
            {
                StylusPointCollection pts = e.StylusDevice.GetStylusPoints(inkPresenter);

                foreach (StylusPoint sp in pts)
                {
                    Point x = new Point(sp.X, sp.Y);
                    // d is the squared distance, so the stamp count grows fast with distance: a
                    // move from (0,0) to (6,8) gives d=100, a=4 and stamps at (1.5,2), (3,4),
                    // (4.5,6) and (6,8).
                    double d = (x.X - lastPoint.Value.X) * (x.X - lastPoint.Value.X) + (x.Y - lastPoint.Value.Y) * (x.Y - lastPoint.Value.Y);

                    int a = 1 + (int)(d / 30);
                    for (int i = 1; i <= a; i++)
                    {
                        double w = (x.X - lastPoint.Value.X) / a;
                        double h = (x.Y - lastPoint.Value.Y) / a;

                        Point p = new Point(lastPoint.Value.X + i * w, lastPoint.Value.Y + i * h);

                        AddInkPoint(p);
                    }
                    lastPoint = x;
                }
            }
        }
        #endregion

        private void inkPresenter_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // isCloning is left set so the next stroke keeps the same offset.
            bbbb.ReleaseMouseCapture();
            _isCapture = false;
        }

        #region 缓存
        /// <summary>
        /// Renders ddd with the current strokes into a bitmap, shows it on im and removes the
        /// ellipses so they are not drawn twice.
        /// </summary>
        void Catch()
        {
            WriteableBitmap wrb = new WriteableBitmap(ddd, null);
            wrb.Invalidate();
            im.ImageSource = wrb;
            inkPresenter.Children.Clear();
        }
        #endregion

        private void inkPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the clip geometry re matching the presenter size so stamps outside it stay
            // hidden.
            re.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        }

        #region OnMouseMove
        protected override void OnMouseMove(MouseEventArgs args)
        {
            Point pos = args.GetPosition(this);
            // Before any offset is set cloneto is (0,0), so the marker simply follows the pointer.
            Canvas.SetLeft(mou1, pos.X + cloneto.X);
            Canvas.SetTop(mou1, pos.Y + cloneto.Y);
           
        }
        #endregion

        #region OnMouseLeave
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.mou1.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region OnMouseEnter
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.mou1.Visibility = Visibility.Visible;
        }
        #endregion
    }
}

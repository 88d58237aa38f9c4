/*
 * Lets the user lay out a path of control points over an image and then cut the image to that
 * path, or switch modes and paint brush dabs onto an erase layer. Points live in the coordinates
 * of ViewPortContainer, which Init pads by 500 units on each side of the image. Draw rebuilds the
 * point markers and feeds the curve to pf1/pb1, shifting points back into image coordinates. Mouse
 * handlers on the image add, pick and drag points, and handlers on movingimage shift the whole
 * path. Property changes from the PenProperty DataContext (ct) close or open the path, switch
 * modes, clear, and confirm. Catch snapshots the catcher element into the image source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    public partial class PenControl : UserControl, ICatchUserControl
    {
        /// <summary>
        /// True in pen mode, where clicks place and drag points; false in brush mode (SelectedIndex
        /// 1), where clicks paint dabs into erra and Draw returns early unless forced.
        /// </summary>
        bool ispen = true;
    
        /// <summary>
        /// Marker size in screen pixels; ScalePointSize divides it by the editor scale so markers
        /// keep their on-screen size, e.g. at scale 2 a marker is 4 units wide.
        /// </summary>
        const double PointSize = 8;
        const int PointCount = 3000;
        private RadialGradientBrush r = new RadialGradientBrush(Color.FromArgb(255, 255, 255, 255), Color.FromArgb(0, 255, 255, 255));
        double ScalePointSize { get { return PointSize / EditorViewModel.scale; } }
        /// <summary>
        /// One screen pixel at any zoom, e.g. 0.5 units at scale 2; used for guide lines, the path
        /// stroke and the hit-test slack.
        /// </summary>
        double linesize { get { return 1 / EditorViewModel.scale; } }
        double PointSizeHalf { get { return ScalePointSize / 2; } }

        public PenControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PenControl_Loaded);
            this.Unloaded += new RoutedEventHandler(PenControl_Unloaded);
        }

        /// <summary>
        /// 初始化控制点
        /// </summary>
        public void InitPoints(List<Point> ps, bool isClosed)
        {
            // xx and yy are the margins Init adds around the image. The container is 1000 larger
            // on each axis, so both come to 500, and stored points are shifted by them into
            // container coordinates.
            points = new List<ControlPoint>();
            double xx = (ViewPortContainer.Width - img.ActualWidth) / 2;
            double yy = (ViewPortContainer.Height - img.ActualHeight) / 2;
             
            // For a closed shape the last entry of ps is dropped. Every kept entry becomes a point
            // in the same order, so the index rules below (anchor at every third index) apply to
            // ps as given.
            if (isClosed)
            {
                for (int i = 0; i < ps.Count() - 1; i++)
                {
                     Point p0 = ps[i];
                     Point p1 = new Point(p0.X + xx, ps[i].Y + yy);
                     points.Add(new ControlPoint(p1));
                }
            }
            else
            {
                foreach (Point p in ps)
                {
                     Point p1 = new Point(p.X + xx, p.Y + yy);
                          points.Add(new ControlPoint(p1));
                }
            }
            // First throws when nothing was kept, e.g. an empty ps or a closed ps with one entry.
            PickedPoint = points.First();
            IsClosed = isClosed;
            Draw();

        }
        /// <summary>
        /// Anchors sit at indexes divisible by three, with two handle points between neighbouring
        /// anchors. An open path has 3k+1 entries; a closed one has 3k+3, because two closing
        /// handles follow the last anchor.
        /// </summary>
        List<ControlPoint> points;
        ControlPoint PickedPoint;
        bool IsClosed;
        /// <summary>
        /// isMoving is set while a picked point is dragged in pen mode or a stroke is painted in
        /// brush mode. ismoving covers dragging the whole path by movingimage. lastposition is
        /// where the last brush dab was placed.
        /// </summary>
        bool isMoving = false;
        bool ismoving;
        Point lastposition;
        /// <summary>
        /// Needs img to be laid out, since it reads ActualWidth/ActualHeight. The container size
        /// set here fixes the 500-unit margin that every coordinate conversion subtracts, and erra
        /// is clipped to the image so dabs outside it are hidden.
        /// </summary>
        void Init()
        {
            if (points == null)
            {
                points = new List<ControlPoint>();
            }
            
            isMoving = false;
            ViewPortContainer.Width = img.ActualWidth + 1000;
            ViewPortContainer.Height = img.ActualHeight + 1000;
            erra.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, img.ActualWidth, img.ActualHeight) }; 
        }
        void PenControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the subscriptions made in Loaded, assuming DataContext is still the same
            // PenProperty.
            PropertyBase c = this.DataContext as PropertyBase;
            c.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
            ct.PropertyChanged -= new PropertyChangedEventHandler(ct_PropertyChanged);
            

        }

        void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            this.Catch();
        }
        PenProperty ct;
        void PenControl_Loaded(object sender, RoutedEventArgs e)
        {

            
            // DataContext must be a PenProperty. ct is kept for all later handlers. Focus lets
            // OnKeyDown receive the delete keys.
            PropertyBase c = this.DataContext as PropertyBase;
            c.CatchCommandEvent += new EventHandler(pb_CatchCommandEvent);
             ct = this.DataContext as PenProperty;
            Init();
            ct.PropertyChanged += new PropertyChangedEventHandler(ct_PropertyChanged);
            this.Focus();

        }

        /// <summary>
        /// Each branch checks its own property name, so one notification triggers only the matching
        /// action.
        /// </summary>
        void ct_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ClearErrase")
            {
                clearbrush();
            }
            if (e.PropertyName == "ScaleValue")
            {
                Draw();
            }

            if (e.PropertyName == "IsClosed")
            {
                // pf is the preview figure built by previewinit, so it is closed or opened along
                // with the drawn path.
                IsClosed = ct.IsClosed;
                pf.IsClosed = IsClosed;
                // With fewer than two points, toggling only changes the flags and adds or removes
                // no handles.
                if (points.Count() > 1)
                {
                    if (IsClosed)
                    {
                        //1.闭合,创建辅助点
                        try
                        {
                            // Two closing handles go from the last anchor toward the first: p01
                            // one marker size past the last anchor, p02 two sizes short of the
                            // first. E.g. last (0,0), first (100,0), scale 1: angle 0, p01 (8,0),
                            // p02 (84,0).
                            ControlPoint p0 = points.Last();
                            ControlPoint p1 = points[0];
                            double angel = ConvertPositionAngel(new Point(p0.X, p0.Y), new Point(p1.X, p1.Y));
                            double y = Math.Sin(angel);
                            double x = Math.Cos(angel);
                            ControlPoint p01 = new ControlPoint(new Point(x * ScalePointSize + p0.X, y * ScalePointSize + p0.Y));
                            ControlPoint p02 = new ControlPoint(new Point(p1.X - x * ScalePointSize * 2, -y * ScalePointSize * 2 + p1.Y));

                            points.Add(p01);
                            points.Add(p02);
                        }
                        catch { }
                    }
                    else
                    {
                        //2.解除闭合，删除辅助点
                        try
                        {
                            // Opening drops the two trailing closing handles; any exception is
                            // swallowed, leaving the list as far as it got.
                            ControlPoint p1 = points.Last();
                            points.Remove(p1);
                            p1 = points.Last();
                            points.Remove(p1);
                        }
                        catch
                        {
                        }
                    }
                }
                Draw();
            }
            // Confirms: snapshot first, then reset points and dabs, since clearing first would
            // leave nothing to capture.
            if (e.PropertyName == "OK")
            {
                Catch();
                clearpoints();
                clearbrush();
            }
            if (e.PropertyName == "Clear")
            {
                clearpoints();
                clearbrush();
                if (isPreview)
                {
                    cancelpreview();
                }
            }
            if (e.PropertyName == "SelectedIndex")
            {
                // Index 1 is brush mode and shows the cut preview; any other index returns to pen
                // mode and removes the preview.
                if (ct.SelectedIndex == 1)
                {
                    ispen = false;
                    preview();
                }
                else
                {
                    ispen = true;
                    cancelpreview();
                }
            }
        }
        
        void ct_CommandEvent(object sender, EventArgs e)
        {
            Catch();
        }
        bool isPreview = false;
        public void Catch()
        {
            // ispen is cleared for the capture and restored afterward, so the caller's mode is
            // unchanged.
            var wasPen = ispen;
            ispen = false;
             
            // Captures only with a path of at least two points, or when ColorKey is positive and a
            // preview is already on. Preview is switched on if needed so catcher shows the cut
            // result.
            if (points.Count() > 1 || (ct.ColorKey > 0 && isPreview))
            {
                if (!isPreview)
                {
                    preview();
                }

                // Snapshots catcher into a new bitmap, makes it the image source and drops the
                // mask; the preview flag stays as it was.
                img.Source = new WriteableBitmap(catcher, null);
                img.OpacityMask = null;
            }
            ispen = wasPen;
        }
        /// <summary>
        /// 画折线和贝塞尔曲线
        /// </summary>
        private void Draw(bool force=false)
        {
            // Brush mode skips redrawing; clearpoints passes force so an empty path still gets
            // cleared there.
            if (ispen == false&&force==false)
            {

                return;
            }
            if (points != null)
            {
                // All markers and guide lines are rebuilt on each call, so any offsets given to
                // them during a drag are discarded.
                ViewPortContainer.Children.Clear();
                pathpreview.StrokeThickness = linesize;

                DrawPoints();

                drawbeizer();
            }
            this.Focus();
        }

        /// <summary>
        /// 画点
        /// </summary>
        private void DrawPoints()
        {
            // Sentinel bounds that any real point replaces; with no points the handle is placed
            // from them unchanged.
            int minx = 10000, maxx = -10000, maxy = -10000;
            foreach (ControlPoint p in points)
            {
                minx = Math.Min(minx, p.X);
                 maxx = Math.Max(maxx , p.X);
                 maxy = Math.Max(maxy, p.Y);
                int index = points.IndexOf(p);
                if (PickedPoint == p)
                {
                    // index % 3 chooses the marker: 0 gives an anchor square, 1 or 2 a handle
                    // circle; the picked point is red.
                    DrawPoint(PickedPoint, Colors.Red, index % 3);
                }
                else
                {
                    DrawPoint(p, Color.FromArgb(255, 66, 66, 66), index % 3);
                }
            }


            // The move handle is 40 screen pixels square, centred under the path and 80 screen
            // pixels below its lowest point, in the image's coordinates. E.g. minx 600, maxx 800,
            // maxy 700, scale 1: left 700−20−500 = 180, top 700−20+80−500 = 260.
            double width = 40 / EditorViewModel.scale;

            movingimage.SetValue(Canvas.LeftProperty , (((minx + maxx) / 2.0f-width / 2 - 500)));
            movingimage.SetValue(Canvas.TopProperty , ((maxy - width / 2  +80/EditorViewModel.scale - 500)));
            movingimage.Width = width;
            movingimage.Height = width;
        }

        /// <summary>
        /// 画点
        /// </summary>
        private void DrawPoint(ControlPoint p, Color color, int mod)
        {
            // Offsets by half a marker so the square or circle is centred on the point.
            double x = p.X- PointSizeHalf;
            double y = p.Y- PointSizeHalf;
           
            if (mod == 0)
            {
                var UC = ViewPortContainer.Children;
                Rectangle rect = new Rectangle();
                rect.Width = ScalePointSize;
                // Markers ignore hit testing so clicks reach the image handlers, which pick points
                // by distance instead.
                rect.IsHitTestVisible = false;
                rect.Height = ScalePointSize;
                rect.HorizontalAlignment = HorizontalAlignment.Left;
                rect.VerticalAlignment = VerticalAlignment.Top;
                rect.Margin = new Thickness(x, y, 0, 0);
                
                rect.Fill = new SolidColorBrush(color);
                rect.StrokeThickness = 1;


                rect.Stroke = new SolidColorBrush(Colors.Purple); 

                UC.Add(rect);

                // For every anchor except the first, draws a guide line from the previous entry,
                // which is the handle just before it.
                int index = points.IndexOf(p);
                if (index != 0)
                {

                    ControlPoint l = points[index - 1];
                    var UC1 = ViewPortContainer.Children;
                    Line line = new Line();
                    line.X1 = l.X;
                    line.Y1 = l.Y;
                    line.X2 = p.X;
                    line.Y2 = p.Y;
                    line.IsHitTestVisible = false;
                    line.Stroke = new SolidColorBrush(Colors.Gray);

                    line.StrokeThickness = linesize;


                    UC1.Add(line);
                }
            }
            else
            {
                // Handle points are drawn as circles with an orange outline.
                var UC = ViewPortContainer.Children;
                Ellipse ellipse = new Ellipse();
                ellipse.Width = ScalePointSize;
                ellipse.Height = ScalePointSize;
                ellipse.IsHitTestVisible = false;
                ellipse.HorizontalAlignment = HorizontalAlignment.Left;
                ellipse.VerticalAlignment = VerticalAlignment.Top;
                ellipse.Margin = new Thickness(x, y, 0, 0);


                ellipse.Fill = new SolidColorBrush(color);
                ellipse.StrokeThickness = 1;


                ellipse.Stroke = new SolidColorBrush(Colors.Orange);

                UC.Add(ellipse);

                int index = points.IndexOf(p);
                // A first handle (index%3 == 1) follows its anchor, so the guide line runs from
                // index−1, the anchor.
                if (mod == 1)
                {

                    ControlPoint l = points[index - 1];
                    var UC1 = ViewPortContainer.Children;
                    Line line = new Line();
                    line.X1 = l.X;
                    line.Y1 = l.Y;
                    line.X2 = p.X;
                    line.Y2 = p.Y;
                    line.IsHitTestVisible = false;
                    line.Stroke = new SolidColorBrush(Colors.Gray);

                    line.StrokeThickness = linesize;


                    UC1.Add(line);
                }
                else
                {
                    // Second handles normally get their line from the next anchor's branch; only
                    // the final closing handle has no next anchor, so it is joined to the first
                    // point here.
                    if (mod == 2 && index == points.Count() - 1 && IsClosed)
                    {

                        ControlPoint l = points.First();
                        var UC1 = ViewPortContainer.Children;
                        Line line = new Line();
                        line.X1 = l.X;
                        line.Y1 = l.Y;
                        line.X2 = p.X;
                        line.Y2 = p.Y;
                        line.IsHitTestVisible = false;
                        line.Stroke = new SolidColorBrush(Colors.Gray);
                        line.StrokeThickness = linesize;

                        UC1.Add(line);
                    }
                }
            }

            

        }

        /// <summary>
        /// 获取当前坐标的数组
        /// </summary>
        private Int32[] GetPointArray()
        {
            // Flattens to x0, y0, x1, y1, …; e.g. two points give four ints.
            Int32[] pts = new Int32[points.Count * 2];
            for (int i = 0; i < points.Count; i++)
            {
                pts[i * 2] = points[i].X;
                pts[i * 2 + 1] = points[i].Y;
            }
            return pts;

        }

        /// <summary>
        /// 获取鼠标移动的实际坐标
        /// </summary>
        private ControlPoint GetMousePoint(MouseEventArgs e)
        {
            // Container coordinates, the same space the stored points use.
            return new ControlPoint(e.GetPosition(ViewPortContainer));

        }

        /// <summary>
        /// 删除点
        /// </summary>
        private void RemovePickedPointPoint()
        {
            // Deletes the anchor of the picked point together with its two adjacent handles, then
            // picks a neighbouring anchor.
            if (PickedPoint != null)
            {
                int currentIndex;
                ControlPoint P2=null;
                currentIndex = points.IndexOf(PickedPoint);
                // A picked handle is first mapped to its anchor. Index%3 == 1 belongs to the
                // anchor before it, and index%3 == 2 to the anchor after it, or to anchor 0 for
                // the last closing handle.
                if (currentIndex % 3 == 1)
                {
                    PickedPoint = points[currentIndex - 1];
                    currentIndex--;

                }
                else
                {
                    if (currentIndex % 3 == 2)
                    {
                        if (currentIndex == points.Count - 1)
                        {
                            PickedPoint = points[0];
                            currentIndex = 0;
                        }
                        else
                        {
                            PickedPoint = points[currentIndex + 1];
                            currentIndex++;
                        }
                    }
                }
                if (currentIndex % 3 == 0)
                {
                    if (points.Count() > 1)
                    {
                        try
                        {
                            if (currentIndex == 0)
                            {
                                // Closed a0,h1,h2,a3,…,hc1,hc2: removing h1 and hc2, then moving
                                // h2 to the end, gives a0,a3,…,hc1,h2. So a3 becomes the start,
                                // and hc1,h2 form the closing curve into it.
                                if (IsClosed)
                                {
                                    ControlPoint P01 = points[currentIndex + 1];

                                    points.Remove(P01);
                                    points.Remove(points.Last());


                                    ControlPoint P1 = points[currentIndex + 1];
                                    points.Remove(P1);
                                    points.Add(P1);

                                    P2 = points[currentIndex + 1];
                                }
                                else
                                {
                                    // Open path: the two handles after a0 go, so a3 becomes the
                                    // start and the new pick.
                                    var p01 = points[currentIndex + 1];
                                    var p02 = points[currentIndex + 2];
                                    points.Remove(p01);
                                    points.Remove(p02);
                                    P2 = points[currentIndex + 1];
                                }
                            }
                            else
                            {
                                if (PickedPoint == points.Last())
                                {
                                    // The last anchor of an open path keeps only handles before
                                    // it; both are removed, and the previous anchor, whose index
                                    // is unaffected, is picked.
                                    var p01 = points[currentIndex - 1];
                                    var p02 = points[currentIndex - 2];
                                    points.Remove(p01);
                                    points.Remove(p02);
                                    P2 = points[currentIndex - 3];
                                }
                                else
                                {
                                    // A middle anchor loses the handle on each side. The remaining
                                    // outer handles then join the anchors on either side.
                                    var p01 = points[currentIndex - 1];
                                    var p02 = points[currentIndex + 1];
                                    points.Remove(p01);
                                    points.Remove(p02);
                                    P2 = points[currentIndex - 3];
                                    // After the removals an open list has 3k−1 entries and a
                                    // closed one 3k+1. So a count of 4 only arises for a closed
                                    // two-anchor path: a0,h1,a3,hc2 loses h1 and hc2, leaving
                                    // a0,a3. It is then opened, since one anchor remains once a3
                                    // goes.
                                    if (points.Count() == 4)
                                    {
                                        points.RemoveAt(1);
                                        points.RemoveAt(2);
                                        IsClosed = false;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    // With no handles removed (a lone point), P2 stays null, so nothing is picked
                    // afterward.
                    points.Remove(PickedPoint);
                    PickedPoint = P2;
                    // Keeps the property in step when removing an anchor has opened the path.
                    if (!IsClosed && ct.IsClosed)
                    {
                        ct.IsClosed = false;
                    }
                    Draw();
                }
            }

        }

        private void Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move events coming to the handle while the pointer leaves it.
            ismoving = true;
            movingimage.CaptureMouse();
            movingstartpoint = e.GetPosition(la);
        }
        Point movingstartpoint = new Point(0,0);
        private void Move_MouseMove(object sender, MouseEventArgs e)
        {
            if (ismoving == true)
            {
                // Deltas are measured from the previous move event, and the start point is
                // advanced, so offsets accumulate step by step.
                var current = e.GetPosition(la);
                var deltax = current.X - movingstartpoint.X;
                var deltay = current.Y - movingstartpoint.Y;
                movingstartpoint = current;
                pathpreview.SetValue(Canvas.LeftProperty ,((double)pathpreview.GetValue(Canvas.LeftProperty)+deltax));
                pathpreview.SetValue(Canvas.TopProperty,((double)pathpreview.GetValue(Canvas.TopProperty)+deltay));

                movingimage.SetValue(Canvas.LeftProperty, ((double)movingimage.GetValue(Canvas.LeftProperty) + deltax));
                movingimage.SetValue(Canvas.TopProperty, ((double)movingimage.GetValue(Canvas.TopProperty)+deltay));


                var UI = ViewPortContainer.Children;

                // Markers are shifted only for visual feedback; the stored points change on
                // release.
                foreach (UIElement el in UI)
                {
                    el.SetValue(Canvas.LeftProperty, ((double)el.GetValue(Canvas.LeftProperty) + deltax));
                    el.SetValue(Canvas.TopProperty, ((double)el.GetValue(Canvas.TopProperty) + deltay));
                }
            }
        }

        private void Move_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            movingimage.ReleaseMouseCapture();
            ismoving = false;
            // pathpreview's Canvas offset holds the total drag since it was last reset.
            double xdelta=(double)pathpreview.GetValue(Canvas.LeftProperty);
            double ydelta=(double)pathpreview.GetValue(Canvas.TopProperty);

            if (xdelta == 0 && ydelta == 0)
            {
                return;
            }
            var UI = ViewPortContainer.Children;

            foreach (var p in points)
            {
                // Offsets are truncated to whole units, since the point coordinates are integers,
                // e.g. 12.7 moves points by 12.
                p.X += (int)xdelta;
                p.Y += (int)ydelta; 
            }

            // Resetting the offset keeps the curve, now drawn from the moved points, from being
            // shifted twice.
            pathpreview.SetValue(Canvas.LeftProperty,0.0);
            pathpreview.SetValue(Canvas.TopProperty,0.0);
            Draw();


        }
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a point drag or brush stroke; the redraw shows the final positions.
            isMoving = false;
            Draw();

        }
        /// ////计算角度
        double ConvertPositionAngel(Point soucePoint, Point targetPoint)
        {

            // Direction in radians from source to target via Atan2, e.g. (0,0) to (0,10) gives
            // π/2.
            double vX = targetPoint.X - soucePoint.X;
            double vY = targetPoint.Y - soucePoint.Y;
            double angle = Math.Atan2(vY, vX);
            return angle;
        }
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ispen == false)
            {
                // Brush mode starts a stroke: a new Grid with the brush hardness as opacity holds
                // the first dab, and later moves add dabs to this last Grid.
                isMoving = true;
               
                var p = e.GetPosition(erra );
                lastposition = p;

                Grid  g = new Grid();
                g.Opacity = ct.Hardness;
                g.HorizontalAlignment = HorizontalAlignment.Left;
                g.VerticalAlignment = VerticalAlignment.Top;
                g.IsHitTestVisible = false;
                g.Children.Add( new ContentControl()
                {

                    Margin= new Thickness(p.X + ct.HalfDiameter, p.Y + ct.HalfDiameter, 0, 0),
                    IsHitTestVisible=false,
                    Content = new NormalBrush()
                           {
                               
                               Hardness=ct.Hardness,
                       
                               Diameter=ct.Diameter
                           }
                    } );
                erra.Children.Add(g);
                return;
            }
           


            // Pen mode: a click while the preview is shown only removes the preview.
            ControlPoint mp = GetMousePoint(e);
            if (isPreview)
            {
                cancelpreview();
                return;
            }
            // Picks a point whose coordinates lie strictly within PointSizeHalf + 2·linesize of
            // the click, e.g. ±6 at scale 1. LastOrDefault prefers the highest index when several
            // match.
            PickedPoint = points.Where(p => p.X > mp.X - (PointSizeHalf + linesize * 2) && p.X < mp.X + (PointSizeHalf + linesize * 2) && p.Y > mp.Y - (PointSizeHalf + linesize * 2) && p.Y < mp.Y + (PointSizeHalf + linesize * 2)).LastOrDefault();

            #region 开始画曲线
            // Clicking empty space on an open path appends a new anchor.
            if (isMoving == false && PickedPoint == null && IsClosed == false)//判断鼠标是否按下，并且未选择前一个点，并且路径未闭合
            {
                ControlPoint p0 = GetMousePoint(e);
                try
                {
                    // Last throws on an empty list; the catch skips the handles, so the first
                    // click adds a lone anchor.
                    ControlPoint lastPoint = points.Last();
                    double angel = ConvertPositionAngel(new Point(lastPoint.X, lastPoint.Y), new Point(p0.X, p0.Y));
                    double y = Math.Sin(angel);
                    double x = Math.Cos(angel);
                    //计算前后辅助点的偏移量
                    ControlPoint p01 = new ControlPoint(new Point(x * ScalePointSize + lastPoint.X, y * ScalePointSize + lastPoint.Y));
                    ControlPoint p02 = new ControlPoint(new Point(p0.X - x * ScalePointSize * 2, -y * ScalePointSize * 2 + p0.Y));

                    points.Add(p01);
                    points.Add(p02);
                    // Picking p02 makes the drag that follows shape the handle before the new
                    // anchor.
                    PickedPoint = p02;
                }
                catch
                {

                }
                points.Add(p0);
              



            }
            else
            {
                // A closed path takes no new anchors; the click only reports this.
                if (isMoving == false && IsClosed == true && PickedPoint == null)
                {
                    MessageBox.Show("闭合状态下无法加入锚点");
                }
            }
            #endregion
            Draw();
            #region 鼠标的移动和释放按钮事件 move buttondown

            // Dragging starts only when something is picked, which includes the new handle set
            // above.
            if (PickedPoint != null)
            {
                isMoving = true;
            }
            else
            {
                isMoving = false;
            }
            #endregion
            (this.DataContext as PenProperty).IsPainted = true;
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (ispen == false)
            {
                // The brush cursor follows the pointer in this control's coordinates and is shown
                // only in brush mode.
                Point p = e.GetPosition(this);
                Canvas.SetLeft(virtualcursor, p.X);
                Canvas.SetTop(virtualcursor, p.Y);
                virtualcursor.Visibility = System.Windows.Visibility.Visible;
                if (isMoving == true)
                {
                    
                    var p1 = e.GetPosition(erra );
                    // A new dab is added only after the pointer has moved more than 4 units on
                    // either axis from the last one.
                    if (Math.Abs(p1.X - lastposition.X) > 4 || Math.Abs(p1.Y - lastposition.Y) > 4)
                    {
                        lastposition = p1;
                        // Dabs go into the Grid created on mouse down; if the last child is not a
                        // Grid, the move is ignored.
                        var g1 =erra .Children.Last()  as Grid;
                        if (g1 == null)
                        {
                            return;
                        }
                        g1.Children.Add(new ContentControl()
                        {
                            Margin = new Thickness(p1.X + ct.HalfDiameter, p1.Y + ct.HalfDiameter, 0, 0),
                            IsHitTestVisible = false,
                            Content = new NormalBrush()
                                   {
                                       Hardness = ct.Hardness, 
                                       Diameter = ct.Diameter
                                   }
                        });
                    }
                    
                }
                return;
            }
            virtualcursor.Visibility = System.Windows.Visibility.Collapsed;
            if (PickedPoint != null)
            {
                if (isMoving)
                {
                    // The old position is saved before overwriting, so anchors can carry their
                    // handles by the same delta.
                    int px=PickedPoint.X;
                    int py=PickedPoint.Y;
                    int currentIndex;
                    currentIndex = points.IndexOf(PickedPoint);
                    ControlPoint p0 = GetMousePoint(e);
                    PickedPoint.X = p0.X;
                    PickedPoint.Y = p0.Y;
                    if (PickedPoint != null)
                    {
                        currentIndex = points.IndexOf(PickedPoint);
                        // Only anchors move their handles; a dragged handle moves alone.
                        if (currentIndex % 3 == 0)
                        {
                            if (points.Count() > 1)
                            {
                               
                                    try
                                    {
                                        // The first anchor carries handle 1, and on a closed path
                                        // also the last entry, the closing handle before it.
                                        if (points[0] == PickedPoint)
                                        {
                                            points[1].X += p0.X - px;
                                            points[1].Y += p0.Y - py;

                                            if (IsClosed)
                                            {
                                                points.Last().X += p0.X - px;
                                                points.Last().Y += p0.Y - py;

                                            }

                                        }
                                        else
                                        {
                                            // The last anchor of an open path has only the handle
                                            // before it.
                                            if (points.Last() == PickedPoint)
                                            {
                                                points[currentIndex - 1].X += p0.X - px;
                                                points[currentIndex - 1].Y += p0.Y - py;
                                            }
                                            else
                                            {
                                                // A middle anchor carries the handles on both sides,
                                                // e.g. a 5-unit drag to the right moves all three
                                                // points 5 units right.
                                                points[currentIndex - 1].X += p0.X - px;
                                                points[currentIndex - 1].Y += p0.Y - py;
                                                points[currentIndex + 1].X += p0.X - px;
                                                points[currentIndex + 1].Y += p0.Y - py;
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                               
                            }
                        }
                        
                    }
                    Draw();
                }
            }
        }

        protected override void  OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Keys only act in pen mode; any key while the preview is shown just removes it.
            if (ispen)
            {
                if (isPreview)
                {
                    cancelpreview();
                    return;
                }
                // Delete, Backspace and the keypad decimal key remove the picked anchor.
                if (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Decimal)
                {
                    RemovePickedPointPoint();
                }
            }
        }
        private void clearbrush()
        {
            // Keeps the first child of erra and removes all brush strokes; First throws if erra is
            // empty.
            var o = erra .Children.First();
            erra .Children.Clear();
            erra .Children.Add(o);
        }
        private void clearpoints()
        {
            PickedPoint = null;
            
            points.Clear();
            PointCollection pc = new PointCollection();
            // pb1 is emptied here because drawbeizer returns early for an empty list and would
            // leave the old curve.
            pb1.Points = pc;
            ct.IsClosed = false;
            IsClosed = false;
            cancelpreview();
            
            // Forced, so markers are cleared even in brush mode.
            Draw( true);
        }
        private void preview()
        {
            // Builds the preview figure and uses oddgeo to cover the whole image in erase mode or
            // nothing otherwise. The nearly transparent container hides the point markers.
            isPreview = true;
            previewinit();
            if (ct.IsErrase)
            {
                oddgeo.Rect =   new Rect(0, 0, ct.ImageWidth, ct.ImageHeight );
            }
            else
            {
                oddgeo.Rect = new Rect(0, 0, 0, 0);
            }
            priviewimg.Visibility = System.Windows.Visibility.Collapsed;

            ViewPortContainer.Opacity = 0.01;
        }
        private void cancelpreview()
        {
            // Returns early when no preview is shown, so repeated calls restore nothing twice.
            if (!isPreview)
                return;
            isPreview = false;

          
            oddgeo.Rect = new Rect(0, 0, 0, 0);
            img.Opacity =1;
            img.OpacityMask = null;
            priviewimg.Visibility = System.Windows.Visibility.Visible;
            ViewPortContainer.Opacity = 1;

        }
        private void previewinit()
        {

            // Same 500-unit margin as drawbeizer; points are shifted back into image coordinates.
            double xx = (ViewPortContainer.Width - img.ActualWidth) / 2;
            double yy = (ViewPortContainer.Height - img.ActualHeight) / 2;

            PointCollection pc = new PointCollection();
            if (points.Count() != 0)
            {
                Point p = new Point(points[0].X -  xx, (points[0].Y -  yy));
                pf.StartPoint = p;
                foreach (ControlPoint pp in points)
                {
                    if (points[0] != pp)
                    {
                         
                        Point p1 = new Point(pp.X - xx, (pp.Y  - yy));
                        pc.Add(p1);
                    }


                }
                // Repeating the start point completes the closing segment after the two closing
                // handles, e.g. two closed anchors: start a0, then h1,h2,a3,hc1,hc2,a0.
                if (IsClosed)
                {
                    pc.Add(p);
                }
            }
            this.pb.Points = pc;

        }
        /// <summary>
        /// 画贝塞尔曲线接口
        /// </summary>
        private void drawbeizer()
        {
            // With no points the figure is left untouched.
            if (points.Count() == 0)
                return;

            double xx = (ViewPortContainer.Width - img.ActualWidth) / 2;
            double yy = (ViewPortContainer.Height - img.ActualHeight) / 2;

            // The first point becomes the figure start, and the rest follow in order in groups of
            // handle, handle, anchor.
            var p=new Point(points[0].X -  xx, (points[0].Y - yy));
            pf1.StartPoint = p;
            PointCollection pc = new PointCollection();
            foreach (ControlPoint pp in points)
            {
                if (points[0] != pp)
                {
                    pc.Add(new Point(pp.X - xx, (pp.Y - yy)));
                }


            }
            // On a closed path the start is appended as the end of the last segment, after the
            // closing handles.
            if (IsClosed)
            {
                pc.Add(p);
            }
            pb1.Points = pc;
        }

    }
}

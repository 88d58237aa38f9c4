/*
 * Lets the user edit, with the mouse and the Delete key, the control points of the curve a text
 * follows, for the PathTextContainer set as DataContext. Points live in one list in the order
 * anchor, handle, handle, anchor and so on; a point's index modulo 3 decides whether it is an
 * anchor (0) or a handle (1 or 2), and every edit keeps that pattern. On Loaded the container's
 * points are mapped into a viewport padded by 500 on each side, and Draw then rebuilds the markers
 * and the curve from the list. Mouse handlers pick, add and drag points; container PropertyChanged
 * events reload the points, redraw them or toggle closing. A separate drag handle pans the whole
 * path and commits the offset into the points on release.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Shapes;
using Quarafen.ImageEditor;
using Line = System.Windows.Shapes.Line;
using TextOnAPath;
using System.Linq;

namespace ValriLia
{
    /// <summary>
    ///     A control that is used to edit the path a text follows.
    /// </summary>

    #region public class TextPenControl : UserControl ...

    public partial class TextPenControl : UserControl
    {
        /// <summary>
        /// Marker size in pixels at DialogScale 1; ScalePointSize divides it by the dialog scale,
        /// so at scale 2 markers are 5 wide.
        /// </summary>
        private const double PointSize = 10;
        private const int PointCount = 3000;

        /// <summary>
        /// When true the first anchor is not repeated at the end; instead the last two points are
        /// the handles of the segment back to points[0].
        /// </summary>
        private bool IsClosed;//是否闭合

        /// <summary>
        /// Set by preview and cleared by cancelpreview; while set, the next mouse-down or key press
        /// only cancels the preview.
        /// </summary>
        private bool isPreview;

        /// <summary>
        /// Ordered anchor, handle, handle, anchor…; an open path with n anchors holds 3(n-1)+1
        /// points, a closed one 3n.
        /// </summary>
        private List<ControlPoint> points;
        /// <summary>
        /// Selected point: drawn red, moved by Image_MouseMove while isMoving is set, and the
        /// target of Delete.
        /// </summary>
        private ControlPoint PickedPoint;
        /// <summary>
        /// Set on a mouse-down that leaves a point picked, cleared on mouse-up; separate from
        /// ismoving, which tracks panning.
        /// </summary>
        private bool isMoving;

        private Point lastposition;

        private RadialGradientBrush fadeBrush = new RadialGradientBrush(Color.FromArgb(255, 255, 255, 255), Color.FromArgb(0, 255, 255, 255));

        /// <summary>
        /// Marker size in viewport units; shapes and the hit tolerance in Image_MouseLeftButtonDown
        /// use it and its half.
        /// </summary>
        private double ScalePointSize
        {
            get {
                return PointSize / DialogViewModel.DialogScale;
            }
        }
        /// <summary>
        /// Stroke width that stays one screen pixel thick; at EditorViewModel.scale 2 it is 0.5.
        /// </summary>
        private double linesize
        {
            get {
                return 1d / EditorViewModel.scale;
            }
        }
        private double PointSizeHalf
        {
            get {
                return ScalePointSize / 2;
            }
        }

        public TextPenControl(bool aa)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TextPenControl"/> class.
        /// </summary>
        public TextPenControl()
        {
            // Setup waits for Loaded because Init reads mas.ActualWidth and PenControl_Loaded
            // reads the DataContext.
            InitializeComponent();

            Loaded += PenControl_Loaded;
            Unloaded += PenControl_Unloaded;
        }

        public TextPenControl(double pixelwidth, double pixelheight)
        {
        }

        //一开始加载点的方法
        private void InitPoints(List<Point> ps)
        {
            //闭合状态
            IsClosed = ps.Count > 0 && ps.Last().X == ps.First().X && ps.Last().Y == ps.First().Y;

            // The list is replaced before the count check, so a failed load leaves the short list
            // in place rather than the old one.
            points = new List<ControlPoint>();

            // Init made the viewport 1000 larger than mas in both directions, so left and top are
            // 500 and a mas point (20,30) lands at (520,530); previewinit and drawbeizer subtract
            // the same offsets.
            double left = (ViewPortContainer.Width - mas.ActualWidth) / 2;
            double top = (ViewPortContainer.Height - mas.ActualHeight) / 2;
            if (this.IsClosed)
            {
                // In the closed case the last input point repeats the first, so the copy stops one
                // short and the closing segment comes from the last two handles.
                for (int i = 0; i < Helps.Count(ps) - 1; i++)
                {
                    var p = ps[i];
                    Point sp = new Point(p.X+left, ps[i].Y+top);
                    points.Add(new ControlPoint(sp));
                }
            }
            else
            {
                foreach (Point p in ps)
                {
                    Point sp = new Point(p.X+left, p.Y+top);
                    points.Add(new ControlPoint(sp));

                }
            }
            // Fewer than two points shows the message and returns before PickedPoint is set or
            // anything is drawn.
            if (this.points.Count < 2)
            {
                MessageBox.Show("没有任何点或只有一个点！编辑失败。");
                return;
            }
            // The first anchor starts out selected.
            PickedPoint = this.points.First();
            Draw();
        }
        //初始化
        private void Init()
        {
            if (points == null)
            {
                // Keeps the existing list when Init runs again, so loaded points survive a repeat
                // Loaded.
                points = new List<ControlPoint>();
            }
            isMoving = false;


            // The 1000 of padding lets points and handles be dragged up to 500 past each edge of
            // mas.
            ViewPortContainer.Width = mas.ActualWidth + 1000;
            ViewPortContainer.Height = mas.ActualHeight + 1000;

            // Clips erra to the mas area, so nothing drawn there shows outside it.
            this.erra.Clip = new RectangleGeometry { Rect = new Rect(new Point(0, 0), new Point(mas.ActualWidth,mas.ActualHeight)) };
        }
        void PenControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded detaches the handlers through Dispose, so a control that is loaded again
            // re-subscribes in PenControl_Loaded.
            Dispose();
        }
        void PenControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every later handler casts the DataContext the same way, so it must be a
            // PathTextContainer by the time Loaded fires.
            PathTextContainer ct = this.DataContext as PathTextContainer;


            // Init has to run before InitPoints, because InitPoints takes its 500 offsets from the
            // viewport size Init sets.
            Init();

            
            List<Point> ps = new List<Point>();
            if (ct.FileName != "defaultpath")
            {
                Point o = new Point();
                var oldpoints = ct.getPoint(true, out o);
                Rect rect = ct.GetRect();
                var convert = new StringToPathGeometryConverter();
                Geometry g = convert.Convert(ct.Data.Data); ;
                Rect size = g.Bounds;
                // Example: ct.width 200 and rect.Width 100 give rate 2; a point (10,5) with
                // CanvasLeft 50, CanvasTop 40, relleft 3 and reltop 0 maps to (10*2+50+3*2,
                // 5*2+40+0) = (76,50).
                double rate = ct.width / rect.Width;
                double relleft = (rect.Width - ct.Data.Width) / 2 - size.X / 1;
                double reltop = (rect.Height - ct.Data.Height) / 2 - size.Y / 1;
                //修饰点
                foreach (Point p in oldpoints)
                {
                    ps.Add(new Point(p.X * rate + ct.CanvasLeft + relleft*rate, p.Y * rate + ct.CanvasTop + reltop*rate));
                }
                // The font is scaled by the same rate as the points, so 12 becomes 24 at rate 2.
                ct.FontSize = ct.FontSize * rate;
            }
            else 
            {
                Point o = new Point();
                // For "defaultpath" the points are used at their own scale and only moved by the
                // canvas position.
                var oldpoints = ct.getPoint(false, out o);
                foreach (Point p in oldpoints)
                {
                    ps.Add(new Point(p.X + ct.CanvasLeft, p.Y + ct.CanvasTop));
                }
                
            }
            this.InitPoints(ps);
            // Subscribed after the first InitPoints; Dispose removes this handler again.
            ct.PropertyChanged += ct_PropertyChanged;
            // Focus is needed so OnKeyDown receives Delete.
            this.Focus();
        }

        void ct_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UndateAndReInit")
            {
                // The point reload waits 1000 ms on a timer after UpdateSource, and those points
                // go to InitPoints without the rate and offset mapping that ReInit applies.
                pathpreview.UpdateSource();
                UIHelper.SetTimeout(1000, () =>
                {
                    Point o = new Point();
                    InitPoints((this.DataContext as PathTextContainer).getPoint(true, out o));
                });
            }
            else if (e.PropertyName == "ReInit")
            {
                // The new path is placed as on load: scaled by rate, centred in its rectangle and
                // moved to the container's canvas position.
                PathTextContainer ct = this.DataContext as PathTextContainer;
                Point o = new Point();
                Rect rect = ct.GetRect();
                Rect size = new StringToPathGeometryConverter().Convert(ct.Data.Data).Bounds;
                double rate = ct.width / rect.Width;
                double relleft = (rect.Width - ct.Data.Width) / 2 - size.X;
                double reltop = (rect.Height - ct.Data.Height) / 2 - size.Y;
                InitPoints(ct.getPoint(true, out o).Select(p => new Point(p.X * rate + ct.CanvasLeft + relleft * rate, p.Y * rate + ct.CanvasTop + reltop * rate)).ToList());
            }
            else if (e.PropertyName == "ScaleValue")
            {
                Draw();
            }
            else if (e.PropertyName == "IsClosed") {
                // The local flag is flipped rather than read from the container, so each IsClosed
                // notification toggles once; any preview is cancelled first so it is not left
                // showing the old shape.
                cancelpreview();
                IsClosed = !IsClosed;
                pf.IsClosed = IsClosed;

                // With a single point there is no segment to add or remove, so only the flag
                // changes and the curve is redrawn.
                if (Helps.Count(points) > 1) { 
                    if (IsClosed) {
                        
                        try
                        {
                            ControlPoint p = points.Last();
                            ControlPoint firstp = points[0];
                            // Two handles are appended on the line from the last anchor toward the
                            // first: one at ScalePointSize past the last anchor and one at twice
                            // that before the first. Example: last (0,0), first (100,0), size 10
                            // gives angle 0, so p1 = (10,0) and p2 = (80,0).
                            double temp = ConvertPositionAngel(new Point(p.X, p.Y), new Point(firstp.X, firstp.Y));
                            double sin = Math.Sin(temp );
                            double cos = Math.Cos(temp );
                            ControlPoint p1 = new ControlPoint(new Point(cos * this.ScalePointSize + p.X, sin * this.ScalePointSize + p.Y));
                            ControlPoint p2 = new ControlPoint(new Point(firstp.X - cos * this.ScalePointSize * 2, -sin * this.ScalePointSize * 2 + firstp.Y));
                            this.points.Add(p1);
                            this.points.Add(p2);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            // Opening drops the two closing handles, the last two points, which
                            // are exactly what closing appended.
                            ControlPoint p = points.Last();
                            this.points.Remove(p);
                            p = points.Last();
                            this.points.Remove(p);
                        }
                        catch
                        {
                        }
                    }

                }

                Draw();
            }
        }


        void ct_CommandEvent(object sender, EventArgs e)
        {
            Catch();
        }

        public void Catch()
        {
        }

        #region private void Draw() ...
        /// <summary>
        /// Draws this instance.
        /// </summary>
        private void Draw(bool isforbit=false)
        {
            // Every redraw clears the viewport and rebuilds all markers and lines, so nothing
            // drawn there outlives the next Draw.
            if (points != null)
            {
                ViewPortContainer.Children.Clear();
                DrawPoints();
                drawbeizer();
            }
            // Drawing refocuses the control so Delete keeps working after clicks.
            this.Focus();
            
        }
        #endregion private void Draw() ...

        #region private void DrawPoints() ...
        private void DrawPoints()
        {
            // Bounds start at ±10000 so the first point replaces them; only the left, right and
            // bottom extents are kept, as the drag handle sits centred below the path.
            int drawmixx = 10000;
            int drawmaxx = -10000;
            int drawmaxy = -10000;
            foreach (ControlPoint p in points)
            {
                drawmixx = Math.Min(drawmixx, p.X);
                drawmaxx = Math.Max(drawmaxx, p.X);
                drawmaxy = Math.Max(drawmaxy, p.Y);
                // The index modulo 3 chooses the marker: a rectangle for anchors, an ellipse for
                // handles.
                int mod = points.IndexOf(p);
                if (PickedPoint == p)
                {
                    DrawPoint(p, Colors.Red, mod % 3);
                }
                else {
                    DrawPoint(p, Color.FromArgb(255, 99, 99, 99), mod % 3);
                }

            }

            // The drag handle is 40 screen pixels wide and sits 80 below the lowest point. Example
            // at DialogScale 1 with x from 600 to 800 and bottom 700: left = 700-20-500 = 180 and
            // top = 700-20+80-500 = 260; the 500 undoes the viewport padding.
            double loop = Convert.ToDouble(40 / DialogViewModel.DialogScale);
            movingimage.SetValue(Canvas.LeftProperty, Convert.ToDouble((drawmixx+drawmaxx)/2f - loop / 2  - 500));
            movingimage.SetValue(Canvas.TopProperty, Convert.ToDouble(drawmaxy - loop / 2 +80/DialogViewModel.DialogScale - 500));
            movingimage.Width = loop;
            movingimage.Height = loop;
        }
        #endregion private void DrawPoints() ...

        #region private void DrawPoint(ControlPoint p, Color color) ...
        private void DrawPoint(ControlPoint p, Color color,int mod)
        {
            // The margin puts the marker's top-left corner half a size up and to the left, so the
            // marker is centred on the point.
            double offsetX = p.X - PointSizeHalf;
            double offsetY = p.Y - PointSizeHalf;

            if (mod == 0) {
                ///所谓的锚点
                #region
                ViewPortContainer.Children.Add(new Rectangle
                {

                    Width = ScalePointSize,
                    IsHitTestVisible = false,
                    Height = ScalePointSize,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(offsetX, offsetY, 0, 0),
                    Fill = new SolidColorBrush(color),
                    Stroke = new SolidColorBrush(Colors.Red),
                    StrokeThickness = 1
                });
                #endregion
                // An anchor other than the first gets a gray line back to the handle before it,
                // the second handle of its incoming segment.
                int currentIndex = points.IndexOf(p);
                if (currentIndex != 0)
                {
                    ControlPoint lp = points[currentIndex - 1];
                    ViewPortContainer.Children.Add(new Line { X1 = lp.X, Y1 = lp.Y, X2 = p.X, Y2 = p.Y, IsHitTestVisible = false, Stroke = new SolidColorBrush(Colors.Gray), StrokeThickness = this.linesize });
                }
            }
            else if (mod == 1 || mod == 2)
            {
                ///所谓锚点的手柄
                #region
                var e = new Ellipse();
                e.Width = ScalePointSize;
                e.Height = ScalePointSize;
                e.IsHitTestVisible = false;
                e.HorizontalAlignment = HorizontalAlignment.Left;
                e.VerticalAlignment = VerticalAlignment.Top;
                e.Margin = new Thickness(offsetX, offsetY, 0, 0);
                e.Fill = new SolidColorBrush(color);
                e.Stroke = new SolidColorBrush(Colors.Red);
                e.StrokeThickness = 1;
                ViewPortContainer.Children.Add(e);
                #endregion
                // A first handle (mod 1) is joined to the anchor before it; a second handle (mod
                // 2) is joined to its anchor when that anchor is drawn.
                int currentIndex = points.IndexOf(p);
                if (mod == 1)
                {
                    ControlPoint lp = points[currentIndex - 1];
                    ViewPortContainer.Children.Add(new Line { X1 = lp.X, Y1 = lp.Y, X2 = p.X, Y2 = p.Y, IsHitTestVisible = false, Stroke = new SolidColorBrush(Colors.Gray), StrokeThickness = this.linesize });
                }
                else if (mod == 2)
                {
                    // The last handle of a closed path belongs to the segment ending at points[0],
                    // so it is joined to the first anchor.
                    if (currentIndex == Helps.Count(points) - 1 && IsClosed)
                    {
                        ControlPoint lp = points.First();
                        ViewPortContainer.Children.Add(new Line { X1 = lp.X, Y1 = lp.Y, X2 = p.X, Y2 = p.Y, IsHitTestVisible = false, Stroke = new SolidColorBrush(Colors.Gray), StrokeThickness = this.linesize });
                    }
                }
            }
        }
        #endregion private void DrawPoint(ControlPoint p, Color color) ...

        /// <summary>
        /// Flattens the list into x0,y0,x1,y1,…, so the array is twice as long as the list.
        /// </summary>
        private int[] GetPointArray()
        {
            int[] ps = new int[points.Count * 2];
            for (int i = 0; i < points.Count; i++)
            {
                ps[i * 2] = points[i].X;
                ps[i * 2 + 1] = points[i].Y;
            }
            return ps;
        }

        private ControlPoint GetMousePoint(MouseEventArgs e)
        {
            // Mouse position relative to the viewport, the same space the points are stored in.
            return new ControlPoint(e.GetPosition(ViewPortContainer));
        }
        //删除标记过的小黄点
        //思路:判断删除点是哪类点如果是锚点那么将杀死两条线，并将相关点移到尽头
        private void RemovePickedPointPoint()
        {
            if (PickedPoint != null)
            {

                // Only anchors (index modulo 3 is 0) are removed; picking a handle and pressing
                // Delete does nothing.
                int currentIndex = points.IndexOf(PickedPoint);
                ControlPoint swing = null;
                //删除锚点
                if (currentIndex % 3 == 0)
                {
                    if (Helps.Count(points) > 1)
                    {
                        try
                        {
                            // In a closed path the first anchor's two handles are removed, and the
                            // handle after them is moved to the end so it becomes the second
                            // handle of the new closing segment. Its anchor, now at index 1,
                            // becomes the new start and is selected.
                            if (currentIndex == 0)//如果是开始的锚点
                            {
                                if (IsClosed)
                                {
                                    ControlPoint control = points[currentIndex + 1];
                                    points.Remove(control);
                                    points.Remove(points.Last());
                                    ControlPoint p = points[currentIndex + 1];//原来始点候的右边一的点
                                    points.Remove(p);
                                    points.Add(p);
                                    swing = points[currentIndex + 1];

                                }
                                else
                                {
                                    // In an open path the two handles after the first anchor go,
                                    // and the next anchor becomes the new start and the selection.
                                    ControlPoint pp = points[currentIndex + 1];
                                    ControlPoint edge = points[currentIndex + 2];
                                    points.Remove(pp);
                                    points.Remove(edge);
                                    swing = points[currentIndex + 1];
                                }
                            }
                            else if (PickedPoint == points.Last())
                            {
                                // The last anchor of an open path takes its two incoming handles
                                // with it, and the anchor before becomes selected.
                                ControlPoint pp = points[currentIndex - 1];
                                ControlPoint edge = points[currentIndex - 2];
                                points.Remove(pp);
                                points.Remove(edge);
                                swing = points[currentIndex - 3];
                            }
                            else
                            {

                                // A middle anchor loses its own handle on each side, and the
                                // previous anchor's outgoing handle and the next anchor's incoming
                                // handle form the merged segment. Example: [A0,H1,H2,A3,H4,H5,A6],
                                // delete A3, gives [A0,H1,H5,A6].
                                ControlPoint left = points[currentIndex - 1];
                                ControlPoint right = points[currentIndex + 1];
                                points.Remove(left);
                                points.Remove(right);
                                swing = points[currentIndex - 3];
                                // A closed path with two anchors is down to [A0,H1,A3,H5] here;
                                // both handles are removed as well, so only the first anchor
                                // remains and the path is open.
                                if (Helps.Count(points) == 4)
                                {
                                    points.RemoveAt(1);
                                    points.RemoveAt(2);
                                    IsClosed = false;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The anchor itself is removed even if the index arithmetic above threw and
                    // was swallowed; swing is then left null.
                    points.Remove(PickedPoint);

                    PickedPoint = swing;
                    Draw();

                }

            }


        }
        #region private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) ...
        /// <summary>
        /// Handles the MouseLeftButtonUp event of the Image control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMoving = false;//释放
            Draw();
        }
        #endregion private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) ...

        private double ConvertPositionAngel(Point soucePoint,Point targetPoint)
        {

            // Angle in radians from source to target, in the range -π to π, with y growing
            // downwards as on screen.
            return Math.Atan2(targetPoint.Y - soucePoint.Y, targetPoint.X - soucePoint.X);
        }
        #region private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) ...
        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Image control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //移动记录
            ControlPoint mp = GetMousePoint(e);

            // A click during preview only ends the preview.
            if (isPreview)
            {
                cancelpreview();
                return;
            }

            // Hit test with a tolerance of half a marker plus two line widths (10/2+2 = 7 at both
            // scales 1); LastOrDefault lets a point later in the list, drawn on top, win.
            PickedPoint = points.Where(p => p.X > mp.X - PointSizeHalf-linesize*2 && p.X < mp.X + PointSizeHalf + linesize * 2
                && p.Y > mp.Y - PointSizeHalf - linesize * 2 && p.Y < mp.Y + PointSizeHalf + linesize * 2).LastOrDefault();

            //添加锚点，加自动添加切线
            if (!(isMoving) && PickedPoint == null && !IsClosed)
            {
                ControlPoint me = this.GetMousePoint(e);

                // On an empty list Last throws, the catch skips the handles, and only the anchor
                // is added.
                try
                {
                    ControlPoint p = points.Last();
                    double temp = this.ConvertPositionAngel(new Point(p.X, p.Y), new Point(me.X, me.Y));
                    double sin = Math.Sin(temp);
                    double cos = Math.Cos(temp);
                    // Same layout as when closing: the first handle goes ScalePointSize from the
                    // last anchor toward the click, the second twice that before the new anchor.
                    ControlPoint p1 = new ControlPoint(new Point(cos * ScalePointSize + p.X, sin * this.ScalePointSize + p.Y));
                    ControlPoint p2 = new ControlPoint(new Point(me.X - cos * this.ScalePointSize * 2, -sin * this.ScalePointSize * 2 + me.Y));
                    this.points.Add(p1);
                    this.points.Add(p2);
                    // Selecting the new anchor's incoming handle makes the rest of the same press
                    // drag it, shaping the segment.
                    this.PickedPoint = p2;
                }
                catch
                {
                }
                this.points.Add(me);
            }
            else
                if (!isMoving && IsClosed && PickedPoint == null)
                {
                    // A closed path cannot grow, because its last points are already the closing
                    // handles.
                    MessageBox.Show("闭合状态下无法加入锚点");
                }
            Draw();
            //释放
            if (PickedPoint != null)
            {
                // A press only starts a drag when a point ended up picked, either by the hit test
                // or as the new handle.
                this.isMoving = true;
                

            }
            else
            {
                isMoving = false;
            }
        }

       
        #endregion private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) ...

        #region private void Image_MouseMove(object sender, MouseEventArgs e) ...
        /// <summary>
        /// Handles the MouseMove event of the Image control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (PickedPoint != null && this.isMoving)
            {
                // The old position is saved so that the anchor's handles can be moved by the same
                // delta.
                int oldX = PickedPoint.X;
                int oldY = PickedPoint.Y;
                int index = points.IndexOf(PickedPoint);
                ControlPoint pd = GetMousePoint(e);
                PickedPoint.X = pd.X;
                PickedPoint.Y = pd.Y;
                if (PickedPoint != null)
                {
                    int mod = points.IndexOf(PickedPoint);
                    // Dragging an anchor carries its neighbouring handles with it; a handle moves
                    // alone. Example: an anchor moved from (100,100) to (110,95) shifts each
                    // neighbour by (+10,-5).
                    if (mod % 3 == 0 && Helps.Count(points) > 1)
                    {
                        try
                        {
                            // The first anchor's incoming handle in a closed path is the last
                            // point in the list, so it moves too.
                            if (points[0] == PickedPoint)
                            {
                                points[1].X += pd.X - oldX;
                                points[1].Y += pd.Y - oldY;

                                if (IsClosed)
                                {
                                    points.Last().X += pd.X - oldX;
                                    points.Last().Y += pd.Y - oldY;
                                }
                            }
                            else if (points.Last() == PickedPoint)
                            {
                                // The last anchor of an open path has only the handle before it;
                                // in a closed path the last anchor is not the last point and takes
                                // the middle branch.
                                points[index - 1].X += pd.X - oldX;
                                points[index - 1].Y += pd.Y - oldY;
                            }
                            else
                            {
                                points[index - 1].X += pd.X - oldX;
                                points[index - 1].Y += pd.Y - oldY;
                                points[index + 1].X += pd.X - oldX;
                                points[index + 1].Y += pd.Y - oldY;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                Draw();
            }




        }
        #endregion private void Image_MouseMove(object sender, MouseEventArgs e) ...

        #region protected override void OnKeyDown(KeyEventArgs e) ...
        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.KeyDown"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Any key during preview only cancels the preview.
            if (isPreview)
            {
                cancelpreview();
                return;
            }
            if (e.Key == Key.Delete)
            {
                RemovePickedPointPoint();
            }
        }
        #endregion protected override void OnKeyDown(KeyEventArgs e) ...

        #region private void clearbrush() ...
        private void clearbrush()
        {
            // Keeps the first child of erra and removes the rest, so erra must have at least one
            // child.
            UIElement back = erra.Children.First();
            erra.Children.Clear();
            erra.Children.Add(back);
        }
        #endregion

        #region private void clearpoints() ...
        private void clearpoints()
        {
            // Resets the selection, the points, the drawn curve and the closed flag together, so
            // none of them outlives the cleared list.
            PickedPoint = null;
            points.Clear();
            PointCollection pc = new PointCollection();
            this.pb1.Points = pc;
            this.IsClosed = false;

            cancelpreview();
            Draw(true);
        }
        #endregion

        #region private void preview() ...
        private void preview()
        {
            isPreview = true;
            // isPreview is set even when there is too little to build a preview.
            if (Helps.Count(points) > 1)
            {
                previewinit();
            }

        }
        #endregion

       
        #region private void cancelpreview() ...
        private void cancelpreview()
        {
            // Does nothing unless a preview is active, so callers can invoke it freely.
            if (!isPreview)
            {
                return;
            }
            isPreview = false;

            oddgeo.Rect = new Rect(0, 0, 0, 0);

            // mas goes back to near-transparent and the editing viewport to fully visible.
            mas.Opacity = 0.01;
            ViewPortContainer.Opacity = 1;
        }
        #endregion
        #region private void previewinit() ...
        private void previewinit()
        {
            // The points are converted from the padded viewport back to mas coordinates, the same
            // mapping drawbeizer uses.
            double left = (ViewPortContainer.Width - mas.ActualWidth)/2;
            double top = (ViewPortContainer.Height - mas.ActualHeight) / 2;
            PointCollection pps = new PointCollection();
            if(Helps.Count(points)!=0){
                Point pStart=new Point(points[0].X-left,points[0].Y-top);
                pf.StartPoint = pStart;
                foreach (ControlPoint p in points)
                {
                    if (points[0] != p)
                    {
                        pps.Add(new Point(p.X-left,p.Y-top));
                    }
                }

                // Closing appends the start point, so the last handle pair ends at the first
                // anchor.
                if (IsClosed)
                {
                    pps.Add(pStart);
                }
            }
            else
            {
                Point pStart = new Point(points[0].X-left, points[0].Y-top);
                pf.StartPoint = pStart;
            }
            
            pb.Points = pps;
        }
        #endregion

        private void drawbeizer()
        {
            // Nothing is drawn for an empty list, and no preview update is made.
            if(Helps.Count(points)==0){
                return;
                }
            double left = (ViewPortContainer.Width - mas.ActualWidth) / 2;
            double top = (ViewPortContainer.Height - mas.ActualHeight) / 2;
            // Points after the first come in threes (handle, handle, anchor), each three
            // describing one curve segment from the previous anchor.
            Point pStart = new Point(points[0].X - left, points[0].Y - top);
            pf1.StartPoint = pStart;
            PointCollection pps = new PointCollection();
            foreach (ControlPoint p in points)
            {
                if (points[0] != p)
                {
                    pps.Add(new Point(p.X - left, p.Y - top));
                }
            }

            if (IsClosed)
            {
                pps.Add(pStart);
            }

            pb1.Points = pps;

            // Refreshes the text preview with the new curve after each redraw.
            pathpreview.Update();
        }
        private void Dispose()
        {
            PathTextContainer ct = this.DataContext as PathTextContainer;

            // Undoes the subscription made in PenControl_Loaded and detaches the viewport mouse
            // handlers.
            ct.PropertyChanged -= ct_PropertyChanged;
            this.ViewPortContainer.MouseLeftButtonUp -= Image_MouseLeftButtonUp;
            this.ViewPortContainer.MouseLeftButtonDown -= Image_MouseLeftButtonDown;
            this.ViewPortContainer.MouseMove -= Image_MouseMove;
            TextPenControl n = new TextPenControl(true);

        }
        ~TextPenControl() { Console.Write("AA"); }
        //这里是控制图片的操作
        bool ismoving=false;
        Point movingstartpoint = new Point(0,0);
        private void Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move and release events arriving at the drag handle even
            // when the pointer leaves it.
            ismoving = true;
            movingimage.CaptureMouse();
            // Positions are relative to mas, so the viewport elements being shifted do not change
            // the reference.
            movingstartpoint = e.GetPosition(mas);
        }

        private void Move_MouseMove(object sender, MouseEventArgs e)
        {

            if (ismoving)
            {
                Point localpoint = e.GetPosition(mas);
                double x = localpoint.X - movingstartpoint.X;
                double y = localpoint.Y - movingstartpoint.Y;
                // The start point is advanced each move, so x and y are the step since the last
                // event; the mouse going from 100 to 104 shifts everything by 4.
                movingstartpoint = localpoint;
                
                pathpreview.SetValue(Canvas.LeftProperty, (double)this.pathpreview.GetValue(Canvas.LeftProperty) + x);
                pathpreview.SetValue(Canvas.TopProperty, (double)this.pathpreview.GetValue(Canvas.TopProperty) + y);
                movingimage.SetValue(Canvas.LeftProperty, (double)this.movingimage.GetValue(Canvas.LeftProperty)+x);
                movingimage.SetValue(Canvas.TopProperty, (double)this.movingimage.GetValue(Canvas.TopProperty) + y);
                UIElementCollection ce = this.ViewPortContainer.Children;
                // Markers and lines are moved only visually through Canvas offsets; the point list
                // changes on release.
                foreach (UIElement u in ce)
                {
                    u.SetValue(Canvas.LeftProperty, (double)u.GetValue(Canvas.LeftProperty) + x);
                    u.SetValue(Canvas.TopProperty, (double)u.GetValue(Canvas.TopProperty) + y);
                }
            }
        }

        private void Move_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            movingimage.ReleaseMouseCapture();
            ismoving = false;
            double left=(double)this.pathpreview.GetValue(Canvas.LeftProperty);
            double top = (double)this.pathpreview.GetValue(Canvas.TopProperty);
            // A click without movement leaves the points untouched.
            if (left == 0 && top == 0)
                return;
            UIElementCollection ce = this.ViewPortContainer.Children;
            // The accumulated preview offset is added to every point, cut to whole units by the
            // int cast, so 12.7 becomes 12.
            foreach (ControlPoint cp in points)
            {
                cp.X += (int)left;
                cp.Y += (int)top;
            }
            // The preview offset is reset once the points carry it, and Draw rebuilds the children
            // at their new positions, discarding the temporary Canvas offsets.
            pathpreview.SetValue(Canvas.LeftProperty, (double)0);
            pathpreview.SetValue(Canvas.TopProperty, (double)0);
            Draw();
        
        }
    }
    #endregion public class TextPenControl : UserControl ...
}

// Stands in for Silverlight 5's System.Windows.Media geometries (group, path with its figures and segments),
// point and double collections (no registry serves Silverlight).
using System.Collections.Generic;

namespace System.Windows.Media
{
    public enum FillRule { EvenOdd, Nonzero }
    public enum SweepDirection { Counterclockwise, Clockwise }
    public enum PenLineJoin { Miter, Bevel, Round }

    public sealed class PointCollection : PresentationFrameworkCollection<Point> { }

    public sealed class DoubleCollection : PresentationFrameworkCollection<double> { }

    public sealed class GeometryCollection : PresentationFrameworkCollection<Geometry> { }

    public sealed class GeometryGroup : Geometry
    {
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register("Children", typeof(GeometryCollection), typeof(GeometryGroup), null);
        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register("FillRule", typeof(FillRule), typeof(GeometryGroup), null);
        public GeometryGroup() { Children = new GeometryCollection(); }
        public GeometryCollection Children { get { return (GeometryCollection)GetValue(ChildrenProperty); } set { SetValue(ChildrenProperty, value); } }
        public FillRule FillRule { get { return (FillRule)GetValue(FillRuleProperty); } set { SetValue(FillRuleProperty, value); } }
        internal override Rect RawBounds
        {
            get
            {
                Rect r = Rect.Empty;
                foreach (var g in Children) if (g != null) r.Union(g.Bounds);
                return r;
            }
        }
    }

    public sealed class PathFigureCollection : PresentationFrameworkCollection<PathFigure> { }
    public sealed class PathSegmentCollection : PresentationFrameworkCollection<PathSegment> { }

    public sealed class PathGeometry : Geometry
    {
        public static readonly DependencyProperty FiguresProperty = DependencyProperty.Register("Figures", typeof(PathFigureCollection), typeof(PathGeometry), null);
        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register("FillRule", typeof(FillRule), typeof(PathGeometry), null);
        public PathGeometry() { Figures = new PathFigureCollection(); }
        public PathFigureCollection Figures { get { return (PathFigureCollection)GetValue(FiguresProperty); } set { SetValue(FiguresProperty, value); } }
        public FillRule FillRule { get { return (FillRule)GetValue(FillRuleProperty); } set { SetValue(FillRuleProperty, value); } }

        /// <summary>
        /// Curves and arcs count here only through their sampled points (Steps per segment),
        /// whereas Silverlight bounds them exactly, so an extreme that falls between two samples
        /// leaves this box slightly too small.
        /// </summary>
        internal override Rect RawBounds
        {
            get
            {
                Rect r = Rect.Empty;
                foreach (var f in Figures)
                    foreach (var p in f.Flatten()) r.Union(p);
                return r;
            }
        }
    }

    public sealed class PathFigure : DependencyObject
    {
        public static readonly DependencyProperty SegmentsProperty = DependencyProperty.Register("Segments", typeof(PathSegmentCollection), typeof(PathFigure), null);
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(PathFigure), null);
        public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register("IsClosed", typeof(bool), typeof(PathFigure), null);
        public static readonly DependencyProperty IsFilledProperty = DependencyProperty.Register("IsFilled", typeof(bool), typeof(PathFigure), new PropertyMetadata(true));
        public PathFigure() { Segments = new PathSegmentCollection(); }
        public PathSegmentCollection Segments { get { return (PathSegmentCollection)GetValue(SegmentsProperty); } set { SetValue(SegmentsProperty, value); } }
        public Point StartPoint { get { return (Point)GetValue(StartPointProperty); } set { SetValue(StartPointProperty, value); } }
        public bool IsClosed { get { return (bool)GetValue(IsClosedProperty); } set { SetValue(IsClosedProperty, value); } }
        public bool IsFilled { get { return (bool)GetValue(IsFilledProperty); } set { SetValue(IsFilledProperty, value); } }

        /// <summary>The figure as a polyline (curves sampled).</summary>
        internal List<Point> Flatten()
        {
            var pts = new List<Point> { StartPoint };
            Point cur = StartPoint;
            foreach (var s in Segments) if (s != null) s.Flatten(ref cur, pts);
            return pts;
        }
    }

    public abstract class PathSegment : DependencyObject
    {
        internal abstract void Flatten(ref Point current, List<Point> pts);

        internal const int Steps = 16;

        internal static void Cubic(ref Point c, Point p1, Point p2, Point p3, List<Point> pts)
        {
            for (int i = 1; i <= Steps; i++)
            {
                double t = (double)i / Steps, u = 1 - t;
                pts.Add(new Point(u * u * u * c.X + 3 * u * u * t * p1.X + 3 * u * t * t * p2.X + t * t * t * p3.X,
                                  u * u * u * c.Y + 3 * u * u * t * p1.Y + 3 * u * t * t * p2.Y + t * t * t * p3.Y));
            }
            c = p3;
        }

        internal static void Quadratic(ref Point c, Point p1, Point p2, List<Point> pts)
        {
            for (int i = 1; i <= Steps; i++)
            {
                double t = (double)i / Steps, u = 1 - t;
                pts.Add(new Point(u * u * c.X + 2 * u * t * p1.X + t * t * p2.X, u * u * c.Y + 2 * u * t * p1.Y + t * t * p2.Y));
            }
            c = p2;
        }
    }

    public sealed class LineSegment : PathSegment
    {
        public static readonly DependencyProperty PointProperty = DependencyProperty.Register("Point", typeof(Point), typeof(LineSegment), null);
        public Point Point { get { return (Point)GetValue(PointProperty); } set { SetValue(PointProperty, value); } }
        internal override void Flatten(ref Point current, List<Point> pts) { pts.Add(Point); current = Point; }
    }

    public sealed class PolyLineSegment : PathSegment
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection), typeof(PolyLineSegment), null);
        public PolyLineSegment() { Points = new PointCollection(); }
        public PointCollection Points { get { return (PointCollection)GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }
        internal override void Flatten(ref Point current, List<Point> pts)
        {
            foreach (var p in Points) { pts.Add(p); current = p; }
        }
    }

    public sealed class BezierSegment : PathSegment
    {
        public static readonly DependencyProperty Point1Property = DependencyProperty.Register("Point1", typeof(Point), typeof(BezierSegment), null);
        public static readonly DependencyProperty Point2Property = DependencyProperty.Register("Point2", typeof(Point), typeof(BezierSegment), null);
        public static readonly DependencyProperty Point3Property = DependencyProperty.Register("Point3", typeof(Point), typeof(BezierSegment), null);
        public Point Point1 { get { return (Point)GetValue(Point1Property); } set { SetValue(Point1Property, value); } }
        public Point Point2 { get { return (Point)GetValue(Point2Property); } set { SetValue(Point2Property, value); } }
        public Point Point3 { get { return (Point)GetValue(Point3Property); } set { SetValue(Point3Property, value); } }
        internal override void Flatten(ref Point current, List<Point> pts) { Cubic(ref current, Point1, Point2, Point3, pts); }
    }

    public sealed class PolyBezierSegment : PathSegment
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection), typeof(PolyBezierSegment), null);
        public PolyBezierSegment() { Points = new PointCollection(); }
        public PointCollection Points { get { return (PointCollection)GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }
        internal override void Flatten(ref Point current, List<Point> pts)
        {
            for (int i = 0; i + 2 < Points.Count; i += 3) Cubic(ref current, Points[i], Points[i + 1], Points[i + 2], pts);
        }
    }

    public sealed class QuadraticBezierSegment : PathSegment
    {
        public static readonly DependencyProperty Point1Property = DependencyProperty.Register("Point1", typeof(Point), typeof(QuadraticBezierSegment), null);
        public static readonly DependencyProperty Point2Property = DependencyProperty.Register("Point2", typeof(Point), typeof(QuadraticBezierSegment), null);
        public Point Point1 { get { return (Point)GetValue(Point1Property); } set { SetValue(Point1Property, value); } }
        public Point Point2 { get { return (Point)GetValue(Point2Property); } set { SetValue(Point2Property, value); } }
        internal override void Flatten(ref Point current, List<Point> pts) { Quadratic(ref current, Point1, Point2, pts); }
    }

    public sealed class PolyQuadraticBezierSegment : PathSegment
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection), typeof(PolyQuadraticBezierSegment), null);
        public PolyQuadraticBezierSegment() { Points = new PointCollection(); }
        public PointCollection Points { get { return (PointCollection)GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }
        internal override void Flatten(ref Point current, List<Point> pts)
        {
            for (int i = 0; i + 1 < Points.Count; i += 2) Quadratic(ref current, Points[i], Points[i + 1], pts);
        }
    }

    public sealed class ArcSegment : PathSegment
    {
        public static readonly DependencyProperty PointProperty = DependencyProperty.Register("Point", typeof(Point), typeof(ArcSegment), null);
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(Size), typeof(ArcSegment), null);
        public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register("RotationAngle", typeof(double), typeof(ArcSegment), null);
        public static readonly DependencyProperty IsLargeArcProperty = DependencyProperty.Register("IsLargeArc", typeof(bool), typeof(ArcSegment), null);
        public static readonly DependencyProperty SweepDirectionProperty = DependencyProperty.Register("SweepDirection", typeof(SweepDirection), typeof(ArcSegment), null);
        public Point Point { get { return (Point)GetValue(PointProperty); } set { SetValue(PointProperty, value); } }
        public Size Size { get { return (Size)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
        public double RotationAngle { get { return (double)GetValue(RotationAngleProperty); } set { SetValue(RotationAngleProperty, value); } }
        public bool IsLargeArc { get { return (bool)GetValue(IsLargeArcProperty); } set { SetValue(IsLargeArcProperty, value); } }
        public SweepDirection SweepDirection { get { return (SweepDirection)GetValue(SweepDirectionProperty); } set { SetValue(SweepDirectionProperty, value); } }

        // the endpoint form turned into centre form, then sampled
        internal override void Flatten(ref Point current, List<Point> pts)
        {
            Point p0 = current, p1 = Point;
            current = p1;
            double rx = Math.Abs(Size.Width), ry = Math.Abs(Size.Height);
            if (rx == 0 || ry == 0 || p0 == p1) { pts.Add(p1); return; }
            double phi = RotationAngle * Math.PI / 180, cos = Math.Cos(phi), sin = Math.Sin(phi);
            double dx = (p0.X - p1.X) / 2, dy = (p0.Y - p1.Y) / 2;
            double x1 = cos * dx + sin * dy, y1 = -sin * dx + cos * dy;
            double l = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
            if (l > 1) { rx *= Math.Sqrt(l); ry *= Math.Sqrt(l); }
            double num = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
            double den = rx * rx * y1 * y1 + ry * ry * x1 * x1;
            double k = Math.Sqrt(Math.Max(0, num / den));
            bool clockwise = SweepDirection == SweepDirection.Clockwise;
            if (IsLargeArc == clockwise) k = -k;
            double cx1 = k * rx * y1 / ry, cy1 = -k * ry * x1 / rx;
            double cx = cos * cx1 - sin * cy1 + (p0.X + p1.X) / 2, cy = sin * cx1 + cos * cy1 + (p0.Y + p1.Y) / 2;
            double a0 = Math.Atan2((y1 - cy1) / ry, (x1 - cx1) / rx);
            double a1 = Math.Atan2((-y1 - cy1) / ry, (-x1 - cx1) / rx);
            double da = a1 - a0;
            if (clockwise && da < 0) da += 2 * Math.PI;
            if (!clockwise && da > 0) da -= 2 * Math.PI;
            for (int i = 1; i < Steps; i++)
            {
                double a = a0 + da * i / Steps;
                double ex = rx * Math.Cos(a), ey = ry * Math.Sin(a);
                pts.Add(new Point(cos * ex - sin * ey + cx, sin * ex + cos * ey + cy));
            }
            pts.Add(p1);
        }
    }
}

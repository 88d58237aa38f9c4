// Stands in for Silverlight 5's System.Windows value types Point, Size, Rect (no registry serves Silverlight).
using System.Globalization;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point && this == (Point)o; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Size
    {
        double width, height;
        public Size(double width, double height) : this()
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            this.width = width; this.height = height;
        }
        public static Size Empty { get { var s = new Size(); s.width = double.NegativeInfinity; s.height = double.NegativeInfinity; return s; } }
        public bool IsEmpty { get { return width < 0; } }
        public double Width
        {
            get { return width; }
            set { if (value < 0) throw new ArgumentException("Width cannot be negative."); width = value; }
        }
        public double Height
        {
            get { return height; }
            set { if (value < 0) throw new ArgumentException("Height cannot be negative."); height = value; }
        }
        public static bool operator ==(Size a, Size b) { return a.width == b.width && a.height == b.height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && this == (Size)o; }
        public override int GetHashCode() { return width.GetHashCode() ^ height.GetHashCode(); }
        public override string ToString() { return width.ToString(CultureInfo.InvariantCulture) + "," + height.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Rect
    {
        double x, y, width, height;

        public Rect(double x, double y, double width, double height) : this()
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
        public Rect(Point point1, Point point2) : this()
        {
            x = Math.Min(point1.X, point2.X); y = Math.Min(point1.Y, point2.Y);
            width = Math.Abs(point2.X - point1.X); height = Math.Abs(point2.Y - point1.Y);
        }
        public Rect(Point location, Size size) : this()
        {
            if (size.IsEmpty) { this = Empty; return; }
            x = location.X; y = location.Y; width = size.Width; height = size.Height;
        }

        public static Rect Empty { get { var r = new Rect(); r.x = r.y = double.PositiveInfinity; r.width = r.height = double.NegativeInfinity; return r; } }
        public bool IsEmpty { get { return width < 0; } }
        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public double Width
        {
            get { return width; }
            set { if (value < 0) throw new ArgumentException("Width cannot be negative."); width = value; }
        }
        public double Height
        {
            get { return height; }
            set { if (value < 0) throw new ArgumentException("Height cannot be negative."); height = value; }
        }
        public double Left { get { return x; } }
        public double Top { get { return y; } }
        public double Right { get { return IsEmpty ? double.NegativeInfinity : x + width; } }
        public double Bottom { get { return IsEmpty ? double.NegativeInfinity : y + height; } }

        public bool Contains(Point p)
        {
            return !IsEmpty && p.X >= x && p.X <= x + width && p.Y >= y && p.Y <= y + height;
        }

        public void Intersect(Rect r)
        {
            if (IsEmpty || r.IsEmpty) { this = Empty; return; }
            double l = Math.Max(x, r.x), t = Math.Max(y, r.y);
            double rr = Math.Min(x + width, r.x + r.width), b = Math.Min(y + height, r.y + r.height);
            if (rr < l || b < t) { this = Empty; return; }
            x = l; y = t; width = rr - l; height = b - t;
        }

        public void Union(Rect r)
        {
            if (r.IsEmpty) return;
            if (IsEmpty) { this = r; return; }
            double l = Math.Min(x, r.x), t = Math.Min(y, r.y);
            double rr = Math.Max(x + width, r.x + r.width), b = Math.Max(y + height, r.y + r.height);
            x = l; y = t; width = rr - l; height = b - t;
        }

        public void Union(Point p) { Union(new Rect(p, p)); }

        public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object o) { return o is Rect && this == (Rect)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ width.GetHashCode() ^ height.GetHashCode(); }
        public override string ToString()
        {
            if (IsEmpty) return "Empty";
            var c = CultureInfo.InvariantCulture;
            return x.ToString(c) + "," + y.ToString(c) + "," + width.ToString(c) + "," + height.ToString(c);
        }
    }
}

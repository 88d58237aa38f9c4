// Stands in for Silverlight 5's System.Windows.Input event arguments and handlers for mouse, wheel, keys, text and stylus.
// The host and tests build them to raise a user's action (UIElement.RaiseEvent) (no registry serves Silverlight).
using System.Windows.Media;

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        readonly Point position;
        readonly StylusDevice stylusDevice;

        /// <summary>A mouse event at position, in the coordinates of the root (RootVisual).</summary>
        public MouseEventArgs(Point position) { this.position = position; stylusDevice = new StylusDevice(this); }

        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
        public StylusDevice StylusDevice { get { return stylusDevice; } }

        public Point GetPosition(UIElement relativeTo) { return RootToElement(position, relativeTo); }

        public StylusPointCollection GetStylusPoints(UIElement relativeTo)
        {
            var p = GetPosition(relativeTo);
            // The collection always holds exactly one point, the event's position; Silverlight can
            // return every point gathered since the last event.
            return new StylusPointCollection { new StylusPoint(p.X, p.Y) };
        }

        internal static Point RootToElement(Point p, UIElement relativeTo)
        {
            if (relativeTo == null) return p;
            Matrix inv;
            return relativeTo.ToRoot().TryInvert(out inv) ? inv.Transform(p) : p;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position) : base(position) { ClickCount = 1; }
        public int ClickCount { get; set; }
    }

    public sealed class MouseWheelEventArgs : RoutedEventArgs
    {
        readonly Point position;
        public MouseWheelEventArgs(Point position, int delta) { this.position = position; Delta = delta; }
        public int Delta { get; private set; }
        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
        public Point GetPosition(UIElement relativeTo) { return MouseEventArgs.RootToElement(position, relativeTo); }
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key, int platformKeyCode) { Key = key; PlatformKeyCode = platformKeyCode; }
        public Key Key { get; private set; }
        public int PlatformKeyCode { get; private set; }
        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
    }

    public sealed class TextCompositionEventArgs : RoutedEventArgs
    {
        public TextCompositionEventArgs(string text) { Text = text; }
        public string Text { get; private set; }
        public bool Handled { get { return HandledCore; } set { HandledCore = value; } }
    }

    public enum TabletDeviceType { Mouse, Stylus, Touch }

    public sealed class StylusDevice
    {
        readonly MouseEventArgs args;
        /// <summary>
        /// DeviceType is always Mouse and Inverted is always false in this stub; Silverlight
        /// reports Stylus or Touch for pen and touch input, and reports an inverted pen.
        /// </summary>
        internal StylusDevice(MouseEventArgs args) { this.args = args; DeviceType = TabletDeviceType.Mouse; }
        public TabletDeviceType DeviceType { get; private set; }
        public bool Inverted { get { return false; } }
        public StylusPointCollection GetStylusPoints(UIElement relativeTo) { return args.GetStylusPoints(relativeTo); }
    }

    public struct StylusPoint
    {
        float pressure;
        bool pressureSet;
        public StylusPoint(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public float PressureFactor
        {
            get { return pressureSet ? pressure : 0.5f; }
            set { pressure = value; pressureSet = true; }
        }
    }

    public sealed class StylusPointCollection : PresentationFrameworkCollection<StylusPoint>
    {
        public void Add(StylusPointCollection stylusPoints)
        {
            foreach (var p in stylusPoints) Add(p);
        }

        public Rect GetBounds()
        {
            Rect r = Rect.Empty;
            foreach (var p in this) r.Union(new Point(p.X, p.Y));
            return r;
        }
    }
}

// Stands in for Silverlight 5's System.Windows.Media gradient brushes and gradient stops (no registry serves Silverlight).

namespace System.Windows.Media
{
    public enum GradientSpreadMethod { Pad, Reflect, Repeat }

    public sealed class GradientStop : DependencyObject
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(GradientStop), null);
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(GradientStop), null);
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public double Offset { get { return (double)GetValue(OffsetProperty); } set { SetValue(OffsetProperty, value); } }
    }

    public sealed class GradientStopCollection : PresentationFrameworkCollection<GradientStop> { }

    /// <summary>
    /// Silverlight's GradientBrush also carries MappingMode and ColorInterpolationMode, which this
    /// stub does not.
    /// </summary>
    public abstract class GradientBrush : Brush
    {
        public static readonly DependencyProperty GradientStopsProperty = DependencyProperty.Register("GradientStops", typeof(GradientStopCollection), typeof(GradientBrush), null);
        public static readonly DependencyProperty SpreadMethodProperty = DependencyProperty.Register("SpreadMethod", typeof(GradientSpreadMethod), typeof(GradientBrush), null);

        protected GradientBrush() { GradientStops = new GradientStopCollection(); }

        public GradientStopCollection GradientStops { get { return (GradientStopCollection)GetValue(GradientStopsProperty); } set { SetValue(GradientStopsProperty, value); } }
        public GradientSpreadMethod SpreadMethod { get { return (GradientSpreadMethod)GetValue(SpreadMethodProperty); } set { SetValue(SpreadMethodProperty, value); } }
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(LinearGradientBrush), null);
        public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(Point), typeof(LinearGradientBrush), new PropertyMetadata(new Point(1, 1)));

        public Point StartPoint { get { return (Point)GetValue(StartPointProperty); } set { SetValue(StartPointProperty, value); } }
        public Point EndPoint { get { return (Point)GetValue(EndPointProperty); } set { SetValue(EndPointProperty, value); } }
    }

    public sealed class RadialGradientBrush : GradientBrush
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(RadialGradientBrush), new PropertyMetadata(new Point(0.5, 0.5)));
        public static readonly DependencyProperty GradientOriginProperty = DependencyProperty.Register("GradientOrigin", typeof(Point), typeof(RadialGradientBrush), new PropertyMetadata(new Point(0.5, 0.5)));
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.Register("RadiusX", typeof(double), typeof(RadialGradientBrush), new PropertyMetadata(0.5));
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.Register("RadiusY", typeof(double), typeof(RadialGradientBrush), new PropertyMetadata(0.5));

        public RadialGradientBrush() { }
        public RadialGradientBrush(GradientStopCollection gradientStopCollection) { GradientStops = gradientStopCollection; }
        public RadialGradientBrush(Color startColor, Color endColor)
        {
            GradientStops.Add(new GradientStop { Color = startColor, Offset = 0 });
            GradientStops.Add(new GradientStop { Color = endColor, Offset = 1 });
        }

        public Point Center { get { return (Point)GetValue(CenterProperty); } set { SetValue(CenterProperty, value); } }
        public Point GradientOrigin { get { return (Point)GetValue(GradientOriginProperty); } set { SetValue(GradientOriginProperty, value); } }
        public double RadiusX { get { return (double)GetValue(RadiusXProperty); } set { SetValue(RadiusXProperty, value); } }
        public double RadiusY { get { return (double)GetValue(RadiusYProperty); } set { SetValue(RadiusYProperty, value); } }
    }
}

// Stands in for Silverlight 5's System.Windows.Ink (Stroke, StrokeCollection, DrawingAttributes) and
// System.Windows.Controls.InkPresenter. Strokes are kept, not drawn (no registry serves Silverlight).
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Ink
{
    public sealed class DrawingAttributes : DependencyObject
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(DrawingAttributes), new PropertyMetadata(Colors.Black));
        public static readonly DependencyProperty OutlineColorProperty = DependencyProperty.Register("OutlineColor", typeof(Color), typeof(DrawingAttributes), new PropertyMetadata(Colors.Transparent));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(DrawingAttributes), new PropertyMetadata(3.0));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(DrawingAttributes), new PropertyMetadata(3.0));
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public Color OutlineColor { get { return (Color)GetValue(OutlineColorProperty); } set { SetValue(OutlineColorProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
    }

    public sealed class Stroke : DependencyObject
    {
        public static readonly DependencyProperty DrawingAttributesProperty = DependencyProperty.Register("DrawingAttributes", typeof(DrawingAttributes), typeof(Stroke), null);
        public static readonly DependencyProperty StylusPointsProperty = DependencyProperty.Register("StylusPoints", typeof(StylusPointCollection), typeof(Stroke), null);
        public Stroke() { StylusPoints = new StylusPointCollection(); DrawingAttributes = new DrawingAttributes(); }
        public DrawingAttributes DrawingAttributes { get { return (DrawingAttributes)GetValue(DrawingAttributesProperty); } set { SetValue(DrawingAttributesProperty, value); } }
        public StylusPointCollection StylusPoints { get { return (StylusPointCollection)GetValue(StylusPointsProperty); } set { SetValue(StylusPointsProperty, value); } }
    }

    public sealed class StrokeCollection : PresentationFrameworkCollection<Stroke> { }
}

namespace System.Windows.Controls
{
    using System.Windows.Ink;

    public class InkPresenter : Canvas
    {
        public static readonly DependencyProperty StrokesProperty = DependencyProperty.Register("Strokes", typeof(StrokeCollection), typeof(InkPresenter), null);
        public InkPresenter() { Strokes = new StrokeCollection(); }
        public StrokeCollection Strokes { get { return (StrokeCollection)GetValue(StrokesProperty); } set { SetValue(StrokesProperty, value); } }
    }
}

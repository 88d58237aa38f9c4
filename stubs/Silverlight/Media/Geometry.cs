// Stands in for Silverlight 5's System.Windows.Media.Geometry and RectangleGeometry (no registry serves Silverlight).
namespace System.Windows.Media
{
    public abstract class Geometry : DependencyObject
    {
        public static readonly DependencyProperty TransformProperty = DependencyProperty.Register("Transform", typeof(Transform), typeof(Geometry), null);
        public Transform Transform { get { return (Transform)GetValue(TransformProperty); } set { SetValue(TransformProperty, value); } }

        /// <summary>The bounds of the untransformed geometry.</summary>
        internal abstract Rect RawBounds { get; }

        public Rect Bounds
        {
            get
            {
                Rect r = RawBounds;
                return Transform == null ? r : Transform.TransformBounds(r);
            }
        }
    }

    public sealed class RectangleGeometry : Geometry
    {
        public static readonly DependencyProperty RectProperty = DependencyProperty.Register("Rect", typeof(Rect), typeof(RectangleGeometry), null);
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.Register("RadiusX", typeof(double), typeof(RectangleGeometry), null);
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.Register("RadiusY", typeof(double), typeof(RectangleGeometry), null);
        public Rect Rect { get { return (Rect)GetValue(RectProperty); } set { SetValue(RectProperty, value); } }
        public double RadiusX { get { return (double)GetValue(RadiusXProperty); } set { SetValue(RadiusXProperty, value); } }
        public double RadiusY { get { return (double)GetValue(RadiusYProperty); } set { SetValue(RadiusYProperty, value); } }
        internal override Rect RawBounds { get { return Rect; } }
    }
}

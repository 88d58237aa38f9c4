// Stands in for Silverlight 5's System.Windows.Media transforms: translate, scale, rotate, skew, composite and groups (no registry serves Silverlight).

namespace System.Windows.Media
{
    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
        internal override Matrix Value { get { return new Matrix(1, 0, 0, 1, X, Y); } }
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(ScaleTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(ScaleTransform), null);
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value { get { return new Matrix(ScaleX, 0, 0, ScaleY, CenterX - ScaleX * CenterX, CenterY - ScaleY * CenterY); } }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(RotateTransform), null);
        public double Angle { get { return (double)GetValue(AngleProperty); } set { SetValue(AngleProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value { get { return Rotation(Angle, CenterX, CenterY); } }

        internal static Matrix Rotation(double angle, double cx, double cy)
        {
            double r = angle * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
            return new Matrix(c, s, -s, c, cx - c * cx + s * cy, cy - s * cx - c * cy);
        }
    }

    public sealed class SkewTransform : Transform
    {
        public static readonly DependencyProperty AngleXProperty = DependencyProperty.Register("AngleX", typeof(double), typeof(SkewTransform), null);
        public static readonly DependencyProperty AngleYProperty = DependencyProperty.Register("AngleY", typeof(double), typeof(SkewTransform), null);
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(SkewTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(SkewTransform), null);
        public double AngleX { get { return (double)GetValue(AngleXProperty); } set { SetValue(AngleXProperty, value); } }
        public double AngleY { get { return (double)GetValue(AngleYProperty); } set { SetValue(AngleYProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value { get { return Skew(AngleX, AngleY, CenterX, CenterY); } }

        internal static Matrix Skew(double ax, double ay, double cx, double cy)
        {
            double tx = Math.Tan(ax * Math.PI / 180), ty = Math.Tan(ay * Math.PI / 180);
            return new Matrix(1, ty, tx, 1, -tx * cy, -ty * cx);
        }
    }

    /// <summary>Scale, skew, rotate and translate, in that order, about (CenterX, CenterY).</summary>
    public sealed class CompositeTransform : Transform
    {
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty SkewXProperty = DependencyProperty.Register("SkewX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty SkewYProperty = DependencyProperty.Register("SkewY", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), null);
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double SkewX { get { return (double)GetValue(SkewXProperty); } set { SetValue(SkewXProperty, value); } }
        public double SkewY { get { return (double)GetValue(SkewYProperty); } set { SetValue(SkewYProperty, value); } }
        public double Rotation { get { return (double)GetValue(RotationProperty); } set { SetValue(RotationProperty, value); } }
        public double TranslateX { get { return (double)GetValue(TranslateXProperty); } set { SetValue(TranslateXProperty, value); } }
        public double TranslateY { get { return (double)GetValue(TranslateYProperty); } set { SetValue(TranslateYProperty, value); } }

        internal override Matrix Value
        {
            get
            {
                double cx = CenterX, cy = CenterY;
                Matrix m = new Matrix(1, 0, 0, 1, -cx, -cy);
                m = Matrix.Multiply(m, new Matrix(ScaleX, 0, 0, ScaleY, 0, 0));
                m = Matrix.Multiply(m, SkewTransform.Skew(SkewX, SkewY, 0, 0));
                m = Matrix.Multiply(m, RotateTransform.Rotation(Rotation, 0, 0));
                return Matrix.Multiply(m, new Matrix(1, 0, 0, 1, cx + TranslateX, cy + TranslateY));
            }
        }
    }

    public sealed class TransformCollection : PresentationFrameworkCollection<Transform> { }

    /// <summary>The children applied one after the other, the first first.</summary>
    public sealed class TransformGroup : Transform
    {
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register("Children", typeof(TransformCollection), typeof(TransformGroup), null);
        public TransformGroup() { Children = new TransformCollection(); }
        public TransformCollection Children { get { return (TransformCollection)GetValue(ChildrenProperty); } set { SetValue(ChildrenProperty, value); } }

        internal override Matrix Value
        {
            get
            {
                Matrix m = Matrix.Identity;
                foreach (var t in Children)
                    if (t != null) m = Matrix.Multiply(m, t.Value);
                return m;
            }
        }
    }
}

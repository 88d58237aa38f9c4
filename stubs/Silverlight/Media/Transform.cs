// Stands in for Silverlight 5's System.Windows.Media.GeneralTransform, Transform and MatrixTransform (no registry serves Silverlight).
namespace System.Windows.Media
{
    public abstract class GeneralTransform : DependencyObject
    {
        public abstract GeneralTransform Inverse { get; }
        public abstract bool TryTransform(Point inPoint, out Point outPoint);
        public abstract Rect TransformBounds(Rect rect);

        public Point Transform(Point point)
        {
            Point p;
            if (!TryTransform(point, out p)) throw new InvalidOperationException("The transform cannot be applied.");
            return p;
        }
    }

    public abstract class Transform : GeneralTransform
    {
        /// <summary>The transform's affine matrix.</summary>
        internal abstract Matrix Value { get; }

        public override GeneralTransform Inverse
        {
            get
            {
                Matrix inv;
                return Value.TryInvert(out inv) ? new MatrixTransform { Matrix = inv } : null;
            }
        }

        public override bool TryTransform(Point inPoint, out Point outPoint)
        {
            outPoint = Value.Transform(inPoint);
            return true;
        }

        public override Rect TransformBounds(Rect rect)
        {
            if (rect.IsEmpty) return rect;
            Matrix m = Value;
            Rect r = new Rect(m.Transform(new Point(rect.Left, rect.Top)), m.Transform(new Point(rect.Right, rect.Top)));
            r.Union(m.Transform(new Point(rect.Left, rect.Bottom)));
            r.Union(m.Transform(new Point(rect.Right, rect.Bottom)));
            return r;
        }
    }

    public sealed class MatrixTransform : Transform
    {
        public static readonly DependencyProperty MatrixProperty = DependencyProperty.Register("Matrix", typeof(Matrix), typeof(MatrixTransform), new PropertyMetadata(Matrix.Identity));
        public MatrixTransform() { }
        public Matrix Matrix { get { return (Matrix)GetValue(MatrixProperty); } set { SetValue(MatrixProperty, value); } }
        internal override Matrix Value { get { return Matrix; } }
    }
}

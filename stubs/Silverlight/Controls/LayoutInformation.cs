// Stands in for Silverlight 5's System.Windows.Controls.Primitives.LayoutInformation (no registry serves Silverlight).
namespace System.Windows.Controls.Primitives
{
    public static class LayoutInformation
    {
        /// <summary>Where the element lies in its parent, with its margins.</summary>
        public static Rect GetLayoutSlot(FrameworkElement element)
        {
            var m = element.Margin;
            Point o = element.OffsetInParent();
            return new Rect(o.X - m.Left, o.Y - m.Top, Math.Max(0, element.ActualWidth + m.Left + m.Right), Math.Max(0, element.ActualHeight + m.Top + m.Bottom));
        }

        public static System.Windows.Media.Geometry GetLayoutClip(FrameworkElement element) { return null; }
    }
}

// Stands in for Silverlight 5's System.Windows.Media.VisualTreeHelper: walks the element tree (no registry serves Silverlight).
using System.Linq;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? 0 : e.VisualChildren.Count(c => c != null);
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            var e = reference as UIElement;
            if (e == null) throw new InvalidOperationException("Reference is not a valid visual DependencyObject.");
            var child = e.VisualChildren.Where(c => c != null).ElementAtOrDefault(childIndex);
            if (child == null) throw new ArgumentOutOfRangeException("childIndex");
            return child;
        }

        public static System.Collections.Generic.IEnumerable<System.Windows.Controls.Primitives.Popup> GetOpenPopups()
        {
            lock (System.Windows.Controls.Primitives.Popup.Open) return System.Windows.Controls.Primitives.Popup.Open.ToList();
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? null : e.VisualParent;
        }
    }
}

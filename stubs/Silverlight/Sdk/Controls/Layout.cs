// Stands in for the Silverlight SDK's and Toolkit's layout pieces: GridSplitter (System.Windows.Controls.dll), WrapPanel and
// DockPanel (System.Windows.Controls.Toolkit), LayoutTransformer (System.Windows.Controls.Layout.Toolkit). There is no layout
// engine: they keep their properties and children.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class GridSplitter : Control
    {
        public static readonly DependencyProperty ShowsPreviewProperty = DependencyProperty.Register("ShowsPreview", typeof(bool), typeof(GridSplitter), null);
        public static readonly DependencyProperty PreviewStyleProperty = DependencyProperty.Register("PreviewStyle", typeof(Style), typeof(GridSplitter), null);
        public bool ShowsPreview { get { return (bool)GetValue(ShowsPreviewProperty); } set { SetValue(ShowsPreviewProperty, value); } }
        public Style PreviewStyle { get { return (Style)GetValue(PreviewStyleProperty); } set { SetValue(PreviewStyleProperty, value); } }
    }

    public class WrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(WrapPanel), new PropertyMetadata(Orientation.Horizontal));
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(double), typeof(WrapPanel), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(WrapPanel), new PropertyMetadata(double.NaN));
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double ItemWidth { get { return (double)GetValue(ItemWidthProperty); } set { SetValue(ItemWidthProperty, value); } }
        public double ItemHeight { get { return (double)GetValue(ItemHeightProperty); } set { SetValue(ItemHeightProperty, value); } }
    }

    public enum Dock { Left, Top, Right, Bottom }

    public class DockPanel : Panel
    {
        public static readonly DependencyProperty LastChildFillProperty = DependencyProperty.Register("LastChildFill", typeof(bool), typeof(DockPanel), new PropertyMetadata(true));
        public static readonly DependencyProperty DockProperty = DependencyProperty.RegisterAttached("Dock", typeof(Dock), typeof(DockPanel), new PropertyMetadata(Dock.Left));
        public bool LastChildFill { get { return (bool)GetValue(LastChildFillProperty); } set { SetValue(LastChildFillProperty, value); } }
        public static Dock GetDock(UIElement element) { return (Dock)element.GetValue(DockProperty); }
        public static void SetDock(UIElement element, Dock dock) { element.SetValue(DockProperty, dock); }
    }

    /// <summary>Content with a transform applied to its layout (rotation, scale).</summary>
    public class LayoutTransformer : ContentControl
    {
        public static readonly DependencyProperty LayoutTransformProperty = DependencyProperty.Register("LayoutTransform", typeof(Transform), typeof(LayoutTransformer), null);
        public Transform LayoutTransform { get { return (Transform)GetValue(LayoutTransformProperty); } set { SetValue(LayoutTransformProperty, value); } }
        /// <summary>
        /// The empty body does nothing here. The Toolkit's LayoutTransformer applies
        /// LayoutTransform to its content and makes layout run again.
        /// </summary>
        public void ApplyLayoutTransform() { }
    }
}

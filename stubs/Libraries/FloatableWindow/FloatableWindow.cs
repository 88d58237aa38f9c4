// Stands in for FloatableWindow and its ToolTipWindow (a non-modal ChildWindow for Silverlight, in the build the project
// used; no registry serves it): a ChildWindow that also keeps its offsets, can be resizable, and is shown the same way
// by ShowDialog (nothing is drawn, so there is no overlay to leave out).
namespace System.Windows.Controls
{
    public class FloatableWindow : ChildWindow
    {
        public static readonly DependencyProperty IsResizableProperty = DependencyProperty.Register("IsResizable", typeof(bool), typeof(FloatableWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(FloatableWindow), new PropertyMetadata(0.0));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(FloatableWindow), new PropertyMetadata(0.0));

        /// <summary>The ratio of the plug-in's size to the page's, which the page sets when it is resized.</summary>
        public static double SystemScale { get; set; } = 1;

        public bool IsResizable { get { return (bool)GetValue(IsResizableProperty); } set { SetValue(IsResizableProperty, value); } }

        /// <summary>Where the window stands, from the left and top of the application.</summary>
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        public void ShowDialog()
        {
            Show();
        }
    }

    /// <summary>A small FloatableWindow for pop-up pickers: no close button, not resizable.</summary>
    public class ToolTipWindow : FloatableWindow
    {
        public ToolTipWindow()
        {
            HasCloseButton = false;
            IsResizable = false;
        }

        /// <summary>
        /// Opens the window with its left top corner at (left, top). pointerLeft is where the window's pointer
        /// toward the button that opened it stands, from the window's left edge; nothing draws that pointer, so
        /// it is not kept.
        /// </summary>
        public void Show(double left, double top, double pointerLeft)
        {
            HorizontalOffset = left;
            VerticalOffset = top;
            Show();
        }
    }
}

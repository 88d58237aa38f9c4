// Stands in for FloatableWindow (a non-modal ChildWindow for Silverlight; the build the project used, not served by
// any registry): a window shown in a Popup at HorizontalOffset/VerticalOffset, closed by Close or by setting
// DialogResult, which raises Closed. ShowDialog shows it the same way (nothing is drawn, so there is no overlay).
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class FloatableWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(FloatableWindow), null);
        public static readonly DependencyProperty HasCloseButtonProperty = DependencyProperty.Register("HasCloseButton", typeof(bool), typeof(FloatableWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty IsResizableProperty = DependencyProperty.Register("IsResizable", typeof(bool), typeof(FloatableWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(FloatableWindow), new PropertyMetadata(0.0, OffsetChanged));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(FloatableWindow), new PropertyMetadata(0.0, OffsetChanged));

        /// <summary>The ratio of the plug-in's size to the page's, which the page sets when it is resized.</summary>
        public static double SystemScale { get; set; } = 1;

        Popup popup;
        bool? dialogResult;

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public bool HasCloseButton { get { return (bool)GetValue(HasCloseButtonProperty); } set { SetValue(HasCloseButtonProperty, value); } }
        public bool IsResizable { get { return (bool)GetValue(IsResizableProperty); } set { SetValue(IsResizableProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        public bool IsOpen { get; private set; }

        /// <summary>Setting it closes an open window; Closed handlers read it.</summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public event EventHandler Closed;

        public void Show()
        {
            if (IsOpen)
                return;
            dialogResult = null;
            IsOpen = true;
            popup = new Popup { HorizontalOffset = HorizontalOffset, VerticalOffset = VerticalOffset };
            popup.Child = this;
            popup.IsOpen = true;
        }

        public void ShowDialog()
        {
            Show();
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            var shown = popup;
            popup = null;
            shown.IsOpen = false;
            shown.Child = null;
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnClosed(EventArgs e)
        {
            var handler = Closed;
            if (handler != null)
                handler(this, e);
        }

        static void OffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (FloatableWindow)d;
            if (window.popup != null)
            {
                window.popup.HorizontalOffset = window.HorizontalOffset;
                window.popup.VerticalOffset = window.VerticalOffset;
            }
        }
    }

    /// <summary>A small borderless FloatableWindow for pop-up pickers (no title, no close button).</summary>
    public class ToolTipWindow : FloatableWindow
    {
        public ToolTipWindow()
        {
            HasCloseButton = false;
            IsResizable = false;
        }
    }
}

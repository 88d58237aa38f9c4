/*
 * Looks up its named template parts in OnApplyTemplate and wires them there. The title text
 * mirrors Title, and the close button relays its Click to OnClose. The title bar's left-button
 * down, move and up handlers drive a drag. The drag only changes a TranslateTransform used as
 * RenderTransform, so layout never sees the offset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValriLia
{
    /// <summary>
    /// The box OPPanel shows its dialogs in: a title bar with a close button above the content.
    /// The box is dragged by its title bar; SetPositionTonull puts it back where the layout
    /// places it.
    /// </summary>
    public class DialogPanel : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DialogPanel),
            new PropertyMetadata(null, OnTitleChanged));

        /// <summary>
        /// Raised when the close button of the title bar is clicked.
        /// </summary>
        public event RoutedEventHandler OnClose;

        /// <summary>
        /// Holds the drag offset; it starts at 0,0 and only the drag handlers and SetPositionTonull
        /// change it.
        /// </summary>
        private readonly TranslateTransform position = new TranslateTransform();
        private TextBlock titleText;
        private Button closeButton;
        private FrameworkElement titleBar;
        private Point dragStart;
        private bool dragging;

        public DialogPanel()
        {
            this.RenderTransform = position;
            this.DefaultStyleKey = typeof(DialogPanel);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (DialogPanel)d;
            // Title can change before a template is applied; titleText is then still null and
            // OnApplyTemplate copies the value later. A null title shows as an empty string.
            if (panel.titleText != null)
            {
                panel.titleText.Text = (string)e.NewValue ?? "";
            }
        }

        /// <summary>
        /// Drops the offset the title bar drag gave the box.
        /// </summary>
        public void SetPositionTonull()
        {
            dragging = false;
            position.X = 0;
            position.Y = 0;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Unhook the previous parts first so a reapplied template leaves no handlers on old
            // elements and never subscribes twice.
            if (closeButton != null) closeButton.Click -= CloseButton_Click;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown -= TitleBar_MouseLeftButtonDown;
                titleBar.MouseMove -= TitleBar_MouseMove;
                titleBar.MouseLeftButtonUp -= TitleBar_MouseLeftButtonUp;
            }
            // Each part is optional: a missing or mistyped part yields null and that feature stays
            // off.
            titleText = GetTemplateChild("TitleText") as TextBlock;
            closeButton = GetTemplateChild("CloseButton") as Button;
            titleBar = GetTemplateChild("TitleBar") as FrameworkElement;
            if (titleText != null) titleText.Text = Title ?? "";
            if (closeButton != null) closeButton.Click += CloseButton_Click;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += TitleBar_MouseLeftButtonDown;
                titleBar.MouseMove += TitleBar_MouseMove;
                titleBar.MouseLeftButtonUp += TitleBar_MouseLeftButtonUp;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var h = OnClose;
            if (h != null) h(this, e);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only if capture succeeds; capture keeps move and up events arriving
            // when the pointer leaves the title bar.
            dragging = titleBar.CaptureMouse();
            // Points are measured against the root, not the title bar, which itself moves with the
            // offset.
            dragStart = e.GetPosition(null);
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (!dragging) return;
            Point p = e.GetPosition(null);
            // Adds the delta since the last event and moves dragStart on. From (100,50) to
            // (130,45) this adds 30 to X and -5 to Y, and the next move counts only from (130,45).
            position.X += p.X - dragStart.X;
            position.Y += p.Y - dragStart.Y;
            dragStart = p;
        }

        private void TitleBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragging = false;
            titleBar.ReleaseMouseCapture();
        }
    }
}

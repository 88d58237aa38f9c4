// Stands in for Silverlight 5's System.Windows.Controls buttons: ButtonBase, Button, HyperlinkButton, RepeatButton,
// ToggleButton, CheckBox, RadioButton. A click comes from the mouse (press and release) or the automation peer (no registry serves Silverlight).
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public enum ClickMode { Release, Press, Hover }

    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), null);
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);

        public ClickMode ClickMode { get { return (ClickMode)GetValue(ClickModeProperty); } set { SetValue(ClickModeProperty, value); } }
        public bool IsPressed { get { return (bool)GetValue(IsPressedProperty); } protected internal set { SetValue(IsPressedProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            var h = Click;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            var c = Command;
            // Command is checked only at click time. When CanExecute is false, Execute is just
            // skipped and the button stays enabled. Silverlight instead sets IsEnabled from
            // CanExecute and follows CanExecuteChanged.
            if (c != null && c.CanExecute(CommandParameter)) c.Execute(CommandParameter);
        }

        /// <summary>The click of a user or of the automation peer: only an enabled button clicks.</summary>
        internal void PerformClick()
        {
            if (IsEnabled) OnClick();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!IsEnabled) return;
            e.Handled = true;
            Focus();
            IsPressed = true;
            CaptureMouse();
            if (ClickMode == ClickMode.Press) OnClick();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsPressed) return;
            e.Handled = true;
            IsPressed = false;
            ReleaseMouseCapture();
            // Any release after a press on this button clicks it, wherever the mouse is by then.
            // Silverlight clicks only when the pointer is still over the button.
            if (ClickMode == ClickMode.Release) OnClick();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (ClickMode == ClickMode.Hover && IsEnabled) OnClick();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Enter and Space both click at once on key down here, without setting IsPressed. In
            // Silverlight, Space presses the button on key down and clicks on key up.
            if (!e.Handled && IsEnabled && (e.Key == Key.Enter || e.Key == Key.Space)) { e.Handled = true; OnClick(); }
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), null);
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.Register("TargetName", typeof(string), typeof(HyperlinkButton), null);
        public Uri NavigateUri { get { return (Uri)GetValue(NavigateUriProperty); } set { SetValue(NavigateUriProperty, value); } }
        public string TargetName { get { return (string)GetValue(TargetNameProperty); } set { SetValue(TargetNameProperty, value); } }

        /// <summary>There is no browser here: the page it would open is written to the error output.</summary>
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null) Console.Error.WriteLine("Navigate: " + NavigateUri + (string.IsNullOrEmpty(TargetName) ? "" : " (" + TargetName + ")"));
        }
    }

    /// <summary>
    /// Delay and Interval are only stored. A press clicks once, as for any button, and nothing
    /// repeats while the button is held, unlike Silverlight's RepeatButton.
    /// </summary>
    public class RepeatButton : ButtonBase
    {
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(int), typeof(RepeatButton), new PropertyMetadata(500));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(int), typeof(RepeatButton), new PropertyMetadata(33));
        public int Delay { get { return (int)GetValue(DelayProperty); } set { SetValue(DelayProperty, value); } }
        public int Interval { get { return (int)GetValue(IntervalProperty); } set { SetValue(IntervalProperty, value); } }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), null);
        public string GroupName { get { return (string)GetValue(GroupNameProperty); } set { SetValue(GroupNameProperty, value); } }

        /// <summary>A click checks a radio button; it never unchecks it.</summary>
        protected internal override void OnToggle()
        {
            IsChecked = true;
        }

        /// <summary>Checking one unchecks the others of its group: the same GroupName under the same root, or, with none, the same parent.</summary>
        internal override void OnCheckedChanged()
        {
            if (IsChecked != true) return;
            System.Collections.Generic.IEnumerable<UIElement> others;
            if (string.IsNullOrEmpty(GroupName))
                others = VisualParent == null ? Enumerable.Empty<UIElement>() : VisualParent.VisualChildren;
            else
            {
                UIElement root = this;
                while (root.VisualParent != null) root = root.VisualParent;
                others = root.SelfAndDescendants();
            }
            foreach (var r in others.OfType<RadioButton>().ToList())
                if (r != this && r.GroupName == GroupName && r.IsChecked == true) r.IsChecked = false;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(ToggleButton), null);

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public bool IsThreeState { get { return (bool)GetValue(IsThreeStateProperty); } set { SetValue(IsThreeStateProperty, value); } }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (ToggleButton)d;
            t.OnCheckedChanged();
            var v = (bool?)e.NewValue;
            var args = new RoutedEventArgs { OriginalSource = t };
            if (v == true) t.OnChecked(args);
            else if (v == false) t.OnUnchecked(args);
            else t.OnIndeterminate(args);
        }

        internal virtual void OnCheckedChanged() { }

        protected virtual void OnChecked(RoutedEventArgs e) { var h = Checked; if (h != null) h(this, e); }
        protected virtual void OnUnchecked(RoutedEventArgs e) { var h = Unchecked; if (h != null) h(this, e); }
        protected virtual void OnIndeterminate(RoutedEventArgs e) { var h = Indeterminate; if (h != null) h(this, e); }

        protected internal virtual void OnToggle()
        {
            if (IsChecked == true) IsChecked = IsThreeState ? (bool?)null : false;
            else IsChecked = IsChecked.HasValue;
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }
    }
}

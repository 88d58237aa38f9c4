// Stands in for the Silverlight Toolkit's ContextMenu, ContextMenuService, MenuItem and Separator (System.Windows.Controls.Input.Toolkit).
// A right click on the element opens its menu in a popup; a click on an item raises its Click and closes the menu.
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class Separator : Control { }

    public class MenuItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(MenuItem), null);
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItem), null);

        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }

        public event RoutedEventHandler Click;

        /// <summary>The click: Click, then the Command, then the menu closes.</summary>
        protected virtual void OnClick()
        {
            if (!IsEnabled) return;
            var menu = Parent as ContextMenu;
            if (menu != null) menu.IsOpen = false;
            var h = Click;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            // IsEnabled here never follows the Command, because the Command's CanExecute is asked
            // only at click time; the Toolkit's MenuItem instead turns IsEnabled off while a set
            // Command cannot execute.
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }

        public void PerformClick() { OnClick(); }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) { OnClick(); }
    }

    public class ContextMenu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(false, OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(ContextMenu), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ContextMenu), null);

        Popup popup;

        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (ContextMenu)d;
            if ((bool)e.NewValue)
            {
                // The popup opens at HorizontalOffset and VerticalOffset alone and stays open
                // until IsOpen is set false, whereas the Toolkit's ContextMenu opens at the mouse
                // point and also closes on a click outside it.
                m.popup = new Popup { Child = m, HorizontalOffset = m.HorizontalOffset, VerticalOffset = m.VerticalOffset };
                m.popup.IsOpen = true;
                var h = m.Opened;
                if (h != null) h(m, new RoutedEventArgs { OriginalSource = m });
            }
            else if (m.popup != null)
            {
                m.popup.IsOpen = false;
                m.popup.Child = null;
                m.popup = null;
                var h = m.Closed;
                if (h != null) h(m, new RoutedEventArgs { OriginalSource = m });
            }
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(null, OnContextMenuChanged));

        public static ContextMenu GetContextMenu(DependencyObject element) { return (ContextMenu)element.GetValue(ContextMenuProperty); }
        public static void SetContextMenu(DependencyObject element, ContextMenu value) { element.SetValue(ContextMenuProperty, value); }

        static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null) return;
            element.MouseRightButtonDown -= OpenMenu;
            if (e.NewValue != null) element.MouseRightButtonDown += OpenMenu;
        }

        static void OpenMenu(object sender, MouseButtonEventArgs e)
        {
            var menu = GetContextMenu((DependencyObject)sender);
            if (menu == null) return;
            e.Handled = true;
            menu.IsOpen = true;
        }
    }
}

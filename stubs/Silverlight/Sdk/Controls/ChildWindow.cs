// Stands in for the Silverlight SDK's ChildWindow (System.Windows.Controls.dll): a modal window shown in a popup over the
// application. Nothing is drawn: Show opens it (it joins the tree and loads), DialogResult or Close closes it (Close, as the
// window's close button does, answers false).
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(ChildWindow), null);
        public static readonly DependencyProperty HasCloseButtonProperty = DependencyProperty.Register("HasCloseButton", typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty OverlayBrushProperty = DependencyProperty.Register("OverlayBrush", typeof(Brush), typeof(ChildWindow), null);
        public static readonly DependencyProperty OverlayOpacityProperty = DependencyProperty.Register("OverlayOpacity", typeof(double), typeof(ChildWindow), new PropertyMetadata(1.0));

        /// <summary>The windows that are open, the last opened last (a test or the host answers them through DialogResult).</summary>
        public static readonly List<ChildWindow> OpenWindows = new List<ChildWindow>();

        Popup popup;
        bool? dialogResult;

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public bool HasCloseButton { get { return (bool)GetValue(HasCloseButtonProperty); } set { SetValue(HasCloseButtonProperty, value); } }
        public Brush OverlayBrush { get { return (Brush)GetValue(OverlayBrushProperty); } set { SetValue(OverlayBrushProperty, value); } }
        public double OverlayOpacity { get { return (double)GetValue(OverlayOpacityProperty); } set { SetValue(OverlayOpacityProperty, value); } }
        public bool IsOpen { get { return popup != null && popup.IsOpen; } }

        /// <summary>Setting it closes the window (unless a Closing handler cancels).</summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                if (dialogResult == value && !IsOpen) return;
                dialogResult = value;
                Close();
            }
        }

        public event EventHandler Closed;
        public event EventHandler<CancelEventArgs> Closing;

        public void Show()
        {
            if (IsOpen) return;
            dialogResult = null;
            popup = new Popup { Child = this };
            popup.IsOpen = true;
            OpenWindows.Add(this);
            OnOpened();
        }

        public void Close()
        {
            if (!IsOpen) return;
            var args = new CancelEventArgs();
            OnClosing(args);
            if (args.Cancel) { dialogResult = null; return; }
            // Closed without an answer, as by the window's own close button: the answer is false.
            if (dialogResult == null) dialogResult = false;
            popup.IsOpen = false;
            popup.Child = null;
            popup = null;
            OpenWindows.Remove(this);
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnOpened() { }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            var h = Closing;
            if (h != null) h(this, e);
        }

        protected virtual void OnClosed(EventArgs e)
        {
            var h = Closed;
            if (h != null) h(this, e);
        }
    }
}

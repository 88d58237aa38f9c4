/*
 * Hosts a UserControl inside an overlay dialog with optional submit, cancel and close buttons.
 * Each public show method funnels into ShowDialogCore, which stores one callback per close route,
 * fills the content area and makes the panel visible. Every way of closing, whether a button, the
 * dialog panel's own close event or a click on the mask, goes through CloseWith, which hides the
 * panel, drops all callbacks and content, then calls the chosen callback with the hosted control.
 * Callbacks from one showing therefore never fire for the next.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValriLia
{
    public partial class OPPanel : UserControl
    {
        private OnSubmit onSubmit;
        private OnSubmit onCancel;
        private OnSubmit onClose;
        /// <summary>
        /// Runs when the dialog panel raises OnClose or an enabled mask is clicked, as opposed to a
        /// button press.
        /// </summary>
        private OnSubmit onDismiss;
        private bool maskClosable;

        /// <summary>
        /// Not reset by ClearState, so a callback still receives the control after the content area
        /// has been emptied.
        /// </summary>
        private UserControl Child
        {
            get;
            set;
        }

        public OPPanel()
        {

            InitializeComponent();
            this.mask.MouseLeftButtonDown += new MouseButtonEventHandler(mask_MouseLeftButtonDown);
            this.dialogPanel.OnClose += this.ClosePanel;
            submit.Click += new RoutedEventHandler(submit_Click);
            cancel.Click += new RoutedEventHandler(cancel_Click);
            close.Click += new RoutedEventHandler(closeButton_Click);
        }
        void submit_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(onSubmit);
        }
        void cancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(onCancel);
        }
        void closeButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(onClose);
        }
        /// <summary>
        /// The callback is passed in by value, so it survives ClearState nulling the fields; it
        /// runs last, after hiding and clearing, so a callback may open a new dialog without that
        /// being undone.
        /// </summary>
        void CloseWith(OnSubmit callback)
        {
            this.Visibility = Visibility.Collapsed;
            OnSubmit call = callback;
            ClearState();
            if (call != null)
            {
                call(Child);
            }
        }
        private void ClearState()
        {
            this.onSubmit = null;
            this.onCancel = null;
            this.onClose = null;
            this.onDismiss = null;
            // Any exception from clearing the content is swallowed so the callback still runs.
            try
            {
                this.content.Children.Clear();
            }
            catch { }
        }
        /// <summary>
        /// Submit button only, with mask clicks ignored; issumbitAfterclose makes dismissing the
        /// dialog run onSubmit as well.
        /// </summary>
        public void ShowDialog(string title, UserControl panel, OnSubmit onSubmit,
            string submitButtonString, bool issumbitAfterclose)
        {
            ShowDialogCore(
                title: title,
                panel: panel,
                buttons: OPDialogButtons.Submit,
                submitText: submitButtonString,
                submitCallback: onSubmit,
                cancelText: "取消",
                cancelCallback: null,
                closeText: "关闭",
                closeCallback: null,
                dismissCallback: issumbitAfterclose ? onSubmit : null,
                enableMaskClose: false
            );
        }
        /// <summary>
        /// Here dismissing reuses onClose, so the panel's own close and the Close button lead to
        /// the same callback.
        /// </summary>
        public void ShowDialog(string title, UserControl panel, OPDialogButtons buttons,
            string submitText = "确定",
            OnSubmit onSubmit = null,
            string cancelText = "取消",
            OnSubmit onCancel = null,
            string closeText = "关闭",
            OnSubmit onClose = null,
            bool enableMaskClose = false)
        {
            ShowDialogCore(
                title: title,
                panel: panel,
                buttons: buttons,
                submitText: submitText,
                submitCallback: onSubmit,
                cancelText: cancelText,
                cancelCallback: onCancel,
                closeText: closeText,
                closeCallback: onClose,
                dismissCallback: onClose,
                enableMaskClose: enableMaskClose
            );
        }
        /// <summary>
        /// Same as the first ShowDialog except that clicking the mask also dismisses.
        /// </summary>
        public void Show(string title, UserControl panel, OnSubmit onSubmit,
            string submitButtonString, bool issumbitAfterclose)
        {
            ShowDialogCore(
                title: title,
                panel: panel,
                buttons: OPDialogButtons.Submit,
                submitText: submitButtonString,
                submitCallback: onSubmit,
                cancelText: "取消",
                cancelCallback: null,
                closeText: "关闭",
                closeCallback: null,
                dismissCallback: issumbitAfterclose ? onSubmit : null,
                enableMaskClose: true
            );
        }
        private void ShowDialogCore(string title, UserControl panel, OPDialogButtons buttons,
            string submitText, OnSubmit submitCallback,
            string cancelText, OnSubmit cancelCallback,
            string closeText, OnSubmit closeCallback,
            OnSubmit dismissCallback, bool enableMaskClose)
        {
            this.dialogPanel.Title = title;
            this.Child = panel;
            this.onSubmit = submitCallback;
            this.onCancel = cancelCallback;
            this.onClose = closeCallback;
            this.onDismiss = dismissCallback;
            this.maskClosable = enableMaskClose;
            this.content.Children.Clear();
            this.content.Children.Add(panel);
            this.submit.Content = submitText;
            // buttons is tested as bit flags: Submit | Cancel shows those two and collapses Close.
            this.submit.Visibility = (buttons & OPDialogButtons.Submit) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.cancel.Content = cancelText;
            this.cancel.Visibility = (buttons & OPDialogButtons.Cancel) != 0 ? Visibility.Visible : Visibility.Collapsed;
            this.close.Content = closeText;
            this.close.Visibility = (buttons & OPDialogButtons.Close) != 0 ? Visibility.Visible : Visibility.Collapsed;
            // The dialog adds room around the hosted control: a 300 × 200 panel gives 310 × 300.
            this.dialogPanel.Width = panel.Width + 10;
            this.dialogPanel.Height = panel.Height + 100;
           this.dialogPanel.SetPositionTonull();
            this.Visibility = Visibility.Visible;
        }

        public void ClosePanel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CloseWith(onDismiss);
        }

        private void mask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!maskClosable)
            {
                return;
            }
            this.CloseWith(onDismiss);
        }
    }
}

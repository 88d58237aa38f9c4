/*
 * Drives the single app-wide busy overlay, the BusyIndicator cached in rootPage from
 * Application.Current.RootVisual. Each show method sets content, progress-bar style and
 * background, calls beBusy(true) and stamps a fresh GuidMark that its own auto-hide timer or
 * completion handler captures. The hide runs only if the mark is unchanged, so a later show or
 * HideLoading turns every earlier pending hide into a no-op. Show methods dereference rootPage, so
 * RootVisual must be a BusyIndicator when Loader is first used or ResetLoader runs. An OPPanel
 * dialog is created on first need inside the root page's "dialogAction" panel and driven through
 * the dispatcher.
 */
using GeneralInterFace;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Ink;


namespace ValriLia
{
    public static class Loader
    {
        /// <summary>
        /// Runs once, on first use of Loader; if RootVisual is not yet a BusyIndicator, rootPage
        /// stays null until ResetLoader is called.
        /// </summary>
        static Loader()
        {
            if (rootPage == null)
                rootPage = Application.Current.RootVisual as System.Windows.Controls.BusyIndicator;
        }
        /// <summary>
        /// Also drops dialogAction, so the next ShowOpDialog builds a fresh OPPanel inside whatever
        /// tree RootVisual now holds.
        /// </summary>
        public static void ResetLoader()
        { dialogAction = null; rootPage = null; rootPage = Application.Current.RootVisual as System.Windows.Controls.BusyIndicator; }
        /// <summary>
        /// No timer here: the overlay stays until ml raises downloadCompleted, then hides unless
        /// another show or HideLoading came first.
        /// </summary>
        public static void ShowLoading(MultiLoading ml)
        {
            rootPage.ProgressBarStyle = Application.Current.Resources["LoadCollapsed"] as Style;
            rootPage.BusyContent = ml;
            // Only a missing or non-solid brush is replaced, so an ImageBrush left by
            // ShowLoadingImageMask becomes translucent white (alpha 128), while a solid brush of
            // any color is kept as it is.
            if (rootPage.Background == null || rootPage.Background.GetType() != typeof(System.Windows.Media.SolidColorBrush))
            {
                rootPage.Background = new SolidColorBrush(new System.Windows.Media.Color() { A = 128, R = 255, G = 255, B = 255 });
            }
            Guid gg = GuidMark = Guid.NewGuid(); 
            beBusy(true);
            DonloadCompletedEventHandler downloadcompleted = null;
            // Declared as null first so the lambda can unsubscribe itself on the first raise; it
            // casts the sender and dereferences it, so ml must raise the event with a MultiLoading
            // as sender.
            downloadcompleted = (ss, ee) =>
            {
                var s = ss as MultiLoading;s.downloadCompleted -= downloadcompleted;
                if (GuidMark != gg)
                    return;
                beBusy(false);
            };
            ml.downloadCompleted += downloadcompleted;
        }

        /// <summary>
        /// Same as the MultiLoading overload but with no completion signal, so the overlay hides
        /// itself after 200 seconds unless superseded or hidden earlier.
        /// </summary>
        public static void ShowLoading(System.Windows.FrameworkElement ui)
        {
            rootPage.ProgressBarStyle = Application.Current.Resources["LoadCollapsed"] as Style;
            rootPage.BusyContent = ui;
            if (rootPage.Background == null || rootPage.Background.GetType() != typeof(System.Windows.Media.SolidColorBrush))
            {
                rootPage.Background = new SolidColorBrush(new System.Windows.Media.Color() { A = 128, R = 255, G = 255, B = 255 });
            }
            Guid gg = GuidMark = Guid.NewGuid(); 
            beBusy(true);
            // HideLoading or a newer show does not stop this timer; it still ticks once, and the
            // GuidMark check makes that tick do nothing.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(200);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop();timer = null;
                if (GuidMark != gg)
                    return;
                beBusy(false);
            };
            timer.Start();
        }

        public static void HideLoading()
        {
            // Changing the mark cancels the pending auto-hide of whatever show came before.
            GuidMark = Guid.NewGuid();
            beBusy(false);
        }
        /// <summary>
        /// With rootPage null this does nothing; hiding also clears the style and content so the
        /// next show starts blank, and showing moves focus onto the overlay first.
        /// </summary>
        private static void beBusy(bool isbusy)
        {
            if (rootPage != null) {
                if (!isbusy) {
                    rootPage.ProgressBarStyle = null;
                    rootPage.BusyContent = null;
                }
                else
                    rootPage.Focus();
                rootPage.IsBusy = isbusy;
            }
        }
        /// <summary>
        /// Reports false when no BusyIndicator was found.
        /// </summary>
        public static bool IsBusing()
        {
            if (rootPage == null)
                return false;
            else
                return rootPage.IsBusy;
        }
        /// <summary>
        /// Auto-hides after 30 seconds if nothing else follows; a new show within that time keeps
        /// the overlay up past it.
        /// </summary>
        public static void ShowLoading(string text = "loading")
        {
            rootPage.BusyContent = text;
            if (rootPage.Background == null || rootPage.Background.GetType() != typeof(System.Windows.Media.SolidColorBrush))
            {
                rootPage.Background = new SolidColorBrush(new System.Windows.Media.Color() { A = 128, R = 255, G = 255, B = 255 });
            }
            rootPage.ProgressBarStyle = Application.Current.Resources["LoadDefault"] as Style;
            beBusy(true);
            Guid gg = GuidMark = Guid.NewGuid();
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(30);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop(); timer = null;
                if (GuidMark != gg)
                    return;
                beBusy(false);
            };
            timer.Start();
        }
        //此方式进行加载，等待时间更长，请不要轻易使用
        public static void ShowLoadingNoTimeout(string text)
        {
            rootPage.BusyContent = text;
            if (rootPage.Background == null || rootPage.Background.GetType() != typeof(System.Windows.Media.SolidColorBrush))
            {
                rootPage.Background = new SolidColorBrush(new System.Windows.Media.Color() { A = 128, R = 255, G = 255, B = 255 });
            }
            rootPage.ProgressBarStyle = Application.Current.Resources["LoadDefault"] as Style;
            beBusy(true);
         Guid gg = GuidMark = Guid.NewGuid();
            var timer = new System.Windows.Threading.DispatcherTimer();
            // Waits 600 seconds before the auto-hide, against 30 in ShowLoading(string).
            timer.Interval = TimeSpan.FromSeconds(600);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop(); timer = null;
                if (GuidMark != gg)
                    return;
                beBusy(false);
            };
            timer.Start();
        }
        public static void SetLoadingText(string text)
        {
            // Only changes the text of an overlay that is showing, so it cannot put content into a
            // hidden one.
            if (rootPage != null && rootPage.IsBusy)
            {
                rootPage.BusyContent = text;
            }
        }
        public static void ShowLoadingMask()
        {
            ShowLoadingImageMask("保存中，可能需要几分钟，请勿退出程序，客服qq：123456789");
        }
       
        /// <summary>
        /// Focuses the root visual before showing, and uses MoldViewModel.loadingbg as background
        /// unless some ImageBrush is already set; the mask hides itself after 600 seconds.
        /// </summary>
        public static void ShowLoadingImageMask(string loadingstring = "保存中，可能需要几分钟，请勿退出程序，客服qq：123456789")
        {
            (Application.Current.RootVisual as System.Windows.Controls.ContentControl).Focus();
            rootPage.BusyContent = loadingstring;
            rootPage.ProgressBarStyle = Application.Current.Resources["LoadDefault"] as Style;
            if (rootPage.Background == null || rootPage.Background.GetType() != typeof(System.Windows.Media.ImageBrush))
            {
                rootPage.Background = MoldViewModel.loadingbg;
                
            }
            beBusy(true);
             
            Guid gg = GuidMark = Guid.NewGuid();
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(600);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop(); timer = null;
                if (GuidMark != gg)
                    return;
                beBusy(false);
            };
            timer.Start();
        }
        /// <summary>
        /// Shows plain text that hides itself after 60 seconds.
        /// </summary>
        public static void ShowInfo(string info)
        {
            rootPage.BusyContent = info;
           
            Guid gg=GuidMark = Guid.NewGuid();
           rootPage.ProgressBarStyle = Application.Current.Resources["LoadDefault"] as Style;
           if (rootPage.Background == null || rootPage.Background.GetType() != typeof(System.Windows.Media.SolidColorBrush))
            {
                rootPage.Background = new SolidColorBrush(new System.Windows.Media.Color() { A = 128, R = 255, G = 255, B = 255 });
            }
            beBusy(true);
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(60);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop(); timer = null;
                if (GuidMark != gg)
                    return;
                beBusy(false);
            };
            timer.Start();
        }
        public static void ShowInfo(string info,int closedseconds)
        {
            rootPage.BusyContent = info;
            rootPage.ProgressBarStyle = Application.Current.Resources["LoadDefault"] as Style;
            if (rootPage.Background == null || rootPage.Background.GetType() != typeof(System.Windows.Media.SolidColorBrush))
            {
                rootPage.Background = new SolidColorBrush(new System.Windows.Media.Color() { A = 128, R = 255, G = 255, B = 255 });
            }
            beBusy(true);
            Guid gg = GuidMark = Guid.NewGuid();
            var timer = new System.Windows.Threading.DispatcherTimer();
            // Zero means the 200-second default, e.g. ShowInfo(text, 0) waits 200 s while
            // ShowInfo(text, 5) waits 5 s.
            if (closedseconds==0)
                closedseconds=200;
            timer.Interval = TimeSpan.FromSeconds(closedseconds);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop(); timer = null;
                if (GuidMark != gg)
                    return;
                beBusy(false);
            };
            timer.Start();
        }

        /// <summary>
        /// Builds the OPPanel at most once and adds it collapsed to the found container; if any
        /// link in the tree is missing, dialogAction stays null, the callers return silently and
        /// the next call tries again.
        /// </summary>
        private static void EnsureOpDialog()
        {
            if (dialogAction != null) return;
            if (rootPage == null) return;
            // RootVisual 为 BusyIndicator，其 Content 为 UserControl，
            // 弹窗容器 dialogAction 位于该 UserControl 的根 Grid 中。
            var uc = rootPage.Content as UserControl;
            if (uc == null) return;
            var panel = uc.Content as Grid;
            if (panel == null) return;
            var da = panel.FindName("dialogAction") as Panel;
            if (da == null) return;
            dialogAction = new OPPanel();
            dialogAction.Visibility = System.Windows.Visibility.Collapsed;
            da.Children.Add(dialogAction);
        }
        public static void ShowOpDialog(string title, UserControl panel, OnSubmit onSubmit, string buttonString, bool issumbitAfterclose)
        {
            EnsureOpDialog();
            if (dialogAction == null) return;
            // BeginInvoke queues the call, so the dialog appears after the current handler returns
            // rather than inside this call.
            dialogAction.Dispatcher.BeginInvoke(() =>
            {
                dialogAction.ShowDialog(title, panel, onSubmit, buttonString, issumbitAfterclose);
            });

        }
        public static void ShowOpDialog(string title, UserControl panel, OPDialogButtons buttons, string submitText = "确定", OnSubmit onSubmit = null, string cancelText = "取消", OnSubmit onCancel = null, string closeText = "关闭", OnSubmit onClose = null,bool enableMaskClose = false)
        {
            EnsureOpDialog();
            if (dialogAction == null) return;
            dialogAction.Dispatcher.BeginInvoke(()=>
            {
                dialogAction.ShowDialog(title, panel, buttons, submitText, onSubmit, cancelText, onCancel, closeText, onClose, enableMaskClose);
            });

        }
        public static void CloseOpDialog()
        {
            // The panel is captured in a local, so the queued close still reaches it even if
            // ResetLoader clears dialogAction before the queue runs.
            var dp = dialogAction;
            if (dp == null) return;
            dp.Dispatcher.BeginInvoke(() =>
            {
                dp.ClosePanel(null, null);
            });
        }

        static OPPanel dialogAction = null;
        static System.Windows.Controls.BusyIndicator rootPage;
        /// <summary>
        /// Public, so code outside this class that assigns it also cancels any pending auto-hide.
        /// </summary>
        public static Guid GuidMark;

        /// <summary>Gives the keyboard focus back to a control after the overlay is gone.</summary>
        public static void SetFocus(Control control)
        {
            if (control != null)
                control.Focus();
        }
    };
}

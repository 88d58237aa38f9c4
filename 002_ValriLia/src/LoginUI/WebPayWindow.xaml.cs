/*
 * Opens the web payment page for the signed-in user in the system browser. When the window is
 * built it shows the user name and starts one ticket request. The reply handler then opens a
 * user-centre page with the escaped user name and the returned ticket, or a plain page if the
 * request failed or came back empty. Both buttons detach that handler before closing, so a reply
 * that arrives afterwards opens nothing.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Windows.Browser;
using System.Runtime.InteropServices.Automation;


namespace ValriLia.LoginUI
{
    public partial class WebPayWindow : ChildWindow
    {
        private double waittime = 5.0;

        public WebPayWindow()
        {
            this.InitializeComponent();
            payinfo.Text = string.Format("当前用户{0}，请在官网支付", WebContext.Current.User.Name);
            // The request starts as soon as the window is built, so the browser can open while the
            // dialog is still visible.
            startcheckload();
        }






        /// <summary>
        /// Kept as a field so each button can detach the completion handler from the same
        /// downloader.
        /// </summary>
        ApiDownloader productclassdownload;
        private void startcheckload()
        {
            productclassdownload = new ApiDownloader("http://www.payportal.example/Account/GetTicket", "", "打开网页中", false);
            productclassdownload.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
            productclassdownload.Start(false);
        }



        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps a late reply from launching the browser after the dialog has
            // closed.
            productclassdownload.downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            productclassdownload.downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
            this.DialogResult = false;
            // The pay-history dialog opens after this window's result is set, so the user moves
            // straight on to checking the payment.
            PayHistoryDialog ph = new PayHistoryDialog();
            ph.ShowDialog();
        }

        void productclassdownload_downloadCompleted1(object sender, UploadStringCompletedEventArgs e)
        {
            (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
            // Error is tested first because reading Result on a failed call throws; short-circuit
            // && keeps that order.
            if (e.Error == null && e.Result != "" )
            {
                // Shell.Application is created through COM automation, which Silverlight allows
                // only for elevated-trust applications, and ShellExecute opens the URL in the
                // default browser.
                dynamic shell = AutomationFactory.CreateObject("Shell.Application");
                shell.ShellExecute(string.Format("http://www.payportal.example/Account/UserCenter1?username={0}&ticket={1}", Uri.EscapeDataString(WebContext.Current.User.Name ?? ""), e.Result));
            }
            else 
            {
                dynamic shell = AutomationFactory.CreateObject("Shell.Application");
                shell.ShellExecute("http://www.payportal.example/Account//UserCenter");
            }
        
        }



        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
        }

    }
}

/*
 * Shows an embedded payment page for the signed-in user, then polls until the order on that page
 * is reported paid. The constructor picks the page address. Loaded waits five seconds and starts
 * getorderno, which asks the page script for an order number every 500 ms. Once it gets one,
 * checkorderIsPaid queries the server every 500 ms until it answers "1", then sets DialogResult
 * true and opens PayHistoryDialog. Only the closed flag, set by the Closed event, ends either
 * loop.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace ValriLia.LoginUI
{
    public partial class PayWindow : FloatableWindow
    {

        /// <summary>
        /// Order number read from the page script; it stays empty until getorderno gets a non-null
        /// value and is sent unencoded in the check query.
        /// </summary>
        string orderNO;
        /// <summary>
        /// Set when the window closes; each polling step checks it on entry, so a step already
        /// queued by SetTimeout still runs once but schedules nothing further.
        /// </summary>
        bool closed;
        public PayWindow(string code)
        {
            orderNO = "";
            InitializeComponent();
          
            this.Loaded+=bop;
            
            // The user name is URL-encoded because it is appended to the page query string.
            string s = System.Windows.Browser.HttpUtility.UrlEncode(WebContext.Current.User.Name);
            this.Title = "画易通账户与充值";
            this.cztitle.Text = "支付画易通会员费";
            // Any code other than "JF" loads the plain page; "JF" adds t=1 and hides the toweb
            // element.
            if (code != "JF")
            {
                ad.Navigate(new Uri("http://www.imageshop.example/account/PaymentInSoft?username="+s));
            }
            else
            {
                ad.Navigate(new Uri("http://www.imageshop.example/account/PaymentInSoft?t=1&username=" + s));
                this.toweb.Visibility = Visibility.Collapsed;
            }
            Loaded += new RoutedEventHandler(PayWindow_Loaded);
            Closed += new EventHandler(PayWindow_Closed);
        }

        void bop(object s, RoutedEventArgs e)
        {
            Helps.SuppressScriptErrors(ad);
        }

        void PayWindow_Closed(object sender, EventArgs e)
        {
            closed = true;
        }

        void PayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UIHelper.SetTimeout(5000, () =>
            {
            getorderno();
            });
        }

        void getorderno()
        {
            if (closed) {
                return;
            }
            UIHelper.SetTimeout(500, () => 
            {
                try
                {
                    var dd = ad.InvokeScript("getorderno");
                    if(dd== null)
                    {
                        getorderno();
                    }
                    else
                    {
                        orderNO = dd.ToString();
                        checkorderIsPaid();
                    }
                }
                catch(Exception)
                {
                    getorderno();
                }
            });
            

        }
        public void checkorderIsPaid()
        {
            if (closed)
            {
                return;
            }
            UIHelper.SetTimeout(500, () =>
            {
                try
                {
                    ApiDownloader productclassdownload
                     = new ApiDownloader( "http://www.imageshop.example/account/checkorder?orderno="+orderNO, "", "检测订单", true);
                    productclassdownload.downloadCompleted += productclassdownload_downloadCompleted;
                    productclassdownload.Start(false);
                }
                catch (Exception)
                {
                    checkorderIsPaid();
                }
            });
        }

        /// <summary>
        /// Unsubscribes first so this downloader raises no further callbacks here; an error or any
        /// result other than exactly "1" schedules another check.
        /// </summary>
        void productclassdownload_downloadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            (sender as ApiDownloader).downloadCompleted -= productclassdownload_downloadCompleted;
            if (e.Error == null)
            {
                if (e.Result == "1")
                {
                   
                    this.DialogResult = true;
                    PayHistoryDialog phd = new PayHistoryDialog();
                    phd.ShowDialog();
                }
                else
                {
                    checkorderIsPaid();
                }
            }
            else
            {
                checkorderIsPaid();
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
         
            this.DialogResult = true;
            PayHistoryDialog phd = new PayHistoryDialog();
            phd.ShowDialog();
        }

        private void PayInWebButton_Click(object sender, RoutedEventArgs e)
        {
      
            this.DialogResult = true;
            WebPayWindow pw = new WebPayWindow();
            pw.Show();
        }
    }
}

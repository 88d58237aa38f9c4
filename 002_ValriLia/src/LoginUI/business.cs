/*
 * Three child windows log a user in through a ticket that a server endpoint later confirms.
 * WebLoginWindow makes its own ticket, opens the login page in the system browser, and checks the
 * ticket once each time OK is pressed. WXLoginWindow and WXLoginWindowforxp first request a QR
 * image and a ticket, show the image, then poll the callback endpoint on a DispatcherTimer until
 * it answers true, a time limit passes or the window closes. In every window the closed field is
 * the shared stop signal: each close path sets it, and the timer and completion handlers check it
 * before acting, while DialogResult ends the dialog.
 */
using System;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Net;
using System.Runtime.InteropServices.Automation;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace ValriLia.LoginUI
{
    /// <summary>
    /// WEB登陆窗口 WEB扫码登陆
    /// </summary>
    public partial class WebLoginWindow : ChildWindow
    {
        /// <summary>
        /// Receives the parsed server answer through bool.TryParse in the completion handler, so it
        /// is reset to false whenever the reply is not a boolean.
        /// </summary>
        bool isloaded=false;
        public WebLoginWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WebLoginWindow_Loaded);
            // A fresh GUID with the dashes removed, 32 hex digits, so the browser login and the
            // later status check share one value per window instance; the field initializer on
            // ticket runs first and this assignment replaces it.
            ticket = Guid.NewGuid().ToString().Replace("-", "");
        }

        private void WebLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Waits one second after the window loads, then moves to a pool thread so the
            // connectivity check and the four-second pause below do not block the UI thread.
            UIHelper.SetTimeout(1000, () =>
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    bool bb = Helps.IsConnectToCALTEVO();
                    if (!bb)
                    {
                        // Helps.openInternatset runs on the UI thread while the worker sleeps four
                        // seconds; the browser is opened after that pause whether or not the
                        // connection came up.
                        Dispatcher.BeginInvoke(() => { Helps.openInternatset(); });
                        Thread.Sleep(4 * 1000);
                    }
                    // Marshals back to the UI thread, where the Shell.Application COM object is
                    // created through AutomationFactory, which needs the application to run out of
                    // browser with elevated trust.
                    Dispatcher.BeginInvoke(() =>
                    {
                        dynamic dd = AutomationFactory.CreateObject("Shell.Application");

                        // The invite code, when set, is appended as the tn parameter; either way
                        // the page receives the same ticket that startcheckload later queries.
                        if (GlobalConfig.InviteCode != "")
                        {
                            dd.ShellExecute("http://www.imageportal.example/account/LogOn2?ticket=" + ticket + "&tn=" + GlobalConfig.InviteCode);
                        }
                        else
                        {
                            dd.ShellExecute("http://www.imageportal.example/account/LogOn2?ticket=" + ticket);
                        }
                    });
                });
            });
        }

        double waittime = 5;
        /// <summary>
        /// Set on every close path; the completion handler checks it so a reply arriving after the
        /// dialog closed is dropped and the handler detached.
        /// </summary>
        bool closed = false;
        /// <summary>
        /// Issues one status request for this window's ticket; each call builds a new ApiDownloader
        /// with its own subscription, so repeated OK presses or retries each send a separate
        /// request.
        /// </summary>
        private void startcheckload()
        {
            ApiDownloader loginstatedown = new ApiDownloader("http://www.imageportal.example/Oauth/GZHCallBack?ticket=" + ticket, "", "登陆中", true);
            loginstatedown.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
            loginstatedown.Start(false);
        }
        /// <summary>
        /// Setting closed here makes any status reply still in flight be discarded when it arrives.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            closed = true;
            DialogResult = false;
        }
        string ticket = "";

        /// <summary>
        /// Handles the status reply. Errors and cancellation show a message, detach the handler and
        /// close with false; a reply after closing is ignored; a boolean reply detaches the handler
        /// and either finishes the login or offers a retry.
        /// </summary>
        private void productclassdownload_downloadCompleted1(object sender, UploadStringCompletedEventArgs e)
        {
            if (e == null) return;
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                closed = true;
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                this.DialogResult = false;
                return;
            }
            if (e.Cancelled)
            {
                MessageBox.Show("登陆已取消");
                closed = true;
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                this.DialogResult = false;
                return;
            }

            if (closed)
            {

                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                return;
            }
           
            // Only a reply that parses as a boolean is acted on, e.g. "True" or "false" in any
            // casing; any other text leaves the handler attached and the window waiting.
            if (bool.TryParse(e.Result, out isloaded))
            {
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                if (isloaded)
                {
                    // On success the authentication service reloads the user, so the client picks
                    // up the login made in the browser before the dialog reports true.
                    AuthenticationService authenticationService = WebContext.Current.Authentication;
                    authenticationService.LoadUser();
                    closed = true;
                    // closed is set before DialogResult so a reply to another pending request is
                    // dropped.
                    this.DialogResult = true;
                }
                else
                {
                    // On a false reply, OK starts a fresh request via startcheckload; Cancel only
                    // returns and leaves the window open, so the user can press OK again or
                    // cancel.
                    if (MessageBox.Show("检测登陆失败！是否重试？", "检测结果", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        startcheckload();
                    }
                    else
                    {
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// The status check runs only from this button; nothing in this window polls on its own.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            
            startcheckload();
        }
    }
    #region hg
    /// <summary>
    /// 微信登陆窗口 微信扫码
    /// </summary>
    public partial class WXLoginWindow : ChildWindow
    {
        /// <summary>
        /// Written by the status handler through bool.TryParse and read by the polling timer, which
        /// stops once it becomes true.
        /// </summary>
        bool isloaded=false;
        int loadewmtime = 0;

        /// <summary>
        /// Seconds between status polls; also the step added to the elapsed time on every tick.
        /// </summary>
        double waittime = 2;

        /// <summary>
        /// Stop signal shared by the buttons, the polling timer and both completion handlers.
        /// </summary>
        bool closed = false;
        /// <summary>
        /// Counts failed status requests; the prompt to switch login method appears only once it
        /// exceeds 3, i.e. from the fourth error onward, and then on every further error.
        /// </summary>
        int err = 0;
        /// <summary>
        /// Defaults to "QQ" and is set to "WX" only on failure paths where the user accepts the
        /// switch prompt.
        /// </summary>
        public string LoginFrom="QQ";
        public WXLoginWindow(string loginmode)
        {
            InitializeComponent();
            string p;
            // Sends the invite code as parentid when one is set; the v value is sent in both
            // cases.
            if (GlobalConfig.InviteCode != "")
            {
                p = string.Format("parentid={0}&v={1}", GlobalConfig.InviteCode, 8.9);
            }
            else
            {
                p = string.Format("v={0}", 8.9);
            }
            // Requests the QR image address; the reply goes to
            // productclassdownload_downloadCompleted, which also handles the replies to refreshes
            // from Button_Click_1.
            ApiDownloader productclassdownload = new ApiDownloader("http://www.imageportal.example/account/WXGZHLogin1", p, "加载二维码中", true);
            productclassdownload.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
            productclassdownload.Start(false);
        }
        /// <summary>
        /// Resets LoginStatus.ischangelogin to false and calls Helps.FixNet before closing, whereas
        /// Change_Click sets the flag to true.
        /// </summary>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            LoginStatus.ischangelogin = false;
            Helps.FixNet();
            closed = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Handles the QR reply. A null event or an error detaches the handler, shows the error
        /// overlay and offers to switch login method; a reply of two parts around '=' becomes the
        /// image and the ticket; anything else reruns the same request.
        /// </summary>
        private void productclassdownload_downloadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e == null)
            {
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
                errewm.Visibility = System.Windows.Visibility.Visible;
                if (MessageBox.Show("加载微信登陆二维码失败！是否换登录方式?", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    LoginFrom = "WX";
                    LoginStatus.ischangelogin = true;
                    closed = true;
                    this.DialogResult = false;
                }
                return;
            }
            if (e.Error != null)
            {
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
                errewm.Visibility = System.Windows.Visibility.Visible;
                if (MessageBox.Show("加载微信登陆二维码失败！是否换登录方式?", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    LoginFrom = "WX";
                    LoginStatus.ischangelogin = true;
                    closed = true;
                    this.DialogResult = false;
                }
                return;
            }
            // The reply is both the image URI and the carrier of the ticket: for a reply such as
            // a?ticket=abc the split gives ["a?ticket", "abc"] and abc is polled. A reply with no
            // '=' or with several gives another length and takes the retry branch.
            string[] str = e.Result.Split('=');
            if (str.Length == 2)
            {
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
                
                // RelativeOrAbsolute lets a reply without a scheme still form a Uri; BitmapImage
                // then loads the picture from that address itself.
                ImageSource source =new BitmapImage(new Uri(e.Result,UriKind.RelativeOrAbsolute));
                ad.Stretch = Stretch.Uniform;
                ad.Source = source;
                // Polling starts only after a reply that splits into exactly two parts; here the
                // ticket comes from the server, unlike in WebLoginWindow.
                startcheckload(str[1]);

            }
            else
            {
                (sender as ApiDownloader).Start(false);
            }
        }

        /// <summary>
        /// Starts polling the callback endpoint for ticket. One ApiDownloader is created and
        /// restarted on every tick, so its handler stays subscribed across polls until a true reply
        /// or the closed flag detaches it.
        /// </summary>
        private void startcheckload(string ticket)
        {
            ApiDownloader loginstatedown = new ApiDownloader("http://www.imageportal.example/Oauth/GZHCallBack?ticket=" + ticket, "", "登陆中", true);
            loginstatedown.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);

            DispatcherTimer timer = new DispatcherTimer();
            // Overall limit of 600 seconds; with a 2-second interval the tick that brings usedtime
            // to 600 is the 300th, so at most 299 requests go out before the error overlay
            // appears.
            TimeSpan t = TimeSpan.FromSeconds(600); ;

            TimeSpan usedtime = TimeSpan.FromSeconds(0);

            timer.Interval = TimeSpan.FromSeconds(waittime);
            // The elapsed time is advanced before the checks, so no request is sent on the tick
            // that reaches the limit; a closed window or a true isloaded also stops the timer
            // without another request.
            timer.Tick += (ticksender, tickargs) =>
            {
                if (closed)
                {
                    timer.Stop();
                    timer = null;
                    return;
                }
                usedtime += TimeSpan.FromSeconds(waittime);
                if (
                    isloaded||usedtime>=t
                    )
                {
                    if(usedtime>=t)
                    {
                        errewm.Visibility = System.Windows.Visibility.Visible;
                    }
                    timer.Stop();
                    timer = null;
                    return;
                }

                // Each request is answered asynchronously by
                // productclassdownload_downloadCompleted1, which updates isloaded for the next
                // tick to see.
                loginstatedown.Start(false);
            };
            timer.Start();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            closed = true;
            this.DialogResult = false;
            
        }

        /// <summary>
        /// Refreshes the QR code. Unlike the constructor it never sends parentid, and a successful
        /// reply calls startcheckload again, starting another timer next to any that is still
        /// running.
        /// </summary>
        private void Button_Click_1(object sender, MouseButtonEventArgs e)
        {
            loadewmtime = 0;
            errewm.Visibility = System.Windows.Visibility.Collapsed;
            ApiDownloader productclassdownload = new ApiDownloader("http://www.imageportal.example/account/WXGZHLogin1", "v="+8.9, "刷新二维码中", true);
            productclassdownload.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
            productclassdownload.Start(false);
        }

        /// <summary>
        /// Sets the shared LoginStatus.ischangelogin flag to true, then closes with DialogResult
        /// false.
        /// </summary>
        private void Change_Click(object sender, RoutedEventArgs e)
        {
            LoginStatus.ischangelogin = true;
            closed = true;
            this.DialogResult = false;
            
        }

        /// <summary>
        /// Switches to browser login: closes this window first, so its timer stops on the next
        /// tick, then builds a new ticket and opens a QQLoginWindow with that ticket and the login
        /// page address.
        /// </summary>
        private void websitelogin_Click(object sender, RoutedEventArgs e)
        {
            closed = true;
            this.DialogResult = false;
            string ticket = System.Guid.NewGuid().ToString().Replace("-", "");


            string uri;
           if (GlobalConfig.InviteCode != "")
            {
                uri = "http://www.imageportal.example/account/LogOn2?ticket=" + ticket + "&v=" + 8.9 + "&tn=" + GlobalConfig.InviteCode;
            }
            else
            {
              uri = "http://www.imageportal.example/account/LogOn2?ticket=" + ticket + "&v=" + 8.9;
            
            }
            QQLoginWindow loginWindow = new QQLoginWindow(ticket, uri);
            // The Closed handler of MainPage.Login is attached only when MainPage.Login is set;
            // otherwise the new window closes with nothing listening.
            if (MainPage.Login != null)
            {
                loginWindow.Closed += MainPage.Login.loginWindow_Closed;
            }
            loginWindow.Show();
        }

        /// <summary>
        /// Handles each poll reply. On error the handler stays attached so the timer keeps polling;
        /// a true reply detaches it and ends the dialog with true, while false or unparsable text
        /// leaves it waiting for the next tick.
        /// </summary>
        private void productclassdownload_downloadCompleted1(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                err++;
                if (err > 3 && MessageBox.Show("加载微信登陆二维码失败！是否换登录方式?", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    LoginFrom = "WX";
                    LoginStatus.ischangelogin = true;
                    closed = true;
                    this.DialogResult = false;
                }
                return;
            }
            if (closed)
            {
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                return;
            }

            // TryParse writes isloaded even when it fails, setting it to false, and the timer
            // reads that value on its next tick.
            if (bool.TryParse(e.Result, out isloaded))
            {
                if (isloaded == true)
                {
                    (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                    closed = true;
                    this.DialogResult = true;
                }
            }
        }
    }
    #endregion
    #region xp
    /// <summary>
    /// 微信登陆 xp特制
    /// </summary>
    public partial class WXLoginWindowforxp : ChildWindow
    {
        /// <summary>
        /// 是否已登陆
        /// </summary>
        bool isloaded=false;

        /// <summary>
        /// Same two-second poll step as WXLoginWindow, but startcheckload here gives up after 30
        /// seconds.
        /// </summary>
        double waittime = 2;

        bool closed = false;
        public string LoginFrom="QQ";
        public WXLoginWindowforxp(string loginmode)
        {
            InitializeComponent();
            string p;
            if (GlobalConfig.InviteCode != "")
            {
                p = string.Format("parentid={0}&v={1}", GlobalConfig.InviteCode, 8.9);
            }
            else
            {
                p = string.Format("v={0}", 8.9);
            }
            // Requests a JSON reply that carries the image as Base64 together with the ticket,
            // instead of an image address.
            ApiDownloader productclassdownload = new ApiDownloader("http://www.imageportal.example/account/WXGZHLoginforxp", p, "加载二维码中", true);
            productclassdownload.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
            productclassdownload.Start(false);
        }
        /// <summary>
        /// A null event returns with the handler still attached. Errors behave as in WXLoginWindow;
        /// a reply that fails to deserialize, has no EWMBase64 or holds invalid Base64 throws into
        /// the catch, which closes the window.
        /// </summary>
        private void productclassdownload_downloadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (e.Error != null)
            {
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
                errewm.Visibility = System.Windows.Visibility.Visible;
                if (MessageBox.Show("加载微信登陆二维码失败！是否换登录方式?", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    LoginFrom = "WX";
                    LoginStatus.ischangelogin = true;
                   
                    closed = true;
                    this.DialogResult = false;
                }
                return;
            }

            try
            {
                EWMBase64andTicket ss = null;
                // Helps.GetOjectFromJson receives the null ss and the reply text; its result is
                // used directly, so a null result fails at ss.EWMBase64 and lands in the catch.
                ss = Helps.GetOjectFromJson<EWMBase64andTicket>(ss, e.Result);
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
                BitmapImage bitmap = new BitmapImage();
                // The image is decoded from bytes in the reply rather than downloaded, so no
                // second request is made for it.
                byte[] bys = System.Convert.FromBase64String(ss.EWMBase64);
                bitmap.SetSource(new System.IO.MemoryStream(bys));
                ad.Stretch = Stretch.Uniform;
                ad.Source = bitmap;
                // Polling starts only after the image is shown, using the ticket from the same
                // JSON reply.
                startcheckload(ss.Ticket);
            }
            catch
            {
                MessageBox.Show("加载微信登陆二维码失败！");
                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
                closed = true;
                this.DialogResult = false;
                return;
            }
        }

        /// <summary>
        /// Switches to WebLoginWindow, which makes its own ticket and opens the browser after it
        /// loads; this window then closes with false.
        /// </summary>
        private void websitelogin_Click(object sender, RoutedEventArgs e)
        {
            closed = true;
            WebLoginWindow cc = new WebLoginWindow();
            cc.Show();
            this.DialogResult = false;
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            LoginStatus.ischangelogin = false;
            Helps.FixNet();
            closed = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Same polling loop as WXLoginWindow with a 30-second limit: at two seconds per tick the
        /// 15th tick reaches 30 and shows the error overlay, so at most 14 requests are sent.
        /// </summary>
        private void startcheckload(string ticket)
        {
            ApiDownloader loginstatedown = new ApiDownloader("http://www.imageportal.example/Oauth/GZHCallBack?ticket=" + ticket, "", "登陆中", true);
            loginstatedown.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);

            DispatcherTimer timer = new DispatcherTimer();
            TimeSpan t = TimeSpan.FromSeconds(30); ;
            
            TimeSpan usedtime = TimeSpan.FromSeconds(0);

            timer.Interval = TimeSpan.FromSeconds(waittime);
            timer.Tick += (ticksender, tickargs) =>
            {
                if (closed)
                {
                    timer.Stop();
                    timer = null;
                    return;
                }
                usedtime += TimeSpan.FromSeconds(waittime);
                if (
                    isloaded||usedtime>=t
                    )
                {
                    if(usedtime>=t)
                    {
                        errewm.Visibility = System.Windows.Visibility.Visible;
                    }
                    timer.Stop();
                    timer = null;
                    return;
                }

                loginstatedown.Start(false);
            };
            timer.Start();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            closed = true;
            this.DialogResult = false;
            
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {
            LoginStatus.ischangelogin = true;
            closed = true;
            this.DialogResult = false;
            
        }

        /// <summary>
        /// Hides the error overlay and requests a new code without parentid; a successful reply
        /// starts a new polling loop with the new ticket.
        /// </summary>
        private void Button_Click_1(object sender, MouseButtonEventArgs e)
        {
            errewm.Visibility = System.Windows.Visibility.Collapsed;
            ApiDownloader productclassdownload = new ApiDownloader("http://www.imageportal.example/account/WXGZHLoginforxp", "v=" + 8.9, "刷新二维码中", true);
            productclassdownload.downloadCompleted += new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
            productclassdownload.Start(false);
        }

        /// <summary>
        /// Ignores replies that come after closing and finishes with true on a true reply; any
        /// other parsed reply leaves the handler attached for the next tick.
        /// </summary>
        private void productclassdownload_downloadCompleted1(object sender, UploadStringCompletedEventArgs e)
        {
            if (e == null) return;
            if (closed)
            {

                (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                return;
            }
          
            if (bool.TryParse(e.Result, out isloaded))
            {
                if (isloaded == true)
                {
                    (sender as ApiDownloader).downloadCompleted -= new UploadStringCompletedEventHandler(productclassdownload_downloadCompleted1);
                    closed = true;
                    this.DialogResult = true;
                }
            }
        }
    }
    #endregion
}

/*
 * Drives the login status control. It binds a welcome text to the current user name, listens to
 * the shared authentication service's LoggedIn and LoggedOut events, and switches the visual state
 * between loggedIn, windowsAuth and loggedOut. On construction it loads the current user and
 * queues a one-time version request. The reply sets App.serverdatetime and may offer an upgrade.
 * The login buttons open login child windows that all report back through loginWindow_Closed. That
 * handler either schedules a user reload, possibly after a ticket check with one retry, or opens
 * the other login family when ischangelogin is set.
 */
using System;
using System.Net;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using GeneralInterFace;
using LoginInterFace;
using ValriLia.LoginUI;
using System.Windows.Browser;
using System.IO;
using System.Runtime.Serialization.Json;
namespace ValriLia.LoginUI
{
    public partial class LoginStatus : UserControl, ILogin
    {
        /// <summary>
        /// Read only when a login window closes without a true DialogResult. It is then reset to
        /// false, and the alternate login window is opened instead.
        /// </summary>
        public static bool ischangelogin = false;

        /// <summary>
        /// Static, so CheckVersion sends its request at most once per application run, however many
        /// instances of this control are created.
        /// </summary>
        public static bool isInit = false;

        /// <summary>
        /// When true, the version reply still updates App.serverdatetime, but the upgrade prompt is
        /// skipped.
        /// </summary>
        public static bool SilentCheck = false;

        /// <summary>
        /// Shared WebContext authentication service. The handlers attached in the constructor are
        /// never detached in this class.
        /// </summary>
        private readonly AuthenticationService authService = WebContext.Current.Authentication;

        public LoginStatus()
        {
            InitializeComponent();

            // The one-way binding formats User.Name through the welcome message format, so the
            // text follows user changes in WebContext without code here.
            welcomeText.SetBinding(TextBlock.TextProperty, DataBindingExtensions.CreateOneWayBinding(WebContext.Current, "User.Name", new StringFormatValueConverter(ApplicationStrings.WelcomeMessage)));

            this.authService.LoggedIn += Authentication_LoggedIn;
            this.authService.LoggedOut += Authentication_LoggedOut;

            // Only exceptions thrown synchronously by LoadUser are swallowed. Errors from the
            // operation itself reach OnLoadUser_Completed, which falls back to loggedOut.
            try
            {
                this.authService.LoadUser(OnLoadUser_Completed, null);
            }
            catch
            { }
            // Queued on the dispatcher, so the version request starts after the constructor has
            // finished rather than inside it.
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CheckVersion();
            }));
        }

        public void ShowLogin()
        {
            // OSVersion1 values strictly between 3 and 6 select WXLoginWindowforxp. Every other
            // value uses WXLoginWindow. Both close into loginWindow_Closed.
            if (MoldViewModel.OSVersion1 < 6 && MoldViewModel.OSVersion1 > 3)
            {
                var loginWindow = new WXLoginWindowforxp("wx");
                loginWindow.Closed += new EventHandler(loginWindow_Closed);
                loginWindow.Show();
            }
            else
            {
                var loginWindow = new WXLoginWindow("wx");

                loginWindow.Closed += new EventHandler(loginWindow_Closed);
                loginWindow.Show();
            }
        }

        /// <summary>
        /// Callback of the constructor's LoadUser. An authenticated user gives windowsAuth when the
        /// service is WindowsAuthentication, and loggedIn otherwise.
        /// </summary>
        private void OnLoadUser_Completed(LoadUserOperation operation)
        {
            if (!operation.HasError)
            {
                if (WebContext.Current.User.IsAuthenticated)
                {
                    //if user is authenticated,set login state to "loggedIn" if not already in that state
                    VisualStateManager.GoToState(this, this.authService is WindowsAuthentication ? "windowsAuth" : "loggedIn", true);
                }
                else
                {
                    //if user is not authenticated ,set login state to "loggedOut" if not already in that state
                    VisualStateManager.GoToState(this, "loggedOut", true);
                }
            }
            else
            {
                //if user load operation had an error,set login state to "loggedOut" if not already in that state
                VisualStateManager.GoToState(this, "loggedOut", true);

                //mark the error as handled so that the LoadUser operation doesn't throw
                operation.MarkErrorAsHandled();
            }
        }

        /// <summary>
        /// Appends a fresh GUID so every request URL is distinct. isInit is set right after the
        /// request starts, so a second call returns early even before the first reply arrives.
        /// </summary>
        private void CheckVersion()
        {
            if (isInit)
            {
                return;
            }
            WebClient client = new WebClient();
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            string url = "http://www.imageservice.example/Services/CheckVersion8.ashx?version=" + 8.9 +"&vy="+ System.Guid.NewGuid();
            client.OpenReadAsync(new Uri(url));
            isInit = true;
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            logout();
        }

        /// <summary>
        /// Refuses to log out while the service is busy with another operation and shows a short
        /// notice instead. The result of the logout is handled in the callback below.
        /// </summary>
        public void logout()
        {
            if (this.authService != null)
            {
                if (this.authService.IsBusy)
                {
                    Loader.ShowInfo("正在退出中，请稍候再退出！",4);
                    return;
                }
            }
            this.authService.Logout(logoutOperation =>
            {
                if (logoutOperation.HasError)
                {
                    // The error is shown in an error window and marked handled, so the logout
                    // operation does not throw. Cookies are cleared only on success.
                    ErrorWindow.CreateNew(logoutOperation.Error);

                    logoutOperation.MarkErrorAsHandled();
                }
                else
                {
                    Helps.ClearSiteCookies();
                }
            }, null);
        }

        private void Authentication_LoggedIn(object sender, AuthenticationEventArgs e)
        {
            this.UpdateLoginState();
        }

        private void Authentication_LoggedOut(object sender, AuthenticationEventArgs e)
        {
            this.UpdateLoginState();
        }

        /// <summary>
        /// Shared by the LoggedIn and LoggedOut handlers. ResourceWindows is reset first in both
        /// cases. Any failure in the view model's resource reset is ignored, so the visual state
        /// still changes.
        /// </summary>
        private void UpdateLoginState()
        {
            ResourceWindows.Reset();
            if (WebContext.Current.User.IsAuthenticated)
            {//loggedin
                try {
                    MainPage.viewModel.ResetResource();
                } catch { }

                VisualStateManager.GoToState(this, this.authService is WindowsAuthentication ? "windowsAuth" : "loggedIn", true);
            }
            else
            {
                //loggedOut
                VisualStateManager.GoToState(this, "loggedOut", true);
            }
        }

        /// <summary>
        /// The body is used only when it is non-empty and shorter than 500 characters. Escaped \n
        /// sequences become newlines, and the text is split on '|'. Field 0 is parsed as the server
        /// date. A second field, when present, is the text of the upgrade prompt.
        /// </summary>
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                WebClient client = sender as WebClient;
                // Detaches the handler from this client first, so the client cannot run it again.
                client.OpenReadCompleted -= new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
                if (e.Error == null)
                {
                    StreamReader reader = new StreamReader(e.Result);
                    string text = reader.ReadToEnd();

                    DateTime serdatetime = DateTime.Now;

                    if (text != "" && text.Length < 500)
                    {
                        string[] texts = text.Replace("\\n", "\n").Split(new char[] { '|' });
                        if (texts.Count() > 1)
                        {
                            if (!SilentCheck)
                            {
                                if (MessageBox.Show(texts[1] + "\r\n点击【确定】升级图旺旺。", "发现新版本", MessageBoxButton.OKCancel) == MessageBoxResult.OK)

                                {
                                    // Accepting starts the update download, makes the upgrade
                                    // control visible and shows a progress loader tied to the
                                    // downloader.
                                    ResourceDownloader downloader = new ResourceDownloader("", "Update", "下载新版图旺旺", false);
                                    MainPage.viewModel.ShowUpgrade = Visibility.Visible;
                                    downloader.Start(false);
                                    Loader.ShowLoading(new ProgressLoading(downloader));
                                }
                            }

                            if (DateTime.TryParse(texts[0], out serdatetime))
                            {
                                App.serverdatetime = serdatetime;
                            }
                            else App.serverdatetime = DateTime.Now;
                        }
                        else
                        {
                            // With only one field no prompt is shown, but the upgrade control is
                            // still made visible and the date is still taken from field 0.
                            MainPage.viewModel.ShowUpgrade = Visibility.Visible;
                            if (DateTime.TryParse(texts[0], out serdatetime))
                            {
                                App.serverdatetime = serdatetime;
                            }
                            else App.serverdatetime = DateTime.Now;
                        }

                    }
                }
                else
                {
                    App.serverdatetime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                App.serverdatetime = DateTime.Now;
            }
            finally
            {
                // Runs on every path. An empty or oversized body leaves the date unset, and an
                // unset date falls back to the local clock. Example: a server date three days
                // behind now gives AddDays(2) still earlier than now, so the clock warning
                // appears.
                if (DateTime.MinValue== App.serverdatetime)
                {
                    App.serverdatetime = DateTime.Now;
                }
                if (App.serverdatetime.AddDays(2) < DateTime.Now || App.serverdatetime.AddDays(-2) > DateTime.Now)
                {
                    MessageBox.Show("您的电脑日期错误，可能导致登陆失败！请修改为今天日期:" + App.serverdatetime.Date.ToShortDateString());

                    if (e.Result == null)
                    {
                        MessageBox.Show("获取更新信息失败，请检查网络是否通畅！采用无线wifi的建议重新连接下");
                    }
                }

            }
        }

        /// <summary>
        /// A missing network only triggers a warning; the handler continues. It stops only while a
        /// user load is running. The date check warns when the server date is more than two days
        /// off or earlier than the fixed cutoff, then opens QQLoginWindowWeb anyway.
        /// </summary>
        void QQ_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("您没有连网，请检查您的网络后再试!");
            }
            if (authService.IsLoadingUser)
            {
                MessageBox.Show("登陆或初始化中，请稍候再试！");
                return;
            }
            if (App.serverdatetime.AddDays(2) < DateTime.Now || App.serverdatetime.AddDays(-2) > DateTime.Now || App.serverdatetime < DateTime.Parse("2023-01-01"))
                    {
                MessageBox.Show("您的电脑日期错误可能会导致登陆失败");
            }

            QQLoginWindowWeb loginWindow = new QQLoginWindowWeb();

            loginWindow.Closed += new EventHandler(loginWindow_Closed);
            loginWindow.Show();
        }

        /// <summary>
        /// Uses the same network and loading checks as the QQ handler, without the date check, then
        /// makes the same OSVersion1 choice of window as ShowLogin.
        /// </summary>
        void Wx_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("您没有连网，请检查您的网络后再试!");
            }
            if (authService.IsLoadingUser)
            {
                MessageBox.Show("登陆或初始化中，请稍候再试！");
                return;
            }

            if (MoldViewModel.OSVersion1 < 6 && MoldViewModel.OSVersion1 > 3)
            {
                var loginWindow = new WXLoginWindowforxp("wx");
                loginWindow.Closed += new EventHandler(loginWindow_Closed);
                loginWindow.Show();
            }
            else
            {
                var loginWindow = new WXLoginWindow("wx");

                loginWindow.Closed += new EventHandler(loginWindow_Closed);
                loginWindow.Show();
            }
        }

        /// <summary>
        /// Common close handler for every login window opened in this class. It detaches itself
        /// first, so each window triggers it once.
        /// </summary>
        public void loginWindow_Closed(object sender, EventArgs e)
        {
            ChildWindow loginWindow = sender as ChildWindow;
            loginWindow.Closed -= loginWindow_Closed;
            // A null DialogResult counts as false.
            if (loginWindow.DialogResult ?? false)
            {
                // Nothing is scheduled if the user is already authenticated or a load is already
                // running.
                if (!WebContext.Current.User.IsAuthenticated && !authService.IsLoadingUser)
                {
                    // A QQLoginWindow carries a ticket, which is checked with the server after one
                    // second. Other windows reload the user after one second, re-checking the
                    // state then because it may have changed in the meantime.
                    if (sender is QQLoginWindow)
                    {
                        string qqTicket = (sender as QQLoginWindow).ticket;
                        UIHelper.SetTimeout(1000, () => {
                            CheckQQLoginStatus(qqTicket);
                        });
                    }
                    else
                    {
                        UIHelper.SetTimeout(1000, () =>
                        {
                            if (!WebContext.Current.User.IsAuthenticated &&
                    !authService.IsLoadingUser)
                            {
                                loaduser();
                            }
                        });
                    }
                }
            }
            else
            {
                if (ischangelogin)
                {
                    ischangelogin = false;
                    // A QQ window of either kind leads to the wx window chosen by OSVersion1.
                    // Either wx window leads to QQLoginWindowWeb.
                    if (sender is QQLoginWindow || sender is QQLoginWindowWeb)
                    {
                        if (MoldViewModel.OSVersion1 < 6 && MoldViewModel.OSVersion1 > 3)
                        {
                            var loginWindow1 = new WXLoginWindowforxp("wx");
                            loginWindow1.Closed += new EventHandler(loginWindow_Closed);
                            loginWindow1.Show();
                        }
                        else
                        { 
                        var loginWindow1 = new WXLoginWindow("wx");
                        loginWindow1.Closed += new EventHandler(loginWindow_Closed);
                        loginWindow1.Show();
                    }
                    }
                    else if (sender is WXLoginWindow)
                    {
                        QQLoginWindowWeb loginWindow1 = new QQLoginWindowWeb();
                        loginWindow1.Closed += new EventHandler(loginWindow_Closed);
                        loginWindow1.Show();
                    }
                    else if (sender is WXLoginWindowforxp)
                    {
                        QQLoginWindowWeb loginWindow1 = new QQLoginWindowWeb();
                        loginWindow1.Closed += new EventHandler(loginWindow_Closed);
                        loginWindow1.Show();
                    }
                }
            }
            loginWindow = null;
        }

        /// <summary>
        /// The Ticks parameter keeps each URL distinct. A failed request retries once silently and
        /// shows a message only on the second failure. A reply that does not parse as true shows a
        /// message on both attempts, with one retry after the first. A reply of true (bool.TryParse
        /// ignores case) loads the user.
        /// </summary>
        private void CheckQQLoginStatus(string ticket, bool firstCheck = true)
        {          
            var url = "http://www.imageservice.example/Oauth/GZHCallBack?ticket=" + ticket+"&_="+DateTime.Now.Ticks;
            ApiDownloader downloader = new ApiDownloader(url, "", "检测登陆中");
            downloader.downloadCompleted += (s, e) =>
            {
                if (e == null || e.Error != null)
                {
                    if (firstCheck)
                    {
                        CheckQQLoginStatus(ticket, false);
                    }
                    else
                    {                        
                        MessageBox.Show("登录检测失败，请检查网络后重试");
                    }
                    return;
                }

                bool result = false;
                if (bool.TryParse(e.Result, out result))
                {
                    if (result)
                    {
                        loaduser();
                        return;
                    }
                }
                if (firstCheck)
                {
                    MessageBox.Show("没检测到登录，请先登录");
                    CheckQQLoginStatus(ticket, false);
                }
                else
                {                   
                    MessageBox.Show("没检测到登录，请先在登录");
                }
            };
            downloader.Start();
        }

        /// <summary>
        /// Starts LoadUser without a callback and hides the loading indicator at once, without
        /// waiting for the load to finish.
        /// </summary>
        private void loaduser()
        {
            authService.LoadUser();

            Loader.HideLoading();
        }

        /// <summary>
        /// Detaches itself from the sending service, so each attachment handles at most one
        /// LoggedIn event, then updates the login state.
        /// </summary>
        private void Authentication_LoggedIn1(object sender, AuthenticationEventArgs e)
        {
           

            AuthenticationService authenticationservice = sender as AuthenticationService;
            authenticationservice.LoggedIn -= Authentication_LoggedIn1;
            UpdateLoginState();
          
        }

        private void cz_Click(object sender, RoutedEventArgs e)
        {
            OpenPayment();
        }

        /// <summary>
        /// PayWindow takes a mode code: QTTQ here and JF in OpenJFPayment. Both are shown with
        /// ShowDialog.
        /// </summary>
        public void OpenPayment()
        {
            var payWindow = new PayWindow("QTTQ");
            payWindow.ShowDialog();
        }
        public void OpenJFPayment()
        {
            var payWindow = new PayWindow("JF");
            payWindow.ShowDialog();
        }
    }
}

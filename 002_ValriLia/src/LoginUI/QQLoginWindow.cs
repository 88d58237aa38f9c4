/*
 * Two child windows for signing in through an external page. QQLoginWindow opens a login URL in a
 * new desktop browser window through COM automation. Its OK button stays locked for a ten-second
 * countdown, and a ten-minute timer expires the attempt; the caller reads DialogResult and the
 * public ticket once the user confirms. QQLoginWindowWeb loads the login page into ad and polls
 * the authentication service every three seconds until LoggedIn fires. Its website-login button
 * hands off to a new QQLoginWindow, passing a freshly generated ticket and a ready-made URL.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Runtime.InteropServices.Automation;
using System.Windows.Threading;

namespace ValriLia.LoginUI
{
    public partial class QQLoginWindow : ChildWindow
    {
        private DispatcherTimer timeoutTimer = new DispatcherTimer();
        private DispatcherTimer countDownTimer = new DispatcherTimer();
        /// <summary>
        /// Kept public so the code that handles Closed can read the ticket that was put into the
        /// login URL.
        /// </summary>
        public string ticket = "";
        private string loginUrl = "";
        private bool timedOut = false;
        /// <summary>
        /// Seconds left before btnLoginDone unlocks. It is never reset, so StartCountDown runs only
        /// once per window.
        /// </summary>
        private int countDown = 10;
        private bool isQQLogin = false;

        /// <summary>
        /// An empty or null loginUrl selects the default ticket URL and the QQ-only texts. A
        /// supplied URL is used exactly as given.
        /// </summary>
        public QQLoginWindow(string ticket, string loginUrl = null)
        {
            this.InitializeComponent();
            this.ticket = ticket;
            this.loginUrl = loginUrl;
            this.isQQLogin = string.IsNullOrEmpty(loginUrl);
            if (isQQLogin)
            {
                this.Title = "QQ授权登陆";
                this.txtTitle.Text = "正在打开系统浏览器进行QQ授权登录...";
            }
            else
            {
                this.Title = "微信或QQ授权登陆";
                this.txtTitle.Text = "正在打开系统浏览器进行微信或QQ授权登录...";
            }
            this.Loaded += new RoutedEventHandler(QQLoginWindow_Loaded);
            // Both timers are stopped on every close path, so neither one ticks against a closed
            // window.
            this.Closed += (s, e) => { timeoutTimer.Stop(); countDownTimer.Stop(); };
            // Both timers start in the constructor, before Loaded opens the browser, so the
            // countdown and timeout run from window creation.
            StartTimeout();
            StartCountDown();
        }

        private void StartCountDown()
        {
            btnLoginDone.IsEnabled = false;
            btnLoginDone.Content = "我已登录了(" + countDown + ")";
            countDownTimer.Interval = TimeSpan.FromSeconds(1);
            // Starting from 10, each one-second tick takes one off and relabels the button. After
            // the tenth tick countDown reaches 0, the timer stops and the button is enabled with a
            // plain label.
            countDownTimer.Tick += (s, e) =>
            {
                countDown--;
                if (countDown <= 0)
                {
                    countDownTimer.Stop();
                    btnLoginDone.IsEnabled = true;
                    btnLoginDone.Content = "我已登录了";
                }
                else
                {
                    btnLoginDone.Content = "我已登录了(" + countDown + ")";
                }
            };
            countDownTimer.Start();
        }

        private void StartTimeout()
        {
            timeoutTimer.Interval = TimeSpan.FromMinutes(10);
            // After ten minutes the attempt expires. The button is disabled and timedOut is set,
            // so a click is refused even if the button is re-enabled some other way.
            timeoutTimer.Tick += (s, e) =>
            {
                timeoutTimer.Stop();
                countDownTimer.Stop();
                timedOut = true;
                btnLoginDone.IsEnabled = false;
                MessageBox.Show("登录已超时，请重新打开" + (isQQLogin ? "QQ" : "微信或QQ") + "登录窗口。");
            };
            timeoutTimer.Start();
        }

        private void QQLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OpenQQLoginPage();
        }

        private void btnLoginDone_Click(object sender, RoutedEventArgs e)
        {
            // Refuses confirmation after the timeout and leaves the window open so the user can
            // close it.
            if (timedOut)
            {
                MessageBox.Show("登录已超时，请关闭窗口重新登录。");
            }
            else
            {
                timeoutTimer.Stop();
                countDownTimer.Stop();
                this.DialogResult = true;
            }
        }

        private void OpenQQLoginPage()
        {
            try
            {
                string url;
                if (string.IsNullOrEmpty(loginUrl))
                    url = "http://www.login-site.example/account/QQTicketLogin?ticket=" + ticket + "&v=" + 8.9;
                else
                    url = loginUrl;
                // The invite code is appended only to the default URL. A supplied URL is expected
                // to carry it already, as websitelogin_Click adds it before passing the URL in.
                if (GlobalConfig.InviteCode != "" && string.IsNullOrEmpty(loginUrl))
                {
                    url += "&tn=" + GlobalConfig.InviteCode;
                }

                var shell = AutomationFactory.CreateObject("WScript.Shell");

                // Quote characters in the URL become %22, so the whole URL stays one quoted
                // command-line argument after the window-size and position switches.
                string newWindowArg = " --new-window --window-size=800,600 --window-position=0,20 \"" + url.Replace("\"", "%22") + "\"";
                bool opened = false;

                // The default stays empty when the registry read throws, so GetBrowserExeByProgId
                // then finds no match and returns null.
                string progId = "";
                try
                {
                    // Reads the user's chosen http handler and lower-cases it, because the
                    // matching below compares against lower-case substrings.
                    progId = shell.RegRead("HKCU\\Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice\\ProgId").ToString().ToLower();
                }
                catch { }

                string browserExe = GetBrowserExeByProgId(progId);
                if (browserExe != null)
                {
                    try
                    {
                        // Window style 1 shows a normal window, and false returns at once instead
                        // of waiting for the browser to exit. A launch that throws leaves opened
                        // false.
                        shell.Run(browserExe + newWindowArg, 1, false);
                        opened = true;
                    }
                    catch { }
                }

                if (!opened)
                {
                    // Fallback: each executable is tried in order, and the first Run that does not
                    // throw ends the loop.
                    string[] browsers = { "msedge.exe", "chrome.exe", "360se.exe", "firefox.exe" };
                    foreach (var exe in browsers)
                    {
                        try
                        {
                            shell.Run(exe + newWindowArg, 1, false);
                            opened = true;
                            break;
                        }
                        catch { }
                    }
                }

                // Last resort: the URL is handed to the shell's default handler, without the
                // new-window and size switches.
                if (!opened)
                {
                    var shellApp = AutomationFactory.CreateObject("Shell.Application");
                    shellApp.ShellExecute(url);
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the inner catches, such as COM automation being unavailable,
                // is shown to the user instead of being thrown.
                MessageBox.Show("打开浏览器失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Matches substrings in order, and the first hit wins. For example, "chromehtml" gives
        /// "chrome.exe", while an empty or unknown ProgId gives null and sends the caller to the
        /// fallback list.
        /// </summary>
        private string GetBrowserExeByProgId(string progId)
        {
            if (progId == null) return null;
            if (progId.Contains("chromehtml")) return "chrome.exe";
            if (progId.Contains("msedgehtm")) return "msedge.exe";
            if (progId.Contains("firefoxurl")) return "firefox.exe";
            if (progId.Contains("360se") || progId.Contains("360chrome")) return "360se.exe";
            return null;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            timeoutTimer.Stop();
            countDownTimer.Stop();
            this.DialogResult = false;
        }
    }

    public partial class QQLoginWindowWeb : ChildWindow
    {
        /// <summary>
        /// Captured once at construction, so every subscribe, unsubscribe and LoadUser call below
        /// acts on the same service instance.
        /// </summary>
        private System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationService authService = WebContext.Current.Authentication;
        private DispatcherTimer pollTimer = new DispatcherTimer();
        private DispatcherTimer timeoutTimer = new DispatcherTimer();

        public QQLoginWindowWeb()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(QQLoginWindowWeb_Loaded);
            this.Closed += (s, e) =>
            {
                StopTimers();
                // Detaching a freshly built delegate works because delegates compare equal by
                // target and method. Removing a handler that is already gone is a no-op, so the
                // repeated removals on other paths are harmless.
                authService.LoggedIn -= new EventHandler<System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs>(Authentication_LoggedIn);
            };
        }

        private void QQLoginWindowWeb_Loaded(object sender, RoutedEventArgs e)
        {
            if (GlobalConfig.InviteCode != "")
                ad.Navigate(new Uri("http://www.login-site.example/account/qqapplogin?parentid=" + GlobalConfig.InviteCode + "&v=" + 8.9));
            else
                ad.Navigate(new Uri("http://www.login-site.example/account/qqapplogin?v=" + 8.9));

            authService.LoggedIn += new EventHandler<System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs>(Authentication_LoggedIn);

            pollTimer.Interval = TimeSpan.FromSeconds(3);
            // Polling skips a tick while a load is still running, so there is never more than one
            // LoadUser request in flight. A load that returns an authenticated user raises
            // LoggedIn.
            pollTimer.Tick += (s, e2) =>
            {
                if (!authService.IsLoadingUser)
                    authService.LoadUser();
            };
            pollTimer.Start();

            timeoutTimer.Interval = TimeSpan.FromMinutes(10);
            // On timeout only the timers stop. The window stays open and the LoggedIn handler
            // stays attached until the window is closed.
            timeoutTimer.Tick += (s, e2) =>
            {
                StopTimers();
                MessageBox.Show("登录已超时，请关闭窗口重新登录，或改用其他登录方式。");
            };
            timeoutTimer.Start();
        }

        private void Authentication_LoggedIn(object sender, System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs e)
        {
            StopTimers();
            authService.LoggedIn -= new EventHandler<System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs>(Authentication_LoggedIn);
            // Setting DialogResult closes the ChildWindow and reports success to the code handling
            // Closed.
            this.DialogResult = true;
        }

        private void StopTimers()
        {
            pollTimer.Stop();
            timeoutTimer.Stop();
        }

        private void websitelogin_Click(object sender, RoutedEventArgs e)
        {
            StopTimers();
            authService.LoggedIn -= new EventHandler<System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs>(Authentication_LoggedIn);
            Guid guid = Guid.NewGuid();
            // Removing the dashes from a GUID gives a 32-character hex ticket that needs no URL
            // escaping.
            string ticket2 = guid.ToString().Replace("-", "");
            string myurl = "http://www.login-site.example/account/LogOn2?ticket=" + ticket2 + "&v=" + 8.9;
            if (GlobalConfig.InviteCode != "")
            {
                myurl += "&tn=" + GlobalConfig.InviteCode;
            }
            // Passing a non-empty URL puts the new window on its non-QQ path, so the invite code
            // is not appended a second time.
            QQLoginWindow QQLoginW = new QQLoginWindow(ticket2, myurl);
            // Hooks the main page's handler only when it exists, so the new window's result
            // reaches the same close logic this window uses.
            if (MainPage.Login != null)
                QQLoginW.Closed += MainPage.Login.loginWindow_Closed;
            QQLoginW.Show();
            this.DialogResult = false;
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {
            StopTimers();
            authService.LoggedIn -= new EventHandler<System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs>(Authentication_LoggedIn);
            // The flag is set before DialogResult closes the window, so Closed handlers already
            // see it.
            LoginStatus.ischangelogin = true;
            this.DialogResult = false;
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            StopTimers();
            authService.LoggedIn -= new EventHandler<System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs>(Authentication_LoggedIn);
            LoginStatus.ischangelogin = false;
            // Clears the change-login flag and calls Helps.FixNet before the window closes.
            Helps.FixNet();
            this.DialogResult = false;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            StopTimers();
            authService.LoggedIn -= new EventHandler<System.ServiceModel.DomainServices.Client.ApplicationServices.AuthenticationEventArgs>(Authentication_LoggedIn);
            this.DialogResult = false;
        }
    }
}

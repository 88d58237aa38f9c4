/*
 * Runs a login panel with two modes: a credential form that submits a login through the
 * authentication service, and a QR-code mode that keeps polling the server until the user shows as
 * authenticated. The owning LoginRegistrationWindow must be supplied through SetParentWindow,
 * because submitting a login, Cancel and QR success all use it. The iswxlogin flag is the shared
 * state: wxlogin sets it and starts a chain of delayed LoadUser calls whose callback re-enters
 * wxlogin, while RegisterNow_Click and the Unloaded handler clear it to end the chain.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.ServiceModel.DomainServices.Client;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.ComponentModel.DataAnnotations;
namespace ValriLia.LoginUI
{
    public class LoginForm : System.Windows.Controls.StackPanel
    {
        /// <summary>
        /// Set as the DataContext, so the form's fields edit it; it also holds the current login
        /// operation that Cancel inspects.
        /// </summary>
        private readonly LoginInfo loginInfo = new LoginInfo();
        /// <summary>
        /// Read once at construction, so WebContext.Current must already exist when this panel is
        /// created.
        /// </summary>
        private readonly AuthenticationService authService = WebContext.Current.Authentication;
        private LoginRegistrationWindow parentWindow;
        private bool iswxlogin;
        public LoginForm()
        {
            InitializeComponent();
            this.DataContext = loginInfo;
        }

        public void SetParentWindow(LoginRegistrationWindow window)
        {
            parentWindow = window;
        }

        /// <summary>
        /// The PasswordBox is captured when its field is generated, so loginInfo reads the typed
        /// password at login time rather than through data binding; the cast assumes that field's
        /// content is a PasswordBox.
        /// </summary>
        private void LoginForm_AutoGeneratingField(object sender, DataFormAutoGeneratingFieldEventArgs e)
        {
            if (e.PropertyName == "Password")
            {
                PasswordBox passwordBox = (PasswordBox)e.Field.Content;
                loginInfo.PasswordAccessor = () => passwordBox.Password;
            }
        }

        private void LoginButton_Click(object sender, EventArgs e)
        {
            // Failed validation sends nothing and leaves the form showing its errors; on success
            // the operation is stored for Cancel and registered with the parent window.
            if (loginForm.ValidateItem())
            {
                loginInfo.CurrentLoginOperation = WebContext.Current.Authentication.Login(loginInfo.ToLoginParameters(), LoginOperation_Completed, null);
                parentWindow.AddPendingOperation(loginInfo.CurrentLoginOperation);
            }
        }

        /// <summary>
        /// Success closes the window, and a server error is shown and marked handled so it is not
        /// raised as unhandled. Any other result that was not a cancel is treated as bad
        /// credentials and flagged on both fields, while a cancelled login leaves the form open.
        /// </summary>
        private void LoginOperation_Completed(LoginOperation loginOperation)
        {
            if (loginOperation.LoginSuccess)
            {
                this.parentWindow.Close();
            }
            else if (loginOperation.HasError)
            {
                ErrorWindow.CreateNew(loginOperation.Error);
                loginOperation.MarkErrorAsHandled();
            }
            else if (!loginOperation.IsCanceled)
            {
                loginInfo.ValidationErrors.Add(new ValidationResult(ErrorResources.ErrorBadUserNameOrPassword, new string[] { "UserName", "Password" }));
            }
        }

        private void RegisterNow_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag ends QR polling: the next poll callback returns early and any
            // pending retry timer skips wxlogin.
            iswxlogin = false;
            loginb.Visibility = System.Windows.Visibility.Visible;
            loginForm.Visibility = System.Windows.Visibility.Visible;
            registerNow.Visibility = System.Windows.Visibility.Collapsed;
            wx.Visibility = System.Windows.Visibility.Visible;
            status.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // A first Cancel during a pending login aborts it; once no operation can be cancelled,
            // Cancel closes the window instead.
            if (loginInfo.CurrentLoginOperation != null && loginInfo.CurrentLoginOperation.CanCancel)
            {
                loginInfo.CurrentLoginOperation.Cancel();
            }
            else
            {
                this.parentWindow.Close();
            }
        }

        private void LoginForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // emulate the user clicking the Cancel button when they press the Escape key
                CancelButton_Click(sender, e);
            }
            else if (e.Key == Key.Enter && loginButton.IsEnabled)
            {
                // emulate the user clicking the Login button when they press the Enter key
                LoginButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Waits two seconds, then asks the server for the current user, and swallows any exception
        /// from starting that load. OnLoadUser_Completed acts on the result only in QR mode.
        /// </summary>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop(); timer = null;
                try
                {
                    authService.LoadUser(OnLoadUser_Completed, null);
                }
                catch { }
            };
            timer.Start();
        }

        /// <summary>
        /// Each call re-applies the QR-mode layout and schedules one user load two seconds later.
        /// The load callback calls back here while the user is unauthenticated, so one cycle takes
        /// about three seconds plus the server round trip.
        /// </summary>
        public void wxlogin()
        {
            iswxlogin = true;
            status.Text = "请用微信扫一扫浏览器中微信登陆二维码";
            loginb.Visibility = System.Windows.Visibility.Collapsed;
            loginForm.Visibility = System.Windows.Visibility.Collapsed;
            registerNow.Visibility = System.Windows.Visibility.Collapsed;
            wx.Visibility = System.Windows.Visibility.Visible;
            // Detaches the link's click handler so a click in QR mode does not start a second,
            // separate load chain; repeated calls just remove nothing.
            wx.Click -= HyperlinkButton_Click;
            wx.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            status.Visibility = System.Windows.Visibility.Visible;
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (ticksender, tickargs) =>
            {
                timer.Stop(); timer = null;
                try
                {
                    authService.LoadUser(OnLoadUser_Completed, null);
                }
                catch { }
            };
            timer.Start();
        }
        int i = 0;
        /// <summary>
        /// 加载回调函数
        /// </summary>
        private void OnLoadUser_Completed(LoadUserOperation operation)
        {
            // In QR mode an authenticated user gets the success text and the window closes two
            // seconds later. Otherwise a one-second timer re-enters wxlogin if the flag is still
            // set. A load error is shown and marked handled, and since no timer is started, that
            // ends the chain.
            if (!operation.HasError)
            {
                i++;
                if (!iswxlogin)
                    return;
                if (WebContext.Current.User.IsAuthenticated)
                {
                    status.Text = "登陆成功！";
                    registerNow.Visibility = System.Windows.Visibility.Collapsed;
                    System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(2000);
                    timer.Tick += (ticksender, tickargs) =>
                    {
                        timer.Stop(); timer = null;
                        try
                        {
                            this.parentWindow.Close();
                        }
                        catch { }
                    };
                    timer.Start();
                }
                else
                {
                    System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(1000);
                    timer.Tick += (ticksender, tickargs) =>
                    {
                        timer.Stop(); timer = null;
                        try
                        {
                            if (iswxlogin) wxlogin();
                        }
                        catch { }
                    };
                    timer.Start();
                }
            }
            else
            {
                System.Windows.MessageBox.Show(operation.Error.Message);
                operation.MarkErrorAsHandled();
            }
        }

        /// <summary>
        /// Named XAML elements, assigned by InitializeComponent through FindName; they are null
        /// until it has run.
        /// </summary>
        internal System.Windows.Controls.BusyIndicator busyIndicator;

        internal ValriLia.Controls.CustomDataForm loginForm;

        internal System.Windows.Controls.StackPanel loginb;

        internal System.Windows.Controls.Button loginButton;

        internal System.Windows.Controls.Button loginCancel;

        internal System.Windows.Controls.TextBlock status;

        internal System.Windows.Controls.HyperlinkButton registerNow;

        internal System.Windows.Controls.HyperlinkButton wx;

        private void LoginForm_Unloaded(object sender, RoutedEventArgs e)
        {
            // One last check when the panel is unloaded, which also ends QR polling. It closes the
            // window only in QR mode, when the user is already authenticated.
            authService.LoadUser(OnLoadUser_Completed1, null);
        }
        /// <summary>
        /// An error is marked handled and QR mode is cleared silently. Clearing the flag before
        /// closing stops any pending retry timer or poll callback from acting again.
        /// </summary>
        private void OnLoadUser_Completed1(LoadUserOperation operation)
        {
            if (operation.HasError)
            {
                operation.MarkErrorAsHandled();
                iswxlogin = false;
                return;
            }
            if (!iswxlogin)
                return;
            iswxlogin = false;
            if (WebContext.Current.User.IsAuthenticated)
            {
                status.Text = "登陆成功！";
                registerNow.Visibility = System.Windows.Visibility.Collapsed;
                parentWindow.Close();
            }
        }
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/ValriLia;component/Views/Login/LoginForm.xaml", System.UriKind.Relative));
            this.busyIndicator = ((System.Windows.Controls.BusyIndicator)(this.FindName("busyIndicator")));
            this.loginForm = ((ValriLia.Controls.CustomDataForm)(this.FindName("loginForm")));
            this.loginb = ((System.Windows.Controls.StackPanel)(this.FindName("loginb")));
            this.loginButton = ((System.Windows.Controls.Button)(this.FindName("loginButton")));
            this.loginCancel = ((System.Windows.Controls.Button)(this.FindName("loginCancel")));
            this.status = ((System.Windows.Controls.TextBlock)(this.FindName("status")));
            this.registerNow = ((System.Windows.Controls.HyperlinkButton)(this.FindName("registerNow")));
            this.wx = ((System.Windows.Controls.HyperlinkButton)(this.FindName("wx")));
        }
    }
}

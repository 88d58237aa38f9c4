/*
 * Hosts the login status control and admits only a fixed set of user names. On each LoggedIn event
 * an unlisted user is told they are unauthorised and logged out, while a listed user replaces the
 * application's root content with SelectMold.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.ServiceModel.DomainServices.Client;
using ValriLia.LoginUI;

namespace ValriLia.Views.Login
{
    public class LoginMainPage : System.Windows.Controls.UserControl
    {
        private readonly AuthenticationService authService = WebContext.Current.Authentication;
        public LoginMainPage()
        {
            InitializeComponent();
            LoginStatus ls = new LoginStatus();
            this.loginContainer.Child = ls;
            // The handler stays attached until an allowed user logs in, so rejected users can
            // retry without re-creating the page.
            authService.LoggedIn += new EventHandler<AuthenticationEventArgs>(Authentication_LoggedIn);
        }

        private void Authentication_LoggedIn(object sender, AuthenticationEventArgs e)
        {

            if (WebContext.Current.User.IsAuthenticated)
            {
                // Exact, case-sensitive match against five user names; any other name is rejected.
                if (WebContext.Current.User.Name != "admin_alpha" && WebContext.Current.User.Name != "admin_bravo" && WebContext.Current.User.Name != "admin_charlie"
                    && WebContext.Current.User.Name != "admin_delta" && WebContext.Current.User.Name != "admin_echo")
                {
                    MessageBox.Show("您无授权");
                    // Logout errors are shown and marked handled so they are not raised as
                    // unhandled; the return keeps the handler subscribed.
                    authService.Logout(logoutOperation =>
                    {
                        if (logoutOperation.HasError)
                        {
                            ErrorWindow.CreateNew(logoutOperation.Error);
                            logoutOperation.MarkErrorAsHandled();
                        }
                    }, null);
                    return;
                }
                // Unsubscribing first keeps later LoggedIn events from re-running this check; the
                // next line casts the RootVisual to BusyIndicator and throws InvalidCastException
                // if it is anything else.
                authService.LoggedIn -= new EventHandler<AuthenticationEventArgs>(Authentication_LoggedIn);
                ((BusyIndicator)(Application.Current.RootVisual)).Content = new SelectMold();
            }
        }

        private void OnLoadUser_Completed(LoadUserOperation operation)
        {
            if (WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show(WebContext.Current.User.DisplayName);
            }
        }


        internal System.Windows.Controls.Grid LayoutRoot;

        internal System.Windows.Controls.Border loginContainer;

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
            System.Windows.Application.LoadComponent(this, new System.Uri("/ValriLia;component/Views/Login/LoginMainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.loginContainer = ((System.Windows.Controls.Border)(this.FindName("loginContainer")));
        }
    }
}

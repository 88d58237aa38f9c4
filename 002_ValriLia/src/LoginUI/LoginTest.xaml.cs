/*
 * Login child window that shows a web page for QQ authorization and polls for the outcome. A
 * DispatcherTimer fires every waittime seconds and calls LoadUser when no load is running. When
 * the service raises LoggedIn, polling stops and the window closes with DialogResult true. Cancel
 * stops polling and closes with false. The cancel button stays disabled until the first tick.
 */
using System.Windows.Controls;
using System.Windows.Browser;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ValriLia.LoginUI
{
    public partial class LoginTest
    {
        private AuthenticationService authService = null;

        /// <summary>
        /// Poll interval in seconds, converted with TimeSpan.FromSeconds in startcheckload.
        /// </summary>
        double waittime = 3; //秒

        DispatcherTimer timer = null;
        public LoginTest(string loginmode)
        {
                        

            authService = WebContext.Current.Authentication;

            timer = new DispatcherTimer();
            InitializeComponent();

            
            authService.LoggedIn += Authentication_LoggedIn;

            this.Loaded += new RoutedEventHandler(LoginTest_Loaded);

            this.Closed += new EventHandler(LoginTest_Closed);

            this.Title = "QQ授权登陆";

            this.ad.Navigate(new Uri("http://www.imageservice.example/account/qqapplogin"));

            this.cancelbutton.IsEnabled = false;

            startcheckload();
        }

        private void LoginTest_Loaded(object sender, RoutedEventArgs e)
        {
            Helps.SuppressScriptErrors(ad);
        }

        /// <summary>
        /// Closing by any route detaches from the shared service and stops the timer, so no
        /// LoadUser calls continue after the window is gone.
        /// </summary>
        private void LoginTest_Closed(object sender, EventArgs e)
        {
            authService.LoggedIn -= Authentication_LoggedIn;
            timer.Stop();
            timer.Tick -= new EventHandler(timer_Tick);
        }

        private void startcheckload()
        {
            //开启定时器重复指定的事件          
            timer.Interval = TimeSpan.FromSeconds(waittime);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Each tick detaches and reattaches its handler and restarts the timer, so only one
        /// handler stays attached. Skipping LoadUser during a running load avoids overlapping
        /// loads.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {            
            DispatcherTimer ti = sender as DispatcherTimer;

            ti.Tick -= new EventHandler(timer_Tick);
            this.cancelbutton.IsEnabled = true;
            if (!authService.IsLoadingUser)
            {
                authService.LoadUser(); //进行用户认证
            }
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();//启动定时器
        }

        /// <summary>
        /// Stops polling before setting DialogResult, so no further tick calls LoadUser once login
        /// has succeeded.
        /// </summary>
        private void Authentication_LoggedIn(object sender, AuthenticationEventArgs e)
        {
            
            AuthenticationService authenticationservice = sender as AuthenticationService;
            authenticationservice.LoggedIn -= Authentication_LoggedIn;
            timer.Stop();
            timer.Tick -= new EventHandler(timer_Tick);
            DialogResult = true;


        }

       

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            authService.LoggedIn -= Authentication_LoggedIn;
            timer.Stop();
            timer.Tick -= new EventHandler(timer_Tick);
            
                DialogResult = false;
            
        }
    }
}

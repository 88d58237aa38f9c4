/*
 * Page that creates a LoginStatus control and places it in loginContainer during construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ValriLia.LoginUI;
namespace ValriLia
{
    public partial class TestLogin : Page
    {
        /// <summary>
        /// Static, so each new page replaces the instance other code reaches.
        /// </summary>
        public static LoginStatus Login;
        public TestLogin()
        {
            InitializeComponent();
            Login = new LoginStatus();
            loginContainer.Child = Login;
        }

        // Executes when the user navigates to this page.
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }
}

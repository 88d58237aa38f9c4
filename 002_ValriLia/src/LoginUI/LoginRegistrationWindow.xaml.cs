using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;

namespace ValriLia.LoginUI
{
    /// <summary>
    /// The sign-in window around LoginForm. The operations the form starts are kept until they complete; closing the
    /// window cancels those that still can be.
    /// </summary>
    public partial class LoginRegistrationWindow : ChildWindow
    {
        private readonly List<OperationBase> possiblyPendingOperations = new List<OperationBase>();

        /// <param name="wxLogin">true opens the form in QR mode (LoginForm.wxlogin), false with the name and password.</param>
        public LoginRegistrationWindow(bool wxLogin)
        {
            InitializeComponent();
            loginForm.SetParentWindow(this);
            if (wxLogin)
                loginForm.wxlogin();
        }

        public void AddPendingOperation(OperationBase operation)
        {
            possiblyPendingOperations.Add(operation);
            operation.Completed += (s, e) => possiblyPendingOperations.Remove(operation);
        }

        private void LoginWindow_Closing(object sender, CancelEventArgs e)
        {
            foreach (OperationBase operation in possiblyPendingOperations.ToArray())
            {
                if (operation.CanCancel)
                    operation.Cancel();
            }
        }
    }
}

/*
 * Opens a LoginRegistrationWindow when authentication is requested and invokes the caller's
 * callback with its user state once that window closes, however it was closed.
 */
using System;
using FirstLook.ServiceModel.DomainServices.Client.Security;

namespace ValriLia.LoginUI
{
    public class LoginRegistrationWindowPrompter : AuthorizationPrompter
    {
        public override void RequestAuthentication(Action<object> completionCallback, object userState)
        {
            LoginRegistrationWindow popup = new LoginRegistrationWindow(false);
            popup.Show();
            popup.Closed += (sender, e) => completionCallback(userState);
        }
    }
}

// Stands in for the FirstLook RIA security sample's AuthorizationPrompter (no registry serves it): the base of a
// prompter that asks the user to sign in and calls back when the prompt is done.
using System;

namespace FirstLook.ServiceModel.DomainServices.Client.Security
{
    public abstract class AuthorizationPrompter
    {
        /// <summary>Prompts for authentication; completionCallback(userState) runs once the prompt has closed.</summary>
        public abstract void RequestAuthentication(Action<object> completionCallback, object userState);
    }
}

namespace ValriLia.Web.Resources {

    /// <summary>
    /// The security questions offered at registration (RegistrationData.Question); ResourceWrapper hands an
    /// instance to the views.
    /// </summary>
    public class SecurityQuestions {

        internal SecurityQuestions() {
        }
    }
}

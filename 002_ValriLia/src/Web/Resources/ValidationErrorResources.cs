namespace ValriLia.Web.Resources {

    /// <summary>
    /// The validation messages of the registration (UserRegistrationContext.CreateUser, RegistrationData), named by
    /// ErrorMessageResourceName. {0} is the field's name; for a length, {1} the most and {2} the fewest characters.
    /// </summary>
    public class ValidationErrorResources {

        internal ValidationErrorResources() {
        }

        public static string ValidationErrorBadPasswordLength {
            get {
                return "密码长度须在{2}到{1}个字符之间";
            }
        }

        public static string ValidationErrorRequiredField {
            get {
                return "{0}不能为空";
            }
        }
    }
}

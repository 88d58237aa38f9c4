namespace ValriLia.Web.Resources {

    /// <summary>
    /// The validation messages of the resource entities (ResourceData.Title), named by ErrorMessageResourceName;
    /// ResourceWrapper hands an instance to the views. {0} is the field's name; for a length, {1} the most and
    /// {2} the fewest characters.
    /// </summary>
    public class ResourceStrings {

        internal ResourceStrings() {
        }

        public static string ValidationErrorTitleLength {
            get {
                return "{0}长度须在{2}到{1}个字符之间";
            }
        }

        public static string ValidationRequiredError {
            get {
                return "{0}不能为空";
            }
        }
    }
}

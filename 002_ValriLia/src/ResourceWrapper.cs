/*
 * Exposes one shared instance each of three resource-string classes through instance properties.
 * An object of this class can then serve as a single source for all three. The instances are
 * static, so they are created once and shared by every ResourceWrapper, and the getters only
 * return them.
 */
using ValriLia.Web.Resources;

namespace ValriLia
{
    public sealed class ResourceWrapper
    {

        private static ApplicationStrings applicationStrings = new ApplicationStrings();
        private static SecurityQuestions securityQuestions = new SecurityQuestions();
        private static ValriLia.Web.Resources.ResourceStrings resourceStrings = new ValriLia.Web.Resources.ResourceStrings();

        public ApplicationStrings ApplicationStrings
        {
            get
            {
                return applicationStrings;
            }
        }

        public ValriLia.Web.Resources.ResourceStrings ResourceStrings
        {
            get
            {
                return resourceStrings;
            }
        }

        public SecurityQuestions SecurityQuestions
        {
            get
            {
                return securityQuestions;
            }
        }
    }
}

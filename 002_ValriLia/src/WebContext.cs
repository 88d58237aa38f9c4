using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia.Web;

namespace ValriLia
{
    /// <summary>
    /// Represents the Silverlight context object for the Web project to allow access to the ASP.NET application services.
    /// </summary>
    public sealed class WebContext : System.ServiceModel.DomainServices.Client.ApplicationServices.WebContextBase
    {
        /// <summary>
        /// Declares the WebContext type that the WebContextBase.Current cast below expects.
        /// </summary>
        public WebContext()
            : base()
        {
        }

        /// <summary>
        /// Gets the context instance of the current application.
        /// </summary>
        public static new WebContext Current
        {
            // Throws InvalidCastException if the application registered a context of another type.
            get { return (WebContext)System.ServiceModel.DomainServices.Client.ApplicationServices.WebContextBase.Current; }
        }

        /// <summary>
        /// Gets the currently authenticated user.
        /// </summary>
        public new ValriLia.Web.User User
        {
            // Narrows base.User to this application's User type so callers such as User.Name need
            // no cast.
            get { return (ValriLia.Web.User)base.User; }
        }
    }
}

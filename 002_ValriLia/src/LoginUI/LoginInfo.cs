using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using ValriLia.Web.Resources;

namespace ValriLia.LoginUI
{
    /// <summary>
    /// What the sign-in form edits: the user name and the password, which is read through PasswordAccessor from the
    /// form's PasswordBox when the login starts. The form's DataForm shows UserName and Password only.
    /// </summary>
    public class LoginInfo : INotifyPropertyChanged
    {
        private string userName;
        private LoginOperation currentLoginOperation;
        private readonly ObservableCollection<ValidationResult> validationErrors = new ObservableCollection<ValidationResult>();

        public event PropertyChangedEventHandler PropertyChanged;

        [Display(Name = "用户名")]
        [Required(ErrorMessageResourceName = "ValidationErrorRequiredField", ErrorMessageResourceType = typeof(ValidationErrorResources))]
        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName == value) return;
                userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// The PasswordBox's current value; setting it does nothing, the box keeps the password.
        /// </summary>
        [Display(Name = "密码")]
        [Required(ErrorMessageResourceName = "ValidationErrorRequiredField", ErrorMessageResourceType = typeof(ValidationErrorResources))]
        public string Password
        {
            get { return PasswordAccessor == null ? null : PasswordAccessor(); }
            set { }
        }

        [Display(AutoGenerateField = false)]
        public Func<string> PasswordAccessor { get; set; }

        [Display(AutoGenerateField = false)]
        public LoginOperation CurrentLoginOperation
        {
            get { return currentLoginOperation; }
            set
            {
                currentLoginOperation = value;
                RaisePropertyChanged("CurrentLoginOperation");
            }
        }

        /// <summary>
        /// Errors the server's answer gives (a wrong name or password), shown beside the form's own.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public ObservableCollection<ValidationResult> ValidationErrors
        {
            get { return validationErrors; }
        }

        public LoginParameters ToLoginParameters()
        {
            return new LoginParameters(UserName, Password, false, null);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

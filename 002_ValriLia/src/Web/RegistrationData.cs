namespace ValriLia.Web {
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using ValriLia.Web.Resources;

    /// <summary>
    /// The 'RegistrationData' entity class: the account a user registers through UserRegistrationContext.CreateUser.
    /// The password goes to CreateUser beside it and is never a member of the entity.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web")]
    public sealed class RegistrationData : Entity {

        private string _answer;
        private string _email;
        private string _friendlyName;
        private string _question;
        private string _userName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationData"/> class.
        /// </summary>
        public RegistrationData() {
        }

        /// <summary>
        /// Gets or sets the 'Answer' value.
        /// </summary>
        [DataMember()]
        [Required(ErrorMessageResourceName="ValidationErrorRequiredField", ErrorMessageResourceType=typeof(ValidationErrorResources))]
        public string Answer {
            get {
                return this._answer;
            }
            set {
                if (this._answer == value) {
                    return;
                }
                this.RaiseDataMemberChanging("Answer");
                this.ValidateProperty("Answer", value);
                this._answer = value;
                this.RaiseDataMemberChanged("Answer");
            }
        }

        /// <summary>
        /// Gets or sets the 'Email' value.
        /// </summary>
        [DataMember()]
        [Required(ErrorMessageResourceName="ValidationErrorRequiredField", ErrorMessageResourceType=typeof(ValidationErrorResources))]
        public string Email {
            get {
                return this._email;
            }
            set {
                if (this._email == value) {
                    return;
                }
                this.RaiseDataMemberChanging("Email");
                this.ValidateProperty("Email", value);
                this._email = value;
                this.RaiseDataMemberChanged("Email");
            }
        }

        /// <summary>
        /// Gets or sets the 'FriendlyName' value.
        /// </summary>
        [DataMember()]
        public string FriendlyName {
            get {
                return this._friendlyName;
            }
            set {
                if (this._friendlyName == value) {
                    return;
                }
                this.RaiseDataMemberChanging("FriendlyName");
                this.ValidateProperty("FriendlyName", value);
                this._friendlyName = value;
                this.RaiseDataMemberChanged("FriendlyName");
            }
        }

        /// <summary>
        /// Gets or sets the 'Question' value.
        /// </summary>
        [DataMember()]
        [Required(ErrorMessageResourceName="ValidationErrorRequiredField", ErrorMessageResourceType=typeof(ValidationErrorResources))]
        public string Question {
            get {
                return this._question;
            }
            set {
                if (this._question == value) {
                    return;
                }
                this.RaiseDataMemberChanging("Question");
                this.ValidateProperty("Question", value);
                this._question = value;
                this.RaiseDataMemberChanged("Question");
            }
        }

        /// <summary>
        /// Gets or sets the 'UserName' value.
        /// </summary>
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [Key()]
        [Required(ErrorMessageResourceName="ValidationErrorRequiredField", ErrorMessageResourceType=typeof(ValidationErrorResources))]
        public string UserName {
            get {
                return this._userName;
            }
            set {
                if (this._userName == value) {
                    return;
                }
                this.ValidateProperty("UserName", value);
                this._userName = value;
                this.RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity instance.
        /// </summary>
        public override object GetIdentity() {
            return this._userName;
        }
    }
}

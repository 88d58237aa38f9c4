/*
 * Represents one sharing record from UserName to ToUserName, with flags for whether molds or
 * resources are shared and whether the share was refused. The identity is the database-assigned ID
 * alone. The other members are tracked data members whose setters check for a real change,
 * announce it, validate, store and announce completion.
 */
namespace ValriLia.Web.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.ServiceModel.DomainServices.Client;

    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class UsersResourceShare : Entity
    {
        private int _id;
        /// <summary>
        /// These value-type flags default to false until a value arrives, so a new record starts as
        /// not refused and sharing neither molds nor resources.
        /// </summary>
        private bool _isRefused;
        private bool _isShareMold;
        private bool _isShareResource;
        private string _toUserName;
        private string _userName;
        /// <summary>
        /// Creates a new instance of the <see cref="UsersResourceShare"/> class.
        /// </summary>
        public UsersResourceShare()
        {
        }
        /// <summary>
        /// Key, database identity and Editable(false, AllowInitialValue=true) together describe a
        /// value that is assigned once, normally by the database, and not edited afterward.
        /// </summary>
        [Key()]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((this._id != value))
                {
                    // Unlike the other setters, this one skips the data-member changing and
                    // changed calls and raises only a property-changed notice, so a new ID is not
                    // passed through change tracking.
                    this.ValidateProperty("ID", value);
                    this._id = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }

        [DataMember()]
        public bool IsRefused
        {
            get
            {
                return this._isRefused;
            }
            set
            {
                // The guard means assigning the current value does nothing; only a real flip of
                // the flag is tracked.
                if ((this._isRefused != value))
                {
                    this.RaiseDataMemberChanging("IsRefused");
                    this.ValidateProperty("IsRefused", value);
                    this._isRefused = value;
                    this.RaiseDataMemberChanged("IsRefused");
                }
            }
        }

        [DataMember()]
        public bool IsShareMold
        {
            get
            {
                return this._isShareMold;
            }
            set
            {
                if ((this._isShareMold != value))
                {
                    this.RaiseDataMemberChanging("IsShareMold");
                    this.ValidateProperty("IsShareMold", value);
                    this._isShareMold = value;
                    this.RaiseDataMemberChanged("IsShareMold");
                }
            }
        }

        [DataMember()]
        public bool IsShareResource
        {
            get
            {
                return this._isShareResource;
            }
            set
            {
                if ((this._isShareResource != value))
                {
                    this.RaiseDataMemberChanging("IsShareResource");
                    this.ValidateProperty("IsShareResource", value);
                    this._isShareResource = value;
                    this.RaiseDataMemberChanged("IsShareResource");
                }
            }
        }

        /// <summary>
        /// Both user name properties are Required with a 256-character limit, checked by
        /// ValidateProperty before the field is set.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(256)]
        public string ToUserName
        {
            get
            {
                return this._toUserName;
            }
            set
            {
                if ((this._toUserName != value))
                {
                    this.RaiseDataMemberChanging("ToUserName");
                    this.ValidateProperty("ToUserName", value);
                    this._toUserName = value;
                    this.RaiseDataMemberChanged("ToUserName");
                }
            }
        }

        [DataMember()]
        [Required()]
        [StringLength(256)]
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                if ((this._userName != value))
                {
                    this.RaiseDataMemberChanging("UserName");
                    this.ValidateProperty("UserName", value);
                    this._userName = value;
                    this.RaiseDataMemberChanged("UserName");
                }
            }
        }
        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity.
        /// </summary>
        public override object GetIdentity()
        {
            // Returns the boxed ID, so identity rests on ID alone; two records with different
            // ToUserName but the same ID share an identity.
            return this._id;
        }
    }
}

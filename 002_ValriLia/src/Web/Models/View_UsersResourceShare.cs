/*
 * Represents a read-only row of sharing data on the client, where every member is a key and is
 * editable only as an initial value. Setters check for a real change, validate and raise only a
 * property-changed notice, without the data-member change tracking that the editable entities use.
 * The identity combines all five members and exists only once both user names are set.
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
    public sealed class View_UsersResourceShare : Entity
    {
        private int _id;
        private bool _isShareMold;
        private bool _isShareResource;
        private string _toUserName;
        private string _userName;
        /// <summary>
        /// Creates a new instance of the <see cref="View_UsersResourceShare"/> class.
        /// </summary>
        public View_UsersResourceShare()
        {
        }
        /// <summary>
        /// All five properties carry Key, so changing any one of them changes the entity's
        /// composite identity.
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
                    // No RaiseDataMemberChanging or RaiseDataMemberChanged here: assignments
                    // update the field and notify bindings but are not passed through change
                    // tracking.
                    this.ValidateProperty("ID", value);
                    this._id = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }

        [Key()]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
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
                    this.ValidateProperty("IsShareMold", value);
                    this._isShareMold = value;
                    this.RaisePropertyChanged("IsShareMold");
                }
            }
        }

        [Key()]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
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
                    this.ValidateProperty("IsShareResource", value);
                    this._isShareResource = value;
                    this.RaisePropertyChanged("IsShareResource");
                }
            }
        }

        [Key()]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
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
                    // ToUserName is Required with a 256-character limit, which ValidateProperty
                    // checks before the store even though the property is otherwise read-only.
                    this.ValidateProperty("ToUserName", value);
                    this._toUserName = value;
                    this.RaisePropertyChanged("ToUserName");
                }
            }
        }

        [Key()]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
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
                    this.ValidateProperty("UserName", value);
                    this._userName = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }
        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity.
        /// </summary>
        public override object GetIdentity()
        {
            // Only the string parts can be null; the int and bool parts always have a value, so
            // these two checks are enough to decide whether a full key exists.
            if (((this._toUserName == null) 
                        || (this._userName == null)))
            {
                return null;
            }
            // The order of values fixes the key's layout. Example: ID 3, IsShareMold false,
            // IsShareResource true, ToUserName "b" and UserName "a" give a key built from (3,
            // false, true, "b", "a"); rows that differ in any one of these five get different
            // keys.
            return EntityKey.Create(new object[] {
                        this._id,
                        this._isShareMold,
                        this._isShareResource,
                        this._toUserName,
                        this._userName});
        }
    }
}

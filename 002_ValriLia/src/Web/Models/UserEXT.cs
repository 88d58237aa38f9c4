/*
 * Holds one user's extended profile record on the client as a tracked entity: birth year,
 * location, gender, point balances, login source, linked account ids and an expiry time. Each
 * property setter follows the same order. It skips an unchanged value, announces the pending
 * change, validates the new value against the property's attributes, stores it, then announces the
 * completed change, so the base Entity can track edits and raise notifications. Identity comes
 * only from UserID, the one member with the key attribute, while the database-generated ID is an
 * ordinary tracked field.
 */
namespace ValriLia.Web.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.ServiceModel.DomainServices.Client;

    /// <summary>
    /// The data contract namespace is part of each serialized member's qualified name, so
    /// DataContractSerializer maps incoming data onto this type only when the payload's namespace
    /// matches this string.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class UserEXT : Entity
    {
        /// <summary>
        /// Backing fields are written only by the property setters below, after validation; writing
        /// a field directly would skip validation, change tracking and notifications.
        /// </summary>
        private string _birthYear;
        private string _city;
        /// <summary>
        /// As a non-nullable DateTime this reads as DateTime.MinValue until a value is assigned, so
        /// an unset expiry cannot be told apart from MinValue.
        /// </summary>
        private DateTime _expiredTime;
        private int? _freeIntegral;
        private string _gender;
        private int _id;
        private int? _integral;
        private bool _isBinded;
        private string _loginFrom;
        private string _province;
        private string _qq;
        private Guid _userID;
        private string _userName;
        private string _wxid;
        /// <summary>
        /// Creates a new instance of the <see cref="UserEXT"/> class.
        /// </summary>
        public UserEXT()
        {
        }
        [DataMember()]
        [StringLength(50)]
        public string BirthYear
        {
            get
            {
                return this._birthYear;
            }
            set
            {
                // Equality guard: assigning the current value raises no events and does not mark
                // the entity as changed. Strings compare by content, so a different string
                // instance with the same characters is also skipped.
                if ((this._birthYear != value))
                {
                    // The changing notice comes before validation and the store so the entity can
                    // record the value about to be replaced before the field moves.
                    this.RaiseDataMemberChanging("BirthYear");
                    // Checks the value against StringLength(50). The field is assigned only after
                    // this call returns, so if validation throws, the stored value stays as it
                    // was.
                    this.ValidateProperty("BirthYear", value);
                    this._birthYear = value;
                    this.RaiseDataMemberChanged("BirthYear");
                }
            }
        }

        [DataMember()]
        [StringLength(50)]
        public string City
        {
            get
            {
                return this._city;
            }
            set
            {
                if ((this._city != value))
                {
                    this.RaiseDataMemberChanging("City");
                    this.ValidateProperty("City", value);
                    this._city = value;
                    this.RaiseDataMemberChanged("City");
                }
            }
        }

        [DataMember()]
        public DateTime ExpiredTime
        {
            get
            {
                return this._expiredTime;
            }
            set
            {
                if ((this._expiredTime != value))
                {
                    this.RaiseDataMemberChanging("ExpiredTime");
                    this.ValidateProperty("ExpiredTime", value);
                    this._expiredTime = value;
                    this.RaiseDataMemberChanged("ExpiredTime");
                }
            }
        }

        /// <summary>
        /// Null and zero are distinct here: the lifted != in the setter treats null to 0 as a
        /// change and null to null as no change.
        /// </summary>
        [DataMember()]
        public int? FreeIntegral
        {
            get
            {
                return this._freeIntegral;
            }
            set
            {
                if ((this._freeIntegral != value))
                {
                    this.RaiseDataMemberChanging("FreeIntegral");
                    this.ValidateProperty("FreeIntegral", value);
                    this._freeIntegral = value;
                    this.RaiseDataMemberChanged("FreeIntegral");
                }
            }
        }

        [DataMember()]
        [StringLength(10)]
        public string Gender
        {
            get
            {
                return this._gender;
            }
            set
            {
                if ((this._gender != value))
                {
                    this.RaiseDataMemberChanging("Gender");
                    this.ValidateProperty("Gender", value);
                    this._gender = value;
                    this.RaiseDataMemberChanged("Gender");
                }
            }
        }

        /// <summary>
        /// Marked as a database identity, yet it is neither the key nor read-only. Its setter takes
        /// the same tracked path as the other data members, and GetIdentity ignores it.
        /// </summary>
        [DataMember()]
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
                    this.RaiseDataMemberChanging("ID");
                    this.ValidateProperty("ID", value);
                    this._id = value;
                    this.RaiseDataMemberChanged("ID");
                }
            }
        }

        [DataMember()]
        public int? Integral
        {
            get
            {
                return this._integral;
            }
            set
            {
                if ((this._integral != value))
                {
                    this.RaiseDataMemberChanging("Integral");
                    this.ValidateProperty("Integral", value);
                    this._integral = value;
                    this.RaiseDataMemberChanged("Integral");
                }
            }
        }

        [DataMember()]
        public bool IsBinded
        {
            get
            {
                return this._isBinded;
            }
            set
            {
                if ((this._isBinded != value))
                {
                    this.RaiseDataMemberChanging("IsBinded");
                    this.ValidateProperty("IsBinded", value);
                    this._isBinded = value;
                    this.RaiseDataMemberChanged("IsBinded");
                }
            }
        }

        /// <summary>
        /// Required plus StringLength(50): ValidateProperty in the setter checks both before the
        /// value is stored.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string LoginFrom
        {
            get
            {
                return this._loginFrom;
            }
            set
            {
                if ((this._loginFrom != value))
                {
                    this.RaiseDataMemberChanging("LoginFrom");
                    this.ValidateProperty("LoginFrom", value);
                    this._loginFrom = value;
                    this.RaiseDataMemberChanged("LoginFrom");
                }
            }
        }

        [DataMember()]
        [StringLength(50)]
        public string Province
        {
            get
            {
                return this._province;
            }
            set
            {
                if ((this._province != value))
                {
                    this.RaiseDataMemberChanging("Province");
                    this.ValidateProperty("Province", value);
                    this._province = value;
                    this.RaiseDataMemberChanged("Province");
                }
            }
        }

        /// <summary>
        /// QQ and WXID allow 255 characters while UserName allows 256; each limit is checked by
        /// ValidateProperty in its own setter.
        /// </summary>
        [DataMember()]
        [StringLength(255)]
        public string QQ
        {
            get
            {
                return this._qq;
            }
            set
            {
                if ((this._qq != value))
                {
                    this.RaiseDataMemberChanging("QQ");
                    this.ValidateProperty("QQ", value);
                    this._qq = value;
                    this.RaiseDataMemberChanged("QQ");
                }
            }
        }
        /// <summary>
        /// The only member marked Key, so it alone defines this entity's identity; changing it
        /// changes what GetIdentity returns.
        /// </summary>
        [Key()]
        [DataMember()]
        public Guid UserID
        {
            get
            {
                return this._userID;
            }
            set
            {
                if ((this._userID != value))
                {
                    this.RaiseDataMemberChanging("UserID");
                    this.ValidateProperty("UserID", value);
                    this._userID = value;
                    this.RaiseDataMemberChanged("UserID");
                }
            }
        }

        [DataMember()]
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

        [DataMember()]
        [StringLength(255)]
        public string WXID
        {
            get
            {
                return this._wxid;
            }
            set
            {
                if ((this._wxid != value))
                {
                    this.RaiseDataMemberChanging("WXID");
                    this.ValidateProperty("WXID", value);
                    this._wxid = value;
                    this.RaiseDataMemberChanged("WXID");
                }
            }
        }
        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity.
        /// </summary>
        public override object GetIdentity()
        {
            // Returns the boxed UserID Guid, so identity depends only on UserID and not on ID or
            // any other field.
            return this._userID;
        }
    }
}

/*
 * Represents a posted mission on the client, with its title, description, price, dates, release
 * status, releaser details and order number, plus the collection of MissionWiker entries attached
 * to it. Scalar setters follow the tracked order: skip unchanged values, announce the change,
 * validate, store and announce completion. MissionID is the database-assigned key and is set
 * through an untracked path. The MissionWikers collection is built lazily and selects its members
 * by matching MissionID. On attach or detach it rewrites each entry's WikeMission reference so
 * both ends of the one-to-many link agree.
 */
namespace ValriLia.Web.Models
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.CodeDom.Compiler;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Xml.Serialization;
    using System.ServiceModel.DomainServices.Client;

    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class WikeMission : Entity
    {
        /// <summary>
        /// The three DateTime fields are non-nullable, so each reads as DateTime.MinValue until
        /// assigned.
        /// </summary>
        private DateTime _creatTime;
        private DateTime _deadLine;
        private string _description;
        private DateTime _expiredTime;
        private string _missionerResume;
        private int _missionID;
        /// <summary>
        /// Left null until MissionWikers is first read, so code should go through the property
        /// rather than this field.
        /// </summary>
        private EntityCollection<MissionWiker> _missionWikers;
        private string _orderID;
        private int _price;
        private string _releaser;
        private string _releaserMessage;
        private int _releaseStatus;
        private string _title;
        private string _userName;
        private int _wikeType;
        /// <summary>
        /// Creates a new instance of the <see cref="WikeMission"/> class.
        /// </summary>
        public WikeMission()
        {
        }
        [DataMember()]
        public DateTime CreatTime
        {
            get
            {
                return this._creatTime;
            }
            set
            {
                // The guard skips notifications and validation when the same instant is assigned
                // again; DateTime equality compares ticks.
                if ((this._creatTime != value))
                {
                    this.RaiseDataMemberChanging("CreatTime");
                    this.ValidateProperty("CreatTime", value);
                    this._creatTime = value;
                    this.RaiseDataMemberChanged("CreatTime");
                }
            }
        }

        [DataMember()]
        public DateTime DeadLine
        {
            get
            {
                return this._deadLine;
            }
            set
            {
                if ((this._deadLine != value))
                {
                    this.RaiseDataMemberChanging("DeadLine");
                    this.ValidateProperty("DeadLine", value);
                    this._deadLine = value;
                    this.RaiseDataMemberChanged("DeadLine");
                }
            }
        }

        /// <summary>
        /// Required with no length limit: ValidateProperty checks only that a value is present, and
        /// Required by default also treats an empty string as missing.
        /// </summary>
        [DataMember()]
        [Required()]
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if ((this._description != value))
                {
                    this.RaiseDataMemberChanging("Description");
                    this.ValidateProperty("Description", value);
                    this._description = value;
                    this.RaiseDataMemberChanged("Description");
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

        [DataMember()]
        public string MissionerResume
        {
            get
            {
                return this._missionerResume;
            }
            set
            {
                if ((this._missionerResume != value))
                {
                    this.RaiseDataMemberChanging("MissionerResume");
                    this.ValidateProperty("MissionerResume", value);
                    this._missionerResume = value;
                    this.RaiseDataMemberChanged("MissionerResume");
                }
            }
        }

        /// <summary>
        /// Key, database identity and Editable(false, AllowInitialValue=true) describe a value
        /// given once, normally by the database; it is also the value the MissionWikers filter
        /// compares against.
        /// </summary>
        [Key()]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int MissionID
        {
            get
            {
                return this._missionID;
            }
            set
            {
                if ((this._missionID != value))
                {
                    // This setter omits the data-member changing and changed calls, so a new
                    // MissionID is validated and announced but not passed through change tracking.
                    this.ValidateProperty("MissionID", value);
                    this._missionID = value;
                    this.RaisePropertyChanged("MissionID");
                }
            }
        }

        /// <summary>
        /// No IsForeignKey here: MissionWiker holds the MissionID that points back to this mission,
        /// which makes this the one side of a one-to-many link.
        /// </summary>
        [Association("WikeMission_MissionWiker", "MissionID", "MissionID")]
        [XmlIgnore()]
        public EntityCollection<MissionWiker> MissionWikers
        {
            get
            {
                if ((this._missionWikers == null))
                {
                    // The three callbacks define the collection. The filter chooses which
                    // MissionWiker entities belong, while attach and detach run when entries are
                    // added or removed so each entry's WikeMission is updated.
                    this._missionWikers = new EntityCollection<MissionWiker>(this, "MissionWikers", this.FilterMissionWikers, this.AttachMissionWikers, this.DetachMissionWikers);
                }
                return this._missionWikers;
            }
        }

        /// <summary>
        /// OrderID allows at most 37 characters and may be null, since it has no Required
        /// attribute.
        /// </summary>
        [DataMember()]
        [StringLength(37)]
        public string OrderID
        {
            get
            {
                return this._orderID;
            }
            set
            {
                if ((this._orderID != value))
                {
                    this.RaiseDataMemberChanging("OrderID");
                    this.ValidateProperty("OrderID", value);
                    this._orderID = value;
                    this.RaiseDataMemberChanged("OrderID");
                }
            }
        }

        /// <summary>
        /// Price is a plain int with no range attribute, so ValidateProperty applies no bounds to
        /// it.
        /// </summary>
        [DataMember()]
        public int Price
        {
            get
            {
                return this._price;
            }
            set
            {
                if ((this._price != value))
                {
                    this.RaiseDataMemberChanging("Price");
                    this.ValidateProperty("Price", value);
                    this._price = value;
                    this.RaiseDataMemberChanged("Price");
                }
            }
        }

        /// <summary>
        /// StringLength(3) limits Releaser to three characters; null is allowed because there is no
        /// Required attribute.
        /// </summary>
        [DataMember()]
        [StringLength(3)]
        public string Releaser
        {
            get
            {
                return this._releaser;
            }
            set
            {
                if ((this._releaser != value))
                {
                    this.RaiseDataMemberChanging("Releaser");
                    this.ValidateProperty("Releaser", value);
                    this._releaser = value;
                    this.RaiseDataMemberChanged("Releaser");
                }
            }
        }

        /// <summary>
        /// ReleaserMessage and MissionerResume carry no validation attributes, so any string or
        /// null is accepted.
        /// </summary>
        [DataMember()]
        public string ReleaserMessage
        {
            get
            {
                return this._releaserMessage;
            }
            set
            {
                if ((this._releaserMessage != value))
                {
                    this.RaiseDataMemberChanging("ReleaserMessage");
                    this.ValidateProperty("ReleaserMessage", value);
                    this._releaserMessage = value;
                    this.RaiseDataMemberChanged("ReleaserMessage");
                }
            }
        }

        /// <summary>
        /// ReleaseStatus and WikeType are plain ints; this entity places no range or set of allowed
        /// values on them.
        /// </summary>
        [DataMember()]
        public int ReleaseStatus
        {
            get
            {
                return this._releaseStatus;
            }
            set
            {
                if ((this._releaseStatus != value))
                {
                    this.RaiseDataMemberChanging("ReleaseStatus");
                    this.ValidateProperty("ReleaseStatus", value);
                    this._releaseStatus = value;
                    this.RaiseDataMemberChanged("ReleaseStatus");
                }
            }
        }

        /// <summary>
        /// Title is both Required and capped at 20 characters, the tightest limit on any required
        /// text member in this entity.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(20)]
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                if ((this._title != value))
                {
                    this.RaiseDataMemberChanging("Title");
                    this.ValidateProperty("Title", value);
                    this._title = value;
                    this.RaiseDataMemberChanged("Title");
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

        [DataMember()]
        public int WikeType
        {
            get
            {
                return this._wikeType;
            }
            set
            {
                if ((this._wikeType != value))
                {
                    this.RaiseDataMemberChanging("WikeType");
                    this.ValidateProperty("WikeType", value);
                    this._wikeType = value;
                    this.RaiseDataMemberChanged("WikeType");
                }
            }
        }

        /// <summary>
        /// The attach method of the relationship between WikeMission and MissionWiker.
        /// </summary>
        /// <param name="entity">An instance of related entity.</param>
        private void AttachMissionWikers(MissionWiker entity)
        {
            // Setting the entry's WikeMission points it at this mission, so an entry added to the
            // collection also gets the matching back-reference.
            entity.WikeMission = this;
        }

        /// <summary>
        /// The detach method of the relationship between WikeMission and MissionWiker.
        /// </summary>
        /// <param name="entity">An instance of related entity.</param>
        private void DetachMissionWikers(MissionWiker entity)
        {
            // Clearing the back-reference on removal leaves the entry unattached to any mission.
            entity.WikeMission = null;
        }

        /// <summary>
        /// The filter method of the relationship between WikeMission and MissionWiker.
        /// </summary>
        /// <param name="entity">An instance of related entity.</param>
        private bool FilterMissionWikers(MissionWiker entity)
        {
            // Membership is decided by key equality. Example: a MissionWiker with MissionID 7
            // appears in the collection of the mission whose MissionID is 7 and in no other.
            return (entity.MissionID == this.MissionID);
        }
        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity.
        /// </summary>
        public override object GetIdentity()
        {
            // Returns the boxed MissionID, so identity rests on that single key.
            return this._missionID;
        }
    }
}

/*
 * Holds a resource's binary payload and icon bytes on the client, keyed by a string ID that it
 * shares with one ResourceData. Each DataMember setter, including ID's, returns early when
 * unchanged, then runs the Changing hook, records the pending edit, validates, stores, reports the
 * change and runs the Changed hook. The ResourceData reference is the foreign-key side of a
 * one-to-one link. Assigning it copies the ResourceData's ID into this object's own key, and it
 * assigns or clears the ResourceObject reference on the old and new ResourceData.
 */
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ValriLia.Web.Models
{
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class ResourceObject : Entity
    {
        /// <summary>
        /// _datas and _ico are byte arrays held by reference. Their setters compare references, not
        /// contents.
        /// </summary>
        private byte[] _datas;

        private byte[] _ico;

        private string _id;

        /// <summary>
        /// _resourceData is created on the first read of ResourceData. It then finds its target
        /// through FilterResourceData by matching ID strings.
        /// </summary>
        private EntityRef<ResourceData> _resourceData;

        #region 可扩展性方法定义

        /// <summary>
        /// 定义 OnCreated 方法。
        /// </summary>
        partial void OnCreated();

        /// <summary>
        /// 定义 OnDatasChanging 方法。
        /// </summary>
        partial void OnDatasChanging(byte[] value);

        /// <summary>
        /// 定义 OnDatasChanged 方法。
        /// </summary>
        partial void OnDatasChanged();

        /// <summary>
        /// 定义 OnICOChanging 方法。
        /// </summary>
        partial void OnICOChanging(byte[] value);

        /// <summary>
        /// 定义 OnICOChanged 方法。
        /// </summary>
        partial void OnICOChanged();

        /// <summary>
        /// 定义 OnIDChanging 方法。
        /// </summary>
        partial void OnIDChanging(string value);

        /// <summary>
        /// 定义 OnIDChanged 方法。
        /// </summary>
        partial void OnIDChanged();
        #endregion

        /// <summary>
        /// Runs the OnCreated hook for each new instance. When no other part of this partial class
        /// gives the hook a body, the call does nothing.
        /// </summary>
        public ResourceObject()
        {
            this.OnCreated();
        }
        /// <summary>
        /// Datas is Required, so a null array fails validation. It has no length limit.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        public byte[] Datas
        {
            get
            {
                return this._datas;
            }
            set
            {
                // Because != on arrays compares references, assigning a new array with the same
                // bytes still counts as a change. Changing bytes inside the stored array raises
                // nothing at all.
                if ((this._datas != value))
                {
                    this.OnDatasChanging(value);
                    this.RaiseDataMemberChanging("Datas");
                    this.ValidateProperty("Datas", value);
                    this._datas = value;
                    this.RaiseDataMemberChanged("Datas");
                    this.OnDatasChanged();
                }
            }
        }
        
        /// <summary>
        /// ICO is a required byte array that is checked the same way as Datas.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        public byte[] ICO
        {
            get
            {
                return this._ico;
            }
            set
            {
                if ((this._ico != value))
                {
                    this.OnICOChanging(value);
                    this.RaiseDataMemberChanging("ICO");
                    this.ValidateProperty("ICO", value);
                    this._ico = value;
                    this.RaiseDataMemberChanged("ICO");
                    this.OnICOChanged();
                }
            }
        }
        
        /// <summary>
        /// ID is the key, Required, and at most 40 characters. Unlike the int keys in the other
        /// entities, it goes through RaiseDataMemberChanging and RaiseDataMemberChanged. It also
        /// serves as the foreign key to ResourceData.
        /// </summary>
        [KeyAttribute()]
        [DataMember()]
        [RequiredAttribute()]
        [StringLengthAttribute(40)]
        public string ID
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((this._id != value))
                {
                    this.OnIDChanging(value);
                    this.RaiseDataMemberChanging("ID");
                    this.ValidateProperty("ID", value);
                    this._id = value;
                    this.RaiseDataMemberChanged("ID");
                    this.OnIDChanged();
                }
            }
        }
        
        /// <summary>
        /// ResourceData is the foreign-key side of the ResourceData_ResourceObject association,
        /// which matches this object's ID with the ResourceData's ID. It is excluded from XML
        /// serialization.
        /// </summary>
        [XmlIgnore()]
        [AssociationAttribute("ResourceData_ResourceObject", "ID", "ID", IsForeignKey=true)]
        public ResourceData ResourceData
        {
            get
            {
                if ((this._resourceData == null))
                {
                    this._resourceData = new EntityRef<ResourceData>(this, "ResourceData", this.FilterResourceData);
                }
                return this._resourceData.Entity;
            }
            set
            {
                // This read goes through the getter, which builds the EntityRef if needed, so
                // _resourceData is not null in the steps below.
                ResourceData previous = this.ResourceData;
                if ((previous != value))
                {
                    this.ValidateProperty("ResourceData", value);
                    if ((previous != null))
                    {
                        // This side's reference is cleared first, so it already holds nothing by
                        // the time the old ResourceData's ResourceObject is set to null.
                        this._resourceData.Entity = null;
                        previous.ResourceObject = null;
                    }
                    if ((value != null))
                    {
                        // Copies the ResourceData's ID into this object's own key, so attaching
                        // also changes the value GetIdentity returns. For example, linking to a
                        // ResourceData whose ID is "r1" makes this ID "r1", and assigning null
                        // sets ID to null.
                        this.ID = value.ID;
                    }
                    else
                    {
                        this.ID = default(string);
                    }
                    // The reference is stored before value.ResourceObject is assigned, so a nested
                    // assignment back into this setter finds previous equal to value and stops.
                    this._resourceData.Entity = value;
                    if ((value != null))
                    {
                        value.ResourceObject = this;
                    }
                    this.RaisePropertyChanged("ResourceData");
                }
            }
        }
        
        /// <summary>
        /// String == compares contents, so this matches any ResourceData whose ID has the same
        /// characters as this object's ID.
        /// </summary>
        private bool FilterResourceData(ResourceData entity)
        {
            return (entity.ID == this.ID);
        }

        /// <summary>
        /// Returns the string ID as the identity, which may be null before a key is assigned.
        /// </summary>
        public override object GetIdentity()
        {
            return _id;
        }
    }
}

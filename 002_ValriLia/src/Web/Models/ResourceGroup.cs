/*
 * Represents a named group on the client and the ResourceData entries that belong to it. GroupName
 * follows the usual setter steps: return early, hook, record, validate, store, report, hook. The
 * GroupID key only validates, stores and raises a plain property-changed notification.
 * ResourceDatas lists the ResourceData whose GroupID equals this group's GroupID, and its attach
 * and detach callbacks assign or clear each entry's ResourceGroup reference as entries join or
 * leave.
 */
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ValriLia.Web.Models
{
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class ResourceGroup : Entity
    {
        private int _groupID;

        private string _groupName;

        /// <summary>
        /// _resourceDatas stays null until the ResourceDatas getter first runs, which then keeps
        /// one collection for this instance.
        /// </summary>
        private EntityCollection<ResourceData> _resourceDatas;

        #region 可扩展性方法定义

        /// <summary>
        /// 定义 OnCreated 方法。
        /// </summary>
        partial void OnCreated();

        /// <summary>
        /// 定义 OnGroupIDChanging 方法。
        /// </summary>
        partial void OnGroupIDChanging(int value);

        /// <summary>
        /// 定义 OnGroupIDChanged 方法。
        /// </summary>
        partial void OnGroupIDChanged();

        /// <summary>
        /// 定义 OnGroupNameChanging 方法。
        /// </summary>
        partial void OnGroupNameChanging(string value);

        /// <summary>
        /// 定义 OnGroupNameChanged 方法。
        /// </summary>
        partial void OnGroupNameChanged();
        #endregion

        /// <summary>
        /// Runs the OnCreated hook for each new instance. When no other part of this partial class
        /// gives the hook a body, the call does nothing.
        /// </summary>
        public ResourceGroup()
        {
            this.OnCreated();
        }
        /// <summary>
        /// GroupID is the key and is generated by the store as an identity. It is editable only as
        /// an initial value, so a new group can carry 0 until the store supplies a real one.
        /// </summary>
        [DataMember()]
        [KeyAttribute()]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        [EditableAttribute(false, AllowInitialValue=true)]
        public int GroupID
        {
            get
            {
                return this._groupID;
            }
            set
            {
                if ((this._groupID != value))
                {
                    this.OnGroupIDChanging(value);
                    // The key setter raises RaisePropertyChanged instead of the
                    // RaiseDataMemberChanging and RaiseDataMemberChanged pair.
                    this.ValidateProperty("GroupID", value);
                    this._groupID = value;
                    this.RaisePropertyChanged("GroupID");
                    this.OnGroupIDChanged();
                }
            }
        }
        
        /// <summary>
        /// GroupName is Required and limited to 50 characters. For example, a 51-character name
        /// fails ValidateProperty before the field changes.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        [StringLengthAttribute(50)]
        public string GroupName
        {
            get
            {
                return this._groupName;
            }
            set
            {
                if ((this._groupName != value))
                {
                    this.OnGroupNameChanging(value);
                    this.RaiseDataMemberChanging("GroupName");
                    this.ValidateProperty("GroupName", value);
                    this._groupName = value;
                    this.RaiseDataMemberChanged("GroupName");
                    this.OnGroupNameChanged();
                }
            }
        }
        
        /// <summary>
        /// ResourceDatas is excluded from XML serialization. It is described by the
        /// ResourceGroup_ResourceData association, which pairs this GroupID with each entry's
        /// GroupID.
        /// </summary>
        [XmlIgnore()]
        [AssociationAttribute("ResourceGroup_ResourceData", "GroupID", "GroupID")]
        public EntityCollection<ResourceData> ResourceDatas
        {
            get
            {
                if ((this._resourceDatas == null))
                {
                    // The collection is built lazily with three callbacks. The filter chooses
                    // members, attach runs on add, and detach runs on remove.
                    this._resourceDatas = new EntityCollection<ResourceData>(this, "ResourceDatas", this.FilterResourceDatas, this.AttachResourceDatas, this.DetachResourceDatas);
                }
                return this._resourceDatas;
            }
        }
        
        /// <summary>
        /// Called when a ResourceData is added to ResourceDatas. It points the entry's
        /// ResourceGroup at this group so that the child side refers back here.
        /// </summary>
        private void AttachResourceDatas(ResourceData entity)
        {
            entity.ResourceGroup = this;
        }
        
        /// <summary>
        /// Called when a ResourceData is removed from ResourceDatas. It clears the entry's
        /// ResourceGroup reference.
        /// </summary>
        private void DetachResourceDatas(ResourceData entity)
        {
            entity.ResourceGroup = null;
        }
        
        /// <summary>
        /// Membership test: an entry belongs to this group when its GroupID equals this group's
        /// current GroupID.
        /// </summary>
        private bool FilterResourceDatas(ResourceData entity)
        {
            return (entity.GroupID == this.GroupID);
        }

        /// <summary>
        /// Returns GroupID, boxed, as the identity. GroupID is the key here; this class has no ID
        /// property.
        /// </summary>
        public override object GetIdentity()
        {
            return _groupID;
        }
    }
}

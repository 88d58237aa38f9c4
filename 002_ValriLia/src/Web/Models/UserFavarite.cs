/*
 * Represents one favorite link between a user and a resource on the client, keyed by the pair of
 * ResourceId and UserName. Scalar setters follow the tracked order of unchanged check, changing
 * notice, validation, store and changed notice. The ResourceData property resolves the related
 * resource lazily through a filter on ResourceId. Its setter keeps both ends of the association in
 * step: this reference, the foreign key and the resource's UserFavarites collection.
 */
namespace ValriLia.Web.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.CodeDom.Compiler;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Xml.Serialization;
    using System.ServiceModel.DomainServices.Client;

    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class UserFavarite : Entity
    {
        private DateTime? _createTime;
        /// <summary>
        /// Created on the first read of ResourceData; the setter relies on that read to make this
        /// field non-null before it assigns Entity.
        /// </summary>
        private EntityRef<ResourceData> _resourceData;
        private string _resourceId;
        private int? _resourceType;
        private string _userName;
        /// <summary>
        /// Creates a new instance of the <see cref="UserFavarite"/> class.
        /// </summary>
        public UserFavarite()
        {
        }
        [DataMember()]
        public DateTime? CreateTime
        {
            get
            {
                return this._createTime;
            }
            set
            {
                if ((this._createTime != value))
                {
                    this.RaiseDataMemberChanging("CreateTime");
                    this.ValidateProperty("CreateTime", value);
                    this._createTime = value;
                    this.RaiseDataMemberChanged("CreateTime");
                }
            }
        }

        /// <summary>
        /// IsForeignKey marks this side as holding the key: ResourceId here pairs with ID on
        /// ResourceData.
        /// </summary>
        [Association("ResourceData_UserFavarite", "ResourceId", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public ResourceData ResourceData
        {
            get
            {
                if ((this._resourceData == null))
                {
                    // The filter passed here decides which ResourceData instance the reference
                    // resolves to, so the reference follows ResourceId rather than being stored on
                    // its own.
                    this._resourceData = new EntityRef<ResourceData>(this, "ResourceData", this.FilterResourceData);
                }
                return this._resourceData.Entity;
            }
            set
            {
                // Reading through the property rather than the field both fetches the current
                // related entity and creates _resourceData if needed, which the later assignment
                // to _resourceData.Entity depends on.
                ResourceData previousValue = this.ResourceData;
                if ((previousValue != value))
                {
                    this.ValidateProperty("ResourceData", value);
                    if ((previousValue != null))
                    {
                        // Clearing the reference before removing this entity from the old
                        // resource's collection detaches both sides of the previous link.
                        this._resourceData.Entity = null;
                        previousValue.UserFavarites.Remove(this);
                    }
                    if ((value != null))
                    {
                        // Copying the key makes the filter match the new resource. ResourceId is a
                        // key field, so this also changes the value GetIdentity returns.
                        this.ResourceId = value.ID;
                    }
                    else
                    {
                        this.ResourceId = null;
                    }
                    this._resourceData.Entity = value;
                    if ((value != null))
                    {
                        value.UserFavarites.Add(this);
                    }
                    // Only a plain property-changed notice is raised for the association itself,
                    // since ResourceData is not a data member; the key change was already tracked
                    // through ResourceId.
                    this.RaisePropertyChanged("ResourceData");
                }
            }
        }

        [Key()]
        [DataMember()]
        [Required()]
        [StringLength(40)]
        public string ResourceId
        {
            get
            {
                return this._resourceId;
            }
            set
            {
                if ((this._resourceId != value))
                {
                    this.RaiseDataMemberChanging("ResourceId");
                    this.ValidateProperty("ResourceId", value);
                    this._resourceId = value;
                    this.RaiseDataMemberChanged("ResourceId");
                }
            }
        }

        [DataMember()]
        public int? ResourceType
        {
            get
            {
                return this._resourceType;
            }
            set
            {
                if ((this._resourceType != value))
                {
                    this.RaiseDataMemberChanging("ResourceType");
                    this.ValidateProperty("ResourceType", value);
                    this._resourceType = value;
                    this.RaiseDataMemberChanged("ResourceType");
                }
            }
        }
        [Key()]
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
        /// The filter method of the relationship between UserFavarite and ResourceData.
        /// </summary>
        /// <param name="entity">An instance of related entity.</param>
        private bool FilterResourceData(ResourceData entity)
        {
            return (entity.ID == this.ResourceId);
        }
        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity.
        /// </summary>
        public override object GetIdentity()
        {
            // Both key parts are needed; with either one missing there is no identity yet and null
            // is returned. Example: ResourceId "r1" with UserName null gives null, while
            // ResourceId "r1" with UserName "u1" gives a key built from ("r1", "u1").
            if (((this._resourceId == null) 
                        || (this._userName == null)))
            {
                return null;
            }
            return EntityKey.Create(this._resourceId, this._userName);
        }
    }
}

/*
 * Holds a tag on the client: its name, an expiry time, index and lock flags, an order number, and
 * the TagProduct rows that reference it. The scalar setters return early when unchanged, then run
 * the Changing hook, record the pending edit, validate, store, report the change and run the
 * Changed hook. The TagID key only validates, stores and raises a plain property-changed
 * notification. TagProducts lists the rows whose TagID equals this TagID, and its attach and
 * detach callbacks assign or clear each row's Tag. That in turn makes TagProduct rewrite its own
 * TagID.
 */
using System;
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ValriLia.Web.Models
{
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class Tag : Entity
    {
        /// <summary>
        /// DateTime is a value type, so _expireTime starts at DateTime.MinValue on a new instance.
        /// </summary>
        private DateTime _expireTime;

        /// <summary>
        /// _isIndex and _isLock default to false.
        /// </summary>
        private bool _isIndex;

        private bool _isLock;

        /// <summary>
        /// _orderID is an unannotated int; this class does not interpret or constrain it.
        /// </summary>
        private int _orderID;

        private int _tagID;

        private string _tagName;

        /// <summary>
        /// _tagProducts stays null until the TagProducts getter first runs, which then keeps one
        /// collection for this instance.
        /// </summary>
        private EntityCollection<TagProduct> _tagProducts;

        #region 可扩展性方法定义

        /// <summary>
        /// 定义 OnCreated 方法。
        /// </summary>
        partial void OnCreated();

        /// <summary>
        /// 定义 OnExpireTimeChanging 方法。
        /// </summary>
        partial void OnExpireTimeChanging(DateTime value);

        /// <summary>
        /// 定义 OnExpireTimeChanged 方法。
        /// </summary>
        partial void OnExpireTimeChanged();

        /// <summary>
        /// 定义 OnIsIndexChanging 方法。
        /// </summary>
        partial void OnIsIndexChanging(bool value);

        /// <summary>
        /// 定义 OnIsIndexChanged 方法。
        /// </summary>
        partial void OnIsIndexChanged();

        /// <summary>
        /// 定义 OnIsLockChanging 方法。
        /// </summary>
        partial void OnIsLockChanging(bool value);

        /// <summary>
        /// 定义 OnIsLockChanged 方法。
        /// </summary>
        partial void OnIsLockChanged();

        /// <summary>
        /// 定义 OnOrderIDChanging 方法。
        /// </summary>
        partial void OnOrderIDChanging(int value);

        /// <summary>
        /// 定义 OnOrderIDChanged 方法。
        /// </summary>
        partial void OnOrderIDChanged();

        /// <summary>
        /// 定义 OnTagIDChanging 方法。
        /// </summary>
        partial void OnTagIDChanging(int value);

        /// <summary>
        /// 定义 OnTagIDChanged 方法。
        /// </summary>
        partial void OnTagIDChanged();

        /// <summary>
        /// 定义 OnTagNameChanging 方法。
        /// </summary>
        partial void OnTagNameChanging(string value);

        /// <summary>
        /// 定义 OnTagNameChanged 方法。
        /// </summary>
        partial void OnTagNameChanged();
        #endregion

        /// <summary>
        /// Runs the OnCreated hook for each new instance. When no other part of this partial class
        /// gives the hook a body, the call does nothing.
        /// </summary>
        public Tag()
        {
            this.OnCreated();
        }
        /// <summary>
        /// ExpireTime carries no annotation. Its != comparison uses ticks only, so a value that
        /// differs only in Kind is treated as unchanged.
        /// </summary>
        [DataMember()]
        public DateTime ExpireTime
        {
            get
            {
                return this._expireTime;
            }
            set
            {
                if ((this._expireTime != value))
                {
                    this.OnExpireTimeChanging(value);
                    this.RaiseDataMemberChanging("ExpireTime");
                    this.ValidateProperty("ExpireTime", value);
                    this._expireTime = value;
                    this.RaiseDataMemberChanged("ExpireTime");
                    this.OnExpireTimeChanged();
                }
            }
        }
        
        [DataMember()]
        public bool IsIndex
        {
            get
            {
                return this._isIndex;
            }
            set
            {
                // For a bool, the setter only proceeds when the flag flips. Setting true on a flag
                // that is already true raises nothing.
                if ((this._isIndex != value))
                {
                    this.OnIsIndexChanging(value);
                    this.RaiseDataMemberChanging("IsIndex");
                    this.ValidateProperty("IsIndex", value);
                    this._isIndex = value;
                    this.RaiseDataMemberChanged("IsIndex");
                    this.OnIsIndexChanged();
                }
            }
        }
        
        [DataMember()]
        public bool IsLock
        {
            get
            {
                return this._isLock;
            }
            set
            {
                if ((this._isLock != value))
                {
                    this.OnIsLockChanging(value);
                    this.RaiseDataMemberChanging("IsLock");
                    this.ValidateProperty("IsLock", value);
                    this._isLock = value;
                    this.RaiseDataMemberChanged("IsLock");
                    this.OnIsLockChanged();
                }
            }
        }
        
        /// <summary>
        /// OrderID is an unannotated int.
        /// </summary>
        [DataMember()]
        public int OrderID
        {
            get
            {
                return this._orderID;
            }
            set
            {
                if ((this._orderID != value))
                {
                    this.OnOrderIDChanging(value);
                    this.RaiseDataMemberChanging("OrderID");
                    this.ValidateProperty("OrderID", value);
                    this._orderID = value;
                    this.RaiseDataMemberChanged("OrderID");
                    this.OnOrderIDChanged();
                }
            }
        }
        
        /// <summary>
        /// TagID is the key, generated by the store as an identity and editable only as an initial
        /// value.
        /// </summary>
        [KeyAttribute()]
        [DataMember()]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        [EditableAttribute(false, AllowInitialValue=true)]
        public int TagID
        {
            get
            {
                return this._tagID;
            }
            set
            {
                if ((this._tagID != value))
                {
                    this.OnTagIDChanging(value);
                    // The key setter raises RaisePropertyChanged instead of the
                    // RaiseDataMemberChanging and RaiseDataMemberChanged pair.
                    this.ValidateProperty("TagID", value);
                    this._tagID = value;
                    this.RaisePropertyChanged("TagID");
                    this.OnTagIDChanged();
                }
            }
        }
        
        /// <summary>
        /// TagName is Required and limited to 20 characters. For example, a 21-character name fails
        /// ValidateProperty, and the field keeps its old value if that failure throws.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        [StringLengthAttribute(20)]
        public string TagName
        {
            get
            {
                return this._tagName;
            }
            set
            {
                if ((this._tagName != value))
                {
                    this.OnTagNameChanging(value);
                    this.RaiseDataMemberChanging("TagName");
                    this.ValidateProperty("TagName", value);
                    this._tagName = value;
                    this.RaiseDataMemberChanged("TagName");
                    this.OnTagNameChanged();
                }
            }
        }
        
        /// <summary>
        /// TagProducts is excluded from XML serialization. It is described by the Tag_TagProduct
        /// association, which pairs this TagID with each row's TagID.
        /// </summary>
        [XmlIgnore()]
        [AssociationAttribute("Tag_TagProduct", "TagID", "TagID")]
        public EntityCollection<TagProduct> TagProducts
        {
            get
            {
                if ((this._tagProducts == null))
                {
                    // The collection is built lazily with three callbacks. The filter chooses
                    // members, attach runs on add, and detach runs on remove.
                    this._tagProducts = new EntityCollection<TagProduct>(this, "TagProducts", this.FilterTagProducts, this.AttachTagProducts, this.DetachTagProducts);
                }
                return this._tagProducts;
            }
        }
        
        /// <summary>
        /// Called when a row is added to TagProducts. Assigning the row's Tag runs TagProduct's Tag
        /// setter, which copies this TagID into the row's TagID. For example, adding a row to tag 3
        /// gives the row TagID 3.
        /// </summary>
        private void AttachTagProducts(TagProduct entity)
        {
            entity.Tag = this;
        }
        
        /// <summary>
        /// Called when a row is removed from TagProducts. Assigning null runs the row's Tag setter,
        /// which resets its TagID to 0.
        /// </summary>
        private void DetachTagProducts(TagProduct entity)
        {
            entity.Tag = null;
        }
        
        /// <summary>
        /// Membership test: a row belongs to this tag when its TagID equals this tag's current
        /// TagID.
        /// </summary>
        private bool FilterTagProducts(TagProduct entity)
        {
            return (entity.TagID == this.TagID);
        }

        /// <summary>
        /// Returns TagID, boxed, as the identity.
        /// </summary>
        public override object GetIdentity()
        {
            return _tagID;
        }
    }
}

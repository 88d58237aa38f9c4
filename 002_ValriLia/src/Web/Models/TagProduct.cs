/*
 * Links a Product to a Tag on the client, with a creation time, a release flag and an order
 * number. The composite key is made of ID and TagID, and both parts are also foreign keys. ID
 * matches Product.ID, and TagID matches Tag.TagID. Both key setters go through the full
 * pending-edit steps. The Product and Tag setters copy the target's key into this row's key part
 * and clear the old reference before removing the row from the old target's TagProducts. They
 * store the new reference before adding the row to the new target's TagProducts. As a result,
 * changing either link also changes the identity that GetIdentity builds.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ValriLia.Web.Models
{
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class TagProduct : Entity
    {
        /// <summary>
        /// _creatTime defaults to DateTime.MinValue on a new instance.
        /// </summary>
        private DateTime _creatTime;

        private int _id;

        private bool _isRelease;

        private int _orderID;

        /// <summary>
        /// _product and _tag are created on first read of Product and Tag, and each then resolves
        /// its target through its own filter.
        /// </summary>
        private EntityRef<Product> _product;

        private EntityRef<Tag> _tag;

        private int _tagID;

        #region 可扩展性方法定义

        /// <summary>
        /// 定义 OnCreated 方法。
        /// </summary>
        partial void OnCreated();

        /// <summary>
        /// 定义 OnCreatTimeChanging 方法。
        /// </summary>
        partial void OnCreatTimeChanging(DateTime value);

        /// <summary>
        /// 定义 OnCreatTimeChanged 方法。
        /// </summary>
        partial void OnCreatTimeChanged();

        /// <summary>
        /// 定义 OnIDChanging 方法。
        /// </summary>
        partial void OnIDChanging(int value);

        /// <summary>
        /// 定义 OnIDChanged 方法。
        /// </summary>
        partial void OnIDChanged();

        /// <summary>
        /// 定义 OnIsReleaseChanging 方法。
        /// </summary>
        partial void OnIsReleaseChanging(bool value);

        /// <summary>
        /// 定义 OnIsReleaseChanged 方法。
        /// </summary>
        partial void OnIsReleaseChanged();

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
        #endregion

        /// <summary>
        /// Runs the OnCreated hook for each new instance. When no other part of this partial class
        /// gives the hook a body, the call does nothing.
        /// </summary>
        public TagProduct()
        {
            this.OnCreated();
        }
        /// <summary>
        /// CreatTime is an unannotated DateTime; its != comparison ignores Kind.
        /// </summary>
        [DataMember()]
        public DateTime CreatTime
        {
            get
            {
                return this._creatTime;
            }
            set
            {
                if ((this._creatTime != value))
                {
                    this.OnCreatTimeChanging(value);
                    this.RaiseDataMemberChanging("CreatTime");
                    this.ValidateProperty("CreatTime", value);
                    this._creatTime = value;
                    this.RaiseDataMemberChanged("CreatTime");
                    this.OnCreatTimeChanged();
                }
            }
        }
        
        /// <summary>
        /// ID is half of the composite key and also the foreign key to Product. Unlike single int
        /// keys elsewhere, its setter uses RaiseDataMemberChanging and RaiseDataMemberChanged.
        /// </summary>
        [KeyAttribute()]
        [DataMember()]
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
        /// IsRelease is an unannotated bool, so the setter only proceeds when the flag flips.
        /// </summary>
        [DataMember()]
        public bool IsRelease
        {
            get
            {
                return this._isRelease;
            }
            set
            {
                if ((this._isRelease != value))
                {
                    this.OnIsReleaseChanging(value);
                    this.RaiseDataMemberChanging("IsRelease");
                    this.ValidateProperty("IsRelease", value);
                    this._isRelease = value;
                    this.RaiseDataMemberChanged("IsRelease");
                    this.OnIsReleaseChanged();
                }
            }
        }
        
        /// <summary>
        /// OrderID is an unannotated int, separate from Tag.OrderID.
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
        /// Product is the foreign-key side of the Product_TagProduct association, which matches
        /// this row's ID with the product's ID.
        /// </summary>
        [XmlIgnore()]
        [AssociationAttribute("Product_TagProduct", "ID", "ID", IsForeignKey=true)]
        public Product Product
        {
            get
            {
                if ((this._product == null))
                {
                    this._product = new EntityRef<Product>(this, "Product", this.FilterProduct);
                }
                return this._product.Entity;
            }
            set
            {
                // This read goes through the getter, which builds the EntityRef if needed, so
                // _product is not null in the steps below.
                Product previous = this.Product;
                if ((previous != value))
                {
                    this.ValidateProperty("Product", value);
                    if ((previous != null))
                    {
                        // The reference is cleared before Remove, so a call back into this setter
                        // made while the old product's TagProducts removes this row sees no
                        // change.
                        this._product.Entity = null;
                        previous.TagProducts.Remove(this);
                    }
                    if ((value != null))
                    {
                        // Copies Product.ID into this row's own ID, which is half of the composite
                        // key. For example, product 12 with tag 3 gives the identity (12, 3), and
                        // assigning null turns ID into 0.
                        this.ID = value.ID;
                    }
                    else
                    {
                        this.ID = default(int);
                    }
                    // The reference is stored before Add, so a call back into this setter during
                    // Add finds previous equal to value and stops.
                    this._product.Entity = value;
                    if ((value != null))
                    {
                        value.TagProducts.Add(this);
                    }
                    this.RaisePropertyChanged("Product");
                }
            }
        }
        
        /// <summary>
        /// Tag is the foreign-key side of the Tag_TagProduct association, which matches this row's
        /// TagID with the tag's TagID.
        /// </summary>
        [XmlIgnore()]
        [AssociationAttribute("Tag_TagProduct", "TagID", "TagID", IsForeignKey=true)]
        public Tag Tag
        {
            get
            {
                if ((this._tag == null))
                {
                    this._tag = new EntityRef<Tag>(this, "Tag", this.FilterTag);
                }
                return this._tag.Entity;
            }
            set
            {
                Tag previous = this.Tag;
                if ((previous != value))
                {
                    this.ValidateProperty("Tag", value);
                    if ((previous != null))
                    {
                        // Remove calls the old tag's DetachTagProducts, which assigns null back to
                        // this property. Because the reference is already null, that nested call
                        // stops at the previous != value check.
                        this._tag.Entity = null;
                        previous.TagProducts.Remove(this);
                    }
                    if ((value != null))
                    {
                        // Copies the tag's key into TagID, the second half of the composite key.
                        // Assigning null sets TagID to 0.
                        this.TagID = value.TagID;
                    }
                    else
                    {
                        this.TagID = default(int);
                    }
                    // The reference is stored before Add, because Add calls the new tag's
                    // AttachTagProducts, which assigns that same tag here again. The nested call
                    // then returns without doing anything.
                    this._tag.Entity = value;
                    if ((value != null))
                    {
                        value.TagProducts.Add(this);
                    }
                    this.RaisePropertyChanged("Tag");
                }
            }
        }
        
        /// <summary>
        /// TagID is the second half of the composite key and goes through the full pending-edit
        /// steps.
        /// </summary>
        [KeyAttribute()]
        [DataMember()]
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
                    this.RaiseDataMemberChanging("TagID");
                    this.ValidateProperty("TagID", value);
                    this._tagID = value;
                    this.RaiseDataMemberChanged("TagID");
                    this.OnTagIDChanged();
                }
            }
        }
        
        /// <summary>
        /// The product EntityRef uses this to pick the product whose ID equals this row's current
        /// ID.
        /// </summary>
        private bool FilterProduct(Product entity)
        {
            return (entity.ID == this.ID);
        }
        
        /// <summary>
        /// The tag EntityRef uses this to pick the tag whose TagID equals this row's current TagID.
        /// </summary>
        private bool FilterTag(Tag entity)
        {
            return (entity.TagID == this.TagID);
        }

        /// <summary>
        /// Combines both key parts into one EntityKey, in the order ID then TagID. For example, ID
        /// 12 and TagID 3 give a key of (12, 3), while (3, 12) is a different key.
        /// </summary>
        public override object GetIdentity()
        {
            return EntityKey.Create(_id, _tagID);
        }
    }
}

/*
 * Client-side RIA Services entity in the middle of a two-level link. It points up to one
 * BusinessCategory through CategoryID and owns the Product entities whose BusinessClassID equals
 * its ProductClassID. The BusinessCategory setter keeps both sides of the upper link consistent:
 * it copies the parent key into CategoryID and moves this entity between the parents'
 * BusinessClasses collections. Products stays in step with each Product's BusinessClass property
 * through attach and detach callbacks. ID and GetIdentity derive from ProductClassID, and ID
 * becomes -1 when OrderID is -1.
 */
namespace ValriLia.Web.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class BusinessClass : Entity
    {
        private EntityRef<BusinessCategory> _businessCategory;
        private int _categoryID;
        private int _orderID;
        private int _productClassID;
        private string _productClassName;
        private EntityCollection<Product> _products;
        /// <summary>
        /// OrderID -1 forces -1; otherwise the result is the key, so OrderID 0 with ProductClassID
        /// 12 gives 12.
        /// </summary>
        public int ID
        {
            get
            {
                if (this.OrderID == -1)
                {
                    return -1;
                }
                
                return this.ProductClassID;
            }
        }
        public BusinessClass()
        {
        }

        [Association("BusinessCategory_BusinessClass", "CategoryID", "CategoryID", IsForeignKey=true)]
        [XmlIgnore()]
        public BusinessCategory BusinessCategory
        {
            get
            {
                if ((this._businessCategory == null))
                {
                    // Created lazily. The setter reads this getter first, which guarantees the
                    // field exists before the setter dereferences it.
                    this._businessCategory = new EntityRef<BusinessCategory>(this, "BusinessCategory", this.FilterBusinessCategory);
                }
                return this._businessCategory.Entity;
            }
            set
            {
                var previous = this.BusinessCategory;
                // The equality guard also stops the recursion started by Add below, because the
                // new parent's attach callback assigns the same value back into this property.
                if ((previous != value))
                {
                    this.ValidateProperty("BusinessCategory", value);
                    if ((previous != null))
                    {
                        // The old reference is cleared before Remove runs. Remove triggers the old
                        // parent's detach callback, which assigns null back into this setter.
                        this._businessCategory.Entity = null;
                        previous.BusinessClasses.Remove(this);
                    }
                    if ((value != null))
                    {
                        // The foreign key is copied before the reference is stored so that
                        // FilterBusinessCategory agrees with it. A parent with CategoryID 4 leaves
                        // CategoryID 4 here, and null resets it to 0.
                        this.CategoryID = value.CategoryID;
                    }
                    else
                    {
                        this.CategoryID = default(int);
                    }
                    this._businessCategory.Entity = value;
                    if ((value != null))
                    {
                        // Registering with the new parent's collection completes the two-way link.
                        value.BusinessClasses.Add(this);
                    }
                    this.RaisePropertyChanged("BusinessCategory");
                }
            }
        }

        [DataMember()]
        public int CategoryID
        {
            get
            {
                return this._categoryID;
            }
            set
            {
                if ((this._categoryID != value))
                {
                    // This setter only stores the value; the reference and the collections are
                    // updated through the BusinessCategory setter instead.
                    this.RaiseDataMemberChanging("CategoryID");
                    this.ValidateProperty("CategoryID", value);
                    this._categoryID = value;
                    this.RaiseDataMemberChanged("CategoryID");
                }
            }
        }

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
                    this.RaiseDataMemberChanging("OrderID");
                    this.ValidateProperty("OrderID", value);
                    this._orderID = value;
                    this.RaiseDataMemberChanged("OrderID");
                }
            }
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        public int ProductClassID
        {
            get
            {
                return this._productClassID;
            }
            set
            {
                if ((this._productClassID != value))
                {
                    // The key skips the data-member changing notifications the other fields use.
                    // Validation applies the Editable rule, which allows only an initial value.
                    this.ValidateProperty("ProductClassID", value);
                    this._productClassID = value;
                    this.RaisePropertyChanged("ProductClassID");
                }
            }
        }

        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string ProductClassName
        {
            get
            {
                return this._productClassName;
            }
            set
            {
                if ((this._productClassName != value))
                {
                    this.RaiseDataMemberChanging("ProductClassName");
                    this.ValidateProperty("ProductClassName", value);
                    this._productClassName = value;
                    this.RaiseDataMemberChanged("ProductClassName");
                }
            }
        }

        [Association("BusinessClass_Product", "ProductClassID", "BusinessClassID")]
        [XmlIgnore()]
        public EntityCollection<Product> Products
        {
            get
            {
                if ((this._products == null))
                {
                    // The filter links products by comparing their BusinessClassID with this
                    // ProductClassID, as the association declares.
                    this._products = new EntityCollection<Product>(this, "Products", this.FilterProducts, this.AttachProducts, this.DetachProducts);
                }
                return this._products;
            }
        }

        private bool FilterBusinessCategory(BusinessCategory entity)
        {
            return (entity.CategoryID == this.CategoryID);
        }

        private void AttachProducts(Product entity)
        {
            // Adding to Products routes here and sets the product's back reference to this class.
            entity.BusinessClass = this;
        }

        private void DetachProducts(Product entity)
        {
            entity.BusinessClass = null;
        }

        private bool FilterProducts(Product entity)
        {
            return (entity.BusinessClassID == this.ProductClassID);
        }
        public override object GetIdentity()
        {
            return _productClassID;
        }
    }
}

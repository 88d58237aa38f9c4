/*
 * Client-side RIA Services entity in a chain that runs from Category to ProductClass to Product.
 * Its Category setter keeps the upper link two-way: it copies the parent's CategoryID into its own
 * foreign key and moves this entity between the parents' ProductClasses collections. Its Products
 * collection holds the products whose ProductClassID matches this key, and its attach and detach
 * callbacks set or clear each product's ProductClass. ID and GetIdentity come from ProductClassID,
 * and ID is forced to -1 when OrderID is -1.
 */
namespace ValriLia.Web.Models
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class ProductClass : Entity
    {
        private EntityRef<Category> _category;
        private int _categoryID;
        private int _orderID;
        private int _productClassID;
        private string _productClassName;
        private EntityCollection<Product> _products;
        /// <summary>
        /// OrderID -1 yields -1; otherwise the result is the key, so ProductClassID 9 with OrderID
        /// 1 gives 9.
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
        public ProductClass()
        {
        }

        [Association("Category_ProductClass", "CategoryID", "CategoryID", IsForeignKey=true)]
        [XmlIgnore()]
        public Category Category
        {
            get
            {
                if ((this._category == null))
                {
                    // Created lazily. The reference resolves a Category through FilterCategory,
                    // which matches on CategoryID.
                    this._category = new EntityRef<Category>(this, "Category", this.FilterCategory);
                }
                return this._category.Entity;
            }
            set
            {
                // Reading through the getter also ensures the EntityRef exists before the steps
                // below use the field.
                var previous = this.Category;
                // The same value means nothing happens. This also ends the re-entry caused when
                // the new parent's attach callback assigns this value again.
                if ((previous != value))
                {
                    this.ValidateProperty("Category", value);
                    if ((previous != null))
                    {
                        // The reference is cleared first. Remove then runs the old parent's
                        // DetachProductClasses, which sets this property to null.
                        this._category.Entity = null;
                        previous.ProductClasses.Remove(this);
                    }
                    if ((value != null))
                    {
                        // Copying the key keeps FilterCategory consistent with the stored
                        // reference. A parent with CategoryID 6 leaves 6 here, and null leaves 0.
                        this.CategoryID = value.CategoryID;
                    }
                    else
                    {
                        this.CategoryID = default(int);
                    }
                    this._category.Entity = value;
                    if ((value != null))
                    {
                        // Adding to the new parent's collection finishes the two-way link before
                        // the change is announced.
                        value.ProductClasses.Add(this);
                    }
                    this.RaisePropertyChanged("Category");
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
                    // Only the field changes here; the Category reference and the collections are
                    // updated through the Category setter.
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
                    // The key raises PropertyChanged alone and is validated against the Editable
                    // rule, which allows only an initial value.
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

        [Association("ProductClass_Product", "ProductClassID", "ProductClassID")]
        [XmlIgnore()]
        public EntityCollection<Product> Products
        {
            get
            {
                if ((this._products == null))
                {
                    // Products are matched on ProductClassID, the same name on both sides of this
                    // association.
                    this._products = new EntityCollection<Product>(this, "Products", this.FilterProducts, this.AttachProducts, this.DetachProducts);
                }
                return this._products;
            }
        }

        private bool FilterCategory(Category entity)
        {
            return (entity.CategoryID == this.CategoryID);
        }

        private void AttachProducts(Product entity)
        {
            // Product.ProductClass is assigned so that the product's side of the link points here.
            entity.ProductClass = this;
        }

        private void DetachProducts(Product entity)
        {
            entity.ProductClass = null;
        }

        private bool FilterProducts(Product entity)
        {
            return (entity.ProductClassID == this.ProductClassID);
        }
        public override object GetIdentity()
        {
            return _productClassID;
        }
    }
}

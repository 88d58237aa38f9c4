/*
 * Client-side RIA Services entity for a category that owns the ProductClass entities joined to it
 * by CategoryID. It has the same shape as BusinessCategory: notified and validated data members, a
 * lazily built child collection whose attach and detach callbacks set or clear
 * ProductClass.Category, and an identity taken from the CategoryID key.
 */
namespace ValriLia.Web.Models
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class Category : Entity
    {
        private int _categoryID;
        private string _categoryName;
        private int _orderID;
        private EntityCollection<ProductClass> _productClasses;
        /// <summary>
        /// Returns -1 when OrderID is -1 and CategoryID otherwise; for OrderID 5 and CategoryID 3
        /// the result is 3.
        /// </summary>
        public int ID
        {
            get
            {
                if (this.OrderID == -1)
                {
                    return -1;
                }
                
                return this.CategoryID;
            }
        }
        public Category()
        {
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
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
                    // Validation applies the Editable rule, which allows only an initial value.
                    // The key raises PropertyChanged alone.
                    this.ValidateProperty("CategoryID", value);
                    this._categoryID = value;
                    this.RaisePropertyChanged("CategoryID");
                }
            }
        }

        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string CategoryName
        {
            get
            {
                return this._categoryName;
            }
            set
            {
                // An unchanged value returns early, so neither validation nor notifications run.
                if ((this._categoryName != value))
                {
                    this.RaiseDataMemberChanging("CategoryName");
                    this.ValidateProperty("CategoryName", value);
                    this._categoryName = value;
                    this.RaiseDataMemberChanged("CategoryName");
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

        [Association("Category_ProductClass", "CategoryID", "CategoryID")]
        [XmlIgnore()]
        public EntityCollection<ProductClass> ProductClasses
        {
            get
            {
                if ((this._productClasses == null))
                {
                    // Built once on first read. Its members are the ProductClass entities whose
                    // CategoryID equals this key.
                    this._productClasses = new EntityCollection<ProductClass>(this, "ProductClasses", this.FilterProductClasses, this.AttachProductClasses, this.DetachProductClasses);
                }
                return this._productClasses;
            }
        }

        private void AttachProductClasses(ProductClass entity)
        {
            // Called by Add on ProductClasses. The child's Category setter then copies this
            // CategoryID into its foreign key.
            entity.Category = this;
        }

        private void DetachProductClasses(ProductClass entity)
        {
            // Called by Remove. Clearing the child's Category resets its CategoryID to 0.
            entity.Category = null;
        }

        private bool FilterProductClasses(ProductClass entity)
        {
            return (entity.CategoryID == this.CategoryID);
        }
        /// <summary>
        /// The framework's identity is the raw key, unlike ID, which can be -1.
        /// </summary>
        public override object GetIdentity()
        {
            return _categoryID;
        }
    }
}

/*
 * Client-side RIA Services entity for a category that owns a set of BusinessClass entities linked
 * by a shared CategoryID. The data members CategoryID, CategoryName and OrderID raise change
 * notifications and are validated. BusinessClasses is built lazily and stays in step with
 * BusinessClass.BusinessCategory through its attach and detach callbacks, so adding or removing
 * from either end updates the other. ID combines OrderID and the key into one value, and
 * GetIdentity hands the raw key to the framework.
 */
namespace ValriLia.Web.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class BusinessCategory : Entity
    {
        private EntityCollection<BusinessClass> _businessClasses;
        private int _categoryID;
        private string _categoryName;
        private int _orderID;
        /// <summary>
        /// Yields -1 whenever OrderID is -1 and the key otherwise: OrderID -1 with CategoryID 7
        /// gives -1, and OrderID 2 with CategoryID 7 gives 7.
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
        public BusinessCategory()
        {
        }

        [Association("BusinessCategory_BusinessClass", "CategoryID", "CategoryID")]
        [XmlIgnore()]
        public EntityCollection<BusinessClass> BusinessClasses
        {
            get
            {
                if ((this._businessClasses == null))
                {
                    // Created on first access. The filter admits only BusinessClass entities whose
                    // CategoryID equals this key, and Add and Remove run the attach and detach
                    // callbacks below.
                    this._businessClasses = new EntityCollection<BusinessClass>(this, "BusinessClasses", this.FilterBusinessClasses, this.AttachBusinessClasses, this.DetachBusinessClasses);
                }
                return this._businessClasses;
            }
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
                    // The key raises only PropertyChanged, not the data-member changing pair the
                    // other fields use. Validation here includes the Editable rule, which permits
                    // an initial value only.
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

        private void AttachBusinessClasses(BusinessClass entity)
        {
            // Setting the back reference makes the child copy this CategoryID into its own foreign
            // key.
            entity.BusinessCategory = this;
        }

        private void DetachBusinessClasses(BusinessClass entity)
        {
            entity.BusinessCategory = null;
        }

        private bool FilterBusinessClasses(BusinessClass entity)
        {
            return (entity.CategoryID == this.CategoryID);
        }
        public override object GetIdentity()
        {
            return _categoryID;
        }
    }
}

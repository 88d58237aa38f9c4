/*
 * Client-side WCF RIA Services entity for a ProductHistory record keyed by the Guid HistoryID,
 * which also points to a Product through its int ID. The scalar setters follow the same sequence:
 * skip if equal, Changing hook, notify, validate, store, notify, Changed hook. The Product
 * navigation property keeps both ends of the association in step. Assigning it removes this record
 * from the old product's ProductHistories, copies the new product's ID into ID, and adds the
 * record to the new product's ProductHistories. Its EntityRef is created lazily and finds the
 * related product through FilterProduct, which compares IDs.
 */
namespace ValriLia.Web.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    /// <summary>
    /// The 'ProductHistory' entity class.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class ProductHistory : Entity {

        private Guid _historyID;

        private int _id;

        private string _info;

        /// <summary>
        /// Stays null until Product is first read. The setter depends on the getter having created
        /// it.
        /// </summary>
        private EntityRef<Product> _product;

        private string _releaserMessage;

        private int _shareStatus;

        private DateTime _updateTime;

        private string _userName;

        partial void OnHistoryIDChanging(Guid value);
        partial void OnHistoryIDChanged();
        partial void OnIDChanging(int value);
        partial void OnIDChanged();
        partial void OnInfoChanging(string value);
        partial void OnInfoChanged();
        partial void OnProductChanging(Product value);
        partial void OnProductChanged();
        partial void OnReleaserMessageChanging(string value);
        partial void OnReleaserMessageChanged();
        partial void OnShareStatusChanging(int value);
        partial void OnShareStatusChanged();
        partial void OnUpdateTimeChanging(DateTime value);
        partial void OnUpdateTimeChanged();
        partial void OnUserNameChanging(string value);
        partial void OnUserNameChanged();
        #region 可扩展性方法定义

        /// <summary>
        /// Called when this instance of <see cref="ProductHistory"/> is being created.
        /// </summary>
        partial void OnCreated();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductHistory"/> class.
        /// </summary>
        public ProductHistory() {
            // Construction only invokes OnCreated, so HistoryID starts as Guid.Empty.
            this.OnCreated();
        }

        /// <summary>
        /// Gets or sets the 'HistoryID' value.
        /// </summary>
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [Key()]
        public Guid HistoryID {
            get {
                return this._historyID;
            }
            // HistoryID is the key. It raises only PropertyChanged, and nothing here generates it,
            // so it remains Guid.Empty until a value is assigned.
            set {
                if ((this._historyID != value)) {
                    this.OnHistoryIDChanging(value);
                    this.ValidateProperty("HistoryID", value);
                    this._historyID = value;
                    this.RaisePropertyChanged("HistoryID");
                    this.OnHistoryIDChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'ID' value.
        /// </summary>
        [DataMember()]
        public int ID {
            get {
                return this._id;
            }
            // This ID is not the key but the foreign key to Product.ID. The Product setter writes
            // it, and it is tracked as an ordinary data member.
            set {
                if ((this._id != value)) {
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
        /// Gets or sets the 'Info' value.
        /// </summary>
        [DataMember()]
        [Required()]
        public string Info {
            get {
                return this._info;
            }
            set {
                if ((this._info != value)) {
                    this.OnInfoChanging(value);
                    this.RaiseDataMemberChanging("Info");
                    this.ValidateProperty("Info", value);
                    this._info = value;
                    this.RaiseDataMemberChanged("Info");
                    this.OnInfoChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Product' value.
        /// </summary>
        [Association("Product_ProductHistory", "ID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public Product Product {
            // The Association maps this ID to Product.ID as the foreign key. XmlIgnore plus the
            // absence of DataMember keep the reference out of serialization, so only ID travels
            // with the record.
            get {
                if ((this._product == null)) {
                    // Lazy creation ties the reference to this entity and to FilterProduct, so the
                    // related product is resolved by matching IDs.
                    this._product = new EntityRef<Product>(this, "Product", this.FilterProduct);
                }
                return this._product.Entity;
            }
            set {
                // Reading through the getter guarantees _product exists before the assignments
                // below use it.
                Product previous = this.Product;
                if ((previous != value)) {
                    this.OnProductChanging(value);
                    this.ValidateProperty("Product", value);
                    if ((previous != null)) {
                        // The old link is broken on both sides before the foreign key changes. For
                        // example, a record with ID 5 leaves product 5's ProductHistories first.
                        this._product.Entity = null;
                        previous.ProductHistories.Remove(this);
                    }
                    if ((value != null)) {
                        // The foreign key follows the reference. Assigning product 8 makes ID 8,
                        // while null resets it to default(int), 0, which FilterProduct then
                        // compares against product IDs.
                        this.ID = value.ID;
                    }
                    else {
                        this.ID = default(int);
                    }
                    // The reference is set after ID is updated, so the stored entity and
                    // FilterProduct agree.
                    this._product.Entity = value;
                    if ((value != null)) {
                        value.ProductHistories.Add(this);
                    }
                    // Only PropertyChanged is raised for the navigation property. The ID
                    // assignment above already raised its own data-member notifications.
                    this.RaisePropertyChanged("Product");
                    this.OnProductChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'ReleaserMessage' value.
        /// </summary>
        [DataMember()]
        [StringLength(50)]
        public string ReleaserMessage {
            get {
                return this._releaserMessage;
            }
            set {
                // ReleaserMessage is optional and limited to 50 characters.
                if ((this._releaserMessage != value)) {
                    this.OnReleaserMessageChanging(value);
                    this.RaiseDataMemberChanging("ReleaserMessage");
                    this.ValidateProperty("ReleaserMessage", value);
                    this._releaserMessage = value;
                    this.RaiseDataMemberChanged("ReleaserMessage");
                    this.OnReleaserMessageChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'ShareStatus' value.
        /// </summary>
        [DataMember()]
        public int ShareStatus {
            get {
                return this._shareStatus;
            }
            set {
                // ShareStatus is a plain int with no attributes, so any value passes validation.
                if ((this._shareStatus != value)) {
                    this.OnShareStatusChanging(value);
                    this.RaiseDataMemberChanging("ShareStatus");
                    this.ValidateProperty("ShareStatus", value);
                    this._shareStatus = value;
                    this.RaiseDataMemberChanged("ShareStatus");
                    this.OnShareStatusChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'UpdateTime' value.
        /// </summary>
        [DataMember()]
        public DateTime UpdateTime {
            get {
                return this._updateTime;
            }
            set {
                if ((this._updateTime != value)) {
                    this.OnUpdateTimeChanging(value);
                    this.RaiseDataMemberChanging("UpdateTime");
                    this.ValidateProperty("UpdateTime", value);
                    this._updateTime = value;
                    this.RaiseDataMemberChanged("UpdateTime");
                    this.OnUpdateTimeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'UserName' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(256)]
        public string UserName {
            get {
                return this._userName;
            }
            set {
                // UserName is Required with StringLength(256).
                if ((this._userName != value)) {
                    this.OnUserNameChanging(value);
                    this.RaiseDataMemberChanging("UserName");
                    this.ValidateProperty("UserName", value);
                    this._userName = value;
                    this.RaiseDataMemberChanged("UserName");
                    this.OnUserNameChanged();
                }
            }
        }
        
        /// <summary>
        /// Identity is HistoryID, not ID. Many history records may share one product's ID, but each
        /// has its own Guid.
        /// </summary>
        public override object GetIdentity() {
            return this._historyID;
        }
        
        /// <summary>
        /// Returns true for the product whose ID equals this record's ID. While ID is 0, it
        /// compares against 0.
        /// </summary>
        private bool FilterProduct(Product entity) {
            return (entity.ID == this.ID);
        }
    }
}

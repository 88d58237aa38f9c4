/*
 * Client-side entity for a favorite record whose key is the pair ID and UserName, with setters
 * that raise change notices and a link to one Product. The Product property keeps both sides of
 * that link in step. It removes this entity from the old product's Favarites, copies the new
 * product's ID into ID, and adds this entity to the new product's Favarites. GetIdentity builds
 * the composite key from the two key fields.
 */
namespace ValriLia.Web.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;

    /// <summary>
    /// 'Favarite' entity class.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class Favarite : Entity {

        private DateTime _createTime;

        private int _id;

        /// <summary>
        /// Stays null until the Product getter first runs, which creates it on demand.
        /// </summary>
        private EntityRef<Product> _product;

        private string _userName;

        /// <summary>
        /// Initializes a new instance of the <see cref="Favarite"/> class.
        /// </summary>
        public Favarite() {
        }

        /// <summary>
        /// Gets or sets the 'CreateTime' value.
        /// </summary>
        [DataMember()]
        public DateTime CreateTime {
            get {
                return this._createTime;
            }
            set {
                // Returning early on an equal value skips validation, and neither the changing nor
                // the changed notice fires when nothing differs.
                if (this._createTime == value) {
                    return;
                }
                this.RaiseDataMemberChanging("CreateTime");
                this.ValidateProperty("CreateTime", value);
                this._createTime = value;
                this.RaiseDataMemberChanged("CreateTime");
            }
        }

        /// <summary>
        /// Gets or sets the 'ID' value.
        /// </summary>
        [DataMember()]
        [Key()]
        public int ID {
            get {
                return this._id;
            }
            set {
                if (this._id == value) {
                    return;
                }
                this.RaiseDataMemberChanging("ID");
                this.ValidateProperty("ID", value);
                this._id = value;
                this.RaiseDataMemberChanged("ID");
            }
        }

        /// <summary>
        /// Gets or sets the associated <see cref="Product"/> entity.
        /// </summary>
        [Association("Product_Favarite", "ID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public Product Product {
            get {
                if (this._product == null) {
                    this._product = new EntityRef<Product>(this, "Product", this.FilterProduct);
                }
                return this._product.Entity;
            }
            set {
                // Reading through the getter also creates _product if needed, so the later writes
                // to _product.Entity never meet a null field.
                Product previous = this.Product;
                if (previous == value) {
                    return;
                }
                this.ValidateProperty("Product", value);
                // The old product is unlinked on both sides before the new one is attached.
                if (previous != null) {
                    this._product.Entity = null;
                    previous.Favarites.Remove(this);
                }
                // The product's ID becomes this entity's ID, which is also half of its key, and
                // clearing the product sets ID to 0. Setting it before the reference keeps
                // FilterProduct, which compares the two IDs, in agreement with the new product.
                this.ID = (value != null) ? value.ID : default(int);
                this._product.Entity = value;
                if (value != null) {
                    value.Favarites.Add(this);
                }
                this.RaisePropertyChanged("Product");
            }
        }

        /// <summary>
        /// Gets or sets the 'UserName' value.
        /// </summary>
        [DataMember()]
        [Key()]
        [Required()]
        [StringLength(256)]
        public string UserName {
            get {
                return this._userName;
            }
            set {
                if (this._userName == value) {
                    return;
                }
                this.RaiseDataMemberChanging("UserName");
                this.ValidateProperty("UserName", value);
                this._userName = value;
                this.RaiseDataMemberChanged("UserName");
            }
        }

        private bool FilterProduct(Product entity) {
            return (entity.ID == this.ID);
        }

        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity instance.
        /// </summary>
        /// <returns>An object instance that uniquely identifies this entity instance.</returns>
        public override object GetIdentity() {
            // Without a UserName there is no full key, so null is returned. With ID 5 and UserName
            // "ann", the result is a key built from 5 and "ann".
            if (this._userName == null) {
                return null;
            }
            return EntityKey.Create(this._id, this._userName);
        }
    }
}

namespace ValriLia.Web.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;

    /// <summary>
    /// 'FileData' entity class.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class FileData : Entity {

        private byte[] _data;

        private Guid _fileID;

        private byte[] _ico;

        private byte[] _images;

        private EntityCollection<Product> _products;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileData"/> class.
        /// </summary>
        public FileData() {
        }

        /// <summary>
        /// Gets or sets the 'Data' value.
        /// </summary>
        [DataMember()]
        [Required()]
        public byte[] Data {
            get {
                return this._data;
            }
            set {
                if (this._data == value) {
                    return;
                }
                this.RaiseDataMemberChanging("Data");
                this.ValidateProperty("Data", value);
                this._data = value;
                this.RaiseDataMemberChanged("Data");
            }
        }

        /// <summary>
        /// Gets or sets the 'FileID' value.
        /// </summary>
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [Key()]
        public Guid FileID {
            get {
                return this._fileID;
            }
            set {
                // FileID is editable only as an initial value, so no Changing event is raised and
                // only a property-changed notification is sent.
                if (this._fileID == value) {
                    return;
                }
                this.ValidateProperty("FileID", value);
                this._fileID = value;
                this.RaisePropertyChanged("FileID");
            }
        }

        /// <summary>
        /// Gets or sets the 'ICO' value.
        /// </summary>
        [DataMember()]
        [Required()]
        public byte[] ICO {
            get {
                return this._ico;
            }
            set {
                if (this._ico == value) {
                    return;
                }
                this.RaiseDataMemberChanging("ICO");
                this.ValidateProperty("ICO", value);
                this._ico = value;
                this.RaiseDataMemberChanged("ICO");
            }
        }

        /// <summary>
        /// Gets or sets the 'Images' value.
        /// </summary>
        [DataMember()]
        public byte[] Images {
            get {
                return this._images;
            }
            set {
                if (this._images == value) {
                    return;
                }
                this.RaiseDataMemberChanging("Images");
                this.ValidateProperty("Images", value);
                this._images = value;
                this.RaiseDataMemberChanged("Images");
            }
        }

        /// <summary>
        /// Gets the collection of associated <see cref="Product"/> entities.
        /// </summary>
        [Association("FileData_Product", "FileID", "FileID")]
        [XmlIgnore()]
        public EntityCollection<Product> Products {
            get {
                if (this._products == null) {
                    // The filter selects loaded Products whose FileID matches; attach and detach
                    // set or clear each product's FileData so both sides stay linked.
                    this._products = new EntityCollection<Product>(this, "Products", this.FilterProducts, this.AttachProducts, this.DetachProducts);
                }
                return this._products;
            }
        }

        private void AttachProducts(Product entity) {
            // This runs when a product is added to Products and points that product back at this
            // file.
            entity.FileData = this;
        }

        private void DetachProducts(Product entity) {
            // This runs on removal; clearing FileData takes the product out of this file's
            // association.
            entity.FileData = null;
        }

        private bool FilterProducts(Product entity) {
            // Matching uses the key value, so changing FileID after products are loaded changes
            // which products appear in this collection.
            return (entity.FileID == this.FileID);
        }

        /// <summary>
        /// Computes a value from the key fields that uniquely identifies this entity instance.
        /// </summary>
        /// <returns>An object instance that uniquely identifies this entity instance.</returns>
        public override object GetIdentity() {
            // The Guid key alone is the identity, so it must be set before the entity is attached;
            // two new entities both left at an empty Guid would clash.
            return this._fileID;
        }
    }
}

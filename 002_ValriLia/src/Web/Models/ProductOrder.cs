/*
 * Client-side WCF RIA Services entity for a ProductOrder record keyed by the Guid ID, with
 * fourteen data-contract properties holding strings, counters, Guids, a timestamp and a byte
 * array. Each non-key setter returns without effect when the value compares equal. Otherwise it
 * calls the Changing hook, notifies the base Entity, validates against the declared attributes,
 * writes the field, notifies again and calls the Changed hook. The ID setter omits the data-member
 * notifications and raises only PropertyChanged. GetIdentity exposes the key field, and OnCreated
 * is the only work the constructor does.
 */
namespace ValriLia.Web.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    /// <summary>
    /// The 'ProductOrder' entity class.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class ProductOrder : Entity {

        /// <summary>
        /// The backing fields are written through the matching setters, so each change passes
        /// through validation and notification. A direct field assignment skips both.
        /// </summary>
        private string _authorName;

        private int _authPublishNum;

        /// <summary>
        /// The array is held by reference, and the getter returns that same array. Modifying its
        /// contents from outside changes the entity's data without any notification.
        /// </summary>
        private byte[] _data;

        private int _downNum;

        private Guid _fileID;

        private Guid _id;

        private int _integral;

        private Guid _orderCode;

        private string _orderKey;

        private DateTime _orderTime;

        private int _orderType;

        private int _price;

        private string _title;

        private string _userName;

        /// <summary>
        /// The Changing hooks see the proposed value before the store, and the Changed hooks run
        /// afterwards. Unimplemented partial methods do nothing.
        /// </summary>
        partial void OnAuthorNameChanging(string value);
        partial void OnAuthorNameChanged();
        partial void OnAuthPublishNumChanging(int value);
        partial void OnAuthPublishNumChanged();
        partial void OnDataChanging(byte[] value);
        partial void OnDataChanged();
        partial void OnDownNumChanging(int value);
        partial void OnDownNumChanged();
        partial void OnFileIDChanging(Guid value);
        partial void OnFileIDChanged();
        partial void OnIDChanging(Guid value);
        partial void OnIDChanged();
        partial void OnIntegralChanging(int value);
        partial void OnIntegralChanged();
        partial void OnOrderCodeChanging(Guid value);
        partial void OnOrderCodeChanged();
        partial void OnOrderKeyChanging(string value);
        partial void OnOrderKeyChanged();
        partial void OnOrderTimeChanging(DateTime value);
        partial void OnOrderTimeChanged();
        partial void OnOrderTypeChanging(int value);
        partial void OnOrderTypeChanged();
        partial void OnPriceChanging(int value);
        partial void OnPriceChanged();
        partial void OnTitleChanging(string value);
        partial void OnTitleChanged();
        partial void OnUserNameChanging(string value);
        partial void OnUserNameChanged();
        #region 可扩展性方法定义

        /// <summary>
        /// Called when this instance of <see cref="ProductOrder"/> is being created.
        /// </summary>
        partial void OnCreated();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductOrder"/> class.
        /// </summary>
        public ProductOrder() {
            // Only OnCreated runs, so Data starts null and ID starts Guid.Empty.
            this.OnCreated();
        }

        /// <summary>
        /// Gets or sets the 'AuthorName' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(256)]
        public string AuthorName {
            get {
                return this._authorName;
            }
            set {
                if ((this._authorName != value)) {
                    this.OnAuthorNameChanging(value);
                    this.RaiseDataMemberChanging("AuthorName");
                    // AuthorName is Required and limited to 256 characters. Null, empty,
                    // whitespace-only or longer text fails validation before the field is written.
                    this.ValidateProperty("AuthorName", value);
                    this._authorName = value;
                    this.RaiseDataMemberChanged("AuthorName");
                    this.OnAuthorNameChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'AuthPublishNum' value.
        /// </summary>
        [DataMember()]
        public int AuthPublishNum {
            get {
                return this._authPublishNum;
            }
            set {
                // No range attribute is declared, so any int value is accepted.
                if ((this._authPublishNum != value)) {
                    this.OnAuthPublishNumChanging(value);
                    this.RaiseDataMemberChanging("AuthPublishNum");
                    this.ValidateProperty("AuthPublishNum", value);
                    this._authPublishNum = value;
                    this.RaiseDataMemberChanged("AuthPublishNum");
                    this.OnAuthPublishNumChanged();
                }
            }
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
                // Arrays compare by reference. A new array with identical bytes counts as a
                // change, while reusing the same array instance is skipped even if its bytes
                // differ.
                if ((this._data != value)) {
                    this.OnDataChanging(value);
                    this.RaiseDataMemberChanging("Data");
                    // Required on a byte array rejects only null, so a zero-length array passes.
                    this.ValidateProperty("Data", value);
                    this._data = value;
                    this.RaiseDataMemberChanged("Data");
                    this.OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'DownNum' value.
        /// </summary>
        [DataMember()]
        public int DownNum {
            get {
                return this._downNum;
            }
            set {
                // DownNum is a plain int with no bounds declared.
                if ((this._downNum != value)) {
                    this.OnDownNumChanging(value);
                    this.RaiseDataMemberChanging("DownNum");
                    this.ValidateProperty("DownNum", value);
                    this._downNum = value;
                    this.RaiseDataMemberChanged("DownNum");
                    this.OnDownNumChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'FileID' value.
        /// </summary>
        [DataMember()]
        public Guid FileID {
            get {
                return this._fileID;
            }
            set {
                // FileID has no Required attribute, so Guid.Empty is an acceptable value.
                if ((this._fileID != value)) {
                    this.OnFileIDChanging(value);
                    this.RaiseDataMemberChanging("FileID");
                    this.ValidateProperty("FileID", value);
                    this._fileID = value;
                    this.RaiseDataMemberChanged("FileID");
                    this.OnFileIDChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'ID' value.
        /// </summary>
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [Key()]
        public Guid ID {
            get {
                return this._id;
            }
            // ID is the key and is not store-generated. It stays Guid.Empty until assigned, is
            // Editable(false) with AllowInitialValue, and raises only PropertyChanged.
            set {
                if ((this._id != value)) {
                    this.OnIDChanging(value);
                    this.ValidateProperty("ID", value);
                    this._id = value;
                    this.RaisePropertyChanged("ID");
                    this.OnIDChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Integral' value.
        /// </summary>
        [DataMember()]
        public int Integral {
            get {
                return this._integral;
            }
            set {
                // Unlike MoneyOrderTemp.Integral, this is a plain int. It cannot hold null and
                // defaults to 0.
                if ((this._integral != value)) {
                    this.OnIntegralChanging(value);
                    this.RaiseDataMemberChanging("Integral");
                    this.ValidateProperty("Integral", value);
                    this._integral = value;
                    this.RaiseDataMemberChanged("Integral");
                    this.OnIntegralChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'OrderCode' value.
        /// </summary>
        [DataMember()]
        public Guid OrderCode {
            get {
                return this._orderCode;
            }
            set {
                // OrderCode is a separate Guid from the key ID and is tracked as an ordinary data
                // member.
                if ((this._orderCode != value)) {
                    this.OnOrderCodeChanging(value);
                    this.RaiseDataMemberChanging("OrderCode");
                    this.ValidateProperty("OrderCode", value);
                    this._orderCode = value;
                    this.RaiseDataMemberChanged("OrderCode");
                    this.OnOrderCodeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'OrderKey' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(256)]
        public string OrderKey {
            get {
                return this._orderKey;
            }
            set {
                if ((this._orderKey != value)) {
                    this.OnOrderKeyChanging(value);
                    this.RaiseDataMemberChanging("OrderKey");
                    // OrderKey is Required with StringLength(256).
                    this.ValidateProperty("OrderKey", value);
                    this._orderKey = value;
                    this.RaiseDataMemberChanged("OrderKey");
                    this.OnOrderKeyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'OrderTime' value.
        /// </summary>
        [DataMember()]
        public DateTime OrderTime {
            get {
                return this._orderTime;
            }
            set {
                // DateTime comparison uses ticks only. OrderTime defaults to DateTime.MinValue
                // until it is set.
                if ((this._orderTime != value)) {
                    this.OnOrderTimeChanging(value);
                    this.RaiseDataMemberChanging("OrderTime");
                    this.ValidateProperty("OrderTime", value);
                    this._orderTime = value;
                    this.RaiseDataMemberChanged("OrderTime");
                    this.OnOrderTimeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'OrderType' value.
        /// </summary>
        [DataMember()]
        public int OrderType {
            get {
                return this._orderType;
            }
            set {
                // OrderType is an int with no range attribute. Any value passes the attribute
                // checks.
                if ((this._orderType != value)) {
                    this.OnOrderTypeChanging(value);
                    this.RaiseDataMemberChanging("OrderType");
                    this.ValidateProperty("OrderType", value);
                    this._orderType = value;
                    this.RaiseDataMemberChanged("OrderType");
                    this.OnOrderTypeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Price' value.
        /// </summary>
        [DataMember()]
        public int Price {
            get {
                return this._price;
            }
            set {
                // Price is a whole-number int, unlike the decimal MoneyNUM on MoneyOrderTemp.
                if ((this._price != value)) {
                    this.OnPriceChanging(value);
                    this.RaiseDataMemberChanging("Price");
                    this.ValidateProperty("Price", value);
                    this._price = value;
                    this.RaiseDataMemberChanged("Price");
                    this.OnPriceChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Title' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(20)]
        public string Title {
            get {
                return this._title;
            }
            set {
                if ((this._title != value)) {
                    this.OnTitleChanging(value);
                    this.RaiseDataMemberChanging("Title");
                    // Title allows only 20 characters here, compared with 50 on
                    // MoneyOrderTemp.Title, so a 21-character title fails validation.
                    this.ValidateProperty("Title", value);
                    this._title = value;
                    this.RaiseDataMemberChanged("Title");
                    this.OnTitleChanged();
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
                if ((this._userName != value)) {
                    this.OnUserNameChanging(value);
                    this.RaiseDataMemberChanging("UserName");
                    // UserName is Required with StringLength(256).
                    this.ValidateProperty("UserName", value);
                    this._userName = value;
                    this.RaiseDataMemberChanged("UserName");
                    this.OnUserNameChanged();
                }
            }
        }
        
        /// <summary>
        /// Returns the Guid key boxed as object. A freshly constructed order reports Guid.Empty.
        /// </summary>
        public override object GetIdentity() {
            return this._id;
        }
    }
}

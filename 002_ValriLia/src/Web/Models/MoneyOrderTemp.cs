/*
 * Client-side WCF RIA Services entity for one MoneyOrderTemp record, with sixteen private fields
 * behind sixteen data-contract properties and ID as the key that GetIdentity returns. Each non-key
 * setter does nothing when the new value compares equal to the stored one. Otherwise it calls the
 * Changing hook with the proposed value, notifies the base Entity, validates the value against the
 * property's attributes, stores it, notifies again and calls the Changed hook. The ID setter skips
 * the data-member notifications and raises only PropertyChanged. The partial hooks and OnCreated
 * let another part of this partial class add behaviour without editing these members.
 */
namespace ValriLia.Web.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    /// <summary>
    /// The 'MoneyOrderTemp' entity class.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class MoneyOrderTemp : Entity {

        /// <summary>
        /// The property setters write these fields only after validation and change notification.
        /// Assigning a field directly from elsewhere in the class bypasses both.
        /// </summary>
        private DateTime _createTime;

        private int _id;

        /// <summary>
        /// Nullable, so null is a distinct value from 0. The setter's lifted != counts null to 0 as
        /// a change and null to null as no change.
        /// </summary>
        private Nullable<int> _integral;

        /// <summary>
        /// Decimal equality ignores scale. Setting 1.00m over a stored 1.0m compares equal, so
        /// nothing is raised and the stored value keeps its scale of 1.0m.
        /// </summary>
        private decimal _moneyNUM;

        private string _operator;

        private int _orderDays;

        private bool _paid;

        private Nullable<DateTime> _paidTime;

        private string _payerOpenID;

        private string _payPanel;

        private string _resume;

        private string _title;

        private string _tradeno;

        private string _transaction_ID;

        private Guid _userID;

        private string _wxOrderID;

        /// <summary>
        /// Each Changing hook receives the proposed value while the old one is still in the field.
        /// Each Changed hook runs after the store and its notifications. A partial method with no
        /// implementing declaration does nothing when called.
        /// </summary>
        partial void OnCreateTimeChanging(DateTime value);
        partial void OnCreateTimeChanged();
        partial void OnIDChanging(int value);
        partial void OnIDChanged();
        partial void OnIntegralChanging(Nullable<int> value);
        partial void OnIntegralChanged();
        partial void OnMoneyNUMChanging(decimal value);
        partial void OnMoneyNUMChanged();
        partial void OnOperatorChanging(string value);
        partial void OnOperatorChanged();
        partial void OnOrderDaysChanging(int value);
        partial void OnOrderDaysChanged();
        partial void OnPaidChanging(bool value);
        partial void OnPaidChanged();
        partial void OnPaidTimeChanging(Nullable<DateTime> value);
        partial void OnPaidTimeChanged();
        partial void OnPayerOpenIDChanging(string value);
        partial void OnPayerOpenIDChanged();
        partial void OnPayPanelChanging(string value);
        partial void OnPayPanelChanged();
        partial void OnResumeChanging(string value);
        partial void OnResumeChanged();
        partial void OnTitleChanging(string value);
        partial void OnTitleChanged();
        partial void OntradenoChanging(string value);
        partial void OntradenoChanged();
        partial void OnTransaction_IDChanging(string value);
        partial void OnTransaction_IDChanged();
        partial void OnUserIDChanging(Guid value);
        partial void OnUserIDChanged();
        partial void OnWXOrderIDChanging(string value);
        partial void OnWXOrderIDChanged();
        #region 可扩展性方法定义

        /// <summary>
        /// Called when this instance of <see cref="MoneyOrderTemp"/> is being created.
        /// </summary>
        partial void OnCreated();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MoneyOrderTemp"/> class.
        /// </summary>
        public MoneyOrderTemp() {
            // Construction only invokes OnCreated. Every field keeps its default (0, null, false,
            // DateTime.MinValue or Guid.Empty) until it is set.
            this.OnCreated();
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
                // DateTime inequality compares ticks only. A value with the same ticks but a
                // different Kind is treated as equal and is not stored.
                if ((this._createTime != value)) {
                    this.OnCreateTimeChanging(value);
                    // The base Entity is told the member is about to change while the old value is
                    // still in place, so this call must stay before the assignment.
                    this.RaiseDataMemberChanging("CreateTime");
                    this.ValidateProperty("CreateTime", value);
                    this._createTime = value;
                    // The string literals passed to the notification and validation calls are the
                    // property name. Renaming the property means renaming these strings too.
                    this.RaiseDataMemberChanged("CreateTime");
                    this.OnCreateTimeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'ID' value.
        /// </summary>
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID {
            get {
                return this._id;
            }
            // ID is Editable(false) with AllowInitialValue, so only its initial value is meant to
            // be set. DatabaseGenerated Identity means the store produces it, and a new instance
            // holds 0 until a value is assigned. Unlike the other setters, this one raises no
            // RaiseDataMemberChanging/Changed pair, only RaisePropertyChanged after the store.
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
        public Nullable<int> Integral {
            get {
                return this._integral;
            }
            set {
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
        /// Gets or sets the 'MoneyNUM' value.
        /// </summary>
        [DataMember()]
        public decimal MoneyNUM {
            get {
                return this._moneyNUM;
            }
            set {
                if ((this._moneyNUM != value)) {
                    this.OnMoneyNUMChanging(value);
                    this.RaiseDataMemberChanging("MoneyNUM");
                    this.ValidateProperty("MoneyNUM", value);
                    this._moneyNUM = value;
                    this.RaiseDataMemberChanged("MoneyNUM");
                    this.OnMoneyNUMChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Operator' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string Operator {
            get {
                return this._operator;
            }
            set {
                // String != compares contents. An equal string from another instance causes no
                // change, while null and the empty string count as different values.
                if ((this._operator != value)) {
                    this.OnOperatorChanging(value);
                    this.RaiseDataMemberChanging("Operator");
                    // Operator is Required with StringLength(50). Null, empty or whitespace-only
                    // text, or text longer than 50 characters, fails validation here before the
                    // field is written.
                    this.ValidateProperty("Operator", value);
                    this._operator = value;
                    this.RaiseDataMemberChanged("Operator");
                    this.OnOperatorChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'OrderDays' value.
        /// </summary>
        [DataMember()]
        public int OrderDays {
            get {
                return this._orderDays;
            }
            set {
                // No range attribute is declared, so this class places no bound on OrderDays,
                // including negative values.
                if ((this._orderDays != value)) {
                    this.OnOrderDaysChanging(value);
                    this.RaiseDataMemberChanging("OrderDays");
                    this.ValidateProperty("OrderDays", value);
                    this._orderDays = value;
                    this.RaiseDataMemberChanged("OrderDays");
                    this.OnOrderDaysChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Paid' value.
        /// </summary>
        [DataMember()]
        public bool Paid {
            get {
                return this._paid;
            }
            set {
                // Paid and PaidTime are separate properties. Setting one here never changes the
                // other.
                if ((this._paid != value)) {
                    this.OnPaidChanging(value);
                    this.RaiseDataMemberChanging("Paid");
                    this.ValidateProperty("Paid", value);
                    this._paid = value;
                    this.RaiseDataMemberChanged("Paid");
                    this.OnPaidChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'PaidTime' value.
        /// </summary>
        [DataMember()]
        public Nullable<DateTime> PaidTime {
            get {
                return this._paidTime;
            }
            set {
                // Clearing PaidTime to null is a change from any date, and null to null raises
                // nothing.
                if ((this._paidTime != value)) {
                    this.OnPaidTimeChanging(value);
                    this.RaiseDataMemberChanging("PaidTime");
                    this.ValidateProperty("PaidTime", value);
                    this._paidTime = value;
                    this.RaiseDataMemberChanged("PaidTime");
                    this.OnPaidTimeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'PayerOpenID' value.
        /// </summary>
        [DataMember()]
        [StringLength(128)]
        public string PayerOpenID {
            get {
                return this._payerOpenID;
            }
            set {
                // PayerOpenID has StringLength(128) but no Required. Null and empty pass, and only
                // text longer than 128 characters fails.
                if ((this._payerOpenID != value)) {
                    this.OnPayerOpenIDChanging(value);
                    this.RaiseDataMemberChanging("PayerOpenID");
                    this.ValidateProperty("PayerOpenID", value);
                    this._payerOpenID = value;
                    this.RaiseDataMemberChanged("PayerOpenID");
                    this.OnPayerOpenIDChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'PayPanel' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(10)]
        public string PayPanel {
            get {
                return this._payPanel;
            }
            set {
                // PayPanel is Required with a StringLength of only 10. An 11-character value fails
                // validation.
                if ((this._payPanel != value)) {
                    this.OnPayPanelChanging(value);
                    this.RaiseDataMemberChanging("PayPanel");
                    this.ValidateProperty("PayPanel", value);
                    this._payPanel = value;
                    this.RaiseDataMemberChanged("PayPanel");
                    this.OnPayPanelChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Resume' value.
        /// </summary>
        [DataMember()]
        [StringLength(256)]
        public string Resume {
            get {
                return this._resume;
            }
            set {
                // Resume is optional and capped at 256 characters.
                if ((this._resume != value)) {
                    this.OnResumeChanging(value);
                    this.RaiseDataMemberChanging("Resume");
                    this.ValidateProperty("Resume", value);
                    this._resume = value;
                    this.RaiseDataMemberChanged("Resume");
                    this.OnResumeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Title' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string Title {
            get {
                return this._title;
            }
            set {
                // Title is Required with StringLength(50).
                if ((this._title != value)) {
                    this.OnTitleChanging(value);
                    this.RaiseDataMemberChanging("Title");
                    this.ValidateProperty("Title", value);
                    this._title = value;
                    this.RaiseDataMemberChanged("Title");
                    this.OnTitleChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'tradeno' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string tradeno {
            get {
                return this._tradeno;
            }
            set {
                // The lowercase property name is used verbatim in the notification strings and in
                // the OntradenoChanging/OntradenoChanged hook names. The field is Required with
                // StringLength(50).
                if ((this._tradeno != value)) {
                    this.OntradenoChanging(value);
                    this.RaiseDataMemberChanging("tradeno");
                    this.ValidateProperty("tradeno", value);
                    this._tradeno = value;
                    this.RaiseDataMemberChanged("tradeno");
                    this.OntradenoChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Transaction_ID' value.
        /// </summary>
        [DataMember()]
        [StringLength(50)]
        public string Transaction_ID {
            get {
                return this._transaction_ID;
            }
            set {
                // Transaction_ID is optional and limited to 50 characters.
                if ((this._transaction_ID != value)) {
                    this.OnTransaction_IDChanging(value);
                    this.RaiseDataMemberChanging("Transaction_ID");
                    this.ValidateProperty("Transaction_ID", value);
                    this._transaction_ID = value;
                    this.RaiseDataMemberChanged("Transaction_ID");
                    this.OnTransaction_IDChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'UserID' value.
        /// </summary>
        [DataMember()]
        public Guid UserID {
            get {
                return this._userID;
            }
            set {
                // Guid equality compares the full value. The default Guid.Empty stays in place
                // until a UserID is assigned.
                if ((this._userID != value)) {
                    this.OnUserIDChanging(value);
                    this.RaiseDataMemberChanging("UserID");
                    this.ValidateProperty("UserID", value);
                    this._userID = value;
                    this.RaiseDataMemberChanged("UserID");
                    this.OnUserIDChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'WXOrderID' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(50)]
        public string WXOrderID {
            get {
                return this._wxOrderID;
            }
            set {
                // WXOrderID is Required with StringLength(50), like tradeno.
                if ((this._wxOrderID != value)) {
                    this.OnWXOrderIDChanging(value);
                    this.RaiseDataMemberChanging("WXOrderID");
                    this.ValidateProperty("WXOrderID", value);
                    this._wxOrderID = value;
                    this.RaiseDataMemberChanged("WXOrderID");
                    this.OnWXOrderIDChanged();
                }
            }
        }

        /// <summary>
        /// Returns the key field boxed as object, matching the [Key] property ID. It reads the
        /// field directly, so no notification occurs, and a new instance reports 0.
        /// </summary>
        public override object GetIdentity() {
            return this._id;
        }
    }
}

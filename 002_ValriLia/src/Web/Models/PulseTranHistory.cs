/*
 * Client-side WCF RIA Services entity for a PulseTranHistory record keyed by the store-generated
 * int TransId, with nine data-contract properties. Each non-key setter does nothing when the value
 * compares equal. Otherwise it runs the Changing hook, notifies the base Entity, validates against
 * the declared attributes, writes the field, notifies again and runs the Changed hook. The TransId
 * setter raises only PropertyChanged, and GetIdentity returns that key.
 */
namespace ValriLia.Web.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;
    using System.ServiceModel.DomainServices.Client;
    using System.Xml.Serialization;


    /// <summary>
    /// The 'PulseTranHistory' entity class.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class PulseTranHistory : Entity {

        /// <summary>
        /// The setters below write these fields only after their checks and notifications. Direct
        /// assignment elsewhere in the class skips both.
        /// </summary>
        private int _code;

        private string _fromUser;

        private string _operater;

        private string _opTargetorIP;

        private int _pulseNum;

        private string _resume;

        private string _toUser;

        private int _transId;

        private DateTime _transTime;

        /// <summary>
        /// The Changing hooks receive the proposed value before storage, and the Changed hooks run
        /// after it. A partial method left without an implementation does nothing.
        /// </summary>
        partial void OnCodeChanging(int value);
        partial void OnCodeChanged();
        partial void OnFromUserChanging(string value);
        partial void OnFromUserChanged();
        partial void OnOperaterChanging(string value);
        partial void OnOperaterChanged();
        partial void OnOpTargetorIPChanging(string value);
        partial void OnOpTargetorIPChanged();
        partial void OnPulseNumChanging(int value);
        partial void OnPulseNumChanged();
        partial void OnResumeChanging(string value);
        partial void OnResumeChanged();
        partial void OnToUserChanging(string value);
        partial void OnToUserChanged();
        partial void OnTransIdChanging(int value);
        partial void OnTransIdChanged();
        partial void OnTransTimeChanging(DateTime value);
        partial void OnTransTimeChanged();
        #region 可扩展性方法定义

        /// <summary>
        /// Called when this instance of <see cref="PulseTranHistory"/> is being created.
        /// </summary>
        partial void OnCreated();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PulseTranHistory"/> class.
        /// </summary>
        public PulseTranHistory() {
            // Only OnCreated runs, so TransId starts at 0 and the strings start null.
            this.OnCreated();
        }

        /// <summary>
        /// Gets or sets the 'Code' value.
        /// </summary>
        [DataMember()]
        public int Code {
            get {
                return this._code;
            }
            set {
                // Code is not the key. It is an ordinary int data member with no bounds declared.
                if ((this._code != value)) {
                    this.OnCodeChanging(value);
                    this.RaiseDataMemberChanging("Code");
                    this.ValidateProperty("Code", value);
                    this._code = value;
                    this.RaiseDataMemberChanged("Code");
                    this.OnCodeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'FromUser' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(256)]
        public string FromUser {
            get {
                return this._fromUser;
            }
            set {
                if ((this._fromUser != value)) {
                    this.OnFromUserChanging(value);
                    this.RaiseDataMemberChanging("FromUser");
                    // FromUser is Required with StringLength(256). Null, empty, whitespace-only or
                    // longer text fails before the field is written.
                    this.ValidateProperty("FromUser", value);
                    this._fromUser = value;
                    this.RaiseDataMemberChanged("FromUser");
                    this.OnFromUserChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Operater' value.
        /// </summary>
        [DataMember()]
        [StringLength(256)]
        public string Operater {
            get {
                return this._operater;
            }
            set {
                // Operater is optional and capped at 256 characters.
                if ((this._operater != value)) {
                    this.OnOperaterChanging(value);
                    this.RaiseDataMemberChanging("Operater");
                    this.ValidateProperty("Operater", value);
                    this._operater = value;
                    this.RaiseDataMemberChanged("Operater");
                    this.OnOperaterChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'OpTargetorIP' value.
        /// </summary>
        [DataMember()]
        [StringLength(256)]
        public string OpTargetorIP {
            get {
                return this._opTargetorIP;
            }
            set {
                // Only the 256-character limit is declared, so OpTargetorIP text is not checked
                // for any format.
                if ((this._opTargetorIP != value)) {
                    this.OnOpTargetorIPChanging(value);
                    this.RaiseDataMemberChanging("OpTargetorIP");
                    this.ValidateProperty("OpTargetorIP", value);
                    this._opTargetorIP = value;
                    this.RaiseDataMemberChanged("OpTargetorIP");
                    this.OnOpTargetorIPChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'PulseNum' value.
        /// </summary>
        [DataMember()]
        public int PulseNum {
            get {
                return this._pulseNum;
            }
            set {
                // No range attribute is declared, so PulseNum may be zero or negative as far as
                // this class is concerned.
                if ((this._pulseNum != value)) {
                    this.OnPulseNumChanging(value);
                    this.RaiseDataMemberChanging("PulseNum");
                    this.ValidateProperty("PulseNum", value);
                    this._pulseNum = value;
                    this.RaiseDataMemberChanged("PulseNum");
                    this.OnPulseNumChanged();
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
                // Resume is optional and limited to 256 characters.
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
        /// Gets or sets the 'ToUser' value.
        /// </summary>
        [DataMember()]
        [Required()]
        [StringLength(256)]
        public string ToUser {
            get {
                return this._toUser;
            }
            set {
                if ((this._toUser != value)) {
                    this.OnToUserChanging(value);
                    this.RaiseDataMemberChanging("ToUser");
                    // ToUser is Required with StringLength(256). It is validated independently of
                    // FromUser, so the same value in both passes.
                    this.ValidateProperty("ToUser", value);
                    this._toUser = value;
                    this.RaiseDataMemberChanged("ToUser");
                    this.OnToUserChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'TransId' value.
        /// </summary>
        [DataMember()]
        [Editable(false, AllowInitialValue=true)]
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int TransId {
            get {
                return this._transId;
            }
            // TransId is the key, is generated by the store and is Editable(false) with
            // AllowInitialValue. Its setter skips the data-member notifications and raises only
            // PropertyChanged.
            set {
                if ((this._transId != value)) {
                    this.OnTransIdChanging(value);
                    this.ValidateProperty("TransId", value);
                    this._transId = value;
                    this.RaisePropertyChanged("TransId");
                    this.OnTransIdChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'TransTime' value.
        /// </summary>
        [DataMember()]
        public DateTime TransTime {
            get {
                return this._transTime;
            }
            set {
                // DateTime equality ignores Kind. Assigning the same ticks with a different Kind
                // raises nothing.
                if ((this._transTime != value)) {
                    this.OnTransTimeChanging(value);
                    this.RaiseDataMemberChanging("TransTime");
                    this.ValidateProperty("TransTime", value);
                    this._transTime = value;
                    this.RaiseDataMemberChanged("TransTime");
                    this.OnTransTimeChanged();
                }
            }
        }
        
        /// <summary>
        /// Returns the int key boxed as object. A new record reports 0 until TransId is assigned.
        /// </summary>
        public override object GetIdentity() {
            return this._transId;
        }
    }
}

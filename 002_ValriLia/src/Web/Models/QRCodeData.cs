/*
 * Holds the client-side copy of one QR code record: its content text, title, a CodeGuid string,
 * style and type numbers, foreground and background colour channels, an ICO string with a corner
 * mode, the owning UserID, and create and edit times. Every DataMember setter except ID follows
 * the same steps: return early if the value is unchanged, call the Changing hook, record the
 * pending edit, validate, store, report the change, then call the Changed hook. The ID key only
 * validates, stores and raises a plain property-changed notification. QRCodeDetails lists the
 * QRCodeDetail rows whose QRCodeID equals this ID, and its attach and detach callbacks keep each
 * row's QRCodeData reference matched to its membership.
 */
using System;
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ValriLia.Web.Models
{
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class QRCodeData : Entity
    {
        /// <summary>
        /// _backBlue, _backGreen and _backRed hold the background colour channels as plain ints. No
        /// annotation on their properties bounds them, so a value such as 300 or -1 passes the
        /// setter and is stored as given.
        /// </summary>
        private int _backBlue;

        private int _backGreen;

        private int _backRed;

        /// <summary>
        /// Although named like a Guid, _codeGuid is a string. Its property requires a value and
        /// limits it to 256 characters.
        /// </summary>
        private string _codeGuid;

        /// <summary>
        /// _codeStyle and _type are plain ints with no annotations, so any int value is accepted by
        /// their setters.
        /// </summary>
        private int _codeStyle;

        /// <summary>
        /// DateTime is a value type, so _createTime and _editTime start at DateTime.MinValue on a
        /// new instance until they are assigned.
        /// </summary>
        private DateTime _createTime;

        private DateTime _editTime;

        /// <summary>
        /// _foreBlue, _foreGreen and _foreRed hold the foreground channels and are stored and
        /// checked exactly like the background ones, with no range limit.
        /// </summary>
        private int _foreBlue;

        private int _foreGreen;

        private int _foreRed;

        /// <summary>
        /// _ico is a string of at most 256 characters. Unlike Title and CodeGuid it carries no
        /// Required attribute, so it may stay null.
        /// </summary>
        private string _ico;

        /// <summary>
        /// _icoCornerMode is an int with no annotation that limits its values.
        /// </summary>
        private int _icoCornerMode;

        /// <summary>
        /// _id stays 0 on a new instance until a key is assigned, and GetIdentity returns it
        /// unchanged.
        /// </summary>
        private int _id;

        /// <summary>
        /// _qrCodeDetails stays null until the QRCodeDetails getter first runs. That getter then
        /// builds one EntityCollection and keeps it for the life of this instance.
        /// </summary>
        private EntityCollection<QRCodeDetail> _qrCodeDetails;

        /// <summary>
        /// _qrContent holds the required content text. Its property has a Required check but,
        /// unlike Title and CodeGuid, no length limit.
        /// </summary>
        private string _qrContent;

        private string _title;

        private int _type;

        /// <summary>
        /// _userID is a value-type Guid, so it can never be null, and its property has no
        /// annotations to validate.
        /// </summary>
        private Guid _userID;

        #region 可扩展性方法定义

        /// <summary>
        /// 定义 OnCreated 方法。
        /// </summary>
        partial void OnCreated();

        /// <summary>
        /// 定义 OnBackBlueChanging 方法。
        /// </summary>
        partial void OnBackBlueChanging(int value);

        /// <summary>
        /// 定义 OnBackBlueChanged 方法。
        /// </summary>
        partial void OnBackBlueChanged();

        /// <summary>
        /// 定义 OnBackGreenChanging 方法。
        /// </summary>
        partial void OnBackGreenChanging(int value);

        /// <summary>
        /// 定义 OnBackGreenChanged 方法。
        /// </summary>
        partial void OnBackGreenChanged();

        /// <summary>
        /// 定义 OnBackRedChanging 方法。
        /// </summary>
        partial void OnBackRedChanging(int value);

        /// <summary>
        /// 定义 OnBackRedChanged 方法。
        /// </summary>
        partial void OnBackRedChanged();

        /// <summary>
        /// 定义 OnCodeGuidChanging 方法。
        /// </summary>
        partial void OnCodeGuidChanging(string value);

        /// <summary>
        /// 定义 OnCodeGuidChanged 方法。
        /// </summary>
        partial void OnCodeGuidChanged();

        /// <summary>
        /// 定义 OnCodeStyleChanging 方法。
        /// </summary>
        partial void OnCodeStyleChanging(int value);

        /// <summary>
        /// 定义 OnCodeStyleChanged 方法。
        /// </summary>
        partial void OnCodeStyleChanged();

        /// <summary>
        /// 定义 OnCreateTimeChanging 方法。
        /// </summary>
        partial void OnCreateTimeChanging(DateTime value);

        /// <summary>
        /// 定义 OnCreateTimeChanged 方法。
        /// </summary>
        partial void OnCreateTimeChanged();

        /// <summary>
        /// 定义 OnEditTimeChanging 方法。
        /// </summary>
        partial void OnEditTimeChanging(DateTime value);

        /// <summary>
        /// 定义 OnEditTimeChanged 方法。
        /// </summary>
        partial void OnEditTimeChanged();

        /// <summary>
        /// 定义 OnForeBlueChanging 方法。
        /// </summary>
        partial void OnForeBlueChanging(int value);

        /// <summary>
        /// 定义 OnForeBlueChanged 方法。
        /// </summary>
        partial void OnForeBlueChanged();

        /// <summary>
        /// 定义 OnForeGreenChanging 方法。
        /// </summary>
        partial void OnForeGreenChanging(int value);

        /// <summary>
        /// 定义 OnForeGreenChanged 方法。
        /// </summary>
        partial void OnForeGreenChanged();

        /// <summary>
        /// 定义 OnForeRedChanging 方法。
        /// </summary>
        partial void OnForeRedChanging(int value);

        /// <summary>
        /// 定义 OnForeRedChanged 方法。
        /// </summary>
        partial void OnForeRedChanged();

        /// <summary>
        /// 定义 OnICOChanging 方法。
        /// </summary>
        partial void OnICOChanging(string value);

        /// <summary>
        /// 定义 OnICOChanged 方法。
        /// </summary>
        partial void OnICOChanged();

        /// <summary>
        /// 定义 OnICOCornerModeChanging 方法。
        /// </summary>
        partial void OnICOCornerModeChanging(int value);

        /// <summary>
        /// 定义 OnICOCornerModeChanged 方法。
        /// </summary>
        partial void OnICOCornerModeChanged();

        /// <summary>
        /// 定义 OnIDChanging 方法。
        /// </summary>
        partial void OnIDChanging(int value);

        /// <summary>
        /// 定义 OnIDChanged 方法。
        /// </summary>
        partial void OnIDChanged();

        /// <summary>
        /// 定义 OnQRContentChanging 方法。
        /// </summary>
        partial void OnQRContentChanging(string value);

        /// <summary>
        /// 定义 OnQRContentChanged 方法。
        /// </summary>
        partial void OnQRContentChanged();

        /// <summary>
        /// 定义 OnTitleChanging 方法。
        /// </summary>
        partial void OnTitleChanging(string value);

        /// <summary>
        /// 定义 OnTitleChanged 方法。
        /// </summary>
        partial void OnTitleChanged();

        /// <summary>
        /// 定义 OnTypeChanging 方法。
        /// </summary>
        partial void OnTypeChanging(int value);

        /// <summary>
        /// 定义 OnTypeChanged 方法。
        /// </summary>
        partial void OnTypeChanged();

        /// <summary>
        /// 定义 OnUserIDChanging 方法。
        /// </summary>
        partial void OnUserIDChanging(Guid value);

        /// <summary>
        /// 定义 OnUserIDChanged 方法。
        /// </summary>
        partial void OnUserIDChanged();
        #endregion

        /// <summary>
        /// Runs the OnCreated hook once for each new instance. When no other part of this partial
        /// class gives the hook a body, the call does nothing.
        /// </summary>
        public QRCodeData()
        {
            this.OnCreated();
        }
        /// <summary>
        /// The setter order shown here is shared by the other DataMember properties.
        /// OnBackBlueChanging sees the new value before anything is stored, and
        /// RaiseDataMemberChanging records the pending edit before ValidateProperty checks the
        /// value against the annotations. Because the field is written only after validation, a
        /// failed check that throws leaves the old value in place. RaiseDataMemberChanged then
        /// reports the new value, and OnBackBlueChanged runs last.
        /// </summary>
        [DataMember()]
        public int BackBlue
        {
            get
            {
                return this._backBlue;
            }
            set
            {
                // This early return means that assigning the current value records nothing. For
                // example, if BackBlue is 255 and 255 is assigned again, the comparison is false
                // and none of the hooks or notifications below run.
                if ((this._backBlue != value))
                {
                    this.OnBackBlueChanging(value);
                    this.RaiseDataMemberChanging("BackBlue");
                    this.ValidateProperty("BackBlue", value);
                    this._backBlue = value;
                    this.RaiseDataMemberChanged("BackBlue");
                    this.OnBackBlueChanged();
                }
            }
        }
        
        /// <summary>
        /// Uses the same sequence as BackBlue for the green background channel, with no range
        /// check.
        /// </summary>
        [DataMember()]
        public int BackGreen
        {
            get
            {
                return this._backGreen;
            }
            set
            {
                if ((this._backGreen != value))
                {
                    this.OnBackGreenChanging(value);
                    this.RaiseDataMemberChanging("BackGreen");
                    this.ValidateProperty("BackGreen", value);
                    this._backGreen = value;
                    this.RaiseDataMemberChanged("BackGreen");
                    this.OnBackGreenChanged();
                }
            }
        }
        
        [DataMember()]
        public int BackRed
        {
            get
            {
                return this._backRed;
            }
            set
            {
                if ((this._backRed != value))
                {
                    this.OnBackRedChanging(value);
                    this.RaiseDataMemberChanging("BackRed");
                    this.ValidateProperty("BackRed", value);
                    this._backRed = value;
                    this.RaiseDataMemberChanged("BackRed");
                    this.OnBackRedChanged();
                }
            }
        }
        
        /// <summary>
        /// CodeGuid is Required and limited to 256 characters. ValidateProperty applies both rules
        /// to the incoming value before the field changes, so null or a 300-character string fails
        /// the check.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        [StringLengthAttribute(256)]
        public string CodeGuid
        {
            get
            {
                return this._codeGuid;
            }
            set
            {
                // String != compares contents, not instances. Assigning a different string object
                // with the same characters is therefore treated as no change.
                if ((this._codeGuid != value))
                {
                    this.OnCodeGuidChanging(value);
                    this.RaiseDataMemberChanging("CodeGuid");
                    this.ValidateProperty("CodeGuid", value);
                    this._codeGuid = value;
                    this.RaiseDataMemberChanged("CodeGuid");
                    this.OnCodeGuidChanged();
                }
            }
        }
        
        [DataMember()]
        public int CodeStyle
        {
            get
            {
                return this._codeStyle;
            }
            set
            {
                if ((this._codeStyle != value))
                {
                    this.OnCodeStyleChanging(value);
                    this.RaiseDataMemberChanging("CodeStyle");
                    this.ValidateProperty("CodeStyle", value);
                    this._codeStyle = value;
                    this.RaiseDataMemberChanged("CodeStyle");
                    this.OnCodeStyleChanged();
                }
            }
        }
        
        /// <summary>
        /// DateTime != compares ticks only. Two times that differ only in their Kind count as
        /// equal, so assigning one of them raises nothing.
        /// </summary>
        [DataMember()]
        public DateTime CreateTime
        {
            get
            {
                return this._createTime;
            }
            set
            {
                if ((this._createTime != value))
                {
                    this.OnCreateTimeChanging(value);
                    this.RaiseDataMemberChanging("CreateTime");
                    this.ValidateProperty("CreateTime", value);
                    this._createTime = value;
                    this.RaiseDataMemberChanged("CreateTime");
                    this.OnCreateTimeChanged();
                }
            }
        }
        
        [DataMember()]
        public DateTime EditTime
        {
            get
            {
                return this._editTime;
            }
            set
            {
                if ((this._editTime != value))
                {
                    this.OnEditTimeChanging(value);
                    this.RaiseDataMemberChanging("EditTime");
                    this.ValidateProperty("EditTime", value);
                    this._editTime = value;
                    this.RaiseDataMemberChanged("EditTime");
                    this.OnEditTimeChanged();
                }
            }
        }
        
        /// <summary>
        /// Uses the same sequence as BackBlue, applied to the blue foreground channel.
        /// </summary>
        [DataMember()]
        public int ForeBlue
        {
            get
            {
                return this._foreBlue;
            }
            set
            {
                if ((this._foreBlue != value))
                {
                    this.OnForeBlueChanging(value);
                    this.RaiseDataMemberChanging("ForeBlue");
                    this.ValidateProperty("ForeBlue", value);
                    this._foreBlue = value;
                    this.RaiseDataMemberChanged("ForeBlue");
                    this.OnForeBlueChanged();
                }
            }
        }
        
        [DataMember()]
        public int ForeGreen
        {
            get
            {
                return this._foreGreen;
            }
            set
            {
                if ((this._foreGreen != value))
                {
                    this.OnForeGreenChanging(value);
                    this.RaiseDataMemberChanging("ForeGreen");
                    this.ValidateProperty("ForeGreen", value);
                    this._foreGreen = value;
                    this.RaiseDataMemberChanged("ForeGreen");
                    this.OnForeGreenChanged();
                }
            }
        }
        
        [DataMember()]
        public int ForeRed
        {
            get
            {
                return this._foreRed;
            }
            set
            {
                if ((this._foreRed != value))
                {
                    this.OnForeRedChanging(value);
                    this.RaiseDataMemberChanging("ForeRed");
                    this.ValidateProperty("ForeRed", value);
                    this._foreRed = value;
                    this.RaiseDataMemberChanged("ForeRed");
                    this.OnForeRedChanged();
                }
            }
        }
        
        /// <summary>
        /// ICO has a 256-character limit but no Required attribute. Null passes validation, while a
        /// 257-character string does not.
        /// </summary>
        [DataMember()]
        [StringLengthAttribute(256)]
        public string ICO
        {
            get
            {
                return this._ico;
            }
            set
            {
                if ((this._ico != value))
                {
                    this.OnICOChanging(value);
                    this.RaiseDataMemberChanging("ICO");
                    this.ValidateProperty("ICO", value);
                    this._ico = value;
                    this.RaiseDataMemberChanged("ICO");
                    this.OnICOChanged();
                }
            }
        }
        
        /// <summary>
        /// ICOCornerMode is an unannotated int, so ValidateProperty has no attribute rule to apply
        /// to it.
        /// </summary>
        [DataMember()]
        public int ICOCornerMode
        {
            get
            {
                return this._icoCornerMode;
            }
            set
            {
                if ((this._icoCornerMode != value))
                {
                    this.OnICOCornerModeChanging(value);
                    this.RaiseDataMemberChanging("ICOCornerMode");
                    this.ValidateProperty("ICOCornerMode", value);
                    this._icoCornerMode = value;
                    this.RaiseDataMemberChanged("ICOCornerMode");
                    this.OnICOCornerModeChanged();
                }
            }
        }
        
        /// <summary>
        /// ID is the entity key, which the store generates as an identity. It is marked editable
        /// only as an initial value, so it may be set on a new entity but not edited afterwards.
        /// </summary>
        [KeyAttribute()]
        [DataMember()]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        [EditableAttribute(false, AllowInitialValue=true)]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                // Unlike the other setters, this one skips RaiseDataMemberChanging and
                // RaiseDataMemberChanged and raises only RaisePropertyChanged. Listeners hear
                // about the new key, but the key does not go through the pending-edit step the
                // data members use.
                if ((this._id != value))
                {
                    this.OnIDChanging(value);
                    this.ValidateProperty("ID", value);
                    this._id = value;
                    this.RaisePropertyChanged("ID");
                    this.OnIDChanged();
                }
            }
        }
        
        /// <summary>
        /// QRCodeDetails is excluded from XML serialization. It is described by the
        /// QRCodeData_QRCodeDetail association, which pairs this ID with each detail's QRCodeID.
        /// </summary>
        [XmlIgnore()]
        [AssociationAttribute("QRCodeData_QRCodeDetail", "ID", "QRCodeID")]
        public EntityCollection<QRCodeDetail> QRCodeDetails
        {
            get
            {
                // The collection is built lazily on first read. FilterQRCodeDetails decides which
                // loaded details belong to it, while AttachQRCodeDetails and DetachQRCodeDetails
                // run when a detail is added to or removed from it.
                if ((this._qrCodeDetails == null))
                {
                    this._qrCodeDetails = new EntityCollection<QRCodeDetail>(this, "QRCodeDetails", this.FilterQRCodeDetails, this.AttachQRCodeDetails, this.DetachQRCodeDetails);
                }
                return this._qrCodeDetails;
            }
        }
        
        /// <summary>
        /// QRContent is Required but has no StringLength attribute, so only a missing value fails
        /// validation.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        public string QRContent
        {
            get
            {
                return this._qrContent;
            }
            set
            {
                if ((this._qrContent != value))
                {
                    this.OnQRContentChanging(value);
                    this.RaiseDataMemberChanging("QRContent");
                    this.ValidateProperty("QRContent", value);
                    this._qrContent = value;
                    this.RaiseDataMemberChanged("QRContent");
                    this.OnQRContentChanged();
                }
            }
        }
        
        /// <summary>
        /// Title is both Required and limited to 256 characters, the same rules as CodeGuid.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        [StringLengthAttribute(256)]
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                if ((this._title != value))
                {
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
        /// Type is an unannotated int.
        /// </summary>
        [DataMember()]
        public int Type
        {
            get
            {
                return this._type;
            }
            set
            {
                if ((this._type != value))
                {
                    this.OnTypeChanging(value);
                    this.RaiseDataMemberChanging("Type");
                    this.ValidateProperty("Type", value);
                    this._type = value;
                    this.RaiseDataMemberChanged("Type");
                    this.OnTypeChanged();
                }
            }
        }
        
        /// <summary>
        /// UserID is an unannotated Guid.
        /// </summary>
        [DataMember()]
        public Guid UserID
        {
            get
            {
                return this._userID;
            }
            set
            {
                // Guid != compares the full value, so assigning an equal Guid changes nothing and
                // raises nothing.
                if ((this._userID != value))
                {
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
        /// The collection calls this when a detail is added to QRCodeDetails. Setting the detail's
        /// QRCodeData makes that setter copy this ID into the detail's QRCodeID, so
        /// FilterQRCodeDetails then matches it. For example, adding a detail to the record with ID
        /// 7 leaves the detail with QRCodeID 7.
        /// </summary>
        private void AttachQRCodeDetails(QRCodeDetail entity)
        {
            entity.QRCodeData = this;
        }
        
        /// <summary>
        /// The collection calls this when a detail is removed. Assigning null runs the detail's
        /// QRCodeData setter, which resets its QRCodeID to 0, so the filter stops matching unless
        /// this record's own ID is also 0.
        /// </summary>
        private void DetachQRCodeDetails(QRCodeDetail entity)
        {
            entity.QRCodeData = null;
        }
        
        /// <summary>
        /// Membership test for QRCodeDetails: a detail belongs here exactly when its QRCodeID
        /// equals this record's current ID.
        /// </summary>
        private bool FilterQRCodeDetails(QRCodeDetail entity)
        {
            return (entity.QRCodeID == this.ID);
        }

        /// <summary>
        /// Returns the int key boxed as an object, which the client entity container uses as this
        /// record's identity.
        /// </summary>
        public override object GetIdentity()
        {
            return _id;
        }
    }
}

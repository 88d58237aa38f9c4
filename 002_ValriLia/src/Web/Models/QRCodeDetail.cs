/*
 * Represents one child row of a QR code record on the client: a title, a required content string,
 * a type number, its own ID, and the QRCodeID that points at the parent QRCodeData. The scalar
 * setters follow the same steps as QRCodeData: return early, hook, record, validate, store,
 * report, hook. ID is the exception and raises only a plain property-changed notification. The
 * QRCodeData reference and the QRCodeID key are kept together. Assigning the reference rewrites
 * QRCodeID and moves this row between parents' QRCodeDetails collections, and the parent's attach
 * and detach callbacks assign back into that same setter.
 */
using System.Collections.Generic;
using System.ServiceModel.DomainServices.Client;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace ValriLia.Web.Models
{
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed partial class QRCodeDetail : Entity
    {
        private string _detailContent;

        private int _detailType;

        private int _id;

        /// <summary>
        /// _qrCodeData is created on the first read of QRCodeData. It then finds the parent through
        /// FilterQRCodeData, by matching the parent's ID with this row's QRCodeID.
        /// </summary>
        private EntityRef<QRCodeData> _qrCodeData;

        private int _qrCodeID;

        private string _title;

        #region 可扩展性方法定义

        /// <summary>
        /// 定义 OnCreated 方法。
        /// </summary>
        partial void OnCreated();

        /// <summary>
        /// 定义 OnDetailContentChanging 方法。
        /// </summary>
        partial void OnDetailContentChanging(string value);

        /// <summary>
        /// 定义 OnDetailContentChanged 方法。
        /// </summary>
        partial void OnDetailContentChanged();

        /// <summary>
        /// 定义 OnDetailTypeChanging 方法。
        /// </summary>
        partial void OnDetailTypeChanging(int value);

        /// <summary>
        /// 定义 OnDetailTypeChanged 方法。
        /// </summary>
        partial void OnDetailTypeChanged();

        /// <summary>
        /// 定义 OnIDChanging 方法。
        /// </summary>
        partial void OnIDChanging(int value);

        /// <summary>
        /// 定义 OnIDChanged 方法。
        /// </summary>
        partial void OnIDChanged();

        /// <summary>
        /// 定义 OnQRCodeIDChanging 方法。
        /// </summary>
        partial void OnQRCodeIDChanging(int value);

        /// <summary>
        /// 定义 OnQRCodeIDChanged 方法。
        /// </summary>
        partial void OnQRCodeIDChanged();

        /// <summary>
        /// 定义 OnTitleChanging 方法。
        /// </summary>
        partial void OnTitleChanging(string value);

        /// <summary>
        /// 定义 OnTitleChanged 方法。
        /// </summary>
        partial void OnTitleChanged();
        #endregion

        /// <summary>
        /// Runs the OnCreated hook for each new instance. When no other part of this partial class
        /// gives the hook a body, the call does nothing.
        /// </summary>
        public QRCodeDetail()
        {
            this.OnCreated();
        }
        /// <summary>
        /// DetailContent is Required with no length limit, while Title further down is limited to
        /// 256 characters but not required.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        public string DetailContent
        {
            get
            {
                return this._detailContent;
            }
            set
            {
                if ((this._detailContent != value))
                {
                    this.OnDetailContentChanging(value);
                    this.RaiseDataMemberChanging("DetailContent");
                    this.ValidateProperty("DetailContent", value);
                    this._detailContent = value;
                    this.RaiseDataMemberChanged("DetailContent");
                    this.OnDetailContentChanged();
                }
            }
        }
        
        [DataMember()]
        public int DetailType
        {
            get
            {
                return this._detailType;
            }
            set
            {
                if ((this._detailType != value))
                {
                    this.OnDetailTypeChanging(value);
                    this.RaiseDataMemberChanging("DetailType");
                    this.ValidateProperty("DetailType", value);
                    this._detailType = value;
                    this.RaiseDataMemberChanged("DetailType");
                    this.OnDetailTypeChanged();
                }
            }
        }
        
        /// <summary>
        /// ID is the key and is editable only as an initial value. Unlike QRCodeData.ID it has no
        /// DatabaseGenerated attribute, and its setter raises only RaisePropertyChanged.
        /// </summary>
        [KeyAttribute()]
        [DataMember()]
        [EditableAttribute(false, AllowInitialValue=true)]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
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
        /// QRCodeData is the foreign-key side of the QRCodeData_QRCodeDetail association, matching
        /// this row's QRCodeID to the parent's ID. It is excluded from XML serialization.
        /// </summary>
        [XmlIgnore()]
        [AssociationAttribute("QRCodeData_QRCodeDetail", "QRCodeID", "ID", IsForeignKey=true)]
        public QRCodeData QRCodeData
        {
            get
            {
                if ((this._qrCodeData == null))
                {
                    this._qrCodeData = new EntityRef<QRCodeData>(this, "QRCodeData", this.FilterQRCodeData);
                }
                return this._qrCodeData.Entity;
            }
            set
            {
                // This read goes through the getter, which builds the EntityRef if needed, so
                // _qrCodeData is not null in the steps below.
                QRCodeData previous = this.QRCodeData;
                if ((previous != value))
                {
                    this.ValidateProperty("QRCodeData", value);
                    if ((previous != null))
                    {
                        // The reference is cleared before Remove because Remove calls the old
                        // parent's DetachQRCodeDetails, which assigns null back to this property.
                        // With the reference already null, that nested call sees no change and
                        // returns at once.
                        this._qrCodeData.Entity = null;
                        previous.QRCodeDetails.Remove(this);
                    }
                    if ((value != null))
                    {
                        // The parent's key is copied before the reference is stored, so the
                        // parent's filter matches this row once it is added. For example, moving
                        // the row to a parent with ID 9 sets QRCodeID to 9, and assigning null
                        // sets it to 0.
                        this.QRCodeID = value.ID;
                    }
                    else
                    {
                        this.QRCodeID = default(int);
                    }
                    // The reference is stored before Add because Add calls the new parent's
                    // AttachQRCodeDetails, which assigns that parent back here. The nested call
                    // then stops at the previous != value check.
                    this._qrCodeData.Entity = value;
                    if ((value != null))
                    {
                        value.QRCodeDetails.Add(this);
                    }
                    this.RaisePropertyChanged("QRCodeData");
                }
            }
        }
        
        /// <summary>
        /// QRCodeID can also be assigned directly. That changes only the key; the QRCodeData
        /// reference is not rewritten here and is later resolved through FilterQRCodeData.
        /// </summary>
        [DataMember()]
        public int QRCodeID
        {
            get
            {
                return this._qrCodeID;
            }
            set
            {
                if ((this._qrCodeID != value))
                {
                    this.OnQRCodeIDChanging(value);
                    this.RaiseDataMemberChanging("QRCodeID");
                    this.ValidateProperty("QRCodeID", value);
                    this._qrCodeID = value;
                    this.RaiseDataMemberChanged("QRCodeID");
                    this.OnQRCodeIDChanged();
                }
            }
        }
        
        [DataMember()]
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
        /// The EntityRef uses this to pick the parent: the candidate whose ID equals this row's
        /// current QRCodeID.
        /// </summary>
        private bool FilterQRCodeData(QRCodeData entity)
        {
            return (entity.ID == this.QRCodeID);
        }

        /// <summary>
        /// Returns this row's own int ID as its identity, not QRCodeID.
        /// </summary>
        public override object GetIdentity()
        {
            return _id;
        }
    }
}

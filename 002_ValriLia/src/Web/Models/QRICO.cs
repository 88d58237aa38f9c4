/*
 * Holds one client-side record that pairs an ICO file name with an owning UserID under an int ID
 * key. The ICOFileName and UserID setters skip unchanged values, then run the Changing hook,
 * record the pending edit, validate, store, report the change and run the Changed hook. The ID
 * setter validates and stores but raises only a plain property-changed notification.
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
    public sealed partial class QRICO : Entity
    {
        private string _icoFileName;

        private int _id;

        private Guid _userID;

        #region 可扩展性方法定义

        /// <summary>
        /// 定义 OnCreated 方法。
        /// </summary>
        partial void OnCreated();

        /// <summary>
        /// 定义 OnICOFileNameChanging 方法。
        /// </summary>
        partial void OnICOFileNameChanging(string value);

        /// <summary>
        /// 定义 OnICOFileNameChanged 方法。
        /// </summary>
        partial void OnICOFileNameChanged();

        /// <summary>
        /// 定义 OnIDChanging 方法。
        /// </summary>
        partial void OnIDChanging(int value);

        /// <summary>
        /// 定义 OnIDChanged 方法。
        /// </summary>
        partial void OnIDChanged();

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
        /// Runs the OnCreated hook for each new instance. When no other part of this partial class
        /// gives the hook a body, the call does nothing.
        /// </summary>
        public QRICO()
        {
            this.OnCreated();
        }
        /// <summary>
        /// ICOFileName is Required and limited to 256 characters, and ValidateProperty checks both
        /// before the field is written. For example, null or a 257-character name fails.
        /// </summary>
        [DataMember()]
        [RequiredAttribute()]
        [StringLengthAttribute(256)]
        public string ICOFileName
        {
            get
            {
                return this._icoFileName;
            }
            set
            {
                if ((this._icoFileName != value))
                {
                    this.OnICOFileNameChanging(value);
                    this.RaiseDataMemberChanging("ICOFileName");
                    this.ValidateProperty("ICOFileName", value);
                    this._icoFileName = value;
                    this.RaiseDataMemberChanged("ICOFileName");
                    this.OnICOFileNameChanged();
                }
            }
        }
        
        /// <summary>
        /// ID is the key and is editable only as an initial value. It has no DatabaseGenerated
        /// attribute, and its setter skips the pending-edit step that the other properties use.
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
        /// UserID is a value-type Guid with no annotations. It cannot be null, and any Guid passes
        /// validation.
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
        /// Returns the boxed int key as this record's identity in the client entity container.
        /// </summary>
        public override object GetIdentity()
        {
            return _id;
        }
    }
}

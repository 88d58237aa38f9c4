/*
 * Two client-side types: Pic, a small holder for keywords and a URI, and ResourceData, a WCF RIA
 * Services entity that describes a resource (image, folder, path or vector) and adds display
 * helpers for the UI. Most data setters follow one pattern: skip when the value is unchanged,
 * raise the changing notice, validate against the property's attributes, store, then raise the
 * changed notice. The EntityRef and EntityCollection members find related ResourceGroup,
 * ResourceObject, ResourceSclass and UserFavarite entities through key-matching filters and keep
 * both sides of each link in step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using System.Windows.Controls;
using System.Runtime.Serialization.Json;
using System.IO;
using System.IO.IsolatedStorage;
using ValriLia.Web;
using System.Windows;
using System.ServiceModel.Web;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Client;
using System.Xml.Serialization;

namespace ValriLia
{
    /// <summary>
    /// Keyword string and URI for one picture, with no logic.
    /// </summary>
    public class Pic
    {
        public string KeyWords {get;set;}
        public string URI {get;set;}
    }
}
namespace ValriLia.Web.Models
{
    /// <summary>
    /// The contract namespace equals the default one for the ValriLia.Web.Models CLR namespace, so
    /// serialized members line up with that model's contract.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class ResourceData : Entity, IResource
    {
        private int _commercial;
        private DateTime _creatTime;
        private byte[] _datas;
        private int? _dataType;
        private string _description;
        private int _gain;
        private int _groupID;
        private double _height;
        private string _id;
        private string _keyWords;
        private string _parentID;
        private int _price;
        private int _pulseNum;
        private int _rank;
        private EntityRef<ResourceGroup> _resourceGroup;
        private EntityRef<ResourceObject> _resourceObject;
        private EntityRef<ResourceSclass> _resourceSclass;
        private int _sclassID;
        private int _sharedStatus;
        private string _statusMessage;
        private string _title;
        private EntityCollection<UserFavarite> _userFavarites;
        private string _userName;
        private double _width;

        /// <summary>
        /// Assigns through the public setters, so each assignment raises change notices and runs
        /// validation; the enums are stored as their int values.
        /// </summary>
        public ResourceData(ResourceTypeEnum _type,SharedStatusEnum _share,string _id)
        { 
            DataType=(int)_type;
            SharedStatus=(int)_share;
            ID=_id;
        }
        /// <summary>
        /// Builds the thumbnail URL from the application-wide ResourceServer resource and this ID.
        /// For example, ResourceServer "S/" and ID "x" give
        /// "S/Services//GetResourceThumb.ashx?ID=x", with the double slash kept as written.
        /// </summary>
        public  string ThumbPath
        {
            get
            {
                return string.Format("{0}Services//GetResourceThumb.ashx?ID={1}", Application.Current.Resources["ResourceServer"], ID);
            
            }
        }

        /// <summary>
        /// Type label plus size text for the UI. Images show width and height in pixels, folders
        /// say the size cannot be judged, and paths and vectors say they scale without blurring.
        /// Any other value, including 0, gives an empty string. Example: an Image of 800 by 600
        /// yields "(图片)宽：800像素 高：600像素".
        /// </summary>
        public string GG
        {
            get
            {
                string rt="";
                string sizetext="";
                // A null DataType gives an empty string before the enum cast, as in ResourceT.
                if (DataType == null)
                    return "";
                switch ((ResourceTypeEnum)DataType)
                {
                    case ResourceTypeEnum.Image:
                        rt = "(图片)";
                        sizetext = string.Format("宽：{0}像素 高：{1}像素",Width ,Height );
                        break;
                    case ResourceTypeEnum.Folder:
                        rt = "(图片组)";
                        sizetext = "无法判断大小" ;
                        break;
                    case ResourceTypeEnum.Path:
                        rt = "(形状)";
                        sizetext = "可无限放大，不模糊" ;
                        break;
                    case ResourceTypeEnum.Vector:
                        rt = "(矢量图)";
                        sizetext = "可无限放大，不模糊" ;
                        break;
                    default:
                        rt = "";
                        break;
                }
                return rt + sizetext;
    
            }
        }
        /// <summary>
        /// Shorter label without size text; null and 0 both give an empty string. Path is not
        /// listed, so it falls to default and also gives an empty label, unlike in GG.
        /// </summary>
        public string ResourceT
        {
            get
            {
                if (DataType == null)
                    return "";
                if (DataType == 0)
                    return "";
                string rt="";
                switch ((ResourceTypeEnum)DataType)
                {
                    case ResourceTypeEnum.Image:
                        rt = "(图片)";
                        break;
                    case ResourceTypeEnum.Folder:
                        rt = "(图片组)";
                        break;
                    case ResourceTypeEnum.Vector:
                        rt = "(矢量图)";
                        break;
                    default:
                        rt = "";
                        break;
                }
                return rt;
    
            }
        }
        /// <summary>
        /// Client-only flag, not a DataMember, so it is not serialized with the entity.
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// True only when UserName equals the current WebContext user's name by ordinal,
        /// case-sensitive string equality; needs WebContext.Current to be set.
        /// </summary>
        public bool IsAuthor
        {
            get
            {
                if (UserName != WebContext.Current.User.Name)
                    return false;
                else
                    return true;
                
            }
             
        }
        /// <summary>
        /// Fixed values: the upload control is always collapsed and the settings control always
        /// visible, whatever the entity's state.
        /// </summary>
        public Visibility ShowUpload
        {
            get { return Visibility.Collapsed; }
        }
        public Visibility ShowSet
        {
            get { return Visibility.Visible; }
        }

        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        public ResourceData()
        {
        }

        /// <summary>
        /// Pattern for the data members below: the equality check stops repeated sets from raising
        /// notices or validating again, and RaiseDataMemberChanging comes before the store, so the
        /// Entity base sees the change before the value is replaced.
        /// </summary>
        [DataMember]
        public int Commercial
        {
            get { return _commercial; }
            set
            {
                if (_commercial != value)
                {
                    this.RaiseDataMemberChanging("Commercial");
                    this.ValidateProperty("Commercial", value);
                    _commercial = value;
                    this.RaiseDataMemberChanged("Commercial");
                }
            }
        }

        [DataMember]
        public DateTime CreatTime
        {
            get { return _creatTime; }
            set
            {
                if (_creatTime != value)
                {
                    this.RaiseDataMemberChanging("CreatTime");
                    this.ValidateProperty("CreatTime", value);
                    _creatTime = value;
                    this.RaiseDataMemberChanged("CreatTime");
                }
            }
        }

        /// <summary>
        /// EmitDefaultValue false leaves Datas out of the serialized data when it is null. The !=
        /// test compares array references, so assigning a new array with the same bytes still
        /// counts as a change.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public byte[] Datas
        {
            get { return _datas; }
            set
            {
                if (_datas != value)
                {
                    this.RaiseDataMemberChanging("Datas");
                    this.ValidateProperty("Datas", value);
                    _datas = value;
                    this.RaiseDataMemberChanged("Datas");
                }
            }
        }

        /// <summary>
        /// Nullable int that holds a ResourceTypeEnum value; GG and ResourceT cast it to the enum
        /// and treat null as unset.
        /// </summary>
        [DataMember]
        public int? DataType
        {
            get { return _dataType; }
            set
            {
                if (_dataType != value)
                {
                    this.RaiseDataMemberChanging("DataType");
                    this.ValidateProperty("DataType", value);
                    _dataType = value;
                    this.RaiseDataMemberChanged("DataType");
                }
            }
        }

        [DataMember]
        [StringLength(200)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    this.RaiseDataMemberChanging("Description");
                    this.ValidateProperty("Description", value);
                    _description = value;
                    this.RaiseDataMemberChanged("Description");
                }
            }
        }

        [DataMember]
        public int Gain
        {
            get { return _gain; }
            set
            {
                if (_gain != value)
                {
                    this.RaiseDataMemberChanging("Gain");
                    this.ValidateProperty("Gain", value);
                    _gain = value;
                    this.RaiseDataMemberChanged("Gain");
                }
            }
        }

        /// <summary>
        /// The ResourceGroup setter copies the group's key into this property, or 0 when the group
        /// is cleared.
        /// </summary>
        [DataMember]
        public int GroupID
        {
            get { return _groupID; }
            set
            {
                if (_groupID != value)
                {
                    this.RaiseDataMemberChanging("GroupID");
                    this.ValidateProperty("GroupID", value);
                    _groupID = value;
                    this.RaiseDataMemberChanged("GroupID");
                }
            }
        }

        /// <summary>
        /// Height and Width are the pixel sizes GG prints for images.
        /// </summary>
        [DataMember]
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    this.RaiseDataMemberChanging("Height");
                    this.ValidateProperty("Height", value);
                    _height = value;
                    this.RaiseDataMemberChanged("Height");
                }
            }
        }

        /// <summary>
        /// The entity key: required, at most 40 characters, and editable only when it is first set.
        /// Unlike the other members it calls RaisePropertyChanged without RaiseDataMemberChanging,
        /// so assigning the key skips data-member change notices.
        /// </summary>
        [Required]
        [DataMember]
        [StringLength(40)]
        [Editable(false, AllowInitialValue = true)]
        [Key]
        public string ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    this.ValidateProperty("ID", value);
                    _id = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }

        [DataMember]
        [StringLength(50)]
        public string KeyWords
        {
            get { return _keyWords; }
            set
            {
                if (_keyWords != value)
                {
                    this.RaiseDataMemberChanging("KeyWords");
                    this.ValidateProperty("KeyWords", value);
                    _keyWords = value;
                    this.RaiseDataMemberChanged("KeyWords");
                }
            }
        }

        [StringLength(40)]
        [DataMember]
        public string ParentID
        {
            get { return _parentID; }
            set
            {
                if (_parentID != value)
                {
                    this.RaiseDataMemberChanging("ParentID");
                    this.ValidateProperty("ParentID", value);
                    _parentID = value;
                    this.RaiseDataMemberChanged("ParentID");
                }
            }
        }

        [DataMember]
        public int Price
        {
            get { return _price; }
            set
            {
                if (_price != value)
                {
                    this.RaiseDataMemberChanging("Price");
                    this.ValidateProperty("Price", value);
                    _price = value;
                    this.RaiseDataMemberChanged("Price");
                }
            }
        }

        [DataMember]
        public int PulseNum
        {
            get { return _pulseNum; }
            set
            {
                if (_pulseNum != value)
                {
                    this.RaiseDataMemberChanging("PulseNum");
                    this.ValidateProperty("PulseNum", value);
                    _pulseNum = value;
                    this.RaiseDataMemberChanged("PulseNum");
                }
            }
        }

        [DataMember]
        public int Rank
        {
            get { return _rank; }
            set
            {
                if (_rank != value)
                {
                    this.RaiseDataMemberChanging("Rank");
                    this.ValidateProperty("Rank", value);
                    _rank = value;
                    this.RaiseDataMemberChanged("Rank");
                }
            }
        }

        /// <summary>
        /// Foreign-key link to the group by GroupID; the EntityRef is created on first read and
        /// finds its entity through FilterResourceGroup.
        /// </summary>
        [XmlIgnore]
        [Association("ResourceGroup_ResourceData", "GroupID", "GroupID", IsForeignKey = true)]
        public ResourceGroup ResourceGroup
        {
            get
            {
                if (_resourceGroup == null)
                {
                    _resourceGroup = new EntityRef<ResourceGroup>(this, "ResourceGroup", this.FilterResourceGroup);
                }
                return _resourceGroup.Entity;
            }
            set
            {
                // Reading this.ResourceGroup first also creates _resourceGroup, which the lines
                // below dereference. The order keeps both sides and the key consistent: the old
                // group drops this entity, GroupID is copied before the reference changes, then
                // the new group gains it. Example: moving from group 3 to group 7 removes this
                // from 3's ResourceDatas, sets GroupID to 7 and adds it to 7's list.
                ResourceGroup previous = this.ResourceGroup;
                if (previous != value)
                {
                    this.ValidateProperty("ResourceGroup", value);
                    if (previous != null)
                    {
                        _resourceGroup.Entity = null;
                        previous.ResourceDatas.Remove(this);
                    }
                    if (value != null)
                    {
                        this.GroupID = value.GroupID;
                    }
                    else
                    {
                        this.GroupID = 0;
                    }
                    _resourceGroup.Entity = value;
                    if (value != null)
                    {
                        value.ResourceDatas.Add(this);
                    }
                    this.RaisePropertyChanged("ResourceGroup");
                }
            }
        }

        /// <summary>
        /// One-to-one link matched on ID without IsForeignKey, so the setter changes no key.
        /// Instead it sets the other object's ResourceData back-reference and clears it on the
        /// previous object.
        /// </summary>
        [Association("ResourceData_ResourceObject", "ID", "ID")]
        [XmlIgnore]
        public ResourceObject ResourceObject
        {
            get
            {
                if (_resourceObject == null)
                {
                    _resourceObject = new EntityRef<ResourceObject>(this, "ResourceObject", this.FilterResourceObject);
                }
                return _resourceObject.Entity;
            }
            set
            {
                ResourceObject previous = this.ResourceObject;
                if (previous != value)
                {
                    this.ValidateProperty("ResourceObject", value);
                    if (previous != null)
                    {
                        _resourceObject.Entity = null;
                        previous.ResourceData = null;
                    }
                    _resourceObject.Entity = value;
                    if (value != null)
                    {
                        value.ResourceData = this;
                    }
                    this.RaisePropertyChanged("ResourceObject");
                }
            }
        }

        /// <summary>
        /// Same shape as ResourceGroup but keyed on SclassID; clearing the reference sets SclassID
        /// to 0.
        /// </summary>
        [XmlIgnore]
        [Association("ResourceSclass_ResourceData", "SclassID", "SclassID", IsForeignKey = true)]
        public ResourceSclass ResourceSclass
        {
            get
            {
                if (_resourceSclass == null)
                {
                    _resourceSclass = new EntityRef<ResourceSclass>(this, "ResourceSclass", this.FilterResourceSclass);
                }
                return _resourceSclass.Entity;
            }
            set
            {
                ResourceSclass previous = this.ResourceSclass;
                if (previous != value)
                {
                    this.ValidateProperty("ResourceSclass", value);
                    if (previous != null)
                    {
                        _resourceSclass.Entity = null;
                        previous.ResourceDatas.Remove(this);
                    }
                    if (value != null)
                    {
                        this.SclassID = value.SclassID;
                    }
                    else
                    {
                        this.SclassID = 0;
                    }
                    _resourceSclass.Entity = value;
                    if (value != null)
                    {
                        value.ResourceDatas.Add(this);
                    }
                    this.RaisePropertyChanged("ResourceSclass");
                }
            }
        }

        /// <summary>
        /// The ResourceSclass setter writes this value; this setter itself does not touch that
        /// reference.
        /// </summary>
        [DataMember]
        public int SclassID
        {
            get { return _sclassID; }
            set
            {
                if (_sclassID != value)
                {
                    this.RaiseDataMemberChanging("SclassID");
                    this.ValidateProperty("SclassID", value);
                    _sclassID = value;
                    this.RaiseDataMemberChanged("SclassID");
                }
            }
        }

        /// <summary>
        /// Holds a SharedStatusEnum value as an int, as set by the three-argument constructor.
        /// </summary>
        [DataMember]
        public int SharedStatus
        {
            get { return _sharedStatus; }
            set
            {
                if (_sharedStatus != value)
                {
                    this.RaiseDataMemberChanging("SharedStatus");
                    this.ValidateProperty("SharedStatus", value);
                    _sharedStatus = value;
                    this.RaiseDataMemberChanged("SharedStatus");
                }
            }
        }

        [DataMember]
        [StringLength(50)]
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage != value)
                {
                    this.RaiseDataMemberChanging("StatusMessage");
                    this.ValidateProperty("StatusMessage", value);
                    _statusMessage = value;
                    this.RaiseDataMemberChanged("StatusMessage");
                }
            }
        }

        /// <summary>
        /// Required and 2 to 35 characters long; error texts come from ResourceStrings by resource
        /// name.
        /// </summary>
        [StringLength(35, ErrorMessageResourceName = "ValidationErrorTitleLength", ErrorMessageResourceType = typeof(ValriLia.Web.Resources.ResourceStrings), MinimumLength = 2)]
        [Required(ErrorMessageResourceName = "ValidationRequiredError", ErrorMessageResourceType = typeof(ValriLia.Web.Resources.ResourceStrings))]
        [DataMember]
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    this.RaiseDataMemberChanging("Title");
                    this.ValidateProperty("Title", value);
                    _title = value;
                    this.RaiseDataMemberChanged("Title");
                }
            }
        }

        /// <summary>
        /// Read-only collection of favourites whose ResourceId equals this ID; the attach and
        /// detach callbacks set or clear each favourite's ResourceData as it is added or removed.
        /// </summary>
        [XmlIgnore]
        [Association("ResourceData_UserFavarite", "ID", "ResourceId")]
        public EntityCollection<UserFavarite> UserFavarites
        {
            get
            {
                if (_userFavarites == null)
                {
                    _userFavarites = new EntityCollection<UserFavarite>(this, "UserFavarites", this.FilterUserFavarites, this.AttachUserFavarites, this.DetachUserFavarites);
                }
                return _userFavarites;
            }
        }

        /// <summary>
        /// Required; IsAuthor compares it with the current user's name.
        /// </summary>
        [Required]
        [DataMember]
        [StringLength(256)]
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    this.RaiseDataMemberChanging("UserName");
                    this.ValidateProperty("UserName", value);
                    _userName = value;
                    this.RaiseDataMemberChanged("UserName");
                }
            }
        }

        [DataMember]
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    this.RaiseDataMemberChanging("Width");
                    this.ValidateProperty("Width", value);
                    _width = value;
                    this.RaiseDataMemberChanged("Width");
                }
            }
        }

        /// <summary>
        /// These filters decide which loaded entities count as related, by comparing their keys
        /// with this instance's current GroupID, ID or SclassID.
        /// </summary>
        private bool FilterResourceGroup(ResourceGroup entity)
        {
            return entity.GroupID == this.GroupID;
        }

        private bool FilterResourceObject(ResourceObject entity)
        {
            return entity.ID == this.ID;
        }

        private bool FilterResourceSclass(ResourceSclass entity)
        {
            return entity.SclassID == this.SclassID;
        }

        private void AttachUserFavarites(UserFavarite entity)
        {
            entity.ResourceData = this;
        }

        private void DetachUserFavarites(UserFavarite entity)
        {
            entity.ResourceData = null;
        }

        private bool FilterUserFavarites(UserFavarite entity)
        {
            return entity.ResourceId == this.ID;
        }

        /// <summary>
        /// Returns the raw ID field as the entity identity; it is null until ID is assigned.
        /// </summary>
        public override object GetIdentity()
        {
            return _id;
        }
    }

    public partial class SclassHomeData : ISclassData
    {

    }
}

/*
 * Defines Product, a WCF RIA Services client entity for a published item. It holds data-contract
 * fields, foreign keys, and links to BusinessClass, FileData, ProductClass and the Favarite,
 * ProductHistory and TagProduct collections. Scalar setters share one pattern: return if
 * unchanged, raise the changing notice, validate, store, then raise the changed notice. Reference
 * setters keep both ends in step: remove the product from the old parent's Products, copy the new
 * parent's key into the foreign key, then add it to the new parent. The publishing constructor
 * fills defaults from a few arguments, and PrintSize, PXSize, Uploadable, IsAuthor and
 * StatusMessage are computed from the stored fields and the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Security;
using System.ServiceModel.DomainServices.Client;
using System.Xml.Serialization;
using ValriLia;
namespace ValriLia.Web.Models
{
    /// <summary>
    /// The 'Product' entity class.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/ValriLia.Web.Models")]
    public sealed class Product : Entity
    {
        private bool _autoOnline;
        /// <summary>
        /// EntityRef and EntityCollection fields stay null until their property is first read. That
        /// read creates them with the matching filter and, for collections, the attach and detach
        /// callbacks.
        /// </summary>
        private EntityRef<BusinessClass> _businessClass;
        private int _businessClassID;
        private string _color;
        private int _commercial;
        private DateTime _creatTime;
        private string _description;
        private int _dpi;
        private DateTime _expiredTime;
        private EntityCollection<Favarite> _favarites;
        private Guid _fileCode;
        private EntityRef<FileData> _fileData;
        private Guid _fileID;
        private int _gain;
        private int _height;
        private int _hits;
        private int _id;
        private int _integral;
        private bool? _isHot;
        private bool? _isIndex;
        private bool _isMobile;
        private string _keyWords;
        private DateTime? _lastUpdateTime;
        private int _pageCount;
        private Guid? _parentID;
        private int _price;
        private EntityRef<ProductClass> _productClass;
        private int _productClassID;
        private EntityCollection<ProductHistory> _productHistories;
        private int _rank;
        private string _releaserMessage;
        private int _saleOutPrice;
        private int _shareStatus;
        private EntityCollection<TagProduct> _tagProducts;
        private string _title;
        private string _userName;
        private int _width;

        #region 构造器
        /// <summary>
        /// 宝贝发布构造器
        /// </summary>
        /// <param name="description">宝贝描述</param>
        public  Product(int pagecount, string title, int dpi, string authorID, int paperwidth, int paperheight, string description = "")
        {
            //基本信息
            this.AutoOnline = false;
           
            // Only the foreign keys are set, both to 1; BusinessClass and ProductClass are found
            // later, on first read, by their filters matching these IDs.
            this.BusinessClassID = 1;//业务类目
            this.Color = "white";

            this.DPI = dpi;
            // Setters skip values equal to the current field. Gain, Hits, Price, Integral and
            // AutoOnline already hold these defaults on a new object, so their assignments raise
            // nothing. IsHot and IsIndex start as null, so assigning false does go through the
            // setters.
            this.Gain = 0;
            this.Rank = 1;
            // DateTime.Parse reads the fixed string using the current culture's parsing rules.
            this.ExpiredTime = DateTime.Parse("2099-12-01");

            this.UserName = authorID;

            this.SaleOutPrice = 1;//售价
            this.Title = title;

            this.Hits = 0;
            this.PageCount = pagecount;
            this.Price = 0;

            // Every published product gets a fresh FileCode. FileID is not set here and stays
            // Guid.Empty, so FileData matches nothing until FileID or FileData is assigned.
            this.FileCode = Guid.NewGuid();
            this.Integral = 0;
            this.IsHot = false;
            this.IsIndex = false;

            this.ProductClassID = 1;//产品类目

            //报价信息
            this.Width = paperwidth;
            this.Height = paperheight;
            // Only the empty string, which is the parameter's default, is replaced with the
            // placeholder text. A null description is stored as given and left to the Required
            // check on Description.
            if (description == "")
                description = "无";
            this.Description = description;

            // New products start at status 1, which StatusMessage treats as a state without a
            // feedback line.
            this.ShareStatus = 1;
            // Stored as local time from DateTime.Now.
            this.LastUpdateTime = DateTime.Now;
        }
        /// <summary>
        /// 打印尺寸(毫米)
        /// </summary>
        public string PrintSize //打印尺
        {
            get
            {
                // Converts each pixel size to millimetres with GlobalConfig.PXTOMM at the
                // product's DPI, width first, and rounds to whole numbers. Math.Round rounds
                // halves to the even neighbour, so converted values of 210.5 and 296.8 give
                // "210*297毫米".
                return Math.Round(GlobalConfig.PXTOMM(DPI, Width), 0) + "*" + Math.Round(GlobalConfig.PXTOMM(DPI, Height), 0) + "毫米";
            }
        }
        /// <summary>
        /// 图解大小(像素)
        /// </summary>
        public string PXSize
        {
            get
            {
                // Joins the raw pixel sizes; Width 2480 and Height 3508 give "2480*3508像素".
                return Width + "*" + Height + "像素";
            }
        }
        #endregion
        /// <summary>
        /// 是否可修改
        /// </summary>
        public bool Uploadable
        {
            get
            {
                // Status 6 is the only status that blocks changes; every other value reports true,
                // including 0 on an entity built with the parameterless constructor.
                if (this.ShareStatus == 6)//试用期过
                    return false;
                return true;
            }
        }
        /// <summary>
        /// 是否作者
        /// </summary>
        public bool IsAuthor
        {
            get
            {
                // Exact, case-sensitive match with the signed-in user's name. Unlike
                // FontClass.IsAuthor, an empty UserName is not treated as the current user.
                if (this.UserName == WebContext.Current.User.Name)
                    return true;
                else
                    return false;
            }
        }
        public string StatusMessage
        {
            get
            {
                // Status 6 is checked first and shows the expiry through string.Format, which
                // formats ExpiredTime with the current culture. Otherwise a feedback line appears
                // only when a releaser message exists, the status is not 1 and the viewer is the
                // author. For example, status 3 with message "ok" gives "信息回馈:ok" to the author
                // and "" to anyone else.
                string message = "";
                if (this.ShareStatus == 6)//预览已过期
                {
                    message = string.Format("于{0}结束", this.ExpiredTime);
                }
                else if (this.ReleaserMessage != null && this.ShareStatus != 1 && this.UserName == WebContext.Current.User.Name)//消息通知
                {
                    message = "信息回馈:" + this.ReleaserMessage;
                }
                return message;
            }
        }

        /// <summary>
        /// Leaves every field at its default: IDs 0, strings null, IsHot and IsIndex null. None of
        /// the publishing defaults are applied.
        /// </summary>
        public Product()
        {
        }

        /// <summary>
        /// Like the other scalar data members below, the changing notice is raised before
        /// ValidateProperty runs, and the field is written only after validation returns. The
        /// changed notice follows the write, and an equal value skips all three steps.
        /// </summary>
        [DataMember]
        public bool AutoOnline
        {
            get { return _autoOnline; }
            set
            {
                if (_autoOnline != value)
                {
                    this.RaiseDataMemberChanging("AutoOnline");
                    this.ValidateProperty("AutoOnline", value);
                    _autoOnline = value;
                    this.RaiseDataMemberChanged("AutoOnline");
                }
            }
        }

        /// <summary>
        /// The association pairs this product's BusinessClassID with the parent's ProductClassID,
        /// and FilterBusinessClass uses the same pairing.
        /// </summary>
        [XmlIgnore]
        [Association("BusinessClass_Product", "BusinessClassID", "ProductClassID", IsForeignKey = true)]
        public BusinessClass BusinessClass
        {
            get
            {
                if (_businessClass == null)
                {
                    _businessClass = new EntityRef<BusinessClass>(this, "BusinessClass", this.FilterBusinessClass);
                }
                return _businessClass.Entity;
            }
            set
            {
                // Reading this.BusinessClass first also creates _businessClass, so the reference
                // is non-null for the rest of the setter. The old parent loses this product before
                // the key changes, the new one gains it only after the reference is stored, and a
                // null value sets the key to 0.
                BusinessClass previous = this.BusinessClass;
                if (previous != value)
                {
                    this.ValidateProperty("BusinessClass", value);
                    if (previous != null)
                    {
                        // The reference is cleared before the product is removed from the old
                        // parent's collection. So if that removal sets this property to null
                        // again, the re-entered setter sees no change and returns.
                        _businessClass.Entity = null;
                        previous.Products.Remove(this);
                    }
                    if (value != null)
                        this.BusinessClassID = value.ProductClassID;
                    else
                        this.BusinessClassID = 0;
                    _businessClass.Entity = value;
                    if (value != null)
                        value.Products.Add(this);
                    this.RaisePropertyChanged("BusinessClass");
                }
            }
        }

        /// <summary>
        /// Written both directly and by the BusinessClass setter, which stores 0 when the reference
        /// is set to null.
        /// </summary>
        [DataMember]
        public int BusinessClassID
        {
            get { return _businessClassID; }
            set
            {
                if (_businessClassID != value)
                {
                    this.RaiseDataMemberChanging("BusinessClassID");
                    this.ValidateProperty("BusinessClassID", value);
                    _businessClassID = value;
                    this.RaiseDataMemberChanged("BusinessClassID");
                }
            }
        }

        /// <summary>
        /// Required and capped at 10 characters; the publishing constructor stores "white".
        /// </summary>
        [StringLength(10)]
        [DataMember]
        [Required]
        public string Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    this.RaiseDataMemberChanging("Color");
                    this.ValidateProperty("Color", value);
                    _color = value;
                    this.RaiseDataMemberChanged("Color");
                }
            }
        }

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

        /// <summary>
        /// Neither constructor sets this, so it stays at DateTime.MinValue until assigned.
        /// </summary>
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
        /// Required; the publishing constructor substitutes placeholder text for an empty
        /// description.
        /// </summary>
        [Required]
        [DataMember]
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
        public int DPI
        {
            get { return _dpi; }
            set
            {
                if (_dpi != value)
                {
                    this.RaiseDataMemberChanging("DPI");
                    this.ValidateProperty("DPI", value);
                    _dpi = value;
                    this.RaiseDataMemberChanged("DPI");
                }
            }
        }

        [DataMember]
        public DateTime ExpiredTime
        {
            get { return _expiredTime; }
            set
            {
                if (_expiredTime != value)
                {
                    this.RaiseDataMemberChanging("ExpiredTime");
                    this.ValidateProperty("ExpiredTime", value);
                    _expiredTime = value;
                    this.RaiseDataMemberChanged("ExpiredTime");
                }
            }
        }

        /// <summary>
        /// Created on first read. FilterFavarites keeps Favarite entities whose ID equals this
        /// product's ID. AttachFavarites and DetachFavarites set or clear each item's Product as it
        /// is added or removed.
        /// </summary>
        [Association("Product_Favarite", "ID", "ID")]
        [XmlIgnore]
        public EntityCollection<Favarite> Favarites
        {
            get
            {
                if (_favarites == null)
                {
                    _favarites = new EntityCollection<Favarite>(this, "Favarites", this.FilterFavarites, this.AttachFavarites, this.DetachFavarites);
                }
                return _favarites;
            }
        }

        [DataMember]
        public Guid FileCode
        {
            get { return _fileCode; }
            set
            {
                if (_fileCode != value)
                {
                    this.RaiseDataMemberChanging("FileCode");
                    this.ValidateProperty("FileCode", value);
                    _fileCode = value;
                    this.RaiseDataMemberChanged("FileCode");
                }
            }
        }

        /// <summary>
        /// Pairs FileID on both sides; FilterFileData uses the same key.
        /// </summary>
        [XmlIgnore]
        [Association("FileData_Product", "FileID", "FileID", IsForeignKey = true)]
        public FileData FileData
        {
            get
            {
                if (_fileData == null)
                {
                    _fileData = new EntityRef<FileData>(this, "FileData", this.FilterFileData);
                }
                return _fileData.Entity;
            }
            set
            {
                // Same order as the BusinessClass setter; a null value resets FileID to
                // Guid.Empty.
                FileData previous = this.FileData;
                if (previous != value)
                {
                    this.ValidateProperty("FileData", value);
                    if (previous != null)
                    {
                        _fileData.Entity = null;
                        previous.Products.Remove(this);
                    }
                    if (value != null)
                        this.FileID = value.FileID;
                    else
                        this.FileID = default(Guid);
                    _fileData.Entity = value;
                    if (value != null)
                        value.Products.Add(this);
                    this.RaisePropertyChanged("FileData");
                }
            }
        }

        [DataMember]
        public Guid FileID
        {
            get { return _fileID; }
            set
            {
                if (_fileID != value)
                {
                    this.RaiseDataMemberChanging("FileID");
                    this.ValidateProperty("FileID", value);
                    _fileID = value;
                    this.RaiseDataMemberChanged("FileID");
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

        [DataMember]
        public int Height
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

        [DataMember]
        public int Hits
        {
            get { return _hits; }
            set
            {
                if (_hits != value)
                {
                    this.RaiseDataMemberChanging("Hits");
                    this.ValidateProperty("Hits", value);
                    _hits = value;
                    this.RaiseDataMemberChanged("Hits");
                }
            }
        }

        /// <summary>
        /// The key is generated by the database and editable only as an initial value. Unlike the
        /// other setters it raises just a property change, without the changing and changed pair.
        /// GetIdentity returns the same field.
        /// </summary>
        [Editable(false, AllowInitialValue = true)]
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID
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
        public int Integral
        {
            get { return _integral; }
            set
            {
                if (_integral != value)
                {
                    this.RaiseDataMemberChanging("Integral");
                    this.ValidateProperty("Integral", value);
                    _integral = value;
                    this.RaiseDataMemberChanged("Integral");
                }
            }
        }

        /// <summary>
        /// Nullable. It stays null on an entity from the parameterless constructor, while the
        /// publishing constructor sets false; IsIndex below behaves the same way.
        /// </summary>
        [DataMember]
        public bool? IsHot
        {
            get { return _isHot; }
            set
            {
                if (_isHot != value)
                {
                    this.RaiseDataMemberChanging("IsHot");
                    this.ValidateProperty("IsHot", value);
                    _isHot = value;
                    this.RaiseDataMemberChanged("IsHot");
                }
            }
        }

        [DataMember]
        public bool? IsIndex
        {
            get { return _isIndex; }
            set
            {
                if (_isIndex != value)
                {
                    this.RaiseDataMemberChanging("IsIndex");
                    this.ValidateProperty("IsIndex", value);
                    _isIndex = value;
                    this.RaiseDataMemberChanged("IsIndex");
                }
            }
        }

        [DataMember]
        public bool IsMobile
        {
            get { return _isMobile; }
            set
            {
                if (_isMobile != value)
                {
                    this.RaiseDataMemberChanging("IsMobile");
                    this.ValidateProperty("IsMobile", value);
                    _isMobile = value;
                    this.RaiseDataMemberChanged("IsMobile");
                }
            }
        }

        /// <summary>
        /// Optional, capped at 250 characters, and left null by both constructors.
        /// </summary>
        [StringLength(250)]
        [DataMember]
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

        [DataMember]
        public DateTime? LastUpdateTime
        {
            get { return _lastUpdateTime; }
            set
            {
                if (_lastUpdateTime != value)
                {
                    this.RaiseDataMemberChanging("LastUpdateTime");
                    this.ValidateProperty("LastUpdateTime", value);
                    _lastUpdateTime = value;
                    this.RaiseDataMemberChanged("LastUpdateTime");
                }
            }
        }

        [DataMember]
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                if (_pageCount != value)
                {
                    this.RaiseDataMemberChanging("PageCount");
                    this.ValidateProperty("PageCount", value);
                    _pageCount = value;
                    this.RaiseDataMemberChanged("PageCount");
                }
            }
        }

        /// <summary>
        /// Nullable and set by neither constructor.
        /// </summary>
        [DataMember]
        public Guid? ParentID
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

        /// <summary>
        /// Pairs ProductClassID on both sides; FilterProductClass uses the same key.
        /// </summary>
        [XmlIgnore]
        [Association("ProductClass_Product", "ProductClassID", "ProductClassID", IsForeignKey = true)]
        public ProductClass ProductClass
        {
            get
            {
                if (_productClass == null)
                {
                    _productClass = new EntityRef<ProductClass>(this, "ProductClass", this.FilterProductClass);
                }
                return _productClass.Entity;
            }
            set
            {
                // Same order as the BusinessClass setter; a null value sets ProductClassID to 0.
                ProductClass previous = this.ProductClass;
                if (previous != value)
                {
                    this.ValidateProperty("ProductClass", value);
                    if (previous != null)
                    {
                        _productClass.Entity = null;
                        previous.Products.Remove(this);
                    }
                    if (value != null)
                        this.ProductClassID = value.ProductClassID;
                    else
                        this.ProductClassID = 0;
                    _productClass.Entity = value;
                    if (value != null)
                        value.Products.Add(this);
                    this.RaisePropertyChanged("ProductClass");
                }
            }
        }

        [DataMember]
        public int ProductClassID
        {
            get { return _productClassID; }
            set
            {
                if (_productClassID != value)
                {
                    this.RaiseDataMemberChanging("ProductClassID");
                    this.ValidateProperty("ProductClassID", value);
                    _productClassID = value;
                    this.RaiseDataMemberChanged("ProductClassID");
                }
            }
        }

        /// <summary>
        /// Created on first read. FilterProductHistories keeps histories whose ID equals this
        /// product's ID, and the attach and detach callbacks set or clear each item's Product.
        /// </summary>
        [Association("Product_ProductHistory", "ID", "ID")]
        [XmlIgnore]
        public EntityCollection<ProductHistory> ProductHistories
        {
            get
            {
                if (_productHistories == null)
                {
                    _productHistories = new EntityCollection<ProductHistory>(this, "ProductHistories", this.FilterProductHistories, this.AttachProductHistories, this.DetachProductHistories);
                }
                return _productHistories;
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
        /// Capped at 50 characters. StatusMessage shows it only to the author, and only when
        /// ShareStatus is neither 1 nor 6.
        /// </summary>
        [StringLength(50)]
        [DataMember]
        public string ReleaserMessage
        {
            get { return _releaserMessage; }
            set
            {
                if (_releaserMessage != value)
                {
                    this.RaiseDataMemberChanging("ReleaserMessage");
                    this.ValidateProperty("ReleaserMessage", value);
                    _releaserMessage = value;
                    this.RaiseDataMemberChanged("ReleaserMessage");
                }
            }
        }

        [DataMember]
        public int SaleOutPrice
        {
            get { return _saleOutPrice; }
            set
            {
                if (_saleOutPrice != value)
                {
                    this.RaiseDataMemberChanging("SaleOutPrice");
                    this.ValidateProperty("SaleOutPrice", value);
                    _saleOutPrice = value;
                    this.RaiseDataMemberChanged("SaleOutPrice");
                }
            }
        }

        /// <summary>
        /// Uploadable and StatusMessage depend on this value: 6 blocks changes and shows the
        /// expiry, and 1 suppresses feedback. The publishing constructor sets 1.
        /// </summary>
        [DataMember]
        public int ShareStatus
        {
            get { return _shareStatus; }
            set
            {
                if (_shareStatus != value)
                {
                    this.RaiseDataMemberChanging("ShareStatus");
                    this.ValidateProperty("ShareStatus", value);
                    _shareStatus = value;
                    this.RaiseDataMemberChanged("ShareStatus");
                }
            }
        }

        /// <summary>
        /// Created on first read. FilterTagProducts keeps TagProduct entities whose ID equals this
        /// product's ID, and the callbacks set or clear each item's Product.
        /// </summary>
        [XmlIgnore]
        [Association("Product_TagProduct", "ID", "ID")]
        public EntityCollection<TagProduct> TagProducts
        {
            get
            {
                if (_tagProducts == null)
                {
                    _tagProducts = new EntityCollection<TagProduct>(this, "TagProducts", this.FilterTagProducts, this.AttachTagProducts, this.DetachTagProducts);
                }
                return _tagProducts;
            }
        }

        /// <summary>
        /// Required, with its own error text, and capped at 50 characters.
        /// </summary>
        [StringLength(50)]
        [DataMember]
        [Required(ErrorMessage = "标题不能为空！")]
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
        /// Required and capped at 256 characters; IsAuthor and StatusMessage compare it with the
        /// signed-in user's name.
        /// </summary>
        [StringLength(256)]
        [DataMember]
        [Required]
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

        /// <summary>
        /// Pixel width read by PXSize and PrintSize; the publishing constructor takes it from
        /// paperwidth.
        /// </summary>
        [DataMember]
        public int Width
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

        private bool FilterBusinessClass(BusinessClass entity)
        {
            // Compares the parent's ProductClassID with this product's BusinessClassID, the same
            // key pair the association declares.
            return entity.ProductClassID == this.BusinessClassID;
        }

        private void AttachFavarites(Favarite entity)
        {
            // Called when an item is added to Favarites, so the child points back at this product;
            // DetachFavarites clears the link on removal.
            entity.Product = this;
        }

        private void DetachFavarites(Favarite entity)
        {
            entity.Product = null;
        }

        private bool FilterFavarites(Favarite entity)
        {
            // Children match on equal IDs. A new product, whose ID is still 0, matches any child
            // whose ID is also 0.
            return entity.ID == this.ID;
        }

        private bool FilterFileData(FileData entity)
        {
            // Matches the FileData whose FileID equals this product's FileID; Guid.Empty matches
            // only a FileData with an empty ID.
            return entity.FileID == this.FileID;
        }

        private bool FilterProductClass(ProductClass entity)
        {
            // Matches the parent whose ProductClassID equals this product's foreign key.
            return entity.ProductClassID == this.ProductClassID;
        }

        private void AttachProductHistories(ProductHistory entity)
        {
            entity.Product = this;
        }

        private void DetachProductHistories(ProductHistory entity)
        {
            entity.Product = null;
        }

        private bool FilterProductHistories(ProductHistory entity)
        {
            // Same ID-to-ID pairing as FilterFavarites.
            return entity.ID == this.ID;
        }

        private void AttachTagProducts(TagProduct entity)
        {
            entity.Product = this;
        }

        private void DetachTagProducts(TagProduct entity)
        {
            entity.Product = null;
        }

        private bool FilterTagProducts(TagProduct entity)
        {
            // Same ID-to-ID pairing as FilterFavarites.
            return entity.ID == this.ID;
        }

        public override object GetIdentity()
        {
            // Returns the key field boxed as an object, so identity is the database-generated ID;
            // a product not yet saved reports 0.
            return _id;
        }
    }
}

/*
 * Describes one font the editor can use, as a bindable view-model holding its family, display and
 * PostScript names, file, size metrics and permission flags; DataContract members mark what gets
 * serialized. FontMiniClass only pairs a family name with a FileInfo built from a path. FontClass
 * reads the signed-in user from WebContext in its constructor, IsAuthor and ShowUpload, so
 * WebContext.Current and its User must exist before any of these run. Several getters fall back
 * when a value is missing: Postscript and OutPostScript to the family name, DisplayName to
 * FontName. CreateSaveEntry returns a shallow copy marked as a customer font.
 */
using GeneralInterFace;
using System;
using ValriLia.Web;
using System.Windows.Media;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Media.Animation;
namespace ValriLia
{
    public class FontMiniClass
    {
        /// <summary>
        /// new FileInfo throws when fontFullName is null, empty or holds invalid path characters;
        /// the file does not need to exist.
        /// </summary>
        public FontMiniClass(string fontFamily, string fontFullName)
        {           
            FontFamily = fontFamily;
            FileInfo = new FileInfo(fontFullName);
        }
        public string FontFamily { get; set; }
        public FileInfo FileInfo { get; set; }
    }
    [DataContract]
    public class FontClass : BaseViewModel, IResource, IFontClass
    {
        /// <summary>
        /// 是否为企业字体
        /// </summary>
        private bool isCustomerFont;
        /// <summary>
        /// 添加顺序
        /// </summary>
        private int orderID;
        /// <summary>
        /// 新的PostScript属性
        /// </summary>
        private string postscript;
        /// <summary>
        /// Each new instance starts as neither local nor placed on a template and is owned by the
        /// current user. Its ID is a fresh GUID followed by ".png", so each constructed font gets
        /// its own ID; only copies from CreateSaveEntry or explicit assignment share one.
        /// </summary>
        public FontClass()
        {
            IsLocal = false;
            IsInMold = false;
            UserName = WebContext.Current.User.Name;
            ID =  System.Guid.NewGuid()+ ".png";
        }
        /// <summary>
        /// 基线下沉比 
        /// 负值代表上浮，正值代表下沉
        /// </summary>
        [DataMember]
        public double BaseLineOffset { get; set; } 
        public bool IsAuthor
        {
            get
            {
                // True when UserName equals the current user's name or is the empty string, so a
                // font with no recorded owner counts as the user's own. A null UserName is not the
                // empty string, so it gives false unless the user's name is also null.
                if (this.UserName != WebContext.Current.User.Name && this.UserName != "")
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        ///企业字体化
        /// </summary>
        [DataMember]
        public bool IsCustomerFont
        {
            get { return isCustomerFont; }
            // Also raises IsCustomerFontOrSystem because that value is computed from this field;
            // without the second notice, bindings to it would keep the old value.
            set
            {
                isCustomerFont = value;
                this.RaisePropertyChanged("IsCustomerFont");
                this.RaisePropertyChanged("IsCustomerFontOrSystem");
            }
        }
        public bool IsCustomerFontOrSystem
        {
            get
            {
                // True for customer fonts or when the family exactly matches one of six fixed
                // names, compared case-sensitively. The empty setter discards assignments, so the
                // value only changes through IsCustomerFont or FontFamily, and only IsCustomerFont
                // raises its change notice.
                return isCustomerFont || fontFamily == "SimHei" || fontFamily == "SimSun" || fontFamily == "Segoe UI Emoji" || fontFamily == "Times New Roman" || fontFamily == "Arial"||fontFamily=="Arial Black";
            }
            set { }
        }
        /// <summary>
        /// 添加顺序
        /// </summary>
        public int OrderID
        {
            get { return orderID; }
            set
            {
                // The guard tests the value already stored, not the incoming one. orderID starts
                // at 0, so assignments go through until it has been set to -8888 or lower; after
                // that every later assignment is ignored.
                if (orderID > -8888)
                {
                    orderID = value;
                }
            }
        }

        public Visibility ShowSet
        {
            get
            {
                // Always collapsed, whatever the font's state.
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 上传
        /// </summary>
        public Visibility ShowUpload
        {
            get
            {
                // Visible only when the font is local and the current user holds at least one of
                // the four roles; either condition alone leaves it collapsed.
                if ((WebContext.Current.User.IsInRole("ExtendUploader") || WebContext.Current.User.IsInRole("QuarafenManager") || WebContext.Current.User.IsInRole("ResourceManager") || WebContext.Current.User.IsInRole("ResourceReleaser")) && IsLocal)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        
        [DataMember]
        public string Postscript
        {
            // A null or empty stored value falls back to the family name, so this returns null
            // only when both are null. As a data member, a font with no PostScript is serialized
            // with its family name in this place.
            get
            {
                if (postscript == null || postscript == "")
                {
                    return fontFamily;
                }
                return postscript;
            }
            set
            {
                postscript = value;
            }
        }
        /// <summary>
        /// 输出字体时制定的默认PostScript,规定为显示名
        /// </summary>
        public string OutPostScript
        {
            // An explicit postscript wins. Otherwise the first read asks GetPathHelper for a name
            // using the family, ID and FileInfo, and caches a non-empty answer. outPostscriptTried
            // is set before the lookup, so the helper runs at most once per instance even when it
            // throws or returns nothing. Later reads return the cached name or the family.
            // Changing FontFamily or FileInfo does not reset the flag, so an earlier result stays.
            get
            {
                if (!String.IsNullOrEmpty(postscript))
                {
                    return postscript;
                }

                if (outPostscriptTried)
                {
                    return outPostscript ?? fontFamily;
                }

                outPostscriptTried = true;

                try
                {
                    String ret = GetPathHelper.GetPostScriptName(fontFamily, ID, FileInfo);
                    if (!String.IsNullOrEmpty(ret))
                    {
                        outPostscript = ret;
                        return ret;
                    }
                }catch{
                }
                return fontFamily;
            }
        }
        /// <summary>
        ///  字体关联分组ID 用于申请排版权限
        /// </summary>
        [DataMember]
        public int FontGroup
        {
            get { return fontGroup; }
            set { fontGroup = value; }
        }
        /// <summary>
        /// 字体是否已申请商业授权
        /// </summary>
        [DataMember]
        public int Commercial
        {
            get { return commercial; }
            set { commercial = value; }
        }
        /// <summary>
        /// 是否本地字体
        /// </summary>
        public bool IsLocal
        {
            get { return isLocal; }
            set
            {
                isLocal = value;
                this.RaisePropertyChanged("IsLocal");
            }
        }
        /// <summary>
        /// 是否来自企业橱窗
        /// </summary>
        public bool IsFromReg
        {
            get { return isFromReg; }
            set
            {
                isFromReg = value;
                this.RaisePropertyChanged("IsFromReg");
            }
        }

        /// <summary>
        /// 是否服务器字体
        /// </summary>
        public bool IsServerFont
        {
            get { return isServerFont; }
            set { isServerFont = value; }
        }

        /// <summary>
        /// 是否是图片
        /// </summary>
        [DataMember]
        public bool IsPic
        {
            // Reads true when either the flag is set or FontType is 116. Setting true also forces
            // FontType to 116, while setting false clears only the flag, so a font whose FontType
            // is already 116 still reads as a picture.
            get { return isPic || FontType == 116; }
            set
            {
                isPic = value;
                if (value)
                    this.FontType = 116;
            }
        }
        /// <summary>
        /// 是否已经加载到模板上
        /// </summary>
        public bool IsInMold { get; set; }
        /// <summary>
        /// 作者
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户数量
        /// 字体指向的文档数
        /// </summary>
        public int UserCount { get; set; }
        /// <summary>
        /// 字体类型
        /// 0 图片类型 1 中文类型 32 英文类型
        /// </summary>
        public int FontType { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        [DataMember]
        public string ID { get; set; }
        /// <summary>
        /// 字体名
        /// </summary>
        [DataMember]
        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }
        /// <summary>
        /// 用来Filter查询
        /// </summary>
        public string FontNameLower
        {
            // ToLower throws on a null fontName, so FontName must be set before a filter reads
            // this; the empty setter drops assignments.
            get { return fontName.ToLower(); }
            set { }
        }
        /// <summary>
        /// 用来Filter查询
        /// </summary>
        public string DisplayNameLower
        {
            // DisplayName falls back to FontName, so when no display name is stored this also
            // needs FontName to be set.
            get { return DisplayName.ToLower(); }
            set { }
        }
        /// <summary>
        /// 用来Filter查询
        /// </summary>
        public string FontFamilyLower
        {
            // Needs FontFamily to be non-null.
            get { return FontFamily.ToLower(); }
            set { }
        }
        /// <summary>
        /// 用来Filter查询
        /// </summary>
        public string PostscriptLower
        {
            // Postscript falls back to the family, so this throws only when no PostScript is
            // stored and FontFamily is null.
            get { return Postscript.ToLower(); }
            set { }
        }
        public double CharSpacingFix
        {
            get { return charSpacingFix; }
            set { charSpacingFix = value; }
        }
        /// <summary>
        /// 字体名称
        /// </summary>
        [DataMember]
        public string FontFamily
        {
            get { return fontFamily; }
            set { fontFamily = value; }
        }
        /// <summary>
        /// 字体高度
        /// </summary>
        [DataMember]
        public double Height
        {
            // Height and Width are kept in padTop and padLeft; these accessors are the only code
            // that touches those two fields.
            get { return this.padTop; }
            set { padTop = value; }
        }
        /// <summary>
        /// 字体宽度
        /// </summary>
        [DataMember]
        public double Width
        {
            get { return padLeft; }
            set { padLeft = value; }
        }
        /// <summary>
        /// 字体来源 流或文件
        /// </summary>
        public FontSource FontSource
        {
            get { return fontSource; }
            set { fontSource = value; }
        }
        /// <summary>
        /// 字体文件信息
        /// </summary>
        public FileInfo FileInfo { get; set; }

        public byte[] bytes { get; set; }
        public override string ToString()
        {
           // Every font returns the same constant, so the text cannot tell instances apart in
           // lists or logs.
           return "Font";
        }

        public string DisplayName
        {
            get
            {
                // Only a non-null, non-empty stored name is returned; otherwise FontName is used,
                // which may itself be null. Because the field starts as "", a fresh font shows its
                // FontName.
                if (displayName!=null&&!displayName.Equals(""))
                    return displayName;
                return fontName;
            }
            set
            {
                displayName = value;
            }
        }

        public string SubFontName { get; set; }

        public FontClass CreateSaveEntry()
        {
            // MemberwiseClone makes a shallow copy. Reference members such as FileInfo, bytes and
            // FontSource are shared with the original, so changing the byte array's contents
            // through one shows through the other. The copy also keeps the original's ID and any
            // cached OutPostScript result.
            FontClass clone = (FontClass)this.MemberwiseClone();            
            // Writing the field directly, not the property, raises no IsCustomerFont or
            // IsCustomerFontOrSystem notice on the copy and leaves the original unchanged.
            clone.isCustomerFont = true;
            return clone;
        }



        private bool isLocal;      
        private bool isFromReg;        
        //分组 后台用
        private int fontGroup;
        //商用授权
        private int commercial;
    
        private bool outPostscriptTried;
        //输出字体时制定的默认PostScript,规定为显示名
        private string outPostscript;
        /// <summary>
        /// 服务器存在该字体否
        /// </summary>
        private bool isServerFont;
        /// <summary>
        /// 图片化
        /// </summary>
        private bool isPic;
        /// <summary>
        /// 数字相关
        /// </summary>
        private double charSpacingFix = 1.0;
        private string fontName;
        private string fontFamily;
        /// <summary>
        /// Starts as "" so DisplayName falls back to FontName until a name is assigned.
        /// </summary>
        private string displayName="";

        private double padTop;
        private double padLeft;
        private FontSource fontSource;
    }
}

/*
 * Holds the metadata for one image resource and implements IResource. The default constructor
 * marks the resource as local and records the current web user as its owner. The second
 * constructor runs the default one first, then sets the resource ID and type, which defaults to
 * Image. IsAuthor compares the stored owner with the current user.
 */
using System.Windows;
using ValriLia.Model;

namespace ValriLia
{
    public class BaseImageInit : IResource
    {
        public bool IsAuthor
        {
            get
            {
                // IsAuthor is false only when UserName is non-empty and differs from the current
                // user's name; an empty owner counts as authored by anyone.
                if (UserName != WebContext.Current.User.Name && UserName != "")
                    return false;
                return true;
            }
        }
         //用于是否允许上传资源
        public Visibility ShowSet {

            // ShowSet returns Collapsed no matter what state the instance is in.
            get { return Visibility.Collapsed; }   }

        /// <summary>
        /// 是否显示上传按钮
        /// </summary>
        public Visibility ShowUpload { get; set; }
        public BaseImageInit()
        {
            IsLocal = true;
            // Because the owner is taken from the current user at construction, a new instance
            // reports IsAuthor true until UserName is changed.
            UserName = WebContext.Current.User.Name;
        }

        //资源的制作者，上传者，攻略的作者
        public string UserName { get; set; }

        public BaseImageInit(string fileName, ValriLia.Web.Models.ResourceTypeEnum rt= ValriLia.Web.Models.ResourceTypeEnum.Image)
            : this()
        {
            ID = fileName;
            RT = rt;
        } 
        /// <summary>
        /// 资源类型
        /// </summary>
        public ValriLia.Web.Models.ResourceTypeEnum RT { get; set; }
        public int UserCount { get; set; }
        public string ID { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
        /// <summary>
        /// 是否是本地（Tubai文件夹中）图片
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// 图片使用前，确认图片是否下载
        /// </summary>
        public bool IsBusying { get; set; }

        /// <summary>
        /// 是否保存到服务器或本地
        /// </summary>
        public bool IsSaved { get; set; }

        /// <summary>
        /// 图片的长度
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// 本地文件名
        /// </summary>
        public string LocalFileName { get; set; }
        /// <summary>
        /// 下载地址
        /// </summary>
        public string FromResources { get; set; }
    }
}

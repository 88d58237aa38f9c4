/*
 * Holds a path shape resource as a path data string plus a width and height. A new instance is
 * local, owned by the signed-in user and gets a GUID-based .png ID. Of its properties, only Data
 * raises a change notification when set. FileInfoResource extends it with a FileInfo and returns
 * "Gif" from ToString.
 */
using System.Runtime.Serialization;
using System.Windows;


using System;
using System.IO;


using System.Runtime.InteropServices;
using System.Windows.Threading;

using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Windows.Resources;
using System.Windows.Controls;

using System.ServiceModel.DomainServices.Client;
using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// 路径资源
    /// </summary>
    [DataContract]
    public class PathResource : BaseViewModel, IResource
    {
        public PathResource()
        {
            IsLocal = true;
            ID = Guid.NewGuid().ToString() + ".png";
            UserName = WebContext.Current.User.Name;
        }

        /// <summary>
        /// An empty owner name counts as the signed-in user's own.
        /// </summary>
        public bool IsAuthor
        {
            get
            {
                return (this.UserName == WebContext.Current.User.Name || this.UserName == "");
            }
        }

        public Visibility ShowSet
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only for local paths, and only when the user has any of the four uploader or
        /// resource roles.
        /// </summary>
        public Visibility ShowUpload
        {
            get
            {
                if ((WebContext.Current.User.IsInRole("BaseUploader") || WebContext.Current.User.IsInRole("ExtendUploader") || WebContext.Current.User.IsInRole("ResourceManager") || WebContext.Current.User.IsInRole("ResourceReleaser")) && IsLocal)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        [DataMember]
        public bool IsLocal { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string ID { get; set; }

        string data;
        /// <summary>
        /// Setting Data raises a change even when the value stays the same.
        /// </summary>
        [DataMember]
        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
                RaisePropertyChanged("Data");
            }
        }

        public int UserCount
        {
            get;
            set;
        }

        [DataMember]
        public double Width
        {
            get;
            set;
        }

        [DataMember]
        public double Height
        {
            get;
            set;
        }

        public override string ToString()
        {
            return "Path";
        }
    }

    /// <summary>
    /// Its constructor runs the base constructor implicitly, so it also gets a new ID and the
    /// current user as owner. The file itself is kept only in FI.
    /// </summary>
    public class FileInfoResource : PathResource
    {
        public FileInfoResource(FileInfo info)
        {
            FI = info;
        }
        public FileInfo FI
        {
            get;
            set;
        }

        /// <summary>
        /// Overrides the base text "Path" with "Gif".
        /// </summary>
        public override string ToString()
        {
            return "Gif";
        }

    }
}

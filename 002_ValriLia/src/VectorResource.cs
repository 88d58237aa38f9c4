/*
 * Holds a vector graphic as a data string with a width and height. It follows the same pattern as
 * the path resource: new instances are local, owned by the signed-in user and get a GUID-based
 * .png ID. Unlike the path resource, setting Data raises no change notification.
 */
using System.Runtime.Serialization;
using System.Windows;


using System;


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
    /// 矢量图形
    /// </summary>
    [DataContract]
    public class VectorResource : BaseViewModel, IResource
    {
        public VectorResource()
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
        /// Upload is shown only for local vectors, and only to users in any of four uploader or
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

        /// <summary>
        /// Plain property, so views bound to it are not told when it changes.
        /// </summary>
        [DataMember]
        public string Data { get; set; }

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
            return "Vector";
        }
    }
}

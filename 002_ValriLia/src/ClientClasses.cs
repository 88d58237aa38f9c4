/*
 * Holds the client's category trees, one list of ClientCategory per resource kind, each loaded
 * once in the static constructor. Each list is read through Helps.GetOjectsFromJson from a text
 * resource addressed by a relative component URI. The getters and GetResourceCategory return the
 * shared list instances themselves, so anything a caller adds or removes is seen by every later
 * caller. ClientCategory is the serialized node: an ID, a display name, an icon and its own list
 * of ClientProductClass entries.
 */
using System;
using System.Collections.Generic;
using ValriLia.Web.Models;
using System.IO;
using System.Windows;
using System.Runtime.Serialization;
using GeneralInterFace;
namespace ValriLia
{
    public class ClientClasses
    {
        static List<ClientCategory> clientCategories;
        static List<ClientCategory> clientBCategories;
        static List<ClientCategory> clientImageCategories;
        static List<ClientCategory> clientFontCategories;
        static List<ClientCategory> clientGradCategories;
        static List<ClientCategory> clientPathCategories;
        static List<ClientCategory> clientMediaCategories;
        static List<ClientCategory> clientMaskCategories;
        static List<ClientCategory> clientImageMaskCategories;
        /// <summary>
        /// The runtime runs a static constructor once, before the first use of any static member,
        /// so every getter below sees lists that have already been loaded.
        /// </summary>
        static ClientClasses() { 
            clientCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientCategories, new Uri("/ValriLia;component/txt/clientclassesdata.txt", UriKind.Relative));
            clientBCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientBCategories, new Uri("/ValriLia;component/txt/ClienBClassesData.txt", UriKind.Relative));
            clientImageCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientImageCategories, new Uri("/ValriLia;component/txt/ClientImageRsClassesData.txt", UriKind.Relative));
            clientFontCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientFontCategories, new Uri("/ValriLia;component/txt/ClientFontRsClassesData.txt", UriKind.Relative));
            clientGradCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientGradCategories, new Uri("/ValriLia;component/txt/ClientGradRsClassesData.txt", UriKind.Relative));
            clientPathCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientPathCategories, new Uri("/ValriLia;component/txt/ClientPathRsClassesData.txt", UriKind.Relative));
            clientMaskCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientMaskCategories, new Uri("/ValriLia;component/txt/ClientMaskRsClassesData.txt", UriKind.Relative));
            clientImageMaskCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientPathCategories, new Uri("/ValriLia;component/txt/ClientImageMaskRsClassesData.txt", UriKind.Relative));  
            clientMediaCategories = Helps.GetOjectsFromJson<List<ClientCategory>>(clientPathCategories, new Uri("/ValriLia;component/txt/ClientMediaRsClassesData.txt", UriKind.Relative));
        }
        /// <summary>
        /// Returns the list loaded from clientclassesdata.txt.
        /// </summary>
        public static List<ClientCategory> ClientCates()
        {
            return clientCategories;
        }
        /// <summary>
        /// Returns the list loaded from ClienBClassesData.txt.
        /// </summary>
        public static List<ClientCategory> ClientBCates()
        {
            return clientBCategories;
        }
        /// <summary>
        /// Returns the same list that GetResourceCategory returns for AllResource and
        /// ImageandVector.
        /// </summary>
        public static List<ClientCategory> ClientImageCates()
        {
            return clientImageCategories;
        }
        /// <summary>
        /// Maps a resource type to its category list by checking each case in turn. AllResource and
        /// ImageandVector share the image list. Any enum value without a branch here falls through
        /// to null, so callers must handle a null result.
        /// </summary>
        public static List<ClientCategory> GetResourceCategory(ResourceTypeEnum resourcetype)
        {
            if (resourcetype == ResourceTypeEnum.AllResource || resourcetype == ResourceTypeEnum.ImageandVector)
            {
                return clientImageCategories;
            }
            else if (resourcetype == ResourceTypeEnum.Font)
            {
                return clientFontCategories;
            }
            else if (resourcetype == ResourceTypeEnum.Grad)
            {
                return clientGradCategories;
            }
            else if (resourcetype == ResourceTypeEnum.Path)
            {
                return clientPathCategories;
            }
            else if (resourcetype == ResourceTypeEnum.Mask)
            {
                return clientMaskCategories;
            }
            else if (resourcetype == ResourceTypeEnum.ImageMask)
            {
                return clientImageMaskCategories;
            }
            else if (resourcetype == ResourceTypeEnum.MediaResource)
            {
                return clientMediaCategories;
            }
            return null;
        }
    }

    /// <summary>
    /// Top level of the serialized category tree. Only members marked DataMember are read and
    /// written by the data contract serializer.
    /// </summary>
    [DataContract]
    public class ClientCategory
    {
        /// <summary>
        /// 产品类别主键
        /// </summary>

        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// 产品类别名称
        /// </summary>
        [DataMember]
        public string ProductClassName { get; set; }
        /// <summary>
        /// Icon value of the category, stored and passed on unchanged.
        /// </summary>
        [DataMember]
        public string icon { get; set; }
        /// <summary>
		/// 在多对一关系中的多。这个类别里面有几个栏目
		/// </summary>
        [DataMember]
		public List<ClientProductClass> ProductClasses { get; set; }
    }
}

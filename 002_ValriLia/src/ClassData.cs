/*
 * Plain data holders for a two-level picture category tree: first-level categories, second-level
 * categories that point back to their parent by BclassID, and per-second-level data that holds
 * picture names and friend links.
 */
using System.Collections.Generic;
namespace ValriLia
{
    //图片一级分类表
    public class PicBclassList
    {
        public List<PicBclass> BclassList {get;set;}

        public PicBclassList() {
        }
    }

    //图片一级分类
    public class PicBclass
    {
        public int BclassID {get;set;}
        public string BclassName {get;set;}
        public string FromFolder {get;set;}
    
        public PicBclass() {
        }
    }

    //图片二级分类表
    public class PicSclassList
    {
        public List<PicSclass> SclassList {get;set;}

        public PicSclassList() {
        }
    }

    //图片二级分类
    public class PicSclass
    {
        public int SclassID {get;set;}
        /// <summary>
        /// Parent key that matches the BclassID of a PicBclass.
        /// </summary>
        public int BclassID {get;set;}
        public string SclassName {get;set;}
        public string FromFolder {get;set;}
    
        public PicSclass() {
        }
    }

    //某二级分类下所有数据
    public class SclassData
    {
        public List<string> PicList { get; set; }
        public List<FriendLink> FriendLinkList { get; set; }
        public SclassData() { 
        }
    }

    //友情链接
    public class FriendLink
    {
        /// <summary>
        /// Ties the link to a PicSclass through that class's SclassID.
        /// </summary>
        public int SclassID { get; set; }
        public string Url { get; set; }
        public string Text { get; set; }
        public FriendLink() { 
        }
    }
}

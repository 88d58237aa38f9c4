/*
 * Holds an album's serializable properties: owner, ID, price, title, print size and customer
 * details.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GeneralInterFace;

//图集属性信息
namespace ValriLia
{
    [DataContract]
    public class MoldInfo
    {
        /// <summary>
        /// Static copy of the most recent AuthorID set on any instance, so every instance shares
        /// it.
        /// </summary>
        public static string Author;
        /// <summary>
        /// Needs WebContext.Current to hold a user, because the author is read from that user's
        /// name; each new instance gets a fresh Guid.
        /// </summary>
        public MoldInfo()
        {
            AuthorID = WebContext.Current.User.Name;
            Title = "未命名图集";
            FileID = Guid.NewGuid();
            CustomerInfo = new Customer();
        }
        [DataMember]
        public Customer CustomerInfo { get; set; }
        private string authorID = ""; 
        //作者ID
        [DataMember]
        public string AuthorID 
        {
            get { return authorID; }
            set 
            { 
                authorID=value;
                Author = value;
            }
        }
        //图集唯一编码
        [DataMember]
        public Guid FileID { get; set; }
        //mold价格
        [DataMember]
        public int Price { get; set; }
        //名称
        private string title;
        /// <summary>
        /// Each set also rewrites the browser page title from the new name, but only when the
        /// application is not running out of browser.
        /// </summary>
        [DataMember]
        public string Title
        {
            get { return title; }
            set
            { 
                title=value;
                if(!Application.Current.IsRunningOutOfBrowser)
                ((ScriptObject)HtmlPage.Document).SetProperty("title", "picalbum.example--" + title);
            }
        }
        [DataMember]
        public bool HasImages { get; set; }
        [DataMember]
        public double PrientWidthmm { get; set; }
        [DataMember]
        public double PrientHeightmm { get; set; }
    }
}

/*
 * Serializable leaf entry of a ClientCategory, holding only an ID, a display name and an icon.
 */
using System.Runtime.Serialization;
using GeneralInterFace;


    [DataContract]
    public class ClientProductClass
    {
        /// <summary>
        /// 产品栏目主键
        /// </summary>
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// 产品栏目名称
        /// </summary>
        [DataMember]
        public string ProductClassName { get; set; }
        [DataMember]
        public string icon { get; set; }
    }

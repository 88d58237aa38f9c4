/*
 * Defines serializable contract types for a service reply about changing an image's text: the
 * outer object carries a success flag, a message and an error code, and nests a data object with
 * image strings, download links and a background-removed flag.
 */
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
 

namespace ValriLia
{ 
    [DataContract]
    public class ChangeImageTextResponse
    {
        /// <summary>
        /// Each Name sets the serialized key, so renaming a field keeps the wire format unchanged.
        /// </summary>
        [DataMember(Name = "success")]
        public bool success; 
        /// <summary>
        /// Stays null if the serialized data omits this member, since it isn't marked required.
        /// </summary>
        [DataMember(Name = "data")]
        public ChangeImageTextData data; 
        [DataMember(Name = "message")]
        public string message; 
        [DataMember(Name = "error_code")] 
        public string error_code; 
    }

    [DataContract]
    public class ChangeImageTextData
    {
        [DataMember(Name = "image_base64")]
        public string image_base64;
        [DataMember(Name = "original_base64")]
        public string original_base64;
        [DataMember(Name = "download_url")]
        public string download_url;
        [DataMember(Name = "download_original_url")]
        public string download_original_url;
        [DataMember(Name = "bg_removed")]
        public bool bg_removed;
    }
}

/*
 * Serializable group of paper templates: a title and the MoldType sizes listed under it.
 */
using System.Collections.Generic;
using GeneralInterFace;
using System.Runtime.Serialization;

namespace ValriLia
{
        [DataContract]
    public class MoldClass
    {
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public List<MoldType> MoldTypes { get; set; }


    }
}

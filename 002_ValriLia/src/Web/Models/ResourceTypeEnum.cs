/*
 * Kinds of resource the web models tell apart, each tagged for data-contract serialization.
 */
namespace ValriLia.Web.Models {
    using System.Runtime.Serialization;

    public enum ResourceTypeEnum {
        /// <summary>
        /// Values are implicit and run from Mold = 0 to Paper = 12, so inserting a member shifts
        /// every later number.
        /// </summary>
        [EnumMember]
        Mold,
        [EnumMember]
        Image,
        [EnumMember]
        Vector,
        [EnumMember]
        Path,
        [EnumMember]
        Folder,
        [EnumMember]
        Font,
        [EnumMember]
        Grad,
        [EnumMember]
        Mask,
        [EnumMember]
        ImageMask,
        [EnumMember]
        ImageandVector,
        [EnumMember]
        AllResource,
        [EnumMember]
        MediaResource,
        [EnumMember]
        Paper,
    }
}

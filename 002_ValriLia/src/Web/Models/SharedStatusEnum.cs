/*
 * Status values a shared item can hold, covering sharing, rejection, deletion, expiry, upload and
 * the failure states for upload, share and update.
 */
namespace ValriLia.Web.Models
{
    using System.Runtime.Serialization;
    /// <summary>
    /// Numbers are explicit and contiguous from 0 to 16, so a stored or sent integer keeps its
    /// meaning even if members are reordered.
    /// </summary>
    public enum SharedStatusEnum
    {
        [EnumMember]
        UnShared=0,
        [EnumMember]
        Sharing=1,
        [EnumMember]
        SharedSuggessed=2,
        [EnumMember]
        ReUpload=3,
        [EnumMember]
        DeletInfoing = 4,
        [EnumMember]
        Deleted = 5,
        [EnumMember]
        Shared = 6,
        [EnumMember]
        FirstRejected = 7,
        [EnumMember]
        Rejected = 8,
        [EnumMember]
        MissionShared = 9,
        [EnumMember]
        Expired = 10,
        [EnumMember]
        Private = 11,
        [EnumMember]
        Claim = 12,
        [EnumMember]
        Uploaded = 13,
        [EnumMember]
        UploadFailed = 14,
        [EnumMember]
        ShareFailed = 15,
        [EnumMember]
        UpdateFailed = 16,
    }
}

using System.IO;

namespace ValriLia
{
    /// <summary>
    /// A file picked for upload: its open stream, its state and how many of its bytes have been handed
    /// to the upload service. FileUploader reads the stream chunk by chunk and sets State and BytesUploaded.
    /// </summary>
    public class UserFile
    {
        public Stream FileStream { get; set; }

        /// <summary>Set when the user removes the file from the list; a deleted file's upload stops at the next chunk.</summary>
        public bool IsDeleted { get; set; }

        public Constants.FileStates State { get; set; }

        public long BytesUploaded { get; set; }
    }
}

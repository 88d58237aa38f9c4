/*
 * Declares a downloader contract: a settable Status from FileDownLoadStatus, a StatusChanged
 * event, a completion event, a Cancelable flag and a Start call.
 */
namespace GeneralInterFace
{
    public delegate void DonloadCompletedEventHandler(object sender, DownloadCompletedEventArgs e);

    public enum FileDownLoadStatus {
        
        Pending,
        
        Complete,
        
        Error,
        
        Loading,
        
        Canceled,
    }

    public interface IDownLoader {
        
        event DonloadCompletedEventHandler downloadCompleted;
        
        event System.EventHandler StatusChanged;
        
        FileDownLoadStatus Status { get; set; }

        void Start(bool multidown);
        bool Cancelable { get; set; }
    }
}

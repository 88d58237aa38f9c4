/*
 * Shows the progress of one download: the downloader becomes the DataContext, a storyboard
 * animates while it runs, and the Cancel button is hidden when the downloader cannot be cancelled.
 * The two downloader constructors differ only in the interface type, and each subscribes a handler
 * that mirrors Status onto the view. Complete shows completeImage, while Error and Canceled show
 * errorImage. Any of these three stops the animation, fades out the loading visuals, hides Cancel
 * and unsubscribes, so later status changes leave the view alone.
 */
using GeneralInterFace;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class ProgressLoading : UserControl
    {
        /// <summary>
        /// Without a downloader only the animation runs, and nothing in this class stops it.
        /// </summary>
        public ProgressLoading()
        {
            InitializeComponent();
            storyboard.Begin();
        }
        public ProgressLoading(IDownLoader downloader, bool displayad = true)
        {
            InitializeComponent();
            this.DataContext = downloader;
            storyboard.Begin();
            // The handler removes itself on the first Complete, Error or Canceled status.
            downloader.StatusChanged += new EventHandler(downloader_StatusChanged);
            if (!downloader.Cancelable)
            {
                CancelButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        public ProgressLoading(IAPIDownLoader downloader, bool displayad = true)
        {
            InitializeComponent();
            this.DataContext = downloader;
            storyboard.Begin();
            downloader.StatusChanged += new EventHandler(downloader_StatusChanged1);
            if (!downloader.Cancelable)
            {
                CancelButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void downloader_StatusChanged1(object sender, EventArgs e)
        {
            var downloader = sender as IAPIDownLoader;
            // The sender is cast and used directly, so the event must be raised with the
            // downloader itself as sender.
            switch (downloader.Status)
            {
                // Pending and Loading hide both result images but leave the animation and Cancel
                // as they are.
                case FileDownLoadStatus.Pending:
                case FileDownLoadStatus.Loading:
                    completeImage.Visibility = System.Windows.Visibility.Collapsed;
                    errorImage.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case FileDownLoadStatus.Complete:
                    completeImage.Visibility = System.Windows.Visibility.Visible;
                    CancelButton.Visibility = System.Windows.Visibility.Collapsed;
                    storyboard.Stop();
                    // Opacity 0 hides the spinner and its background while they keep their place
                    // in the layout.
                    loadingbg.Opacity = 0;
                    loadingImage.Opacity = 0;
                    // A new delegate for the same method and target compares equal, so this
                    // removes the subscription made in the constructor.
                    downloader.StatusChanged -= new EventHandler(downloader_StatusChanged1);
                    break;
                case FileDownLoadStatus.Error:
                case FileDownLoadStatus.Canceled:
                    completeImage.Visibility = System.Windows.Visibility.Collapsed;
                    errorImage.Visibility = System.Windows.Visibility.Visible;
                    CancelButton.Visibility = System.Windows.Visibility.Collapsed;
                    storyboard.Stop();
                    loadingbg.Opacity = 0;
                    loadingImage.Opacity = 0;
                    downloader.StatusChanged -= new EventHandler(downloader_StatusChanged1);
                    break;
                // Any other status changes nothing.
                default:
                    break;
            }
        }
        /// <summary>
        /// Same logic as downloader_StatusChanged1, for the IDownLoader constructor.
        /// </summary>
        void downloader_StatusChanged(object sender, EventArgs e)
        {
            var downloader = sender as IDownLoader;
            switch (downloader.Status)
            {
                case FileDownLoadStatus.Pending:
                case FileDownLoadStatus.Loading:
                    completeImage.Visibility = System.Windows.Visibility.Collapsed;
                    errorImage.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case FileDownLoadStatus.Complete:
                    completeImage.Visibility = System.Windows.Visibility.Visible;
                    CancelButton.Visibility = System.Windows.Visibility.Collapsed;
                    storyboard.Stop();
                    loadingbg.Opacity = 0;
                    loadingImage.Opacity = 0;
                    downloader.StatusChanged -= new EventHandler(downloader_StatusChanged);
                    break;
                case FileDownLoadStatus.Error:
                case FileDownLoadStatus.Canceled:
                    completeImage.Visibility = System.Windows.Visibility.Collapsed;
                    errorImage.Visibility = System.Windows.Visibility.Visible;
                    CancelButton.Visibility = System.Windows.Visibility.Collapsed;
                    storyboard.Stop();
                    loadingbg.Opacity = 0;
                    loadingImage.Opacity = 0;
                    downloader.StatusChanged -= new EventHandler(downloader_StatusChanged);
                    break;
                default:
                    break;
            }
        }

    }
}

/*
 * Shows an animated progress panel bound to an upload operation. The operation becomes the
 * DataContext for bindings, and each StatusChanged event switches between the busy animation and
 * the completion or error image, with the matching buttons. When a final status (Complete, Error
 * or Canceled) arrives, the animation stops, the loading visuals are hidden and the handler
 * unsubscribes, so later status changes no longer update the panel.
 */
using GeneralInterFace;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class UploadProgressLoading : UserControl
    {
        /// <summary>
        /// Without an uploader only the animation runs, and nothing updates the images or buttons.
        /// </summary>
        public UploadProgressLoading()
        {
            InitializeComponent();

            storyboard.Begin();//启动动画
        }


        public UploadProgressLoading(Iossuploader uploader, bool displayad = true)
        {
            InitializeComponent();

            DataContext = uploader;
            storyboard.Begin();//启动动画
            uploader.StatusChanged += new System.EventHandler(uploader_StatusChanged);
            // Cancelable is read once here, so the cancel button reflects its value at
            // construction time.
            if (!uploader.Cancelable)
            {
                CancelButton.Visibility = Visibility.Collapsed;
            }




        }

        void uploader_StatusChanged(object sender, EventArgs e)
        {
            Iossuploader uploader = sender as Iossuploader;
            switch (uploader.Status)
            {
                // Pending and Loading hide both result images while the busy animation keeps
                // running.
                case FileDownLoadStatus.Pending:
                    completeImage.Visibility = Visibility.Collapsed;
                    errorImage.Visibility = Visibility.Collapsed;
                    break;
                case FileDownLoadStatus.Loading:
                    completeImage.Visibility = Visibility.Collapsed;
                    errorImage.Visibility = Visibility.Collapsed;
                    break;
                case FileDownLoadStatus.Complete:
                    completeImage.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Collapsed;
                    reloadButton.Visibility = Visibility.Collapsed;
                    storyboard.Stop();
                    loadingbg.Opacity = 0;
                    loadingImage.Opacity = 0;
                    // A new delegate instance removes the subscription because delegates compare
                    // by target and method.
                    uploader.StatusChanged -= new EventHandler(uploader_StatusChanged);
                    break;
                case FileDownLoadStatus.Error:
                    completeImage.Visibility = Visibility.Collapsed;
                    errorImage.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Collapsed;
                    reloadButton.Visibility = Visibility.Visible;
                    storyboard.Stop();
                    loadingbg.Opacity = 0;
                    loadingImage.Opacity = 0;
                    uploader.StatusChanged -= new EventHandler(uploader_StatusChanged);
                    break;
                // Canceled is shown the same way as Error, with the error image and the reload
                // button.
                case FileDownLoadStatus.Canceled:
                    completeImage.Visibility = Visibility.Collapsed;
                    errorImage.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Collapsed;
                    reloadButton.Visibility = Visibility.Visible;
                    storyboard.Stop();
                    loadingbg.Opacity = 0;
                    loadingImage.Opacity = 0;
                    uploader.StatusChanged -= new EventHandler(uploader_StatusChanged);
                    break;
                default:
                    break;
            }

        }



    }
}

/*
 * Dialog that downloads the resource for a folder id, unzips it into a Paper and lists the paper's
 * Containers in UsedDataMenu for the user to pick one. The constructor raises
 * UndoManager.IsIniting and starts the download. The completion handler fills the list, stops the
 * busy indicator and clears the flag. OK closes with DialogResult true only when an item is
 * selected.
 */
using GeneralInterFace;
using System.Windows.Controls;
using ValriLia.Web.Models;

namespace ValriLia
{
    public partial class FolderResourceDailog : FloatableWindow
    {
        public FolderResourceDailog(string folderid)
        {
            InitializeComponent();
            string id = "";
            // The flag stays true from here until the completion handler runs, covering the whole
            // download.
            UndoManager.IsIniting = true;
            id = folderid;

            ResourceDownloader downloader = new ResourceDownloader(id, ResourceTypeEnum.Folder.ToString());
            // Completion is delivered to downloader_downloadCompleted, which also detaches this
            // handler.
            downloader.downloadCompleted += new DonloadCompletedEventHandler(downloader_downloadCompleted);
            downloader.Start(true);
        }

        private void downloader_downloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            // On null args or a null result the list stays empty and the busy indicator keeps
            // running; only the cleanup below happens.
            if (e != null && e.Result != null)
            {
                Paper paper = ZipOp.UnZip(e.Result, new Paper()) as Paper;
                paper.MakeBrush();
                this.loader1.IsBusy = false;
                this.UsedDataMenu.ItemsSource = paper.Containers;

                UndoManager.IsIniting = false;
            }

            // Detaching drops the downloader's reference to this dialog after its single
            // completion.
            ResourceDownloader downloader = sender as ResourceDownloader;
            downloader.downloadCompleted -= downloader_downloadCompleted;
            downloader = null;
            sender = null;
            // Cleared again here so the flag is reset even when the download returned nothing.
            UndoManager.IsIniting = false;
        }

        #region 事件
        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Without a selection the dialog stays open and shows a message instead.
            if (this.UsedDataMenu.SelectedItem != null)
            {
                this.DialogResult = true;
            }
            else
            {
                System.Windows.MessageBox.Show("没选择任何样式");
            }
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion

        #region IDisposable
        // Dispose() calls Dispose(true)

        // The bulk of the clean-up code is implemented in Dispose(bool)
        private bool _isDisposed = false;
        
        /// <summary>
        /// Only the first call with disposing true detaches the list's items; later calls do
        /// nothing because _isDisposed is set even when disposing is false.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    this.UsedDataMenu.ItemsSource = null;
                }
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

/*
 * Shows a message above one progress control per downloader and hides the loader once the number
 * of completion events reaches the count taken in the list constructor. Every downloader, whether
 * passed in or added later, is subscribed to the same completion handler.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using GeneralInterFace;

namespace ValriLia
{
    public partial class LoadingPanel : UserControl
    {
        /// <summary>
        /// Target number of completions; only the list constructor sets it, and AddLoadings and
        /// AddLoading leave it unchanged.
        /// </summary>
        int itemscount = 0;
        int hasloaded = 0;
        public LoadingPanel(string message, List<ResourceDownloader> downloaders)
        {
            InitializeComponent();
            itemscount = Helps.Count(downloaders);
            this.messtextblock.Text = message;
            foreach (ResourceDownloader downloader in downloaders)
            {
                ProgressLoading loading = new ProgressLoading(downloader);
                downloader.downloadCompleted += new DonloadCompletedEventHandler(downloader_downloadCompleted);
                this.LayoutRoot.Children.Add(loading);
            }
        }
        public LoadingPanel(string message)
        {
            InitializeComponent();
            this.messtextblock.Text = message;
        }
        #region add loading-down
        public void AddLoadings(List<GeneralInterFace.IDownLoader> downloaders)
        {
            foreach (GeneralInterFace.IDownLoader downloader in downloaders)
            {
                ProgressLoading loading = new ProgressLoading(downloader);
                downloader.downloadCompleted += new GeneralInterFace.DonloadCompletedEventHandler(downloader_downloadCompleted);
                this.LayoutRoot.Children.Add(loading);
            }
        }
        public void AddLoading(GeneralInterFace.IDownLoader downloader)
        {
            ProgressLoading loading = new ProgressLoading(downloader);
            downloader.downloadCompleted += new GeneralInterFace.DonloadCompletedEventHandler(downloader_downloadCompleted);
            this.LayoutRoot.Children.Add(loading);
        }
        #endregion
        void downloader_downloadCompleted(object sender, GeneralInterFace.DownloadCompletedEventArgs e)
        {
            // The test is equality: with three downloaders, Loader.HideLoading runs on the third
            // completion only, not on any later one.
            hasloaded++;
            if (hasloaded == itemscount)
                Loader.HideLoading();
        }
    }
}

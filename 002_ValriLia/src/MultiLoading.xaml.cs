/*
 * Shows one progress row per download or upload task and raises downloadCompleted once all tracked
 * tasks have finished. Each constructor or AddLoader call adds a row, subscribes to that task's
 * completion event and counts it; each completion handler unsubscribes, decrements count and fires
 * the event when the count reaches zero. Three task kinds are handled, each with its own event
 * signature and handler.
 */
using GeneralInterFace;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class MultiLoading : UserControl
    {

        public event DonloadCompletedEventHandler downloadCompleted;
        /// <summary>
        /// Number of tasks still running; constructors set it to the list size and each AddLoader
        /// call adds one.
        /// </summary>
        int count;
        public MultiLoading()
        {
            InitializeComponent();
        }

        public MultiLoading(List<IDownLoader> downloaders)
        {
            InitializeComponent();
            foreach (IDownLoader downloader in downloaders)
            {
                ProgressLoading loader = new ProgressLoading(downloader, false);
                downloader.downloadCompleted += new DonloadCompletedEventHandler(downloader_downloadCompleted);
                this.LayoutRoot.Children.Add(loader);
            }
            count = downloaders.Count;
        }

        public MultiLoading(List<IAPIDownLoader> downloaders)
        {
            InitializeComponent();
            foreach (IAPIDownLoader downloader in downloaders)
            {
                ProgressLoading loader = new ProgressLoading(downloader, false);
                downloader.downloadCompleted += new UploadStringCompletedEventHandler(downloader_downloadCompleted1);
                this.LayoutRoot.Children.Add(loader);
            }
            count = downloaders.Count;
        }

        public MultiLoading(List<Iossuploader> uploaders)
        {
            InitializeComponent();
            foreach (Iossuploader uploader in uploaders)
            {
                UploadProgressLoading loader = new UploadProgressLoading(uploader, false);
                uploader.downloadCompleted += new EventHandler(uploader_downloadCompleted);
                this.LayoutRoot.Children.Add(loader);
            }
            count = uploaders.Count;
        }

        /// <summary>
        /// Removing with a new delegate for the same method on this instance works because delegate
        /// equality compares target and method, so each task is detached after its single
        /// completion.
        /// </summary>
        private void uploader_downloadCompleted(object sender, EventArgs e)
        {
            Iossuploader loader = sender as Iossuploader;
            loader.downloadCompleted -= new EventHandler(uploader_downloadCompleted);
            count--;
            // While more than 20 uploads remain, each finished uploader is collapsed so the list
            // stays short.
            if (count > 20)
            {
                loader.Visibility = Visibility.Collapsed;
            }
            if (count == 0)
            {
                this.downloadCompleted.Invoke(this, null);
            }
        }

        /// <summary>
        /// A task added after construction increases count first, so the zero check waits for it as
        /// well.
        /// </summary>
        public void AddLoader(IAPIDownLoader downloader)
        {
            count++;
            ProgressLoading loader = new ProgressLoading(downloader, false);
            downloader.downloadCompleted += new UploadStringCompletedEventHandler(downloader_downloadCompleted1);
            this.LayoutRoot.Children.Add(loader);
        }

        private void downloader_downloadCompleted1(object sender, UploadStringCompletedEventArgs e)
        {
            IAPIDownLoader loader = sender as IAPIDownLoader;
            loader.downloadCompleted -= new UploadStringCompletedEventHandler(downloader_downloadCompleted1);
            count--;
            if (count == 0)
            {
                this.downloadCompleted.Invoke(this, null);
            }
        }

        private void downloader_downloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            IDownLoader loader = sender as IDownLoader;
            loader.downloadCompleted -= new DonloadCompletedEventHandler(downloader_downloadCompleted);
            count--;
            if (count == 0)
            {
                this.downloadCompleted.Invoke(this, null);
            }
        }

        public void AddLoader(IDownLoader downloader)
        {
            count++;
            ProgressLoading loader = new ProgressLoading(downloader, false);
            downloader.downloadCompleted += new DonloadCompletedEventHandler(downloader_downloadCompleted);
            this.LayoutRoot.Children.Add(loader);
        }

        bool _isDisposed = false;
        /// <summary>
        /// When disposing is true, all progress rows are removed the first time; the flag is set in
        /// either case, so later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    this.LayoutRoot.Children.Clear();
                }
            }
            this._isDisposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}

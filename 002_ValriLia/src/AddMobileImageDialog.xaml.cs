/*
 * Shows a code image generated for a unique id, then polls two web endpoints on timers: first
 * until the code has been scanned, then until an image has been uploaded for that id. The upload
 * reply carries the file extension, which is used to load the uploaded image as a preview; OK is
 * enabled once that preview opens. The closed flag is set by Closed, OK and Cancel, and together
 * with isscaned and isupload it stops each timer on its next tick and makes late replies unhook
 * their handlers. resultfilename and ext are public and hold the id and extension of the uploaded
 * image.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
namespace ValriLia
{
	public partial class AddMobileImageDialog : FloatableWindow
    {
        /// <summary>
        /// isscaned ends the scan poll and starts the upload poll; isupload ends the upload poll.
        /// </summary>
        bool isscaned = false, isupload = false;
        int loadewmtime = 0;
        public string resultfilename = "";
		public string ext { get; set; }
        /// <summary>
        /// Seconds between polls, used by both timers.
        /// </summary>
        double waittime = 4;
        bool closed = false;
		public AddMobileImageDialog()
		{
			this.InitializeComponent();
            this.Closed += AddMobileImageDialog_Closed;
            // The id is the literal "pc" followed by the local time to the millisecond; it names
            // the code image, both polled records and the uploaded file.
            resultfilename = System.DateTime.Now.ToString("pcyyyyMddHmmssfff");
            string sdata = string.Format("imageguid={0}", resultfilename);
            // Asks the server to create the code image for this id;
            // productclassdownload_downloadCompleted handles the reply.
            ApiDownloader productclassdownload = new ApiDownloader("http://www.imagesite.example/Mobile/CreateMobileWXCode", sdata, "加载小程序码中", true);

            productclassdownload.downloadCompleted += productclassdownload_downloadCompleted;
            productclassdownload.Start(false);

            
		}

        void AddMobileImageDialog_Closed(object sender, EventArgs e)
        {
            closed = true;
        }

        void productclassdownload_downloadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // A null result or an error shows the failure message, unhooks the handler and reveals
            // errewm, so the dialog stays without a code image.
            if (e == null)
            {
                MessageBox.Show("加载微信小程序码失败！");
                (sender as ApiDownloader).downloadCompleted -= productclassdownload_downloadCompleted;
                errewm.Visibility = Visibility.Visible;
                return;
            }
            if (e.Error != null)
            {
                MessageBox.Show("加载微信小程序码失败！" + e.Error.Message);
                (sender as ApiDownloader).downloadCompleted -= productclassdownload_downloadCompleted;
                errewm.Visibility = Visibility.Visible;
                return;
            }
            System.Threading.Thread.Sleep(2);
            bool b = false;
            // Only a reply that parses as true counts as success; a "false" reply shows the
            // failure message.
            if (bool.TryParse(e.Result, out b) && b)
            {
                (sender as ApiDownloader).downloadCompleted -= productclassdownload_downloadCompleted;
                
                // The code image is read from a relative uploadma path named after the id, which
                // the create call above must have produced.
                Uri u = new Uri(string.Format("uploadma/{0}.jpg", resultfilename), UriKind.RelativeOrAbsolute);
                BitmapImage bsource1 = new BitmapImage(u);
                bsource1.CreateOptions = BitmapCreateOptions.None;
                ad.Stretch = Stretch.Fill;
                ad.Source = bsource1;
                // Scan polling starts only after the code image has been set, so polling begins
                // once the user can see the code.
                startcheckscan();
            }
            else
            {
                MessageBox.Show("生成码失败");
            }
        }

        /// <summary>
        /// One downloader is reused for every tick; once checkscanCompleted sets isscaned, the next
        /// tick stops the timer.
        /// </summary>
        private void startcheckscan()
        {
            ApiDownloader productclassdownload = new ApiDownloader("https://api.imagestore.example/h5/isScanToUpload?ImageGuid=" + resultfilename, "", "检测中",false);
                
            productclassdownload.downloadCompleted += checkscanCompleted;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(waittime);
            timer.Tick += (ticksender, tickargs) =>
            {
                // Setting timer to null only clears the captured variable; Stop is what ends the
                // ticks.
                if (closed || isscaned) { timer.Stop(); timer = null; return; }
                productclassdownload.Start(false);
                
            };
            timer.Start();
        }

        private void startcheckuploaded()
        {
            ApiDownloader productclassdownload = new ApiDownloader("https://api.imagestore.example/h5/isImageUploaded?ImageGuid=" + resultfilename, "", "检测中", false);

            productclassdownload.downloadCompleted += uploadCompleted;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(waittime);
            timer.Tick += (ticksender, tickargs) =>
            {
                if (closed || isupload) { timer.Stop(); timer = null; return; }
                productclassdownload.Start(false);
                
            };
            timer.Start();
        }

        void uploadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Replies that arrive after success or close unhook the handler and are otherwise
            // ignored.
            if (isupload || closed) { (sender as ApiDownloader).downloadCompleted -= uploadCompleted; return; }
            if (e.Error == null)
            {
                WebApiCallBack<object> wa = null;
                // The reply is parsed from JSON into a WebApiCallBack; code 1 means the image is
                // on the server.
                wa = Helps.GetOjectFromJson<WebApiCallBack<object>>(wa, e.Result);
                if (wa.code == 1)
                {
                    isupload = true;
                    (sender as ApiDownloader).downloadCompleted -= uploadCompleted;
                    // msg carries the extension without a dot, e.g. msg "png" gives ext ".png" and
                    // a URL ending in the id followed by ".png".
                    ext = "." + wa.msg;
                    //加载成功
                    string dataImagePath = string.Format("https://api.imagestore.example/uploads/{0}.{1}", resultfilename, wa.msg);
                    Uri source = new Uri(dataImagePath, UriKind.Absolute);
                    BitmapImage b = new BitmapImage(source);
                    b.ImageOpened += bgsource1_ImageOpened;
                    prev.Source = b;
                    
                }
            }
        }

        /// <summary>
        /// OK stays disabled until the uploaded preview has actually opened.
        /// </summary>
        void bgsource1_ImageOpened(object sender, RoutedEventArgs e)
        {
            loading.Visibility = Visibility.Collapsed;
            OKButton.IsEnabled = true;
        }
        private void checkscanCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Works like uploadCompleted; on code 1 it shows the howto hint and hands over to the
            // upload poll.
            if (isscaned || closed) { (sender as ApiDownloader).downloadCompleted -= checkscanCompleted; return; }
            if (e.Error == null)
            {
                WebApiCallBack<object> wa = null;
                wa = Helps.GetOjectFromJson<WebApiCallBack<object>>(wa, e.Result);
                if (wa.code == 1)
                {
                    isscaned = true;

                    (sender as ApiDownloader).downloadCompleted -= checkscanCompleted;
                    howto.Visibility = Visibility.Visible;
                    startcheckuploaded();
                    
                }
            }
        }
		/// <summary>
		/// Setting closed stops both timers on their next tick and makes pending replies unhook
		/// themselves.
		/// </summary>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
            closed = true;
			this.DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
            closed = true;
			this.DialogResult = false;
		}
	}
}

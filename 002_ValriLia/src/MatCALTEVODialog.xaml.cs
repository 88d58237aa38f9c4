/*
 * Dialog that sends an image to the server for cutout processing and shows the returned image.
 * Either constructor may first crop the source into a new file; Upload then Base64-encodes the
 * file into a JSON body held in postData and starts an asynchronous POST. RequestReady writes that
 * body and asks for the response. ResponseReady hands the response to ExtractResponse, which
 * parses the reply, keeps the decoded bytes in streamBase and, on the UI thread, shows the image
 * and enables OK. A failure at any step clears the busy indicator, shows a message and closes with
 * false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Net;
using Quarafen.ImageEditor;
using System.Threading;
using Quarafen.ImageEditor.Config;

namespace ValriLia
{
	public partial class MatCALTEVODialog : FloatableWindow
	{
        /// <summary>
        /// Upload sets this and RequestReady reads it later on a callback thread, so one instance
        /// handles one upload at a time.
        /// </summary>
        private String postData = String.Empty;
		// result image obtained from server
		private Byte[] streamBase;
        /// <summary>
        /// Created lazily on the first response. A plain SynchronizationContext posts work to the
        /// thread pool, not the UI thread, which is why UI updates below go through Dispatcher.
        /// </summary>
        private SynchronizationContext syncContext;
        /// <summary>
        /// Shared by all instances and reset to false at the start of every upload.
        /// </summary>
        public static bool showMessage = false;

        public MatCALTEVODialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Saves the bitmap under a new name, then crops it before upload when the clip is offset
        /// by more than 10 pixels or is less than about 91% of the image in either direction;
        /// otherwise the whole file is sent.
        /// </summary>
        public MatCALTEVODialog(WriteableBitmap bitmap, double tranX, double tranY, double clipWidth, double clipHeight,int pixelWidth,int pixelHeight, MatMode mode) :this()
        {
            // The bitmap is first written under a fresh GUID name in the "mett" folder. savedPath
            // is rebuilt from that same folder and name so that the next steps can read the file.
            String
           name = Guid.NewGuid() + ".png";

            LoadUtils.WriteBitmapSourceToStream(bitmap, name, "mett", null);
            string savedPath = LoadUtils.MakeFilePath("mett", name);
            // Example with a 1000x800 image at offset (0,0): a clip of 850x800 gives 850*1.1 = 935
            // < 1000, so the image is cropped. A clip of 950x800 gives 1045 ≥ 1000 and 880 ≥ 800,
            // so the whole file is sent.
            if (tranX > 10 || tranY > 10 || clipWidth*1.1 < pixelWidth || clipHeight*1.1 < pixelHeight)
            {
                string path = LoadUtils.MakeFilePath("mett", Guid.NewGuid() + ".png");
                Helps.CutImageThrumb(savedPath, path, (int)tranX, (int)tranY, (int)clipWidth, (int)clipHeight, (int)Math.Max(clipWidth, clipHeight));
                Upload(new FileInfo(path), mode);
            }
            else
                Upload(new FileInfo(savedPath), mode);
        }

        /// <summary>
        /// Applies the same crop rule to an existing file; the cropped copy keeps the source file's
        /// extension.
        /// </summary>
        public MatCALTEVODialog(FileInfo imageFileInfo,double tranX,double tranY, double clipWidth, double clipHeight,int pixelWidth, int pixelHeight, MatMode mode):this()
        {
            if (tranX > 10 || tranY > 10 || clipWidth * 1.1 < pixelWidth || clipHeight * 1.1 < pixelHeight)
            {
                string path = LoadUtils.MakeFilePath("mett", Guid.NewGuid() + imageFileInfo.Extension);
                Helps.CutImageThrumb(imageFileInfo.FullName, path, (int)tranX, (int)tranY, (int)clipWidth, (int)clipHeight, (int)Math.Max(clipWidth, clipHeight));
                Upload(new FileInfo(path), mode);
            }
            else 
                Upload(imageFileInfo,mode);
        }

        private void Upload(FileInfo file,MatMode type)
        {
            showMessage = false;
            int mode=(int)type;
            // FileShare.ReadWrite lets the file be opened even while another handle has it open
            // for writing. The buffer is sized to the file length.
            FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            string str = System.Convert.ToBase64String(buffer);
            fs.Close();
            // The body is JSON built by hand: f holds the Base64 data, t the mode as an integer
            // and n the file name.
            postData="{\"f\":\""+str+"\",\"t\":"+mode+",\"n\":\""+file.Name+"\"}";
            
            Uri serviceUri = new Uri((ImageEditorConfig.Server_Url + "/UploadMat.aspx"), UriKind.Absolute);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(serviceUri);
            req.Method = "POST";
            
            req.AllowReadStreamBuffering = true;
            req.ContentType = "multipart/form-data";
            
            // The body is written later in RequestReady on a callback thread; until then postData
            // must stay unchanged.
            req.BeginGetRequestStream(new AsyncCallback(RequestReady), req);
        }

		void RequestReady(IAsyncResult asyncResult)
		{
            try
            {
			// This runs off the UI thread, so loader, MessageBox and DialogResult are touched only
			// through Dispatcher.BeginInvoke.
			HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            StreamWriter postStreamWriter = new StreamWriter(request.EndGetRequestStream(asyncResult));

            postStreamWriter.Write(postData);

            postStreamWriter.Close();
            postStreamWriter.Dispose();

            request.BeginGetResponse(new AsyncCallback(ResponseReady), request);
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(() => {
                    loader.IsBusy = false;
                    MessageBox.Show(ex.Message);
                    DialogResult =  false;
                });
            }
		}

		void ResponseReady(IAsyncResult asyncResult)
		{
            try
            {
                
                HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
                // EndGetResponse throws for failed requests. That lands in the catch below, which
                // closes the dialog with false.
                WebResponse response = request.EndGetResponse(asyncResult);
                if (this.syncContext == null)
                    syncContext = new SynchronizationContext();
            
                syncContext.Post(new SendOrPostCallback(ExtractResponse), response);
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(() => {
                    loader.IsBusy = false;
                    MessageBox.Show(ex.Message);
                    DialogResult =  false;
                    return;
                });
                
                
            }
		}

        void ExtractResponse(Object state)
        {
            WebResponse response = state as WebResponse;
            Stream stream = response.GetResponseStream();

            StreamReader textStreamReader = new StreamReader(stream);


            // Reads the whole response body as text before it is parsed.
            string json = new StreamReader(stream).ReadToEnd();

            
            Quarafen.ImageEditor.APIJsonMessage res = null;
           
            // Parse errors are swallowed and leave res null, which leads to the failure branch.
            try { res =  Helps.GetOjectFromJson<Quarafen.ImageEditor.APIJsonMessage>(res,json); } catch { }

            // Only code 0 shows an image and enables OK; for any other code or an unreadable reply
            // a message is shown and the dialog closes with false.
            if (res != null && res.code == 0)
            {
                // Decoding runs on the callback thread; only the display work is sent to the
                // dispatcher, and it reads streamBase rather than the response stream.
                streamBase = System.Convert.FromBase64String(res.data);

                this.Dispatcher.BeginInvoke(() =>
                {
                    loader.IsBusy = false;
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.SetSource(new MemoryStream(streamBase));
                    img.Source = bitmap;
                    double width=0,height=0;
                    try
                    {
                        width = bitmap.PixelWidth;
                        height = bitmap.PixelHeight;
                    }
                    catch { width = 0; height = 0; }
                    OKButton.IsEnabled = true;
                    // If the pixel size cannot be read or is zero or NaN, OK is still enabled and
                    // img keeps its layout size. Otherwise img is sized to the image's pixel
                    // dimensions.
                    if (Double.IsNaN(width) || Double.IsNaN(height)||width==0||height==0)
                        return ;
                    img.Width = width;
                    img.Height = height;
                });
            }
            else
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    loader.IsBusy = false;
                    MessageBox.Show("抠图失败");
                    DialogResult = false;
                });
            }


            // Closing here is safe for the queued UI work, because it uses only streamBase and not
            // the stream.
            response.Close();
            stream.Close();
            stream.Dispose();
            
            textStreamReader.Close();
            textStreamReader.Dispose();

        }
		

		/// <summary>
		/// OK is enabled once a result image is shown, and closing with true then leaves that image
		/// in streamBase.
		/// </summary>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
            DialogResult = true;
		}

        private void CancleButton_Click(object sender, RoutedEventArgs e)
        {
            
            DialogResult = false;
        }

		
	}

}

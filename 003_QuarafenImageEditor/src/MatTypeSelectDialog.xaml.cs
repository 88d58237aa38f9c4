/*
 * Uploads the image being edited to the server's UploadMatNew.aspx page along with the chosen mat
 * mode, then loads the image URL the server returns and stores it in MatProperty.MattedImage. The
 * OK button calls Upload, which either reuses the file named in matfilepath or writes the image to
 * a cached PNG through SaveImage. The request then runs asynchronously: RequestReady writes a
 * multipart form, ResponseReady posts the response to the captured SynchronizationContext, and
 * ExtractResponse parses the JSON reply. Errors in the web callbacks go through the Dispatcher,
 * which clears the busy indicator, shows the message and closes the dialog with false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using Quarafen.ImageEditor.Config;
using System.Windows.Media.Imaging;
using System.Net;
using ImageTools.IO.Png;
using ImageTools;
using System.IO.IsolatedStorage;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization.Json;
namespace Quarafen.ImageEditor
{
    /// <summary>
    /// Carries the upload metadata from Upload to RequestReady: pixel size, mat mode as an int, the
    /// name sent to the server, and the local file whose bytes form the body.
    /// </summary>
    public class uploadData
    {
        public uploadData()
        {

        }

        public int Width { get; set; }

        public int Height { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public int Type { get; set; }
    }

    /// <summary>
    /// Lets RequestReady recover both the request and its payload from IAsyncResult.AsyncState.
    /// </summary>
    public class WebStatus
    {
        public WebStatus()
        {

        }
        public HttpWebRequest Request { get; set; }
        public uploadData Data { get; set; }

    }
    public partial class MatTypeSelectDialog : FloatableWindow
    {
        /// <summary>
        /// When non-empty and the edited image is a BitmapImage, Upload sends this file as it is
        /// instead of re-encoding it, and resets the field to empty so a later upload does not
        /// reuse it.
        /// </summary>
        public static string matfilepath = "";
        /// <summary>
        /// ExtractResponse reads this flag: when true, a successful reply's data is shown as text
        /// instead of being loaded as an image. Upload resets it to false.
        /// </summary>
        public static bool showMessage = false;
        string postData = string.Empty;
        /// <summary>
        /// Captured on the thread that builds the dialog, so ResponseReady can hand the response
        /// back to that thread.
        /// </summary>
        SynchronizationContext syncContext;
        public MatTypeSelectDialog(MatProperty m)
        {
            InitializeComponent();
            syncContext = SynchronizationContext.Current;
            this.DataContext = m;
        }
        /// <summary>
        /// Returns the full path of the written file. The base name is a yyyyMMddHHmmss timestamp
        /// followed by a random number from 1000 to 9999. Cache_Img is joined to it with no
        /// separator, so that setting must end in one.
        /// </summary>
        public string SaveImage(BitmapSource image, string suffix)
        {  
            Random ran = new Random(); 
            string RanKey= ran.Next(1000, 10000).ToString(); 
            string guid = System.DateTime.Now.ToString("yyyyMMddHHmmss") + RanKey;
            string path = ImageEditorConfig.Cache_Img;
            if (!System.IO.Directory.Exists(path)) {
                System.IO.Directory.CreateDirectory(path); 
            }
            path =path+ guid + "." + suffix;
            FileStream fs = new FileStream(path, FileMode.OpenOrCreate);
            try
            {
                WriteableBitmap bitmap = new WriteableBitmap(image);
                if (suffix == "png")
                {
                    PngEncoder per=new PngEncoder();
                    ExtendedImage eimage = bitmap.ToImage(1);
                    eimage.WriteToStream(fs, guid + "." + suffix);
                }
                else
                {
                    // JPEG has no alpha channel, so the bitmap is drawn over a white canvas first
                    // and transparent areas come out white.
                    SolidColorBrush brush = new SolidColorBrush();
                    brush.Color = Colors.White;
                    Canvas c = new Canvas();
                    c.Background = brush;
                    c.Width = bitmap.PixelWidth;
                    c.Height = bitmap.PixelHeight;
                    c.Children.Add(new Image() { Source = bitmap, Width = bitmap.PixelWidth, Height = bitmap.PixelHeight });
                    WriteableBitmap bit2 = new WriteableBitmap(c, null);
                    bit2.Invalidate();
                    SaveToJpgFile(bit2, fs);
                }
            }
            catch (Exception e) {
                e.Message.Replace("Out Of Memory", "内存不足");
                // Rethrowing keeps the original exception, and the finally block still closes the
                // file.
                throw;
            }
            finally { fs.Close(); GC.Collect(); }
            return path;
        }

        /// <summary>
        /// Copies the pixels into a FluxJpeg raster indexed [component][x, y], encodes it at
        /// quality 100 into memory, and then writes the whole result to fs.
        /// </summary>
        private static void SaveToJpgFile(WriteableBitmap bitmap, Stream fs)
        {
            int _width = bitmap.PixelWidth;
            int _height = bitmap.PixelHeight;
            int _numComponents = 3;

            byte[][,] raster = new byte[_numComponents][,];
            for (int i = 0; i < _numComponents; i++)
            {
                raster[i] = new byte[_width, _height];
            }

            // copy the RGB data into the raster array
            for (int row = 0; row < _height; row++)
            {
                for (int col = 0; col < _width; col++)
                {
                    // Pixels holds row-major ARGB ints, and each byte cast keeps the low 8 bits.
                    // For example, 0xFF336699 gives R 0x33, G 0x66 and B 0x99, and the alpha is
                    // dropped.
                    int pixel = bitmap.Pixels[_width * row + col];
                    raster[0][col, row] = (byte)(pixel >> 16);  // R
                    raster[1][col, row] = (byte)(pixel >> 8);   // G
                    raster[2][col, row] = (byte)(pixel);        // B
                }
            }

            // setup the jpeg encoder
            FluxJpeg.Core.ColorModel model = new FluxJpeg.Core.ColorModel { colorspace = FluxJpeg.Core.ColorSpace.RGB };
            FluxJpeg.Core.Image flux_image = new FluxJpeg.Core.Image(model, raster);

            // encode it
            MemoryStream ms = new MemoryStream();
            FluxJpeg.Core.Encoder.JpegEncoder encoder = new FluxJpeg.Core.Encoder.JpegEncoder(flux_image, 100, ms);
            encoder.Encode();

            // copy it to the output stream
            ms.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[ms.Length];

            // Read from stream and deposit into buffer.
            ms.Read(buffer, 0, (int)ms.Length);
            fs.Write(buffer, 0, buffer.Length);

        }
        /// <summary>
        /// Chooses the file to send, fills an uploadData, and starts the POST. Everything after
        /// this point happens in RequestReady and ResponseReady.
        /// </summary>
        private void Upload(BitmapSource image,int type) {

            showMessage = false;
            string name = "";
            FileInfo info = null;
            string path = "";
            // Only an image loaded from a file, with a recorded path, is sent as that original
            // file. It keeps its lowercased extension but gets a new timestamp-plus-random name.
            if (image.GetType() == typeof(BitmapImage) && matfilepath!=""){
                info = new FileInfo(matfilepath);
                Random ran = new Random();
                string RanKey = ran.Next(1000, 10000).ToString();
                string guid = System.DateTime.Now.ToString("yyyyMMddHHmmss") + RanKey;
                name =guid+ info.Extension.ToLower();
                path = matfilepath;
                matfilepath = "";
            }
            // Other bitmap types, or a recorded file that no longer exists, fall back to a cached
            // PNG that is sent under its own file name.
            if(info==null||!info.Exists){
                path = SaveImage(image, "png");
                info = new FileInfo(path);
                name = info.Name.ToString();
            }
            
            uploadData data=new uploadData{
                FileName=name,
                FilePath =path,
                Height = image.PixelHeight,Width = image.PixelWidth,Type=type};
            Uri url = new Uri(ImageEditorConfig.Server_Url + "/UploadMatNew.aspx", UriKind.Absolute);
           
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            WebStatus status = new WebStatus { Data = data, Request = req };
            req.Method = "POST";
            req.AllowReadStreamBuffering = true;
            req.BeginGetRequestStream(new AsyncCallback(RequestReady),status); 
        } 
        /// <summary>
        /// Builds the form with fields w, h, t and n plus the file bytes as field "f" with file
        /// name "package", writes it to the request stream, and then asks for the response.
        /// </summary>
        private void RequestReady(IAsyncResult asyncResult)
        {
            try
            {
            WebStatus status = asyncResult.AsyncState as WebStatus;
            uploadData data = status.Data;
            HttpWebRequest req = status.Request;
            using (Stream requestStream = req.EndGetRequestStream(asyncResult))
            {
                if (requestStream != null)
                {
                    SilverlightDownAndUploadFile.SilverlightMultipartFormData formData = new SilverlightDownAndUploadFile.SilverlightMultipartFormData();
                    formData.AddFormField("w", data.Width.ToString());
                    formData.AddFormField("h", data.Height.ToString());
                    formData.AddFormField("t", data.Type.ToString());
                    formData.AddFormField("n", data.FileName.ToString());
                    FileStream f = new FileStream(data.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    byte[] img = new byte[f.Length];
                    f.Read(img, 0, (int)f.Length);
                    formData.AddStreamFile("f", "package", img);
                    formData.PrepareFormData();
                    f.Close();
                    // The content type needs the boundary that PrepareFormData produced, and it
                    // has to be set before the request stream is closed and the request sent.
                    req.ContentType = "multipart/form-data; boundary=" + formData.Boundary;
                    // Add the multipart/form image data            
                    byte[] data1 = formData.GetFormData();
                    foreach (byte dataByte in data1)
                    {
                        requestStream.WriteByte(dataByte);
                    }
                    requestStream.Close();
                    req.BeginGetResponse(new AsyncCallback(ResponseReady), req);
                }
            }     
            }
            catch (Exception e) {
                // This callback runs off the UI thread, so changes to the dialog are marshalled
                // through the Dispatcher.
                this.Dispatcher.BeginInvoke(() => {
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(e.Message);
                    this.DialogResult = false;
               });
            }
        }
        /// <summary>
        /// Returns a new array holding the first bytesRead bytes. For example, a 4096-byte buffer
        /// with bytesRead 10 gives a 10-byte array.
        /// </summary>
        byte[] GetNewBuffer(byte[] buffer, int bytesRead)
        {
            byte[] buffer1 = new byte[bytesRead];
            for (int i = 0; i < bytesRead; i++)
            {
                buffer1[i] = buffer[i];
            }
            return buffer1;
        }
       
        private void ResponseReady(IAsyncResult asyncResult)
        {
            try
            {
                HttpWebRequest req = asyncResult.AsyncState as HttpWebRequest;
                WebResponse response = req.EndGetResponse(asyncResult);
                // Without a captured context, the base SynchronizationContext is used, and its
                // Post queues ExtractResponse on the thread pool rather than the UI thread.
                if (syncContext == null) { 
                    syncContext=new SynchronizationContext();
                }
                syncContext.Post(new SendOrPostCallback(ExtractResponse), response);
            }
            catch (Exception e) {
                this.Dispatcher.BeginInvoke(() => {
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(e.Message);
                    this.DialogResult = false;

               });
            }
        }
        /// <summary>
        /// Parses the reply into an APIJsonMessage. A code of 0 means success, and data then holds
        /// either message text (when showMessage is set) or an image URL. Any other code shows msg
        /// and closes with false.
        /// </summary>
        private void ExtractResponse(object state)
        {
            loader.IsBusy = false;
            WebResponse response = state as WebResponse;
            Stream stream = response.GetResponseStream();
            
            StreamReader reader0 = new StreamReader(stream);
            var streamReader = new StreamReader(stream);
            string result = streamReader.ReadToEnd();
            APIJsonMessage apiMessage =null;
            apiMessage = Helps.GetOjectFromJson(apiMessage, result);
            if (apiMessage.code == 0)
            {
                if (showMessage)
                {
                    MessageBox.Show(apiMessage.data);
                    this.DialogResult = false;
                    return;
                }
                // Assigning the URL to the aa element makes the image download. The dialog closes
                // only when ImageOpened fires, and the cached temp files are deleted once the URL
                // has been handed over.
                BitmapImage bi = new BitmapImage();
                Uri uri = new Uri(apiMessage.data);
                bi.UriSource = uri;
                aa.Source = bi;
                Helps.DeleteTempfiles(null);
                bi.ImageOpened += new EventHandler<RoutedEventArgs>(bi_ImageOpened);

            }
            else
            {
                MessageBox.Show(apiMessage.msg);
                this.DialogResult = false;
            }
            response.Close();
            stream.Close();
            stream.Dispose();
            reader0.Close();
            reader0.Dispose();
        }
        /// <summary>
        /// Stores the loaded image, detaches the handler, clears the preview and closes with true.
        /// Removing a new delegate instance works because delegates compare equal by target and
        /// method.
        /// </summary>
        void bi_ImageOpened(object sender, RoutedEventArgs e)
        {
            BitmapImage b = sender as BitmapImage;
            MatProperty.MattedImage = b;
            b.ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);
            aa.Source = null;
            this.DialogResult = true;

        }

        private void CancleButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Reads the mode from the selected mat class and uploads PropertyBase.editingImage. The
        /// busy indicator goes on and OK is disabled so the user cannot start a second upload.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            int type=(int)(MatProperty.SelectedMatModeClass.Mode);
            Upload(PropertyBase.editingImage, type);
            loader.IsBusy = true;
            OKButton.IsEnabled = false;
        }
    }
}

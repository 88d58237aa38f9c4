/*
 * Sends the editing image to a server-side effect and puts the returned image back into the
 * property. FilterFace stores the DataContext of the given control and calls Upload. Upload saves
 * EditingImage as a temporary PNG when IsColorImage is false, base64-encodes that file into a JSON
 * body and starts an asynchronous POST. RequestReady writes the body, ResponseReady hands the
 * response to the saved context, and ExtractResponse decodes the returned image into EditingImage,
 * deletes the temp file and resets IsColorImage. Separately, CatchCommandEvent on the PropertyBase
 * triggers Catch, which snapshots this control into UpdateImage.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quarafen.ImageEditor.Config;
using FluxJpeg.Core.Encoder;
using ColorModel = FluxJpeg.Core.ColorModel;
using ColorSpace = FluxJpeg.Core.ColorSpace;
using Image = FluxJpeg.Core.Image;
using ImageTools.IO.Png;
using System.Windows.Threading;
using Colors = System.Windows.Media.Colors;
using ImageTools.IO;
using ImageTools;

namespace Quarafen.ImageEditor
{
    public partial class ListEraserableEffectControl : UserControl,ICatchUserControl
    {
        /// <summary>
        /// Built by Upload and read later by RequestReady on the callback, so a second upload
        /// started before the first body is written would replace it.
        /// </summary>
        private string postData = string.Empty;
        /// <summary>
        /// DataContext captured by FilterFace; Upload and ExtractResponse cast it both to
        /// PropertyBase and to ListEraserableEffectProperty, so it is expected to be a
        /// ListEraserableEffectProperty.
        /// </summary>
        object curControl;
        /// <summary>
        /// Context of the thread that created the control, used by ResponseReady to run
        /// ExtractResponse there.
        /// </summary>
        private SynchronizationContext syncContext;
        public ListEraserableEffectControl()
        {
            this.InitializeComponent();
            syncContext = SynchronizationContext.Current;
            this.Unloaded += new RoutedEventHandler(ColorControl_Unloaded);
            this.Loaded += new RoutedEventHandler(ColorControl_Loaded);
        }

        /// <summary>
        /// Resetting IsColorImage means the next upload saves a fresh temp file instead of reusing
        /// ImgPath; the Catch subscription is also removed.
        /// </summary>
        void ColorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PropertyBase).IsColorImage = false;
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }

        void ColorControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this control as the property's EffectControl and subscribes to its catch
            // command; DataContext must already be a PropertyBase when Loaded fires.
            PropertyBase pb = this.DataContext as PropertyBase;
            (this.DataContext as PropertyBase).EffectControl = this;
            pb.CatchCommandEvent += new EventHandler(pb_CatchCommandEvent);
        }
        public void FilterFace(object pb, string rt, double param)
        {
            // The argument must be a ListEraserableEffectControl; its DataContext, not the
            // argument itself, becomes curControl.
            curControl = ( pb as ListEraserableEffectControl).DataContext;
            Upload(rt, param);
            // Upload only starts the request, so this reads the static editingImage before any
            // server result has arrived.
            BitmapSource bitImg = PropertyBase.editingImage;
        }
        public bool imgSize(BitmapSource bit)
        {
            bool b = false;
            // Both sides must lie strictly between 10 and 2000 pixels: 1920×1080 passes, 10×500
            // and 2000×500 fail. Only the too-small case shows a message here; Upload shows its
            // own message for any false result.
            if (bit.PixelWidth > 10 && bit.PixelHeight > 10)
            {
                if (bit.PixelWidth < 2000 && bit.PixelHeight < 2000)
                {
                    b = true;
                }
            }
            else
            {
                MessageBox.Show("图像分辨率不符合要求，建议在10×10至2000×2000像素之间！");
                b = false;
            }
            return b;
        }
        private void Upload(string rt, double param)
        {
            // type is always 0 in the request body; rt and param are passed through unchanged.
            int type = 0;
            bool colorImg = (curControl as PropertyBase).IsColorImage;
             string path = "";
            // On the first call the current image is saved and IsColorImage set, so later calls
            // reuse ImgPath and send the same file rather than saving again.
            if (!colorImg)
            {
                var bmpOld = (curControl as PropertyBase).EditingImage;
                if (imgSize(bmpOld))
                {
                    path = SaveImage(bmpOld, "png");
                    (curControl as ListEraserableEffectProperty).ImgPath = path;
                    (curControl as PropertyBase).IsColorImage = true;

                }
                else
                {
                    MessageBox.Show("图像分辨率不符合要求，建议在10×10至2000×2000像素之间！");
                    return;
                }
            }
            else {
                path = (curControl as ListEraserableEffectProperty).ImgPath;
            }
            // Set only after the size check, so a rejected image leaves the loader idle; it is
            // cleared in ExtractResponse or in the catch blocks of the two callbacks.
            EditorViewModel.Loader.IsBusy = true;

            FileInfo fileInfo = new FileInfo(path);
            var fileName = fileInfo.Name.ToString();
            var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var f = new byte[fs.Length];

            fs.Read(f, 0, f.Length);
            string binary = Convert.ToBase64String(f);

            fs.Close();

            // Hand-built JSON: f is the base64 file, t the type, n the file name, rt and param are
            // quoted strings and ro is fixed at "0". Values are concatenated as they are, and
            // param is formatted with the current culture.
            postData = "{\"f\":\"" + binary + "\",\"t\":" + type + ",\"n\":\"" + fileName + "\",\"rt\":\"" + rt + "\",\"param\":\"" + param + "\",\"ro\":\"0\"}";

            Uri uri = new Uri(ImageEditorConfig.Server_Url + "/UploadCosmetology.aspx", UriKind.Absolute);
            var request = (HttpWebRequest)HttpWebRequest.Create(uri);
            request.Method = "POST";
            request.AllowReadStreamBuffering = true;
            request.ContentType = "multipart/form-data";

            request.BeginGetRequestStream(new AsyncCallback(RequestReady), request);
        }

        private void RequestReady(IAsyncResult asyncResult)
        {
            try
            {
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;

            // Any failure here or while writing is caught below and reported on the UI thread
            // through Dispatcher, which also clears the busy flag.
            Stream requestStream = request.EndGetRequestStream(asyncResult);
            StreamWriter sw = new StreamWriter(requestStream);

            sw.Write(this.postData);

            // Closing the writer completes the request body, which has to be finished before
            // BeginGetResponse.
            sw.Close();
            sw.Dispose();

            request.BeginGetResponse(ResponseReady, request);
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(ex.Message);
                });
            }
        }

        private void ResponseReady(IAsyncResult asyncResult)
        {
            try
            {
                HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
                // EndGetResponse throws for failed requests, including HTTP error statuses, which
                // lands in the catch below.
                WebResponse response = request.EndGetResponse(asyncResult);

                // A plain SynchronizationContext posts to the thread pool rather than the UI
                // thread; it is used only when the constructor found no current context.
                if (this.syncContext == null)
                {
                    this.syncContext = new SynchronizationContext();
                }

                this.syncContext.Post(ExtractResponse, response);

            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(ex.Message);
                });
            }
        }

        private void ExtractResponse(object state)
        {
            EditorViewModel.Loader.IsBusy = false;
            WebResponse response = state as WebResponse;

            // 读取返回信息
            Stream dataStream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(dataStream);
            string responseFromServer = new StreamReader(dataStream).ReadToEnd();

            APIJsonMessage result = null;

            result = Helps.GetOjectFromJson<APIJsonMessage>(result, responseFromServer);

            // code 0 means data holds the result image as base64; any other code shows msg and
            // leaves IsColorImage set, so the next request resends the saved temp file.
            if (result.code == 0)
            {
                // 解析返回图片
                byte[] buff = Convert.FromBase64String(result.data);

                var img = new BitmapImage();
                img.SetSource(new MemoryStream(buff));

                (curControl as PropertyBase).EditingImage = img;

                //删除临时文件

                var path = (curControl as ListEraserableEffectProperty).ImgPath;

                string[] files = { path };
                // The temp file is deleted and IsColorImage cleared, so the next effect starts
                // from the new EditingImage.
                Helps.DeleteTempfiles(files);
                (curControl as PropertyBase).IsColorImage = false;
            }
            else
            {
                MessageBox.Show(result.msg);
            }

            response.Close();
            dataStream.Close();
            dataStream.Dispose();
            streamReader.Close();
            streamReader.Dispose();
        }
        /// <summary>
        /// 保存一张图片到本地
        /// </summary>
        /// <param name="image">要保存的图片</param>
        public string SaveImage(BitmapSource image,string suffix)
        {
            // The name is a 14-digit timestamp followed by a random number from 1000 to 9999,
            // since Next excludes its upper bound.
            string newFileName;
            string ramStr;
            //定义一个随机数，防止图片重名
            Random rd = new Random();
            ramStr = rd.Next(1000, 10000).ToString();
            newFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ramStr;
                //图片的文件名

            string dir = ImageEditorConfig.Cache_Img;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // dir is concatenated directly, so Cache_Img must end with a path separator.
            var localFilePath = dir + newFileName + "." + suffix;//存储在本机的路径
            FileStream fs = new FileStream(localFilePath, FileMode.OpenOrCreate);//定义文件流存储到你指定的文件夹中
            try
            {
                ////将图片写到path路径下（注，这里image必须是WriteableBitmap的对象）
                var wbmap = new WriteableBitmap(image);
                // Only the exact string "png" takes the ImageTools PNG path; every other suffix is
                // written as JPEG.
                if (suffix == "png")
                {
                    var enc = new PngEncoder();
                    ExtendedImage i = wbmap.ToImage();
                    i.WriteToStream(fs, newFileName + "." + suffix);
                }
                //JPEG
                else {
                    var extImage = new SolidColorBrush { Color = Colors.White };
                   
                    // JPEG has no alpha, so the bitmap is drawn over a white canvas of the same
                    // pixel size and transparent areas come out white.
                    var c = new Canvas { Background = extImage, Width = wbmap.PixelWidth, Height = wbmap.PixelHeight, };
                    c.Children.Add(new System.Windows.Controls.Image { 
                        Source = wbmap, Width = wbmap.PixelWidth, Height = wbmap.PixelHeight
                    });
                    var image2 = new WriteableBitmap(c, null);
                    image2.Invalidate();
                    SaveToJpgFile(image2, fs);
                }
            }
            catch (Exception writeExp)
            {
                        writeExp.Message.Replace("Out Of Memory","内存不足");
                        throw;
            }
            finally
            {
                fs.Close();
                GC.Collect();
            }
            return localFilePath;
        }
        /// <summary>
        /// 将wpf图片写入jpg格式文件.
        /// </summary>
        /// <param name="bitmap">wpf图片.</param>
        /// <param name="fs">导出图片的目标流.</param>
        private static void SaveToJpgFile(WriteableBitmap bitmap, Stream fs)
        {
            //宽度和高度
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            //获取所有像素点信息
            int size = 3;

            // Three planes indexed [x, y], holding red, green and blue in that order.
            byte[][,] raster = new byte[size][,];

            for (int i = 0; i < size; i++)
            {
                raster[i] = new byte[width, height];
            }

            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // Pixels is row-major ARGB; the shifts keep the red, green and blue bytes and
                    // drop alpha, e.g. 0xFF336699 gives 0x33, 0x66, 0x99.
                    int pixcolor = bitmap.Pixels[width * y + x];
                    raster[0][x, y] = (byte)(pixcolor >> 16);
                    raster[1][x, y] = (byte)(pixcolor >> 8);
                    raster[2][x, y] = ((byte)(pixcolor >> 0));
                }

            ColorModel model = new ColorModel { colorspace = ColorSpace.RGB };
            Image img = new Image(model, raster);

            MemoryStream ms = new MemoryStream();
            JpegEncoder encoder = new JpegEncoder(img, 100, ms);
            encoder.Encode();
            // Rewind so the whole encoded buffer can be read back and copied into fs.
            ms.Seek(0, SeekOrigin.Begin);
            var bytes = new byte[ms.Length];
            ms.Read(bytes, 0, (int)ms.Length);
            fs.Write(bytes, 0, bytes.Length);
        }

        void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            Catch();
        }
        /// <summary>
        /// 解决原做笔刷效果功能，替换笔刷功能后，造成的缺陷
        /// </summary>
        public void Catch()
        {
            // Renders the control as it currently appears and passes that bitmap to the property's
            // UpdateImage.
            WriteableBitmap writeableBitmap = new WriteableBitmap(this, null);
            (this.DataContext as PropertyBase).UpdateImage(writeableBitmap);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Same unsubscription as ColorControl_Unloaded; removing a handler that is no longer
            // attached does nothing.
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }
    }
}

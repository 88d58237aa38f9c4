/*
 * Crops the edited image by the position, size and angle held in `ad`, uploads the result as a PNG
 * to the server's matting page and shows the image sent back. `Catch` runs `cut`, then `Upload`,
 * which saves the PNG and fills `uploadPath` and `postData` before starting the request.
 * `RequestReady` and `ResponseReady` run as asynchronous callbacks that read those two fields.
 * `ExtractResponse` is then posted through the captured `syncContext`. For mode 7 the returned
 * mask goes through a timed chain of `convert` commands, and `ResultBi` polls for the final file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FluxJpeg.Core;
using FluxJpeg.Core.Encoder;
using ImageTools;
using ImageTools.IO;
using Stream = System.IO.Stream;
using Image = System.Windows.Controls.Image;
using System.Threading;
using System.Net;
using Quarafen.ImageEditor;

namespace Quarafen.ImageEditor
{
    public partial class MatControl : UserControl,ICatchUserControl
    {
        #region 抠图辅助协助程序
        /// <summary>
        /// Captured in the constructor so `ResponseReady` can post `ExtractResponse` back to the
        /// creating thread; if it is null, a plain `SynchronizationContext` is used instead, which
        /// posts to the thread pool.
        /// </summary>
        private SynchronizationContext syncContext;
        /// <summary>
        /// `Upload` resets this to false. When it is true, `ExtractResponse` shows `js.data` as
        /// text and does not decode it as an image.
        /// </summary>
        public static bool showMessage;
        /// <summary>
        /// JSON text built by `Upload` and written after the PNG bytes in the request body by
        /// `RequestReady`.
        /// </summary>
        private string postData = string.Empty;
        /// <summary>
        /// Path of the PNG saved by `Upload`. `RequestReady` reads it later on a callback thread,
        /// so it must hold the file of the request in flight.
        /// </summary>
        private string uploadPath = string.Empty;
        #endregion

        #region 构造器
        public MatControl()
        {
            InitializeComponent();
            // The constructor runs on the thread that creates the control, so this is the context
            // `ExtractResponse` is posted to.
            this.syncContext = SynchronizationContext.Current;

            this.Loaded += new RoutedEventHandler(this.CutControl_Loaded);
            Unloaded += CutControl_Unloaded;
            // Passes the scale as a percentage, e.g. a scale of 0.5 gives 50.
            this.ad.UpdateByScaleChanged(EditorViewModel.scale * 100);
        }

        

       
        #endregion

        #region 事件处理
        #region 窗体处理事件，切换到剪切时，订阅剪切属性变化事件

        /// <summary>
        /// Removes the handlers that Loaded added, so a control loaded again is not subscribed
        /// twice; removing with a new delegate works because delegates compare by target and
        /// method.
        /// </summary>
        void CutControl_Unloaded(object sender, RoutedEventArgs e)
        {
            MatProperty mp = this.DataContext as MatProperty;
            mp.CatchCommandEvent -= new EventHandler(ct_CatchCommandEvent);
            mp.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ct_PropertyChanged);
            // Only when the app is unloading and no payment is due is the shown image kept as the
            // editing image.
            if (!PropertyBase.mustPay && PropertyBase.AppUnloading)
            {
                PropertyBase.editingImage = imagedesplay.Source as BitmapSource;
            }
        }

        // 切换到剪切时，订阅剪切属性变化事件
        void CutControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading runs `Catch` at once, so entering the tool cuts and uploads before any
            // command is given.
            var collect = this.DataContext as MatProperty;
            Catch();
            collect.CatchCommandEvent += new EventHandler(ct_CatchCommandEvent);
            collect.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ct_PropertyChanged);
        }

        void ct_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // "UpdateImage" is used only as a signal: the shown image is pushed into the property
            // and `IsCatchBeforeUnload` is set.
            if (e.PropertyName == "UpdateImage")
            {
                (this.DataContext as PropertyBase).UpdateImage(this.imagedesplay.Source as BitmapSource);
                (this.DataContext as PropertyBase).IsCatchBeforeUnload = true;
            }
        }

        /// <summary>
        /// 订阅抠图事件，并执行剪切动作
        /// </summary>
        void ct_CatchCommandEvent(object sender, EventArgs e)
        {
            // `Catch` only starts the upload, so the dialog opens before the server has answered.
            Catch();
            // The matting kept when the tool is left (MatProperty.MattedImage) is the one MatTypeSelectDialog makes.
            new MatTypeSelectDialog(this.DataContext as MatProperty).ShowDialog();
        }
        #endregion

        #region 根据x,y,angle 和ColorFilter进行抠图

        /// <summary>
        /// 保存图片到磁盘。生成文件名根据系统时间自动生成
        /// </summary>
        public string SaveImage(BitmapSource image, string suffix)
        {
            // The name is a 14-digit time stamp to the second plus a random number from 1000 to
            // 9999, giving 18 digits before the suffix.
            Random r = new Random();
            string templateName = r.Next(1000, 10000).ToString();
            string filename = DateTime.Now.ToString("yyyyMMddHHmmss") + templateName;
            string imgDir = Config.ImageEditorConfig.Cache_Img;
            if (!Directory.Exists(imgDir))
            {
                Directory.CreateDirectory(imgDir);
            }
            // The cache folder is joined without a separator, so its configured path must already
            // end with one.
            imgDir = imgDir + filename + "." + suffix;
            Stream ms = new System.IO.FileStream(imgDir, System.IO.FileMode.OpenOrCreate);
            try
            {
                var bitmap = new WriteableBitmap(image);
                // PNG keeps the alpha channel. Any other suffix draws the bitmap on a white canvas
                // first, so transparent pixels become white in the JPEG.
                if (suffix == "png")
                {
                    var eimg = bitmap.ToImage();
                    eimg.WriteToStream(ms, filename + "." + suffix);
                }
                else
                {
                    var backGroundColor = new SolidColorBrush() { Color = Colors.White };
                    var canvas = new Canvas
                       {

                           Background = backGroundColor,
                           Width = bitmap.PixelWidth,
                           Height = bitmap.PixelHeight,
                       };
                    canvas.Children.Add(
                        new Image()
                            {
                                Source = bitmap,
                                Width = bitmap.PixelWidth,
                                Height = bitmap.PixelHeight,
                            });
                    // Rendering the canvas gives one bitmap with the white background and the
                    // image merged.
                    WriteableBitmap jpegbit = new WriteableBitmap(canvas, null);
                    jpegbit.Invalidate();
                    SaveToJpgFile(jpegbit, ms);
                }
            }
            catch (Exception ex)
            {
                // Failures are passed on to the caller, so no path is returned for a missing or
                // partial file.
                ex.Message.Replace("Out Of Memory", "内存不足");
                throw;
            }
            finally
            {
                ms.Close();
                GC.Collect();

            }
            return imgDir;

        }
        /// <summary>
        /// Splits each 32-bit ARGB pixel into R, G and B planes indexed [col,row] and drops alpha.
        /// For example, 0xFF336699 gives 0x33, 0x66 and 0x99. The planes are encoded at quality 100
        /// into memory, then copied whole into `fs`.
        /// </summary>
        static void SaveToJpgFile(WriteableBitmap bitmap, Stream fs)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            int bands = 3;
            byte[][,] raster = new byte[bands][,];
            for (int i = 0; i < bands; i++)
            {
                raster[i] = new byte[width, height];
            }

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int pixel = bitmap.Pixels[width * row + col];

                    raster[0][col, row] = (byte)(pixel >> 16);
                    raster[1][col, row] = (byte)(pixel >> 8);
                    raster[2][col, row] = (byte)pixel;
                }
            }

            ColorModel model = new ColorModel { colorspace = ColorSpace.RGB };
            FluxJpeg.Core.Image outputImg = new FluxJpeg.Core.Image(model, raster);
            MemoryStream memoryStream = new MemoryStream();
            JpegEncoder encoder = new JpegEncoder(outputImg, 100, memoryStream);
            encoder.Encode();
            // Rewinds the stream, since the encoder leaves its position at the end.
            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] buff = new byte[memoryStream.Length];
            memoryStream.Read(buff, 0, (int)memoryStream.Length);
            fs.Write(buff, 0, buff.Length);
        }

        /// <summary>
        /// 剪切并更新图片（用于点击蒙板，设置颜色后剪切）
        /// </summary>
        public BitmapSource cut()
        {
            PropertyBase p = this.DataContext as PropertyBase;
            // The crop size is cut to whole pixels; `ad` also gives the offset and the rotation
            // angle.
            int width = (int)this.ad.Width;
            int height = (int)this.ad.Height;
            double angle = this.ad._angle;
            double x = this.ad._x;
            double y = this.ad._y;
            this.cccc.Width = width;
            this.cccc.Height = height;
            // When there is no offset, no rotation and the size equals the image size, the stored
            // editing image is returned unchanged and nothing is rendered.
            if (x == 0 && y == 0 && width == p.ImageWidth && height == p.ImageHeight && this.ad._angle == 0)
            {
                return PropertyBase.editingImage;
            }
            // The two rotations get opposite angles.
            trRotate1.Angle = angle;
            trRotate.Angle = -angle;
            trTranslate1.X = x;
            trTranslate1.Y = y;
            root.Width = width;
            root.Height = height;
            // Shifting `bg` by -x, -y moves the crop origin to 0,0, so the render at `ad` size
            // captures just the chosen area.
            Canvas.SetLeft(bg, -x);
            Canvas.SetTop(bg, -y);
            WriteableBitmap wbmp = new WriteableBitmap((int)this.ad.Width, (int)this.ad.Height);
            wbmp.Render(cccc, null);
            wbmp.Invalidate();
       
            return wbmp;
        }
        #endregion

        #region 剪切、上传、显示
        public void Catch()
        {
            // The selected mode is sent to the server as "t".
            int type = (int)MatProperty.SelectedMatModeClass.Mode;
            var img = cut();
            Upload(img, type);
        }

        /// <summary>
        /// 处理上传图片
        /// </summary>
        private void Upload(BitmapSource image,int type)
        {
            showMessage = false;
            // Saved as PNG so the crop's transparency reaches the server.
            string url = SaveImage(image, "png");
            // The busy flag stays on until `ExtractResponse`, `ResultBi` or an error handler
            // clears it.
            EditorViewModel.Loader.IsBusy = true;
            uploadPath = url;
            FileInfo file = new FileInfo(url);
            string name = file.Name.ToString();

            FileStream fs = new FileStream(url, FileMode.Open,FileAccess.Read,FileShare.ReadWrite);
            byte[] buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            String string1 = Convert.ToBase64String(buffer);
            fs.Close();
            // With type 3 and name "a.png" this gives {"t":3,"w":"569","h":"335","n":"a.png"}.
            postData = "{\"t\":" + type + ",\"w\":\"569\",\"h\":\"335\",\"n\":\"" + name + "\"}";

            // The page name is appended with a leading slash, so `Server_Url` must not end with
            // one.
            var uri = new Uri(Config.ImageEditorConfig.Server_Url + "/UploadMatNew.aspx", UriKind.Absolute);
            HttpWebRequest hwr = (HttpWebRequest)HttpWebRequest.Create(uri);

            hwr.Method = "POST";
            hwr.AllowReadStreamBuffering = true;
            hwr.ContentType = "multipart/form-data";
            // Work continues in `RequestReady` on a callback thread.
            hwr.BeginGetRequestStream(new AsyncCallback(RequestReady), hwr);
        }

        private void PushData(FileInfo file, Stream output)
        {
            // Copies in 4096-byte blocks until `Read` returns 0.
            byte[] buffer = new byte[4096];
            int bytesRead = 0;
            Stream input = file.OpenRead();
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
            input.Close();
        }

        private void RequestReady(IAsyncResult asyncResult)
        {
            Stream output = null;
            try
            {
                HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
                output = request.EndGetRequestStream(asyncResult);
                FileInfo fileInfo = new FileInfo(uploadPath);
                // The body is the raw PNG bytes followed at once by the `postData` JSON.
                PushData(fileInfo, output);
                StreamWriter stOut = new StreamWriter(output);
                stOut.Write(postData);
                stOut.Close();
                stOut.Dispose();
                // Closing the writer also closes `output`; setting it to null stops the catch
                // block from closing it a second time.
                output = null;
                request.BeginGetResponse(new AsyncCallback(ResponseReady), request);
            }
            catch (Exception ex)
            {
                if (output != null)
                {
                    output.Close();
                }
                // Callbacks do not run on the UI thread, so the busy flag and the message go
                // through the Dispatcher.
                base.Dispatcher.BeginInvoke(() =>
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
                // `EndGetResponse` throws when the request failed, and the catch block reports
                // that error.
                WebResponse response = request.EndGetResponse(asyncResult);
                if (this.syncContext == null)
                {
                    this.syncContext = new SynchronizationContext();
                }
                syncContext.Post(ExtractResponse, response);
            }
            catch (Exception ex)
            {
                base.Dispatcher.BeginInvoke(() =>
                {
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(ex.Message);
                });
            }
        }
        private void ExtractResponse(object state)
        {
            // Busy clears first; the mode 7 branch sets it again through `CallExe`.
            EditorViewModel.Loader.IsBusy = false;
            WebResponse response = state as WebResponse;
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            StreamReader itemReader = new StreamReader(stream);
            String content = itemReader.ReadToEnd();
            MessageBox.Show(content);
            APIJsonMessage js = null;
            js = Helps.GetOjectFromJson(js, content);
            // Code 0 means success: `data` holds a base64 image, or message text when
            // `showMessage` is set. Any other code shows `msg`.
            if (js.code == 0)
            {
                (this.DataContext as PropertyBase).MustPay = true;//无论点什么按钮抠图后都是需要付钱的，只有撤销后才是重新开始。
                if (showMessage)
                {
                    MessageBox.Show(js.data);
                    return;
                }
                byte[] bt;
                bt = Convert.FromBase64String(js.data);
                var bmp = new BitmapImage();
                bmp.SetSource(new MemoryStream(bt));
                int mattype = (int)MatProperty.SelectedMatModeClass.Mode;
                // With the delays as given, the first `convert` runs 2000 after this point, the
                // second at 4000 and the third at 8000. `ResultBi` starts at 18000 and polls for
                // up to ten more looks. Each step relies only on these delays, not on the previous
                // command having finished.
                if (mattype == 7)
                {
                    // Saving as jpg makes the base image's transparent areas white, which the last
                    // command turns transparent again.
                    string filebase = SaveImage((this.DataContext as PropertyBase).EditingImage, "jpg");
                    var maskImage = SaveImage(bmp, "png");
                    Random r = new Random();
                    string templateName = r.Next(1000, 10000).ToString();
                    string filename = DateTime.Now.ToString("yyyyMMddHHmmss") + templateName;
                    string imgDir = Config.ImageEditorConfig.Cache_Img;
                    string _filename = imgDir + filename + "_width.png";
                    string _mask = imgDir + filename + "_mask.png";
                    string _base=imgDir + filename + "_base.png";

                    // The black pixels of the returned mask become transparent.
                    string command = "convert \"" + maskImage + "\" -transparent black \"" + _mask + "\"";//抠出蒙板
                    CallExe(command);
                    UIHelper.SetTimeout(2000, new Action(delegate()
                    {
                        // Composites the base image atop the mask, so only the base pixels that
                        // fall on the mask's opaque area are kept.
                        string post_command = "convert \"" + filebase + "\" -compose atop \"" + _mask + "\" -composite \"" + _base + "\"";
                        CallExe(post_command);
                        UIHelper.SetTimeout(4000, new Action(() =>
                        {
                                    // White becomes transparent, which includes the areas
                                    // flattened to white when the base was saved as jpg.
                                    string command4 = "convert \"" + _base + "\" -transparent white \"" + _filename + "\"";//抠出人像的透明图并命名为1_width.png
                                    CallExe(command4);
                                    UIHelper.SetTimeout(12000, new Action(() =>
                                    {
                                        ResultBi(_filename);
                                    }));
                        }));
                    }));
                }
                else
                {
                    // In the other modes the returned image replaces the display, and `ad` is
                    // sized to match it.
                    imagedesplay.Source = bmp;
                    (this.DataContext as PropertyBase).ImageWidth = bmp.PixelWidth;
                    (this.DataContext as PropertyBase).ImageHeight = bmp.PixelHeight;
                    this.ad.Width = bmp.PixelWidth;
                    this.ad.Height = bmp.PixelHeight;
                    Helps.DeleteTempfiles(null);
                }
                // After a result, the crop offset and angle start from zero again.
                this.ad._x = 0;
                this.ad._y = 0;
                this.ad._angle = 0;
            }
            else
            {

                MessageBox.Show(js.msg);
            }
            response.Close();
            stream.Close();
            stream.Dispose();
            reader.Close();
            reader.Dispose();
        }
        #endregion

        /// <summary>
        /// Looks for the file every second, at most <paramref name="times"/> times; if it is still missing at the last
        /// look, the busy indicator clears and a timeout message is shown.
        /// </summary>
        private bool ResultBi(string file, int times = 10)
        {
            bool exist = false;
            exist = File.Exists(file);
            if (exist)
            {
                FileStream fs1 = new FileStream(file, FileMode.Open,FileAccess.Read,FileShare.ReadWrite);
                byte[] buffer1 = new byte[fs1.Length];
                fs1.Read(buffer1, 0, buffer1.Length);
                // Encoding to base64 and decoding it gives back the same bytes.
                string string2 = Convert.ToBase64String(buffer1);
                byte[] bt2 = Convert.FromBase64String(string2);
                var bmp = new BitmapImage();
                bmp.SetSource(new MemoryStream(bt2));

                imagedesplay.Source = bmp;
                (this.DataContext as PropertyBase).ImageWidth = bmp.PixelWidth;
                (this.DataContext as PropertyBase).ImageHeight = bmp.PixelHeight;
                this.ad.Width = bmp.PixelWidth;
                this.ad.Height = bmp.PixelHeight;
                EditorViewModel.Loader.IsBusy = false;
                Helps.DeleteTempfiles(null);
            }
            else if (times > 1)
            {
                UIHelper.SetTimeout(1000, new Action(() =>
                {
                    ResultBi(file, times - 1);
                }));
            }
            else
            {
                EditorViewModel.Loader.IsBusy = false;
                MessageBox.Show("生成图片超时");
            }
            return exist;
        }
        /// <summary>
        /// Sets busy, then runs the command after a 2000 delay by passing "/c " plus the command to
        /// `Helps.ExcuteCommand`. Exceptions are swallowed, so a failed command only shows up later
        /// as the timeout in `ResultBi`.
        /// </summary>
        private void CallExe(string command)
        {
             EditorViewModel.Loader.IsBusy = true;
            UIHelper.SetTimeout(2000, new Action(() =>
            {
                try
                {
                    string _command = command;
                    Helps.ExcuteCommand(string.Format(@"/c {0}", _command));
                }
                catch
                {

                }
            }));

        }


        /// <summary>
        /// Sizes `ad` to the canvas on its first size change and zeroes the offset; the handler
        /// then removes itself, so later resizes are ignored.
        /// </summary>
        private  void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ad.Width = e.NewSize.Width;
            this.ad.Height = e.NewSize.Height;
            this.ad._x = 0;
            this.ad._y = 0;
            (sender as Canvas).SizeChanged -= new SizeChangedEventHandler(Canvas_SizeChanged);//在面板加载完成后还是存在滞时情况，所以在这里去掉更新加载的事件监听
        }
        #endregion
    }
    
}

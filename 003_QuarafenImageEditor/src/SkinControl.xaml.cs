/*
 * Takes the visible part of the editing image as a bitmap, saves it as a PNG in the image cache
 * folder, and posts it as base64 in a JSON body together with the Sharp, Smooth and White values
 * of the SkinProperty data context. A Catch command from the data context starts the chain cut,
 * Upload, RequestReady, ResponseReady and ExtractResponse. The two middle steps run as
 * HttpWebRequest callbacks off the UI thread, and the reply is handed back through the
 * SynchronizationContext captured in the constructor. The postData field carries the body from
 * Upload to RequestReady. A reply with code 0 replaces the displayed image and resets the ad
 * element to the new size with no offset or rotation.
 */
using FluxJpeg.Core;
using FluxJpeg.Core.Encoder;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using ImageTools;
using System.Threading;
using System.Windows.Printing;
using Quarafen.ImageEditor.Config;


namespace Quarafen.ImageEditor
{
    public partial class SkinControl : UserControl, ICatchUserControl
    {
        /// <summary>
        /// Set by Upload and read by RequestReady, which writes it to the request stream; nothing
        /// else uses it.
        /// </summary>
        private string postData = string.Empty; // 提交的数据
        /// <summary>
        /// Captured in the constructor, which runs on the UI thread, so ResponseReady can run
        /// ExtractResponse on that thread; a plain SynchronizationContext is only made if none was
        /// there.
        /// </summary>
        private SynchronizationContext syncContext; // 用于UI线程和多线程之间的切换


        public SkinControl()
        {
            this.InitializeComponent();
         
             syncContext = SynchronizationContext.Current;
             Loaded += new RoutedEventHandler(CutControl_Loaded);
             this.Unloaded += new RoutedEventHandler(CutControl_Unloaded);
          
          
             // The zoom factor is passed as a percentage, e.g. a scale of 0.5 gives 50.
             this.ad.UpdateByScaleChanged(EditorViewModel.scale*100);
          
        }

        /// <summary>
        /// Removes the same two handlers that Loaded adds, so the data context stops calling this
        /// control once it leaves the tree; delegates made from the same method and target compare
        /// equal, so the new instances remove the old ones.
        /// </summary>
        void CutControl_Unloaded(object sender, RoutedEventArgs e)
        {
           SkinProperty sp = this.DataContext as SkinProperty;
           sp.CatchCommandEvent-=new EventHandler(ct_CatchCommandEvent);
           sp.PropertyChanged-=new PropertyChangedEventHandler(ct_PropertyChanged);
        }

        void CutControl_Loaded(object sender, RoutedEventArgs e)
        {
            SkinProperty sp = this.DataContext as SkinProperty;
            sp.CatchCommandEvent += new EventHandler(ct_CatchCommandEvent);
            sp.PropertyChanged += new PropertyChangedEventHandler(ct_PropertyChanged);
        }

        /// <summary>
        /// An "UpdateImage" notification copies the displayed result into the PropertyBase; other
        /// property names are ignored here.
        /// </summary>
        void ct_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UpdateImage")
            {
                (this.DataContext as PropertyBase).UpdateImage(this.imagedesplay.Source as BitmapSource);
            }
        }

        void ct_CatchCommandEvent(object sender, EventArgs e)
        {
           Catch();
        }
        /// <summary>
        /// The file name is a 14-digit timestamp followed by a random number from 1000 to 9999, and
        /// it is joined to Cache_Img with plain string concatenation, so that setting must already
        /// end with a path separator. The full path is returned for the caller to read back.
        /// </summary>
        public string SaveImage(BitmapSource image, string suffix)
        {

            Random r = new Random();
            string rn = r.Next(1000, 10000).ToString();
            string filename = System.DateTime.Now.ToString("yyyyMMddHHmmss") + rn;
            string p = ImageEditorConfig.Cache_Img;
            if (!Directory.Exists(p))
            {
                Directory.CreateDirectory(p);//建立文件夹
            }
         
            p = p + filename + "." + suffix;
            
            FileStream fileStream = new FileStream(p, FileMode.Create);
            try
            {
                WriteableBitmap bitmap = new WriteableBitmap(image);
                if (suffix == "png")
                {
                    // PNG keeps the alpha channel, so it is encoded directly from the bitmap.
                    ExtendedImage img = bitmap.ToImage(1);
                    img.WriteToStream(fileStream, filename + "." + suffix);
                }
                else
                {
                    SolidColorBrush brush = new SolidColorBrush();
                    brush.Color = Colors.White;
                    // JPEG has no alpha, so the bitmap is drawn over an opaque white canvas and
                    // rendered again; transparent pixels then come out white and every pixel of
                    // the new bitmap is fully opaque.
                    Canvas canvas = new Canvas { Background = brush, Width = bitmap.PixelWidth, Height = bitmap.PixelHeight };
                    canvas.Children.Add(new System.Windows.Controls.Image { Source = bitmap, Width = bitmap.PixelWidth, Height = bitmap.PixelHeight });
                    WriteableBitmap map = new WriteableBitmap(canvas, null);
                    map.Invalidate();
                    SaveToJpgFile(map, fileStream);
                }




            }
            catch (Exception ex)
            {
                // The exception is passed on, so a failed save is not uploaded.
                string s = ex.Message.Replace("Out Of Memory", "内存不足");
                throw;
            }
            finally
            {
                // The file is closed even when encoding throws, and GC.Collect then frees the
                // large bitmaps built for the save.
                fileStream.Close();
                GC.Collect();
            }
            return p;
        }
        /// <summary>
        /// Splits each packed pixel into separate red, green and blue planes indexed [column, row],
        /// as the FluxJpeg Image expects. The JPEG is encoded into memory at quality 100 and then
        /// copied to fs. For example, a pixel 0xFF336699 gives 0x33, 0x66 and 0x99, and the top
        /// byte (alpha) is dropped, which is fine because the caller made every pixel opaque.
        /// </summary>
        private static void SaveToJpgFile(WriteableBitmap bitmap, Stream fs)
        {
            int w = bitmap.PixelWidth;
            int h = bitmap.PixelHeight;
            int band = 3;

            byte[][,] raster = new byte[band][,];
            for (int i = 0; i < band; i++) raster[i] = new byte[w, h];

            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    // Pixels is row-major, so in a bitmap 10 pixels wide the pixel at column 2,
                    // row 1 is index 12.
                    int pixel = bitmap.Pixels[w * row + col];
                    raster[0][col, row] = (byte)(pixel >> 16);
                    raster[1][col, row] = (byte)(pixel >> 8);
                    raster[2][col, row] = (byte)pixel;
                }
            }

            //creates a ColorModel that describes the color format of the raster
            ColorModel model = new ColorModel { colorspace = ColorSpace.RGB };

            //creates a FluxJpeg Image object
            FluxJpeg.Core.Image img = new FluxJpeg.Core.Image(model, raster);

            //create a stream to write the bitmap to
            MemoryStream stream = new MemoryStream();

            //create an encoder that reads from the image object and writes to
            //the stream with JPEG quality 100
            JpegEncoder encoder = new JpegEncoder(img, 100, stream);

            //encode the image as a JPEG file
            encoder.Encode();

            // Encoding leaves the position at the end, so without rewinding the Read would copy no
            // bytes.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            //保存跟踪结果为jpg图片
            fs.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 截取
        /// </summary>
        /// <returns></returns>
        public BitmapSource cut()
        {
            // Sizes the cccc canvas to the ad element, applies ad's rotation and offset to the
            // transforms, and renders cccc into a new bitmap of the same size.
            PropertyBase pb = this.DataContext as PropertyBase;
            int win_w = (int)(this.ad.Width);
            int win_h = (int)(this.ad.Height);
            
            double angle = ad._angle;
            double tran_x = ad._x;
            double tran_y = ad._y;

            cccc.Width = win_w;
            cccc.Height = win_h;

            // When there is no offset, no rotation and ad matches the image size, the stored
            // editing image is returned as it is, and no render is done.
            if (tran_x == 0 && tran_y == 0 && win_w == pb.ImageWidth && win_h == pb.ImageHeight && ad._angle == 0)
                return PropertyBase.editingImage;


            // The two rotate transforms get opposite angles, e.g. 30 and -30.
            trRotate1.Angle = angle;
            trRotate.Angle = -angle;
            trTranslate1.X = tran_x;
            trTranslate1.Y = tran_y;

            root.Width = win_w;
            root.Height = win_h;

            // bg is moved by the negative of ad's offset.
            Canvas.SetLeft(bg, -tran_x);
            Canvas.SetTop(bg, -tran_y);


             // The size is truncated to whole pixels, e.g. a width of 300.7 gives 300.
             WriteableBitmap wbmp = new WriteableBitmap((int)ad.Width, (int)ad.Height);

            wbmp.Render(cccc, null);
            wbmp.Invalidate();
            return wbmp;//传值
 
        }
        /// <summary>
        /// Busy is set before cut runs, and only Upload is inside the try. Its synchronous failures
        /// (saving, reading the file, building the request) clear busy and show the message.
        /// Failures after the request starts are reported by the callbacks instead.
        /// </summary>
        public void Catch()
        {
            EditorViewModel.Loader.IsBusy = true;
            BitmapSource bitmapsource = cut();
            try
            {
                Upload(bitmapsource);
            }
            catch (Exception ex)
            {
                EditorViewModel.Loader.IsBusy = false;
                MessageBox.Show(ex.Message);
            }
        
        }
        /// <summary>
        /// Saves the image as PNG, reads the file back and base64-encodes it into postData, then
        /// starts the POST.
        /// </summary>
        void Upload(BitmapSource image)
        {
            string filename = SaveImage(image, "png");
            double r = (this.DataContext as SkinProperty).Sharp;
            // The invariant culture keeps '.' as the decimal separator, so the number stays valid
            // JSON in any locale; "F1" gives one decimal, e.g. 3 becomes "3.0".
            string rh = r.ToString("F1", CultureInfo.InvariantCulture);

            double p = (this.DataContext as SkinProperty).Smooth;
            string ph = p.ToString("F1", CultureInfo.InvariantCulture);

            double m = (this.DataContext as SkinProperty).White;
            string mb = m.ToString("F1", CultureInfo.InvariantCulture);

            FileInfo finfo = new FileInfo(filename);
            string name = finfo.Name.ToString();
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            string fl = Convert.ToBase64String(buffer);
            fs.Close();
            // Only the name and the base64 data are quoted. The name is digits plus ".png", and
            // base64 uses only letters, digits, '+', '/' and '=', so neither needs escaping. rh,
            // ph and mb are written as bare JSON numbers.
            postData = "{\"f\":\"" + fl + "\",\"n\":\"" + name+"\",\"rh\":"+rh+",\"ph\":"+ph+",\"mb\":"+mb+"}";
            Uri address = new Uri(ImageEditorConfig.Server_Url+"/UploadMY.aspx", UriKind.Absolute);
            var httpRequest = (HttpWebRequest)WebRequest.Create(address);
            httpRequest.Method = "POST";
            httpRequest.AllowReadStreamBuffering = true;
            httpRequest.ContentType = "multipart/form-data";
            // Returns at once; the body is written later in RequestReady on a callback thread.
            httpRequest.BeginGetRequestStream(RequestReady, httpRequest);
        }
        /// <summary>
        /// Runs off the UI thread, which is why errors reach the UI through Dispatcher.BeginInvoke.
        /// </summary>
        private void RequestReady(IAsyncResult asyncResult)
        {
            try
            {
            HttpWebRequest httpRequest = asyncResult.AsyncState as HttpWebRequest;
            StreamWriter sw = new StreamWriter(httpRequest.EndGetRequestStream(asyncResult));
            sw.Write(postData);
            // Closing the writer flushes the body into the request stream before the response is
            // requested.
            sw.Close();
            sw.Dispose();
            httpRequest.BeginGetResponse(new AsyncCallback(ResponseReady), httpRequest);
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(() =>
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
                HttpWebRequest httpRequest = asyncResult.AsyncState as HttpWebRequest;
                // EndGetResponse throws if the request failed, and the catch below then clears
                // busy.
                WebResponse response = httpRequest.EndGetResponse(asyncResult);
                if (syncContext == null) syncContext = new SynchronizationContext();
                // Post runs ExtractResponse on the captured context, because it sets control
                // properties.
                syncContext.Post(new SendOrPostCallback(ExtractResponse), response);  // 执行响应数据的提取工作
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(() => { // 由于来自线程池线程的响应数据，使用线程调度器的线程对象执行UI更新
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(ex.Message);
                }); 
            }
        }
        /// <summary>
        /// Reads the whole reply as text, parses it as an APIJsonMessage, and on code 0 decodes
        /// data as base64 image bytes.
        /// </summary>
        private void ExtractResponse(object state)
        {
            EditorViewModel.Loader.IsBusy = false;
            WebResponse response = state as WebResponse;
            Stream stream = response.GetResponseStream();
            StreamReader sr = new StreamReader(stream);
            //打印服务器返回的数据
            String s = new StreamReader(stream).ReadToEnd();
            APIJsonMessage msg = null;
            msg = Helps.GetOjectFromJson<APIJsonMessage>(msg, s);
            if (msg.code == 0)
            {
                byte[] buffer = Convert.FromBase64String(msg.data);
                BitmapImage img = new BitmapImage();
                img.SetSource(new MemoryStream(buffer));
                imagedesplay.Source = img;

                // bg gets the new image too, and ad is sized to its pixels with zero offset and
                // angle, so the crop frame starts again from the whole new image.
                bg.Source = img;
                (DataContext as PropertyBase).ImageWidth = img.PixelWidth;
                (DataContext as PropertyBase).ImageHeight = img.PixelHeight;
                ad.Width = img.PixelWidth;
                ad.Height = img.PixelHeight;
                ad._x = 0;
                ad._y = 0;
                ad._angle = 0;

                Helps.DeleteTempfiles(null);
            }
            else
            {
                MessageBox.Show(msg.msg);
            }
            response.Close();
            stream.Close();
            stream.Dispose();
            sr.Close();
            sr.Dispose();


        }

        /// <summary>
        /// Makes ad match the canvas on the first size change, then unsubscribes, so later size
        /// changes leave ad's size and offset alone.
        /// </summary>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ad.Width = e.NewSize.Width;
            ad.Height = e.NewSize.Height;
            ad._x = 0;
            ad._y = 0;
            (sender as Canvas).SizeChanged -= this.Canvas_SizeChanged;
        }

     }
}

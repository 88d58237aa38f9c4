/*
 * Replaces the sky of the editing image with one of five bundled style pictures, or with a newly
 * loaded picture, through a server call. When loaded, it fills the SkyChangeProperty style list
 * from embedded resources and listens to that object's property changes. Picking a style while
 * PropertyBase.isColor is set, or an "Upload" notification, saves the base image and the sky image
 * as JPEG files in the cache folder, base64-encodes both into one JSON body, and posts it. The
 * reply goes through RequestReady, ResponseReady and then ExtractResponse on the captured
 * SynchronizationContext. postType decides how a successful reply is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Shapes;
using FluxJpeg.Core;
using ImageTools;
using FluxJpeg.Core.Encoder;

namespace Quarafen.ImageEditor
{
    public partial class SkyChangeControl : UserControl, ICatchUserControl
    {
        /// <summary>
        /// Set in ColorControl_Loaded and used by ColorControl_Unloaded to remove the property
        /// handler.
        /// </summary>
        private SkyChangeProperty cp;

        private string postData = string.Empty; // 提交的数据
        private SynchronizationContext syncContext; // 用于UI线程和多线程之间的切换
        /// <summary>
        /// Starts at 0 and is set to 1 by both request paths in cp_PropertyChanged. With 1, a
        /// successful reply shows the returned image; with 0, the reply data is passed to
        /// InitImage.
        /// </summary>
        int postType = 0;//0:list  1:change

        public SkyChangeControl()
        {
            this.InitializeComponent();
            syncContext = SynchronizationContext.Current;
            this.Unloaded += new RoutedEventHandler(ColorControl_Unloaded);
            this.Loaded += new RoutedEventHandler(ColorControl_Loaded);
          
        }
        /// <summary>
        /// Clearing IsColorImage makes the next style pick save EditingImage again instead of
        /// reusing the file in ImgPath.
        /// </summary>
        void ColorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as PropertyBase).IsColorImage = false;
            PropertyBase ppb = this.DataContext as PropertyBase;
            ppb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
            cp.PropertyChanged-=new PropertyChangedEventHandler(cp_PropertyChanged);
        }
       
        void ColorControl_Loaded(object sender, RoutedEventArgs e)
        {
            PropertyBase ppb = this.DataContext as PropertyBase;
            InitStyle();

            ppb.CatchCommandEvent += new EventHandler(pb_CatchCommandEvent);
            // cp is kept in a field so the handler can be removed from the same object in
            // Unloaded.
            cp = this.DataContext as SkyChangeProperty;
            cp.PropertyChanged += new PropertyChangedEventHandler(cp_PropertyChanged);
        }
        /// <summary>
        /// 初始化样式
        /// </summary>
        private void InitStyle()
        {
            
            InitImage("");
          
        }
        /// <summary>
        /// 加载样式图片
        /// </summary>
        /// <param name="resu"></param>
        public void InitImage(string resu)
        {

            // Builds a new list on every call and assigns it to Styles at the end, so the style
            // list is replaced, not extended.
            List<StyleImage> scenes = new List<StyleImage>();

            string[] sList = {
		        "1.jpg",
                "2.jpg",
                "3.jpg",
                "4.jpg",
                "5.jpg"
	        };

            foreach (string str in sList)
            {
                // A relative component URI loads each picture from the StylePics resource folder
                // of the Quarafen.ImageEditor assembly, not from disk.
                BitmapImage image = new BitmapImage(new Uri("/Quarafen.ImageEditor;component/StylePics/" + str, UriKind.Relative));
                StyleImage _style = new StyleImage()
                {
                    Title = System.IO.Path.GetFileName(str),
                    imgSource = image
                };
                scenes.Add(_style);
            }
            (DataContext as SkyChangeProperty).Styles = scenes;
        }
        void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            Catch();
        }
        public void Catch()
        {
        }
        /// <summary>
        /// Removes only the catch handler; ColorControl_Unloaded also removes it, together with the
        /// property handler.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PropertyBase ppb = this.DataContext as PropertyBase;
            ppb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }



        /// <summary>
        /// Handles three notification names: "Upload" posts a newly loaded picture as the sky,
        /// "SaveImage" pushes the displayed result back as the editing image, and "SelectedStyle"
        /// posts the chosen bundled picture.
        /// </summary>
        void cp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Upload")
            {
                if (!PropertyBase.isColor) return;
                // The flag is cleared before any work, so a repeated "Upload" notification does
                // nothing until isColor is set again. If no picture is loaded, the method returns
                // with the flag already false.
                PropertyBase.isColor = false;
                BitmapSource dest = (DataContext as PropertyBase).EditingImage;
                BitmapSource source = Helps.LoadNewImage();
                if (source == null) return;
                // The current editing image is sent as "n"/"f" and the loaded picture as
                // "sn"/"sf"; both are saved as JPEG first.
                string filename = this.SaveImage(dest, "jpg");
                string fileto = this.SaveImage(source, "jpg");
                // Busy is set only after both saves succeed, so a save that throws leaves the busy
                // state as it was.
                EditorViewModel.Loader.IsBusy = true;
                FileInfo finfo = new FileInfo(filename);
                FileInfo finfo2 = new FileInfo(fileto);
                string name = finfo.Name.ToString();
                string to = finfo2.Name.ToString();
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                string fl = Convert.ToBase64String(buffer);
                fs.Close();

                FileStream fs2 = new FileStream(fileto, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buffer2 = new byte[fs2.Length];
                fs2.Read(buffer2, 0, buffer2.Length);
                string fl2 = Convert.ToBase64String(buffer2);
                fs2.Close();

                this.postType = 1;

               
                // t is sent as the string "1", not as a number.
                this.postData = "{\"n\":\"" + name + "\",\"f\":\"" + fl + "\",\"sn\":\"" + to + "\",\"sf\":\"" + fl2 + "\",\"t\":\"1\"}";
                Uri address = new Uri(Config.ImageEditorConfig.Server_Url + "/UploadRevise.aspx", UriKind.Absolute);
                var httpRequest = (HttpWebRequest)WebRequest.Create(address);
                httpRequest.Method = "POST";
                httpRequest.AllowReadStreamBuffering = true;
                httpRequest.ContentType = "multipart/form-data";
                httpRequest.BeginGetRequestStream(RequestReady, httpRequest);
            }
            // The reply image is only shown in imagedesplay; it becomes the editing image only
            // when this notification passes it to UpdateImage.
            if (e.PropertyName == "SaveImage")
            {
                (this.DataContext as PropertyBase).UpdateImage(this.imagedesplay.Source as BitmapSource);
            }
            // Unlike the "Upload" path, this branch leaves isColor set, so each later pick posts
            // again.
            if (e.PropertyName == "SelectedStyle"&&PropertyBase.isColor)
            {
               PropertyBase.isSave = true;
                StyleImage st = (DataContext as SkyChangeProperty).SelectedStyle;
                // A cleared selection gives null and stops here after isSave has been set.
                if (st == null) return;
                bool check=(this.DataContext as PropertyBase).IsColorImage;
                string finfoname="";
                if (!check)
                {
                    BitmapSource dest = (DataContext as PropertyBase).EditingImage;
                    finfoname = this.SaveImage(dest, "jpg");
                   (DataContext as SkyChangeProperty).ImgPath=finfoname;
                    (this.DataContext as PropertyBase).IsColorImage = true;
                }
                else
                {
                    // The editing image is saved on the first pick, and its path is kept in
                    // ImgPath until a reply deletes that file. EditingImage is not changed, so every
                    // sky is applied to the same base image rather than to the previous result.
                    finfoname = (DataContext as SkyChangeProperty).ImgPath;
                }
              
               
                // The chosen style is written to a new JPEG on every pick, even when the base
                // image file is reused.
                string fileto = this.SaveImage(st.imgSource, "jpg");
                EditorViewModel.Loader.IsBusy = true;
                FileInfo finfo = new FileInfo(finfoname);
                FileInfo finfo2 = new FileInfo(fileto);
                string name = finfo.Name.ToString();
                string to = finfo2.Name.ToString();
                FileStream fs = new FileStream(finfoname, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                string fl = Convert.ToBase64String(buffer);
                fs.Close();

                FileStream fs2 = new FileStream(fileto, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buffer2 = new byte[fs2.Length];
                fs2.Read(buffer2, 0, buffer2.Length);
                string fl2 = Convert.ToBase64String(buffer2);
                fs2.Close();
               
                // The body has the same keys as the "Upload" request, with the style picture as
                // "sn"/"sf".
                postData = "{\"n\":\"" + name + "\",\"f\":\"" + fl + "\",\"sn\":\"" + to + "\",\"sf\":\"" + fl2 + "\",\"t\":\"1\"}";
                this.postType = 1;
                Uri address = new Uri(Config.ImageEditorConfig.Server_Url + "/UploadRevise.aspx", UriKind.Absolute);
                var httpRequest = (HttpWebRequest)WebRequest.Create(address);
                httpRequest.Method = "POST";
                httpRequest.AllowReadStreamBuffering = true;
                httpRequest.ContentType = "multipart/form-data";
                httpRequest.BeginGetRequestStream(RequestReady, httpRequest);
            }
        }
        /// <summary>
        /// Runs on a callback thread: it writes postData into the request stream and then starts
        /// waiting for the response.
        /// </summary>
        private void RequestReady(IAsyncResult asyncResult)
        {
            try
            {
            // 写入Post参数到请求的数据流
            HttpWebRequest httpRequest = asyncResult.AsyncState as HttpWebRequest;
            StreamWriter sw = new StreamWriter(httpRequest.EndGetRequestStream(asyncResult));
            sw.Write(postData);
            // Closing the writer flushes the body before BeginGetResponse is called.
            sw.Close();
            sw.Dispose();
            // 接收响应数据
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
                // EndGetResponse throws when the request failed, and the catch then clears busy on
                // the UI thread.
                WebResponse response = httpRequest.EndGetResponse(asyncResult);
                if (syncContext == null) syncContext = new SynchronizationContext();
                syncContext.Post(new SendOrPostCallback(ExtractResponse), response);  // 执行响应数据的提取工作
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(() =>
                { // 由于来自线程池线程的响应数据，使用线程调度器的线程对象执行UI更新
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(ex.Message);
                }); // 向UI线程传送消息文本
            }
        }
        /// <summary>
        /// Busy is cleared before parsing. Any reply with code 0 sets MustPay, whichever postType
        /// is current.
        /// </summary>
        private void ExtractResponse(object state)
        {
            EditorViewModel.Loader.IsBusy = false;
            WebResponse response = state as WebResponse;
            Stream stream = response.GetResponseStream();
            StreamReader sr = new StreamReader(stream);
            //打印服务器返回的数据
            string _Str = new StreamReader(stream).ReadToEnd();
            APIJsonMessage msg = null;
            msg = Helps.GetOjectFromJson<APIJsonMessage>(msg, _Str);
            if (msg.code == 0)
            {
                (DataContext as PropertyBase).MustPay = true;
              

                if (postType == 0)
                {
                    InitImage(msg.data);
                }
                else if (postType == 1)
                {
                    //背景更换  服务器返回图片的Base64数据

                    byte[] buffer = Convert.FromBase64String(msg.data);
                    BitmapImage img=new BitmapImage();
                    img.SetSource(new MemoryStream(buffer));
                   
                    
                   
                    imagedesplay.Source = img;

                    //删除temp文件夹内文件
                    string fileN = (this.DataContext as SkyChangeProperty).ImgPath;
                    string[] path=   new string[]{fileN};
                    Helps.DeleteTempfiles(path);
                    (this.DataContext as PropertyBase).IsColorImage = false;
                }
                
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
        /// Saves the image under a timestamp plus a random number from 1000 to 9999 in Cache_Img,
        /// creating the folder if needed, and returns the full path. Cache_Img is joined by
        /// concatenation, so it must end with a path separator. PNG is written with alpha; any
        /// other suffix is drawn over white and JPEG-encoded.
        /// </summary>
        public string SaveImage(BitmapSource image, string suffix)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Png files (*.png)|*.png|Jpg files (*.jpg)|*.jpg";
            dialog.DefaultExt = ".png";
            Random r = new Random();
            string rn = r.Next(1000, 10000).ToString();
            string filename = System.DateTime.Now.ToString("yyyyMMddHHmmss") + rn;
            string p = Config.ImageEditorConfig.Cache_Img;
            if(!Directory.Exists(p))
                {
                    Directory.CreateDirectory(p);//建立文件夹
                }
            p = p + filename + "." + suffix;
            //文件存储路径  

            FileStream fileStream = new FileStream(p, FileMode.Create);
            
                try
                {
                    WriteableBitmap bitmap = new WriteableBitmap(image);
                    if (suffix == "png")
                    {
                        ExtendedImage img = bitmap.ToImage(1);
                        img.WriteToStream(fileStream, filename + "." + suffix);
                    }
                    else
                    {
                        SolidColorBrush brush = new SolidColorBrush();
                        brush.Color = Colors.White;
                        // The white canvas fills transparent areas, because JPEG stores no alpha;
                        // the render makes every pixel opaque.
                        Canvas canvas = new Canvas { Background = brush, Width = bitmap.PixelWidth, Height = bitmap.PixelHeight };
                        canvas.Children.Add(new System.Windows.Controls.Image { Source = bitmap, Width = bitmap.PixelWidth, Height = bitmap.PixelHeight});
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
                finally {
                    // The file is closed even when encoding throws; GC.Collect then frees the
                    // temporary bitmaps.
                    fileStream.Close();
                    GC.Collect();
                }
                return p;
        }

        /// <summary>
        /// Splits each packed pixel into red, green and blue planes indexed [column, row] and
        /// encodes them at quality 100. For example, 0xFF336699 gives 0x33, 0x66 and 0x99. The
        /// alpha byte is dropped, which is fine because the caller renders over opaque white.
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
                    // Row-major index: in a bitmap 10 pixels wide, column 2 of row 1 is index 12.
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

            // The encoder leaves the memory stream at its end, so it is rewound before the bytes
            // are copied out.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            //保存跟踪结果为jpg图片
          
                fs.Write(buffer, 0, buffer.Length);
           
        }

    }
}

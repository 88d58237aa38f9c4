/*
 * Crops and rotates the image being edited, and sends it to a server for processing, then shows
 * the image that comes back. Cropping reads the offset, angle and size kept on ad, pushes them
 * into the XAML transforms and renders cccc into a WriteableBitmap. Uploading runs as a chain:
 * Upload saves the displayed image to a cache file, base64-encodes it into a JSON body and starts
 * an async POST; RequestReady writes the body, ResponseReady hands the response to the context
 * captured at construction, and ExtractResponse swaps in the result. EditorViewModel.Loader.IsBusy
 * is set when the chain starts and cleared when it ends in an error message or in ExtractResponse.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using ImageTools;
using ImageTools.IO.Png;
using System.Net.Browser;
using Quarafen.ImageEditor.Config;
using ImageTools.IO;
using System.Windows.Threading;

using FluxJpeg;
using FluxJpeg.Core;
using FluxJpeg.Core.Encoder;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Threading;

namespace Quarafen.ImageEditor
{
    public partial class CutControl : UserControl, ICatchUserControl
    {
        /// <summary>
        /// Request body built in Upload and written out later by RequestReady, which runs on a
        /// callback thread and has no other way to reach it.
        /// </summary>
        private string postData = string.Empty;
        /// <summary>
        /// Captured on the constructing thread so ExtractResponse, which updates UI elements, can
        /// be posted back to it from the response callback.
        /// </summary>
        SynchronizationContext syncContext;
        public CutControl()
        {
            InitializeComponent();

            syncContext = SynchronizationContext.Current;

            // Subscriptions to the DataContext are made in Loaded and removed in Unloaded, so a
            // control that is unloaded and loaded again holds one handler of each kind, not two.
            Loaded += new RoutedEventHandler(CutControl_Loaded);
            Unloaded += new RoutedEventHandler(CutControl_Unloaded);

            // Passes the shared editor scale as a percentage, e.g. a scale of 0.5 becomes 50.
            ad.UpdateByScaleChanged(EditorViewModel.scale * 100);
        }

        void CutControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the handlers from the current DataContext, so it must still be the
            // CutProperty that was subscribed to in Loaded.
            CutProperty ct = DataContext as CutProperty;

            ct.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ct_PropertyChanged);
            ct.CatchCommandEvent -= new EventHandler(ct_CatchCommandEvent);
        }

        void CutControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be a CutProperty by load time; any other value leaves ct null and
            // the next line throws.
            CutProperty ct = DataContext as CutProperty;

            ct.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ct_PropertyChanged);
            ct.CatchCommandEvent += new EventHandler(ct_CatchCommandEvent);
        }

        void ct_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change to SuperScore is the only notification that starts an upload; all others
            // are ignored.
            if (e.PropertyName == "SuperScore")
            {
                this.Upload();
            }
        }

        /// <summary>
        /// Returns the region selected by ad as a bitmap. When the offset is zero, the angle is
        /// zero and the size equals the image size, the region is the whole image, so
        /// PropertyBase.editingImage is returned as is and nothing is rendered.
        /// </summary>
        public BitmapSource cut()
        {
            PropertyBase pb = DataContext as PropertyBase;

            Int32 width = (Int32)ad.Width;
            Int32 height = (Int32)ad.Height;
            double angle = ad._angle;
            double x = ad._x;
            double y = ad._y;

            cccc.Width = width;
            cccc.Height = height;

            if (x == 0 && y == 0 && width == pb.ImageWidth && height == pb.ImageHeight && ad._angle == 0)
            {
                return PropertyBase.editingImage;
            }

            // The two rotations get opposite angles and bg is placed at the negative of the
            // offset, e.g. x = 40, y = 25 puts it at (-40, -25); cccc is sized to the crop before
            // being rendered into a bitmap of the same size.
            trRotate1.Angle = angle;
            trRotate.Angle = -angle;
            trTranslate1.X = x;
            trTranslate1.Y = y;
            root.Width = width;
            root.Height = height;
            Canvas.SetLeft(bg, -x);
            Canvas.SetTop(bg, -y);
            WriteableBitmap WB = new WriteableBitmap((Int32)ad.Width, (Int32)ad.Height);
            WB.Render(cccc, null);
            WB.Invalidate();
            return WB;
        }

        /// <summary>
        /// Returns once the POST has been started; the result arrives later through RequestReady,
        /// ResponseReady and ExtractResponse.
        /// </summary>
        public void Upload()
        {
            EditorViewModel.Loader.IsBusy = true;
            int maxSize = 700000;
            BitmapSource image = imagedesplay.Source as BitmapSource;
            bool rotate = false;
            int param = 1;
            if (image.PixelWidth <= 1920 && image.PixelHeight <= 1080)
            {
                rotate = false;

                // param is the rounded square root of 700000 divided by the pixel count, capped at
                // 4: a 400x300 image has 120000 pixels, 700000 / 120000 = 5 by integer division,
                // sqrt(5) rounds to 2; a 200x100 image gives 35, about 5.9, capped to 4; above
                // 700000 pixels the division gives 0.
                int pixels = image.PixelWidth * image.PixelHeight;
                int witdth = maxSize / pixels;
                param = Convert.ToInt32(Math.Sqrt(witdth)) > 4 ? 4 : Convert.ToInt32(Math.Sqrt(witdth));
            }
            else
            {
                // Images over 1920 wide or 1080 high get param computed the same way; the branch
                // only decides that the saved file is rotated by 90 degrees.
                rotate = true;
                int pixels = image.PixelWidth * image.PixelHeight;
                int witdth = maxSize / pixels;
                param = Convert.ToInt32(Math.Sqrt(witdth)) > 4 ? 4 : Convert.ToInt32(Math.Sqrt(witdth));
            }

            string fileUrl;
            try
            {
                // Any failure while writing or rotating the cache file, including the CallExe
                // timeout, is shown and clears the busy flag before returning.
                fileUrl = SaveImage(image, "png", rotate ? 90 : 0);
            }
            catch (Exception ex)
            {
                EditorViewModel.Loader.IsBusy = false;
                MessageBox.Show(ex.Message);
                return;
            }
            System.IO.FileInfo f = new System.IO.FileInfo(fileUrl);
            // Files over 3,145,728 bytes (3 MiB) are refused before anything is sent.
            if (f.Length > 3145728)
            {
                EditorViewModel.Loader.IsBusy = false;
                MessageBox.Show("图片不能大于3M！");
                return;
            }

            string fileName = f.Name.ToString();
            using (FileStream fs = new FileStream(fileUrl, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);

                string base64Str = Convert.ToBase64String(bytes);

                // The base64 text can be placed inside the JSON quotes by concatenation because
                // the base64 alphabet has no quote or backslash; t and ro are fixed values and
                // param is sent as a string.
                postData = "{\"f\":\"" + base64Str + "\",\"t\":1,\"n\":\"" + fileName + "\",\"rt\":\"\",\"param\":\"" + param + "\",\"ro\":\"0\"}";
                Uri url = new Uri(ImageEditorConfig.Server_Url+"/UploadCosmetology.aspx");

                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Method = "POST";
                req.AllowReadStreamBuffering = true;
                req.ContentType = "multipart/form-data";

                //BeginGetRequestStream is retrieving our Stream.
                req.BeginGetRequestStream(RequestReady, req);
            }
        }

        /// <summary>
        /// Runs on a callback thread once the request stream is open; the stream is closed before
        /// the response is requested because the body must be complete first. Errors go through the
        /// Dispatcher so the message box and busy flag are handled on the UI thread.
        /// </summary>
        private void RequestReady(IAsyncResult asyncResult)
        {
            try
            {
            HttpWebRequest req = (HttpWebRequest)asyncResult.AsyncState;
            StreamWriter sw = new StreamWriter((req.EndGetRequestStream(asyncResult)));
            sw.Write(postData);
            sw.Close();
            sw.Dispose();
            req.BeginGetResponse(ResponseReady, req);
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
                HttpWebRequest req = (HttpWebRequest)asyncResult.AsyncState;
                WebResponse resp = req.EndGetResponse(asyncResult);

                // Without a captured context a plain SynchronizationContext is used, which runs
                // ExtractResponse on a thread-pool thread rather than the UI thread.
                if (syncContext == null) syncContext = new SynchronizationContext();
                syncContext.Post(ExtractResponse, resp);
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

        /// <summary>
        /// Parses the reply into APIJsonMessage; code 0 means success and data holds the new image
        /// as base64, while any other code shows msg. The finally block clears the busy flag and
        /// calls Helps.DeleteTempfiles whether or not parsing succeeded.
        /// </summary>
        private void ExtractResponse(Object state)
        {
            try
            {
                WebResponse resp = (WebResponse)state;
                Stream s = resp.GetResponseStream();

                StreamReader srdr = new StreamReader(s);
                string returnedstr = new StreamReader(s).ReadToEnd();


                APIJsonMessage result = null;
                // Kept so the returned image's orientation can be compared with the one that was
                // uploaded.
                BitmapSource oldImage = imagedesplay.Source as BitmapSource;

                result = Helps.GetOjectFromJson<APIJsonMessage>(result, returnedstr);

                if (result.code == 0)
                {
                    (this.DataContext as PropertyBase).MustPay = true;

                    byte[] imageBytes = Convert.FromBase64String(result.data);

                    BitmapSource source = new BitmapImage();
                    source.SetSource(new MemoryStream(imageBytes));
                    int w = source.PixelWidth;
                    int h = source.PixelHeight;
                    // If one image is landscape and the other portrait, the result is turned by
                    // -90 degrees through a Grid rendered to a WriteableBitmap and w and h are
                    // swapped; e.g. a 1080x1920 reply to a 1920x1080 upload ends with w = 1920, h
                    // = 1080.
                    if (source.PixelWidth > source.PixelHeight != oldImage.PixelWidth > oldImage.PixelHeight)
                    {
                        Grid g= new Grid();
                  
                        RotateTransform rotateTransform  = new RotateTransform();
                        System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                        image.Source = source;
                       
                        rotateTransform.Angle = -90;
                        image.RenderTransform =  rotateTransform;
                        image.RenderTransformOrigin = new Point(0, 0);

                        g.Children.Add(image);
                        WriteableBitmap wb = new WriteableBitmap(g, null);
                        wb.Invalidate();
                        source = wb;

                        int temp = w;
                        w = h;
                        h = temp;
                    }
                    
                    imagedesplay.Source = source;

                    (DataContext as PropertyBase).ImageWidth = w;
                    (DataContext as PropertyBase).ImageHeight = h;
                    // ad takes the new image size with zero offsets and angle, which matches the
                    // condition in cut that returns editingImage without rendering.
                    ad.Width = w;
                    ad.Height = h;
                    //部分参数初始化

                    ad._x = 0;
                    ad._y = 0;
                    ad._angle = 0;
                    // CanOK is static, so its change notification is raised by hand; an exception
                    // from raising it is swallowed so the image update above still stands.
                    try { CutProperty.CanOK = false; (this.DataContext as PropertyBase).RaisePropertyChanged("CanOK"); }
                    catch (Exception) { }

                }
                else
                {
                    MessageBox.Show(result.msg);
                }
                resp.Close();
                s.Close();
                s.Dispose();
                srdr.Close();
                srdr.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
            finally { EditorViewModel.Loader.IsBusy = false; Helps.DeleteTempfiles(null); }
        }

        /// <summary>
        /// Writes image to a new file in ImageEditorConfig.Cache_Img and returns its path; the name
        /// is the current time as yyyyMMddHHmmss plus a random number from 1000 to 9999, and the
        /// path is joined by plain concatenation, so Cache_Img must end with a directory separator.
        /// </summary>
        public string SaveImage(BitmapSource image, string suffix, int Rotateangle = 0)
        {
            Random R = new Random();
            string randomStr = R.Next(1000, 10000).ToString();

            string filename = System.DateTime.Now.ToString("yyyyMMddHHmmss") + randomStr;

            string path = ImageEditorConfig.Cache_Img;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string imagePath = path + filename + "." + suffix;
            using (FileStream fos = new FileStream(imagePath, System.IO.FileMode.OpenOrCreate))
            {
                var encoder = new PngEncoder();
                // An existing WriteableBitmap is used directly; any other BitmapSource is copied
                // into one so its pixels can be read.
                WriteableBitmap BitImage = image is WriteableBitmap ? image as WriteableBitmap : new WriteableBitmap(image);

                // PNG is written through ImageTools' ExtendedImage; any other suffix is drawn over
                // a white canvas and saved as JPEG, so transparent areas become white.
                if (suffix == "png")
                {
                    ExtendedImage bi = BitImage.ToImage();
                    bi.WriteToStream(fos, filename + "." + suffix);
                }
                else
                {
                    SolidColorBrush scb = new SolidColorBrush();
                    scb.Color = Colors.White;


                    Canvas canvas = new Canvas();
                    canvas.Background = scb;
                    canvas.Width = BitImage.PixelWidth;
                    canvas.Height = BitImage.PixelHeight;

                    canvas.Children.Add(new System.Windows.Controls.Image() { Source = BitImage, Width = BitImage.PixelWidth, Height = BitImage.PixelHeight });

                    // 将UIElement对象，按照大小绘制成WriteableBitmap  
                    WriteableBitmap wb = new WriteableBitmap(canvas, null);
                    wb.Invalidate();

                    // 将wb内容保存到jpg文件中  
                    SaveToJpgFile(wb, fos);
                }
            }
            // Rotation runs after the using block has closed the file, so the external command can
            // open it; the rotated copy gets an r before the suffix and becomes the returned path.
            if (Rotateangle != 0)
            {
                string RotateImagePath = path + filename + "r." + suffix;
                CallExe("twwconvert86 " + imagePath + " -rotate " + Rotateangle + " " + RotateImagePath, RotateImagePath, 10000);
                imagePath = RotateImagePath;
            }

            return imagePath;
        }
        /// <summary>
        /// 调用命令并等待命令执行完成
        /// </summary>
        /// <param name="maxWaitTime">最大等待时间：毫秒</param>
        private void CallExe(string command, string filepath, int maxWaitTime = 10000)
        {
            // Polls every 100 ms for filepath: 10000 ms gives 100 polls, and any wait under 400 ms
            // still gets 4. The calling thread is blocked throughout.
            int times = maxWaitTime / 100;//循环次数
            if (times < 4) times = 4;

            string cmd = command;


            Helps.ExcuteCommand(string.Format("/c {0}", cmd));

            for (int tt = 0; tt < times; tt++)
            {
                // Once the file exists the method waits one more interval and returns; after the
                // last failed poll it throws, which Upload catches and shows.
                if (File.Exists(filepath))
                {
                    Thread.Sleep(100);
                    return;
                }

                Thread.Sleep(100);
                if (tt == times - 1)
                {
                    throw new Exception("生成图片超时");
                }
            }


        }

        /// <summary>
        /// Encodes the bitmap as an RGB JPEG at quality 100 with FluxJpeg and copies the bytes into
        /// fs at its current position.
        /// </summary>
        private static void SaveToJpgFile(WriteableBitmap bitmap, System.IO.Stream fs)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            // 每组颜色分量一个二维数组  
            int bands = 3;
            byte[][,] raster = new byte[bands][,];
            for (int i = 0; i < bands; i++)
            {
                raster[i] = new byte[width, height];
            }

            // 从WriteableBitmap中读取像素放到byte数组中  
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    // Pixels are read row by row; the shifts and byte casts keep bits 16-23, 8-15
                    // and 0-7 as red, green and blue and drop alpha, e.g. 0xFF336699 gives 0x33,
                    // 0x66, 0x99. raster is indexed [column, row].
                    int pixel = bitmap.Pixels[width * row + col];

                    raster[0][col, row] = (byte)(pixel >> 16);
                    raster[1][col, row] = (byte)(pixel >> 8);
                    raster[2][col, row] = (byte)pixel;
                }
            }

            // 保存JPG  
            ColorModel cm = new ColorModel { colorspace = ColorSpace.RGB };
            FluxJpeg.Core.Image img = new FluxJpeg.Core.Image(cm, raster);


            MemoryStream memoryStream = new MemoryStream();
            JpegEncoder encoder = new JpegEncoder(img, 100, memoryStream);

            encoder.Encode();


            // Encoding leaves the position at the end of the memory stream, so it is rewound
            // before the bytes are copied out.
            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] buffer = new byte[memoryStream.Length];
            memoryStream.Read(buffer, 0, (int)memoryStream.Length);

            fs.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Raised through the CutProperty's CatchCommandEvent to commit the current crop.
        /// </summary>
        void ct_CatchCommandEvent(object sender, EventArgs e)
        {
            Catch();
        }

        /// <summary>
        /// Hands the displayed image to UpdateImage, then the region rendered as in cut, then
        /// zeroes ad's offsets and angle. Unlike cut it has no whole-image shortcut and always
        /// renders.
        /// </summary>
        public void Catch()
        {
            (this.DataContext as PropertyBase).UpdateImage(imagedesplay.Source as BitmapSource);
            Int32 width = (Int32)ad.Width;
            Int32 height = (Int32)ad.Height;
            double angle = ad._angle;
            double x = ad._x;
            double y = ad._y;
            cccc.Width = width;
            cccc.Height = height;

            trRotate1.Angle = angle;
            trRotate.Angle = -angle;
            trTranslate1.X = x;
            trTranslate1.Y = y;
            root.Width = width;
            root.Height = height;
            Canvas.SetLeft(bg, -x);
            Canvas.SetTop(bg, -y);
            WriteableBitmap WB = new WriteableBitmap((Int32)ad.Width, (Int32)ad.Height);
            WB.Render(cccc, null);

            WB.Invalidate();


            (this.DataContext as PropertyBase).UpdateImage(WB);
            ad._x = 0;
            ad._y = 0;
            ad._angle = 0;
        }

        /// <summary>
        /// Applies only to the first size change: ad takes the canvas's new size with a zero
        /// offset, then the handler unsubscribes itself, so later resizes leave ad alone.
        /// </summary>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ad.Width = e.NewSize.Width;
            ad.Height = e.NewSize.Height;
            ad._x = 0;
            ad._y = 0;
            (sender as Canvas).SizeChanged -= new SizeChangedEventHandler(Canvas_SizeChanged);
        }
    }
}

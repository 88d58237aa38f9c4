/*
 * Lets the user paint a mask over an image, renders that mask into a bitmap and sends it with the
 * source image to a server, which returns an edited image that replaces the displayed one. Catch
 * renders the mask either in one pass or in 1000-pixel tiles stitched into bmp, chosen by whether
 * splitbmp is null. SaveImage writes the source as PNG and the mask as JPEG to the cache folder,
 * and Upload reads both back as base64. The request then runs through three asynchronous
 * callbacks: RequestReady, ResponseReady and ExtractResponse. The bmp, splitbmp and postData
 * fields are shared across these steps, so Upload must set postData before RequestReady runs.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using FluxJpeg.Core.Encoder;
using FluxJpeg.Core;
using System.Threading;
using Quarafen.ImageEditor.Config;

namespace Quarafen.ImageEditor
{
    public partial class DewaterControl : UserControl, ICatchUserControl
    {
        /// <summary>
        /// Tile edge in pixels: once the render bitmap reaches this size in either dimension, the
        /// mask is rendered in tiles of at most this size and copied into bmp.
        /// </summary>
        private const int perspilitpixel = 1000;
        /// <summary>
        /// Full-size render target for the mask, sized from the paper; it is rebuilt on each paper
        /// resize and set to null after every capture.
        /// </summary>
        private WriteableBitmap bmp;
        /// <summary>
        /// Tile bitmap; whether it is null decides if Catch renders in one pass or tile by tile.
        /// </summary>
        private WriteableBitmap splitbmp;
        /// <summary>
        /// Captured on the thread that builds the control, so ResponseReady can post the result
        /// back to it.
        /// </summary>
        private SynchronizationContext syncContext;
        /// <summary>
        /// JSON body written by Upload and read later by RequestReady on the request-stream
        /// callback.
        /// </summary>
        private string postData = string.Empty;
        public DewaterControl()
        {
            InitializeComponent();
            syncContext = SynchronizationContext.Current;
            // Because this starts non-null, Catch takes the tiled path until paper_SizeChanged
            // reports a size below the tile edge in both dimensions.
            splitbmp = new WriteableBitmap(perspilitpixel, perspilitpixel);
            this.Loaded += new RoutedEventHandler(DewaterControl_Loaded);
            this.Unloaded += new RoutedEventHandler(DewaterControl_Unloaded);
        }

        /// <summary>
        /// Detaches the handlers added in Loaded. When the app is unloading and mustPay is false,
        /// it keeps the displayed image in a static field so it outlives the control.
        /// </summary>
        void DewaterControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.CatchCommandEvent -= pb_CatchCommandEvent;
            pb.PropertyChanged -= ct_PropertyChanged;
            if (!PropertyBase.mustPay)
            {
                if (PropertyBase.AppUnloading)
                {
                    PropertyBase.editingImage = this.imagedesplay.Source as BitmapSource;
                }
            }
        }

        /// <summary>
        /// Assumes DataContext is a PropertyBase; both handlers stay attached until Unloaded.
        /// </summary>
        void DewaterControl_Loaded(object sender, RoutedEventArgs e)
        {
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.CatchCommandEvent += pb_CatchCommandEvent;
            pb.PropertyChanged += ct_PropertyChanged;
        }

        /// <summary>
        /// "UpdateImage" pushes the displayed image back into the data context and sets
        /// IsCatchBeforeUnload; "Clear" removes temporary files.
        /// </summary>
        private void ct_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UpdateImage")
            {
                (this.DataContext as PropertyBase).UpdateImage(this.imagedesplay.Source as BitmapSource);
                (this.DataContext as PropertyBase).IsCatchBeforeUnload = true;
            }
            else if (e.PropertyName == "Clear")
            {
                Clear();
            }
        }
        void Clear()
        {
            Helps.DeleteTempfiles(null);
        }

        /// <summary>
        /// Runs a capture. Any failure clears the busy flag, restores the transparent mask
        /// background and shows a message. The finally block always drops both bitmaps, so the next
        /// Catch rebuilds bmp from the paper's current size.
        /// </summary>
        private void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            try
            {
                Catch();
            }
            catch (OutOfMemoryException)
            {
                EditorViewModel.Loader.IsBusy = false;
                this.mask.Background = new SolidColorBrush(Colors.Transparent);
                MessageBox.Show("生成图片内存不足,请保存快照后重启软件再试下，客服QQ：800000000");
            }
            catch (Exception ex)
            {
                EditorViewModel.Loader.IsBusy = false;
                this.mask.Background = new SolidColorBrush(Colors.Transparent);
                MessageBox.Show(string.Format("生成图片失败,请保存快照后重启软件再试下，客服QQ：800000000，错误内容{0}", ex.Message));
            }
            finally
            {
                if (!ImageEditor.isNotPlus)
                {
                    paper.Effect = null;
                }
                bmp = null;
                splitbmp = null;
            }
        }


        /// <summary>
        /// Rejects large sources, then sets the busy flag. The flag stays set until the response
        /// arrives or a failure handler clears it.
        /// </summary>
        public void Catch()
        {
            BitmapSource beginimage = (this.DataContext as PropertyBase).EditingImage;
            // A 4096x100 image is rejected, while 4095x4095 passes.
            if (beginimage.PixelWidth >= 4096 || beginimage.PixelHeight >= 4096)
            {
                MessageBox.Show("图像分辨率不符合要求，建议小于4096*4096像素！");
                return;
            }
            EditorViewModel.Loader.IsBusy = true;
            if (bmp == null)
            {
                bmp = new WriteableBitmap((int)this.paper.ActualWidth, (int)this.paper.ActualHeight);
            }
            // The tile bitmap is only recreated when bmp is large. A small bmp with a tile bitmap
            // left over from the constructor still uses the tiled path.
            if (bmp.PixelWidth >= perspilitpixel || bmp.PixelHeight >= perspilitpixel)
            {
                if (splitbmp == null)
                {
                    splitbmp = new WriteableBitmap(perspilitpixel, perspilitpixel);
                }
            }
            // A black background makes the rendered mask the painted strokes over black; it is
            // reset to transparent once the upload has started.
            this.mask.Background = new SolidColorBrush(Colors.Black);
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;

            if (splitbmp == null)
            {
                // With no tile bitmap, the whole mask is rendered into bmp in one call.
                bmp.Render(mask, null);
                bmp.Invalidate();
                string sourceImage = SaveImage(this.imagedesplay.Source as BitmapSource, "png");
                string maskImage = SaveImage(bmp, "jpg");
                // Upload returns as soon as the request starts, so the background is reset before
                // the server replies.
                this.Upload(sourceImage, maskImage);
                this.mask.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                int rowNum = 0;
                int ColNum = 0;
                // This is a ceiling division. A width of 2500 leaves a remainder of 500, giving 3
                // columns, while 2000 gives exactly 2.
                int colRemainder = width % perspilitpixel;
                int rowRemainder = height % perspilitpixel;
                if (colRemainder == 0)
                {
                    ColNum = width / perspilitpixel;
                }
                else
                {
                    ColNum = width / perspilitpixel + 1;
                }
                if (rowRemainder == 0)
                {
                    rowNum = height / perspilitpixel;
                }
                else
                {

                    rowNum = height / perspilitpixel + 1;
                }

                int times = ColNum * rowNum;
                int tlx = 0;
                int tly = 0;
                // Tiles are visited row by row, with tlx and tly holding the top-left corner of
                // the current tile.
                for (int num = 0; num < times; num++)
                {
                    int tempTimesRow = num % ColNum;
                    int templ = tlx;
                    int tempt = tly;
                    // The tile is clipped at the right and bottom edges. With width 2500 and tlx
                    // at 2000, the tile is 500 wide.
                    int templrow = tlx + perspilitpixel < width ? perspilitpixel : width - tlx;
                    int tempt2col = tly + perspilitpixel < height ? perspilitpixel : height - tly;

                    // Shifting the mask by minus the tile origin brings that region to 0,0 inside
                    // the 1000x1000 tile bitmap.
                    splitbmp.Render(mask, new CompositeTransform { TranslateX = -templ, TranslateY = -tempt, CenterX = 0, CenterY = 0 });
                    splitbmp.Invalidate();

                    // Copies only the used part of the tile into bmp at the tile's position, then
                    // clears the tile for the next pass.
                    bmp.Blit(new Rect(templ, tempt, templrow, tempt2col), splitbmp, new Rect(0, 0, templrow, tempt2col));
                    bmp.Invalidate();
                    splitbmp.Clear();


                    // After the last column, x returns to 0 and y advances by this row's height.
                    // With width 2500 and height 1200, the tiles start at 0,0 / 1000,0 / 2000,0 /
                    // 0,1000 and so on.
                    if (tempTimesRow == ColNum - 1)
                    {
                        tlx = 0;
                        tly += tempt2col;
                    }
                    else
                    {
                        tlx += templrow;
                    }

                }

                string sourceImage = SaveImage(this.imagedesplay.Source as BitmapSource, "png");
                string maskImage = SaveImage(bmp, "jpg");
                this.Upload(sourceImage, maskImage);
                this.mask.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Names the file from the current time to the second plus a random four-digit number, and
        /// creates the cache folder if it is missing. The file name is appended to the configured
        /// folder string with no separator added here. On error the message is shown and the
        /// exception is rethrown; the stream is closed and a collection forced either way. Returns
        /// the full path.
        /// </summary>
        public string SaveImage(BitmapSource image, string suffix)
        {
            Random ra = new Random();
            // The bounds give a 4-digit number from 1000 to 9999.
            string number = ra.Next(1000, 10000).ToString();
            string name = DateTime.Now.ToString("yyyyMMddHHmmss") + number;
            string imagePath = ImageEditorConfig.Cache_Img;

            if (!Directory.Exists(imagePath))
            {
                Directory.CreateDirectory(imagePath);
            }
            imagePath = imagePath + name + "." + suffix;

            FileStream fs = new FileStream(imagePath, FileMode.OpenOrCreate);

            try
            {
                WriteableBitmap bmap = new WriteableBitmap(image);
                // Only "png" goes through the PNG encoder; any other suffix is written as JPEG.
                if (suffix == "png")
                {
                    ImageTools.IO.Png.PngEncoder encoder = new ImageTools.IO.Png.PngEncoder();
                    ImageTools.ExtendedImage extendedImage = ImageTools.ImageExtensions.ToImage(bmap, 1);
                    ImageTools.ImageExtensions.WriteToStream(extendedImage, fs, name + "." + suffix);
                }
                else
                {
                    // The image is drawn over a white canvas so that transparent pixels come out
                    // white in the JPEG, which has no alpha channel.
                    SolidColorBrush scb = new SolidColorBrush();
                    scb.Color = Colors.White;

                    Canvas rootPanel = new Canvas();
                    rootPanel.Background = scb;
                    rootPanel.Width = bmap.PixelWidth;
                    rootPanel.Height = bmap.PixelHeight;
                    rootPanel.Children.Add(new System.Windows.Controls.Image { Source = bmap, Width = bmap.PixelWidth, Height = bmap.PixelHeight });
                    WriteableBitmap bitmap = new WriteableBitmap(rootPanel, null);
                    bitmap.Invalidate();
                    SaveToJpgFile(bitmap, fs);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.Replace("Out Of Memory","内存不足"));
                throw;
            }
            finally
            {
                fs.Close();
                GC.Collect();
            }
           
            return imagePath;
        }


        /// <summary>
        /// Splits each pixel into three byte planes indexed [x, y], dropping alpha, encodes them as
        /// RGB at quality 100 into memory, and then copies the bytes to the given stream. The
        /// stream is not closed here.
        /// </summary>
        private static void SaveToJpgFile(WriteableBitmap bitmap, Stream fs)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            const int numberOfComponents = 3;
            byte[][,] raster = new byte[numberOfComponents][,];
            for (int i = 0; i < numberOfComponents; i++)
            {
                raster[i] = new byte[width, height];
            }

            for (int jj = 0; jj < height; jj++)
            {
                for (int ii = 0; ii < width; ii++)
                {
                    // Pixels is row-major, so pixel x,y is at width*y+x. The value 0xFF336699
                    // gives R 0x33, G 0x66 and B 0x99, because the byte casts keep only the low 8
                    // bits.
                    var pixelColor = bitmap.Pixels[width * jj + ii];
                    raster[0][ii, jj] = (byte)(pixelColor >> 16);
                    raster[1][ii, jj] = (byte)(pixelColor >> 8);
                    raster[2][ii, jj] = (byte)pixelColor;
                }
            }

            ColorModel colorModel = new ColorModel { colorspace = ColorSpace.RGB };
            FluxJpeg.Core.Image jpegImage = new FluxJpeg.Core.Image(colorModel, raster);
            MemoryStream baseJpegMemoryStream = new MemoryStream();
            JpegEncoder encoder = new JpegEncoder(jpegImage, 100, baseJpegMemoryStream);
            encoder.Encode();
            baseJpegMemoryStream.Seek(0, SeekOrigin.Begin);
            byte[] result = new byte[baseJpegMemoryStream.Length];
            baseJpegMemoryStream.Read(result, 0, (int)baseJpegMemoryStream.Length);
            fs.Write(result, 0, result.Length);
        }


        /// <summary>
        /// Only the request-stream request starts here; writing the body and reading the reply
        /// happen in the callbacks. Errors raised before that point clear the busy flag directly,
        /// since this still runs on the calling thread.
        /// </summary>
        public void Upload(string imagePath, string maskPath)
        {
            try
            {
                string imageBase64 = ImageToBase64(imagePath);
                string maskBase64 = ImageToBase64(maskPath);

                // Base64 uses only letters, digits, +, / and =, so the values can be placed inside
                // the JSON quotes without escaping. The rectangles array is always sent empty.
                postData = "{\"imgbase64\":\"" + imageBase64 + "\",\"rectangles\":[],\"mask\":\"" + maskBase64 + "\"}";

                Uri serviceUri = new Uri(ImageEditorConfig.Server_Url+"/UploadDewater.aspx", UriKind.Absolute);

                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(serviceUri);
                webRequest.Method = "POST";
                webRequest.AllowReadStreamBuffering = true;
                webRequest.ContentType = "multipart/form-data";
                webRequest.BeginGetRequestStream(new AsyncCallback(RequestReady), webRequest);
            }

            catch (Exception e)
            {
                EditorViewModel.Loader.IsBusy = false;
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Reads the whole file into one buffer and returns it as base64, so memory use grows with
        /// file size.
        /// </summary>
        public string ImageToBase64(string imagePath)
        {
            FileInfo imageInfo = new FileInfo(imagePath);
            var file_name = imageInfo.Name.ToString();
            //获取图片BASE64
            FileStream fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] imageByte = new byte[fileStream.Length];
            fileStream.Read(imageByte, 0, imageByte.Length);
            string strUploadImageData = System.Convert.ToBase64String(imageByte);
            fileStream.Close();
            return strUploadImageData;
        }

        /// <summary>
        /// Runs on a callback thread, writes postData to the request body and then starts the
        /// response request. Errors go through the Dispatcher because the busy flag and MessageBox
        /// belong to the UI thread.
        /// </summary>
        private void RequestReady(IAsyncResult asyncResult)
        {

            try
            {
            HttpWebRequest webRequest = asyncResult.AsyncState as HttpWebRequest;
            StreamWriter writer = new StreamWriter(webRequest.EndGetRequestStream(asyncResult));
            writer.Write(postData);
            writer.Close();
            writer.Dispose();
            webRequest.BeginGetResponse(new AsyncCallback(ResponseReady), webRequest);
            }
            catch (Exception e)
            {
                this.Dispatcher.BeginInvoke(
                () =>
                {
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(e.Message);
                }
               );
            }
        }

        /// <summary>
        /// Completes the response, then posts ExtractResponse to the captured context so the UI
        /// work runs there. Errors are handled the same way as in RequestReady.
        /// </summary>
        private void ResponseReady(IAsyncResult asyncResult)
        {
            try
            {
                HttpWebRequest webRequest = asyncResult.AsyncState as HttpWebRequest;
                WebResponse webResponse = webRequest.EndGetResponse(asyncResult);
                if (syncContext == null)
                {
                    syncContext = new SynchronizationContext();
                }
                syncContext.Post(ExtractResponse, webResponse);
            }
            catch (Exception e)
            {
                this.Dispatcher.BeginInvoke(
                () =>
                {
                    EditorViewModel.Loader.IsBusy = false;
                    MessageBox.Show(e.Message);
                }
               );
            }
        }

        /// <summary>
        /// Always clears the busy flag first. A code of 0 means data holds a base64 image, which
        /// replaces the display and updates the stored width and height. It then removes temporary
        /// files and marks the result as needing payment and changed. Any other code shows msg.
        /// </summary>
        private void ExtractResponse(object state)
        {
            EditorViewModel.Loader.IsBusy = false;
            WebResponse webResponse = state as WebResponse;
            Stream responseStream = webResponse.GetResponseStream();
            StreamReader swreader = new StreamReader(responseStream);
            string strResponseData = new StreamReader(responseStream).ReadToEnd();
            APIJsonMessage apiJsonMessage = null;
            // If deserialization returns null, the next line throws on this UI callback, where
            // nothing here catches it.
            apiJsonMessage = Helps.GetOjectFromJson(apiJsonMessage, strResponseData);

            if (apiJsonMessage.code == 0)
            {
                try
                {
                    byte[] result1 = Convert.FromBase64String(apiJsonMessage.data);
                    BitmapImage results = new BitmapImage();
                    results.SetSource(new MemoryStream(result1));
                    this.imagedesplay.Source = results;
                    (this.DataContext as PropertyBase).ImageWidth = results.PixelWidth;
                    (this.DataContext as PropertyBase).ImageHeight = results.PixelHeight;
                    Clear();
                    (this.DataContext as PropertyBase).MustPay = true;
                    DewaterProperty.isImageChanged = true;
                }
                catch (Exception)
                {
                    MessageBox.Show("消除失败");
                }
            }
            else
            {
                MessageBox.Show(apiJsonMessage.msg);

            }
            webResponse.Close();
            responseStream.Close();
            responseStream.Dispose();
            swreader.Close();
            swreader.Dispose();
        }
        /// <summary>
        /// Moves eee up and to the left by half of its new size, so a 40x40 element sits at -20,-20
        /// on the canvas.
        /// </summary>
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Canvas.SetLeft(eee, -e.NewSize.Height / 2);
            Canvas.SetTop(eee, -e.NewSize.Width / 2);
        }
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            virtualcursor.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Keeps the virtual cursor under the pointer, in this control's coordinates.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs args)
        {
            Point p = args.GetPosition(this);
            Canvas.SetLeft(virtualcursor, p.X);
            Canvas.SetTop(virtualcursor, p.Y);

        }
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            virtualcursor.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds bmp at the new size. The tile bitmap is dropped only when both dimensions are
        /// under 1000, so 800x600 renders in one pass while 1200x600 keeps the tiled path.
        /// </summary>
        private void paper_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            bmp = new WriteableBitmap((int)e.NewSize.Width, (int)e.NewSize.Height);
            if (e.NewSize.Width < perspilitpixel)
            {
                if (e.NewSize.Height < perspilitpixel)
                {
                    splitbmp = null;
                }
            }
        }
    }
}

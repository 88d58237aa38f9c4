/*
 * A floating dialog that hosts an image editor for a bitmap and a save path, together with a login
 * status panel that is shared with the editor through a static property. OK closes at once when
 * the editor reports no payment is needed; otherwise it asks for confirmation, checks the points
 * order asynchronously and closes only on a successful result. Cancel closes the dialog and, when
 * an order number is stored, posts a cancel callback for it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Quarafen.ImageEditor;
using System;
using ValriLia.LoginUI;
using System.Net;
using ValriLia.OrderServiceReference;

namespace ValriLia
{
    public partial class ImageEditWindow : FloatableWindow
    {
        ImageEditor imageditor;
        /// <summary>
        /// The editor is inserted at index 0 of LayoutRoot, which is where the Closed handler looks
        /// for it.
        /// </summary>
        public ImageEditWindow(BitmapSource image, string savepath, int actionindex = 0)
        {
            InitializeComponent();
            imageditor = new ImageEditor(image, savepath,actionindex);
            LoginStatus l = new LoginStatus();
            imageditor.loginstatus.Child = l;
            ImageEditor.Login = l;
            LayoutRoot.Children.Insert(0, imageditor);

            System.Windows.Interop.Content c = Application.Current.Host.Content;
            if (c.IsFullScreen)
            {
                // Full screen uses the host size minus a margin; otherwise the window grows with
                // the host but never below 980 by 600, for example a host width of 800 gives
                // max(860, 980) = 980.
                this.Width = MoldViewModel.WW - 40;
                this.Height = MoldViewModel.HH - 50;
            }
            else
            {
                this.Width = Math.Max(MoldViewModel.WW + 100 - 40, 980);
                this.Height = Math.Max(MoldViewModel.HH + 200 - 50, 600);
            }

            this.Closed += new EventHandler(ImageEditWindow_Closed);
            this.Loaded += new RoutedEventHandler(ImageEditWindow_Loaded);
        }

        public BitmapSource GetResultImage()
        {
            return imageditor.GetResultImage();
        }

        public void clearmemory()
        {
            imageditor.Dispose();
        }

        private void ImageEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only a confirmed close calls unloadCatch on the editor; a cancelled close skips it.
        /// </summary>
        private void ImageEditWindow_Closed(object sender, EventArgs e)
        {
            
            if (DialogResult == true)
            {
                ImageEditor i = LayoutRoot.Children[0] as ImageEditor;
                i.unloadCatch();
            }
        }

        /// <summary>
        /// When IsPayed returns false the dialog simply closes as confirmed, with no points check.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

            if (!(imageditor.IsPayed()))
            {
                this.DialogResult = true;
                return;
            }
            if (MessageBox.Show("当前项目需积分，是否支付积分？", "支付积分确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                CheckOrderServiceClient client = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
                client.CheckJFOrderCompleted += (sender1, e1) =>
                {
                    if (e1.Error != null || e1.Cancelled)
                    {
                        MessageBox.Show("网络连接失败或异常，检测积分失败");
                        return;
                    }
                    // A successful reply carries the order number after its label, and the
                    // three-character label is skipped, so "…单号:123" yields "123"; with no label
                    // the order number is cleared.
                    if (e1.Result.Contains("成功"))
                    {
                        int f = e1.Result.IndexOf("单号:");
                        if (f != -1)
                        {
                            ImageEditor.orderno = e1.Result.Substring(f + 3);
                        }
                        else
                        {
                            ImageEditor.orderno = "";
                        }
                        // Clearing mustPay and setting AppUnloading happen before DialogResult, so
                        // both flags are set before the Closed handler runs.
                        PropertyBase.mustPay = false;
                        Quarafen.ImageEditor.PropertyBase.AppUnloading = true;
                        this.DialogResult = true;

                    }
                    else if (e1.Result.Contains("积分不足"))
                    {
                        MessageBox.Show("积分不足，请先充值，会员每天一次免积分");
                    }
                    else
                    {
                        MessageBox.Show(e1.Result);
                    }
                    WcfFactory<CheckOrderServiceClient, ICheckOrderService>.SafeClose(client);
                };
                // A new GUID is sent with each check, so repeated clicks produce separate
                // requests.
                client.CheckJFOrderAsync(Guid.NewGuid().ToString());
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            // With no stored order number nothing is sent; a non-numeric number leaves code at 0,
            // because TryParse writes 0 when it fails.
            if (ImageEditor.orderno != "")
            {
                int code = 0;
                int.TryParse(ImageEditor.orderno, out code);
                WebClient wc = new WebClient();
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string url = string.Format("http://www.points-shop.example/account/PointCallBack?code={0}&remark={1}", code, "用户取消");
                wc.Encoding = System.Text.Encoding.UTF8;
                wc.UploadStringAsync(new Uri(url), "");
            }
        }

        /// <summary>
        /// The clip rectangle follows the window's new size from the origin, so the masked area
        /// always matches the window.
        /// </summary>
        private void FloatableWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mask.Rect = new Rect(new Point(0, 0), e.NewSize);
        }
    }
}

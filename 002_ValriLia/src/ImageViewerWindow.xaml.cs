/*
 * A floating window that shows either a picture loaded from a local file path or a piece of text.
 * ShowImage reads the file through a stream into a BitmapImage and assigns it to MainImage.
 * ShowText puts its argument into MainText unchanged.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// 展示图片的窗口。
    /// ShowImage(string)
    /// </summary>
    public partial class ImageViewerWindow : FloatableWindow
    {
        public ImageViewerWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示指定路径的图片
        /// </summary>
        /// <param name="imagePath">图片完整路径</param>
        public void ShowImage(string imagePath)
        {
            // A null, empty or missing path leaves the current image in place and shows no
            // message.
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
            {
                // 路径无效
                return;
            }
            try
            {
                var bmp = new BitmapImage();
                using (var fs = File.OpenRead(imagePath))
                {
                    bmp.SetSource(fs);
                }
                MainImage.Source = bmp;
            }
            catch (Exception ex)
            {
                // Any read or decode error is shown to the user instead of propagating.
                MessageBox.Show("加载图片失败: " + ex.Message);
            }
        }

        public void ShowText(string imagePath)
        {
            try
            {
                MainText.Text = imagePath;
            }
            catch (Exception ex)
            {
                MessageBox.Show("加载文字失败: " + ex.Message);
            }
        }
    }
}

/*
 * Shows the same preview URL as ShowQRCodeDailog as plain text, built from
 * GlobalConfig.QRCodeUrlPreView() plus the id. It can copy that URL to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class ShowQRCodeURLDailog : FloatableWindow
    {
        public ShowQRCodeURLDailog(string qrcordid)
        {
            InitializeComponent();
            string url = GlobalConfig.QRCodeUrlPreView() + qrcordid;
            qrcodeurltext.Text = url;
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Silverlight allows clipboard access only from a user-initiated event such as this
            // click.
            Clipboard.SetText(qrcodeurltext.Text);
            MessageBox.Show("网址已复制到剪贴板，ctrl+v可以粘贴");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

/*
 * Displays a 400×400 QR code of the preview URL, formed by appending the given id to
 * GlobalConfig.QRCodeUrlPreView(). The cancel button closes it with DialogResult false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class ShowQRCodeDailog : FloatableWindow
    {
        public ShowQRCodeDailog(string qrcordid)
        {
            InitializeComponent();
            string url = GlobalConfig.QRCodeUrlPreView() + qrcordid;
            m_EWMPreview.Source = Helps.GenerateEWM(url, 400, 400, System.Windows.Media.Colors.Black);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

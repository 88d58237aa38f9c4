using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class UploadConfirmDialog : FloatableWindow
    {
        public UploadConfirmDialog(bool canreplace)
        {
            InitializeComponent();
            // When replacing is not allowed, reupload is disabled and uploadas is preselected, so
            // OK is enabled at once; otherwise OK keeps its XAML state until reupload is checked.
            if (canreplace == false)
            {
                info.Text = "该文件已上架，无法重新上传！";
                reupload.IsEnabled = false;
                uploadas.IsChecked = true;
                OKButton.IsEnabled = true;
            }
            else
            {
                info.Text = "该文件已上传过！";
            }
        }
        #region wpd
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        #endregion

        /// <summary>
        /// Checking reupload is one of the two ways OK becomes enabled.
        /// </summary>
        private void reupload_Checked(object sender, RoutedEventArgs e)
        {
            OKButton.IsEnabled = true;
        }

    }
}

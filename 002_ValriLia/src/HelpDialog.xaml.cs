/*
 * Shows a title, an optional description and an optional image, then opens itself as a modal
 * dialog. The argument constructor chains to the parameterless one, so InitializeComponent runs
 * before the named controls are touched. Both branches call ShowDialog, so creating the dialog
 * with arguments is enough to display it. CancleButton closes it with a false DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ValriLia
{
    public partial class HelpDialog : FloatableWindow
    {
        public HelpDialog()
        {
            InitializeComponent();
        }
        public HelpDialog(string _title,string _description,string _imagepath):this()
        {
            this.Title = _title;
            // The description text stays hidden unless a non-empty value is passed.
            if (_description != "")
            {
                this.desctiption.Text = _description;
                desctiption.Visibility = System.Windows.Visibility.Visible;
            }
            if (!string.IsNullOrEmpty(_imagepath))
            {
                img.Visibility = System.Windows.Visibility.Visible;
                BitmapImage bitmap = new BitmapImage(){
                    UriSource = new Uri(_imagepath, UriKind.RelativeOrAbsolute),
                    CreateOptions = (BitmapCreateOptions.None)
                };
                img.Source= bitmap;
                this.ShowDialog();
            }
            else 
                this.ShowDialog();
        }


        private void Bitmap_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            
        }

        private void Bitmap_ImageOpened(object sender, RoutedEventArgs e)
        {

        }

        private void CancleButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

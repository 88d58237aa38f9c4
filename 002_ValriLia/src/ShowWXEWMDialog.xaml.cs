/*
 * Shows a code image read from a relative ma path and a preview read from a remote UserICO path,
 * both named by the given file name, and lets the user save either one as JPEG. If the preview
 * fails to load, the failure handler loads the same address once more. Saving the code turns its
 * bitmap into an ImageTools image; the other save renders the cont element.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using Quarafen.ImageEditor;
using ImageTools;
using ValriLia;
using System.Windows.Browser;
using System.Windows.Resources;
using ValriLia.Web.Services;
using ValriLia.Web.Models;
using System.ComponentModel.DataAnnotations;
using FirstLook.ServiceModel.DomainServices.Client.Security;

namespace ValriLia
{
	public partial class ShowWXEWMDialog : FloatableWindow
    {
        string filename = "";
        public ShowWXEWMDialog(string fileName, string title)
		{
			this.InitializeComponent();
            Uri u = new Uri(string.Format("ma/{0}.jpg", fileName) , UriKind.RelativeOrAbsolute);
            BitmapImage bsource1 = new BitmapImage(u);
            bsource1.CreateOptions = BitmapCreateOptions.None;
            ma.Source = bsource1;
            Uri u1 = new Uri(string.Format("https://resource.imagestore.example/UserICO/{0}.jpg", fileName),UriKind.Absolute);
            BitmapImage b = new BitmapImage(u1);
            // On failure the handler builds a fresh bitmap from the same address without a failure
            // handler, so there is only one retry.
            b.ImageFailed += bgsource1_ImageFailed;
            prev.Source = b;
            this.filename = fileName;
            Title.Text = title;
		}

		

        private void bgsource1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            BitmapImage b = sender as BitmapImage;
            b.ImageFailed -= bgsource1_ImageFailed;
            Uri u1 = new Uri(string.Format("https://resource.imagestore.example/UserICO/{0}.jpg",this.filename), UriKind.Absolute);
            BitmapImage b1 = new BitmapImage(u1);
            prev.Source = b1;
            
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void SaveEVWButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Jpg files (*.jpg)|*.jpg";
            sfd.DefaultExt = ".jpg";
            // Nothing is written unless the user confirms the save dialog.
            if ((bool)sfd.ShowDialog())
            {
                // Opened before the try so the finally block disposes it however the write ends.
                Stream stream = sfd.OpenFile();
                try
                {
                    BitmapImage b = ma.Source as BitmapImage;
                    // Copies the displayed code bitmap into a WriteableBitmap so ImageTools can
                    // convert it.
                    System.Windows.Media.Imaging.WriteableBitmap bitmap = new System.Windows.Media.Imaging.WriteableBitmap(b);
                    ImageTools.ExtendedImage image = (bitmap).ToImage(1);
                    string s = sfd.SafeFileName.ToLower();
                    // The check runs on the lowercased name, so "code" is written under "code.jpg"
                    // while "Code.JPG" is passed on unchanged.
                    if (!s.EndsWith(".jpg"))
                        image.WriteToStream(stream, sfd.SafeFileName + ".jpg");
                    else
                        image.WriteToStream(stream, sfd.SafeFileName);
                }
                finally
                {
                    if (stream != null) { stream.Dispose(); }
                }
            }
        }

        

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Jpg files (*.jpg)|*.jpg";
            sfd.DefaultExt = ".jpg";
            if ((bool)sfd.ShowDialog())
            {
                Stream stream = sfd.OpenFile();
                try
                {
                    // Renders the whole cont element rather than a single bitmap.
                    ImageTools.ExtendedImage image = ImageTools.ImageExtensions.ToImage(this.cont);
                    string s = sfd.SafeFileName.ToLower();
                    // A name without .jpg only shows a notice; the write below still runs with the
                    // name as given.
                    if (!s.EndsWith(".jpg"))
                    {
                        MessageBox.Show("仅支持jpg文件格式");

                    }
                    image.WriteToStream(stream, sfd.SafeFileName);
                }
                finally
                {
                    if (stream != null) { stream.Dispose(); }
                }
            }
        }

	}
}

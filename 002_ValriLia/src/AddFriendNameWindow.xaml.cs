/*
 * Dialog that asks for a user name and closes with true only after a remote check returns a
 * non-empty reply for it. OK trims the input, rejects blanks and posts "username=<name>" through
 * ApiDownloader. The completion handler detaches itself, writes the server's reply back into ctext
 * and sets DialogResult. A paste button fills the box from the clipboard, and Cancel closes with
 * false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace ValriLia
{
	public partial class AddFriendNameWindow : FloatableWindow
	{
		public AddFriendNameWindow()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
            // Input made only of whitespace counts as empty, so nothing is sent and the window
            // stays open.
            if (ctext.Text.Trim() == "")
            {
                MessageBox.Show("用户名不能为空!");
                return;
            }
            //先检查用户名是否存在
            
            string str = "username=" + ctext.Text.Trim();
            ApiDownloader downloader = new ApiDownloader("http://www.fontsite.example/account/CheckUserName", str, "检查用户名", true);
            // The result arrives asynchronously in the handler below, so OK returns at once and
            // the dialog stays open until that handler sets DialogResult.
            downloader.downloadCompleted += new System.Net.UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
            downloader.Start(false);
           
        }

        void productclassdownload_downloadCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            ApiDownloader downloader = sender as ApiDownloader;
            // Delegates compare by target and method, so removing a new delegate instance detaches
            // the one added in OKButton_Click from this downloader.
            downloader.downloadCompleted -= new System.Net.UploadStringCompletedEventHandler(productclassdownload_downloadCompleted);
            if (e.Error == null)
            {
                string result = e.Result;
                // A null or empty reply means the user was not found, and the dialog stays open
                // for another try.
                if (result != null && result != "")
                {
                    // After a successful check ctext holds the server's reply rather than the text
                    // that was typed.
                    this.ctext.Text = result;
                    this.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(ctext.Text.Trim() + "不存在，请确认用户名");
                }
               
            }
            else
            {
                MessageBox.Show(e.Error.Message);
                // After the message, the window stays open so the check can be tried again.
                return;
            }
            
        }
        

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            String text = null;
            try
            {
                // Clipboard access can throw; any exception is swallowed and text stays null, so
                // the box is left unchanged.
                text = System.Windows.Clipboard.GetText();
            }
            catch (Exception)
            {

            }
            // Only clipboard text that is not blank replaces the box content, and it is trimmed
            // first.
            if (text != null && text.Trim() != "")
            {
                ctext.Text = text.Trim();
            }
                
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

		
	}

}

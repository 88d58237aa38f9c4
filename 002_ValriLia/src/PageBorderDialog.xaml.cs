/*
 * Dialog listing border colors. The constructor reads a JSON list of colors from
 * Config\bordercolor.txt under Config.resourcePath, decodes it as GB2312 and binds it to colorLBX.
 * OK and Cancel close with true and false.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValriLia.GB2312;

namespace ValriLia
{
    public partial class PageBorderDialog : FloatableWindow
    {
        public PageBorderDialog()
        {
            InitializeComponent();
            // The file is read synchronously during construction, so a missing file makes the
            // constructor throw.
            string text = File.ReadAllText(Config.resourcePath+"\\Config\\bordercolor.txt", new GB2312Encoding());

            List<Color> colors = new List<Color>();
            // The empty list is passed as the first argument, and the result replaces it.
            colors = Helps.GetOjectFromJson<List<Color>>(colors,text);
            colorLBX.ItemsSource = colors;
        }



        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

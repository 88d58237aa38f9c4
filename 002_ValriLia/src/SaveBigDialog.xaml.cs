/*
 * A confirmation dialog that shows the given text in info and reports OK or Cancel through
 * DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SaveBigDialog : System.Windows.Controls.FloatableWindow
    {
        /// <summary>
        /// Public settings with defaults (DPI 1, one row, one column, 100×100); nothing here
        /// changes them, so callers set and read them.
        /// </summary>
        public double DPI = 1;
        public int row = 1;
        public int column = 1;
        public int imgWidth  =100;
        public int imgHeight = 100;

        public SaveBigDialog(string result)
        {
            InitializeComponent();
            info.Text = result;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

      

       
    }
}

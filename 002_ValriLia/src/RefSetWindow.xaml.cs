/*
 * Settings dialog for a reference line reached through DataContext as a ReferLine. The
 * gridwidthnum box is kept non-empty and checked for a number whenever a key is released. OK
 * closes with true and Cancel with false. The second OK handler sets the line's Position to -100
 * before closing with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace ValriLia
{
	public partial class RefSetWindow : FloatableWindow
	{
		public RefSetWindow()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
            DialogResult = true;
		}

        private void gridwidthnum_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (gridwidthnum.Text == "")
            {
                // An empty box is reset to "0". That assignment raises TextChanged again, and the
                // second call sees "0" and stops.
                gridwidthnum.Text = "0";
            }
        }

        private void gridwidthnum_KeyUp(object sender, KeyEventArgs e)
        {
            if (gridwidthnum.Text != "")
            {
                try
                {
                    // The parse only validates; the value is discarded, and invalid text stays in
                    // the box after the message.
                    double d = double.Parse(gridwidthnum.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("必须为数字!");
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click1(object sender, RoutedEventArgs e)
        {
            // DataContext must be a ReferLine, or rl is null and the next line throws.
            ReferLine rl = this.DataContext as ReferLine;
            rl.Position = -100;
            this.DialogResult = false;
        }
	}

}

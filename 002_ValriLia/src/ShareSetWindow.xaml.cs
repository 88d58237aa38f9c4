/*
 * Dialog that shows the given UsersResourceShare as its DataContext and closes with true on OK or
 * false on Cancel. Because the caller's object is the DataContext itself, any two-way bindings
 * write straight into it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace ValriLia
{
	public partial class ShareSetWindow : FloatableWindow
	{
        public ShareSetWindow(Web.Models.UsersResourceShare usershare)
		{
			// Required to initialize variables
			InitializeComponent();
            this.DataContext = usershare;
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
            this.DialogResult = true;
		}

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

		
	}
}

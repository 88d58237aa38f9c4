/*
 * Offers three grouping modes in modeListbox, each a label paired with a TogroupMode value cast to
 * MatMode, and closes with true on OK or false on Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Quarafen.ImageEditor;
namespace ValriLia
{
	public partial class TogroupWindow : FloatableWindow
	{
		public TogroupWindow()
		{
			this.InitializeComponent();
			// The list order is the order in which the modes are shown.
			var list = new List<MatModeClass>();
			list.Add(new MatModeClass("仅组合", (MatMode)TogroupMode.MatOnly));
			list.Add(new MatModeClass("系列组合", (MatMode)TogroupMode.NextToMat));
			list.Add(new MatModeClass("系列组合，占据整行", (MatMode)TogroupMode.NextToMatFullRow));
			modeListbox.ItemsSource = list;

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

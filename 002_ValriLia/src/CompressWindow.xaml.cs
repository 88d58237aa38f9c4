/*
 * Dialog offering three save modes (compressed save, original-size save and create snapshot) as
 * entries bound to modeListbox. It closes with true on OK and false on Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Quarafen.ImageEditor;

namespace ValriLia
{
	public partial class CompressWindow : FloatableWindow
	{
		public CompressWindow()
		{
			// Required to initialize variables
			InitializeComponent();
            List<MatModeClass> list = new List<MatModeClass>();

            // Each CompressMode value is cast to MatMode so that all entries share one item type.
            // The first argument is the label shown for that entry.
            list.Add(new MatModeClass("压缩后保存",(MatMode)CompressMode.mat));
            list.Add(new MatModeClass("原图保存（时间较长）", (MatMode)CompressMode.big));
            list.Add(new MatModeClass("创建到快照", (MatMode)CompressMode.snap));

            this.modeListbox.ItemsSource = list;
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{

            DialogResult = true;
		}

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

		
	}

}

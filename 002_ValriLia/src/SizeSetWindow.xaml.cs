/*
 * Asks for a size, starting from a width given by the caller, and on OK converts the value to
 * other units when the second unit option is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SizeSetWindow : FloatableWindow
    {
       
        public SizeSetWindow(string labeltext,int defaultwidth)
        {
            InitializeComponent();
            label.Text = labeltext;
            this.sizevalue.Value = defaultwidth;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // For index 1, the value is scaled by GlobalConfig.inchtomm divided by
            // GlobalConfig.DPI and truncated to an integer before the dialog closes.
            if (this.GridDWCBX.SelectedIndex == 1)
                this.sizevalue.Value = (int)((this.sizevalue.Value) * GlobalConfig.inchtomm / GlobalConfig.DPI);
            DialogResult = true;
            
        }
    }

}

/*
 * A reusable numeric-input dialog: the constructor sets the ReturnValue spinner's range, start
 * value, step and decimal places plus its texts, and after OK the caller reads ReturnValue.Value,
 * as ChildWindow1.ss_Closed does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SetdoubleWindow : System.Windows.Controls.FloatableWindow
    {
        public SetdoubleWindow(double maxvalue,double minvalue,double defaultvalue,int decimalplaces,double increment,string dialogtitle,string title,string dw,string description)
        {
            InitializeComponent();
            ReturnValue.Maximum = maxvalue;
            ReturnValue.Minimum = minvalue;
            ReturnValue.Value = defaultvalue;
            ReturnValue.Increment = increment;
            ReturnValue.DecimalPlaces = decimalplaces;
            // title fills the label inside the window, while dialogtitle becomes the window
            // caption.
            this.title.Text = title;
            this.Title = dialogtitle;
            Description.Text = description;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }


    }
}

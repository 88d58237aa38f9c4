/*
 * Pushes the dash-array text to its binding source on key release only while it matches
 * comma-separated non-negative numbers, so an incomplete entry such as 4, is not written.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValriLia
{
    public partial class StrokeControl1 : UserControl
    {
        string dashArrayPattern = @"^(\d+(\.\d+)?,)*\d+(\.\d+)?$";
        public StrokeControl1()
        {
            InitializeComponent();
        }

        private void DashTXT_KeyUp(object sender, KeyEventArgs e)
        {
            string inputString = DashTXT.Text;

            // Only ASCII commas pass; a full-width comma fails the test.
            if (Regex.IsMatch(inputString, dashArrayPattern))
            {
                var be = DashTXT.GetBindingExpression(TextBox.TextProperty);
                if (be != null)
                    be.UpdateSource();//更改数据源
            }
        }
    }
}

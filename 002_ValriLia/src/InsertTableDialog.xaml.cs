/*
 * Static fields remember the last table settings across dialog instances. The constructor loads
 * them into the inputs, and OK writes the inputs back. Cancel leaves the stored values as they
 * were, apart from the unit the constructor was given.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class InsertTableDialog : FloatableWindow
    {
        public static double tablewidth = 300;
        public static double tableheight = 60;
        public static int tablerows = 2;
        public static int tablecolumns=5;
        public static string tabledw="px";
        public InsertTableDialog(string dd)
        {
            InitializeComponent();
            this.rows.Value = tablerows;
            this.columns.Value = tablecolumns;
            this.TableWidth.Value = tablewidth;
            // The caller's unit replaces the remembered one before it is selected below.
            tabledw = dd;
            this.TableHeight.Value = tableheight;
            this.dw.SelectedValue = tabledw;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The casts drop fractions, so a value of 2.7 is stored as 2 rows.
            tablerows = (int)this.rows.Value;
            tablecolumns = (int)this.columns.Value;
            tablewidth = this.TableWidth.Value;
            tableheight = this.TableHeight.Value;
            // This assumes a unit is selected in dw.
            tabledw = this.dw.SelectedValue.ToString();
            DialogResult = true;

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        
    }
}

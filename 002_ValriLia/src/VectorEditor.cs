/*
 * Dialog for entering vector data. Preview wraps the text in edi into a new VectorResource and
 * binds it to showVector, and OK or Cancel sets the dialog result.
 */
using System.Windows;
using System.Windows.Controls;
namespace ValriLia
{
    public partial class VectorEditor : FloatableWindow
    {
        BrushButton brushData;
        public VectorEditor()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void previewButton_Click(object sender, RoutedEventArgs e)
        {
                VectorResource vc = new VectorResource();
            vc.Data = this.edi.Text;
            this.showVector.DataContext = vc;
        }
    }
}

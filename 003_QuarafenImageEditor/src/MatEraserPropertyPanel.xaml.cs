/*
 * WPF user control code-behind; the constructor only builds the controls declared in its XAML.
 */
using System.Windows.Controls;



namespace Quarafen.ImageEditor

{

    public partial class MatEraserPropertyPanel : UserControl

    {

        public MatEraserPropertyPanel()

        {

            InitializeComponent();

        }

    }

}

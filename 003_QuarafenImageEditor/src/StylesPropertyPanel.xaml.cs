/*
 * WPF panel code-behind; all of its content comes from XAML markup loaded in the constructor.
 */
using System.Windows;

using System.Windows.Controls;









namespace Quarafen.ImageEditor

{
    public partial class StylesPropertyPanel : UserControl

    {

        public StylesPropertyPanel()

        {

            InitializeComponent();

        }

    }

}

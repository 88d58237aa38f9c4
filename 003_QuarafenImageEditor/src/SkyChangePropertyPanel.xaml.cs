/*
 * WPF user control code-behind with no logic beyond loading its layout from the paired XAML.
 */
using System.Windows;

using System.Windows.Controls;






namespace Quarafen.ImageEditor

{
    public partial class SkyChangePropertyPanel : UserControl

    {

        public SkyChangePropertyPanel()

        {

            InitializeComponent();

        }

    }

}

/*
 * Code-behind for a WPF user control whose layout and behaviour come entirely from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace Quarafen.ImageEditor
{
    public partial class RotatePropertyPanel : UserControl
    {
        public RotatePropertyPanel()
        {
            // Loads the XAML markup, so named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}

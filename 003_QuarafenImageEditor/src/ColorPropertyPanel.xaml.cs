/*
 * Code-behind for a WPF user control whose layout is defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace Quarafen.ImageEditor
{
    public partial class ColorPropertyPanel : UserControl
    {
        public ColorPropertyPanel()
        {
            // Loads the XAML markup and connects its named elements.
            InitializeComponent();
        }
    }
}

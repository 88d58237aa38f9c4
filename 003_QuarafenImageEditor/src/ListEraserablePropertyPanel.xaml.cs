/*
 * WPF user control code-behind whose whole layout is declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Quarafen.ImageEditor
{
    public partial class ListEraserablePropertyPanel : UserControl
    {
        public ListEraserablePropertyPanel()
        {
            // Builds the markup's element tree before the constructor returns.
            InitializeComponent();
        }
    }
}

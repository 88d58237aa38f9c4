/*
 * WPF user control code-behind that adds no behavior beyond its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Quarafen.ImageEditor
{
    public partial class ListEraserEffectControl : UserControl
    {
        public ListEraserEffectControl()
        {
            // Loads the compiled XAML, creating the named child elements.
            InitializeComponent();
        }
    }
}

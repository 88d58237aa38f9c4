/*
 * Code-behind for a WPF user control whose constructor builds its content from the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace Quarafen.ImageEditor
{
    public partial class StylePropertyPanel : UserControl
    {
        public StylePropertyPanel()
        {
            // Skipping this call leaves every XAML-declared element of the panel uncreated.
            InitializeComponent();
        }
       
    }
   
}

/*
 * Code-behind for a WPF user control whose layout comes from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Quarafen.ImageEditor
{
    public partial class EditingControl : UserControl
    {


        public EditingControl()
        {
            // Builds the XAML-defined content and wires its named elements.
            InitializeComponent();
        }
    }
}

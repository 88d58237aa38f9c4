using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Quarafen.ImageEditor
{
    public partial class MatPropertyPanel : UserControl
    {
        public MatPropertyPanel()
        {
            // Loads the XAML; LayoutRoot stays null until this call returns.
            InitializeComponent();
        }
    }
}

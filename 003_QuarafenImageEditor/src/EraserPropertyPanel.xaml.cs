/*
 * Code-behind for a user control that only loads the content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace Quarafen.ImageEditor
{
    public partial class EraserPropertyPanel : UserControl
    {
        public EraserPropertyPanel()
        {
            InitializeComponent();
        }
    }
}

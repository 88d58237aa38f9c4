/*
 * Code-behind for a WPF user control whose layout comes from XAML.
 */
#region

using System.Windows.Controls;

#endregion

namespace Quarafen.ImageEditor
{
    public partial class SkinPropertyPanel : UserControl
    {
        public SkinPropertyPanel()
        {
            InitializeComponent();
        }
    }
}

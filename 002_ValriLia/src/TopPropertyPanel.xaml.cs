/*
 * Code-behind for a top property panel user control; its constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class TopPropertyPanel : UserControl
    {
        public TopPropertyPanel()
        {
            InitializeComponent();
        }
    }
}

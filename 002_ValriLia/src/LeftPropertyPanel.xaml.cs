/*
 * Code-behind for a left property panel user control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace  ValriLia
{
    public partial class LeftPropertyPanel : UserControl
    {
        public LeftPropertyPanel()
        {
            InitializeComponent();
        }
    }
}

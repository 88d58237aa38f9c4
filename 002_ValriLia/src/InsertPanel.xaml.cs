/*
 * Code-behind for a user control that only loads the content defined in its XAML when it is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace ValriLia
{
    public partial class InsertPanel : UserControl
    {
        public InsertPanel()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}

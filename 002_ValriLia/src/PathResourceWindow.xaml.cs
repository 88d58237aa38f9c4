/*
 * User control that only loads its XAML layout, with no behaviour of its own in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ImageTools.IO.Bmp;
using ImageTools.IO.Png;
using ImageTools;

namespace ValriLia
{
    public partial class PathResourceWindow : UserControl
    {
        public PathResourceWindow()
        {
            InitializeComponent();
        }
    }
}

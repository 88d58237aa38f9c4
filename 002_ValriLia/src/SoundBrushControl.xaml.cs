/*
 * Control whose behaviour lives entirely in markup, and this code only loads its components.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class SoundBrushControl : UserControl
    {
        public SoundBrushControl()
        {
            InitializeComponent();
        }
    }
}

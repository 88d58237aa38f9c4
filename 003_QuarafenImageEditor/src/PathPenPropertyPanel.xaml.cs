/*
 * Code-behind for a user control that only loads its markup-defined content and adds no behavior
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ImageTools;
using ImageTools.IO;
using ImageTools.IO.Png;
using System.IO.IsolatedStorage;


namespace Quarafen.ImageEditor
{
    public partial class PathPenPropertyPanel : UserControl
    {
        public PathPenPropertyPanel()
        {
            InitializeComponent();
        }
    }
}

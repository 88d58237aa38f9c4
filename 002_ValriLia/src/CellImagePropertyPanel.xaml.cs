/*
 * Code-behind for a user control that only loads its layout from XAML and adds no behavior of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client.ApplicationServices;

namespace ValriLia
{
    public partial class CellImagePropertyPanel : UserControl
    {
        public CellImagePropertyPanel()
        {
            InitializeComponent();
        }
    }
}

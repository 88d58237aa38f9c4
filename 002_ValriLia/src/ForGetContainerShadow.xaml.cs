/*
 * Hosts a ContainerBase by making it the data context of the inner element, and fixes the root
 * panel to the width and height the caller passes in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace ValriLia
{
    public partial class ForGetContainerShadow : UserControl
    {
        public ForGetContainerShadow(ContainerBase cb,double width,double height)
        {
            InitializeComponent();
            // Only the inner element gets the container as its data context, so bindings elsewhere
            // in the control do not see it.
            cbcontrol.DataContext = cb;
            LayoutRoot.Width = width;
            LayoutRoot.Height = height;
        }

        private void ContainerItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }






    }
}

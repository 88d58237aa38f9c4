/*
 * Defines a floatable dialog window whose constructor loads its markup-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.DomainServices.Client;

namespace ValriLia
{
    public partial class QRCodeModeSelector : FloatableWindow
    {
        public QRCodeModeSelector()
        {
            this.InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}

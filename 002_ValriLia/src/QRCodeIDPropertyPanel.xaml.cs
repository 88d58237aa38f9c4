/*
 * A property panel for a QR code ID item: leaving the text box clears the undo merge flag, and
 * clicking the image calls Edit on the DataContext through IAdornedObject.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace ValriLia
{
    public partial class QRCodeIDPropertyPanel : UserControl
    {
        public QRCodeIDPropertyPanel()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(QRCodeIDPropertyPanel_Loaded);
        }

        void QRCodeIDPropertyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            QRCodeTextContainer qr = this.DataContext as QRCodeTextContainer;
        }

        private void TextWords_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears UndoManager's merge flag whenever the text box loses focus.
            UndoManager.isMerge = false;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as IAdornedObject).Edit();
        }
    }
}

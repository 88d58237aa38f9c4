/*
 * A property panel for a QR code text item that shows the text length in UTF-8 bytes against 150
 * and writes typed text straight back to the container. On load it sets the counter and attaches a
 * context menu to the text box. On each key up it refreshes the counter and pushes the binding to
 * its source. On each text change it refreshes the counter and sets the item's Text directly.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Text;

namespace ValriLia
{
    public partial class QRCodeTextPropertyPanel : UserControl
    {
        public QRCodeTextPropertyPanel()
        {
            InitializeComponent();

            this.Loaded+=(o,e)=>
                {
                   
                    if (!(this.DataContext is QRCodeTextContainer))
                        return;
                    QRCodeTextContainer item = this.DataContext as QRCodeTextContainer;
                    // Counts bytes, not characters. Example: "a中" is 1 + 3 = 4 bytes, so the
                    // counter shows "4/150".
                    textlen.Text = Encoding.UTF8.GetBytes(item.Text).Length + "/150";
                    CreatMenuForTextBox.creatMenu(TextWords, null);
                };
        }

        //输入监听事件
        private void TextWords_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            textlen.Text = Encoding.UTF8.GetBytes(tb.Text).Length.ToString() + "/150";
            // Pushes the text to the bound source on every key up, without waiting for the box to
            // lose focus.
            var binding = TextWords.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
                binding.UpdateSource();
        }

        private void TextWords_LostFocus(object sender, RoutedEventArgs e)
        {
            UndoManager.isMerge = false;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as IAdornedObject).Edit();
        }

        private void TextWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            QRCodeTextContainer item = this.DataContext as QRCodeTextContainer;
            if (item == null)
                return;

            TextBox tb = sender as TextBox;
            textlen.Text = Encoding.UTF8.GetBytes(tb.Text).Length + "/150";

                // Also writes the text directly to the container, so it stays current even when no
                // binding expression exists.
                item.Text = TextWords.Text;
        }
  
    }
}

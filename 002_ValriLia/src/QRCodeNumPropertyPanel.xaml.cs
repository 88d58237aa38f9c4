/*
 * A property panel for a QR-code number container that mirrors a text box into the container's
 * Text and shows its UTF-8 byte count against 20. Loaded sets the initial count and attaches the
 * text-box menu only when the DataContext is a QRCodeNumContainer. Edits are pushed to the
 * container on each text change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValriLia
{
    public partial class QRCodeNumPropertyPanel : UserControl
    {
        public QRCodeNumPropertyPanel()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(QRCodeNumPropertyPanel_Loaded);
        }

        void QRCodeNumPropertyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is QRCodeNumContainer))
                return;
            var container = this.DataContext as QRCodeNumContainer;
            textlen.Text = System.Text.Encoding.UTF8.GetBytes(container.Text).Length + "/20";
            CreatMenuForTextBox.creatMenu(TextWords, null);
        }

        private void TextWords_LostFocus(object sender, RoutedEventArgs e)
        {
            UndoManager.isMerge = false;
        }

        void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as IAdornedObject).Edit();
        }


        private void TextWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t=sender as TextBox;
            // Any character above U+00FF rejects the edit with a message. The counter and the
            // container then keep their last values, while the box keeps the new text.
            if (System.Text.RegularExpressions.Regex.IsMatch(t.Text, "[^\\x00-\\xFF]"))    // 1 byte/char
            {
                MessageBox.Show("条形码信息不能包含中文和其他特殊符号");
            }
            else
            {
                // Characters from U+0080 to U+00FF pass the check but take two UTF-8 bytes, so "é"
                // counts as 2. This handler only displays the count and applies no length limit.
                textlen.Text = System.Text.Encoding.UTF8.GetBytes(t.Text).Length + "/20";
                QRCodeNumContainer container = this.DataContext as QRCodeNumContainer;
                if (container != null)
                {
                    container.Text = TextWords.Text;
                }
            }
        }
    }
}

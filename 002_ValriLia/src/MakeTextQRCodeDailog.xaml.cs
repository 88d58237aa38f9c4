/*
 * Lets the user type text and shows a live 280×280 QR preview of it, with a mask over the preview
 * while the box is empty. When the constructor is given existing text, the dialog switches to edit
 * mode. OK closes with DialogResult true only if the text is not blank after trimming.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class MakeTextQRCodeDailog : FloatableWindow
    {
        public MakeTextQRCodeDailog(string text)
        {
            InitializeComponent();
            // With empty input the mask stays visible and the preview encodes fixed placeholder
            // text. Otherwise the text is filled in and the button and title are relabelled for
            // editing.
            if (text == "")
            {
                EWMPreview.Source = Helps.GenerateEWM("没任何内容", 280, 280, System.Windows.Media.Colors.Black);
            }
            else
            {
                mask.Visibility = System.Windows.Visibility.Collapsed;
                QRCodeText.Text = text;
                EWMPreview.Source = Helps.GenerateEWM(text, 280, 280, System.Windows.Media.Colors.Black);
                okButton.Content = "修改二维码";
                this.Title = "修改二维码";
            }
            this.Loaded+=new RoutedEventHandler(MakeTextQRCodeDailog_Loaded);
        }

        void MakeTextQRCodeDailog_Loaded(object sender, RoutedEventArgs e)
        {
            QRCodeText.Focus();
        }


        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox sender2 = sender as TextBox;
            // The counter shows UTF-8 bytes, not characters: "abc" shows 3/150, but each Chinese
            // character adds 3. It only displays the count and does not stop longer input.
            textlen.Text = System.Text.Encoding.UTF8.GetBytes(sender2.Text).Length + "/150";
            if (sender2.Text == "")
            {
                // An emptied box keeps the last preview under the mask instead of regenerating it.
                mask.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                mask.Visibility = System.Windows.Visibility.Collapsed;
                EWMPreview.Source = Helps.GenerateEWM(sender2.Text, 280, 280, System.Windows.Media.Colors.Black);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text gets a preview while typing but is rejected here.
            string txt = QRCodeText.Text.Trim();
            if
             (txt == "")
            {
                MessageBox.Show("二维码信息不能为空");
                return;
            }
            this.DialogResult = true;
        }
    }
}

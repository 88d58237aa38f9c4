/*
 * Shows a dialog where a barcode value is typed and previewed as a 400x80 black image from
 * Helps.GenerateTXM. An empty constructor argument opens it for a new barcode, and any other value
 * opens it for editing. Each keystroke checks the characters, updates the byte counter and redraws
 * the preview. OK checks the trimmed text again before closing with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Media;
using System;

namespace ValriLia
{
    public partial class MakeNumQRCodeDailog : FloatableWindow
    {
        public MakeNumQRCodeDailog(string text)
        {
            this.InitializeComponent();
            // Only the empty string selects create mode, where a sample preview is shown but the
            // text box stays empty; null takes the editing branch.
            if (text == "")
            {
                //New
                EWMPreview.Source = Helps.GenerateTXM("123456789", 400, 80, Colors.Black);
            }
            else
            {
                //update
                QRCodeText.Text = text;
                EWMPreview.Source = Helps.GenerateTXM(text, 400, 80, Colors.Black);
                okButton.Content = "修改条形码";
                Title = "修改条形码";
            }
            // Focus is set on Loaded so it applies once the window is shown.
            Loaded += new RoutedEventHandler(MakeNumQRCodeDailog_Loaded);
        }

        void MakeNumQRCodeDailog_Loaded(object sender, RoutedEventArgs e)
        {
            QRCodeText.Focus();
        }
        //当textBox值改变时，更新图片
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tmp = sender as TextBox;

            // The pattern matches any character above U+00FF; on a match the counter and preview
            // keep their old values.
            if (System.Text.RegularExpressions.Regex.IsMatch(tmp.Text, @"[^\x00-\xFF]"))
            {
                err.Text = "条形码信息不能包含中文和其他特殊符号";
                return;
            }
            else
            {
                err.Text = "";
            }
            // The counter counts UTF-8 bytes, so characters 0x80–0xFF count as two each, and
            // nothing here stops input past 20.
            textlen.Text = System.Text.Encoding.UTF8.GetBytes(tmp.Text).Length.ToString() + "/20";

            // Empty text keeps the previous preview instead of rendering an empty barcode.
            if (tmp.Text == "")
            {
                return;
            }
            EWMPreview.Source = Helps.GenerateTXM(tmp.Text, 400, 80, Colors.Black);
        }
        //取消
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        //确定
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The check is repeated because TextChanged only shows a warning and never blocks
            // closing.
            string tmp = QRCodeText.Text.Trim();
            if (tmp == "")
            {
                MessageBox.Show("条形码信息不能为空");
                return;
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(tmp, @"[^\x00-\xFF]"))
            {
                MessageBox.Show("条形码信息不能包含中文和其他特殊符号");
                return;
            }
            DialogResult = true;
        }
    }
}

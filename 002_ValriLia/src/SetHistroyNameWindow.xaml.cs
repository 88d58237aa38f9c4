/*
 * Edits the name of a fileandtime entry, starting from its current name, and writes the new name
 * back to that same object only if it passes validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace ValriLia
{
    public partial class SetHistroyNameWindow : FloatableWindow
    {
        public SetHistroyNameWindow(fileandtime _file)
        {
            InitializeComponent();
            file = _file;
            oldtitle.Text = file.FileName;
            newname.Text = file.FileName;
            


        }

        fileandtime file;
        string createtime = "";

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

            if (newname.Text.Trim() == "")
            {
                MessageBox.Show("请输入文件名");
                return;
            }
            // Rejects a name that contains any of ? < > : / \ * |, checked on the trimmed text.
            if (Regex.IsMatch(newname.Text.Trim(), @"[?<>:/\\*|]"))
            {
                MessageBox.Show(@"文件名不能包含?<>:/\\*|");
                return;
            }
            // The caller's object is changed directly. No file on disk is renamed here.
            file.FileName = newname.Text.Trim();

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }





    }
}

/*
 * Lets the user pick a local image, copies it into the tempimage folder under a new GUID name, and
 * closes with DialogResult true, exposing the copy's path as SelectedImageFileName. ReselectLink
 * clears that path and shows the button area again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValriLia
{
    public partial class SelectImageWindow : FloatableWindow
    {
        public string SelectedImageFileName
        {
            get { return _selectedImageFileName; }
        }

        string _selectedImageFileName;

        public SelectImageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes folder to LoadUtils.LoadNewImage; a null result leaves the dialog open with
        /// nothing selected.
        /// </summary>
        private void loadfinnal(string folder)
        {
            var file = LoadUtils.LoadNewImage("图片文件 (*.jpg;*.png;*.bmp;*.tif;*.gif;*.webp)|*.jpg;*.jpeg;*.jps;*.tif;*.tiff;*.bmp;*.png;*.gif;*.webp" + 
            "|png文件 (*.png)|*.png|jpg文件 (*.jpg)|*.jpg;*.jpeg|bmp文件 (*.bmp)|*.bmp|tif文件 (*.tif)|*.tif;*.tiff|gif文件 (*.gif)|*.gif", folder);
            if (file == null)
            {
                return;
            }

            // Only FileInfo results are copied; any other result is ignored.
            if (file is FileInfo)
            {
                FileInfo finfo = file as FileInfo;
                try
                {
                    //保存原图
                    string extension = finfo.Extension.ToLower();
                    // A fresh GUID name keeps the copy from clashing with earlier files, since
                    // File.Copy fails when the target exists; the lower-cased extension is kept.
                    string newfilename = Guid.NewGuid().ToString() + extension;
                    _selectedImageFileName = LoadUtils.MakeFilePath("tempimage", newfilename);
                    File.Copy(finfo.FullName, _selectedImageFileName);
                    this.DialogResult = true;
                }
                catch (Exception ex)
                {
                    // A failed copy shows the error message and leaves the dialog open.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void LocalImageBtn_Click(object sender, RoutedEventArgs e)
        {
            loadfinnal("");
        }

        private void ReselectLink_Click(object sender, MouseButtonEventArgs e)
        {
            _selectedImageFileName = null;
            ButtonArea.Visibility = Visibility.Visible;
            ReselectLink.Visibility = Visibility.Collapsed;
        }
    }
}

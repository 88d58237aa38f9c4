using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// The picker of an image for a layer, a placeholder or a replacement: the images already in
    /// the design, or a local file. ResultFile is what was picked (a BaseImage of the list, or a
    /// FileInfoResource for a local file); DialogResult true means OK.
    /// </summary>
    public partial class LoadResourceWindow : FloatableWindow, IResourceDialog
    {
        public IResource ResultFile { get; set; }

        public LoadResourceWindow()
        {
            InitializeComponent();
            this.DataMenu.ItemsSource = Images(null);
        }

        /// <summary>Picks an image to use (the customer's logo or code); the list is the same.</summary>
        public LoadResourceWindow(bool isloadonly)
            : this()
        {
        }

        /// <summary>Picks the image that replaces source; source itself is not offered.</summary>
        public LoadResourceWindow(BaseImage source)
        {
            InitializeComponent();
            this.DataMenu.ItemsSource = Images(source);
            this.OKButton.Content = "替换";
        }

        /// <summary>A picker with its own title.</summary>
        public LoadResourceWindow(string title)
            : this()
        {
            this.Title = title;
        }

        static List<IResource> Images(BaseImage except)
        {
            List<BaseImage> images = MoldViewModel.LayouterImages;
            if (images == null)
            {
                return new List<IResource>();
            }
            return images.Where(p => p != null && p != except).Cast<IResource>().ToList();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DataMenu.SelectedIndex = -1;
            this.DataMenu.ItemsSource = null;
            this.ResultFile = null;
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (ResultFile == null)
            {
                MessageBox.Show("没有选择任何对象!");
                return;
            }
            this.DataMenu.SelectedIndex = -1;
            this.DataMenu.ItemsSource = null;
            this.DialogResult = true;
        }

        private void DataMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing ItemsSource raises SelectionChanged with index -1; the pick stays.
            if (this.DataMenu.SelectedIndex == -1)
            {
                return;
            }
            this.ResultFile = DataMenu.SelectedItem as IResource;
        }

        private void LoadImage_Click(object sender, RoutedEventArgs e)
        {
            var file = LoadUtils.LoadNewImage("图片文件 (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|所有文件 (*.*)|*.*") as FileInfo;
            // A cancelled file dialog leaves the picker open.
            if (file == null)
            {
                return;
            }
            this.ResultFile = new FileInfoResource(file);
            this.DialogResult = true;
        }

        private bool _isDisposed;

        public void Dispose()
        {
            if (!_isDisposed)
            {
                this.DataMenu.SelectedIndex = -1;
                this.DataMenu.ItemsSource = null;
                this.ResultFile = null;
            }
            _isDisposed = true;
        }
    }
}

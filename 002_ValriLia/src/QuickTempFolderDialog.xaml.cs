/*
 * Dialog for choosing a saved template or browsing a drive's folders. Template lists and searches
 * come from a StoreManageMoldView set as the data context; the buttons here only pass the keyword
 * and date range to its Search method. Folder browsing reads a drive's subfolders through the
 * Scripting.FileSystemObject COM object created by AutomationFactory and lists them. The caller
 * reads selectedtemp and IsChanged after the dialog returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Dynamic;
using System.Runtime.InteropServices.Automation ;
using System.ServiceModel;
using System.ServiceModel.DomainServices.Client;
using ValriLia.Web;
using GeneralInterFace;
using ValriLia.Views;

namespace ValriLia
{
    public partial class QuickTempFolderDialog : FloatableWindow
    {
        public string SelectedFolderPath = string.Empty;
        private ObservableCollection<Folder> FolderList;
        private string CurrentPath = string.Empty;
        public fileandtime selectedtemp;
        public QuickTempFolderDialog()
        {
            InitializeComponent();
            this.DataContext = new StoreManageMoldView();
        }

        /// <summary>
        /// 获取物理驱动器事件
        /// </summary>
        private void Drive_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;

            // The root tree node is skipped; other nodes carry a drive letter in Tag.
            if ((tvi.Header).ToString() != "My Computer")
            {
                GetFolders((tvi.Tag).ToString());
                // Cleared before rebinding so a drive with no subfolders shows an empty list
                // rather than the previous drive's folders.
                if (FoldersLB.ItemsSource != null)
                {
                    FoldersLB.ItemsSource = null;
                }
                if (FolderList != null && FolderList.Count > 0)
                {
                    FoldersLB.ItemsSource = FolderList;
                }

                CurrentPath = (tvi.Tag).ToString();
            }
        }

        /// <summary>
        /// 获取驱动器下文件夹
        /// </summary>
        private void GetFolders(string path)
        {
            dynamic fso = AutomationFactory.CreateObject("Scripting.FileSystemObject");
            // Builds the drive root; e.g. Tag "C" gives "C:\".
            dynamic sysFolder = fso.GetFolder(string.Format(@"{0}:\", path));
            GetFolders(sysFolder.SubFolders);
        }

        /// <summary>
        /// Replaces FolderList on each call; subfolders whose name or path cannot be read are
        /// skipped.
        /// </summary>
        private void GetFolders(dynamic folders)
        {
            FolderList = new ObservableCollection<Folder>();

            foreach (dynamic sf in folders)
            {
                try
                {
                    FolderList.Add(new Folder()
                    {
                        FolderName = sf.Name,
                        FolderPath = sf.Path
                    });
                }
                catch (Exception )
                {
                    continue;
                }

            }

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// The clicked button's Tag holds the history entry; it is kept in selectedtemp for the
        /// caller.
        /// </summary>
        private void openhistory(object sender, RoutedEventArgs e)
        {
            selectedtemp = (sender as Button).Tag as fileandtime;
            this.DialogResult = true;
        }
        private void AutoTempButton_Click(object sender, RoutedEventArgs e)
        {
           (DataContext as StoreManageMoldView).Search(keyworstbx.Text.Trim(), fromDatePicker.SelectedDate ?? DateTime.MinValue, toDatePicker.SelectedDate ?? DateTime.MaxValue, false, false);
        }
        private void TempButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as StoreManageMoldView).Search(keyworstbx.Text.Trim(), fromDatePicker.SelectedDate ?? DateTime.MinValue, toDatePicker.SelectedDate ?? DateTime.MaxValue, true, false);
        }

        private void keyworstbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Set on keyword edits and delete clicks; nothing here resets it.
            IsChanged = true;
        }

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            IsChanged = true;
        }

        public bool IsChanged { get; set; }
    }
}

/*
 * Lets the user pick a folder by going through the COM Scripting.FileSystemObject, created with
 * AutomationFactory. The constructor adds each drive with a readable volume name as a child of
 * MyComputerItem. Selecting a drive node loads that drive's top-level folders that are neither
 * hidden nor system into FolderList, which then becomes FoldersLB's items. Choosing a folder in
 * the list copies its path into txtSelectedFolder and SelectedFolderPath, and the OK and Cancel
 * buttons set DialogResult to true or false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices.Automation;
using System.Runtime.InteropServices;

namespace ValriLia
{
    public partial class FolderDialog : FloatableWindow
    {
        /// <summary>
        /// Stays empty until a folder whose path has no space is chosen in the list.
        /// </summary>
        public string SelectedFolderPath = string.Empty;
        /// <summary>
        /// Holds only the drive letter of the last loaded drive, for example "C", not a full path.
        /// </summary>
        string CurrentPath = string.Empty;
        
        /// <summary>
        /// Rebuilt on every load, and set to null when the drive root itself can't be opened.
        /// </summary>
        ObservableCollection<Folder> FolderList;
        public FolderDialog()
        {
            InitializeComponent();            
           
            dynamic FSO = AutomationFactory.CreateObject("Scripting.FileSystemObject");

            dynamic Drives = FSO.Drives;

            try
            {
                // A drive whose volume name can't be read (no media) is left out. Any other
                // COMException while enumerating ends the loop silently, so drives found before
                // the failure stay listed and the rest are skipped.
                foreach (dynamic d in Drives)
                {
                    Drive drive = new Drive();
                    string volumeName;
                    try
                    {
                        volumeName = d.VolumeName;
                    }
                    catch (COMException)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(volumeName))
                    {
                        drive.VolumeName = "Local Disk";
                    }
                    else
                    {
                        drive.VolumeName = volumeName;
                    }
                    drive.DriveLetter = d.DriveLetter;
                    TreeViewItem item = new TreeViewItem();
                    item.HeaderTemplate = this.Resources["DriveHeaderTemplate"] as DataTemplate;
                    // For example, a volume "Data" on letter D gives the header "Data (D:)". The
                    // Tag keeps just "D", which GetFolders later turns into a root path.
                    item.Header = string.Format("{0} ({1}:)", drive.VolumeName, drive.DriveLetter);
                    item.Tag = drive.DriveLetter;
                    item.Selected += new RoutedEventHandler(Drive_Selected);
                    MyComputerItem.Items.Add(item);
                    // Stays collapsed if no drive was added.
                    MyComputerItem.IsExpanded = true;
                }
            }
            catch (COMException)
            {
            }
        }

        void Drive_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;
            // Skips a node whose header text is "My Computer". Drive headers always have the form
            // "Name (X:)".
            if (tvi.Header.ToString() != "My Computer")
            {
                updatingbusy.IsBusy = true;
                int TimeoutCount = 200;
                // IsBusy is set before the folders load, which runs in the callback passed with
                // 200 to UIHelper.SetTimeout. The same callback clears the busy flag when it ends.
                UIHelper.SetTimeout(TimeoutCount, () =>
                {
                    GetFolders(tvi.Tag.ToString());
                    if (FoldersLB.ItemsSource != null)
                    {
                        // Clearing first means a failed or empty load leaves the list empty
                        // instead of showing the previous drive's folders.
                        FoldersLB.ItemsSource = null;
                    }
                    if (FolderList != null && FolderList.Count > 0)
                    {
                        FoldersLB.ItemsSource = FolderList;
                    }
                    CurrentPath = tvi.Tag.ToString();
                    updatingbusy.IsBusy = false;
                });

            }
        }

        private void GetFolders(string path)
        {
            dynamic FSO = AutomationFactory.CreateObject("Scripting.FileSystemObject");
            dynamic folders;
            try
            {
                // Tag "C" becomes "C:\". If this fails, the error message is shown, FolderList
                // becomes null and the list stays empty.
                folders = FSO.GetFolder(string.Format(@"{0}:\",path)).SubFolders;
            }
            catch (Exception ex)
            {
                FolderList = null;
                MessageBox.Show(ex.Message);
                return;
            }
            // The argument is dynamic, so the overload is chosen at run time. The COM collection
            // isn't a string, so the dynamic overload handles it.
            GetFolders(folders);
                     
        }

        private void GetFolders(dynamic folders)
        {
            try
            {
                // If enumeration throws partway, the folders added before the failure stay in the
                // collection.
                FolderList = new ObservableCollection<Folder>();
                foreach (dynamic f in folders)
                {
                    FileAttributes attributes = (FileAttributes)f.Attributes;
                    // A folder is skipped if either the Hidden or the System bit is set, whatever
                    // other bits it has.
                    if ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden
                        && (attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        Folder folder = new Folder();
                        folder.FolderName = f.Name;
                        folder.FolderPath = f.Path;
                        FolderList.Add(folder);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The caller also clears the busy flag once this returns.
                updatingbusy.IsBusy = false;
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

        private void Folder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(FoldersLB.SelectedItem!=null)
            {
                string folderpath = (FoldersLB.SelectedItem as Folder).FolderPath;
                // A path with a space shows a message and is not taken, so the earlier choice in
                // SelectedFolderPath and the text box stays.
                if (folderpath.Contains(" "))
                {
                    MessageBox.Show("文件夹不能含有空格,请重新选择");
                    return;
                }
                txtSelectedFolder.Text = (FoldersLB.SelectedItem as Folder).FolderPath;
                SelectedFolderPath = (FoldersLB.SelectedItem as Folder).FolderPath;
            }
        }
    }
}

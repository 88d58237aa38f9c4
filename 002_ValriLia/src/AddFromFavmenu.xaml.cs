/*
 * Lists favourite file paths in a popup menu and, when one is picked, inserts that file at a
 * stored position through MainPage.viewModel.inserttbi and then closes the host popup. The
 * constructor binds the caller's list straight to the list box and shows the "get more" button
 * when the list is long. Every path that closes the menu first unhooks the selection handler, then
 * clears the selection and items, so the reset cannot fire another insert. Deleting a favourite
 * removes its file through the shell, drops the path from the shared list and closes the menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Documents;
using Quarafen.ImageEditor;
using System.Runtime.InteropServices;
using System.IO;
namespace ValriLia
{
    public partial class AddFromFavmenu : UserControl
    {
        /// <summary>
        /// Passed to every inserttbi call so inserted items land at the point where the menu was
        /// opened.
        /// </summary>
        private Point _position;
        /// <summary>
        /// Same list object the caller passed in, not a copy, so removals made in delfav are
        /// visible to the caller.
        /// </summary>
        private List<string> _cbs;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        private string _folder = "";

        public AddFromFavmenu(string folder,System.Windows.Point position, System.Collections.Generic.List<string> cbs,string _title)
		{
			this.InitializeComponent();
            _position = position;
            _folder = folder;
            _cbs = cbs;
            layerListBox.ItemsSource = _cbs;
            Title.Text = _title;
            // The "get more" button is shown only when Helps.Count reports more than 29 entries,
            // e.g. 30 paths show it and 29 keep it hidden.
            if(Helps.Count(cbs)>29){
                getmorebutton.Visibility = Visibility.Visible;
            }
		}

        public AddFromFavmenu()
        {
        }

		/// <summary>
		/// Closes the menu without inserting; the control must sit in a Grid whose parent is a
		/// Popup for the close line to work.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            layerListBox.SelectionChanged -= layerListBox_SelectionChanged;
            layerListBox.SelectedIndex = -1;
            layerListBox.ItemsSource = null;
            ((this.Parent as Grid).Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
        }

        private void layerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            // Only a newly added item triggers an insert; changes that only remove the selection
            // are ignored.
            if (e.AddedItems != null && e.AddedItems.Count > 0 && e.AddedItems[0] != null)
            {
                FileInfo file = new FileInfo(e.AddedItems[0] as string);
                MainPage.viewModel.inserttbi(file, _position);
                // Unhooked before the index is reset below, so setting -1 does not re-enter this
                // handler.
                lb.SelectionChanged -= layerListBox_SelectionChanged;
                ((this.Parent as Grid).Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
                lb.SelectedIndex = -1;
            }
        }
        ~AddFromFavmenu()
        {
            System.Console.Write("");
        }

        /// <summary>
        /// Calls inserttbi with no file and the stored position, and leaves the popup open.
        /// </summary>
        private void more_Click(object sender, RoutedEventArgs e)
        {
            MainPage.viewModel.inserttbi(null, _position);
        }

        private void delfav(object sender, RoutedEventArgs e)
        {
            
            // Nothing is deleted unless the user confirms with OK.
            if (MessageBox.Show("确定删除该收藏吗?", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Button b = sender as Button;
                // The delete button's Tag holds the full path of the favourite it belongs to.
                string file = b.Tag.ToString();
                SHFILEOPSTRUCT FileOp;
                FileOp = new SHFILEOPSTRUCT();
                FileOp.wFunc = 3;
                FileOp.fFlags = 0x50;
                // Any exception skips the list update and leaves the popup open, so the entry
                // stays visible.
                try
                {
                    // The shell expects pFrom as a list of paths ended by an extra null, so
                    // appending '\0' closes this one-entry list.
                    FileOp.pFrom = file + '\0';
                    SHFileOperation(ref FileOp);
                    _cbs.Remove(b.Tag as string);
                    layerListBox.SelectionChanged -= layerListBox_SelectionChanged;
                    layerListBox.SelectedIndex = -1;
                    layerListBox.ItemsSource = null;
                    ((this.Parent as Grid).Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Lets the user pick a favourite file from the MyFav folder under the resource path.
        /// </summary>
        private void MyPic(object sender, RoutedEventArgs e)
        {
            string folder = Config.resourcePath + "\\MyFav";
            loadfinnal(folder);
        }


        /// <summary>
        /// The menu closes only when the loader returns a file; a null result leaves the menu open
        /// and its list as it was.
        /// </summary>
        private void loadfinnal(string folder) {
            object ff = LoadUtils.LoadNewImage("图旺旺素材文件 (*.tbi)|*.tbi;", folder);
            if (ff != null)
            {
                FileInfo file = ff as System.IO.FileInfo;
                MainPage.viewModel.inserttbi(file, _position);
                layerListBox.SelectionChanged -= layerListBox_SelectionChanged;
                layerListBox.SelectedIndex = -1;
                layerListBox.ItemsSource = null;
                ((this.Parent as Grid).Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
            }
        }
    }
}

/*
 * Provides a settings dialog that shows the cache path, time margin and three editing options, and
 * saves them when confirmed. The folder picker's Closed handler checks that the chosen folder
 * exists and can take a new subfolder, then places the path in the text box. On confirmation, a
 * changed cache path is applied first: each known cache subfolder is moved or merged from the old
 * root into the new one. After that, a new Config is filled from the dialog's controls and from
 * the MainPage in the DataContext, serialised to JSON and written to config.txt. Switching the
 * grid unit rescales the grid width between pixels and millimetres.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using ImageTools;
using ImageTools.IO.Gif;
using ValriLia.GB2312;

namespace ValriLia
{
    public partial class SetWindow : FloatableWindow
    {
        /// <summary>
        /// False until the first SelectionChanged of GridDWCBX has been seen. That first event only
        /// sets the flag, so the width already in gridwidthnum is not rescaled.
        /// </summary>
        private bool inited;

        /// <summary>
        /// Fills the controls from the static Config members, so the dialog opens showing the
        /// settings in effect now.
        /// </summary>
        public SetWindow()
        {
            // Must run before the assignments below, because it creates the named controls they
            // write to.
            InitializeComponent();

            savepath.Text = Config.resourcePath;
            timemargin.Value = Config.StaticTimeMargin;

            // The three check boxes take the stored booleans directly. OKButton_Click later reads
            // them back with IsChecked and casts to bool.
            edittextmode.IsChecked = Config.editWithDialog;
            linemode.IsChecked = Config.showLayersDownLine;
            deleteindexPaper.IsChecked = Config.deleteIndexPaper;
        }

        private void IEOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands the work to Helps.FixNet. This dialog keeps no state from the call.
            Helps.FixNet();
        }

        /// <summary>
        /// Saves in two stages. The cache-path move runs only when the path text differs and the
        /// user confirms it. The Config write and the layout updates below run every time, whatever
        /// the path step did.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Compares strings exactly. A path that differs only in letter case or a trailing
            // backslash still counts as changed and starts the move.
            if (Config.resourcePath != savepath.Text)
            {
                // On Cancel, nothing is moved and Config.resourcePath keeps the old root. The rest
                // of the save still runs.
                if (System.Windows.MessageBox.Show("确定修改缓存路径吗？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The old root is kept so every file path under it can be rewritten to the new
                    // root.
                    string oldPath = Config.resourcePath;
                    // The static path is switched before any file is moved. It stays switched even
                    // if some moves fail and leave files behind in the old root.
                    Config.resourcePath = savepath.Text;

                    // Each subfolder path below is built by adding a backslash-prefixed name to
                    // this root, such as newPath + "\\image".
                    string newPath = savepath.Text;
                    // A folder that cannot be moved whole (onto another drive) has its top-level
                    // files moved one by one into a new target subfolder.
                    Action<string> moveFiles = folder =>
                    {
                        // Creates the target subfolder first, because File.Move does not create
                        // missing folders. If the folder already exists, this call does nothing.
                        Directory.CreateDirectory(newPath + folder);
                        // Lists only files at the top of the old subfolder. The old subfolder
                        // itself, and any nested folders, stay where they are.
                        foreach (var img in Directory.EnumerateFiles(oldPath + folder))
                        {
                            try
                            {
                                // Replace swaps every occurrence of oldPath in the file path. For
                                // example, with oldPath D:\cache and newPath E:\data,
                                // D:\cache\image\a.png becomes E:\data\image\a.png. A file that
                                // fails to move is skipped silently and stays in the old folder.
                                File.Move(img, img.Replace(oldPath, newPath));
                            }
                            catch
                            {
                            }
                        }
                    };

                    // Each cache subfolder follows one rule. If the target subfolder does not
                    // exist, the whole folder is moved at once, or file by file where that fails.
                    // If it exists, files are moved one by one, and files already present at the
                    // target are kept. Only top-level files are listed, so nested folders are not
                    // merged.
                    if (Directory.Exists(oldPath + "\\image"))
                    {
                        // When the target image folder already exists, the two folders are merged
                        // file by file. A file whose name is already taken at the target is
                        // skipped without a prompt and stays in the old folder.
                        if (Directory.Exists(newPath + "\\image"))
                        {
                            // Enumerates lazily while files are being moved out of the same
                            // folder. Each file is handled inside its own try, so one failure does
                            // not stop the loop.
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\image");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    // This check keeps the file already at the target. The source
                                    // copy then stays under oldPath.
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Directory.Move renames the whole subtree in one step when both
                                // paths are on the same volume.
                                Directory.Move(oldPath + "\\image", newPath + "\\image");
                            }
                            catch
                            {
                                // Runs only when the whole-folder move throws. It falls back to
                                // moving top-level files one at a time.
                                moveFiles("\\image");
                            }
                        }
                    }

                    // Unlike most subfolders, temp asks the user about each name clash instead of
                    // skipping it.
                    if (Directory.Exists(oldPath + "\\temp"))
                    {
                        // Merge branch for temp. For each clashing file, the user can choose to
                        // overwrite the target or keep it.
                        if (Directory.Exists(newPath + "\\temp"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\temp");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                    else if (System.Windows.MessageBox.Show(img + "已存在,替换请点【确定】,替换会导致被替换文件丢失", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                    {
                                        // The target is deleted first, because File.Move throws
                                        // when the destination file exists. If the user cancels,
                                        // the source file stays under oldPath.
                                        File.Delete(newPath2);
                                        File.Move(img, newPath2);
                                    }

                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\temp", newPath + "\\temp");
                            }
                            catch
                            {
                                moveFiles("\\temp");
                            }
                        }
                    }
                    // Autotemp follows the skip-on-clash rule: a file already at the target is
                    // never replaced.
                    if (Directory.Exists(oldPath + "\\Autotemp"))
                    {
                        if (Directory.Exists(newPath + "\\Autotemp"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\Autotemp");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\Autotemp", newPath + "\\Autotemp");
                            }
                            catch
                            {
                                moveFiles("\\Autotemp");
                            }
                        }
                    }
                    // Fonts are copied, not moved, into the new fonts folder, which is made when it
                    // is missing. No fonts folder is moved as a whole.
                    if (Directory.Exists(oldPath + "\\fonts"))
                    {
                        // CreateDirectory does nothing if the fonts folder already exists, so this
                        // branch needs no separate merge case.
                        Directory.CreateDirectory(newPath + "\\fonts");
                        // Only top-level font files are copied. Any nested folders under fonts are
                        // not carried over.
                        var newIamges = Directory.EnumerateFiles(oldPath + "\\fonts");
                        foreach (var img in newIamges)
                        {
                            try
                            {
                                var newPath2 = img.Replace(oldPath, newPath);
                                if (!File.Exists(newPath2))
                                {
                                    // The copy leaves the original in the old root. A font already
                                    // present at the target is not overwritten, and copy failures
                                    // are ignored.
                                    File.Copy(img, newPath2);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }

                    // The serverImage, serverFolder, serverGrad, serverProduct,
                    // serverProductResource and serverVector blocks below all use the
                    // skip-on-clash merge. When the target is missing, each tries a whole-folder
                    // move first and falls back to file-by-file moves.
                    if (Directory.Exists(oldPath + "\\serverImage"))
                    {
                        if (Directory.Exists(newPath + "\\serverImage"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverImage");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverImage", newPath + "\\serverImage");
                            }
                            catch
                            {
                                moveFiles("\\serverImage");
                            }
                        }
                    }
                    // serverFolder: merge without prompts if the target exists, otherwise move the
                    // whole folder with the per-file fallback.
                    if (Directory.Exists(oldPath + "\\serverFolder"))
                    {
                        if (Directory.Exists(newPath + "\\serverFolder"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverFolder");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverFolder", newPath + "\\serverFolder");
                            }
                            catch
                            {
                                moveFiles("\\serverFolder");
                            }
                        }
                    }
                    // serverGrad is handled the same way as the other server folders.
                    if (Directory.Exists(oldPath + "\\serverGrad"))
                    {
                        if (Directory.Exists(newPath + "\\serverGrad"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverGrad");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverGrad", newPath + "\\serverGrad");
                            }
                            catch
                            {
                                moveFiles("\\serverGrad");
                            }
                        }
                    }
                    // serverProduct uses the same merge-or-move rule.
                    if (Directory.Exists(oldPath + "\\serverProduct"))
                    {
                        if (Directory.Exists(newPath + "\\serverProduct"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverProduct");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverProduct", newPath + "\\serverProduct");
                            }
                            catch
                            {
                                moveFiles("\\serverProduct");
                            }
                        }
                    }
                    // serverProductResource is its own subfolder name, separate from
                    // serverProduct. Its files are never listed while serverProduct is processed.
                    if (Directory.Exists(oldPath + "\\serverProductResource"))
                    {
                        if (Directory.Exists(newPath + "\\serverProductResource"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverProductResource");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverProductResource", newPath + "\\serverProductResource");
                            }
                            catch
                            {
                                moveFiles("\\serverProductResource");
                            }
                        }
                    }
                    // serverVector uses the same merge-or-move rule.
                    if (Directory.Exists(oldPath + "\\serverVector"))
                    {
                        if (Directory.Exists(newPath + "\\serverVector"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverVector");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverVector", newPath + "\\serverVector");
                            }
                            catch
                            {
                                moveFiles("\\serverVector");
                            }
                        }
                    }
                    // Config, like temp, asks before overwriting each clashing file. Choosing OK
                    // deletes the existing target file first.
                    if (Directory.Exists(oldPath + "\\Config"))
                    {
                        if (Directory.Exists(newPath + "\\Config"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\Config");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    // The rewritten path keeps the file name and the Config
                                    // subfolder and changes only the root.
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                    else if (System.Windows.MessageBox.Show(img + "已存在,替换请点【确定】,替换会导致被替换文件丢失", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                    {
                                        // Delete and then Move run inside the same try. If Move
                                        // then fails, the target file is already gone and the
                                        // source stays under oldPath.
                                        File.Delete(newPath2);
                                        File.Move(img, newPath2);
                                    }

                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\Config", newPath + "\\Config");
                            }
                            catch
                            {
                                moveFiles("\\Config");
                            }
                        }
                    }
                    // fontimage is moved, not copied. Only the fonts folder is copied.
                    if (Directory.Exists(oldPath + "\\fontimage"))
                    {
                        if (Directory.Exists(newPath + "\\fontimage"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\fontimage");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\fontimage", newPath + "\\fontimage");
                            }
                            catch
                            {
                                moveFiles("\\fontimage");
                            }
                        }
                    }

                    // serverImageMask uses the skip-on-clash merge or a whole-folder move.
                    if (Directory.Exists(oldPath + "\\serverImageMask"))
                    {
                        if (Directory.Exists(newPath + "\\serverImageMask"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverImageMask");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverImageMask", newPath + "\\serverImageMask");
                            }
                            catch
                            {
                                moveFiles("\\serverImageMask");
                            }
                        }
                    }
                    // serverPath is the last subfolder handled. Folders under the old root with
                    // any other name are left in place.
                    if (Directory.Exists(oldPath + "\\serverPath"))
                    {
                        if (Directory.Exists(newPath + "\\serverPath"))
                        {
                            var newIamges = Directory.EnumerateFiles(oldPath + "\\serverPath");
                            foreach (var img in newIamges)
                            {
                                try
                                {
                                    var newPath2 = img.Replace(oldPath, newPath);
                                    if (!File.Exists(newPath2))
                                    {
                                        File.Move(img, newPath2);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                Directory.Move(oldPath + "\\serverPath", newPath + "\\serverPath");
                            }
                            catch
                            {
                                moveFiles("\\serverPath");
                            }
                        }
                    }

                    // Shown after every subfolder has been tried, including when single files
                    // failed silently. The user is told to restart the program.
                    System.Windows.MessageBox.Show("缓存地址已更改，请重启软件");

                }
            }

            // The grid settings saved below are read from this MainPage instance.
            MainPage mainPage = this.DataContext as MainPage;

            // A new Config object carries the values that are serialised to config.txt.
            Config config = new Config();

            // The earlier layer-line setting is read before the check box value is assigned to
            // this object further down. That lets the change test below compare the old and new
            // values.
            bool oldVal = config.ShowLayersDownLine;

            // The adorner lines are switched only when the setting really changed, and only when a
            // MainPage adorner with a top line exists.
            if(oldVal != linemode.IsChecked.Value && MainPage.adorner!=null && MainPage.adorner.topline!=null)
            {
                // When checked, topline is shown and topline2 hidden. When unchecked, the reverse.
                // Exactly one of the two stays visible.
                if(linemode.IsChecked.Value==true)
                {
                    MainPage.adorner.topline2.Visibility = Visibility.Collapsed;
                    MainPage.adorner.topline.Visibility = Visibility.Visible;
                }
                else
                {
                    MainPage.adorner.topline2.Visibility = Visibility.Visible;
                    MainPage.adorner.topline.Visibility = Visibility.Collapsed;
                }
            }

            // Grid and display settings are taken from the live MainPage, not from controls in
            // this dialog, so the current layout state is saved with the options.
            config.DW = mainPage.dw;
            config.GridDW = mainPage.GridDW;
            config.GridWidth = mainPage.GridWidth;
            config.MaskOpacity = mainPage.MaskOpacity;
            config.GridChildNum = mainPage.GridChildNum;
            config.ShowGrid = mainPage.ShowGrid;
            config.ShowRef = mainPage.ShowRef;

            // These casts assume each check box has a definite value. The check boxes were set
            // from plain bools in the constructor.
            config.EditWithDialog = (bool)edittextmode.IsChecked;
            config.DeleteIndexPaper = (bool)deleteindexPaper.IsChecked;
            config.ShowLayersDownLine = (bool)linemode.IsChecked;

            // The invite code is copied from GlobalConfig so that the saved file keeps it.
            config.InviteCode = GlobalConfig.InviteCode;

            // The slider value is cut to an int before comparing and storing. For example, 12.7
            // becomes 12.
            if (config.TimeMargin != (int)timemargin.Value)
            {
                config.TimeMargin = (int)timemargin.Value;
            }

            // Called after the new TimeMargin has been assigned, whether or not it changed.
            MoldViewModel.RecountStoreTime();

            // Config is turned into a JSON string, and the next line writes that text to the file.
            string jsonstr = Helps.GetJsonOBject(config);
           

            // WriteAllText replaces any existing config.txt in the install folder. The text is
            // encoded with the GB2312Encoding class from the imported namespace.
            File.WriteAllText(GlobalConfig.InstallPath + "\\config.txt", jsonstr, new GB2312Encoding());

            // Marks the dialog as confirmed only after the file has been written. An exception
            // above leaves DialogResult unset.
            this.DialogResult = true;

            // Only the ok1 button triggers ResizePaper. Any other button wired to this handler
            // saves without resizing the paper.
            if(sender as Button == ok1)
            MainPage.viewModel.ResizePaper();
        }

        /// <summary>
        /// Converts the grid width to the newly chosen unit so that the physical size stays the
        /// same.
        /// </summary>
        private void GridDWCBX_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The first event returns early, so the width is not scaled on the initial selection.
            if(!inited)
            {
                inited = true;
                return;
            }

            // The selected value is compared as a string with "mm". Any other unit is treated as
            // pixels.
            if (GridDWCBX.SelectedValue.ToString() == "mm")//如果切换为毫米，则由像素转换为毫米
            {
                // Pixels to millimetres: px × inchtomm ÷ DPI. With a DPI of 96 and an inchtomm of
                // 25.4, a width of 96 becomes 25.4.
                gridwidthnum.Value = (gridwidthnum.Value) * GlobalConfig.inchtomm / GlobalConfig.DPI;
            }
            else
            {
                // The inverse conversion, mm × DPI ÷ inchtomm. Switching back and forth therefore
                // returns the starting value, apart from rounding.
                gridwidthnum.Value = (gridwidthnum.Value) * GlobalConfig.DPI / GlobalConfig.inchtomm;
            }

            // Reads the binding on the Value property so the converted number can be pushed to its
            // source.
            var binding = gridwidthnum.GetBindingExpression(NumericUpDown.ValueProperty);
            if (binding != null)
            {
                // Pushes the value to the bound source right away, instead of waiting for the
                // binding's normal update trigger.
                binding.UpdateSource();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The success message follows whenever CleanStorage returns without throwing. No
            // return value is checked.
            ValriLia.LoadUtils.CleanStorage();
            System.Windows.MessageBox.Show("清理成功！");
        }

        /// <summary>
        /// Opens a folder picker. The chosen path is handled in fd_Closed, not after ShowDialog
        /// returns.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            FolderDialog fd = new FolderDialog();

            // The handler is attached before the dialog is shown, so the Closed event cannot be
            // missed.
            fd.Closed += new EventHandler(fd_Closed);

            fd.ShowDialog();   
        }

        /// <summary>
        /// Accepts a folder only if it exists and can take a new subfolder. Nothing moves until the
        /// user presses OK.
        /// </summary>
        void fd_Closed(object sender, EventArgs e)
        {
            // The sender is the FolderDialog that raised Closed, so its result and path can be
            // read here.
            FolderDialog fd = sender as FolderDialog;

            // Cancel or closing the dialog leaves the path text unchanged.
            if (fd.DialogResult == true)
            {
                if (Directory.Exists(fd.SelectedFolderPath))
                {
                    // If the probe subfolder already exists, the write test is skipped and the
                    // folder is accepted.
                    if (!Directory.Exists(fd.SelectedFolderPath + "\\adgiasdf833"))
                    {
                        try
                        {
                            // Creating and then deleting a probe subfolder shows whether this
                            // folder allows writes. A failure here skips the assignment to
                            // savepath.
                            Directory.CreateDirectory(fd.SelectedFolderPath + "\\adgiasdf833");
                            Directory.Delete(fd.SelectedFolderPath + "\\adgiasdf833");
                        }
                        catch
                        {
                            // The return keeps the old path text when the write test fails.
                            System.Windows.MessageBox.Show("无效的目录");
                            return;
                        }
                    }

                    // Only the text box changes here. Config.resourcePath and the files are
                    // updated in OKButton_Click after confirmation.
                    savepath.Text = fd.SelectedFolderPath;
                }
                else System.Windows.MessageBox.Show("无效的目录");
            }
        }

        /// <summary>
        /// kdc is shown while the pointer is over the linked control, and the MouseLeave handler
        /// hides it again.
        /// </summary>
        private void ok1_Copy_MouseEnter(object sender, MouseEventArgs e)
        {
            kdc.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapsing kdc also removes it from layout, not only from view.
        /// </summary>
        private void ok1_Copy_MouseLeave(object sender, MouseEventArgs e)
        {
            kdc.Visibility = Visibility.Collapsed;
        }
    }

}

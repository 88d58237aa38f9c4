/*
 * Lists snapshot files from two folders under Config.resourcePath: "autotemp" (.tbf and .json, not
 * editable) and "temp" (.tbf, editable). Paths containing the excluded marker text are skipped.
 * SearchResults is a query over one of the two lists, chosen by istemp and filtered by keyword and
 * creation date. It is evaluated again on every read. Search stores the filter and raises a
 * change. The commands select, clear or delete the items currently in SearchResults. Deleting
 * removes both the file and its list entry. The constructor must call Search before anything reads
 * SearchResults, because keyword is null until then.
 */
using GeneralInterFace;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;

namespace ValriLia.Views
{
    public class StoreManageMoldView:BaseViewModel
    {
        /// <summary>
        /// The entries from the autotemp folder. The list is filled once in the constructor and
        /// shrinks only through deletion.
        /// </summary>
        ObservableCollection<fileandtime> autoHistories;
       ObservableCollection<fileandtime> histories;
        private System.Windows.Input.ICommand deleteSelectedCommand;
        private System.Windows.Input.ICommand selectedAllCommand;
        private System.Windows.Input.ICommand unSelectedAllCommand;
     

        public System.Windows.Input.ICommand DeleteSelectedCommand
        {
            // The command is created on first access and then reused. The other two commands
            // follow the same pattern.
            get { if (deleteSelectedCommand == null) { deleteSelectedCommand = new ExcuteCommand(this.deleteSelectedTemp); } return deleteSelectedCommand; }

        }

        void deleteSelectedTemp()
        {
            // The selection is copied to a list first, because the loop removes items from the
            // collections that SearchResults enumerates.
            List<fileandtime> rs = SearchResults.Where(p => p.IsSelected).ToList();
            if (rs.Count == 0)
            {
                System.Windows.MessageBox.Show("请先选择要删除的快照");
                return;
            }
            if (System.Windows.MessageBox.Show(string.Format("确定删除{0}条记录吗?", rs.Count), "删除确认", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }
            foreach (fileandtime f in rs)
            {
                // Any folder other than "temp" is treated as autotemp. There the .tbf file is
                // tried first, and the .json file is used when no .tbf exists.
                if (f.Folder.ToLower() == "temp")
                {
                    string x = f.FileName + ".tbf";
                    string filename = LoadUtils.MakeFilePath("temp", x);

                    File.Delete(filename);

                    histories.Remove(f);
                }
                else
                {
                    string x = f.FileName + ".tbf";
                    string filename = LoadUtils.MakeFilePath("autotemp", x);
                    if (!File.Exists(filename))
                    {
                        filename = LoadUtils.MakeFilePath("autotemp", f.FileName + ".json");
                    }

                    File.Delete(filename);
                    autoHistories.Remove(f);
                }
            }
            // The collections are changed behind a query property, so the binding refreshes only
            // through this notification.
            RaisePropertyChanged("SearchResults");
        }
        public System.Windows.Input.ICommand SelectedAllCommand
        {
            get { if (selectedAllCommand == null) { selectedAllCommand = new ExcuteCommand(this.selectedAllTemp); } return selectedAllCommand; }

        }
        void selectedAllTemp()
        {
            // Only items that pass the current filter are changed. Hidden items keep their
            // selection state.
            foreach (var p in SearchResults)
            {
                p.IsSelected = true;
            }
        }
        public System.Windows.Input.ICommand UnSelectedAllCommand
        {
            get { if (unSelectedAllCommand == null) { unSelectedAllCommand = new ExcuteCommand(this.unSelectedAllTemp); } return unSelectedAllCommand; }

        }
        void unSelectedAllTemp()
        {
            foreach (var p in SearchResults)
            {
                p.IsSelected = false;
            }
        }
        public StoreManageMoldView()
        {


            // Only the top level of autotemp is read. The marker check below looks at the whole
            // path string, not just the file name.
            var files = Directory.EnumerateFiles(Config.resourcePath + "\\autotemp", "*.tbf", SearchOption.TopDirectoryOnly).Concat(Directory.EnumerateFiles(Config.resourcePath + "\\autotemp", "*.json", SearchOption.TopDirectoryOnly));
            var temps = from p in files
                        where !p.Contains("自动快照")
                        select p;

            autoHistories = new ObservableCollection<fileandtime>();
            foreach (var v in temps)
            {
                // The creation time is what the date filter and the sort in SearchResults use.
                DateTime ctime = File.GetCreationTime(v);
                autoHistories.Add(new fileandtime { FileName = Path.GetFileNameWithoutExtension(v), CreatTime = ctime, Folder = "autotemp", DisPlayFolderName = "自动快照", IsEditable = false });
            }


            files = Directory.EnumerateFiles(Config.resourcePath + "\\temp", "*.tbf", SearchOption.TopDirectoryOnly);
            temps = from p in files
                    where !p.Contains("自动快照")
                    select p;

            // Entries from the temp folder are marked editable and get the local snapshot display
            // name.
            histories = new ObservableCollection<fileandtime>();
            foreach (var v in temps)
            {
                DateTime ctime = File.GetCreationTime(v);
                // Only the first ".tbf" in the path is removed, and the name is the part after the
                // last path separator.
                histories.Add(new fileandtime { FileName = v.Replace(".tbf", "").Split('\\', '/').Last(), CreatTime = ctime, Folder = "temp", DisPlayFolderName = "本地快照", IsEditable = true });
            }


            // An empty keyword with the full date range shows every local snapshot. isinit skips
            // clearing selections, because keyword is still null and enumerating SearchResults
            // would call Contains(null).
            Search("", DateTime.MinValue, DateTime.MaxValue, true, true);
        }

        private string keyword;
        private DateTime startDate;
        private DateTime endDate;
        private bool istemp;
        /// <summary>
        /// Every current result is unselected before the filter changes, so a new search starts
        /// with nothing selected.
        /// </summary>
        public void Search(string _keyword, DateTime _startDate, DateTime _endDate, bool _istemp, bool isinit = false)
        {
            if (!isinit)
            {
                foreach (var p in SearchResults)
                {
                    p.IsSelected = false;
                }
            }
            keyword = _keyword.Trim();
            startDate = _startDate;
            endDate = _endDate;
            istemp = _istemp;
            RaisePropertyChanged("SearchResults");
        }
        /// <summary>
        /// The second orderby replaces the first, so results are newest first. Keyword matching is
        /// case-sensitive, and both date bounds are inclusive.
        /// </summary>
        public IEnumerable<fileandtime> SearchResults
        {
            get
            {
                if (istemp)
                {
                    return (from fileandtime p in histories
                            where p.FileName.Contains(keyword) && p.CreatTime >= startDate && p.CreatTime <= endDate
                            orderby p.CreatTime
                            orderby p.CreatTime descending
                            select p);
                }
                else
                {
                    return (from fileandtime p in autoHistories
                            where p.FileName.Contains(keyword) && p.CreatTime >= startDate && p.CreatTime <= endDate
                            orderby p.CreatTime
                            orderby p.CreatTime descending
                            select p);
                }

            }


        }
    }
}

/*
 * A selectable list item for a saved .tbf file. Renaming through FileName moves the file under
 * Config.resourcePath\temp. Bound views are notified of selection and name changes.
 */
using System;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.IO;
using System.Runtime.Serialization.Json;

namespace ValriLia
{
    public class fileandtime : BaseViewModel
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                this.isSelected = value;
                this.RaisePropertyChanged("IsSelected");

            }
        }

        public bool IsEditable
        {
            get;
            set;
        }

        public string Folder { get; set; }
        public string DisPlayFolderName { get; set; }

        /// <summary>
        /// Stays empty until the first assignment, which the setter accepts without validation or a
        /// file move.
        /// </summary>
        private string fileName = "";
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                if (fileName == "")
                {
                    fileName = value;
                    return;
                }
                // Blank names are rejected. PropertyChanged is still raised so bound editors show
                // the old name again.
                if (value.Trim() == "")
                {
                    System.Windows.MessageBox.Show("文件名不能为空！");
                    this.RaisePropertyChanged("FileName");
                    return;
                }
                if (value.Trim() != fileName)
                {
                    if (Regex.IsMatch(value.Trim(), @"[?<>:/\\*|]"))
                    {
                        System.Windows.MessageBox.Show("文件名不能包含?<>:/\\\\*|");
                        this.RaisePropertyChanged("FileName");
                        return;
                    }
                    try
                    {
                        string tempold = this.fileName;
                        string tempnew = value.Trim();

                        string tempoldname = Config.resourcePath + "\\temp\\" + tempold + ".tbf";
                        string tempnewname = Config.resourcePath + "\\temp\\" + tempnew + ".tbf";

                        // The name changes only after the move succeeds. Renaming a to b moves
                        // temp\a.tbf to temp\b.tbf, while a failed move keeps the old name and
                        // shows the error.
                        File.Move(tempoldname, tempnewname);
                        fileName = tempnew;
                        this.RaisePropertyChanged("FileName");
                    }
                    catch (Exception e)
                    {

                        System.Windows.MessageBox.Show(e.Message);
                    }
                }
            }
        }

        public DateTime CreatTime { get; set; }
    }
}

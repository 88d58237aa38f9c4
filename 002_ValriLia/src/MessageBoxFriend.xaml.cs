/*
 * Sorts a list of folders into two groups by marking each with isSelected: 0 for unsorted, 1 after
 * ToImage and 2 after Release. Each of these two buttons marks the selected rows, then shows only
 * the folders still at 0 with all of them preselected, and closes the dialog with a true result
 * once none remain at 0. The marks are written into the caller's own list, which GetContainers
 * returns. Reset puts every folder back to 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using Quarafen.ImageEditor;
namespace ValriLia
{
	public partial class MessageBoxFriend : FloatableWindow
    {
        List<FolderContainer> cbs;
        
        public MessageBoxFriend(List<FolderContainer> folders)
		{
			this.InitializeComponent();

            // Marks are cleared on entry so marks left on these objects do not carry over.
            foreach (FolderContainer fc in folders) fc.isSelected = 0;
            cbs = folders;
			// Where is evaluated lazily; the list is rebound after each marking so the shown rows
			// match the current marks.
			plist.ItemsSource = cbs.Where(p => p.isSelected == 0);
            plist.SelectAll();
            
		}

        public List<FolderContainer> GetContainers()
        {
            return cbs;
            
        }

        private void ToImageButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected no folder is marked, and the remaining list is simply shown
            // again.
            if (plist.SelectedItems != null && Helps.Count(plist.SelectedItems) > 0)
            {
                foreach (object ol in plist.SelectedItems)
                {
                    ((ol as ContainerBase).isSelected) = 1;
                }
            }
            // Once every folder carries a mark, the dialog closes with true.
            if (!cbs.Any(p => p.isSelected == 0))
            {
                this.DialogResult = true;
                return;
            }
            
            plist.ItemsSource = cbs.Where(p => p.isSelected == 0);
            plist.SelectAll();
            
        }
        private void ReleaseButton_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as ToImageButton_Click but marks the selected folders with 2.
            if (plist.SelectedItems != null && Helps.Count(plist.SelectedItems) > 0)
            {
                foreach (object ol in plist.SelectedItems)
                {
                    ((ol as ContainerBase).isSelected) = 2;
                }
            }
            if (!cbs.Any(p => p.isSelected == 0))
            {
                this.DialogResult = true;
                return;
            }
            plist.ItemsSource = cbs.Where(p => p.isSelected == 0);
            plist.SelectAll();
        }
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Every folder is reset, including those already placed in a group.
            foreach (object ol in cbs)
            {
                ((ol as ContainerBase).isSelected) = 0;
            }
            // Shows the whole list again.
            plist.ItemsSource = cbs;
            plist.SelectAll();
        }
	}
}

/*
 * Shows a one-shot list of ReplaceItem choices hosted in a Grid inside a Popup. Picking an item
 * raises ItemSelected, then clears the list and closes the popup; the Cancel menu item clears and
 * closes without raising anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;

namespace ValriLia
{
    public partial class SelectLayermenu1 : UserControl
    {
        /// <summary>
        /// Receives the picked item, which is null if the entry is not a ReplaceItem.
        /// </summary>
        public event Action<ReplaceItem> ItemSelected;

        public SelectLayermenu1(IEnumerable<ReplaceItem> cbs)
        {
            InitializeComponent();
       
            this.layerListBox.ItemsSource = cbs;

       
        }


        public SelectLayermenu1()
        {
        }


    
        #region Cancel

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The handler is detached before SelectedIndex is reset, so clearing the selection
            // does not fire it again.
            this.layerListBox.SelectionChanged -= layerListBox_SelectionChanged;
            this.layerListBox.SelectedIndex = -1;
            this.layerListBox.ItemsSource = null;

            ((this.Parent as Grid).Parent as Popup).IsOpen = false;
        }
        #endregion


        void layerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lbx = sender as ListBox;



            if (e.AddedItems[0] != null)
            {
                // Detaching here makes the menu single-use, and the deferred reset below cannot
                // raise a second pick.
                lbx.SelectionChanged -= layerListBox_SelectionChanged;

                ReplaceItem page = e.AddedItems[0] as ReplaceItem;
                if (ItemSelected != null)
                {
                    ItemSelected(page);
                }

                var pop = (this.Parent as Grid).Parent as Popup;
                // The reset and close are deferred through the dispatcher so they run after the
                // current SelectionChanged dispatch has finished.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lbx.SelectedIndex = -1;
                    lbx.ItemsSource = null;

                    pop.IsOpen = false;
                }));
            }
        }
    }
}

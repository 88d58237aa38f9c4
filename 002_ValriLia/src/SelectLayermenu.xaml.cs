/*
 * Popup content listing layer containers to choose from. Picking an item sets
 * MainPage.viewModel.SelectedContainer and closes the popup, while the menu item closes it without
 * choosing. Both paths detach the SelectionChanged handler and clear the list. Both also expect
 * this control to sit in a Grid whose parent is the Popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace ValriLia
{
    public partial class SelectLayermenu : UserControl
    {
        public SelectLayermenu(List<ContainerBase> cbs)
        {
            this.InitializeComponent();
            this.layerListBox.ItemsSource = cbs;
        }

        /// <summary>
        /// This constructor skips InitializeComponent, so layerListBox is not created on such an
        /// instance.
        /// </summary>
        public SelectLayermenu()
        {
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps the reset of SelectedIndex and ItemsSource from calling the
            // selection handler again.
            layerListBox.SelectionChanged -= new SelectionChangedEventHandler(layerListBox_SelectionChanged);
            layerListBox.SelectedIndex = -1;
            layerListBox.ItemsSource = null;
            (((this.Parent as Grid).Parent as System.Windows.Controls.Primitives.Popup)).IsOpen = false;
        }

        private void layerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lbx = sender as ListBox;
            if (e.AddedItems[0] != null)
            {
                // The handler is removed before the selection is cleared, so the reset does not
                // re-enter this method.
                lbx.SelectionChanged -= new SelectionChangedEventHandler(layerListBox_SelectionChanged);
                MainPage.viewModel.SelectedContainer = e.AddedItems[0] as ContainerBase;
                System.Windows.Controls.Primitives.Popup popup = (this.Parent as Grid).Parent as System.Windows.Controls.Primitives.Popup;

                // The reset and close are deferred to the dispatcher so that they run after the
                // current selection change finishes.
                this.Dispatcher.BeginInvoke(() =>
                {
                    lbx.SelectedIndex = -1;
                    lbx.ItemsSource = null;
                    popup.IsOpen = false;
                });
            }
            
        }
    }
    
}

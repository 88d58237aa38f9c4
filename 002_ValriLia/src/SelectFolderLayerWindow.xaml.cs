/*
 * A two-list picker. The left list shows MainPage.viewModel.Containers, and the right list
 * collects what Helps.DeepClone returns for each selected container. Each arrow button is enabled
 * only while its list has a selection. After DialogResult is true, the caller reads the containers
 * field.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SelectFolderLayerWindow : FloatableWindow
    {
        /// <summary>
        /// Backs the right list; adding the same left item twice gives two entries.
        /// </summary>
        public ObservableCollection<ContainerBase> containers = new ObservableCollection<ContainerBase>();
        public SelectFolderLayerWindow()
        {
            InitializeComponent();
            torightbutton.IsEnabled = false;
            toleftbutton.IsEnabled = false;
            ll.ItemsSource=MainPage.viewModel.Containers;
            rr.ItemsSource=containers;
        }


        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new bool?(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new bool?(false);
        }

        private void torightbutton_Click(object sender, RoutedEventArgs e)
        {

            ContainerBase cb = ll.SelectedItem as ContainerBase;
            containers.Add(Helps.DeepClone(cb));
        }

        private void ll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ll.SelectedIndex == -1)
            {
                torightbutton.IsEnabled = false;
                return;
            }
            torightbutton.IsEnabled = true;
        }

        private void rr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rr.SelectedIndex == -1)
            {
                toleftbutton.IsEnabled = false ;
                return;
            }
            toleftbutton.IsEnabled = true;
        }

        private void toleftbutton_Click(object sender, RoutedEventArgs e)
        {
            ContainerBase cb = rr.SelectedItem as ContainerBase;
           
            // Only the right-hand collection changes; the left list is never modified here.
            containers.Remove (cb);
        }
    }
}

/*
 * Shows a list of mobile products for replacement. The dialog ends in one of three ways: cancel
 * returns false; OK returns true with the chosen product; the other button returns true with
 * selectedMobileMold set to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class replaceMobileMold :FloatableWindow
    {
        /// <summary>
        /// Valid only after the dialog closes with DialogResult true. A null value then means the
        /// null-selecting button was used.
        /// </summary>
        public MobileProduct selectedMobileMold;
        public replaceMobileMold(System.Collections.Generic.List<MobileProduct> mobilemold)
        {
            InitializeComponent();

            numberlist.ItemsSource = mobilemold; 
        }
        private void selectedChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK is enabled on the first selection change and is never disabled again in this
            // class.
            if (e.AddedItems != null)
                OKButton.IsEnabled = true;
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        } 

        private void Button_Click(object sender, RoutedEventArgs e)
        { 
            selectedMobileMold = null;
            this.DialogResult = true;
        }
        
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            selectedMobileMold = (MobileProduct)numberlist.SelectedItem;
            this.DialogResult = true;
        }
    }
}

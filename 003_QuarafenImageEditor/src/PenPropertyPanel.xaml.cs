/*
 * Code-behind for a pen settings control that loads its markup and lets a reset handler move the
 * acc selector back to its first entry.
 */
using System.Windows;
using System.Windows.Controls;

namespace Quarafen.ImageEditor
{
    public partial class PenPropertyPanel : UserControl
    {

        public PenPropertyPanel()
        {
            InitializeComponent();
           
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
           
        }

       

        /// <summary>
        /// Ignores both sender and event data; each call only sets acc's selection to index 0.
        /// </summary>
        private void reset(object sender, RoutedEventArgs e)
        {
          
            acc.SelectedIndex = 0;
        }

       
    }
}

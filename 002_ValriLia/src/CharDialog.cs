/*
 * Character resource picker dialog bound to a new CharResourceClasses. Choosing OK stores the
 * DataMenu selection in ResultFile and closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;
namespace ValriLia
{
    public partial class CharDialog : FloatableWindow
    {
        public CharResource ResultFile;
        public CharDialog()
        {
            InitializeComponent();
            this.DataContext = new CharResourceClasses();
        }

        private void DataMenu_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Resetting to the first entry on each context or class change keeps DataMenu from
            // holding a selection from the previous list.
            this.DataMenu.SelectedIndex = 0;
        }

        private void BclassMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.DataMenu.SelectedIndex = 0;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            this.KeyWords.Text = "";
            this.BclassMenu.SelectedIndex = 0;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The as cast leaves ResultFile null when nothing, or a non-CharResource item, is
            // selected, yet the dialog still returns true.
            this.ResultFile = this.DataMenu.SelectedItem as CharResource;
            this.DialogResult = true;
        }
    }
}

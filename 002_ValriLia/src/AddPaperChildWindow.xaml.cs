using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// Picks the page a new page is made from: a blank page of the current page's size, or one of
    /// the design's pages (the caller adds a deep copy of the choice).
    /// </summary>
    public partial class AddPaperChildWindow : FloatableWindow
    {
        public AddPaperChildWindow()
        {
            InitializeComponent();
            List<Paper> templates = new List<Paper>();
            MoldViewModel vm = MainPage.viewModel;
            if (vm != null && vm.SelectedPaper != null)
            {
                UndoManager.IsIniting = true;
                templates.Add(new Paper(vm.SelectedPaper.Width, vm.SelectedPaper.Height));
                UndoManager.IsIniting = false;
                templates.AddRange(vm.Papers);
            }
            else
            {
                templates.Add(new Paper());
            }
            this.DataContext = templates;
            plist.SelectedIndex = 0;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.plist.SelectedIndex == -1)
            {
                MessageBox.Show("请选择一个页面");
                return;
            }
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

/*
 * Right-click menu for one page in the view model's Papers collection that deletes that page, the
 * pages to its left or right, or all others. The constructor enables each item from the page's
 * index and the page count. Each handler closes the hosting Popup, asks for OK/Cancel
 * confirmation, removes pages, and then reselects the clicked page.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValriLia
{
    public partial class PaperContextMenu : UserControl
    {
        private Paper clickedPaper;

        public PaperContextMenu(Paper paper)
        {
            InitializeComponent();
            clickedPaper = paper;

            int clickedIndex = MainPage.viewModel.Papers.IndexOf(paper);
            int count = MainPage.viewModel.Papers.Count;

            // Example: with 4 papers and the clicked one at index 0, delete-this and delete-others
            // are on, delete-left is off and delete-right is on. A single paper disables all four.
            menuDeleteThis.IsEnabled = count > 1;
            menuDeleteLeft.IsEnabled = clickedIndex > 0;
            menuDeleteRight.IsEnabled = clickedIndex < count - 1;
            menuDeleteOther.IsEnabled = count > 1;
        }

        private void ClosePopup()
        {
            Popup popup = (this.Parent as Grid).Parent as Popup;
            popup.IsOpen = false;
        }


        private void DeleteThis_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            if (MessageBox.Show("确实要删除吗？", "删除页面", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                MainPage.viewModel.DelPaper(clickedPaper);
            }
        }

        private void DeleteLeft_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            int clickedIndex = MainPage.viewModel.Papers.IndexOf(clickedPaper);
            if (MessageBox.Show(
                string.Format("确定删除左侧 {0} 页吗？", clickedIndex), 
                "删除左侧页面",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Removing from high index to low keeps the remaining indices valid. Clicking at
                // index 3 removes 2, 1 and 0, matching the count of 3 shown.
                for (int i = clickedIndex - 1; i >= 0; i--)
                {
                    MainPage.viewModel.Papers.RemoveAt(i);
                }

                MainPage.viewModel.SelectedPaper = clickedPaper;
            }
        }

        private void DeleteRight_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            int clickedIndex = MainPage.viewModel.Papers.IndexOf(clickedPaper);
            // Example: 5 papers with the click at index 1 gives 3, and the loop removes indices 4,
            // 3 and 2.
            int rightPageCount = MainPage.viewModel.Papers.Count - clickedIndex - 1;
            if (MessageBox.Show(
                string.Format("确定删除右侧 {0} 页吗？", rightPageCount),
                "删除右侧页面",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                for (int i = MainPage.viewModel.Papers.Count - 1; i > clickedIndex; i--)
                {
                    MainPage.viewModel.Papers.RemoveAt(i);
                }

                MainPage.viewModel.SelectedPaper = clickedPaper;
            }
        }

        private void DeleteOther_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
            int othersPageCount = MainPage.viewModel.Papers.Count - 1;
            if (MessageBox.Show(
                string.Format("确定删除其他 {0} 页吗？", othersPageCount),
                "删除其他页面", 
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // ToList snapshots the other papers so Papers is not modified while it is being
                // enumerated.
                var list = (MainPage.viewModel.Papers.Where((p) => p != clickedPaper)).ToList();
                foreach (Paper p in list)
                {
                    MainPage.viewModel.Papers.Remove(p);
                }

                MainPage.viewModel.SelectedPaper = clickedPaper;
            }
        }
    }
}

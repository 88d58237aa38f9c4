/*
 * Offers a picker of other papers to add from. It lists every paper except the selected one that
 * holds no PaperContainer, and it closes with a true result only once one is chosen in plist.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class AddFromPapersWindow : FloatableWindow
    {
        public AddFromPapersWindow()
        {
            InitializeComponent();
            var papers = MainPage.viewModel.Papers;
            List<Paper> listArr = new List<Paper>();
            foreach (var paper in papers)
            {
                if (paper != MainPage.viewModel.SelectedPaper)
                {
                    bool hasPage = false;
                    foreach (var item in paper.Containers)
                    {
                        // The type must equal PaperContainer exactly, so a subclass of it does not
                        // mark a paper as having a page.
                        if (item.GetType() == typeof(PaperContainer))
                        {
                            hasPage = true; break;
                        }
                    }

                    if (!hasPage)
                        listArr.Add(paper);
               }
            }
            this.DataContext = listArr;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen, and the dialog then stays open.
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

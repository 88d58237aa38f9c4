/*
 * A dialog bound to a GradientResource held in editingGrads. The caller reads the edited resource
 * from that field; OK and Cancel only set DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class GradientResourceWindow : FloatableWindow
    {
        public GradientResource editingGrads;
        /// <summary>
        /// This constructor leaves editingGrads null.
        /// </summary>
        public GradientResourceWindow()
        {
            InitializeComponent();
        }

        public GradientResourceWindow(GradientResource grads)
        {
            InitializeComponent();
            editingGrads = grads;
            // The first stop list is preselected, so the resource must have at least one entry in
            // ListMyStops.
            editingGrads.SelectedStops = editingGrads.ListMyStops[0];
            this.DataContext = editingGrads;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
      

        }

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}

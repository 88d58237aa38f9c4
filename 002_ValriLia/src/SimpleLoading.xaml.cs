/*
 * A loading indicator that starts its storyboard as soon as it is constructed.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace ValriLia
{
    public partial class SimpleLoading : UserControl
    {
        public SimpleLoading()
        {
            InitializeComponent();
            storyboard.Begin();
        }
    }
}

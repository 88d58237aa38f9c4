/*
 * A FloatableWindow that only loads its markup, with no code of its own.
 */
using System.Windows.Controls;
namespace ValriLia
{
    public partial class PopWindow : FloatableWindow
    {
        public PopWindow()
        {
            InitializeComponent();
        }
    }
}

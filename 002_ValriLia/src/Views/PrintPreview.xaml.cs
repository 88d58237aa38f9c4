/*
 * Code-behind for the print preview user control; its constructor does nothing beyond loading the
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Printing;

namespace ValriLia.Views
{
    public partial class PrintPreview : UserControl
    {
        public PrintPreview()
        {
            InitializeComponent();
        }
    }
}

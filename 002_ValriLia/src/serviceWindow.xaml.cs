/*
 * Window with no logic of its own beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class ServiceWindow : FloatableWindow
    {
        public ServiceWindow()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the MakeQRCodeDialog window. Its constructor only loads the XAML-defined layout
 * through InitializeComponent and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel.DataAnnotations;
using QuarafenNative.Utility;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;

namespace ValriLia
{
    public partial class MakeQRCodeDialog : FloatableWindow
    {


        public MakeQRCodeDialog()
        {
            InitializeComponent();
        }
    }
}

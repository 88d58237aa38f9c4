using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// 选择PSD导入方式的弹窗。
    /// 用户点击 NewModeButton 返回 UseNewMode=true，点击 OldModeButton 返回 UseNewMode=false。
    /// 关闭弹窗则 DialogResult 为 false（UseNewMode 可忽略）。
    /// </summary>
    public partial class PsdImportModeWindow : ChildWindow
    {
        /// <summary>
        /// Only meaningful when DialogResult is true; both buttons set it before closing so the
        /// caller reads a fresh value.
        /// </summary>
        public bool UseNewMode;

        public PsdImportModeWindow()
        {
            InitializeComponent();
        }

        private void OldModeButton_Click(object sender, RoutedEventArgs e)
        {
            UseNewMode = false;
            DialogResult = true;
        }

        private void NewModeButton_Click(object sender, RoutedEventArgs e)
        {
            UseNewMode = true;
            DialogResult = true;
        }
    }
}

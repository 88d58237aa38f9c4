/*
 * A modal choice between fill and stroke for a hollow shape. Each checkbox change copies both
 * check states into UseFill and UseStroke, and OK is enabled only while at least one of them is
 * set, so OK can only confirm a usable combination.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// 空心图形样式选择窗口：填充（未勾选则无填充）、边框（未勾选则无描边）。
    /// 填充与边框可多选，至少选择其一。
    /// </summary>
    public partial class HollowStyleWindow : ChildWindow
    {
        public bool UseFill { get; set; }
        public bool UseStroke { get; set; }

        public HollowStyleWindow()
        {
            InitializeComponent();
            // Sets the initial OK state from the checkboxes' markup values.
            UpdateOkEnabled();
        }

        private void Option_Changed(object sender, RoutedEventArgs e)
        {
            if (fillCheck == null) return; // 初始化阶段
            UpdateOkEnabled();
        }

        private void UpdateOkEnabled()
        {
            UseFill = fillCheck.IsChecked == true;
            UseStroke = strokeCheck.IsChecked == true;
            OKButton.IsEnabled = UseFill || UseStroke;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}

/*
 * Builds a prompt with one button per caller-supplied option and records the clicked button's
 * index in SelectedIndex. The string overload reports through a callback attached to Closed, so
 * closing without a click reports null. The OptionItem overloads run the item's own Action right
 * after closing instead. Missing titles default to "提示", and null texts become empty. No code here
 * reads IsCancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// 选项弹窗，支持多按钮及回调
    /// </summary>
    public partial class OptionDialog : FloatableWindow
    {
        /// <summary>获取用户选择的按钮下标，未选择或取消时为 null</summary>
        public int? SelectedIndex { get; private set; }

        public OptionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示选项弹窗（默认确认框的替代）
        /// </summary>
        /// <param name="title">标题栏标题，如 选择一种填充模式</param>
        /// <param name="message">提示文本，如 请选择填充方式</param>
        /// <param name="resultCallback">回调：返回用户选择的按钮下标，null 表示取消</param>
        /// <param name="optionTexts">按钮文本，如 实心填充、描边填充</param>
        public static void Show(string title, string message, Action<int?> resultCallback, params string[] optionTexts)
        {
            // With no options nothing is shown, and the callback never runs.
            if (optionTexts == null || optionTexts.Length == 0)
                return;

            var dlg = new OptionDialog();
            dlg.Title = string.IsNullOrEmpty(title) ? "提示" : title;
            dlg.MessageText.Text = message ?? string.Empty;

            for (int i = 0; i < optionTexts.Length; i++)
            {
                // The for-loop variable is shared, so each handler needs its own copy to report
                // its own index rather than the final one.
                int captured = i;
                var btn = new Button
                {
                    Content = optionTexts[i] ?? string.Empty,
                    MinWidth = 72,
                    Height = 32,
                    Padding = new Thickness(14, 4, 14, 4),
                    Margin = new Thickness(6, 0, 0, 0),
                    FontSize = 14,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Tag = i
                };
                btn.Click += (s, e) =>
                {
                    // The index is set before Close so the Closed handler already sees it.
                    dlg.SelectedIndex = captured;
                    dlg.Close();
                };
                dlg.ButtonsPanel.Children.Add(btn);
            }

            // Attached to Closed, so the callback fires however the dialog closes, and it receives
            // null when no button was clicked.
            if (resultCallback != null)
                dlg.Closed += (s, e) => resultCallback(dlg.SelectedIndex);

            dlg.Show();
        }

        /// <summary>
        /// 显示选项弹窗（多按钮版，支持每项带回调）
        /// </summary>
        /// <param name="title">标题栏标题</param>
        /// <param name="message">提示文本</param>
        /// <param name="options">按钮列表，每项包含文本与点击回调（可为 null）</param>
        public static void Show(string title, string message, IEnumerable<OptionItem> options)
        {
            // A null sequence shows nothing, but an empty one still shows a dialog with no
            // buttons.
            if (options == null) return;
            var dlg = new OptionDialog();
            dlg.Title = string.IsNullOrEmpty(title) ? "提示" : title;
            dlg.MessageText.Text = message ?? string.Empty;
            int i = 0;
            foreach (var opt in options)
            {
                var captured = opt; int capturedIndex = i;
                var btn = new Button
                {
                    Content = opt.Text ?? string.Empty,
                    MinWidth = 72,
                    Height = 32,
                    Padding = new Thickness(14, 4, 14, 4),
                    Margin = new Thickness(6, 0, 0, 0),
                    FontSize = 14,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Tag = opt
                };
                btn.Click += (s, e) =>
                {
                    dlg.SelectedIndex = capturedIndex;
                    dlg.Close();
                    // The item's Action runs after Close, and no index callback exists on this
                    // path, so callers read SelectedIndex if they need it.
                    if (captured != null && captured.Action != null)
                        captured.Action();
                };
                dlg.ButtonsPanel.Children.Add(btn);
                i++;
            }
            dlg.Show();
        }

        public static void Show(string title, string message, params OptionItem[] options)
        {
            // The cast picks the IEnumerable overload instead of calling this method again.
            Show(title, message, (IEnumerable<OptionItem>)options);
        }
    }
}

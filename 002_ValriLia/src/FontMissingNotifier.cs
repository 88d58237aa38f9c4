/*
 * Filters the reported names against the static _shown set and records the new ones. It then
 * closes any earlier notice through CloseInternal, builds a popup card in the lower right corner
 * and starts a 15-second timer; the timer and both buttons close it through the same
 * CloseInternal. The upload button leads to UploadClick, which loads a .ttf into a FontClass and
 * opens a FontEditor. When that dialog is accepted, FontEditor_Closed stores the font and adds it
 * to MoldViewModel.Fonts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ValriLia {
    /// <summary>
    /// 字体缺失通知：以浮窗列出未找到、已用替代字体显示的字体，
    /// 并提供"上传字体"快捷入口。
    /// 每个字体名只提示一次。
    /// </summary>
    public static class FontMissingNotifier {
        /// <summary>
        /// Compares case-insensitively, so "Arial" and "arial" count as one name; nothing is ever
        /// removed, so a name reported once is skipped by every later Show call.
        /// </summary>
        private static readonly HashSet<string> _shown = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// _popup and _timer hold the notice currently open, if any; CloseInternal stops and clears
        /// both, so at most one notice and one timer are live at a time.
        /// </summary>
        private static Popup _popup;
        private static DispatcherTimer _timer;

        public static void Show(ICollection<string> missingNames) {
            // Null or empty input returns before any UI work.
            if (missingNames == null || missingNames.Count == 0) return;

            var fresh = new List<string>();
            foreach (var n in missingNames) {
                // Empty names are skipped and already reported names are filtered out, leaving
                // only the new ones in fresh.
                if (string.IsNullOrEmpty(n)) continue;
                if (_shown.Contains(n)) continue;
                fresh.Add(n);
            }
            if (fresh.Count == 0) return;
            // The names are marked as reported before the popup is even built, so a notice that
            // times out or is closed unread will not bring them up again.
            foreach (var n in fresh) _shown.Add(n);

            // A second call with new names replaces the earlier notice and its timer rather than
            // stacking another popup.
            CloseInternal();

            // The grid spans the host content, so the right and bottom alignment of the border
            // below puts the card 16 pixels from the lower right corner; only the height is
            // divided by GlobalConfig.SystemScale.
            var panel = new Grid {
                Width = Application.Current.Host.Content.ActualWidth,
                Height = Application.Current.Host.Content.ActualHeight / GlobalConfig.SystemScale
            };

            // More than six names shows the first five and the total, e.g. eight names give
            // "A、B、C、D、E 等 8 个"; six or fewer are all joined with "、".
            string displayList = fresh.Count > 6
                ? string.Join("、", new List<string>(fresh).GetRange(0, 5).ToArray()) + " 等 " + fresh.Count + " 个"
                : string.Join("、", fresh.ToArray());

            Border border = new Border {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 16, 16),
                Width = 300,
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(Color.FromArgb(230, 32, 32, 32)),
                Padding = new Thickness(12)
            };

            StackPanel stack = new StackPanel();

            TextBlock title = new TextBlock {
                Text = "本文件 " + fresh.Count + " 个字体未找到，已用替代字体显示：",
                Foreground = new SolidColorBrush(Colors.White),
                TextWrapping = TextWrapping.Wrap
            };
            stack.Children.Add(title);

            // MaxHeight 110 keeps a long list from stretching the 300-wide card.
            TextBlock names = new TextBlock {
                Text = displayList,
                Foreground = new SolidColorBrush(Colors.White),
                TextWrapping = TextWrapping.Wrap,
                MaxHeight = 110
            };
            stack.Children.Add(names);

            StackPanel buttons = new StackPanel {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Button upload = new Button {
                Content = "上传字体",
                Margin = new Thickness(0, 8, 0, 0)
            };
            // The notice closes before the upload flow starts, so it is gone whether or not the
            // upload succeeds.
            upload.Click += (s, e) => {
                CloseInternal();
                UploadClick();
            };

            Button close = new Button {
                Content = "关闭",
                Margin = new Thickness(8, 8, 0, 0)
            };
            close.Click += (s, e) => {
                CloseInternal();
            };

            buttons.Children.Add(upload);
            buttons.Children.Add(close);

            stack.Children.Add(buttons);
            border.Child = stack;
            panel.Children.Add(border);

            _popup = new Popup();
            _popup.Child = panel;

            // 15 秒后自动关闭
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(15);
            // The tick calls CloseInternal, which stops the timer, so it fires at most once.
            _timer.Tick += (s, e) => { CloseInternal(); };
            _timer.Start();

            _popup.IsOpen = true;
        }

        /// <summary>
        /// The null checks make a call with nothing open do nothing, as on the first Show.
        /// </summary>
        private static void CloseInternal() {
            if (_timer != null) {
                _timer.Stop();
                _timer = null;
            }
            if (_popup != null) {
                _popup.IsOpen = false;
                _popup = null;
            }
        }

        private static void UploadClick() {
            try {
                // Refuses once CustomerFontsCount(false) reaches 101; any lower count goes on to
                // the file pick.
                if (MoldViewModel.CustomerFontsCount(false) >= 101) {
                    MessageBox.Show("最多只能加载100个本地字体，可以删掉一些本地字体后再加载!");
                    return;
                }
                // A null result, or one that is not a FontClass, ends here with the
                // unsupported-font message.
                var item = LoadUtils.LoadNewImage("字体文件 (*.ttf)|*.ttf", "") as FontClass;
                if (item == null) {
                    MessageBox.Show("不支持该字体");
                    return;
                }
                if (item.IsLocal) {
                    MessageBox.Show("该字体已在您的字体库中");
                    return;
                }

                var fd = new ValriLia.Views.FontEditor();
                // SubFontName is the part of FontName before the first '(' cut to eight
                // characters, e.g. "Foo Sans (Bold)" gives "Foo Sans " and then "Foo Sans"; a name
                // without '(' is cut whole.
                string familyName = item.FontName.Split('(')[0];
                item.SubFontName = familyName.Substring(0, Math.Min(8, familyName.Length));
                item.IsPic = false;
                item.IsCustomerFont = true;
                fd.DataContext = item;
                // Saving happens in FontEditor_Closed, not here, so the catch below only covers
                // loading the file and opening the editor.
                fd.Closed += new EventHandler(FontEditor_Closed);
                fd.ShowDialog();
            } catch (Exception ex) {
                MessageBox.Show("上传字体失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Acts only when the editor closed with DialogResult true and GetFontByFamily1 finds no
        /// font with the same FontFamily.
        /// </summary>
        private static void FontEditor_Closed(object sender, EventArgs e) {
            var fd = sender as ValriLia.Views.FontEditor;
            if (fd.DialogResult == true) {
                var item = fd.DataContext as FontClass;
                if (item != null && MoldViewModel.GetFontByFamily1(item.FontFamily) == null) {
                    // The ID is FontName plus the lower-cased extension, e.g. "MyFont" with ".TTF"
                    // gives "MyFont.ttf"; FileInfo is then pointed at MakeFilePath("fonts", ID).
                    item.ID = item.FontName + item.FileInfo.Extension.ToLower();
                    item.IsPic = false;
                    item.IsCustomerFont = true;
                    try {
                        // Any exception skips the remaining steps silently, so earlier ones, such
                        // as the saved file, stay in place while the font is not added to Fonts.
                        LoadUtils.SaveByFileInfo(item.FontName, "fonts", item.FileInfo);
                        item.FileInfo = new System.IO.FileInfo(LoadUtils.MakeFilePath("fonts", item.ID));
                        Helps.saveToLocalFontConfig(item);
                        MoldViewModel.Fonts.Add(item);
                    } catch {
                        /* 取消或失败即可 */
                    }
                }
            }
        }
    }
}

/*
 * Runs a four-panel window for managing font mappings. The left navigation list switches between
 * editing PostScript-to-font mappings, importing mappings from CSV, starting an offline PSD batch
 * run, and browsing query logs. The mapping and log panels are loaded from the font WCF service
 * the first time they are shown, each into an ObservableCollection wrapped in a keyword-filtered
 * PagedCollectionView of 15 rows. Each server call creates its own client, closes it in the
 * callback, and passes results through the Dispatcher before touching controls. Batch progress is
 * read from the static InkBatchRunner, so this window only polls it and restores its running UI
 * when reopened mid-run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using ValriLia.ServerFontServiceReference;
using ValriLia.PSDImport.Core;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Data;
using System.Net;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Reflection;
namespace ValriLia
{ /// <summary>
  /// 字体对照管理窗口：
  /// 0) 对照管理、1) 批量导入 CSV、2) 离线批量处理 PSD、3) 查询日志。
  /// </summary>
    public partial class FontManageWindow : FloatableWindow
    {
        /// <summary>
        /// The file holds two lines, the PSD directory first and the output directory second;
        /// LoadDirs and SaveDirs must keep this order.
        /// </summary>
        private const string DirsFile = "fontmanage_dirs.txt"; // 上次的目录（独立存储）

        /// <summary>
        /// Created lazily by EnterRunningState and then reused, so repeated starts restart the same
        /// timer instead of adding more Tick handlers.
        /// </summary>
        private DispatcherTimer _pollTimer;
        //对照列表/编辑
        private ObservableCollection<MappingRowVM> _mapRows;
        /// <summary>
        /// Rebuilt on every LoadMappings, which resets the page, the filter binding and the grid
        /// selection together.
        /// </summary>
        private PagedCollectionView _mapView;
        /// <summary>
        /// Set only after a successful load, so a failed load is retried the next time tab 0 is
        /// selected.
        /// </summary>
        private bool _mapLoaded;
        /// <summary>
        /// Holds the parsed CSV rows between pickCsvBtn_Click and importBtn_Click; it is replaced
        /// on each new pick and kept after a successful import.
        /// </summary>
        private List<FontMapping> _importRows;
        //自适应共用查询日志
        private ObservableCollection<QueryLogRowVM> _logRows;
        /// <summary>
        /// Like _mapView, this is replaced on each load and shares its page size and filter
        /// pattern.
        /// </summary>
        private PagedCollectionView _logView;
        /// <summary>
        /// Like _mapLoaded, this is set only after a successful load, so switching to tab 3 after a
        /// failure tries again.
        /// </summary>
        private bool _logLoaded;
        //编辑面板当前绑定的行（对应 mappingGrid.SelectedItem）
        private MappingRowVM _currentRow;
        //选字体：复用设计器的 FontsDialog
        private static FontsDialog _fontPicker; // 全局复用
        /// <summary>
        /// These statics belong to the single shared FontsDialog, so the most recent PickFont call
        /// decides which text box and callback receive the next confirmed choice.
        /// </summary>
        private static TextBox _fontPickTarget;
        /// <summary>
        /// Copied to a local before it is invoked in the Closed handler; a later PickFont call may
        /// replace it.
        /// </summary>
        private static Action<FontClass> _fontPickedCallback;

        /// <summary>
        /// The window is sized from the host content, at 95% of its width and 92% of its height,
        /// but never below the minimum size. For a host of 1000×800 the window becomes 950×736.
        /// Sizing errors are swallowed, so the XAML size remains as a fallback.
        /// </summary>
        public FontManageWindow()
        {
            InitializeComponent();
            // navList_SelectionChanged is what shows the panels and loads data lazily, so choosing
            // index 0 here makes the mapping panel the starting view.
            navList.SelectedIndex = 0;
            // 弹出窗口只占主程序窗口约 95% 大小（主窗口缩小时自动匹配）
            try
            {
                // The host size is applied only out of browser; in-browser the size set in XAML
                // stays.
                if (Application.Current.IsRunningOutOfBrowser)
                {
                    var host = Application.Current.Host.Content;
                    this.Width = Math.Max(this.MinWidth, host.ActualWidth * 0.95);
                    this.Height = Math.Max(this.MinHeight, host.ActualHeight * 0.92);
                }
            }
            catch { }
            // Stopping the poll timer on close keeps it from updating controls of a window that is
            // no longer shown.
            this.Closed += FontManageWindow_Closed;
            // Restores the last-used PSD and output directories before the running-state check, so
            // the disabled text boxes still show the paths.
            LoadDirs();
            // 若批处理已在运行，恢复运行状态的UI并继续轮询
            if (InkBatchRunner.IsRunning)
            {
                // InkBatchRunner state is static and outlives this window, so a window opened
                // during a run shows progress at once instead of offering a second start.
                EnterRunningState(false);
            }
        }

        //------------------------- 导航切换 -------------------------

        private void navList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exactly one of the four panels is visible for each index from 0 to 3; any other
            // index hides them all.
            panelMapping.Visibility = navList.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
            panelImport.Visibility = navList.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
            panelBatch.Visibility = navList.SelectedIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
            panelQueryLog.Visibility = navList.SelectedIndex == 3 ? Visibility.Visible : Visibility.Collapsed;
            // Only the first visit loads data; later visits keep the current list until the
            // refresh button is pressed.
            if (navList.SelectedIndex == 0 && !_mapLoaded)
            {
                LoadMappings();
            }
            if (navList.SelectedIndex == 3 && !_logLoaded)
            {
                LoadQueryLogs();
            }
        }

        //------------------------- 0) 对照管理（表格编辑） -------------------------

        private void LoadMappings()
        {
            // Each call fetches the full list again and replaces the grid source, so edits held
            // only locally are discarded.
            mapStatus.Text = "正在加载字体对照...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.GetAllFontMappingsAsync((list, ex) =>
            {
                // The client is closed before the UI work is queued, so the result handling never
                // depends on the client connection.
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A null list is treated as a failure just like an exception, and the previous
                    // grid contents are left in place.
                    if (ex != null || list == null)
                    {
                        mapStatus.Text = "加载失败: " + (ex == null ? "返回为空" : ex.Message) + "（请确认服务端已更新部署）";
                        return;
                    }
                    _mapRows = new ObservableCollection<MappingRowVM>();
                    foreach (var r in list)
                    {
                        // Rows without a PostScript name are dropped, because PostScript is the
                        // key for every later save, delete and replace call.
                        if (r == null || string.IsNullOrEmpty(r.PostScript)) continue;
                        _mapRows.Add(new MappingRowVM(r.PostScript, r.MappedFontId, r.IsSubstitute, r.MissCount, r.InkText));
                    }
                    // Server order is kept as received; the view adds paging and filtering but no
                    // sorting.
                    _mapView = new PagedCollectionView(_mapRows);
                    _mapView.PageSize = 15;
                    _mapView.Filter = MapFilter;
                    mappingGrid.ItemsSource = _mapView;
                    mapPager.Source = _mapView;
                    _mapLoaded = true;
                    mapStatus.Text = "共 " + _mapRows.Count + " 条（按 miss 次数降序，含无映射行，每页 15 条）";
                    // The selection is lost when the source is replaced, so the edit panel and
                    // _currentRow are reset to match.
                    ClearEditPanel();
                }));
            });
        }

        /// <summary>
        /// Matches case-insensitively as a substring of either the PostScript name or the mapped
        /// font ID. For example, the keyword "bold" keeps a row whose PostScript is "Foo-Bold". An
        /// empty keyword or a non-row item always passes.
        /// </summary>
        private bool MapFilter(object o)
        {
            string kw = txtMapSearch.Text == null ? "" : txtMapSearch.Text.Trim().ToLower();
            if (kw.Length == 0) return true;
            MappingRowVM r = o as MappingRowVM;
            if (r == null) return true;
            return (r.PostScript ?? "").ToLower().Contains(kw) || (r.MappedFontId ?? "").ToLower().Contains(kw);
        }

        private void txtMapSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter reads the text box on each call, so refreshing the view is all that is
            // needed to apply a new keyword; before the first load there is no view to refresh.
            if (_mapView != null) _mapView.Refresh();
        }

        private void refreshMapBtn_Click(object sender, RoutedEventArgs e)
        {
            LoadMappings();
        }

        private void mappingGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection arrives as null, which FillEditPanel turns into ClearEditPanel.
            FillEditPanel(mappingGrid.SelectedItem as MappingRowVM);
        }

        /// <summary>选中行时填充编辑面板（PostScript/映射/平替/墨迹文字/墨迹图）。</summary>
        private void FillEditPanel(MappingRowVM row)
        {
            // _currentRow is the row that OCR, ink-text save, clear-mapping and clipboard copy act
            // on, so it is set before any early return.
            _currentRow = row;
            if (row == null)
            {
                ClearEditPanel();
                return;
            }
            editPsName.Text = row.PostScript;
            txtEditMap.Text = row.MappedFontId ?? "";
            chkEditSub.IsChecked = row.IsSubstitute;
            txtInkText.Text = row.InkText ?? "";
            // The ink image is loaded straight from the row URL; rows without a URL show the "no
            // ink" hint instead.
            if (row.InkUrl != null)
            {
                editInkImage.Source = new BitmapImage(row.InkUrl);
                noInkHint.Visibility = Visibility.Collapsed;
            }
            else
            {
                editInkImage.Source = null;
                noInkHint.Visibility = Visibility.Visible;
            }
            editStatus.Text = "";
            // Called last so the preview uses the mapping and ink text just written into the text
            // boxes.
            UpdateFontPreview();
        }

        /// <summary>清空编辑面板（无选中时）。</summary>
        private void ClearEditPanel()
        {
            // With _currentRow null, the actions that depend on it show a "select a row first"
            // message instead of calling the server.
            _currentRow = null;
            editPsName.Text = "--";
            txtEditMap.Text = "";
            chkEditSub.IsChecked = false;
            txtInkText.Text = "";
            editInkImage.Source = null;
            noInkHint.Visibility = Visibility.Visible;
            previewFontText.Text = "（选字后在此预览）";
            previewFontText.FontSource = null;
            // The built-in Silverlight default family is used here and in UpdateFontPreview as the
            // neutral fallback when no mapped font can be shown.
            previewFontText.FontFamily = new FontFamily("Portable User Interface");
            editStatus.Text = "";
        }
        /// <summary>编辑面板「选字体」。</summary>
        private void pickEditFontBtn_Click(object sender, RoutedEventArgs e)
        {
            // The picker writes the chosen ID into txtEditMap before the callback runs, so
            // UpdateFontPreview already sees the new mapping.
            PickFont(txtEditMap, param =>
            {
                UpdateFontPreview();
            });
        }

        /// <summary>
        /// 打开与设计器相同的 FontsDialog，
        /// 确认后把所选字体 ID（去掉 .ttf 后缀）写入目标输入框并回调。
        /// </summary>
        public static void PickFont(TextBox target, Action<FontClass> onPicked)
        {
            // One dialog instance is created for the whole application, and its Closed handler is
            // attached only once. The handler reads the static target and callback at close time,
            // so each PickFont call only has to reassign them before showing the dialog.
            if (_fontPicker == null)
            {
                _fontPicker = new FontsDialog(false);
                _fontPicker.Closed += (s, args) =>
                {
                    FontsDialog dialog = s as FontsDialog;
                    // Cancelled or closed-without-result dialogs change nothing, and the callback
                    // is not called.
                    if (dialog == null || dialog.DialogResult != true) return;
                    FontClass font = dialog.ResultFile as FontClass;
                    if (font == null) return;
                    // A font ID of "MyFont.TTF" becomes "MyFont", because the suffix check ignores
                    // case and removes exactly four characters. IDs without a .ttf ending are
                    // written unchanged.
                    string name = font.ID ?? "";
                    if (name.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase))
                        name = name.Substring(0, name.Length - 4);
                    if (_fontPickTarget != null) _fontPickTarget.Text = name;
                    var cb = _fontPickedCallback;
                    if (cb != null) cb(font);
                };
            }
            // These must be assigned before ShowDialog, because the shared Closed handler reads
            // them when the dialog is dismissed.
            _fontPickTarget = target;
            _fontPickedCallback = onPicked;
            _fontPicker.ShowDialog();
        }

        // 墨迹文字变化时刷新“映射预览”
        private void txtInkText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing in the ink-text box changes the preview sample, so the preview is rebuilt on
            // every keystroke.
            UpdateFontPreview();
        }
        /// <summary>
        /// 实时更新“映射预览”：预览字符串为「当前输入框文字」（空则默认示例，最多 10 字），
        /// 渲染采用 PSD 导入的同款映射链（<see cref="PSDImport.Builders.TextLayerBuilder.MatchFontDirect"/>），
        /// 不走通用字体解析，避免回退导致预览错字体。
        /// </summary>
        private void UpdateFontPreview()
        {
            // Each control is null-checked because text-change events can reach this method before
            // every named control has been assigned.
            if (previewFontText == null) return;
            string ink = txtInkText == null ? "" : (txtInkText.Text ?? "").Trim();
            if (ink.Length == 0) ink = "字体预览ABCDEF"; // 输入框为空时待命示例
            // The sample is cut to its first 10 characters; "ABCDEFGHIJKL" shows as "ABCDEFGHIJ".
            if (ink.Length > 10) ink = ink.Substring(0, 10);
            string map = txtEditMap == null ? "" : (txtEditMap.Text ?? "").Trim();
            previewFontText.Text = ink;
            // With no mapping target, the sample is drawn in the default family so it cannot look
            // like a mapped font.
            if (map.Length == 0)
            {
                previewFontText.FontSource = null;
                previewFontText.FontFamily = new FontFamily("Portable User Interface");
                return;
            }
            // 走与 PSD 导入完全一致的映射链
            FontClass font = PSDImport.Builders.TextLayerBuilder.MatchFontDirect(map);
            if (font == null)
            {
                previewFontText.FontSource = null;
                previewFontText.FontFamily = new FontFamily(map + ",Portable User Interface");
                return;
            }
            // A FontSource already cached on the FontClass is reused, which skips opening a stream
            // on every keystroke.
            if (font.FontSource != null)
            {
                previewFontText.FontSource = font.FontSource;
                previewFontText.FontFamily = new FontFamily(font.FontFamily + ",Portable User Interface");
                return;
            }
            try
            {
                // Font bytes are chosen first, then a local file, then the "fonts" store, and the
                // first one present is opened.
                System.IO.Stream fs = null;
                if (font.bytes != null && font.bytes.Length > 0)
                    fs = new MemoryStream(font.bytes);
                else if (font.FileInfo != null)
                    fs = font.FileInfo.OpenRead();
                else
                    fs = LoadUtils.GetFileFromStoree(font.ID, "fonts"); // 服务端字体缓存（映射命中时）
                if (fs != null)
                {
                    var source = new FontSource(fs);
                    // The new FontSource is cached on the shared FontClass, so later previews of
                    // the same font take the faster branch above.
                    font.FontSource = source;
                    previewFontText.FontSource = source;
                    previewFontText.FontFamily = new FontFamily(font.FontFamily + ",Portable User Interface");
                    return;
                }
            }
            catch { }
            // Reached when no stream was found or loading threw; the family name alone is then
            // used, which shows either the real font or the fallback.
            previewFontText.FontSource = null;
            previewFontText.FontFamily = new FontFamily(font.FontFamily + ",Portable User Interface");
        }
        /// <summary>点击「OCR 识别」：服务端 OCR 识别当前选中对照的墨迹图，把识别文字填入输入框。</summary>
        private void ocrBtn_Click(object sender, RoutedEventArgs e)
        {
            // OCR needs both a selected row and its ink URL, because the server is given the
            // image's absolute URI and not the image bytes.
            if (_currentRow == null) { MessageBox.Show("请先在列表中选中一条对照。"); return; }
            if (_currentRow.InkUrl == null) { MessageBox.Show("该对照无墨迹图，无法 OCR 识别。"); return; }
            // The button stays disabled until the reply arrives, so a second request cannot
            // overlap the first.
            ocrBtn.IsEnabled = false;
            editStatus.Text = "正在 OCR 识别墨迹图文字...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.OcrInkImageAsync(_currentRow.InkUrl.AbsoluteUri, (result, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ocrBtn.IsEnabled = true;
                    if (ex != null) { editStatus.Text = "OCR 失败: " + ex.Message; return; }
                    // The reply carries both the text and the errors: an empty string means
                    // nothing was recognised, and a "错误:" prefix is a server error message that is
                    // shown as it is. Only other text replaces the ink text box, and the result is
                    // not saved until one of the save buttons is pressed.
                    if (string.IsNullOrEmpty(result) || result.StartsWith("错误:"))
                    {
                        editStatus.Text = "OCR " + (string.IsNullOrEmpty(result) ? "未识别到文字" : result);
                        return;
                    }
                    txtInkText.Text = result;
                    editStatus.Text = "OCR 识别完成";
                }));
            });
        }

        /// <summary>点击「保存墨迹文字」：单独保存输入框的墨迹文字到当前选中对照（映射目标/平替沿用原值）。</summary>
        private void saveInkTextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_currentRow == null) { MessageBox.Show("请先在列表中选中一条对照。"); return; }
            // The row is captured now so the reply updates the row that was saved, even if the
            // selection moves before the reply arrives.
            MappingRowVM row = _currentRow;
            string ink = txtInkText.Text == null ? "" : txtInkText.Text.Trim();
            // The mapping and substitute values come from the row, not from the edit boxes, so
            // unsaved changes in txtEditMap or chkEditSub are not sent with the ink text.
            var items = new List<FontMapping> { new FontMapping { PostScript = _currentRow.PostScript, MappedFontId = _currentRow.MappedFontId, IsSubstitute = _currentRow.IsSubstitute, InkText = ink } };
            saveInkTextBtn.IsEnabled = false;
            editStatus.Text = "正在保存墨迹文字...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.UpsertFontMappingsAsync(items, (summary, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    saveInkTextBtn.IsEnabled = true;
                    if (ex != null)
                    {
                        editStatus.Text = "保存失败: " + ex.Message;
                        return;
                    }
                    // The local row is changed only after the server confirms, so a failed save
                    // leaves the list as it was.
                    row.InkText = ink; // 同步到行数据（驱动列表「墨迹文字」列刷新）
                    editStatus.Text = "墨迹文字已保存: " + summary;
                }));
            });
        }

        /// <summary>点击墨迹图：从服务器下载原图并复制到 Windows 剪贴板（经 tempimage/ 中转）。</summary>
        private void editInkImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Copying needs a selected row with an ink URL, and the image is downloaded again from
            // that URL rather than taken from the displayed BitmapImage.
            if (_currentRow == null || _currentRow.InkUrl == null)
            { editStatus.Text = "当前无墨迹图可复制"; return; }
            string url = _currentRow.InkUrl.AbsoluteUri;
            editStatus.Text = "正在复制墨迹图到剪贴板...";
            // A fresh WebClient is used for each click, and its completion handler does all of the
            // file, script and process work.
            var wc = new System.Net.WebClient();
            wc.OpenReadCompleted += (s, args) =>
            {
                string tmp = null, psPath = null;
                try
                {
                    if (args.Error != null) throw args.Error;
                    if (args.Result == null) throw new Exception("下载流为空");
                    // 1) 写临时 PNG（tempimage/ 目录）
                    string dir = Config.resourcePath + "\\tempimage";
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    // A fresh GUID gives each copy its own PNG and script file names, so two
                    // copies running close together do not overwrite each other's files.
                    string guid = Guid.NewGuid().ToString("N");
                    tmp = Path.Combine(dir, "clip_" + guid + ".png");
                    using (var fs = File.Create(tmp))
                    {
                        var buf = new byte[8192]; int r;
                        while ((r = args.Result.Read(buf, 0, buf.Length)) > 0) fs.Write(buf, 0, r);
                    }
                    args.Result.Close();
                    var fi = new FileInfo(tmp);
                    // An empty download is reported as an error here instead of letting the
                    // PowerShell script fail on an unreadable image.
                    if (fi.Length == 0) throw new Exception("下载的图片文件为空（URL 可能无效）");
                    // 2) PowerShell 读图写剪贴板（脚本经 ps1 文件传入，避免引号/$ 转义问题）
                    psPath = Path.Combine(dir, "clip_" + guid + ".ps1");
                    // Inside a single-quoted PowerShell string, a quote is written as two quotes,
                    // so each quote in the temp path is doubled. The script prints OK only after
                    // the image is on the clipboard, and on an exception it writes the message to
                    // stderr and exits with code 1.
                    string script = "try { Add-Type -AssemblyName System.Drawing; Add-Type -AssemblyName System.Windows.Forms; $img = [System.Drawing.Image]::FromFile('" + tmp.Replace("'", "''") + "'); [System.Windows.Forms.Clipboard]::SetImage($img); $img.Dispose(); Write-Output 'OK' } catch { Write-Error $_.Exception.Message; exit 1 }";
                    File.WriteAllText(psPath, script, System.Text.Encoding.UTF8);
                    string ps1Exe = Environment.GetFolderPath(Environment.SpecialFolder.System)
                        + "\\WindowsPowerShell\\v1.0\\powershell.exe";
                    // Both paths are wrapped in double quotes so spaces in the system folder or
                    // resource path do not split the arguments.
                    string cmdLine = "\"" + ps1Exe + "\" -NoProfile -ExecutionPolicy Bypass -File \"" + psPath + "\"";
                    string stdout = "", stderr = ""; int exitCode = -1;
                    // WScript.Shell is reached through AutomationFactory, which Silverlight
                    // provides only to elevated out-of-browser applications, and the dynamic
                    // object is disposed after use.
                    using (dynamic shell = System.Runtime.InteropServices.Automation.AutomationFactory.CreateObject("WScript.Shell"))
                    {
                        dynamic exec = shell.Exec(cmdLine);
                        stdout = exec.StdOut.ReadAll();
                        stderr = exec.StdErr.ReadAll();
                        while (exec.Status == 0) System.Threading.Thread.Sleep(20);
                        exitCode = exec.ExitCode;
                    }
                    // Success requires both exit code 0 and stdout of exactly OK after trimming.
                    // Otherwise stderr is shown, or stdout when stderr is empty.
                    if (exitCode == 0 && stdout.Trim() == "OK")
                        Dispatcher.BeginInvoke(new Action(() => { editStatus.Text = "墨迹图已复制到剪贴板"; }));
                    else
                        Dispatcher.BeginInvoke(new Action(() => { editStatus.Text = "复制失败(exit=" + exitCode + "): " + ((string.IsNullOrEmpty(stderr) ? stdout : stderr).Trim()); }));
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(new Action(() => { editStatus.Text = "复制失败: " + ex.Message; }));
                }
                finally
                {
                    // The finally block removes both temp files whatever the outcome, and
                    // File.Exists returns false for the null paths left by an early failure.
                    try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                    try { if (File.Exists(psPath)) File.Delete(psPath); } catch { }
                }
            };
            // The call returns at once; every status update after this point comes from the
            // completion handler.
            wc.OpenReadAsync(new Uri(url));
        }
        // ---- 墨迹图管理：清除映射目标 / 修改信息 / 删除墨迹图 / 替换墨迹图 ----
        /// <summary>
        /// 点击「清除映射」：先二次确认，再把选中对照的「映射目标」清空（IsSubstitute 沿用原值）。
        /// </summary>
        private void clearMapBtn_Click(object sender, RoutedEventArgs e)
        {
            // The clear acts on _currentRow, which is the row loaded into the edit panel.
            if (_currentRow == null) { MessageBox.Show("请先在列表中选中要清除映射的对照。"); return; }
            MappingRowVM row = _currentRow;
            // A row that already has no mapping skips both the confirmation and the server call.
            if (string.IsNullOrEmpty(_currentRow.MappedFontId))
            {
                editStatus.Text = "该对照本就没有映射目标。";
                return;
            }
            if (MessageBox.Show("确认清除 " + _currentRow.PostScript + " 的映射目标？",
                "清除映射", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            // The request sends an empty MappedFontId and keeps IsSubstitute from the row, so the
            // server receives the same PostScript key with its target cleared.
            var items = new List<FontMapping> { new FontMapping {
                PostScript = _currentRow.PostScript, MappedFontId = "", IsSubstitute = _currentRow.IsSubstitute } };
            clearMapBtn.IsEnabled = false;
            editStatus.Text = "正在清除映射...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.UpsertFontMappingsAsync(items, (summary, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    clearMapBtn.IsEnabled = true;
                    if (ex != null) { editStatus.Text = "清除失败: " + ex.Message; return; }
                    row.MappedFontId = "";
                    // The edit boxes are updated only if the same row is still selected; otherwise
                    // just the captured row's data changes.
                    if (row == _currentRow)
                    {
                        txtEditMap.Text = "";
                        UpdateFontPreview(); // 同步刷新「映射预览」（映射目标已清空 → 走默认回落）
                    }
                    editStatus.Text = "映射已清除: " + summary;
                }));
            });
        }

        /// <summary>
        /// 保存编辑面板里的修改（映射目标/平替/墨迹文字 三项写回服务端）。
        /// 墨迹图本身不在这里改，由「替换墨迹图」按钮调独立接口（见下文）。
        /// </summary>
        private void saveEditBtn_Click(object sender, RoutedEventArgs e)
        {
            // Uses the grid's current selection rather than _currentRow, and FillEditPanel keeps
            // the two the same.
            MappingRowVM row = mappingGrid.SelectedItem as MappingRowVM;
            if (row == null) { MessageBox.Show("请先在列表中选中要修改的对照。"); return; }
            string map = txtEditMap.Text == null ? "" : txtEditMap.Text.Trim();
            // Empty targets are refused here so this path always sends a mapping; clearing is done
            // only through clearMapBtn_Click, which asks for confirmation.
            if (map.Length == 0) { MessageBox.Show("映射目标不能为空（要清空请用「清除映射」按钮）。"); return; }
            string ink = txtInkText.Text == null ? "" : txtInkText.Text.Trim();
            // All three editable values are read from the panel when the button is pressed, and
            // the ink image is not part of the request.
            var items = new List<FontMapping>{ new FontMapping{ PostScript = row.PostScript,
                MappedFontId = map, IsSubstitute = (chkEditSub.IsChecked == true), InkText = ink } };
            saveEditBtn.IsEnabled = false;
            editStatus.Text = "正在保存...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.UpsertFontMappingsAsync(items, (summary, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    saveEditBtn.IsEnabled = true;
                    if (ex != null) { editStatus.Text = "保存失败: " + ex.Message;
                        MessageBox.Show("保存失败（服务端未更新部署时无此操作）: " + ex.Message); return; }
                    row.MappedFontId = map;
                    row.IsSubstitute = (chkEditSub.IsChecked == true);
                    // SubText is the row's display text, "是" or "否", and is kept in step with
                    // IsSubstitute by hand here and in the CSV preview.
                    row.SubText = row.IsSubstitute ? "是" : "否";
                    row.InkText = ink;
                    editStatus.Text = "已保存: " + summary;
                }));
            });
        }

        /// <summary>点击「删除墨迹图」：二次确认后清空服务端该 PostScript 的整张墨迹图。</summary>
        private void delInkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Like saveEditBtn_Click, the target row is the current grid selection at the time of
            // the click.
            MappingRowVM row = mappingGrid.SelectedItem as MappingRowVM;
            if (row == null) { MessageBox.Show("请先在列表中选中要删除墨迹图的对照。"); return; }
            if (MessageBox.Show("确认删除 " + row.PostScript + " 的墨迹图？", "删除墨迹图", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            delInkBtn.IsEnabled = false;
            editStatus.Text = "正在删除墨迹图...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.DeleteInkImageAsync(row.PostScript, (result, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    delInkBtn.IsEnabled = true;
                    if (ex != null) { editStatus.Text = "删除失败: " + ex.Message;
                        MessageBox.Show("删除失败（服务端未更新部署时无此操作）: " + ex.Message); return; }
                    // 服务端返回 "ok"（已删）或 "不存在"（本无该墨迹图）→ 本地照常置空并提示
                    if (result == "ok" || result == "不存在")
                    {
                        row.ClearInk();
                        editStatus.Text = result == "ok" ? "墨迹图已删除" : "服务器本无墨迹图（已按删除处理）";
                    }
                    else editStatus.Text = "删除失败: " + result;
                }));
            });
        }

        /// <summary>点击「替换墨迹图」：选本地 png/jpg(/jpeg) → 替换服务端该 PostScript 的整张墨迹图。</summary>
        private void replaceInkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The replacement targets the row selected when the button is clicked; the row is
            // captured before the file dialog opens.
            MappingRowVM row = mappingGrid.SelectedItem as MappingRowVM;
            if (row == null) { MessageBox.Show("请先在列表中选中要替换墨迹图的对照。"); return; }
            var dlg = new OpenFileDialog { Filter = "图片文件 (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png", Multiselect = false };
            if (dlg.ShowDialog() != true) return;
            // 读取字节并校验大小（2KB ~ 2MB）
            var bytes = new byte[0];
            try
            {
                // The whole file is copied into memory first, because the service call takes a
                // byte array.
                using (var stream = dlg.File.OpenRead())
                using (var ms = new MemoryStream())
                {
                    var buf = new byte[8192]; int r;
                    while ((r = stream.Read(buf, 0, buf.Length)) > 0) ms.Write(buf, 0, r);
                    bytes = ms.ToArray();
                }
            }
            catch (Exception ex) { MessageBox.Show("读取文件失败: " + ex.Message); return; }
            // The limits are 2 × 1024 = 2048 bytes and 2 × 1024 × 1024 = 2097152 bytes, inclusive
            // at both ends. A 1500-byte image is rejected before any server call.
            if (bytes.Length < 2 * 1024 || bytes.Length > 2 * 1024 * 1024)
            { MessageBox.Show("图片大小需在 2KB ~ 2MB 之间（当前 " + bytes.Length + " 字节）。"); return; }
            replaceInkBtn.IsEnabled = false;
            editStatus.Text = "正在替换墨迹图...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.ReplaceInkImageAsync(row.PostScript, bytes, (result, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    replaceInkBtn.IsEnabled = true;
                    if (ex != null) { editStatus.Text = "替换失败: " + ex.Message;
                        MessageBox.Show("替换失败（服务端未更新部署时无此操作）: " + ex.Message); return; }
                    // Only the exact reply "ok" counts as success; any other string is shown as
                    // the failure reason.
                    if (result == "ok")
                    {
                        row.RefreshInkUrl();
                        editStatus.Text = "墨迹图已替换";
                    }
                    else editStatus.Text = "替换失败: " + result;
                }));
            });
        }


        //------------------------- 新增对照（置顶对话框） -------------------------

        private void addTopBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button does nothing until the first mapping load has finished, because success
            // is followed by a full reload of that list.
            if (!_mapLoaded)
            {
                MessageBox.Show("字体对照列表尚未加载完成，请稍候再添加。");
                return;
            }
            FontMappingAddDialog dlg = new FontMappingAddDialog();
            dlg.Closed += (s, args) =>
            {
                FontMappingAddDialog d = s as FontMappingAddDialog;
                // Cancelling the add dialog, or closing it without a mapping, sends nothing.
                if (d == null || d.DialogResult != true || d.ResultFontMapping == null) return;
                FontMapping row = d.ResultFontMapping;
                List<FontMapping> items = new List<FontMapping> { row };
                ServerFontServiceClient client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
                client.UpsertFontMappingsAsync(items, (summary, ex) =>
                {
                    WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ex != null)
                        {
                            MessageBox.Show("添加失败（服务端未更新部署时无此操作）: " + ex.Message);
                            return;
                        }
                        mapStatus.Text = "添加完成: " + summary;
                        // The list is fetched again rather than inserting the new row locally, so
                        // the grid shows the mapping exactly as the server stored it.
                        LoadMappings();
                    }));
                });
            };
            dlg.ShowDialog();
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //------------------------- 1) 批量导入 CSV -------------------------

        private void pickCsvBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the file chosen in the dialog is read; nothing is sent until importBtn_Click.
            OpenFileDialog dlg = new OpenFileDialog { Filter = "CSV 文件 (*.csv;*.txt)|*.csv;*.txt", Multiselect = false };
            if (dlg.ShowDialog() != true) return;
            try
            {
                string path = dlg.File.FullName;
                txtCsvPath.Text = path;
                _importRows = new List<FontMapping>();
                int skipped = 0;
                int lineNo = 0;
                // The file is read as UTF-8; a BOM is still recognised on reading, so files with
                // or without one both parse.
                using (StreamReader reader = new StreamReader(path, new UTF8Encoding(false)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The counter counts physical lines, including blank ones. The PostScript
                        // header row is therefore skipped only when it is the very first line of
                        // the file.
                        lineNo++;
                        line = line.Trim();
                        if (line.Length == 0) continue;
                        // Fields are split on every comma with no handling of quotes. Column 1 is
                        // the PostScript name, column 2 the mapped font ID, column 3 an optional
                        // substitute flag, and any further columns are ignored.
                        string[] cols = line.Split(',');
                        string ps = cols.Length > 0 ? cols[0].Trim() : "";
                        if (lineNo == 1 && ps.Equals("PostScript", StringComparison.OrdinalIgnoreCase)) continue; // 表头
                        string map = cols.Length > 1 ? cols[1].Trim() : "";
                        bool sub = false;
                        if (cols.Length > 2)
                        {
                            string flag = cols[2].Trim();
                            // The flag counts as substitute only for "1", "true" in any case, "是"
                            // or "平替". For example, "Foo-Bold,Bar,1" gives PostScript "Foo-Bold",
                            // target "Bar" and substitute true, while a missing or other flag
                            // gives false.
                            sub = flag == "1" || flag.Equals("true", StringComparison.OrdinalIgnoreCase) || flag == "是" || flag == "平替";
                        }
                        // A line is counted as skipped when either key field is empty or longer
                        // than 256 characters. The summary reports that count, and the line is
                        // never sent to the server.
                        if (ps.Length == 0 || map.Length == 0 || ps.Length > 256 || map.Length > 256)
                            skipped++;
                        else
                            _importRows.Add(new FontMapping { PostScript = ps, MappedFontId = map, IsSubstitute = sub });
                    }
                }
                // The preview grid gets separate display rows with a "是"/"否" column, while
                // _importRows keeps the FontMapping objects that will actually be sent.
                importGrid.ItemsSource = _importRows.Select(r => new ImportRowVM { PostScript = r.PostScript, MappedFontId = r.MappedFontId, SubText = r.IsSubstitute ? "是" : "否" }).ToList();
                importSummary.Text = _importRows.Count == 0 ? "未解析到有效条目"
                    : "解析成功 " + _importRows.Count + " 条" + (skipped > 0 ? "，跳过格式错误 " + skipped + " 行" : "") + "，请核对预览后点\"确认导入\"。";
                // Import is enabled only when at least one valid row was parsed; a read failure in
                // the catch block disables it again.
                importBtn.IsEnabled = _importRows.Count > 0;
            }
            catch (Exception ex)
            {
                importSummary.Text = "读取失败: " + ex.Message;
                importBtn.IsEnabled = false;
            }
        }

        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            // All parsed rows are sent in one request, and the returned summary text is shown
            // unchanged.
            if (_importRows == null || _importRows.Count == 0) return;
            if (MessageBox.Show("将写入 " + _importRows.Count + " 条对照（已有 PostScript 覆盖更新，没有的新增）。是否继续？",
                "确认导入", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;
            importBtn.IsEnabled = false;
            importSummary.Text = "正在导入 " + _importRows.Count + " 条...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.UpsertFontMappingsAsync(_importRows, (summary, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (ex != null)
                    {
                        importSummary.Text = "导入失败: " + ex.Message;
                        importBtn.IsEnabled = true;
                        return;
                    }
                    importSummary.Text = "导入完成: " + summary;
                    // The button stays disabled after success, so the same rows are not sent twice
                    // unless a CSV is picked again.
                    importBtn.IsEnabled = false;
                    // When the mapping tab has never loaded, it fetches fresh data on its first
                    // visit anyway, so no reload is needed here.
                    if (_mapLoaded) LoadMappings();
                }));
            });
        }

        //------------------------- 2) 离线批量处理 -------------------------

        private void LoadDirs()
        {
            try
            {
                // Isolated storage keeps the directories per user and per application, and any
                // failure leaves the text boxes at their XAML defaults.
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(DirsFile)) return;
                    using (StreamReader reader = new StreamReader(store.OpenFile(DirsFile, FileMode.Open)))
                    {
                        string psd = reader.ReadLine();
                        string outDir = reader.ReadLine();
                        // Empty lines are ignored, so a missing second line keeps the output
                        // directory's default.
                        if (!string.IsNullOrEmpty(psd)) txtPsdDir.Text = psd;
                        if (!string.IsNullOrEmpty(outDir)) txtOutDir.Text = outDir;
                    }
                }
            }
            catch { }
        }

        private void SaveDirs()
        {
            try
            {
                // CreateFile replaces the previous file, and the text is written trimmed in the
                // order LoadDirs reads it.
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (StreamWriter writer = new StreamWriter(store.CreateFile(DirsFile)))
                {
                    writer.WriteLine(txtPsdDir.Text.Trim());
                    writer.WriteLine(txtOutDir.Text.Trim());
                }
            }
            catch { }
        }

        private void browsePsdBtn_Click(object sender, RoutedEventArgs e)
        {
            // The dialog chooses files only, so the user picks any PSD and only its folder is kept
            // as the batch directory.
            OpenFileDialog dlg = new OpenFileDialog { Filter = "PSD 文件 (*.psd)|*.psd", Multiselect = false };
            if (dlg.ShowDialog() == true)
                txtPsdDir.Text = System.IO.Path.GetDirectoryName(dlg.File.FullName);
        }

        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            // The running flag is static, so this check also stops a second start from another
            // instance of this window.
            if (InkBatchRunner.IsRunning)
            { MessageBox.Show("批处理正在运行中，请等待完成。"); return; }
            string psdDir = txtPsdDir.Text.Trim();
            string outDir = txtOutDir.Text.Trim();
            if (psdDir.Length == 0 || outDir.Length == 0)
            { MessageBox.Show("请填写 PSD 目录和输出目录。"); return; }
            if (MessageBox.Show("将批量处理以下目录的所有 PSD（含子目录）：\r\n" + psdDir + "\r\n\r\n批处理期间请勿进行其他操作。是否启动？",
                "确认启动", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;
            // The directories are saved on confirmation, before the run starts, so they are
            // remembered even if the start fails.
            SaveDirs();
            txtProgress.Text = "正在启动批处理...";
            // RunFromUi receives OnBatchFinished as its completion callback. The UI switches to
            // the running state only when it reports that the run actually started.
            bool started = InkBatchRunner.RunFromUi(psdDir, outDir, OnBatchFinished);
            if (started)
            {
                EnterRunningState(true);
            }
        }

        /// <summary>进入“批处理运行中”的界面状态（含进度轮询定时器）。fromStart=由本窗口点「开始批处理」触发。</summary>
        private void EnterRunningState(bool fromStart)
        {
            // Inputs and the start button are locked during the run and unlocked again only in
            // OnBatchFinished.
            txtPsdDir.IsEnabled = false;
            txtOutDir.IsEnabled = false;
            browsePsdBtn.IsEnabled = false;
            startBtn.IsEnabled = false;
            if (_pollTimer == null)
            {
                _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                _pollTimer.Tick += (s, e2) => UpdateProgress();
            }
            // The timer calls UpdateProgress every 500 ms, and the direct call below shows
            // progress at once instead of after the first tick.
            _pollTimer.Start();
            UpdateProgress();
        }

        private void UpdateProgress()
        {
            // Once the run ends, ticks leave the last progress text in place until OnBatchFinished
            // replaces it.
            if (!InkBatchRunner.IsRunning) return;
            txtProgress.Text = "批处理运行中：进度 " + InkBatchRunner.ProcessedCount + " / " + InkBatchRunner.TotalFiles
                + "\r\n当前: " + (InkBatchRunner.CurrentPsdFileName ?? "正在初始化...");
        }

        private void OnBatchFinished()
        {
            // The timer is stopped before the final text is written, so a late tick cannot
            // overwrite the completion message.
            if (_pollTimer != null) _pollTimer.Stop();
            txtProgress.Text = "批处理全部完成。\r\n墨迹图: " + Config.resourcePath + "\\image\\"
                + "\r\n墨迹文字: 已上送服务端（备份 ink_texts_*.bak.csv）\r\n（处理失败的 PSD 见输出目录 ink_errors.txt，如有）";
            txtPsdDir.IsEnabled = true;
            txtOutDir.IsEnabled = true;
            browsePsdBtn.IsEnabled = true;
            startBtn.IsEnabled = true;
        }

        private void FontManageWindow_Closed(object sender, EventArgs e)
        {
            // Only this window's polling is stopped; the batch state stays in InkBatchRunner, and
            // a new window picks it up in its constructor.
            if (_pollTimer != null) _pollTimer.Stop();
        }

        //------------------------- 3) 查询日志（自适应共用日志确认调用方） -------------------------

        private void LoadQueryLogs()
        {
            // The request asks for the latest 1000 entries, which is also the limit that
            // BuildLogSummary states in its text.
            logStatus.Text = "正在加载查询日志...";
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.GetFontMappingQueryLogsAsync(1000, (list, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (ex != null || list == null)
                    {
                        logStatus.Text = "加载失败: " + (ex == null ? "返回为空" : ex.Message) + "（请确认服务端已更新部署）";
                        return;
                    }
                    _logRows = new ObservableCollection<QueryLogRowVM>();
                    foreach (var r in list)
                    {
                        // Null entries are dropped, so the row count and summary cover only the
                        // entries that are actually listed.
                        if (r == null) continue;
                        _logRows.Add(new QueryLogRowVM(r));
                    }
                    _logView = new PagedCollectionView(_logRows);
                    _logView.PageSize = 15;
                    _logView.Filter = LogFilter;
                    queryLogGrid.ItemsSource = _logView;
                    logPager.Source = _logView;
                    _logLoaded = true;
                    // The summary is built from the full list, not the filtered view, so the
                    // search box does not change it.
                    logStatus.Text = BuildLogSummary(_logRows);
                }));
            });
        }

        /// <summary>日志汇总行：今日次数 / 调用方 IP 分布 / 最频繁 IP。</summary>
        private static string BuildLogSummary(IList<QueryLogRowVM> rows)
        {
            // The summary counts entries from local midnight onward as today, and a missing or
            // empty caller IP is counted as "未知". For rows from IPs X, X and Y the summary reports
            // 2 callers with X as the most frequent (2). Because only a strictly larger count
            // replaces the leader, a tie keeps whichever IP the dictionary enumerates first.
            if (rows.Count == 0) return "暂无查询日志（用户 PSD 导入触发字体对照查询后产生）";
            DateTime today = DateTime.Today;
            int todayCount = 0;
            Dictionary<string, int> ipCounts = new Dictionary<string, int>();
            foreach (QueryLogRowVM r in rows)
            {
                if (r.QueryAt >= today) todayCount++;
                string ip = r.CallerIp ?? "";
                if (ip.Length == 0) ip = "未知";
                ipCounts[ip] = ipCounts.ContainsKey(ip) ? ipCounts[ip] + 1 : 1;
            }
            string top = "";
            int topCount = 0;
            foreach (KeyValuePair<string, int> kv in ipCounts)
            {
                if (kv.Value > topCount) { top = kv.Key; topCount = kv.Value; }
            }
            return "共 " + rows.Count + " 条（最近1000条内）, 今日 " + todayCount
                + " 次, 调用方 " + ipCounts.Count + " 个IP, 最频繁 " + top + "（" + topCount + " 次）";
        }

        /// <summary>
        /// Matches the keyword case-insensitively against the caller IP or the joined font names;
        /// an empty keyword shows every row.
        /// </summary>
        private bool LogFilter(object o)
        {
            string kw = txtLogSearch.Text == null ? "" : txtLogSearch.Text.Trim().ToLower();
            if (kw.Length == 0) return true;
            QueryLogRowVM r = o as QueryLogRowVM;
            if (r == null) return true;
            return (r.CallerIp ?? "").ToLower().Contains(kw) || (r.FontNames ?? "").ToLower().Contains(kw);
        }

        /// <summary>
        /// As with the mapping search, refreshing the view reapplies LogFilter with the current
        /// text.
        /// </summary>
        private void txtLogSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_logView != null) _logView.Refresh();
        }

        private void refreshLogBtn_Click(object sender, RoutedEventArgs e)
        {
            LoadQueryLogs();
        }

        /// <summary>选日志行 → 填充“三图对比”明细表。</summary>
        private void queryLogGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection and a log entry without item details produce different titles,
            // so it stays clear why the detail grid is empty.
            QueryLogRowVM row = queryLogGrid.SelectedItem as QueryLogRowVM;
            if (row == null || row.Items == null || row.Items.Count == 0)
            {
                queryItemsGrid.ItemsSource = null;
                logItemsTitle.Text = row == null
                    ? "该次查询字体对照（点选上方日志行显示三图对比：首采墨迹 / 本次上送备份 / 映射预览）"
                    : "该次查询字体对照：无明细（旧格式日志，仅字体名汇总见上表）";
                return;
            }
            // 未命中（映射为空）在前，命中（有映射）在后；同组内保持原顺序
            List<QueryItemRowVM> items = new List<QueryItemRowVM>();
            // Unmapped items get key 1 and mapped items key 0, so sorting by descending key puts
            // the misses first, and the stable LINQ sort keeps their order within each group. For
            // items A (mapped), B (unmapped) and C (mapped) the grid shows B, A, C.
            foreach (FontMappingQueryItem it in row.Items.OrderByDescending(i => string.IsNullOrEmpty(i.MappedFontId) ? 1 : 0))
            {
                // Items without a PostScript name are dropped, so the title's count can be lower
                // than row.Items.Count.
                if (it == null || string.IsNullOrEmpty(it.PostScript)) continue;
                items.Add(new QueryItemRowVM(it.PostScript, it.MappedFontId, it.IsSubstitute, it.InkImageGuid));
            }
            queryItemsGrid.ItemsSource = items;
            // The title reuses the log row's own time, caller and HitCount values; only the font
            // count comes from the filtered item list.
            logItemsTitle.Text = "该次查询字体对照（" + row.TimeText + "，" + row.CallerIp + "，共 " + items.Count
                + " 个字体，命中 " + row.HitCount + "）——三图对比：首采墨迹 / 本次上送备份 / 映射预览";
        }
    }
}

/*
 * Runs the PSD import over every .psd under a folder, one file per dispatcher callback, to gather
 * text and unresolved-font ink. Each file is parsed, and its text layers are appended to a dated
 * CSV. Its font names join a shared list, and PsdImporter.Build runs so the text-layer path stores
 * ink snapshots. After the last file, Finish sends the gathered names to
 * ServerFontPool.QueryMappingsAsync and calls the finished callback when it answers. The static
 * fields hold one run's state, and IsRunning blocks a second start until the query returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using ValriLia.PSDImport.Tags;

namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// 墨迹批处理（字体管理窗口）：逐个导入目录（含子目录）中的 PSD，采集未匹配字体的墨迹图与文字，
    /// 文字备份到输出目录 ink_texts_yyyyMMdd.bak.csv，失败的文件记入 ink_errors.txt；
    /// 全部处理完后随字体对照查询上送暂存的墨迹。每个文件在 UI 线程的一次调度中处理，进度可随时读取。
    /// </summary>
    internal static class InkBatchRunner
    {
        /// <summary>
        /// Stays true from a successful start until the mapping query calls back, not just until
        /// the last file is done.
        /// </summary>
        public static bool IsRunning { get; private set; }
        public static int ProcessedCount { get; private set; }
        public static int TotalFiles { get; private set; }
        public static string CurrentPsdFileName { get; private set; }

        private static List<string> _files;
        private static List<string> _fontNames;
        private static string _outDir;
        private static Action _finished;

        /// <summary>启动批处理；已在运行、目录不存在或没有 PSD 时返回 false。</summary>
        public static bool RunFromUi(string psdDir, string outDir, Action finished)
        {
            // A second call while a run is active is refused without a message.
            if (IsRunning) return false;
            if (string.IsNullOrEmpty(psdDir) || !Directory.Exists(psdDir))
            {
                MessageBox.Show("PSD 目录不存在：" + psdDir);
                return false;
            }
            try
            {
                Directory.CreateDirectory(outDir);
                _files = new List<string>(Directory.GetFiles(psdDir, "*.psd", SearchOption.AllDirectories));
            }
            catch (Exception ex)
            {
                MessageBox.Show("无法读取目录：" + ex.Message);
                return false;
            }
            if (_files.Count == 0)
            {
                MessageBox.Show("目录中没有 PSD 文件。");
                return false;
            }
            // Sorted case-insensitively, so files run in a stable order and each ProcessedCount
            // value stands for a fixed file.
            _files.Sort(StringComparer.OrdinalIgnoreCase);
            _outDir = outDir;
            _finished = finished;
            _fontNames = new List<string>();
            TotalFiles = _files.Count;
            ProcessedCount = 0;
            CurrentPsdFileName = null;
            IsRunning = true;
            // Queued rather than called, so RunFromUi returns first and the UI can update between
            // files.
            Deployment.Current.Dispatcher.BeginInvoke(new Action(Next));
            return true;
        }

        private static void Next()
        {
            // ProcessedCount serves both as progress and as the index into _files.
            if (ProcessedCount >= _files.Count)
            {
                Finish();
                return;
            }
            string file = _files[ProcessedCount];
            CurrentPsdFileName = Path.GetFileName(file);
            try
            {
                ProcessFile(file);
            }
            catch (Exception ex)
            {
                // A failing file is logged with its line breaks turned into spaces, so each error
                // stays on one line, and the run moves on.
                Append("ink_errors.txt", file + "\t" + ex.Message.Replace("\r", " ").Replace("\n", " ") + "\r\n");
            }
            // Counted whether or not the file succeeded.
            ProcessedCount++;
            Deployment.Current.Dispatcher.BeginInvoke(new Action(Next));
        }

        private static void ProcessFile(string file)
        {
            PsdDocument doc = PsdImporter.Parse(file, Path.GetFileName(file));
            try
            {
                StringBuilder csv = new StringBuilder();
                foreach (PsdLayer l in doc.Layers)
                {
                    if (!l.IsTextLayer || string.IsNullOrEmpty(l.TextInfo.Text)) continue;
                    // Each row holds the file name, the layer name and the text with CRs as
                    // spaces, every field quoted.
                    csv.Append(Csv(Path.GetFileName(file))).Append(',').Append(Csv(l.Name)).Append(',')
                       .Append(Csv(l.TextInfo.Text.Replace('\r', ' '))).Append("\r\n");
                }
                if (csv.Length > 0)
                    Append("ink_texts_" + DateTime.Now.ToString("yyyyMMdd") + ".bak.csv", csv.ToString());
                // Each name is kept once, compared case-sensitively.
                foreach (string n in PsdImporter.CollectTextFontNames(doc))
                    if (!_fontNames.Contains(n)) _fontNames.Add(n);
                // Building runs the same text-layer path as an import, which collects the ink of
                // fonts that match nothing.
                PsdImporter.Build(doc);
            }
            finally
            {
                // Released even when building throws, before the next file is parsed.
                doc.ReleaseAll();
            }
        }

        private static void Finish()
        {
            CurrentPsdFileName = null;
            Action done = _finished;
            // Whatever the query reports, IsRunning clears and the finished callback runs inside
            // its callback.
            ServerFontPool.QueryMappingsAsync(_fontNames, ok =>
            {
                IsRunning = false;
                if (done != null) done();
            });
        }

        private static void Append(string name, string text)
        {
            // Write failures are dropped, so logging never stops the run.
            try { File.AppendAllText(Path.Combine(_outDir, name), text, Encoding.UTF8); }
            catch { }
        }

        private static string Csv(string s)
        {
            s = s ?? "";
            // Inner quotes are doubled and the field wrapped in quotes; null becomes an empty
            // field.
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }
}

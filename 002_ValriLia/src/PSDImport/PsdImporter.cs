/*
 * Turns a PSD into an import result in two stages. Parse reads the file structure, interprets each
 * layer's tag blocks, rebuilds the group tree and marks text layers laid along paths. Build opens
 * lazy pixel access and hands the document to the container builder, logging and saving progress
 * on failure. Stream imports keep the caller's stream for lazy reads, while the file-path Parse
 * closes its stream and stores a factory that reopens the file. Helpers count layers and collect
 * font names from the tree. PsdImportLog buffers diagnostic lines in memory and appends them to a
 * log file, and only does so while enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ValriLia.PSDImport.Builders;
using ValriLia.PSDImport.Core;
using ValriLia.PSDImport.Tags;

namespace ValriLia.PSDImport
{
    /// <summary>
    /// PSD 导入器 -- 对外入口（桥接层）。
    /// 把「解析（Core）→ 容器构建（Builders）」两个阶段串起来，导入按钮只需关心这一处。
    /// </summary>
    public static class PsdImporter
    {
        public static PsdImportResult Import(Stream stream, string fileNameForLog)
        {
            PsdDocument doc = Parse(stream, fileNameForLog);
            // 调用方持有的流：构建期间惰性读像素，Build 收尾不关闭
            doc.HoldStream = stream;
            // Build opens lazy access from HoldStream, rewinds it and leaves it open afterwards,
            // so the caller still owns the stream and must dispose it.
            return Build(doc);
        }

        public static PsdImportResult Import(Stream stream)
        {
            return Import(stream, "(未命名)");
        }

        /// <summary>流式模式（点击导入用）：从磁盘文件解析，惰性读图层像素，峰值内存 O(单图层)。</summary>
        internal static PsdDocument Parse(string psdFilePath, string fileNameForLog)
        {
            PsdDocument doc;
            // The parse stream closes right away. Pixel data is reread later through
            // StreamFactory, which reopens the same path for each lazy session.
            using (Stream s = File.OpenRead(psdFilePath))
            {
                doc = Parse(s, fileNameForLog);
            }
            // Captures the path, so the file must still be readable when Build runs. If reopening
            // throws, OpenLazyAccess creates no reader and channel loads fail.
            doc.StreamFactory = delegate { return File.OpenRead(psdFilePath); };
            return doc;
        }

        /// <summary>
        /// 阶段1：解析文件结构（五段 + 图层树）。
        /// </summary>
        internal static PsdDocument Parse(Stream stream, string fileNameForLog)
        {
            // Starts a fresh in-memory log, clearing any earlier session, before anything is
            // parsed.
            PsdImportLog.BeginSession(fileNameForLog);
            try
            {
                PsdImportLog.Info("开始解析 PSD 文件（L1 Core：五段结构）");
                PsdDocument doc = PsdFileParser.Parse(stream);
                PsdImportLog.Info("解析完成: 画布 " + doc.Width + "x" + doc.Height +
                                  " 模式 " + doc.ColorMode + " DPI " + doc.Dpi +
                                  " 图层数 " + doc.Layers.Count + " 合成图 " + (doc.CompositePixels != null ? "有效" : "无"));

                // 解析各图层标签块
                foreach (PsdLayer l in doc.Layers)
                    LayerTags.Interpret(l);
                // 还原 PS 的嵌套分组层级（组用标记对聚合，本质是 PS 的 lsct 文件夹）
                LayerTreeBuilder.Build(doc);
                PsdImportLog.Info("图层树还原完成: 顶层 " + (doc.RootLayers != null ? doc.RootLayers.Count : 0) + " 个图层/组");

                // Runs after the tag pass and tree rebuild, since it reads each layer's text flag
                // and TextInfo.
                MarkPathTextLayers(doc);
                return doc;
            }
            catch (Exception ex)
            {
                // Flushes before rethrowing so the log file keeps the steps reached before the
                // failure.
                PsdImportLog.ErrorAndFlush("导入失败（异常在 PsdImporter.Parse）", ex);
                throw;
            }
        }

        // -------- 路径文字检测（Txt2 结构化路径标记） --------
        // 文档级 Txt2 给出各段文本与其路径；每个文字图层按文档顺序取第一个尚未被占用、
        // 文本相同且路径边界与图层边界相交的段，标记为路径文字（弯曲文字）
        private static void MarkPathTextLayers(PsdDocument doc)
        {
            try
            {
                if (doc.Txt2Data == null || doc.Txt2Data.Length == 0) return;

                // 用 << >> 包成一个字典交给 EngineData 解析器
                byte[] wrapped = new byte[doc.Txt2Data.Length + 6];
                // Txt2Data carries the dictionary body without delimiters. Writing '<<' before it
                // and '>>' after it lets the parser read it as one dictionary; the final two bytes
                // of the buffer stay zero.
                wrapped[0] = (byte)'<';
                wrapped[1] = (byte)'<';
                Buffer.BlockCopy(doc.Txt2Data, 0, wrapped, 2, doc.Txt2Data.Length);
                wrapped[wrapped.Length - 4] = (byte)'>';
                wrapped[wrapped.Length - 3] = (byte)'>';

                EdNode root = EngineDataParser.Parse(wrapped);
                if (root.Type != EdNodeType.Dict) return;
                // The keys are positional indices. Root 0/8/0 holds the path list and root 1/1 the
                // text list, and entry k of one is paired with entry k of the other.
                EdNode pathList = root.Get("0").Get("8").Get("0");
                if (pathList.Type != EdNodeType.List || pathList.List == null) return;
                int pathCount = pathList.List.Count;
                if (pathCount <= 0) return;
                EdNode textList = root.Get("1").Get("1");
                if (textList.Type != EdNodeType.List || textList.List == null) return;

                // Only indices present in both lists take part.
                int count = Math.Min(pathCount, textList.List.Count);
                string[] texts = new string[count];
                List<Point[]>[] paths = new List<Point[]>[count];
                Rect[] bounds = new Rect[count];
                int textCount = 0;
                for (int k = 0; k < count; k++)
                {
                    texts[k] = NormalizeTxt(textList.List[k].Get("0").Get("0").ToStr());
                    paths[k] = LayerTags.ParseTxt2Path(pathList.List[k]);
                    bounds[k] = Rect.Empty;
                    if (paths[k] != null && paths[k].Count > 0)
                    {
                        double minX = double.MaxValue, minY = double.MaxValue;
                        double maxX = double.MinValue, maxY = double.MinValue;
                        foreach (Point[] segment in paths[k])
                        {
                            foreach (Point p in segment)
                            {
                                if (p.X < minX) minX = p.X;
                                if (p.X > maxX) maxX = p.X;
                                if (p.Y < minY) minY = p.Y;
                                if (p.Y > maxY) maxY = p.Y;
                            }
                        }
                        // Bounds stay empty when every point is identical or the segments hold no
                        // points, and such an entry can never be matched.
                        if (maxX > minX || maxY > minY)
                            bounds[k] = new Rect(minX, minY, maxX - minX, maxY - minY);
                    }
                    if (!string.IsNullOrEmpty(texts[k])) textCount++;
                }
                // Without any non-empty text, no layer could match.
                if (textCount == 0) return;

                PsdImportLog.Info("Txt2 解析: 路径 " + pathCount + " 条, 文本候选 " + textCount + " 段");

                bool[] used = new bool[count];
                foreach (PsdLayer layer in doc.Layers)
                {
                    // Layers already flagged are skipped so a layer never takes a second path.
                    if (!layer.IsTextLayer || layer.HasPathText) continue;
                    string text = NormalizeTxt(layer.TextInfo.Text);
                    if (string.IsNullOrEmpty(text)) continue;
                    for (int u = 0; u < count; u++)
                    {
                        // used reserves each entry for one layer. Two layers with identical text
                        // therefore take successive entries in document order, each still needing
                        // overlapping bounds.
                        if (used[u] || paths[u] == null || text != texts[u]) continue;
                        if (bounds[u].IsEmpty || !PathMatchesLayerBounds(bounds[u], layer)) continue;
                        used[u] = true;
                        layer.HasPathText = true;
                        layer.PathTextSegments = paths[u];
                        PsdImportLog.Info("路径文字(弯曲文字)已标记: \"" + layer.Name + "\"（Txt2 pathList 匹配+几何校验） 路径段数 " + layer.PathTextSegments.Count);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure only logs a warning. Layers flagged before the exception keep their
                // marks.
                PsdImportLog.Info("警告: Txt2 路径文字检测失败（按普通文本处理）: " + ex.Message);
            }
        }

        /// <summary>路径边界与（外扩一圈余量的）图层边界相交即视为同一图层；图层无尺寸时不校验。</summary>
        private static bool PathMatchesLayerBounds(Rect pathR, PsdLayer layer)
        {
            // The check is skipped only when both width and height are zero or less. A layer with
            // just one empty side still gets a margin box.
            if (layer.W <= 0 && layer.H <= 0) return true;
            // The margin is 10% of the larger side and at least 10. Example: a 400×50 layer gets
            // 40 on every side; a 60×20 layer gets 10.
            double margin = Math.Max(10.0, Math.Max(layer.W, layer.H) * 0.1);
            Rect r = new Rect(layer.Left - margin, layer.Top - margin, layer.W + 2.0 * margin, layer.H + 2.0 * margin);
            // The inequalities are strict, so boxes that merely touch at an edge do not count as
            // overlapping.
            return pathR.X < r.X + r.Width && pathR.X + pathR.Width > r.X &&
                   pathR.Y < r.Y + r.Height && pathR.Y + pathR.Height > r.Y;
        }

        /// <summary>去掉 BOM、空字符与空白，便于比较文本。</summary>
        private static string NormalizeTxt(string s)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(s)) return s;
            char[] buf = new char[s.Length];
            int n = 0;
            foreach (char c in s)
            {
                // Only these six characters are removed; other whitespace, such as a non-breaking
                // space, is kept.
                if (c != '\uFEFF' && c != '\0' && c != '\r' && c != '\n' && c != '\t' && c != ' ')
                    buf[n++] = c;
            }
            return new string(buf, 0, n);
        }

        /// <summary>阶段2：按解析结果构建容器与图像资源。</summary>
        internal static PsdImportResult Build(PsdDocument doc)
        {
            // Opens an image-store session before lazy access. The session is committed on success
            // and its progress saved on out-of-memory.
            PsdImageStore.Begin(doc);
            try
            {
                // Opened inside the try so the finally block always closes it, even when building
                // fails.
                doc.OpenLazyAccess();
                PsdImportResult result = new PsdImportResult();
                PaperBuilder.Build(doc, result);
                PsdImportLog.Info("容器构建完成: 容器 " + result.Paper.Containers.Count + " 个, 图像资源 " + result.Images.Count +
                                  " 个, 路径资源 " + result.Paths.Count + " 个, 警告 " + result.Warnings.Count + " 条");
                foreach (string w in result.Warnings)
                    PsdImportLog.Info("警告: " + w);
                PsdImageStore.Commit();
                PsdImportLog.Flush();
                return result;
            }
            catch (OutOfMemoryException ex)
            {
                // The original exception is not attached to the new one; its details reach only
                // the log. The user sees a replacement message that includes the saved count.
                int saved = PsdImageStore.SaveProgress();
                PsdImportLog.ErrorAndFlush("导入内存不足（已保存进度 " + saved + " 项，重开该文件可续导）", ex);
                GC.Collect();
                throw new OutOfMemoryException("文件较大，导入时内存不足。\r\n已自动保存导入进度（已完成 " + saved +
                                               " 个图层资源），请重新打开该 PSD 文件，将从已完成位置继续导入。");
            }
            catch (Exception ex)
            {
                PsdImportLog.ErrorAndFlush("导入失败（异常在 PsdImporter.Build）", ex);
                throw;
            }
            finally
            {
                // Runs on every exit path, releasing the lazy stream and the composite pixels.
                doc.CloseLazyAccess();
            }
        }

        /// <summary>统计图层树中的图层/组数（不含组结束标记）。</summary>
        internal static int CountLayers(PsdDocument doc)
        {
            if (doc == null || doc.RootLayers == null) return 0;
            return CountLayers(doc.RootLayers);
        }

        private static int CountLayers(List<PsdLayer> layers)
        {
            int n = 0;
            foreach (PsdLayer l in layers)
            {
                // Closing dividers are group-end markers, not layers. A group counts itself plus
                // all descendants, so a group with two layers counts 3.
                if (l.IsClosingDivider) continue;
                n++;
                if (l.Children != null && l.Children.Count > 0)
                    n += CountLayers(l.Children);
            }
            return n;
        }

        /// <summary>收集全部文字图层用到的字体名（去重）。</summary>
        internal static List<string> CollectTextFontNames(PsdDocument doc)
        {
            List<string> names = new List<string>();
            if (doc == null || doc.RootLayers == null) return names;
            CollectLayerFontNames(doc.RootLayers, names);
            return names;
        }

        private static void CollectLayerFontNames(List<PsdLayer> layers, List<string> names)
        {
            foreach (PsdLayer l in layers)
            {
                if (l.IsClosingDivider) continue;
                // Groups with children contribute only their children's fonts. An empty group
                // falls through to the TextInfo check like a normal layer.
                if (l.Children != null && l.Children.Count > 0)
                {
                    CollectLayerFontNames(l.Children, names);
                    continue;
                }
                TyShInfo info = l.TextInfo;
                if (info == null || info.EngineData == null) continue;
                try
                {
                    EdNode root = EngineDataParser.Parse(info.EngineData);
                    EdNode fontSet = root.Get("ResourceDict").Get("FontSet");
                    if (fontSet == null || fontSet.List == null) continue;
                    EdNode runs = root.Get("EngineDict").Get("StyleRun").Get("RunArray");
                    if (runs.Type != EdNodeType.List || runs.List == null) continue;
                    foreach (EdNode run in runs.List)
                    {
                        // Each style run names its font by index into FontSet. The default of -1
                        // makes missing or unreadable entries fail the range check and get
                        // skipped.
                        int fontIndex = run.Get("StyleSheet").Get("StyleSheetData").Get("Font").ToInt(-1);
                        if (fontIndex < 0 || fontIndex >= fontSet.List.Count) continue;
                        string name = fontSet.Index(fontIndex).Get("Name").ToStr();
                        if (string.IsNullOrEmpty(name)) continue;
                        // Leading middle dots, spaces and tabs are stripped before deduplication,
                        // so names that differ only by those prefixes count once. The comparison
                        // is case-sensitive.
                        name = name.TrimStart('·', ' ', '\t');
                        if (!string.IsNullOrEmpty(name) && !names.Contains(name))
                            names.Add(name);
                    }
                }
                catch { /* 字体信息解析失败则跳过该图层 */ }
            }
        }
    }

    /// <summary>
    /// PSD 导入的诊断日志：记录每一步、耗时、异常（含 InnerException 链与堆栈），
    /// 写入 {Config.resourcePath}\psdimport_log.txt，便于用户直接看到报错原因。
    /// </summary>
    internal static class PsdImportLog
    {
        /// <summary>
        /// Rebuilt from Config.resourcePath on every access.
        /// </summary>
        public static string LogFilePath
        {
            get { return Config.resourcePath + "\\psdimport_log.txt"; }
        }
        /// <summary>
        /// Off by default. While false, every logging method returns immediately and _lines gains
        /// no entries.
        /// </summary>
        public static bool Enabled = false;
        /// <summary>
        /// Holds every line of the current session and also serves as the lock object for all
        /// methods. BeginSession clears it.
        /// </summary>
        private static readonly List<string> _lines = new List<string>();
        private static readonly System.Text.StringBuilder _buffer = new System.Text.StringBuilder();

        public static void BeginSession(string psdFileName)
        {
            if (!Enabled) return;
            lock (_lines)
            {
                _lines.Clear();
                _buffer.Length = 0;
                _lines.Add("======== PSD 导入 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ========");
                _lines.Add("文件: " + psdFileName);
            }
        }

        public static void Info(string step)
        {
            if (!Enabled) return;
            string line = "[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + step;
            lock (_lines) { _lines.Add(line); }
        }

        /// <summary>把异常连同 InnerException 链写入日志（定位「属性为null / InvalidCast」的关键）。</summary>
        public static void Error(string step, Exception ex)
        {
            if (!Enabled) return;
            Info(step);
            if (ex == null) return;
            Exception cur = ex;
            int depth = 0;
            while (cur != null && depth < 5)
            {
                // The indent grows by two spaces per level so inner exceptions read as a tree; at
                // most five levels are written.
                string indent = new string(' ', 4 + depth * 2);
                lock (_lines)
                {
                    _lines.Add(indent + "异常[" + depth + "]: " + cur.GetType().Name + ": " + cur.Message);
                    if (!string.IsNullOrEmpty(cur.StackTrace))
                        _lines.Add(indent + "堆栈: " + cur.StackTrace.Replace("\n", "\n" + indent));
                }
                cur = cur.InnerException;
                depth++;
            }
        }

        /// <summary>把缓冲区追加到日志文件。用 AppendAllText 而不是整文件 WriteAllText：
        /// 超大 PSD 的日志会累积到数百 MB 字符串，整文件重写会触发 OutOfMemoryException。</summary>
        public static void Flush()
        {
            if (!Enabled) return;
            try
            {
                lock (_lines)
                {
                    // _lines is not cleared here, so each Flush appends the session's full
                    // contents so far.
                    _buffer.Length = 0;
                    foreach (string line in _lines) _buffer.AppendLine(line);
                    File.AppendAllText(LogFilePath, _buffer.ToString(), System.Text.Encoding.UTF8);
                }
            }
            catch { /* 日志写失败不影响主流程 */ }
        }

        public static string GetText()
        {
            // Returns whatever is buffered regardless of Enabled; the result is empty unless a
            // session ran while logging was enabled.
            lock (_lines) { return string.Join("\n", _lines.ToArray()); }
        }

        /// <summary>出错时立即落盘（导入中断/崩溃前最后一次机会保存已缓冲的诊断行；用户要看到最后几步）。</summary>
        public static void ErrorAndFlush(string step, Exception ex)
        {
            Error(step, ex);
            Flush();
        }
    }
}

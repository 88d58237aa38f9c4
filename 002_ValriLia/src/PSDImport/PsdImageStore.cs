/*
 * Lets an interrupted PSD import resume by reusing layer images already written to the local image
 * folder. Begin derives a key from the document's structure and loads the signature-to-file
 * records saved under that key. TryTake hands back a saved image whose file still exists, SaveTemp
 * writes a new one, and both record into the current session. SaveProgress merges the saved and
 * session records into the progress file, and Commit deletes that file after a successful import.
 * Begin must run first, since the others use the key and maps it sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using ValriLia.PSDImport.Core;

namespace ValriLia.PSDImport
{
    /// <summary>
    /// PSD 导入的图层图像暂存：图层图像存入本地图片库（image 目录），并按「签名 → 文件」记录。
    /// 导入中途内存不足时 SaveProgress 把记录落盘；重开同一文件时 TryTake 直接复用已存的图，
    /// 跳过像素烘焙与编码。导入成功后 Commit 删除进度记录。
    /// </summary>
    internal static class PsdImageStore
    {
        /// <summary>
        /// Path is a file name inside the image folder; TryTake returns the six integers to the
        /// caller unchanged.
        /// </summary>
        private sealed class Entry
        {
            public string Path;
            public int PixelW, PixelH, AnchorX, AnchorY, AnchorW, AnchorH;
        }

        private static string _docKey;
        /// <summary>
        /// Records loaded from the progress file by Begin.
        /// </summary>
        private static Dictionary<string, Entry> _saved = new Dictionary<string, Entry>();
        /// <summary>
        /// Records used or created in this import, by TryTake or SaveTemp.
        /// </summary>
        private static Dictionary<string, Entry> _session = new Dictionary<string, Entry>();

        private const string Folder = "image";

        private static string ProgressFile
        {
            // One progress file per document key, in the psdprogress folder.
            get { return LoadUtils.MakeFilePath("psdprogress", _docKey + ".txt"); }
        }

        /// <summary>开始一次导入：按文档结构算出文档键，读入该文档上次保存的进度。</summary>
        public static void Begin(PsdDocument doc)
        {
            // Both maps are replaced, so nothing carries over from an earlier document.
            _session = new Dictionary<string, Entry>();
            _saved = new Dictionary<string, Entry>();
            _docKey = DocumentKey(doc);
            try
            {
                string file = ProgressFile;
                if (!File.Exists(file)) return;
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    // Each line is a signature, a file name and six integers, tab-separated. A
                    // short line or any non-integer field is skipped, and a repeated signature
                    // keeps its last line.
                    string[] f = line.Split('\t');
                    if (f.Length < 8) continue;
                    Entry e = new Entry { Path = f[1] };
                    if (!int.TryParse(f[2], out e.PixelW) || !int.TryParse(f[3], out e.PixelH)
                        || !int.TryParse(f[4], out e.AnchorX) || !int.TryParse(f[5], out e.AnchorY)
                        || !int.TryParse(f[6], out e.AnchorW) || !int.TryParse(f[7], out e.AnchorH))
                        continue;
                    _saved[f[0]] = e;
                }
                PsdImportLog.Info("导入进度记录: " + _saved.Count + " 项可复用");
            }
            catch (Exception ex)
            {
                PsdImportLog.Error("读取导入进度失败（按新导入处理）", ex);
                // Any read error discards the partial records, so the import starts fresh.
                _saved.Clear();
            }
        }

        /// <summary>导入成功：删除进度记录（已存的图由设计引用，保留）。</summary>
        public static void Commit()
        {
            try
            {
                // Delete errors are ignored; the stored images stay because the design refers to
                // them.
                if (_docKey != null && File.Exists(ProgressFile)) File.Delete(ProgressFile);
            }
            catch { }
            _saved.Clear();
            _session.Clear();
        }

        /// <summary>保存本次与此前已完成的图层图像记录，返回记录条数。</summary>
        public static int SaveProgress()
        {
            // Before Begin there is no key and nothing is written.
            if (_docKey == null) return 0;
            Dictionary<string, Entry> all = new Dictionary<string, Entry>(_saved);
            // Session entries override saved ones with the same signature.
            foreach (KeyValuePair<string, Entry> kv in _session) all[kv.Key] = kv.Value;
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, Entry> kv in all)
                {
                    Entry e = kv.Value;
                    sb.Append(kv.Key).Append('\t').Append(e.Path).Append('\t').Append(e.PixelW).Append('\t').Append(e.PixelH)
                      .Append('\t').Append(e.AnchorX).Append('\t').Append(e.AnchorY).Append('\t').Append(e.AnchorW)
                      .Append('\t').Append(e.AnchorH).Append("\r\n");
                }
                // The whole file is rewritten each time, not appended.
                File.WriteAllText(ProgressFile, sb.ToString(), Encoding.UTF8);
                return all.Count;
            }
            catch (Exception ex)
            {
                PsdImportLog.Error("保存导入进度失败", ex);
                return 0;
            }
        }

        /// <summary>图层图像的签名：用途标签 + 图层记录（名称、边界、通道数据位置与长度）+ 附加参数。</summary>
        public static string Sig(string tag, PsdLayer layer, string extra)
        {
            StringBuilder sb = new StringBuilder();
            // Bounds, opacities, PixelStep and each channel's data offset and length all go in, so
            // any change to these gives a new signature.
            sb.Append(tag).Append('|').Append(layer.Name).Append('|').Append(layer.Left).Append(',').Append(layer.Top)
              .Append(',').Append(layer.Right).Append(',').Append(layer.Bottom).Append('|').Append(layer.Opacity)
              .Append(',').Append(layer.FillOpacity).Append(',').Append(layer.PixelStep);
            foreach (PsdChannel ch in layer.Channels)
                sb.Append('|').Append(ch.Id).Append(':').Append(ch.DataOffset).Append(':').Append(ch.PendingLength);
            sb.Append('|').Append(extra);
            return Hash(sb.ToString());
        }

        /// <summary>取签名对应的已存图（文件仍在时）。</summary>
        public static bool TryTake(string sig, out string path, out int pw, out int ph, out int ax, out int ay, out int aw, out int ah)
        {
            path = null; pw = ph = ax = ay = aw = ah = 0;
            Entry e;
            // Only records loaded by Begin are candidates; images saved during this session are
            // not handed out again.
            if (sig == null || !_saved.TryGetValue(sig, out e)) return false;
            try
            {
                // A record whose file is gone, or whose check throws, is passed over, so the layer
                // is baked again.
                if (!LoadUtils.MakeFileInfo(Folder, e.Path).Exists) return false;
            }
            catch { return false; }
            path = e.Path; pw = e.PixelW; ph = e.PixelH; ax = e.AnchorX; ay = e.AnchorY; aw = e.AnchorW; ah = e.AnchorH;
            // Copied into the session so the next SaveProgress keeps it.
            _session[sig] = e;
            return true;
        }

        /// <summary>把图层图像存入图片库（ext 为 ".jpg" 或 ".png"），记入本次会话；失败返回 null。</summary>
        public static string SaveTemp(string sig, WriteableBitmap wb, int pw, int ph, int ax, int ay, int aw, int ah, string ext)
        {
            if (wb == null) return null;
            // The name is "psd_", the signature, eight hex digits of a new GUID, then ".jpg" or,
            // for any other ext, ".png"; the GUID part keeps repeated saves of one signature
            // apart.
            string name = "psd_" + (sig ?? "") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + (ext == ".jpg" ? ".jpg" : ".png");
            try
            {
                LoadUtils.SaveICOToStore(wb, name, Folder);
                // Success is judged by the file existing afterwards.
                if (!LoadUtils.MakeFileInfo(Folder, name).Exists) return null;
            }
            catch (Exception ex)
            {
                PsdImportLog.Error("图层图像保存失败: " + name, ex);
                return null;
            }
            // Without a signature the image is saved but not recorded, so it can't be reused.
            if (sig != null)
                _session[sig] = new Entry { Path = name, PixelW = pw, PixelH = ph, AnchorX = ax, AnchorY = ay, AnchorW = aw, AnchorH = ah };
            return name;
        }

        private static string DocumentKey(PsdDocument doc)
        {
            StringBuilder sb = new StringBuilder();
            // Covers dimensions, color mode, layer count and each layer's name, bounds and channel
            // lengths, so reopening the same file gives the same key.
            sb.Append(doc.Width).Append('x').Append(doc.Height).Append('|').Append(doc.ColorMode).Append('|').Append(doc.Layers.Count);
            foreach (PsdLayer l in doc.Layers)
            {
                sb.Append('|').Append(l.Name).Append(',').Append(l.Left).Append(',').Append(l.Top).Append(',').Append(l.W).Append(',').Append(l.H);
                foreach (PsdChannel ch in l.Channels) sb.Append(',').Append(ch.PendingLength);
            }
            return Hash(sb.ToString());
        }

        /// <summary>64 位 FNV-1a，十六进制。</summary>
        private static string Hash(string s)
        {
            ulong h = 14695981039346656037UL;
            foreach (char c in s)
            {
                // Each UTF-16 char is XORed in whole, not byte by byte; the result is 16 lowercase
                // hex digits.
                h ^= c;
                h *= 1099511628211UL;
            }
            return h.ToString("x16");
        }
    }
}

/*
 * Holds one ink image and the longest text seen, per font name, for text layers whose font could
 * not be resolved, until the font-mapping upload sends them. Collect writes the ink to the image
 * store and reads the bytes back. PeekPendingUploads gives the uploader a copy of the map, and
 * RemovePendingUploads drops the keys it has finished with. All access to the map goes through a
 * lock on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace ValriLia.PSDImport
{
    /// <summary>
    /// 未匹配字体的墨迹暂存：导入时字体找不到的文字图层，按 PostScript 字体名记下墨迹图（JPG，存于图片库
    /// ink_*.jpg）与文字，随字体对照查询上送（ServerFontPool），服务器应答后删除。
    /// </summary>
    internal static class InkSnapshotCollector
    {
        internal sealed class Snapshot
        {
            public byte[] Jpg;
            public string Text;
        }

        /// <summary>
        /// Keyed by the exact font name, case-sensitively; only the image file name uses the
        /// normalized form.
        /// </summary>
        private static readonly Dictionary<string, Snapshot> _pending = new Dictionary<string, Snapshot>();

        /// <summary>记下一个字体名的墨迹（同一字体名只留第一张图，文字取最长的一段）。</summary>
        public static void Collect(string postScript, ImageContainer ink, string text)
        {
            if (string.IsNullOrEmpty(postScript)) return;
            byte[] jpg = null;
            try
            {
                BaseImage bi = ink != null && ink.ForeFill != null ? ink.ForeFill.ImageFrom : null;
                WriteableBitmap wb = bi != null && bi.Image != null ? new WriteableBitmap(bi.Image) : null;
                if (wb != null)
                {
                    string name = "ink_" + ServerFontPool.NormalizeName(postScript) + ".jpg";
                    LoadUtils.SaveICOToStore(wb, name, "image");
                    string file = LoadUtils.MakeFilePath("image", name);
                    // The bytes are read back from the file just written; if it is missing, Jpg
                    // stays null.
                    if (File.Exists(file)) jpg = File.ReadAllBytes(file);
                }
            }
            catch (Exception ex)
            {
                // A failed image capture is only logged; the text below is still stored.
                PsdImportLog.Error("墨迹图采集失败: " + postScript, ex);
            }
            lock (_pending)
            {
                Snapshot s;
                if (!_pending.TryGetValue(postScript, out s))
                {
                    _pending[postScript] = new Snapshot { Jpg = jpg, Text = text };
                }
                else
                {
                    // A later call fills in a missing image but never replaces one, and replaces
                    // the text only with a longer one.
                    if (s.Jpg == null) s.Jpg = jpg;
                    if (!string.IsNullOrEmpty(text) && (s.Text == null || text.Length > s.Text.Length)) s.Text = text;
                }
            }
        }

        /// <summary>待上送的墨迹（副本，不删除）。</summary>
        public static Dictionary<string, Snapshot> PeekPendingUploads()
        {
            // The dictionary is new, but its Snapshot objects are the same instances as in the
            // map.
            lock (_pending) { return new Dictionary<string, Snapshot>(_pending); }
        }

        /// <summary>删除已上送或已失效的墨迹。</summary>
        public static void RemovePendingUploads(IEnumerable<string> keys)
        {
            if (keys == null) return;
            lock (_pending)
            {
                // Null keys and keys not present are skipped.
                foreach (string k in keys)
                    if (k != null) _pending.Remove(k);
            }
        }
    }
}

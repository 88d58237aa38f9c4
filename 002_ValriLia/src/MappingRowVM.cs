/*
 * View-model rows for the font-mapping grids. MappingRowVM holds one PostScript-to-font mapping
 * and raises PropertyChanged for its editable fields. It derives two image URLs: a preview from
 * the normalized PostScript name and a thumbnail from the mapped font id. QueryItemRowVM extends
 * it with a backup image, while ImportRowVM and QueryLogRowVM are plain rows filled from data.
 * ClearInk and RefreshInkUrl change the preview after construction and notify bindings themselves.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ValriLia.ServerFontServiceReference;

namespace ValriLia
{
    /// <summary>映射数据表格的行视图模型，附带缩略图 URL 计算。</summary>
    public class MappingRowVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property name, but only when a handler is attached.
        /// </summary>
        void Raise(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        string _inkText, _mappedFontId;
        bool _isSubstitute;
        string _subText;

        public MappingRowVM() { }
        /// <summary>
        /// The constructor writes the backing fields directly, so no change notifications fire
        /// while the row is being built.
        /// </summary>
        public MappingRowVM(string postScript, string mappedFontId, bool isSubstitute, int missCount, string inkText=null)
        {
            PostScript = postScript;
            _mappedFontId = mappedFontId;
            _isSubstitute = isSubstitute;
            MissCount = missCount;
            _inkText = inkText;
            SubText = isSubstitute ? "是" : "否";
            // If normalizing throws or yields an empty name, InkUrl stays null. The exception is
            // swallowed, so a bad PostScript name never blocks creating the row.
            try
            {
                string n = ServerFontPool.NormalizeName(postScript);
                if (n.Length > 0) InkUrl = new Uri("http://export.fontsite.example/DZFontImages/" + n + ".jpg");
            }
            catch { }
            // The preview is collapsed whenever there is no URL, so the image element takes no
            // space.
            InkVis = InkUrl != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>PostScript 名字。</summary>
        public string PostScript { get; set; }
        /// <summary>该 PostScript 的“不匹配”次数。</summary>
        public int MissCount { get; set; }
        /// <summary>预览图路径。</summary>
        public Uri InkUrl { get; private set; }
        public Visibility InkVis { get; private set; }
        /// <summary>映射文本。</summary>
        public string InkText { get { return _inkText; } set { if (_inkText != value) { _inkText = value; Raise("InkText"); } } }

        /// <summary>清空预览图，文字字段不变。</summary>
        public void ClearInk()
        {
            // InkUrl and InkVis have private setters that raise nothing, so both notifications are
            // sent here by hand.
            InkUrl = null;
            InkVis = Visibility.Collapsed;
            Raise("InkUrl");
            Raise("InkVis");
        }
        /// <summary>重建预览图 URL，加时间戳绕开已加载图片的缓存。</summary>
        public void RefreshInkUrl()
        {
            try
            {
                string n = ServerFontPool.NormalizeName(PostScript);
                // The ticks parameter makes each refreshed URL different, so the image is fetched
                // again. If the name normalizes to empty or throws, the previous InkUrl is kept.
                if (n.Length > 0) InkUrl = new Uri("http://export.fontsite.example/DZFontImages/" + n + ".jpg?t=" + DateTime.Now.Ticks);
            }
            catch { }
            InkVis = InkUrl != null ? Visibility.Visible : Visibility.Collapsed;
            Raise("InkUrl");
            Raise("InkVis");
        }
        /// <summary>映射目标的缩略图路径。</summary>
        public Uri ThumbUrl
        {
            get
            {
                // A null or empty id gives no thumbnail. An id ending in ".png" whose stem parses
                // as a Guid is used as-is under the thumb path. Any other ".png" id loses its
                // extension and falls through. For example, "abc.png" becomes "abc", and the URL
                // ends in "CustomerFonts/abc/abc.png", just as it does for the plain id "abc".
                var id = _mappedFontId ?? "";
                if (id.Length == 0) return null;
                Guid g;
                if (id.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                {
                    if (Guid.TryParse(id.Substring(0, id.Length - 4), out g))
                        return new Uri("http://www.fontsite.example/thumb/R/" + id);
                    id = id.Substring(0, id.Length - 4);
                }
                var url = "http://www.fontsite.example/CustomerFonts/" + id + "/" + id + ".png";
                return new Uri(url);
            }
        }

        public string MappedFontId
        {
            get { return _mappedFontId; }
            // ThumbUrl is also raised because its getter is derived from this field.
            set { if (_mappedFontId != value) { _mappedFontId = value; Raise("MappedFontId"); Raise("ThumbUrl"); } }
        }
        public bool IsSubstitute
        {
            get { return _isSubstitute; }
            // Changing IsSubstitute leaves SubText as it is; only the constructor sets the two
            // together.
            set { if (_isSubstitute != value) { _isSubstitute = value; Raise("IsSubstitute"); } }
        }
        /// <summary>“替代”列的文字（是/否）</summary>
        public string SubText { get { return _subText; } set { if (_subText != value) { _subText = value; Raise("SubText"); } } }
    }

    /// <summary>导入预览表格的行。</summary>
    public class ImportRowVM
    {
        public string PostScript { get; set; }
        public string MappedFontId { get; set; }
        public string SubText { get; set; }
    }

    /// <summary>历史查询记录表格的行。</summary>
    public class QueryLogRowVM
    {
        public QueryLogRowVM() { }
        /// <summary>
        /// TimeText pre-formats QueryAt for display. Items takes the same list reference as the log
        /// record.
        /// </summary>
        public QueryLogRowVM(FontMappingQueryLog g)
        {
            QueryAt = g.QueryAt;
            TimeText = g.QueryAt.ToString("yyyy-MM-dd HH:mm:ss");
            CallerIp = g.CallerIp;
            QueryCount = g.QueryCount;
            HitCount = g.HitCount;
            MissCount = g.MissCount;
            ImageCount = g.ImageCount;
            FontNames = g.FontNames;
            Items = g.Items;
        }
        public DateTime QueryAt { get; set; }
        public string TimeText { get; set; }
        public string CallerIp { get; set; }
        public int QueryCount { get; set; }
        public int HitCount { get; set; }
        public int MissCount { get; set; }
        public int ImageCount { get; set; }
        public string FontNames { get; set; }
        public System.Collections.Generic.List<FontMappingQueryItem> Items { get; set; }
    }

    /// <summary>“本次查询结果”表格的行；除映射外再附带修图备份缩略图。</summary>
    public class QueryItemRowVM : MappingRowVM
    {
        /// <summary>
        /// The base call passes MissCount 0 and no InkText, so the preview URL is still built from
        /// the PostScript name.
        /// </summary>
        public QueryItemRowVM(string postScript, string mappedFontId, bool isSubstitute, string inkBackupGuid)
            : base(postScript, mappedFontId, isSubstitute, 0)
        {
            try
            {
                // BackupUrl is set only for a non-empty guid, and a failure building the URI is
                // swallowed.
                if (!string.IsNullOrEmpty(inkBackupGuid))
                    BackupUrl = new Uri("http://export.fontsite.example/DZFontImages/" + inkBackupGuid + ".jpg");
            }
            catch { }
            BackupVis = BackupUrl != null ? Visibility.Visible : Visibility.Collapsed;
            // NoBackupVis is always the opposite of BackupVis, so exactly one of the backup image
            // or the hint shows.
            NoBackupVis = BackupVis == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>修图备份缩略图；不存在时为 null。</summary>
        public Uri BackupUrl { get; private set; }
        public Visibility BackupVis { get; private set; }
        /// <summary>未备份时显示提示。</summary>
        public Visibility NoBackupVis { get; private set; }
    }
}

/*
 * Turns text into a vector path string for one font family. Font bytes are found from the font
 * pool, a known file, the resource fonts folder or the Windows fonts folder, then parsed directly
 * from their TrueType tables so glyph outlines can be flattened into line segments. GetTextPath1
 * resolves a primary parser, falls back to a substitute family when none resolves, attaches
 * fallback parsers for characters the primary lacks, and then picks whole-text or per-character
 * layout. All lookups share one static byte cache keyed by source prefix, while the name caches
 * also remember failed lookups. Metric helpers report sizes in units of 400 per em, using a parser
 * built at size 400.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using System.Windows.Browser;

namespace ValriLia
{
    /// <summary>
    /// Every member is static, so the byte and name caches below are shared by all callers for the
    /// life of the process. Only ReadFontBytesSafely ever empties the byte cache.
    /// </summary>
    public static class GetPathHelper
    {
        // 客户字体文件路径
        private static string CustomerFontPath
        {
            // Joins with a backslash, so the folder is a Windows-style subfolder of
            // Config.resourcePath, recomputed on each access.
            get { return Config.resourcePath + "\\fonts"; }
        }

        /// <summary>
        /// Keys carry a source prefix ("pool:", "kf:", "f:", "win:"), so one family name found in
        /// different places gets separate entries. Values are whole font files, and parsers are
        /// handed the same array by reference.
        /// </summary>
        private static Dictionary<string, byte[]> _fontBytesCache = new Dictionary<string, byte[]>();

        // PostScript 名称缓存：键 → PostScript 名（缺失则 null）
        private static readonly Dictionary<string, string> _psNameCache = new Dictionary<string, string>();

        // 字体名称缓存：键 → (PostScript名, Family名, 全名)
        private static readonly Dictionary<string, FontNameInfo> _fontNameCache = new Dictionary<string, FontNameInfo>();

        // 字体名称信息（由解析器从 name 表提取）
        internal sealed class FontNameInfo
        {
            public string PostScriptName; // PostScript name (nameID 6)
            public string FamilyName;     // family name (nameID 1)
            public string FontName;       // full name (nameID 4)
        }

        /// <summary>
        /// 将文本转换为Path数据 - V2多字体版本
        /// </summary>
        public static string GetTextPath1(string text, string fontFamily, string fontName, int textAlign, double lineHeight, double charSpacing, double fontSize, bool isBold, bool isItalic, bool isUnderLine, double baseLineOffset, bool isCustomerFont, double outline, string fontId)
        {
            // Any exception during resolution or path building is logged and becomes an empty
            // string, the same result as empty text or no usable font.
            try
            {
                // Entities are decoded before the emptiness test, so encoded characters are drawn
                // as the characters they stand for.
                text = HttpUtility.HtmlDecode(text);
                if (string.IsNullOrEmpty(text))
                    return "";

                // Tries the requested family through the font pool, then resource fonts (fontId
                // file first), then the Windows fonts folder. Null means no source gave bytes that
                // parse.
                TrueTypeGlyphParser parser = ResolveParser(fontFamily, fontId, fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);
                if (parser == null)
                {
                    // 主字体转曲不可用 → 按文本是否含 CJK 选替代转曲字体
                    parser = ResolveSubstituteParser(text, fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline, fontFamily);
                    // The substitute order depends on the text: text with CJK code units tries the
                    // CJK-capable family first, and all other text tries the Latin family first.
                    if (parser == null)
                        return "";
                }
                // 配 fallback 字体（含 emoji/符号），主字体缺字形时使用
                AttachFallbackParsers(parser, fontFamily, text, fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);

                // Per-character layout is used when spacing is non-zero, or when any line starts
                // or ends with an ASCII or ideographic space. That builder stops the underline at
                // the last non-space character, whereas BuildFullTextPath underlines each line's
                // full advance width.
                bool hasTrailingSpace = false;
                string[] lines;
                if (charSpacing == 0)
                {
                    lines = text.Split('\n');
                    foreach (string line in lines)
                    {
                        if (line.StartsWith(" ") || line.EndsWith(" ") || line.StartsWith("　") || line.EndsWith("　"))
                        {
                            hasTrailingSpace = true;
                            break;
                        }
                    }

                    // Here spacing is zero, so the char-by-char branch below gets 0 px spacing.
                    // BuildFullTextPath splits the text on '\n' again itself.
                    if (!hasTrailingSpace)
                        return parser.BuildFullTextPath(text, lineHeight, textAlign);
                    else
                        return parser.BuildCharByCharPath(lines, charSpacing * fontSize / 1000, lineHeight, textAlign);
                }

                // Spacing is per 1000 em of font size: charSpacing 100 at fontSize 40 gives 100 ×
                // 40 / 1000 = 4 px after each character.
                lines = text.Split('\n');
                return parser.BuildCharByCharPath(lines, charSpacing * fontSize / 1000, lineHeight, textAlign);
            }
            catch (Exception ex)
            {
                ClientLog.Error("GetPathHelper.GetTextPath1", "文字转路径失败(fontFamily=" + fontFamily + ")", ex);
                return "";
            }
        }

        // 检查字体文件是否存在
        public static bool IsFontUploaded(string fontId)
        {
            // Replace is not anchored, so '.png' and '.jpg' are removed anywhere in the id before
            // looking for '<id>.ttf' in the resource fonts folder.
            try
            {
                string baseFontId = fontId.Replace(".png", "").Replace(".jpg", "");
                string fontPath = Path.Combine(CustomerFontPath, baseFontId + ".ttf");
                return File.Exists(fontPath);
            }
            catch { return true; }
        }

        // 一次性清理旧版 Source Han Sans SC 字体文件（仅删除大于 12000000 字节者）
        internal static void CleanupSourceHanScLegacy()
        {
            try
            {
                // Entries alternate identifier strings and display names. The loop treats every
                // entry, of either kind, as a file base name, and a matching '.ttf' is deleted
                // only when it is larger than the limit, so smaller files are kept.
                string[] guids = {
                    "04707966-f733-462a-859a-6a1b981dd2d8", "Source Han Sans SC Heavy",
                    "635681dd-4d6d-4a8d-ada9-6b5e21baf19e", "Source Han Sans SC ExtraLight",
                    "e35cbdfe-d22e-4a65-bf59-a8d5e24504d3", "Source Han Sans SC Bold",
                    "ebf4ce9c-c1dc-4971-bb92-cbff64c24ffb", "Source Han Sans SC Light",
                    "f6f75e1c-c1c9-49e8-af8d-85f4268b3b0f", "Source Han Sans SC Normal"
                };
                foreach (string g in guids)
                {
                    // The try is per file, so a locked or missing file does not stop the remaining
                    // entries from being checked.
                    try
                    {
                        string p = Path.Combine(CustomerFontPath, g + ".ttf");
                        FileInfo fi = new FileInfo(p);
                        if (fi.Exists && fi.Length > 12000000L)
                            fi.Delete();
                    }
                    catch { }
                }
            }
            catch { }
        }

        // 上传字体文件到resources/fonts目录
        // 返回值：true=新保存，false=已存在或保存失败
        public static bool UploadFont(byte[] fontBytes, string fontId)
        {
            // Existence is checked first, so an id whose file is already present returns false
            // without writing, whatever the new bytes are.
            if (IsFontUploaded(fontId))
                return false;

            try
            {
                string baseFontId = fontId.Replace(".png", "").Replace(".jpg", "");
                // Ids that carry directory parts are rejected, so the write can land only directly
                // inside the fonts folder.
                if (!IsPlainFileName(baseFontId))
                {
                    ClientLog.Error("GetPathHelper.UploadFont", "字体ID不是有效文件名(fontId=" + fontId + ")", null);
                    return false;
                }
                string fontPath = Path.Combine(CustomerFontPath, baseFontId + ".ttf");
                // WriteAllBytes creates or overwrites the target. A null array or an I/O error
                // ends in the catch below and returns false.
                File.WriteAllBytes(fontPath, fontBytes);
                return true;
            }
            catch (Exception ex)
            {
                ClientLog.Error("GetPathHelper.UploadFont", "字体上传保存失败(fontId=" + fontId + ")", ex);
                return false;
            }
        }

        // 名称仅为单个文件名（不含目录部分）
        private static bool IsPlainFileName(string name)
        {
            // Path.GetFileName keeps only the part after the last separator, so 'a\b' or '..\x'
            // differ from their file part and fail. '.' and '..' equal their own file part, so
            // they are excluded explicitly.
            return !string.IsNullOrEmpty(name) && name == Path.GetFileName(name) && name != "." && name != "..";
        }

        /// <summary>
        /// 将字体字节注册进进程内字体字节缓存，key 为 "pool:{字族}"，
        /// 与 TryFontPool 缓存写入的 key 一致，TryFontPool 会优先命中此缓存。
        /// </summary>
        internal static void RegisterFontBytes(string fontFamily, byte[] fontBytes)
        {
            // Empty or null input returns early and leaves any existing cache entry for the family
            // untouched.
            if (string.IsNullOrEmpty(fontFamily) || fontBytes == null || fontBytes.Length == 0)
                return;
            // Overwrites any bytes already cached under this key, including bytes TryFontPool read
            // earlier. Parsers built later use the new array, while existing parsers keep the one
            // they hold.
            try { _fontBytesCache["pool:" + fontFamily] = fontBytes; } catch { }
        }

        // 度量入口：返回解析好的字体解析器（IsValid 时），字号 400。
        //   解析链 = FontPool -> 已知字体文件 -> 资源字体 resources/fonts（FontId 优先）-> C:\Windows\Fonts。
        internal static TrueTypeGlyphParser CreateForMetrics(string fontFamily, string fontId, FileInfo fontFile = null)
        {
            // Unlike ResolveParser, this chain includes the caller's known file as its second
            // step, and it stops at the first source that returns bytes even if those bytes then
            // fail to parse.
            byte[] fontBytes = TryFontPool(fontFamily);
            if (fontBytes == null) fontBytes = TryKnownFontFile(fontFamily, fontFile);
            if (fontBytes == null) fontBytes = TryResourceFonts(fontFamily, fontId);
            if (fontBytes == null) fontBytes = TryWindowsFonts(fontFamily);
            if (fontBytes == null) return null;
            try
            {
                // Built at size 400 with zero baseline offset and no style flags, so no synthetic
                // bold stretch or italic shear affects the metrics.
                TrueTypeGlyphParser p = new TrueTypeGlyphParser(fontBytes, 400, 0, false, false, false, 0);
                return p.IsValid ? p : null;
            }
            catch { return null; }
        }

        internal static string GetPostScriptName(string fontFamily, string fontId, FileInfo fontFile = null)
        {
            if (string.IsNullOrEmpty(fontFamily)) return null;
            // The key includes fontId because TryResourceFonts may choose the fontId file, which
            // can hold a different font from the family-named one.
            string cacheKey = "psn:" + (fontId ?? "") + ":" + fontFamily;
            string cached;
            // A cached null is returned as well, so a family whose lookup already failed is not
            // searched again.
            try { if (_psNameCache.TryGetValue(cacheKey, out cached)) return cached; } catch { }

            byte[] bytes = TryFontPool(fontFamily);
            if (bytes == null) bytes = TryKnownFontFile(fontFamily, fontFile);
            if (bytes == null) bytes = TryResourceFonts(fontFamily, fontId);
            if (bytes == null) bytes = TryWindowsFonts(fontFamily);

            string ps = null;
            if (bytes != null)
            {
                try
                {
                    TrueTypeGlyphParser p = new TrueTypeGlyphParser(bytes, 400, 0, false, false, false, 0);
                    // PostScriptName is set only from a record that decodes as pure ASCII, so it
                    // can be null even when the font is valid.
                    if (p.IsValid) ps = p.PostScriptName;
                }
                catch { }
            }
            try { _psNameCache[cacheKey] = ps; } catch { }
            return ps;
        }

        // 从解析出的字体文件提取名称（PostScript / Family / Full）
        internal static FontNameInfo GetFontNames(string fontFamily, string fontId)
        {
            if (string.IsNullOrEmpty(fontFamily)) return null;
            // Same key scheme as the PostScript cache but a separate dictionary, so the two
            // lookups never share entries.
            string cacheKey = "fni:" + (fontId ?? "") + ":" + fontFamily;
            FontNameInfo cached;
            try { if (_fontNameCache.TryGetValue(cacheKey, out cached)) return cached; } catch { }

            // There is no known-file step here, so for the same family the names may come from a
            // different source than GetPostScriptName used.
            byte[] bytes = TryFontPool(fontFamily);
            if (bytes == null) bytes = TryResourceFonts(fontFamily, fontId);
            if (bytes == null) bytes = TryWindowsFonts(fontFamily);

            FontNameInfo info = null;
            if (bytes != null)
            {
                try
                {
                    TrueTypeGlyphParser p = new TrueTypeGlyphParser(bytes, 400, 0, false, false, false, 0);
                    if (p.IsValid)
                    {
                        info = new FontNameInfo
                        {
                            PostScriptName = p.PostScriptName,
                            FamilyName = p.FamilyName,
                            FontName = p.FullName
                        };
                        // A font with none of the three names gives null rather than an empty info
                        // object, and that null is cached like a failed lookup.
                        if (info.PostScriptName == null && info.FamilyName == null && info.FontName == null)
                            info = null;
                    }
                }
                catch { }
            }

            try { _fontNameCache[cacheKey] = info; } catch { }
            return info;
        }

        // 读字体文件字节，遇 OutOfMemoryException 自保一次：大字族（如 84MB 的 AlimamaShuHeiTi）
        // 与字节缓存并存时单次大块分配易 OOM。兜底：清空字体字节缓存 + 强制 GC 后重试一次。
        private static byte[] ReadFontBytesSafely(string fontPath)
        {
            try
            {
                return File.ReadAllBytes(fontPath);
            }
            catch (OutOfMemoryException ex)
            {
                try
                {
                    // Only the cache's references are dropped. Arrays still held by live parsers
                    // stay reachable and are not reclaimed.
                    int freed = _fontBytesCache.Count;
                    _fontBytesCache.Clear();
                    // Collecting, waiting for finalizers and collecting again lets objects
                    // released by finalizers be reclaimed before the single retry.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    ClientLog.Error("GetPathHelper.ReadFontBytesSafely",
                        "字体单块读取OOM，已清字体字节缓存(" + freed + "项)并强制GC后重试: " + fontPath, ex);
                    // Only one retry is made. Exceptions other than OutOfMemoryException, from
                    // either read, propagate to the caller's own catch.
                    return File.ReadAllBytes(fontPath);
                }
                catch (OutOfMemoryException ex2)
                {
                    ClientLog.Error("GetPathHelper.ReadFontBytesSafely",
                        "字体重试仍OOM，放弃该字体走替代字体链: " + fontPath, ex2);
                    return null; // 不向上冒泡 → GetTextPath1 的 IsValid 替代链兜底
                }
            }
        }

        private static byte[] TryFontPool(string fontFamily)
        {
            try
            {
                // This is the same key RegisterFontBytes writes, so registered bytes are returned
                // before the font pool is asked.
                string cacheKey = "pool:" + fontFamily;
                byte[] cached;
                if (_fontBytesCache.TryGetValue(cacheKey, out cached))
                    return cached;

                Stream stream = System.Windows.Media.FontPool.GetFontStream(fontFamily);
                if (stream != null)
                {
                    // The stream is read from its current position (or as a whole buffer when it
                    // is a MemoryStream) and is not disposed here.
                    byte[] data = ReadStreamToBytes(stream);
                    if (data != null && data.Length > 0)
                    {
                        // Only non-empty data is cached. A miss is not remembered, so the pool is
                        // queried again on the next call.
                        _fontBytesCache[cacheKey] = data;
                        return data;
                    }
                }
            }
            catch { }
            return null;
        }

        private static byte[] TryKnownFontFile(string fontFamily, FileInfo fontFile)
        {
            if (fontFile == null)
                return null;

            try
            {
                // The key combines the file's full path with the family, so one file requested
                // under two family names is read and cached twice.
                string cacheKey = "kf:" + fontFile.FullName + ":" + fontFamily;
                byte[] cached;
                if (_fontBytesCache.TryGetValue(cacheKey, out cached))
                    return cached;

                if (fontFile.Exists)
                {
                    // A null result (out of memory twice) or an empty file falls through to return
                    // null, and the caller moves on to the next source.
                    byte[] data = ReadFontBytesSafely(fontFile.FullName);
                    if (data != null && data.Length > 0)
                    {
                        _fontBytesCache[cacheKey] = data;
                        return data;
                    }
                }
            }
            catch { }
            return null;
        }

        private static byte[] TryResourceFonts(string fontFamily, string fontId)
        {
            string resPath = CustomerFontPath;
            try
            {
                // One entry per fontId/family pair, whichever of the three candidate files
                // supplied the bytes.
                string cacheKey = "f:" + (fontId ?? "") + ":" + fontFamily;
                byte[] cached;
                if (_fontBytesCache.TryGetValue(cacheKey, out cached))
                    return cached;

                // Priority is '<fontId>.ttf', then '<family>.ttf', then '<family>.otf', all in the
                // resource fonts folder. A file that exists but reads as null or empty falls
                // through to the next candidate.
                if (!string.IsNullOrEmpty(fontId))
                {
                    string baseFontId = fontId.Replace(".png", "").Replace(".jpg", "");
                    string fontIdPath = Path.Combine(resPath, baseFontId + ".ttf");
                    // Path.Combine runs before the plain-name check, so invalid path characters
                    // throw. The exception is logged in the catch below, and the remaining
                    // candidates are skipped.
                    if (IsPlainFileName(baseFontId) && File.Exists(fontIdPath))
                    {
                        byte[] fontIdBytes = ReadFontBytesSafely(fontIdPath);
                        if (fontIdBytes != null && fontIdBytes.Length > 0)
                        {
                            _fontBytesCache[cacheKey] = fontIdBytes;
                            return fontIdBytes;
                        }
                    }
                }

                string fontPath = Path.Combine(resPath, fontFamily + ".ttf");
                if (IsPlainFileName(fontFamily) && File.Exists(fontPath))
                {
                    byte[] bytes = ReadFontBytesSafely(fontPath);
                    if (bytes != null && bytes.Length > 0)
                    {
                        _fontBytesCache[cacheKey] = bytes;
                        return bytes;
                    }
                }

                string otfPath = Path.Combine(resPath, fontFamily + ".otf");
                if (IsPlainFileName(fontFamily) && File.Exists(otfPath))
                {
                    byte[] bytes = ReadFontBytesSafely(otfPath);
                    if (bytes != null && bytes.Length > 0)
                    {
                        _fontBytesCache[cacheKey] = bytes;
                        return bytes;
                    }
                }

            }
            catch (Exception ex)
            {
                ClientLog.Error("GetPathHelper.TryResourceFonts", "资源字体解析失败(fontFamily=" + fontFamily + ")", ex);
            }
            return null;
        }

        // C:\Windows\Fonts 中字族名对应的字体文件名
        private static readonly Dictionary<string, string> WindowsFontFileAliases =
            new Dictionary<string, string>
        {
            { "Segoe UI Emoji", "seguiemj" },
            { "Segoe UI Symbol", "seguisym" },
        };

        private static string WindowsFontsDir
        {
            get { return @"c:\windows\fonts"; }
        }

        // C:\Windows\Fonts 解析：emoji/符号 fallback 与替代转曲字体。
        private static byte[] TryWindowsFonts(string fontFamily)
        {
            try
            {
                // The key uses the requested family, not the file name it resolves to through the
                // alias table.
                string cacheKey = "win:" + fontFamily;
                byte[] cached;
                if (_fontBytesCache.TryGetValue(cacheKey, out cached))
                    return cached;

                string baseFileName;
                // A family without an alias is used directly as the file base name: family 'X'
                // tries 'X.ttf', then 'X.otf', then 'X.ttc'.
                if (!WindowsFontFileAliases.TryGetValue(fontFamily, out baseFileName))
                    baseFileName = fontFamily;

                string ttfPath = Path.Combine(WindowsFontsDir, baseFileName + ".ttf");
                if (File.Exists(ttfPath))
                {
                    // Read with File.ReadAllBytes directly, without the out-of-memory retry. Any
                    // failure is swallowed, and the method returns null.
                    byte[] b = File.ReadAllBytes(ttfPath);
                    _fontBytesCache[cacheKey] = b;
                    return b;
                }
                string otfPath = Path.Combine(WindowsFontsDir, baseFileName + ".otf");
                if (File.Exists(otfPath))
                {
                    byte[] b = File.ReadAllBytes(otfPath);
                    _fontBytesCache[cacheKey] = b;
                    return b;
                }
                string ttcPath = Path.Combine(WindowsFontsDir, baseFileName + ".ttc");
                if (File.Exists(ttcPath))
                {
                    byte[] b = File.ReadAllBytes(ttcPath);
                    _fontBytesCache[cacheKey] = b;
                    return b;
                }
            }
            catch { }
            return null;
        }

        private static bool ContainsCJK(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (char ch in text)
            {
                // Compares UTF-16 code units against three ranges: U+2E80–U+9FFF (CJK radicals,
                // punctuation, kana, unified ideographs), U+F900–U+FAFF (compatibility ideographs)
                // and U+FF00–U+FFEF (halfwidth and fullwidth forms). Characters outside the BMP
                // arrive as surrogates and never match.
                if ((ch >= 0x2E80 && ch <= 0x9FFF) || (ch >= 0xF900 && ch <= 0xFAFF) || (ch >= 0xFF00 && ch <= 0xFFEF))
                    return true;
            }
            return false;
        }

        // 主字体（用户所选）不可转路径时的替代转曲字体：
        //   含 CJK → SimHei 优先；否则 Arial 优先；其后 Segoe UI Emoji、Segoe UI Symbol。
        private static TrueTypeGlyphParser ResolveSubstituteParser(string text, double fontSize, double baseLineOffset, bool isBold, bool isItalic, bool isUnderLine, double outline, string oldfamily)
        {
            // The order is tried only when the requested family failed entirely. Text that is only
            // emoji has no CJK code units, so the Latin family is tried first, then the CJK one,
            // and the emoji family only if both fail.
            string[] orders = ContainsCJK(text)
                ? new[] { "SimHei", "Arial", "Segoe UI Emoji", "Segoe UI Symbol" }
                : new[] { "Arial", "SimHei", "Segoe UI Emoji", "Segoe UI Symbol" };

            foreach (string f in orders)
            {
                // A null fontId limits the resource-folder lookup to '<family>.ttf' and
                // '<family>.otf'.
                TrueTypeGlyphParser p = ResolveParser(f, null, fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);
                if (p != null)
                {
                    // Logged at error level even though a substitute was found. The log records
                    // the text, the requested family and the family used.
                    ClientLog.Error("GetPathHelper.ResolveSubstituteParser", "转曲主字体不可用，已用替代字体转曲：" + text + " " + oldfamily + " to " + f, null);
                    return p;
                }
            }
            return null;
        }

        // 解析指定家族名：按优先级尝试 FontPool -> 资源字体 -> Windows Fonts
        private static TrueTypeGlyphParser ResolveParser(string fontFamily, string fontId, double fontSize, double baseLineOffset, bool isBold, bool isItalic, bool isUnderLine, double outline)
        {
            // Each step builds a complete parser, so bytes that exist but fail ParseTables fall
            // through to the next source. CreateForMetrics instead stops at the first bytes it
            // finds.
            TrueTypeGlyphParser parser = TryCreateParser(TryFontPool(fontFamily), fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);
            if (parser == null)
                parser = TryCreateParser(TryResourceFonts(fontFamily, fontId), fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);
            if (parser == null)
                parser = TryCreateParser(TryWindowsFonts(fontFamily), fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);
            return parser;
        }

        // 仅用给定字节创建解析器（解析失败返回 null，不再向下回退默认字体）
        private static TrueTypeGlyphParser TryCreateParser(byte[] fontBytes, double fontSize, double baseLineOffset, bool isBold, bool isItalic, bool isUnderLine, double outline)
        {
            if (fontBytes == null)
                return null;

            // The parser keeps a reference to the cached array rather than a copy, so cached font
            // bytes must never be modified.
            TrueTypeGlyphParser p = new TrueTypeGlyphParser(fontBytes, fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);
            return p.IsValid ? p : null;
        }

        // 为主解析器配 fallback 字体（仅主字体缺失字形的字符会用到 fallback）
        private static void AttachFallbackParsers(TrueTypeGlyphParser primary, string fontFamily, string text, double fontSize, double baseLineOffset, bool isBold, bool isItalic, bool isUnderLine, double outline)
        {
            // The scan stops at the first character the primary lacks. If the primary covers every
            // character, no fallback parser is built at all.
            bool missing = false;
            foreach (char c in text)
            {
                // Line breaks are skipped because they are split off before anything is drawn.
                if (c == '\n' || c == '\r') continue;
                if (!primary.HasGlyph(c))
                {
                    missing = true;
                    break;
                }
            }
            if (!missing) return;

            // 按主字族决定 fallback 顺序（跳过主字族自身）
            string[] orders;
            // Every family in the list that resolves is kept, in order, so a missing character is
            // drawn by the earliest fallback that has it.
            if (fontFamily == "SimHei") orders = new[] { "Arial", "Segoe UI Emoji", "Segoe UI Symbol" };
            else if (fontFamily == "Arial") orders = new[] { "SimHei", "Segoe UI Emoji", "Segoe UI Symbol" };
            else if (fontFamily == "Segoe UI Emoji") orders = new[] { "SimHei", "Arial", "Segoe UI Symbol" };
            else orders = new[] { "SimHei", "Arial", "Segoe UI Emoji", "Segoe UI Symbol" };

            List<TrueTypeGlyphParser> fallbacks = new List<TrueTypeGlyphParser>();
            foreach (string family in orders)
            {
                // This also guards the generic list, so a primary family that appears there is not
                // attached as its own fallback.
                if (family == fontFamily) continue;
                // Fallbacks get the same size and style flags, so their scale, synthetic bold and
                // italic shear are derived from their own head table.
                TrueTypeGlyphParser fb = ResolveParser(family, null, fontSize, baseLineOffset, isBold, isItalic, isUnderLine, outline);
                if (fb != null)
                    fallbacks.Add(fb);
            }
            if (fallbacks.Count > 0)
                primary.SetFallbacks(fallbacks);
        }

        internal static byte[] ReadStreamToBytes(Stream stream)
        {
            if (stream == null)
                return null;

            // MemoryStream.ToArray returns the whole contents regardless of Position, while the
            // CopyTo branch copies only from the current position onward.
            MemoryStream ms = stream as MemoryStream;
            if (ms != null)
                return ms.ToArray();

            using (MemoryStream temp = new MemoryStream())
            {
                stream.CopyTo(temp);
                return temp.ToArray();
            }
        }

        /// <summary>
        /// Reads the sfnt table directory of one font buffer at construction, keeping table offsets
        /// and lookup arrays. It then serves glyph lookups, advance widths, ink metrics and path
        /// output at one fixed size and style. Check IsValid first: on an invalid parser the path
        /// builders return an empty string and the metric methods return zero or false. Contours,
        /// bounding boxes and bold polygons are cached per glyph index for the parser's lifetime.
        /// </summary>
        internal class TrueTypeGlyphParser
        {
            /// <summary>
            /// The whole font file. Every table offset below is an absolute index into it.
            /// </summary>
            private byte[] _data;
            private int _unitsPerEm;
            private double _fontSize;
            private double _baseLineOffset;
            /// <summary>
            /// Pixels per font unit, fontSize / unitsPerEm: 40 / 1000 gives 0.04.
            /// </summary>
            private double _scale;

            /// <summary>
            /// Absolute byte offsets taken from the table directory. Zero means the table was not
            /// found.
            /// </summary>
            private int _headOffset;
            private int _cmapOffset;
            private int _hheaOffset;
            private int _hmtxOffset;
            private int _maxpOffset;
            private int _locaOffset;
            private int _glyfOffset;
            /// <summary>
            /// 0 means short loca entries, which store offsets halved. Any other value means 32-bit
            /// entries.
            /// </summary>
            private int _indexToLocFormat;
            private int _numHMetrics;
            private int _numGlyphs;
            /// <summary>
            /// One advance per glyph in font units. Glyphs past numberOfHMetrics repeat the last
            /// listed advance.
            /// </summary>
            private int[] _advanceWidths;
            /// <summary>
            /// numGlyphs + 1 offsets relative to the start of glyf. Glyph i spans entries i to i+1,
            /// and equal values mean the glyph is empty.
            /// </summary>
            private uint[] _glyphOffsets;
            /// <summary>
            /// Arrays from the cmap format 4 subtable, one entry per segment. They stay null when
            /// no (3,1) format 4 subtable exists, and then every lookup returns glyph 0.
            /// </summary>
            private int _segCountX2;
            private ushort[] _endCount;
            private ushort[] _startCount;
            private short[] _idDelta;
            private ushort[] _idRangeOffs;
            private ushort[] _glyphIdArray;
            private int _cmapGlyphCount;
            private int _postOffset;

            private double _italicAngle;
            private short _underlinePosition;
            private short _underlineThickness;

            /// <summary>
            /// Taken from the head macStyle bits. When set, synthetic bold or italic is skipped
            /// even if it was requested.
            /// </summary>
            private bool _isFontBold;
            private bool _isFontItalic;

            // name 表（取字体文件中的真实名称）
            private int _nameOffset;
            private string _postScriptName;   // nameID 6
            private string _familyName;       // nameID 1
            private string _fullName;         // nameID 4（非简体中文记录中得分最高者）
            private string _fullNameZh;        // nameID 4 - 简体中文区域(0x0804)版本

            private bool _isBold;
            private bool _isItalic;
            private bool _isUnderLine;
            private double _outline;
            /// <summary>
            /// Horizontal shift per font unit of height for synthetic italic, and 0 when no shear
            /// applies.
            /// </summary>
            private double _shearFactor;
            /// <summary>
            /// Applied to advance widths only. It becomes 1.02 under synthetic bold and does not
            /// scale glyph outlines.
            /// </summary>
            private double _stretchX = 1.0;
            /// <summary>
            /// Offset per side in font units for synthetic bold. Zero disables the bold polygon
            /// path.
            /// </summary>
            private double _boldOffsetUnits;

            // fallback 字体（仅主字体缺失字形时使用）
            private List<TrueTypeGlyphParser> _fallbacks;

            // 粗体：缓存外偏移后的多边形轮廓（字体单位，未做 Y 翻转）
            private Dictionary<int, List<List<GlyphPoint>>> _boldPolyCache = new Dictionary<int, List<List<GlyphPoint>>>();
            /// <summary>
            /// Null results are cached too, marking glyphs that are empty or could not be read.
            /// </summary>
            private Dictionary<int, short[]> _bboxCache = new Dictionary<int, short[]>();

            /// <summary>
            /// Null and empty results are cached. Compound glyphs fill this cache with their
            /// components' contours as they recurse.
            /// </summary>
            private Dictionary<int, List<Contour>> _glyphCache = new Dictionary<int, List<Contour>>();
            private bool _isValid;
            private bool _hasOutline;

            // hhea 的 Ascender（unitsPerEm 单位）
            private short _ascender;

            public TrueTypeGlyphParser(byte[] fontData, double fontSize, double baseLineOffset, bool isBold, bool isItalic, bool isUnderLine, double outline)
            {
                _data = fontData;
                _fontSize = fontSize;
                _baseLineOffset = baseLineOffset;
                _isBold = isBold;
                _isItalic = isItalic;
                _isUnderLine = isUnderLine;
                _outline = outline;

                // On parse failure the constructor returns early, leaving _isValid false and
                // _scale at 0.
                if (!ParseTables())
                    return;

                // Always positive here, because ReadHeadTable rejects a zero unitsPerEm.
                _scale = fontSize / _unitsPerEm;

                // A zero or positive underline position is replaced by a point below the baseline:
                // unitsPerEm 1000 gives −100 and unitsPerEm 2048 gives −204 (integer division).
                if (_underlinePosition >= 0)
                    _underlinePosition = (short)(-Math.Max(50, _unitsPerEm / 10));

                // A non-positive thickness becomes max(25, unitsPerEm / 20): 1000 gives 50 and
                // 2048 gives 102.
                if (_underlineThickness <= 0)
                    _underlineThickness = (short)Math.Max(25, _unitsPerEm / 20);

                // Example at fontSize 40 and unitsPerEm 1000: weightPx 1.0 and scale 0.04 give an
                // offset of 0.5 / 0.04 = 12.5 font units per side. Below fontSize 10 the 0.25 px
                // floor applies.
                if (_isBold && !_isFontBold)
                {
                    _stretchX = 1.02;
                    double weightPx = _fontSize * 0.025;
                    if (weightPx < 0.25) weightPx = 0.25;
                    // 每侧外偏移 = 加粗宽度的一半（换算为字体单位）
                    _boldOffsetUnits = weightPx / 2.0 / _scale;
                }

                if (_isItalic && !_isFontItalic)
                {
                    // A font-supplied angle is negated, because post stores right-leaning angles
                    // as negative. Otherwise 18° is used: tan(18°) ≈ 0.325, so a point 700 units
                    // high shifts about 227 units right.
                    double italicAngle = _italicAngle != 0 ? -_italicAngle : 18;
                    _shearFactor = Math.Tan(italicAngle * Math.PI / 180);
                }

                _isValid = true;
            }

            public bool IsValid
            {
                get { return _isValid; }
            }

            public void SetFallbacks(List<TrueTypeGlyphParser> fallbacks)
            {
                _fallbacks = fallbacks;
            }

            public bool HasGlyph(char c)
            {
                // Glyph 0 is the missing-glyph slot, so only a positive index counts. Only this
                // parser's cmap is checked, not its fallbacks.
                return CharCodeToGlyphIndex(c) > 0;
            }

            /// <summary>一行墨水边界（按字形边界盒，均 ×400）：inkL400/inkR400 为墨水左右边界，
            /// inkAsc400 为基线以上最大墨水高，inkDesc400 为基线以下最大墨水深（向下为正）。
            /// 每字符前进后再加 trackingPer1000/1000 em。有墨水时返回 true。</summary>
            internal bool LineMetrics400(string text, double trackingPer1000,
                out double inkL400, out double inkR400, out double inkAsc400, out double inkDesc400)
            {
                // x runs in em units. Each character advances by its own advance plus tracking,
                // and spaces and unmapped characters add no ink. Example at unitsPerEm 1000: a
                // 500-wide glyph with box x 50..450, y −10..700 gives inkL 20, inkR 180, inkAsc
                // 280 and inkDesc 4. With tracking 100 the next glyph starts at x 0.6 em.
                inkL400 = 0; inkR400 = 0; inkAsc400 = 0; inkDesc400 = 0;
                if (!_isValid || string.IsNullOrEmpty(text)) return false;
                double upm = _unitsPerEm; double x = 0;
                bool any = false;
                foreach (char ch in text)
                {
                    int gi = CharCodeToGlyphIndex(ch);
                    // An unmapped character counts as half an em wide here, whereas
                    // GetAdvanceWidth uses glyph 0's advance.
                    double adv = (gi > 0 && gi < _advanceWidths.Length) ? (_advanceWidths[gi] / upm) : 0.5;
                    if (ch != ' ' && gi > 0)
                    {
                        short[] bb = GlyphBBox(gi);
                        if (bb != null)
                        {
                            double l = (x + bb[0] / upm) * 400.0, r = (x + bb[2] / upm) * 400.0;
                            double top = bb[3] / upm * 400.0;        // 墨水顶
                            double bot = -bb[1] / upm * 400.0;       // 墨水底深度（向下为正）
                            if (!any || l < inkL400) inkL400 = l;
                            if (!any || r > inkR400) inkR400 = r;
                            // Ascent and descent start at 0 and only grow, so a line whose ink
                            // stays above the baseline reports inkDesc400 as 0.
                            if (top > inkAsc400) inkAsc400 = top;
                            if (bot > inkDesc400) inkDesc400 = bot;
                            any = true;
                        }
                    }
                    x += adv + trackingPer1000 / 1000.0;
                }
                return any;
            }

            /// <summary>
            /// 拆分「墨水整体宽」与「前进宽」（均 ×400）：
            ///   inkW400 = 墨水整体宽（最左墨水 ... 最右墨水），
            ///   advMid400 = 首个与末个有墨水字符起点之间的前进跨度，
            ///   edgeInk400 = max(inkW400 - advMid400, 0)。
            /// inkAsc400 / inkDesc400 同 LineMetrics400。有墨水时返回 true。
            /// </summary>
            internal bool LineMetricsSplit400(string text, double trackingPer1000,
                out double inkW400, out double advMid400, out double edgeInk400,
                out double inkAsc400, out double inkDesc400)
            {
                // Uses the same per-character walk as LineMetrics400 but keeps ink extents in em
                // units and remembers pen positions, converting to ×400 only at the end.
                inkW400 = 0; advMid400 = 0; edgeInk400 = 0; inkAsc400 = 0; inkDesc400 = 0;
                if (!_isValid || string.IsNullOrEmpty(text)) return false;
                double upm = _unitsPerEm; double x = 0;
                double minInk = 0, maxInk = 0, firstAdvK = -1, lastAdvK = 0;
                bool any = false;
                foreach (char ch in text)
                {
                    int gi = CharCodeToGlyphIndex(ch);
                    double adv = (gi > 0 && gi < _advanceWidths.Length) ? (_advanceWidths[gi] / upm) : 0.5;
                    if (ch != ' ' && gi > 0)
                    {
                        short[] bb = GlyphBBox(gi);
                        if (bb != null)
                        {
                            double l = x + bb[0] / upm, r = x + bb[2] / upm;
                            if (!any || l < minInk) minInk = l;
                            if (!any || r > maxInk) maxInk = r;
                            // firstAdvK is set once, at the first inked character. lastAdvK is
                            // overwritten at every inked character, so it ends at the last one.
                            if (!any) firstAdvK = x;
                            lastAdvK = x;
                            double top = bb[3] / upm * 400.0;   // 墨水顶
                            double bot = -bb[1] / upm * 400.0;  // 墨水底深度（向下为正）
                            if (top > inkAsc400) inkAsc400 = top;
                            if (bot > inkDesc400) inkDesc400 = bot;
                            any = true;
                        }
                    }
                    x += adv + trackingPer1000 / 1000.0;
                }
                if (!any) return false;
                inkW400 = (maxInk - minInk) * 400.0;
                advMid400 = (lastAdvK - firstAdvK) * 400.0;
                // Example in em: first glyph at x 0 with ink 0.05..0.45, last glyph at x 0.6 with
                // ink 0.65..1.05 → inkW 400, advMid 240, edgeInk 160. A single inked character
                // gives advMid 0 and edgeInk equal to its ink width.
                edgeInk400 = Math.Max(inkW400 - advMid400, 0.0);
                return true;
            }

            internal double AdvanceWidth400(string text, double trackingPer1000)
            {
                // Tracking is added after every character, the last included: 'ab' with 0.5 em
                // advances and tracking 100 gives (0.6 + 0.6) × 400 = 480.
                if (!_isValid || string.IsNullOrEmpty(text)) return 0;
                double adv = 0;
                double upm = _unitsPerEm;
                foreach (char ch in text)
                {
                    int gi = CharCodeToGlyphIndex(ch);
                    double glyphAdv = (gi > 0 && gi < _advanceWidths.Length) ? (_advanceWidths[gi] / upm) : 0.5;
                    adv += glyphAdv + trackingPer1000 / 1000.0;
                }
                return adv * 400.0;
            }

            /// <summary>字形墨水边界盒（字体单位，Y 向上）。失败/空字形返回 null。</summary>
            private short[] GlyphBBox(int gi)
            {
                short[] cached;
                // Results, null ones included, are cached per glyph index.
                if (_bboxCache.TryGetValue(gi, out cached)) return cached;
                short[] bb = null;
                try
                {
                    if (gi < 0 || gi >= _numGlyphs) { bb = null; }
                    else
                    {
                        int os = (int)_glyphOffsets[gi], oe = (int)_glyphOffsets[gi + 1];
                        // Equal offsets mean an empty glyph such as a space. The length test keeps
                        // the 10-byte glyph header inside the buffer.
                        if (os >= oe || _glyfOffset + os + 10 > _data.Length) { bb = null; }
                        else
                        {
                            // Reads xMin, yMin, xMax, yMax in that order, so bb[1] is the lowest
                            // ink, negative below the baseline, and bb[3] the highest.
                            int p = _glyfOffset + os + 2; // 跳过 numberOfContours
                            bb = new short[4] { ReadS16(_data[p], _data[p + 1]), ReadS16(_data[p + 2], _data[p + 3]),
                                                ReadS16(_data[p + 4], _data[p + 5]), ReadS16(_data[p + 6], _data[p + 7]) };
                        }
                    }
                }
                catch { bb = null; }
                _bboxCache[gi] = bb;
                return bb;
            }

            private static short ReadS16(byte hi, byte lo)
            {
                // Big-endian. The short cast restores the sign, so bytes 0xFF, 0xF6 give −10.
                return (short)((hi << 8) | lo);
            }

            /// <summary>返回拥有该字符字形的解析器（主字体优先，否则第一个拥有该字形的 fallback），都没有则 null。</summary>
            private TrueTypeGlyphParser FindGlyphOwner(char c)
            {
                // The primary always wins when it has the glyph. Among fallbacks, list order
                // decides.
                if (HasGlyph(c)) return this;
                if (_fallbacks != null)
                {
                    foreach (TrueTypeGlyphParser fb in _fallbacks)
                    {
                        if (fb.HasGlyph(c))
                            return fb;
                    }
                }
                return null;
            }

            private bool ParseTables()
            {
                try
                {
                    int pos = 0;
                    // Only the two standard sfnt version tags are accepted, for TrueType outlines
                    // and CFF-based OpenType. Font collections and other wrappers fail here.
                    uint sfntTag = ReadUInt32(ref pos);
                    if (sfntTag != 0x00010000 && sfntTag != 0x4F54544F)
                        return false;

                    int numTables = ReadUInt16(ref pos);
                    // A table count of zero or above 100 is treated as unusable.
                    if (numTables <= 0 || numTables > 100)
                        return false;

                    // Skips searchRange, entrySelector and rangeShift. Each table record that
                    // follows is 16 bytes: tag, checksum, offset and length.
                    pos += 6;

                    for (int i = 0; i < numTables; i++)
                    {
                        string tag = ReadTag(ref pos);
                        // Checksum and length are read only to advance past them.
                        uint checkSum = ReadUInt32(ref pos);
                        uint offset = ReadUInt32(ref pos);
                        uint length = ReadUInt32(ref pos);

                        switch (tag)
                        {
                            case "head":
                                _headOffset = (int)offset;
                                break;
                            case "cmap":
                                _cmapOffset = (int)offset;
                                break;
                            case "hhea":
                                _hheaOffset = (int)offset;
                                break;
                            case "hmtx":
                                _hmtxOffset = (int)offset;
                                break;
                            case "maxp":
                                _maxpOffset = (int)offset;
                                break;
                            case "loca":
                                _locaOffset = (int)offset;
                                break;
                            case "glyf":
                                _glyfOffset = (int)offset;
                                break;
                            case "post":
                                _postOffset = (int)offset;
                                break;
                            case "name":
                                _nameOffset = (int)offset;
                                break;
                        }
                    }

                    // Only head and maxp are required here. hhea and cmap are enforced by their
                    // own readers, while hmtx, name, loca and glyf are optional.
                    if (_headOffset == 0 || _maxpOffset == 0)
                        return false;

                    // The order matters: head supplies unitsPerEm and the loca format, and maxp
                    // supplies numGlyphs. hmtx and loca size their arrays from numGlyphs, so they
                    // run after maxp.
                    if (!ReadHeadTable())
                        return false;

                    if (!ReadHheaTable())
                        return false;

                    if (!ReadMaxpTable())
                        return false;

                    ReadHmtxTable();
                    ReadNameTable();

                    // CFF-based fonts have no loca or glyf, so they parse and give advances but
                    // draw no outlines and report no ink.
                    _hasOutline = (_locaOffset != 0 && _glyfOffset != 0 && ReadLocaTable());

                    // A missing cmap fails. A cmap without a (3,1) format 4 subtable still
                    // succeeds but maps every character to glyph 0.
                    if (!ReadCmapTable())
                        return false;

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            private bool ReadHeadTable()
            {
                if (_headOffset == 0) return false;

                // unitsPerEm sits 18 bytes into head, macStyle at 44 and indexToLocFormat at 50.
                int pos = _headOffset + 18;
                _unitsPerEm = ReadUInt16(ref pos);
                if (_unitsPerEm <= 0) return false;

                pos = _headOffset + 44;
                ushort macStyle = ReadUInt16(ref pos);
                // Bit 0 of macStyle marks bold and bit 1 italic. Either one suppresses the
                // matching synthetic style in the constructor.
                _isFontBold = (macStyle & 0x0001) != 0;
                _isFontItalic = (macStyle & 0x0002) != 0;

                pos = _headOffset + 50;
                _indexToLocFormat = ReadInt16(ref pos);

                return true;
            }

            private bool ReadHheaTable()
            {
                if (_hheaOffset == 0) return false;

                int pos = _hheaOffset + 4;
                // Ascender is at hhea + 4 and numberOfHMetrics at + 34. Zero metrics makes the
                // whole font invalid.
                _ascender = ReadInt16(ref pos);

                pos = _hheaOffset + 34;
                _numHMetrics = ReadUInt16(ref pos);
                return _numHMetrics > 0;
            }

            // hhea Ascender ×400/unitsPerEm；无效时回退 343.75。
            internal double Ascender400
            {
                // Ascender 880 at unitsPerEm 1000 gives 352. A non-positive ascender or an invalid
                // parser returns the fixed fallback.
                get { return (_isValid && _unitsPerEm > 0 && _ascender > 0) ? (_ascender * 400.0 / _unitsPerEm) : 343.75; }
            }

            private bool ReadMaxpTable()
            {
                if (_maxpOffset == 0) return false;

                int pos = _maxpOffset + 4;
                // numGlyphs is at maxp + 4. Zero and 65535 are rejected.
                _numGlyphs = ReadUInt16(ref pos);
                return _numGlyphs > 0 && _numGlyphs < 65535;
            }

            private bool ReadLocaTable()
            {
                if (_locaOffset == 0) return false;

                int pos = _locaOffset;
                _glyphOffsets = new uint[_numGlyphs + 1];

                // The short format stores offset / 2, so entry 0x0040 means 128 bytes from the
                // start of glyf.
                if (_indexToLocFormat == 0)
                {
                    for (int i = 0; i <= _numGlyphs; i++)
                        _glyphOffsets[i] = (uint)(ReadUInt16(ref pos) * 2);
                }
                else
                {
                    for (int i = 0; i <= _numGlyphs; i++)
                        _glyphOffsets[i] = ReadUInt32(ref pos);
                }

                return true;
            }

            private bool ReadHmtxTable()
            {
                if (_hmtxOffset == 0) return false;

                // Each hmtx entry is 4 bytes, an advance then a left side bearing. Only the
                // advance is kept, and the bearing is skipped.
                int pos = _hmtxOffset;
                _advanceWidths = new int[_numGlyphs];

                for (int i = 0; i < _numHMetrics; i++)
                {
                    _advanceWidths[i] = ReadUInt16(ref pos);
                    pos += 2;
                }

                // Glyphs past numberOfHMetrics share the last listed advance, which the format
                // allows to save space.
                if (_numHMetrics < _numGlyphs)
                {
                    int lastAw = _advanceWidths[_numHMetrics - 1];
                    for (int i = _numHMetrics; i < _numGlyphs; i++)
                        _advanceWidths[i] = lastAw;
                }

                return true;
            }

            private bool ReadCmapTable()
            {
                if (_cmapOffset == 0) return false;

                // Walks the 8-byte encoding records and uses the first Windows Unicode BMP (3,1)
                // record whose subtable is format 4. Other platforms and formats are ignored.
                int pos = _cmapOffset;
                ReadUInt16(ref pos); // version
                int numTables = ReadUInt16(ref pos);

                for (int i = 0; i < numTables; i++)
                {
                    int recordStart = pos;
                    int platformID = ReadUInt16(ref pos);
                    int encodingID = ReadUInt16(ref pos);
                    int subtableOffset = (int)ReadUInt32(ref pos);

                    if (platformID == 3 && encodingID == 1)
                    {
                        pos = _cmapOffset + subtableOffset;
                        int format = ReadUInt16(ref pos);
                        if (format == 4)
                        {
                            ReadCmapFormat4(pos);
                            return true;
                        }
                    }

                    // Jumps to the next record, because reading the format moved pos into the
                    // subtable.
                    pos = recordStart + 8;
                }

                return true;
            }

            private void ReadCmapFormat4(int startPos)
            {
                // startPos points just past the format field, so the read steps back 2 bytes to
                // re-read the subtable header from its start.
                int pos = startPos - 2;
                ReadUInt16(ref pos); // format
                int length = ReadUInt16(ref pos);
                ReadUInt16(ref pos); // language
                _segCountX2 = ReadUInt16(ref pos);
                int segCount = _segCountX2 / 2;

                pos += 6; // skip searchRange, entrySelector, rangeShift

                _endCount = new ushort[segCount];
                for (int i = 0; i < segCount; i++)
                    _endCount[i] = ReadUInt16(ref pos);

                ReadUInt16(ref pos); // reservedPad

                _startCount = new ushort[segCount];
                for (int i = 0; i < segCount; i++)
                    _startCount[i] = ReadUInt16(ref pos);

                _idDelta = new short[segCount];
                for (int i = 0; i < segCount; i++)
                    _idDelta[i] = ReadInt16(ref pos);

                _idRangeOffs = new ushort[segCount];
                for (int i = 0; i < segCount; i++)
                    _idRangeOffs[i] = ReadUInt16(ref pos);

                // The header is 14 bytes, plus 2 for reservedPad, plus four arrays of 2 × segCount
                // bytes each; whatever remains is glyphIdArray. Example: length 64 and segCount 4
                // give (64 − 48) / 2 = 8 entries.
                _cmapGlyphCount = (length - (16 + 8 * segCount)) / 2;
                if (_cmapGlyphCount > 0)
                {
                    _glyphIdArray = new ushort[_cmapGlyphCount];
                    for (int i = 0; i < _cmapGlyphCount; i++)
                        _glyphIdArray[i] = ReadUInt16(ref pos);
                }
            }

            private bool ReadPostTable()
            {
                _italicAngle = 0;
                _underlinePosition = -100;
                _underlineThickness = 50;

                if (_postOffset == 0)
                    return true;

                try
                {
                    int pos = _postOffset + 4;
                    int angleFixed = ReadInt32(ref pos);
                    _italicAngle = angleFixed / 65536.0;
                    _underlinePosition = ReadInt16(ref pos);
                    _underlineThickness = ReadInt16(ref pos);
                }
                catch { }

                return true;
            }

            /// <summary>读取 OpenType name 表，提取 PostScript(nameID 6) / Family(nameID 1) / Full(nameID 4) 名称。
            /// 同类记录按平台打分取优（Windows(3,0/1) 最高）；PostScript 名仅接受 ASCII。
            /// 简体中文(3,0x0804) 的 Full 名单独存入 _fullNameZh。</summary>
            private void ReadNameTable()
            {
                if (_nameOffset == 0) return;
                try
                {
                    int pos = _nameOffset;
                    ReadUInt16(ref pos); // version
                    int count = ReadUInt16(ref pos);
                    // stringOffset is relative to the start of the name table, and each record's
                    // own offset is added to it.
                    int strPtr = _nameOffset + ReadUInt16(ref pos);
                    int psScore = -1, famScore = -1, fullScore = -1;
                    for (int i = 0; i < count; i++)
                    {
                        int pid = ReadUInt16(ref pos);
                        int enc = ReadUInt16(ref pos);
                        int lang = ReadUInt16(ref pos);
                        int nid = ReadUInt16(ref pos);
                        int len = ReadUInt16(ref pos);
                        int off = ReadUInt16(ref pos);
                        // Empty strings and strings longer than 200 bytes are skipped.
                        if (len <= 0 || len > 200) continue;
                        int score;
                        // Scores: Windows Unicode (encoding 0 or 1) 4, other Windows 3, Macintosh
                        // 2, anything else 1. Replacing needs a strictly higher score, so among
                        // equal scores the first record that decodes wins.
                        if (pid == 3) score = (enc == 1 || enc == 0) ? 4 : 3;
                        else if (pid == 1) score = 2;
                        else score = 1;

                        if (nid == 6)
                        {
                            if (score > psScore)
                            {
                                string s = DecodeNameRecord(strPtr + off, len, pid, true);
                                if (s != null) { _postScriptName = s; psScore = score; }
                            }
                        }
                        else if (nid == 1)
                        {
                            if (score > famScore)
                            {
                                string s = DecodeNameRecord(strPtr + off, len, pid, false);
                                if (s != null) { _familyName = s; famScore = score; }
                            }
                        }
                        else if (nid == 4)
                        {
                            // A Windows record with language 0x0804 goes only to _fullNameZh,
                            // where the first one is kept. It never sets _fullName or changes
                            // fullScore.
                            bool isZh = pid == 3 && (lang & 0xFFFF) == 0x0804;
                            if (isZh || score > fullScore)
                            {
                                string s = DecodeNameRecord(strPtr + off, len, pid, false);
                                if (s != null)
                                {
                                    if (isZh) { if (_fullNameZh == null) _fullNameZh = s; }
                                    else { _fullName = s; fullScore = score; }
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // strictAscii=true（PostScript 名）：仅接受全 ASCII(<0x7F)，否则拒收
            private string DecodeNameRecord(int sp, int length, int platformID, bool strictAscii)
            {
                StringBuilder sb = new StringBuilder(length);
                // Windows records are big-endian UTF-16 and must have an even length. Other
                // platforms are read byte by byte, and every byte must be printable ASCII.
                if (platformID == 3)
                {
                    if ((length & 1) != 0) return null;
                    for (int i = 0; i < length; i += 2)
                    {
                        char c = (char)((_data[sp + i] << 8) | _data[sp + i + 1]);
                        // One control character rejects the whole record, so truncated or non-text
                        // data gives null.
                        if (c < 0x20) return null;
                        if (strictAscii && c >= 0x7F) return null;
                        sb.Append(c);
                    }
                }
                else
                {
                    for (int i = 0; i < length; i++)
                    {
                        byte b = _data[sp + i];
                        if (b < 0x20 || b >= 0x7F) return null;
                        sb.Append((char)b);
                    }
                }
                if (sb.Length <= 0) return null;
                return sb.ToString();
            }

            internal string PostScriptName { get { return _postScriptName; } }
            internal string FamilyName { get { return _familyName; } }
            internal string FullName { get { return _fullName; } }
            /// <summary>
            /// Prefers the Chinese full name when one was found, otherwise the best-scored full
            /// name. Either may be null.
            /// </summary>
            internal string PreferredFullName { get { return _fullNameZh ?? _fullName; } }

            public string BuildFullTextPath(string text, double lineHeight, int textAlign)
            {
                if (!_isValid) return "";

                string[] lines = text.Split('\n');
                // lineHeight is per 400 of font size: lineHeight 480 at fontSize 40 gives 48 px
                // between baselines.
                double lineHeightPx = _fontSize * lineHeight / 400.0;
                bool multiLine = text.Contains("\n");

                List<double> lineWidths = new List<double>();
                foreach (string line in lines)
                {
                    double w = 0;
                    foreach (char c in line)
                        w += GetAdvanceWidth(c);
                    lineWidths.Add(w);
                }

                double maxLineWidth = lineWidths.Count > 0 ? Max(lineWidths) : 0;
                StringBuilder sb = new StringBuilder();
                // In path markup 'F1' selects the nonzero fill rule, so overlapping contours stay
                // filled instead of cancelling out.
                sb.Append("F1");

                for (int li = 0; li < lines.Length; li++)
                {
                    string line = lines[li];
                    double startX = 0;
                    // Alignment applies only to multi-line text: textAlign 0 centres, 2
                    // right-aligns, any other value keeps left. Example: widths 100 and 60 put the
                    // second line at 20 when centred and 40 when right-aligned.
                    if (multiLine)
                    {
                        if (textAlign == 0)
                            startX = (maxLineWidth - lineWidths[li]) / 2;
                        else if (textAlign == 2)
                            startX = (maxLineWidth - lineWidths[li]);
                    }

                    // Line n sits at n × lineHeightPx. EmitContour adds _baseLineOffset to every
                    // glyph point.
                    double lineY = lineHeightPx * li;
                    double cursorX = startX;

                    foreach (char c in line)
                    {
                        if (_outline != 0)
                            AppendWidenedGlyphPath(sb, c, cursorX, lineY);
                        else
                            AppendGlyphPath(sb, c, cursorX, lineY);
                        cursorX += GetAdvanceWidth(c);
                    }

                    // The underline spans the line's full advance width, including any leading or
                    // trailing spaces.
                    if (_isUnderLine && line.Length > 0)
                        AppendUnderline(sb, startX, startX + lineWidths[li], lineY);
                }

                return sb.ToString();
            }

            public string BuildCharByCharPath(string[] lines, double charSpacingPx, double lineHeight, int textAlign)
            {
                if (!_isValid) return "";

                double lineHeightPx = _fontSize * lineHeight / 400.0;

                List<double> lineWidths = new List<double>();
                foreach (string line in lines)
                {
                    double w = 0;
                    foreach (char c in line)
                        w += GetAdvanceWidth(c);
                    // Spacing goes between characters only, so n characters get n − 1 gaps: 3
                    // characters of 20 px with 4 px spacing give 68 px.
                    w += Math.Max(0, line.Length - 1) * charSpacingPx;
                    lineWidths.Add(w);
                }

                double maxLineWidth = lineWidths.Count > 0 ? Max(lineWidths) : 0;
                StringBuilder sb = new StringBuilder();
                sb.Append("F1");

                for (int li = 0; li < lines.Length; li++)
                {
                    string line = lines[li];
                    double startX = 0;
                    // Same alignment rule as BuildFullTextPath, tested through the line count
                    // instead of a newline search.
                    if (textAlign == 0 && lines.Length > 1)
                        startX = (maxLineWidth - lineWidths[li]) / 2;
                    else if (textAlign == 2 && lines.Length > 1)
                        startX = (maxLineWidth - lineWidths[li]);

                    double lineY = lineHeightPx * li;
                    double cursorX = startX;

                    // 去掉尾部空格后的末字符索引：下划线止于此
                    int lastInk = -1;
                    string trimmed = line.TrimEnd(' ').TrimEnd('\u3000');
                    if (trimmed.Length > 0)
                        lastInk = trimmed.Length - 1;

                    int charIdx = 0;
                    foreach (char c in line)
                    {
                        if (_outline != 0)
                            AppendWidenedGlyphPath(sb, c, cursorX, lineY);
                        else
                            AppendGlyphPath(sb, c, cursorX, lineY);

                        // 下划线逐字符分段绘制
                        if (_isUnderLine && charIdx <= lastInk)
                        {
                            // Each inked character gets its own underline segment, from its pen
                            // position across its advance, plus the gap to the next character
                            // except after the last inked one. When the line ends in a space,
                            // every segment gets one more gap.
                            double segStart = cursorX;
                            double segEnd = cursorX + GetAdvanceWidth(c) + (charIdx < lastInk ? charSpacingPx : 0);
                            if (line.EndsWith(" ") || line.EndsWith("\u3000"))
                                segEnd += charSpacingPx;
                            AppendUnderline(sb, segStart, segEnd, lineY);
                        }

                        // Spacing is added after every character here, trailing spaces included,
                        // but lineWidths omits the gap after the last character, so alignment uses
                        // the narrower width.
                        cursorX += GetAdvanceWidth(c) + charSpacingPx;
                        charIdx++;
                    }
                }

                return sb.ToString();
            }

            private void AppendGlyphPath(StringBuilder sb, char c, double x, double y)
            {
                AppendGlyphPathAt(sb, c, x, y, true);
            }

            // applyBold=false 不做粗体外偏移
            private void AppendGlyphPathAt(StringBuilder sb, char c, double x, double y, bool applyBold)
            {
                // 主字体缺该字形时由拥有该字形的 fallback 解析器输出
                if (_fallbacks != null && _fallbacks.Count > 0)
                {
                    // The owning parser draws with its own scale, shear and bold offset. applyBold
                    // is passed through, so outline mode stays without bold offset in fallbacks
                    // too.
                    TrueTypeGlyphParser owner = FindGlyphOwner(c);
                    if (owner != null && !object.ReferenceEquals(owner, this))
                    {
                        owner.AppendGlyphPathAt(sb, c, x, y, applyBold);
                        return;
                    }
                }

                int gi = CharCodeToGlyphIndex(c);
                // An unmapped character draws nothing here, though GetAdvanceWidth still moves the
                // pen for it.
                if (gi <= 0)
                    return;

                // 粗体：输出外偏移后的多边形轮廓
                if (applyBold && _boldOffsetUnits > 0)
                {
                    List<List<GlyphPoint>> boldPolys = GetBoldPolylines(gi);
                    // An empty polygon list means the glyph had no usable ring, so the plain
                    // contour path below is tried instead.
                    if (boldPolys != null && boldPolys.Count > 0)
                    {
                        foreach (List<GlyphPoint> pts in boldPolys)
                            EmitContour(sb, pts, c, x, y);
                        return;
                    }
                }

                List<Contour> contours = GetGlyphContours(gi);
                if (contours == null || contours.Count == 0)
                    return;

                foreach (Contour contour in contours)
                {
                    // A contour with one point cannot form a shape and is skipped.
                    if (contour.Points.Count < 2)
                        continue;

                    List<GlyphPoint> pts = NormalizeContour(contour.Points);
                    EmitContour(sb, pts, c, x, y);
                }
            }

            // 取字形轮廓摊平为多边形，按嵌套深度奇偶判定外/内环后做法线偏移（外环外扩、内环内缩）。
            private List<List<GlyphPoint>> GetBoldPolylines(int glyphIndex)
            {
                List<List<GlyphPoint>> cached;
                // Cached per glyph in font units, before shear, scaling and the Y flip, so each
                // glyph is offset once per parser.
                if (_boldPolyCache.TryGetValue(glyphIndex, out cached))
                    return cached;

                List<List<GlyphPoint>> result = new List<List<GlyphPoint>>();

                List<Contour> contours = GetGlyphContours(glyphIndex);
                if (contours != null && contours.Count > 0)
                {
                    List<List<GlyphPoint>> rings = new List<List<GlyphPoint>>();
                    foreach (Contour c in contours)
                    {
                        if (c.Points.Count < 2) continue;
                        List<GlyphPoint> pts = FlattenContourToPolyline(NormalizeContour(c.Points));
                        // Rings with fewer than 3 vertices have no area and are dropped from the
                        // bold output entirely.
                        if (pts != null && pts.Count >= 3) rings.Add(pts);
                    }

                    if (rings.Count > 0)
                    {
                        // 奇偶法：环内一点落在多少个其他环内 ⇒ 嵌套深度，偶数为外环
                        int[] parityOf = new int[rings.Count];
                        for (int i = 0; i < rings.Count; i++)
                        {
                            double ix, iy;
                            // The test point is moved just inside ring i so it does not lie on
                            // that ring's own edge. Counting the rings that contain it gives the
                            // depth: 0 for an outer ring, 1 for a counter, 2 for an island inside
                            // a counter.
                            GetInteriorPoint(rings[i], out ix, out iy);
                            int count = 0;
                            for (int j = 0; j < rings.Count; j++)
                                if (j != i && PointInPolyline(ix, iy, rings[j])) count++;
                            parityOf[i] = count;
                        }
                        for (int i = 0; i < rings.Count; i++)
                        {
                            bool wasOuter = parityOf[i] % 2 == 0;
                            List<GlyphPoint> off = OffsetPolyline(rings[i], wasOuter, _boldOffsetUnits);
                            // The area test catches a misjudged ring direction or depth. A 100×100
                            // outer ring offset by 12.5 should grow from 10000 to about 125 × 125
                            // = 15625.
                            double absArea0 = Math.Abs(SignedArea(rings[i]));
                            double absArea1 = Math.Abs(SignedArea(off));
                            // 外环面积应变大、内环面积应变小；否则试反方向，仍不成立则保留原环
                            bool ok = wasOuter
                                ? absArea1 > absArea0
                                : absArea1 < absArea0;
                            if (!ok)
                            {
                                List<GlyphPoint> off2 = OffsetPolyline(rings[i], !wasOuter, _boldOffsetUnits);
                                double absArea2 = Math.Abs(SignedArea(off2));
                                bool ok2 = !wasOuter
                                    ? absArea2 > absArea0
                                    : absArea2 < absArea0;
                                if (ok2) off = off2;
                                else off = rings[i];
                            }
                            result.Add(off);
                        }
                    }
                }

                _boldPolyCache[glyphIndex] = result;
                return result;
            }

            // 把轮廓点列摊平为纯顶点多边形：on-curve 点原样保留，二次贝塞尔段细分为折线。
            // 去掉与起点重合的尾点，得到闭合多边形。
            private static List<GlyphPoint> FlattenContourToPolyline(List<GlyphPoint> pts)
            {
                List<GlyphPoint> poly = new List<GlyphPoint>();
                // Assumes pts[0] is on-curve, which NormalizeContour ensures.
                poly.Add(pts[0]);
                double curX = pts[0].X, curY = pts[0].Y;
                for (int i = 1; i < pts.Count; i++)
                {
                    GlyphPoint p = pts[i];
                    if (p.IsOnCurve)
                    {
                        poly.Add(p);
                        curX = p.X; curY = p.Y;
                        continue;
                    }
                    double endX, endY;
                    if (i + 1 < pts.Count)
                    {
                        GlyphPoint next = pts[i + 1];
                        if (next.IsOnCurve)
                        {
                            endX = next.X; endY = next.Y;
                            i++;
                        }
                        else
                        {
                            // Two consecutive off-curve points imply an on-curve point at their
                            // midpoint: (0,0) and (100,0) give (50,0). i is not advanced, so the
                            // next point becomes the next control.
                            endX = (p.X + next.X) / 2.0;
                            endY = (p.Y + next.Y) / 2.0;
                        }
                    }
                    else
                    {
                        // A trailing off-curve point curves back to the contour's first point.
                        endX = pts[0].X;
                        endY = pts[0].Y;
                    }
                    FlattenQuadToPoly(poly, curX, curY, p.X, p.Y, endX, endY);
                    // 终点与起点重合时不重复添加
                    if (!(Math.Abs(endX - pts[0].X) < 0.5 && Math.Abs(endY - pts[0].Y) < 0.5))
                        poly.Add(new GlyphPoint { X = (short)Math.Round(endX), Y = (short)Math.Round(endY), IsOnCurve = true });
                    curX = endX; curY = endY;
                }

                // 丢弃与起点重合的尾点，避免偏移时出现退化的零长度边
                int n = poly.Count;
                if (n >= 2 && poly[n - 1].X == poly[0].X && poly[n - 1].Y == poly[0].Y)
                    poly.RemoveAt(n - 1);

                return poly;
            }

            // 把 p0→p2（控制点 p1）的二次贝塞尔细分为 8–64 段，添加中间点（不含端点）。
            private static void FlattenQuadToPoly(List<GlyphPoint> poly, double p0x, double p0y, double p1x, double p1y, double p2x, double p2y)
            {
                // dist is the control point's distance from the chord in font units, and the
                // segment count is max(8, ceil(√(2·dist))) capped at 64: dist 200 gives 20
                // segments.
                double lineLen = p2x - p0x;
                double lineLenY = p2y - p0y;
                double lineDist = Math.Sqrt(lineLen * lineLen + lineLenY * lineLenY);
                double dist = 0;
                if (lineDist > 0.001)
                    dist = Math.Abs(lineLen * (p1y - p0y) - lineLenY * (p1x - p0x)) / lineDist;

                int N = Math.Max(8, (int)Math.Ceiling(Math.Sqrt(2 * dist)));
                if (N > 64) N = 64;

                // k stops below N because the caller appends the end point itself.
                for (int k = 1; k < N; k++)
                {
                    double t = k / (double)N;
                    double one = 1 - t;
                    double x = one * one * p0x + 2 * one * t * p1x + t * t * p2x;
                    double y = one * one * p0y + 2 * one * t * p1y + t * t * p2y;
                    poly.Add(new GlyphPoint { X = (short)Math.Round(x), Y = (short)Math.Round(y), IsOnCurve = true });
                }
            }

            // 带符号面积（鞋带公式）
            private static double SignedArea(List<GlyphPoint> pts)
            {
                // Positive for counter-clockwise order in Y-up font units. TrueType outer contours
                // run clockwise and come out negative, so callers read the direction from the
                // sign.
                double area = 0;
                int n = pts.Count;
                for (int i = 0; i < n; i++)
                {
                    GlyphPoint p0 = pts[i];
                    GlyphPoint p1 = pts[(i + 1) % n];
                    area += (double)p0.X * (double)p1.Y - (double)p1.X * (double)p0.Y;
                }
                return area / 2.0;
            }

            // 射线法判点是否在闭合多边形内部
            private static bool PointInPolyline(double px, double py, List<GlyphPoint> pts)
            {
                // Casts a ray toward +x and flips the result at each edge crossing. The half-open
                // test counts a vertex on the ray once and skips horizontal edges, so the division
                // never sees yi equal to yj.
                bool inside = false;
                int n = pts.Count;
                for (int i = 0, j = n - 1; i < n; j = i++)
                {
                    double xi = pts[i].X, yi = pts[i].Y;
                    double xj = pts[j].X, yj = pts[j].Y;
                    if ((yi > py) != (yj > py))
                    {
                        double xint = xj + (py - yj) * (xi - xj) / (yi - yj);
                        if (px < xint) inside = !inside;
                    }
                }
                return inside;
            }

            // 取多边形内部一点：首条边中点沿内法线移动 h = max(包围盒对角线×0.001, 1)；首边退化时取包围盒中心
            private static void GetInteriorPoint(List<GlyphPoint> pts, out double px, out double py)
            {
                double minX = pts[0].X, maxX = pts[0].X, minY = pts[0].Y, maxY = pts[0].Y;
                for (int i = 1; i < pts.Count; i++)
                {
                    if (pts[i].X < minX) minX = pts[i].X;
                    if (pts[i].X > maxX) maxX = pts[i].X;
                    if (pts[i].Y < minY) minY = pts[i].Y;
                    if (pts[i].Y > maxY) maxY = pts[i].Y;
                }
                double diag = Math.Sqrt((maxX - minX) * (maxX - minX) + (maxY - minY) * (maxY - minY));
                // A 600×800 ring has a 1000-unit diagonal, so h = max(1, 1) = 1 unit.
                double h = Math.Max(diag * 0.001, 1.0);

                double x0 = pts[0].X, y0 = pts[0].Y;
                double x1 = pts[1].X, y1 = pts[1].Y;
                double dx = x1 - x0, dy = y1 - y0;
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9)
                {
                    px = (minX + maxX) / 2.0;
                    py = (minY + maxY) / 2.0;
                    return;
                }
                double sa = SignedArea(pts);
                // (−dy, dx) points left of the first edge, which is inside for a counter-clockwise
                // ring. The sign flips it for clockwise rings.
                double orientSign = sa >= 0 ? 1.0 : -1.0;
                double nx = -(dy * orientSign) / len;
                double ny = (dx * orientSign) / len;
                px = (x0 + x1) / 2.0 + nx * h;
                py = (y0 + y1) / 2.0 + ny * h;
            }

            // 沿每顶点角平分法线偏移 o（outward=true 向外，否则向内）；环向由带符号面积确定。
            private static List<GlyphPoint> OffsetPolyline(List<GlyphPoint> pts, bool outward, double o)
            {
                int n = pts.Count;
                double area = SignedArea(pts);
                // Returns the input list itself when it cannot be offset. The area test in
                // GetBoldPolylines then fails in both directions and keeps the original ring.
                if (n < 3 || Math.Abs(area) < 1e-9 || o <= 0)
                    return pts;

                double orientSign = area > 0 ? 1.0 : -1.0;
                double nSign = outward ? 1.0 : -1.0;

                List<GlyphPoint> result = new List<GlyphPoint>(n);
                for (int i = 0; i < n; i++)
                {
                    GlyphPoint prev = pts[(i - 1 + n) % n];
                    GlyphPoint cur = pts[i];
                    GlyphPoint nxt = pts[(i + 1) % n];

                    double dxP = cur.X - prev.X, dyP = cur.Y - prev.Y;
                    double dxC = nxt.X - cur.X, dyC = nxt.Y - cur.Y;
                    double lenP = Math.Sqrt(dxP * dxP + dyP * dyP);
                    double lenC = Math.Sqrt(dxC * dxC + dyC * dyC);

                    double ox = 0, oy = 0;
                    if (lenP > 1e-9 && lenC > 1e-9)
                    {
                        // (dy, −dx) is the right-hand normal, which points outward on a
                        // counter-clockwise ring. orientSign flips it for clockwise rings.
                        double nxP = dyP * orientSign / lenP;
                        double nyP = -dxP * orientSign / lenP;
                        double nxC = dyC * orientSign / lenC;
                        double nyC = -dxC * orientSign / lenC;
                        double sx = nxP + nxC;
                        double sy = nyP + nyC;
                        double sLen = Math.Sqrt(sx * sx + sy * sy);
                        if (sLen > 1e-9)
                        {
                            sx /= sLen;
                            sy /= sLen;
                            // The miter shift is o / cos of the angle between the averaged normal
                            // and the edge normal. Clamping cos at 0.35 caps the shift at about
                            // 2.86 × o, so sharp spikes stay bounded. At a right-angle corner cos
                            // ≈ 0.707 and the vertex moves about 1.41 × o.
                            double cosA = sx * nxP + sy * nyP;
                            if (cosA < 0.35) cosA = 0.35;
                            double shift = o * nSign / cosA;
                            ox = sx * shift;
                            oy = sy * shift;
                        }
                        else
                        {
                            // Opposite normals (a full reversal) cancel out, so the previous
                            // edge's normal is used alone.
                            ox = nxP * o * nSign;
                            oy = nyP * o * nSign;
                        }
                    }
                    else if (lenP > 1e-9)
                    {
                        // A zero-length neighbouring edge, from duplicate vertices, falls back to
                        // whichever edge has length. If both are zero the vertex does not move.
                        ox = dyP * orientSign / lenP * o * nSign;
                        oy = -dxP * orientSign / lenP * o * nSign;
                    }
                    else if (lenC > 1e-9)
                    {
                        ox = dyC * orientSign / lenC * o * nSign;
                        oy = -dxC * orientSign / lenC * o * nSign;
                    }

                    result.Add(new GlyphPoint
                    {
                        X = (short)Math.Round(cur.X + ox),
                        Y = (short)Math.Round(cur.Y + oy),
                        IsOnCurve = true
                    });
                }
                return result;
            }

            private static List<GlyphPoint> NormalizeContour(List<GlyphPoint> points)
            {
                // GlyphPoint is a struct, so the copy leaves the cached contour unchanged when a
                // point is moved or inserted. Callers pass at least two points.
                List<GlyphPoint> result = new List<GlyphPoint>(points);
                if (!result[0].IsOnCurve)
                {
                    // 首点不在曲线上：尾点在曲线上则把尾点移到开头，否则插入首尾中点作为起点
                    if (result[result.Count - 1].IsOnCurve)
                    {
                        GlyphPoint last = result[result.Count - 1];
                        result.RemoveAt(result.Count - 1);
                        result.Insert(0, last);
                    }
                    else
                    {
                        // When both ends are off-curve, their midpoint becomes the start: first
                        // (0,100) and last (100,0) give (50,50).
                        result.Insert(0, new GlyphPoint
                        {
                            X = (short)Math.Round((result[0].X + result[result.Count - 1].X) / 2.0),
                            Y = (short)Math.Round((result[0].Y + result[result.Count - 1].Y) / 2.0),
                            IsOnCurve = true
                        });
                    }
                }
                return result;
            }

            private void EmitContour(StringBuilder sb, List<GlyphPoint> pts, char c, double x, double y)
            {
                // Maps font units to output: x + (X + Y·shear)·scale and y + baseLineOffset −
                // Y·scale, flipping Y-up to Y-down. Example: point (100,700), shear 0.325, scale
                // 0.04, baseLineOffset 36 gives about (13.1, 8).
                double px = pts[0].X + pts[0].Y * _shearFactor;
                double startX = x + px * _scale;
                double startY = y + _baseLineOffset - pts[0].Y * _scale;

                // A separating space is added only once something besides the 'F1' prefix has been
                // written.
                if (sb.Length > 2) sb.Append(' ');

                sb.Append("M");
                sb.Append(startX.ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append(startY.ToString(CultureInfo.InvariantCulture));

                double curX = startX;
                double curY = startY;

                for (int p = 1; p < pts.Count; p++)
                {
                    GlyphPoint pt = pts[p];
                    double transformedX = pt.X + pt.Y * _shearFactor;
                    double endX = x + transformedX * _scale;
                    double endY = y + _baseLineOffset - pt.Y * _scale;

                    if (pt.IsOnCurve)
                    {
                        sb.Append("L");
                        sb.Append(endX.ToString(CultureInfo.InvariantCulture));
                        sb.Append(",");
                        sb.Append(endY.ToString(CultureInfo.InvariantCulture));
                        curX = endX;
                        curY = endY;
                    }
                    else
                    {
                        // For an off-curve point, endX/endY above hold that control point and
                        // ctrlX/ctrlY below hold the curve's end, matching
                        // FlattenQuadraticBezier's (start, control, end) order.
                        double ctrlX, ctrlY;
                        if (p + 1 < pts.Count)
                        {
                            GlyphPoint nextPt = pts[p + 1];
                            if (nextPt.IsOnCurve)
                            {
                                double nextTransformedX = nextPt.X + nextPt.Y * _shearFactor;
                                ctrlX = x + nextTransformedX * _scale;
                                ctrlY = y + _baseLineOffset - nextPt.Y * _scale;
                                p++;
                            }
                            else
                            {
                                // Between two off-curve points the curve ends at their midpoint,
                                // and p is not advanced, so the next point acts as the next
                                // control.
                                double ctrlRawX = (pt.X + nextPt.X) / 2.0;
                                double ctrlRawY = (pt.Y + nextPt.Y) / 2.0;
                                double ctrlTransX = ctrlRawX + ctrlRawY * _shearFactor;
                                ctrlX = x + ctrlTransX * _scale;
                                ctrlY = y + _baseLineOffset - ctrlRawY * _scale;
                            }
                        }
                        else
                        {
                            // A final off-curve point curves back to the contour's start.
                            ctrlX = startX;
                            ctrlY = startY;
                        }

                        FlattenQuadraticBezier(sb, curX, curY, endX, endY, ctrlX, ctrlY);
                        curX = ctrlX;
                        curY = ctrlY;
                    }
                }

                sb.Append("Z");
            }

            private void FlattenQuadraticBezier(StringBuilder sb, double p0x, double p0y, double p1x, double p1y, double p2x, double p2y)
            {
                double lineLen = p2x - p0x;
                double lineLenY = p2y - p0y;
                double lineDist = Math.Sqrt(lineLen * lineLen + lineLenY * lineLenY);
                double dist = 0;

                if (lineDist > 0.001)
                    dist = Math.Abs(lineLen * (p1y - p0y) - lineLenY * (p1x - p0x)) / lineDist;

                // Same segment rule as FlattenQuadToPoly but measured in pixels, so small text
                // gets the minimum of 8. k runs up to N, so the end point is emitted here.
                int N = Math.Max(8, (int)Math.Ceiling(Math.Sqrt(2 * dist)));
                if (N > 64) N = 64;

                for (int k = 1; k <= N; k++)
                {
                    double t = k / (double)N;
                    double oneMinusT = 1 - t;
                    double x = oneMinusT * oneMinusT * p0x + 2 * oneMinusT * t * p1x + t * t * p2x;
                    double y = oneMinusT * oneMinusT * p0y + 2 * oneMinusT * t * p1y + t * t * p2y;

                    sb.Append("L");
                    sb.Append(x.ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                    sb.Append(y.ToString(CultureInfo.InvariantCulture));
                }
            }

            private void AppendWidenedGlyphPath(StringBuilder sb, char c, double x, double y)
            {
                // 描边时不做粗体外偏移
                AppendGlyphPathAt(sb, c, x, y, false);
            }

            private void AppendUnderline(StringBuilder sb, double startX, double endX, double lineY)
            {
                // The underline position is negative in font units, so subtracting it moves the
                // bar below the baseline: position −100, scale 0.04 and baseLineOffset 36 give uY
                // 40. Thickness 50 gives 2 px, and it never goes below 1 px.
                double uY = lineY + _baseLineOffset - _underlinePosition * _scale;
                double uHeight = Math.Max(1, _underlineThickness * _scale);

                if (sb.Length > 2) sb.Append(' ');
                sb.Append("M");
                sb.Append(startX.ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append(uY.ToString(CultureInfo.InvariantCulture));
                sb.Append("L");
                sb.Append(endX.ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append(uY.ToString(CultureInfo.InvariantCulture));
                sb.Append("L");
                sb.Append(endX.ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((uY + uHeight).ToString(CultureInfo.InvariantCulture));
                sb.Append("L");
                sb.Append(startX.ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append((uY + uHeight).ToString(CultureInfo.InvariantCulture));
                sb.Append("Z");
            }

            // 字符前进宽：主字体缺该字符时取拥有该字形的 fallback 解析器的宽度
            private double GetAdvanceWidth(char c)
            {
                // Uses the owning fallback's advance, with its own scale and stretch, so the pen
                // moves by the width of the glyph actually drawn.
                if (_fallbacks != null && _fallbacks.Count > 0)
                {
                    TrueTypeGlyphParser owner = FindGlyphOwner(c);
                    if (owner != null && !object.ReferenceEquals(owner, this))
                        return owner.GetAdvanceWidth(c);
                }

                int gi = CharCodeToGlyphIndex(c);
                // Unmapped characters get index 0 and so use glyph 0's advance. Indexes past
                // numberOfHMetrics are clamped to the last explicit metric.
                if (gi >= _numHMetrics)
                    gi = _numHMetrics - 1;
                if (gi < 0 || _advanceWidths == null || gi >= _advanceWidths.Length)
                    return 0;

                // Advance 500 at scale 0.04 gives 20 px, or 20.4 px under synthetic bold.
                return _advanceWidths[gi] * _scale * _stretchX;
            }

            private int CharCodeToGlyphIndex(char value)
            {
                if (_endCount == null || _startCount == null)
                    return 0;

                try
                {
                    int segCount = _segCountX2 / 2;
                    int index = 0;

                    // A linear scan for the first segment whose end code is at least the
                    // character. Format 4 segments are sorted by end code.
                    for (; index < segCount; index++)
                        if (value <= _endCount[index])
                            break;

                    if (index >= segCount)
                        return 0;

                    if (value < _startCount[index])
                        return 0;

                    // With a zero range offset the glyph is (code + idDelta) mod 65536: 'A' (65)
                    // with delta −29 gives 36.
                    if (_idRangeOffs[index] == 0)
                        return (value + _idDelta[index]) & 0xFFFF;

                    // idRangeOffset is a byte offset measured from its own slot. Halving it and
                    // subtracting the (segCount − index) slots left turns it into an index into
                    // glyphIdArray. Example: segCount 4, index 1, offset 8 gives 4 − 3 + (code −
                    // start).
                    int p = _idRangeOffs[index] / 2 + (value - _startCount[index]) - (segCount - index);
                    if (p < 0 || p >= _cmapGlyphCount)
                        return 0;

                    // A zero entry means the glyph is missing. Otherwise idDelta is still added,
                    // modulo 65536.
                    if (_glyphIdArray[p] == 0)
                        return 0;

                    return (_glyphIdArray[p] + _idDelta[index]) & 0xFFFF;
                }
                catch { return 0; }
            }

            private List<Contour> GetGlyphContours(int glyphIndex)
            {
                if (_glyphOffsets == null || _glyfOffset == 0)
                    return null;

                List<Contour> cached;
                if (_glyphCache.TryGetValue(glyphIndex, out cached))
                    return cached;

                // The range check comes after the cache lookup, and out-of-range indexes are not
                // cached.
                if (glyphIndex < 0 || glyphIndex >= _numGlyphs)
                    return null;

                int offset = (int)_glyphOffsets[glyphIndex];
                int nextOffset = (int)_glyphOffsets[glyphIndex + 1];

                // Equal offsets mark an empty glyph. Null is cached so the glyph is not examined
                // again.
                if (offset >= nextOffset || offset + 10 > _data.Length)
                {
                    _glyphCache[glyphIndex] = null;
                    return null;
                }

                // Copies only this glyph's bytes so ParseGlyph can read with positions starting at
                // 0.
                byte[] glyphData = new byte[nextOffset - offset];
                Buffer.BlockCopy(_data, _glyfOffset + offset, glyphData, 0, nextOffset - offset);
                List<Contour> contours = ParseGlyph(glyphData);
                _glyphCache[glyphIndex] = contours;

                return contours;
            }

            private List<Contour> ParseGlyph(byte[] data)
            {
                if (data == null || data.Length < 10)
                    return new List<Contour>();

                int pos = 0;
                // A positive contour count means a simple glyph and a negative one a compound
                // glyph. Zero gives an empty list.
                short numberOfContours = ReadInt16(data, ref pos);
                pos += 8; // skip xMin, yMin, xMax, yMax

                if (numberOfContours > 0)
                    return ParseSimpleGlyph(data, pos, numberOfContours);

                if (numberOfContours < 0)
                    return ParseCompoundGlyph(data, pos);

                return new List<Contour>();
            }

            private List<Contour> ParseSimpleGlyph(byte[] data, int pos, int numberOfContours)
            {
                int[] endPtsOfContours = new int[numberOfContours];
                for (int i = 0; i < numberOfContours; i++)
                    endPtsOfContours[i] = ReadUInt16(data, ref pos);

                // The point count is one more than the last contour's end index.
                int numPoints = endPtsOfContours[numberOfContours - 1] + 1;
                ushort instructionLength = ReadUInt16(data, ref pos);
                // Hinting instructions are skipped, not run.
                pos += instructionLength;

                byte[] flags = new byte[numPoints];

                for (int i = 0; i < numPoints; i++)
                {
                    flags[i] = data[pos++];

                    // With the repeat bit set, the next byte says how many more points reuse this
                    // flag: a count of 3 fills four entries in total.
                    if ((flags[i] & 0x08) != 0)
                    {
                        byte repeatCount = data[pos++];
                        for (int j = 0; j < repeatCount; j++)
                        {
                            i++;
                            if (i < numPoints)
                                flags[i] = flags[i - 1];
                        }
                    }
                }

                short[] xCoords = new short[numPoints];
                short x = 0;

                for (int i = 0; i < numPoints; i++)
                {
                    byte flag = flags[i];
                    // Short x is one unsigned byte, with bit 0x10 set meaning positive. Otherwise
                    // a 16-bit signed delta follows, unless 0x10 is set, which means x equals the
                    // previous value. Deltas accumulate into x.
                    if ((flag & 0x02) != 0)
                    {
                        byte dx = data[pos++];
                        if ((flag & 0x10) != 0)
                            x += dx;
                        else
                            x -= dx;
                    }
                    else if ((flag & 0x10) == 0)
                    {
                        x += ReadInt16(data, ref pos);
                    }
                    xCoords[i] = x;
                }

                short[] yCoords = new short[numPoints];
                short y = 0;

                for (int i = 0; i < numPoints; i++)
                {
                    byte flag = flags[i];
                    // Y uses bits 0x04 and 0x20 in the same way as x uses 0x02 and 0x10.
                    if ((flag & 0x04) != 0)
                    {
                        byte dy = data[pos++];
                        if ((flag & 0x20) != 0)
                            y += dy;
                        else
                            y -= dy;
                    }
                    else if ((flag & 0x20) == 0)
                    {
                        y += ReadInt16(data, ref pos);
                    }
                    yCoords[i] = y;
                }

                List<Contour> contours = new List<Contour>();
                int startPoint = 0;

                for (int c = 0; c < numberOfContours; c++)
                {
                    Contour contour = new Contour();
                    for (int p = startPoint; p <= endPtsOfContours[c]; p++)
                    {
                        // Bit 0x01 of the flag marks the point as on-curve.
                        contour.Points.Add(new GlyphPoint
                        {
                            X = xCoords[p],
                            Y = yCoords[p],
                            IsOnCurve = (flags[p] & 0x01) != 0
                        });
                    }
                    contours.Add(contour);
                    startPoint = endPtsOfContours[c] + 1;
                }

                return contours;
            }

            private List<Contour> ParseCompoundGlyph(byte[] data, int pos)
            {
                List<Contour> contours = new List<Contour>();
                ushort flags;

                do
                {
                    // Each component record holds flags and a glyph index, then two arguments as
                    // words (0x0001) or as signed bytes.
                    flags = ReadUInt16(data, ref pos);
                    ushort glyphIndex = ReadUInt16(data, ref pos);

                    double dx = 0, dy = 0;
                    if ((flags & 0x0001) != 0)
                    {
                        dx = ReadInt16(data, ref pos);
                        dy = ReadInt16(data, ref pos);
                    }
                    else
                    {
                        dx = (sbyte)data[pos++];
                        dy = (sbyte)data[pos++];
                    }

                    double a = 1, b = 1, c = 0, d = 0;

                    // 0x0008 is one uniform scale, 0x0040 separate x and y scales, and 0x0080 a
                    // full 2×2 matrix, all stored as F2Dot14 values.
                    if ((flags & 0x0008) != 0)
                    {
                        a = b = ReadF2Dot14(data, ref pos);
                    }
                    else if ((flags & 0x0040) != 0)
                    {
                        a = ReadF2Dot14(data, ref pos);
                        b = ReadF2Dot14(data, ref pos);
                    }
                    else if ((flags & 0x0080) != 0)
                    {
                        a = ReadF2Dot14(data, ref pos);
                        c = ReadF2Dot14(data, ref pos);
                        d = ReadF2Dot14(data, ref pos);
                        b = ReadF2Dot14(data, ref pos);
                    }

                    // Components go through GetGlyphContours, so each is parsed and cached under
                    // its own index and may itself be compound.
                    List<Contour> subContours = GetGlyphContours(glyphIndex);
                    if (subContours != null)
                    {
                        // With 0x0002 the arguments are x/y offsets, and every point is
                        // transformed into a new contour. Without it the component's cached
                        // contours are added unchanged and shared by reference.
                        if ((flags & 0x0002) != 0)
                        {
                            foreach (Contour contour in subContours)
                            {
                                Contour tc = new Contour();
                                foreach (GlyphPoint p in contour.Points)
                                {
                                    double newX = a * p.X + c * p.Y + dx;
                                    double newY = d * p.X + b * p.Y + dy;
                                    tc.Points.Add(new GlyphPoint
                                    {
                                        X = (short)Math.Round(newX),
                                        Y = (short)Math.Round(newY),
                                        IsOnCurve = p.IsOnCurve
                                    });
                                }
                                contours.Add(tc);
                            }
                        }
                        else
                        {
                            foreach (Contour contour in subContours)
                                contours.Add(contour);
                        }
                    }
                }
                while ((flags & 0x0020) != 0);

                return contours;
            }

            private static short ReadInt16(byte[] data, ref int pos)
            {
                short val = (short)((data[pos] << 8) | data[pos + 1]);
                pos += 2;
                return val;
            }

            private static ushort ReadUInt16(byte[] data, ref int pos)
            {
                ushort val = (ushort)((data[pos] << 8) | data[pos + 1]);
                pos += 2;
                return val;
            }

            private short ReadInt16(ref int pos)
            {
                return ReadInt16(_data, ref pos);
            }

            private ushort ReadUInt16(ref int pos)
            {
                return ReadUInt16(_data, ref pos);
            }

            private uint ReadUInt32(ref int pos)
            {
                // Big-endian, and cast to uint before shifting so a high first byte does not turn
                // the value negative.
                uint val = ((uint)_data[pos] << 24) | ((uint)_data[pos + 1] << 16) | ((uint)_data[pos + 2] << 8) | _data[pos + 3];
                pos += 4;
                return val;
            }

            private int ReadInt32(ref int pos)
            {
                int val = (_data[pos] << 24) | (_data[pos + 1] << 16) | (_data[pos + 2] << 8) | _data[pos + 3];
                pos += 4;
                return val;
            }

            private string ReadTag(ref int pos)
            {
                // Each byte becomes one char, giving four-character tags such as 'head' that the
                // switch matches exactly.
                char[] tag = new char[] { (char)_data[pos], (char)_data[pos + 1], (char)_data[pos + 2], (char)_data[pos + 3] };
                pos += 4;
                return new string(tag);
            }

            private static double ReadF2Dot14(byte[] data, ref int pos)
            {
                // 0x4000 gives 1.0, 0xC000 gives −1.0 and 0x2000 gives 0.5.
                short val = ReadInt16(data, ref pos);
                return val / 16384.0;
            }

            private static double Max(List<double> values)
            {
                // Returns double.MinValue for an empty list, so callers check the count first.
                double max = double.MinValue;
                foreach (double v in values)
                    if (v > max) max = v;
                return max;
            }
        }

        /// <summary>
        /// Coordinates are font units stored as short. Every computed point (midpoints, transforms,
        /// offsets) is rounded to whole units.
        /// </summary>
        private struct GlyphPoint
        {
            public short X;
            public short Y;
            public bool IsOnCurve;
        }

        /// <summary>
        /// One closed outline, as the points between two endPtsOfContours entries of a glyph.
        /// </summary>
        private class Contour
        {
            public List<GlyphPoint> Points = new List<GlyphPoint>();
        }
    }
}

/*
 * Keeps a pool of fonts hosted on the server alongside the user's font pool, and resolves each
 * font's TTF bytes from the local store or by download when it is needed. One path fetches the
 * server font list and merges new entries into MoldViewModel.Fonts. A separate read-only catalog
 * is fetched once and used for matching names, and downloaded fonts are written to the local store
 * and the serverfontmap.txt file. A per-session mapping cache, keyed by normalized PostScript
 * name, records the server's font mappings. Pending ink images and texts ride along with the
 * mapping queries and are deleted locally only after the server answers successfully.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using ValriLia.ServerFontServiceReference;
using ValriLia.PSDImport;
using ValriLia.PSDImport.Core;

namespace ValriLia
{
    /// <summary>
    /// 服务器托管字体池：拉取服务器字体清单并并入用户字体池，服务器字体打上标记。
    /// ttf 优先读本地持久缓存，缺失时按需下载。
    /// </summary>
    public static class ServerFontPool
    {
        /// <summary>
        /// Set while a list request is in flight, so overlapping calls to LoadServerFontsAsync
        /// return 0 instead of starting a second request.
        /// </summary>
        private static bool _listLoading = false;
        /// <summary>
        /// Stays at MinValue until a merge succeeds, so IsListLoaded reports false and the TTL
        /// check never blocks a retry after a failure.
        /// </summary>
        private static DateTime _listLoadedAt = DateTime.MinValue;
        /// <summary>
        /// A successful load suppresses further list requests for five minutes; calls inside that
        /// window report 0 added.
        /// </summary>
        private static readonly TimeSpan ListTtl = TimeSpan.FromMinutes(5);

        /// <summary>服务器字体清单是否已成功拉取过。</summary>
        public static bool IsListLoaded { get { return _listLoadedAt > DateTime.MinValue; } }

        /// <summary>
        /// Reports through completed on the UI dispatcher: 0 when the call is skipped (already
        /// loading or still fresh), -1 when the request or the merge fails, and otherwise the
        /// number of fonts newly added to the pool.
        /// </summary>
        public static void LoadServerFontsAsync(Action<int> completed)
        {
            // Both early exits still go through OnUi, so callers always get their callback
            // asynchronously, never inline.
            if (_listLoading) { OnUi(() => { if (completed != null) completed(0); }); return; }
            if (DateTime.Now - _listLoadedAt < ListTtl)
            { OnUi(() => { if (completed != null) completed(0); }); return; }
            // Set before the client is created; the callback clears it whether the request
            // succeeded or failed.
            _listLoading = true;

            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.GetServerFontsAsync((list, ex) =>
            {
                // The client is closed first so it is released even if the merge below throws.
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                _listLoading = false;
                int added = -1;
                if (ex == null && list != null)
                {
                    // _listLoadedAt moves forward only when MergeIntoPool finishes without an
                    // exception, which starts the five-minute TTL.
                    try { added = MergeIntoPool(list); _listLoadedAt = DateTime.Now; }
                    catch { added = -1; }
                }
                OnUi(() => { if (completed != null) completed(added); });
            });
        }

        /// <summary>
        /// Adds each server font that the pool does not already hold and returns how many were
        /// added; fonts that are already present are left unchanged.
        /// </summary>
        private static int MergeIntoPool(List<FontClass> serverFonts)
        {
            int added = 0;
            foreach (FontClass f in serverFonts)
            {
                // Entries with no FontFamily are skipped, because FontFamily is one of the
                // duplicate keys below.
                if (f == null || string.IsNullOrEmpty(f.FontFamily)) continue;
                // A pool font counts as the same font if its ID, its PostScript name (when the
                // server entry has one) or its FontFamily matches, ignoring case. Any one match is
                // enough to skip the server entry.
                bool exists = MoldViewModel.Fonts.Any(p =>
                    string.Equals(p.ID, f.ID, StringComparison.OrdinalIgnoreCase) ||
                    (!string.IsNullOrEmpty(f.Postscript) && string.Equals(p.Postscript, f.Postscript, StringComparison.OrdinalIgnoreCase)) ||
                    string.Equals(p.FontFamily, f.FontFamily, StringComparison.OrdinalIgnoreCase));
                if (exists) continue;
                // Server fonts go in with IsLocal false and no FontSource; their TTF is fetched
                // later by ResolveFontAsync or EnsureFontSourceAsync.
                f.IsServerFont = true;
                if (string.IsNullOrEmpty(f.DisplayName)) f.DisplayName = f.FontName;
                // An unset FontType (0) is guessed from the names: any character in U+4E00–U+9FFF
                // gives CHINESE_TRADITIONAL, otherwise Latin, so a name such as "Arial Bold"
                // becomes Latin.
                if (f.FontType == 0) f.FontType = ContainsCjk(f.FontName + " " + f.FontFamily) ? (int)FontTypeEnum.CHINESE_TRADITIONAL : (int)FontTypeEnum.Latin;
                f.IsLocal = false;
                MoldViewModel.Fonts.Add(f);
                added++;
            }
            return added;
        }

        /// <summary>
        /// 下载专用客户端：MaxBufferSize/MaxReceivedMessageSize 放宽到 2GB，
        /// 超时放宽到 5 分钟。响应 = 元数据 + ttf 字节，客户端默认配额不够用。
        /// 仅此一条路用大配额。
        /// </summary>
        private static ServerFontServiceClient CreateDownloadClient()
        {
            // Binary encoding over plain HTTP, built in code so this client does not use the
            // default quotas that the WcfFactory client gets.
            var encoding = new System.ServiceModel.Channels.BinaryMessageEncodingBindingElement();
            var transport = new System.ServiceModel.Channels.HttpTransportBindingElement();
            transport.MaxBufferSize = int.MaxValue;
            // One response holds the whole TTF plus metadata, so a large font would overflow a
            // normal receive quota.
            transport.MaxReceivedMessageSize = 2147483647;     // ≈2GB，容纳 ttf + 元数据
            var binding = new System.ServiceModel.Channels.CustomBinding(encoding, transport);
            binding.SendTimeout = TimeSpan.FromMinutes(5);
            binding.OpenTimeout = TimeSpan.FromMinutes(2);
            binding.CloseTimeout = TimeSpan.FromMinutes(2);
            // The path begins with a slash, so it resolves against the root of the host the
            // application was loaded from, not against the folder of the package.
            var endpoint = new System.ServiceModel.EndpointAddress(
                new Uri(Application.Current.Host.Source, "/Services/ServerFontService.svc"));
            return new ServerFontServiceClient(binding, endpoint);
        }

        /// <summary>按 PostScript 名查找字体（池→缓存→服务器）并确保 FontSource 就绪。</summary>
        public static void ResolveFontAsync(string postscript, Action<FontClass> completed)
        {
            // Reports null through completed when the font cannot be resolved. A pool hit with
            // FontSource already set, or one whose TTF loads from the store, returns without any
            // network call.
            if (string.IsNullOrEmpty(postscript)) { OnUi(() => { if (completed != null) completed(null); }); return; }
            // Only pool entries marked IsServerFont are searched here, so a font the user
            // installed locally with the same name is not returned.
            FontClass pooled = FindInPool(postscript);
            if (pooled != null && pooled.FontSource != null) { OnUi(() => { if (completed != null) completed(pooled); }); return; }
            // TryLoadFromStore sets FontSource and IsLocal on the pooled object itself when the
            // cached TTF is found under its ID.
            if (pooled != null && TryLoadFromStore(pooled)) { OnUi(() => { if (completed != null) completed(pooled); }); return; }

            // A font that is missing from the pool, or whose cached file is missing, falls through
            // to a download by PostScript name.
            var client = CreateDownloadClient();
            client.DownloadFontByPostScriptAsync(postscript, (data, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                FontClass result = null;
                // All five conditions must hold to install; any other case takes the logging
                // branch, which picks the first failing condition as the reason.
                if (ex == null && data != null && data.Found && data.FontData != null && data.FontData.Length > 0 && data.Font != null)
                {
                    // InstallServerFont reuses a pool font with the same ID if one exists, so
                    // result may be a different object from data.Font.
                    try { result = InstallServerFont(data.Font, data.FontData); } catch { result = null; }
                }
                else
                {
                    // 失败原因落 PSD 导入诊断日志
                    string why = ex != null
                        ? ex.GetType().Name + ": " + ex.Message + (ex.InnerException != null ? " / " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message : "")
                        : (data == null ? "响应为空" : (!data.Found ? "服务器返回未命中（表内无此字体或服务器 CustomerFonts 目录下 ttf 不存在）" : (data.FontData == null || data.FontData.Length == 0 ? "ttf 字节为空" : "元数据为空")));
                    PSDImport.PsdImportLog.Info("[服务器字体] ttf 下载失败(" + postscript + "): " + why);
                }
                OnUi(() => { if (completed != null) completed(result); });
            });
        }

        /// <summary>批量：为缺失字体补下 ttf（缺失字体下载阶段使用）。
        /// 每个字体按 PostScript（无则 FontFamily）解析，全部回调后调用 done。</summary>
        public static void ResolveTemplateFontsAsync(List<FontClass> missing, Action done)
        {
            // An empty or null list still calls done, asynchronously through OnUi.
            if (missing == null || missing.Count == 0) { OnUi(() => { if (done != null) done(); }); return; }
            // Counts down once per font, whether it resolved or not, so done fires exactly when
            // the last callback arrives.
            int remain = missing.Count;
            foreach (var mf in missing)
            {
                // Resolves by PostScript name, falling back to FontFamily when PostScript is
                // empty. If both are empty, ResolveFontAsync answers null and the font is still
                // counted.
                string name = mf.Postscript ?? "";
                if (string.IsNullOrEmpty(name)) name = mf.FontFamily;
                ResolveFontAsync(name, fc =>
                {
                    // The caller's own object gets the TTF copied onto it, rather than being
                    // replaced by the resolved pool object, so references the caller holds stay
                    // valid.
                    if (fc != null && mf != null)
                    {
                        mf.FontSource = fc.FontSource; mf.IsLocal = true; mf.IsServerFont = true;
                        // Added only if the pool does not already hold this object; the check is
                        // Contains on the list, not the ID comparison used elsewhere.
                        if (!MoldViewModel.Fonts.Contains(mf)) MoldViewModel.Fonts.Add(mf);
                    }
                    remain--;
                    if (remain == 0 && done != null) done();
                });
            }
        }

        /// <summary>
        /// JSON list of FontClass entries, written by SaveFontToLocalMap after each download.
        /// </summary>
        private static string LocalMapPath { get { return Config.resourcePath + @"\Config\serverfontmap.txt"; } }
        private static List<FontClass> _localMap;
        private static readonly object _localMapLock = new object();

        /// <summary>
        /// Loads the map file once per process using a double-checked lock. A missing, unreadable
        /// or malformed file gives an empty list, which is cached like a real one.
        /// </summary>
        private static List<FontClass> GetLocalMap()
        {
            if (_localMap != null) return _localMap;
            lock (_localMapLock)
            {
                // Checked again inside the lock because another thread may have finished loading
                // while this one waited.
                if (_localMap != null) return _localMap;
                var list = new List<FontClass>();
                try
                {
                    if (System.IO.File.Exists(LocalMapPath))
                    {
                        using (var fs = System.IO.File.OpenRead(LocalMapPath))
                        {
                            var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<FontClass>));
                            var loaded = ser.ReadObject(fs) as List<FontClass>;
                            if (loaded != null) list = loaded;
                        }
                    }
                }
                catch { }
                _localMap = list;
                return _localMap;
            }
        }

        /// <summary>
        /// Adds the font to the in-memory map when its ID is new and rewrites the whole file. Fonts
        /// without an ID are never recorded.
        /// </summary>
        private static void SaveFontToLocalMap(FontClass f)
        {
            if (f == null || string.IsNullOrEmpty(f.ID)) return;
            var local = GetLocalMap();
            // Deduplicated by ID, ignoring case, so a font that is downloaded again does not
            // rewrite the file.
            if (local.Any(p => string.Equals(p.ID, f.ID, StringComparison.OrdinalIgnoreCase))) return;
            local.Add(f);
            try
            {
                // File.Create truncates any existing file, so the full list is serialized on each
                // save; a write failure leaves the in-memory list updated anyway.
                using (var fs = System.IO.File.Create(LocalMapPath))
                {
                    var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<FontClass>));
                    ser.WriteObject(fs, local);
                }
            }
            catch { }
        }

        // ---- 服务器字体表（只读拉取缓存）----
        // 整表拉到内存做匹配用，不下载、不写缓存。
        private static bool _catalogLoading = false;
        /// <summary>
        /// Callbacks from calls that arrived while a catalog fetch was already running; each one
        /// receives the result of that single fetch.
        /// </summary>
        private static readonly List<Action<bool>> _catalogWaiters = new List<Action<bool>>();

        /// <summary>服务器字体表（内存匹配用；null=尚未拉取或拉取失败）。</summary>
        private static List<FontClass> _catalog;

        /// <summary>确保服务器字体表已拉取。ok=拉取成功（_catalog 非空）。失败/不可达返回 false，调用方走本地匹配。</summary>
        public static void EnsureCatalogAsync(Action<bool> done)
        {
            // The catalog is fetched at most once successfully; after that, every call answers
            // true without any network traffic.
            if (_catalog != null) { OnUi(() => { if (done != null) done(true); }); return; }
            // A null done is not queued, so a caller that only wants to trigger the fetch, such as
            // SearchAndMergeCatalog, adds nothing here.
            if (_catalogLoading) { if (done != null) _catalogWaiters.Add(done); return; }
            _catalogLoading = true;
            string ep = "";
            try { ep = new Uri(Application.Current.Host.Source, "/Services/ServerFontService.svc").AbsoluteUri; PSDImport.PsdImportLog.Info("[服务器字体表] 拉取端点: " + ep); } catch { }
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.GetServerFontsAsync((list, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                bool ok = false;
                if (ex == null && list != null)
                {
                    // Copied into a new list. On failure _catalog stays null, so the next
                    // EnsureCatalogAsync call retries the fetch.
                    _catalog = new List<FontClass>(list);
                    ok = true;
                    PSDImport.PsdImportLog.Info("[服务器字体表] 服务器拉取成功: " + _catalog.Count + " 个字体");
                }
                else
                {
                    string why = ex != null ? ex.GetType().Name + ": " + ex.Message + (ex.InnerException != null ? " / " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message : "") : "list=null";
                    PSDImport.PsdImportLog.Info("[服务器字体表] 拉取失败: " + why + "，本次仅本地匹配");
                }
                // waiter 快照→清空→逐个回调
                _catalogLoading = false;
                // The waiters are copied and the shared list cleared before any callback runs, so
                // a callback that calls EnsureCatalogAsync again cannot change the list being
                // iterated.
                var waiters = new List<Action<bool>>(_catalogWaiters); _catalogWaiters.Clear();
                // The caller that started the fetch is notified last, after any callers that
                // queued while it was running.
                if (done != null) waiters.Add(done);
                foreach (var waiter in waiters) { Action<bool> w = waiter; OnUi(() => { if (w != null) w(ok); }); }
            });
        }

        /// <summary>用服务器字体表匹配字体名（PostScript/FontFamily/FontName/DisplayName/ID 精确优先，规范化兜底）。
        /// 未命中返回 null（由调用方走平替/本地匹配）；命中时记录 Info 日志。</summary>
        public static FontClass MatchCatalog(string fontName)
        {
            // Returns null without fetching when the catalog is not loaded; callers are expected
            // to have awaited EnsureCatalogAsync first.
            if (string.IsNullOrEmpty(fontName) || _catalog == null || _catalog.Count == 0) return null;
            string up = fontName.ToUpperInvariant();
            FontClass f = null;
            foreach (var p in _catalog)
            {
                // The first catalog entry in list order that matches on any of the five fields
                // wins. Comparison is by uppercase equality, so "arial" matches a FontFamily of
                // "Arial".
                if (FieldEquals(p.Postscript, up) || FieldEquals(p.FontFamily, up) || FieldEquals(p.FontName, up) || FieldEquals(p.DisplayName, up) || FieldEquals(p.ID, up)) { f = p; break; }
            }
            if (f == null)
            {
                // Fallback that ignores punctuation, spaces and case: "Microsoft YaHei" and
                // "MicrosoftYaHei" both normalize to "microsoftyahei". This pass checks only
                // PostScript, FontFamily and FontName.
                string norm = NormalizeName(fontName);
                if (norm.Length > 0)
                {
                    foreach (var p in _catalog)
                    {
                        if (NormalizeName(p.Postscript) == norm || NormalizeName(p.FontFamily) == norm || NormalizeName(p.FontName) == norm) { f = p; break; }
                    }
                }
            }
            if (f == null) return null;
            // The catalog entry itself is marked and returned, so these changes persist on the
            // shared catalog object for later matches.
            f.IsServerFont = true;
            if (string.IsNullOrEmpty(f.DisplayName)) f.DisplayName = f.FontName;
            if (f.FontType == 0) f.FontType = ContainsCjk(f.FontName + " " + f.FontFamily) ? (int)FontTypeEnum.CHINESE_TRADITIONAL : (int)FontTypeEnum.Latin;
            // IsLocal follows whether a TTF is already attached; a fresh catalog entry has none
            // until the download stage fills it in.
            f.IsLocal = f.FontSource != null;
            PSDImport.PsdImportLog.Info("[服务器字体表] 命中: \"" + fontName + "\" → " + f.FontFamily + (f.FontSource != null ? "（ttf 已就绪）" : "（ttf 由统一字体下载阶段补齐）"));
            return f;
        }

        /// <summary>用输入的字样（小写）搜索服务器字体表并加入用户字体池（FontName/FontFamily/DisplayName/Postscript Contains）。
        /// 字体表未拉取时触发拉取并返回 0。返回本次新加入条数。</summary>
        public static int SearchAndMergeCatalog(string keywordLower)
        {
            // keywordLower is compared against the *Lower properties with a case-sensitive
            // Contains, so the caller must pass it already lowercased.
            if (string.IsNullOrEmpty(keywordLower)) return 0;
            // Only triggers the fetch; the results become searchable on a later call after the
            // catalog arrives.
            if (_catalog == null || _catalog.Count == 0) { EnsureCatalogAsync(null); return 0; }
            int added = 0;
            foreach (var p in _catalog)
            {
                if (p == null) continue;
                // Null lowercase fields become empty strings, so a missing field simply never
                // matches.
                string fn = (p.FontNameLower ?? "");
                string ff = (p.FontFamilyLower ?? "");
                string dn = (p.DisplayNameLower ?? "");
                string ps = (p.PostscriptLower ?? "");
                if (fn.Contains(keywordLower) || ff.Contains(keywordLower) || dn.Contains(keywordLower) || ps.Contains(keywordLower))
                {
                    // Uses the same duplicate rule as MergeIntoPool, so searching for a font the
                    // list load already added does not add it again.
                    bool exists = MoldViewModel.Fonts.Any(q =>
                        string.Equals(q.ID, p.ID, StringComparison.OrdinalIgnoreCase) ||
                        (!string.IsNullOrEmpty(p.Postscript) && string.Equals(q.Postscript, p.Postscript, StringComparison.OrdinalIgnoreCase)) ||
                        string.Equals(q.FontFamily, p.FontFamily, StringComparison.OrdinalIgnoreCase));
                    if (!exists)
                    {
                        p.IsServerFont = true;
                        if (string.IsNullOrEmpty(p.DisplayName)) p.DisplayName = p.FontName;
                        if (p.FontType == 0) p.FontType = ContainsCjk(p.FontName + " " + p.FontFamily) ? (int)FontTypeEnum.CHINESE_TRADITIONAL : (int)FontTypeEnum.Latin;
                        p.IsLocal = false;
                        MoldViewModel.Fonts.Add(p);
                        added++;
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// The other side is expected to be uppercased already by the caller; an empty field never
        /// matches.
        /// </summary>
        private static bool FieldEquals(string v, string upper) { return !string.IsNullOrEmpty(v) && v.ToUpper() == upper; }
        /// <summary>展示名规范化：去除非字母数字字符、转小写，用于模糊匹配（如 "MicrosoftYaHei-个性字" → microsoftyahei个性字）。</summary>
        internal static string NormalizeName(string s)
        {
            // Null and empty both give an empty key, which callers treat as "no usable name".
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new System.Text.StringBuilder(s.Length);
            // Keeps letters and digits in any script, so CJK characters survive; for example
            // "Arial-Bold MT" becomes "arialboldmt".
            foreach (char c in s) { if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c)); }
            return sb.ToString();
        }

        /// <summary>确保字体对象的 FontSource 已就绪：已有直接返回，其次读本地缓存，
        /// 最后按 PostScript（无则 FontFamily）从服务器下载。completed 报告是否就绪。</summary>
        public static void EnsureFontSourceAsync(FontClass f, Action<bool> completed)
        {
            // Reports true only when f ends up with a FontSource. Each early answer is posted
            // through OnUi.
            if (f == null) { OnUi(() => { if (completed != null) completed(false); }); return; }
            if (f.FontSource != null) { OnUi(() => { if (completed != null) completed(true); }); return; }
            if (TryLoadFromStore(f)) { OnUi(() => { if (completed != null) completed(true); }); return; }
            string name = f.Postscript ?? "";
            if (string.IsNullOrEmpty(name)) name = f.FontFamily;
            // Resolution by name may return a different pool object, for example one found through
            // FindInPool or reused by ID during install.
            ResolveFontAsync(name, fc =>
            {
                bool ok = fc != null;
                if (ok)
                {
                    // When the resolved object is f itself, FontSource is already set on it, so
                    // only the flags need updating.
                    if (fc != f) f.FontSource = fc.FontSource;
                    f.IsLocal = true; f.IsServerFont = true;
                }
                if (completed != null) completed(ok);
            });
        }

        /// <summary>
        /// Attaches the downloaded TTF to the pool font with this ID, adding the server font to the
        /// pool if no such font exists, and persists the bytes for the next session.
        /// </summary>
        private static FontClass InstallServerFont(FontClass serverFont, byte[] bytes)
        {
            if (serverFont == null || bytes == null || bytes.Length == 0) return null;
            // Matched by ID only, unlike MergeIntoPool, so the same font is installed once even if
            // its names differ.
            FontClass font = MoldViewModel.Fonts.FirstOrDefault(p => string.Equals(p.ID, serverFont.ID, StringComparison.OrdinalIgnoreCase));
            if (font == null) { font = serverFont; MoldViewModel.Fonts.Add(font); }
            font.IsServerFont = true;
            if (string.IsNullOrEmpty(font.DisplayName)) font.DisplayName = font.FontName;
            if (font.FontType == 0) font.FontType = ContainsCjk(font.FontName + " " + font.FontFamily) ? (int)FontTypeEnum.CHINESE_TRADITIONAL : (int)FontTypeEnum.Latin;
            // 持久缓存（仅下载路径）
            try { LoadUtils.SaveFileToStore(font.ID, "fonts", bytes, false); } catch { }
            // 写入本地 Config/serverfontmap.txt
            try { SaveFontToLocalMap(font); } catch { }
            // The TTF is attached after the store and map writes. Failures in those writes are
            // swallowed, so the font is still usable for this session.
            font.FontSource = new FontSource(new System.IO.MemoryStream(bytes));
            font.IsLocal = true;
            return font;
        }

        /// <summary>
        /// Looks only at pool entries flagged IsServerFont, comparing PostScript, FontFamily or
        /// FontName after uppercasing.
        /// </summary>
        private static FontClass FindInPool(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string up = name.ToUpperInvariant();
            // The first match in pool order is returned.
            return MoldViewModel.Fonts.FirstOrDefault(p => p.IsServerFont &&
                ((!string.IsNullOrEmpty(p.Postscript) && p.Postscript.ToUpperInvariant() == up) ||
                 (!string.IsNullOrEmpty(p.FontFamily) && p.FontFamily.ToUpperInvariant() == up) ||
                 (!string.IsNullOrEmpty(p.FontName) && p.FontName.ToUpperInvariant() == up)));
        }

        /// <summary>
        /// Loads the TTF cached under the font's ID in the "fonts" store, the same key and folder
        /// that InstallServerFont writes. A missing ID or any error answers false.
        /// </summary>
        private static bool TryLoadFromStore(FontClass f)
        {
            if (f == null || string.IsNullOrEmpty(f.ID)) return false;
            try
            {
                // A null stream means nothing is cached for this ID.
                var s = LoadUtils.GetFileFromStoree(f.ID, "fonts");
                if (s != null) { f.FontSource = new FontSource(s); f.IsLocal = true; return true; }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Tests only the CJK Unified Ideographs block U+4E00–U+9FFF; kana, Hangul and extension
        /// blocks do not count.
        /// </summary>
        private static bool ContainsCjk(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            // Returns on the first character in range, so one CJK character anywhere in the name
            // is enough.
            foreach (char c in s) if (c >= 0x4E00 && c <= 0x9FFF) return true;
            return false;
        }

        /// <summary>
        /// Posts callbacks to the UI dispatcher, because WCF completion handlers and callers may
        /// run on other threads.
        /// </summary>
        private static void OnUi(Action action)
        {
            if (action == null) return;
            // If BeginInvoke throws, the action runs immediately on the current thread, so the
            // callback is still delivered.
            try { Deployment.Current.Dispatcher.BeginInvoke(action); } catch { action(); }
        }

        // =====================================================================
        // ---------- 字体对照（FontMapping）与墨迹图（FontMappingImage）----------
        //
        // 流程：
        //   1) 导入时把未命中的字体名批量向服务器查询（每批最多 50 个去重字体名），结果写入会话缓存。
        //      有映射的字体不采墨迹图。
        //   2) 暂存的墨迹图/文字随对照查询一并上送，服务器应答成功后确认删除。
        // =====================================================================

        /// <summary>单次导入字体对照缓存：规范化 PostScript → 映射结果（无映射也缓存，避免重复查询）。</summary>
        private class MappingEntry
        {
            /// <summary>
            /// Null when the server returned no mapping. Such entries are still cached so the name
            /// is not queried again, but TryGetMappingEntry treats them as misses.
            /// </summary>
            public string MappedFontId;       // 映射目标字体 ID（= FontMapping.MappedFontId）
            public bool IsSubstitute;         // 服务器端平替标记
            public bool HasImage;             // 服务器表是否已有墨迹图
        }

        /// <summary>单次导入的字体对照缓存上限；满则整体清空。</summary>
        private const int MappingCacheLimit = 500;

        /// <summary>
        /// Created lazily by QueryMappingsAsync or LoadAllMappingsAsync. Keys are NormalizeName of
        /// the PostScript name, so lookups must normalize as well.
        /// </summary>
        private static Dictionary<string, MappingEntry> _mappingCache;

        /// <summary>
        /// Isolated-storage file: the first line is the date in yyyy-MM-dd format, followed by one
        /// key per line for each image sent that day.
        /// </summary>
        private const string ImgUploadListFile = "fontmap_imgupload_list.txt";
        /// <summary>
        /// Counted against every payload entry collected so far, text-only ones included, so
        /// text-only entries early in the pending list can leave fewer slots for images.
        /// </summary>
        private const int InkImageBatchCap = 10;   // 单批最多送 10 张新图，余量下次续送
        /// <summary>
        /// Keys whose ink image was sent today; reloaded from the file when the date changes.
        /// Guarded by _imgLock.
        /// </summary>
        private static HashSet<string> _imgUploadedToday;
        private static DateTime _imgUploadDate = DateTime.MinValue;
        private static readonly object _imgLock = new object();

        /// <summary>字库对照查询（单次 WCF）。通过 done 回调上报：
        ///   true  =拿到了匹配结果（含"无映射"结论）或无须查询；false=网络/服务端异常，可重试。
        /// 已在会话缓存中的字体不重复上报；入参为空时也可纯用来送暂存墨迹图。
        /// 只有 WCF 成功应答才写缓存并确认墨迹图已送出。</summary>
        public static void QueryMappingsAsync(List<string> names, Action<bool> done)
        {
            // Names are filtered through the session cache below, so it must exist before the
            // loop.
            if (_mappingCache == null) _mappingCache = new Dictionary<string, MappingEntry>();

            var pending = new List<string>();
            if (names != null && names.Count > 0)
            {
                var seen = new HashSet<string>();
                foreach (string name in names)
                {
                    // Names longer than 256 characters are skipped and never reported.
                    if (string.IsNullOrEmpty(name) || name.Length > 256) continue;
                    // Names are deduplicated by normalized key, but the original spelling is what
                    // gets sent. For example, "Arial-Bold", "arialbold" and "Foo" give the keys
                    // "arialbold", "arialbold" and "foo", so the names sent are "Arial-Bold" and
                    // "Foo".
                    string key = NormalizeName(name);
                    if (key.Length == 0 || !seen.Add(key)) continue;   // 本批内去重
                    if (_mappingCache.ContainsKey(key)) continue;      // 会话内已查过（命中/无映射都缓存）
                    pending.Add(name);
                    // Names after the 50th new one are not sent in this call; since they are not
                    // cached, a later call picks them up.
                    if (pending.Count >= 50) break;                    // 服务端单批上限
                }
            }

            // Built before the early-exit check, because pending images alone justify a server
            // round trip. Its stale entries are removed even if no request is made.
            var images = BuildInkImagePayload();

            // The round trip is skipped only when there are neither new names nor images to send.
            if (pending.Count == 0)
            {
                if (images == null || images.Count == 0)
                {
                    PSDImport.PsdImportLog.Info(names == null || names.Count == 0 ? "[字体对照] 无未命中字体且无待送墨迹图，无需服务器往返" : "[字体对照] 会话缓存已覆盖全部未命中字体，无需服务器往返");
                    OnUi(() => { if (done != null) done(true); });
                    return;
                }
            }

            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            // An empty name list is still sent when images are pending, so the server receives the
            // images.
            client.QueryFontMappingsAsync(pending, images, (list, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                bool ok = false;
                if (ex == null && list != null)
                {
                    // 容量上限：满则整体清，防止内存无限增长
                    if (_mappingCache.Count >= MappingCacheLimit) _mappingCache.Clear();
                    // The cache is keyed by the PostScript name the server echoes back,
                    // normalized, not by the request name. Entries without a mapping are stored
                    // too.
                    foreach (FontMapping m in list)
                    {
                        if (m == null || string.IsNullOrEmpty(m.PostScript)) continue;
                        string key = NormalizeName(m.PostScript);
                        if (key.Length == 0) continue;
                        _mappingCache[key] = new MappingEntry
                        {
                            MappedFontId = string.IsNullOrEmpty(m.MappedFontId) ? null : m.MappedFontId,
                            IsSubstitute = m.IsSubstitute,
                            HasImage = m.HasImage
                        };
                    }
                    ok = true;
                    // 诊断日志：逐字体记录映射结果
                    int matched = 0;
                    foreach (FontMapping m in list)
                    {
                        if (m == null || string.IsNullOrEmpty(m.PostScript)) continue;
                        if (string.IsNullOrEmpty(m.MappedFontId)) PSDImport.PsdImportLog.Info("[字体对照] " + m.PostScript + " → 无映射（服务端已记 miss，待管理员补）");
                        else { matched++; PSDImport.PsdImportLog.Info("[字体对照] " + m.PostScript + " → " + m.MappedFontId); }
                    }
                    PSDImport.PsdImportLog.Info("[字体对照] 服务器查询成功: 上报 " + pending.Count + " 个, 命中映射 " + matched + " 个" + (pending.Count == 0 ? "（本次仅随对照送图）" : ""));
                    // Pending images are deleted only on this success path; on failure they stay
                    // in the collector and are picked up by the next BuildInkImagePayload.
                    ConfirmInkImagesSent(images);
                }
                else
                {
                    string why = ex != null ? ex.GetType().Name + ": " + ex.Message : "list=null";
                    PSDImport.PsdImportLog.Info("[字体对照] 服务器查询失败: " + why + "，本次仅本地对照" + (images != null && images.Count > 0 ? "（暂存墨迹图 " + images.Count + " 张保留，下次对照重试）" : "（下次导入重试）"));
                }
                // ok is false only on a transport error or a null list. A successful reply where
                // nothing matched still reports true.
                OnUi(() => { if (done != null) done(ok); });
            });
        }

        /// <summary>若对照缓存对该字体名有"平替"映射，返回映射字体；否则 null。</summary>
        public static FontClass MatchMappingCache(string fontName)
        {
            MappingEntry entry;
            // TryGetMappingEntry answers false for cached "no mapping" entries, so those fall
            // through to null here as well.
            if (!TryGetMappingEntry(fontName, out entry)) return null;
            // Only mappings the server flags as substitutes are applied automatically here.
            if (!entry.IsSubstitute) return null;
            return ResolveMappedFont(fontName, entry.MappedFontId, "平替");
        }

        /// <summary>对照缓存中有任何映射（含非平替）时返回其字体；否则 null。</summary>
        public static FontClass ResolveMapping(string fontName)
        {
            MappingEntry entry;
            if (!TryGetMappingEntry(fontName, out entry)) return null;
            return ResolveMappedFont(fontName, entry.MappedFontId, "替代");
        }

        /// <summary>对照缓存中有非平替映射时返回建议字体，否则 null。</summary>
        public static FontClass TryGetSuggestedFont(string fontName)
        {
            MappingEntry entry;
            if (!TryGetMappingEntry(fontName, out entry)) return null;
            // This check keeps each mapping on exactly one of the two paths: substitutes go
            // through MatchMappingCache and other mappings through this method.
            if (entry.IsSubstitute) return null;   // 平替走 MatchMappingCache 路径，不作"建议"
            return ResolveMappedFont(fontName, entry.MappedFontId, "建议字体");
        }

        /// <summary>对照缓存是否为该字体名记录了映射。</summary>
        public static bool HasMapping(string fontName)
        {
            MappingEntry entry;
            if (!TryGetMappingEntry(fontName, out entry)) return false;
            // TryGetMappingEntry already rejects entries without a MappedFontId, so any entry that
            // reaches here has one.
            return !string.IsNullOrEmpty(entry.MappedFontId);
        }

        /// <summary>从对照缓存中查找字体名记录：存在且有映射时返回 true。</summary>
        private static bool TryGetMappingEntry(string fontName, out MappingEntry entry)
        {
            entry = null;
            if (string.IsNullOrEmpty(fontName) || _mappingCache == null || _mappingCache.Count == 0) return false;
            string key = NormalizeName(fontName);
            if (key.Length == 0) return false;
            if (!_mappingCache.TryGetValue(key, out entry)) return false;
            // Cached "no mapping" results answer false, the same as names never queried.
            if (string.IsNullOrEmpty(entry.MappedFontId)) return false;
            return true;
        }

        /// <summary>由 MappedFontId 解析出可用的映射字体：先查字体池，
        /// 池内没有时退到服务器字体表 MatchCatalog。记 [字体对照·tag] 诊断日志。</summary>
        private static FontClass ResolveMappedFont(string fontName, string mappedId, string tag)
        {
            // The mapped ID is tried through MatchFontDirect first. If that finds nothing, it is
            // tried against the server catalog, which needs EnsureCatalogAsync to have succeeded.
            FontClass f = ValriLia.PSDImport.Builders.TextLayerBuilder.MatchFontDirect(mappedId);
            if (f == null) f = MatchCatalog(mappedId);
            if (f != null) PSDImport.PsdImportLog.Info("[字体对照·" + tag + "] \"" + fontName + "\" → " + (string.IsNullOrEmpty(f.FontFamily) ? f.ID : f.FontFamily));
            else PSDImport.PsdImportLog.Info("[字体对照·" + tag + "] 映射目标不可解析: \"" + fontName + "\" → \"" + mappedId + "\"（池/服务器表均无此目标，请检查 FontMapping.MappedFontId 填写）");
            return f;
        }

        /// <summary>组装随对照附送的暂存墨迹图/文字：清理无效或已有映射的条目，
        /// 当日已送或服务器已有图的只送文字，新图每批不超过 InkImageBatchCap 张。</summary>
        private static List<FontMappingImage> BuildInkImagePayload()
        {
            // Entries are only read here. Stale ones are removed at the end of this method, and
            // sent ones only after a successful reply.
            var pending = InkSnapshotCollector.PeekPendingUploads();   // 仅读不删：服务器应答后才确认
            if (pending.Count == 0) return null;

            var staleKeys = new List<string>();   // 需立刻清理的 key
            var refs = new List<FontMappingImage>();

            foreach (var kv in pending)
            {
                if (kv.Value == null) { staleKeys.Add(kv.Key); continue; }   // 缓存项缺失，兜底清理

                // An entry without an image is sent as text only, or dropped when it has no text
                // or its font already has a mapping.
                if (kv.Value.Jpg == null)
                {
                    // 无图：有文字且无映射时只送文字
                    if (string.IsNullOrEmpty(kv.Value.Text)) staleKeys.Add(kv.Key);
                    else if (KnownMapped(kv.Key)) staleKeys.Add(kv.Key);   // 已有映射不需文字登记
                    else refs.Add(new FontMappingImage { PostScript = kv.Key, ImageData = null, Text = kv.Value.Text });
                    continue;
                }
                // Images under 4096 bytes or over 1048576 bytes are dropped permanently, not
                // retried.
                if (kv.Value.Jpg.Length < 4096 || kv.Value.Jpg.Length > 1048576)
                {
                    PSDImport.PsdImportLog.Info("[墨迹上传] 丢弃（尺寸越界 " + kv.Value.Jpg.Length + " 字节，限 4KB~1MB）: " + kv.Key);
                    staleKeys.Add(kv.Key); continue;
                }

                // Relies on the mapping cache being filled, by LoadAllMappingsAsync or an earlier
                // query, for this check to remove anything.
                if (KnownMapped(kv.Key)) { staleKeys.Add(kv.Key); continue; }   // 服务器已有映射，不再采集

                // HasImage comes only from QueryMappingsAsync replies; entries from
                // LoadAllMappingsAsync always have it false.
                bool serverKnown = WasUploadedToday(kv.Key) || HasServerImage(kv.Key);
                if (serverKnown)
                {
                    // 当日已送或服务器已有图：不再送图，仅登记文字
                    if (!string.IsNullOrEmpty(kv.Value.Text)) refs.Add(new FontMappingImage { PostScript = kv.Key, ImageData = null, Text = kv.Value.Text });
                    continue;
                }

                // 批量上限：一次送不完的下次继续
                if (refs.Count < InkImageBatchCap)
                    refs.Add(new FontMappingImage { PostScript = kv.Key, ImageData = kv.Value.Jpg, Text = kv.Value.Text });
            }

            // Stale entries are deleted now, before the server call, regardless of its outcome.
            InkSnapshotCollector.RemovePendingUploads(staleKeys);

            if (refs.Count > 0)
            {
                int withImg = 0, textOnly = 0;
                foreach (var r in refs) { if (r.ImageData != null) withImg++; else textOnly++; }
                // The remainder is the pending entries that were neither dropped nor sent, such as
                // images beyond the batch cap; they stay in the collector for the next query.
                PSDImport.PsdImportLog.Info("[墨迹上传] 随对照附送: 图 " + withImg + " 张, 文字 " + textOnly + " 条" + (pending.Count > refs.Count ? "（剩 " + (pending.Count - staleKeys.Count - refs.Count) + " 条下次续送）" : ""));
            }
            return refs;
        }

        /// <summary>查询成功后确认已送出的暂存墨迹图（删除端侧缓存 + 记当日已发，减少下次重复上传）。</summary>
        private static void ConfirmInkImagesSent(List<FontMappingImage> images)
        {
            // Every sent entry is removed from the pending store, but only those that carried
            // image bytes are recorded in today's upload list.
            if (images == null || images.Count == 0) return;
            var keys = new List<string>();
            var imgKeys = new List<string>();
            foreach (var img in images)
            {
                if (img == null || string.IsNullOrEmpty(img.PostScript)) continue;
                keys.Add(img.PostScript);
                if (img.ImageData != null) imgKeys.Add(img.PostScript);
            }
            // Recording these keys makes the next BuildInkImagePayload send only the text for them
            // until the date changes.
            foreach (string k in imgKeys) MarkImgUploaded(k);
            // Removal happens after the upload list is updated.
            InkSnapshotCollector.RemovePendingUploads(keys);
            PSDImport.PsdImportLog.Info("[墨迹上传] 已随对照上送: 图 " + imgKeys.Count + " 张" + (imgKeys.Count > 0 ? "（当日不再送）" : "") + ", 文字 " + (keys.Count - imgKeys.Count) + " 条 → FontMapping.InkText");
        }

        private static void EnsureImgUploadList()
        {
            // The cached set is reused only while it belongs to today; after midnight the file is
            // read again.
            if (_imgUploadedToday != null && _imgUploadDate == DateTime.Today) return;
            var set = new HashSet<string>();
            try
            {
                using (var iso = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (iso.FileExists(ImgUploadListFile))
                    {
                        using (var sr = new System.IO.StreamReader(iso.OpenFile(ImgUploadListFile, System.IO.FileMode.Open)))
                        {
                            DateTime d;
                            // A file whose first line is not today's date leaves the set empty, so
                            // yesterday's keys are ignored and overwritten on the next save.
                            if (DateTime.TryParseExact(sr.ReadLine(), "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out d) && d == DateTime.Today)
                            {
                                string line;
                                while ((line = sr.ReadLine()) != null) { if (line.Length > 0) set.Add(line); }
                            }
                        }
                    }
                }
            }
            catch { }
            // Any read error also ends here with an empty set, so a corrupt file only causes
            // images to be sent again.
            _imgUploadedToday = set;
            _imgUploadDate = DateTime.Today;
        }

        private static void SaveImgUploadList()
        {
            try
            {
                using (var iso = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                using (var sw = new System.IO.StreamWriter(iso.CreateFile(ImgUploadListFile)))
                {
                    // The date written is the one the set was loaded for, which is the date
                    // EnsureImgUploadList checks on reload.
                    sw.WriteLine(_imgUploadDate.ToString("yyyy-MM-dd"));
                    foreach (string k in _imgUploadedToday) sw.WriteLine(k);
                }
            }
            catch { }
        }

        private static bool WasUploadedToday(string key)
        {
            lock (_imgLock)
            {
                EnsureImgUploadList();
                return _imgUploadedToday.Contains(key);
            }
        }

        private static void MarkImgUploaded(string key)
        {
            lock (_imgLock)
            {
                EnsureImgUploadList();
                // The whole file is rewritten only when the key is new.
                if (_imgUploadedToday.Add(key)) SaveImgUploadList();
            }
        }

        /// <summary>对照缓存中服务器是否已有该字体的墨迹图。</summary>
        private static bool HasServerImage(string fontKeyOrName)
        {
            if (string.IsNullOrEmpty(fontKeyOrName) || _mappingCache == null) return false;
            string key = NormalizeName(fontKeyOrName);
            if (key.Length == 0) return false;
            MappingEntry e;
            // False when the font was never queried, or when its entry came from
            // LoadAllMappingsAsync.
            return _mappingCache.TryGetValue(key, out e) && e.HasImage;
        }

        /// <summary>拉取完整映射表（GetAllFontMappings），把有映射的记录填入对照缓存。
        /// 失败时 done(false)，调用方回退为全量采集。</summary>
        public static void LoadAllMappingsAsync(Action<bool> done)
        {
            // Existing cache entries are kept; entries from the full table overwrite entries with
            // the same key, and this path does not apply MappingCacheLimit.
            if (_mappingCache == null) _mappingCache = new Dictionary<string, MappingEntry>();
            var client = WcfFactory<ServerFontServiceClient, IServerFontService>.CreateServiceClient();
            client.GetAllFontMappingsAsync((list, ex) =>
            {
                WcfFactory<ServerFontServiceClient, IServerFontService>.SafeClose(client);
                bool ok = false;
                if (ex == null && list != null)
                {
                    foreach (FontMapping m in list)
                    {
                        // Unlike QueryMappingsAsync, names without a mapping are not cached here,
                        // so they are still sent on a later query.
                        if (m == null || string.IsNullOrEmpty(m.PostScript) || string.IsNullOrEmpty(m.MappedFontId)) continue;   // 只存有映射记录
                        string key = NormalizeName(m.PostScript);
                        if (key.Length == 0) continue;
                        // HasImage is set to false because the full table does not supply it, so
                        // HasServerImage stays false for these keys until a query replies.
                        _mappingCache[key] = new MappingEntry
                        {
                            MappedFontId = m.MappedFontId,
                            IsSubstitute = m.IsSubstitute,
                            HasImage = false
                        };
                    }
                    ok = true;
                    int sub = 0;
                    // The substitute count covers the whole cache, including entries that were
                    // cached before this load.
                    foreach (MappingEntry e in _mappingCache.Values) if (e.IsSubstitute) sub++;
                    PSDImport.PsdImportLog.Info("[字体对照] 批处理预载完成: 映射 " + _mappingCache.Count + " 条（平替 " + sub + " / 非平替 " + (_mappingCache.Count - sub) + "），有映射字体不采墨迹");
                }
                else
                {
                    string why = ex != null ? ex.GetType().Name + ": " + ex.Message : "list=null";
                    PSDImport.PsdImportLog.Info("[字体对照] 批处理预载失败: " + why + "（本次全量采集，与旧行为一致）");
                }
                OnUi(() => { if (done != null) done(ok); });
            });
        }


        /// <summary>判断某字体名/PS 是否已有服务器映射（对照缓存）。</summary>
        private static bool KnownMapped(string fontKeyOrName)
        {
            // Normalizes the name the same way the cache keys were built, so a pending-upload key
            // in any spelling finds its entry.
            if (string.IsNullOrEmpty(fontKeyOrName) || _mappingCache == null) return false;
            string key = NormalizeName(fontKeyOrName);
            if (key.Length == 0) return false;
            MappingEntry e;
            return _mappingCache.TryGetValue(key, out e) && !string.IsNullOrEmpty(e.MappedFontId);
        }
    }
}

// Stands in for the site's ServerFontService (WCF), which can't be had: the server's fonts and the font mappings
// (a PostScript name that a design names, mapped to a server font, with its ink image and text) kept in the data folder:
// fonts/fonts.xml (the FontClass entries as the client sends them), fonts/ttf/<name>.ttf, fonts/mappings.xml,
// fonts/querylogs.xml, and the ink images where the client shows them (hosts/export.fontsite.example/DZFontImages/<name>.jpg).
// Customer fonts are also kept where the client downloads them (hosts/www.vendor.example/customerFonts/<ID>/<ID>.ttf).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ValriLia.Server
{
    /// <summary>
    /// Every operation reads the XML files it needs from disk and writes them back in full, so
    /// nothing is held in memory between calls.
    /// </summary>
    class Fonts
    {
        static readonly XNamespace Model = "http://schemas.datacontract.org/2004/07/ValriLia";
        static readonly XNamespace Reference = "http://schemas.datacontract.org/2004/07/ValriLia.ServerFontServiceReference";
        static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
        /// <summary>
        /// inkFolder and customerFolder sit under the data folder's hosts tree, at the places the
        /// client fetches files from.
        /// </summary>
        readonly string folder, inkFolder, customerFolder;

        public Fonts(string dataFolder)
        {
            folder = Path.Combine(dataFolder, "fonts");
            inkFolder = Path.Combine(dataFolder, "hosts", "export.fontsite.example", "DZFontImages");
            customerFolder = Path.Combine(dataFolder, "hosts", "www.vendor.example", "customerFonts");
            // The ttf and ink folders are made up front; a customer font's folder is made only
            // when that font is uploaded.
            Directory.CreateDirectory(Path.Combine(folder, "ttf"));
            Directory.CreateDirectory(inkFolder);
        }

        /// <summary>A name as the client's ServerFontPool.NormalizeName keys it: letters and digits, lower case.</summary>
        internal static string Normalize(string s) { return new string((s ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray()); }

        List<XElement> Load(string name)
        {
            string file = Path.Combine(folder, name + ".xml");
            // A missing file gives an empty list; otherwise the result is the root's child
            // elements, in file order.
            return File.Exists(file) ? XElement.Load(file).Elements().ToList() : new List<XElement>();
        }

        /// <summary>
        /// Writes the whole list under a root named after the file, replacing the file.
        /// </summary>
        void Save(string name, IEnumerable<XElement> items) { new XElement(name, items).Save(Path.Combine(folder, name + ".xml")); }

        static string Member(XElement e, string name)
        {
            // Members are found by local name alone, because entries arrive in the Model
            // namespace, the Reference namespace or none. A null element or a missing member gives
            // null.
            var m = e == null ? null : e.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return m == null ? null : m.Value;
        }

        public void Answer(SoapCall call, HttpListenerResponse response)
        {
            switch (call.Operation)
            {
                case "GetServerFonts":
                    // Each stored entry's members are wrapped again in a Model FontClass element.
                    call.Reply(response, Load("fonts").Select(f => new XElement(Model + "FontClass", f.Elements())).ToArray());
                    break;
                case "DownloadFontByPostScript":
                    string key = Normalize(call.Text("postscript"));
                    // An empty key finds nothing. Otherwise the normalized Postscript or
                    // FontFamily of a font must equal the key.
                    var font = Load("fonts").FirstOrDefault(f => key.Length > 0 && (Normalize(Member(f, "Postscript")) == key || Normalize(Member(f, "FontFamily")) == key));
                    // The file name is built the way UploadCustomerFont builds it: from the
                    // Postscript or, failing that, the FontFamily.
                    string ttf = font == null ? null : Path.Combine(folder, "ttf", Normalize(Member(font, "Postscript") ?? Member(font, "FontFamily")) + ".ttf");
                    bool found = ttf != null && File.Exists(ttf);
                    // Three parts go back: the Font (xsi:nil when none matched), the ttf as Base64
                    // (empty when missing), and Found, which is also false when the entry exists
                    // but its ttf file doesn't.
                    call.Reply(response, new object[] {
                        font == null ? new XElement(Reference + "Font", new XAttribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil", "true")) : new XElement(Reference + "Font", font.Elements()),
                        new XElement(Reference + "FontData", found ? Convert.ToBase64String(File.ReadAllBytes(ttf)) : ""),
                        new XElement(Reference + "Found", found ? "true" : "false") });
                    break;
                case "UploadCustomerFont":
                    var sent = call.Parameter("font");
                    var data = call.Bytes("ttfData");
                    string name = Normalize(Member(sent, "Postscript") ?? Member(sent, "FontFamily"));
                    // With no font, no name or no data, nothing is written and false is answered.
                    if (sent == null || name.Length == 0 || data.Length == 0) { call.Reply(response, false); break; }
                    File.WriteAllBytes(Path.Combine(folder, "ttf", name + ".ttf"), data);
                    var png = call.Bytes("previewPng");
                    if (png.Length > 0) File.WriteAllBytes(Path.Combine(folder, "ttf", name + ".png"), png);
                    string id = Member(sent, "ID");
                    // The ID becomes a folder and file name, so it is used only when it has no
                    // invalid file name characters and no "..". Otherwise the font is kept only in
                    // the ttf folder.
                    if (!string.IsNullOrEmpty(id) && id.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !id.Contains(".."))
                    {
                        Directory.CreateDirectory(Path.Combine(customerFolder, id));
                        File.WriteAllBytes(Path.Combine(customerFolder, id, id + ".ttf"), data);
                    }
                    // An entry with the same normalized name is replaced: the old one is dropped
                    // and the new one is appended at the end.
                    var fonts = Load("fonts").Where(f => Normalize(Member(f, "Postscript") ?? Member(f, "FontFamily")) != name).ToList();
                    fonts.Add(new XElement(Model + "FontClass", sent.Elements()));
                    Save("fonts", fonts);
                    call.Reply(response, true);
                    break;
                case "QueryFontMappings":
                    call.Reply(response, Query(call, response).ToArray());
                    break;
                case "GetAllFontMappings":
                    call.Reply(response, Load("mappings").Select(Wire).ToArray());
                    break;
                case "UpsertFontMappings":
                    var mappings = Load("mappings");
                    int added = 0, updated = 0;
                    // A missing mappings parameter gives an empty element, so there is nothing to
                    // do. Entries without a PostScript are skipped.
                    foreach (var m in (call.Parameter("mappings") ?? new XElement("none")).Elements())
                    {
                        string k = Normalize(Member(m, "PostScript"));
                        if (k.Length == 0) continue;
                        var old = mappings.FirstOrDefault(x => Normalize(Member(x, "PostScript")) == k);
                        // HasImage is set by whether the ink file exists, not by what the client
                        // sent. MissCount is carried over from the old mapping, or is 0 for a new
                        // one.
                        var item = Mapping(Member(m, "PostScript"), Member(m, "MappedFontId"), Member(m, "IsSubstitute") == "true",
                            File.Exists(InkFile(k)), Member(m, "InkText"), old == null ? 0 : int.Parse(Member(old, "MissCount") ?? "0"));
                        if (old == null) { mappings.Add(item); added++; } else { mappings[mappings.IndexOf(old)] = item; updated++; }
                    }
                    Save("mappings", mappings);
                    // The reply states how many mappings were added and how many were updated.
                    call.Reply(response, "新增 " + added + " 条，更新 " + updated + " 条");
                    break;
                case "DeleteInkImage":
                    string ink = InkFile(Normalize(call.Text("postScript")));
                    bool had = File.Exists(ink);
                    if (had) File.Delete(ink);
                    // HasImage is cleared even when there was no file, which creates the mapping
                    // if none existed; the InkText is kept.
                    SetHasImage(call.Text("postScript"), false, null);
                    // The reply is ok when a file was deleted and a not-found message otherwise.
                    call.Reply(response, had ? "ok" : "不存在");
                    break;
                case "ReplaceInkImage":
                    string k2 = Normalize(call.Text("postScript"));
                    var image = call.Bytes("imageData");
                    // Both a name and image bytes are needed; without them an error message is
                    // answered and nothing changes.
                    if (k2.Length == 0 || image.Length == 0) { call.Reply(response, "错误: 没有字体名或图片"); break; }
                    File.WriteAllBytes(InkFile(k2), image);
                    SetHasImage(call.Text("postScript"), true, null);
                    call.Reply(response, "ok");
                    break;
                case "OcrInkImage":
                    // No recognition here: the text is the one the ink image was sent with.
                    string n = Path.GetFileNameWithoutExtension(new Uri(call.Text("imageUrl") ?? "http://none/").AbsolutePath);
                    var known = Load("mappings").FirstOrDefault(x => Normalize(Member(x, "PostScript")) == Normalize(n));
                    call.Reply(response, known == null ? "" : Member(known, "InkText") ?? "");
                    break;
                case "GetFontMappingQueryLogs":
                    int top;
                    // A missing, unreadable or non-positive topN gives 50.
                    if (!int.TryParse(call.Text("topN"), out top) || top <= 0) top = 50;
                    // Logs are appended as they come, so reversing them puts the newest first.
                    call.Reply(response, Load("querylogs").AsEnumerable().Reverse().Take(top).Select(l => new XElement(Reference + "FontMappingQueryLog", l.Elements())).ToArray());
                    break;
                default:
                    throw new InvalidOperationException("The ServerFontService has no operation " + call.Operation + ".");
            }
        }

        /// <summary>
        /// Ink images are named by the normalized PostScript name.
        /// </summary>
        string InkFile(string normalized) { return Path.Combine(inkFolder, normalized + ".jpg"); }

        /// <summary>A FontMapping, its members in the order the data contract reads them.</summary>
        static XElement Mapping(string postScript, string mappedFontId, bool isSubstitute, bool hasImage, string inkText, int missCount)
        {
            return new XElement("FontMapping", new XElement("HasImage", hasImage ? "true" : "false"), new XElement("InkText", inkText ?? ""),
                new XElement("IsSubstitute", isSubstitute ? "true" : "false"), new XElement("MappedFontId", mappedFontId ?? ""),
                new XElement("MissCount", missCount), new XElement("PostScript", postScript ?? ""));
        }

        static XElement Wire(XElement mapping)
        {
            // Each member moves into the Reference namespace as a plain value, which suits the
            // flat members that Mapping writes.
            return new XElement(Reference + "FontMapping", mapping.Elements().Select(e => new XElement(Reference + e.Name.LocalName, e.Value)));
        }

        void SetHasImage(string postScript, bool hasImage, string inkText)
        {
            var mappings = Load("mappings");
            string k = Normalize(postScript);
            var old = mappings.FirstOrDefault(x => Normalize(Member(x, "PostScript")) == k);
            // old may be null, and Member then gives null: a new mapping has no font id, is not a
            // substitute and starts at MissCount 0. A null inkText keeps the old text.
            var item = Mapping(old == null ? postScript : Member(old, "PostScript"), Member(old, "MappedFontId"), Member(old, "IsSubstitute") == "true",
                hasImage, inkText ?? Member(old, "InkText"), old == null ? 0 : int.Parse(Member(old, "MissCount") ?? "0"));
            if (old == null) mappings.Add(item); else mappings[mappings.IndexOf(old)] = item;
            Save("mappings", mappings);
        }

        /// <summary>The mappings of the names asked for; the ink images sent are kept, the misses counted, the query logged.</summary>
        IEnumerable<XElement> Query(SoapCall call, HttpListenerResponse response)
        {
            // Sent ink images are written and marked first, so that the HasImage and InkImageGuid
            // worked out below see them. Images without a name or data are skipped, and data that
            // is not Base64 makes FromBase64String throw, which ends the query there.
            var images = (call.Parameter("images") ?? new XElement("none")).Elements().ToList();
            foreach (var image in images)
            {
                string k = Normalize(Member(image, "PostScript"));
                string data = Member(image, "ImageData");
                if (k.Length == 0 || string.IsNullOrEmpty(data)) continue;
                File.WriteAllBytes(InkFile(k), Convert.FromBase64String(data));
                SetHasImage(Member(image, "PostScript"), true, Member(image, "Text"));
            }
            var names = (call.Parameter("postScripts") ?? new XElement("none")).Elements().Select(e => e.Value).ToList();
            // The mappings are loaded only after SetHasImage has saved its changes; if they were
            // loaded earlier, the Save below would write over those changes.
            var mappings = Load("mappings");
            var answer = new List<XElement>();
            var items = new List<XElement>();
            int hits = 0, misses = 0;
            foreach (var name in names)
            {
                string k = Normalize(name);
                var m = mappings.FirstOrDefault(x => Normalize(Member(x, "PostScript")) == k);
                // A mapping counts as a hit only if it names a font. One with an empty
                // MappedFontId is a miss, just like an unknown name.
                if (m != null && !string.IsNullOrEmpty(Member(m, "MappedFontId"))) { hits++; answer.Add(m); }
                else
                {
                    misses++;
                    // A miss is stored with MissCount one higher, and a new name starts at 1. A
                    // name asked twice in one query finds the mapping its first miss added, so it
                    // ends at 2.
                    var item = Mapping(m == null ? name : Member(m, "PostScript"), Member(m, "MappedFontId"), Member(m, "IsSubstitute") == "true",
                        File.Exists(InkFile(k)), Member(m, "InkText"), (m == null ? 0 : int.Parse(Member(m, "MissCount") ?? "0")) + 1);
                    if (m == null) mappings.Add(item); else mappings[mappings.IndexOf(m)] = item;
                    answer.Add(item);
                }
                var a = answer.Last();
                // InkImageGuid is the normalized name when its ink image exists and empty
                // otherwise; PostScript is the name exactly as asked.
                items.Add(new XElement("FontMappingQueryItem", new XElement(Reference + "InkImageGuid", File.Exists(InkFile(k)) ? k : ""),
                    new XElement(Reference + "IsSubstitute", Member(a, "IsSubstitute")), new XElement(Reference + "MappedFontId", Member(a, "MappedFontId")),
                    new XElement(Reference + "PostScript", name)));
            }
            Save("mappings", mappings);
            var logs = Load("querylogs");
            // QueryAt is in local time. The counts are the hits, the misses, the images sent and
            // the names asked.
            logs.Add(new XElement("FontMappingQueryLog", new XElement(Reference + "CallerIp", call.RemoteAddress), new XElement(Reference + "FontNames", string.Join(",", names)),
                new XElement(Reference + "HitCount", hits), new XElement(Reference + "ImageCount", images.Count),
                new XElement(Reference + "Items", items.Select(i => new XElement(Reference + i.Name.LocalName, i.Elements()))),
                new XElement(Reference + "MissCount", misses), new XElement(Reference + "QueryAt", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffff")),
                new XElement(Reference + "QueryCount", names.Count)));
            Save("querylogs", logs);
            // Every answer, hit or miss, goes back in the Reference namespace, in the order the
            // names were asked.
            return answer.Select(Wire);
        }
    }
}

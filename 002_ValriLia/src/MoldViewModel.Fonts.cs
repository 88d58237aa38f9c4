using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Documents;
using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// The fonts the editor knows: the fonts installed on the computer (reported by the page's
    /// script), the user's own fonts (Config\fontconfig.txt, files in the store's "fonts" folder),
    /// the server fonts the font dialog merges in, and the fonts designs bring along.
    /// </summary>
    public partial class MoldViewModel
    {
        /// <summary>
        /// The call key the font initialisation expects from its callers.
        /// </summary>
        private const string FontInitKey = "asdfasdf#@#45aa#";

        public static List<FontClass> Fonts
        {
            get
            {
                if (fonts == null)
                    fonts = new List<FontClass>();
                return fonts;
            }
        }

        /// <summary>
        /// The fonts the text panels offer (ClientFonts) and those of the special characters (PIcFonts); MainPage
        /// raises their change when the installed fonts are known.
        /// </summary>
        public List<FontClass> ClientFonts
        {
            get { return Fonts.Where(p => p != null && !p.IsPic).ToList(); }
        }

        public List<FontClass> PIcFonts
        {
            get { return Fonts.Where(p => p != null && p.IsPic).ToList(); }
        }

        public FontClass SelectedCharFont
        {
            get { return selectedCharFont; }
            set { selectedCharFont = value; RaisePropertyChanged("SelectedCharFont"); }
        }

        /// <summary>
        /// Registers the installed fonts (a comma separated list of family names) and the user's
        /// own fonts. Runs once per list; later calls add only the names not known yet.
        /// </summary>
        public static void InitFonts(string key, string allfonts)
        {
            if (key != FontInitKey)
                return;
            if (!string.IsNullOrEmpty(allfonts))
            {
                initbywindowsfonts = true;
                foreach (string raw in allfonts.Split(','))
                {
                    string name = raw.Trim();
                    if (name == "" || regedFontsName.Contains(name))
                        continue;
                    regedFontsName.Add(name);
                    if (GetFontByFamily(name) != null)
                        continue;
                    Fonts.Add(new FontClass() { ID = name, FontFamily = name, FontName = name, Postscript = name, IsLocal = true, OrderID = Fonts.Count + 1 });
                }
            }
            InitSystemFonts1();
            loadCustomerFonts();
            isinitclientfonts = true;
            isfontinit = true;
        }

        /// <summary>
        /// The user's own fonts listed in Config\fontconfig.txt whose files are in the store.
        /// </summary>
        private static void loadCustomerFonts()
        {
            try
            {
                string configpath = Config.resourcePath + "\\Config\\fontconfig.txt";
                if (!File.Exists(configpath))
                    return;
                List<FontClass> saved;
                using (Stream stream = File.OpenRead(configpath))
                {
                    saved = new DataContractJsonSerializer(typeof(List<FontClass>)).ReadObject(stream) as List<FontClass>;
                }
                if (saved == null)
                    return;
                foreach (FontClass f in saved)
                {
                    if (f == null || Fonts.Any(p => p.ID == f.ID))
                        continue;
                    string file = LoadUtils.MakeFilePath("fonts", f.ID.Replace(".jpg", ".ttf").Replace(".png", ".ttf"));
                    if (!File.Exists(file))
                        continue;
                    f.FileInfo = new FileInfo(file);
                    f.IsCustomerFont = true;
                    f.IsLocal = true;
                    f.OrderID = lastorder--;
                    Fonts.Add(f);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes sure the fonts every export relies on (the default families) are known.
        /// </summary>
        public static void InitSystemFonts1()
        {
            foreach (string name in GlobalConfig.systemFonts)
            {
                if (GetFontByFamily(name) == null)
                    Fonts.Add(new FontClass() { ID = name, FontFamily = name, FontName = name, Postscript = name, IsLocal = true });
            }
        }

        /// <summary>
        /// Tells which fonts the design uses that are neither installed nor downloaded.
        /// </summary>
        public static void TestFontsExist()
        {
            MoldViewModel vm = MainPage.viewModel;
            if (vm == null)
                return;
            List<FontClass> used = new List<FontClass>();
            foreach (Paper p in vm.Papers)
                p.UsedFonts(used);
            List<string> missing = used.Where(f => f != null && !IsDownloaded(f)).Select(f => f.DisplayName).Distinct().ToList();
            if (missing.Count == 0)
                MessageBox.Show("所有字体都已就绪");
            else
                MessageBox.Show("以下字体未安装或未下载：\r\n" + string.Join("\r\n", missing.ToArray()));
        }

        private static bool same(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The font with this ID; text layers also keep a family or PostScript name there.
        /// </summary>
        public static FontClass GetFontByID(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            return Fonts.FirstOrDefault(p => p.ID == id)
                ?? Fonts.FirstOrDefault(p => same(p.FontFamily, id))
                ?? Fonts.FirstOrDefault(p => same(p.Postscript, id));
        }

        public static FontClass GetFontByFamily(string family)
        {
            if (string.IsNullOrEmpty(family))
                return null;
            return Fonts.FirstOrDefault(p => same(p.FontFamily, family));
        }

        /// <summary>
        /// The user's own (or installed) font of this family: the font dialog does not add a
        /// family twice.
        /// </summary>
        public static FontClass GetFontByFamily1(string family)
        {
            if (string.IsNullOrEmpty(family))
                return null;
            return Fonts.FirstOrDefault(p => p.IsLocal && same(p.FontFamily, family));
        }

        public static FontClass GetFontByPostScript(string postscript)
        {
            if (string.IsNullOrEmpty(postscript))
                return null;
            return Fonts.FirstOrDefault(p => same(p.Postscript, postscript));
        }

        /// <summary>
        /// A font by any of its names (PostScript name first, as design files write it).
        /// </summary>
        public static FontClass GetFontFamily(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return GetFontByPostScript(name)
                ?? GetFontByFamily(name)
                ?? Fonts.FirstOrDefault(p => same(p.FontName, name));
        }

        public static FontClass SearchFontByFontFamily(string family)
        {
            if (string.IsNullOrEmpty(family))
                return null;
            return GetFontByFamily(family)
                ?? Fonts.FirstOrDefault(p => same(p.FontName, family) || same(p.DisplayName, family))
                ?? GetFontByPostScript(family);
        }

        /// <summary>
        /// Whether the font's file can be read here (installed, in the store, or loaded).
        /// </summary>
        public static bool IsDownloaded(FontClass font)
        {
            if (font == null)
                return false;
            if (font.FontSource != null || font.bytes != null)
                return true;
            if (font.FileInfo != null && font.FileInfo.Exists)
                return true;
            if (font.IsLocal && !font.IsServerFont && !font.IsCustomerFont)
                return true;
            return LoadUtils.IsFontInStore(font.ID);
        }

        /// <summary>
        /// Whether the font suggested for an ink picture can be used for editing now; a missing
        /// suggestion needs nothing loaded.
        /// </summary>
        public static bool InkFontReady(FontClass font)
        {
            if (font == null)
                return true;
            if (font.IsServerFont || font.IsCustomerFont)
                return font.FontSource != null || (font.FileInfo != null && font.FileInfo.Exists);
            return IsDownloaded(font);
        }

        /// <summary>
        /// The font dialog's page: fonts of the kind (0 all, 1 installed, 2 the user's own) and
        /// sort (1 as added, 2 by name) that match the keywords.
        /// </summary>
        public static List<FontClass> SearchFonts(string keywords, int sort, int skip, int take, bool isPic, int type, out int total)
        {
            string key = (keywords ?? "").Trim().ToLower();
            IEnumerable<FontClass> query = Fonts.Where(p => p != null && p.IsPic == isPic);
            if (type == 1)
                query = query.Where(p => p.IsLocal && !p.IsCustomerFont);
            else if (type == 2)
                query = query.Where(p => p.IsCustomerFont);
            if (key != "")
                query = query.Where(p => (p.FontName != null && p.FontName.ToLower().Contains(key))
                    || (p.DisplayName != null && p.DisplayName.ToLower().Contains(key))
                    || (p.FontFamily != null && p.FontFamily.ToLower().Contains(key)));
            query = sort == 2 ? query.OrderBy(p => p.DisplayName) : query.OrderByDescending(p => p.OrderID);
            List<FontClass> all = query.ToList();
            total = all.Count;
            return all.Skip(Math.Max(0, skip)).Take(take).ToList();
        }

        public static int CustomerFontsCount(bool isPic)
        {
            return Fonts.Count(p => p.IsCustomerFont && p.IsPic == isPic);
        }

        /// <summary>
        /// Makes a font usable: a server or user font is downloaded, then every page takes it.
        /// </summary>
        public void LoadFont(FontClass font)
        {
            if (font == null)
                return;
            if (IsDownloaded(font) && (font.FontSource != null || !(font.IsServerFont || font.IsCustomerFont)))
            {
                applyFont(font);
                return;
            }
            Loader.ShowLoadingNoTimeout("正在加载字体，请稍候...");
            ServerFontPool.EnsureFontSourceAsync(font, ok =>
            {
                Loader.HideLoading();
                if (ok)
                    applyFont(font);
                else
                    MessageBox.Show(font.FontName + "加载失败");
            });
        }

        public void LoadFont(string fontid)
        {
            FontClass font = GetFontByID(fontid);
            if (font != null)
            {
                LoadFont(font);
                return;
            }
            Loader.ShowLoadingNoTimeout("正在查找字体，请稍候...");
            ServerFontPool.ResolveFontAsync(fontid, f =>
            {
                Loader.HideLoading();
                if (f == null)
                {
                    MessageBox.Show("找不到字体：" + fontid);
                    return;
                }
                if (!Fonts.Contains(f))
                    Fonts.Add(f);
                RaisePropertyChanged("ClientFonts");
                RaisePropertyChanged("PIcFonts");
                LoadFont(f);
            });
        }

        private void applyFont(FontClass font)
        {
            font.IsInMold = true;
            foreach (Paper p in papers)
                p.SetFontFamily(font);
        }

        /// <summary>
        /// Picks a font for a text layer in the font dialog (picture fonts for special characters).
        /// </summary>
        public void ChangeFont(ContainerBase container, bool ispic)
        {
            if (container == null)
                return;
            FontsDialog dialog = new FontsDialog(ispic);
            EventHandler closed = null;
            closed = (s, e) =>
            {
                dialog.Closed -= closed;
                FontClass font = dialog.ResultFile as FontClass;
                if (dialog.DialogResult != true || font == null)
                    return;
                if (!Fonts.Contains(font) && GetFontByID(font.ID) == null)
                    Fonts.Add(font);
                // the font lists offer it before the layer takes it
                RaisePropertyChanged("ClientFonts");
                RaisePropertyChanged("PIcFonts");
                if (container is TextContainer)
                    (container as TextContainer).FontClass = font;
                else if (container is PathTextContainer)
                    (container as PathTextContainer).FontClass = font;
                if (!IsDownloaded(font) || font.IsServerFont)
                    LoadFont(font);
            };
            dialog.Closed += closed;
            dialog.ShowDialog();
        }

        /// <summary>
        /// The text layers of the given pages (all pages when none are given).
        /// </summary>
        public void UsedFontText(List<ITextContainer> texts, List<int> pageindexs)
        {
            if (pageindexs == null || pageindexs.Count == 0)
            {
                foreach (Paper p in papers)
                    p.UsedFontText(texts);
                return;
            }
            foreach (int i in pageindexs)
            {
                if (i >= 0 && i < papers.Count)
                    papers[i].UsedFontText(texts);
            }
        }
    }
}

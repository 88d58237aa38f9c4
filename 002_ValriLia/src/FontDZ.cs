/*
 * Resolves a PostScript font name to a font ID. The shared static list is filled lazily on the
 * first lookup, from a JSON mapping file under the user's Documents folder, and only for users in
 * certain roles or with certain names. A normalized-name dictionary is then built once from that
 * list. A lookup tries a case-insensitive exact match first, then the normalized key. On a miss it
 * records the name to a text file for those same users and falls back to "SimHei".
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows;
namespace ValriLia
{
    public class FontDZList
    {
        /// <summary>
        /// Shared by every caller and null until the first lookup, which triggers loading.
        /// GetClientFontDuizhao both reads and adds to it, so the list must already exist when that
        /// method runs.
        /// </summary>
        public static List<FontDZ> fontDZList;
        private static void initFontDZList()
        {
            fontDZList = new List<FontDZ>();
        }

        /// <summary>
        /// Maps a normalized PostScript name to its FontID. It is built once from fontDZList, so
        /// entries added to the list later are not reflected here.
        /// </summary>
        private static Dictionary<string, string> _normalizedMap;

        /// <summary>
        /// Keys come from ServerFontPool.NormalizeName. Entries lacking a PostScript or FontID are
        /// skipped, and so are names that normalize to an empty string. When two entries share a
        /// key, the first in list order wins because later ones fail the ContainsKey check.
        /// </summary>
        private static void BuildNormalizedMap()
        {
            _normalizedMap = new Dictionary<string, string>(fontDZList.Count);
            foreach (FontDZ dz in fontDZList)
            {
                if (string.IsNullOrEmpty(dz.PostScript) || string.IsNullOrEmpty(dz.FontID)) continue;
                string key = ServerFontPool.NormalizeName(dz.PostScript);
                if (key.Length > 0 && !_normalizedMap.ContainsKey(key))
                    _normalizedMap[key] = dz.FontID;
            }
        }

        /// <summary>
        /// A name that differs from a list entry only in letter case returns that entry's FontID at
        /// the first step, before any normalization is tried.
        /// </summary>
        public static string GetFontDZbyPostScript(string postscript)
        {
            // On the first call only, the list is created and an attempt is made to fill it. If
            // the user is not permitted, the list stays empty and every lookup ends at the
            // default.
            if (fontDZList == null)
            {
                initFontDZList();
                GetClientFontDuizhao();
            }
            if (_normalizedMap == null)
                BuildNormalizedMap();

            // An exact match (ignoring case) is tried before the normalized lookup. Entries with
            // a null PostScript, and a null name, never match here.
            FontDZ temp = fontDZList.FirstOrDefault(p => p.PostScript != null && postscript != null && p.PostScript.ToUpper() == postscript.ToUpper());
            if (temp != null)
            {
                return temp.FontID;
            }
            if (!string.IsNullOrEmpty(postscript))
            {
                string key = ServerFontPool.NormalizeName(postscript);
                string mapped;
                if (key.Length > 0 && _normalizedMap.TryGetValue(key, out mapped))
                    return mapped;
            }
            // For a design-side user, a miss is appended to unexistfonts.txt together with
            // MoldViewModel.filepath. Any write error is swallowed, so the lookup still returns
            // the default.
            if (WebContext.Current.User.IsAuthenticated)
            {
                if (WebContext.Current.User.IsInRole("DesignManager") ||
                    WebContext.Current.User.IsInRole("DesignReleaser") ||
                    WebContext.Current.User.IsInRole("QuarafenManager") ||
                    WebContext.Current.User.DisplayName == "designer_one" || WebContext.Current.User.FriendlyName == "designer_one"
                    || WebContext.Current.User.DisplayName == "designer_two" || WebContext.Current.User.FriendlyName == "designer_two")//设计端调用
                {
                                       //把新的对照名的输入进去
                                        try
                                        {
                                            // As a side effect, this also resets the shared
                                            // GlobalConfig.InstallPath to the Documents subfolder.
                                            GlobalConfig.InstallPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\图旺旺";

                                            string strPath = GlobalConfig.InstallPath + "\\unexistfonts.txt";

                                            using (StreamWriter sw = new StreamWriter(strPath, true))//true代表文件后面的
                                            {
                                                sw.WriteLine(postscript + " " + MoldViewModel.filepath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                   
                }
            }


            // Returned for every unresolved name, including null and empty input.
            return "SimHei";
        }

        /// <summary>
        /// Merges entries from fontduizhao.txt, a JSON array of FontDZ objects, into fontDZList. An
        /// entry whose PostScript already exists (compared case-sensitively) is not added. Instead,
        /// a report line says whether its FontID differs from or matches the existing one.
        /// fontDZList must be non-null before this runs.
        /// </summary>
        public static void GetClientFontDuizhao()
        {
            if (WebContext.Current.User.IsAuthenticated)
            {
                if (WebContext.Current.User.IsInRole("DesignManager") ||
                    WebContext.Current.User.IsInRole("DesignReleaser") ||
                    WebContext.Current.User.IsInRole("QuarafenManager") ||
                    WebContext.Current.User.DisplayName == "designer_one" || WebContext.Current.User.FriendlyName == "designer_one"
                    || WebContext.Current.User.DisplayName == "designer_two" || WebContext.Current.User.FriendlyName == "designer_two")//设计端调用
                {
                    // Collects the duplicate report. The finally block shows it and appends it to
                    // hasexistfonts.txt, even when reading stopped partway on an exception.
                    string strhasExistedFont = "";
                    try
                    {
                        try
                        {
                            GlobalConfig.InstallPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\图旺旺";

                            string strpath = GlobalConfig.InstallPath + "\\fontduizhao.txt";

                            if (System.IO.File.Exists(strpath))
                            {
                                FileInfo info = new FileInfo(strpath);
                                using (Stream stream = info.OpenRead())
                                {
                                    if (stream != null)
                                    {
                                        var jsonReader = new DataContractJsonSerializer(typeof(List<FontDZ>));
                                        List<FontDZ> temp = jsonReader.ReadObject(stream) as List<FontDZ>;
                                        if (temp != null)
                                        {
                                            foreach (FontDZ dz in temp)
                                            {
                                                // Compares against the list as it grows, so a name
                                                // repeated within the same file is also reported as
                                                // a duplicate of its first occurrence.
                                                FontDZ existing = fontDZList.FirstOrDefault(p => p.PostScript == dz.PostScript);

                                                if (existing == null)
                                                {
                                                    fontDZList.Add(dz);
                                                }
                                                else if (existing.FontID != dz.FontID)
                                                {
                                                    strhasExistedFont += existing.PostScript + "旧的对照名id;" + existing.FontID + " 新的对照名id;" + dz.FontID + "\r\n";
                                                }
                                                else
                                                {
                                                    strhasExistedFont += existing.PostScript + "新旧对照一致" + existing.FontID + "\r\n";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no mapping file present, an empty one is created and
                                // nothing is loaded.
                                File.CreateText(strpath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Read or parse errors are shown to the user and are not rethrown.
                            MessageBox.Show(ex.Message);
                        }
                    }
                    finally
                    {
                        if (strhasExistedFont != "")
                        {
                            MessageBox.Show("这些已经建立过对照了\r\n" + strhasExistedFont);
                            try
                            {
                                GlobalConfig.InstallPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\图旺旺";

                                string strPath = GlobalConfig.InstallPath + "\\hasexistfonts.txt";

                                using (StreamWriter sw = new StreamWriter(strPath, true))//true代表文件后面的
                                {
                                    sw.Write(strhasExistedFont);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Serialized shape of one mapping entry: each JSON object in fontduizhao.txt carries
    /// PostScript and FontID. DataContractJsonSerializer does not run this constructor when
    /// reading.
    /// </summary>
    [DataContract]
    public class FontDZ
    {
        public FontDZ(string postscript, string fontid)
        {
            PostScript = postscript;
            FontID = fontid;
        }
        [DataMember]
        public string PostScript { get; set; }
        [DataMember]
        public string FontID { get; set; }
    }

    /// <summary>
    /// A pair of coordinates kept as strings exactly as given, with no parsing.
    /// </summary>
    public class StringPoint
    {
        public StringPoint(string x, string y)
        {
            X = x;
            Y = y;
        }
        public string X { get; set; }
        public string Y { get; set; }
    }
}

/*
 * Lists fonts from a domain data source and runs a one-at-a-time batch over font folders on local
 * disk. For each folder it loads the same-named .ttf, fills a FontClass from the font's name
 * tables and binds it to the view. After a 1000 ms timer it saves a PNG of the rendered preview
 * and measures glyph padding. It then appends an INSERT line and moves on to the next folder.
 * ProcessNextFont and FinishCurrentFont call each other through that timer, and the queue and
 * current-font fields carry state between them. The default constructor loads the data source,
 * while batch mode skips it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ServiceModel.DomainServices.Client;
using System.Globalization;
using System.Windows.Media.Imaging;
using ValriLia.Web.Services;
using System.Text;

namespace ValriLia.Views
{
    public partial class FontEditorForServer : UserControl
    {
        /// <summary>
        /// 服务器端字体批处理根目录
        /// </summary>
        const string FontBatchRoot = @"f:\CustomerFonts";

        /// <summary>
        /// 批处理生成的 INSERT 结果文件
        /// </summary>
        const string FontBatchLog = @"f:\FontClasses.txt";

        /// <summary>
        /// 批处理过程日志文件
        /// </summary>
        const string FontBatchLogFile = @"f:\FontBatch_log.txt";


        /// <summary>
        /// Chains with batchMode false, so a plain instance loads the data source at once.
        /// </summary>
        public FontEditorForServer()
            : this(false)
        {
        }

        /// <summary>
        /// batchMode=true 时用于批处理模式：不加载数据源。
        /// </summary>
        public FontEditorForServer(bool batchMode)
        {
            InitializeComponent();
            // In batch mode nothing is loaded; DataContext is set for each font by ProcessNextFont
            // instead.
            if (!batchMode)
            {
                this.productDomainDataSource.DomainContext = new ResourceDomainContext();
                this.productDomainDataSource.Load();
            }
        }

        #region 服务器端字体批处理

        /// <summary>
        /// The queue holds the folders still to visit. _currentFont and _currentDir carry one
        /// folder from ProcessNextFont across the timer to FinishCurrentFont, and the two counters
        /// go into the final summary.
        /// </summary>
        Queue<string> _fontDirs;
        FontClass _currentFont;
        string _currentDir;
        int _batchDone;
        int _batchSkip;


        /// <summary>
        /// 把一行文本追加到批处理过程日志文件（f:\FontBatch_log.txt）末尾，
        /// 保证即使客户端处理到一半出异常崩溃，也有完整过程记录可查。
        /// </summary>
        static void FontBatchLogWrite(string line)
        {
            // Any I/O error is swallowed, so a locked or missing log path never stops the batch.
            try
            {
                System.IO.File.AppendAllText(
                    FontBatchLogFile,
                    "[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + line + "\r\n",
                    Encoding.UTF8);
            }
            catch
            {
                // 日志写失败不影响批处理本身
            }
        }

        /// <summary>
        /// 扫描 f:\CustomerFonts 下每个子文件夹（文件夹名即字体名），
        /// 每个文件夹内应有同名的 .ttf / .png，用 ttf 预填字体信息并生成 png，
        /// 结果依次写入 f:\FontClasses.txt，过程写入 f:\FontBatch_log.txt。
        /// </summary>
        public void StartFontBatch()
        {
            try
            {
                if (!System.IO.Directory.Exists(FontBatchRoot))
                {          
                    MessageBox.Show("文件夹不存在：" + FontBatchRoot);
                    return;
                }
                var rr = new List<string>(System.IO.Directory.EnumerateDirectories(FontBatchRoot));
                var dirs = rr.ToArray();
                if (dirs.Length == 0)
                {
                    MessageBox.Show(FontBatchRoot + " 下没有字体文件夹");
                    return;
                }
                // Nothing is queued unless the user confirms; Cancel leaves earlier batch state
                // untouched.
                if (MessageBox.Show("共发现 " + dirs.Length + " 个字体文件夹，确定开始批处理？",
                    "服务器字体批处理", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }

                // Counters are reset on each run, but the output file is only appended to, so
                // INSERT lines pile up across runs.
                _fontDirs = new Queue<string>(dirs);
                _batchDone = 0;
                _batchSkip = 0;

                FontBatchLogWrite("======== 服务器字体批处理 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    + " ======== 共 " + dirs.Length + " 个文件夹，根目录 " + FontBatchRoot);

                // Only the first folder is started here; each later one is started by
                // FinishCurrentFont after its timer fires.
                ProcessNextFont();
            }
            catch (Exception ex)
            {
                FontBatchLogWrite("批处理启动失败：" + ex.Message);
                MessageBox.Show("批处理启动失败：" + ex.Message);
            }
        }

        void ProcessNextFont()
        {

            Helps.clearMemory(1000);


            // End of the chain: the view is unbound and the totals are logged and shown once.
            if (_fontDirs == null || _fontDirs.Count == 0)
            {
                _currentFont = null;
                this.DataContext = null;
                TT1.FontSource = null;
                FontBatchLogWrite("======== 批处理完成：成功 " + _batchDone + " 个，跳过 " + _batchSkip
                    + " 个，INSERT 已写入 " + FontBatchLog + " ========");
                MessageBox.Show("批处理完成：成功 " + _batchDone + " 个，跳过 " + _batchSkip + " 个。\r\n"
                    + "INSERT 语句已写入 " + FontBatchLog + "\r\n过程日志 " + FontBatchLogFile);
                return;
            }

            string dir = null;
            byte[] ttfBytes = null;
            // Dequeues until a usable folder is found; every folder passed over adds one to
            // _batchSkip.
            while (_fontDirs.Count > 0)
            {
                string candidate = _fontDirs.Dequeue();
                string candidateTtf = System.IO.Path.Combine(candidate, System.IO.Path.GetFileName(candidate) + ".ttf");
                // The .ttf must share the folder's name, e.g. folder Foo needs Foo\Foo.ttf.
                if (!System.IO.File.Exists(candidateTtf))
                {
                    _batchSkip++;
                    FontBatchLogWrite("跳过（无同名 ttf）：" + candidate);
                    continue;
                }
                string candidatePng = System.IO.Path.Combine(
                        candidate, System.IO.Path.GetFileName(candidate) + ".png");

                // An existing PNG marks the folder as already done, so a rerun after a crash
                // resumes where it stopped.
                if (System.IO.File.Exists(candidatePng))
                {
                    _batchSkip++;
                    FontBatchLogWrite("已经处理过了" + candidate );
                    continue;
                }
                try
                {
                    // ttfBytes and dir are set only together on a successful read, so both are
                    // null or both set after the loop.
                    ttfBytes = System.IO.File.ReadAllBytes(candidateTtf);
                    dir = candidate;
                    break;
                }
                catch (Exception ex)
                {
                    _batchSkip++;
                    FontBatchLogWrite("跳过（读取失败）：" + candidateTtf + " 异常：" + ex.Message);
                    MessageBox.Show("读取失败，跳过：" + candidateTtf + "\r\n" + ex.Message);
                }
            }

            // The loop exits without a folder only when the queue is empty, so this call goes
            // straight to the completion branch.
            if (dir == null || ttfBytes == null)
            {
                // 没有可处理的文件夹，直接收尾
                ProcessNextFont();
                return;
            }

            string folderName = System.IO.Path.GetFileName(dir);
            string ttfPath = System.IO.Path.Combine(dir, folderName + ".ttf");

            // 从 ttf 解析字体信息
            string parsedFamily = null;
            string parsedFullName = null;
            string parsedPostScript = null;
            try
            {
                // Parse failures are ignored; the fallbacks below fill in every name that stays
                // empty.
                var glyphParser = new GetPathHelper.TrueTypeGlyphParser(ttfBytes, 400, 0, false, false, false, 0);
                if (glyphParser.IsValid)
                {
                    parsedFamily = glyphParser.FamilyName;
                    parsedFullName = glyphParser.PreferredFullName;
                    parsedPostScript = glyphParser.PostScriptName;
                }
            }
            catch
            {
            }

            // 解析不到族名时用文件夹名
            if (string.IsNullOrEmpty(parsedFamily))
            {
                parsedFamily = folderName;
            }

            if (string.IsNullOrEmpty(parsedFullName))
            {
                parsedFullName = parsedFamily;
            }

            if (string.IsNullOrEmpty(parsedPostScript))
            {
                // Fallback PostScript name is the family with spaces removed, e.g. "My Font"
                // becomes "MyFont".
                parsedPostScript = parsedFamily.Replace(" ", "");
            }

            string fontFamily = parsedFamily;
            // The comparison ignores case, so "ABC" against folder "abc" keeps the parsed family;
            // any other mismatch takes the folder name.
            if (!string.Equals(parsedFamily, folderName, StringComparison.OrdinalIgnoreCase))
            {
                // 文件夹名与 ttf 族名不一致，以文件夹名为准
                fontFamily = folderName;
                FontBatchLogWrite("[" + folderName + "] 族名与文件夹名不一致（族名=" + parsedFamily + "），用户选择：" + fontFamily);
            }

            FontBatchLogWrite("[" + folderName + "] 开始处理：ttf=" + ttfPath + "（" + ttfBytes.Length + " 字节），"
                + "解析族名=" + parsedFamily + "，FontName=" + parsedFullName + "，PostScript=" + parsedPostScript + "，最终FontFamily=" + fontFamily);

            FontClass f = new FontClass();
            // The ID is the folder name plus .ttf, matching the file name the loop checked.
            f.ID = folderName + ".ttf";
            f.FontFamily = fontFamily;
            f.IsCustomerFont = true;
            f.FontName = parsedFullName;
            // The short name is the text before the first '(' cut to at most 8 characters, e.g.
            // "Foo Sans Bold(Light)" gives "Foo Sans".
            string subname = parsedFullName.Split(new char[] { '(' })[0];
            f.SubFontName = subname.Substring(0, Math.Min(8, subname.Length));
            f.Postscript = parsedPostScript;
            f.IsLocal = true;            
            // The font is served from the bytes held in memory, not from the file path.
            f.FontSource = new FontSource(new System.IO.MemoryStream(ttfBytes));

            _currentFont = f;
            _currentDir = dir;
       
            // Setting DataContext raises MyTextBlock2_DataContextChanged, which applies this font
            // to TT1.
            this.DataContext = f;    

            // 延迟 1000ms 后截图并写文件，中间让 UI 先完成字体切换与渲染
            UIHelper.SetTimeout(1000, () =>
            {
                FinishCurrentFont();
            });
        }
        /// <summary>
        /// Finishes the font that ProcessNextFont bound. On failure it counts a skip instead of a
        /// success, and the finally block unbinds the view either way, so the chain always goes on
        /// to the next folder.
        /// </summary>
        void FinishCurrentFont()
        {
            FontClass f = _currentFont;
            try
            {
                if (f != null)
                {
                    string folderName = System.IO.Path.GetFileName(_currentDir);
                    // The bitmap renders the element gggg as it looks right now, after the timer's
                    // delay.
                    WriteableBitmap captureBitmap = new WriteableBitmap(gggg, null);
                    string pngPath = System.IO.Path.Combine(_currentDir, folderName + ".png");
                    // Writing this PNG is also what makes later runs skip this folder.
                    System.IO.File.WriteAllBytes(pngPath, LoadUtils.ConvertToPNGStream(captureBitmap));
                    captureBitmap = null;

                    f.BaseLineOffset = this.TT1.BaselineOffset;

                    // getPadding writes Width and Height into the bound FontClass, which is f, so
                    // it must run before the INSERT is built.
                    getPadding();
                    AppendInsertSql(f);
                    _batchDone++;

                    FontBatchLogWrite("[" + folderName + "] 完成：缩略图=" + pngPath
                        + "，BaseLineOffset=" + f.BaseLineOffset + "，Width=" + f.Width + "，Height=" + f.Height + "，INSERT 已写入");
                }
            }
            catch (Exception ex)
            {
                _batchSkip++;
                FontBatchLogWrite("[" + (f == null ? "" : f.FontFamily) + "] 处理失败（跳过）：" + ex.GetType().Name + ": " + ex.Message);
                MessageBox.Show("处理失败，跳过：" + (f == null ? "" : f.FontFamily) + "\r\n" + ex.Message);
            }
            finally
            {
                _currentFont = null;
                this.DataContext = null;
                TT1.FontSource = null;
                Helps.clearMemory(1000);
            }

            // Called outside the try block, so a failed font still hands control to the next
            // folder.
            ProcessNextFont();
        }

        /// <summary>
        /// Null becomes empty and each quote is doubled, e.g. O'Neil becomes O''Neil.
        /// </summary>
        static string SqlEscape(string s)
        {
            return (s ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 生成批量插入 [ServerFontClass] 的 INSERT 语句，追加到 f:\FontClasses.txt。
        /// 字段：ID, FontFamily, FontName, Postscript, BaseLineOffset, FontGroup, Commercial, IsPic, IsCustomerFont, Height, Width, UpdateTime
        /// </summary>
        void AppendInsertSql(FontClass f)
        {
            // Numbers use the invariant culture with up to three decimals, e.g. 1.23456 becomes
            // 1.235. The fixed 0,0,0,1 fill FontGroup, Commercial, IsPic and IsCustomerFont in
            // that order.
            string sql = "INSERT INTO [dbo].[ServerFontClass] ([ID],[FontFamily],[FontName],[Postscript],[BaseLineOffset],"
                + "[FontGroup],[Commercial],[IsPic],[IsCustomerFont],[Height],[Width],[UpdateTime]) VALUES ("
                + "N'" + SqlEscape(f.ID) + "',"
                + "N'" + SqlEscape(f.FontFamily) + "',"
                + "N'" + SqlEscape(f.FontName) + "',"
                + "N'" + SqlEscape(f.Postscript) + "',"
                + f.BaseLineOffset.ToString("0.###", CultureInfo.InvariantCulture) + ","
                + "0,0,0,1,"
                + f.Height.ToString("0.###", CultureInfo.InvariantCulture) + ","
                + f.Width.ToString("0.###", CultureInfo.InvariantCulture) + ","
                + "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')";


            // Each call appends one line, so the file holds one INSERT per finished font.
            System.IO.File.AppendAllText(FontBatchLog, sql + "\r\n", new UTF8Encoding(true));
        }
     


        #endregion


        /// <summary>
        /// Measures ink offsets of the pre text block over five sample words and stores the results
        /// as Width and Height of the bound FontClass. For each word it renders pre to a bitmap and
        /// scans every column from i=1. In each column it stops at the first nonzero pixel and
        /// keeps the smallest column i and the smallest j seen. The two values are averaged over
        /// the words and subtracted from fixed constants.
        /// </summary>
        void getPadding()
        {
            //长宽高
            double finalpaddingLeft = 0;
            double finalpaddingBottom = 0;
            // 120 is the starting value for each word; if a word leaves no ink, 120 is what gets
            // added to the sum.
            int paddingLeft = 120;
            int paddingBottom = 120;

            // The original text is restored after each word, so the visible preview is left
            // unchanged.
            string pre1content = pre.Text;

            string[] words = new string[]{
                "请",
                "数",
                "l",
                "a",
                "g"
            };
            foreach (var word in words)
            {
                paddingLeft = 120;
                paddingBottom = 120;
                pre.Text = word;
                WriteableBitmap wbb = new WriteableBitmap(pre, null);


                for (int i = 1; i < wbb.PixelWidth; i++)
                {
                    for (int j = 1; j < wbb.PixelHeight; j++)
                    {
                        // This reads the pixel at column i, row j-1, so the recorded j is one more
                        // than the row of that pixel.
                        int p = wbb.Pixels[wbb.PixelWidth * (j - 1) + i];

                        if (p != 0)
                        {
                            if (i < paddingLeft)
                            {
                                paddingLeft = i;
                            }
                            if (j < paddingBottom)
                            {
                                paddingBottom = j;
                            }

                            // Only the first inked pixel of each column counts, which is the least
                            // j in that column.
                            break;
                        }
                    }
                }
                pre.Text = pre1content;
                // Minimums are reset for each word, so each addition is that word's own value.
                if (finalpaddingLeft == 0)
                {
                    finalpaddingLeft = paddingLeft;
                }
                else
                {
                    finalpaddingLeft += paddingLeft;
                }
                if (finalpaddingBottom == 0)
                {
                    finalpaddingBottom = paddingBottom;
                }
                else
                {
                    finalpaddingBottom += paddingBottom;
                }
            }

            // The division by 5 averages the five sample words.
            finalpaddingLeft = finalpaddingLeft / 5;
            finalpaddingBottom = finalpaddingBottom / 5;



            // Example: left values 3,4,5,6,7 sum to 25 and average 5, giving Width 7-5=2. Bottom
            // values averaging 21 give Height 69-21=48.
            finalpaddingLeft = 7 - finalpaddingLeft ;
            finalpaddingBottom = 69 - finalpaddingBottom ;

            (this.DataContext as FontClass).Width = finalpaddingLeft;
            (this.DataContext as FontClass).Height = finalpaddingBottom;


            this.widthpreview.Text = "W:" + finalpaddingLeft + "H:" + finalpaddingBottom ;
        }

 

        /// <summary>
        /// On a load error the message is shown and marked handled so the data source does not
        /// throw. Only a successful load measures padding.
        /// </summary>
        private void storeDomainDataSource_LoadedData(object sender, LoadedDataEventArgs e)
        {
            if (e.HasError)
            {
                MessageBox.Show(e.Error.Message);
                e.MarkErrorAsHandled();
                return;
            }
            getPadding();
        }

        /// <summary>
        /// Binds TT1 to the current FontClass, or clears its font source when nothing is bound, as
        /// happens between batch fonts.
        /// </summary>
        private void MyTextBlock2_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var font = this.DataContext as FontClass;

            if (font == null)
            {
                TT1.FontSource = null;
                return;
            }

            // The family name is set together with the in-memory FontSource, so TT1 can find that
            // family inside the embedded font.
            TT1.FontFamily = new FontFamily(font.FontFamily);
            TT1.FontSource = font.FontSource;
        }
    }
}

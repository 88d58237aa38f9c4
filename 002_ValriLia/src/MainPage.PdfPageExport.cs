/*
 * Exports the selected papers to PDF with PdfSharp, and can first turn text into vector outline
 * paths. getTextCurse builds outline or fill path strings on the chosen text containers, then
 * hands off to SavePDFDia. SavePDFDia sends a single page through one in-memory document and any
 * other page count through a cached per-page pipeline. Both pipelines advance one step per
 * UIHelper.SetTimeout callback, keep their position in captured local counters, and draw each page
 * with exportPdfPage. The paged pipeline writes each page to its own temporary PDF plus a JSON
 * signature file in a fixed directory keyed by a task fingerprint, so a later export of the same
 * pages can reuse unchanged pages before merging them into the file the user picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;


namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// 文字转曲后导出PDF
        /// </summary>
        /// <param name="UsedFonts1">需要转曲的文字的集合</param>
        /// <param name="pageindexs">需要导出的纸张索引集合</param>
        /// <param name="iscmyk">是否是CMYK模式</param>
        void getTextCurse(List<ITextContainer> UsedFonts1, List<int> pageindexs, bool iscmyk, bool isPrintBorder)
        {
            // The mask is shown before any work, and each exit path below hides it again before
            // calling SavePDFDia.
            Loader.ShowLoadingImageMask("初始化中，请稍侯...");
            // Containers that show a text stroke get an outline path in the first loop. Both sets
            // are lazy Where queries over UsedFonts1, so they are evaluated once when counted and
            // again when enumerated.
            IEnumerable<ITextContainer> strokeFontContainers = UsedFonts1.Where(p => p.ShowTextStroke);
            // Containers that get a fill path in the second loop. These are any container with a
            // stroke, so stroked text is in both sets and receives both OutLinePath and Path. They
            // also include bold text filled with an image or radial gradient brush, any font
            // family listed in hk, and, for the OSVersion1 values tested here, nonzero character
            // spacing on text that IsStringContainASC256 accepts after the same newline and tab
            // normalisation used below.
            IEnumerable<ITextContainer> normalFontContainers = UsedFonts1.Where(p =>
                                                                                p.ShowTextStroke ||
                                                                                (p.IsBold &&
                                                                                 (p.ForeFill.TypeBrush ==
                                                                                  TypeBrush.ImageBrush ||
                                                                                  p.ForeFill.TypeBrush ==
                                                                                  TypeBrush.RadialGradientBrush)) ||
                                                                                hk.Contains(p.FontFamily) ||
                                                                                (((MoldViewModel.OSVersion1 > 6.1) ||
                                                                                  (MoldViewModel.OSVersion1 == 1) ||
                                                                                  (MoldViewModel.OSVersion1 == 4)) &&
                                                                                 p.CharacterSpacing != 0 &&
                                                                                 Helps.IsStringContainASC256(p.Text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  "))));
            // With nothing to convert, the export goes straight on without touching any container.
            if (Helps.Count(strokeFontContainers) == 0 && Helps.Count(normalFontContainers) == 0)
            {
                Loader.HideLoading();
                SavePDFDia(pageindexs, iscmyk, false, isPrintBorder);
                return;
            }
            foreach (ITextContainer tx in strokeFontContainers)
            {
                // Line breaks are normalised to \n and each tab becomes two spaces before
                // ResetText adapts the text to the container's orientation.
                string text = tx.FixedText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
                string fixedtext = Helps.ResetText(text, tx.TextOrientation);
                // Cleared first so that an outline from an earlier export does not survive if path
                // generation fails below.
                tx.OutLinePath = null;
                // Text made only of line breaks, ASCII spaces and full-width spaces has nothing to
                // draw, so no path is built for it.
                if (fixedtext.Replace("\n", "").Replace(" ", "").Replace("　", "") == "" || fixedtext == "\n")
                {
                    tx.Path = "";
                    continue;
                }
                double FontSize = tx.FontSize;
                double LineHeight = tx.LineHeight;
                double CharacterSpacing = tx.CharacterSpacing;
                // Bold is not passed on for fonts whose family starts with Source Han. The test
                // uses the container's own FontClass, not the substitute chosen below.
                bool isBold = tx.IsBold && (tx.FontClass == null || !tx.FontClass.FontFamily.StartsWith("Source Han"));
                bool isItalic = tx.IsItalic;
                bool isUnderline = tx.IsUnderline;
                // A local font is used as is. A non-local font with FontGroup above 1 is replaced
                // by the first local font of the same group whose FontFamily differs from the
                // original ID. Every other case, including a null FontClass, falls back to the
                // font named 黑体.
                FontClass fc = tx.FontClass;
                if (tx.FontClass != null)
                {
                    if (!tx.FontClass.IsLocal)
                    {
                        if (tx.FontClass.FontGroup > 1)
                        {
                            FontClass fci = MoldViewModel.Fonts.FirstOrDefault(p =>
                                                                               p.IsLocal == true &&
                                                                               p.FontGroup == tx.FontClass.FontGroup &&
                                                                               p.FontFamily != tx.FontClass.ID);
                            if (fci != null)
                            {
                                fc = fci;
                            }
                            else
                            {
                                fc = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                            }
                        }
                        else
                        {
                            fc = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                        }
                    }
                }
                else
                {
                    fc = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                }
                string FontFamily = fc.FontFamily;
                bool IsCustomerFont = fc.IsCustomerFont;
                // Plain containers are measured only when FontSize, BaseHeight or BaseWidth is
                // still zero, and the font size is then derived from the container height. For
                // example, a Height of 60 and a measured height of 120 give FontSize = 60 *
                // FONT_BASE_SIZE / 120, half the base size, which is also written back to the
                // container.
                if (tx.GetType() != typeof(GridTextContainer) && tx.GetType() != typeof(SizeMarkContainer))
                {
                    if (FontSize == 0 || tx.BaseHeight == 0 || tx.BaseWidth == 0)
                    {
                        Size size = MeasureString(fixedtext, fc, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight);
                        FontSize = tx.Height * FONT_BASE_SIZE / size.Height;
                        tx.BaseHeight = size.Height;
                        tx.BaseWidth = size.Width;
                        tx.FontSize = FontSize;
                    }
                }
                else if (tx.GetType() == typeof(GridTextContainer))
                {
                    //计算偏移值
                    if (fc.BaseLineOffset == 0)
                    {
                        // Grid text keeps tx.FontSize unchanged; a measurement is made only while
                        // this font's BaseLineOffset is still zero.
                        double firstlineheight = 0;
                        // Only the side effect of MeasureString2 is wanted here, presumably
                        // filling fc.BaseLineOffset for the font. The firstlineheight output is discarded.
                        MeasureString2(fixedtext, fc, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight, FontSize,
                                       out firstlineheight);
                    }
                }
                else if (tx.GetType() == typeof(SizeMarkContainer))
                {
                    // Size marks are always re-measured. Their font size is FONT_BASE_SIZE times
                    // tx.FontSize over the measured height, kept in the local only, while the
                    // container's own FontSize stays as set.
                    var size = MeasureString(fixedtext, fc, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight);
                    FontSize = FONT_BASE_SIZE * tx.FontSize / size.Height;
                    tx.BaseHeight = size.Height;
                    tx.BaseWidth = size.Width;
                }
                else
                {
                    throw new Exception(tx.Text + "错误类型" + tx.GetType());
                }
                int alignment = (int)tx.TextAlign;
                // BaseLineOffset is held at FONT_BASE_SIZE, so it is scaled to the actual size; at
                // half the base size, an offset of 8 becomes 4.
                double offsety = fc.BaseLineOffset * FontSize / FONT_BASE_SIZE;
                try
                {
                    // The font is registered in FontPool before path generation, and the export
                    // cleanup clears the pool after the PDF is written.
                    RegisterFontToPool(fc);
                    // Grid line height is rescaled by FONT_BASE_SIZE / FontSize; other containers
                    // pass LineHeight unchanged.
                    double lheight = tx.GetType() != typeof(GridTextContainer) ? LineHeight : LineHeight * FONT_BASE_SIZE / FontSize;
                    double strenth = tx.Strenth;
                    // Strenth is passed only for the outline path; the fill path below passes 0 in
                    // the same position.
                    string path = GetPathHelper.GetTextPath1(fixedtext, FontFamily, fc.FontName, alignment,
                                                             lheight,
                                                             CharacterSpacing, FontSize, isBold, isItalic, isUnderline,
                                                             offsety, IsCustomerFont, strenth, fc.ID);
                    tx.OutLinePath = path;
                }
                catch (System.Exception ex)
                {
                    // A failure is reported for this container and the loop continues, with
                    // OutLinePath left null from the reset above.
                    MessageBox.Show(tx.Text + ",边框转曲失败！" + ex.Message);
                }
            }
            // The fill-path pass repeats the outline pass's text normalisation, font resolution,
            // Source Han bold rule and sizing rules, but writes its result to Path.
            foreach (ITextContainer tx in normalFontContainers)
            {
                string text = tx.FixedText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
                string fixedtext = Helps.ResetText(text, tx.TextOrientation);
                // Reset so that a failed or skipped container never keeps a path from an earlier
                // run.
                tx.Path = null;
                if (fixedtext.Replace("\n", "").Replace(" ", "").Replace("　", "") == "" || fixedtext == "\n")
                {
                    tx.Path = "";
                    continue;
                }
                FontClass fc = tx.FontClass;
                if (tx.FontClass != null)
                {
                    if (!tx.FontClass.IsLocal)
                    {
                        if (tx.FontClass.FontGroup > 1)
                        {
                            FontClass fci = MoldViewModel.Fonts.FirstOrDefault(p =>
                                                                               p.IsLocal == true &&
                                                                               p.FontGroup == tx.FontClass.FontGroup &&
                                                                               p.FontFamily != tx.FontClass.ID);
                            if (fci != null)
                            {
                                fc = fci;
                            }
                            else
                            {
                                fc = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                            }
                        }
                        else
                        {
                            fc = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                        }
                    }
                }
                else
                {
                    fc = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                }
                string FontFamily = fc.FontFamily;
                bool IsCustomerFont = fc.IsCustomerFont;
                // Unlike the first loop, FontSize is read after font resolution; the sizing rules
                // that follow are the same.
                double FontSize = tx.FontSize;
                if (tx.GetType() != typeof(GridTextContainer) && tx.GetType() != typeof(SizeMarkContainer))
                {
                    if (FontSize == 0 || tx.BaseHeight == 0 || tx.BaseWidth == 0)
                    {
                        Size size = MeasureString(fixedtext, fc, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight);

                        FontSize = tx.Height * FONT_BASE_SIZE / size.Height;
                        tx.BaseHeight = size.Height;
                        tx.BaseWidth = size.Width;
                        tx.FontSize = FontSize;
                    }
                }
                else if (tx.GetType() == typeof(GridTextContainer))
                {
                    //计算偏移值
                    if (fc.BaseLineOffset == 0)
                    {
                        double firstlineheight = 0;
                        MeasureString2(fixedtext, fc, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight, FontSize,
                                       out firstlineheight);
                    }
                }
                else if (tx.GetType() == typeof(SizeMarkContainer))
                {
                    var size = MeasureString(fixedtext, fc, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight);
                    FontSize = FONT_BASE_SIZE * tx.FontSize / size.Height;
                    tx.BaseHeight = size.Height;
                    tx.BaseWidth = size.Width;
                }
                else
                {
                    throw new Exception(tx.Text + "错误类型" + tx.GetType());
                }
                double LineHeight = tx.LineHeight;
                double CharacterSpacing = tx.CharacterSpacing;
                bool isBold = tx.IsBold && (tx.FontClass == null || !tx.FontClass.FontFamily.StartsWith("Source Han"));
                bool isItalic = tx.IsItalic;
                bool isUnderline = tx.IsUnderline;
                int alignment = (int)tx.TextAlign;
                double offsety = fc.BaseLineOffset * FontSize / FONT_BASE_SIZE;
                try
                {
                    RegisterFontToPool(fc);
                    double lheight = tx.GetType() != typeof(GridTextContainer) ? LineHeight : LineHeight * FONT_BASE_SIZE / FontSize;
                    // Stroke strength 0 sets this fill path apart from the outline path built with
                    // tx.Strenth.
                    string path = GetPathHelper.GetTextPath1(
                        fixedtext,
                        FontFamily,
                        fc.FontName,
                        alignment,
                        lheight,
                        CharacterSpacing,
                        FontSize,
                        isBold,
                        isItalic,
                        isUnderline,
                        offsety,
                        IsCustomerFont, 0, fc.ID);
                    tx.Path = path;
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(tx.Text + ",转曲失败！" + ex.Message);
                    // On failure Path is set to empty rather than left null, the same value used
                    // for blank text.
                    tx.Path = "";
                }
            }
            Loader.HideLoading();
            // isstringpath is passed as false here, whatever was converted above.
            SavePDFDia(pageindexs, iscmyk, false, isPrintBorder);
        }
        /// <summary>
        /// 另存为PDF的保存对话框
        /// </summary>
        private void SavePDFDia(List<int> pageindexs, bool iscmyk, bool isstringpath, bool isPrintBorder)
        {
            // 单页直接导出, 多页改用逐页独立导出后合并
            if (pageindexs.Count == 1)
            {
                SavePDFDiaSingleDocument(pageindexs, iscmyk, isstringpath, isPrintBorder);
            }
            else
            {
                // A count of zero also takes this branch, since only a count of exactly one
                // selects the single-document route.
                SavePDFDiaPaged(pageindexs, iscmyk, isstringpath, isPrintBorder);
            }
        }

        /// <summary>
        /// Builds every requested page into one PdfDocument, adding one page per timer callback,
        /// then asks for a file name and saves. The document lives in a captured local, and cleanup
        /// nulls it, which stops any further step.
        /// </summary>
        private void SavePDFDiaSingleDocument(List<int> pageindexs, bool iscmyk, bool isstringpath, bool isPrintBorder)
        {
            Loader.ShowLoadingImageMask(string.Format("正在生成第{0}页，共{1}页", 1, pageindexs.Count));
            UIHelper.SetTimeout(500, () =>
                {
                    PdfDocument document = new PdfDocument();
                    if (iscmyk)
                    {
                        // CMYK mode also embeds an output intent. The same pairing is repeated for
                        // every document created in this file.
                        document.Options.ColorMode = PdfColorMode.Cmyk;
                        EmbedCmykOutputIntent(document);
                    }
                    else
                    {
                        document.Options.ColorMode = PdfColorMode.Rgb;
                    }

                    // Runs at the end of every route: after saving, after a cancelled dialog,
                    // after a save error or after a page failure. It releases the document and
                    // font pool, hides the mask, frees memory and reselects a paper from
                    // selectedPaperIndex if SelectedPaper is null.
                    Action cleanup = () =>
                        {
                            if (document != null) document.Dispose();
                            document = null;
                            FontPool.Clear();
                            Loader.HideLoading();
                            clearMemory();
                            if (viewModel.SelectedPaper == null)
                                viewModel.SelectedPaper = viewModel.Papers[selectedPaperIndex];
                        };

                    // 递归逐页导出
                    int curidx = 0;
                    // exportNext is declared before it is assigned so the lambda can call itself.
                    // curidx is the position in pageindexs, not a paper index.
                    Action exportNext = null;
                    exportNext = () =>
                        {
                            // Stops the chain once cleanup has disposed of the document.
                            if (document == null) return;
                            if (curidx >= pageindexs.Count)
                            {
                                try
                                {
                                    SaveFileDialog sfd = new SaveFileDialog();
                                    // The default file name is the current local time written as
                                    // yyyyMMddHHmmss digits.
                                    sfd.DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                                    sfd.Filter = "PDF file format|*.pdf";
                                    // If the dialog is cancelled nothing is written, and the
                                    // finally block still runs cleanup.
                                    if (sfd.ShowDialog() == true)
                                    {
                                        Loader.ShowLoadingImageMask("正在写入PDF文件，请稍候");
                                        // Save writes to the stream from OpenFile, which is
                                        // disposed afterwards, and cleanup then runs in the
                                        // finally block.
                                        using (Stream fs = sfd.OpenFile())
                                        {
                                            document.Save(fs);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ClientLog.Error("Pdf.SavePDFDia", "SavePDFDia 保存pdf失败", ex);
                                    recoverPoint("导出pdf失败");
                                }
                                finally
                                {
                                    cleanup();
                                }
                                return;
                            }

                            int pageindex = pageindexs[curidx];
                            Loader.ShowLoadingImageMask(string.Format("正在生成第{0}页，共{1}页", curidx + 1, pageindexs.Count));
                            // Each page is exported in its own short timeout so the loading mask
                            // can repaint between pages.
                            UIHelper.SetTimeout(50, () =>
                                {
                                    try
                                    {
                                        var paper = viewModel.Papers[pageindex];
                                        // Visibility flags are refreshed before drawing, because
                                        // exportPdfPage skips containers that are not Visible.
                                        paper.UpdateIsVisibleInPaper();
                                        exportPdfPage(document, viewModel.Papers[pageindex], pageindex, isstringpath, isPrintBorder);
                                        curidx++;
                                        // The recursive call runs inside this callback, and it
                                        // schedules the following page through a new timeout.
                                        exportNext();
                                    }
                                    catch (Exception ex)
                                    {
                                        // A page failure logs the error, calls recoverPoint and
                                        // cleans up. No file is saved and the remaining pages are
                                        // dropped.
                                        ClientLog.Error("Pdf.SavePDFDia", "SavePDFDia 导出第" + pageindex + "页失败", ex);
                                        recoverPoint("导出pdf失败");
                                        cleanup();
                                    }
                                });
                        };
                    exportNext();
                });
        }

        /// <summary>PDF 多页导出临时目录</summary>
        static string GetPdfTempSessionDir()
        {
            // One fixed directory serves every export, and the fingerprint in task.txt records
            // which task its pages belong to. Config.resourcePath is preferred; otherwise the path
            // comes from the native helper.
            if (!string.IsNullOrEmpty(Config.resourcePath))
                return Config.resourcePath + "\\PDFtemp";
            return QuarafenNative.Utility.NativeDllHP.GetCALTEVOPath("PdfTemp");
        }

        static string GetPdfPageFilePath(string sessionDir, int pos)
        {
            // pos is the position in pageindexs, zero-padded to four digits: position 7 gives
            // page_0007.pdf, whatever paper index it maps to.
            return Path.Combine(sessionDir, string.Format("page_{0:D4}.pdf", pos));
        }

        static string GetPdfPageSigPath(string sessionDir, int pos)
        {
            // The signature sidecar shares the page file's number, for example page_0007.sig
            // beside page_0007.pdf.
            return Path.Combine(sessionDir, string.Format("page_{0:D4}.sig", pos));
        }

        /// <summary>
        /// Identifies an export task by file ID, the three option flags and the ordered page list.
        /// For file ID g with CMYK on, the other flags off and pages 0, 2 and 5, the result is
        /// g|cmyk=1|path=0|border=0|pages=0,2,5, with a trailing comma. Any change to the options,
        /// the file or the page order gives a different string, so the cache is not reused.
        /// </summary>
        static string BuildPdfSessionFingerprint(Guid fileid, List<int> pageindexs, bool iscmyk, bool isstringpath, bool isPrintBorder)
        {
            var sb = new StringBuilder(128);
            sb.Append(fileid.ToString("D"));
            sb.Append("|cmyk=").Append(iscmyk ? "1" : "0");
            sb.Append("|path=").Append(isstringpath ? "1" : "0");
            sb.Append("|border=").Append(isPrintBorder ? "1" : "0");
            sb.Append("|pages=");
            for (var i = 0; i < pageindexs.Count; i++)
                sb.Append(pageindexs[i]).Append(',');
            return sb.ToString();
        }

        /// <summary>
        /// Serialises the paper to JSON with a DataContractJsonSerializer created once per runtime
        /// type and kept in pdfSigSerializers. The text is compared as a whole with a page's .sig
        /// file, so any change to a serialised member makes that page non-reusable.
        /// </summary>
        static string BuildPageSig(Paper paper)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer ser;
            if (!pdfSigSerializers.TryGetValue(paper.GetType(), out ser))
            {
                ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(paper.GetType());
                pdfSigSerializers[paper.GetType()] = ser;
            }
            using (var ms = new MemoryStream())
            {
                ser.WriteObject(ms, paper);
                // Only the written length of the stream is decoded as UTF-8.
                return Encoding.UTF8.GetString(ms.ToArray(), 0, (int)ms.Length);
            }
        }

        /// <summary>
        /// Removes the directory and everything in it. Failures are logged, not thrown, so callers
        /// carry on.
        /// </summary>
        static void TryDeleteDirectory(string dir)
        {
            try { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
            catch (Exception ex) { ClientLog.Error("Pdf.TryDeleteDirectory", "删除PDF导出缓存目录失败: " + dir, ex); }
        }

        /// <summary>
        /// Starts a fresh session: the old directory and all cached pages are removed, then
        /// task.txt receives the fingerprint. The creation time of task.txt later drives the
        /// one-hour limit and the age shown to the user. Returns false if setup fails, and callers
        /// then fall back to the single-document export.
        /// </summary>
        static bool EnsurePdfSessionDir(string sessionDir, string fingerprint)
        {
            try
            {
                TryDeleteDirectory(sessionDir);
                Directory.CreateDirectory(sessionDir);
                File.WriteAllText(Path.Combine(sessionDir, "task.txt"), fingerprint);
                return true;
            }
            catch (Exception ex)
            {
                ClientLog.Error("Pdf.EnsurePdfSessionDir", "创建PDF导出缓存目录失败: " + sessionDir, ex);
                return false;
            }
        }

        /// <summary>
        /// A session is current only if task.txt exists, was created no more than one hour ago and
        /// holds exactly this fingerprint. Any error counts as a miss.
        /// </summary>
        static bool IsPdfSessionCurrent(string sessionDir, string fingerprint)
        {
            try
            {
                string fp = Path.Combine(sessionDir, "task.txt");
                if (!File.Exists(fp)) return false;
                if ((DateTime.Now - File.GetCreationTime(fp)).TotalHours > 1) return false;
                return File.ReadAllText(fp) == fingerprint;
            }
            catch (Exception ex)
            {
                ClientLog.Error("Pdf.IsPdfSessionCurrent", "检查PDF导出缓存失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 多页导出: 逐页独立导出为临时 PDF, 全部完成后合并保存.
        /// 临时 PDF 按导出任务指纹缓存, 再次导出时可复用内容未变化的页.
        /// </summary>
        void SavePDFDiaPaged(List<int> pageindexs, bool iscmyk, bool isstringpath, bool isPrintBorder)
        {
            // The fingerprint and directory are computed before the delay, from the file ID and
            // options at the time of the request.
            string fp = BuildPdfSessionFingerprint(viewModel.GetFileID(), pageindexs, iscmyk, isstringpath, isPrintBorder);
            string sessionDir = GetPdfTempSessionDir();
            Loader.ShowLoadingImageMask("正在检查导出缓存，请稍候");
            UIHelper.SetTimeout(500, () =>
            {
                bool cacheHit = false;
                try
                {
                    // The first page file must also exist, so a session whose first page never
                    // finished is treated as a miss and rebuilt.
                    cacheHit = IsPdfSessionCurrent(sessionDir, fp) && File.Exists(GetPdfPageFilePath(sessionDir, 0));
                }
                catch (Exception ex)
                {
                    ClientLog.Error("Pdf.SavePDFDiaPaged", "检查导出缓存失败", ex);
                    cacheHit = false;
                }
                if (!cacheHit)
                {
                    // A miss wipes the directory and exports every page. If the directory cannot
                    // be prepared, the whole export falls back to one in-memory document.
                    if (!EnsurePdfSessionDir(sessionDir, fp))
                    {
                        SavePDFDiaSingleDocument(pageindexs, iscmyk, isstringpath, isPrintBorder);
                        return;
                    }
                    // 重新导出
                    StartPagedExport(sessionDir, pageindexs, iscmyk, isstringpath, isPrintBorder, null);
                    return;
                }

                // 缓存命中: 异步比较 sig 找出可复用页
                ComparePdfSessionSigs(sessionDir, pageindexs, reusable =>
                {
                    // With no reusable page there is nothing to resume, so the session is rebuilt
                    // without asking.
                    if (reusable == null || reusable.Count == 0)
                    {
                        // 没有可复用页 (如签名文件全丢) — 重建全部
                        if (!EnsurePdfSessionDir(sessionDir, fp))
                        {
                            SavePDFDiaSingleDocument(pageindexs, iscmyk, isstringpath, isPrintBorder);
                            return;
                        }
                        StartPagedExport(sessionDir, pageindexs, iscmyk, isstringpath, isPrintBorder, null);
                        return;
                    }

                    // 询问续存
                    int total = pageindexs.Count;
                    int reusableCount = reusable.Count;
                    // changedCount covers both pages whose signature differs and pages that were
                    // never written; with 10 pages and 7 reusable, 3 are exported again.
                    int changedCount = total - reusableCount;
                    int ageMin = 0;
                    try
                    {
                        // The age comes from the creation time of task.txt, clamped at zero. A
                        // failure leaves it at 0, since it only feeds the message.
                        var age = DateTime.Now - File.GetCreationTime(Path.Combine(sessionDir, "task.txt"));
                        ageMin = (int)Math.Max(0, age.TotalMinutes);
                    }
                    catch { }

                    var r = MessageBox.Show(
                        string.Format("发现该文件未完成的导出缓存（{0} 分钟前创建）：\n" +
                                      "{1} 页内容未变化可直接复用；{2} 页已变化或未完成将重新导出。\n\n" +
                                      "[确定] 断点续存\n" +
                                      "[取消] 删除缓存并全部重新导出", ageMin, reusableCount, changedCount),
                        "断点续存", MessageBoxButton.OKCancel);

                    // Any answer other than OK discards the cache and exports every page.
                    if (r != MessageBoxResult.OK)
                    {
                        if (!EnsurePdfSessionDir(sessionDir, fp))
                        {
                            SavePDFDiaSingleDocument(pageindexs, iscmyk, isstringpath, isPrintBorder);
                            return;
                        }
                        StartPagedExport(sessionDir, pageindexs, iscmyk, isstringpath, isPrintBorder, null);
                        return;
                    }

                    // Resuming passes the reusable positions, and only the other positions are
                    // exported again.
                    StartPagedExport(sessionDir, pageindexs, iscmyk, isstringpath, isPrintBorder, reusable);
                });
            });
        }

        /// <summary>
        /// 异步比对每页 sidecar 与当前 paper JSON, 返回可复用 pos 集合.
        /// 缺失 .sig / .pdf / JSON 不等则视为需要重导.
        /// </summary>
        void ComparePdfSessionSigs(string sessionDir, List<int> pageindexs, Action<HashSet<int>> done)
        {
            // Checks one position per 20 ms timeout so the UI stays responsive while each paper is
            // serialised, and calls done after the last position. A position is reusable only if
            // both its files exist, its paper index is in range and the signature text matches. An
            // exception is only logged and leaves the position out.
            var reusable = new HashSet<int>();
            int pos = 0;
            Action step = null;
            step = () =>
            {
                if (pos >= pageindexs.Count)
                {
                    done(reusable);
                    return;
                }
                UIHelper.SetTimeout(20, () =>
                {
                    try
                    {
                        string pdfPath = GetPdfPageFilePath(sessionDir, pos);
                        string sigPath = GetPdfPageSigPath(sessionDir, pos);
                        int idx = pageindexs[pos];
                        // The range check stops a cached page from being compared against a paper
                        // index that no longer exists.
                        if (File.Exists(pdfPath) && File.Exists(sigPath) &&
                            idx >= 0 && idx < viewModel.Papers.Count &&
                            BuildPageSig(viewModel.Papers[idx]) == File.ReadAllText(sigPath))
                        {
                            reusable.Add(pos);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLog.Error("Pdf.ComparePdfSessionSigs", "比对页签名失败, pos=" + pos, ex);
                    }
                    // pos advances even after an exception, so one bad page never stalls the walk.
                    pos++;
                    step();
                });
            };
            step();
        }

        /// <summary>通过局部变量状态机驱动逐页导出 + 合并.</summary>
        void StartPagedExport(string sessionDir, List<int> pageindexs, bool iscmyk, bool isstringpath, bool isPrintBorder, HashSet<int> reusable)
        {
            // Unlike the single-document cleanup, there is no document to dispose of here, and
            // cached files in sessionDir are left in place.
            Action cleanup = () =>
            {
                FontPool.Clear();
                Loader.HideLoading();
                clearMemory();
                if (viewModel.SelectedPaper == null)
                    viewModel.SelectedPaper = viewModel.Papers[selectedPaperIndex];
            };

            // 状态机：逐页导出为临时PDF并写盘，全部完成后进入合并阶段
            int cur = 0;
            // cur is the position in pageindexs shared by all steps. exportNext handles one
            // position per callback and calls mergePhase once cur passes the end.
            Action exportNext = null;
            Action mergePhase = null;
            exportNext = () =>
            {
                if (cur >= pageindexs.Count)
                {
                    mergePhase();
                    return;
                }

                int pageindex = pageindexs[cur];

                // 断点续传: 已完好的页直接跳过
                if (reusable != null && reusable.Contains(cur))
                {
                    // Reused positions keep their existing page and sig files untouched.
                    cur++;
                    UIHelper.SetTimeout(2, exportNext); // 把UI线程还给进度条渲染, 2ms 让步即可
                    return;
                }

                Loader.ShowLoadingImageMask(string.Format("正在生成第{0}页，共{1}页", cur + 1, pageindexs.Count));
                // Each page export is bracketed by BeginLongRun and EndLongRun; EndLongRun is
                // called on both outcomes below.
                ClientLog.BeginLongRun("Pdf.SavePDFDiaPaged.Page", string.Format("分段导出PDF 第{0}/{1}页", cur + 1, pageindexs.Count));
                UIHelper.SetTimeout(0, () =>
                {
                    Exception blockEx = null;
                    try
                    {
                        var paper = viewModel.Papers[pageindex];
                        paper.UpdateIsVisibleInPaper();
                        // Each page gets its own document, which is saved and disposed of before
                        // the next page starts.
                        using (PdfDocument pageDoc = new PdfDocument())
                        {
                            if (iscmyk)
                            {
                                pageDoc.Options.ColorMode = PdfColorMode.Cmyk;
                                EmbedCmykOutputIntent(pageDoc);
                            }
                            else
                            {
                                pageDoc.Options.ColorMode = PdfColorMode.Rgb;
                            }
                            exportPdfPage(pageDoc, viewModel.Papers[pageindex], pageindex, isstringpath, isPrintBorder);
                            string tmpPath = GetPdfPageFilePath(sessionDir, cur);
                            string tmpPath2 = tmpPath + ".new";
                            // The page is saved under a .new name and then moved onto
                            // page_NNNN.pdf. The final name therefore appears only after Save has
                            // finished, and a failed save leaves no page file for the compare or
                            // merge steps to find.
                            pageDoc.Save(tmpPath2);
                            try { if (File.Exists(tmpPath)) File.Delete(tmpPath); } catch { }
                            File.Move(tmpPath2, tmpPath);
                            // The sig is written after the page file. A failure here is only
                            // logged and does not stop the export.
                            try { File.WriteAllText(GetPdfPageSigPath(sessionDir, cur), BuildPageSig(paper)); } catch (Exception ex) { ClientLog.Error("Pdf.StartPagedExport.sig", "写 sig 失败, cur=" + cur, ex); }
                        }
                    }
                    catch (Exception ex) { blockEx = ex; }
                    // 释放 UI 线程刷新进度条
                    UIHelper.SetTimeout(0, () =>
                    {
                        // On failure cur is not advanced, and the files already written stay with
                        // task.txt, so an export of the same task within the hour can resume from
                        // them.
                        if (blockEx != null)
                        {
                            ClientLog.Error("Pdf.SavePDFDiaPaged", "分段导出PDF失败, 第" + (cur + 1) + "页", blockEx);
                            ClientLog.EndLongRun("Pdf.SavePDFDiaPaged.Page");
                            recoverPoint("导出pdf失败");
                            cleanup();
                        }
                        else
                        {
                            ClientLog.EndLongRun("Pdf.SavePDFDiaPaged.Page");
                            cur++;
                            UIHelper.SetTimeout(0, exportNext);
                        }
                    });
                });
            };

            // The save dialog comes first. Cancelling runs cleanup but keeps the session
            // directory, so the pages remain available for a resume.
            mergePhase = () =>
            {
                Loader.ShowLoadingImageMask("正在合并PDF页面，请稍候");
                UIHelper.SetTimeout(500, () =>
                {
                    var dlg = new SaveFileDialog();
                    dlg.DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                    dlg.Filter = "PDF file format|*.pdf";
                    bool? chosen = dlg.ShowDialog();
                    if (chosen != true)
                    {
                        cleanup();
                        return;
                    }

                    using (var merged = new PdfDocument())
                    {
                        if (iscmyk)
                        {
                            merged.Options.ColorMode = PdfColorMode.Cmyk;
                            EmbedCmykOutputIntent(merged);
                        }
                        else
                        {
                            merged.Options.ColorMode = PdfColorMode.Rgb;
                        }

                        // Pages are appended in pageindexs order, each taken from the first page
                        // of its imported file. A page's PDF and sig are deleted once it has been
                        // added.
                        for (int i = 0; i < pageindexs.Count; i++)
                        {
                            string pagePath = GetPdfPageFilePath(sessionDir, i);
                            // A missing page file ends the merge without writing any output. Pages
                            // merged before it have already had their files deleted.
                            if (!File.Exists(pagePath))
                            {
                                ClientLog.Error("Pdf.SavePDFDiaPaged.Merge", string.Format("分段导出PDF合并失败, 缺少第{0}页临时文件", i + 1), null);
                                recoverPoint("导出pdf失败");
                                cleanup();
                                return; // 缓存已损坏, 下次导出会自动重建
                            }
                            using (var tmp = PdfReader.Open(pagePath, PdfDocumentOpenMode.Import))
                            {
                                merged.AddPage(tmp.Pages[0]);
                            }
                            File.Delete(pagePath);
                            File.Delete(GetPdfPageSigPath(sessionDir, i));
                        }

                        // 合并完成, 清理缓存
                        try
                        {
                            // The session directory is removed before the merged document is
                            // written, so if the save below fails there are no cached pages to
                            // resume from.
                            TryDeleteDirectory(sessionDir);
                        }
                        catch (Exception ex)
                        {
                            ClientLog.Error("Pdf.SavePDFDiaPaged", "清理PDF导出缓存失败", ex);
                        }

                        try
                        {
                            // The stream is opened on the file chosen in the dialog, and cleanup
                            // runs in finally whether or not Save succeeds.
                            using (Stream fs = dlg.OpenFile())
                            {
                                merged.Save(fs);
                            }
                        }
                        catch (Exception ex)
                        {
                            ClientLog.Error("Pdf.SavePDFDiaPaged", "合并后保存PDF失败", ex);
                            recoverPoint("导出pdf失败");
                        }
                        finally
                        {
                            cleanup();
                        }
                    }
                });
            };

            // Starts the chain; every later step is driven by timeouts.
            exportNext();
        }

        /// <summary>
        /// Adds one page to document, sizes it from the paper and fills it white. It then draws the
        /// background, every qualifying container in collection order, and endpage's additions. A
        /// container error is shown in a message box and rethrown, so the export pipelines see the
        /// failure.
        /// </summary>
        private void exportPdfPage(PdfDocument document, Paper paper, int index, bool isstringpath, bool isPrintBorder)
        {
            PdfPage docpage = document.AddPage();
            // Paper size in pixels is converted to inches by GlobalConfig.DPI and then to points.
            // With a DPI of 300, a width of 2480 gives about 8.27 inches, or 595.2 points.
            double width = new XUnit(paper.Width / GlobalConfig.DPI, XGraphicsUnit.Inch).Point;
            double height = new XUnit(paper.Height / GlobalConfig.DPI, XGraphicsUnit.Inch).Point;
            docpage.Width = width;
            docpage.Height = height;

            // Drawing uses a top-down coordinate system. The saved state lets any state changes
            // made while drawing the background be undone before containers are drawn.
            XGraphics dc = XGraphics.FromPdfPage(docpage, XPageDirection.Downwards);
            XGraphicsState beforeclip = dc.Save();
            dc.DrawRectangle(new XSolidBrush(XColors.White), 0, 0, width, height);

            // The paper's ListBoxItem and its ItemsControl are looked up from PaperLBX and passed
            // to the background and container drawing.
            var lbItem = PaperLBX.ItemContainerGenerator.ContainerFromItem(paper);

            var cc = GetClickedItem(lbItem, typeof(ListBoxItem));
            var itemsControl = (ItemsControl)((GetClickedItem(cc, typeof(ItemsControl))));

            drowPaperBackground(document, paper, dc, cc);

            dc.Restore(beforeclip);

            try
            {
                foreach (var item in paper.Containers)
                {
                    try
                    {
                        // Hidden, fully transparent or empty containers are skipped, as are any
                        // that do not cross the paper area.
                        if ((item.IsVisible == Visibility.Visible && item.Opacity > 0 && !item.IsEmpty()))
                        {
                            if (Helps.IsCrossWithPaper(paper.Width, paper.Height, item))
                            {
                                Rect clipRect = new Rect();
                                // Each container is drawn inside its own saved graphics state,
                                // restored afterwards so that clipping or transforms from one
                                // container do not reach the next.
                                beforeclip = dc.Save();
                                if (!clipRect.Equals(new Rect()) && item.IsShowEffects())
                                {
                                    clipRect.Y = clipRect.Y - 40 - item.BorderThickness + (item.CanvasTop);
                                    clipRect.X = clipRect.X - 40 - item.BorderThickness + (item.CanvasLeft);
                                    clipRect.X = clipRect.X / fix;
                                    clipRect.Y = clipRect.Y / fix;
                                    clipRect.Width = clipRect.Width / fix;
                                    clipRect.Height = clipRect.Height / fix;
                                    dc.IntersectClip(clipRect);
                                }
                                DrawContainer(document, dc, item, itemsControl, paper, isstringpath);
                                dc.Restore(beforeclip);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Selecting the failing paper and container before rethrowing points the
                        // user at the layer that broke the export.
                        viewModel.SelectedPaper = paper;
                        viewModel.SelectedContainer = item;
                        throw ex;
                    }
                }
            }
            catch (OutOfMemoryException ex1)
            {
                // An out-of-memory failure shows its own message, disposes of the graphics and
                // rethrows to the caller.
                MessageBox.Show(string.Format("选定的图层导致保存失败,错误原因：内存不足！\r\n解决办法：\r\n1.保存快照或源文件后重启再试;\r\n2.点击菜单栏[压缩]按钮后再试;\r\n3.联系客服qq：{0}。", GlobalConfig.ServieQQ));
                dc.Dispose();
                throw ex1;
            }
            catch (Exception ex)
            {
                // Messages containing index suggest saving with outlined text instead; all other
                // errors get the general advice.
                if (ex.Message.Contains("index"))
                {
                    MessageBox.Show(string.Format("选定的图层导致保存失败！\r\n解决办法：\r\n1.保存为pdf转曲（最后一项）;\r\n2.联系客服qq：{0}。\r\n错误信息:{1}", GlobalConfig.ServieQQ, ex.Message));
                }
                else
                {
                    MessageBox.Show(string.Format("选定的图层导致保存失败！\r\n解决办法：\r\n1.保存快照或源文件后重启再试;\r\n2.点击菜单栏[压缩]按钮后再试;\r\n3.联系客服qq：{0}。\r\n错误信息:{1}", GlobalConfig.ServieQQ, ex.Message));
                }
                dc.Dispose();
                throw ex;
            }
            // endpage runs only after every container has drawn without error and receives
            // isPrintBorder; the graphics are disposed of after it.
            endpage(document, paper, dc, isPrintBorder);
            dc.Dispose();
        }
    }
}

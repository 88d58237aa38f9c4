/*
 * Turns the current media project into a video or GIF file and exports document pages to a PDF
 * that can resume after a failure. For video, ffmpeg command pieces are packed into batches no
 * longer than blocksize and run one after another through the shell. After each batch, the code
 * polls for that batch's output file, then offers the finished file to the user to save. For PDF,
 * each page is written to its own file in a session folder, next to a signature of the page's
 * state. A later export skips pages whose signature still matches, then merges all page files into
 * one document. Both PDF flows chain timer callbacks that share captured counters, and the end of
 * the file holds plain data classes for API replies and product records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using QuarafenNative.Utility;


namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Command text is built in a fixed order: child clips first (their audio, video, then a
        /// joining command), then the main pieces, then the main audio and the final command.
        /// parapaper is the batch being filled and paraBlocks collects closed batches; the last
        /// partial batch is added at the end. Any piece longer than blocksize can never fit a
        /// batch, so generation stops and the history is restored.
        /// </summary>
        private void GenerateMediaFile(string format, string parapaper, string firstpaperico, List<string> paraBlocks, List<string> paraBlocks1, int fps, bool ismorecolor)
        {
            // filefullpath1 is the final output; the save step later checks that it exists before
            // offering the save dialog.
            string fileName = Mediaframeparas.Filename + format;
            string filefullpath1 = LoadUtils.MakeFilePath("mett", fileName);
            if (ChildMediaframeparass != null)
            {
                foreach (MediaPaper paper in Mediaframeparas.MediaPapers)
                {
                    // Both branches reset CalCuteDurationPlus from CalCuteDuration on every paper,
                    // so it always starts from the base duration before GetParas reads the papers.
                    paper.CalCuteDurationPlus = paper.CalCuteDuration;
                    foreach (MediaFrame frame in paper.Frames)
                    {
                        // A frame belongs to a child when its FilePath equals mettshort plus the
                        // child's Filename plus ".mov"; the break below stops at the first
                        // matching frame in each paper.
                        MediaFrameParas childFrame = ChildMediaframeparass.FirstOrDefault(pg => mettshort + pg.Filename + ".mov" == frame.FilePath);
                        if (childFrame != null)
                        {
                            frame.HasV = childFrame.HasV || frame.HasV;
                            // When the format is ".gif", audio flags on both the frame and the
                            // paper are forced false, because a GIF carries no sound track.
                            frame.HasA = (childFrame.HasA || frame.HasA) && format != ".gif";
                            paper.HasA = (frame.HasA || paper.HasA) && format != ".gif";
                            paper.HasV = frame.HasV || paper.HasV;
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (MediaPaper paper in Mediaframeparas.MediaPapers)
                {
                    paper.CalCuteDurationPlus = paper.CalCuteDuration;
                }
            }

            // The main audio goes to the output path with the format text replaced by ".aac".
            List<string> paras = Mediaframeparas.GetParas(format, false, paraBlocks1);
            string audioParas = Mediaframeparas.GetAParas(filefullpath1.Replace(format, ".aac"));
            if (ChildMediaframeparass != null)
            {
                foreach (MediaFrameParas child in ChildMediaframeparass)
                {
                    // Only the first paper of each child is used for its duration, audio flag and
                    // GuidName.
                    child.MediaPapers[0].CalCuteDurationPlus = child.MediaPapers[0].CalCuteDuration + 0.0001;
                    string childAudio = "";
                    List<string> childParas = null;
                    // The audio path is named from GuidName. Without audio, GuidName is parsed
                    // from Filename instead, so Filename must hold a GUID string or Guid.Parse
                    // throws.
                    if (child.MediaPapers[0].HasA)
                    {
                        childAudio = child.GetAParas(LoadUtils.MakeFilePath("mett", child.MediaPapers[0].GuidName.ToString() + ".aac"));
                        childParas = child.GetParas(".mov", true, paraBlocks1);
                    }
                    else
                    {
                        child.MediaPapers[0].GuidName = Guid.Parse(child.Filename);
                        childParas = child.GetParas(".mov", true, paraBlocks1);
                    }
                    if (childAudio != "")
                    {
                        if (childAudio.Length > blocksize)
                        {
                            MessageBox.Show("太多动画,生成失败");
                            RecoverLastHistory();
                            return;
                        }
                        parapaper = parapaper != "" ? AppendFfmpegCommand(parapaper, paraBlocks, childAudio) : childAudio;
                    }
                    // Only the first string returned by the child's GetParas is used as its video
                    // command.
                    string childVideo = childParas[0];
                    if (childVideo.Length > blocksize)
                    {
                        MessageBox.Show("太多动画,生成失败");
                        RecoverLastHistory();
                        return;
                    }
                    parapaper = parapaper != "" ? AppendFfmpegCommand(parapaper, paraBlocks, childVideo) : childVideo;
                    // The joining command is added only when the child had audio, after both its
                    // audio and video pieces are in the chain.
                    if (childAudio != "")
                    {
                        string finalChild = child.GetFinalChildPara(child.MediaPapers[0].GuidName.ToString(), child.Filename);
                        parapaper = AppendFfmpegCommand(parapaper, paraBlocks, finalChild);
                    }
                }
            }
            // Inserting each entry at index 0 puts paraBlocks1 ahead of the collected batches in
            // reverse order. For example, [a, b] followed by existing [x] gives [b, a, x].
            foreach (string block in paraBlocks1)
            {
                paraBlocks.Insert(0, block);
            }
            foreach (string para in paras)
            {
                if (para.Length > blocksize)
                {
                    MessageBox.Show("太多动画,生成失败");
                    RecoverLastHistory();
                    return;
                }
                parapaper = parapaper != "" ? AppendFfmpegCommand(parapaper, paraBlocks, para) : para;
                // The check compares string contents. If paras is empty, the main audio and the
                // final command are never added.
                if (paras.Last() == para)
                {
                    parapaper = AppendFfmpegCommand(parapaper, paraBlocks, audioParas);
                    string finalPara = Mediaframeparas.GetFinalPara(filefullpath1, format, firstpaperico, fps, ismorecolor);
                    parapaper = AppendFfmpegCommand(parapaper, paraBlocks, finalPara);
                }
            }
            paraBlocks.Add(parapaper);
            // cropedmedia is set to null here, after all command text is built and before the
            // batches run.
            cropedmedia = null;

            foreach (string block in paraBlocks)
            {
                // AppendFfmpegCommand leaves the first piece of each batch without an executable
                // name, and this call supplies it by prefixing the resolved ffmpeg path. The later
                // pieces already carry "&&ffmpeg.exe".
                Helps.ExcuteCommand(string.Format("/c {0} {1}", QuarafenNative.Utility.NativeDllHP.GetCALTEVOPathForCommand("ffmpeg.exe"), block));
                // The output file name is taken from the last 41 characters of each block (its quote dropped), so
                // every block must end with that name; a shorter block throws here.
                string outputName = block.Substring(block.Length - 41).Trim().Trim('"');
                string outputPath = LoadUtils.MakeFilePath("mett", outputName);
                // c starts at 100 polls of one second each, about 100 seconds per batch before the
                // user is asked.
                int c = 100;
                // Polls once a second until the output exists and is no longer in use; after c
                // polls the user may extend the wait by another 100 seconds or
                // give up.
                for (int k = 0; k < c; k++)
                {
                    if (File.Exists(outputPath))
                    {
                        if (!Helps.FileIsUsed(outputPath))
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                    // On the last allowed poll, choosing OK raises c by 100 so the loop keeps
                    // going. For example, after k = 99, c becomes 200 and polling continues up to
                    // k = 199; Cancel restores the history and abandons the export.
                    if (k == c - 1)
                    {
                        if (MessageBox.Show("生成视频慢，是否继续等待？\r\n缩放、淡入动画和视频时长可能导致生成视频慢。", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            Loader.ShowInfo("生成视频中，请稍候。。。", 100);
                            c += 100;
                        }
                        else
                        {
                            RecoverLastHistory();
                            return;
                        }
                    }
                }
                // After each batch's output is found free, the loop waits one more second before
                // starting the next batch.
                Thread.Sleep(1000);
            }

            Loader.ShowInfo("保存中，请稍候。。。", 200);
            // The save step runs 512 ms later, after the saving notice is shown. Every path
            // through it ends in RecoverLastHistory.
            UIHelper.SetTimeout(512, new Action(() =>
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                // For format ".mp4" the filter becomes "mp4 (*.mp4)|*.mp4".
                dialog.Filter = string.Format("{0} (*{1})|*{1}", format.Replace(".", ""), format);
                if (!File.Exists(filefullpath1))
                {
                    MessageBox.Show("生成视频失败，请联系qq：" + GlobalConfig.ServieQQ);
                    RecoverLastHistory();
                    return;
                }
                if (dialog.ShowDialog() == true)
                {
                    // The chosen target is filled by copying the generated file; the generated
                    // file itself stays in place.
                    using (Stream target = dialog.OpenFile())
                    {
                        using (FileStream source = new FileStream(filefullpath1, FileMode.Open))
                        {
                            source.CopyTo(target);
                        }
                        RecoverLastHistory();
                    }
                }
                else
                {
                    RecoverLastHistory();
                }
            }));
        }

        /// <summary>
        /// Adds command to the current batch with "&amp;&amp;ffmpeg.exe " (13 characters) while the
        /// joined text stays under blocksize. Otherwise it closes the current batch into paraBlocks
        /// and returns command as the start of a new batch. For example, with blocksize 100, a
        /// 60-character batch and a 30-character command give 103, so the 60-character batch is
        /// stored and the command starts the next one.
        /// </summary>
        private string AppendFfmpegCommand(string parapaper, List<string> paraBlocks, string command)
        {
            string joined = parapaper + "&&ffmpeg.exe " + command;
            if (joined.Length < blocksize)
            {
                return joined;
            }
            paraBlocks.Add(parapaper);
            return command;
        }

        /// <summary>
        /// Runs in stages: pick and prepare the pages, compare cached page signatures, export
        /// uncached pages one at a time, then ask for a path and merge every page file. Each stage
        /// continues through a callback, so the method returns before the export finishes. Every
        /// ending, whether success, cancel or failure, calls cleanup.
        /// </summary>
        public void SavePDFDia(bool iscmyk, bool isstringpath = false, bool isPrintBorder = false)
        {
            Loader.ShowLoadingImageMask();
            ClientLog.Info($"开始导出Pdf, iscmyk：{iscmyk}, isstringpath：{isstringpath}，isPrintBorder：{isPrintBorder} ");
            // Pages marked EnExecuteFillLace or using material library 999 are exported on their
            // own; if there are none, all pages are exported.
            var papersce = viewModel.Papers.Where(p => p.EnExecuteFillLace || p.material.library_id == 999).ToList();
            if (papersce.Count == 1)
            {
                // This applies only when there is exactly one such page and exactly one text file,
                // and that text file uses FJ画布坐标.
                if (TextFiles.Count(f => f.CellLaceExtent == ContainerCellLaceExtent.FJ画布坐标) == TextFiles.Count && TextFiles.Count == 1)
                {
                    TextFile tf = TextFiles.FirstOrDefault(f => f.CellLaceExtent == ContainerCellLaceExtent.FJ画布坐标);

                    // If the page's frame bounds exceed the text size and no image is marked, the
                    // description is cleared. The background is cleared too when it equals the
                    // description.
                    if (papersce[0].FrameBounds.Right > tf.Size.Height && papersce[0].FrameBounds.Bottom > tf.Size.Width && Images.Count(im => im.EnExecuteFillLace) == 0)
                    {
                        if (tf.ContainerText.Description == tf.ContainerText.Background)
                            tf.ContainerText.Description = tf.ContainerText.Background = "";
                        else
                            tf.ContainerText.Description = "";
                    }
                }
            }
            // The TopFirstTransType reset is skipped when any FJ画布坐标 text file holds a container
            // with kanDraw 4, or roundType 2 or 5.
            bool topFirstUnsafeForReset = TextFiles.Any(tf => tf.CellLaceExtent == ContainerCellLaceExtent.FJ画布坐标
                && tf.ImageTemplateInteger.Any(it => it != null && it.Container != null
                    && (it.Container.kanDraw == 4
                        || it.Container.roundType == 2
                        || it.Container.roundType == 5
                        )));
            if (!topFirstUnsafeForReset)
            {
                // The reset applies only when no pages were selected above and Exist2TopFirst
                // reports false for the primary paper.
                if (!viewModel.PrimaryPaper.Exist2TopFirst(viewModel.PrimaryPaper) && papersce.Count == 0)
                {
                    foreach (ContainerBase cban in viewModel.PrimaryPaper.Containers.Where(t => t.CellLaceExtent == ContainerCellLaceExtent.FJ画布坐标))
                    {
                        cban.TopFirstTransType = 0;
                    }
                }
            }
            // Each position in pageindexs is the order of export, while its value is the index
            // into viewModel.Papers. Cache files are named by position, not by paper index.
            var pageindexs = papersce.Select(t => viewModel.Papers.IndexOf(t)).ToList();
            if (pageindexs.Count == 0)
            {
                for (int i = 0; i < viewModel.Papers.Count; i++)
                {
                    pageindexs.Add(i);
                }
            }
            Action cleanup = () =>
            {
                Loader.HideLoading();
                recoverFirstpaper();
                Loader.SetFocus(this);
            };
            // These locals are shared by the chained callbacks below: cur is the next export
            // position and reusable holds the positions whose cache still matches.
            string sessionDir = null;
            HashSet<int> reusable = null;
            int cur = 0;
            Action exportNext = null;
            Action mergePhase = null;
            try
            {
                string docSerial = Paper.GetPaperData("macplevel", "8001");
                // The session folder is derived from the document's macplevel value, so exporting
                // the same document again looks in the same cache folder.
                sessionDir = SafeRoughness(docSerial);

                // 逐页导出，已缓存且图层未变的页面直接跳过（断点续导）
                exportNext = () =>
                {
                    // Cached positions are skipped. A null set means the comparison failed, so no
                    // page is skipped.
                    while (cur < pageindexs.Count && reusable != null && reusable.Contains(cur))
                    {
                        cur++;
                    }
                    if (cur >= pageindexs.Count)
                    {
                        mergePhase();
                        return;
                    }
                    int pos = cur;
                    int pageindex = pageindexs[pos];
                    Loader.ShowLoadingImageMask(string.Format("正在生成第{0}页，共{1}页", pos + 1, pageindexs.Count));
                    // Each page renders in its own timer callback after the progress text is set.
                    // exportNext is called again only after a page is fully saved.
                    UIHelper.SetTimeout(50, () =>
                    {
                        try
                        {
                            Paper p = viewModel.Papers[pageindex];
                            p.UpdateIsVisibleInPaper();
                            Directory.CreateDirectory(sessionDir);
                            // The page is saved to a ".tmp" file first and then moved over the old
                            // file, so a failed save leaves the previous page file whole.
                            string tmpFile = GetPdfPageFilePath(sessionDir, pos) + ".tmp";
                            PdfSharp.Pdf.PdfDocument secDoc = new PdfSharp.Pdf.PdfDocument();
                            try
                            {
                                secDoc.Options.ColorMode = iscmyk ? PdfSharp.Pdf.PdfColorMode.Cmyk : PdfSharp.Pdf.PdfColorMode.Rgb;
                                exportPdfPage(secDoc, p, pageindex, isstringpath, isPrintBorder);
                                using (var fs = new FileStream(tmpFile, FileMode.Create))
                                {
                                    secDoc.Save(fs);
                                }
                            }
                            finally
                            {
                                // The page document is disposed even when rendering or saving
                                // throws.
                                secDoc.Dispose();
                            }
                            string pageFilePath = GetPdfPageFilePath(sessionDir, pos);
                            if (File.Exists(pageFilePath))
                            {
                                File.Delete(pageFilePath);
                            }
                            File.Move(tmpFile, pageFilePath);
                            // The signature is written only after the page file is in place, so a
                            // failed render keeps the old signature and the old page is not reused.
                            File.WriteAllText(GetPdfPageSigPath(sessionDir, pos), BuildPageSig(p));
                            cur++;
                            exportNext();
                        }
                        catch (Exception exPage)
                        {
                            // cur is not advanced on failure, so OK retries the same position
                            // after freeing memory. Cancel leaves the session folder and the
                            // finished pages in place for a later run.
                            ClientLog.Error("Pdf.SavePDFDiaPaged", string.Format("导出第{0}页失败", pageindex), exPage);
                            MessageBoxResult repBox = MessageBox.Show(
                                string.Format("第 {0} 页导出失败：{1}\n已完成的页面已缓存，不会丢失。\n\n[确定] 重试本页\n[取消] 保留断点退出", pos + 1, exPage.Message),
                                "导出失败", MessageBoxButton.OKCancel);
                            if (repBox == MessageBoxResult.OK)
                            {
                                clearMemory();
                                exportNext();
                            }
                            else
                            {
                                recoverPoint("导出pdf失败");
                                cleanup();
                            }
                        }
                    });
                };

                // 选择保存位置后，分批合并各页 PDF
                mergePhase = () =>
                {
                    // merged is shared by finish, mergeNext and the catch blocks. Each dispose
                    // sets it to null so it is disposed only once.
                    PdfSharp.Pdf.PdfDocument merged = null;
                    try
                    {
                        SaveFileDialog saved = new SaveFileDialog();
                        saved.DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                        saved.Filter = "PDF file format|*.pdf";
                        bool? overwrite = saved.ShowDialog();
                        // Cancelling the dialog ends the export but keeps the cache folder, so
                        // every page can be reused next time.
                        if (overwrite != true)
                        {
                            cleanup();
                            return;
                        }
                        merged = new PdfSharp.Pdf.PdfDocument();
                        merged.Options.ColorMode = iscmyk ? PdfSharp.Pdf.PdfColorMode.Cmyk : PdfSharp.Pdf.PdfColorMode.Rgb;
                        // A CMYK export also gets an embedded CMYK output intent in the merged
                        // document.
                        if (iscmyk)
                        {
                            EmbedCmykOutputIntent(merged);
                        }

                        // j walks every position, including reused pages, because the merge always
                        // reads the cached page files.
                        int j = 0;
                        Action finish = () =>
                        {
                            Loader.ShowLoadingImageMask("正在写入PDF文件，请稍候");
                            try
                            {
                                using (Stream outStream = saved.OpenFile())
                                {
                                    merged.Save(outStream);
                                }
                                // The cache folder is deleted only after the merged file has been
                                // written; a failed write keeps it.
                                TryDeleteDirectory(sessionDir); // 导出成功后清理缓存
                            }
                            catch (Exception ex)
                            {
                                ClientLog.Error("Pdf.SavePDFDiaPaged", "保存合并PDF失败", ex);
                                recoverPoint("导出pdf失败");
                            }
                            finally
                            {
                                if (merged != null)
                                {
                                    merged.Dispose();
                                }
                                merged = null;
                                cleanup();
                            }
                        };
                        Action mergeNext = null;
                        mergeNext = () =>
                        {
                            if (j >= pageindexs.Count)
                            {
                                finish();
                                return;
                            }
                            int pos = j;
                            Loader.ShowLoadingImageMask(string.Format("正在合并第{0}页，共{1}页", pos + 1, pageindexs.Count));
                            UIHelper.SetTimeout(50, () =>
                            {
                                try
                                {
                                    using (FileStream fsin = File.OpenRead(GetPdfPageFilePath(sessionDir, pos)))
                                    {
                                        // Import mode lets PdfSharp copy pages into another
                                        // document. Each cache file holds a single page, so only
                                        // page 0 is taken.
                                        PdfSharp.Pdf.PdfDocument src = PdfSharp.Pdf.IO.PdfReader.Open(fsin, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
                                        try
                                        {
                                            merged.AddPage(src.Pages[0]);
                                        }
                                        finally
                                        {
                                            src.Dispose();
                                        }
                                    }
                                    j++;
                                    mergeNext();
                                }
                                catch (Exception exMerge)
                                {
                                    ClientLog.Error("Pdf.SavePDFDiaPaged", string.Format("合并第{0}页失败", pageindexs[pos]), exMerge);
                                    recoverPoint("导出pdf失败");
                                    if (merged != null)
                                    {
                                        merged.Dispose();
                                    }
                                    merged = null;
                                    cleanup();
                                }
                            });
                        };
                        mergeNext();
                    }
                    catch (Exception ex)
                    {
                        ClientLog.Error("Pdf.SavePDFDiaPaged", "合并阶段失败", ex);
                        recoverPoint("导出pdf失败");
                        if (merged != null)
                        {
                            merged.Dispose();
                        }
                        merged = null;
                        cleanup();
                    }
                };

                // Both exportNext and mergePhase are assigned before the comparison starts,
                // because its callback begins the export chain.
                ComparePdfBasicSessionSigs(sessionDir, pageindexs, result =>
                {
                    reusable = result;
                    ClientLog.Info($"Pdf.ExportPDF_Compare - 比对图层完成，复用 {(reusable == null ? 0 : reusable.Count)}/{pageindexs.Count} 页");
                    exportNext();
                });
            }
            catch (Exception ex)
            {
                ClientLog.Error("Pdf.SavePDFDiaPaged", "导出pdf失败", ex);
                recoverPoint("导出pdf失败");
                cleanup();
            }
        }

        /// <summary>
        /// Reports through done which positions in pageindexs can reuse their cached files. It
        /// passes an empty set when the folder is missing or the session signature differs, a
        /// partial or full set when pages match, and null when the check itself fails.
        /// </summary>
        private void ComparePdfBasicSessionSigs(string sessionDir, System.Collections.Generic.List<int> pageindexs, System.Action<System.Collections.Generic.HashSet<int>> done)
        {
            HashSet<int> reusable = new HashSet<int>();
            try
            {
                if (!Directory.Exists(sessionDir))
                {
                    done(reusable);
                    return;
                }

                char[] sep = new[] { '\n' };
                bool upToDate = false;
                string sigFile = GetPdfSigPath(sessionDir);
                if (File.Exists(sigFile))
                {
                    string sig = File.ReadAllText(sigFile);
                    // Only the first line of the session signature file is compared with
                    // BasicSessionSig(), and the file is then rewritten to keep just that line.
                    string sigBasic = sig.Split(sep, StringSplitOptions.RemoveEmptyEntries)[0];
                    if (sigBasic == BasicSessionSig())
                    {
                        upToDate = true;
                    }
                    File.WriteAllText(sigFile, sigBasic);
                }
                // A missing or different session signature deletes the whole folder, so every page
                // is rendered again.
                if (!upToDate)
                {
                    TryDeleteDirectory(sessionDir);
                    done(reusable);
                    return;
                }

                int pos = 0;
                // Five pages are checked per timer step. For example, 12 pages are checked as 5, 5
                // and 2, with progress shown at 5/12 and 10/12.
                const int stepLen = 5;
                Action step = null;
                step = () =>
                {
                    try
                    {
                        for (int k = 0; pos < pageindexs.Count && k < stepLen; k++)
                        {
                            string pageFile = GetPdfPageFilePath(sessionDir, pos);
                            string pageSigFile = GetPdfPageSigPath(sessionDir, pos);
                            // An error on one page only logs it. That page is left out of the set
                            // and rendered again.
                            try
                            {
                                if (File.Exists(pageFile) && File.Exists(pageSigFile))
                                {
                                    Paper p = viewModel.Papers[pageindexs[pos]];
                                    // Visibility is updated before the signature is built,
                                    // matching the export path, so both signatures are computed
                                    // from the same state.
                                    p.UpdateIsVisibleInPaper();
                                    if (File.ReadAllText(pageSigFile) == BuildPageSig(p))
                                    {
                                        reusable.Add(pos);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ClientLog.Error("Pdf.ComparePdfSessionSigs", string.Concat("比对第", pageindexs[pos], "页图层信息失败，该页将重新导出"), ex);
                            }
                            pos++;
                        }
                        if (pos < pageindexs.Count)
                        {
                            Loader.ShowLoadingImageMask(string.Format("正在检查导出缓存 {0}/{1}", pos, pageindexs.Count));
                            UIHelper.SetTimeout(50, step);
                        }
                        else
                        {
                            done(reusable);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientLog.Error("Pdf.ComparePdfSessionSigs", "检查导出缓存失败", ex);
                        // null tells the caller that the check failed, and exportNext then skips
                        // no page.
                        done(null);
                    }
                };
                step();
            }
            catch (Exception ex)
            {
                ClientLog.Error("Pdf.ComparePdfSessionSigs", "检查导出缓存失败", ex);
                done(null);
            }
        }
    }
    /// <summary>
    /// Holds a product record with every field as text. The constructor copies values from a web
    /// Product, mostly through ToString. PCID carries the product's ID as text, while the int ID
    /// property is not set by that constructor.
    /// </summary>
    public class MobileProduct
    {
        public MobileProduct()
        {
        }
        public MobileProduct(ValriLia.Web.Models.Product p)
        {
            PCID = p.ID.ToString();
            FileID = p.FileID.ToString();
            Title = p.Title;
            ProductClassID = p.ProductClassID.ToString();
            Price = p.Price.ToString();
            BusinessClassID = p.BusinessClassID.ToString();
            Integral = p.Integral.ToString();
            DPI = p.DPI.ToString();
            PageCount = p.PageCount.ToString();
            UserName = p.UserName.ToString();
            Gain = p.Gain.ToString();
            Color = p.Color.ToString();
            FileCode = p.FileCode.ToString();
            Color = p.Color.ToString();
            ReleaserMessage = p.ReleaserMessage.ToString();
            Width = p.Width.ToString();
            Height = p.Height.ToString();
            KeyWords = p.KeyWords.ToString();
             Rank = p.Rank.ToString();
            Description = p.Description;
        }

        public string PCID { get; set; }
        public string FileID { get; set; }
        public string Title { get; set; }
        public string ProductClassID { get; set; }
        public string BusinessClassID { get; set; }
        public string Price { get; set; }
        public string Integral { get; set; }

        public string DPI { get; set; }
        public string PageCount { get; set; }
        public string UserName { get; set; }
        public string Gain { get; set; }
        public string Color { get; set; }
        public string FileCode { get; set; }

        public string ReleaserMessage { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string KeyWords { get; set; }
        public string Rank{ get; set; }
        public string Description { get; set; }
        public int ID { get; set; }
    }
    /// <summary>
    /// Reply envelope with a status code, message, time and a list of categories as its data.
    /// </summary>
    public class APIClasses
    {
        public int code { get; set; }
        public string msg { get; set; }
        public string time { get; set; }
        public List<APIClass> data { get; set; }
    }
    /// <summary>
    /// Reply envelope whose data carries a single ID.
    /// </summary>
    public class createmobileproductdata
    {
        public int code { get; set; }
        public string msg { get; set; }
        public string time { get; set; }
        public IDData data { get; set; }
    }

    /// <summary>
    /// Reply envelope whose data is a list of product records.
    /// </summary>
    public class unloadedproductsdata
    {
        public int code { get; set; }
        public string msg { get; set; }
        public string time { get; set; }
        public List<MobileProduct> data { get; set; }
    }
    public class IDData
    {
        public int ID { get; set; }
    }
    /// <summary>
    /// Category node; twoClass holds nested categories of the same type, so the list forms a tree.
    /// </summary>
    public class APIClass
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int OrderID { get; set; }
        public int FatherID { get; set; }
        public List<APIClass> twoClass { get; set; }
    }
    /// <summary>
    /// Pairs a child container with the folder container that holds it.
    /// </summary>
    public class ChildFormatContainer
    {
        public ChildFormatContainer(FolderContainer folder, ContainerBase childContainer)
        {
            ParentFolder = folder;
            ChildContainer = childContainer;
        }
        public FolderContainer ParentFolder { get; set; }
        public ContainerBase ChildContainer { get; set; }
    }
}

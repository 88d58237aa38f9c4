/*
 * Exports the selected paper as an image file and runs the server order checks that come before
 * each export. One path renders the paper's Canvas in horizontal bands into WriteableBitmaps and
 * streams them to a JPEG, PNG or BMP encoder, so the full image never has to sit in memory as one
 * bitmap. Another path joins already-written tile files into one image with an external tool, then
 * polls the file system until the output is ready. The order-check handlers keep the order number
 * in the shared orderno field and then start the matching save step. clearMemory runs two timed
 * garbage collections after an export.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FluxJpeg.Core;
using FluxJpeg.Core.Encoder;
using System.Collections.Generic;
using Quarafen.ImageEditor;
using GeneralInterFace;
using System.Windows.Media.Effects;
using System.IO;
using ToolExtension;
using System.Resources;
using System.Windows.Resources;
using ValriLia.LoginUI;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using ValriLia.OrderServiceReference;
using QuarafenNative.Utility;
using Point = System.Windows.Point;

namespace ValriLia
{
    /// <summary>
    /// 主界面
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Joins tiles named firstfilename-row-col.tempext from the "mett" folder into one image,
        /// then may convert it to CMYK and hands it to Copytosavedialog. columnrow.X is the column
        /// count and columnrow.Y is the row count. Every failure, including the wait timeouts
        /// below, goes to handleSaveException.
        /// </summary>
        private void mergesplitimages(string fileext, string firstfilename, Point columnrow, bool iscmyk, string tempext, Size papersize)
        {
            try
            {
                // This is the expected output name when there is only one row. The multi-row
                // branch replaces it with a fresh GUID name.
                var mergefilename = LoadUtils.MakeFilePath("mett", string.Format(firstfilename + ".{0}", tempext));
                // With a single tile there is nothing to join, so the file firstfilename.tempext
                // is used as it is.
                if (columnrow.X == 1 && columnrow.Y == 1)
                {
                    if (iscmyk)
                    {
                        string cmykimagepath = LoadUtils.MakeFilePath("mett", Guid.NewGuid() + "." + fileext);
                        tocmyk(mergefilename, cmykimagepath);
                        mergefilename = cmykimagepath;
                    }
                    Copytosavedialog(mergefilename, fileext, "");
                }
                else
                {
                    // mergerowphotolist holds one "+append" (side-by-side) command per row.
                    // hangshaixuanpath holds the matching output file for each row at the same
                    // index, and the polling loop relies on that pairing.
                    List<string> mergerowphotolist = new List<string>();
                    List<string> hangshaixuanpath = new List<string>();
                    // mergecmd0 is the bare tool path. It is later given a "-append" argument list
                    // to stack the row images vertically.
                    string mergecmd0 = NativeDllHP.GetCALTEVOPathForCommand("twwconvert86.exe");
                    string hangshaixuan = "-append";
                    // For example, 2 rows and 3 columns build the row commands "+append f-0-0
                    // f-0-1 f-0-2 f-0" and "+append f-1-0 f-1-1 f-1-2 f-1". hangshaixuan becomes
                    // "-append f-0 f-1".
                    for (int i = 0; i < columnrow.Y; i++)
                    {
                        string mergecmd = NativeDllHP.GetCALTEVOPathForCommand("twwconvert86.exe") + " +append";
                        string mergeCmdParamater = "";
                        for (int j = 0; j < columnrow.X; j++)
                        {
                            var columnfilename = LoadUtils.MakeFilePath("mett", string.Format(firstfilename + "-{0}-{1}.{2}", i, j, tempext));
                            mergeCmdParamater = mergeCmdParamater + " " + columnfilename;
                        }
                        // With only one row, the row output is the final name
                        // firstfilename.tempext. This lets the Y == 1 branch further down pick it
                        // up directly as mergefilename.
                        var rowfilename = columnrow.Y == 1 ? LoadUtils.MakeFilePath("mett", firstfilename + "." + tempext) : LoadUtils.MakeFilePath("mett", firstfilename + "-" + i + "." + tempext);
                        // With a single column no row command is queued, so the vertical join
                        // reads the files firstfilename-i.tempext as they already exist.
                        if (columnrow.X != 1)
                        {
                            hangshaixuanpath.Add(rowfilename);
                        }
                        mergeCmdParamater = mergeCmdParamater + " " + rowfilename;
                        mergecmd += mergeCmdParamater;
                        hangshaixuan = hangshaixuan + " " + rowfilename;
                        if (columnrow.X != 1)
                        {
                            mergerowphotolist.Add(mergecmd);
                        }
                    }
                    // The row commands run one after another. Each one is followed by waiting, up
                    // to 100 one-second polls, until its output file exists and is no longer in
                    // use.
                    if (columnrow.X != 1)
                    {
                        foreach (string mergecmd in mergerowphotolist)
                        {
                            string winCmd = string.Format("/c {0}", mergecmd);
                            Helps.ExcuteCommand(winCmd);
                            // IndexOf returns the first match. It finds the row's output path
                            // because every command string ends in a different row file name.
                            var mergephotoIndex = mergerowphotolist.IndexOf(mergecmd);
                            //判断文件是否存在
                            for (int ii = 0; ii < 100; ii++)
                            {
                                if (File.Exists(hangshaixuanpath[mergephotoIndex]))
                                {
                                    if (!Helps.FileIsUsed(hangshaixuanpath[mergephotoIndex]))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }
                                // The give-up check is tied to ii == 99, the last round.
                                if (ii == 99)
                                {
                                    throw new Exception("导出失败！可能是内存不足，请重启软件，恢复快照再试下");
                                }
                            }

                        }
                    }
                    // With one row, the single "+append" command above already produced
                    // firstfilename.tempext, so no vertical join is needed.
                    if (columnrow.Y == 1)
                    {
                        if (iscmyk)
                        {
                            string cmykimagepath = LoadUtils.MakeFilePath("mett", Guid.NewGuid() + "." + fileext);
                            tocmyk(mergefilename, cmykimagepath);
                            mergefilename = cmykimagepath;
                        }
                        Copytosavedialog(mergefilename, fileext, "");
                    }
                    else
                    {
                        // A fresh GUID output name means a file left over from an earlier or
                        // abandoned run cannot be mistaken for this join's result.
                        System.Threading.Thread.Sleep(512);
                        string guid = Guid.NewGuid().ToString();
                        mergefilename = LoadUtils.MakeFilePath("mett", string.Format("{0}.{1}", guid, tempext)); string mergeparams = hangshaixuan + " " + mergefilename;
                        double scale = 1;
                        // Scaling is offered above 150,000,000 pixels of paper area. For example,
                        // a 20000×15000 paper has 300,000,000 pixels, so 150,000,000 / 300,000,000
                        // = 0.5, and the scale becomes 0.5 after rounding to one decimal and
                        // capping at 1.
                        if (papersize.Width * papersize.Height > 150000000d)
                        {
                            scale = Math.Min(Math.Round(150000000 / (papersize.Width * papersize.Height), 1), 1);
                        }
                        // If the user declines the reduction, scale is set back to 1, and the
                        // command then carries no -resize argument.
                        if (scale != 1)
                        {
                            if (MessageBox.Show("图片太大是否缩小，【确定】缩小，【取消】不缩小？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                Loader.ShowLoadingImageMask("正在生成尺寸" + scale * 100 + "%的图片，还需约1-2分钟");
                            }
                            else
                            {
                                scale = 1;
                                Loader.ShowLoadingImageMask("以原图尺寸导出，正在努力渲染中...");
                            }
                        }
                        else
                        {
                            Loader.ShowLoadingImageMask("正在最后渲染，马上完成...");
                        }
                        var time1 = DateTime.Now;
                        // The command reads as the tool path, an optional " -resize 50%", then
                        // "-append row0 row1 … output". time1 records the start, which the retry
                        // path uses to work out the elapsed time.
                        string winCmd = string.Format("/c {0}{1} {2}", mergecmd0, scale != 1 ? " -resize " + scale * 100 + "%" : "", mergeparams); Helps.ExcuteCommand(winCmd);
                        // waitcount is not fixed. Each "keep waiting" answer raises it by 100, and
                        // a retry at a smaller size sets it back to 100.
                        int waitcount = 100;
                        for (int ii = 0; ii < waitcount; ii++)
                        {
                            // The last round (ii == waitcount - 1) forces a final check even when the file has not appeared.
                            // The branch below then treats a missing or zero-length file as a
                            // failed merge.
                            if (File.Exists(mergefilename) || ii == waitcount - 1)
                            {
                                // While the tool still holds the file open, the loop waits one
                                // second and polls again rather than reading a partly written
                                // image.
                                if (File.Exists(mergefilename) && Helps.FileIsUsed(mergefilename))
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }
                                else
                                {
                                    // The pause before FileInfo gives the file length time to
                                    // settle. When the file is missing on the last round, the
                                    // short-circuit in the next condition skips reading Length.
                                    System.Threading.Thread.Sleep(512);
                                    var finfo = new FileInfo(mergefilename);
                                    // A zero-length output counts as a failure at once, even
                                    // before the last round.
                                    if ((ii == waitcount - 1 && !File.Exists(mergefilename)) || finfo.Length == 0)
                                    {
                                        // At 0.3 or below no smaller retry is offered, and the
                                        // exception without a message goes to handleSaveException.
                                        if (scale <= 0.3)
                                        {
                                            throw new Exception();
                                        }
                                        else if (MessageBox.Show("生成大图失败，是否生成小一点的？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                        {
                                            // The retry writes to a new GUID file, so the failed
                                            // output does not interfere with polling. mergeparams
                                            // is rebuilt to point at it.
                                            guid = Guid.NewGuid().ToString();
                                            mergefilename = LoadUtils.MakeFilePath("mett", string.Format("{0}.{1}", guid, tempext)); mergeparams = hangshaixuan + " " + mergefilename;
                                            // After continue, the for statement increments ii, so
                                            // the new attempt resumes polling from ii = 1 with a
                                            // fresh 100-step limit.
                                            ii = 0; waitcount = 100;
                                            // The CPU-time limit is the elapsed time since time1
                                            // plus one minute, written as HH:mm:ss. For example, 2
                                            // minutes 30 seconds of elapsed time gives "00:03:30".
                                            // If the text ends in "00", one second is added, so an
                                            // elapsed time of exactly 1:00 gives "00:02:01".
                                            var waittimesec = DateTime.Now.AddMinutes(1) - time1;
                                            var waittime = new DateTime(waittimesec.Ticks).ToString("HH:mm:ss");
                                            if (waittime.EndsWith("00"))
                                            {
                                                waittimesec = DateTime.Now.AddMinutes(1).AddSeconds(1) - time1;
                                                waittime = new DateTime(waittimesec.Ticks).ToString("HH:mm:ss");
                                            }
                                            // Forcibly ends conhost.exe process trees whose CPU
                                            // time is below that limit before the command is run
                                            // again.
                                            string taskkill = string.Format("/c TASKKILL /IM conhost.exe /FI \"CPUTIME lt {0}\" /T /F", waittime);
                                            Helps.ExcuteCommand(taskkill);
                                            System.Threading.Thread.Sleep(512);
                                            // The first retry drops by 0.2, or jumps straight to
                                            // the area-based scale when that is smaller. For
                                            // example, with an area scale of 0.5, 0.5 < 0.8, so
                                            // scale becomes 0.5. Later retries drop by 0.1 each,
                                            // until the next failure at 0.3 or less throws.
                                            if (scale == 1)
                                            {
                                                if (papersize.Width * papersize.Height > 150000000d)
                                                {
                                                    var scale2 = Math.Min(Math.Round(150000000 / (papersize.Width * papersize.Height), 1), 1);
                                                    if (scale2 < scale - 0.2)
                                                    {
                                                        scale = scale2;
                                                    }
                                                    else
                                                    {
                                                        scale -= 0.2;
                                                    }
                                                }
                                                else
                                                {
                                                    scale -= 0.2;
                                                }
                                            }
                                            else
                                            {
                                                scale -= 0.1;
                                            }
                                            time1 = DateTime.Now;
                                            Loader.ShowLoadingImageMask("正在生成尺寸" + scale * 100 + "%的图片，还需约1-2分钟");
                                            // Rounding removes floating-point residue from the
                                            // repeated 0.1 steps, such as 0.7000000000000001,
                                            // before the value is formatted into the -resize
                                            // percentage.
                                            scale = Math.Round(scale, 2);
                                            Helps.ExcuteCommand(string.Format("/c {0}{1} {2}", mergecmd0, scale != 1 ? " -resize " + scale * 100 + "%" : "", mergeparams));
                                            continue;
                                        }
                                        else
                                        {
                                            throw new Exception("导出失败！");
                                        }
                                    }
                                    // The CMYK conversion writes to a new GUID file, so the saved
                                    // result is the converted copy and not the joined output.
                                    if (iscmyk)
                                    {
                                        string cmykimagepath = LoadUtils.MakeFilePath("mett", Guid.NewGuid() + "." + fileext);
                                        tocmyk(mergefilename, cmykimagepath);
                                        mergefilename = cmykimagepath;
                                    }
                                    Copytosavedialog(mergefilename, fileext, "");
                                    return;
                                }
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            // On the last wait step, the user can extend the wait by another
                            // 100 steps or abort. Aborting throws, and the catch
                            // block handles it.
                            if (ii == waitcount - 1)
                            {
                                if (MessageBox.Show("生成图片比较慢，是否继续等待？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                {
                                    Loader.ShowLoadingImageMask("生成图片比较慢，还需约1-2分钟");
                                    waitcount += 100;
                                }
                                else
                                {
                                    throw new Exception("导出失败！");
                                }
                            }
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception exc)
            {
                // Every exception thrown in this method ends up here, including the exceptions
                // built to stop the wait loops.
                handleSaveException(exc);
            }
        }
        /// <summary>
        /// Writes the paper as a PNG to fs. Bands from creatImageByteArray are rendered as the
        /// encoder enumerates them, and the output size is the paper size times the scale.
        /// </summary>
        private void savepng(int paperwidth, int paperheight, int perspilitpixel, int rowcount, double scalex, double scaley, FrameworkElement pr, Stream fs) {
            var bitmaps = creatImageByteArray(paperwidth, paperheight, perspilitpixel, rowcount, 0, 0, scalex, scaley, pr, true);
            WriteableBitmapToPNGExtensions.encode(bitmaps, fs, (int)(paperwidth * scalex), (int)(paperheight * scaley));
            bitmaps = null;
        }
        /// <summary>
        /// Same banded flow as savepng, with ispng false so each band is turned into bytes for the
        /// BMP encoder.
        /// </summary>
        private void savebmp(int paperwidth, int paperheight, int perspilitpixel, int rowcount, double scalex, double scaley, FrameworkElement pr, Stream fs)
        {
            var bitmaps = creatImageByteArray(paperwidth, paperheight, perspilitpixel, rowcount, 0, 0, scalex, scaley, pr, false);
            WriteableBitmapToBMPExtensions.encode(bitmaps, fs, (int)(paperwidth * scalex), (int)(paperheight * scaley));
            bitmaps = null;
        }
        /// <summary>
        /// Like savepng, but passes translatex and translatey through to creatImageByteArray and
        /// uses the PNG encoder's encodetostream entry point.
        /// </summary>
        private void saveandgetpngstream(int paperwidth, int paperheight, int perspilitpixel, int rowcount,int translatex,int translatey, double scalex, double scaley, FrameworkElement pr, Stream fs)
        {
            var bitmaps = creatImageByteArray(paperwidth, paperheight, perspilitpixel, rowcount, translatex, translatey ,scalex, scaley, pr, true);
            WriteableBitmapToPNGExtensions.encodetostream(bitmaps, fs, (int)(paperwidth * scalex), (int)(paperheight * scaley));
            bitmaps = null;
        }
        /// <summary>
        /// Builds one full-size scaled bitmap by rendering each band and copying it in at its
        /// vertical offset. Unlike the streaming savers, this keeps the whole image in memory.
        /// </summary>
        private WriteableBitmap saveandgetWriteableBitmap(int paperwidth, int paperheight, int perspilitpixel, int rowcount, double scalex, double scaley, FrameworkElement pr)
        {
            WriteableBitmap wbitmap = new WriteableBitmap((int)(paperwidth * scalex), (int)(paperheight * scaley));
            int starty = 0;
            // Band heights are in scaled pixels. For example, a scaled height of 2500 with a split
            // of 1000 gives bands of 1000, 1000 and 500 at starty 0, 1000 and 2000, so rowcount
            // must be 3 to cover it.
            int perheight = Math.Min(perspilitpixel, (int)(paperheight * scaley));
            for (int index = 0; index < rowcount; index++)
            {
                WriteableBitmap wb = creatWriteableBitmap(paperwidth, perheight, starty, scalex, scaley, pr);
                // In WriteableBitmapEx the first Blit argument is the destination, so this
                // rectangle places the band at y = starty in wbitmap.
                Rect source = new Rect(0, starty, wb.PixelWidth, wb.PixelHeight);
                wbitmap.Blit(source, wb, new Rect(0, 0, wb.PixelWidth, wb.PixelHeight));
                starty += perheight;
                perheight = Math.Min(perspilitpixel, (int)(paperheight * scaley - starty));
                wb.Clear();
                wb = null;
                // A forced collection after indices 1, 5, 9 and so on frees the band bitmaps every
                // four bands instead of after each one.
                if (index % 4 == 1)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
            return wbitmap;
        }
        /// <summary>
        /// Encodes a banded JPEG. The encoder is given the band count, quality, scaled size and
        /// DPI, then pulls the bands lazily from creatSplitWriteableBitmaps.
        /// </summary>
        private void savejpg(int paperwidth, int paperheight, int perspilitpixel, int rowcount, double scalex, double scaley, int quatity, int dpi, FrameworkElement pr, Stream fs)
        {
            var Images = creatSplitWriteableBitmaps(paperwidth, paperheight, perspilitpixel, rowcount, scalex, scaley, pr);
            JpegEncoder encoder = new JpegEncoder(rowcount, quatity, (int)(paperwidth * scalex), (int)(paperheight * scaley), dpi, fs);
            encoder.Encode(Images); Images = null; encoder = null;
        }
        /// <summary>
        /// An iterator, so no band is rendered until the caller asks for the next element. Each
        /// step renders one scaled band and converts it to bytes, in PNG or BMP form according to
        /// ispng.
        /// </summary>
        private IEnumerable<byte[]> creatImageByteArray(int imgWidth, int imgHeight, int perspilitpixel, int rowcount, int translatex, int translatey, double scalex, double scaley, FrameworkElement pr, bool ispng)
        {
            int starty = 0;
            int perheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley));
            for (int index = 0; index < rowcount; index++)
            {
               // The position update and the periodic collection after this yield only run once
               // the consumer asks for the following band.
               yield return creatWriteableBitmap(imgWidth, perheight, starty, scalex, scaley, pr).likedBitmaptoByteArray(ispng);

                starty += perheight;
                perheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley - starty));
                if (index % 4 == 1)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
        }
        /// <summary>
        /// Renders the band of pr starting at scaled row starty. Shifting the element up by starty
        /// makes that band land at the top of a bitmap that is only perheight tall.
        /// </summary>
        private WriteableBitmap creatWriteableBitmap(int paperwidth, int perheight, int starty, double scalex, double scaley, FrameworkElement pr)
        {
            WriteableBitmap wb = new WriteableBitmap((int)(paperwidth * scalex), perheight);
            // At scale 1 a plain translate is enough. Otherwise CompositeTransform scales first
            // and then translates, so TranslateY is in scaled pixels, which matches starty.
            if (scalex == 1 && scaley == 1)
            {
                wb.Render(pr, new TranslateTransform() { Y = -starty });
            }
            else
            {
                wb.Render(pr, new CompositeTransform() { TranslateX =0, TranslateY = -starty, CenterX = 0, CenterY = 0, ScaleX = scalex, ScaleY = scaley });
            }
            wb.Invalidate(); return wb;
        }
        /// <summary>
        /// Iterator that renders the same bands as creatImageByteArray but yields them as FluxJpeg
        /// images for JpegEncoder.
        /// </summary>
        private IEnumerable<FluxJpeg.Core.Image> creatSplitWriteableBitmaps(int imgWidth, int imgHeight, int perspilitpixel, int rowcount, double scalex, double scaley, FrameworkElement pr)
        {
            int starty = 0;
            int perheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley));
            for (int index = 0; index < rowcount; index++)
            {
                WriteableBitmap wb = creatWriteableBitmap(imgWidth, perheight, starty, scalex, scaley, pr);

                yield return wb.ToImage();
                starty += perheight;
                perheight = Math.Min(perspilitpixel, (int)(imgHeight * scaley - starty));
                // This runs when the consumer requests the next band, after it has received the
                // converted image, and clears the band's pixels before it is dropped.
                wb.Clear();
                wb = null;
                if (index % 4 == 1)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
        }
        /// <summary>
        /// Starts the server order check before the 1080-wide image export.
        /// ex_CheckOrderCompletedweixin handles the reply.
        /// </summary>
        private void checkorderweixin()
        {
            // IndexOf gives -1 when the selected paper is not in Papers. Max clamps that to 0, so
            // the stored index is never negative.
            MoldViewModel.selectedpaperindex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));
            viewModel.SelectedPaper.UpdateIsVisibleInPaper();
            CheckOrderServiceClient service = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
            string res = viewModel.getResourcesForExport();
            // The handler is attached after the async call has been made. It detaches itself when
            // it runs, so each check gets one reply.
            service.CheckOrderAsync(res, Guid.NewGuid());
            service.CheckOrderCompleted += new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompletedweixin);
        }
        /// <summary>
        /// Handles the order-check reply for the image export. The loading mask stays up on
        /// success, because saveweixinimage's finally block hides it.
        /// </summary>
        private void ex_CheckOrderCompletedweixin(object sender, CheckOrderCompletedEventArgs e)
        {
            CheckOrderServiceClient service = sender as CheckOrderServiceClient;
            service.CheckOrderCompleted -= new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompletedweixin);
            if (e.Error != null)
            {
                Loader.HideLoading();
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：{1}", e.Error.Message, GlobalConfig.ServieQQ));
            }
            else if (e.Result.Contains("成功"))
            {
                // The order number is the rest of the reply after the 3-character order-number
                // marker. If the marker is missing, orderno becomes an empty string.
                int o = e.Result.IndexOf("单号:");
                if (o != -1)
                {
                    orderno = e.Result.Substring(o + 3);
                }
                else
                {
                    orderno = "";
                }
                int ms = 2000;
                // The image export is started two seconds later through UIHelper.SetTimeout, not
                // directly inside this handler.
                UIHelper.SetTimeout(ms, saveweixinimage);
            }
            else
            {
                MessageBox.Show(e.Result);
                Loader.HideLoading();
                // Other replies are shown as they are. Replies about login open the login dialog,
                // and replies about expiry or too few points open the payment dialog.
                if (e.Result.Contains("登陆"))
                {
                    Login.ShowLogin();
                }
                else
                {
                    if ((e.Result.Contains("过期") || e.Result.Contains("积分不足")))
                    {
                        Login.OpenPayment();
                    }
                }
            }
        }
        /// <summary>
        /// Saves the selected paper as an 80-quality, 72-DPI JPEG in the "mett" folder and passes
        /// it to Copytosavedialog. The image is scaled to 1080 pixels wide, unless that would make
        /// it taller than 5000 pixels.
        /// </summary>
        private void saveweixinimage()
        {
            int paperwidth = (int)viewModel.SelectedPaper.Width; ;
            int paperheight = (int)viewModel.SelectedPaper.Height;
            // For example, a 2000×3000 paper gives scale 0.54 and height 1620. A 2000×20000 paper
            // would be 10800 tall, so scale becomes 5000 / 20000 = 0.25, giving 500×5000.
            double scale = 1080.0f / paperwidth;
            int height1 = (int)(paperheight * scale);
            if (height1 > 5000)
            {
                scale = 1.0f * 5000 / paperheight;
            }
            int paperwidth1 = (int)(paperwidth * scale);
            // The scale is recomputed from the truncated integer width, so the rendered width
            // matches paperwidth1 exactly.
            scale = paperwidth1 * 1.0 / paperwidth;
            height1 = (int)(paperheight * scale);

            int perspilitpixel = ROW_SPLIT_HEIGHT;
            int rowcount = 0;
            // This is height1 modulo the split height, so rowcount rounds up. For example, a
            // height of 1620 needs two bands whenever the split height is between 810 and 1619.
            int colcount = height1 % perspilitpixel;
            if (colcount == 0)
            {
                rowcount = height1 / perspilitpixel;
            }
            else
            {
                rowcount = height1 / perspilitpixel + 1;
            }
            // Finds the Canvas inside the list item container of the selected paper. That Canvas
            // is the element the bands are rendered from.
            var cc = GetClickedItem(this.PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper), typeof(Canvas));
            FrameworkElement roacketTable = cc as Canvas;
            try
            {
                string guid = Guid.NewGuid().ToString();
                string fileext = ".jpg";
                var mergefilename = LoadUtils.MakeFilePath("mett", guid + fileext);
                // CreateNew throws if the file already exists. The GUID name keeps each export's
                // file new.
                var fs = new FileStream(mergefilename, FileMode.CreateNew);
                try
                {
                    savejpg(paperwidth, paperheight, perspilitpixel, rowcount, scale, scale, 80, 72, roacketTable, fs);
                }
                finally
                {
                    if (fs != null)
                        fs.Dispose();
                }
                Copytosavedialog(mergefilename, "", "");
            }
            catch (OutOfMemoryException)
            {


                // Builds the out-of-memory message from the paper's pixel size, its size converted
                // to millimetres, and the configured DPI.
                var width1 = viewModel.SelectedPaper.Width;
                var pheight1 = viewModel.SelectedPaper.Height;
                var awidth1 = (int)GlobalConfig.PXTOMM(width1);
                var aheight1 = (int)GlobalConfig.PXTOMM(pheight1);

                throw new Exception(string.Format(@"导出失败,生成图片内存不足！
解决办法：
1.保存快照或源文件后重启再试;
2.保存为[PDF]格式;
3.联系客服qq：{0}。

页面设置信息：宽{1:0}像素，高{2:0}像素
                     输出宽{3:0}毫米，高{4:0}毫米，分辨率{5}"
                , GlobalConfig.ServieQQ, width1, pheight1, awidth1, aheight1, GlobalConfig.DPI
                ));

            }

            catch (Exception exp)
            {
                // An exception thrown from the out-of-memory catch is not caught by this sibling
                // catch, so only other failures get the "导出失败," prefix.
                throw new Exception("导出失败," + exp.Message);
            }
            finally
            {
                // Cleanup and hiding the loading mask run whether the export succeeds or throws.
                clearMemory();
                Loader.HideLoading();
            }
        }

        /// <summary>
        /// Click handler for the export. It first closes the save menu, then requires a signed-in
        /// user before anything else.
        /// </summary>
        private void SaveToEWM(object sender, RoutedEventArgs e)
        {
            saveitems.Visibility = Visibility.Collapsed; 
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆再导出！");
                Login.ShowLogin();
                return;
            }
            else if (loadgqt.Visibility == Visibility.Visible)
            {
                // While loadgqt is visible, the click only requests the high-resolution images and
                // asks the user to try again, so the export never runs on images that have not
                // loaded.
                viewModel.AshxGetImages();
                MessageBox.Show("已为您加载高清图，请稍候再操作一次");
            }
            else
            {
                // The undo history is cleared before the export starts, then checkorder4 begins
                // the order check.
                UndoManager.ClearAll();
                Loader.ShowInfo("正在导出中,请稍候...");
                checkorder4();
            }
        }
        /// <summary>
        /// Runs the same order check as checkorder3, and the reply goes to ex_CheckOrderCompleted3.
        /// </summary>
        private void checkorderewm()
        {
            MoldViewModel.selectedpaperindex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));
            CheckOrderServiceClient service = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
            string res = viewModel.getResourcesForExport();
            service.CheckOrderAsync(res, Guid.NewGuid());
            service.CheckOrderCompleted += new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompleted3);
        }
        /// <summary>
        /// Refreshes the system font list with InitSystemFonts1 before the order check.
        /// ex_CheckOrderCompleted3 later calls SavePDFConfig with false.
        /// </summary>
        private void checkorder3()
        {
            MoldViewModel.selectedpaperindex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));
            MoldViewModel.InitSystemFonts1();
            CheckOrderServiceClient service = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
            string res = viewModel.getResourcesForExport();
            service.CheckOrderAsync(res, Guid.NewGuid());
            service.CheckOrderCompleted += new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompleted3);
        }
        /// <summary>
        /// Handles an order-check reply by hiding the loading mask, reading the order number, and
        /// calling SavePDFConfig(true) with the stored paper index.
        /// </summary>
        private void ex_CheckOrderCompletedewm(object sender, CheckOrderCompletedEventArgs e)
        {
            Loader.HideLoading();
            CheckOrderServiceClient service = sender as CheckOrderServiceClient;
            service.CheckOrderCompleted -= new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompletedewm);
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：{1}", e.Error.Message, GlobalConfig.ServieQQ));
            }
            else if (e.Result.Contains("成功"))
            {
                int o = e.Result.IndexOf("单号:");
                if (o != -1)
                {
                    orderno = e.Result.Substring(o + 3);
                }
                else
                {
                    orderno = "";
                }

                SavePDFConfig(true, MoldViewModel.selectedpaperindex);
            }
            else
            {
                MessageBox.Show(e.Result);
                if (e.Result.Contains("登陆"))
                {
                    Login.ShowLogin();
                }
                else
                {
                    if ((e.Result.Contains("过期") || e.Result.Contains("积分不足")))
                    {
                        Login.OpenPayment();
                    }
                }
            }
        }
    
        /// <summary>
        /// Asks the user to confirm the points charge before starting the PSD export's points
        /// check. Declining only hides the loading mask.
        /// </summary>
        private void checkorderPSD()
        {
            if (MessageBox.Show("当前操作需2积分，是否支付积分？\r\n会员每天有3次免积分", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                var service = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
                EventHandler<CheckJFOrderAICompletedEventArgs> checkJFOrderAICompleted = null;
                // The lambda needs a reference to itself to detach, which is why the variable is
                // declared as null first. The handler therefore runs at most once for this client.
                checkJFOrderAICompleted = (sender1, e1) =>
                {
                    (sender1 as CheckOrderServiceClient).CheckJFOrderAICompleted -= checkJFOrderAICompleted;

                    if (e1.Error != null || e1.Cancelled)
                    {
                        MessageBox.Show("网络连接失败或异常，检测积分失败");
                        return;
                    }
                    else if (e1.Result.Contains("成功"))
                    {
                        int o = e1.Result.IndexOf("单号:");
                        if (o != -1)
                        {
                            orderno = e1.Result.Substring(o + 3);
                        }
                        else
                        {
                            orderno = "";
                        }
                            SavePSD();
                    }
                    else if (e1.Result.Contains("积分不足"))
                    {
                        MessageBox.Show("积分不足，请先充值，会员每天一次免积分");
                        Login.OpenJFPayment();
                    }
                    else
                    {
                        MessageBox.Show(e1.Result);
                    }
                    WcfFactory<CheckOrderServiceClient, ICheckOrderService>.SafeClose(service);
                };
                service.CheckJFOrderAICompleted += checkJFOrderAICompleted;
                // The request carries a new GUID string and the "ExportPSD" operation name.
                // SavePSD runs only when the reply contains the success text.
                service.CheckJFOrderAIAsync(Guid.NewGuid().ToString(), "ExportPSD");
            }
            else
            {
                Loader.HideLoading();
            }
        }
        /// <summary>
        /// Used by SaveToEWM. Stores the clamped paper index, refreshes fonts, sends the export
        /// resources for checking, and routes the reply to ex_CheckOrderCompleted4.
        /// </summary>
        private void checkorder4()
        {
            MoldViewModel.selectedpaperindex = Math.Max(0, viewModel.Papers.IndexOf(viewModel.SelectedPaper));
            MoldViewModel.InitSystemFonts1();
            CheckOrderServiceClient service = WcfFactory<CheckOrderServiceClient, ICheckOrderService>.CreateServiceClient();
            string res = viewModel.getResourcesForExport();
            service.CheckOrderAsync(res, Guid.NewGuid());
            service.CheckOrderCompleted += new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompleted4);
        }
        /// <summary>
        /// Order-check reply for SaveToEWM. On success it clears the current selection and calls
        /// SavePDFConfig with true.
        /// </summary>
        private void ex_CheckOrderCompleted4(object sender, CheckOrderCompletedEventArgs e)
        {
            Loader.HideLoading();
            CheckOrderServiceClient service = sender as CheckOrderServiceClient;
            service.CheckOrderCompleted -= new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompleted4);
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：{1}", e.Error.Message, GlobalConfig.ServieQQ));
            }
            else if (e.Result.Contains("成功"))
            {
                int o = e.Result.IndexOf("单号:");
                if (o != -1)
                {
                    orderno = e.Result.Substring(o + 3);
                }
                else
                {
                    orderno = "";
                }
                // The paper index must be read before SelectedPaper is set to null. After that,
                // IndexOf would search for null and return -1.
                var SelectedPapernum = viewModel.Papers.IndexOf(viewModel.SelectedPaper);
                viewModel.SelectedPaper = null;
                viewModel.Containers = null;
                SavePDFConfig(true, SelectedPapernum);



            }
            else
            {
                MessageBox.Show(e.Result);
                if (e.Result.Contains("登陆"))
                {
                    Login.ShowLogin();
                }
                else
                {
                    if ((e.Result.Contains("过期") || e.Result.Contains("积分不足")))
                    {
                        Login.OpenPayment();
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as ex_CheckOrderCompleted4, except that it first drops a selected
        /// GroupContainer and then calls SavePDFConfig with false.
        /// </summary>
        private void ex_CheckOrderCompleted3(object sender, CheckOrderCompletedEventArgs e)
        {
            Loader.HideLoading();
            CheckOrderServiceClient service = sender as CheckOrderServiceClient;
            service.CheckOrderCompleted -= new EventHandler<CheckOrderCompletedEventArgs>(this.ex_CheckOrderCompleted3);
            if (MainPage.viewModel.SelectedContainer is GroupContainer)
            { MainPage.viewModel.SelectedContainer = null; }
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("很抱歉,验证失败！\r\n错误信息：\r\n{0} \r\n服务QQ：{1}", e.Error.Message, GlobalConfig.ServieQQ));
            }
            else if (e.Result.Contains("成功"))
            {
                int o = e.Result.IndexOf("单号:");
                if (o != -1)
                {
                    orderno = e.Result.Substring(o + 3);
                }
                else
                {
                    orderno = "";
                }
                var SelectedPapernum = viewModel.Papers.IndexOf(viewModel.SelectedPaper);
                viewModel.SelectedPaper = null;
                viewModel.Containers = null;
                SavePDFConfig(false, SelectedPapernum);
                
                
                
                
            }
            else
            {
                MessageBox.Show(e.Result);
                if (e.Result.Contains("登陆"))
                {
                    Login.ShowLogin();
                }
                else
                {
                    if ((e.Result.Contains("过期") || e.Result.Contains("积分不足")))
                    {
                        Login.OpenPayment();
                    }
                }
            }
        }
        /// <summary>
        /// Releases the resources held by ResourceWindows, then starts two delayed collections two
        /// seconds apart.
        /// </summary>
        private void clearMemory()
        {
            ResourceWindows.SetToNull();
            clearMemory1();
        }
        
/// <summary>
/// One-shot two-second timer. timer_Tick stops it and detaches itself, so each call causes one
/// tick.
/// </summary>
private void clearMemory1()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }
        private void clearMemory2()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Tick += new EventHandler(timer_Tick2);
            timer.Start();
        }
        /// <summary>
        /// Runs a full collection, waits for finalizers, schedules the second collection, and then
        /// calls updatescaleAll(true).
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            timer.Tick -= new EventHandler(timer_Tick);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            clearMemory2();
            updatescaleAll(true);
        }
        /// <summary>
        /// The second one-shot tick, two seconds after the first, runs a final collection to
        /// reclaim objects freed by the finalizers.
        /// </summary>
        private void timer_Tick2(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            timer.Tick -= new EventHandler(timer_Tick2);
            GC.Collect();
        }
    }
}

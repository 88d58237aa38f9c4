/*
 * Merges the selected layer with every layer beneath it into one raster image, and drives the PDF
 * export dialog through font preparation and optional text-to-curve conversion. Merging checks the
 * layers, takes an auto snapshot, hides upper layers, renders the paper canvas to a temporary JPEG
 * on a timer, makes that image the paper fill and removes the merged layers. PDF export starts in
 * SavePDFConfig, which stores the paper index and scale factor that the Closed handlers read back.
 * spdf_Closed registers fonts, waiting for any downloads, before getTextCurse;
 * spdfcursetext_Closed turns text into path data in SavePDFCurse before SavePDFDia.
 */
using GeneralInterFace;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValriLia.Web.Models;
using System.IO;
using System.Collections.Generic;
using System.Linq;


namespace ValriLia
{//该类作为程序主窗口UI，并负责处理主要操作
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Layers at positions 0 to index of Containers are treated as lying under the selected
        /// one. They are flattened into the paper's fill image, and layers above index stay as they
        /// are.
        /// </summary>
        private void mergelayers()
        {

            int index = viewModel.Containers.IndexOf(viewModel.SelectedContainer);

            // With no selection, IndexOf gives -1 and nothing is changed.
            if (index == -1)
            {
                return;
            }

            // Visible text layers in the merge range block the merge because the range is
            // rasterised. Hidden text layers do not count here.
            bool isExistsText = viewModel.Containers.Any(p => viewModel.Containers.IndexOf(p) <= index && (p is TextContainer) && (p.IsVisibleInPaper == Visibility.Visible));

            String conMessage = String.Format("确定要向下合并吗？");
            if (isExistsText)
            {
                MessageBox.Show("无法合并，因为向下的图层有文本层");
                return;
            }
            else
            {
                // Visible folder layers are searched through their Child for text. The shared list
                // stays empty until the first text is found, so any non-empty count stops the
                // merge.
                var layers = viewModel.Containers.Where(p => viewModel.Containers.IndexOf(p) <= index && p is FolderContainer && (p.IsVisibleInPaper == Visibility.Visible));
                List<ITextContainer> usedtextarray = new List<ITextContainer>();

                foreach (ContainerBase cb in layers)
                {
                    FolderContainer child = (FolderContainer)cb;
                    child.Child.UsedFontText(usedtextarray);
                    if (usedtextarray.Count() > 0)
                    {
                        MessageBox.Show("无法合并，因为图层组中有文本层");
                        return;
                    }
                }

            }

            // The deferred capture below restores this snapshot through recoverAutoHistoryLast if
            // it throws. If the snapshot fails, the merge is not started.
            if (!viewModel.Autoquicksave("向下合并前"))
            {
                MessageBox.Show("向下合并前创建快照失败");
                return;
            }

            // toplayers is a deferred query, so each foreach re-evaluates it against the current
            // Containers. It must be enumerated to restore visibility before the merged layers are
            // removed, or the shifted indices would select different layers.
            var toplayers = viewModel.Containers.Where(p => viewModel.Containers.IndexOf(p) > index);
            // Undo stays off from here on. Every later exit path turns it back on: OK with
            // success, OK with failure, and Cancel.
            UndoManager.IsUndoEnable = false;

            foreach (var tl in toplayers)
            {
                // Layers above the selection are collapsed for the capture, so only the merge
                // range appears in the rendered canvas.
                tl.IsVisibleSaving = Visibility.Collapsed;
            }

            var tobelayers = viewModel.Containers.Where(p => viewModel.Containers.IndexOf(p) <= index);
            foreach (var tobelayer in tobelayers)
            {
                // Recomputes each merge-range layer's on-paper visibility against the paper size
                // before the confirmation. These updates are kept even if the user cancels.
                tobelayer.UpdateIsVisibleInPaper(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height);
            }

            if (MessageBox.Show(conMessage, "向下合并", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // While a folder is being edited, the selection is cleared and the capture below
                // uses the paper element itself instead of the list item's canvas.
                if (viewModel.IseditingFolder == Visibility.Visible)
                {
                    viewModel.SelectedContainer = null;
                }
                Loader.ShowLoading("loading");


                int delaytime = 500;
                
                // The capture runs after delaytime milliseconds through UIHelper.SetTimeout, so
                // mergelayers returns at once. The loader shown above stays visible until the
                // finally block hides it.
                Action act = new Action(delegate()
                {
                    try
                    {
                        UndoManager.IsUndoEnable = false;
                        // A fresh GUID names the temporary JPEG. FileMode.CreateNew throws if the
                        // file already exists, and that exception ends in the catch block, which
                        // restores the snapshot.
                        string idf = Guid.NewGuid().ToString();
                        string extension = ".jpg";
                        var tmpjpg = LoadUtils.MakeFilePath("image", idf + extension);

                        DependencyObject clickedItem;

                        if (viewModel.IseditingFolder == Visibility.Visible)
                        {
                            clickedItem = paper;
                        }
                        else
                        {
                            // Otherwise the Canvas is searched inside the list-box item generated
                            // for the selected paper. If none is found, the cast yields null and
                            // UpdateLayout throws into the catch block.
                            clickedItem = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper), typeof(Canvas));
                        }
                        var uiElement = clickedItem as Canvas;
                        // Forces a layout pass so the visibility changes above are applied before
                        // the canvas is rendered.
                        uiElement.UpdateLayout();
                        using (var tmpstream = new FileStream(tmpjpg, FileMode.CreateNew))
                        {
                            // Paper width and height are truncated to Int32 before rendering, for
                            // example 595.3 becomes 595.
                            savejpg((Int32)viewModel.SelectedPaper.width, (Int32)viewModel.SelectedPaper.height,
                                (Int32)viewModel.SelectedPaper.height, 1, 1, 1, 80, 72, uiElement, tmpstream);
                        }
                        // The new image is registered in LayouterImages and set as the paper's
                        // image brush, so it replaces the paper background rather than becoming a
                        // layer.
                        BaseImage bi = new BaseImage(idf + extension, ResourceTypeEnum.Image);

                        MoldViewModel.LayouterImages.Add(bi);
                        viewModel.SelectedPaper.Fill.ImageBrushValue.ChangeImageNewSize(bi);
                        viewModel.SelectedPaper.Fill.TypeBrush = TypeBrush.ImageBrush;
                        foreach (var top in toplayers)
                        {
                            top.IsVisibleSaving = Visibility.Visible;
                        }

                        // ToList materialises the merge range first, so removing items does not
                        // change the sequence being enumerated. For example, with index 2, layers
                        // 0, 1 and 2 are removed and the old layer 3 becomes layer 0.
                        var bot = viewModel.Containers.Where(p => viewModel.Containers.IndexOf(p) <= index).ToList();
                        foreach (var bt in bot)
                        {
                            viewModel.Containers.Remove(bt);
                        }
                        // Undo history is cleared after the merge, so earlier steps cannot be
                        // replayed against the new layer list.
                        UndoManager.ClearAll();

                        UndoManager.IsUndoEnable = true;

                    }
                    catch (Exception)
                    {
                        MessageBox.Show("操作失败");
                        // On any failure, state is rolled back to the snapshot taken before the
                        // merge, and undo is re-enabled.
                        viewModel.recoverAutoHistoryLast();
                        UndoManager.IsUndoEnable = true;

                    }
                    finally
                    {
                        Loader.HideLoading();
                    }
                });
                UIHelper.SetTimeout(delaytime, act);
                return;
            }
            else
            {
                // On Cancel, the top layers are made visible again. The visibility recomputation
                // done before the prompt is not reverted.
                foreach (var top in toplayers)
                {
                    top.IsVisibleSaving = Visibility.Visible;
                }
            }
            UndoManager.IsUndoEnable = true;
            Loader.HideLoading();
        }

        private void testfont_Click(object sender, RoutedEventArgs e)
        {
            MoldViewModel.TestFontsExist();
        }
        private void upgradeBTN_Click(object sender, RoutedEventArgs e)
        {
            // Starts the download with an empty ID and the type "Update", then hides the upgrade
            // prompt. The progress loader is bound to rDown, so it follows that download.
            ResourceDownloader rDown = new ResourceDownloader("", "Update", "下载新版图旺旺", false);
            viewModel.ShowUpgrade = Visibility.Collapsed;
            rDown.Start(false);
            Loader.ShowLoading(new ProgressLoading(rDown, true));
        }

        /// <summary>
        /// Stores the current paper index and fix for the Closed handlers and later export steps.
        /// fix is the ratio of GlobalConfig.DPI to 72 points per inch, so 96 DPI gives about 1.333.
        /// The handler is subscribed before ShowDialog.
        /// </summary>
        private void SavePDFConfig(bool iscursetext, int selectedpaperindex)
        {
            selectedPaperIndex = selectedpaperindex;
            fix = GlobalConfig.DPI / 72d;
            SavePDFDialog spdf = new SavePDFDialog(viewModel.Papers.Count, iscursetext);
            spdf.Closed += new EventHandler(spdf_Closed);
            spdf.ShowDialog();
        }

        /// <summary>
        /// The text-to-curve option is checked first. When OK was pressed with it checked, the
        /// selection and Containers are cleared and the rest of the work goes to
        /// spdfcursetext_Closed.
        /// </summary>
        private void spdf_Closed(object sender, EventArgs e)
        {
            SavePDFDialog spdf = sender as SavePDFDialog;
            // The handler detaches itself, so the same dialog instance cannot trigger it a second
            // time.
            spdf.Closed -= new EventHandler(spdf_Closed);
            if (spdf.DialogResult == true && spdf.cursetext.IsChecked.Value)
            {
                viewModel.SelectedPaper = null;
                viewModel.Containers = null;
                spdfcursetext_Closed(spdf, e);
                return;
            }

            // Cancel restores the paper that was selected when the dialog opened, using the index
            // saved in SavePDFConfig.
            if (spdf.DialogResult != true)
            {
                viewModel.SelectedPaper = viewModel.Papers[selectedPaperIndex];
                Loader.HideLoading();
                return;
            }
            clearMemory1();
            // Bundled fonts from the silverPDF resource assembly are registered in FontPool under
            // fixed family names before any page is processed.
            Stream fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/times.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Times New Roman" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/simhei.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "SimHei" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/simsun.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "SimSun" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/SEGUIEMJ.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Segoe UI Emoji" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/seguisym.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Segoe UI Symbol" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/Arialbd.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Arial Black" });

            bool isPrintBorder = spdf.isPrintBorder.IsChecked.Value;

            // By default only the paper that was open when the dialog was called is exported.
            List<int> pageindexs = new List<int>();
            pageindexs.Add(selectedPaperIndex);
            if (spdf.savecustomerpage.IsChecked == true)
            {
                // The custom page string is normalised (full-width commas become ASCII commas and
                // spaces are removed), then parsed by Helps.GetPageNum against the paper count. An
                // empty result aborts the export with a message.
                var pageindex = spdf.pgs.Text.Trim().Replace("，", ",").Replace(" ", "").Replace("  ", "");
                pageindexs = Helps.GetPageNum(pageindex, Helps.Count(viewModel.Papers));

                if (Helps.Count(pageindexs) == 0)
                {
                    MessageBox.Show("您设置的参数没有任何页面");
                    viewModel.SelectedPaper = viewModel.Papers[selectedPaperIndex];
                    return;
                }
            }
            else if (spdf.saveallpage.IsChecked == true)
            {
                // Saving all pages lists every index, for example three papers give 0, 1, 2.
                pageindexs = new List<int>();
                for (int i = 0; i < Helps.Count(viewModel.Papers); i++)
                {
                    pageindexs.Add(i);
                }
            }

            System.Collections.Generic.List<ITextContainer> UsedFontTexts = new List<ITextContainer>();
            // Collects the text containers on the chosen pages. UsedFonts then adds to
            // UnusedFontFamily the fonts each one reports, which decides whether fonts must be
            // loaded before export.
            viewModel.UsedFontText(UsedFontTexts, pageindexs);

            List<FontClass> UnusedFontFamily = new List<FontClass>();

            foreach (ITextContainer texttemp in UsedFontTexts)
            {
                texttemp.UsedFonts(UnusedFontFamily);
                // Grid text keeps its original text in TextO. Line breaks are then unified to \r,
                // tabs become two spaces, and the text is hard-wrapped to the box width minus left
                // and right padding. For example, width 200 with padding 10 and 10 wraps at 180.
                if (texttemp is GridTextContainer)
                {
                    (texttemp as GridTextContainer).TextO = texttemp.Text;
                    var text = texttemp.Text.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\t", "  ");

                    var paddingLT = (texttemp as GridTextContainer).PaddingLeft + (texttemp as GridTextContainer).PaddingRight;
                    texttemp.Text = Helps.splitTextToMultiline(text, texttemp.FontClass,
                        texttemp.IsBold, texttemp.IsItalic, texttemp.CharacterSpacing, texttemp.LineHeight,
                        texttemp.FontSize, texttemp.Width - paddingLT, true);
                }
                else if (texttemp is TextContainer)
                {
                    (texttemp as TextContainer).ChangeNoWrapWbSavePDF();
                }
            }

            // With no fonts reported, export goes straight on. Otherwise fonts that are already
            // downloaded are registered first.
            if (Helps.Count(UnusedFontFamily) == 0)
            {
                getTextCurse(UsedFontTexts, pageindexs, spdf.cmyk.IsChecked.Value, isPrintBorder);
            }
            else
            {
                itemscount = 0;
                hasloadedcount = 0;
                Stream fonttemp = null;
                var readyfonts = UnusedFontFamily.Where(f => MoldViewModel.IsDownloaded(f)).ToList();
                foreach (FontClass f in readyfonts)
                {
                    // A font with FileInfo is read from there. Otherwise its file is looked up as
                    // resourcePath\fonts\ID, with .jpg or .png in the ID replaced by .ttf, so ID
                    // "a1.png" gives "...\fonts\a1.ttf".
                    if (f.FileInfo != null)
                    {
                        fonttemp = LoadUtils.GetStreamFromFileInfo(f.FileInfo);
                    }
                    else
                    {
                        string path = Config.resourcePath;
                        string fp = path + "\\fonts";
                        string fontf = fp + "\\" + f.ID;
                        fontf = fontf.Replace(".jpg", ".ttf").Replace(".png", ".ttf");
                        if (System.IO.File.Exists(fontf))
                        {
                            fonttemp = LoadUtils.GetFileFromStoree(fontf);
                        }
                    }

                    if (fonttemp != null)
                    {
                        System.Windows.Media.FontPool.Register(fonttemp, new string[] { f.FontFamily });
                    }
                    // Reset on each pass, so a font whose file is missing does not register the
                    // previous font's stream under its own family name.
                    fonttemp = null;
                }
                var undownloaded = UnusedFontFamily.Where(f => !MoldViewModel.IsDownloaded(f)).ToList();

                // When every needed font was already downloaded, export proceeds at once.
                if (Helps.Count(undownloaded) == 0)
                {
                    getTextCurse(UsedFontTexts, pageindexs, spdf.cmyk.IsChecked.Value, isPrintBorder);

                    return;
                }

                // loadingcount counts the downloads still pending. Each completion handler
                // decrements it whether registration succeeded or failed. The handler that reaches
                // zero hides the loader and continues the export, so the export waits for every
                // download.
                int loadingcount = Helps.Count(undownloaded);
                var lp = new LoadingPanel("正在下载所需字体（等版本升级后才能解决问题）");
                Loader.ShowLoading(lp);

                foreach (var font in undownloaded)
                {
                    ResourceDownloader rDown = new ResourceDownloader(font.ID, ResourceTypeEnum.Font.ToString(), 
                        font.FontName, font.Postscript, font.FontFamily);
                    // downloadevent is declared before it is assigned, so the lambda can
                    // unsubscribe itself from the downloader that raised it.
                    DonloadCompletedEventHandler downloadevent = null;
                    downloadevent = ((ss, ee) =>
                    {
                        ResourceDownloader nowDownloader = ss as ResourceDownloader;
                        nowDownloader.downloadCompleted -= downloadevent;
                        try
                        {
                            // A null Result skips registration, but the download still counts as
                            // finished.
                            if (ee.Result != null)
                            {
                                Stream s = ee.Result;
                                System.Windows.Media.FontPool.Register(s, new string[] { nowDownloader.FontFamily });
                            }
                        }
                        catch (Exception ex)
                        {
                            ClientLog.Error("Pdf.SavePDFDia", "字体注册失败(" + nowDownloader.FontFamily + ")", ex);
                        }
                        loadingcount--;
                        if (loadingcount==0)
                        {
                            Loader.HideLoading();
                            getTextCurse(UsedFontTexts, pageindexs, spdf.cmyk.IsChecked.Value, isPrintBorder);
                        }
                    });
                    rDown.downloadCompleted += downloadevent;
                    lp.AddLoading(rDown);
                    rDown.Start(true);
                }
            }
        }

        /// <summary>
        /// Handles the text-to-curve export. When called directly from spdf_Closed it receives the
        /// same dialog, and removing spdfcursetext_Closed, which was never subscribed, has no
        /// effect. Dialog result, bundled fonts and page selection follow the same rules as in
        /// spdf_Closed, but no font downloads happen before SavePDFCurse.
        /// </summary>
        private void spdfcursetext_Closed(object sender, EventArgs e)
        {
            SavePDFDialog spdf = sender as SavePDFDialog;
            spdf.Closed -= new EventHandler(spdfcursetext_Closed);

            if (spdf.DialogResult != true)
            {
                viewModel.SelectedPaper = viewModel.Papers[selectedPaperIndex];
                Loader.HideLoading();
                return;
            }
            clearMemory1();
            Stream fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/times.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Times New Roman" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/simhei.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "SimHei" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/simsun.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "SimSun" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/SEGUIEMJ.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Segoe UI Emoji" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/seguisym.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Segoe UI Symbol" });

            fos = Application.GetResourceStream(new Uri("silverPDF;component/Fonts/Arialbd.ttf", UriKind.Relative)).Stream;
            System.Windows.Media.FontPool.Register(fos, new string[] { "Arial Black" });

            bool isPrintBorder = spdf.isPrintBorder.IsChecked.Value;

            List<int> pageindexs = new List<int>();
            pageindexs.Add(selectedPaperIndex);
            if (spdf.savecustomerpage.IsChecked == true)
            {
                var pageindex = spdf.pgs.Text.Trim().Replace("，", ",").Replace(" ", "").Replace("  ", "");
                pageindexs = Helps.GetPageNum(pageindex, Helps.Count(viewModel.Papers));

                if (Helps.Count(pageindexs) == 0)
                {
                    MessageBox.Show("您设置的参数没有任何页面");
                    viewModel.SelectedPaper = viewModel.Papers[selectedPaperIndex];
                    return;
                }
            }
            else if (spdf.saveallpage.IsChecked == true)
            {
                pageindexs = new List<int>();
                for (int i = 0; i < Helps.Count(viewModel.Papers); i++)
                {
                    pageindexs.Add(i);
                }
            }

            SavePDFCurse(pageindexs, spdf.cmyk.IsChecked.Value, isPrintBorder);
        }

        /// <summary>
        /// Turns each text container on the given pages into path data in Path, plus OutLinePath
        /// for stroked text, then calls SavePDFDia with its third argument true.
        /// </summary>
        private void SavePDFCurse(List<int> pageindexs, bool iscmyk, bool isPrintBorder)
        {
            List<ITextContainer> UsedFontTexts = new List<ITextContainer>();
            viewModel.UsedFontText(UsedFontTexts, pageindexs);
            foreach (ITextContainer texttemp in UsedFontTexts)
            {
                // Grid text is re-wrapped the same way as in spdf_Closed. Other text containers
                // are switched by ChangeNoWrapWbSavePDF instead.
                if (texttemp is GridTextContainer)
                {
                    (texttemp as GridTextContainer).TextO = texttemp.Text;
                    var text = texttemp.Text.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\t", "  ");

                    var paddingLT = (texttemp as GridTextContainer).PaddingLeft + (texttemp as GridTextContainer).PaddingRight;

                    texttemp.Text = Helps.splitTextToMultiline(text, texttemp.FontClass,
                        texttemp.IsBold, texttemp.IsItalic, texttemp.CharacterSpacing, texttemp.LineHeight,
                        texttemp.FontSize, texttemp.Width - paddingLT, true);
                }
                else if (texttemp is TextContainer)
                {
                    (texttemp as TextContainer).ChangeNoWrapWbSavePDF();
                }
            }

            // With no text on the chosen pages, export starts without showing the loading mask.
            if (Helps.Count(UsedFontTexts) == 0)
            {
                SavePDFDia(pageindexs, iscmyk, true, isPrintBorder);
                return;
            }
            Loader.ShowLoadingImageMask("转曲中，请稍侯！");

            foreach (ITextContainer tx in UsedFontTexts)
            {
                // FixedText line breaks are unified to \n and tabs to two spaces before
                // Helps.ResetText applies the text orientation.
                string txt1 = Helps.ResetText(tx.FixedText.Replace("\r\n", "\n").Replace("\r", "\n")
                    .Replace("\t", "  "), tx.TextOrientation);

                var nullcheck = txt1.Replace("\n", "").Replace(" ", "").Replace("\u3000", "");
                tx.Path = null;
                if (nullcheck == "" || txt1 == "\n")
                {
                    tx.Path = "";
                    continue;
                }

                double fontsize = tx.FontSize;
                double leading = tx.LineHeight;
                double charspace = tx.CharacterSpacing;
                // Bold is dropped for fonts whose family begins with the prefix tested here.
                // Without a FontClass, bold stays as set.
                bool isbold = (tx.IsBold) && (tx.FontClass == null || !tx.FontClass.FontFamily.StartsWith("Source Han"));
                bool isitalic = tx.IsItalic;
                bool isunderline = tx.IsUnderline;

                var fm = tx.FontClass;
                // A non-local font in a group above 1 falls back to a local font of the same group
                // whose FontFamily differs from the original font's ID. If there is none, or if
                // the font is null or non-local in any other case, the font whose FontName equals
                // the literal name below is used.
                if (tx.FontClass != null && !tx.FontClass.IsLocal && tx.FontClass.FontGroup > 1)
                {
                    var fc = MoldViewModel.Fonts.FirstOrDefault(p => p.IsLocal
                        && p.FontGroup == tx.FontClass.FontGroup && p.FontFamily != tx.FontClass.ID);
                    if (fc != null)
                    {
                        fm = fc;
                    }
                    else
                    {
                        fm = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                    }
                }
                else if (tx.FontClass == null || !tx.FontClass.IsLocal)
                {
                    fm = MoldViewModel.Fonts.FirstOrDefault(p => p.FontName == "黑体");
                }
                string fontname = fm.FontFamily;
                bool iscustomerfont = fm.IsCustomerFont;

                // Plain text boxes derive their font size from the box when the size or base
                // dimensions are zero: fontsize = Height × FONT_BASE_SIZE / measured height. A box
                // 60 high with a measured height of 30 gives twice FONT_BASE_SIZE. The size and
                // the measurements are stored back on the container.
                if (tx.GetType() != typeof(GridTextContainer) && tx.GetType()!=typeof(SizeMarkContainer))
                {
                    if (fontsize == 0 || tx.BaseHeight == 0 || tx.BaseWidth == 0)
                    {
                    var size = MeasureString(txt1, fm, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight);
                    fontsize = (tx.Height) * FONT_BASE_SIZE / size.Height;
                    tx.BaseHeight = size.Height;
                    tx.BaseWidth = size.Width;
                    tx.FontSize = fontsize;
                    }
                }
                else if (tx.GetType() == typeof(GridTextContainer))
                {
                    // Grid text keeps its own font size. MeasureString2 is called only while the
                    // font's BaseLineOffset is still 0, and its maxleading output is not used
                    // here.
                    if (fm.BaseLineOffset == 0)
                    {
                        double maxleading = 0;
                        MeasureString2(txt1, fm, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight,
                            fontsize, out maxleading);
                    }
                }
                else if (tx.GetType() == typeof(SizeMarkContainer))
                {
                    // Size marks scale their FontSize by the same ratio, but the result is used
                    // only for this path and is not written back to FontSize.
                    var size = MeasureString(txt1, fm, tx.IsBold, tx.IsItalic, tx.CharacterSpacing, tx.LineHeight);
                    fontsize = FONT_BASE_SIZE * tx.FontSize / size.Height;
                    tx.BaseHeight = size.Height;
                    tx.BaseWidth = size.Width;
                }
                else
                {
                    throw new Exception(tx.Text + "错误类型" + tx.GetType());
                }
                int align = (int)(tx.TextAlign);
                // The font's baseline offset is kept relative to FONT_BASE_SIZE and scaled to the
                // actual size. For example, an offset of 5 at twice the base size becomes 10.
                var baselineoffset = fm.BaseLineOffset * fontsize / FONT_BASE_SIZE;
                try
                {
                    // For grid text, leading is converted into base-size units by FONT_BASE_SIZE /
                    // fontsize, so it is halved at twice the base size. Other types pass
                    // LineHeight unchanged.
                    var lea = (tx.GetType()==typeof(GridTextContainer))?(leading * FONT_BASE_SIZE / fontsize):leading;

                    RegisterFontToPool(fm);

                    var path = GetPathHelper.GetTextPath1(txt1, fontname, fm.FontName, align,
                        lea, charspace, fontsize, isbold, isitalic, isunderline, 
                        baselineoffset, iscustomerfont, 0, fm.ID);
                    tx.Path = path;
                    if (tx.ShowTextStroke)
                    {
                        // The outline path is built from the same text, passing twice the stroke
                        // strength where the fill path passes 0. For example, Strenth 3 gives 6.
                        var strenth = tx.Strenth * 2;

                        var outlinepath = GetPathHelper.GetTextPath1(txt1, fontname, fm.FontName, align,
                            lea, charspace, fontsize, isbold, isitalic, isunderline, 
                            baselineoffset, iscustomerfont, strenth, fm.ID);

                        tx.OutLinePath = outlinepath;
                    }
                }
                catch (Exception err)
                {
                    // A failure affects only this container. It gets an empty path after the
                    // message, and the loop continues with the next one.
                    MessageBox.Show(tx.Text + ",转曲失败！" + err.Message);
                    tx.Path = "";
                }
            }
            Loader.HideLoading();
            SavePDFDia(pageindexs, iscmyk, true, isPrintBorder);
        }

        /// <summary>
        /// Clears the static measureStringCache, which otherwise persists across exports.
        /// </summary>
        private static void ClearPdfExportCaches()
        {
            measureStringCache.Clear();
        }


        /// <summary>
        /// 在 PDF 文档中嵌入 CMYK 输出意图（GTS_PDFX OutputIntent）。
        /// 使用 Japan Color 2001 Coated 配置文件，使 RIP 能正确解释声明为 DeviceCMYK 的图像数据。
        /// 若 ICC 文件不存在则记录日志并跳过（不影响其他处理流程）。
        /// </summary>
        private static void EmbedCmykOutputIntent(PdfSharp.Pdf.PdfDocument document)
        {
            try
            {
                // The ICC file path is resolved through NativeDllHP. If the file is missing, this
                // is logged and the document is saved without an output intent.
                string iccPath = QuarafenNative.Utility.NativeDllHP
                    .GetCALTEVOPath("JapanColor2001Coated.icc");
                if (!System.IO.File.Exists(iccPath))
                {
                    ClientLog.Error("Pdf.EmbedCmykOutputIntent",
                        "CMYK OutputIntent 未嵌入：找不到 ICC 配置文件 " + iccPath, null);
                    return;
                }

                byte[] iccBytes = System.IO.File.ReadAllBytes(iccPath);

                // 创建 ICC 配置文件字典（N=4 表示 CMYK）
                var iccProfile = new PdfSharp.Pdf.PdfDictionary(document);
                iccProfile.Elements.SetInteger("/N", 4);
                iccProfile.CreateStream(iccBytes);
                // The profile is added as an indirect object first. Its Reference, assigned below
                // to /DestOutputProfile, points to that registered object.
                document.Internals.AddObject(iccProfile);

                // 创建 OutputIntent 字典
                var outputIntent = new PdfSharp.Pdf.PdfDictionary(document);
                outputIntent.Elements.SetName("/Type", "/OutputIntent");
                outputIntent.Elements.SetName("/S", "/GTS_PDFX");

                outputIntent.Elements.SetString("/OutputConditionIdentifier", "Japan Color 2001 Coated");
                outputIntent.Elements.SetString("/Info", "Japan Color 2001 Coated");
                outputIntent.Elements["/DestOutputProfile"] = iccProfile.Reference;

                // 将 OutputIntents 数组挂到 Catalog
                var intents = new PdfSharp.Pdf.PdfArray(document);
                intents.Elements.Add(outputIntent);
                // This assignment replaces any /OutputIntents array already in the catalog, so the
                // document ends up with this single intent.
                document.Internals.Catalog.Elements["/OutputIntents"] = intents;
            }
            catch (Exception ex)
            {
                ClientLog.Error("Pdf.EmbedCmykOutputIntent", "嵌入 ICC OutputIntent 失败", ex);
                // 不中断 PDF 保存流程
            }
        }

        private static System.Windows.Media.PathGeometry ConvertPathCached(string pathstring)
        {
            if (string.IsNullOrEmpty(pathstring))
                return new StringToPathGeometryConverter().Convert(pathstring);

            return new StringToPathGeometryConverter().Convert(pathstring);
        }
    }
}

/*
 * Turns a layered design saved as XAML into the application's Paper and container model. The user
 * drops one .xaml file plus its .png/.jpg images onto the window. pageRoot_Drop rewrites attribute
 * names so XamlReader can load the markup, runs setfontclass on the first Canvas, and shows that
 * Canvas in prev. setfontclass decodes text settings from element names and maps fonts through
 * MoldViewModel and the fontduizhaos table, which productDomainDataSource loads once.
 * OKButton_Click builds the result recursively with initPaper, appends unmatched fonts to a text
 * file and closes the dialog. A timer then waits for the loader to go idle before it applies the
 * page DPI and resizes every TextContainer gathered in texts.
 */
namespace ValriLia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using ValriLia.Web.Services;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using ValriLia.Web.Models;
    using System.Windows.Browser;
    using System.Windows.Resources;
    using System.IO;
    using System.Windows.Controls.Primitives;
    using System.ComponentModel.DataAnnotations;
    using System.Windows.Media.Imaging;
    using ImageTools;
    using ImageTools.Controls;
    using System.ServiceModel.DomainServices.Client;
    using System.Windows.Media.Effects;
    using System.Text;
    using System.Runtime.InteropServices.Automation;
    using System.Runtime.InteropServices;
    using System.Dynamic;
    using System.Windows.Documents;
    using System.Windows.Threading;
    using System.Windows.Shapes;


    public partial class AddPaperByXAMLWindow : FloatableWindow
    {
        /// <summary>
        /// Bound to plist, this holds the single .xaml file and every dropped image. initPaper
        /// finds an image by comparing FileInfo.Name with the file-name part of a path stored in
        /// the markup.
        /// </summary>
        private ObservableCollection<FileInfo> droppedfiles;
        /// <summary>
        /// Created fresh on each OK click. initPaper adds every TextContainer it builds to this
        /// list so the deferred timer can recount lines and resize them once the loader is idle.
        /// </summary>
        List<TextContainer> texts;
        /// <summary>
        /// Static, so the table survives across windows and is requested only while it is still
        /// null. It is assigned in productDomainDataSource_LoadedData and read by setfontclass to
        /// translate a font's PostName to its FamilyName.
        /// </summary>
        private static List<FontDuizhao> fontduizhaos;
        /// <summary>
        /// Parsed by initPaper from the name of an image that carries the thumbnail prefix. Zero
        /// means no such image was found, and the deferred timer then leaves MainPage.viewModel.DPI
        /// unchanged.
        /// </summary>
        int thepagedpi = 0;
        public AddPaperByXAMLWindow()
        {
            InitializeComponent();
            droppedfiles = new ObservableCollection<FileInfo>();
            plist.ItemsSource = droppedfiles;
            // Only the first window opened in a session issues the load. Later windows reuse the
            // static table.
            if (fontduizhaos == null)
            {
                // The busy indicator stays on until productDomainDataSource_LoadedData clears it.
                loader.IsBusy = true;
                ResourceDomainContext context = new ResourceDomainContext();
                this.productDomainDataSource.DomainContext = context;
                this.productDomainDataSource.Load();
            }
        }
        /// <summary>
        /// Set in pageRoot_Drop to the name of the loaded Canvas.
        /// </summary>
        private string psdfilename = "";
        /// <summary>
        /// Font names that no lookup could resolve during setfontclass. Each name is added once,
        /// and OKButton_Click appends the list to a file.
        /// </summary>
        List<string> errorfonts = new List<string>();
        /// <summary>
        /// The built Paper, read by the caller once DialogResult is true.
        /// </summary>
        public Paper paper;
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // IsIniting stays true through building and the deferred resizing. Every exit path
            // resets it: early return, catch, or the second timer. A new early return must also
            // reset it.
            UndoManager.IsIniting = true;
            // pageRoot_Drop puts the loaded Canvas into prev.Child, so a null here means no .xaml
            // file has been dropped yet.
            Canvas canvas = prev.Child as Canvas;
            if (canvas == null)
            {
                MessageBox.Show("没有任何xaml文件");
                UndoManager.IsIniting = false;
                return;
            }
            try
            {
                loader.IsBusy = true;
                // This is the length of the image-folder prefix: the canvas name without a leading
                // underscore, plus "_images/". For example, canvas "_card" gives "card_images/",
                // length 12, and a Tag of "card_images/a.png" cut at 12 becomes "a.png", which is
                // then compared with the dropped file names.
                int imgpositionStringCount = canvas.Name.StartsWith("_") ? (canvas.Name.Substring(1, canvas.Name.Length - 1) + "_images/").Length : (canvas.Name + "_images/").Length;
                texts = new List<TextContainer>();
                paper = initPaper(canvas, imgpositionStringCount);
                // errorfonts was filled by setfontclass when the file was dropped, not by
                // initPaper.
                if (Helps.Count(errorfonts) != 0)
                {
                    try
                    {
                        // This also overwrites GlobalConfig.InstallPath as a side effect. The
                        // StreamWriter opens in append mode, so names from repeated imports pile
                        // up in the same file.
                        GlobalConfig.InstallPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\图旺旺";
                        string pathstr = GlobalConfig.InstallPath + @"\unexistfonts.txt";
                        using (StreamWriter sw = new StreamWriter(pathstr, true))
                        {
                            foreach (string str in errorfonts)
                            {
                                // Entries containing "second" are left out of the file.
                                if (!str.Contains("second"))
                                {
                                    sw.WriteLine(str);
                                }
                            }
                        }
                    }
                    catch (Exception excep)
                    {
                        MessageBox.Show("写不存在的字体文件出错！" + excep.Message);
                    }
                }
                // Setting DialogResult closes the window, but the timer below keeps running on the
                // dispatcher and still works on the texts list and UndoManager.
                this.DialogResult = true;
                DispatcherTimer stt = new DispatcherTimer();
                // The first tick comes after 5 s. While Loader.IsBusing() is true, each tick
                // lengthens the interval by 3 s, so the checks come at 5, 8, 11… s gaps until the
                // loader is idle.
                stt.Tick += (ss, ee) =>
                {
                    if (Loader.IsBusing())
                    {
                        stt.Interval += TimeSpan.FromMilliseconds(3000);
                    }
                    else
                    {
                        if (thepagedpi != 0)
                        {
                            MainPage.viewModel.DPI = thepagedpi;
                        }
                        // The line count is the number of '\r' characters (code 13) plus one. For
                        // example, "ab\rcd" gives 2. initPaper turned '\n' into '\r' and inserted
                        // '\r' where it wrapped fixed-width text.
                        foreach (TextContainer tc in texts)
                        {
                            // Re-set for each container so the flag is still true while
                            // resetsizexaml runs.
                            UndoManager.IsIniting = true;
                            tc.XmalLineCount = tc.text.Count(p => p == 13) + 1;
                            tc.resetsizexaml();
                        }
                        stt.Stop();
                        // A second timer clears IsIniting 3 s after the resize pass, then stops
                        // itself.
                        DispatcherTimer stt1 = new DispatcherTimer();
                        stt1.Tick += (ticksender, tickargs) =>
                        {
                            UndoManager.IsIniting = false;
                            stt1.Stop();
                        };
                        stt1.Interval = TimeSpan.FromMilliseconds(3000);
                        stt1.Start();
                    }
                };
                stt.Interval = TimeSpan.FromMilliseconds(5000);
                stt.Start();
            }
            catch (Exception ex)
            {
                // Any failure while building aborts the whole import with the exception message.
                // The finally clears the busy indicator on both paths, even though the deferred
                // timer may still be pending.
                MessageBox.Show(ex.Message);
                UndoManager.IsIniting = false;
            }
            finally
            {
                loader.IsBusy = false;
            }
        }
        /// <summary>
        /// Recursively converts a Canvas into a Paper of the same size and offset. Each Image,
        /// TextBlock, Path and nested Canvas child becomes a container. Afterwards every container
        /// gets position, scale, opacity, opacity mask and drop shadow, and is kept only if its
        /// width and height are non-zero and not NaN. startindex is the image-folder prefix length
        /// used to cut Tag paths down to file names.
        /// </summary>
        Paper initPaper(Canvas canvas, int startindex)
        {
            Paper paper = new Paper();
            paper.Width = canvas.Width;
            paper.Height = canvas.Height;
            paper.CanvasLeft = Canvas.GetLeft(canvas);
            paper.CanvasTop = Canvas.GetTop(canvas);
            foreach (FrameworkElement cc in canvas.Children)
            {
                ContainerBase cb = null;
                if (cc is Image)
                {
                    Image img = cc as Image;
                    // An image whose name starts with the thumbnail prefix carries the page DPI
                    // after that prefix. If parsing fails, thepagedpi keeps its previous value.
                    if (img.Name.StartsWith("缩略图_"))
                    {
                        try
                        {
                            thepagedpi = int.Parse(img.Name.Replace("缩略图_", ""));
                        }
                        catch { }
                    }
                    // pageRoot_Drop renamed Clip= to ToolTipService.ToolTip=, so a tooltip string
                    // here is the clip geometry's markup. Such an image becomes a trimmed
                    // PathContainer instead of an ImageContainer.
                    if (ToolTipService.GetToolTip(img) != null)
                    {
                        string clip = ToolTipService.GetToolTip(img) as string;
                        // The real source is replaced with a solid generated image of the same
                        // size, so rendering the clipped element yields exactly the shape's pixels
                        // for trimming.
                        img.Source = GlobalConfig.makestringImage("", Colors.Red, img.Width, img.Height);
                        // The clip string cannot be assigned directly, so it is wrapped in
                        // Rectangle markup and parsed by XamlReader. The geometry is detached from
                        // the rectangle first, because Silverlight does not let one Geometry
                        // instance sit on two elements.
                        string str = @"<Rectangle xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" Clip=""{0}"" />";
                        Rectangle r = XamlReader.Load(string.Format(str, clip)) as Rectangle;
                        Geometry geo = r.Clip;
                        r.Clip = null;
                        img.Clip = geo;
                        // The clipped image is rendered to a bitmap, and TrimImage returns the
                        // cropped bitmap plus its offset through tranpoint. For example, an image
                        // at (100, 50) trimmed by (12, 8) gives a container at (112, 58) sized to
                        // the cropped pixels.
                        WriteableBitmap wb = new WriteableBitmap(img, null);
                        Point tranpoint = new Point();
                        WriteableBitmap timg = Helps.TrimImage(wb, ref tranpoint);
                        double left = Canvas.GetLeft(img) + tranpoint.X;
                        double top = Canvas.GetTop(img) + tranpoint.Y;
                        double width = timg.PixelWidth;
                        double height = timg.PixelHeight;
                        PathContainer pathContainer = new PathContainer();
                        PathResource p = new PathResource();
                        p.Data = clip;
                        // GetPath receives the clip data and returns a PathResource whose ID
                        // becomes the container's FileName.
                        PathResource q = MainPage.viewModel.GetPath(p);
                        // pageRoot_Drop renamed Source to Tag, so Tag holds the image path instead
                        // of loading the image. If no dropped file matches, the shape keeps its
                        // default fill.
                        FileInfo file = droppedfiles.FirstOrDefault(gg => gg.Name == (img.Tag as string).Substring(startindex));
                        if (file != null)
                        {
                            BaseImage batchImg = MoldViewModel.AddBaseImage(file, 0, ResourceTypeEnum.Image);
                            // The brush keeps the trim offset and cropped size so the picture
                            // stays aligned with the trimmed shape.
                            pathContainer.ForeFill.ImageBrushValue = new ImageBrushValue(batchImg, false)
                            {
                                TranX = tranpoint.X,
                                TranY = tranpoint.Y,
                                Width = width,
                                Height = height
                            };
                            pathContainer.ForeFill.TypeBrush = TypeBrush.ImageBrush;
                        }
                        pathContainer.Width = width;
                        pathContainer.Height = height;
                        pathContainer.CanvasLeft = left;
                        pathContainer.CanvasTop = top;
                        pathContainer.FileName = q.ID;
                        cb = pathContainer;
                    }
                    else
                    {
                        // An unclipped image gets a transparent fill and the matched picture as
                        // its ForeFill. With no matching file, the container has no picture.
                        ImageContainer imageContainer = new ImageContainer();
                        imageContainer.Fill.TypeBrush = TypeBrush.TransParent;
                        FileInfo file = droppedfiles.FirstOrDefault(g => g.Name == (img.Tag as string).Substring(startindex));
                        if (file != null)
                        {
                            BaseImage batchImg = MoldViewModel.AddBaseImage(file, 0, ResourceTypeEnum.Image);
                            imageContainer.ForeFill = new ImageBrushValue(batchImg, false);
                        }
                        cb = imageContainer;
                    }
                }
                else if (cc is TextBlock)
                {
                    TextBlock text = cc as TextBlock;
                    TextContainer tc = new TextContainer();
                    texts.Add(tc);//为了后面能再次调整大小
                    // The Xmal* values keep the block's original font size, top and family so the
                    // deferred resize can work from the XAML measurements. tc is added to texts
                    // before the emptiness check, so skipped blocks are also visited later.
                    tc.XmalFontsize = text.FontSize;
                    tc.XmalCanvasTop = Canvas.GetTop(text);
                    tc.XmalFontFamily = text.FontFamily + "";
                    // Trim() also removes newlines, so every whitespace-only block is skipped, not
                    // just the listed newline strings.
                    if (text.Text == "" || text.Text.Trim() == "" || text.Text == "\n" || text.Text == "\n\n" || text.Text == "\n\n\n" || text.Text == "\n\n\n\n")
                    {
                        continue;// 这种画布没有意义,不加入到列表中
                    }
                    // A single-line block with several inlines is split into one TextContainer per
                    // Run. They are laid out left to right inside a FolderContainer whose
                    // transparent inner Paper spans the parent canvas's actual size.
                    if (!text.Text.Contains("\n") && Helps.Count(text.Inlines) > 1)
                    {
                        Paper ppaper = new Paper();
                        ppaper.Width = canvas.ActualWidth;
                        ppaper.Height = canvas.ActualHeight;
                        ppaper.Fill.TypeBrush = TypeBrush.TransParent;
                        FolderContainer fc = new FolderContainer();
                        fc.Width = canvas.ActualWidth;
                        fc.Height = canvas.ActualHeight;
                        ppaper.CanvasLeft = 0;
                        ppaper.CanvasTop = 0;
                        fc.Child = ppaper;
                        double explanwidth = 0;
                        double totalwidth = 0;
                        double maxheight = 0;
                        foreach (Inline inline in text.Inlines)
                        {
                            Run run = inline as Run;
                            if (run.Text == "") continue;
                            TextContainer textn = new TextContainer();
                            texts.Add(textn);
                            textn.Text = run.Text;
                            // Any weight other than Normal counts as bold.
                            textn.IsBold = run.FontWeight != FontWeights.Normal ? true : false;
                            textn.IsUnderline = run.TextDecorations == TextDecorations.Underline ? true : false;
                            textn.IsItalic = run.FontStyle == FontStyles.Italic ? true : false;
                            textn.CharacterSpacing = run.CharacterSpacing;
                            textn.CharacterSpacing = run.CharacterSpacing;
                            textn.ForeFill.TypeBrush = TypeBrush.SolidBrush;
                            try
                            {
                                // The light gray 240,240,240 is mapped to black. A foreground that
                                // is not a SolidColorBrush throws here, and the catch also falls
                                // back to black.
                                textn.ForeFill.SolidColor = (run.Foreground as SolidColorBrush).Color == System.Windows.Media.Color.FromArgb(255, 240, 240, 240) ? Colors.Black : (run.Foreground as SolidColorBrush).Color;
                            }
                            catch { textn.ForeFill.SolidColor = Colors.Black; }

                            // Default fonts are kept as is. Other fonts are looked up with
                            // "K--GBK1-0" replaced by "JW--GB1-0", and a hit marks the FontClass
                            // as used in the mold. With no hit the run falls back to SimHei.
                            string oldfontid = run.FontFamily.Source;
                            if (GlobalConfig.defaultfonts.Contains(oldfontid))
                            {
                                textn.FontFamily = oldfontid;
                            }
                            else
                            {
                                FontClass ft = MoldViewModel.GetFontFamily(oldfontid.Replace("K--GBK1-0", "JW--GB1-0"));
                                if (ft != null)
                                {
                                    textn.FontFamily = ft.ID;
                                    ft.IsInMold = true;
                                }
                                else
                                {
                                    tc.XmalFontFamily = text.FontFamily + "";
                                    textn.FontFamily = "SimHei";

                                }
                            }

                            textn.CanvasLeft = explanwidth;
                            // Character spacing is in thousandths of an em, so each character's
                            // advance is the font size widened by that fraction. For example,
                            // FontSize 20 with spacing 100 gives 20 + 2 = 22.
                            double size = run.FontSize + (run.FontSize * run.CharacterSpacing / 1000);
                            // The width starts at one full advance per character, and each
                            // character below code 256 gives back half an advance. For example,
                            // "AB" plus one CJK character at size 22 gives 66 − 11 − 11 = 44.
                            double width = size * Helps.Count(run.Text);
                            string str = run.Text;
                            for (int i = 0; i < str.Length; i++)
                            {
                                char strchar = str[i];
                                if ((int)strchar < 256)
                                {

                                    width -= size / 2;
                                }
                            }
                            textn.Width = width;
                            textn.Height = size;
                            textn.CanvasTop = 0;
                            textn.isneedresize = true;// 为了后面能再次调整大小
                            // The next run starts slightly before this one ends: italic runs
                            // overlap by 2/5 of the size, others by 1/6. For example, width 44 at
                            // size 22 advances by 44 − 3.67 = 40.33.
                            if (textn.IsItalic)
                            {
                                explanwidth += (width - size * 2 / 5);
                            }
                            else
                            {
                                explanwidth += (width - size / 6);
                            }
                            ppaper.Containers.Add(textn);
                            // totalwidth ends up as the last run's left plus its width. It
                            // is only used to scale the runs so they fill the folder's width.
                            totalwidth = textn.CanvasLeft + textn.Width;
                            maxheight = Math.Max(maxheight, textn.Height);
                        }
                        // Runs are stretched so the tallest fills the folder's height and the last
                        // run's right edge reaches its width. For example, a 200×30 canvas with
                        // total width 100 and max height 22 scales horizontally by 2 and
                        // vertically by about 1.36.
                        double ratio1 = fc.Height / maxheight;
                        double ratio2 = fc.Width / totalwidth;
                        foreach (ContainerBase container in ppaper.Containers)
                        {
                            container.Width *= ratio2;
                            container.CanvasLeft *= ratio2;
                            container.CanvasTop *= ratio1;
                            container.Height *= ratio1;
                        }
                        cb = fc;
                    }
                    else
                    {
                        // Multi-line or single-run blocks use '\r' as the line separator, which
                        // the deferred line count relies on.
                        text.Text = text.Text.Replace("\n", "\r");
                        if (text.TextDecorations == TextDecorations.Underline)
                        {
                            tc.IsUnderline = true;
                        }
                        if (text.FontStyle == FontStyles.Italic)
                        {
                            tc.IsItalic = true;
                        }
                        if (text.FontWeight != FontWeights.Normal)
                        {
                            tc.IsBold = true;
                        }
                        if (text.Text.Contains("\r"))
                        {
                            // Line height is stored on a scale where 400 means "equal to the font
                            // size". For example, setfontclass's default LineHeight of 25 at
                            // FontSize 20 gives 400 × 25 / 20 = 500.
                            tc.LineHeight = 400 * text.LineHeight / text.FontSize;
                        }
                        // Justify and any other alignment fall back to Left.
                        if (text.TextAlignment != TextAlignment.Left && text.TextAlignment != TextAlignment.Center && text.TextAlignment != TextAlignment.Right)
                        {
                            text.TextAlignment = TextAlignment.Left;
                        }
                        tc.TextAlign = text.TextAlignment;
                        tc.CharacterSpacing = text.CharacterSpacing;
                        // setfontclass sets Center when the fourth name field is 1, which marks
                        // vertical text. If any character is above code 256, line height and
                        // character spacing swap roles. For example, spacing 100 and LineHeight
                        // 500 become LineHeight 440 and CharacterSpacing 250. Text without such
                        // characters is simply rotated 90 degrees.
                        if (text.VerticalAlignment == VerticalAlignment.Center)
                        {
                            if (text.Text.Any(pg => (int)pg > 256))
                            {
                                double lcl = tc.LineHeight;//倒腾一下
                                tc.TextOrientation = TextAlignment.Left;
                                tc.LineHeight = 400 * tc.CharacterSpacing / 1000 + 400;
                                tc.CharacterSpacing = (int)((lcl - 400) / 400 * 1000);
                            }
                            else
                            {
                                tc.RotateAngle = 90;
                            }
                        }
                        // setfontclass stores the matched FontClass ID in Tag. Without a default
                        // font or a Tag, the text uses SimHei and XmalFontFamily records the
                        // original family.
                        string oldfontid = text.FontFamily.Source;
                        if (GlobalConfig.defaultfonts.Contains(oldfontid))
                        {
                            tc.FontFamily = oldfontid;
                        }
                        else if (text.Tag != null)
                        {
                            tc.FontFamily = text.Tag.ToString();
                        }
                        else
                        {
                            tc.XmalFontFamily = text.FontFamily + "";
                            tc.FontFamily = "SimHei";
                        }
                        tc.ForeFill.TypeBrush = TypeBrush.SolidBrush;
                        // Unlike the per-run path, there is no catch here. A foreground that is
                        // not a SolidColorBrush throws, and the catch in OKButton_Click aborts the
                        // whole import.
                        tc.ForeFill.SolidColor = (text.Foreground as SolidColorBrush).Color == System.Windows.Media.Color.FromArgb(255, 240, 240, 240) ? Colors.Black : (text.Foreground as SolidColorBrush).Color;

                        // Fixed-width text is wrapped here by inserting '\r' at computed break
                        // points. Auto-width text is copied unchanged.
                        if (!double.IsNaN(text.Width))//固定宽度时才使用
                        {
                            tc.TextAlign = text.TextAlignment;
                            InlineCollection inlines = text.Inlines;
                            double astfontsize = text.FontSize;
                            // If more than one Run differs from the block's font size, the first
                            // Run's size is used to measure character width.
                            if (Helps.Count(inlines) > 1)
                            {
                                var runs = (from g in inlines where g.GetType() == typeof(Run) select g);
                                var differentruns = runs.Where(g => g.FontSize != text.FontSize);
                                if (Helps.Count(differentruns) > 1)
                                {
                                    astfontsize = runs.First().FontSize;
                                }
                            }
                            double singlewidth = astfontsize + (astfontsize * text.CharacterSpacing / 1000);
                            // list holds the start index of each output line, beginning with 0.
                            List<int> list = new List<int>();
                            list.Add(0);
                            double nous = 0;
                            int po = 0;
                            StringBuilder sb = new StringBuilder();
                            string str = text.Text;
                            // For example, with Width 50 and singlewidth 20, three CJK characters
                            // accumulate 20, then 40, and the third would reach 60, so a new line
                            // starts at index 2 and list becomes [0, 2].
                            for (int i = 0; i < str.Length; i++)
                            {
                                char strchar = str[i];
                                double width = singlewidth;
                                if ((int)strchar < 256)
                                {
                                    if (strchar == '\r')
                                    {
                                        nous = 0;
                                        width = 0;
                                    }
                                    else
                                    {
                                        width = singlewidth / 2;
                                    }
                                }
                                // Line breaks were already replaced by "\r" above, so the "\r"
                                // test resets the running width. Other narrow characters count
                                // as half width.
                                if (nous + width < text.Width)
                                {
                                    nous += width;
                                }
                                else
                                {
                                    nous = width;
                                    list.Add(po);
                                }
                                po++;
                            }
                            // Each line is cut between consecutive starts and followed by '\r'.
                            // For the last start, list[i + 1] is out of range, and the catch
                            // appends the remaining tail without a trailing '\r'. So [0, 2] on
                            // three characters gives the first two, '\r', then the third.
                            for (int i = 0; i < list.Count; i++)
                            {
                                try
                                {
                                    sb.Append(text.Text.Substring(list[i], list[i + 1] - list[i]));
                                    sb.Append("\r");
                                }
                                catch
                                {
                                    try
                                    {
                                        sb.Append(text.Text.Substring(list[i], text.Text.Length - list[i]));
                                    }
                                    catch { }
                                }
                            }
                            tc.Text = sb.ToString();
                        }
                        else
                        {
                            tc.Text = text.Text;
                        }
                        cb = tc;
                    }
                }
                else if (cc is global::System.Windows.Shapes.Path)
                {
                    // pageRoot_Drop renamed Data= to Tag=, so Tag holds the path data string.
                    // GetPath turns it into a PathResource whose ID names the shape, and the fill
                    // is wrapped in CustomerBrush.
                    global::System.Windows.Shapes.Path p = cc as global::System.Windows.Shapes.Path;
                    PathContainer pp = new PathContainer();
                    PathResource pr = new PathResource();
                    pr.Data = p.Tag as string;
                    PathResource q = MainPage.viewModel.GetPath(pr);
                    pp.ForeFill = new CustomerBrush(p.Fill);
                    pp.FileName = q.ID;
                    cb = pp;
                }
                else if (cc is Canvas)
                {
                    Canvas canvaschild = cc as Canvas;
                    // A nested canvas is converted with the same prefix length, so image names
                    // inside it resolve the same way.
                    Paper ppaper = initPaper(canvaschild, startindex);
                    ppaper.Fill.TypeBrush = TypeBrush.TransParent;
                    // Canvases 10 units or smaller on either side, or with a single child, are
                    // flattened. Their containers move into this paper, shifted by the child
                    // canvas's offset, and text containers record the parent size. The continue
                    // skips the shared processing, which the recursion already applied to those
                    // containers.
                    if (ppaper.Width <= 10 || ppaper.Height <= 10 || Helps.Count(canvaschild.Children) == 1)
                    {
                        foreach (ContainerBase container in ppaper.Containers)
                        {
                            container.CanvasLeft += ppaper.CanvasLeft;
                            container.CanvasTop += ppaper.CanvasTop;
                            paper.Containers.Add(container);
                            if (container is TextContainer)
                            {
                                TextContainer txt = container as TextContainer;
                                txt.XmalParentHeight = ppaper.Height;
                                txt.XmalParentWidth = ppaper.Width;
                            }
                        }
                        continue;
                    }
                    // Any other nested canvas becomes a FolderContainer. Its inner paper is reset
                    // to the origin, and the folder itself takes the position below.
                    FolderContainer fc = new FolderContainer();
                    fc.Width = ppaper.Width;
                    fc.Height = ppaper.Height;
                    ppaper.CanvasLeft = 0;
                    ppaper.CanvasTop = 0;
                    fc.Child = ppaper;
                    cb = fc;
                }
                if (cb != null)
                {
                    // The Path branch never sets a position, so a PathContainer still at 0,0 takes
                    // its size and position from the element.
                    if (cb.CanvasLeft == 0 && cb.CanvasTop == 0 && cb is PathContainer)
                    {
                        cb.Width = cc.ActualWidth;
                        cb.Height = cc.ActualHeight;
                        cb.CanvasLeft = Canvas.GetLeft(cc);
                        cb.CanvasTop = Canvas.GetTop(cc);
                    }
                    else
                    {
                        // For a ScaleTransform, zero scales mean a 90-degree rotation. A ratio
                        // within 0.95–1.05 counts as uniform and uses ScaleY on both axes (for
                        // example, 2 and 2.05 become 2.05). Otherwise each axis scales separately.
                        // Only text containers are resized here, and other kinds keep their
                        // earlier size.
                        if (cc.RenderTransform != null && cc.RenderTransform.GetType() == typeof(ScaleTransform))
                        {
                            ScaleTransform pp = cc.RenderTransform as ScaleTransform;
                            if (pp.ScaleY == 0 && pp.ScaleX == 0)
                            {
                                cb.RotateAngle = 90;
                                if (cb is TextContainer)
                                {
                                    (cb as TextContainer).XmalScaleY = 0;
                                    (cb as TextContainer).XmalScaleX = 0;
                                }
                            }
                            else if (pp.ScaleY / pp.ScaleX > 0.95 && pp.ScaleY / pp.ScaleX < 1.05)
                            {
                                if (cb is TextContainer)
                                {
                                    cb.Width = cc.ActualWidth * pp.ScaleY;
                                    cb.Height = cc.ActualHeight * pp.ScaleY;
                                    (cb as TextContainer).XmalScaleY = pp.ScaleY;
                                    (cb as TextContainer).XmalScaleX = pp.ScaleY;
                                    (cb as TextContainer).XmalFontsize *= pp.ScaleY;
                                }
                            }
                            else
                            {
                                if (cb is TextContainer)
                                {
                                    cb.Width = cc.ActualWidth * pp.ScaleX;
                                    cb.Height = cc.ActualHeight * pp.ScaleY;
                                    (cb as TextContainer).XmalScaleY = pp.ScaleY;
                                    (cb as TextContainer).XmalScaleX = pp.ScaleX;
                                    (cb as TextContainer).XmalFontsize *= pp.ScaleY;
                                }
                            }

                        }
                        else
                        {
                            cb.Width = cc.ActualWidth;
                            cb.Height = cc.ActualHeight;
                        }
                        // For text, a transform that is not a MatrixTransform makes the cast yield
                        // null, and the empty catch ignores the resulting exception. A zero M11 or
                        // M22 hits continue, so that text never reaches the paper.
                        if (cb is TextContainer || cc is TextBlock)
                        {
                            if (cb is TextContainer)
                            {
                                (cb as TextContainer).XmalActualHeight = cc.ActualHeight;
                            }
                            if (cc.RenderTransform != null)
                            {
                                try
                                {

                                    MatrixTransform tres = cc.RenderTransform as MatrixTransform;

                                    if (tres.Matrix.M22 == 0 || tres.Matrix.M11 == 0) continue;
                                    // Matrix scales get the same near-uniform rule as
                                    // ScaleTransform: M22 is used for both axes when M22/M11 lies
                                    // between 0.95 and 1.05, and applying a matrix clears
                                    // isneedresize.
                                    if (tres.Matrix.M22 / tres.Matrix.M11 > 0.95 && tres.Matrix.M22 / tres.Matrix.M11 < 1.05)
                                    {
                                        cb.Width *= tres.Matrix.M22;
                                        cb.Height *= tres.Matrix.M22;
                                        if (cb is TextContainer)
                                        {

                                            (cb as TextContainer).XmalScaleY = tres.Matrix.M22;
                                            (cb as TextContainer).XmalScaleX = tres.Matrix.M22;
                                            (cb as TextContainer).XmalFontsize *= tres.Matrix.M22;
                                            (cb as TextContainer).isneedresize = false;
                                        }
                                    }
                                    else
                                    {
                                        cb.Width *= tres.Matrix.M11;
                                        cb.Height *= tres.Matrix.M22;
                                        if (cb is TextContainer)
                                        {
                                            (cb as TextContainer).XmalScaleY = tres.Matrix.M22;
                                            (cb as TextContainer).XmalScaleX = tres.Matrix.M11;
                                            (cb as TextContainer).XmalFontsize *= tres.Matrix.M22;
                                            (cb as TextContainer).isneedresize = false;
                                        }
                                    }
                                }
                                catch { }

                            }
                            // A text that is its canvas's only child goes to 0,0, because
                            // flattening in the parent call adds that canvas's offset.
                            if (Helps.Count(canvas.Children) == 1)
                            {
                                cb.CanvasLeft = 0;
                                cb.CanvasTop = 0;
                            }
                            else
                            {
                                cb.CanvasLeft = Canvas.GetLeft(cc);
                                cb.CanvasTop = Canvas.GetTop(cc);
                            }
                        }
                        else
                        {
                            cb.CanvasLeft = Canvas.GetLeft(cc);
                            cb.CanvasTop = Canvas.GetTop(cc);
                        }
                    }
                    cb.Opacity = cc.Opacity;
                    // pageRoot_Drop renamed ImageSource to x:Name, so the brush's Name holds the
                    // mask image path. A loaded mask with NaN or zero size is reported and not
                    // applied.
                    if (cc.OpacityMask != null && cc.OpacityMask is ImageBrush)
                    {
                        ImageBrush ib = cc.OpacityMask as ImageBrush;
                        FileInfo file = droppedfiles.FirstOrDefault(g => g.Name == (((DependencyObject)ib).GetValue(NameProperty) as string).Substring(startindex));
                        if (file != null)
                        {
                            BaseImage batchImg = MoldViewModel.AddBaseImage(file, 0, ResourceTypeEnum.ImageMask);
                            if (double.IsNaN(batchImg.Width) || double.IsNaN(batchImg.Height) || batchImg.Height == 0 || batchImg.Width == 0)
                            {
                                MessageBox.Show("图片太大或内存不足");
                            }
                            else
                            {
                                cb.MaskImageBrush = new ImageBrushValue(batchImg, true);
                                cb.ShowMaskImage = true;
                            }
                        }

                    }
                    // Only a DropShadowEffect is carried over. Its five values are copied into
                    // DropShadowEffectData.
                    if (cc.Effect != null && cc.Effect is DropShadowEffect)
                    {
                        DropShadowEffect de = cc.Effect as DropShadowEffect;
                        DropShadowEffectData db = new DropShadowEffectData();
                        db.BlurRadius = de.BlurRadius;
                        db.Color = de.Color;
                        db.Direction = de.Direction;
                        db.Opacity = de.Opacity;
                        db.ShadowDepth = de.ShadowDepth;
                        cb.ShadowEffectData = db;
                        cb.ShowShadowed = true;
                    }
                    {
                        // Containers with zero or NaN width or height are dropped. This includes
                        // text whose size was never measured.
                        if (cb.Width != 0 && !double.IsNaN(cb.Width) && !double.IsNaN(cb.Height) && cb.Height != 0)
                        {
                            paper.Containers.Add(cb);
                        }

                    }
                }
            }
            return paper;
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        /// <summary>
        /// Sorts dropped files by extension. Folders are refused, images are queued, and at most
        /// one .xaml is loaded into the preview. Anything else gets an unsupported-format message.
        /// </summary>
        private void pageRoot_Drop(object sender, DragEventArgs e)
        {
            if (e.Data != null)
            {
                FileInfo[] helpfile = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];
                foreach (FileInfo file in helpfile)
                {
                    // An empty extension is treated as a folder.
                    if (file.Extension.ToLower() == "")
                    {
                        MessageBox.Show("不支持文件夹");
                    }
                    else if (file.Extension.ToLower() == ".png" || file.Extension.ToLower() == ".jpg" || file.Extension.ToLower() == ".jpeg")
                    {
                        // Images are added without a duplicate check.
                        droppedfiles.Add(file);
                    }
                    else if (file.Extension.ToLower() == ".xaml")
                    {
                        // A .xaml file is accepted only when no file of the same name is queued
                        // and no other .xaml is present.
                        if (Helps.Count(droppedfiles.Where(p => p.Name == file.Name)) == 0)
                        {
                            if (Helps.Count(droppedfiles.Where(p => p.Extension.ToLower() == ".xaml")) != 0)
                            {
                                MessageBox.Show("已经有一个xaml文件了");
                            }
                            else
                            {
                                try
                                {
                                    FileStream fs = file.OpenRead();
                                    StreamReader reader = new StreamReader(fs);
                                    // The renames keep data the loader would otherwise reject or
                                    // resolve. x:Class and Data go to Tag, Clip goes to a tooltip,
                                    // Source goes to Tag so images are not fetched, and
                                    // ImageSource goes to x:Name so a mask brush keeps its path.
                                    // The order matters: x:Name is renamed before ImageSource
                                    // becomes x:Name, and ImageSource is gone before Source is
                                    // renamed.
                                    string xamlstring = reader.ReadToEnd().Replace("Canvas x:Name=", "Canvas Name=").Replace("&#x9;", "    ").Replace("TextDecorations=\"Strikethrough\"", "").Replace("x:Class", "Tag").Replace("x:Name", "Name").Replace("ImageSource", "x:Name").Replace("Data=", "Tag=").Replace("Source", "Tag").Replace("Clip=", "ToolTipService.ToolTip=");
                                    // SimHei attributes are removed so those blocks inherit the
                                    // default font.
                                    xamlstring = xamlstring.Replace("FontFamily=\"SimHei\"", "");
                                    // The markup must be a UserControl whose content is a Grid
                                    // with a Canvas first. Any other shape throws, and the catch
                                    // reports it as invalid XAML.
                                    UserControl uc = XamlReader.Load(xamlstring) as UserControl;
                                    Canvas canvaschild = (uc.Content as Grid).Children[0] as Canvas;
                                    setfontclass(canvaschild);
                                    psdfilename = canvaschild.Name;
                                    (uc.Content as Grid).Children.RemoveAt(0);
                                    prev.Child = canvaschild;
                                    // The .xaml file is queued only after a successful load, so a
                                    // failed file can be dropped again.
                                    droppedfiles.Add(file);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(string.Format("无效的xaml,错误信息:{0}", ex.Message));
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("不支持{0}的文件格式", file.Name));
                    }
                }
            }
        }
        void productDomainDataSource_LoadedData(object sender, LoadedDataEventArgs e)
        {
            loader.IsBusy = false;
            // The static table is rebuilt from the loaded FontDuizhao entities on each load.
            fontduizhaos = new List<FontDuizhao>();
            List<Entity> entity = e.Entities.ToList<Entity>();
            foreach (Entity et in e.Entities)
            {
                fontduizhaos.Add(et as FontDuizhao);
            }
        }
        /// <summary>
        /// Prepares every TextBlock before preview. It applies a baseline line height and decodes
        /// spacing, line ratio and vertical flags from the element name. It also trims blank
        /// leading and trailing lines and swaps fonts for resolved FontClass families, recording
        /// unmatched names. Nested canvases are handled recursively.
        /// </summary>
        private void setfontclass(Canvas canvaschild)
        {
            foreach (UIElement uie in canvaschild.Children)
            {
                if (uie.GetType() == typeof(TextBlock))
                {
                    TextBlock txt = uie as TextBlock;
                    txt.LineStackingStrategy = LineStackingStrategy.BaselineToBaseline;
                    // The default line height is 1.25 times the font size, cut to an integer. For
                    // example, FontSize 15 gives 18.
                    txt.LineHeight = (int)(txt.FontSize * 1.25);
                    if (txt.Text == "" || txt.Text == "\n" || txt.Text == "\n\n" || txt.Text == "\n\n\n" || txt.Text == "\n\n\n\n") continue;// 这种画布没有意义,不加入到列表中

                    string str = txt.Name;
                    // A name with exactly five 'a'-separated fields encodes settings. Field 0 over
                    // field 2 gives the line height ratio, field 1 is character spacing with a
                    // leading underscore meaning negative, and field 3 equal to 1 marks vertical
                    // text. Underscores become decimal points. For example, "1_5a_50a1a1ax" gives
                    // ratio 1.5 / 1 and spacing −50, and is vertical.
                    string[] strarray = str.Split('a');
                    if (Helps.Count(strarray) == 5)
                    {
                        // A fixed placeholder word in fields 0 and 2 counts as 0, and a 0 divisor
                        // skips the line height ratio.
                        if (strarray[0] == "自动")
                        {
                            strarray[0] = "0";
                        }
                        if (strarray[0].StartsWith("_"))
                        {
                            strarray[0] = strarray[0].Substring(1, strarray[0].Length - 1);
                        }
                        if (strarray[1].StartsWith("_"))
                        {
                            strarray[1] = strarray[1].Substring(1, strarray[1].Length - 1);
                            strarray[1] = "-" + strarray[1];
                        }
                        if (strarray[2].StartsWith("_"))
                        {
                            strarray[2] = strarray[2].Substring(1, strarray[2].Length - 1);
                        }
                        if (strarray[2] == "自动")
                        {
                            strarray[2] = "0";
                        }
                        strarray[0] = strarray[0].Replace("_", ".");
                        strarray[1] = strarray[1].Replace("_", ".");
                        strarray[2] = strarray[2].Replace("_", ".");
                    }
                    try
                    {
                        // Parse failures show the raw name and continue with the remaining
                        // settings.
                        if (strarray.Length == 5)
                        {
                            if (strarray[1] != "0")
                            {
                                txt.CharacterSpacing = int.Parse(strarray[1]);
                            }
                        }
                    }
                    catch
                    {
                        MessageBox.Show(str);
                    }

                    try
                    {
                        if (strarray.Length == 5 && int.Parse(strarray[3]) == 1)
                        {
                            txt.VerticalAlignment = VerticalAlignment.Center;
                        }
                    }
                    catch
                    {
                        MessageBox.Show(str);
                    }
                    //当表示文字 的TextBox即TextElement对象里面有多段文本或加了效果如加粗 
                    if (!txt.Text.Contains("\n") && Helps.Count(txt.Inlines) > 3)
                    {
                        try
                        {
                            if (strarray.Length == 5 && strarray[2] != "0" && strarray[0] != "0")
                            {
                                // For example, FontSize 20 with ratio 1.5 / 1 gives LineHeight 30.
                                txt.LineHeight = txt.FontSize * double.Parse(strarray[0]) / double.Parse(strarray[2]);
                            }
                        }
                        catch (Exception et)
                        {
                            MessageBox.Show(str);
                        }
                        // When the block is its canvas's only child, up to two LineBreaks are
                        // removed from the end and then from the start.
                        if (txt.Inlines.Last().GetType() == typeof(LineBreak) && Helps.Count(canvaschild.Children) == 1)
                        {
                            txt.Inlines.Remove(txt.Inlines.Last());
                            if (txt.Inlines.Last().GetType() == typeof(LineBreak) && Helps.Count(txt.Inlines) > 1)
                            {
                                txt.Inlines.Remove(txt.Inlines.Last());
                            }
                        }
                        if (txt.Inlines.First().GetType() == typeof(LineBreak) && Helps.Count(canvaschild.Children) == 1)
                        {
                            txt.Inlines.Remove(txt.Inlines.First());
                            if (txt.Inlines.First().GetType() == typeof(LineBreak) && Helps.Count(txt.Inlines) > 1)
                            {
                                txt.Inlines.Remove(txt.Inlines.First());
                            }
                        }
                        // Each non-blank Run is resolved first directly, then through fontduizhaos
                        // by case-insensitive PostName and then FamilyName. Only names with no
                        // table entry are recorded in errorfonts.
                        foreach (Inline inl in txt.Inlines)
                        {
                            Run run = inl as Run;
                            if (run.Text.Trim() != "")
                            {
                                string oldfontid = run.FontFamily.Source;
                                if (!GlobalConfig.defaultfonts.Contains(oldfontid))
                                {
                                    FontClass ft = MoldViewModel.GetFontFamily(oldfontid.Replace("K--GBK1-0", "JW--GB1-0"));
                                    if (ft != null)
                                    {
                                        run.FontFamily = new FontFamily(ft.FontFamily);
                                    }
                                    else
                                    {
                                        FontDuizhao mapping = fontduizhaos.FirstOrDefault(g => g.PostName.ToUpper() == oldfontid.ToUpper());
                                        if (mapping != null)
                                        {
                                            oldfontid = mapping.FamilyName;
                                            FontClass fc = MoldViewModel.GetFontFamily(oldfontid.Replace("K--GBK1-0", "JW--GB1-0"));
                                            if (fc != null)
                                            {
                                                run.FontFamily = new FontFamily(fc.FontFamily);
                                                fc.IsInMold = true;
                                            }
                                        }
                                        else
                                        {
                                            if (!errorfonts.Contains(oldfontid))
                                            {
                                                errorfonts.Add(oldfontid);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Up to three trailing and three leading newlines are removed. For
                            // example, "\n\nabc\n" becomes "\n\nabc" and then "abc".
                            if (txt.Text.Contains("\n") && strarray.Length == 5)
                            {
                                if (strarray[2] != "0")
                                {
                                    txt.LineHeight = txt.FontSize * double.Parse(strarray[0]) / double.Parse(strarray[2]);
                                }
                                if (txt.Text.EndsWith("\n\n\n"))//last
                                {
                                    txt.Text = txt.Text.Substring(0, Helps.Count(txt.Text) - 3);
                                }
                                else if (txt.Text.EndsWith("\n\n"))//last
                                {
                                    txt.Text = txt.Text.Substring(0, Helps.Count(txt.Text) - 2);
                                }
                                else if (txt.Text.EndsWith("\n"))//last
                                {
                                    txt.Text = txt.Text.Substring(0, Helps.Count(txt.Text) - 1);
                                }

                                if (txt.Text.StartsWith("\n\n\n"))//first
                                {
                                    txt.Text = txt.Text.Substring(3, Helps.Count(txt.Text) - 3);
                                }
                                else if (txt.Text.StartsWith("\n\n"))//first
                                {
                                    txt.Text = txt.Text.Substring(2, Helps.Count(txt.Text) - 2);
                                }
                                else if (txt.Text.StartsWith("\n"))//first
                                {
                                    txt.Text = txt.Text.Substring(1, Helps.Count(txt.Text) - 1);
                                }



                            }
                            // Blocks left blank after trimming skip the vertical flag and font
                            // resolution.
                            if (txt.Text.Trim() == "")
                            {
                                continue;
                            }
                        }
                        catch (Exception et)
                        {
                            MessageBox.Show(str);
                        }
                        try
                        {
                            if (strarray.Length == 5 && int.Parse(strarray[3]) == 1)
                            {
                                txt.VerticalAlignment = VerticalAlignment.Center;
                            }
                        }
                        catch
                        {
                            MessageBox.Show(str);
                        }
                        string oldfontid = txt.FontFamily.Source;
                        if (!GlobalConfig.defaultfonts.Contains(oldfontid))
                        {

                            // The resolved FontClass ID goes into Tag, which initPaper reads as
                            // the TextContainer's font. FontSource is copied so the preview
                            // renders the matched font.
                            FontClass ft = MoldViewModel.GetFontFamily(oldfontid.Replace("K--GBK1-0", "JW--GB1-0"));
                            if (ft != null)
                            {
                                txt.FontFamily = new FontFamily(ft.FontFamily);
                                txt.FontSource = ft.FontSource;
                                txt.Tag = ft.ID;
                                ft.IsInMold = true;
                            }
                            else
                            {
                                // Falls back to the fontduizhaos lookup, with the same rules as
                                // the per-run path above.
                                FontDuizhao mapping = fontduizhaos.FirstOrDefault(g => g.PostName.ToUpper() == oldfontid.ToUpper());
                                if (mapping != null)
                                {
                                    oldfontid = mapping.FamilyName;
                                    FontClass fc = MoldViewModel.GetFontFamily(oldfontid.Replace("K--GBK1-0", "JW--GB1-0"));
                                    if (fc != null)
                                    {
                                        txt.FontFamily = new FontFamily(fc.FontFamily);
                                        txt.FontSource = fc.FontSource;
                                        txt.Tag = fc.ID;
                                        fc.IsInMold = true;
                                    }
                                }
                                else
                                {
                                    if (!errorfonts.Contains(oldfontid))
                                    {
                                        errorfonts.Add(oldfontid);
                                    }
                                }
                            }
                        }
                    }

                }
                else if (uie.GetType() == typeof(Canvas))
                {
                    // Nested canvases are processed recursively with the same rules and the same
                    // shared errorfonts list.
                    setfontclass(uie as Canvas);
                }
            }
        }
    }
}

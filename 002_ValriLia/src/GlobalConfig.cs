/*
 * Keeps application-wide static settings and helpers: font lists and fallbacks, size and file
 * limits, folder names, server URI builders, the current zoom value with its change event, and the
 * working DPI with millimetre and pixel conversions. The static constructor seeds the
 * recent-colour list with white and black, replaces the 72-DPI field default with 300, and builds
 * the preset list that GetMiniDPI and GetBestDPI search. The string-to-image helpers render text
 * into bitmaps and record in the font error flags how far rendering got.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Windows.Controls;
using System.Windows.Documents;
using Quarafen.ImageEditor;
using GeneralInterFace; 

namespace ValriLia
{
    internal class GlobalConfig//具体项目修改
    {
        public static Type LastSelectedType = typeof(TextContainer);//最后选择的类型
        
        /// <summary>
        /// 默认字库
        /// </summary>
        public static string[] defaultfonts = new string[] { "Arial", "Arial Black", "SimHei", "SimSun", "Times New Roman" ,"Segoe UI Emoji"
        };

        /// <summary>
        /// 系统字库
        /// </summary>
        public static string[] systemFonts = new string[] { "SimSun", "SimHei", "Arial", "Times New Roman", "Segoe UI Emoji"
        };

        /// <summary>
        /// Comma-separated fallback list in which each family is tried in turn; entries of the form
        /// path#Family load a font file embedded in a component assembly. makestringImage applies
        /// this list.
        /// </summary>
        public static string DefaultFontFamily = "SimHei,Arial,/silverPDF;component/Fonts/simhei.ttf#SimHei,/silverPDF;component/Fonts/seguiemj.ttf#Segoe UI Emoji,/silverPDF;component/Fonts/seguisym.ttf#Segoe UI Symbol";
        /// <summary>
        /// The same embedded fallbacks, without the leading system font names.
        /// </summary>
        public static string DefaultFontFamily1 = "/silverPDF;component/Fonts/simhei.ttf#SimHei,/silverPDF;component/Fonts/seguiemj.ttf#Segoe UI Emoji,/silverPDF;component/Fonts/seguisym.ttf#Segoe UI Symbol";
        public static double SystemScale = 1;
      
        /// <summary>
        /// 字体错误
        /// </summary>
        public static bool isSimHeiErr = true;
        /// <summary>
        /// The font flags start as true and are cleared only after the matching string-image helper
        /// renders successfully. makestringImage sets isTimesNewRomanErr back to true when it
        /// fails.
        /// </summary>
        public static bool isSimSunErr = true;
        public static bool isTimesNewRomanErr = true;

        //某些字体不支持 
        public static string[] unsupportfontpostscript = new string[] { "zihun2hao-liliangcuheiti", "ChillBitmap7x", "ziticqnananti","" };

        public static string InviteCode = "";
        public static bool IsIE = true;
        public static string ExplorerInstallPath = "";
        public static string InstallPath = "";
        public static string InstallDllPath = "";
        public const double Version = 8.9;//图片格式转换
        public const double Version1 = 6999;
        public static int FixPX = -1; //是否已经被调整
        public static bool IsGroupOp = false;
        public static bool IsShift = false;
        public static string ServieQQ = "123456789";

        public static string HelpServer = "http://www.designsite.example/help/{0}.aspx";

        public const double inchtomm = 25.4;
        
        #region ..添加底纹花染色的
        /// <summary>
        /// Colour history with the most recent colour first. The static constructor puts white and
        /// black in it, although AddUsedColor never inserts them itself.
        /// </summary>
        public static ObservableCollection<Color> usedColors = new ObservableCollection<Color>();
        public static void AddUsedColor(Color color)
        {
            // Black and white are never added or moved to the front.
            if (color==Colors.Black||color==Colors.White)
            {
                return;
            }
            // When Helps.Count reports more than eight entries, the entry at index 8 is dropped
            // before inserting. With nine entries, dropping one and inserting a new colour leaves
            // nine again.
            if (Helps.Count(usedColors)>8)
            {
                usedColors.RemoveAt(8);
            }
            if (!usedColors.Contains(color))
            {
                usedColors.Insert(0, color);
            }
            else
            {
                // A colour already in the list is moved to the front rather than duplicated.
                usedColors.Remove(color);
                usedColors.Insert(0, color);
            }
        }
        #endregion

        private static string dw = "毫米";
        public static string DW
        {
            get { return dw; }
            set
            {
                // An empty string is ignored and the previous unit is kept; null is not equal to
                // the empty string, so it is stored.
                if (value!= "")
                {
                    dw = value;
                }
            }
        }

        /// <summary>
        /// 图片的原始最大像素 
        /// </summary>
        public static int DefaultSourceInsertPixelWidth = MaxInsertPNGPixelWidth;//计划使用宏

        /// <summary>
        /// Pixel limit for one side of a page, checked by IsOverSize and GetMaxMM.
        /// </summary>
        public static double MaxPaperWidth = 30000;
        //图像像素面积/最大宽度*最大高度/最大宽度
        public static int MaxTotalPX = 200900000;

        /// <summary>
        /// Not assigned in this class, so they stay null until other code sets them.
        /// </summary>
        public static BaseImage ImageNullDefault;
        public static MediaResource MediaNullDefault;
        public const string ResourseThumbFolder = "rs";
        public const string ResourseDataFolder = "rd";

        public const string FontDataFolder = "fonts";
        public const string FontThumbFolder = "fontsico";
        public const string MoldBigFolder = "mb";
        public const string MoldThumbFolder = "ms";
        public const string MoldDataFolder = "mold";
        public const string MoldDataBigFolder = "mresource";

        public const double MaxSourceInsertFileinfoLength = 16000000;
        public const double MaxFixPixelInsertFileinfoLength = 5242880;
        public const double MaxSourceInsertJPGPixelLength = 57600000;
        public const double MaxSourceInsertPNGPixelLength = 10240000;
        public const int IgnoreJPGPixelLength = 10240000;
        public const int IgnorePNGPixelLength = 6250000;//2500*2500
        public const int MaxInsertJPGPixelWidth = 5000;
        public const int MaxInsertPNGPixelWidth = 3200;

        public const string QRCodeServer = "https://v.qrpreview.example";
        public const string MoldServer = "http://m.designsite.example//";
        public const string ResourceServer = "http://resources.designsite.example//";
        
        
        /// <summary>
        /// Plain concatenation: no separator is added or removed between the root and the folder.
        /// </summary>
        public static string MakeServerResourcePath(string folder)
        {
            return ResourceServer + folder;
        }

        public static string MakeServerMoldPath(string folder)
        {
            return MoldServer + folder;
        }

        public static Uri GetResourceURI(string filename, string resourcttype)
        {
            // Builds an absolute URI to the resource handler, with filename and type concatenated
            // as given into the query string.
            return new Uri(ResourceServer + "GetResource.ashx" + "?" + "filename=" + filename + "&" + "type="+resourcttype, UriKind.Absolute);

        }
        public static Uri GetDesignerURI()
        {
            //简化一个服务器
            string urlstr = ResourceServer + "Services//GetDesigner.ashx";
            return new Uri(urlstr, UriKind.Absolute);
        }

        public static event EventHandler ScaleValueChanged;
        private static double curScaleValue = 100;
        public static double CurScaleValue
        {
            get { return curScaleValue; }
            set
            {
                // A repeated value, or any change made while UndoManager.IsIniting is true, is
                // discarded, so neither the stored value changes nor the event fires.
                if (value == curScaleValue||UndoManager.IsIniting)
                {
                    return;
                }
                curScaleValue = value;
                // Raised with a null sender and null arguments, so handlers must read
                // CurScaleValue themselves.
                if (ScaleValueChanged != null) ScaleValueChanged(null, null);
            }
        }

        /// <summary>
        /// The static constructor runs after field initializers and replaces this 72 with 300.
        /// </summary>
        private static double dpi = 72;  //默认72是网店模式，300模式适合印刷
        public static double DPI //每个厂商提供的dpi值都是有所不同的，可以让客户自己输入dpi值。当你点击某个值时，dpi值自动跟随变化
        {
            get { return dpi; }
            // Rounded with Math.Round's default midpoint-to-even rule: 299.6 becomes 300, and 72.5
            // becomes 72.
            set { dpi =System.Math.Round( value) ; }
        }
        public static double PXTOMM(double dpi,double px)//px转换成mm的长度
        {
            // Pixels to inches, then inches to millimetres: 300 px at 300 dpi is 1 inch, or 25.4
            // mm. Because this is double arithmetic, a dpi of 0 yields infinity rather than an
            // exception.
            return px/dpi*inchtomm ;
        }
        public static double MMTOPX(double dpi, double mm)
        {
            // Inverse of PXTOMM: 25.4 mm at 300 dpi gives 300 px.
            return mm / inchtomm * dpi;
        }

        /// <summary>
        /// Uses the current global DPI, so the result changes whenever DPI is set.
        /// </summary>
        public static double PXTOMM(double px)
        {
            return px / dpi * inchtomm;
        }

        public static double MaxDPI(double mm)
        {
            // Gives the DPI at which the given length spans 10000 pixels: 254 mm, which is 10
            // inches, gives 1000.
            return 10000 / mm * inchtomm;
        }
       
        public static double MMTOPX(double mm)
        {
            return mm / inchtomm * dpi;
        }
        /// <summary>
        /// The result is 25.4 times the smaller of two terms. The first is MaxPaperWidth / newdpi.
        /// The second is MaxTotalPX divided by the other side in pixels at the global DPI, not
        /// newdpi, then divided by newdpi. For example, newdpi 300 makes the first term 100, giving 2540 mm when it is the
        /// smaller.
        /// </summary>
        public static double GetMaxMM(double newdpi, double othersidemm)
        {
            // When othersidemm is 0, the second term divides by zero pixels and becomes infinity,
            // so Math.Min falls back to the MaxPaperWidth term.
            return inchtomm * Math.Min(MaxPaperWidth / newdpi, MaxTotalPX / MMTOPX(othersidemm) / newdpi);
        }

        public static bool IsOverSize(double dpi, double width)
        {
            // Converts the width in millimetres to pixels at the given dpi. Because the test is
            // strict, 2540 mm at 300 dpi is 30000 px and is not over.
            return dpi * width / inchtomm > MaxPaperWidth;
        }


        public static List<DpiItem> DPIList
        {
            get
            {
                // Returns the shared list itself, so a change made through it affects GetMiniDPI
                // for every caller.
                return dpilist;
            }
        }

        public static int GetMiniDPI(double mm, double px)
        {
            // fixpx is the pixels per inch that px across mm gives, and the highest preset not
            // above it is chosen. For 254 mm and 8000 px, fixpx is 800 and 600 is returned; below
            // the smallest preset of 5 the result is 0.
            double fixpx = px / mm * inchtomm;
            DpiItem item = (from g in dpilist
                            orderby g.DPI descending
                            where g.DPI <= fixpx
                            select g).FirstOrDefault();
            return item == null ? 0 : (int)item.DPI;
        }
        public static int GetBestDPI(double mm)
        {
            // Assumes an 8000-pixel side: 1000 mm gives about 203 pixels per inch, so 200 is
            // chosen.
            return GetMiniDPI(mm, 8000);
        }

        public static WriteableBitmap makestringImage(string text, Color color, double width, double height)
        {
            try
            {
                Canvas canvas = new Canvas();
                // A zero or NaN size falls back to 200 before Helps.FitTosize fits it against 200
                // by 200, and the fitted size becomes the canvas size.
                if (width == 0 || double.IsNaN(width))
                {
                    width = 200;
                }
                if (height == 0 || double.IsNaN(height))
                {
                    height = 200;
                }
                Size size = GeneralInterFace.Helps.FitTosize(new Size(width, height), new Size(200, 200));
                width = size.Width;
                height = size.Height;

                canvas.Width = width;
                canvas.Height = height;
                canvas.Background = new SolidColorBrush(color);
                TextBlock textBlock = new TextBlock();

                textBlock.FontFamily = new System.Windows.Media.FontFamily(GlobalConfig.DefaultFontFamily);
                textBlock.Text = text;
                // Spreads the text across the canvas width: a 200-wide canvas with four characters
                // uses font size 50.
                textBlock.FontSize = width / text.Length;
                canvas.Children.Add(textBlock);
                WriteableBitmap w1 = new WriteableBitmap(canvas, null);
                w1.Invalidate();
                // Reaching this point means the fallback font list rendered, so the SimHei flag is
                // cleared before the Times New Roman step runs.
                isSimHeiErr = false;

                #region ..在某些情况下
                // Draws an invisible 2-point "a" in Times New Roman onto the finished bitmap only
                // to exercise that font; success clears isTimesNewRomanErr.
                TextBlock t1 = new TextBlock();
                t1.Foreground = new SolidColorBrush(Colors.Transparent);
                t1.FontFamily = new System.Windows.Media.FontFamily("Times New Roman");
                t1.Text = "a";
                t1.FontSize = 2;
                w1.Render(t1, null);
                #endregion
                isTimesNewRomanErr = false;
                return w1;
            }
            catch (Exception ex)
            {
                // Because the flags are cleared in order, isSimHeiErr still being true means the
                // first step failed; otherwise the Times New Roman step failed. The message names
                // that font along with the exception text.
                MessageBox.Show(string.Format("字体：{0} {1}错误!信息内容:{2}",isSimHeiErr?"黑体":"",isSimHeiErr?"":"Times New Roman", ex.Message));
                isTimesNewRomanErr = true;
                // Rebuilds the same canvas with fixed placeholder text in the default font, so the
                // caller still receives a bitmap of the fitted size.
                Canvas canvas = new Canvas();
                if (width == 0 || double.IsNaN(width))
                {
                    width = 200;
                }
                if (height == 0 || double.IsNaN(height))
                {
                    height = 200;
                }
                Size size = GeneralInterFace.Helps.FitTosize(new Size(width, height), new Size(200, 200));
                width = size.Width;
                height = size.Height;

                canvas.Width = width;
                canvas.Height = height;
                canvas.Background = new SolidColorBrush(color);
                TextBlock textBlock = new TextBlock();

                textBlock.Text = "sample";
                textBlock.FontSize = width / text.Length;
                canvas.Children.Add(textBlock);
                WriteableBitmap w1 = new WriteableBitmap(canvas, null);
                w1.Invalidate();
                return w1;
            }
        }

        public static WriteableBitmap makestringImage2(string text, Color color, double width, double height)
        {
            try
            {
                Canvas canvas = new Canvas();
                if (width == 0 || double.IsNaN(width))
                {
                    width = 200;
                }
                if (height == 0 || double.IsNaN(height))
                {
                    height = 200;
                }
                Size size = GeneralInterFace.Helps.FitTosize(new Size(width, height), new Size(200, 200));
                width = size.Width;
                height = size.Height;

                canvas.Width = width;
                canvas.Height = height;
                canvas.Background = new SolidColorBrush(color);
                TextBlock textBlock = new TextBlock(); 
                textBlock.FontFamily = new System.Windows.Media.FontFamily("SimSun");  //强制设置宋体字体。因为某种操作后，系统字体被转变成其他字体
                textBlock.Text = text;
                textBlock.FontSize = width/ text.Length;
                canvas.Children.Add(textBlock);
                WriteableBitmap w1 = new WriteableBitmap(canvas, null);
                w1.Invalidate();
                // Cleared only on success. The catch block leaves isSimSunErr unchanged, whereas
                // makestringImage resets its Times New Roman flag.
                isSimSunErr = false;
                return w1;
            }
            catch (Exception ex)
            {
                // Reports the SimSun failure, then returns a placeholder bitmap built the same way
                // as in makestringImage.
                MessageBox.Show(string.Format("字体：{0}错误!信息内容:{1}", "宋体" , ex.Message));
                Canvas canvas = new Canvas();
                if (width == 0 || double.IsNaN(width))
                {
                    width = 200;
                }
                if (height == 0 || double.IsNaN(height))
                {
                    height = 200;
                }
                Size size = GeneralInterFace.Helps.FitTosize(new Size(width, height), new Size(200, 200));
                width = size.Width;
                height = size.Height;

                canvas.Width = width;
                canvas.Height = height;
                canvas.Background = new SolidColorBrush(color);
                TextBlock textBlock = new TextBlock();
                textBlock.Text = "sample";
                textBlock.FontSize =width /  text.Length;
                canvas.Children.Add(textBlock);
                WriteableBitmap w1 = new WriteableBitmap(canvas, null);
                w1.Invalidate();
                return w1;
            }
        }


        //显示水印
        public static System.Windows.Media.Imaging.BitmapSource GetWaterMasked(string text, System.Windows.Media.Imaging.BitmapSource image)
        {
            TextBlock textblock = new TextBlock();
            // The text block has a fixed 75 by 18 box, and both axes scale by image width over 75
            // to keep its aspect; a 750-pixel-wide image scales it tenfold.
            textblock.Width = 75;
            textblock.Height = 18;
            textblock.Text = text;

            ScaleTransform transform = new ScaleTransform();
            transform.ScaleX = image.PixelWidth / textblock.Width;
            transform.ScaleY = image.PixelWidth / textblock.Width;

            // The text is rendered into a new WriteableBitmap built from the source, and that
            // bitmap is returned; Invalidate makes the rendered text appear in its pixels.
            WriteableBitmap wbitmap = new WriteableBitmap(image);
            wbitmap.Render(textblock, transform);
            wbitmap.Invalidate();
            return wbitmap;
        }

        public static string QRCodeUrlPreView()
        {
            // Ends with an empty id query parameter, so callers append the id.
            return QRCodeServer+"/?id=";
        }


        private static List<DpiItem> dpilist;
        /// <summary>
        /// Runs once before any member is used. It overrides the 72-DPI default with 300 and fills
        /// the presets in ascending order, although GetMiniDPI sorts them itself.
        /// </summary>
        static GlobalConfig()
        {
            usedColors.Add(Colors.White);
            usedColors.Add(Colors.Black);

            dpi = 300;//默认 是[自定义模式]
            dpilist = new List<DpiItem>();
            dpilist.Add(new DpiItem() { DPI = 5, Description = "(喷绘)30米以上大图" });
            dpilist.Add(new DpiItem() { DPI = 10, Description = "(喷绘)20米以上大图" });
            dpilist.Add(new DpiItem() { DPI = 15, Description = "(喷绘)20米以下" });
            dpilist.Add(new DpiItem() { DPI = 30, Description = "(喷绘)5米以下" });
            dpilist.Add(new DpiItem() { DPI = 45, Description = "(喷绘)4米以下" });
            dpilist.Add(new DpiItem() { DPI = 60, Description = "(喷绘)3米以下" });
            dpilist.Add(new DpiItem() { DPI = 72, Description = "(默认)网店、网站用---推荐" });
            dpilist.Add(new DpiItem() { DPI = 100, Description = "(喷绘)2米以下" });
            dpilist.Add(new DpiItem() { DPI = 150, Description = "(喷绘)1.5米以下" });
            dpilist.Add(new DpiItem() { DPI = 200, Description = "(印刷)0.5米~1米" });
            dpilist.Add(new DpiItem() { DPI = 300, Description = "(印刷)0.5米以下" });
            dpilist.Add(new DpiItem() { DPI = 600, Description = "(印刷)0.5米以下" });
        }
    }
    /// <summary>
    /// One DPI preset with a readable description. The parameterless constructor allows the
    /// object-initializer form used in GlobalConfig's static constructor.
    /// </summary>
    public class DpiItem
    {
        public DpiItem() { }

        public DpiItem(double dpi, string description)
        {
            this.DPI = dpi;
            this.Description = description;
        }
        /// <summary>
        /// 分辨率
        /// </summary>
        public double DPI { set; get; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { set; get; }//参考叙述
    }
}

/*
 * Describes a design-surface text element whose Text becomes a 1000x200 bitmap through
 * Helps.GenerateTXM. The picture is drawn in a solid foreground colour held in foreFill over the
 * inherited white Fill. The Text setter records undo, expands tabs and notifies the large image,
 * and an edit dialog writes its trimmed result back through that setter. Brush bookkeeping follows
 * the same order as the other elements: base first, then foreFill, with brush failures swallowed.
 * Only ForeFill, Text, TextCount and IsFixSize carry [DataMember], so under the [DataContract]
 * serializer the many text-style auto-properties are not persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Runtime.InteropServices.Automation;
namespace ValriLia
{
    [DataContract]
    public class QRCodeNumContainer : ContainerBase, ITextContainer
    {
        /// <summary>
        /// The default size is 100x25 and the text starts as the field's initial value, "12345678".
        /// </summary>
        public QRCodeNumContainer()
        {

            UndoManager.IsUndoEnable = false;
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            foreFill.TypeBrush = TypeBrush.SolidBrush;
            foreFill.SolidColor = Colors.Black;
            foreFill.IsText = false;

            Fill.TypeBrush = TypeBrush.SolidBrush;
            Fill.SolidColor = Colors.White;

            this.width = 100;
            this.height = 25;
            isFixSize = false;
            UndoManager.IsUndoEnable = true;
        }
        /// <summary>
        /// Does not chain to the parameterless constructor, so it repeats the brush setup. Text is
        /// assigned while the undo flag is off. Because the setter compares against the field's
        /// initial value, passing "12345678" raises no notification.
        /// </summary>
        public QRCodeNumContainer(string s)
        {
            UndoManager.IsUndoEnable = false;
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            foreFill.TypeBrush = TypeBrush.SolidBrush;
            foreFill.SolidColor = Colors.Black;
            foreFill.IsText = false;

            Fill.TypeBrush = TypeBrush.SolidBrush;
            Fill.SolidColor = Colors.White;

            this.Text = s;
            this.width = 100;
            this.height = 25;
            isFixSize = false;
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// For example, with Text "AB12" a search for "ab" matches when isignoreupper is true and
        /// fails when it is false, because both sides are lower-cased only in the first case.
        /// </summary>
        public override bool IsContentText(string searchtext, bool isignoreupper)
        {
            if (isignoreupper)
            {
                return this.Text.ToLower().Contains(searchtext.ToLower());
            }
            else {
                return this.Text.Contains(searchtext);
            }
        }

        /// <summary>
        /// Passes the current width and height to the foreground brush and swallows any exception
        /// from it.
        /// </summary>
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            try
            {
                foreFill.SetUsedTime(imageid,width,height);
            }
            catch { }
        }
        /// <summary>
        /// Registers a CutInfo with the current size only when the foreground's image source is one
        /// of MoldViewModel.LayouterImages. Any exception on the way is swallowed.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            try
            {
                foreFill.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(foreFill.ImageBrushValue.ImageFrom))
                {
                    foreFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(foreFill.ImageBrushValue, new Size(width, height)));
                }
            }
            catch { }
        }

        public override bool IsFormatFirst()
        {
            return true;
        }

        /// <summary>
        /// The getter always returns null. The setter forwards non-null styles to SetStyle, whose
        /// body is empty here, so a style assignment has no visible effect.
        /// </summary>
        public ContainerBase SelectedStyle
        {
            get
            {
                return null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                this.SetStyle(value, false, false);
            }
        }
        public override void SetStyle(ContainerBase cb, bool resizetostylesize, bool iscopyanimation)
        {

        }

        /// <summary>
        /// Requires foreFill to be set, which holds until Dispose clears it.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            foreFill.ClearData();

        }
        /// <summary>
        /// Resizing is handed to the base class with both factors as given.
        /// </summary>
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            double scaleValue = Math.Min(widthscaleValue, heightscaleValue);
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
        }

        
        public override void MakeBrush()
        {
            base.MakeBrush();
            foreFill.MakeBrush();
        }
        
        /// <summary>
        /// Keeps only non-null, dotted names, without duplicates, after the foreground's name is
        /// added. A failure from the foreground is ignored.
        /// </summary>
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            var filenames = base.GetImageNameList(isincludeBrushTypeNotImage);
            try
            {
                filenames.Add(foreFill.getfilename(isincludeBrushTypeNotImage));
            }
            catch { }
            filenames = filenames.Where((p) => p != null && p.Contains(".")).Distinct().ToList();
            return filenames;
        }
        /// <summary>
        /// Adds this element to the caller's list only once, however many times it is called with
        /// the same list.
        /// </summary>
        public override void GetContainerBaseForReplace(List<ContainerBase> cbs)
        {
            if (!cbs.Contains(this))
            {
                cbs.Add(this);
            }
        }
        /// <summary>
        /// On a reference change, notifies ForeFill and both images so bindings redraw with the new
        /// brush.
        /// </summary>
        [DataMember]
        public CustomerBrush ForeFill
        {
            get { return foreFill; }
            set
            {
                if (foreFill != value)
                {
                    foreFill = value;
                    this.RaisePropertyChanged("ForeFill");
                    this.RaisePropertyChanged("QrCodeImageBig");
                    this.RaisePropertyChanged("QrCodeImageSmall");

                }
            }
        }
        /// <summary>
        /// The fallback brush built here passes false as the first constructor argument, whereas
        /// the constructors pass true. The getter's fallback also sets IsText to false, and the
        /// setter's fallback does not.
        /// </summary>
        public Color Color
        {
            get
            {
                if (foreFill == null)
                {
                    foreFill = new CustomerBrush(false, Visibility.Collapsed, false);
                    foreFill.TypeBrush = TypeBrush.SolidBrush;
                    foreFill.SolidColor = Colors.Black;
                    foreFill.IsText = false;
                }
                return foreFill.SolidColor;
            }
            set
            {
                if (foreFill == null)
                {
                    foreFill = new CustomerBrush(false, Visibility.Collapsed, false);
                    foreFill.TypeBrush = TypeBrush.SolidBrush;
                    foreFill.SolidColor = Colors.Black;
                }
                if (foreFill.SolidColor != value)
                {
                    foreFill.SolidColor = value;
                    this.RaisePropertyChanged("QrCodeImageBig");
                    this.RaisePropertyChanged("QrCodeImageSmall");

                }
            }
        }
        /// <summary>
        /// Tabs become four spaces before the value is stored and recorded in undo, so "12\t34" is
        /// stored as "12    34". A null value that differs from the current text throws at Replace.
        /// </summary>
        [DataMember]
        public virtual string Text
        {
            get
            {
                return text;
            }
            set
            {
                if (text != value)
                {
                    AddUndo("Text", text, value.Replace("\t", "    "));
                    text = value.Replace("\t", "    ");
                    this.RaisePropertyChanged("Text");
                    this.RaisePropertyChanged("QrCodeImageBig");
                }
            }
        }
        /// <summary>
        /// Always encodes the fixed digits "123456789" at 30x30, not the element's own text.
        /// </summary>
        public WriteableBitmap QrCodeImageSmall
        {
            get
            {
                return Helps.GenerateTXM("123456789", 30, 30, foreFill == null ? Colors.Black : foreFill.SolidColor);
            }
        }
        /// <summary>
        /// Regenerated on every read from the current text. Text, ForeFill and Color changes all
        /// raise this name.
        /// </summary>
        public WriteableBitmap QrCodeImageBig
        {
            get
            {
                return Helps.GenerateTXM(text, 1000, 200, foreFill == null ? Colors.Black : foreFill.SolidColor);
            }

        }
        /// <summary>
        /// Sets 1000x1000 through the properties, whatever the element's 100x25 default was.
        /// </summary>
        public override void resetsize()
        {
            this.Width = 1000;
            this.Height = 1000;
        }
        public override void resetFitSize()
        {
            var size = Helps.FitTosize(new Size(1000, 1000), new Size(width, height));
            this.Width = size.Width;
            this.Height = size.Height;
        }
     
        /// <summary>
        /// Opens the dialog preloaded with the current text. The Closed handler is attached before
        /// ShowDialog so the result is always seen.
        /// </summary>
        public override void Edit()
        {
            MakeNumQRCodeDailog mtk = new MakeNumQRCodeDailog(text);
            mtk.Closed += new EventHandler(mtk_Closed);
            mtk.ShowDialog();
        }
        /// <summary>
        /// Only a true DialogResult applies the change. The text is trimmed and goes through the
        /// Text setter, so " 123 " becomes "123" with undo and notifications.
        /// </summary>
        void mtk_Closed(object sender, EventArgs e)
        {
            MakeNumQRCodeDailog mtk = sender as MakeNumQRCodeDailog;
            if (mtk.DialogResult == true)
            {
                var t = mtk.QRCodeText.Text.Trim();
                this.Text = t;
            }
        }
        /// <summary>
        /// Stored and notified. Nothing in this class reads it.
        /// </summary>
        [DataMember]
        public int TextCount
        {
            get { return textCount; }
            set { textCount = value; RaisePropertyChanged("TextCount"); }
        }
        /// <summary>
        /// The backing field is set to false by both constructors.
        /// </summary>
        [DataMember]
        public bool IsFixSize
        {
            get { return this.isFixSize; }
            set { this.isFixSize = value; RaisePropertyChanged("IsFixSize"); }
        }
        /// <summary>
        /// 显示文字边框
        /// </summary>
        public bool ShowTextStroke { get; set; }
        /// <summary>
        /// 文字加粗
        /// </summary>
        public bool IsBold { get; set; }

        /// <summary>
        /// 文字变斜体
        /// </summary>
        public bool IsItalic { get; set; }

        /// <summary>
        /// 字体
        /// </summary>
        public string FontFamily { get; set; }
        /// <summary>
        /// 字体类
        /// </summary>
        public FontClass FontClass { get; set; }
        /// <summary>
        /// 字符间距
        /// </summary>
        public int CharacterSpacing { get; set; }
        /// <summary>
        /// 文字矢量字符
        /// </summary>
        public string OutLinePath { get; set; }
        /// <summary>
        /// 矢量字符串
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// 字体大小
        /// </summary>
        public double FontSize { get; set; }
        /// <summary>
        /// 字体行高
        /// </summary>
        public double LineHeight { get; set; }
        /// <summary>
        /// 文字是否有下划线
        /// </summary>
        public bool IsUnderline { get; set; }
        /// <summary>
        /// 矢量图原始大小
        /// </summary>
        public double BaseWidth { get; set; }
        /// <summary>
        /// 矢量图原始大小
        /// </summary>
        public double BaseHeight { get; set; }

        /// <summary>
        /// 文字排列方向
        /// </summary>
        public TextAlignment TextOrientation { get; set; }
        /// <summary>
        /// 固定文字内容
        /// </summary>
        public string FixedText { get; set; }

        /// <summary>
        /// 文字对齐方式
        /// </summary>
        public TextAlignment TextAlign { get; set; }

        public double Strenth { get; set; }

        private CustomerBrush foreFill;
        private int textCount;
        private bool isFixSize;
        /// <summary>
        /// Public field holding the default text. Writing it directly skips the setter's tab
        /// expansion, undo and notifications.
        /// </summary>
        public string text = "12345678";
        private bool _isContainerDisposed;
       


        /// <summary>
        /// Runs cleanup once: dispose the foreground, clear it through ForeFill so notifications
        /// fire, then the base cleanup. The flag is set even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._isContainerDisposed)
            {
                if (disposing)
                {
                    if (foreFill != null)
                    {
                        foreFill.Dispose();
                    }
                    ForeFill = null;
                    base.Dispose(disposing);
                }
            }
            this._isContainerDisposed = true;
        }

        #region 卡片属性
        /// <summary>
        /// 高度
        /// </summary>
        public double BaseHeightForPaper
        {
            // Reads and writes BaseHeight, and the notification raised uses the name "BaseHeight".
            get
            {
                return BaseHeight;
            }
            set
            {
                if (BaseHeight != value)
                {
                    BaseHeight = value;
                    RaisePropertyChanged("BaseHeight");
                }
            }
        }
        /// <summary>
        /// 宽度
        /// </summary>
        public double BaseWidthForPaper
        {
            // Reads and writes BaseWidth, and the notification raised uses the name "BaseWidth".
            get
            {
                return BaseWidth;
            }
            set
            {
                if (BaseWidth != value)
                {
                    BaseWidth = value;
                    RaisePropertyChanged("BaseWidth");
                }
            }
        }
        #endregion
    }



}

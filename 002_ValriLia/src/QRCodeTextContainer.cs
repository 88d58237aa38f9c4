/*
 * Describes a design-surface text element whose Text is encoded through Helps.GenerateEWM into a
 * 1100x1100 bitmap. The picture is drawn in the solid foreground colour held in foreFill over the
 * inherited white Fill. Text changes go through a setter that records undo, expands tabs and
 * notifies the large image. The edit dialog and ReplaceAllText both write through that setter.
 * Brush bookkeeping runs the base class first and then foreFill, swallowing the brush's
 * exceptions. Only ForeFill, Text, TextCount and IsFixSize carry [DataMember], so the remaining
 * style auto-properties are not part of the serialized contract.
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
    public class QRCodeTextContainer : ContainerBase, ITextContainer
    {
        /// <summary>
        /// Leaves width and height at whatever the base class sets; only the string constructor
        /// sets 100x100. The text starts as the field's initial string.
        /// </summary>
        public QRCodeTextContainer()
        {
            UndoManager.IsUndoEnable = false;
            foreFill = new CustomerBrush(true, Visibility.Collapsed,false);
            foreFill.TypeBrush = TypeBrush.SolidBrush;
            foreFill.SolidColor = Colors.Black;
            foreFill.IsText = false;

            Fill.TypeBrush = TypeBrush.SolidBrush;
            Fill.SolidColor = Colors.White;

            isFixSize = false;
            UndoManager.IsUndoEnable = true;
        }
        /// <summary>
        /// Does not chain to the parameterless constructor, so the brush setup is repeated here.
        /// Text is assigned while the undo flag is off, before the size is set.
        /// </summary>
        public QRCodeTextContainer(string s)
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
            this.height = 100;
            isFixSize = false;
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// When isignoreupper is true both sides are lower-cased, so Text "Hello" matches "hello".
        /// Without it the match is case-sensitive.
        /// </summary>
        public override bool IsContentText(string searchtext,bool isignoreupper)
        {
            if (isignoreupper)
            {
                return this.Text.ToLower().Contains(searchtext.ToLower());
            }
            else
            {
                return this.Text.Contains(searchtext);
            }
        }
        /// <summary>
        /// Replaces only when the whole text equals oldtext exactly and the type argument is this
        /// class. For example, Text "abc" with ("abc", "xyz", typeof(QRCodeTextContainer)) becomes
        /// "xyz", while oldtext "ab" or any other type leaves it alone. The change goes through
        /// Text, so undo and notifications apply.
        /// </summary>
        public override void ReplaceAllText(string oldtext, string newtext,Type type)
        {
            if ((oldtext == this.text)&& (type == typeof(QRCodeTextContainer)))
            {
                Text = newtext;
            
            }
        }
        /// <summary>
        /// Passes the current width and height to the foreground brush and ignores any exception it
        /// raises.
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
        /// Adds a CutInfo with the current size only when the foreground's image source is one of
        /// MoldViewModel.LayouterImages. Failures are swallowed.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            try
            {
                foreFill.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(foreFill.ImageBrushValue.ImageFrom))
                {
                    foreFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(foreFill.ImageBrushValue,new Size(width,height)));
                }
            }
            catch { }
        }

        public override bool IsFormatFirst()
        {
            return true;
        }

        /// <summary>
        /// The getter always returns null. Non-null styles go to SetStyle, whose body here is
        /// empty.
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
        /// Requires foreFill, which is non-null until Dispose.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            foreFill.ClearData();

        }
        /// <summary>
        /// Resizing is handed to the base class with both factors unchanged.
        /// </summary>
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            double scaleValue = Math.Min(widthscaleValue, heightscaleValue);
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue,heightscaleValue);
        }

        public override void MakeBrush()
        {
            base.MakeBrush();
            foreFill.MakeBrush();
        }
        /// <summary>
        /// After the foreground's name is added, names that are null or lack a dot are removed and
        /// duplicates collapsed, so base ["x.jpg"] plus "x.jpg" yields one entry.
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
        /// The Contains check keeps this element from being listed twice.
        /// </summary>
        public override void GetContainerBaseForReplace(List<ContainerBase> cbs)
        {
            if (!cbs.Contains(this))
            {
                cbs.Add(this);
            }
        }
        /// <summary>
        /// On a reference change, both image properties are notified along with ForeFill.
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
        /// A missing foreground is recreated as black before the colour is read or written. The
        /// fallback passes false as the first argument, unlike the constructors. Notifications fire
        /// only when the colour differs.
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
        /// Tabs become four spaces in both the undo record and the stored text, so "a\tb" is stored
        /// as "a    b". A null value that differs from the current text throws at Replace.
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
        /// Encodes a fixed string at 30x30, so the small preview is the same for every element
        /// apart from its colour.
        /// </summary>
        public WriteableBitmap QrCodeImageSmall
        {
            get
            {
              return  Helps.GenerateEWM("示例二维码", 30, 30, foreFill == null ? Colors.Black : foreFill.SolidColor);
            }
        }
        /// <summary>
        /// Regenerated on every read from the current text, falling back to black when foreFill is
        /// null.
        /// </summary>
        public WriteableBitmap QrCodeImageBig
        {
            get { 
                return Helps.GenerateEWM(text, 1100, 1100, foreFill == null ? Colors.Black : foreFill.SolidColor); 
            }
            
        }
        /// <summary>
        /// Sets 1000x1000 through the Width and Height properties.
        /// </summary>
        public override void resetsize()
        {
            this.Width = 1000;
            this.Height = 1000;
        }
        /// <summary>
        /// Passes the 1000x1000 box and the current size to Helps.FitTosize and applies the result.
        /// </summary>
        public override void resetFitSize()
        {
            var size = Helps.FitTosize(new Size(1000, 1000), new Size(width, height));
            this.Width = size.Width;
            this.Height = size.Height;
        }

        /// <summary>
        /// The dialog starts with the current text. Closed is wired before ShowDialog so the result
        /// is handled.
        /// </summary>
        public override void Edit()
        {
            MakeTextQRCodeDailog mtk = new MakeTextQRCodeDailog(text);
            mtk.Closed += new EventHandler(mtk_Closed);
            mtk.ShowDialog();
        }
        /// <summary>
        /// Only a true DialogResult applies the text. It is trimmed first and stored through Text,
        /// so undo is recorded.
        /// </summary>
        void mtk_Closed(object sender, EventArgs e)
        {
            MakeTextQRCodeDailog mtk = sender as MakeTextQRCodeDailog;
            if (mtk.DialogResult == true)
            {
                var t = mtk.QRCodeText.Text.Trim();
                this.Text = t;
            }
        }
        /// <summary>
        /// Stored and notified. This class never reads it.
        /// </summary>
        [DataMember]
        public int TextCount
        {
            get { return textCount; }
            set { textCount = value; RaisePropertyChanged("TextCount"); }
        }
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
        /// 矢量图原始大小
        /// </summary>
        public double BaseWidth1 { get; set; }
        /// <summary>
        /// 矢量图原始大小
        /// </summary>
        public double BaseHeight1 { get; set; }
   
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
        /// Public field with the initial text. Direct writes skip tab expansion, undo and
        /// notifications.
        /// </summary>
        public string text = "请输入文字";
        private bool _isContainerDisposed;
        

        


        /// <summary>
        /// Cleans up once: dispose the foreground, clear it through ForeFill, then the base
        /// cleanup. The flag is set even when disposing is false, which blocks any later cleanup.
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
            // Mirrors BaseHeight, and the setter raises the name "BaseHeight" only when the value
            // changes.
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
            // Mirrors BaseWidth, and the setter raises the name "BaseWidth" only when the value
            // changes.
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

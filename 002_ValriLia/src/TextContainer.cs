/*
 * Holds one serializable text layer: the text, font, bold, italic and underline flags, line
 * height, wrapping, alignment and an optional outline stroke, plus the brushes and images it uses.
 * Size is kept in two scales that the code ties together: the base size is measured at a font size
 * of 400, and the displayed width and height follow fontSize / 400 × base size. Resizing the box
 * therefore rescales the font, and changing the font size rescales the box. Most style setters
 * record an undo step and raise change notifications for every derived binding. Text edits come
 * from in-place editing, a dialog TextBox, search and replace, or wrap toggling, and all of them
 * normalise tabs and nulls the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using ValriLia.Web;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Windows.Browser;
using System.Runtime.Serialization;

namespace ValriLia
{
    /// <summary>
    /// Text layer that sits on ContainerBase. Its [DataMember] properties are serialised, while
    /// fields such as the cached effects and commands are rebuilt on demand.
    /// </summary>
    [DataContract]
    public class TextContainer : ContainerBase, ITextContainer
    {

        public bool isneedresize; //是否需要手动调整大小

        /// <summary>
        /// Undo is switched off while the defaults are assigned so that none of them becomes an
        /// undoable step, then switched back on at the end.
        /// </summary>
        public TextContainer()
        {
            UndoManager.IsUndoEnable = false;
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            // A new text layer has a transparent background fill.
            Fill.TypeBrush = TypeBrush.TransParent;
            ShowTextStroke = false;
            // A strength of 1 keeps the inner-border and blur effects off, because both require
            // Strenth > 1.
            Strenth = 1;
            fontClass = MoldViewModel.GetFontByID("SimHei");
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// Builds a layer with initial text and wrap mode. width and autoWrap are written to their
        /// fields, so they raise no change notification, and the Width setter's lower bound of 1 is
        /// not applied to the starting value of 16.
        /// </summary>
        public TextContainer(string s, bool iswrap)
        {
            UndoManager.IsUndoEnable = false;
            width = 16;
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);
            Fill.TypeBrush = TypeBrush.TransParent;
            ShowTextStroke = false;
            Strenth = 1;
            // Goes through the Text setter, so null becomes a single space and tabs become four
            // spaces. Undo is off at this point, so no step is recorded.
            Text = s;
            autoWrap = iswrap;
            fontClass = MoldViewModel.GetFontByID("SimHei");
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// An enabled text outline counts as an effect even when the base container reports none.
        /// </summary>
        public override bool HasEffect()
        {
            return showTextStroke || base.HasEffect();
        }

        /// <summary>
        /// Looks in the base brushes first. Only if the image is not found there does it check the
        /// foreground brush, and it matches by reference identity, not by equal content.
        /// </summary>
        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            ImageType type = base.GetImageType(imagebrush);
            if (type != ImageType.NotFoundImage)
            {
                return type;
            }
            // All three conditions must hold: a foreground brush exists, it holds an image value,
            // and its brush type is ImageBrush. Only then can an identical reference count as the
            // foreground-fill image.
            if (ForeFill != null && foreFill.ImageBrushValue != null && foreFill.TypeBrush == TypeBrush.ImageBrush && ReferenceEquals(ForeFill.ImageBrushValue, imagebrush))
            {
                return ImageType.ForeFillBrushImage;
            }
            return ImageType.NotFoundImage;
        }

        /// <summary>
        /// The case-insensitive path lowers both strings. An empty searchtext matches any text,
        /// because Contains("") is true.
        /// </summary>
        public override bool IsContentText(string searchtext, bool isignoreupper)
        {
            if (isignoreupper)
            {
                return Text.ToLower().Contains(searchtext.ToLower());
            }
            return Text.Contains(searchtext);
        }

        /// <summary>
        /// A text layer is a leaf, so it adds only itself to the collection.
        /// </summary>
        public override void GetTextContainers(List<ContainerBase> texts)
        {
            texts.Add(this);
        }

        /// <summary>
        /// Replaces only when the whole current text equals oldtext and the requested type is
        /// string, so partial matches are ignored. The pair comes from GetContainerTextsForReplace,
        /// which collects whole texts.
        /// </summary>
        public override void ReplaceAllText(string oldtext, string newtext, Type type)
        {
            if (oldtext == text && type == typeof(string))
            {
                double oldwidth = width;
                // Unless TextOrientation is Center, "\n" in the new text becomes "\r", the line
                // separator used elsewhere (see getandreplacefamilytoid). updateText raises
                // FixedText but not Text.
                if (textOrientation == TextAlignment.Center)
                {
                    updateText(newtext);
                }
                else
                {
                    updateText(newtext.Replace("\n", "\r"));
                }
                // Keeps the alignment anchor in place after the text changes. Width is read again
                // after 300 ms, so any resize that happens in that time is included. Example: old
                // width 100 and new width 140 moves a centred layer left by 20, and a
                // right-aligned layer by 40.
                if (textAlign != TextAlignment.Left)
                {
                    UIHelper.SetTimeout(300, () =>
                    {
                        double newwidth = width;
                        if (textAlign == TextAlignment.Center)
                        {
                            CanvasLeft -= (newwidth - oldwidth) * 0.5;
                        }
                        else if (textAlign == TextAlignment.Right)
                        {
                            CanvasLeft -= newwidth - oldwidth;
                        }
                    });
                }
            }
        }

        /// <summary>text with each searchtext replaced by newtext, in any case where isignoreupper is set.</summary>
        internal static string Replace(string text, string searchtext, string newtext, bool isignoreupper)
        {
            // Regex.Escape makes searchtext literal, and "$" is doubled so that newtext such as
            // "a$1" is inserted verbatim instead of being read as a group reference. With an empty
            // searchtext the regex path inserts newtext at every position, while string.Replace
            // throws ArgumentException.
            return isignoreupper ? System.Text.RegularExpressions.Regex.Replace(text, System.Text.RegularExpressions.Regex.Escape(searchtext), newtext.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase) : text.Replace(searchtext, newtext);
        }
        /// <summary>
        /// Partial replace through the Text setter, so it raises Text and records one undo step. It
        /// then applies the same delayed CanvasLeft compensation as ReplaceAllText.
        /// </summary>
        public override void ReplaceText(string searchtext, string newtext, bool isignoreupper)
        {
            double oldwidth = width;
            Text = Replace(Text, searchtext, newtext, isignoreupper);
            if (textAlign != TextAlignment.Left)
            {
                UIHelper.SetTimeout(300, () =>
                {
                    double newwidth = width;
                    if (textAlign == TextAlignment.Center)
                    {
                        CanvasLeft -= (newwidth - oldwidth) * 0.5;
                    }
                    else if (textAlign == TextAlignment.Right)
                    {
                        CanvasLeft -= newwidth - oldwidth;
                    }
                });
            }
        }

        public override void ReplaceSplitText(string newtext)
        {
            // Each character found in TextEnum is replaced everywhere by the character at the same
            // index in newtext. The loop reads the original text, and index values past
            // the end of newtext are left alone.
            char[] chars = text.ToCharArray();
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                int index = MoldViewModel.TextEnum.IndexOf(ch);
                if (index != -1 && index < newtext.Length)
                {
                    chars[i] = newtext[index];
                }
            }
            // The whole mapped string is assigned once, so the substitution is a single undo step.
            Text = new string(chars);
        }

        /// <summary>
        /// True when any masking, brush-on-effect, 3D rotation (RotateX or RotateY non-zero),
        /// foreground formatting or border formatting is active. A true result keeps this layer out
        /// of UsedFonts and UsedFontText.
        /// </summary>
        public override bool IsFormatFirst()
        {
            bool format = showBrushOnEffect || ShowMask || ShowMaskImage;
            if (format)
            {
                return format;
            }
            if (RotateX != 0 || RotateY != 0)
            {
                return true;
            }
            if (IsFormatForeground() || base.IsFormatBorder())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bindable style picker. The getter always returns null, so nothing shows as selected.
        /// Assigning a non-null style applies it without resizing and without copying animation.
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
                SetStyle(value, false, false);
            }
        }

        /// <summary>
        /// IsIniting stays set for the whole copy and is cleared in finally even if a step throws.
        /// Any exception is reported in a message box, not rethrown.
        /// </summary>
        public override void SetStyle(ContainerBase cb, bool resizetostylesize, bool iscopyanimation)
        {
            try
            {
                if (cb == null)
                {
                    return;
                }
                UndoManager.IsIniting = true;
                // The style source is deep-cloned and its brushes rebuilt, so the brush objects
                // assigned below belong to this layer and are not shared with the style source.
                TextContainer style = Helps.DeepClone<TextContainer>(cb as TextContainer);
                style.MakeBrush();
                ForeFill = style.ForeFill;
                Fill = style.Fill;
                ShowTextStroke = style.ShowTextStroke;
                // The outline colour is read from the clone's field and applied through the Color
                // setter, which records undo.
                Color = style.textStroke;
                Strenth = style.Strenth;
                base.SetStyle(style, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                UndoManager.IsIniting = false;
            }
        }

        /// <summary>
        /// Clears the foreground brush's data as well as the base data.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            foreFill.ClearData();
        }

        /// <summary>
        /// Each part runs in its own try block, so a failure on the foreground brush, such as a
        /// missing image value, does not stop the font's use count from being incremented. The
        /// count rises by one on every call.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            try
            {
                foreFill.SetUsedTime();
                // When the foreground image comes from the layouter image list, a cut record is
                // also added with the layer's current width and height.
                if (MoldViewModel.LayouterImages.Contains(foreFill.ImageBrushValue.ImageFrom))
                {
                    foreFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(foreFill.ImageBrushValue, new Size(width, height)));
                }
            }
            catch
            {
            }
            try
            {
                this.FontClass.UserCount += 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Per-image variant. It passes the current width and height to the foreground brush, and
        /// any failure is ignored.
        /// </summary>
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            try
            {
                foreFill.SetUsedTime(imageid, width, height);
            }
            catch
            {
            }
        }

        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
        }

        /// <summary>
        /// The foreground brush is rebuilt only when one exists.
        /// </summary>
        public override void MakeBrush()
        {
            base.MakeBrush();
            if (foreFill != null)
            {
                foreFill.MakeBrush();
            }
        }

        /// <summary>
        /// The filter applies to the base names too. Only non-null names that contain a dot are
        /// kept, and duplicates are removed. Example: ["a.png", null, "a.png", "none"] becomes
        /// ["a.png"].
        /// </summary>
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> names = base.GetImageNameList(isincludeBrushTypeNotImage);
            if (foreFill != null)
            {
                names.Add(foreFill.getfilename(isincludeBrushTypeNotImage));
            }
            names = names.Where(p => p != null && p.Contains(".")).Distinct().ToList();
            return names;
        }

        /// <summary>
        /// Adds the foreground image once, skipping null and any image already in the base list.
        /// </summary>
        public override List<BaseImage> GetImages()
        {
            List<BaseImage> images = base.GetImages();
            BaseImage image = foreFill.GetImage();
            if (image != null && !images.Contains(image))
            {
                images.Add(image);
            }
            return images;
        }

        /// <summary>
        /// Collects distinct non-empty whole texts. These are the values ReplaceAllText compares
        /// against.
        /// </summary>
        public override void GetContainerTextsForReplace(List<string> texts)
        {
            if (!string.IsNullOrEmpty(Text) && !texts.Contains(Text))
            {
                texts.Add(Text);
            }
        }

        /// <summary>
        /// 字符间距
        /// </summary>
        private int characterSpacing;
        /// <summary>
        /// Character spacing is set without an undo step. MeasureString, ResetSizeinit and
        /// ChangeWrap pass it to text measurement.
        /// </summary>
        [DataMember]
        public int CharacterSpacing
        {
            get { return characterSpacing; }
            set
            {
                characterSpacing = value;
                this.RaisePropertyChanged("CharacterSpacing");
            }
        }

        /// <summary>
        /// 进入字体库
        /// </summary>
        private ICommand changeCommand;
        /// <summary>
        /// Created on first access and cached. Dispose drops the cached instance.
        /// </summary>
        public ICommand ChangeCommand
        {
            get
            {
                if (changeCommand == null)
                {
                    changeCommand = new RelayCommand(ChangeFont);

                }
                return changeCommand;
            }
        }

        /// <summary>
        /// Hands this layer to the view model's font change, passing false for its flag.
        /// </summary>
        public virtual void ChangeFont()
        {

            MainPage.viewModel.ChangeFont(this, false);
        }

        /// <summary>
        /// 载入字体库
        /// </summary>
        private ICommand loadCommand;
        /// <summary>
        /// Lazily created and cached, like ChangeCommand.
        /// </summary>
        public ICommand LoadCommand
        {
            get
            {
                if (loadCommand == null)
                {
                    loadCommand = new RelayCommand(LoadFont);

                }
                return loadCommand;
            }
        }


        /// <summary>
        /// Loads by the resolved FontClass when one is set, and otherwise by the raw font ID
        /// string.
        /// </summary>
        public void LoadFont()
        {
            if (fontClass == null)
            {
                MainPage.viewModel.LoadFont(fontID);
            }
            else
            {
                MainPage.viewModel.LoadFont(fontClass);
            }

        }

        /// <summary>
        /// 字体前景色
        /// </summary>
        private CustomerBrush foreFill;
        /// <summary>
        /// Compared by reference. A new brush is stored and announced without an undo step.
        /// </summary>
        [DataMember]
        public CustomerBrush ForeFill
        {
            get
            {
                return foreFill;

            }
            set
            {
                if (foreFill != value)
                {


                    foreFill = value;
                    RaisePropertyChanged("ForeFill");
                }

            }
        }

        /// <summary>
        /// Holds the unsplit text while ChangeNoWrapWbSavePDF has replaced it with explicitly
        /// broken lines. UpdateSize puts it back and clears it to "".
        /// </summary>
        [DataMember]
        public string TextO { get; set; }

        /// <summary>
        /// Starts as a placeholder prompt. IsEmpty, UsedFonts and UsedFontText compare against ""
        /// to treat a layer as having no text.
        /// </summary>
        public string text = "请输入文字";

        /// <summary>
        /// 文字
        /// </summary>
        [DataMember]
        public virtual string Text
        {
            get
            {
                return text;
            }

            // The raw value is compared before normalising. Null is stored as a single space and
            // tabs as four spaces. FixedText is announced alongside Text, and the undo step
            // records the old text and the normalised new one.
            set
            {
                if (text != value)
                {
                    string newvalue = (value == null ? " " : value.Replace("\t", "    "));
                    var oldvalue = text;
                    text = newvalue;
                    RaisePropertyChanged("Text");
                    RaisePropertyChanged("FixedText");
                    AddUndo(this, "Text", oldvalue, newvalue);
                }
            }




        }

        /// <summary>
        /// Normalises and records undo like the Text setter, but raises only FixedText, so
        /// listeners bound to Text are not notified.
        /// </summary>
        public void updateText(string value)
        {
            if (text != value)
            {
                string newvalue = (value == null ? " " : value.Replace("\t", "    "));
                var oldvalue = text;
                text = newvalue;
                RaisePropertyChanged("FixedText");
                AddUndo(this, "Text", oldvalue, newvalue);
            }


        }

        /// <summary>
        /// Turns every "\r" line break into "\n" through the Text setter, so the change can be
        /// undone.
        /// </summary>
        internal override void ReplaceR2N()
        {
            Text = Text.Replace("\r", "\n");
        }

        /// <summary>
        /// Display text. When italic is set, a space is added before each "\r" and at the end.
        /// Example: "ab\rcd" becomes "ab \rcd ". Without "\r", a trailing space is added only if
        /// one is not already there. Assignments are ignored.
        /// </summary>
        public string FixedText
        {

            get
            {

                if (isItalic)
                {
                    if (text.Contains("\r"))
                    {

                        return text.Replace("\r", " \r") + " ";
                    }

                    else
                    {
                        if (!text.EndsWith(" "))
                        {
                            return text + " ";

                        }
                        else
                        {
                            return text;
                        }
                    }
                }
                else
                {
                    return text;
                }


            }
            set
            {

            }

        }

        /// <summary>
        /// Character limit that t_TextChanged enforces only while IsFixSize is set.
        /// </summary>
        private int textCount;
        /// <summary>
        /// 字符个数
        /// </summary>
        [DataMember]
        public int TextCount
        {
            get { return textCount; }
            set
            {
                textCount = value;
                this.RaisePropertyChanged("TextCount");
            }
        }



        /// <summary>
        /// Turns on the TextCount limit in t_TextChanged.
        /// </summary>
        private bool isFixSize;
        /// <summary>
        /// 字符固定
        /// </summary>
        [DataMember]
        public bool IsFixSize
        {
            get { return isFixSize; }
            set
            {
                isFixSize = value;
                this.RaisePropertyChanged("IsFixSize");
            }
        }

        /// <summary>
        /// Pending undo target. Edit and EditByDialog read it once, clear it, and pass it on to
        /// ShowTextEditDialog.
        /// </summary>
        internal IUndoRedo cancelUndoTarget = null;

        /// <summary>
        /// In-place editing is used only when every condition holds: the layer is editable, not
        /// flipped on either axis, not a GridTextContainer, oriented Center, and the configuration
        /// does not force the dialog. Otherwise a dialog opens with font size 16.
        /// </summary>
        public override void Edit()
        {
            IUndoRedo lastAction = cancelUndoTarget;
            cancelUndoTarget = null;
            if (this.IsEditable == true && this.showXFlip == false && this.showYFlip == false && !(this is GridTextContainer) && this.TextOrientation == System.Windows.TextAlignment.Center && !Config.editWithDialog)
            {
                IsEditing = true;
            }
            else
            {
                ShowTextEditDialog(16, lastAction);

            }




        }
        /// <summary>
        /// Always edits through the dialog, with a smaller font size of 13.
        /// </summary>
        public void EditByDialog()
        {
            IUndoRedo lastAction = cancelUndoTarget;
            cancelUndoTarget = null;
            ShowTextEditDialog(13, lastAction);



        }
        /// <summary>
        /// Builds a wrapping, multi-line TextBox in a 710×440 control and shows it with a close
        /// button. Every keystroke goes through t_TextChanged, which writes to Text, so the layer
        /// updates live and each change is a separate undo step.
        /// </summary>
        private void ShowTextEditDialog(double boxFontSize, IUndoRedo cancelTarget)
        {
            if (cancelTarget == null && UndoManager.UndoList.Count > 0)
            {

                var action = UndoManager.UndoList.Last<IUndoRedo>();

            }

            TextBox box = new TextBox();
            box.Text = Text;
            box.FontSize = boxFontSize;
            box.TextWrapping = TextWrapping.Wrap;
            box.CaretBrush = new SolidColorBrush(Colors.White);
            box.AcceptsReturn = true;
            box.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            box.TextChanged += new TextChangedEventHandler(t_TextChanged);
            Grid grid1 = new Grid();
            grid1.Children.Add(box);
            UserControl control = new UserControl() { Content = grid1, Width = 710, Height = 440 };
            Loader.ShowOpDialog("编辑文本", control, null, "关闭", true);
            CreatMenuForTextBox.creatMenu(box, null);

        }

        /// <summary>
        /// Opens the image change for the background fill. It expects Fill to already hold an image
        /// value.
        /// </summary>
        public void EditImage()
        {
            Fill.ImageBrushValue.ChangeImageBrush(true);
        }

        /// <summary>
        /// Tabs become four spaces to match the Text setter. The character limit applies only when
        /// IsFixSize is set and the view model's IseditingFolder is Collapsed.
        /// </summary>
        void t_TextChanged(object sender, TextChangedEventArgs e)
        {

            var tbox = sender as TextBox;
            string src = tbox.Text;
            if (src.Contains("\t"))
            {
                src = src.Replace("\t", "    ");
            }
            if (this.IsFixSize && MainPage.viewModel.IseditingFolder == Visibility.Collapsed)
            {
                // The count comes from Helps.Count, but the cut keeps the first TextCount
                // characters of the string. Example: with TextCount 5, typing "abcdefg" leaves
                // "abcde" and shows the limit message.
                if (Helps.Count(src) > this.TextCount)
                {
                    src = src.Substring(0, this.TextCount);
                    MessageBox.Show("设计师约束了字符的个数为" + this.TextCount + "个，如果您需要更多的字符，请编辑图层组");


                }
            }
            // The box is written back only when the text changed. The TextChanged event this
            // raises then finds src equal to the box text and stops, so the handler does not loop.
            if (src != tbox.Text)
            {
                tbox.Text = src;
            }
            this.Text = src;
        }


        /// <summary>
        /// Font size is stored in device units. FontSizePT converts it to points with 72 / DPI; at
        /// a DPI of 96, 12 becomes 9 pt.
        /// </summary>
        private double fontSize = 12.0;
        /// <summary>
        /// 字体大小
        /// </summary>
        public virtual double FontSizePT
        {
            get { return fontSize * 72 / GlobalConfig.DPI; }
            set
            {
                // zoom is the ratio of new to old point size, and outside GridTextContainer the
                // box fields are scaled by it directly, bypassing the Width and Height setters and
                // their 1 to 30000 bounds. Example: 9 pt to 18 pt turns a 100×40 box into 200×80.
                // With a current size of 0, zoom is infinite.
                var zoom = value / this.FontSizePT;
                this.FontSize = value * GlobalConfig.DPI / 72;
                if (this.GetType() != typeof(GridTextContainer))
                {
                    height *= zoom;
                    width *= zoom;
                    RaisePropertyChanged("Height");
                    RaisePropertyChanged("Width");
                    RaisePropertyChanged("ClipRect");
                    RaisePropertyChanged("ClipRect1");
                    RaisePropertyChanged("Mask");
                }

            }
        }


        /// <summary>
        /// Set without undo. It notifies the point size and line-height views that are derived from
        /// it.
        /// </summary>
        [DataMember]
        public virtual double FontSize
        {
            get { return fontSize; }
            set
            {
                fontSize = value;

                RaisePropertyChanged("FontSize");
                RaisePropertyChanged("FontSizePT");
                RaisePropertyChanged("LineHeightEdit");

            }
        }
        /// <summary>
        /// Recomputes the box from the font size: base × fontSize / 400. Example: fontSize 200 and
        /// base 1000×500 give 500×250. The UndoablePropertys snapshot is taken before the fields
        /// change, so the resize becomes one undo step.
        /// </summary>
        public override void resetsize()
        {
            UndoablePropertys cp = new UndoablePropertys(this, "Width", "Height");
            height = (fontSize / 400.0) * baseHeight;
            width = (fontSize / 400.0) * baseWidth;
            cp.PropertysChanged();
            RaisePropertyChanged("Height");
            RaisePropertyChanged("Width");
            RaisePropertyChanged("ClipRect");
            RaisePropertyChanged("ClipRect1");
            RaisePropertyChanged("MaskImageBrush");
            RaisePropertyChanged("LineHeightEdit");
            RaiseEffectsPropertyChanged();
        }

        /// <summary>
        /// Fits the base aspect ratio into the current box. It uses the setters, so the Height
        /// assignment also recomputes fontSize from the new height.
        /// </summary>
        public override void resetFitSize()
        {
            Size s = Helps.FitTosize(new Size(baseWidth, baseHeight), new Size(width, height));
            this.Height = s.Height;
            this.Width = s.Width;

            RaisePropertyChanged("Height");
            RaisePropertyChanged("Width");
            RaisePropertyChanged("ClipRect");
            RaisePropertyChanged("ClipRect1");
            RaisePropertyChanged("MaskImageBrush");
            RaisePropertyChanged("LineHeightEdit");
            RaiseEffectsPropertyChanged();

        }
        /// <summary>
        /// Measures by building a TextBlock from textcontainer's settings, except character
        /// spacing, which comes from this instance. The font family lists the layer's font followed
        /// by the default family as a fallback. Without wrapping, Width is NaN so the text sizes
        /// itself.
        /// </summary>
        public Size MeasureString(TextContainer textcontainer)
        {
            var font = new FontFamily(textcontainer.fontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);

            // Padding is the base-scale padding of ResetSizeinit scaled by point size / 400. At
            // 400 pt it is (40 + font Width, 10 + font Height, 40, 10), with the first two values
            // clamped at 0. Line height is LineHeightPT × point size.
            Thickness padding = new Thickness(Math.Max(40 + textcontainer.fontClass.Width, 0) * textcontainer.FontSizePT / 400, Math.Max(10 + textcontainer.fontClass.Height, 0) * textcontainer.FontSizePT / 400, 40 * textcontainer.FontSizePT / 400, 10 * textcontainer.FontSizePT / 400);
            var t = new TextBlock()
            {
                Text = textcontainer.FixedText,
                FontSource = textcontainer.fontClass.FontSource,
                FontSize = textcontainer.FontSizePT,
                CharacterSpacing = characterSpacing,
                LineHeight = textcontainer.LineHeightPT * textcontainer.FontSizePT,
                FontFamily = font,
                TextWrapping = textcontainer.autoWrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
                Width = textcontainer.autoWrap ? textcontainer.Width : double.NaN,
                FontStretch = System.Windows.FontStretches.Normal,
                FontStyle = textcontainer.IsItalic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                FontWeight = textcontainer.IsBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                LineStackingStrategy = LineStackingStrategy.BaselineToBaseline,
                Padding = padding
            };
            //计算文字的宽高
            double width = t.ActualWidth + padding.Left + padding.Right;
            double height = t.ActualHeight + padding.Top + padding.Bottom;
            return new Size(width, height);
        }
        /// <summary>
        /// 是否拖拽中
        /// </summary>
        public bool IsDragging { get; set; }


        /// <summary>
        /// 宽度
        /// </summary>
        [DataMember]
        public override double Width
        {
            // Never reports less than 1, even if the field holds a smaller value.
            get
            {
                if (width < 1)
                {
                    return 1;
                }
                else
                {
                    return width;
                }


            }
            // Values of 1 or less, values above 30000, and unchanged values are ignored without
            // error. Example: 0.5 and 40000 both leave the width as it is.
            set
            {

                if (value > 1 && width != value && value <= 30000)
                {
                    width = value;
                    RaisePropertyChanged("Width");
                    RaisePropertyChanged("ClipRect");
                    RaisePropertyChanged("ClipRect1");
                    RaisePropertyChanged("Mask");
                    RaisePropertyChanged("MaskImageBrush");
                    RaiseEffectsPropertyChanged();
                }
            }
        }
        /// <summary>
        /// 高度
        /// </summary>
        [DataMember]
        public override double Height
        {
            // Like Width, the height never reads below 1.
            get
            {
                if (height < 1)
                {
                    return 1;
                }
                else
                {
                    return height;
                }

            }
            set
            {
                // Same bounds as Width: 1 < value ≤ 30000.
                if (value > 1 && height != value && value <= 30000)
                {
                    height = value;
                    RaisePropertyChanged("Height");
                    RaisePropertyChanged("ClipRect");
                    RaisePropertyChanged("ClipRect1");
                    RaisePropertyChanged("MaskImageBrush");
                    RaisePropertyChanged("Mask");
                    RaiseEffectsPropertyChanged();
                    // A new height rescales the font, unless clipping is in progress or this is a
                    // GridTextContainer: fontSize = height / baseHeight × 400. Example: baseHeight
                    // 500 and height 250 give fontSize 200. The baseHeight check avoids dividing
                    // by zero.
                    if (baseHeight != 0 && !Adorner.IsCliping() && this.GetType() != typeof(GridTextContainer))
                    {
                        fontSize = height / baseHeight * 400;
                        RaisePropertyChanged("FontSizePT");
                        RaisePropertyChanged("LineHeightEdit");
                        RaisePropertyChanged("FontSize");
                    }

                }
            }
        }
        /// <summary>
        /// The clip is visible only while wrapping. Assignments are ignored.
        /// </summary>
        public override Visibility CilpVisibility
        {
            get
            {
                return autoWrap ? Visibility.Visible : Visibility.Collapsed;
            }
            set
            {
            }
        }

        /// <summary>
        /// Takes a newly measured base size. It does nothing if the size is unchanged or clipping
        /// is in progress. When the adorner's mouse position is initialised, only the base size is
        /// stored.
        /// </summary>
        public void UpdateSize(Size Newsize, Size OldSize)
        {
            if (baseWidth != Newsize.Width || baseHeight != Newsize.Height)
            {
                if (Adorner.IsCliping())
                {
                    return;
                }

                if (Adorner._lastMousePosInitialized)
                {
                    BaseWidth = Newsize.Width;

                    BaseHeight = Newsize.Height;
                    return;
                }

                // A base height of 0 means the layer has not been measured yet, and that first
                // measurement is treated as initialisation.
                bool isinit = baseHeight == 0;

                BaseWidth = Newsize.Width;

                BaseHeight = Newsize.Height;
                // Scales the displayed box by the ratio of new to old base size. Example: old
                // 400×100 and new 800×100 make a width of 80 become 160. If OldSize.Height is 0,
                // scaleY is infinite and the Height setter rejects the result.
                if (OldSize.Width != 0)
                {
                    var scaleX = Newsize.Width / OldSize.Width;
                    var scaleY = Newsize.Height / OldSize.Height;
                    Width = Width * scaleX;
                    Height = Height * scaleY;
                }



                // On first measurement the font size is derived from the box, except for a
                // wrapping GridTextContainer.
                if (isinit)
                {
                    if (!(this.GetType() == typeof(GridTextContainer) && autoWrap))
                    {
                        fontSize = height / baseHeight * 400;
                        RaisePropertyChanged("FontSizePT");

                    }




                }


                // On first measurement of a wrapping layer, any text saved in TextO is restored
                // after 200 ms and TextO is cleared.
                if (isinit && autoWrap && !string.IsNullOrWhiteSpace(this.TextO))
                {
                    UIHelper.SetTimeout(200, () =>
                    {

                        Text = this.TextO;
                        this.TextO = "";
                    });
                }
            }
        }

        /// <summary>
        /// Fits the current box to Newsize's proportions through the bounded setters.
        /// </summary>
        private void UpdateSizePre(Size Newsize)
        {
            Size newsize = Helps.FitTosize(Newsize, new Size(width, height));
            Width = newsize.Width;
            Height = newsize.Height;
        }

        /// <summary>
        /// Normalises fontID into a resolved font, writing fields directly with no undo or
        /// notification. An empty ID becomes the default, and three listed image-style IDs are
        /// mapped to a fixed family name.
        /// </summary>
        public void replacefamilytoid()
        {
            if (fontID == null || fontID == "")
            {
                fontID = "SimHei";
            }
            if (fontID == "2f347fcd-f499-4d3c-8c7f-f4f46d4bc89b.png" || fontID == "52d22a3f-2d5f-41f6-b170-ba5fb1b5080a.png" || fontID == "73f70fb9-5a92-46ea-bde8-fd194e155189.png")
            {
                fontID = "Times New Roman";
            }
            // IDs that are not 40 characters long and are not .ttf files are treated as family
            // names. They are resolved by family, and the found font's ID replaces the name.
            if (fontID.Length != 40 && !fontID.ToLower().Contains(".ttf"))
            {
                try
                {
                    fontClass = MoldViewModel.GetFontByFamily(fontID);
                    fontID = fontClass.ID;
                }
                catch
                {

                }

            }
            // The PostScript lookup runs only while fontClass is still null, so an earlier
            // assignment, such as the constructor's, skips it. A lookup that returns null throws
            // on .ID and is swallowed.
            if (fontClass == null)
            {
                try
                {
                    fontClass = MoldViewModel.GetFontByPostScript(fontID);
                    fontID = fontClass.ID;
                }
                catch
                {

                }
            }
            // With no match the default font is used. The font size is then made non-negative, and
            // 0 becomes 12, so FontSizePT's zoom has a non-zero divisor.
            if (fontClass == null)
            {
                fontID = "SimHei";
                fontClass = MoldViewModel.GetFontByFamily(fontID);
            }
            this.fontSize = Math.Abs(this.fontSize);
            if (this.fontSize == 0)
            {
                this.fontSize = 12;
            }
        }
        /// <summary>
        /// Variant that first turns "\r\n" into "\r" in the text. It always tries a PostScript
        /// lookup for non-.ttf IDs, with no family lookup, and returns the resolved font.
        /// </summary>
        public FontClass getandreplacefamilytoid()
        {
            this.text = this.text.Replace("\r\n", "\r");
            if (fontID == null || fontID == "")
            {
                fontID = "SimHei";
            }
            if (fontID == "2f347fcd-f499-4d3c-8c7f-f4f46d4bc89b.png" || fontID == "52d22a3f-2d5f-41f6-b170-ba5fb1b5080a.png" || fontID == "73f70fb9-5a92-46ea-bde8-fd194e155189.png")
            {
                fontID = "Times New Roman";
            }
            if (!fontID.ToLower().Contains(".ttf"))
            {
                try
                {
                    fontClass = MoldViewModel.GetFontByPostScript(fontID);
                    fontID = fontClass.ID;
                }
                catch
                {

                }
            }
            if (fontClass == null)
            {
                fontID = "SimHei";
                fontClass = MoldViewModel.GetFontByFamily(fontID);
            }
            this.fontSize = Math.Abs(this.fontSize);
            if (this.fontSize == 0)
            {
                this.fontSize = 12;
            }
            return fontClass;
        }

        /// <summary>
        /// Resizes the box to the text's measured ink extent and moves it so the visible text stays
        /// in place, including under rotation. Any exception is swallowed, leaving the changes made
        /// up to that point.
        /// </summary>
        public void ResetSizeinit()
        {
            try
            {
                Size orignsize = new Size();
                var r = TextHelps.GetTextBlockRect(this.FixedText, this.fontClass, this.isBold, this.isItalic, characterSpacing, lineHeight, this.textOrientation, out orignsize);
                // The same padding as MeasureString, at base scale (400).
                Thickness padding = new Thickness(Math.Max(40 + this.fontClass.Width, 0), Math.Max(10 + this.fontClass.Height, 0), 40, 10);
                orignsize.Width += padding.Left + padding.Right;
                orignsize.Height += padding.Top + padding.Bottom;

                // The ratio of padded layout size to ink rectangle size scales the displayed box.
                // The ink rectangle's padded origin is then mapped into display units and
                // subtracted from the canvas position.
                var zoomx = orignsize.Width / r.Width;
                var zoomy = orignsize.Height / r.Height;

                double ow = this.width;
                double oh = this.height;
                this.width *= zoomx;
                this.height *= zoomy;

                double rectX = (r.X + padding.Left) * (width / orignsize.Width);
                double rectY = (r.Y + padding.Top) * height / orignsize.Height;//高度变多少





                CanvasLeft -= rectX;
                CanvasTop -= rectY;

                // The centre shift is rotated by -RotateAngle, and the difference from the
                // unrotated shift is applied. At 0° this difference is 0. At 90°, deltaX 10 and
                // deltaY 4 give newdeltax -4 and newdeltay 10, so dx is -14 and dy is 6.
                var deltaX = this.width / 2 - ow / 2 - rectX;//增加的宽度
                var deltaY = this.height / 2 - oh / 2 - rectY;
                double radia = -RotateAngle * Math.PI / 180;

                //deltaX的长度在角度angle方向上分解的x y坐标
                var newdeltax = Math.Cos(radia) * deltaX + Math.Sin(radia) * deltaY;//-sin0*y cos0*x
                var newdeltay = -Math.Sin(radia) * deltaX + Math.Cos(radia) * deltaY;//cos0*y sin0*x
                //偏移量 8 2,文本框向右移动偏移量10,8,要向左补偿10，此时偏移量为负，如果deltax为正的（文本框变大），newdeltax就是正的，
                //此时文本框应该向左移动，减去newdetax即可。
                var dx = newdeltax - deltaX;//=左移的距离
                var dy = newdeltay - deltaY;
                CanvasTop += dy;
                CanvasLeft += dx;
                //补偿位置

            }
            catch
            {

            }


        }

        /// <summary>
        /// A GridTextContainer with empty text is always empty. Other layers are empty if the base
        /// says so, or if they have empty text, no border and a transparent fill.
        /// </summary>
        public override bool IsEmpty()
        {

            if (text == "" && this is GridTextContainer)
            {
                return true;
            }
            return base.IsEmpty() || (text == "" && this.BorderThickness == 0 && this.Fill != null && this.Fill.TypeBrush == TypeBrush.TransParent);
        }

        /// <summary>
        /// When the ID is unchanged, FontClass is cleared and looked up again to force a reload,
        /// and the notification is raised by hand. Otherwise the FontFamily setter runs, which
        /// records undo.
        /// </summary>
        public void SetFontFamily(string family)
        {
            if (this.FontFamily == family)
            {
                this.FontClass = null;
                this.FontClass = MoldViewModel.GetFontByID(family);
                RaisePropertyChange("FontFamily");
            }
            else
            {
                this.FontFamily = family;
            }
        }

        /// <summary>
        /// Adds the font only if the text is non-empty, the font is resolved, not yet listed, not
        /// one of the default font IDs, and the layer is not format-first.
        /// </summary>
        public override void UsedFonts(List<FontClass> usedfonts)
        {
            if (text == "") return;
            if (fontClass == null) return;
            if (usedfonts.Contains(this.fontClass) == false && !GlobalConfig.defaultfonts.Contains(fontClass.ID) && !IsFormatFirst())
            {
                usedfonts.Add(this.fontClass);
            }
        }
        /// <summary>
        /// Adds the layer only if it has text, is not format-first and is not empty.
        /// </summary>
        public override void UsedFontText(List<ITextContainer> texts)
        {
            if (text == "") return;
            if (!IsFormatFirst() && !IsEmpty())
            {
                texts.Add(this);
            }
        }
        /// <summary>
        /// 自定义字体集
        /// </summary>
        private FontClass fontClass;
        /// <summary>
        /// 自定义字体集
        /// </summary>
        public FontClass FontClass
        {
            // A newly assigned non-null font is marked as in the mold. The change notification
            // fires even when the same font is assigned again.
            get { return fontClass; }
            set
            {
                if (fontClass != value)
                {
                    fontClass = value;
                    if (fontClass != null)
                    {
                        this.FontClass.IsInMold = true;
                    }
                }
                RaisePropertyChanged("FontClass");
            }

        }

        /// <summary>
        /// Font ID behind FontFamily. The replace methods may hold a family or PostScript name here
        /// until they resolve it.
        /// </summary>
        private string fontID = "SimHei";
        [DataMember]
        public string FontFamily
        {
            get
            {
                return fontID;

            }
            // Null or empty values are ignored. Undo is recorded before the change, and the font
            // is looked up only when the new ID differs from the current FontClass.ID.
            set
            {
                if (value == "" || value == null) return;
                if (fontID != value)
                {
                    AddUndo(this, "FontFamily", fontID, value);
                    fontID = value;
                    if (this.fontClass == null || value != fontClass.ID)
                    {
                        this.FontClass = MoldViewModel.GetFontByID(fontID);
                    }

                    RaisePropertyChanged("FontFamily");

                }
            }
        }

        private bool _isContainerDisposed;

        /// <summary>
        /// The flag is set on every call, even when disposing is false, so only the first call can
        /// release anything. ForeFill is cleared through its setter, which raises a notification.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            //一个对象只能进入Dispose()一次，否则会引起引用已经释放的对象
            if (!this._isContainerDisposed)
            {
                if (disposing)
                {
                    if (this.ForeFill != null)
                    {
                        this.ForeFill.Dispose();
                    }
                    this.ForeFill = null;
                    this.FontClass = null;
                    this.loadCommand = null;
                    this.changeCommand = null;
                    this.BorderBrush = null;
                    base.Dispose(disposing);
                }
            }
            this._isContainerDisposed = true;

        }

        /// <summary>
        /// 是否为斜体
        /// </summary>
        private bool isItalic;
        /// <summary>
        /// Italic changes FixedText's padding, so FixedText is announced as well.
        /// </summary>
        [DataMember]
        public bool IsItalic
        {
            get { return isItalic; }
            set
            {
                if (isItalic != value)
                {
                    AddUndo(this, "IsItalic", isItalic, value);
                    isItalic = value;
                    RaisePropertyChanged("IsItalic");
                    RaisePropertyChanged("FixedText");


                }
            }
        }

        /// <summary>
        /// 是否为粗体
        /// </summary>
        private bool isBold;
        /// <summary>
        /// Undoable bold flag, used by measurement and wrapping.
        /// </summary>
        [DataMember]
        public bool IsBold
        {
            get { return isBold; }
            set
            {
                if (isBold != value)
                {
                    AddUndo(this, "IsBold", isBold, value);
                    isBold = value;
                    RaisePropertyChanged("IsBold");

                }
            }
        }

        /// <summary>
        /// 是否为下划线
        /// </summary>
        private bool isUnderline;
        /// <summary>
        /// Undoable underline flag.
        /// </summary>
        [DataMember]
        public bool IsUnderline
        {
            get { return isUnderline; }
            set
            {
                if (isUnderline != value)
                {
                    AddUndo(this, "IsUnderline", isUnderline, value);
                    isUnderline = value;
                    RaisePropertyChanged("IsUnderline");

                }
            }
        }


        /// <summary>
        /// Line height in base units (400 = 1 em). The default of 500 means LineHeightPT is 1.25
        /// and LineHeightEdit is 90.
        /// </summary>
        double lineHeight = 500;
        /// <summary>
        /// 行高
        /// </summary>
        [DataMember]
        public double LineHeight
        {
            get
            {

                return lineHeight;
            }
            set
            {

                if (value != lineHeight)
                {
                    AddUndo(this, "LineHeight", lineHeight, value);
                    lineHeight = value;
                    RaisePropertyChanged("LineHeight");
                    RaisePropertyChanged("LineHeightPT");
                    RaisePropertyChanged("LineHeightEdit");

                }

            }

        }

        /// <summary>
        /// A multiplier of the font size. Assigning 1.5 stores a LineHeight of 600 through the
        /// undoable setter.
        /// </summary>
        public virtual double LineHeightPT
        {
            get
            {
                return LineHeight / 400.0;
            }
            set
            {
                LineHeight = value * 400;

            }
        }

        /// <summary>
        /// Line height scaled by 72 / 400 for editing. Assignments are ignored.
        /// </summary>
        public virtual double LineHeightEdit
        {


            get
            {

                return LineHeight * 72 / 400;
            }
            set
            {
            }

        }
        private TextAlignment textOrientation;
        /// <summary>
        /// 横竖排
        /// </summary>
        [DataMember]
        public TextAlignment TextOrientation
        {
            get { return textOrientation; }
            // Any orientation other than Center ends in-place editing. This matches Edit, which
            // allows in-place editing only for Center.
            set
            {
                if (value != textOrientation)
                {
                    AddUndo(this, "TextOrientation", textOrientation, value);
                    textOrientation = value;
                    if (value != TextAlignment.Center)
                    {
                        this.IsEditing = false;
                    }
                    RaisePropertyChanged("TextOrientation");

                }
            }
        }
        /// <summary>
        /// Left by default. It drives HorizontalAlignment and the CanvasLeft compensation in
        /// ReplaceText and ReplaceAllText.
        /// </summary>
        private TextAlignment textAlign = TextAlignment.Left;
        /// <summary>
        /// 文本对齐方式
        /// </summary>
        [DataMember]
        public TextAlignment TextAlign
        {
            get { return textAlign; }
            set
            {
                if (value != textAlign)
                {
                    AddUndo(this, "TextAlign", textAlign, value);
                    textAlign = value;
                    RaisePropertyChanged("TextAlign");
                    RaisePropertyChanged("HorizontalAlignment");
                }
            }
        }
        /// <summary>
        /// 水平对齐方式
        /// </summary>
        public System.Windows.HorizontalAlignment HorizontalAlignment
        {
            // Right and Center map directly, and every other value, including Justify, maps to
            // Left. Assignments are ignored.
            get
            {

                switch (textAlign)
                {
                    case TextAlignment.Right:
                        return System.Windows.HorizontalAlignment.Right;

                    case TextAlignment.Center:
                        return System.Windows.HorizontalAlignment.Center;

                    default:
                        return System.Windows.HorizontalAlignment.Left;

                }

            }
            set
            {
                return;
            }
        }
        /// <summary>
        /// Derived from autoWrap. Assignments are ignored.
        /// </summary>
        public TextWrapping TextWrapping
        {
            get
            {
                return this.autoWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            }
            set
            {
            }
        }

        /// <summary>
        /// 是否自动换行
        /// </summary>
        private bool autoWrap;

        /// <summary>
        /// 是否自动断行
        /// </summary>
        private ICommand changeWrapCommand;
        /// <summary>
        /// Lazily created and cached. It runs ChangeWrap.
        /// </summary>
        public ICommand ChangeWrapCommand
        {
            get
            {
                if (changeWrapCommand == null)
                {
                    changeWrapCommand = new RelayCommand(ChangeWrap);

                }
                return changeWrapCommand;
            }

        }


        /// <summary>
        /// Applies one drag delta to the base size, checked in the order dx, dy, widthInc,
        /// heightInc, and returns the actual change in display units. dx and dy are negated.
        /// Example: baseWidth 1000, width 200 and dx -20 give an increase of 100, a BaseWidth of
        /// 1100, and a return value of 20.
        /// </summary>
        public override double UpdateImageClip(double dx, double dy, double widthInc, double heightInc)
        {
            if (dx != 0)
            {
                double oldwidth = this.baseWidth;
                double incx = this.baseWidth * (0 - dx) / this.width;
                // Base width and height are clamped to at least 525, except in the widthInc
                // branch, which clamps at 400. The return value is computed from the clamped
                // value.
                this.BaseWidth = Math.Max(525.0, this.baseWidth + incx);

                return this.width * (BaseWidth - oldwidth) / oldwidth;
            }
            else
            {
                if (dy != 0)
                {
                    double oldwidth = this.baseHeight;
                    double incx = this.baseHeight * (0 - dy) / this.Height;
                    this.BaseHeight = Math.Max(525.0, this.baseHeight + incx);

                    return this.height * (baseHeight - oldwidth) / oldwidth;

                }
                else
                {
                    if (widthInc != 0)
                    {
                        double oldwidth = this.baseWidth;
                        double incx = this.baseWidth * widthInc / this.width;
                        this.BaseWidth = Math.Max(400, this.baseWidth + incx);
                        return this.width * (BaseWidth - oldwidth) / oldwidth;
                    }
                    else
                    {
                        double oldheight = this.baseHeight;
                        double incx = this.baseHeight * heightInc / this.Height;
                        this.BaseHeight = Math.Max(525.0, this.baseHeight + incx);
                        return this.height * (baseHeight - oldheight) / oldheight;

                    }

                }

            }





        }

        /// <summary>
        /// When wrapping is on, the text is first split into explicit lines at the base width (font
        /// size 400), so the line breaks survive turning wrap off. Tabs become two spaces here.
        /// When wrapping is off, the text is kept unchanged.
        /// </summary>
        public void ChangeWrap()
        {
            string newtext = text;
            if (this.AutoWrap)
            {
                string realtext = text.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\t", "  ");
                newtext = Helps.splitTextToMultiline(realtext, this.FontClass, this.IsBold, this.IsItalic, this.CharacterSpacing, this.LineHeight, 400, this.baseWidth, false);



            }
            string old = text;
            // Both delegates call ChangeToAutoWrap, which flips autoWrap on each call. The do
            // delegate applies the split text and the undo delegate restores the old text.
            UndoManager.Add(new UndoableAction(() => ChangeToAutoWrap(this, newtext), () => ChangeToAutoWrap(this, old), true, true));

        }
        /// <summary>
        /// Saves the original text in TextO, writes the split lines straight to the field without
        /// undo, and raises Text. autoWrap itself is left on, and UpdateSize can restore TextO
        /// later.
        /// </summary>
        public void ChangeNoWrapWbSavePDF() {
            if (this.AutoWrap)
            {
                this.TextO = text;
                string realtext = text.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\t", "  ");
                this.text = Helps.splitTextToMultiline(realtext, this.FontClass, this.IsBold, this.IsItalic, this.CharacterSpacing, this.LineHeight, 400, this.baseWidth, false);
                this.RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// Flips the field directly, so the AutoWrap setter's own undo step is skipped. New text
        /// gets the same null and tab normalisation as the Text setter.
        /// </summary>
        private void ChangeToAutoWrap(TextContainer cb, string newtext)
        {
            cb.autoWrap = !cb.autoWrap;
            cb.RaisePropertyChanged("TextOrientation");

            cb.RaisePropertyChanged("AutoWrap");
            cb.RaisePropertyChanged("BaseWidthForPaper");
            cb.RaisePropertyChanged("BaseHeightForPaper");
            cb.RaisePropertyChanged("BaseWidthForPaperEdit");
            cb.RaisePropertyChanged("BaseHeightForPaperEdit");
            if (cb.text != newtext)
            {
                cb.text = (newtext == null ? " " : newtext.Replace("\t", "    "));
                cb.RaisePropertyChanged("Text");
                cb.RaisePropertyChanged("FixedText");
            }
            cb.RaisePropertyChanged("CilpVisibility");


        }

        /// <summary>
        /// Undoable wrap flag. Changing it refreshes the wrapping, clip and paper-size views that
        /// depend on it.
        /// </summary>
        [DataMember]
        /// <summary>
        /// 是否自动断行
        /// </summary>
        public bool AutoWrap
        {
            get { return autoWrap; }
            set
            {
                if (value != autoWrap)
                {
                    AddUndo(this, "AutoWrap", autoWrap, value);
                    autoWrap = value;
                    RaisePropertyChanged("AutoWrap");
                    RaisePropertyChanged("TextWrapping");
                    RaisePropertyChanged("BaseWidthForPaper");
                    RaisePropertyChanged("BaseHeightForPaper");
                    RaisePropertyChanged("BaseWidthForPaperEdit");
                    RaisePropertyChanged("BaseHeightForPaperEdit");
                    RaisePropertyChanged("CilpVisibility");
                    RaisePropertyChanged("TextOrientation");

                }
            }

        }

        /// <summary>
        /// 显示字体镂空
        /// </summary>
        private bool showTextStroke;
        /// <summary>
        /// Turning the outline on or off refreshes every outline, inner-border and blur effect
        /// property.
        /// </summary>
        [DataMember]
        public bool ShowTextStroke
        {
            get { return showTextStroke; }
            set
            {
                if (value != showTextStroke)
                {
                    AddUndo(this, "ShowTextStroke", showTextStroke, value);
                    showTextStroke = value;
                    RaisePropertyChanged("ShowTextStroke");
                    RaisePropertyChanged("BorderShadowEffect");
                    RaisePropertyChanged("BorderShadowEffect1");
                    RaisePropertyChanged("BorderInnerEffect");
                    RaisePropertyChanged("BorderInnerEffect1");
                    RaisePropertyChanged("BorderEffect");
                    RaisePropertyChanged("BorderEffect1");
                }


            }
        }

        /// <summary>
        /// Outline colour, opaque red by default. It is copied into the outline and inner-border
        /// effects.
        /// </summary>
        Color textStroke = Color.FromArgb(255, 255, 0, 0);
        [DataMember]
        public Color Color
        {
            get { return textStroke; }
            set
            {
                if (value != textStroke)
                {
                    AddUndo(this, "Color", textStroke, value);
                    textStroke = value;

                    RaisePropertyChanged("Color");
                    RaisePropertyChanged("BorderInnerEffect");
                    RaisePropertyChanged("BorderInnerEffect1");
                    RaisePropertyChanged("BorderEffect");
                    RaisePropertyChanged("BorderEffect1");
                }
            }
        }
        /// <summary>
        /// Kept within 1 to 20 on both read and write. Example: 0 stores 1 and 35 stores 20. The
        /// undo step records the previous raw field and the clamped new value.
        /// </summary>
        double strenth = 1;
        [DataMember]
        public double Strenth
        {
            get { return Math.Min(20, Math.Max(1, strenth)); }
            set
            {
                if (value != strenth)
                {
                    AddUndo(this, "Strenth", strenth, Math.Min(20, Math.Max(1, value)));
                    strenth = Math.Min(20, Math.Max(1, value));
                    RaisePropertyChanged("Strenth");
                    RaisePropertyChanged("BorderShadowEffect");
                    RaisePropertyChanged("BorderShadowEffect1");
                    RaisePropertyChanged("BorderInnerEffect");
                    RaisePropertyChanged("BorderInnerEffect1");
                    RaisePropertyChanged("BorderShadowEffect");
                    RaisePropertyChanged("BorderShadowEffect1");
                }
            }
        }


        /// <summary>
        /// Created on first use: while the field is null, the colour assignment throws, and the
        /// catch block creates the effect. After that the same instance is reused with the current
        /// colour.
        /// </summary>
        OutlineEffect borderEffect;
        public OutlineEffect BorderEffect
        {
            get

            {

                // Returned only when the outline is enabled and effects are shown. Otherwise it
                // returns null, which removes the effect.
                if (this.ShowTextStroke && this.IsShowEffects())
                {
                    try
                    {
                        this.borderEffect.Color = this.textStroke;

                        return this.borderEffect;
                    }
                    catch
                    {
                        this.borderEffect = new OutlineEffect { Color = this.textStroke };
                        return this.borderEffect;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Preview binding that exposes the outline only while preview effects are shown.
        /// </summary>
        public OutlineEffect BorderEffect1
        {
            get
            {
                if (this.IsShowPreviewEffects())
                {
                    return BorderEffect;
                }
                else
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// Cached the same way as BorderEffect, but it also requires a Strenth above 1.
        /// </summary>
        MyfillborderEffect borderInnerEffect;
        public MyfillborderEffect BorderInnerEffect
        {
            get
            {

                if (this.ShowTextStroke && this.IsShowEffects() && Strenth > 1)
                {
                    try
                    {
                        borderInnerEffect.Bordercolor = this.textStroke;

                        return this.borderInnerEffect;
                    }
                    catch
                    {
                        borderInnerEffect = new MyfillborderEffect { Bordercolor = this.textStroke };

                        return this.borderInnerEffect;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Preview binding for the inner border, under the same strength condition.
        /// </summary>
        public MyfillborderEffect BorderInnerEffect1
        {
            get
            {
                if (this.IsShowPreviewEffects() && Strenth > 1)
                {
                    return BorderInnerEffect;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Blur whose radius equals the stored strength. It is cached like the other effects and is
        /// active only above strength 1.
        /// </summary>
        BlurEffect borderShadowEffect;
        public BlurEffect BorderShadowEffect
        {
            get
            {

                if (this.ShowTextStroke && this.IsShowEffects() && Strenth > 1)
                {
                    try
                    {
                        borderShadowEffect.Radius = this.strenth;

                        return this.borderShadowEffect;
                    }
                    catch
                    {
                        borderShadowEffect = new BlurEffect { Radius = this.strenth };

                        return this.borderShadowEffect;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Preview binding for the blur. It checks the raw field, while BorderShadowEffect checks
        /// the clamped property.
        /// </summary>
        public BlurEffect BorderShadowEffect1
        {
            get
            {
                if (this.IsShowPreviewEffects() && this.strenth > 1)
                {
                    return BorderShadowEffect;
                }
                else
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// Text extent measured at font size 400. Display width = baseWidth × fontSize / 400.
        /// </summary>
        public double baseWidth;

        [DataMember]
        public double BaseWidth
        {
            get
            {
                return baseWidth;
            }
            set
            {
                if (baseWidth != value)
                {
                    baseWidth = value;
                    RaisePropertyChanged("BaseWidthForPaper");
                    RaisePropertyChanged("BaseWidthForPaperEdit");
                    RaisePropertyChanged("BaseWidth");
                }
            }
        }
        /// <summary>
        /// Paper width in points (× 72 / 400), defined only while wrapping with a measured base.
        /// Example: 800 becomes 144. Otherwise it returns NaN.
        /// </summary>
        public double BaseWidthForPaper
        {
            get
            {
                if (!autoWrap || baseWidth == 0)
                {
                    return double.NaN;
                }
                return baseWidth * 72 / 400.0;
            }
            // An assigned value is stored as the raw baseWidth.
            set
            {
                if (baseWidth != value)
                {
                    baseWidth = value;
                    RaisePropertyChanged("BaseWidthForPaperEdit");
                    RaisePropertyChanged("BaseWidthForPaper");
                    RaisePropertyChanged("BaseWidth");
                }
            }
        }
        /// <summary>
        /// Like BaseWidthForPaper, it is NaN unless the layer is wrapping and has a measured base
        /// height.
        /// </summary>
        public double BaseHeightForPaper
        {
            get
            {
                if (!autoWrap || baseHeight == 0)
                {
                    return double.NaN;
                }
                return baseHeight * 72 / 400.0;
            }
            set
            {
                if (baseHeight != value)
                {
                    baseHeight = value;
                    RaisePropertyChanged("BaseHeightForPaper");
                }
            }
        }
        /// <summary>
        /// Read-only copy of BaseWidthForPaper for edit bindings. Assignments are ignored.
        /// </summary>
        public double BaseWidthForPaperEdit
        {
            get
            {
                if (!autoWrap || baseWidth == 0)
                {
                    return double.NaN;
                }
                return baseWidth * 72 / 400.0;
            }
            set
            {

            }
        }
        /// <summary>
        /// Unlike the other paper views, it is not gated by autoWrap or a zero base. It always
        /// returns baseHeight × 72 / 400.
        /// </summary>
        public double BaseHeightForPaperEdit
        {
            get
            {
                return baseHeight * 72 / 400.0;
            }
            set
            {
            }
        }
        /// <summary>
        /// Base height at font size 400. A value of 0 marks an unmeasured layer: UpdateSize treats
        /// the first non-zero value as initialisation, and the Height setter skips the font
        /// recompute.
        /// </summary>
        public double baseHeight;
        [DataMember]
        public double BaseHeight
        {
            get
            {
                return baseHeight;
            }
            set
            {
                if (baseHeight != value)
                {
                    baseHeight = value;
                    RaisePropertyChanged("BaseHeightForPaper");
                    RaisePropertyChanged("BaseHeightForPaperEdit");
                    RaisePropertyChanged("BaseHeight");
                }
            }
        }

        public double XmalFontsize { get; set; }

        public double XmalLineCount { get; set; }

        public double XmalCanvasTop { get; set; }

        public double XmalScaleY { get; set; }

        public double XmalParentHeight { get; set; }

        public string XmalFontFamily { get; set; }

        public double XmalActualHeight { get; set; }

        public double XmalScaleX { get; set; }

        public double XmalParentWidth { get; set; }

        internal void FinishEdit()
        {
        }

        public virtual string Path { get; set; }

        public virtual string OutLinePath { get; set; }

        

    }
}

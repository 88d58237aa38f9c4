/*
 * Draws a size label, a text container whose text defaults to "10cm" and which carries its own
 * stroke brush. Font size is stored as a pixel offset from the container height, so resizing the
 * height changes the text size. FontSizePT converts that sum to points through GlobalConfig.DPI.
 * Image lookups, usage tracking, image lists and disposal each handle the stroke alongside the
 * base container's brushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace ValriLia {
    [DataContract]
    public class SizeMarkContainer : TextContainer {
        /// <summary>
        /// Offset in pixels added to height to give the font size. It can be negative, and zero
        /// means the text is exactly as tall as the container.
        /// </summary>
        private double fontSize;
        private CustomerBrush stroke;
        private double strokeThickness;
        private bool _isContainerDisposed;

        public SizeMarkContainer() {
            // Undo is off while the defaults are set, so building a new mark records no undoable
            // steps. It is switched back on at the end.
            UndoManager.IsUndoEnable = false;
            width = 400;
            height = 40;
            strokeThickness = 3;
            Text = "10cm";
            fontSize = 0;
            stroke = new CustomerBrush(true, Visibility.Collapsed, false);
            stroke.TypeBrush = TypeBrush.SolidBrush;
            stroke.SolidColor = Colors.Black;
            UndoManager.IsUndoEnable = true;
        }
        #region 原始函数
        /// <summary>
        /// The base container is asked first. ForeFill and then Stroke are checked only when the
        /// base finds nothing, and a match needs an ImageBrush type and the same ImageBrushValue.
        /// </summary>
        public override ImageType GetImageType(ImageBrushValue imagebrush) {
            ImageType imagetype = base.GetImageType(imagebrush);
            if (imagetype != ImageType.NotFoundImage) {
                return imagetype;
            }
            if (ForeFill != null && ForeFill.ImageBrushValue != null && ForeFill.TypeBrush == TypeBrush.ImageBrush &&
                ForeFill.ImageBrushValue == imagebrush) {
                return ImageType.ForeFillBrushImage;
            }
            if (Stroke != null && Stroke.ImageBrushValue != null && Stroke.TypeBrush == TypeBrush.ImageBrush && 
                Stroke.ImageBrushValue == imagebrush) {
                return ImageType.StrokeBrushImage;
            }
            return ImageType.NotFoundImage;
        }

        public override bool IsFormatFirst() {
            return false;
        }


        public override void SetUsedTime(string imageid) {
            base.SetUsedTime(imageid);
            try {
                // Any exception from the stroke is swallowed, so a missing stroke image never
                // stops base tracking.
                Stroke.SetUsedTime(imageid, width, height);
            } catch { }
        }

        public override void SetUsedTime() {
            base.SetUsedTime();
            try {
                Stroke.SetUsedTime();
                // A cut entry with the current width and height is added only for images whose
                // source is among MoldViewModel.LayouterImages.
                if (MoldViewModel.LayouterImages.Contains(Stroke.ImageBrushValue.ImageFrom)) {
                    Stroke.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(Stroke.ImageBrushValue, new Size(width, height)));
                }
            } catch { }
        }

        public override double FontSizePT {
            get {
                // Example: height 40, offset 0, DPI 72 gives 40 / 96 * 72 * 72 / 72 = 30 pt.
                return (fontSize + height) / 96 * 72 * 72 / GlobalConfig.DPI;
            }
            set {
                // Inverse of the getter: 30 pt at DPI 72 gives 40 px, minus height 40, so the
                // offset is 0.
                fontSize = value * GlobalConfig.DPI / 72 / 72 * 96 - height;
                this.RaisePropertyChanged("FontSize");
                this.RaisePropertyChanged("FontSizePT");
                this.RaisePropertyChanged("TextVisibility");
            }
        }

        public override double FontSize {
            get {
                // The offset is in pixels, matching the pixel size that FontSizePT converts to points.
                // The result is clamped at zero, so a large negative offset hides the text.
                return Math.Max(0, height + fontSize);
            }
            set {
                fontSize = value;
            }
        }

        public override void GetTextContainers(List<ContainerBase> texts) {
            // Only this container is added, because it holds no child text containers.
            texts.Add(this);
        }
        [DataMember]
        public double FontSize1 {
            get {
                return fontSize;
            }
            set {
                fontSize = value;
            }
        }

        public Visibility TextVisibility {
            get {
                // Text is hidden exactly when FontSize clamps to zero, that is when height plus
                // offset is zero or less. The setter ignores assignments.
                if (FontSize == 0) {
                    return Visibility.Collapsed;
                } else {
                    return Visibility.Visible;
                }
            }
            set {
            }
        }

        #region 公开属性



        [DataMember]
        public override double Width {
            get {
                // The getter returns at least 1 and rounds to a whole pixel.
                if (width < 1) return 1;
                return Math.Round(width, 0);
            }
            set {
                // Values no larger than twice the border thickness are ignored. So are values
                // above 30000, and an unchanged value raises no notifications.
                if (value <= borderThickness * 2) return;
                if (width != value && value <= 30000) {
                    width = value;
                    this.RaisePropertyChanged("Width");
                    this.RaisePropertyChanged("ClipRect");
                    this.RaisePropertyChanged("ClipRect1");
                    this.RaisePropertyChanged("MaskImageBrush");
                    this.RaisePropertyChanged("Mask");
                }
            }
        }


        internal override void ReplaceR2N() {
            // Each carriage return becomes a newline, so "\r\n" turns into "\n\n".
            Text = Text.Replace("\r", "\n");
        }

        [DataMember]
        public override double Height {
            get {
                if (height < 1) return 1;
                return Math.Round(height, 0);
            }
            set {
                if (value <= borderThickness * 2) return;
                if (height != value && value <= 30000) {
                    height = value;
                    this.RaisePropertyChanged("Height");
                    this.RaisePropertyChanged("ClipRect");
                    this.RaisePropertyChanged("ClipRect1");
                    this.RaisePropertyChanged("MaskImageBrush");
                    this.RaisePropertyChanged("Mask");
                    // Font notifications are raised here, unlike in Width, because the font size
                    // is derived from the height.
                    this.RaisePropertyChanged("FontSize");
                    this.RaisePropertyChanged("FontSizePT");
                    this.RaisePropertyChanged("TextVisibility");
                }
            }
        }



        #region 线条

        [DataMember]
        public CustomerBrush Stroke {
            get {
                return stroke;
            }
            set {
                stroke = value;
                this.RaisePropertyChanged("Stroke");
            }
        }

        [DataMember]
        public double StrokeThickness {
            get {
                return strokeThickness;
            }
            set {
                // The thickness never drops below 2, even after scaling down.
                strokeThickness = Math.Max(2, value);
                this.RaisePropertyChanged("StrokeThickness");
            }
        }

        #endregion

        #endregion
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue) {
            // The smaller of the two factors is used. Example: factors 2 and 4 give scale 2, so a
            // thickness of 6 becomes 3. Strenth is truncated to an int.
            double scale = Math.Min(widthscaleValue, heightscaleValue);
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
            Strenth = (int)(Strenth / scale);

            StrokeThickness = StrokeThickness / scale;
        }

        public override void MakeBrush() {
            // The stroke brush is built before the base brushes.
            stroke.MakeBrush();
            base.MakeBrush();
        }

        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage) {
            List<string> rs = base.GetImageNameList(isincludeBrushTypeNotImage);
            try {
                // A failure to get the stroke file name is ignored, leaving the base list as is.
                rs.Add(stroke.getfilename(isincludeBrushTypeNotImage));
            }
            catch { }
            // Drops nulls and names without a dot, then removes duplicates.
            rs = (from p in rs
                  where p != null && p.Contains(".")
                  select p).Distinct().ToList();
            return rs;
        }
        public override List<BaseImage> GetImages() {
            List<BaseImage> re = base.GetImages();
            BaseImage img = stroke.GetImage();
            // The stroke image is added only if it exists and is not already listed.
            if (img != null && !re.Contains(img)) {
                re.Add(img);
            }
            return re;
        }

        public override void GetContainerTextsForReplace(List<string> texts) {
            // Empty text and text already in the list are skipped.
            if (!string.IsNullOrEmpty(Text) && !texts.Contains(Text)) {
                texts.Add(Text);
            }
        }

        public override void ReplaceAllText(string oldtext, string newtext, Type type) {
            // Only a match of the whole text, requested for the string type, is replaced.
            if (oldtext == text && type == typeof(string)) {
                updateText(newtext);
            }
        }
        public override void ReplaceText(string searchtext, string newtext, bool isignoreupper) {
            // String.Replace swaps every occurrence, matching case exactly.
            Text = Text.Replace(searchtext, newtext);
        }
#endregion


#region IDispose
        protected override void Dispose(bool disposing) {
            // The flag makes repeated calls do nothing. It is set even when disposing is false, so
            // later managed cleanup is then skipped.
            if (!_isContainerDisposed) {
                if (disposing) {
                    if (stroke != null) {
                        // The stroke is disposed before the property is cleared, while the
                        // reference is still held.
                        stroke.Dispose();
                    }
                    ForeFill = null;
                    Stroke = null;
                    base.Dispose(disposing);
                }
            }
            _isContainerDisposed = true;
        }
#endregion 

    }
}

/*
 * A text cell for a table grid. It stores its row, column and spans, a vertical text alignment and
 * a focus flag. It derives from the spans whether the cell is visible and hittable: a span below 1
 * makes it neither. Its two constructors size the font either from the text length or from a 55 by
 * 16 box fitted into the cell. The border is drawn only on the right and bottom sides and is
 * dropped on the side the cell is aligned to. Text replacement works either on the whole text or
 * character by character through a lookup string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
using System.Windows.Media.Effects;


namespace ValriLia
{
    [DataContract]
    public class GridTextContainer : TextContainer
    {
        private bool isFocused = false;
        private HorizontalAlignment leftrightPosition;
        private VerticalAlignment topbottomPosition;
        private int row;
        private int column;
        private int rowSpan = 1;
        private int columnSpan = 1;
        private VerticalAlignment textVAlign = System.Windows.VerticalAlignment.Center;
        public GridTextContainer(string tx, double _width, double _height)
        {
            Row = 1;
            Column = 1;
            Text = tx;
            width = _width;
            height = _height;
            // The font size is the width divided by the text length less two, with a divisor of at
            // least 1. Example: width 120 and "ABCDEF" give 120 / 4 = 30, and the line height is
            // 37.5.
            FontSize = _width / Math.Max(tx.Length - 2, 1);
            LineHeight = FontSize * 1.25;
            Fill.IsText = true;
            Fill.CanTile = Visibility.Visible;
            PaddingBottom = 0;
            PaddingLeft = 0;
            PaddingRight = 0;
            PaddingTop = 0;
            textVAlign = System.Windows.VerticalAlignment.Top;
            BorderThickness = 0;
            BorderBrush.SolidColor = Colors.Black;
            base.MakeBrush();
        }
        public GridTextContainer(int row, int column, double _width, double _height)
        {
            Row = row;
            Column = column;
            width = _width;
            height = _height;
            if (_width > 16 && _height > 16)
            {
                // Leaving room for 8 of padding per side, a 55 by 16 reference box is fitted into
                // the cell less 16 each way, and the font size is one sixth of the fitted width.
                // Cells of 16 or less in either dimension use their full size instead.
                Size csize = Helps.FitTosize(new Size(55, 16), new Size(_width - 16, _height - 16));
                FontSize = csize.Width / 6;
            }
            else
            {
                Size csize = Helps.FitTosize(new Size(55, 16), new Size(_width, _height));
                FontSize = csize.Width / 6;
            }
            LineHeight = FontSize * 1.25;
            Fill.IsText = true;
            Fill.CanTile = Visibility.Visible;
            PaddingBottom = 8;
            PaddingLeft = 8;
            PaddingRight = 8;
            PaddingTop = 8;
            textVAlign = System.Windows.VerticalAlignment.Top;
            base.MakeBrush();
        }


        internal override void ReplaceR2N()
        {
            // Carriage returns become line feeds, so "\r\n" becomes two line feeds.
            this.Text = this.Text.Replace("\r", "\n");
        }
        //文本换回车，是否可以换墨底，
        public override bool IsFormatBackground()
        {
            // Grid cells never take the background formatting path.
            return false;
        }
        public override double FontSizePT
        {
            get
            {
                // Converts pixels to points at GlobalConfig.DPI; at 96 DPI, 16 pixels are 12
                // points.
                return this.FontSize * 72 / GlobalConfig.DPI;
            }
            set
            {
                double s = value / this.FontSizePT;
                this.FontSize = value * GlobalConfig.DPI / 72;
            }
        }
        //替换成对应的文本
        public override void ReplaceSplitText(string newtext)
        {
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char ch = chars[i];
                // A character's index in MoldViewModel.TextEnum selects the character at the same
                // index in newtext. Characters not in TextEnum, or whose index is past the end of
                // newtext, stay unchanged.
                int oldid = MoldViewModel.TextEnum.IndexOf(ch);
                if (oldid != -1 && oldid < newtext.Length)
                {
                    // Each position is mapped once from the original text, so a replaced character
                    // is not mapped again.
                    chars[i] = newtext[oldid];
                }
            }
            this.Text = new string(chars);
        }
        public override void MakeBrush()
        {
            // Only the fill and the fore fill are rebuilt, not the base container's other brushes.
            Fill.MakeBrush();
            ForeFill.MakeBrush();
        }
        public override void ReplaceAllText(string oldtext, string newtext, System.Type type)
        {

            // Replaces only when the whole text equals oldtext and the requested type is string.
            if (oldtext == text && type == typeof(string))
            {
                updateText(newtext);
            }
        }
        public bool IsFocused
        {
            get { return isFocused; }
            set
            {
                isFocused = value;
                RaisePropertyChanged("IsFocused");
            }
        }

        [DataMember]
        public HorizontalAlignment LeftRightPosition
        {
            get { return leftrightPosition; }
            set
            {
                leftrightPosition = value;
                // Notifies BorderThick, which is computed from this value.
                RaisePropertyChanged("BorderThick");
            }
        }

        [DataMember]
        public VerticalAlignment TopBottomPosition
        {
            get { return topbottomPosition; }
            set
            {
                topbottomPosition = value;
                RaisePropertyChanged("BorderThick");
            }
        }
        public override Thickness BorderThick
        {
            get
            {
                // The right side gets no border when the cell is aligned Right, and the bottom
                // none when it is aligned Bottom; left and top are always 0.
                double left = leftrightPosition == HorizontalAlignment.Right ? 0 : this.borderThickness;
                double topvalue = topbottomPosition == System.Windows.VerticalAlignment.Bottom ? 0 : this.borderThickness;
                return new Thickness(0, 0, left, topvalue);
            }
        }

        [DataMember]
        public int Row
        {
            get { return row; }
            set
            {
                row = value; RaisePropertyChanged("Row");
            }
        }

        [DataMember]
        public int Column
        {
            get { return column; }
            set
            {
                column = value; RaisePropertyChanged("Column");
            }
        }
        [DataMember]
        public int RowSpan
        {
            get { return rowSpan; }
            set
            {
                rowSpan = value; RaisePropertyChanged("RowSpanForDisplay"); RaisePropertyChanged("CellOpacity");
                RaisePropertyChanged("IsCellHitable");
            }
        }
        public int RowSpanForDisplay
        {
            // Spans below 1 are shown as 1, so the layout never receives a zero span.
            get { if (rowSpan >= 1)return rowSpan; return 1; }
        }

        [DataMember]
        public int ColumnSpan
        {
            get { return columnSpan; }
            set
            {
                columnSpan = value; RaisePropertyChanged("ColumnSpanForDisplay"); RaisePropertyChanged("CellOpacity");
                RaisePropertyChanged("IsCellHitable");
            }
        }
        public int ColumnSpanForDisplay
        {
            get { if (columnSpan >= 1)return columnSpan; return 1; }
        }
        public double CellOpacity
        {
            // A span below 1 hides the cell, and IsCellHitable turns false with it; both are
            // notified from the span setters.
            get { if (rowSpan < 1 || columnSpan < 1)return 0; return 1; }
        }
        public bool IsCellHitable
        {
            get { if (rowSpan >= 1 && columnSpan >= 1)return true; return false; }
        }
        /// <summary>
        /// 文本垂直对齐方式
        /// </summary>
        [DataMember]
        public VerticalAlignment TextVAlign
        {
            get { return textVAlign; }
            set { textVAlign = value; RaisePropertyChanged("TextVAlign"); }
        }

    }
}

// Stands in for Silverlight 5's System.Windows value types and enums: Thickness, CornerRadius, GridLength, Duration,
// FontWeight(s), FontStyle(s), FontStretch(es), TextDecorations, Visibility, alignments (no registry serves Silverlight).
using System.Globalization;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }
    public enum TextTrimming { None, WordEllipsis }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum LineStackingStrategy { MaxHeight, BlockLineHeight, BaselineToBaseline }
    public enum DurationType { Automatic, TimeSpan, Forever }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this() { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static bool operator ==(Thickness a, Thickness b) { return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom; }
        public static bool operator !=(Thickness a, Thickness b) { return !(a == b); }
        public override bool Equals(object o) { return o is Thickness && this == (Thickness)o; }
        public override int GetHashCode() { return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode(); }
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return Left.ToString(c) + "," + Top.ToString(c) + "," + Right.ToString(c) + "," + Bottom.ToString(c);
        }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this() { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft) : this()
        {
            TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft;
        }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
        public static bool operator ==(CornerRadius a, CornerRadius b) { return a.TopLeft == b.TopLeft && a.TopRight == b.TopRight && a.BottomRight == b.BottomRight && a.BottomLeft == b.BottomLeft; }
        public static bool operator !=(CornerRadius a, CornerRadius b) { return !(a == b); }
        public override bool Equals(object o) { return o is CornerRadius && this == (CornerRadius)o; }
        public override int GetHashCode() { return TopLeft.GetHashCode() ^ TopRight.GetHashCode() ^ BottomRight.GetHashCode() ^ BottomLeft.GetHashCode(); }
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return TopLeft.ToString(c) + "," + TopRight.ToString(c) + "," + BottomRight.ToString(c) + "," + BottomLeft.ToString(c);
        }
    }

    public struct GridLength
    {
        readonly double value;
        readonly GridUnitType type;
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        /// <summary>
        /// No range check is made here: a negative, NaN or infinite value is stored as given,
        /// whereas Silverlight's GridLength throws ArgumentException for such values.
        /// </summary>
        public GridLength(double value, GridUnitType type) { this.value = type == GridUnitType.Auto ? 1.0 : value; this.type = type; }
        public static GridLength Auto { get { return new GridLength(1.0, GridUnitType.Auto); } }
        public double Value { get { return value; } }
        public GridUnitType GridUnitType { get { return type; } }
        public bool IsAuto { get { return type == GridUnitType.Auto; } }
        public bool IsStar { get { return type == GridUnitType.Star; } }
        public bool IsAbsolute { get { return type == GridUnitType.Pixel; } }
        public static bool operator ==(GridLength a, GridLength b) { return a.value == b.value && a.type == b.type; }
        public static bool operator !=(GridLength a, GridLength b) { return !(a == b); }
        public override bool Equals(object o) { return o is GridLength && this == (GridLength)o; }
        public override int GetHashCode() { return value.GetHashCode() ^ (int)type; }
        public override string ToString()
        {
            if (IsAuto) return "Auto";
            string v = value.ToString(CultureInfo.InvariantCulture);
            return IsStar ? (value == 1 ? "*" : v + "*") : v;
        }
    }

    public struct Duration
    {
        readonly TimeSpan timeSpan;
        readonly DurationType type;
        public Duration(TimeSpan timeSpan) { this.timeSpan = timeSpan; type = DurationType.TimeSpan; }
        Duration(DurationType type) { timeSpan = TimeSpan.Zero; this.type = type; }
        public static Duration Automatic { get { return new Duration(DurationType.Automatic); } }
        public static Duration Forever { get { return new Duration(DurationType.Forever); } }
        public bool HasTimeSpan { get { return type == DurationType.TimeSpan; } }
        public TimeSpan TimeSpan
        {
            get { if (!HasTimeSpan) throw new InvalidOperationException("This Duration has no TimeSpan."); return timeSpan; }
        }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
        public static bool operator ==(Duration a, Duration b) { return a.type == b.type && a.timeSpan == b.timeSpan; }
        public static bool operator !=(Duration a, Duration b) { return !(a == b); }
        public override bool Equals(object o) { return o is Duration && this == (Duration)o; }
        public override int GetHashCode() { return timeSpan.GetHashCode() ^ (int)type; }
        public override string ToString() { return HasTimeSpan ? timeSpan.ToString() : type.ToString(); }
    }

    public struct FontWeight
    {
        internal FontWeight(int weight) : this() { Weight = weight; }
        internal int Weight { get; private set; }
        public static bool operator ==(FontWeight a, FontWeight b) { return a.Weight == b.Weight; }
        public static bool operator !=(FontWeight a, FontWeight b) { return a.Weight != b.Weight; }
        public override bool Equals(object o) { return o is FontWeight && this == (FontWeight)o; }
        public override int GetHashCode() { return Weight; }
        public override string ToString()
        {
            foreach (var p in typeof(FontWeights).GetProperties())
                if ((FontWeight)p.GetValue(null, null) == this) return p.Name;
            return Weight.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight(100); } }
        public static FontWeight ExtraLight { get { return new FontWeight(200); } }
        public static FontWeight Light { get { return new FontWeight(300); } }
        public static FontWeight Normal { get { return new FontWeight(400); } }
        public static FontWeight Medium { get { return new FontWeight(500); } }
        public static FontWeight SemiBold { get { return new FontWeight(600); } }
        public static FontWeight Bold { get { return new FontWeight(700); } }
        public static FontWeight ExtraBold { get { return new FontWeight(800); } }
        public static FontWeight Black { get { return new FontWeight(900); } }
        public static FontWeight ExtraBlack { get { return new FontWeight(950); } }
    }

    public struct FontStyle
    {
        internal FontStyle(int style) : this() { Style = style; }
        internal int Style { get; private set; }
        public static bool operator ==(FontStyle a, FontStyle b) { return a.Style == b.Style; }
        public static bool operator !=(FontStyle a, FontStyle b) { return a.Style != b.Style; }
        public override bool Equals(object o) { return o is FontStyle && this == (FontStyle)o; }
        public override int GetHashCode() { return Style; }
        public override string ToString() { return Style == 0 ? "Normal" : "Italic"; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(0); } }
        public static FontStyle Italic { get { return new FontStyle(2); } }
    }

    public struct FontStretch
    {
        internal FontStretch(int stretch) : this() { Stretch = stretch; }
        internal int Stretch { get; private set; }
        public static bool operator ==(FontStretch a, FontStretch b) { return a.Stretch == b.Stretch; }
        public static bool operator !=(FontStretch a, FontStretch b) { return a.Stretch != b.Stretch; }
        public override bool Equals(object o) { return o is FontStretch && this == (FontStretch)o; }
        public override int GetHashCode() { return Stretch; }
    }

    public static class FontStretches
    {
        /// <summary>
        /// Only Condensed, Normal and Expanded exist in this stub. Silverlight's FontStretches also
        /// defines the ultra, extra and semi condensed and expanded stretches and Medium.
        /// </summary>
        public static FontStretch Condensed { get { return new FontStretch(3); } }
        public static FontStretch Normal { get { return new FontStretch(5); } }
        public static FontStretch Expanded { get { return new FontStretch(7); } }
    }

    public sealed class TextDecorationCollection
    {
        internal TextDecorationCollection(string name) { Name = name; }
        internal string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public static class TextDecorations
    {
        static readonly TextDecorationCollection underline = new TextDecorationCollection("Underline");
        public static TextDecorationCollection Underline { get { return underline; } }
    }
}

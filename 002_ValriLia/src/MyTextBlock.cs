/*
 * Lays out a string inside a templated control in one of four ways: horizontally, as vertical
 * columns in either direction, or with each line reversed. It does this by filling the Inlines of
 * the template's TextBlock part named "TT". Every property callback returns early until
 * OnApplyTemplate has found that part; after that, each change goes straight to it, and
 * updatVisual replays all current values once. verttext remaps characters through ToSBC or
 * changeor, builds a grid of cells and emits each cell through reWriteTextBlock. setfontclass
 * chooses the family, source and padding from FontClass and writes a derived baseline back into
 * it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public class MyTextBlock : Control
    {
        public MyTextBlock()
        {
            // The default style for this key must supply a TextBlock named "TT", because
            // updatVisual uses m_TT without a null check.
            this.DefaultStyleKey = typeof(MyTextBlock);
        }
        /// <summary>
        /// Returns the inner TextBlock's BaselineOffset. Before the template is applied m_TT is
        /// null; that exception, like any other, is swallowed and the caller gets 0.
        /// </summary>
        public double GetBaseLine()
        {
            try
            {
                return m_TT.BaselineOffset;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Values set before this point were ignored by the callbacks because m_TT was null, so
        /// updatVisual applies all of them here once the part exists.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.m_TT = this.GetTemplateChild("TT") as TextBlock;
            updatVisual();
        }

        public FontClass FontClass
        {
            get { return (FontClass)GetValue(FontClassProperty); }
            set { SetValue(FontClassProperty, value); }
        }
        public static DependencyProperty FontClassProperty =
           DependencyProperty.Register("FontClass", typeof(FontClass), typeof(MyTextBlock), new PropertyMetadata(new PropertyChangedCallback(FontClassPropertyChanged)));
        /// <summary>
        /// Only a non-null FontClass is pushed at once; the default font that setfontclass gives a
        /// null FontClass is applied only through updatVisual.
        /// </summary>
        private static void FontClassPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock mTT = d as MyTextBlock;
            if (mTT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                mTT.setfontclass();
            }
        }

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }
        /// <summary>
        /// Default line height is 13. As with alignment, underline, weight and style, a change is
        /// copied to m_TT without re-running verttext.
        /// </summary>
        public static DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(MyTextBlock), new PropertyMetadata((double)13, new PropertyChangedCallback(LineHeightPropertyChanged)));
        private static void LineHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock TT = d as MyTextBlock;
            if (TT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                TT.m_TT.LineHeight = (double)e.NewValue;
            }
        }

        public TextAlignment TextAlign
        {
            get { return (TextAlignment)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }
        public static DependencyProperty TextAlignProperty = DependencyProperty.Register("TextAlign", typeof(TextAlignment), typeof(MyTextBlock), new PropertyMetadata(TextAlignment.Left, new PropertyChangedCallback(TextAlignPropertyChanged)));
        private static void TextAlignPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock TT = d as MyTextBlock;
            if (TT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                TT.m_TT.TextAlignment = (TextAlignment)e.NewValue;
            }
        }
        /// <summary>
        /// IsUnderLine, IsBold and IsItalic each map true/false to one TextBlock setting. The
        /// settings are Underline or no decorations, Bold or Normal weight, and Italic or Normal
        /// style. updatVisual repeats the same mappings, so both places must change together.
        /// </summary>
        public bool IsUnderLine
        {
            get { return (bool)GetValue(IsUnderLineProperty); }
            set { SetValue(IsUnderLineProperty, value); }
        }
        public static DependencyProperty IsUnderLineProperty = DependencyProperty.Register("IsUnderLine", typeof(bool), typeof(MyTextBlock), new PropertyMetadata(new PropertyChangedCallback(IsUnderLinePropertyChanged)));
        private static void IsUnderLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock TT = d as MyTextBlock;
            if (TT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                if ((bool)e.NewValue)
                    TT.m_TT.TextDecorations = TextDecorations.Underline;
                else
                    TT.m_TT.TextDecorations = null;
            }
        }
        public bool IsBold
        {
            get { return (bool)GetValue(IsBoldProperty); }
            set { SetValue(IsBoldProperty, value); }
        }
        public static DependencyProperty IsBoldProperty = DependencyProperty.Register("IsBold", typeof(bool), typeof(MyTextBlock), new PropertyMetadata(new PropertyChangedCallback(IsBoldPropertyChanged)));
        private static void IsBoldPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock TT = d as MyTextBlock;
            if (TT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                if ((bool)e.NewValue)
                    TT.m_TT.FontWeight = FontWeights.Bold;
                else
                    TT.m_TT.FontWeight = FontWeights.Normal;
            }
        }
        public bool IsItalic
        {
            get { return (bool)GetValue(IsItalicProperty); }
            set { SetValue(IsItalicProperty, value); }
        }
        public static DependencyProperty IsItalicProperty = DependencyProperty.Register("IsItalic", typeof(bool), typeof(MyTextBlock), new PropertyMetadata(new PropertyChangedCallback(IsItalicPropertyChanged)));

        private static void IsItalicPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock TT = d as MyTextBlock;
            if (TT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                if ((bool)e.NewValue)
                    TT.m_TT.FontStyle = FontStyles.Italic;
                else
                    TT.m_TT.FontStyle = FontStyles.Normal;
            }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MyTextBlock), new PropertyMetadata(new PropertyChangedCallback(TextPropertyChanged)));
        /// <summary>
        /// Any Text change, including to null, re-runs the whole layout. verttext treats null as an
        /// empty string, except in Center mode, where the value is assigned as is.
        /// </summary>
        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock TT = d as MyTextBlock;
            if (TT.m_TT == null)
                return;
            TT.verttext();
        }

        /// <summary>
        /// The template's "TT" TextBlock. It is null until OnApplyTemplate, and every callback
        /// checks it before use.
        /// </summary>
        TextBlock m_TT;
        private void updatVisual()
        {
            if (IsBold)
                m_TT.FontWeight = FontWeights.Bold;
            else
                m_TT.FontWeight = FontWeights.Normal;
            if (IsUnderLine)
                m_TT.TextDecorations = TextDecorations.Underline;
            else
                m_TT.TextDecorations = null;
            if (IsItalic)
                m_TT.FontStyle = FontStyles.Italic;
            else
                m_TT.FontStyle = FontStyles.Normal;
            m_TT.TextAlignment = TextAlign;
            m_TT.LineHeight = LineHeight;
            verttext();//注意此函数会重载Text
            // setfontclass runs last, after verttext has filled the inlines, and reads
            // m_TT.BaselineOffset to derive FontClass.BaseLineOffset.
            setfontclass();
        }

        /// <summary>
        /// 设置文本屬性
        /// <para>内边距计算</para>
        /// </summary>
        private void setfontclass()
        {
            // A local FontClass uses its own family and source, with padding from its Width and
            // Height. A non-local one with FontGroup above 1 borrows the first local font of the
            // same group. Anything else, including a null FontClass, gets the default family,
            // fixed padding and no font source. The family is set on this control; source and
            // padding go to m_TT.
            if (FontClass != null)
            {
                if (FontClass.IsLocal == true)
                {
                    m_TT.FontSource = FontClass.FontSource;
                    if (FontClass.FontSource == null)
                    {
                        this.FontFamily = new FontFamily(FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                    }
                    else
                    {
                        this.FontFamily = new FontFamily(FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                    }
                    // Padding example: Width 0 and Height 0 give left (40+0)*0.18 = 7.2 and top
                    // (10+0)*0.18 = 1.8; right is 7.2 and bottom is 1.8. A Width below -40 clamps
                    // the left side to 0.
                    m_TT.Padding = new Thickness(Math.Max(40 + FontClass.Width, 0) * 0.18,
                        Math.Max(10 + FontClass.Height, 0) * 0.18, (16 - 8.8), (7 - 5.2));
                    try
                    {
                        // Subtracts the top padding from the TextBlock baseline and scales the
                        // result by 400/72. With BaselineOffset 20 and Height 0 this is (20 - 1.8)
                        // * 400 / 72 ≈ 101.1. Any exception leaves the stored value unchanged.
                        FontClass.BaseLineOffset = ((m_TT.BaselineOffset - Math.Max(10 + FontClass.Height, 0) * 0.18) * 400 / 72);

                    }
                    catch { }
                }
                else if (FontClass.FontGroup > 1)//如果是备用字体。
                {
                    // Picks the first entry of MoldViewModel.Fonts that is local, shares this
                    // FontGroup, and has a FontFamily different from this FontClass's ID. Padding
                    // and BaseLineOffset then come from that entry instead.
                    FontClass fc = MoldViewModel.Fonts.FirstOrDefault(p => p.IsLocal &&
                        p.FontGroup == FontClass.FontGroup && p.FontFamily != FontClass.ID);
                    if (fc != null)
                    {
                        this.FontFamily = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                        m_TT.FontSource = fc.FontSource;
                        m_TT.Padding = new Thickness(Math.Max(40 + fc.Width, 0) * 0.18,
                        Math.Max(10 + fc.Height, 0) * 0.18, (16 - 8.8), (7 - 5.2));
                        try
                        {
                            fc.BaseLineOffset = ((m_TT.BaselineOffset - Math.Max(10 + fc.Height, 0) * 0.18) * 400 / 72);

                        }
                        catch { }
                    }
                    else
                    {
                        this.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                        // Same fixed padding as the branches below. The return has no effect on
                        // what is set, because nothing follows the outer if.
                        m_TT.Padding = new Thickness(5.58, 10.44, 7.2, 1.8);
                        m_TT.FontSource = null;
                        return;
                    }
                }
                else
                {
                    this.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                    m_TT.Padding = new Thickness(5.58, 10.44, 7.2, 1.8);
                    m_TT.FontSource = null;
                }
            }
            else
            {
                this.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                m_TT.Padding = new Thickness(5.58, 10.44, 7.2, 1.8);
                m_TT.FontSource = null;
            }
        }
        /// <summary>
        /// Reuses TextAlignment as a layout mode for verttext. Center shows Text unchanged and
        /// Justify reverses each line. Left stacks lines as vertical columns from right to left,
        /// and any other value stacks them from left to right.
        /// </summary>
        public TextAlignment TextOrientation
        {
            get { return (TextAlignment)GetValue(TextOrientationProperty); }
            set
            {
                SetValue(TextOrientationProperty, value);
            }
        }
        public static DependencyProperty TextOrientationProperty =
            DependencyProperty.Register("TextOrientation", typeof(TextAlignment), typeof(MyTextBlock), new PropertyMetadata(TextAlignment.Left, new PropertyChangedCallback(TextOrientationPropertyChanged)));
        private static void TextOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock TT = d as MyTextBlock;
            if (TT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                TT.verttext();
            }
        }

        /// <summary>
        /// Swaps each character found in d1 with the character at the same index in d2, and the
        /// reverse. Mirrored pairs therefore trade places before verttext reverses a line, and
        /// other characters pass through unchanged. Example: "(a]" becomes ")a[".
        /// </summary>
        private static string changeor(string input)
        {
            char[] str = input.ToCharArray();
            // The two strings must stay the same length and aligned index by index, because each
            // lookup uses an index from the other string.
            string d1 = "〔《「『〖【（［｛({[“<→/‘";
            string d2 = "〕》」』〗】）］｝)}]”>←＼’";
            for (int i = 0; i < str.Length; i++)
            {
                if (d1.Contains(str[i]))
                {
                    str[i] = d2[d1.IndexOf(str[i])];
                }
                else if (d2.Contains(str[i]))
                {
                    str[i] = d1[d2.IndexOf(str[i])];
                }
            }
            return new string(str);

        }
        /// <summary>
        /// 竖排文本：按换行拆分成列，再按列重排每个字符，空位填占位符。
        /// </summary>
        public void verttext()

        {
            // Center assigns Text directly, which replaces any Inlines left from an earlier
            // layout. Other modes turn each '\r' into a marker char, remap characters and split on
            // the marker, so each '\r'-separated line becomes one row.
            string st0 = "";
            if (TextOrientation == TextAlignment.Center)
            {
                m_TT.Text = Text;
                return;
            }
            else if (TextOrientation == TextAlignment.Justify)
            {
                st0 = changeor((Text ?? "").Replace('\r', '鬞'));
            }
            else
            {
                st0 = ToSBC((Text ?? "").Replace('\r', '鬞'));
            }
            string[] strs = st0.Split('鬞');
            int MaxCount = 0;
            int row = Helps.Count(strs);
            string tt2;
            if (TextOrientation != TextAlignment.Justify)
            {
                foreach (string t2 in strs)
                    MaxCount = Math.Max(Helps.Count(t2), MaxCount);

                // Left/Right modes: zi[line, position] holds one cell per character. A cell is a
                // char, or a two-char string when the first char is one of the three values tested
                // below. Cells past a line's end get the placeholder '㟗'. For lines "ab" and "c",
                // MaxCount is 2, the grid is 2x2, and zi[1,1] is '㟗'.
                object[,] zi = new object[row, MaxCount];
                for (int j = 0; j < row; j++)
                {

                    tt2 = strs[j];

                    char[] strc = tt2.ToCharArray();
                    int tt3 = 0;
                    for (int i = 0; i < MaxCount; i++)
                    {
                        if (i < Helps.Count(strc))
                        {
                            // This char and the next one form a single cell, and i skips the
                            // second. A line with such pairs therefore fills fewer cells, its last
                            // cells stay null, and null cells are later drawn as the placeholder.
                            if (strc[i] == 55357 || strc[i] == 55356 || strc[i] == 55358)
                            {
                                zi[j, tt3] = strc[i].ToString() + strc[i + 1].ToString();
                                i++;
                            }
                            else
                                zi[j, tt3] = strc[i];
                        }
                        else
                            zi[j, tt3] = '㟗';
                        tt3++;
                    }
                }
                m_TT.Inlines.Clear();
                int tt4, i2;
                int k;
                // Each grid column k becomes one visual line, with a LineBreak between lines. As a
                // result, each source line reads top to bottom as a vertical column.
                for (k = 0; k < MaxCount; k++)
                {
                    tt4 = 0;
                    for (i2 = 0; i2 < row; i2++)
                    {
                        if (zi[i2, k] == null || zi[i2, k].ToString() == "鬞")
                            tt4++;
                    }
                    // Layout ends at the first column whose cells are all null or the marker.
                    // Columns of placeholders do not end it.
                    if (tt4 == row)
                        break;
                    else
                    {
                        if (k != 0)
                        {
                            m_TT.Inlines.Add(new LineBreak());
                        }
                        // Left reads rows from last to first, so the first source line lands at
                        // the right end of each visual line. Any other mode keeps source order and
                        // places it at the left.
                        if (TextOrientation == TextAlignment.Left)
                        {
                            for (int i1 = row - 1; i1 >= 0; i1--)
                            {
                                if (zi[i1, k] == null)
                                    reWriteTextBlock('㟗');
                                else
                                    reWriteTextBlock(zi[i1, k]);

                            }
                        }
                        else
                        {
                            for (int i1 = 0; i1 < row; i1++)
                            {
                                if (zi[i1, k] == null)
                                    reWriteTextBlock('㟗');
                                else
                                    reWriteTextBlock(zi[i1, k]);
                            }
                        }
                    }
                }
            }

            else
            {
                foreach (string t1 in strs)
                    MaxCount = Math.Max(Helps.Count(t1), MaxCount);
                // Justify mode: a char grid whose unfilled cells stay '\0'. The output loop skips
                // those cells, so shorter lines are not padded.
                char[,] zi = new char[row, MaxCount];
                for (int j = 0; j < row; j++)
                    for (int i = 0; i < MaxCount; i++)
                    {
                        tt2 = strs[j];
                        char[] strc = tt2.ToCharArray();
                        if (i < Helps.Count(strc))
                            zi[j, i] = strc[i];
                    }

                m_TT.Inlines.Clear();
                for (int i = 0; i < row; i++)
                {
                    // Walks each row from its end, so every line comes out reversed. Example:
                    // "(ab" becomes ")ab" through changeor and is emitted as "ba)", so the bracket
                    // still faces the text.
                    for (int j = MaxCount - 1; j >= 0; j--)
                    {
                        if (zi[i, j] != 0)
                        {
                            // When the preceding char is one of the three pair-start values, both
                            // chars are emitted in their original order as one Run and j skips the
                            // first. This keeps the reversal from splitting the pair.
                            if (j != 0 && (zi[i, j - 1] == 55357 || zi[i, j - 1] == 55356 | zi[i, j - 1] == 55358))//如果是纯烟火表情
                            {
                                m_TT.Inlines.Add(new Run() { Text = zi[i, j - 1].ToString() + zi[i, j].ToString() });
                                j--;
                            }
                            else
                            {
                                m_TT.Inlines.Add(new Run() { Text = zi[i, j].ToString() });
                            }
                        }
                    }
                    if (i != row - 1)
                        m_TT.Inlines.Add(new LineBreak());
                }
            }
        }
        /// <summary>
        /// Turns one grid cell into a Run. A string (a two-char pair) is added as is, and a null
        /// cell adds nothing. For a char, the first matching test decides the mapping or spacing,
        /// so reordering the tests changes the output.
        /// </summary>
        private void reWriteTextBlock(object tt)
        {
            if (tt == null)
                return;
            if (tt.GetType() == typeof(string))
            {
                m_TT.Inlines.Add(new Run() { Text = tt.ToString() });
            }
            else
            {
                char tem = (char)tt;
                // 'ᐯ', 'ᐱ' and chars inside these four numeric ranges are added unchanged with no
                // extra spacing. This check runs ahead of the spacing rules below.
                if (tem == 'ᐯ' || tem == 'ᐱ' || (tem > 8528 && tem < 8555) || (tem > 9583 && tem < 9588) || (tem > 9310 && tem < 9350) || (tem > 9370 && tem < 9470))
                {
                    m_TT.Inlines.Add(new Run() { Text = tem.ToString() });
                }
                else if (tem == '㟗')
                {
                    // The placeholder keeps its position but is drawn with a fully transparent
                    // brush, so padded positions stay aligned across columns.
                    m_TT.Inlines.Add(new Run() { Text = "㟗", Foreground = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)) });
                }
                else if (tem == '—' || tem == '～' || tem == '－' || tem == '＿')
                {
                    // These four chars are drawn as "|", and '｜' below is drawn as "—".
                    m_TT.Inlines.Add(new Run() { Text = "|" });
                }
                else if (tem == '｜')
                {
                    m_TT.Inlines.Add(new Run() { Text = "—" });
                }
                else if (tem == '¥')//人民币符号
                {
                    // '¥' and chars from 200 up to 11999 get CharacterSpacing 385. Chars below 200
                    // and from 12000 up get no extra spacing.
                    m_TT.Inlines.Add(new Run() { Text = tem.ToString(), CharacterSpacing = 385 });
                }
                else if (tem < 200)//0～9和大部分字母，不需加空格
                {
                    m_TT.Inlines.Add(new Run() { Text = tem.ToString() });
                }
                else if (tem < 12000)//汉字不在这个区间内
                {
                    m_TT.Inlines.Add(new Run() { Text = tem.ToString(), CharacterSpacing = 385 });
                }
                else
                {
                    m_TT.Inlines.Add(new Run() { Text = tem.ToString() });
                }
            }
        }

        /// <summary>
        /// Chars 32, 127 and 12288 become the placeholder '㟗'. A fixed list of other chars each map
        /// to the single replacement shown in their test, and '&lt;' and '&gt;' become 'ᐱ' and 'ᐯ'.
        /// Any remaining char below 127 is shifted up by 65248.
        /// </summary>
        private static string ToSBC(string input)
        {
            char[] str = input.ToCharArray();
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == 32 || str[i] == 127 || str[i] == 12288)
                {
                    str[i] = '㟗';
                    continue;
                }
                if (str[i] == 12298)
                {
                    str[i] = '︽';
                    continue;
                }
                if (str[i] == 12299)
                {
                    str[i] = '︾';
                    continue;
                }
                if (str[i] == 12310)
                {
                    str[i] = '︗';
                    continue;
                }
                if (str[i] == 12311)
                {
                    str[i] = '︘';
                    continue;
                }
                if (str[i] == 65339 || str[i] == 12308)
                {
                    str[i] = '︹';
                    continue;
                }
                if (str[i] == 65341 || str[i] == 12309)
                {
                    str[i] = '︺';
                    continue;
                }
                if (str[i] == 65115 || str[i] == 65371 || str[i] == '{')
                {
                    str[i] = '︷';
                    continue;
                }
                if (str[i] == 65116 || str[i] == 65373 || str[i] == '}')
                {
                    str[i] = '︸';
                    continue;
                }
                if (str[i] == 65288 || str[i] == '(' || str[i] == '[')
                {
                    str[i] = '︵';
                    continue;
                }
                if (str[i] == 65289 || str[i] == ')' || str[i] == ']')
                {
                    str[i] = '︶';
                    continue;
                }
                if (str[i] == 12304)
                {
                    str[i] = '︻';
                    continue;
                }
                if (str[i] == 12305)
                {
                    str[i] = '︼';
                    continue;
                }
                if (str[i] == 8230)
                {
                    str[i] = '︙';
                    continue;
                }
                if (str[i] == 8212)
                {
                    str[i] = '︱';
                    continue;
                }
                if (str[i] == 12302)
                {
                    str[i] = '﹃';
                    continue;
                }
                if (str[i] == 12303)
                {
                    str[i] = '﹄';
                    continue;
                }
                if (str[i] == 12300)
                {
                    str[i] = '﹁';
                    continue;
                }
                if (str[i] == 12301)
                {
                    str[i] = '﹂';
                    continue;
                }
                if (str[i] == '<')
                {
                    str[i] = 'ᐱ';
                    continue;
                }
                if (str[i] == '>')
                {
                    str[i] = 'ᐯ';
                    continue;
                }
                // Reached only when no test above matched. For example, 'A' (65) becomes char
                // 65313 and '1' (49) becomes char 65297; both are 12000 or above, so
                // reWriteTextBlock adds them without extra spacing.
                if (str[i] < 127)
                {
                    str[i] = (char)(str[i] + 65248);
                }
            }

            return new string(str);
        }
    }


}

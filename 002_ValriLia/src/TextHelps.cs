/*
 * Measures how a string would look when drawn. GetTextBlockRect builds a TextBlock at font size
 * 400 from a FontClass and style flags, optionally rearranges it into vertical columns, renders it
 * to a WriteableBitmap, and returns the box of non-transparent pixels along with the layout size.
 * For vertical layout, verttext converts characters through ToSBC (or changeor for Justify), lays
 * the lines into a grid and rewrites the TextBlock's Inlines, while reWriteTextBlock picks the
 * glyph and spacing for each cell. GetTrimImageRect finds the ink box by scanning pixel rows, then
 * scanning a copy rotated 90 degrees to get the columns. The placeholder '㟗' marks an empty cell
 * throughout and is drawn transparent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValriLia
{
    public static class TextHelps
    {
        /// <summary>
        /// 获取文本块的Rect
        /// </summary>
        /// <param name="_text">文本</param>
        /// <returns>文本块的Rect</returns>
        public static Rect GetTextBlockRect(
            string _text,
            FontClass fc,
            bool _IsBold,
            bool _isitalic,
            int _characterSpacing,
            double _lineHeight,
            TextAlignment textOrientation,
            out Size meassize)
        {
            // The comma-separated family list lets the default family act as a fallback for glyphs
            // that fc.FontFamily lacks.
            FontFamily font = new FontFamily(fc.FontFamily + "," + GlobalConfig.DefaultFontFamily);
            Thickness th = new Thickness(Math.Max(40 + fc.Width, 0), Math.Max(10 + fc.Height, 0), 40, 10);
            TextBlock m_TT = new TextBlock()
            {
                Text = _text,
                FontSource = fc.FontSource,
                FontSize = 400,
                CharacterSpacing = _characterSpacing,
                LineHeight = _lineHeight,
                FontFamily = font,
                FontStretch = FontStretches.Normal,
                FontStyle = _isitalic ? FontStyles.Italic : FontStyles.Normal,
                FontWeight = _IsBold ? FontWeights.Bold : FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Left,
                LineStackingStrategy = LineStackingStrategy.MaxHeight,
            };

            // Only Left triggers vertical layout here, so verttext is reached with Left and takes
            // its first branch, not the Justify one.
            if (textOrientation == TextAlignment.Left)
            {
                verttext(m_TT, textOrientation);
            }

            // Constructing the bitmap from the element renders it, and ActualWidth and
            // ActualHeight are read after that. meassize is the full layout box, while the
            // returned Rect is only the inked area inside the bitmap, both in pixels at font size
            // 400.
            WriteableBitmap wb = new WriteableBitmap(m_TT, null);
            wb.Invalidate();
            meassize = new Size(m_TT.ActualWidth, m_TT.ActualHeight);
            font = null;
            m_TT = null;
            Rect rt = GetTrimImageRect(wb);
            wb = null;
            return rt;
        }

        /// <summary>
        /// 将字符串中的成对括号左右互换
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        static string changeor(string input)
        {
            char[] chars = input.ToCharArray();

            // pre and post are parallel: the character at index k of one maps to index k of the
            // other, in both directions. So '(' becomes ')', ')' becomes '(', and '→' becomes '←'.
            // The else-if keeps a swapped character from being swapped back in the same step.
            string pre = "〔《「『〖【（［｛({[“<→/‘";
            string post = "〕》」』〗】）］｝)}]”>←＼’";
            int pos = 0;
            for (; pos < chars.Length; pos++)
            {
                if (pre.Contains(chars[pos]))
                {
                    chars[pos] = post[pre.IndexOf(chars[pos])];
                }
                else if (post.Contains(chars[pos]))
                {
                    chars[pos] = pre[post.IndexOf(chars[pos])];
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// 竖排文本
        /// </summary>
        /// <param name="m_TT"></param>
        static void verttext(TextBlock m_TT, TextAlignment TextOrientation)
        {
            string[] texts;
            string txt = "";
            if (TextOrientation != TextAlignment.Justify)
            {
                // Each '\r' becomes the sentinel '鬞' before conversion so the text can be split
                // into source lines afterwards. ToSBC leaves the sentinel unchanged, since it is
                // above 127 and matches none of its cases.
                txt = ToSBC(m_TT.Text.Replace("\r", "鬞")); //把横排文本添加的换行替换为特殊字符
            }
            else
            {
                // The Justify path keeps characters as they are except for swapping paired
                // brackets, because it mirrors each line horizontally.
                txt = changeor(m_TT.Text.Replace("\r", "鬞")); //把横排文本添加的换行替换为特殊字符
            }
            texts = txt.Split('鬞');
            int mpos = 0;
            // tlenmax is the number of source lines and mpos is the longest line as counted by
            // Helps.Count. Together they size the grid: rows are lines, columns are characters.
            int tlenmax = Helps.Count(texts);

            if (TextOrientation != TextAlignment.Justify)
            {
                foreach (string lstr in texts)
                {
                    mpos = Math.Max(Helps.Count(lstr), mpos);
                }
                object[,] st = new object[tlenmax, mpos];
                for (int j = 0; j < tlenmax; j++)
                {
                    char[] chars = texts[j].ToCharArray();
                    int p = 0;
                    for (int i = 0; i < mpos; i++)
                    {
                        if (i < Helps.Count(chars))
                        {
                            // A high surrogate among these three is stored together with the
                            // following char as one string cell, so an emoji takes one cell. p
                            // then lags behind i, and the trailing cells of that row stay null.
                            if (chars[i] == 0xD83D || chars[i] == 0xD83C || chars[i] == 0xD83E)
                            {
                                st[j, p] = chars[i].ToString() + chars[i + 1];
                                i++;
                            }
                            else
                            {
                                st[j, p] = chars[i];
                            }
                        }
                        else
                        {
                            // Cells past the end of a shorter line are padded with the placeholder
                            // so each output line gets tlenmax slots.
                            st[j, p] = '㟗';
                        }
                        p++;
                    }
                }
                m_TT.Inlines.Clear();
                // Each grid column i becomes one output line holding the i-th character of every
                // source line. For example, lines "ab" and "c" become ａｂ and ｃ after ToSBC, giving
                // the grid [ａ,ｂ] over [ｃ,㟗]. For Left, column 0 prints ｃａ, then a LineBreak, then
                // column 1 prints 㟗ｂ, so the first source line ends up as the rightmost column.
                for (int i = 0; i < mpos; i++)
                {
                    int slot = 0;
                    for (int j = 0; j < tlenmax; j++)
                    {
                        if (st[j, i] == null || st[j, i].ToString() == "鬞")
                        {
                            slot++;
                        }
                    }
                    // Once a column holds nothing but nulls or sentinels, the layout stops and
                    // later columns are not written.
                    if (slot == tlenmax)
                        return;
                    if (i != 0)
                    {
                        m_TT.Inlines.Add(new LineBreak());
                    }
                    if (TextOrientation == TextAlignment.Left)
                    {
                        // Left reads rows from last to first so the first source line lands on the
                        // right; Right keeps source order, placing it on the left.
                        for (int j = tlenmax - 1; j >= 0; j--)
                        {
                            if (st[j, i] == null)
                            {
                                // Null cells are drawn as the transparent placeholder so the
                                // columns stay aligned.
                                reWriteTextBlock('㟗', m_TT);
                            }
                            else
                            {
                                reWriteTextBlock(st[j, i], m_TT);
                            }
                        }
                    }
                    else if (TextOrientation == TextAlignment.Right)
                    {
                        for (int j = 0; j < tlenmax; j++)
                        {
                            if (st[j, i] == null)
                            {
                                reWriteTextBlock('㟗', m_TT);
                            }
                            else
                            {
                                reWriteTextBlock(st[j, i], m_TT);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (string lstr in texts)
                {
                    mpos = Math.Max(Helps.Count(lstr), mpos);
                }
                // Unset cells keep the default '\0', which the output loop skips.
                char[,] st = new char[tlenmax, mpos];
                for (int j = 0; j < tlenmax; j++)
                {
                    char[] chars = texts[j].ToCharArray();
                    for (int i = 0; i < mpos; i++)
                    {
                        if (i < Helps.Count(chars))
                        {
                            st[j, i] = chars[i];
                        }
                    }
                }
                m_TT.Inlines.Clear();
                for (int j = 0; j < tlenmax; j++)
                {
                    // Each line is written from its last cell to its first, which mirrors it. When
                    // the current cell follows a high surrogate, the pair is emitted in its
                    // original order and the loop steps past both halves, so the emoji is not
                    // split.
                    for (int i = mpos - 1; i >= 0; i--)
                    {
                        if (st[j, i] != 0x0000)
                        {
                            if (i != 0)
                            {
                                if ((st[j, i - 1] == 0xD83D || st[j, i - 1] == 0xD83C || st[j, i - 1] == 0xD83E))
                                {
                                    m_TT.Inlines.Add(new Run() { Text = st[j, i - 1].ToString() + st[j, i].ToString() });
                                    i--;
                                    continue;
                                }
                            }
                            m_TT.Inlines.Add(new Run() { Text = st[j, i].ToString() });
                        }
                    }
                    // LineBreaks go only between lines, never after the last one.
                    if (j != tlenmax - 1)
                    {
                        m_TT.Inlines.Add(new LineBreak());
                    }
                }
            }
        }

        static void reWriteTextBlock(object tt, TextBlock m_TT)
        {
            // A string cell is a surrogate pair built by verttext and is emitted unchanged.
            string pair = tt as string;
            if (pair != null)
            {
                m_TT.Inlines.Add(new Run() { Text = pair });
                return;
            }
            char ch = (char)tt;
            // The checks run in order, so 'ᐯ', 'ᐱ' and characters in the listed ranges are emitted
            // plainly even though they are below 12000. The placeholder gets a fully transparent
            // brush, so it takes space without showing. Dashes and tildes become '|' and the
            // fullwidth bar becomes '—'. CharacterSpacing is in thousandths of an em, so 385 at
            // font size 400 adds about 154 pixels. Characters below 200 or from 12000 up get no
            // extra spacing.
            if (ch == 'ᐯ' || ch == 'ᐱ' || (ch > 8528 && ch < 8555) || (ch > 9583 && ch < 9588) || (ch > 9310 && ch < 9350) || (ch > 9370 && ch < 9470))
                m_TT.Inlines.Add(new Run() { Text = ch.ToString() });
            else if (ch == '㟗')
                m_TT.Inlines.Add(new Run() { Foreground = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)), Text = "㟗" });
            else if (ch == '—' || ch == '～' || ch == '－' || ch == '＿')
                m_TT.Inlines.Add(new Run() { Text = "|" });
            else if (ch == '｜')
                m_TT.Inlines.Add(new Run() { Text = "—" });
            else if (ch == '¥')
                m_TT.Inlines.Add(new Run() { Text = ch.ToString(), CharacterSpacing = 385 });
            else if (ch < 200)
                m_TT.Inlines.Add(new Run() { Text = ch.ToString() });
            else if (ch < 12000)
                m_TT.Inlines.Add(new Run() { Text = ch.ToString(), CharacterSpacing = 385 });
            else
                m_TT.Inlines.Add(new Run() { Text = ch.ToString() });
        }

        /// <summary>
        /// Prepares text for vertical columns. Spaces become the placeholder, and brackets, the
        /// ellipsis and the dash become their vertical presentation forms. '&lt;' and '&gt;' become
        /// 'ᐱ' and 'ᐯ', and any other character below 127 is shifted to its fullwidth form.
        /// </summary>
        static string ToSBC(string input)
        {
            char[] charArray = input.ToCharArray();
            for (int i = 0; i < charArray.Length; i++)
            {
                // The ideographic space 0x3000 is matched here too. The bracket cases must come
                // before the final range test, or '(' and '[' would become fullwidth instead of
                // vertical.
                if (charArray[i] == 32 || charArray[i] == 0x7F || charArray[i] == 0x3000)
                {
                    charArray[i] = '㟗';
                }
                else if (charArray[i] == '《')
                {
                    charArray[i] = '︽';
                }
                else if (charArray[i] == '》')
                {
                    charArray[i] = '︾';
                }
                else if (charArray[i] == '〖')
                {
                    charArray[i] = '︗';
                }
                else if (charArray[i] == '〗')
                {
                    charArray[i] = '︘';
                }
                else if (charArray[i] == '［' || charArray[i] == '〔')
                {
                    charArray[i] = '︹';
                }
                else if (charArray[i] == '］' || charArray[i] == '〕')
                {
                    charArray[i] = '︺';
                }
                else if (charArray[i] == '﹛' || charArray[i] == '｛' || charArray[i] == '{')
                {
                    charArray[i] = '︷';
                }
                else if (charArray[i] == '﹜' || charArray[i] == '｝' || charArray[i] == '}')
                {
                    charArray[i] = '︸';
                }
                else if (charArray[i] == '（' || charArray[i] == '(' || charArray[i] == '[')
                {
                    charArray[i] = '︵';
                }
                else if (charArray[i] == '）' || charArray[i] == ')' || charArray[i] == ']')
                {
                    charArray[i] = '︶';
                }
                else if (charArray[i] == '【')
                {
                    charArray[i] = '︻';
                }
                else if (charArray[i] == '】')
                {
                    charArray[i] = '︼';
                }
                else if (charArray[i] == '…')
                {
                    charArray[i] = '︙';
                }
                else if (charArray[i] == '—')
                {
                    charArray[i] = '︱';
                }
                else if (charArray[i] == '『')
                {
                    charArray[i] = '﹃';
                }
                else if (charArray[i] == '』')
                {
                    charArray[i] = '﹄';
                }
                else if (charArray[i] == '「')
                {
                    charArray[i] = '﹁';
                }
                else if (charArray[i] == '」')
                {
                    charArray[i] = '﹂';
                }
                else if (charArray[i] == '<')
                {
                    charArray[i] = 'ᐱ';
                }
                else if (charArray[i] == '>')
                {
                    charArray[i] = 'ᐯ';
                }
                else if (charArray[i] < 127)
                {
                    // Adding 65248 (0xFEE0) moves printable ASCII into the fullwidth block; for
                    // example, 'A' (65) becomes 'Ａ' (65313). Control characters below 32, such as
                    // '\n', are shifted as well.
                    charArray[i] = (char)(charArray[i] + 65248);
                }
            }
            return new string(charArray);
        }

        /// <summary>
        /// 获取bit图片的有效区域
        /// </summary>
        /// <param name="img">bitmap img</param>
        /// <returns></returns>
        static Rect GetTrimImageRect(BitmapSource img)
        {
            Rect toReturn = new Rect();
            Size originsize = new Size((double)img.PixelWidth, (double)img.PixelHeight);

            WriteableBitmap bit;
            // When the source is already a WriteableBitmap, as GetTextBlockRect passes it, the
            // bitmap is reused and an Image of itself is rendered onto it.
            if (img is WriteableBitmap)
            {
                bit = img as WriteableBitmap;
            }
            else
            {
                bit = new WriteableBitmap((int)originsize.Width, (int)originsize.Height);
            }

            Image image = new Image();
            image.Source = img;
            bit.Render(image, null);
            bit.Invalidate();


            //方法1 求Y, 和Height
            List<int> allpixel = bit.Pixels.ToList();
            // IndexOf the first nonzero value returns the first nonzero pixel's index. LastIndexOf
            // the last nonzero value returns the last one, since every pixel after it is zero. A
            // fully transparent bitmap makes First() throw InvalidOperationException.
            int up = allpixel.IndexOf(bit.Pixels.Where(p => p != 0).First()); //图片中上面非透明的第一个像素在数组中的位置
            int down = allpixel.LastIndexOf(bit.Pixels.Where(p => p != 0).Last()); //图片中下面非透明的第一个像素在数组中的位置
            // Integer division turns an array index into a row: with PixelWidth 100, index 250
            // gives row 2.
            toReturn.Y = (up) / bit.PixelWidth; //除以宽度是为了求出比较准的的顶部位置
            double bottom = (down) / bit.PixelWidth;
            toReturn.Height = bottom - toReturn.Y; //高度是底部减去顶部



            //旋转90度并平移到原来的位置
            RotateTransform rotate = new RotateTransform();
            TranslateTransform t = new TranslateTransform();
            // Rotating 90 degrees clockwise maps (x, y) to (-y, x), and shifting X by the original
            // height H gives (H - y, x). This lands inside a bitmap H wide and W tall, so each row
            // of the new bitmap is a column of the original.
            t.X = originsize.Height;
            rotate.Angle = 90;

            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(rotate);
            transformGroup.Children.Add(t);

            image = new Image();
            image.RenderTransformOrigin = new Point(0, 0);

            bit = null;
            bit = new WriteableBitmap((int)originsize.Height, (int)originsize.Width);
            image.Source = img;
            bit.Render(image, transformGroup);
            bit.Invalidate();

            //方法2 求X, 和Width
            List<int> allpixel1 = bit.Pixels.ToList();
            int left = allpixel1.IndexOf(bit.Pixels.Where(p => p != 0).First()); //图片中左边非透明的第一个像素在数组中的位置
            int right = allpixel1.LastIndexOf(bit.Pixels.Where(p => p != 0).Last()); //图片中右边非透明的第一个像素在数组中的位置
            // Here PixelWidth is the original height, so the first inked row found is the
            // original's leftmost inked column, and the last is its rightmost.
            toReturn.X = (left) / bit.PixelWidth;  //相当于旋转90度后求的 toReturn.Y
            double right1 = (right) / bit.PixelWidth;  //相当于旋转90度后求的 toReturn.Y
            toReturn.Width = right1 - toReturn.X;	//相当于旋转90度后求的 toReturn.Height

            image = null;
            bit = null;
            img = null;
            allpixel1 = null;
            allpixel = null;
            rotate = null;
            t = null;
            transformGroup = null;
            return toReturn;
        }
    }
}

/*
 * Turns a Photoshop text layer into either an editable text container or an image container
 * holding the rendered pixels, with the text container and an InkSplitData attached so the ink can
 * later be turned back into text boxes. Build reads the first style from EngineData through
 * EngineDataParser. It resolves the font through the local pool, then the mapping cache, then the
 * server catalog, and hands the ink of unresolved fonts to InkSnapshotCollector.
 * TrySplitAtConversion and TrySplitVertAtConversion need only the InkSplitData that Build saved:
 * they reread the style from its EngineData and rebuild one box per line or column. Sizes
 * everywhere are the EngineData font size times the area scale of the layer transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValriLia.PSDImport.Core;
using ValriLia.PSDImport.Tags;
using ValriLia.Web.Models;

namespace ValriLia.PSDImport.Builders
{
    /// <summary>
    /// 文字图层 → 容器。
    /// 有像素时按 PS 渲染结果导入为「墨迹」图片容器（外观与 PS 一致），附带可编辑文本（AttachedText）
    /// 与切分数据（InkSplit），编辑时再按切分恢复为文本框；无像素时直接建文本容器。
    /// 字体：先按名称在字体池直接匹配，再查字体对照与服务器字体表；都没有时采集墨迹图供字体对照上报。
    /// </summary>
    internal static class TextLayerBuilder
    {
        /// <summary>EngineData 中第一段文字的样式。</summary>
        private sealed class TextStyle
        {
            public string Text;
            public string FontName;
            /// <summary>
            /// These defaults stay when EngineData lacks the key or cannot be parsed: 12 pt, black,
            /// and auto leading at 1.2 times the font size.
            /// </summary>
            public double FontSize = 12;
            public Color Color = Colors.Black;
            public bool Bold, Italic, Underline;
            public double Tracking;
            public double Leading;
            public bool AutoLeading = true;
            public double AutoLeadingRatio = 1.2;
            public int Justification;
        }

        /// <summary>
        /// Returns the ink image container when the raster builder turns the layer's pixels into an
        /// image. It returns the text container when the layer has no pixels or the raster is not
        /// an image, and null when the raster builder returns null.
        /// </summary>
        public static ContainerBase Build(PsdLayer layer, PsdDocument doc, PsdImportResult result, int canvasW, int canvasH)
        {
            TyShInfo info = layer.TextInfo;
            TextStyle style = ReadStyle(info.EngineData);
            // The layer's own text wins and EngineData's Editor text is the fallback; trailing CR,
            // LF and NUL are cut so splitting yields no empty last line.
            string text = !string.IsNullOrEmpty(info.Text) ? info.Text : style.Text;
            text = (text ?? "").TrimEnd('\r', '\n', '\0');
            // Font size and leading are multiplied by this; e.g. a transform with XX = YY = 2
            // gives scale 2, so a 12 pt style becomes a 24 px box.
            double scale = TransformScale(info);
            bool vertical = info.Orientation == "Vrtc";

            // A warning is raised only when a font name exists but nothing resolved; a layer
            // without a font name imports silently with the default family.
            FontClass font = ResolveFont(style.FontName);
            if (font == null && !string.IsNullOrEmpty(style.FontName))
                result.Warnings.Add("文字图层“" + layer.Name + "”的字体“" + style.FontName + "”未找到，按原样式图片导入");

            // The split record copies everything the later conversion needs (EngineData,
            // transform, bounds, opacities), so that conversion works without the PSD. Leading is
            // stored already multiplied by the transform scale, and LineHeight uses it as is.
            InkSplitData split = new InkSplitData
            {
                IsVertical = vertical,
                EngineData = info.EngineData,
                Text = text,
                LayerName = layer.Name,
                MXX = info.XX, MXY = info.XY, MYX = info.YX, MYY = info.YY, MTX = info.TX, MTY = info.TY,
                LayerLeft = layer.Left, LayerTop = layer.Top, LayerW = layer.W, LayerH = layer.H,
                LayerOpacity = layer.Opacity, LayerFillOpacity = layer.FillOpacity,
                Justification = style.Justification,
                Leading = style.Leading * scale,
                AutoLeading = style.AutoLeading,
                ParaAutoLead = style.AutoLeadingRatio,
                KT = style.Tracking,
            };

            // The text box takes the layer bounds, each at least 1 px; it is either the whole
            // result or becomes the ink's AttachedText.
            TextContainer tc = MakeText(text, style, scale, font, vertical,
                layer.Left, layer.Top, Math.Max(1, layer.W), Math.Max(1, layer.H));
            tc.LayerName = string.IsNullOrEmpty(layer.Name) ? "文字" : layer.Name;
            tc.Opacity = layer.Opacity / 255.0;
            tc.IsVisible = layer.Visible ? Visibility.Visible : Visibility.Collapsed;

            // A zero width or height is treated as having no pixels even when HasPixels is set.
            if (!layer.HasPixels || layer.W <= 0 || layer.H <= 0)
            {
                PsdImportLog.Info("文字图层 \"" + layer.Name + "\" 无像素 → 文本容器");
                return tc;
            }

            // Rendering goes through the same raster path as ordinary layers, so the ink looks the
            // way Photoshop drew it.
            ContainerBase raster = RasterLayerBuilder.Build(layer, doc, result, canvasW, canvasH);
            ImageContainer ink = raster as ImageContainer;
            if (ink == null)
            {
                // 纯色/透明的文字像素（如空格）：文本容器更有用
                return raster == null ? null : tc;
            }
            ink.AttachedText = tc;
            ink.InkSplit = split;
            // Collection happens only after the ink exists, so the snapshot has pixels; the key is
            // the font name exactly as EngineData gives it.
            if (font == null && !string.IsNullOrEmpty(style.FontName))
                InkSnapshotCollector.Collect(style.FontName, ink, text);
            PsdImportLog.Info("文字图层 \"" + layer.Name + "\" → 墨迹图片容器（字体 " + (style.FontName ?? "?") + (font != null ? " 已匹配" : " 未匹配") + "）");
            return ink;
        }

        /// <summary>按映射名（字体 ID / PostScript 名 / 字体族 / 字体名 / 显示名）在字体池中直接匹配，不做回退。</summary>
        public static FontClass MatchFontDirect(string mapping)
        {
            if (string.IsNullOrEmpty(mapping)) return null;
            // Leading '·', spaces and tabs are stripped; a name made only of these is rejected.
            string name = mapping.Trim().TrimStart('·', ' ', '\t');
            if (name.Length == 0) return null;
            List<FontClass> fonts = MoldViewModel.Fonts;
            if (fonts == null) return null;
            // First pass: an exact, case-insensitive match against any of five names; the first
            // font in pool order wins, and Same never lets an empty field match.
            foreach (FontClass f in fonts)
            {
                if (f == null) continue;
                if (Same(f.ID, name) || Same(f.Postscript, name) || Same(f.FontFamily, name) || Same(f.FontName, name) || Same(f.DisplayName, name))
                    return f;
            }
            // Second pass compares ServerFontPool.NormalizeName forms of the PostScript, family
            // and font names only; ID and display name take part only in the exact pass.
            string norm = ServerFontPool.NormalizeName(name);
            if (norm.Length == 0) return null;
            foreach (FontClass f in fonts)
            {
                if (f == null) continue;
                if (ServerFontPool.NormalizeName(f.Postscript) == norm || ServerFontPool.NormalizeName(f.FontFamily) == norm
                    || ServerFontPool.NormalizeName(f.FontName) == norm)
                    return f;
            }
            return null;
        }

        /// <summary>横排墨迹 → 每行一个文本框（按 PS 的行距自上而下排列）。无法切分时返回 null。</summary>
        public static List<TextContainer> TrySplitAtConversion(InkSplitData inkSplit)
        {
            // With no record or no text there is nothing to rebuild, and the caller gets null.
            if (inkSplit == null || string.IsNullOrEmpty(inkSplit.Text)) return null;
            try
            {
                TextStyle style = ReadStyle(inkSplit.EngineData);
                // The scale is recomputed from the saved matrix by the same rule as at import, so
                // sizes match the attached text.
                double scale = Scale(inkSplit.MXX, inkSplit.MXY, inkSplit.MYX, inkSplit.MYY);
                FontClass font = ResolveFont(style.FontName);
                string[] lines = SplitLines(inkSplit.Text);
                if (lines.Length == 0) return null;
                double fontPx = style.FontSize * scale;
                // Line pitch is the fixed leading saved at import when auto leading is off,
                // otherwise font px × ratio; e.g. 24 px × 1.2 = 28.8.
                double lineH = LineHeight(inkSplit, style, fontPx);
                double w = Math.Max(1, inkSplit.LayerW);
                List<TextContainer> list = new List<TextContainer>();
                for (int i = 0; i < lines.Length; i++)
                {
                    // Boxes stack down from the layer top: with LayerTop 100 and lineH 28.8 the
                    // second line sits at 128.8. Each box is as wide as the layer and one pitch
                    // high, and an empty line in the middle still gets a box, which keeps the
                    // later lines in place.
                    TextContainer tc = MakeText(lines[i], style, scale, font, false,
                        inkSplit.LayerLeft, inkSplit.LayerTop + i * lineH, w, Math.Max(1, lineH));
                    tc.LayerName = string.IsNullOrEmpty(inkSplit.LayerName) ? "文字" : inkSplit.LayerName;
                    // A saved opacity of 0 gives 1 (fully opaque); other values map 0–255 to 0–1.
                    tc.Opacity = inkSplit.LayerOpacity == 0 ? 1 : inkSplit.LayerOpacity / 255.0;
                    list.Add(tc);
                }
                return list;
            }
            catch (Exception ex)
            {
                // Any failure is logged and gives null, leaving the ink as it was.
                PsdImportLog.Error("墨迹切分失败", ex);
                return null;
            }
        }

        /// <summary>竖排墨迹 → 每列一个竖排文本框（自右向左）；样式取自 attachedText（为空时取 EngineData）。</summary>
        public static List<TextContainer> TrySplitVertAtConversion(InkSplitData inkSplit, TextContainer attachedText)
        {
            if (inkSplit == null) return null;
            // Text on the attached box takes priority over the text stored at import.
            string text = attachedText != null && !string.IsNullOrEmpty(attachedText.Text) ? attachedText.Text : inkSplit.Text;
            if (string.IsNullOrEmpty(text)) return null;
            try
            {
                TextStyle style = ReadStyle(inkSplit.EngineData);
                double scale = Scale(inkSplit.MXX, inkSplit.MXY, inkSplit.MYX, inkSplit.MYY);
                // Font and size follow the attached box when it has them, so settings made there
                // carry into the columns.
                FontClass font = attachedText != null && attachedText.FontClass != null ? attachedText.FontClass : ResolveFont(style.FontName);
                string[] cols = SplitLines(text);
                if (cols.Length == 0) return null;
                double fontPx = attachedText != null && attachedText.FontSize > 0 ? attachedText.FontSize : style.FontSize * scale;
                // In vertical text the pitch is the column width, from the same leading rule.
                double colW = LineHeight(inkSplit, style, fontPx);
                double h = Math.Max(1, inkSplit.LayerH);
                // Columns run right to left from a right edge at least one column away from the
                // left. E.g. LayerLeft 50, LayerW 60 and colW 28.8 put the edge at 110, the first
                // column at 81.2 and the second at 52.4.
                double right = inkSplit.LayerLeft + Math.Max(colW, inkSplit.LayerW);
                List<TextContainer> list = new List<TextContainer>();
                for (int i = 0; i < cols.Length; i++)
                {
                    // The scale passed is fontPx / FontSize, so MakeText's FontSize × scale gives
                    // fontPx back: 30 / 12 = 2.5, and 12 × 2.5 = 30. The 0.0001 floor avoids
                    // dividing by zero.
                    TextContainer tc = MakeText(cols[i], style, fontPx / Math.Max(0.0001, style.FontSize), font, true,
                        right - (i + 1) * colW, inkSplit.LayerTop, Math.Max(1, colW), h);
                    // The color also comes from the attached box, replacing the EngineData color
                    // that MakeText set.
                    if (attachedText != null) tc.ForeFill.SolidColor = attachedText.ForeFill.SolidColor;
                    tc.LayerName = string.IsNullOrEmpty(inkSplit.LayerName) ? "文字" : inkSplit.LayerName;
                    tc.Opacity = inkSplit.LayerOpacity == 0 ? 1 : inkSplit.LayerOpacity / 255.0;
                    list.Add(tc);
                }
                return list;
            }
            catch (Exception ex)
            {
                PsdImportLog.Error("竖排墨迹切分失败", ex);
                return null;
            }
        }

        // ---------------- 内部 ----------------

        private static FontClass ResolveFont(string psName)
        {
            // Lookup order is the local font pool, then the server mapping cache, then the server
            // catalog; the first hit wins.
            if (string.IsNullOrEmpty(psName)) return null;
            FontClass f = MatchFontDirect(psName);
            if (f == null) f = ServerFontPool.MatchMappingCache(psName);
            if (f == null) f = ServerFontPool.MatchCatalog(psName);
            return f;
        }

        private static TextContainer MakeText(string text, TextStyle style, double scale, FontClass font, bool vertical,
            double left, double top, double width, double height)
        {
            TextContainer tc = new TextContainer();
            tc.Text = text;
            // Never below 1 px.
            tc.FontSize = Math.Max(1, style.FontSize * scale);
            // Without a font the family stays at the container's default.
            if (font != null)
            {
                tc.FontFamily = font.ID;
                tc.FontClass = font;
            }
            tc.ForeFill.TypeBrush = TypeBrush.SolidBrush;
            tc.ForeFill.SolidColor = style.Color;
            tc.IsBold = style.Bold;
            tc.IsItalic = style.Italic;
            tc.IsUnderline = style.Underline;
            // PS tracking is in 1/1000 em; the text box takes whole pixels.
            tc.CharacterSpacing = (int)Math.Round(style.Tracking);
            // Justification 1 is right and 2 is center; 0 and every other value lay out left.
            tc.TextAlign = style.Justification == 1 ? TextAlignment.Right : style.Justification == 2 ? TextAlignment.Center : TextAlignment.Left;
            if (vertical) tc.TextOrientation = TextAlignment.Left;
            tc.CanvasLeft = left;
            tc.CanvasTop = top;
            tc.Width = width;
            tc.Height = height;
            return tc;
        }

        private static double LineHeight(InkSplitData s, TextStyle style, double fontPx)
        {
            // A fixed leading counts only when auto leading is off and the value is positive; zero
            // or negative falls through to the ratio.
            if (!s.AutoLeading && s.Leading > 0) return s.Leading;
            // The paragraph ratio saved in the split wins over the one reread from EngineData.
            double ratio = s.ParaAutoLead > 0 ? s.ParaAutoLead : style.AutoLeadingRatio;
            return fontPx * ratio;
        }

        private static string[] SplitLines(string text)
        {
            // CRLF and LF both become CR before splitting, and trailing CRs and NULs are cut, so
            // "a\r\n\r\nb\r\n" gives "a", "", "b".
            return text.Replace("\r\n", "\r").Replace('\n', '\r').TrimEnd('\r', '\0').Split('\r');
        }

        private static bool Same(string a, string b)
        {
            // A null or empty name on the font side never matches, so blank fields pair with
            // nothing.
            return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static double TransformScale(TyShInfo info)
        {
            return Scale(info.XX, info.XY, info.YX, info.YY);
        }

        private static double Scale(double xx, double xy, double yx, double yy)
        {
            // The absolute determinant is the area factor and its square root the uniform scale:
            // XX=2 and YY=3 with no shear give sqrt(6) ≈ 2.449. A mirrored matrix gives the same
            // value as its unmirrored form.
            double det = Math.Abs(xx * yy - xy * yx);
            // A degenerate or NaN matrix gives scale 1, so sizes stay usable.
            if (det < 1e-9 || double.IsNaN(det)) return 1;
            return Math.Sqrt(det);
        }

        /// <summary>读 EngineData：正文、首段样式（字号/字体/颜色/粗斜体/字距/行距）与段落对齐。</summary>
        private static TextStyle ReadStyle(byte[] engineData)
        {
            TextStyle s = new TextStyle();
            // With no data, or when parsing throws, the defaults come back untouched.
            if (engineData == null || engineData.Length == 0) return s;
            EdNode root;
            try { root = EngineDataParser.Parse(engineData); }
            catch { return s; }
            EdNode engine = root.Get("EngineDict");
            s.Text = engine.Get("Editor").Get("Text").ToStr();

            EdNode fontSet = root.Get("ResourceDict").Get("FontSet");
            EdNode defaults = root.Get("ResourceDict").Get("StyleSheetSet").Index(0).Get("StyleSheetData");
            // Character style is taken from the first style run only; later runs with other sizes
            // or colors do not affect the result.
            EdNode sheet = engine.Get("StyleRun").Get("RunArray").Index(0).Get("StyleSheet").Get("StyleSheetData");

            // Font is an index into ResourceDict's FontSet; when it is absent the index is -1 and
            // FontName stays null.
            int fontIndex = Pick(sheet, defaults, "Font").ToInt(-1);
            if (fontIndex >= 0)
            {
                string name = fontSet.Index(fontIndex).Get("Name").ToStr();
                // Leading '·', spaces and tabs are stripped, as in MatchFontDirect.
                if (!string.IsNullOrEmpty(name)) s.FontName = name.TrimStart('·', ' ', '\t');
            }
            s.FontSize = Pick(sheet, defaults, "FontSize").ToDouble(s.FontSize);
            s.Bold = Pick(sheet, defaults, "FauxBold").ToBool(false);
            s.Italic = Pick(sheet, defaults, "FauxItalic").ToBool(false);
            s.Underline = Pick(sheet, defaults, "Underline").ToBool(false);
            s.Tracking = Pick(sheet, defaults, "Tracking").ToDouble(0);
            s.AutoLeading = Pick(sheet, defaults, "AutoLeading").ToBool(true);
            s.Leading = Pick(sheet, defaults, "Leading").ToDouble(0);

            EdNode values = Pick(sheet, defaults, "FillColor").Get("Values");
            // FillColor values are alpha, red, green and blue in 0–1; with fewer than four the
            // default black stays. Unparsable entries fall back to alpha 1 and channel 0.
            if (values.Type == EdNodeType.List && values.List != null && values.List.Count >= 4)
            {
                s.Color = Color.FromArgb(ToByte(values.List[0].ToDouble(1)), ToByte(values.List[1].ToDouble(0)),
                    ToByte(values.List[2].ToDouble(0)), ToByte(values.List[3].ToDouble(0)));
            }

            EdNode para = engine.Get("ParagraphRun").Get("RunArray").Index(0).Get("ParagraphSheet").Get("Properties");
            s.Justification = para.Get("Justification").ToInt(0);
            double autoLead = para.Get("AutoLeading").ToDouble(0);
            // Only a positive ratio replaces the default 1.2.
            if (autoLead > 0) s.AutoLeadingRatio = autoLead;
            return s;
        }

        private static EdNode Pick(EdNode sheet, EdNode defaults, string key)
        {
            // The run's own value wins; a null-typed result falls back to the first style sheet's
            // default.
            EdNode v = sheet.Get(key);
            return v.Type != EdNode.TypeNull ? v : defaults.Get(key);
        }

        private static byte ToByte(double v)
        {
            // Maps 0–1 to 0–255 with rounding and clamping: 0.5 gives 127.5, which Math.Round
            // takes to the even 128; 1.2 gives 255 and -0.1 gives 0.
            int i = (int)Math.Round(v * 255);
            return (byte)(i < 0 ? 0 : i > 255 ? 255 : i);
        }
    }
}

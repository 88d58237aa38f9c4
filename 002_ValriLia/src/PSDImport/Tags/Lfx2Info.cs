/*
 * Reads layer-effect settings from big-endian descriptor blocks and stores them as flat public
 * fields on one Lfx2Info object for later code to read. Parse walks the root descriptor of an lfx2
 * block. It sends each recognised effect key through ParseEffect to a per-effect item parser, and
 * it skips or scans every other key with SkipValue and ScanValueEnabled so the stream stays
 * aligned. ParseGradientFillBlock, ParsePatternFillBlock, ParseVectorStrokeBlock and
 * ParseVscgFillBlock reuse the same reading primitives for standalone fill and stroke blocks, and
 * each returns a new object or null. Each call shares one reader across all helpers, so every
 * helper must consume exactly the bytes of the value it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using ValriLia.PSDImport.Core;

namespace ValriLia.PSDImport.Tags
{
    /// <summary>lfx2（Layer Effects V2）节：从 Adobe 标准 descriptor 解析图层效果。</summary>
    internal sealed class Lfx2Info
    {
        /// <summary>
        /// Drop-shadow result. The flag is set only by an enabled shadow item. Angle, distance and
        /// blur are the unit values as read, with distance and blur floored at zero.
        /// </summary>
        public bool HasShadow;
        public double ShadowAngle, ShadowDistance, ShadowBlur;
        /// <summary>
        /// These defaults stay in place when an item has no colour or opacity. Opacity is stored as
        /// a 0..1 fraction after the descriptor's percentage is divided by 100.
        /// </summary>
        public Color ShadowColor = Colors.Black;
        public double ShadowOpacity = 0.75;

        /// <summary>
        /// Outer-glow result, written by ParseGlowItem. Choke and blur are floored at zero and
        /// opacity is clamped to 0..1.
        /// </summary>
        public bool HasGlow;
        public double GlowChoke, GlowBlur;
        public Color GlowColor = Colors.White;
        public double GlowOpacity = 0.5;

        /// <summary>
        /// Stroke result. Stroke opacity is baked into StrokeColor's alpha by ParseStrokeItem or
        /// ParseVectorStrokeBlock, so there is no separate stroke opacity field.
        /// </summary>
        public bool HasStroke;
        public double StrokeSize;
        /// <summary>
        /// In the lfx2 path this holds the Styl enum value. ParseVectorStrokeBlock puts a content
        /// tag here instead (SClr, GrFl or Ptnr). It stays null when neither source provides one.
        /// </summary>
        public string StrokeStyle;
        public Color StrokeColor = Colors.Red;

        /// <summary>
        /// Set only when the stroke paint type is GrFl and at least two colour stops were parsed.
        /// Those stops already carry their transparency in each colour's alpha.
        /// </summary>
        public bool HasStrokeGradient;
        public List<GradientStopInfo> StrokeGradientStops;
        public double StrokeGradientAngle;
        public bool StrokeGradientRadial;
        public bool StrokeGradientReverse;

        /// <summary>
        /// Set when an unrecognised root key holds any nested enab flag that is true, so callers
        /// can tell that some effects were not imported. It is cleared again when the master switch
        /// is off.
        /// </summary>
        public bool HasUnsupportedEffects;

        // 渐变叠加
        public bool HasGradientOverlay;
        /// <summary>
        /// Stops keep the order they had in the descriptor, and their offsets are clamped to 0..1.
        /// Each colour's alpha already includes the transparency stops and, for effect overlays,
        /// the overlay opacity.
        /// </summary>
        public List<GradientStopInfo> GradientStops;
        public double GradientAngle;
        public bool GradientRadial;
        public bool GradientReverse;
        /// <summary>
        /// For effect overlays this holds the clamped overlay opacity, even though that opacity is
        /// also multiplied into the stop alphas. ParseGradientFillBlock sets it to 1.0 instead.
        /// </summary>
        public double GradientOpacity = 1.0;

        // 图案叠加（仅存 ID/名称引用）
        public bool HasPatternOverlay;
        /// <summary>
        /// Only references are kept; pattern pixels are not read here. A missing or empty Idnt
        /// means no pattern overlay is recorded.
        /// </summary>
        public string PatternId;
        public string PatternName;
        /// <summary>
        /// Scale is the descriptor percentage divided by 100. It is replaced by 1.0 when it falls
        /// outside the open range 0.01..100.
        /// </summary>
        public double PatternScale = 1.0;
        public double PatternOpacity = 1.0;

        // 内发光
        public bool HasInnerGlow;
        /// <summary>
        /// Inner-glow result, written by ParseInnerGlowItem with the same flooring and clamping
        /// rules as the outer glow.
        /// </summary>
        public double InnerGlowChoke, InnerGlowBlur;
        public Color InnerGlowColor = Colors.White;
        public double InnerGlowOpacity = 0.5;

        // 光泽
        public bool HasSatin;
        /// <summary>
        /// Satin result, written by ParseSatinItem. Angle is kept as read, while distance and blur
        /// are floored at zero.
        /// </summary>
        public double SatinAngle, SatinDistance, SatinBlur;
        public Color SatinColor = Colors.Black;
        public double SatinOpacity = 0.5;

        // 单色叠加
        public bool HasSolidOverlay;
        /// <summary>
        /// Solid overlay result. It is recorded only when the item both is enabled and carries an
        /// explicit colour.
        /// </summary>
        public Color SolidOverlayColor = Colors.Black;
        public double SolidOverlayOpacity = 1.0;

        /// <summary>
        /// Written only from the vector stroke block's fillEnabled key. Every other parse path, and
        /// a block without that key, leaves it true.
        /// </summary>
        public bool _strokeFillEnabled = true;

        /// <summary>
        /// One colour stop. Offset is a 0..1 position along the gradient, and Color's alpha carries
        /// opacity once ApplyStopOpacity has run.
        /// </summary>
        public sealed class GradientStopInfo
        {
            public Color Color;
            public double Offset;
        }

        /// <summary>
        /// Shared signature of the per-effect item parsers, so that ParseEffect can drive them all
        /// the same way. The reader must sit just after an Objc or obj signature when a parser is
        /// called.
        /// </summary>
        private delegate void EffectItemParser(PsdBigEndianReader r, Lfx2Info info, bool apply);

        /// <summary>解析 lfx2 块数据。属性级异常记录 Info 日志并终止后续解析。</summary>
        public static Lfx2Info Parse(byte[] data)
        {
            var info = new Lfx2Info();
            using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(data)))
            {
                // The header is a version word followed by the descriptor version. When the second
                // word is not 16, one more word is consumed, so the class name is read from the
                // following position in either case.
                r.ReadInt32(); // version
                int descriptorVersion = r.ReadInt32();
                if (descriptorVersion != 16)
                {
                    descriptorVersion = r.ReadInt32();
                }
                // The root class name and class key are read only to advance the stream.
                r.ReadUnicodeString();
                ReadKey(r);

                // The item count is capped at 10000, so a corrupt length fails at once with a
                // FormatException instead of looping over garbage.
                int count = r.ReadInt32();
                if (count < 0 || count > 10000)
                {
                    throw new FormatException("lfx2 根 descriptor 项数异常: " + count);
                }
                // The master switch is applied after the loop, so its position among the keys does
                // not matter.
                bool masterEnabled = true;
                for (int i = 0; i < count; i++)
                {
                    // Each root item is a key followed by a four-character type signature, and the
                    // switch below must consume exactly that one value.
                    string key = ReadKey(r);
                    string sig = r.ReadSignature();
                    try
                    {
                        switch (key)
                        {
                            // A bool value sets the switch from its byte. A value of any other
                            // type turns all effects off.
                            case "masterFXSwitch":
                                if (sig == "bool")
                                {
                                    masterEnabled = r.ReadByte() != 0;
                                }
                                else
                                {
                                    masterEnabled = false;
                                }
                                break;
                            // Each effect accepts a short key and two longer forms, and all three
                            // go to the same item parser.
                            case "DrSh":
                            case "dropShadow":
                            case "dropShadowMulti":
                                ParseEffect(sig, r, ParseShadowItem, info);
                                break;
                            case "OrGl":
                            case "outerGlow":
                            case "outerGlowMulti":
                                ParseEffect(sig, r, ParseGlowItem, info);
                                break;
                            case "FrFX":
                            case "frameFX":
                            case "frameFXMulti":
                                ParseEffect(sig, r, ParseStrokeItem, info);
                                break;
                            case "GrFl":
                            case "gradientFill":
                            case "gradientFillMulti":
                                ParseEffect(sig, r, ParseGradientItem, info);
                                break;
                            case "Ptrn":
                            case "patternFill":
                            case "patternFillMulti":
                                ParseEffect(sig, r, ParsePatternItem, info);
                                break;
                            case "SoFi":
                            case "solidFill":
                            case "solidFillMulti":
                                ParseEffect(sig, r, ParseSolidFillItem, info);
                                break;
                            case "IrGl":
                            case "innerGlow":
                            case "innerGlowMulti":
                                ParseEffect(sig, r, ParseInnerGlowItem, info);
                                break;
                            case "ChFX":
                            case "chromeFX":
                            case "chromeFXMulti":
                                ParseEffect(sig, r, ParseSatinItem, info);
                                break;
                            // Unknown keys are still consumed in full. ScanValueEnabled reports
                            // whether any nested enab flag is true while it skips.
                            default:
                                if (ScanValueEnabled(sig, r))
                                {
                                    info.HasUnsupportedEffects = true;
                                    PsdImportLog.Info("lfx2 含启用的不支持效果键 '" + key + "'");
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // After a failure inside one item the reader's offset is unknown, so the
                        // loop stops. Effects already written to info are kept, and the master
                        // switch is still applied below.
                        PsdImportLog.Info("警告: lfx2 属性 '" + key + "' 跳过（" + ex.Message + "）");
                        break; // 字节流状态不确定，终止解析
                    }
                }
                // With the master switch off every Has flag is cleared, but the other fields keep
                // whatever the items wrote. Readers must therefore check the Has flags first.
                if (!masterEnabled)
                {
                    info.HasShadow = info.HasGlow = info.HasStroke = false;
                    info.HasUnsupportedEffects = false;
                    info.HasGradientOverlay = info.HasPatternOverlay = info.HasSolidOverlay = false;
                    info.HasInnerGlow = false;
                    info.HasSatin = false;
                }
            }
            return info;
        }

        /// <summary>
        /// Handles one effect value. A single descriptor goes straight to the parser, a VlLs list
        /// runs the parser on each descriptor entry, and any other type is skipped. All entries
        /// write the same info fields, so when a list has several enabled entries, the last enabled
        /// one wins.
        /// </summary>
        private static void ParseEffect(string sig, PsdBigEndianReader r, EffectItemParser parser, Lfx2Info info)
        {
            if (sig == "Objc" || sig == "obj ")
            {
                parser(r, info, true);
            }
            else if (sig == "VlLs")
            {
                int n = r.ReadInt32();
                // List length is capped at 1000. The FormatException reaches Parse's catch, which
                // ends parsing.
                if (n < 0 || n > 1000)
                {
                    throw new FormatException("lfx2 效果列表项数异常: " + n);
                }
                for (int j = 0; j < n; j++)
                {
                    string s = r.ReadSignature();
                    if (s == "Objc" || s == "obj ")
                    {
                        parser(r, info, true);
                    }
                    else
                    {
                        // List entries that are not descriptors are skipped so the stream stays
                        // aligned.
                        SkipValue(s, r);
                    }
                }
            }
            else
            {
                SkipValue(sig, r);
            }
        }

        /// <summary>
        /// Reads one shadow descriptor into locals and copies them to info only when enab is true,
        /// so a disabled shadow leaves earlier values untouched. A missing enab counts as disabled
        /// because enabled starts false. An enab stored with a non-bool type counts as enabled
        /// through ReadBool's default. Keys may arrive in any order.
        /// </summary>
        private static void ParseShadowItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            // 效果内嵌 descriptor 可有 classID
            r.ReadUnicodeString();
            // The class name and class key are skipped; only the item count that follows is used.
            ReadKey(r);
            int n = r.ReadInt32();
            bool enabled = false, hasColor = false;
            Color color = Colors.Black;
            double opacity = 0.75, angle = 0, dist = 0, blur = 0;
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab":
                        enabled = ReadBool(s, r, true);
                        break;
                    case "Clr ":
                        if (s == "Objc" || s == "obj ")
                        {
                            ParseColor(r, ref color);
                            hasColor = true;
                        }
                        else
                        {
                            SkipValue(s, r);
                        }
                        break;
                    case "Opct":
                        // Opct arrives as a percentage, so 75 becomes 0.75. A non-numeric value is
                        // skipped and the 0.75 default remains.
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "lagl":
                        if (!TryReadUnit(r, s, ref angle)) SkipValue(s, r);
                        break;
                    case "Dstn":
                        if (!TryReadUnit(r, s, ref dist)) SkipValue(s, r);
                        break;
                    case "blur":
                        if (!TryReadUnit(r, s, ref blur)) SkipValue(s, r);
                        break;
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            // Disabled items return before any write, so an earlier enabled list entry keeps its
            // values.
            if (!enabled) return;
            if (apply)
            {
                info.HasShadow = true;
                if (hasColor) info.ShadowColor = color;
                // Opacity is clamped to 0..1, and distance and blur are floored at zero. Angle is
                // kept as read, sign included.
                info.ShadowOpacity = Clamp(opacity, 0, 1);
                info.ShadowAngle = angle;
                info.ShadowDistance = Math.Max(0, dist);
                info.ShadowBlur = Math.Max(0, blur);
            }
        }

        /// <summary>
        /// Outer-glow item, following the same pattern as the shadow parser. It reads choke (Ckmt)
        /// and blur instead of angle and distance, and it defaults to white at 50%.
        /// </summary>
        private static void ParseGlowItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            bool enabled = false, hasColor = false;
            Color color = Colors.White;
            double opacity = 0.5, choke = 0, blur = 0;
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab":
                        enabled = ReadBool(s, r, true);
                        break;
                    case "Clr ":
                        if (s == "Objc" || s == "obj ")
                        {
                            ParseColor(r, ref color);
                            hasColor = true;
                        }
                        else
                        {
                            SkipValue(s, r);
                        }
                        break;
                    case "Opct":
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "Ckmt":
                        if (!TryReadUnit(r, s, ref choke)) SkipValue(s, r);
                        break;
                    case "blur":
                        if (!TryReadUnit(r, s, ref blur)) SkipValue(s, r);
                        break;
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            if (!enabled) return;
            if (apply)
            {
                info.HasGlow = true;
                if (hasColor) info.GlowColor = color;
                info.GlowOpacity = Clamp(opacity, 0, 1);
                info.GlowChoke = Math.Max(0, choke);
                info.GlowBlur = Math.Max(0, blur);
            }
        }

        /// <summary>innerGlow 与 outerGlow 字段相同，但不同的 OSType（IrGl）。</summary>
        private static void ParseInnerGlowItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            // Inner-glow item with the same keys, defaults and gating as the outer glow. It writes
            // only the InnerGlow fields.
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            bool enabled = false, hasColor = false;
            Color color = Colors.White;
            double opacity = 0.5, choke = 0, blur = 0;
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab": enabled = ReadBool(s, r, true); break;
                    case "Clr ":
                        if (s == "Objc" || s == "obj ") { ParseColor(r, ref color); hasColor = true; }
                        else SkipValue(s, r);
                        break;
                    case "Opct":
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "Ckmt":
                        if (!TryReadUnit(r, s, ref choke)) SkipValue(s, r);
                        break;
                    case "blur":
                        if (!TryReadUnit(r, s, ref blur)) SkipValue(s, r);
                        break;
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            if (!enabled) return;
            if (apply)
            {
                info.HasInnerGlow = true;
                if (hasColor) info.InnerGlowColor = color;
                info.InnerGlowOpacity = Clamp(opacity, 0, 1);
                info.InnerGlowChoke = Math.Max(0, choke);
                info.InnerGlowBlur = Math.Max(0, blur);
            }
        }

        /// <summary>chromeFX（光泽）：angle/distance/blur + 颜色。</summary>
        private static void ParseSatinItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            // Satin item. It reads the same keys as the shadow (angle, distance, blur, colour,
            // opacity) but defaults to 50% opacity and writes only the Satin fields.
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            bool enabled = false, hasColor = false;
            Color color = Colors.Black;
            double opacity = 0.5, angle = 0, dist = 0, blur = 0;
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab": enabled = ReadBool(s, r, true); break;
                    case "Clr ":
                        if (s == "Objc" || s == "obj ") { ParseColor(r, ref color); hasColor = true; }
                        else SkipValue(s, r);
                        break;
                    case "Opct":
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "lagl":
                        if (!TryReadUnit(r, s, ref angle)) SkipValue(s, r);
                        break;
                    case "Dstn":
                        if (!TryReadUnit(r, s, ref dist)) SkipValue(s, r);
                        break;
                    case "blur":
                        if (!TryReadUnit(r, s, ref blur)) SkipValue(s, r);
                        break;
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            if (!enabled) return;
            if (apply)
            {
                info.HasSatin = true;
                if (hasColor) info.SatinColor = color;
                info.SatinOpacity = Clamp(opacity, 0, 1);
                info.SatinAngle = angle;
                info.SatinDistance = Math.Max(0, dist);
                info.SatinBlur = Math.Max(0, blur);
            }
        }

        /// <summary>
        /// Stroke item. It reads size, colour, opacity, style and paint type, plus the gradient
        /// keys used when the stroke is painted with a gradient. Everything is gathered first and
        /// only combined after the loop, because the paint type decides whether the gradient is
        /// used.
        /// </summary>
        private static void ParseStrokeItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            bool enabled = false, hasColor = false;
            Color color = Colors.Red;
            // Opacity defaults to 100%, so a stroke without Opct is fully opaque.
            double opacity = 1.0, size = 0;
            string styleKey = null, paintType = null;
            List<GradientStopInfo> gradStops = null;
            List<double[]> gradTrans = null;
            double gradAngle = 0;
            bool gradRev = false, gradRadial = false;

            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab": enabled = ReadBool(s, r, true); break;
                    case "Clr ":
                        if (s == "Objc" || s == "obj ")
                        {
                            ParseColor(r, ref color);
                            hasColor = true;
                        }
                        else SkipValue(s, r);
                        break;
                    case "Opct":
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "Sz  ":
                        if (!TryReadUnit(r, s, ref size)) SkipValue(s, r);
                        break;
                    // Styl and PntT are read as enum values (type key, then value key) without
                    // checking the signature, so an enum must be stored here.
                    case "Styl":
                        ReadKey(r);
                        styleKey = ReadKey(r);
                        break;
                    case "PntT":
                        ReadKey(r);
                        paintType = ReadKey(r);
                        break;
                    // The gradient descriptor yields both colour stops and transparency stops.
                    // They are merged only once the paint type is known.
                    case "Grad":
                        if (s == "Objc" || s == "obj ")
                        {
                            ParseGradientStopsDescriptor(r, out gradStops, out gradTrans);
                        }
                        else SkipValue(s, r);
                            break;
                    case "Angl":
                        if (!TryReadUnit(r, s, ref gradAngle)) SkipValue(s, r);
                        break;
                    case "Rvrs":
                        gradRev = ReadBool(s, r, false);
                        break;
                    case "Type":
                    {
                        ReadKey(r);
                        // Trailing spaces are trimmed before comparing. Only Rdl selects radial;
                        // any other value counts as linear.
                        string gt = ReadKey(r).TrimEnd();
                        // "Lnr " vs "Rdl "
                        gradRadial = (gt == "Rdl");
                        break;
                    }
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            // A size of zero or less means no stroke is recorded, even when enabled.
            if (!enabled || size <= 0) return;
            if (apply)
            {
                info.HasStroke = true;
                if (hasColor) info.StrokeColor = color;
                // The stroke opacity becomes the colour's alpha. For example, 0.5 gives
                // Math.Round(127.5), which rounds half to even and yields 128.
                info.StrokeColor = Color.FromArgb(
                    (byte)Math.Round(Clamp(opacity, 0, 1) * 255), info.StrokeColor.R, info.StrokeColor.G, info.StrokeColor.B);
                info.StrokeSize = size;
                info.StrokeStyle = styleKey;
                if (paintType == "GrFl" && gradStops != null && gradStops.Count >= 2)
                {
                    // Transparency stops are applied with factor 1.0, because the stroke opacity
                    // already sits in StrokeColor's alpha rather than in the stops.
                    ApplyStopOpacity(gradStops, gradTrans, 1.0);
                    info.HasStrokeGradient = true;
                    info.StrokeGradientStops = gradStops;
                    info.StrokeGradientAngle = gradAngle;
                    info.StrokeGradientRadial = gradRadial;
                    info.StrokeGradientReverse = gradRev;
                }
                else if (paintType != null && paintType != "SClr")
                {
                    // Other paint types keep the plain colour and are only logged.
                    PsdImportLog.Info("lfx2 描边填充类型 '" + paintType + "' 退回 Clr 纯色近似");
                }
            }
        }

        // ===================================================================
        // gradientFill / patternFill 效果解析（从效果 descriptor 内部或资源块 GdFl/PtFl 的 descriptor 内部）
        // ===================================================================

        private static void ParseGradientItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            r.ReadUnicodeString(); // classID name
            ReadKey(r);             // classID key
            // Gradient-overlay item. Unlike the shadow and glow parsers, it checks apply together
            // with enabled and writes nothing unless a usable gradient was found.
            int n = r.ReadInt32();
            bool enabled = false;
            double opacity = 1.0, angle = 0;
            bool reverse = false, radial = false;
            List<GradientStopInfo> gradStops = null;
            List<double[]> gradTrans = null;

            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab": enabled = ReadBool(s, r, true); break;
                    case "Opct":
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "Angl":
                        if (!TryReadUnit(r, s, ref angle)) SkipValue(s, r);
                        break;
                    case "Rvrs":
                        reverse = ReadBool(s, r, false);
                        break;
                    case "Type":
                    {
                        ReadKey(r);
                        string gt = ReadKey(r).TrimEnd();
                        radial = (gt == "Rdl");
                        break;
                    }
                    case "Grad":
                        if (s == "Objc" || s == "obj ")
                        {
                            ParseGradientStopsDescriptor(r, out gradStops, out gradTrans);
                        }
                        else SkipValue(s, r);
                        break;
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            // Nothing is written when the item is disabled or has fewer than two colour stops, so
            // a single-stop gradient is dropped entirely.
            if (!enabled || !apply) return;
            if (gradStops == null || gradStops.Count < 2) return;
            // 应用 opacity 到 stop 色
            ApplyStopOpacity(gradStops, gradTrans, opacity);
            info.HasGradientOverlay = true;
            info.GradientStops = gradStops;
            info.GradientAngle = angle;
            info.GradientRadial = radial;
            info.GradientReverse = reverse;
            info.GradientOpacity = Clamp(opacity, 0, 1);
        }

        /// <summary>解析 8BIM GdFl 块（独立 gradientFillLayer）的 descriptor，返回图层级渐变 fill。
        /// 注意：与效果内的 gradientFill 结构一致（descriptor 版本字段=16）。</summary>
        public static Lfx2Info ParseGradientFillBlock(byte[] data)
        {
            // Unlike Parse, this block starts directly with the descriptor version word, and any
            // value other than 16 throws. Both Grdn and Grad keys hold the stops descriptor, and
            // there is no enab check.
            var info = new Lfx2Info();
            using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(data)))
            {
                int ver = r.ReadInt32();
                if (ver != 16) throw new FormatException("GdFl descriptor 版本异常");
                r.ReadUnicodeString();
                ReadKey(r);

                int n = r.ReadInt32();
                if (n < 0 || n > 1000) throw new FormatException("GdFl 根 descriptor 项数异常: " + n);

                double opacity = 1.0, angle = 0;
                bool reverse = false, radial = false;
                List<GradientStopInfo> gradStops = null;
                List<double[]> gradTrans = null;

                for (int i = 0; i < n; i++)
                {
                    string k = ReadKey(r);
                    string s = r.ReadSignature();
                    switch (k)
                    {
                        case "Grdn":
                        case "Grad":  // stopsList
                            if (s == "Objc" || s == "obj ")
                            {
                                ParseGradientStopsDescriptor(r, out gradStops, out gradTrans);
                            }
                            else SkipValue(s, r);
                            break;
                        case "Type":  // grdientType enum
                        {
                            ReadKey(r);
                            string gt = ReadKey(r).TrimEnd();
                            radial = (gt == "Rdl");
                            break;
                        }
                        case "Rvrs":
                            reverse = ReadBool(s, r, false);
                            break;
                        case "Angl":
                            if (!TryReadUnit(r, s, ref angle)) SkipValue(s, r);
                            break;
                        case "Opct":
                            if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                            break;
                        default:
                            SkipValue(s, r);
                            break;
                    }
                }
                // Fewer than two colour stops returns null rather than an empty object, so callers
                // see no gradient at all.
                if (gradStops == null || gradStops.Count < 2) return null;
                ApplyStopOpacity(gradStops, gradTrans, opacity);
                info.HasGradientOverlay = true;
                info.GradientStops = gradStops;
                info.GradientAngle = angle;
                info.GradientRadial = radial;
                info.GradientReverse = reverse;
                info.GradientOpacity = 1.0;   // 已内置 opacity, 避免 FillLayer 再应用
            }
            return info;
        }

        /// <summary>解析 8BIM PtFl 块（独立 patternFillLayer）的描述符，返回图案引用。</summary>
        public static Lfx2Info ParsePatternFillBlock(byte[] data)
        {
            // Reads a standalone pattern fill block. Only the pattern's Idnt and Name text fields
            // and the Scl percentage are kept, and everything else is skipped. There is no enab
            // check, and PatternOpacity stays at its 1.0 default.
            var info = new Lfx2Info();
            using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(data)))
            {
                int ver = r.ReadInt32();
                if (ver != 16) throw new FormatException("PtFl descriptor 版本异常");
                r.ReadUnicodeString();
                ReadKey(r);

                int n = r.ReadInt32();
                if (n < 0 || n > 1000) throw new FormatException("PtFl 根 descriptor 项数异常: " + n);

                double scale = 1.0;
                string patternId = null;
                string patternName = null;

                for (int i = 0; i < n; i++)
                {
                    string k = ReadKey(r);
                    string s = r.ReadSignature();
                    switch (k)
                    {
                        case "Ptrn":
                        {
                            // The nested pattern descriptor is walked by hand so that Idnt and
                            // Name can be picked out by key when they are TEXT values.
                            if (s == "Objc" || s == "obj ")
                            {
                                r.ReadUnicodeString(); ReadKey(r);
                                int im = r.ReadInt32();
                                if (im < 0 || im > 1000) throw new FormatException("图案 descriptor 项数异常");
                                for (int j = 0; j < im; j++)
                                {
                                    string pk = ReadKey(r);
                                    string ps = r.ReadSignature();
                                    if (pk == "Idnt" && ps == "TEXT") patternId = r.ReadUnicodeString();
                                    else if (pk == "Name" && ps == "TEXT") patternName = r.ReadUnicodeString();
                                    else SkipValue(ps, r);
                                }
                            }
                            else SkipValue(s, r);
                            break;
                        }
                        case "Scl ":
                            // A scale of 150 becomes 1.5. The range check below turns a result of
                            // 0.01 or less, or 100 or more, into 1.0.
                            if (!TryReadUnit(r, s, ref scale)) SkipValue(s, r);
                            else scale /= 100.0;
                            break;
                        default:
                            SkipValue(s, r);
                            break;
                    }
                }
                // A missing or empty pattern id returns null, whatever other keys were present.
                if (string.IsNullOrEmpty(patternId)) return null;
                info.HasPatternOverlay = true;
                info.PatternId = patternId;
                info.PatternName = patternName;
                info.PatternScale = scale > 0.01 && scale < 100 ? scale : 1.0;
            }
            return info;
        }

        // ---------------- 渐变辅助：解析 descriptor 内部的 stopsList (class "stopsList") ----------------

        private static void ParseGradientStopsDescriptor(PsdBigEndianReader r,
            out List<GradientStopInfo> stops, out List<double[]> transparency)
        {
            // Fills both outputs from a stops descriptor: Clrs becomes colour stops and Trns
            // becomes [location, opacity] pairs. Each output stays null when its list key is
            // absent, and a repeated key replaces the earlier list.
            stops = null;
            transparency = null;
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            if (n < 0 || n > 10000) throw new FormatException("渐变 descriptor 项数异常");
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                if (k == "Clrs" && s == "VlLs")
                {
                    // Stop counts are capped at 1000 so a corrupt count throws instead of reading
                    // past the data.
                    int cs = r.ReadInt32();
                    if (cs < 0 || cs > 1000) throw new FormatException("渐变颜色 stop 数异常");
                    stops = new List<GradientStopInfo>();
                    for (int j = 0; j < cs; j++)
                    {
                        string s2 = r.ReadSignature();
                        if (s2 != "Objc" && s2 != "obj ") { SkipValue(s2, r); continue; }
                        // Each stop entry is its own descriptor, so its class name and key are
                        // skipped before its field count is read.
                        r.ReadUnicodeString(); ReadKey(r);
                        int fc = r.ReadInt32();
                        Color c = Colors.Black;
                        bool hasC = false;
                        double loc = 0;
                        for (int f = 0; f < fc; f++)
                        {
                            string fk = ReadKey(r);
                            string fsig = r.ReadSignature();
                            if (fk == "Clr " && (fsig == "Objc" || fsig == "obj "))
                            {
                                ParseColor(r, ref c);
                                hasC = true;
                            }
                            else if (fk == "Lctn" && fsig == "long")
                            {
                                // Locations are integers scaled by 4096, so 2048 gives 0.5 and
                                // 4096 gives 1.0. The result is clamped to 0..1 when the stop is
                                // added.
                                loc = r.ReadInt32() / 4096.0;
                            }
                            else SkipValue(fsig, r);
                        }
                        // A stop without a colour descriptor is dropped, so the list can end up
                        // shorter than the count read.
                        if (hasC)
                        {
                            stops.Add(new GradientStopInfo { Color = c, Offset = Clamp(loc, 0, 1) });
                        }
                    }
                }
                else if (k == "Trns" && s == "VlLs")
                {
                    int ts = r.ReadInt32();
                    if (ts < 0 || ts > 1000) throw new FormatException("渐变透明 stop 数异常");
                    transparency = new List<double[]>();
                    for (int j = 0; j < ts; j++)
                    {
                        string s2 = r.ReadSignature();
                        if (s2 != "Objc" && s2 != "obj ") { SkipValue(s2, r); continue; }
                        r.ReadUnicodeString(); ReadKey(r);
                        int fc = r.ReadInt32();
                        double loc = 0, opac = 1;
                        for (int f = 0; f < fc; f++)
                        {
                            string fk = ReadKey(r);
                            string fsig = r.ReadSignature();
                            // Opct is read as a percentage. When it is not numeric, TryReadUnit
                            // consumes nothing and the final else branch skips the value.
                            if (fk == "Opct" && TryReadUnit(r, fsig, ref opac))
                            {
                                opac /= 100.0;
                            }
                            else if (fk == "Lctn" && fsig == "long")
                            {
                                loc = r.ReadInt32() / 4096.0;
                            }
                            else SkipValue(fsig, r);
                        }
                        // Every descriptor entry yields a pair, defaulting to location 0 and full
                        // opacity when those keys are missing.
                        transparency.Add(new double[] { Clamp(loc, 0, 1), Clamp(opac, 0, 1) });
                    }
                }
                else
                {
                    SkipValue(s, r);
                }
            }
        }

        /// <summary>
        /// Sets each colour stop's alpha by interpolating over the transparency stops, then
        /// multiplies it by opacity, changing the stops in place. For transparency [(0,1),(1,0)]
        /// and a stop at 0.25, span is 1, t is 0.25 and alpha is 0.75. With opacity 0.8 that
        /// becomes 0.6, which gives byte 153.
        /// </summary>
        private static void ApplyStopOpacity(List<GradientStopInfo> stops,
            List<double[]> transparency, double opacity)
        {
            foreach (var stop in stops)
            {
                double alpha = 1.0;
                // With no transparency stops, alpha starts at full before the opacity factor is
                // applied.
                if (transparency != null && transparency.Count > 0)
                {
                    bool found = false;
                    // 计算此 stop 位置处的透明度
                    for (int ti = 0; ti < transparency.Count - 1; ti++)
                    {
                        // The first pair of neighbours that brackets the offset wins, which relies
                        // on the transparency stops being in ascending location order.
                        if (stop.Offset >= transparency[ti][0] && stop.Offset <= transparency[ti + 1][0])
                        {
                            double span = transparency[ti + 1][0] - transparency[ti][0];
                            // Two transparency stops at the same location give a zero span, so t
                            // becomes 0 and the left value is used. Stops outside the covered
                            // range take the nearest end value; a single transparency stop always
                            // lands there.
                            double t = span > 1e-9 ? (stop.Offset - transparency[ti][0]) / span : 0;
                            alpha = transparency[ti][1] + (transparency[ti + 1][1] - transparency[ti][1]) * t;
                            found = true;
                            break;
                        }
                    }
                    // 边界外用最近
                    if (!found)
                        alpha = stop.Offset < transparency[0][0] ? transparency[0][1] : transparency[transparency.Count - 1][1];
                }
                // The overall opacity is clamped before multiplying, so a value above 1 cannot
                // push alpha over the stop's own level.
                alpha *= Clamp(opacity, 0, 1);
                stop.Color = Color.FromArgb(ToByte(alpha * 255), stop.Color.R, stop.Color.G, stop.Color.B);
            }
        }

        private static void ParsePatternItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            // Pattern-overlay item. It walks the same keys as ParsePatternFillBlock, but it is
            // gated by enab and also keeps the overlay opacity.
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            bool enabled = false;
            double opacity = 1.0, scale = 1.0;
            string patternId = null;
            string patternName = null;
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab": enabled = ReadBool(s, r, true); break;
                    case "Opct":
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "Scl ":
                        if (!TryReadUnit(r, s, ref scale)) SkipValue(s, r);
                        else scale /= 100.0;
                        break;
                    case "Ptrn":
                    {
                        if (s == "Objc" || s == "obj ")
                        {
                            r.ReadUnicodeString();
                            ReadKey(r);
                            int im = r.ReadInt32();
                            if (im < 0 || im > 1000) throw new FormatException("图案 descriptor 项数异常");
                            for (int j = 0; j < im; j++)
                            {
                                string pk = ReadKey(r);
                                string ps = r.ReadSignature();
                                if (pk == "Idnt" && ps == "TEXT") patternId = r.ReadUnicodeString();
                                else if (pk == "Name" && ps == "TEXT") patternName = r.ReadUnicodeString();
                                else SkipValue(ps, r);
                            }
                        }
                        else SkipValue(s, r);
                        break;
                    }
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            // Both a true enab and a non-empty pattern id are required before anything is written.
            if (!enabled || !apply) return;
            if (string.IsNullOrEmpty(patternId)) return;
            info.HasPatternOverlay = true;
            info.PatternId = patternId;
            info.PatternName = patternName;
            info.PatternScale = scale > 0.01 && scale < 100 ? scale : 1.0;
            info.PatternOpacity = Clamp(opacity, 0, 1);
        }

        private static void ParseSolidFillItem(PsdBigEndianReader r, Lfx2Info info, bool apply)
        {
            // Solid-overlay item. It needs both enab true and an explicit colour; without Clr
            // nothing is recorded.
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            bool enabled = false, hasColor = false;
            Color color = Colors.Black;
            double opacity = 1.0;

            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                switch (k)
                {
                    case "enab": enabled = ReadBool(s, r, true); break;
                    case "Opct":
                        if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                        break;
                    case "Clr ":
                        if (s == "Objc" || s == "obj ")
                        {
                            ParseColor(r, ref color);
                            hasColor = true;
                        }
                        else SkipValue(s, r);
                        break;
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            if (!enabled || !apply) return;
            if (!hasColor) return;
            info.HasSolidOverlay = true;
            info.SolidOverlayColor = color;
            info.SolidOverlayOpacity = Clamp(opacity, 0, 1);
        }

        // ---------------- 解析原语 ----------------

        private static void ParseColor(PsdBigEndianReader r, ref Color color)
        {
            // Reads an RGB colour descriptor into an opaque Color. Four-character keys carry
            // 0..255 values, while the Float keys carry 0..1 and are scaled by 255. For example,
            // redFloat 0.5 gives 127.5, which ToByte rounds to 128. Channels that are absent stay
            // 0, and any other keys are skipped.
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            double rd = 0, gn = 0, bl = 0;
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                double v;
                switch (k)
                {
                    case "Rd  ": case "redFloat":
                        if (TryReadNumber(r, s, out v)) rd = (k == "redFloat" ? v * 255 : v);
                        else SkipValue(s, r);
                        break;
                    case "Grn ": case "greenFloat":
                        if (TryReadNumber(r, s, out v)) gn = (k == "greenFloat" ? v * 255 : v);
                        else SkipValue(s, r);
                        break;
                    case "Bl  ": case "blueFloat":
                        if (TryReadNumber(r, s, out v)) bl = (k == "blueFloat" ? v * 255 : v);
                        else SkipValue(s, r);
                        break;
                    default:
                        SkipValue(s, r);
                        break;
                }
            }
            // Alpha is always 255 here; callers apply any opacity themselves.
            color = Color.FromArgb(255, ToByte(rd), ToByte(gn), ToByte(bl));
        }

        /// <summary>
        /// Returns the byte as a flag when the value is bool. Otherwise it skips the value and
        /// returns def, so each caller decides how a mistyped flag counts.
        /// </summary>
        private static bool ReadBool(string os, PsdBigEndianReader r, bool def)
        {
            if (os == "bool") return r.ReadByte() != 0;
            SkipValue(os, r);
            return def;
        }

        /// <summary>
        /// Reads UntF (unit signature, then a double), doub or long into value and returns true.
        /// For any other type nothing is consumed and value is unchanged, so the caller must call
        /// SkipValue.
        /// </summary>
        private static bool TryReadUnit(PsdBigEndianReader r, string os, ref double value)
        {
            if (os == "UntF") { r.ReadSignature(); value = r.ReadDouble(); return true; }
            if (os == "doub") { value = r.ReadDouble(); return true; }
            if (os == "long") { value = r.ReadInt32(); return true; }
            return false;
        }

        /// <summary>
        /// Accepts the same three types as TryReadUnit, but value is reset to 0 through the out
        /// parameter when the type does not match.
        /// </summary>
        private static bool TryReadNumber(PsdBigEndianReader r, string os, out double value)
        {
            value = 0;
            if (os == "doub") { value = r.ReadDouble(); return true; }
            if (os == "UntF") { r.ReadSignature(); value = r.ReadDouble(); return true; }
            if (os == "long") { value = r.ReadInt32(); return true; }
            return false;
        }

        /// <summary>
        /// Consumes exactly one value of the given type, recursing into descriptors and lists, so
        /// callers can ignore keys they do not handle. Lengths and counts are bounded. An unknown
        /// type throws, because its size cannot be known and the stream could not be realigned.
        /// </summary>
        private static void SkipValue(string os, PsdBigEndianReader r)
        {
            switch (os)
            {
                case "bool": r.ReadByte(); break;
                case "doub": r.ReadDouble(); break;
                case "long": r.ReadInt32(); break;
                case "UntF": r.ReadSignature(); r.ReadDouble(); break;
                case "enum": ReadKey(r); ReadKey(r); break;
                case "TEXT": r.ReadUnicodeString(); break;
                case "tdta":
                {
                    int len = r.ReadInt32();
                    // Raw tdta data is capped at 16 MiB before it is skipped.
                    if (len < 0 || len > 16 * 1024 * 1024) throw new FormatException("tdta 长度异常: " + len);
                    r.Skip(len);
                    break;
                }
                case "obj ": case "Objc":
                {
                    r.ReadUnicodeString();
                    ReadKey(r);
                    int n = r.ReadInt32();
                    if (n < 0 || n > 100000) throw new FormatException("嵌套 descriptor 项数异常: " + n);
                    for (int i = 0; i < n; i++) { ReadKey(r); SkipValue(r.ReadSignature(), r); }
                    break;
                }
                case "VlLs":
                {
                    int n = r.ReadInt32();
                    if (n < 0 || n > 100000) throw new FormatException("list 项数异常: " + n);
                    for (int i = 0; i < n; i++) SkipValue(r.ReadSignature(), r);
                    break;
                }
                default:
                    throw new FormatException("lfx2 未知 OSType: " + os);
            }
        }

        /// <summary>扫描 descriptor 中是否存在 enab==true 的子项。</summary>
        private static bool ScanValueEnabled(string os, PsdBigEndianReader r)
        {
            // Walks a value the same way SkipValue does, but returns true when any descriptor
            // inside it has a nonzero enab bool. Every list entry and descriptor item is still
            // consumed after a true result, so the stream stays aligned.
            switch (os)
            {
                case "bool": r.ReadByte(); return false;
                case "doub": r.ReadDouble(); return false;
                case "long": r.ReadInt32(); return false;
                case "UntF": r.ReadSignature(); r.ReadDouble(); return false;
                case "enum": ReadKey(r); ReadKey(r); return false;
                case "TEXT": r.ReadUnicodeString(); return false;
                case "tdta":
                {
                    int len = r.ReadInt32();
                    if (len < 0 || len > 16 * 1024 * 1024) throw new FormatException("tdta 长度异常: " + len);
                    r.Skip(len);
                    return false;
                }
                case "obj ": case "Objc":
                    return ScanDescriptorEnabled(r);
                case "VlLs":
                {
                    int n = r.ReadInt32();
                    if (n < 0 || n > 100000) throw new FormatException("list 项数异常: " + n);
                    bool en = false;
                    for (int i = 0; i < n; i++) { if (ScanValueEnabled(r.ReadSignature(), r)) en = true; }
                    return en;
                }
                default:
                    throw new FormatException("lfx2 未知 OSType: " + os);
            }
        }

        private static bool ScanDescriptorEnabled(PsdBigEndianReader r)
        {
            // Checks enab on this descriptor's own items and recurses into every other item's
            // value, so an enabled flag at any depth makes the result true.
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            if (n < 0 || n > 100000) throw new FormatException("嵌套 descriptor 项数异常: " + n);
            bool en = false;
            for (int i = 0; i < n; i++)
            {
                string k = ReadKey(r);
                string s = r.ReadSignature();
                if (k == "enab" && s == "bool")
                {
                    if (r.ReadByte() != 0) en = true;
                }
                else if (ScanValueEnabled(s, r))
                {
                    en = true;
                }
            }
            return en;
        }

        private static string ReadKey(PsdBigEndianReader r)
        {
            // Keys are length-prefixed. A zero length means a four-character signature follows, as
            // in Clr or enab; otherwise that many UTF-8 bytes form a longer name such as
            // masterFXSwitch. Lengths below zero or above 4096 throw.
            int len = r.ReadInt32();
            if (len == 0) return r.ReadSignature();
            if (len < 0 || len > 4096) throw new FormatException("descriptor key 长度异常: " + len);
            byte[] b = r.ReadBytes(len);
            return System.Text.Encoding.UTF8.GetString(b, 0, b.Length);
        }

        private static double Clamp(double v, double lo, double hi)
        {
            // A NaN input passes through unchanged, because both comparisons are false.
            return v < lo ? lo : (v > hi ? hi : v);
        }

        /// <summary>克隆仅填充相关字段（无任何描边）。用于将描边与填充解耦为不同渲染层。</summary>
        public Lfx2Info CloneFillOnly()
        {
            // Builds a new object holding only the solid, gradient, pattern, inner-glow and satin
            // fields. Shadow, outer glow, stroke and the unsupported flag keep their defaults, and
            // _strokeFillEnabled stays true.
            var c = new Lfx2Info();
            c.HasSolidOverlay = this.HasSolidOverlay;
            c.SolidOverlayColor = this.SolidOverlayColor;
            c.SolidOverlayOpacity = this.SolidOverlayOpacity;
            c.HasGradientOverlay = this.HasGradientOverlay;
            if (this.GradientStops != null)
            {
                // Stops are copied into new instances, so changes to a clone's stops do not reach
                // this object.
                c.GradientStops = new List<GradientStopInfo>();
                foreach (var s in this.GradientStops)
                    c.GradientStops.Add(new GradientStopInfo { Color = s.Color, Offset = s.Offset });
            }
            c.GradientAngle = this.GradientAngle; c.GradientRadial = this.GradientRadial;
            c.GradientReverse = this.GradientReverse; c.GradientOpacity = this.GradientOpacity;
            c.HasPatternOverlay = this.HasPatternOverlay;
            c.PatternId = this.PatternId; c.PatternName = this.PatternName; c.PatternScale = this.PatternScale; c.PatternOpacity = this.PatternOpacity;
            c.HasInnerGlow = this.HasInnerGlow; c.InnerGlowColor = this.InnerGlowColor;
            c.InnerGlowOpacity = this.InnerGlowOpacity; c.InnerGlowChoke = this.InnerGlowChoke; c.InnerGlowBlur = this.InnerGlowBlur;
            c.HasSatin = this.HasSatin; c.SatinColor = this.SatinColor;
            c.SatinOpacity = this.SatinOpacity; c.SatinAngle = this.SatinAngle; c.SatinDistance = this.SatinDistance; c.SatinBlur = this.SatinBlur;
            return c;
        }

        /// <summary>克隆仅描边字段（含 StrokeSize/Color/Style + 渐变）。</summary>
        public Lfx2Info CloneStrokeFill()
        {
            // Starts from the fill-only clone and adds the stroke fields, so the result carries
            // fill and stroke but still no shadow or outer glow. _strokeFillEnabled is not copied
            // and stays true.
            var c = CloneFillOnly();
            c.HasStroke = this.HasStroke; c.StrokeColor = this.StrokeColor; c.StrokeSize = this.StrokeSize; c.StrokeStyle = this.StrokeStyle;
            c.HasStrokeGradient = this.HasStrokeGradient;
            if (this.StrokeGradientStops != null)
            {
                c.StrokeGradientStops = new List<GradientStopInfo>();
                foreach (var s in this.StrokeGradientStops)
                    c.StrokeGradientStops.Add(new GradientStopInfo { Color = s.Color, Offset = s.Offset });
            }
            c.StrokeGradientAngle = this.StrokeGradientAngle;
            c.StrokeGradientRadial = this.StrokeGradientRadial; c.StrokeGradientReverse = this.StrokeGradientReverse;
            return c;
        }

        private static byte ToByte(double v)
        {
            // Rounds and then clamps to 0..255. For example, 300 gives 255, -3 gives 0, and 127.5
            // gives 128 under Math.Round's round-half-to-even.
            int i = (int)Math.Round(v);
            return i < 0 ? (byte)0 : (i > 255 ? (byte)255 : (byte)i);
        }
        // ===================================================================
        // smartObject layer effects（描边 / 叠加 — vscg 资源块 key）
        // ===================================================================

        /// <summary>解析矢量描边块描述符内的描边参数。</summary>
        public static Lfx2Info ParseVectorStrokeBlock(byte[] data)
        {
            // Reads a vector stroke descriptor into a new object that carries stroke data plus any
            // gradient or pattern from the stroke content. Unlike the fill-block parsers, a wrong
            // version or item count returns null instead of throwing.
            using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(data)))
            {
                int ver = r.ReadInt32();
                if (ver != 16) return null;  // descriptor version 字段=16
                r.ReadUnicodeString();
                ReadKey(r);
                int n = r.ReadInt32();
                if (n < 0 || n > 1000) return null;

                bool strokeEnabled = false;
                bool fillEnabled = true;   // Ps 默认有填充
                double lineWidth = 0;
                double opacity = 1.0;
                Color strokeColor = Colors.White;
                bool hasContent = false;
                string contentType = null;
                Lfx2Info strokeGradInfo = null;
                Lfx2Info patternInfo = null;

                for (int i = 0; i < n; i++)
                {
                    string k = ReadKey(r);
                    string s = r.ReadSignature();
                    switch (k)
                    {
                        case "strokeEnabled":
                            // A non-bool strokeEnabled counts as enabled through ReadBool's
                            // default; a missing key leaves it disabled.
                            strokeEnabled = ReadBool(s, r, true);
                            break;
                        case "fillEnabled":
                            fillEnabled = ReadBool(s, r, true);
                            break;
                        case "strokeStyleLineWidth":
                            if (!TryReadUnit(r, s, ref lineWidth)) SkipValue(s, r);
                            break;
                        case "strokeStyleOpacity":
                            if (TryReadUnit(r, s, ref opacity)) opacity /= 100.0; else SkipValue(s, r);
                            break;
                        case "strokeStyleContent":
                            // fillContentClass descriptor
                            if (s == "Objc" || s == "obj ")
                            {
                                // Records where the content descriptor starts. That offset is used
                                // both to copy the descriptor's bytes into a standalone block and
                                // to rewind and skip it afterwards.
                                long posBeforeSchema = r.Position;
                                int tag = r.ReadInt32(); // should be 16
                                // 部分图层此处缺 0x10,descriptor 直接以 class-name 开始 → 回退
                                if (tag == 16)
                                    r.ReadUnicodeString();
                                else
                                {
                                    // Without the leading 16, the word just read belongs to the
                                    // class name, so the reader is rewound before reading that
                                    // name.
                                    r.Seek(posBeforeSchema);
                                    r.ReadUnicodeString();
                                }
                                // The class key picks which block parser handles the content; the
                                // three recognised keys are the only ones acted on.
                                string fk = ReadKey(r);
                                // The copy runs from the content start to the end of data. The
                                // block parsers stop after their own descriptor, so the trailing
                                // bytes are never read.
                                int blockOffset = (int)posBeforeSchema;
                                int blockLen = data.Length - blockOffset;
                                byte[] inner;
                                if (tag == 16)
                                {
                                    inner = new byte[blockLen];
                                    Buffer.BlockCopy(data, blockOffset, inner, 0, blockLen);
                                }
                                else
                                {
                                    // When the version word is missing, four bytes are prepended
                                    // with the last one set to 16. A big-endian int read then sees
                                    // 16, so the copy parses like a normal block.
                                    inner = new byte[blockLen + 4];
                                    inner[3] = 16;
                                    Buffer.BlockCopy(data, blockOffset, inner, 4, blockLen);
                                }
                                if (fk == "solidColorLayer")
                                {
                                    var c = ParseVscgSolidColorInner(inner);
                                    if (c != null) { strokeColor = c.Value; hasContent = true; contentType = "SClr"; }
                                }
                                else if (fk == "gradientLayer")
                                {
                                    // Gradient and pattern content failures are swallowed, so a
                                    // bad content block only loses that content, not the stroke.
                                    try { strokeGradInfo = ParseGradientFillBlock(inner); }
                            catch { strokeGradInfo = null; }
                                    if (strokeGradInfo != null) contentType = "GrFl";
                                }
                                else if (fk == "patternLayer")
                                {
                                    try { patternInfo = ParsePatternFillBlock(inner); } catch { patternInfo = null; }
                                    if (patternInfo != null) contentType = "Ptnr";
                                }
                                // Rewinds to the content start and skips the value from there, so
                                // the outer key loop resumes at the next key.
                                r.Seek(posBeforeSchema);
                                SkipValue(s, r);
                            }
                            else SkipValue(s, r);
                            break;
                        default:
                            SkipValue(s, r);
                            break;
                    }
                }
                // An enabled stroke with a positive line width is required; otherwise the result
                // is null.
                if (!strokeEnabled || lineWidth <= 0) return null;
                var info = new Lfx2Info();
                info.HasStroke = true;
                info.StrokeSize = lineWidth;
                if (hasContent)
                {
                    // The stroke opacity lives in the colour's alpha. Without solid content the
                    // colour falls back to white; for example, opacity 0.4 gives alpha 102 on
                    // white.
                    info.StrokeColor = Color.FromArgb((byte)Math.Round(Clamp(opacity, 0, 1) * 255), strokeColor.R, strokeColor.G, strokeColor.B);
                }
                else
                {
                    info.StrokeColor = Color.FromArgb((byte)Math.Round(Clamp(opacity, 0, 1) * 255), 255, 255, 255);
                }
                // Gradient and pattern content are copied into the overlay fields, not the
                // StrokeGradient fields.
                if (strokeGradInfo != null)
                {
                    info.HasGradientOverlay = strokeGradInfo.HasGradientOverlay;
                    info.GradientStops = strokeGradInfo.GradientStops;
                    info.GradientAngle = strokeGradInfo.GradientAngle;
                    info.GradientRadial = strokeGradInfo.GradientRadial;
                    info.GradientReverse = strokeGradInfo.GradientReverse;
                    info.GradientOpacity = strokeGradInfo.GradientOpacity;
                }
                if (patternInfo != null)
                {
                    info.HasPatternOverlay = patternInfo.HasPatternOverlay;
                    info.PatternId = patternInfo.PatternId;
                    info.PatternName = patternInfo.PatternName;
                    info.PatternScale = patternInfo.PatternScale;
                }
                // Here StrokeStyle holds the content tag, which differs from the lfx2 Styl value
                // stored by ParseStrokeItem.
                if (contentType != null) info.StrokeStyle = contentType;
                info._strokeFillEnabled = fillEnabled;
                return info;
            }
        }

        /// <summary>解析 smartObject vscg/SoCo 块，返回填充颜色（Descriptor 内部 value=RGB 0..255）。</summary>
        public static Lfx2Info ParseVscgFillBlock(byte[] data)
        {
            // The first four bytes are a type tag, read as single-byte characters. The rest is a
            // descriptor block passed to the matching parser. Inputs under 8 bytes or with an
            // unknown tag give null.
            if (data == null || data.Length < 8) return null;
            string typeSig = "" + (char)data[0] + (char)data[1] + (char)data[2] + (char)data[3];
            var info = new Lfx2Info();
            byte[] inner = new byte[data.Length - 4];
            Buffer.BlockCopy(data, 4, inner, 0, inner.Length);

            switch (typeSig)
            {
                case "GdFl":
                {
                    var g = ParseGradientFillBlock(inner);
                    if (g == null) return null;
                    info.HasGradientOverlay = g.HasGradientOverlay;
                    info.GradientStops = g.GradientStops;
                    info.GradientAngle = g.GradientAngle;
                    info.GradientRadial = g.GradientRadial;
                    info.GradientReverse = g.GradientReverse;
                    info.GradientOpacity = g.GradientOpacity;
                    return info;
                }
                case "PtFl":
                {
                    // Parse failures in the block parsers are not caught here, so a malformed GdFl
                    // or PtFl block throws to the caller.
                    var p = ParsePatternFillBlock(inner);
                    if (p == null) return null;
                    info.HasPatternOverlay = p.HasPatternOverlay;
                    info.PatternId = p.PatternId;
                    info.PatternName = p.PatternName;
                    info.PatternScale = p.PatternScale;
                    return info;
                }
                case "SoCo":
                {
                    var c = ParseVscgSolidColorInner(inner);
                    if (c == null) return null;
                    info.HasSolidOverlay = true;
                    info.SolidOverlayColor = c.Value;
                    // A solid fill from this block is taken as fully opaque, with overlay opacity
                    // 1.0.
                    info.SolidOverlayOpacity = 1.0;
                    return info;
                }
                default:
                    return null;
            }
        }

        /// <summary>从已去掉4字节 type tag 的完整 descriptor 块（含 16 version 头）解析纯色颜色（强制 alpha=255：SoCo 颜色块语义即不透明）。</summary>
        private static Color? ParseVscgSolidColorInner(byte[] data)
        {
            // Finds the Clr descriptor and returns an opaque colour only when Rd, Grn and Bl were
            // all read as doub or UntF. Otherwise it keeps scanning the root items and returns
            // null at the end.
            using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(data)))
            {
                int ver = r.ReadInt32();
                if (ver != 16) return null;
                r.ReadUnicodeString();
                ReadKey(r);
                int n = r.ReadInt32();
                // An item count outside 1..64 is treated as not being a colour block.
                if (n < 1 || n > 64) return null;
                for (int i = 0; i < n; i++)
                {
                    string k = ReadKey(r);
                    string s = r.ReadSignature();
                    if (k == "Clr " && (s == "Objc" || s == "obj "))
                    {
                        r.ReadUnicodeString(); ReadKey(r);
                        int m = r.ReadInt32();
                        double v0 = 0, v1 = 0, v2 = 0; int cnt = 0;
                        for (int j = 0; j < m; j++)
                        {
                            string ck = ReadKey(r);
                            string cs = r.ReadSignature();
                            // A double is read only when at least 8 bytes remain; otherwise the
                            // value goes to SkipValue.
                            if ((cs == "doub" || cs == "UntF") && r.Length - r.Position >= 8)
                            {
                                double v = r.ReadDouble();
                                switch (ck)
                                {
                                    case "Rd  ": v0 = v; cnt++; break;
                                    case "Grn ": v1 = v; cnt++; break;
                                    case "Bl  ": v2 = v; cnt++; break;
                                }
                            }
                            else SkipValue(cs, r);
                        }
                        // Values are taken as 0..255 and rounded by ToByte. With fewer than three
                        // channels this Clr entry yields nothing and scanning continues with the
                        // next root item.
                        if (cnt == 3) return Color.FromArgb(255, ToByte(v0), ToByte(v1), ToByte(v2));
                        continue;
                    }
                    SkipValue(s, r);
                }
                return null;
            }
        }

    }
}

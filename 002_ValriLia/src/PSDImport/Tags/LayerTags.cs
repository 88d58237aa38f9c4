/*
 * Turns a layer's raw tagged blocks into the typed fields of PsdLayer. Interpret walks
 * TaggedBlocks in stored order and dispatches each non-empty block by key; a block that throws is
 * logged and skipped, so the remaining blocks still apply. Where keys touch the same field, the
 * rules inside each case decide: lfx2 beats lfxs, vmsk beats vsms, and SoCo's result replaces a
 * colour that vscg set. Helpers decode the SoCo descriptor into an opaque colour and turn Txt2
 * path points into transformed cubic Bézier segments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using ValriLia.PSDImport.Core;
using ValriLia.PSDImport.Tags;

namespace ValriLia.PSDImport.Tags
{
    /// <summary>
    /// PSD 图层标签解释器。
    /// </summary>
    internal static class LayerTags
    {
        public static void Interpret(PsdLayer layer)
        {
            foreach (var block in layer.TaggedBlocks)
            {
                // Blocks with null or empty data are skipped without logging.
                if (block.Data == null || block.Data.Length == 0) continue;
                // Each block is isolated; the layer name in the message is whatever has been
                // assigned by the time the failure happens.
                try { InterpretBlock(layer, block); }
                catch (Exception ex)
                {
                    // 单块解析失败不阻塞整图层 — 下游 raster 兜底照常工作
                    PsdImportLog.Error("块 '" + block.Key + "' 解析失败（图层 \"" + layer.Name + "\" 走栅格兜底）", ex);
                }
            }
        }

        private static void InterpretBlock(PsdLayer layer, PsdTagBlock block)
        {
            switch (block.Key)
            {
                // luni replaces Name each time it appears.
                case "luni":
                    using (var r = Reader(block.Data))
                        layer.Name = r.ReadUnicodeString();
                    break;

                // Both keys set DividerType from their first Int32, and the later block wins.
                case "lsct":
                case "lsdk":
                    using (var r = Reader(block.Data))
                        layer.DividerType = r.ReadInt32();
                    break;

                case "TySh":
                    // A non-null result makes IsTextLayer true.
                    layer.TextInfo = TyShInfo.Parse(block.Data);
                    break;

                case "Txt2":
                    try
                    {
                        // 用 << >> 包裹原始数据，按 Engine Data 字典解析
                        var raw = block.Data;
                        var wrapped = new byte[raw.Length + 6];
                        wrapped[0] = (byte)'<';
                        wrapped[1] = (byte)'<';
                        Array.Copy(raw, 0, wrapped, 2, raw.Length);
                        wrapped[wrapped.Length - 4] = (byte)'>';
                        wrapped[wrapped.Length - 3] = (byte)'>';

                        var ed = ValriLia.PSDImport.Tags.EngineDataParser.Parse(wrapped);

                        var pathNode = ed.Get("0").Get("8").Get("0");
                        if (pathNode.Type == ValriLia.PSDImport.Tags.EngineDataType.List && pathNode.List != null)
                        {
                            // The first dictionary in the list that yields segments sets the path
                            // text, and the loop stops there.
                            foreach (var pDict in pathNode.List)
                            {
                                var segs = ValriLia.PSDImport.Tags.LayerTags.ParseTxt2Path(pDict);
                                if (segs != null)
                                {
                                    layer.HasPathText = true;
                                    layer.PathTextSegments = segs;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception) { /* Engine Data 格式异常时忽略路径文字 */ }
                    break;

                case "lfx2":
                case "lfxs":
                    // lfx2 always replaces the parsed style; lfxs fills it only while nothing is
                    // parsed yet, whatever the block order.
                    if (layer.Lfx2Info == null || block.Key == "lfx2")
                    {
                        layer.Lfx2Data = block.Data;
                        layer.Lfx2Info = Lfx2Info.Parse(block.Data);
                    }
                    break;

                case "vmsk":
                    layer.VmskData = block.Data;
                    break;

                case "vsms":
                    layer.VsmsData = block.Data;
                    if (layer.VmskData == null)
                        layer.VmskData = block.Data;   // 回退：若 vmsk 不存在则用 vsms
                    break;

                case "vstk":
                    // A parse failure is logged here and the field keeps its earlier value.
                    try { layer.VectorStroke = Lfx2Info.ParseVectorStrokeBlock(block.Data); }
                    catch (Exception ex)
                    { PsdImportLog.Error("vstk 矢量描边解析失败: " + layer.Name, ex); }
                    break;

                case "vscg":
                    try { layer.VectorContentFill = Lfx2Info.ParseVscgFillBlock(block.Data); }
                    catch (Exception ex)
                    { PsdImportLog.Error("vscg 矢量填充解析失败: " + layer.Name, ex); }
                    // The vscg solid colour becomes an opaque VectorFillColor only if no colour is
                    // set yet; its alpha is forced to 255.
                    if (layer.VectorContentFill != null && layer.VectorContentFill.HasSolidOverlay
                        && !layer.VectorFillColor.HasValue)
                        layer.VectorFillColor = Color.FromArgb(255, layer.VectorContentFill.SolidOverlayColor.R, layer.VectorContentFill.SolidOverlayColor.G, layer.VectorContentFill.SolidOverlayColor.B);
                    break;

                case "iOpa":
                    // The stored byte is already on the 0–255 scale, so it is used as is.
                    layer.FillOpacity = block.Data[0];
                    break;

                case "GdFl":
                    // These parses have no local catch, so a failure reaches Interpret, which logs
                    // it and moves on.
                    layer.GradientFill = Lfx2Info.ParseGradientFillBlock(block.Data);
                    break;

                case "PtFl":
                    layer.PatternFill = Lfx2Info.ParsePatternFillBlock(block.Data);
                    break;

                case "SoCo":
                    // Assigned unconditionally, so a failed parse leaves null here even if vscg
                    // set a colour earlier.
                    layer.VectorFillColor = ParseSoCoColor(block.Data);
                    if (layer.VectorFillColor.HasValue)
                        PsdImportLog.Info("矢量填充色(SoCo): \"" + layer.Name + "\" = #" + layer.VectorFillColor.Value);
                    break;

                // 调整图层 blocks
                case "levl": case "curv": case "brit": case "hue ": case "hue2":
                case "vibA": case "nvrt": case "blnc": case "blwh": case "phfl":
                case "mixr": case "grdm": case "selc": case "expA": case "post":
                case "thrs": case "clrL": case "cinf":
                    // Any of these keys marks the layer as an adjustment layer; with several such
                    // blocks the last one's key and data are kept.
                    layer.IsAdjustmentLayer = true;
                    layer.AdjustmentKey = block.Key;
                    layer.AdjustmentData = block.Data;
                    break;
            }
        }

        /// <summary>
        /// Each call wraps the bytes in a new MemoryStream; callers dispose it through using.
        /// </summary>
        private static PsdBigEndianReader Reader(byte[] data)
            => new PsdBigEndianReader(new MemoryStream(data));

        // ======================================================================
        //  SoCo — Solid Color (Descriptor) → 矢量填充色
        // ======================================================================

        /// <summary>
        /// 从 SoCo 块中提取 RGB 颜色。格式:
        ///   Int32 版本(16), unicode name, Int32 keyLen + key, Int32 numItems
        ///   首项: Int32 keyLen + key('Clr '), 'Objc', unicode name, Int32 keyLen + key, Int32 numItems
        ///         每子项: Int32 keyLen + key, 类型签名('doub' / 'UntF'), 8 字节 double
        /// </summary>
        private static Color? ParseSoCoColor(byte[] data)
        {
            using (var r = Reader(data))
            {
                // Only descriptor version 16 is accepted; any other version gives null.
                int version = r.ReadInt32();
                if (version != 16) return null;                                  // descriptor 版本
                r.ReadUnicodeString();                                           // name

                ReadKey(r);                                                      // class id

                int nItems = r.ReadInt32();                                      // items count
                // An item count outside 1–64 is treated as malformed.
                if (nItems < 1 || nItems > 64) return null;

                // 第一项应该是 'Clr ' RGB descriptor
                for (int i = 0; i < nItems; i++)
                {
                    // Every path in the loop body returns, so only the first item is examined, and
                    // it must be 'Clr ' typed Objc or obj.
                    string itemKey = ReadKey(r);
                    string itemType = r.ReadSignature();

                    if (itemKey != "Clr " ||
                        (itemType != "Objc" && itemType != "obj "))
                        return null;

                    r.ReadUnicodeString();                       // class name
                    ReadKey(r);                                  // class key

                    int nColors = r.ReadInt32();
                    double rd = 0, gd = 0, bd = 0;
                    int found = 0;

                    // Each component must be typed doub or UntF with an 8-byte double; any other
                    // type drops the whole colour.
                    for (int j = 0; j < nColors; j++)
                    {
                        string ck = ReadKey(r);                  // "Rd  " / "Grn " / "Bl  "
                        string cs = r.ReadSignature();           // "doub" / "UntF" / ...

                        if (cs == "doub" || cs == "UntF")
                        {
                            // Fewer than 8 bytes left gives null instead of a read past the end.
                            if (r.Length - r.Position < 8) return null;
                            double v = r.ReadDouble();
                            switch (ck)
                            {
                                case "Rd  ": rd = v; found++; break;
                                case "Grn ": gd = v; found++; break;
                                case "Bl  ": bd = v; found++; break;
                            }
                        }
                        else
                        {
                            // 其他类型: 放弃
                            return null;
                        }
                    }

                    // found counts the Rd, Grn and Bl keys seen; other keys are read but not
                    // counted.
                    if (found == 3)
                        return Color.FromArgb(255, ToB(rd), ToB(gd), ToB(bd));
                    return null;
                }

                return null;
            }
        }

        private static byte ToB(double v)
        {
            // Rounded, then clamped. Examples: 254.6 gives 255, -3 gives 0 and 300 gives 255.
            int i = (int)Math.Round(v);
            return (byte)(i < 0 ? 0 : (i > 255 ? 255 : i));
        }

        /// <summary>
        /// Descriptor 中 key 的格式：Int32(长度) + key 字节。
        /// 长度=0 时使用 4 字节签名作为 key。
        /// </summary>
        private static string ReadKey(PsdBigEndianReader r)
        {
            // Length 0 means the key is the next 4-byte signature rather than a counted string.
            int len = r.ReadInt32();
            if (len == 0)
            {
                return r.ReadSignature();  // 4 字节签名作为 key
            }
            // A negative length or one over 4096 throws; inside ParseSoCoColor this reaches
            // Interpret, which logs it.
            if (len < 0 || len > 4096)
                throw new FormatException("descriptor key 长度异常: " + len);
            var d = r.ReadBytes(len);
            return System.Text.Encoding.UTF8.GetString(d, 0, d.Length);
        }

        /// <summary>
        /// 从 Engine Data 的路径点数组解析并变换为三次贝塞尔段。
        /// </summary>
        internal static List<Point[]> ParseTxt2Path(ValriLia.PSDImport.Tags.EdNode pathDict)
        {
            try
            {
                // 路径点数组（x, y 交替）
                var pathArr = pathDict.Get("0").Get("1").Get("0");
                if (pathArr.Type != ValriLia.PSDImport.Tags.EngineDataType.List || pathArr.List == null) return null;
                var pts = pathArr.List;
                // Requires at least 4 points (8 numbers) and an even count, since values alternate
                // x, y.
                if (pts.Count < 8 || pts.Count % 2 != 0) return null; // 至少 4 个点

                int numPts = pts.Count / 2;

                // 提取仿射矩阵; 缺省为 Identity [1,0,0,1,0,0]
                double tfA = 1, tfB = 0, tfC = 0, tfD = 1, tfTx = 0, tfTy = 0;
                // A missing transform, or one with fewer than 6 entries, keeps the identity.
                var tfArr = pathDict.Get("2").Get("2");
                if (tfArr.Type == ValriLia.PSDImport.Tags.EngineDataType.List && tfArr.List != null && tfArr.List.Count >= 6)
                {
                    tfA = (double)tfArr.List[0].ToDouble(1);
                    tfB = (double)tfArr.List[1].ToDouble(0);
                    tfC = (double)tfArr.List[2].ToDouble(0);
                    tfD = (double)tfArr.List[3].ToDouble(1);
                    tfTx = (double)tfArr.List[4].ToDouble(0);
                    tfTy = (double)tfArr.List[5].ToDouble(0);
                }

                // 读取控制点并应用仿射变换
                var raw = new Point[numPts];
                for (int i = 0; i < numPts; i++)
                {
                    double m = (double)pts[i * 2].ToDouble(0);
                    double n = (double)pts[i * 2 + 1].ToDouble(0);
                    // Same order as a WPF Matrix(a, b, c, d, tx, ty). Example: a=2, d=1, tx=10
                    // maps (3, 4) to (16, 4).
                    raw[i] = new Point(tfA * m + tfC * n + tfTx, tfB * m + tfD * n + tfTy);
                }

                var segments = new List<Point[]>();
                // 点数为 4 的倍数：每 4 点一段
                if (numPts % 4 == 0)
                {
                    // Example: 8 points give two separate segments, p0–p3 and p4–p7.
                    for (int k = 0; k < numPts; k += 4)
                        segments.Add(new Point[] { raw[k], raw[k + 1], raw[k + 2], raw[k + 3] });
                }
                // 否则走 3k+1 共享锚点布局
                else if (numPts >= 4 && (numPts - 1) % 3 == 0)
                {
                    // Example: 7 points give [p0, p1, p2, p3] and [p3, p4, p5, p6]; each segment
                    // ends where the next begins.
                    var anchor = raw[0];
                    for (int k = 1; k + 2 < numPts; k += 3)
                    {
                        segments.Add(new Point[] { anchor, raw[k], raw[k + 1], raw[k + 2] });
                        anchor = raw[k + 2];
                    }
                }
                else return null;
                // Any exception while parsing also gives null, so the Txt2 case treats that
                // dictionary as having no path.
                return segments.Count > 0 ? segments : null;
            }
            catch { return null; }
        }
    }
}

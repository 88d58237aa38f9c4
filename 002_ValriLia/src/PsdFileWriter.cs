/*
 * Builds a layered PSD image in memory and writes it out in one piece. Callers build PSDLayer
 * records (MakePixelLayer for pixels, BuildTyShData for a text block, SanitizeLayerName for names)
 * and one CompositeRLEData from EncodeComposite or EncodeSolid, then pass both to Write. Write
 * lays out the header, a resolution resource, all layer records, then every layer's channel data
 * in the same order, then the merged image. Every channel is packed row by row with PackBits, and
 * PsdBinary writes all multi-byte values big-endian. In CMYK mode SetColour converts the colour
 * planes, both for layers and for the merged image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using ValriLia.PSDImport.Core;

namespace ValriLia
{
    /// <summary>
    /// One layer record of an exported PSD file (bottom to top in the file). Channel planes are
    /// W x H bytes, straight (not premultiplied) colour; ids 0.. colour, -1 transparency.
    /// </summary>
    internal sealed class PSDLayer
    {
        /// <summary>
        /// Stored only in the Pascal name and luni fields; WriteLayerRecord does not sanitize it,
        /// so names are meant to pass through SanitizeLayerName first.
        /// </summary>
        public string Name;
        /// <summary>
        /// The layer's bounds in document pixels, right and bottom exclusive, written unchanged
        /// into the record; MakePixelLayer sets Right = Left + W, so a 20-wide layer at Left 10
        /// ends at 30.
        /// </summary>
        public int Top, Left, Bottom, Right;
        /// <summary>
        /// The size of every channel plane; EncodeChannel and the CMYK conversion read W x H bytes
        /// from each plane, and nothing checks these against the bounds.
        /// </summary>
        public int W, H;
        /// <summary>
        /// Written as the record's opacity byte, 255 being fully opaque.
        /// </summary>
        public byte Opacity = 255;
        /// <summary>
        /// When false, WriteLayerRecord sets flag bit 2, which marks the layer hidden.
        /// </summary>
        public bool Visible = true;
        /// <summary>
        /// Written unchanged as the clipping byte; MakePixelLayer always leaves it 0.
        /// </summary>
        public byte Clipping;
        /// <summary>
        /// In file order; for CMYK files LayerChannels finds the planes by id, so ids 0, 1 and 2
        /// must all be present for the conversion to happen.
        /// </summary>
        public List<PsdChannel> Channels = new List<PsdChannel>();
        /// <summary>Type tool data ("TySh") of a text layer, or null.</summary>
        public byte[] TyShData;
        /// <summary>Layer effects ("lfx2"), or null.</summary>
        public byte[] Lfx2Data;
        /// <summary>Section divider ("lsct"): 0 layer, 1 open group, 3 end of group.</summary>
        public int SectionType;
    }

    /// <summary>The merged image of an exported PSD file, packed (RLE) row by row per channel.</summary>
    internal sealed class CompositeRLEData
    {
        /// <summary>
        /// Full document size; each channel has exactly Height rows.
        /// </summary>
        public int Width, Height;
        /// <summary>Packed byte count of each row, channel after channel.</summary>
        public List<ushort[]> RowLengths = new List<ushort[]>();
        /// <summary>
        /// One array per channel, holding that channel's packed rows back to back in the order
        /// RowLengths lists them.
        /// </summary>
        public List<byte[]> Packed = new List<byte[]>();
        /// <summary>Whether the rendered pixels were premultiplied (null when no translucent pixel told).</summary>
        public bool? Premult;
    }

    /// <summary>
    /// Writes Photoshop (PSD) files: 8 bits per channel, RGB or CMYK, layers with RLE channel data, names,
    /// groups, type tool data and effects, and the merged image.
    /// </summary>
    internal static class PsdFileWriter
    {
        /// <summary>The rendered page (scaled) as the file's merged image at full page size, over white.</summary>
        public static CompositeRLEData EncodeComposite(int[] px, int bw, int bh, int width, int height, bool cmyk)
        {
            // An empty render or no pixels gives null; Write reads the composite without a null
            // check, so the caller has to fall back to EncodeSolid in that case.
            if (bw <= 0 || bh <= 0 || px == null) return null;
            // The pixel layout is guessed from the pixels themselves; a null guess is treated as
            // premultiplied, which changes nothing because alpha 0 and 255 give the same result in
            // both layouts after the clamp below.
            bool? premult = DetectPremult(px);
            bool pm = premult ?? true;
            int nch = cmyk ? 4 : 3;
            // One list of packed rows per channel, filled row by row and joined by BuildComposite.
            var rows = new List<byte[]>[nch];
            for (int c = 0; c < nch; c++) rows[c] = new List<byte[]>(height);
            // One scratch row per channel, reused for every row; PackBits copies the bytes into a
            // new array, so overwriting the row afterwards does not disturb earlier rows.
            byte[][] line = new byte[nch][];
            for (int c = 0; c < nch; c++) line[c] = new byte[width];
            for (int y = 0; y < height; y++)
            {
                // Nearest-neighbour scaling from the bw x bh render to width x height; the long
                // product avoids int overflow and Min keeps the index in range. Example: bh 500,
                // height 1000, y 999 gives 999*500/1000 = 499.
                int sy = Math.Min(bh - 1, (int)((long)y * bh / height));
                for (int x = 0; x < width; x++)
                {
                    int sx = Math.Min(bw - 1, (int)((long)x * bw / width));
                    int argb = px[sy * bw + sx];
                    int a = (argb >> 24) & 0xFF;
                    int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
                    // Straight colour is premultiplied first: r 200 with alpha 128 becomes
                    // 200*128/255 = 100, then 100 + 255 - 128 = 227 over white.
                    if (!pm) { r = r * a / 255; g = g * a / 255; b = b * a / 255; }
                    // Over white: premultiplied colour plus the uncovered part.
                    r = Math.Min(255, r + 255 - a); g = Math.Min(255, g + 255 - a); b = Math.Min(255, b + 255 - a);
                    SetColour(line, x, r, g, b, cmyk);
                }
                // Each row is packed as soon as it is complete, so only packed rows are kept.
                for (int c = 0; c < nch; c++) rows[c].Add(PackBits(line[c], 0, width));
            }
            var data = BuildComposite(rows, width, height);
            // Kept for the caller; Write does not use it.
            data.Premult = premult;
            return data;
        }

        /// <summary>A white merged image.</summary>
        public static CompositeRLEData EncodeSolid(int width, int height, bool cmyk)
        {
            // 3 planes for RGB, 4 for CMYK, matching the channel count Write puts in the header.
            int nch = cmyk ? 4 : 3;
            byte[][] line = new byte[nch][];
            for (int c = 0; c < nch; c++) line[c] = new byte[width];
            // White gives 255 in every plane, which in CMYK means no ink in all four.
            for (int x = 0; x < width; x++) SetColour(line, x, 255, 255, 255, cmyk);
            var rows = new List<byte[]>[nch];
            for (int c = 0; c < nch; c++)
            {
                // All rows are identical, so one packed row is shared by every row; BuildComposite
                // copies it into each position.
                byte[] packed = PackBits(line[c], 0, width);
                rows[c] = new List<byte[]>(height);
                for (int y = 0; y < height; y++) rows[c].Add(packed);
            }
            return BuildComposite(rows, width, height);
        }

        /// <summary>
        /// Joins each channel's packed rows into one array and records each row's byte count as a
        /// ushort; each channel's list must hold exactly height rows.
        /// </summary>
        static CompositeRLEData BuildComposite(List<byte[]>[] rows, int width, int height)
        {
            var data = new CompositeRLEData { Width = width, Height = height };
            foreach (var ch in rows)
            {
                var lens = new ushort[height];
                int total = 0;
                for (int y = 0; y < height; y++) { lens[y] = (ushort)ch[y].Length; total += ch[y].Length; }
                byte[] all = new byte[total];
                int o = 0;
                foreach (var r in ch) { Buffer.BlockCopy(r, 0, all, o, r.Length); o += r.Length; }
                data.RowLengths.Add(lens);
                data.Packed.Add(all);
            }
            return data;
        }

        /// <summary>
        /// Writes one pixel into the colour planes: RGB, or CMYK with ink K = 255 - max(R,G,B) and
        /// C, M, Y = max - R, G, B; CMYK planes are stored inverted (255 = no ink), as the format has them.
        /// </summary>
        internal static void SetColour(byte[][] planes, int i, int r, int g, int b, bool cmyk)
        {
            if (!cmyk)
            {
                planes[0][i] = (byte)r; planes[1][i] = (byte)g; planes[2][i] = (byte)b;
                return;
            }
            // Example: R 255, G 0, B 0 gives max 255; the C plane stores 255 (no cyan), M and Y
            // store 0 (full ink), and the K plane stores 255 (no black).
            int max = Math.Max(r, Math.Max(g, b));
            planes[0][i] = (byte)(255 - (max - r));
            planes[1][i] = (byte)(255 - (max - g));
            planes[2][i] = (byte)(255 - (max - b));
            // The K plane holds max itself, since ink K is 255 - max and the plane is inverted.
            planes[3][i] = (byte)max;
        }

        /// <summary>
        /// Premultiplied colour can never exceed its alpha, so one translucent pixel with a channel
        /// above alpha proves straight colour (false); after 4000 translucent pixels without one it
        /// answers true, and with no translucent pixel at all it cannot tell (null).
        /// </summary>
        internal static bool? DetectPremult(int[] px)
        {
            int samples = 0;
            for (int i = 0; i < px.Length; i++)
            {
                int argb = px[i];
                int a = (argb >> 24) & 0xFF;
                // Fully transparent and fully opaque pixels look the same in both layouts, so they
                // prove nothing and are skipped.
                if (a == 0 || a == 255) continue;
                if (((argb >> 16) & 0xFF) > a || ((argb >> 8) & 0xFF) > a || (argb & 0xFF) > a) return false;
                if (++samples > 4000) break;
            }
            return samples > 0 ? (bool?)true : null;
        }


        /// <summary>
        /// Builds an RGB layer with straight R, G, B and transparency planes of w x h bytes each,
        /// spanning left, top to left + w, top + h.
        /// </summary>
        internal static PSDLayer MakePixelLayer(string name, int left, int top, int w, int h, byte[] R, byte[] G, byte[] B, byte[] A, byte opacity, bool visible)
        {
            return new PSDLayer
            {
                Name = name,
                Left = left, Top = top, Right = left + w, Bottom = top + h,
                W = w, H = h,
                Opacity = opacity, Visible = visible, Clipping = 0,
                Channels = new List<PsdChannel>
                {
                    new PsdChannel { Id = 0, Data = R, Width = w, Height = h },
                    new PsdChannel { Id = 1, Data = G, Width = w, Height = h },
                    new PsdChannel { Id = 2, Data = B, Width = w, Height = h },
                    new PsdChannel { Id = -1, Data = A, Width = w, Height = h },
                }
            };
        }

        /// <summary>A layer name as Photoshop takes it: no control characters, at most 255 characters.</summary>
        internal static string SanitizeLayerName(string name)
        {
            // A null or empty name gets a fixed default; so does a name left empty once control
            // characters are dropped and the rest trimmed.
            if (string.IsNullOrEmpty(name)) return "图层";
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
                if (!char.IsControl(c)) sb.Append(c);
            string s = sb.ToString().Trim();
            if (s.Length == 0) s = "图层";
            if (s.Length > 255) s = s.Substring(0, 255);
            return s;
        }


        /// <summary>
        /// The "TySh" block of a text layer: the transform (origin at the first baseline), the text descriptor
        /// with its EngineData (text, font, size, colour, alignment), the warp descriptor and the bounds
        /// (relative to the origin).
        /// </summary>
        internal static byte[] BuildTyShData(string text, string fontName, double size, Color color, bool bold, bool italic,
            int just, bool vertical, double m11, double m12, double m21, double m22, double ox, double oy,
            int left, int top, int right, int bottom)
        {
            // The engine text block is built first because the descriptor stores its byte length
            // before it.
            byte[] engine = BuildEngineData(text, fontName, size, color, bold, italic, just, vertical);

            var w = new PsdBinary();
            // Version word, then the 2x2 matrix and the origin ox, oy as six big-endian doubles.
            w.Int16(1);
            w.Double(m11); w.Double(m12); w.Double(m21); w.Double(m22); w.Double(ox); w.Double(oy);
            // Text version and descriptor version, then the descriptor with an empty class name
            // and class id TxLr.
            w.Int16(50);
            w.Int32(16);
            w.Unicode("");
            w.Key("TxLr");
            // Item count; it must equal the seven keys that follow (Txt, textGridding, Ornt, AntA,
            // bounds, boundingBox, EngineData).
            w.Int32(7);
            w.Key("Txt "); w.Type("TEXT"); w.Unicode(text);
            w.Key("textGridding"); w.Type("enum"); w.Key("textGridding"); w.Key("None");
            w.Key("Ornt"); w.Type("enum"); w.Key("Ornt"); w.Key(vertical ? "Vrtc" : "Hrzn");
            w.Key("AntA"); w.Type("enum"); w.Key("Annt"); w.Key("antiAliasSharp");
            // The text box relative to the origin, in points (as pixels at 72 dpi).
            foreach (string box in new[] { "bounds", "boundingBox" })
            {
                w.Key(box); w.Type("Objc"); w.Unicode(""); w.Key(box); w.Int32(4);
                // Each edge is measured from the origin: left 100 with ox 110 is written as -10.
                w.Key("Left"); w.Type("UntF"); w.Ascii("#Pnt"); w.Double(left - ox);
                w.Key("Top "); w.Type("UntF"); w.Ascii("#Pnt"); w.Double(top - oy);
                w.Key("Rght"); w.Type("UntF"); w.Ascii("#Pnt"); w.Double(right - ox);
                w.Key("Btom"); w.Type("UntF"); w.Ascii("#Pnt"); w.Double(bottom - oy);
            }
            w.Key("EngineData"); w.Type("tdta"); w.Int32(engine.Length); w.Bytes(engine);
            // Warp version and descriptor version, then a five-item warp descriptor with no
            // distortion.
            w.Int16(1);
            w.Int32(16);
            w.Unicode("");
            w.Key("warp");
            w.Int32(5);
            w.Key("warpStyle"); w.Type("enum"); w.Key("warpStyle"); w.Key("warpNone");
            w.Key("warpValue"); w.Type("doub"); w.Double(0);
            w.Key("warpPerspective"); w.Type("doub"); w.Double(0);
            w.Key("warpPerspectiveOther"); w.Type("doub"); w.Double(0);
            w.Key("warpRotate"); w.Type("enum"); w.Key("Ornt"); w.Key("Hrzn");
            // The text bounds again as four plain doubles relative to the origin, closing the
            // block.
            w.Double(left - ox); w.Double(top - oy); w.Double(right - ox); w.Double(bottom - oy);
            return w.ToArray();
        }

        /// <summary>The text engine data of one run and one paragraph (Photoshop's EngineData syntax).</summary>
        static byte[] BuildEngineData(string text, string fontName, double size, Color color, bool bold, bool italic, int justification, bool vertical)
        {
            // Numbers use the invariant culture so a decimal comma never enters the engine text.
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // The text ends with a carriage return counted in the run length: "Hi" becomes "Hi\r"
            // and both runs get length 3.
            string t = text + "\r";
            string n = t.Length.ToString(inv);
            // At least one decimal and at most four: 12 gives "12.0", 12.34567 gives "12.3457".
            string sz = size.ToString("0.0###", inv);
            // Fill colour as A, R, G, B each divided by 255, so opaque red is [ 1 1 0 0 ].
            string col = string.Format(inv, "[ {0:0.####} {1:0.####} {2:0.####} {3:0.####} ]", color.A / 255.0, color.R / 255.0, color.G / 255.0, color.B / 255.0);
            var ms = new MemoryStream();
            Action<string> s = str => { byte[] b = Encoding.ASCII.GetBytes(str); ms.Write(b, 0, b.Length); };
            Action<string> u = str => WriteEngineString(ms, str);
            // The markup is written strictly in order; s writes ASCII and u writes a bracketed
            // UTF-16 string, so the nesting of << >> and [ ] must be kept balanced by hand across
            // these calls.
            s("\n\n<<\n\t/EngineDict\n\t<<\n\t\t/Editor\n\t\t<<\n\t\t\t/Text "); u(t);
            s("\n\t\t>>\n\t\t/ParagraphRun\n\t\t<<\n\t\t\t/RunArray [\n\t\t\t<<\n\t\t\t\t/ParagraphSheet\n\t\t\t\t<<\n\t\t\t\t\t/DefaultStyleSheet 0\n\t\t\t\t\t/Properties\n\t\t\t\t\t<<\n\t\t\t\t\t\t/Justification ");
            s(justification.ToString(inv));
            s("\n\t\t\t\t\t>>\n\t\t\t\t>>\n\t\t\t\t/Adjustments\n\t\t\t\t<<\n\t\t\t\t\t/Axis [ 1.0 0.0 1.0 ]\n\t\t\t\t\t/XY [ 0.0 0.0 ]\n\t\t\t\t>>\n\t\t\t>>\n\t\t\t]\n\t\t\t/RunLengthArray [ ");
            s(n);
            // Font 0 indexes the single FontSet entry written further down.
            s(" ]\n\t\t\t/IsJoinable 1\n\t\t>>\n\t\t/StyleRun\n\t\t<<\n\t\t\t/RunArray [\n\t\t\t<<\n\t\t\t\t/StyleSheet\n\t\t\t\t<<\n\t\t\t\t\t/StyleSheetData\n\t\t\t\t\t<<\n\t\t\t\t\t\t/Font 0\n\t\t\t\t\t\t/FontSize ");
            s(sz);
            s("\n\t\t\t\t\t\t/FauxBold " + (bold ? "true" : "false") + "\n\t\t\t\t\t\t/FauxItalic " + (italic ? "true" : "false"));
            s("\n\t\t\t\t\t\t/AutoLeading true\n\t\t\t\t\t\t/Tracking 0\n\t\t\t\t\t\t/FillColor\n\t\t\t\t\t\t<<\n\t\t\t\t\t\t\t/Type 1\n\t\t\t\t\t\t\t/Values ");
            s(col);
            s("\n\t\t\t\t\t\t>>\n\t\t\t\t\t>>\n\t\t\t\t>>\n\t\t\t>>\n\t\t\t]\n\t\t\t/RunLengthArray [ ");
            s(n);
            s(" ]\n\t\t\t/IsJoinable 2\n\t\t>>\n\t\t/AntiAlias 4\n\t\t/UseFractionalGlyphWidths true\n\t\t/Rendered\n\t\t<<\n\t\t\t/Version 1\n\t\t\t/Shapes\n\t\t\t<<\n\t\t\t\t/WritingDirection ");
            // Writing direction 2 for vertical text, 0 for horizontal, both for the shape and for
            // its lines.
            s(vertical ? "2" : "0");
            s("\n\t\t\t\t/Children [\n\t\t\t\t<<\n\t\t\t\t\t/ShapeType 0\n\t\t\t\t\t/Procession 0\n\t\t\t\t\t/Lines\n\t\t\t\t\t<<\n\t\t\t\t\t\t/WritingDirection ");
            s(vertical ? "2" : "0");
            s("\n\t\t\t\t\t\t/Children [ ]\n\t\t\t\t\t>>\n\t\t\t\t\t/Cookie\n\t\t\t\t\t<<\n\t\t\t\t\t\t/Photoshop\n\t\t\t\t\t\t<<\n\t\t\t\t\t\t\t/ShapeType 0\n\t\t\t\t\t\t\t/PointBase [ 0.0 0.0 ]\n\t\t\t\t\t\t\t/Base\n\t\t\t\t\t\t\t<<\n\t\t\t\t\t\t\t\t/ShapeType 0\n\t\t\t\t\t\t\t\t/TransformPoint0 [ 1.0 0.0 ]\n\t\t\t\t\t\t\t\t/TransformPoint1 [ 0.0 1.0 ]\n\t\t\t\t\t\t\t\t/TransformPoint2 [ 0.0 0.0 ]\n\t\t\t\t\t\t\t>>\n\t\t\t\t\t\t>>\n\t\t\t\t\t>>\n\t\t\t\t>>\n\t\t\t\t]\n\t\t\t>>\n\t\t>>\n\t>>\n\t/ResourceDict\n\t<<\n\t\t/FontSet [\n\t\t<<\n\t\t\t/Name ");
            // A null font name falls back to a fixed default; the same name goes into both font
            // sets.
            u(fontName ?? "ArialMT");
            s("\n\t\t\t/Script 0\n\t\t\t/FontType 0\n\t\t\t/Synthetic 0\n\t\t>>\n\t\t]\n\t\t/StyleSheetSet [\n\t\t<<\n\t\t\t/Name ");
            u("Normal RGB");
            s("\n\t\t\t/StyleSheetData\n\t\t\t<<\n\t\t\t\t/Font 0\n\t\t\t\t/FontSize ");
            s(sz);
            s("\n\t\t\t>>\n\t\t>>\n\t\t]\n\t>>\n\t/DocumentResources\n\t<<\n\t\t/FontSet [\n\t\t<<\n\t\t\t/Name ");
            u(fontName ?? "ArialMT");
            s("\n\t\t\t/Script 0\n\t\t\t/FontType 0\n\t\t\t/Synthetic 0\n\t\t>>\n\t\t]\n\t>>\n>>");
            return ms.ToArray();
        }

        /// <summary>A string of the text engine: UTF-16BE with its byte order mark, '(' ')' '\' escaped.</summary>
        static void WriteEngineString(Stream ms, string str)
        {
            ms.WriteByte((byte)'(');
            // Escaping works on the encoded bytes, so any byte equal to '(' ')' or '\' is escaped,
            // including one half of a non-ASCII character; '(' itself, 00 28, is written 00 5C 28.
            byte[] b = Encoding.BigEndianUnicode.GetBytes(str);
            ms.WriteByte(0xFE); ms.WriteByte(0xFF);
            foreach (byte x in b)
            {
                if (x == (byte)'(' || x == (byte)')' || x == (byte)'\\') ms.WriteByte((byte)'\\');
                ms.WriteByte(x);
            }
            ms.WriteByte((byte)')');
        }


        /// <summary>
        /// Writes the PSD file: header (8 bits, RGB or CMYK), resolution resource, the layer records and their
        /// RLE channel data (bottom to top as given), and the merged image.
        /// </summary>
        public static void Write(Stream stream, int width, int height, List<PSDLayer> layers, CompositeRLEData composite, bool cmyk)
        {
            // Colour channel count in the header; layer channels may also carry transparency.
            int nch = cmyk ? 4 : 3;
            var w = new PsdBinary();
            // Signature, version 1 and six reserved zero bytes.
            w.Ascii("8BPS"); w.Int16(1); w.Bytes(new byte[6]);
            // Channels, height, width, 8 bits per channel, and colour mode 3 for RGB or 4 for
            // CMYK.
            w.Int16((short)nch); w.Int32(height); w.Int32(width); w.Int16(8); w.Int16((short)(cmyk ? 4 : 3));
            w.Int32(0);                                  // colour mode data

            // Image resources: 1005 resolution info.
            var res = new PsdBinary();
            // Resource id 1005 with an empty name (two zero bytes) and 16 data bytes.
            res.Ascii("8BIM"); res.Int16(1005); res.Int16(0); res.Int32(16);
            int dpi = 72;
            // Resolution as 16.16 fixed point, so 72 dpi is 72 << 16, followed by two unit words;
            // written once horizontally and once vertically.
            res.Int32(dpi << 16); res.Int16(1); res.Int16(1);
            res.Int32(dpi << 16); res.Int16(1); res.Int16(1);
            byte[] resBytes = res.ToArray();
            w.Int32(resBytes.Length); w.Bytes(resBytes);

            // Layer and mask information.
            var info = new PsdBinary();
            // All records come first, then the channel data of every layer in the same layer and
            // channel order, as each record's channel lengths describe.
            info.Int16((short)layers.Count);
            var channelData = new List<List<byte[]>>();
            foreach (PSDLayer l in layers)
            {
                var chans = new List<byte[]>();
                // Encoded once here; WriteLayerRecord calls LayerChannels again and relies on
                // getting the same channels in the same order, so lengths line up by index.
                foreach (PsdChannel ch in LayerChannels(l, cmyk))
                    chans.Add(EncodeChannel(ch.Data, l.W, l.H));
                channelData.Add(chans);
                WriteLayerRecord(info, l, cmyk, chans);
            }
            foreach (var chans in channelData)
                foreach (byte[] c in chans) info.Bytes(c);
            // The layer info is padded to an even length.
            if (info.Length % 2 != 0) info.Bytes(new byte[1]);
            byte[] infoBytes = info.ToArray();
            // The section length covers the layer info length word (4), the layer info itself, and
            // the global mask length word (4) written after it.
            w.Int32(4 + infoBytes.Length + 4);
            w.Int32(infoBytes.Length);
            w.Bytes(infoBytes);
            w.Int32(0);                                  // global layer mask info

            // Merged image.
            w.Int16(1);
            // The merged image, after compression 1 (RLE), stores every row count of every channel
            // before any packed data, which is why RowLengths and Packed are kept apart.
            foreach (ushort[] lens in composite.RowLengths)
                foreach (ushort len in lens) w.Int16((short)len);
            foreach (byte[] p in composite.Packed) w.Bytes(p);

            // The whole file is built in memory and written to the stream in one call.
            byte[] all = w.ToArray();
            stream.Write(all, 0, all.Length);
            stream.Flush();
        }

        /// <summary>The planes in file order; CMYK layers get their colour converted (transparency unchanged).</summary>
        static List<PsdChannel> LayerChannels(PSDLayer l, bool cmyk)
        {
            // RGB files, empty layers and layers missing a colour plane keep their own channel
            // list.
            if (!cmyk || l.W <= 0 || l.H <= 0) return l.Channels;
            PsdChannel r = null, g = null, b = null, a = null;
            foreach (PsdChannel c in l.Channels)
            {
                if (c.Id == 0) r = c; else if (c.Id == 1) g = c; else if (c.Id == 2) b = c; else if (c.Id == -1) a = c;
            }
            if (r == null || g == null || b == null) return l.Channels;
            int n = l.W * l.H;
            byte[][] planes = { new byte[n], new byte[n], new byte[n], new byte[n] };
            // Each pixel is converted by SetColour from straight colour; transparency is not
            // applied to the ink values.
            for (int i = 0; i < n; i++) SetColour(planes, i, r.Data[i], g.Data[i], b.Data[i], true);
            var list = new List<PsdChannel>();
            for (int c = 0; c < 4; c++) list.Add(new PsdChannel { Id = c, Data = planes[c], Width = l.W, Height = l.H });
            // Transparency stays last, after the four ink planes with ids 0 to 3.
            if (a != null) list.Add(a);
            return list;
        }

        /// <summary>
        /// Writes one layer record: bounds, channel ids with their encoded lengths, blend mode,
        /// opacity, clipping, flags, then the extra data preceded by its length.
        /// </summary>
        static void WriteLayerRecord(PsdBinary w, PSDLayer l, bool cmyk, List<byte[]> encoded)
        {
            w.Int32(l.Top); w.Int32(l.Left); w.Int32(l.Bottom); w.Int32(l.Right);
            List<PsdChannel> chans = LayerChannels(l, cmyk);
            w.Int16((short)chans.Count);
            // encoded[i] must belong to chans[i]; Write produced encoded from LayerChannels in
            // this same order.
            for (int i = 0; i < chans.Count; i++) { w.Int16((short)chans[i].Id); w.Int32(encoded[i].Length); }
            w.Ascii("8BIM"); w.Ascii("norm");
            w.Byte(l.Opacity); w.Byte(l.Clipping);
            // Flag 2 marks the layer hidden and 8 is always set; one zero filler byte follows.
            w.Byte((byte)((l.Visible ? 0 : 2) | 8)); w.Byte(0);

            var extra = new PsdBinary();
            extra.Int32(0);                              // no layer mask
            extra.Int32(0);                              // no blending ranges
            // Pascal name (ASCII; other characters as '_'), padded to 4 bytes with its length byte.
            var ascii = new StringBuilder();
            foreach (char c in l.Name ?? "")
                if (ascii.Length < 255) ascii.Append(c < 128 ? c : '_');
            byte[] pascal = Encoding.ASCII.GetBytes(ascii.ToString());
            extra.Byte((byte)pascal.Length); extra.Bytes(pascal);
            // Pads length byte plus name to a multiple of 4: a 5-character name takes 6 bytes and
            // gets 2 zero bytes.
            extra.Bytes(new byte[(4 - (1 + pascal.Length) % 4) % 4]);

            // Unicode name: its length, then the UTF-16 units (no terminator).
            var luni = new PsdBinary();
            string uname = l.Name ?? "";
            // The count is in UTF-16 units, each then written as a big-endian 16-bit value.
            luni.Int32(uname.Length);
            foreach (char c in uname) luni.Int16((short)c);
            Block(extra, "luni", luni.ToArray(), 4);
            // Section dividers (open group, end of group) get an lsct block; plain layers have
            // none.
            if (l.SectionType != 0)
            {
                var lsct = new PsdBinary();
                lsct.Int32(l.SectionType);
                Block(extra, "lsct", lsct.ToArray(), 4);
            }
            if (l.TyShData != null) Block(extra, "TySh", l.TyShData, 2);
            if (l.Lfx2Data != null) Block(extra, "lfx2", l.Lfx2Data, 2);
            byte[] ex = extra.ToArray();
            w.Int32(ex.Length);
            w.Bytes(ex);
        }

        /// <summary>
        /// Writes a tagged block: signature, four-character key, padded length, data and padding; 7
        /// bytes with align 4 get 1 zero byte and a length of 8.
        /// </summary>
        static void Block(PsdBinary w, string key, byte[] data, int align)
        {
            int pad = (align - data.Length % align) % align;
            w.Ascii("8BIM"); w.Ascii(key); w.Int32(data.Length + pad);
            w.Bytes(data);
            w.Bytes(new byte[pad]);
        }

        /// <summary>One channel: compression 1 (RLE), the row byte counts, the packed rows.</summary>
        static byte[] EncodeChannel(byte[] data, int w, int h)
        {
            var o = new PsdBinary();
            if (w <= 0 || h <= 0 || data == null || data.Length < w * h)
            {
                o.Int16(0);
                return o.ToArray();
            }
            o.Int16(1);
            var rows = new byte[h][];
            // Each row is packed on its own, since the format stores one byte count per row.
            for (int y = 0; y < h; y++) rows[y] = PackBits(data, y * w, w);
            // All row counts precede all packed rows.
            for (int y = 0; y < h; y++) o.Int16((short)rows[y].Length);
            for (int y = 0; y < h; y++) o.Bytes(rows[y]);
            return o.ToArray();
        }

        /// <summary>PackBits of one row: runs of 2 to 128 equal bytes as (1 - n, b), other bytes as (n - 1, bytes).</summary>
        internal static byte[] PackBits(byte[] src, int offset, int count)
        {
            // Only an initial capacity; the stream grows as needed.
            var o = new MemoryStream(count + count / 64 + 2);
            int i = 0;
            while (i < count)
            {
                int run = 1;
                while (i + run < count && run < 128 && src[offset + i + run] == src[offset + i]) run++;
                if (run >= 2)
                {
                    // Example: 5 5 5 7 8 gives FE 05 for the run of three, then 01 07 08 for the
                    // two literals.
                    o.WriteByte((byte)(1 - run));
                    o.WriteByte(src[offset + i]);
                    i += run;
                    continue;
                }
                int start = i;
                int lit = 0;
                while (i < count && lit < 128)
                {
                    // A literal stops before two equal bytes so that pair starts a run in the next
                    // pass.
                    if (i + 1 < count && src[offset + i] == src[offset + i + 1]) break;
                    i++; lit++;
                }
                // Literal count minus one: 1 to 128 bytes become 0 to 127.
                o.WriteByte((byte)(lit - 1));
                o.Write(src, offset + start, lit);
            }
            return o.ToArray();
        }

        /// <summary>Big-endian writer of PSD structures.</summary>
        sealed class PsdBinary
        {
            readonly MemoryStream ms = new MemoryStream();
            public long Length { get { return ms.Length; } }
            public void Byte(byte b) { ms.WriteByte(b); }
            public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
            /// <summary>
            /// High byte first, as the format is big-endian throughout.
            /// </summary>
            public void Int16(short v) { ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            public void Int32(int v) { ms.WriteByte((byte)(v >> 24)); ms.WriteByte((byte)(v >> 16)); ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            public void Double(double v)
            {
                byte[] b = BitConverter.GetBytes(v);
                // Doubles are written big-endian whatever the host's byte order.
                if (BitConverter.IsLittleEndian) Array.Reverse(b);
                Bytes(b);
            }
            public void Ascii(string s) { Bytes(Encoding.ASCII.GetBytes(s)); }
            /// <summary>
            /// Type codes are written as bare ASCII bytes with no length prefix, unlike Key.
            /// </summary>
            public void Type(string t) { Ascii(t); }
            public void Unicode(string s)
            {
                // The length counts the terminating zero unit, so an empty string writes 1 and
                // then two zero bytes.
                Int32(s.Length + 1);
                foreach (char c in s) { ms.WriteByte((byte)(c >> 8)); ms.WriteByte((byte)c); }
                ms.WriteByte(0); ms.WriteByte(0);
            }
            /// <summary>A key or class ID: four-character codes with length 0, others with their length.</summary>
            public void Key(string key)
            {
                byte[] b = Encoding.ASCII.GetBytes(key);
                // "Txt " writes 0 and its four bytes; "textGridding" writes 12 and its twelve
                // bytes.
                Int32(b.Length == 4 ? 0 : b.Length);
                Bytes(b);
            }
            public byte[] ToArray() { return ms.ToArray(); }
        }

    }
}

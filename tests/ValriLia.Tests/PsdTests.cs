/*
 * Builds PSD files byte by byte with PsdTestWriter, big-endian as the format stores them, and
 * opens them through the program's open command in the new import mode, checking the design's
 * layers, bounds, pixels and text. Other tests feed hand-built blocks straight to the parser,
 * pattern resolver, EngineData parser and export writer. Write lays out the header, one resolution
 * resource, every layer record, then all channel data in record order, then the raw composite.
 * Layers go bottom to top, so a group's divider precedes its contents and its header follows them.
 * Each test instance writes into its own temporary folder, deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValriLia.PSDImport;
using ValriLia.PSDImport.Core;
using ValriLia.PSDImport.Tags;
using ValriLia.Server;
using Xunit;

namespace ValriLia.Tests
{
    /// <summary>A layer as PsdTestWriter writes it: bounds, channels (id, bytes), extra blocks (key, data), mask bounds.</summary>
    public sealed class TestLayer
    {
        /// <summary>
        /// Written twice: as the record's one-byte-length ASCII name, where a name starting with a
        /// non-ASCII character becomes "x", and in full as the luni block.
        /// </summary>
        public string Name = "Layer";
        /// <summary>
        /// Bounds in pixels; Right - Left and Bottom - Top size every channel but the mask. Group
        /// records leave them all zero and have no channels.
        /// </summary>
        public int Top, Left, Bottom, Right;
        /// <summary>
        /// When set, each channel row is PackBits-encoded; otherwise channels are raw.
        /// </summary>
        public bool Rle;
        /// <summary>
        /// The record's clipping byte; 1 clips the layer to the one below it.
        /// </summary>
        public byte Clipping;
        /// <summary>
        /// Channel id and its bytes, row by row: 0 and up are colour channels, -1 transparency, and
        /// -2 the mask, sized by Mask.
        /// </summary>
        public List<KeyValuePair<short, byte[]>> Channels = new List<KeyValuePair<short, byte[]>>();
        /// <summary>
        /// Extra blocks written after the luni block, in list order; Write pads their data.
        /// </summary>
        public List<KeyValuePair<string, byte[]>> Blocks = new List<KeyValuePair<string, byte[]>>();
        /// <summary>
        /// Null writes an empty mask record.
        /// </summary>
        public int[] Mask; // top, left, bottom, right
        /// <summary>
        /// The mask's flag byte, written after its default colour of 0.
        /// </summary>
        public byte MaskFlags;
    }

    /// <summary>A small PSD writer: header, resolution, layer records, channel data (raw or RLE), composite.</summary>
    public static class PsdTestWriter
    {
        /// <summary>
        /// Writes integers most significant byte first into Ms, the byte order of the PSD format.
        /// </summary>
        public sealed class BE
        {
            public MemoryStream Ms = new MemoryStream();
            public void B(byte b) { Ms.WriteByte(b); }
            public void Bs(byte[] b) { Ms.Write(b, 0, b.Length); }
            /// <summary>
            /// 1005 becomes 0x03 0xED.
            /// </summary>
            public void I16(int v) { B((byte)(v >> 8)); B((byte)v); }
            public void I32(int v) { B((byte)(v >> 24)); B((byte)(v >> 16)); B((byte)(v >> 8)); B((byte)v); }
            /// <summary>
            /// BitConverter gives the host's order; reversed, that is big-endian on a little-endian
            /// host.
            /// </summary>
            public void D(double v) { var b = BitConverter.GetBytes(v); Array.Reverse(b); Bs(b); }
            public void A(string s) { Bs(Encoding.ASCII.GetBytes(s)); }
            /// <summary>
            /// The length counts the closing zero: "p" becomes 00 00 00 02, 00 70, 00 00.
            /// </summary>
            public void U(string s) { I32(s.Length + 1); foreach (char c in s) I16(c); I16(0); }
            /// <summary>
            /// A four-character key is written as length 0 and its four bytes; other keys as their
            /// length and bytes, e.g. EngineData as 10 and ten bytes.
            /// </summary>
            public void Key(string k) { I32(k.Length == 4 ? 0 : k.Length); A(k); }
            public byte[] Arr() { return Ms.ToArray(); }
        }

        /// <summary>
        /// Encodes n bytes of src from off in PackBits form. A run of k equal bytes becomes a
        /// header byte 1 - k and the byte; k literals become k - 1 and the k bytes; each holds at
        /// most 128. So {7, 7, 7, 1, 2} gives FE 07 01 01 02.
        /// </summary>
        public static byte[] PackBits(byte[] src, int off, int n)
        {
            var o = new MemoryStream(); int i = 0;
            while (i < n)
            {
                // Counts how often the byte at i repeats, up to 128.
                int run = 1; while (i + run < n && run < 128 && src[off + i + run] == src[off + i]) run++;
                if (run >= 2) { o.WriteByte((byte)(1 - run)); o.WriteByte(src[off + i]); i += run; continue; }
                // Literals stop before any pair of equal bytes so that pair can start a run.
                int st = i, lit = 0;
                while (i < n && lit < 128) { if (i + 1 < n && src[off + i] == src[off + i + 1]) break; i++; lit++; }
                o.WriteByte((byte)(lit - 1)); o.Write(src, off + st, lit);
            }
            return o.ToArray();
        }

        /// <summary>
        /// Encodes one channel behind a two-byte compression code: 0 for raw data, 1 for RLE.
        /// </summary>
        static byte[] Channel(byte[] data, int w, int h, bool rle)
        {
            var o = new BE();
            // Empty channels are written raw, as they have no rows to count.
            if (!rle || w == 0 || h == 0) { o.I16(0); o.Bs(data); return o.Arr(); }
            o.I16(1);
            var rows = new List<byte[]>();
            // Each row is packed on its own, starting at y * w.
            for (int y = 0; y < h; y++) rows.Add(PackBits(data, y * w, w));
            // All row byte counts come first, then all packed rows.
            foreach (var r in rows) o.I16(r.Length);
            foreach (var r in rows) o.Bs(r);
            return o.Arr();
        }

        /// <summary>
        /// Count, then UTF-16 units with no closing zero, unlike BE.U.
        /// </summary>
        public static byte[] Luni(string s) { var b = new BE(); b.I32(s.Length); foreach (char c in s) b.I16(c); return b.Arr(); }
        /// <summary>
        /// The section type of a group record: the tests use 1 for a group's header and 3 for the
        /// divider ending it.
        /// </summary>
        public static byte[] Lsct(int t) { var b = new BE(); b.I32(t); return b.Arr(); }

        public static byte[] Write(int w, int h, short mode, List<TestLayer> layers, byte[][] composite)
        {
            var f = new BE();
            // Signature, version 1, six reserved bytes, one channel per composite plane, height
            // before width, 8 bits, then the colour mode (3 is RGB and 4 CMYK in these tests).
            f.A("8BPS"); f.I16(1); f.Bs(new byte[6]); f.I16(composite.Length); f.I32(h); f.I32(w); f.I16(8); f.I16(mode);
            // An empty colour mode data section.
            f.I32(0);
            // Resource 1005, resolution info: 300 dpi both ways as 16.16 fixed point, hence 300 <<
            // 16, each followed by two unit fields of 1.
            var res = new BE(); res.A("8BIM"); res.I16(1005); res.I16(0); res.I32(16); res.I32(300 << 16); res.I16(1); res.I16(1); res.I32(300 << 16); res.I16(1); res.I16(1);
            // The length of the resource section, then the resource itself.
            f.I32((int)res.Ms.Length); f.Bs(res.Arr());
            var info = new BE();
            info.I16(layers.Count);
            var data = new List<byte[]>();
            foreach (var l in layers)
            {
                info.I32(l.Top); info.I32(l.Left); info.I32(l.Bottom); info.I32(l.Right);
                info.I16(l.Channels.Count);
                foreach (var c in l.Channels)
                {
                    // Channels take their size from the layer bounds.
                    int cw = l.Right - l.Left, ch = l.Bottom - l.Top;
                    // The mask channel is sized by the mask's own rectangle instead.
                    if (c.Key == -2) { cw = l.Mask[3] - l.Mask[1]; ch = l.Mask[2] - l.Mask[0]; }
                    var enc = Channel(c.Value, cw, ch, l.Rle);
                    data.Add(enc);
                    // The recorded length includes the two-byte compression code.
                    info.I16(c.Key); info.I32(enc.Length);
                }
                // Blend signature, normal mode, opacity 255, the clipping byte, flags 0 and a
                // filler byte.
                info.A("8BIM"); info.A("norm"); info.B(255); info.B(l.Clipping); info.B(0); info.B(0);
                var ex = new BE();
                // A 20-byte mask record: rectangle, default colour 0, flags and two padding bytes;
                // without a mask, length 0.
                if (l.Mask != null) { ex.I32(20); ex.I32(l.Mask[0]); ex.I32(l.Mask[1]); ex.I32(l.Mask[2]); ex.I32(l.Mask[3]); ex.B(0); ex.B(l.MaskFlags); ex.I16(0); }
                else ex.I32(0);
                // Empty blending ranges.
                ex.I32(0);
                var nm = Encoding.ASCII.GetBytes(l.Name.Length > 0 && l.Name[0] < 128 ? l.Name : "x");
                // Padded so the length byte and name fill a multiple of four: "Layer" takes 1 + 5
                // = 6 bytes and gets 2 zeros.
                ex.B((byte)nm.Length); ex.Bs(nm); ex.Bs(new byte[(4 - (1 + nm.Length) % 4) % 4]);
                var blocks = new List<KeyValuePair<string, byte[]>>(l.Blocks);
                // luni always comes first, before the layer's own blocks.
                blocks.Insert(0, new KeyValuePair<string, byte[]>("luni", Luni(l.Name)));
                foreach (var b in blocks)
                {
                    // luni and lsct are padded to four bytes, other blocks to two; the written
                    // length includes the padding.
                    int al = (b.Key == "luni" || b.Key == "lsct") ? 4 : 2;
                    int pad = (al - b.Value.Length % al) % al;
                    ex.A("8BIM"); ex.A(b.Key); ex.I32(b.Value.Length + pad); ex.Bs(b.Value); ex.Bs(new byte[pad]);
                }
                var exa = ex.Arr(); info.I32(exa.Length); info.Bs(exa);
            }
            // All channel data follows all records, in the order the channels were listed.
            foreach (var d in data) info.Bs(d);
            // The layer info is padded to an even length.
            if (info.Ms.Length % 2 == 1) info.B(0);
            var ia = info.Arr();
            // The section length adds 8: the layer info length field, and the empty global mask
            // length written after the info.
            f.I32(ia.Length + 8); f.I32(ia.Length); f.Bs(ia); f.I32(0);
            // Composite compression 0, then each plane raw in order.
            f.I16(0); foreach (var p in composite) f.Bs(p);
            return f.Arr();
        }

        /// <summary>
        /// An EngineData string: "(", the FE FF byte order mark, big-endian UTF-16, then ")".
        /// Escaping works byte by byte, so "(" (00 28) is written 00 5C 28, and so is any character
        /// whose own bytes include 0x28, 0x29 or 0x5C.
        /// </summary>
        public static byte[] EngineString(string s)
        {
            var ms = new MemoryStream(); ms.WriteByte((byte)'('); ms.WriteByte(0xFE); ms.WriteByte(0xFF);
            foreach (byte x in Encoding.BigEndianUnicode.GetBytes(s)) { if (x == '(' || x == ')' || x == '\\') ms.WriteByte((byte)'\\'); ms.WriteByte(x); }
            ms.WriteByte((byte)')'); return ms.ToArray();
        }

        /// <summary>
        /// EngineData for one paragraph with justification 2 and one style run: font index 0, the
        /// size, faux bold, and a fill colour of [1.0 r g b].
        /// </summary>
        public static byte[] EngineData(string text, string font, double size, double r, double g, double b)
        {
            var ms = new MemoryStream();
            Action<string> s = x => { var bb = Encoding.ASCII.GetBytes(x); ms.Write(bb, 0, bb.Length); };
            // The text ends with a carriage return, which the run length counts: 8 characters give
            // a run of 9.
            s("\n\n<<\n\t/EngineDict\n\t<<\n\t\t/Editor\n\t\t<<\n\t\t\t/Text "); var t = EngineString(text + "\r"); ms.Write(t, 0, t.Length);
            s("\n\t\t>>\n\t\t/ParagraphRun << /RunArray [ << /ParagraphSheet << /Properties << /Justification 2 >> >> >> ] >>");
            // The size is formatted with the invariant culture so its decimal point stays a dot.
            s("\n\t\t/StyleRun << /RunArray [ << /StyleSheet << /StyleSheetData << /Font 0 /FontSize " + size.ToString(System.Globalization.CultureInfo.InvariantCulture) + " /FauxBold true /FillColor << /Type 1 /Values [ 1.0 " + r + " " + g + " " + b + " ] >> >> >> >> ] /RunLengthArray [ " + (text.Length + 1) + " ] >>\n\t>>");
            // The font set holds the one named font, index 0.
            s("\n\t/ResourceDict << /FontSet [ << /Name "); var fn = EngineString(font); ms.Write(fn, 0, fn.Length); s(" /Script 0 >> ] >>\n>>");
            return ms.ToArray();
        }

        /// <summary>
        /// A type tool block: transform, text descriptor holding the EngineData, warp descriptor,
        /// then four closing doubles.
        /// </summary>
        public static byte[] TySh(string text, byte[] engine, double tx, double ty)
        {
            var w = new BE();
            // Version 1, then an identity transform whose translation is tx, ty.
            w.I16(1); w.D(1); w.D(0); w.D(0); w.D(1); w.D(tx); w.D(ty);
            // Text version 50, descriptor version 16, an empty name, and class TxLr with three
            // items.
            w.I16(50); w.I32(16); w.U(""); w.Key("TxLr"); w.I32(3);
            // Txt holds the text as a Unicode string.
            w.Key("Txt "); w.A("TEXT"); w.U(text);
            w.Key("Ornt"); w.A("enum"); w.Key("Ornt"); w.Key("Hrzn");
            // EngineData goes in as raw data: its length, then its bytes.
            w.Key("EngineData"); w.A("tdta"); w.I32(engine.Length); w.Bs(engine);
            // Warp version 1 and a descriptor of one item, style none.
            w.I16(1); w.I32(16); w.U(""); w.Key("warp"); w.I32(1); w.Key("warpStyle"); w.A("enum"); w.Key("warpStyle"); w.Key("warpNone");
            w.D(0); w.D(0); w.D(10); w.D(10);
            return w.Arr();
        }

        /// lfx2 with a drop shadow (the version, then descriptor).
        public static byte[] Lfx2Shadow()
        {
            var w = new BE();
            // Effects version 0, descriptor version 16, and class null with two items: the scale
            // and the shadow.
            w.I32(0); w.I32(16); w.U(""); w.Key("null"); w.I32(2);
            // Scale 100 percent.
            w.Key("Scl "); w.A("UntF"); w.A("#Prc"); w.D(100);
            // The shadow object holds six items: enabled, mode, colour, opacity, angle and
            // distance.
            w.Key("DrSh"); w.A("Objc"); w.U(""); w.Key("DrSh"); w.I32(6);
            w.Key("enab"); w.A("bool"); w.B(1);
            w.Key("Md  "); w.A("enum"); w.Key("BlnM"); w.Key("Mltp");
            // An RGB colour of three values, all 0: black.
            w.Key("Clr "); w.A("Objc"); w.U(""); w.Key("RGBC"); w.I32(3);
            w.Key("Rd  "); w.A("doub"); w.D(0); w.Key("Grn "); w.A("doub"); w.D(0); w.Key("Bl  "); w.A("doub"); w.D(0);
            // 75 percent opacity, an angle of 90 degrees, a distance of 4 pixels.
            w.Key("Opct"); w.A("UntF"); w.A("#Prc"); w.D(75);
            w.Key("lagl"); w.A("UntF"); w.A("#Ang"); w.D(90);
            w.Key("Dstn"); w.A("UntF"); w.A("#Pxl"); w.D(4);
            return w.Arr();
        }
    }

    /// <summary>
    /// PSD files that the tests write themselves, opened through the program's open dialog in the new mode (read
    /// here), and a design exported to PSD read back; then the parser's rules the import rests on.
    /// </summary>
    public class PsdTests : IClassFixture<PsdTests.ProgramOnce>, IDisposable
    {
        /// <summary>
        /// One folder per test instance, so tests never share files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ValriLia.Tests.Psd", Guid.NewGuid().ToString("N"));

        public PsdTests() { TestProgram.Ready(); Directory.CreateDirectory(folder); }

        public void Dispose()
        {
            // An IOException from a file still in use is ignored, so cleanup never fails the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>The running program (TestProgram), shared by the whole test process.</summary>
        public sealed class ProgramOnce
        {
            /// <summary>
            /// xUnit builds this once for the class, so the program is started before the first
            /// test.
            /// </summary>
            public ProgramOnce() { TestProgram.Ready(); }
        }

        /// <summary>The program as the plug-in starts it (the local server for the site, App's Startup, MainPage shown).</summary>
        static void StartProgram() { TestProgram.Ready(); }

        /// <summary>Runs queued work and due timers until nothing has run for a second (at most half a minute).</summary>
        static void RunUntilIdle()
        {
            // last marks when work last ran; start bounds the loop at 30 seconds.
            DateTime start = DateTime.UtcNow, last = start;
            while ((DateTime.UtcNow - start).TotalSeconds < 30)
            {
                // Any work run or timer fired resets the quiet clock and loops again at once.
                if (Dispatcher.Main.RunUntilIdle() + Dispatcher.Main.TickTimers() > 0) { last = DateTime.UtcNow; continue; }
                // Stops only when nothing is queued and a full second has passed without work.
                if (Dispatcher.Pending == 0 && (DateTime.UtcNow - last).TotalSeconds >= 1) break;
                // A short sleep lets timers come due.
                System.Threading.Thread.Sleep(20);
            }
        }

        static byte[] Fill(int n, byte v) { var b = new byte[n]; for (int i = 0; i < n; i++) b[i] = v; return b; }

        /// <summary>
        /// The picture of an ImageContainer as packed ARGB ints, row by row; the cast throws for
        /// other layers.
        /// </summary>
        static int[] Pixels(ContainerBase container) { return new WriteableBitmap(((ImageContainer)container).ForeFill.ImageFrom.Image).Pixels; }

        /// <summary>40x30: a red background (raw channels), a group holding a layer of RLE channels with a mask over its
        /// left half, a layer with a drop shadow, a text layer with its EngineData; bottom to top.</summary>
        static byte[] RgbFile()
        {
            // Layers are listed bottom to top.
            int W = 40, H = 30;
            var layers = new List<TestLayer>();
            // A full-size layer of raw channels: red 255, green and blue 0.
            var bg = new TestLayer { Name = "Background", Top = 0, Left = 0, Bottom = H, Right = W };
            bg.Channels.Add(new KeyValuePair<short, byte[]>(0, Fill(W * H, 255)));
            bg.Channels.Add(new KeyValuePair<short, byte[]>(1, Fill(W * H, 0)));
            bg.Channels.Add(new KeyValuePair<short, byte[]>(2, Fill(W * H, 0)));
            layers.Add(bg);
            // The divider comes first: records go bottom to top, so it precedes the group's
            // contents and the header (lsct 1) follows them.
            var end = new TestLayer { Name = "</Layer group>" };
            end.Blocks.Add(new KeyValuePair<string, byte[]>("lsct", PsdTestWriter.Lsct(3)));
            layers.Add(end);
            // A 10 by 10 layer at (6, 5) with RLE channels; the mask covers columns 6 to 10, its
            // left half.
            var inner = new TestLayer { Name = "蓝块", Top = 5, Left = 6, Bottom = 15, Right = 16, Rle = true, Mask = new[] { 5, 6, 15, 11 } };
            // Every row of the green channel reads 0, 20, 40 ... 180.
            byte[] ramp = new byte[100]; for (int i = 0; i < 100; i++) ramp[i] = (byte)(i % 10 * 20);
            inner.Channels.Add(new KeyValuePair<short, byte[]>(-1, Fill(100, 255)));
            inner.Channels.Add(new KeyValuePair<short, byte[]>(0, Fill(100, 0)));
            inner.Channels.Add(new KeyValuePair<short, byte[]>(1, ramp));
            inner.Channels.Add(new KeyValuePair<short, byte[]>(2, Fill(100, 255)));
            // 50 bytes, five columns by ten rows, matching the mask rectangle.
            inner.Channels.Add(new KeyValuePair<short, byte[]>(-2, Fill(50, 255)));
            layers.Add(inner);
            var group = new TestLayer { Name = "组1" };
            group.Blocks.Add(new KeyValuePair<string, byte[]>("lsct", PsdTestWriter.Lsct(1)));
            layers.Add(group);
            // A 4 by 4 grey layer at (20, 20) carrying the drop shadow.
            var fx = new TestLayer { Name = "fx", Top = 20, Left = 20, Bottom = 24, Right = 24 };
            fx.Channels.Add(new KeyValuePair<short, byte[]>(-1, Fill(16, 255)));
            for (short c = 0; c < 3; c++) fx.Channels.Add(new KeyValuePair<short, byte[]>(c, Fill(16, 128)));
            fx.Blocks.Add(new KeyValuePair<string, byte[]>("lfx2", PsdTestWriter.Lfx2Shadow()));
            layers.Add(fx);
            // Parentheses and a backslash exercise EngineData escaping.
            var engine = PsdTestWriter.EngineData("Hello (世界)\\x", "ArialMT", 24, 0, 0.5, 1);
            var text = new TestLayer { Name = "Hello", Top = 2, Left = 3, Bottom = 8, Right = 20, Rle = true };
            // Alpha alternates 0 and 200 over the 6 by 17 box.
            byte[] ink = new byte[6 * 17]; for (int i = 0; i < ink.Length; i++) ink[i] = (byte)(i % 2 * 200);
            text.Channels.Add(new KeyValuePair<short, byte[]>(-1, ink));
            for (short c = 0; c < 3; c++) text.Channels.Add(new KeyValuePair<short, byte[]>(c, Fill(6 * 17, 10)));
            // Translation 3, 20 in the type block.
            text.Blocks.Add(new KeyValuePair<string, byte[]>("TySh", PsdTestWriter.TySh("Hello (世界)\\x", engine, 3, 20)));
            layers.Add(text);
            // RGB mode and a composite of three red planes.
            return PsdTestWriter.Write(W, H, 3, layers, new[] { Fill(W * H, 255), Fill(W * H, 0), Fill(W * H, 0) });
        }

        /// <summary>Ctrl+O's dialog picks the file, the mode window is answered with the new mode; the design it makes.</summary>
        Paper Open(byte[] psd)
        {
            StartProgram();
            // The title check below expects the file's name without its extension.
            string file = Path.Combine(folder, "设计.psd");
            File.WriteAllBytes(file, psd);
            // Cleared so names left by other tests are not handed back instead.
            OpenFileDialog.NextFiles.Clear();
            OpenFileDialog.NextFiles.Enqueue(new[] { file });
            MainPage.viewModel.OpenCommand.Execute(null);
            // The mode window is the last child window opened.
            var mode = Assert.IsType<PsdImportModeWindow>(ChildWindow.OpenWindows.Last());
            TestProgram.Click(mode.NewModeButton);
            // The import runs in queued work and timers.
            RunUntilIdle();
            Assert.Equal("设计", MainPage.viewModel.Title);
            // The import makes a single page.
            return Assert.Single(MainPage.viewModel.Papers);
        }

        [Fact]
        public void OpeningAPsdInTheNewModeMakesADesignOfItsLayersGroupTextAndPixels()
        {
            Paper paper = Open(RgbFile());

            Assert.Equal(new[] { 40.0, 30.0 }, new[] { paper.Width, paper.Height });
            // Background, group, shadowed layer and text layer; the group's divider and header
            // make no layers of their own.
            Assert.Equal(4, paper.Containers.Count);
            var background = Assert.IsType<RectangleContainer>(paper.Containers[0]);                // one colour: a rectangle
            Assert.Equal(new[] { 40.0, 30.0 }, new[] { background.Width, background.Height });
            Assert.Equal(System.Windows.Media.Colors.Red, background.ForeFill.SolidColor);
            var group = Assert.IsType<FolderContainer>(paper.Containers[1]);
            Assert.Equal("组1", group.LayerName);
            var blue = Assert.IsType<ImageContainer>(Assert.Single(group.Child.Containers));
            Assert.Equal("蓝块", blue.LayerName);
            // Left 6, top 5, 10 by 10, from the layer bounds.
            Assert.Equal(new[] { 6.0, 5.0, 10.0, 10.0 }, new[] { blue.CanvasLeft, blue.CanvasTop, blue.Width, blue.Height });
            int[] px = Pixels(blue);
            // Pixel 0 is red 0, green 0, blue 255; pixel 1 has green 20 (0x14). Pixel 5 lies in
            // column 5, outside the mask's five columns, so it reads 0.
            Assert.Equal(new[] { unchecked((int)0xFF0000FF), unchecked((int)0xFF0014FF), 0 }, new[] { px[0], px[1], px[5] }); // RLE rows; the mask hides the right half
            var shadowed = Assert.IsType<ImageContainer>(paper.Containers[2]);                       // the drop shadow baked in grows the box
            Assert.True(shadowed.CanvasLeft < 20 && shadowed.Width > 4 && shadowed.Height > 4);
            var ink = Assert.IsType<ImageContainer>(paper.Containers[3]);
            // The text layer keeps its pixels, 17 by 6 at (3, 2), with its text attached.
            Assert.Equal(new[] { 3.0, 2.0, 17.0, 6.0 }, new[] { ink.CanvasLeft, ink.CanvasTop, ink.Width, ink.Height });
            Assert.Equal("Hello (世界)\\x", ink.AttachedText.Text);
            Assert.Equal(24.0, ink.AttachedText.FontSize);
            // Fill values 0, 0.5 and 1 scale to 0, 128 and 255.
            Assert.Equal(System.Windows.Media.Color.FromArgb(255, 0, 128, 255), ink.AttachedText.ForeFill.SolidColor);
            // The EngineData is kept with the layer.
            Assert.NotNull(ink.InkSplit.EngineData);
        }

        /// <summary>Signs a new account in through the program's own services; the server marks it paid (the test's call).</summary>
        static void WaitFor(Func<bool> done)
        {
            // Pumps the main dispatcher every 20 ms until done holds or 30 seconds pass.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30)) { Dispatcher.Main.RunUntilIdle(); System.Threading.Thread.Sleep(20); }
            // One more pump runs what the completed operation queued.
            Dispatcher.Main.RunUntilIdle();
            // Fails the test when the wait timed out.
            Assert.True(done());
        }

        static void SignInPaid()
        {
            // Already signed in: only the paid flag is set.
            if (WebContext.Current.User.IsAuthenticated) { TestProgram.Server.SetPaid(WebContext.Current.User.Name, true); return; }
            // A new, random user name per run.
            string name = "psd" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The answers come on pool threads: wait for each operation, not for a quiet loop.
            var created = new ValriLia.Web.UserRegistrationContext().CreateUser(new ValriLia.Web.RegistrationData { UserName = name, Email = name + "@example.com", FriendlyName = name, Question = "q", Answer = "a" }, "secret123", null, null);
            WaitFor(() => created.IsComplete);
            Assert.Null(created.Error);
            // Logs in with the account just created.
            var login = WebContext.Current.Authentication.Login(new System.ServiceModel.DomainServices.Client.ApplicationServices.LoginParameters(name, "secret123"));
            WaitFor(() => login.IsComplete);
            Assert.True(login.LoginSuccess);
            // The new account is marked paid, as the export test needs.
            TestProgram.Server.SetPaid(name, true);
        }

        /// <summary>
        /// The export as the PSD button runs it for a paid user: the points check, the dialog, the save dialog. The
        /// stand-in draws nothing, so what reaches the file is what needs no rendering: the page's fill as the bottom
        /// layer, a text box as a text layer with its type data, and a folder as a group of its layers.
        /// </summary>
        [Fact]
        public void ADesignExportedToPsdReadsBackWithItsBackgroundTextAndFolderLayers()
        {
            // A 10 by 4 box at (30, 20).
            var text = new TestLayer { Name = "Hello", Top = 20, Left = 30, Bottom = 24, Right = 40 };
            text.Channels.Add(new KeyValuePair<short, byte[]>(-1, Fill(40, 255)));
            for (short c = 0; c < 3; c++) text.Channels.Add(new KeyValuePair<short, byte[]>(c, Fill(40, 0)));   // one colour: a text box
            text.Blocks.Add(new KeyValuePair<string, byte[]>("TySh", PsdTestWriter.TySh("Hello", PsdTestWriter.EngineData("Hello", "ArialMT", 12, 0, 0, 0), 30, 32)));
            // A group holding a second text box: a folder.
            var end = new TestLayer { Name = "</Layer group>" };
            end.Blocks.Add(new KeyValuePair<string, byte[]>("lsct", PsdTestWriter.Lsct(3)));
            // Inner shares text's channel list; both boxes are 10 by 4, so the 40-byte channels
            // fit.
            var inner = new TestLayer { Name = "Inner", Top = 30, Left = 10, Bottom = 34, Right = 20, Channels = text.Channels };
            inner.Blocks.Add(new KeyValuePair<string, byte[]>("TySh", PsdTestWriter.TySh("Inner", PsdTestWriter.EngineData("Inner", "ArialMT", 12, 0, 0, 0), 10, 42)));
            var group = new TestLayer { Name = "Group" };
            group.Blocks.Add(new KeyValuePair<string, byte[]>("lsct", PsdTestWriter.Lsct(1)));
            // Records bottom to top: text box, divider, Inner, group header; the composite is
            // three white 60 by 40 planes.
            Paper paper = Open(PsdTestWriter.Write(60, 40, 3, new List<TestLayer> { text, end, inner, group }, new[] { Fill(2400, 255), Fill(2400, 255), Fill(2400, 255) }));
            // The group imports as a folder holding one text box.
            Assert.IsType<TextContainer>(Assert.IsType<FolderContainer>(paper.Containers[1]).Child.Containers.Single());
            // A solid page fill, checked below as the bottom layer's pixel colour.
            paper.Fill.TypeBrush = TypeBrush.SolidBrush;
            paper.Fill.SolidColor = System.Windows.Media.Color.FromArgb(255, 0x10, 0x20, 0x30);
            SignInPaid();
            string file = Path.Combine(folder, "导出.psd");
            SaveFileDialog.NextFiles.Clear();
            SaveFileDialog.NextFiles.Enqueue(file);
            MessageBox.NextResult = MessageBoxResult.OK;                                                 // pays the points

            try
            {
                // The export button is found by its Tag.
                TestProgram.Click(TestProgram.Descendants(MainPage.Current).OfType<Button>().First(b => (b.Tag as string) == "psd"));
                // Waits until the save dialog is the last window open.
                WaitFor(() => ChildWindow.OpenWindows.LastOrDefault() is SavePSDDialog);
                ((SavePSDDialog)ChildWindow.OpenWindows.Last()).DialogResult = true;
                RunUntilIdle();
            }
            finally { TestProgram.Server.SetPaid(WebContext.Current.User.Name, false); }

            using (var stream = File.OpenRead(file))
            {
                PsdDocument doc = PsdImporter.Parse(stream, "导出.psd");
                Assert.Equal(new[] { 60, 40 }, new[] { doc.Width, doc.Height });
                // The page's fill layer comes first, under its own name, then the text box and the
                // group.
                Assert.Equal(new[] { "背景", "Hello", "Group" }, doc.RootLayers.Select(l => l.Name));
                // The stream is held and lazy access opened before pixels are read, all inside the
                // using block.
                doc.HoldStream = stream;
                doc.OpenLazyAccess();
                // Index 2399 is the last of 60 * 40 pixels, in the page fill's colour.
                Assert.Equal(unchecked((int)0xFF102030), doc.GetLayerPixels(doc.RootLayers[0])[2399]);
                PsdLayer hello = doc.RootLayers[1];
                Assert.True(hello.IsTextLayer);
                Assert.Equal("Hello", hello.TextInfo.Text);
                Assert.Equal(new[] { 35, 22 }, new[] { hello.Left, hello.Top });                          // no pixels: the box's centre
                Assert.True(doc.RootLayers[2].IsGroup);
                // The group's single child is the Inner text layer.
                Assert.Equal("Inner", Assert.Single(doc.RootLayers[2].Children).TextInfo.Text);
            }
        }

        /// <summary>A CMYK file keeps its inks inverted (255 is no ink); a layer of cyan and white reads as RGB.</summary>
        [Fact]
        public void CmykChannelsAreReadInvertedAndConvertedToRgb()
        {
            // A 2 by 1 layer at (2, 1).
            var layer = new TestLayer { Name = "cyan", Top = 1, Left = 2, Bottom = 2, Right = 4 };
            // Cyan channel: in the inverted storage 0 is full ink and 255 none.
            layer.Channels.Add(new KeyValuePair<short, byte[]>(0, new byte[] { 0, 255 }));
            // The magenta, yellow and black channels hold no ink.
            for (short c = 1; c < 4; c++) layer.Channels.Add(new KeyValuePair<short, byte[]>(c, Fill(2, 255)));
            // Mode 4, CMYK, with four composite planes of 6 * 4 = 24 bytes.
            Paper paper = Open(PsdTestWriter.Write(6, 4, 4, new List<TestLayer> { layer }, new[] { Fill(24, 255), Fill(24, 255), Fill(24, 255), Fill(24, 255) }));

            var image = Assert.IsType<ImageContainer>(Assert.Single(paper.Containers));
            Assert.Equal(new[] { 2.0, 1.0 }, new[] { image.CanvasLeft, image.CanvasTop });
            // Full cyan reads as 0, 255, 255; no ink reads as white, 0xFFFFFFFF, which is -1.
            Assert.Equal(new[] { unchecked((int)0xFF00FFFF), -1 }, Pixels(image));
        }

        /// <summary>A layer whose fill opacity block holds Photoshop's usual 255, under a curves adjustment clipped to it
        /// with curves for the composite and red (channel bitmap 0b11): it stays opaque and both curves apply.</summary>
        [Fact]
        public void FullFillOpacityKeepsALayerOpaqueAndACurvesAdjustmentAppliesEachOfItsCurves()
        {
            // A 2 by 1 layer with red 100 and 0, green and blue 0, and no transparency channel.
            var layer = new TestLayer { Name = "red", Top = 0, Left = 0, Bottom = 1, Right = 2 };
            layer.Channels.Add(new KeyValuePair<short, byte[]>(0, new byte[] { 100, 0 }));
            for (short c = 1; c < 3; c++) layer.Channels.Add(new KeyValuePair<short, byte[]>(c, Fill(2, 0)));
            // Fill opacity 255, then three padding bytes.
            layer.Blocks.Add(new KeyValuePair<string, byte[]>("iOpa", new byte[] { 255, 0, 0, 0 }));
            var curves = new PsdTestWriter.BE();
            // A leading byte 0, version 1, then the channel bitmap 3: composite and red.
            curves.B(0); curves.I16(1); curves.I32(3);
            // Each curve gives its point count, then two values per point.
            curves.I16(2); curves.I16(0); curves.I16(0); curves.I16(255); curves.I16(255);   // composite: unchanged
            curves.I16(2); curves.I16(0); curves.I16(255); curves.I16(255); curves.I16(0);   // red: inverted
            // Clipped to the layer under it; it has no bounds or channels.
            var adjustment = new TestLayer { Name = "curves", Clipping = 1 };
            adjustment.Blocks.Add(new KeyValuePair<string, byte[]>("curv", curves.Arr()));
            Paper paper = Open(PsdTestWriter.Write(2, 1, 3, new List<TestLayer> { layer, adjustment }, new[] { Fill(2, 0), Fill(2, 0), Fill(2, 0) }));

            var image = Assert.IsType<ImageContainer>(Assert.Single(paper.Containers));
            // Red 100 becomes 255 - 100 = 155 (0x9B) and red 0 becomes 255; with no transparency
            // channel both stay opaque.
            Assert.Equal(new[] { unchecked((int)0xFF9B0000), unchecked((int)0xFFFF0000) }, Pixels(image));
        }

        /// <summary>A mask whose flags only mark its position as relative to the layer (bit 0, as Photoshop writes it)
        /// shows what it covers, the layer's left half, and hides the rest.</summary>
        [Fact]
        public void AMaskPositionedRelativeToItsLayerIsNotInverted()
        {
            // A 4 by 1 layer whose mask covers columns 0 and 1.
            var layer = new TestLayer { Name = "red", Top = 0, Left = 0, Bottom = 1, Right = 4, Mask = new[] { 0, 0, 1, 2 }, MaskFlags = 1 };
            layer.Channels.Add(new KeyValuePair<short, byte[]>(-1, Fill(4, 255)));
            layer.Channels.Add(new KeyValuePair<short, byte[]>(0, new byte[] { 10, 20, 30, 40 }));
            for (short c = 1; c < 3; c++) layer.Channels.Add(new KeyValuePair<short, byte[]>(c, Fill(4, 0)));
            // The mask's two bytes show both columns it covers.
            layer.Channels.Add(new KeyValuePair<short, byte[]>(-2, Fill(2, 255)));
            Paper paper = Open(PsdTestWriter.Write(4, 1, 3, new List<TestLayer> { layer }, new[] { Fill(4, 0), Fill(4, 0), Fill(4, 0) }));

            var image = Assert.IsType<ImageContainer>(Assert.Single(paper.Containers));
            // Columns 0 and 1 keep red 10 and 20; columns 2 and 3 lie outside the mask and read 0.
            Assert.Equal(new[] { unchecked((int)0xFF0A0000), unchecked((int)0xFF140000), 0, 0 }, Pixels(image));
        }

        /// <summary>A pattern block holding two gray patterns 3 wide and 2 high (the header gives the height first), one
        /// raw and one RLE (each row's byte count, then the rows): both keep their size and their rows.</summary>
        [Fact]
        public void PatternsKeepTheirWidthHeightAndRowsRawOrRle()
        {
            // Two rows of three grey values.
            byte[] gray = { 1, 2, 3, 4, 5, 6 };
            var block = new PsdTestWriter.BE();
            foreach (bool rle in new[] { false, true })
            {
                var data = new PsdTestWriter.BE();
                // Each row is packed alone, for the RLE pattern.
                byte[][] rows = { PsdTestWriter.PackBits(gray, 0, 3), PsdTestWriter.PackBits(gray, 3, 3) };
                if (!rle) data.Bs(gray);
                else { foreach (var r in rows) data.I16(r.Length); foreach (var r in rows) data.Bs(r); }
                var p = new PsdTestWriter.BE();
                // Version and mode 1, height 2, width 3, name p, then the ID as a one-byte length
                // and one letter: a for raw, b for RLE.
                p.I32(1); p.I32(1); p.I16(2); p.I16(3); p.U("p"); p.B(1); p.A(rle ? "b" : "a");
                // The list header: version 3, its length, the rectangle 0, 0, 2, 3 and one
                // channel.
                p.I32(3); p.I32(20 + 31 + (int)data.Ms.Length); p.I32(0); p.I32(0); p.I32(2); p.I32(3); p.I32(1);
                // The channel: written flag 1, its length, depth 8, the same rectangle, depth 8
                // again, the compression byte, then the data.
                p.I32(1); p.I32(23 + (int)data.Ms.Length); p.I32(8); p.I32(0); p.I32(0); p.I32(2); p.I32(3); p.I16(8); p.B((byte)(rle ? 1 : 0)); p.Bs(data.Arr());
                // Each pattern follows its length and is padded to a multiple of four.
                block.I32((int)p.Ms.Length); block.Bs(p.Arr()); block.Bs(new byte[(4 - p.Ms.Length % 4) % 4]);
            }

            // Patterns come back keyed by their ID.
            var patterns = PatternResolver.Resolve(new List<byte[]> { block.Arr() });
            foreach (string id in new[] { "a", "b" })
            {
                Assert.Equal(new[] { 3, 2 }, new[] { patterns[id].Width, patterns[id].Height });
                // The low byte of each pixel is the grey value.
                Assert.Equal(gray, patterns[id].Bmp.Pixels.Select(v => (byte)v));
            }
        }

        /// <summary>EngineData: strings in UTF-16 with escaped parentheses and backslashes (also where a character's
        /// own bytes are 0x28 or 0x5C, as in 尨), nested dictionaries, lists, numbers and booleans.</summary>
        [Fact]
        public void EngineDataParsesEscapedStringsDictionariesListsNumbersAndBooleans()
        {
            // Text with a pair of parentheses, 尨 and a backslash; size 24.5; colour 0, 0.5, 1.
            EdNode root = EngineDataParser.Parse(PsdTestWriter.EngineData("Hi (尨)\\x", "ArialMT", 24.5, 0, 0.5, 1));

            Assert.Equal(EngineDataType.Dict, root.Type);
            // The text comes back unescaped, with the carriage return EngineData added.
            Assert.Equal("Hi (尨)\\x\r", root.Get("EngineDict").Get("Editor").Get("Text").ToStr());
            EdNode runs = root.Get("EngineDict").Get("StyleRun").Get("RunArray");
            Assert.Equal(EngineDataType.List, runs.Type);
            EdNode sheet = runs.Index(0).Get("StyleSheet").Get("StyleSheetData");
            Assert.Equal(24.5, sheet.Get("FontSize").ToDouble(0));
            Assert.True(sheet.Get("FauxBold").ToBool(false));
            // The first value is the 1.0 written before r, g and b.
            Assert.Equal(new[] { 1.0, 0.0, 0.5, 1.0 }, sheet.Get("FillColor").Get("Values").List.Select(v => v.ToDouble(-1)));
            // Eight characters plus the carriage return: 9.
            Assert.Equal(9, root.Get("EngineDict").Get("StyleRun").Get("RunLengthArray").Index(0).ToInt(0));
            Assert.Equal("ArialMT", root.Get("ResourceDict").Get("FontSet").Index(0).Get("Name").ToStr());
        }

        /// <summary>
        /// The writer the export calls, on what the stand-in can't render: pixel layers (RLE channels), an editable
        /// group with a text layer, the composite; in RGB and in CMYK (inks stored inverted).
        /// </summary>
        [Fact]
        public void TheExportWriterKeepsPixelLayersGroupsTextAndCompositeInRgbAndCmyk()
        {
            // The same layers are written and read back as RGB, then as CMYK.
            foreach (bool cmyk in new[] { false, true })
            {
                var layers = new List<PSDLayer>();
                layers.Add(PsdFileWriter.MakePixelLayer("背景", 0, 0, 8, 6, Fill(48, 255), Fill(48, 255), Fill(48, 255), Fill(48, 255), 255, true));
                byte[] ramp = new byte[12]; for (int i = 0; i < 12; i++) ramp[i] = (byte)(i * 20);
                // A 4 by 3 layer at (2, 1) with opacity 128: 200 in the first channel, 0 in the
                // second, the ramp 0 to 220 in the third, 255 in the fourth.
                layers.Add(PsdFileWriter.MakePixelLayer("红", 2, 1, 4, 3, Fill(12, 200), Fill(12, 0), ramp, Fill(12, 255), 128, true));
                // Records go bottom to top: the divider before the group's contents, the header
                // (section type 1) after them.
                layers.Add(new PSDLayer { Name = "</Layer group>", SectionType = 3, Visible = false });
                var text = PsdFileWriter.MakePixelLayer("文字", 1, 1, 2, 2, Fill(4, 0), Fill(4, 0), Fill(4, 0), Fill(4, 255), 255, true);
                text.TyShData = PsdFileWriter.BuildTyShData("你好\r(世界)", "SimHei", 20, System.Windows.Media.Color.FromArgb(255, 255, 0, 0),
                    true, false, 2, false, 1, 0, 0, 1, 1, 18, 1, 1, 3, 3);
                layers.Add(text);
                layers.Add(new PSDLayer { Name = "组", SectionType = 1, Visible = false });
                var ms = new MemoryStream();
                PsdFileWriter.Write(ms, 8, 6, layers, PsdFileWriter.EncodeComposite(new[] { unchecked((int)0xFF102030) }, 1, 1, 8, 6, cmyk), cmyk);
                ms.Position = 0;

                PsdDocument doc = PsdImporter.Parse(ms, "export.psd");
                doc.HoldStream = ms;
                doc.OpenLazyAccess();
                Assert.Equal(cmyk ? PsdColorMode.Cmyk : PsdColorMode.Rgb, doc.ColorMode);
                // Background, the red layer and the group; the divider and the text sit inside the
                // group.
                Assert.Equal(3, doc.RootLayers.Count);
                PsdLayer red = doc.RootLayers[1];
                Assert.Equal(new[] { 2, 1, 4, 3, 128 }, new[] { red.Left, red.Top, red.W, red.H, red.Opacity });
                // Pixel 5 is red 200 (0xC8), green 0 and the ramp's 5 * 20 = 100 (0x64) in both
                // colour modes.
                Assert.Equal(unchecked((int)0xFFC80064), doc.GetLayerPixels(red)[5]);
                Assert.True(doc.RootLayers[2].IsGroup);
                Assert.Equal("组", doc.RootLayers[2].Name);
                PsdLayer textLayer = Assert.Single(doc.RootLayers[2].Children);
                Assert.Equal("你好\r(世界)", textLayer.TextInfo.Text);
                // The composite's first pixel survives the round trip.
                Assert.Equal(unchecked((int)0xFF102030), doc.CompositePixels[0]);
            }
        }

    }
}

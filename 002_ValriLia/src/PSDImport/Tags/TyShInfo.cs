/*
 * Parses the binary payload of a Photoshop text layer into a TyShInfo: the transform, the text,
 * the raw engine data, the orientation code, and the warp style and strength. Parse reads the
 * fixed header and then the top-level descriptor items. It keeps only the keys it needs and skips
 * every other value through SkipDescriptor and SkipDescriptorValue, which recurse into nested
 * objects and lists. After the item loop the same reader continues into TryParseWarp, so the warp
 * fields depend on where the main loop stopped. Unknown or out-of-range values in the main
 * descriptor throw FormatException, while exceptions during the warp read only reset the warp
 * fields.
 */
using System;
using System.IO;
using System.Text;
using ValriLia.PSDImport.Core;
namespace ValriLia.PSDImport.Tags {
    /// <summary>Photoshop 文字图层 'TySh'（Type Tool Object Setting）数据解析：
    ///   Int16 version
    ///   6 项 Double = 变换矩阵 {xx,xy,yx,yy,tx,ty}
    ///   Int16 textVersion，Int32 descVersion，ustr，ClassID
    ///   Int32 项数，然后键值对：
    ///     "Txt "  TEXT   文本串
    ///     "EngineData" tdta  引擎数据块
    ///     "Ornt"  enum   文字方向
    ///   此外尾部附带 'warp' descriptor：扭曲样式枚举值 (warpStyle) + 强度 (warpValue) 两项。</summary>
    internal sealed class TyShInfo {
        /// <summary>仿射变换矩阵</summary>
        public double XX, XY, YX, YY, TX, TY;

        public string Text;                 // 已去除结尾的空字符
        /// <summary>
        /// The raw bytes of the EngineData tdta value; they are not interpreted here.
        /// </summary>
        public byte[] EngineData;
        /// <summary>
        /// The enum value for the Ornt key, or null when the key is absent.
        /// </summary>
        public string Orientation;          // "Hrzn" / "Vrtc"
        // 尾部 warp descriptor（扭曲文字）：warpNone = 不扭曲
        public string WarpStyle = "warpNone";
        public double WarpValue;            // 扭曲强度

        /// <summary>
        /// Example: warpNone with a value of 0.005 gives false; any other style gives true.
        /// </summary>
        public bool HasWarp { get { return WarpStyle != "warpNone" || Math.Abs(WarpValue) > 0.01; } }

        public static TyShInfo Parse(byte[] data) {
            using (PsdBigEndianReader r = new PsdBigEndianReader(new MemoryStream(data))) {
                TyShInfo i = new TyShInfo();
                r.ReadInt16();                              // version = 1
                i.XX = r.ReadDouble(); i.XY = r.ReadDouble(); i.YX = r.ReadDouble();
                i.YY = r.ReadDouble(); i.TX = r.ReadDouble(); i.TY = r.ReadDouble();
                r.ReadInt16(); r.ReadInt32(); r.ReadUnicodeString(); ReadKey(r);   // textVersion描述符
                int n = r.ReadInt32();
                bool stop = false;
                for (int k = 0; k < n; k++) {
                    string key = ReadKey(r);
                    // Each value begins with a four-character type signature.
                    string type = r.ReadSignature();
                    switch (type) {
                        case "TEXT": {
                            string t = r.ReadUnicodeString().TrimEnd('\0');
                            // TEXT values under other keys are read and discarded.
                            if (key == "Txt ") i.Text = t;
                            break;
                        }
                        case "tdta": {
                            int len = r.ReadInt32();
                            byte[] bin = r.ReadBytes(len);
                            if (key == "EngineData") i.EngineData = bin;
                            break;
                        }
                        case "enum": {
                            // An enum holds a type id followed by a value id; only the value is
                            // kept.
                            ReadKey(r); string ev = ReadKey(r);
                            if (key == "Ornt") i.Orientation = ev;
                            break;
                        }
                        case "long":  r.ReadInt32(); break;
                        case "doub":  r.ReadDouble(); break;
                        case "bool":  r.ReadByte(); break;
                        // A unit value is a unit code followed by a double.
                        case "UntF":  r.ReadSignature(); r.ReadDouble(); break;
                        case "obj ":
                        case "Objc":  SkipDescriptor(r); break;
                        case "VlLs": {
                            int c = r.ReadInt32();
                            if (c < 0 || c > 100000) throw new FormatException("TySh list 项数异常: " + c);
                            for (int ci = 0; ci < c; ci++) SkipDescriptorValue(r);
                            break;
                        }
                        default:
                            // 主内容（Txt/EngineData）已齐全时，遇到无法识别的类型即结束；否则按不识别类型报错
                            if (i.Text != null && i.EngineData != null) { stop = true; break; }
                            throw new FormatException("TySh descriptor 未知 OSType: " + type + " (key=" + key + ")");
                    }
                    // Leaves the reader just after the unrecognised type signature, and
                    // TryParseWarp starts reading from there.
                    if (stop) break;
                }
                // 尾部 warp：扭曲样式枚举 + 强度
                i.TryParseWarp(r);
                return i;
            }
        }

        private void TryParseWarp(PsdBigEndianReader r) {
            try {
                r.ReadInt16();                              // version
                // Anything other than descriptor version 16 keeps the defaults.
                if (r.ReadInt32() != 16) return;            // descriptor version
                r.ReadUnicodeString(); ReadKey(r);          // 根 classID
                int n = r.ReadInt32();
                // More than 100 items, or a negative count, leaves the defaults.
                if (n < 0 || n > 100) return;
                for (int i = 0; i < n; i++) {
                    string key = ReadKey(r);
                    string type = r.ReadSignature();
                    switch (type) {
                        case "enum": {
                            ReadKey(r); string ev = ReadKey(r);
                            // Only the value id is stored as the style.
                            if (key == "warpStyle") WarpStyle = ev;
                            break;
                        }
                        case "doub": { double dv = r.ReadDouble(); if (key == "warpValue") WarpValue = dv; break; }
                        case "long": r.ReadInt32(); break;
                        case "TEXT": r.ReadUnicodeString(); break;
                        case "bool": r.ReadByte(); break;
                        case "UntF": r.ReadSignature(); r.ReadDouble(); break;
                        case "obj ":
                        case "Objc": SkipDescriptor(r); break;
                        case "VlLs": {
                            int c = r.ReadInt32();
                            if (c < 0 || c > 100000) return;
                            for (int ci = 0; ci < c; ci++) SkipDescriptorValue(r);
                            break;
                        }
                        default: return;                    // 未知形态：保留已读到的部分
                    }
                }
            } catch (Exception) { WarpStyle = "warpNone"; WarpValue = 0; }
        }

        /// <summary>嵌套 descriptor（'obj ' 类型内部）。调用前 'obj ' 已被读掉。</summary>
        private static void SkipDescriptor(PsdBigEndianReader r) {
            // Reads the class name, then the classID.
            r.ReadUnicodeString();
            ReadKey(r);
            int n = r.ReadInt32();
            if (n < 0 || n > 100000) throw new FormatException("TySh 嵌套 descriptor 项数异常: " + n);
            for (int i = 0; i < n; i++) { ReadKey(r); SkipDescriptorValue(r); }
        }

        private static void SkipDescriptorValue(PsdBigEndianReader r) {
            string sig = r.ReadSignature();
            switch (sig) {
                case "TEXT": r.ReadUnicodeString(); break;
                // The length must be within 0..16 MiB (0x1000000).
                case "tdta": { int l = r.ReadInt32(); if (l < 0 || l > 0x1000000) throw new FormatException("tdta 长度异常: " + l); r.Skip(l); break; }
                // Reads the type id and the value id.
                case "enum": ReadKey(r); ReadKey(r); break;
                case "long": r.ReadInt32(); break;
                case "doub": r.ReadDouble(); break;
                case "bool": r.ReadByte(); break;
                case "UntF": r.ReadSignature(); r.ReadDouble(); break;
                case "obj ":
                case "Objc": SkipDescriptor(r); break;
                case "VlLs": {
                    int c = r.ReadInt32();
                    if (c < 0 || c > 100000) throw new FormatException("list 项数异常: " + c);
                    for (int i = 0; i < c; i++) SkipDescriptorValue(r);
                    break;
                }
                // An unknown type cannot be sized, so the whole parse fails.
                default: throw new FormatException("未知 OSType: " + sig);
            }
        }

        /// <summary>
        /// A length of 0 means a four-character code follows; otherwise the length gives the number
        /// of UTF-8 bytes, at most 4096.
        /// </summary>
        private static string ReadKey(PsdBigEndianReader r) {
            int len = r.ReadInt32();
            if (len == 0) return r.ReadSignature();
            if (len < 0 || len > 4096) throw new FormatException("descriptor key 长度异常: " + len);
            byte[] b = r.ReadBytes(len);
            return Encoding.UTF8.GetString(b, 0, b.Length);
        }
    }
}

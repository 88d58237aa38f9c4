/*
 * Parses Photoshop's text-engine data into a tree of EdNode dictionaries, lists, strings, numbers
 * and booleans. Parse accepts the top level with or without its << >> brackets and hands off to
 * ParseValue and ParseDictBody, which call each other and carry a depth count. Small helpers read
 * tokens, whitespace and strings, moving one shared position through the bytes. Odd input never
 * stops the parse: it becomes skipped bytes or default nodes, and only nesting deeper than 256
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ValriLia.PSDImport.Tags
{
    /// <summary>EdNode 的类型码（与 EdNode.Type* 常量相同）。</summary>
    internal static class EdNodeType
    {
        public const int Dict = EdNode.TypeDict;
        public const int List = EdNode.TypeList;
        public const int String = EdNode.TypeString;
        public const int Number = EdNode.TypeNumber;
        public const int Bool = EdNode.TypeBool;
        public const int Null = EdNode.TypeNull;
    }

    /// <summary>EdNode 的类型码（EdNodeType 的另一名称）。</summary>
    internal static class EngineDataType
    {
        public const int Dict = EdNode.TypeDict;
        public const int List = EdNode.TypeList;
        public const int String = EdNode.TypeString;
        public const int Number = EdNode.TypeNumber;
        public const int Bool = EdNode.TypeBool;
        public const int Null = EdNode.TypeNull;
    }

    /// <summary>
    /// 文字引擎数据（EngineData / Txt2）解析器。语法：
    ///   &lt;&lt; /键 值 ... &gt;&gt;  字典；[ 值 ... ]  列表；
    ///   (文本)  字符串（FE FF 开头为 UTF-16BE，反斜杠转义）；
    ///   数字（可带符号、小数点）；true / false；/名称（作为字符串值）。
    /// </summary>
    internal static class EngineDataParser
    {
        public static EdNode Parse(byte[] data)
        {
            // Null data gives a default node.
            if (data == null) return new EdNode();
            int pos = 0;
            SkipSpace(data, ref pos);
            // The top level is a dictionary without its brackets in some blocks; a leading "<<"
            // is the usual form.
            if (pos + 1 < data.Length && data[pos] == '<' && data[pos + 1] == '<')
                return ParseValue(data, ref pos, 0);
            // Without brackets the body runs to the end of the data.
            return ParseDictBody(data, ref pos, 0, false);
        }

        private static EdNode ParseValue(byte[] d, ref int pos, int depth)
        {
            // Bounds recursion so deeply nested input cannot overflow the stack; ReadStyle catches
            // the FormatException and keeps its defaults.
            if (depth > 256) throw new FormatException("EngineData 嵌套过深");
            SkipSpace(d, ref pos);
            // Running out of data yields a default node rather than an error.
            if (pos >= d.Length) return new EdNode();
            byte c = d[pos];
            if (c == '<' && pos + 1 < d.Length && d[pos + 1] == '<')
            {
                pos += 2;
                return ParseDictBody(d, ref pos, depth + 1, true);
            }
            if (c == '[')
            {
                pos++;
                EdNode list = new EdNode { Type = EdNode.TypeList, List = new List<EdNode>() };
                while (true)
                {
                    SkipSpace(d, ref pos);
                    if (pos >= d.Length) break;
                    // Without a closing ], the list ends at the end of the data.
                    if (d[pos] == ']') { pos++; break; }
                    int before = pos;
                    list.List.Add(ParseValue(d, ref pos, depth + 1));
                    // When nothing was consumed, one byte is skipped so the loop keeps moving.
                    // This happens with a stray ')' or '>', which ends the token at once, and the
                    // default node it produced is still added.
                    if (pos == before) pos++;
                }
                return list;
            }
            if (c == '(')
            {
                pos++;
                return new EdNode { Type = EdNode.TypeString, Str = ReadString(d, ref pos) };
            }
            if (c == '/')
            {
                pos++;
                // A /Name value becomes the plain string Name, with no mark that it was a name.
                return new EdNode { Type = EdNode.TypeString, Str = ReadToken(d, ref pos) };
            }
            string tok = ReadToken(d, ref pos);
            if (tok == "true") return new EdNode { Type = EdNode.TypeBool, Bool = true };
            if (tok == "false") return new EdNode { Type = EdNode.TypeBool, Bool = false };
            double v;
            // Invariant culture makes "0.5" parse the same on every locale, and NumberStyles.Float
            // also accepts a sign and an exponent.
            if (tok.Length > 0 && double.TryParse(tok, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return new EdNode { Type = EdNode.TypeNumber, Num = v };
            // Any other token becomes a default node.
            return new EdNode();
        }

        private static EdNode ParseDictBody(byte[] d, ref int pos, int depth, bool closed)
        {
            EdNode dict = new EdNode { Type = EdNode.TypeDict, Dict = new Dictionary<string, EdNode>() };
            while (true)
            {
                SkipSpace(d, ref pos);
                if (pos >= d.Length) break;
                // Only a bracketed dictionary stops at >>; the top-level body reads to the end of
                // the data.
                if (closed && d[pos] == '>' && pos + 1 < d.Length && d[pos + 1] == '>') { pos += 2; break; }
                if (d[pos] != '/')
                {
                    // Bytes that start no key are passed over.
                    pos++;
                    continue;
                }
                pos++;
                string key = ReadToken(d, ref pos);
                EdNode value = ParseValue(d, ref pos, depth + 1);
                // A repeated key keeps its last value.
                dict.Dict[key] = value;
            }
            return dict;
        }

        private static bool IsDelimiter(byte b)
        {
            // Whitespace, NUL and the bracket, slash and parenthesis bytes end a token.
            return b == ' ' || b == '\t' || b == '\r' || b == '\n' || b == 0 || b == '/' || b == '[' || b == ']'
                || b == '(' || b == ')' || b == '<' || b == '>';
        }

        private static string ReadToken(byte[] d, ref int pos)
        {
            int start = pos;
            while (pos < d.Length && !IsDelimiter(d[pos])) pos++;
            // Tokens are decoded as UTF-8.
            return Encoding.UTF8.GetString(d, start, pos - start);
        }

        private static void SkipSpace(byte[] d, ref int pos)
        {
            while (pos < d.Length && (d[pos] == ' ' || d[pos] == '\t' || d[pos] == '\r' || d[pos] == '\n' || d[pos] == 0)) pos++;
        }

        /// <summary>读到未转义的 ')' 为止，按 UTF-16BE（有 BOM）或单字节解码。</summary>
        private static string ReadString(byte[] d, ref int pos)
        {
            List<byte> bytes = new List<byte>();
            while (pos < d.Length)
            {
                byte b = d[pos++];
                if (b == '\\' && pos < d.Length)
                {
                    // PS escapes '(', ')' and '\\' with a backslash; the byte after it is kept as is.
                    bytes.Add(d[pos++]);
                    continue;
                }
                // An unescaped ')' byte ends the string, even inside UTF-16 data.
                if (b == ')') break;
                bytes.Add(b);
            }
            byte[] arr = bytes.ToArray();
            // After the FE FF mark the rest is UTF-16BE, cut to an even length: 9 bytes leave 7
            // after the mark, and 6 are decoded.
            if (arr.Length >= 2 && arr[0] == 0xFE && arr[1] == 0xFF)
                return Encoding.BigEndianUnicode.GetString(arr, 2, (arr.Length - 2) & ~1);
            // Otherwise each byte becomes the char with the same code, 0–255.
            char[] chars = new char[arr.Length];
            for (int i = 0; i < arr.Length; i++) chars[i] = (char)arr[i];
            return new string(chars);
        }
    }
}

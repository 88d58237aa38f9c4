// Stands in for the way the silverPDF port found fonts (no registry serves it): a PDFsharp font resolver that takes
// each face's font file from the function it is handed (the program's font pool), for GlobalFontSettings.FontResolver.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Fonts;

namespace FJ.Common.PdfSharpExtend
{
    public class FontPoolFontResolver : IFontResolver
    {
        readonly Func<string, byte[]> getFont;

        /// <param name="getFont">The font file of a family name, or null when the pool has none.</param>
        public FontPoolFontResolver(Func<string, byte[]> getFont)
        {
            this.getFont = getFont;
        }

        /// <summary>The family's own file; bold and italic are simulated from it.</summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var data = getFont(familyName);
            if (data == null || data.Length == 0)
                return null;
            return new FontResolverInfo(familyName, isBold, isItalic);
        }

        /// <summary>The face's file; of a font collection (.ttc), which PDFsharp does not read, its first font.</summary>
        public byte[] GetFont(string faceName)
        {
            var data = getFont(faceName);
            return data != null && data.Length > 12 && data[0] == 't' && data[1] == 't' && data[2] == 'c' && data[3] == 'f'
                ? FirstFontOfCollection(data) : data;
        }

        /// <summary>A TrueType file of the collection's first font: its table directory, then its tables, each padded to 4 bytes.</summary>
        static byte[] FirstFontOfCollection(byte[] ttc)
        {
            int font = ReadInt(ttc, 12);
            int tables = (ttc[font + 4] << 8) | ttc[font + 5];
            int header = 12 + 16 * tables;
            var output = new MemoryStream();
            output.Write(ttc, font, header);
            var result = new List<byte[]>();
            int offset = header;
            for (int i = 0; i < tables; i++)
            {
                int record = font + 12 + 16 * i;
                int start = ReadInt(ttc, record + 8), length = ReadInt(ttc, record + 12);
                var table = new byte[(length + 3) & ~3];
                Array.Copy(ttc, start, table, 0, length);
                result.Add(table);
                WriteInt(output, 12 + 16 * i + 8, offset);
                offset += table.Length;
            }
            foreach (var table in result)
                output.Write(table, 0, table.Length);
            return output.ToArray();
        }

        static int ReadInt(byte[] b, int i)
        {
            return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        }

        static void WriteInt(MemoryStream s, int position, int value)
        {
            var end = s.Position;
            s.Position = position;
            s.WriteByte((byte)(value >> 24)); s.WriteByte((byte)(value >> 16)); s.WriteByte((byte)(value >> 8)); s.WriteByte((byte)value);
            s.Position = end;
        }
    }
}

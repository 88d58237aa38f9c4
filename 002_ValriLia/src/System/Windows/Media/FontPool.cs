namespace System.Windows.Media
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The fonts that PDF export and the text-to-path code draw with, by family name: the
    /// bundled ones and the user's downloaded fonts are registered before an export and cleared
    /// after it. The font data is copied at registration, so the stream handed in may be closed
    /// afterwards; each lookup gives a new stream over that data.
    /// </summary>
    public static class FontPool
    {
        static readonly Dictionary<string, byte[]> fonts = new Dictionary<string, byte[]>();
        static readonly object gate = new object();

        /// <summary>Registers the font under each of the names (a later one replaces an earlier).</summary>
        public static void Register(Stream fontStream, string[] familyNames)
        {
            if (fontStream == null || familyNames == null)
            {
                return;
            }
            byte[] data = ReadAll(fontStream);
            lock (gate)
            {
                foreach (string name in familyNames)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        fonts[name] = data;
                    }
                }
            }
        }

        public static void Register(Stream fontStream, string familyName)
        {
            Register(fontStream, new string[] { familyName });
        }

        /// <summary>
        /// The font of the family, matched by its exact name and then regardless of case; null
        /// when none is registered.
        /// </summary>
        public static Stream GetFontStream(string familyName)
        {
            if (familyName == null)
            {
                return null;
            }
            lock (gate)
            {
                byte[] data;
                if (!fonts.TryGetValue(familyName, out data))
                {
                    foreach (KeyValuePair<string, byte[]> font in fonts)
                    {
                        if (string.Equals(font.Key, familyName, StringComparison.OrdinalIgnoreCase))
                        {
                            data = font.Value;
                            break;
                        }
                    }
                }
                return data == null ? null : new MemoryStream(data, false);
            }
        }

        /// <summary>The font registered under exactly this name, or null.</summary>
        public static Stream GetFontStream1(string familyName)
        {
            if (familyName == null)
            {
                return null;
            }
            lock (gate)
            {
                byte[] data;
                return fonts.TryGetValue(familyName, out data) ? new MemoryStream(data, false) : null;
            }
        }

        /// <summary>Forgets every registered font.</summary>
        public static void Clear()
        {
            lock (gate)
            {
                fonts.Clear();
            }
        }

        static byte[] ReadAll(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}

// Part of the stand-in for the site's servers: JSON as DataContractJsonSerializer writes it, held in its XML mapping
// (an object is <name type="object">, an array's members are <item>, a value's kind is in its "type" attribute).
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace ValriLia.Server
{
    static class Json
    {
        public static XElement Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) text = "{}";
            XElement root;
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(text), XmlDictionaryReaderQuotas.Max))
                root = XElement.Load(reader);
            // A null is read with an empty text, which the writer refuses: it is written back as it came.
            foreach (var e in root.DescendantsAndSelf().Where(e => (string)e.Attribute("type") == "null")) e.RemoveNodes();
            return root;
        }

        public static string Write(XElement root)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(ms, Encoding.UTF8, false))
                    new XElement(root) { Name = "root" }.WriteTo(writer);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static XElement Object(string name, params object[] content) { return new XElement(name, new XAttribute("type", "object"), content); }
        public static XElement Array(string name, params object[] content) { return new XElement(name, new XAttribute("type", "array"), content); }
        public static XElement Number(string name, long value) { return new XElement(name, new XAttribute("type", "number"), value); }
        public static XElement Bool(string name, bool value) { return new XElement(name, new XAttribute("type", "boolean"), value ? "true" : "false"); }
        public static XElement Str(string name, string value)
        {
            return value == null ? new XElement(name, new XAttribute("type", "null")) : new XElement(name, new XAttribute("type", "string"), value);
        }

        /// <summary>A member's text; null when absent or null.</summary>
        public static string Get(XElement obj, string name)
        {
            var e = obj == null ? null : obj.Element(name);
            if (e == null || (string)e.Attribute("type") == "null") return null;
            return e.Value;
        }

        public static int? GetInt(XElement obj, string name)
        {
            int i;
            return int.TryParse(Get(obj, name), out i) ? i : (int?)null;
        }

        public static void Set(XElement obj, XElement member)
        {
            var old = obj.Element(member.Name);
            if (old != null) old.ReplaceWith(member); else obj.Add(member);
        }

        /// <summary>A DateTime as DataContractJsonSerializer writes it.</summary>
        public static string Date(DateTime time)
        {
            return "/Date(" + (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + ")/";
        }

        public static DateTime ReadDate(string text)
        {
            if (string.IsNullOrEmpty(text)) return DateTime.MinValue;
            var m = System.Text.RegularExpressions.Regex.Match(text, @"Date\((-?\d+)");
            long ms;
            if (!m.Success || !long.TryParse(m.Groups[1].Value, out ms)) return DateTime.MinValue;
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms);
        }
    }
}

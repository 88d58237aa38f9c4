// Stands in for the site's .ashx handlers (GetProduct, GetResource, GetResourceThumb, GetKeywords, GetDesigner,
// CheckVersion8 ...) and for the files of the code's fixed hosts, which can't be had: it serves the files of its data
// folder (files/<Type>/<ID> for Get<Type>.ashx, keywords.txt, designer.txt, update.txt, hosts/<host>/<path>), a
// product's design file, mold/<FileID>, from the Data of the FileData submitted with the product, and an uploaded
// resource from its ResourceObject: the packed resource (Datas) at rd/<ID> and Get<Type>.ashx, its icon (ICO) at r/<ID>
// and GetResourceThumb.ashx.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ValriLia.Server
{
    class Handlers
    {
        readonly string dataFolder;
        readonly Users users;
        readonly EntityStore store;

        public Handlers(string dataFolder, Users users) { this.dataFolder = dataFolder; this.users = users; store = new EntityStore(dataFolder); }

        public void Answer(Uri url, HttpListenerRequest request, string body, HttpListenerResponse response)
        {
            string name = url.Segments.Last();
            var query = ParseQuery(url.Query);
            if (name.Equals("CheckVersion8.ashx", StringComparison.OrdinalIgnoreCase))
            {
                // The server's clock, then "|" and the news of a newer version when update.txt holds one.
                string update = Read("update.txt");
                Text(response, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (string.IsNullOrEmpty(update) ? "" : "|" + update.Trim()));
            }
            else if (name.Equals("GetKeywords.ashx", StringComparison.OrdinalIgnoreCase))
                Text(response, Read("keywords.txt") ?? "");
            else if (name.Equals("GetDesigner.ashx", StringComparison.OrdinalIgnoreCase))
                File(response, Path.Combine(dataFolder, "designer.txt"));
            else if (name.StartsWith("Get", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".ashx", StringComparison.OrdinalIgnoreCase))
            {
                string type = name.Substring(3, name.Length - 8);
                string id = query["ID"] ?? query["filename"];
                byte[] kept = id == null ? null : Kept("ResourceObject", "ID", id, type == "ResourceThumb" ? "ICO" : "Datas");
                if (kept != null)
                    LocalServer.Send(response, 200, "application/octet-stream", kept);
                else
                    File(response, id == null ? null : Path.Combine(dataFolder, "files", type, Path.GetFileName(id)));
            }
            else
            {
                var parts = url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string folder = parts.Length == 2 ? parts[0].ToLowerInvariant() : null;
                byte[] kept = folder == "mold" ? Kept("FileData", "FileID", name, "Data") : folder == "rd" ? Kept("ResourceObject", "ID", name, "Datas")
                    : folder == "r" ? Kept("ResourceObject", "ID", name, "ICO") : null;
                if (kept != null)
                    LocalServer.Send(response, 200, "application/octet-stream", kept);
                else
                    File(response, Path.Combine(dataFolder, "hosts", url.Host, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar)));
            }
        }

        /// <summary>The bytes of a kept entity's member (a byte array as the client writes it), the entity found by its key; null when none is kept.</summary>
        byte[] Kept(string type, string key, string id, string member)
        {
            var file = store.All(type).FirstOrDefault(f => string.Equals(Json.Get(f, key), id, StringComparison.OrdinalIgnoreCase));
            var data = file == null ? null : file.Element(member);
            return data == null || (string)data.Attribute("type") != "array" ? null : data.Elements().Select(b => byte.Parse(b.Value)).ToArray();
        }

        static System.Collections.Specialized.NameValueCollection ParseQuery(string query)
        {
            var values = new System.Collections.Specialized.NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                values[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return values;
        }

        string Read(string file)
        {
            string path = Path.Combine(dataFolder, file);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
        }

        static void Text(HttpListenerResponse response, string text)
        {
            LocalServer.Send(response, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        void File(HttpListenerResponse response, string path)
        {
            string full = path == null ? null : Path.GetFullPath(path);
            if (full == null || !full.StartsWith(dataFolder, StringComparison.Ordinal) || !System.IO.File.Exists(full))
                LocalServer.Send(response, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found"));
            else
                LocalServer.Send(response, 200, "application/octet-stream", System.IO.File.ReadAllBytes(full));
        }
    }
}

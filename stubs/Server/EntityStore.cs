// Part of the stand-in for the site's servers: the database behind the RIA domain services, kept as one JSON file
// per entity type (<data folder>/entities/<Type>.json, an array of the entities as the client writes them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ValriLia.Server
{
    class EntityStore
    {
        readonly string folder;

        public EntityStore(string dataFolder)
        {
            folder = Path.Combine(dataFolder, "entities");
            Directory.CreateDirectory(folder);
        }

        /// <summary>The key members of each entity type (as their [Key] attributes say); "ID" for the others.</summary>
        public static string[] Keys(string type)
        {
            switch (type)
            {
                case "Favarite": return new[] { "ID", "UserName" };
                case "UserFavarite": return new[] { "ResourceId", "UserName" };
                case "PulseTranHistory": return new[] { "TransId" };
                case "UserEXT": return new[] { "UserID" };
                case "FileData": return new[] { "FileID" };
                case "ProductHistory": return new[] { "HistoryID" };
                case "Category": case "BusinessCategory": return new[] { "CategoryID" };
                case "ProductClass": case "BusinessClass": return new[] { "ProductClassID" };
                case "ResourceBclass": return new[] { "BclassID" };
                case "ResourceSclass": return new[] { "SclassID" };
                case "ResourceGroup": return new[] { "GroupID" };
                case "Tag": return new[] { "TagID" };
                case "WikeMission": return new[] { "MissionID" };
                case "TagProduct": return new[] { "ID", "TagID" };
                default: return new[] { "ID" };
            }
        }

        string FileOf(string type)
        {
            if (type.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || type.Contains("..")) throw new ArgumentException("Bad entity type " + type);
            return Path.Combine(folder, type + ".json");
        }

        public List<XElement> All(string type)
        {
            string file = FileOf(type);
            if (!File.Exists(file)) return new List<XElement>();
            return Json.Parse(File.ReadAllText(file)).Elements("item").ToList();
        }

        public void Save(string type, IEnumerable<XElement> items)
        {
            File.WriteAllText(FileOf(type), Json.Write(Json.Array("root", items.Select(i => new XElement(i) { Name = "item" }))));
        }

        static bool SameKey(string type, XElement a, XElement b)
        {
            return Keys(type).All(k => Json.Get(a, k) == Json.Get(b, k));
        }

        /// <summary>Applies one change set entry and returns the entity as stored (with its new key after an insert).</summary>
        public XElement Apply(string type, string operation, XElement entity, XElement original)
        {
            var items = All(type);
            var stored = new XElement(entity) { Name = "Entity" };
            if (operation == "Insert")
            {
                foreach (var key in Keys(type)) NewKey(items, key, stored);
                if (items.Any(i => SameKey(type, i, stored))) throw new InvalidOperationException("A " + type + " with that key already exists.");
                items.Add(stored);
            }
            else
            {
                var match = original ?? entity;
                int index = items.FindIndex(i => SameKey(type, i, match));
                if (index < 0) throw new InvalidOperationException("The " + type + " to " + operation.ToLowerInvariant() + " was not found.");
                if (operation == "Delete") items.RemoveAt(index); else items[index] = stored;
            }
            Save(type, items);
            return stored;
        }

        /// <summary>Gives a new entity its key when the client left it at its default: the next number, or a new Guid.</summary>
        static void NewKey(List<XElement> items, string key, XElement entity)
        {
            var e = entity.Element(key);
            if (e == null || (string)e.Attribute("type") == "boolean") return;
            string value = Json.Get(entity, key);
            if ((string)e.Attribute("type") == "number")
            {
                if (value != "0") return;
                long max = items.Select(i => { long n; return long.TryParse(Json.Get(i, key), out n) ? n : 0; }).DefaultIfEmpty(0).Max();
                Json.Set(entity, Json.Number(key, max + 1));
            }
            else if (string.IsNullOrEmpty(value) || value == Guid.Empty.ToString())
                Json.Set(entity, Json.Str(key, Guid.NewGuid().ToString()));
        }
    }
}

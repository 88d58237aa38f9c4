// Stands in for Silverlight 5's System.IO.IsolatedStorage.IsolatedStorageSettings: the values are kept in a file under the user's folder.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        static IsolatedStorageSettings application, site;
        readonly string file;
        Dictionary<string, object> values = new Dictionary<string, object>();

        IsolatedStorageSettings(string name)
        {
            file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Silverlight", name + ".settings");
            try
            {
                if (File.Exists(file))
                    using (var s = File.OpenRead(file)) values = (Dictionary<string, object>)Serializer().ReadObject(s);
            }
            catch (SerializationException) { }
        }

        /// <summary>
        /// Both settings are files in the same per-user folder, so SiteSettings is shared by every
        /// site and ApplicationSettings by every application, unlike Silverlight, which keeps them
        /// in isolated storage per site and per application.
        /// </summary>
        public static IsolatedStorageSettings ApplicationSettings { get { return application ?? (application = new IsolatedStorageSettings("application")); } }
        public static IsolatedStorageSettings SiteSettings { get { return site ?? (site = new IsolatedStorageSettings("site")); } }

        static DataContractSerializer Serializer()
        {
            return new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(string[]), typeof(List<string>), typeof(DateTime), typeof(Guid) });
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var s = File.Create(file)) Serializer().WriteObject(s, values);
        }

        public object this[string key] { get { return values[key]; } set { values[key] = value; } }
        public ICollection<string> Keys { get { return values.Keys; } }
        public ICollection<object> Values { get { return values.Values; } }
        public int Count { get { return values.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(string key, object value) { values.Add(key, value); }
        public bool Contains(string key) { return values.ContainsKey(key); }
        public bool ContainsKey(string key) { return values.ContainsKey(key); }
        public bool Remove(string key) { return values.Remove(key); }
        public void Clear() { values.Clear(); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object v;
            if (values.TryGetValue(key, out v) && v is T) { value = (T)v; return true; }
            value = default(T);
            return false;
        }

        bool IDictionary<string, object>.TryGetValue(string key, out object value) { return values.TryGetValue(key, out value); }
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) { values.Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) { return ((ICollection<KeyValuePair<string, object>>)values).Contains(item); }
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) { ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, index); }
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) { return ((ICollection<KeyValuePair<string, object>>)values).Remove(item); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }
}

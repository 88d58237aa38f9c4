// Stands in for Silverlight 5's System.Windows ResourceDictionary, Style, Setter, FrameworkTemplate and DataTemplate.
// Styles are kept as objects (Control applies the default style of its DefaultStyleKey); a DataTemplate is applied by
// ContentControl and ContentPresenter: the one they are given, else the implicit one for the content's type (no registry
// serves Silverlight).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows
{
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        List<ResourceDictionary> merged;

        public Uri Source { get; set; }
        public IList<ResourceDictionary> MergedDictionaries { get { return merged ?? (merged = new List<ResourceDictionary>()); } }

        /// <summary>The value under key here or in the merged dictionaries (the last merged first); null if none.</summary>
        public object this[object key]
        {
            get
            {
                object v;
                if (items.TryGetValue(key, out v)) return v;
                if (merged != null)
                    for (int i = merged.Count - 1; i >= 0; i--)
                        if (merged[i].Contains(key)) return merged[i][key];
                return null;
            }
            set { items[key] = value; }
        }

        public void Add(object key, object value) { items.Add(key, value); }
        public bool Contains(object key) { return items.ContainsKey(key) || (merged != null && merged.Any(m => m.Contains(key))); }
        public bool ContainsKey(object key) { return Contains(key); }
        public bool Remove(object key) { return items.Remove(key); }
        public void Clear() { items.Clear(); }
        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public ICollection<object> Keys { get { return items.Keys; } }
        public ICollection<object> Values { get { return items.Values; } }
        public bool TryGetValue(object key, out object value) { value = this[key]; return Contains(key); }

        void ICollection<KeyValuePair<object, object>>.Add(KeyValuePair<object, object> item) { Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<object, object>>.Contains(KeyValuePair<object, object> item) { return ((ICollection<KeyValuePair<object, object>>)items).Contains(item); }
        void ICollection<KeyValuePair<object, object>>.CopyTo(KeyValuePair<object, object>[] array, int index) { ((ICollection<KeyValuePair<object, object>>)items).CopyTo(array, index); }
        bool ICollection<KeyValuePair<object, object>>.Remove(KeyValuePair<object, object> item) { return ((ICollection<KeyValuePair<object, object>>)items).Remove(item); }
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        IDictionaryEnumerator IDictionary.GetEnumerator() { return items.GetEnumerator(); }
        void IDictionary.Remove(object key) { items.Remove(key); }
        bool IDictionary.IsFixedSize { get { return false; } }
        ICollection IDictionary.Keys { get { return items.Keys; } }
        ICollection IDictionary.Values { get { return items.Values; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return items; } }
    }

    public abstract class SetterBase : DependencyObject { }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : PresentationFrameworkCollection<SetterBase> { }

    public sealed class Style : DependencyObject
    {
        readonly SetterBaseCollection setters = new SetterBaseCollection();
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get { return setters; } }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>Builds the template's tree (the XAML reader sets it when it reads a template).</summary>
        internal Func<DependencyObject> Factory { get; set; }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DataTemplate() { }

        /// <summary>The type of data the template shows; one without x:Key is stored in the resources under this type.</summary>
        public object DataType { get; set; }

        /// <summary>A new copy of the template's content; null for a template with none.</summary>
        public DependencyObject LoadContent() { return Factory == null ? null : Factory(); }

        /// <summary>The implicit template for the content's type (or a base type): in the resources of the element and
        /// its parents, then in Application.Resources; null if none.</summary>
        internal static DataTemplate ImplicitFor(FrameworkElement element, object content)
        {
            if (content == null) return null;
            for (Type t = content.GetType(); t != null; t = t.BaseType)
            {
                for (var e = element; e != null; e = e.Parent as FrameworkElement)
                {
                    var found = e.HasResources ? e.Resources[t] as DataTemplate : null;
                    if (found != null) return found;
                }
                var app = Application.Current;
                var fromApp = app == null || app.Resources == null ? null : app.Resources[t] as DataTemplate;
                if (fromApp != null) return fromApp;
            }
            return null;
        }
    }
}

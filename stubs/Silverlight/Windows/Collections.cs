// Stands in for Silverlight 5's System.Windows.PresentationFrameworkCollection<T> (no registry serves Silverlight).
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    public abstract class PresentationFrameworkCollection<T> : DependencyObject, IList<T>, IList
    {
        readonly List<T> items = new List<T>();

        /// <summary>Called before an item joins (it may throw) and after one left.</summary>
        internal virtual void OnAdding(T item) { }
        internal virtual void OnAdded(T item) { }
        internal virtual void OnRemoved(T item) { }

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public T this[int index]
        {
            get { return items[index]; }
            set { T old = items[index]; OnAdding(value); items[index] = value; OnRemoved(old); OnAdded(value); }
        }
        public void Add(T value) { OnAdding(value); items.Add(value); OnAdded(value); }
        public void Insert(int index, T value) { OnAdding(value); items.Insert(index, value); OnAdded(value); }
        public bool Remove(T value)
        {
            int i = items.IndexOf(value);
            if (i < 0) return false;
            RemoveAt(i);
            return true;
        }
        public void RemoveAt(int index) { T old = items[index]; items.RemoveAt(index); OnRemoved(old); }
        public void Clear()
        {
            var old = items.ToArray();
            items.Clear();
            foreach (var o in old) OnRemoved(o);
        }
        public bool Contains(T value) { return items.Contains(value); }
        public int IndexOf(T value) { return items.IndexOf(value); }
        public void CopyTo(T[] array, int index) { items.CopyTo(array, index); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        object IList.this[int index] { get { return items[index]; } set { this[index] = (T)value; } }
        int IList.Add(object value) { Add((T)value); return items.Count - 1; }
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        bool IList.IsFixedSize { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return items; } }
    }
}

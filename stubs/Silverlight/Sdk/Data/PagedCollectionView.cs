// Stands in for the Silverlight SDK's PagedCollectionView (System.Windows.Data.dll): a filtered, paged view of a collection.
// Enumerating it gives the items of the current page that pass the Filter.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace System.Windows.Data
{
    public sealed class PagedCollectionView : IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged
    {
        readonly IEnumerable source;
        Predicate<object> filter;
        int pageSize, pageIndex;

        public PagedCollectionView(IEnumerable source)
        {
            if (source == null) throw new ArgumentNullException("source");
            this.source = source;
            var notify = source as INotifyCollectionChanged;
            if (notify != null) notify.CollectionChanged += (s, e) => Refresh();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<EventArgs> PageChanged;

        public IEnumerable SourceCollection { get { return source; } }
        public bool CanFilter { get { return true; } }

        public Predicate<object> Filter
        {
            get { return filter; }
            set { filter = value; Refresh(); }
        }

        /// <summary>0 shows every item on one page.</summary>
        public int PageSize
        {
            get { return pageSize; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                pageSize = value;
                pageIndex = 0;
                Refresh();
            }
        }

        public int PageIndex { get { return pageIndex; } }
        public int PageCount { get { return pageSize <= 0 ? 1 : Math.Max(1, (ItemCount + pageSize - 1) / pageSize); } }

        /// <summary>The items that pass the filter, on all pages.</summary>
        public int ItemCount { get { return Filtered().Count(); } }
        public int TotalItemCount { get { return ItemCount; } }
        /// <summary>The items on the current page.</summary>
        public int Count { get { return Page().Count(); } }
        public bool IsEmpty { get { return Count == 0; } }
        /// <summary>
        /// CurrentItem here is always the first item of the current page, or null when that page is
        /// empty. The Silverlight class instead keeps its own current position, which MoveCurrentTo
        /// and the other MoveCurrent methods change.
        /// </summary>
        public object CurrentItem { get { return Page().FirstOrDefault(); } }

        /// <summary>
        /// Only PageChanged is raised here. The Silverlight class first raises the cancelable
        /// PageChanging, so in this stub no handler can stop the move.
        /// </summary>
        public bool MoveToPage(int index)
        {
            if (index < 0 || index >= PageCount) return false;
            pageIndex = index;
            Refresh();
            var h = PageChanged;
            if (h != null) h(this, EventArgs.Empty);
            return true;
        }

        public bool MoveToFirstPage() { return MoveToPage(0); }
        public bool MoveToLastPage() { return MoveToPage(PageCount - 1); }
        public bool MoveToNextPage() { return MoveToPage(pageIndex + 1); }
        public bool MoveToPreviousPage() { return MoveToPage(pageIndex - 1); }

        public bool Contains(object item) { return Page().Contains(item); }
        public int IndexOf(object item) { return Page().ToList().IndexOf(item); }
        public object GetItemAt(int index) { return Page().ElementAt(index); }

        public void Refresh()
        {
            if (pageIndex >= PageCount) pageIndex = PageCount - 1;
            var h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            var p = PropertyChanged;
            if (p != null)
                foreach (var name in new[] { "Count", "ItemCount", "TotalItemCount", "PageIndex", "PageCount", "PageSize" })
                    p(this, new PropertyChangedEventArgs(name));
        }

        IEnumerable<object> Filtered() { return source.Cast<object>().Where(o => filter == null || filter(o)); }

        IEnumerable<object> Page()
        {
            var all = Filtered();
            return pageSize <= 0 ? all : all.Skip(pageIndex * pageSize).Take(pageSize);
        }

        public IEnumerator GetEnumerator() { return Page().ToList().GetEnumerator(); }
    }
}

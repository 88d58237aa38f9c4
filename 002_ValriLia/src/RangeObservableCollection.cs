/*
 * Collects several adds or removes into one change notification. The bulk methods raise a flag
 * that makes the overridden OnCollectionChanged drop each per-item event, then send one Reset once
 * the flag is cleared. Every notification that gets through also calls
 * MainPage.viewModel.UpdateCommand when a view model exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ValriLia
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotifications = false;

        public RangeObservableCollection() : base() { }

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // While this is true, the Add calls below still change the list, but their events are
            // dropped.
            _suppressNotifications = true;

            foreach (T item in list)
            {
                Add(item);
            }
            // The flag is cleared before the Reset is raised, or the override would drop that too.
            // The Reset is skipped when Helps.Count reports no items.
            _suppressNotifications = false;
            if (Helps.Count(list) > 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Remove(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            _suppressNotifications = true;

            foreach (T item in list)
            {
                Remove(item);
            }
            _suppressNotifications = false;
            if (Helps.Count(list) > 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotifications)
            {
                base.OnCollectionChanged(e);
                if (MainPage.viewModel != null)
                    MainPage.viewModel.UpdateCommand();
            }
        }
    }

}

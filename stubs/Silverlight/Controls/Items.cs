// Stands in for Silverlight 5's System.Windows.Controls item controls: ItemsControl, ItemCollection, Selector, ListBox,
// ListBoxItem, ComboBox, ComboBoxItem, SelectionChangedEventArgs. Items that are elements are its children; ItemsSource
// fills Items and follows its changes (no registry serves Silverlight).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public enum SelectionMode { Single, Multiple, Extended }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public sealed class ItemCollection : PresentationFrameworkCollection<object>
    {
        readonly ItemsControl owner;
        internal bool FromSource;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }

        internal override void OnAdding(object item)
        {
            if (owner.ItemsSource != null && !FromSource) throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            var e = item as UIElement;
            if (e != null && e.VisualParent != null) throw new InvalidOperationException("Element is already the child of another element.");
        }

        internal override void OnAdded(object item) { owner.Generator.Add(item); owner.OnItemAdded(item); }

        internal override void OnRemoved(object item) { owner.Generator.Remove(item); }
    }

    /// <summary>Each item's container: the item itself when it is its own container (an element of the container's type),
    /// else a new container (ContentPresenter, ListBoxItem, ComboBoxItem) showing the item through ItemTemplate.</summary>
    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;
        readonly List<KeyValuePair<object, DependencyObject>> map = new List<KeyValuePair<object, DependencyObject>>();

        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        internal IEnumerable<UIElement> Containers { get { return map.Select(p => p.Value).OfType<UIElement>(); } }

        internal void Add(object item)
        {
            DependencyObject c = owner.IsItemItsOwnContainer(item) ? (DependencyObject)item : owner.GetContainerForItem();
            map.Add(new KeyValuePair<object, DependencyObject>(item, c));
            if (c != item) owner.PrepareContainerForItem(c, item);
            owner.AttachChild(c as UIElement);
        }

        internal void Remove(object item)
        {
            int i = map.FindIndex(p => Equals(p.Key, item));
            if (i < 0) return;
            var c = map[i].Value;
            map.RemoveAt(i);
            owner.DetachChild(c as UIElement);
        }

        public DependencyObject ContainerFromItem(object item)
        {
            foreach (var p in map) if (Equals(p.Key, item)) return p.Value;
            return null;
        }

        public object ItemFromContainer(DependencyObject container)
        {
            foreach (var p in map) if (p.Value == container) return p.Key;
            return DependencyProperty.UnsetValue;
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < owner.Items.Count ? ContainerFromItem(owner.Items[index]) : null;
        }

        public int IndexFromContainer(DependencyObject container)
        {
            object item = ItemFromContainer(container);
            return item == DependencyProperty.UnsetValue ? -1 : owner.Items.IndexOf(item);
        }
    }

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ItemsControl), null);

        readonly ItemCollection items;
        readonly ItemContainerGenerator generator;

        public ItemsControl() { items = new ItemCollection(this); generator = new ItemContainerGenerator(this); }

        public ItemCollection Items { get { return items; } }
        public ItemContainerGenerator ItemContainerGenerator { get { return generator; } }
        internal ItemContainerGenerator Generator { get { return generator; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }
        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }
        public Style ItemContainerStyle { get { return (Style)GetValue(ItemContainerStyleProperty); } set { SetValue(ItemContainerStyleProperty, value); } }

        /// <summary>
        /// Item containers are listed as this control's own visual children, and ItemsPanel is
        /// never used. Silverlight instead places them in the panel built from ItemsPanel inside
        /// the control's template.
        /// </summary>
        internal override IEnumerable<UIElement> VisualChildren { get { return base.VisualChildren.Concat(generator.Containers); } }

        internal virtual void OnItemAdded(object item) { }

        internal bool IsItemItsOwnContainer(object item) { return IsItemItsOwnContainerOverride(item); }
        internal DependencyObject GetContainerForItem() { return GetContainerForItemOverride(); }
        internal void PrepareContainerForItem(DependencyObject element, object item) { PrepareContainerForItemOverride(element, item); }

        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }
        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }

        /// <summary>The container shows the item through ItemTemplate, with the item as its DataContext.</summary>
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // DisplayMemberPath and ItemContainerStyle are never read, so a container shows the
            // whole item through ItemTemplate alone and gets no style. Silverlight shows the named
            // member and applies the style.
            var fe = element as FrameworkElement;
            if (fe != null && !(item is UIElement)) fe.DataContext = item;
            var cc = element as ContentControl;
            if (cc != null) { cc.ContentTemplate = ItemTemplate; cc.Content = item; }
            var cp = element as ContentPresenter;
            if (cp != null) { cp.ContentTemplate = ItemTemplate; cp.Content = item; }
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ItemsControl)d;
            var oldN = e.OldValue as INotifyCollectionChanged;
            if (oldN != null) oldN.CollectionChanged -= c.SourceCollectionChanged;
            var newN = e.NewValue as INotifyCollectionChanged;
            if (newN != null) newN.CollectionChanged += c.SourceCollectionChanged;
            c.ReloadFromSource();
        }

        /// <summary>Items follow the source: added and removed items one by one, any other change by reading it again.</summary>
        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
            {
                items.FromSource = true;
                try { for (int i = 0; i < e.NewItems.Count; i++) items.Insert(e.NewStartingIndex + i, e.NewItems[i]); }
                finally { items.FromSource = false; }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
            {
                for (int i = 0; i < e.OldItems.Count; i++) items.RemoveAt(e.OldStartingIndex);
            }
            else { ReloadFromSource(); return; }
            OnItemsChanged(e);
        }

        void ReloadFromSource()
        {
            items.FromSource = true;
            try
            {
                items.Clear();
                if (ItemsSource != null)
                    foreach (var o in ItemsSource) items.Add(o);
            }
            finally { items.FromSource = false; }
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(Selector), new PropertyMetadata(null, OnSelectedValueChanged));
        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(Selector), new PropertyMetadata(""));

        bool syncing;
        int pendingIndex = -1;

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public object SelectedValue { get { return GetValue(SelectedValueProperty); } set { SetValue(SelectedValueProperty, value); } }
        public string SelectedValuePath { get { return (string)GetValue(SelectedValuePathProperty); } set { SetValue(SelectedValuePathProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (Selector)d;
            if (s.syncing) return;
            int i = (int)e.NewValue;
            if (i >= s.Items.Count)
            {
                // set before its items (XAML sets attributes before the children): applied once the item is there
                s.pendingIndex = i;
                s.syncing = true;
                s.SelectedIndex = (int)e.OldValue;
                s.syncing = false;
                return;
            }
            s.pendingIndex = -1;
            s.Select(i >= 0 && i < s.Items.Count ? s.Items[i] : null, e.OldValue is int && (int)e.OldValue >= 0 && (int)e.OldValue < s.Items.Count ? s.Items[(int)e.OldValue] : null);
        }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (Selector)d;
            if (s.syncing) return;
            s.Select(s.Items.Contains(e.NewValue) ? e.NewValue : null, e.OldValue);
        }

        /// <summary>Selects the item whose value (SelectedValuePath) is the one set; with none such the value waits for the items.</summary>
        static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (Selector)d;
            if (s.syncing) return;
            s.SelectByValue();
        }

        void SelectByValue()
        {
            if (SelectedValue == null) { if (SelectedItem != null) SelectedItem = null; return; }
            foreach (var item in Items)
                if (Equals(ValueOf(item), SelectedValue)) { if (!Equals(SelectedItem, item)) SelectedItem = item; return; }
        }

        void Select(object item, object old)
        {
            syncing = true;
            try
            {
                SelectedItem = item;
                SelectedIndex = item == null ? -1 : Items.IndexOf(item);
                SelectedValue = item == null ? null : ValueOf(item);
            }
            finally { syncing = false; }
            var oldC = (old == null ? null : ItemContainerGenerator.ContainerFromItem(old)) as ListBoxItem;
            if (oldC != null) oldC.IsSelected = false;
            var newC = (item == null ? null : ItemContainerGenerator.ContainerFromItem(item)) as ListBoxItem;
            if (newC != null) newC.IsSelected = true;
            if (Equals(item, old)) return;
            OnSelectionChanged(new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }) { OriginalSource = this });
        }

        object ValueOf(object item)
        {
            if (string.IsNullOrEmpty(SelectedValuePath)) return item;
            // Only a single property name is looked up, so a dotted path, or a name the item's
            // type lacks, gives null. Silverlight follows SelectedValuePath as a property path.
            var p = item.GetType().GetProperty(SelectedValuePath);
            return p == null ? null : p.GetValue(item, null);
        }

        internal virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var h = SelectionChanged;
            if (h != null) h(this, e);
        }

        internal override void OnItemAdded(object item)
        {
            if (pendingIndex >= 0 && pendingIndex < Items.Count) { int i = pendingIndex; pendingIndex = -1; SelectedIndex = i; }
            else if (SelectedItem == null && SelectedValue != null) SelectByValue();
            var c = ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (c != null && c.IsSelected && !Equals(SelectedItem, item)) SelectedItem = item;
        }

        /// <summary>An item container was selected by the user (or its IsSelected set).</summary>
        internal void ContainerSelected(ListBoxItem container, bool selected)
        {
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue) return;
            if (selected && !Equals(SelectedItem, item)) SelectedItem = item;
            else if (!selected && Equals(SelectedItem, item)) SelectedItem = null;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem != null && !Items.Contains(SelectedItem)) SelectedItem = null;
            else if (SelectedItem == null && SelectedValue != null) SelectByValue();
            else if (SelectedItem != null)
            {
                if (Items.IndexOf(SelectedItem) != SelectedIndex) { syncing = true; SelectedIndex = Items.IndexOf(SelectedItem); syncing = false; }
                var c = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;
                if (c != null) c.IsSelected = true;
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), new PropertyMetadata(false, OnIsSelectedChanged));
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (ListBoxItem)d;
            var owner = item.VisualParent as Selector;
            if (owner != null) owner.ContainerSelected(item, (bool)e.NewValue);
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && IsEnabled) { e.Handled = true; IsSelected = true; }
        }
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListBox), null);
        readonly List<object> selectedItems = new List<object>();

        public SelectionMode SelectionMode { get { return (SelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }
        public IList SelectedItems { get { return selectedItems; } }

        /// <summary>
        /// Every change replaces the one SelectedItem and reports the old item as removed. So in
        /// Multiple or Extended mode too, SelectedItems tracks a single selection (apart from
        /// SelectAll). Silverlight lets a click add to or toggle a multiple selection.
        /// </summary>
        internal override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            foreach (var o in e.RemovedItems) selectedItems.Remove(o);
            if (SelectionMode == SelectionMode.Single) selectedItems.Clear();
            foreach (var o in e.AddedItems) if (!selectedItems.Contains(o)) selectedItems.Add(o);
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Empty: nothing is scrolled, unlike Silverlight, which scrolls the list until the item is
        /// shown.
        /// </summary>
        public void ScrollIntoView(object item) { }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }
        /// <summary>
        /// Only SelectedItems is filled. SelectedItem, the containers' IsSelected and
        /// SelectionChanged are left untouched, whereas Silverlight selects the items and raises
        /// SelectionChanged.
        /// </summary>
        public void SelectAll() { selectedItems.Clear(); selectedItems.AddRange(Items.Cast<object>()); }
    }

    /// <summary>
    /// Selecting by click comes from ListBoxItem and leaves IsDropDownOpen as it was. Silverlight's
    /// ComboBox closes its drop-down when an item is chosen.
    /// </summary>
    public class ComboBoxItem : ListBoxItem { }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox), new PropertyMetadata(false, OnIsDropDownOpenChanged));
        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(ComboBox), new PropertyMetadata(double.PositiveInfinity));

        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }
        public double MaxDropDownHeight { get { return (double)GetValue(MaxDropDownHeightProperty); } set { SetValue(MaxDropDownHeightProperty, value); } }
        public bool IsEditable { get { return false; } }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ComboBoxItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new ComboBoxItem(); }

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        /// <summary>
        /// Only the events are raised; no drop-down list is shown, unlike Silverlight, which opens
        /// a popup holding the items.
        /// </summary>
        static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ComboBox)d;
            var h = (bool)e.NewValue ? c.DropDownOpened : c.DropDownClosed;
            if (h != null) h(c, EventArgs.Empty);
        }
    }
}

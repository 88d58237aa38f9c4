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
            owner.AttachChild(item as UIElement);
        }

        internal override void OnRemoved(object item) { owner.DetachChild(item as UIElement); }
    }

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ItemsControl), null);

        readonly ItemCollection items;

        public ItemsControl() { items = new ItemCollection(this); }

        public ItemCollection Items { get { return items; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }
        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }
        public Style ItemContainerStyle { get { return (Style)GetValue(ItemContainerStyleProperty); } set { SetValue(ItemContainerStyleProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren { get { return base.VisualChildren.Concat(items.OfType<UIElement>()); } }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ItemsControl)d;
            var oldN = e.OldValue as INotifyCollectionChanged;
            if (oldN != null) oldN.CollectionChanged -= c.SourceCollectionChanged;
            var newN = e.NewValue as INotifyCollectionChanged;
            if (newN != null) newN.CollectionChanged += c.SourceCollectionChanged;
            c.ReloadFromSource();
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { ReloadFromSource(); }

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
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(Selector), null);
        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(Selector), new PropertyMetadata(""));

        bool syncing;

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
            s.Select(i >= 0 && i < s.Items.Count ? s.Items[i] : null, e.OldValue is int && (int)e.OldValue >= 0 && (int)e.OldValue < s.Items.Count ? s.Items[(int)e.OldValue] : null);
        }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (Selector)d;
            if (s.syncing) return;
            s.Select(s.Items.Contains(e.NewValue) ? e.NewValue : null, e.OldValue);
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
            var oldC = old as ListBoxItem;
            if (oldC != null) oldC.IsSelected = false;
            var newC = item as ListBoxItem;
            if (newC != null) newC.IsSelected = true;
            if (Equals(item, old)) return;
            OnSelectionChanged(new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }) { OriginalSource = this });
        }

        object ValueOf(object item)
        {
            if (string.IsNullOrEmpty(SelectedValuePath)) return item;
            var p = item.GetType().GetProperty(SelectedValuePath);
            return p == null ? null : p.GetValue(item, null);
        }

        internal virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var h = SelectionChanged;
            if (h != null) h(this, e);
        }

        /// <summary>An item container was selected by the user (or its IsSelected set).</summary>
        internal void ContainerSelected(ListBoxItem item, bool selected)
        {
            if (selected && SelectedItem != item) SelectedItem = item;
            else if (!selected && SelectedItem == item) SelectedItem = null;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem != null && !Items.Contains(SelectedItem)) SelectedItem = null;
            else if (SelectedItem != null && Items.IndexOf(SelectedItem) != SelectedIndex) { syncing = true; SelectedIndex = Items.IndexOf(SelectedItem); syncing = false; }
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

        internal override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            foreach (var o in e.RemovedItems) selectedItems.Remove(o);
            if (SelectionMode == SelectionMode.Single) selectedItems.Clear();
            foreach (var o in e.AddedItems) if (!selectedItems.Contains(o)) selectedItems.Add(o);
            base.OnSelectionChanged(e);
        }

        public void ScrollIntoView(object item) { }
        public void SelectAll() { selectedItems.Clear(); selectedItems.AddRange(Items.Cast<object>()); }
    }

    public class ComboBoxItem : ListBoxItem { }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox), new PropertyMetadata(false, OnIsDropDownOpenChanged));
        public static readonly DependencyProperty MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(ComboBox), new PropertyMetadata(double.PositiveInfinity));

        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }
        public double MaxDropDownHeight { get { return (double)GetValue(MaxDropDownHeightProperty); } set { SetValue(MaxDropDownHeightProperty, value); } }
        public bool IsEditable { get { return false; } }

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ComboBox)d;
            var h = (bool)e.NewValue ? c.DropDownOpened : c.DropDownClosed;
            if (h != null) h(c, EventArgs.Empty);
        }
    }
}

// Stands in for the Silverlight SDK's and Toolkit's headered controls: HeaderedContentControl, HeaderedItemsControl, Expander,
// TreeView/TreeViewItem, Accordion/AccordionItem and Label (System.Windows.Controls, System.Windows.Controls.Toolkit,
// System.Windows.Controls.Layout.Toolkit; no registry serves them). Nothing is drawn.
using System.Collections.Specialized;
using System.Linq;

namespace System.Windows.Controls
{
    public class HeaderedContentControl : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedContentControl), new PropertyMetadata(null, OnHeaderPropertyChanged));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedContentControl), null);

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public DataTemplate HeaderTemplate { get { return (DataTemplate)GetValue(HeaderTemplateProperty); } set { SetValue(HeaderTemplateProperty, value); } }

        static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HeaderedContentControl)d).OnHeaderChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnHeaderChanged(object oldHeader, object newHeader) { }
    }

    public enum ExpandDirection { Down, Up, Left, Right }

    public class Expander : HeaderedContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(Expander), new PropertyMetadata(false, OnIsExpandedChanged));
        public static readonly DependencyProperty ExpandDirectionProperty = DependencyProperty.Register("ExpandDirection", typeof(ExpandDirection), typeof(Expander), null);

        public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }
        public ExpandDirection ExpandDirection { get { return (ExpandDirection)GetValue(ExpandDirectionProperty); } set { SetValue(ExpandDirectionProperty, value); } }

        public event RoutedEventHandler Expanded;
        public event RoutedEventHandler Collapsed;

        static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var x = (Expander)d;
            var args = new RoutedEventArgs { OriginalSource = x };
            if ((bool)e.NewValue) x.OnExpanded(args); else x.OnCollapsed(args);
        }

        protected virtual void OnExpanded(RoutedEventArgs e) { var h = Expanded; if (h != null) h(this, e); }
        protected virtual void OnCollapsed(RoutedEventArgs e) { var h = Collapsed; if (h != null) h(this, e); }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        /// <summary>
        /// Header is registered without a change callback, so this stub has no OnHeaderChanged to
        /// override. The Toolkit's HeaderedItemsControl does call a protected virtual
        /// OnHeaderChanged when Header changes.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), null);
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedItemsControl), null);

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public DataTemplate HeaderTemplate { get { return (DataTemplate)GetValue(HeaderTemplateProperty); } set { SetValue(HeaderTemplateProperty, value); } }
    }

    /// <summary>A tree of TreeViewItems; selecting an item unselects the one selected before.</summary>
    public class TreeView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeView), null);
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(TreeView), null);

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } private set { SetValue(SelectedItemProperty, value); } }
        public object SelectedValue { get { return GetValue(SelectedValueProperty); } private set { SetValue(SelectedValueProperty, value); } }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        /// <summary>Selects a data item of the tree (one of its items or their TreeViewItems' items, at any depth).</summary>
        internal void SelectData(object item)
        {
            object old = SelectedItem;
            var previous = old as TreeViewItem;
            if (previous != null) previous.IsSelected = false;
            SelectedItem = SelectedValue = item;
            var h = SelectedItemChanged;
            if (h != null && old != item) h(this, new RoutedPropertyChangedEventArgs<object>(old, item) { OriginalSource = this });
        }

        internal bool Holds(object item)
        {
            var pending = new System.Collections.Generic.Stack<ItemsControl>();
            pending.Push(this);
            while (pending.Count > 0)
                foreach (var x in pending.Pop().Items)
                {
                    if (Equals(x, item)) return true;
                    if (x is ItemsControl) pending.Push((ItemsControl)x);
                }
            return false;
        }

        internal void ItemSelected(TreeViewItem item, bool selected)
        {
            object old = SelectedItem;
            if (selected)
            {
                var previous = old as TreeViewItem;
                if (previous != null && previous != item) previous.IsSelected = false;
                // Here SelectedItem, and so SelectedValue, becomes the TreeViewItem container
                // itself, even when that container was generated for a data item. Silverlight's
                // TreeView instead reports the data item behind a generated container as
                // SelectedItem.
                SelectedItem = item;
            }
            else if (old == item) SelectedItem = null;
            else return;
            // SelectedValue is simply copied from SelectedItem in this stub. Silverlight's
            // TreeView instead derives it from SelectedItem through SelectedValuePath.
            SelectedValue = SelectedItem;
            if (old != SelectedItem)
            {
                var h = SelectedItemChanged;
                if (h != null) h(this, new RoutedPropertyChangedEventArgs<object>(old, SelectedItem) { OriginalSource = this });
            }
        }
    }

    public class TreeViewItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeViewItem), new PropertyMetadata(false, OnIsExpandedChanged));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TreeViewItem), new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public bool HasItems { get { return Items.Count > 0; } }

        public event RoutedEventHandler Expanded;
        public event RoutedEventHandler Collapsed;
        public event RoutedEventHandler Selected;
        public event RoutedEventHandler Unselected;

        /// <summary>The TreeView the item is in.</summary>
        public TreeView ParentTreeView
        {
            get
            {
                for (DependencyObject p = Parent; p != null; p = (p as FrameworkElement) == null ? null : ((FrameworkElement)p).Parent)
                    if (p is TreeView) return (TreeView)p;
                return null;
            }
        }

        static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (TreeViewItem)d;
            var h = (bool)e.NewValue ? t.Expanded : t.Collapsed;
            if (h != null) h(t, new RoutedEventArgs { OriginalSource = t });
        }

        static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (TreeViewItem)d;
            bool selected = (bool)e.NewValue;
            var tree = t.ParentTreeView;
            if (tree != null) tree.ItemSelected(t, selected);
            var h = selected ? t.Selected : t.Unselected;
            if (h != null) h(t, new RoutedEventArgs { OriginalSource = t });
        }
    }

    /// <summary>The Toolkit's TreeView helpers that the project calls.</summary>
    public static class TreeViewExtensions
    {
        /// <summary>Selects the item (a TreeViewItem, or a data item shown by the tree); false when the tree does not hold it.</summary>
        public static bool SelectItem(this TreeView view, object item)
        {
            if (view == null) throw new ArgumentNullException("view");
            var container = item as TreeViewItem;
            if (container != null && view.Holds(container)) { container.IsSelected = true; return true; }
            if (item == null || !view.Holds(item)) return false;
            view.SelectData(item);
            return true;
        }
    }

    public enum AccordionSelectionMode { One, OneOrMore, ZeroOrOne, ZeroOrMore }

    /// <summary>Items that expand one at a time (SelectionMode One: the selected item is the expanded one). A data item is shown
    /// in an AccordionItem: its header through ItemTemplate, its content through ContentTemplate.</summary>
    public class Accordion : ItemsControl
    {
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(AccordionSelectionMode), typeof(Accordion), null);
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Accordion), new PropertyMetadata(-1, OnSelectedIndexChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Accordion), new PropertyMetadata(null, OnSelectedItemChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(Accordion), null);

        public AccordionSelectionMode SelectionMode { get { return (AccordionSelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SelectedIndex = Items.IndexOf(value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var a = (Accordion)d;
            int i = (int)e.NewValue;
            object old = a.SelectedItem, item = i >= 0 && i < a.Items.Count ? a.Items[i] : null;
            a.SetValue(SelectedItemProperty, item);
            foreach (var x in a.Items)
            {
                var container = a.ItemContainerGenerator.ContainerFromItem(x) as AccordionItem;
                if (container != null) container.IsSelected = x == item;
            }
            var h = a.SelectionChanged;
            if (h != null && old != item) h(a, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }));
        }

        /// <summary>An item set through SelectedItem (its binding) selects its index.</summary>
        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var a = (Accordion)d;
            int i = a.Items.IndexOf(e.NewValue);
            if (a.SelectedIndex != i) a.SelectedIndex = i;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is AccordionItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new AccordionItem(); }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = (AccordionItem)element;
            container.DataContext = item;
            container.HeaderTemplate = ItemTemplate;
            container.Header = item;
            container.ContentTemplate = ContentTemplate;
            container.Content = item;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            EnsureSelection();
        }

        internal override void OnJoinedTree()
        {
            base.OnJoinedTree();
            EnsureSelection();
        }

        void EnsureSelection()
        {
            if (SelectedIndex < 0 && Items.Count > 0 && (SelectionMode == AccordionSelectionMode.One || SelectionMode == AccordionSelectionMode.OneOrMore)) SelectedIndex = 0;
        }
    }

    public class AccordionItem : HeaderedContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(AccordionItem), new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        public event RoutedEventHandler Selected;
        public event RoutedEventHandler Unselected;

        static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var x = (AccordionItem)d;
            var acc = x.Parent as Accordion;
            object item = acc == null ? null : acc.ItemContainerGenerator.ItemFromContainer(x);
            if ((bool)e.NewValue && acc != null && acc.SelectedItem != item) acc.SelectedItem = item;
            var h = (bool)e.NewValue ? x.Selected : x.Unselected;
            if (h != null) h(x, new RoutedEventArgs { OriginalSource = x });
        }
    }

    /// <summary>A caption for another control (Target).</summary>
    public class Label : ContentControl
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(FrameworkElement), typeof(Label), null);
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register("IsRequired", typeof(bool), typeof(Label), null);
        public FrameworkElement Target { get { return (FrameworkElement)GetValue(TargetProperty); } set { SetValue(TargetProperty, value); } }
        /// <summary>
        /// IsRequired only holds whatever value is set on it here. Silverlight's Label sets
        /// IsRequired itself from the validation metadata of its Target's binding, such as a
        /// Required attribute on the bound property.
        /// </summary>
        public bool IsRequired { get { return (bool)GetValue(IsRequiredProperty); } set { SetValue(IsRequiredProperty, value); } }
    }
}

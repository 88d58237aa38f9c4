/*
 * A minimal items control. For each element of ItemsSource, it creates an element from
 * ItemTemplate, sets that element's DataContext to the item, and adds it to the Canvas named
 * "Panel" in its control template. Until the template is applied, _pnl is null and binding does
 * nothing; OnApplyTemplate then builds the items. Only replacing ItemsSource rebuilds the
 * children, because collection change notifications are not observed.
 */
namespace ValriLia
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Collections;

    public class TemplatedControl : Control
    {
        Canvas _pnl;

        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
            typeof(IEnumerable),
            typeof(TemplatedControl),
            new PropertyMetadata(ItemsSourceChanged));

        public TemplatedControl()
        {
            // Makes the control pick up the default style keyed to this type, which must supply
            // the Panel canvas.
            this.DefaultStyleKey = typeof(TemplatedControl);
        }

        /// <summary>
        /// The static callback forwards to a virtual instance method so that subclasses can change
        /// how a new source is handled.
        /// </summary>
        static void ItemsSourceChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            TemplatedControl ctl = sender as TemplatedControl;
            if (ctl == null) return;

            ctl.OnItemsSourceChanged(e);
        }

        protected virtual void OnItemsSourceChanged(
            DependencyPropertyChangedEventArgs e)
        {
            // Old children are cleared before the new source is bound, so items are not duplicated
            // when the source is replaced.
            if (e.OldValue != null)
                ClearItems();
            if (e.NewValue != null)
                BindItems((IEnumerable)e.NewValue);
        }

        /// <summary>
        /// A plain property rather than a dependency property; it must be set before items are
        /// bound, because BindItems calls LoadContent on it.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _pnl = GetTemplateChild("Panel") as Canvas;

            if (this.ItemsSource != null)
                BindItems(this.ItemsSource);
        }

        void ClearItems()
        {
            if (_pnl == null) return;

            _pnl.Children.Clear();
        }

        void BindItems(IEnumerable items)
        {
            if (_pnl == null) return;
            foreach (object item in items)
            {
                // Each item gets its own fresh element from the template.
                FrameworkElement child = ItemTemplate.LoadContent() as FrameworkElement;
                child.DataContext = item;

                _pnl.Children.Add(child);
            }
        }
    }
}

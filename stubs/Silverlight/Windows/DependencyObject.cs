// Stands in for Silverlight 5's System.Windows.DependencyObject and its property system (no registry serves Silverlight).
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Unlike Silverlight, property values have no precedence layers such as style, animation or
    /// inherited values: GetValue gives the local value, else the registered default. Every change
    /// runs synchronously, in this order: OnPropertyChanged, then the metadata callback, then the
    /// matching bindings, then ValueChanged.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; internal set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property; OldValue = oldValue; NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name; PropertyType = propertyType; OwnerType = ownerType; IsAttached = attached;
            Metadata = metadata ?? new PropertyMetadata(null);
            if (Metadata.DefaultValue == null && propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null)
                Metadata.DefaultValue = Activator.CreateInstance(propertyType);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public bool IsAttached { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public PropertyMetadata GetMetadata(Type forType) { return Metadata; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        static DependencyProperty Add(DependencyProperty dp)
        {
            lock (registry)
            {
                Dictionary<string, DependencyProperty> byName;
                if (!registry.TryGetValue(dp.OwnerType, out byName)) registry[dp.OwnerType] = byName = new Dictionary<string, DependencyProperty>();
                byName[dp.Name] = dp;
            }
            return dp;
        }

        /// <summary>The property registered under this name by the type or one of its bases (used by the XAML reader and bindings).</summary>
        public static DependencyProperty Find(Type ownerType, string name)
        {
            for (Type t = ownerType; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                {
                    Dictionary<string, DependencyProperty> byName;
                    DependencyProperty dp;
                    if (registry.TryGetValue(t, out byName) && byName.TryGetValue(name, out dp)) return dp;
                }
            }
            return null;
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.Main; } }

        /// <summary>
        /// Always true, even off the UI thread, where Silverlight returns false, so callers that
        /// check it never marshal through the Dispatcher.
        /// </summary>
        public bool CheckAccess() { return true; }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (values.TryGetValue(dp, out v)) return v;
            return dp.GetMetadata(GetType()).DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object v;
            return values.TryGetValue(dp, out v) ? v : DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Unlike Silverlight, which throws ArgumentException for a value of the wrong type, no
        /// type check is made here. A mismatch surfaces only later, when a typed getter casts the
        /// value.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue) { ClearValue(dp); return; }
            if (Bindings != null) System.Windows.Data.BindingOperations.ValueSetLocally(this, dp);
            object old = GetValue(dp);
            values[dp] = value;
            var held = value as DependencyObject;
            if (held != null && !(held is UIElement) && this is FrameworkElement) held.Owner = (FrameworkElement)this;
            Changed(dp, old, value);
        }

        /// <summary>The element whose property holds this object (a brush, a transform), or the DomainDataSource of a query parameter: its bindings read through that element.</summary>
        internal FrameworkElement Owner;

        /// <summary>The values set on this object's properties.</summary>
        internal IEnumerable<object> LocalValues { get { return values.Values; } }

        public void ClearValue(DependencyProperty dp)
        {
            if (!values.ContainsKey(dp)) return;
            object old = GetValue(dp);
            values.Remove(dp);
            Changed(dp, old, GetValue(dp));
        }

        void Changed(DependencyProperty dp, object old, object value)
        {
            if (Equals(old, value)) return;
            var args = new DependencyPropertyChangedEventArgs(dp, old, value);
            OnPropertyChanged(args);
            var cb = dp.GetMetadata(GetType()).PropertyChangedCallback;
            if (cb != null) cb(this, args);
            if (Bindings != null)
                foreach (var b in Bindings.ToArray())
                    if (b.TargetProperty == dp) b.TargetChanged();
            var h = ValueChanged;
            if (h != null) h(this, args);
        }

        /// <summary>Any dependency property of this object changed (bindings whose path goes through it listen).</summary>
        internal event EventHandler<DependencyPropertyChangedEventArgs> ValueChanged;

        /// <summary>The bindings set on this object's properties (SetBinding).</summary>
        internal List<System.Windows.Data.BindingExpression> Bindings;

        /// <summary>Called on every change of a dependency property's value, before the property's own callback.</summary>
        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e) { }
    }
}

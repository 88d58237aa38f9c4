// Stands in for Silverlight 5's System.Windows.Data bindings: a binding reads its path from its source (Source,
// ElementName, RelativeSource Self or the target's DataContext; a brush's or transform's is its element's), follows INotifyPropertyChanged along the path,
// converts through its Converter, and writes back in TwoWay mode (no registry serves Silverlight).
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default, PropertyChanged, Explicit = 3, LostFocus = 4 }
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2, FindAncestor = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
        public Type AncestorType { get; set; }
        public int AncestorLevel { get; set; }
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding() { Mode = BindingMode.OneWay; }
        public Binding(string path) : this() { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        /// <summary>
        /// Nothing in this stub reads this flag, so an exception from the source's setter in
        /// UpdateSource propagates to the caller; with it set, Silverlight instead catches that
        /// exception and reports it as a validation error.
        /// </summary>
        public bool ValidatesOnExceptions { get; set; }
        public bool ValidatesOnDataErrors { get; set; }
        public bool ValidatesOnNotifyDataErrors { get; set; }
        public bool NotifyOnValidationError { get; set; }
        public bool BindsDirectlyToSource { get; set; }
    }

    public abstract class BindingExpressionBase { }

    public sealed class BindingExpression : BindingExpressionBase
    {
        readonly DependencyObject target;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        readonly List<DependencyObject> watchedObjects = new List<DependencyObject>();
        readonly List<KeyValuePair<object, string>> steps = new List<KeyValuePair<object, string>>();
        bool updatingTarget, detached;
        object leafObject;
        PropertyInfo leafProperty;

        internal BindingExpression(DependencyObject target, DependencyProperty dp, Binding binding)
        {
            this.target = target; TargetProperty = dp; ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }
        public object DataItem { get; private set; }
        internal DependencyProperty TargetProperty { get; private set; }
        /// <summary>True while the binding itself sets the target (not a local value).</summary>
        internal bool UpdatingTarget { get { return updatingTarget; } }

        object ResolveSource()
        {
            var b = ParentBinding;
            if (b.Source != null) return b.Source;
            // a brush, a transform or a DomainDataSource's query parameter reads through the element that holds it
            var fe = target as FrameworkElement ?? target.Owner;
            if (b.ElementName != null) return fe == null ? null : fe.FindName(b.ElementName);
            if (b.RelativeSource != null)
            {
                if (b.RelativeSource.Mode == RelativeSourceMode.Self) return target;
                if (b.RelativeSource.Mode == RelativeSourceMode.FindAncestor && fe != null)
                {
                    int level = Math.Max(1, b.RelativeSource.AncestorLevel);
                    for (var p = fe.Parent; p != null; p = (p as FrameworkElement)?.Parent)
                        if (b.RelativeSource.AncestorType != null && b.RelativeSource.AncestorType.IsInstanceOfType(p) && --level == 0) return p;
                }
                // A TemplatedParent binding always gets no source here and falls back to
                // FallbackValue or the default value; Silverlight binds it to the control whose
                // template holds the target.
                return null;
            }
            if (fe == null) return null;
            if (TargetProperty == FrameworkElement.DataContextProperty)
                return fe.Parent is FrameworkElement ? ((FrameworkElement)fe.Parent).DataContext : null;
            return fe.DataContext;
        }

        /// <summary>Reads the source again and sets the target.</summary>
        internal void Refresh()
        {
            if (detached) return;
            Unwatch();
            leafObject = null; leafProperty = null;

            object source = ResolveSource();
            DataItem = source;
            bool resolved;
            object value = ReadPath(source, out resolved);
            var b = ParentBinding;
            if (!resolved) value = b.FallbackValue ?? TargetProperty.GetMetadata(target.GetType()).DefaultValue;
            else
            {
                if (b.Converter != null)
                    value = b.Converter.Convert(value, TargetProperty.PropertyType, b.ConverterParameter, b.ConverterCulture ?? CultureInfo.CurrentCulture);
                if (value == null && b.TargetNullValue != null) value = b.TargetNullValue;
                if (value != null && b.StringFormat != null) value = string.Format(CultureInfo.CurrentCulture, b.StringFormat.Contains("{") ? b.StringFormat : "{0:" + b.StringFormat + "}", value);
                value = ChangeType(value, TargetProperty.PropertyType);
            }
            updatingTarget = true;
            try { target.SetValue(TargetProperty, value); }
            finally { updatingTarget = false; }
        }

        /// <summary>The public instance property of that name, the most derived one where a type hides its base's with new.</summary>
        static PropertyInfo PropertyOf(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null && pi.GetIndexParameters().Length == 0) return pi;
            }
            return null;
        }

        object ReadPath(object source, out bool resolved)
        {
            resolved = false;
            string path = ParentBinding.Path == null ? "" : ParentBinding.Path.Path ?? "";
            object current = source;
            if (path == "" || path == ".") { resolved = true; return current; }
            foreach (string part in path.Split('.'))
            {
                if (current == null) return null;
                var npc = current as INotifyPropertyChanged;
                if (npc != null) { npc.PropertyChanged += SourcePropertyChanged; watched.Add(npc); }
                var dobj = current as DependencyObject;
                if (dobj != null && dobj != target) { dobj.ValueChanged += SourceValueChanged; watchedObjects.Add(dobj); }
                string name = part;
                int index = -1;
                int br = part.IndexOf('[');
                // Only an integer index into an IList is read here, and a string key makes
                // int.Parse throw; Silverlight also accepts string keys for indexers in a path.
                if (br >= 0) { name = part.Substring(0, br); index = int.Parse(part.Substring(br + 1, part.IndexOf(']') - br - 1), CultureInfo.InvariantCulture); }
                steps.Add(new KeyValuePair<object, string>(current, name));
                if (name != "")
                {
                    var pi = PropertyOf(current.GetType(), name);
                    if (pi == null) return null;
                    leafObject = current; leafProperty = pi;
                    current = pi.GetValue(current, null);
                }
                if (index >= 0)
                {
                    var list = current as IList;
                    if (list == null || index >= list.Count) return null;
                    current = list[index];
                    leafProperty = null;
                }
            }
            resolved = true;
            return current;
        }

        /// <summary>Whether the property of that name of the object is a step of the path.</summary>
        bool OnPath(object sender, string name)
        {
            return steps.Exists(s => ReferenceEquals(s.Key, sender) && s.Value == name);
        }

        void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every binding, a OneTime one included, refreshes when a watched step changes; in
            // Silverlight a OneTime binding sets its target once and then ignores later source
            // changes.
            if (string.IsNullOrEmpty(e.PropertyName) || OnPath(sender, e.PropertyName)) Refresh();
        }

        void SourceValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!updatingTarget && OnPath(sender, e.Property.Name)) Refresh();
        }

        void Unwatch()
        {
            foreach (var n in watched) n.PropertyChanged -= SourcePropertyChanged;
            watched.Clear();
            foreach (var o in watchedObjects) o.ValueChanged -= SourceValueChanged;
            watchedObjects.Clear();
            steps.Clear();
        }

        /// <summary>The target's value changed: a TwoWay binding writes it to the source (unless updates are Explicit).</summary>
        internal void TargetChanged()
        {
            // With the Default trigger, this stub writes the source on every change of the target;
            // in Silverlight, TextBox.Text with the Default trigger updates its source only when
            // the box loses focus.
            if (updatingTarget || ParentBinding.Mode != BindingMode.TwoWay || ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.Explicit) return;
            UpdateSource();
        }

        public void UpdateSource()
        {
            if (leafObject == null || leafProperty == null || !leafProperty.CanWrite) return;
            object value = target.GetValue(TargetProperty);
            var b = ParentBinding;
            if (b.Converter != null)
                value = b.Converter.ConvertBack(value, leafProperty.PropertyType, b.ConverterParameter, b.ConverterCulture ?? CultureInfo.CurrentCulture);
            leafProperty.SetValue(leafObject, ChangeType(value, leafProperty.PropertyType), null);
        }

        internal static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            var u = Nullable.GetUnderlyingType(type) ?? type;
            if (u.IsEnum) return value is string ? Enum.Parse(u, (string)value) : Enum.ToObject(u, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(u))
            {
                try { return System.Convert.ChangeType(value, u, CultureInfo.CurrentCulture); }
                catch (FormatException) { return value; }
            }
            return value;
        }

        internal void Detach() { detached = true; Unwatch(); }
    }

    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            if (target.Bindings == null) target.Bindings = new List<BindingExpression>();
            foreach (var old in target.Bindings.FindAll(x => x.TargetProperty == dp)) old.Detach();
            target.Bindings.RemoveAll(x => x.TargetProperty == dp);
            var e = new BindingExpression(target, dp, (Binding)binding);
            target.Bindings.Add(e);
            e.Refresh();
            return e;
        }

        /// <summary>A value set locally on the target's property replaces a OneWay or OneTime binding there; a TwoWay binding stays
        /// (and writes the value to its source). The binding's own updates of the target are not local values.</summary>
        internal static void ValueSetLocally(DependencyObject target, DependencyProperty dp)
        {
            foreach (var old in target.Bindings.FindAll(x => x.TargetProperty == dp && !x.UpdatingTarget && x.ParentBinding.Mode != BindingMode.TwoWay))
            {
                old.Detach();
                target.Bindings.Remove(old);
            }
        }
    }
}

// Stands in for the Silverlight Toolkit's input controls (System.Windows.Controls.Input.Toolkit): UpDownBase, NumericUpDown,
// DomainUpDown, Spinner/ButtonSpinner and their event types (no registry serves the Toolkit).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace System.Windows.Controls
{
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
        bool cancel;
        public RoutedPropertyChangingEventArgs(DependencyProperty property, T oldValue, T newValue, bool isCancelable)
        {
            Property = property; OldValue = oldValue; NewValue = newValue; IsCancelable = isCancelable;
        }
        public DependencyProperty Property { get; private set; }
        public T OldValue { get; private set; }
        public T NewValue { get; set; }
        public bool IsCancelable { get; private set; }
        public bool InCoercion { get; set; }
        public bool Cancel
        {
            get { return cancel; }
            set
            {
                if (!IsCancelable) throw new InvalidOperationException("The change cannot be canceled.");
                cancel = value;
            }
        }
    }

    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    public class UpDownParseErrorEventArgs : RoutedEventArgs
    {
        public UpDownParseErrorEventArgs(string text, Exception error) { Text = text; Error = error; }
        public string Text { get; private set; }
        public Exception Error { get; private set; }
        public bool Handled { get; set; }
    }

    public enum SpinDirection { Increase, Decrease }

    [Flags]
    public enum ValidSpinDirections { None = 0, Increase = 1, Decrease = 2 }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction) { Direction = direction; }
        public SpinDirection Direction { get; private set; }
    }

    /// <summary>Raises Spin for an increase or a decrease (its buttons are not drawn here: OnSpin is the click).</summary>
    public abstract class Spinner : ContentControl
    {
        public static readonly DependencyProperty ValidSpinDirectionProperty = DependencyProperty.Register("ValidSpinDirection", typeof(ValidSpinDirections), typeof(Spinner), new PropertyMetadata(ValidSpinDirections.Increase | ValidSpinDirections.Decrease));
        public ValidSpinDirections ValidSpinDirection { get { return (ValidSpinDirections)GetValue(ValidSpinDirectionProperty); } set { SetValue(ValidSpinDirectionProperty, value); } }

        public event EventHandler<SpinEventArgs> Spin;

        protected virtual void OnSpin(SpinEventArgs e)
        {
            var valid = e.Direction == SpinDirection.Increase ? ValidSpinDirections.Increase : ValidSpinDirections.Decrease;
            if ((ValidSpinDirection & valid) != valid) return;
            var h = Spin;
            if (h != null) h(this, e);
        }

        public void Increase() { OnSpin(new SpinEventArgs(SpinDirection.Increase)); }
        public void Decrease() { OnSpin(new SpinEventArgs(SpinDirection.Decrease)); }
    }

    public class ButtonSpinner : Spinner { }

    public abstract class UpDownBase : Control
    {
        public static readonly DependencyProperty SpinnerStyleProperty = DependencyProperty.Register("SpinnerStyle", typeof(Style), typeof(UpDownBase), null);
        public Style SpinnerStyle { get { return (Style)GetValue(SpinnerStyleProperty); } set { SetValue(SpinnerStyleProperty, value); } }
    }

    /// <summary>A value that the user spins up and down or types; ValueChanging may cancel a change, ValueChanged follows it.</summary>
    public abstract class UpDownBase<T> : UpDownBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(OnValueChanged));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(UpDownBase<T>), new PropertyMetadata(true));

        bool restoring;

        public T Value { get { return (T)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public bool IsEditable { get { return (bool)GetValue(IsEditableProperty); } set { SetValue(IsEditableProperty, value); } }

        /// <summary>The value as the text box shows it.</summary>
        public string Text { get { return FormatValue(); } }

        public event RoutedPropertyChangingEventHandler<T> ValueChanging;
        public event RoutedPropertyChangedEventHandler<T> ValueChanged;
        public event EventHandler<UpDownParseErrorEventArgs> ParseError;

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (UpDownBase<T>)d;
            if (c.restoring) return;
            T old = (T)e.OldValue, value = c.CoerceValue((T)e.NewValue);
            if (!Equals(value, e.NewValue)) c.Restore(value);
            if (Equals(value, old)) return;
            var changing = new RoutedPropertyChangingEventArgs<T>(ValueProperty, old, value, true);
            c.OnValueChanging(changing);
            if (changing.Cancel) { c.Restore(old); return; }
            c.OnValueChanged(new RoutedPropertyChangedEventArgs<T>(old, value));
        }

        void Restore(T value)
        {
            restoring = true;
            try { Value = value; } finally { restoring = false; }
        }

        /// <summary>The value that a set value becomes (NumericUpDown keeps it within its range).</summary>
        protected virtual T CoerceValue(T value) { return value; }

        protected virtual void OnValueChanging(RoutedPropertyChangingEventArgs<T> e)
        {
            var h = ValueChanging;
            if (h != null) h(this, e);
        }

        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<T> e)
        {
            var h = ValueChanged;
            if (h != null) h(this, e);
        }

        protected abstract T ParseValue(string text);
        protected abstract string FormatValue();
        protected abstract void OnIncrement();
        protected abstract void OnDecrement();

        /// <summary>Takes the text typed into the box: parsed into Value, or ParseError when it cannot be.</summary>
        public void ApplyText(string text)
        {
            if (!IsEditable) return;
            try { Value = ParseValue(text); }
            catch (Exception ex)
            {
                var h = ParseError;
                if (h != null) h(this, new UpDownParseErrorEventArgs(text, ex));
            }
        }

        public void Increase() { OnIncrement(); }
        public void Decrease() { OnDecrement(); }
    }

    public class NumericUpDown : UpDownBase<double>
    {
        public static new readonly DependencyProperty ValueProperty = UpDownBase<double>.ValueProperty;
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(100.0, OnRangeChanged));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(NumericUpDown), new PropertyMetadata(1.0));
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(NumericUpDown), new PropertyMetadata(0));

        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Increment { get { return (double)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }
        public int DecimalPlaces { get { return (int)GetValue(DecimalPlacesProperty); } set { SetValue(DecimalPlacesProperty, value); } }

        static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var n = (NumericUpDown)d;
            // Only a change of Minimum pulls Maximum up to it, so setting Maximum below Minimum
            // leaves it there and every value then coerces to Minimum; the Toolkit's NumericUpDown
            // raises Maximum to Minimum in either case.
            if (e.Property == MinimumProperty && n.Maximum < n.Minimum) n.Maximum = n.Minimum;
            n.Value = n.requested;
        }

        double requested;

        /// <summary>A value outside Minimum..Maximum is brought inside it, as the Toolkit's coercion did; a later change of
        /// the range brings back the value last asked for as far as the range allows.</summary>
        protected override double CoerceValue(double value)
        {
            requested = value;
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }

        protected override double ParseValue(string text) { return double.Parse(text, CultureInfo.CurrentCulture); }
        protected override string FormatValue() { return Value.ToString("F" + DecimalPlaces, CultureInfo.CurrentCulture); }
        protected override void OnIncrement() { Value = Math.Min(Maximum, Value + Increment); }
        protected override void OnDecrement() { Value = Math.Max(Minimum, Value - Increment); }
    }

    /// <summary>Spins through a list of items; typed text selects the item that shows it, or raises ParseError.</summary>
    public class DomainUpDown : UpDownBase<object>
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DomainUpDown), null);
        public static readonly DependencyProperty CurrentIndexProperty = DependencyProperty.Register("CurrentIndex", typeof(int), typeof(DomainUpDown), new PropertyMetadata(-1, OnCurrentIndexChanged));
        public static readonly DependencyProperty IsCyclicProperty = DependencyProperty.Register("IsCyclic", typeof(bool), typeof(DomainUpDown), null);

        readonly ObservableCollection<object> items = new ObservableCollection<object>();

        public ObservableCollection<object> Items { get { return items; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public int CurrentIndex { get { return (int)GetValue(CurrentIndexProperty); } set { SetValue(CurrentIndexProperty, value); } }
        public bool IsCyclic { get { return (bool)GetValue(IsCyclicProperty); } set { SetValue(IsCyclicProperty, value); } }

        List<object> All() { return (ItemsSource != null ? ItemsSource.Cast<object>() : items).ToList(); }

        static void OnCurrentIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (DomainUpDown)d;
            var all = c.All();
            int i = (int)e.NewValue;
            if (i >= 0 && i < all.Count && !Equals(c.Value, all[i])) c.Value = all[i];
        }

        protected override void OnValueChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            int i = All().IndexOf(e.NewValue);
            if (i != CurrentIndex) CurrentIndex = i;
            base.OnValueChanged(e);
        }

        /// <summary>
        /// A text matching no item only raises ParseError through ApplyText and leaves Value as it
        /// was, since this stub has no InvalidInputAction or FallbackItem as the Toolkit's
        /// DomainUpDown has.
        /// </summary>
        protected override object ParseValue(string text)
        {
            var match = All().FirstOrDefault(o => string.Equals(Convert.ToString(o, CultureInfo.CurrentCulture), text, StringComparison.CurrentCultureIgnoreCase));
            if (match == null) throw new ArgumentException("The text is none of the items.", "text");
            return match;
        }

        protected override string FormatValue() { return Convert.ToString(Value, CultureInfo.CurrentCulture); }

        protected override void OnIncrement() { Step(-1); }
        protected override void OnDecrement() { Step(1); }

        void Step(int delta)
        {
            var all = All();
            if (all.Count == 0) return;
            int i = CurrentIndex + delta;
            if (i < 0) i = IsCyclic ? all.Count - 1 : 0;
            if (i >= all.Count) i = IsCyclic ? 0 : all.Count - 1;
            CurrentIndex = i;
        }
    }
}

// Stands in for the Silverlight Toolkit's DataForm and DataField (System.Windows.Controls.Data.DataForm.Toolkit): a form that
// makes a field for each property of CurrentItem (a TextBox, or a CheckBox for a bool, bound two-way to the property) and
// validates the item with its DataAnnotations attributes. Nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace System.Windows.Controls
{
    /// <summary>
    /// Builds the form's fields from CurrentItem by reflection once the form is in the visual tree
    /// after the item changes, and raises AutoGeneratingField for each field so handlers can
    /// replace or cancel it; the edit commands only validate.
    /// </summary>
    public class DataField : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(DataField), null);
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(object), typeof(DataField), null);
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register("IsRequired", typeof(bool), typeof(DataField), null);
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DataField), null);

        public object Label { get { return GetValue(LabelProperty); } set { SetValue(LabelProperty, value); } }
        public object Description { get { return GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }
        public bool IsRequired { get { return (bool)GetValue(IsRequiredProperty); } set { SetValue(IsRequiredProperty, value); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public string PropertyPath { get; set; }
    }

    public class DataFormAutoGeneratingFieldEventArgs : CancelEventArgs
    {
        public DataFormAutoGeneratingFieldEventArgs(string propertyName, Type propertyType, DataField field)
        {
            PropertyName = propertyName; PropertyType = propertyType; Field = field;
        }
        public string PropertyName { get; private set; }
        public Type PropertyType { get; private set; }
        public DataField Field { get; set; }
    }

    public class DataForm : Control
    {
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register("CurrentItem", typeof(object), typeof(DataForm), new PropertyMetadata(null, OnCurrentItemChanged));
        public static readonly DependencyProperty AutoGenerateFieldsProperty = DependencyProperty.Register("AutoGenerateFields", typeof(bool), typeof(DataForm), new PropertyMetadata(true));
        /// <summary>
        /// AutoEdit, AutoCommit, Header and CommandButtonsVisibility are only stored, and nothing
        /// in the form reads them.
        /// </summary>
        public static readonly DependencyProperty AutoEditProperty = DependencyProperty.Register("AutoEdit", typeof(bool), typeof(DataForm), new PropertyMetadata(true));
        public static readonly DependencyProperty AutoCommitProperty = DependencyProperty.Register("AutoCommit", typeof(bool), typeof(DataForm), new PropertyMetadata(true));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(DataForm), null);
        public static readonly DependencyProperty CommandButtonsVisibilityProperty = DependencyProperty.Register("CommandButtonsVisibility", typeof(object), typeof(DataForm), null);
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DataForm), null);

        readonly StackPanel panel = new StackPanel();
        readonly ObservableCollection<ValidationResult> validationErrors = new ObservableCollection<ValidationResult>();

        public DataForm() { AttachChild(panel); }

        public object CurrentItem { get { return GetValue(CurrentItemProperty); } set { SetValue(CurrentItemProperty, value); } }
        public bool AutoGenerateFields { get { return (bool)GetValue(AutoGenerateFieldsProperty); } set { SetValue(AutoGenerateFieldsProperty, value); } }
        public bool AutoEdit { get { return (bool)GetValue(AutoEditProperty); } set { SetValue(AutoEditProperty, value); } }
        public bool AutoCommit { get { return (bool)GetValue(AutoCommitProperty); } set { SetValue(AutoCommitProperty, value); } }
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public object CommandButtonsVisibility { get { return GetValue(CommandButtonsVisibilityProperty); } set { SetValue(CommandButtonsVisibilityProperty, value); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public ObservableCollection<ValidationResult> ValidationErrors { get { return validationErrors; } }
        public bool IsItemValid { get { return validationErrors.Count == 0; } }

        public event EventHandler<DataFormAutoGeneratingFieldEventArgs> AutoGeneratingField;
        public event EventHandler<EventArgs> CurrentItemChanged;

        internal override IEnumerable<UIElement> VisualChildren { get { return base.VisualChildren.Concat(new[] { panel }); } }

        static void OnCurrentItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var f = (DataForm)d;
            f.DataContext = e.NewValue;
            f.pending = true;
            if (f.IsLoadedInTree) f.Generate();
            var h = f.CurrentItemChanged;
            if (h != null) h(f, EventArgs.Empty);
        }

        bool pending;

        /// <summary>The fields are made when the form is shown (its handlers are hooked by then), or at once when it is shown already.</summary>
        internal override void OnJoinedTree()
        {
            base.OnJoinedTree();
            if (pending) Generate();
        }

        void Generate()
        {
            pending = false;
            panel.Children.Clear();
            validationErrors.Clear();
            object item = CurrentItem;
            if (item == null || !AutoGenerateFields) return;
            var props = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new { p, display = p.GetCustomAttributes(typeof(DisplayAttribute), true).OfType<DisplayAttribute>().FirstOrDefault() })
                .Where(x => x.display == null || x.display.GetAutoGenerateField() != false)
                .OrderBy(x => x.display == null || x.display.GetOrder() == null ? 10000 : x.display.GetOrder().Value);
            foreach (var x in props)
            {
                var field = new DataField
                {
                    PropertyPath = x.p.Name,
                    Label = x.display != null && x.display.GetName() != null ? x.display.GetName() : x.p.Name,
                    Description = x.display == null ? null : x.display.GetDescription(),
                    IsRequired = x.p.IsDefined(typeof(RequiredAttribute), true),
                    IsReadOnly = IsReadOnly || !x.p.CanWrite,
                };
                var binding = new Binding(x.p.Name) { Mode = x.p.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay };
                if (x.p.PropertyType == typeof(bool) || x.p.PropertyType == typeof(bool?))
                {
                    var box = new CheckBox();
                    box.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);
                    field.Content = box;
                }
                else
                {
                    var box = new TextBox { IsReadOnly = field.IsReadOnly };
                    box.SetBinding(TextBox.TextProperty, binding);
                    field.Content = box;
                }
                var args = new DataFormAutoGeneratingFieldEventArgs(x.p.Name, x.p.PropertyType, field);
                OnAutoGeneratingField(args);
                if (!args.Cancel && args.Field != null) panel.Children.Add(args.Field);
            }
        }

        protected virtual void OnAutoGeneratingField(DataFormAutoGeneratingFieldEventArgs e)
        {
            var h = AutoGeneratingField;
            if (h != null) h(this, e);
        }

        /// <summary>Checks CurrentItem against its validation attributes; the failures go to ValidationErrors.</summary>
        public bool ValidateItem()
        {
            validationErrors.Clear();
            if (CurrentItem == null) return true;
            var results = new List<ValidationResult>();
            bool valid = Validator.TryValidateObject(CurrentItem, new ValidationContext(CurrentItem, null, null), results, true);
            foreach (var r in results) validationErrors.Add(r);
            return valid;
        }

        /// <summary>
        /// Unlike the Toolkit DataForm, these never call the item's IEditableObject methods:
        /// BeginEdit only reports whether editing is allowed, CommitEdit only validates, and
        /// CancelEdit restores no earlier values.
        /// </summary>
        public bool BeginEdit() { return CurrentItem != null && !IsReadOnly; }
        public bool CommitEdit() { return ValidateItem(); }
        public bool CancelEdit() { return true; }
    }
}

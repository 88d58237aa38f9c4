using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValriLia.Controls
{
    /// <summary>
    /// Helpers for the fields a DataForm generates.
    /// </summary>
    public static class DataFieldExtensions
    {
        /// <summary>
        /// Puts newControl in the place of the field's TextBox, bound through dataBindingProperty
        /// to what the TextBox's Text was bound to (a PasswordBox's Password, for instance).
        /// A field that holds no TextBox is left as it is.
        /// </summary>
        public static void ReplaceTextBox(this DataField field, FrameworkElement newControl, DependencyProperty dataBindingProperty)
        {
            TextBox textBox = field.Content as TextBox;
            if (textBox == null)
            {
                return;
            }

            BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (expression != null && expression.ParentBinding != null)
            {
                newControl.SetBinding(dataBindingProperty, expression.ParentBinding);
            }
            field.Content = newControl;
        }
    }
}

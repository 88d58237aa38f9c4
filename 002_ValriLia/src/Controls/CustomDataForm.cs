using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace ValriLia.Controls
{
    public class CustomDataForm : DataForm
    {
        public Dictionary<string, DataField> Fields
        {
            get
            {
                return fields;
            }
        }

        protected override void OnAutoGeneratingField(DataFormAutoGeneratingFieldEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            PropertyInfo propertyInfo = CurrentItem.GetType().GetProperty(e.PropertyName);
            if (e.Field.Content is TextBox && IsPasswordProperty(propertyInfo))
            {
                e.Field.ReplaceTextBox(new PasswordBox(), PasswordBox.PasswordProperty);
            }

            // The indexer overwrites, so if fields are generated again the dictionary keeps the
            // newest field for each property name.
            fields[e.PropertyName] = e.Field;

            base.OnAutoGeneratingField(e);
        }

        protected virtual bool IsPasswordProperty(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            // Case-insensitive substring test: "UserPassword" and "passwordHint" both match.
            return propertyInfo.Name.IndexOf("Password", StringComparison.OrdinalIgnoreCase) != -1;
        }

        private Dictionary<string, DataField> fields = new Dictionary<string, DataField>();
    }
}

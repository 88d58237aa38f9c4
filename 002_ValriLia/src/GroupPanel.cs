/*
 * Defines a templated header-and-content control whose look comes from its default style, plus a
 * boolean IsResetable dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public class GroupPanel : HeaderedContentControl
    {
        public GroupPanel()
        {
            this.DefaultStyleKey = typeof(GroupPanel);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Defaults to true; no change callback is registered and nothing in this class reads it.
        /// </summary>
        public bool IsResetable
        {
            get { return (bool)GetValue(IsResetableProperty); }
            set { SetValue(IsResetableProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsResetable.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsResetableProperty = DependencyProperty.Register("IsResetable", typeof(bool), typeof(GroupPanel), new PropertyMetadata(true, null));

    }
}

/*
 * Headered content control that takes its look from the default style keyed to its type and adds
 * no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public class FieldSet : System.Windows.Controls.HeaderedContentControl
    {
        public FieldSet()
        {
            this.DefaultStyleKey = typeof(FieldSet);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}

// Stands in for the Silverlight Toolkit's BusyIndicator (System.Windows.Controls.Toolkit): content with a busy overlay that
// IsBusy turns on and off. Nothing is drawn.
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Only holds its property values: unlike the Toolkit control, setting IsBusy shows no overlay
    /// and DisplayAfter delays nothing, since no template or timer is used.
    /// </summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), null);
        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), null);
        public static readonly DependencyProperty BusyContentTemplateProperty = DependencyProperty.Register("BusyContentTemplate", typeof(DataTemplate), typeof(BusyIndicator), null);
        public static readonly DependencyProperty DisplayAfterProperty = DependencyProperty.Register("DisplayAfter", typeof(TimeSpan), typeof(BusyIndicator), new PropertyMetadata(TimeSpan.FromSeconds(0.1)));
        public static readonly DependencyProperty OverlayStyleProperty = DependencyProperty.Register("OverlayStyle", typeof(Style), typeof(BusyIndicator), null);
        public static readonly DependencyProperty ProgressBarStyleProperty = DependencyProperty.Register("ProgressBarStyle", typeof(Style), typeof(BusyIndicator), null);

        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
        public object BusyContent { get { return GetValue(BusyContentProperty); } set { SetValue(BusyContentProperty, value); } }
        public DataTemplate BusyContentTemplate { get { return (DataTemplate)GetValue(BusyContentTemplateProperty); } set { SetValue(BusyContentTemplateProperty, value); } }
        public TimeSpan DisplayAfter { get { return (TimeSpan)GetValue(DisplayAfterProperty); } set { SetValue(DisplayAfterProperty, value); } }
        public Style OverlayStyle { get { return (Style)GetValue(OverlayStyleProperty); } set { SetValue(OverlayStyleProperty, value); } }
        public Style ProgressBarStyle { get { return (Style)GetValue(ProgressBarStyleProperty); } set { SetValue(ProgressBarStyleProperty, value); } }
    }
}

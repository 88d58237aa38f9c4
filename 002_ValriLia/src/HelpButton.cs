/*
 * Shows a clickable text element from the control's template and, on a left-button release over
 * it, constructs a HelpDialog from its Title, Description and HelpImage values. All four strings
 * are dependency properties, so markup can set or bind them before the template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;


namespace ValriLia
{
    public class HelpButton : Control
    {
        /// <summary>
        /// Text element named "howbutton" in the applied template; it is assigned in
        /// OnApplyTemplate and is where the click handler is attached.
        /// </summary>
        TextBlock m_howbutton;

        public string Title
        {
            get { return (string)GetValue(HelpButton.TitleProperty); }
            set { SetValue(HelpButton.TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(HelpButton.DescriptionProperty); }
            set { SetValue(HelpButton.DescriptionProperty, value); }
        }

        public string HelpImage
        {
            get { return (string)GetValue(HelpButton.HelpImageProperty); }
            set { SetValue(HelpButton.HelpImageProperty, value); }
        }
        
        public string DisplayText
        {
            get { return (string)GetValue(HelpButton.DisplayTextProperty); }
            set { SetValue(HelpButton.DisplayTextProperty, value); }
        }

        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(HelpButton), new PropertyMetadata(null));
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(HelpButton), new PropertyMetadata(null));
        public static DependencyProperty HelpImageProperty = DependencyProperty.Register("HelpImage", typeof(string), typeof(HelpButton), new PropertyMetadata(null));
        /// <summary>
        /// DisplayText defaults to "?", so the template element shows a question mark unless markup
        /// sets another value; the other three default to null.
        /// </summary>
        public static DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(HelpButton), new PropertyMetadata("?", null));

        public HelpButton()
        {
            // Makes the framework look up the default style and template keyed by this type.
            this.DefaultStyleKey = typeof(HelpButton);
        }

        /// <summary>
        /// Occurs when control template is applied
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_howbutton = this.GetTemplateChild("howbutton") as TextBlock;
            // The text is copied once, when the template is applied.
            m_howbutton.Text = DisplayText; 

            m_howbutton.MouseLeftButtonUp += new MouseButtonEventHandler(m_howbutton_MouseLeftButtonUp);

        }

        void m_howbutton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog receives whatever the three properties hold at click time, null included.
            new HelpDialog(Title, Description, HelpImage);
        }
    }
}

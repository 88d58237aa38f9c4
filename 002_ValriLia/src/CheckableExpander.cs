/*
 * Pairs a check box with an expander, both taken from the control's template, so the expander can
 * only be used while the box is checked. The IsChecked dependency property holds the state. The
 * template check box writes into it, and its change callback calls updateVisual, which pushes the
 * value back to the check box, enables or disables the expander and sets IsExpanded to match.
 * IsExpanded in turn drives the template expander, and the expander's own Expanded event sets
 * IsExpanded back to true and raises Expended. Template parts are found in OnApplyTemplate, or in
 * OnLoaded if no template has been applied yet; until then both property callbacks only store the
 * value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public class CheckableExpander : HeaderedContentControl
    {
        public CheckableExpander()
        {
            // Keys the default style to this type, so the control gets its own template with the
            // Checker and ExpanderCT parts instead of HeaderedContentControl's.
            this.DefaultStyleKey = typeof(CheckableExpander);
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        #region 外表

        CheckBox m_Checker;
        Expander m_Expander;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are wired only while m_Checker is null, so applying the template again does
            // not attach the handlers a second time, and the fields keep the parts found the first
            // time.
            if (m_Checker == null)
            {
                try
                {
                    this.m_Checker = this.GetTemplateChild("Checker") as CheckBox;
                    this.m_Checker.Unchecked += new RoutedEventHandler(m_Checker_Unchecked);
                    this.m_Checker.Checked += new RoutedEventHandler(m_Checker_Checked);

                    this.m_Expander = this.GetTemplateChild("ExpanderCT") as Expander;
                    this.m_Expander.Expanded += new RoutedEventHandler(_Expander_Expanded);

                    // Applies an IsChecked value set before the template existed, because
                    // IsCheckedChanged returned early while m_Checker was still null.
                    this.updateVisual();
                }
                catch
                { }
            }
        }

        public event RoutedEventHandler Expended;
        void _Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Keeps IsExpanded in step when the user opens the expander; IsExpandedChanged then
            // writes true to an expander that is already expanded.
            this.IsExpanded = true;
            try
            {
                // Sender and arguments are passed as null, and the catch swallows any exception
                // from the call, including the one raised when no handler is subscribed.
                this.Expended(null, null);
            }
            catch { }
        }


        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This is a defensive guard against poorly designed parent templates.  Without some guard
            // some scripts can cause this control to invoke OnLoaded without having invoked its OnApplyTemplate.
            if (m_Checker == null)
            {
                // Ensure all templates are parts are set.
                try
                {
                    if (m_Checker == null)
                        m_Checker = this.GetTemplateChild("Checker") as CheckBox;
                    this.m_Checker.Unchecked += new RoutedEventHandler(m_Checker_Unchecked);
                    this.m_Checker.Checked += new RoutedEventHandler(m_Checker_Checked);
                    
                    if (m_Expander == null)
                        this.m_Expander = this.GetTemplateChild("ExpanderCT") as Expander;
                    this.m_Expander.Expanded += new RoutedEventHandler(_Expander_Expanded);
                    this.updateVisual();
                }
                catch
                {
                }

            }
            
        }

        void m_Checker_Checked(object sender, RoutedEventArgs e)
        {
            // Writing the property runs IsCheckedChanged, which sets the check box to the value it
            // already has, so Checked is not raised again and there is no loop.
            this.IsChecked = true;
        }

        void m_Checker_Unchecked(object sender, RoutedEventArgs e)
        {
            this.IsChecked = false;
        }


        #endregion

        #region 变量

        public bool IsChecked
        {
            get
            {
                return (bool)this.GetValue(IsCheckedProperty);
            }

            set
            {
                this.SetValue(IsCheckedProperty, value);
            }
        }
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckableExpander), new PropertyMetadata(new PropertyChangedCallback(IsCheckedChanged)));
        private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CheckableExpander s = d as CheckableExpander;
            // Before the template parts are found, the new value is only stored; updateVisual in
            // OnApplyTemplate or OnLoaded applies it later.
            if (s.m_Checker == null)
                return;
            s.updateVisual();
        }

        public bool IsExpanded
        {
            get
            {
                return (bool)this.GetValue(IsExpandedProperty);
            }

            set
            {
                this.SetValue(IsExpandedProperty, value);
            }
        }
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(CheckableExpander), new PropertyMetadata(new PropertyChangedCallback(IsExpandedChanged)));
        private static void IsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CheckableExpander s = d as CheckableExpander;
            // Until the parts are found, the value stays on this control; it reaches the expander
            // once updateVisual sets IsExpanded to a different value.
            if (s.m_Checker == null)
                return;
            s.m_Expander.IsExpanded = (bool)e.NewValue;
        }

        #endregion

        /// <summary>
        /// Example: when IsChecked becomes true, the check box is checked, the expander is enabled
        /// and IsExpanded becomes true, and IsExpandedChanged then opens it. Unchecking collapses
        /// and disables the expander, so a separately set IsExpanded is overwritten each time this
        /// runs.
        /// </summary>
        private void updateVisual()
        {
            try
            {
                if (IsChecked == true)
                {
                    this.m_Checker.IsChecked = true;
                    this.m_Expander.IsEnabled = true;
                    this.IsExpanded = true;
                }
                else
                {
                    this.m_Checker.IsChecked = false;
                    this.m_Expander.IsEnabled = false;
                    this.IsExpanded = false;
                }
            }
            catch { }
        }



    }
}

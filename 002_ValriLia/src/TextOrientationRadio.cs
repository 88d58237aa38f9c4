/*
 * Four-way picker over TextAlignment built from four template ToggleButtons, with SelectedAlign as
 * its value. The buttons map to values by a fixed table: LeftButton gives Center, CenterButton
 * gives Left, RightButton gives Right, and RTLButton gives Justify. updateVisual applies the same
 * table in reverse: it checks and disables the button for the current value and enables the rest.
 * Parts are assigned in OnApplyTemplate with the RTL button last, and its setter runs the first
 * redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace ValriLia
{
    public class TextOrientationRadio : Control
    {
        private ToggleButton _LeftButton;

        /// <summary>
        /// Setter attaches the click handler only when the template supplies the part.
        /// </summary>
        private ToggleButton m_LeftButton
        {
            get { return _LeftButton; }
            set
            {
                _LeftButton = value;
                if (_LeftButton != null)
                {
                    _LeftButton.Click += new RoutedEventHandler(_LeftButton_Click);
                }
            }
        }

        /// <summary>
        /// The template part named LeftButton stands for Center, not Left; updateVisual checks this
        /// button when SelectedAlign is Center.
        /// </summary>
        void _LeftButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedAlign = TextAlignment.Center;
        }

        private ToggleButton _CenterButton;

        private ToggleButton m_CenterButton
        {
            get { return _CenterButton; }
            set
            {
                _CenterButton = value;
                if (_CenterButton != null)
                {
                    _CenterButton.Click += new RoutedEventHandler(_CenterButton_Click);
                }
            }
        }

        /// <summary>
        /// The part named CenterButton stands for Left, and updateVisual checks it for Left.
        /// </summary>
        void _CenterButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedAlign = TextAlignment.Left;
        }

        private ToggleButton _RightButton;

        private ToggleButton m_RightButton
        {
            get { return _RightButton; }
            set
            {
                _RightButton = value;
                if (_RightButton != null)
                {
                    _RightButton.Click += new RoutedEventHandler(_RightButton_Click);
                }
            }
        }

        void _RightButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedAlign = TextAlignment.Right;
        }

        private ToggleButton _RTLButton;

        private ToggleButton m_RTLButton
        {
            get { return _RTLButton; }
            set
            {
                _RTLButton = value;
                if (_RTLButton != null)
                {
                    _RTLButton.Click += new RoutedEventHandler(_RTLButton_Click);
                    // RTL is assigned last in OnApplyTemplate, so the other three parts exist for
                    // this first redraw.
                    updateVisual();
                }
            }
        }

        void _RTLButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedAlign = TextAlignment.Justify;
        }

        public TextOrientationRadio()
        {
            this.DefaultStyleKey = typeof(TextOrientationRadio);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_LeftButton = GetTemplateChild("LeftButton") as ToggleButton;
            m_CenterButton = GetTemplateChild("CenterButton") as ToggleButton;
            m_RightButton = GetTemplateChild("RightButton") as ToggleButton;
            m_RTLButton = GetTemplateChild("RTLButton") as ToggleButton;
        }

        public static readonly DependencyProperty SelectedAlignProperty = DependencyProperty.Register("SelectedAlign", typeof(TextAlignment), typeof(TextOrientationRadio), new PropertyMetadata(SelectedAlignChanged));
        public TextAlignment SelectedAlign
        {
            get { return (TextAlignment)GetValue(SelectedAlignProperty); }
            set { SetValue(SelectedAlignProperty, value); }
        }
        private static void SelectedAlignChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Skips redraws before the template parts are in place; the RTL setter draws the
            // current value once they are.
            TextOrientationRadio _this = d as TextOrientationRadio; if (_this.m_RightButton == null) return;
            _this.updateVisual();
        }
        private void updateVisual()
        {
            // One branch per value, following the button table; checking and disabling the chosen
            // button keeps it from being clicked off.
            if (SelectedAlign == TextAlignment.Center)
            {
                m_LeftButton.IsChecked = true;
                m_RightButton.IsChecked = false;
                m_CenterButton.IsChecked = false;
                m_RTLButton.IsChecked = false;
                m_LeftButton.IsEnabled = false;
                m_RightButton.IsEnabled = true;
                m_CenterButton.IsEnabled = true;
                m_RTLButton.IsEnabled = true;
            }
            else if (SelectedAlign == TextAlignment.Left)
            {
                m_LeftButton.IsChecked = false;
                m_RightButton.IsChecked = false;
                m_CenterButton.IsChecked = true;
                m_LeftButton.IsEnabled = true;
                m_RightButton.IsEnabled = true;
                m_CenterButton.IsEnabled = false;
                m_RTLButton.IsEnabled = true;
                m_RTLButton.IsChecked = false;
            }
            else if (SelectedAlign == TextAlignment.Justify)
            {
                m_LeftButton.IsChecked = false;
                m_RightButton.IsChecked = false;
                m_CenterButton.IsChecked = false;
                m_LeftButton.IsEnabled = true;
                m_RightButton.IsEnabled = true;
                m_CenterButton.IsEnabled = true;
                m_RTLButton.IsEnabled = false;
                m_RTLButton.IsChecked = true;
            }
            else
            {
                // Right, and any value not matched above, selects the right button.
                m_LeftButton.IsChecked = false;
                m_RightButton.IsChecked = true;
                m_CenterButton.IsChecked = false;
                m_LeftButton.IsEnabled = true;
                m_RightButton.IsEnabled = false;
                m_CenterButton.IsEnabled = true;
                m_RTLButton.IsEnabled = true;
                m_RTLButton.IsChecked = false;
            }
        }
    }
}

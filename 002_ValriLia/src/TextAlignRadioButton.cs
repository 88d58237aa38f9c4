/*
 * Three-way alignment picker built from three ToggleButtons in its template and kept in step with
 * the SelectedAlign dependency property. Each button's Click sets SelectedAlign, and the change
 * callback redraws. Afterwards the selected button is checked and disabled, while the others are
 * enabled and unchecked. OnApplyTemplate assigns the buttons left, center, right, and the
 * right-button setter triggers the first redraw, so all three are present when it runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace ValriLia
{
    public class TextAlignRadioButton : Control
    {
        private ToggleButton _LeftButton;

        /// <summary>
        /// Setter attaches the click handler when the template supplies the part; a null part is
        /// stored without a handler.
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

        void _LeftButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedAlign = TextAlignment.Left;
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

        void _CenterButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedAlign = TextAlignment.Center;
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
                    // First redraw happens here because right is assigned last in OnApplyTemplate,
                    // so left and center are already set.
                    updateVisual();
                }
            }
        }

        void _RightButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedAlign = TextAlignment.Right;
        }



        public TextAlignRadioButton()
        {
            this.DefaultStyleKey = typeof(TextAlignRadioButton);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_LeftButton = GetTemplateChild("LeftButton") as ToggleButton;
            m_CenterButton = GetTemplateChild("CenterButton") as ToggleButton;
            m_RightButton = GetTemplateChild("RightButton") as ToggleButton;
        }

        public static readonly DependencyProperty SelectedAlignProperty = DependencyProperty.Register("SelectedAlign", typeof(TextAlignment), typeof(TextAlignRadioButton), new PropertyMetadata(SelectedAlignChanged));
        public TextAlignment SelectedAlign
        {
            get { return (TextAlignment)GetValue(SelectedAlignProperty); }
            set { SetValue(SelectedAlignProperty, value); }
        }
        private static void SelectedAlignChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Waits for the right button, the last part assigned, before redrawing.
            TextAlignRadioButton _this = d as TextAlignRadioButton; if (_this.m_RightButton == null) return;
            _this.updateVisual();
        }
        private void updateVisual()
        {
            // Disabling the checked button means a click cannot toggle the current choice off.
            if (SelectedAlign == TextAlignment.Left)
            {
                m_LeftButton.IsChecked = true;
                m_RightButton.IsChecked = false;
                m_CenterButton.IsChecked = false;
                m_LeftButton.IsEnabled = false;
                m_RightButton.IsEnabled = true;
                m_CenterButton.IsEnabled = true; ;

            }
            else if (SelectedAlign == TextAlignment.Center)
            {
                m_LeftButton.IsChecked = false;
                m_RightButton.IsChecked = false;
                m_CenterButton.IsChecked = true;
                m_LeftButton.IsEnabled = true; ;
                m_RightButton.IsEnabled = true;
                m_CenterButton.IsEnabled = false;
            }
            else
            {
                // Any value other than Left or Center, including Justify, shows the right button
                // as selected.
                m_LeftButton.IsChecked = false;
                m_RightButton.IsChecked = true;
                m_CenterButton.IsChecked = false;
                m_LeftButton.IsEnabled = true;
                m_RightButton.IsEnabled = false;
                m_CenterButton.IsEnabled = true;
            }
        }
    }
}

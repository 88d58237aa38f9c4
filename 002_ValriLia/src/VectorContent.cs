/*
 * Shows vector artwork supplied as XAML text in Data.Data. The text is screened against a pattern,
 * then parsed with XamlReader into a Panel. If Helps.validation accepts the Panel, it goes into
 * the template's content host. The template's CompositeTransform then maps a clip rectangle
 * (TranX, TranY, ClipWidth, ClipHeight) onto the control's Width and Height. Loading runs when the
 * template is applied and on each later non-null Data change; the four clip properties only
 * rescale.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Text.RegularExpressions;

namespace ValriLia
{
    public class VectorContent : Control
    {
        public VectorContent()
        {
            this.DefaultStyleKey = typeof(VectorContent);
        }
        /// <summary>
        /// Template parts; both stay null until OnApplyTemplate, and the clip callbacks do nothing
        /// before then.
        /// </summary>
        ContentControl m_CT;
        CompositeTransform trans;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_CT = GetTemplateChild("CT") as ContentControl;
            trans = GetTemplateChild("trans") as CompositeTransform;
            initpicbclass();
        }
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(VectorResource), typeof(VectorContent), new PropertyMetadata(DataChanged));
        public VectorResource Data
        {
            get { return (VectorResource)GetValue(DataProperty); }
            set
            { SetValue(DataProperty, value); }
        }
        private static void DataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VectorContent _this = d as VectorContent;
            // Setting Data to null leaves the previous artwork in place.
            if (_this.m_CT != null && e.NewValue != null)
            {
                _this.initpicbclass();
            }
        }
        public static readonly DependencyProperty TranXProperty = DependencyProperty.Register("TranX", typeof(double), typeof(VectorContent), new PropertyMetadata(TranXChanged));
        public double TranX
        {
            get { return (double)GetValue(TranXProperty); }
            set
            { SetValue(TranXProperty, value); }
        }
        private static void TranXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VectorContent _this = d as VectorContent;
            // Each clip property change recomputes the whole transform from all four current
            // values.
            if (_this.m_CT != null && _this.trans != null) _this.updatescale();
        }
        public static readonly DependencyProperty TranYProperty = DependencyProperty.Register("TranY", typeof(double), typeof(VectorContent), new PropertyMetadata(TranYChanged));
        public double TranY
        {
            get { return (double)GetValue(TranYProperty); }
            set
            { SetValue(TranYProperty, value); }
        }
        private static void TranYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VectorContent _this = d as VectorContent;
            if (_this.m_CT != null && _this.trans != null) _this.updatescale();
        }
        public static readonly DependencyProperty ClipWidthProperty = DependencyProperty.Register("ClipWidth", typeof(double), typeof(VectorContent), new PropertyMetadata(ClipWidthChanged));
        public double ClipWidth
        {
            get { return (double)GetValue(ClipWidthProperty); }
            set
            { SetValue(ClipWidthProperty, value); }
        }
        private static void ClipWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VectorContent _this = d as VectorContent;
            if (_this.m_CT != null && _this.trans != null) _this.updatescale();
        }
        public static readonly DependencyProperty ClipHeightProperty = DependencyProperty.Register("ClipHeight", typeof(double), typeof(VectorContent), new PropertyMetadata(ClipHeightChanged));
        public double ClipHeight
        {
            get { return (double)GetValue(ClipHeightProperty); }
            set
            { SetValue(ClipHeightProperty, value); }
        }
        private static void ClipHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VectorContent _this = d as VectorContent;
            if (_this.m_CT != null && _this.trans != null) _this.updatescale();
        }
        private void updatescale()
        {
            // A zero clip side would divide by zero, so the transform stays unchanged until both
            // sides are nonzero.
            if (ClipHeight == 0 || ClipWidth == 0) return;
            // Scales the clip rectangle to the control size and shifts its corner to the origin.
            // Width 200, ClipWidth 50 and TranX 10 give ScaleX 4 and TranslateX -40, so x from 10
            // to 60 fills 0 to 200.
            trans.ScaleX = this.Width / ClipWidth;
            trans.ScaleY = this.Height / ClipHeight;
            trans.TranslateX = -TranX * trans.ScaleX;
            trans.TranslateY = -TranY * trans.ScaleY;
        }
        void initpicbclass()
        {
            // Null or empty text loads nothing and keeps the current content.
            if (Data == null) return;
            if (Data.Data == null) return;
            if (Data.Data == "") return;
            try
            {
                // Text is lowercased before matching, so the listed words are found in any case. A
                // match throws into the catch below, which shows the message and loads nothing.
                if(Regex.IsMatch(Data.Data.ToLower(), @"[{}\\()]|bind|script|button|source|mouse|click|stat|key|each|alert|mess"))
                {
                    throw new Exception("矢量代码中包含非法字符");
                }
                // The cast yields null when the root element is not a Panel, and that value still
                // goes to Helps.validation.
                Panel hg = XamlReader.Load(Data.Data) as Panel;
                // Content is replaced and rescaled only when Helps.validation returns true;
                // otherwise the old content stays.
                if (Helps.validation(hg))
                {
                    m_CT.Content = hg;
                    updatescale();
                }
                // Runs whether or not the new content was accepted.
                this.IsEnabled = true;
                this.UpdateLayout();
            }
            catch (Exception err)
            {
                // Parse errors and a pattern match both end here, with the exception message shown
                // in a message box after a fixed prefix.
                MessageBox.Show("代码错误!" + err.Message);
            }
        }
    }
}

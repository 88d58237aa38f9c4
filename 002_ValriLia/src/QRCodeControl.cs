/*
 * A templated control that shows Text as a QR code image in the template's EWMPreview Image. The
 * image is regenerated whenever Text changes after the template has been applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriLia
{
    public class QRCodeControl : Control
    {
        /// <summary>
        /// 模板元素
        /// </summary>
        private Image m_EWMPreview;

        public QRCodeControl()
        {
            this.DefaultStyleKey = typeof(QRCodeControl);
        }

        /// <summary>
        /// 加载模板
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain an Image named EWMPreview. The first render happens here,
            // because Text changes made before this point are skipped.
            this.m_EWMPreview = this.GetTemplateChild("EWMPreview") as System.Windows.Controls.Image;
            updatVisual();
        }

        /// <summary>
        /// 获取或设置需要生成二维码的文本
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Text属性的值改变时调用
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QRCodeControl source = d as QRCodeControl;
            // Changes that arrive before the template is applied are ignored here; OnApplyTemplate
            // renders the current Text instead.
            if (source.m_EWMPreview == null)
            {
                return;
            }
            source.updatVisual();
        }

        private void updatVisual()
        {
            // Uses the explicitly set Width and Height, which are NaN unless assigned, not the
            // rendered size.
            this.m_EWMPreview.Source = Helps.GenerateEWM(this.Text, this.Width,this.Height, Colors.Black);
        }

        #region 依赖属性
        /// <summary>
        /// Setters and bindings both trigger the change callback. No default value is given, so
        /// Text starts as null.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(QRCodeControl),
            new PropertyMetadata(TextPropertyChanged));
        #endregion
    }
}

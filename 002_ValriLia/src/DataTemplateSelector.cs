/*
 * Turns a content control into a template selector. Whenever Content changes, the control asks the
 * virtual SelectTemplate for a DataTemplate and sets it as its ContentTemplate. The base selector
 * returns null, and DataTypeSelector maps layer container types to templates assigned from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public abstract class DataTemplateSelector : ContentControl
    {
        public virtual DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // Base handling runs first and then the template is replaced, so every new content
            // value, including null, gets a fresh selection.
            base.OnContentChanged(oldContent, newContent);

            ContentTemplate = SelectTemplate(newContent, this);
        }
    }

    /// <summary>
    /// 不同数据类型加载不同的模板选项
    /// </summary>
    public sealed class DataTypeSelector : DataTemplateSelector
    {
        public DataTemplate ImageTemplate
        {
            get;
            set;
        }
        public DataTemplate VectorTemplate
        {
            get;
            set;
        }
        public DataTemplate TextTemplate
        {
            get;
            set;
        }
        public DataTemplate FolderTemplate { get; set; }
        public DataTemplate ShaderTemplate { get; set; }
        public DataTemplate IndexPaperTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The first matching type check wins, so if one container type derives from another
            // listed later, the earlier template is used. Null or an unlisted type gives a null
            // template.
            if (item != null)
            {
                if (item is TextContainer)
                {
                    return TextTemplate;
                }
                else if (item is ImageContainer)
                {
                    return ImageTemplate;
                }
                else if (item is VectorContainer)
                {
                    return VectorTemplate;
                }
                else if (item is PathContainer)
                {
                    return ShaderTemplate;
                }     
                else if (item is FolderContainer)
                {
                    return FolderTemplate;
                }
                else if (item is PaperContainer)
                {
                    return IndexPaperTemplate;
                }
            }

            return null;
        }
    }
}

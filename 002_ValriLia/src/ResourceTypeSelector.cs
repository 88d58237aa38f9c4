/*
 * Chooses a resource list template by the item's runtime type, testing types in a fixed order so
 * the first match wins. Null and unlisted types give null. ResourceData is the only type split
 * further, by whether its ResourceObject is present.
 */
using System.Windows;
using System.Windows.Controls;
using ValriLia.Web.Models;

namespace ValriLia
{


    public sealed class ResourceTypeSelector : DataTemplateSelector
    {
        public DataTemplate ImageResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate MediaResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate VectorResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate PaperResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate PathResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate ResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate UserFavariteTemplate
        {
            get;
            set;
        }
        public DataTemplate FontResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate SelfResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate ReleaseResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate GradientResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate LoadedResourceTemplate
        {
            get;
            set;
        }
        public DataTemplate WaiImageResourceTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                // BaseImage is tested before every other type, so any item that is also one of the
                // later types still gets the image template.
                if (item is BaseImage)
                {
                    return ImageResourceTemplate;
                }
                else if (item is MediaResource)
                {
                    return MediaResourceTemplate;
                }
                else if (item is VectorResource)
                {
                    return VectorResourceTemplate;
                }
                else if (item is FontClass)
                {
                    return FontResourceTemplate;
                }
                else if (item is PathResource)
                {
                    return PathResourceTemplate;
                }
                else if (item is GradientResource)
                {
                    return GradientResourceTemplate;
                }
                else if (item is Paper)
                {
                    return PaperResourceTemplate;
                }
                else if (item is ResourceData)
                {
                    // A ResourceData with a ResourceObject uses the loaded template; with a null
                    // ResourceObject it falls back to the self template.
                    if ((item as ResourceData).ResourceObject != null)
                    {
                        return LoadedResourceTemplate;
                    }
                    return SelfResourceTemplate;
                }
                else if (item is waiImage)
                {
                    return WaiImageResourceTemplate;
                }
                else if (item is UserFavarite)
                {
                    return UserFavariteTemplate;
                }
            }
            return null;
        }
    }
}

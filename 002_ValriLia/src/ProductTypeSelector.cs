/*
 * Chooses a product list template: Product, Favarite and UploadPSD items each map to a template
 * set from markup, and anything else gets null.
 */
using System.Windows.Controls;
using System.Windows;
using ValriLia.Web.Models;

namespace ValriLia
{
    public sealed class ProductTypeSelector : DataTemplateSelector
    {
        public DataTemplate LoadedProductTemplate
        {
            get;
            set;
        }
        public DataTemplate ReleaseProductTemplate
        {
            get;
            set;
        }
        public DataTemplate SiteProductTemplate
        {
            get;
            set;
        }
        public DataTemplate PSDTemplate
        {
            get;
            set;
        }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                if (item is Product)
                {
                    Product pro = item as Product;
                    // For a Product, loaded file data takes precedence over share status. Only
                    // when FileData is null does ShareStatus 6 select the site template; every
                    // other status uses the release template.
                    if (pro.FileData != null)
                    {
                        return LoadedProductTemplate;
                    }
                    else if (pro.ShareStatus == 6)
                    {
                        return SiteProductTemplate;
                    }
                    else
                        return ReleaseProductTemplate;

                }
                else if (item is Favarite)
                {
                    return SiteProductTemplate;
                }
                else if (item is UploadPSD)
                {
                    return PSDTemplate;
                }
            }
            return null;
        }
    }
}

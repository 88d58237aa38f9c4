/*
 * Chooses which DataTemplate displays an item by testing the item's runtime type against a fixed
 * list of container types and returning the matching template property. Folder items get an extra
 * check of their contents, and selecting them also sets their selected child. A null item or an
 * unmatched type yields null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public sealed class DataTypeSelector1:DataTemplateSelector
    {
        /// <summary>
        /// 画像表記用テンプレート
        /// </summary>
        public DataTemplate ImageTemplate { get; set; }

        /// <summary>
        /// ベクタ表記用テンプレート
        /// </summary>
        public DataTemplate VectorTemplate { get; set; }

        /// <summary>
        /// テキスト表記用テンプレート
        /// </summary>
        public DataTemplate TextTemplate { get; set; }

        /// <summary>
        /// 子ノードを表記するためのテンプレート
        /// </summary>
        public DataTemplate FolderTemplate { get; set; }

        /// <summary>
        /// シェーダテンプレート
        /// </summary>
        public DataTemplate ShaderTemplate { get; set; }

        /// <summary>
        /// テーブルテンプレート
        /// </summary>
        public DataTemplate TableTemplate { get; set; }

        /// <summary>
        /// グループテンプレート
        /// </summary>
        public DataTemplate GroupTemplate { get; set; }

        /// <summary>
        /// ページ数表記用データテンプレート
        /// </summary>
        public DataTemplate IndexPaperTemplate { get; set; }

        /// <summary>
        /// Null用テンプレート
        /// </summary>
        public DataTemplate NullTemplate { get; set; }

        /// <summary>
        /// Returns whichever template property matches, so a property that was never assigned also
        /// comes back as null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            if (item != null)
            {
                // The checks run in order and the first match wins, so an item that passes more
                // than one check gets the earlier template.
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
                    // PathContainer items are shown with ShaderTemplate.
                    return ShaderTemplate;
                }
                else if (item is TableContainer)
                {
                    return TableTemplate;
                }
                else if (item is GroupContainer)
                {
                    return GroupTemplate;
                }
                else if (item is FolderContainer)
                {
                    FolderContainer folder = item as FolderContainer;
                    // A folder with no Child, or with an empty EditableContainers list, is shown
                    // with NullTemplate instead of FolderTemplate.
                    if (folder.Child == null)
                    {
                        return NullTemplate;
                    }
                    else if (folder.EditableContainers.Count == 0)
                    {
                        return NullTemplate;
                    }
                    else
                    {
                        // Each time a non-empty folder is selected, SelectedChild is set back to
                        // the first editable container. The Count check above keeps index 0 in
                        // range.
                        folder.SelectedChild = folder.EditableContainers[0];
                        return FolderTemplate;
                    }
                }
                else if(item is PaperContainer)
                {
                    return IndexPaperTemplate;
                }
            }
            // Reached for a null item or any type not tested above.
            return null;
        }
    }
}

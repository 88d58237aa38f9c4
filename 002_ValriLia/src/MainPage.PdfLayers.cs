using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValriLia
{
    public partial class MainPage
    {
        /// <summary>The text layers of the design's pages.</summary>
        List<TextFile> TextFiles
        {
            get { return viewModel.Papers.Where(p => p.Containers != null).SelectMany(p => p.Containers.Where(c => c is ITextContainer).Select(c => new TextFile(c, p))).ToList(); }
        }

        /// <summary>The image layers of the design's pages.</summary>
        List<ImageContainer> Images
        {
            get { return viewModel.Papers.Where(p => p.Containers != null).SelectMany(p => p.Containers.OfType<ImageContainer>()).ToList(); }
        }
    }

    /// <summary>How a layer is placed for lace filling: nothing special, or in the canvas's coordinates.</summary>
    public enum ContainerCellLaceExtent
    {
        None,
        FJ画布坐标
    }

    /// <summary>What a page is printed on: the material library it comes from.</summary>
    [System.Runtime.Serialization.DataContract]
    public class PaperMaterial
    {
        [System.Runtime.Serialization.DataMember]
        public int library_id { get; set; }
    }

    /// <summary>A text layer of a page, with the image layers that stand on the same page.</summary>
    public class TextFile
    {
        public TextFile(ContainerBase text, Paper paper)
        {
            ContainerText = text;
            ImageTemplateInteger = paper.Containers.OfType<ImageContainer>().Select(i => new TextFileImage { Container = i }).ToList();
        }

        public ContainerBase ContainerText { get; private set; }
        public List<TextFileImage> ImageTemplateInteger { get; private set; }
        public ContainerCellLaceExtent CellLaceExtent { get { return ContainerText.CellLaceExtent; } }
        public Size Size { get { return new Size(ContainerText.Width, ContainerText.Height); } }
    }

    /// <summary>An image layer on the page of a text layer.</summary>
    public class TextFileImage
    {
        public ContainerBase Container { get; set; }
    }
}

using System.Windows.Documents;
namespace GeneralInterFace
{
    public interface IFontClass
    {
        /// <summary>
        /// The family is a plain name string, set apart from its source.
        /// </summary>
        string FontFamily { get; set; }
        FontSource FontSource { get; set; }
    }
}

/*
 * Holds what a PSD import produces: the paper, lists of images and paths, and collected warnings.
 */
namespace ValriLia.PSDImport
{
    using System.Collections.Generic;

    public sealed class PsdImportResult
    {
        public Paper Paper;
        public List<BaseImage> Images = new List<BaseImage>();
        public List<PathResource> Paths = new List<PathResource>();
        public List<string> Warnings = new List<string>();
    }
}

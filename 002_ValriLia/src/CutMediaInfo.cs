using System.Windows;

namespace ValriLia
{
    /// <summary>
    /// One use of a media resource: the media brush that shows it and the size of the container
    /// it is shown in (MediaResource.AddUsedtolist), as CutInfo is for an image.
    /// </summary>
    public class CutMediaInfo
    {
        public CutMediaInfo(MediaBrushValue useto, Size containersize)
        {
            Useto = useto;
            Containersize = containersize;
        }

        public MediaBrushValue Useto { get; private set; }

        public Size Containersize { get; private set; }
    }
}

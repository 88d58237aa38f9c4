// Stands in for .NET Image Tools for Silverlight (ImageTools; no registry serves it): an image held as
// non-premultiplied ARGB pixels, and an image read from a file with the frames that follow the first one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ImageTools.IO;

namespace ImageTools
{
    public class ImageBase
    {
        /// <summary>Non-premultiplied 0xAARRGGBB, row by row.</summary>
        internal int[] Pixels;

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        /// <summary>How long the image is shown in an animation, in hundredths of a second.</summary>
        public int DelayTime { get; set; }

        internal void SetPixels(int width, int height, int[] pixels)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = pixels;
        }
    }

    public class ImageFrame : ImageBase
    {
    }

    public class ExtendedImage : ImageBase
    {
        readonly List<ImageFrame> frames = new List<ImageFrame>();

        /// <summary>The frames after the first one; the image itself holds the first.</summary>
        public IList<ImageFrame> Frames { get { return frames; } }

        /// <summary>Pixels per inch written into encoded files (0: the encoder's default).</summary>
        public double DensityX { get; set; }
        public double DensityY { get; set; }

        /// <summary>Decodes the stream with the first registered decoder that knows its header.</summary>
        public void SetSource(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            var bytes = data.ToArray();
            var decoder = Decoders.GetAvailableDecoders().FirstOrDefault(d => d.IsSupportedFileFormat(bytes));
            if (decoder == null)
                throw new NotSupportedException("No registered decoder reads this image.");
            frames.Clear();
            decoder.Decode(this, new MemoryStream(bytes));
        }
    }
}

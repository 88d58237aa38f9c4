// Stands in for ImageTools.IO of .NET Image Tools for Silverlight (no registry serves it): the decoder registry,
// the GIF decoder and the PNG encoder. The work is handed on to System.Drawing (libgdiplus under Mono).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ImageTools.IO
{
    public interface IImageDecoder
    {
        bool IsSupportedFileFormat(byte[] header);
        void Decode(ExtendedImage image, Stream stream);
    }

    internal interface IImageEncoder
    {
        bool IsSupportedFileExtension(string extension);
        void Encode(ExtendedImage image, Stream stream);
    }

    public static class Decoders
    {
        static readonly List<Type> decoders = new List<Type>();

        public static void AddDecoder<TDecoder>() where TDecoder : IImageDecoder, new()
        {
            lock (decoders)
                if (!decoders.Contains(typeof(TDecoder)))
                    decoders.Add(typeof(TDecoder));
        }

        internal static IEnumerable<IImageDecoder> GetAvailableDecoders()
        {
            lock (decoders)
                return decoders.Select(t => (IImageDecoder)Activator.CreateInstance(t)).ToList();
        }
    }

    /// <summary>The encoders WriteToStream chooses from by the file name's extension.</summary>
    internal static class Encoders
    {
        internal static readonly IImageEncoder[] All =
        {
            new Png.PngEncoder(),
            new GdiEncoder(ImageFormat.Jpeg, "jpg", "jpeg"),
            new GdiEncoder(ImageFormat.Gif, "gif"),
            new GdiEncoder(ImageFormat.Bmp, "bmp"),
        };
    }

    internal class GdiEncoder : IImageEncoder
    {
        readonly ImageFormat format;
        readonly string[] extensions;

        public GdiEncoder(ImageFormat format, params string[] extensions)
        {
            this.format = format;
            this.extensions = extensions;
        }

        public bool IsSupportedFileExtension(string extension)
        {
            return extensions.Contains(extension.TrimStart('.').ToLowerInvariant());
        }

        public void Encode(ExtendedImage image, Stream stream)
        {
            using (var bitmap = Gdi.ToBitmap(image))
            {
                if (image.DensityX > 0 && image.DensityY > 0)
                    bitmap.SetResolution((float)image.DensityX, (float)image.DensityY);
                if (format.Guid == ImageFormat.Jpeg.Guid)
                    FluxJpeg.Core.Encoder.JpegEncoder.Save(bitmap, stream, -1, image.DensityX, image.DensityY);
                else if (stream.CanSeek)
                {
                    bitmap.Save(stream, format);
                }
                else
                {
                    var buffer = new MemoryStream();
                    bitmap.Save(buffer, format);
                    buffer.WriteTo(stream);
                }
            }
        }
    }

    /// <summary>Copies pixels between ImageTools images and System.Drawing bitmaps (both non-premultiplied ARGB).</summary>
    internal static class Gdi
    {
        internal static Bitmap ToBitmap(ImageBase image)
        {
            var bitmap = new Bitmap(Math.Max(1, image.PixelWidth), Math.Max(1, image.PixelHeight), PixelFormat.Format32bppArgb);
            if (image.PixelWidth == 0 || image.PixelHeight == 0)
                return bitmap;
            var data = bitmap.LockBits(new Rectangle(0, 0, image.PixelWidth, image.PixelHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < image.PixelHeight; y++)
                Marshal.Copy(image.Pixels, y * image.PixelWidth, data.Scan0 + y * data.Stride, image.PixelWidth);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        internal static void CopyFrom(Bitmap bitmap, ImageBase image)
        {
            int w = bitmap.Width, h = bitmap.Height;
            var pixels = new int[w * h];
            using (var argb = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(argb))
                {
                    g.Clear(Color.Transparent);
                    g.DrawImage(bitmap, new Rectangle(0, 0, w, h), 0, 0, w, h, GraphicsUnit.Pixel);
                }
                var data = argb.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * w, w);
                argb.UnlockBits(data);
            }
            image.SetPixels(w, h, pixels);
        }
    }
}

namespace ImageTools.IO.Png
{
    public class PngEncoder : IImageEncoder
    {
        readonly GdiEncoder encoder = new GdiEncoder(ImageFormat.Png, "png");

        public bool IsSupportedFileExtension(string extension) { return encoder.IsSupportedFileExtension(extension); }

        public void Encode(ExtendedImage image, Stream stream) { encoder.Encode(image, stream); }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder : IImageDecoder
    {
        const int FrameDelayTag = 0x5100;

        /// <summary>The frame's delay: the property lists every frame's, or (libgdiplus) the selected frame's alone.</summary>
        static int Delay(Bitmap gif, int frame)
        {
            if (!gif.PropertyIdList.Contains(FrameDelayTag))
                return 0;
            var value = gif.GetPropertyItem(FrameDelayTag).Value;
            int index = value.Length / 4 > frame ? frame : 0;
            return value.Length >= 4 * (index + 1) ? BitConverter.ToInt32(value, index * 4) : 0;
        }

        public bool IsSupportedFileFormat(byte[] header)
        {
            return header.Length >= 6 && header[0] == 'G' && header[1] == 'I' && header[2] == 'F' && header[3] == '8';
        }

        /// <summary>The first frame goes into the image itself, each later frame into Frames, with its delay.</summary>
        public void Decode(ExtendedImage image, Stream stream)
        {
            using (var gif = new Bitmap(stream))
            {
                var dimension = new FrameDimension(gif.FrameDimensionsList[0]);
                int count = gif.GetFrameCount(dimension);
                for (int i = 0; i < count; i++)
                {
                    gif.SelectActiveFrame(dimension, i);
                    ImageBase target = i == 0 ? (ImageBase)image : new ImageFrame();
                    Gdi.CopyFrom(gif, target);
                    target.DelayTime = Delay(gif, i);
                    if (i > 0)
                        image.Frames.Add((ImageFrame)target);
                }
            }
        }
    }
}

using System.IO;

namespace ValriLia
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Every byte of the stream, from its start when it can seek (its position is left as it
        /// was, so the stream can still be handed on), else from where it stands to its end.
        /// </summary>
        public static byte[] GetAllBytes(this Stream stream)
        {
            long position = stream.CanSeek ? stream.Position : 0;
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            if (stream.CanSeek)
            {
                stream.Position = position;
            }
            return memory.ToArray();
        }
    }
}

using System.Text;

namespace ValriLia.GB2312
{
    /// <summary>
    /// The GB2312 (code page 936) encoding of the configuration and resource text files. The
    /// work is handed on to the runtime's own code page 936, so every Encoding call (including
    /// the decoders and encoders that StreamReader and StreamWriter keep between buffers) gives
    /// what that code page gives.
    /// </summary>
    public class GB2312Encoding : Encoding
    {
        static readonly Encoding gb2312 = Encoding.GetEncoding(936);

        public GB2312Encoding()
            : base(936)
        {
        }

        public override string WebName
        {
            get { return gb2312.WebName; }
        }

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return gb2312.GetByteCount(chars, index, count);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return gb2312.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return gb2312.GetCharCount(bytes, index, count);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            return gb2312.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        public override int GetMaxByteCount(int charCount)
        {
            return gb2312.GetMaxByteCount(charCount);
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return gb2312.GetMaxCharCount(byteCount);
        }

        public override Decoder GetDecoder()
        {
            return gb2312.GetDecoder();
        }

        public override Encoder GetEncoder()
        {
            return gb2312.GetEncoder();
        }
    }
}

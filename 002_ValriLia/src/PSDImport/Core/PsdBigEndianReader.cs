/*
 * Reads big-endian integers, floats, four-byte signatures, UTF-16 strings and Pascal strings from
 * a caller-supplied stream, so the parser and PsdDocument's lazy pixel loader can walk the file.
 * The numeric and signature reads go through Fill into one shared 8-byte buffer, so each value is
 * decoded before the next read overwrites it. Position, Seek and Skip move the same stream that
 * the reads advance. Short reads are retried until filled, and running out of data throws
 * EndOfStreamException.
 */
using System;
using System.IO;
using System.Text;

namespace ValriLia.PSDImport.Core
{
    /// <summary>
    /// PSD 二进制大端序读取器
    /// </summary>
    internal sealed class PsdBigEndianReader : IDisposable
    {
        private readonly Stream _stream;
        /// <summary>
        /// Scratch buffer shared by every fixed-size read. It is sized for the widest value, an
        /// 8-byte double.
        /// </summary>
        private readonly byte[] _buf = new byte[8];

        /// <summary>当前流位置</summary>
        public long Position { get { return _stream.Position; } }
        public long Length { get { return _stream.Length; } }

        public PsdBigEndianReader(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            _stream = stream;
        }

        public Int16 ReadInt16()
        {
            Fill(2);
            // Example: bytes 0xFF 0xFE combine to 0xFFFE, and the Int16 cast reinterprets that as
            // -2.
            return (Int16)((_buf[0] << 8) | _buf[1]);
        }

        public UInt16 ReadUInt16()
        {
            Fill(2);
            return (UInt16)((_buf[0] << 8) | _buf[1]);
        }

        public Int32 ReadInt32()
        {
            Fill(4);
            // Shifting the first byte into bit 24 lets int wraparound carry the sign. Example:
            // bytes 0x80 0x00 0x00 0x01 give -2147483647.
            return (_buf[0] << 24) | (_buf[1] << 16) | (_buf[2] << 8) | _buf[3];
        }

        public UInt32 ReadUInt32()
        {
            Fill(4);
            return ((UInt32)_buf[0] << 24) | ((UInt32)_buf[1] << 16) | ((UInt32)_buf[2] << 8) | _buf[3];
        }

        public Int64 ReadInt64()
        {
            UInt32 hi = ReadUInt32();
            UInt32 lo = ReadUInt32();
            // hi is widened before the shift and lo is unsigned, so no sign extension leaks into
            // the high half.
            return ((Int64)hi << 32) | lo;
        }

        public float ReadSingle()
        {
            Fill(4);
            // Reverses the bytes because BitConverter reads host byte order, which is
            // little-endian on typical hosts.
            byte[] le = new byte[4] { _buf[3], _buf[2], _buf[1], _buf[0] };
            return BitConverter.ToSingle(le, 0);
        }

        /// <summary>读 64 位大端双精度</summary>
        public double ReadDouble()
        {
            byte[] le = new byte[8];
            Fill(8); // 读 8 字节到 _buf，再逆序
            for (int i = 0; i < 8; i++) le[i] = _buf[7 - i];
            return BitConverter.ToDouble(le, 0);
        }

        public string ReadSignature()
        {
            Fill(4);
            return Encoding.UTF8.GetString(_buf, 0, 4);
        }

        public byte ReadByte()
        {
            int b = _stream.ReadByte();
            if (b < 0) throw new EndOfStreamException("读取字节时遇到 PSD 文件结尾");
            return (byte)b;
        }

        public byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            int total = 0;
            while (total < count)
            {
                int r = _stream.Read(data, total, count - total);
                if (r <= 0) throw new EndOfStreamException("读取字节块时遇到 PSD 文件结尾");
                total += r;
            }
            return data;
        }

        public string ReadUnicodeString()
        {
            // The length counts UTF-16 code units, not bytes. Zero or a negative length returns
            // empty without reading further, and counts above ten million units are rejected
            // before any buffer is allocated.
            Int32 length = ReadInt32();
            if (length <= 0) return string.Empty;
            if (length > 10 * 1024 * 1024) throw new FormatException("Unicode 字符串长度异常: " + length);
            byte[] buffer = ReadBytes(length * 2);
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
                chars[i] = (char)((buffer[i * 2] << 8) | buffer[i * 2 + 1]);
            return new string(chars);
        }

        public string ReadPascalString(int paddedTo)
        {
            int length = ReadByte();
            byte[] buffer = ReadBytes(length);
            int read = 1 + length;
            if (paddedTo > 1)
            {
                // Pads the total bytes read, including the length byte, up to a multiple of
                // paddedTo. With length 4 and paddedTo 2, 5 bytes are read and 1 is skipped; with
                // paddedTo 4, 3 are skipped; an empty string with paddedTo 2 skips 1.
                int pad = (paddedTo - (read % paddedTo)) % paddedTo;
                if (pad > 0) Skip(pad);
            }
            return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
        }

        public void Skip(long count)
        {
            long target = _stream.Position + count;
            // Checked against Length so a bad block size fails here rather than moving the
            // position past the end.
            if (target > _stream.Length) throw new EndOfStreamException("Skip 越过文件结尾");
            _stream.Position = target;
        }

        public void Seek(long position)
        {
            _stream.Position = position;
        }

        private void Fill(int count)
        {
            int total = 0;
            while (total < count)
            {
                // Stream.Read may return fewer bytes than requested, so the loop continues until
                // count bytes sit in _buf.
                int r = _stream.Read(_buf, total, count - total);
                if (r <= 0) throw new EndOfStreamException("读取时遇到 PSD 文件结尾");
                total += r;
            }
        }

        public void Dispose()
        {
            // 流不归本类拥有，由调用方管理
        }
    }
}

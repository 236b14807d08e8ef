using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace DordaVio
{
    /// <summary>
    /// This type supports reading of primitives from the underlying stream.
    /// </summary>
    public class ByteStreamReader
    {
        private readonly Stream m_stream;
        /// <summary>
        /// Shared scratch for ReadBytes, sized for the widest primitive (8 bytes for Int64, UInt64
        /// and Double); reads on one instance must not run concurrently.
        /// </summary>
        private readonly byte[] m_valueBuffer = new byte[8];

        /// <summary>
        /// Unspecified-kind midnight 1970-01-01; ReadDateTime adds whole seconds to it, so 86400
        /// yields 1970-01-02.
        /// </summary>
        static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Exception fallbacks make a byte above 0x7F throw instead of decoding to a replacement
        /// character.
        /// </summary>
        private static readonly System.Text.Encoding s_asciiEncoding = System.Text.Encoding.GetEncoding(
                System.Text.Encoding.ASCII.CodePage,
                System.Text.EncoderFallback.ExceptionFallback,
                System.Text.DecoderFallback.ExceptionFallback);

        /// <summary>
        /// UTF-16 decoders with exception fallbacks, so malformed or unpaired surrogate data throws
        /// rather than being silently replaced.
        /// </summary>
        private static readonly System.Text.Encoding s_littleEndianUtf16Encoding = System.Text.Encoding.GetEncoding(
                System.Text.Encoding.Unicode.CodePage,
                System.Text.EncoderFallback.ExceptionFallback,
                System.Text.DecoderFallback.ExceptionFallback);
        private static readonly System.Text.Encoding s_bigEndianUtf16Encoding = System.Text.Encoding.GetEncoding(
                System.Text.Encoding.BigEndianUnicode.CodePage,
                System.Text.EncoderFallback.ExceptionFallback,
                System.Text.DecoderFallback.ExceptionFallback);


        /// <summary>
        /// Creates a new <see cref="ByteStreamReader"/> instance.
        /// </summary>
        /// <param name="stream">The underlying stream to read from.</param>
        /// <param name="asLittleEndian">Specifies if the primitive types in this stream are read in <b>little endian</b> order or <b>big endian</b> order.</param>
        /// <exception cref="ArgumentNullException">The stream is null.</exception>
        public ByteStreamReader(Stream stream, bool asLittleEndian)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            m_stream = stream;
            IsLittleEndian = asLittleEndian;
        }

        /// <summary>
        /// Gets a boolean indicating whether the data in the underlying stream is read as <b>little endian</b>.
        /// </summary>
        public bool IsLittleEndian { get; private set; }

        public Stream Stream
        {
            get { return m_stream; }
        }

        /// <summary>
        /// Reads a <see cref="System.Net.IPAddress"/> from the stream. IP addresses are read in <b>big endian</b> format regardless of the <see cref="IsLittleEndian"/> value.
        /// </summary>
        /// <returns>The <see cref="IPAddress"/> from the stream.</returns>
        public IPAddress ReadIPAddressInNetworkByteOrder()
        {
            // Four bytes, so only IPv4 addresses can be read; the bytes go to IPAddress in stream
            // order, with no swap for IsLittleEndian.
            byte[] bytes = new byte[4];
            ReadRawBytes(bytes);

            IPAddress address = new IPAddress(bytes);

            return address;
        }

        /// <summary>
        /// Reads a <see cref="UInt16"/> value from the stream. This method is provided for convenience since IP ports are always transmitted in <b>big endian</b> format regardless of the <see cref="IsLittleEndian"/> value.
        /// </summary>
        /// <returns>The <see cref="UInt16"/> from the stream.</returns>
        [CLSCompliant(false)]
        public UInt16 ReadIPPortFromNetworkByteOrder()
        {
            byte[] bytes = new byte[2];
            ReadRawBytes(bytes);

            // BitConverter uses host order, and NetworkToHostOrder then treats the two bytes as
            // big-endian; bytes 0x1F 0x90 give 8080.
            UInt16 value = BitConverter.ToUInt16(bytes, 0);
            // The cast through Int16 keeps the bit pattern, so ports above 32767 survive the round
            // trip.
            value = (UInt16)IPAddress.NetworkToHostOrder((Int16)value);

            return value;
        }

        /// <summary>
        /// Reads a primitive value from the stream.
        /// </summary>
        /// <typeparam name="T">The type of the primitive to be read. <b>Not all primitive types are supported by this method.</b></typeparam>
        /// <returns>The value from the stream.</returns>
        /// <exception cref="NotSupportedException">The type <typeparamref name="T"/> is not supported by this method. Only primitive types may be read.</exception>
        public unsafe T Read<T>()
            where T : struct
        {
            Object objValue;
            // Dispatch is on TypeCode, so an enum reports its underlying type's code and the final
            // cast to T unboxes the read value under that code.
            TypeCode typeCode = Type.GetTypeCode(typeof(T));

            switch (typeCode)
            {
                case TypeCode.Byte:
                    byte byteValue;
                    // Every primitive goes through ReadBytes, which swaps bytes when the requested
                    // order differs from the host's order.
                    ReadBytes(&byteValue, sizeof(byte));
                    objValue = byteValue;
                    break;
                case TypeCode.Int16:
                    Int16 int16Value;
                    ReadBytes((byte*)&int16Value, sizeof(Int16));
                    objValue = int16Value;
                    break;
                case TypeCode.SByte:
                    SByte sbyteValue;
                    ReadBytes((byte*)&sbyteValue, sizeof(SByte));
                    objValue = sbyteValue;
                    break;
                case TypeCode.UInt16:
                    UInt16 uint16Value;
                    ReadBytes((byte*)&uint16Value, sizeof(UInt16));
                    objValue = uint16Value;
                    break;
                case TypeCode.Boolean:
                    // Booleans take four bytes, any nonzero value being true, matching the
                    // writer's UInt32 encoding.
                    objValue = ReadBoolean();
                    break;
                case TypeCode.Char:
                    // One ASCII byte, not a UTF-16 code unit; a byte above 0x7F throws.
                    objValue = ReadChar();
                    break;
                case TypeCode.DateTime:
                    // Four-byte unsigned seconds since 1970, so the range ends in early 2106.
                    objValue = ReadDateTime();
                    break;
                case TypeCode.Int32:
                    Int32 int32Value;
                    ReadBytes((byte*)&int32Value, sizeof(Int32));
                    objValue = int32Value;
                    break;
                case TypeCode.UInt32:
                    UInt32 uint32Value;
                    ReadBytes((byte*)&uint32Value, sizeof(UInt32));
                    objValue = uint32Value;
                    break;
                case TypeCode.Single:
                    Single floatValue;
                    ReadBytes((byte*)&floatValue, sizeof(Single));
                    objValue = floatValue;
                    break;
                case TypeCode.Int64:
                    Int64 int64Value;
                    ReadBytes((byte*)&int64Value, sizeof(Int64));
                    objValue = int64Value;
                    break;
                case TypeCode.UInt64:
                    UInt64 uint64Value;
                    ReadBytes((byte*)&uint64Value, sizeof(UInt64));
                    objValue = uint64Value;
                    break;
                case TypeCode.Double:
                    Double doubleValue;
                    ReadBytes((byte*)&doubleValue, sizeof(Double));
                    objValue = doubleValue;
                    break;
                default:
                    string msg = String.Format(CultureInfo.InvariantCulture, "{0} is not supported", typeCode.ToString());
                    throw new NotSupportedException(msg);
            }

            // Unboxing succeeds only because each case boxes exactly the type whose TypeCode
            // matched T.
            return (T)objValue;
        }

        /// <summary>
        /// Reads the bytes from the stream where the amount of bytes read is the length of the <paramref name="data"/> array.
        /// </summary>
        /// <param name="data">The array that will receive the data read from the stream. The amount of bytes read will be the length of this array.</param>
        /// <remarks>Multiple bytes will be read from the stream but they will be returned as they exist in the stream (i.e. no <see cref="IsLittleEndian"/> conversion will be performed.</remarks>
        public void ReadRawBytes(byte[] data)
        {
            // Stream.Read may return fewer bytes than requested, so reading repeats until data is
            // full.
            int offset = 0;
            while (offset < data.Length)
            {
                int read = m_stream.Read(data, offset, data.Length - offset);
                if (read <= 0)
                    throw new InvalidDataException("There is not enough data in the stream");
                offset += read;
            }
        }

        public byte[] ReadRawBytes()
        {
            // Layout is a UInt32 byte count in the reader's byte order followed by that many raw
            // bytes.
            uint len = Read<UInt32>();
            // Checked before allocation, so a corrupt length cannot request a huge array on a
            // seekable stream.
            EnsureAvailable(len);

            byte[] arr = new byte[len];

            if (len > 0)
            {
                ReadRawBytes(arr);
            }

            return arr;
        }

        public string ReadAsciiString(int length)
        {
            if (length < 0)
            {
                throw new ArgumentException("Cannot be less than zero", nameof(length));
            }

            byte[] bytes = new byte[length];
            ReadRawBytes(bytes);

            // The field is fixed-width: all length bytes are consumed, and the string stops at the
            // first zero byte.
            int stringLength = length;

            for (int i = 0; i < length; ++i)
            {
                if (bytes[i] == 0)
                {
                    stringLength = i;
                    break;
                }
            }

            string value = s_asciiEncoding.GetString(bytes, 0, stringLength);

            return value;
        }

        public string ReadAsciiString()
        {
            // A length above int.MaxValue turns negative on the cast below and is rejected there,
            // unless EnsureAvailable throws first.
            uint length = Read<uint>();
            EnsureAvailable(length);
            return ReadAsciiString((int)length);
        }

        public string ReadNullTerminatedAsciiString()
        {
            string s = string.Empty;

            // Reads one byte at a time until a zero byte; end of stream throws from ReadBytes
            // rather than looping forever.
            for (char next = ReadChar(); next != 0; next = ReadChar())
            {
                s += next;
            }

            return s;
        }

        private bool ReadBoolean()
        {
            // Four bytes, not one, to mirror ByteStreamWriter.WriteBoolean.
            return Read<uint>() != 0;
        }

        /// <summary>
        /// Reads the next character from the current stream.
        /// </summary>
        /// <returns>The next character from the input stream, or the null character if it could not be decoded.</returns>
        private char ReadChar()
        {
            byte value = Read<byte>();
            char[] chars = s_asciiEncoding.GetChars(new byte[] { value }, 0, 1);
            if (chars == null || chars.Length == 0)
                return (char)0;

            return chars[0];

        }

        char ReadWideChar()
        {
            byte[] bytes = new byte[2];
            ReadRawBytes(bytes);

            // Decoding a lone surrogate half throws with these exception fallbacks, so characters
            // outside the Basic Multilingual Plane cannot be read this way.
            char[] chars = IsLittleEndian ? s_littleEndianUtf16Encoding.GetChars(bytes, 0, 2) : s_bigEndianUtf16Encoding.GetChars(bytes, 0, 2);
            if (chars == null || chars.Length == 0)
                return (char)0;

            return chars[0];
        }

        DateTime ReadDateTime()
        {
            UInt32 ticks = Read<UInt32>();

            DateTime time = s_epoch.AddSeconds(ticks);
            return time;
        }

        public string ReadUtf16String(int length)
        {
            if (length < 0)
            {
                throw new ArgumentException("Cannot be less than zero", nameof(length));
            }

            // length counts UTF-16 code units, so the field is length * 2 bytes; 5 means 10 bytes.
            var bytes = new byte[length * 2];
            ReadRawBytes(bytes);

            int stringLength = length;

            for (int i = 0; i < length; ++i)
            {
                // The terminator is a two-byte zero code unit at an even offset, so a zero byte
                // inside a character does not end the string.
                if (bytes[i * 2] == 0 && bytes[i * 2 + 1] == 0)
                {
                    stringLength = i;
                    break;
                }
            }

            string value = this.IsLittleEndian ? s_littleEndianUtf16Encoding.GetString(bytes, 0, (stringLength * 2)) : s_bigEndianUtf16Encoding.GetString(bytes, 0, (stringLength * 2));

            return value;
        }

        public string ReadUtf16String()
        {
            UInt32 length = Read<UInt32>();
            // Widened to long before doubling so a length near UInt32.MaxValue cannot overflow the
            // check.
            EnsureAvailable((long)length * 2);
            return ReadUtf16String((int)length);
        }

        public string ReadNullTerminatedUtf16String()
        {
            string s = string.Empty;

            for (char next = ReadWideChar(); next != 0; next = ReadWideChar())
            {
                s += next;
            }

            return s;
        }

        private void EnsureAvailable(long count)
        {
            // Relies on Length and Position, so the stream must be seekable or this throws.
            if (count > m_stream.Length - m_stream.Position)
                throw new InvalidDataException("There is not enough data in the stream");
        }

        private unsafe void ReadBytes(byte* destBytes, int count)
        {
            if ((m_stream.Position + count) > m_stream.Length)
                throw new InvalidDataException("There is not enough data in the stream");

            // Fills only the first count bytes of the shared buffer; any remaining bytes are left
            // from earlier reads and are never copied.
            m_stream.Read(m_valueBuffer, 0, count);

            if (this.IsLittleEndian == BitConverter.IsLittleEndian)
            {
                fixed (byte* valueBytes = m_valueBuffer)
                {
                    for (int i = 0; i < count; ++i)
                        destBytes[i] = valueBytes[i];
                }
            }
            else
            {
                fixed (byte* valueBytes = m_valueBuffer)
                {
                    for (int i = 0; i < count; ++i)
                        (destBytes + count - 1 - i)[0] = valueBytes[i];
                }
            }
        }
    }
}

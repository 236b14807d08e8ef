using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Net;
using System.Text;

namespace DordaVio
{
    /// <summary>
    /// This type supports writing of primitives into an underlying stream.
    /// </summary>
    public class ByteStreamWriter
    {
        private readonly Stream m_stream;
        /// <summary>
        /// Scratch for WriteBytes, sized for the largest primitive; one instance must not be
        /// written from two threads at once.
        /// </summary>
        private readonly byte[] m_valueBuffer = new byte[8];

        static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Unlike the reader, encoding substitutes text for non-ASCII characters instead of
        /// throwing.
        /// </summary>
        private static readonly System.Text.Encoding s_asciiEncoding = System.Text.Encoding.GetEncoding(
            System.Text.Encoding.ASCII.CodePage,
            new AsciiTextEncoderFallback(),
            System.Text.DecoderFallback.ExceptionFallback);

        private static readonly System.Text.Encoding s_littleEndianUtf16Encoding = System.Text.Encoding.GetEncoding(
                System.Text.Encoding.Unicode.CodePage,
                System.Text.EncoderFallback.ExceptionFallback,
                System.Text.DecoderFallback.ExceptionFallback);
        private static readonly System.Text.Encoding s_bigEndianUtf16Encoding = System.Text.Encoding.GetEncoding(
                System.Text.Encoding.BigEndianUnicode.CodePage,
                System.Text.EncoderFallback.ExceptionFallback,
                System.Text.DecoderFallback.ExceptionFallback);

        /// <summary>
        /// Creates a new <see cref="ByteStreamWriter"/> instance.
        /// </summary>
        /// <param name="stream">The underlying stream to write into.</param>
        /// <param name="asLittleEndian">Specifies if primitives will be written in <b>little endian</b> or <b>big endian</b> order.</param>
        /// <exception cref="ArgumentNullException">The stream is null.</exception>
        public ByteStreamWriter(Stream stream, bool asLittleEndian)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            m_stream = stream;
            IsLittleEndian = asLittleEndian;
        }

        /// <summary>
        /// Gets a boolean indicating whether the data in the underlying stream is written as <b>little endian</b>.
        /// </summary>
        public bool IsLittleEndian { get; private set; }

        public Stream Stream
        {
            get { return m_stream; }
        }

        /// <summary>
        /// Writes an <see cref="IPAddress"/> into the stream. IP addresses are written in <b>big endian</b> format regardless of the <see cref="IsLittleEndian"/> value.
        /// </summary>
        /// <param name="address">The <see cref="IPAddress"/> to write.</param>
        /// <exception cref="ArgumentNullException">The address is null.</exception>
        /// <exception cref="ArgumentException">The address is not an IPv4 address.</exception>
        public void WriteIPAddressInNetworkByteOrder(IPAddress address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                throw new ArgumentException("Only IPv4 address are supported by this method", nameof(address));

            // The address bytes are already in network order, so they go out unchanged.
            byte[] addressBytes = address.GetAddressBytes();
            WriteRawBytes(addressBytes);
        }

        /// <summary>
        /// Writes a <see cref="UInt16"/> value into the stream. This method is provided for convenience since IP ports are always transmitted in <b>big endian</b> order regardless of the <see cref="IsLittleEndian"/> value.
        /// </summary>
        /// <param name="port">The <see cref="UInt16"/> to write into the stream.</param>
        [CLSCompliant(false)]
        public void WriteIPPortInNetworkByteOrder(UInt16 port)
        {
            // Swapping through Int16 keeps the bit pattern; 8080 becomes bytes 0x1F 0x90 after
            // BitConverter's host-order output.
            port = (UInt16)IPAddress.HostToNetworkOrder((Int16)port);
            byte[] bytes = BitConverter.GetBytes(port);
            WriteRawBytes(bytes);
        }

        /// <summary>
        /// Writes a value into the underlying stream.
        /// </summary>
        /// <typeparam name="T">The type of the value to be written. <b>Not all primitive types are supported by this method.</b></typeparam>
        /// <param name="value">The value to be written.</param>
        /// <exception cref="NotSupportedException">The type <typeparamref name="T"/> is not supported by this method. Only primitive types may be written.</exception>
        public unsafe void Write<T>(T value)
            where T : struct
        {
            // Boxing once lets each case unbox to the concrete type that matches the TypeCode.
            Object objValue = value;
            TypeCode typeCode = Type.GetTypeCode(typeof(T));

            switch (typeCode)
            {
                case TypeCode.Byte:
                    {
                        byte byteValue = (byte)objValue;
                        WriteBytes(&byteValue, sizeof(byte));
                        break;
                    }

                case TypeCode.Int16:
                    {
                        Int16 int16Value = (Int16)objValue;
                        WriteBytes((byte*)&int16Value, sizeof(Int16));
                        break;
                    }

                case TypeCode.SByte:
                    {
                        SByte sbyteValue = (SByte)objValue;
                        WriteBytes((byte*)&sbyteValue, sizeof(SByte));
                        break;
                    }

                case TypeCode.Char:
                    // One ASCII byte per char, so the reader's single-byte ReadChar can round-trip
                    // it.
                    WriteChar((Char)objValue);
                    break;

                case TypeCode.UInt16:
                    {
                        UInt16 uint16Value = (UInt16)objValue;
                        WriteBytes((byte*)&uint16Value, sizeof(UInt16));
                        break;
                    }
                case TypeCode.DateTime:
                    // Stored as four-byte whole seconds since 1970; fractions are dropped.
                    WriteDateTime((DateTime)objValue);
                    break;
                case TypeCode.Int32:
                    {
                        Int32 int32Value = (Int32)objValue;
                        WriteBytes((byte*)&int32Value, sizeof(Int32));
                        break;
                    }
                case TypeCode.Int64:
                    {
                        Int64 int64Value = (Int64)objValue;
                        WriteBytes((byte*)&int64Value, sizeof(Int64));
                        break;
                    }
                case TypeCode.UInt32:
                    {
                        UInt32 uint32Value = (UInt32)objValue;
                        WriteBytes((byte*)&uint32Value, sizeof(UInt32));
                        break;
                    }
                case TypeCode.UInt64:
                    {
                        UInt64 uint64Value = (UInt64)objValue;
                        WriteBytes((byte*)&uint64Value, sizeof(UInt64));
                        break;
                    }
                case TypeCode.Single:
                    {
                        Single floatValue = (Single)objValue;
                        WriteBytes((byte*)&floatValue, sizeof(Single));
                        break;
                    }
                case TypeCode.Double:
                    {
                        Double doubleValue = (Double)objValue;
                        WriteBytes((byte*)&doubleValue, sizeof(Double));
                        break;
                    }
                case TypeCode.Boolean:
                    // Four bytes (0 or 1), as ByteStreamReader expects.
                    WriteBoolean((Boolean)objValue);
                    break;
                default:
                    {
                        string msg = String.Format(CultureInfo.InvariantCulture, "{0} is not supported", typeCode.ToString());
                        throw new NotSupportedException(msg);
                    }
            }
        }

        /// <summary>
        /// Writes the bytes to the underlying stream.
        /// </summary>
        /// <param name="data">The bytes to write into the stream. All of the bytes will be written in the order they exist in the array.</param>
        /// <remarks>Multiple bytes will be written to the stream but they will be written in the way they are. The data will not be converted according to the <see cref="IsLittleEndian"/> value.</remarks>
        public void WriteRawBytes(byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
        }

        public void WriteRawBytesWithLength(byte[] data)
        {
            // The UInt32 length prefix uses the writer's byte order, and the payload goes out
            // unchanged.
            this.Write((UInt32)data.Length);
            WriteRawBytes(data);
        }

        public void WriteAsciiString(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // The fallback can turn one char into several bytes ("°" becomes "degrees"), so the
            // prefix holds the byte count, not value.Length.
            byte[] bytes = s_asciiEncoding.GetBytes(value);

            this.Write((UInt32)bytes.Length);
            WriteRawBytes(bytes);
        }

        public void WriteAsciiString(string value, int terminatedLength)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // checked makes terminatedLength of int.MinValue throw OverflowException instead of
            // wrapping; one slot is always kept for the zero terminator.
            if (value.Length > checked(terminatedLength - 1))
                throw new ArgumentException("The string is too long", nameof(value));

            if (value.Contains("\0"))
                throw new ArgumentException("The string may not contain null characters", nameof(value));

            // Fixed-width field, zero-filled, so the unused tail also terminates the string.
            byte[] bytes = new byte[terminatedLength];

            int valueBytesCount = s_asciiEncoding.GetByteCount(value);
            byte[] valueBytes = new byte[valueBytesCount];
            s_asciiEncoding.GetBytes(value, 0, value.Length, valueBytes, 0);

            // Fallback expansion can produce more bytes than chars; the copy is clipped to
            // terminatedLength - 1, so the last byte stays zero.
            Array.Copy(valueBytes, 0, bytes, 0, valueBytesCount >= terminatedLength ? terminatedLength - 1 : valueBytesCount);

            WriteRawBytes(bytes);
        }

        /// <summary>
        /// Writes a null terminated string using ANSI encoding. Null character must not be a part of value.
        /// </summary>
        /// <param name="value">The string value to write.</param>
        /// <exception cref="ArgumentNullException">Value is <b>null</b>.</exception>
        public void WriteNullTerminatedAsciiString(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Counted first because fallback replacements can make the byte count exceed
            // value.Length.
            int valueRawLength = s_asciiEncoding.GetByteCount(value);
            byte[] bytes = new byte[valueRawLength + 1];
            s_asciiEncoding.GetBytes(value, 0, value.Length, bytes, 0);
            // The array is already zero; this makes the terminator explicit.
            bytes[valueRawLength] = 0;

            WriteRawBytes(bytes);
        }

        void WriteBoolean(bool boolValue)
        {
            this.Write<uint>(boolValue ? (uint)1 : (uint)0);
        }

        void WriteChar(char charValue)
        {
            // A non-ASCII char may produce several bytes through the fallback; those are written
            // as a single '_' so ReadChar still gets exactly one byte.
            byte[] bytes = s_asciiEncoding.GetBytes(new char[] { charValue }, 0, 1);
            m_stream.WriteByte(bytes.Length == 1 ? bytes[0] : (byte)'_');
        }

        void WriteDateTime(DateTime dateTime)
        {
            // DateTime.Kind is ignored: the value is measured from the epoch as-is, with no
            // conversion to UTC.
            var unixTimestamp = (dateTime - s_unixEpoch).TotalSeconds;
            // Whole seconds only; 1.9 s past the epoch is written as 1.
            var t = (UInt32)Math.Truncate(unixTimestamp);
            this.Write(t);
        }

        /// <summary>
        /// Writes a string in Utf16 format preceded by its length in bytes.
        /// </summary>
        /// <param name="value">The string to write.</param>
        public void WriteUtf16String(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            byte[] bytes = this.IsLittleEndian ? s_littleEndianUtf16Encoding.GetBytes(value) : s_bigEndianUtf16Encoding.GetBytes(value);

            this.Write((UInt32)bytes.Length);
            WriteRawBytes(bytes);
        }

        /// <summary>
        /// Writes a string in Utf16 format with specified length. The string must be shorter than the specified length; the remaining space is filled with zeros.
        /// </summary>
        /// <param name="value">The string to write.</param>
        /// <param name="terminatedLength">The specified length of the string.</param>
        public void WriteUtf16String(string value, int terminatedLength)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            if (value.Length > checked(terminatedLength - 1))
                throw new ArgumentException("The string is too long", nameof(value));

            if (value.Contains("\0"))
                throw new ArgumentException("The string may not contain null characters", nameof(value));

            // terminatedLength counts UTF-16 code units; each takes two bytes.
            byte[] bytes = new byte[terminatedLength * 2];

            System.Text.Encoding encoding = this.IsLittleEndian ? s_littleEndianUtf16Encoding : s_bigEndianUtf16Encoding;

            int valueBytesCount = encoding.GetByteCount(value);
            byte[] valueBytes = new byte[valueBytesCount];
            encoding.GetBytes(value, 0, value.Length, valueBytes, 0);

            // Keeps the last code unit zero as the terminator; terminatedLength 4 allows at most 6
            // value bytes.
            int arrayMaxBytesLength = (terminatedLength - 1) * 2;

            Array.Copy(valueBytes, 0, bytes, 0, (valueBytesCount > arrayMaxBytesLength) ? arrayMaxBytesLength : valueBytesCount);

            WriteRawBytes(bytes);
        }

        /// <summary>
        /// Writes a null terminated string using UTF-16 encoding. Null character must not be a part of value.
        /// </summary>
        /// <param name="value">The string value to write.</param>
        /// <exception cref="ArgumentNullException">Value is <b>null</b>.</exception>
        public void WriteNullTerminatedUtf16String(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            System.Text.Encoding encoding = this.IsLittleEndian ? s_littleEndianUtf16Encoding : s_bigEndianUtf16Encoding;

            int valueBytesCount = encoding.GetByteCount(value);
            byte[] bytes = new byte[valueBytesCount + 2];
            encoding.GetBytes(value, 0, value.Length, bytes, 0);
            // The buffer is already zero; a two-byte zero code unit terminates the string.
            bytes[valueBytesCount] = 0;
            bytes[valueBytesCount + 1] = 0;

            WriteRawBytes(bytes);
        }

        private unsafe void WriteBytes(byte* sourceBytes, int count)
        {
            if (this.IsLittleEndian == BitConverter.IsLittleEndian)
            {
                fixed (byte* valueBytes = m_valueBuffer)
                {
                    for (int i = 0; i < count; ++i)
                        valueBytes[i] = sourceBytes[i];
                }

                m_stream.Write(m_valueBuffer, 0, count);
            }
            else
            {
                fixed (byte* valueBytes = m_valueBuffer)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // Reverse copy: on a little-endian host, 256 with big-endian output writes
                        // 00 00 01 00.
                        byte b = (sourceBytes + (count - i - 1))[0];
                        valueBytes[i] = b;
                    }
                }

                m_stream.Write(m_valueBuffer, 0, count);
            }
        }
        /// <summary>
        /// Replaces non-ASCII characters with readable ASCII text instead of failing the whole
        /// encode.
        /// </summary>
        private sealed class AsciiTextEncoderFallback : System.Text.EncoderFallback
        {
            public override System.Text.EncoderFallbackBuffer CreateFallbackBuffer()
            {
                // A new buffer for every encode, so concurrent encodes do not share position or
                // replacement string.
                return new AsciiTextEncoderFallbackBuffer();
            }

            public override int MaxCharCount
            {
                // Tells the encoder the longest replacement text, which is used when sizing
                // encoded output.
                get { return AsciiTextEncoderFallbackBuffer.MaxCharCount; }
            }

            private sealed class AsciiTextEncoderFallbackBuffer : System.Text.EncoderFallbackBuffer
            {
                private int m_position;
                private string m_replacementString;

                private static Dictionary<char, string> PrepareMappings()
                {
                    Dictionary<char, string> mappings = new Dictionary<char, string>();

                    mappings.Add('\u00B2', "^2"); // SUPERSCRIPT TWO
                    mappings.Add('\u00B3', "^3"); // SUPERSCRIPT THREE
                    mappings.Add('\u00B0', "degrees"); // DEGREE SIGN
                    mappings.Add('\u00B5', "micro "); // MICRO SIGN

                    return mappings;
                }

                static readonly Dictionary<char, string> s_mappings = PrepareMappings();
                const string s_unknownUnicodeMapping = "_";

                public AsciiTextEncoderFallbackBuffer()
                {
                }

                public override bool Fallback(char charUnknownHigh, char charUnknownLow, int index)
                {
                    // Surrogate pairs are declined, so characters outside the Basic Multilingual
                    // Plane get no replacement text.
                    return false;
                }

                public override bool Fallback(char charUnknown, int index)
                {
                    if (!s_mappings.TryGetValue(charUnknown, out m_replacementString))
                    {
                        m_replacementString = s_unknownUnicodeMapping;
                    }

                    // Each fallback starts again at the first char of its replacement text.
                    m_position = 0;

                    return true;
                }

                public override char GetNextChar()
                {
                    // After the replacement is used up, '\0' is returned, which signals the end to
                    // the encoder.
                    char charValue = Remaining > 0 ? m_replacementString[m_position] : '\0';
                    // Also advances past the end so that MovePrevious stays consistent with the
                    // call count.
                    ++m_position;

                    return charValue;
                }

                public override bool MovePrevious()
                {
                    bool success = false;

                    if (m_position > 0)
                    {
                        --m_position;
                        success = true;
                    }

                    return success;
                }

                public override int Remaining
                {
                    get
                    {
                        if (m_replacementString == null)
                            return 0;

                        return m_replacementString.Length - m_position;
                    }
                }

                public override void Reset()
                {
                    m_position = 0;
                    m_replacementString = null;

                    base.Reset();
                }

                public static int MaxCharCount
                {
                    get
                    {
                        int max = 0;

                        // Computed on each call from the mappings, so adding a longer replacement
                        // raises it automatically.
                        foreach (string replacement in s_mappings.Values)
                        {
                            int length = replacement.Length;

                            if (max < length)
                            {
                                max = length;
                            }
                        }

                        return max;
                    }
                }
            }
        }
    }
}

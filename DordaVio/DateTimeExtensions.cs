using System;
using System.IO;

namespace DordaVio {
    /// <summary>
    /// Useful extension methods for DateTime type.
    /// These allow DateTime to be read/written to a BinaryReader/Writer.
    /// </summary>
    public static class DateTimeExtensions {
        /// <summary>
        /// Defaults to raw ticks. ReadDateTime() without a flag reads the same layout.
        /// </summary>
        public static void Write(this BinaryWriter writer, DateTime value) {
            writer.Write(value, false);
        }
        public static void Write(this BinaryWriter writer, DateTime value, bool asBinary) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            // Both forms write 8 bytes. ToBinary keeps the DateTimeKind in the value. Ticks alone
            // stores only the count, so the date is read back with Kind Unspecified.
            if (asBinary) {
                writer.Write(value.ToBinary());
            } else {
                writer.Write(value.Ticks);
            }
        }
        /// <summary>
        /// Reads a DateTime value from a specified BinaryReader
        /// </summary>
        /// <param name="reader">BinaryReader instance to read DateTime from. Binary Reader will be advanced to an accessible position as a result.</param>
        /// <returns>DateTime representing the read DateTime</returns>
        public static DateTime ReadDateTime(this BinaryReader reader) {
            return reader.ReadDateTime(false);
        }
        /// <summary>
        /// Reads a DateTime value from a specified BinaryReader
        /// </summary>
        /// <param name="reader">BinaryReader instance to read DateTime from. Binary Reader will be advanced to an accessible position as a result.</param>
        /// <returns>DateTime representing the read DateTime</returns>
        public static DateTime ReadDateTime(this BinaryReader reader, bool asBinary) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }
            DateTime result;
            // The flag must match the one given to Write for this value, because the stream holds
            // no marker of which form was used.
            if (asBinary) {
                result = DateTime.FromBinary(reader.ReadInt64());
            } else {
                result = new DateTime(reader.ReadInt64());
            }
            return result;
        }
    }
}

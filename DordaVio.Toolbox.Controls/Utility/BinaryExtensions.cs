using System;
using System.Globalization;
using System.IO;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// Writes the values the definitions persist: enums as their Int32 value, time spans as ticks,
    /// and quantified names as a presence flag, the name and the quantity.
    /// </summary>
    public static class BinaryWriterExtensions
    {
        public static void WriteEnum<T>(this BinaryWriter writer, T value)
            where T : struct
        {
            writer.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }

        public static void Write(this BinaryWriter writer, TimeSpan value)
        {
            writer.Write(value.Ticks);
        }

        public static void Write(this BinaryWriter writer, QuantifiedName value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value.Name);
                writer.WriteEnum(value.Quantity);
            }
        }
    }

    /// <summary>
    /// Reads what <see cref="BinaryWriterExtensions"/> writes.
    /// </summary>
    public static class BinaryReaderExtensions
    {
        public static T ReadEnum<T>(this BinaryReader reader)
            where T : struct
        {
            return (T)Enum.ToObject(typeof(T), reader.ReadInt32());
        }

        public static TimeSpan ReadTimeSpan(this BinaryReader reader)
        {
            return new TimeSpan(reader.ReadInt64());
        }

        public static QuantifiedName ReadQuantifiedName(this BinaryReader reader)
        {
            if (!reader.ReadBoolean())
            {
                return null;
            }
            string name = reader.ReadString();
            return new QuantifiedName(name, reader.ReadEnum<Quantity>());
        }
    }

    /// <summary>
    /// Writes and reads a WPF colour as its alpha, red, green and blue bytes (kept apart from the
    /// other extensions, which need no WPF).
    /// </summary>
    public static class ColorBinaryExtensions
    {
        public static void Write(this BinaryWriter writer, System.Windows.Media.Color value)
        {
            writer.Write(value.A);
            writer.Write(value.R);
            writer.Write(value.G);
            writer.Write(value.B);
        }

        public static System.Windows.Media.Color ReadColor(this BinaryReader reader)
        {
            byte a = reader.ReadByte();
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            return System.Windows.Media.Color.FromArgb(a, r, g, reader.ReadByte());
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Whether the text can name a file: a file name without invalid characters, in a path
        /// without invalid characters.
        /// </summary>
        public static bool IsValidFileName(this string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            string fileName = Path.GetFileName(path);
            return fileName.Length > 0 && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}

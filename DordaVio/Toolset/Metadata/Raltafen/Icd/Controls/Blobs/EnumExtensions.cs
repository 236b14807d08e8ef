namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs {
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Convenient BinaryReader/Writer enumeration methods.
    /// </summary>
    public static class EnumExtensions {
        /// <summary>
        /// Writes an 'int' version of
        /// the specified enum to the specified binary writer.
        /// </summary>
        /// <typeparam name="TEnum">
        /// The enum type.
        /// </typeparam>
        /// <param name="writer">
        /// The writer.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <exception cref="NotSupportedException">
        /// <typeparamref name="TEnum"/> is not an enum.
        /// </exception>
        public static void Write<TEnum>(this BinaryWriter writer, TEnum value) {
            if(writer == null) {
                throw new ArgumentNullException("writer");
            }

            Validate<TEnum>();
            // The double cast boxes the value and unboxes it as int, so this only works for enums
            // whose underlying type is int.
            writer.Write((int)(object)value);
        }

        /// <summary>
        /// Reads an enum from the specified binary reader using a 4-byte integer.
        /// </summary>
        /// <typeparam name="TEnum">
        /// The enum type.
        /// </typeparam>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <returns>
        /// The enum.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// <typeparamref name="TEnum"/> is not an enum.
        /// </exception>
        public static TEnum ReadEnum<TEnum>(this BinaryReader reader) {
            if(reader == null) {
                throw new ArgumentNullException("reader");
            }

            Validate<TEnum>();
            // Values not defined in the enum are returned as they are, without any check.
            return (TEnum)(object)reader.ReadInt32();
        }

        /// <summary>
        /// The check runs only in DEBUG builds; in other builds a non-enum type fails in the cast
        /// instead.
        /// </summary>
        [Conditional("DEBUG")]
        private static void Validate<TEnum>() {
            if (!typeof(TEnum).IsEnum) {
                throw new NotSupportedException("The specified type parameter is not an enumeration");
            }
        }
    }
}

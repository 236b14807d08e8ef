using System.IO;
using System;

namespace DordaVio
{
    /// <summary>
    /// Extension methods to simplify .NET Version
    /// serialization and parsing.
    /// </summary>
    public static class VersionExtensions
    {
        /// <summary>
        /// Writes the version to a binary stream.
        /// </summary>
        public static void Write(this BinaryWriter writer, Version value)
        {
            // Writes four Int32 values in order: major, minor, build and revision, 16 bytes in
            // all; ReadVersion expects the same order.
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (value == null)
                throw new ArgumentNullException("value");

            writer.Write(value.Major);
            writer.Write(value.Minor);
            // Build and Revision are -1 when the Version was created without them, so -1 is
            // written for them.
            writer.Write(value.Build);
            writer.Write(value.Revision);
        }

        /// <summary>
        /// Reads a version from a binary stream.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader"/> is <see langword="null"/>.
        /// </exception>
        public static Version ReadVersion(this BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            var major = reader.ReadInt32();
            var minor = reader.ReadInt32();
            var build = reader.ReadInt32();
            var revision = reader.ReadInt32();

            return new Version(major, minor, Math.Max(build, 0), Math.Max(revision, 0));
        }
    }
}

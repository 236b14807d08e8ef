/*
 * Helpers for BinaryWriter and BinaryReader that store streams as a 32-bit length followed by raw
 * bytes, GUIDs as strings, and XAML objects. On the write side, a null stream is stored as a zero
 * length. On the read side, a length of zero or less comes back as a null stream, and any other
 * length comes back as a MemoryStream over the bytes read. ReadXaml parses those bytes through one
 * shared ParserContext.
 */
using System;
using System.IO;
using System.Windows.Markup;


namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    internal static class IOExtensions
    {
        public static void WriteXamlStream(this BinaryWriter writer, Stream xamlStream)
        {
            WriteStream(writer, xamlStream);
        }

        public static void WriteImageStream(this BinaryWriter writer, Stream imageStream)
        {
            WriteStream(writer, imageStream);
        }

        private static void WriteStream(BinaryWriter writer, Stream stream)
        {
            if (stream != null)
            {
                // Rewinds first so that the whole stream is copied even if it has already been
                // read; the length prefix tells ReadStream how many bytes to take.
                stream.Position = 0;
                writer.Write((Int32)stream.Length);
                stream.CopyTo(writer.BaseStream);
            }
            else
            {
                // A zero length marks a missing stream. An empty stream also writes 0, so both
                // read back as null.
                writer.Write(0);
            }
        }

        public static void Write(this BinaryWriter writer, Guid guid)
        {
            // The GUID's default string form is written as a length-prefixed string, which
            // ReadGuid parses back.
            writer.Write(guid.ToString());
        }

        public static Guid ReadGuid(this BinaryReader reader)
        {
            return Guid.Parse(reader.ReadString());
        }

        public static T ReadXaml<T>(this BinaryReader reader) where T : class
        {
            T resource = null;
            using (var str = ReadStream(reader))
            {
                if (str != null)
                {
                    // If the root object is not a T, the "as" cast gives null instead of throwing.
                    resource = XamlReader.Load(str, s_context) as T;
                }
            }
            return resource;
        }

        public static Stream ReadImageStream(this BinaryReader reader)
        {
            return ReadStream(reader);
        }

        private static Stream ReadStream(BinaryReader reader)
        {
            Stream stream = null;
            var length = reader.ReadInt32();
            if (length > 0)
            {
                // BinaryReader.ReadBytes returns fewer bytes than asked for when the stream ends
                // early.
                stream = new MemoryStream(reader.ReadBytes(length));
            }
            return stream;
        }


        private static readonly ParserContext s_context = new ParserContext
        {
            XamlTypeMapper = XamlTypeMapper.DefaultMapper
        };
    }
}

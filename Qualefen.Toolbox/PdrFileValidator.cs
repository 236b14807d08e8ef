using System;
using System.IO;
using System.Text;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Tells whether an MP4 file recorded with car data holds that data: besides its video and
    /// sound tracks, the movie has a track of another kind (the data track).
    /// </summary>
    public static class PdrFileValidator
    {
        public static bool IsValid(string fileName)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(fileName)))
                {
                    return HasDataTrack(reader, reader.BaseStream.Length, 0);
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the boxes (size, type, contents) up to end, going into the movie, its tracks and
        /// their media, and looks at each media handler's type.
        /// </summary>
        private static bool HasDataTrack(BinaryReader reader, long end, int depth)
        {
            Stream stream = reader.BaseStream;
            while (stream.Position + 8 <= end)
            {
                long start = stream.Position;
                long size = ReadUInt32(reader);
                string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (size == 1)
                    size = (long)ReadUInt64(reader);
                else if (size == 0)
                    size = end - start;
                if (size < 8 || start + size > end)
                    return false;

                if (type == "moov" || type == "trak" || type == "mdia")
                {
                    if (depth < 3 && HasDataTrack(reader, start + size, depth + 1))
                        return true;
                }
                else if (type == "hdlr" && size >= 20)
                {
                    // Version and flags, then the pre-defined field, then the handler type.
                    reader.ReadBytes(8);
                    string handler = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    if (handler != "vide" && handler != "soun" && handler != "hint")
                        return true;
                }

                stream.Position = start + size;
            }
            return false;
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static ulong ReadUInt64(BinaryReader reader)
        {
            return (ulong)ReadUInt32(reader) << 32 | ReadUInt32(reader);
        }
    }
}

/*
 * Exercises the low-level data helpers: CRC checksums, byte-order-aware stream reading and
 * writing, struct byte swapping, CSV splitting, text decoding by detected encoding, and a round
 * trip of bit-field definitions through XML. Each test stands alone, and any temporary file it
 * creates is deleted inside the test.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace DordaVio.Tests
{
    public class BinaryAndTextTests
    {
        [Fact]
        public void ChecksumIsTheStandardCrc32()
        {
            // The ASCII bytes of "123456789" are the input for all three checksum checks.
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xCBF43926u, CyclicRedundancyCheck.Checksum(data));
            // A table-driven instance set up with the CRC-32 width, polynomial, seed and final XOR
            // must agree with the static Checksum.
            CyclicRedundancyCheck table = new CyclicRedundancyCheck(32, 0x04C11DB7, 0xFFFFFFFF, true, true, 0xFFFFFFFF, true);
            table.ProcessBlock(data);
            Assert.Equal(0xCBF43926u, table.GetCrc());
            // CRC-16/CCITT-FALSE: no reflection, seed 0xFFFF.
            CyclicRedundancyCheck ccitt = new CyclicRedundancyCheck(16, 0x1021, 0xFFFF, false, false, 0, false);
            ccitt.ProcessBlock(data);
            // With 16-bit width and polynomial 0x1021, the same input must give 0x29B1.
            Assert.Equal(0x29B1u, ccitt.GetCrc());
        }

        [Fact]
        public void ByteStreamsKeepTheirByteOrder()
        {
            MemoryStream stream = new MemoryStream();
            // With the flag false, 0x01020304 is written most significant byte first, so the
            // stream starts 1, 2, 3, 4.
            ByteStreamWriter writer = new ByteStreamWriter(stream, false);
            writer.Write<int>(0x01020304);
            writer.Write<double>(2.5);
            writer.WriteNullTerminatedAsciiString("abc");
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, stream.ToArray().Take(4));

            stream.Position = 0;
            ByteStreamReader reader = new ByteStreamReader(stream, false);
            Assert.Equal(0x01020304, reader.Read<int>());
            Assert.Equal(2.5, reader.Read<double>());
            // Reading back in the order written, with the same flag, returns the int, the double
            // and the string up to its terminator.
            Assert.Equal("abc", reader.ReadNullTerminatedAsciiString());

            stream.Position = 0;
            // A reader created with true takes the same four bytes in reverse order and yields
            // 0x04030201.
            Assert.Equal(0x04030201, new ByteStreamReader(stream, true).Read<int>());
        }

        [Fact]
        public void NonAsciiCharTakesOneByte()
        {
            MemoryStream stream = new MemoryStream();
            ByteStreamWriter writer = new ByteStreamWriter(stream, true);
            // A char takes a single byte in the stream. The degree sign is not ASCII, so it comes
            // back as an underscore.
            writer.Write<char>('\u00B0');
            writer.Write<int>(7);

            stream.Position = 0;
            ByteStreamReader reader = new ByteStreamReader(stream, true);
            Assert.Equal('_', reader.Read<char>());
            // The int is read correctly only because the char used exactly one byte.
            Assert.Equal(7, reader.Read<int>());
        }

        [Fact]
        public void ReadingPastTheEndThrows()
        {
            ByteStreamReader reader = new ByteStreamReader(new MemoryStream(new byte[] { 1, 2, (byte)'a', 0 }), true);
            // The stream holds four bytes, so asking for eight must throw rather than return a
            // partial read.
            Assert.Throws<InvalidDataException>(() => reader.ReadRawBytes(new byte[8]));
            // From position 2 only 'a' and 0 remain: one UTF-16 unit with no two-byte terminator
            // after it.
            reader.Stream.Position = 2;
            Assert.Throws<InvalidDataException>(() => reader.ReadNullTerminatedUtf16String());
        }

        /// <summary>
        /// The sample has a const, a static and an instance field, and only the instance field
        /// should be swapped.
        /// </summary>
        public struct SwapSample
        {
            public const int Kind = 1;
            public static int Shared = 0x01020304;
            public int Value;
        }

        [Fact]
        public void ByteSwapperSwapsOnlyInstanceFields()
        {
            SwapSample sample = new SwapSample { Value = 0x11223344 };
            // 0x11223344 reverses to 0x44332211, while the static Shared keeps its value.
            Assert.Equal(0x44332211, ByteSwapper.SwapBytes(ref sample).Value);
            Assert.Equal(0x01020304, SwapSample.Shared);
        }

        [Fact]
        public void CsvLinesSplitOnCommasOutsideQuotes()
        {
            // Quotes stay in the field, a comma inside quotes does not split, and an empty field
            // between two commas is kept.
            Assert.Equal(new[] { "a", "\"b,c\"", "", "d" }, CsvParser.ParseLine("a,\"b,c\",,d"));
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "time,speed", "0.1,42" });
            List<string[]> lines = CsvParser.ParseFile(file);
            File.Delete(file);
            // The header is not skipped, so the data row is lines[1].
            Assert.Equal(new[] { "0.1", "42" }, lines[1]);
            Assert.Throws<FileNotFoundException>(() => CsvParser.ParseFile(Path.Combine(Path.GetTempPath(), "no-such-file.csv")));
        }

        [Fact]
        public void TextFilesAreDecodedByTheirDetectedEncoding()
        {
            string file = Path.GetTempFileName();
            // This writes little-endian UTF-16 with a byte order mark, and the next write uses
            // UTF-8 without one.
            File.WriteAllText(file, "Temp °C", new UnicodeEncoding(false, true));
            Assert.Equal("Temp °C", EncodingDetectingTextFileReader.Read(file));
            File.WriteAllBytes(file, new UTF8Encoding(false).GetBytes("Druck µbar"));
            Assert.Equal("Druck µbar", EncodingDetectingTextFileReader.Read(file));
            File.Delete(file);
        }

        [Fact]
        public void Utf16TextWithoutAByteOrderMarkIsDecodedAsUtf16()
        {
            string file = Path.GetTempFileName();
            // The UTF-16 bytes carry no byte order mark, yet the reader must still decode them as
            // UTF-16.
            File.WriteAllBytes(file, new UnicodeEncoding(false, false).GetBytes("Speed kph"));
            Assert.Equal("Speed kph", EncodingDetectingTextFileReader.Read(file));
            File.Delete(file);
        }

        [Fact]
        public void BitFieldsRoundTripThroughXml()
        {
            System.Collections.SortedList values = new System.Collections.SortedList { { 0, new BitFieldEntry("off", Color.Red) }, { 2, new BitFieldEntry("on", Color.Lime) } };
            // Keys 0 and 2 are defined under mask 0x06, and the last entry is used for any key not
            // in the list.
            BitField field = new BitField("Pump", "P", 0x06, values, new BitFieldEntry("fault", Color.Blue));
            XmlDocument xml = XmlBitFieldHelper.ToXml(new Dictionary<string, BitField[]> { { "Status", new[] { field } } }, "app", "1");

            BitField read = XmlBitFieldHelper.DictionaryFromXml(xml)["Status"][0];
            Assert.Equal("Pump", read.Name);
            Assert.Equal(0x06, read.Mask);
            Assert.Equal("on", read[2].Text);
            // Only the low 24 bits, meaning the RGB part without alpha, are compared here.
            Assert.Equal(Color.Lime.ToArgb() & 0xFFFFFF, read[2].Color.ToArgb() & 0xFFFFFF);
            // Key 4 is not in the list, so the read field returns its default entry, fault.
            Assert.Equal("fault", read[4].Text);
        }

        [Fact]
        public void BitFieldColoursReadBackOpaque()
        {
            System.Collections.SortedList values = new System.Collections.SortedList { { 1, new BitFieldEntry("on", Color.Lime) } };
            BitField field = new BitField("Pump", "P", 0x01, values, new BitFieldEntry("off", Color.Blue));
            XmlDocument xml = XmlBitFieldHelper.ToXml(new Dictionary<string, BitField[]> { { "Status", new[] { field } } }, "app", "1");

            BitField read = XmlBitFieldHelper.DictionaryFromXml(xml)["Status"][0];
            // Here the full ARGB values are compared, so the colours must also read back with
            // their original opaque alpha.
            Assert.Equal(Color.Lime.ToArgb(), read[1].Color.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), read.Default.Color.ToArgb());
        }
    }
}

using System;
using System.Text;
using System.IO;

namespace DordaVio
{
    /// <summary>
    /// Chooses an encoding in order: byte order mark, UTF-8 structure, UTF-16 zero bytes, a
    /// declared charset, and finally the system ANSI code page.
    /// </summary>
    public static class EncodingDetectingTextFileReader
    {
        /// <summary>
        /// DetectUnicodeInFile proportion threshold. If we have at least this threshold
        /// of even or odd bytes, assume unicode.
        /// </summary>
        private const double s_unicodeProportionThreshold = 0.1;

        /// <summary>
        /// List of "official" BOMs.
        /// </summary>
        private static readonly Encoding[] s_bomEncodings = new Encoding[] {
            Encoding.GetEncoding("utf-32BE"), Encoding.UTF32, Encoding.BigEndianUnicode, Encoding.Unicode, Encoding.UTF8 };

        /// <summary>
        /// Reads all the text in a file and attempts to determine the proper encoding.
        /// </summary>
        /// <param name="path">The path to the file to read.</param>
        public static string Read(string path, int taster = 1000)
        {
            // read in the file
            byte[] fileBytes = File.ReadAllBytes(path);

            // A BOM match sets text directly; otherwise text stays null until the detected
            // encoding decodes it.
            string text;

            // try to detect encoding from BOM first
            Encoding encoding = DetectBOM(fileBytes, out text);

            // Without a BOM, the detectors look only at the first taster bytes, but the whole file
            // is decoded.
            if (encoding == null)
            {
                // no file encoding specified, taster shouldn't be 0, or more than the length of the file
                if (taster == 0 || taster > fileBytes.Length)
                {
                    // A negative taster is not caught here and leaves every detector scanning
                    // nothing.
                    taster = fileBytes.Length;
                }

                // DetectUtf8 returns Encoding.Default for pure ASCII, so the UTF-16 and charset
                // tests run only if an invalid byte was found.
                encoding = DetectUtf8(fileBytes, taster);

                if (encoding == null)
                {
                    encoding = DetectUtf16(fileBytes, taster);

                    if (encoding == null)
                    {
                        encoding = DetectCharset(fileBytes, taster);

                        if (encoding == null)
                        {
                            // everything failed, return the default ANSI codepage
                            encoding = Encoding.Default;
                        }
                    }
                }

                // The detected encoding decodes the whole file, even bytes past the sample.
                text = encoding.GetString(fileBytes);
            }

            return text;
        }

        /// <summary>
        /// Detects the byte order mark of a file and returns
        /// an appropriate encoding for the file.
        /// </summary>
        /// <param name="fileBytes">The file's bytes.</param>
        /// <param name="text">The file converted to a string.</param>
        private static System.Text.Encoding DetectBOM(byte[] fileBytes, out string text)
        {
            // default out text and encoding
            System.Text.Encoding encoding = null;

            // default out text
            text = null;

            // Files under two bytes skip BOM detection entirely.
            int len = fileBytes.Length;

            // we need to see if there's enough data to have a preamble,
            // else we might get an exception trying to read too far
            if (len >= 2)
            {
                // UTF-32 little-endian FF FE 00 00 starts with the UTF-16 little-endian FF FE, so
                // it is tried first; the order of the array matters.
                foreach (Encoding bomEncoding in s_bomEncodings)
                {
                    // Encoding.GetPreamble returns a new array on every call.
                    byte[] preable = bomEncoding.GetPreamble();
                    if (len >= preable.Length)
                    {
                        // check if there's a match on the premble
                        bool hasMismatch = false;
                        int limit = preable.Length;

                        for (int i = 0; i < limit; i++)
                        {
                            if (preable[i] != fileBytes[i])
                            {
                                hasMismatch = true;
                                break;
                            }
                        }

                        if (!hasMismatch)
                        {
                            // found it
                            encoding = bomEncoding;
                            // The BOM bytes are skipped, so the text does not begin with U+FEFF.
                            text = encoding.GetString(fileBytes, limit, len - limit);
                            break;
                        }
                    }
                }
            }

            // return the encoding
            return encoding;
        }

        /// <summary>
        /// Detects whether a file contains valid UTF-8 encoded characters.
        /// </summary>
        /// <param name="fileBytes">The array of bytes to seek in.</param>
        /// <param name="taster">The number of bytes to test.</param>
        /// <remarks>Independent routine because sometimes we know there is no BOM,
        /// but may still want to know if the file is UTF-8.</remarks>
        private static System.Text.Encoding DetectUtf8(byte[] fileBytes, int taster)
        {
            // assume no characters above 127, this will be set to true once a byte marking a multibyte
            // character has been spotted
            bool useful = false;

            // set to false once a byte is found that cannot be part of valid UTF-8
            bool valid = true;

            // The loop stops four bytes short of taster, so count + 3 is always inside the array.
            int count = 0;

            // perform work while count doesn't exceed the total size to test
            while (count < taster - 4)
            {
                // The last four sampled bytes are never checked; a file of four bytes or fewer
                // counts as plain ASCII.
                if (fileBytes[count] != 0 && fileBytes[count] <= 0x7F)
                {
                    // one byte max coding, assumes ASCII, these are standard ASCII values
                    // but can also be used as part of multibyte chars, so we continue reading
                    count++;
                }
                else if (fileBytes[count] >= 0xc2 && fileBytes[count] < 0xe0 &&
                         fileBytes[count + 1] >= 0x80 && fileBytes[count + 1] < 0xc0)
                {
                    // two byte rule: both of these bytes are necessary for this coding
                    count += 2;
                    // Lead bytes 0xC0 and 0xC1 are excluded, since they would only encode ASCII
                    // values in two bytes.
                    useful = true;
                }
                else if (fileBytes[count] >= 0xe0 && fileBytes[count] < 0xf0 &&
                         fileBytes[count + 1] >= 0x80 && fileBytes[count + 1] < 0xc0 &&
                         fileBytes[count + 2] >= 0x80 && fileBytes[count + 2] < 0xc0)
                {
                    // three byte rule
                    count += 3;
                    useful = true;
                }
                else if (fileBytes[count] >= 0xf0 && fileBytes[count] < 0xf5 &&
                         fileBytes[count + 1] >= 0x80 && fileBytes[count + 1] < 0xc0 &&
                         fileBytes[count + 2] >= 0x80 && fileBytes[count + 2] < 0xc0 &&
                         fileBytes[count + 3] >= 0x80 && fileBytes[count + 3] < 0xc0)
                {
                    // four byte rule
                    count += 4;
                    useful = true;
                }
                else
                {
                    // end loop with failure due to invalid byte
                    useful = false;
                    valid = false;
                    break;
                }
            }

            // Once an invalid byte is found, useful is also cleared, so this branch returns null
            // for invalid input and Default for pure ASCII.
            if (!useful)
            {
                // definitely not UTF8, because an invalid byte was found
                if (!valid)
                    return null;

                // only ASCII characters were found, default to the system's ANSI codepage
                return System.Text.Encoding.Default;
            }

            return System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// Detects whether a file contains bytes every even or odd spot with a null value,
        /// which would be a null character in UTF-16, if the proportion reaches a value of
        /// s_unicodeProportionThreshold constant. Note that this test is not probative; I think to do it properly
        /// we would need to actually decode the bytes into UTF-16 characters and check for validity.
        /// </summary>
        /// <param name="fileBytes">The array of bytes to seek in.</param>
        /// <param name="taster">The number of bytes to test.</param>
        /// <remarks>Independent routine because sometimes we know there is no BOM,
        /// but may still want to know if the file has nulls.</remarks>
        private static System.Text.Encoding DetectUtf16(byte[] fileBytes, int taster)
        {
            // default out encoding
            System.Text.Encoding encoding = null;

            // A ratio above 0.1 is enough: with taster 1000, 101 zero bytes at even offsets
            // selects big-endian.
            int countEven = 0, countOdd = 0;

            // big-endian Unicode, nulls every even spot
            for (int i = 0; i < taster; i += 2)
            {
                if (fileBytes[i] == 0) countEven++;
            }

            // The divisor is the whole sample, not the half examined, so pure UTF-16 ASCII text
            // scores only about 0.5.
            if ((double)countEven / taster > s_unicodeProportionThreshold)
            {
                encoding = System.Text.Encoding.BigEndianUnicode;
            }
            else
            {
                // little-endian Unicode, nulls every odd spot
                for (int i = 1; i < taster; i += 2)
                {
                    if (fileBytes[i] == 0) countOdd++;
                }

                // Reached only when the big-endian test fails, so a file with zeros at both
                // offsets counts as big-endian.
                if ((double)countOdd / taster > s_unicodeProportionThreshold)
                {
                    encoding = System.Text.Encoding.Unicode;
                }
            }

            return encoding;
        }

        /// <summary>
        /// Seeks the encoding in the supplied array starting with 'charset=',
        /// which would be supplied by a HTTP request in the <b>Content-Type: text/html; charset=...</b>
        /// header or <b>content='text/html; charset=UTF-8'</b> in a META tag,
        /// or 'encoding=' which might be supplied by an XML declaration.
        /// </summary>
        /// <param name="fileBytes">The array of bytes to seek in.</param>
        /// <param name="taster">The number of bytes to test.</param>
        /// <remarks>Provide a loop counter to track progress through the file,
        /// because otherwise we would be scanning forever.</remarks>
        private static System.Text.Encoding DetectCharset(byte[] fileBytes, int taster)
        {
            // default out encoding
            System.Text.Encoding encoding = null;

            // Stops nine bytes short of taster so the eight- and nine-byte literal checks below
            // stay in range.
            for (int i = 0; i < taster - 9; i++)
            {
                // test for XML-style encoding='utf-8'
                bool xmlTest = IsCharsetStringLiteral(fileBytes, i);
                // Only the first match is used; an invalid name ends the scan with null rather
                // than looking further.
                if (xmlTest || IsEncodingStringLiteral(fileBytes, i))
                {
                    // advance the index 'charset+=' is 8, 'encoding+=' is 9 chars
                    if (xmlTest) i += 8;
                    else i += 9;

                    // check if next character is a quotation mark, don't care if it is an opening one
                    if (fileBytes[i] == '"' || fileBytes[i] == '\'')
                    {
                        // Skips only one quote; spaces before the name leave an empty name, and
                        // GetEncoding then throws.
                        i++;
                    }

                    // i is now the starting index of the characters of the charset string
                    int start = i;

                    // Bounded by taster, so a name at the end of the sample can be cut short.
                    while (i < taster && IsValidEncodingNameCharacter(fileBytes[i]))
                    {
                        // keep going until the end of the valid characters
                        i++;
                    }

                    // copy this info to a new array, the length is (i - start)
                    byte[] charsetBytes = new byte[i - start];

                    System.Array.Copy(fileBytes, start, charsetBytes, 0, i - start);

                    // Encoding.GetEncoding throws ArgumentException for an unknown name and
                    // NotSupportedException for an unsupported code page; both leave encoding
                    // null.
                    try
                    {

                        // convert it to a string using the ascii encoding, since we know that the string should be
                        // in this encoding
                        string charsetString = System.Text.Encoding.ASCII.GetString(charsetBytes);

                        // try getting the encoding
                        encoding = System.Text.Encoding.GetEncoding(charsetString);
                    }
                    catch (System.ArgumentException)
                    {
                        // the encoding was invalid, so GetEncoding threw
                    }
                    catch (NotSupportedException)
                    {
                        // the encoding was invalid, so GetEncoding threw
                    }

                    // we don't want to keep scanning forever
                    break;
                }
            }

            return encoding;
        }

        /// <summary>
        /// Determines whether the file's bytes at a certain index constitute the start of a charset indicator
        /// string. In other words, tests for the existence of <b>charset=</b>.
        /// </summary>
        /// <param name="fileBytes">The file's bytes.</param>
        private static bool IsCharsetStringLiteral(byte[] fileBytes, int n)
        {
            return ((fileBytes[n] == 'c' || fileBytes[n] == 'C') &&
                     (fileBytes[n + 1] == 'h' || fileBytes[n + 1] == 'H') &&
                     (fileBytes[n + 2] == 'a' || fileBytes[n + 2] == 'A') &&
                     (fileBytes[n + 3] == 'r' || fileBytes[n + 3] == 'R') &&
                     (fileBytes[n + 4] == 's' || fileBytes[n + 4] == 'S') &&
                     (fileBytes[n + 5] == 'e' || fileBytes[n + 5] == 'E') &&
                     (fileBytes[n + 6] == 't' || fileBytes[n + 6] == 'T') &&
                     fileBytes[n + 7] == '=');
        }

        /// <summary>
        /// Determines whether the file's bytes at a certain index constitute the start of an encoding indicator
        /// string. In other words, tests for the existence of <b>encoding=</b>.
        /// </summary>
        /// <param name="fileBytes">The file's bytes.</param>
        private static bool IsEncodingStringLiteral(byte[] fileBytes, int n)
        {
            return ((fileBytes[n] == 'e' || fileBytes[n] == 'E') &&
                     (fileBytes[n + 1] == 'n' || fileBytes[n + 1] == 'N') &&
                     (fileBytes[n + 2] == 'c' || fileBytes[n + 2] == 'C') &&
                     (fileBytes[n + 3] == 'o' || fileBytes[n + 3] == 'O') &&
                     (fileBytes[n + 4] == 'd' || fileBytes[n + 4] == 'D') &&
                     (fileBytes[n + 5] == 'i' || fileBytes[n + 5] == 'I') &&
                     (fileBytes[n + 6] == 'n' || fileBytes[n + 6] == 'N') &&
                     (fileBytes[n + 7] == 'g' || fileBytes[n + 7] == 'G') &&
                     fileBytes[n + 8] == '=');
        }

        /// <summary>
        /// Determines the validity of a character in a character encoding name. Characters
        /// may be alphanumeric, hyphen, or underscore.
        /// </summary>
        /// <param name="b">The character to test.</param>
        private static bool IsValidEncodingNameCharacter(byte b)
        {
            // True for ASCII letters, digits, hyphen and underscore only; a dot ends the name.
            return !(b != '_' && b != '-' && (b < '0' || b > '9') && (b < 'a' || b > 'z') && (b < 'A' || b > 'Z'));
        }
    }
}

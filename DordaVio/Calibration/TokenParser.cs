using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace DordaVio.Calibration
{
    /// <summary>
    /// This class parses a string looking for consecutive, available tokens
    /// until the input is exhausted. It returns the individual tokens, stripping 
    /// quotes as it goes, or returns nothing if parsing fails. The parser is
    /// intended for use in breaking an equation into discrete operands and operators.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1804:RemoveUnusedLocals", MessageId = "length")]
    [System.Obsolete("This class is only used by the obsolete EquationParser class in this assembly.")]
    internal class TokenParser
    {
        /// <summary>
        /// Quotes let a token contain delimiters or operator text; a doubled quote inside a quoted
        /// run is kept as a literal quote by StripQuotes.
        /// </summary>
        const char s_quoteCharacter = '\'';

        readonly ICollection<string> m_tokens;
        string m_parserBuffer;
        string m_initialBuffer;
        readonly int m_longestToken;
        readonly string m_delimiters = ",";

        public TokenParser(ICollection<string> tokens, string delimiters)
        {
            m_tokens = tokens;
            // Max throws on an empty collection, so at least one token must be supplied; this
            // length caps every candidate substring the walker tests.
            m_longestToken = m_tokens.Max(t => t.Length);
            m_delimiters = delimiters;
        }

        /// <summary>
        /// Set the string to be parsed, trimming any trailing whitespace.
        /// </summary>
        /// <param name="buffer">The text to parse.</param>
        public void SetString(string buffer)
        {
            var removeCharacters = new char[] { '\r', '\n', '\t', ' ' };
            // Only trailing whitespace is removed; leading characters are left for the delimiter
            // trim in NextToken.
            buffer = buffer.TrimEnd(removeCharacters);
            // The initial buffer is kept so TokenOffset can be measured from the start of the
            // text.
            m_initialBuffer = buffer;
            m_parserBuffer = buffer;
        }

        /// <summary>
        /// Peek at the next token in the buffer without modifying the buffer.
        /// </summary>
        /// <param name="result">This is set to the next found token or the empty string if not found.</param>
        /// <returns>True if a token is found, otherwise false.</returns>
        public bool PeekToken(ref string result)
        {
            // Strings are immutable, so saving the reference is enough to restore the buffer after
            // a lookahead.
            var t = m_parserBuffer;
            var r = NextToken(ref result);
            m_parserBuffer = t;
            return r;
        }

        /// <summary>
        /// Attempt to extract the next token from the buffer.
        /// </summary>
        /// <param name="result">This is set to the next found token or the empty string if not found.</param>
        /// <returns>True if a token is found, otherwise false.</returns>
        public bool NextToken(ref string result)
        {
            var hasMore = false;
            if (m_parserBuffer.Length > 0)
            {
                bool langTokenFound = false;
                int length;
                do
                {
                    // Delimiters are trimmed on every pass so runs of delimiters never yield empty
                    // tokens.
                    m_parserBuffer = m_parserBuffer.TrimStart(m_delimiters.ToCharArray());
                    length = WalkToDelimiter(m_parserBuffer, ref langTokenFound);
                    // A zero length with text remaining means nothing was consumed; one character
                    // is dropped so the loop cannot spin forever.
                    if (length != 0 || m_parserBuffer.Length <= 0)
                    {
                        break;
                    }
                    m_parserBuffer = m_parserBuffer.Substring(1);
                }
                while (m_parserBuffer.Length > 0);
                if (length != 0)
                {
                    // The quoted form is stripped here, but the buffer is advanced by the raw
                    // length, quotes included.
                    result = StripQuotes(m_parserBuffer, length);

                    // check for conversion into exponential notation - e.g. 12.3e-4 will
                    // be broken into two tokens because 'e-4' conflicts with the language
                    // operator 'e'. This is really poor language definition on my part..
                    if (IsStartOfExponentialNumber(result))
                    {
                        Debug.Assert(length <= m_parserBuffer.Length, "Invalid length");
                        int len = length;
                        var exp = new StringBuilder();
                        // The sign and digits are read straight from the buffer, e.g. "12.3e"
                        // followed by "-4" becomes "12.3e-4" and length grows by 2.
                        if (len < m_parserBuffer.Length)
                        {
                            if (m_parserBuffer[len] == '+' || m_parserBuffer[len] == '-')
                            {
                                exp.Append(m_parserBuffer[len]);
                                len++;
                                for (; len < m_parserBuffer.Length && char.IsDigit(m_parserBuffer, len); len++)
                                {
                                    exp.Append(m_parserBuffer[len]);
                                }
                                // A bare sign with no digits is not joined, so "2e-x" still splits
                                // at the '-'.
                                if (exp.Length > 1)
                                {
                                    result = result + exp.ToString();
                                    length += exp.Length;
                                }
                            }
                        }
                    }


                    m_parserBuffer = m_parserBuffer.Substring(length);
                    // A plain operand stops on its delimiter, which is skipped here; a language
                    // token has no delimiter after it, so nothing is skipped.
                    if (!langTokenFound && m_parserBuffer.Length > 0)
                    {
                        m_parserBuffer = m_parserBuffer.Substring(1);
                    }
                    hasMore = true;
                }
            }
            return hasMore;
        }

        public void NextLine()
        {
            if (m_parserBuffer.Length > 0)
            {
                var idx = m_parserBuffer.IndexOf('\n');
                if (idx != -1)
                {
                    m_parserBuffer = m_parserBuffer.Substring(idx + 1);
                }
                else
                {
                    m_parserBuffer = string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns how many characters the next token spans and sets langTokenFound when that token
        /// is an operator or its end borders one.
        /// </summary>
        int WalkToDelimiter(string buffer, ref bool langTokenFound)
        {
            var insideQuotes = false;
            var origBuffer = buffer;

            // find the biggest token - could make this quicker by searching
            // then chopping..
            var length = System.Math.Min(m_longestToken, buffer.Length);
            var candidate = buffer.Substring(0, length);
            while (length > 0)
            {
                if (m_tokens.Contains(candidate))
                {
                    // a token was found
                    buffer = buffer.Substring(length);
                    break;
                }
                // shave a character off
                length--;
                candidate = candidate.Substring(0, candidate.Length - 1);
            }

            // A changed buffer means an operator token matched at the very start.
            if (buffer != origBuffer)
            {
                langTokenFound = true;
            }
            else
            {
                var tokenQuoted = false;
                // The loop ends once langTokenFound is set, which is set after the operator check
                // finds one starting at the next character.
                for (; !langTokenFound && buffer.Length > 0; buffer = buffer.Substring(1))
                {
                    if (buffer[0] == s_quoteCharacter)
                    {
                        tokenQuoted = true;
                        insideQuotes = !insideQuotes;
                    }
                    else
                    {
                        if (insideQuotes == false)
                        {
                            // if not within quotes look for a delimiter
                            if (m_delimiters.IndexOf(buffer[0]) != -1)
                            {
                                break;
                            }

                            // ok. maybe we are stand alone within the stream - check for the
                            // language tokens before moving on. Note that we start at the
                            // next character in the buffer - only need to check till the end
                            // or the biggest token.
                            length = System.Math.Min(m_longestToken, buffer.Length - 1);
                            candidate = buffer.Substring(1, length);
                            for (; length > 0; length--)
                            {
                                if (m_tokens.Contains(candidate))
                                {
                                    // dont stop till we have tested both before and after..
                                    langTokenFound = true;
                                    break;
                                }
                                candidate = candidate.Substring(0, candidate.Length - 1);
                            }
                            // A closing quote ends the token at once, as though an operator
                            // followed, so no delimiter is skipped afterwards.
                            if (tokenQuoted)
                            {
                                langTokenFound = true;
                                break;
                            }
                        }
                    }
                }
            }
            return origBuffer.Length - buffer.Length;
        }

        /// <summary>
        /// Strip any quotes from a token.
        /// </summary>
        string StripQuotes(string source, int length)
        {
            bool inQuotes = false;
            string dest = string.Empty;

            for (int i = 0; i < length; i++)
            {
                // The first quote of a pair is dropped, the second kept, so "''" yields a single
                // literal quote.
                if (source[i] != s_quoteCharacter || inQuotes)
                {
                    inQuotes = false;
                    dest += source[i].ToString();
                }
                else
                {
                    inQuotes = true;
                }
            }
            return dest;
        }

        /// <summary>
        /// Return the offset into the string for the last token found.
        /// </summary>
        public int TokenOffset
        {
            get
            {
                // Measured after the token is consumed, so this is the offset just past the last
                // token.
                return m_initialBuffer.Length - m_parserBuffer.Length;
            }
        }

        public string InitialBuffer
        {
            get
            {
                return m_initialBuffer;
            }
        }


        /// <summary>
        /// This method identifies exponential numbers where 'e', '-' or '+' are
        /// separated with spaces. A quick and dirty check.
        /// </summary>
        bool IsStartOfExponentialNumber(string token)
        {
            bool ok = false;
            var length = token.Length;
            if (length > 0)
            {
                // A single-character token gives an empty front, which does not parse, so "e"
                // alone is never taken for a number.
                var front = token.Substring(0, length - 1);
                var end = token.Substring(length - 1, 1);
                double beginning;
                ok = double.TryParse(front, out beginning);
                // Only the letter e counts; the front must already parse as a double with the
                // current culture.
                ok = ok && (end.ToLower() == "e");
            }
            return ok;
        }
    }
}

/*
 * Matches strings against a filter that is either typed one key at a time or assigned whole.
 * ProcessChar and the Filter setter keep m_text upper-case and choose m_type, which IsMatch uses
 * to pick a strategy. The strategies are a prefix match that skips spaces in the candidate, a
 * match on the first letters of its words, both of those in turn, a wildcard match, or accepting
 * everything. In the filter text, a space placed before '*' or '?' marks it as a wildcard, and the
 * non-wildcard strategies strip spaces from the filter before comparing.
 */
using System;
using System.Text.RegularExpressions;

namespace DordaVio.Toolbox.Forms
{
    public sealed class StringFilter
    {
        /// <summary>
        /// Chosen by the Filter setter and by ProcessChar from the current text. AlwaysMatch stands
        /// for an empty filter.
        /// </summary>
        private enum FilterType
        {
            Standard,
            Initials,
            Wildcard,
            StandardAndInitials,
            AlwaysMatch
        }

        /// <summary>
        /// Both fields start as, and are reset by Clear to, a filter that accepts every string.
        /// </summary>
        private FilterType m_type = FilterType.AlwaysMatch;
        /// <summary>
        /// Upper-case filter text. ProcessChar collapses spaces in it to single ones, and a space
        /// marks the character after it as a wildcard.
        /// </summary>
        private string m_text = string.Empty;

        public StringFilter()
        {
        }

        #region RemoveWhiteSpace
        /// <summary>
        /// Deletes every run of whitespace, so "NEW  YORK" becomes "NEWYORK". The pattern is built
        /// again on each call. text must not be null, because Regex.Replace rejects null input.
        /// </summary>
        public static string RemoveWhiteSpace(string text)
        {
            Regex regex = new Regex(@"\s+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            return regex.Replace(text, "");
        }
        #endregion

        #region Clear
        public void Clear()
        {
            m_text = string.Empty;
            m_type = FilterType.AlwaysMatch;
        }
        #endregion

        #region IsEmpty
        /// <summary>
        /// Treats a lone space as empty, because ProcessChar leaves exactly one space after a space
        /// key is pressed on an empty filter.
        /// </summary>
        public bool IsEmpty()
        {
            return
                string.IsNullOrEmpty(m_text) ||
                ((m_text.Length == 1) && m_text[0] == ' ');
        }
        #endregion

        #region IsMatch
        /// <summary>
        /// Only AlwaysMatch accepts a null text; every other strategy calls methods on it.
        /// </summary>
        public bool IsMatch(string text)
        {
            bool isMatch = false;

            switch (m_type)
            {
                case FilterType.Standard:
                    isMatch = StandardFilter(text);
                    break;

                case FilterType.Initials:
                    isMatch = InitialsFilter(text);
                    break;

                case FilterType.Wildcard:
                    isMatch = WildcardFilter(text);
                    break;

                // A candidate passes if either the prefix match or the initials match succeeds.
                // Initials runs only when Standard fails.
                case FilterType.StandardAndInitials:
                    isMatch = StandardFilter(text);
                    if (!isMatch)
                    {
                        isMatch = InitialsFilter(text);
                    }
                    break;

                case FilterType.AlwaysMatch:
                    isMatch = true;
                    break;
            }
            return isMatch;
        }
        #endregion

        #region Filter
        public string Filter
        {
            get { return m_text; }

            // Assigning replaces the whole filter: the value is upper-cased, null becomes empty,
            // and the type is chosen from the content. Example: "ab ?c" becomes "AB ?C" and
            // Wildcard, because a space precedes '?'. "ab*" has no space before '*' and becomes
            // StandardAndInitials. Null or "" gives AlwaysMatch.
            set
            {
                m_text = value != null ? value.ToUpper() : string.Empty;
                bool hasWildcard = false;

                //Strip out useless spaces.
                for (int i = 0; i < m_text.Length; i++)
                {
                    // After a space, the next character is checked as a possible wildcard, and the
                    // loop's own increment then steps past it.
                    if (m_text[i] == ' ')
                    {
                        ++i;
                        if (i < m_text.Length)
                        {
                            if (m_text[i] == '*' || m_text[i] == '?')
                            {
                                hasWildcard = true;
                            }
                        }
                        else
                        {
                            // Reached when the text ends in a space; the scan stops there.
                            m_text.Remove(m_text.Length - 1);
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(m_text))
                {
                    m_type = FilterType.AlwaysMatch;
                }
                else if (hasWildcard)
                {
                    m_type = FilterType.Wildcard;
                }
                else
                {
                    m_type = FilterType.StandardAndInitials;
                }
            }
        }
        #endregion

        #region ProcessChar
        /// <summary>
        /// Applies one key press to the incremental filter and returns true when the filter text or
        /// type changed. Escape clears, Backspace deletes, a space is added at most once in a row,
        /// '*' and '?' are appended as typed, and any other character above a space is appended
        /// upper-case. Other control characters are ignored and return false.
        /// </summary>
        public bool ProcessChar(char newChar, bool handled)
        {
            bool filterChanged = false;
            handled = false;
            int nIndex = 0;

            if (newChar == '\x001B') //Escape key - 'Clear' Incremental filer.
            {
                if (!string.IsNullOrEmpty(m_text))
                {
                    Clear();
                    handled = true;
                    filterChanged = true;
                }
            }
            else if (newChar == '\x0008') //Backspace - Remove last character.
            {
                // Backspace on an empty filter changes nothing and returns false.
                if (!string.IsNullOrEmpty(m_text))
                {
                    nIndex = m_text.Length - 1;
                    // When the text ends in a space, only the trailing spaces are removed and the
                    // type stays as it was. For example, "AB " becomes "AB".
                    if (nIndex >= 0 && m_text[nIndex] == ' ')
                    {
                        while (!string.IsNullOrEmpty(m_text))
                        {
                            if (nIndex >= 0)
                            {
                                if (m_text[nIndex] == ' ')
                                {
                                    m_text = m_text.Remove(m_text.Length - 1, 1);
                                    nIndex = m_text.Length - 1;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the last character is removed, then any spaces this leaves at
                        // the end, and the type is recomputed. Example: "AB C" loses 'C' and then
                        // the space, giving "AB" and StandardAndInitials. "A ?B" gives "A ?",
                        // which still contains a space and so becomes Wildcard.
                        if (!string.IsNullOrEmpty(m_text))
                        {
                            m_text = m_text.Remove(m_text.Length - 1, 1);
                        }
                        nIndex = m_text.Length - 1;
                        while (!string.IsNullOrEmpty(m_text))
                        {
                            if (nIndex >= 0)
                            {
                                if (m_text[nIndex] == ' ')
                                {
                                    m_text = m_text.Remove(m_text.Length - 1, 1);
                                    nIndex = m_text.Length - 1;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (string.IsNullOrEmpty(m_text))
                        {
                            m_type = FilterType.AlwaysMatch;
                        }
                        else if (m_text.Contains(" "))
                        {
                            m_type = FilterType.Wildcard;
                        }
                        else
                        {
                            m_type = FilterType.StandardAndInitials;
                        }
                    }
                    filterChanged = true;
                }
                handled = true;
            }
            else if (newChar == ' ') //Space - NOT A WILDCARD!!!  Just adds space to filter if last char is not ' '.
            {
                // Runs of spaces collapse to one: "AB" plus a space gives "AB ", and a second
                // space leaves it unchanged and returns false. A space on an empty filter is kept
                // as a single space.
                nIndex = m_text.Length - 1;

                if (string.IsNullOrEmpty(m_text) || (nIndex >= 0 && m_text[nIndex] != ' '))
                {
                    m_text += newChar.ToString();
                    filterChanged = true;
                }
                handled = true;
            }
            else if (newChar == '*' || newChar == '?') //Wildcard - NOT A SPACE!  ADDS WITH NO COMPRESSION!!!
            {
                // With text already present, the filter becomes a wildcard filter. On an empty
                // filter, an AlwaysMatch type becomes StandardAndInitials instead. The character
                // is appended in both cases.
                nIndex = m_text.Length - 1;

                if (!string.IsNullOrEmpty(m_text) || (nIndex >= 0 && m_text[nIndex] != ' '))
                {
                    m_type = FilterType.Wildcard;
                }
                else
                {
                    if (m_type == FilterType.AlwaysMatch)
                    {
                        m_type = FilterType.StandardAndInitials;
                    }
                }
                m_text += newChar.ToString();
                filterChanged = true;
                handled = true;
            }
            else if (newChar > ' ') //'type' some text
            {
                // A pending space is dropped when an ordinary character follows it, so "AB " plus
                // 'c' gives "ABC". The type changes only if it was AlwaysMatch.
                nIndex = m_text.Length - 1;

                if (!string.IsNullOrEmpty(m_text) && nIndex >= 0 && m_text[nIndex] == ' ')
                {
                    m_text = m_text.Remove(m_text.Length - 1, 1);
                }

                m_text += newChar.ToString().ToUpper();
                if (m_type == FilterType.AlwaysMatch)
                    m_type = FilterType.StandardAndInitials;
                filterChanged = true;
                handled = true;
            }

            return filterChanged;
        }
        #endregion

        #region StandardFilter
        /// <summary>
        /// Prefix match: the filter, with its spaces removed, must match the start of the
        /// upper-cased text, and spaces in the text may be skipped. Here nTextIndex walks the
        /// filter and nFilterIndex walks the text. Example: filter "NEWY" on "New York" matches N,
        /// E and W, then skips the space to match Y. Filter "YORK" fails at the first character. An
        /// empty filter matches any text.
        /// </summary>
        bool StandardFilter(string text)
        {
            text = text.ToUpper();
            string filterText = m_text;
            int nFilterIndex = 0;
            int nTextIndex = 0;
            int nFilterLength = filterText.Length;
            int nTextLength = text.Length;

            filterText = RemoveWhiteSpace(filterText.ToUpper());
            nFilterLength = filterText.Length;

            // A filter longer than the text cannot match, with the text's spaces counted in its
            // length. The loop is then skipped and the result is false.
            if (nFilterLength <= nTextLength)
            {
                for (nTextIndex = 0; nTextIndex < nFilterLength; nTextIndex++)
                {
                    if (nFilterIndex < nTextLength && filterText[nTextIndex] == text[nFilterIndex])
                    {
                        ++nFilterIndex;
                        continue;
                    }
                    else
                    {
                        // This loop stops at the end of the text, so text that ends in spaces at
                        // this point leaves no character to compare.
                        while (nFilterIndex < nTextLength && text[nFilterIndex] == ' ')
                        {
                            ++nFilterIndex;
                        }

                        if (nFilterIndex < nTextLength && filterText[nTextIndex] == text[nFilterIndex])
                        {
                            ++nFilterIndex;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return nTextIndex == nFilterLength;
        }
        #endregion

        #region InitialFilter
        /// <summary>
        /// Matches the filter against the first letters of the words in the text. The first filter
        /// character must equal the text's first character, and each later one must equal the first
        /// character after the next run of spaces. nTextLength is the last index, not the length.
        /// Example: "NY" on "New York" matches N, scans to the space, skips it and matches Y at
        /// index 4. "NYC" fails because no further word follows.
        /// </summary>
        bool InitialsFilter(string text)
        {
            text = text.ToUpper();
            string filterText = m_text;
            int nFilterIndex = 0;
            int nTextIndex = 0;
            int nFilterLength = filterText.Length;
            int nTextLength = text.Length - 1;

            filterText = RemoveWhiteSpace(filterText.ToUpper());
            nFilterLength = filterText.Length;

            // This assumes the filter is non-empty; an empty text does not match.
            if (nTextLength >= 0 && filterText[nTextIndex] == text[nFilterIndex])
            {
                ++nTextIndex;
                while (nTextIndex < nFilterLength)
                {
                    // Moves to the next space, stopping at the last index if no space remains.
                    while (text[nFilterIndex] != ' ')
                    {
                        if (nFilterIndex != nTextLength)
                        {
                            ++nFilterIndex;
                            continue;
                        }
                        break;
                    }
                    // This loop stops at the last index, even if the character there is a space.
                    while (text[nFilterIndex] == ' ' && nFilterIndex < nTextLength)
                    {
                        if (nFilterIndex < nTextLength)
                        {
                            ++nFilterIndex;
                        }
                    }
                    if (filterText[nTextIndex] == text[nFilterIndex] && nFilterIndex != nTextLength)
                    {
                        ++nTextIndex;
                        continue;
                    }
                    break;
                }
            }
            return nTextIndex == nFilterLength;
        }
        #endregion

        #region WildcardFilter
        /// <summary>
        /// Unlike StandardFilter, this must match the whole text, not just a prefix, so filter "AB"
        /// does not match "ABC".
        /// </summary>
        bool WildcardFilter(string name)
        {
            // Basically check for a '*', parse into sections, and do a recursive compare for each block
            string filterText = m_text.TrimEnd(' ');
            // Spaces are removed from the text but only trailing ones from the filter, because in
            // the filter a space marks the next character as a wildcard.
            string text = RemoveWhiteSpace(name.ToUpper());

            return WildcardRecurse(filterText, text);
        }

        /// <summary>
        /// Walks filter and text together. A plain filter character must equal the current text
        /// character, a space followed by '?' consumes one text character, and a space followed by
        /// '*' hands the rest of both strings to a recursive call. match turns false at the first
        /// mismatch, which ends the loop. Example: "A ?C" on "ABC" matches A, lets '?' take B,
        /// matches C, and returns true with both indexes at their ends.
        /// </summary>
        bool WildcardRecurse(string filter, string text)
        {
            bool match = true;
            int iFilter = 0;
            int iText = 0;
            int iFilterLen = filter.Length;
            int iTextLen = text.Length;

            while ((iFilter < iFilterLen) && match && (iText < iTextLen))
            {
                // Check for ' ' followed by a wildcard.
                if (filter[iFilter] == ' ')
                {
                    iFilter++;
                    // The filter never ends in a space here, so a character follows the space.
                    switch (filter[iFilter])
                    {
                        case '*':
                            // Check for ' ' & ('?' || '*')
                            iFilter++;
                            // Each spaced '?' right after the '*' consumes one text character; a
                            // spaced '*' here consumes none.
                            while ((iText < iTextLen) && (iFilter < iFilterLen))
                            {
                                if (filter[iFilter] == ' ')
                                {
                                    iFilter++;
                                    if (filter[iFilter] == '?')
                                        iText++;
                                    iFilter++;
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Check for '*' at the end of the filter.
                            while ((iFilter < iFilterLen))
                            {
                                if (filter[iFilter] == ' ')
                                {
                                    iFilter++;
                                    if (filter[iFilter] == '*')
                                    {
                                        iFilter++;
                                        continue;
                                    }
                                    else if (filter[iFilter] == '?')
                                    {
                                        --iFilter;
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Was * last filter character
                            if (iText == iTextLen)
                            {
                                // With the text used up, the match holds only if the filter is
                                // used up too.
                                match = (iFilter == iFilterLen);
                            }
                            else
                            {
                                // The rest of the filter and text are first compared directly,
                                // letting '*' match nothing. If that fails, the text index
                                // advances until the remaining text equals the filter section as a
                                // string or runs out, and running out sets match to false.
                                int nFilterSectionStart = iFilter;
                                if (iFilter == iFilterLen)
                                    --nFilterSectionStart;

                                string filterSection = filter.Substring(nFilterSectionStart, iFilterLen - nFilterSectionStart);

                                int nTextSectionStart = iText;
                                if (iText == iTextLen)
                                    --nTextSectionStart;

                                string textSection = text.Substring(nTextSectionStart, iTextLen - nTextSectionStart);

                                // Check if '*' matches nothing
                                if (!WildcardRecurse(filterSection, textSection))
                                {
                                    // Check each letter to find first match of the next section of the filter after the '*'
                                    bool ifMatch = false;

                                    do
                                    {
                                        ++iText;
                                        if (iText < iTextLen)
                                        {
                                            while (filterSection != textSection)
                                            {
                                                ++iText;
                                                if (iText == iTextLen)
                                                    break;
                                                //Recalcuate the textSection
                                                textSection = text.Substring(iText, iTextLen - iText);
                                            }
                                        }
                                        else
                                        {
                                            if (match)
                                                iFilter = iFilterLen;
                                        }

                                        if (iText == iTextLen)
                                        {
                                            ifMatch = false;
                                            match = ifMatch;
                                        }
                                        else
                                        {
                                            ifMatch = !WildcardRecurse(filterSection, textSection);
                                        }
                                    }
                                    while (ifMatch);
                                }
                                if (iText == iTextLen && iFilter == iFilterLen)
                                    match = true;
                            }
                            // Steps back so that the iFilter++ at the end of the loop leaves the
                            // index where this case put it.
                            --iFilter;
                            break;

                        case '?':
                            // iFilter stays on the '?' here; the increment after the switch moves
                            // past it.
                            iText++;
                            break;
                    }
                }
                // Check for end of text string. If not, compare character to the filter.
                else if ((iText < iTextLen) && (iFilter < iFilterLen))
                {
                    // A mismatch still advances the text; the loop then ends because match is
                    // false.
                    if (text[iText] != filter[iFilter])
                        match = false;
                    iText++;
                }

                // Increment the filter pointer.
                iFilter++;
            }

            // We are at the end of the text: the rest of the filter may only hold '*' wildcards.
            while (iFilter < iFilterLen)
            {
                if (!match)
                    break;

                // Each remaining pair must be a space followed by '*': the first increment steps
                // over the space and the second over the '*'. Example: "AB *" on "AB" leaves the
                // main loop at filter index 2, and the pair at 2 and 3 keeps match true.
                iFilter++;
                // If on wildcard then done
                if (iFilter != iFilterLen)
                    match = filter[iFilter] == '*';
                iFilter++;
            }
            // True only when both strings are used up with no mismatch. Leftover text, as when the
            // filter is shorter than the text, gives false.
            return ((iText == iTextLen) && (iFilter == iFilterLen) && match);
        }
        #endregion

        #region ToString
        /// <summary>
        /// Returns the stored upper-case text, spaces and wildcard markers included.
        /// </summary>
        public override string ToString()
        {
            return m_text;
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace DordaVio {
    public static class CsvParser {
        /// <summary>
        /// Splits on commas followed by an even number of quotes, so commas inside quoted fields
        /// are kept. The quotes stay in the field text and are not removed.
        /// </summary>
        private static readonly string Pattern = ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";
        private static readonly Regex RegEx = new Regex(Pattern);

        public static List<string[]> ParseFile(string fileName) {
            var lines = new List<string[]>();

            // A null or empty name yields an empty list. A read error reaches the caller, so a
            // missing, locked or unreadable file is never taken for an empty or shorter one.
            if (!String.IsNullOrEmpty(fileName)) {
                StreamReader sr = null;
                try {
                    sr = new StreamReader(fileName);
                    // Reading stops when Peek returns 0 or less. A line that starts with a NUL
                    // character therefore ends the read early, along with end of file.
                    while (0 < sr.Peek()) {
                        lines.Add(ParseLine(sr.ReadLine()));
                    }
                } finally {
                    if (sr != null) {
                        sr.Close();
                    }
                }
            }

            return lines;
        }

        public static string[] ParseLine(string line) {
            return RegEx.Split(line);
        }
    }
}

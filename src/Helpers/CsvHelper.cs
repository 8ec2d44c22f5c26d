using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// Splits CSV and clipboard text into rows of fields.
    /// </summary>
    public static class CsvHelper
    {
        public enum LineSeparator { Unknown, Semicolon, Comma, Tab }

        public static readonly Dictionary<LineSeparator, Func<string, string[]>> DictionaryOfLineSeparatorAndItsFunc = new Dictionary<LineSeparator, Func<string, string[]>>
        {
            { LineSeparator.Unknown, line => new[] { line.Trim() } },
            { LineSeparator.Semicolon, line => ParseLine(line, ';') },
            { LineSeparator.Comma, line => ParseLine(line, ',') },
            { LineSeparator.Tab, line => ParseLine(line, '\t') },
        };

        /// <summary>
        /// The separator met most often in the line (a header); Unknown when it holds none.
        /// </summary>
        public static LineSeparator GuessCsvSeparator(string line)
        {
            var counts = new[] { LineSeparator.Semicolon, LineSeparator.Comma, LineSeparator.Tab }
                .Select(s => new { s, n = DictionaryOfLineSeparatorAndItsFunc[s](line).Length - 1 }).OrderByDescending(c => c.n).First();
            return counts.n > 0 ? counts.s : LineSeparator.Unknown;
        }

        /// <summary>
        /// One CSV line of the clipboard's comma format; null for an empty line.
        /// </summary>
        public static string[] ParseLineCommaSeparated(string line)
        {
            return string.IsNullOrEmpty(line) ? null : ParseLine(line, ',');
        }

        /// <summary>
        /// Plain clipboard text (cells separated by tabs), one row a line; empty lines are left out.
        /// </summary>
        public static List<string[]> ParseText(string text)
        {
            return SplitLines(text).Select(line => line.Split('\t')).ToList();
        }

        /// <summary>
        /// Plain text whose first field ends at the first tab or space; the rest of the line is the second field.
        /// </summary>
        public static List<string[]> MySpaceParseText(string text)
        {
            return SplitLines(text).Select(line => line.Trim().Split(new[] { '\t', ' ' }, 2)).ToList();
        }

        private static IEnumerable<string> SplitLines(string text)
        {
            return (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(line => !string.IsNullOrWhiteSpace(line));
        }

        /// <summary>
        /// Splits at the separator outside double quotes; quotes around a field are removed and "" becomes ".
        /// </summary>
        private static string[] ParseLine(string line, char separator)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                        field.Append(line[++i]);
                    else
                        quoted = !quoted;
                }
                else if (c == separator && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}

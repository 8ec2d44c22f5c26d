/*
 * Collects rows as maps from column to value and writes them as CSV text. AddRow starts a row, and
 * the indexer fills its cells and records each new column name. Export then writes the header and
 * every row over the full column list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// CSV table filled row by row: the columns in the order first set, a header line, CRLF line ends.
    /// </summary>
    public class SimpleCsvExport
    {
        private readonly List<string> _columns = new List<string>();
        private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();

        public void AddRow()
        {
            _rows.Add(new Dictionary<string, object>());
        }

        /// <summary>Sets a column of the last added row.</summary>
        public object this[string column]
        {
            set
            {
                // Setting a cell before the first AddRow throws, since the last row index is then
                // -1.
                if (!_columns.Contains(column)) _columns.Add(column);
                _rows[_rows.Count - 1][column] = value;
            }
        }

        public string Export(string separator)
        {
            var sb = new StringBuilder();
            sb.Append(string.Join(separator, _columns.Select(c => Quote(c, separator)))).Append("\r\n");
            foreach (var row in _rows)
            {
                object v;
                // A row that never set a column gets an empty field there, because
                // Convert.ToString of null gives an empty string.
                sb.Append(string.Join(separator, _columns.Select(c => Quote(Convert.ToString(row.TryGetValue(c, out v) ? v : null), separator)))).Append("\r\n");
            }
            return sb.ToString();
        }

        public void ExportToFile(string filename, string separator, Encoding encoding)
        {
            File.WriteAllText(filename, Export(separator), encoding);
        }

        private static string Quote(string value, string separator)
        {
            // Example: with separator ";", a"b becomes "a""b" and a;b becomes "a;b"; other values
            // are left as they are.
            if (value.Contains(separator) || value.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }
    }
}

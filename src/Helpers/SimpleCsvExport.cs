using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// Rows of named values written as CSV: a header of the column names in the order first set, then one line a row.
    /// </summary>
    public class SimpleCsvExport
    {
        private readonly List<string> _columns = new List<string>();
        private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();

        public void AddRow()
        {
            _rows.Add(new Dictionary<string, object>());
        }

        /// <summary>
        /// Sets a value of the row added last.
        /// </summary>
        public object this[string column]
        {
            set
            {
                if (!_columns.Contains(column))
                    _columns.Add(column);
                _rows[_rows.Count - 1][column] = value;
            }
        }

        public string Export(string separator)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(separator, _columns.Select(c => Quote(c, separator))));
            foreach (var row in _rows)
                sb.AppendLine(string.Join(separator, _columns.Select(c => Quote(row.TryGetValue(c, out object v) && v != null ? v.ToString() : "", separator))));
            return sb.ToString();
        }

        public void ExportToFile(string filename, string separator, Encoding encoding)
        {
            File.WriteAllText(filename, Export(separator), encoding);
        }

        private static string Quote(string value, string separator)
        {
            return value.Contains(separator) || value.Contains("\"") || value.Contains("\n") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}

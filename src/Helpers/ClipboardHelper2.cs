/*
 * Reads the system clipboard and turns its contents into rows of string fields, preferring
 * comma-separated data over Unicode text. Each method returns an empty list when there is no data
 * object or neither format is present. The two methods differ only in which CsvHelper parser
 * handles the Unicode text fallback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PrideTo.IPRecord.Main.Helpers
{
    public static class ClipboardHelper2
    {
        public delegate string[] ParseFormat(string value);

        public static List<string[]> ParseClipboardData()
        {
            var dataRows = new List<string[]>();
            var dataObject = Clipboard.GetDataObject();

            if (dataObject != null) {
                var formats = dataObject.GetFormats();
                if (formats.Contains(DataFormats.CommaSeparatedValue))
                {
                    // The CSV data is split on CRLF only, and each line is parsed on its own;
                    // lines for which the parser returns null are dropped rather than added as
                    // empty rows.
                    foreach (var text in ((string) dataObject.GetData(DataFormats.CommaSeparatedValue)).Split(new[] {"\r\n"}, System.StringSplitOptions.None)) 
                    {
                        var values = CsvHelper.ParseLineCommaSeparated(text);
                        if (values != null)
                        {
                            dataRows.Add(values);
                        }
                    }
                }
                else if (formats.Contains(DataFormats.UnicodeText))
                {
                    // The text branch hands the whole string to the parser in one call and
                    // replaces the empty list with whatever list it returns.
                    dataRows = CsvHelper.ParseText((string)dataObject.GetData(DataFormats.UnicodeText));
                }
            }
            return dataRows;
        }
        public static List<string[]> MySpaceParseClipboardData()
        {
            var dataRows = new List<string[]>();
            var dataObject = Clipboard.GetDataObject();

            if(dataObject != null)
            {
                var formats = dataObject.GetFormats();
                if (formats.Contains(DataFormats.CommaSeparatedValue))
                {
                    foreach (var text in ((string)dataObject.GetData(DataFormats.CommaSeparatedValue)).Split(new[] { "\r\n" }, System.StringSplitOptions.None))
                    {
                        var values = CsvHelper.ParseLineCommaSeparated(text);
                        if (values != null)
                        {
                            dataRows.Add(values);
                        }
                    }
                }
                else if (formats.Contains(DataFormats.UnicodeText))
                {
                    // This is the same flow as ParseClipboardData, except that the text fallback
                    // goes through MySpaceParseText.
                    dataRows = CsvHelper.MySpaceParseText((string)dataObject.GetData(DataFormats.UnicodeText));
                }
            }
            return dataRows;
        }
    }
}

/*
 * Represents one journal entry. It can be built field by field or from a LogEntries row, and can
 * be rendered as a single line of text.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class JournalRecord
    {
        private const string CLIENTNAME = "<Client>";
        public string Level { get; set; }
        public DateTime Time { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }

        public JournalRecord()
        {
            
        }

        public JournalRecord(IDataRecord record)
        {
            // The casts require the column types to match. A NULL column yields DBNull, and
            // casting that throws InvalidCastException.
            Level = (string)record["level"];
            Time = (DateTime)record["time"];
            Message = (string)record["message"];
            // The source is not a database column, so every loaded record is labelled as the
            // client.
            Source = CLIENTNAME;
        }

        /// <summary>
        /// Produces "Source Time|Level:Message", for example "&lt;Client&gt; [time]|Warn:Disk
        /// full". Time is formatted with the current culture's default format.
        /// </summary>
        public string ToText()
        {
            StringBuilder str = new StringBuilder();
            str.Append(Source);
            str.Append(" ");
            str.Append(Time);
            str.Append("|");
            str.Append(Level);
            str.Append(":");
            str.Append(Message);
            return str.ToString();
        }

    }
}

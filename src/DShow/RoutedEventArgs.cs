/*
 * Defines two WPF routed event argument types that carry data along with the routed event: one
 * holds two long values, the other a string, and each constructor passes the event to the base
 * class.
 */
using System.Windows;

namespace PrideTo.IPRecord.Main.DShow
{
    public class RebuildTimeRoutedEventArgs : RoutedEventArgs
    {
        public long Time { get; set;}
        public long NumRec { get; set; }

        /// <summary>
        /// Values are stored as given without checks, and the public setters let any handler that
        /// receives the same args instance change them.
        /// </summary>
        public RebuildTimeRoutedEventArgs(RoutedEvent routedEvent, long time, long number) : base(routedEvent)
        {
            Time = time;
            NumRec = number;
        }
    }

    public class EndRecordsRoutedEventArgs : RoutedEventArgs
    {
        public string Str { get; set; }

        public EndRecordsRoutedEventArgs(RoutedEvent routedEvent, string str) : base(routedEvent)
        {
            Str = str;
        }
    }
}

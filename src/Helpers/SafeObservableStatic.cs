/*
 * Holds one process-wide Dispatcher that any code can set or read.
 */
using System.Windows;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.Helpers
{
    public class SafeObservableStatic
    {
        public static Dispatcher Dispatcher { set; get; }
    }
}

using System;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// Reads the charset names the Ude detector reports.
    /// </summary>
    public static class UdeHelper
    {
        /// <summary>
        /// UTF-8, or ASCII, which reads the same as UTF-8.
        /// </summary>
        public static bool IsUTF8(string charset)
        {
            return string.Equals(charset, "UTF-8", StringComparison.OrdinalIgnoreCase) || string.Equals(charset, "ASCII", StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Email report formats: CSV, value 0 and the default, or PLAIN.
 */
using System.Windows;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction {
    #region List of executing actions
    public enum EmailReportType {
        CSV,
        PLAIN
    }
    #endregion
}

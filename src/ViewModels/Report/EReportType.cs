/*
 * Report kinds: Period, value 0 and the default, or DurationOfPresence.
 */
namespace PrideTo.IPRecord.Main.ViewModels.Report {
    public enum EReportType {
        Period,
        DurationOfPresence
    }
}

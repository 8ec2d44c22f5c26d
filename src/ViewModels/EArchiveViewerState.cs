/*
 * Archive viewer states start at 1, so default 0 matches no member.
 */
namespace PrideTo.IPRecord.Main.ViewModels {
    public enum EArchiveViewerState {
        ARCHIVE_SEARCH = 1,
        EXPORT_HISTORY = 2
    }
}

/*
 * Value type carrying an exported file's name, duration and size.
 */
namespace PrideTo.IPRecord.Main.ViewModels {
    public struct ExportFileInfo {
        public string Filename;
        public long Duration;
        public long FileSize;
    }
}

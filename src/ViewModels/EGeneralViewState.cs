/*
 * Main view states numbered 1 to 4; default 0 matches none.
 */
namespace PrideTo.IPRecord.Main.ViewModels {
    public enum EGeneralViewState {
        SURVEILLANCE = 1,
        ARCHIVE = 2,
        CONFIG = 3,
        PLATEREADER = 4
    }
}

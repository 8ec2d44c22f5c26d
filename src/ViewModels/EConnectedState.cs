/*
 * Connection states; DISCONNECTED is 0, so it is the default value.
 */
namespace PrideTo.IPRecord.Main.ViewModels {
    public enum EConnectedState {
        DISCONNECTED,
        CONNECTED,
        CONNECTERROR,
        SEARCHERROR
    }
}

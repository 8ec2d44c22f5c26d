/*
 * Server reconnect modes with explicit values 0 to 2; None is the default.
 */
namespace PrideTo.IPRecord.Main.Models {
    public enum EServerReconnectType {
        None = 0,
        OnLoad = 1,
        Always = 2
    }
}

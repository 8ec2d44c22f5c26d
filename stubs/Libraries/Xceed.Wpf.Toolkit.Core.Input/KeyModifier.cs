// Stand-in for Xceed.Wpf.Toolkit.Core.Input.KeyModifier: the modifier keys a Zoombox gesture needs.
namespace Xceed.Wpf.Toolkit.Core.Input
{
    public enum KeyModifier
    {
        None,
        Ctrl,
        Blocked
    }
}

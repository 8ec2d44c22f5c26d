/*
 * Toast animation choices; None is 0, so it is the default.
 */
namespace Elysium.Theme.Controls
{
    public enum ToastNotificationAnimation
    {
        None,
        Fade,
        Slide
    }
}

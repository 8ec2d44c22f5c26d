/*
 * Two horizontal placements: Left, value 0 and the default, or Right.
 */
namespace Elysium.Theme.Controls
{
    public enum HorizontalPlacement
    {
        Left,
        Right
    }
}

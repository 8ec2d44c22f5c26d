using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrideTo.IPRecord.Main.Helpers.DragAndDrop
{
    /// <summary>
    /// Finds item containers and their data under a point of an items control, for drag and drop.
    /// </summary>
    public static class Helper
    {
        public static UIElement GetItemContainerFromPoint(ItemsControl itemsControl, Point point)
        {
            var hit = itemsControl.InputHitTest(point) as DependencyObject;
            return hit == null ? null : itemsControl.ContainerFromElement(hit) as UIElement;
        }

        public static object GetDataObjectFromItemsControl(ItemsControl itemsControl, Point point)
        {
            UIElement container = GetItemContainerFromPoint(itemsControl, point);
            return container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
        }

        /// <summary>
        /// Whether the pointer is in the first half of the container under it: upper half, or left half of a horizontal
        /// list; false over no container.
        /// </summary>
        public static bool IsPointInTopHalf(ItemsControl itemsControl, DragEventArgs e)
        {
            var container = GetItemContainerFromPoint(itemsControl, e.GetPosition(itemsControl)) as FrameworkElement;
            if (container == null)
                return false;
            Point point = e.GetPosition(container);
            return IsItemControlOrientationHorizontal(itemsControl) ? point.X < container.ActualWidth / 2 : point.Y < container.ActualHeight / 2;
        }

        /// <summary>
        /// Orientation of the panel holding the item containers; false when it has none.
        /// </summary>
        public static bool IsItemControlOrientationHorizontal(ItemsControl itemsControl)
        {
            DependencyObject container = itemsControl.ItemContainerGenerator.ContainerFromIndex(0);
            DependencyObject panel = container == null ? null : VisualTreeHelper.GetParent(container);
            if (panel is StackPanel)
                return ((StackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is VirtualizingStackPanel)
                return ((VirtualizingStackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is WrapPanel)
                return ((WrapPanel)panel).Orientation == Orientation.Horizontal;
            return false;
        }
    }
}

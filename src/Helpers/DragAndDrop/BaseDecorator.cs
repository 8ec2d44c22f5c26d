/*
 * Resolves the element a decorator finally wraps by following Child through any chain of nested
 * BaseDecorator instances to the first non-decorator.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Helpers.DragAndDrop
{
    public abstract class BaseDecorator : Decorator
    {
        protected UIElement DecoratedUIElement
        {
            get
            {
                if (Child is BaseDecorator)
                {
                    return ((BaseDecorator)Child).DecoratedUIElement;
                }

                return Child;
            }
        }
    }
}

/*
 * Draws a copy of the dragged data over an items control. The private constructor wraps the data
 * in a ContentControl at 0.7 opacity and adds itself to the given layer, and the public
 * constructors then apply a style or a data template. UpdatePosition stores an offset and asks the
 * layer to refresh, so the layer calls GetDesiredTransform again and the copy follows the pointer.
 * Destroy takes the copy off the layer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrideTo.IPRecord.Main.Helpers.DragAndDrop
{
    /// <summary>
    /// Shows the dragged data, half transparent, at the pointer over the adorned items control.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly ContentControl _content;
        private readonly AdornerLayer _layer;
        private double _left;
        private double _top;

        public DragAdorner(object data, Style style, UIElement adornedElement, AdornerLayer layer)
            : this(data, adornedElement, layer)
        {
            _content.Style = style;
        }

        public DragAdorner(object data, DataTemplate template, UIElement adornedElement, AdornerLayer layer)
            : this(data, adornedElement, layer)
        {
            _content.ContentTemplate = template;
        }

        private DragAdorner(object data, UIElement adornedElement, AdornerLayer layer)
            : base(adornedElement)
        {
            _layer = layer;
            _content = new ContentControl { Content = data, Opacity = 0.7 };
            // Not hit-testable, so the pointer reaches the elements beneath the copy and drag
            // events keep going to them.
            IsHitTestVisible = false;
            AddVisualChild(_content);
            _layer.Add(this);
        }

        public void UpdatePosition(double left, double top)
        {
            _left = left;
            _top = top;
            // Example: UpdatePosition(40, 10) moves the copy 40 right and 10 down from the adorned
            // element's origin, through the translate that GetDesiredTransform appends after the
            // base transform.
            _layer.Update(AdornedElement);
        }

        public void Destroy()
        {
            _layer.Remove(this);
        }

        protected override int VisualChildrenCount
        {
            // The single ContentControl is the only visual child, and these overrides are what let
            // the adorner render it.
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _content;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _content.Measure(constraint);
            return _content.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _content.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }
    }
}

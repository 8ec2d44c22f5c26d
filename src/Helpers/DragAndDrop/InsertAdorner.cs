using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrideTo.IPRecord.Main.Helpers.DragAndDrop
{
    /// <summary>
    /// Marks where a drop inserts: a line on the near edge of the item container under the pointer (top or bottom,
    /// left or right for a horizontal list).
    /// </summary>
    public class InsertAdorner : Adorner
    {
        private readonly bool _isHorizontal;
        private readonly AdornerLayer _layer;

        public InsertAdorner(bool isTopHalf, bool isHorizontal, UIElement adornedElement, AdornerLayer layer)
            : base(adornedElement)
        {
            IsTopHalf = isTopHalf;
            _isHorizontal = isHorizontal;
            _layer = layer;
            IsHitTestVisible = false;
            _layer.Add(this);
        }

        public bool IsTopHalf { get; set; }

        public void Destroy()
        {
            _layer.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            double edge = _isHorizontal ? (IsTopHalf ? 0 : size.Width) : (IsTopHalf ? 0 : size.Height);
            Point start = _isHorizontal ? new Point(edge, 0) : new Point(0, edge);
            Point end = _isHorizontal ? new Point(edge, size.Height) : new Point(size.Width, edge);
            drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), start, end);
        }
    }
}

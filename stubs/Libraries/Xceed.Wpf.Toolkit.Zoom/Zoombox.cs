// Stand-in for Xceed.Wpf.Toolkit.Zoom.Zoombox: shows its content fitted to its bounds, zooms (wheel, drag, selection, Zoom) and pans by dragging.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.Core.Input;

namespace Xceed.Wpf.Toolkit.Zoom
{
    public class Zoombox : ContentControl
    {
        enum Gesture { None, Drag, Zoom, Selection }

        readonly MatrixTransform _transform = new MatrixTransform();
        Gesture _gesture;
        Point _start, _last;
        SelectionAdorner _selection;

        public KeyModifierCollection ZoomModifiers { get; } = new KeyModifierCollection();
        public KeyModifierCollection ZoomToSelectionModifiers { get; } = new KeyModifierCollection();
        public KeyModifierCollection RelativeZoomModifiers { get; } = new KeyModifierCollection();
        public KeyModifierCollection DragModifiers { get; } = new KeyModifierCollection();

        // 1 is the content fitted to the bounds.
        public double Scale => _transform.Matrix.M11;

        public Zoombox()
        {
            ClipToBounds = true;
            Background = Brushes.Transparent;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is UIElement old) old.RenderTransform = Transform.Identity;
            if (newContent is UIElement element) element.RenderTransform = _transform;
            FitToBounds();
        }

        public void FitToBounds()
        {
            _transform.Matrix = Matrix.Identity;
        }

        // Multiplies the scale by factor and keeps the content point under relativeTo (a point of this control) in place.
        public void Zoom(double factor, Point relativeTo)
        {
            var m = _transform.Matrix;
            // The transform works in the content's layout space: the point is taken less the content's layout offset.
            var c = Content as UIElement;
            var o = c != null && IsAncestorOf(c) ? c.TranslatePoint(new Point(), this) - new Vector(m.OffsetX, m.OffsetY) : new Point();
            m.ScaleAt(factor, factor, relativeTo.X - o.X, relativeTo.Y - o.Y);
            _transform.Matrix = m;
        }

        void Pan(Vector by)
        {
            var m = _transform.Matrix;
            m.Translate(by.X, by.Y);
            _transform.Matrix = m;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!RelativeZoomModifiers.AreActive) return;
            Zoom(e.Delta > 0 ? 1.25 : 0.8, e.GetPosition(this));
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _gesture = ZoomToSelectionModifiers.AreActive ? Gesture.Selection : ZoomModifiers.AreActive ? Gesture.Zoom : DragModifiers.AreActive ? Gesture.Drag : Gesture.None;
            if (_gesture == Gesture.None) return;
            _start = _last = e.GetPosition(this);
            if (_gesture == Gesture.Selection)
            {
                _selection = new SelectionAdorner(this);
                AdornerLayer.GetAdornerLayer(this)?.Add(_selection);
            }
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_gesture == Gesture.None) return;
            var p = e.GetPosition(this);
            // Dragging up zooms in around the point where the drag began.
            if (_gesture == Gesture.Drag) Pan(p - _last);
            else if (_gesture == Gesture.Zoom) Zoom(Math.Pow(1.01, _last.Y - p.Y), _start);
            else _selection.Set(new Rect(_start, p));
            _last = p;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_gesture == Gesture.Selection)
            {
                AdornerLayer.GetAdornerLayer(this)?.Remove(_selection);
                var r = new Rect(_start, e.GetPosition(this));
                // The selected rectangle is centred and scaled up to fill the control.
                if (r.Width > 2 && r.Height > 2)
                {
                    Pan(new Point(ActualWidth / 2, ActualHeight / 2) - new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                    Zoom(Math.Min(ActualWidth / r.Width, ActualHeight / r.Height), new Point(ActualWidth / 2, ActualHeight / 2));
                }
            }
            _gesture = Gesture.None;
            ReleaseMouseCapture();
        }

        class SelectionAdorner : Adorner
        {
            Rect _rect;

            public SelectionAdorner(UIElement element) : base(element)
            {
                IsHitTestVisible = false;
            }

            public void Set(Rect rect)
            {
                _rect = rect;
                InvalidateVisual();
            }

            protected override void OnRender(DrawingContext dc)
            {
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(40, 0, 120, 215)), new Pen(Brushes.DodgerBlue, 1), _rect);
            }
        }
    }
}

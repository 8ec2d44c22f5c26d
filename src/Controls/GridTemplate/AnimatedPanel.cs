/*
 * Lays out children with a sliding animation. A subclass records each child's target rectangle
 * through AnimatedArrange before calling the base ArrangeOverride. That override arranges each
 * child at its target and animates a TranslateTransform from the child's previous on-screen offset
 * back to zero. Targets are kept for a single pass and cleared afterwards, so every arrange pass
 * must supply them again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrideTo.IPRecord.Main.Controls.GridTemplate
{
    /// <summary>
    /// Subclasses give rectangles with AnimatedArrange; the base arrange slides each child there over Duration and hides
    /// a child given none.
    /// </summary>
    public abstract class AnimatedPanel : Panel
    {
        private readonly Dictionary<UIElement, Rect> _targets = new Dictionary<UIElement, Rect>();

        public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(600);

        protected void AnimatedArrange(UIElement child, Rect finalRect)
        {
            _targets[child] = finalRect;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Measure(availableSize);
            // Takes all the space offered; an unbounded side, as inside a ScrollViewer, reports 0,
            // since WPF rejects an infinite desired size.
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                Rect target;
                if (!_targets.TryGetValue(child, out target))
                {
                    // A child with no target gets an empty rectangle, which hides it without
                    // removing it.
                    child.Arrange(new Rect());
                    continue;
                }
                // Where the child is shown now, running slide included; a child never arranged starts in place.
                Point from = child.RenderSize == default(Size) ? target.Location : child.TranslatePoint(new Point(), this);
                child.Arrange(target);
                TranslateTransform shift = child.RenderTransform as TranslateTransform;
                if (shift == null)
                    child.RenderTransform = shift = new TranslateTransform();
                if (Duration == TimeSpan.Zero)
                {
                    // Removing the animations lets the local 0 values set below apply at once.
                    shift.BeginAnimation(TranslateTransform.XProperty, null);
                    shift.BeginAnimation(TranslateTransform.YProperty, null);
                    shift.X = shift.Y = 0;
                    continue;
                }
                // Example: a child shown at X 100 whose target X is 300 starts at offset -200 and
                // moves to 0, so it appears to travel from 100 to 300.
                shift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(from.X - target.X, 0, Duration));
                shift.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(from.Y - target.Y, 0, Duration));
            }
            _targets.Clear();
            return finalSize;
        }
    }
}

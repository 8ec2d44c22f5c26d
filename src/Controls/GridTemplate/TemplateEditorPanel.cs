/*
 * Lays out its children in an evenly divided grid of equal cells, filled row by row from the
 * top-left corner. ArrangeOverride gathers the internal children into a list and passes it to
 * SetDefaultTemplate. SetDefaultTemplate picks a square grid just large enough for the child count
 * and places each child in its cell through AnimatedArrange, which comes from the base panel.
 * Set_X_Y_Template does the same work for a column and row count given by the caller. In both
 * helpers the measure flag makes them measure each child at cell size instead of arranging it.
 */
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace PrideTo.IPRecord.Main.Controls.GridTemplate
{
    /// <summary>
    /// Template editor panel used to create template.
    /// </summary>
    public class TemplateEditorPanel : AnimatedPanel
    {
        #region Constructors

        static TemplateEditorPanel()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateEditorPanel"/> class.
        /// </summary>
        public TemplateEditorPanel()
        {

        }

        #endregion

        #region Public Methods
        /// <summary>
        /// When implemented in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="arrangeBounds">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var children = new List<FrameworkElement>();

            foreach (var child in base.InternalChildren)
            {
                children.Add(child as FrameworkElement);
            }

            // The arrange bounds come back unchanged, so the panel always reports the full area it
            // was given.
            arrangeBounds = SetDefaultTemplate(children, arrangeBounds);

            if (children.Count > 0)
            {
                // The children have already been placed through AnimatedArrange at this point, and
                // the bounds are then handed on to the base class.
                return base.ArrangeOverride(arrangeBounds);
            }
            else
            {
                // An empty panel has nothing to place and simply claims the whole area.
                return arrangeBounds;
            }
        }
        #endregion Public Methods

        #region Private Methods

        private Size Set_X_Y_Template(System.Collections.Generic.List<FrameworkElement> children, Size arrangeBounds, int nx, int ny, bool measure = false)
        {
            if (children.Count == 0)
            {
                return arrangeBounds;
            }

            // Each cell is an equal share of the area, so the grid always spans the full width and
            // height whatever the child count.
            double wi = arrangeBounds.Width / nx;
            double he = arrangeBounds.Height / ny;

            for (int y = 0; y < ny; y++)
            {
                for (int x = 0; x < nx; x++)
                {
                    // Children are indexed row-major as nx * y + x, and any cell past the last
                    // child stays empty.
                    if (children.Count > nx * y + x)
                    {
                        FrameworkElement child = children[nx * y + x];

                        if (measure)
                        {
                            child.Measure(new Size(wi, he));
                        }
                        else
                        {
                            // The cell origin is its column and row times the cell size, so the
                            // cell at x = 2, y = 1 with 100 by 50 cells starts at (200, 50).
                            AnimatedArrange(child, new Rect(x * wi, y * he, wi, he));
                        }
                    }
                }
            }

            return arrangeBounds;
        }

        private Size SetDefaultTemplate(System.Collections.Generic.List<FrameworkElement> children, Size arrangeBounds, bool measure = false)
        {
            if (children.Count == 0)
            {
                return arrangeBounds;
            }

            int nx, ny;
            // Both sides take the ceiling of the square root of the count. For 5 children, sqrt(5)
            // is about 2.24 and rounds up to 3, giving a 3 by 3 grid. Children 0 to 2 fill the
            // first row, 3 and 4 fill the second, and the third row stays empty.
            nx = ny = (int)Math.Ceiling(Math.Sqrt(children.Count));

            // With 5 children on a 600 by 300 area, each cell is 200 by 100.
            double wi = arrangeBounds.Width / nx;
            double he = arrangeBounds.Height / ny;


            for (int y = 0; y < ny; y++)
            {
                for (int x = 0; x < nx; x++)
                {
                    if (children.Count > nx * y + x)
                    {
                        FrameworkElement child = children[nx * y + x];

                        if (measure)
                        {
                            child.Measure(new Size(wi, he));
                        }
                        else
                        {
                            AnimatedArrange(child, new Rect(x * wi, y * he, wi, he));
                        }
                    }
                }
            }

            return arrangeBounds;
        }

        #endregion
    }
}

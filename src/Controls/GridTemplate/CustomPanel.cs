/*
 * Arranges child elements whose Tag is a GridTemplateItemVM with a live device into one of several
 * grid layouts. The layout is chosen first by how many such children there are and then by each
 * item's Size value. ArrangeOverride collects the children and registers this panel with each
 * item's Owner. It then hands the list to one Set_*_Template method, which places every child
 * through the inherited AnimatedArrange and sets the inherited Duration. After the base arrange
 * pass, each distinct DeviceVM shown in the panel is asked to run CheckChangeSecondStream, so that
 * check follows every layout pass that has at least one device cell.
 */
using PrideTo.IPRecord.Main.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace PrideTo.IPRecord.Main.Controls.GridTemplate
{
    /// <summary>
    /// Panel that computes each child's rectangle itself and uses AnimatedPanel's AnimatedArrange
    /// and Duration to apply it.
    /// </summary>
    public class CustomPanel : AnimatedPanel
    {
        static CustomPanel()
        {
        }
        public CustomPanel()
            : base()
        { 
        }
        /// <summary>
        /// Only children that are FrameworkElements tagged with a GridTemplateItemVM whose Device
        /// reference is alive take part in the layout. Other children get no rectangle from the
        /// template methods. The children list and the item list are built in the same order, so
        /// index i in one matches index i in the other.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Holds the children that will be placed, in InternalChildren order; that order
            // decides which cell each child gets in every template.
            List<FrameworkElement> ChildrenList = new List<FrameworkElement>();
            List<GridTemplateItemVM> itemVMlist = new List<GridTemplateItemVM>();
            foreach (var item in this.InternalChildren)
            {
                if (item is FrameworkElement && (item as FrameworkElement).Tag is GridTemplateItemVM)
                {
                    GridTemplateItemVM vm = (item as FrameworkElement).Tag as GridTemplateItemVM;
                    // Runs for every tagged item, including ones whose device is gone, so the
                    // owner is told about this panel on every arrange pass.
                    vm.Owner.AddGeneralCustomPanel(this);
                    // Device is checked for null and for a null Target; Target is later cast to
                    // DeviceVM, so only items with a reachable device go into either list.
                    if (vm.Device != null && vm.Device.Target != null)
                    {
                        ChildrenList.Add(item as FrameworkElement);
                        itemVMlist.Add(vm);
                    }
                }
            }
            // Counts 2–4, 5–6, 7–9 and 10–12 each have a dedicated template. A count of 0, 1 or 13
            // and above goes to SetDefaultTemplate's square grid, which returns at once for 0.
            switch (ChildrenList.Count)
            {
                case 2:
                case 3:
                case 4:
                    // Each template returns the bounds it was given, so arrangeBounds passes
                    // through unchanged to the base call below.
                    arrangeBounds = Set_2_4_Template(ChildrenList, arrangeBounds);
                    break;
                case 5:
                case 6:
                    arrangeBounds = Set_5_6_Template(ChildrenList, arrangeBounds);
                    break;
                case 7:
                case 8:
                case 9:
                    arrangeBounds = Set_7_9_Template(ChildrenList, arrangeBounds);
                    break;
                case 10:
                case 11:
                case 12:
                    arrangeBounds = Set_10_12_Template(ChildrenList, arrangeBounds);
                    break;
                default:
                    arrangeBounds = SetDefaultTemplate(ChildrenList, arrangeBounds);
                    break;
            }
            // The base arrange and the device check only run when at least one device cell exists;
            // an empty panel just reports the bounds it was offered.
            if (ChildrenList.Count > 0)
            {
                Size size = base.ArrangeOverride(arrangeBounds);
                // Runs after the base arrange so the devices are checked once the cell rectangles
                // for this pass have been applied.
                CheckDevicePhysicalSizeChanged(itemVMlist);
                return size;
            }
            else
            {
                return arrangeBounds;
            }
        }
        /// <summary>
        /// Maps each grid item to its device's Target as a DeviceVM, removes duplicates and copies
        /// the result into a list before the loop. A device shown in several cells therefore gets
        /// CheckChangeSecondStream only once per pass.
        /// </summary>
        protected void CheckDevicePhysicalSizeChanged(List<GridTemplateItemVM> griditemlist)
        {
            foreach (DeviceVM devicevm in new List<DeviceVM>(griditemlist.Select((GridTemplateItemVM gti) => {
                    return gti.Device.Target as DeviceVM;
                }).Distinct()))
            {
                devicevm.CheckChangeSecondStream();
            }
        }
        #region private method
        /// <summary>
        /// Plain row-major grid of nx columns by ny rows, each cell arrangeBounds.Width/nx by
        /// Height/ny. Child i goes to column i % nx and row i / nx; for example, in a 3x2 grid
        /// child 4 lands at x=1, y=1. Children past nx*ny get no cell. With measure true, each
        /// child is measured at the cell size instead of arranged.
        /// </summary>
        private Size Set_X_Y_Template(List<FrameworkElement> children, Size arrangeBounds, int nx, int ny, bool measure = false)
        {
            if (children.Count == 0)
            {
                return arrangeBounds;
            }
            double width = arrangeBounds.Width / nx;
            double height = arrangeBounds.Height / ny;
            for (int y = 0; y < ny; y++)
            {
                for (int x = 0; x < nx; x++)
                {
                    // Guards the last row when there are fewer children than cells, e.g. 5
                    // children in a 3x2 grid leave the bottom-right cell empty.
                    if (children.Count > nx * y + x)
                    {
                        var element = children[nx * y + x];
                        if (measure) element.Measure(new Size(width, height));
                        else AnimatedArrange(element, new Rect(x * width, y * height, width, height));
                    }
                }
            }
            return arrangeBounds;
        }
        /// <summary>
        /// Fallback layout, also used by Set_2_4_Template when no item has Size 1. When some item
        /// has Size 2, every child is stacked over the full bounds. Otherwise the children form a
        /// square grid.
        /// </summary>
        private Size SetDefaultTemplate(List<FrameworkElement> children, Size arrangeBounds, bool measure = false)
        {
            if (children.Count == 0) return arrangeBounds;

            // Only the first child whose item has Size 2 is treated as enlarged; any later Size 2
            // items are stacked like the rest.
            FrameworkElement enlargedFrameworkElement = children.FirstOrDefault((FrameworkElement e) => {
                return (e.Tag as GridTemplateItemVM).Size == 2;
            });
            if (enlargedFrameworkElement != null)
            {
                // The stacked, enlarged layout sets Duration to zero, while the grid branch below
                // sets 600 ms; every template follows this same pairing.
                Duration = new System.TimeSpan(0);
                int itemIndex = 0;
                int maxItemCount = children.Count;
                // Every child gets the full rectangle. The enlarged one gets a ZIndex equal to the
                // child count, which is higher than any other child's ZIndex of 0..Count-1, so it
                // is drawn on top.
                foreach (FrameworkElement element in children)
                {
                    if (enlargedFrameworkElement == element)
                    {
                        if (measure) enlargedFrameworkElement.Measure(new Size(arrangeBounds.Width, arrangeBounds.Height));
                        else
                        {
                            AnimatedArrange(enlargedFrameworkElement, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
                            Panel.SetZIndex(element, maxItemCount);
                        }
                    }
                    else
                    {
                        AnimatedArrange(element, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
                        Panel.SetZIndex(element, itemIndex);
                    }
                    itemIndex++;
                }
                return arrangeBounds;
            }
            else
            {
                Duration = new System.TimeSpan(0, 0, 0, 0, 600);
                int nx, ny;

                // The side of the square is ceil(sqrt(count)). For example, 1 child gives a 1x1
                // grid, 3 give 2x2 and 13 give 4x4 with three empty cells.
                ny = nx = (int)System.Math.Ceiling(System.Math.Sqrt((double)children.Count));

                double width = arrangeBounds.Width / nx;
                double height = arrangeBounds.Height / ny;
                for (int y = 0; y < ny; y++)
                {
                    for (int x = 0; x < nx; x++)
                    {
                        if (children.Count > nx * y + x)
                        {
                            var element = children[nx * y + x];
                            if (measure) element.Measure(new Size(width, height));
                            else AnimatedArrange(element, new Rect(x * width, y * height, width, height));
                        }
                    }
                }
                return arrangeBounds;
            }
        }
        /// <summary>
        /// Layout for 2 to 4 device cells. If a Size 2 item exists, the children are stacked
        /// full-size as in SetDefaultTemplate. If any item has Size 1, the first such item takes
        /// the left three quarters and the rest stack in the right column. Otherwise the method
        /// defers to SetDefaultTemplate's square grid.
        /// </summary>
        private Size Set_2_4_Template(List<FrameworkElement> children, Size arrangeBounds, bool measure = false)
        {
            if (children.Count == 0) return arrangeBounds;
            // Item list in the same order as children, used only to count items by Size.
            List<GridTemplateItemVM> itemvmlist = new List<GridTemplateItemVM>(children.Select((FrameworkElement i) =>
            {
                return i.Tag as GridTemplateItemVM;
            }));
            FrameworkElement enlargedFrameworkElement = children.FirstOrDefault((FrameworkElement e) =>
            {
                return (e.Tag as GridTemplateItemVM).Size == 2;
            });
            if (enlargedFrameworkElement != null)
            {
                Duration = new System.TimeSpan(0);
                int itemIndex = 0;
                int maxItemCount = children.Count;
                foreach (FrameworkElement element in children)
                {
                    if (enlargedFrameworkElement == element)
                    {
                        if (measure) enlargedFrameworkElement.Measure(new Size(arrangeBounds.Width, arrangeBounds.Height));
                        else
                        {
                            AnimatedArrange(enlargedFrameworkElement, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
                            Panel.SetZIndex(element, maxItemCount);
                        }
                    }
                    else
                    {
                        AnimatedArrange(element, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height)); Panel.SetZIndex(element, itemIndex);
                    }
                    itemIndex++;
                }
                return arrangeBounds;
            }
            Duration = new System.TimeSpan(0, 0, 0, 0, 600);
            // The check runs after the Size 2 branch has returned, so from here on no item has
            // Size 2.
            if (itemvmlist.Where((GridTemplateItemVM i) => i.Size == 1).Count() > 0)
            {
                int y = 0;
                bool bHasLargeElement = false;
                // The left block is 75% of the width and the full height; the right column is 25%
                // wide and split into thirds. For example, at 1000x600 with 4 children, the large
                // cell is 750x600 and the three others are 250x200 at y = 0, 200 and 400.
                double width1 = arrangeBounds.Width * 7.5 / 10.0;
                double height1 = arrangeBounds.Height / 3.0;
                foreach (FrameworkElement element in children)
                {
                    // Only the first Size 1 child becomes the large cell; any further Size 1 child
                    // is placed in the right column like the others.
                    if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(width1, arrangeBounds.Height));
                        else AnimatedArrange(element, new Rect(0, 0, width1, arrangeBounds.Height));
                        bHasLargeElement = true;
                    }
                    else
                    {
                        // Every side cell has the same x; y counts only the side cells, so it
                        // moves down one third per cell.
                        double x1 = arrangeBounds.Width * 7.5 / 10.0;
                        double y1 = y * height1;
                        if (measure) element.Measure(new Size(arrangeBounds.Width * 2.5 / 10.0, height1));
                        else AnimatedArrange(element, new Rect(x1, y1, arrangeBounds.Width * 2.5 / 10.0, height1));
                        y++;
                    }
                }
            }
            else
            {
                // Reached when no item has Size 1 or 2, so SetDefaultTemplate draws its square
                // grid; for example, 2 or 3 children give a 2x2 grid.
                return SetDefaultTemplate(children, arrangeBounds, measure);
            }
            return arrangeBounds;
        }
        /// <summary>
        /// Layout for 5 or 6 device cells. Size 2 stacks all children full-size. One Size 1 item
        /// uses a 3x3 grid with a 2x2 large cell. Two or more use a 4-column by 3-row grid with two
        /// 2x2 cells. None falls back to a 3x2 grid.
        /// </summary>
        private Size Set_5_6_Template(List<FrameworkElement> children, Size arrangeBounds, bool measure = false)
        {
            if (children.Count == 0) return arrangeBounds;
            List<GridTemplateItemVM> itemvmlist = new List<GridTemplateItemVM>(children.Select((FrameworkElement i) =>
            {
                return i.Tag as GridTemplateItemVM;
            }));
            FrameworkElement enlargedFrameworkElement = children.FirstOrDefault((FrameworkElement i) =>
            {
                return (i.Tag as GridTemplateItemVM).Size == 2;
            });
            if (enlargedFrameworkElement != null)
            {
                Duration = new System.TimeSpan(0);
                int itemIndex = 0;
                int maxItemCount = children.Count;
                foreach (FrameworkElement element in children)
                {
                    if (enlargedFrameworkElement == element)
                    {
                        if (measure) enlargedFrameworkElement.Measure(new Size(arrangeBounds.Width, arrangeBounds.Height));
                        else
                        {
                            AnimatedArrange(enlargedFrameworkElement, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
                            Panel.SetZIndex(element, maxItemCount);
                        }
                    }
                    else
                    {
                        AnimatedArrange(element, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height)); Panel.SetZIndex(element, itemIndex);
                    }
                    itemIndex++;
                }
                return arrangeBounds;
            }
            Duration = new System.TimeSpan(0, 0, 0, 0, 600);
            // Counts the items with Size 1 to pick the sub-layout below.
            int largeItemCount = itemvmlist.Where((GridTemplateItemVM i) => i.Size == 1).Count();
            if (largeItemCount == 1)
            {
                int y = 0;
                bool bHasLargeElement = false;
                // The grid is 3x3, and the large cell covers the top-left 2x2. The five remaining
                // cells are the bottom row's first two cells, the right column's first two cells
                // and the bottom-right corner.
                double width1 = arrangeBounds.Width / 3;
                double height1 = arrangeBounds.Height / 3;
                foreach (FrameworkElement element in children)
                {
                    if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(width1 * 2, height1 * 2));
                        else AnimatedArrange(element, new Rect(0, 0, width1 * 2, height1 * 2));
                        bHasLargeElement = true;
                    }
                    else
                    {
                        // Small index y maps as follows. Values 0 and 1 go to the bottom row at
                        // columns 0 and 1. Values 2, 3 and 4 go to column 2 at rows 0, 1 and 2. So
                        // 6 children fill all five small cells, and 5 children leave the
                        // bottom-right corner empty.
                        double x = width1 * y; double y1 = y * height1;
                        if (y < 2) { x = width1 * y; y1 = height1 * 2; }
                        else { x = width1 * 2; y1 = height1 * (y - 2); }
                        if (measure) element.Measure(new Size(width1, height1));
                        else AnimatedArrange(element, new Rect(x, y1, width1, height1));
                        y++;
                    }
                }
            }
            else if (largeItemCount >= 2)
            {
                int y = 0;
                bool bHasLargeElement = false;
                bool bHasLargeElement1 = false;
                // Columns are a quarter of the width and rows a third of the height. Two 2x2 cells
                // fill the top two rows, left and right, and the small cells run along the bottom
                // row at x = y * width/4.
                double width1 = arrangeBounds.Width / 4;
                double height1 = arrangeBounds.Height / 3;
                foreach (FrameworkElement element in children)
                {
                    if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(width1 * 2, height1 * 2));
                        else AnimatedArrange(element, new Rect(0, 0, width1 * 2, height1 * 2));
                        bHasLargeElement = true;
                    }
                    else if (!bHasLargeElement1 && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(width1 * 2, height1 * 2));
                        else AnimatedArrange(element, new Rect(width1 * 2, 0, width1 * 2, height1 * 2));
                        bHasLargeElement1 = true;
                    }
                    else
                    {
                        double x = width1 * y; double y1 = height1 * 2;
                        if (measure) element.Measure(new Size(width1, height1));
                        else AnimatedArrange(element, new Rect(x, y1, width1, height1));
                        y++;
                    }
                }
            }
            else
            {
                // No Size 1 items: a 3-column by 2-row grid, so 5 children leave the last cell
                // empty.
                return Set_X_Y_Template(children, arrangeBounds, 3, 2, measure);
            }
            return arrangeBounds;
        }
        /// <summary>
        /// Layout for 7 to 9 device cells. Size 2 stacks all children full-size. One Size 1 item
        /// uses either a 4x4 or a 4x3 grid depending on the count. Exactly two Size 1 items split
        /// the top into halves with small cells below. Any other count of Size 1 items, zero or
        /// three or more, falls back to a 3x3 grid.
        /// </summary>
        private Size Set_7_9_Template(List<FrameworkElement> children, Size arrangeBounds, bool measure = false)
        {
            if (children.Count == 0) return arrangeBounds;
            List<GridTemplateItemVM> itemvmlist = new List<GridTemplateItemVM>(children.Select((FrameworkElement i) =>
            {
                return i.Tag as GridTemplateItemVM;
            }));
            FrameworkElement enlargedFrameworkElement = children.FirstOrDefault((FrameworkElement i) =>
            {
                return (i.Tag as GridTemplateItemVM).Size == 2;
            });
            if (enlargedFrameworkElement != null)
            {
                Duration = new System.TimeSpan(0);
                int itemIndex = 0;
                int maxItemCount = children.Count;
                foreach (FrameworkElement element in children)
                {
                    if (enlargedFrameworkElement == element)
                    {
                        if (measure) enlargedFrameworkElement.Measure(new Size(arrangeBounds.Width, arrangeBounds.Height));
                        else
                        {
                            AnimatedArrange(enlargedFrameworkElement, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
                            Panel.SetZIndex(element, maxItemCount);
                        }
                    }
                    else
                    {
                        AnimatedArrange(element, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height)); Panel.SetZIndex(element, itemIndex);
                    }
                    itemIndex++;
                }
                return arrangeBounds;
            }
            Duration = new System.TimeSpan(0, 0, 0, 0, 600);
            int largeItemCount = itemvmlist.Where((GridTemplateItemVM i) => {
                return i.Size == 1;
            }).Count();
            if (largeItemCount == 1)
            {
                // For 7 or 8 children the grid is 4x4, and the large cell covers the top-left 3x3.
                // That leaves 7 small cells: three in the bottom row and four down the right
                // column.
                if (children.Count < 9)
                {
                    int y = 0;
                    bool bHasLargeElement = false;
                    double width1 = arrangeBounds.Width / 4;
                    double height1 = arrangeBounds.Height / 4;
                    foreach (FrameworkElement element in children)
                    {
                        if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                        {
                            if (measure) element.Measure(new Size(width1 * 3, height1 * 3));
                            else AnimatedArrange(element, new Rect(0, 0, width1 * 3, height1 * 3));
                            bHasLargeElement = true;
                        }
                        else
                        {
                            double x, y1;
                            // Small indexes 0–2 fill the bottom row left to right. Indexes 3–6
                            // fill column 3 from row 0 to row 3, so index 6 is the bottom-right
                            // corner. With 7 children, one small cell stays empty.
                            if (y < 3) { x = width1 * y; y1 = height1 * 3; }
                            else { x = width1 * 3; y1 = height1 * (y - 3); }
                            if (measure) element.Measure(new Size(width1, height1));
                            else AnimatedArrange(element, new Rect(x, y1, width1, height1));
                            y++;
                        }
                    }
                }
                else if (children.Count == 9)
                {
                    // For 9 children the grid is 4 columns by 3 rows. The large 2x2 cell is
                    // centred at the top, columns 1–2 and rows 0–1, which leaves exactly 8 small
                    // cells.
                    int y = 0;
                    bool bHasLargeElement = false;
                    double width1 = arrangeBounds.Width / 4;
                    double height1 = arrangeBounds.Height / 3;
                    foreach (FrameworkElement element in children)
                    {
                        if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                        {
                            if (measure) element.Measure(new Size(width1 * 2, height1 * 2));
                            else AnimatedArrange(element, new Rect(width1, 0, width1 * 2, height1 * 2));
                            bHasLargeElement = true;
                        }
                        else
                        {
                            double x, y1;
                            // Small indexes 0–2 fill the left column top to bottom. Indexes 3–4
                            // fill the bottom row at columns 1 and 2, since x = width/4 * (y - 2).
                            // Indexes 5–7 fill the right column top to bottom.
                            if (y < 3) { x = 0; y1 = height1 * y; }
                            else if (y < 5) { x = width1 * (y - 2); y1 = height1 * 2; }
                            else { x = width1 * 3; y1 = height1 * (y - 5); }
                            if (measure) element.Measure(new Size(width1, height1));
                            else AnimatedArrange(element, new Rect(x, y1, width1, height1));
                            y++;
                        }
                    }
                }
            }
            else if (largeItemCount == 2)
            {
                // For 7 or 8 children, the two large cells split the top three quarters into left
                // and right halves. The remaining n-2 cells share the bottom quarter evenly. For
                // example, 8 children give six bottom cells, each one sixth of the width.
                if (children.Count <= 8)
                {
                    int y = 0;
                    bool bHasLargeElement = false;
                    bool bHasLargeElement1 = false;
                    double width1 = arrangeBounds.Width / 2.0;
                    double height1 = arrangeBounds.Height * 3 / 4.0;
                    // children.Count is 7 or 8 here, so the divisor is 5 or 6 and never zero.
                    double width2 = arrangeBounds.Width / (children.Count - 2.0);
                    double height2 = arrangeBounds.Height * 1 / 4.0;
                    foreach (FrameworkElement element in children)
                    {
                        if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                        {
                            if (measure) element.Measure(new Size(width1, height1));
                            else AnimatedArrange(element, new Rect(0, 0, width1, height1));
                            bHasLargeElement = true;
                        }
                        else if (!bHasLargeElement1 && (element.Tag as GridTemplateItemVM).Size == 1)
                        {
                            if (measure) element.Measure(new Size(width1, height1));
                            else AnimatedArrange(element, new Rect(width1, 0, width1, height1));
                            bHasLargeElement1 = true;
                        }
                        else
                        {
                            double x = width2 * y; double y1 = arrangeBounds.Height * 3 / 4;
                            if (measure) element.Measure(new Size(width2, height2));
                            else AnimatedArrange(element, new Rect(x, y1, width2, height2));
                            y++;
                        }
                    }
                }
                else
                {
                    // Reached with 9 children. The two large cells take the top half, and the
                    // seven small cells use a 4-per-row grid over the third and fourth
                    // quarter-height rows, which leaves one cell empty.
                    int y = 0;
                    bool bHasLargeElement = false;
                    bool bHasLargeElement1 = false;
                    double width1 = arrangeBounds.Width / 2.0;
                    double height1 = arrangeBounds.Height / 2.0;
                    double width2 = arrangeBounds.Width / 4.0;
                    double height2 = arrangeBounds.Height * 1 / 4.0;
                    foreach (FrameworkElement element in children)
                    {
                        if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                        {
                            if (measure) element.Measure(new Size(width1, height1));
                            else AnimatedArrange(element, new Rect(0, 0, width1, height1));
                            bHasLargeElement = true;
                        }
                        else if (!bHasLargeElement1 && (element.Tag as GridTemplateItemVM).Size == 1)
                        {
                            if (measure) element.Measure(new Size(width1, height1));
                            else AnimatedArrange(element, new Rect(width1, 0, width1, height1));
                            bHasLargeElement1 = true;
                        }
                        else
                        {
                            double x;double y1;
                            // The first four small cells go in the row starting at half the
                            // height. The rest go in the row starting at three quarters of the
                            // height, restarting from x = 0.
                            if (y < 4)
                            {
                                x = width2 * y; y1 = arrangeBounds.Height * 2 / 4;
                            }
                            else
                            {
                                x = width2 * (y - 4); y1 = arrangeBounds.Height * 3 / 4;
                            }
                            if (measure) element.Measure(new Size(width2, height2));
                            else AnimatedArrange(element, new Rect(x, y1, width2, height2));
                            y++;
                        }
                    }
                }
            }
            else
            {
                // Reached when the number of Size 1 items is zero or three or more: a plain 3x3
                // grid, so 7 or 8 children leave cells empty.
                return Set_X_Y_Template(children, arrangeBounds, 3, 3, measure);
            }
            return arrangeBounds;
        }
        /// <summary>
        /// Layout for 10 to 12 device cells. Size 2 stacks all children full-size. One Size 1 item
        /// uses a 6x6 grid with a 5x5 cell. Two take the top halves. Three or more take three
        /// quadrants, with small cells in the fourth. None falls back to a 3x4 grid.
        /// </summary>
        private Size Set_10_12_Template(List<FrameworkElement> children, Size arrangeBounds, bool measure = false)
        {
            if (children.Count == 0) return arrangeBounds;
            List<GridTemplateItemVM> itemvmlist = new List<GridTemplateItemVM>(children.Select((FrameworkElement i) =>
            {
                return i.Tag as GridTemplateItemVM;
            }));
            FrameworkElement enlargedFrameworkElement = children.FirstOrDefault((FrameworkElement i) =>
            {
                return (i.Tag as GridTemplateItemVM).Size == 2;
            });
            if (enlargedFrameworkElement != null)
            {
                Duration = new System.TimeSpan(0);
                int itemIndex = 0;
                int maxItemCount = children.Count;
                foreach (FrameworkElement element in children)
                {
                    if (enlargedFrameworkElement == element)
                    {
                        if (measure) enlargedFrameworkElement.Measure(new Size(arrangeBounds.Width, arrangeBounds.Height));
                        else
                        {
                            AnimatedArrange(enlargedFrameworkElement, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
                            Panel.SetZIndex(element, maxItemCount);
                        }
                    }
                    else
                    {
                        AnimatedArrange(element, new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height)); Panel.SetZIndex(element, itemIndex);
                    }
                    itemIndex++;
                }
                return arrangeBounds;
            }
            Duration = new System.TimeSpan(0, 0, 0, 0, 600);
            int largeItemCount = itemvmlist.Where((GridTemplateItemVM i) => {
                return i.Size == 1;
            }).Count();
            if (largeItemCount == 1)
            {
                int y = 0;
                bool bHasLargeElement = false;
                // The grid is 6x6, and the large cell covers the top-left 5x5. That leaves 11
                // small cells, five in the bottom row and six down the right column, so 12
                // children fill every cell.
                double width1 = arrangeBounds.Width / 6;
                double height1 = arrangeBounds.Height / 6;
                foreach (FrameworkElement element in children)
                {
                    if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(width1 * 5, height1 * 5));
                        else AnimatedArrange(element, new Rect(0, 0, width1 * 5, height1 * 5));
                        bHasLargeElement = true;
                    }
                    else
                    {
                        double x, y1;
                        // Indexes 0–4 fill the bottom row. Indexes 5 and up fill column 5 from row
                        // 0, so index 10 is the bottom-right corner.
                        if (y < 5) { x = width1 * y; y1 = height1 * 5; }
                        else { x = width1 * 5; y1 = height1 * (y - 5); }
                        if (measure) element.Measure(new Size(width1, height1));
                        else AnimatedArrange(element, new Rect(x, y1, width1, height1));
                        y++;
                    }
                }
            }
            else if (largeItemCount == 2)
            {
                int y = 0;
                bool bHasLargeElement = false;
                bool bHasLargeElement1 = false;
                // The two large cells take the top half, left and right. The small cells fill two
                // rows in the bottom half, with four per row for 10 children and five per row for
                // 11 or 12.
                double width1 = arrangeBounds.Width / 2.0;
                double height1 = arrangeBounds.Height / 2.0;
                double width2; double height2;
                // With 10 children there are 8 small cells, so the rows are 4 wide. With 11 or 12
                // children there are 9 or 10 small cells, so the rows are 5 wide.
                if (children.Count == 10)
                {
                    width2 = arrangeBounds.Width / 4.0;
                    height2 = arrangeBounds.Height * 1 / 4.0;
                }
                else {
                    width2 = arrangeBounds.Width / 5.0;
                    height2 = arrangeBounds.Height * 1 / 4.0;
                }
                foreach (FrameworkElement element in children)
                {
                    if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(width1, height1));
                        else AnimatedArrange(element, new Rect(0, 0, width1, height1));
                        bHasLargeElement = true;
                    }
                    else if (!bHasLargeElement1 && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(width1, height1));
                        else AnimatedArrange(element, new Rect(width1, 0, width1, height1));
                        bHasLargeElement1 = true;
                    }
                    else
                    {
                        double x; double y1;
                        // The split point between the two small rows must match the row width
                        // chosen above. It is 4 for 10 children and 5 otherwise, so that each row
                        // starts again at x = 0.
                        if (children.Count == 10)
                        {
                            if (y < 4)
                            {
                                x = width2 * y;
                                y1 = arrangeBounds.Height * 2 / 4;
                            }
                            else
                            {
                                x = width2 * (y - 4); 
                                y1 = arrangeBounds.Height * 3 / 4;
                            }
                        }
                        else
                        {
                            if (y < 5)
                            {
                                x = width2 * y;
                                y1 = arrangeBounds.Height * 2 / 4;
                            }
                            else
                            {
                                x = width2 * (y - 5);
                                y1 = arrangeBounds.Height * 3 / 4;
                            }
                        }

                        if (measure) element.Measure(new Size(width2, height2));
                        else AnimatedArrange(element, new Rect(x, y1, width2, height2));
                        y++;
                    }
                }
            }
            else if (largeItemCount >= 3)
            {
                int y = 0;

                bool bHasLargeElement = false;
                bool bHasLargeElement1 = false;
                bool bHasLargeElement2 = false;

                // Three large cells take the top-left, top-right and bottom-left quadrants. The
                // bottom-right quadrant is cut into a 3x3 grid of cells each one sixth of the
                // width and height.
                double largeWidth = arrangeBounds.Width / 2.0;
                double largeHeight = arrangeBounds.Height / 2.0;
                double width1 = arrangeBounds.Width / 2.0 / 3.0; 
                double height1 = arrangeBounds.Height / 2.0 / 3.0;
                foreach (FrameworkElement element in children)
                {
                    if (!bHasLargeElement && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(largeWidth, largeHeight));
                        else AnimatedArrange(element, new Rect(0, 0, largeWidth, largeHeight));
                        bHasLargeElement = true;
                    }
                    else if (!bHasLargeElement1 && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(largeWidth, largeHeight));
                        else AnimatedArrange(element, new Rect(largeWidth, 0, largeWidth, largeHeight));
                        bHasLargeElement1 = true;
                    }
                    else if (!bHasLargeElement2 && (element.Tag as GridTemplateItemVM).Size == 1)
                    {
                        if (measure) element.Measure(new Size(largeWidth, largeHeight));
                        else AnimatedArrange(element, new Rect(0, largeHeight, largeWidth, largeHeight));
                        bHasLargeElement2 = true;
                    }
                    else
                    {
                        double x; double y1;
                        // Small cells fill the bottom-right quadrant row by row, three per row.
                        // For example, index 4 is at x = W/2 + W/6 and y = 4H/6. There are 9
                        // cells, which fits the 9 small items that 12 children with three large
                        // ones produce.
                        if (y < 3)
                        {
                            x = largeWidth + width1*y;
                            y1 = height1 * 3;
                        }
                        else if (y < 6)
                        {
                            x = largeWidth + width1 * (y - 3);
                            y1 = height1 * 4;
                        }
                        else
                        {
                            x = largeWidth + width1 * (y - 6);
                            y1 = height1 * 5;
                        }
                        if (measure) element.Measure(new Size(width1, height1));
                        else AnimatedArrange(element, new Rect(x, y1, width1, height1));
                        y++;
                    }
                }
            }
            else
            {
                // No Size 1 items: a 3-column by 4-row grid of 12 cells, filled row by row.
                return Set_X_Y_Template(children, arrangeBounds, 3, 4, measure);
            }
            return arrangeBounds;
        }
        #endregion
    }
}

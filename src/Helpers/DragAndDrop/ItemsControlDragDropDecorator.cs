/*
 * Turns a decorated ItemsControl into a drag source and drop target for grid template tiles and
 * devices. After loading, it subscribes to the control's mouse and drag events. A left press on an
 * item arms a drag when Left Shift is held or the control's Tag is "generalTopItemsControl", and
 * moving past the system drag distance starts a blocking DoDragDrop. While data is over the
 * control, a DragAdorner built from MyDragStyle or MyDataTemplate follows the pointer. Leaving,
 * pressing Escape or dropping removes the adorner. A drop into an
 * ObservableCollection<GridTemplateItemBaseVM> inserts a new tile, swaps two tiles, or replaces
 * the tile under the pointer.
 */
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.Main.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.Helpers.DragAndDrop
{
    public class ItemsControlDragDropDecorator : BaseDecorator, IDisposable
    {
        #region Static Fields...

        /// <summary>
        /// Template for the floating drag adorner, used only when MyDragStyle is not set.
        /// </summary>
        public static readonly DependencyProperty MyDataTemplateProperty = DependencyProperty.Register("MyDataTemplate", typeof(DataTemplate), typeof(ItemsControlDragDropDecorator), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Style for the floating drag adorner. It takes precedence over MyDataTemplate.
        /// </summary>
        public static readonly DependencyProperty MyDragStyleProperty = DependencyProperty.Register("MyDragStyle", typeof(Style), typeof(ItemsControlDragDropDecorator), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        #endregion Static Fields...

        #region Private Variables...

        /// <summary>
        /// Recomputed on every drag-over and read at drop. It is true unless the dragged data is a
        /// GridTemplateItemVM, and it selects the insert path.
        /// </summary>
        private bool _isAddDevice;
        /// <summary>
        /// The tile a drag started from, kept so a later drop can find its index for the swap.
        /// ResetState does not clear it.
        /// </summary>
        private GridTemplateItemVM _tempGTItemVM;
        private bool _isMouseDown;
        /// <summary>
        /// Item found under the pointer at the left press. It becomes the payload of the next drag.
        /// </summary>
        private object _data;
        private Point _dragStartPosition;
        private bool _isDragging;
        private DragAdorner _dragAdorner;
        private InsertAdorner _insertAdorner;
        private const int DRAG_WAIT_COUNTER_LIMIT = 10;

        #endregion Private Variables...

        #region Constructors...

        static ItemsControlDragDropDecorator()
        {
        }

        public ItemsControlDragDropDecorator()
        {
            this._isMouseDown = false;
            this._isDragging = false;
            // Subscriptions wait for Loaded because the decorated child is only known once the
            // element is in the tree.
            this.Loaded += new RoutedEventHandler(DraggableItemsControl_Loaded);
        }

        #endregion Constructors...

        #region Events Handling

        private void DraggableItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only an ItemsControl can be decorated, and any other child type fails here with an
            // exception.
            if (!(DecoratedUIElement is ItemsControl))
                throw new InvalidCastException(string.Format("ItemsControlDragDecorator cannot have child of type {0}", Child.GetType()));

            var itemsControl = (ItemsControl)DecoratedUIElement;
            itemsControl.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(itemsControl_PreviewMouseLeftButtonDown);
            itemsControl.PreviewMouseMove += new MouseEventHandler(itemsControl_PreviewMouseMove);
            itemsControl.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(itemsControl_PreviewMouseLeftButtonUp);
            itemsControl.PreviewDrop += new DragEventHandler(itemsControl_PreviewDrop);
            itemsControl.PreviewQueryContinueDrag += new QueryContinueDragEventHandler(itemsControl_PreviewQueryContinueDrag);
            itemsControl.PreviewDragEnter += new DragEventHandler(itemsControl_PreviewDragEnter);
            itemsControl.PreviewDragOver += new DragEventHandler(itemsControl_PreviewDragOver);
            itemsControl.DragLeave += new DragEventHandler(itemsControl_DragLeave);
        }

        #endregion Events Handling...

        #region Public Properties...

        public DataTemplate MyDataTemplate
        {
            get
            {
                return (DataTemplate)GetValue(MyDataTemplateProperty);
            }
            set
            {
                SetValue(MyDataTemplateProperty, value);
            }
        }

        public Style MyDragStyle
        {
            get
            {
                return (Style)GetValue(MyDragStyleProperty);
            }
            set
            {
                SetValue(MyDragStyleProperty, value);
            }
        }

        #endregion Public Properties...

        #region Mouse handling methods...

        private void itemsControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ResetState();
        }

        private void itemsControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless a press on an item armed a drag.
            if (_isMouseDown)
            {
                var itemsControl = (ItemsControl)sender;
                var currentPosition = e.GetPosition(itemsControl);

                // As grouped, the !_isDragging check applies only to the horizontal test, so a
                // vertical move past the threshold calls DragStarted on its own.
                if ((!_isDragging && (Math.Abs(currentPosition.X - _dragStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance)
                    || Math.Abs(currentPosition.Y - _dragStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    DragStarted(itemsControl);
                }
            }
        }

        private void itemsControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;

            var startPosition = e.GetPosition(itemsControl);
            // A null result means the press was not on an item, and the press then arms nothing.
            _data = Helper.GetDataObjectFromItemsControl(itemsControl, startPosition);

            if ((object)_data != null)
            {
                // If shift key is down start dragging, otherwise do not.
                // This is done to allow normal drag and drop behaviour if desired
                if (Keyboard.IsKeyDown(Key.LeftShift) || itemsControl.Tag as string == "generalTopItemsControl")
                {
                    _isMouseDown = true;
                }
                // The start point is recorded even when the drag was not armed, but moves ignore
                // it while _isMouseDown is false.
                _dragStartPosition = startPosition;
            }
        }

        #endregion Mouse handling methods...

        #region DragOver/DragEnter/DragLeave event handling

        private void itemsControl_DragLeave(object sender, DragEventArgs e)
        {
            // Removing the adorners here hides the floating preview as soon as the pointer leaves
            // the control.
            DetachAdorners();
            e.Handled = true;
        }

        private void itemsControl_PreviewDragOver(object sender, DragEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;

            // Moves the floating preview to the pointer on every drag-over.
            UpdateDragAdorner(e.GetPosition(itemsControl));

            // A tile dragged within the grid is swapped on drop; any other data is added.
            _isAddDevice = !(e.Data.GetData(e.Data.GetFormats()[0]) is GridTemplateItemVM);
            // Copy is always offered, whatever the data or position.
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void itemsControl_PreviewDragEnter(object sender, DragEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            // Only the first format of the data object is consulted, here and in the drop handler.
            var dataFormat = e.Data.GetFormats()[0];
            var data = e.Data.GetData(dataFormat);

            // The adorner is created only if none exists yet, so repeated enters do not stack
            // previews.
            InitializeDragAdorner(itemsControl, data, e.GetPosition(itemsControl));
            e.Handled = true;
        }

        private void itemsControl_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                // Escape cancels the drag operation and clears both the press state and the
                // preview.
                e.Action = DragAction.Cancel;
                ResetState();
                DetachAdorners();
                e.Handled = true;
            }
        }

        #endregion DragOver/DragEnter/DragLeave event handling...

        #region Drop handling methods...

        private void itemsControl_PreviewDrop(object sender, DragEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            // Adorners are removed and the event is marked handled before any check, so every
            // early return below still clears the preview.
            DetachAdorners();
            e.Handled = true;

            //As this function is on the generator item control, then for others use this return
            if (!(sender is ItemsControl))
            { return; }
            // Drops are accepted only on controls bound to an
            // ObservableCollection<GridTemplateItemBaseVM>. Other controls stop here.
            if (!((sender as ItemsControl).ItemsSource is ObservableCollection<GridTemplateItemBaseVM>))
            { return; }

            bool isNewItem;
            DeviceVM deviceAdded;
            var dataFormat = e.Data.GetFormats()[0];
            var transferData = e.Data.GetData(dataFormat);

            //Check if drag and dropped device is from configuration pane or from generator control
            if (transferData is DeviceVM)
            {
                isNewItem = false;
                // A DeviceVM payload is a device dragged in from elsewhere, not an existing tile.
                deviceAdded = transferData as DeviceVM;
            }
            else if (transferData is GridTemplateItemVM)
            {
                isNewItem = true;
                // A tile payload carries its device through a WeakReference, whose Target is null
                // if the device has been collected.
                deviceAdded = (transferData as GridTemplateItemVM).Device.Target as DeviceVM;
            }
            else
                return;

            var itemsCollection = (sender as ItemsControl).ItemsSource as ObservableCollection<GridTemplateItemBaseVM>;

            if (this._isAddDevice == true)
            {
                // FindInsertionIndex gives the index of the item under the pointer, or the item
                // count when the pointer is over no item.
                int index = FindInsertionIndex(itemsControl, e);
                // The new tile starts with Size 0. Its parent view model is the DataContext if
                // that is a GridTemplateBaseVM, and null otherwise.
                var gridTemplateItemVM = new GridTemplateItemVM(new GridTemplateItem() { Size = 0 }, this.DataContext as GridTemplateBaseVM) { Device = new WeakReference(deviceAdded) };

                // With 4 items and the pointer over no item, index 4 inserts at 3, just before the
                // last item. With the pointer over item 1, the tile goes in at 2, right after it.
                if (index >= itemsCollection.Count)
                {
                    itemsCollection.Insert(itemsCollection.Count - 1, gridTemplateItemVM);
                }
                else
                {
                    itemsCollection.Insert(index + 1, gridTemplateItemVM);
                }
            }
            else
            {
                //If drag and dropped device is from an items container
                if (isNewItem)
                {
                    if (this._tempGTItemVM != null)
                    {
                        // Target slot under the pointer. Id is the source tile's slot, and IndexOf
                        // returns -1 if the tile is not in this collection.
                        int plasujStavke = FindInsertionIndex(itemsControl, e);
                        int Id = itemsCollection.IndexOf(this._tempGTItemVM);

                        if (plasujStavke > itemsCollection.Count || Id > itemsCollection.Count)
                        {
                            return;
                        }

                        // Dropping a tile on its own slot changes nothing.
                        if (plasujStavke != Id)
                        {
                            if (plasujStavke > itemsCollection.Count - 1)
                                return;
                            if (Id > itemsCollection.Count - 1)
                                return;

                            GridTemplateItemVM isInsertVM = null;
                            GridTemplateItemVM emptyVM = null;
                            if (itemsCollection[plasujStavke] is GridTemplateItemVM)
                                isInsertVM = itemsCollection[plasujStavke] as GridTemplateItemVM;
                            if (itemsCollection[Id] is GridTemplateItemVM)
                                emptyVM = itemsCollection[Id] as GridTemplateItemVM;

                            //Check for null and exit.
                            if (isInsertVM == null || emptyVM == null)
                                return;

                            // Sizes are exchanged so each slot keeps the size it had, while the
                            // tiles trade places.
                            var temp = isInsertVM.Size;
                            isInsertVM.Size = emptyVM.Size;
                            emptyVM.Size = temp;

                            // Two moves swap the tiles. For [a,b,c,d] with Id 1 and target 3,
                            // Move(1,3) gives [a,c,d,b] and Move(2,1) gives [a,d,c,b].
                            if (plasujStavke > Id)
                            {
                                itemsCollection.Move(Id, plasujStavke);
                                itemsCollection.Move(plasujStavke - 1, Id);
                            }
                            else
                            {
                                // For [a,b,c,d] with Id 3 and target 1, Move(3,1) gives [a,d,b,c]
                                // and Move(2,3) gives [a,d,c,b].
                                itemsCollection.Move(Id, plasujStavke);
                                itemsCollection.Move(plasujStavke + 1, Id);
                            }
                        }
                    }
                }
                else
                {
                    // Replace path: the tile under the pointer is removed, and a new tile for the
                    // device takes its index. A drop over no item returns without change.
                    int szRedist = FindInsertionIndex(itemsControl, e);
                    if (szRedist > itemsCollection.Count - 1)
                        return;
                    itemsCollection.RemoveAt(szRedist);

                    var gridTemplateItemVM = new GridTemplateItemVM(new GridTemplateItem() { Size = 0 }, this.DataContext as GridTemplateBaseVM) { Device = new WeakReference(deviceAdded) };
                    if (szRedist > itemsCollection.Count)
                        return;

                    itemsCollection.Insert(szRedist, gridTemplateItemVM);

                }
            }
        }

        #endregion Drop handling methods...

        #region Helper methods...

        private void DragStarted(ItemsControl itemsControl)
        {
            // The flag is set before DoDragDrop, which blocks until the drag ends. ResetState then
            // runs after the drop has been handled.
            _isDragging = true;

            if (_data is GridTemplateItemVM)
            {
                // Remembering the source tile lets the drop handler find its current index for a
                // swap.
                _tempGTItemVM = _data as GridTemplateItemVM;
            }

            // The data object is keyed by the payload's runtime type. That is the first format the
            // drag handlers later read back.
            var data = new System.Windows.DataObject(_data.GetType(), _data);
            DragDrop.DoDragDrop(itemsControl, data, System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Move);
            ResetState();
        }

        private int FindInsertionIndex(ItemsControl itemsControl, DragEventArgs e)
        {
            UIElement itemContainer = Helper.GetItemContainerFromPoint(itemsControl, e.GetPosition(itemsControl));
            if ((object)itemContainer != null)
            {
                // The index comes from the container generator, so it matches the position in
                // ItemsSource.
                return itemsControl.ItemContainerGenerator.IndexFromContainer(itemContainer);
            }

            // Returning the count when the pointer is over no item leads the drop handler to the
            // append-before-last or early-return branches.
            return itemsControl.Items.Count;
        }

        private void ResetState()
        {
            // Clears the press and drag state after a button release, a cancel or a finished drag.
            // It does not touch the adorners or _tempGTItemVM.
            _isMouseDown = false;
            _isDragging = false;
            _data = null;
        }

        #region Adorners related methods

        private void InitializeDragAdorner(ItemsControl itemsControl, object dragData, Point startPosition)
        {

            // The style-based adorner is tried first, and the template-based one only when no
            // style is set.
            if ((object)MyDragStyle != null && (object)_dragAdorner == null)
            {
                // The adorner is placed in the control's adorner layer and starts at the pointer
                // position.
                var layer = AdornerLayer.GetAdornerLayer(itemsControl);
                _dragAdorner = new DragAdorner(dragData, MyDragStyle, itemsControl, layer);
                _dragAdorner.UpdatePosition(startPosition.X, startPosition.Y);
            }
            if ((object)MyDataTemplate != null && (object)_dragAdorner == null)
            {
                var layer = AdornerLayer.GetAdornerLayer(itemsControl);
                _dragAdorner = new DragAdorner(dragData, MyDataTemplate, itemsControl, layer);
                _dragAdorner.UpdatePosition(startPosition.X, startPosition.Y);
            }
        }

        private void UpdateDragAdorner(Point currentPosition)
        {
            // Before the first drag-enter, or after DetachAdorners, there is no adorner to move.
            if ((object)_dragAdorner != null)
            {
                _dragAdorner.UpdatePosition(currentPosition.X, currentPosition.Y);
            }

        }

        private void InitializeInsertAdorner(ItemsControl itemsControl, DragEventArgs e)
        {
            // Creates an insertion marker over the item under the pointer. It records whether the
            // pointer is in that item's top half and whether the control is laid out horizontally.
            if ((object)_insertAdorner == null)
            {
                var layer = AdornerLayer.GetAdornerLayer(itemsControl);
                UIElement itemContainer = Helper.GetItemContainerFromPoint(itemsControl, e.GetPosition(itemsControl));
                if ((object)itemContainer != null)
                {
                    Boolean isTopHalf = Helper.IsPointInTopHalf(itemsControl, e);
                    Boolean isHorizontal = Helper.IsItemControlOrientationHorizontal(itemsControl);

                    _insertAdorner = new InsertAdorner(isTopHalf, isHorizontal, itemContainer, layer);
                }
            }
        }

        private void UpdateInsertAdorner(ItemsControl itemsControl, DragEventArgs e)
        {
            if ((object)_insertAdorner != null)
            {
                // Only the half flag is refreshed. The marker stays on the container it was
                // created over.
                _insertAdorner.IsTopHalf = Helper.IsPointInTopHalf(itemsControl, e);
                _insertAdorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// Each adorner is destroyed and its field cleared, so the next drag-enter builds a fresh
        /// preview.
        /// </summary>
        private void DetachAdorners()
        {
            if ((object)_insertAdorner != null)
            {
                _insertAdorner.Destroy();
                _insertAdorner = null;
            }

            if ((object)_dragAdorner != null)
            {
                _dragAdorner.Destroy();
                _dragAdorner = null;
            }
        }

        #endregion Adorners related methods

        #endregion Helper methods...

        #region IDisposable Members

        /// <summary>
        /// Detaches every handler added on load. Removal works with new delegate instances because
        /// delegates to the same method and target compare equal.
        /// </summary>
        public void Dispose()
        {
            ItemsControl itemsControl = (ItemsControl)DecoratedUIElement;
            itemsControl.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(itemsControl_PreviewMouseLeftButtonDown);
            itemsControl.PreviewMouseMove -= new MouseEventHandler(itemsControl_PreviewMouseMove);
            itemsControl.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(itemsControl_PreviewMouseLeftButtonUp);
            itemsControl.PreviewDrop -= new DragEventHandler(itemsControl_PreviewDrop);
            itemsControl.PreviewQueryContinueDrag -= new QueryContinueDragEventHandler(itemsControl_PreviewQueryContinueDrag);
            itemsControl.PreviewDragEnter -= new DragEventHandler(itemsControl_PreviewDragEnter);
            itemsControl.PreviewDragOver -= new DragEventHandler(itemsControl_PreviewDragOver);
            itemsControl.DragLeave -= new DragEventHandler(itemsControl_DragLeave);
        }
        #endregion IDisposable Members
    }
}

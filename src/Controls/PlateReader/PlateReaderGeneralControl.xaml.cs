/*
 * Code-behind for a WPF control that shows recognised plates in an online list, a report list and
 * a horizontal strip of recent plates that can be collapsed. The Ctrl+C handlers turn the selected
 * rows into semicolon-separated CSV and put it on the clipboard, in an encoding chosen by the
 * MainVM of the GeneralViewModel kept in gridOnlinePlate.Tag. The splitter handlers share a press
 * point, a drag flag and a remembered height. With these they tell a click from a drag, and a
 * click collapses or restores the recent-plates row. The strip handlers share a start point and
 * offset so that a drag with the left button scrolls the strip while the mouse is captured.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.Controls.PlateReader
{
    /// <summary>
    /// Interaction logic for PlateReaderGeneralControl.xaml
    /// </summary>
    public partial class PlateReaderGeneralControl : UserControl
    {
        public PlateReaderGeneralControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Marking the preview wheel event as handled stops the bubbling MouseWheel from reaching
        /// the combo box, so the wheel does not change its selection.
        /// </summary>
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Where the splitter was pressed, in gridOnlinePlate coordinates; move and release compare
        /// against it to tell a click from a drag.
        /// </summary>
        Point _gridSplitterDownPoint;
        /// <summary>
        /// Row height saved when a click collapses the panel and restored by the next click; until
        /// then it is default(GridLength), whose Value is 0.
        /// </summary>
        GridLength _lastGridLength;
        /// <summary>
        /// Set by the move handler once the pointer has gone more than 1 unit up or down since the
        /// press.
        /// </summary>
        bool _isGridSplitterMove;

        private void CameraPlate_Click(object sender, RoutedEventArgs e)
        {
        

        }
        /// <summary>
        /// Each selected PlateItemVM in lv1 becomes one CSV row with a plate column and a time
        /// column. The rows are built before the view model check, so without a GeneralViewModel in
        /// the Tag nothing reaches the clipboard.
        /// </summary>
        private void CtrlCCopyCmdExecuted1(object sender, ExecutedRoutedEventArgs e)
        {
            var data = new SimpleCsvExport();
            foreach (PlateItemVM item in lv1.SelectedItems)
            {
                data.AddRow();
                data["Номер"] = item.GetPlate(true, true);
                data["Время"] = item.Time;
            }
            var vm = gridOnlinePlate.Tag as GeneralViewModel;
            if (vm == null) return;

            var defCSVencoding = vm.MainVM.DefaultCSVEncoding;

            switch (defCSVencoding)
            {
                case EDefaultCSVEncoding.Win1251:
                    // The text is encoded as UTF-8, converted to code page 1251 and decoded again,
                    // so the clipboard gets only characters that 1251 can hold; any others come
                    // back as the encoding's replacement character.
                    var UTF8Text = data.Export(";");

                    // Create two different encodings.
                    var ascii = System.Text.Encoding.UTF8;
                    var win1251 = System.Text.Encoding.GetEncoding(1251);

                    // Convert the string into a byte array.
                    var asciiBytes = ascii.GetBytes(UTF8Text);

                    // Perform the conversion from one encoding to the other.
                    var win1251Bytes =
                        System.Text.Encoding.Convert(ascii, win1251, asciiBytes);

                    // Convert the new byte[] into a char[] and then into a string.
                    char[] WIN1251chars = win1251.GetChars(win1251Bytes);
                    string WIN1251string = new string(WIN1251chars);

                    //результат WIN1251string
                    Clipboard.SetDataObject(WIN1251string, true);
                    break;
                case EDefaultCSVEncoding.UTF8:
                    // The UTF8 setting and any other value both put the CSV on the clipboard
                    // unchanged as Unicode text.
                    Clipboard.SetData(DataFormats.UnicodeText, data.Export(";"));
                    break;
                default:
                    Clipboard.SetData(DataFormats.UnicodeText, data.Export(";"));
                    break;
            }
        }

        private void CtrlCCopyCmdCanExecute1(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Same as the lv1 handler, but it reads the selection from the ListView that raised the
        /// command, so it can serve any list of PlateItemVM bound to it.
        /// </summary>
        private void CtrlCCopyCmdExecuted2(object sender, ExecutedRoutedEventArgs e)
        {
            var data = new SimpleCsvExport();
            foreach (PlateItemVM item in ((ListView)sender).SelectedItems)
            {
                data.AddRow();
                data["Номер"] = item.GetPlate(true, true);
                data["Время"] = item.Time;
            }
            var vm = gridOnlinePlate.Tag as GeneralViewModel;
            if (vm == null) return;

            var defCSVencoding = vm.MainVM.DefaultCSVEncoding;

            switch (defCSVencoding)
            {
                case EDefaultCSVEncoding.Win1251:
                    var UTF8Text = data.Export(";");

                    // Create two different encodings.
                    var ascii = System.Text.Encoding.UTF8;
                    var win1251 = System.Text.Encoding.GetEncoding(1251);

                    // Convert the string into a byte array.
                    var asciiBytes = ascii.GetBytes(UTF8Text);

                    // Perform the conversion from one encoding to the other.
                    var win1251Bytes =
                        System.Text.Encoding.Convert(ascii, win1251, asciiBytes);

                    // Convert the new byte[] into a char[] and then into a string.
                    char[] WIN1251chars = win1251.GetChars(win1251Bytes);
                    string WIN1251string = new string(WIN1251chars);

                    //результат WIN1251string
                    Clipboard.SetDataObject(WIN1251string, true);
                    break;
                case EDefaultCSVEncoding.UTF8:
                    Clipboard.SetData(DataFormats.UnicodeText, data.Export(";"));
                    break;
                default:
                    Clipboard.SetData(DataFormats.UnicodeText, data.Export(";"));
                    break;
            }
        }
        private void CtrlCCopyCmdCanExecute3(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CtrlCCopyCmdExecuted3(object sender, ExecutedRoutedEventArgs e)
        {
            var data = new SimpleCsvExport();
            // Only report rows with a Plate produce a CSV row; rows without one are skipped. When
            // the entry or exit record is missing, that column holds a placeholder text instead of
            // a time.
            foreach (PlateReportItem2VM item in lv3.SelectedItems)
            {
                if (item.Plate != null)
                {
                    data.AddRow();
                    data["Номер"] = item.Plate.GetPlate(true, true);
                    
                    

                    if (item.PlateIn != null)
                        data["Время въезда"] = item.PlateIn.Time;
                    else
                        data["Время въезда"] = "Неизвестно";

                    if (item.PlateOut != null)
                        data["Время выезда"] = item.PlateOut.Time;
                    else
                        data["Время выезда"] = "Неизвестно";

                    data["Длительность"] = item.Duration;
                }
            }
            var vm = gridOnlinePlate.Tag as GeneralViewModel;
            if (vm == null) return;

            var defCSVencoding = vm.MainVM.DefaultCSVEncoding;

            switch (defCSVencoding)
            {
                case EDefaultCSVEncoding.Win1251:
                    var UTF8Text = data.Export(";");

                    // Create two different encodings.
                    var ascii = System.Text.Encoding.UTF8;
                    var win1251 = System.Text.Encoding.GetEncoding(1251);

                    // Convert the string into a byte array.
                    var asciiBytes = ascii.GetBytes(UTF8Text);

                    // Perform the conversion from one encoding to the other.
                    var win1251Bytes =
                        System.Text.Encoding.Convert(ascii, win1251, asciiBytes);

                    // Convert the new byte[] into a char[] and then into a string.
                    char[] WIN1251chars = win1251.GetChars(win1251Bytes);
                    string WIN1251string = new string(WIN1251chars);

                    //результат WIN1251string
                    Clipboard.SetDataObject(WIN1251string, true);
                    break;
                case EDefaultCSVEncoding.UTF8:
                    Clipboard.SetData(DataFormats.UnicodeText, data.Export(";"));
                    break;
                default:
                    Clipboard.SetData(DataFormats.UnicodeText, data.Export(";"));
                    break;
            }
        }
        private void CtrlCCopyCmdCanExecute2(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }





        /// <summary>
        /// The DataContext of the element under the pointer decides which detail window opens: a
        /// plate item is tried first, then a report item. Anything else does nothing.
        /// </summary>
        private void lv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var pitem = ((FrameworkElement)e.OriginalSource).DataContext as PlateItemVM;
            if (pitem != null)
            {
                var ctrl = sender as ItemsControl;
                if (ctrl != null)
                {
                    pitem.ShowWindow(ctrl);
                }
                return;
            }

            var preport = ((FrameworkElement)e.OriginalSource).DataContext as PlateReportItem2VM;
            if (preport != null)
            {
                var ctrl = sender as ItemsControl;
                if (ctrl != null)
                {
                    preport.ShowWindow(ctrl);
                }
                return;
            }
        }

        /// <summary>
        /// The wheel scrolls the strip sideways: a positive Delta moves six lines left, and zero or
        /// a negative Delta moves six lines right. The event is marked handled so that no outer
        /// control scrolls as well.
        /// </summary>
        private void scrMainLastPlateNumbersMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scr = sender as ScrollViewer;
            if (scr == null) return;
            if (e.Delta > 0)
            {
                scr.LineLeft();
                scr.LineLeft();
                scr.LineLeft();
                scr.LineLeft();
                scr.LineLeft();
                scr.LineLeft();
            }
            else
            {
                scr.LineRight();
                scr.LineRight();
                scr.LineRight();
                scr.LineRight();
                scr.LineRight();
                scr.LineRight();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Every press resets the drag flag, so each press and release is judged on its own.
        /// </summary>
        private void GridSplitter_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _gridSplitterDownPoint = e.GetPosition(gridOnlinePlate);
            _isGridSplitterMove = false;
        }


        private void GridSplitter_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var currentPoint = e.GetPosition(gridOnlinePlate);
            // Only vertical travel counts: a press at Y=200 and a move to Y=201.5 differ by 1.5,
            // which is more than 1, so this is a drag.
            if (System.Math.Abs(_gridSplitterDownPoint.Y - currentPoint.Y) > 1)
            {
                _isGridSplitterMove = true;
            }
        }

        private void GridSplitter_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Without a view model the method returns before the try, so the finally step runs
            // only when a GeneralViewModel is present, on every path after that point.
            var vm = gridOnlinePlate.Tag as GeneralViewModel;
            if (vm == null) return;

            try
            {
                if (_isGridSplitterMove)
                {
                    //пользователь сам перемещал сплитер мышкой   
                    if (lastPlateList1.ActualHeight < 80.0f)
                    {
                        _lastGridLength = new GridLength(100);
                        vm.LastPlateRowHeight = new GridLength(0);
                    }

                    //do nothing: user zet splitter manually
                    return;
                }

                // Even when no move event set the flag, a release more than 1 unit away from the
                // press counts as a drag and nothing toggles.
                var currentPoint = e.GetPosition(gridOnlinePlate);
                if (System.Math.Abs(_gridSplitterDownPoint.Y - currentPoint.Y) > 1)
                {
                    return;
                }

                // A height under 1 means collapsed, and it is restored to the remembered height
                // but never below 100: a remembered 60 (or the initial 0) gives 100, and 250 gives
                // 250.
                if (vm.LastPlateRowHeight.Value < 1)
                {
                    //панель свёрнута, надо её развернуть
                    if (_lastGridLength.Value < 100)
                    {
                        vm.LastPlateRowHeight = new GridLength(100);
                        return;
                    }
                    vm.LastPlateRowHeight = _lastGridLength;
                }
                else
                {
                    //панель развёрнута, надо её свернуть
                    _lastGridLength = vm.LastPlateRowHeight;
                    vm.LastPlateRowHeight = new GridLength(0);
                }
            }
            finally
            {
                // Runs after every outcome, so the main view model can react to the row height
                // that has changed or stayed the same.
                vm.MainVM.CheckAutoLoadOnlinePlatePicture();
            }
        }


        /// <summary>
        /// Pointer position and scroll offset at the moment the left button went down on the strip;
        /// each drag step is measured from these, not from the last move.
        /// </summary>
        Point _lastplatelastmovepoint;
        private double _lastHorizontalOffset;


        private void lastPlateList1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            var el = lastPlateList1;
            if (el == null) return;
            _lastplatelastmovepoint = e.GetPosition(el);
            _lastHorizontalOffset = el.HorizontalOffset;
            System.Diagnostics.Trace.TraceInformation("_lastplatelastmovepoint= " + _lastplatelastmovepoint.ToString());
            System.Diagnostics.Trace.TraceInformation("_lastHorizontalOffset = " + _lastHorizontalOffset.ToString());
            // The capture makes moves and the release reach the strip even after the pointer
            // leaves it.
            lastPlateItemsControl1.CaptureMouse();
        }

        private void lastPlateList1_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            var el = lastPlateList1;
            if (el == null) return;

            // Move events count only while the capture is held. Travel of 2 units or less is
            // ignored, and the offset is the start offset minus dx: starting at 300 with the
            // pointer 50 to the right gives 250, so the content follows the pointer.
            if (!lastPlateItemsControl1.IsMouseCaptured) return;
            var movePoint = e.GetPosition(el);
            var dx = movePoint.X - _lastplatelastmovepoint.X;
            if (System.Math.Abs(dx) <= 2) return;
            System.Diagnostics.Trace.TraceInformation("MouseMove dx=" + dx.ToString());
            el.ScrollToHorizontalOffset(_lastHorizontalOffset - dx);
            System.Diagnostics.Trace.TraceInformation("ScrollToHorizontalOffset " + (_lastHorizontalOffset - dx).ToString());
            System.Diagnostics.Trace.TraceInformation("movePoint= " + movePoint.ToString());
        }

        private void lastPlateList1_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (lastPlateList1 == null) return;
            // Releasing the capture ends the drag; later moves fail the capture check above.
            lastPlateItemsControl1.ReleaseMouseCapture();
        }
    }
}

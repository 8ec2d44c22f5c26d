/*
 * Code-behind for the archive playback view: it handles zooming and panning the video inside a
 * ScrollViewer, fading zoom controls in and out, a timer-driven timeline hide flag, and
 * double-click playback of a timeline record. A wheel event records the mouse point on gridScale
 * and moves zoomSlider; the slider change records the viewport centre; the resulting extent change
 * runs OnScrollViewerScrollChanged. That handler and drag panning both turn a scroll offset into a
 * position from 0 to 1 through RecalcZoomOffset01XY and publish it in ZoomOffset01X/Y.
 */
using NLog;
using PrideTo.IPRecord.Main.Controls.Archive;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.Controls.Archive
{
    /// <summary>
    /// Interaction logic for ArchiveVideoControl.xaml
    /// </summary>
    public partial class ArchiveVideoControl : UserControl
    {
        /// <summary>
        /// Only a flag: HideTimeline sets it and ShowTimeline clears it.
        /// </summary>
        private bool _hidetimeline = false;
        /// <summary>
        /// One-shot timer: it is enabled when the mouse leaves the timeline and disables itself on
        /// its first tick, 20 seconds later.
        /// </summary>
        private DispatcherTimer _dTimerExpand = null;
        private Point? lastCenterPositionOnTarget;
        private Point? lastMousePositionOnTarget;
        private Point? lastDragPoint;
        private bool _showingZoomControl = false;

        /// <summary>
        /// Stays false until a wheel event over the viewer or pause overlay, so scroll compensation
        /// is skipped for zoom changes made before that.
        /// </summary>
        private bool _manualzoom = false;

        public ArchiveVideoControl()
        {
            this.InitializeComponent();

            _dTimerExpand = new DispatcherTimer();
            _dTimerExpand.Tick += new EventHandler(_dTimerExpand_Tick);
            _dTimerExpand.Interval = TimeSpan.FromSeconds(20);

            // Zoom controls start invisible and are only faded in by the zoom handlers below.
            zoomSliderControls.Opacity = 0;
            scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
            scrollViewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
            scrollViewer.PreviewMouseWheel += OnPreviewMouseWheel;
            scrollViewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            scrollViewer.PreviewMouseMove += OnMouseMove;

            // The same handlers are attached to the pause overlay so wheel zoom and drag panning
            // also work when the pointer is over it.
            vbPauseAnimation1.MouseLeftButtonUp += OnMouseLeftButtonUp;
            vbPauseAnimation1.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
            vbPauseAnimation1.PreviewMouseWheel += OnPreviewMouseWheel;
            vbPauseAnimation1.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            vbPauseAnimation1.PreviewMouseMove += OnMouseMove;

            zoomSlider.ValueChanged += OnSliderValueChanged;
        }

        public MainView MainViewObj
        {
            get { return (MainView)GetValue(MainViewObjProperty); }
            set { SetValue(MainViewObjProperty, value); }
        }

            private static readonly DependencyProperty MainViewObjProperty =
            DependencyProperty.Register("MainViewObj", typeof(MainView), typeof(ArchiveVideoControl));

        void _dTimerExpand_Tick(object sender, EventArgs e)
        {
            //Hide TimeLiner
            HideTimeline();
            _dTimerExpand.IsEnabled = false;
        }

        public double ZoomOffset01X
        {
            get { return (double)GetValue(ZoomOffset01XProperty); }
            set { SetValue(ZoomOffset01XProperty, value); }
        }

            private static readonly DependencyProperty ZoomOffset01XProperty =
                DependencyProperty.Register("ZoomOffset01X", typeof(double), typeof(ArchiveVideoControl));

        public double ZoomOffset01Y
        {
            get { return (double)GetValue(ZoomOffset01YProperty); }
            set { SetValue(ZoomOffset01YProperty, value); }
        }

            private static readonly DependencyProperty ZoomOffset01YProperty =
            DependencyProperty.Register("ZoomOffset01Y", typeof(double), typeof(ArchiveVideoControl));

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

            /// <summary>
            /// Defaults to 1.0, an unzoomed view, and is passed to RecalcMiniZoomView as both
            /// scales.
            /// </summary>
            private static readonly DependencyProperty ZoomLevelProperty =
                DependencyProperty.Register("ZoomLevel", typeof(double), typeof(ArchiveVideoControl),
                    new FrameworkPropertyMetadata(1.0));

        #region Slider selection changer
        /// <summary>
        /// Records which point of gridScale sits at the viewport centre before the zoom takes
        /// effect, so OnScrollViewerScrollChanged can compare it afterwards when no mouse anchor is
        /// pending.
        /// </summary>
        void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2,
                                             scrollViewer.ViewportHeight / 2);
            lastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, gridScale);
        }

        /// <summary>
        /// Runs after a zoom changes the extent and works out the offset that keeps the anchor
        /// point under the same screen spot. Example: anchor before (100,50), now (80,40),
        /// ExtentWidth 1000 over gridScale.Width 500 gives a factor of 2, so newOffsetX =
        /// HorizontalOffset - (-20 × 2) = HorizontalOffset + 40.
        /// </summary>
        void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_manualzoom == false)
            {
                return;
            }
            if (e.ExtentHeightChange != 0 ||
                e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                // A wheel anchor takes priority over the slider's centre anchor; with neither
                // recorded, targetBefore stays null and nothing is computed.
                if (!lastMousePositionOnTarget.HasValue)
                {
                    if (lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2,
                                                         scrollViewer.ViewportHeight / 2);
                        Point centerOfTargetNow =
                              scrollViewer.TranslatePoint(centerOfViewport, gridScale);

                        targetBefore = lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    targetBefore = lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(gridScale);

                    // Cleared after one use so the next extent change, such as a slider drag,
                    // falls back to the viewport centre.
                    lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    double multiplicatorX = e.ExtentWidth / gridScale.Width;
                    double multiplicatorY = e.ExtentHeight / gridScale.Height;

                    double newOffsetX = scrollViewer.HorizontalOffset -
                                        dXInTargetPixels * multiplicatorX;
                    double newOffsetY = scrollViewer.VerticalOffset -
                                        dYInTargetPixels * multiplicatorY;

                    // NaN appears when gridScale has no size yet, since Width or Height of NaN or
                    // 0 spoils the multiplier.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    double zoffsetX, zoffsetY;
                    RecalcZoomOffset01XY(newOffsetX, scrollViewer.ScrollableWidth,
                        newOffsetY, scrollViewer.ScrollableHeight,
                         out zoffsetX, out zoffsetY);

                    ZoomOffset01X = zoffsetX;
                    ZoomOffset01Y = zoffsetY;

                    double zlevel = ZoomLevel;
                    RecalcMiniZoomView(zoffsetX, zoffsetY, zlevel, zlevel);
                }
            }
        }
        #endregion

        private void AnimateShowZoomControls()
        {
            DoubleAnimation daMenuFadeIn = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(0.2)));
            zoomSliderControls.BeginAnimation(DockPanel.OpacityProperty, daMenuFadeIn);
            _showingZoomControl = true;
        }

        private void AnimateHideZoomControls()
        {
            DoubleAnimation daMenuFadeIn = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(0.6)));
            zoomSliderControls.BeginAnimation(DockPanel.OpacityProperty, daMenuFadeIn);
            _showingZoomControl = false;
        }


        #region zoom
        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Leaving 1.0 means the user zoomed in, so the controls are shown and pinned visible.
            if (e.OldValue == 1.0 && e.NewValue != 1.0)
            {
                AnimateShowZoomControls();
                _showingZoomControl = true;
            }

            // The jump from 0.0 to 1.0 is handled as the initial value, so the controls are hidden
            // at once without an animation.
            if (e.OldValue == 0.0 && e.NewValue == 1.0)
            {
                zoomSliderControls.Opacity = 0;
                _showingZoomControl = false;
            }
            else if (e.NewValue == 1.0)
            {
                AnimateHideZoomControls();
            }
        }

        private void zoomSliderControls_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover only fades the controls in and out while they are not pinned visible by a zoom
            // level other than 1.0.
            if (_showingZoomControl == false)
            {
                DoubleAnimation daMenuFadeIn = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(0.1)));
                zoomSliderControls.BeginAnimation(DockPanel.OpacityProperty, daMenuFadeIn);
            }
        }

        private void zoomSliderControls_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_showingZoomControl == false)
            {
                DoubleAnimation daMenuFadeIn = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(1)));
                zoomSliderControls.BeginAnimation(DockPanel.OpacityProperty, daMenuFadeIn);
            }
        }

        private void Zoom1x1Click(object sender, RoutedEventArgs e)
        {
            zoomSlider.Value = 1.0;
        }
        #endregion

        /// <summary>
        /// Turns a pixel offset into a fraction of the scrollable range, clamped to 0..1; a zero
        /// range gives 0. Example: x 150 over w 300 gives 0.5, x -20 gives 0, x 400 gives 1.
        /// </summary>
        private void RecalcZoomOffset01XY(double x, double w, double y, double h, out double zoffsetX, out double zoffsetY)
        {
            if (w != 0)
            {
                zoffsetX = x / w;
            }
            else
            {
                zoffsetX = 0;
            }

            if (zoffsetX > 1.0) zoffsetX = 1.0;
            if (zoffsetX < 0.0) zoffsetX = 0.0;

            if (h != 0)
            {
                zoffsetY = y / h;
            }
            else
            {
                zoffsetY = 0;
            }

            if (zoffsetY > 1.0) zoffsetY = 1.0;
            if (zoffsetY < 0.0) zoffsetY = 0.0;
        }

        private void RecalcMiniZoomView(double zoomOffset01X, double zoomOffset01Y, double scaleX, double scaleY)
        {
        }


        #region rectangle_view (draggable)
        /// <summary>
        /// Pans while the left button is held and the view is zoomed. Moving the mouse right by dX
        /// lowers the offset by dX, so the content follows the pointer.
        /// </summary>
        void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (lastDragPoint.HasValue && zoomSlider.Value != 1.0)
            {
                Point posNow = e.GetPosition(scrollViewer);

                double dX = posNow.X - lastDragPoint.Value.X;
                double dY = posNow.Y - lastDragPoint.Value.Y;

                // The reference point moves each time so every move uses only the distance since
                // the previous event.
                lastDragPoint = posNow;
                double newOffsetX = scrollViewer.HorizontalOffset - dX;
                double newOffsetY = scrollViewer.VerticalOffset - dY;

                double zoffsetX, zoffsetY;
                RecalcZoomOffset01XY(newOffsetX, scrollViewer.ScrollableWidth,
                                     newOffsetY, scrollViewer.ScrollableHeight,
                                     out zoffsetX, out zoffsetY);
                ZoomOffset01X = zoffsetX;
                ZoomOffset01Y = zoffsetY;

                double zlevel = ZoomLevel;
                RecalcMiniZoomView(zoffsetX, zoffsetY, zlevel, zlevel);

                if (zoomSlider.Value > 1.0)
                {
                    scrollViewer.Cursor = Cursors.SizeAll;
                }
            }
        }

        /// <summary>
        /// Drags start only inside the viewport area, so presses on the scrollbars do not pan;
        /// capture keeps moves coming when the pointer leaves the viewer.
        /// </summary>
        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point posNow = e.GetPosition(scrollViewer);
            if (posNow.X <= scrollViewer.ViewportWidth && posNow.Y < scrollViewer.ViewportHeight)
            {
                lastDragPoint = posNow;
                scrollViewer.CaptureMouse();
            }
        }

        /// <summary>
        /// Steps the zoom by 0.5 per notch, clamped to the slider range. Example: Value 4.8 with
        /// Maximum 5 gives 5, not 5.3.
        /// </summary>
        void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _manualzoom = true;

            lastMousePositionOnTarget = Mouse.GetPosition(gridScale);

            if (e.Delta > 0)
            {
                if (zoomSlider.Value + 0.5 <= zoomSlider.Maximum)
                {
                    zoomSlider.Value += 0.5;
                }
                else
                {
                    zoomSlider.Value = zoomSlider.Maximum;
                }
            }
            else
            {
                if (zoomSlider.Value - 0.5 >= zoomSlider.Minimum)
                {
                    zoomSlider.Value -= 0.5;
                }
                else
                {
                    zoomSlider.Value = zoomSlider.Minimum;
                }
            }

            // Marked handled so the ScrollViewer does not also scroll the content by the wheel.
            e.Handled = true;
        }


        /// <summary>
        /// Attached both as bubbling and preview handler, so it may run twice per release; each
        /// step gives the same result when repeated.
        /// </summary>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            scrollViewer.Cursor = Cursors.Arrow;
            lastDragPoint = null;
            scrollViewer.ReleaseMouseCapture();
        }
        #endregion

        /// <summary>
        /// Finer 0.25 step than the viewer handler; the anchor is measured on VideoRectangle, and
        /// this path does not set _manualzoom.
        /// </summary>
        private void VideoGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            lastMousePositionOnTarget = Mouse.GetPosition(VideoRectangle);

            if (e.Delta > 0)
            {
                //zoom in
                if (zoomSlider.Value + 0.25 <= zoomSlider.Maximum)
                {
                    zoomSlider.Value += 0.25;
                }
                else
                {
                    zoomSlider.Value = zoomSlider.Maximum;
                }
            }
            else
            {
                //zoom out
                if (zoomSlider.Value - 0.25 >= zoomSlider.Minimum)
                {
                    zoomSlider.Value -= 0.25;
                }
                else
                {
                    zoomSlider.Value = zoomSlider.Minimum;
                }
            }

            e.Handled = true;
        }

        private void HideTimeline()
        {
            _hidetimeline = true;
        }

        private void ShowTimeline()
        {
            if (_hidetimeline == false)
            {
                return;
            }
            _hidetimeline = false;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement fr = sender as FrameworkElement;
            // Shows the timeline when the pointer comes within 5 pixels of the control's bottom
            // edge.
            if (e.GetPosition(fr).Y > this.ActualHeight - 5)
            {
                ShowTimeline();
            }
        }

        private void timeline_MouseEnter(object sender, MouseEventArgs e)
        {
            // Keeps the timeline up while the pointer is over it; leaving restarts the 20 second
            // countdown.
            _dTimerExpand.IsEnabled = false;
        }

        private void timeline_MouseLeave(object sender, MouseEventArgs e)
        {
            _dTimerExpand.IsEnabled = true;
        }

        /// <summary>
        /// Plays the double-clicked record: it needs a selected IPR_ArchiveRecordTimelineVM and an
        /// active ArchiveVMobj, or nothing happens.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IPR_ArchiveRecordTimelineVM ipra = null;
            if (e.Source is ListBox)
            {
                ipra = (e.Source as ListBox).SelectedItem as IPR_ArchiveRecordTimelineVM;
            }
            if (ipra != null && this.DataContext is GeneralViewModel &&
                (this.DataContext as GeneralViewModel).ArchiveViewerVM.ArchiveVMobj != null)
            {
                (this.DataContext as GeneralViewModel).ArchiveViewerVM.ViewDateTime = new DateTime(ipra.AbsoluteStart);
                ArchiveVideoVM avm = (this.DataContext as GeneralViewModel).ArchiveViewerVM.ArchiveVMobj;
                avm.SetPlayDateTimeOnElement(new DateTime(ipra.AbsoluteStart), ipra.NumRecord);
                avm.Play();
            }
        }

        private void SliderVolume_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is Slider))
            {
                return;
            }
            Slider sl = sender as Slider;

            // Volume moves 0.05 per notch and is clamped so it never passes the slider limits.
            if (e.Delta > 0)
            {
                if (sl.Value + 0.05 <= sl.Maximum)
                {
                    sl.Value += 0.05;
                }
                else
                {
                    sl.Value = sl.Maximum;
                }
            }
            else
            {
                if (sl.Value - 0.05 >= sl.Minimum)
                {
                    sl.Value -= 0.05;
                }
                else
                {
                    sl.Value = sl.Minimum;
                }
            }
            e.Handled = true;
        }

        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Swallowing the wheel stops it from changing the ComboBox selection while the user
            // scrolls past it.
            e.Handled = true;
        }

        private void ButtonFileContext_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;

            // Opens the button's context menu on a normal click, anchored to the button.
            if (button.ContextMenu != null)
            {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }
        private void MenuZoomResetItem_Click(object sender, RoutedEventArgs e)
        {
            zoomSlider.Value = 1;
        }

        private void MenuZoomUpItem_Click(object sender, RoutedEventArgs e)
        {
            // No clamp here; the Slider coerces a Value above Maximum back to Maximum.
            zoomSlider.Value = zoomSlider.Value + 1;
        }
    }
}

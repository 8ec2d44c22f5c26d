/*
 * Hosts scaled content in a scroll viewer and adds zoom, drag-pan and a minimap on top, plus
 * hover-faded control strips. Mouse-wheel steps change the zoom slider; when the resulting layout
 * changes the scroll extent, the scroll handler shifts the offsets so the point under the mouse
 * (or the viewport centre for other zoom changes) stays put. Both panning and re-anchoring turn
 * the scroll offsets into 0–1 ratios, store them on a GridTemplateItemVM DataContext, and resize
 * and position the minimap rectangle from those ratios and the zoom level. The wheel handler must
 * record the anchor before the slider changes, so the later extent-change event can consume it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Device
{
  /// <summary>
  /// GridDeviceBorderControl.xaml 的交互逻辑
  /// </summary>
  public partial class GridDeviceBorderControl : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Using a DependencyProperty as the backing store for MainViewObj.
    /// </summary>
    private static readonly DependencyProperty MainViewObjProperty =
      DependencyProperty.Register("MainViewObj", typeof(Main.Views.MainView), typeof(GridDeviceBorderControl),
      new FrameworkPropertyMetadata(null, OnMainViewObjChanged));

    /// <summary>
    /// Anchor points in gridScale coordinates used to keep the same content spot fixed across a
    /// zoom; the mouse position wins over the centre when both are present.
    /// </summary>
    private Point? lastCenterPositionOnTarget;
    private Point? lastMousePositionOnTarget;
    /// <summary>
    /// Position of the last drag step in scroll viewer coordinates; non-null only while the left
    /// button is held inside the viewport.
    /// </summary>
    private Point? lastDragPoint;
    /// <summary>
    /// True while zoom is above 1 and the zoom controls are pinned visible, which suppresses their
    /// hover fade.
    /// </summary>
    private bool _showingZoomControl = false;
    /// <summary>
    /// Stays false until the first wheel zoom, so scroll changes from layout or other zoom sources
    /// before then are ignored.
    /// </summary>
    private bool _manualzoom = false;

    public GridDeviceBorderControl()
    {
      InitializeComponent();

      //set the get hidden and opacity to zero
      WindowControls.Opacity = 0;
      // Every hover strip starts invisible and only shows through the mouse-enter animations.
      zoomSliderControls.Opacity = 0;
      BottomControls.Opacity = 0;
      FirstSecondStreamControls.Opacity = 0;

      scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
      scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
      // Both the preview and bubbling button-up events end a drag; the handler is idempotent, so
      // running twice is harmless.
      scrollViewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
      scrollViewer.PreviewMouseWheel += OnPreviewMouseWheel;
      scrollViewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
      scrollViewer.MouseMove += OnMouseMove;
      zoomSlider.ValueChanged += OnSliderValueChanged;
    }

    /// <summary>
    /// MainViewObj
    /// </summary>
    public Main.Views.MainView MainViewObj
    {
      // Dependency-property wrapper; a new value is passed to the protected virtual
      // OnMainViewObjChanged hook.
      get
      {
        return (Main.Views.MainView)GetValue(MainViewObjProperty);
      }
      set
      {
        SetValue(MainViewObjProperty, value);
      }
    }

    /// <summary>
    /// OnMainViewObjChanged
    /// </summary>
    /// <param name="d"></param>
    /// <param name="e"></param>
    private static void OnMainViewObjChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as GridDeviceBorderControl).OnMainViewObjChanged(e);
    }

    /// <summary>
    /// OnMainViewObjChanged
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnMainViewObjChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    private void WindowControls_MouseEnter(object sender, MouseEventArgs e)
    {
      // One zero-duration animation is shared by all three strips, so they appear together
      // instantly.
      DoubleAnimation da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0)));
      WindowControls.BeginAnimation(Control.OpacityProperty, da);
      BottomControls.BeginAnimation(Control.OpacityProperty, da);
      FirstSecondStreamControls.BeginAnimation(Control.OpacityProperty, da);
    }

    private void WindowControls_MouseLeave(object sender, MouseEventArgs e)
    {
      DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.5)));
      // Leaving starts a 0.3 s delay and then a 0.5 s fade, and entering again before then
      // replaces the fade.
      da.BeginTime = TimeSpan.FromMilliseconds(300);
      WindowControls.BeginAnimation(Control.OpacityProperty, da);
      BottomControls.BeginAnimation(Control.OpacityProperty, da);
      FirstSecondStreamControls.BeginAnimation(Control.OpacityProperty, da);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if(lastDragPoint.HasValue)
      {
        // Panning only updates state when zoomed, because at scale 1 there is nothing to scroll.
        if (zoomSlider.Value != 1)
        {
          Point posNow = e.GetPosition(scrollViewer);

          double dX = posNow.X - lastDragPoint.Value.X;
          double dY = posNow.Y - lastDragPoint.Value.Y;

          // Storing the new point makes each move apply only the delta since the previous move.
          lastDragPoint = posNow;

          if (DataContext is GridTemplateItemVM)
          {
            double zoffsetX = 0.0;
            double zoffsetY = 0.0;
            // Dragging right by dX means content follows the pointer, so the target offset is the
            // current offset minus dX.
            RecalcZoomOffset01XY(
              scrollViewer.HorizontalOffset - dX, scrollViewer.ScrollableWidth,
              scrollViewer.VerticalOffset - dY, scrollViewer.ScrollableHeight, out zoffsetX, out zoffsetY);

            (this.DataContext as GridTemplateItemVM).ZoomOffset01X = zoffsetX;
            (this.DataContext as GridTemplateItemVM).ZoomOffset01Y = zoffsetY;
            var zoomLevel = (this.DataContext as GridTemplateItemVM).ZoomLevel;
            RecalcMiniZoomView(zoffsetX, zoffsetY, zoomLevel, zoomLevel);
          }
        }

        // The move cursor appears only when zoomed in; button-up resets it to the arrow.
        if (zoomSlider.Value > 1)
        {
          (sender as AniScrollViewer).Cursor = Cursors.SizeAll;
        }
      }
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Point posNow = e.GetPosition(scrollViewer);

      // Presses beyond the viewport land on the scrollbars and are left alone so they still work.
      if (posNow.X <= scrollViewer.ViewportWidth && posNow.Y < scrollViewer.ViewportHeight) //make sure we still can use the scrollbar
      {
        lastDragPoint = posNow;
        Mouse.Capture(scrollViewer);
      }
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      _manualzoom = true;

      // Records the content point under the pointer before zooming, so the scroll handler can keep
      // it under the pointer after the extent grows or shrinks.
      lastMousePositionOnTarget = Mouse.GetPosition(gridScale);

      if (e.Delta > 0)
      {
        // Steps by LargeChange but clamps to the range, e.g. value 3.5, LargeChange 1, Maximum 4
        // gives 4.
        if(zoomSlider.Value + zoomSlider.LargeChange <= zoomSlider.Maximum)
          zoomSlider.Value += zoomSlider.LargeChange;
        else
          zoomSlider.Value = zoomSlider.Maximum;
      }
      else
      {
        if (zoomSlider.Value - zoomSlider.LargeChange >= zoomSlider.Minimum)
          zoomSlider.Value -= zoomSlider.LargeChange;
        else
          zoomSlider.Value = zoomSlider.Minimum;
      }
      // Marking the wheel event handled keeps the scroll viewer from also scrolling the content.
      e.Handled = true;
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      scrollViewer.Cursor = Cursors.Arrow;
      // Releasing capture taken at button-down lets other elements receive mouse input again.
      scrollViewer.ReleaseMouseCapture();
      lastDragPoint = null;
    }

    private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
      // Records the content point at the viewport centre as the fallback anchor for zoom changes
      // not made with the wheel.
      lastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, gridScale);
    }

    //this reliese on rzoermouseposition
    private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (!_manualzoom)
      {
        return;
      }

      // Only extent changes mean a zoom happened; plain scrolling needs no re-anchoring.
      if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
      {
        Point? targetBefore = null;
        Point? targetNow = null;

        if (!lastMousePositionOnTarget.HasValue)
        {
          if (lastCenterPositionOnTarget.HasValue)
          {
            var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
            Point centerOfTargetNow = scrollViewer.TranslatePoint(centerOfViewport, gridScale);

            targetBefore = lastCenterPositionOnTarget;
            targetNow = centerOfTargetNow;
          }
        }
        else
        {
          targetBefore = lastMousePositionOnTarget;
          targetNow = Mouse.GetPosition(gridScale);

          // The mouse anchor is used once; later zoom changes from the slider fall back to the
          // viewport centre.
          lastMousePositionOnTarget = null;
        }

        if (targetBefore.HasValue)
        {
          double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
          double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

          // Converts anchor drift from content units to scroll units, e.g. extent 800 over
          // gridScale width 400 gives 2, so a 10-unit drift moves the offset by 20.
          double multiplicatorX = e.ExtentWidth / gridScale.Width;
          double multiplicatorY = e.ExtentHeight / gridScale.Height;

          double newOffsetX = scrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
          double newOffsetY = scrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

          // gridScale.Width or Height is NaN when it has no explicit size, which makes the offsets
          // NaN; nothing is updated then.
          if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
          {
            return;
          }

          if (DataContext is GridTemplateItemVM)
          {
            double zoffsetX = 0.0;
            double zoffsetY = 0.0;
            RecalcZoomOffset01XY(
              newOffsetX, scrollViewer.ScrollableWidth,
              newOffsetY, scrollViewer.ScrollableHeight, out zoffsetX, out zoffsetY);

            (this.DataContext as GridTemplateItemVM).ZoomOffset01X = zoffsetX;
            (this.DataContext as GridTemplateItemVM).ZoomOffset01Y = zoffsetY;
            var zoomLevel = (this.DataContext as GridTemplateItemVM).ZoomLevel;
            RecalcMiniZoomView(zoffsetX, zoffsetY, zoomLevel, zoomLevel);
          }
        }
      }
    }

    private void zoomSliderControls_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!_showingZoomControl)
      {
        zoomSliderControls.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.1))));
      }
    }

    private void zoomSliderControls_MouseLeave(object sender, MouseEventArgs e)
    {
      if (!_showingZoomControl)
      {
        zoomSliderControls.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(1, 0, new Duration(new TimeSpan(0, 0, 0, 1))));
      }
    }

    private void Zoom1x1Click(object sender, RoutedEventArgs e)
    {
      zoomSlider.Value = 1;
    }

    /// <summary>
    /// AnimateShowZoomControls
    /// </summary>
    private void AnimateShowZoomControls()
    {
      VideoMiniZoom.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.2))));
      VideoMiniZoomView.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.2))));
      zoomSliderControls.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.2))));
      _showingZoomControl = true;
    }

    /// <summary>
    /// AnimateHideZoomControls
    /// </summary>
    private void AnimateHideZoomControls()
    {
      VideoMiniZoom.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.6))));
      VideoMiniZoomView.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.6))));
      zoomSliderControls.BeginAnimation(Control.OpacityProperty, new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.6))));
      _showingZoomControl = false;
    }

    /// <summary>
    /// 移动进度条时，缩放调整也要调整
    /// range is 1 - 4
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Leaving scale 1 pins the zoom controls and minimap visible.
      if (e.OldValue == 1 && e.NewValue != 1)
      {
        AnimateShowZoomControls();
        _showingZoomControl = true;
      }

      // The first 0-to-1 change hides the controls at once instead of fading them.
      if (e.OldValue == 0 && e.NewValue == 1)   //start
      {
        VideoMiniZoom.Opacity = 0;
        VideoMiniZoomView.Opacity = 0;
        zoomSliderControls.Opacity = 0;
        _showingZoomControl = false;
      }
      else if (e.NewValue == 1)
      {
        // Returning to 1 from any other zoom fades the zoom controls and minimap out and unpins
        // them.
        AnimateHideZoomControls();
      }

      if (DataContext is GridTemplateItemVM)
      {
        // The new slider value serves as the scale on both axes for the minimap.
        RecalcMiniZoomView((this.DataContext as GridTemplateItemVM).ZoomOffset01X, (this.DataContext as GridTemplateItemVM).ZoomOffset01Y, e.NewValue, e.NewValue);
      }
    }

    /// <summary>
    /// 重新计算 0~1范围内的
    /// </summary>
    private void RecalcZoomOffset01XY(double x, double w, double y, double h, out double zoffsetX, out double zoffsetY)
    {

      // Turns a scroll offset into its share of the scrollable range, e.g. 150 of 300 gives 0.5; a
      // zero range (content fits) gives 0, and results are clamped to 0–1 so overshoot while
      // dragging stays in bounds.
      if (w != 0)
        zoffsetX = x / w;
      else
        zoffsetX = 0;

      if (zoffsetX > 1)
        zoffsetX = 1;

      if (zoffsetX < 0)
        zoffsetX = 0;

      if (h != 0)
        zoffsetY = y / h;
      else
        zoffsetY = 0;

      if (zoffsetY > 1)
        zoffsetY = 1;

      if (zoffsetY < 0)
        zoffsetY = 0;

    }

    /// <summary>
    /// RecalcMiniZoomView
    /// </summary>
    private void RecalcMiniZoomView(double zoomOffset01X, double zoomOffset01Y, double scaleX, double scaleY)
    {
      // The visible-area rectangle is the minimap size divided by the scale, e.g. 200 wide at
      // scale 4 gives 50.
      VideoMiniZoomView.Width = VideoMiniZoom.ActualWidth / scaleX;
      VideoMiniZoomView.Height = VideoMiniZoom.ActualHeight / scaleY;
      // The rectangle moves across the leftover space by the offset ratio, e.g. (200 − 50) × 0.5 =
      // 75.
      VideoMiniZoomViewTT.X = (VideoMiniZoom.ActualWidth - VideoMiniZoomView.Width)  * zoomOffset01X;
      VideoMiniZoomViewTT.Y = (VideoMiniZoom.ActualHeight - VideoMiniZoomView.Height)  * zoomOffset01Y;
    }

    private void VideoMiniZoom_MouseMove(object sender, MouseEventArgs e)
    {
      if (VideoMiniZoom.IsMouseCaptured)
      {
      }
    }

    private void VideoMiniZoom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Capture keeps mouse events coming to the minimap while the button is held, even if the
      // pointer leaves it.
      VideoMiniZoom.CaptureMouse();
    }

    private void VideoMiniZoom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      VideoMiniZoom.ReleaseMouseCapture();
    }

    private void SliderVolume_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (e.Delta > 0)
      {
        // The wheel moves the volume in steps of 0.05, clamped to the range, e.g. 0.98 with
        // Maximum 1 becomes 1.
        if (SliderVolume.Value + 0.05 <= SliderVolume.Maximum)
          SliderVolume.Value += 0.05;
        else
          SliderVolume.Value = SliderVolume.Maximum;
      }
      else
      {
        if (SliderVolume.Value - 0.05 >= SliderVolume.Minimum)
          SliderVolume.Value -= 0.05;
        else
          SliderVolume.Value = SliderVolume.Minimum;
      }
      // Handling the event keeps the wheel from also reaching the zoom and scroll handlers.
      e.Handled = true;
    }
  }
}

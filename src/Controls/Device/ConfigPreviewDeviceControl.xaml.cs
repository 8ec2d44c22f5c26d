/*
 * Hosts a device video preview and lets the user edit two detection settings over it: a motion
 * mask made of a 64 by 64 grid of cells, and a single plate-recognition rectangle stored as
 * fractions of the canvas. The mask is painted into a translucent bitmap overlay. The control
 * hosts that overlay as an extra visual child, next to a rubber-band rectangle, and drags on the
 * overlay mark or unmark cells and hand a new mask to the DeviceVM's motion view model. The plate
 * rectangle lives on canvas1 and can be drawn anew, moved, or resized by its edges and corners;
 * the result goes to the plate view model as a normalized Rect. Both editors share the press flag
 * and press point fields, and redraws follow changes of the bound properties, the media info of
 * the DataContext's element and the content size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PrideTo.IPRecord.Main.DShow;
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.Controls.Device
{
    /// <summary>
    /// Interaction logic for ConfigPreviewDeviceControl.xaml
    /// </summary>
    public partial class ConfigPreviewDeviceControl : UserControl
    {
        /// <summary>
        /// Overlay bitmap that the mask is painted into, with one bitmap pixel per video pixel;
        /// DrawMask creates it lazily and replaces it whenever the video size no longer matches.
        /// </summary>
        WriteableBitmap writeableBmp;

        /// <summary>
        /// Shows the mask bitmap and receives the mask drag events. It and m_Rectangle are added as
        /// direct visual children of this control, so the VisualChildrenCount, GetVisualChild,
        /// MeasureOverride and ArrangeOverride overrides must report, measure and arrange them, or
        /// they would not render.
        /// </summary>
        private readonly System.Windows.Controls.Image m_Image = new System.Windows.Controls.Image();
        /// <summary>
        /// Rubber-band rectangle shown during a mask drag; it is positioned by its Margin in
        /// m_Image coordinates, which is why its alignment is set to top-left.
        /// </summary>
        private readonly System.Windows.Shapes.Rectangle m_Rectangle = new System.Windows.Shapes.Rectangle();
        /// <summary>
        /// Press flag shared by the mask editor and the plate editor; each press handler sets it
        /// and the matching release handler clears it.
        /// </summary>
        private bool _isleftmDown;
        /// <summary>
        /// Set once a plate-drawing drag has moved more than one pixel on both axes, so the release
        /// handler can tell a newly drawn frame from a plain click.
        /// </summary>
        private bool _isleftmMove;
        /// <summary>
        /// Press point, in m_Image coordinates for mask drags and in canvas1 coordinates for plate
        /// edits, clamped so it is never negative.
        /// </summary>
        private double _downX;
        private double _downY;

        /// <summary>
        /// Plate region frame placed on canvas1 through Canvas.Left and Canvas.Top; its pixel size
        /// is IntPlateRect multiplied by the canvas size.
        /// </summary>
        private readonly System.Windows.Shapes.Rectangle m_PlateRectangle = new System.Windows.Shapes.Rectangle();

        public ConfigPreviewDeviceControl()
        {
            InitializeComponent();

            // The overlay starts collapsed and only IsEditMaskMode makes it visible; while
            // collapsed it takes no mouse input, so mask drags happen only in edit mode.
            m_Image.Visibility = Visibility.Collapsed;
            this.AddVisualChild(m_Image);
            this.AddVisualChild(m_Rectangle);
            canvas1.Children.Add(m_PlateRectangle);

            // At 0.4 opacity the video stays visible under the red mask cells.
            m_Image.Opacity = 0.4;
            m_Image.MouseDown += DetecorMask_MouseDown;
            m_Image.MouseMove += DetecorMask_MouseMove;
            m_Image.MouseUp += DetecorMask_MouseUp;
            m_Image.ToolTip = "Левая кнопка мыши - добавить область для детектирования, правая кнопка мыши - удалить.";

            m_Rectangle.Stroke = System.Windows.Media.Brushes.LightGreen;
            m_Rectangle.StrokeThickness = 1;
            m_Rectangle.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5CFFFFFF"));
            m_Rectangle.VerticalAlignment = VerticalAlignment.Top;
            m_Rectangle.HorizontalAlignment = HorizontalAlignment.Left;

            m_PlateRectangle.Stroke = System.Windows.Media.Brushes.Black;
            m_PlateRectangle.StrokeThickness = 1;
            m_PlateRectangle.Fill = new SolidColorBrush(Colors.Green) { Opacity = 0.2 };
            m_PlateRectangle.VerticalAlignment = VerticalAlignment.Top;
            m_PlateRectangle.HorizontalAlignment = HorizontalAlignment.Left;
            m_PlateRectangle.Visibility = Visibility.Collapsed;
            m_PlateRectangle.ToolTip = "Чем меньше область, тем меньше ресурсов требуется для распознавания автомобильных номеров";

            // Plate editing is driven from content1 and from the plate frame itself; the frame's
            // own handlers let ContentControl_MouseDown tell by sender that the press landed on
            // the frame, which is what allows a move or resize to start.
            content1.MouseDown += ContentControl_MouseDown;
            content1.MouseMove += ContentControl_MouseMove;
            content1.MouseUp += ContentControl_MouseUp;
            content1.PreviewMouseDoubleClick += ContentControl_PreviewMouseDoubleClick;

            m_PlateRectangle.MouseDown += ContentControl_MouseDown;
            m_PlateRectangle.MouseMove += ContentControl_MouseMove;
            m_PlateRectangle.MouseUp += ContentControl_MouseUp;
        }

        // **** DependencyProperty ******************************

        public static readonly DependencyProperty IsEditMaskModeProperty =
            DependencyProperty.Register("IsEditMaskMode", typeof(bool),
                typeof(ConfigPreviewDeviceControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsEditMaskModeChanged)));

        /// <summary>
        /// When true, the mask overlay is shown and redrawn from IntMask; when false, it is
        /// collapsed and its bitmap is left as it was.
        /// </summary>
        public bool IsEditMaskMode
        {
            get { return (bool)GetValue(IsEditMaskModeProperty); }
            set { SetValue(IsEditMaskModeProperty, value); }
        }

        private static void OnIsEditMaskModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConfigPreviewDeviceControl)d).OnIsEditMaskModeChanged(e);
        }

        protected virtual void OnIsEditMaskModeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (IsEditMaskMode)
            {
                m_Image.Visibility = Visibility.Visible;
                DrawMask();
            }
            else
            {
                m_Image.Visibility = Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty IsEditPlateRectModeIntProperty =
            DependencyProperty.Register("IsEditPlateRectModeInt", typeof(bool),
                typeof(ConfigPreviewDeviceControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsEditPlateRectModeChanged)));

        /// <summary>
        /// Gates the plate press and move handlers; its change callback only swaps the frame
        /// between a brighter editing style and a dimmer resting style.
        /// </summary>
        public bool IsEditPlateRectModeInt
        {
            get { return (bool)GetValue(IsEditPlateRectModeIntProperty); }
            set { SetValue(IsEditPlateRectModeIntProperty, value); }
        }

        private static void OnIsEditPlateRectModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConfigPreviewDeviceControl)d).OnIsEditPlateRectModeChanged(e);
        }

        protected virtual void OnIsEditPlateRectModeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (IsEditPlateRectModeInt)
            {
                m_PlateRectangle.Stroke = System.Windows.Media.Brushes.LightGreen;
                m_PlateRectangle.StrokeThickness = 1;
                m_PlateRectangle.Fill = new SolidColorBrush(Colors.Green) { Opacity = 0.5 };
            }
            else
            {
                m_PlateRectangle.Stroke = System.Windows.Media.Brushes.Black;
                m_PlateRectangle.StrokeThickness = 1;
                m_PlateRectangle.Fill = new SolidColorBrush(Colors.Green) { Opacity = 0.2 };
            }
        }

        public static readonly DependencyProperty IsShowPlateRectProperty =
            DependencyProperty.Register("IsShowPlateRect", typeof(bool),
                typeof(ConfigPreviewDeviceControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsShowPlateRectChanged)));

        /// <summary>
        /// Shows or collapses the plate frame; the frame keeps its position and size while hidden.
        /// </summary>
        public bool IsShowPlateRect
        {
            get { return (bool)GetValue(IsShowPlateRectProperty); }
            set { SetValue(IsShowPlateRectProperty, value); }
        }

        private static void OnIsShowPlateRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConfigPreviewDeviceControl)d).OnIsShowPlateRectChanged(e);
        }

        protected virtual void OnIsShowPlateRectChanged(DependencyPropertyChangedEventArgs e)
        {
            var newval = IsShowPlateRect;
            m_PlateRectangle.Visibility = newval ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty IsShowMinNumberPlateProperty =
            DependencyProperty.Register("IsShowMinNumberPlate", typeof(bool),
                typeof(ConfigPreviewDeviceControl), new FrameworkPropertyMetadata(false));

        public bool IsShowMinNumberPlate
        {
            get { return (bool)GetValue(IsShowMinNumberPlateProperty); }
            set { SetValue(IsShowMinNumberPlateProperty, value); }
        }

        public static readonly DependencyProperty IsShowMaxNumberPlateProperty =
            DependencyProperty.Register("IsShowMaxNumberPlate", typeof(bool),
                typeof(ConfigPreviewDeviceControl), new FrameworkPropertyMetadata(false));

        public bool IsShowMaxNumberPlate
        {
            get { return (bool)GetValue(IsShowMaxNumberPlateProperty); }
            set { SetValue(IsShowMaxNumberPlateProperty, value); }
        }

        public static readonly DependencyProperty IntMaskProperty =
            DependencyProperty.Register("IntMask", typeof(ReadOnlyCollection<byte>),
                typeof(ConfigPreviewDeviceControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnIntMaskChanged)));

        /// <summary>
        /// Mask cells in row-major order at index row * 64 + column, where any nonzero byte marks a
        /// cell; a change redraws the overlay only in mask edit mode, and a null value draws
        /// nothing.
        /// </summary>
        public ReadOnlyCollection<byte> IntMask
        {
            get { return (ReadOnlyCollection<byte>)GetValue(IntMaskProperty); }
            set { SetValue(IntMaskProperty, value); }
        }

        private static void OnIntMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConfigPreviewDeviceControl)d).OnIntMaskChanged(e);
        }

        protected virtual void OnIntMaskChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!IsEditMaskMode)
            {
                return;
            }
            DrawMask();
        }
        //***************************************************
        public static readonly DependencyProperty IntPlateRectProperty =
            DependencyProperty.Register("IntPlateRect", typeof(Rect),
                typeof(ConfigPreviewDeviceControl), new FrameworkPropertyMetadata(default(Rect), new PropertyChangedCallback(OnIntPlateRectChanged)));

        /// <summary>
        /// Plate region as fractions of canvas1. For example, (0.25, 0.1, 0.5, 0.2) on an 800 by
        /// 450 canvas gives a frame at left 200 and top 45 that is 400 wide and 90 high.
        /// </summary>
        public Rect IntPlateRect
        {
            get { return (Rect)GetValue(IntPlateRectProperty); }
            set { SetValue(IntPlateRectProperty, value); }
        }

        private static void OnIntPlateRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConfigPreviewDeviceControl)d).OnIntPlateRectChanged(e);
        }

        protected virtual void OnIntPlateRectChanged(DependencyPropertyChangedEventArgs e)
        {
            DrawPlateRect();
        }

        /// <summary>
        /// Set on each plate press and cleared by the first move that starts drawing a new frame.
        /// </summary>
        private bool _isPlateRectangleFirstMove;

        /// <summary>
        /// Converts IntPlateRect from fractions to canvas pixels. It reads ActualWidth and
        /// ActualHeight, so before canvas1 is laid out the frame gets zero size;
        /// content1_SizeChanged and OnMediaInfoChange call it again later.
        /// </summary>
        protected void DrawPlateRect()
        {
            var r = IntPlateRect;
            var w = canvas1.ActualWidth;
            var h = canvas1.ActualHeight;
            Canvas.SetLeft(m_PlateRectangle, r.Left * w);
            Canvas.SetTop(m_PlateRectangle, r.Top * h);
            m_PlateRectangle.Width = r.Width * w;
            m_PlateRectangle.Height = r.Height * h;
        }

        // **** VisualCollection ********************************

        protected override int VisualChildrenCount
        {
            get
            {
                // The two extra visuals come after the base children, so m_Image and m_Rectangle
                // render above the XAML content.
                return base.VisualChildrenCount + 2; // m_Image, m_Rectangle
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index > VisualChildrenCount)
            {
                throw new IndexOutOfRangeException();
            }

            if (index < base.VisualChildrenCount)
            {
                return base.GetVisualChild(index);
            }

            // The index equal to the base child count maps to m_Image, and the next one maps to
            // m_Rectangle.
            if (index == VisualChildrenCount - 2) // m_Image, m_Rectangle
            {
                return m_Image;
            }

            // return m_Rectangle
            return m_Rectangle;
        }

        //**************************
        protected override Size MeasureOverride(Size availableSize)
        {
            // Both hosted visuals are measured with the full available size, but only the base
            // content's size is returned, so they never enlarge the control.
            var size = base.MeasureOverride(availableSize);

            m_Image.Measure(availableSize);
            m_Rectangle.Measure(availableSize);

            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Both hosted visuals are arranged over the whole control, so positions taken relative
            // to m_Image line up with m_Rectangle's Margin.
            base.ArrangeOverride(finalSize);

            m_Image.Arrange(new Rect(finalSize));
            m_Rectangle.Arrange(new Rect(finalSize));

            return finalSize;
        }

        //*************************
        protected enum HitType
        {
            /// <summary>
            /// Part of the plate frame under the pointer, as decided by SetHitType: None outside,
            /// Body in the interior, UL, UR, LR and LL at the corners, and T, B, L and R along the
            /// edges.
            /// </summary>
            None,
            Body, UL, UR, LR, LL, T, B, L, R
        };

        /// <summary>
        /// Runs on the element's MediaInfoChanged; the grid cell size depends on the video
        /// dimensions, so the mask and the plate frame are both redrawn.
        /// </summary>
        protected void OnMediaInfoChange(object sender, RoutedEventArgs e)
        {
            DrawMask();
            DrawPlateRect();
        }

        /// <summary>
        /// Paints IntMask into writeableBmp as red cells over a cleared background. It needs mask
        /// edit mode, a non-null mask, and a DeviceVM DataContext whose Element has a MediaInfoVM
        /// reporting a nonzero size; otherwise it returns and leaves the bitmap untouched.
        /// </summary>
        protected void DrawMask()
        {
            if (!IsEditMaskMode)
            {
                return;
            }

            if (IntMask == null)
            {
                return;
            }

            MediaArchivePlayerElement element = (this.DataContext as DeviceVM)?.Element;
            if (element == null)
            {
                return;
            }

            if (element.MediaInfoVM == null)
            {
                return;
            }

            int videowidth = element.MediaInfoVM.Width;
            int videoheight = element.MediaInfoVM.Height;

            // A zero dimension would give zero-sized cells, so drawing is skipped.
            if (videowidth == 0 || videoheight == 0)
            {
                return;
            }

            // The frame is split into 64 by 64 cells; columns and rows hold the cell width and
            // height in pixels, rounded up so the grid covers the whole frame. For a width of
            // 1000, 1000 / 64 = 15 and 15 * 64 = 960 < 1000, so columns becomes 16 and the grid
            // spans 1024 pixels.
            int SplitCount = 64;

            int columns = videowidth / SplitCount;
            if (columns * SplitCount < videowidth)
            {
                columns++;
            }

            int rows = videoheight / SplitCount;
            if (rows * SplitCount < videoheight)
            {
                rows++;
            }

            // The bitmap is recreated only when the video size changes, and m_Image is pointed at
            // the new one.
            if (writeableBmp == null)
            {
                writeableBmp =
                    BitmapFactory.New((int)videowidth, (int)videoheight);
                m_Image.Source = writeableBmp;
            }
            else
            {
                if (writeableBmp.PixelWidth != videowidth || writeableBmp.PixelHeight != videoheight)
                {
                    writeableBmp =
                        BitmapFactory.New((int)videowidth, (int)videoheight);
                    m_Image.Source = writeableBmp;
                }
            }

            // If no cell is set and the bitmap is already blank, there is nothing to redraw, so
            // the clear and the loop are both skipped.
            List<byte> masklist = new List<byte>(IntMask);
            bool isExistsTrue = masklist.Exists(i => i > 0);
            if (!isExistsTrue)
            {
                if (_isBmpCleared)
                {
                    return;
                }
            }

            // The bitmap context keeps the pixel buffer locked for the clear and all the fills,
            // and releases it at the end of the using block.
            using (BitmapContext context = writeableBmp.GetBitmapContext())
            {
                // draw...
                writeableBmp.Clear();
                // The flag is set right after clearing and reset after the cell loop, so it is
                // true exactly when the bitmap holds no painted cells.
                _isBmpCleared = true;

                if (!isExistsTrue)
                {
                    return;
                }

                // i is the cell row and k the cell column. If the mask has fewer than 4096
                // entries, each row ends at the first missing index, and every later row then
                // stops at once.
                for (int i = 0; i < SplitCount; i++)
                {
                    for (int k = 0; k < SplitCount; k++)
                    {
                        if (masklist.Count <= (i * SplitCount + k))
                        {
                            break;
                        }

                        if (masklist[(i * SplitCount + k)] != 0)
                        {
                            int w = columns;
                            int h = rows;
                            // Cells past the frame edge are clipped. With width 1000 and 16-pixel
                            // cells, column 62 starts at 992 and is cut to 8 pixels, while column
                            // 63 starts at 1008, beyond the frame, and is skipped.
                            if (k * columns + columns > videowidth)
                            {
                                var tempwidth = videowidth - k * columns;
                                if (tempwidth <= 0)
                                {
                                    continue;
                                }

                                w = videowidth - k * columns;
                            }

                            if (i * rows + rows > videoheight)
                            {
                                var tempheight = videoheight - i * rows;
                                if (tempheight <= 0)
                                {
                                    continue;
                                }

                                h = videoheight - i * rows;
                            }

                            // FillRectangle takes corner coordinates, and the +1 and -2 offsets
                            // inset each filled cell so neighbouring cells stay visually separate.
                            writeableBmp.FillRectangle(k * columns + 1, i * rows + 1, k * columns + w - 2,
                                i * rows + h - 2, Colors.Red);
                        }
                    }
                }
                _isBmpCleared = false;
            }
        }

        // **** event ********************************

        private bool _isBmpCleared = true;

        /// <summary>
        /// Steps the volume slider by 0.05 per wheel event in the wheel's direction, whatever the
        /// size of Delta, clamped to the slider's range; a zero Delta counts as a downward step.
        /// Marking the event handled keeps the wheel from scrolling anything behind the slider.
        /// </summary>
        private void SliderVolume_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (SliderVolume.Value + 0.05 <= SliderVolume.Maximum)
                {
                    SliderVolume.Value += 0.05;
                }
                else
                {
                    SliderVolume.Value = SliderVolume.Maximum;
                }
            }
            else
            {
                if (SliderVolume.Value - 0.05 >= SliderVolume.Minimum)
                {
                    SliderVolume.Value -= 0.05;
                }
                else
                {
                    SliderVolume.Value = SliderVolume.Minimum;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Starts a mask drag. The left button will include cells and the right button exclude
        /// them; here that only sets the rubber band's tint, because the button is read again on
        /// release. Mouse capture keeps move and release events arriving while the pointer is
        /// outside the overlay.
        /// </summary>
        private void DetecorMask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool isinclude = true;
            if (e.ChangedButton == MouseButton.Left)
            {
                isinclude = true;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                isinclude = false;
            }
            else
            {
                return;
            }

            m_Image.CaptureMouse();
            _isleftmDown = true;

            double downx = e.GetPosition(m_Image).X;
            if (downx < 0)
            {
                downx = 0;
            }

            double downy = e.GetPosition(m_Image).Y;
            if (downy < 0)
            {
                downy = 0;
            }

            _downX = downx;
            _downY = downy;
            if (isinclude)
            {
                m_Rectangle.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2CFF0000"));
            }
            else
            {
                m_Rectangle.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5CFFFFFF"));
            }
            // The rubber band starts as a 2 by 2 box at the press point until the first move sizes
            // it.
            m_Rectangle.Width = 2;
            m_Rectangle.Height = 2;
            m_Rectangle.Margin = new Thickness(downx, downy, 0, 0);
            m_Rectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stretches the rubber band between the press point and the pointer, clamped to the
        /// overlay's size. On either side of the press point, the Margin takes the smaller
        /// coordinate and the size takes the distance, so dragging up or left works too.
        /// </summary>
        private void DetecorMask_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isleftmDown)
            {
                return;
            }

            double moveposx = e.GetPosition(m_Image).X;
            if (moveposx < 0)
            {
                moveposx = 0;
            }

            if (moveposx > m_Image.ActualWidth)
            {
                moveposx = m_Image.ActualWidth;
            }

            double moveposy = e.GetPosition(m_Image).Y;
            if (moveposy < 0)
            {
                moveposy = 0;
            }

            if (moveposy > m_Image.ActualHeight)
            {
                moveposy = m_Image.ActualHeight;
            }

            if (moveposx > _downX)
            {
                m_Rectangle.Margin = new Thickness(_downX, m_Rectangle.Margin.Top, 0, 0);
                m_Rectangle.Width = moveposx - _downX;
            }
            else
            {
                m_Rectangle.Margin = new Thickness(moveposx, m_Rectangle.Margin.Top, 0, 0);
                m_Rectangle.Width = _downX - moveposx;
            }

            if (moveposy > _downY)
            {
                m_Rectangle.Margin = new Thickness(m_Rectangle.Margin.Left, _downY, 0, 0);
                m_Rectangle.Height = moveposy - _downY;
            }
            else
            {
                m_Rectangle.Margin = new Thickness(m_Rectangle.Margin.Left, moveposy, 0, 0);
                m_Rectangle.Height = _downY - moveposy;
            }
        }

        /// <summary>
        /// Ends a mask drag: hides the rubber band and releases capture. If a press was recorded,
        /// it maps the band from overlay coordinates into video pixels and sets every grid cell it
        /// touches to 1 for the left button or 0 for the right one. The changed copy of IntMask
        /// goes to DeviceMotionDetectVM.NewMask; IntMask itself is not written here.
        /// </summary>
        private void DetecorMask_MouseUp(object sender, MouseButtonEventArgs e)
        {
            m_Rectangle.Visibility = Visibility.Collapsed;

            m_Image.ReleaseMouseCapture();
            if (!_isleftmDown)
            {
                return;
            }

            _isleftmDown = false;

            bool isinclude = true;
            if (e.ChangedButton == MouseButton.Left)
            {
                isinclude = true;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                isinclude = false;
            }
            else
            {
                return;
            }

            if (!(this.DataContext is DeviceVM))
            {
                return;
            }

            DeviceVM viewmodel = this.DataContext as DeviceVM;
            MediaArchivePlayerElement element = viewmodel?.Element;
            if (element == null)
            {
                return;
            }

            int videowidth = element.MediaInfoVM.Width;
            int videoheight = element.MediaInfoVM.Height;

            int SplitCount = 64;

            int columns = videowidth / SplitCount;
            if (columns * SplitCount < videowidth)
            {
                columns++;
            }

            int rows = videoheight / SplitCount;
            if (rows * SplitCount < videoheight)
            {
                rows++;
            }

            // Scale factors from overlay pixels to video pixels. With a 1280 by 720 video shown in
            // a 640 by 360 overlay, both factors are 2, so a band at (105, 50) sized 30 by 20
            // becomes r1 = (210, 100, 60, 40).
            double btimapW = videowidth / m_Image.ActualWidth;
            double btimapH = videoheight / m_Image.ActualHeight;
            Rect r1 = new Rect(m_Rectangle.Margin.Left * btimapW, m_Rectangle.Margin.Top * btimapH, m_Rectangle.Width * btimapW, m_Rectangle.Height * btimapH);

            // Every cell whose pixel rectangle intersects r1 is overwritten, and the list is
            // indexed up to 64 * 64 - 1, so IntMask needs one entry per cell. Continuing the
            // example, cells are 20 by 12 pixels, so columns 10 to 13 and rows 8 to 11 are hit, 16
            // cells in all.
            List<byte> masklist = new List<byte>(IntMask);
            for (int i = 0; i < SplitCount; i++)
            {
                for (int k = 0; k < SplitCount; k++)
                {
                    Rect r2 = new Rect(k * columns, i * rows, columns, rows);
                    if (r1.IntersectsWith(r2))
                    {
                        masklist[(i * SplitCount + k)] = isinclude ? (byte)1 : (byte)0;
                    }
                }
            }

            if (viewmodel.DeviceMotionDetectVM != null)
            {
                viewmodel.DeviceMotionDetectVM.NewMask = new ReadOnlyCollection<byte>(masklist);
            }
        }

        //******************
        protected Point _zoneDownPoint;
        /// <summary>
        /// _zoneDownPoint is the press point relative to the plate frame, and _zoneDownRect is the
        /// frame's canvas position and size at the press. Each move or resize step is computed from
        /// these rather than from the previous step.
        /// </summary>
        protected Rect _zoneDownRect;

        /// <summary>
        /// MouseHitType is refreshed on press and on each hover move. DragInProgress is set only
        /// when the press came through the frame's own handler on a part other than None.
        /// </summary>
        private HitType MouseHitType;
        private bool DragInProgress = false;

        /// <summary>
        /// A double click on an element whose DataContext is a PlateItemVM calls ShowWindow on that
        /// item with icLast1 and marks the event handled; other double clicks pass through.
        /// </summary>
        private void ContentControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement dependencyObject = Mouse.DirectlyOver as FrameworkElement;
            if (dependencyObject == null)
            {
                return;
            }

            PlateItemVM viewmodel = dependencyObject.DataContext as PlateItemVM;
            if (viewmodel == null)
            {
                return;
            }

            viewmodel.ShowWindow(icLast1);

            e.Handled = true;
        }

        /// <summary>
        /// Starts a plate edit with the left button in plate edit mode, unless the press is on a
        /// PlateItemVM element. It records the press both in canvas coordinates and relative to the
        /// frame, takes the frame's pixel rectangle and the part hit, and updates the cursor. A
        /// press through the frame's own handler on any part but None begins a move or resize; any
        /// other press only arms drawing a new frame in ContentControl_MouseMove.
        /// </summary>
        private void ContentControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsEditPlateRectModeInt)
            {
                return;
            }

            FrameworkElement dependencyObject = Mouse.DirectlyOver as FrameworkElement;
            if (dependencyObject != null)
            {
                if (dependencyObject.DataContext is PlateItemVM)
                {
                    return; // is plate 
                }
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            canvas1.CaptureMouse();
            _isleftmDown = true;
            _isPlateRectangleFirstMove = true;

            double downx = e.GetPosition(canvas1).X;
            if (downx < 0)
            {
                downx = 0;
            }

            double downy = e.GetPosition(canvas1).Y;
            if (downy < 0)
            {
                downy = 0;
            }

            _downX = downx;
            _downY = downy;

            _zoneDownPoint = e.GetPosition(m_PlateRectangle);
            _zoneDownRect = new Rect(Canvas.GetLeft(this.m_PlateRectangle), Canvas.GetTop(this.m_PlateRectangle), m_PlateRectangle.ActualWidth, m_PlateRectangle.ActualHeight);
            MouseHitType = this.SetHitType(m_PlateRectangle, Mouse.GetPosition(canvas1));
            this.SetMouseCursor();
            if (MouseHitType == HitType.None)
            {
                return;
            }

            if (sender == m_PlateRectangle)
            {
                DragInProgress = true;
            }
        }

        /// <summary>
        /// Returns the area the pointer may occupy for the grabbed part, given the press offset
        /// pointInRect, so the frame stays within canvas1 on the sides being changed. For Body on
        /// an 800-wide canvas with a 400-wide frame grabbed 50 pixels in, X ranges from 50 to 450,
        /// so the new left edge stays between 0 and 400.
        /// </summary>
        protected Rect GetAvailableMoveRect(Rect oldrect, HitType hittype, Point pointInRect)
        {
            Rect result = new Rect();
            switch (hittype)
            {
                case HitType.Body:
                    result.X = pointInRect.X;
                    result.Y = pointInRect.Y;
                    result.Width = this.canvas1.ActualWidth - oldrect.Width;
                    result.Height = this.canvas1.ActualHeight - oldrect.Height;
                    break;

                case HitType.UL:
                    result.X = pointInRect.X;
                    result.Width = oldrect.X + oldrect.Width - pointInRect.X;

                    result.Y = pointInRect.Y;
                    result.Height = oldrect.Y + oldrect.Height - pointInRect.Y;
                    break;

                case HitType.UR:
                    result.X = oldrect.X;
                    result.Width = this.canvas1.ActualWidth - oldrect.X - (oldrect.Width - pointInRect.X);

                    result.Y = pointInRect.Y;
                    result.Height = oldrect.Y + oldrect.Height - pointInRect.Y;
                    break;

                case HitType.LR:
                    result.X = oldrect.X;
                    result.Width = this.canvas1.ActualWidth - oldrect.X - (oldrect.Width - pointInRect.X);

                    result.Y = oldrect.Y;
                    result.Height = this.canvas1.ActualHeight - oldrect.Y - (oldrect.Height - pointInRect.Y);
                    break;

                case HitType.LL:
                    result.X = pointInRect.X;
                    result.Width = oldrect.X + oldrect.Width - pointInRect.X;

                    result.Y = oldrect.Y;
                    result.Height = this.canvas1.ActualHeight - oldrect.Y - (oldrect.Height - pointInRect.Y);
                    break;

                // The edge cases set only one axis; the other keeps a zero origin and zero size,
                // so CorrectMousePoint pins that coordinate to 0. The move code for T, B, L and R
                // never reads it.
                case HitType.T:
                    result.Y = pointInRect.Y;
                    result.Height = oldrect.Y + oldrect.Height - pointInRect.Y;
                    break;

                case HitType.B:
                    result.Y = oldrect.Y;
                    result.Height = this.canvas1.ActualHeight - oldrect.Y - (oldrect.Height - pointInRect.Y);
                    break;

                case HitType.L:
                    result.X = pointInRect.X;
                    result.Width = oldrect.X + oldrect.Width - pointInRect.X;
                    break;

                case HitType.R:
                    result.X = oldrect.X;
                    result.Width = this.canvas1.ActualWidth - oldrect.X - (oldrect.Width - pointInRect.X);
                    break;

                case HitType.None:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Clamps mpoint into avrect on each axis, with both edges inclusive.
        /// </summary>
        protected void CorrectMousePoint(Rect avrect, ref Point mpoint)
        {
            if (mpoint.X < avrect.X)
            {
                mpoint.X = avrect.X;
            }

            if (mpoint.Y < avrect.Y)
            {
                mpoint.Y = avrect.Y;
            }

            if (mpoint.X > avrect.X + avrect.Width)
            {
                mpoint.X = avrect.X + avrect.Width;
            }

            if (mpoint.Y > avrect.Y + avrect.Height)
            {
                mpoint.Y = avrect.Y + avrect.Height;
            }
        }

        /// <summary>
        /// During a move or resize, the clamped pointer position sets the frame's new left, top,
        /// width and height for the grabbed part. Otherwise it updates the hover part and cursor;
        /// while the button is down, it draws a new frame between the press point and the pointer
        /// once the pointer has moved more than one pixel on both axes.
        /// </summary>
        private void ContentControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsEditPlateRectModeInt)
            {
                return;
            }

            if (DragInProgress)
            {
                Point position = Mouse.GetPosition(canvas1);
                double newleft = Canvas.GetLeft(m_PlateRectangle);
                double newtop = Canvas.GetTop(m_PlateRectangle);
                double newwidth = m_PlateRectangle.Width;
                double newheight = m_PlateRectangle.Height;

                // Clamping first keeps the frame inside canvas1. For R on an 800-wide canvas, a
                // frame at left 100 and width 200 grabbed at canvas x 290 and moved to 340 gets
                // width 200 + (340 - 290) = 250.
                CorrectMousePoint(GetAvailableMoveRect(_zoneDownRect, MouseHitType, _zoneDownPoint), ref position);
                switch (MouseHitType)
                {
                    case HitType.Body:
                        newleft = position.X - _zoneDownPoint.X;
                        newtop = position.Y - _zoneDownPoint.Y;
                        break;

                    case HitType.UL:
                        // The left and top edges follow the pointer minus the press offset, and
                        // the size grows by as much as those edges move left or up.
                        newleft = position.X - _zoneDownPoint.X;
                        newtop = position.Y - _zoneDownPoint.Y;
                        newwidth = _downX - position.X + _zoneDownRect.Width;
                        newheight = _downY - position.Y + _zoneDownRect.Height;
                        break;

                    case HitType.UR:
                        newtop = position.Y - _zoneDownPoint.Y;
                        newwidth = _zoneDownRect.Width + (position.X - _downX);
                        newheight = _zoneDownRect.Height + (_downY - position.Y);
                        break;

                    case HitType.LR:
                        newwidth = _zoneDownRect.Width + (position.X - _downX);
                        newheight = _zoneDownRect.Height + (position.Y - _downY);
                        break;

                    case HitType.LL:
                        newleft = position.X - _zoneDownPoint.X;
                        newwidth = _downX - position.X + _zoneDownRect.Width;
                        newheight = _zoneDownRect.Height + (position.Y - _downY);
                        break;

                    case HitType.L:
                        newleft = position.X - _zoneDownPoint.X;
                        newwidth = _downX - position.X + _zoneDownRect.Width;
                        break;

                    case HitType.R:
                        newwidth = _zoneDownRect.Width + (position.X - _downX);
                        break;

                    case HitType.B:
                        newheight = _zoneDownRect.Height + (position.Y - _downY);
                        break;

                    case HitType.T:
                        newtop = position.Y - _zoneDownPoint.Y;
                        newheight = _downY - position.Y + _zoneDownRect.Height;
                        break;
                }

                Canvas.SetLeft(m_PlateRectangle, newleft);
                Canvas.SetTop(m_PlateRectangle, newtop);
                m_PlateRectangle.Width = newwidth;
                m_PlateRectangle.Height = newheight;
            }
            else
            {
                MouseHitType = this.SetHitType(this.m_PlateRectangle, Mouse.GetPosition(this.canvas1));
                this.SetMouseCursor();
                if (!_isleftmDown)
                {
                    return;
                }

                double moveposx = e.GetPosition(canvas1).X;
                if (moveposx < 0)
                {
                    moveposx = 0;
                }

                if (moveposx > canvas1.ActualWidth)
                {
                    moveposx = canvas1.ActualWidth;
                }

                double moveposy = e.GetPosition(canvas1).Y;
                if (moveposy < 0)
                {
                    moveposy = 0;
                }

                if (moveposy > canvas1.ActualHeight)
                {
                    moveposy = canvas1.ActualHeight;
                }

                // Both axes must move more than one pixel before a new frame is drawn, so a plain
                // click leaves the frame and the stored rectangle unchanged.
                if (Math.Abs(_downX - moveposx) > 1 && Math.Abs(_downY - moveposy) > 1)
                {
                    this._isleftmMove = true;

                    // On the first real move the frame jumps to the press point. After that its
                    // origin and size follow the pointer on each side of the press point.
                    if (this._isPlateRectangleFirstMove)
                    {
                        this._isPlateRectangleFirstMove = false;
                        Canvas.SetLeft(m_PlateRectangle, _downX);
                        Canvas.SetTop(m_PlateRectangle, _downY);
                    }

                    if (moveposx > _downX)
                    {
                        Canvas.SetLeft(m_PlateRectangle, _downX);
                        m_PlateRectangle.Width = moveposx - _downX;
                    }
                    else
                    {
                        Canvas.SetLeft(m_PlateRectangle, moveposx);
                        m_PlateRectangle.Width = _downX - moveposx;
                    }

                    if (moveposy > _downY)
                    {
                        Canvas.SetTop(m_PlateRectangle, _downY);
                        m_PlateRectangle.Height = moveposy - _downY;
                    }
                    else
                    {
                        Canvas.SetTop(m_PlateRectangle, moveposy);
                        m_PlateRectangle.Height = _downY - moveposy;
                    }
                }
            }
        }

        /// <summary>
        /// Ends a plate edit on left release: clears the press flag and the capture. If a move,
        /// resize or new drawing took place, it divides the frame's pixel rectangle by the canvas
        /// size and hands the resulting Rect to DevicePlateDetectVM.NewRect. For example, a 400 by
        /// 90 frame at (200, 45) on an 800 by 450 canvas becomes (0.25, 0.1, 0.5, 0.2).
        /// </summary>
        private void ContentControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            _isleftmDown = false;
            canvas1.ReleaseMouseCapture();

            if (!DragInProgress && !_isleftmMove)
            {
                return;
            }

            _isleftmMove = false;
            DragInProgress = false;

            if (!(this.DataContext is DeviceVM))
            {
                return;
            }

            DeviceVM viewmodel = this.DataContext as DeviceVM;
            double newleft = Canvas.GetLeft(m_PlateRectangle) / canvas1.ActualWidth;
            double newwidth = m_PlateRectangle.ActualWidth / canvas1.ActualWidth;
            double newtop = Canvas.GetTop(m_PlateRectangle) / canvas1.ActualHeight;
            double newheight = m_PlateRectangle.ActualHeight / canvas1.ActualHeight;
            if (viewmodel.DevicePlateDetectVM != null)
            {
                viewmodel.DevicePlateDetectVM.NewRect = new Rect(newleft, newtop, newwidth, newheight);
            }
        }

        /// <summary>
        /// Classifies point against the bounds of m_PlateRectangle, using a 10-pixel band inside
        /// each edge. Points outside the inclusive bounds are None; corners are checked first, the
        /// left band before the right and the top before the bottom, then edges, then Body. For a
        /// frame at (100, 50) sized 200 by 100, (105, 55) is UL, (105, 100) is L, (200, 145) is B
        /// and (200, 100) is Body.
        /// </summary>
        private HitType SetHitType(System.Windows.Shapes.Rectangle rect, Point point)
        {
            var p = m_PlateRectangle;

            double left = Canvas.GetLeft(p);
            double top = Canvas.GetTop(p);
            double right = left + m_PlateRectangle.Width;
            double bottom = top + m_PlateRectangle.Height;
            if (point.X < left)
            {
                return HitType.None;
            }

            if (point.X > right)
            {
                return HitType.None;
            }

            if (point.Y < top)
            {
                return HitType.None;
            }

            if (point.Y > bottom)
            {
                return HitType.None;
            }

            if (point.X - left < 10)
            {
                if (point.Y - top < 10)
                {
                    return HitType.UL;
                }
                if (bottom - point.Y < 10)
                {
                    return HitType.LL;
                }
                return HitType.L;
            }

            if (right - point.X < 10)
            {
                if (point.Y - top < 10)
                {
                    return HitType.UR;
                }
                if (bottom - point.Y < 10)
                {
                    return HitType.LR;
                }
                return HitType.R;
            }

            if (point.Y - top < 10)
            {
                return HitType.T;
            }
            if (bottom - point.Y < 10)
            {
                return HitType.B;
            }
            return HitType.Body;
        }

        /// <summary>
        /// Maps MouseHitType to a move or resize cursor, using the diagonal pairs for corners, and
        /// assigns Cursor only when it differs from the current one.
        /// </summary>
        private void SetMouseCursor()
        {
            Cursor cursor = System.Windows.Input.Cursors.Arrow;
            switch (MouseHitType)
            {
                case HitType.None:
                    cursor = System.Windows.Input.Cursors.Arrow;
                    break;

                case HitType.Body:
                    cursor = System.Windows.Input.Cursors.ScrollAll;
                    break;

                case HitType.UL:
                case HitType.LR:
                    cursor = System.Windows.Input.Cursors.SizeNWSE;
                    break;

                case HitType.LL:
                case HitType.UR:
                    cursor = System.Windows.Input.Cursors.SizeNESW;
                    break;

                case HitType.R:
                case HitType.L:
                    cursor = System.Windows.Input.Cursors.SizeWE;
                    break;

                case HitType.T:
                case HitType.B:
                    cursor = System.Windows.Input.Cursors.SizeNS;
                    break;
            }
            if (this.Cursor != cursor)
            {
                this.Cursor = cursor;
            }
        }

        /// <summary>
        /// Moves the MediaInfoChanged subscription from the old element to the new one. If the old
        /// element is null, only the unsubscribe step is skipped.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is DeviceVM)
            {
                MediaArchivePlayerElement element = (e.OldValue as DeviceVM)?.Element;
                if (element != null)
                {
                    element.MediaInfoChanged -= OnMediaInfoChange;
                }
            }

            if (this.DataContext is DeviceVM)
            {
                MediaArchivePlayerElement element = (this.DataContext as DeviceVM)?.Element;
                if (element == null)
                {
                    return;
                }

                // From here on, every MediaInfoChanged of the element redraws the mask and the
                // plate frame.
                element.MediaInfoChanged += OnMediaInfoChange;
            }
        }

        /// <summary>
        /// The frame's pixel geometry is derived from canvas1's size, so it is recomputed when the
        /// content area resizes.
        /// </summary>
        private void content1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawPlateRect();
        }
    }
}

/*
 * Hosts a WPF video element whose media player is a MediaArchivePlayer, and draws three overlays
 * on top of the video: a motion grid bitmap, a canvas of short-lived plate markers, and a
 * recognition-zone rectangle. Most dependency properties are one-way bridges between two threads.
 * Changes made on the UI side are captured and queued to the player's Dispatcher. Player events
 * are read on the thread that raises them and then queued back to the element's Dispatcher, which
 * sets the matching property or raises a routed event. The position properties CurrentNumRecord
 * and CurrentDateTime use ignore flags so that a value coming from the player is not sent back to
 * it. Renderer and loop settings are held until EndInit or HasInitialized, and are then pushed in
 * one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.ViewModels;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace PrideTo.IPRecord.Main.DShow
{
    /// <summary>
    /// ВИДЕО ПЛЕЕР
    /// </summary>
    public class MediaArchivePlayerElement : MediaElementBase
    {
        #region Public events

        /// <summary>
        /// Обработка прихода информации о параметрах видеопотока
        /// </summary>
        public static readonly RoutedEvent MediaInfoChangedEvent =
            EventManager.RegisterRoutedEvent("MediaInfoChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(MediaArchivePlayerElement));

        /// <summary>
        /// Raised on the element's dispatcher by OnMediaInfoChangedPrivate, after MediaInfoVM has
        /// already been replaced, so handlers read the new value.
        /// </summary>
        public event RoutedEventHandler MediaInfoChanged
        {
            add { AddHandler(MediaInfoChangedEvent, value); }
            remove { RemoveHandler(MediaInfoChangedEvent, value); }
        }

        /// <summary>
        /// Обработка флага конца потока - чтобы остановить видеопоток
        /// </summary>
        public static readonly RoutedEvent EndRecordsEvent =
            EventManager.RegisterRoutedEvent("EndRecords", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(MediaArchivePlayerElement));

        /// <summary>
        /// Handlers receive an EndRecordsRoutedEventArgs that carries the string the player passed
        /// to OnEndRecordsPrivate.
        /// </summary>
        public event RoutedEventHandler EndRecords
        {
            add { AddHandler(EndRecordsEvent, value); }
            remove { RemoveHandler(EndRecordsEvent, value); }
        }

        /// <summary>
        /// Subscribed to MediaArchivePlayer.EndRecords in InitializeMediaPlayer. The routed event
        /// is not raised directly. It is queued with BeginInvoke so that RaiseEvent runs on the
        /// thread that owns the element, and this method returns before any handler runs.
        /// </summary>
        protected virtual void OnEndRecordsPrivate(string str)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var tmp = new EndRecordsRoutedEventArgs(EndRecordsEvent, str);
                RaiseEvent(tmp);
            }), null);
        }

        /// <summary>
        /// Обработка флага пересчета продолжительности видео в реальн.времени (в тикетах и формате dd.hh:mm:ss)
        /// </summary>
        public static readonly RoutedEvent RebuildTimeEvent =
            EventManager.RegisterRoutedEvent("RebuildTime", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(MediaArchivePlayerElement));

        public event RoutedEventHandler RebuildTime
        {
            add { AddHandler(RebuildTimeEvent, value); }
            remove { RemoveHandler(RebuildTimeEvent, value); }
        }

        /// <summary>
        /// Uses the same queuing pattern as OnEndRecordsPrivate. The time and number values are
        /// captured by the lambda and copied into a RebuildTimeRoutedEventArgs when the queued
        /// action runs.
        /// </summary>
        protected virtual void OnRebuildTimePrivate(long time, long number)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var tmp = new RebuildTimeRoutedEventArgs(RebuildTimeEvent, time, number);
                RaiseEvent(tmp);
            }), null);
        }

        #endregion

        #region Команды

        /// <summary>
        /// Переключение рендеринга
        /// </summary>
        private DelegateCommand _toggleIsRenderingCommand;
        /// <summary>
        /// The command is created on first access and then reused, so every binding to this
        /// property shares one DelegateCommand instance.
        /// </summary>
        public ICommand ToggleIsRenderingCommand
        {
            get
            {
                if (_toggleIsRenderingCommand == null)
                {
                    _toggleIsRenderingCommand = new DelegateCommand(ToggleIsRendering);
                }
                return _toggleIsRenderingCommand;
            }
        }

        /// <summary>
        /// Переключить рендеринг
        /// </summary>
        public void ToggleIsRendering()
        {
            // Flips the IsRenderingEnabled value inherited from MediaElementBase, so each
            // execution of ToggleIsRenderingCommand alternates between on and off.
            IsRenderingEnabled = !IsRenderingEnabled;
        }

        private DelegateCommand<bool> _setIsRenderingCommand;
        /// <summary>
        /// Same lazy pattern as ToggleIsRenderingCommand. Here the command parameter is a bool, and
        /// SetIsRendering receives it.
        /// </summary>
        public ICommand SetIsRenderingCommand
        {
            get
            {
                if (_setIsRenderingCommand == null)
                {
                    _setIsRenderingCommand = new DelegateCommand<bool>(SetIsRendering);
                }
                return _setIsRenderingCommand;
            }
        }

        /// <summary>
        /// Установить рендеринг
        /// </summary>
        public void SetIsRendering(bool value)
        {
            IsRenderingEnabled = value;
        }

        #endregion

        /// <summary>
        /// The overlay visuals are built by field initializers. They are attached and styled later
        /// in InitializeMediaPlayer, not here.
        /// </summary>
        public MediaArchivePlayerElement()
        {
        }

        /// <summary>
        /// Параметры для базового плеера
        /// </summary>
        public MediaArchivePlayer MediaArchivePlayer => MediaPlayerBase as MediaArchivePlayer;

        /// <summary>
        /// The count must stay in step with GetVisualChild, which maps the three indexes after the
        /// base children to the overlays.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                //добавили 3 визуал-элемента
                return base.VisualChildrenCount + 3;
            }
        }

        /// <summary>
        /// Indexes below the base count go to the base children. The last three indexes go, in
        /// order, to m_Image, m_Canvas and m_PlateRectangle. For example, with one base child the
        /// count is 4: index 1 is the motion image, 2 is the plate canvas and 3 is the zone
        /// rectangle. A higher index renders on top, so this mapping, not the AddVisualChild order,
        /// sets the stacking of the overlays.
        /// </summary>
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
            // The cast through object gives both branches of the inner conditional the common type
            // Visual, because Canvas and Rectangle do not share a closer type that the expression
            // could infer.
            return (index == VisualChildrenCount - 3 ? m_Image : (index == VisualChildrenCount - 2 ? (Visual)(object)m_Canvas : m_PlateRectangle));
        }

        /// <summary>
        /// The overlays are measured with the full available size, but only the base result is
        /// returned, so the overlays never change the element's desired size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size result = base.MeasureOverride(availableSize);
            m_Image.Measure(availableSize);
            m_Canvas.Measure(availableSize);
            m_PlateRectangle.Measure(availableSize);
            return result;
        }

        /// <summary>
        /// Each overlay is arranged over the whole final rectangle. This keeps overlay coordinates
        /// equal to element coordinates, which DrawMotion (ActualWidth and ActualHeight) and
        /// DrawPlateRect (fractional margins) both rely on.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);
            m_Image.Arrange(new Rect(finalSize));
            m_Canvas.Arrange(new Rect(finalSize));
            m_PlateRectangle.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// Resetting _lastMotionPacked to an empty list means the next non-empty mask is never
        /// skipped as a duplicate by DrawMotion. The bitmap itself is cleared only when it exists
        /// and is not already marked clear. The clear is done inside a WriteableBitmapEx bitmap
        /// context.
        /// </summary>
        protected void ClearMotion()
        {
            _lastMotionPacked = new List<byte>();
            if (_isBmpCleared)
            {
                return;
            }
            if (writeableBmp != null)
            {
                using (writeableBmp.GetBitmapContext())
                {
                    writeableBmp.Clear();
                    _isBmpCleared = true;
                }
            }
        }

        /// <summary>
        /// Turns a packed motion mask into red cells on a 64 by 64 grid that is stretched over the
        /// element. Each byte holds eight cells, most significant bit first, and cells run row by
        /// row, 64 per row. It runs only on the UI thread, queued from
        /// OnMotionPackedChangedPrivate.
        /// </summary>
        protected void DrawMotion(List<byte> motionPacked)
        {
            if (!IsShowMotion)
            {

                return;
            }
            // Both IsShowMotion and _isEnableShowMotion must be true; either one alone leaves the
            // overlay untouched.
            if (!_isEnableShowMotion)
            {
                return;
            }
            if (motionPacked == null || motionPacked.Count == 0)
            {
                return;
            }
            // An identical mask is skipped, which avoids a clear-and-redraw of the bitmap for
            // every unchanged notification.
            if (motionPacked.SequenceEqual(_lastMotionPacked))
            {
                return;
            }
            // The incoming list is stored by reference. That is safe here because
            // OnMotionPackedChangedPrivate hands over a fresh copy each time.
            _lastMotionPacked = motionPacked;
            // Unpacks each byte into eight 0/1 entries, high bit first. For example, byte 0xA0
            // becomes 1,0,1,0,0,0,0,0, which are cells k..k+7 of the current row.
            byte[] array = new byte[motionPacked.Count * 8];
            for (int i = 0; i < motionPacked.Count; i++)
            {
                array[i * 8] = (byte)(((motionPacked[i] & 0x80) > 0) ? 1u : 0u);
                array[i * 8 + 1] = (byte)(((motionPacked[i] & 0x40) > 0) ? 1u : 0u);
                array[i * 8 + 2] = (byte)(((motionPacked[i] & 0x20) > 0) ? 1u : 0u);
                array[i * 8 + 3] = (byte)(((motionPacked[i] & 0x10) > 0) ? 1u : 0u);
                array[i * 8 + 4] = (byte)(((motionPacked[i] & 8) > 0) ? 1u : 0u);
                array[i * 8 + 5] = (byte)(((motionPacked[i] & 4) > 0) ? 1u : 0u);
                array[i * 8 + 6] = (byte)((((uint)motionPacked[i] & 2u) > 0) ? 1u : 0u);
                array[i * 8 + 7] = (byte)(((motionPacked[i] & 1) > 0) ? 1u : 0u);
            }
            // Pixel sizes are truncated to int. A zero width or height, for example before the
            // first layout, draws nothing and leaves the state as it was.
            int num = (int)base.ActualWidth;
            int num2 = (int)base.ActualHeight;
            if (num == 0 || num2 == 0)
            {
                return;
            }
            // Cell width and height are the element size divided by 64, rounded up. For example, a
            // 1000 by 600 element gives 1000/64 = 15, and since 15*64 = 960 < 1000 the width is
            // 16; 600/64 = 9, and since 576 < 600 the height is 10.
            int num3 = 64;
            int num4 = num / num3;
            if (num4 * num3 < num)
            {
                num4++;
            }
            int num5 = num2 / num3;
            if (num5 * num3 < num2)
            {
                num5++;
            }
            // The bitmap is created on first use and rebuilt whenever the element's pixel size
            // changes. This keeps one bitmap pixel per element pixel, and m_Image.Source is
            // re-pointed to the new bitmap each time.
            if (writeableBmp == null)
            {
                writeableBmp = BitmapFactory.New(num, num2);
                m_Image.Source = writeableBmp;
            }
            else if (writeableBmp.PixelWidth != num || writeableBmp.PixelHeight != num2)
            {
                writeableBmp = BitmapFactory.New(num, num2);
                m_Image.Source = writeableBmp;
            }
            List<byte> arr = new List<byte>(array);
            // This checks whether any cell is set. An all-zero mask only needs to wipe the bitmap,
            // and when the bitmap is already clear nothing is done at all.
            bool flag = arr.Exists(i => i > 0);
            if (!flag && _isBmpCleared)
            {
                return;
            }
            using (writeableBmp.GetBitmapContext())
            {
                // The bitmap is always wiped before drawing so that cells from the previous mask
                // disappear. It is marked clear here, then marked dirty again only after at least
                // one cell may have been filled.
                writeableBmp.Clear();
                _isBmpCleared = true;
                if (!flag)
                {
                    return;
                }
                for (int j = 0; j < num3; j++)
                {
                    for (int k = 0; k < num3; k++)
                    {
                        // A mask shorter than 64*64 cells stops the current row. Every later row
                        // uses larger indexes, so those rows also stop at their first cell.
                        if (arr.Count <= j * num3 + k)
                        {
                            break;
                        }
                        if (arr[j * num3 + k] != 0)
                        {
                            int num6 = num4;
                            int num7 = num5;
                            // Clips the last columns to the element edge. With width 1000 and a
                            // cell width of 16, column 62 starts at 992 and is cut to 8 pixels;
                            // column 63 starts at 1008, which is past the edge, so it is skipped.
                            if (k * num4 + num4 > num)
                            {
                                if (num - k * num4 <= 0)
                                {
                                    continue;
                                }
                                num6 = num - k * num4;
                            }
                            // The same clipping applies vertically. With height 600 and a cell
                            // height of 10, rows 60 to 63 start at or past 600 and are skipped.
                            if (j * num5 + num5 > num2)
                            {
                                if (num2 - j * num5 <= 0)
                                {
                                    continue;
                                }
                                num7 = num2 - j * num5;
                            }
                            // FillRectangle takes two corner points. Starting one pixel in and
                            // ending two pixels short of the next cell's origin leaves unfilled
                            // pixels between neighbouring cells, so each active cell shows as a
                            // separate block.
                            writeableBmp.FillRectangle(k * num4 + 1, j * num5 + 1, k * num4 + num6 - 2, j * num5 + num7 - 2, Colors.Red);
                        }
                    }
                }
                // Marks the bitmap as holding drawn cells, so a later all-zero mask or ClearMotion
                // knows it must really wipe it.
                _isBmpCleared = false;
            }
        }

        /// <summary>
        /// Runs base initialization first, then attaches the three overlays and subscribes to the
        /// player's events through MediaArchivePlayer. That property is the MediaPlayerBase
        /// instance cast to MediaArchivePlayer, and OnRequestMediaPlayer supplies that type.
        /// </summary>
        protected override void InitializeMediaPlayer()
        {
            base.InitializeMediaPlayer();
            base.AddVisualChild(m_Image);
            base.AddVisualChild(m_PlateRectangle);
            // The motion bitmap is drawn at 0.4 opacity, so the video stays visible through the
            // red cells.
            m_Image.Opacity = 0.4;
            m_PlateRectangle.Stroke = Brushes.Black;
            m_PlateRectangle.StrokeThickness = 1.0;
            // The zone rectangle has a thin black outline and a very faint fill, so the
            // recognition zone is marked without hiding the picture.
            m_PlateRectangle.Fill = new SolidColorBrush(Colors.YellowGreen)
            {
                Opacity = 0.1
            };
            m_PlateRectangle.VerticalAlignment = VerticalAlignment.Top;
            m_PlateRectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // The zone rectangle and the plate canvas both start collapsed. Only
            // OnIsShowPlateRectChanged makes them visible.
            m_PlateRectangle.Visibility = Visibility.Collapsed;
            m_PlateRectangle.ToolTip = "Текущая зона распознавания номеров";
            base.AddVisualChild(m_Canvas);
            m_Canvas.Opacity = 0.5;
            m_Canvas.Visibility = Visibility.Collapsed;
            // Each player event is handled by a ...Private method. That method reads the player's
            // current value on the raising thread and queues the assignment to the UI thread.
            // MotionPackedChanged is not subscribed here; the motion switches add and remove it.
            MediaArchivePlayer.CurrentFrameToPlayChanged += OnCurrentFrameToPlayChangedPrivate;
            MediaArchivePlayer.CurrentNumRecordChanged += OnCurrentNumRecordChangedPrivate;
            MediaArchivePlayer.CurrentDateTimeChanged += OnCurrentDateTimeChangedPrivate;
            MediaArchivePlayer.IsPlayEnabledChanged += OnIsPlayEnabledChangedPrivate;
            MediaArchivePlayer.CameraFpsChanged += OnFpsChangedPrivate;
            MediaArchivePlayer.MediaInfoChanged += OnMediaInfoChangedPrivate;
            MediaArchivePlayer.DownloadSpeedChanged += OnDownloadSpeedChangedPrivate;
            MediaArchivePlayer.StatusMessageChanged += OnStatusMessageChangedPrivate;
            MediaArchivePlayer.EndRecords += OnEndRecordsPrivate;
            MediaArchivePlayer.RebuildTime += OnRebuildTimePrivate;
            MediaArchivePlayer.ExportFilenameChanged += OnExportFilenameChangedPrivate;
            //Размер изменен - меняется PlateRtect
            this.SizeChanged += MediaArchivePlayerElement_SizeChanged;
            // Получен сигнал - отрисовываем прямоугольник распознавания - нотификация
            MediaArchivePlayer.PlateReceived += OnPlateReceivedPrivate;
        }

        /// <summary>
        /// Отслеживается изменение размеров внешнего вида плеера
        /// </summary>
        private void MediaArchivePlayerElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // IntPlateRect is stored as fractions of the element size, so the rectangle's pixel
            // margin and size must be recomputed whenever the element is resized. This only
            // happens while the zone is shown.
            if (IsShowPlateRect)
            {
                DrawPlateRect();
            }
        }

        /// <summary>
        /// The plate info is captured by the lambda and drawn on the UI thread, because DrawPlate
        /// creates UI elements and a DispatcherTimer.
        /// </summary>
        protected void OnPlateReceivedPrivate(object sender, PlateInfoEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                DrawPlate(e.PlateInfo);
            }));
        }

        /// <summary>
        /// Очистка отрисованных областей номеров
        /// </summary>
        protected void ClearPlate()
        {
            // Clearing is queued rather than done at once. Markers whose 600 ms timers are still
            // pending are removed as well.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                m_Canvas.Children.Clear();
            }));
        }

        /// <summary>
        /// Отрисовка номера - область номера
        /// </summary>
        /// <param name="plateInfo">Инфа по нотиф-у</param>
        protected void DrawPlate(TPlateInfo plateInfo)
        {
            // Определяем тестовый просмотр - отрисовывать рамку или нет
            if (!_isPlayingTest)
            {
                return;
            }
            // A plate whose position and size are all zero is treated as "nothing to show" and
            // adds no marker.
            if ((plateInfo.X == 0) && (plateInfo.Y == 0) && (plateInfo.Width == 0) && (plateInfo.Height == 0)) return;
            // The plate coordinates are used directly as canvas pixels, with no scaling by the
            // element size. This differs from IntPlateRect, which is fractional.
            var pltnControl = new Rectangle();
            pltnControl.Fill = Brushes.Red;
            pltnControl.Width = plateInfo.Width;
            pltnControl.Height = plateInfo.Height;
            //Добавляем рисунок
            m_Canvas.Children.Add(pltnControl);
            Canvas.SetLeft(pltnControl, plateInfo.X);
            Canvas.SetTop(pltnControl, plateInfo.Y);

            //Задачем таймер на 0,6 секунд и цепляем элемент
            var dispatcherTimer = new DispatcherTimer();
            //Таймер бухнул - убираем рамку и вырубаем таймер
            dispatcherTimer.Tick += ((object o, EventArgs a) =>
            {
                m_Canvas.Children.Remove(pltnControl);
                dispatcherTimer.Stop();
            });
            // The interval is 600 milliseconds, matching the comment above, after which the marker
            // is removed.
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, 600);
            dispatcherTimer.Interval = ts;
            dispatcherTimer.Start();
        }

        #region Внешние условия и данные по нотификам

        /// <summary>
        /// Область плашки нотифа  распознавания номера в визуальном плеере
        /// </summary>
        private readonly Rectangle m_PlateRectangle = new Rectangle();

        /// <summary>
        /// Изображение областей движения
        /// </summary>
        private readonly Image m_Image = new Image();
        /// <summary>
        /// Created lazily by DrawMotion at the element's pixel size, and replaced when that size
        /// changes. It is displayed through m_Image.
        /// </summary>
        private WriteableBitmap writeableBmp;

        private readonly Canvas m_Canvas = new Canvas();
        /// <summary>
        /// True while the bitmap holds no drawn cells, or no bitmap exists yet. DrawMotion,
        /// ClearMotion and the motion switches use it to skip redundant clears.
        /// </summary>
        private bool _isBmpCleared = true;
        /// <summary>
        /// The last mask that DrawMotion accepted, used for duplicate detection. ClearMotion resets
        /// it to an empty list.
        /// </summary>
        protected List<byte> _lastMotionPacked = new List<byte>();

        public bool IsShowPlateRect
        {
            get { return (bool)GetValue(IsShowPlateRectProperty); }
            set { SetValue(IsShowPlateRectProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so neither the zone rectangle nor the plate markers are visible until
        /// it is set.
        /// </summary>
        public static readonly DependencyProperty IsShowPlateRectProperty =
            DependencyProperty.Register("IsShowPlateRect", typeof(bool), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(false, OnIsShowPlateRectChanged));

        private static void OnIsShowPlateRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnIsShowPlateRectChanged(e);
        }

        /// <summary>
        /// One switch controls both the zone rectangle and the plate canvas. Markers added by
        /// DrawPlate while this is false still exist but cannot be seen. Turning the switch on
        /// redraws the rectangle so it matches the current size.
        /// </summary>
        protected virtual void OnIsShowPlateRectChanged(DependencyPropertyChangedEventArgs e)
        {
            bool val = IsShowPlateRect;
            m_PlateRectangle.Visibility = val ? Visibility.Visible : Visibility.Collapsed;
            m_Canvas.Visibility = val ? Visibility.Visible : Visibility.Collapsed;
            if (val)
            {
                DrawPlateRect();
            }
        }

        /// <summary>
        /// Координаты нотификации распознавания номера
        /// </summary>
        public Rect IntPlateRect
        {
            get { return (Rect)GetValue(IntPlateRectProperty); }
            set { SetValue(IntPlateRectProperty, value); }
        }

        /// <summary>
        /// Expects coordinates as fractions of the element. DrawPlateRect multiplies them by
        /// ActualWidth and ActualHeight.
        /// </summary>
        public static readonly DependencyProperty IntPlateRectProperty =
            DependencyProperty.Register("IntPlateRect", typeof(Rect), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(default(Rect), OnIntPlateRectChanged));

        private static void OnIntPlateRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnIntPlateRectChanged(e);
        }

        /// <summary>
        /// Recomputes the rectangle even while it is collapsed, so it is already in place when
        /// IsShowPlateRect turns on.
        /// </summary>
        protected virtual void OnIntPlateRectChanged(DependencyPropertyChangedEventArgs e)
        {
            DrawPlateRect();
        }

        /// <summary>
        /// Отрисовка области распознавания номера - область нотификации
        /// </summary>
        protected void DrawPlateRect()
        {
            // The rectangle is aligned top-left and arranged across the whole element, so its
            // Margin acts as its position. For example, rect (0.25, 0.5, 0.5, 0.25) on an 800 by
            // 600 element gives margin (200, 300) and size 400 by 150.
            var rect = IntPlateRect;
            var width = ActualWidth;
            var height = ActualHeight;

            m_PlateRectangle.Margin = new Thickness(rect.Left * width, rect.Top * height, 0, 0);
            m_PlateRectangle.Width = rect.Width * width;
            m_PlateRectangle.Height = rect.Height * height;
        }

        /// <summary>
        /// Показывать ли области движения, из кторых взяты кадры распознавания
        /// </summary>
        public bool IsShowMotion
        {
            get { return (bool)GetValue(IsShowMotionProperty); }
            set { SetValue(IsShowMotionProperty, value); }
        }

        /// <summary>
        /// Defaults to false. Motion is drawn only when this and _isEnableShowMotion are both true.
        /// </summary>
        public static readonly DependencyProperty IsShowMotionProperty =
            DependencyProperty.Register("IsShowMotion", typeof(bool), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(false, OnIsShowMotionChanged));

        /// <summary>
        /// A second gate set only by ShowMotionEnableDispatcher and ShowMotionDisableDispatcher.
        /// The MotionPackedChanged subscription exists only while both this and IsShowMotion are
        /// true.
        /// </summary>
        protected Boolean _isEnableShowMotion;
        private static void OnIsShowMotionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnIsShowMotionChanged(e);
        }

        /// <summary>
        /// When IsShowMotion turns on while the gate is still closed, nothing is subscribed yet;
        /// ShowMotionEnableDispatcher completes the subscription later. Turning it off removes the
        /// handler, hides the image and wipes any existing bitmap.
        /// </summary>
        protected virtual void OnIsShowMotionChanged(DependencyPropertyChangedEventArgs e)
        {
            if (IsShowMotion)
            {
                if (!_isEnableShowMotion) return;
                MediaArchivePlayer.MotionPackedChanged += OnMotionPackedChangedPrivate;
                m_Image.Visibility = Visibility.Visible;
            }
            else
            {
                MediaArchivePlayer.MotionPackedChanged -= OnMotionPackedChangedPrivate;
                m_Image.Visibility = Visibility.Collapsed;
                if (writeableBmp != null)
                {
                    using (writeableBmp.GetBitmapContext())
                    {
                        writeableBmp.Clear();
                        _isBmpCleared = true;
                    }
                }
            }
        }

        /// <summary>
        /// Queued to the element's dispatcher, so it may be called from any thread. The early
        /// return on an already open gate prevents a second subscription of the same handler. The
        /// handler is attached only if IsShowMotion is also true.
        /// </summary>
        public void ShowMotionEnableDispatcher()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_isEnableShowMotion) return;
                _isEnableShowMotion = true;
                if (!IsShowMotion) return;
                MediaArchivePlayer.MotionPackedChanged += OnMotionPackedChangedPrivate;
                m_Image.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// This is the mirror image of the enable path. It closes the gate, detaches the handler,
        /// hides the image and wipes the bitmap, and does nothing if the gate is already closed.
        /// </summary>
        public void ShowMotionDisableDispatcher()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_isEnableShowMotion) return;
                _isEnableShowMotion = false;
                MediaArchivePlayer.MotionPackedChanged -= OnMotionPackedChangedPrivate;
                m_Image.Visibility = Visibility.Collapsed;
                if (writeableBmp != null)
                {
                    using (writeableBmp.GetBitmapContext())
                    {
                        writeableBmp.Clear();
                        _isBmpCleared = true;
                    }
                }
            }));
        }

        /// <summary>
        /// Статусное сообщение по видеофайлу показа
        /// </summary>
        public StatusMessage CurrentStatusMessage
        {
            get { return (StatusMessage)GetValue(CurrentStatusMessageProperty); }
            set { SetValue(CurrentStatusMessageProperty, value); }
        }

        /// <summary>
        /// The default StatusMessage is a single object held in the property metadata, so all
        /// instances of this element start with the same StatusMessage instance.
        /// </summary>
        public static readonly DependencyProperty CurrentStatusMessageProperty =
            DependencyProperty.Register("CurrentStatusMessage", typeof(StatusMessage), typeof(MediaArchivePlayerElement),
                    new FrameworkPropertyMetadata(new StatusMessage(StatusMessageState.None)));

        /// <summary>
        /// The message is read from the player on the raising thread before queuing, so the UI
        /// thread assigns the value as it was when the event fired.
        /// </summary>
        protected void OnStatusMessageChangedPrivate(object sender, EventArgs e)
        {
            var statusm = MediaArchivePlayer.CurrentStatusMessage;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                CurrentStatusMessage = statusm;
            }));
        }

        /// <summary>
        /// Текст ошибки по звуку
        /// </summary>
        public string AudioErrorMessage
        {
            // Only a getter is public. The value is written by SetAudioErrorMessage, which
            // OnMediaPlayerOpened calls.
            get { return (string)GetValue(AudioErrorMessageProperty); }
        }

        public static readonly DependencyProperty AudioErrorMessageProperty =
            DependencyProperty.Register("AudioErrorMessage", typeof(string), typeof(MediaArchivePlayerElement));

        protected void SetAudioErrorMessage(string value)
        {
            SetValue(AudioErrorMessageProperty, value);
        }

        /// <summary>
        /// Имя камеры, ассоциированной с плеером
        /// </summary>
        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(MediaArchivePlayerElement),
            new FrameworkPropertyMetadata(@"", OnDeviceNameChanged));

        private static void OnDeviceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnDeviceNameChanged(e);
        }

        /// <summary>
        /// The name is captured on the UI thread and assigned on the player's dispatcher. Unlike
        /// the renderer settings, this is forwarded on every change with no HasInitialized check.
        /// </summary>
        protected virtual void OnDeviceNameChanged(DependencyPropertyChangedEventArgs e)
        {
            var devname = DeviceName;
            MediaArchivePlayer.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.DeviceName = devname;
            }));
        }

        /// <summary>
        /// Место, где экспортируеются нотиф треки
        /// </summary>
        public string ExportPath
        {
            get { return (string)GetValue(ExportPathProperty); }
            set { SetValue(ExportPathProperty, value); }
        }

        public static readonly DependencyProperty ExportPathProperty =
            DependencyProperty.Register("ExportPath", typeof(string), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(@"", OnExportPathChanged));

        private static void OnExportPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnExportPathChanged(e);
        }

        /// <summary>
        /// Forwarded to the player the same way as DeviceName: the value is captured first and then
        /// queued to the player's dispatcher.
        /// </summary>
        protected virtual void OnExportPathChanged(DependencyPropertyChangedEventArgs e)
        {
            var exportPath = ExportPath;
            MediaArchivePlayer.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.ExportPath = exportPath;
            }));
        }

        public VideoRendererType VideoRenderer
        {
            get { return (VideoRendererType)GetValue(VideoRendererProperty); }
            set { SetValue(VideoRendererProperty, value); }
        }

        /// <summary>
        /// Defaults to VideoMixingRenderer9. The value reaches the player from EndInit, from this
        /// property's change callback once initialized, and again with every FilterParam push.
        /// </summary>
        public static readonly DependencyProperty VideoRendererProperty =
            DependencyProperty.Register("VideoRenderer", typeof(VideoRendererType), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(VideoRendererType.VideoMixingRenderer9, OnVideoRendererChanged));

        private static void OnVideoRendererChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnVideoRendererChanged(e);
        }

        protected virtual void OnVideoRendererChanged(DependencyPropertyChangedEventArgs e)
        {
            // If the control is not initialized then the VideoRenderer 
            // is going to be set once EndInit is called for this control instance.
            if (HasInitialized)
            {
               PlayerSetVideoRenderer();
            }
        }

        /// <summary>
        /// The value is read on the UI thread because dependency properties belong to it. It is
        /// then applied on the player's dispatcher, where the player object is used.
        /// </summary>
        private void PlayerSetVideoRenderer()  
        {
            var vr = VideoRenderer;
            MediaArchivePlayer.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.VideoRenderer = vr;
            }));
        }
        
        /// <summary>
        /// Имя устройства вывода звука
        /// </summary>
        public string AudioRenderer
        {
            get { return (string)GetValue(AudioRendererProperty); }
            set { SetValue(AudioRendererProperty, value); }
        }

        /// <summary>
        /// Defaults to a DirectSound device name. It is pushed in EndInit and on later changes once
        /// the control is initialized.
        /// </summary>
        public static readonly DependencyProperty AudioRendererProperty =
            DependencyProperty.Register("AudioRenderer", typeof(string), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(
                    "Default DirectSound Device", OnAudioRendererChanged));

        private static void OnAudioRendererChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnAudioRendererChanged(e);
        }

        protected virtual void OnAudioRendererChanged(DependencyPropertyChangedEventArgs e)
        {
            if (HasInitialized)
            {
                PlayerSetAudioRenderer();
            }
        }

        /// <summary>
        /// Uses the same capture-then-queue pattern as PlayerSetVideoRenderer, but targets the
        /// player's AudioRenderer.
        /// </summary>
        private void PlayerSetAudioRenderer()
        {
            string audioDevice = AudioRenderer;
            MediaArchivePlayer.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.AudioRenderer = audioDevice;
            }));
        }

        /// <summary>
        /// Gets a boolean value indicating whether or not the VideoFile has an associated
        /// audio stream;
        /// </summary>
        public bool HasAudio
        {
            get { return (bool)GetValue(HasAudioProperty); }
        }

        private static readonly DependencyPropertyKey HasAudioPropertyKey =
            DependencyProperty.RegisterReadOnly("HasAudio", typeof(bool), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Gets a boolean value indicating whether or not the VideoFile has an associated
        /// audio stream;
        /// </summary>
        public static readonly DependencyProperty HasAudioProperty = HasAudioPropertyKey.DependencyProperty;
        /// <summary>
        /// Only this class can set HasAudio, through the private key. OnMediaPlayerOpened does this
        /// with the player's value.
        /// </summary>
        protected void SetHasAudio(bool value)
        {
            SetValue(HasAudioPropertyKey, value);
        }

        /// <summary>
        /// The dependency property backing store for the Filter property.
        /// </summary>
        public TArchiveViewParam FilterParam
        {
            get { return (TArchiveViewParam)GetValue(FilterParamProperty); }
            set { SetValue(FilterParamProperty, value); }
        }

        public static readonly DependencyProperty FilterParamProperty =
            DependencyProperty.Register("FilterParam", typeof(TArchiveViewParam), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(OnFilterParamChanged));

        private static void OnFilterParamChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnFilterParamChanged(e);
        }

        /// <summary>
        /// Forwarding waits until initialization, the same as the renderer properties.
        /// </summary>
        protected void OnFilterParamChanged(DependencyPropertyChangedEventArgs e)
        {
            // If the control is not initialized then the VideoRenderer 
            // is going to be set once EndInit is called for this control instance.
            if (HasInitialized)
            {
                PlayerSetFilterParam();
            }
        }

        /// <summary>
        /// Sends VideoRenderer again inside the same queued action, just before FilterParam. The
        /// player therefore always receives the renderer first and then the filter parameters, both
        /// taken as they were at the moment of the change.
        /// </summary>
        private void PlayerSetFilterParam()
        {
            var filterParam = FilterParam;
            var rendererType = VideoRenderer;
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.VideoRenderer = rendererType;
                MediaArchivePlayer.FilterParam = filterParam;
            }));
        }

        /// <summary>
        /// Можно ли использовать плеер для синхронных команд play(DWORD)
        /// </summary>
        public bool IsPlayEnabled
        {
            get { return (bool)GetValue(IsPlayEnabledProperty); }
            set { SetValue(IsPlayEnabledProperty, value); }
        }

        /// <summary>
        /// There is no change callback, so a value set from outside is not pushed to the player.
        /// The next IsPlayEnabledChanged from the player overwrites it.
        /// </summary>
        public static readonly DependencyProperty IsPlayEnabledProperty =
            DependencyProperty.Register("IsPlayEnabled", typeof(bool), typeof(MediaArchivePlayerElement));

        /// <summary>
        /// Reads the player's flag on the raising thread and mirrors it into IsPlayEnabled on the
        /// UI thread.
        /// </summary>
        protected void OnIsPlayEnabledChangedPrivate(object sender, EventArgs e)
        {
            var isplayenabled = MediaArchivePlayer.IsPlayEnabled;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                IsPlayEnabled = isplayenabled;
            }));
        }

        /// <summary>
        /// Частота кадров камеры
        /// </summary>
        public double CameraFps
        {
            get { return (double)GetValue(CameraFpsProperty); }
            set { SetValue(CameraFpsProperty, value); }
        }

        public static readonly DependencyProperty CameraFpsProperty =
            DependencyProperty.Register("CameraFps", typeof(double), typeof(MediaArchivePlayerElement));

        /// <summary>
        /// CameraFps mirrors the player's value one way, from player to UI, using the same
        /// read-then-queue pattern.
        /// </summary>
        protected void OnFpsChangedPrivate(object sender, EventArgs e)
        {
            var fps = MediaArchivePlayer.CameraFps;
            Dispatcher.BeginInvoke(new Action(() => { CameraFps = fps; }));
        }

        /// <summary>
        /// Имя для окна
        /// </summary>
        public string ExportFilenameKostil { get; set; }

        /// <summary>
        /// Файл конечного показа
        /// </summary>
        public string ExportFilename
        {
            get { return (string)GetValue(ExportFilenameProperty); }
            set { SetValue(ExportFilenameProperty, value); }
        }

        public static readonly DependencyProperty ExportFilenameProperty =
            DependencyProperty.Register("ExportFilename", typeof(string), typeof(MediaArchivePlayerElement));

        /// <summary>
        /// The player's file name is copied into both the ExportFilename dependency property and
        /// the plain ExportFilenameKostil property, in one queued action.
        /// </summary>
        protected void OnExportFilenameChangedPrivate(object sender, EventArgs e)
        {
            var exportFilename = MediaArchivePlayer.ExportFilename;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ExportFilename = exportFilename;
                ExportFilenameKostil = exportFilename;
            }));
        }

        /// <summary>
        /// Медиа-инфа по показу
        /// </summary>
        public TFilterMediaInfoVM MediaInfoVM
        {
            get { return (TFilterMediaInfoVM)GetValue(MediaInfoVMProperty); }
            set { SetValue(MediaInfoVMProperty, value); }
        }

        public static readonly DependencyProperty MediaInfoVMProperty =
            DependencyProperty.Register("MediaInfoVM", typeof(TFilterMediaInfoVM), typeof(MediaArchivePlayerElement));

        /// <summary>
        /// Every notification wraps the player's MediaInfo in a new TFilterMediaInfoVM. The routed
        /// event is raised after the assignment, in the same action, so MediaInfoChanged handlers
        /// see the new view model.
        /// </summary>
        protected void OnMediaInfoChangedPrivate(object sender, EventArgs e)
        {
            var mediaInfo = MediaArchivePlayer.MediaInfo;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaInfoVM = new TFilterMediaInfoVM(mediaInfo);
                RaiseEvent(new RoutedEventArgs(MediaInfoChangedEvent));
            }));
        }

        public double DownloadSpeed
        {
            get { return (double)GetValue(DownloadSpeedProperty); }
            set { SetValue(DownloadSpeedProperty, value); }
        }

        public static readonly DependencyProperty DownloadSpeedProperty =
            DependencyProperty.Register("DownloadSpeed", typeof(double), typeof(MediaArchivePlayerElement));

        /// <summary>
        /// DownloadSpeed mirrors the player's value one way, with no callback back to the player.
        /// </summary>
        protected void OnDownloadSpeedChangedPrivate(object sender, EventArgs e)
        {
            var speed = MediaArchivePlayer.DownloadSpeed;
            Dispatcher.BeginInvoke(new Action(() => { DownloadSpeed = speed; }));
        }

        /// <summary>
        /// The list constructor copies MotionPacked on the raising thread. DrawMotion therefore
        /// works on a snapshot that later player updates cannot change, and _lastMotionPacked never
        /// aliases the player's list.
        /// </summary>
        protected void OnMotionPackedChangedPrivate(object sender, EventArgs e)
        {
            List<byte> motionPacked = new List<byte>(MediaArchivePlayer.MotionPacked);
            Dispatcher.BeginInvoke(new Action(() => { DrawMotion(motionPacked); }));
        }

        /// <summary>
        /// Queued to the player's dispatcher with no initialization check, so it runs whenever that
        /// dispatcher processes it.
        /// </summary>
        public void SetIsNeedRebuild(bool value)
        {
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.SetIsNeedRebuild(value);
            }));
        }

        /// <summary>
        /// Sets the player's SetNumRecord member, which is separate from CurrentNumRecord. This
        /// call therefore does not go through the CurrentNumRecord ignore-flag logic.
        /// </summary>
        public void PlayerSetNumRecord(long numRecord)
        {
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.SetNumRecord = numRecord;
            }));
        }

        /// <summary>
        /// Set just before a player-originated value is written to CurrentNumRecord. The next
        /// change callback consumes it instead of sending the value back to the player.
        /// </summary>
        private bool m_ignoreCurrentNumRecordPropertyChangedCallback;

        /// <summary>
        /// CurrentPosition
        /// </summary>
        public long CurrentNumRecord
        {
            get { return (long)GetValue(CurrentNumRecordProperty); }
            set { SetValue(CurrentNumRecordProperty, value); }
        }

        public static readonly DependencyProperty CurrentNumRecordProperty =
            DependencyProperty.Register("CurrentNumRecord", typeof(long), typeof(MediaArchivePlayerElement),
                    new FrameworkPropertyMetadata(0L, OnCurrentNumRecordChanged));

        private static void OnCurrentNumRecordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnCurrentNumRecordChanged(e);
        }

        /// <summary>
        /// Trace: the player reports 500 while the property holds 480. The flag becomes true, the
        /// assignment fires this callback, and the callback clears the flag and returns. A value of
        /// 600 set by a binding arrives with the flag false and is forwarded through
        /// PlayerSetCurrentNumRecord.
        /// </summary>
        protected virtual void OnCurrentNumRecordChanged(DependencyPropertyChangedEventArgs e)
        {
            // чтобы PlayerSetCurrentNumRecord не вызывалась из OnCurrentNumRecordChanged т.к. устанавливается слайдером прокрутки видоса
            if (m_ignoreCurrentNumRecordPropertyChangedCallback)
            {
                m_ignoreCurrentNumRecordPropertyChangedCallback = false;
                return;
            }
            PlayerSetCurrentNumRecord();
        }

        /// <summary>
        /// Subscribed to the player's CurrentNumRecordChanged in InitializeMediaPlayer; it passes
        /// straight to the overridable parameterless overload.
        /// </summary>
        private void OnCurrentNumRecordChangedPrivate(object sender, EventArgs e)
        {
            OnCurrentNumRecordChanged();
        }

        /// <summary>
        /// The position is read from the player on the raising thread, then applied on the UI
        /// thread through SetCurrentNumRecordInternal, so the ignore flag and the assignment happen
        /// together.
        /// </summary>
        protected virtual void OnCurrentNumRecordChanged()
        {
            var position = MediaArchivePlayer.CurrentNumRecord;
            Dispatcher.BeginInvoke(new Action(() => { SetCurrentNumRecordInternal(position); }));
        }

        /// <summary>
        /// The flag is set only when the value will actually change. A dependency property callback
        /// fires only on a real change, so a flag set for an equal value would stay pending and
        /// swallow the next user-made change.
        /// </summary>
        protected void SetCurrentNumRecordInternal(long value)
        {
            m_ignoreCurrentNumRecordPropertyChangedCallback = CurrentNumRecord != value;
            CurrentNumRecord = value;
        }

        /// <summary>
        /// Captures the position on the UI thread. It queues nothing once the player's dispatcher
        /// has shut down or is shutting down.
        /// </summary>
        private void PlayerSetCurrentNumRecord()
        {
            var position = CurrentNumRecord;
            if (MediaPlayerBase.Dispatcher.Shutdown || MediaPlayerBase.Dispatcher.ShuttingDown) return;
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Адрес в видосе устанавливается объектом MediaArchivePlayer
                MediaArchivePlayer.CurrentNumRecord = position;
            }));
        }

        /// <summary>
        /// The number of frames (from the current position onwards, until the biggest position of the media)
        /// to play before pausing it. This Dependency Property requires the IMediaPosition interface to be 
        /// available in the media filters. No AV will work (atm) with manual media pause...
        /// </summary>
        public int CurrentFrameToPlay
        {
            get { return (int)GetValue(CurrentFrameToPlayProperty); }
            set { SetValue(CurrentFrameToPlayProperty, value); }
        }

        /// <summary>
        /// No change callback is registered, so this mirrors the player's remaining frame count one
        /// way. To change it, use SetFrameToPlay.
        /// </summary>
        public static readonly DependencyProperty CurrentFrameToPlayProperty =
            DependencyProperty.Register("CurrentFrameToPlay", typeof(int), typeof(MediaArchivePlayerElement));

        /// <summary>
        /// Reads the count from the player on the raising thread and assigns it on the element's
        /// dispatcher.
        /// </summary>
        protected void OnCurrentFrameToPlayChangedPrivate(object sender, EventArgs e)
        {
            var count = MediaArchivePlayer.CurrentFrameToPlay;
            Dispatcher.BeginInvoke(new Action(() => { CurrentFrameToPlay = count; }));
        }

        /// <summary>
        /// Plays the same role for CurrentDateTime that
        /// m_ignoreCurrentNumRecordPropertyChangedCallback plays for CurrentNumRecord.
        /// </summary>
        private bool m_ignoreCurrentDateTimePropertyChangedCallback;

        /// <summary>
        /// CurrentPosition
        /// </summary>
        public DateTime CurrentDateTime
        {
            get { return (DateTime)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }

        /// <summary>
        /// Defaults to DateTime with zero ticks, so the first real time from the player always
        /// counts as a change.
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeProperty =
            DependencyProperty.Register("CurrentDateTime", typeof(DateTime), typeof(MediaArchivePlayerElement),
                    new FrameworkPropertyMetadata(new DateTime(0), OnCurrentDateTimeChanged));

        private static void OnCurrentDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnCurrentDateTimeChanged(e);
        }

        /// <summary>
        /// Follows the same one-shot ignore logic as OnCurrentNumRecordChanged. Only changes that
        /// did not come from the player reach PlayerSetCurrentDateTime.
        /// </summary>
        protected virtual void OnCurrentDateTimeChanged(DependencyPropertyChangedEventArgs e)
        {
            // чтобы PlayerSetCurrentDateTime не вызывалась из OnCurrentDateTimeChanged т.к. устанавливается слайдером прокрутки видоса
            if (m_ignoreCurrentDateTimePropertyChangedCallback)
            {
                m_ignoreCurrentDateTimePropertyChangedCallback = false;
                return;
            }
            PlayerSetCurrentDateTime();
        }

        private void OnCurrentDateTimeChangedPrivate(object sender, EventArgs e)
        {
            OnCurrentDateTimeChanged();
        }

        /// <summary>
        /// Reads the player's time on the raising thread and applies it on the UI thread through
        /// SetCurrentDateTimeInternal.
        /// </summary>
        protected virtual void OnCurrentDateTimeChanged()
        {
            var position = MediaArchivePlayer.CurrentDateTime;
            Dispatcher.BeginInvoke(new Action(() => { SetCurrentDateTimeInternal(position); }));
        }

        /// <summary>
        /// As with the record number, the flag is raised only when the assignment will really
        /// change the value and therefore trigger the callback that clears it.
        /// </summary>
        protected void SetCurrentDateTimeInternal(DateTime value)
        {
            m_ignoreCurrentDateTimePropertyChangedCallback = CurrentDateTime != value;
            CurrentDateTime = value;
        }

        /// <summary>
        /// Forwards the UI-side time to the player's dispatcher, and skips this once that
        /// dispatcher is shutting down or has shut down.
        /// </summary>
        private void PlayerSetCurrentDateTime()
        {
            var position = CurrentDateTime;
            if (MediaPlayerBase.Dispatcher.Shutdown || MediaPlayerBase.Dispatcher.ShuttingDown) return;
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.CurrentDateTime = position;
            }));
        }

        /// <summary>
        /// Перемещение на позицию
        /// </summary>
        /// <param name="playdate"></param>
        public void PlayerSetPlayDateTime(DateTime playdate)
        {
            // Queued to the player's dispatcher without checking initialization or dispatcher
            // shutdown.
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.SetPlayTimeOnGraph(playdate);
            }));
        }

        /// <summary>
        /// Переход на количество кадров (для обработки событий потяния за ползунок)
        /// </summary>
        /// <param name="count"></param>
        public void SetFrameToPlay(int count)
        {
            // Before initialization the request is dropped, not deferred; nothing stores the count
            // for later.
            if (HasInitialized)
            {
                MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MediaArchivePlayer.SetFrameToPlay(count);
                }));
            }
        }

        /// <summary>
        /// Установка перемещения по воспроизведению в "перемотку" или "без отката" - видоса
        /// </summary>
        /// <param name="mode"></param>
        public void SetRewindMode(Boolean mode)
        {
            // Makes sure the player thread exists, using the element's default apartment state,
            // before queuing the mode change on its dispatcher.
            MediaPlayerBase.EnsureThread(DefaultApartmentState);
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.SetRewindMode(mode);
            }));
        }


        public void ClearBuffer()
        {
            // The buffer clear runs on the player's dispatcher, and this method returns before it
            // happens.
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.ClearBuffer();
            }));
        }
        
        /// <summary>
        /// The Playing speed
        /// </summary>
        public double Rate
        {
            get { return (double)GetValue(RateProperty); }
            set { SetValue(RateProperty, value); }
        }

        /// <summary>
        /// Defaults to 1.0. NextFrame and PreviousFrame use the sign as the step direction and keep
        /// the magnitude.
        /// </summary>
        public static readonly DependencyProperty RateProperty =
            DependencyProperty.Register("Rate", typeof(double), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(1.0, OnRateChanged));

        private static void OnRateChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnRateChanged(e);
        }

        /// <summary>
        /// The rate is captured before the initialization check. Changes made before the control is
        /// initialized are not forwarded by this callback.
        /// </summary>
        protected void OnRateChanged(DependencyPropertyChangedEventArgs e)
        {
            var rate = Rate;
            // If the control is not initialized then the VideoRenderer 
            // is going to be set once EndInit is called for this control instance.
            if (HasInitialized)
            {
                MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MediaArchivePlayer.Rate = rate;
                }));
            }
        }

        /// <summary>
        /// Loopmode play continuously
        /// </summary>
        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }

        public static readonly DependencyProperty LoopProperty =
            DependencyProperty.Register("Loop", typeof(bool), typeof(MediaArchivePlayerElement),
                new FrameworkPropertyMetadata(false, OnLoopChanged));

        private static void OnLoopChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((MediaArchivePlayerElement)d).OnLoopChanged(e);
        }

        protected virtual void OnLoopChanged(DependencyPropertyChangedEventArgs e)
        {
            // If the control is not initialized then the VideoRenderer 
            // is going to be set once EndInit is called for this control instance.
            if (HasInitialized)
            {
                PlayerSetLoop();
            }
        }

        /// <summary>
        /// Captures Loop on the UI thread and assigns it on the player's dispatcher. EndInit calls
        /// it, and so does the change callback after initialization.
        /// </summary>
        private void PlayerSetLoop()
        {
            var loop = Loop;
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.Loop = loop;
            }));
        }

        #endregion

        /// <summary>
        /// Pushes the renderer and loop values collected during initialization before base.EndInit
        /// runs. Their change callbacks skipped forwarding while HasInitialized was false.
        /// </summary>
        public override void EndInit()
        {
            PlayerSetVideoRenderer();
            PlayerSetAudioRenderer();
            PlayerSetLoop();
            base.EndInit();
        }

        /// <summary>
        /// Начать показ - контролируем показ нотифа
        /// </summary>
        public override void Play()
        {
            // Turns on plate drawing, because DrawPlate returns early while this flag is false.
            _isPlayingTest = true;
            EnsurePlayerThread();
            // Blocks the calling thread for 20 ms after ensuring the player thread, and before the
            // player's frame-step mode is changed.
            Thread.Sleep(20);
            // Clears the frame-step mode that NextFrame and PreviousFrame set, so the base Play
            // call plays continuously again.
            MediaArchivePlayer.NextPrevFrameMode = false;
            base.Play();
        }

        /// <summary>
        /// Закрытие плеера с нотифом
        /// </summary>
        public override void Close()
        {
            // The flag is cleared first so that plate notifications arriving during closing draw
            // nothing. The markers already on the canvas are then removed by the queued
            // ClearPlate.
            _isPlayingTest = false;
            base.Close();
            ClearPlate();
        }

        /// <summary>
        /// Следующий кадр видео для нотифов
        /// </summary>
        public void NextFrame()
        {
            // Forces a forward direction while keeping the magnitude; for example, a Rate of -2
            // becomes 2. When initialized, the Rate callback queues the new rate on the player's
            // dispatcher before the step action below, so the step uses it.
            Rate = Math.Abs(Rate);
            MediaPlayerBase.EnsureThread(DefaultApartmentState);
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                // On the player thread this turns on step mode, limits playback to one frame, then
                // plays and pauses. Afterwards IsPlaying is set to false back on the UI thread, so
                // the element reads as paused after the step.
                MediaArchivePlayer.NextPrevFrameMode = true;
                MediaArchivePlayer.SetFrameToPlay(1);
                MediaPlayerBase.Play();
                MediaPlayerBase.Pause();
                Dispatcher.BeginInvoke(
                    new Action(() => { SetIsPlaying(false); }));
            }));
        }

        /// <summary>
        /// Предыдущий кадр видео для нотифов
        /// </summary>
        public void PreviousFrame()
        {
            // Forces a backward direction while keeping the magnitude; for example, a Rate of 1.5
            // becomes -1.5. The step itself then matches NextFrame.
            Rate = Math.Abs(Rate) * (-1);
            MediaPlayerBase.EnsureThread(DefaultApartmentState);
            MediaPlayerBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                MediaArchivePlayer.NextPrevFrameMode = true;
                MediaArchivePlayer.SetFrameToPlay(1);
                MediaPlayerBase.Play();
                MediaPlayerBase.Pause();
                Dispatcher.BeginInvoke(
                    new Action(() => { SetIsPlaying(false); }));
            }));
        }

        /// <summary>
        /// Makes sure the player thread exists before the base pause is issued.
        /// </summary>
        public override void Pause()
        {
            EnsurePlayerThread();
            base.Pause();
        }

        #region Implementation

        /// <summary>
        /// Supplies the player type for the base element. The MediaArchivePlayer property casts
        /// MediaPlayerBase to this type, and every forwarding method depends on it.
        /// </summary>
        protected override MediaPlayerBase OnRequestMediaPlayer()
        {
            return new MediaArchivePlayer();
        }

        /// <summary>
        /// The audio flag and audio error text are read on the player's side before queuing. On the
        /// UI thread the motion overlay is reset. The error text is written only when it is
        /// non-empty, so a message set earlier stays when the new one is empty.
        /// </summary>
        protected override void OnMediaPlayerOpened()
        {
            base.OnMediaPlayerOpened();
            var hasAudio = MediaArchivePlayer.HasAudio;
            var audioErrorMess = MediaArchivePlayer.AudioErrorMessage;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ClearMotion();
                SetHasAudio(hasAudio);
                if (!string.IsNullOrEmpty(audioErrorMess))
                {
                    SetAudioErrorMessage(audioErrorMess);
                }
            }));
        }

        /// <summary>
        /// After base handling, Stop is queued on the element's dispatcher so the element's own
        /// state changes on the UI thread.
        /// </summary>
        protected override void OnMediaPlayerClosed()
        {
            base.OnMediaPlayerClosed();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Stop();
            }));
        }

        /// <summary>
        /// End of media is handled the same way as closing: Stop is queued on the UI thread after
        /// base handling.
        /// </summary>
        protected override void OnMediaPlayerEnded()
        {
            base.OnMediaPlayerEnded();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Stop();
            }));
        }

        /// <summary>
        /// Playback failure also ends in a queued Stop once the base has processed the failure
        /// arguments.
        /// </summary>
        protected override void OnMediaPlayerFailed(MediaFailedEventArgs e)
        {
            base.OnMediaPlayerFailed(e);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Stop();
            }));
        }


        #endregion

        /// <summary>
        /// Флаг "Показывается распознавание"
        /// </summary>
        protected volatile bool _isPlayingTest;
    }
}

/*
 * Draws a three-level timeline for archived video records and drives playback from it. The total
 * timeline bins every record of IntRecordList into pixel columns across FromDateTime..ToDateTime.
 * The medium timeline draws the records inside a movable window of MediumRange length centred on
 * IntViewDateTime. The accurate slider spans only CurrentPlayRecord, in milliseconds.
 * Dependency-property callbacks chain the updates: a new IntRecordList runs InitTimeLineControl,
 * PlayDateTime moves the play markers and, when syncing, sets IntViewDateTime, which recomputes
 * the medium window and redraws it with its scale; mouse drags, wheel zoom and buttons turn pixels
 * into times and forward commands through the DataContext's ArchiveViewerVM.ArchiveVMobj, while
 * TotalTimelineGrid.Height doubles as shared state where zero means the range fits within an hour
 * and every total-timeline method returns early.
 */
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PrideTo.IPRecord.IPRThrift;

namespace PrideTo.IPRecord.Main.Controls.Archive
{
    /// <summary>
    /// Логика взаимодействия для VITKTimelineControl.xaml
    /// </summary>
    public partial class VITKTimelineControl : UserControl
    {

        #region Поля
        /// <summary>
        /// Pixel distance from the press point beyond which a medium-timeline press counts as a
        /// drag rather than a click; with a value of 1, moving 2 px away already turns a click into
        /// a drag.
        /// </summary>
        private const double const_min_medium_movedx = 1;

        private Random _rand = new Random();


        /// <summary>
        /// Default pens for the record categories and the timeline background;
        /// LoadColorsFromResources may replace three of them, while _rBrushNotActive and
        /// _backgroundBrush keep these values in the code shown.
        /// </summary>
        private Brush _rBrushNotActive = Brushes.DarkGray;
        private Brush _rBushSchedule = Brushes.Orange;
        private Brush _rBrushConstantRecord = Brushes.DarkGreen;
        private Brush _rBushMDetector = Brushes.Red;
        private Brush _backgroundBrush = Brushes.LightGray;


        /// <summary>
        /// Designed height of TotalTimelineGrid, captured in the constructor so the grid can be
        /// collapsed to 0 for short ranges and restored later by InitTimeLineControl.
        /// </summary>
        double TotalTimelineGridHeight;
        private DateTime _fromDateTime;
        private DateTime _toDateTime;
        /// <summary>
        /// Upper bound for MediumRange during zoom, written only by CalcMaxMeduimRange; until that
        /// runs it holds the default zero TimeSpan.
        /// </summary>
        protected TimeSpan calc_maxmediumRange;
        /// <summary>
        /// Lower bound for MediumRange during zoom; ZoomMedumRange applies it after the upper
        /// bound, so it prevails when the two conflict.
        /// </summary>
        protected TimeSpan const_minmediumRange = new TimeSpan(0, 0, 5, 0); //максимальное разрешение средней шкалы 5 минут

        /// <summary>
        /// Start and end of the window currently drawn on the medium timeline; RenderMediumTimeline
        /// writes them, and click mapping, the medium play marker and the medium scale all read
        /// them, so they must be set before those run.
        /// </summary>
        protected DateTime _medFromDateTime;
        protected DateTime _medToDateTime;

        /// <summary>
        /// Press point and click flag used to tell a click from a drag on the medium timeline; the
        /// move handler clears the flag once the pointer strays more than const_min_medium_movedx
        /// from the press point.
        /// </summary>
        protected Point _lastMediumClick;
        protected bool _isMediumClick;

        /// <summary>
        /// Last pointer position during a medium drag, used to get the per-move delta;
        /// _pauseMediumTimelineMove stops PlayDateTime changes from moving the view window while
        /// either timeline is pressed.
        /// </summary>
        protected Point _lastMediumMove;
        protected bool _pauseMediumTimelineMove;

        /// <summary>
        /// Set while the accurate slider is pressed, so playback updates neither overwrite the
        /// slider value nor move the view window.
        /// </summary>
        private bool _pauseAccuratePlaySliderMove;
        #endregion Поля

        #region Инициализация
        //---------------------------------------------------------------------------------- Конструктор
        public VITKTimelineControl()
        {
            InitializeComponent();
            // Both sliders start hidden; InitTimeLineControl shows them once records are present.
            MediumPlaySlider.Visibility = Visibility.Hidden;

            // The XAML height is saved before collapsing the grid to 0, since the collapsed height
            // is later used as the short-range flag.
            TotalTimelineGridHeight = TotalTimelineGrid.Height;
            TotalTimelineGrid.Height = 0;

            AccuratePlaySlider.Visibility = Visibility.Hidden;

            // Runs after InitializeComponent, so the brushes are ready before any render call.
            LoadColorsFromResources();
        }

        //---------------------------------------------------------------------------------- LoadColorsFromResources

        protected void LoadColorsFromResources()
        {
            try
            {
                // Colours come from a resource dictionary in another assembly via a pack URI; the
                // ResourceDictionary indexer yields null for a missing key, so each brush keeps
                // its default unless its key is present.
                var styleSource = new ResourceDictionary { Source = new Uri("pack://application:,,,/PrideTo.IPRecord.Controls;component/Styles/ColorsStyle.xaml", UriKind.RelativeOrAbsolute) };
                // The key RecordBrushAlways feeds _rBushSchedule, the pen used for scheduler
                // records.
                var t = (Brush)styleSource["RecordBrushAlways"];
                if (t != null) _rBushSchedule = t;
                t = (Brush)styleSource["RecordBrushConstantRecord"];
                if (t != null) _rBrushConstantRecord = t;
                t = (Brush)styleSource["RecordBrushMDetector"];
                if (t != null) _rBushMDetector = t;
            }
            catch (Exception ex)
            {
                // Any failure, such as the dictionary not loading, is only logged, and all default
                // brushes stay in use.
                Log.Info(ex.Message);
            }
        }
        #endregion Инициализация

        #region Публичные Свойства

        //-----------------------------------------
        /// <summary>
        /// Текущая запись на которой находится воспроизведение 
        /// </summary>
        public IPR_ArchiveRecordTimelineVM CurrentPlayRecord
        {
            get { return (IPR_ArchiveRecordTimelineVM)GetValue(CurrentPlayRecordProperty); }
            set { SetValue(CurrentPlayRecordProperty, value); }
        }

        /// <summary>
        /// The record under playback; its bounds define the accurate slider's range and its
        /// NumRecord is sent with accurate-slider seeks.
        /// </summary>
        public static readonly DependencyProperty CurrentPlayRecordProperty =
            DependencyProperty.Register("CurrentPlayRecord", typeof(IPR_ArchiveRecordTimelineVM), typeof(VITKTimelineControl),
                                        new FrameworkPropertyMetadata(null,
                                            new PropertyChangedCallback(OnCurrentPlayRecordChanged)));

        /// <summary>
        /// Static callbacks forward to the instance, so subclasses can override the virtual
        /// handlers; the same pattern is used for every dependency property here.
        /// </summary>
        private static void OnCurrentPlayRecordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VITKTimelineControl).OnCurrentPlayRecordChanged(e);
        }

        protected virtual void OnCurrentPlayRecordChanged(DependencyPropertyChangedEventArgs e)
        {
            // The previous record is marked as no longer playing before the new one is marked, so
            // the flag moves with the selection.
            if (e.OldValue is IPR_ArchiveRecordTimelineVM)
                ((IPR_ArchiveRecordTimelineVM)e.OldValue).IsCurPlaying = false;

            // A null record clears the accurate scale ticks and leaves the slider range as it was.
            if (CurrentPlayRecord == null)
            {
                AccurateScaleItems.ItemsSource = null;
                return;
            }
            CurrentPlayRecord.IsCurPlaying = true;
            // The slider works in milliseconds: tick bounds are divided by TicksPerMillisecond
            // (10,000), so a record from tick 6,000,000,000 to 12,000,000,000 gives
            // 600,000..1,200,000, ten minutes; the scale is rebuilt only when these bounds change.
            if (AccuratePlaySlider.Minimum != CurrentPlayRecord.AbsoluteStart / TimeSpan.TicksPerMillisecond
                ||
                AccuratePlaySlider.Maximum != CurrentPlayRecord.AbsoluteStop / TimeSpan.TicksPerMillisecond)
            {
                AccuratePlaySlider.Minimum = CurrentPlayRecord.AbsoluteStart / TimeSpan.TicksPerMillisecond;
                AccuratePlaySlider.Maximum = CurrentPlayRecord.AbsoluteStop / TimeSpan.TicksPerMillisecond;
                RenderAccurateScale();
            }
        }

        //-----------------------------------------
        public ReadOnlyCollection<IPR_ArchiveRecordTimelineVM> IntRecordList
        {
            get { return (ReadOnlyCollection<IPR_ArchiveRecordTimelineVM>)GetValue(IntRecordListProperty); }
            set { SetValue(IntRecordListProperty, value); }
        }

        //Зависимое свойство
        public static readonly DependencyProperty IntRecordListProperty =
            DependencyProperty.Register("IntRecordList", typeof(ReadOnlyCollection<IPR_ArchiveRecordTimelineVM>), typeof(VITKTimelineControl),
                                        new FrameworkPropertyMetadata(null,
                                            new PropertyChangedCallback(OnIntRecordListChanged)));

        private static void OnIntRecordListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VITKTimelineControl).OnIntRecordListChanged(e);
        }

        protected virtual void OnIntRecordListChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any new record list resets the whole control.
            InitTimeLineControl();
        }

        /// <summary>
        /// обнволяет таймлайн - нужно использовать при добавлении шкалы
        /// </summary>
        public void InitTimeLineControl()
        {
            // Does nothing until DataContext is set; from then on it is expected to be an
            // ArchiveViewerVM, whose FromTime and ToTime become the total range.
            if (DataContext == null)
                return;

            // Setting both medium bounds to one instant makes RenderMediumTimeline's
            // unchanged-window check fail for any real window, forcing a redraw, and makes
            // RenderMediumPlaySlider return early until a window is drawn.
            _medToDateTime = _medFromDateTime = DateTime.Now;
            FromDateTime = (DataContext as ArchiveViewerVM).FromTime;
            ToDateTime = (DataContext as ArchiveViewerVM).ToTime;

            // With no records, all timelines and sliders are hidden and the playback element is
            // closed.
            if (IntRecordList == null || IntRecordList.Count == 0)
            {
                TotalTimelineGrid.Height = 0;
                MediumTimeline.Fill = null;
                MediumPlaySlider.Visibility = Visibility.Hidden;
                AccuratePlaySlider.Visibility = Visibility.Hidden;
                CloseElement();
                return;
            }
            AccuratePlaySlider.Visibility = Visibility.Visible;

            // Ranges of one hour or less skip the total timeline: its grid is collapsed to 0,
            // which makes every total-timeline method return early, and the medium timeline shows
            // the whole range; 10:00 to 10:45 gives a 45-minute MediumRange drawn directly.
            if ((ToDateTime.Ticks - FromDateTime.Ticks) <= TimeSpan.TicksPerHour)
            {
                TotalTimelineGrid.Height = 0;
                MediumRange = new TimeSpan(ToDateTime.Ticks - FromDateTime.Ticks);
                RenderMediumTimeline(MediumTimeline, FromDateTime, ToDateTime);
                RenderMediumTimelineScale();

            }
            else
            {
                // Longer ranges show the total timeline and cap zooming at the smaller of 7 days
                // and the whole range.
                TotalTimelineGrid.Height = TotalTimelineGridHeight;
                CalcMaxMeduimRange();
            }

            // These run in both branches; RenderTotalTimeline returns at once when the grid is
            // collapsed.
            RenderTotalTimeline(TotalTimeline);
            RenderTotalTimelineScale();

            // Calling the handlers directly with empty args re-applies the current MediumRange and
            // PlayNumRecord against the new list.
            OnMediumRangeChanged(new DependencyPropertyChangedEventArgs());
            OnPlayNumRecordChanged(new DependencyPropertyChangedEventArgs());


        }

        /// <summary>
        /// Start of the first record in list order, or FromDateTime for an empty list.
        /// </summary>
        private DateTime GetFirstDateTime(ReadOnlyCollection<IPR_ArchiveRecordTimelineVM> list)
        {
            if (list.Count == 0)
                return FromDateTime;

            return new DateTime(list.First().AbsoluteStart);
        }

        /// <summary>
        /// Converts a time range into a pixel width on the total timeline viewbox, capped at the
        /// full width; with 7 days across 700 px, a 1-day range gives 100 px and a 10-day range is
        /// capped at 700 px.
        /// </summary>
        protected double GetTotalPosViewLineWidth(TimeSpan range)
        {
            var controlwidth = TotalTimelineViewbox.ActualWidth;
            var totalduration = ToDateTime;
            var totalfirstdatetime = FromDateTime;
            long totaltimespan = (totalduration.Ticks - totalfirstdatetime.Ticks);

            var widthoneelement = totaltimespan / controlwidth;

            if (range.Ticks > totaltimespan)
                return totaltimespan / widthoneelement;
            return range.Ticks / widthoneelement;
        }


        /// <summary>
        /// Stores and returns the maximum medium window: 7 days, or the whole total range when that
        /// is shorter, so a 3-day archive caps zoom-out at 3 days.
        /// </summary>
        protected TimeSpan CalcMaxMeduimRange()
        {
            var mindisplayrange = new TimeSpan(7, 0, 0, 0);

            var controlwidth = TotalTimelineViewbox.ActualWidth;
            var totalduration = ToDateTime;
            var totalfirstdatetime = FromDateTime;
            long totaltimespan = (totalduration - totalfirstdatetime).Ticks;

            var widthoneelement = totaltimespan / controlwidth;

            if (mindisplayrange.Ticks > totaltimespan)
                return calc_maxmediumRange = new TimeSpan(totaltimespan);

            return calc_maxmediumRange = mindisplayrange;
        }
        #endregion Публичные свойства

        #region Публичные свойства

        //-----------------------------------------
        public DateTime PlayDateTime
        {
            get { return (DateTime)GetValue(PlayDateTimeProperty); }
            set { SetValue(PlayDateTimeProperty, value); }
        }
        //Зависимое свойство
        public static readonly DependencyProperty PlayDateTimeProperty =
            DependencyProperty.Register("PlayDateTime", typeof(DateTime), typeof(VITKTimelineControl),
                                        new FrameworkPropertyMetadata(DateTime.Now,
                                            new PropertyChangedCallback(OnPlayDateTimeChanged)));

        private static void OnPlayDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VITKTimelineControl).OnPlayDateTimeChanged(e);
        }

        protected virtual void OnPlayDateTimeChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only acts when a record list is present; the sync check below then needs DataContext
            // to be an ArchiveViewerVM.
            if (IntRecordList == null)
                return;
            DateTime dt = PlayDateTime;

            // While the user holds the accurate slider, playback does not overwrite its value; the
            // value is the play time in milliseconds, matching the slider's range.
            if (!_pauseAccuratePlaySliderMove)
                AccuratePlaySlider.Value = dt.Ticks / TimeSpan.TicksPerMillisecond;

            // Both play markers are placed against the windows as they stand, before any view
            // change below.
            RenderMediumPlaySlider(dt);
            RenderTotalPlaySlider(dt);

            // When sync is on and no timeline or accurate-slider press is active, the view follows
            // playback, which re-centres the medium window via OnIntViewDateTimeChanged.
            if (!_pauseMediumTimelineMove && !_pauseAccuratePlaySliderMove && (DataContext as ArchiveViewerVM).IsSyncViewPlay)
            {
                IntViewDateTime = dt;
            }

        }

        //-----------------------------------------
        public long PlayNumRecord
        {
            get { return (long)GetValue(PlayNumRecordProperty); }
            set { SetValue(PlayNumRecordProperty, value); }
        }
        //Зависимое свойство
        public static readonly DependencyProperty PlayNumRecordProperty =
            DependencyProperty.Register("PlayNumRecord", typeof(long), typeof(VITKTimelineControl),
                                        new FrameworkPropertyMetadata(0L,
                                            new PropertyChangedCallback(OnPlayNumRecordChanged)));

        private static void OnPlayNumRecordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VITKTimelineControl).OnPlayNumRecordChanged(e);
        }

        protected virtual void OnPlayNumRecordChanged(DependencyPropertyChangedEventArgs e)
        {
            if (IntRecordList == null)
                return;

            // Finds the record whose NumRecord equals PlayNumRecord; when none matches,
            // CurrentPlayRecord becomes null, which clears the accurate scale.
            long num = PlayNumRecord;
            IPR_ArchiveRecordTimelineVM val = IntRecordList.FirstOrDefault(r => r.NumRecord == num);
            // запустить воспроизведение в CurrentPlayRecord
            // индикатор
            CurrentPlayRecord = val;
        }

        //-----------------------------------------
        public DateTime IntViewDateTime
        {
            get { return (DateTime)GetValue(IntViewDateTimeProperty); }
            set { SetValue(IntViewDateTimeProperty, value); }
        }

        //Зависимое свойство
        public static readonly DependencyProperty IntViewDateTimeProperty =
            DependencyProperty.Register("IntViewDateTime", typeof(DateTime), typeof(VITKTimelineControl),
                                        new FrameworkPropertyMetadata(DateTime.Now,
                                            new PropertyChangedCallback(OnIntViewDateTimeChanged)));

        private static void OnIntViewDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VITKTimelineControl).OnIntViewDateTimeChanged(e);
        }

        protected virtual void OnIntViewDateTimeChanged(DependencyPropertyChangedEventArgs e)
        {

            RenderViewDateTime(IntViewDateTime); //при изменении показываемой даты перерендеривать
        }
        private void RenderViewDateTime(DateTime viewDateTime)
        {
            if (IntRecordList == null)
                return;
            if (IntRecordList.Count < 0)
                return;
            // Re-centres the medium window on the new view time; RenderTotalTimeLineSlider does
            // nothing while the total timeline is collapsed.
            RenderTotalTimeLineSlider(viewDateTime);
        }

        //-----------------------------------------
        public TimeSpan MediumRange
        {
            get { return (TimeSpan)GetValue(MediumRangeProperty); }
            set { SetValue(MediumRangeProperty, value); }
        }
        //Зависимое свойство: вместимость средней шкалы
        public static readonly DependencyProperty MediumRangeProperty =
            DependencyProperty.Register("MediumRange", typeof(TimeSpan), typeof(VITKTimelineControl),
                                        new FrameworkPropertyMetadata(new TimeSpan(0, 1, 0, 0, 0),
                                            new PropertyChangedCallback(OnMediumRangeChanged)));

        private static void OnMediumRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VITKTimelineControl).OnMediumRangeChanged(e);
        }

        protected virtual void OnMediumRangeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (IntRecordList == null)
                return;
            // A zero range is ignored, since it would give a zero-width view marker and an empty
            // window.
            if (MediumRange.Ticks == 0)
                return;

            // Resizes the marker on the total timeline that shows the part covered by the medium
            // window, then re-centres it and redraws the medium timeline for the new length.
            TotalPosViewLine.Width = GetTotalPosViewLineWidth(MediumRange);

            RenderTotalTimeLineSlider(IntViewDateTime);
        }
        #endregion Публичные свойства

        #region Расчет значений

        /// <summary>
        /// Начало общей шкалы.
        /// </summary>
        public DateTime FromDateTime
        {
            get
            {
                return _fromDateTime;
            }

            set
            {
                // The bounds are only stored; nothing is redrawn here, so callers must render
                // afterwards, as InitTimeLineControl does.
                if (_fromDateTime == value) return;
                _fromDateTime = value;

            }
        }


        /// <summary>
        /// Конец общей шкалы.
        /// </summary>
        public DateTime ToDateTime
        {
            get
            {
                return _toDateTime;
            }

            set
            {
                // Same as FromDateTime: storing only, with no redraw.
                if (_toDateTime == value) return;
                _toDateTime = value;

            }
        }


        #endregion

        #region Расчет и установка времени

        //---------------------------------------------------------------------------------- GetDateTimeTotalTimelineClick
        protected DateTime GetDateTimeTotalTimelineClick(Point point)
        {
            // Maps an x position on TotalTimeline to a time linearly using its layout Width; with
            // 10 days over 1,000 px (864 s per pixel), x = 250 lands 2.5 days after FromDateTime,
            // and positions outside the control give times outside the range.
            var controlwidth = TotalTimeline.Width;
            var totalduration = ToDateTime;
            var totalfirstdatetime = FromDateTime;
            var widthoneelement = (totalduration.Ticks - totalfirstdatetime.Ticks) / controlwidth;
            var vDt = new DateTime((long)(totalfirstdatetime.Ticks + widthoneelement * point.X));

            return vDt;
        }

        //---------------------------------------------------------------------------------- GetDateTimeMediumTimelineClick
        protected DateTime GetDateTimeMediumTimelineClick(Point point)
        {
            // The same linear mapping for the medium timeline, over the drawn window
            // _medFromDateTime.._medToDateTime and the rectangle's ActualWidth.
            var controlwidth = MediumTimeline.ActualWidth;
            var totalduration = _medToDateTime.Ticks;
            var totalfirstdatetime = _medFromDateTime.Ticks;
            var widthoneelement = (totalduration - totalfirstdatetime) / controlwidth;
            var vDT = new DateTime((long)(totalfirstdatetime + widthoneelement * point.X));

            return vDT;
        }

        //---------------------------------------------------------------------------------- GetMediumTimelineCenterDateTime
        protected DateTime GetMediumTimelineCenterDateTime()
        {
            // Centre of the medium window taken as its start plus half of MediumRange; this is the
            // time the rewind frame is shown for during drags.
            return new DateTime(_medFromDateTime.Ticks + (MediumRange.Ticks / 2));
        }

        //---------------------------------------------------------------------------------- syncViewDateTimeMediumTimelineMove
        protected void SyncViewDateTimeMediumTimelineMove(double dx)
        {
            // No movement, no change of view.
            if (dx == 0) return;

            var mediumcontrolwidth = MediumTimeline.ActualWidth;
            var mediumtotalduration = _medToDateTime.Ticks;
            var mediumtotalfirstdatetime = _medFromDateTime.Ticks;
            var mediumtotalperiod = mediumtotalduration - mediumtotalfirstdatetime;

            var widthoneelement = mediumtotalperiod / mediumcontrolwidth;
            // dx is the previous x minus the current x, so dragging right by 10 px gives dx = -10;
            // with a 1-hour window over 600 px (6 s per pixel) the new view centre is 60 s
            // earlier, making the content follow the pointer.
            var viewNewDt = new DateTime((long)(mediumtotalfirstdatetime + (mediumtotalperiod / 2) + widthoneelement * dx));

            IntViewDateTime = viewNewDt;

        }

        //---------------------------------------------------------------------------------- RenderMediumPlaySlider
        private void RenderMediumPlaySlider(DateTime playDateTime)
        {
            var mediumcontrolwidth = MediumTimeline.ActualWidth;
            var mediumtotalduration = _medToDateTime.Ticks;
            var mediumtotalfirstdatetime = _medFromDateTime.Ticks;
            var widthoneelement = (mediumtotalduration - mediumtotalfirstdatetime) / mediumcontrolwidth;
            // A zero-length window, as right after InitTimeLineControl, leaves the marker
            // untouched.
            if (widthoneelement == 0) return;

            // The marker is hidden when the play time lies outside the medium window.
            if (playDateTime < _medFromDateTime || playDateTime > _medToDateTime)
            {
                MediumPlaySlider.Visibility = Visibility.Hidden;
                return;
            }

            var sliderPos = (playDateTime.Ticks - mediumtotalfirstdatetime) / widthoneelement;
            // The marker centre is clamped half its width from each edge so it never overhangs the
            // timeline; the margin then places its left edge.
            if (sliderPos < MediumPlaySlider.Width / 2) sliderPos = MediumPlaySlider.Width / 2;
            if (sliderPos > MediumTimeline.ActualWidth - MediumPlaySlider.Width / 2) sliderPos = MediumTimeline.ActualWidth - MediumPlaySlider.Width / 2;

            MediumPlaySlider.Margin = new Thickness(sliderPos - MediumPlaySlider.Width / 2, 0, 0, 0);
            MediumPlaySlider.Visibility = Visibility.Visible;

        }

        //---------------------------------------------------------------------------------- RenderTotalPlaySlider
        private void RenderTotalPlaySlider(DateTime playDateTime)
        {
            // Nothing to do while the total timeline is collapsed.
            if (TotalTimelineGrid.Height == 0) return; ;

            var controlwidth = TotalTimeline.Width;
            var totalduration = ToDateTime;
            var totalfirstdatetime = FromDateTime;
            var widthoneelement = (totalduration.Ticks - totalfirstdatetime.Ticks) / controlwidth;
            if (widthoneelement == 0) return;

            var viewportwidth = TotalTimelineViewbox.ActualWidth;

            // TotalTimeline sits inside a viewbox, so its layout-pixel position is scaled by
            // viewbox ActualWidth over TotalTimeline.Width; a NaN result, as when Width is unset,
            // is skipped.
            var sliderPos = viewportwidth / TotalTimeline.Width * (playDateTime.Ticks - totalfirstdatetime.Ticks) / widthoneelement;
            if (double.IsNaN(sliderPos)) return;

            // Clamped so the marker stays fully inside the viewport.
            if (sliderPos < TotalPlaySlider.Width / 2) sliderPos = TotalPlaySlider.Width / 2;
            if (sliderPos > viewportwidth - TotalPlaySlider.Width / 2) sliderPos = viewportwidth - TotalPlaySlider.Width / 2;

            TotalPlaySlider.Margin = new Thickness(sliderPos - TotalPlaySlider.Width / 2, 0, 0, 0);

        }

        //---------------------------------------------------------------------------------- RenderTotalTimelineSlider
        private void RenderTotalTimeLineSlider(DateTime viewDateTime)
        {
            // The range is divided over the viewport width, so positions below are in viewport
            // pixels.
            if (TotalTimelineGrid.Height == 0) return; //малый диапазон, ничего делать не надо
            var totalview = TotalTimelineViewbox.ActualWidth;
            var totalduration = ToDateTime;
            var totalfirstdatetime = FromDateTime;
            var tottimespan = (totalduration.Ticks - totalfirstdatetime.Ticks);
            var widthoneelement = tottimespan / totalview;
            if (widthoneelement == 0) return;


            // Builds a MediumRange-long window centred on viewDateTime and slides it to stay
            // inside FromDateTime..ToDateTime; for 00:00-24:00, a 2-hour range and view 00:30, the
            // window becomes 00:00-02:00, and for view 23:30 it becomes 22:00-24:00.
            var medduration = MediumRange;
            // A centre closer to tick 0 than half the range is ignored, since building such a
            // DateTime would throw.
            if (viewDateTime.Ticks - (medduration.Ticks / 2) < 0)
                return;

            DateTime medfirst = new DateTime(viewDateTime.Ticks - (medduration.Ticks / 2));
            DateTime medlast;

            if (medfirst < FromDateTime)
            {
                medfirst = FromDateTime;
                medlast = new DateTime(medfirst.Ticks + medduration.Ticks);
            }
            else
            {
                medlast = new DateTime(viewDateTime.Ticks + (medduration.Ticks / 2));
                if (medlast > ToDateTime)
                {
                    medlast = ToDateTime;
                    medfirst = new DateTime(medlast.Ticks - medduration.Ticks);
                }
            }

            // The view marker's left edge is the window start in viewport pixels; its width was
            // set by OnMediumRangeChanged.
            TotalPosViewLine.Margin = new Thickness((medfirst.Ticks - totalfirstdatetime.Ticks) / widthoneelement, 0, 0, 0);

            // RenderMediumTimeline updates _medFromDateTime and _medToDateTime, which the scale
            // reads, so this order matters.
            RenderMediumTimeline(MediumTimeline, medfirst, medlast);

            RenderMediumTimelineScale();
        }

        #endregion Расчет и установка времени

        #region Рендеринг

        /// <summary>
        /// Отрисовка диапазона отображения диапазона
        /// </summary>
        /// <param name="control"></param>
        /// <param name="fromDateTime"></param>
        /// <param name="toDateTime"></param>
        protected void RenderMediumTimeline(System.Windows.Shapes.Rectangle control, DateTime fromDateTime, DateTime toDateTime)
        {
            if (IntRecordList == null) return;
            // Skips all work when the window is unchanged.
            if (_medFromDateTime == fromDateTime && _medToDateTime == toDateTime) return; //уже есть такие данные

            // Relies on IntRecordList being ordered by time: leading records ending before the
            // window are skipped and reading stops at the first record starting at or after its
            // end, leaving the records that overlap the window.
            var records = IntRecordList
                .SkipWhile(r => r.AbsoluteStop < fromDateTime.Ticks)
                .TakeWhile(r => r.AbsoluteStart < toDateTime.Ticks);

            // The bounds are stored before the play marker is placed, because it maps against
            // them.
            _medFromDateTime = fromDateTime;
            _medToDateTime = toDateTime;

            RenderMediumPlaySlider(PlayDateTime);

            if (records.Count() == 0)
            {
                control.Fill = _backgroundBrush;
                return;
            }


            // widthoneelement here holds the window start in ticks; x values are offsets from it
            // in units of 100,000,000 ticks (10 seconds), and since the brush stretches to fill,
            // only their ratios matter.
            long widthoneelement = fromDateTime.Ticks;
            long totalduration = toDateTime.Ticks;

            var drawingBrush = new DrawingBrush();

            var grAlways = new GeometryGroup();
            var grConstantRecord = new GeometryGroup();
            var grScheduler = new GeometryGroup();
            var grMDetection = new GeometryGroup();
            foreach (var record in records)
            {
                double x1 = (record.AbsoluteStart - widthoneelement) / 100000000d;
                double x2 = (record.AbsoluteStop - widthoneelement) / 100000000d;
                // Segments are clipped to the window; for a window 10:00-10:30 and a record
                // 09:50-10:05, x runs from 0 to 30, five minutes in 10-second units.
                if (x1 < 0)
                    x1 = 0;
                if (record.AbsoluteStop > toDateTime.Ticks)
                    x2 = (toDateTime.Ticks - widthoneelement) / 100000000d;
                // Active records are split by Reason into -1, scheduler and motion-detection
                // groups, and an active record with any other Reason draws nothing; inactive
                // records all go to one group.
                if (record.IsActive)
                {
                    if ((int)(record.Reason) == -1)
                        grAlways.Children.Add(new LineGeometry(new Point(x1, 0), new Point(x2, 0)));
                    if (record.Reason == IPRecordTypes.MS_DeviceRecordMode.RECORD_BY_SCHEDULER)
                        grScheduler.Children.Add(new LineGeometry(new Point(x1, 0), new Point(x2, 0)));
                    if (record.Reason == IPRecordTypes.MS_DeviceRecordMode.RECORD_BY_MD)
                        grMDetection.Children.Add(new LineGeometry(new Point(x1, 0), new Point(x2, 0)));

                }
                else
                    grConstantRecord.Children.Add(new LineGeometry(new Point(x1, 0), new Point(x2, 0)));
            }
            // Pens pair with groups as: the -1 group with _rBrushConstantRecord, scheduler with
            // _rBushSchedule, motion with _rBushMDetector, inactive with _rBrushNotActive.
            var gdrGray = new GeometryDrawing(null, new Pen(_rBrushConstantRecord, 1.0), grAlways);
            var gdrGreen = new GeometryDrawing(null, new Pen(_rBushSchedule, 1.0), grScheduler);
            var gdrRed = new GeometryDrawing(null, new Pen(_rBushMDetector, 1.0), grMDetection);
            var gdrNd = new GeometryDrawing(null, new Pen(_rBrushNotActive, 1.0), grConstantRecord);
            // The background spans the whole window from y -0.5 to 0.5, fixing the drawing's
            // bounds so Stretch.Fill maps window start and end to the rectangle's edges even where
            // no record lies, with the y = 0 lines centred vertically.
            var gdrBack = new GeometryDrawing(_backgroundBrush, null,
                                                new RectangleGeometry(new Rect(0, -0.5, (toDateTime.Ticks - fromDateTime.Ticks) / 100000000d, 1)));
            var drawingGroup = new DrawingGroup();
            // Children paint in order, so inactive segments draw over motion, scheduler and -1
            // segments where they overlap.
            drawingGroup.Children.Add(gdrBack);
            drawingGroup.Children.Add(gdrGray);
            drawingGroup.Children.Add(gdrGreen);
            drawingGroup.Children.Add(gdrRed);
            drawingGroup.Children.Add(gdrNd);

            // Freezing makes the drawing and brush immutable, so WPF need not track changes to
            // them.
            drawingGroup.Freeze();

            drawingBrush.Drawing = drawingGroup;
            drawingBrush.Stretch = Stretch.Fill;
            drawingBrush.TileMode = TileMode.None;
            drawingBrush.Freeze();

            control.Fill = drawingBrush;

        }

        protected int GetMaxIndex(int x1, int x2, int x3, int x4)
        {
            // Returns 0 when all four counts are zero, otherwise the 1-based position of the
            // largest; ties go to the earliest argument, so (0, 2, 2, 1) yields 2.
            if (x1 == 0 && x2 == 0 && x3 == 0 && x4 == 0) return 0;

            if (x1 >= x2 && x1 >= x3 && x1 >= x4) return 1;
            if (x2 >= x1 && x2 >= x3 && x2 >= x4) return 2;
            if (x3 >= x1 && x3 >= x2 && x3 >= x4) return 3;
            if (x4 >= x1 && x4 >= x2 && x4 >= x3) return 4;
            return 1;

        }
        /// <summary>
        /// Отрисовка всей шкалы
        /// </summary>
        /// <param name="control"></param>
        protected void RenderTotalTimeline(System.Windows.Shapes.Rectangle control)
        {
            // A collapsed grid means there is nothing to draw.
            if (TotalTimelineGrid.Height == 0) return;

            double controlWidth = control.Width;
            var totalduration = ToDateTime.Ticks;
            var totalfirstdatetime = FromDateTime.Ticks;
            // Ticks per column of the rectangle's layout width; 10 days over 1,000 px gives
            // 8,640,000,000 ticks, 14.4 minutes, per column.
            var widthoneelement = (totalduration - totalfirstdatetime) / controlWidth;

            if (IntRecordList == null)
                return;
            var records = IntRecordList;
            if (records.Count() == 0)
            {
                control.Fill = _backgroundBrush;
                return;
            }

            // Four per-column counters, one per category, all starting at zero; each record adds 1
            // to every column it touches in its category.
            var wControlWidth = (int)controlWidth;
            var active_mode = new List<int>(wControlWidth);
            active_mode.AddRange(Enumerable.Repeat(0, wControlWidth));
            var active_mode_sheduler = new List<int>(wControlWidth);
            active_mode_sheduler.AddRange(Enumerable.Repeat(0, wControlWidth));
            var active_mode_md = new List<int>(wControlWidth);
            active_mode_md.AddRange(Enumerable.Repeat(0, wControlWidth));
            var not_active_mode = new List<int>(wControlWidth);
            not_active_mode.AddRange(Enumerable.Repeat(0, wControlWidth));

            foreach (var record in records)
            {
                var tStart = record.AbsoluteStart;
                var tStop = record.AbsoluteStop;
                // The start is clamped to FromDateTime and the columns to the rectangle; a record
                // ending before the range gets a negative x2, and one starting after it gets an x1
                // above x2, so their loops add nothing; with 864 s per column, a record from 01:00
                // to 02:00 after FromDateTime covers columns 4 to 8.
                if (tStart < totalfirstdatetime)
                    tStart = totalfirstdatetime;
                int x1 = (int)((tStart - totalfirstdatetime) / widthoneelement);
                int x2 = (int)((tStop - totalfirstdatetime) / widthoneelement);
                if (x1 < 0)
                    x1 = 0;
                
                if (x2 > wControlWidth - 1)
                    x2 = wControlWidth - 1;
                if (record.IsActive)
                {
                    if ((int)(record.Reason) == -1)
                    {
                        for (int j = x1; j <= x2; j++)
                            active_mode[j]++;
                    }
                    if (record.Reason == IPRecordTypes.MS_DeviceRecordMode.RECORD_BY_SCHEDULER)
                    {
                        for (int j = x1; j <= x2; j++)
                            active_mode_sheduler[j]++;
                    }
                    if (record.Reason == IPRecordTypes.MS_DeviceRecordMode.RECORD_BY_MD)
                    {
                        for (int j = x1; j <= x2; j++)
                            active_mode_md[j]++;
                    }
                }
                else
                    for (int j = x1; j <= x2; j++)
                        not_active_mode[j]++;
            }

            var drawingBrush = new DrawingBrush();

            var grAlways = new GeometryGroup();
            var grConstantRecord = new GeometryGroup();
            var grScheduler = new GeometryGroup();
            var grMDetection = new GeometryGroup();

            // Each column becomes a one-unit line in the category with the highest count;
            // GetMaxIndex receives (inactive, motion, scheduler, -1), so ties favour inactive,
            // then motion, then scheduler.
            for (int i = 0; i < wControlWidth; i++)
            {
                int m = GetMaxIndex(not_active_mode[i], active_mode_md[i], active_mode_sheduler[i], active_mode[i]);
                switch(m)
                {
                    case 0: continue;
                    case 1: 
                        grConstantRecord.Children.Add(new LineGeometry(new Point(i, 0), new Point(i + 1, 0)));
                    break;
                    case 2: 
                        grMDetection.Children.Add(new LineGeometry(new Point(i, 0), new Point(i + 1, 0)));
                    break;
                    case 3: 
                        grScheduler.Children.Add(new LineGeometry(new Point(i, 0), new Point(i + 1, 0)));
                    break;
                    case 4: 
                        grAlways.Children.Add(new LineGeometry(new Point(i, 0), new Point(i + 1, 0)));
                    break;
                    default:
                        Log.Warn("Не задано поведение при m = " + m);
                    break;
                }
            }
            var gdrGray = new GeometryDrawing(null, new Pen(_rBrushConstantRecord, 1.0), grAlways);
            var gdrGreen = new GeometryDrawing(null, new Pen(_rBushSchedule, 1.0), grScheduler);
            var gdrRed = new GeometryDrawing(null, new Pen(_rBushMDetector, 1.0), grMDetection);
            var gdrNd = new GeometryDrawing(null, new Pen(_rBrushNotActive, 1.0), grConstantRecord);
            // The background spans all columns, so after stretching, column i covers x from i to i
            // + 1.
            var gdrBack = new GeometryDrawing(_backgroundBrush, null,
                                                new RectangleGeometry(new Rect(0, -0.5, wControlWidth, 1)));
            var drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(gdrBack);
            drawingGroup.Children.Add(gdrGray);
            drawingGroup.Children.Add(gdrGreen);
            drawingGroup.Children.Add(gdrRed);
            drawingGroup.Children.Add(gdrNd);

            drawingGroup.Freeze();
            
            drawingBrush.Drawing = drawingGroup;
            drawingBrush.Stretch = Stretch.Fill;
            drawingBrush.TileMode = TileMode.None;
            drawingBrush.Freeze();

            control.Fill = drawingBrush;

        }


        #endregion Рендеринг

        #region Логика - Общее

        //---------------------------------------------------------------------------------- TotalTimelineViewbox_SizeChanged
        private void TotalTimelineViewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize changes every pixel-to-time ratio, so all markers and scales are
            // recomputed; the medium drawing is rebuilt only if the window itself changes, since
            // RenderMediumTimeline skips unchanged windows.
            OnMediumRangeChanged(new DependencyPropertyChangedEventArgs());
            RenderMediumPlaySlider(PlayDateTime);
            RenderMediumTimelineScale();
            RenderTotalPlaySlider(PlayDateTime);
            RenderTotalTimelineScale();
            RenderAccurateScale();
        }

        //---------------------------------------------------------------------------------- TotalTimeline_MouseMove
        private void TotalTimeline_MouseMove(object sender, MouseEventArgs e)
        {
            // Only acts while a press on the total timeline holds capture; each move re-centres
            // the view on the pointer time and, with sync on, previews the frame at the medium
            // centre.
            if (!TotalTimeline.IsMouseCaptured) return;

            IntViewDateTime = GetDateTimeTotalTimelineClick(e.GetPosition(TotalTimeline));

            if ((DataContext as ArchiveViewerVM) != null && (DataContext as ArchiveViewerVM).IsSyncViewPlay)
            {
                DateTime dat = GetMediumTimelineCenterDateTime();
                ShowRewindFrame(dat, GetRecordNumber(dat));
            }
        }

        //---------------------------------------------------------------------------------- TotalTimeline_MouseLeftButtonDown
        private void TotalTimeline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            _pauseMediumTimelineMove = true; //приостновить активное перемещение всей шкалы

            // The view jumps to the pressed time before capture, so a plain click also moves the
            // medium window.
            IntViewDateTime = GetDateTimeTotalTimelineClick(e.GetPosition(TotalTimeline));

            TotalTimeline.CaptureMouse();

            // With sync on, the element enters rewind mode and previews the frame at the new
            // medium centre for the length of the drag.
            if ((DataContext as ArchiveViewerVM) != null && (DataContext as ArchiveViewerVM).IsSyncViewPlay == true)
            {
                DateTime dat = GetMediumTimelineCenterDateTime();
                SetRewindModeElement(true);
                ShowRewindFrame(dat, GetRecordNumber(dat));
                PlayElement();
            }
        }

        //---------------------------------------------------------------------------------- TotalTimeline_MouseLeftButtonUp
        private void TotalTimeline_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _pauseMediumTimelineMove = false; //вернуть активное перемещение 

            TotalTimeline.ReleaseMouseCapture();

            // Ending a drag with sync on runs a fixed sequence: leave rewind mode, stop, show the
            // frame at the medium centre, request one frame, play and pause; medium and
            // accurate-slider drags end the same way.
            if ((DataContext as ArchiveViewerVM) != null && (DataContext as ArchiveViewerVM).IsSyncViewPlay)
            {
                DateTime dat = GetMediumTimelineCenterDateTime();
                SetRewindModeElement(false);
                StopElement();
                ShowRewindFrame(dat, GetRecordNumber(dat));
                SetFrameToPlayElement(1);
                PlayElement();
                PauseElement();
            }
        }


        void ZoomMedumRange(double rate)
        {
            // A negative rate widens MediumRange by its magnitude and a positive one narrows it,
            // before clamping; 1 hour with -1.3 gives 78 minutes, with 1.3 about 46 min 9 s, and 4
            // minutes would be raised to 5.
            double test = Math.Abs(rate);
            TimeSpan ts;
            if (rate < 0)
            {
                ts = new TimeSpan((long)(MediumRange.Ticks * test));
            }
            else
            {
                ts = new TimeSpan((long)(MediumRange.Ticks / test));
            }

            if ((ts > calc_maxmediumRange))
            {
                ts = calc_maxmediumRange;

            }

            if (ts < const_minmediumRange)
            {
                ts = const_minmediumRange;
            }
            // Setting MediumRange fires OnMediumRangeChanged, which resizes the view marker and
            // redraws the medium window.
            MediumRange = ts;

        }

        private void TotalTimeline_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            // Scrolling down (negative Delta) widens the window; scrolling up narrows it.
            if (e.Delta < 0)
            {
                ZoomMedumRange(-1.3); //увеличить вместимость интегральной
            }
            else
            {
                ZoomMedumRange(1.3); //уменьшить
            }
            if (IntViewDateTime != null) RenderTotalTimeLineSlider(IntViewDateTime);
        }

        //---------------------------------------------------------------------------------- MediumTimelineGrid_PreviewMouseWheel
        private void MediumTimelineGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

            // The same zoom as on the total timeline; as a preview handler it runs before child
            // elements receive the wheel.
            if (e.Delta < 0)
            {
                ZoomMedumRange(-1.3); //увеличить вместимость интегральной
            }
            else
            {
                ZoomMedumRange(1.3); //уменьшить
            }
            RenderTotalTimeLineSlider(IntViewDateTime);
        }

        //---------------------------------------------------------------------------------- MediumTimelineGrid_PreviewMouseLeftButtonDown
        private void MediumTimelineGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // The press records the start point for click detection and the move baseline, and
            // pauses view-follows-playback.
            _pauseMediumTimelineMove = true;
            _lastMediumMove = e.GetPosition(MediumTimeline);
            _isMediumClick = true;
            _lastMediumClick = e.GetPosition(MediumTimeline);


            if ((DataContext as ArchiveViewerVM) != null && (DataContext as ArchiveViewerVM).IsSyncViewPlay == true)
            {
                DateTime dat = GetMediumTimelineCenterDateTime();
                SetRewindModeElement(true);
                ShowRewindFrame(dat, GetRecordNumber(dat));
                PlayElement();
            }

            // Capture is taken after the sync preview, so later move and release events reach this
            // timeline even when the pointer leaves it.
            MediumTimeline.CaptureMouse();

        }

        //---------------------------------------------------------------------------------- MediumTimelineGrid_PreviewMouseLeftButtonUp
        private void MediumTimelineGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The pause is lifted even when the press did not start here.
            _pauseMediumTimelineMove = false;
            if (!MediumTimeline.IsMouseCaptured)
                return;
            // A click starts playback at the clicked time with the record found for it; a drag
            // ends with the fixed stop, show, one-frame, play, pause sequence at the medium
            // centre.
            if (_isMediumClick)
            {
                DateTime dat = GetDateTimeMediumTimelineClick(e.GetPosition(MediumTimeline));
                SetRewindModeElement(false);
                SetPlayDateTimeOnElement(dat, GetRecordNumber(dat));
                PlayElement();
            }
            else
            {
                if ((DataContext as ArchiveViewerVM) != null && (DataContext as ArchiveViewerVM).IsSyncViewPlay)
                {
                    DateTime dat = GetMediumTimelineCenterDateTime();

                    SetRewindModeElement(false);

                    StopElement();
                    ShowRewindFrame(dat, GetRecordNumber(dat));
                    SetFrameToPlayElement(1);
                    PlayElement();
                    PauseElement();
                }
            }

            MediumTimeline.ReleaseMouseCapture();
        }

        //---------------------------------------------------------------------------------- MediumTimelineGrid_PreviewMouseMove
        private void MediumTimelineGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!MediumTimeline.IsMouseCaptured) return;

            // Delta is measured from the previous event, while the distance from the press point
            // decides if this is still a click.
            double dx = _lastMediumMove.X - e.GetPosition(MediumTimeline).X;
            _lastMediumMove = e.GetPosition(MediumTimeline);
            if (Math.Abs(_lastMediumClick.X - _lastMediumMove.X) > const_min_medium_movedx)
            {
                _isMediumClick = false;
            }

            // Every move, however small, pans the view window.
            SyncViewDateTimeMediumTimelineMove(dx);

            if ((DataContext as ArchiveViewerVM) != null && (DataContext as ArchiveViewerVM).IsSyncViewPlay)
            {
                DateTime dat = GetMediumTimelineCenterDateTime();
                ShowRewindFrame(dat, GetRecordNumber(dat));

            }
        }


        /// <summary>
        /// Запуск воспроизведения видео с указанной даты\номера записи
        /// </summary>
        /// <param name="playdate">Дата, с которой нужно запустить воспроизведение</param>
        /// <param name="numrecord">текущая запись, номер - 0 можно всегда</param>
        protected void SetPlayDateTimeOnElement(DateTime playdate, long numrecord)
        {
            // Every element command here follows this pattern: it needs an ArchiveViewerVM
            // DataContext with ArchiveVMobj set, otherwise it logs a warning and does nothing, so
            // commands issued before binding are dropped.
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }

            (DataContext as ArchiveViewerVM).ArchiveVMobj.SetPlayDateTimeOnElement(playdate, numrecord);

        }
        /// <summary>
        /// Запуск перемотки видео с указанной даты\номера записи
        /// </summary>
        /// <param name="playdate">Дата, с которой нужно запустить перемотку</param>
        /// <param name="numrecord">текущая запись, номер - 0 можно всегда</param>
        protected void ShowRewindFrame(DateTime playdate, long numrecord)
        {
            // Same guard as SetPlayDateTimeOnElement; used for previews while dragging.
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.ShowRewindFrame(playdate, numrecord);

        }

        //пауза
        protected void PauseElement()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.Pause();
        }

        //воспроизведение
        protected void PlayElement()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.Play();
        }

        //остановка
        protected void StopElement()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.Stop();
        }

        //закрыть окно просмотра
        protected void CloseElement()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.CloseElement();
        }

        //применить скорость
        protected void SetRateElement(double speed)
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.SetRate(speed);
        }

        //применить кол-во кадров
        protected void SetFrameToPlayElement(int count)
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.SetFrameToPlay(count);
        }

        //включить или выключить режим перемотки
        protected void SetRewindModeElement(bool mode)
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.SetRewindMode(mode);
        }

        //сбросить буфер для расчетов
        protected void ElementClearBuffer()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.ClearBuffer();
        }
        /// <summary>
        /// Returns 0 when no element is available, the same value a real count of zero would give.
        /// </summary>
        protected int CurrentFrameToPlayElement()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return 0;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return 0;
            }
            return (DataContext as ArchiveViewerVM).ArchiveVMobj.CurrentFrameToPlay();
        }

        //следующий кадр
        protected void NextFrameElement()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.NextFrame();
        }
        //предыдущий кадр
        protected void PreviousFrameElement()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return;
            }
            (DataContext as ArchiveViewerVM).ArchiveVMobj.PreviousFrame();
        }

        /// <summary>
        /// Reads CameraFps through ArchiveVMobj.Element; 0 when no element is available.
        /// </summary>
        protected double ElementCameraFps()
        {
            if (!(DataContext is ArchiveViewerVM))
            {
                Log.Warn("!(DataContext is ArchiveViewerVM)");
                return 0;
            }
            if ((DataContext as ArchiveViewerVM).ArchiveVMobj == null)
            {
                Log.Warn("(DataContext as ArchiveViewerVM).ArchiveVMobj == null");
                return 0;
            }
            return (DataContext as ArchiveViewerVM).ArchiveVMobj.Element.CameraFps;
        }

        //---------------------------------------------------------------------------------- SliderMouseScroll_MouseWheel
        private void SliderMouseScroll_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up raises RateSlider by SmallChange and wheel down lowers it, clamped to the
            // slider bounds; value 15, SmallChange 2 and maximum 16 give 16.
            if (e.Delta > 0)
            {
                if ((RateSlider.Value + RateSlider.SmallChange) > RateSlider.Maximum)
                {
                    RateSlider.Value = RateSlider.Maximum;
                    return;
                }
                RateSlider.Value = RateSlider.Value + RateSlider.SmallChange;
                return;
            }
            if ((RateSlider.Value - RateSlider.SmallChange) < RateSlider.Minimum)
            {
                RateSlider.Value = RateSlider.Minimum;
                return;
            }
            RateSlider.Value = RateSlider.Value - RateSlider.SmallChange;
        }

        //---------------------------------------------------------------------------------- Button_Click_Rate1
        private void Button_Click_Rate1(object sender, RoutedEventArgs e)
        {
            // Sends rate 1 to the element; RateSlider is not touched here.
            SetRateElement(1);
        }

        //---------------------------------------------------------------------------------- CheckMouseOver
        private bool CheckMouseOver(FrameworkElement control)
        {
            // Tests the mouse position against RateSlider's bounds widened by 5 px on each side.
            var mp = Mouse.GetPosition(RateSlider);
            if (mp.X < -5) return false;
            if (mp.Y < -5) return false;
            if (mp.X > RateSlider.ActualWidth + 5) return false;
            if (mp.Y > RateSlider.ActualHeight + 5) return false;
            return true;
        }

        //---------------------------------------------------------------------------------- RateSlider_PreviewMouseLeftButtonUp
        private void RateSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void RateSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }


        //---------------------------------------------------------------------------------- AccuratePlaySlider_PreviewMouseLeftButtonDown
        private void AccuratePlaySlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A current record is required, because the slider range and the record number both
            // come from it.
            if (CurrentPlayRecord == null) return;
            _pauseAccuratePlaySliderMove = true;

            // The value follows the pointer x as a fraction of the width, in milliseconds; a
            // 600,000 ms record on a 600 px slider pressed at x = 150 gives Minimum + 150,000, 2.5
            // minutes in, and TicksPerMillisecond turns it back into a DateTime.
            AccuratePlaySlider.Value = (AccuratePlaySlider.Maximum - AccuratePlaySlider.Minimum) * (e.GetPosition(AccuratePlaySlider).X / AccuratePlaySlider.ActualWidth) + AccuratePlaySlider.Minimum;
            var dat = new DateTime((long)(AccuratePlaySlider.Value * TimeSpan.TicksPerMillisecond));

            // Previews in rewind mode, then captures so moves keep reaching the slider.
            SetRewindModeElement(true);
            ShowRewindFrame(dat, CurrentPlayRecord.NumRecord);
            PlayElement();
            AccuratePlaySlider.CaptureMouse();

        }

        //---------------------------------------------------------------------------------- AccuratePlaySlider_PreviewMouseMove
        private void AccuratePlaySlider_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (CurrentPlayRecord == null) return;

            if (!AccuratePlaySlider.IsMouseCaptured) return;
            // WPF range controls coerce Value into Minimum..Maximum, so pointer positions past
            // either end still give a time inside the record.
            AccuratePlaySlider.Value = (AccuratePlaySlider.Maximum - AccuratePlaySlider.Minimum) * (e.GetPosition(AccuratePlaySlider).X / AccuratePlaySlider.ActualWidth) + AccuratePlaySlider.Minimum;
            if (_pauseAccuratePlaySliderMove)
            {
                var dat = new DateTime((long)(AccuratePlaySlider.Value * TimeSpan.TicksPerMillisecond));

                ShowRewindFrame(dat, CurrentPlayRecord.NumRecord);
            }
        }


        private void AccuratePlaySlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only completes a press that began on the slider; the pause flag is cleared before
            // the null check so playback updates resume even if the record is gone.
            if (!AccuratePlaySlider.IsMouseCaptured) return;
            _pauseAccuratePlaySliderMove = false;
            if (CurrentPlayRecord == null) return;
            AccuratePlaySlider.Value = (AccuratePlaySlider.Maximum - AccuratePlaySlider.Minimum) * (e.GetPosition(AccuratePlaySlider).X / AccuratePlaySlider.ActualWidth) + AccuratePlaySlider.Minimum;
            var dat = new DateTime((long)(AccuratePlaySlider.Value * TimeSpan.TicksPerMillisecond));
            // Ends with the same stop, show, one-frame, play, pause sequence as the timeline
            // drags.
            SetRewindModeElement(false);
            StopElement();
            ShowRewindFrame(dat, CurrentPlayRecord.NumRecord);
            SetFrameToPlayElement(1);
            PlayElement();
            PauseElement();
            AccuratePlaySlider.ReleaseMouseCapture();
        }
        #endregion Логика - Общее


        #region Логика - Переключатели записей
        protected void GoToNextRecord()
        {
            if (IntRecordList == null)
                return;
            DateTime newdt;
            DateTime dat = PlayDateTime;
            // Skips up to CurrentPlayRecord, steps past it and skips inactive records, giving the
            // next active record; nothing happens when there is none.
            IPR_ArchiveRecordTimelineVM val = IntRecordList
                .SkipWhile(r => !r.Equals(CurrentPlayRecord))
                .Skip(1)
                .SkipWhile(r2 => !r2.IsActive)
                .FirstOrDefault();
            
            if (val == null) return;
            CurrentPlayRecord = val;
            // Forward rate starts at the record's beginning and reverse rate at its end, so
            // playback runs into the record.
            if (RateSlider.Value >= 0)
            {
                newdt = new DateTime(val.AbsoluteStart);
            }
            else
            {
                newdt = new DateTime(val.AbsoluteStop);
            }
            
            
            // The seek, play and pause are handed to HelperFunc.RunInDispatcher at Input priority
            // rather than run inline, while the view change below is applied directly.
            if (CurrentPlayRecord != null)
                HelperFunc.RunInDispatcher(() =>
                              {
                                  SetPlayDateTimeOnElement(newdt, CurrentPlayRecord.NumRecord); 
                                  PlayElement();
                                  PauseElement();
                              }, DispatcherPriority.Input);
            IntViewDateTime = newdt;
        }

        protected void GoToPreviousRecord()
        {
            if (IntRecordList == null)
                return;
            DateTime newdt;
            DateTime dat = PlayDateTime;
            // Takes the records before CurrentPlayRecord and picks the last active one, the
            // nearest earlier active record; if the current record is not in the list, the whole
            // list is scanned and the last active record is used.
            IPR_ArchiveRecordTimelineVM val = IntRecordList
                .TakeWhile(r => !r.Equals(CurrentPlayRecord))
                .LastOrDefault(r2 => r2.IsActive);
            
            if (val == null) return;
            CurrentPlayRecord = val;
            if (RateSlider.Value >= 0)
            {
                newdt = new DateTime(val.AbsoluteStart);
            }
            else
            {
                newdt = new DateTime(val.AbsoluteStop);
            }
            
            if (CurrentPlayRecord != null)
                HelperFunc.RunInDispatcher(() =>
                              {
                                  SetPlayDateTimeOnElement(newdt, CurrentPlayRecord.NumRecord); 
                                  PlayElement();
                                  PauseElement();
                              }, DispatcherPriority.Input);
            IntViewDateTime = newdt;

        }
        #endregion Логика - Переключатели записей

        protected long GetRecordNumber(DateTime playtime)
        {
            IPR_ArchiveRecordTimelineVM val;
            if (IntRecordList == null)
                return 0;
            // Forward playback picks the first active record ending at or after the time, reverse
            // the last active record starting before it, 0 when none; with records 1 (10:00-10:10)
            // and 2 (10:20-10:30) at 10:15, forward gives 2 and reverse gives 1.
            if (RateSlider.Value >= 0)
            {
                val = IntRecordList.FirstOrDefault(r => r.IsActive && r.AbsoluteStop >= playtime.Ticks);
            }
            else
            {
                val = IntRecordList.LastOrDefault(r => r.IsActive && r.AbsoluteStart < playtime.Ticks);
            }
            if (val == null)
                return 0;

            return val.NumRecord;

        }

        private void GoToNextRecord_Click(object sender, RoutedEventArgs e)
        {
            GoToNextRecord();
        }

        private void GoToPreviousRecord_Click(object sender, RoutedEventArgs e)
        {
            GoToPreviousRecord();
        }

        private void GoToNextFrame_Click(object sender, RoutedEventArgs e)
        {
            NextFrameElement();
        }

        private void GoToPreviousFrame_Click(object sender, RoutedEventArgs e)
        {
            PreviousFrameElement();
        }


        #region Логика - Отображение меток на шкале


        //---------------------------------------------------------------------------------- RenderAccurateScale
        //Верхняя шкала для точного позиционировния при воспроизведении
        private void RenderAccurateScale()
        {
            var actualwidth = AccurateScale.ActualWidth;
            // Nothing can be laid out before the scale has a width.
            if (actualwidth == 0) return;

            // Slider bounds are converted back from milliseconds to ticks.
            var totalfirstdatetime = (long)(AccuratePlaySlider.Minimum * TimeSpan.TicksPerMillisecond);
            var totalduration = (long)(AccuratePlaySlider.Maximum * TimeSpan.TicksPerMillisecond) - totalfirstdatetime;
            var widthoneelement = totalduration / actualwidth;

            // Old ticks are cleared before the null check, so with no record the scale stays
            // empty.
            AccurateScaleItems.ItemsSource = null;
            if (CurrentPlayRecord == null) return;

            var timespan = new TimeSpan(totalduration);


            ScaleTickSpan span = ScaleTickSpan.Milliseconds;

            // Only a zero-length record stops here.
            if (timespan.TotalMinutes == 0) return;


            double mintickwidth = CalcMinWidthScaleTick(actualwidth, timespan);
            span = ScaleTickSpan.Milliseconds;

            int count = (int)(actualwidth / mintickwidth);

            DateTime dateEl = new DateTime((long)(AccuratePlaySlider.Minimum * TimeSpan.TicksPerMillisecond));


            // The first tick moves back to the previous multiple of the tick interval and then one
            // step forward, and the items panel shifts by the same pixel offset plus half a tick,
            // so labels fall on round times.
            double offsets = FindMinAlign(dateEl, mintickwidth, widthoneelement);
            dateEl = dateEl.AddTicks((long)(-offsets * widthoneelement));
            AccurateScaleItems.Margin = new Thickness((mintickwidth / 2) - offsets, 0, 0, 0);

            dateEl = dateEl.AddTicks((long)(widthoneelement * mintickwidth));

            var scalelist = new List<ScaleTickBase>();
            // Draws count + 1 ticks, all tagged Seconds.
            for (int i = 0; i < count + 1; i++)
            {
                span = ScaleTickSpan.Seconds;

                var scaletick = new ScaleTickBase(dateEl, mintickwidth, span);
                scalelist.Add(scaletick);
                dateEl = dateEl.AddTicks((long)(widthoneelement * mintickwidth));
            }
            AccurateScaleItems.ItemsSource = scalelist;
        }

        //---------------------------------------------------------------------------------- RenderMediumTimelineScale
        //Отображение меток на средней линии времени
        private void RenderMediumTimelineScale()
        {
            var actualwidth = MediumTimelineScale.ActualWidth;
            if (actualwidth == 0) return;

            // Spans the drawn medium window, so this must run after RenderMediumTimeline has
            // stored it.
            var totalfirstdatetime = _medFromDateTime.Ticks;
            var totalduration = _medToDateTime.Ticks - totalfirstdatetime;
            var widthoneelement = totalduration / actualwidth;

            MediumTimelineScaleItems.ItemsSource = null;

            var timespan = new TimeSpan(totalduration);


            ScaleTickSpan span = ScaleTickSpan.Minute;

            if (timespan.TotalMinutes == 0) return;


            double mintickwidth = CalcMinWidthScaleTick(actualwidth, timespan);
            span = ScaleTickSpan.Hour;


            int count = (int)(actualwidth / mintickwidth);

            DateTime firstDt = new DateTime(_medFromDateTime.Ticks);
            DateTime prevDt = firstDt;
            // After alignment the panel is shifted one extra step left and count + 2 ticks are
            // drawn, so the row begins just before the window and reaches its right edge.
            double offsets = FindMinAlign(firstDt, mintickwidth, widthoneelement);
            firstDt = firstDt.AddTicks((long)(-offsets * widthoneelement));
            MediumTimelineScaleItems.Margin = new Thickness(mintickwidth / 2 - offsets - mintickwidth, 0, 0, 0);

            var scalelist = new List<ScaleTickBase>();
            for (int i = 0; i < count + 2; i++)
            {
                // Each tick is tagged with the largest calendar unit that changed from the
                // previous tick; the first one compares against the unaligned window start.
                span = CheckJumpDate(prevDt, firstDt);

                var scaletick = new ScaleTickBase(firstDt, mintickwidth, span);
                scalelist.Add(scaletick);
                prevDt = firstDt;
                firstDt = firstDt.AddTicks((long)(widthoneelement * mintickwidth));
            }
            MediumTimelineScaleItems.ItemsSource = scalelist;
        }

        //---------------------------------------------------------------------------------- RenderTotalTimelineScale
        //Общая шкала отображения
        private void RenderTotalTimelineScale()
        {
            var actualwidth = TotalTimelineScale.ActualWidth;
            if (actualwidth == 0) return;

            var totalfirstdatetime = FromDateTime.Ticks;
            var totalduration = ToDateTime.Ticks - totalfirstdatetime;
            var widthoneelement = totalduration / actualwidth;

            TotalTimelineScaleItems.ItemsSource = null;

            var timespan = new TimeSpan(totalduration);


            ScaleTickSpan span = ScaleTickSpan.Minute;

            if (timespan.TotalMinutes == 0) return;


            double mintickwidth = CalcMinWidthScaleTick(actualwidth, timespan);
            span = ScaleTickSpan.Hour;


            int count = (int)(actualwidth / mintickwidth);

            DateTime firstDt = new DateTime(FromDateTime.Ticks);
            DateTime prevDt = firstDt;
            double offsets = FindMinAlign(firstDt, mintickwidth, widthoneelement);
            firstDt = firstDt.AddTicks((long)(-offsets * widthoneelement));
            // Unlike the medium scale, no extra left step: the first tick is advanced one interval
            // and count - 1 ticks are drawn.
            TotalTimelineScaleItems.Margin = new Thickness(mintickwidth / 2 - offsets, 0, 0, 0);
            firstDt = firstDt.AddTicks((long)(widthoneelement * mintickwidth));


            var scalelist = new List<ScaleTickBase>();
            for (int i = 0; i < count - 1; i++)
            {
                span = CheckJumpDate(prevDt, firstDt);

                var scaletick = new ScaleTickBase(firstDt, mintickwidth, span);
                scalelist.Add(scaletick);
                prevDt = firstDt;
                firstDt = firstDt.AddTicks((long)(widthoneelement * mintickwidth));
            }
            TotalTimelineScaleItems.ItemsSource = scalelist;

        }


        //по заданной дате и по заданному размеру шкалы выравнивает начало шкалы по заданному шагу
        private double FindMinAlign(DateTime date, double scalewidth, double ticksonelem)
        {
            // Returns how many pixels date lies past the previous tick boundary, less 1, with
            // boundaries counted from tick 0; with 60 s per pixel and 60 px ticks (1-hour
            // interval), 10:15 gives 15 px, returns 14, and callers step back 14 minutes to 10:01.
            return ((double)date.Ticks % (scalewidth * ticksonelem)) / ticksonelem - 1; //с запасом на -1
        }

        //По заданной ширине и по заданному врмени определяет минимальный шаг для отображения разместки
        private double CalcMinWidthScaleTick(double widthcontrol, TimeSpan scaleinterval)
        {
            // Tries steps of 1, 2, 5, 10, 15, 30 s; 1, 2, 5, 10, 30 min; 1, 4, 12 h; 1, 2, 5, 10,
            // 30, 60, 120, 240 days, returning the first pixel width over 50, else the 480-day
            // width; 1,000 px over 1 hour gives 16.7 px per minute, 33.3 for 2 minutes, then 83.3
            // for 5 minutes, so 12 ticks.
            double minwidth = 50;
            minwidth = widthcontrol / scaleinterval.TotalSeconds;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalSeconds * 2;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalSeconds * 5;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalSeconds * 10;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalSeconds * 15;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalSeconds * 30;
            if (minwidth > 50) return minwidth;


            minwidth = widthcontrol / scaleinterval.TotalMinutes;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalMinutes * 2;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalMinutes * 5;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalMinutes * 10;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalMinutes * 30;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalHours;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalHours * 4;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalHours * 12;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 2;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 5;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 10;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 30;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 60;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 60 * 2;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 60 * 4;
            if (minwidth > 50) return minwidth;

            minwidth = widthcontrol / scaleinterval.TotalDays * 60 * 8;
            return minwidth;
        }


        # region Логика кнопок.
        //---------------------------------
        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            // Pause requests zero frames before pausing; play requests Int32.MaxValue frames
            // before playing.
            SetFrameToPlayElement(0);
            PauseElement();
        }

        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            SetFrameToPlayElement(Int32.MaxValue);
            PlayElement();
        }



        private ScaleTickSpan CheckJumpDate(DateTime date1, DateTime date2)
        {
            // Compares from the largest unit down and returns the first that differs; 10:59:30 to
            // 11:00:00 gives Hour, and equal seconds give Milliseconds.
            if (date2.Year != date1.Year) return ScaleTickSpan.Year;
            if (date2.Month != date1.Month) return ScaleTickSpan.Month;
            if (date2.Day != date1.Day) return ScaleTickSpan.Day;
            if (date2.Hour != date1.Hour) return ScaleTickSpan.Hour;
            if (date2.Minute != date1.Minute) return ScaleTickSpan.Minute;
            if (date2.Second != date1.Second) return ScaleTickSpan.Seconds;
            return ScaleTickSpan.Milliseconds;
        }

        #endregion

        private void goToDropDownButton_Opened(object sender, RoutedEventArgs e)
        {
            // The picker opens preset to the current play time.
            goToDatePicker1.Value = PlayDateTime;
        }
        # region События маисп
        private void goToDateTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty picker yields DateTime.MinValue via GetValueOrDefault, which is still sent
            // to the element.
            DateTime dat = goToDatePicker1.Value.GetValueOrDefault();

            SetRewindModeElement(false);
            SetPlayDateTimeOnElement(dat, GetRecordNumber(dat));
            PlayElement();
        }

        private void goToDatePicker1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Keeps the calendar selection following the picker.
            goToCalendar1.SelectedDate = goToDatePicker1.Value;
        }

        private void goToCalendar1_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (goToCalendar1.SelectedDate == null) return;
            // Combines the picked day with the picker's time of day: picking the 5th while the
            // picker shows the 3rd at 14:20 gives the 5th at 14:20, and the picker change then
            // reselects that same date in the calendar.
            goToDatePicker1.Value = goToCalendar1.SelectedDate.Value.Date + goToDatePicker1.Value.GetValueOrDefault().TimeOfDay;
            goToCalendar1.DisplayDate = goToDatePicker1.Value.GetValueOrDefault();
        }

        private void goToCalendar1_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases the mouse when the month view's CalendarItem still holds capture after a
            // click, and marks the event handled.
            if (Mouse.Captured is System.Windows.Controls.Primitives.CalendarItem &&
                goToCalendar1.DisplayMode == CalendarMode.Month)
            {

                Mouse.Capture(null);
                e.Handled = true;
            }
        }

        private void RateUp_Click(object sender, RoutedEventArgs e)
        {
            // Repeated presses step through 8, 16, 32 based on RateSlider.Value; 32 or any other
            // value goes back to 8.
            if (RateSlider.Value == 16)
            {
                SetRateElement(32);
            }
            else if (RateSlider.Value == 8)
            {
                SetRateElement(16);
            }
            else
            {
                SetRateElement(8);
            }
        }

        private void RateDown_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of RateUp for reverse playback: -8, -16, -32, then back to -8.
            if (RateSlider.Value == -16)
            {
                SetRateElement(-32);
            }
            else if (RateSlider.Value == -8)
            {
                SetRateElement(-16);
            }
            else
            {
                SetRateElement(-8);
            }
        }

        private void TimeLineZoomUP_Click(object sender, RoutedEventArgs e)
        {
            // The zoom buttons match the wheel: up narrows the medium window by 1.3 and down
            // widens it.
            ZoomMedumRange(1.3);
        }

        private void TimeLineZoomDOWN_Click(object sender, RoutedEventArgs e)
        {
            ZoomMedumRange(-1.3);
        }

        #endregion

        #endregion Логика - Отображение меток на шкале
    }
}

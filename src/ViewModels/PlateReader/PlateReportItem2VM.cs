/*
 * Models one row of the plate report: an entry read (PlateIn) paired with an exit read (PlateOut),
 * or a single read of unknown direction (PlateUnknown). Each slot setter recomputes Type, which
 * picks the row brush, and Duration, the time from entry to exit. New reads go through CheckSetIn,
 * CheckSetOut or CheckSetUnknown, which answer whether the read was stored in this row, made the
 * row close, or was absorbed, using a minimum duration that groups repeated reads and a maximum
 * duration that limits a stay. _isWaitOutForSkipMinDuration remembers that the last exit was
 * stored inside that minimum window, which keeps the row open for later reads. ShowWindow opens a
 * popup detail window bound to the row.
 */
using PrideTo;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using PrideTo.IPRecord.Main.Controls.PlateReader;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Одна запись на панелях отчета
    /// </summary>
    public class PlateReportItem2VM : ViewModelBaseNoDisposable
    {
        protected PlateReportItem2Type _type;
        public Color _color;
        protected PlateItemVM _plateIn;
        protected PlateItemVM _plateOut;
        protected PlateItemVM _plateUnknown;
        protected TimeSpan _duration = new TimeSpan(0);
        protected bool _isClosed;
        /// <summary>
        /// Set when the stored exit came within minduration of the entry; while true, CheckSetIn
        /// absorbs new entries and CheckSetOut replaces the exit instead of closing the row.
        /// </summary>
        private bool _isWaitOutForSkipMinDuration;
        /// <summary>
        /// Puts the first read into the slot matching its direction; any direction other than PD_IN
        /// or PD_OUT goes to PlateUnknown, and that slot setter then sets Type and Duration.
        /// </summary>
        public PlateReportItem2VM(PlateItemVM plate, IPRecordTypes.IPR_PlateDirection direction)
        {
            if (direction == IPRecordTypes.IPR_PlateDirection.PD_IN)
                PlateIn = plate;
            else if (direction == IPRecordTypes.IPR_PlateDirection.PD_OUT)
                PlateOut = plate;
            else
                PlateUnknown = plate;
        }

        #region GUI props

        /// <summary>Тип нашего отчета по плагину</summary>
        public PlateReportItem2Type Type
        {
            get { return _type; }
            set
            {
                if (_type == value) return;
                _type = value;
                // Only PRT_IN_OUT gets a fixed tinted brush; every other type gets a
                // SolidColorBrush with its default color, so complete entry/exit pairs stand out.
                switch (_type)
                {
                    case PlateReportItem2Type.PRT_NULL:
                        BrushColor = new SolidColorBrush();
                        break;
                    case PlateReportItem2Type.PRT_UNKNOWN:
                        BrushColor = new SolidColorBrush();
                        break;
                    case PlateReportItem2Type.PRT_IN:
                        BrushColor = new SolidColorBrush();
                        break;
                    case PlateReportItem2Type.PRT_OUT:
                        BrushColor = new SolidColorBrush();
                        break;
                    case PlateReportItem2Type.PRT_IN_OUT:
                        BrushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE9FFEA"));
                        break;
                }
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Stores only the Color, so each get returns a new brush built from _color, and setting a
        /// brush of equal color raises no notification.
        /// </summary>
        public SolidColorBrush BrushColor
        {
            get { return new SolidColorBrush(_color); }
            set
            {
                if (value.Color == _color)
                    return;
                _color = value.Color;
                OnPropertyChanged("BrushColor");
            }
        }

        /// <summary>Обновить Type по состоянию PlateIn и PlateOut</summary>
        protected void UpdateType()
        {
            // Priority is both IN and OUT, then IN, then OUT, then Unknown; with all slots empty
            // Type keeps its previous value.
            if (PlateIn != null && PlateOut != null)
                Type = PlateReportItem2Type.PRT_IN_OUT;
            else 
            if (PlateIn != null)
                Type = PlateReportItem2Type.PRT_IN;
            else
            if (PlateOut != null)
                Type = PlateReportItem2Type.PRT_OUT;
            else
                if (PlateUnknown != null)
                Type = PlateReportItem2Type.PRT_UNKNOWN;
        }

        /// <summary>Найти нужный номер по его id (внутренний используемый id)</summary>
        public PlateItemVM GetPlateByID(Int64 id)
        {
            // Checks IN, OUT, then Unknown and returns the first slot whose ID matches, or null
            // when none does.
            if (PlateIn != null && PlateIn.ID == id)
                return PlateIn;
            if (PlateOut != null && PlateOut.ID == id)
                return PlateOut;
            if (PlateUnknown != null && PlateUnknown.ID == id)
                return PlateUnknown;
            return null;            
        }

        //Проверить и поменять у номерков AccessNumber (с сервера)
        public void CheckChangeReportAccessNumber(IPRecordTypes.IPR_AccessNumber accnum)
        {
            // Normalizes the server number to upper case and Latin letters so it compares with
            // each plate's GetPlate(false, true) text; every matching slot reloads its access
            // number, not only the first.
            string strnum = PlateTransliteration.Rus2Lat(accnum.Number.ToUpper());
            if (PlateIn != null && PlateIn.GetPlate(false, true) == strnum)
                PlateIn.AccessNumber.Load(accnum, true);
            if (PlateOut != null && PlateOut.GetPlate(false, true) == strnum)
                PlateOut.AccessNumber.Load(accnum, true);
            if (PlateUnknown != null && PlateUnknown.GetPlate(false, true) == strnum)
                PlateUnknown.AccessNumber.Load(accnum, true);
        }
        
        /// <summary>Основной номер, соответствующий виду отчета: PlateIn или PlateOut или PlateUnknown</summary>
        public PlateItemVM Plate
        {
            // Null only when all three slots are empty.
            get {
                if (PlateIn != null)
                    return PlateIn;
                else if (PlateOut != null)
                    return PlateOut;
                else
                    return PlateUnknown;
            }
        }

        public PlateItemVM PlateIn
        {
            get { return _plateIn; }
            protected set
            {
                if (_plateIn == value) return;
                _plateIn = value;
                // Each slot change recomputes Type and Duration and also notifies Plate, because
                // Plate is derived from the three slots.
                UpdateType();
                RecalcDuration();
                OnPropertyChanged("PlateIn");
                OnPropertyChanged("Plate");
            }
        }

        public PlateItemVM PlateOut
        {
            get { return _plateOut; }
            protected set
            {
                if (_plateOut == value) return;
                _plateOut = value;
                UpdateType();
                RecalcDuration();
                OnPropertyChanged("PlateOut");
                OnPropertyChanged("Plate");
            }
        }

        public PlateItemVM PlateUnknown
        {
            get { return _plateUnknown; }
            protected set
            {
                if (_plateUnknown == value) return;
                _plateUnknown = value;
                UpdateType();
                RecalcDuration();
                OnPropertyChanged("PlateUnknown");
                OnPropertyChanged("Plate");
            }
        }

        /// <summary>Длительность между въездом и выездом</summary>
        public TimeSpan Duration
        {
            get { return _duration; }
            protected set
            {
                if (_duration == value) return;
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        /// <summary>Пересчитать Duration после изменения состояние PlateIn or PlateOut</summary>
        protected void RecalcDuration()
        {
            // Zero unless both IN and OUT are set; otherwise OUT time minus IN time, e.g. IN at
            // 10:00 and OUT at 10:25 gives 25 minutes.
            if (PlateOut == null || PlateIn == null)
            {
                Duration = new TimeSpan(0);
                return;
            }
            Duration = PlateOut.Time - PlateIn.Time;
        }

        /// <summary>Запись завершена</summary>
        public bool IsClosed
        {
            get { return _isClosed; }
            protected set
            {
                if (_isClosed == value)
                    return;
                _isClosed = value;
                OnPropertyChanged("IsClosed");
            }
        }

        #endregion

        #region PlateReport IN OUT functions

        /// <summary>Вывод из условию проверки на minduration</summary>
        protected bool CheckSkipMinDuration(PlateItemVM pltvm, IPRecordTypes.IPR_PlateDirection direction, TimeSpan minduration)
        {
            // Answers whether the new read comes within minduration of the row's existing read,
            // that is, belongs to the same wave of repeated reads.
            if (minduration.Ticks == 0)
                return false; //Нет дополнительной минимальной длительности - не работает
            if (direction == IPRecordTypes.IPR_PlateDirection.PD_OUT)
            {
                if (PlateIn != null)
                    return (pltvm.Time - PlateIn.Time) < minduration;
                //IN is Unknown
                if (PlateUnknown != null && PlateUnknown.Time < pltvm.Time)
                {
                    // Not a pure check: for an exit read with no entry, an earlier Unknown read is
                    // promoted to PlateIn here, changing Type and Duration even if the caller then
                    // stores nothing. Example: minduration 30 s, Unknown at 10:00:00, OUT at
                    // 10:00:20 gives 20 s < 30 s, so true.
                    PlateIn = PlateUnknown;
                    PlateUnknown = null;
                    return (pltvm.Time - PlateIn.Time) < minduration;
                }
            }
            if (direction == IPRecordTypes.IPR_PlateDirection.PD_IN)
            {
                if (PlateIn != null)
                    return (pltvm.Time - PlateIn.Time) < minduration;
            }
            if (direction == IPRecordTypes.IPR_PlateDirection.PD_UNKNOWN)
            {
                // For an unknown read only a one-sided row counts: before a lone exit it is
                // compared to that exit, after a lone entry to that entry; a row with both reads
                // gives false.
                if (PlateIn == null && PlateOut != null)
                    if (pltvm.Time <= PlateOut.Time)
                        return (PlateOut.Time - pltvm.Time) < minduration;
                if (PlateOut == null && PlateIn != null && pltvm.Time > PlateIn.Time)
                    return (pltvm.Time - PlateIn.Time) < minduration;
            }
            return false;
        }

        /// <summary>Попытка записать Unknown</summary>
        public PlateReportSetResultType CheckSetUnknown(PlateItemVM pltvmunk, TimeSpan minduration, TimeSpan maxduration, bool isignoreunknown)
        {
            // Resolves any pending Unknown against the current slots first, so the checks below
            // see an up-to-date IN/OUT state.
            CheckUnknown();
            bool wavestand = CheckSkipMinDuration(pltvmunk, IPRecordTypes.IPR_PlateDirection.PD_UNKNOWN, minduration);
            // When unknown reads are ignored, this read is never stored: it is absorbed while the
            // row is in a wave or waiting for its exit, otherwise it closes the row.
            if (isignoreunknown)
            {
                //нужно выйти или попасть в волну и ждать выход
                if (wavestand || _isWaitOutForSkipMinDuration)
                    return PlateReportSetResultType.PRTSR_FULLIGNORE;
                Close();
                return PlateReportSetResultType.PRTSR_CLOSE;
            }
            //При отсутсвии IN и OUT записать Unknown
            if (PlateIn == null && PlateOut == null)
            {
                PlateUnknown = pltvmunk;
                return PlateReportSetResultType.PRTSR_SAVE;
            }
            //IN и дополнительно уложились в maxdurations
            if (PlateIn == null && PlateOut != null && pltvmunk.Time < PlateOut.Time)
                if (maxduration.Ticks == 0 || (PlateOut.Time - pltvmunk.Time) <= maxduration)
                {
                    // A zero maxduration means no limit. Example: maxduration 1 h, OUT at 12:00
                    // and the unknown read at 11:30 gives 30 min, so it becomes the entry.
                    PlateIn = pltvmunk;
                    return PlateReportSetResultType.PRTSR_SAVE;
                }
            if (PlateOut == null && PlateIn != null && pltvmunk.Time > PlateIn.Time)
                if (maxduration.Ticks == 0 || (pltvmunk.Time - PlateIn.Time) <= maxduration)
                {
                    // Stored as the exit; if it came inside minduration of the entry, the row now
                    // waits for a later exit.
                    PlateOut = pltvmunk;
                    _isWaitOutForSkipMinDuration = wavestand;
                    return PlateReportSetResultType.PRTSR_SAVE;
                }
            // Outside any wave and not waiting, the read cannot belong to this row, so the row
            // closes.
            if (!wavestand && !_isWaitOutForSkipMinDuration)
            {
                Close();
                return PlateReportSetResultType.PRTSR_CLOSE;
            }
            //Ждем выход или попали в волну
            if (PlateIn != null)
            {
                // Reached only while waiting or in a wave: a later read within maxduration is
                // stored as the exit, replacing any earlier one, so the row stays open on that
                // wave.
                if (pltvmunk.Time > PlateIn.Time)
                    if (maxduration.Ticks == 0 || (pltvmunk.Time - PlateIn.Time) <= maxduration)
                    {
                        PlateOut = pltvmunk;
                        _isWaitOutForSkipMinDuration = wavestand;
                        return PlateReportSetResultType.PRTSR_SAVE;
                    }
                //Мы вышли за maxduration
                Close();
                return PlateReportSetResultType.PRTSR_CLOSE;
            }
            //PlateIn не задан или мы попали в волну minduration - вернем его
            return PlateReportSetResultType.PRTSR_FULLIGNORE;
        }

        /// <summary>Попытка записать OUT</summary>
        public PlateReportSetResultType CheckSetOut(PlateItemVM pltvm, TimeSpan minduration, TimeSpan maxduration, bool isignoreunknown)
        {
            // Unknown reads are resolved only when they are not ignored; with isignoreunknown a
            // pending Unknown instead closes the row below.
            if (!isignoreunknown)
                CheckUnknown();
            bool wavestand = CheckSkipMinDuration(pltvm, IPRecordTypes.IPR_PlateDirection.PD_OUT, minduration);
            // Outside a wave, an exit closes a row that already has a settled exit, and also one
            // that comes more than maxduration after the entry. Example: IN at 10:00, maxduration
            // 1 h, OUT at 11:30 gives 90 min > 60 min, so PRTSR_CLOSE.
            if (!wavestand)
            {
                //Записан выход
                if (PlateOut != null && !_isWaitOutForSkipMinDuration)
                {
                    Close();
                    return PlateReportSetResultType.PRTSR_CLOSE;
                }
                //Превышение длительности
                if (maxduration.Ticks != 0 && PlateIn != null && (pltvm.Time - PlateIn.Time) > maxduration)
                {
                    Close();
                    return PlateReportSetResultType.PRTSR_CLOSE;
                }
            }
            //Анонс сажает не на то место - выходим - так может был проезд мимо анонса
            if (isignoreunknown && PlateUnknown != null)
            {
                Close();
                return PlateReportSetResultType.PRTSR_CLOSE;
            }
            // Otherwise the read becomes the exit, replacing an earlier one while waiting or in a
            // wave, and the waiting flag follows whether this read was inside minduration.
            PlateOut = pltvm;
            _isWaitOutForSkipMinDuration = wavestand;
            return PlateReportSetResultType.PRTSR_SAVE;
        }

        /// <summary>Попытка записать IN</summary>
        public PlateReportSetResultType CheckSetIn(PlateItemVM pltvm, TimeSpan minduration, bool isignoreunknown)
        {
            if (!isignoreunknown)
                CheckUnknown();
            // An entry read is never stored in an existing row: it is absorbed when inside
            // minduration of the entry or while waiting for the exit, and otherwise closes the
            // row. Example: minduration 30 s, IN at 10:00:00, new IN at 10:00:10 gives
            // PRTSR_FULLIGNORE.
            if (CheckSkipMinDuration(pltvm, IPRecordTypes.IPR_PlateDirection.PD_IN, minduration))
                return PlateReportSetResultType.PRTSR_FULLIGNORE;
            if (_isWaitOutForSkipMinDuration)
                return PlateReportSetResultType.PRTSR_FULLIGNORE; //Ждем когда выедем
            Close();
            return PlateReportSetResultType.PRTSR_CLOSE;
        }

        /// <summary>Закрыть запись</summary>
        public void Close()
        {
            // Closing clears neither the slots nor the waiting flag; the following CheckUnknown
            // gives a pending Unknown read its final direction when the slots allow it.
            IsClosed = true;
            CheckUnknown();
        }

        /// <summary>После обработки определяем направление для Unknown, если необходимо</summary>
        protected bool CheckUnknown()
        {
            // An Unknown read becomes the entry when only an exit exists and it is not later than
            // that exit, or the exit when only an entry exists and it is strictly later; in every
            // other case it stays Unknown and false is returned.
            if (PlateUnknown != null)
            {
                if (PlateIn == null && PlateOut != null)
                    if (PlateUnknown.Time <= PlateOut.Time)
                    {
                        PlateIn = PlateUnknown;
                        PlateUnknown = null;
                        return true;
                    }
                if (PlateOut == null && PlateIn != null)
                    if (PlateUnknown.Time > PlateIn.Time)
                    {
                        PlateOut = PlateUnknown;
                        PlateUnknown = null;
                        return true;
                    }
            }
            return false;
        }

        #endregion
        #region Commands

        private DelegateCommand<ListView> _showWindowCommand;

        public ICommand ShowWindowCommand
        {
            get
            {
                // Created on first read; the command is typed for ListView while ShowWindow
                // accepts any ItemsControl, which ListView derives from.
                if (_showWindowCommand == null)
                    _showWindowCommand = new DelegateCommand<ListView>(ShowWindow);
                return _showWindowCommand;
            }
        }

        public void ShowWindow(ItemsControl listv)
        {
            // Opens a non-modal, topmost tool window centered on screen, showing this row through
            // PlateReportWindowControl and handing it the list control passed in.
            Window window = new Window();
            PlateReportWindowControl plateWindow = new PlateReportWindowControl();
            window.Content = plateWindow;
            plateWindow.DataContext = this;
            plateWindow.IntPlateList = listv;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.WindowStyle = WindowStyle.ToolWindow;
            window.Topmost = true;
            window.ShowInTaskbar = false;
            // Tag marks the window as already closing, so the Deactivated handler, which can fire
            // during closing, does not call Close a second time.
            window.Closing += (sender, e) =>
                                  {
                                      var window1 = sender as Window;
                                      if (window1 != null)
                                          window1.Tag = true;
                                  };
            // Closes the popup when it loses focus, except while the plate's server reports a
            // visible alert window, so an alert appearing does not dismiss it.
            window.Deactivated += (sender, e) =>
                                      {
                                          if (Plate != null && Plate.CameraPlate.Server != null && Plate.CameraPlate.Server.Main.IsVisibleAlertWindow())
                                              return;
                                          var window1 = sender as Window;
                                          if (window1 != null && window1.Tag == null) window1.Close();
                                      };
            // Escape closes the window directly.
            window.KeyDown += (sender, e) =>
                                  {
                                      var window1 = sender as Window;
                                      if (window1 == null)
                                          return;
                                      if (e.Key == Key.Escape)
                                      {
                                          window1.Close();
                                      }
                                  };
            window.Show();
        }

        #endregion
    }
}

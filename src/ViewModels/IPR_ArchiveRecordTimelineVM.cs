/*
 * Wraps one archive record returned by the server for display on the timeline, copying its start,
 * stop, reason, record number and active flag once at construction. The reason, number and two
 * flags raise property-change notifications only when the value actually changes, while the start
 * and stop times change silently. ArchiveVideoVM searches a list of these for the first active
 * entry whose AbsoluteStop reaches a play time, then uses its NumRecord and AbsoluteStart.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс обертка для информации о вхождении в архив
    /// </summary>
    public class IPR_ArchiveRecordTimelineVM : ViewModelBaseNoDisposable
    {
        private bool _isActive = false;
        private bool _isCurPlaying = false;

        private MS_DeviceRecordMode _reason;
        private long _numRecord;

        private long _absoluteStart;
        private long _absoluteStop;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="rec"></param>
        public IPR_ArchiveRecordTimelineVM(IPR_ArchiveRecord rec)
        {
            // For the first record, Start may already have been raised to the search's FromTime by
            // ArchiveVideoVM.FixStartFirstRecord.
            AbsoluteStart = rec.Start;
            AbsoluteStop = rec.Stop;
            Reason = rec.Reason;
            NumRecord = rec.Recnumber;
            // IsCurPlaying is not set here and stays false until a caller sets it.
            IsActive = rec.Isactive;
        }

        /// <summary>
        /// Показывает belongingarchive = 1. True - если 1
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // ArchiveVideoVM skips records whose IsActive is false when choosing a record to
                // play.
                if (_isActive == value) return;
                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Показывает, что текущее время проигрывания в данной записи
        /// </summary>
        public bool IsCurPlaying
        {
            get { return _isCurPlaying; }
            set
            {
                if (_isCurPlaying == value) return;
                _isCurPlaying = value;
                OnPropertyChanged("IsCurPlaying");
            }
        }

        /// <summary>
        /// Причина записи
        /// </summary>
        public MS_DeviceRecordMode Reason
        {
            get { return _reason; }
            protected set
            {
                if (_reason == value) return;
                _reason = value;
                OnPropertyChanged("Reason");
            }
        }

        /// <summary>
        /// Номер записи в архиве
        /// </summary>
        public long NumRecord
        {
            get { return _numRecord; }
            protected set
            {
                if (_numRecord == value) return;
                _numRecord = value;
                OnPropertyChanged("NumRecord");
            }
        }

        /// <summary>
        /// абсолютное время начала записи
        /// </summary>
        public long AbsoluteStart
        {
            get { return _absoluteStart; }
            protected set
            {
                // ArchiveVideoVM compares this with DateTime.Ticks and builds a DateTime from it,
                // so it holds ticks; no change notification is raised, so bindings do not see
                // later changes.
                if (_absoluteStart == value) return;
                _absoluteStart = value;
            }
        }

        /// <summary>
        /// абсолютное время окончания записи
        /// </summary>
        public long AbsoluteStop
        {
            get { return _absoluteStop; }
            protected set
            {
                // Also compared with DateTime.Ticks by ArchiveVideoVM, and likewise raises no
                // change notification.
                if (_absoluteStop == value) return;
                _absoluteStop = value;
            }
        }
    }
}

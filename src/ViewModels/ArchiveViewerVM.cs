/*
 * Drives an archive viewing screen: it chooses a recording device, owns one ArchiveVideoVM for
 * that device and at most one FilePlayerVM, and exposes lazily created commands for playback,
 * period selection, search and export. SearchParam is a single object shared by reference with the
 * current ArchiveVideoVM, so period and date edits here change the parameters that later searches
 * send. Leaving the view or switching devices stores the last nonzero playback position in
 * _savePlaydt, and each later search passes it along. The search and export-history panel flags
 * are kept opposite, and each drives ArchiveViewerState, which closes the file player or pauses
 * playback. StringEventArgs is a small EventArgs that carries one string.
 */
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Archive;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Helpers;
using System.Windows.Threading;
using WPFMediaKit.DirectShow.Controls;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class ArchiveViewerVM : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Current panel mode. Change it only through ArchiveViewerState so that its close and
        /// pause side effects run.
        /// </summary>
        protected EArchiveViewerState _archiveViewerState;
        private bool _isShowExportHistoryPanel;
        private bool _isShowControls;
        private bool _isShowTimeline;

        /// <summary>
        /// Last playback position, saved only when its ticks are nonzero. It is handed to
        /// ArchiveVideoVM searches so playback can resume near the same moment after a device
        /// switch or re-entry.
        /// </summary>
        protected DateTime _savePlaydt;

        /// <summary>
        /// The selected device and the players this view model owns. ArchiveVMobj is rebuilt
        /// whenever DeviceView changes to a different device.
        /// </summary>
        protected DeviceVM _deviceView;
        protected ArchiveVideoVM _archiveVMobj;
        protected FilePlayerVM _filePlayerVMobj;

        private bool _isExportMode;
        private DateTime _exportFromDateTime;
        private DateTime _exportToDateTime;
        /// <summary>
        /// Always recomputed as To minus From when either endpoint changes, so it is negative while
        /// From is later than To.
        /// </summary>
        protected TimeSpan _exportDuration;

        /// <summary>
        /// Export content flags. IsVideoAudioExport and IsOnlyVideoExport are kept opposite, and
        /// only-audio is set on its own.
        /// </summary>
        protected bool _isOnlyVideoExport;
        protected bool _isOnlyAudioExport;

        /// <summary>
        /// When switched on, this copies the player's current time into ViewDateTime once.
        /// </summary>
        private bool _isSyncViewPlay;

        private DateTime _viewDateTime;

        /// <summary>
        /// The selected period and its range. _fromTime and _toTime mirror SearchParam.FromTime and
        /// ToTime, which are stored as ticks.
        /// </summary>
        private EJournalPeriod _journalPeriod;
        private DateTime _fromTime;
        private DateTime _toTime;

        private DelegateCommand<FilePlayerVM> _createGraphPlayCommand;
        private DelegateCommand _playFileCommand;
        private DelegateCommand _pauseFileCommand;
        private DelegateCommand _stopFileCommand;
        private DelegateCommand _closeFileCommand;

        private DelegateCommand _startExportCommand;
        private DelegateCommand _showExportWindowCommand;
        private DelegateCommand<bool> _setExportModeCommand;

        private DelegateCommand _archivePeriodTodayCommand;
        private DelegateCommand archivePeriodYesterdayCommand;
        private DelegateCommand archivePeriodWeekCommand;
        private DelegateCommand archivePeriodMonthCommand;

        private DelegateCommand<IPR_ArchiveSearchParam> _asyncSearchCommand;

        private DelegateCommand _playCommand;
        private DelegateCommand _playFwdCommand;
        private DelegateCommand _playBkwCommand;
        private DelegateCommand _pauseCommand;
        private DelegateCommand _stopCommand;

        /// <summary>
        /// The search panel is shown at first and export history is hidden, which matches the rule
        /// that keeps the two flags opposite.
        /// </summary>
        private bool _isShowSearchPanel = true;

        /// <summary>
        /// Export defaults to video plus audio, so only-video starts false.
        /// </summary>
        protected bool _isVideoAudioExport = true;

        /// <summary>
        /// One hour by default. This class only stores and publishes the value.
        /// </summary>
        private TimeSpan _mediumRange = new TimeSpan(1, 0, 0);
        #endregion

        #region Properties

        public GeneralViewModel GeneralVM { get; set; }

        public EArchiveViewerState ArchiveViewerState
        {
            get
            {
                return _archiveViewerState;
            }
            protected set
            {
                // The guard stops the side effects below from running again when the same state is
                // assigned.
                if (_archiveViewerState == value)
                    return;

                _archiveViewerState = value;

                // Entering search closes any open file player. Entering export history pauses
                // archive playback. Other states change nothing else.
                switch (_archiveViewerState)
                {
                    case EArchiveViewerState.ARCHIVE_SEARCH:
                        CloseFile();
                        break;
                    case EArchiveViewerState.EXPORT_HISTORY:
                        Pause();
                        break;
                }
                OnPropertyChanged("ArchiveViewerState");
            }
        }

        public bool IsShowSearchPanel
        {
            get
            {
                return _isShowSearchPanel;
            }
            set
            {
                // The field is written before the other panel flag is changed. When that flag's
                // setter sets this property back, the value already matches and the guard returns,
                // so the pair cannot recurse.
                if (_isShowSearchPanel == value)
                    return;

                _isShowSearchPanel = value;

                // Trace: search panel false to true sets the field, switches the state to
                // ARCHIVE_SEARCH, and sets export history to false. Its setter then sets
                // IsShowSearchPanel = true, which returns at the guard. Setting this to false only
                // turns export history on, and export history sets the state.
                if (_isShowSearchPanel)
                    ArchiveViewerState = EArchiveViewerState.ARCHIVE_SEARCH;

                IsShowExportHistoryPanel = !_isShowSearchPanel;

                OnPropertyChanged("IsShowSearchPanel");
            }
        }

        public bool IsShowExportHistoryPanel
        {
            get
            {
                return _isShowExportHistoryPanel;
            }
            set
            {
                if (_isShowExportHistoryPanel == value)
                    return;

                // This mirrors IsShowSearchPanel. Turning it on switches the state to
                // EXPORT_HISTORY, which pauses playback, and turns the search panel off.
                _isShowExportHistoryPanel = value;

                if (_isShowExportHistoryPanel)
                    ArchiveViewerState = EArchiveViewerState.EXPORT_HISTORY;

                IsShowSearchPanel = !_isShowExportHistoryPanel;

                OnPropertyChanged("IsShowExportHistoryPanel");
            }
        }

        public bool IsShowControls
        {
            get
            {
                return _isShowControls;
            }
            set
            {
                if (_isShowControls == value)
                    return;

                _isShowControls = value;
                OnPropertyChanged("IsShowControls");
            }
        }

        public bool IsShowTimeline
        {
            get
            {
                return _isShowTimeline;
            }
            set
            {
                if (_isShowTimeline == value)
                    return;

                _isShowTimeline = value;

                OnPropertyChanged("IsShowTimeline");
            }
        }

        public IPR_ArchiveSearchParam SearchParam { get; set; }

        public DeviceVM DeviceView
        {
            get
            {
                return _deviceView;
            }
            set
            {
                // Reassigning the same device, as BeginView does, keeps the existing
                // ArchiveVideoVM and only runs its search again from the saved position.
                if (_deviceView == value)
                {
                    if (ArchiveVMobj != null)
                    {
                        ArchiveVMobj.AsyncSearch(ArchiveVMobj.SearchParam, _savePlaydt);
                    }
                    return;
                }

                // Tear down the old player before replacing it. Its position is kept only when it
                // has nonzero ticks, then the back reference is cleared and the player is
                // disposed.
                if (ArchiveVMobj != null)
                {
                    if (ArchiveVMobj.Element.CurrentDateTime.Ticks != 0)
                        _savePlaydt = ArchiveVMobj.Element.CurrentDateTime;

                    ArchiveVMobj.CloseElement();
                    ArchiveVMobj.ArchiveViewerVM = null;
                    ArchiveVMobj.Dispose();
                    ArchiveVMobj = null;
                }

                _deviceView = value;
                if (_deviceView != null)
                {
                    // The new player gets this exact SearchParam instance with Id set to its
                    // device, so later period changes here also affect its searches. The element
                    // is created before the first search is started.
                    ArchiveVMobj = new ArchiveVideoVM(_deviceView);
                    ArchiveVMobj.ArchiveViewerVM = this;

                    SearchParam.Id = ArchiveVMobj.Device.ID;
                    ArchiveVMobj.SearchParam = SearchParam;
                    ArchiveVMobj.CreateElement();

                    ArchiveVMobj.AsyncSearch(ArchiveVMobj.SearchParam, _savePlaydt);
                }
                else
                {
                    // No device is selected, for example when BeginView finds no match, so the
                    // timeline is hidden.
                    IsShowTimeline = false;
                }

                OnPropertyChanged("DeviceView");
            }
        }

        public ArchiveVideoVM ArchiveVMobj
        {
            get
            {
                return _archiveVMobj;
            }
            protected set
            {
                if (_archiveVMobj == value)
                    return;
                _archiveVMobj = value;

                OnPropertyChanged("ArchiveVMobj");
            }
        }

        public FilePlayerVM FilePlayerVMobj
        {
            get
            {
                return _filePlayerVMobj;
            }
            protected set
            {
                if (_filePlayerVMobj == value)
                    return;
                // The previous player is closed and disposed whenever a different one, or null, is
                // assigned, so callers only need to assign.
                if (FilePlayerVMobj != null)
                {
                    FilePlayerVMobj.CloseElement();
                    FilePlayerVMobj.Dispose();
                }
                _filePlayerVMobj = value;
                OnPropertyChanged("FilePlayerVMobj");
            }
        }

        public bool IsExportMode
        {
            get
            {
                return _isExportMode;
            }
            set
            {
                // There is no equality guard, so every assignment raises the change notification.
                _isExportMode = value;
                OnPropertyChanged("IsExportMode");
            }
        }

        public DateTime ExportFromDateTime
        {
            get
            {
                return _exportFromDateTime;
            }
            set
            {
                if (_exportFromDateTime == value)
                    return;

                _exportFromDateTime = value;
                // Example: To = 10:05:00 and From set to 10:00:00 gives 5 minutes. If From is set
                // first while To still has zero ticks, the duration is briefly negative.
                ExportDuration = new TimeSpan(_exportToDateTime.Ticks - _exportFromDateTime.Ticks);

                OnPropertyChanged("ExportFromDateTime");
            }
        }

        public DateTime ExportToDateTime
        {
            get
            {
                return _exportToDateTime;
            }
            set
            {
                if (_exportToDateTime == value)
                    return;

                _exportToDateTime = value;
                ExportDuration = new TimeSpan(_exportToDateTime.Ticks - _exportFromDateTime.Ticks);

                OnPropertyChanged("ExportToDateTime");
            }
        }

        public TimeSpan ExportDuration
        {
            get
            {
                return _exportDuration;
            }
            protected set
            {
                _exportDuration = value;
                OnPropertyChanged("ExportDuration");
            }
        }

        public bool IsVideoAudioExport
        {
            get
            {
                return _isVideoAudioExport;
            }
            set
            {
                _isVideoAudioExport = value;
                // The backing fields are written directly, so the paired flag flips without
                // calling its setter, and both notifications are raised here.
                _isOnlyVideoExport = !value;
                OnPropertyChanged("IsVideoAudioExport");
                OnPropertyChanged("IsOnlyVideoExport");
            }

        }

        public bool IsOnlyVideoExport
        {
            get
            {
                return _isOnlyVideoExport;
            }
            set
            {
                _isOnlyVideoExport = value;
                _isVideoAudioExport = !value;
                OnPropertyChanged("IsOnlyVideoExport");
                OnPropertyChanged("IsVideoAudioExport");
            }

        }

        public bool IsOnlyAudioExport
        {
            get
            {
                return _isOnlyAudioExport;
            }
            set
            {
                _isOnlyAudioExport = value;
                OnPropertyChanged("IsOnlyAudioExport");
            }
        }

        public bool IsSyncViewPlay
        {
            get
            {
                return _isSyncViewPlay;
            }
            set
            {
                _isSyncViewPlay = value;
                // Switching sync off leaves ViewDateTime at its last value.
                if (_isSyncViewPlay)
                {
                    if (ArchiveVMobj != null && ArchiveVMobj.Element != null)
                    {
                        ViewDateTime = ArchiveVMobj.Element.CurrentDateTime;
                    }
                }
                OnPropertyChanged("IsSyncViewPlay");
            }
        }

        public DateTime ViewDateTime
        {
            get
            {
                return _viewDateTime;
            }
            set
            {
                if (_viewDateTime == value)
                    return;

                _viewDateTime = value;

                OnPropertyChanged("ViewDateTime");
            }
        }

        public TimeSpan MediumRange
        {
            get
            {
                return _mediumRange;
            }
            set
            {
                _mediumRange = value;
                OnPropertyChanged("MediumRange");
            }
        }

        public EJournalPeriod ArchivePeriod
        {
            get
            {
                return _journalPeriod;
            }
            set
            {
                if (value == _journalPeriod)
                    return;

                _journalPeriod = value;

                // This runs after the field is updated. For Свой, no case matches, so the range
                // stays as it was edited.
                SetArchivePeriod();

                OnPropertyChanged("ArchivePeriod");
            }
        }

        /// <summary>
        /// Moves a midnight value to the last second of the same day, for example 00:00:00 to
        /// 23:59:59. A value with a time part carries past midnight, so 14:00:00 becomes 13:59:59
        /// on the next day.
        /// </summary>
        protected DateTime Add23H59M59Sec(DateTime dt)
        {
            return (dt.AddHours(23).AddMinutes(59).AddSeconds(59));
        }

        /// <summary>
        /// Writes the backing fields and SearchParam directly rather than using the FromTime and
        /// ToTime setters. Those setters would switch the period to Свой, and ToTime would add
        /// 23:59:59 a second time.
        /// </summary>
        private void SetArchivePeriod()
        {
            switch (_journalPeriod)
            {
                case EJournalPeriod.Сегодня:
                    _fromTime = DateTime.Today;
                    _toTime = Add23H59M59Sec(FromTime);
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
                case EJournalPeriod.Вчера:
                    // Yesterday runs from 00:00:00 to 23:59:59 of the day before today.
                    _fromTime = DateTime.Today.AddDays(-1);
                    _toTime = Add23H59M59Sec(FromTime);
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
                // Today minus six days gives seven calendar days including today. For example, if
                // today is the 10th, the range runs from the 4th at 00:00:00 to the 10th at
                // 23:59:59.
                case EJournalPeriod.Неделя:
                    _fromTime = DateTime.Today.AddDays(-6);
                    _toTime = FromTime.AddDays(6);
                    _toTime = Add23H59M59Sec(_toTime);
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
                // Example: on the 15th, AddMonths(-1) gives the 15th of the previous month and
                // AddDays(1) gives the 16th. The end is one month after that start, set to
                // 23:59:59.
                case EJournalPeriod.Месяц:
                    _fromTime = DateTime.Today.AddMonths(-1);
                    _fromTime = _fromTime.AddDays(1);
                    _toTime = FromTime.AddMonths(1);
                    _toTime = Add23H59M59Sec(_toTime);
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
            }
        }

        public DateTime FromTime
        {
            get
            {
                return _fromTime;
            }
            set
            {
                if (value == _fromTime)
                    return;

                // A manual start date switches the period to Свой, which recomputes nothing, and
                // then pushes the new ticks into the shared SearchParam.
                _fromTime = value;
                ArchivePeriod = EJournalPeriod.Свой;

                SearchParam.FromTime = _fromTime.Ticks;

                OnPropertyChanged("FromTime");
            }
        }

        public DateTime ToTime
        {
            get
            {
                return _toTime;
            }
            set
            {
                // The picked date is expanded to the end of its day before the comparison, so
                // picking the same date again changes nothing. Picking a date at midnight stores
                // 23:59:59 of that day.
                value = Add23H59M59Sec(value);
                if (value == _toTime)
                    return;

                _toTime = value;
                ArchivePeriod = EJournalPeriod.Свой;

                SearchParam.ToTime = _toTime.Ticks;

                OnPropertyChanged("ToTime");
            }
        }
        #endregion


        public ArchiveViewerVM(GeneralViewModel parent)
        {
            // SearchParam must exist before ArchivePeriod is set, because SetArchivePeriod writes
            // the range into it.
            if (parent == null)
                throw new ArgumentNullException("parent");

            GeneralVM = parent;

            SearchParam = new IPR_ArchiveSearchParam();

            ArchivePeriod = EJournalPeriod.Сегодня;
        }


        /// <summary>
        /// On first entry, this picks the first device whose server is a video recorder and whose
        /// protocol is not RTSP, and it may pick null. Later entries reassign the same device to
        /// reach the setter's re-search branch with the saved position.
        /// </summary>
        public void BeginView()
        {
            if(DeviceView == null)
                DeviceView = GeneralVM.MainVM.CombinedDeviceList.FirstOrDefault(d => d.Server.Capabilities.IsVideoRecorder && d.Protocol != IPR_ProtocolType.RTSP );
            else
                DeviceView = DeviceView;

            IsShowControls = true;
        }

        /// <summary>
        /// The ArchiveVideoVM is closed but kept, so the next BeginView can search again on it. Any
        /// open file player is closed and released.
        /// </summary>
        public void EndView()
        {
            IsShowControls = false;

            if (ArchiveVMobj != null)
            {
                if (ArchiveVMobj.Element.CurrentDateTime.Ticks != 0)
                    _savePlaydt = ArchiveVMobj.Element.CurrentDateTime;

                ArchiveVMobj.CloseElement();
            }

            if(FilePlayerVMobj != null)
                CloseFile();
        }

        public ICommand CreateGraphPlayCommand
        {
            get
            {
                if (_createGraphPlayCommand == null)
                {
                    _createGraphPlayCommand = new DelegateCommand<FilePlayerVM>(CreateGraphPlay);
                }
                return _createGraphPlayCommand;
            }
        }

        /// <summary>
        /// Assigning the player releases any previous one. The new player's element is closed
        /// before its graph is built, so one instance can be started again. A null argument only
        /// releases the old player.
        /// </summary>
        public void CreateGraphPlay(FilePlayerVM player)
        {
            FilePlayerVMobj = player;
            if (FilePlayerVMobj != null)
            {
                FilePlayerVMobj.CloseElement();
                FilePlayerVMobj.CreateSourceGraph();
                FilePlayerVMobj.Play();
            }
        }

        public ICommand PlayFileCommand
        {
            get
            {
                if (_playFileCommand == null)
                {
                    _playFileCommand = new DelegateCommand(PlayFile);
                }
                return _playFileCommand;
            }
        }

        /// <summary>
        /// These file commands forward to the open file player and do nothing when none is open.
        /// </summary>
        public void PlayFile()
        {
            if(FilePlayerVMobj != null)
                FilePlayerVMobj.Play();
        }

        public ICommand PauseFileCommand
        {
            get
            {
                if (_pauseFileCommand == null)
                {
                    _pauseFileCommand = new DelegateCommand(PauseFile);
                }
                return _pauseFileCommand;
            }
        }

        public void PauseFile()
        {
            if (FilePlayerVMobj != null)
                FilePlayerVMobj.Pause();
        }

        public ICommand StopFileCommand
        {
            get
            {
                if (_stopFileCommand == null)
                {
                    _stopFileCommand = new DelegateCommand(StopFile);
                }
                return _stopFileCommand;
            }
        }

        public void StopFile()
        {
            if (FilePlayerVMobj != null)
                FilePlayerVMobj.Stop();
        }

        public ICommand CloseFileCommand
        {
            get
            {
                if (_closeFileCommand == null)
                {
                    _closeFileCommand = new DelegateCommand(CloseFile);
                }
                return _closeFileCommand;
            }
        }

        /// <summary>
        /// CloseElement runs here, and then the property setter runs CloseElement again and Dispose
        /// when the player is set to null.
        /// </summary>
        public void CloseFile()
        {
            if (FilePlayerVMobj != null)
            {
                FilePlayerVMobj.CloseElement();
                FilePlayerVMobj = null;
            }
        }

        public ICommand StartExportCommand
        {
            get
            {
                if (_startExportCommand == null)
                {
                    _startExportCommand = new DelegateCommand(StartExport);
                }

                return _startExportCommand;
            }
        }

        /// <summary>
        /// Builds a new search parameter object rather than the shared SearchParam, so export
        /// ranges never change the viewer's search range. Each export gets a fresh GUID string as
        /// its id.
        /// </summary>
        public void StartExport()
        {
            if (ArchiveVMobj == null)
            {
                Log.Warn("Параметр ArchiveVMobj == null");
                return;
            }

            ExportVideoVM exp = new ExportVideoVM(ArchiveVMobj.Device);
            exp.IsVideoAudioExport = IsVideoAudioExport;
            exp.IsOnlyVideoExport = IsOnlyVideoExport;
            exp.IsOnlyAudioExport = IsOnlyAudioExport;

            IPR_ArchiveSearchParam param = new IPR_ArchiveSearchParam();

            param.FromTime = ExportFromDateTime.Ticks;

            param.ToTime = ExportToDateTime.Ticks;

            param.Id = SearchParam.Id;
            param.Archive_viewer_id = SearchParam.Archive_viewer_id;
            param.Archive_export_id = Guid.NewGuid().ToString();

            // The export is listed only when its start reports success. A failed start is not kept
            // anywhere here.
            if (exp.StartExport(param, GeneralVM.MainVM.MainExport.ExportPath))
            {
                GeneralVM.MainVM.MainExport.ExportVideoList.Add(exp);
            }
        }

        public ICommand ShowExportWindowCommand
        {
            get
            {
                if (_showExportWindowCommand == null)
                {
                    _showExportWindowCommand = new DelegateCommand(ShowExportWindow);
                }

                return _showExportWindowCommand;
            }
        }

        /// <summary>
        /// Sets a default five-minute range before opening the dialog. Example: position 12:00:00
        /// gives 11:59:59 to 12:04:59, a duration of 5:00. Without a position, the range starts at
        /// the search range start. Without a player, the previous range is kept.
        /// </summary>
        public void ShowExportWindow()
        {
            if (ArchiveVMobj != null)
            {
                if (ArchiveVMobj.Element.CurrentDateTime.Ticks != 0)
                {
                    ExportFromDateTime = ArchiveVMobj.Element.CurrentDateTime.AddSeconds(-1);

                    ExportToDateTime = ArchiveVMobj.Element.CurrentDateTime.AddMinutes(4).AddSeconds(59);
                }
                else
                {
                    ExportFromDateTime = new DateTime(SearchParam.FromTime);
                    ExportToDateTime = new DateTime(SearchParam.FromTime).AddMinutes(5);
                }
            }

            // The modal window binds to this instance, so its export fields and StartExportCommand
            // act on this view model. ShowDialog blocks until the window closes.
            new ExportVideoWindow
            {
                DataContext = this,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = WindowState.Normal
            }.ShowDialog();
        }

        public ICommand SetExportModeCommand
        {
            get
            {
                if (_setExportModeCommand == null)
                {
                    _setExportModeCommand = new DelegateCommand<bool>(SetExportMode);
                }
                return _setExportModeCommand;
            }
        }

        public void SetExportMode(bool exportmode)
        {
            IsExportMode = exportmode;
        }

        public ICommand ArchivePeriodTodayCommand
        {
            get
            {
                if (_archivePeriodTodayCommand == null)
                {
                    _archivePeriodTodayCommand = new DelegateCommand(ArchivePeriodToday);
                }

                return _archivePeriodTodayCommand;
            }
        }

        /// <summary>
        /// Setting the period rewrites SearchParam before the search starts. If the period was
        /// already selected, the setter returns early but the search still runs with the current
        /// range.
        /// </summary>
        public void ArchivePeriodToday()
        {
            ArchivePeriod = EJournalPeriod.Сегодня;

            AsyncSearch(SearchParam);
        }

        public ICommand ArchivePeriodYesterdayCommand
        {
            get
            {
                if (archivePeriodYesterdayCommand == null)
                {
                    archivePeriodYesterdayCommand = new DelegateCommand(ArchivePeriodYesterday);
                }
                return archivePeriodYesterdayCommand;
            }
        }

        public void ArchivePeriodYesterday()
        {
            ArchivePeriod = EJournalPeriod.Вчера;

            AsyncSearch(SearchParam);
        }

        public ICommand ArchivePeriodWeekCommand
        {
            get
            {
                if (archivePeriodWeekCommand == null)
                {
                    archivePeriodWeekCommand = new DelegateCommand(ArchivePeriodWeek);
                }
                return archivePeriodWeekCommand;
            }
        }

        public void ArchivePeriodWeek()
        {
            ArchivePeriod = EJournalPeriod.Неделя;

            AsyncSearch(SearchParam);
        }

        public ICommand ArchivePeriodMonthCommand
        {
            get
            {
                if (archivePeriodMonthCommand == null)
                {
                    archivePeriodMonthCommand = new DelegateCommand(ArchivePeriodMonth);
                }
                return archivePeriodMonthCommand;
            }
        }

        public void ArchivePeriodMonth()
        {
            ArchivePeriod = EJournalPeriod.Месяц;

            AsyncSearch(SearchParam);
        }

        public ICommand AsyncSearchCommand
        {
            get
            {
                if (_asyncSearchCommand == null)
                {
                    _asyncSearchCommand = new DelegateCommand<IPR_ArchiveSearchParam>(AsyncSearch);
                }

                return _asyncSearchCommand;
            }
        }

        /// <summary>
        /// Each call starts a new thread, so the search does not block the UI thread. Nothing waits
        /// for these threads, so several searches can run at once. The lambda reads ArchiveVMobj
        /// and _savePlaydt when the thread runs.
        /// </summary>
        public void AsyncSearch(IPR_ArchiveSearchParam searchParam)
        {
            if (ArchiveVMobj != null)
            {
                Thread thread = new Thread(() => { ArchiveVMobj.Search(searchParam, _savePlaydt); });
                thread.Start();
            }
        }

        public ICommand PlayCommand
        {
            get
            {
                if (_playCommand == null)
                {
                    _playCommand = new DelegateCommand(Play);
                }

                return _playCommand;
            }
        }

        /// <summary>
        /// Playback commands forward to the archive player and do nothing without one. Pause is
        /// also called when the state switches to export history.
        /// </summary>
        protected void Play()
        {
            if (ArchiveVMobj != null)
            {
                ArchiveVMobj.Play();
            }
        }

        public ICommand PlayFwdCommand
        {
            get
            {
                if (_playFwdCommand == null)
                {
                    _playFwdCommand = new DelegateCommand(PlayFwd);
                }
                return _playFwdCommand;
            }
        }

        protected void PlayFwd()
        {
            if (ArchiveVMobj != null)
            {
                ArchiveVMobj.PlayFwd();
            }
        }

        public ICommand PlayBkwCommand
        {
            get
            {
                if (_playBkwCommand == null)
                {
                    _playBkwCommand = new DelegateCommand(PlayBkw);
                }
                return _playBkwCommand;
            }
        }

        protected void PlayBkw()
        {
            if (ArchiveVMobj != null)
            {
                ArchiveVMobj.PlayBkw();
            }
        }

        public ICommand PauseCommand
        {
            get
            {
                if (_pauseCommand == null)
                {
                    _pauseCommand = new DelegateCommand(Pause);
                }

                return _pauseCommand;
            }
        }

        protected void Pause()
        {
            if (ArchiveVMobj != null)
            {
                ArchiveVMobj.Pause();
            }
        }

        public ICommand StopCommand
        {
            get
            {
                if (_stopCommand == null)
                {
                    _stopCommand = new DelegateCommand(Stop);
                }

                return _stopCommand;
            }
        }

        protected void Stop()
        {
            if (ArchiveVMobj != null)
            {
                ArchiveVMobj.Stop();
            }
        }
    }

    /// <summary>
    /// Event data carrying a single string, set through the constructor or the property.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public string Str { get; set; }

        public StringEventArgs(string str)
        {
            Str = str;
        }
    }
}

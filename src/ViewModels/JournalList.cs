/*
 * Keeps one shared journal of client messages. Info, Warning and Error each build a record, add it
 * to an in-memory collection on the UI dispatcher, may show a toast, and insert a row into the
 * SQLite file journal.db3. The visible list is a ListCollectionView that is rebuilt whenever the
 * display switches between current events and database search results. The same Filter applies to
 * both: it checks the level toggles and does a case-insensitive substring search. A search runs on
 * a background thread, loads the rows between FromTime and ToTime, replaces the database list and
 * then switches the view on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;
using System.Collections.ObjectModel;
using PrideTo.IPRecord.Main.Helpers;
using System.Data.SQLite;
using System.Data;
using Elysium.Theme.Controls;
using System.Windows.Threading;
using PrideTo.IPRecord.IPRThrift;

namespace PrideTo.IPRecord.Main.ViewModels
{    
    public class JournalList : ViewModelBase
    {
        /// <summary>
        /// This label is stamped on every record built here and by JournalRecord's data-record
        /// constructor. The source is not stored in the database, so rows read back also get this
        /// label.
        /// </summary>
        private const string CLIENTNAME = "<Client>";
        private TextBlock _dispatcherObj = new TextBlock();
        /// <summary>
        /// The constructor is private and this static field is its only caller, so Instance always
        /// returns this single object. Building it also creates the database file if it is missing.
        /// </summary>
        static readonly JournalList instance = new JournalList();
        protected ObservableCollection<JournalRecord> _journalCurrrent;
        protected List<JournalRecord> _journalFromDB;
        private bool _isShowCurrentJournal;
        private ConfigPath _configPath = new ConfigPath(true);
        private bool _isSearchNotInProcess;

        private JournalList()
        {
            // The database file must exist before any Info, Warning or Error call tries to insert
            // a row.
            CreateDataBase();
            SourceList = new PrideTo.IPRecord.Main.Helpers.SafeObservable<string>();
            SourceList.Add(CLIENTNAME);
            JournalSource = CLIENTNAME;
            JournalPeriod = EJournalPeriod.Сегодня;
            IsSearchNotInProcess = true;  
            _journalCurrrent = new ObservableCollection<JournalRecord>();
            // The view must exist before the next lines run. The IsShowAllLevel and SearchString
            // setters call Journal.Refresh(), which dereferences it.
            _cvJournalPart = new ListCollectionView(_journalCurrrent);
            _cvJournalPart.Filter += Filter;
            _journalFromDB = new List<JournalRecord>();
            IsShowAllLevel = true;
            // _isShowCurrentJournal is still false here, so this call also runs the
            // IsShowCurrentJournal setter and builds the view a second time.
            ShowCurrentJournal();
            // _searchString starts as null, so assigning "" passes the equality guard and triggers
            // a refresh. Filter treats null and empty the same way.
            SearchString = "";
        }

        public static JournalList Instance
        {
            get
            {
                return instance;
            }
        }

        protected bool _isForceNotShowToast = false;
        public bool IsForceNotShowToast
        {
            get { return _isForceNotShowToast; }
            set
            {
                if (value == _isForceNotShowToast) return;
                _isForceNotShowToast = value;
                OnPropertyChanged("IsForceNotShowToast");
            }
        }

        /// <summary>
        /// Set to false at the start of Search and back to true in its finally block. Both writes
        /// happen on the search thread.
        /// </summary>
        public bool IsSearchNotInProcess
        {
            get => _isSearchNotInProcess;
            protected set
            {
                if (value == _isSearchNotInProcess) return;
                _isSearchNotInProcess = value;
                OnPropertyChanged(nameof(IsSearchNotInProcess));
            }
        }

        /// <summary>
        /// The text depends only on IsShowCurrentJournal, whose setter raises this property's
        /// change.
        /// </summary>
        public string WhereSearchString
        {
            get
            {
                if (IsShowCurrentJournal) return "текущих событиях";
                else return "базе данных";
            }
        }


        public bool IsShowCurrentJournal
        {
            get => _isShowCurrentJournal;
            // This setter and ShowCurrentJournal/ShowJournalFromDB call each other. The field is
            // assigned before the call, so the nested assignment stops at the equality guard
            // instead of recursing again.
            set
            {
                if (value == _isShowCurrentJournal) return;
                _isShowCurrentJournal = value;
                if (_isShowCurrentJournal) ShowCurrentJournal();
                else ShowJournalFromDB();
                OnPropertyChanged(nameof(IsShowCurrentJournal));
                OnPropertyChanged(nameof(WhereSearchString));
            }
        }

        private ListCollectionView _cvJournalPart;

        /// <summary>
        /// The view object is replaced rather than refilled, so the Show methods raise a change for
        /// Journal after each replacement to make bindings pick up the new object.
        /// </summary>
        public System.Windows.Data.CollectionView Journal
        {
            get => _cvJournalPart;
        }


        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                if (value == _searchString) return;
                _searchString = value;
                // Refresh reruns Filter over every record in the current source list.
                Journal.Refresh();
                OnPropertyChanged(nameof(SearchString));
            }
        }


        public PrideTo.IPRecord.Main.Helpers.SafeObservable<string> SourceList { get; private set; }

        private EJournalPeriod _journalPeriod;
        public EJournalPeriod JournalPeriod
        {
            get => _journalPeriod;
            // A preset overwrites both FromTime and ToTime through SetJournalPeriod. Свой has no
            // case there, so selecting it leaves the times as they are.
            set
            {
                if (value == _journalPeriod) return;
                _journalPeriod = value;
                SetJournalPeriod();
                OnPropertyChanged(nameof(JournalPeriod));
            }
        }

        private DateTime _fromTime;
        public DateTime FromTime
        {
            get => _fromTime;
            set
            {
                if (value == _fromTime) return;
                _fromTime = value;
                // Editing either bound time marks the period as custom. Because SetJournalPeriod
                // does nothing for Свой, the value just entered is kept.
                JournalPeriod = EJournalPeriod.Свой;
                OnPropertyChanged(nameof(FromTime));
            }
        }
        private DateTime _toTime;
        public DateTime ToTime
        {
            get => _toTime;
            set
            {
                if (value == _toTime) return;
                _toTime = value;
                JournalPeriod = EJournalPeriod.Свой;
                OnPropertyChanged(nameof(ToTime));
            }
        }


        public bool IsShowInfo
        {
            get => _isShowInfo;
            set
            {
                if (value == _isShowInfo) return;
                _isShowInfo = value;
                Journal.Refresh();
                OnPropertyChanged(nameof(IsShowInfo));
                OnPropertyChanged(nameof(IsShowAllLevel));
            }
        }
        public bool IsShowWarning
        {
            get => _isShowWarning;
            set
            {
                if (value == _isShowWarning) return;
                _isShowWarning = value;
                Journal.Refresh();
                OnPropertyChanged(nameof(IsShowWarning));
                OnPropertyChanged(nameof(IsShowAllLevel));
            }
        }
        public bool IsShowError
        {
            get => _isShowError;
            set
            {
                if (value == _isShowError) return;
                _isShowError = value;
                Journal.Refresh();
                OnPropertyChanged(nameof(IsShowError));
                OnPropertyChanged(nameof(IsShowAllLevel));
            }
        }

        private bool _isShowInfo;
        private bool _isShowWarning;
        private bool _isShowError;
        /// <summary>
        /// True only when all three level toggles are on. Each toggle's setter raises this
        /// property's change, since its value is derived from them.
        /// </summary>
        public bool IsShowAllLevel
        {
            get => IsShowInfo && IsShowWarning && IsShowError;
            // Each individual setter refreshes the view, so changing all three flags can refresh
            // it up to three times.
            set
            {
                IsShowWarning = IsShowError = value;
                IsShowInfo = value;
                OnPropertyChanged(nameof(IsShowAllLevel));
            }
        }

        private string _journalSource;
        public string JournalSource
        {
            get => _journalSource;
            set
            {
                if (value == _journalSource) return;
                _journalSource = value;
                OnPropertyChanged(nameof(JournalSource));
            }
        }

        /// <summary>
        /// A record passes if the toggle for its level is on and its message contains SearchString,
        /// ignoring case. For example, Level "Warn" with IsShowWarning on and search "disk" passes
        /// for "Disk full". Any level string other than Info, Warn or Error never passes.
        /// </summary>
        private bool Filter(object obj)
        {
            if (obj == null) return false;
            var r = obj as JournalRecord;
            if ((IsShowInfo && (r.Level == "Info")) | (IsShowWarning && (r.Level == "Warn")) | (IsShowError && (r.Level == "Error")))
            {
                if (string.IsNullOrEmpty(SearchString)) return true;
                else if (r.Message.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) < 0) return false;
                else return true;
            }
            else return false;
        }

        #region Command ShowCurrentJournalCommand
        private DelegateCommand _showCurrentJournalCommand;
        public ICommand ShowCurrentJournalCommand
        {
            get
            {
                if (_showCurrentJournalCommand == null)
                {
                    _showCurrentJournalCommand = new DelegateCommand(ShowCurrentJournal);
                }
                return _showCurrentJournalCommand;
            }
        }

        #endregion

        #region Command AsyncSearchCommand
        private DelegateCommand _asyncSearchCommand;
        public ICommand AsyncSearchCommand
        {
            get
            {
                if (_asyncSearchCommand == null)
                {
                    _asyncSearchCommand = new DelegateCommand(AsyncSearch);
                }
                return _asyncSearchCommand;
            }
        }


        /// <summary>
        /// Each call starts a new thread. The catch only covers creating and starting it; failures
        /// inside Search are handled there.
        /// </summary>
        public void AsyncSearch()
        {
            try
            {
                Thread tSearch = new Thread(() => { Search(); });
                tSearch.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread. GetDataTable logs its own query errors and leaves an empty
        /// list, so the finally block still switches the display to the database view and
        /// re-enables searching even after a failed search.
        /// </summary>
        public void Search()
        {
            IsSearchNotInProcess = false;
            try
            {
                GetDataTable(GetQueryString());
                Log.Info($"Поиск в журнале событий.");
            }
            catch (Exception ex)
            {
                Log.Warn($"Поиск в журнале событий. {ex.Message}");
                Warning($"Ошибка поиска в журнале событий. {ex.Message}");
            }
            finally
            {
                HelperFunc.RunInDispatcher(() => ShowJournalFromDB(), DispatcherPriority.Render);
                IsSearchNotInProcess = true;
            }
        }


        /// <summary>
        /// The backing fields are written directly because the FromTime/ToTime setters would reset
        /// the period to Свой. The change notifications are then raised by hand. Сегодня spans from
        /// midnight to 23:59:59 today. Неделя starts seven days back and ends at 23:59:59 today (−7
        /// days, then +7 days). Месяц starts on the same day of the previous month.
        /// </summary>
        private void SetJournalPeriod()
        {
            switch (_journalPeriod)
            {
                case EJournalPeriod.Сегодня:
                    _fromTime = DateTime.Today;
                    _toTime = FromTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                    OnPropertyChanged(nameof(FromTime));
                    OnPropertyChanged(nameof(ToTime));
                    break;
                case EJournalPeriod.Вчера:
                    _fromTime = DateTime.Today.AddDays(-1);
                    _toTime = FromTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                    OnPropertyChanged(nameof(FromTime));
                    OnPropertyChanged(nameof(ToTime));
                    break;
                case EJournalPeriod.Неделя:
                    _fromTime = DateTime.Today.AddDays(-7);
                    _toTime = FromTime.AddDays(7).AddHours(23).AddMinutes(59).AddSeconds(59);
                    OnPropertyChanged(nameof(FromTime));
                    OnPropertyChanged(nameof(ToTime));
                    break;
                case EJournalPeriod.Месяц:
                    _fromTime = DateTime.Today.AddMonths(-1);
                    _toTime = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59);
                    OnPropertyChanged(nameof(FromTime));
                    OnPropertyChanged(nameof(ToTime));
                    break;
            }
        }

        /// <summary>
        /// Maps the exception level to one of the three writers. Any level not listed is written as
        /// Info.
        /// </summary>
        public void LevelLog(IPRecordErrors.IPR_ExeptionLevel level, string message, bool showToast = true)
        {
            switch (level)
            {
                case IPRecordErrors.IPR_ExeptionLevel.Info:
                    Info(message, showToast);
                    break;
                case IPRecordErrors.IPR_ExeptionLevel.Warning:
                    Warning(message, showToast);
                    break;
                case IPRecordErrors.IPR_ExeptionLevel.Error:
                    Error(message, showToast);
                    break;
                default: Info(message, showToast);
                    break;
            }
        }

        /// <summary>
        /// The record is built on the caller's thread. Adding it to the bound collection and
        /// showing the toast are marshaled to the dispatcher. A toast appears only when showToast
        /// is true and IsForceNotShowToast is false.
        /// </summary>
        public void Info(string message, bool showToast = true)
        {
            JournalRecord rec = new JournalRecord();
            rec.Level = "Info";
            rec.Message = message;
            rec.Source = CLIENTNAME;
            rec.Time = DateTime.Now;
            HelperFunc.RunInDispatcher(() =>
            {
                _journalCurrrent.Add(rec);
                if (!IsForceNotShowToast & showToast) ToastNotification.Show(rec, null);
            },
            DispatcherPriority.Render);
      
            // The database insert runs on the calling thread, and LogToDB stamps the row with its
            // own DateTime.Now rather than rec.Time.
            LogToDB(rec.Level, rec.Message);
        }

        public void Warning(string message, bool showToast = true)
        {
            JournalRecord rec = new JournalRecord();
            rec.Level = "Warn";
            rec.Message = message;
            rec.Source = CLIENTNAME;
            rec.Time = DateTime.Now;
            HelperFunc.RunInDispatcher(() =>
            {
                _journalCurrrent.Add(rec);
                if (!IsForceNotShowToast & showToast) ToastNotification.Show(rec, null);
            },
            DispatcherPriority.Render);
            LogToDB(rec.Level, rec.Message);
        }
        public void Error(string message, bool showToast = true)
        {
            JournalRecord rec = new JournalRecord();
            rec.Level = "Error";
            rec.Message = message;
            rec.Source = CLIENTNAME;
            rec.Time = DateTime.Now;
            HelperFunc.RunInDispatcher(() =>
            {
                _journalCurrrent.Add(rec);
                if (!IsForceNotShowToast & showToast) ToastNotification.Show(rec, null);
            },
            DispatcherPriority.Render);
            LogToDB(rec.Level, rec.Message);
        }

        /// <summary>
        /// The view wraps the live ObservableCollection, so records added later appear in it
        /// without rebuilding the view.
        /// </summary>
        public void ShowCurrentJournal()
        {
            _cvJournalPart = new ListCollectionView(_journalCurrrent);
            _cvJournalPart.Filter += Filter;
            OnPropertyChanged(nameof(Journal));
            IsShowCurrentJournal = true;
        }
        /// <summary>
        /// A List raises no change notifications, so the view has to be rebuilt after each search
        /// to show the newly assigned _journalFromDB.
        /// </summary>
        public void ShowJournalFromDB()
        {
            try
            {
                _cvJournalPart = new ListCollectionView(_journalFromDB);
                _cvJournalPart.Filter += Filter;
                OnPropertyChanged(nameof(Journal));
                IsShowCurrentJournal = false;
            }
            catch (Exception ex)
            {
                Log.Warn($"ShowJournalFromDB. {ex.Message}");
            }
        }

        /// <summary>
        /// Opens a fresh connection for each message and binds the values as parameters. Errors go
        /// only to Log and are not rethrown, so a failed insert never reaches the caller.
        /// </summary>
        private void LogToDB(string level, string message)
        {
            try
            {
                string sql = "INSERT INTO [LogEntries] (time, message, level) VALUES (@time, @msg, @level);";
                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    conn.ConnectionString = $"Data Source = {_configPath.FullConfigName("journal.db3")}";
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        SQLiteParameter param = new SQLiteParameter("@time", DateTime.Now); cmd.Parameters.Add(param);
                        param = new SQLiteParameter("@msg", message); cmd.Parameters.Add(param);
                        param = new SQLiteParameter("@level", level); cmd.Parameters.Add(param);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        #endregion

        private string GetQueryString()
        {
            // Both bounds are formatted to the minute, dropping seconds. The lower bound is
            // exclusive and the upper one inclusive, and the result depends on how the time column
            // compares with these text literals.
            return $"SELECT * FROM LogEntries WHERE (('{FromTime:yyyy-MM-dd HH:mm}' < LogEntries.time) AND (LogEntries.time <= '{ToTime:yyyy-MM-dd HH:mm}'))";
        }

        private void GetDataTable(string sql)
        {
            // A new list is started first, so a failed query leaves an empty result list rather
            // than the previous one.
            var list = new List<JournalRecord>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    conn.ConnectionString = $"Data Source = {_configPath.FullConfigName("journal.db3")}";
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = sql;                        
                        // Each row is mapped by JournalRecord's data-record constructor, which
                        // reads the level, time and message columns by name.
                        var rd = cmd.ExecuteReader();
                        while (rd.Read())
                            list.Add(new JournalRecord(rd));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            // The list is replaced, not mutated, so a view over the previous list keeps showing it
            // until ShowJournalFromDB builds a new view.
            _journalFromDB = list;
        }

        private void CreateDataBase()
        {
            string dbPath = _configPath.FullConfigName("journal.db3");
            // An existing file is used as it is; its schema is not checked.
            if (System.IO.File.Exists(dbPath)) return;
            try
            {
                SQLiteConnection.CreateFile(dbPath);
                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    conn.ConnectionString = $"Data Source = {dbPath}";
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        // These column names must match the ones used in LogToDB's insert and in
                        // JournalRecord's data-record constructor.
                        cmd.CommandText = @"CREATE TABLE `LogEntries`
                        (
                            time DATETIME,
                            id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                            message TEXT,
                            level TEXT
                        );";
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

    }
}

/*
 * Drives the licence-plate recognition viewer: an online list, a time-window search list, a route
 * search list and a duration-of-presence report, each shown as a filtered collection view sorted
 * newest first. The search and route pages share one time window, held in _fromTime/_toTime and
 * mirrored as ticks into SearchParam. The window changes through the preset periods (SetPeriod) or
 * through the FromTime/ToTime setters. AsyncSearch and AsyncRouteFind do the same steps. They
 * clone SearchParam, snapshot the selected cameras under the camera list's lock and group them by
 * server. They then run one task per server through GetMultiPlateList on a background thread, wrap
 * the results as PlateItemVM and swap the view in on the dispatcher. Report queries and
 * report-list updates are passed to GeneralReportDuration, which gets its own window through
 * FromReportTime/ToReportTime and SearchReportParam.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ContinuousLinq;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.PlateReader.Export;
using PrideTo.IPRecord.Main.ViewModels.Report;
using PrideTo.IPRecord.Main.ViewModels.ServerJournal;
using MessageBox = System.Windows.MessageBox;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Вью-модель окна просмоттра распознований
    /// </summary>
    public class PlateReaderViewerVM : ViewModelBase
    {
        //defines--
        //vars
        protected bool _isBusyCombinedOnlinePlateList;
        /// <summary>
        /// Backing field of ArchivePeriod; changing it recomputes the shared search window through
        /// SetPeriod.
        /// </summary>
        private EJournalPeriod _journalPeriod;
        protected bool _isBusyCombinedSearchPlateList;
        protected bool _isBusyCombinedRouteFindList;
        /// <summary>
        /// Backing field of RouteFindPeriod; it goes through the same SetPeriod and therefore the
        /// same _fromTime/_toTime and SearchParam as ArchivePeriod, so the archive and route pages
        /// always query one shared time window.
        /// </summary>
        private EJournalPeriod _routeFindePeriod;
        //commands--
        private DelegateCommand _archivePeriodTodayCommand;
        /// <summary>
        /// Each command field stays null until its ICommand property is first read, then holds one
        /// DelegateCommand that is returned on every later read.
        /// </summary>
        private DelegateCommand _routeFindPeriodTodayCommand;
        private DelegateCommand archivePeriodYesterdayCommand;
        private DelegateCommand _routeFindReriodYesterdayCommand;
        private DelegateCommand archivePeriodWeekCommand;
        private DelegateCommand _routeFindPeriodWeekCommand;
        private DelegateCommand archivePeriodMonthCommand;
        private DelegateCommand _routeFindPeriodMonthCommand;
        private DelegateCommand _updateCombinedPlateListCommand;
        private DelegateCommand _asyncSearchCommand;
        private DelegateCommand _asyncRouteFindCommand;
        private DelegateCommand _asyncReportSearchCommand;
        private DelegateCommand _reGenerateReportCommand;
        private DelegateCommand<IList> _copyPlateNumbersToClipboardCommand;
        //properties--
        /// <summary>
        /// Фильтр для поля регулярных выражений для online (ком.список)
        /// </summary>
        protected string _onlineFilterString = "";
        /// <summary>
        /// Комбинированный список распознаний
        /// </summary>
        private ICollectionView _combinedOnlinePlateList = CollectionViewSource.GetDefaultView(new List<PlateItemVM>());
        //поиск
        /// <summary>
        /// Фильтр для поля регулярных выражений
        /// </summary>
        protected string _searchFilterString = "";

        /// <summary>
        /// Uppercased plate text for the route page; no view filter reads it, only AsyncRouteFind
        /// when it builds each per-server query.
        /// </summary>
        protected string _routeFindString = "";

        /// <summary>
        /// Starts as the default view of an empty list so bindings see a non-null view before the
        /// first route query replaces it through SetCombinedRouteFindList.
        /// </summary>
        private ICollectionView _combinedRouteFindList = CollectionViewSource.GetDefaultView(new List<PlateItemVM>());

        /// <summary>
        /// Комбинированный список распознаний
        /// </summary>
        private ICollectionView _combinedSearchPlateList = CollectionViewSource.GetDefaultView(new List<PlateItemVM>()); 
      
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mainvm"></param>
        public PlateReaderViewerVM(MainViewModel mainvm)
        {
            // Nearly every member reads MainVM, so a null main view model is rejected at once.
            if (mainvm == null)
            {
                throw new ArgumentNullException("mainvm");
            }
            MainVM = mainvm;           
            //
            SearchParam = new IPR_GetPlateListParam();
            // SearchParam must exist before ArchivePeriod and RouteFindPeriod are assigned,
            // because their setters call SetPeriod, which writes the window ticks into
            // SearchParam.
            SearchReportParam = new IPR_GetPlateListParam();
            ArchivePeriod = EJournalPeriod.Сегодня;
            RouteFindPeriod = EJournalPeriod.Сегодня;
            PlateExport = new PlateExportXMLVM(MainVM);
            PeriodPlateReport = new ReportVM(MainVM, EReportType.Period, "PeriodPlateReportConfig.xml");
            DurationOfPresencePlateReport = new ReportVM(MainVM, EReportType.DurationOfPresence, "DurationOfPresencePlateReportConfig.xml");
            // GeneralReportDuration is created before FromReportTime and ToReportTime are
            // assigned, since those setters push their values into its
            // DurationOfPresenceQueryFilter.QueryVM.
            GeneralReportDuration = new GeneralReportDurationVM(MainVM, "DurationOfPresenceQueryFilterConfig", EReportType.DurationOfPresence);
            // The report window starts at midnight today; its end is derived from that start with
            // Add23H59M59Sec.
            FromReportTime = DateTime.Today;
            ToReportTime = FromReportTime.Add23H59M59Sec();           
            // The filter's FilterVM receives the initial window only here; later edits of
            // FromReportTime/ToReportTime update QueryVM, not FilterVM.
            GeneralReportDuration.DurationOfPresenceQueryFilter.FilterVM.From = FromReportTime;
            GeneralReportDuration.DurationOfPresenceQueryFilter.FilterVM.To = ToReportTime;
            // Copies the window the period setters left in _fromTime/_toTime into SearchParam as
            // tick counts, the form the query parameter carries.
            SearchParam.FromTime = _fromTime.Ticks;
            SearchParam.ToTime = _toTime.Ticks;
        }
        //методы--
        /// <summary>
        /// Обновляет список камер въезда/выезда
        /// </summary>
        public void CheckCameraPlateReportInOut()
        {
            //камера въезда/выезда
            GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.RefreshCameraPlateIn();
            // Refreshes both the entry and the exit camera lists of the duration-of-presence
            // query, so they match the current camera set.
            GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.RefreshCameraPlateOut();
        }

        public PlateExportBaseVM PlateExport { get; set; }

        public ReportVM PeriodPlateReport { get; set; }

        public ReportVM DurationOfPresencePlateReport { get; set; }

        /// <summary>
        /// Owns the duration-of-presence report, its query filter and the combined report list read
        /// by GetCombinedReportPlateByID and CheckChangeCombinedReportAccessNumber.
        /// </summary>
        public GeneralReportDurationVM GeneralReportDuration { get; set; }
        //события--
        #region *ком.список распознаваний для реального времени*
        /// <summary>
        /// Фильтр для поля регулярных выражений для online (ком.список)
        /// </summary>
        public string OnlineFilterString
        {
            get { return _onlineFilterString; }
            set
            {
                // Stored uppercase, then the online view is refreshed so OnlineFilterItems reruns
                // over every item with the new text; a filter change never queries a server.
                _onlineFilterString = value.ToUpper();
                CombinedOnlinePlateList.Refresh();
                OnPropertyChanged("OnlineFilterString");                
            }
        }
        /// <summary>
        /// Фильтрует список
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected bool OnlineFilterItems(object obj)
        {
            // Predicate attached to the online view; null and anything that is not a PlateItemVM
            // is hidden.
            if (obj == null)
            {
                return false;
            }
            PlateItemVM plateItem = obj as PlateItemVM;
            if (plateItem == null)
            {
                return false;
            }

            //вначале приводим номер к латинице
            String tmpfilterstr = PlateTransliteration.Rus2Lat(OnlineFilterString.ToUpper());
            // The filter text is transliterated to Latin with Rus2Lat and matched as a substring
            // of GetPlate(false, true), so typing part of a plate keeps every plate that contains
            // it; this work repeats for each item on every refresh.
            return plateItem.GetPlate(false, true).Contains(tmpfilterstr);
        }
        /// <summary>
        /// Комбинированный список распознаний
        /// </summary>
        public ICollectionView CombinedOnlinePlateList
        {
            get { return _combinedOnlinePlateList; }
        }

        /// <summary>
        /// Replaces the online view with the default view of the given source, attaches
        /// OnlineFilterItems, sorts by Time descending and raises PropertyChanged so bound controls
        /// switch to the new view; UpdateCombinedPlateList calls it on the dispatcher.
        /// </summary>
        protected void SetCombinedOnlinePlateList(IEnumerable list)
        {
            _combinedOnlinePlateList = CollectionViewSource.GetDefaultView(list);           
            _combinedOnlinePlateList.Filter += OnlineFilterItems;
            _combinedOnlinePlateList.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
            OnPropertyChanged("CombinedOnlinePlateList");
        }

        /// <summary>
        /// Busy flag for the online list; the setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public bool IsBusyCombinedOnlinePlateList
        {
            get { return _isBusyCombinedOnlinePlateList; }
            protected set
            {
                if (value == _isBusyCombinedOnlinePlateList)
                {
                    return;
                }
                _isBusyCombinedOnlinePlateList = value;
                OnPropertyChanged("IsBusyCombinedOnlinePlateList");
            }
        }
        #endregion
        #region *result.Поиск*
        /// <summary>
        /// Фильтр для поля регулярных выражений
        /// </summary>
        public string SearchFilterString
        {
            get { return _searchFilterString; }
            set
            {
                // Same pattern as the online filter, but only the search view is refreshed here
                // even though the route view uses the same predicate.
                _searchFilterString = value.ToUpper();
                CombinedSearchPlateList.Refresh();
                OnPropertyChanged("SearchFilterString"); 
            }
        }

        /// <summary>
        /// Predicate shared by the search and route views, so both show only items inside the
        /// current FromTime..ToTime window.
        /// </summary>
        protected bool SearchFilterItems(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            PlateItemVM plateItem = obj as PlateItemVM;
            if (plateItem != null)
            {
                //вначле приводим подстроку к латинице
                string regstr = PlateTransliteration.Rus2Lat(SearchFilterString.ToUpper());
                // Plate items must fall inside the window, both ends inclusive, and contain the
                // filter text after the same uppercase and Rus2Lat normalization used by the
                // online filter.
                return plateItem.Time >= FromTime && plateItem.Time <= ToTime && plateItem.GetPlate(false, true).Contains(regstr);
            }
            ServerJournalEventVM eventItem = obj as ServerJournalEventVM;
            if (eventItem != null)
            {
                // Server journal events are kept by time alone; the plate filter text does not
                // apply to them.
                return eventItem.Time >= FromTime && eventItem.Time <= ToTime;
            }
            // Any other object type is hidden.
            return false;
        }

        //поиск
       
        public string RouteFindString
        {
            get { return _routeFindString; }
            set
            {
                // The incoming raw value is compared with the stored uppercase value, so the same
                // text typed in another case still passes this check and is stored uppercase
                // again.
                if (value == _routeFindString)
                {
                    return;
                }
                _routeFindString = value.ToUpper();
                OnPropertyChanged("RouteFindString"); 
            }
        }
        /// <summary>
        /// Комбинированный список распознаний для поиска маршрута
        /// </summary>
        public ICollectionView CombinedRouteFindList
        {
            get { return _combinedRouteFindList; }
        }


        /// <summary>
        /// Same as SetCombinedSearchPlateList but for the route view; because it also uses
        /// SearchFilterItems, route results are narrowed by the search filter text and the shared
        /// time window as well.
        /// </summary>
        protected void SetCombinedRouteFindList(IEnumerable list)
        {
            _combinedRouteFindList = CollectionViewSource.GetDefaultView(list);
            _combinedRouteFindList.Filter += SearchFilterItems;
            _combinedRouteFindList.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
            OnPropertyChanged("CombinedRouteFindList");
        }


        /// <summary>
        /// Комбинированный список распознаний для поиска
        /// </summary>
        public ICollectionView CombinedSearchPlateList
        {
            get { return _combinedSearchPlateList; }
        }

        /// <summary>
        /// Swaps in the search view built from a fresh result list; AsyncSearch calls it on the
        /// dispatcher once all servers have answered.
        /// </summary>
        protected void SetCombinedSearchPlateList(IEnumerable list)
        {
            _combinedSearchPlateList = CollectionViewSource.GetDefaultView(list);
            _combinedSearchPlateList.Filter += SearchFilterItems;
            _combinedSearchPlateList.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
            OnPropertyChanged("CombinedSearchPlateList");
        }

        /// <summary>
        /// Получает распознавание по ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlateItemVM GetCombinedSearchPlateByID(long id)
        {
            // Reads SourceCollection rather than the filtered view, so an item hidden by the
            // current filter is still found; returns null when no item has this id.
            return
                CombinedSearchPlateList.SourceCollection.OfType<PlateItemVM>().FirstOrDefault(plt => plt.ID == id);
        }
        /// <summary>
        /// Проверяет изменилось ли распознавание и подгружает новый обьект для найденного элемента. AccessNumber = null если элемент не найден.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="accnum"></param>
        public void CheckChangeCombinedSearchAccessNumber(ServerClientVM server, IPR_AccessNumber accnum)
        {
            //проверка accnum==null?
            if (accnum == null)
            {
                // A null access number gives nothing to reload, so no item is touched.
                return;
            }
            //вначале приводим номер к латинице
            string plate = PlateTransliteration.Rus2Lat(accnum.Number.ToUpper());
            //проверка обьекта 'Элемент распознавания журнала распознваний сервера'?
            foreach (var item in CombinedSearchPlateList.SourceCollection.OfType<PlateItemVM>())
            {
                // An item matches when it belongs to the same server instance and its
                // GetPlate(false, true) equals the normalized number; every match is reloaded, not
                // only the first.
                if (server == item.CameraPlate.Server && item.GetPlate(false, true) == plate)
                {
                    //вызываем его событие изменения свойств
                    item.AccessNumber.Load(accnum, true);
                }
            }
        }

        /// <summary>
        /// Finds the report row that holds the recognition with this id and returns that
        /// recognition, or null when no row holds it; GetPlateByID runs once to pick the row and
        /// again to return the item.
        /// </summary>
        public PlateItemVM GetCombinedReportPlateByID(long id)
        {
            PlateReportItem2VM plate =
                GeneralReportDuration.CombinedReportPlateList.SourceCollection.OfType<PlateReportItem2VM>().
                    FirstOrDefault(pltrep => (pltrep.GetPlateByID(id) != null));
            if (plate != null)
            {
                return plate.GetPlateByID(id);                
            }
            return null;
        }
        /// <summary>
        /// Проверяет изменилось ли распознавание и подгружает новый обьект для найденного элемента. AccessNumber = null если элемент не найден.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="accnum"></param>
        public void CheckChangeCombinedReportAccessNumber(ServerClientVM server, IPR_AccessNumber accnum)
        {
            if (accnum == null)
            {
                return;
            }
            // Unlike the search variant, plate comparison is left to each report row; this loop
            // only narrows the rows to the server that sent the update.
            foreach (var item in GeneralReportDuration.CombinedReportPlateList.SourceCollection.OfType<PlateReportItem2VM>())
            {
                if (server == item.Plate.CameraPlate.Server)                
                {                   
                    item.CheckChangeReportAccessNumber(accnum);
                }
            }
        }

        /// <summary>
        /// Busy flag for the search list; AsyncSearch sets it on the calling thread and clears it
        /// in its worker thread's finally block.
        /// </summary>
        public bool IsBusyCombinedSearchPlateList
        {
            get { return _isBusyCombinedSearchPlateList; }
            protected set
            {
                if (value == _isBusyCombinedSearchPlateList)
                {
                    return;
                }
                _isBusyCombinedSearchPlateList = value;
                OnPropertyChanged("IsBusyCombinedSearchPlateList");
            }
        }

        /// <summary>
        /// Busy flag for the route list, driven the same way by AsyncRouteFind.
        /// </summary>
        public bool IsBusyCombinedRouteFindList
        {
            get { return _isBusyCombinedRouteFindList; }
            protected set
            {
                if (value == _isBusyCombinedRouteFindList)
                {
                    return;
                }
                _isBusyCombinedRouteFindList = value;
                OnPropertyChanged("IsBusyCombinedRouteFindList");
            }
        }
        /// <summary>
        /// Ссылка на главную вью-модель...
        /// </summary>
        public MainViewModel MainVM { get; private set; }
        /// <summary>
        /// Последний параметр поиска для истории
        /// </summary>
        protected IPR_GetPlateListParam SearchParam { get; set; }
        /// <summary>
        /// Parameter sent with report queries; in this class only its FromTime and ToTime are
        /// written, by the FromReportTime and ToReportTime setters.
        /// </summary>
        protected IPR_GetPlateListParam SearchReportParam { get; set; }
        //archive
        /// <summary>
        /// Период данных для архива
        /// </summary>
        public EJournalPeriod ArchivePeriod
        {
            get { return _journalPeriod; }
            set
            {
                if (value == _journalPeriod)
                {
                    return;
                }
                _journalPeriod = value;
                // Recomputes the window for the chosen preset; SetPeriod has no branch for Свой,
                // so choosing it leaves the window as the user set it.
                SetPeriod(_journalPeriod);
                OnPropertyChanged("ArchivePeriod");
            }
        }
        /// <summary>
        /// определяет какой период данных
        /// </summary>
        public EJournalPeriod RouteFindPeriod
        {
            get { return _routeFindePeriod; }
            set
            {
                if (value == _routeFindePeriod)
                {
                    return;
                }
                _routeFindePeriod = value;
                // Shares SetPeriod with ArchivePeriod, so choosing a route preset also moves the
                // archive window and SearchParam.
                SetPeriod(_routeFindePeriod);
                OnPropertyChanged("RouteFindPeriod");
            }
        }

        //для основного запроса
        private DateTime _fromTime;
        /// <summary>
        /// Window of the search and route queries, also read by SearchFilterItems; SetPeriod writes
        /// these fields directly because going through the FromTime/ToTime setters would force both
        /// periods to Свой.
        /// </summary>
        private DateTime _toTime;
        //для запроса отчета
        private DateTime _fromReportTime;
        /// <summary>
        /// Separate window for report queries, mirrored into SearchReportParam and the report query
        /// view model.
        /// </summary>
        private DateTime _toReportTime;
        /// <summary>
        /// Maps a preset to a window, writes its ticks into SearchParam and raises PropertyChanged
        /// for FromTime and ToTime; the FromTime read inside each case returns the _fromTime
        /// assigned just before.
        /// </summary>
        private void SetPeriod(EJournalPeriod period)
        {
            switch (period)
            {
                case EJournalPeriod.Сегодня:
                    _fromTime = DateTime.Today;
                    // Today: the start is midnight today and the end is derived from that start
                    // with Add23H59M59Sec.
                    _toTime = FromTime.Add23H59M59Sec();
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
                case EJournalPeriod.Вчера:
                    // Yesterday: the same computation shifted back one day.
                    _fromTime = DateTime.Today.AddDays(-1);
                    _toTime = FromTime.Add23H59M59Sec();
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
                case EJournalPeriod.Неделя:
                    // Week: the start is six days before today and the end begins as start plus
                    // six days, which is today's midnight, before Add23H59M59Sec; on the 10th, the
                    // window runs from the 4th through the 10th, seven calendar days.
                    _fromTime = DateTime.Today.AddDays(-6);
                    _toTime = FromTime.AddDays(6);
                    _toTime = _toTime.Add23H59M59Sec();
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
                case EJournalPeriod.Месяц:
                    // Month: the start is one month back plus one day, and the end is derived from
                    // that start plus one month.
                    _fromTime = DateTime.Today.AddMonths(-1);
                    _fromTime = _fromTime.AddDays(1);
                    _toTime = FromTime.AddMonths(1);
                    _toTime = _toTime.Add23H59M59Sec();
                    SearchParam.FromTime = _fromTime.Ticks;
                    SearchParam.ToTime = _toTime.Ticks;
                    OnPropertyChanged("FromTime");
                    OnPropertyChanged("ToTime");
                    break;
            }
        }

        public DateTime FromTime
        {
            get { return _fromTime; }
            set
            {
                if (value == _fromTime)
                {
                    return;
                }
                // A manual edit switches both periods to Свой, which SetPeriod ignores, so the
                // edited bound survives; the search view is refreshed so its filter applies the
                // new bound at once.
                _fromTime = value;
                this.ArchivePeriod = EJournalPeriod.Свой;
                this.RouteFindPeriod = EJournalPeriod.Свой;
                SearchParam.FromTime = _fromTime.Ticks;
                CombinedSearchPlateList.Refresh();
                OnPropertyChanged("FromTime");
            }
        }
        public DateTime ToTime
        {
            get { return _toTime; }
            set
            {
                if (value == _toTime)
                {
                    return;
                }

                // Same as FromTime, for the end of the window.
                _toTime = value;
                this.ArchivePeriod = EJournalPeriod.Свой;
                this.RouteFindPeriod = EJournalPeriod.Свой;
                SearchParam.ToTime = _toTime.Ticks;
                CombinedSearchPlateList.Refresh();
                OnPropertyChanged("ToTime");
            }
        }
        //For report
        public DateTime FromReportTime
        {
            get { return _fromReportTime; }
            set
            {
                if (value == _fromReportTime)
                {
                    return;
                }
                // The ticks go into SearchReportParam and the value goes to the report query view
                // model, keeping the two in step.
                _fromReportTime = value;
                SearchReportParam.FromTime = _fromReportTime.Ticks;
                GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.From = _fromReportTime;
                OnPropertyChanged("FromReportTime");
            }
        }
        public DateTime ToReportTime
        {
            get { return _toReportTime; }
            set
            {
                if (value == _toReportTime)
                {
                    return;
                }
                // Same as FromReportTime, for the end of the report window.
                _toReportTime = value;
                SearchReportParam.ToTime = _toReportTime.Ticks;
                GeneralReportDuration.DurationOfPresenceQueryFilter.QueryVM.To = _toReportTime;
                OnPropertyChanged("ToReportTime");
            }
        }


        //Последний параметр поиска
        public IPR_GetPlateListParam LastSearchParam { get; set; }
        //Последнее время поиска
        protected DateTime _lastUpdateSearchTime;
        /// <summary>
        /// Последнее время поиска
        /// </summary>
        public DateTime LastUpdateSearchTime
        {
            get { return _lastUpdateSearchTime; }
            set
            {
                // Also raises PropertyChanged for LastSearchToolTip, whose text is built from this
                // time.
                _lastUpdateSearchTime = value;
                OnPropertyChanged("LastUpdateSearchTime");
                OnPropertyChanged("LastSearchToolTip");
            }
        }

        /// <summary>
        /// Подсказка последний параметр поиска и время запроса
        /// </summary>
        public String LastSearchToolTip
        {
            get
            {
                // A default DateTime has zero ticks, so the tooltip stays null until a query
                // finishes; both query methods set LastSearchParam before this time, so
                // LastSearchParam is already set when read below.
                if (LastUpdateSearchTime.Ticks == 0)
                {
                    return null;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append("Последний запрос с диапазоном От: ");
                // The tick values stored in the last parameter are turned back into DateTime for
                // display.
                sb.Append((new DateTime(LastSearchParam.FromTime)).ToString());
                sb.Append(" До: ");
                sb.Append((new DateTime(LastSearchParam.ToTime)).ToString());
                sb.Append(" был выполнен в ");
                sb.Append(LastUpdateSearchTime.ToString());
                return sb.ToString();
            }
        }
        #endregion


        #region *Commands*
        /// <summary>
        /// for archivePeriodToday
        /// </summary>
        public ICommand ArchivePeriodTodayCommand
        {
            get
            {
                // Created on first read and reused afterwards; the same lazy pattern holds for
                // every command property below.
                if (_archivePeriodTodayCommand == null)
                {
                    _archivePeriodTodayCommand = new DelegateCommand(ArchivePeriodToday);
                }
                return _archivePeriodTodayCommand;
            }
        }

        /// <summary>
        /// Команда периода для архиа - сегодня
        /// </summary>
        public void ArchivePeriodToday()
        {
            // The period is set first, so the window and SearchParam are updated before the search
            // clones SearchParam.
            ArchivePeriod = EJournalPeriod.Сегодня;
            AsyncSearch();
        }
        //для страницы поиска маршрута
        public ICommand RouteFindPeriodTodayCommand
        {
            get
            {
                if (_routeFindPeriodTodayCommand == null)
                {
                    _routeFindPeriodTodayCommand = new DelegateCommand(RouteFindPeriodToday);
                }
                return _routeFindPeriodTodayCommand;
            }
        }
        /// <summary>
        /// Route page preset: sets the shared window to today, then runs the route query with it.
        /// </summary>
        public void RouteFindPeriodToday()
        {
            RouteFindPeriod = EJournalPeriod.Сегодня;
            AsyncRouteFind();
        }
        /// <summary>
        /// for ArchivePeriodYesterday
        /// </summary>
        public ICommand ArchivePeriodYesterdayCommand
        {
            get
            {
                if (archivePeriodYesterdayCommand == null)
                {
                    this.archivePeriodYesterdayCommand = new DelegateCommand(ArchivePeriodYesterday);
                }
                return archivePeriodYesterdayCommand;
            }
        }
        /// <summary>
        /// Yesterday preset followed by a new search that uses the updated window.
        /// </summary>
        public void ArchivePeriodYesterday()
        {
            ArchivePeriod = EJournalPeriod.Вчера;
            AsyncSearch();
        }
        //
        /// <summary>
        /// Для страницы поиска машины
        /// </summary>
        public ICommand RouteFindPeriodYesterdayCommand
        {
            get
            {
                if (_routeFindReriodYesterdayCommand == null)
                {
                    this._routeFindReriodYesterdayCommand = new DelegateCommand(RouteFindPeriodYesterday);
                }
                return _routeFindReriodYesterdayCommand;
            }
            
        }
        /// <summary>
        /// Yesterday preset for the route page; it moves the same shared window the archive page
        /// uses.
        /// </summary>
        public void RouteFindPeriodYesterday()
        {
            RouteFindPeriod = EJournalPeriod.Вчера;
            AsyncRouteFind();
        }

       
        /// <summary>
        /// for ArchivePeriodWeek
        /// </summary>
        public ICommand ArchivePeriodWeekCommand
        {
            get
            {
                if (archivePeriodWeekCommand == null)
                {
                    this.archivePeriodWeekCommand = new DelegateCommand(ArchivePeriodWeek);
                }
                return archivePeriodWeekCommand;
            }
        }
        /// <summary>
        /// Week preset, then a search over the seven-day window computed by SetPeriod.
        /// </summary>
        public void ArchivePeriodWeek()
        {
            ArchivePeriod = EJournalPeriod.Неделя;
            AsyncSearch();
        }
        //для страницы поиска машины
        public ICommand RouteFindPeriodWeekCommand
        {
            get
            {
                if (_routeFindPeriodWeekCommand == null)
                {
                    this._routeFindPeriodWeekCommand = new DelegateCommand(RouteFindPeriodWeek);
                }
                return _routeFindPeriodWeekCommand;
            }
        }
        /// <summary>
        /// Week preset for the route page, then a route query.
        /// </summary>
        public void RouteFindPeriodWeek()
        {
            RouteFindPeriod = EJournalPeriod.Неделя;
            AsyncRouteFind();
        }

        /// <summary>
        /// for ArchivePeriodMonth
        /// </summary>
        public ICommand ArchivePeriodMonthCommand
        {
            get
            {
                if (archivePeriodMonthCommand == null)
                {
                    this.archivePeriodMonthCommand = new DelegateCommand(ArchivePeriodMonth);
                }
                return archivePeriodMonthCommand;
            }
        }
        /// <summary>
        /// Month preset, then a search over the window computed by SetPeriod.
        /// </summary>
        public void ArchivePeriodMonth()
        {
            ArchivePeriod = EJournalPeriod.Месяц;
            AsyncSearch();
        }
        //для страницы поиска машины
        public ICommand RouteFindPeriodMonthCommand
        {
            get
            {
                if (_routeFindPeriodMonthCommand == null)
                {
                    this._routeFindPeriodMonthCommand = new DelegateCommand(RouteFindPeriodMonth);
                }
                return _routeFindPeriodMonthCommand;
            }
        }
        /// <summary>
        /// Month preset for the route page, then a route query.
        /// </summary>
        public void RouteFindPeriodMonth()
        {
            RouteFindPeriod = EJournalPeriod.Месяц;
            AsyncRouteFind();
        }
        
        #endregion

        /// <summary>
        /// Команда обновить список с анализом галочек на сервере
        /// </summary>
        public ICommand UpdateCombinedPlateListCommand
        {
            get
            {
                if (_updateCombinedPlateListCommand == null)
                {
                    _updateCombinedPlateListCommand = new DelegateCommand(UpdateCombinedPlateList);
                }
                return _updateCombinedPlateListCommand;
            }
        }
        /// <summary>
        /// Rebuilds the online list from the cameras currently marked IsSelectedForOnline.
        /// </summary>
        public void UpdateCombinedPlateList()
        {
            //получаем список проверенных камер с клиента
            List<CameraPlateVM> checkedcamlist = new List<CameraPlateVM>();
            // The camera list is locked while it is enumerated and unlocked in finally, so an
            // exception during the snapshot cannot leave it locked.
            MainVM.CombinedCameraPlateList.Lock();
            try
            {
                //анализируем список
                checkedcamlist.AddRange(((IEnumerable<CameraPlateVM>)MainVM.CombinedCameraPlateList).Where(e => e.IsSelectedForOnline).Select(item => item));
            }
            finally
            {
                MainVM.CombinedCameraPlateList.Unlock();
            }
            //делаем прокладку симулирующую, что список онлайн уже получен - связка
            try
            {
                // Each selected camera's OnlinePlateList is added as is, without copying, so the
                // flattened result stays tied to those live collections.
                ObservableCollection<ObservableCollection<PlateItemVM>> obslist = new ObservableCollection<ObservableCollection<PlateItemVM>>();
                checkedcamlist.ForEach(camplate => obslist.Add(camplate.OnlinePlateList));
                //Список всех распознаний серверов в одной ком.коллекции
                HelperFunc.RunInDispatcher(() =>
                {
                    // The ContinuousLinq SelectMany yields a flattened collection that follows
                    // changes in the outer and inner observable collections, so plates added to a
                    // camera's list later show up without rerunning this method.
                    ReadOnlyContinuousCollection<PlateItemVM> list =
                        obslist.SelectMany(subList => subList);
                    // View creation and its PropertyChanged notification run on the UI dispatcher
                    // at Input priority.
                    this.SetCombinedOnlinePlateList(list);                   
                }, DispatcherPriority.Input);
            }
            catch (Exception e)
            {
                // Failures are only logged; the previous online view stays in place.
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Команда кнопки запроса/обновления для поиска
        /// </summary>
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
        /// Запрашивает у сервера список распознований за временной диапазон
        /// и сохраняет в поток ком.список для поиска
        /// </summary>
        public void AsyncSearch()
        {
            // Busy is raised on the calling thread before any work starts, so the UI reflects it
            // immediately.
            IsBusyCombinedSearchPlateList = true;     
            //клон списка параметров
            IPR_GetPlateListParam localparam = (IPR_GetPlateListParam)HelperFunc.CloneObj(SearchParam);
            // The clone keeps later UI edits to SearchParam out of a query already in flight; the
            // small-picture option is read from the main view model at this moment.
            localparam.IsSmallPic = MainVM.IsLoadSmallPicSearch;
            //проверенные камеры в список
            List<CameraPlateVM> checkedcamlist = new List<CameraPlateVM>();
            // Same locked snapshot as UpdateCombinedPlateList, but with the search selection flag.
            MainVM.CombinedCameraPlateList.Lock();
            try
            {
                //анализируем список
                checkedcamlist.AddRange(((IEnumerable<CameraPlateVM>)MainVM.CombinedCameraPlateList).Where(e => e.IsSelectedForSearch).Select(item => item));
            }
            finally
            {
                MainVM.CombinedCameraPlateList.Unlock();
            }
            //получаем справочник проверенных серверов и камер
            Dictionary<ServerClientVM, List<CameraPlateVM>> servcamdict = new Dictionary<ServerClientVM, List<CameraPlateVM>>();
            // Groups the selected cameras by server so each server gets one request covering all
            // its cameras; cameras A and B on S1 and C on S2 give {S1: [A, B], S2: [C]}.
            checkedcamlist.ForEach(camplate =>
            {
                List<CameraPlateVM> camlist;
                if (servcamdict.TryGetValue(camplate.Server, out camlist))
                {
                    camlist.Add(camplate);
                }
                else
                {
                    camlist = new List<CameraPlateVM>();
                    camlist.Add(camplate);
                    servcamdict[camplate.Server] = camlist;
                }
            });
            // Queries run on a dedicated thread so the caller returns at once; that thread blocks
            // until every per-server task finishes.
            Thread queryThread = new Thread(() =>
            {
                try
                {
                    //стек для ответа
                    ConcurrentStack <Tuple<ServerClientVM,List<IPR_PlateItem>>> stacklist = 
                        new ConcurrentStack<Tuple<ServerClientVM, List<IPR_PlateItem>>>();
                    //список задач по многопоточности
                    List<Task> tasklist = new List<Task>();
                    //анализируем справочник, создаем задачу опроса по каждому серверу с параметрами и каждому стеку
                    servcamdict.Keys.ToList().ForEach(server =>
                    {
                        tasklist.Add(new Task(() =>
                        {
                            // Each task clones again because it sets its own Camid; sharing one
                            // object would let tasks overwrite each other's camera list.
                            IPR_GetPlateListParam localparamtmp = (IPR_GetPlateListParam)HelperFunc.CloneObj(localparam);
                            //формируем строку камер
                            List<String> camidlist = servcamdict[server].Select(cam => cam.CamID).ToList();
                            // Camera ids are joined with commas; ids "3" and "7" are sent as
                            // "3,7".
                            localparamtmp.Camid = string.Join(",", camidlist);

                            // Each task opens its own session from the server's
                            // ThriftServiceManager; GetMultiPlateList returns null on failure
                            // instead of throwing.
                            List<IPR_PlateItem> plist = this.GetMultiPlateList(server.ThriftServiceManager.CreateNewSession(),
                               localparamtmp, MainVM.IsLoadNotAuthenticSearch, true);                       
                            // The concurrent stack takes pushes from all tasks at once; a null
                            // result is pushed too and skipped later.
                            stacklist.Push(Tuple.Create(server, plist));
                        }));
                    });
                    //стартуем задачи
                    tasklist.ForEach(tk => tk.Start());
                    //ждем завершения задач
                    Task.WaitAll(tasklist.ToArray());
                    //последний параметр поиска для истории
                    LastSearchParam = localparam;
                    // LastSearchParam is set before LastUpdateSearchTime, an order
                    // LastSearchToolTip depends on.
                    OnPropertyChanged("LastSearchParam");
                    //дата последнего запроса
                    LastUpdateSearchTime = DateTime.Now;
                    //формируем результирующий список из коллекций
                    List<Object> newsearchlist = new List<Object>();
                    // Stack enumeration yields the last push first, so server order reverses
                    // completion order; the view's Time sort decides what is displayed.
                    foreach (Tuple<ServerClientVM,List<IPR_PlateItem>> tup_item in stacklist)
                    {
                        // A server whose query failed contributes nothing, while results from the
                        // other servers are still shown.
                        if (tup_item.Item2 == null) continue;
                        //вложенный запрос для сортировки по времени
                        foreach (IPR_PlateItem plateitem in tup_item.Item2.OrderByDescending(x => x.Time))
                        {
                            // Each raw item is wrapped together with the camera view model looked
                            // up by its camera id on the answering server's PlateReader.
                            PlateItemVM newp_item = new PlateItemVM(plateitem,tup_item.Item1.PlateReader.GetCameraPlateByID(plateitem.Camid));
                            newsearchlist.Add(newp_item);
                        }                       
                    }
                    // The view is replaced on the UI thread through the dispatcher.
                    HelperFunc.RunInDispatcher(() => this.SetCombinedSearchPlateList(newsearchlist), DispatcherPriority.Input);
                }
                catch (Exception e)
                {
                    // An exception escaping a task surfaces from Task.WaitAll as an
                    // AggregateException and lands here; the old view is kept.
                    Log.Error(e.Message);
                }
                finally
                {
                    // Busy is cleared whether the query succeeded or not.
                    IsBusyCombinedSearchPlateList = false;
                }
                
            });
            // Started without waiting; with no camera selected there are no tasks, WaitAll returns
            // at once and the view is replaced by an empty list.
            queryThread.Start();
        }

        /// <summary>
        /// Запрашивает сервер, список распознаваний
        /// </summary>
        /// <param name="service"></param>
        /// <param name="param"></param>
        /// <param name="isLoadNotAuthentic">
        /// если IsNotAuthentic=true то грузить маркированные как неоцененные.
        /// Онлайн=false поиск зависит от установки галочки на форме поиска
        /// </param>
        public List<IPR_PlateItem> GetMultiPlateList(ThriftService service, IPR_GetPlateListParam param
            , bool isLoadNotAuthentic, bool logprivilege)
        {
            try
            {
                // A null service or parameter yields null, which the query methods treat as no
                // result for that server.
                if (service == null)
                {
                    Log.Error("service == null");
                    return null;
                }
                if (param == null)
                {
                    return null;
                }
                //новый наполняем параметрами
                IPR_GetPlateListParam newparam = (IPR_GetPlateListParam)HelperFunc.CloneObj(param);
                // Works on a clone so the caller's parameter keeps its own IsLoadNotAuthentic.
                newparam.IsLoadNotAuthentic = isLoadNotAuthentic;
                //если IsNotAuthentic=true то грузить маркированные как неоцененные.
                //Онлайн=false поиск зависит от установки галочки на форме поиска
                List<IPR_PlateItem> list = null;

                // The request runs inside service.Execute, and the closure captures its result in
                // list.
                service.Execute(() =>
                {
                    list = service.GetPlateList(newparam);
                });
                return list;
            }
            catch (IPR_Exception e)
            {
                // An IPR_Exception is logged and written to the journal at the level it carries;
                // any other exception is logged as an error; both paths return null.
                Log.Warn("Ошибка во время получения списка распознанных номеров. Server: " + e.Mymessage);
                JournalList.LevelLog(e.Level, "Ошибка во время получения списка распознанных номеров. Server: " + e.Mymessage, true);
                return null;
            }
            catch (Exception e)
            {
                Log.Error("Ошибка во время получения списка распознанных номеров. " + e.Message);
                JournalList.Error("Ошибка во время получения списка распознанных номеров. " + e.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Команда кнопки запроса/обновления для поиска
        /// </summary>
        public ICommand AsyncRouteFindCommand
        {
            get
            {
                if (_asyncRouteFindCommand == null)
                {
                    _asyncRouteFindCommand = new DelegateCommand(AsyncRouteFind);
                }
                return _asyncRouteFindCommand;
            }
        }


        public void AsyncRouteFind()
        {
            // Mirrors AsyncSearch step by step; it differs only in sending a plate filter and in
            // the view it fills.
            IsBusyCombinedRouteFindList = true;
            //клон списка параметров
            IPR_GetPlateListParam localparam = (IPR_GetPlateListParam)HelperFunc.CloneObj(SearchParam);
            localparam.IsSmallPic = MainVM.IsLoadSmallPicSearch;
            //проверенные камеры в список
            List<CameraPlateVM> checkedcamlist = new List<CameraPlateVM>();
            MainVM.CombinedCameraPlateList.Lock();
            try
            {
                //анализируем список
                checkedcamlist.AddRange(((IEnumerable<CameraPlateVM>)MainVM.CombinedCameraPlateList).Where(e => e.IsSelectedForSearch).Select(item => item));
            }
            finally
            {
                MainVM.CombinedCameraPlateList.Unlock();
            }
            //получаем справочник проверенных серверов и камер
            Dictionary<ServerClientVM, List<CameraPlateVM>> servcamdict = new Dictionary<ServerClientVM, List<CameraPlateVM>>();
            checkedcamlist.ForEach(camplate =>
            {
                List<CameraPlateVM> camlist;
                if (servcamdict.TryGetValue(camplate.Server, out camlist))
                {
                    camlist.Add(camplate);
                }
                else
                {
                    camlist = new List<CameraPlateVM>();
                    camlist.Add(camplate);
                    servcamdict[camplate.Server] = camlist;
                }
            });
            Thread queryThread = new Thread(() =>
            {
                try
                {
                    //стек для ответа
                    ConcurrentStack<Tuple<ServerClientVM, List<IPR_PlateItem>>> stacklist =
                        new ConcurrentStack<Tuple<ServerClientVM, List<IPR_PlateItem>>>();
                    //список задач по многопоточности
                    List<Task> tasklist = new List<Task>();
                    //анализируем справочник, создаем задачу опроса по каждому серверу с параметрами и каждому стеку
                    servcamdict.Keys.ToList().ForEach(server =>
                    {
                        tasklist.Add(new Task(() =>
                        {
                            IPR_GetPlateListParam localparamtmp = (IPR_GetPlateListParam)HelperFunc.CloneObj(localparam);
                            //формируем строку камер
                            List<String> camidlist = servcamdict[server].Select(cam => cam.CamID).ToList();
                            localparamtmp.Camid = string.Join(",", camidlist);
                            // The route string is uppercased and transliterated to Latin before
                            // being sent as Plate, the same normalization the local filters use.
                            localparamtmp.Plate = PlateTransliteration.Rus2Lat(RouteFindString.ToUpper());

                            List<IPR_PlateItem> plist = this.GetMultiPlateList(server.ThriftServiceManager.CreateNewSession(),
                               localparamtmp, MainVM.IsLoadNotAuthenticSearch, true);
                            stacklist.Push(Tuple.Create(server, plist));
                        }));
                    });
                    //стартуем задачи
                    tasklist.ForEach(tk => tk.Start());
                    //ждем завершения задач
                    Task.WaitAll(tasklist.ToArray());
                    //последний параметр поиска для истории
                    LastSearchParam = localparam;
                    // Route and archive searches write the same LastSearchParam and
                    // LastUpdateSearchTime, so the tooltip describes whichever ran last.
                    OnPropertyChanged("LastSearchParam");
                    //дата последнего запроса
                    LastUpdateSearchTime = DateTime.Now;
                    //формируем результирующий список из коллекций
                    List<Object> newsearchlist = new List<Object>();
                    foreach (Tuple<ServerClientVM, List<IPR_PlateItem>> tup_item in stacklist)
                    {
                        if (tup_item.Item2 == null) continue;
                        //вложенный запрос для сортировки по времени
                        foreach (IPR_PlateItem plateitem in tup_item.Item2.OrderByDescending(x => x.Time))
                        {
                            PlateItemVM newp_item = new PlateItemVM(plateitem, tup_item.Item1.PlateReader.GetCameraPlateByID(plateitem.Camid));
                            newsearchlist.Add(newp_item);
                        }
                    }
                    // The result replaces the route view, not the search view.
                    HelperFunc.RunInDispatcher(() => this.SetCombinedRouteFindList(newsearchlist), DispatcherPriority.Input);
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
                finally
                {
                    // Busy is cleared whether the route query succeeded or not.
                    IsBusyCombinedRouteFindList = false;
                }

            });
            queryThread.Start();
        }

        

        //отчет--
        /// <summary>
        /// Команда кнопки запроса/обновления для отчета
        /// </summary>
        public ICommand AsyncReportSearchCommand
        {
            get
            {
                if (_asyncReportSearchCommand == null)
                {
                    _asyncReportSearchCommand = new DelegateCommand(AsyncReportSearch);
                }
                return _asyncReportSearchCommand;
            }
        }

        public void AsyncReportSearch()
        {
            // The report query runs in GeneralReportDuration with SearchReportParam, whose window
            // comes from FromReportTime and ToReportTime.
            GeneralReportDuration.AsyncReportSearch(SearchReportParam);            
        }
        /// <summary>
        /// Команда кнопки регенерации отчета
        /// </summary>
        public ICommand ReGenerateReportCommand
        {
            get
            {
                if (_reGenerateReportCommand == null)
                {
                    _reGenerateReportCommand = new DelegateCommand(ReGenerateReport);
                }
                return _reGenerateReportCommand;
            }
        }


        public void ReGenerateReport()
        {
            // Regeneration is handled entirely by GeneralReportDuration.
            GeneralReportDuration.ReGenerateReport();
        }


        /// <summary>
        /// Команда кнопки копирования номеров в буфер
        /// </summary>
        public ICommand CopyPlateNumbersToClipboardCommand
        {
            get
            {
                if (_copyPlateNumbersToClipboardCommand == null)
                {
                    _copyPlateNumbersToClipboardCommand = new DelegateCommand<IList>(CopyPlateNumbersToClipboard);
                }
                return _copyPlateNumbersToClipboardCommand;
            }
        }


        /// <summary>
        /// Writes the plate of each selected row to the clipboard, one per line.
        /// </summary>
        public void CopyPlateNumbersToClipboard(IList list)
        {
            StringBuilder sb = new StringBuilder();
            // PlateItemVM entries are written first and report rows after, so a mixed selection
            // comes out grouped by type, not in selection order.
            foreach (var platevm in list.OfType<PlateItemVM>())
            {
                sb.Append(platevm.GetPlate(true, true));
                sb.Append(Environment.NewLine);
            }
            foreach (var platevm in list.OfType<PlateReportItem2VM>())
            {
                // Report rows contribute the plate of their Plate item, formatted the same way.
                sb.Append(platevm.Plate.GetPlate(true, true));
                sb.Append(Environment.NewLine);
            }
            // The text is placed on the clipboard in Unicode form; with no matching rows an empty
            // string is placed there.
            Clipboard.SetData(DataFormats.UnicodeText, sb.ToString());
        }


        public void BeginView()
        {

        }
    }
}

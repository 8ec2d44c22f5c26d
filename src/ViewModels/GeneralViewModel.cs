#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Views;
using System.Windows.Forms;
using Screen = System.Windows.Forms.Screen;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.Other;
using PrideTo.IPRecord.IPRThrift;

#endregion

namespace PrideTo.IPRecord.Main.ViewModels
{
	/// <summary>
	///     Класс описывает модель, предназначенную для управления окном, на котором отображаются объекты GridTemplateVM.
	/// </summary>
	public class GeneralViewModel : ViewModelBase
	{
		#region Constructor

		/// <summary>
		///     Создает новый экземпляр GeneralViewModel.
		/// </summary>
		/// <param name="mainVM">Указатель на класс MainViewModel, который будет сохранён в свойстве MainVM.</param>
        /// <param name="id">Идентификатор.</param>
        public GeneralViewModel(MainViewModel mainVM, int id)
		{
			// A null main model is rejected at once, because almost every member dereferences
			// MainVM.
			if (mainVM == null)
			{
				Log.Warn("Параметр mainVM == null");
				throw new ArgumentNullException("mainVM");
			}

		    // The archive viewer is created with this window as its owner before any state is set.
		    ArchiveViewerVM = new ArchiveViewerVM(this);

		    _defaultGeneralViewState = EGeneralViewState.SURVEILLANCE;
		    _generalViewState = _defaultGeneralViewState;
		    StartupGeneralViewState = _defaultGeneralViewState;

		    GeneralConfigObj = new GeneralConfig();
            MainVM = mainVM;
            ID = id;
        }

        #endregion Constructor

        public EGeneralViewState StartupGeneralViewState { get; protected set; }
		protected EGeneralViewState _defaultGeneralViewState;
        protected EGeneralViewState _generalViewState;
        public GeneralConfig GeneralConfigObj;

		#region WindowTitle

        protected string GetDilerWindowName()
        {
            return String.Format("{0} - v{1} Окно {2}.", App.Product, App.Version, ID);
        }

        public string WindowTitle
        {
            get
            {
                var res = GetDilerWindowName();
                // ToList takes a snapshot, so changes to the server list during enumeration do not
                // break the loop. Only servers with a demo day count add a suffix to the title.
                foreach (var serveritem in MainVM.ServerClientListOnlyConnected.ToList())
			        {
			            if (serveritem.LicenceParam.IsDaysLeftDemo)
			            {
			                var sb = new System.Text.StringBuilder();
			                sb.Append(" Серверу ");
			                sb.Append(serveritem.DisplayName);
			                sb.Append(" - осталось работать ");
			                sb.Append(serveritem.LicenceParam.DaysLeftDemo);
			                sb.Append(" дней");
			                if (serveritem.LicenceParam.IsDemoMode)
			                {
			                    sb.Append(" в пробном режиме");
			                }
			                sb.Append(".");
			                res += sb;
			            }
			        }
                return res;
            }
        }

        public void RefreshWindowTitle()
        {
            OnPropertyChanged("WindowTitle");
        }

        #endregion WindowTitle

        #region IsShowServerCameraList

        protected bool _isShowServerCameraList = true;

	    public bool IsShowServerCameraList
	    {
	        get { return _isShowServerCameraList; }
	        set
	        {
	            if (value == _isShowServerCameraList) return;
                _isShowServerCameraList = value;
                OnPropertyChanged("IsShowServerCameraList");
	        }
	    }

        #endregion IsShowServerCameraList

        #region Текущий режим

        public bool IsGeneralViewSURVEILLANCE
        {
            get
            {
                return GeneralViewState == EGeneralViewState.SURVEILLANCE;
            }
         
        }


        public bool IsGeneralViewARCHIVE
        {
            get
            {
                return GeneralViewState == EGeneralViewState.ARCHIVE;
            }

        }

        public bool IsGeneralViewPLATEREADER
        {
            get
            {
                return GeneralViewState == EGeneralViewState.PLATEREADER;
            }

        }

        public EGeneralViewState GeneralViewState
        {
            get
            {
                return _generalViewState;
            }
            set
            {
                if (_generalViewState == value)
                {
                    return;
                }
                var oldValue = _generalViewState;
                // The new state is stored before the switch so that IsShowGridTemplate, read
                // inside the sync calls, already reflects the target view.
                _generalViewState = value;

                switch (value)
                {
                    case EGeneralViewState.SURVEILLANCE:
                    case EGeneralViewState.CONFIG:
                        if (value == EGeneralViewState.SURVEILLANCE)
                        {
                            NavigateToGeneralPage();
                        }
                        else if (value == EGeneralViewState.CONFIG)
                        {
                            NavigateToConfigPage();
                        }

                        // Coming back to a live view from archive or plate reading reopens the
                        // streams of the selected template. The streams are synced before the
                        // archive viewer is stopped.
                        if (oldValue == EGeneralViewState.ARCHIVE ||
                            oldValue == EGeneralViewState.PLATEREADER)
                        {
                            //Если вернулись с вида архива - создать нужные потоки для отображения видео в выбранном шаблоне
                            SyncronizeIsVisibleInGridTemplateCount(SelectedGridTemplate);

                            if (oldValue == EGeneralViewState.ARCHIVE)
                            {
                                ArchiveViewerVM.EndView();
                            }
                        }
                        break;
                    case EGeneralViewState.PLATEREADER:
                        NavigateToPlateReaderPage();

                        // Moving between CONFIG and SURVEILLANCE does not touch the streams,
                        // because both views show the grid. Only leaving for plate reading or
                        // archive closes them.
                        if (oldValue == EGeneralViewState.SURVEILLANCE ||
                            oldValue == EGeneralViewState.CONFIG)
                        {
                            //Если переходим из онлайн-вида или конифгурации - закрыть потоки камер, идущих в плейт ридер
                            CloseGridTemplate(SelectedGridTemplate);
                            SyncronizeIsVisibleInGridTemplateCount(SelectedGridTemplate);
                        }

                        if (oldValue == EGeneralViewState.ARCHIVE)
                        {
                            ArchiveViewerVM.EndView();
                        }

                        MainVM.PlateReaderViewerVM.BeginView();
                        break;
                    case EGeneralViewState.ARCHIVE:
                        NavigateToArchivePage();

                        if (oldValue == EGeneralViewState.SURVEILLANCE ||
                            oldValue == EGeneralViewState.CONFIG)
                        {
                            //Если переходим из онлайн-вида или конифгурации - закрыть потоки камер, идущих в архив
                            CloseGridTemplate(SelectedGridTemplate);
                            SyncronizeIsVisibleInGridTemplateCount(SelectedGridTemplate);
                        }
                        ArchiveViewerVM.BeginView();
                        break;
                    default:
                        break;
                }
                // No change notification is raised for IsGeneralViewPLATEREADER or
                // IsShowGridTemplate here.
                OnPropertyChanged("IsGeneralViewARCHIVE");
                OnPropertyChanged("IsGeneralViewSURVEILLANCE");

                OnPropertyChanged("GeneralViewState");
            }
        }
	    #endregion Текущий режим

        #region Загрузка и сохранение конфигурации
        private readonly ConfigPath _configPath = new ConfigPath(true);
	    /// <summary>
	    /// Each window has its own file, for example general_2.xml for window 2.
	    /// </summary>
	    private string ConfigFileNameGeneral { get { return "general_" + ID + ".xml"; } }

        /// <summary>
        ///     Загружает конфигурацию окна из файлов и применяет её к модели.
        /// </summary>
        public void LoadConfig()
        {
           // The file is read before the empty-template check, but deserialization itself selects
           // a template through SetSelectedGridTemplateIndexFromID. If the template list is empty
           // at that point, the load throws and is caught as a failure.
           DeserializeGeneralFromXML();
            //Убеждаемся, что есть хотя бы один шаблон окна.
            if (MainVM.GridTemplateList.OfType<GridTemplateVM>().Count() == 0)
            {
                AddGridTemplate();
            }
        }

        


        /// <summary>
        ///     Загружает конфигурацию окна из файла.
        /// </summary>
        /// <returns>true - если загрузка прошла успешно.</returns>
        private bool DeserializeGeneralFromXML()
        {
            try
            {
                var xmlserializer = new XmlSerializer(typeof(GeneralConfig));
                // A missing file is not an error: the defaults from the constructor stay in place
                // and loading continues.
                if (File.Exists(_configPath.FullConfigName(ConfigFileNameGeneral)))
                {
                    using (TextReader tr2 = new StreamReader(_configPath.FullConfigName(ConfigFileNameGeneral)))
                        GeneralConfigObj = (GeneralConfig)xmlserializer.Deserialize(tr2);
                }

                // A missing row height is filled with a default of 300 pixels, which is written
                // into the config object but not saved to the file here.
                if (GeneralConfigObj.LastPlateRowHeight != null)
                {
                    var gridLengthConverter = new GridLengthConverter();
                    LastPlateRowHeight = (GridLength)gridLengthConverter.ConvertFromString(GeneralConfigObj.LastPlateRowHeight);
                 }
                else
                {
                    var gridLengthConverter = new GridLengthConverter();
                    GeneralConfigObj.LastPlateRowHeight = gridLengthConverter.ConvertToString(new GridLength(300, GridUnitType.Pixel));
                    OnPropertyChanged("LastPlateRowHeight");
                 
                }
                

                // Opens or closes the window according to the saved IsEnabled flag. This runs
                // after the template is selected, so the stream sync on show sees a valid
                // selection.
                SetSelectedGridTemplateIndexFromID(GeneralConfigObj.SelectedGridTemplateID);
                IsShow = IsEnabled;

                return true;
            }
            catch (System.Exception e)
            {
                Log.Error(e.Message);
                // The second argument's meaning belongs to JournalList. Any load failure,
                // including a parse error, leaves whatever configuration was already in memory.
                JournalList.Warning(
                    @"Не удалось загрузить настройки из файла " + _configPath.FullConfigName(ConfigFileNameGeneral),
                    true);
                return false;
            }
        }

        /// <summary>
        ///     Сохраняет конфигурацию окна в файл.
        /// </summary>
        /// <returns>True - если сохранение прошло успешно.</returns>
        private bool SerializeGeneralToXML()
        {
            try
            {
                 var xmlserializer = new XmlSerializer(typeof(GeneralConfig));
                // The file is overwritten in full on every save. If an exception occurs between
                // opening and Close, the writer is not closed and false is returned.
                TextWriter tr2 = new StreamWriter(_configPath.FullConfigName(ConfigFileNameGeneral));
                xmlserializer.Serialize(tr2, GeneralConfigObj);
                tr2.Close();

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
        }


        #endregion

        #region ID

        private int _ID;
        public int ID
        {
            get
            {
                return _ID;
            }
            private set
            {
                if (_ID == value)
                    return;

                _ID = value;

                OnPropertyChanged("ID");
            }
        }

        #endregion ID


        #region Параметры Конфигурации View с плейт ридером

        public GridLength LastPlateRowHeight
        {
            get
            {
                var converter = new GridLengthConverter();
                // The stored value is a string parsed by GridLengthConverter. When it is missing,
                // the getter writes the default of 300 pixels back into the config object.
                if (GeneralConfigObj.LastPlateRowHeight != null)
                {
                    var res = (GridLength)converter.ConvertFromString(GeneralConfigObj.LastPlateRowHeight);

                    return res;
                }
                var defres = new GridLength(300, GridUnitType.Pixel);
                GeneralConfigObj.LastPlateRowHeight = converter.ConvertToString(defres);
                OnPropertyChanged("LastPlateRowHeight");
                return defres;
            }
            set
            {
                var converter = new GridLengthConverter();

                GeneralConfigObj.LastPlateRowHeight = converter.ConvertToString(value);
                OnPropertyChanged("LastPlateRowHeight");
                // Every change, such as each splitter move, rewrites the XML file.
                SerializeGeneralToXML();
            }
        }
        #endregion Параметры Конфигурации View с плейт ридером

        #region Развернутость окна по всему экрану

        public bool IsFullScreen
        {
            get { return GeneralConfigObj.IsFullScreen; }
            set
            {

                // Full screen removes the border and maximizes the window. Leaving it restores the
                // border but keeps the current WindowState.
                if (value)
                {
                    MainViewObj.WindowState = WindowState.Maximized;
                    MainViewObj.WindowStyle = WindowStyle.None;
                }
                else
                {
                    MainViewObj.WindowStyle = WindowStyle.SingleBorderWindow;
                }
                GeneralConfigObj.IsFullScreen = value;
                OnPropertyChanged("IsFullScreen");
                SerializeGeneralToXML();
            }
        }
        #endregion

        #region Активность окна

        public bool IsEnabled
        {
            get { return GeneralConfigObj.IsEnabled; }
            set
            {
                // The file is written only on a real change.
                if (GeneralConfigObj.IsEnabled == value)
                    return;
                GeneralConfigObj.IsEnabled = value;
                SerializeGeneralToXML();
                OnPropertyChanged("IsEnabled");
            }
        }

        #region IsShowGridTemplate

        public bool IsShowGridTemplate
        {
            get
            {
                // The grid counts as displayed only while the window is visible and in a live or
                // configuration view. Stream counting relies on this test.
                return IsShow && ((GeneralViewState == EGeneralViewState.SURVEILLANCE ||
                        GeneralViewState == EGeneralViewState.CONFIG));
            }
        }



        #endregion IsShowGridTemplate

        #endregion Активность окна

        #region Отображение окна
        public bool IsShow
        {
            get
            {
                if (MainViewObj == null) return false;
                return  MainViewObj.IsVisible;
            }

            set
            {
                // Repeating the current value does nothing, so a visible window is never
                // recreated.
                if (IsShow == value) return;

                if (value)
                {
                    var newMainView = new MainView();

                    // Вычисляем стартовое окно
                    if (MainVM.IsSurveillancePageAbility)
                    {
                        StartupGeneralViewState = EGeneralViewState.SURVEILLANCE;
                    }
                    else if (MainVM.IsPlateReaderPageAbility)
                    {
                        StartupGeneralViewState = EGeneralViewState.PLATEREADER;
                    }
                    else
                    {
                        StartupGeneralViewState = _defaultGeneralViewState;
                    }

                    newMainView.WindowStartupLocation = WindowStartupLocation.Manual;
                    newMainView.WindowState = WindowState.Normal;

                    // Если количество мониторов меньше, чем окон, то используем последний монитор для открытия лишних окон
                    int index = (ID > Screen.AllScreens.Count())
                        ? Screen.AllScreens.Count()
                        : ID;
                    // WorkingArea excludes the taskbar, so the window's top-left corner lands
                    // inside the usable part of the chosen monitor before it is maximized there.
                    var rect = Screen.AllScreens[index - 1].WorkingArea;
                    newMainView.Left = rect.Left;
                    newMainView.Top = rect.Top;
                    // MainViewObj must be assigned before Show and the stream sync below, because
                    // IsShow and IsShowGridTemplate read MainViewObj.IsVisible to decide whether
                    // this window's template counts as displayed.
                    MainViewObj = newMainView;
                    newMainView.DataContext = MainVM;
                   
                    // Each page binds to this window model while the window itself binds to the
                    // shared MainVM, so several windows can show different templates against one
                    // MainVM.
                    newMainView.GeneralPageObj.DataContext = this;
                    newMainView.ArchivePageObj.DataContext = this;
                    newMainView.ConfigPageObj.DataContext = this;
                    newMainView.PlateReaderPageObj.DataContext = this;

                    newMainView.Show();
                    newMainView.Activate();
                    // Maximizing happens after Show so the window maximizes on the monitor it was
                    // placed on above, not on the primary one.
                    MainViewObj.WindowState = WindowState.Maximized;
                    IsFullScreen = MainVM.IsFullScreen;
                    // Runs only after Show, when IsVisible is true, so this window's template is
                    // counted among the visible ones and its camera streams are opened.
                    SyncronizeIsVisibleInGridTemplateCount(SelectedGridTemplate);

                    //Обработка закрытия окна
                    newMainView.Closed += (sender, e) =>
                    {
                        // On close, the counters of the template's cameras are decremented first
                        // and then recomputed across all windows that are still visible. The
                        // window is no longer visible here, so its template drops out of the
                        // recount.
                        CloseGridTemplate(SelectedGridTemplate);
                        SyncronizeIsVisibleInGridTemplateCount(SelectedGridTemplate);

                        CloseArchiveViewer();
                        MainVM.CheckNeedCloseHttpHelp();

                        OnPropertyChanged("IsShow");
                    };

                    if (MainVM.IsShowMainGateControlWindow)
                    {
                        MainVM.ShowMainGateControlWindow();
                    }

                }
                else if (MainViewObj != null)
                {
                    // Close raises the Closed handler above, which releases the streams, before
                    // the page DataContexts are cleared and the reference is dropped.
                    MainViewObj.Close();

                    MainViewObj.GeneralPageObj.DataContext = null;
                    MainViewObj.ArchivePageObj.DataContext = null;
                    MainViewObj.ConfigPageObj.DataContext = null;
                    MainViewObj.PlateReaderPageObj.DataContext = null;
                    MainViewObj = null;
                }
                OnPropertyChanged("IsShow");

                //If autoload - check if there any new images
                MainVM.CheckAutoLoadOnlinePlatePicture();
            }
        }

        /// <summary>
        ///     Ссылка на отображаемый объект View
        /// </summary>
        private MainView _mainViewObj;
        public MainView MainViewObj
        {
            get { return _mainViewObj; }

            set
            {
                if (_mainViewObj == value) return;
                _mainViewObj = value;
                OnPropertyChanged("MainViewObj");
            }
        }

        /// <summary>
        ///     Ссылка на архивный просмотрщик
        /// </summary>
        public ArchiveViewerVM ArchiveViewerVM { get; private set; }

        /// <summary>
        ///     Ссылка на главную ViewModel
        /// </summary>
        public MainViewModel MainVM { get; private set; }
        #endregion Отображение окна

       #region Выбранный шаблон окна.
        /// <summary>
       /// Закрывает отображаемые в шаблоне потоки
       /// </summary>
       /// <param name="selected"></param>
        public void CloseGridTemplate(int selected)
        {
            // Out-of-range indexes, including -1 before any selection, are logged and ignored.
            if (selected < 0 || selected >= MainVM.GridTemplateList.Count)
            {
                Log.Error(@"Номер выбранного шаблона " + selected + @" выходит за пределы списка шаблонов.");
                return;
            }
            //Закрывает (уменьшает счётчик) у всех камер нужно количество потоков
            foreach (var gridTemplateItemVM in MainVM.GridTemplateList[selected].ItemListRead)
            {
                // Only DeviceVM targets are adjusted. Null or other device types are skipped.
                var deviceVM = gridTemplateItemVM.Device.Target as DeviceVM;
                if (deviceVM != null)
                {
                    deviceVM.IsVisibleInGridTemplateCount--;
                    deviceVM.RemoveLocalGridTemplate(gridTemplateItemVM);
                    deviceVM.CheckChangeSecondStream();
                }
            }
        }
      public void CloseArchiveViewer()
      {
            if (IsGeneralViewARCHIVE)
            {
                ArchiveViewerVM.EndView();
            }
        }
        /// <summary>
        /// Recomputes, under the template list lock, how many visible cells each camera occupies
        /// across every shown window, with this window counted as showing newSelected. The argument
        /// takes effect only while this window shows a template. Nothing happens unless the current
        /// SelectedGridTemplate is a valid index.
        /// </summary>
        private void SyncronizeIsVisibleInGridTemplateCount(int newSelected)
        {
            if (SelectedGridTemplate >= 0 && SelectedGridTemplate < MainVM.GridTemplateList.Count)
            {
                MainVM.GridTemplateList.Lock();
                try
                {
                    //Сначала получаем список "старых" видимых камер, т.е. если этот шаблон отображается, то всех кроме выбранного, все остальные берём с выбранным шаблоном.
                    //Например, GeneralView1 отображает Template1, а GeneralView3 отображает Template2.
                    //Мы работаем с GeneralView3 и хотим выбрать Template1
                    //Сначала получаем список "старых" видимых камер, т.е. камер используемых в Template2.
                    var isIconShowGridTemplateOld = new List<GridTemplateBaseVM>(from item in MainVM.GeneralViewModelList
                                                                           where item.IsShowGridTemplate
                                                                           select MainVM.GridTemplateList[item.SelectedGridTemplate]);
                    //Получаем список собственно стариых камер из Template2
                    var isIconItemsOld = new List<GridTemplateItemVM>();
                    isIconShowGridTemplateOld.ForEach(gt => isIconItemsOld.AddRange(gt.ItemListRead));
                    // Distinct keeps one entry per camera even when several cells or windows show
                    // it. Cells whose Device target is not a DeviceBaseVM are dropped.
                    var isIconDeviceOld = new List<DeviceBaseVM>((from gti in isIconItemsOld select gti.Device.Target as DeviceBaseVM).Distinct().Where(item => item != null));

                    //А теперь минусуем их
                    var isIconShow = new List<GridTemplateBaseVM>(from item in MainVM.GeneralViewModelList
                                                                  where item.IsShowGridTemplate && !ReferenceEquals(item, this)
                                                             select MainVM.GridTemplateList[item.SelectedGridTemplate]);

                    if (IsShowGridTemplate)
                    {
                        isIconShow.Add(MainVM.GridTemplateList[newSelected]);
                    }

                    var isIconItems = new List<GridTemplateItemVM>();

                    isIconShow.ForEach(gt => isIconItems.AddRange(gt.ItemListRead));

                    var isIconDevice = new List<DeviceBaseVM>((from gti in isIconItems select gti.Device.Target as DeviceBaseVM).Distinct().Where(item => item != null));

                    //Для камер из новых отображаемых шаблонов - очищаем список локальных шаблонов.
                    isIconDevice.ForEach(dev => dev.ClearLocalGridTemplates());
                    //Добавляем обратные ссылки к ним вообще
                    isIconItems.ForEach(gti => (gti.Device.Target as DeviceBaseVM)?.AddLocalGridTemplate(gti));

                    // Cameras that were visible before but appear in no displayed template now get
                    // a counter of exactly zero rather than a decrement, so they cannot go
                    // negative.
                    var isIconDeviceDelete = new List<DeviceBaseVM>(isIconDeviceOld.Except(isIconDevice));
                    isIconDeviceDelete.ForEach(dev => dev.IsVisibleInGridTemplateCount = 0);
                    // The counter equals the number of cells referring to the camera across all
                    // shown templates. For example, a camera in 2 cells of Template1 and 1 cell of
                    // Template2, both on screen, gets 3.
                    isIconDevice.ForEach(
                        dev =>
                            dev.IsVisibleInGridTemplateCount =
                                isIconItems.Where(gti => ReferenceEquals(gti.Device.Target, dev)).Count());
                }
                finally
                {
                    MainVM.GridTemplateList.Unlock();
                }
            }
         }

        /// <summary>
        ///     Индекс текущего шаблона в списке шаблонов MainVM.GridTemplateList, который отображается на окне.
        ///     Установка нового значения запишет это значение в конфигурационный файл.
        /// </summary>
        protected int _tempSelectedGridTemplate = -1;

        public int SelectedGridTemplate
        {
            get
            {
                return _tempSelectedGridTemplate;
            }
            set
            {
                bool firstSet;
                // -1 marks that no template has been selected yet. The first assignment skips the
                // sync and the unsubscribe because there is no previous template to release.
                if (SelectedGridTemplate == -1)
                {
                    firstSet = true;
                }
                else
                {
                    firstSet = false;
                }

                var isValue = !(value == SelectedGridTemplate);
                //если уже создан список шаблонов - то делаем сразу синхронизацию видимых камер.
                if (!firstSet)
                {
                    // The sync runs even when the index is unchanged, so assigning the same value
                    // again re-evaluates stream counts.
                    SyncronizeIsVisibleInGridTemplateCount(value);
                }
                if (isValue)
                {
                    if (!firstSet)
                    {
                        // The handler is moved from the old template's item list to the new one,
                        // so cell additions and removals adjust counters only for the template
                        // this window shows.
                        MainVM.GridTemplateList[SelectedGridTemplate].ItemListBase.CollectionChanged -= OnSelectedGridTemplateItemsChanged;
                       
                    }
                    // The template's ID is stored, not its index, so the selection survives
                    // reordering of the list between runs.
                    GeneralConfigObj.SelectedGridTemplateID = MainVM.GridTemplateList[value].ID;
                    _tempSelectedGridTemplate = value;
                    MainVM.GridTemplateList[SelectedGridTemplate].ItemListBase.CollectionChanged += OnSelectedGridTemplateItemsChanged;
                    OnPropertyChanged("SelectedGridTemplate");
                    SerializeGeneralToXML();
                }
            }
        }

        /// <summary>
        /// Keeps camera counters in step while cells are added to or removed from the displayed
        /// template. When this window is not showing the grid, the counts are left to the next full
        /// sync.
        /// </summary>
        private void OnSelectedGridTemplateItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsShowGridTemplate)
            {
                return;
            }
            // A Move keeps the same items, so the counters stay as they are.
            if (e.Action == NotifyCollectionChangedAction.Move) return;

            if (e.NewItems != null)
            {
                foreach (var gridTemplateItem in e.NewItems)
                {
                    if ((gridTemplateItem is GridTemplateItemVM) && ((gridTemplateItem as GridTemplateItemVM).Device.Target is DeviceVM))
                    {
                        ((gridTemplateItem as GridTemplateItemVM).Device.Target as DeviceVM).IsVisibleInGridTemplateCount++;
                        ((gridTemplateItem as GridTemplateItemVM).Device.Target as DeviceVM).AddLocalGridTemplate(gridTemplateItem as GridTemplateItemVM);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (var gridTemplateItem in e.OldItems)
                {
                    if ((gridTemplateItem is GridTemplateItemVM) && ((gridTemplateItem as GridTemplateItemVM).Device.Target is DeviceVM))
                    {
                        ((gridTemplateItem as GridTemplateItemVM).Device.Target as DeviceVM).IsVisibleInGridTemplateCount--;
                        ((gridTemplateItem as GridTemplateItemVM).Device.Target as DeviceVM).RemoveLocalGridTemplate(gridTemplateItem as GridTemplateItemVM);
                    }
                }
            }
            // A Reset carries no OldItems, so the counters would be left stale. Only a warning is
            // written.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
             Log.Warn("NotifyCollectionChangedAction.Reset НЕ обрабатывается и не должен вызываться!");
            }
        }


        /// <summary>
        ///     Устанавливает индекс текущего шаблона в списке шаблонов MainVM.GridTemplateList, который отображается на этом окне,
        ///     по Id шаблона.
        /// </summary>
        /// <param name="id">
        ///     Id отображаемого шаблона.
        ///     Если в MainVM.GridTemplateList нет шаблонов с таким Id - будет выбран первый шаблон.
        ///     Если в списке нет ни одного шаблона - произойдёт исключение!
        /// </param>
        public void SetSelectedGridTemplateIndexFromID(Guid id)
        {
            int newIndex;
            MainVM.GridTemplateList.Lock();
            try
            {
                // An ID that is not found makes FirstOrDefault return null and IndexOf return -1.
                // That value falls back to the first template below.
                newIndex = MainVM.GridTemplateList.IndexOf(MainVM.GridTemplateList.FirstOrDefault(gt => gt.ID == id));
            }
            finally
            {
                MainVM.GridTemplateList.Unlock();
            }

            if (newIndex == -1)
            {
                    // Falls back to the first template. If the list is empty, the setter indexes
                    // position 0 and throws.
                    newIndex = 0;    
                
            }

            SelectedGridTemplate = newIndex;
           
        }

        #endregion Выбранный шаблон окна.


        #region Навигация

        #region Команда ShowHideServerCameraListCommand

        /// <summary>
        ///     Ссылка на команду ShowHideServerCameraListCommand.
        /// </summary>
        private DelegateCommand<bool?> _showHideServerCameraListCommand;
        /// <summary>
        ///     Возвращает ссылку на команду ShowHideServerCameraListCommand, которая предназначена для установки состояния показа листа со списком серверов и камер IsShowServerCameraList.
        /// </summary>
        /// <returns></returns>
        public ICommand ShowHideServerCameraListCommand
        {
            get
            {
                if (_showHideServerCameraListCommand == null)
                    _showHideServerCameraListCommand = new DelegateCommand<bool?>(ShowHideServerCameraList);
                return _showHideServerCameraListCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды ShowHideServerCameraListCommand.
        /// </summary>
        public void ShowHideServerCameraList(bool? state)
        {
            if (!state.HasValue)
            {
                IsShowServerCameraList = !IsShowServerCameraList;
            }
            else
            {
                IsShowServerCameraList = state.Value;
            }
        }
        #endregion Команда ShowHideServerCameraListCommand

        #region Команда SetGeneralViewStateCommand

        /// <summary>
        ///     Ссылка на команду SetGeneralViewStateCommand.
        /// </summary>
        private DelegateCommand<EGeneralViewState> _setGeneralViewStateCommand;
        /// <summary>
        ///     Возвращает ссылку на команду SetGeneralViewStateCommand, которая предназначена для установки текущего режима окна.
        /// </summary>
        /// <returns></returns>
        public ICommand SetGeneralViewStateCommand
        {
            get
            {
                if (_setGeneralViewStateCommand == null)
                    _setGeneralViewStateCommand = new DelegateCommand<EGeneralViewState>(SetGeneralViewState);
                return _setGeneralViewStateCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды SetGeneralViewStateCommand.
        /// </summary>
        public void SetGeneralViewState(EGeneralViewState state)
        {
            GeneralViewState = state;
        }

        #endregion Команда SetGeneralViewStateCommand



        #region Команда SetGeneralONLINEViewStateCommand

        /// <summary>
        ///     Ссылка на команду SetGeneralONLINEViewStateCommand.
        /// </summary>
        private DelegateCommand _setGeneralONLINEViewStateCommand;
        /// <summary>
        ///     Возвращает ссылку на команду SetGeneralONLINEViewStateCommand, которая предназначена для открытия в окне навигации окна просмотра онлайн.
        /// </summary>
        /// <returns></returns>
        public ICommand SetGeneralONLINEViewStateCommand
        {
            get
            {
                if (_setGeneralONLINEViewStateCommand == null)
                    _setGeneralONLINEViewStateCommand = new DelegateCommand(SetGeneralONLINEViewState);
                return _setGeneralONLINEViewStateCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды SetGeneralONLINEViewStateCommand.
        /// </summary>
        public void SetGeneralONLINEViewState()
        {
            GeneralViewState = EGeneralViewState.SURVEILLANCE;
        }

        #endregion Команда SetGeneralONLINEViewStateCommand


        #region Команда SetGeneralARCHIVEViewStateCommand

        /// <summary>
        ///     Ссылка на команду SetGeneralARCHIVEViewStateCommand.
        /// </summary>
        private DelegateCommand<DeviceVM> _setGeneralARCHIVEViewStateCommand;
        /// <summary>
        ///     Возвращает ссылку на команду SetGeneralARCHIVEViewStateCommand, которая предназначена для открытия в окне навигации окна просмотра архива.
        /// </summary>
        /// <returns></returns>
        public ICommand SetGeneralARCHIVEViewStateCommand
        {
            get
            {
                if (_setGeneralARCHIVEViewStateCommand == null)
                    _setGeneralARCHIVEViewStateCommand = new DelegateCommand<DeviceVM>(SetGeneralARCHIVEViewState);
                return _setGeneralARCHIVEViewStateCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды SetGeneralARCHIVEViewStateCommand.
        /// </summary>
        public void SetGeneralARCHIVEViewState(DeviceVM deviceVM)
        {
            if (deviceVM != null)
            {
                ArchiveViewerVM.DeviceView = deviceVM;
            }
            GeneralViewState = EGeneralViewState.ARCHIVE;
        }

        #endregion Команда SetGeneralARCHIVEViewStateCommand

        /// <summary>
        ///     Метод осуществляет навигацию к странице просмотра архива.
        /// </summary>
        public void NavigateToArchivePage()
        {
            if (MainViewObj == null) return;
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemArchiveView;
        }

        /// <summary>
        ///     Метод осуществляет навигацию к странице плейт ридера.
        /// </summary>
        public void NavigateToPlateReaderPage()
        {
            if (MainViewObj == null) return;
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemPlateReader;
        }

        #region Команда NavigateToTreeViewItemCommand

        /// <summary>
        ///     Ссылка на команду NavigateToTreeViewItemCommand.
        /// </summary>
        private DelegateCommand<TreeViewItemVM> _navigateToTreeViewItemCommand;

        /// <summary>
        ///     Возвращает ссылку на команду NavigateToTreeViewItemCommand, которая предназначена для навигации к дереву с
        ///     параметром
        ///     treevm.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToTreeViewItemCommand
        {
            get
            {
                if (_navigateToTreeViewItemCommand == null)
                    _navigateToTreeViewItemCommand = new DelegateCommand<TreeViewItemVM>(NavigateToExecutingDeviceAdd);
                return _navigateToTreeViewItemCommand;
            }
        }

        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToTreeViewItemCommand.
        /// </summary>
        /// <param name="treeitem">
        ///     Дерево структуры конфигурации с параметром DeviceVM для редактирования или добаления нового объекта
        ///     DeviceVM.
        /// </param>
        public void NavigateToExecutingDeviceAdd(TreeViewItemVM treeitem)
        {
            if (MainViewObj == null) return;
            MainViewObj.ConfigPageObj.PageNavigate(treeitem);
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToTreeViewItemCommand


        #region Команда NavigateToGridTemplateEdit

        /// <summary>
        ///     Ссылка на команду NavigateToGridTemplateEditCommand.
        /// </summary>
        private DelegateCommand<GridTemplateVM> _navigateToGridTemplateEditCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToGridTemplateEditCommand, которая предназначена для навигации к шаблону отображения GridTemplateVM.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToGridTemplateEditCommand
        {
            get
            {
                if (_navigateToGridTemplateEditCommand == null)
                    _navigateToGridTemplateEditCommand = new DelegateCommand<GridTemplateVM>(NavigateToGridTemplateEdit);
                return _navigateToGridTemplateEditCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToGridTemplateEditCommand.
        /// </summary>
        /// <param name="templatevm">Шаблон отображения GridTemplateVM для редактирования.</param>
        public void NavigateToGridTemplateEdit(GridTemplateVM templatevm)
        {
            if (MainViewObj == null) return;
            MainViewObj.ConfigPageObj.PageNavigate(templatevm);
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToGridTemplateEditCommand

        #region Команда NavigateToDeviceEditCommand

        /// <summary>
        ///     Ссылка на команду NavigateToDeviceEditCommand.
        /// </summary>
        private DelegateCommand<DeviceVM> _navigateToDeviceEditCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToDeviceEditCommand, которая предназначена для навигации к устройству
        ///     DeviceVM.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToDeviceEditCommand
        {
            get
            {
                if (_navigateToDeviceEditCommand == null)
                    _navigateToDeviceEditCommand = new DelegateCommand<DeviceVM>(NavigateToDeviceEdit);
                return _navigateToDeviceEditCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToDeviceEditCommand.
        /// </summary>
        /// <param name="devicevm">Устройство DeviceVM для редактирования.</param>
        public void NavigateToDeviceEdit(DeviceVM devicevm)
        {
            if (MainViewObj == null) return;
            MainViewObj.ConfigPageObj.PageNavigate(devicevm);
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToDeviceEditCommand


        #region Команда NavigateToDeviceAddCommand

        /// <summary>
        ///     Ссылка на команду NavigateToDeviceAddCommand.
        /// </summary>
        private DelegateCommand<ServerClientVM> _navigateToDeviceAddCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToDeviceAddCommand, которая предназначена для навигации для добавления нового объекта DeviceVM.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToDeviceAddCommand
        {
            get
            {
                if (_navigateToDeviceAddCommand == null)
                    _navigateToDeviceAddCommand = new DelegateCommand<ServerClientVM>(NavigateToDeviceAdd);
                return _navigateToDeviceAddCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToDeviceAddCommand.
        /// </summary>
        public void NavigateToDeviceAdd(ServerClientVM servervm)
        {
            if (MainViewObj == null) return;
            if (servervm == null) return;
            DeviceBaseVM deviceVM = null;
            servervm.DeviceList.Lock();
            try
            {
                // Navigates to the first device of the server, or passes null when the server has
                // none.
                deviceVM = servervm.DeviceList.OfType<DeviceBaseVM>().FirstOrDefault();
            }
            finally
            {
                servervm.DeviceList.Unlock();
            }
            MainViewObj.ConfigPageObj.PageNavigate(deviceVM);
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToDeviceAddCommand

        #region Команда NavigateToStorageEditCommand

        /// <summary>
        ///     Ссылка на команду NavigateToStorageEditCommand.
        /// </summary>
        private DelegateCommand<StorageVM> _navigateToStorageEditCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToStorageEditCommand, которая предназначена для навигации к хранилищу StorageVM.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToStorageEditCommand
        {
            get
            {
                if (_navigateToStorageEditCommand == null)
                    _navigateToStorageEditCommand = new DelegateCommand<StorageVM>(NavigateToStorageEdit);
                return _navigateToStorageEditCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToStorageEditCommand.
        /// </summary>
        /// <param name="storageVM">Хранилище StorageVM для редактирования.</param>
        public void NavigateToStorageEdit(StorageVM storageVM)
        {
            if (MainViewObj == null) return;
            MainViewObj.ConfigPageObj.PageNavigate(storageVM);
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToStorageEditCommand

        #region Команда NavigateToServerEditCommand

        /// <summary>
        ///     Ссылка на команду NavigateToServerEditCommand.
        /// </summary>
        private DelegateCommand<ServerClientVM> _navigateToServerEditCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToServerEditCommand, которая предназначена для навигации к серверу ServerClientVM.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToServerEditCommand
        {
            get
            {
                if (_navigateToServerEditCommand == null)
                    _navigateToServerEditCommand = new DelegateCommand<ServerClientVM>(NavigateToServerEdit);
                return _navigateToServerEditCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToServerEditCommand.
        /// </summary>
        /// <param name="servervm">Сервер ServerClientVM для редактирования.</param>
        public void NavigateToServerEdit(ServerClientVM servervm)
        {
            if (MainViewObj == null) return;
            MainViewObj.ConfigPageObj.PageNavigate(servervm);
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToServerEditCommand

        #region Команда NavigateToServerAddCommand

        /// <summary>
        ///     Ссылка на команду NavigateToServerAddCommand.
        /// </summary>
        private DelegateCommand _navigateToServerAddCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToServerAddCommand, которая предназначена для навигации к навигации для добавления нового объекта ServerClientVM.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToServerAddCommand
        {
            get
            {
                if (_navigateToServerAddCommand == null)
                    _navigateToServerAddCommand = new DelegateCommand(NavigateToServerAdd);
                return _navigateToServerAddCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToServerAddCommand.
        /// </summary>
        public void NavigateToServerAdd()
        {
            MainViewObj.ConfigPageObj.PageNavigate(MainVM);
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToServerAddCommand

        #region Команда NavigateToConfigCommand

        /// <summary>
        ///     Ссылка на команду NavigateToConfigCommand.
        /// </summary>
        private DelegateCommand _navigateToConfigCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToConfigCommand, которая предназначена для навигации к параметрам конфигурации.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToConfigCommand
        {
            get
            {
                if (_navigateToConfigCommand == null)
                    _navigateToConfigCommand = new DelegateCommand(NavigateToConfig);
                return _navigateToConfigCommand;
            }
        }

        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToConfigCommand.
        /// </summary>
        public void NavigateToConfig()
        {
            if (MainViewObj == null) return;
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }

        #endregion Команда NavigateToConfigCommand
    
        #region Команда NavigateToGeneralPageCommand

        /// <summary>
        ///     Ссылка на команду NavigateToGeneralPageCommand.
        /// </summary>
        private DelegateCommand _navigateToGeneralPageCommand;
        /// <summary>
        ///     Возвращает ссылку на команду NavigateToGeneralPageCommand, которая предназначена для навигации к основной странице окна.
        /// </summary>
        /// <returns></returns>
        public ICommand NavigateToGeneralPageCommand
        {
            get
            {
                if (_navigateToGeneralPageCommand == null)
                    _navigateToGeneralPageCommand = new DelegateCommand(NavigateToGeneralPage);
                return _navigateToGeneralPageCommand;
            }
        }
        /// <summary>
        ///     Метод обеспечивает выполнение команды NavigateToGeneralPageCommand.
        /// </summary>
        public void NavigateToGeneralPage()
        {
            if (MainViewObj == null) return;
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemSurveillance;
        }

        public void NavigateToConfigPage()
        {
            if (MainViewObj == null) return;
            MainViewObj.TabAll.SelectedItem = MainViewObj.TabItemConfiguration;
        }
        #endregion Команда NavigateToGeneralPageCommand

        #endregion Навигация



        #region Работа с шаблоном отображения (Конфигурация)

        #region Команда AddGridTemplateCommand

        /// <summary>
        ///     Ссылка на команду AddGridTemplateCommand.
        /// </summary>
        private DelegateCommand _addGridTemplateCommand;

        /// <summary>
        ///     Возвращает ссылку на команду AddGridTemplateCommand, которая добавляет шаблон в окно.
        /// </summary>
        /// <returns></returns>
        public ICommand AddGridTemplateCommand
        {
            get
            {
                if (_addGridTemplateCommand == null)
                    _addGridTemplateCommand = new DelegateCommand(AddGridTemplate);
                return _addGridTemplateCommand;
            }
        }

        /// <summary>
        ///     Метод обеспечивает добавление шаблона.
        /// </summary>
        public void AddGridTemplate()
        {
            MainVM.GridTemplateList.AddGridTemplate();
        }

        #endregion Команда AddGridTemplateCommand

        #region Команда AddGridTemplateItemCommand

        /// <summary>
        ///     Ссылка на команду AddGridTemplateItemCommand.
        /// </summary>
        private DelegateCommand<DeviceVM> _addGridTemplateItemCommand;

        /// <summary>
        ///     Возвращает ссылку на команду AddGridTemplateItemCommand, которая добавляет устройство в список устройств выбранного
        ///     шаблона.
        /// </summary>
        /// <returns></returns>
        public ICommand AddGridTemplateItemCommand
        {
            get
            {
                if (_addGridTemplateItemCommand == null)
                    _addGridTemplateItemCommand = new DelegateCommand<DeviceVM>(AddGridTemplateItem);
                return _addGridTemplateItemCommand;
            }
        }

        /// <summary>
        ///     Метод обеспечивает добавление устройства в список устройств выбранного шаблона.
        /// </summary>
        /// <param name="devicevm"></param>
        private void AddGridTemplateItem(DeviceVM devicevm)
        {
            if (MainVM.GridTemplateList[SelectedGridTemplate] is GridTemplateVM)
            {
                (MainVM.GridTemplateList[SelectedGridTemplate] as GridTemplateVM).AddGridTemplateItemMy(devicevm);
            }
            else
            {
                Log.Warn("Нельзя добавлять элементы в базовом виде");
            }
        }

        #endregion Команда AddGridTemplateItemCommand

        #region Команда RemoveGridTemplateItemCommand

        /// <summary>
        ///     Ссылка на команду RemoveGridTemplateItemCommand.
        /// </summary>
        private DelegateCommand<DeviceVM> _removeGridTemplateItemCommand;

        /// <summary>
        ///     Возвращает ссылку на команду RemoveGridTemplateItemCommand, которая удаляет устройство из выбранного шаблона.
        /// </summary>
        /// <returns></returns>
        public ICommand RemoveGridTemplateItemCommand
        {
            get
            {
                if (_removeGridTemplateItemCommand == null)
                    _removeGridTemplateItemCommand = new DelegateCommand<DeviceVM>(RemoveGridTemplateItem);
                return _removeGridTemplateItemCommand;
            }
        }

        /// <summary>
        ///     Метод обеспечивает удаление устройства из выбранного шаблона.
        /// </summary>
        /// <param name="devicevm">Устройство, которое необходимо удалить из шаблона.</param>
        private void RemoveGridTemplateItem(DeviceVM devicevm)
        {
            if (devicevm == null)
            {
                throw new ArgumentNullException("devicevm");
            }
            var selectedTemplate = MainVM.GridTemplateList[SelectedGridTemplate];
            // When a camera fills several cells, the last matching cell is removed. If there is no
            // match, Remove receives null.
            var templateitem = (from item in selectedTemplate.ItemListRead
                                where item.Device.Target == devicevm
                                select item).LastOrDefault();
            selectedTemplate.ItemListBase.Remove(templateitem);
        }

        #endregion Команда RemoveGridTemplateItemCommand

        #region Команда AddOrFullSizeGridTemplateItemCommand

        /// <summary>
        ///     Ссылка на команду AddOrFullSizeGridTemplateItemCommand.
        /// </summary>
        private DelegateCommand<DeviceVM> _addOrFullSizeGridTemplateItemCommand;

        /// <summary>
        ///     Возвращает ссылку на команду AddOrFullSizeGridTemplateItemCommand, которая добавляет устройство в список устройств
        ///     выбранного шаблона или, если устройство уже есть, делает его на весь шаблон,
        ///     если он не на весь шаблон или удаляет из шаблона.
        /// </summary>
        /// <returns></returns>
        public ICommand AddOrFullSizeGridTemplateItemCommand
        {
            get
            {
                if (_addOrFullSizeGridTemplateItemCommand == null)
                    _addOrFullSizeGridTemplateItemCommand = new DelegateCommand<DeviceVM>(AddOrFullSizeGridTemplateItem);
                return _addOrFullSizeGridTemplateItemCommand;
            }
        }

        /// <summary>
        ///     Метод обеспечивает добавление устройства в список устройств выбранного шаблона или,
        ///     если устройство уже есть, делает его на весь шаблон,
        ///     если он не на весь шаблон или удаляет из шаблона.
        /// </summary>
        /// <param name="devicevm"></param>
        private void AddOrFullSizeGridTemplateItem(DeviceVM devicevm)
        {
            if (MainVM.GridTemplateList[SelectedGridTemplate] is GridTemplateVM)
            {
                (MainVM.GridTemplateList[SelectedGridTemplate] as GridTemplateVM).AddOrFullSizeGridTemplateItemMy(devicevm);
            }
            else
            {
                Log.Warn("Нельзя добавлять элементы в базовом виде");
            }
        }

        #endregion Команда AddOrFullSizeGridTemplateItemCommand

        #region Команда MinimizeMaximizeCommand

        /// <summary>
        ///     Ссылка на команду MinimizeMaximizeCommand.
        /// </summary>
        private DelegateCommand _minimizeMaximizeCommand;

        /// <summary>
        ///     Возвращает ссылку на команду MinimizeMaximizeCommand, которая минимизирует/разворачивает окно.
        /// </summary>
        /// <returns></returns>
        public ICommand MinimizeMaximizeCommand
        {
            get
            {
                if (_minimizeMaximizeCommand == null)
                    _minimizeMaximizeCommand = new DelegateCommand(MinimizeMaximize);
                return _minimizeMaximizeCommand;
            }
        }

        /// <summary>
        ///     Метод обеспечивает минимизацию/разворачивание окна.
        /// </summary>
        private void MinimizeMaximize()
        {
            // The state before minimizing is remembered so the next toggle restores it. If the
            // first call finds the window already minimized, the field's default value is applied.
            if (MainViewObj.WindowState != WindowState.Minimized)
            {
                _oldWindowState = MainViewObj.WindowState;
                MainViewObj.WindowState = WindowState.Minimized;
            }
            else
            {
                MainViewObj.WindowState = _oldWindowState;
            }
        }

        WindowState _oldWindowState;
        #endregion Команда MinimizeMaximizeCommand
        #endregion
    }
}

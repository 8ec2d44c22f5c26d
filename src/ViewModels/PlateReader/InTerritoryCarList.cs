/*
 * Maintains a list of vehicles currently inside a territory, built from plate recognitions on
 * cameras flagged for car monitoring: an IN event adds a plate, and a later OUT event for the same
 * plate text removes it. Settings (enabled flag, look-back period in days, plate IDs the user
 * removed by hand) are XML-serialised to transportmonitoring.xml, loaded in the constructor and
 * saved when a setting changes. AsyncSearch rebuilds the list when a server connects or the
 * command runs. It queries each server's monitored cameras in parallel on a background thread,
 * sorts the merged results by time and replays them through AddNumber. Manual removals are stored,
 * so that plate ID is not shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.IO;
using NLog;
using System.Windows.Input;
using System.ComponentModel;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.Controls.PlateReader;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    // InTerritoryCamList: Конфигурация
    public class NumberForException
    {
        /// <summary>
        /// ID of the plate record (PlateItemVM.ID) the exception applies to; IsRemovedManual
        /// matches on this, not on plate text.
        /// </summary>
        public long NumberID;
        public NumberExceptionType ExceptionType;
    }

    // InTerritoryCamList: Конфигурация
    public class InTerritoryCarListConfig
    {
        //-------------------------

        public bool                        IsEnabled;
        /// <summary>
        /// Keeps its value of 1 when the file is missing or omits the element; AsyncSearch converts
        /// it into the Period sent to the server.
        /// </summary>
        public int                         NumbersOfDaysForPreparingMonitoringListOnClientStart = 1;                       // Определяет за какой диапазон времени выполнять подготовку списка наблюдаемых авто на старте программы
        /// <summary>
        /// Starts as an empty list so additions work before any file has been loaded.
        /// </summary>
        public List<NumberForException>    ListOfExceptions = new List<NumberForException>();
    }

    //=====================================================================
    public class InTerritoryCarList : ViewModelBaseNoDisposable
    {

        #region Members

        /// <summary>
        /// Resolved through _configPath.FullConfigName on every load and save.
        /// </summary>
        const string _InTerritoryCamListConfigFileName = "transportmonitoring.xml";

        /// <summary>
        /// Serialises Load and Save so that a save from one thread cannot interleave with a read or
        /// another write of the same file.
        /// </summary>
        object _InTerritoryCamListConfigLocker = new object();

        protected ConfigPath _configPath = new ConfigPath(true);

        /// <summary>
        /// Replaced wholesale by the deserialised object on load; the settings properties read and
        /// write through whichever instance is current.
        /// </summary>
        protected InTerritoryCarListConfig _config = new InTerritoryCarListConfig();

        protected SafeObservable<PlateItemVM> _carList = new SafeObservable<PlateItemVM>();

        #endregion Members

        //---------------------------------------------------------

        #region Construction



        //---------------------------------------------------------


        //---------------------------------------------------------

        public InTerritoryCarList(MainViewModel mainVM)
        {
            if (mainVM == null)
            {
                Log.Error("Параметр mainVM == null");
                throw new ArgumentNullException("mainVM");
            }
            MainVM = mainVM;

            // Loaded in the constructor so the settings properties reflect the file before
            // anything reads them; a missing or unreadable file leaves the defaults.
            LoadInTerritoryCamListConfig();
        }
        #endregion Construction


        //---------------------------------------------------------

        #region Public

        // Список номеров
        public SafeObservable<PlateItemVM> List
        {
            get { return _carList; }
            set
            {
                if (_carList == value)
                    return;

                _carList = value;
                OnPropertyChanged("List");
            }
        }


        // Список номеров-исключений
        public List<NumberForException> ListOfExceptions
        {
            get { return _config.ListOfExceptions; }
            set
            {
                // Only assigning a different list goes through here and saves. Items added to the
                // existing list bypass this setter, so code that adds must save itself, as
                // OnNumberRemoved does.
                if (_config.ListOfExceptions == value)
                    return;

                _config.ListOfExceptions = value;
                SaveInTerritoryCamListConfig();
                OnPropertyChanged("ListOfExceptions");
            }
        }


        public bool IsEnabled
        {
            get { return _config.IsEnabled; }
            set
            {
                // Each settings setter writes the whole config file as soon as the value actually
                // changes.
                if (_config.IsEnabled == value)
                    return;
                _config.IsEnabled = value;
                SaveInTerritoryCamListConfig();
                OnPropertyChanged("IsEnabled");
            }
        }


        // Определяет за какой диапазон времени выполнять подготовку списка наблюдаемых авто на старте программы
        public int NumbersOfDaysForPreparingMonitoringListOnClientStart
        {
            get { return _config.NumbersOfDaysForPreparingMonitoringListOnClientStart; }
            set
            {
                if (_config.NumbersOfDaysForPreparingMonitoringListOnClientStart == value)
                    return;

                _config.NumbersOfDaysForPreparingMonitoringListOnClientStart = value;
                SaveInTerritoryCamListConfig();
                OnPropertyChanged("_config.NumbersOfDaysForPreparingMonitoringListOnClientStart");
            }
        }


        //---------------------------------------------------------

        // Ссылка на главное окно приложения
        public MainViewModel MainVM { get; private set; }



        protected bool _isBusyCombinedSearchPlateList;

        // IsBusyCombinedSearchPlateList
        public bool IsBusyCombinedSearchPlateList
        {
            get { return _isBusyCombinedSearchPlateList; }
            protected set
            {
                if (value == _isBusyCombinedSearchPlateList)
                    return;

                _isBusyCombinedSearchPlateList = value;
                OnPropertyChanged("IsBusyCombinedSearchPlateList");
            }
        }


        //---------------------------------------------------------

        string _numberForAdding;

        //---------------------------------------------------------
        // NumberForAdding
        public string NumberForAdding
        {
            get { return _numberForAdding; }
            set
            {
                if (value == _numberForAdding)
                    return;

                _numberForAdding = value;
                OnPropertyChanged("NumberForAdding");
            }
        }



        bool _isLoadList;

        // IsLoad - Загружается список распознанных номеров
        public bool IsLoadList
        {
            get { return _isLoadList; }
            protected set
            {
                if (value == _isLoadList)
                    return;

                _isLoadList = value;
                OnPropertyChanged("IsLoadList");
            }
        }


        #region Handlers

        //---------------------------------------------------------

        private void OnNumberRemoved(object sender, PlateItemVM.PlateItemVMEventArgs e)
        {
            PlateItemVM plate = e.Plate;
            if (plate == null)
                return;

            // A manual removal is recorded as a MANUAL_REMOVED exception for the plate's ID and
            // saved before the entry leaves the list. Later AddNumber calls with that ID are then
            // ignored, including after the file is reloaded on the next start.
            ListOfExceptions.Add(new NumberForException() { NumberID = plate.ID, ExceptionType = NumberExceptionType.MANUAL_REMOVED });
            SaveInTerritoryCamListConfig();
            _carList.Remove(plate);
        }

        //---------------------------------------------------------

        public void OnServerConnected(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only when a ServerClientVM reports ConnectedState changing to CONNECTED; any
            // other property or state is ignored.
            if(!(sender is ServerClientVM))
                return;

            if (e.PropertyName != "ConnectedState")
                return;

            if(((ServerClientVM)sender).ConnectedState != EConnectedState.CONNECTED)
                return;

            // Every such connection triggers a full rebuild query across all servers.
            AsyncSearch();
        }

        #endregion Handlers

        //---------------------------------------------------------

        #region AsyncSearchCommand

        //---------------------------------------------------------

        private DelegateCommand _asyncSearchCommand;

        //---------------------------------------------------------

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

        #endregion AsyncSearchCommand

        #endregion Public 


        //--------------------------------------------------------

        #region Protected

        //---------------------------------------------------------

        // IsRemovedManual
        private bool IsRemovedManual(PlateItemVM plate)
        {
            // A null or empty exception list means nothing was removed by hand. Only the first
            // exception carrying the plate's ID is examined, so that entry alone decides the
            // result.
            if (ListOfExceptions == null)
                return false;

            if (ListOfExceptions.Count() == 0)
                return false;

            NumberForException mynumber = null;

            foreach (NumberForException number in ListOfExceptions)
            {
                if (number.NumberID == plate.ID)
                {
                    mynumber = number;
                    break;
                }
            }
            if (mynumber == null)
                return false;

            if (mynumber.ExceptionType == NumberExceptionType.MANUAL_REMOVED)
                return true;

            return false;
        }

        //---------------------------------------------------------

        public void AddNumber(PlateItemVM plate)
        {
            // Если в списке уже есть номер с таким ID, удаляем его (остается только самий "актуальный" номер)
            PlateItemVM item = _carList.FirstOrDefault(number => number.ID == plate.ID);
            if (item != null)
            {
                _carList.Remove(item);
            }

            // ищем такой номер (без учета времени въезда/выезда)
            PlateItemVM item2 = FindNumberInList(plate);
            // Plates whose ID the user removed by hand are neither added again nor used to close a
            // listed entry.
            if (IsRemovedManual(plate))
                return;

            // No entry with this plate text yet: an OUT event has nothing to close and is dropped.
            if (item2 == null)
            {
                // A plate text not yet listed is added only when its direction is IN. Only
                // entries added here get the removal handler.
                if (plate.Direction == IPR_PlateDirection.IN)
                {
                    plate.NumberRemoving += OnNumberRemoved;
                    _carList.Add(plate);
                }
                return;
            }

            // Если номер найден, то обработки об удалении можно не производить (номер уже отображается в списке)
            if (plate.Direction == IPR_PlateDirection.IN)
            {
                // When the plate text is already listed and the event is IN, the listed entry
                // stays as it is.
                if (plate.Time > item2.Time)
                    item2 = plate;
                return;
            }

            // An OUT event for a listed plate text closes the stay only if it is not earlier than
            // the listed entry. For example, with an IN listed at 10:00, an OUT at 09:50 is
            // ignored and an OUT at 10:30 removes the entry.
            if (plate.Time < item2.Time)
                return;
            _carList.Remove(item2);
        }

        //---------------------------------------------------------

        // ChangeAccessList
        public void ChangeAccessList(IPR_AccessNumberVM access)
        {
            if (access == null)
                return;

            foreach (PlateItemVM plateiter in _carList)
            {
                // Plates are matched by the text from GetPlate(false, true) against the access
                // number's string; every listed plate with that text gets the new access-list
                // type.
                if (plateiter.GetPlate(false, true).ToString() == access.Number.ToString())
                {
                    plateiter.SetAccessListType(access.TypeID);
                }
            }
        }

        //---------------------------------------------------------

        // RemoveAccessList
        public void RemoveAccessList(IPR_AccessNumberVM access)
        {
            if (access == null)
                return;

            foreach (PlateItemVM plate in _carList)
            {
                if (plate.GetPlate(false, true).ToString() == access.Number.ToString())
                {
                    // Setting null clears the access-list type on each matching plate.
                    plate.SetAccessListType(null);
                }
            }
        }

        //---------------------------------------------------------

        // FindNumberInList
        /// <summary>
        /// Возвращает ссылку на объект записи номерного знака, с указанным номером, если такой номер уже есть в списке 
        /// (без учета направления въезд/выезд)
        /// </summary>
        /// <param name="curPlate">Объект номера, для которого ищем дубли</param>
        /// <returns>null или существующий объект в List с тем же номером</returns>
        private PlateItemVM FindNumberInList (PlateItemVM curPlate)
        {
            // First match wins. AddNumber only adds a plate when this returns null, so entries it
            // adds do not share plate text.
            foreach (PlateItemVM plateiter in _carList)
            {
                if (plateiter.GetPlate(false, true).ToString() == curPlate.GetPlate(false, true).ToString())
                {
                    return plateiter;
                }
            }
            return null;
        }

        //---------------------------------------------------------

        #region InTeritoryCamList_Configuration

        //              LoadInTerritoryCamListConfig
        public void LoadInTerritoryCamListConfig()
        {
            try
            {
                lock (_InTerritoryCamListConfigLocker)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(InTerritoryCarListConfig));
                    // A missing file is not treated as an error; the defaults stay in place.
                    if (!File.Exists(_configPath.FullConfigName(_InTerritoryCamListConfigFileName)))
                        return;

                    // The using block closes the reader even if Deserialize throws; in that case
                    // _config keeps its previous instance and the failure is journaled.
                    using (TextReader reader = new StreamReader(_configPath.FullConfigName(_InTerritoryCamListConfigFileName)))
                        _config = (InTerritoryCarListConfig)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                JournalList.Warning("Don't load confi file transportmonitoring.xml. " + e.Message, true);
                Log.Error(e.Message);
            }
        }

        //---------------------------------------------------------

        //          SaveInTerritoryCamListConfig
        public void SaveInTerritoryCamListConfig()
        {
            try
            {
                lock (_InTerritoryCamListConfigLocker)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(InTerritoryCarListConfig));
                    // Opening the writer this way overwrites the whole file on each save.
                    TextWriter writer = new StreamWriter(_configPath.FullConfigName(_InTerritoryCamListConfigFileName));

                    serializer.Serialize(writer, _config);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                // Save failures are only logged, not journaled, so the user sees no message when
                // the file cannot be written.
                Log.Error(e.Message);
            }
        }

        #endregion InTeritoryCamList_Configuration

        #endregion Protected

        //---------------------------------------------------------

        //---------------------------------------------------------

        #region AsyncSearch

        //---------------------------------------------------------

        // AsyncSearch
        public void AsyncSearch()
        {
            // Both busy flags are raised together and cleared together, either on the early exit
            // below or in the worker's finally block.
            IsLoadList = true;

            IsBusyCombinedSearchPlateList = true;

            // Maps each server that has devices to the IDs of its devices flagged IsCarMonitoring;
            // a server's list may end up empty.
            var servcamdict = new Dictionary<ServerClientBaseVM, List<string>>();// список камер соответствующих серверу

            // The look-back is converted from days at 10,000,000 units per second: 1 day gives 1 ×
            // 10,000,000 × 24 × 3600 = 864,000,000,000. The long literals keep the multiplication
            // in 64-bit arithmetic.
            var localparam = new IPR_GetPlateListParam()
            {
                IsSmallPic = MainVM.IsLoadSmallPicSearch,
                Period = (long)(NumbersOfDaysForPreparingMonitoringListOnClientStart * 10000000L * 24L * 3600L),
                IsLoadNotAuthentic = false
            };

            var numconnectedservers = 0; // число соединенных(или переподключающихся) серверов
            MainVM.ServerClientList.ToList().ForEach(server =>
            {
                // Servers without devices are left out of the map and do not count toward the
                // check below.
                if (server.DeviceList.Count() == 0)
                    return;
                servcamdict.Add(server, new List<string>());
                for (int ind = 0; ind < server.DeviceList.Count(); ind++)
                {
                    DeviceVM device = server.GetDeviceByIndex(ind);
                    if (device == null || !device.ClientCameraConfigObj.IsCarMonitoring)
                        continue;
                    servcamdict[server].Add(device.ID);
                }
                if (server.IsConnected && servcamdict[server].Count>0)
                    ++numconnectedservers; 
            });
            // The search runs only when every server in the map is connected and has at least one
            // monitored camera. For example, two servers with devices where one is disconnected
            // give 1 against 2, so the busy flags are cleared and the list is left untouched.
            if (numconnectedservers != servcamdict.Count)
            {
                IsBusyCombinedSearchPlateList = false;
                IsLoadList = false;
                return;
            }
            // The queries run on a dedicated thread so that AsyncSearch itself returns
            // immediately.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    var taskslist = new List<Task>();
                    var allresult = new List<PlateItemVM>();

                    servcamdict.Keys.ToList().ForEach(server =>
                    {
                        // One task per server, created unstarted and started together below. Each
                        // opens its own Thrift session and asks for all of that server's monitored
                        // cameras at once by joining their IDs with commas.
                        taskslist.Add(new Task(() =>
                        {
                            // Connection is checked again inside the task; a server that is not
                            // connected at this point contributes nothing.
                            if (!server.IsConnected)
                                return;
                            var param = (IPR_GetPlateListParam)HelperFunc.CloneObj(localparam);
                            param.Camid = string.Join<string>(",", servcamdict[server]);
                            List<IPR_PlateItem> result = GetMultiPlateList(server.ThriftServiceManager.CreateNewSession(), param);
                            if (result == null)
                                return;

                            foreach (IPR_PlateItem item in result)
                            {
                                // An item is kept only if MainVM.CombinedCameraPlateList has a
                                // CameraPlateVM with its Camid; items from other cameras are
                                // dropped. The lock is needed because several tasks add to
                                // allresult concurrently.
                                CameraPlateVM cameraPlateVM = MainVM.CombinedCameraPlateList.Where(cam => cam.CamID == item.Camid).FirstOrDefault();
                                if (cameraPlateVM != null)
                                {
                                    lock (allresult)
                                        allresult.Add(new PlateItemVM(item, cameraPlateVM));
                                }
                            }

                        }));
                    });
                    taskslist.ForEach(tk => tk.Start());
                    // Blocks this worker thread until every server task has finished.
                    Task.WaitAll(taskslist.ToArray());
                    // Sorting by ascending time makes AddNumber see a plate's IN before its later
                    // OUT, so a car that entered and left within the period ends up off the list.
                    allresult.Sort((x, y) => x.Time.CompareTo(y.Time));
                    
                    // UpdateList, and so every change to the car list from this search, runs on
                    // this worker thread rather than on the thread that called AsyncSearch.
                    UpdateList(allresult);
                }
                catch (Exception e)
                {
                    // Errors are only logged; the finally block still clears both busy flags.
                    Log.Error(e.Message);
                }
                finally
                {
                    IsBusyCombinedSearchPlateList = false;
                    IsLoadList = false;
                }
            });
            thread.Start();
        }

        //---------------------------------------------------------

        #region UpdateList

        //---------------------------------------------------------

        // UpdateList
        private void UpdateList(List<PlateItemVM> allresult)
        {
            foreach(PlateItemVM plate in allresult)
            {
                AddNumber(plate);
            }
        }

        #endregion UpdateList

        //---------------------------------------------------------
        #region Get_Search_List

        public List<IPR_PlateItem> GetMultiPlateList(ThriftService service, IPR_GetPlateListParam param)
        {
            try
            {

                if (service == null)
                {
                    Log.Error("service == null");
                    return null;
                }

                if (param == null)
                    return null;
                List<IPR_PlateItem> result = null;
                // param.Camid may hold several comma-separated camera IDs here. Any failure
                // returns null, which the search task treats as no results from that server.
                service.Execute(() => { result = service.GetPlateList(param); });
                return result;
            }
            catch (IPR_Exception irex)
            {
                Log.Warn("Ошибка во время получения списка распознанных номеров. Server: " + irex.Mymessage);
                JournalList.LevelLog(irex.Level, "Ошибка во время получения списка распознанных номеров. Server: " + irex.Mymessage, true);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время получения списка распознанных номеров. " + ex.Message);
                JournalList.Error("Ошибка во время получения списка распознанных номеров. " + ex.Message, true);
                return null;
            }
        }
        #endregion Get_Search_List


        #endregion AsyncSearch

        //---------------------------------------------------------


    }
}

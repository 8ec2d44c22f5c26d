/*
 * Part of a server-client view model. It caches plate pictures and journal-event pictures fetched
 * over Thrift, keeps the server log level in step with the UI, and exposes commands that read or
 * write option sets and start device searches or additions. A picture request checks its
 * dictionary first. On a miss it calls the matching Load…FromServer method, which is gated by a
 * semaphore and opens a fresh session per call, wraps the result in a CamPictureVM, stores it
 * through Add…Picture (which evicts the oldest entry) and hands the item a weak reference. Option
 * reads and writes clear IsNotBusyServer, call the chief service through Execute, apply results on
 * the dispatcher and set the flag back in finally.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;


using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;
using Thrift.Server;

using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;

using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using PrideTo.IPRecord.Main.ViewModels.IPRWrappers;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using PrideTo.IPRecord.Main.ViewModels.ServerJournal;
using PrideTo.IPRecord.Main.Commands;

using NLog;


namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс серверного клиента
    /// </summary>
    public partial class ServerClientVM : ServerClientBaseVM
    {


        /// <summary>
        /// Edited copy of the display name; every assignment recomputes IsNotEqualName against
        /// DisplayName and raises a change notice, even when the value is unchanged.
        /// </summary>
        public string DisplayNameNew
        {
            get { return _displayNameNew; }
            set
            {
                _displayNameNew = value;
                // Recomputed before the notice for this property, so a binding that reacts to
                // DisplayNameNew already sees the updated flag.
                IsNotEqualName = DisplayName != DisplayNameNew;
                OnPropertyChanged("DisplayNameNew");
            }
        }

        /// <summary>
        /// True while the edited name differs from DisplayName; notifies only on an actual change.
        /// </summary>
        public bool IsNotEqualName
        {
            get { return _isNotEqualName; }
            set
            {
                if (value == _isNotEqualName)
                    return;
                _isNotEqualName = value;
                OnPropertyChanged("IsNotEqualName");
            }
        }



        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public bool IsSearchDevicesInProgress
        {
            get { return _isSearchDevicesInProgress; }
            set
            {
                if (value == _isSearchDevicesInProgress)
                    return;
                _isSearchDevicesInProgress = value;
                OnPropertyChanged("IsSearchDevicesInProgress");
            }
        }

        /// <summary>
        /// Plate-picture cache keyed by picture ID; each value carries the IncCounter stamp that
        /// decides eviction order in AddPlatePicture.
        /// </summary>
        protected ConcurrentDictionary<long, CamPictureVM> PlatePictureDict { get; set; }
        /// <summary>
        /// Stamps the picture with the next counter value, stores it under its ID and then trims
        /// the cache. Adding an ID that is already present overwrites that entry with a fresh
        /// stamp, so the count does not grow and that entry becomes the newest.
        /// </summary>
        public void AddPlatePicture(CamPictureVM pltpic)
        {
            // The shared counter only grows, so a higher stamp means a later addition; the stamp
            // is read back from the field on the next line.
            Interlocked.Increment(ref _pltpic_IncCounter);
            pltpic.IncCounter = _pltpic_IncCounter;
            PlatePictureDict[pltpic.ID] = pltpic;

            // The cap is checked after the insert. If the cap were 50, the 51st distinct ID makes
            // Count 51, which removes one entry and brings the count back to 50.
            if (PlatePictureDict.Count > MAX_PLTPIC_CASH_SIZE)    //Если кеш переполнен, то
            {
                // Smallest stamp means the entry added or refreshed longest ago.
                long min_time_Id = PlatePictureDict.Min(i => i.Value.IncCounter);   // Выбирается Номер Id с минимальным значением инкремента (т.е. кадр с самым наименьшим номером)
                // Every entry whose stamp equals the minimum is selected, so if two pictures ever
                // shared a stamp, both would be dropped together.
                var excess_picture = PlatePictureDict.Where(i => i.Value.IncCounter == min_time_Id);    //Выбирается весь этот кадр

                // TryRemove on the concurrent dictionary ignores keys already removed by another
                // thread, so a competing trim does no harm here.
                foreach (var epic in excess_picture)        // Удаляется
                {
                    CamPictureVM removedcvm;
                    PlatePictureDict.TryRemove(epic.Key, out removedcvm);
                }
            }
        }

        /// <summary>
        /// Synchronous variant that blocks the caller for the whole server round trip. It ends with
        /// either a weak reference on the item or, when loading fails, no picture at all.
        /// </summary>
        public void GetOrLoadPlatePicture(PlateItemVM pltvm)
        {
            // Cache hit: the item gets a weak reference to the cached picture and the method
            // returns before the try block, so IsGettingPicture is not touched on this path.
            if (PlatePictureDict.ContainsKey(pltvm.ID))
            {
                pltvm.PlatePictureWeak = new WeakReference(PlatePictureDict[pltvm.ID]);      // присваиваем снимок 
                return;
            }

            // The finally clears the item's loading flag whether the load succeeded, returned null
            // or threw from the CamPictureVM constructor.
            try
            {
                // Server errors are caught and logged inside LoadPlatePictureFromServer, which
                // then returns null, so a failed load simply ends here without a picture.
                var platepic = LoadPlatePictureFromServer(pltvm.ID, pltvm.CameraPlate.CamID);
                if (platepic == null)
                    return;

                var picvm = new CamPictureVM(platepic, pltvm.ID);
                AddPlatePicture(picvm);               // добавляем в словарь ID снимку 

                if (pltvm != null)
                    pltvm.PlatePictureWeak = new WeakReference(picvm);      // добавляем в ItemPLateVM ссылку на CamPictureVM
            }
            finally
            {
                // Clearing the flag lets the item request its picture again later.
                pltvm.IsGettingPicture = false;
            }
        }






        /// <summary>
        /// Same flow as GetOrLoadPlatePicture, but it skips the cache check and runs the load on a
        /// new dedicated thread, with an optional requested size passed through to the server.
        /// </summary>
        protected void AsyncLoadPlatePictureFromServer(PlateItemVM pltvm, IPR_Size size = null)
        {
            try
            {
                // The lambda captures pltvm and size; the calling thread returns as soon as the
                // thread has started.
                var thr = new System.Threading.Thread(() =>
                {
                    try
                    {
                        var platepic = LoadPlatePictureFromServer(pltvm.ID, pltvm.CameraPlate.CamID, size);
                        if (platepic == null)
                            return;

                        var picvm = new CamPictureVM(platepic, pltvm.ID);
                        AddPlatePicture(picvm);               // добавляем в словарь EventID снимку 
                        if (pltvm != null)
                            pltvm.PlatePictureWeak = new WeakReference(picvm);      // добавляем в PLate VM ссылку на CamPictureVM
                    }
                    finally
                    {
                        pltvm.IsGettingPicture = false;
                    }
                })
                {
                    // Raised priority so picture loads are scheduled ahead of normal-priority
                    // threads.
                    Priority = ThreadPriority.AboveNormal
                };
                thr.Start();
            }
            catch (Exception ex)
            {
                // This catch covers only creating and starting the thread; exceptions raised
                // inside the lambda are handled by LoadPlatePictureFromServer or escape on the
                // worker thread.
                Log.Error(ex.Message);
                JournalList.Error(ex.Message, showToast: false);
            }
        }

        /// <summary>
        /// Получить новый снимок с номером с сервера
        /// </summary>
        protected IPR_GetPlateNumberPictureResult LoadPlatePictureFromServer(long plateid, string camid, IPR_Size size = null)
        {
            IPR_GetPlateNumberPictureResult resultplate = null;
            try
            {
                // The semaphore limits how many plate-picture requests run at once across all
                // callers. Its Release in finally pairs with this Wait.
                _loadPlatePictureFromServerSema.Wait();
                var getPlateNumberPictParam = new IPR_GetPlateNumberPictureParam()
                {
                    PlateID = plateid,
                    Camid = camid
                };

                // Size is set only when supplied, so without it the request leaves the field
                // unset.
                if (size != null)
                {
                    getPlateNumberPictParam.Size = size;
                }

                // Each request opens its own session rather than using ChiefService, so concurrent
                // picture loads do not share one connection object.
                var thriftServ = _thriftServiceManager.CreateNewSession();
                // Execute runs the call and assigns the result through the captured local; if it
                // throws, resultplate stays null.
                thriftServ.Execute(() =>
                {
                    resultplate = thriftServ.GetPlateNumberPicture(getPlateNumberPictParam);
                });

            }
            catch (IPR_Exception ex)
            {
                // Server-side failures arrive as IPR_Exception and are journaled at the level the
                // server attached; both branches show a toast.
                Log.Warn("Не удалось получить снимок с номером. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось получить снимок с номером. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось получить снимок с номером. " + ex.Message);
                JournalList.Error("Не удалось получить снимок с номером. " + ex.Message, showToast: true);
            }
            finally
            {
                // Runs even after a caught exception, so a failed request never keeps a semaphore
                // slot.
                _loadPlatePictureFromServerSema.Release();
            }
            // Null means either failure or an empty server reply; callers treat both as no
            // picture.
            return resultplate;
        }


        /// <summary>
        /// Journal-event picture cache keyed by event ID, trimmed the same way as the plate cache
        /// but with a fixed cap of 8.
        /// </summary>
        protected ConcurrentDictionary<long, CamPictureVM> EventPictureDict { get; set; }
        public void AddEventPicture(CamPictureVM pic)
        {
            Interlocked.Increment(ref _eventpic_IncCounter);
            pic.IncCounter = _eventpic_IncCounter;
            EventPictureDict[pic.ID] = pic;

            // With a cap of 8, the ninth distinct event ID makes Count 9, so the entry with the
            // lowest stamp is removed and 8 remain.
            if (EventPictureDict.Count > 8)    //Если кеш переполнен, то
            {
                long min_time_Id = EventPictureDict.Min(i => i.Value.IncCounter);   // Выбирается Номер Id с минимальным значением инкремента (т.е. кадр с самым наименьшим номером)
                var excess_picture = EventPictureDict.Where(i => i.Value.IncCounter == min_time_Id);    //Выбирается весь этот кадр

                foreach (var epic in excess_picture)        // Удаляется
                {
                    CamPictureVM removedcvm;
                    EventPictureDict.TryRemove(epic.Key, out removedcvm);
                }
            }
        }

        /// <summary>
        /// On a cache hit the weak reference is assigned immediately. On a miss the load is started
        /// on another thread and this method returns before the picture arrives.
        /// </summary>
        public void GetOrLoadEventPicture(ServerJournalEventVM eventvm)
        {
            if (EventPictureDict.ContainsKey(eventvm.IDEvent))
            {
                eventvm.PictureWeak = new WeakReference(EventPictureDict[eventvm.IDEvent]);      // присваиваем снимок 
                return;
            }

            // The event's PictureWeak is filled later by the worker thread, and its
            // IsGettingPicture flag is cleared there.
            AsyncLoadEventPictureFromServer(eventvm);
        }

        /// <summary>
        /// Loads one event picture on a dedicated above-normal-priority thread, caches it and links
        /// it to the event view model.
        /// </summary>
        protected void AsyncLoadEventPictureFromServer(ServerJournalEventVM eventvm)
        {
            try
            {
                // Because the catch further down only covers thread creation, any error after
                // LoadEventPictureFromServer returns surfaces on the worker thread.
                var thr = new System.Threading.Thread(() =>
                {
                    try
                    {
                        // Returns null on any server or transport failure, already logged, so the
                        // code below runs only for a real result.
                        var eventpic = LoadEventPictureFromServer(eventvm.IDEvent);
                        if (eventpic == null)
                            return;

                        var picvm = new CamPictureVM(eventpic, eventvm.IDEvent);
                        AddEventPicture(picvm);               // добавляем в словарь EventID снимку 
                        if (eventvm != null)
                            eventvm.PictureWeak = new WeakReference(picvm);      // добавляем в EventVM ссылку на CamPictureVM
                    }
                    finally
                    {
                        // Runs on every path inside the thread, so the event can request its
                        // picture again after a failure.
                        eventvm.IsGettingPicture = false;
                    }
                })
                {
                    Priority = ThreadPriority.AboveNormal
                };
                thr.Start();
            }
            catch (Exception ex)
            {
                // Logged without a toast, unlike failures inside the load itself.
                Log.Error(ex.Message);
                JournalList.Error(ex.Message, showToast: false);
            }
        }

        /// <summary>
        /// Получить новый снимок для журнала с сервера 
        /// </summary>
        protected IPR_GetJournalCamPictureResult LoadEventPictureFromServer(long idEvent)
        {
            // Same pattern as LoadPlatePictureFromServer: semaphore-gated, one new session per
            // call, null on failure.
            IPR_GetJournalCamPictureResult resultpict = null;
            try
            {
                // A separate semaphore from the plate one, so event-picture loads and
                // plate-picture loads do not wait on each other.
                _loadEventPictureFromServerSema.Wait();
                var getJournalCamPictureParam = new IPR_GetJournalCamPictureParam()
                {
                    IdEvent = idEvent
                };
                // A fresh session for this request, with the result assigned inside Execute.
                var thriftServ = _thriftServiceManager.CreateNewSession();
                thriftServ.Execute(() =>
                {
                    resultpict = thriftServ.GetJournalCamPicture(getJournalCamPictureParam);
                });

            }
            catch (IPR_Exception ex)
            {
                // The server's own message and level are used for IPR_Exception; any other
                // exception is journaled as an error.
                Log.Warn("Не удалось получить снимок. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось получить снимок. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                // Catches transport and other non-server errors; the toast is still shown.
                Log.Error("Не удалось получить снимок. " + ex.Message);
                JournalList.Error("Не удалось получить снимок. " + ex.Message, showToast: true);
            }
            finally
            {
                _loadEventPictureFromServerSema.Release();
            }
            return resultpict;
        }





        /// <summary>
        /// Список расписаний
        /// </summary>
        public SafeObservable<ScheduleVM> ScheduleList { get; protected set; }
        /// <summary>
        /// Список подключенных дисков на сервере
        /// </summary>
        public SafeObservable<ServerDriveVM> ServerDriveList { get; protected set; }

        /// <summary>
        /// Список папок-хранилищ каждого из дисков
        /// </summary>
        public SafeObservable<StorageBaseVM> ServerStorageList { get; protected set; }
        /// <summary>
        /// Group storage list.
        /// </summary>
        public SafeObservable<GroupStorageBaseVM> ServerGroupStorageList { get; protected set; }
        /// <summary>
        /// Список групп пользователей
        /// </summary>
        public SafeObservable<IPR_UserGroupVMBase> ServerUserGroupList { get; protected set; }

        /// <summary>
        /// Список найденных с сервера устройств
        /// </summary>
        public SafeObservable<IPR_FindedDeviceVM> FindedDeviceList { get; protected set; }



        /// <summary>
        /// Интервал опроса сервера на предмет получения списка новых событий
        /// </summary>
        public TimeSpan ListEventsTimerInterval
        {
            // The interval is stored only on the timer itself, so reading it returns whatever the
            // timer currently uses.
            get { return _getListEventsTimer.Interval; }
            set
            {
                // Equal values return early, so no change notice is raised for a no-op assignment.
                if (value == _getListEventsTimer.Interval)
                    return;
                _getListEventsTimer.Interval = value;
                OnPropertyChanged("ListEventsTimerInterval");
            }
        }


        /// <summary>
        /// Если серверный уровень журналирования был изменен из вне (не здесь), то для упреждения рекурсии 
        /// рантайм-проперти не надо формировать отправку в сервер. Или при изменении из интерфейса для 
        /// упреждения лишних вычислений тоже не надо сбрасывать проперти, да и отправлять на сервер не надо.
        /// И для корректности при обработке ошибок вне интерфейса нам понадобится ровно 1 уровень для rollBack. Поэтому,
        /// для работы в рантайм просто используется временный перехватчик проперти сеттер-логики
        /// </summary>
        private void SetServerLogLevel(IPR_LogLevel serverLogLevel)
        {
            // Clearing the flag makes the ServerLogLevel setter update the value and notify the UI
            // without sending it back to the server.
            this._serverLogLevelChangingFromUI = false;
            ServerLogLevel = serverLogLevel;
            // The flag is set back to true whatever it was before the call.
            this._serverLogLevelChangingFromUI = true;
        }

        /// <summary>
        /// При ошибке отправки в сервер выполняем back на 1 уровень
        /// </summary>
        private void SetServerLogLevelRollBack()
        {
            // Only one previous level is kept. After a UI change from A to B fails to send, this
            // restores A, and going through the setter records B as the previous level, so a
            // second rollback would return to B.
            SetServerLogLevel(this._prevServerLogLevel);
        }
        /// <summary>
        /// Серверный уровень журналирования
        /// </summary>
        public IPR_LogLevel ServerLogLevel
        {
            get { return _serverLogLevel; }
            set
            {
                // An unchanged value returns early, which also keeps _prevServerLogLevel from
                // being overwritten with the current level.
                if (value == _serverLogLevel)
                    return;

                // Saved before the new value is applied so SetServerLogLevelRollBack has exactly
                // one step to undo.
                _prevServerLogLevel = _serverLogLevel;
                _serverLogLevel = value;
                OnPropertyChanged("ServerLogLevel");
                // Only a change made while the flag is set, meaning one not made through
                // SetServerLogLevel, is pushed to the server.
                if (this._serverLogLevelChangingFromUI)
                    AsyncSetServerLogLevel(this._serverLogLevel);
            }
        }



        #region Команды

        /// <summary>
        /// Команда асинхронно добавить триггер на сервер
        /// </summary>
        public ICommand AsyncAddTriggerToServerCommand
        {
            get
            {
                // Created lazily on first read and then reused, so bindings always receive the
                // same command instance; the same pattern applies to every command property below.
                if (_asyncAddTriggerToServerCommand == null)
                    _asyncAddTriggerToServerCommand = new DelegateCommand(AsyncAddTriggerToServer);
                return _asyncAddTriggerToServerCommand;
            }
        }


        /// <summary>
        /// Добавить триггер на сервер
        /// </summary>
        public void AsyncAddTriggerToServer()
        {
            // Starts adding the trigger currently being edited.
            TriggerGeneralToAdd.AsyncAddTriggerToServer();
            // The edited trigger is then replaced with a fresh one from the factory, so the next
            // addition starts from a new object.
            TriggerGeneralToAdd = ExecutingTriggerFactory.CreateTriggerGeneralToAdd(this);
        }



        /// <summary>
        /// Асинхронная команда обновления списка устроств вывода данных
        /// </summary>
        public ICommand AsyncUpdateSearchComPortDeviceListCommand
        {
            get
            {
                if (_asyncUpdateSearchComPortDeviceListCommand == null)
                    _asyncUpdateSearchComPortDeviceListCommand = new DelegateCommand(AsyncUpdateSearchComPortDeviceList);
                return _asyncUpdateSearchComPortDeviceListCommand;
            }
        }

        /// <summary>
        /// Runs the COM-port device search on a new thread so the caller does not wait for the
        /// server.
        /// </summary>
        public void AsyncUpdateSearchComPortDeviceList()
        {
            // Errors inside the search are not caught here; any handling happens within
            // SearchComPortDevicesFromServer.
            var thr = new Thread(() =>
            {
                UpdateSearchComPortDeviceList();
            });
            thr.Start();
        }

        /// <summary>
        /// Команда обновления списка устроств вывода данных        
        /// </summary>
        public void UpdateSearchComPortDeviceList()
        {
            // Runs the search on the calling thread and blocks it until the search returns.
            SearchComPortDevicesFromServer();
        }

        /// <summary>
        /// Команда обновления списка устроств вывода данных (как ICommand)        
        /// </summary>
        public ICommand UpdateSearchComPortDeviceListCommand
        {
            get
            {
                if (_updateSearchComPortDeviceListCommand == null)
                    _updateSearchComPortDeviceListCommand = new DelegateCommand(UpdateSearchComPortDeviceList);
                return _updateSearchComPortDeviceListCommand;
            }
        }






        /// <summary>
        /// Асинхронная команда обновления списка устроств отправки SMS-сообщений
        /// </summary>
        public ICommand AsyncUpdateSearchGSMDeviceListCommand
        {
            get
            {
                if (_asyncUpdateSearchGSMDeviceListCommand == null)
                    _asyncUpdateSearchGSMDeviceListCommand = new DelegateCommand(AsyncUpdateSearchGSMDeviceList);
                return _asyncUpdateSearchGSMDeviceListCommand;
            }
        }

        /// <summary>
        /// Starts the GSM device search on a new thread and returns immediately.
        /// </summary>
        public void AsyncUpdateSearchGSMDeviceList()
        {
            Thread thr = new Thread(() =>
            {
                UpdateSearchGSMDeviceListChief();
            });
            thr.Start();
        }

        /// <summary>
        /// Команда главному обновления списка устроств отправки SMS-сообщений
        /// </summary>
        public void UpdateSearchGSMDeviceListChief()
        {
            // Synchronous; the command property further down binds this one.
            SearchGSMDevicesFromServerChief();
        }

        /// <summary>
        /// Команда подчиненному обновления списка устроств отправки SMS-сообщений        
        /// </summary>
        public void UpdateSearchGSMDeviceListNotChief()
        {
            // Synchronous variant that calls the other search method.
            SearchGSMDevicesFromServer();
        }
        /// <summary>
        /// Команда Асинх подчиненному обновления списка устроств отправки SMS-сообщений
        /// </summary>
        public void AsyncUpdateSearchGSMDeviceListNotChief()
        {
            // Same threading pattern as AsyncUpdateSearchGSMDeviceList, but running the other
            // search.
            Thread thr = new Thread(() =>
            {
                UpdateSearchGSMDeviceListNotChief();
            });
            thr.Start();
        }
        /// <summary>
        /// Команда обновления списка устроств отправки SMS-сообщений        
        /// </summary>
        public ICommand UpdateSearchGSMDeviceListCommand
        {
            get
            {
                // This command calls the synchronous search, unlike
                // AsyncUpdateSearchGSMDeviceListCommand.
                if (_updateSearchGSMDeviceListCommand == null)
                    _updateSearchGSMDeviceListCommand = new DelegateCommand(UpdateSearchGSMDeviceListChief);
                return _updateSearchGSMDeviceListCommand;
            }
        }






        /// <summary>
        /// Получить SMTP Options с сервера
        /// </summary>
        public ICommand AsyncGetSmtpOptionsCommand
        {
            get
            {
                if (_asyncGetSmtpOptionsCommand == null)
                    _asyncGetSmtpOptionsCommand = new DelegateCommand(AsyncGetSmtpOptions);
                return _asyncGetSmtpOptionsCommand;
            }
        }

        /// <summary>
        /// Runs GetSmtpOptionsFromServer on a new thread; its own try/finally handles errors and
        /// the busy flag.
        /// </summary>
        public void AsyncGetSmtpOptions()
        {
            Thread thr = new Thread(() => GetSmtpOptionsFromServer());
            thr.Start();
        }


        /// <summary>
        /// Reads SMTP options from the chief service and applies them on the dispatcher, creating
        /// the view model on first use. The busy flag is cleared on every exit path, including a
        /// null result and failures.
        /// </summary>
        public void GetSmtpOptionsFromServer()
        {
            try
            {
                // Cleared before the call so the UI can show that the server is busy, and set back
                // in finally.
                IsNotBusyServer = false;
                IPR_SMTPClientOptions result = null;
                // Uses the shared chief service rather than a new session; any exception from the
                // call propagates to the catch blocks.
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    // The busy text is set inside the executed action, just before the request is
                    // sent.
                    BusyReason = "Получение SMTPClientOptions";
                    result = _thriftServiceManager.ChiefService.GetSmtpOptions();
                });

                // A null result leaves the existing view model untouched; the return still passes
                // through finally.
                if (result == null) return;

                // View-model changes are made on the dispatcher at Input priority because they can
                // add tree view items bound to the UI.
                HelperFunc.RunInDispatcher(() =>
                {
                    // The first successful read creates the view model and its tree view entry;
                    // later reads reload the same object so existing bindings stay attached.
                    if (SMTPClientOptionsVM == null)
                    {
                        SMTPClientOptionsVM = new IPR_SMTPClientOptionsVM(result);
                        AddSMTPOptionsTreeViewItem();
                    }
                    else
                    {
                        SMTPClientOptionsVM.Load(result);
                    }

                }, System.Windows.Threading.DispatcherPriority.Input);
            }
            catch (IPR_Exception ex)
            {
                // Failed reads are logged and shown as a toast; the existing view model keeps its
                // previous values.
                Log.Warn("Не удалось получить SMTPClientOptions. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось получить SMTPClientOptions. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось получить SMTPClientOptions. " + ex.Message);
                JournalList.Error("Не удалось получить SMTPClientOptions. " + ex.Message, showToast: true);
            }
            finally
            {
                // Cleared on success, on a null result and after either catch.
                IsNotBusyServer = true;
            }
        }







        /// <summary>
        /// Получить WebmoikaIntegrations с сервера
        /// </summary>
        public ICommand AsyncGetWebmoikaIntegrationCommand
        {
            get
            {
                // This command binds the fetch method itself, not a thread wrapper, so the request
                // runs on whichever thread executes the command.
                if (_asyncGetWebmoikaIntegrationCommand == null)
                    _asyncGetWebmoikaIntegrationCommand = new DelegateCommand(GetWebmoikaIntegration);
                return _asyncGetWebmoikaIntegrationCommand;
            }
        }


        /// <summary>
        /// Same flow as GetSmtpOptionsFromServer for this integration's options: busy flag,
        /// chief-service call, then create or reload the view model on the dispatcher.
        /// </summary>
        public void GetWebmoikaIntegration()
        {
            try
            {
                IsNotBusyServer = false;
                IPR_WebmoikaIntegrationOptions result = null;
                // BusyReason is set inside the action, just before the request.
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Получение WebmoikaIntegrationOptions";
                    result = _thriftServiceManager.ChiefService.GetWebmoikaIntergationOptions();
                });

                // A null reply leaves the view model as it was, but finally still clears the busy
                // flag.
                if (result == null) return;

                // Created once with its tree view item, then reloaded in place on later successful
                // reads.
                HelperFunc.RunInDispatcher(() =>
                {
                    if (WebmoikaIntergationOptionsVM == null)
                    {
                        WebmoikaIntergationOptionsVM = new IPR_WebmoikaIntegrationOptionsVM(result);
                        AddWebMoikaIntegrationTreeViewItem();
                    }
                    else
                    {
                        WebmoikaIntergationOptionsVM.Load(result);
                    }

                }, System.Windows.Threading.DispatcherPriority.Input);
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось получить WebmoikaIntegration. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось получить WebmoikaIntegration. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось получить WebmoikaIntegration. " + ex.Message);
                JournalList.Error("Не удалось получить WebmoikaIntegration. " + ex.Message, showToast: true);
            }
            finally
            {
                // Runs on every path, including the early return on null.
                IsNotBusyServer = true;
            }
        }




        /// <summary>
        /// Получить MoyaMoikaIntegrations с сервера
        /// </summary>
        public ICommand AsyncGetMoyamoikaIntegrationCommand
        {
            get
            {
                // Also binds the fetch method directly, without a thread of its own.
                if (_asyncGetMoyamoikaIntegrationCommand == null)
                    _asyncGetMoyamoikaIntegrationCommand = new DelegateCommand(GetMoyamoikaIntegration);
                return _asyncGetMoyamoikaIntegrationCommand;
            }
        }


        /// <summary>
        /// Mirrors the method above for the second integration option set.
        /// </summary>
        public void GetMoyamoikaIntegration()
        {
            try
            {
                IsNotBusyServer = false;
                IPR_MoyamoikaIntegrationOptions result = null;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Получение MoyamoikaIntegrationOptions";
                    result = _thriftServiceManager.ChiefService.GetMoyamoikaIntergationOptions();
                });


                // Nothing is applied when the server returns null.
                if (result == null) return;

                HelperFunc.RunInDispatcher(() =>
                {
                    if (MoyamoikaIntergationOptionsVM == null)
                    {
                        // Only the first successful read adds the tree view item; later reads call
                        // Load on the existing object.
                        MoyamoikaIntergationOptionsVM = new IPR_MoyamoikaIntegrationOptionsVM(result);
                        AddMoyaMoikaIntegrationTreeViewItem();
                    }
                    else
                    {
                        MoyamoikaIntergationOptionsVM.Load(result);
                    }
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось получить MoyamoikaIntegration. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось получить MoyamoikaIntegration. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось получить MoyamoikaIntegration. " + ex.Message);
                JournalList.Error("Не удалось получить MoyamoikaIntegration. " + ex.Message, showToast: true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }









        /// <summary>
        /// Отправить SMTP options на сервер
        /// </summary>
        public ICommand AsyncSetSmtpOptionsCommand
        {
            get
            {
                if (_asyncSetSmtpOptionsCommand == null)
                    _asyncSetSmtpOptionsCommand = new DelegateCommand(AsyncSetSmtpOptions);
                return _asyncSetSmtpOptionsCommand;
            }
        }

        /// <summary>
        /// Асинхронное задание SMTP опций на сервере
        /// </summary>
        public void AsyncSetSmtpOptions()
        {
            // Runs SetSmtpOptions on a new thread, so the command returns before the server
            // answers.
            var thr = new Thread(() => SetSmtpOptions());
            thr.Start();
        }

        /// <summary>
        /// Sends the current SMTP view model to the chief service. If options were never read,
        /// SMTPClientOptionsVM is null and the resulting exception is logged by the general catch.
        /// </summary>
        public void SetSmtpOptions()
        {
            try
            {
                IsNotBusyServer = false;
                // Converted before Execute, so a conversion failure never reaches the server call.
                var options = SMTPClientOptionsVM.ToIPR();
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    // BusyReason is set inside the action, just before the request.
                    BusyReason = "Установка SMTPClientOptions";
                    _thriftServiceManager.ChiefService.SetSmtpOptions(options);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось установить SMTPClientOptions. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось установить SMTPClientOptions. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось установить SMTPClientOptions. " + ex.Message);
                JournalList.Error("Не удалось установить SMTPClientOptions. " + ex.Message, showToast: true);
            }
            finally
            {
                // Runs after success or either failure, returning the UI to its idle state.
                IsNotBusyServer = true;
            }
        }





        /// <summary>
        /// Отправить IPR_WebmoikaIntegrationOptions на сервер
        /// </summary>
        public ICommand AsyncSetWebmoikaIntegrationOptionsCommand
        {
            get
            {
                if (_asyncSetWebmoikaIntegrationOptionsCommand == null)
                    _asyncSetWebmoikaIntegrationOptionsCommand = new DelegateCommand(AsyncSetWebmoikaIntegrationOptions);
                return _asyncSetWebmoikaIntegrationOptionsCommand;
            }
        }

        /// <summary>
        /// Асинхронное задание IPR_WebmoikaIntegrationOptions на сервере
        /// </summary>
        public void AsyncSetWebmoikaIntegrationOptions()
        {
            // Starts the send on a new thread; errors are handled inside
            // SetWebmoikaIntegrationOptions.
            var thr = new Thread(() => SetWebmoikaIntegrationOptions());
            thr.Start();
        }


        /// <summary>
        /// Sends the integration options object held by its view model, with no conversion step; a
        /// null view model ends in the general catch.
        /// </summary>
        public void SetWebmoikaIntegrationOptions()
        {
            try
            {
                IsNotBusyServer = false;
                // The Options object is captured here and sent as it is.
                var options = WebmoikaIntergationOptionsVM.Options;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Установка WebmoikaIntegrationOptions";
                    _thriftServiceManager.ChiefService.SetWebmoikaIntegrationOptions(options);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось установить WebmoikaIntegrationOptions. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось установить WebmoikaIntegrationOptions. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось установить WebmoikaIntegrationOptions. " + ex.Message);
                JournalList.Error("Не удалось установить WebmoikaIntegrationOptions. " + ex.Message, showToast: true);
            }
            finally
            {
                // Cleared after success or after either logged failure.
                IsNotBusyServer = true;
            }
        }







        /// <summary>
        /// Отправить IPR_MoyamoikaIntegrationOptions на сервер
        /// </summary>
        public ICommand AsyncSetMoyamoikaIntegrationOptionsCommand
        {
            get
            {
                if (_asyncSetMoyamoikaIntegrationOptionsCommand == null)
                    _asyncSetMoyamoikaIntegrationOptionsCommand = new DelegateCommand(AsyncSetMoyamoikaIntegrationOptions);
                return _asyncSetMoyamoikaIntegrationOptionsCommand;
            }
        }

        /// <summary>
        /// Асинхронное задание IPR_MoyamoikaIntegrationOptions на сервере
        /// </summary>
        public void AsyncSetMoyamoikaIntegrationOptions()
        {
            // Starts the send on a new thread; the command returns immediately.
            var thr = new Thread(() => SetMoyamoikaIntegrationOptions());
            thr.Start();
        }

        /// <summary>
        /// Same pattern as the method above for the second integration option set.
        /// </summary>
        public void SetMoyamoikaIntegrationOptions()
        {
            try
            {
                IsNotBusyServer = false;
                // The view model's Options object is captured and sent as it is; a null view model
                // ends in the general catch.
                var options = MoyamoikaIntergationOptionsVM.Options;
                _thriftServiceManager.ChiefService.Execute(() =>
                {
                    BusyReason = "Установка MoyamoikaIntegrationOptions";
                    _thriftServiceManager.ChiefService.SetMoyamoikaIntegrationOptions(options);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Не удалось установить MoyamoikaIntegrationOptions. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Не удалось установить MoyamoikaIntegrationOptions. Server: " + ex.Mymessage, showToast: true);
            }
            catch (Exception ex)
            {
                Log.Error("Не удалось установить MoyamoikaIntegrationOptions. " + ex.Message);
                JournalList.Error("Не удалось установить MoyamoikaIntegrationOptions. " + ex.Message, showToast: true);
            }
            finally
            {
                IsNotBusyServer = true;
            }
        }









        /// <summary>
        /// Асинхронная добавление устройств в базу как клиентов сервера
        /// </summary>
        public ICommand AsyncAddDevicesOnServerCommand
        {
            // Lazily created command that starts the bulk add of found devices.
            get
            {
                if (_asyncAddDevicesOnServerCommand == null)
                    _asyncAddDevicesOnServerCommand = new DelegateCommand(AsyncAddDevicesOnServer);
                return _asyncAddDevicesOnServerCommand;
            }
        }

        /// <summary>
        /// Асинхронно буду добавлены только выделенные устройства (Для внимания!)
        /// </summary>
        public bool IsAddDevicesOnServerInProcess
        {
            // True while the background bulk add runs; only this class and its subclasses can
            // change it.
            get { return _isAddDevicesOnServerInProcess; }
            protected set
            {
                if (value == _isAddDevicesOnServerInProcess)
                    return;
                _isAddDevicesOnServerInProcess = value;
                OnPropertyChanged("IsAddDevicesOnServerInProcess");
            }
        }

        /// <summary>
        /// Асинхронно буду добавлены только выделенные устройства (Для внимания!)
        /// </summary>
        public void AsyncAddDevicesOnServer()
        {
            // Adds every found device marked IsForAdd on a background thread, at most four at a
            // time.
            try
            {
                // The catch below only covers creating and starting the thread, not the work
                // inside it.
                var thr = new Thread(() =>
                {
                    // Set from the worker thread before any device is processed.
                    IsAddDevicesOnServerInProcess = true;

                    // ToList takes a snapshot, so changes to FindedDeviceList during the run do
                    // not affect this pass. For example, with ten marked devices, up to four
                    // AddDeviceOnServer calls run at once until all ten are done.
                    Parallel.ForEach(FindedDeviceList.ToList().Where(i => i.IsForAdd).ToList(), new ParallelOptions() { MaxDegreeOfParallelism = 4 }, (findeddevvm) =>
                    {
                        AddDeviceOnServer(findeddevvm);
                    });

                    // Parallel.ForEach returns only after every device call has finished, so the
                    // flag drops once the whole batch is complete.
                    IsAddDevicesOnServerInProcess = false;
                });
                thr.Start();
            }
            catch (Exception ex)
            {
                // Only failures to start the thread reach this log.
                Log.Error(ex.Message);
            }
        }
        #endregion
    }
}

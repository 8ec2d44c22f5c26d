/*
 * Runs one archive export for one device. StartExport first calls Search, which asks the server
 * archive for matching records and sorts them by record number. It then builds a
 * MediaArchivePlayerElement in export mode, writing to the given path, positions it at the start
 * of the first record and plays it. _isExportStartedCount counts open export segments: StartExport
 * and RebuildTime raise it, while EndRecords and MediaFailed lower it. Every EndRecords adds the
 * produced file to the exported list and saves that list. Once the count reaches zero or below,
 * the element is closed and this object leaves the main export list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using WPFMediaKit.DirectShow.MediaPlayers;

using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.DShow;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс для экспорта
    /// Параметры экспорта    
    /// </summary>
    public class ExportVideoVM : ViewModelBase
    {
        /// <summary>
        /// Session created in the constructor, and only when the server has a ThriftServiceManager;
        /// otherwise it stays null and CreateExportElement leaves FilterParam unset. Search opens
        /// and closes it around each query, and OnDispose closes it.
        /// </summary>
        protected ThriftService _ServerService = null;

        // Для контроля завершения экспорта
        protected int _isExportStartedCount = 0;
        // if _isExportStartedCount <= 0 -> IsExportEnded == true

        ///<summary>Экспорт закончен ?</summary>
        protected bool IsExportEnded { get { return _isExportStartedCount <= 0; } }

        // Только видео для экспорта
        protected bool _isOnlyVideoExport = false;

        // Только аудио для экспорта
        protected bool _isOnlyAudioExport = false;

        // Экспорт видео + аудио
        protected bool _isVideoAudioExport = true;

        protected double _saveVolume = 1;


        // Результаты поиска для экспорта
        protected IPR_ArchiveSearchParam _searchExportParam;
        /// <summary>
        /// Replaced wholesale by the server result in Search and cleared at its start, so it is
        /// empty after a null search parameter or a failed query; after sorting, its first entry
        /// supplies the starting record.
        /// </summary>
        protected List<IPR_ArchiveRecord> _resultRecordList = new List<IPR_ArchiveRecord>();


        // Ссылка на устройсва
        protected DeviceBaseVM _device;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ExportVideoVM(DeviceBaseVM device)
            : base()
        {
            // A device is required because every log line, the filter's camera id and the server
            // session all come from it.
            if (device == null)
                throw new ArgumentNullException("device");

            _device = device;

            // A missing service manager is tolerated here; the session stays null.
            if (_device.Server.ThriftServiceManager != null)
                _ServerService = _device.Server.ThriftServiceManager.CreateNewSession();
        }


        /// <summary>
        /// The disposed flag makes a second call a no-op. It releases the archive player of the
        /// export element, if one was created, and closes the server session.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (!disposed)
            {
                if (_element != null)
                    _element.MediaArchivePlayer.Dispose();
                if (_ServerService != null)
                    _ServerService.Close();
                disposed = true;
            }
        }

        /// <summary>
        /// Видео, Аудио
        /// </summary>
        public bool IsVideoAudioExport
        {
            get { return _isVideoAudioExport; }
            set
            {
                _isVideoAudioExport = value;
                OnPropertyChanged("IsVideoAudioExport");
            }
        }

        /// <summary>
        /// Только видео
        /// </summary>
        public bool IsOnlyVideoExport
        {
            get { return _isOnlyVideoExport; }
            set
            {
                _isOnlyVideoExport = value;
                OnPropertyChanged("IsOnlyVideoExport");
            }
        }

        /// <summary>
        /// Только аудио
        /// </summary>
        public bool IsOnlyAudioExport
        {
            get { return _isOnlyAudioExport; }
            set
            {
                _isOnlyAudioExport = value;
                OnPropertyChanged("IsOnlyAudioExport");
            }
        }

        /// <summary>
        /// Параметры поиска
        /// </summary>
        public IPR_ArchiveSearchParam SearchExportParam
        {
            get { return _searchExportParam; }
            set
            {
                _searchExportParam = value;
                OnPropertyChanged("SearchExportParam");
            }
        }

        /// <summary>
        /// Устройство которое записывалось
        /// </summary>
        public DeviceBaseVM Device { get { return _device; } }

        /// <summary>
        /// Сервер, куда подсоединено устройство
        /// </summary>
        public ServerClientVM Server { get { return _device.Server; } }

        /// <summary>
        /// Stays null until StartExport finds at least one record; StopExport, CloseElement and
        /// SetPlayDateTimeOnElement all guard against null.
        /// </summary>
        protected MediaArchivePlayerElement _element;

        /// <summary>
        /// Элемент для экспорта
        /// </summary>
        public MediaArchivePlayerElement Element
        {
            get { return _element; }
            protected set
            {
                _element = value;
                OnPropertyChanged("Element");
            }
        }


        private DelegateCommand _stopExportCommand;
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand StopExportCommand
        {
            get
            {
                if (_stopExportCommand == null)
                    _stopExportCommand = new DelegateCommand(StopExport);
                return _stopExportCommand;
            }
        }

        /// <summary>
        /// Прерывает экспорт
        /// </summary>
        public void StopExport()
        {
            // Only stops playback and leaves the counter alone; any closing and list clean-up
            // happen in the player event handlers.
            if (_element != null)
                _element.Stop(); // Всегда стоп
        }

        /// <summary>
        /// Старт экспорта
        /// </summary>
        /// <param name="searchParam"></param>
        /// <param name="exportPath"></param>
        /// <returns></returns>
        public bool StartExport(IPR_ArchiveSearchParam searchParam, string exportPath)
        {
            // On zero records, including a null parameter or a failed search, the method logs and
            // returns false before any element exists, so no handlers are attached and the counter
            // is unchanged.
            Search(searchParam);
            if (_resultRecordList.Count == 0)
            {
                this.JournalList.Info("Не найдено записей для экспорта " + Device.DisplayName + " на сервере.", true);
                Log.Info("Не найдено записей для экспорта " + Device.DisplayName + " на сервере.");
                return false;
            };

            // Must follow Search: the start position taken below comes from the sorted
            // _resultRecordList and SearchExportParam set there.
            CreateExportElement(searchParam.Archive_export_id, exportPath);

            // Экспорт, режим реверса выключен
            Element.SetRewindMode(false);

            // Перемотать к началу экспорта
            SetPlayDateTimeOnElement(GetStartExportDateTime(SearchExportParam.FromTime, _resultRecordList.First()),
                                    _resultRecordList.First().Recnumber);
            // Playback drives the export; the file is written to ExportPath while the element
            // plays in E_FMEXPORT mode.
            Element.Play();


            this.JournalList.Info("Старт экспорта " + Device.DisplayName +
                                        " от " + new DateTime(SearchExportParam.FromTime) +
                                        " до " + new DateTime(SearchExportParam.ToTime), true);
            Log.Info("Старт экспорта " + Device.DisplayName +
                                        " от " + new DateTime(SearchExportParam.FromTime) +
                                        " до " + new DateTime(SearchExportParam.ToTime));
            // Handlers are attached once per StartExport call, so calling it twice on the same
            // object would attach them again to the new element.
            Element.EndRecords += new RoutedEventHandler(OnMediaPlayerEndRecords);
            Element.RebuildTime += new RoutedEventHandler(OnMediaPlayerRebuildTime);
            Element.MediaFailed += new EventHandler<MediaFailedEventArgs>(OnMediaPlayerFailed);

            // The first segment sets the counter to 1, so IsExportEnded becomes false.
            _isExportStartedCount++;
            return true;
        }

        // Если Media Player фейлится.
        private void OnMediaPlayerFailed(object sender, MediaFailedEventArgs e)
        {
            // A failure closes the whole export whatever the count is: both actions below are
            // queued on the dispatcher at Input priority.
            _isExportStartedCount--; // Всегда -1

            // Close errors are logged as warnings so the removal from the list that follows is
            // still queued.
            HelperFunc.RunInDispatcher(delegate()
            {
                try
                {
                    CloseElement();
                }
                catch (Exception exp)
                {
                    Log.Warn(exp.Message);
                }
            }, System.Windows.Threading.DispatcherPriority.Input); // Сразу закрыть
            HelperFunc.RunInDispatcher(delegate()
            {
                // убираем из списка что бы мутно не загружали
                Server.Main.MainExport.ExportVideoList.Remove(this);
            }, System.Windows.Threading.DispatcherPriority.Input);

            this.JournalList.Error("Ошибка экспорта " + Device.DisplayName +
                                       " от " + new DateTime(SearchExportParam.FromTime) +
                                        " до " + new DateTime(SearchExportParam.ToTime) + ". " + e.Message, true);
            Log.Error("Ошибка экспорта " + Device.DisplayName +
                                        " от " + new DateTime(SearchExportParam.FromTime) +
                                        " до " + new DateTime(SearchExportParam.ToTime) + ". " + e.Message);
        }


        // Для контроля завершения экспорта, обработка плэйера.

        // Если конец записи,
        private void OnMediaPlayerEndRecords(object sender, RoutedEventArgs e)
        {
            // The cast throws if the player raises EndRecords with another argument type; Str is
            // the path of the finished file.
            EndRecordsRoutedEventArgs routedEventArgs = (EndRecordsRoutedEventArgs)e;

            // Example: Start sets 1, one RebuildTime makes 2, the first EndRecords leaves 1 with
            // the element open, and the second reaches 0, which closes the element and finishes
            // the export.
            _isExportStartedCount--;// Всегда -1            
            if (IsExportEnded) CloseElement();           
            // Every EndRecords adds the finished file to the exported list, even when more
            // segments follow, and writes that list to XML.
            Server.Main.MainExport.ExportedVideoList.Add(new FilePlayerVM(new ExportFileInfo() { Filename = routedEventArgs.Str }, Server.Main, true));
            Server.Main.MainExport.SerializeToXML();    // Сохранить  
            // Removal and the "finished" messages happen only on the last segment.
            if(IsExportEnded)
            {
                Server.Main.MainExport.ExportVideoList.Remove(this);// На всякий
                this.JournalList.Info("Экспорт завершен " + Device.DisplayName + " " + routedEventArgs.Str, true);
                Log.Info("Экспорт завершен " + Device.DisplayName + " " + routedEventArgs.Str);
            }
        }

        // Нужно продолжить экспорт в следующем файле
        private void OnMediaPlayerRebuildTime(object sender, RoutedEventArgs e)
        {
            // Each extra output file opened by the player adds one segment that needs its own
            // EndRecords.
            _isExportStartedCount++;//А после открытия +1!
        }


        /// <summary>
        /// Метод для получения даты начала для воспроизведения.
        /// </summary>
        protected DateTime GetStartExportDateTime(long from, IPR_ArchiveRecord rec)
        {
            // Returns the later of the two tick values. Example: with from = 1000 and rec.Start =
            // 1500 it returns 1500; with from = 2000 it returns 2000.
            return (from <= rec.Start) ? new DateTime(rec.Start) : new DateTime(from);
        }



        /// <summary>
        /// Устанавливаем время для начала проигрывания для архивного медиа плеера
        /// </summary>
        protected void SetPlayDateTimeOnElement(DateTime playdate, long numrecord)
        {
            // The rebuild flag is set first, then the record number, then the date, so the player
            // rebuilds and seeks to that record and time.
            if (_element != null)
            {
                _element.SetIsNeedRebuild(true); // Всегда перестроить и перемотать
                _element.PlayerSetNumRecord(numrecord);
                _element.PlayerSetPlayDateTime(playdate);
            }
        }

        /// <summary>
        /// Создаем пустой медиа плеер для для экспорта  под устройство с exportPath - путь куда будет сохранено видео
        /// </summary>
        protected void CreateExportElement(string exportID, string exportPath)
        {
            // Goes through the Element setter so the view is notified; the filter parameters are
            // assigned after BeginInit/EndInit.
            Element = new MediaArchivePlayerElement();
            Element.DeviceName = Device.DisplayName;
            Element.ExportPath = exportPath;
            Element.BeginInit();
            Element.EndInit();
            // Without a session the element has no FilterParam, since the host, port and auth id
            // all come from the session.
            if (_ServerService != null)
            {
                TArchiveViewParam fp = new TArchiveViewParam();
                fp.mode = EFilterMode.E_FMEXPORT;
                fp.authid = _ServerService.SessionParam.AuthID.Str;
                fp.camid = Device.ID;
                fp.host = _ServerService.SessionParam.ConnectStr;
                fp.port = _ServerService.SessionParam.Port;
                // Only the video-only and audio-only flags reach the filter; when both are false,
                // both streams are exported.
                fp.IsOnlyVideo = IsOnlyVideoExport;
                fp.IsOnlyAudio = IsOnlyAudioExport;
                fp.BufferFrames = 60;
                fp.Archive_viewer_id = exportID;
                _element.FilterParam = fp;
            }
        }

        /// <summary>
        /// Отсоединяет источник MediaElement для архивного просмотра
        /// </summary>
        public void CloseElement()
        {
            // Keeps the element reference after closing; the current volume is saved into
            // _saveVolume before Close.
            if (_element != null)
            {
                _saveVolume = Element.Volume;
                _element.Close();
            }
        }

        /// <summary>
        /// Метод поиска в архиве для получения фильтра
        /// </summary>
        protected void Search(IPR_ArchiveSearchParam searchParam)
        {
            // Cleared before the null check, so a null parameter leaves the list empty and
            // SearchExportParam unchanged.
            _resultRecordList.Clear();
            if (searchParam == null)
            {
                Log.Warn("Параметр searchParam == null");
                return;
            }
            SearchExportParam = searchParam;
            try
            {
                // The session is reopened for each search and closed in the finally block, whether
                // the query succeeds or fails.
                _ServerService.InitOpen();
                // Посылаем запрос
                _resultRecordList = _ServerService.ArchiveSearch(searchParam);
                // Ascending order by Recnumber, so First() in StartExport is the lowest-numbered
                // record.
                _resultRecordList.Sort((x, y) => { return x.Recnumber.CompareTo(y.Recnumber); });
                Log.Info("Поиск в архиве для экспорта " + Device.DisplayName + " на сервере.");
                this.JournalList.Info("Поиск в архиве для экспорта " + Device.DisplayName + " на сервере.", false);//Лог Информация на сервере
            }
            catch (IPR_Exception exp)
            {
                // The server error level is mapped to an NLog level by its ordinal, and the
                // journal gets the same level.
                Log.LevelLog((NLog.LogLevel)NLog.LogLevel.FromOrdinal((int)exp.Level), "Ошибка во время поиска в архиве для экспорта " + Device.DisplayName + ". Server:" + exp.Mymessage);//Лог на сервере
                this.JournalList.LevelLog(exp.Level, "Ошибка во время поиска в архиве для экспорта " + Device.DisplayName + ". Server:" + exp.Mymessage, true);
            }
            catch (Exception exp)
            {
                Log.Error("Ошибка во время поиска в архиве для экспорта " + Device.DisplayName + ". " + exp.Message);//Лог Ошибка на сервере
                this.JournalList.Error("Ошибка во время поиска в архиве для экспорта " + Device.DisplayName + ". " + exp.Message, true);
            }
            finally
            {
                // Runs after either catch; a failed search therefore leaves the list cleared and
                // StartExport returns false.
                _ServerService.Close();
            }
        }
    }
}

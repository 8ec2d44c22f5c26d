using DirectShowLib;
using NLog;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.DShow;
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Обертка для просмотра архивного видео
    /// </summary>
    public class ArchiveVideoVM : ViewModelBase
    {
        protected ThriftService _ServerService;

        protected string _archiveViewerID;

        protected DeviceBaseVM _device;
        /// <summary>
        /// Девайс камеры 
        /// </summary>
        public DeviceBaseVM Device
        {
            get { return _device; }
        }

        /// <summary>
        /// Ссылка на сервер, которому принадлежит данный поток
        /// </summary>
        public ServerClientVM Server
        {
            get { return _device.Server; }
        }

        protected MediaArchivePlayerElement _element;
        /// <summary>
        /// Элемент в который проигрывается архивное видео 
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

        protected VisualBrush _vbrushFill;
        /// <summary>
        /// Кисть с архивным видео
        /// </summary>
        public VisualBrush VbrushFill
        {
            get { return _vbrushFill; }
            protected set
            {
                _vbrushFill = value;
                OnPropertyChanged("VbrushFill");
            }
        }

        /// <summary>
        /// Guards TryStartPlay so playback starts only once; CloseElement clears it again.
        /// </summary>
        private bool _tryStartPlay = false;

        public void TryStartPlay(DateTime dtime)
        {
            long numrec = 0;
            // Ticks 0 means no time was chosen, so the search start time is used instead.
            if (dtime.Ticks == 0) numrec = GetRecordNumber(new DateTime(SearchParam.FromTime));
            else numrec = GetRecordNumber(dtime);
            // A time with no record closes the element, but the flag check below still runs.
            if (numrec == 0) CloseElement(); //Пытаемся отобразить пустоту. Ничего иного не остается как показать ту же пустоту
            if (_tryStartPlay) return;  //Можем только один раз запустить запуск. Иначе начинается бесконечный цикл.
            // Assumes Element was created beforehand; otherwise this line throws.
            Element.CurrentStatusMessage = new StatusMessage(StatusMessageState.None);
            if (numrec != 0)
            {
                if (this.ArchiveViewerVM != null)
                {
                    // Uses the same rule as GetRecordNumber, so this is the record whose number
                    // was chosen.
                    IPR_ArchiveRecordTimelineVM ar = GetFirstActiveRecord(dtime);
                    if (ar != null)
                        this.ArchiveViewerVM.ViewDateTime = new DateTime(ar.AbsoluteStart);
                }

                _tryStartPlay = true;   //Можем только один раз запустить запуск. Иначе начинается бесконечный цикл.
                // The requested time is passed on even when it falls before the found record's
                // start.
                SetPlayDateTimeOnElement(dtime, numrec); //Выставляем выбранный номер записи в зависимости от времени dtime
                // Play then Pause makes the graph build and show the chosen frame, then hold
                // there.
                Play(); //запускаем элемент
                Pause(); //ставим паузу, ибо все наши элементы играют видео с первого кадра
            }
        }

        /// <summary>
        /// Получить номер записи по указанному времени проигрывания
        /// </summary>
        /// <param name="playtime"></param>
        /// <returns></returns>
        protected long GetRecordNumber(DateTime playtime)
        {
            if (RecordList == null || RecordList.Count == 0) return 0;
            // Takes the first active record, in list order, that ends at or after the time. Search
            // sorts the list by record number, so order by number decides. 0 means no match.
            IPR_ArchiveRecordTimelineVM rec = RecordList.FirstOrDefault(r => r.IsActive && (r.AbsoluteStop >= playtime.Ticks));
            if (rec == null) return 0;
            return rec.NumRecord;
        }

        /// <summary>
        /// Получить первую активную запись 
        /// </summary>
        private IPR_ArchiveRecordTimelineVM GetFirstActiveRecord(DateTime playtime)
        {
            if (RecordList == null || RecordList.Count == 0) return null;
            return RecordList.FirstOrDefault(r => r.IsActive && (r.AbsoluteStop >= playtime.Ticks));
        }

        private bool _isSearchNotInProcess; //Флаг, что поиск не выполняется
        /// <summary>
        /// Флаг, что поиск не выполняется
        /// </summary>
        public bool IsSearchNotInProcess
        {
            get { return _isSearchNotInProcess; }
            protected set
            {
                if (value == _isSearchNotInProcess) return;
                _isSearchNotInProcess = value;
                OnPropertyChanged("IsSearchNotInProcess");
            }
        }

        private ReadOnlyCollection<IPR_ArchiveRecordTimelineVM> _recordList;
        /// <summary>
        /// Запрошенный список записей
        /// </summary>
        public ReadOnlyCollection<IPR_ArchiveRecordTimelineVM> RecordList
        {
            get { return _recordList; }
            set
            {
                // Replaced whole rather than changed in place, so readers on other threads see
                // either the old list or the new one.
                _recordList = value;
                OnPropertyChanged("RecordList");
            }
        }

        /// <summary>
        /// Ссылка на родительский элемент
        /// </summary>
        public ArchiveViewerVM ArchiveViewerVM { get; set; }

        /// <summary>
        /// Конструктор объекта
        /// </summary>
        /// <param name="device">Указатель на девайс</param>
        public ArchiveVideoVM(DeviceBaseVM device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));

            _device = device;
            // A fresh id per view; it is sent both with searches and with the player filter
            // settings, which ties the two to one viewer on the server.
            _archiveViewerID = Guid.NewGuid().ToString();

            IsSearchNotInProcess = true;
            if (_device.Server.ThriftServiceManager != null)
                _ServerService = _device.Server.ThriftServiceManager.CreateNewSession();

        }

        protected override void OnDispose(bool disposing)
        {
            if (!disposed)
            {
                // Disposes only the player, then closes the shared session; the base OnDispose is
                // not called here.
                if (_element != null)
                    _element.MediaArchivePlayer.Dispose();
                if (_ServerService != null) _ServerService.Close();

                disposed = true;
            }
        }

        public void ChangeRender(VideoRendererType type)
        {
            if (Element == null) return;
            Element.VideoRenderer = type;
            // Does nothing unless the controls are shown; the renderer is then applied when the
            // element is next created.
            RestartElement();
        }

        #region Commands

        #region SaveScreenshotCommand

        private DelegateCommand _saveScreenshotCommand;

        /// <summary>
        /// Команда сохранения скриншота
        /// </summary>
        public ICommand SaveScreenshotCommand
        {
            get
            {
                if (_saveScreenshotCommand == null)
                {
                    _saveScreenshotCommand = new DelegateCommand(SaveScreenshot);
                }
                return _saveScreenshotCommand;
            }
        }


        protected void SaveScreenshot()
        {
            if (Element == null) return;
            try
            {
                DateTime dttime = Element.CurrentDateTime;
                // The file name is built from the current frame time, formatted as year-month
                // name-day_hour-minute-second.
                string filename = string.Format("{0}_{1:yyyy-MMM-dd_HH-mm-ss}", this.Device.DisplayName, dttime);
                string path = HelperFunc.SaveScreenshot(Element, Server.Main.ScreenshotPath, filename, Server.Main.IsScreenshotClipboard);
                // An empty path means nothing was saved, so nothing is logged.
                if (path != "")
                {
                    Log.Info("Сохранен снимок " + path);
                    this.JournalList.Info("Сохранен снимок " + path, true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                this.JournalList.Error(e.Message, true);
            }
        }
        #endregion

        #region MuteUnmuteCommand

        private DelegateCommand _muteUnmuteCommand;
        /// <summary>
        /// Команда выключения и включения звука
        /// </summary>
        public ICommand MuteUnmuteCommand
        {
            get
            {
                if (_muteUnmuteCommand == null)
                {
                    _muteUnmuteCommand = new DelegateCommand(MuteUnmute);
                }
                return _muteUnmuteCommand;
            }
        }

        private double lastMuteVolume = 1.0;

        public void MuteUnmute()
        {
            if (Element == null) return;
            if (!Element.HasAudio) return;
            // Remembers the volume before muting, so unmuting restores it; without audio the
            // command does nothing.
            if (Element.Volume != 0)
            {
                lastMuteVolume = Element.Volume;
                Element.Volume = 0;
            }
            else
            {
                Element.Volume = lastMuteVolume;
            }
        }
        /// <summary>
        /// Выключить звук
        /// </summary>
        public void Mute()
        {
            if (Element == null) return;
            // Unlike MuteUnmute, this does not check HasAudio, and calling it twice stores 0 as
            // the volume to restore.
            lastMuteVolume = Element.Volume;
            Element.Volume = 0;
        }
        /// <summary>
        /// Включить звук
        /// </summary>
        public void UnMute()
        {
            if (Element == null) return;
            if (!Element.HasAudio) return;
            Element.Volume = lastMuteVolume;
        }
        #endregion
        #endregion Commands

        public IPR_ArchiveSearchParam SearchParam { get; set; }

        /// <summary>
        /// Запуск потока на поиск в архиве
        /// </summary>
        public void AsyncSearch(IPR_ArchiveSearchParam searchParam, DateTime playdt)
        {
            // Runs on its own thread; the result reaches the UI through RecordList and a
            // dispatcher call.
            Thread t1 = new Thread(() => { Search(searchParam, playdt); });
            t1.Start();
        }

        /// <summary>
        /// Основной метод ищет записи на сервере
        /// </summary>
        public void Search(IPR_ArchiveSearchParam searchParam, DateTime playdt)
        {
            if (searchParam == null)
            {
                Log.Warn("Параметр searchParam == null");
                return;
            }

            // Users without archive view rights get no list and no message.
            if (!Device.Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.ARCHIVE_VIEW) return;

            IsSearchNotInProcess = false;
            try
            {
                searchParam.Archive_viewer_id = _archiveViewerID;
                // Uses the session created in the constructor, which is null when the server had
                // no manager.
                _ServerService.InitOpen();

                var res = _ServerService.ArchiveSearch(searchParam);

                // Sorted by record number, which is the order GetRecordNumber relies on.
                res.Sort(delegate (IPR_ArchiveRecord x, IPR_ArchiveRecord y)
                {
                    return x.Recnumber.CompareTo(y.Recnumber);
                });

                //Вытаскиваем на самом первом элементе время определенное в параметрах (он может быть shift )
                FixStartFirstRecord(res);

                List<IPR_ArchiveRecordTimelineVM> lst = new List<IPR_ArchiveRecordTimelineVM>();
                if (res.Count > 0)
                { //записи найдены 
                    foreach (var rec in res) //Составляем список записей и преобразуем в тип для ТаймЛайна
                    {
                        IPR_ArchiveRecordTimelineVM itemVM = new IPR_ArchiveRecordTimelineVM(rec);
                        lst.Add(itemVM);
                    }
                    // Without a requested time, play starts 10 minutes before the end of the last
                    // record.
                    if (playdt.Ticks == 0) playdt = new DateTime(lst.Last().AbsoluteStop).AddMinutes(-10);
                    this.ArchiveViewerVM.IsShowTimeline = true;
                }
                else
                {
                    this.ArchiveViewerVM.IsShowTimeline = false;
                }
                RecordList = new ReadOnlyCollection<IPR_ArchiveRecordTimelineVM>(lst);
                // Posted to the dispatcher because it creates and drives WPF player objects.
                HelperFunc.RunInDispatcher(() =>
                {
                    //Ставим запись с нужным временем проигрывания в элементе
                    TryStartPlay(playdt);
                }, DispatcherPriority.Input);

                Log.Info("Поиск в архиве " + Device.DisplayName + " на сервере.");
                this.JournalList.Info("Поиск в архиве " + Device.DisplayName + " на сервере.", false);
            }
            catch (IPR_Exception ex)
            {
                this.ArchiveViewerVM.IsShowTimeline = false;
                Log.LevelLog(LogLevel.FromOrdinal((int)ex.Level), "Ошибка во время поиска в архиве " + Device.DisplayName + ". Server:" + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время поиска в архиве " + Device.DisplayName + ". Server:" + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время поиска в архиве " + Device.DisplayName + ". " + ex.Message);
                this.JournalList.Error("Ошибка во время поиска в архиве " + Device.DisplayName + ". " + ex.Message, true);
            }
            finally
            {
                // Closed after every search, so later calls reopen it with InitOpen.
                _ServerService.Close();
                IsSearchNotInProcess = true;
            }
        }

        /// <summary>
        /// Выравниваем первое найденное время в формате поиска
        /// </summary>
        protected void FixStartFirstRecord(List<IPR_ArchiveRecord> list)
        {
            if (list.Count == 0) return;
            // Clamps only the first record's start to FromTime; the other records are left as they
            // came.
            if (list.First().Start < SearchParam.FromTime)
                list.First().Start = SearchParam.FromTime;
        }

        #region Part with element commands

        /// <summary>
        /// Result IsPlayEnabled
        /// </summary>
        /// <returns></returns>
        public bool IsPlayEnabled()
        {
            if (_element == null) return false;
            return _element.IsPlayEnabled;
        }

        protected double _saveVolume = 1.0;
        /// <summary>
        /// Установить громкость
        /// </summary>
        /// <param name="volume"></param>
        public void SetVolume(double volume)
        {
            if (_element != null)
                Element.Volume = volume;
        }

        /// <summary>
        /// Состояние плеера - проигрывание
        /// </summary>
        public void Play()
        {
            if (_element != null)
                _element.Play();
        }

        /// <summary>
        /// Состояние плеера - шаг вперед
        /// </summary>
        public void NextFrame()
        {
            if (_element != null)
                _element.NextFrame();
        }

        /// <summary>
        /// Состояние плеера - шаг назад
        /// </summary>
        public void PreviousFrame()
        {
            if (_element != null)
                _element.PreviousFrame();
        }

        /// <summary>
        /// Состояние плеера - проигрывание вперед
        /// </summary>
        public void PlayFwd()
        {
            if (_element != null)
            {
                // The speed is kept; only the sign changes, positive for forward.
                _element.Rate = Math.Abs(_element.Rate);
                _element.Play();
            }
        }

        /// <summary>
        /// Состояние плеера - проигрывание назад
        /// </summary>
        public void PlayBkw()
        {
            if (_element != null)
            {
                // A negative rate means playing backward at the same speed.
                _element.Rate = Math.Abs(_element.Rate) * (-1);
                _element.Play();
            }
        }

        /// <summary>
        /// Состояние плеера - пауза
        /// </summary>
        public void Pause()
        {
            if (_element != null)
                _element.Pause();
        }

        /// <summary>
        /// Скорость проигрывания
        /// </summary>
        /// <param name="speed"></param>
        public void SetRate(double speed)
        {
            if (_element != null)
                _element.Rate = speed;
        }

        /// <summary>
        /// Количество кадров для воспроизведения
        /// </summary>
        /// <param name="count"></param>
        public void SetFrameToPlay(int count)
        {
            if (_element != null)
                _element.SetFrameToPlay(count);
        }

        /// <summary>
        /// Режим проигрывания назад
        /// </summary>
        /// <param name="mode"></param>
        public void SetRewindMode(bool mode)
        {
            if (_element != null)
                _element.SetRewindMode(mode);
        }

        /// <summary>
        /// Очистка буфера до основных фреймов
        /// </summary>
        public void ClearBuffer()
        {
            if (_element != null)
                _element.ClearBuffer();
        }

        /// <summary>
        /// Количество кадров от основного фрейма
        /// </summary>
        /// <returns></returns>
        public int CurrentFrameToPlay()
        {
            if (_element != null)
                return _element.CurrentFrameToPlay;
            return 0;
        }

        /// <summary>
        /// Остановка плеера и возврат на первый кадр записи
        /// </summary>
        public void Stop()
        {
            if (_element != null)
                _element.Stop();
        }

        /// <summary>
        /// Установка времени проигрывания и номера записи в плеере
        /// </summary>
        /// <param name="playdate"></param>
        /// <param name="numrecord"></param>
        public void SetPlayDateTimeOnElement(DateTime playdate, long numrecord)
        {
            if (_element != null)
            {
                // Unlike ShowRewindFrame, this asks the element to rebuild its graph.
                _element.SetIsNeedRebuild(true);
                _element.PlayerSetNumRecord(numrecord);
                _element.PlayerSetPlayDateTime(playdate);
            }
        }

        /// <summary>
        /// Подготовить фрейм, когда плеер не на паузе и не проигрывает
        /// </summary>
        /// <param name="playdate"></param>
        /// <param name="numrecord"></param>
        public void ShowRewindFrame(DateTime playdate, long numrecord)
        {
            if (_element != null)
            {
                _element.SetIsNeedRebuild(false);
                _element.PlayerSetNumRecord(numrecord);
                _element.PlayerSetPlayDateTime(playdate);
            }
        }

        /// <summary>
        /// Метод перезапускает проигрывание и перестраивает граф. Метод вызывается при изменении конфигурации
        /// </summary>
        public void RestartElement()
        {
            if (this.ArchiveViewerVM.IsShowControls)
            {
                // Position is read before closing, so the new element resumes where the old one
                // stopped.
                long numrecord = Element.CurrentNumRecord;  //получаем номе проигрываемой записи
                DateTime playdate = Element.CurrentDateTime; //получаем время проигрывания
                CloseElement(); //останавливаем проигрывание и закрываем фильтры                   
                CreateElement(); //создаем новый экземпляр элемента
                SetPlayDateTimeOnElement(playdate, numrecord); //выставляем там,где остановились
                Play(); //запускаем элемент
                Pause(); //ставим паузу, ибо все наши элементы играют видео с первого кадра
            }
        }

        /// <summary>
        /// Создание элемента плеера
        /// </summary>
        public void CreateElement()
        {
            Element = new MediaArchivePlayerElement();
            _element.BeginInit();
            _element.VideoRenderer = Server.Main.VideoRenderer;
            _element.EndInit();
            if (_ServerService != null)
            {
                TArchiveViewParam par = new TArchiveViewParam();
                par.mode = EFilterMode.E_FMARCHIVE;
                par.authid = _ServerService.SessionParam.AuthID.Str;
                par.camid = Device.ID;
                par.host = _ServerService.SessionParam.ConnectStr;
                par.port = _ServerService.SessionParam.Port;
                par.IsOnlyVideo = false;
                par.IsOnlyAudio = false;
                // Asks the player filter to buffer 200 frames.
                par.BufferFrames = 200;
                par.Archive_viewer_id = _archiveViewerID;
                _element.FilterParam = par;
            }
            // Restores the volume saved by CloseElement, so volume survives a rebuild.
            Element.Volume = _saveVolume;
            VbrushFill = new VisualBrush();
            VbrushFill.Visual = _element;
            VbrushFill.Stretch = Stretch.Uniform;
            Element.ShowMotionEnableDispatcher();

            //Привязка элемента прямоугольника, который выделяет номер
            Binding PlateBind = new Binding("Device.DevicePlateDetectVM.Rect");
            PlateBind.Source = this;
            Element.SetBinding(MediaArchivePlayerElement.IntPlateRectProperty, PlateBind);

            //Привязка флага показывать или не показывать рамку обнаружения номера
            Binding IsShowPlateRectBind = new Binding("IsShowPlateRect");
            IsShowPlateRectBind.Source = this;
            Element.SetBinding(MediaArchivePlayerElement.IsShowPlateRectProperty, IsShowPlateRectBind);
        }

        private bool _isShowPlateRect = false;
        /// <summary>
        /// Показывать или не показывать рамку обнаружения номера
        /// </summary>
        public bool IsShowPlateRect
        {
            get { return _isShowPlateRect; }
            set
            {
                if (_isShowPlateRect == value) return;
                _isShowPlateRect = value;
                OnPropertyChanged("IsShowPlateRect");
            }
        }

        /// <summary>
        /// Закрытие плеера
        /// </summary>
        public void CloseElement()
        {
            // Clearing the flag lets the next TryStartPlay start playback again.
            _tryStartPlay = false;
            if (_element != null)
            {
                // Saved before closing so CreateElement can restore it.
                _saveVolume = Element.Volume;
                _element.Close();
            }
        }
        #endregion
    }
}

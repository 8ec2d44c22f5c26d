/*
 * Represents one exported video file in the exported list. Setting FileName parses the device name
 * and start time from the file name. The constructor can also fill in a missing size from the file
 * system, and a missing duration by briefly opening the file in a player. For viewing,
 * CreateSourceGraph builds a MediaElementIPR on the dispatcher, also wrapped in a VisualBrush, and
 * sets its Source. The player's events then update Duration, the error state, or carry out a
 * delete that was put off until close. The delete and remove-from-list commands ask for
 * confirmation, change MainVM.MainExport.ExportedVideoList and save it with SerializeToXML.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;

using System.Windows.Input;
using System.Windows.Media;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.DShow;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Renderer;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс для проигрывания файлов видео.    
    /// </summary>
    public class FilePlayerVM : ViewModelBase
    {
        #region Create Play
        /// <summary>
        /// Set to true only in GetParamFromFile's finally block, so an object built with
        /// needgetparam false keeps it false.
        /// </summary>
        protected bool _isEnabled;
        protected string _messageStr;
        /// <summary>
        /// Setting this to false also forces IsError to true; setting it to true leaves IsError as
        /// it was.
        /// </summary>
        protected bool _isFileExist;
        protected bool _isError;

        protected string _deviceName;
        protected DateTime _startDateTime;
        protected string _fileName;
        /// <summary>
        /// Filled from the constructor's ExportFileInfo, or from MediaOpened when that value was 0.
        /// </summary>
        protected long _duration; // Время файла в мс
        protected long _fileSize; // Размер файла        

        /// <summary>
        /// Created by CreateElement and dropped by CloseElement or OnDispose; the play, pause and
        /// stop methods do nothing while it is null.
        /// </summary>
        protected MediaElementIPR _element;
        protected VisualBrush _vbrushFill;


        /// <summary>
        /// Включено ?
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            protected set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Сообщение при непроигрывании и наоборот
        /// </summary>
        public string MessageStr
        {
            get { return _messageStr; }
            protected set
            {
                // As in most setters here, an equal value returns early so no change notification
                // is raised.
                if (_messageStr == value)
                    return;
                _messageStr = value;
                OnPropertyChanged("MessageStr");
            }
        }

        /// <summary>
        /// Файл найден в системе ?
        /// </summary>
        public bool IsFileExist
        {
            get { return _isFileExist; }
            protected set
            {
                _isFileExist = value;
                // IsError is the flag raised for a missing file; CreateSourceGraph clears it
                // before checking again.
                if (!_isFileExist)
                    IsError = true; // Что бы закрыло файл если проигрывался до этого
                OnPropertyChanged("IsFileExist");
            }

        }

        /// <summary>
        /// Файл не проигрывается ?
        /// </summary>
        public bool IsError
        {
            get { return _isError; }
            protected set
            {
                if (_isError == value)
                    return;
                _isError = value;
                OnPropertyChanged("IsError");
            }
        }

        /// <summary>
        /// Имя устройства
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            protected set
            {
                if (_deviceName == value)
                    return;
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// Время начала из файла
        /// </summary>
        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            protected set
            {
                if (_startDateTime == value)
                    return;
                _startDateTime = value;
                OnPropertyChanged("StartDateTime");
            }
        }

        /// <summary>
        /// Парсит время File1_2014-Apr-07_20-43-27.avi, вытаскивает из него начальное время StartDateTime
        /// </summary>
        protected void ParseFilename(string filename)
        {
            try
            {
                // Trace for "File1_2014-Apr-07_20-43-27.avi": the last "_" comes before
                // "20-43-27", the last "_" before that gives startindex at "2014", and cutting at
                // the last "." gives "2014-Apr-07_20-43-27". The device name becomes "File1".
                filename = Path.GetFileName(filename);
                int index = filename.LastIndexOf("_");
                // A name with no "_" makes index -1, and Substring(0, -1) throws; the catch logs
                // it and both properties stay unchanged.
                int startindex = filename.Substring(0, index).LastIndexOf("_") + 1; // Находим _
                index = filename.LastIndexOf(".");
                string dateStr = filename.Substring(startindex, index - startindex);

                // Если экспорт разделен через ( ) то их стираем DateStr
                index = dateStr.LastIndexOf("(");
                // A suffix such as "(1)" after the time is cut off; "(" at position 0 is not cut.
                if (index > 0)
                    dateStr = dateStr.Substring(0, index);


                // DeviceName is assigned before the date is parsed, so it survives a date that
                // fails to parse.
                string devStr = filename.Substring(0, startindex - 1);
                DeviceName = devStr;

                string stringFormat = "yyyy-MMM-dd_HH-mm-ss";

                // "MMM" is matched against the current culture's month abbreviations, so a name
                // like "Apr" parses only under a culture that uses them; otherwise the exception
                // is logged and StartDateTime keeps its old value.
                StartDateTime = DateTime.ParseExact(dateStr, stringFormat, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                Log.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            protected set
            {
                // Null becomes an empty string; an equal name returns early, so the name is parsed
                // only when it changes.
                if (value == null) value = "";
                if (_fileName == value)
                    return;
                _fileName = value;
                ParseFilename(_fileName);
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Полное время файла
        /// </summary>
        public long Duration
        {
            get { return _duration; }
            protected set
            {
                if (_duration == value)
                    return;
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Размер файла
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            protected set
            {
                if (_fileSize == value)
                    return;
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        ///<summary>Окно просмотра</summary>
        public MainViewModel MainVM { get; private set; }

        /// <summary>
        /// Созданный MediaElementIPR для просмотра файла
        /// </summary>
        public MediaElementIPR Element
        {
            // CloseElement clears the field directly, so that path raises no Element change
            // notification; GetParamFromFile sets Element to null afterwards to send one.
            get { return _element; }
            protected set
            {
                _element = value;
                OnPropertyChanged("Element");
            }
        }
        /// <summary>
        /// Тот же видеорендер 
        /// </summary>
        public VisualBrush VbrushFill
        {
            // Its Visual is the current element, so the same video can be painted elsewhere
            // without a second player.
            get { return _vbrushFill; }
            protected set
            {
                _vbrushFill = value;
                OnPropertyChanged("VbrushFill");
            }
        }

        /// <summary>
        /// Удаляет все события. Очищает ресурсы
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            // The disposed flag makes repeated calls no-ops; it releases the element's player and
            // clears Element.
            if (!disposed)
            {
                if (_element != null)
                {
                    _element.MediaPlayerIPR.Dispose(); // Освободим ресурсы
                    Element = null;
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Конструктор станартного элемента
        /// </summary>
        public FilePlayerVM(ExportFileInfo efinfo, MainViewModel mainVM, bool needgetparam)
        {
            // mainVM is required because the list and serialization calls, and the video renderer,
            // all go through it; a null efinfo fails on the next access.
            if (mainVM == null)
            {
                Log.Warn("Параметр mainVM == null");
                throw new ArgumentNullException("mainVM");
            }
            MainVM = mainVM;
            // FileName is set first, so device name and start time are parsed before size and
            // duration are copied.
            FileName = efinfo.Filename;
            Duration = efinfo.Duration;
            FileSize = efinfo.FileSize;
            // Zero size or duration from efinfo are filled in only when this flag is set.
            if (needgetparam) GetParamFromFile();
        }

        /// <summary>
        /// Получает размер, файла, время и еще параметры от самого файла. Создает превью
        /// </summary>
        protected void GetParamFromFile()
        {
            // A missing file sets only the message, yet the finally block still sets IsEnabled, so
            // the entry stays usable in the list.
            try
            {
                IsFileExist = File.Exists(FileName);
                if (!IsFileExist)
                {
                    MessageStr = "Не найден файл " + FileName;
                    return;
                }
                // A size of 0 is treated as unknown and read from the file system.
                if (FileSize == 0)
                {
                    // Размер файла
                    FileInfo fi = new FileInfo(FileName);
                    FileSize = fi.Length;
                }
                // The file is opened only so that MediaOpened can set Duration; the element is
                // then closed and released.
                if (Duration == 0)
                {
                    //Время файла                    
                    CreateSourceGraph();
                    CloseElement(); // _element уже null
                    Element = null;
                }
            }
            finally
            {
                IsEnabled = true;
            }
        }


        #region Event MediaElement
        private void OnMediaPlayerOpened(object sender, RoutedEventArgs e)
        {
            // Ignores events from any other sender type.
            if (!(sender is MediaElementIPR)) return;

            Duration = (sender as MediaElementIPR).MediaDuration;
        }

        private void OnMediaPlayerClosed(object sender, RoutedEventArgs e)
        {
            // Carries out a delete that DeleteFile put off because the file was playing.
            if (_isDeleteFileOnClose) DeleteFileInternal();
        }

        private void OnMediaPlayerFailed(object sender, MediaFailedEventArgs e)
        {
            IsError = true;
            MessageStr = e.Message;
        }
        #endregion
        #region Create Element and Source

        /// <summary>
        /// Создает элемент(если нет) и устанавливает источник проигрывания
        /// </summary>
        protected void CreateElement()
        {
            // CreateSourceGraph reads Element right after this call, so the element has to exist
            // once the call returns.
            HelperFunc.RunInDispatcherWait(delegate()
            {
                Element = new MediaElementIPR();
                Element.BeginInit();
                Element.VideoRenderer = MainVM.VideoRenderer;
                Element.EndInit();

                VbrushFill = new VisualBrush();
                VbrushFill.Visual = Element;
                VbrushFill.Stretch = Stretch.Uniform;

                // Handlers are attached to each newly created element.
                Element.MediaOpened += new RoutedEventHandler(OnMediaPlayerOpened);
                Element.MediaFailed += new EventHandler<MediaFailedEventArgs>(OnMediaPlayerFailed);
                Element.MediaClosed += new RoutedEventHandler(OnMediaPlayerClosed);
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public void CreateSourceGraph()
        {
            // The error state is cleared and the file checked again on every call, so a file that
            // has since been deleted is reported instead of opened.
            IsError = false;
            IsFileExist = File.Exists(FileName);
            if (!IsFileExist)
            {
                MessageStr = "Не найден файл " + FileName;
                return;
            }
            MessageStr = "";
            // Создаем сначала сам элемент
            CreateElement();
            Uri fileuri;
            try
            {
                // A relative or malformed path throws here; the warning is logged and the element
                // is left without a Source.
                fileuri = new Uri(FileName);
            }
            catch (Exception ex)
            {
                Log.Warn(ex.Message);
                return;
            }
            // Setting Source opens the file; success or failure comes back through MediaOpened or
            // MediaFailed.
            Element.Source = fileuri;
        }

        /// <summary>
        /// Закрывает файл (остановится играться)
        /// </summary>
        public void CloseElement()
        {
            if (_element != null)
            {
                // MediaClosed, and with it any pending delete, follows from this Close.
                _element.Close(); // Вследствии события закроется Медиа Плэйер
                _element = null;
            }
        }
        #endregion
        #region Play
        ///<summary>Идет проигрывание файла ?</summary>
        public bool IsPlaying(MediaElementIPR element)
        {
            // Works on the passed element rather than the field, because DeleteFile saves the
            // reference before CloseElement clears the field.
            if (element == null)
                return false;
            return element.IsPlaying;
        }

        /// <summary>
        /// Проигрывает файл
        /// </summary>
        public void Play()
        {
            if (_element != null)
                _element.Play();
        }

        /// <summary>
        /// Ставит на паузу
        /// </summary>
        public void Pause()
        {
            if (_element != null)
                _element.Pause();
        }

        /// <summary>
        /// Ставит стоп
        /// </summary>
        public void Stop()
        {
            if (_element != null)
                _element.Stop();
        }

        #endregion

        #region DeleteFileCommand

        // Удаляет файл
        private DelegateCommand _deleteFileCommand;
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand DeleteFileCommand
        {
            get
            {
                if (_deleteFileCommand == null)
                    _deleteFileCommand = new DelegateCommand(DeleteFile);
                return _deleteFileCommand;
            }
        }

        ///<summary>
        ///Удаляет файл с компьютера
        /// </summary>
        public void DeleteFile()
        {
            // Cancel leaves everything unchanged.
            if (MessageBox.Show("Удалить файл " + FileName + " ?",
                                    "Подтверждение", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                MediaElementIPR element = Element; // Ибо после закрытия элемент уже null
                // A playing file is closed first and only flagged for deletion;
                // OnMediaPlayerClosed then deletes it. A file that is not playing is deleted at
                // once.
                if (IsPlaying(element)) // Если проигрывается
                {
                    CloseElement(); // Закроем сначала
                    _isDeleteFileOnClose = true;  // Выставим флаг на потом
                }
                else
                {
                    DeleteFileInternal();
                }
            }
        }
        /// <summary>
        /// Удаляет файл с компьютера, без проверки проигрывается или нет, и отображается ли где Media Element.
        /// </summary>
        protected bool _isDeleteFileOnClose;
        /// <summary>
        /// On failure it logs, writes to the journal and returns, keeping the entry and the flag.
        /// On success, IsFileExist false also raises IsError, and the entry is removed and the list
        /// saved.
        /// </summary>
        protected void DeleteFileInternal()
        {
            try
            {
                // File.Delete does not throw when the file is already missing, so a vanished file
                // still leads to removal from the list.
                File.Delete(FileName);
                IsFileExist = false;
                _isDeleteFileOnClose = false;
            }
            catch (Exception ex)
            {
                Log.Warn("Не удалось удалить файл " + FileName + " " + ex.Message);
                this.JournalList.Error("Не удалось удалить файл " + FileName + " " + ex.Message, true);
                return;
            }
            MainVM.MainExport.ExportedVideoList.Remove(this); // Убрать из списка, если удачно.
            MainVM.MainExport.SerializeToXML();
        }

        #endregion
        #region DeleteFromListCommand
        /// <summary>
        /// Удаляет элемент из списка
        /// </summary>
        private DelegateCommand _deleteFromListCommand;
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand DeleteFromListCommand
        {
            get
            {
                if (_deleteFromListCommand == null)
                    _deleteFromListCommand = new DelegateCommand(DeleteFromList);
                return _deleteFromListCommand;
            }
        }

        ///<summary>
        ///Удаляет элемент из списка проигрывания, (Сам файл остается на компьютере)
        /// </summary>
        public void DeleteFromList()
        {
            // Removes only the list entry and keeps the file. IsError is raised after closing, and
            // the list is saved right away.
            if (MessageBox.Show("Будет удалена только запись из списка, при этом файл " + FileName + " останется.",
                                    "Подтверждение", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                CloseElement();
                IsError = true; // Что бы закрыл элемент если он в данный момент проигрывался
                MainVM.MainExport.ExportedVideoList.Remove(this); // не забываем убрать из списка
                MainVM.MainExport.SerializeToXML();
            }
        }

        #endregion

        /// <summary>
        /// Открцывает директорию
        /// </summary>
        private DelegateCommand _openDirectoryCommand;
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand OpenDirectoryCommand
        {
            get
            {
                if (_openDirectoryCommand == null)
                    _openDirectoryCommand = new DelegateCommand(OpenDirectory);
                return _openDirectoryCommand;
            }
        }

        /// <summary>
        /// Hands the folder path to the shell; any failure, such as a missing folder, is only
        /// logged.
        /// </summary>
        public void OpenDirectory()
        {
            try
            {
                System.Diagnostics.Process.Start(Path.GetDirectoryName(FileName));
            }
            catch (Exception ex) // Ну вдруг папка устарела...
            {
                Log.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Запускает в проигрывателе по умолчанию файл
        /// </summary>
        private DelegateCommand _runInPlayerCommand;
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand RunInPlayerCommand
        {
            get
            {
                if (_runInPlayerCommand == null)
                    _runInPlayerCommand = new DelegateCommand(RunInPlayer);
                return _runInPlayerCommand;
            }
        }

        /// <summary>
        /// Opens the file with whatever application the shell links to its extension; errors are
        /// only logged.
        /// </summary>
        public void RunInPlayer()
        {
            try
            {
                System.Diagnostics.Process.Start(FileName);
            }
            catch (Exception ex)
            {
                Log.Warn(ex.Message);
            }
        }


        /// <summary>
        /// Вкл./выкл. звук
        /// </summary>
        private DelegateCommand _muteUnmuteCommand;
        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public ICommand MuteUnmuteCommand
        {
            get
            {
                if (_muteUnmuteCommand == null)
                    _muteUnmuteCommand = new DelegateCommand(MuteUnmute);
                return _muteUnmuteCommand;
            }
        }

        /// <summary>
        /// Volume restored by unmuting; it starts at 1, which is what an unmute restores if nothing
        /// was saved before.
        /// </summary>
        private double lastMuteVolume = 1;
        /// <summary>
        /// A volume of 0 counts as muted. Example: at 0.7 the first call saves 0.7 and sets 0, and
        /// the next call restores 0.7. Without an element or audio it does nothing.
        /// </summary>
        public void MuteUnmute()
        {
            if (Element == null) return;
            if (!Element.HasAudio) return;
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
        /// Безусловное отключение звука
        /// </summary>
        public void Mute()
        {
            // Unlike the toggle, it does not check HasAudio. Calling it twice saves 0 on the
            // second call, so a later UnMute restores 0.
            if (Element == null) return;
            lastMuteVolume = Element.Volume;
            Element.Volume = 0;
        }
        /// <summary>
        /// Безусловное включение звука
        /// </summary>
        public void UnMute()
        {
            // Restores the last saved volume regardless of the current value; it does nothing
            // without audio.
            if (Element == null) return;
            if (!Element.HasAudio) return;
            Element.Volume = lastMuteVolume;
        }
        #endregion
    }
}

/*
 * Wraps one access type as a row of an editable list. The loaded object is kept in
 * _serverAccessType and an editable copy in _clientAccessType. TypeID, Name and Color read the
 * first, while the New* properties edit the second. Each change to either side, or to ToRemove,
 * calls the parent's CheckPlateAccessTypeListEdited and raises IsNotEqual so the view can mark the
 * row. Load fills both sides, CancelToCurrent reverts the edits, Clean empties the identifiers and
 * names, and ToIPR gives the object to send, cut down to its Id when the row is marked for
 * removal. The row also carries alert settings from the parent's config, saved on each change and
 * used by CheckAlert and the sound and executable commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using Microsoft.Win32;
using System.Diagnostics;
using System.Media;
namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Представляет модель представления для элемента списка тип доступа с проверкой на наличие ошибок и применения/отмены изменений.
    /// </summary>
    public class IPR_AccessTypeVM : ViewModelBaseNoDisposable, IComparable
    {      
        /// <summary>
        /// Ошибка.
        /// </summary>
        protected bool _hasError;        

        /// <summary>
        /// Optional callback, called only from the NewName setter; when it is null, name edits
        /// trigger no refresh.
        /// </summary>
        private RefreshFilterDelegate refreshFilterObj;

        /// <summary>
        /// Тип доступа, управляемый сервером.
        /// </summary>
        protected IPR_AccessType _serverAccessType;

        /// <summary>
        /// Тип доступа, управляемый клиентом.
        /// </summary>
        protected IPR_AccessType _clientAccessType;        

        /// <summary>
        /// Родительский PlateReaderVM.
        /// </summary>
        private PlateReaderVM _parentPlateReader;

        /// <summary>
        /// Удаление.
        /// </summary>
        protected bool _toRemove;

        /// <summary>
        /// Конфигурация для оповещения.
        /// </summary>
        protected AccessListTypeAlertConfig _alertconfig;

        /// <summary>
        /// Each command field is created on the first get of its property and reused afterwards.
        /// </summary>
        private DelegateCommand _setToRemoveCommand;
        private DelegateCommand _playSoundFileCommand;
        private DelegateCommand _openSoundFileDialogCommand;
        private DelegateCommand _startExecuteFileCommand;
        private DelegateCommand _openExecuteFileDialogCommand;
        /// <summary>
        /// Представляет модель представления для элемента списка тип доступа с проверкой на наличие ошибок и применения/отмены изменений.
        /// </summary>
        /// <param name="accessType">Тип доступного поста.</param>
        /// <param name="refreshFilter">Делегат проверки списка для редактирования.</param>
        /// <param name="parentPlateReader">Родительский PlateReaderVM.</param>
        public IPR_AccessTypeVM(IPR_AccessType accessType, PlateReaderVM parentPlateReader, RefreshFilterDelegate refreshFilter = null)
        {
            // An access type is required because every type property reads the server or client
            // object that Load builds from it.
            if (accessType == null)
                throw new ArgumentNullException("accessNumber");

            _parentPlateReader = parentPlateReader;
            // With no parent plate reader, _alertconfig stays null until it is set through
            // AlertConfig, and edits are not reported to any parent list.
            if (_parentPlateReader != null)
            {
                // The alert config is looked up by the access type's Id in the parent's list of
                // alert configs.
                _alertconfig = _parentPlateReader.GetAlertConfig(_parentPlateReader.GetAlertConfigList(), accessType.Id); 
            }
            // Load must run before refreshFilterObj is stored, so the property notifications raised while
            // loading never call the edit-check delegate.
            Load(accessType);            
            refreshFilterObj = refreshFilter;
        }        

        /// <summary>
        /// Orders rows by server TypeID using string CompareTo; an object that is not an
        /// IPR_AccessTypeVM, null included, compares as equal and gives 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            var plateitem = obj as IPR_AccessTypeVM;
            if (plateitem == null)
                return (0);
            return (TypeID.CompareTo(plateitem.TypeID));
        }

        /// <summary>
        /// Has Error.
        /// </summary>
        public bool HasError
        {
            get
            {
                return (_hasError);
            }
            set
            {
                if (_hasError == value)
                    return;
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        /// <summary>
        /// Родительский PlateReaderVM.
        /// </summary>
        public PlateReaderVM ParentPlateReader
        {
            get
            {
                return _parentPlateReader;
            }
        }

        /// <summary>
        /// Идентификатор типа.
        /// </summary>
        public string TypeID
        {
            get
            {
                // TypeID, Name and Color read the server object and have protected setters, so
                // views edit the New* properties instead.
                return (_serverAccessType.Id);
            }
            protected set
            {
                if (value == _serverAccessType.Id)
                    return;
                // A change to the server side also changes what IsNotEqual compares against, which
                // is why the parent check and the IsNotEqual notification follow.
                _serverAccessType.Id = value;
                CheckParentListEqual();
                OnPropertyChanged("TypeID");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый идентификатор типа.
        /// </summary>
        public string NewTypeID
        {
            get
            {
                return (_clientAccessType.Id);
            }
            set
            {
                if (value == _clientAccessType.Id)
                    return;
                _clientAccessType.Id = value;
                CheckParentListEqual();
                OnPropertyChanged("NewTypeID");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Наименование типа.
        /// </summary>
        public string Name
        {
            get
            {
                return (_serverAccessType.Name);
            }
            protected set
            {
                if (value == _serverAccessType.Name)
                    return;
                _serverAccessType.Name = value;
                CheckParentListEqual();
                OnPropertyChanged("Name");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новое наименование типа.
        /// </summary>
        public string NewName
        {
            get
            {
                return (_clientAccessType.Name);
            }
            set
            {
                if (value == _clientAccessType.Name)
                    return;
                _clientAccessType.Name = value;
                // NewName is the only property that runs the refresh callback, and it runs it
                // before the parent check and the notifications.
                if(refreshFilterObj != null)
                {
                    refreshFilterObj();
                }
                CheckParentListEqual();
                OnPropertyChanged("NewName");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Цвет для типа.
        /// </summary>
        public string Color
        {
            get
            {
                return (_serverAccessType.Color);
            }
            protected set
            {
                if (value == _serverAccessType.Color)
                    return;
                _serverAccessType.Color = value;
                CheckParentListEqual();
                OnPropertyChanged("Color");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый цвет для типа.
        /// </summary>
        public string NewColor
        {
            get
            {
                return (_clientAccessType.Color);
            }
            set
            {
                if (value == _clientAccessType.Color)
                    return;
                _clientAccessType.Color = value;
                CheckParentListEqual();
                OnPropertyChanged("NewColor");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Признак, что IP Record тип, не равен тип на клиенте.
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                // An empty server TypeID always counts as changed, which is the state Clean
                // leaves. Otherwise the two objects are compared by their ToString text, so only
                // differences that ToString shows are detected. When those texts match, the
                // removal mark alone decides: the same Id, Name and Color on both sides gives true
                // when ToRemove is set and false when it is not.
                if (TypeID == "")
                    return true;
                if (_serverAccessType.ToString() != _clientAccessType.ToString())
                    return true;
                return (ToRemove);
            }
        }

        /// <summary>
        /// Пометка на удаление.
        /// </summary>
        public bool ToRemove
        {
            get
            {
                return (_toRemove);
            }
            set
            {
                if (value == _toRemove)
                    return;
                // SetToRemove sets this mark and CancelToCurrent clears it; ToIPR reads it to
                // decide what to send.
                _toRemove = value;
                CheckParentListEqual();
                OnPropertyChanged("ToRemove");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Звуковое оповещение.
        /// </summary>
        public bool IsSoundAlert
        {
            get
            {
                return (_alertconfig.IsSoundAlert);
            }
            set
            {
                if (value == _alertconfig.IsSoundAlert)
                    return;
                // In this class every alert setter, file paths included, writes into the config
                // object and then calls SaveConfig on the parent.
                _alertconfig.IsSoundAlert = value;
                _parentPlateReader.SaveConfig();
                OnPropertyChanged("IsSoundAlert");
            }
        }

        /// <summary>
        /// Файл звукового оповещения.
        /// </summary>
        public string SoundFile
        {
            get
            {
                return (_alertconfig.SoundFile);
            }
            set
            {
                if (value == _alertconfig.SoundFile)
                    return;
                _alertconfig.SoundFile = value;
                _parentPlateReader.SaveConfig();
                OnPropertyChanged("SoundFile");
            }
        }

        /// <summary>
        /// Оповещение запуском исполняемого файла.
        /// </summary>
        public bool IsExecuteAlert
        {
            get
            {
                return (_alertconfig.IsExecuteAlert);
            }
            set
            {
                if (value == _alertconfig.IsExecuteAlert)
                    return;
                _alertconfig.IsExecuteAlert = value;
                _parentPlateReader.SaveConfig();
                OnPropertyChanged("IsExecuteAlert");
            }
        }

        /// <summary>
        /// Файл исполняемого файла.
        /// </summary>
        public string ExecuteFile
        {
            get
            {
                return (_alertconfig.ExecuteFile);
            }
            set
            {
                if (value == _alertconfig.ExecuteFile)
                    return;
                _alertconfig.ExecuteFile = value;
                _parentPlateReader.SaveConfig();
                OnPropertyChanged("ExecuteFile");
            }
        }

        /// <summary>
        /// Конфигурация для оповещения.
        /// </summary>
        public AccessListTypeAlertConfig AlertConfig
        {
            get
            {
                return (_alertconfig);
            }
            set
            {
                if (value == _alertconfig)
                    return;
                // Replacing the config object does not save it, and it raises only the AlertConfig
                // notification, not those of the individual alert properties.
                _alertconfig = value;
                OnPropertyChanged("AlertConfig");
            }
        }

        public void CheckAlert(PlateItemVM platevm)
        {
            // Reads the flags and paths straight from the config object and passes the paths to
            // the overloads that take a file. The sound runs first, and each overload catches its
            // own errors, so a failed sound still lets the executable start.
            if(_alertconfig.IsSoundAlert)
            {
                PlaySoundFile(_alertconfig.SoundFile);
            }
            if(_alertconfig.IsExecuteAlert)
            {
                StartExecuteFile(_alertconfig.ExecuteFile);
            }
        }

        /// <summary>
        /// A null or empty path returns silently. Load reads the WAV synchronously, so a bad file
        /// fails here, while Play plays on a separate thread; any failure is logged and added to
        /// the journal as a warning.
        /// </summary>
        public void PlaySoundFile(string soundFile)
        {
            try
            {
                if(String.IsNullOrEmpty(soundFile))
                {
                    return;
                }
                SoundPlayer player = new SoundPlayer();
                player.SoundLocation = soundFile;
                player.Load();
                player.Play();
            }
            catch (Exception ex)
            {
                Log.Warn("Не удалось проиграть звук " + soundFile + ". " + ex.Message);
                JournalList.Warning("Не удалось проиграть звук " + soundFile + ". " + ex.Message, true);
            }
        }

        /// <summary>
        /// Starts the given file as a new process and does not wait for it to exit; an empty path
        /// is skipped, and a failure to start is logged and added to the journal as a warning.
        /// </summary>
        public void StartExecuteFile(string executeFile)
        {
            try
            {
                if (String.IsNullOrEmpty(executeFile))
                {
                    return;
                }
                Process proc = new Process();
                proc.StartInfo.FileName = executeFile;
                proc.Start();
            }
            catch (Exception ex)
            {
                Log.Warn("Не удалось выполнить файл " + executeFile + ". " + ex.Message);
                JournalList.Warning("Не удалось выполнить файл " + executeFile + ". " + ex.Message, true);
            }
        }

        /// <summary>
        /// Загружает тип с сервера.
        /// </summary>
        public void Load(IPR_AccessType acctype)
        {            
            // Keeps a reference to the passed object as the server state and builds the client
            // state with HelperFunc.CloneObj. New* edits then go to _clientAccessType while
            // TypeID, Name and Color keep the loaded values. The null-named notification refreshes
            // every binding, and then the parent list is checked. Calling Load again replaces both
            // sides, which drops any unapplied edits.
            _serverAccessType = acctype;
            _clientAccessType = (IPR_AccessType)HelperFunc.CloneObj(acctype);
            OnPropertyChanged(null);
            CheckParentListEqual();
        }

        /// <summary>
        /// Возвращает клиентский объект или, при пометке на удаление, объект только с идентификатором.
        /// </summary>
        public IPR_AccessType ToIPR()
        {
            // A row marked for removal yields a new IPR_AccessType carrying only the client Id,
            // even if its name or color were edited. Otherwise the client object itself is
            // returned, so later changes to it by the caller show up in this row.
            if (ToRemove)
                return (new IPR_AccessType() { Id = _clientAccessType.Id }); ;
            return (_clientAccessType);
        }

        /// <summary>
        /// Возвращает все к оригинальным значениям.
        /// </summary>
        public void CancelToCurrent()
        {
            // ToRemove is cleared and each New* property is set from its server value through its
            // setter, so each step raises notifications and calls the parent check, and the
            // NewName step also runs the refresh callback. The client object is then replaced by a
            // fresh clone of the server object, which resets fields not exposed as properties too,
            // and the null-named notification refreshes every binding.
            ToRemove = false;
            NewTypeID = TypeID;
            NewName = Name;
            NewColor = Color;
            _clientAccessType = (IPR_AccessType)HelperFunc.CloneObj(_serverAccessType);
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Делегат проверки списка для редактирования.
        /// </summary>
        protected void CheckParentListEqual()
        {
            // Without a parent, edits are tracked only through this row's own IsNotEqual.
            if (_parentPlateReader != null)
                _parentPlateReader.CheckPlateAccessTypeListEdited();
        }

        /// <summary>
        /// Очистка.
        /// </summary>
        public void Clean()
        {
            // Copies the server color into the client, then empties the ids and names on both
            // sides. In each chained assignment the server property is set first, and its value,
            // the empty string, is then given to the New* property. After this TypeID is empty, so
            // IsNotEqual reports true for the row.
            NewColor = Color;
            NewTypeID = TypeID = "";
            NewName = Name = "";
        }

        /// <summary>
        /// Установить тип доступного поста для выбранного элемента.
        /// </summary>
        /// <param name="platevm">Представление распознанного номера или номера в списках.</param>
        public void SetAccessListType(PlateItemVM platevm)
        {
            // Sends a single change through the parent with Numid fixed at -1, the plate text from
            // GetPlate(false, true) and this row's server TypeID; a null item is ignored.
            if (platevm == null)
                return;
            var listnumber = new List<IPR_AccessNumber>();
            var en = new IPR_AccessNumber();
            en.Numid = -1;
            en.Number = (string)platevm.GetPlate(false, true);
            en.Type_id = TypeID;
            listnumber.Add(en);
            _parentPlateReader.ChangeAccessList(listnumber);
        }

        /// <summary>
        /// Удалить.
        /// </summary>
        public ICommand SetToRemoveCommand
        {
            get
            {
                if (_setToRemoveCommand == null)
                    _setToRemoveCommand = new DelegateCommand(SetToRemove);
                return _setToRemoveCommand;
            }
        }

        /// <summary>
        /// Установить на удаление.
        /// </summary>
        public void SetToRemove()
        {
            // Only sets the mark; IsNotEqual and ToIPR pick it up on their next read.
            ToRemove = true;
        }

        /// <summary>
        /// Звуковое оповещение.
        /// </summary>
        public ICommand PlaySoundFileCommand
        {
            get
            {
                if (_playSoundFileCommand == null)
                    _playSoundFileCommand = new DelegateCommand(PlaySoundFile);
                return _playSoundFileCommand;
            }
        }

        /// <summary>
        /// The parameterless version used by PlaySoundFileCommand; it reads SoundFile from the
        /// config each time it runs and reports failures the same way as the overload that takes a
        /// path.
        /// </summary>
        public void PlaySoundFile()
        {
            try
            {
                if (String.IsNullOrEmpty(SoundFile))
                {
                    return;
                }
                SoundPlayer player = new SoundPlayer();
                player.SoundLocation = SoundFile;
                player.Load();
                player.Play();
            }
            catch (Exception ex)
            {
                Log.Warn("Не удалось проиграть звук " + SoundFile + ". " + ex.Message);
                JournalList.Warning("Не удалось проиграть звук " + SoundFile + ". " + ex.Message, true);
            }
        }

        /// <summary>
        /// Открыть диалог выбора файла звукового оповещения.
        /// </summary>
        public ICommand OpenSoundFileDialogCommand
        {
            get
            {
                if (_openSoundFileDialogCommand == null)
                    _openSoundFileDialogCommand = new DelegateCommand(OpenSoundFileDialog);
                return _openSoundFileDialogCommand;
            }
        }

        /// <summary>
        /// Shows a modal picker for WAV files; only a confirmed choice is stored, and through the
        /// SoundFile setter it is also saved by the parent.
        /// </summary>
        public void OpenSoundFileDialog()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // настройки диалога
            fileDialog.DefaultExt = ".wav";
            fileDialog.Filter = "WAV (.wav)|*.wav|Все файлы (*.*)|*.*";
            // открываем диалог
            bool? result = fileDialog.ShowDialog();
            if (result == true)
            {
                // получаем выбранный файл
                string filename = fileDialog.FileName;
                SoundFile = filename;
            }
        }

        /// <summary>
        /// Запуск исполняемого файла.
        /// </summary>
        public ICommand StartExecuteFileCommand
        {
            get
            {
                if (_startExecuteFileCommand == null)
                    _startExecuteFileCommand = new DelegateCommand(StartExecuteFile);
                return _startExecuteFileCommand;
            }
        }

        /// <summary>
        /// The parameterless version used by StartExecuteFileCommand; it reads ExecuteFile from the
        /// config each time and does not wait for the started process.
        /// </summary>
        public void StartExecuteFile()
        {
            try
            {
                if (String.IsNullOrEmpty(ExecuteFile))
                {
                    return;
                }
                Process proc = new Process();
                proc.StartInfo.FileName = ExecuteFile;
                proc.Start();
            }
            catch (Exception ex)
            {
                Log.Warn("Не удалось выполнить файл " + ExecuteFile + ". " + ex.Message);
                JournalList.Warning("Не удалось выполнить файл " + ExecuteFile + ". " + ex.Message, true);
            }
        }

        /// <summary>
        /// Открыть диалог исполняемого файла.
        /// </summary>
        public ICommand OpenExecuteFileDialogCommand
        {
            get
            {
                if (_openExecuteFileDialogCommand == null)
                    _openExecuteFileDialogCommand = new DelegateCommand(OpenExecuteFileDialog);
                return _openExecuteFileDialogCommand;
            }
        }

        /// <summary>
        /// Shows a modal picker for EXE files; only a confirmed choice is stored, and through the
        /// ExecuteFile setter it is also saved by the parent.
        /// </summary>
        public void OpenExecuteFileDialog()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // настройки диалога
            fileDialog.DefaultExt = ".exe";
            fileDialog.Filter = "EXE (.exe)|*.exe|Все файлы (*.*)|*.*";
            // открываем диалог
            bool? result = fileDialog.ShowDialog();
            if (result == true)
            {
                // получаем выбранный файл
                string filename = fileDialog.FileName;
                ExecuteFile = filename;
            }
        }
    }
}

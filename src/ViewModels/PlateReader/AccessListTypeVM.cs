/*
 * Exposes one access-list type, held as a TypeID and a Name, to the WPF views of a plate reader,
 * along with the alert settings stored in the AccessListTypeAlertConfig passed to the constructor.
 * The alert properties read and write that config object directly, and changing an alert flag also
 * asks the parent PlateReaderVM to save its configuration. CheckAlert plays the sound file and
 * then starts the executable, each only when its flag is on. Commands are created on first access
 * and then cached. They let the view pick files through dialogs, test either alert, or assign this
 * type to one or several plates through PlateReaderVM.ChangeAccessList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using Microsoft.Win32;
using System.Media;
using System.Diagnostics;
namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Представляет модель представления для типа в списках.
    /// </summary>
    public class AccessListTypeVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Конфигурация для оповещения.
        /// </summary>
        protected AccessListTypeAlertConfig _alertconfig;
        /// <summary>
        /// Родительский PlateReaderVM.
        /// </summary>
        protected PlateReaderVM _plateReader;

        /// <summary>
        /// Идентификатор типа.
        /// </summary>
        private string _typeID;

        /// <summary>
        /// Имя типа.
        /// </summary>
        private string _name;

        /// <summary>
        /// Each command field is filled on the first get of its property and reused afterwards, so
        /// every binding to the same property receives the same command instance.
        /// </summary>
        private DelegateCommand<PlateItemVM> _setAccessListTypeCommand;
        private DelegateCommand<IList<object>> _setAccessListTypesCommand;
        private DelegateCommand _openSoundFileDialogCommand;
        private DelegateCommand _playSoundFileCommand;
        private DelegateCommand _openExecuteFileDialogCommand;
        private DelegateCommand _startExecuteFileCommand;

        /// <summary>
        /// Представляет модель представления для типа в списках.
        /// </summary>
        /// <param name="type_id">Идентификатор типа в списках.</param>
        /// <param name="name">Имя типа в списках.</param>
        /// <param name="plateReader">Родительский PlateReaderVM.</param>
        /// <param name="alertconfig">Конфигурация для оповещения.</param>
        public AccessListTypeVM(string type_id, string name, PlateReaderVM plateReader, AccessListTypeAlertConfig alertconfig)
        {
            // Both checks are needed because the alert properties dereference _alertconfig and the
            // flag setters call PlateReader.SaveConfig; type_id and name are stored as given and
            // may be null.
            if (plateReader == null)
            {
                throw new System.ArgumentNullException("plateReader");
            }
            if (alertconfig == null)
            {
                throw new System.ArgumentNullException("alertconfig");
            }
            _plateReader = plateReader;
            _alertconfig = alertconfig;
            _typeID = type_id;
            _name = name;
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
        }

        /// <summary>
        /// Родительский PlateReaderVM.
        /// </summary>
        public PlateReaderVM PlateReader
        {
            get
            {
                return (_plateReader);
            }
        }

        /// <summary>
        /// Идентификатор типа в списках.
        /// </summary>
        public string TypeID
        {
            get
            {
                return (_typeID);
            }
            protected set
            {
                if (value == _typeID)
                    return;
                _typeID = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Имя типа в списках.
        /// </summary>
        public string Name
        {
            get
            {
                return (_name);
            }
            protected set
            {
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Отображать в окне.
        /// </summary>
        public bool IsShowWindowAlert
        {
            get
            {
                return (_alertconfig.IsShowWindowAlert);
            }
            // The value is written into the config object before SaveConfig so that the save
            // includes it, and the notification comes last; setting the current value returns
            // early and saves nothing.
            set
            {
                if (value == _alertconfig.IsShowWindowAlert)
                    return;
                _alertconfig.IsShowWindowAlert = value;
                PlateReader.SaveConfig();
                OnPropertyChanged("IsShowWindowAlert");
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
                _alertconfig.IsSoundAlert = value;
                PlateReader.SaveConfig();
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
            // Unlike the flag setters, this setter only stores the path in the config object and
            // makes no SaveConfig call.
            set
            {
                if (value == _alertconfig.SoundFile)
                    return;
                _alertconfig.SoundFile = value;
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
                PlateReader.SaveConfig();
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
            // Like SoundFile, the path goes into the config object without a SaveConfig call;
            // OpenExecuteFileDialog sets it through this property.
            set
            {
                if (value == _alertconfig.ExecuteFile)
                    return;
                _alertconfig.ExecuteFile = value;
                OnPropertyChanged("ExecuteFile");
            }
        }

        /// <summary>
        /// Проверка на оповещения для распознанных номеров.
        /// </summary>
        public void CheckAlert(PlateItemVM platevm)
        {
            // The sound is tried before the executable, and each helper catches and logs its own
            // failure, so a missing sound file does not stop the executable from starting; with
            // both flags off nothing happens.
            if (IsSoundAlert)
            {
                PlaySoundFile();
            }
            if (IsExecuteAlert)
            {
                StartExecuteFile();
            }
        }

        /// <summary>
        /// Установить тип доступного поста для выбранного элемента.
        /// </summary>
        public ICommand SetAccessListTypeCommand
        {
            get
            {
                if (_setAccessListTypeCommand == null)
                    _setAccessListTypeCommand = new DelegateCommand<PlateItemVM>(SetAccessListType);
                return _setAccessListTypeCommand;
            }
        }

        /// <summary>
        /// Установить тип доступного поста для выбранного элемента.
        /// </summary>
        /// <param name="platevm">Представление распознанного номера или номера в списках.</param>
        public void SetAccessListType(PlateItemVM platevm)
        {
            // A null item is ignored, so ChangeAccessList is not called at all.
            if (platevm == null)
                return;
            // Builds a one-element change list with Numid fixed at -1, Number set to the plate
            // text from GetPlate(false, true) cast to string, and Type_id set to this type's
            // TypeID.
            var listnumber = new List<IPR_AccessNumber>();
            var en = new IPR_AccessNumber();
            en.Numid = -1;
            en.Number = (string)platevm.GetPlate(false, true);
            en.Type_id = TypeID;
            listnumber.Add(en);
            PlateReader.ChangeAccessList(listnumber);
        }

        /// <summary>
        /// Установить тип доступного поста для нескольких выбранных элементов.
        /// </summary>
        public ICommand SetAccessListTypesCommand
        {
            get
            {
                if (_setAccessListTypesCommand == null)
                    _setAccessListTypesCommand = new DelegateCommand<IList<object>>(SetAccessListTypes);
                return _setAccessListTypesCommand;
            }
        }

        /// <summary>
        /// Установить тип доступного поста для нескольких выбранных элементов.
        /// </summary>
        /// <param name="listplatevm">Список представлений распознанного номера или номера в списках.</param>
        public void SetAccessListTypes(IList<object> listplatevm)
        {
            if (listplatevm == null)
                return;
            try
            {
                // Cast is lazy, so an element that is not a PlateItemVM throws
                // InvalidCastException inside the foreach and ChangeAccessList is never reached.
                // For example, with two plate items followed by a string, two entries are built,
                // the third throws, and nothing is sent.
                var collPlateVm = listplatevm.Cast<PlateItemVM>();
                var listnumber = new List<IPR_AccessNumber>();
                foreach (var platevm in collPlateVm)
                {
                    var en = new IPR_AccessNumber();
                    en.Numid = -1;
                    en.Number = (string)platevm.GetPlate(false, true);
                    en.Type_id = TypeID;
                    listnumber.Add(en);
                }
                // An empty input list still reaches ChangeAccessList, as an empty change list.
                PlateReader.ChangeAccessList(listnumber);
            }
            catch (System.Exception ex)
            {
                // Every exception, including one from ChangeAccessList, is logged with its message
                // and not rethrown, so the command never fails in the view.
                Log.Error(ex.Message);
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
        /// Shows a modal picker filtered to WAV files, with a second filter for all files. Only a
        /// true result, meaning the user confirmed a file, changes SoundFile; cancelling leaves the
        /// current path.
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
                // Assigning through the property raises the SoundFile notification, so the bound
                // view shows the new path.
                SoundFile = filename;
            }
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
        /// A null or empty path returns silently. Load reads the file synchronously, so a missing
        /// or invalid WAV fails at that point and is caught; Play then plays on a separate thread
        /// and returns at once.
        /// </summary>
        public void PlaySoundFile()
        {
            try
            {
                if (string.IsNullOrEmpty(SoundFile))
                {
                    return;
                }
                SoundPlayer player = new SoundPlayer();
                player.SoundLocation = SoundFile;
                player.Load();
                player.Play();
            }
            catch (System.Exception ex)
            {
                // A failure is written to the log and added to the journal list as a warning, with
                // the path and the exception message.
                Log.Warn("Не удалось проиграть звук " + SoundFile + ". " + ex.Message);
                JournalList.Warning("Не удалось проиграть звук " + SoundFile + ". " + ex.Message, true);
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
        /// Works like OpenSoundFileDialog, but filters for EXE files and stores the choice in
        /// ExecuteFile.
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
        /// Starts ExecuteFile as a new process without waiting for it to exit. An empty path is
        /// skipped, and a failure to start is caught and reported the same way as a sound failure.
        /// </summary>
        public void StartExecuteFile()
        {
            try
            {
                if (string.IsNullOrEmpty(ExecuteFile))
                {
                    return;
                }
                Process proc = new Process();
                proc.StartInfo.FileName = ExecuteFile;
                proc.Start();
            }
            catch (System.Exception ex)
            {
                Log.Warn("Не удалось выполнить файл " + ExecuteFile + ". " + ex.Message);
                JournalList.Warning("Не удалось выполнить файл " + ExecuteFile + ". " + ex.Message, true);
            }
        }
    }
}

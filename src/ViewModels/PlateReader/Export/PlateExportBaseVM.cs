/*
 * Holds the shared settings and controls for a plate-number export view model. A
 * PlateExportBaseConfig stores the options, and most bindable properties write through to it, call
 * the abstract SaveConfig and raise change notification. The constructor fills defaults with
 * InitConfigDefault and then applies LoadConfig, while derived classes supply storage and the
 * export itself through ExportPrivate, StopExportPrivate and Export. Start and Stop persist
 * IsStarted before starting or halting the export, and CheckExport re-runs Export for relevant
 * plate updates while started. The cameras to export are chosen under _camListLock, either from an
 * explicit list or from all cameras of MainVM.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader.Export
{
    /// <summary>
    /// Plain field bag with the export options; the view model's properties read and write these
    /// fields directly.
    /// </summary>
    public class PlateExportBaseConfig
    {
        /// <summary>
        /// Custom DateTime format string; AlternateDateTest previews it by formatting the current
        /// time.
        /// </summary>
        public string AlternateDateFormat = "yyyy-MM-dd HH:mm:ss";
        public string ExportPath;
        public string ExportFileName;
        public bool IsStarted;
        /// <summary>
        /// Store period kept as raw TimeSpan ticks; StorePeriod and StorePeriodDays convert to and
        /// from it.
        /// </summary>
        public Int64 StorePeriodTicks;
        public bool IsRusChars;
        public bool IsUpperCase;
        public string NameMainTable;
        public ERecFormat RecFormat;
        public bool IsLoadNotAuthentic;
        public bool IsAlternateDateFormat;
        public bool IsAddPicturePath;
        public bool IsPlateWithoutRegion;
    }
    public abstract class PlateExportBaseVM : ViewModelBaseNoDisposable
    {
        protected PlateExportBaseConfig _config;
        protected bool _isExportInProgress;
        protected string _alternateDateTest;
        //save list cam for export 
        protected volatile List<CameraPlateVM> _camPlateListForExport;

        #region constructor
        /// <summary>
        /// A null MainViewModel is logged and rejected with ArgumentNullException.
        /// InitConfigDefault runs before LoadConfig so loaded values override defaults; both are
        /// virtual calls made before any derived constructor body runs, so overrides must not rely
        /// on fields a derived constructor sets.
        /// </summary>
        public PlateExportBaseVM(MainViewModel mainVM)
        {
            if (mainVM == null)
            {
                Log.Error("Параметр mainVM == null");
                throw new ArgumentNullException("mainVM");
            }
            MainVM = mainVM;
            _config = new PlateExportBaseConfig();
            InitConfigDefault();
            LoadConfig();
        }
        #endregion
        #region properties

        public MainViewModel MainVM
        {
            get;
            private set;
        }

        /// <summary>
        /// Not part of the saved config; only derived classes can set it, and notification fires
        /// only on a real change.
        /// </summary>
        public bool IsExportInProgress
        {
            get { return _isExportInProgress; }
            protected set
            {
                if (_isExportInProgress == value)
                    return;
                _isExportInProgress = value;
                OnPropertyChanged("IsExportInProgress");
            }
        }
        /// <summary>
        /// Pattern for most config-backed properties below: ignore an unchanged value, write to
        /// _config, call SaveConfig, then notify, so each real change is saved at once.
        /// </summary>
        public string ExportPath
        {
            get { return _config.ExportPath; }
            set
            {
                if (_config.ExportPath == value)
                    return;
                _config.ExportPath = value;
                SaveConfig();
                OnPropertyChanged("ExportPath");
            }
        }

        public string ExportFileName
        {
            get { return _config.ExportFileName; }
            set
            {
                if (_config.ExportFileName == value)
                    return;
                _config.ExportFileName = value;
                SaveConfig();
                OnPropertyChanged("ExportFileName");
            }
        }

        public bool IsStarted
        {
            get { return _config.IsStarted; }
            set
            {
                if (_config.IsStarted == value)
                    return;
                _config.IsStarted = value;
                SaveConfig();
                OnPropertyChanged("IsStarted");
            }
        }

        public bool IsRusChars
        {
            get { return _config.IsRusChars; }
            set
            {
                if (_config.IsRusChars == value)
                    return;
                _config.IsRusChars = value;
                SaveConfig();
                OnPropertyChanged("IsRusChars");
            }
        }

        public bool IsUpperCase
        {
            get
            {
                return _config.IsUpperCase;
            }
            set
            {
                if (_config.IsUpperCase == value)
                    return;
                _config.IsUpperCase = value;
                SaveConfig();
                OnPropertyChanged("IsUpperCase");
            }
        }

        /// <summary>
        /// Setting writes the ticks and then assigns StorePeriodDays, which rewrites them as whole
        /// days; for example 1 day 12 hours ends up stored as 1 day, and SaveConfig runs for both
        /// steps.
        /// </summary>
        public TimeSpan StorePeriod
        {
            get
            {
                return new TimeSpan(_config.StorePeriodTicks);
            }
            set
            {
                if (_config.StorePeriodTicks == value.Ticks)
                    return;
                _config.StorePeriodTicks = value.Ticks;
                StorePeriodDays = value.Days;
                SaveConfig();
                OnPropertyChanged("StorePeriod");
            }
        }

        /// <summary>
        /// Has no unchanged-value check, so every assignment saves and raises notifications for
        /// both StorePeriod and StorePeriodDays; for example 30 stores the ticks of a 30-day
        /// TimeSpan.
        /// </summary>
        public int StorePeriodDays
        {
            get
            {
                return StorePeriod.Days;
            }
            set
            {
                _config.StorePeriodTicks = (new TimeSpan(value, 0, 0, 0, 0)).Ticks;
                SaveConfig();
                OnPropertyChanged("StorePeriod");
                OnPropertyChanged("StorePeriodDays");
            }
        }

        public string NameMainTable
        {
            get { return _config.NameMainTable; }
            set 
            {
                if (_config.NameMainTable == value)
                    return;
                _config.NameMainTable = value;
                SaveConfig();
                OnPropertyChanged("NameMainTable");
            }
        }

        /// <summary>
        /// Also notifies IsRecFormat0 and IsRecFormat1 because both are derived from this value.
        /// </summary>
        public ERecFormat RecFormat
        {
            get { return _config.RecFormat; }
            set 
            { 
                if (value == _config.RecFormat)
                    return;
                _config.RecFormat = value;
                SaveConfig();
                OnPropertyChanged("RecFormat");
                OnPropertyChanged("IsRecFormat0");
                OnPropertyChanged("IsRecFormat1");
            }
        }

        /// <summary>
        /// Radio-button style flag: assigning true selects IPAutomoyka, assigning false does
        /// nothing, so selecting the other format is the only way to clear it.
        /// </summary>
        public bool IsRecFormat0
        {
            get { return RecFormat == ERecFormat.IPAutomoyka; }

            set 
            {
                if (value)
                    RecFormat = ERecFormat.IPAutomoyka;
            }
        }

        public bool IsRecFormat1
        {
            get { return RecFormat == ERecFormat.Helix; }

            set
            {
                if (value)
                    RecFormat = ERecFormat.Helix;
            }
        }

        public bool IsLoadNotAuthentic
        {
            get 
            {
                return _config.IsLoadNotAuthentic;
            }
            set
            {
                if (value == _config.IsLoadNotAuthentic)
                    return;
                _config.IsLoadNotAuthentic = value;
                SaveConfig();
                OnPropertyChanged("IsLoadNotAuthentic");
            }
        }

        public bool IsAlternateDateFormat
        {
            get
            {
                return _config.IsAlternateDateFormat;
            }
            set
            {
                if (value == _config.IsAlternateDateFormat)
                    return;
                _config.IsAlternateDateFormat = value;
                SaveConfig();
                OnPropertyChanged("IsAlternateDateFormat");
            }
        }

        /// <summary>
        /// After saving, refreshes AlternateDateTest so the preview matches the new format.
        /// </summary>
        public string AlternateDateFormat
        {
            get { return _config.AlternateDateFormat; }
            set
            {
                if (_config.AlternateDateFormat == value)
                    return;
                _config.AlternateDateFormat = value;
                SaveConfig();
                OnPropertyChanged("AlternateDateFormat");
                SetAlternateDateTest(AlternateDateFormat);
            }
        }

        /// <summary>
        /// Formats the current local time with the given pattern; an invalid pattern makes ToString
        /// throw a FormatException, which is caught and shown as the text error format instead of
        /// propagating.
        /// </summary>
        protected void SetAlternateDateTest(string newformat)
        {
            try
            {
                AlternateDateTest = DateTime.Now.ToString(newformat);
            }
            catch (Exception)
            {
                AlternateDateTest = "error format";
            }
        }

        /// <summary>
        /// Preview text only; not stored in _config and not saved.
        /// </summary>
        public string AlternateDateTest
        {
            get { return _alternateDateTest; }
            set
            {
                if (_alternateDateTest == value)
                    return;
                _alternateDateTest = value;
                OnPropertyChanged("AlternateDateTest");
            }
        }

        public bool IsAddPicturePath
        {
            get
            {
                return _config.IsAddPicturePath;
            }
            set
            {
                if (value == _config.IsAddPicturePath)
                    return;
                _config.IsAddPicturePath = value;
                SaveConfig();
                OnPropertyChanged("IsAddPicturePath");
            }
        }

        public bool IsPlateWithoutRegion
        {
            get
            {
                return _config.IsPlateWithoutRegion;
            }
            set
            {
                if (value == _config.IsPlateWithoutRegion)
                    return;
                _config.IsPlateWithoutRegion = value;
                SaveConfig();
                OnPropertyChanged("IsPlateWithoutRegion");
            }
        }

        /// <summary>
        /// Needed after _config fields change without going through the setters, for example on
        /// loading, because only the setters raise notifications; it also recomputes the date
        /// preview.
        /// </summary>
        protected virtual void UpdateConfigProperty()
        {
            OnPropertyChanged("ExportPath");
            OnPropertyChanged("ExportFileName");
            OnPropertyChanged("IsStarted");
            OnPropertyChanged("IsRusChars");
            OnPropertyChanged("StorePeriod");
            OnPropertyChanged("StorePeriodDays");
            OnPropertyChanged("NameMainTable");
            OnPropertyChanged("RecFormat");
            OnPropertyChanged("IsRecFormat0");
            OnPropertyChanged("IsRecFormat1");
            OnPropertyChanged("IsLoadNotAuthentic");
            OnPropertyChanged("IsAlternateDateFormat");
            OnPropertyChanged("AlternateDateFormat");
            SetAlternateDateTest(AlternateDateFormat);
            OnPropertyChanged("IsAddPicturePath");
            OnPropertyChanged("IsPlateWithoutRegion");
        }
        #endregion

        protected abstract void InitConfigDefault();
        public abstract void SaveConfig();
        public abstract void LoadConfig();
        public abstract void AddOnlinePlate(PlateItemVM pltvm);
        /// <summary>
        /// Получение списка включенных камер для экспорта
        /// </summary>
        protected List<CameraPlateVM> GetCamListForExport()
        {
            // Returns a new list on each call, filtered to cameras whose Device.IsAlive is true;
            // holding _camListLock keeps SetCamList and RemoveLoadedCam from swapping or editing
            // the source while it is filtered.
            lock (_camListLock)
            {
                if (_camPlateListForExport != null)
                {
                    return _camPlateListForExport.Where(cam => (cam.Device.IsAlive)).ToList();
                }
                return MainVM.CombinedCameraPlateList.Where(cam => (cam.Device.IsAlive)).ToList();
            }
        }
        /// <summary>
        /// Guards _camPlateListForExport; created by its field initializer, so it exists before the
        /// constructor body runs.
        /// </summary>
        protected object _camListLock = new object();
        /// <summary>
        /// Задать список камер
        /// </summary>
        public virtual void SetCamList(List<CameraPlateVM> camlist)
        {
            // Keeps the caller's list object itself, not a copy, so later RemoveLoadedCam calls
            // edit that same list; passing null returns to exporting from all of MainVM's cameras.
            lock (_camListLock)
            {
                _camPlateListForExport = camlist;
            }
        }
        /// <summary>
        /// Удаление камер из списка выгрузки номеров
        /// </summary>
        public virtual void RemoveLoadedCam(List<CameraPlateVM> remcamlist)
        {
            // Does nothing while no explicit list is set, so cameras cannot be removed from the
            // MainVM fallback; List.Remove drops the first matching entry and skips cameras not in
            // the list.
            lock (_camListLock)
            {
                if (_camPlateListForExport == null)
                    return;
                foreach (var cam in remcamlist)
                {
                    _camPlateListForExport.Remove(cam);
                }
            }
        }

        /// <summary>
        /// Export runs only if the Thrift update marks the plate as edited (isEdited set and true)
        /// or carries a time, authenticity or direction field, and only while IsStarted is true.
        /// </summary>
        public virtual void CheckExport(PlateItemVM pltvm, IPRecordTypes.IPR_PlateItem iprplt)
        {
            if (iprplt == null)
                return;
            if (!
                (
                (iprplt.__isset.isEdited && iprplt.IsEdited)
                ||
                (iprplt.__isset.time || iprplt.__isset.isAuthentic || iprplt.__isset.direction)
                )
               )
                return;
            if (IsStarted)
                Export();
        }
        
        //export methods
        protected abstract void ExportPrivate();
        protected abstract void StopExportPrivate();
        public abstract void Export();

        #region button controls

        private DelegateCommand _startCommand;

        /// <summary>
        /// Creates the command on first read and reuses it afterwards.
        /// </summary>
        public System.Windows.Input.ICommand StartCommand
        {
            get
            {
                if (_startCommand == null)
                    _startCommand = new DelegateCommand(Start);
                return _startCommand;
            }
        }

        /// <summary>
        /// Persists IsStarted = true through its setter before exporting, so CheckExport keeps
        /// triggering exports afterwards.
        /// </summary>
        public virtual void Start()
        {
            IsStarted = true;
            Export();
        }

        private DelegateCommand _stopCommand;

        public System.Windows.Input.ICommand StopCommand
        {
            get
            {
                if (_stopCommand == null)
                    _stopCommand = new DelegateCommand(Stop);
                return _stopCommand;
            }
        }

        /// <summary>
        /// Clears and saves IsStarted first, which stops CheckExport from calling Export, then asks
        /// the derived class to halt the running export.
        /// </summary>
        public virtual void Stop()
        {
            IsStarted = false;
            StopExportPrivate();
        }

        #endregion
    }
}

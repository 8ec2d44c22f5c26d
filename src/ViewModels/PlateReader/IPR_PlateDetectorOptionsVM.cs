/*
 * Edits plate detector options by pairing each stored value with a separate "New" value and
 * keeping a per-field edited flag that both setters recompute. Stored values live in the wrapped
 * IPR_PlateDetectorOptions and new ones in private fields, while the photo path and the
 * per-country format ranges are delegated to IPR_DiskPathVM and RangeElementsVM, whose
 * EqualChanged events are forwarded as IsNotEqual changes. ToIPR builds a fresh options object
 * holding only fields that differ, and CancelToCurrent copies stored values back into the New
 * ones. RangeElementsVM builds one row per country from a fixed table and turns the enabled
 * formats back into Thrift range elements.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.Other;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Mode and NewMode are bit masks of the detect-mode constants; Algoritm and NewAlgoritm map
    /// two specific combinations of them to enum values.
    /// </summary>
    public class IPR_PlateDetectorOptionsVM : ViewModelBaseNoDisposable
    {
        #region Поля

        /// <summary>
        /// Single-bit values 1, 2, 4 and 8, so modes combine with bitwise OR inside Mode and
        /// NewMode.
        /// </summary>
        const int ANPR_DETECTMODE1 = 1;		//верхняя скорость (файлы, трасса)
        const int ANPR_DETECTMODE2 = 2;		//высокая скорость (УИК, трасса)
        const int ANPR_DETECTMODE3 = 4;		//средняя скорость (КПП)
        const int ANPR_DETECTMODE4 = 8;	    //низкая скорость (парковка)

        /// <summary>
        /// Опции детектора номера
        /// </summary>
        protected IPR_PlateDetectorOptions _options;

        /// <summary>
        /// Был ли изменен режим бработы детектора номера
        /// </summary>
        protected bool _isModeEdited;    

        /// <summary>
        /// Новый режим работы детектора номера
        /// </summary>
        protected int _newMode;

        /// <summary>
        /// Был ли изменен флаг, сохранять ли распознанные номера в случае неуспешной аутентификации
        /// </summary>
        protected bool _isIsSaveNotautenticPictureEdited;

        /// <summary>
        /// Новый флаг, сохранять ли распознанные номера в случае неуспешной аутентификации
        /// </summary>
        protected bool _newIsSaveNotautenticPicture;

        #endregion


        /// <summary>
        /// Throws on null options or server. Server is assigned before Load because Load hands it
        /// to the new IPR_DiskPathVM.
        /// </summary>
        public IPR_PlateDetectorOptionsVM(IPR_PlateDetectorOptions options, ServerClientVM server)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            if (server == null)
                throw new ArgumentNullException("server");

            // The options object is kept by reference; later Load calls write stored values into
            // it.
            _options = options;
            Server = server;

            // Here Load reads the same object it wraps, so the stored-value setters see equal
            // values and return early, and only the New values and child view models get filled.
            Load(options);
        }

        /// <summary>
        /// Server
        /// </summary>
        public ServerClientVM Server { get; protected set; }

        #region Режимы работы детектора номера

        public bool IsANPR_DETECTMODE1
        {
            // True when this bit is set in NewMode, regardless of other bits. Example: NewMode 6
            // has bits 2 and 4, so modes 2 and 3 read true and modes 1 and 4 false.
            get { return (this.NewMode & ANPR_DETECTMODE1) == ANPR_DETECTMODE1; }
            set
            {
                // Sets or clears the bit according to value.
                if (value)
                    this.NewMode |= ANPR_DETECTMODE1;
                else
                    this.NewMode &= ~ANPR_DETECTMODE1;
                OnPropertyChanged("IsANPR_DETECTMODE1");
            }
        }

        public bool IsANPR_DETECTMODE2
        {
            get { return (this.NewMode & ANPR_DETECTMODE2) == ANPR_DETECTMODE2; }
            set
            {
                // Goes through NewMode, whose setter raises all four flags, NewAlgoritm and
                // IsNotEqual. Example: NewMode 6 with this box cleared gives 6 & ~2 = 4.
                if (value)
                    this.NewMode |= ANPR_DETECTMODE2;
                else
                    this.NewMode &= ~ANPR_DETECTMODE2;
                OnPropertyChanged("IsANPR_DETECTMODE2");
            }
        }

        public bool IsANPR_DETECTMODE3
        {
            get { return (this.NewMode & ANPR_DETECTMODE3) == ANPR_DETECTMODE3; }
            set
            {
                // Setting or clearing bit 4 here also changes which algorithm NewAlgoritm reports.
                if (value)
                    this.NewMode |= ANPR_DETECTMODE3;
                else
                    this.NewMode &= ~ANPR_DETECTMODE3;
                OnPropertyChanged("IsANPR_DETECTMODE3");
            }
        }

        public bool IsANPR_DETECTMODE4
        {
            get { return (this.NewMode & ANPR_DETECTMODE4) == ANPR_DETECTMODE4; }
            set
            {
                // Bit 8 turns mask 6 into 14, the PLT_ALG_234 combination.
                if (value)
                    this.NewMode |= ANPR_DETECTMODE4;
                else
                    this.NewMode &= ~ANPR_DETECTMODE4;
                OnPropertyChanged("IsANPR_DETECTMODE4");
            }
        }

        #endregion

        /// <summary>
        /// Есть ли изменения в моделе
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                bool check = false;

                // Combines the four scalar edited flags with the children's own comparisons.
                check = (_isModeEdited || _isIsSaveNotautenticPictureEdited || _isUseDefaultAccessTypeEdited || _defaultAccessTypeIDEdited);

                // Children stay null when Load never saw their fields, so they are skipped then.
                if (this.PictureDiskPath != null)
                    check |= this.PictureDiskPath.IsNotEqual;

                if (this.RangeElements != null)
                    check |= this.RangeElements.IsNotEqual;

                return check;
            }
        }

        /// <summary>
        /// Алгоритм детектора номера
        /// </summary>
        public int Mode
        {
            get
            {
                return this._options.Mode;
            }
            set
            {
                if (value == this._options.Mode)
                    return;

                this._options.Mode = value;

                // Algoritm is derived from Mode, so it is raised whenever Mode changes.
                OnPropertyChanged("Algoritm");

                // Recomputed in both Mode and NewMode, so the flag returns to false when either
                // side is brought back to match the other.
                this._isModeEdited = !(this.Mode == this.NewMode);

                OnPropertyChanged("Mode");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый алгоритм детектора номера
        /// </summary>
        public int NewMode
        {
            get
            {
                return this._newMode;
            }
            set
            {
                if (this._newMode == value)
                    return;

                this._newMode = value;

                // NewAlgoritm is derived from NewMode and must be refreshed with it.
                OnPropertyChanged("NewAlgoritm");

                this._isModeEdited = !(this.Mode == this.NewMode);

                OnPropertyChanged("NewMode");

                // One mask change can flip several checkboxes, so all four derived flags are
                // raised.
                OnPropertyChanged("IsANPR_DETECTMODE1");
                OnPropertyChanged("IsANPR_DETECTMODE2");
                OnPropertyChanged("IsANPR_DETECTMODE3");
                OnPropertyChanged("IsANPR_DETECTMODE4");

                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Флаг, сохранять ли распознанные номера в случае неуспешной аутентификации
        /// </summary>
        public bool IsSaveNotautenticPicture
        {
            get
            {
                return this._options.IsSaveNotautenticPicture;
            }
            set
            {
                if (value == this._options.IsSaveNotautenticPicture)
                    return;

                this._options.IsSaveNotautenticPicture = value;

                // Same two-sided recomputation as for Mode, using the stored flag and the New
                // flag.
                this._isIsSaveNotautenticPictureEdited = !(this.IsSaveNotautenticPicture == this.NewIsSaveNotautenticPicture);

                OnPropertyChanged("IsSaveNotautenticPicture");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый флаг, сохранять ли распознанные номера в случае неуспешной аутентификации
        /// </summary>
        public bool NewIsSaveNotautenticPicture
        {
            get
            {
                return this._newIsSaveNotautenticPicture;
            }
            set
            {
                if (this._newIsSaveNotautenticPicture == value)
                    return;

                this._newIsSaveNotautenticPicture = value;

                this._isIsSaveNotautenticPictureEdited = !(this.IsSaveNotautenticPicture == this.NewIsSaveNotautenticPicture);

                OnPropertyChanged("NewIsSaveNotautenticPicture");
                OnPropertyChanged("IsNotEqual");
            }
        }


        /// <summary>
        /// Алгоритм детектора номера
        /// </summary>
        public PlateDetectorAlgoritm Algoritm
        {
            get
            {
                // Only two masks are recognised: 2 + 4 = 6 maps to PLT_ALG_23 and 2 + 4 + 8 = 14
                // to PLT_ALG_234; any other mask, for example 7 or 1, yields the enum's zero
                // value.
                if (this.Mode == ANPR_DETECTMODE2 + ANPR_DETECTMODE3)
                {
                    return PlateDetectorAlgoritm.PLT_ALG_23;
                }

                if (this.Mode == ANPR_DETECTMODE2 + ANPR_DETECTMODE3 + ANPR_DETECTMODE4)
                {
                    return PlateDetectorAlgoritm.PLT_ALG_234;
                }

                return 0;
            }
            set
            {
                // Any enum value other than the two recognised ones leaves Mode unchanged,
                // although Algoritm and IsNotEqual are still raised.
                if (value == PlateDetectorAlgoritm.PLT_ALG_23)
                {
                    this.Mode = (ANPR_DETECTMODE2 + ANPR_DETECTMODE3);
                }
                else
                {
                    if (value == PlateDetectorAlgoritm.PLT_ALG_234)
                    {
                        this.Mode = (ANPR_DETECTMODE2 + ANPR_DETECTMODE3 + ANPR_DETECTMODE4);
                    }
                }

                OnPropertyChanged("Algoritm");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый алгоритм детектора номера
        /// </summary>
        public PlateDetectorAlgoritm NewAlgoritm
        {
            get
            {
                // Same mapping as Algoritm, applied to NewMode.
                if (this.NewMode == ANPR_DETECTMODE2 + ANPR_DETECTMODE3)
                {
                    return PlateDetectorAlgoritm.PLT_ALG_23;
                }

                if (this.NewMode == ANPR_DETECTMODE2 + ANPR_DETECTMODE3 + ANPR_DETECTMODE4)
                {
                    return PlateDetectorAlgoritm.PLT_ALG_234;
                }

                return 0;
            }
            set
            {
                // Writing through NewMode refreshes the checkboxes and the edited flag as a side
                // effect.
                if (value == PlateDetectorAlgoritm.PLT_ALG_23)
                {
                    this.NewMode = (ANPR_DETECTMODE2 + ANPR_DETECTMODE3);
                }
                else
                {
                    if (value == PlateDetectorAlgoritm.PLT_ALG_234)
                    {
                        this.NewMode = (ANPR_DETECTMODE2 + ANPR_DETECTMODE3 + ANPR_DETECTMODE4);
                    }
                }

                OnPropertyChanged("NewAlgoritm");
                OnPropertyChanged("IsNotEqual");
            }

        }

        /// <summary>
        /// Массив обнаруживаемых по формам номеров
        /// </summary>
        public RangeElementsVM RangeElements
        {
            get
            {
                return _rangeElements;
            }
            set
            {
                // The setter does not touch EqualChanged subscriptions; Load unsubscribes the old
                // child and subscribes the new one.
                if (value == _rangeElements)
                    return;

                _rangeElements = value;

                OnPropertyChanged("RangeElements");
                OnPropertyChanged("IsNotEqual");
            }
        }
        private RangeElementsVM _rangeElements;

        /// <summary>
        /// «Следит» за фотографиями
        /// </summary>
        public Other.IPR_DiskPathVM PictureDiskPath
        {
            get { return _pictureDiskPath; }
            set 
            {
                // Same as RangeElements: subscription handling is left to Load.
                if (value == _pictureDiskPath)
                    return;

                _pictureDiskPath = value;

                OnPropertyChanged("PictureDiskPath");
                OnPropertyChanged("IsNotEqual");
            }
        }
        private IPR_DiskPathVM _pictureDiskPath;

        #region Использовать ли тип доступа по умолчанию, если время доступа занимает несколько записей в таблице доступ

        /// <summary>
        /// Флаг, использовать ли тип доступа по умолчанию, если время доступа занимает несколько записей в таблице доступ
        /// </summary>
        public bool IsUseDefaultAccessType
        {
            get { return _options.IsUseDefaultAccessType; }
            set
            {
                if (value == _options.IsUseDefaultAccessType)
                    return;

                _options.IsUseDefaultAccessType = value;

                // Edited when the stored flag differs from NewIsUseDefaultAccessType; both setters
                // recompute it.
                this._isUseDefaultAccessTypeEdited = !(this.NewIsUseDefaultAccessType == this.IsUseDefaultAccessType);

                OnPropertyChanged("IsUseDefaultAccessType");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Был ли изменен флаг, использовать ли тип доступа по умолчанию, если время доступа занимает несколько записей в таблице доступ
        /// </summary>
        private bool _isUseDefaultAccessTypeEdited;

        /// <summary>
        /// Новый флаг, использовать ли тип доступа по умолчанию, если время доступа занимает несколько записей в таблице доступ
        /// </summary>
        public bool NewIsUseDefaultAccessType
        {
            // Backing field for the edited value; the stored one lives in the wrapped options.
            get { return _isUseDefaultAccessType; }
            set
            {
                if (value == _isUseDefaultAccessType)
                    return;

                _isUseDefaultAccessType = value;

                this._isUseDefaultAccessTypeEdited = !(this.NewIsUseDefaultAccessType == this.IsUseDefaultAccessType);

                OnPropertyChanged("NewIsUseDefaultAccessType");
                OnPropertyChanged("IsNotEqual");
            }
        }
        private bool _isUseDefaultAccessType;

        /// <summary>
        /// ID Типа доступа по умолчанию
        /// </summary>
        public string DefaultAccessTypeID
        {
            get
            {
                return _options.DefaultAccessTypeID;
            }
            set
            {
                if (value == _options.DefaultAccessTypeID)
                    return;

                _options.DefaultAccessTypeID = value;

                // String comparison by value, so null and an empty ID count as different.
                this._defaultAccessTypeIDEdited = (this.NewDefaultAccesTypeID != this.DefaultAccessTypeID);

                OnPropertyChanged("DefaultAccessTypeID");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Был ли изменен ID Типа доступа по умолчанию
        /// </summary>
        private bool _defaultAccessTypeIDEdited;

        /// <summary>
        /// Новый ID Типа доступа по умолчанию
        /// </summary>
        public string NewDefaultAccesTypeID
        {
            get
            {
                return _defaultAccesTypeID;
            }
            set
            {
                if (value == _defaultAccesTypeID)
                    return;

                _defaultAccesTypeID = value;

                // Recomputed here as well, so resetting either side to match clears the flag.
                this._defaultAccessTypeIDEdited = (this.NewDefaultAccesTypeID != this.DefaultAccessTypeID);

                OnPropertyChanged("NewDefaultAccesTypeID");
                OnPropertyChanged("IsNotEqual");
            }
        }
        private string _defaultAccesTypeID;

        #endregion

        /// <summary>
        /// Загружает опции детектора номера
        /// </summary>
        /// <param name="options"></param>
        public void Load(IPR_PlateDetectorOptions options)
        {
            //настройки пути
            if (options.__isset.picturePath)
            {
                // Detaches the handler from the previous child so a replaced path view model no
                // longer raises IsNotEqual here.
                if (PictureDiskPath != null)
                    PictureDiskPath.EqualChanged -= OnEqualChange;

                // Built from the incoming picture path and the Server set in the constructor.
                PictureDiskPath = new Other.IPR_DiskPathVM(options.PicturePath, this.Server);
                PictureDiskPath.EqualChanged += OnEqualChange;
            }

            if (options.__isset.mode)
            {
                // Chained assignment sets NewMode first and then Mode to the same value, so after
                // Load both are equal and _isModeEdited is false.
                Mode = NewMode = options.Mode;
            }

            if (options.__isset.isSaveNotautenticPicture)
            {
                // Same pattern: the New value is set first, then the stored one, so the edited
                // flag ends false.
                IsSaveNotautenticPicture = NewIsSaveNotautenticPicture = options.IsSaveNotautenticPicture;
            }
            
            if (options.__isset.isUseDefaultAccessType)
            {
                // Leaves the stored and new default-type flags equal, clearing the edited flag.
                IsUseDefaultAccessType = NewIsUseDefaultAccessType = options.IsUseDefaultAccessType;
            }

            if (options.__isset.defaultAccessTypeID)
            {
                // Leaves both IDs equal, so the edited flag ends false.
                DefaultAccessTypeID = NewDefaultAccesTypeID = options.DefaultAccessTypeID;
            }

            // If rangeElements or picturePath is not set in the first Load, that child stays null.
            // ToIPR, IsNotEqual and CancelToCurrent check for null.
            if (options.__isset.rangeElements)
            {
                // Same replace-and-resubscribe sequence as for the picture path.
                if (RangeElements != null)
                    RangeElements.EqualChanged -= OnEqualChange;

                RangeElements = new RangeElementsVM(options.__isset.rangeElements ? options.RangeElements : new List<IPR_RangeElement>());
                RangeElements.EqualChanged += OnEqualChange;
            }
        }

        /// <summary>
        /// Shared handler for both children; it ignores sender and args, and RangeElementsVM passes
        /// null args.
        /// </summary>
        private void OnEqualChange(object sender, EventArgs e)
        {
            OnPropertyChanged("IsNotEqual");
        }

        /// <summary>
        /// Возвращает структуру опций, приемлемую для thrift
        /// </summary>
        public IPR_PlateDetectorOptions ToIPR()
        {
            // Starts empty, and fields not assigned below keep their Thrift isset flags off, so
            // the result carries only the fields that differ.
            IPR_PlateDetectorOptions options = new IPR_PlateDetectorOptions();

            // When any country row differs, the full list built from all enabled formats is sent,
            // not just the changed rows.
            if(RangeElements != null && RangeElements.IsNotEqual)
                options.RangeElements = RangeElements.ToIPR();

            // Mode is sent only when it differs; the new mask replaces the whole value, not single
            // bits.
            if (this.Mode != this.NewMode)
            {
                options.Mode = NewMode;
            }

            // Sent only when the New flag differs from the stored one.
            if(this.IsSaveNotautenticPicture != this.NewIsSaveNotautenticPicture)
            {
                options.IsSaveNotautenticPicture = this.NewIsSaveNotautenticPicture;
            }


            // Sent only when the New flag differs from the stored one.
            if (IsUseDefaultAccessType != NewIsUseDefaultAccessType)
                options.IsUseDefaultAccessType = NewIsUseDefaultAccessType;

            // Sent only on a value difference, so setting the same ID again sends nothing.
            if (DefaultAccessTypeID != NewDefaultAccesTypeID)
                options.DefaultAccessTypeID = NewDefaultAccesTypeID;


            // The path goes through the child's own ToIPR only when the child reports a change.
            if (PictureDiskPath != null && PictureDiskPath.IsNotEqual)
                options.PicturePath = PictureDiskPath.ToIPR();

            return options;
        }

        /// <summary>
        /// Command
        /// </summary>
        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);

                return _cancelToCurrentCommand;
            }
        }
        private DelegateCommand _cancelToCurrentCommand;

        /// <summary>
        /// Отмена изменения
        /// </summary>
        public void CancelToCurrent()
        {
            // Each country row resets itself, and RangeElementsVM then raises EqualChanged, which
            // refreshes IsNotEqual here.
            if (RangeElements != null)
                RangeElements.CancelToCurrent();

            // Going through the New setters recomputes each edited flag and raises the dependent
            // properties.
            this.NewMode = this.Mode;
            this.NewIsSaveNotautenticPicture = this.IsSaveNotautenticPicture;

            this.NewIsUseDefaultAccessType = this.IsUseDefaultAccessType;

            this.NewDefaultAccesTypeID = this.DefaultAccessTypeID;

            if(PictureDiskPath!=null)
                PictureDiskPath.CancelToCurrent();

            // Raised once more so the view re-reads the combined state after all resets.
            OnPropertyChanged("IsNotEqual");
        }
    }

    /// <summary>
    /// Holds one IPR_RangeElementVM per entry of the country table and aggregates their edited
    /// state; EqualChanged lets the options view model react without watching every row.
    /// </summary>
    public class RangeElementsVM : ViewModelBaseNoDisposable
    {
        #region Поля
        /// <summary>
        /// Массив с флагами
        /// </summary>
        private List<IPR_RangeElementVM> _rangeElements;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="rangeElements">Обнаруживаемые форматы номеров</param>
        public RangeElementsVM(List<IPR_RangeElement> rangeElements)
        {
            // A null list throws, while an empty list is accepted and gives rows with no matching
            // element.
            if (rangeElements == null)
            {
                throw new ArgumentNullException("rangeElements");
            }

            Load(rangeElements);
        }


        #region Предупреждать об ошибках при распознавании номера в формате модели

        /// <summary>
        /// Массив с флагами
        /// </summary>
        public IEnumerable<IPR_RangeElementVM> RangeElements
        {
            get
            {
                return _rangeElements;
            }
        }

        #endregion



        #region Модель информации для стран

        /// <summary>
        /// Модель информации для стран
        /// </summary>
        static private readonly List<PlateCountryInfo> PlateCountryInfos = new List<PlateCountryInfo>()
                                                                               {
                                                                                   new PlateCountryInfo()
                                                                                       {
                                                                                           CountryName = "Россия",
                                                                                           FlagImagePath = @"/IPVideoRecord;component/Images/rusflag30x17.png",
                                                                                           Formats = 
                                                                                               new List
                                                                                                   <IPR_PlateFromats>()
                                                                                                   {
                                                                                                       IPR_PlateFromats.PLF_RUSSIA,
                                                                                                       IPR_PlateFromats.PLF_RUSSIA_OLD,
                                                                                                       IPR_PlateFromats.PLF_NIER,
                                                                                                       IPR_PlateFromats.PLF_NIER_OLD,
                                                                                                       IPR_PlateFromats.PLF_RUSSIA_TRAILER
                                                                                                   }
                                                                                       },

                                                                                   new PlateCountryInfo()
                                                                                       {
                                                                                           CountryName = "Казахстан",
                                                                                           FlagImagePath = 
                                                                                               @"/IPVideoRecord;component/Images/kazflag30x17square.png",

                                                                                           Formats = 
                                                                                               new List
                                                                                                   <IPR_PlateFromats>()
                                                                                                   {
                                                                                                       IPR_PlateFromats
                                                                                                           .PLF_KAZAHSTAN,
                                                                                                       IPR_PlateFromats
                                                                                                           .PLF_KAZAHSTAN_NEW,
                                                                                                       IPR_PlateFromats
                                                                                                           .PLF_KAZAHSTAN_NEW_2,
                                                                                                       IPR_PlateFromats
                                                                                                           .PLF_KAZAHSTAN_NEW_3
                                                                                                   }
                                                                                       }
                                                                               };
        #endregion

        // Загружает настройки
        public void Load(List<IPR_RangeElement> rangeElements)
        {
            // Rebuilt on each Load; the rows always come from the country table, not from the
            // input list.
            _rangeElements = new List<IPR_RangeElementVM>();

            // One row per country entry, in table order, whether or not the input mentions that
            // country; this table has two, Russia and Kazakhstan.
            foreach (var countryInfo in PlateCountryInfos)
            {
                IPR_RangeElement rangeElement = null;

                foreach (var rangeElement2 in rangeElements)
                {
                    // Matches by the first format only: an element whose first format is
                    // PLF_KAZAHSTAN_NEW goes to the Kazakhstan row. Elements without formats are
                    // skipped, the first match wins so later elements for the same country are
                    // ignored, and elements matching no country are dropped.
                    if (rangeElement2.Formats.Count>0 &&  countryInfo.Formats.Contains(rangeElement2.Formats[0]))
                    {
                        rangeElement = rangeElement2;
                        break;
                    }
                }

                // rangeElement is still null when no input element matched, and the row view model
                // receives that null.
                IPR_RangeElementVM countryRangeElementVM = new IPR_RangeElementVM(rangeElement, countryInfo);
                // Each row's change is forwarded so IsNotEqual and EqualChanged fire at the list
                // level.
                countryRangeElementVM.EqualChanged += OnEqualChanged;
                _rangeElements.Add(countryRangeElementVM);
            }
        }

        private void OnEqualChanged(object sender, EventArgs args)
        {
            IsNotEqualRefresh();
        }

        /// <summary>
        /// Возвращает структуру опций, приемлемую для thrift
        /// </summary>
        public List<IPR_RangeElement> ToIPR()
        {
            List<IPR_RangeElement> options = new List<IPR_RangeElement>();

            // Example: Russia with PLF_RUSSIA and PLF_NIER enabled and Kazakhstan with nothing
            // enabled gives one element holding those two formats and the Russia row's
            // NewProbability.
            foreach (IPR_RangeElementVM rangeElementVM in RangeElements)
            {
                List<IPR_PlateFromats> formats = new List<IPR_PlateFromats>();

                foreach (IPR_PlateFromatsVM plateFromat in rangeElementVM.PlateFormats)
                {
                    // Uses the New state, so formats the user has disabled are left out even if
                    // they were stored.
                    if (plateFromat.NewIsEnabled)
                    {
                        formats.Add(plateFromat.PlateFormat);
                    }
                }

                // A country with no enabled format produces no element at all.
                if (formats.Count > 0)
                {
                    IPR_RangeElement redElement = new IPR_RangeElement()
                                                      {
                                                          Probability = rangeElementVM.NewProbability,
                                                          Formats = formats
                                                      };

                    options.Add(redElement);
                }
            }

            return options;
        }

        /// <summary>
        /// Отмена изменения
        /// </summary>
        public void CancelToCurrent()
        {
            foreach (var countryRangeElementVM in RangeElements)
            {
                countryRangeElementVM.CancelToCurrent();
            }

            // Rows may or may not raise their own EqualChanged while resetting, so the aggregate
            // state is refreshed once here.
            IsNotEqualRefresh();
        }

        private void IsNotEqualRefresh()
        {
            OnPropertyChanged("IsNotEqual");
            // Raises both the PropertyChanged notification for bindings and the EqualChanged event
            // for the owning view model.
            OnIsNotEqualChanged();
        }

        /// <summary>
        /// Raised with null args whenever any row's edited state may have changed or after
        /// CancelToCurrent.
        /// </summary>
        public event EventHandler EqualChanged;

        private void OnIsNotEqualChanged()
        {
            // With no subscribers nothing is raised.
            if (EqualChanged != null)
                EqualChanged(this, null);
        }


        /// <summary>
        /// Есть ли изменения в моделе
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                bool result = false;

                // True if any row differs from its stored state; with no rows the result is false.
                foreach (var countryRangeElementVM in RangeElements)
                {
                    result |= countryRangeElementVM.IsNotEqual;
                }
                return result;
            }
        }
    }
}

/*
 * Holds one recognised plate record for display and editing. Load copies fields from a Thrift
 * IPR_PlateItem, normalises the plate text according to the country implied by TypeNumber, and
 * then splits it into a number part and a region. Plate text, authenticity and type number each
 * come as a stored and an edited pair; every setter of a pair recomputes that pair's edited flag
 * and raises IsNotEqual. IsAuthentic also switches the background and foreground brushes. The
 * constructor's flag decides, for the object's lifetime, how ParseNumber splits the plate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NLog;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Базовая модель номера
    /// </summary>
    public class PlateItemBaseVM : ViewModelBaseNoDisposable
    {

        /// <summary>
        /// Protected, so only derived view models are built; the flag fixes which branch
        /// ParseNumber uses for the object's whole life.
        /// </summary>
        protected PlateItemBaseVM(bool isServerSupportTypeNumber)
        {
            IsServerSupportTypeNumber = isServerSupportTypeNumber;
        }

        /// <summary>
        /// Флаги каких полей изменены
        /// </summary>
        public int EditedFlags
        {
            get { return _editedFlags; }

            protected set
            {
                if (_editedFlags == value) return;

                _editedFlags = value;
                OnPropertyChanged("EditedFlags");
                // IsEditedFlags is computed from _editedFlags, so it is announced together with
                // every change of EditedFlags.
                OnPropertyChanged("IsEditedFlags");
            }
        }

        /// <summary>
        /// Флаги хотя бы одного изменение
        /// </summary>
        public bool IsEditedFlags
        {
            // Bits 0x10 and 0x40 are masked out: an EditedFlags value of 0x50 gives false, while
            // 0x51 or 0x02 gives true.
            get { return (_editedFlags & ~0x50) != 0; }
        }

        /// <summary>
        /// Идентификатор камеры
        /// </summary>
        public string СamID
        {
            get { return _camID; }

            protected set
            {
                if (_camID == value) return;

                _camID = value;
                OnPropertyChanged("СamID");
            }
        }

        /// <summary>
        /// Имя камеры
        /// </summary>
        public string CamName
        {
            get { return _camName; }

            protected set
            {
                if (_camName == value) return;

                _camName = value;
                OnPropertyChanged("CamName");
            }
        }

        /// <summary>
        /// Путь к картинке
        /// </summary>
        public string PicturePath
        {
            get { return _picturePath; }

            protected set
            {
                if (_picturePath == value) return;

                _picturePath = value;
                OnPropertyChanged("PicturePath");
            }
        }

        /// <summary>
        /// Время последнего изменения записи
        /// </summary>
        public DateTime ChangeTime
        {
            get { return _changeTime; }

            protected set
            {
                if (_changeTime == value) return;

                _changeTime = value;
                OnPropertyChanged("ChangeTime");
            }
        }

        /// <summary>
        /// Номерной знак системного формата 'A123BС'
        /// </summary>
        public string PlateStr
        {
            get { return _plateStr; }

            protected set
            {
                if (_plateStr == value) return;

                _plateStr = value;

                // Runs before the notifications, so listeners of IsNotEqual see the updated flag.
                UpdateIsPlateStrEdited();

                OnPropertyChanged("PlateStr");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Новый номерной знак системного формата 'A123BС'
        /// </summary>
        public string NewPlateStr
        {
            get { return _newPlateStr; }
            set
            {
                if (_newPlateStr == value) return;

                _newPlateStr = value;

                UpdateIsPlateStrEdited();

                OnPropertyChanged("NewPlateStr");
                OnPropertyChanged("IsNotEqual");
            }
        }
        /// <summary>
        /// Обновляем флаг изменения PlateStr
        /// </summary>
        private void UpdateIsPlateStrEdited()
        {
            // NumberCountry comes from the stored TypeNumber, so the comparison rule follows that
            // type and not NewTypeNumber.
            switch (NumberCountry)
            {
                case PlateNumberCountry.RUS:
                    {
                        // PlateStr holds the form Load produced: lower case passed through
                        // Lat2RusLower for Russian types, upper case otherwise. The edited text is
                        // brought to that same form before comparing, so a difference in case
                        // alone does not count as an edit.
                        _isPlateStrEdited = PlateStr != PlateTransliteration.Lat2RusLower(NewPlateStr.ToLower());
                    }
                    break;
                default:
                    {
                        _isPlateStrEdited = PlateStr != NewPlateStr.ToUpper();
                    }
                    break;
            }
        }

        /// <summary>
        /// Номер без региона
        /// </summary>
        public string PlateWithoutRegion
        {
            get { return _plateWithoutRegion; }
            protected set
            {
                if (_plateWithoutRegion == value) return;

                _plateWithoutRegion = value;
                OnPropertyChanged("PlateWithoutRegion");
            }
        }

        /// <summary>
        /// Регион
        /// </summary>
        public string Region
        {
            get { return _region; }
            protected set
            {
                if (_region == value) return;
                _region = value;

                OnPropertyChanged("Region");
            }
        }

        /// <summary>
        /// Кол-во обнаружений в рамках текущей сессии
        /// </summary>
        public int RecognizedCount
        {
            get { return _recognizedCount; }
            protected set
            {
                if (_recognizedCount == value) return;
                _recognizedCount = value;

                OnPropertyChanged("RecognizedCount");
            }
        }

        /// <summary>
        /// Кол-во обнаружений в рамках всех сессий
        /// </summary>
        public int ExtRecognizedCount
        {
            get { return _extRecognizedCount; }
            protected set
            {
                if (_extRecognizedCount == value) return;
                _extRecognizedCount = value;

                OnPropertyChanged("ExtRecognizedCount");
            }
        }

        /// <summary>
        /// Время фиксации (в млсек)
        /// </summary>
        public int DiffInTrack
        {
            get { return _diffInTrack; }
            protected set
            {
                if (_diffInTrack == value) return;
                _diffInTrack = value;

                OnPropertyChanged("DiffInTrack");
            }
        }

        /// <summary>
        /// Подлинность
        /// true - распознан
        /// false - вставлен пользователем
        /// </summary>
        public bool IsAuthentic
        {
            get { return _isAuthentic; }
            protected set
            {
                if (_isAuthentic == value) return;
                _isAuthentic = value;
                // The edited flag is kept in step from both sides, like the other stored and
                // edited pairs.
                _isIsAuthenticEdited = !(IsAuthentic == NewIsAuthentic);

                if(value)
                {
                    BrushColor = new SolidColorBrush();
                    ForegroundBrushColor = Brushes.Black;
                }
                else
                {
                    // Recognised plates get a default-constructed brush with black text.
                    // User-inserted ones get the same color string as the _color initializer, with
                    // red text.
                    BrushColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2FFFA07A"));
                    ForegroundBrushColor = Brushes.Red;
                }

                OnPropertyChanged("IsAuthentic");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Редактируемый параметр подлинности
        /// </summary>
        public bool NewIsAuthentic
        {
            get { return _newIsAuthentic; }
            set
            {
                if (_newIsAuthentic == value) return;
                _newIsAuthentic = value;
                _isIsAuthenticEdited = !(IsAuthentic == NewIsAuthentic);

                OnPropertyChanged("NewIsAuthentic");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Идентификатор типа 
        /// </summary>
        public string TypeID
        {
            get { return _typeID; }

            set
            {
                if (_typeID == value) return;
                _typeID = value;

                OnPropertyChanged("TypeID");
            }
        }

        /// <summary>
        /// Цвет поля
        /// </summary>
        public SolidColorBrush BrushColor
        {
            // Returns a new brush built from _color on every read. The setter compares only the
            // color, so assigning a different brush with the same color raises nothing.
            get { return new SolidColorBrush(_color); }
            set
            {
                if (value.Color == _color) return;
                _color = value.Color;

                OnPropertyChanged("BrushColor");
            }
        }

        /// <summary>
        /// Цвет текста
        /// </summary>
        public SolidColorBrush ForegroundBrushColor
        {
            get { return _foregroundBrushColor; }
            set
            {
                // Compared by reference, so a different brush instance always counts as a change.
                if (value == _foregroundBrushColor) return;
                _foregroundBrushColor = value;

                OnPropertyChanged("ForegroundBrushColor");
            }
        }

        /// <summary>
        /// Временный номер
        /// </summary>
        public bool IsTempNumber
        {
            get { return _isTempNumber; }
            set
            {
                if (_isTempNumber == value) return;
                _isTempNumber = value;

                OnPropertyChanged("IsTempNumber");
            }
        }

        /// <summary>
        ///  Тип
        /// </summary>
        public IPR_PlateNumberType TypeNumber
        {
            get { return _typeNumber; }
            protected set
            {
                if (_typeNumber == value) return;
                _typeNumber = value;
                // NumberCountry is derived from TypeNumber, so it is announced here too; it
                // governs how plate text is normalised and split.
                _isTypeNumberEdited = !(TypeNumber == NewTypeNumber);

                OnPropertyChanged("TypeNumber");
                OnPropertyChanged("IsNotEqual");
                OnPropertyChanged("NumberCountry");
            }
        }

        /// <summary>
        ///  Новый тип
        /// </summary>
        public IPR_PlateNumberType NewTypeNumber
        {
            get { return _newTypeNumber; }
            set
            {
                if (_newTypeNumber == value) return;
                _newTypeNumber = value;
                _isTypeNumberEdited = !(TypeNumber == NewTypeNumber);

                OnPropertyChanged("NewTypeNumber");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// В какой стране номер
        /// </summary>
        public PlateNumberCountry NumberCountry
        {
            get
            {
                // Only the stored TypeNumber decides the country; NewTypeNumber is not consulted.
                return GetPlateNumberCountryByPlateNumberType(TypeNumber);
            }
        }
        private PlateNumberCountry GetPlateNumberCountryByPlateNumberType(IPR_PlateNumberType typeNumber)
        {
            PlateNumberCountry val = PlateNumberCountry.None;

            int valPars = (int)typeNumber;
            // Type values 0 to 6 map to RUS and 21 to 24 map to KAZ; anything else, including the
            // initial -1, gives None.
            if (valPars >= 0 
                && valPars <= 6)
            {
                val = PlateNumberCountry.RUS;
            }else if(valPars >= 21 && valPars <= 24)
            {
                val = PlateNumberCountry.KAZ;
            }

            return val;
        }

        /// <summary>
        /// Возвращает номер
        /// </summary>
        /// <param name="isCyrilic">true: Получить номер c русскими буквами, false: Получить номер с латинскими буквами</param>
        /// <param name="isUpper">true: Получить номер в верхем регистре, false: Получить номер в нижнем регистре</param>
        /// <returns>Номер</returns>
        public string GetPlate(bool isCyrilic, bool isUpper)
        {
            // For RUS types, PlateStr holds the lower-case form Load produced. It is
            // transliterated when Latin letters are wanted and upper-cased on request; e.g.
            // isCyrilic false and isUpper true applies Rus2LatLower and then ToUpper.
            if (NumberCountry == PlateNumberCountry.RUS)
            {
                var val = PlateStr;
                if (!isCyrilic)
                {
                    val = PlateTransliteration.Rus2LatLower(val);
                }

                if (!isUpper)
                {
                    return val;
                }

                return val.ToUpper();
            }
            else
            {
                // Other countries hold upper-case text from Load, so it is returned unchanged for
                // upper case and lowered otherwise.
                if(!isUpper)
                {
                    return PlateStr.ToLower();
                }

                return PlateStr;
            }
        }
        /// <summary>
        /// Загружаем данные из IPR_PlateItem
        /// </summary>
        /// <param name="plateItem"></param>
        public virtual void Load(IPR_PlateItem plateItem)
        {
            // TypeNumber is loaded before the plate text because NumberCountry, derived from it,
            // selects the normalisation below. Reversing the order would normalise with the
            // previous type.
            if (plateItem.__isset.typeNumber)
            {
                TypeNumber = NewTypeNumber = plateItem.TypeNumber;
            }

            // An absent or empty plate leaves PlateStr and NewPlateStr as they were, so the split
            // at the end reuses the old text.
            if (!string.IsNullOrEmpty(plateItem.Plate))
            {
                switch(NumberCountry)
                {
                    case PlateNumberCountry.RUS:
                        {
                            PlateStr = NewPlateStr = PlateTransliteration.Lat2RusLower(plateItem.Plate.ToLower());
                        }break;
                    default:
                        {
                            PlateStr = NewPlateStr = plateItem.Plate.ToUpper();
                        }break;
                }
            }


            // Counters and the other single fields are copied only when the item marks them as
            // set, so fields absent from the item keep their current values.
            if (plateItem.__isset.recognizedCount)
            {
                RecognizedCount = plateItem.RecognizedCount;
            }

            if (plateItem.__isset.extRecognizedCount)
            {
                ExtRecognizedCount = plateItem.ExtRecognizedCount;
            }

            if (plateItem.__isset.diffInTrack)
            {
                DiffInTrack = plateItem.DiffInTrack;
            }

            if (plateItem.__isset.isAuthentic)
            {
                // Stored and edited values are set together, so a freshly loaded record reports no
                // edit; the same holds for TypeNumber and the plate text above.
                IsAuthentic = NewIsAuthentic = plateItem.IsAuthentic;
            }

            if (plateItem.__isset.type_id)
            {
                TypeID = plateItem.Type_id;
            }

            if (plateItem.__isset.editedFlags)
            {
                EditedFlags = plateItem.EditedFlags;
            }

            if(plateItem.__isset.changeTime)
            {
                // The incoming value is passed to the DateTime constructor as a tick count.
                ChangeTime = new DateTime(plateItem.ChangeTime);
            }

            if(plateItem.__isset.camid)
            {
                СamID = plateItem.Camid;
            }

            if(plateItem.__isset.camName)
            {
                CamName = plateItem.CamName;
            }

            if(plateItem.__isset.picturePath)
            {
                PicturePath = plateItem.PicturePath;
            }

            if(plateItem.__isset.isOneTimeTypeList)
            {
                IsTempNumber = plateItem.IsOneTimeTypeList;
            }

            // Runs last, so it sees the TypeNumber and PlateStr just loaded; PlateStr, not
            // NewPlateStr, is what gets split.
            ParseNumber(PlateStr);
        }

        private static string StringLeft(string str, int n)
        {
            // Math.Min keeps the cut inside the string: StringLeft("AB1", 6) is "AB1", and
            // StringMid("AB1", 6) is an empty string.
            return str.Substring(0, Math.Min(str.Length, n));
        }

        private static string StringMid(string str, int n)
        {
            return str.Substring(Math.Min(str.Length, n));
        }

        /// <summary>
        /// Разделяем номер на номер без региона и регион
        /// </summary>
        /// <param name="number"></param>
        protected void ParseNumber(string number)
        {
            try
            {
                // Without server type numbers, the split uses text length only: plates of up to 7
                // characters are cut after 5, longer ones after 6. E.g. a 7-character plate gives
                // 5 + 2, an 8-character plate 6 + 2, and a 9-character plate 6 + 3.
                if (!IsServerSupportTypeNumber)
                {
                    // Both branches first upper-case the text and transliterate it with Rus2Lat,
                    // so the parts come out in that form rather than in PlateStr's stored form.
                    var plate = PlateTransliteration.Rus2Lat(number.ToUpper());
                    int length = plate.Length;
                    int splitIndex;
                    if (length <= 7)
                    {
                        splitIndex = 5;
                    }
                    else
                    {
                        splitIndex = 6;
                    }

                    // Clamps short text so Substring does not throw; a 3-character plate becomes
                    // the whole number part with an empty region.
                    if (splitIndex > length)
                    {
                        splitIndex = length;
                    }

                    PlateWithoutRegion = plate.Substring(0, splitIndex);
                    // The region is everything after the cut, and it is an empty string when the
                    // cut falls at the end.
                    Region = plate.Substring(splitIndex, length - splitIndex);
                }
                else
                {
                    var plate = PlateTransliteration.Rus2Lat(number.ToUpper());
                    // Each known type has a fixed prefix length; e.g. type 3 with 7 characters
                    // gives 5 + 2. Types 21 and 22 get an empty region, and characters beyond 7 or
                    // 6 are dropped. Unknown types keep the whole plate with an empty region.
                    switch ((int)TypeNumber)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 5:
                        case 6:
                            PlateWithoutRegion = StringLeft(plate, 6);
                            Region = StringMid(plate, 6);
                            break;
                        case 3:
                        case 4:
                            PlateWithoutRegion = StringLeft(plate, 5);
                            Region = StringMid(plate, 5);
                            break;
                        case 21:
                            PlateWithoutRegion = StringLeft(plate, 7);
                            Region = "";
                            break;
                        case 22:
                            PlateWithoutRegion = StringLeft(plate, 6);
                            Region = "";
                            break;
                        case 23:
                            PlateWithoutRegion = StringLeft(plate, 6);
                            Region = StringMid(plate, 6);
                            break;
                        case 24:
                            PlateWithoutRegion = StringLeft(plate, 5);
                            Region = StringMid(plate, 5);
                            break;
                        default:
                            PlateWithoutRegion = plate;
                            Region = "";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged by message only and not rethrown, so Load still completes.
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Список типов номеров
        /// </summary>
        public static IEnumerable<IPR_PlateNumberType> PlateNumberTypes
        {
            get;
            private set;
        }

        static PlateItemBaseVM()
        {
            var types = new List<IPR_PlateNumberType>();
            // Lists -1, the initial _typeNumber, plus the eleven values that NumberCountry and
            // ParseNumber recognise. The static constructor builds the list once.
            foreach (var value in new[] { -1, 0, 1, 2, 3, 4, 5, 6, 21, 22, 23, 24 })
            {
                types.Add((IPR_PlateNumberType)value);
            }

            PlateNumberTypes = types;
        }

        /// <summary>
        /// Set only by the constructor; selects the branch in ParseNumber.
        /// </summary>
        private bool IsServerSupportTypeNumber;
        protected int _editedFlags;
        protected string _camID;
        protected string _camName;
        protected string _picturePath;
        protected DateTime _changeTime;
        protected bool _isPlateStrEdited;
        protected string _plateWithoutRegion;
        protected string _region;
        protected int _recognizedCount;
        protected int _extRecognizedCount;
        protected int _diffInTrack;
        protected bool _isAuthentic;
        protected bool _isIsAuthenticEdited;
        protected bool _newIsAuthentic;
        protected string _typeID;
        private bool _isTempNumber;
        protected bool _isTypeNumberEdited;
        protected IPR_PlateNumberType _newTypeNumber;
        /// <summary>
        /// Plate texts start empty rather than null, so UpdateIsPlateStrEdited can call string
        /// methods on NewPlateStr before any load.
        /// </summary>
        protected string _plateStr = "";
        protected string _newPlateStr = "";
        /// <summary>
        /// Backing field of BrushColor. It starts with the same color string used for user-inserted
        /// plates, matching the initial red text of _foregroundBrushColor.
        /// </summary>
        public Color _color = (Color)ColorConverter.ConvertFromString("#2FFFA07A");
        private SolidColorBrush _foregroundBrushColor = Brushes.Red;
        /// <summary>
        /// Starts at -1, which NumberCountry maps to None and which the typed branch of ParseNumber
        /// treats as unknown.
        /// </summary>
        protected IPR_PlateNumberType _typeNumber = (IPR_PlateNumberType)(-1);
    }
}

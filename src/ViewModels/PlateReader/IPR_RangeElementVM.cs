/*
 * Builds the editable state of one country's range element. It holds a probability snapped to the
 * nearest preset value and one IPR_PlateFromatsVM per format the country offers, each marked
 * enabled if the range element already lists it. Every child's EqualChanged is routed through
 * OnEqualChanged, so any edit below raises this object's IsNotEqual notification and its own
 * EqualChanged. IsNotEqual is true when the edited probability differs from the stored one or when
 * any format differs, and CancelToCurrent resets both levels.
 */
using System.Collections.Generic;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using PrideTo.IPRecord.IPRThrift;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    public class IPR_RangeElementVM : ViewModelBaseNoDisposable
    {
        public IPR_RangeElementVM(IPR_RangeElement rangeElement, PlateCountryInfo country)
        {
            CountryName = country.CountryName;
            FlagImagePath = country.FlagImagePath;

            // A null range element leaves both probabilities at their initializer value 1 and
            // every format disabled.
            if (rangeElement != null)
            {
                // Incoming values are snapped onto the Probabilities table, so a stored 0.9
                // becomes 1 and the view always starts on a listed value.
                var probability = GetNearProbablity(rangeElement.Probability);
                NewProbability = Probability = probability;
            }

            _plateFormats = new List<IPR_PlateFromatsVM>();
            // Entries come from the country's formats, not from the range element, so a format
            // listed only in the range element gets no entry.
            foreach (var currentFormat in country.Formats)
            {
                var equalFlag = false;
                if (rangeElement != null)
                {
                    foreach (var format in rangeElement.Formats)
                    {
                        // Membership is decided with the != operator of IPR_PlateFromats; the
                        // first match sets the flag and stops the scan.
                        if (format != currentFormat) continue;
                        equalFlag = true;
                        break;
                    }
                }

                var equalObject = new IPR_PlateFromatsVM(currentFormat, equalFlag);
                // Each child's change notifications reach this object through OnEqualChanged.
                equalObject.EqualChanged += OnEqualChanged;
                _plateFormats.Add(equalObject);
            }
        }

        void OnEqualChanged(object sender, EventArgs args)
        {
            IsNotEqualRefresh();
        }
        /// <summary>
        /// Окружение изменено?
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                // ORs the probability flag with every format's flag, so a single edited format is
                // enough; with no formats only the probability counts.
                bool isEdited = _isProbabilityEdited;
                foreach (IPR_PlateFromatsVM item in PlateFormats)
                {
                    isEdited |= item.IsNotEqual;
                } 

                return isEdited;
            } 
        }
        /// <summary>
        /// Возвращение в текущие состояния
        /// </summary>
        public void CancelToCurrent()
        {
            NewProbability = Probability;
            
            // Each child reset may raise EqualChanged and so refresh this object several times.
            // The final refresh below still notifies when nothing actually changed.
            foreach (IPR_PlateFromatsVM item in PlateFormats)
            {
                item.CancelToCurrent();
            }

            IsNotEqualRefresh();
        }
        /// <summary>
        /// Страна для номера
        /// </summary>
        public string CountryName
        {
            get;
            private set;
        }

        /// <summary>
        /// Изображение флага
        /// </summary>
        public string FlagImagePath
        {
            get;
            private set;
        }

        /// <summary>
        /// Текущая вероятность
        /// </summary>
        public double Probability
        {
            get { return _probability; }
            private set
            {
                if (_probability == value) return;
                _probability = value;
                // The flag is recomputed on both sides; e.g. Probability 1 and NewProbability 1.25
                // give true.
                _isProbabilityEdited = !(Probability == NewProbability);
                IsNotEqualRefresh();
                OnPropertyChanged("Probability");
            }
        }

        /// <summary>
        /// Новая вероятность
        /// </summary>
        public double NewProbability
        {
            get { return _newProbability; }
            set
            {
                if (_newProbability == value) return;
                _newProbability = value;
                _isProbabilityEdited = !(Probability == NewProbability);
                IsNotEqualRefresh();
                OnPropertyChanged("NewProbability");
            }
        }
        /// <summary>
        /// Список форматов для страны
        /// </summary>
        public ICollection<IPR_PlateFromatsVM> PlateFormats
        {
            get { return _plateFormats; }
        }

        public event EventHandler EqualChanged;

        private void IsNotEqualRefresh()
        {
            OnPropertyChanged("IsNotEqual");
            OnIsNotEqualChanged();
        }
        void OnIsNotEqualChanged()
        {
            EqualChanged?.Invoke(this, null);
        }

        private bool _isProbabilityEdited;
        private double _probability = 1;
        private double _newProbability = 1;
        private List<IPR_PlateFromatsVM> _plateFormats;

        /// <summary>
        /// Ordered ascending by Value. GetNearProbablity relies on that order for its end checks
        /// and for its scan for the first larger value.
        /// </summary>
        public static readonly List<ProbabilityInfo> Probabilities = new List<ProbabilityInfo>
        {
            new ProbabilityInfo("Очень низкая",  0.50),
            new ProbabilityInfo("Низкая",        0.75),
            new ProbabilityInfo("Нормальная",       1),
            new ProbabilityInfo("Высокая",       1.25),
            new ProbabilityInfo("Очень высокая", 1.50),
        };

        /// <summary>
        /// Возвращаем ближайшее верное значение для вероятности
        /// </summary>
        /// <param name="probablity"></param>
        /// <returns></returns>
        private static double GetNearProbablity(double probablity)
        {
            double val = 1;
            // Empty and single-entry tables are handled first, so the code below can always read
            // index 0, the last index and a left neighbour.
            if (Probabilities.Count == 0)
            {
                return 1;
            }

            if (Probabilities.Count == 1)
            {
                return Probabilities[0].Value;
            }

            // Values outside the table clamp to its ends; e.g. 0.2 becomes 0.50 and 3 becomes
            // 1.50.
            if(probablity < Probabilities[0].Value)
            {
                val = Probabilities[0].Value;
            }
            else if(probablity > Probabilities[Probabilities.Count - 1].Value)
            {
                val = Probabilities[Probabilities.Count - 1].Value;
            }
            else
            {
                bool findSameFlag = false;
                foreach (ProbabilityInfo probablityItem in Probabilities)
                {
                    // An exact match with a listed value is returned as is, using exact double
                    // equality.
                    if(probablityItem.Value == probablity)
                    {
                        val = probablityItem.Value;
                        findSameFlag = true;
                        break;
                    }
                }
        
                if(!findSameFlag)
                {
                    int needIndex = 1;
                    double valRight;
                    // Finds the first listed value above the input. Because the input here lies
                    // inside the table and equals no entry, it is below the last value, so the
                    // loop always stops at index 1 or later.
                    for(int index = 1; index < Probabilities.Count; index++)
                    {
                        if(probablity < Probabilities[index].Value)
                        {
                            needIndex = index;
                            break;
                        }
                    }
                    double valLeft = probablity - Probabilities[needIndex - 1].Value;
                    valRight = Probabilities[needIndex].Value - probablity;

                    // Picks the closer neighbour, and the upper one on a tie. For 0.9, left is
                    // 0.15 and right is 0.10, so 1 wins. 0.875 is 0.125 from both 0.75 and 1, and
                    // it returns 1.
                    if(valLeft < valRight)
                    {
                        val = Probabilities[needIndex - 1].Value;
                    }
                    else
                    {
                        val = Probabilities[needIndex].Value;
                    }
                }
            }

            return val;
        }
    }

    /// <summary>
    /// Структура с информацией для списка вероятностей
    /// </summary>
    public struct ProbabilityInfo
    {
        public ProbabilityInfo(string displayName, double val)
        {
            DisplayName = displayName;
            Value = val;
        }

        /// <summary>
        /// Имя для отображения
        /// </summary>
        public string DisplayName
        {
            get;
            private set;
        }
        /// <summary>
        /// Значение
        /// </summary>
        public double Value
        {
            get;
            private set;
        }
    }
}

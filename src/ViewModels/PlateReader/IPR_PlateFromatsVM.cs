/*
 * Tracks, for one plate format, a stored enabled state and an edited one, and reports whether they
 * differ. Either setter recomputes the difference flag, raises PropertyChanged for IsNotEqual and
 * fires EqualChanged, which IPR_RangeElementVM forwards into its own state. CancelToCurrent copies
 * the stored value back over the edited one. PlateCountryInfo bundles a country's name, flag image
 * path and list of formats.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Collections.Generic;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{

    public class IPR_PlateFromatsVM : ViewModelBaseNoDisposable
    {
        public IPR_PlateFromatsVM(IPR_PlateFromats plateFormat, bool isEnabled)
        {
            PlateFormat = plateFormat;
            // Assignment runs right to left, so NewIsEnabled is set first. With true, the flag is
            // briefly set and then cleared when IsEnabled catches up, leaving IsNotEqual false
            // after construction.
            IsEnabled = NewIsEnabled = isEnabled;
        }
        /// <summary>
        /// Формат номера
        /// </summary>
        public IPR_PlateFromats PlateFormat
        {
            get;
            private set;
        }

        public event EventHandler EqualChanged;

        /// <summary>
        /// Текущее разрешение формата
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            private set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                // Recomputed on both sides because either value can move; e.g. a stored true and
                // an edited false give IsNotEqual true.
                _isIsEnabledEdited = !(IsEnabled == NewIsEnabled);
                IsNotEqualRefresh();
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Новое разрешение формата
        /// </summary>
        public bool NewIsEnabled
        {
            get { return _newIsEnabled; }
            set
            {
                if (_newIsEnabled == value) return;
                _newIsEnabled = value;
                _isIsEnabledEdited = !(IsEnabled == NewIsEnabled);
                IsNotEqualRefresh();
                OnPropertyChanged("NewIsEnabled");
            }
        }
        /// <summary>
        /// Изменен формат?
        /// </summary>
        public bool IsNotEqual
        {
            get { return _isIsEnabledEdited; }
        }

        /// <summary>
        /// Возвращение в текущее состояние
        /// </summary>
        public void CancelToCurrent()
        {
            NewIsEnabled = IsEnabled;
        }

        private void IsNotEqualRefresh()
        {
            OnPropertyChanged("IsNotEqual");
            OnIsNotEqualChanged();
        }
        void OnIsNotEqualChanged()
        {
            // The sender is this format and the event args are null, so handlers must not read
            // them.
            EqualChanged?.Invoke(this, null);
        }

        private bool _isEnabled;
        private bool _isIsEnabledEdited;
        private bool _newIsEnabled;
    }

    /// <summary>
    /// Структура с информацией для страны
    /// </summary>
    public struct PlateCountryInfo
    {
        /// <summary>
        /// Страна
        /// </summary>
        public string CountryName
        {
            get; 
            set;
        }
        /// <summary>
        /// Изображение флага, которое будет отображаться перед номером
        /// </summary>
        public string FlagImagePath
        {
            get;
            set;
        }
        /// <summary>
        /// Список форматов
        /// </summary>
        public List<IPR_PlateFromats> Formats
        {
            get;
            set;
        }
    }
}

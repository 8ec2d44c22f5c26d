/*
 * Edits IPR_MoyamoikaIntegrationOptions using two private structures instead of per-field New
 * values: _optionsInterface holds what the view edits, and _optionsCur holds the values last
 * loaded. The caller's object is not kept; Load copies its values into both. IsNotEqual compares
 * the two structures field by field, Options hands out the edited structure, and CancelToCurrent
 * copies the loaded snapshot back through the setters.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;


namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    #region IPR_MoyamoikaIntegrationOptionsVM

    public class IPR_MoyamoikaIntegrationOptionsVM : ViewModelBaseNoDisposable
    {
        protected IPR_MoyamoikaIntegrationOptions _optionsCur;
        /// <summary>
        /// Every property reads and writes this structure; it is created in the constructor and
        /// never replaced.
        /// </summary>
        protected IPR_MoyamoikaIntegrationOptions _optionsInterface;

        public IPR_MoyamoikaIntegrationOptionsVM(IPR_MoyamoikaIntegrationOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            _optionsCur = new IPR_MoyamoikaIntegrationOptions();
            _optionsInterface = new IPR_MoyamoikaIntegrationOptions();

            // Both structures must exist first, because Load writes into each.
            Load(options);
        }

        #region IsEnabled

        public bool IsEnabled
        {
            get
            {
                return _optionsInterface.IsEnabled;
            }
            set
            {
                if (_optionsInterface.IsEnabled == value)
                    return;
                _optionsInterface.IsEnabled = value;

                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion 

        #region User

        public string User
        {
            get
            {
                return _optionsInterface.User;
            }
            set
            {
                if (_optionsInterface.User == value)
                    return;
                _optionsInterface.User = value;

                OnPropertyChanged("User");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion 

        #region Password

        public string Password
        {
            get
            {
                return _optionsInterface.Password;
            }
            set
            {
                if (_optionsInterface.Password == value)
                    return;
                _optionsInterface.Password = value;

                OnPropertyChanged("Password");
                OnPropertyChanged("IsNotEqual");
                
            }
        }

        #endregion 

        #region Url

        public string Url
        {
            get
            {
                return _optionsInterface.Url;
            }
            set
            {
                if (_optionsInterface.Url == value)
                    return;
                _optionsInterface.Url = value;

                OnPropertyChanged("Url");
                OnPropertyChanged("IsNotEqual");
                
            }
        }

        #endregion 

        #region IsNotEqual

        public bool IsNotEqual
        {
            get
            {
                // Compared afresh on every read rather than through stored flags. String fields
                // use value equality, so null and an empty string count as different.
                if (_optionsCur.IsEnabled != _optionsInterface.IsEnabled)
                    return true;
                if (_optionsCur.User != _optionsInterface.User)
                    return true;
                if (_optionsCur.Password != _optionsInterface.Password)
                    return true;
                if (_optionsCur.Url != _optionsInterface.Url)
                    return true;

                return false;
            }
        }

        #endregion //IsNotEqual

        #region Options

        /// <summary>
        /// Returns the live edited structure, not a copy; changes made through it raise no notices.
        /// </summary>
        public IPR_MoyamoikaIntegrationOptions Options
        {
            get
            {
                return _optionsInterface;
            }
        }

        #endregion 

        #region Load

        public void Load(IPR_MoyamoikaIntegrationOptions options)
        {
            // IsEnabled is always taken. The three strings are taken only when their isset flag is
            // set, and otherwise keep their previous edited values.
            IsEnabled = options.IsEnabled;
            if (options.__isset.user)
                User = options.User;
            if (options.__isset.password)
                Password = options.Password;
            if (options.__isset.url)
                Url = options.Url;

            // The snapshot is taken after the edits above; Copy assigns all four fields regardless
            // of isset flags.
            Copy(ref options, ref _optionsCur);

            OnPropertyChanged("IsNotEqual");
        }

        /// <summary>
        /// Copies field by field into the existing target, so _optionsCur stays a separate object
        /// from the caller's.
        /// </summary>
        private void Copy(ref IPR_MoyamoikaIntegrationOptions from, ref IPR_MoyamoikaIntegrationOptions to)
        {
            to.IsEnabled = from.IsEnabled;
            to.User = from.User;
            to.Password = from.Password;
            to.Url = from.Url;
        }

        #endregion

        #region CancelToCurrent

        private DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                return _cancelToCurrentCommand;
            }
        }

        public void CancelToCurrent()
        {
            // Uses the public setters, so each restored field raises its own notice when its value
            // changes.
            IsEnabled = _optionsCur.IsEnabled;
            User = _optionsCur.User;
            Password = _optionsCur.Password;
            Url = _optionsCur.Url;

            OnPropertyChanged("IsNotEqual");
        }

        #endregion 
    }

    #endregion //IPR_MoyamoikaIntegrationOptionsVM
}

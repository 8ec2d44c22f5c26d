/*
 * Wraps an IPR_ApiCheckPlateOptions structure for editing by pairing each field with a current
 * value and a pending New value. The current values live in the wrapped object passed to the
 * constructor, so their setters write into that same instance, while the New values are kept in
 * fields of this class. Every setter recomputes an edited flag for its field, and IsNotEqual ORs
 * those flags. ToIPR packs only the differing fields into a fresh structure, and CancelToCurrent
 * copies the current values back into the New ones.
 */
using System;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;


namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    public class IPR_ApiCheckPlateOptionsVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Same instance the caller passed in; it is never replaced after construction.
        /// </summary>
        protected IPR_ApiCheckPlateOptions _ipr;

        /// <summary>
        /// True while IsCheck and NewIsCheck differ. Only the two setters recompute it, so it stays
        /// false until one of them runs.
        /// </summary>
        protected bool _isIsCheckEdited;
        protected bool _newIsCheck;

        protected bool _isAddressEdited;
        protected string _newAddress;

        public IPR_ApiCheckPlateOptionsVM(IPR_ApiCheckPlateOptions apiCheckPlateOptions, ServerClientVM server)
        {
            if (apiCheckPlateOptions == null)
                throw new ArgumentNullException("apiCheckPlateOptions");

            if (server == null)
                throw new ArgumentNullException("server");

            _ipr = apiCheckPlateOptions;
            Server = server;

            // Runs after _ipr is stored, because Load's setters read it. Load receives that same
            // instance, so the current-value setters return early and only the New values change.
            Load(apiCheckPlateOptions);
        }

        #region Server

        public ServerClientVM Server { get; protected set; }

        #endregion 

        #region IsCheck

        public bool IsCheck
        {
            get { return _ipr.IsCheck; }
            set
            {
                if (value == _ipr.IsCheck)
                    return;
                _ipr.IsCheck = value;

                _isIsCheckEdited = IsCheck != NewIsCheck;

                OnPropertyChanged("IsCheck");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool NewIsCheck
        {
            get { return _newIsCheck; }
            set
            {
                if (_newIsCheck == value)
                    return;

                _newIsCheck = value;
                _isIsCheckEdited = IsCheck != NewIsCheck;

                OnPropertyChanged("NewIsCheck");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region Address

        public string Address
        {
            get { return _ipr.Address; }
            set
            {
                if (value == _ipr.Address)
                    return;
                _ipr.Address = value;

                _isAddressEdited = Address != NewAddress;

                OnPropertyChanged("Address");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public string NewAddress
        {
            get { return _newAddress; }
            set
            {
                if (_newAddress == value)
                    return;

                _newAddress = value;
                _isAddressEdited = Address != NewAddress;

                OnPropertyChanged("NewAddress");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region IsNotEqual

        public bool IsNotEqual
        {
            get
            {
                return _isIsCheckEdited 
                    || _isAddressEdited;
            }
        }

        #endregion 

        #region Load

        public void Load(IPR_ApiCheckPlateOptions ipr)
        {
            // C# assigns right to left, so NewIsCheck is set first and IsCheck second, and after
            // both the edited flag is false. A field whose isset flag is clear keeps its earlier
            // current and New values.
            if(ipr.__isset.isCheck)
                IsCheck = NewIsCheck = ipr.IsCheck;
            if (ipr.__isset.address)
                Address = NewAddress = ipr.Address;
        }

        #endregion

        #region ToIPR

        /// <summary>
        /// Complete IPR_ApiCheckPlateOptions
        /// </summary>
        /// <returns></returns>
        public IPR_ApiCheckPlateOptions ToIPR()
        {
            // Starts empty and gains only the fields whose New value differs. For example, IsCheck
            // false with NewIsCheck true gives a structure holding IsCheck true and no Address.
            IPR_ApiCheckPlateOptions res = new IPR_ApiCheckPlateOptions();

            if (IsCheck != NewIsCheck)
                res.IsCheck = NewIsCheck;
            if(NewAddress != Address)
                res.Address = NewAddress;

            return res;
        }

        #endregion

        #region CancelToCurrent

        private DelegateCommand _cancelToCurrentCommand;

        public ICommand CancelToCurrentCommand
        {
            get
            {
                // Created once on first read and reused afterwards.
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                return _cancelToCurrentCommand;
            }
        }

        public void CancelToCurrent()
        {
            NewIsCheck = IsCheck;
            NewAddress = Address;

            // Sent even when both assignments above were no-ops, since their setters return early
            // on equal values.
            OnPropertyChanged("IsNotEqual");
        }
        #endregion
    }
}

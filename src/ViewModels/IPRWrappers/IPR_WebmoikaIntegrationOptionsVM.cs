/*
 * Lets the user edit integration options while keeping a snapshot of the last loaded values to
 * compare against. Two private option objects are used. One is the snapshot, set only by Load
 * through Copy. The other backs the bound properties and is exposed through Options. IsNotEqual
 * compares the two field by field, and CancelToCurrent pushes the snapshot back through the
 * setters so that change notifications fire.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    using IPRecord.IPRThrift.IPRecordTypes;
    using Commands;

    public class IPR_WebmoikaIntegrationOptionsVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Snapshot of the last loaded values; it is written only by Copy in Load and read by
        /// IsNotEqual and CancelToCurrent.
        /// </summary>
        protected IPR_WebmoikaIntegrationOptions _optionsCur;
        /// <summary>
        /// Working copy that the properties read and write and that Options returns, so whoever
        /// holds Options sees edits as they happen.
        /// </summary>
        protected IPR_WebmoikaIntegrationOptions _optionsInterface;

        public IPR_WebmoikaIntegrationOptionsVM(IPR_WebmoikaIntegrationOptions options)
        {
            if (options == null) throw new ArgumentNullException("options");

            // Both objects are created fresh rather than reusing the argument, so edits here do
            // not reach the caller's options object.
            this._optionsCur = new IPR_WebmoikaIntegrationOptions();
            this._optionsInterface = new IPR_WebmoikaIntegrationOptions();

            this.Load(options);
        }

        #region Properties

        public bool IsEnabled
        {
            get
            {
                return this._optionsInterface.IsEnabled;
            }
            set
            {
                if (this._optionsInterface.IsEnabled == value)
                    return;

                this._optionsInterface.IsEnabled = value;

                this.OnPropertyChanged("IsEnabled");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public string ClientID
        {
            get
            {
                return this._optionsInterface.Clientid;
            }
            set
            {
                if (this._optionsInterface.Clientid == value)
                    return;

                this._optionsInterface.Clientid = value;

                this.OnPropertyChanged("ClientID");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public string OfficeID
        {
            get
            {
                return this._optionsInterface.Officeid;
            }
            set
            {
                if (this._optionsInterface.Officeid == value)
                    return;

                this._optionsInterface.Officeid = value;

                this.OnPropertyChanged("OfficeID");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public string Url
        {
            get
            {
                return this._optionsInterface.Url;
            }
            set
            {
                if (this._optionsInterface.Url == value)
                    return;

                this._optionsInterface.Url = value;

                this.OnPropertyChanged("Url");
                this.OnPropertyChanged("IsNotEqual");
            }
        }

        public bool IsNotEqual
        {
            get
            {
                // Strings compare by value here, so changing the URL text and then typing the
                // original text back makes this false again.
                if (this._optionsCur.IsEnabled != this._optionsInterface.IsEnabled)
                    return true;

                if (this._optionsCur.Clientid != this._optionsInterface.Clientid)
                    return true;

                if (this._optionsCur.Officeid != this._optionsInterface.Officeid)
                    return true;

                if (this._optionsCur.Url != this._optionsInterface.Url)
                    return true;

                return false;
            }
        }

        public IPR_WebmoikaIntegrationOptions Options
        {
            get
            {
                return this._optionsInterface;
            }
        }

        #endregion Properties

        #region Methods

        public void Load(IPR_WebmoikaIntegrationOptions options)
        {
            // IsEnabled is copied unconditionally, while each string is copied only when the
            // source marks it as set, so unset strings keep their current working values.
            this.IsEnabled = options.IsEnabled;

            if (options.__isset.clientid)
                this.ClientID = options.Clientid;

            if (options.__isset.officeid)
                this.OfficeID = options.Officeid;

            if (options.__isset.url)
                this.Url = options.Url;

            // Copies every field into the snapshot, set or not, as values, so later edits to the
            // working copy leave the snapshot untouched.
            this.Copy(ref options, ref this._optionsCur);

            // Raised explicitly because the snapshot changed without going through any setter.
            this.OnPropertyChanged("IsNotEqual");
        }

        private void Copy(ref IPR_WebmoikaIntegrationOptions from, ref IPR_WebmoikaIntegrationOptions to)
        {
            to.IsEnabled = from.IsEnabled;
            to.Clientid = from.Clientid;
            to.Officeid = from.Officeid;
            to.Url = from.Url;
        }

        #endregion Methods

        #region Commands

        private DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (this._cancelToCurrentCommand == null)
                    this._cancelToCurrentCommand = new DelegateCommand(() => this.CancelToCurrent());
                return this._cancelToCurrentCommand;
            }
        }

        /// <summary>
        /// Выполняет функцию обратного восстановления данных до текущего состояния.
        /// </summary>
        public void CancelToCurrent()
        {
            // Restored through the setters so that each changed field raises its own notification,
            // while unchanged fields return early.
            this.IsEnabled = this._optionsCur.IsEnabled;
            this.ClientID = this._optionsCur.Clientid;
            this.OfficeID = this._optionsCur.Officeid;
            this.Url = this._optionsCur.Url;

            // Covers the case where nothing differed and no setter raised a notification.
            this.OnPropertyChanged("IsNotEqual");
        }

        #endregion Commands
    }
}

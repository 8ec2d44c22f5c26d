/*
 * Edits an IPR_SMTPClientOptions structure (host, port, connection type, user, password and
 * sender) by pairing each field with a current value and a New value. Current values live in the
 * caller's structure, and their setters write into it; New values are kept here. Every setter
 * recomputes that field's edited flag, and IsNotEqual is the OR of all six flags. Load and ToIPR
 * treat fields unevenly: host, port, sender and user are always loaded and always sent, while
 * password and connection depend on isset flags when loading and on being changed when sending.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;


namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    #region IPR_SMTPClientOptionsVM

    public class IPR_SMTPClientOptionsVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Caller's structure, shared rather than copied; the current-value setters change it in
        /// place.
        /// </summary>
        protected IPR_SMTPClientOptions _options;

        /// <summary>
        /// Each _is...Edited flag is true while its current and New values differ. Only the two
        /// setters of that field update it, so a flag stays false until one of them runs.
        /// </summary>
        protected bool _isHostEdited;
        protected string _newHost;

        protected bool _isPortEdited;
        protected int _newPort;

        protected bool _isConnectionEdited;
        /// <summary>
        /// Holds the default value of IPR_SMTPConnectionType until Load finds connection set or a
        /// setter assigns it.
        /// </summary>
        protected IPR_SMTPConnectionType _newConnection;

        protected bool _isUserEdited;
        protected string _newUser;

        protected bool _isPasswordEdited;
        protected string _newPassword;

        protected bool _isSenderEdited;
        protected string _newSender;

        public IPR_SMTPClientOptionsVM(IPR_SMTPClientOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            _options = options;

            // Called after _options is stored, because every setter reads it.
            Load(options);
        }

        #region Host

        public string Host
        {
            get { return _options.Host; }
            set
            {
                if (_options.Host == value)
                    return;
                _options.Host = value;

                _isHostEdited = Host != NewHost;

                OnPropertyChanged("Host");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public string NewHost
        {
            get { return _newHost; }
            set 
            {
                if (_newHost == value)
                    return;

                _newHost = value;
                // Host and NewHost are strings compared by value, so equal text counts as
                // unedited.
                _isHostEdited = Host != NewHost;

                OnPropertyChanged("NewHost");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region Port

        public int Port
        {
            get { return _options.Port; }
            set
            {
                if (_options.Port == value)
                    return;
                _options.Port = value;

                _isPortEdited = Port != NewPort;

                OnPropertyChanged("Port");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewPort
        {
            get { return _newPort; }
            set
            {
                if (_newPort == value)
                    return;

                _newPort = value;
                _isPortEdited = Port != NewPort;

                OnPropertyChanged("NewPort");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region Connection

        public IPR_SMTPConnectionType Connection
        {
            get { return _options.Connection; }
            set
            {
                if (_options.Connection == value)
                    return;
                _options.Connection = value;

                _isConnectionEdited = Connection != NewConnection;

                OnPropertyChanged("Connection");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public IPR_SMTPConnectionType NewConnection
        {
            get { return _newConnection; }
            set
            {
                if (_newConnection == value)
                    return;

                _newConnection = value;
                _isConnectionEdited = Connection != NewConnection;

                OnPropertyChanged("NewConnection");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region User

        public string User
        {
            get { return _options.User; }
            set
            {
                if (_options.User == value)
                    return;
                _options.User = value;

                _isUserEdited = User != NewUser;

                OnPropertyChanged("User");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public string NewUser
        {
            get { return _newUser; }
            set
            {
                if (_newUser == value)
                    return;

                _newUser = value;
                _isUserEdited = User != NewUser;

                OnPropertyChanged("NewUser");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region Password

        public string Password
        {
            get { return _options.Password; }
            set
            {
                if (_options.Password == value)
                    return;
                _options.Password = value;

                _isPasswordEdited = Password != NewPassword;

                OnPropertyChanged("Password");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                if (_newPassword == value)
                    return;

                _newPassword = value;
                _isPasswordEdited = Password != NewPassword;

                OnPropertyChanged("NewPassword");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region Sender

        public string Sender
        {
            get { return _options.Sender; }
            set
            {
                if (_options.Sender == value)
                    return;
                _options.Sender = value;

                _isSenderEdited = Sender != NewSender;

                OnPropertyChanged("Sender");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public string NewSender
        {
            get { return _newSender; }
            set
            {
                if (_newSender == value)
                    return;

                _newSender = value;
                _isSenderEdited = Sender != NewSender;

                OnPropertyChanged("NewSender");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region IsNotEqual

        public bool IsNotEqual
        {
            get
            {
                return _isHostEdited ||
                    _isPortEdited ||
                    _isConnectionEdited ||
                    _isUserEdited ||
                    _isPasswordEdited ||
                    _isSenderEdited;
            }
        }

        #endregion

        #region Load

        public void Load(IPR_SMTPClientOptions options)
        {
            // NewHost is assigned before Host. With the constructor's own instance, Host's setter
            // returns early and only NewHost is filled. Host, Port, Sender and User are read
            // whether or not their isset flags are set.
            Host = NewHost = options.Host;
            // Password and Connection are left unchanged when absent, so their New values keep
            // what they held; after construction, that is null and the enum default.
            if (options.__isset.password)
                Password = NewPassword = options.Password;
            Port = NewPort = options.Port;
            Sender = NewSender = options.Sender;
            User = NewUser = options.User;
            if (options.__isset.connection)
                Connection = NewConnection = options.Connection;
        }

        #endregion

        #region ToIPR

        public IPR_SMTPClientOptions ToIPR()
        {
            // Always carries the four unconditional fields. For example, with only Port edited
            // from 25 to 587, the result holds Host, Port 587, Sender and User but no Password or
            // Connection.
            IPR_SMTPClientOptions res = new IPR_SMTPClientOptions();

            res.Host = NewHost;
            // Sent only when different, so an untouched password is left out of the result.
            if(Password != NewPassword)
                res.Password = NewPassword;
            res.Port = NewPort;
            res.Sender = NewSender;
            res.User = NewUser;
            if (Connection != NewConnection)
                res.Connection = NewConnection;

            return res;
        }

        #endregion

        #region CancelToCurrent

        private DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                return _cancelToCurrentCommand;
            }
        }

        public void CancelToCurrent()
        {
            // Each reset goes through the New setter, which clears that field's flag and raises
            // notices only when the value actually moves.
            NewConnection = Connection;
            NewHost = Host;
            NewPassword = Password;
            NewPort = Port;
            NewSender = Sender;
            NewUser = User;

            // Raised even if nothing moved, since every setter above can return early.
            OnPropertyChanged("IsNotEqual");
        }

        #endregion
    }

    #endregion //IPR_SMTPClientOptionsVM
}

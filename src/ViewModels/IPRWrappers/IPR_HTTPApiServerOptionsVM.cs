/*
 * Edits IPR_HTTPApiServerOptions, the launch switch and the port, by pairing each with a current
 * value kept in the wrapped structure and a pending New value kept here. Setters on either side
 * recompute a per-field edited flag and raise notices for the field and for IsNotEqual. ToIPR
 * returns a new structure with only the changed fields, and CancelToCurrent, which is also exposed
 * as a command, discards pending edits. A ServerClientVM must be supplied and is exposed as
 * Server.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;


namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    #region IPR_HTTPApiServerOptionsVM

    public class IPR_HTTPApiServerOptionsVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Caller's structure; the Port and IsLaunch setters write into it directly.
        /// </summary>
        protected IPR_HTTPApiServerOptions _ipr;

        protected bool _isIsLaunchEdited;
        protected bool _newIsLaunch;

        /// <summary>
        /// Tracks Port against NewPort; like _isIsLaunchEdited, it changes only inside its pair's
        /// setters.
        /// </summary>
        protected bool _isPortEdited;
        protected int _newPort;

        public IPR_HTTPApiServerOptionsVM(IPR_HTTPApiServerOptions HTTPApiServerOptions, ServerClientVM server)
        {
            if (HTTPApiServerOptions == null)
                throw new ArgumentNullException("HTTPApiServerOptions");

            if (server == null)
                throw new ArgumentNullException("server");

            _ipr = HTTPApiServerOptions;
            Server = server;

            // Runs once both members are set. Because Load receives the same instance, the
            // current-value setters return early and only the New values are filled.
            Load(HTTPApiServerOptions);
        }

        #region Server

        public ServerClientVM Server { get; protected set; }

        #endregion 

        #region IsLaunch

        public bool IsLaunch
        {
            get { return _ipr.IsLaunch; }
            set
            {
                if (value == _ipr.IsLaunch)
                    return;
                _ipr.IsLaunch = value;

                _isIsLaunchEdited = IsLaunch != NewIsLaunch;

                OnPropertyChanged("IsLaunch");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool NewIsLaunch
        {
            get { return _newIsLaunch; }
            set
            {
                if (_newIsLaunch == value)
                    return;

                _newIsLaunch = value;
                _isIsLaunchEdited = IsLaunch != NewIsLaunch;

                OnPropertyChanged("NewIsLaunch");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region Port

        public int Port
        {
            get { return _ipr.Port; }
            set
            {
                if (value == _ipr.Port)
                    return;
                _ipr.Port = value;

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

        #region IsNotEqual

        public bool IsNotEqual
        {
            get
            {
                return _isIsLaunchEdited || _isPortEdited;
            }
        }

        #endregion 

        #region Load

        /// <summary>
        /// Load data from IPR_HTTPApiServerOptions
        /// </summary>
        /// <param name="ipr"></param>
        public void Load(IPR_HTTPApiServerOptions ipr)
        {
            // Skips fields whose isset flag is clear, leaving their values as before. NewIsLaunch
            // is assigned first, then IsLaunch, which clears the edited flag.
            if (ipr.__isset.isLaunch)
                IsLaunch = NewIsLaunch = ipr.IsLaunch;

            if (ipr.__isset.port)
                Port = NewPort = ipr.Port;
		}

        #endregion

        #region ToIPR

        /// <summary>
        /// Complete IPR_HTTPApiServerOptions
        /// </summary>
        /// <returns></returns>
        public IPR_HTTPApiServerOptions ToIPR()
        {
            // For example, Port 8080 and NewPort 8081 with launch unchanged gives a result holding
            // only Port 8081; with no edits, nothing is assigned.
            IPR_HTTPApiServerOptions res = new IPR_HTTPApiServerOptions();

            if (IsLaunch != NewIsLaunch)
                res.IsLaunch = NewIsLaunch;

            if (NewPort != Port)
                res.Port = NewPort;

            return res;
        }

        #endregion

        #region CancelToCurrent

        private DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                // Built lazily once and reused on later reads.
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                return _cancelToCurrentCommand;
            }
        }

        public void CancelToCurrent()
        {
            NewIsLaunch = IsLaunch;
            NewPort = Port;

            // Raised even when both assignments did nothing.
            OnPropertyChanged("IsNotEqual");
        }
        #endregion
    }

    #endregion
}

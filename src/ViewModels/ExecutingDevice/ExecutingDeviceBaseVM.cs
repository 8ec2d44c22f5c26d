/*
 * Wraps a device received from the server for display and editing, and sends changes,
 * enable/disable requests and removals back. Name and IsEnabled are each kept twice: the current
 * server value in _ipr and a New* value the user edits. Edited flags compare the two and feed
 * IsNotEqual, which the options view model and subclass parameter view models also refresh through
 * IsNotEqualChanged. Load copies only fields whose __isset flag is set, ToIPR builds a request
 * from the New* values, and CancelToCurrent copies the current values back. Each server action
 * runs on a new thread, checks a privilege, holds IsBusy and logs failures. ExecutingDeviceFactory
 * picks the subclass from the device Type.
 */
using System;
using System.Windows.Input;

using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Controls;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Options;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice
{
    /// <summary>
    /// Subclasses supply GetModelType and wrap their own connection part on top of the shared name,
    /// enabled state and options.
    /// </summary>
    public abstract class ExecutingDeviceBaseVM : LoadToIPRAbstract<IPR_ExecutingDeviceBase>
    {
        ServerClientVM _server;
        protected bool _isBusy;
        /// <summary>
        /// Cached results of comparing the New* value with the current one. Both setters of each
        /// pair recompute them, so the flags stay correct whichever side changes.
        /// </summary>
        protected bool _isIsEnabledEdited;
        protected bool _newIsEnabled;
        protected bool _isNameEdited;
        protected string _newName;

        public ExecutingDeviceBaseVM(IPR_ExecutingDeviceBase execdevice, ServerClientVM server)
            : base(execdevice)
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;
        }

        /// <summary>
        /// OptionsVM is created only when the device arrives with Options. Otherwise it stays null,
        /// and every later use of it checks for that.
        /// </summary>
        protected override void Init(IPR_ExecutingDeviceBase execdevice)
        {
            base.Init(execdevice);

            if (execdevice.Options != null)
            {
                OptionsVM = new IPR_ExecutingDeviceOptionsVM(execdevice.Options);
                OptionsVM.IsNotEqualChanged += new EventHandler(OnIsNotEqualChange);
            }
        }


        public ServerClientVM Server { get { return _server; } }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy)
                    return;

                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }


        public bool IsActive
        {
            get { return _ipr.IsActive; }
            protected set
            {
                if (_ipr.IsActive == value)
                    return;

                _ipr.IsActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        public string ID
        {
            get { return _ipr.Id; }
            protected set
            {
                if (_ipr.Id == value)
                    return;

                _ipr.Id = value;
                OnPropertyChanged("ID");
            }
        }

        public IPR_ExecutingDeviceType Type
        {
            get { return _ipr.Type; }
            protected set
            {
                if (_ipr.Type == value)
                    return;

                _ipr.Type = value;
                OnPropertyChanged("Type");
                OnPropertyChanged("IsNetwork");
                OnPropertyChanged("IsComPort");
            }
        }

        /// <summary>
        /// Subclasses return the model of their own connection part; ModelType exposes it as
        /// object.
        /// </summary>
        protected abstract object GetModelType();
        public virtual object ModelType { get { return GetModelType(); } }

        public bool IsNetwork { get { return (Type == IPR_ExecutingDeviceType.Network); } }
        public bool IsComPort { get { return (Type == IPR_ExecutingDeviceType.Comport); } }


        public bool IsEnabled
        {
            get { return _ipr.IsEnabled; }
            protected set
            {
                if (_ipr.IsEnabled == value)
                    return;

                _ipr.IsEnabled = value;


                // Recomputed here as well as in NewIsEnabled, because a server update can make the
                // current value match an unsaved edit. For example, with NewIsEnabled = false,
                // IsEnabled going from true to false clears the flag.
                _isIsEnabledEdited = !(IsEnabled == NewIsEnabled);

                OnPropertyChanged("IsEnabled");
                IsNotEqualRefresh();
            }
        }

        public bool NewIsEnabled
        {
            get { return _newIsEnabled; }
            set
            {
                if (_newIsEnabled == value)
                    return;

                _newIsEnabled = value;

                _isIsEnabledEdited = !(IsEnabled == NewIsEnabled);

                OnPropertyChanged("NewIsEnabled");
                IsNotEqualRefresh();
            }
        }

        public string Name
        {
            get { return _ipr.Name; }
            protected set
            {
                if (_ipr.Name == value)
                    return;

                _ipr.Name = value;


                // Uses string inequality, so null against an empty string counts as edited.
                _isNameEdited = (Name != NewName);

                OnPropertyChanged("Name");
                IsNotEqualRefresh();
            }
        }

        public string NewName
        {
            get { return _newName; }
            set
            {
                if (_newName == value)
                    return;

                _newName = value;

                _isNameEdited = (Name != NewName);
                OnPropertyChanged("NewName");
                IsNotEqualRefresh();
            }
        }

        public IPR_ExecutingDeviceOptionsVM OptionsVM { get; protected set; }

        /// <summary>
        /// True when the name or enabled state is edited or the options differ. Subclasses add
        /// their own parameter view model to this check.
        /// </summary>
        public override bool IsNotEqual
        {
            get 
            { 
                if (_isNameEdited || _isIsEnabledEdited)
                    return true;

                if ((OptionsVM != null) && OptionsVM.IsNotEqual)
                    return true;

                return false; 
            }
        }

        protected void OnIsNotEqualChange(object sender, EventArgs e)
        {
            IsNotEqualRefresh();
        }


        /// <summary>
        /// ID and Type are always copied. The other fields are copied only when the server marked
        /// them as set.
        /// </summary>
        public override void Load(IPR_ExecutingDeviceBase execdevice)
        {
            ID = execdevice.Id;
            Type = execdevice.Type;

            if (execdevice.__isset.name)
                Name = NewName = execdevice.Name;

            if (execdevice.__isset.isActive)
                IsActive = execdevice.IsActive;

            if (execdevice.__isset.isEnabled)
                IsEnabled = NewIsEnabled = execdevice.IsEnabled;

            // Options from the server are ignored when no OptionsVM was created in Init.
            if (execdevice.__isset.options && (OptionsVM != null))
                OptionsVM.Load(execdevice.Options);
        }

        /// <summary>
        /// Id and Type are always filled so the server can identify the device. With onlyChanges =
        /// true, Name and IsEnabled are sent only when they differ. For example, Name "A", NewName
        /// "B" and matching enabled values give a request with just Id, Type and Name "B".
        /// </summary>
        public override IPR_ExecutingDeviceBase ToIPR(bool onlyChanges)
        {
            var ipr = new IPR_ExecutingDeviceBase();
            ipr.Id = ID;
            ipr.Type = Type;

            if (!onlyChanges || (Name != NewName))
                ipr.Name = NewName;

            if (!onlyChanges || (IsEnabled != NewIsEnabled))
                ipr.IsEnabled = NewIsEnabled;

            if (OptionsVM != null)
                ipr.Options = OptionsVM.ToIPR(true);

            return ipr;
        }


        ICommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (_cancelToCurrentCommand == null)
                {
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                }

                return _cancelToCurrentCommand;
            }
        }
        /// <summary>
        /// Resets the New* values through their setters, which clears the edited flags. The final
        /// refresh also covers options, whose reset raises its own event.
        /// </summary>
        public override void CancelToCurrent()
        {
            NewName = Name;
            NewIsEnabled = IsEnabled;

            if (OptionsVM != null)
                OptionsVM.CancelToCurrent();

            IsNotEqualRefresh();
        }

        private DelegateCommand _asyncChangeParamCommand;

        public ICommand AsyncChangeParamCommand
        {
            get
            {
                if (_asyncChangeParamCommand == null)
                {
                    _asyncChangeParamCommand = new DelegateCommand(AsyncChangeParam);
                }

                return _asyncChangeParamCommand;
            }
        }
        public void AsyncChangeParam()
        {
            System.Threading.Thread t = new System.Threading.Thread(ChangeParam);
            t.Start();
        }
        /// <summary>
        /// Requires the EXECUTING_DEVICE_CONFIG privilege. It sends ToIPR(true), so only values
        /// that differ from the current ones go to the server. IsBusy is cleared in finally whether
        /// the call succeeds or fails.
        /// </summary>
        public void ChangeParam()
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_DEVICE_CONFIG)
                {
                    Log.Warn("Не хватает прав для изменения настроек устройства");
                    JournalList.Warning("Не хватает прав для изменения настроек устройства", true);
                    return;
                }
                IsBusy = true;

                var service = Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                {
                    service.ChangeExecutingDevice(ToIPR(true));
                });
            }
            catch (IPRThrift.IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время изменения настроек устройства. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время изменения настроек устройства. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время изменения настроек устройства. " + ex.Message);
                JournalList.Error("Ошибка во время изменения настроек устройства. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }


        private DelegateCommand _confirmRemoveCommand;

        public ICommand ConfirmRemoveCommand
        {
            get
            {
                if (_confirmRemoveCommand == null)
                {
                    _confirmRemoveCommand = new DelegateCommand(ConfirmRemove);
                }

                return _confirmRemoveCommand;
            }
        }
        /// <summary>
        /// Shows a confirmation with the device name; only an OK result starts removal on a new
        /// thread.
        /// </summary>
        public void ConfirmRemove()
        {
            var result = ConfirmCheckBoxWindow.Show("Внимание " + Name + " будет удалено!",
                "Подтверждение", "", false, false, false);

            if (result.Result == System.Windows.MessageBoxResult.OK)
                AsyncRemoveFromServer();
        }
        public void AsyncRemoveFromServer()
        {
            System.Threading.Thread t = new System.Threading.Thread(RemoveFromServer);
            t.Start();
        }
        /// <summary>
        /// Opens a session and runs the removal inside it; the overload does the privilege check
        /// and the actual call.
        /// </summary>
        public void RemoveFromServer()
        {
            var service = Server.ThriftServiceManager.CreateNewSession();
            service.Execute(() =>
            {
                RemoveFromServer(service);
            });
        }
        /// <summary>
        /// Takes an already opened service, so a caller inside a session can remove the device with
        /// it. Errors are caught and journaled here and are not passed on.
        /// </summary>
        public void RemoveFromServer(ThriftService openedservice)
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_DEVICE_CONFIG)
                {
                    Log.Warn("Не хватает прав для удаления устройства");
                    JournalList.Warning("Не хватает прав для удаления устройства", true);
                    return;
                }
                IsBusy = true;

                Server.ThriftServiceManager.CreateNewSession();
                openedservice.RemoveExecutingDevice(ID);
            }
            catch (IPRThrift.IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время удаления устройства. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время удаления устройства. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время удаления устройства. " + ex.Message);
                JournalList.Error("Ошибка во время удаления устройства. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }



        DelegateCommand<bool> _asyncSetIsEnabledOnServerCommand;

        public ICommand AsyncSetIsEnabledOnServerCommand
        {
            get
            {
                if (_asyncSetIsEnabledOnServerCommand == null)
                {
                    _asyncSetIsEnabledOnServerCommand = new DelegateCommand<bool>(AsyncSetIsEnabledOnServer);
                }

                return _asyncSetIsEnabledOnServerCommand;
            }
        }
        /// <summary>
        /// The value is captured by the lambda so the worker thread sends the state that was
        /// requested.
        /// </summary>
        public void AsyncSetIsEnabledOnServer(bool value)
        {
            var thr = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    SetIsEnabledOnServer(value);
                }));
            thr.Start();
        }
        /// <summary>
        /// Sends a minimal request holding only Id, Type and the new enabled state. It does not
        /// change IsEnabled or NewIsEnabled.
        /// </summary>
        public void SetIsEnabledOnServer(bool value)
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_DEVICE_CONFIG)
                {
                    Log.Warn("Не хватает прав для изменения настроек устройства");
                    JournalList.Warning("Не хватает прав для изменения настроек устройства", true);
                    return;
                }
                IsBusy = true;

                var ipr = new IPR_ExecutingDeviceBase();
                ipr.Id = ID;
                ipr.Type = Type;
                ipr.IsEnabled = value;

                var service = Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                {
                    service.ChangeExecutingDevice(ipr);
                });
            }
            catch (IPRThrift.IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время изменения настроек устройства. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время изменения настроек устройства. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время изменения настроек устройства. " + ex.Message);
                JournalList.Error("Ошибка во время изменения настроек устройства. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }



    /// <summary>
    /// Maps Network to NetworkDeviceVM and Comport to ComPortDeviceVM; any other type returns null.
    /// A null server is rejected by the base constructor.
    /// </summary>
    public static class ExecutingDeviceFactory
    {
        public static ExecutingDeviceBaseVM CreateDevice(IPR_ExecutingDeviceBase execdev, ServerClientVM server)
        {
            if (execdev == null)
                throw new ArgumentNullException("execdev");

            switch (execdev.Type)
            {
                case IPR_ExecutingDeviceType.Network:
                    return new NetworkDeviceVM(execdev, server);

                case IPR_ExecutingDeviceType.Comport:
                    return new ComPortDeviceVM(execdev, server);
                default:
                    return null;
            }
        }
    }
}

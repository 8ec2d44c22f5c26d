/*
 * Base view model for an execution condition. It keeps the server's current values in the wrapped
 * IPR_ExecutingCondition and the user's edits in the New fields, flags each difference, and
 * announces it through IsNotEqual and IsNotEqualChanged. The constructor stores the record and
 * loads it; Load can later apply further records, ToIPR turns the pending values into a full or
 * changes-only record, and CancelToCurrent discards edits. Add, change and remove each start a
 * thread, open a new Thrift session, check the user's configuration privilege and send the
 * request. IsBusy is held true during the call, and failures are logged rather than thrown.
 */
using System;
using System.Threading;
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Device;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingCondition
{
    public abstract class ExecutingConditionBaseVM : ViewModelBaseNoDisposable
    {
        private ServerClientVM _server;

        protected bool _isServerCreated;
        /// <summary>
        /// In this class this is only a mark that the UI can set; CancelToCurrentBase clears it.
        /// </summary>
        protected bool _isToRemoveFromServer;

        #region Поля параметров

        /// <summary>
        /// Holds the current values. The properties without "New" read and write this object
        /// directly, while the New fields hold pending edits.
        /// </summary>
        protected IPR_ExecutingCondition _ipr_execcondition;

        protected bool _isIsEnabledEdited;
        protected bool _newIsEnabled;

        protected bool _isNameEdited;
        protected string _newName;

        protected bool _isBusy;

        #endregion

        #region КОНСТРУКТОР

        public ExecutingConditionBaseVM(IPR_ExecutingCondition execcondition, ServerClientVM server, bool isServerCreated)
        {
            // Both arguments are checked before Load uses them.
            if (server == null)
                throw new ArgumentNullException("server");
            _server = server;
            if (execcondition == null)
                throw new ArgumentNullException("execcondition");

            IsServerCreated = isServerCreated;
            // Load receives the same object that is stored here, so the current-value setters
            // compare against themselves and return early. Only the New fields and the edited
            // flags actually change on this first load.
            _ipr_execcondition = execcondition;

            DescriptionName = "ExecutingConditionBaseVM";

            // Load is virtual, so a derived override runs here, before the derived class's own
            // constructor body.
            Load(execcondition);
        }

        #endregion

        #region СВОЙСТВА базовые

        public ServerClientVM Server
        {
            get { return _server; }
        }

        /// <summary>
        /// Derived types can override this to report invalid settings; the base never reports an
        /// error.
        /// </summary>
        public virtual bool IsError
        {
            get { return false; }
        }

        public string DescriptionName { get; protected set; }

        public bool IsServerCreated
        {
            get { return _isServerCreated; }
            protected set
            {
                if (_isServerCreated == value)
                    return;
                _isServerCreated = value;
                OnPropertyChanged("IsServerCreated");
            }
        }

        public bool IsToRemoveFromServer
        {
            get { return _isToRemoveFromServer; }
            set
            {
                if (_isToRemoveFromServer == value)
                    return;
                _isToRemoveFromServer = value;
                OnPropertyChanged("IsToRemoveFromServer");
            }
        }

        public string ID
        {
            get { return _ipr_execcondition.Id; }
            protected set
            {
                if (_ipr_execcondition.Id == value)
                    return;
                _ipr_execcondition.Id = value;
                OnPropertyChanged("ID");
            }
        }

        public IPR_ExecutingConditionType Type
        {
            get { return _ipr_execcondition.Type; }
            protected set
            {
                if (_ipr_execcondition.Type == value)
                    return;
                _ipr_execcondition.Type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Setting either IsEnabled or NewIsEnabled recomputes the shared edited flag and refreshes
        /// IsNotEqual. Name and NewName follow the same pattern.
        /// </summary>
        public bool IsEnabled
        {
            get { return _ipr_execcondition.IsEnabled; }
            protected set
            {
                if (_ipr_execcondition.IsEnabled == value)
                    return;
                _ipr_execcondition.IsEnabled = value;
                _isIsEnabledEdited = IsEnabled != NewIsEnabled;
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
                _isIsEnabledEdited = IsEnabled != NewIsEnabled;
                OnPropertyChanged("NewIsEnabled");
                IsNotEqualRefresh();
            }
        }

        public string Name
        {
            get { return _ipr_execcondition.Name; }
            protected set
            {
                if (_ipr_execcondition.Name == value)
                    return;
                _ipr_execcondition.Name = value;
                _isNameEdited = Name != NewName;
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
                _isNameEdited = Name != NewName;
                OnPropertyChanged("NewName");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Raises both the binding notification and the IsNotEqualChanged event, so views and code
        /// subscribers learn of the edit state through one call.
        /// </summary>
        protected void IsNotEqualRefresh()
        {
            OnPropertyChanged("IsNotEqual");
            OnIsNotEqualChanged(new EventArgs());
        }

        /// <summary>
        /// Derived classes override this to add their own edited flags, combining them with
        /// IsNotEqualBase.
        /// </summary>
        public virtual bool IsNotEqual
        {
            get { return IsNotEqualBase; }
        }

        public bool IsNotEqualBase
        {
            get { return _isNameEdited || _isIsEnabledEdited; }
        }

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

        #endregion

        #region СОБЫТИЯ и переключатели

        public event EventHandler IsNotEqualChanged;

        protected void OnIsNotEqualChanged(EventArgs e)
        {
            // Handlers run synchronously on the thread that changed the value.
            if (IsNotEqualChanged != null)
                IsNotEqualChanged(this, e);
        }

        #endregion

        #region Инициализация

        public virtual void Load(IPR_ExecutingCondition execcondition)
        {
            LoadBase(execcondition);
        }

        protected void LoadBase(IPR_ExecutingCondition execcondition)
        {
            // Id and Type are copied unconditionally, without checking their __isset flags.
            ID = execcondition.Id;
            Type = execcondition.Type;

            // NewIsEnabled is assigned before IsEnabled. When a different record object is loaded,
            // both sides end up equal and the flag ends up false; the same holds for Name below.
            if (execcondition.__isset.isEnabled)
                IsEnabled = NewIsEnabled = execcondition.IsEnabled;

            if (execcondition.__isset.name)
                Name = NewName = execcondition.Name;
        }

        #endregion

        public virtual IPR_ExecutingCondition ToIPR(bool onlyChanges)
        {
            return ToIPRBase(onlyChanges);
        }

        protected IPR_ExecutingCondition ToIPRBase(bool onlyChanges)
        {
            var execcondition = new IPR_ExecutingCondition();

            // Id and Type are always included so the server can match the record, even when only
            // changes are sent.
            execcondition.Id = ID;
            execcondition.Type = Type;

            if (!onlyChanges || Name != NewName)
                execcondition.Name = NewName;
            if (!onlyChanges || IsEnabled != NewIsEnabled)
                execcondition.IsEnabled = NewIsEnabled;

            return execcondition;
        }

        #region ПРИКАЗЫ

        private DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                // Each command is created on first access and reused afterwards.
                if (_cancelToCurrentCommand == null)
                {
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                }
                return _cancelToCurrentCommand;
            }
        }

        public virtual void CancelToCurrent()
        {
            CancelToCurrentBase();

            // Called even when no value changed, so IsNotEqual listeners are refreshed once more.
            IsNotEqualRefresh();
        }

        protected void CancelToCurrentBase()
        {
            NewName = Name;
            NewIsEnabled = IsEnabled;

            // Cancelling also withdraws any pending removal mark.
            IsToRemoveFromServer = false;
        }

        private DelegateCommand _asyncAddToServerCommand;
        public ICommand AsyncAddToServerCommand
        {
            get
            {
                if (_asyncAddToServerCommand == null)
                {
                    _asyncAddToServerCommand = new DelegateCommand(AsyncAddToServer);
                }
                return _asyncAddToServerCommand;
            }
        }

        public void AsyncAddToServer()
        {
            // The server call runs on its own new thread, so the calling UI thread is not blocked.
            var thr = new Thread(AddToServer);
            thr.Start();
        }

        public void AddToServer()
        {
            var service = Server.ThriftServiceManager.CreateNewSession();
            // The session is opened here, and the actual work runs inside Execute with that
            // session.
            service.Execute(() => AddToServer(service));
        }

        public void AddToServer(ThriftService openedservice)
        {
            try
            {
                // Without the reaction-configuration privilege the method logs a warning and
                // returns. The finally block still runs on that return and sets IsBusy false.
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG)
                {
                    Log.Warn("Не хватает прав для добавления условия");
                    JournalList.Warning("Не хватает прав для добавления условия", true);
                    return;
                }
                IsBusy = true;

                // A fresh GUID replaces the ID before the full record is built, so the server
                // receives the new identifier and this object keeps it.
                ID = Guid.NewGuid().ToString();
                var execcond = ToIPR(false);

                openedservice.AddExecutingCondition(execcond);
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время добавления условия. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время добавления условия. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время добавления условия. " + ex.Message);
                JournalList.Error("Ошибка во время добавления условия. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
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
            var thr = new Thread(ChangeParam);
            thr.Start();
        }

        public void ChangeParam()
        {
            var service = Server.ThriftServiceManager.CreateNewSession();
            service.Execute(() => ChangeParam(service));
        }

        public void ChangeParam(ThriftService openedservice)
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG)
                {
                    Log.Warn("Не хватает прав для изменения настроек условия");
                    JournalList.Warning("Не хватает прав для изменения настроек условия", true);
                    return;
                }
                IsBusy = true;

                // Only the changed fields are sent, plus Id and Type.
                var execcond = ToIPR(true);

                openedservice.ChangeExecutingCondition(execcond);
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время изменения настроек условия. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время изменения настроек условия. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время изменения настроек условия. " + ex.Message);
                JournalList.Error("Ошибка во время изменения настроек условия. " + ex.Message, true);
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

        public void ConfirmRemove()
        {
            // The dialog is shown on the calling thread, and removal starts only when the result
            // is OK.
            var confwin = ConfirmCheckBoxWindow.Show("Внимание " + Name + " будет удален!", "Подтверждение", "", false, false, false);

            if (confwin.Result == System.Windows.MessageBoxResult.OK)
            {
                AsyncRemoveFromServer();
            }
        }

        public void AsyncRemoveFromServer()
        {
            var thr = new Thread(RemoveFromServer);
            thr.Start();
        }

        public void RemoveFromServer()
        {
            var service = Server.ThriftServiceManager.CreateNewSession();
            service.Execute(() => RemoveFromServer(service));
        }

        public void RemoveFromServer(ThriftService openedservice)
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG)
                {
                    Log.Warn("Не хватает прав для удаления условия");
                    JournalList.Warning("Не хватает прав для удаления условия", true);
                    return;
                }

                IsBusy = true;

                // The ID alone identifies the condition to remove.
                openedservice.RemoveExecutingCondition(ID);
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время удаления условия. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время удаления условия. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время удаления условия. " + ex.Message);
                JournalList.Error("Ошибка во время удаления условия. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}

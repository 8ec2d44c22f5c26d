using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Device;
using System;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    /// <summary>
    /// Класс ViewModel для работы с объектом действия IPR_ExecutingAction
    /// </summary>
    public abstract class ExecutingActionBaseVM : ViewModelBaseNoDisposable
    {
        #region Поля
        /// <summary>
        /// Ссылка на объект сервер
        /// </summary>
        private ServerClientVM _server;
        /// <summary>
        /// Действия только созданно на клиенте
        /// </summary>
        protected bool _isServerCreated;
        /// <summary>
        /// Удалить действие с сервера
        /// </summary>
        protected bool _isToRemoveFromServer;

        /// <summary>
        /// Объект действия IPR_ExecutingAction, который в VM
        /// </summary>
        protected IPR_ExecutingAction _ipr_execaction;

        /// <summary>
        /// Включенность действия было изменено
        /// </summary>
        protected bool _isIsEnabledEdited;
        /// <summary>
        /// Новая включенность действия
        /// </summary>
        protected bool _newIsEnabled;
        /// <summary>
        /// Название действия было отреадктировано
        /// </summary>
        protected bool _isNameEdited;
        /// <summary>
        /// Новое название действия
        /// </summary>
        protected string _newName;

        /// <summary>
        /// Признак, что выполняется некая операция и следует блокировать контроллы
        /// </summary>
        protected bool _isBusy;
        #endregion


        #region Конструктор
        /// <summary>
        /// Конструктор ExecutingActionBaseVM
        /// </summary>
        /// <param name="server">Объект сервер</param>
        public ExecutingActionBaseVM(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
        {
            // The server is stored before Load runs, because derived Load overrides can reach
            // Server (ActionGateVM looks up devices through it).
            if (server == null) throw new ArgumentNullException("server");
            _server = server;

            // The execaction is checked and stored before Load, because every property setter that
            // Load uses reads and writes _ipr_execaction.
            if (execaction == null) throw new ArgumentNullException("execaction");
            IsServerCreated = isServerCreated;
            // The VM wraps this same object rather than a copy, so the accepted values live in the
            // caller's IPR_ExecutingAction.
            _ipr_execaction = execaction;

            DescriptionName = "ExecutingActionBaseVM";

            // Load is virtual and is called from the base constructor. An override therefore runs
            // before the derived constructor body, although derived field initializers have
            // already run.
            Load(execaction);
        }
        #endregion


        #region Публичные свойства
        /// <summary>
        /// Сервер в котором находится действие
        /// </summary>
        public ServerClientVM Server
        {
            get { return _server; }
        }

        /// <summary>
        /// Действия только созданно на клиенте
        /// </summary>
        public bool IsServerCreated
        {
            get => _isServerCreated;
            protected set
            {
                // Setting the same value returns early, so no notification and no
                // IsNotEqualRefresh happen.
                if (_isServerCreated == value) return;
                _isServerCreated = value;
                OnPropertyChanged(nameof(IsServerCreated));
                // IsNotEqualRefresh is raised so that listeners re-read the change state whenever
                // the creation flag changes.
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Действие есть не корректное
        /// </summary>
        public virtual bool IsError => false;

        /// <summary>
        /// Описание действия
        /// </summary>
        public string DescriptionName { get; protected set; }

        /// <summary>
        /// Удалить действие с сервера
        /// </summary>
        public bool IsToRemoveFromServer
        {
            get => _isToRemoveFromServer;
            set
            {
                if (_isToRemoveFromServer == value) return;
                _isToRemoveFromServer = value;
                OnPropertyChanged(nameof(IsToRemoveFromServer));
            }
        }

        /// <summary>
        /// Уникальный ID действия (IPR_ExecutingAction.Id)
        /// </summary>
        public string ID
        {
            // The ID is read from and written to the wrapped Thrift object, not to a separate
            // field.
            get { return _ipr_execaction.Id; }
            protected set
            {
                if (_ipr_execaction.Id == value) return;
                _ipr_execaction.Id = value;
                OnPropertyChanged(nameof(ID));
            }
        }

        /// <summary>
        /// Тип действия
        /// </summary>
        public IPR_ExecutingActionType Type
        {
            get { return _ipr_execaction.Type; }
            protected set
            {
                if (_ipr_execaction.Type == value) return;
                _ipr_execaction.Type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// Включено действие
        /// </summary>
        public bool IsEnabled
        {
            get { return _ipr_execaction.IsEnabled; }
            // The protected setter changes the accepted (server-side) value. After it, the edit
            // flag is recomputed against the pending NewIsEnabled.
            protected set
            {
                if (_ipr_execaction.IsEnabled == value) return;
                _ipr_execaction.IsEnabled = value;
                // The edit flag is true only while the accepted and pending values differ. Setting
                // both to the same value clears it.
                _isIsEnabledEdited = !(IsEnabled == NewIsEnabled);
                OnPropertyChanged(nameof(IsEnabled));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новое значение включенности действия
        /// </summary>
        public bool NewIsEnabled
        {
            get { return _newIsEnabled; }
            set
            {
                if (_newIsEnabled == value) return;
                _newIsEnabled = value;
                // The user-facing pending value only marks an edit. The accepted IsEnabled stays
                // as it was until a reload.
                _isIsEnabledEdited = !(IsEnabled == NewIsEnabled);
                OnPropertyChanged(nameof(NewIsEnabled));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Название действия
        /// </summary>
        public string Name
        {
            get { return _ipr_execaction.Name; }
            protected set
            {
                if (_ipr_execaction.Name == value) return;
                _ipr_execaction.Name = value;
                // The flag uses string inequality, so null and "" count as different names.
                _isNameEdited = (Name != NewName);
                OnPropertyChanged(nameof(Name));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новое название действия
        /// </summary>
        public string NewName
        {
            get { return _newName; }
            set
            {
                if (_newName == value) return;
                _newName = value;
                // The flag uses the same comparison as the Name setter, so editing back to the
                // accepted name clears it.
                _isNameEdited = (Name != NewName);
                OnPropertyChanged(nameof(NewName));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Внутренний метод, для вызова события <see cref="IsNotEqualChanged"/>
        /// </summary>
        protected void IsNotEqualRefresh()
        {
            // A change notification is raised for IsNotEqual, and IsNotEqualChanged is also fired
            // for code subscribed to the event.
            OnPropertyChanged(nameof(IsNotEqual));
            OnIsNotEqualChanged(new EventArgs());
        }
        /// <summary>
        /// Одинаковы ли значения стеклянных полей и не стеклянных
        /// </summary>
        /// <returns>true - да, false - нет</returns>
        public virtual bool IsNotEqual { get { return IsNotEqualBase; } }
        /// <summary>
        /// Базовый метод <see cref="IsNotEqual"/>
        /// </summary>
        public bool IsNotEqualBase => _isNameEdited || _isIsEnabledEdited;

        /// <summary>
        /// Признак IsBusy не обязательно свидетельствует о том, что выполняется команда
        /// -- в некоторых сценариях свойство IsBusy просто анализируется как условие 
        /// выполнения команды.
        /// --Если IsBusy "закрыт", в представлении соответственно отключаются элементы управления,
        /// например кнопка "OK" в окне диалога.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // IsBusy is set and cleared from the worker threads started by the Async* methods,
                // so its PropertyChanged is raised on those threads.
                return _isBusy;
            }
            set
            {
                if (value == _isBusy)
                    return;

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        #endregion


        #region Свойство INotifyPropertyChanged
        /// <summary>
        /// Событие, когда меняются данные в VM ViewModelBase и в самом IPR_ExecutingAction
        /// </summary>
        public event EventHandler IsNotEqualChanged;

        /// <summary>
        /// The handler field is read once for the null check and once for the call.
        /// </summary>
        protected void OnIsNotEqualChanged(EventArgs e)
        {
            if (IsNotEqualChanged != null)
                IsNotEqualChanged(this, e);
        }

        /// <summary>
        /// Внутренний метод, для вызова события <see cref="IsNotEqualChanged"/>
        /// </summary>
        protected void OnIsNotEqualChange(object sender, EventArgs e)
        {
            IsNotEqualRefresh();
        }
        #endregion


        #region Публичные методы
        /// <summary>
        /// Заполняет объект класса ExecutingActionBaseVM из объекта IPR_ExecutingAction
        /// </summary>
        /// <param name="execaction">Объект IPR_ExecutingAction</param>
        public virtual void Load(IPR_ExecutingAction execaction)
        {
            LoadBase(execaction);
        }
        /// <summary>
        /// Базовый метод <see cref="Load(IPR_ExecutingAction)"/>
        /// </summary>
        protected void LoadBase(IPR_ExecutingAction execaction)
        {
            // During construction execaction is the wrapped object itself, so these setters see
            // equal values and return without notifying.
            ID = execaction.Id;
            Type = execaction.Type;
            // Only fields the Thrift object marks as set are loaded. Unset fields keep their
            // current VM values.
            if (execaction.__isset.isEnabled == true)
                IsEnabled = NewIsEnabled = execaction.IsEnabled;
            if (execaction.__isset.name == true)
                Name = NewName = execaction.Name;
        }


        /// <summary>
        /// Собирает объект IPR_ExecutingAction для отправки на сервер
        /// </summary>
        /// <param name="onlyChanges">В результирующий список включать только изменения (true) или нет</param>
        /// <returns>Объект IPR_ExecutingAction</returns>
        public virtual IPR_ExecutingAction ToIPR(bool onlyChanges)
        {
            // Derived classes override this to append their own sub-structure.
            return ToIPRBase(onlyChanges);
        }
        /// <summary>
        /// Базовый метод <see cref="ToIPR(bool)"/>
        /// </summary>
        protected IPR_ExecutingAction ToIPRBase(bool onlyChanges)
        {
            // A fresh Thrift object is built, so only the fields assigned below are flagged as set
            // and sent.
            IPR_ExecutingAction execaction = new IPR_ExecutingAction();
            // Id and Type are always sent, so the server can identify the action even when nothing
            // else changed.
            execaction.Id = ID;
            execaction.Type = Type;
            // With onlyChanges, an unchanged name is left unset. For example, if only IsEnabled
            // changed, the message carries Id, Type and IsEnabled.
            if (onlyChanges == false || Name != NewName)
                execaction.Name = NewName;

            // The pending value is sent, not the accepted one. The accepted IsEnabled is only
            // updated by a later Load.
            if (onlyChanges == false || IsEnabled != NewIsEnabled)
                execaction.IsEnabled = NewIsEnabled;

            return execaction;
        }
        #endregion


        #region Команда отмены изменений CancelToCurrentCommand
        /// <summary>
        /// Команда вызывающие метод <see cref="CancelToCurrent"/>
        /// </summary>
        public System.Windows.Input.ICommand CancelToCurrentCommand
        {
            get
            {
                // The command is created lazily once and then reused, so bindings always get the
                // same instance.
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);

                return _cancelToCurrentCommand;
            }
        }
        /// <summary>
        /// Поле для <see cref="CancelToCurrentCommand"/>
        /// </summary>
        private DelegateCommand _cancelToCurrentCommand;

        /// <summary>
        /// Метод возвращает значения до редактирования
        /// </summary>
        public virtual void CancelToCurrent()
        {
            // The explicit refresh covers the case where no setter fired because nothing was
            // edited.
            CancelToCurrentBase();
            IsNotEqualRefresh();
        }
        /// <summary>
        /// Базовый метод <see cref="CancelToCurrent"/>
        /// </summary>
        protected void CancelToCurrentBase()
        {
            // Pending values are reset to the accepted ones, which clears each edit flag through
            // the setters.
            NewName = Name;
            NewIsEnabled = IsEnabled;
            // Cancelling also withdraws a pending removal mark.
            IsToRemoveFromServer = false;
        }
        #endregion


        #region Команда добавления действия на сервер AsyncAddToServerCommand
        /// <summary>
        /// Команда вызывающие метод <see cref="AsyncAddToServer"/>
        /// </summary>
        public System.Windows.Input.ICommand AsyncAddToServerCommand
        {
            get
            {
                if (_asyncAddToServerCommand == null)
                    _asyncAddToServerCommand = new DelegateCommand(AsyncAddToServer);

                return _asyncAddToServerCommand;
            }
        }
        /// <summary>
        /// Поле для <see cref="AsyncAddToServerCommand"/>
        /// </summary>
        private DelegateCommand _asyncAddToServerCommand;
        /// <summary>
        /// Метод создает поток и запускает его там <see cref="AddToServer()"/>
        /// </summary>
        public void AsyncAddToServer()
        {
            // Each call starts its own thread, so repeated clicks can run several adds at once.
            System.Threading.Thread thr = new System.Threading.Thread(AddToServer);
            thr.Start();
        }

        /// <summary>
        /// Добавляет действие на сервер
        /// </summary>
        public void AddToServer()
        {
            // Each operation opens its own Thrift session and runs the work inside thrift.Execute.
            ThriftService thrift = Server.ThriftServiceManager.CreateNewSession();

            System.Action action = delegate
            {
                AddToServer(thrift);
            };

            thrift.Execute(action);
        }

        /// <summary>
        /// Добавляет действие на сервер
        /// </summary>
        public void AddToServer(ThriftService openedservice)
        {
            try
            {
                // Without the configuration privilege the operation is logged and journaled and
                // returns. The finally block still runs and leaves IsBusy false.
                if (Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG == false)
                {
                    Log.Warn("Не хватает прав для добавления действия");
                    this.JournalList.Warning("Не хватает прав для добавления действия", true);
                    return;
                }

                // IsBusy is raised only after the rights check passes.
                IsBusy = true;

                // A new GUID is assigned before sending, so the added action always gets a
                // client-generated ID, replacing any ID it had.
                ID = Guid.NewGuid().ToString();
                // A full object is sent (onlyChanges false), because the server has nothing to
                // diff against.
                openedservice.AddExecutingAction(ToIPR(false));
            }
            catch (IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время добавления действия. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время добавления действия. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время добавления действия. " + ex.Message);
                this.JournalList.Error("Ошибка во время добавления действия. " + ex.Message, true);
            }
            finally
            {
                // IsBusy is cleared on every path, including failure and the early rights return.
                IsBusy = false;
            }
        }
        #endregion


        #region Команда изменения действия на сервере AsyncChangeParamCommand
        /// <summary>
        /// Команда вызывающие метод <see cref="AsyncChangeParam"/>
        /// </summary>
        public System.Windows.Input.ICommand AsyncChangeParamCommand
        {
            get
            {
                if (_asyncChangeParamCommand == null)
                    _asyncChangeParamCommand = new DelegateCommand(AsyncChangeParam);

                return _asyncChangeParamCommand;
            }
        }
        /// <summary>
        /// Поле для <see cref="AsyncChangeParamCommand"/>
        /// </summary>
        private DelegateCommand _asyncChangeParamCommand;
        /// <summary>
        /// Изменяет параметры действия
        /// Создает поток и запускает его там <see cref="ChangeParam()"/>
        /// </summary>
        public void AsyncChangeParam()
        {
            // The change runs on a new background thread, so the UI is not blocked during the
            // call.
            System.Threading.Thread thr = new System.Threading.Thread(ChangeParam);
            thr.Start();
        }

        /// <summary>
        /// Изменяет параметры действия
        /// </summary>
        public void ChangeParam()
        {
            ThriftService thrift = Server.ThriftServiceManager.CreateNewSession();

            System.Action action = delegate
            {
                ChangeParam(thrift);
            };

            thrift.Execute(action);
        }

        /// <summary>
        /// Изменяет параметры действия
        /// </summary>
        public void ChangeParam(ThriftService openedservice)
        {
            try
            {
                if (Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG == false)
                {
                    Log.Warn("Не хватает прав для изменения настроек");
                    this.JournalList.Warning("Не хватает прав для изменения настроек", true);
                    return;
                }

                IsBusy = true;

                // Only the differing fields plus Id and Type are sent (see ToIPRBase). Accepted
                // values are not updated here.
                openedservice.ChangeExecutingAction(ToIPR(true));
            }
            catch (IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время изменения настроек. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время изменения настроек. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время изменения настроек. " + ex.Message);
                this.JournalList.Error("Ошибка во время изменения настроек. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion


        #region Команда удаления на сервере ConfirmRemoveCommand
        /// <summary>
        /// Команда вызывающие метод <see cref="ConfirmRemove"/>
        /// </summary>
        public System.Windows.Input.ICommand ConfirmRemoveCommand
        {
            get
            {
                if (_confirmRemoveCommand == null)
                    _confirmRemoveCommand = new DelegateCommand(ConfirmRemove);

                return _confirmRemoveCommand;
            }
        }
        /// <summary>
        /// Поле для <see cref="ConfirmRemoveCommand"/>
        /// </summary>
        private DelegateCommand _confirmRemoveCommand;
        /// <summary>
        /// Удаляет действие, спрашивает подтверждения
        /// </summary>
        public void ConfirmRemove()
        {
            // The confirmation dialog is shown on the calling thread before any background work
            // starts.
            var result = ConfirmCheckBoxWindow.Show("Внимание " + Name + " будет удален!", "Подтверждение", "", false, false, false);
            // Only OK leads to removal. Any other result does nothing.
            if (result.Result == System.Windows.MessageBoxResult.OK)
                AsyncRemoveFromServer();
        }


        /// <summary>
        /// Метод создает поток и запускает его там <see cref="RemoveFromServer()"/>
        /// </summary>
        public void AsyncRemoveFromServer()
        {
            System.Threading.Thread thr = new System.Threading.Thread(RemoveFromServer);
            thr.Start();
        }

        /// <summary>
        /// Удаляет действие с сервера
        /// </summary>
        public void RemoveFromServer()
        {
            ThriftService thrift = Server.ThriftServiceManager.CreateNewSession();

            System.Action action = delegate
            {
                RemoveFromServer(thrift);
            };

            thrift.Execute(action);
        }

        /// <summary>
        /// Удаляет действие с сервера
        /// </summary>
        public void RemoveFromServer(ThriftService openedservice)
        {
            try
            {
                if (Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG == false)
                {
                    Log.Warn("Не хватает прав для удаления действия");
                    this.JournalList.Warning("Не хватает прав для удаления действия", true);
                    return;
                }

                IsBusy = true;

                Server.ThriftServiceManager.CreateNewSession();
                // Removal needs only the ID.
                openedservice.RemoveExecutingAction(ID);
            }
            catch (IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время удаления действия. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время удаления действия. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время удаления действия. " + ex.Message);
                this.JournalList.Error("Ошибка во время удаления действия. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion


        #region Команда запуска действия на сервере AsyncExecuteActionCommand
        /// <summary>
        /// Команда вызывающие метод <see cref="AsyncExecuteAction"/>
        /// </summary>
        public System.Windows.Input.ICommand AsyncExecuteActionCommand
        {
            get
            {
                if (_asyncExecuteActionCommand == null)
                    _asyncExecuteActionCommand = new DelegateCommand(AsyncExecuteAction);

                return _asyncExecuteActionCommand;
            }
        }
        /// <summary>
        /// Поле для <see cref="AsyncExecuteActionCommand"/>
        /// </summary>
        private DelegateCommand _asyncExecuteActionCommand;
        /// <summary>
        /// Создает поток и запускает его там <see cref="ExecuteAction()"/>
        /// </summary>
        public void AsyncExecuteAction()
        {
            System.Threading.Thread thr = new System.Threading.Thread(ExecuteAction);
            thr.Start();
        }

        /// <summary>
        /// Запуск действия на сервере
        /// </summary>
        public void ExecuteAction()
        {
            ThriftService thrift = Server.ThriftServiceManager.CreateNewSession();

            System.Action action = delegate
            {
                ExecuteAction(thrift);
            };

            thrift.Execute(action);
        }

        /// <summary>
        /// Запуск действия на сервере
        /// </summary>
        public void ExecuteAction(ThriftService openedservice)
        {
            try
            {
                if (Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG == false)
                {
                    Log.Warn("Не хватает прав для выполнения действия");
                    this.JournalList.Warning("Не хватает прав для выполнения действия", true);
                    return;
                }

                IsBusy = true;

                // The accepted values held in _ipr_execaction are executed, not the pending
                // unsaved edits.
                openedservice.ExecuteAction(_ipr_execaction);
            }
            catch (IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время выполнения действия. Server: " + ex.Mymessage);
                this.JournalList.LevelLog(ex.Level, "Ошибка во время выполнения действия. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время выполнения действия. " + ex.Message);
                this.JournalList.Error("Ошибка во время выполнения действия. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}

/*
 * Holds the editable view model of one executing trigger, which is a named, enableable record that
 * lists condition IDs and action IDs. Load copies the record's values and resolves each listed ID
 * to a condition or action view model through the server view model. It keeps those children as
 * weak references and subscribes to their change events. User edits go into NewName and
 * NewIsEnabled, and recomputed flags feed IsNotEqual so the UI can tell whether anything differs
 * from the server. Add, change and remove each run on a new thread inside one service session.
 * Children are pushed before the trigger record, and failures are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Threading;

using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Device;



using PrideTo.IPRecord.Main.Helpers;

using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using System.Collections.ObjectModel;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger
{
    ////////////////////////////////////////
    #region [.ExecutingTrigger VM.]

    public class ExecutingTriggerVM : ViewModelBaseNoDisposable
    {
        #region [.ctor().]

        /// <summary>
        /// The server must be stored before Load runs, because loading the ID lists looks each ID
        /// up through Server.
        /// </summary>
        public ExecutingTriggerVM(IPR_ExecutingTrigger exectrigger, ServerClientVM server, bool isServerCreated)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            _server = server;


            if (exectrigger == null)
            {
                throw new ArgumentNullException("exectrigger");
            }
            IsServerCreated = isServerCreated;
            // The record must be assigned before Load, since every property setter reads and
            // writes this same object. Because it is the object Load reads from, the Id, Type,
            // Name and IsEnabled setters see equal values and return early. Load therefore mainly
            // fills NewName, NewIsEnabled and the child lists.
            _ipr_exectrigger = exectrigger;

            Load(exectrigger);

        }

        #endregion
        //--------------------------------------



        #region [.Property.]

        public ServerClientVM Server
        {
            get { return _server; }
        }
        //--------------------------------------

        public bool IsServerCreated
        {
            get { return _isServerCreated; }
            protected set
            {
                if (_isServerCreated == value)
                {
                    return;
                }
                _isServerCreated = value;
                OnPropertyChanged("IsServerCreated");
            }
        }

        /// <summary>
        /// Marks the trigger for removal. Parent triggers skip children carrying this flag when
        /// building ID lists and when applying changes.
        /// </summary>
        public bool IsToRemoveFromServer
        {
            get { return _isToRemoveFromServer; }
            set
            {
                if (_isToRemoveFromServer == value)
                {
                    return;
                }
                _isToRemoveFromServer = value;
                OnPropertyChanged("IsToRemoveFromServer");
            }
        }

        //--------------------------------------

        public String ID
        {
            // Reads and writes the underlying record directly, so a change here also changes what
            // ToIPR and the remove call send.
            get { return _ipr_exectrigger.Id; }
            protected set
            {
                if (_ipr_exectrigger.Id == value)
                {
                    return;
                }
                _ipr_exectrigger.Id = value;
                OnPropertyChanged("ID");
            }
        }

        public IPR_ExecutingTriggerType Type
        {
            get { return _ipr_exectrigger.Type; }
            protected set
            {
                if (_ipr_exectrigger.Type == value)
                {
                    return;
                }
                _ipr_exectrigger.Type = value;
                OnPropertyChanged("Type");
            }
        }

        public bool IsEnabled
        {
            get { return _ipr_exectrigger.IsEnabled; }
            set
            {
                if (_ipr_exectrigger.IsEnabled == value)
                {
                    return;
                }
                _ipr_exectrigger.IsEnabled = value;
                // The edited flag is recomputed after the value is stored. For example, IsEnabled
                // false with NewIsEnabled true gives _isIsEnabledEdited true, and IsNotEqual is
                // raised because it depends on this flag.
                this._isIsEnabledEdited = !(this.IsEnabled == this.NewIsEnabled);
                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("IsNotEqual");
            }
        }
        public bool NewIsEnabled
        {
            get { return _newIsEnabled; }
            set
            {
                if (_newIsEnabled == value)
                {
                    return;
                }
                _newIsEnabled = value;
                // Mirrors the IsEnabled setter, so the flag stays correct whichever side changes
                // last.
                this._isIsEnabledEdited = !(this.IsEnabled == this.NewIsEnabled);
                OnPropertyChanged("NewIsEnabled");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public String Name
        {
            get { return _ipr_exectrigger.Name; }
            protected set
            {
                if (_ipr_exectrigger.Name == value)
                {
                    return;
                }
                _ipr_exectrigger.Name = value;
                // Uses string inequality, so two nulls count as unchanged and null versus a name
                // counts as edited.
                this._isNameEdited = this.Name != this.NewName;
                OnPropertyChanged("Name");
                OnPropertyChanged("IsNotEqual");
            }
        }
        public String NewName
        {
            get { return _newName; }
            set
            {
                if (_newName == value)
                {
                    return;
                }
                _newName = value;
                this._isNameEdited = this.Name != this.NewName;
                OnPropertyChanged("NewName");
                OnPropertyChanged("IsNotEqual");
            }
        }

        //--------------------------------------

        protected List<string> GetConditionsIDList()
        {
            // Collects the IDs to send to the server. Collected weak targets and conditions marked
            // for removal are left out, so the result lists only conditions the trigger keeps.
            var listId = new List<string>();

            foreach (WeakReference condWeakRef in this.ConditionsList)
            {
                var cond = condWeakRef.Target as ExecutingConditionBaseVM;

                if (cond == null || cond.IsToRemoveFromServer)
                {
                    continue;
                }
                listId.Add(cond.ID);
            }
            return listId;
        }
        protected bool IsConditionsListEdit()
        {
            if (this._ipr_exectrigger.ConditionsIdList == null)
            {
                return true;
            }
            // A record without a stored list always counts as edited. Otherwise the current live
            // IDs are compared with the stored ones. For example, stored [a, b] where b was not
            // found at load gives [a] against [a, b], which counts as edited.
            return !HelperFunc.ScrambledEquals(GetConditionsIDList(), this._ipr_exectrigger.ConditionsIdList);
        }
        
        public ObservableCollection<WeakReference> ConditionsList
        {
            get
            {
                return this._conditionsList;
            }
            set
            {
                this._conditionsList = value;
                // The edited flag is computed from the new collection at assignment time. Adding
                // to or removing from the collection in place does not update it.
                this._isConditionsListEdited = IsConditionsListEdit();
                OnPropertyChanged("ConditionsList");
                OnPropertyChanged("IsNotEqual");
            }
        }

        //--------------------------------------

        protected List<string> GetActionsIDList()
        {
            var listId = new List<string>();

            foreach (WeakReference ruleWeakRef in this.ActionsList)
            {
                var rule = ruleWeakRef.Target as ExecutingActionBaseVM;

                if (rule == null || rule.IsToRemoveFromServer)
                {
                    continue;
                }
                listId.Add(rule.ID);
            }
            return listId;
        }
        protected bool IsActionsListEdit()
        {
            if (this._ipr_exectrigger.ActionsIdList == null)
            {
                return true;
            }
            return !HelperFunc.ScrambledEquals(GetActionsIDList(), this._ipr_exectrigger.ActionsIdList);
        }

        /// <summary>
        /// Works like ConditionsList but for actions: assigning a new collection recomputes the
        /// edited flag from the live action IDs.
        /// </summary>
        public ObservableCollection<WeakReference> ActionsList
        {
            get
            {
                return this._actionsList;
            }
            set
            {
                this._actionsList = value;
                this._isActionsListEdited = IsActionsListEdit();
                OnPropertyChanged("ActionsList");
                OnPropertyChanged("IsNotEqual");
            }
        }

        //--------------------------------------

        public virtual bool IsNotEqual
        {
            // Combines the trigger's own edit flags with the IsNotEqual state of any live
            // condition or action. A change inside one child therefore marks the whole trigger as
            // changed.
            get { return IsNotEqualBase || CheckConditionsIsNotEqual() || CheckActionsIsNotEqual(); }
        }
        /// <summary>
        /// Returns true at the first live condition that reports a difference. Collected weak
        /// targets are ignored, and so are conditions marked for removal, which unlike in
        /// GetConditionsIDList are still checked here.
        /// </summary>
        protected bool CheckConditionsIsNotEqual()
        {
            foreach (WeakReference condWeakRef in this.ConditionsList)
            {
                var cond = condWeakRef.Target as ExecutingConditionBaseVM;
                if (cond == null)
                {
                    continue;
                }

                if (cond.IsNotEqual)
                {
                    return true;
                }
            }

            return false;
        }
        protected bool CheckActionsIsNotEqual()
        {
            foreach (WeakReference actionWeakRef in this.ActionsList)
            {
                var action = actionWeakRef.Target as ExecutingActionBaseVM;
                if (action == null)
                {
                    continue;
                }

                if (action.IsNotEqual)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A trigger not yet created on the server always counts as different, whatever its edit
        /// flags hold.
        /// </summary>
        public bool IsNotEqualBase
        {
            get { return !this.IsServerCreated || this._isNameEdited || this._isIsEnabledEdited
                || this._isConditionsListEdited || this._isActionsListEdited; }
        }
        public bool IsBusy
        {
            get { return this._isBusy; }
            set
            {
                if (value == this._isBusy)
                {
                    return;
                }
                this._isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Either child list may be null. The check returns true as soon as any live condition or
        /// action reports an error.
        /// </summary>
        public virtual bool IsError
        {
            get
            {
                if (this.ConditionsList != null)
                {
                    foreach (WeakReference weakRefCond in this.ConditionsList)
                    {
                        var cond = weakRefCond.Target as ExecutingConditionBaseVM;
                        if (cond != null && cond.IsError)
                        {
                            return true;
                        }
                    }
                }
                if (this.ActionsList != null)
                {
                    foreach (WeakReference weakRefAction in this.ActionsList)
                    {
                        var action = weakRefAction.Target as ExecutingActionBaseVM;
                        if (action != null && action.IsError)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion
        //--------------------------------------



        #region [.Method.]

        public virtual void Load(IPR_ExecutingTrigger exectrigger)
        {
            // These assignments compare against the same record and usually change nothing. They
            // still route through the setters, which raise notifications when the values differ.
            this.ID = exectrigger.Id;
            this.Type = exectrigger.Type;

            if (exectrigger.__isset.isEnabled)
            {
                // Chained assignment: NewIsEnabled is set first, which recomputes the edited flag
                // to false against the record's current value. Fields the record does not mark as
                // set are left untouched.
                this.IsEnabled = this.NewIsEnabled = exectrigger.IsEnabled;
            }
            if (exectrigger.__isset.name)
            {
                this.Name = this.NewName = exectrigger.Name;
            }

            // Both lists are resolved after Name and IsEnabled, so the list edit flags are
            // computed last.
            LoadConditionsIdList(exectrigger.ConditionsIdList);
            LoadActionsIdList(exectrigger.ActionsIdList);
        }
        protected void LoadConditionsIdList(List<string> idlist)
        {
            if (idlist == null)
            {
                return;
            }
            // The stored list becomes the baseline that IsConditionsListEdit compares against.
            this._ipr_exectrigger.ConditionsIdList = idlist;

            var conds = new List<WeakReference>();
            foreach (string id in idlist)
            {
                // IDs the server view model cannot resolve are logged and dropped. They then make
                // the list count as edited, as in IsConditionsListEdit.
                var cond = this.Server.GetExecutingConditionByID(id);
                if (cond == null)
                {
                    Log.Warn("Не удалось найти условие с id " + id + '.');
                }
                else
                {
                    conds.Add(new WeakReference(cond));
                }
            }
            // Assigning through the property recomputes _isConditionsListEdited and raises
            // IsNotEqual.
            ConditionsList = new ObservableCollection<WeakReference>(conds);

            if (ConditionsList == null)
            {
                return;
            }
            // Subscribes to every resolved condition, so a change inside one re-raises IsNotEqual
            // and IsError on the trigger.
            foreach (WeakReference condWeakRef in ConditionsList)
            {
                ExecutingConditionBaseVM cond = condWeakRef.Target as ExecutingConditionBaseVM;
                if (cond != null)
                {
                    //Подписываемся на изменения в условиях.
                    cond.IsNotEqualChanged += OnIsNotEqualChange;
                }
            }
        }
        /// <summary>
        /// Unlike LoadConditionsIdList, a null list does not return early. In that case the
        /// subscription loop still runs over whatever ActionsList already holds.
        /// </summary>
        protected void LoadActionsIdList(List<string> idlist)
        {
            if (idlist != null)
            {
                this._ipr_exectrigger.ActionsIdList = idlist;

                var actions = new List<WeakReference>();
                foreach (string id in idlist)
                {
                    var action = this.Server.GetExecutingActionByID(id);
                    if (action == null)
                    {
                        Log.Warn("Не удалось найти действие с id " + id + '.');
                    }
                    else
                    {
                        actions.Add(new WeakReference(action));
                    }
                }
                this.ActionsList = new ObservableCollection<WeakReference>(actions);
            }


            if (ActionsList != null)
            {
                // Subscribes to every resolved action so its edit state changes propagate to the
                // trigger.
                foreach (WeakReference actionWeakRef in ActionsList)
                {
                    ExecutingActionBaseVM action = actionWeakRef.Target as ExecutingActionBaseVM;
                    if (action != null)
                    {
                        //Подписываемся на изменения в действиях.
                        action.IsNotEqualChanged += OnIsNotEqualChange;
                    }
                }
            }
        }

        //--------------------------------------

        protected void OnIsNotEqualChange(Object sender, EventArgs e)
        {
            //Уведомляем.
            OnPropertyChanged("IsNotEqual");
            // Both aggregate properties are computed from the children on read, so re-raising them
            // makes bindings fetch fresh values.
            OnPropertyChanged("IsError");
        }
        
        //--------------------------------------

        public virtual IPR_ExecutingTrigger ToIPR(bool onlyChanges)
        {
            // Id, Type and the field subset chosen by onlyChanges come from ToIPRBase. The two ID
            // lists are then always filled in full from the live children, through virtual hooks
            // that subclasses can override.
            var ipr = ToIPRBase(onlyChanges);

            //Условие.    
            ToIPRConditionsIdList(ref ipr);

            //Действия.
            ToIPRActionsIdList(ref ipr);

            return ipr;
        }
        protected IPR_ExecutingTrigger ToIPRBase(bool onlyChanges)
        {
            var ipr = new IPR_ExecutingTrigger();

            ipr.Id = this.ID;
            ipr.Type = this.Type;

            // With onlyChanges true, a field is copied only when it differs. For example, Name "A"
            // with NewName "B" sends "B", while IsEnabled true with NewIsEnabled true leaves
            // IsEnabled unassigned on the outgoing record. The edited value (New…) is what gets
            // sent.
            if (!onlyChanges || this.Name != this.NewName)
            {
                ipr.Name = this.NewName;
            }
            if (!onlyChanges || this.IsEnabled != this.NewIsEnabled)
            {
                ipr.IsEnabled = this.NewIsEnabled;
            }

            return ipr;
        }

        protected virtual void ToIPRConditionsIdList(ref IPR_ExecutingTrigger ipr)
        {
            // Sends only live conditions not marked for removal, matching what
            // ApplyChangeConditionList keeps on the server.
            ipr.ConditionsIdList = GetConditionsIDList();
        }
        protected virtual void ToIPRActionsIdList(ref IPR_ExecutingTrigger ipr)
        {
            ipr.ActionsIdList = GetActionsIDList();
        }
        
        //--------------------------------------

        public void RefreshIsNotEqual()
        {
        }

        #endregion
        //--------------------------------------



        #region [.Cancel.]

        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (_cancelToCurrentCommand == null)
                {
                    // The command is created on first access and then reused.
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                }
                return _cancelToCurrentCommand; 
            }
        }

        /// <summary>
        /// Восстановить оригинальные настройки. 
        /// </summary>
        public virtual void CancelToCurrent()
        {
            // IsNotEqual is raised explicitly afterwards, since resetting the children does not
            // always pass through this trigger's setters.
            CancelToCurrentBase();
            OnPropertyChanged("IsNotEqual");
        }
        protected void CancelToCurrentBase()
        {
            // Copying current values into the New… properties goes through their setters, which
            // clears _isNameEdited and _isIsEnabledEdited. The list edit flags are not recomputed
            // here.
            this.NewName = this.Name;
            this.NewIsEnabled = this.IsEnabled;

            CancelToCurrentConditions();
            CancelToCurrentActions();
        }

        protected void CancelToCurrentConditions()
        {
            foreach (WeakReference weakRefCond in this.ConditionsList)
            {
                ExecutingConditionBaseVM cond = weakRefCond.Target as ExecutingConditionBaseVM;
                if (cond == null)
                {
                    continue;
                }
                // Each known condition type is cast to its concrete class before CancelToCurrent
                // is called. Other types call the base method directly, and a failed cast does
                // nothing.
                switch (cond.Type)
                {
                    case IPR_ExecutingConditionType.PLATE_RECOGNIZED:
                        var rec = cond as ConditionPlateRecognizedVM;
                        if (rec != null)
                        {
                            rec.CancelToCurrent();
                        }
                        break;

                    case IPR_ExecutingConditionType.CALL_TO_ED:
                        var ed = cond as ConditionCallToEDVM;
                        if (ed != null)
                        {
                            ed.CancelToCurrent();
                        }
                        break;

                    case IPR_ExecutingConditionType.COM_PORT_RECEIVED:
                        var rrecom = cond as ConditionComPortReceivedVM;
                        if (rrecom != null)
                        {
                            rrecom.CancelToCurrent();
                        }
                        break;

                    case IPR_ExecutingConditionType.TIMEOUT:
                        var time = cond as ConditionTimeoutVM;
                        if (time != null)
                        {
                            time.CancelToCurrent();
                        }
                        break;

                    default:
                        cond.CancelToCurrent();
                        break;
                }
            }
        }
        protected void CancelToCurrentActions()
        {
            // Every live action is reset in place. Collected weak targets are skipped.
            foreach (WeakReference weakRefCond in this.ActionsList)
            {
                ExecutingActionBaseVM action = weakRefCond.Target as ExecutingActionBaseVM;
                if (action == null)
                {
                    continue;
                }
                action.CancelToCurrent();
            }
        }
                
        #endregion
        //--------------------------------------



        #region [.Add.]

        public ICommand AsyncAddTriggerToServerCommand
        {
            get
            {
                if (_asyncAddTriggerToServerCommand == null)
                {
                    _asyncAddTriggerToServerCommand = new DelegateCommand(AsyncAddTriggerToServer);
                }
                return _asyncAddTriggerToServerCommand;
            }
        }
        public void AsyncAddTriggerToServer()
        {
            // Runs the add on a new thread so the UI is not blocked. IsBusy and the log calls are
            // therefore raised from that thread.
            var trd = new Thread(AddTriggerToServer);
            trd.Start();
        }
        public void AddTriggerToServer()
        {
            try
            {
                // Returns without touching the server when the current user's group lacks the
                // reaction configuration privilege. The finally block still sets IsBusy to false.
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG)
                {
                    Log.Warn("Не хватает прав для добавления триггера");
                    JournalList.Warning("Не хватает прав для добавления триггера", true);
                    return;
                }
                IsBusy = true;


                // Replaces the placeholder Id given by the factory with a fresh GUID before the
                // record is built and sent.
                ID = Guid.NewGuid().ToString();

                var service = Server.ThriftServiceManager.CreateNewSession();
                // Actions and conditions are added, changed or removed first. The trigger record
                // follows with its full field set (onlyChanges false), so the IDs it lists have
                // already been sent earlier in the same session.
                service.Execute(() =>
                {
                    //actions.
                    ApplyChangeActionsList(service);

                    //conditions.
                    ApplyChangeConditionList(service);

                    //trig.
                    var rule = ToIPR(false);
                    service.AddExecutingTrigger(rule);
                });

                // Reached only when the session completes without an exception, so a failed add
                // leaves the form expanded.
                this.IsExpanded = false;
            }
            catch (IPR_Exception ex)
            {
                // Server-side errors are journaled with the level the exception carries, while any
                // other exception is journaled as an error. Neither is rethrown.
                Log.Warn("Ошибка во время добавления триггера. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время добавления триггера. Server: " + ex.Mymessage, true);
            }
            catch (Exception e)
            {
                Log.Error("Ошибка во время добавления триггера. " + e.Message);
                JournalList.Error("Ошибка во время добавления триггера. " + e.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
        //--------------------------------------



        #region [.Change.]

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
            var trd = new Thread(ChangeParam);
            trd.Start();
        }

        /// <summary>
        /// Chooses one call per live action. Not created and not marked means add, and not created
        /// but marked means nothing is sent. Created and marked means remove, created and edited
        /// means change, and anything else is skipped.
        /// </summary>
        protected virtual void ApplyChangeActionsList(ThriftService service)
        {
            foreach (WeakReference actionWeakRef in this.ActionsList)
            {
                ExecutingActionBaseVM action = actionWeakRef.Target as ExecutingActionBaseVM;
                if (action == null)
                {
                    continue;
                }
                if (!action.IsServerCreated)
                {
                    if (!action.IsToRemoveFromServer)
                    {
                        action.AddToServer(service);
                    }
                }
                else if (action.IsToRemoveFromServer)
                {
                    action.RemoveFromServer(service);
                }
                else if (action.IsNotEqual)
                {
                    action.ChangeParam(service);
                }
            }
        }
        /// <summary>
        /// Applies the same decision table as ApplyChangeActionsList to the conditions.
        /// </summary>
        protected virtual void ApplyChangeConditionList(ThriftService service)
        {
            foreach (WeakReference condWeakRef in this.ConditionsList)
            {
                ExecutingConditionBaseVM cond = condWeakRef.Target as ExecutingConditionBaseVM;
                if (cond == null)
                {
                    continue;
                }
                if (!cond.IsServerCreated)
                {
                    if (!cond.IsToRemoveFromServer)
                    {
                        cond.AddToServer(service);
                    }
                }
                else if (cond.IsToRemoveFromServer)
                {
                    cond.RemoveFromServer(service);
                }
                else if (cond.IsNotEqual)
                {
                    cond.ChangeParam(service);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as AddTriggerToServer but keeps the existing ID and sends only
        /// changed trigger fields. The full ID lists are still sent. The form's expanded state is
        /// left as is.
        /// </summary>
        public void ChangeParam()
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG)
                {
                    Log.Warn("Не хватает прав для изменения триггера");
                    JournalList.Warning("Не хватает прав для изменения триггера", true);
                    return;
                }
                IsBusy = true;

                var service = Server.ThriftServiceManager.CreateNewSession();
                // Children are applied before the trigger change, so IDs of newly added children
                // are sent before the trigger record that lists them.
                service.Execute(() =>
                {
                    //actions.
                    ApplyChangeActionsList(service);

                    //conditions.
                    ApplyChangeConditionList(service);

                    //trig.
                    var rule = ToIPR(true);
                    service.ChangeExecutingTrigger(rule);

                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время изменения триггера. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время изменения триггера. Server: " + ex.Mymessage, true);
            }
            catch (Exception e)
            {
                Log.Error("Ошибка во время изменения триггера. " + e.Message);
                JournalList.Error("Ошибка во время изменения триггера. " + e.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
        //--------------------------------------



        #region [.Remove.]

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
            // Removal starts only when the dialog returns OK. Any other result leaves the trigger
            // untouched.
            var displayWindow = ConfirmCheckBoxWindow.Show( "Внимание " + Name + " будет удален!", "Подтверждение", "", false, false, false);

            if (displayWindow.Result == System.Windows.MessageBoxResult.OK)
            {
                AsyncRemoveTriggerFromServer();
            }
        }

        //--------------------------------------

        public void AsyncRemoveTriggerFromServer()
        {
            var trd = new Thread(RemoveTriggerFromServer);
            trd.Start();
        }
        /// <summary>
        /// Empty hook that subclasses can override to issue calls before the trigger itself is
        /// removed in the same session.
        /// </summary>
        protected virtual void BeforeRemoveTriggerFromServer(ThriftService service)
        {
        }
        /// <summary>
        /// Removes the conditions and actions by the ID lists stored at load time, not by the
        /// current UI lists. Children added or removed in the form since then are not reflected. A
        /// null list is skipped.
        /// </summary>
        protected virtual void AfterRemoveTriggerFromServer(ThriftService service)
        {
            if (this._ipr_exectrigger.ConditionsIdList != null)
            {
                foreach (string condId in this._ipr_exectrigger.ConditionsIdList)
                {
                    service.RemoveExecutingCondition(condId);
                }
            }
            if (this._ipr_exectrigger.ActionsIdList != null)
            {
                foreach (string actionId in this._ipr_exectrigger.ActionsIdList)
                {
                    service.RemoveExecutingAction(actionId);
                }
            }
        }
        public void RemoveTriggerFromServer()
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.EXECUTING_REACTION_CONFIG)
                {
                    Log.Warn("Не хватает прав для удаления триггера");
                    JournalList.Warning("Не хватает прав для удаления триггера", true);
                    return;
                }
                IsBusy = true;

                var service = Server.ThriftServiceManager.CreateNewSession();

                // Order inside the session: subclass hook, trigger removal, then removal of its
                // stored children.
                service.Execute(() =>
                {
                    BeforeRemoveTriggerFromServer(service);

                    service.RemoveExecutingTrigger(this.ID);

                    AfterRemoveTriggerFromServer(service);
                });
            }
            catch (IPR_Exception ex)
            {
                Log.Warn("Ошибка во время удаления триггера. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время удаления триггера. Server: " + ex.Mymessage, true);
            }
            catch (Exception e)
            {
                Log.Error("Ошибка во время удаления триггера. " + e.Message);
                JournalList.Error("Ошибка во время удаления триггера. " + e.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
        //--------------------------------------


        #region [.Filed.]

        private ServerClientVM _server;
        /// <summary>
        /// Set only through the constructor or derived classes. False means the trigger exists only
        /// in the client.
        /// </summary>
        protected bool _isServerCreated;
        protected bool _isToRemoveFromServer;


        /// <summary>
        /// The server record this view model edits in place. It supplies the current Id, Type, Name
        /// and IsEnabled, and the ID list baselines used for edit checks and removal.
        /// </summary>
        protected IPR_ExecutingTrigger _ipr_exectrigger;

        /// <summary>
        /// Each edited flag caches a comparison between a current value and its New… counterpart.
        /// The flag is updated whenever either side is set.
        /// </summary>
        protected bool _isIsEnabledEdited;
        protected bool _newIsEnabled;

        protected bool _isNameEdited;
        protected string _newName;

        protected bool _isConditionsListEdited;
        /// <summary>
        /// Both child lists start empty rather than null, so the loops over them work before Load
        /// assigns resolved lists.
        /// </summary>
        protected ObservableCollection<WeakReference> _conditionsList = new ObservableCollection<WeakReference>();
        protected bool _isActionsListEdited;
        protected ObservableCollection<WeakReference> _actionsList = new ObservableCollection<WeakReference>();

        protected bool _isBusy;

        private DelegateCommand _cancelToCurrentCommand;
        private DelegateCommand _asyncAddTriggerToServerCommand;
        private DelegateCommand _asyncChangeParamCommand;
        private DelegateCommand _confirmRemoveCommand;

        #endregion
        //--------------------------------------

    }
    #endregion
    ////////////////////////////////////////
}

/*
 * View models for editing relay-switch actions, script-run actions and email attachments. Each one
 * keeps the loaded values in the wrapped Thrift object and holds pending "New" values beside them.
 * Most editable fields have three parts: a current property that writes into the wrapped object, a
 * New property the UI edits, and an edited flag recomputed from both whenever either changes.
 * IsNotEqual ORs those flags, and IsNotEqualRefresh raises a notification for it. Load copies each
 * set field into both sides so nothing starts as edited. ToIPR builds a fresh object from the New
 * values, and the actions' CancelToCurrent copies the current values back over the pending ones.
 * The relay-switch action owns a list of per-relay view models whose IsNotEqualChanged events are
 * wired to it, and it keeps a list of relay numbers still free on the chosen device.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Options;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    /// <summary>
    /// Tracks one relay entry (number, state and optional timeout) as the current value held in the
    /// wrapped IPR_Rele plus a pending value edited by the UI.
    /// </summary>
    public class IPR_ReleVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// The wrapped object is the current side; the current-value setters write straight into
        /// it, so it is shared with whoever passed it in.
        /// </summary>
        protected IPR_Rele _ipr_rele = null;

        /// <summary>
        /// The constructor calls Load on the same object it wraps. Because of that, each current
        /// setter returns early on an equal value, and only the New values and the edited flags
        /// change.
        /// </summary>
        public IPR_ReleVM(IPR_Rele iprrele)
        {
            if (iprrele == null) throw new ArgumentNullException("iprrele");
            _ipr_rele = iprrele;
            Load(_ipr_rele);
        }

        public IPR_Rele IPR_Rele
        {
            get
            {
                return _ipr_rele;
            }
        }
               
        public int Number
        {
            get
            {
                return _ipr_rele.Number;
            }
            protected set
            {
                if (_ipr_rele.Number == value) return;
                _ipr_rele.Number = value;
                // The edited flag is recomputed against the pending value, so setting Number back
                // to equal NewNumber clears it again.
                _isNumberEdited = Number != NewNumber;
                OnPropertyChanged("Number");
                IsNotEqualRefresh();

            }
        }
        /// <summary>
        /// Each field has an edited flag and a New value. NewNumber starts at 0 until Load copies a
        /// set number.
        /// </summary>
        protected bool _isNumberEdited = false;
        protected int _newNumber = 0;
        public int NewNumber
        {
            get
            {
                return _newNumber;
            }
            set
            {
                if (_newNumber == value) return;
                _newNumber = value;
                _isNumberEdited = Number != NewNumber;
                OnPropertyChanged("NewNumber");
                IsNotEqualRefresh();
            }
        }
        
        public IPR_ReleState State
        {
            get
            {
                return _ipr_rele.State;
            }
            protected set
            {
                if (_ipr_rele.State == value) return;
                _ipr_rele.State = value;
                _isStateEdited = State != NewState;
                OnPropertyChanged("State");
                IsNotEqualRefresh();

            }
        }
        protected bool _isStateEdited = false;
        /// <summary>
        /// Until Load sees a set state, the pending state is Open.
        /// </summary>
        protected IPR_ReleState _newState = IPR_ReleState.Open;
        public IPR_ReleState NewState
        {
            get
            {
                return _newState;
            }
            set
            {
                if (_newState == value) return;
                _newState = value;
                _isStateEdited = State != NewState;
                OnPropertyChanged("NewState");
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// The current side of the timeout switch is whether the wrapped object's timeoutms field
        /// is marked as set.
        /// </summary>
        public bool IsTimeout
        {
            get
            {
                return _ipr_rele.__isset.timeoutms; ;
            }
            // This setter stores nothing; it only recomputes the flag and raises notifications, so
            // assigning IsTimeout does not change what the getter returns.
            protected set
            {
                _isIsTimeoutEdited = IsTimeout != NewIsTimeout;
                OnPropertyChanged("IsTimeout");
                IsNotEqualRefresh();

            }
        }
        protected bool _isIsTimeoutEdited = false;
        protected bool _newIsTimeout = false;
        public bool NewIsTimeout
        {
            get
            {
                return _newIsTimeout;
            }
            set
            {
                if (_newIsTimeout == value) return;
                _newIsTimeout = value;
                _isIsTimeoutEdited = IsTimeout != NewIsTimeout;
                OnPropertyChanged("NewIsTimeout");
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Timeout value in milliseconds, read from and written to the wrapped object; it is only
        /// sent by ToIPR when NewIsTimeout is true.
        /// </summary>
        public int Timeoutms
        {
            get
            {
                return _ipr_rele.Timeoutms;
            }
            protected set
            {
                if (_ipr_rele.Timeoutms == value) return;
                _ipr_rele.Timeoutms = value;
                _isTimeoutmsEdited = Timeoutms != NewTimeoutms;
                OnPropertyChanged("Timeoutms");
                IsNotEqualRefresh();

            }
        }
        protected bool _isTimeoutmsEdited = false;
        protected int _newTimeoutms = 0;
        public int NewTimeoutms
        {
            get
            {
                return _newTimeoutms;
            }
            set
            {
                if (_newTimeoutms == value) return;
                _newTimeoutms = value;
                _isTimeoutmsEdited = Timeoutms != NewTimeoutms;
                OnPropertyChanged("NewTimeoutms");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// True when any of the four fields has a pending value that differs from its current one;
        /// the parent action reads this through CheckNewStateListVMIsNotEqual.
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                return (_isNumberEdited || _isStateEdited || _isTimeoutmsEdited || _isIsTimeoutEdited);
            }
        }

        /// <summary>
        /// Raised after every edited-flag change so a parent list can re-evaluate its own state
        /// without listening to PropertyChanged.
        /// </summary>
        public event EventHandler IsNotEqualChanged;
        protected void OnIsNotEqualChanged(EventArgs e)
        {
            if (IsNotEqualChanged != null)
            {
                IsNotEqualChanged(this, e);
            }
        }
        /// <summary>
        /// Every setter ends here, so both the IsNotEqual binding and the IsNotEqualChanged event
        /// fire even when the combined result is unchanged.
        /// </summary>
        protected void IsNotEqualRefresh()
        {
            OnPropertyChanged("IsNotEqual");
            OnIsNotEqualChanged(new EventArgs());
        }
        /// <summary>
        /// Only fields marked as set are copied. In each chained assignment the New property is set
        /// first, and the current setter then finds equal values, leaving the flag false.
        /// </summary>
        public void Load(IPR_Rele ipr)
        {
            if (ipr.__isset.number)
                Number = NewNumber = ipr.Number;

            if (ipr.__isset.state)
                State = NewState = ipr.State;

            // A set timeout turns the pending switch on and copies the value to both sides;
            // without it, NewIsTimeout keeps its previous value.
            if (ipr.__isset.timeoutms)
            {
                IsTimeout = NewIsTimeout = true;
                Timeoutms = NewTimeoutms = ipr.Timeoutms;
            }
        }

        /// <summary>
        /// Builds a new IPR_Rele from the pending values only; the wrapped object is not touched,
        /// so the VM still reports edits afterwards.
        /// </summary>
        public IPR_Rele ToIPR()
        {
            IPR_Rele ipr = new IPR_Rele();
            ipr.Number = NewNumber;
            ipr.State = NewState;
            // With the switch off, Timeoutms is left unassigned on the result.
            if (NewIsTimeout)
            {
                ipr.Timeoutms = NewTimeoutms;
            }
            return ipr;
        }
    }
    


    /// <summary>
    /// Edits a relay-switch action: a target device ID and a list of relay entries. It adds those
    /// fields to the shared action state managed by ExecutingActionBaseVM.
    /// </summary>
    public class ActionReleSwitchVM : ExecutingActionBaseVM
    {
        #region INIT
        /// <summary>
        /// A null ReleSwitchStruct is rejected, because every current-value property here reads
        /// through it.
        /// </summary>
        public ActionReleSwitchVM(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
            : base(execaction, server, isServerCreated)
        {
            if (execaction.ReleSwitchStruct == null) throw new ArgumentNullException("execaction.ReleSwitchStruct");
            DescriptionName = "Переключение реле";
        }
        #endregion

        #region IsNotEqual

        /// <summary>
        /// The action counts as changed when either the base fields or the relay-switch fields
        /// differ.
        /// </summary>
        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualReleSwitchStruct;
            }
        }
        /// <summary>
        /// Three sources of change: a different device, a different set of list entries, or a
        /// pending edit inside any remaining entry.
        /// </summary>
        public bool IsNotEqualReleSwitchStruct
        {
            get
            {
                return (_isDeviceIDEdited
                            || _isStateListEdited
                            || CheckNewStateListVMIsNotEqual()
                       );
            }
        }
        /// <summary>
        /// Null entries are skipped; the first entry reporting IsNotEqual ends the scan with true.
        /// </summary>
        protected bool CheckNewStateListVMIsNotEqual()
        {
            foreach (var item in NewStateListVM)
            {
                if (item != null)
                {
                    if (item.IsNotEqual)
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region AvailableReleNumberList


        public ObservableCollection<int> AvailableReleNumberList { get; protected set; }

        /// <summary>
        /// Rebuilds the relay numbers 1..ReleCount of the selected device that no entry in
        /// NewStateListVM uses yet as its pending number.
        /// </summary>
        protected void GetAvailableReleNumberList()
        {
            // The collection is created once and then cleared and refilled, so bindings keep the
            // same instance.
            if (AvailableReleNumberList == null) AvailableReleNumberList = new ObservableCollection<int>();
            AvailableReleNumberList.Clear();

            // If NewDevice's target is gone, is not an ExecutingDeviceBaseVM, or has no relay
            // options, the list stays empty.
            IPR_ReleEDOptionsVM opt = (NewDevice.Target as ExecutingDeviceBaseVM)?.OptionsVM?.Rele;
            if (opt == null) return;

            // Example: ReleCount 4 with entries whose NewNumber values are 1 and 3 gives the list
            // 2, 4. A ReleCount of 0 or less adds nothing.
            for (int i = 1; i < opt.ReleCount + 1; i++)
            {
                var x = NewStateListVM.FirstOrDefault((IPR_ReleVM r) => { return r.NewNumber == i; });
                if (x == null)
                    AvailableReleNumberList.Add(i);
            }
         

        }
        #endregion


        #region Device
        /// <summary>
        /// Device view models are held through WeakReference, so Target can be null and must be
        /// checked before use.
        /// </summary>
        protected WeakReference _device = new WeakReference(null);

        public WeakReference Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
                OnPropertyChanged("Device");
            }
        }


        /// <summary>
        /// Setting the pending device always recomputes the free relay numbers, because the relay
        /// count comes from this device's options.
        /// </summary>
        public WeakReference NewDevice
        {
            get
            {
                return _newDevice;
            }
            set
            {
                _newDevice = value;
                OnPropertyChanged("NewDevice");
                GetAvailableReleNumberList();
            }
        }
        protected WeakReference _newDevice = new WeakReference(null);
        #endregion
        #region DeviceID
        /// <summary>
        /// The current device ID is stored in the wrapped ReleSwitchStruct.
        /// </summary>
        public string DeviceID
        {
            get
            {
                return _ipr_execaction.ReleSwitchStruct.DeviceId;
            }
            protected set
            {
                // The device lookup runs before the equality check, so even assigning an unchanged
                // ID refreshes the Device reference.
                Device = new WeakReference(Server.GetExecutingDeviceByID(value));
                if (_ipr_execaction.ReleSwitchStruct.DeviceId == value) return;
                _ipr_execaction.ReleSwitchStruct.DeviceId = value;
                _isDeviceIDEdited = DeviceID != NewDeviceID;
                OnPropertyChanged("DeviceID");
                OnPropertyChanged("IsNotEqualReleSwitchStruct");
                IsNotEqualRefresh();
            }
        }
        protected bool _isDeviceIDEdited = false;
        protected string _newDeviceID = null;
        /// <summary>
        /// Pending device ID chosen in the UI; it is compared with DeviceID by string value.
        /// </summary>
        public string NewDeviceID
        {
            get
            {
                return _newDeviceID;
            }
            set
            {
                // As with DeviceID, the lookup and the free-number rebuild happen on every
                // assignment, even when the ID is unchanged.
                NewDevice = new WeakReference(Server.GetExecutingDeviceByID(value));
                if (_newDeviceID == value) return;
                _newDeviceID = value;
                _isDeviceIDEdited = DeviceID != NewDeviceID;
                OnPropertyChanged("NewDeviceID");
                OnPropertyChanged("IsNotEqualReleSwitchStruct");
                IsNotEqualRefresh();
            }
        }
        #endregion
        #region StateList
        /// <summary>
        /// The current relay list is the wrapped struct's list; the setter compares by reference,
        /// so assigning the same list instance does nothing.
        /// </summary>
        public List<IPR_Rele> StateList
        {
            get
            {
                return _ipr_execaction.ReleSwitchStruct.StateList;
            }
            protected set
            {
                // Reference comparison: assigning the same list instance does nothing, and a
                // different list with equal contents still recomputes the flag.
                if (_ipr_execaction.ReleSwitchStruct.StateList == value) return;
                _ipr_execaction.ReleSwitchStruct.StateList = value;
                _isStateListEdited = IsStateListEdit();
                OnPropertyChanged("StateList");
                OnPropertyChanged("IsNotEqualReleSwitchStruct");
                IsNotEqualRefresh();
            }
        }
        protected bool _isStateListEdited = false;
        /// <summary>
        /// Detects added or removed entries. It compares the current list with the IPR_Rele objects
        /// wrapped by the pending VMs, not with their pending values; those are covered by
        /// CheckNewStateListVMIsNotEqual.
        /// </summary>
        protected bool IsStateListEdit()
        {
            // With no current list, any pending entry counts as an edit, and an empty pending list
            // counts as unchanged.
            if (_ipr_execaction.ReleSwitchStruct.StateList == null)
            {
                return NewStateListVM.Count != 0;
            }
            // Entries made by AddRele wrap new IPR_Rele objects that are not taken from StateList,
            // so they take part in this comparison as new members.
            return !HelperFunc.ScrambledEquals<IPR_Rele>(StateList, NewStateListVM.Select(rel => rel.IPR_Rele).ToList<IPR_Rele>());
        }
        protected ObservableCollection<IPR_ReleVM> _newStateListVM = new ObservableCollection<IPR_ReleVM>();
        /// <summary>
        /// Pending relay entries. Each item's IsNotEqualChanged is wired to OnIsNotEqualChange
        /// while it is in this collection.
        /// </summary>
        public ObservableCollection<IPR_ReleVM> NewStateListVM
        {
            get
            {
                return _newStateListVM;
            }
            protected set
            {
                if (_newStateListVM == value) return;
                // Handlers are moved from the old items to the new ones, so replaced entries stop
                // reporting into this action.
                foreach (var item in _newStateListVM)
                {
                    item.IsNotEqualChanged -= OnIsNotEqualChange;
                }
                _newStateListVM = value;
                foreach (var item in _newStateListVM)
                {
                    item.IsNotEqualChanged += OnIsNotEqualChange;
                }
                RefreshNewStateListVM();
                OnPropertyChanged("NewStateListVM");
            }
        }
        /// <summary>
        /// Used after any membership change: it recomputes the list flag, raises the change
        /// notifications and rebuilds the free relay numbers.
        /// </summary>
        protected void RefreshNewStateListVM()
        {
            _isStateListEdited = IsStateListEdit();
            OnPropertyChanged("IsNotEqualReleSwitchStruct");
            IsNotEqualRefresh();
            GetAvailableReleNumberList();
        }
        #endregion
        /// <summary>
        /// The base fields are loaded first; the relay fields are loaded only when the incoming
        /// action marks releSwitchStruct as set.
        /// </summary>
        public override void Load(IPR_ExecutingAction execaction)
        {
            base.Load(execaction);

            if (execaction.__isset.releSwitchStruct)
                LoadReleSwitchStruct(execaction.ReleSwitchStruct);
        }


        /// <summary>
        /// NewDeviceID is assigned before DeviceID and rebuilds the free numbers against the old
        /// pending list. Replacing NewStateListVM below rebuilds them again against the loaded
        /// entries.
        /// </summary>
        public void LoadReleSwitchStruct(IPR_EAT_ReleSwitchStruct releswitchstruct)
        {
            if (releswitchstruct.__isset.deviceId)
                DeviceID = NewDeviceID = releswitchstruct.DeviceId;
            if (releswitchstruct.__isset.stateList)
            {
                // StateList is assigned before the pending list, so its flag is first computed
                // against the old items and then recomputed by the NewStateListVM setter.
                StateList = releswitchstruct.StateList;
                // Each pending VM wraps the same IPR_Rele instance held in StateList, which is
                // what keeps IsStateListEdit false right after loading.
                NewStateListVM = new ObservableCollection<IPR_ReleVM>(releswitchstruct.StateList.Select((IPR_Rele a) => { return new IPR_ReleVM(a); }));
            }

        }

        /// <summary>
        /// When onlyChanges is true, a field is included only if it differs. When false, both
        /// fields are always written.
        /// </summary>
        public override IPR_ExecutingAction ToIPR(bool onlyChanges)
        {
            IPR_ExecutingAction ipr = base.ToIPR(onlyChanges);
            ipr.ReleSwitchStruct = new IPR_EAT_ReleSwitchStruct();
            if (!onlyChanges || (DeviceID != NewDeviceID))
                ipr.ReleSwitchStruct.DeviceId = NewDeviceID;
            // If the list or any entry changed, the whole pending list is sent, built from each
            // entry's ToIPR, not just the changed entries.
            if (!onlyChanges || IsStateListEdit() || CheckNewStateListVMIsNotEqual())
                ipr.ReleSwitchStruct.StateList = NewStateListVM.Select((IPR_ReleVM avm) => { return avm.ToIPR(); }).ToList<IPR_Rele>();
            return ipr;
        }

        /// <summary>
        /// Drops all pending relay edits. It resets the device ID and rebuilds the pending list
        /// from the current list, or from an empty list when that is null.
        /// </summary>
        public override void CancelToCurrent()
        {
            CancelToCurrentBase();
            NewDeviceID = DeviceID;

            // The rebuilt entries wrap the current IPR_Rele objects, and their constructors copy
            // those values into their New fields, so they start unedited.
            if (_ipr_execaction.ReleSwitchStruct != null)
            {
                NewStateListVM = new ObservableCollection<IPR_ReleVM>((_ipr_execaction.ReleSwitchStruct.StateList ?? new List<IPR_Rele>()).Select((IPR_Rele a) => { return new IPR_ReleVM(a); }));
            }

            OnPropertyChanged("IsNotEqualReleSwitchStruct");
            IsNotEqualRefresh();
        }
        #region AddReleCommand
        /// <summary>
        /// The command is created on first access and reused; its parameter is the relay number to
        /// add.
        /// </summary>
        public ICommand AddReleCommand
        {
            get
            {
                if (_addReleCommand == null) _addReleCommand = new DelegateCommand<int>(AddRele);
                return _addReleCommand;
            }
        }
        DelegateCommand<int> _addReleCommand = null;

        /// <summary>
        /// The new entry starts Open. Subscribing and then refreshing removes its number from
        /// AvailableReleNumberList.
        /// </summary>
        public void AddRele(int number)
        {
            IPR_ReleVM rel = new IPR_ReleVM(new IPR_Rele() { Number = number, State = IPR_ReleState.Open });
            NewStateListVM.Add(rel);
            rel.IsNotEqualChanged += OnIsNotEqualChange;
            RefreshNewStateListVM();
        }
        #endregion

        #region ConfirmRemoveReleCommand
        public ICommand ConfirmRemoveReleCommand
        {
            get
            {
                if (_confirmRemoveReleCommand == null) _confirmRemoveReleCommand = new DelegateCommand<IPR_ReleVM>(ConfirmRemoveRele);
                return _confirmRemoveReleCommand;
            }
        }
        DelegateCommand<IPR_ReleVM> _confirmRemoveReleCommand = null;

        /// <summary>
        /// Asks for confirmation with a message naming the entry's pending number; the entry is
        /// removed only when the dialog result is OK.
        /// </summary>
        public void ConfirmRemoveRele(IPR_ReleVM rel)
        {
            if (ConfirmCheckBoxWindow.Show("Внимание реле " + rel.NewNumber.ToString() + " будет удалено!", "Подтверждение", "", false, false, false).Result == System.Windows.MessageBoxResult.OK)
            {
                RemoveRele(rel);
            }
        }
        #endregion

        #region RemoveReleCommand
        public ICommand RemoveReleCommand
        {
            get
            {
                if (_removeReleCommand == null) _removeReleCommand = new DelegateCommand<IPR_ReleVM>(RemoveRele);
                return _removeReleCommand;
            }
        }
        DelegateCommand<IPR_ReleVM> _removeReleCommand = null;

        /// <summary>
        /// The handler is detached before removal so the removed entry no longer reports into this
        /// action; the refresh makes its number available again.
        /// </summary>
        public void RemoveRele(IPR_ReleVM rel)
        {
            rel.IsNotEqualChanged -= OnIsNotEqualChange;
            NewStateListVM.Remove(rel);
            RefreshNewStateListVM();
        }
        #endregion
    
    }

    /// <summary>
    /// Edits a script-run action: a path and an arguments string, each with current and pending
    /// values stored alongside the base action state.
    /// </summary>
    public class ActionScriptRunVM : ExecutingActionBaseVM
    {
        #region INIT
        public ActionScriptRunVM(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
            : base(execaction, server, isServerCreated)
        {
            if (execaction.ScriptRunStruct == null) throw new ArgumentNullException("execaction.ScriptRunStruct");
            DescriptionName = "Запуск приложения";
        }
        #endregion

        #region Path
        /// <summary>
        /// Path and Arguments are compared with string value equality to set their edited flags.
        /// </summary>
        public string Path
        {
            get
            {
                return _ipr_execaction.ScriptRunStruct.Path;
            }
            protected set
            {
                if (_ipr_execaction.ScriptRunStruct.Path == value) return;
                _ipr_execaction.ScriptRunStruct.Path = value;
                _isPathEdited = Path != NewPath;
                OnPropertyChanged("Path");
                OnPropertyChanged("IsNotEqualScriptRunStruct");
                IsNotEqualRefresh();
            }
        }
        protected bool _isPathEdited = false;
        protected string _newPath = null;
        public string NewPath
        {
            get
            {
                return _newPath;
            }
            set
            {
                if (_newPath == value) return;
                _newPath = value;
                _isPathEdited = Path != NewPath;
                OnPropertyChanged("NewPath");
                OnPropertyChanged("IsNotEqualScriptRunStruct");
                IsNotEqualRefresh();
            }
        }
        #endregion

        #region Arguments
        public string Arguments
        {
            get
            {
                return _ipr_execaction.ScriptRunStruct.Arguments;
            }
            protected set
            {
                if (_ipr_execaction.ScriptRunStruct.Arguments == value) return;
                _ipr_execaction.ScriptRunStruct.Arguments = value;
                _isArgumentsEdited = Arguments != NewArguments;
                OnPropertyChanged("Arguments");
                OnPropertyChanged("IsNotEqualScriptRunStruct");
                IsNotEqualRefresh();
            }
        }
        protected bool _isArgumentsEdited = false;
        protected string _newArguments = null;
        public string NewArguments
        {
            get
            {
                return _newArguments;
            }
            set
            {
                if (_newArguments == value) return;
                _newArguments = value;
                _isArgumentsEdited = Arguments != NewArguments;
                OnPropertyChanged("NewArguments");
                OnPropertyChanged("IsNotEqualScriptRunStruct");
                IsNotEqualRefresh();
            }
        }
        #endregion

        #region IsNotEqual
        /// <summary>
        /// The action counts as changed when either the base fields or the path and arguments
        /// differ.
        /// </summary>
        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualScriptRunStruct;
            }
        }
        public bool IsNotEqualScriptRunStruct
        {
            get
            {
                return (_isPathEdited
                            || _isArgumentsEdited
                       );
            }
        }
        #endregion

        public override void Load(IPR_ExecutingAction execaction)
        {
            base.Load(execaction);

            if (execaction.__isset.scriptRunStruct)
                LoadScriptRunStruct(execaction.ScriptRunStruct);
        }


        public void LoadScriptRunStruct(IPR_EAT_ScriptRunStruct scriptrunstruct)
        {
            if (scriptrunstruct.__isset.path)
                Path = NewPath = scriptrunstruct.Path;

            if (scriptrunstruct.__isset.arguments)
                Arguments = NewArguments = scriptrunstruct.Arguments;
        }

        /// <summary>
        /// Same rule as the relay action: with onlyChanges, only differing fields are copied into
        /// the fresh ScriptRunStruct.
        /// </summary>
        public override IPR_ExecutingAction ToIPR(bool onlyChanges)
        {
            IPR_ExecutingAction ipr = base.ToIPR(onlyChanges);
            ipr.ScriptRunStruct = new IPR_EAT_ScriptRunStruct();
            if (!onlyChanges || (Path != NewPath))
                ipr.ScriptRunStruct.Path = NewPath;
            if (!onlyChanges || (Arguments != NewArguments))
                ipr.ScriptRunStruct.Arguments = NewArguments;
            return ipr;
        }

        /// <summary>
        /// Copies current values back into the pending ones; each New setter clears its own flag
        /// before the final notifications.
        /// </summary>
        public override void CancelToCurrent()
        {
            CancelToCurrentBase();
            NewPath = Path;
            NewArguments = Arguments;

            OnPropertyChanged("IsNotEqualScriptRunStruct");
            IsNotEqualRefresh();
        }

    }
    #region EmailAttachment
    /// <summary>
    /// Base view model for one email attachment (type, file name, content), using the same current
    /// and pending pattern. Its constructor is protected, so only the subclasses below create it.
    /// </summary>
    public class EmailAttachmentVM : ViewModelBaseNoDisposable
    {

        /// <summary>
        /// Load runs on the wrapped object itself, so current values stay as they are and only the
        /// pending side is filled.
        /// </summary>
        protected EmailAttachmentVM(IPR_EmailAttachment emailattach)
        {
            if (emailattach == null) throw new ArgumentNullException("emailattach");
            _emailattach = emailattach;
            Load(_emailattach);
        }
        private IPR_EmailAttachment _emailattach;

        public IPR_EmailAttachment EmailAttachment
        {
            get
            {
                return _emailattach;
            }
        }
        #region Type
        public IPR_EmailAttachmentType Type
        {
            get
            {
                return _emailattach.Type;
            }
            protected set
            {
                if (_emailattach.Type == value) return;
                _emailattach.Type = value;
                _isTypeEdited = Type != NewType;
                OnPropertyChanged("Type");
                IsNotEqualRefresh();

            }
        }
        protected bool _isTypeEdited = false;
        /// <summary>
        /// Text is only a placeholder until Load copies a set type.
        /// </summary>
        protected IPR_EmailAttachmentType _newType = IPR_EmailAttachmentType.Text; //будет заменен во время загрузки
        public IPR_EmailAttachmentType NewType
        {
            get
            {
                return _newType;
            }
            set
            {
                if (_newType == value) return;
                _newType = value;
                _isTypeEdited = Type != NewType;
                OnPropertyChanged("NewType");
                IsNotEqualRefresh();
            }
        }
        #endregion
        #region Filename
        public string Filename
        {
            get
            {
                return _emailattach.Filename;
            }
            protected set
            {
                if (_emailattach.Filename == value) return;
                _emailattach.Filename = value;
                // File name and content use HelperFunc.EqualStringsNull instead of the != operator
                // that the type field uses.
                _isFilenameEdited = !HelperFunc.EqualStringsNull(Filename, NewFilename);
                OnPropertyChanged("Filename");
                IsNotEqualRefresh();

            }
        }
        protected bool _isFilenameEdited = false;
        protected string _newFilename = null; //будет заменено во время загрузки
        public string NewFilename
        {
            get
            {
                return _newFilename;
            }
            set
            {
                if (_newFilename == value) return;
                _newFilename = value;
                _isFilenameEdited = !HelperFunc.EqualStringsNull(Filename, NewFilename);
                OnPropertyChanged("NewFilename");
                IsNotEqualRefresh();
            }
        }
        #endregion
        #region Content
        public string Content
        {
            get
            {
                return _emailattach.Content;
            }
            protected set
            {
                if (_emailattach.Content == value) return;
                _emailattach.Content = value;
                _isContentEdited = !HelperFunc.EqualStringsNull(Content, NewContent);
                OnPropertyChanged("Content");
                IsNotEqualRefresh();

            }
        }
        protected bool _isContentEdited = false;
        protected string _newContent = null; //будет заменено во время загрузки
        public string NewContent
        {
            get
            {
                return _newContent;
            }
            set
            {
                if (_newContent == value) return;
                _newContent = value;
                _isContentEdited = !HelperFunc.EqualStringsNull(Content, NewContent);
                OnPropertyChanged("NewContent");
                IsNotEqualRefresh();
            }
        }
        #endregion
        /// <summary>
        /// True when any of the type, file name or content fields has a pending value that differs
        /// from its current one.
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                return (_isContentEdited || _isFilenameEdited || _isTypeEdited);
            }
        }

        public event EventHandler IsNotEqualChanged;
        protected void OnIsNotEqualChanged(EventArgs e)
        {
            if (IsNotEqualChanged != null)
            {
                IsNotEqualChanged(this, e);
            }
        }
        protected void IsNotEqualRefresh()
        {
            OnPropertyChanged("IsNotEqual");
            OnIsNotEqualChanged(new EventArgs());
        }
        /// <summary>
        /// Only fields marked as set are copied; the others keep their defaults.
        /// </summary>
        public void Load(IPR_EmailAttachment ipr)
        {
            if (ipr.__isset.type)
                Type = NewType = ipr.Type;

            if (ipr.__isset.filename)
                Filename = NewFilename = ipr.Filename;

            if (ipr.__isset.content)

                Content = NewContent = ipr.Content;
        }

        /// <summary>
        /// Unlike the relay ToIPR, all three pending values are always assigned, even null ones.
        /// </summary>
        public IPR_EmailAttachment ToIPR()
        {
            IPR_EmailAttachment ipr = new IPR_EmailAttachment();
            ipr.Type = NewType;
            ipr.Filename = NewFilename;
            ipr.Content = NewContent;
            return ipr;
        }
    }

    /// <summary>
    /// Plain text attachment; it adds nothing to the base behaviour.
    /// </summary>
    public class EmailAttachmentTextVM : EmailAttachmentVM
    {
        public EmailAttachmentTextVM(IPR_EmailAttachment emailattach) : base(emailattach)
        {
        }
    }

    public class EmailAttachmentReportVM : EmailAttachmentVM
    {
        /// <summary>
        /// After the base constructor loads the attachment, the file name is overwritten on both
        /// sides with a fixed pattern containing {CUR_TIME}, and the wrapped object is overwritten
        /// with it too.
        /// </summary>
        public EmailAttachmentReportVM(IPR_EmailAttachment emailattach, ServerClientVM server, bool isServerCreated)
            : base(emailattach)
        {
            Filename = NewFilename = "Отчет_{CUR_TIME}.csv";
            // The generator gets the loaded content (the null-conditional is never reached here,
            // because the base constructor already threw on null) and keeps NewContent in sync
            // with its output.
            TemplateGenerator = new EmailReportTemplateGeneratorVM(server, emailattach?.Content, isServerCreated);
            // Only changes to GeneratedContent are copied; Content keeps the loaded value, so a
            // differing generated text shows up as a pending edit.
            TemplateGenerator.PropertyChanged += new PropertyChangedEventHandler(
                (object s, PropertyChangedEventArgs e) => {
                    if (e.PropertyName == "GeneratedContent")
                    {
                        NewContent = TemplateGenerator.GeneratedContent;
                    }
                });
            // Takes the generator's first output right away, since the handler above only reacts
            // to later changes.
            NewContent = TemplateGenerator.GeneratedContent;
        }
        public EmailReportTemplateGeneratorVM TemplateGenerator { get; protected set; }
    }

    public class EmailAttachmentFileVM : EmailAttachmentVM
    {
        public EmailAttachmentFileVM(IPR_EmailAttachment emailattach) : base(emailattach)
        {
        }
    }

    /// <summary>
    /// Same setup as the report attachment, but it uses the duration report generator.
    /// </summary>
    public class EmailAttachmentReportDurationVM : EmailAttachmentVM
    {
        public EmailAttachmentReportDurationVM(IPR_EmailAttachment emailattach, ServerClientVM server, bool isServerCreated)
            : base(emailattach)
        {
            Filename = NewFilename = "Отчет_{CUR_TIME}.csv";
            TemplateGenerator = new EmailDurationReportTemplateGeneratorVM(server, emailattach?.Content, isServerCreated);
            TemplateGenerator.PropertyChanged += new PropertyChangedEventHandler(
                (object s, PropertyChangedEventArgs e) => {
                    if (e.PropertyName == "GeneratedContent")
                    {
                        NewContent = TemplateGenerator.GeneratedContent;
                    }
                });
            NewContent = TemplateGenerator.GeneratedContent;
        }
        public EmailDurationReportTemplateGeneratorVM TemplateGenerator { get; protected set; }
    }
    /// <summary>
    /// Same setup as the report attachment, but it uses the gate-opened report generator.
    /// </summary>
    public class EmailAttachmentReportGateOpenedVM : EmailAttachmentVM
    {
        public EmailAttachmentReportGateOpenedVM(IPR_EmailAttachment emailattach, ServerClientVM server, bool isServerCreated)
            : base(emailattach)
        {
            Filename = NewFilename = "Отчет_{CUR_TIME}.csv";
            TemplateGenerator = new EmaiReportGateOpenedTemplateGeneratorVM(server, emailattach?.Content, isServerCreated);
            TemplateGenerator.PropertyChanged += new PropertyChangedEventHandler(
                (object s, PropertyChangedEventArgs e) => {
                    if (e.PropertyName == "GeneratedContent")
                    {
                        NewContent = TemplateGenerator.GeneratedContent;
                    }
                });
            NewContent = TemplateGenerator.GeneratedContent;
        }
        public EmaiReportGateOpenedTemplateGeneratorVM TemplateGenerator { get; protected set; }
    }
    #endregion

}

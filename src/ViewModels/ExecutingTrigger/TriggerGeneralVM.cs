/*
 * A general trigger whose conditions and actions the user edits freely. The constructor fixes
 * which condition and action types can be added, and offers plate-list export only when the server
 * reports that capability. The add commands create a view model through a factory, append a weak
 * reference to it, and subscribe it to change tracking. The remove commands unsubscribe an item
 * and flag it for removal from the server, but leave it in the list. CancelToCurrent rebuilds both
 * lists from the id lists stored in the trigger record.
 */
using System;
using System.Linq;
using System.Windows.Controls;

using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;

using System.Collections.ObjectModel;
using PrideTo.IPRecord.Main.Commands;
using System.Windows.Input;
namespace PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger
{
    public class TriggerGeneralVM : ExecutingTriggerVM
    {
        /// <summary>
        /// Backing field for IsExpandedConditionToAdd, whose setter raises PropertyChanged only on
        /// a real change.
        /// </summary>
        private bool isExpandedConditionToAdd = false;
        /// <summary>
        /// Hold the view models most recently created by the add commands. They stay strongly
        /// referenced here while the lists hold only weak references.
        /// </summary>
        protected ExecutingConditionBaseVM _conditionToAdd;
        protected ExecutingActionBaseVM _actionToAdd;

        public TriggerGeneralVM(IPR_ExecutingTrigger exectrigger, ServerClientVM server, bool isServerCreated)
            : base(exectrigger, server, isServerCreated)
        {
            ConditionTypeToAddList = new ObservableCollection<IPR_ExecutingConditionType>();
            ConditionTypeToAddList.Add(IPR_ExecutingConditionType.PlateRecognized);
            ConditionTypeToAddList.Add(IPR_ExecutingConditionType.TIMEOUT);
            ConditionTypeToAddList.Add(IPR_ExecutingConditionType.COM_PORT_RECEIVED);
            ConditionTypeToAddList.Add(IPR_ExecutingConditionType.CALL_TO_ED);

            ActionTypeToAddList = new ObservableCollection<IPR_ExecutingActionType>()
                {
                    IPR_ExecutingActionType.SCRIPT_RUN,
                    IPR_ExecutingActionType.SEND_EMAIL,
                    IPR_ExecutingActionType.RELE_SWITCH,
                    IPR_ExecutingActionType.COM_PORT_SEND,
                    IPR_ExecutingActionType.SET_CAM_PICTURE
                };
            // The export action type is offered only when the server capability flag is set.
            // Without it, the action list has five types.
            if (server.Capabilities.IsServerExportPlateList)
            {
                ActionTypeToAddList.Add(IPR_ExecutingActionType.ExportPlateList);
            }
            IsExpanded = true;
        }

        public bool IsExpandedConditionToAdd
        {
            get
            {
                return isExpandedConditionToAdd;
            }
            set
            {
                if (value != isExpandedConditionToAdd)
                {
                    isExpandedConditionToAdd = value;
                    OnPropertyChanged("IsExpandedConditionToAdd");
                }
            }
        }
        public ObservableCollection<IPR_ExecutingConditionType> ConditionTypeToAddList { get; protected set; }

        public ExecutingConditionBaseVM ConditionToAdd
        {
            get
            {
                return _conditionToAdd;
            }
            protected set
            {
                if (value == _conditionToAdd) { return; }
                _conditionToAdd = value;
                OnPropertyChanged("ConditionToAdd");
            }
        }

        public ObservableCollection<IPR_ExecutingActionType> ActionTypeToAddList { get; protected set; }

        public ExecutingActionBaseVM ActionToAdd
        {
            get
            {
                return _actionToAdd;
            }
            protected set
            {
                if (value == _actionToAdd)
                { return; }
                _actionToAdd = value;
                OnPropertyChanged("ActionToAdd");
            }
        }

        /// <summary>
        /// After the base rollback, both lists are reloaded from the ids stored in the trigger
        /// record, replacing the edited lists.
        /// </summary>
        public override void CancelToCurrent()
        {
            CancelToCurrentBase();
            LoadConditionsIdList(_ipr_exectrigger.ConditionsIdList);
            LoadActionsIdList(_ipr_exectrigger.ActionsIdList);
            OnPropertyChanged("IsNotEqual");
        }

        #region AddConditionToTriggerCommand
        /// <summary>
        /// Each command is created on first access and the same instance is reused afterwards. The
        /// other three commands below follow the same pattern.
        /// </summary>
        private DelegateCommand<IPR_ExecutingConditionType> _addConditionToTriggerCommand;
        public ICommand AddConditionToTriggerCommand
        {
            get
            {
                if (_addConditionToTriggerCommand == null)
                {
                    _addConditionToTriggerCommand = new DelegateCommand<IPR_ExecutingConditionType>(this.AddConditionToTrigger);
                }
                return _addConditionToTriggerCommand;
            }
        }
        /// <summary>
        /// The factory can return null for a type it does not build. In that case a warning is
        /// logged and the list is left unchanged.
        /// </summary>
        public void AddConditionToTrigger(IPR_ExecutingConditionType type)
        {
            ConditionToAdd = ExecutingConditionFactory.CreateConditionToAdd(type, Server);
            if (ConditionToAdd == null)
            {
                Log.Warn("ConditionToAdd == null type=" + type);
                return;
            }

            // The list holds only a weak reference, so the ConditionToAdd property is what keeps
            // the newest condition alive. Reassigning the list afterwards goes through its
            // property setter again.
            ConditionsList.Add(new WeakReference(ConditionToAdd));
            ConditionsList = ConditionsList;
            ConditionToAdd.IsNotEqualChanged += OnIsNotEqualChange;
        }
        #endregion
        #region AddActionToTriggerCommand
        private DelegateCommand<IPR_ExecutingActionType> _addActionToTriggerCommand;
        public ICommand AddActionToTriggerCommand
        {
            get
            {
                if (_addActionToTriggerCommand == null)
                {
                    _addActionToTriggerCommand = new DelegateCommand<IPR_ExecutingActionType>(this.AddActionToTrigger);
                }
                return _addActionToTriggerCommand;
            }
        }
        /// <summary>
        /// Follows the same sequence as AddConditionToTrigger: create through the factory, append a
        /// weak reference, reassign the list, and subscribe to change tracking.
        /// </summary>
        public void AddActionToTrigger(IPR_ExecutingActionType type)
        {

            ActionToAdd = ExecutingActionFactory.CreateActionToAdd(type, Server);
            ActionsList.Add(new WeakReference(ActionToAdd));
            ActionsList = ActionsList;
            ActionToAdd.IsNotEqualChanged += OnIsNotEqualChange;
        }
        #endregion

        #region RemoveConditionFromTriggerCommand
        private DelegateCommand<ExecutingConditionBaseVM> _removeConditionFromTriggerCommand;
        public ICommand RemoveConditionFromTriggerCommand
        {
            get
            {
                if (_removeConditionFromTriggerCommand == null)
                {
                    _removeConditionFromTriggerCommand =
                        new DelegateCommand<ExecutingConditionBaseVM>(this.RemoveConditionFromTrigger);
                }
                return _removeConditionFromTriggerCommand;
            }
        }
        /// <summary>
        /// The condition stays in ConditionsList. It is only unsubscribed from change tracking and
        /// flagged with IsToRemoveFromServer. A null argument just reassigns the list.
        /// </summary>
        public void RemoveConditionFromTrigger(ExecutingConditionBaseVM condvm)
        {
            var res = ConditionsList.FirstOrDefault(
                (WeakReference c) => { return c.Target == condvm; }
            );
            if (condvm != null)
            {
                condvm.IsNotEqualChanged -= OnIsNotEqualChange;
                condvm.IsToRemoveFromServer = true;
            }
            ConditionsList = ConditionsList;
        }
        #endregion
        #region RemoveActionFromTriggerCommand
        private DelegateCommand<ExecutingActionBaseVM> _removeActionFromTriggerCommand;
        public ICommand RemoveActionFromTriggerCommand
        {
            get
            {
                if (_removeActionFromTriggerCommand == null)
                {
                    _removeActionFromTriggerCommand =
                        new DelegateCommand<ExecutingActionBaseVM>(this.RemoveActionFromTrigger);
                }
                return _removeActionFromTriggerCommand;
            }
        }
        /// <summary>
        /// Same handling as RemoveConditionFromTrigger, for actions: the action stays listed,
        /// unsubscribed and flagged with IsToRemoveFromServer.
        /// </summary>
        public void RemoveActionFromTrigger(ExecutingActionBaseVM actvm)
        {
            var res = ActionsList.FirstOrDefault(
                (WeakReference c) => { return c.Target == actvm; }
            );
            if (actvm != null)
            {
                actvm.IsNotEqualChanged -= OnIsNotEqualChange;
                actvm.IsToRemoveFromServer = true;
            }
            ActionsList = ActionsList;
        }
        #endregion
    }
}

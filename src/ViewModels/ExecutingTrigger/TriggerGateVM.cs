/*
 * Models a gate trigger built from an entry condition, an optional second condition on a different
 * camera, and a gate-open action. When the loaded trigger has no conditions or actions, Load
 * builds temporary defaults. The pending "use different camera" choice lives in
 * NewIsUseDifferentCam, and the applied one in IsUseDifferentCam. _isIsUseDifferentCamEdited
 * records whether the two differ, so IsNotEqual can report it. The open-condition mode maps onto
 * the trigger's enabled flag: manual-only means disabled, and full-auto means enabled. Load also
 * swaps the two conditions when their directions look reversed. ToIPR and ToIPRConditionsIdList
 * send one or two condition ids depending on the pending choice, and ApplyChangeConditionList
 * adjusts directions before the base applies the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;

using System.Collections.ObjectModel;
namespace PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger
{
    public class TriggerGateVM : ExecutingTriggerVM
    {
        /// <summary>
        /// True while the applied and pending camera choices differ. Both camera setters recompute
        /// it after every change.
        /// </summary>
        protected bool _isIsUseDifferentCamEdited = false;
        protected bool _newIsUseDifferentCam = false;
        /// <summary>
        /// Starts as full-auto until Load or CancelToCurrent derives it from the trigger's enabled
        /// flag.
        /// </summary>
        protected EOpenConditionMode _openConditionMode = EOpenConditionMode.FullAuto;

        public TriggerGateVM(IPR_ExecutingTrigger exectrigger, ServerClientVM server, bool isServerCreated)
            : base(exectrigger, server, isServerCreated)
        {
            IsExpanded = true;
        }

        /// <summary>
        /// Returns a fixed label; any assigned value is discarded.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "Gate One";
            }
            set
            { }
        }

        public EOpenConditionMode OpenConditionMode
        {
            get
            {
                return _openConditionMode;
            }
            // Besides its own name, this also notifies both boolean views, since both are computed
            // from this field.
            protected set
            {
                if (_openConditionMode == value)
                { return; }
                _openConditionMode = value;
                OnPropertyChanged("OpenConditionMode");
                OnPropertyChanged("IsManualOnlyOpenConditionMode");
                OnPropertyChanged("IsFullAutoOpenConditionMode");
            }
        }

        public bool IsManualOnlyOpenConditionMode
        {
            get
            {
                return _openConditionMode == EOpenConditionMode.ManualOnly;
            }
            // Only true has an effect: it writes the field directly and sets NewIsEnabled to
            // false, so choosing manual-only also stages the trigger as disabled. False changes
            // nothing, but the notifications are still raised.
            set
            {
                if (value)
                {
                    _openConditionMode = EOpenConditionMode.ManualOnly;
                    NewIsEnabled = false;
                }
                OnPropertyChanged("OpenConditionMode");
                OnPropertyChanged("IsManualOnlyOpenConditionMode");
            }
        }

        public bool IsFullAutoOpenConditionMode
        {
            get
            {
                return _openConditionMode == EOpenConditionMode.FullAuto;
            }
            // Mirrors the manual-only setter: true selects full-auto and stages NewIsEnabled as
            // true.
            set
            {
                if (value)
                {
                    _openConditionMode = EOpenConditionMode.FullAuto;
                    NewIsEnabled = true;
                }
                OnPropertyChanged("OpenConditionMode");
                OnPropertyChanged("IsFullAutoOpenConditionMode");
            }
        }
        public bool IsUseDifferentCam
        {
            get
            {
                return _ipr_exectrigger.IsUseDifferentCam;
            }
            // Writes the applied value straight into the trigger record, then recomputes the
            // edited flag against the pending value.
            set
            {
                if (_ipr_exectrigger.IsUseDifferentCam == value)
                { return; }
                _ipr_exectrigger.IsUseDifferentCam = value;
                _isIsUseDifferentCamEdited = (IsUseDifferentCam != NewIsUseDifferentCam);
                OnPropertyChanged("IsUseDifferentCam");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool NewIsUseDifferentCam
        {
            get
            {
                return _newIsUseDifferentCam;
            }
            set
            {
                if (_newIsUseDifferentCam == value) { return; }
                _newIsUseDifferentCam = value;
                // Turning the choice on with at most one condition present supplies a second
                // condition. It is taken from the trigger's second stored id if there is one.
                // Otherwise it is a temporary plate-recognized condition on the second camera, or
                // on the first camera when only one exists. That temporary condition accepts
                // outbound and unknown directions but not inbound.
                if (value)
                {
                    if (ConditionsList.Count <= 1)
                    {
                        if (_ipr_exectrigger.ConditionsIdList != null && _ipr_exectrigger.ConditionsIdList.Count >= 2)
                        {
                            var guid = _ipr_exectrigger.ConditionsIdList[1];
                            var wr = Server.GetExecutingConditionByID(guid);
                            // If the id is not found, a warning is logged and the list keeps a
                            // single condition.
                            if (wr != null)
                            {
                                ConditionsList.Add(new WeakReference(wr));
                            }
                            else { Log.Warn("Не удалось найти условие с id " + guid + "."); }
                        }
                        else
                        {
                            var ipr_cond = new IPR_ECT_PlateRecognizedStruct()
                            {
                                CamId = GetSecondOrFirstDeviceID(),
                                IsDirectionIn = false,
                                IsDirectionOut = true,
                                IsDirectionUnknown = true,
                                ListAccessType = new List<string>()
                            };
                            _tempCondition2 = ExecutingConditionFactory.CreateTempPlateRecognizedCondition(Server, ipr_cond);
                            ConditionsList.Add(new WeakReference(_tempCondition2));
                        }
                        ConditionsList = ConditionsList;
                    }
                }
                // Runs for both values: switching off marks the second condition for removal from
                // the server, and switching on clears that mark again.
                UpdateIsToRemoveFromServerConditions(value);
                _isIsUseDifferentCamEdited = (IsUseDifferentCam != NewIsUseDifferentCam);
                OnPropertyChanged("NewIsUseDifferentCam");
                OnPropertyChanged("IsNotEqual");
            }
        }
        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || _isIsUseDifferentCamEdited;
            }
        }

        /// <summary>
        /// Only the condition at index 1 is touched. With fewer than two conditions, or a weak
        /// reference whose target is gone, nothing happens.
        /// </summary>
        protected void UpdateIsToRemoveFromServerConditions(bool isUseDifferentCam)
        {
            if (ConditionsList.Count >= 2)
            {
                var vm = ConditionsList[1].Target as ExecutingConditionBaseVM;
                if (vm != null)
                {
                    vm.IsToRemoveFromServer = !isUseDifferentCam;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the server has no executing device at index 0. This id
        /// feeds the default gate-open action in Load.
        /// </summary>
        protected string GetFirstExecutingDeviceID()
        {
            var dev = Server.GetExecutingDeviceByIndex(0);
            if (dev != null)
            {
                return dev.ID;
            }
            return "";
        }

        protected string GetFirstDeviceID()
        {
            var dev = Server.GetDeviceByIndex(0);
            if (dev != null)
            {
                return dev.ID;
            }
            return "";
        }

        /// <summary>
        /// With two cameras this returns the second one's id, with one camera the first one's id,
        /// and with none an empty string.
        /// </summary>
        protected string GetSecondOrFirstDeviceID()
        {
            var dev = Server.GetDeviceByIndex(1);
            if (dev != null)
            {
                return dev.ID;
            }
            dev = Server.GetDeviceByIndex(0);
            if (dev != null)
            {
                return dev.ID;
            }
            return "";
        }

        protected ConditionPlateRecognizedVM _tempCondition2 = null;
        protected ConditionPlateRecognizedVM _tempCondition1 = null;
        protected ExecutingActionBaseVM _tempAction1 = null;

        public override void Load(IPR_ExecutingTrigger exectrigger)
        {
            base.Load(exectrigger);

            // The pending value is set before the applied one. Either the applied setter then
            // recomputes the edited flag as false, or it returns early after the pending setter
            // already compared equal values. If the value is true, the pending setter may also add
            // the second condition to whatever base.Load left in the list.
            if (exectrigger.__isset.isUseDifferentCam)
            {
                bool _isUseDifferentCam = exectrigger.IsUseDifferentCam;
                NewIsUseDifferentCam = _isUseDifferentCam;
                IsUseDifferentCam = _isUseDifferentCam;
            }
            if (exectrigger.__isset.isEnabled)
            {
                if (!exectrigger.IsEnabled)
                {
                    OpenConditionMode = EOpenConditionMode.ManualOnly;
                }
                else
                {
                    OpenConditionMode = EOpenConditionMode.FullAuto;
                }
            }

            // With no conditions loaded, the single entry becomes a temporary plate-recognized
            // condition on the first camera that accepts every direction.
            if (ConditionsList == null || ConditionsList.Count == 0)
            {
                var ipr_cond = new IPR_ECT_PlateRecognizedStruct()
                {
                    CamId = GetFirstDeviceID(),
                    IsDirectionIn = true,
                    IsDirectionOut = true,
                    IsDirectionUnknown = true,
                    ListAccessType = new List<string>()
                };
                _tempCondition1 = ExecutingConditionFactory.CreateTempPlateRecognizedCondition(Server, ipr_cond);
                List<WeakReference> list1 = new List<WeakReference> { new WeakReference(_tempCondition1) };
                ConditionsList = new ObservableCollection<WeakReference>(list1);
            }
            // Puts the inbound condition first. If condition 0 is not inbound but condition 1 is,
            // the list is reversed. If neither is inbound, it is reversed only when condition 1 is
            // not outbound and condition 0 is. A dead reference or a non-plate condition yields
            // null, which counts as not true. The whole collection is reversed, so with more than
            // two items every position moves.
            if (ConditionsList.Count >= 2)
            {
                var cond_propped_0 = ConditionsList[0].Target as ConditionPlateRecognizedVM;
                bool? propped_0_in = cond_propped_0?.IsDirectionIn;
                var cond_propped_1 = ConditionsList[1].Target as ConditionPlateRecognizedVM;
                bool? propped_1_in = cond_propped_1?.IsDirectionIn;

                if (propped_0_in != true)
                {
                    if (propped_1_in == true)
                    {
                        var reversedconds = ConditionsList.Reverse();
                        ConditionsList = new ObservableCollection<WeakReference>(reversedconds);
                        Log.Warn("Исправлен неверный порядок условий (въезд, выезд)");
                    }
                    else
                    {
                        bool? propped_0_out = cond_propped_0?.IsDirectionOut;
                        bool? propped_1_out = cond_propped_1?.IsDirectionOut;
                        if (propped_1_out != true && propped_0_out == true)
                        {
                            var reversedconds = ConditionsList.Reverse();
                            ConditionsList = new ObservableCollection<WeakReference>(reversedconds);
                            Log.Warn("Исправлен неверный порядок условий (въезд, выезд)");
                        }
                    }
                }
            }
            // With no actions, a temporary gate-open action is created for the first executing
            // device, opening relay 1 for 5000 ms and named after this trigger.
            if (ActionsList == null || ActionsList.Count == 0)
            {
                var ipr_act = new IPR_ExecutingAction()
                {
                    Id = Guid.NewGuid().ToString(),
                    Type = IPR_ExecutingActionType.GateOpen,
                    Name = "Открыть " + Name,
                    IsEnabled = true,
                    GateOpenStruct = new IPR_EAT_GateOpenStruct()
                    {
                        DeviceId = GetFirstExecutingDeviceID(),
                        OpenRele = 1,
                        MsOpenDuration = 5000
                    }
                };
                _tempAction1 = ExecutingActionFactory.CreateAction(ipr_act, Server, false);

                List<WeakReference> list1 = new List<WeakReference> { new WeakReference(_tempAction1) };
                ActionsList = new ObservableCollection<WeakReference>(list1);
            }

            // These subscriptions come after the defaults are in place, so temporary items also
            // feed IsNotEqual. Every Load call subscribes again to whatever the lists then hold.
            foreach (var condref in ConditionsList)
            {
                var condvm = condref.Target as ExecutingConditionBaseVM;
                if (condvm != null)
                {
                    condvm.IsNotEqualChanged += OnIsNotEqualChange;
                }
            }
            foreach (var actref in ActionsList)
            {
                var actvm = actref.Target as ExecutingActionBaseVM;
                if (actvm != null)
                {
                    actvm.IsNotEqualChanged += OnIsNotEqualChange;
                }
            }
        }

        public override IPR_ExecutingTrigger ToIPR(bool onlyChanges)
        {
            IPR_ExecutingTrigger ipr = base.ToIPR(onlyChanges);

            // A full export always includes the camera choice, and a changes-only export includes
            // it only when it differs from the applied value. The enabled flag is always written,
            // derived from the mode.
            if (!onlyChanges || IsUseDifferentCam != NewIsUseDifferentCam)
            {
                ipr.IsUseDifferentCam = NewIsUseDifferentCam;
            }
            ipr.IsEnabled = !IsManualOnlyOpenConditionMode;
            return ipr;
        }

        /// <summary>
        /// Copying the applied camera choice into the pending one can add the second condition or
        /// re-mark it for removal. After that, the mode is rederived from IsEnabled.
        /// </summary>
        public override void CancelToCurrent()
        {
            CancelToCurrentBase();
            NewIsUseDifferentCam = IsUseDifferentCam;
            if (!IsEnabled)
            {
                OpenConditionMode = EOpenConditionMode.ManualOnly;
            }
            else
            {
                OpenConditionMode = EOpenConditionMode.FullAuto;
            }
            OnPropertyChanged("IsNotEqual");
        }


        override protected void ToIPRConditionsIdList(ref IPR_ExecutingTrigger ipr)
        {
            // Without a different camera, only the first condition's id is sent, even if a second
            // condition is still listed. If that reference's target is gone, the id list is not
            // assigned here.
            if (!NewIsUseDifferentCam)
            {
                if (ConditionsList.Count >= 1)
                {
                    var condvm = ConditionsList[0].Target as ExecutingConditionBaseVM;
                    if (condvm != null)
                    {
                        List<string> str = new List<string>
                        {
                            condvm.ID
                        };
                        ipr.ConditionsIdList = str;
                    }
                }
            }
            else
            {
                base.ToIPRConditionsIdList(ref ipr);
            }
        }



        override protected void ApplyChangeConditionList(ThriftService service)
        {
            // Before the base applies the list, the first condition is set to not outbound and the
            // second to not inbound. The second also takes the first's access-type list.
            // ElementAtOrDefault and the casts skip whichever of the two is missing.
            if (NewIsUseDifferentCam)
            {
                ConditionPlateRecognizedVM depcond_first = null;
                ConditionPlateRecognizedVM depcond_second = null;
                var condvmref0 = ConditionsList.ElementAtOrDefault(0);
                if (condvmref0 != null)
                {
                    depcond_first = condvmref0.Target as ConditionPlateRecognizedVM;
                    if (depcond_first != null)
                    {
                        depcond_first.NewIsDirectionOut = false;
                    }
                }
                var condvmref1 = ConditionsList.ElementAtOrDefault(1);
                if (condvmref1 != null)
                {
                    depcond_second = condvmref1.Target as ConditionPlateRecognizedVM;
                    if (depcond_second != null)
                    {
                        depcond_second.NewIsDirectionIn = false;
                        if (depcond_first != null)
                        {
                            depcond_second.NewAccessTypeList = depcond_first.NewAccessTypeList;
                        }
                    }
                }
            }
            base.ApplyChangeConditionList(service);
        }
    }
}

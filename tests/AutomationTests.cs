// Executing devices, and a gate trigger with its condition and action, opened from the gate control window.
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using Xunit;

namespace Tests
{
    public class AutomationTests : StandInTests
    {
        /// <summary>
        /// Adds one enabled network device, checks for the list-changed server event and returns
        /// the id the server gave it. Single() throws unless the list holds exactly one device, so
        /// this helper works only once per test, on an empty device list.
        /// </summary>
        private string AddGateDevice()
        {
            // No Id is set here; the caller gets the id back from the device list, not from this
            // object.
            OnNewSession(s => s.AddExecutingDevice(new IPR_ExecutingDeviceBase { Name = "Шлагбаум", Type = IPR_ExecutingDeviceType.Network, IsEnabled = true,
                Network = new IPR_NetworkDevice { Model = IPR_EDNetworkModel.Laurent, Param = new IPR_NetworkDeviceParam { IpAddress = "gate-board", Port = 80, Login = "l", Password = "p" } } }));
            ServerEvent(IPR_ServerEventType.EV_SERV_EXECUTING_DEVICE_LIST_CHANGED);
            return Get(s => s.GetExecutingDeviceList()).Single().Id;
        }

        // ExecutingDeviceAddVM adds (id from the server), ExecutingDeviceBaseVM changes only what is sent and enables, ServerClientVM.LookupsAndEvents removes.
        [Fact]
        public void ExecutingDeviceAddedChangedAndRemoved()
        {
            Assert.Empty(Get(s => s.SearchExecutingDevices(new IPR_SearchExecutingDeviceParam { IsCOM = true, IsGSM = false })));
            var id = AddGateDevice();
            // Name and Network are left unset in this change; the tuple check on the re-read
            // device shows the stored name and IP address survive it while IsEnabled turns false.
            OnNewSession(s => s.ChangeExecutingDevice(new IPR_ExecutingDeviceBase { Id = id, Type = IPR_ExecutingDeviceType.Network, IsEnabled = false }));
            // The change event already carries the disabled state, before the device list is read
            // again.
            Assert.False(ServerEvent(IPR_ServerEventType.EV_SERV_EXECUTING_DEVICE_CHANGE).ExecutingDevice.IsEnabled);
            var device = Get(s => s.GetExecutingDeviceList()).Single();
            Assert.Equal(("Шлагбаум", false, "gate-board"), (device.Name, device.IsEnabled, device.Network.Param.IpAddress));
            Run(s => s.RemoveExecutingDevice(id));
            Assert.Empty(Get(s => s.GetExecutingDeviceList()));
            // Removing an id that is already gone is refused with IPR_Exception, not ignored.
            Assert.Throws<IPR_Exception>(() => Run(s => s.RemoveExecutingDevice(id)));
        }

        // ExecutingTriggerVM.AddTriggerToServer: action and condition first, then the trigger naming them; the gate window runs the action; removal trigger first.
        [Fact]
        public void GateTriggerAddedOpensTheGateAndIsRemoved()
        {
            var device = AddGateDevice();
            var camera = AddCamera("rtsp://camera-7/");
            // Action, condition and trigger ids are made on the client with Guid.NewGuid, unlike
            // the device id, so the trigger's lists can name them before anything is sent;
            // DeviceId ties the action to the device added above.
            var action = new IPR_ExecutingAction { Id = Guid.NewGuid().ToString(), Name = "Открыть", Type = IPR_ExecutingActionType.GateOpen, IsEnabled = true,
                GateOpenStruct = new IPR_EAT_GateOpenStruct { DeviceId = device, OpenRele = 1, MsOpenDuration = 500, InputOpen = 0, IsTraceInputOpen = false } };
            // CamId ties the condition to the camera added above, and the condition list read back
            // must keep this camera id.
            var condition = new IPR_ExecutingCondition { Id = Guid.NewGuid().ToString(), Name = "Номер", Type = IPR_ExecutingConditionType.PlateRecognized, IsEnabled = true,
                PlateRecognizedStruct = new IPR_ECT_PlateRecognizedStruct { CamId = camera, IsDirectionIn = true, IsDirectionOut = false, IsDirectionUnknown = false, ListAccessType = new List<string>() } };
            var trigger = new IPR_ExecutingTrigger { Id = Guid.NewGuid().ToString(), Name = "Въезд", Type = IPR_ExecutingTriggerType.GATE, IsEnabled = true, IsUseDifferentCam = false,
                ConditionsIdList = new List<string> { condition.Id }, ActionsIdList = new List<string> { action.Id } };
            OnNewSession(s => { s.AddExecutingAction(action); s.AddExecutingCondition(condition); s.AddExecutingTrigger(trigger); });
            // The trigger-added event carries the trigger's action id list, so the link to the
            // action reaches listeners with the event itself.
            Assert.Equal(action.Id, ServerEvent(IPR_ServerEventType.EV_SERV_EXECUTING_TRIGGER_ADDED).Trigger.ActionsIdList.Single());
            Assert.Equal(camera, Get(s => s.GetExecutingConditionList()).Single().PlateRecognizedStruct.CamId);

            // Only Id and IsEnabled are sent; the next check reads the list and finds the name
            // kept and the trigger disabled.
            OnNewSession(s => s.ChangeExecutingTrigger(new IPR_ExecutingTrigger { Id = trigger.Id, IsEnabled = false }));
            Assert.Equal(("Въезд", false), (Get(s => s.GetExecutingTriggerList()).Single().Name, Get(s => s.GetExecutingTriggerList()).Single().IsEnabled));
            var stored = Get(s => s.GetExecutingActionList()).Single();
            // The stored action is run directly while its trigger is disabled, and the journal
            // then shows a remote gate opening, so a disabled trigger does not stop the action
            // being run by hand.
            OnNewSession(s => s.ExecuteAction(stored));
            Assert.Contains(Get(s => s.ServerJournalEventsList(new IPR_ServerJournalSearchParams())), e => e.Type == IPR_ServerJournalEventType.ED_GATE_OPENED_REMOTELY);

            OnNewSession(s => { s.RemoveExecutingTrigger(trigger.Id); s.RemoveExecutingCondition(condition.Id); s.RemoveExecutingAction(action.Id); });
            // Concat<object> joins three lists of different types so one Assert.Empty covers
            // triggers, conditions and actions.
            Assert.Empty(Get(s => s.GetExecutingTriggerList()).Concat<object>(Get(s => s.GetExecutingConditionList())).Concat(Get(s => s.GetExecutingActionList())));
        }
    }
}

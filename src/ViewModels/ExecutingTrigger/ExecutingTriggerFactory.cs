/*
 * Builds trigger view models from server trigger records and creates blank, not-yet-saved triggers
 * for the add forms. CreateTrigger picks the view model class from the record's Type. Each add
 * helper fills a new record with a placeholder Id, the fixed type, an enabled flag and a default
 * name numbered from the server's current trigger count. It then passes the record through
 * CreateTrigger with isServerCreated false, so the result is treated as a new trigger until it is
 * saved.
 */
using System;
using System.Linq;
using System.Timers;

using ContinuousLinq;

using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.Main.Helpers;



namespace PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger
{
    ////////////////////////////////////////
    #region [.ExecutingTriggerFactory.]

    public static class ExecutingTriggerFactory
    {
        /// <summary>
        /// Maps the record's Type to a concrete view model: GENERAL gives TriggerGeneralVM and GATE
        /// gives TriggerGateVM. Any other type value returns null rather than throwing, so callers
        /// must check the result. A null record throws before the switch reads Type.
        /// </summary>
        public static ExecutingTriggerVM CreateTrigger(IPR_ExecutingTrigger exectrig, ServerClientVM server, bool isServerCreated)
        {
            if (exectrig == null)
            {
                throw new ArgumentNullException("exectrig");
            }

            switch (exectrig.Type)
            {
                case IPR_ExecutingTriggerType.GENERAL:
                    return new TriggerGeneralVM(exectrig, server, isServerCreated);

                case IPR_ExecutingTriggerType.GATE:
                    return new TriggerGateVM(exectrig, server, isServerCreated);
            }

            return null;
        }


        public static TriggerGateVM CreateTriggerGateToAdd(ServerClientVM server)
        {
            // The placeholder Id is later replaced by a fresh GUID when the trigger is added to
            // the server. The name suffix is the current count plus one, so with two gate triggers
            // listed the new one gets suffix 3.
            var ipr_exectrig = new IPR_ExecutingTrigger()
            {
                Id = "_triggeraddid_",
                Type = IPR_ExecutingTriggerType.GATE,
                Name = "Шлагбаум " + (server.TriggerGateList.Count() + 1),
                IsEnabled = true
            };
            // Passing false for isServerCreated makes IsNotEqualBase true, so the new trigger
            // reports itself as unsaved.
            var trig = CreateTrigger(ipr_exectrig, server, false);
            trig.IsExpanded = false;

            return trig as TriggerGateVM; 
        }

        /// <summary>
        /// Works like CreateTriggerGateToAdd but for GENERAL triggers. It keeps the constructor's
        /// default IsExpanded and counts TriggerGeneralList for the name suffix.
        /// </summary>
        public static TriggerGeneralVM CreateTriggerGeneralToAdd(ServerClientVM server)
        {
            var ipr_exectrig = new IPR_ExecutingTrigger()
            {
                Id = "_triggergeneraladdid_",
                Type = IPR_ExecutingTriggerType.GENERAL,
                Name = "Действие " + (server.TriggerGeneralList.Count() + 1),
                IsEnabled = true
            };
            var trig = CreateTrigger(ipr_exectrig, server, false);

            return trig as TriggerGeneralVM;
        }

    }
    #endregion
    ////////////////////////////////////////
}

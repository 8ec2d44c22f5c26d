/*
 * Open-condition modes: ManualOnly, the default 0, or FullAuto.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.Models;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger {
    public enum EOpenConditionMode {
        ManualOnly,
        FullAuto
    }

}

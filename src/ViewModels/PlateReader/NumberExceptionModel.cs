/*
 * Enums and a callback delegate for plate reading; most members carry explicit values, but
 * PRTSR_NEWIGNORE has none and so follows PRTSR_FULLIGNORE as 3.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader {
    /// <summary>
    /// None is 0, so an unset country stays None.
    /// </summary>
    public enum PlateNumberCountry {
        None = 0,
        RUS = 1,
        KAZ = 2,
    }

    /// <summary>
    /// Starts at 1, so a default-initialized value matches no member.
    /// </summary>
    public enum PlateDetectorAlgoritm {
        PLT_ALG_23 = 1,
        PLT_ALG_234 = 2,
    }

    public enum NumberExceptionType {
        MANUAL_REMOVED = 0,
        MANUAL_ADDED = 1
    }

    public enum PlateReportItem2Type {
        PRT_NULL = 0,
        PRT_UNKNOWN = 1,
        PRT_IN = 2,
        PRT_OUT = 3,
        PRT_IN_OUT = 4,
    }

    public enum PlateReportSetResultType {
        PRTSR_CLOSE = 0,
        PRTSR_SAVE = 1,
        PRTSR_FULLIGNORE = 2,
        PRTSR_NEWIGNORE
    }

    public delegate void PlateReportSetResultCallback();
}

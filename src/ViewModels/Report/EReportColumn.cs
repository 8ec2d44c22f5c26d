/*
 * Report column identifiers numbered implicitly from 0 in declaration order, so reordering members
 * changes their integer values.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.Models;

namespace PrideTo.IPRecord.Main.ViewModels.Report {
    public enum EReportColumn {
        PlateNumber,
        Time,
        Direction,
        Camera,
        Server,
        AccessListType,
        Permission,
        Description,
        Edited,
        Comment,
        Duration
    }


}

/*
 * Maps a plate's permission to an access right: manual or automatic allowance gives Allowed,
 * manual or automatic denial gives Banned, and any other value gives Unknown.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Access right of a recognised plate, read from the permission it carries.
    /// </summary>
    public class AccessControlChecker
    {
        /// <summary>
        /// plate must not be null, because its Permission is read without a check.
        /// </summary>
        public AccessRightEnum Check(PlateItemVM plate)
        {
            switch (plate.Permission)
            {
                case IPR_PlatePermission.AllowedManual:
                case IPR_PlatePermission.AllowedAuto:
                    return AccessRightEnum.Allowed;
                case IPR_PlatePermission.DeniedManual:
                case IPR_PlatePermission.DeniedAuto:
                    return AccessRightEnum.Banned;
                default:
                    return AccessRightEnum.Unknown;
            }
        }
    }
}

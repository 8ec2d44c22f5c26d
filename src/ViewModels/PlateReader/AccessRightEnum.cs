namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Result of the access check of a recognised plate.
    /// </summary>
    public enum AccessRightEnum
    {
        Unknown,
        Allowed,
        Banned
    }
}

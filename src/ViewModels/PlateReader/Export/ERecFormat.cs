/*
 * Two record export formats; IPAutomoyka is 0, the default.
 */
namespace PrideTo.IPRecord.Main.ViewModels.PlateReader.Export
{
    public enum ERecFormat
    {
        IPAutomoyka,
        Helix
    }
}

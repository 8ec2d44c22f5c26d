namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Callback an access number or type view model runs when its number or name is edited.
    /// </summary>
    public delegate void RefreshFilterDelegate();
}

/*
 * CSV encoding choice with explicit values: Win1251 is 0, UTF8 is 1.
 */
namespace PrideTo.IPRecord.Main.ViewModels
{
    public enum EDefaultCSVEncoding
    {
        Win1251 = 0,
        UTF8 = 1
    }
}

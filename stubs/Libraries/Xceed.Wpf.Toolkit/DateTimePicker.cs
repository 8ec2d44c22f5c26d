// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker: the date-time field of DateTimeUpDown.
namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : DateTimeUpDown
    {
    }
}

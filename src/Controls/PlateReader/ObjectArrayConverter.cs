using System;
using System.Globalization;
using System.Windows.Data;

namespace PrideTo.IPRecord.Main.Controls.PlateReader
{
    /// <summary>
    /// Joins the values of a MultiBinding into one object array, e.g. a command parameter of several parts.
    /// </summary>
    public class ObjectArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return (object[])value;
        }
    }
}

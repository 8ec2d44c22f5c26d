using System;
using System.Globalization;
using System.Windows.Data;

namespace PrideTo.IPRecord.Main.ViewModels
{
	/// <summary>
	/// One-way value converter: a subclass gives Convert; converting back leaves the source as it is.
	/// </summary>
	public abstract class ConverterBase : IValueConverter
	{
		protected abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert(value, targetType, parameter, culture);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}

/*
 * Turns a device into Visible when the currently selected grid template contains it and Collapsed
 * when it does not; Invert flips the result.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PrideTo.IPRecord.Main.ViewModels
{
	[ValueConversion(typeof (DeviceBaseVM), typeof (Visibility))]
	public class VisualIsDeviceExistInSelectedGridTemplateConverter : ConverterBase
	{
		public GeneralViewModel GeneralVM { get; set; }
		public bool Invert { get; set; }

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
       {
           if (GeneralVM == null)
               return Invert ? Visibility.Visible : Visibility.Collapsed;
				if (!(value is DeviceBaseVM))
               return Invert ? Visibility.Visible : Visibility.Collapsed;
			// XOR with Invert flips the existence test. The template is looked up by indexing
			// GridTemplateList with SelectedGridTemplate.
			var retVal = GeneralVM.MainVM.GridTemplateList[GeneralVM.SelectedGridTemplate].ExistDevice(value as DeviceBaseVM) ^ Invert;
			return retVal ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}

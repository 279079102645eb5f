/*
 * A pass-through binding converter that stops in the debugger on every conversion in either
 * direction, so a binding's values can be inspected without being altered.
 */
namespace ZenmeTix.Wpf.Helpers
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Windows.Data;
	
	public class DebugDataBindingConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Debugger.Break();
			return value;
		}
		
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Debugger.Break();
			return value;
		}
	}
}

/*
 * WPF value converters that check whether a bound InterfaceType, or its name as a string, equals
 * the InterfaceVisible property. The derived class turns that bool into a Visibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using JalveTia.C;

namespace JalveTia.Classes
{
	[ValueConversion(typeof(InterfaceType), typeof(Visibility))]
	public class InterfaceTypeToVisibilityConverter : InterfaceTypeToBoolConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Reuses the base comparison. False maps to Collapsed, so the element takes no layout
			// space at all.
			return (bool)base.Convert(value, targetType, parameter, culture) ? Visibility.Visible : Visibility.Collapsed;
		}
	}


	[ValueConversion(typeof(InterfaceType), typeof(bool))]
	public class InterfaceTypeToBoolConverter : IValueConverter
	{
		public InterfaceType InterfaceVisible { get; set; }


		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is string s)
			{
				// Strings are converted with ZalneDex.Utils.stringToEnum before the comparison.
				return ZalneDex.Utils.stringToEnum<InterfaceType>(s) == this.InterfaceVisible;
			}

			if (value is InterfaceType interfaceType)
			{
				return interfaceType == this.InterfaceVisible;
			}

			// Any other value type, including null, throws.
			throw new Exception("Not a valid interface type type: " + value?.GetType());
		}


		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back is not supported
			throw new NotSupportedException();
		}
	}
}

/*
 * Returns true only when the bound string names the InterfaceVisible member, either by that
 * member's getName() text or by its enum name through Enum.TryParse; any other string gives false.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia
{
    [ValueConversion(typeof(InterfaceType), typeof(bool))]
    public class InterfaceTypeToBoolConverter : IValueConverter
    {
        public InterfaceType InterfaceVisible { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (InterfaceType itfcType in Enum.GetValues(typeof(InterfaceType)))
            {
                if ((string)value == itfcType.getName() && itfcType == InterfaceVisible) { return true; }
            }
            // Enum.TryParse also accepts numeric text, so "0" matches the member with value 0.
            if (Enum.TryParse((string)value, out InterfaceType result) && result == InterfaceVisible) { return true; }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Maps a List<InterfaceType> to a list of strings through ZalneDex.Utils.enumToString, and maps
 * strings back through stringToEnum<InterfaceType>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using JalveTia.C;

namespace JalveTia.Classes
{
    [System.Windows.Data.ValueConversion(typeof(List<InterfaceType>), typeof(List<string>))]
    public class InterfaceTypesToStringsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((List<InterfaceType>)value)
                .Select(ZalneDex.Utils.enumToString).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a List<string>, or the cast throws. Each element is converted in
            // turn and a new list is returned.
            return ((List<string>)value)
                .Select(ZalneDex.Utils.stringToEnum<InterfaceType>).ToList();
        }
    }
}

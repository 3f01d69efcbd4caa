/*
 * Reuses the base converter's match against up to three configured states, returning
 * Visibility.Visible on a match and otherwise Visibility.Collapsed, which removes the element from
 * layout.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using Lorvedor.JalveTia.Enums;

namespace Lorvedor.JalveTia
{
    [ValueConversion(typeof(ConnectionState), typeof(bool))]
    public class ConnectionStateToVisibilityConverter : ConnectionStateToBoolConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)base.Convert(value, targetType, parameter, culture) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

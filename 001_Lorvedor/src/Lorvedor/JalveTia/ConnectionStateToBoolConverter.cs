/*
 * Turns a ConnectionState into true when it equals any of three configurable states, and into
 * false otherwise, for WPF bindings. Each slot starts at the cast value -1, so an unset slot only
 * matches a state whose value is -1, and the one-argument constructor fills only the first slot.
 * ConvertBack throws, so a binding that writes back to the source fails.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using Lorvedor.JalveTia.Enums;

namespace Lorvedor.JalveTia
{
    [ValueConversion(typeof(ConnectionState), typeof(bool))]
    public class ConnectionStateToBoolConverter : IValueConverter
    {
        public ConnectionState connectionState1 { get; set; } = (ConnectionState)(-1);
        public ConnectionState connectionState2 { get; set; } = (ConnectionState)(-1);
        public ConnectionState connectionState3 { get; set; } = (ConnectionState)(-1);

        public ConnectionStateToBoolConverter() {    }
        public ConnectionStateToBoolConverter(ConnectionState connectionState)
        {
            this.connectionState1 = connectionState;
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-ConnectionState value makes this unboxing throw.
            ConnectionState curState = (ConnectionState)value;
            if (curState == connectionState1) { return true; }
            if (curState == connectionState2) { return true; }
            if (curState == connectionState3) { return true; }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Two WPF converters check a bound ConnectionState against up to three configured states.
 * ConnectionStateToBoolConverter returns true on any match. ConnectionStateToVisibilityConverter
 * reuses that answer and turns it into Visible or Collapsed, so both give the same result for the
 * same configuration.
 */
using JalveTia.Enums;
using System;
using System.Windows;
using System.Windows.Data;

namespace JalveTia.Classes
{
    [System.Windows.Data.ValueConversion(typeof(ConnectionState), typeof(bool))]
    public class ConnectionStateToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Unset slots stay ConnectionState.None. A bound value of None therefore matches whenever
        /// any slot is left unset; with only connectionState1 set, None still returns true through
        /// slot 2.
        /// </summary>
        public ConnectionState connectionState1 { get; set; } = ConnectionState.None;
        public ConnectionState connectionState2 { get; set; } = ConnectionState.None;
        public ConnectionState connectionState3 { get; set; } = ConnectionState.None;

        public ConnectionStateToBoolConverter()
        {
        }

        public ConnectionStateToBoolConverter(
            ConnectionState connectionState)
        {
            this.connectionState1 = connectionState;
        }

        public virtual object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so a null value or a value of any other type throws here
            // instead of returning false.
            ConnectionState connectionState = (ConnectionState)value;
            if (connectionState == connectionState1)
                return true;
            if (connectionState == connectionState2)
                return true;
            if (connectionState == connectionState3)
                return true;
            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding can only run one way; binding back from the target throws.
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(ConnectionState), typeof(bool))]
    public class ConnectionStateToVisibilityConverter : ConnectionStateToBoolConverter
    {
        public override object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Visible only when the base check matched; every other case, including no match at
            // all, gives Collapsed.
            return (bool)base.Convert(value, targetType, parameter, culture) == true ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * Converts a ProgramMode value to Visibility by reusing the base class's bool result for WPF
 * bindings.
 */
using Lorvedor.PluginFramework.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lorvedor.PluginFramework
{
    [ValueConversion(typeof(ProgramMode), typeof(Visibility))]
    public class ProgramModeToVisibilityConverter : ProgramModeToBoolConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A true result from the base converter shows the element; false collapses it, so it
            // takes no layout space.
            return (bool)base.Convert(value, targetType, parameter, culture) ?
                Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * Maps the base converter's match on InterfaceVisible to Visibility.Visible and a non-match to
 * Visibility.Collapsed, which hides the element and frees its layout space.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia
{
    [ValueConversion(typeof(InterfaceType), typeof(Visibility))]
    public class InterfaceTypeToVisibilityConverter : InterfaceTypeToBoolConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)base.Convert(value, targetType, parameter, culture) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * Maps a ProgramMode to a bool for WPF bindings. If any of DemoOnly, SimpleOnly or ExpertOnly is
 * set, only those exact modes give true and the feature flags are ignored. Otherwise ExpertFeature
 * accepts Expert, SimpleFeature accepts Simple and Expert, and Demo always gives false. For
 * example, SimpleFeature with Expert gives true, but SimpleOnly with Expert gives false.
 * ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using Lorvedor.PluginFramework.Enums;

namespace Lorvedor.PluginFramework
{
    [ValueConversion(typeof(Lorvedor.PluginFramework.Enums.ProgramMode), typeof(bool))]
    public class ProgramModeToBoolConverter : IValueConverter
    {
        public bool DemoOnly { get; set; }
        public bool SimpleOnly { get; set; }
        public bool ExpertOnly { get; set; }
        public bool SimpleFeature { get; set; }
        public bool ExpertFeature { get; set; }

        public virtual object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a ProgramMode.
            ProgramMode pm = (ProgramMode)value;
            
            if (DemoOnly && pm == ProgramMode.Demo) return true;
            if (SimpleOnly && pm == ProgramMode.Simple) return true;
            if (ExpertOnly && pm == ProgramMode.Expert) return true;
            if (DemoOnly||SimpleOnly||ExpertOnly) return false;

            if (ExpertFeature && pm == ProgramMode.Expert) return true;
            if (SimpleFeature)
            {
                if (pm == ProgramMode.Expert || pm == ProgramMode.Simple) return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

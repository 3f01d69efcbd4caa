using System;
using System.Windows;
using System.Windows.Data;
using JalveTia.C;

namespace JalveTia.Classes
{
    /// <summary>
    /// Returns Visible when the bound frame mode equals any of the eight configured modes, and
    /// Collapsed otherwise.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(FrameMode), typeof(Visibility))]
    public class FrameModeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// A slot that is never set keeps default(FrameMode), the member with value zero. That mode
        /// is then shown even if it was never listed.
        /// </summary>
        public FrameMode frameModeVisible1 { get; set; }
        public FrameMode frameModeVisible2 { get; set; }
        public FrameMode frameModeVisible3 { get; set; }
        public FrameMode frameModeVisible4 { get; set; }
        public FrameMode frameModeVisible5 { get; set; }
        public FrameMode frameModeVisible6 { get; set; }
        public FrameMode frameModeVisible7 { get; set; }
        public FrameMode frameModeVisible8 { get; set; }
        /// <summary>
        /// The cast throws on null or on a value of another type. The first match returns Visible,
        /// and only a value that matches no slot falls through to Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FrameMode frameMode = (FrameMode)value;
            if (frameMode == frameModeVisible1)
                return Visibility.Visible;
            if (frameMode == frameModeVisible2)
                return Visibility.Visible;
            if (frameMode == frameModeVisible3)
                return Visibility.Visible;
            if (frameMode == frameModeVisible4)
                return Visibility.Visible;
            if (frameMode == frameModeVisible5)
                return Visibility.Visible;
            if (frameMode == frameModeVisible6)
                return Visibility.Visible;
            if (frameMode == frameModeVisible7)
                return Visibility.Visible;
            if (frameMode == frameModeVisible8)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
        /// <summary>
        /// This is a one-way binding only, so a TwoWay binding that writes back throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

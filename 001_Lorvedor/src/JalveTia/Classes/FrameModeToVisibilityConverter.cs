/*
 * Shows an element only while the bound FrameMode equals one of up to eight modes set from XAML
 * through the properties frameModeVisible1 to frameModeVisible8. Each property writes into its own
 * slot of a nullable array. Convert checks the slots in order and returns Visible on the first
 * match; otherwise it returns Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using JalveTia.C;

namespace JalveTia.Classes
{
    [System.Windows.Data.ValueConversion(typeof(FrameMode), typeof(Visibility))]
    public class FrameModeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// A slot that is never set reads as default(FrameMode), the member with value zero, but it
        /// is not matched by Convert.
        /// </summary>
        private readonly FrameMode?[] visibleModes = new FrameMode?[8];
        /// <summary>
        /// The getter uses GetValueOrDefault, so reading a property cannot tell an unset slot from
        /// one explicitly set to the zero-valued mode.
        /// </summary>
        public FrameMode frameModeVisible1 { get { return visibleModes[0].GetValueOrDefault(); } set { visibleModes[0] = value; } }
        public FrameMode frameModeVisible2 { get { return visibleModes[1].GetValueOrDefault(); } set { visibleModes[1] = value; } }
        public FrameMode frameModeVisible3 { get { return visibleModes[2].GetValueOrDefault(); } set { visibleModes[2] = value; } }
        public FrameMode frameModeVisible4 { get { return visibleModes[3].GetValueOrDefault(); } set { visibleModes[3] = value; } }
        public FrameMode frameModeVisible5 { get { return visibleModes[4].GetValueOrDefault(); } set { visibleModes[4] = value; } }
        public FrameMode frameModeVisible6 { get { return visibleModes[5].GetValueOrDefault(); } set { visibleModes[5] = value; } }
        public FrameMode frameModeVisible7 { get { return visibleModes[6].GetValueOrDefault(); } set { visibleModes[6] = value; } }
        public FrameMode frameModeVisible8 { get { return visibleModes[7].GetValueOrDefault(); } set { visibleModes[7] = value; } }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unboxing cast: a null value or a non-FrameMode value throws.
            FrameMode frameMode = (FrameMode)value;
            // Comparing with a FrameMode? is lifted equality, so a null slot is never equal.
            // Assigning the same mode to two slots is harmless, because the first match already
            // returns Visible.
            if (frameMode == visibleModes[0])
                return Visibility.Visible;
            if (frameMode == visibleModes[1])
                return Visibility.Visible;
            if (frameMode == visibleModes[2])
                return Visibility.Visible;
            if (frameMode == visibleModes[3])
                return Visibility.Visible;
            if (frameMode == visibleModes[4])
                return Visibility.Visible;
            if (frameMode == visibleModes[5])
                return Visibility.Visible;
            if (frameMode == visibleModes[6])
                return Visibility.Visible;
            if (frameMode == visibleModes[7])
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; ConvertBack throws.
            throw new NotImplementedException();
        }
    }
}

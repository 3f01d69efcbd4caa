/*
 * Turns an integer binding value into a bool or a Visibility for WPF bindings, based on lists of
 * integers held in properties. IntToBoolConverter holds all the matching logic: either the value
 * must equal one of up to three accepted integers, or, once any exclusion slot is filled, it must
 * differ from every filled exclusion. IntToVisibilityConverter takes that bool and maps it to
 * Visible or Collapsed. Every other class only fills slots in its constructor, from DeviceType
 * members cast to int and a few raw integers, giving a fixed filter that can be declared as a XAML
 * resource. Conversion runs one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Lorvedor.JalveTia.C;
using System.Globalization;

namespace Lorvedor.JalveTia
{
    /// <summary>
    /// int.MinValue in any slot means the slot is empty, and filling any exclusion slot switches
    /// the whole converter to exclusion mode, in which int1 to int3 are ignored.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntToBoolConverter : IValueConverter
    {
        /// <summary>
        /// value is unboxed straight to int, so a null value or a boxed non-int throws instead of
        /// giving false; targetType, parameter and culture are not read.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int intVal = (int) value;

            // Exclusion mode is chosen as soon as any of the sixteen slots differs from
            // int.MinValue, whether or not int1 to int3 are also set.
            if (intNot01 != int.MinValue || intNot02 != int.MinValue || intNot03 != int.MinValue ||
                intNot04 != int.MinValue || intNot05 != int.MinValue || intNot06 != int.MinValue ||
                intNot07 != int.MinValue || intNot08 != int.MinValue || intNot09 != int.MinValue ||
                intNot10 != int.MinValue || intNot11 != int.MinValue || intNot12 != int.MinValue ||
                intNot13 != int.MinValue || intNot14 != int.MinValue || intNot15 != int.MinValue ||
                intNot16 != int.MinValue)
            {
                // for all ints set as Not1, Not2, ...
                bool result = true;

                // Each filled slot can only turn result to false and empty slots are skipped, so
                // slots need not be filled in order; with intNot01 = 5 and intNot02 = 7, input 7
                // gives true && (7 != 5) = true, then true && (7 != 7) = false. An input of
                // int.MinValue can never be excluded, because that value marks an empty slot.
                if (intNot01 != int.MinValue)
                    result = result && (intVal != intNot01);

                if (intNot02 != int.MinValue)
                    result = result && (intVal != intNot02);

                if (intNot03 != int.MinValue)
                    result = result && (intVal != intNot03);

                if (intNot04 != int.MinValue)
                    result = result && (intVal != intNot04);

                if (intNot05 != int.MinValue)
                    result = result && (intVal != intNot05);

                if (intNot06 != int.MinValue)
                    result = result && (intVal != intNot06);

                if (intNot07 != int.MinValue)
                    result = result && (intVal != intNot07);

                if (intNot08 != int.MinValue)
                    result = result && (intVal != intNot08);

                if (intNot09 != int.MinValue)
                    result = result && (intVal != intNot09);

                if (intNot10 != int.MinValue)
                    result = result && (intVal != intNot10);

                if (intNot11 != int.MinValue)
                    result = result && (intVal != intNot11);

                if (intNot12 != int.MinValue)
                    result = result && (intVal != intNot12);

                if (intNot13 != int.MinValue)
                    result = result && (intVal != intNot13);

                if (intNot14 != int.MinValue)
                    result = result && (intVal != intNot14);

                if (intNot15 != int.MinValue)
                    result = result && (intVal != intNot15);

                if (intNot16 != int.MinValue)
                    result = result && (intVal != intNot16);

                // True only when the value matched none of the filled exclusions.
                return result;
            }
            else
            {
                // for int1, int2, in3 values that must match
                if (intVal == int1)
                    return true;

                // Empty inclusion slots still hold int.MinValue, so an input of int.MinValue
                // compares equal to them and returns true; with no slot set, any other input falls
                // through to false.
                if (intVal == int2)
                    return true;

                if (intVal == int3)
                    return true;

                // Reached by every value that equals none of int1, int2 and int3; with
                // MlxEvkVgaVisibileConverter, which sets only int1, that is every value except
                // MLX75027_EVK_VGA.
                return false;
            }
        }

        /// <summary>
        /// Any binding that writes a value back to its source through this converter reaches the
        /// throw, so these converters only suit one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // we don't need bool to int conversion, just raise the exception now.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepted values for inclusion mode; the public setters let XAML or subclasses fill them.
        /// </summary>
        public int int1 { get; set; } = int.MinValue;
        public int int2 { get; set; } = int.MinValue;
        public int int3 { get; set; } = int.MinValue;

        /// <summary>
        /// Exclusion slots; filling any one of them takes precedence over int1 to int3. Sixteen is
        /// the limit, and XYZAmpColorOverlayDevicesVisibileConverter already fills all of them.
        /// </summary>
        public int intNot01 { get; set; } = int.MinValue;
        public int intNot02 { get; set; } = int.MinValue;
        public int intNot03 { get; set; } = int.MinValue;
        public int intNot04 { get; set; } = int.MinValue;
        public int intNot05 { get; set; } = int.MinValue;
        public int intNot06 { get; set; } = int.MinValue;
        public int intNot07 { get; set; } = int.MinValue;
        public int intNot08 { get; set; } = int.MinValue;
        public int intNot09 { get; set; } = int.MinValue;
        public int intNot10 { get; set; } = int.MinValue;
        public int intNot11 { get; set; } = int.MinValue;
        public int intNot12 { get; set; } = int.MinValue;
        public int intNot13 { get; set; } = int.MinValue;
        public int intNot14 { get; set; } = int.MinValue;
        public int intNot15 { get; set; } = int.MinValue;
        public int intNot16 { get; set; } = int.MinValue;
    }

    /// <summary>
    /// Keeps the base decision unchanged and only changes the output type, so every subclass below
    /// returns Visibility.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IntToVisibilityConverter : IntToBoolConverter, IValueConverter
    {
        /// <summary>
        /// false maps to Collapsed rather than Hidden, so the element also gives up its layout
        /// space; the cast to bool holds because IntToBoolConverter.Convert either returns a bool
        /// or throws.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)base.Convert(value, targetType, parameter, culture))
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Exclusion mode with two slots: collapsed for MLX75027_EVK_BRD and MLX75027_EVK_QVGA and
    /// visible for every other value, MLX75027_EVK_VGA included.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class MlxEvkQvgaCollapsedConverter : IntToVisibilityConverter
    {
        /// <summary>
        /// Constructor bodies run after the int.MinValue property initializers, so these
        /// assignments replace the defaults; a XAML attribute on the same property is applied after
        /// construction and would replace them again.
        /// </summary>
        public MlxEvkQvgaCollapsedConverter()
        {
            this.intNot01 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot02 = (int)DeviceType.MLX75027_EVK_QVGA;
        }
    }

    /// <summary>
    /// Inclusion mode: visible only for the three MLX75027 EVK values, exactly where
    /// RawPhasesDevicesVisibileConverter and XYZAmpDevicesVisibileConverter collapse.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class MlxEvkVisibileConverter : IntToVisibilityConverter
    {
        public MlxEvkVisibileConverter()
        {
            this.int1 = (int)DeviceType.MLX75027_EVK_BRD;
            this.int2 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.int3 = (int)DeviceType.MLX75027_EVK_VGA;
        }
    }

    /// <summary>
    /// Inclusion mode with one slot; int2 and int3 stay empty, so only MLX75027_EVK_VGA (or
    /// int.MinValue) gives Visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class MlxEvkVgaVisibileConverter : IntToVisibilityConverter
    {
        public MlxEvkVgaVisibileConverter()
        {
            this.int1 = (int)DeviceType.MLX75027_EVK_VGA;
        }
    }

    /// <summary>
    /// Inclusion mode: visible for REAL3_DESK, REAL3_IMX430 and the raw value 46624.
    /// EthBfDevicesTrueConverter below accepts only the first two, so input 46624 is Visible here
    /// but false there.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class EthBfDevicesVisibileConverter : IntToVisibilityConverter
    {
        public EthBfDevicesVisibileConverter()
        {
            this.int1 = (int)DeviceType.REAL3_DESK;
            this.int2 = (int)DeviceType.REAL3_IMX430;
            this.int3 = 46624;
        }
    }

    /// <summary>
    /// Keeps the bool output of the base class: true only for REAL3_DESK and REAL3_IMX430, false
    /// for everything else.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class EthBfDevicesTrueConverter : IntToBoolConverter
    {
        public EthBfDevicesTrueConverter()
        {
            this.int1 = (int)DeviceType.REAL3_DESK;
            this.int2 = (int)DeviceType.REAL3_IMX430;
        }
    }

    /// <summary>
    /// Exclusion mode over nine values: REAL3_DESK, REAL3_IMX430, raw 48705, the three MLX75027 EVK
    /// values, SG_VGA, PMD_WOI_25k and RVC_SENSOR; any other value, including ones not in
    /// DeviceType, is visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistAmpColorDevicesVisibileConverter : IntToVisibilityConverter
    {
        public DistAmpColorDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 48705;
            this.intNot04 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot05 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot06 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot07 = (int)DeviceType.SG_VGA;
            this.intNot08 = (int)DeviceType.PMD_WOI_25k;
            this.intNot09 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Fills the same nine exclusions as DistAmpColorDevicesVisibileConverter and
    /// XYZColorDevicesVisibileConverter, so all three give the same result for every input.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistColorDevicesVisibileConverter : IntToVisibilityConverter
    {
        public DistColorDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 48705;
            this.intNot04 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot05 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot06 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot07 = (int)DeviceType.SG_VGA;
            this.intNot08 = (int)DeviceType.PMD_WOI_25k;
            this.intNot09 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Collapsed only for the three MLX75027 EVK values; same slots as
    /// RawPhasesDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZAmpDevicesVisibileConverter : IntToVisibilityConverter
    {
        public XYZAmpDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot02 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot03 = (int)DeviceType.MLX75027_EVK_VGA;
        }
    }

    /// <summary>
    /// Same nine exclusions, in the same slot order, as DistColorDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZColorDevicesVisibileConverter : IntToVisibilityConverter
    {
        public XYZColorDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 48705;
            this.intNot04 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot05 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot06 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot07 = (int)DeviceType.SG_VGA;
            this.intNot08 = (int)DeviceType.PMD_WOI_25k;
            this.intNot09 = (int)DeviceType.RVC_SENSOR;
        }
    }
    /// <summary>
    /// Fourteen exclusions: the nine of XYZColorDevicesVisibileConverter plus raw 45856,
    /// REAL3_LORVEDOR_DB01, REAL3_DCS420CXX, REAL3_DCS630CXX and REAL3_DCS425CXX.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZConfColorDevicesVisibileConverter : IntToVisibilityConverter
    {
        public XYZConfColorDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;


            // Slot numbers here are shifted compared with XYZColorDevicesVisibileConverter, which
            // has no effect because exclusion mode checks every filled slot the same way.
            this.intNot08 = 48705;
            this.intNot09 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot10 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot11 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot12 = (int)DeviceType.SG_VGA;
            this.intNot13 = (int)DeviceType.PMD_WOI_25k;
            this.intNot14 = (int)DeviceType.RVC_SENSOR;
        }
    }
    /// <summary>
    /// Fills all sixteen exclusion slots, so no further value can be hidden here without more slots
    /// in IntToBoolConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZAmpColorOverlayDevicesVisibileConverter : IntToVisibilityConverter
    {
        public XYZAmpColorOverlayDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_LORVEDOR_DB01;

            this.intNot02 = (int)DeviceType.RVC_SENSOR;

            this.intNot03 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot04 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot05 = (int)DeviceType.MLX75027_EVK_QVGA;

            // The raw values 15844 and 18274 are excluded by this converter and by no other in
            // this file.
            this.intNot06 = 15844;
            this.intNot07 = 18274;

            this.intNot08 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot09 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot10 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot11 = (int)DeviceType.SG_VGA;
            this.intNot12 = (int)DeviceType.REAL3_IMX430;
            this.intNot13 = (int)DeviceType.PMD_WOI_25k;
            this.intNot14 = (int)DeviceType.REAL3_DESK;
            this.intNot15 = 45856;
            this.intNot16 = 48705;
        }
    }

    /// <summary>
    /// Shortest exclusion list: collapsed only for PMD_WOI_25k and RVC_SENSOR. The assignments omit
    /// "this." but set the same inherited properties.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistDevicesVisibileConverter : IntToVisibilityConverter
    {
        public DistDevicesVisibileConverter()
        {
            intNot01 = (int)DeviceType.PMD_WOI_25k;
            intNot02 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Fourteen exclusions; compared with XYZConfColorDevicesVisibileConverter it adds PMD_O3D3xx
    /// and leaves out MLX75027_EVK_VGA, so that device stays visible here.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistConfExtDevicesVisibileConverter : IntToVisibilityConverter
    {
        public DistConfExtDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot08 = (int)DeviceType.PMD_O3D3xx;


            this.intNot09 = 48705;
            this.intNot10 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot11 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot12 = (int)DeviceType.SG_VGA;
            this.intNot13 = (int)DeviceType.PMD_WOI_25k;
            this.intNot14 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Twelve exclusions: REAL3_DESK, REAL3_IMX430, raw 45856, REAL3_LORVEDOR_DB01, the three
    /// REAL3_DCS values, PMD_O3D3xx, raw 48705 and the three MLX75027 EVK values; SG_VGA,
    /// PMD_WOI_25k and RVC_SENSOR stay visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistAmpFlagsDevicesVisibileConverter : IntToVisibilityConverter
    {
        public DistAmpFlagsDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot08 = (int)DeviceType.PMD_O3D3xx;

            this.intNot09 = 48705;
            this.intNot10 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot11 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot12 = (int)DeviceType.MLX75027_EVK_VGA;
        }
    }

    /// <summary>
    /// Shares the first nine slots with DistAmpFlagsDevicesVisibileConverter, but of the MLX75027
    /// EVK values excludes only VGA and adds PMD_WOI_25k and RVC_SENSOR, so EVK_BRD and EVK_QVGA
    /// stay visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistAmpBalanceDevicesVisibileConverter : IntToVisibilityConverter
    {
        public DistAmpBalanceDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot08 = (int)DeviceType.PMD_O3D3xx;

            this.intNot09 = 48705;
            this.intNot10 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot11 = (int)DeviceType.PMD_WOI_25k;
            this.intNot12 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Nine exclusions that leave REAL3_DESK, REAL3_IMX430, SG_VGA and all three MLX75027 EVK
    /// values visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class AmpDevicesVisibileConverter : IntToVisibilityConverter
    {
        public AmpDevicesVisibileConverter()
        {
            this.intNot01 = 45856;
            this.intNot02 = (int)DeviceType.REAL3_LORVEDOR_DB01;

            this.intNot03 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot04 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot05 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot06 = (int)DeviceType.PMD_O3D3xx;

            this.intNot07 = 48705;
            this.intNot08 = (int)DeviceType.PMD_WOI_25k;
            this.intNot09 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Collapsed for the three MLX75027 EVK values plus PMD_WOI_25k and RVC_SENSOR.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class ZAmpDevicesVisibileConverter : IntToVisibilityConverter
    {
        public ZAmpDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot02 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot03 = (int)DeviceType.MLX75027_EVK_VGA;

            this.intNot04 = (int)DeviceType.PMD_WOI_25k;
            this.intNot05 = (int)DeviceType.RVC_SENSOR;
        }
    }
    /// <summary>
    /// Same twelve exclusions, in the same slots, as DistAmpFlagsDevicesVisibileConverter and
    /// IntensitiesDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZAmpFlagsDevicesVisibileConverter : IntToVisibilityConverter
    {
        public XYZAmpFlagsDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot08 = (int)DeviceType.PMD_O3D3xx;

            this.intNot09 = 48705;
            this.intNot10 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot11 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot12 = (int)DeviceType.MLX75027_EVK_VGA;
        }
    }

    /// <summary>
    /// Seven exclusions; unlike most lists here it leaves raw 45856 and 48705, REAL3_LORVEDOR_DB01,
    /// the REAL3_DCS values, PMD_O3D3xx and SG_VGA visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawdistAmpDevicesVisibileConverter : IntToVisibilityConverter
    {
        public RawdistAmpDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;

            this.intNot03 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot04 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot05 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot06 = (int)DeviceType.PMD_WOI_25k;
            this.intNot07 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Same three slots as XYZAmpDevicesVisibileConverter, so both converters give the same result
    /// for every input.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawPhasesDevicesVisibileConverter : IntToVisibilityConverter
    {
        public RawPhasesDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot02 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot03 = (int)DeviceType.MLX75027_EVK_VGA;
        }
    }

    /// <summary>
    /// Twelve exclusions identical to XYZAmpFlagsDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IntensitiesDevicesVisibileConverter : IntToVisibilityConverter
    {
        public IntensitiesDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot08 = (int)DeviceType.PMD_O3D3xx;

            this.intNot09 = 48705;
            this.intNot10 = (int)DeviceType.MLX75027_EVK_BRD;
            this.intNot11 = (int)DeviceType.MLX75027_EVK_QVGA;
            this.intNot12 = (int)DeviceType.MLX75027_EVK_VGA;
        }
    }

    /// <summary>
    /// Same first nine slots as DistAmpBalanceDevicesVisibileConverter, then SG_VGA, PMD_WOI_25k
    /// and RVC_SENSOR, so every MLX75027 EVK value stays visible here.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawPhasesExtDevicesVisibileConverter : IntToVisibilityConverter
    {
        public RawPhasesExtDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot08 = (int)DeviceType.PMD_O3D3xx;
            this.intNot09 = 48705;
            this.intNot10 = (int)DeviceType.SG_VGA;
            this.intNot11 = (int)DeviceType.PMD_WOI_25k;
            this.intNot12 = (int)DeviceType.RVC_SENSOR;
        }
    }

    /// <summary>
    /// Thirteen exclusions: those of RawPhasesExtDevicesVisibileConverter plus MLX75027_EVK_VGA, so
    /// among the MLX75027 EVK values only BRD and QVGA stay visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawQIDevicesVisibileConverter : IntToVisibilityConverter
    {
        public RawQIDevicesVisibileConverter()
        {
            this.intNot01 = (int)DeviceType.REAL3_DESK;
            this.intNot02 = (int)DeviceType.REAL3_IMX430;
            this.intNot03 = 45856;
            this.intNot04 = (int)DeviceType.REAL3_LORVEDOR_DB01;
            this.intNot05 = (int)DeviceType.REAL3_DCS420CXX;
            this.intNot06 = (int)DeviceType.REAL3_DCS630CXX;
            this.intNot07 = (int)DeviceType.REAL3_DCS425CXX;
            this.intNot08 = (int)DeviceType.PMD_O3D3xx;

            this.intNot09 = 48705;
            this.intNot10 = (int)DeviceType.MLX75027_EVK_VGA;
            this.intNot11 = (int)DeviceType.SG_VGA;
            this.intNot12 = (int)DeviceType.PMD_WOI_25k;

            this.intNot13 = (int)DeviceType.RVC_SENSOR;
        }
    }

}

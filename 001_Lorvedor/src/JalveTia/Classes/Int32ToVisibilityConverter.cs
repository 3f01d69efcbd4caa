/*
 * Each class here is a converter for use in XAML. It keeps all matching logic of its base class
 * (IntToVisibilityConverter, or IntToBoolConverter for EthBfDevicesTrueConverter) and only fills
 * that base's slots in its constructor. The slots int1 to int3 and intNot01 to intNot18 receive
 * ModuleType members cast to uint. Which slots are filled, and with which module types, is the
 * only difference between these classes. No class overrides a member, so changing which devices a
 * converter covers means editing these assignments. Several converters fill the same set of module
 * types, some in a different slot order.
 */
using System.Windows;
using System.Windows.Data;
using System.Linq.Expressions;
using JalveTia.C;

namespace JalveTia.Classes
{
    /// <summary>
    /// Fills only intNot01 and intNot02, with Mlxevk and MlxevkIrs. Mlxevk21, which
    /// MlxEvkVisibileConverter lists next to them, is not assigned here.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class MlxEvkQvgaCollapsedConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public MlxEvkQvgaCollapsedConverter()
        {
            intNot01 = (uint)ModuleType.Mlxevk;
            intNot02 = (uint)ModuleType.MlxevkIrs;
        }
    }

    /// <summary>
    /// Puts Mlxevk, MlxevkIrs and Mlxevk21 into the slots int1 to int3 rather than the intNot
    /// slots. XYZAmpDevicesVisibileConverter holds the same three types in intNot01 to intNot03.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class MlxEvkVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public MlxEvkVisibileConverter()
        {
            int1 = (uint)ModuleType.Mlxevk;
            int2 = (uint)ModuleType.MlxevkIrs;
            int3 = (uint)ModuleType.Mlxevk21;
        }
    }

    /// <summary>
    /// Uses the single slot int1, holding Mlxevk21. No other slot is assigned by this constructor.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IlluPowerVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public IlluPowerVisibileConverter()
        {
            int1 = (uint)ModuleType.Mlxevk21;
        }
    }

    /// <summary>
    /// Holds Fgr100 and Evf100 in int1 and int2. The next class fills the same two slots with the
    /// same values.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class EthBfDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public EthBfDevicesVisibileConverter()
        {
            int1 = (uint)ModuleType.Fgr100;
            int2 = (uint)ModuleType.Evf100;
        }
    }

    /// <summary>
    /// Same slots and module types as EthBfDevicesVisibileConverter, but it derives from
    /// IntToBoolConverter, so the same two module types are checked by the bool-producing base
    /// instead.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class EthBfDevicesTrueConverter : Lorvedor.Settings.IntToBoolConverter
    {
        public EthBfDevicesTrueConverter()
        {
            int1 = (uint)ModuleType.Fgr100;
            int2 = (uint)ModuleType.Evf100;
        }
    }

    /// <summary>
    /// Fills int1 and int2 with Vd1127l and Vd1828. ChannelSelectionDevicesVisibileConverter, a
    /// separate class with a similar name further down, assigns neither of these two types.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class ChannelSelctionDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public ChannelSelctionDevicesVisibileConverter()
        {
            int1 = (uint)ModuleType.Vd1127l;
            int2 = (uint)ModuleType.Vd1828;
        }
    }

    /// <summary>
    /// Assigns eleven module types to intNot01 to intNot11: Fgr100, Evf100, SimHw, the three Mlxevk
    /// types, Vd6286, Vd7010, Vd7016, Vgc100 and Vd1127l.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistAmpColorDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public DistAmpColorDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.SimHw;
            intNot04 = (uint)ModuleType.Mlxevk;
            intNot05 = (uint)ModuleType.MlxevkIrs;
            intNot06 = (uint)ModuleType.Mlxevk21;
            intNot07 = (uint)ModuleType.Vd6286;
            intNot08 = (uint)ModuleType.Vd7010;
            intNot09 = (uint)ModuleType.Vd7016;
            intNot10 = (uint)ModuleType.Vgc100;
            intNot11 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Matches DistAmpColorDevicesVisibileConverter slot for slot. With no further property
    /// settings, the two give the same result for every module type.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistColorDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public DistColorDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.SimHw;
            intNot04 = (uint)ModuleType.Mlxevk;
            intNot05 = (uint)ModuleType.MlxevkIrs;
            intNot06 = (uint)ModuleType.Mlxevk21;
            intNot07 = (uint)ModuleType.Vd6286;
            intNot08 = (uint)ModuleType.Vd7010;
            intNot09 = (uint)ModuleType.Vd7016;
            intNot10 = (uint)ModuleType.Vgc100;
            intNot11 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Assigns Mlxevk, MlxevkIrs and Mlxevk21 to intNot01 to intNot03, the same types in the same
    /// slots as RawPhasesDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZAmpDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public XYZAmpDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Mlxevk;
            intNot02 = (uint)ModuleType.MlxevkIrs;
            intNot03 = (uint)ModuleType.Mlxevk21;
        }
    }

    /// <summary>
    /// Holds the same eleven module types as DistAmpColorDevicesVisibileConverter, but puts Vd1127l
    /// in intNot12, so intNot11 is not assigned by this constructor.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZColorDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public XYZColorDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.SimHw;
            intNot04 = (uint)ModuleType.Mlxevk;
            intNot05 = (uint)ModuleType.MlxevkIrs;
            intNot06 = (uint)ModuleType.Mlxevk21;
            intNot07 = (uint)ModuleType.Vd6286;
            intNot08 = (uint)ModuleType.Vd7010;
            intNot09 = (uint)ModuleType.Vd7016;
            intNot10 = (uint)ModuleType.Vgc100;
            intNot12 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Fills seventeen intNot slots. Compared with XYZColorDevicesVisibileConverter it adds
    /// ModuleB320, Vd1365, Vh7180, Vh6980, Vh7170 and Vd1828, which pushes several shared types
    /// into later slots.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZConfColorDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public XYZConfColorDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.SimHw;
            intNot09 = (uint)ModuleType.Mlxevk;
            intNot10 = (uint)ModuleType.MlxevkIrs;
            intNot11 = (uint)ModuleType.Mlxevk21;
            intNot12 = (uint)ModuleType.Vd6286;
            intNot13 = (uint)ModuleType.Vd7010;
            intNot14 = (uint)ModuleType.Vd7016;
            intNot15 = (uint)ModuleType.Vgc100;
            intNot16 = (uint)ModuleType.Vd1828;
            intNot17 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Holds the same seventeen module types as XYZConfColorDevicesVisibileConverter, but in a
    /// different order, so a given type sits in a different intNot slot in each.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZAmpColorOverlayDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public XYZAmpColorOverlayDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Vd1365;
            intNot02 = (uint)ModuleType.Vd7016;
            intNot03 = (uint)ModuleType.Mlxevk;
            intNot04 = (uint)ModuleType.Mlxevk21;
            intNot05 = (uint)ModuleType.MlxevkIrs;
            intNot06 = (uint)ModuleType.Vh7180;
            intNot07 = (uint)ModuleType.Vh6980;
            intNot08 = (uint)ModuleType.Vh7170;
            intNot09 = (uint)ModuleType.Vd6286;
            intNot10 = (uint)ModuleType.Evf100;
            intNot11 = (uint)ModuleType.Vd7010;
            intNot12 = (uint)ModuleType.Fgr100;
            intNot13 = (uint)ModuleType.ModuleB320;
            intNot14 = (uint)ModuleType.SimHw;
            intNot15 = (uint)ModuleType.Vgc100;
            intNot16 = (uint)ModuleType.Vd1828;
            intNot17 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Assigns only Vd7010 and Vd7016, to intNot01 and intNot02. Both also appear in
    /// ZAmpDevicesVisibileConverter and RawdistAmpDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public DistDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Vd7010;
            intNot02 = (uint)ModuleType.Vd7016;
        }
    }

    /// <summary>
    /// Fills sixteen intNot slots. Unlike DistAmpFlagsDevicesVisibileConverter, it includes Vd7010
    /// and Vd7016 and leaves out Mlxevk21 and Vd6286.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistConfExtDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public DistConfExtDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk;
            intNot11 = (uint)ModuleType.MlxevkIrs;
            intNot12 = (uint)ModuleType.Vd7010;
            intNot13 = (uint)ModuleType.Vd7016;
            intNot14 = (uint)ModuleType.Vgc100;
            intNot15 = (uint)ModuleType.Vd1828;
            intNot16 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Fills sixteen types into intNot01 to intNot16. IntensitiesDevicesVisibileConverter assigns
    /// identical types to identical slots. XYZAmpFlagsDevicesVisibileConverter uses the same types,
    /// with Vd6286 and Vgc100 swapped between intNot13 and intNot14.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistAmpFlagsDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public DistAmpFlagsDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk;
            intNot11 = (uint)ModuleType.MlxevkIrs;
            intNot12 = (uint)ModuleType.Mlxevk21;
            intNot13 = (uint)ModuleType.Vd6286;
            intNot14 = (uint)ModuleType.Vgc100;
            intNot15 = (uint)ModuleType.Vd1828;
            intNot16 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Fills fifteen intNot slots. Compared with DistAmpFlagsDevicesVisibileConverter, it adds
    /// Vd7010 and Vd7016 and omits Vgc100, Vd1828 and Vd1127l.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistAmpConfDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public DistAmpConfDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk21;
            intNot11 = (uint)ModuleType.Vd7010;
            intNot12 = (uint)ModuleType.Vd7016;
            intNot13 = (uint)ModuleType.Mlxevk;
            intNot14 = (uint)ModuleType.MlxevkIrs;
            intNot15 = (uint)ModuleType.Vd6286;
        }
    }

    /// <summary>
    /// Fills sixteen intNot slots. Compared with DistAmpConfDevicesVisibileConverter, it drops
    /// Mlxevk and MlxevkIrs and adds Vgc100, Vd1828 and Vd1127l.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class DistAmpBalanceDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public DistAmpBalanceDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk21;
            intNot11 = (uint)ModuleType.Vd7010;
            intNot12 = (uint)ModuleType.Vd7016;
            intNot13 = (uint)ModuleType.Vd6286;
            intNot14 = (uint)ModuleType.Vgc100;
            intNot15 = (uint)ModuleType.Vd1828;
            intNot16 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Fills ten intNot slots: ModuleB320, Vd1365, the three Vh types, Vd7540, SimHw, Vd7010,
    /// Vd7016 and Vd6286. Fgr100, Evf100 and the three Mlxevk types are not among them.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class AmpDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public AmpDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.ModuleB320;
            intNot02 = (uint)ModuleType.Vd1365;
            intNot03 = (uint)ModuleType.Vh7180;
            intNot04 = (uint)ModuleType.Vh6980;
            intNot05 = (uint)ModuleType.Vh7170;
            intNot06 = (uint)ModuleType.Vd7540;
            intNot07 = (uint)ModuleType.SimHw;
            intNot08 = (uint)ModuleType.Vd7010;
            intNot09 = (uint)ModuleType.Vd7016;
            intNot10 = (uint)ModuleType.Vd6286;
        }
    }

    /// <summary>
    /// Fills five intNot slots: the three Mlxevk types, then Vd7010 and Vd7016.
    /// RawdistAmpDevicesVisibileConverter holds the same five after Fgr100 and Evf100, so each one
    /// sits two slots later there.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class ZAmpDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public ZAmpDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Mlxevk;
            intNot02 = (uint)ModuleType.MlxevkIrs;
            intNot03 = (uint)ModuleType.Mlxevk21;
            intNot04 = (uint)ModuleType.Vd7010;
            intNot05 = (uint)ModuleType.Vd7016;
        }
    }

    [ValueConversion(typeof(int), typeof(Visibility))]
    public class XYZAmpFlagsDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public XYZAmpFlagsDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk;
            intNot11 = (uint)ModuleType.MlxevkIrs;
            intNot12 = (uint)ModuleType.Mlxevk21;
            intNot13 = (uint)ModuleType.Vgc100;
            intNot14 = (uint)ModuleType.Vd6286;
            intNot15 = (uint)ModuleType.Vd1828;
            intNot16 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Fills seven intNot slots: Fgr100 and Evf100 first, then the five types of
    /// ZAmpDevicesVisibileConverter in the same relative order.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawdistAmpDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public RawdistAmpDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;

            intNot03 = (uint)ModuleType.Mlxevk;
            intNot04 = (uint)ModuleType.MlxevkIrs;
            intNot05 = (uint)ModuleType.Mlxevk21;
            intNot06 = (uint)ModuleType.Vd7010;
            intNot07 = (uint)ModuleType.Vd7016;
        }
    }

    /// <summary>
    /// Fills three intNot slots with the Mlxevk types, the same as XYZAmpDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawPhasesDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public RawPhasesDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Mlxevk;
            intNot02 = (uint)ModuleType.MlxevkIrs;
            intNot03 = (uint)ModuleType.Mlxevk21;
        }
    }

    /// <summary>
    /// Fills sixteen intNot slots, identical slot for slot to DistAmpFlagsDevicesVisibileConverter.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IntensitiesDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public IntensitiesDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk;
            intNot11 = (uint)ModuleType.MlxevkIrs;
            intNot12 = (uint)ModuleType.Mlxevk21;
            intNot13 = (uint)ModuleType.Vd6286;
            intNot14 = (uint)ModuleType.Vgc100;
            intNot15 = (uint)ModuleType.Vd1828;
            intNot16 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Fills fifteen intNot slots and none of the three Mlxevk types. RawQIDevicesVisibileConverter
    /// adds Mlxevk21 to this set.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawPhasesExtDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public RawPhasesExtDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Vd6286;
            intNot11 = (uint)ModuleType.Vd7010;
            intNot12 = (uint)ModuleType.Vd7016;
            intNot13 = (uint)ModuleType.Vgc100;
            intNot14 = (uint)ModuleType.Vd1828;
            intNot15 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Same types as RawPhasesExtDevicesVisibileConverter plus Mlxevk21. Placing Mlxevk21 at
    /// intNot10 moves Vd6286 and every later type up one slot.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class RawQIDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public RawQIDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk21;
            intNot11 = (uint)ModuleType.Vd6286;
            intNot12 = (uint)ModuleType.Vd7010;
            intNot13 = (uint)ModuleType.Vd7016;
            intNot14 = (uint)ModuleType.Vgc100;
            intNot15 = (uint)ModuleType.Vd1828;
            intNot16 = (uint)ModuleType.Vd1127l;
        }
    }

    /// <summary>
    /// Fills eighteen intNot slots, the most in this file. It is the only converter here that
    /// assigns ModuleB509 and Module524D. It does not assign Vd1828 or Vd1127l, the two types
    /// ChannelSelctionDevicesVisibileConverter places in int1 and int2.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class ChannelSelectionDevicesVisibileConverter : Lorvedor.Settings.IntToVisibilityConverter
    {
        public ChannelSelectionDevicesVisibileConverter()
        {
            intNot01 = (uint)ModuleType.Fgr100;
            intNot02 = (uint)ModuleType.Evf100;
            intNot03 = (uint)ModuleType.ModuleB320;
            intNot04 = (uint)ModuleType.Vd1365;
            intNot05 = (uint)ModuleType.Vh7180;
            intNot06 = (uint)ModuleType.Vh6980;
            intNot07 = (uint)ModuleType.Vh7170;
            intNot08 = (uint)ModuleType.Vd7540;
            intNot09 = (uint)ModuleType.SimHw;
            intNot10 = (uint)ModuleType.Mlxevk21;
            intNot11 = (uint)ModuleType.Vd6286;
            intNot12 = (uint)ModuleType.Vd7010;
            intNot13 = (uint)ModuleType.Vd7016;
            intNot14 = (uint)ModuleType.Vgc100;
            intNot15 = (uint)ModuleType.ModuleB509;
            intNot16 = (uint)ModuleType.Mlxevk;
            intNot17 = (uint)ModuleType.MlxevkIrs;
            intNot18 = (uint)ModuleType.Module524D;
        }
    }
}

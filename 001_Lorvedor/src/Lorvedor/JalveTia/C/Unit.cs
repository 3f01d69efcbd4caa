/*
 * Distance units; Millimeter is 3, leaving 2 unused, and -1 marks unknown.
 */
namespace Lorvedor.JalveTia.C
{
    public enum Unit
    {
        UnitLess = 0,
        Meter = 1,
        Millimeter = 3,
        Unknown = -1
    }
}

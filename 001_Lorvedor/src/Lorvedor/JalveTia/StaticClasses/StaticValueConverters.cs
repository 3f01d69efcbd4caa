/*
 * Converts InterfaceType values to and from text, accepting several spellings when parsing.
 */
using System;
using Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia.StaticClasses
{
    public static class StaticValueConverters
    {
        public static string toString(InterfaceType interfaceType)
        {
            return interfaceType.getName();
        }

        /// <summary>
        /// Tried in order: null or blank gives None; a "0x" prefix is read as a 16-bit hex number
        /// ("0x1F" gives 31, above 0xFFFF throws OverflowException); then the member name,
        /// case-sensitive, which Enum.TryParse also accepts as a decimal number; then a
        /// case-insensitive match on getName(); anything else throws.
        /// </summary>
        public static InterfaceType toInterfaceType(string interfaceTypeString)
        {
            if (interfaceTypeString == null || interfaceTypeString.Trim() == "")
                return InterfaceType.None;

            if (interfaceTypeString.StartsWith("0x"))
                return (InterfaceType) Convert.ToUInt16(interfaceTypeString, 16);

            if (Enum.TryParse(interfaceTypeString, out InterfaceType result))
                return result;

            foreach (InterfaceType item in Enum.GetValues(typeof(InterfaceType)))
                if (String.Equals(item.getName(), interfaceTypeString, StringComparison.InvariantCultureIgnoreCase))
                    return item;


            throw new Exception($"Invalid connection interface / device type: {interfaceTypeString}");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia
{
    public class RegisterConfiguration
    {
        public int address;
        public string name;
        /// <summary>
        /// Description list starts at 0!
        /// </summary>
        public string[] fieldnames;
        /// <summary>
        /// Description list starts at 0!
        /// </summary>
        public bool[] signedflags;
        /// <summary>
        /// Description list starts at 0! Order of masks must be increasing.
        /// </summary>
        public ulong[] masks;
        /// <summary>
        /// Description list starts at 0!
        /// </summary>
        public double[] factors;

        public const string Local = "Local";
        public const string LibParam = "LibParam";
        /// <summary>
        /// Dictionary containing a list of register configurations groups for every device type.
        /// </summary>
        private readonly static Dictionary<DeviceType, List<string>> registerConfigurationsGroupsByDeviceType_ = new Dictionary<DeviceType, List<string>>();
        /// <summary>
        /// Dictionary containing a list of register configurations within every group.
        /// </summary>
        private readonly static Dictionary<string, List<RegisterConfiguration>> registerConfigurationsByGroup_ = new Dictionary<string, List<RegisterConfiguration>>();

        /// <summary>
        /// Creates a new register configuration.
        /// </summary>
        /// <param name="address">Register address.</param>
        /// <param name="name">Name of the register.</param>
        /// <param name="fieldnames">Names of the fields.</param>
        /// <param name="signedflags">Fields' signs.</param>
        /// <param name="masks">Field masks.</param>
        /// <param name="factors">Field scaling factors.</param>
        public RegisterConfiguration(int address, string name, string[] fieldnames, bool[] signedflags, ulong[] masks, double[] factors)
        {
            // All four arrays describe the same fields by index, so they must have equal length. A
            // null array throws here before any check message is built.
            if (fieldnames.Length != signedflags.Length || fieldnames.Length != masks.Length || fieldnames.Length != factors.Length)
                throw new Exception("Can't instantiate register 0x" + address.ToString("x4") + " " + name + ", because description, signed, masks or factors differ in length!");

            // The masks must not overlap and must strictly increase, so masks[i] belongs to a
            // higher bit range than masks[i - 1]. maskcheck collects every field bit for the width
            // test below.
            ulong maskcheck = masks[0];
            for (uint i = 1; i < masks.Length; i++)
            {
                // Overlap is tested first, so two masks that share bits report overlap, not wrong
                // order.
                if ((masks[i] & masks[i - 1]) > 0)
                    throw new Exception("Can't instantiate register 0x" + address.ToString("x4") + " " + name + ", because masks overlap!");
                if (masks[i] <= masks[i - 1])
                    throw new Exception("Can't instantiate register 0x" + address.ToString("x4") + " " + name + ", because masks order wrong!");

                maskcheck |= masks[i];
            }

            // This counts the position of the highest set bit, not the number of set bits. For
            // example, masks 0x00FF and 0xFF00 give maskcheck 0xFFFF and bits = 16, which passes.
            // Mask 0x0F alone gives bits = 4, which throws.
            uint bits = 0;
            while (maskcheck != 0)
            {
                maskcheck >>= 1;
                bits++;
            }
            if ((bits % 8) != 0)
                throw new Exception("Can't instantiate register 0x" + address.ToString("x4") + " " + name + ", because masks must add up to 16bit, 32bit or 64bit!");

            // A register is accepted if it has either a name or an address of 0 or more. A
            // negative address marks a register that is known only by name.
            if (string.IsNullOrWhiteSpace(name) && address < 0)
                throw new Exception("Can't instantiate a register without a name or an address!");

            this.address = address;
            this.name = name;
            this.fieldnames = fieldnames;
            this.signedflags = signedflags;
            this.masks = masks;
            this.factors = factors;
        }

        /// <summary>
        /// An empty string means the register has no address. This matches the address &lt; 0 rule
        /// used in the lookups.
        /// </summary>
        public string addressString
        {
            get
            {
                if (address >= 0) return "0x" + address.ToString("x4");
                else return "";
            }
        }

        public string allFieldnamesString
        {
            get { return String.Join("  ", fieldnames); }
        }

        /// <summary>
        /// Each flag is shown as "+" or "-", separated by two spaces. An empty array gives "".
        /// </summary>
        public string allSignedflagsString
        {
            get
            {
                string result = "";
                foreach (var i in signedflags)
                {
                    if (!String.IsNullOrEmpty(result))
                        result += "  ";
                    if (i)
                        result += "+";
                    else
                        result += "-";
                }
                return result;
            }
        }

        /// <summary>
        /// The "hex" prefix tells the reader the masks that follow are hexadecimal, because they
        /// are written without "0x".
        /// </summary>
        public string allMasksString
        {
            get
            {
                string result = "hex";
                foreach (var i in masks)
                    result += "  " + i.ToString("x");
                return result;
            }
        }

        public string allFactorsString
        {
            get { return String.Join("  ", factors); }
        }

        /// <summary>
        /// Returns all register names, mapped to devicetypes.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static List<string> getRegisterNames(int deviceType)
        {
            List<string> radiolabels = new List<string>();
            List<string> groups = new List<string>();

            // A copy is taken so that adding Local and LibParam does not change the shared
            // per-device list.
            groups = getRegisterConfiguratiosGroupsClone((DeviceType)deviceType);

            groups.Add(Local);

            if (deviceType != (int)DeviceType.NONE) groups.Add(LibParam);

            foreach (var group in groups)
            {
                List<RegisterConfiguration> registerconfigurations;
                // A group with no registered configurations is skipped rather than throwing.
                if (getRegisterConfigurations(group, out registerconfigurations))
                    foreach (var reg in registerconfigurations)
                    {
                        // A register with an address appears twice: once as its bare name and once
                        // as "0x0010: Name" for address 0x10. A register without an address
                        // appears once.
                        radiolabels.Add(reg.name);

                        if (reg.address >= 0)
                            radiolabels.Add("0x" + reg.address.ToString("x4") + ": " + reg.name);
                    }
            }

            // The sort ignores case, so names with different capitals sort next to each other.
            radiolabels.Sort((a, b) => a.ToLowerInvariant().CompareTo(b.ToLowerInvariant()));

            return radiolabels;
        }

        /// <summary>
        /// Clones the RegisterConfigurationsGroups.
        /// </summary>
        /// <param name="deviceType">DeviceType to clone groups from.</param>
        /// <returns></returns>
        private static List<string> getRegisterConfiguratiosGroupsClone(DeviceType deviceType)
        {
            List<string> table = new List<string>();

            List<string> registerconfigurationsgroup;

            if (registerConfigurationsGroupsByDeviceType_.TryGetValue(deviceType, out registerconfigurationsgroup))
                table = new List<string>(registerconfigurationsgroup.ToArray());

            return table;
        }

        /// <summary>
        /// Gets a RegisterConfiguration from his name or address.
        /// </summary>
        /// <param name="deviceType">DeviceType to search register in</param>
        /// <param name="nameOrAddress">RegisterName or Address.</param>
        /// <returns></returns>
        public static RegisterConfiguration getRegisterConfiguration(int deviceType, string nameOrAddress)
        {
            List<string> groups = getRegisterConfiguratiosGroupsClone((DeviceType)deviceType);
            groups.Add(Local);
            groups.Add(LibParam);

            try
            {
                foreach (var group in groups)
                {
                    List<RegisterConfiguration> registerconfigurations;
                    if (getRegisterConfigurations(group, out registerconfigurations))
                        foreach (var reg in registerconfigurations)
                            if (String.Equals(reg.name, nameOrAddress.Trim(), StringComparison.InvariantCultureIgnoreCase))
                                return reg;
                }
            }
            catch { return null; }

            return null;
        }

        /// <summary>
        /// Gets a RegisterConfiguration from his name or address.
        /// </summary>
        /// <param name="deviceType">DeviceType to search register in</param>
        /// <param name="registerAddress">Register address.</param>
        /// <returns></returns>
        public static RegisterConfiguration getRegisterConfiguration(int deviceType, int registerAddress)
        {
            List<string> groups = getRegisterConfiguratiosGroupsClone((DeviceType)deviceType);

            try
            {
                foreach (var group in groups)
                {
                    List<RegisterConfiguration> registerconfigurations;
                    if (getRegisterConfigurations(group, out registerconfigurations))
                        foreach (var reg in registerconfigurations)
                            if (reg.address == registerAddress)
                                return reg;
                }
            }
            catch { return null; }

            return null;
        }

        /// <summary>
        /// Checks whether a name or numberic address is valid.
        /// </summary>
        /// <param name="nameOrAddress"></param>
        /// <returns>true if nameOrAddress is vaild</returns>
        public static bool isValidNameOrAddress(string nameOrAddress)
        {
            // Any string that converts to an address of 0 or more is accepted without being looked
            // up.
            if (LorvedorTofApi.stringToRegisterAddress(nameOrAddress) >= 0)
                return true;

            List<string> groups = new List<string>();
            // The name is checked against the groups of every device type, not one device. A name
            // valid for any device therefore counts as valid.
            foreach (var group in registerConfigurationsGroupsByDeviceType_)
                groups.AddRange(group.Value);

            groups.Add(Local);
            groups.Add(LibParam);

            try
            {
                foreach (var group in groups)
                {
                    List<RegisterConfiguration> registerconfigurations;
                    if (getRegisterConfigurations(group, out registerconfigurations))
                        foreach (var reg in registerconfigurations)
                            if (String.Equals(reg.name, nameOrAddress.Trim(), StringComparison.InvariantCultureIgnoreCase))
                                return true;
                }
            }
            catch { return false; }

            return false;
        }

        /// <summary>
        /// Gets a list of all DeviceTypes with available RegisterConfigurationGroups.
        /// </summary>
        /// <returns>Enumerable list of all DeviceTypes with available RegisterConfigurationGroups.</returns>
        public static IEnumerable<int> getRegisterConfigurationDeviceTypes()
        {
            // This returns a lazy view over the live keys. Enumerating it while registrations
            // change throws.
            return registerConfigurationsGroupsByDeviceType_.Keys.Select(x => (int)x);
        }

        /// <summary>
        /// Gets all available RegisterConfigurationGroups for a certain DeviceType.
        /// </summary>
        /// <param name="deviceType">DeviceType to get RegsiterConfigurationGroups for.</param>
        /// <returns>Enumerable list with RegisterConfigurationGroups in string format.</returns>
        public static List<string> getRegisterConfigurationGroups(int deviceType)
        {
            // An unregistered device type throws KeyNotFoundException. The returned list is the
            // shared one, so changes to it affect every lookup.
            return registerConfigurationsGroupsByDeviceType_[(DeviceType)deviceType];
        }

        /// <summary>
        /// Gets all available RegisterConfigurationGroups.
        /// </summary>
        /// <returns>Enumerable list with all RegisterConfigurationGroups in string format.</returns>
        public static IEnumerable<string> getRegisterConfigurationGroups()
        {
            return registerConfigurationsByGroup_.Keys;
        }

        /// <summary>
        /// Gets a list of RegisterConfigurations in a Group
        /// </summary>
        /// <param name="group">Group to get RegisterConfigurations from.</param>
        /// <returns></returns>
        public static List<RegisterConfiguration> getRegisterConfigurations(string group)
        {
            // An unknown group throws KeyNotFoundException, unlike the private TryGetValue
            // overload, which returns false.
            return registerConfigurationsByGroup_[group];
        }

        /// <summary>
        /// Try to get a list of RegisterConfigurations in a Group
        /// </summary>
        /// <param name="group"></param>
        /// <param name="registerConfigurations"></param>
        /// <returns></returns>
        private static bool getRegisterConfigurations(string group, out List<RegisterConfiguration> registerConfigurations)
        {
            return registerConfigurationsByGroup_.TryGetValue(group, out registerConfigurations);
        }
    }
}

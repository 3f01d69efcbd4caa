/*
 * Holds the fixed layout of one register: per-field names, sign flags, bit masks and scale
 * factors, plus read and write callbacks, and checks that layout once in the constructor. The
 * arrays are index-aligned, and the masks ascend from bit 0 and must cover the register without
 * gaps, so shift, width and value ranges can be derived from a single mask. Register instances
 * share a config to pack and unpack field values, while denotation and matches build labels from
 * prefix, address and name and compare labels against them.
 */
using ZalneDex;
using System;
using System.Linq;

namespace Lorvedor.JalveTia
{
    /// <summary>
    /// Basically a struct, holding all configuration/description data for a register.
    /// Each Register, which holds its 32bit value, knows the RegisterConfig, which it was created with.
    /// This way, you can have two different Register_t holding their own values (e.g. for offline/online processing),
    /// but both use the same configuration for masking, converting to and from "real" values.
    /// </summary>
    public class RegisterConfig
    {
        public delegate double ReadRegisterDelegate(int address);
        public delegate void WriteRegisterDelegate(int address, double value);

        readonly public string prefix;//for recreating the denotation
        readonly public int address;
        readonly public string name;
        /// <summary>
        /// Opposite order than in C, that means fieldnames[0] is the rightmost value.
        /// </summary>
        readonly public string[] fieldnames;
        /// <summary>
        /// Allows the register to be signed. Opposite order than in C, that means signedflags[0] is the rightmost value.
        /// </summary>
        readonly public bool[] signedflags;
        /// <summary>
        /// Bitmasks for each value. Has to be in the same order as fieldnames, i.e. masks[0] is the rightmost value.
        /// </summary>
        readonly public ulong[] masks;
        /// <summary>
        /// Conversion between device and user space. Has to be in the same order as fieldnames, i.e. factors[0] is the rightmost value.
        /// </summary>
        readonly public double[] factors;
        /// <summary>
        /// Function for reading this register.
        /// </summary>
        readonly public ReadRegisterDelegate readRegister;
        /// <summary>
        /// Function for writing this register.
        /// </summary>
        readonly public WriteRegisterDelegate writeRegister;

        public RegisterConfig(string prefix, int address, string name, string[] fieldnames, bool[] signedflags,
            ulong[] masks, double[] factors, ReadRegisterDelegate readRegister, WriteRegisterDelegate writeRegister)
        {
            if (fieldnames.Length != signedflags.Length || fieldnames.Length != masks.Length || fieldnames.Length != factors.Length)
            {
                throw new Exception($"Can't instantiate register 0x{address.ToString("x4")} {name}, because description, signed, masks " +
                    $"or factors differ in length!");
            }

            ulong masksCombined = masks[0];
            for (uint i = 1; i < masks.Length; ++i) //check if masks are disjunct and have no gaps
            {
                if ((masks[i] & masks[i - 1]) > 0)
                {
                    throw new Exception($"Can't instantiate register 0x{address.ToString("x4")} {name}, because masks overlap!");
                }

                // Masks must rise strictly in value, so masks[0] holds the lowest-order field,
                // matching the rightmost-first order of fieldnames.
                if (masks[i] <= masks[i - 1])
                {
                    throw new Exception($"Can't instantiate register 0x{address.ToString("x4")} {name}, because masks order wrong!");
                }

                masksCombined |= masks[i];
            }

            // Strips the run of set bits from bit 0 upward, and anything left means a zero bit
            // lies below a set bit. For example, 0x0F and 0xF0 combine to 0xFF, which shifts down
            // to 0 and passes, while 0x0F and 0xF00 give 0xF0F and leave 0xF0 after four shifts,
            // so construction throws. A lowest mask not starting at bit 0, such as 0x0E, also
            // throws because the loop never runs.
            uint shift = 0;
            while ((masksCombined & 1) > 0)
            {
                masksCombined >>= 1;
                shift++;
            }
            if (masksCombined > 0) { throw new Exception($"Can't instantiate register 0x{address.ToString("x4")} {name}, because masks have gaps!"); }

            // Either a non-blank name or a non-negative address is required, since denotation and
            // matches identify the register by one of them.
            if (string.IsNullOrWhiteSpace(name) && address < 0)
            {
                throw new Exception("Can't instantiate a register without a name or an address!");
            }

            this.prefix = prefix;
            this.address = address;
            this.name = name;

            this.fieldnames = fieldnames;
            this.signedflags = signedflags;
            this.masks = masks;
            this.factors = factors;
            this.readRegister = readRegister;
            this.writeRegister = writeRegister;
        }

        public string addressString => (address >= 0) ? ("0x" + address.ToString("x4")) : "";
        /// <summary>
        /// Builds "prefix: name" when both exist, "0x8b03: name" when only the name exists, and the
        /// bare hex address when the name is empty; matches compares labels in these forms.
        /// </summary>
        public string denotation
        {
            get //e.g. CA: 0x8b03 VDA_and_SoC_Config: 0x8b03 ADC_D8CalRoughI
            {
                if (!string.IsNullOrEmpty(name))
                {
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        return prefix + ": " + name; //gets parsed with matches()
                    }
                    else
                    {
                        return "0x" + address.ToString("x4") + ": " + name;
                    }
                }
                else
                {
                    return "0x" + address.ToString("x4");
                }
            }
        }
        /// <summary>
        /// 0xABCD or NameOfRegister.
        /// </summary>
        public string nameOrAddressString => string.IsNullOrWhiteSpace(name) ? ("0x" + address.ToString("x4")) : name;
        public bool matches(string denotation)
        {
            if (denotation == null) { return false; }
            if (denotation.Contains(":"))
            {
                // Only the parts before and after the first colon are used; text after a second
                // colon is ignored.
                string[] splits = denotation.Split(':');
                int _ = splits.Length;
                // A non-negative result from toRegisterAddress is treated as an address, and
                // anything else falls back to text comparison.
                int denotationPrefix = splits[0].toRegisterAddress();
                // A register created without a prefix is denoted by its address instead.
                int thisPrefix = string.IsNullOrEmpty(prefix) ? address : prefix.toRegisterAddress();
                // When both sides resolve to numbers, the numbers must be equal and the name must
                // match; otherwise the trimmed prefix text is compared with the stored prefix.
                if (denotationPrefix >= 0 && thisPrefix >= 0)
                {
                    return denotationPrefix == thisPrefix && string.Equals(splits[1].Trim(), name, StringComparison.InvariantCultureIgnoreCase);
                }
                else
                {
                    return string.Equals(splits[0].Trim(), prefix, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(splits[1].Trim(), name, StringComparison.InvariantCultureIgnoreCase);
                }
            }
            else
            {
                int denotationAddress = denotation.toRegisterAddress();
                if (denotationAddress >= 0)
                {
                    return denotationAddress == address;
                }
                else
                {
                    return string.Equals(denotation.Trim(), name, StringComparison.InvariantCultureIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Counts bits up to the highest set bit of all masks together and rounds up to whole
        /// bytes: 0x0F|0x3F0 = 0x3FF is 10 bits, giving 2, and no bits gives 0. Register.toString
        /// uses this for hex padding.
        /// </summary>
        public int nofBytes
        {
            get
            {
                ulong mask = 0;
                foreach (ulong m in masks) { mask |= m; }
                if (mask == 0) { return 0; }

                int nofBits = 0;
                while (mask != 0)
                {
                    mask >>= 1;
                    nofBits++;
                }
                return (int)Math.Ceiling(nofBits / 8d);
            }
        }
        /// <summary>
        /// ORs every mask; because the constructor forces gap-free masks from bit 0, the result is
        /// all ones over the total width, e.g. 0x0F and 0xF0 give 0xFF.
        /// </summary>
        public ulong getMaxValueRaw()
        {
            ulong maxValueRaw = 0;
            for (int i = 0; i < nofFieldsInReg; i++) { maxValueRaw |= masks[i]; }
            return maxValueRaw;
        }
        /// <summary>
        /// Shifting the mask down gives the largest unsigned field value, and a signed field loses
        /// its top bit. Example: mask 0xF0 gives 15, so the maximum is 15 × factor unsigned or 7 ×
        /// factor signed. Only the upper index bound is checked; a negative index throws at the
        /// array access.
        /// </summary>
        public double getMaxValue(int fieldindex)
        {
            if (fieldindex >= nofFieldsInReg)
            {
                throw new IndexOutOfRangeException($"Register {denotation}: Index out of bounds: {fieldindex}({nofFieldsInReg} fields)");
            }

            ulong maxValueCleanRaw = masks[fieldindex] >> getShift(fieldindex);
            if (signedflags[fieldindex]) { return (maxValueCleanRaw >> 1) * factors[fieldindex]; }
            else { return maxValueCleanRaw * factors[fieldindex]; }
        }
        /// <summary>
        /// Signed fields reach one step further below zero than above it: mask 0xF0 with factor 0.5
        /// gives (7 + 1) × -0.5 = -4. Unsigned fields bottom out at 0.
        /// </summary>
        public double getMinValue(int fieldindex)
        {
            if (fieldindex >= nofFieldsInReg)
            {
                throw new IndexOutOfRangeException($"Register {denotation}: Index out of bounds: {fieldindex}({nofFieldsInReg} fields)");
            }

            if (signedflags[fieldindex])
            {
                ulong maxValueCleanRaw = masks[fieldindex] >> getShift(fieldindex);
                return ((maxValueCleanRaw >> 1) + 1) * -factors[fieldindex];
            }
            else { return 0; }
        }
        /// <summary>
        /// Counts trailing zero bits, e.g. 0xF0 gives 4; an all-zero mask returns 0 because the
        /// loop would otherwise never end.
        /// </summary>
        public int getShift(int fieldindex)
        {
            uint shift = 0;
            ulong mask = masks[fieldindex];
            if (mask == 0) { return 0; }
            while ((mask & 1) == 0)
            {
                mask >>= 1;
                shift++;
            }
            return (int)shift;
        }
        public int nofFieldsInReg => masks.Length;
        public bool hasField(string fieldname)
        {
            return fieldnameToIndex(fieldname) != -1;
        }
        /// <summary>
        /// Case-insensitive linear search. With duplicate names the lowest index wins, and -1 means
        /// no match, which hasField relies on.
        /// </summary>
        public int fieldnameToIndex(string fieldname)
        {
            for (int i = 0; i < fieldnames.Length; i++)
            {
                if (string.Equals(fieldnames[i], fieldname, StringComparison.InvariantCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
        public string getFieldname(int fieldindex)
        {
            return (fieldindex >= 0 && fieldindex < nofFieldsInReg) ? fieldnames[fieldindex] : "";
        }
        /// <summary>
        /// Counts the set bits of the mask, so 0xF0 gives 4 and 0x3F0 gives 6. Only the upper bound
        /// of the index is checked.
        /// </summary>
        public int getFieldWidth(int fieldindex)
        {
            if (fieldindex >= nofFieldsInReg)
            {
                throw new IndexOutOfRangeException($"Register {denotation}: Index out of bounds: {fieldindex}({nofFieldsInReg} fields)");
            }

            ulong mask = masks[fieldindex];

            int width = 0;
            while (mask != 0)
            {
                if ((mask & 1) > 0) { width++; }
                mask >>= 1;
            }
            return width;
        }
        /// <summary>
        /// Lists field names from the highest field down by prepending each one, and adds extra
        /// spaces wherever the running bit width reaches a multiple of 4. Example: two 4-bit fields
        /// A (index 0) and B give "B   A". Returns null when the register has no name.
        /// </summary>
        public string allFieldnamesString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(name)) { return null; }

                string fieldnamesstr = "";
                int padding = 0;
                for (int i = 0; i < nofFieldsInReg; i++)
                {
                    fieldnamesstr = fieldnames[i] + " " + fieldnamesstr;
                    padding += getFieldWidth(i);
                    if (padding % 4 == 0) { fieldnamesstr = "  " + fieldnamesstr; }
                }
                return fieldnamesstr.Trim();
            }
        }
        /// <summary>
        /// Unlike the name list, these flags run from index 0 upward: + for signed and - for
        /// unsigned, joined by two spaces, so [true, false] gives "+  -".
        /// </summary>
        public string allSignedflagsString
        {
            get
            {
                string signedflags_ = "";
                foreach (bool signedflag in signedflags)
                {
                    if (!string.IsNullOrEmpty(signedflags_)) { signedflags_ += "  "; }
                    if (signedflag) { signedflags_ += "+"; }
                    else { signedflags_ += "-"; }
                }
                return signedflags_;
            }
        }
        public string allMasksString
        {
            get
            {
                return "hex" + masks.Aggregate("", (str, val) => str += "  " + val.ToString("x"));
            }
        }
        public string allFactorsString => string.Join("  ", factors);
    }
}

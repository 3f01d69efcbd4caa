using ZalneDex;
using Lorvedor.JalveTia.C;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Ink;
using static System.Math;

namespace Lorvedor.JalveTia
{
    /// <summary>
    /// A register is a special case of a ParameterDomain, with an integer domain (the raw 32bit)
    /// that is each split into multiple intervals, with different meanings (values).
    /// In a register all intervals have to be adjacent to each other (no gaps).
    /// The register values are under some conditions signed and have a factor to switch between user and device space.
    /// There are two different reading/writing function schemes:
    ///     - normally read/write functions act on 32bit raw register values. The Convert-From/To-Raw functions below do the conversion.
    ///     - to IO a string of space separated values that are understandable to humans, (see RegisterValue::ToString())
    /// </summary>
    public class Register
    {
        readonly RegisterConfig registerConfig_;
        ulong rawValue_ = 0;

        /// <summary>
        /// Copy constructor sharing the same configuration; a null raw value keeps the source
        /// register's value.
        /// </summary>
        public Register(Register register, ulong? rawValue)
        {
            // Rejecting null here turns a later null dereference on the config into a clear
            // message.
            if (register == null) { throw new Exception("LorvedorRegister((LorvedorRegister)null) was called!"); }

            registerConfig_ = register.registerConfig_;
            rawValue_ = rawValue ?? register.rawValue_;
        }

        public Register(RegisterConfig registerConfig, ulong? rawValue = null)
        {
            registerConfig_ = registerConfig;
            // A register built without a raw value starts at zero, so every field reads as zero
            // (or as its scaled zero).
            rawValue_ = rawValue ?? 0;
        }

        public int nofFieldsInReg => registerConfig_.nofFieldsInReg;
        public string getFieldname(int fieldindex)
        {
            return registerConfig_.getFieldname(fieldindex);
        }
        public string getAllFieldnamesString() => registerConfig_.allFieldnamesString;
        /// <summary>
        /// Returns null for registers without a name. Fields are prepended, so the highest field
        /// ends up leftmost, matching bit order.
        /// </summary>
        public string getAllFieldnamesWithValues()
        {
            if (string.IsNullOrWhiteSpace(name)) { return null; }

            var fieldnames = "";
            int padding = 0;
            for (int i = 0; i < nofFieldsInReg; i++)
            {
                fieldnames = registerConfig_.fieldnames[i] + "=" + getField(i) + " " + fieldnames;
                padding += registerConfig_.getFieldWidth(i);
                // Extra spacing is inserted each time the accumulated bit width reaches a multiple
                // of 4, grouping fields on nibble boundaries.
                if (padding % 4 == 0) { fieldnames = "  " + fieldnames; }
            }
            return fieldnames.Trim();
        }
        public double getField(int fieldindex)
        {
            if (fieldindex < 0 || fieldindex >= nofFieldsInReg)
            {
                throw new IndexOutOfRangeException($"Register {name} (0x{address:x4}): Index out of bounds: {fieldindex}" +
                    $"({name} has {nofFieldsInReg} values)");
            }

            // Isolate the field's bits and shift them down to bit 0 before interpreting sign and
            // factor.
            ulong cleanRaw = rawValue & registerConfig_.masks[fieldindex];
            cleanRaw >>= registerConfig_.getShift(fieldindex);
            if (registerConfig_.signedflags[fieldindex])
            {
                ulong maxValueCleanRaw = (registerConfig_.masks[fieldindex] >> registerConfig_.getShift(fieldindex));
                // Two's complement within the field width. With a 4-bit field, max is 15 and raw
                // 12 (above 7) gives (15 + 1 - 12) * -factor = -4 * factor.
                if (cleanRaw > (maxValueCleanRaw >> 1)) //negative
                {
                    return (maxValueCleanRaw + 1d - cleanRaw) * -registerConfig_.factors[fieldindex];
                }
            }
            return cleanRaw * registerConfig_.factors[fieldindex];
        }
        void setField(int fieldindex, double value)
        {
            if (fieldindex < 0 || fieldindex >= nofFieldsInReg)
            {
                throw new IndexOutOfRangeException($"Register {registerConfig_.denotation}: Index out of bounds: {fieldindex}({nofFieldsInReg} fields)");
            }
            // Range is checked in user space, before dividing by the factor, so the limits already
            // include scaling.
            if (value > registerConfig_.getMaxValue(fieldindex))
            {
                throw new ArgumentOutOfRangeException($"Register {registerConfig_.denotation}: Value {value} too big for " +
                    $"{this.getFieldname(fieldindex)}.{Utils.nl}Max: {registerConfig_.getMaxValue(fieldindex)}");
            }
            if (value < registerConfig_.getMinValue(fieldindex))
            {
                throw new ArgumentOutOfRangeException($"Register {registerConfig_.denotation}: Value {value} too small for " +
                    $"{this.getFieldname(fieldindex)}.{Utils.nl}Min: {registerConfig_.getMinValue(fieldindex)}");
            }

            value /= registerConfig_.factors[fieldindex];

            // Convert.ToUInt64 rounds to the nearest integer, using banker's rounding at .5.
            ulong cleanRaw = Convert.ToUInt64(Abs(value));
            if (value < 0)
            {
                // Two's complement over 64 bits. The mask applied below cuts the result down to
                // the field width, so -4 in a 4-bit field becomes 12.
                cleanRaw = ulong.MaxValue - cleanRaw + 1;
            }
            cleanRaw <<= registerConfig_.getShift(fieldindex);

            // Mask after the shift so bits outside the field never leak into neighbouring fields;
            // then clear and replace only this field.
            cleanRaw &= registerConfig_.masks[fieldindex];
            rawValue_ &= ~registerConfig_.masks[fieldindex];
            rawValue_ |= cleanRaw;
        }
        public bool hasField(string fieldname)
        {
            return registerConfig_.hasField(fieldname);
        }
        /// <summary>
        /// Only works if the register has 1 field only.
        /// Give it a value in device space and get it back in user space.
        /// </summary>
        /// <exception cref="Exception">Register has more than 1 field</exception>
        public double firstAndOnlyField
        {
            get
            {
                if (nofFieldsInReg == 1)
                {
                    return getField(0);
                }
                throw new Exception($"Register {registerConfig_.denotation} has {nofFieldsInReg} values, " +
                    $"please specify which by its description.");
            }
            set
            {
                if (nofFieldsInReg == 1)
                {
                    setField(0, value);
                    return;
                }
                throw new Exception($"Register {registerConfig_.denotation} has {nofFieldsInReg} values, " +
                    $"please specify which by its description.");
            }
        }

        /// <summary>
        /// Each register knows its raw 32bit value.
        /// This can be read and written as an integer from and to the device.
        /// </summary>
        /// <exception cref="Exception">rawValue too big for that register</exception>
        public ulong rawValue
        {
            get { return rawValue_; }
            set
            {
                // The raw value may only use bits covered by some field mask.
                if (value > registerConfig_.getMaxValueRaw())
                {
                    throw new ArgumentOutOfRangeException($"Register {registerConfig_.denotation}: " +
                        $"Value {value} too big.{Utils.nl}Max: 0x{registerConfig_.getMaxValueRaw().ToString("x")}");
                }
                rawValue_ = value;
            }
        }

        /// <summary>
        /// Sets and returns registervalues by fieldnames.
        /// Example: colParity["ColCount4"] to get the Multiple Column Parity Configuration Register.
        /// </summary>
        public double this[string fieldname]
        {
            get
            {
                int fieldindex = registerConfig_.fieldnameToIndex(fieldname);
                if (fieldindex < 0) { throw new IndexOutOfRangeException($"Register {registerConfig_.denotation} doesn't have a value called {fieldname}"); }
                return getField(fieldindex);
            }
            set
            {
                int fieldindex = registerConfig_.fieldnameToIndex(fieldname);
                if (fieldindex < 0) { throw new IndexOutOfRangeException($"Register {registerConfig_.denotation} doesn't have a value called {fieldname}"); }
                setField(fieldindex, value);
            }
        }

        /// <summary>
        /// For Python binding. Returns a status enum. You may need to use cast on the return value from your scripting language.
        /// One could introduce an enum where each item has a plain read and write method in C and Python.
        /// Futher C# wrapper code is then unnecessary and we do not need this special method here.
        /// </summary>
        /// <param name="fieldname"></param>
        /// <param name="value"></param>
        /// <returns>Status</returns>
        public Status set(string fieldname, double value)
        {
            // Exceptions are mapped to status codes so script callers get a value instead of an
            // exception. The ordering puts specific exception types before the general catch.
            try
            {
                this[fieldname] = value;
            }
            catch (IndexOutOfRangeException)
            {
                return Status.InvalidParameter;
            }
            catch (ArgumentOutOfRangeException)
            {
                return Status.InvalidParameter;
            }
            catch (Exception)
            {
                return Status.IllegalOperation;
            }
            return Status.Ok;
        }

        /// <summary>
        /// Uses white space characters as separators to get a list of values.
        /// Your value input can also be a single hex string, denoted by the prefix "0x".
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="ArgumentNullException">value null or empty</exception>
        /// <exception cref="FormatException">value too big, no valid number string or wrong nof split elements</exception>
        /// <exception cref="ArgumentOutOfRangeException">too small or too big for a field</exception>
        public Register parse(string value)
        {
            if (string.IsNullOrEmpty(value)) { throw new ArgumentNullException(); }

            // Runs of whitespace count as one separator. Leading or trailing whitespace produces
            // empty elements, which break the count check or the conversion.
            string[] values = Regex.Split(value, "\\s+");

            //if we have a hex value, read that
            if (values.Length == 1 && values[0].StartsWith("0x"))
            {
                // Convert.ToUInt64 with base 16 accepts the "0x" prefix.
                ulong cleanRaw_ = Convert.ToUInt64(values[0], 16);
                if (cleanRaw_ > registerConfig_.getMaxValueRaw())
                {
                    throw new FormatException($"Value {value} too big for register {registerConfig_.denotation}." +
                        $"{Utils.nl}Max: 0x{registerConfig_.getMaxValueRaw().ToString("x")}");
                }

                rawValue_ = cleanRaw_;
                return this;
            }

            // Text lists fields leftmost first, i.e. highest field first, so element i maps to
            // field index nofFieldsInReg - 1 - i.
            if (values.Length != nofFieldsInReg)
            {
                throw new FormatException($"Register {registerConfig_.denotation}: You provided {values.Length} values." +
                    $"{Utils.nl}The register consists of {nofFieldsInReg} fields.");
            }
            for (int i = 0; i < values.Length; i++)
            {
                // Fields already set stay changed if a later value fails, so a failed parse can
                // leave the register partially updated.
                setField(nofFieldsInReg - 1 - i, Convert.ToDouble(values[i]));
            }
            return this;
        }
        public bool tryParse(string value)
        {
            if (string.IsNullOrEmpty(value)) { return false; }

            string[] values = Regex.Split(value, "\\s+");

            //if we have a hex value, read that
            if (values.Length == 1 && values[0].StartsWith("0x"))
            {
                // For hex input the parsed value is stored if it fits the register.
                if (!ulong.TryParse(values[0].Substring(2) /*delete 0x*/, System.Globalization.NumberStyles.HexNumber, null, out var i)) { return false; }
                if (i > registerConfig_.getMaxValueRaw()) { return false; }
                rawValue_ = i;
                return true;
            }

            if (values.Length != nofFieldsInReg) { return false; }

            for (int i = 0; i < values.Length; i++)
            {
                if (!double.TryParse(values[i], out double result)) { return false; }
                int fieldindex_ = nofFieldsInReg - 1 - i;
                if (fieldindex_ < 0 || fieldindex_ >= nofFieldsInReg) { return false; }
                if (result > registerConfig_.getMaxValue(fieldindex_)) { return false; }
                if (result < registerConfig_.getMinValue(fieldindex_)) { return false; }
                setField(fieldindex_, result);
            }
            return true;
        }
        public void parse(double[] values)
        {
            if (values == null) { throw new ArgumentException("values is null"); }
            if (nofFieldsInReg != values.Length)
            {
                throw new ArgumentException($"You provided {values.Length} values for Register {registerConfig_.denotation}." +
                    $"{Utils.nl}The register consists of {nofFieldsInReg} fields.");
            }

            // Same ordering as the text parse: values[0] is the highest field.
            for (int i = 0; i < values.Length; i++)
            {
                setField(nofFieldsInReg - 1 - i, values[i]);
            }
        }

        /// <summary>
        /// Config ID string.
        /// ex. CA: 0x8b04, col. parity: VDA_and_SoC_Config: MultiColParityCfg
        /// </summary>
        public string denotation => registerConfig_.denotation;
        /// <summary>
        /// Address of register, -1 means unknown.
        /// </summary>
        public int address => registerConfig_.address;
        public string name => registerConfig_.name;
        /// <summary>
        /// 0xABCD or NameOfRegister.
        /// </summary>
        public string nameOrAddressString => registerConfig_.nameOrAddressString;

        public Register read()
        {
            // The delegate returns a double, which is truncated to the raw integer value.
            rawValue_ = (ulong)(registerConfig_.readRegister(address));
            return this;
        }
        public void write()
        {
            registerConfig_.writeRegister(address, rawValue_);
        }

        /// <summary>
        /// String representation of the value of the register in User-space, without fieldnames.
        /// </summary>
        public override string ToString() => toString("");

        /// <summary>
        /// Provide the same options as in: http://www.csharp-console-examples.com/number-formats-2/hexadecimal-number-format/
        /// If formatstring starts with an x, the raw register values are displayed as a hex string.
        /// </summary>
        public string toString(string format)
        {
            // Hex output with just "x" or "X" is padded to two digits per byte of the register
            // width, e.g. "x4" for a 2-byte register.
            if (format.StartsWith("x") || format.StartsWith("X"))
            {
                if (format.Length == 1)
                {
                    format += registerConfig_.nofBytes * 2;
                }
                return "0x" + rawValue_.ToString(format);
            }
            else
            {
                int padding = 0;
                string result = "";
                for (int fieldindex_ = 0; fieldindex_ < nofFieldsInReg; fieldindex_++)
                {
                    // Fields are prepended, so the highest field appears first. The result uses
                    // the current culture's number format.
                    result = getField(fieldindex_).ToString(format, CultureInfo.CurrentCulture) + " " + result;
                    padding += registerConfig_.getFieldWidth(fieldindex_);
                    // One space is added at each nibble boundary of the accumulated field widths.
                    if (padding % 4 == 0) { result = " " + result; }
                }
                return result.Trim();
            }
        }
    }
}

/*
 * Models one hardware register as a raw unsigned bit pattern, read through a shared RegisterConfig
 * that supplies each field's mask, sign flag and scale factor, plus the read and write delegates.
 * Fields are views into rawValue_. getField masks, shifts, sign-extends and scales out a physical
 * value, and setField does the reverse and merges the bits back in. Text and value lists enter
 * through parse, tryParse and set, where the first value goes to the highest-index field. read and
 * write move rawValue_ to and from the config's delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace JalveTia.Classes
{
	public class Register
	{
		#region Fields

		/// <summary>
		/// Layout only; the copy constructor shares this reference rather than copying it.
		/// </summary>
		private readonly RegisterConfig registerConfig_;
		/// <summary>
		/// The whole register as one bit pattern. The rawValue setter and parse reject bits outside
		/// the union of masks, and setField masks its bits in.
		/// </summary>
		private ulong rawValue_;
		#endregion Fields

		#region Constructor

		/// <summary>
		/// Copies another register: it gets the same RegisterConfig reference and either the given
		/// raw value or the other register's current one.
		/// </summary>
		public Register(Register register
		              , ulong? rawValue = null)
		{
			if (register == null)
			{
				throw new Exception("LorvedorRegister((LorvedorRegister)null) was called!");
			}

			registerConfig_ = register.registerConfig_;
			rawValue_ = rawValue ?? register.rawValue_;
		}

		/// <summary>
		/// Starts at raw value 0 unless one is given; a given value is not checked against the
		/// masks here.
		/// </summary>
		public Register(RegisterConfig registerConfig
		              , ulong? rawValue = null)
		{
			registerConfig_ = registerConfig;
			rawValue_ = rawValue ?? 0ul;
		}
		#endregion Constructor

		#region Methods

		public int nofFieldsInReg => registerConfig_.nofFieldsInReg;


		public string getFieldname(int fieldindex) => registerConfig_.getFieldname(fieldindex);


		public string getAllFieldnamesString() => registerConfig_.allFieldnamesString;


		public string getAllFieldnamesWithValues()
		{
			// Returns null for registers without a name, as RegisterConfig.allFieldnamesString
			// does.
			if (String.IsNullOrWhiteSpace(name))
			{
				return null;
			}

			string s = "";
			int width = 0;
			// Each field is prepended, so field 0 ends up rightmost. Two spaces go in whenever the
			// running bit width reaches a multiple of 4. Example with widths 2, 2, 4: a gap is
			// added after field 1 (width 4) and after field 2 (width 8), and Trim removes the last
			// one.
			for (int i = 0; i < nofFieldsInReg; i++)
			{
				s = registerConfig_.fieldnames[i] + "=" + getField(i).ToString() + " " + s;
				width += registerConfig_.getFieldWidth(i);
				if (width % 4 == 0)
				{
					s = "  " + s;
				}
			}

			return s.Trim();
		}


		public string getAllFieldnamesNeq0()
		{
			if (String.IsNullOrWhiteSpace(name))
			{
				return null;
			}

			List<string> s = new List<string>();
			for (int i = 0; i < nofFieldsInReg; i++)
			{
				// Only fields whose scaled value is nonzero are listed. With none listed, a fixed
				// text is returned instead of an empty string.
				if (getField(i) != 0)
				{
					s.Add(registerConfig_.fieldnames[i] + "=" + getField(i).ToString());
				}
			}

			return s.Count == 0 ? "all flags clear" : string.Join(", ", s);
		}


		public double getField(int fieldindex)
		{
			if (fieldindex < 0 || fieldindex >= nofFieldsInReg)
			{
				throw new IndexOutOfRangeException("Register " + name + " (0x" + address.ToString("x4") + "): Index out of bounds: " + fieldindex + "(" + name + " has " + nofFieldsInReg +
				                                   " values)");
			}

			// Isolates the field's bits, then shifts them down to bit 0.
			ulong val = rawValue & registerConfig_.masks[fieldindex];
			val >>= registerConfig_.getShift(fieldindex);
			if (registerConfig_.signedflags[fieldindex])
			{
				// signed value
				ulong maxPositive = registerConfig_.masks[fieldindex] >> registerConfig_.getShift(fieldindex);
				// Two's complement: a value above half the field's range is negative. Example:
				// mask 0xF0 gives shift 4 and maxPositive 15. Raw bits 0xE (14) exceed 7, so the
				// result is (16 - 14) * -factor = -2 * factor.
				if (val > maxPositive >> 1)
				{ 
					// negative
					return (maxPositive + 1d - val) * -registerConfig_.factors[fieldindex];
				}
			}

			return ((double)val) * registerConfig_.factors[fieldindex];
		}


		private void setField(int fieldindex, double value)
		{
			if (fieldindex < 0 || fieldindex >= nofFieldsInReg)
			{
				throw new IndexOutOfRangeException("Register " + registerConfig_.denotation + ": Index out of bounds: " + fieldindex + "(" + nofFieldsInReg + " fields)");
			}

			// The limits come scaled from RegisterConfig, so value is in physical units at this
			// point.
			if (value > registerConfig_.getMaxValue(fieldindex))
			{
				throw new ArgumentOutOfRangeException("Register " + registerConfig_.denotation + ": Value " + value + " too big for " + getFieldname(fieldindex) + "." + ZalneDex.Utils.nl +
				                                      "Max: " + registerConfig_.getMaxValue(fieldindex));
			}

			if (value < registerConfig_.getMinValue(fieldindex))
			{
				throw new ArgumentOutOfRangeException("Register " + registerConfig_.denotation + ": Value " + value + " too small for " + getFieldname(fieldindex) + "." +
				                                      ZalneDex.Utils.nl + "Min: " + registerConfig_.getMinValue(fieldindex));
			}

			value /= registerConfig_.factors[fieldindex];
			// Converts back to raw units. Convert.ToUInt64 rounds the magnitude to the nearest
			// integer, with ties going to even.
			ulong val = Convert.ToUInt64(Math.Abs(value));
			// A negative value becomes its 64-bit two's complement, and the shift and mask then
			// keep only the field's bits. Example: -2 into mask 0xF0 gives 0xFF..FE, which shifts
			// to 0xFF..E0 and masks to 0xE0.
			if (value < 0)
			{
				val = ulong.MaxValue - val + 1;
			}

			val <<= registerConfig_.getShift(fieldindex);
			val &= registerConfig_.masks[fieldindex];

			// Clears the field's old bits before OR-ing in the new ones, so other fields stay
			// untouched.
			rawValue_ &= ~registerConfig_.masks[fieldindex];
			rawValue_ |= val;
		}


		public bool hasField(string fieldname) => registerConfig_.hasField(fieldname);
		#endregion Methods

		#region 'Accessorial' methods

		/// <summary>
		/// Shortcut for single-field registers only; with more fields, both the getter and the
		/// setter throw because no field is implied.
		/// </summary>
		public double firstAndOnlyField
		{
			get
			{
				if (nofFieldsInReg == 1)
				{
					return getField(0);
				}

				throw new Exception("Register " + registerConfig_.denotation + " has " + nofFieldsInReg + " values, please specify which by its description.");
			}

			set
			{
				if (nofFieldsInReg == 1)
				{
					setField(0, value);
				}
				else
				{
					throw new Exception("Register " + registerConfig_.denotation + " has " + nofFieldsInReg + " values, please specify which by its description.");
				}
			}
		}


		public ulong rawValue
		{
			get
			{
				return rawValue_;
			}

			set
			{
				// The maximum is the OR of all masks. For example, masks 0x0F and 0xF0 allow up to
				// 0xFF, and 0x100 throws.
				if (value > registerConfig_.getMaxValueRaw())
				{
					throw new ArgumentOutOfRangeException("Register " + registerConfig_.denotation + ": Value " + value + " too big." + ZalneDex.Utils.nl + "Max: 0x" +
					                                      registerConfig_.getMaxValueRaw().ToString("x"));
				}

				rawValue_ = value;
			}
		}


		public double this[string fieldname]
		{
			get
			{
				// The name lookup ignores case (invariant culture); an unknown name throws instead
				// of yielding a default.
				int fieldindex = registerConfig_.fieldnameToIndex(fieldname);
				if (fieldindex < 0)
				{
					throw new IndexOutOfRangeException("Register " + registerConfig_.denotation + " doesn't have a value called " + fieldname);
				}

				return getField(fieldindex);
			}

			set
			{
				int fieldindex = registerConfig_.fieldnameToIndex(fieldname);
				if (fieldindex < 0)
				{
					throw new IndexOutOfRangeException("Register " + registerConfig_.denotation + " doesn't have a value called " + fieldname);
				}

				setField(fieldindex, value);
			}
		}


		/// <summary> Set values to this register. The fist value in this list will set
		/// to the field with the highest index. Throws an error is the values
		/// don't match to the size of the register or if one of the values
		/// is to big. Throws an error if the value is too big for the field. </summary>
		public Register set(IEnumerable<double> values)
		{
			parse(values);
			return this;
		}


		public Register set(string fieldname, double value)
		{
			// Returns this so calls can be chained, e.g. reg.set("A", 1).set("B", 2).
			this[fieldname] = value;
			return this;
		}
		#endregion 'Accessorial' methods

		#region parse..

		/// <summary> Parses the given string of digits. Format: "0xH" or F1 F2 F3 ... Fn separated by space. F1 is the value of the highest Field </summary>
		public Register parse(string value)
		{
			// Empty input throws. The text is not trimmed, so leading whitespace makes Regex.Split
			// return an empty first token.
			if (String.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException();
			}

			string[] args = Regex.Split(value, @"\s+");
			if (args.Length == 1 && args[0].StartsWith("0x"))
			{
				// Convert.ToUInt64 with base 16 accepts the 0x prefix, and the whole register is
				// replaced at once.
				ulong val = Convert.ToUInt64(args[0], 16);
				if (val > registerConfig_.getMaxValueRaw())
				{
					throw new FormatException("Value " + value + " too big for register " + registerConfig_.denotation + "." + ZalneDex.Utils.nl + "Max: 0x" +
					                          registerConfig_.getMaxValueRaw().ToString("x"));
				}

				rawValue_ = val;
			}
			else
			{
				// Otherwise one decimal token per field, the first for the highest index: with
				// three fields, "1 2 3" sets field 2 = 1, field 1 = 2 and field 0 = 3. Each
				// setField call range-checks, so a bad later token throws after earlier fields
				// were already written.
				if (args.Length != nofFieldsInReg)
				{
					throw new FormatException("Register " + registerConfig_.denotation + ": You provided " + args.Length + " values." + ZalneDex.Utils.nl + "The register consists of " +
					                          nofFieldsInReg + " fields.");
				}

				for (int i = 0; i < args.Length; i++)
				{
					setField(nofFieldsInReg - i - 1, Convert.ToDouble(args[i]));
				}
			}

			return this;
		}

		/// <summary> Parses the given string of digits. Format: "0xH" or F1 F2 F3 ... Fn separated by space. F1 is the value of the highest Field </summary>
		public bool tryParse(string value)
		{
			// Trimmed first, so leading or trailing whitespace doesn't produce empty tokens.
			value = value.Trim();
			if (String.IsNullOrEmpty(value))
			{
				return false;
			}

			string[] args = Regex.Split(value, @"\s+");
			if (args.Length == 1 && args[0].StartsWith("0x"))
			{
				ulong val;
				// The 0x prefix is cut off because HexNumber parsing does not accept it.
				if (!UInt64.TryParse(args[0].Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val) || val > registerConfig_.getMaxValueRaw())
				{
					return false;
				}

				rawValue_ = val;
				return true;
			}

			if (args.Length != nofFieldsInReg)
			{
				return false;
			}

			for (int k = 0; k < args.Length; k++)
			{
				double val;
				// Double.TryParse uses the current culture's number format.
				if (!Double.TryParse(args[k], out val))
				{
					return false;
				}

				int fieldindex = nofFieldsInReg - k - 1;
				if (fieldindex < 0 || fieldindex >= nofFieldsInReg)
				{
					return false;
				}

				// Checking the limits here keeps setField's own checks from throwing. Fields set
				// by earlier tokens stay changed when a later token fails.
				if (val > registerConfig_.getMaxValue(fieldindex))
				{
					return false;
				}

				if (val < registerConfig_.getMinValue(fieldindex))
				{
					return false;
				}

				setField(fieldindex, val);
			}

			return true;
		}


		/// <summary>
		/// The fist value in the list will set to the field with the highest index. Throws an error is the values
		/// don't match to the size of the register or if one of the values
		/// is to big. Throws an error if the value is too big for the field. 
		/// </summary>
		public void parse(System.Collections.Generic.IEnumerable<double> values)
		{
			if (values == null)
			{
				throw new ArgumentException("values is null");
			}

			if (nofFieldsInReg != values.Count())
			{
				throw new ArgumentException("You provided " + values.Count() + " values for Register " + registerConfig_.denotation + "." + ZalneDex.Utils.nl +
				                            "The register consists of " + nofFieldsInReg + " fields.");
			}

			int k = 0;
			foreach (double val in values)
			{
				// Uses the same order as the text form: the first value goes to the highest field
				// index.
				setField(((nofFieldsInReg - 1) - k++), val);
			}
		}
		#endregion parse..

		#region addresses and names

		public string denotation => registerConfig_.denotation;

		public int address => registerConfig_.address;

		public string name => registerConfig_.name;

		public string nameOrAddressString => registerConfig_.nameOrAddressString;
		#endregion addresses and names

		#region readRegister, writeRegister

		public Register read()
		{
			// Replaces the raw value with the config's read delegate result for this address, cast
			// from double, and returns this for chaining.
			rawValue_ = (ulong) registerConfig_.readRegister(address);
			return this;
		}


		public void write()
		{
			// Hands the current raw value to the config's write delegate. Changes made through
			// setField, parse or set reach it only here.
			registerConfig_.writeRegister(address, rawValue_);
		}
		#endregion readRegister, writeRegister

		#region overrides & disambiguation

		public override string ToString() => ToString("");


		public string ToString(string format)
		{
			if (format.StartsWith("x") || format.StartsWith("X"))
			{
				// A bare "x" or "X" is padded to two digits per register byte. With nofBytes 2,
				// "x" becomes "x4" and 205 prints as 0x00cd.
				if (format.Length == 1)
				{
					format += (registerConfig_.nofBytes * 2).ToString();
				}

				// contains a formatter for ToString, for example "x" or "X"
				return "0x" + rawValue_.ToString(format);
			}

			// Otherwise prints the field values in the given numeric format, highest field first,
			// with an extra space at each 4-bit boundary.
			int getFieldWidth = 0;
			string s = "";
			for (int i = 0; i < nofFieldsInReg; i++)
			{
				s = getField(i).ToString(format, System.Globalization.CultureInfo.CurrentCulture) + " " + s;
				getFieldWidth += registerConfig_.getFieldWidth(i);
				if (getFieldWidth % 4 == 0)
				{
					s = " " + s;
				}
			}

			return s.Trim();
		}


		public string ToStringAmple() =>
			"Denotation: " + denotation + ZalneDex.Utils.nl +
			"Value:      " + getAllFieldnamesWithValues() + ZalneDex.Utils.nl +
			"Value raw:  " + ToString("x");


		public static int denotationToAddress(string denotation)
		{
			// Reads the text before the first colon as hex after "0x", else as decimal; e.g.
			// "0x00CD: CTRL" gives 205. Anything unparsable gives -1, which RegisterConfig.matches
			// treats as "not an address" and then compares names instead.
			denotation = denotation.Split(':')[0].Trim();
			if (denotation.StartsWith("0x"))
			{
				denotation = denotation.Substring(2);
				int hexValue;
				if (int.TryParse(denotation, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out hexValue))
				{
					return hexValue;
				}

				return -1;
			}

			int i;
			if (Int32.TryParse(denotation, out i))
			{
				return i;
			}

			return -1;
		}


		public override bool Equals(object obj)
		{
			Register other = obj as Register;
			// Equality rests on the address alone, so two registers at the same address match even
			// with different values or configs.
			return other != null && (address == other.address);
		}
		#endregion overrides & disambiguation
	}
}

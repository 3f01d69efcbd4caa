using System;
using System.Linq;

namespace JalveTia.Classes
{
	/// <summary>
	/// Does not contain any values for registers, just stores informations about a register like bit masks, names of fields, signed flags and so on.
	/// Never change by running the program.
	/// </summary>
	public class RegisterConfig
	{
		#region Delegates

		/// <summary>
		/// Delegate für Methoden zum registerlesen
		/// </summary>
		/// <param name="address">address to read</param>
		/// <returns>raw value</returns>
		public delegate double ReadRegisterDelegate(int address);


		/// <summary>
		/// Delegate für Methoden zum registerschreiben
		/// </summary>
		/// <param name="address">address to write</param>
		/// <param name="value">raw value</param>
		public delegate void WriteRegisterDelegate(int address, double value);
		#endregion Delegates

		#region Fields

		public readonly string prefix;
		public readonly int address;
		public readonly string name;
		public readonly string[] fieldnames;
		public readonly bool[] signedflags;
		public readonly ulong[] masks;
		public readonly double[] factors;
		public readonly ReadRegisterDelegate readRegister;
		public readonly WriteRegisterDelegate writeRegister;
		#endregion Fields

		#region Constructor

		/// <param name="prefix">for adding uniqueness to the name in case the chip maker messed up the register naming</param>
		/// <param name="address">address hex, no registeraddress if negativ</param>
		/// <param name="name">description of whole register</param>
		/// <param name="fieldnames">All names of fields, like address, length, resolution</param>
		/// <param name="signedflags">Flag for each name if they are signed</param>
		/// <param name="masks">Bitmask for each name. Needed to read the correct value in raw register</param>
		/// <param name="factors">factor of fields made to doubles for physical unit</param>
		/// <param name="readRegister">Delegate für Methoden zum registerlesen um unabhängig von Test Environment zu bleiben</param>
		/// <param name="writeRegister">Delegate für Methoden zum registerschreiben um unabhängig von Test Environment zu bleiben</param>
		public RegisterConfig(string prefix, int address, string name, string[] fieldnames, bool[] signedflags, ulong[] masks, double[] factors
		                    , ReadRegisterDelegate readRegister, WriteRegisterDelegate writeRegister)
		{
			if (fieldnames.Length != signedflags.Length)
			{
				throw new Exception(string.Format("Json error: 0x{0} {1}, descriptions: {2} signedflags: {3}!", address.ToString("x4"), name, fieldnames.Length, signedflags.Length));
			}

			if (fieldnames.Length != masks.Length)
			{
				throw new Exception(string.Format("Json error: 0x{0} {1}, descriptions: {2} masks: {3}!", address.ToString("x4"), name, fieldnames.Length, masks.Length));
			}

			if (fieldnames.Length != factors.Length)
			{
				throw new Exception(string.Format("Json error: 0x{0} {1}, descriptions: {2} factors: {3}!", address.ToString("x4"), name, fieldnames.Length, factors.Length));
			}

			/* Logisch korrekte Masken prüfen*/
			ulong accumulator = masks[0];
			uint i;
			// masks[0] is read before the loop, so an empty masks array throws.
			for (i = 1; i < masks.Length; i++)
			{
				if ((masks[i] & masks[i - 1]) > 0)
				{
					throw new Exception("Can't instantiate register 0x" + address.ToString("x4") + " " + name + ", because masks overlap!");
				}

				if (masks[i] <= masks[i - 1])
				{
					throw new Exception("Can't instantiate register 0x" + address.ToString("x4") + " " + name + ", because masks order wrong!");
				}

				accumulator |= masks[i];
			}

			/* Shift right while bit is set, so accumulator must be 0 at the end. */
			uint nofFields = 0;
			// Counts the contiguous low set bits; anything left over means there is a gap or the
			// run does not start at bit zero.
			while ((accumulator & 1) > 0)
			{
				accumulator >>= 1;
				nofFields++;
			}

			if (accumulator > 0)
			{
				throw new Exception("Can't instantiate register 0x" + address.ToString("x4") + " " + name + ", because masks have gaps!");
			}

			// At least one of name or non-negative address is required so the register can be
			// denoted.
			if (String.IsNullOrWhiteSpace(name) && address < 0)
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
		#endregion Constructor

		#region denotation and address

		/// <summary>
		/// hexadecimal address as string: 0x00CD
		/// </summary>
		public string addressString => address >= 0 ? "0x" + address.ToString("x4") : "";


		/// <summary>
		/// <para>Can contain a logical name denoting the register or the register address and an optional prefix denotating the chip / reigster masters before a colon.</para>
		/// <para>Example: "CCP: PVD_TOP_CONTROL" or</para>
		/// <para>        "0x00CD"</para>
		/// </summary>
		public string denotation
		{
			get
			{
				if (!String.IsNullOrEmpty(name))
				{
					if (!String.IsNullOrEmpty(prefix))
					{
						return prefix + ": " + name;
					}

					// With no prefix, the address takes the prefix position, unless it is
					// negative.
					if (address < 0)
					{
						return name;
					}

					return "0x" + address.ToString("x4") + ": " + name;
				}

				return "0x" + address.ToString("x4");
			}
		}


		/// <summary>
		/// <para>Can contain a logical name denoting the register or the register address.</para>
		/// <para>Example: "PVD_TOP_CONTROL" or</para>
		/// <para>        "0x00CD"</para>
		/// </summary>
		public string nameOrAddressString
		{
			get
			{
				if (string.IsNullOrWhiteSpace(name))
				{
					return "0x" + address.ToString("x4");
				}

				return name;
			}
		}


		/// <summary>
		/// <para>Can contain a logical name or the register address and an optional prefix denotating the chip / reigster masters before a colon.</para>
		/// <para>Example: "CCP: PVD_TOP_CONTROL" or</para>
		/// <para>        "CCP: 0xCD" or</para>
		/// <para>        "0xCD" or</para>
		/// <para>        "PVD_TOP_CONTROL" or</para>
		/// </summary>
		public bool matches(string denotation)
		{
			if (denotation == null)
			{
				return false;
			}

			// Without a colon the text is tried as an address first, and only falls back to a
			// case-insensitive name match.
			if (!denotation.Contains(":"))
			{
				// denotation is not type "CCP: CONTROL"
				int address = Register.denotationToAddress(denotation);
				if (address >= 0)
				{
					// denotation is address ("0xCD")
					return address == this.address;
				}
				
				// denotation is not a valid address, asume it is the register string ("PVD_TOP_CONTROL")
				return String.Equals(denotation.Trim(), name, StringComparison.InvariantCultureIgnoreCase);
			}

			string thatPrefix = denotation.Split(':')[0].Trim();
			int thatAddress = Register.denotationToAddress(thatPrefix);
			string thatName = denotation.Substring(thatPrefix.Length + 1).Trim();
			// A numeric prefix is matched against the address; otherwise it is compared with the
			// prefix text.
			if (thatAddress >= 0 && this.address >= 0)
			{
				return thatAddress == this.address && String.Equals(thatName, name, StringComparison.InvariantCultureIgnoreCase);
			}

			return String.Equals(thatPrefix, prefix, StringComparison.InvariantCultureIgnoreCase) && String.Equals(thatName, name, StringComparison.InvariantCultureIgnoreCase);
		}
		#endregion denotation and address

		#region masks etc..

		/// <summary>
		/// Bytes needed for the highest set bit. Example: masks reaching bit 11 give 12 bits, which
		/// is 2 bytes.
		/// </summary>
		public int nofBytes
		{
			get
			{
				ulong accumulator = 0;
				foreach (ulong mask in masks)
				{
					accumulator |= mask;
				}

				if (accumulator == 0)
				{
					return 0;
				}

				int nofBits = 0;
				while (accumulator != 0)
				{
					accumulator >>= 1;
					nofBits++;
				}

				return (int)Math.Ceiling((double)nofBits / 8);
			}
		}


		public ulong getMaxValueRaw()
		{
			ulong max = 0;
			for (int i = 0; i < nofFieldsInReg; i++)
			{
				max |= masks[i];
			}

			return max;
		}


		public double getMaxValue(int fieldindex)
		{
			if (fieldindex >= nofFieldsInReg)
			{
				throw new IndexOutOfRangeException("Register " + denotation + ": Index out of bounds: " + fieldindex + "(" + nofFieldsInReg + " fields)");
			}

			ulong mask = masks[fieldindex] >> getShift(fieldindex);
			if (signedflags[fieldindex])
			{
				// Signed maximum is half the unsigned range. Example: a 4-bit field gives 7 times
				// the factor; the minimum is -8 times it.
				return (mask >> 1) * factors[fieldindex];
			}

			return (double)mask * factors[fieldindex];
		}


		public double getMinValue(int fieldindex)
		{
			if (fieldindex >= nofFieldsInReg)
			{
				throw new IndexOutOfRangeException("Register " + denotation + ": Index out of bounds: " + fieldindex + "(" + nofFieldsInReg + " fields)");
			}

			if (signedflags[fieldindex])
			{
				return ((masks[fieldindex] >> getShift(fieldindex) >> 1) + 1) * -factors[fieldindex];
			}

			return 0d;
		}


		/// <summary>
		/// Index of the lowest set bit, i.e. how far the field must be shifted down; an empty mask
		/// gives 0.
		/// </summary>
		public int getShift(int fieldindex)
		{
			ulong mask = masks[fieldindex];
			if (mask == 0)
			{
				return 0;
			}

			int i = 0;
			while ((mask & 1) == 0)
			{
				mask >>= 1;
				i++;
			}

			return i;
		}


		public int nofFieldsInReg => masks.Length;


		public bool hasField(string fieldname) => fieldnameToIndex(fieldname) != -1;


		public int fieldnameToIndex(string fieldname)
		{
			for (int i = 0; i < fieldnames.Length; i++)
			{
				if (String.Equals(fieldnames[i], fieldname, StringComparison.InvariantCultureIgnoreCase))
				{
					return i;
				}
			}

			return -1;
		}


		public string getFieldname(int fieldindex)
		{
			if (fieldindex >= 0 && fieldindex < nofFieldsInReg)
			{
				return fieldnames[fieldindex];
			}

			return "";
		}


		public int getFieldWidth(int fieldindex)
		{
			if (fieldindex >= nofFieldsInReg)
			{
				throw new IndexOutOfRangeException("Register " + denotation + ": Index out of bounds: " + fieldindex + "(" + nofFieldsInReg + " fields)");
			}

			ulong maskCopy = masks[fieldindex];
			int width = 0;
			for (; maskCopy != 0; maskCopy >>= 1)
			{
				if ((maskCopy & 1) > 0)
				{
					width++;
				}
			}

			return width;
		}


		public string allFieldnamesString
		{
			get
			{
				if (String.IsNullOrWhiteSpace(name))
				{
					return null;
				}

				string s = "";
				int width = 0;
				for (int i = 0; i < nofFieldsInReg; i++)
				{
					s = fieldnames[i] + " " + s;
					width += getFieldWidth(i);
					if (width % 4 == 0)
					{
						s = "  " + s;
					}
				}

				return s.Trim();
			}
		}


		public string allSignedflagsString
		{
			get
			{
				string s = "";
				foreach (bool signedflag in signedflags)
				{
					if (!String.IsNullOrEmpty(s))
					{
						s += "  ";
					}

					if (signedflag)
					{
						s += "+";
					}
					else
					{
						s += "-";
					}
				}

				return s;
			}
		}


		public string allMasksString
		{
			get
			{
				string s = "hex";
				foreach (ulong mask in masks)
				{
					s += "  " + mask.ToString("x");
				}

				return s;
			}
		}


		public string allFactorsString => string.Join("  ", factors);


		public override string ToString() => denotation + "(" + string.Join(", ", fieldnames) + ")";

		/// <summary>
		/// Sorts by prefix, then by name; throws if a's prefix or name is null.
		/// </summary>
		public static int registerConfigComparison(RegisterConfig a, RegisterConfig b)
		{
			int result = a.prefix.CompareTo(b.prefix);
			if (result != 0)
			{
				return result;
			}

			return a.name.CompareTo(b.name);
		}
		#endregion masks etc..
	}
}

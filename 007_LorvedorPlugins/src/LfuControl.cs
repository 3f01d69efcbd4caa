/*
 * Exposes a serially connected linear drive as numbered registers that a host reads and writes
 * through delegates. loadRegisterConfigs builds one RegisterConfig per address, and every config
 * routes to readRegister and writeRegister. Those two methods take a shared lock, check the
 * address and the connection, and dispatch by address. Writing the ComPort register opens the port
 * and creates a default offset register, and Offset must then be written to set Initialized before
 * Position can be used. Commands are "LP01"-prefixed ASCII lines, and readResponse parses the
 * acknowledgment and the optional status and position, mapping device coordinates to user
 * coordinates through the offset and invert bits.
 */
using JalveTia.Classes;
using JalveTia.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Lorvedor.Plugins
{
    public class LfuControl : RegisterExtension
    {
        #region constants

        // first parameter is config setting key lookup, 2. parameter is name in config file, parameters 3... are additional parameters of the register which
        // can be used in the UI instead of pure raw values. See RegisterConfig class.
        public const string ComPort = "Lfu:ComPort";
        public const string MaxVelocity = "Lfu:MaxVelocity";
        public const string Position = "Lfu:Position";
        public const string Offset = "Lfu:Offset";
        public const string MaxPosition = "Lfu:MaxPosition";
        public const string MinPosition = "Lfu:MinPosition";
        public const string RampAcceleration = "Lfu:RampAcceleration";
        public const string RampDeceleration = "Lfu:RampDeceleration";
        public const string LfuStatus = "Lfu:LfuStatus";

        // keep order synchronized with above constants
        public const int ComPortAddr = 0;
        /// <summary>
        /// Each address is one more than the previous, so ComPort is 0 and LfuStatus is 8. These
        /// values double as indices into registerConfigs_ because loadRegisterConfigs adds the
        /// configs in the same order, and writeRegister reads registerConfigs_[3] directly as the
        /// Offset config.
        /// </summary>
        public const int MaxVelocityAddr = ComPortAddr + 1;
        public const int PositionAddr = MaxVelocityAddr + 1;
        public const int OffsetAddr = PositionAddr + 1;
        public const int MaxPositionAddr = OffsetAddr + 1;
        public const int MinPositionAddr = MaxPositionAddr + 1;
        public const int RampAccelerationAddr = MinPositionAddr + 1;
        public const int RampDecelerationAddr = RampAccelerationAddr + 1;
        public const int LfuStatusAddr = RampDecelerationAddr + 1;

        #endregion constants

        // variables
        private SerialPort serialPort_ = null;
        /// <summary>
        /// Holds the offset word with its Offset, Initialized and Invert fields. It is null while
        /// no port is open and is rebuilt with Offset 4000 and Invert 1 whenever a port opens or a
        /// calibration runs.
        /// </summary>
        private Register regOffset_ = null;
        /// <summary>
        /// Last status code parsed by readResponse. Its tens digit is the motion state and its
        /// units digit is the limit state, as decoded in goAbs.
        /// </summary>
        private int status_;
        /// <summary>
        /// Last position parsed by readResponse, already converted from device coordinates to user
        /// coordinates with the current offset and invert setting.
        /// </summary>
        private double position_;
        /// <summary>
        /// Taken by both delegates, so one command and its response line cannot interleave with
        /// another caller's command on the same port.
        /// </summary>
        readonly private Object lock_ = new Object();

        // constructor
        public LfuControl(IRegisterExtesionHolder registerConfigHolder) : base(registerConfigHolder)
        {
            // now add the RegisterConfigs inherited from the baseclass to our extensionholder
            registerConfigHolder_.addRegisterConfigs(registerConfigs_);
        }


        /// <summary>
        /// Each key constant is split at ':' into the parameter key ("Lfu") and the base name, for
        /// example "ComPort". The Offset register packs several fields into one word: bits 0-23
        /// hold the offset, bit 24 Initialized, bit 25 Invert, bit 26 Calibrate, and bits 27-31 the
        /// rest.
        /// </summary>
        protected override void loadRegisterConfigs()
        {
            // create a list of register config objects
            var rconfigs = new List<RegisterConfig>()
            {
            new RegisterConfig(ComPort.Split(':')[0], ComPortAddr, ComPort.Split(':')[1],            // paramKey, baseName
                new[] { "SerialPort"},                                              // valueNames
                new bool[] { false},                                                      // valueIsReadonly
                new ulong[] { 0xffffffff},                                          // valueMasks
                new double[] { 1},                                                  // valueFactor y = value * factor
                readRegister, writeRegister),                 // readDelegate, writeDelegate

            new RegisterConfig(MaxVelocity.Split(':')[0], MaxVelocityAddr, MaxVelocity.Split(':')[1],
                new[] { "MaxVelocity [mm/s]"},
                new bool[] { false},
                new ulong[] { 0xffffffff},
                new double[] { 1},
                readRegister, writeRegister),

            new RegisterConfig(Position.Split(':')[0], PositionAddr, Position.Split(':')[1],
                new[] { "Position [mm]"},
                new bool[] { true},
                new ulong[] { 0xffffffff},
                new double[] { 1},
                readRegister, writeRegister),

            new RegisterConfig(Offset.Split(':')[0], OffsetAddr, Offset.Split(':')[1],
                new[] { "Offset [mm]", "Initialized", "Invert", "Calibrate", "x"},
                new bool[] { true, false, false, false, false},
                new ulong[] { 0x00ffffff, 0x01000000, 0x02000000, 0x4000000, 0xF8000000 },
                new double[] { 1, 1, 1, 1, 1 },
                readRegister, writeRegister),

            new RegisterConfig(MaxPosition.Split(':')[0], MaxPositionAddr, MaxPosition.Split(':')[1],
                new[] { "MaxPosition [mm]"},
                new bool[] { true},
                new ulong[] { 0xffffffff},
                new double[] { 1},
                readRegister, writeRegister),

            new RegisterConfig(MinPosition.Split(':')[0], MinPositionAddr, MinPosition.Split(':')[1],
                new[] { "MinPosition [mm]"},
                new bool[] { true},
                new ulong[] { 0xffffffff},
                new double[] { 1},
                readRegister, writeRegister),

            new RegisterConfig(RampAcceleration.Split(':')[0], RampAccelerationAddr, RampAcceleration.Split(':')[1],
                new[] { "RampAcceleration [mm/s^2]"},
                new bool[] { false},
                new ulong[] { 0xffffffff},
                new double[] { 1},
                readRegister, writeRegister),

            new RegisterConfig(RampDeceleration.Split(':')[0], RampDecelerationAddr, RampDeceleration.Split(':')[1],
                new[] { "RampDeceleration [mm/s^2]"},
                new bool[] { false},
                new ulong[] { 0xffffffff},
                new double[] { 1},
                readRegister, writeRegister),

            new RegisterConfig(LfuStatus.Split(':')[0], LfuStatusAddr, LfuStatus.Split(':')[1],
                new[] { "Status"},
                new bool[] { false},
                new ulong[] { 0xffffffff},
                new double[] { 1},
                readRegister, writeRegister),
            };

            // The Count of this collection is the upper bound for the address check in both
            // delegates.
            registerConfigs_ = new ReadOnlyCollection<RegisterConfig>(rconfigs);
        }



        /// <summary>
        /// Reads a register 
        /// </summary>
        /// <param name="address">address of the register to read</param>
        /// <returns>the value of the register</returns>
        private double readRegister(int address)
        {
            lock (lock_)
            {
                // check address only
                if (address < 0 || address >= registerConfigs_.Count)
                    throw new ArgumentException("Invalid address=" + address);

                // ComPort is exempt from the connection check because it is the register that
                // opens the port, and reading it while disconnected yields 0.
                if (address != ComPortAddr)
                {
                    // check serial port
                    if (serialPort_?.IsOpen != true)
                        throw new Exception("Not connected!");
                }

                switch (address)
                {
                    case ComPortAddr:
                        {
                            if (serialPort_?.IsOpen != true)
                                return 0;

                            var portstr = serialPort_.PortName;
                            try
                            {
                                // Splitting "COM5" on "COM" gives "" and "5", so the result is 5.
                                // A name without "COM" makes index [1] throw, and the catch below
                                // handles it.
                                var value = double.Parse(System.Text.RegularExpressions.Regex.Split(portstr, "COM")[1]);
                                return value;
                            }
                            catch
                            {
                                // On a parse failure the port and offset are dropped, so later
                                // accesses to any other register report "Not connected!".
                                serialPort_.Close();
                                serialPort_ = null;
                                regOffset_ = null;
                                throw new Exception("Cannot parse port number: " + portstr);
                            }
                        }

                    // These values are only sent to the device and are never read back, so they
                    // cannot be read.
                    case MaxVelocityAddr:
                    case MaxPositionAddr:
                    case MinPositionAddr:
                    case RampAccelerationAddr:
                    case RampDecelerationAddr:
                        throw new InvalidOperationException("Write-only");

                    case PositionAddr:
                        {
                            // The Initialized bit is set only by a non-calibrating Offset write,
                            // so Position stays unusable right after a port open or a calibration.
                            if (regOffset_["Initialized"] == 0)
                                throw new Exception("You have to set Offset first");
                            int armstatus;
                            double position;
                            // readStatus refreshes the cached fields through readResponse; the
                            // cached position_ is returned rather than the out value.
                            readStatus(out armstatus, out position);
                            return position_;
                        }

                    case OffsetAddr:
                        // Answered from the locally held word; the device is not queried.
                        return regOffset_.rawValue;

                    case LfuStatusAddr:
                        {
                            int armstatus;
                            double position;
                            readStatus(out armstatus, out position);
                            // Returns the status code refreshed by the readStatus call above, for
                            // example 21.
                            return status_;
                        }
                    default:
                        throw new Exception("LfuControl: readRegister: unreachable");
                }
            }
        }

        /// <summary>
        /// Writes a new value to the register. If register is readonly, an exception is thrown.
        /// </summary>
        /// <param name="address">address of the register</param>
        /// <param name="value">new value to write</param>
        private void writeRegister(int address, double value)
        {
            // The same lock as readRegister, so a write and a read never exchange lines on the
            // port at the same time.
            lock (lock_)
            {
                // check address only
                if (address < 0 || address >= registerConfigs_.Count)
                    throw new ArgumentException("Invalid address=" + address);

                if (address != ComPortAddr)
                {
                    // check serial port
                    if (serialPort_?.IsOpen != true)
                        throw new Exception("Not connected!");
                }

                switch (address)
                {
                    case ComPortAddr:
                        {
                            // Any ComPort write first closes the current port and discards the
                            // offset. Writing 0 therefore only disconnects.
                            serialPort_?.Close();
                            serialPort_ = null;
                            regOffset_ = null;
                            if (value == 0)
                                break;

                            // open serial port
                            try
                            {
                                serialPort_ = new SerialPort();
                                // The value is truncated to an int, so 3.0 opens "COM3".
                                serialPort_.PortName = "COM" + (int)value;
                                serialPort_.BaudRate = 115200;
                                serialPort_.DataBits = 8;
                                serialPort_.StopBits = StopBits.One;
                                serialPort_.Parity = Parity.Even;
                                // If no line arrives within 1500 ms, ReadLine in readResponse
                                // throws a TimeoutException.
                                serialPort_.ReadTimeout = 1500;
                                // Both WriteLine and ReadLine use this terminator.
                                serialPort_.NewLine = "\n";
                                serialPort_.Open();
                                // Index 3 is the Offset config. Defaults of offset 4000 and Invert
                                // 1 are applied, and Initialized is not set here.
                                regOffset_ = new Register(registerConfigs_[3], null);
                                regOffset_["Offset [mm]"] = 4000;
                                regOffset_["Invert"] = 1;
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                        break;

                    case PositionAddr:
                        {
                            if (regOffset_["Initialized"] == 0)
                                throw new Exception("You have to set Offset first");

                            // goAbs blocks until the drive stops, fails, or the one-minute wait
                            // runs out, and it holds the lock for that whole time.
                            goAbs(value);
                            break;
                        }

                    case OffsetAddr:
                        {
                            // The value is treated as the raw packed word. For example, 0x04000000
                            // has only Calibrate set.
                            var reg = new Register(registerConfigs_[3], (ulong)value);
                            // Calibrating sends the calib command and then resets regOffset_ to
                            // its defaults, so Offset has to be written again before Position
                            // works.
                            if (reg["Calibrate"] > 0)
                            {
                                reg["Calibrate"] = 0;
                                calibrate();

                                regOffset_ = new Register(registerConfigs_[3], null);
                                regOffset_["Offset [mm]"] = 4000;
                                regOffset_["Invert"] = 1;
                            }
                            else
                            {
                                // Otherwise the word is stored with Initialized forced to 1.
                                // Writing 0x02000FA0 gives offset 4000 (0xFA0) with Invert set.
                                reg["Initialized"] = 1;
                                regOffset_ = reg;

                                int status_;
                                double position;
                                // Refreshes the cached position_ so it reflects the newly stored
                                // offset.
                                readStatus(out status_, out position);
                            }
                            break;
                        }

                    case MaxVelocityAddr:
                        setMaxVelocity(value);
                        break;

                    case MaxPositionAddr:
                        setMaxPosition(value);
                        break;

                    case MinPositionAddr:
                        setMinPosition(value);
                        break;

                    case RampAccelerationAddr:
                        setRampAcceleration(value);
                        break;

                    case RampDecelerationAddr:
                        setRampDeceleration(value);
                        break;

                    // Status comes from the device only.
                    case LfuStatusAddr:
                        throw new InvalidOperationException("Read-only");

                    default:
                        throw new Exception("LfuControl: writeRegister: unreachable");
                }
            }
        }

        /// <summary>
        /// Reads ASCII response and interprets it. If the response carries status and position,
        /// status_ and position_ are updated.
        /// </summary>
        private void readResponse()
        {
            // The pauses before and after the read add at least 200 ms to every command round
            // trip.
            Thread.Sleep(100);
            var response = serialPort_.ReadLine();
            Thread.Sleep(100);

            // A reply must echo the "LP01" prefix, followed by "ackno", or by "noack" for a
            // rejection.
            if (!response.StartsWith("LP01"))
            {
                throw new Exception("response: " + ZalneDex.Utils.nl + response);
            }
            response = response.Substring("LP01".Length);


            if (response.StartsWith("noack"))
                throw new Exception("No Ack");

            if (!response.StartsWith("ackno"))
                throw new Exception("Ack not found");
            response = response.Substring("ackno".Length);

            // A bare acknowledgment carries no values, so status_ and position_ keep their
            // previous contents.
            if (response.Length == 0) // no checksum, no value
                return;

            // now the optional two values
            string[] values = response.Split('|');
            // The text after "ackno" is split on '|'. Two fields are status and position, and
            // three add a checksum; any other count throws.
            if(values.Length == 2)
            {
                // first: status, second: position
                if(int.TryParse(values[0], out status_) && double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double position))
                {
                    // Device to user coordinates: "21|4012.5" with offset 4000 gives 12.5, and
                    // with Invert set gives -12.5.
                    position -= regOffset_["Offset [mm]"];
                    if (regOffset_["Invert"] > 0)
                        position = -position;
                    position_ = position;
                }
                else
                {
                    throw new Exception("readResponse: status or position parse error: " + response);
                }
            }
            else if (values.Length == 3)
            {
                // first: status, second: position, third: checksum
                if (int.TryParse(values[0], out status_) && double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double position))
                {
                    // The checksum covers the status text and the position text joined together.
                    // For "21" and "4012.5" the digit sum is 2+1+4+0+1+2+5 = 15.
                    if (getChecksum(values[0] + values[1]) != values[2])
                    {
                        throw new Exception("checksum mismatch");
                    }

                    position -= regOffset_["Offset [mm]"];
                    if (regOffset_["Invert"] > 0)
                        position = -position;
                    position_ = position;
                }
                else
                {
                    throw new Exception("readResponse: status or position parse error: " + response);
                }
            }
            else
                throw new Exception("readResponse: unreachable");

        }

        /// <summary>
        /// Sums the decimal digits of the text and skips any character that does not parse as a
        /// byte, such as '.' or '-'. For example, "-12.3" gives 1+2+3 = 6 and returns "6".
        /// </summary>
        private string getChecksum(string value)
        {
            int checksum = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (byte.TryParse(value.Substring(i, 1), out byte v))
                {
                    checksum += v;
                }
            }
            return checksum.ToString();
        }

        public void readStatus(out int status, out double position)
        {
            // The write is outside the try, so port write errors propagate unwrapped. Errors from
            // readResponse are rethrown with the command in front, and only the message is kept.
            serialPort_.WriteLine("LP01rstat");
            try
            {
                readResponse();
                status = status_;
                position = position_;
            }
            catch (Exception ex)
            {
                throw new Exception("Lfu:readStatus 'LP01rstat': " + ex.Message);
            }
        }

        private void calibrate()
        {
            // Sends the calibration command and waits for its acknowledgment; any error is
            // rethrown with the command prepended.
            serialPort_.WriteLine("LP01calib");
            try
            {
                readResponse();               
            }
            catch (Exception ex)
            {
                throw new Exception("Lfu:calibrate 'LP01calib': " + ex.Message);
            }
        }

        /// <summary>
        /// With no value only prefix and command are sent. Otherwise the value gets one decimal and
        /// a checksum: 12.34 becomes "12,3" under de-de, then "12.3", giving "LP01maxve12.3|6".
        /// </summary>
        private void setVar(string cmd, double value = double.NaN)
        {
            string command = "LP01";
            if (double.IsNaN(value))
                command += cmd;
            else
            {
                var valuestr = value.ToString("F1", new CultureInfo("de-de")).Replace(",", ".");
                command += cmd + valuestr + '|' + getChecksum(valuestr);
            }
            serialPort_.WriteLine(command);
            try
            {
                readResponse();               
            }
            catch (Exception ex)
            {
                throw new Exception("Lfu:setVar '" + command + "': " + ex.Message);
            }
        }

        /// <summary>
        /// The velocity goes to the device as given, with no offset or invert applied.
        /// </summary>
        private void setMaxVelocity(double velocity)
        {
            setVar("maxve", velocity);
        }

        /// <summary>
        /// The inverse of the transform in readResponse: user 12.5 with Invert set becomes -12.5,
        /// then 3987.5 after adding offset 4000.
        /// </summary>
        private void setMaxPosition(double position)
        {
            if (regOffset_["Invert"] > 0)
                position = -position;
            position += regOffset_["Offset [mm]"];
            setVar("opmax", position);
        }

        /// <summary>
        /// Same user-to-device conversion as setMaxPosition, sent with the "opmin" command.
        /// </summary>
        private void setMinPosition(double position)
        {
            if (regOffset_["Invert"] > 0)
                position = -position;
            position += regOffset_["Offset [mm]"];
            setVar("opmin", position);
        }

        /// <summary>
        /// Acceleration and deceleration are sent unchanged, like the velocity.
        /// </summary>
        private void setRampAcceleration(double acceleration)
        {
            setVar("rampa", acceleration);
        }

        private void setRampDeceleration(double deceleration)
        {
            setVar("rampd", deceleration);
        }

        private void goAbs(double position)
        {
            if (regOffset_ == null)
                throw new Exception("Not configured!");

            // The tens digit of status_ is the motion state: 1 moving, 2 standstill, 3 general
            // error, 4 drive disabled. A move is refused unless the drive is idle.
            readStatus(out int status, out double currentPosition);
            if (status_ / 10 % 10 == 1)
            {
                throw new Exception("Lfu is already/still moving!");
            }
            else if (status_ / 10 % 10 == 3)
            {
                throw new Exception("General error");
            }
            else if (status_ / 10 % 10 == 4)
            {
                throw new Exception("Drive disabled");
            }

            // The comparison is exact and uses the position just refreshed in user coordinates. A
            // target equal to it sends no command.
            if (position == this.position_)
                return;

            // Converted to device coordinates in the same way as the limit setters before the
            // goabs command is sent.
            var val = position;
            if (regOffset_["Invert"] > 0)
                val = -val;
            val += regOffset_["Offset [mm]"];
            setVar("goabs", val);

            // wait until stand still or timeout!

            long ticks = DateTime.Now.Add(TimeSpan.FromMinutes(1)).Ticks; // 1 minute timeout
            for (; DateTime.Now.Ticks < ticks;)
            {
                // Each poll costs about 450 ms: this 250 ms sleep plus the two 100 ms pauses in
                // readResponse.
                Thread.Sleep(250);
                readStatus(out status, out currentPosition);
                // The units digit is checked before the motion state, so a limit report aborts the
                // wait even while the drive is still moving. 1 is the positive limit, 2 the
                // negative limit, 3 MaxPosition and 4 MinPosition.
                if (status_ % 10 == 1)
                {
                    throw new Exception("Positive Endschalter");
                }
                else if (status_ % 10 == 2)
                {
                    throw new Exception("Negative Endschalter");
                }
                else if (status_ % 10 == 3)
                {
                    throw new Exception("MaxPosition reached");
                }
                else if (status_ % 10 == 4)
                {
                    throw new Exception("MinPosition reached");
                }

                // A tens digit of 0 or above 4 matches no case, so polling simply continues until
                // the deadline.
                switch (status_ / 10 % 10)
                {
                    case 1:
                        continue; // still moving
                    case 2:
                        // A standstill within less than 1 mm counts as reached: for target 10,
                        // 10.6 passes and 11.0 throws.
                        if(Math.Abs(this.position_ - position) >= 1)
                            throw new Exception("Drive stands still at wrong position!");

                        return;  // standstill at desired position
                    case 3:
                        throw new Exception("General error");
                    case 4:
                        throw new Exception("Drive disabled");
                }
            }
            // Reached when the deadline passes without a standstill or an error being reported.
            throw new Exception("Position not reached within timeout");
        }
    }
}

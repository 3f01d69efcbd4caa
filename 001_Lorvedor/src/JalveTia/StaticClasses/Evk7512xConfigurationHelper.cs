/*
 * Reads and changes sensor timing settings that are stored in two duplicate register frame tables,
 * which the api reaches by name. Bit 0 of adc_delay_ft selects the active table, and
 * getFrameTableInd converts that bit into the "1" or "2" suffix used in register names. Every
 * setter follows the same order: copyActiveFrameTable duplicates the active table into the other
 * one, the setter reads values from the still-active table, writes the changed registers into the
 * copy, and then calls switchTable so the copy becomes active. Getters read only the active table.
 * The modulation frequency is derived from TimClockCurrent and the divider fields of the mode
 * register, and it feeds the integration-time and frame-rate conversions.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Threading;

using JalveTia.Classes;

namespace JalveTia.StaticClasses
{
    /// <summary>
    /// Stateless helpers: all shared state lives in the device registers reached through the passed
    /// api, so call order on the device is what matters.
    /// </summary>
    public static class Evk7512xConfigurationHelper
    {
        /// <summary>
        /// Gets the appropriate frame table index based on the given frame table status and the api's status.
        /// </summary>
        /// <param name="lorvedorTofApi">Relevant api.</param>
        /// <param name="active">True if the active table index should be retrieved, false for inactive tables.</param>
        /// <returns>Table index in string format (either "1" or "2").</returns>
        public static string getFrameTableInd(LorvedorTofApi lorvedorTofApi, bool active)
        {
            // XOR with the requested state: bit 1 and active=true gives false, so "2"; bit 0 and
            // active=true gives "1". The active table is therefore bit+1, the same mapping
            // copyActiveFrameTable uses.
            return ((lorvedorTofApi.readRegister("adc_delay_ft").rawValue & 0x1) > 0 ^ active) ? "1" : "2";
        }

        /// <summary>
        /// Returns the phase count for a given frame index.
        /// </summary>
        /// <param name="lorvedorTofApi"></param>
        /// <param name="tableInd">string containing the frame index. string for easier concatenation.</param>
        /// <returns>Returns the number of phases of the frame table.</returns>
        private static int getPhaseCount(LorvedorTofApi lorvedorTofApi, string tableInd)
        {
            if (tableInd == null)
            {
                throw new ArgumentException("table index is null!");
            }
            // The low three bits of tN_settings hold the phase count minus one, so the result lies
            // in 1 to 8; a field value of 3 gives 4 phases.
            uint ret = (uint)((lorvedorTofApi.readRegister("t" + tableInd + "_settings").rawValue & 0b111)) + 1;
            if (ret == unchecked(0))
            {
                throw new Exception("Phase count is 0!");
            }
            return unchecked((int)ret);
        }

        /// <summary>
        /// Copies the contents of the active table into the inactive table.
        /// </summary>
        /// <param name="lorvedorTofApi"></param>
        /// <returns>Returns the table index of the copied table.</returns>
        public static string copyActiveFrameTable(LorvedorTofApi lorvedorTofApi)
        {
            // Bit 0 is the zero-based active table, and the copy target is the other one; both are
            // then made one-based to build the T1/T2 register names.
            int curFrameTable = (int)(lorvedorTofApi.readRegister("adc_delay_ft").rawValue & 0x1);
            int newFrameTable = 1 - curFrameTable;

            curFrameTable++;
            newFrameTable++;

            int curFrameTableRegAddr = lorvedorTofApi.newRegister("T" + curFrameTable.ToString() + "_SETTINGS").address;
            int newFrameTableRegAddr = lorvedorTofApi.newRegister("T" + newFrameTable.ToString() + "_SETTINGS").address;

            int phase0RegAddr = lorvedorTofApi.newRegister("T" + curFrameTable.ToString() + "_P0_SETTINGS").address;
            // Address differences are halved here and doubled later, so the code treats
            // consecutive registers as two address units apart.
            int regsBeforePhasesCount = (phase0RegAddr - curFrameTableRegAddr) / 2;

            int phaseRegCount = (lorvedorTofApi.newRegister("T" + curFrameTable.ToString() + "_P1_SETTINGS").address - phase0RegAddr) / 2;

            // Registers before phase 0 plus one block per phase, turned back into an address span
            // that ends on the last register. For example, 4 leading registers, 2 phases and 6 per
            // phase give (4 + 12) * 2 - 1 = 31.
            int frameTableLength = (regsBeforePhasesCount + getPhaseCount(lorvedorTofApi, curFrameTable.ToString()) * phaseRegCount) * 2 - 1;

            Register[] readRegs = lorvedorTofApi.readRegisters(curFrameTableRegAddr, frameTableLength);
            Register[] writeRegs = new Register[readRegs.Length];

            for (int i = 0; i < readRegs.Length; i++)
            {
                // Each register keeps its offset from the table start, so it maps to the same
                // field in the target table.
                writeRegs[i] = lorvedorTofApi.newRegister(newFrameTableRegAddr + (readRegs[i].address - curFrameTableRegAddr));
                writeRegs[i].rawValue = readRegs[i].rawValue;
            }
            lorvedorTofApi.writeRegisters(writeRegs);
            // Returns the table that was just filled, which is still inactive; callers edit it and
            // then call switchTable.
            return newFrameTable.ToString();
        }

        /// <summary>
        /// Switches from one frame table to another.
        /// </summary>
        /// <param name="lorvedorTofApi"></param>
        public static void switchTable(LorvedorTofApi lorvedorTofApi)
        {
            // Read-modify-write flips only bit 0 and keeps the other bits of adc_delay_ft, which
            // makes the other table active.
            Register reg = lorvedorTofApi.readRegister("adc_delay_ft");
            if ((reg.rawValue & 0x1) > 0)
            {
                reg.rawValue &= ~0x1UL;
            }
            else
            {
                reg.rawValue |= 0x1;
            }
            reg.write();
        }

        /// <summary>
        /// rDiv and nDiv hold raw mode-register field values (divider minus 3), not the divider
        /// values themselves.
        /// </summary>
        public struct ModFreq
        {
            public UInt32 modulationFrequency;
            public int rDiv;
            public int nDiv;
        }

        public static List<ModFreq> getAllPossibleModulationFrequencies(LorvedorTofApi lorvedorTofApi)
        {
            Register sensorClock = lorvedorTofApi.readRegister("TimClockCurrent");

            string curFrameTableInd = getFrameTableInd(lorvedorTofApi, true);
            // Bits 9 to 11 of the active table's mode register plus 3 give the fixed divider 3 to
            // 10; only nDiv is varied below.
            int rDiv = (int)((lorvedorTofApi.readRegister("t" + curFrameTableInd + "_mode").rawValue & (0b111 << 9)) >> 9) + 3;
            List<ModFreq> modFreqs = new List<ModFreq>();
            for (int nDiv = 3; nDiv <= 10; nDiv++)
            {
                ModFreq mf = new ModFreq();
                // The clock field is scaled by 1,000,000, halved, then multiplied by nDiv/rDiv.
                // For example, field 80 with nDiv 6 and rDiv 4 gives 80,000,000 / 2 * 6 / 4 =
                // 60,000,000.
                mf.modulationFrequency = (UInt32)(1000000 * (double)sensorClock.firstAndOnlyField / 2 * nDiv / rDiv);
                // A frequency already in the list is skipped, so the entry with the smaller nDiv
                // is the one kept.
                if (modFreqs.Exists(x => x.modulationFrequency == mf.modulationFrequency))
                {
                    continue;
                }
                // Stored minus 3 so setModulationFrequency can shift the values straight into the
                // mode register.
                mf.rDiv = rDiv - 3;
                mf.nDiv = nDiv - 3;
                modFreqs.Add(mf);
            }
            // The list is sorted in ascending order of frequency.
            modFreqs.Sort((s1, s2) => s1.modulationFrequency.CompareTo(s2.modulationFrequency));
            return modFreqs;
        }

        /// <summary>
        /// When tableInd is null the active table is used. rDiv and nDiv come out as real divider
        /// values (field plus 3), unlike ModFreq.
        /// </summary>
        public static UInt32 getModulationFrequency(LorvedorTofApi lorvedorTofApi, out int rDiv, out int nDiv, string tableInd = null)
        {
            if (tableInd == null)
            {
                tableInd = getFrameTableInd(lorvedorTofApi, true);
            }

            Register sensorClock = lorvedorTofApi.readRegister("TimClockCurrent");
            Register curModReg = lorvedorTofApi.readRegister("t" + tableInd + "_mode");
            rDiv = (int)((curModReg.rawValue & (0b111 << 9)) >> 9) + 3;
            // nDiv comes from bits 6 to 8, just below the rDiv field.
            nDiv = (int)((curModReg.rawValue & (0b111 << 6)) >> 6) + 3;
            return (UInt32)(1000000 * (double)sensorClock.firstAndOnlyField / 2 * nDiv / rDiv);
        }

        public static void setModulationFrequency(LorvedorTofApi lorvedorTofApi, UInt32 modulationFrequency, out int rDiv, out int nDiv)
        {
            // Picks the candidate closest to the requested frequency. Because rDiv is taken from
            // the active table, only nDiv can change.
            List<ModFreq> modFreqs = getAllPossibleModulationFrequencies(lorvedorTofApi);
            int diff = Int32.MaxValue;
            int bestIndex = -1;
            for (int i = 0; i < modFreqs.Count; i++)
            {
                // The absolute difference is computed through Int64 so the unsigned subtraction
                // does not wrap. A candidate of 60,000,000 against a request of 50,000,000 gives
                // 10,000,000.
                int tempDiff = unchecked((int)((Int64)modFreqs[i].modulationFrequency - modulationFrequency < 0 ? modulationFrequency - modFreqs[i].modulationFrequency : (UInt32)((Int64)modFreqs[i].modulationFrequency - modulationFrequency)));
                // The strict comparison means a tie keeps the earlier, lower frequency.
                if (tempDiff < diff)
                {
                    diff = tempDiff;
                    bestIndex = i;
                }
            }
            // bestIndex stays -1 when no candidate beats the starting Int32.MaxValue, for example
            // when the list is empty.
            if (bestIndex == -1)
            {
                throw new Exception("setModulationFrequency: could not find a close enough modulation frequency for " + modulationFrequency);
            }
            string curFrameTable = copyActiveFrameTable(lorvedorTofApi);
            // Maps "2" to "1" and "1" to "2", which is the table that is still active and holds
            // the values that were just copied.
            string inactiveFrameTableInd = (1 - (int.Parse(curFrameTable) - 1) + 1).ToString();

            Register originalRegister = lorvedorTofApi.readRegister("t" + inactiveFrameTableInd + "_mode");
            Register newRegister = lorvedorTofApi.newRegister("t" + curFrameTable + "_mode");
            // Clears bits 6 to 11 of the active table's mode value and ORs in both raw divider
            // fields, so every other mode bit is carried over into the copy.
            newRegister.rawValue = (originalRegister.rawValue & ~(UInt64)0b111111000000);
            newRegister.rawValue = (newRegister.rawValue | (UInt64)(modFreqs[bestIndex].rDiv << 9));
            newRegister.rawValue = (newRegister.rawValue | (UInt64)(modFreqs[bestIndex].nDiv << 6));
            newRegister.write();

            // Activates the edited copy only after its mode register has been written.
            switchTable(lorvedorTofApi);
            
            // Converts the raw fields back to divider values, matching getModulationFrequency.
            rDiv = modFreqs[bestIndex].rDiv + 3;
            nDiv = modFreqs[bestIndex].nDiv + 3;
        }

        public static UInt32[] getIntegrationTimes(LorvedorTofApi lorvedorTofApi)
        {
            UInt32[] ret;
            string curFrameTable = getFrameTableInd(lorvedorTofApi, true);
            UInt32 modFreq = getModulationFrequency(lorvedorTofApi, out int rDiv, out int nDiv, curFrameTable);
            int phaseCount = getPhaseCount(lorvedorTofApi, curFrameTable);
            ret = new UInt32[phaseCount];

            for (int i = 0; i < phaseCount; i++)
            {
                Register int0 = lorvedorTofApi.readRegister("t" + curFrameTable + "_p" + i + "_int0");
                Register int1 = lorvedorTofApi.readRegister("t" + curFrameTable + "_p" + i + "_int1");

                // The 32-bit cycle count (int1 << 16 | int0) is scaled by 1,000,000 and divided by
                // modFreq, then rounded. A count of 60,000 at 60,000,000 gives 1,000.
                ret[i] = (UInt32)Math.Round((double)(int1.rawValue << 16 | int0.rawValue) * 1000000 / modFreq);
            }
            return ret;
        }

        public static void setIntegrationTime(LorvedorTofApi lorvedorTofApi, UInt32 integrationTime)
        {
            string curFrameTable = copyActiveFrameTable(lorvedorTofApi);
            string inactiveFrameTable = (1 - (int.Parse(curFrameTable) - 1) + 1).ToString();
            // Reads the still-active table, which matches the fresh copy in these fields.
            UInt32 modFreq = getModulationFrequency(lorvedorTofApi, out int rDiv, out int nDiv, inactiveFrameTable);
            int phaseCount = getPhaseCount(lorvedorTofApi, inactiveFrameTable);

            // Inverse of getIntegrationTimes, truncated by integer division. For example, 1,000 at
            // 60,000,000 gives 60,000 cycles, so int0 is 60,000 and int1 is 0.
            UInt64 wholeIntegrationTime = (UInt64)integrationTime * modFreq / (1000 * 1000);
            UInt64 int0 = wholeIntegrationTime & 0xFFFF;
            UInt64 int1 = wholeIntegrationTime >> 16;

            // Every phase of the copy gets the same integration time.
            for (int i = 0; i < phaseCount; i++)
            {
                lorvedorTofApi.writeRegister("t" + curFrameTable + "_p" + i + "_int0", int0);
                lorvedorTofApi.writeRegister("t" + curFrameTable + "_p" + i + "_int1", int1);
            }

            switchTable(lorvedorTofApi);
        }
        public static bool getContinuousMode(LorvedorTofApi lorvedorTofApi)
        {
            string curFrameTable = getFrameTableInd(lorvedorTofApi, true);
            Register curModReg = lorvedorTofApi.readRegister("t" + curFrameTable + "_mode");
            // The low two bits of the mode register: 0 reads as continuous, 1 as not continuous,
            // and 2 or 3 throw.
            if((curModReg.rawValue & 0b11) == 0)
            {
                return true;
            }
            else if((curModReg.rawValue & 0b11) == 1)
            {
                return false;
            }
            else
            {
                throw new Exception("Invalid mode (continuous mode " + (curModReg.rawValue & 0b11) + ")");
            }
        }
        
        public static void setContinuousMode(LorvedorTofApi lorvedorTofApi, bool continuousMode)
        {
            string curFrameTable = copyActiveFrameTable(lorvedorTofApi);
            string inactiveFrameTableInd = (1 - (int.Parse(curFrameTable) - 1) + 1).ToString();
            Register newReg = lorvedorTofApi.newRegister("t" + curFrameTable + "_mode");

            Register origReg = lorvedorTofApi.readRegister("t" + inactiveFrameTableInd + "_mode");

            if (continuousMode)
            {
                // Both bits are cleared to get the value 0 that getContinuousMode reads as
                // continuous.
                newReg.rawValue = origReg.rawValue & ~(UInt64)0b11;
            }
            else
            {
                // Bit 1 is cleared and bit 0 set, giving the value 1 that getContinuousMode reads
                // as false.
                newReg.rawValue = origReg.rawValue & ~(UInt64)0b10;
                newReg.rawValue = newReg.rawValue | 0b1;
            }
            
            newReg.write();

            switchTable(lorvedorTofApi);
        }

        /// <summary>
        /// Estimates the frame duration in units of 1e-9 of the rate numerator and returns its
        /// reciprocal. Modulation cycles are converted with modFreq, and transferred data with the
        /// sensor clock.
        /// </summary>
        public static float getFrameRate(LorvedorTofApi lorvedorTofApi)
        {
            string curFrameTable = getFrameTableInd(lorvedorTofApi, true);
            UInt32 modFreq = getModulationFrequency(lorvedorTofApi, out int rDiv, out int nDiv, curFrameTable);
            int phaseCount = getPhaseCount(lorvedorTofApi, curFrameTable);
            Register sensorClock = lorvedorTofApi.readRegister("TimClockCurrent");
            Register mode0 = lorvedorTofApi.readRegister("t" + curFrameTable + "_settings");
            Register idle0 = lorvedorTofApi.readRegister("t" + curFrameTable + "_idletime0");
            Register idle1 = lorvedorTofApi.readRegister("t" + curFrameTable + "_idletime1");
            Register roiSize = lorvedorTofApi.readRegister("t" + curFrameTable + "_roi_size");
            // The low byte of roi_size counts columns in groups of 16; the next byte counts rows.
            UInt64 colCount = (roiSize.rawValue & 0xFF) * 16;
            UInt64 rowCount = ((roiSize.rawValue >> 8) & 0xFF);
            // The frame-level idle count comes from idletime1/idletime0 plus 6 and is counted as
            // modulation cycles.
            UInt64 timIntegrations = (idle1.rawValue << 16 | idle0.rawValue) + 6;
            UInt64 tickCount = 0;
            UInt64 dataRowCounts = 0;
            for (int i = 0; i < phaseCount; i++)
            {
                Register int0 = lorvedorTofApi.readRegister("t" + curFrameTable + "_p" + i + "_int0");
                Register int1 = lorvedorTofApi.readRegister("t" + curFrameTable + "_p" + i + "_int1");
                Register idleTime = lorvedorTofApi.readRegister("t" + curFrameTable + "_p" + i + "_idle");
                Register setup = lorvedorTofApi.readRegister("t" + curFrameTable + "_p" + i + "_setup");
                timIntegrations += int1.rawValue << 16 | int0.rawValue;
                dataRowCounts += colCount * rowCount;
                // The settings register may expose either field name, so hasField selects which
                // one to test.
                if (mode0.hasField("1ST_METADATA_ON"))
                {
                    if (mode0["1ST_METADATA_ON"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }
                else
                {
                    if (mode0["EN_META1"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }

                if (mode0.hasField("2ND_METADATA_ON"))
                {
                    if (mode0["2ND_METADATA_ON"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }
                else
                {
                    if (mode0["EN_META2"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }

                if (mode0["EN_TEST_ROW"] > 0)
                {
                    dataRowCounts += colCount;
                }
                if (mode0["EN_TEST_ADC"] > 0)
                {
                    dataRowCounts += colCount * 8;
                }
                timIntegrations += idleTime.rawValue + 6;
                timIntegrations += setup.rawValue + 1;
                // A fixed 10,200 ticks is added per phase on top of the converted cycles.
                tickCount += 10200;
            }
            // The cycle total is scaled by 1e9 / modFreq.
            tickCount += (UInt64)(1e+9 * timIntegrations / modFreq);
            // The data amount is divided by the clock field scaled by 1,000,000, the same scaling
            // used for the modulation frequency.
            tickCount += (UInt64)(1e+9 * dataRowCounts / (1e+6 * sensorClock.firstAndOnlyField));

            // A tickCount of 33,333,333 gives about 30.
            return 1e+9f / (float)tickCount;
        }

        public static void setFrameRate(LorvedorTofApi lorvedorTofApi, float frameRate)
        {
            // The copy is edited, while all inputs are read from regFrameTable, which is the
            // still-active table.
            string curFrameTable = copyActiveFrameTable(lorvedorTofApi);
            string regFrameTable = (1 - (int.Parse(curFrameTable) - 1) + 1).ToString();
            UInt32 modFreq = getModulationFrequency(lorvedorTofApi, out int rDiv, out int nDiv, regFrameTable);

            int phaseCount = getPhaseCount(lorvedorTofApi, regFrameTable);
            Register sensorClock = lorvedorTofApi.readRegister("TimClockCurrent");

            Register mode0 = lorvedorTofApi.readRegister("t" + regFrameTable + "_settings");
            Register roiSize = lorvedorTofApi.readRegister("t" + regFrameTable + "_roi_size");
            UInt64 colCount = (roiSize.rawValue & 0xFF) * 16;
            UInt64 rowCount = ((roiSize.rawValue >> 8) & 0xFF);

            // Starts at zero without the frame idle count, so only the per-phase time is measured
            // and the frame idle value can be chosen to fill the rest.
            UInt64 timIntegrations = 0;
            UInt64 tickCount = 0;
            UInt64 dataRowCounts = 0;
            for (int i = 0; i < phaseCount; i++)
            {
                Register int0 = lorvedorTofApi.readRegister("t" + regFrameTable + "_p" + i + "_int0");
                Register int1 = lorvedorTofApi.readRegister("t" + regFrameTable + "_p" + i + "_int1");
                Register idleTime = lorvedorTofApi.readRegister("t" + regFrameTable + "_p" + i + "_idle");
                Register setup = lorvedorTofApi.readRegister("t" + regFrameTable + "_p" + i + "_setup");
                timIntegrations += int1.rawValue << 16 | int0.rawValue;
                dataRowCounts += colCount * rowCount;
                if (mode0.hasField("1ST_METADATA_ON"))
                {
                    if (mode0["1ST_METADATA_ON"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }
                else
                {
                    if (mode0["EN_META1"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }

                if (mode0.hasField("2ND_METADATA_ON"))
                {
                    if (mode0["2ND_METADATA_ON"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }
                else
                {
                    if (mode0["EN_META2"] > 0)
                    {
                        dataRowCounts += colCount;
                    }
                }

                if (mode0["EN_TEST_ROW"] > 0)
                {
                    dataRowCounts += colCount;
                }
                if (mode0["EN_TEST_ADC"] > 0)
                {
                    dataRowCounts += colCount * 8;
                }
                timIntegrations += idleTime.rawValue + 6;
                timIntegrations += setup.rawValue + 1;
                tickCount += 10200;
            }
            tickCount += (UInt64)(1e+9 * timIntegrations / modFreq);
            tickCount += (UInt64)(1e+9 * dataRowCounts / (1e+6 * sensorClock.firstAndOnlyField));

            // The remaining time is clamped at 0 when the requested rate cannot be reached. At 30
            // with a tickCount of 20,000,000 it is 33,333,333 - 20,000,000 = 13,333,333.
            UInt64 idleTimeCount = (UInt64)Math.Max(0, 1e+9 / frameRate - tickCount);
            // Converts the remaining time to modulation cycles with truncation: 13,333,333 *
            // 60,000,000 / 1e9 = 799,999.
            UInt64 idleTimeTims = Math.Max((UInt32)0, idleTimeCount * modFreq / (1000 * 1000 * 1000));

            Register idleTime0 = lorvedorTofApi.newRegister("t" + curFrameTable + "_idletime0");
            // Split into 16-bit halves: 799,999 becomes idletime0 13,567 and idletime1 12.
            idleTime0.rawValue = idleTimeTims & 0xFFFF;
            idleTime0.write();

            Register idleTime1 = lorvedorTofApi.newRegister("t" + curFrameTable + "_idletime1");
            idleTime1.rawValue = (idleTimeTims >> 16) & 0xFFFF;
            idleTime1.write();
            // Makes the copy with the new idle time active.
            switchTable(lorvedorTofApi);
        }

        public static void resetTofCc(LorvedorTofApi lorvedorTofApi)
        {
            // A password write comes before the execute command, and the result register is then
            // polled.
            lorvedorTofApi.writeRegister("CmdEnablePassword", 0x1E5E);
            lorvedorTofApi.writeRegister("CmdExec", 0xE5E1);
            // Allows 20 passes, each sleeping one second before reading, so about 20 seconds pass
            // before the TimeoutException.
            int wait = 20;
            while (true)
            {
                // Post-decrement tests the old value and then lowers it, so exactly 20 reads are
                // attempted.
                if (wait-- <= 0)
                {
                    throw new TimeoutException("Timeout resetting ToF CC");
                }
                Thread.Sleep(1000);
                try
                {
                    // A result of 0 means the command is still pending and 1 ends the wait. A
                    // failed register read is caught, and the next pass tries again.
                    Register execResult = lorvedorTofApi.readRegister("CmdExecResult");
                    if (execResult.rawValue == 0)
                    {
                        continue;
                    }
                    else if (execResult.rawValue != 1)
                    {
                        throw new Exception("Invalid value in command exec result register: " + execResult.rawValue);
                    }
                    break;
                }
                catch
                {
                }
            }
        }

    }
}

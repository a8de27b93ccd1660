/*
 * Handles intercepted Zigbee commands for the measure (sense) side and the signal-generator
 * (source) side of a partial class, turning each command into per-instrument writes and cached
 * settings. Sense handlers store trigger settings and average counts, and the sense initiate
 * routes each requested mask, resets the shared results, then runs initiate-and-fetch cycles that
 * the calculate queries later format from m_zigbeeTxAnalysisResults. Source handlers write output
 * state, frequency, power and ARB waveforms, caching frequency and power in each instrument's
 * SourceSettings. The source initiate reads those cached values, the sweep counts and the trigger
 * types to build and arm list sequences. Most handlers clear bTrigArmedOnLastCommand, and only the
 * source initiate can set it.
 */
using System;
using System.Collections.Generic;
using Agilent.Interceptor.Framework;
using Platform.Ext;
using System.Linq;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Checks the mask and value count against the sense port set chosen by pmasIndex, then
        /// writes the levels both to each selected instrument's sense settings and to a per-port
        /// array. If the check fails, nothing is stored. pmasIndex indexes m_zigbeeSensePorts
        /// directly, so it must be a valid index.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SENSe:TRIGger:LEVel[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SENSe:TRIGger:LEVel:PMASk")]
        public void ZigbeeSenseTriggerLevel(string fullText, int pmasIndex, int dut_port_mask, double[] levels)
        {
            // Every command clears this flag, so only a source initiate that arms a list leaves it
            // set for the next command.
            bTrigArmedOnLastCommand = false;

            if (IsMaskAndValuesOk(m_zigbeeSensePorts[pmasIndex].ActiveMask,
                                  dut_port_mask,
                                  levels.Length,
                                  "QCOM:ZIGBee:SENSe:TRIGger:LEVel[:PMASk]"))
            {
                int e = 0;

                // e walks levels in the same order MaskInsts yields instruments, so value n goes
                // to the nth selected instrument.
                foreach (InstIo io in m_zigbeeSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    // levels must hold at least as many values as MaskInsts yields, or the
                    // indexing throws.
                    io.SenseSettings.TriggerLevel = levels[e++];
                }

                int i = 0;

                // Also keeps the levels in a per-port array. Entry i takes value i for each
                // selected port.
                foreach (int dut_port_num in m_zigbeeSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // The loop variable dut_port_num is not read. With two selected ports, entries
                    // 0 and 1 are written whatever the port numbers are.
                    m_zigbeeSenseTrigLevel[i] = levels[i];
                    i++;
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as the trigger level handler, but for trigger timeouts. It
        /// validates first, then writes each instrument's TriggerTimeout in MaskInsts order and
        /// fills m_zigbeeSenseTrigTimeout by position.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SENSe:TRIGger:TIMEout[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SENSe:TRIGger:TIMEout:PMASk")]
        public void ZigbeeSenseTriggerTimeout(string fullText, int pmasIndex, int dut_port_mask, double[] timeouts)
        {
            bTrigArmedOnLastCommand = false;

            if (IsMaskAndValuesOk(m_zigbeeSensePorts[pmasIndex].ActiveMask,
                                  dut_port_mask,
                                  timeouts.Length,
                                  "QCOM:ZIGBee:SENSe:TRIGger:TIMEout[:PMASk]"))
            {
                int e = 0;
                foreach (InstIo io in m_zigbeeSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    // Value n goes to the nth instrument yielded for the mask.
                    io.SenseSettings.TriggerTimeout = timeouts[e++];
                }

                int i = 0;
                foreach (int dut_port_num in m_zigbeeSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // The entry index is the position among the selected ports, not the port
                    // number.
                    m_zigbeeSenseTrigTimeout[i] = timeouts[i];
                    i++;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern again for trigger offsets. It stores TriggerOffset on each
        /// selected instrument and m_zigbeeSenseTrigOffset by position, and only after
        /// IsMaskAndValuesOk accepts the mask and count.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SENSe:TRIGger:OFFSet:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:TRIGger:OFFSet[:PMASk]")]
        public void ZigbeeSenseTriggerOffset(string fullText, int pmasIndex, int dut_port_mask, double[] offsets)
        {
            bTrigArmedOnLastCommand = false;

            if (IsMaskAndValuesOk(m_zigbeeSensePorts[pmasIndex].ActiveMask,
                                  dut_port_mask,
                                  offsets.Length,
                                  "QCOM:ZIGBee:SENSe:TRIGger:OFFSet[:PMASk]"))
            {
                int e = 0;

                foreach (InstIo io in m_zigbeeSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    io.SenseSettings.TriggerOffset = offsets[e++];
                }

                int i = 0;
                foreach (int dut_port_num in m_zigbeeSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    m_zigbeeSenseTrigOffset[i] = offsets[i];
                    i++;
                }
            }
        }

        /// <summary>
        /// Unlike the trigger handlers, this one does not check the mask against the active mask.
        /// It stores counts indexed by port number minus one rather than by packed position.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SENSe:AVERage:COUNt[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SENSe:AVERage:COUNt:PMASk")]
        public void ZigbeeSenseAverageCount(string fullText, int pmasIndex, int dut_port_mask, int[] parms)
        {
            bTrigArmedOnLastCommand = false;

            // i is the 1-based port number of the current mask bit. j advances only on set bits,
            // so parms is packed. For example, mask 0b101 with parms {4,0} gives port 1 a count of
            // 4 and port 3 a count of 1.
            int i = 1;
            int j = 0;
            // The loop stops once no set bits remain, so a mask of 0 or any negative mask writes
            // nothing.
            for (int m = dut_port_mask; m > 0; m >>= 1)
            {
                if ((m & 1) > 0)
                {
                    // If parms has fewer values than set bits, the indexing throws and that port
                    // falls back to a count of 1.
                    try
                    {
                        // A zero becomes 1 because the sense initiate loops from 1 up to this
                        // count, and a count of 0 would run no measurement at all.
                        if (parms[j] == 0)
                        {
                            m_zigbeeSenseAverageCount[i - 1] = 1;

                        }
                        else
                        {
                            m_zigbeeSenseAverageCount[i - 1] = parms[j];
                        }
                    }
                    catch
                    {
                        m_zigbeeSenseAverageCount[i - 1] = 1;
                    }

                    j++;
                }
                // i advances on every bit, set or clear, so it tracks the port number while j
                // tracks the packed value.
                i++;
            }
        }

        /// <summary>
        /// Parses the port list into mask indexes, marks the source list as not armed and selects
        /// Zigbee result handling. It then routes every mask, clears the results, and for each mask
        /// sets up modulation and runs the averaged initiate-and-fetch cycles.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SENSe:INITiate")]
        public void ZigbeeSenseInitiate(string fullText)
        {
            bTrigArmedOnLastCommand = false;

            List<int> powerLoopMask = new List<int>();

            try
            {
                // A port list such as "(@1,2)" selects mask indexes. For "X (@1,2)", "(" is at
                // index 2 and ")" at 7, so Substring(4, 3) gives "1,2". Without "@", only index 1
                // is used.
                if (fullText.Contains("@"))
                {
                    // The parse assumes "@" follows "(" directly, because two characters after "("
                    // are skipped.
                    int startIndex = fullText.IndexOf("(");
                    int endIndex = fullText.IndexOf(")") - startIndex;
                    // If any step throws, the catch below adds 1, and entries parsed before the
                    // failure stay. For example, "(@2,x)" gives the list {2,1}.
                    String targetStr = fullText.Substring(startIndex + 2, endIndex - 2);
                    // The extracted list text is echoed to the console.
                    Console.WriteLine(targetStr);

                    string[] arrLine = targetStr.Split(',');

                    foreach (var i in arrLine)
                    {
                        // int.Parse accepts surrounding white space, so "(@1, 2)" also gives
                        // {1,2}.
                        powerLoopMask.Add(int.Parse(i));
                    }
                }
                else
                {
                    powerLoopMask.Add(1);
                }
            }
            catch
            {
                powerLoopMask.Add(1);
            }

            // ZigbeeSourceInitiate is the only code here that sets this flag again.
            bIsSourceListArmed = false;


            // Results that follow are read as Zigbee analysis results.
            ResultBase.resultTechTypeFlag = ResultBase.ResultTechType.ZigbeeAnalysisResult;


            // Every mask is routed before any measurement starts.
            foreach (int zigbeemask in powerLoopMask)
            {
                ZigbeeRFPortConfigurationSense(zigbeemask);
            }

            // Results are cleared after routing and before the first capture, so they hold only
            // this run's measurements.
            m_txModResults.Reset();

            foreach (int zigbeemask in powerLoopMask)
            {
                ZigbeeSetModeDdmod(zigbeemask); // Modulation + spectrum mask setup

                // Measures only when power, modulation or spectrum mask is enabled in entry 0. The
                // repeat count also comes from entry 0 alone.
                if (m_zigbeeConfigPower[0] || m_zigbeeConfModulation[0] || m_zigbeeConfigSmask[0])
                {
                    for (int i = 1; i <= m_zigbeeSenseAverageCount[0]; i++)
                    {
                        // Each iteration starts a capture and then fetches it for the same mask.
                        // The whole flag arrays are passed on, not just entry 0.
                        ZigbeeSenseInitiateSeqan(zigbeemask, m_zigbeeConfigPower, m_zigbeeConfModulation, m_zigbeeConfigSmask);
                        // The 1-based iteration number is passed with each fetch.
                        ZigbeeFetchSeqan(zigbeemask, i, m_zigbeeConfigPower, m_zigbeeConfModulation, m_zigbeeConfigSmask);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the armed flag and builds the port list with the same parsing and fallback to 1
        /// as the initiates.
        /// </summary>
        [Intercept("QCOM:ZIGBee:FETCh")]
        [Intercept("QCOM:ZIGBee:SENSe:FETCh")]
        public void ZigbeeFetch(string fullText, int fetcIndex)
        {

            bTrigArmedOnLastCommand = false;

            List<int> powerLoopMask = new List<int>();

            // Parses the port list with the same rules as the sense initiate.
            try
            {
                if (fullText.Contains("@"))
                {
                    int startIndex = fullText.IndexOf("(");
                    int endIndex = fullText.IndexOf(")") - startIndex;
                    String targetStr = fullText.Substring(startIndex + 2, endIndex - 2);
                    Console.WriteLine(targetStr);

                    string[] arrLine = targetStr.Split(',');

                    foreach (var i in arrLine)
                    {
                        powerLoopMask.Add(int.Parse(i));
                    }
                }
                else
                {
                    powerLoopMask.Add(1);
                }
            }
            catch
            {
                powerLoopMask.Add(1);
            }
        }

        /// <summary>
        /// Returns the active mask of the chosen sense port set. Unlike most handlers, this query
        /// leaves bTrigArmedOnLastCommand unchanged.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SENSe:PMASk?")]
        public int ZigbeeSensePort(string fullText, int pmasIndex)
        {
            return m_zigbeeSensePorts[pmasIndex].ActiveMask;
        }

        /// <summary>
        /// Each calculate query clears the armed flag and passes one field of
        /// m_zigbeeTxAnalysisResults to ZigbeeActivePortResultTxAnalysis, which builds the reply
        /// string.
        /// </summary>
        [Intercept("QCOM:ZIGBee:CALCulate:POWer?")]
        public string ZigbeeCalculateOutputPower(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            // Formats the output power result for the active ports of dutIndex.
            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.OutputPower);
        }


        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EVM:ALL?")]
        public string ZigbeeCalculateEvmAll(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.EvmAll);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EVM:PSDU?")]
        public string ZigbeeCalculateEvmPsdu(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.EvmPsdu);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EVM:SHRPhr?")]
        public string ZigbeeCalculateEvmShrphr(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.EvmShrPhr);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EVMOffset:ALL?")]
        public string ZigbeeCalculateEvmOffsetAll(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.EvmOffsetAll);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EVMOffset:PSDU?")]
        public string ZigbeeCalculateEvmOffsetPsdu(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.EvmOffsetPsdu);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EVMOffset:SHRPhr?")]
        public string ZigbeeCalculateEvmOffsetShrphr(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.EvmOffsetShrPhr);
        }
        /// <summary>
        /// This query returns the PhaseError field.
        /// </summary>
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EPHase?")]
        public string ZigbeeCalculateEvmOffsetEphase(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.PhaseError);
        }
        /// <summary>
        /// The Hz and PPM queries read separate result fields, and no unit conversion happens here.
        /// </summary>
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EFRequency[:HZ]?")]
        public string ZigbeeCalculateFrequencyErrorHz(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.FrequencyErrorHz);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:EFRequency[:PPM]?")]
        public string ZigbeeCalculateFrequencyErrorPpm(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.FrequencyErrorPpm);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:ECLock[:HZ]?")]
        public string ZigbeeCalculateSymbolClockErrorHz(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.SymbolClockErrorHz);
        }
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:ECLock[:PPM]?")]
        public string ZigbeeCalculateSymbolClockErrorPpm(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.SymbolClockErrorPpm);
        }

        /// <summary>
        /// This query returns the LOLeakage field.
        /// </summary>
        [Intercept("QCOM:ZIGBee:CALCulate:MODulation:LEAKage?")]
        public string ZigbeeCalculateEvmLeakage(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.LOLeakage);
        }

        /// <summary>
        /// This is the only calculate query that passes two result fields.
        /// </summary>
        [Intercept("QCOM:ZIGBee:CALCulate:SMASk:MARGin?")]
        public string ZigbeeCalculateEvmMargin(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;

            // The mask margin reports both the lower and the upper results.
            return ZigbeeActivePortResultTxAnalysis(dutIndex, m_zigbeeTxAnalysisResults.SmaskLower, m_zigbeeTxAnalysisResults.SmaskHigher);
        }

        [Intercept("QCOM:ZIGBee:SOURce:ROUTe[:PORT]")]
        [Intercept("QCOM:ZIGBee:SOURce:ROUTe[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SOURce:ROUTe:PMASk")]
        public void ZigbeeSourceRouteDefinePort(string fullText, int pmasIndex, int dut_port_mask, string[] inst_paths)
        {
            // Routing, port mask and reset all go through the shared WLAN port helpers, using the
            // Zigbee source port table.
            WlanRouteDefinePort(dut_port_mask, inst_paths, true, m_zigbeeSourcePorts[pmasIndex], "QCOM:ZIGBee:SOURce:ROUTe[:DEFINE][:PMASk]");
        }

        /// <summary>
        /// Sets the active mask of the chosen source port set through the shared helper. Like the
        /// route handler, it does not touch bTrigArmedOnLastCommand.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:PMASk")]
        [Intercept("QCOM:ZIGBee:SOURce:PORT")]
        public void ZigbeeSourcePort(string fullText, int pmasIndex, int dut_port_mask)
        {
            WlanSetActivePortMask(dut_port_mask, m_zigbeeSourcePorts[pmasIndex], "QCOM:ZIGBee:SOURce:PMASk");
        }

        /// <summary>
        /// Resets the selected source instruments. There is no mask-versus-active-mask check here,
        /// and the armed flag is left unchanged.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:RESet[:PORT]")]
        [Intercept("QCOM:ZIGBee:SOURce:RESet:PMASk")]
        [Intercept("QCOM:ZIGBee:SOURce:RESet[:PMASk]")]
        public void ZigbeeSourceReset(string fullText, int pmasIndex, int dut_port_mask)
        {
            // Stops any running synchronized source before the selected instruments are preset.
            WlanQueryAndStopSourceSync(pmasIndex);

            foreach (InstIo io in m_zigbeeSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
            {
                // Each instrument the mask selects receives the preset command.
                io.Write(":SOUR:PRES");
            }
        }
        /// <summary>
        /// Switches the output of each selected source instrument on or off. Values are matched per
        /// instrument in MaskInsts order after IsMaskAndValuesOk accepts the mask and count.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:STATe[:PORT]")]
        [Intercept("QCOM:ZIGBee:SOURce:STATe:PMASk")]
        [Intercept("QCOM:ZIGBee:SOURce:STATe[:PMASk]")]
        public void ZigbeeSourceState(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            if (IsMaskAndValuesOk(m_zigbeeSourcePorts[pmasIndex].ActiveMask,
                                  dut_port_mask,
                                  parms.Length,
                                  "QCOM:ZIGBee:SOURce:STATe[:PMASk]"))
            {
                int e = 0;
                foreach (InstIo io in m_zigbeeSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    // Trimming and upper-casing let values such as " on" or "Off" match the cases
                    // below.
                    string trimmedUpper = parms[e].Trim().ToUpper();
                    e++;

                    switch (trimmedUpper)
                    {
                        case "1":
                        case "ON":
                        case "0":
                        case "OFF":
                            // List mode is turned off before the output is switched.
                            io.Write("SOUR:LIST OFF");

                            // "1" and "ON" send OUTP 1, and "0" and "OFF" send OUTP 0.
                            io.Write("OUTP " + (trimmedUpper == "1" || trimmedUpper == "ON" ? "1" : "0"));
                            break;

                        default:
                            // An unknown value pushes an out-of-range error for this port only.
                            // Because e has already advanced, later ports still get their own
                            // values.
                            m_zigbeeScpiErrors.PushErrorDataOutOfRange("QCOM:ZIGBee:SOURce:STATe[:PMASk] " + trimmedUpper);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the source centre frequency per selected port, scaling each value by
        /// zigbee_freqUnitsMultiplier before sending and caching it.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:FREQuency[:CENTer]:PMASk")]
        [Intercept("QCOM:ZIGBee:SOURce:FREQuency[:CENTer][:PORT]")]
        [Intercept("QCOM:ZIGBee:SOURce:FREQuency[:CENTer][:PMASk]")]
        public void ZigbeeSourceFrequencyCenter(string fullText, int pmasIndex, int dut_port_mask, double[] frequencies)
        {
            bTrigArmedOnLastCommand = false;

            if (IsMaskAndValuesOk(m_zigbeeSourcePorts[pmasIndex].ActiveMask,
                                  dut_port_mask,
                                  frequencies.Length,
                                  "QCOM:ZIGBee:SOURce:FREQuency[:CENTer][:PMASk]"))
            {
                int e = 0;

                int i = 0;
                foreach (int dut_port_num in m_zigbeeSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // The instrument is looked up by port number instead of taking MaskInsts
                    // order.
                    InstIo io = m_zigbeeSourcePorts[pmasIndex].Inst(dut_port_num);

                    double val;

                    val = frequencies[e++] * zigbee_freqUnitsMultiplier;

                    io.Write("SOUR:FREQ " + val.ToString());
                    // The scaled value is cached because ZigbeeSourceInitiate uses it both as the
                    // path loss table key and as the list step frequency.
                    io.SourceSettings.Frequency = val;

                    // This per-port copy stores the value before scaling.
                    m_sourceCenterFreq[i] = frequencies[i];

                    i++;

                }
            }
        }
        /// <summary>
        /// Sets the source power per selected instrument. The value is sent as given, with no unit
        /// scaling.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:POWer[:LEVel][:PORT]")]
        [Intercept("QCOM:ZIGBee:SOURce:POWer[:LEVel][:PMASk]")]
        [Intercept("QCOM:ZIGBee:SOURce:POWer[:LEVel]:PMASk")]
        public void ZigbeeSourcePower(string fullText, int pmasIndex, int dut_port_mask, double[] parms)
        {
            bTrigArmedOnLastCommand = false;

            if (IsMaskAndValuesOk(m_zigbeeSourcePorts[pmasIndex].ActiveMask,
                                  dut_port_mask,
                                  parms.Length,
                                  "QCOM:ZIGBee:SOURce:POWer[:LEVEL][:PMASk]"))
            {
                int e = 0;

                string val;

                foreach (InstIo io in m_zigbeeSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    // The value is converted with the default double-to-string conversion.
                    val = parms[e].ToString();

                    io.Write("SOUR:POW " + val);
                    // The cached power is later added to the path loss when the source initiate
                    // builds the list.
                    io.SourceSettings.OutputPower = parms[e];

                    e++;

                }
            }
        }

        /// <summary>
        /// Parses each value with Str2Bool, which reports success by its return value and the
        /// result through bVal. Values it cannot parse push an out-of-range error instead of
        /// writing.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:ARB:STATe:PMASk")]
        [Intercept("QCOM:ZIGBee:SOURce:ARB:STATe[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SOURce:ARB:STATe[:PORT]")]
        public void ZigbeeSourceArbState(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            if (IsMaskAndValuesOk(m_zigbeeSourcePorts[pmasIndex].ActiveMask,
                                  dut_port_mask,
                                  parms.Length,
                                  "QCOM:ZIGBee:SOURce:ARB:STATe[:PMASk]"))
            {
                int e = 0;

                bool bVal;

                string val;
                string val2;


                foreach (InstIo io in m_zigbeeSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    bVal = false;
                    val = parms[e++];

                    if (Str2Bool(val, ref bVal))
                    {
                        // Both branches of this expression give "0".
                        val2 = (bVal) ? "0" : "0";
      
                        // The ARB state and the modulation output receive the same value.
                        io.Write("SOUR:RAD:ARB " + val2);
                        io.Write("OUTP:MOD " + val2);
                    }
                    else
                    {
                        m_zigbeeScpiErrors.PushErrorDataOutOfRange("QCOM:ZIGBee:SOURce:ARB:STATe[:PMASk] " + val);
                    }

                }
            }
        }

        /// <summary>
        /// Normalises the file names and the waveform parameter, validates them, then loads a
        /// waveform built from the parameter on every selected port. The loaded parameter is
        /// recorded only when all loads succeed.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:ARB:LOAD[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SOURce:ARB:LOAD:PMASk")]
        [Intercept("QCOM:ZIGBee:SOURce:ARB:LOAD[:PORT]")]
        public void ZigbeeSourceArbLoad(string fullText, int pmasIndex, int dut_port_mask, string enum_wfm_parameter, string[] wfm_filenames = null)
        {
            bTrigArmedOnLastCommand = false;

            if (wfm_filenames != null)
            {
                for (int i = 0; i < wfm_filenames.Length; i++)
                {
                    // Each name loses its single quotes and gets ".wfm" appended unless its
                    // four-character ending from GetLast is ".WFM" or ".BIN" in any case. It is
                    // then quoted again.
                    string s = wfm_filenames[i].Replace("'", "");
                    if (StringExtension.GetLast(s, 4).ToUpper() != ".WFM" && StringExtension.GetLast(s, 4).ToUpper() != ".BIN")
                    {
                        s += ".wfm";
                    }

                    wfm_filenames[i] = "'" + s + "'";
                }
            }

            // Quotes are removed from the parameter so it can be embedded in the file name below.
            enum_wfm_parameter = enum_wfm_parameter.Replace("'", "");

            // The check may rewrite the parameter, standard and rate through ref before use.
            if (false == ZigbeeSourceArbLoadParmsOk(pmasIndex, dut_port_mask, ref enum_wfm_parameter, wfm_filenames, ref m_zigbeeSourceStd, ref m_zigbeeSourceRate, "QCOM:ZIGBee:SOURce:ARB:LOAD[:PMASk]"))
            {
                return;
            }

            // Cleared first, so a failed load leaves the waveform query reporting an empty
            // parameter.
            m_zigbeeSourceArbEnumWfmParameter = "";

            // Splitting and rejoining with "_" gives back the same text, so the file name carries
            // the whole parameter.
            string[] parts = enum_wfm_parameter.Split('_');


            int index = 0;

            foreach (int dut_port_num in m_zigbeeSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
                InstIo io = m_zigbeeSourcePorts[pmasIndex].Inst(dut_port_num);

                string part = "";


                int i = 0;
                // Joins the parts back with "_". The file becomes 'QC_' + parameter + '.wfm' for
                // every port, for example 'QC_a_b.wfm'.
                for (i = 0; i < parts.Length - 1; i++)
                {
                    part = part + parts[i] + "_";
                }
                part = part + parts[i];

                string filename = "'QC_" + part + ".wfm'";

                // A failed load returns at once. Ports loaded earlier in this loop keep their new
                // waveform.
                if (false == ZigbeeLoadArbWaveform(io, filename, "QCOM:ZIGBee:SOURce:ARB:LOAD[:PMASk]"))
                {
                    return;
                }
                index++;
            }

            // Recorded only after every selected port has loaded.
            m_zigbeeSourceArbEnumWfmParameter = enum_wfm_parameter;
        }

        /// <summary>
        /// Stores sweep repeat counts by packed position, with no check against the active mask.
        /// Fewer counts than set bits raises IndexOutOfRangeException after the earlier entries are
        /// stored, because nothing catches it here.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:SWEep:COUNt[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SOURce:SWEep:COUNt:PMASk")]
        public void ZigbeeSourceSweepCount(string fullText, int pmasIndex, int dut_port_mask, int[] counts)
        {
            bTrigArmedOnLastCommand = false;

            // i advances only on set mask bits, so counts is packed. For example, mask 0b110 with
            // counts {5,7} stores 5 and 7 at indexes 0 and 1.
            int i = 0;
            for (int m = dut_port_mask; m > 0; m >>= 1)
            {
                if ((m & 1) > 0)
                {
                    // A zero is stored as given. ZigbeeSourceInitiate treats a count of 0 or less
                    // as a single continuous list step.
                    m_zigbeeRepeatCount[i] = counts[i];
                    i++;
                }
            }
        }

        /// <summary>
        /// For each parsed mask, configures source routing and then builds a list for every
        /// untriggered active instrument from its cached frequency and power plus path loss. A
        /// second pass sets the list output trigger and arms each list. The flag arrays are indexed
        /// by position within ActiveInsts and restart at 0 for each mask.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:INITiate")]
        public void ZigbeeSourceInitiate(string fullText)
        {
            bTrigArmedOnLastCommand = false;

            List<int> powerLoopMask = new List<int>();

            // Parses the port list with the same rules as the sense initiate. Each entry indexes
            // m_zigbeeSourcePorts.
            try
            {
                if (fullText.Contains("@"))
                {
                    int startIndex = fullText.IndexOf("(");
                    int endIndex = fullText.IndexOf(")") - startIndex;
                    String targetStr = fullText.Substring(startIndex + 2, endIndex - 2);
                    Console.WriteLine(targetStr);

                    string[] arrLine = targetStr.Split(',');

                    foreach (var i in arrLine)
                    {
                        powerLoopMask.Add(int.Parse(i));
                    }
                }
                else
                {
                    powerLoopMask.Add(1);
                }
            }
            catch
            {
                powerLoopMask.Add(1);
            }

            foreach (int zigbeemask in powerLoopMask)
            {
                List<InstIo> activeInstsInfo = m_zigbeeSourcePorts[zigbeemask].ActiveInsts;
                // Indexing element 0 throws if the mask has no active instrument.
                var instIoInfo = activeInstsInfo[0];


                // Routing for the mask is configured before any list is built on its instruments.
                ZigbeeRFPortConfigurationSource(zigbeemask);


                int k = 0;

                // m_zigbeeTrigTypes and m_zigbeeRepeatCount must have at least as many entries as
                // there are active instruments.
                foreach (InstIo io in m_zigbeeSourcePorts[zigbeemask].ActiveInsts)
                {
                    // k counts every active instrument, so trigger types and repeat counts line up
                    // with ActiveInsts order. Only untriggered ports get a list here.
                    if (m_zigbeeTrigTypes[k] == TrigType.None)
                    {
                        // The list repeats at least 3 times, even when a smaller or zero count was
                        // set.
                        int repeat = Math.Max(3, m_zigbeeRepeatCount[k]);

                        InstIo.SourceSettings_t sourceConfigInfo = io.SourceSettings;

                        // Path loss is looked up by the scaled source frequency and added to the
                        // set power. For example, a loss of 1.5 with -10 gives -8.5.
                        var pathLoss = ZbSourcePathLossTable[sourceConfigInfo.Frequency];
                        Output.Log("Information", "ZigbeeSourceInitiate", "pathLoss: " + pathLoss, "");

                        var actualPower = pathLoss + sourceConfigInfo.OutputPower;
                        Output.Log("Information", "ZigbeeSourceInitiate", "actualPower: " + actualPower, "");
                        // The current waveform name is read before the null waveform load replaces
                        // the selection.
                        string actualIqName = io.Query("SOUR:RAD:ARB:WAV?");

                        // The null waveform is loaded from a path that depends on whether the
                        // model is VXT.
                        if (m_model == InstrumentModel.VXT)
                        {
                            io.Write("SOUR:RAD:ARB:LOAD 'C:\\NVARB\\Nullwaveform.bin'");
                        }
                        else
                        {
                            io.Write("SOUR:RAD:ARB:LOAD 'D:\\NVARB\\Nullwaveform.bin'");
                        }
                        // Waits for the load to finish before the list is rebuilt.
                        io.Query("*OPC?");

                        // List mode is turned off before its steps are cleared and redefined.
                        io.Write("SOUR:LIST 0");
                        // Clears any steps left from an earlier list before the new step count is
                        // set.
                        io.Write("SOUR:LIST:SET:CLE");
                        // With a repeat count, the list has two steps. Step 1 plays the waveform
                        // for the counted repeats, then step 2 plays the null waveform once at
                        // -199.
                        if (m_zigbeeRepeatCount[k] > 0)
                        {
                            io.Write("SOUR:LIST:NUMB:STEP 2");
                            io.Write("SOUR:LIST:SET:WAV " + actualIqName + ",'Nullwaveform.bin'");
                            io.Write("SOUR:LIST:SET:TRAN:TIME 1e-4, 1e-4");
                            // Both steps use the same frequency, and only the amplitude and
                            // waveform differ.
                            io.Write("SOUR:LIST:SET:CNFR {0},{1}", sourceConfigInfo.Frequency, sourceConfigInfo.Frequency);
                            io.Write("SOUR:LIST:SET:AMPL {0},-199", actualPower);
                            io.Write("SOUR:LIST:SET:DUR:TYPE COUN,COUN");
                            // Step 1 repeats the waveform the counted number of times, and step 2
                            // plays once.
                            io.Write("SOUR:LIST:SET:DUR:TCO {0},1", repeat);
                            io.Write("SOUR:LIST 1");
                        }
                        else
                        {
                            // With a count of 0 or less, the single step runs continuously. The
                            // TCO value sent is then always 3 because of the Math.Max above.
                            io.Write("SOUR:LIST:NUMB:STEP 1");
                            io.Write("SOUR:LIST:SET:WAV " + actualIqName);
                            io.Write("SOUR:LIST:SET:TRAN:TIME 1e-4");
                            io.Write("SOUR:LIST:SET:CNFR {0}", sourceConfigInfo.Frequency);
                            io.Write("SOUR:LIST:SET:AMPL {0}", actualPower);
                            io.Write("SOUR:LIST:SET:DUR:TYPE CONT");
                            io.Write("SOUR:LIST:SET:DUR:TCO {0}", repeat);
                            io.Write("SOUR:LIST 1");
                        }
                    }
                    k++;
                }

                // Triggering happens in a second pass, after every untriggered instrument of this
                // mask has its list defined.
                int m = 0;
                foreach (InstIo io in m_zigbeeSourcePorts[zigbeemask].ActiveInsts)
                {
                    if (m_zigbeeTrigTypes[m] == TrigType.None)
                    {
                        // m_sourceZigbeePa from 1 to 4 selects marker M1 to M4 as the list's
                        // output trigger, raised on step 1. Any other value triggers on each step.
                        if (m_sourceZigbeePa == 1)
                        {
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M1");
                            io.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }
                        else if (m_sourceZigbeePa == 2)
                        {
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M2");
                            io.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }

                        else if (m_sourceZigbeePa == 3)
                        {
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M3");
                            io.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }
                        else if (m_sourceZigbeePa == 4)
                        {
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M4");
                            io.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }
                        else
                        {
                            io.Write("SOURce:LIST:TRIGger:OUTPut:TYPE STEP");
                        }

                        // Arms the list and records it, so the next command can see the trigger
                        // was armed.
                        io.Write("SOUR:LIST:TRIG");
                        bIsSourceListArmed = true;
                        // Both flags are set only when at least one instrument was armed.
                        // Otherwise bTrigArmedOnLastCommand keeps the false set at the start.
                        bTrigArmedOnLastCommand = true;
                    }
                    m++;
                }
            }
        }

        /// <summary>
        /// Returns the active mask of the chosen source port set and does not clear the armed flag.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:PMASk?")]
        [Intercept("QCOM:ZIGBee:SOURce:PORT?")]
        public int ZigbeeSourcePort(string fullText, int pmasIndex)
        {
            return m_zigbeeSourcePorts[pmasIndex].ActiveMask;
        }

        /// <summary>
        /// Builds a reply from the last recorded ARB parameter and, when the mask is valid, each
        /// selected instrument's current waveform.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:ARB:WAVeform[:PORT]?")]
        [Intercept("QCOM:ZIGBee:SOURce:ARB:WAVeform:PMASk?")]
        [Intercept("QCOM:ZIGBee:SOURce:ARB:WAVeform[:PMASk]?")]
        public string ZigbeeSourceArbWaveform(string fullText, int pmasIndex, int dut_port_mask)
        {
            bTrigArmedOnLastCommand = false;

            // The reply starts with the quoted last loaded parameter, then the waveform each
            // instrument reports. If the mask is not a subset of the active mask, '' follows
            // instead.
            string ret = "'" + m_zigbeeSourceArbEnumWfmParameter + "',";

            if (IsMaskSubsetOrEqual(m_zigbeeSourcePorts[pmasIndex].ActiveMask, dut_port_mask, "QCOM:ZIGBee:SOURce:ARB:WAVeform[:PMASk]?"))
            {
                List<string> s = new List<string>();

                string val;

                foreach (InstIo io in m_zigbeeSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    // Each selected instrument is queried in MaskInsts order, and the answers are
                    // joined with commas.
                    val = io.Query("SOUR:RAD:ARB:WAV?");
                    s.Add(val);
                }

                ret += string.Join(",", s);
            }
            else
            {
                ret += "''";
            }

            return ret;
        }
    }
}

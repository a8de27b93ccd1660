/*
 * Handles the Zigbee QCOM SCPI commands: each [Intercept] attribute maps a command string to a
 * handler that stores units, path-loss tables, per-port sense settings or flags, or writes
 * configuration to instruments. Most handlers clear bTrigArmedOnLastCommand, which makes the next
 * ZigbeeOpc return 1 at once. Path loss takes a fixed order: STORe creates a named table, ADD
 * fills it with frequency/loss pairs, and SENSe:CORRection copies those pairs into
 * ZbSensePathLossTable keyed by frequency. ZigbeeFetchSeqan then looks up that table by the center
 * frequency set through FREQuency:CENTer and folds fetched values into per-module averages in
 * m_zigbeeTxAnalysisResults. The ZigbeeActivePortResultTxAnalysis overloads format those averages
 * as comma-separated replies.
 */
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System;
using Agilent.Interceptor.Framework;
using System.Threading;
using System.Linq.Expressions;
using System.Reflection.Emit;
using Platform.Ext;
using System.Timers;


namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        #region Zigbee methods

        /// <summary>
        /// For each active sense instrument of the DUT index, this queries the sequencer fetch
        /// reply, splits it on commas into doubles and folds chosen elements into running averages
        /// with addNextLogAverage. Results are stored by the instrument's ModuleIndex, but the
        /// get_pow, get_modulation and get_sem flags are read by the instrument's position in
        /// ActiveInsts. Modulation values are read only when power is requested, and SEM values
        /// only when both are. Each flag array needs at least one entry per active instrument.
        /// </summary>
        void ZigbeeFetchSeqan(int dut_index, int avgCount, bool[] get_pow, bool[] get_modulation, bool[] get_sem)
        {

            // Counts instruments in iteration order, so the second active instrument reads
            // get_pow[1] even if its ModuleIndex is 3.
            int pow_mod_index = 0;
            foreach (InstIo inst in m_zigbeeSensePorts[dut_index].ActiveInsts)
            {
                InstIo.SenseSettings_t settings = inst.SenseSettings;
                // The key is the frequency stored by ZigbeeSenseFrequencyCenter, already scaled to
                // Hz, which must match a frequency that ZigbeeSensePathLossCorrection put into the
                // table.
                double pathLoss = ZbSensePathLossTable[settings.Frequency];

                Output.Log("Information",
                   "ZigbeeFetchSeqan",
                   "pathLoss: " + pathLoss,
                   "");

                int ModuleNum = 0;

                Platform.Ext.ExtInstrument myPlatInst = inst.PlatformInst;

                ModuleNum = (int)inst.ModuleIndex;

                // Overwritten for each instrument, so after the loop it holds only the last
                // instrument's raw reply.
                m_zigbeeSavedSeqFetches.seqfetch =
                    inst.Query("FETCH:LSEQ?");

                // split comma sepetated string and convert array of strings to doubles
                string[] values = m_zigbeeSavedSeqFetches.seqfetch.Split(',');
                // The reply must hold enough values for the indices read below: 14 for power alone
                // (index 13), 22 with modulation (index 21), 34 with SEM (index 33).
                double[] io_results = StringArrayToDoubleArray(values);

                // Set directly from the latest reply, not averaged: a first value above -999 marks
                // the burst good, and -999 or less marks it bad.
                m_zigbeeTxAnalysisResults.BurstGood[ModuleNum] = (io_results[0] > -999);

                if (get_pow[pow_mod_index])
                {
                    // Path loss is added only to the power value, before averaging; for example, a
                    // fetched -10.5 with a loss of 1.5 is averaged in as -9.0.
                    m_zigbeeTxAnalysisResults.OutputPower[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.OutputPower[ModuleNum],
                        io_results[13] + pathLoss, avgCount);
                    if (get_modulation[pow_mod_index])
                    {
                        // EVM and EVM offset are averaged as fetched, with no path loss applied.
                        m_zigbeeTxAnalysisResults.EvmAll[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.EvmAll[ModuleNum], io_results[20], avgCount);
                        m_zigbeeTxAnalysisResults.EvmOffsetAll[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.EvmOffsetAll[ModuleNum],
                            io_results[21], avgCount);
                        // Converts ppm to Hz as ppm * the module's center / 1e6. For example, 2 ppm
                        // at 2405e6 Hz gives 4810 Hz.
                        m_zigbeeTxAnalysisResults.FrequencyErrorHz[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.FrequencyErrorHz[ModuleNum],
                            (io_results[17] * settings.Frequency / 1e6), avgCount);
                        m_zigbeeTxAnalysisResults.FrequencyErrorPpm[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.FrequencyErrorPpm[ModuleNum],
                            io_results[17], avgCount);

                        // Uses the same ppm-to-Hz scaling as FrequencyErrorHz, here on element 18;
                        // for example, 1 ppm at 2405e6 Hz gives 2405 Hz.
                        m_zigbeeTxAnalysisResults.SymbolClockErrorHz[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.SymbolClockErrorHz[ModuleNum],
                            (settings.Frequency / 1e6) * io_results[18], avgCount);
                        m_zigbeeTxAnalysisResults.SymbolClockErrorPpm[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.SymbolClockErrorPpm[ModuleNum],
                            io_results[18], avgCount);

                        if (get_sem[pow_mod_index])
                        {
                            m_zigbeeTxAnalysisResults.SmaskLower[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.SmaskLower[ModuleNum],
                            io_results[28], avgCount);
                            m_zigbeeTxAnalysisResults.SmaskHigher[ModuleNum] = addNextLogAverage(m_zigbeeTxAnalysisResults.SmaskHigher[ModuleNum],
                                io_results[33], avgCount);
                        }
                    }
                }

                // Runs after every instrument's fetch, whichever flags were set, turning the
                // source list sequencer off on that instrument's platform object.
                myPlatInst.SetSourceListSequencer(false);
                pow_mod_index++;
            }
        }

        /// <summary>
        /// Builds "status,mask,a,b" for the first active module, then appends ",a,b" for each
        /// further module in ActiveModules order. Both arrays are indexed by ModuleIndex. Status is
        /// 0 when every active module's BurstGood is true and -1 when any is false. For example,
        /// modules 0 and 2, both good, give "0,M,v1[0],v2[0],v1[2],v2[2]", where M is ActiveMask.
        /// At least one active module is needed, because ActiveModules[0] is read.
        /// </summary>
        string ZigbeeActivePortResultTxAnalysis(int dut_index, double[] values1, double[] values2)
        {
            // Stays 0 unless a burst check below fails; the loop stops at the first failure
            // because one bad module is enough for -1.
            int status_ok = 0;
            int numModules = m_zigbeeSensePorts[dut_index].ActiveModules.Count;

            for (int i1 = 0; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                if (m_zigbeeTxAnalysisResults.BurstGood[ModuleNum] == false)
                {
                    status_ok = -1;
                    break;
                }
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("{0},{1},{2},{3}", status_ok, m_zigbeeSensePorts[dut_index].ActiveMask, values1[m_zigbeeSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex], values2[m_zigbeeSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            for (int i1 = 1; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                sb.AppendFormat(",{0},{1}", values1[ModuleNum], values2[ModuleNum]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// One-value form of the reply: "status,mask,v" for the first module and ",v" for each
        /// further module, with the same BurstGood status rule.
        /// </summary>
        string ZigbeeActivePortResultTxAnalysis(int dut_index, double[] values)
        {
            int status_ok = 0;
            int numModules = m_zigbeeSensePorts[dut_index].ActiveModules.Count;

            for (int i1 = 0; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                if (m_zigbeeTxAnalysisResults.BurstGood[ModuleNum] == false)
                {
                    status_ok = -1;
                    break;
                }
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("{0},{1},{2}", status_ok, m_zigbeeSensePorts[dut_index].ActiveMask, values[m_zigbeeSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            for (int i1 = 1; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                sb.AppendFormat(",{0}", values[ModuleNum]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Three-value form: "status,mask,a,b,c" for the first module, then ",a,b,c" per further
        /// module.
        /// </summary>
        string ZigbeeActivePortResultTxAnalysis(int dut_index, double[] values1, double[] values2, double[] values3)
        {
            int status_ok = 0;
            int numModules = m_zigbeeSensePorts[dut_index].ActiveModules.Count;

            for (int i1 = 0; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                if (m_zigbeeTxAnalysisResults.BurstGood[ModuleNum] == false)
                {
                    status_ok = -1;
                    break;
                }
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("{0},{1},{2},{3},{4}", status_ok, m_zigbeeSensePorts[dut_index].ActiveMask, values1[m_zigbeeSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex], 
                values2[m_zigbeeSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex], values3[m_zigbeeSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            for (int i1 = 1; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                sb.AppendFormat(",{0},{1},{2}", values1[ModuleNum], values2[ModuleNum], values3[ModuleNum]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Jagged form: each module's whole row is joined with commas. For example, row {1,2} for
        /// the first module and {3} for the second give "0,M,1,2,3" when both bursts are good. Rows
        /// may differ in length.
        /// </summary>
        string ZigbeeActivePortResultTxAnalysis(int dut_index, double[][] values)
        {
            int status_ok = 0;
            int numModules = m_zigbeeSensePorts[dut_index].ActiveModules.Count;

            for (int i1 = 0; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                if (m_zigbeeTxAnalysisResults.BurstGood[ModuleNum] == false)
                {
                    status_ok = -1;
                    break;
                }
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // string.Join turns each double into text with its ToString, so the decimal format
            // follows the current culture.
            string parms = string.Join(",", values[m_zigbeeSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            sb.AppendFormat("{0},{1},{2}", status_ok, m_zigbeeSensePorts[dut_index].ActiveMask, parms);
            for (int i1 = 1; i1 < numModules; i1++)
            {
                int ModuleNum = (int)(m_zigbeeSensePorts[dut_index].ActiveModules[i1].Inst.ModuleIndex);
                parms = string.Join(",", values[ModuleNum]);
                sb.AppendFormat(",{0}", parms);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Checks an ARB load request. Without file names, the mask must be a subset of, or equal
        /// to, the active source mask. With file names, IsMaskAndValuesOk also checks the count
        /// against the mask. The enum is then trimmed (the caller sees the trimmed text through
        /// ref) and parsed. std and rate are written back, and the parsed payload is dropped. A bad
        /// enum pushes an invalid-character-data error and returns false.
        /// </summary>
        bool ZigbeeSourceArbLoadParmsOk(int dut_index, int dut_port_mask, ref string enum_wfm_parameter,
            string[] wfm_filenames, ref string std, ref int rate, string scpi_cmd)
        {
            if (wfm_filenames == null)
            {
                if (!IsMaskSubsetOrEqual(m_zigbeeSourcePorts[dut_index].ActiveMask, dut_port_mask, "QCOM:ZIGBee:SOURce:ARB:LOAD[:PMASk]"))
                {
                    return false;
                }
            }
            else if (!IsMaskAndValuesOk(m_zigbeeSourcePorts[dut_index].ActiveMask, dut_port_mask, wfm_filenames.Length, "QCOM:ZIGBee:SOURce:ARB:LOAD[:PMASk]"))
            {
                return false;
            }

            enum_wfm_parameter = enum_wfm_parameter.Trim();
            string payload = "";
            if (!ZigbeeEnumNameToStd(enum_wfm_parameter, ref std, ref payload, ref rate))
            {
                m_zigbeeScpiErrors.PushErrorInvalidCharData("QCOM:ZIGBee:SOURce:ARB:LOAD[:PMASk] " + enum_wfm_parameter + " - invalid enum");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the waveform select command, then blocks on *OPC? until the instrument answers,
        /// so the load has finished before the caller continues. The reply is not checked, and the
        /// method returns true whenever it returns.
        /// </summary>
        private bool ZigbeeLoadArbWaveform(InstIo inst, string waveform_name, string qcom_scpi)
        {
            string cmd = string.Format("SOUR:RAD:ARB:WAV {0}\n", waveform_name);
            inst.Write(cmd);

            inst.Query("*OPC?");

            return true;

        }

        /// <summary>
        /// Parses underscore-separated names whose first token must be exactly ZIGBEE (the
        /// comparison is case-sensitive). For example, "ZIGBEE_OQPSK_X_20" gives std OQPSK, payload
        /// X and packets_lenght 20, and "ZIGBEE_NULL" gives NULL, "null" and 0. Any other first or
        /// second token returns false with the refs unchanged. The OQPSK form needs four tokens,
        /// and Convert.ToInt32 throws if the fourth is not a number.
        /// </summary>
        private bool ZigbeeEnumNameToStd(string enum_parm, ref string std, ref string payload, ref int packets_lenght)
        {
            string[] tokens = enum_parm.Split('_');
            string token = tokens[0];
            if (token != "ZIGBEE")
            {
                return false;
            }

            token = tokens[1];
            switch (token)
            {
                case "OQPSK":

                    std = "OQPSK";
                    payload = tokens[2];
                    packets_lenght = Convert.ToInt32(tokens[3]);

                    break;
                case "NULL":

                    std = "NULL";
                    payload = "null";
                    packets_lenght = 0;
                    break;
                default:
                    return false;
            }
            return true;
        }
        #endregion Zigbee Methods

        #region Misc

        [Intercept("QCOM:ZIGBee:SYSTem:PRESet")]
        public void ZigbeeSystemPreset()
        {
            SystemPreset();
        }

        /// <summary>
        /// Returns 1 for done and 0 for pending, checking in this order: a mode switch in progress;
        /// an alignment on the EXM model; no trigger armed by the last command; an armed source
        /// list; otherwise sense status on all configured instruments. Each status reply goes
        /// through int.Parse, which throws if the reply is not an integer.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SYSTem:OPC?")]
        public int ZigbeeOpc()
        {
            if (bModeSwitchInProgress)
            {
                return 0;
            }

            // Only this model's alignment is polled here. For other models bAlignmentInProgress
            // does not change the result, and control falls through to the checks below.
            if (bAlignmentInProgress && m_model == InstrumentModel.EXM)
            {
                bool bDone = true;

                string[] cmdResults = m_exmInsts.QueryConfigured("STAT:OPER:COND?");
                foreach (string cmdResult in cmdResults)
                {
                    int iResult = int.Parse(cmdResult);
                    // Any instrument with bit 0 set makes the result pending. For example, a reply
                    // of "1" returns 0, while "0" from every instrument clears the flag and
                    // returns 1.
                    if ((iResult & (1 << 0)) > 0)
                    {
                        bDone = false;
                        break;
                    }
                }

                if (bDone)
                {
                    bAlignmentInProgress = false;
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            // This pause comes before the armed check, so it delays every OPC that gets past the
            // alignment check.
            if (SEQ_STUDIO_DEBUG == 1)
            {
                System.Threading.Thread.Sleep(5000); // Give us time to observe the instrument.
            }

            if (bTrigArmedOnLastCommand == false)
            {
                return 1;
            }

            // Only the active instruments of m_zigbeeSourcePorts[1] are polled. Bit 9 set on any
            // of them means pending. When all are clear, the armed flag is cleared so later OPC
            // queries return 1 at once.
            if (bIsSourceListArmed)
            {
                bool bDone = true;

                foreach (InstIo inst in m_zigbeeSourcePorts[1].ActiveInsts)
                {
                    string response = inst.Query("STAT:OPER:COND?");
                    int iResult = int.Parse(response);
                    if ((iResult & (1 << 9)) > 0)
                    {
                        bDone = false;
                        break;
                    }
                }

                if (bDone)
                {
                    bTrigArmedOnLastCommand = false;
                    return 1;
                }
                else
                {
                    return 0;
                }

            }
            else
            {
                // The polarity is the reverse of the branches above: bit 5 must be set on every
                // configured instrument. For example, a reply of 32 counts as done and 0 as
                // pending. The armed flag is not cleared here, so each later OPC polls again.
                bool bDone = true;

                string[] cmdResults = m_exmInsts.QueryConfigured("STAT:OPER:COND?");
                foreach (string cmdResult in cmdResults)
                {
                    int iResult = int.Parse(cmdResult);
                    if ((iResult & (1 << 5)) == 0)
                    {
                        bDone = false;
                        break;
                    }
                }

                if (!bDone)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Returns the fixed no-error reply with code 0 and clears the armed flag.
        /// </summary>
        [Intercept("QCOM:ZIGBee:ERRor[:NEXT]?")]
        public string ZigbeeERRor()
        {
            bTrigArmedOnLastCommand = false;
            string mess = "0,\"No Error\"";
            return mess;
        }

        /// <summary>
        /// On the EXM model this writes CAL:NPEN and relies on ZigbeeOpc polling status. On other
        /// models it writes CAL:ALL and starts a new 40 s timer whose Elapsed handler is
        /// AlignmentTimer_Elapsed. bAlignmentInProgress is set in both cases.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SYSTem:CALibration:ALL")]
        public void ZigbeeSystemCalibrateAll()
        {
            bTrigArmedOnLastCommand = false;
            if (m_model == InstrumentModel.EXM)
            {
                m_exmInsts.WriteConfigured("CAL:NPEN");
            }
            else
            {
                m_exmInsts.WriteConfigured("CAL:ALL");
                AlignmentTimer = new System.Timers.Timer();
                AlignmentTimer.Elapsed += new ElapsedEventHandler(AlignmentTimer_Elapsed);
                AlignmentTimer.Interval = (40000); // 40 sec alignment time.
                AlignmentTimer.Enabled = true; // Enable it
            }
            bAlignmentInProgress = true;
        }

        /// <summary>
        /// Only DBM, in any case, is accepted. Any other text leaves the setting unchanged and
        /// pushes no error. The relative-unit setter below works the same way with DBC.
        /// </summary>
        [Intercept("QCOM:ZIGBee:UNIT:POWer:ABSolute")]
        public void ZigbeeUnitPowerAbsolute(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "DBM")
            {
                zigbee_absolutePowerUnits = "DBM";
            }
        }

        [Intercept("QCOM:ZIGBee:UNIT:POWer:ABSolute?")]
        public string ZigbeeUnitPowerAbsolute()
        {
            bTrigArmedOnLastCommand = false;
            return zigbee_absolutePowerUnits;
        }

        [Intercept("QCOM:ZIGBee:UNIT:POWer:RELative")]
        public void ZigbeeUnitPowerRelative(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "DBC")
            {
                zigbee_relativePowerUnits = "DBC";
            }
        }

        [Intercept("QCOM:ZIGBee:UNIT:POWer:RELative?")]
        public string ZigbeeUnitPowerRelative()
        {
            bTrigArmedOnLastCommand = false;
            return zigbee_relativePowerUnits;
        }

        /// <summary>
        /// MS sets a multiplier of 0.001 and US sets 1e-6; other text leaves both fields unchanged.
        /// The multiplier later scales dwell times, so 2 with MS is stored as 0.002.
        /// </summary>
        [Intercept("QCOM:ZIGBee:UNIT:TIME")]
        public void ZigbeeUnitTime(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "MS")
            {
                zigbee_timeUnits = "MS";
                zigbee_timeUnitsMultiplier = 0.001;
            }
            else if (units.ToUpper() == "US")
            {
                zigbee_timeUnits = "US";
                zigbee_timeUnitsMultiplier = 0.000001;
            }
        }

        [Intercept("QCOM:ZIGBee:UNIT:TIME?")]
        public string ZigbeeUnitTime()
        {
            bTrigArmedOnLastCommand = false;
            return zigbee_timeUnits;
        }

        /// <summary>
        /// HZ sets a multiplier of 1 and MHZ sets 1e6; other text leaves both unchanged. For
        /// example, 2405 sent after MHZ is stored by ZigbeeSenseFrequencyCenter as 2.405e9.
        /// </summary>
        [Intercept("QCOM:ZIGBee:UNIT:FREQuency")]
        public void ZigbeeUnitFrequency(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "HZ")
            {
                zigbee_freqUnits = "HZ";
                zigbee_freqUnitsMultiplier = 1.0;
            }
            else if (units.ToUpper() == "MHZ")
            {
                zigbee_freqUnits = "MHZ";
                zigbee_freqUnitsMultiplier = 1000000.0;
            }
        }

        [Intercept("QCOM:ZIGBee:UNIT:FREQuency?")]
        public string ZigbeeUnitFrequency()
        {
            bTrigArmedOnLastCommand = false;
            return zigbee_freqUnits;
        }

        #endregion

        #region BT Methods

        /// <summary>
        /// Creates an empty table under the name. AddZigbeeCorrection fills it later by the same
        /// name, and the SENSe and SOURce correction commands read it.
        /// </summary>
        [Intercept("QCOM:ZIGBee:MMEMory:STORe:CORRection")]
        public void StoreZigbeeCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;
            zigbeePathLossTables.Add(new PathLossTable() { Name = name });
        }

        /// <summary>
        /// The list alternates frequency and loss, so {2405e6, 1.2, 2410e6, 1.3} is two pairs. An
        /// odd count throws before anything changes. A valid list replaces the table's old contents
        /// instead of appending to them.
        /// </summary>
        [Intercept("QCOM:ZIGBee:MMEMory:ADD:CORRection")]
        public void AddZigbeeCorrection(string name, double[] offsetAndLosslist)
        {
            bTrigArmedOnLastCommand = false;
            if ((offsetAndLosslist.Length % 2) != 0)
            {
                throw new ArgumentException("Number of offsets does not match number of frequencies.");
            }

            zigbeePathLossTables[name].OffsetAndLossList.Clear();
            zigbeePathLossTables[name].OffsetAndLossList.AddRange(offsetAndLosslist);

            return;
        }

        [Intercept("QCOM:ZIGBee:MMEMory:DIRectory:CORRection?")]
        public string ZigbeeDirCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;
            if (zigbeePathLossTables.Exists(name))
            {
                return "YES";
            }
            else
            {
                return "NO";
            }

        }

        [Intercept("QCOM:ZIGBee:MMEMory:DELete:CORRection")]
        public void DeleteZigbeeCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;
            zigbeePathLossTables.Delete(name);
        }

        /// <summary>
        /// parms are triples of table name, index into m_zigbeeSensePorts and DUT port mask. For
        /// each triple whose table exists and whose port resolves to an RFIO number above 0, the
        /// table's pairs are copied into the single ZbSensePathLossTable keyed by frequency. The
        /// port only gates the copy. Later triples therefore replace earlier ones at the same
        /// frequency: with {"A","1","1","B","1","2"}, B's loss wins wherever A and B share a
        /// frequency.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SENSe:CORRection[:LOSS]")]
        public void ZigbeeSensePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if ((parms.Length % 3) != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            // put operands into arrays call names, pmask_index, dut_port_mask separately
            string[] callnames = new string[parms.Length / 3];
            // One slot per triple. A parse failure stops filling, and because the exception is
            // swallowed, later slots stay null or zero.
            int[] pmask_index = new int[parms.Length / 3]; // NOTE: for some reason, this is port-index, not port-mask index.
            int[] dut_port_mask = new int[parms.Length / 3];
            int[] rfioport = new int[parms.Length / 3];

            try
            {
                int index = 0;
                for (int i = 0; i < (parms.Length / 3); i++)
                {
                    callnames[i] = parms[index];
                    pmask_index[i] = Int32.Parse(parms[index + 1]);
                    dut_port_mask[i] = Int32.Parse(parms[index + 2]);
                    index = index + 3;
                }
            }
            catch
            {
            }

            // Slots left unfilled after a parse failure keep 0 for both index and mask and are
            // still resolved here. The null name check below skips them.
            for (int i = 0; i < dut_port_mask.Length; i++)
            {
                rfioport[i] = m_zigbeeSensePorts[pmask_index[i]].DutPortToRfioNum(dut_port_mask[i]);
            }

            int indextemp = 0;
            foreach (string callname in callnames)
            {
                if (callname != null && zigbeePathLossTables.Exists(callname) && rfioport[indextemp] > 0)
                {
                    if (zigbeePathLossTables[callname].OffsetAndLossList.Count >= 2)
                    {
                        //write PathLossTables into mapping structures
                        for (int i = 0; i < zigbeePathLossTables[callname].OffsetAndLossList.Count; i += 2)
                        {
                            // Deleting first lets Add replace an existing entry at the same
                            // frequency.
                            if (ZbSensePathLossTable.Exists(zigbeePathLossTables[callname].OffsetAndLossList[i]))
                            {
                                ZbSensePathLossTable.Delete(zigbeePathLossTables[callname].OffsetAndLossList[i]);
                            }
                            ZbSensePathLossTable.Add(zigbeePathLossTables[callname].OffsetAndLossList[i],
                                                                    zigbeePathLossTables[callname].OffsetAndLossList[i + 1]);
                        }
                    }
                }
                indextemp++;
            }
        }

        /// <summary>
        /// Source counterpart of ZigbeeSensePathLossCorrection. It uses the same triples, port gate
        /// and replace-by-frequency rule, but writes into ZbSourcePathLossTable and adds
        /// m_sourceBtLosses to each loss; for example, a loss of 1.2 with m_sourceBtLosses 0.5 is
        /// stored as 1.7.
        /// </summary>
        [Intercept("QCOM:ZIGBee:SOURce:CORRection[:LOSS]")]
        public void ZigbeeSourcePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if ((parms.Length % 3) != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            // put operands into arrays call names, pmask_index, dut_port_mask separately
            int arrange = parms.Length / 3;
            string[] callnames = new string[arrange];
            int[] pmask_index = new int[arrange]; // NOTE: for some reason, this is port-index, not port-mask index.
            int[] dut_port_mask = new int[arrange];
            int[] rfioport = new int[arrange];
            try
            {
                int index = 0;
                for (int i = 0; i < parms.Length; i++)
                {
                    callnames[i] = parms[index];
                    pmask_index[i] = Int32.Parse(parms[index + 1]);
                    dut_port_mask[i] = Int32.Parse(parms[index + 2]);
                    index = index + 3;
                }
            }
            catch
            {
            }

            for (int i = 0; i < dut_port_mask.Length; i++)
            {
                rfioport[i] = m_zigbeeSourcePorts[(pmask_index[i])].DutPortToRfioNum(dut_port_mask[i]);
            }

            int index_val = 0;
            foreach (string callname in callnames)
            {
                if (zigbeePathLossTables.Exists(callname) && rfioport[index_val] > 0)
                {
                    if (zigbeePathLossTables[callname].OffsetAndLossList.Count >= 2)
                    {
                        for (int i = 0; i < zigbeePathLossTables[callname].OffsetAndLossList.Count; i += 2)
                        {
                            if (ZbSourcePathLossTable.Exists(zigbeePathLossTables[callname].OffsetAndLossList[i]))
                            {
                                ZbSourcePathLossTable.Delete(zigbeePathLossTables[callname].OffsetAndLossList[i]);
                            }
                            ZbSourcePathLossTable.Add(zigbeePathLossTables[callname].OffsetAndLossList[i],
                                                                    zigbeePathLossTables[callname].OffsetAndLossList[i + 1] + m_sourceBtLosses);
                        }
                    }
                }
                index_val++;
            }
        }

        /// <summary>
        /// "true" in any case, or "1", sets the flag; any other text clears it. This handler leaves
        /// bTrigArmedOnLastCommand unchanged.
        /// </summary>
        [Intercept("QCOM:ZIGBee:MMEMory:CORRection:IGNore")]
        public void SkipZigbeePortCorrAssignment(string val)
        {
            if (val.ToLower() == "true" || val == "1")
            {
                bSkipPortCorrAssignment = true;
            }
            else
            {//"false" or "0"
                bSkipPortCorrAssignment = false;
            }
        }

        #region Zigbee source/sense
        // QCOM:ZIGBee:SENSe:ROUTe:PMASk
        [Intercept("QCOM:ZIGBee:SENSe:ROUTe:PMASk")]
        public void ZigbeeSenseRouteDefinePort(string fullText, int pmasIndex, int dut_port_mask, string[] inst_paths)
        {
            // Routing reuses the WLAN helper, passing the Zigbee sense port object chosen by
            // pmasIndex and false for its flag argument.
            WlanRouteDefinePort(dut_port_mask, inst_paths, false, m_zigbeeSensePorts[pmasIndex], "QCOM:ZIGBee:SENSe:ROUTe[:DEFINE][:PMASk]");
        }

        [Intercept("QCOM:ZIGBee:SENSe:PMASk")]
        public void ZigbeeSensePort(string fullText, int pmasIndex, int dut_port_mask)
        {
            // The active mask set here is the one IsMaskAndValuesOk checks in the dwell, frequency
            // and reference-level handlers, and it decides which instruments ZigbeeFetchSeqan
            // visits.
            WlanSetActivePortMask(dut_port_mask, m_zigbeeSensePorts[pmasIndex], "QCOM:ZIGBee:SENSe:PMASk");
        }

        [Intercept("QCOM:ZIGBee:SENSe:RESet:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:RESet[:PMASk]")]
        public void ZigbeeSenseReset(int dut_port_mask)
        {
            // Accepts the command and changes nothing, not even the armed flag.
            ;
        }

        [Intercept("QCOM:ZIGBee:SENSe:DWELl[:PORT]")]
        [Intercept("QCOM:ZIGBee:SENSe:DWELl:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:DWELl[:PMASk]")]
        public void ZigbeeSenseDwell(string fullText, int pmasIndex, int dut_port_mask, double[] capture_times)
        {
            // Times are taken in MaskInsts order and scaled by zigbee_timeUnitsMultiplier; for
            // example, 5 after UNIT:TIME MS is stored as 0.005. If IsMaskAndValuesOk rejects the
            // mask or the count, no instrument changes.
            bTrigArmedOnLastCommand = false;
            int parms_index = 0;
            if (IsMaskAndValuesOk(m_zigbeeSensePorts[pmasIndex].ActiveMask, dut_port_mask, capture_times.Length, 
                "QCOM:ZIGBee:SENSe:DWELl[:PMASk]"))
            {
                foreach (InstIo scope in m_zigbeeSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    scope.SenseSettings.DwellTime = ((double)zigbee_timeUnitsMultiplier * capture_times[parms_index++]);
                }
            }
        }

        #endregion

        #region Zigbee configuration
        [Intercept("QCOM:ZIGBee:SENSe:CONFigure:MODulation[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SENSe:CONFigure:MODulation:PMASk")]
        public void ZigbeeSenseConfigureModulation(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            // Walks the mask from its lowest bit and gives each set bit the next value in parms.
            // Values are stored by their position in parms, not by port number: mask 5 with
            // {"1","0"} fills slots 0 and 1. A value Str2Bool rejects pushes an out-of-range
            // error, and the walk goes on. parms needs one entry per set bit.
            bTrigArmedOnLastCommand = false;
            int parm_index = 0;
            int p1 = dut_port_mask;
            while (p1 > 0)
            {
                if ((p1 & 1) > 0)
                {
                    if (!Str2Bool(parms[parm_index], ref m_zigbeeConfModulation[parm_index]))
                    {
                        m_zigbeeScpiErrors.PushErrorDataOutOfRange("QCOM:ZIGBee:SENSe:CONFigure:MODulation " + parms[parm_index]);
                    }
                    ++parm_index;
                }
                p1 >>= 1;
            }
        }

        [Intercept("QCOM:ZIGBee:SENSe:CONFigure:POWer:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:CONFigure:POWer[:PMASk]")]
        public void ZigbeeSenseConfigurePower(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            // Same walk and slot rule as ZigbeeSenseConfigureModulation, filling
            // m_zigbeeConfigPower; mask 6 with {"0","1"} fills slots 0 and 1.
            bTrigArmedOnLastCommand = false;
            int portNum = 1;
            int parm_index = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    if (!Str2Bool(parms[parm_index], ref m_zigbeeConfigPower[parm_index]))
                    {
                        m_zigbeeScpiErrors.PushErrorDataOutOfRange("QCOM:ZIGBee:SENSe:CONFigure:POWer: " + parms[parm_index]);
                    }
                    ++parm_index;
                }
                dut_port_mask >>= 1;
                portNum++;
            }
        }

        [Intercept("QCOM:ZIGBee:SENSe:CONFigure:SMASk:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:CONFigure:SMASk[:PMASk]")]
        public void ZigbeeSenseConfigureSpectrum(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            // Same walk and slot rule again, filling m_zigbeeConfigSmask.
            bTrigArmedOnLastCommand = false;
            int portNum = 1;
            int parm_index = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    if (!Str2Bool(parms[parm_index], ref m_zigbeeConfigSmask[parm_index]))
                    {
                        m_zigbeeScpiErrors.PushErrorDataOutOfRange("QCOM:ZIGBee:SENSe:CONFigure:SMASk: " + parms[parm_index]);
                    }
                    ++parm_index;
                }

                dut_port_mask >>= 1;
                portNum++;
            }
        }
        #endregion
        #region Zigbee measurement setup
        #region Msetup (Standard)
        // ZigBee Msm Setup
        [Intercept("QCOM:ZIGBee:SENSe:PARameters")]
        [Intercept("QCOM:ZIGBee:SENSe:PARameters[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SENSe:PARameters:PMASk")]
        public void ZigbeeSenseParameters(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            // Copies up to 32 values into a fixed buffer and strips single quotes, so
            // "'ZIGBEE_NULL'" becomes ZIGBEE_NULL. For each set mask bit it parses the next value
            // into the shared std, payload and rate fields. Every value that parses overwrites
            // those same fields, so the last valid port's settings remain.
            bTrigArmedOnLastCommand = false;
            // A parms list longer than 32 ends the copy when the index runs past the buffer,
            // because the exception is swallowed. A mask with more set bits than values reaches a
            // null slot, and the Trim below then throws.
            string[] parms_s = new string[32];

            try
            {
                for (int j = 0; j < parms.Length; j++)
                {
                    parms_s[j] = parms[j];
                }
            }
            catch
            {
            }

            for (int r = 0; r < parms_s.Length; r++)
            {
                if (parms_s[r] != null)
                {
                    parms_s[r] = parms_s[r].Replace("'", "");
                }
            }

            int parms_index = 0;

            int p1 = dut_port_mask;
            int portNum = 1;
            while (p1 > 0)
            {
                if ((p1 & 1) > 0)
                {
                    string str = parms_s[parms_index].Trim();
                    // The + 1 shifts DutPortToModuleNum's result before it goes to
                    // m_exmInsts.Write; for example, 0 becomes 1. portNum counts bit positions
                    // from 1.
                    int moduleNum = m_zigbeeSensePorts[pmasIndex].DutPortToModuleNum(portNum) + 1;
                    if (ZigbeeEnumNameToStd(str, ref m_zigbeeSenseStd, ref m_zigbeeSensePayloadType, ref m_zigbeeSenseRate))
                    {
                        m_zigbeeSenseParameters = str;
                        List<InstIo> insts = m_zigbeeSensePorts[pmasIndex].ActiveInsts;
                        InstIo inst = insts[0];

                        // The mode is switched before the demodulation configure and preset
                        // writes, which go only to the module for this port.
                        ZigbeeSetMode(pmasIndex, "VSA");
                        m_exmInsts.Write(moduleNum, "CONF:DDEMod");
                        m_exmInsts.Write(moduleNum, "DDEM:STAN:PRES ZIGBEE2450");
                    }
                    else
                    {
                        m_zigbeeScpiErrors.PushErrorInvalidCharData("QCOM:ZIGBee:SENSe:PARameters " + str);
                    }
                    parms_index++;
                }
                p1 >>= 1;
                portNum++;
            }
        }
        #endregion
        #region Measurement
        // QCOM:ZIGBee:SENSe:FREQuency[:CENTer][:PMASk]
        [Intercept("QCOM:ZIGBee:SENSe:FREQuency[:CENTer]:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:FREQuency[:CENTer][:PMASk]")]
        public void ZigbeeSenseFrequencyCenter(string fullText, int pmasIndex, int dut_port_mask, double[] frequencies)
        {
            // Each masked instrument gets its frequency scaled to Hz in MaskInsts order.
            // m_senseCenterFreq then gets the unscaled values by position from 0, not by port
            // number: 2405 after MHZ stores 2.405e9 in SenseSettings but 2405 in
            // m_senseCenterFreq[0]. If validation fails, nothing changes.
            bTrigArmedOnLastCommand = false;
            if (IsMaskAndValuesOk(m_zigbeeSensePorts[pmasIndex].ActiveMask, dut_port_mask, frequencies.Length, 
                "QCOM:ZIGBee:SENSe:FREQuency[:CENTer][:PMASk]"))
            {
                int parms_index = 0;
                foreach (InstIo scope in m_zigbeeSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    // The frequency is scaled to Hz with zigbee_freqUnitsMultiplier. The fetch uses
                    // this stored value as the path-loss key.
                    scope.SenseSettings.Frequency = (zigbee_freqUnitsMultiplier * frequencies[parms_index++]);
                }

                parms_index = 0;
                foreach (int portNum in m_zigbeeSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    m_senseCenterFreq[parms_index] = frequencies[parms_index];
                    parms_index++;
                }
            }
        }
        #endregion
        #region Range
        // QCOM:ZIGBee:SENSe:POWer:REFerence[:PMASk]
        [Intercept("QCOM:ZIGBee:SENSe:POWer:REFerence:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:POWer:REFerence[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SENSe:POWer:REFerence[:LEVel]:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:POWer:REFerence:LEVel[:PMASk]")]
        [Intercept("QCOM:ZIGBee:SENSe:POWer:REFerence:LEVel:PMASk")]
        [Intercept("QCOM:ZIGBee:SENSe:POWer:REFerence[:LEVel][:PMASk]")]
        public void ZigbeeSenseReferenceLevel(string fullText, int pmasIndex, int dut_port_mask, double[] levels)
        {
            // Levels are stored as given, with no unit multiplier, one per masked instrument in
            // MaskInsts order. If IsMaskAndValuesOk fails, no instrument changes.
            bTrigArmedOnLastCommand = false;
            int parms_index = 0;
            if (IsMaskAndValuesOk(m_zigbeeSensePorts[pmasIndex].ActiveMask, dut_port_mask, levels.Length, 
                "QCOM:ZIGBee:SENSe:POWer:REFerence[:PMASk]"))
            {
                foreach (InstIo scope in m_zigbeeSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    scope.SenseSettings.ReferenceLevel = levels[parms_index++];
                }
            }
        }

        #endregion
        #endregion
        #endregion //Zigbee methods
    }
}

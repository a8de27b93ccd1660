/*
 * Handles the Bluetooth QCOM SCPI commands that the interceptor framework routes to this partial
 * class, and turns them into instrument writes, per-port sense settings and shared state. Most
 * handlers first clear bTrigArmedOnLastCommand, and BtOpc reads that flag to decide whether it
 * must poll instrument status. The UNIT commands set bt_freqUnitsMultiplier and
 * bt_timeUnitsMultiplier, which the frequency and dwell handlers later apply. Path-loss tables
 * follow a fixed order: MMEMory STORe creates a named table, ADD fills it, and the SENSe or SOURce
 * CORRection commands copy its pairs into the active loss tables. The TxAnalysis helpers build the
 * comma-separated result strings for the active modules of one sense port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Agilent.Interceptor.Framework;
using System.Threading;
using System.Runtime.CompilerServices;
using System.IO;
using System.Web.Script.Serialization;
using System.Timers;

namespace RenteNix
{
    public partial class RaldaVio : Agilent.Interceptor.Framework.InterceptorBehavior
    {
        #region FormatTxAnalysis

        /// <summary>
        /// Builds "status,mask,v1,v2[,v1,v2...]" for the active modules of sense port dut_index.
        /// Status is 0 only when BurstGood is true for every active module, otherwise -1. Both
        /// arrays are indexed by each module's ModuleIndex, not by its position in ActiveModules,
        /// so they must cover the largest module index. For example, active modules with indices 0
        /// and 2 give "0,M,values1[0],values2[0],values1[2],values2[2]". ActiveModules must not be
        /// empty, because entry 0 is read without a check.
        /// </summary>
        private string ActivePortResultTxAnalysis(int dut_index, double[] values1, double[] values2)
        {
            int return_value = 0;
            int active_modules = m_btSensePorts[dut_index].ActiveModules.Count;
            for (int i = 0; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                // The first failing module is enough to set -1, so the scan stops there.
                if (m_btTxAnalysisResults.BurstGood[module_index] == false)
                {
                    return_value = -1;
                    break;
                }
            }
            // The first module is written together with the header, so the loop below can prefix
            // every later entry with a comma and the string never starts or ends with a separator.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0},{1},{2},{3}",
                return_value,
                m_btSensePorts[dut_index].ActiveMask,
                values1[m_btSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex],
                values2[m_btSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);


            for (int i = 1; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                sb.AppendFormat(",{0},{1}",
                    values1[module_index],
                    values2[module_index]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Single-value form: same status rule and ModuleIndex lookup, one value per active module,
        /// e.g. "-1,M,values[1],values[3]" when either module 1 or module 3 has a bad burst.
        /// </summary>
        private string ActivePortResultTxAnalysis(int dut_index, double[] values)
        {
            int return_value = 0;
            int active_modules = m_btSensePorts[dut_index].ActiveModules.Count;
            for (int i = 0; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_btTxAnalysisResults.BurstGood[module_index] == false)
                {
                    return_value = -1;
                    break;
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0},{1},{2}",
                return_value,
                m_btSensePorts[dut_index].ActiveMask,
                values[m_btSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            for (int i = 1; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                sb.AppendFormat(",{0}", values[module_index]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Three-value form: each active module contributes a triple taken at its ModuleIndex, in
        /// the order values1, values2, values3.
        /// </summary>
        private string ActivePortResultTxAnalysis(int dut_index, double[] values1, double[] values2, double[] values3)
        {
            int return_value = 0;
            int active_modules = m_btSensePorts[dut_index].ActiveModules.Count;
            for (int i = 0; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_btTxAnalysisResults.BurstGood[module_index] == false)
                {
                    return_value = -1;
                    break;
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0},{1},{2},{3},{4}",
                return_value,
                m_btSensePorts[dut_index].ActiveMask,
                values1[m_btSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex],
                values2[m_btSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex],
                values3[m_btSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            for (int i = 1; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                sb.AppendFormat(",{0},{1},{2}",
                    values1[module_index],
                    values2[module_index],
                    values3[module_index]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Jagged form: each module's whole row is joined with commas, so modules may contribute
        /// different numbers of values. For example, values[1] = {1.5, 2.5} adds "1.5,2.5" for
        /// module 1. A null row is joined as an empty string.
        /// </summary>
        private string ActivePortResultTxAnalysis(int dut_index, double[][] values)
        {
            int return_value = 0;
            int active_modules = m_btSensePorts[dut_index].ActiveModules.Count;
            for (int i = 0; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_btTxAnalysisResults.BurstGood[module_index] == false)
                {
                    return_value = -1;
                    break;
                }
            }
            StringBuilder sb = new StringBuilder();
            String s = string.Join(",", values[m_btSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            sb.AppendFormat("{0},{1},{2}",
                return_value,
                m_btSensePorts[dut_index].ActiveMask,
                s);
            for (int i = 1; i < active_modules; ++i)
            {
                int module_index = m_btSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                s = string.Join(",", values[module_index]);
                sb.AppendFormat(",{0}", s);
            }
            return sb.ToString();
        }
        #endregion
        #region btParmsOk
        /// <summary>
        /// Validates an ARB load request for source port dut_index and parses its waveform enum.
        /// With no filenames, only the mask is checked against the active mask. With filenames,
        /// their count must also match the mask. The enum is trimmed and written back through the
        /// ref parameter, so the caller sees the trimmed text, and it is then parsed into std and
        /// rate. An unknown enum pushes an invalid-character-data error and returns false.
        /// </summary>
        private bool BtSourceArbLoadParmsOk(int dut_index, int dut_port_mask, ref string enum_wfm_parameter, string[] wfm_filenames, ref string std, ref int rate, string scpi_cmd)
        {
            if (wfm_filenames == null)
            {
                if (!IsMaskSubsetOrEqual(m_btSourcePorts[dut_index].ActiveMask, dut_port_mask,
                                                "QCOM:BT:SOURce:ARB:LOAD[:PMASk]"))
                {
                    return false;
                }
            }
            else
            {
                if (!IsMaskAndValuesOk(m_btSourcePorts[dut_index].ActiveMask, dut_port_mask, wfm_filenames.Length, "QCOM:BT:SOURce:ARB:LOAD[:PMASk]"))
                {
                    return false;
                }
            }

            enum_wfm_parameter = enum_wfm_parameter.Trim();
            if (!BtEnumNameToStd(enum_wfm_parameter, ref std, ref rate))
            {
                m_btScpiErrors.PushErrorInvalidCharData("QCOM:BT:SOURce:ARB:LOAD[:PMASk] " + enum_wfm_parameter + " - invalid enum");
                return false;
            }

            return true;
        }
        #endregion
        #region BtArbWaveformFunctions
        /// <summary>
        /// Selects the waveform on the instrument, then blocks on *OPC? so the load has finished
        /// before the caller goes on. The method returns true whatever the instrument replies.
        /// </summary>
        private bool BtLoadArbWaveform(InstIo inst, string waveform_name, string qcom_scpi)
        {
            inst.Write(string.Format("SOUR:RAD:ARB:WAV {0}\n", waveform_name));
            inst.Query("*OPC?");
            return true;
        }

        /// <summary>
        /// Splits an enum such as "BT_LE2M_A_2" on underscores. The first token must be "BT" and
        /// the second selects the standard. The fourth token gives the rate, so that example yields
        /// std "LE2M" and rate 2. "NULL" needs only two tokens and sets rate to 0. All other types
        /// need at least four tokens and a numeric fourth token, or indexing or Convert.ToInt32
        /// throws. A name with no underscore throws on words[1]. Matching is case-sensitive, and an
        /// unknown type returns false before std or rate is assigned.
        /// </summary>
        private bool BtEnumNameToStd(string enum_parm, ref string std, ref int rate)
        {
            string[] words = enum_parm.Split('_');
            if (words[0] != "BT")
                return false;

            switch (words[1])
            {
                case "DH1":
                case "DH5":
                    std = "BAS";
                    rate = Convert.ToInt32(words[3]);
                    break;

                case "2DH5":
                case "3DH5":
                    std = "EDR";
                    rate = Convert.ToInt32(words[3]);
                    break;

                case "LE":
                    std = "LE1M";
                    rate = Convert.ToInt32(words[3]);
                    break;

                case "NULL":
                    std = "NULL";
                    rate = 0;
                    break;

                case "LE2M":
                    std = "LE2M";
                    rate = Convert.ToInt32(words[3]);
                    break;

                case "LELR2":
                case "LELR8":
                    std = "LEC";
                    rate = Convert.ToInt32(words[3]);
                    break;

                default:
                    return false;
            }

            return true;
        }

        #endregion
        #region BTSystem
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SYSTem:PRESet")]
        public void BtSystemPreset()
        {
            SystemPreset();
        }

        /// <summary>
        /// Answers the OPC query with 1 when done and 0 while busy, and the checks run in a fixed
        /// order. A mode switch in progress answers 0. During an EXM alignment, every configured
        /// instrument's operation condition is polled: any reply with bit 0x1 set answers 0;
        /// otherwise the alignment flag is cleared and 1 is returned. If the last command did not
        /// arm a trigger, the answer is 1 at once. Otherwise the source-list or analyzer status
        /// bits decide. Int32.Parse throws if an instrument returns a non-numeric status.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SYSTem:OPC?")]
        public int BtOpc()
        {
            if (bModeSwitchInProgress)
            {
                return 0;
            }


            // Alignment polling applies only to the EXM model. For other models this flag is not
            // consulted here, and the checks below run instead.
            if (bAlignmentInProgress && m_model == InstrumentModel.EXM)
            {
                bool firstCheckForMode = true;
                string[] OperStatusPerInstrument = m_exmInsts.QueryConfigured("STAT:OPER:COND?");

                foreach (string operStatusPerInstrument in OperStatusPerInstrument)
                {
                    int OperStatus = Int32.Parse(operStatusPerInstrument);
                    if ((OperStatus & 0x1) > 0)
                    {
                        firstCheckForMode = false;
                        break;
                    }
                }
                if (firstCheckForMode)
                {
                    bAlignmentInProgress = false;
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            // When SEQ_STUDIO_DEBUG is 1, every OPC query waits 5 s before any trigger check.
            if (SEQ_STUDIO_DEBUG == 1)
            {
                System.Threading.Thread.Sleep(5000);
            }

            if (bTrigArmedOnLastCommand == false)
                return 1;

            // Source port set 1 is used here whatever port set armed the list. Any active
            // instrument with bit 0x200 set answers 0. Only when none has it is the armed flag
            // cleared, so later queries return 1 at once.
            if (bIsSourceListArmed)
            {
                bool firstCheckForMode = true;

                foreach (InstIo inst in m_btSourcePorts[1].ActiveInsts)
                {
                    String OperStatus = inst.Query("STAT:OPER:COND?");
                    var OperStatusNumber = Int32.Parse(OperStatus);
                    if ((OperStatusNumber & 0x00200) > 0)
                    {
                        firstCheckForMode = false;
                        break; //As soon as we find one instrument not armed, don't check any remaining ones
                    }
                }
                if (firstCheckForMode)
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
                // The test is inverted compared with the list branch: every configured instrument
                // must have bit 0x20 set. One without it answers 0. This branch never clears
                // bTrigArmedOnLastCommand, so each later OPC query polls again.
                bool firstCheckForMode = true;

                string[] OperStatusPerInstrument = m_exmInsts.QueryConfigured("STAT:OPER:COND?");

                foreach (string operStatusPerInstrument in OperStatusPerInstrument)
                {
                    int OperStatus = Int32.Parse(operStatusPerInstrument);
                    if ((OperStatus & 0x0020) == 0)
                    {
                        firstCheckForMode = false;
                        break;
                    }
                }
                if (firstCheckForMode == false)
                {
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// The reply is fixed and ignores any errors pushed to m_btScpiErrors elsewhere in this
        /// class.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:ERRor[:NEXT]?")]
        public string BtERRor()
        {
            // pass back an empty error
            bTrigArmedOnLastCommand = false;
            return "0,\"No Error\"";
        }
        /// <summary>
        /// EXM instruments get CAL:NPEN. Other models get CAL:ALL and a new 40 s timer whose
        /// Elapsed handler is AlignmentTimer_Elapsed. In both cases bAlignmentInProgress is set.
        /// BtOpc polls that flag only for EXM.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SYSTem:CALibration:ALL")]
        public void BtSystemCalibrateAll()
        {
            bTrigArmedOnLastCommand = false;
            if (m_model == InstrumentModel.EXM)
            {
                m_exmInsts.WriteConfigured("CAL:NPEN");  //For EXM, only calibrates currently selected insts ALL
            }
            else
            {
                m_exmInsts.WriteConfigured("CAL:ALL");

                AlignmentTimer = new System.Timers.Timer();
                AlignmentTimer.Elapsed += new ElapsedEventHandler(AlignmentTimer_Elapsed);
                AlignmentTimer.Interval = 40000; // 40s
                AlignmentTimer.Enabled = true;
            }

            bAlignmentInProgress = true;
        }
        /// <summary>
        /// Only "DBM", in any letter case, is accepted. Any other value is ignored silently and the
        /// previous unit stays.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:POWer:ABSolute")]
        public void BtUnitPowerAbsolute(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "DBM")
                bt_absolutePowerUnits = "DBM";
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:POWer:ABSolute?")]
        public string BtUnitPowerAbsolute()
        {
            bTrigArmedOnLastCommand = false;
            return bt_absolutePowerUnits;
        }

        /// <summary>
        /// Only "DBC", in any case, is accepted. Other values leave bt_relativePowerUnits
        /// unchanged.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:POWer:RELative")]
        public void BtUnitPowerRelative(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "DBC")
                bt_relativePowerUnits = "DBC";
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:POWer:RELative?")]
        public string BtUnitPowerRelative()
        {
            bTrigArmedOnLastCommand = false;
            return bt_relativePowerUnits;
        }

        /// <summary>
        /// The multiplier converts user time values to seconds in BtSenseDwell. For example, after
        /// "US" a dwell of 500 becomes 5e-4 s. Values other than MS or US are ignored, so the
        /// previous unit and multiplier both stay.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:TIME")]
        public void BtUnitTime(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "MS")
            {
                bt_timeUnits = "MS";
                bt_timeUnitsMultiplier = 1.0e-3;
                return;
            }
            if (units.ToUpper() == "US")
            {
                bt_timeUnits = "US";
                bt_timeUnitsMultiplier = 1.0e-6;
            }
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:TIME?")]
        public string BtUnitTime()
        {
            bTrigArmedOnLastCommand = false;
            return bt_timeUnits; // string
        }

        /// <summary>
        /// The multiplier converts user frequencies to Hz in BtSenseFrequencyCenter. For example,
        /// after "MHZ" the value 2402 becomes 2.402e9. Other values leave the unit and multiplier
        /// unchanged.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:FREQuency")]
        public void BtUnitFrequency(string units)
        {
            bTrigArmedOnLastCommand = false;
            if (units.ToUpper() == "HZ")
            {
                bt_freqUnits = "HZ";
                bt_freqUnitsMultiplier = 1.0;
                return;
            }
            if (units.ToUpper() == "MHZ")
            {
                bt_freqUnits = "MHZ";
                bt_freqUnitsMultiplier = 1.0e+6;
            }
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:UNIT:FREQuency?")]
        public string BtUnitFrequency()
        {
            bTrigArmedOnLastCommand = false;
            return bt_freqUnits; // string
        }
        #endregion 
        #region BTMMEMory
        /// <summary>
        /// Creates an empty named table. It must exist before ADD CORRection, which looks the table
        /// up by name.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:MMEMory:STORe:CORRection")]
        public void StoreBtCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;

            btPathLossTables.Add(new PathLossTable { Name = name });
        }

        /// <summary>
        /// The list holds alternating pairs: even positions are the keys and odd positions are the
        /// losses. For example, {2.402e9, 1.5, 2.48e9, 1.7} holds two pairs. An odd count is
        /// rejected before the table is touched. A valid list replaces the table's whole contents
        /// rather than extending it.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:MMEMory:ADD:CORRection")]
        public void AddBtCorrection(string name, double[] offsetAndLosslist)
        {
            bTrigArmedOnLastCommand = false;

            if (offsetAndLosslist.Length % 2 != 0)
            {
                throw new ArgumentException("Number of offsets does not match number of frequencies.");
            }

            btPathLossTables[name].OffsetAndLossList.Clear();
            btPathLossTables[name].OffsetAndLossList.AddRange(offsetAndLosslist);
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:MMEMory:DIRectory:CORRection?")]
        public string BtDirCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;
            if (btPathLossTables.Exists(name))
                return "YES";
            else
                return "NO";
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:MMEMory:DELete:CORRection")]
        public void DeleteBtCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;
            btPathLossTables.Delete(name);
        }
        #endregion 
        #region Path Loss
        /// <summary>
        /// Parameters come in triples of table name, port-set index and DUT port, e.g.
        /// {"t1","1","2"}. When g_UseKSSensePathLoss is set, the command is only logged. Each DUT
        /// port is mapped to an RF I/O number through its port set. Pairs from every named table
        /// that exists and maps to a port number above 0 are copied into the single
        /// BtSensePathLossTable. Tables are applied in parameter order, so a later table overwrites
        /// earlier pairs that have the same key.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:CORRection[:LOSS]")]
        public void BtSensePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (g_UseKSSensePathLoss)
            {
                Output.Log("Information", "BtSensePathLossCorrection", "g_UseKSSensePathLoss is True", "");
                return;
            }
            if (parms.Length % 3 != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            // One entry per name/instrument/port triple.
            string[] name = new string[parms.Length / 3];
            int[] instrument = new int[parms.Length / 3];
            int[] dutPort = new int[parms.Length / 3];
            int[] instPor = new int[parms.Length / 3];

            try
            {
                int i = 0;
                // A parse failure ends the loop. The catch swallows it, so that entry and all
                // later ones keep their defaults (null name, port set 0, DUT port 0), and the null
                // check below skips those names.
                for (int j = 0; j < parms.Length / 3; ++j)
                {
                    name[j] = parms[i];
                    instrument[j] = int.Parse(parms[i + 1]);
                    dutPort[j] = int.Parse(parms[i + 2]);
                    i += 3;
                }
            }
            catch
            {
            }
            for (int k = 0; k < dutPort.Length; k++)
            {
                instPor[k] = m_btSensePorts[instrument[k]].DutPortToRfioNum(dutPort[k]);
            }

            int cur_meas_port = 0;
            foreach (string pathLossFile in name)
            {

                if (pathLossFile != null)
                {
                    // protect against invalid names and instPor == 0, which may happen because the specified
                    // DUT port is not currently installed/assigned inside SW
                    if (btPathLossTables.Exists(pathLossFile) && instPor[cur_meas_port] > 0)
                    {
                        // At least one complete key/loss pair is needed before anything is copied.
                        if (btPathLossTables[pathLossFile].OffsetAndLossList.Count >= 2)
                        {
                            for (int i = 0; i < btPathLossTables[pathLossFile].OffsetAndLossList.Count; i += 2)
                            {
                                // An existing entry with the same key is deleted first, so that
                                // reapplying a table replaces its losses instead of adding a
                                // second entry.
                                if (BtSensePathLossTable.Exists(btPathLossTables[pathLossFile].OffsetAndLossList[i]))
                                {
                                    BtSensePathLossTable.Delete(btPathLossTables[pathLossFile].OffsetAndLossList[i]);
                                }

                                BtSensePathLossTable.Add(btPathLossTables[pathLossFile].OffsetAndLossList[i],
                                    btPathLossTables[pathLossFile].OffsetAndLossList[i+1]);
                            }
                        }
                    }
                }
                cur_meas_port++;
            }
        }

        /// <summary>
        /// Same triple format and copy rules as the sense variant, but into BtSourcePathLossTable
        /// and with m_sourceBtLosses added to each loss. For example, a loss of 1.5 with
        /// m_sourceBtLosses 0.5 is stored as 2.0. When g_UseKSSourcePathLoss is set, the command is
        /// only logged.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SOURce:CORRection[:LOSS]")]
        public void BtSourcePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (g_UseKSSourcePathLoss)
            {
                Output.Log("Information", "BtSensePathLossCorrection", "g_UseKSSourcePathLoss is True", "");
                return;
            }
            if (parms.Length % 3 != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            int pathLossEntryCount = (parms.Length) / 3;
            string[] name = new string[pathLossEntryCount];
            int[] instrument = new int[pathLossEntryCount];
            int[] dutPort = new int[pathLossEntryCount];
            int[] instPor = new int[pathLossEntryCount];

            try
            {
                int i = 0;
                for (int j = 0; j < parms.Length; ++j)
                {
                    name[j] = parms[i];
                    instrument[j] = int.Parse(parms[i + 1]);
                    dutPort[j] = int.Parse(parms[i + 2]);
                    i += 3;
                }
            }
            catch
            {
            }
            for (int k = 0; k < dutPort.Length; k++)
            {
                instPor[k] = m_btSourcePorts[instrument[k]].DutPortToRfioNum(dutPort[k]);
            }

            int cur_source_port = 0;
            foreach (string pathLossFile in name)
            {
                if (btPathLossTables.Exists(pathLossFile) && instPor[cur_source_port] > 0)
                {
                    if (btPathLossTables[pathLossFile].OffsetAndLossList.Count >= 2)
                    {
                        for (int i = 0; i < btPathLossTables[pathLossFile].OffsetAndLossList.Count; i += 2)
                        {
                            if (BtSourcePathLossTable.Exists(btPathLossTables[pathLossFile].OffsetAndLossList[i]))
                            {
                                BtSourcePathLossTable.Delete(btPathLossTables[pathLossFile].OffsetAndLossList[i]);
                            }

                            BtSourcePathLossTable.Add(btPathLossTables[pathLossFile].OffsetAndLossList[i],
                                (btPathLossTables[pathLossFile].OffsetAndLossList[i + 1]) + m_sourceBtLosses);
                        }
                    }
                }
                cur_source_port++;
            }
        }


        /// <summary>
        /// "true" in any case, or "1", sets the flag. Any other text clears it.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:MMEMory:CORRection:IGNore")]
        public void SkipBtPortCorrAssignment(string val)
        {
            if ((val.ToLower() == "true") || (val == "1"))
            {
                bSkipPortCorrAssignment = true;
            }
            else
            {
                bSkipPortCorrAssignment = false;
            }
        }
        #endregion
        #region BtActivePMASK
        /// <summary>
        /// Routing for sense port set pmasIndex is delegated to the shared WLAN helper.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:ROUTe:PMASk")]
        public void BtSenseRouteDefinePort(string fullText, int pmasIndex, int dut_port_mask,  String[] inst_paths)
        {
            WlanRouteDefinePort(dut_port_mask, inst_paths, false, m_btSensePorts[pmasIndex], "QCOM:BT:SENSe:ROUTe[:DEFINE][:PMASk]");
        }

        /// <summary>
        /// The active sense mask is set through the shared WLAN helper on port set pmasIndex.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:PMASk")]
        public void BtSensePort(string fullText, int pmasIndex, int dut_port_mask)
        {
            WlanSetActivePortMask(dut_port_mask, m_btSensePorts[pmasIndex], "QCOM:BT:SENSe:PMASk");
        }

        /// <summary>
        /// For each set bit in the mask, the power, modulation and spectrum flags are cleared. The
        /// flags are indexed by a count of the set bits seen so far, not by bit position. For
        /// example, mask 0b101 clears indices 0 and 1.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:RESet:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:RESet[:PMASk]")]
        public void BtSenseReset(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int site_index = 1;
            int cur_meas_port = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    m_btConfigPower[cur_meas_port] = false;
                    m_btConfModulation[cur_meas_port] = false;
                    m_btConfigSpectrum[cur_meas_port] = false;
                    cur_meas_port++;
                }
                dut_port_mask >>= 1;
                ++site_index;
            }
        }

        /// <summary>
        /// Each set mask bit consumes the next parameter. Str2Bool writes the flag at that same
        /// parameter index. For example, mask 0b110 with {"1","0"} sets flags 0 and 1. A value that
        /// fails to parse pushes an out-of-range error, and the loop goes on. There must be at
        /// least as many parameters as set bits.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:CONFigure:MODulation[:PMASk]")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:CONFigure:MODulation:PMASk")]
        public void BtSenseConfigureModulation(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int parms_index = 0;

            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    if (!Str2Bool(parms[parms_index], ref m_btConfModulation[parms_index]))
                    {
                        m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SENSe:CONFigure:MODulation " + parms[parms_index]);
                    }
                    parms_index++;
                }
                dut_port_mask >>= 1;
            }
        }

        /// <summary>
        /// Same bit-to-parameter walk as the modulation handler, filling m_btConfigPower by
        /// parameter index and reporting values that fail to parse without stopping.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:CONFigure:POWer:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:CONFigure:POWer[:PMASk]")]
        public void BtSenseConfigurePower(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            int site_index = 1;
            int parms_index = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    if (!Str2Bool(parms[parms_index], ref m_btConfigPower[parms_index]))
                    {
                        m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SENSe:CONFigure:POWer: " + parms[parms_index]);
                    }
                    parms_index++;
                }
                dut_port_mask >>= 1;
                ++site_index;
            }
        }

        /// <summary>
        /// Same walk again, filling m_btConfigSpectrum by parameter index.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:CONFigure:SPECtrum:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:CONFigure:SPECtrum[:PMASk]")]
        public void BtSenseConfigureSpectrum(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int site_index = 1;
            int parms_index = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    if (!Str2Bool(parms[parms_index], ref m_btConfigSpectrum[parms_index]))
                    {
                        m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SENSe:CONFigure:SPECtrum: " + parms[parms_index]);
                    }
                    parms_index++;
                }
                dut_port_mask >>= 1;
                ++site_index;
            }
        }

        /// <summary>
        /// Up to 32 parameters are copied; extra ones are dropped when the copy loop throws into
        /// the empty catch. Single quotes are then stripped from each. For each set mask bit, the
        /// next parameter is parsed as a BT enum and the instrument for that DUT port is
        /// configured. The standard and rate go into shared fields, so the last port processed sets
        /// them. A mask with more set bits than parameters gives a null entry, and Trim then
        /// throws.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:PARameters")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:PARameters[:PMASk]")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:PARameters:PMASk")]
        public void BtSenseParameters(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            string[] p = new string[32];
            try
            {
                for (int i = 0; i < parms.Length; ++i)
                {
                    p[i] = parms[i];
                }
            }
            catch
            {
            }
            for (int j = 0; j < p.Length; ++j)
            {
                if (p[j] != null)
                {
                    p[j] = p[j].Replace("'", "");
                }
            }
            int parms_index = 0; // index into the parameters list
            int cur_port = 1;

            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    string strParam = p[parms_index].Trim();
                    // cur_port counts bit positions from 1. The module number of that DUT port,
                    // plus one, is the instrument index passed to m_exmInsts.Write.
                    int inst_idx = m_btSensePorts[pmasIndex].DutPortToModuleNum(cur_port) + 1;

                    if (BtEnumNameToStd(strParam, ref m_btSenseStd, ref m_btSenseRate))
                    {
                        m_btSenseParameters = strParam;

                        double dwell = 5.0e-3; // 5 ms, in s
                        // The 5 ms dwell goes to the active instrument at the parameter's
                        // position, not at the bit position.
                        m_btSensePorts[pmasIndex].ActiveInsts[parms_index].SenseSettings.DwellTime = dwell;

                        // "LEC" is tested before "LE", because "LEC" also contains "LE" and would
                        // otherwise take the LE branch.
                        if (m_btSenseStd.Contains("LEC"))
                        {                                                                   //LE LR; AutoDetect is now managed in smf.
                            //SequenceInstrument should not be selected for LE LR
                            BtSetMode(pmasIndex, "BT");
                            m_exmInsts.Write(inst_idx, "TX:PACKet:TYPE AUTO");
                            m_exmInsts.Write(inst_idx, "ACQuisition:TIME 5 ms"); //Lower than for regular Tx measurement
                        }
                        else
                        {
                            BtSetMode(pmasIndex, "SEQAN");
                            // LE1M and LE2M select the LE standard and then the PHY. For example,
                            // LE2M writes "LSEQ:BT:RAD:STAN LEN" and then "LSEQ:BT:RADio:LE:PHY
                            // LE2M". BAS and EDR are written directly as the standard.
                            if (m_btSenseStd.Contains("LE"))
                            {
                                m_exmInsts.Write(inst_idx, "LSEQ:BT:RAD:STAN LEN");
                                m_exmInsts.Write(inst_idx, "LSEQ:BT:RADio:LE:PHY " + m_btSenseStd);
                            }
                            else
                            {
                                m_exmInsts.Write(inst_idx, "LSEQ:BT:RAD:STAN " + m_btSenseStd);
                            }
                            m_exmInsts.Write(inst_idx, "LSEQ:BT:TX:PACKet:TYPE AUTO");
                        }
                    }
                    else
                    {
                        m_btScpiErrors.PushErrorInvalidCharData("QCOM:BT:SENSe:PARameters " + strParam);
                    }
                    parms_index++;
                }
                dut_port_mask >>= 1;
                ++cur_port;
            }
        }

        /// <summary>
        /// After mask and count validation, each masked instrument gets its frequency in Hz through
        /// the current multiplier. m_senseCenterFreq keeps the raw user values by position. For
        /// example, 2402 with MHZ stores 2.402e9 in SenseSettings and 2402 in m_senseCenterFreq[0].
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:FREQuency[:CENTer][:PMASk]")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:FREQuency[:CENTer]:PMASk")]
        public void BtSenseFrequencyCenter(string fullText, int pmasIndex, int dut_port_mask, double[] frequencies)
        {
            bTrigArmedOnLastCommand = false;
            if (IsMaskAndValuesOk(m_btSensePorts[pmasIndex].ActiveMask, dut_port_mask, frequencies.Length, "QCOM:BT:SENSe:FREQuency[:CENTer][:PMASk]"))
            {
                int index = 0;
                foreach (InstIo inst in m_btSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    // Stored in Hz through the BT frequency multiplier, while the copy below keeps
                    // the value in the user's units.
                    inst.SenseSettings.Frequency = bt_freqUnitsMultiplier * frequencies[index++];
                }

                int j = 0;
                // The port numbers only count iterations. Values are copied by position, one per
                // port in the mask.
                foreach (int rfPort in m_btSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask)) // loop over all ports in the mask
                {
                    m_senseCenterFreq[j] = frequencies[j];
                    ++j;
                }
            }
        }

        /// <summary>
        /// Six command spellings share this handler. Levels are stored without any unit conversion,
        /// in MaskInsts order.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:REFerence:LEVel[:PMASk]")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:POWer:REFerence:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:POWer:REFerence[:PMASk]")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:REFerence:LEVel:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:POWer:REFerence[:LEVel][:PMASk]")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:POWer:REFerence[:LEVel]:PMASk")]
        public void BtSenseReferenceLevel(string fullText, int pmasIndex, int dut_port_mask, double[] levels)
        {
            bTrigArmedOnLastCommand = false;

            int index = 0;
            if (IsMaskAndValuesOk(m_btSensePorts[pmasIndex].ActiveMask, dut_port_mask, levels.Length, "QCOM:BT:SENSe:POWer:REFerence[:PMASk]"))
            {
                foreach (InstIo inst in m_btSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    inst.SenseSettings.ReferenceLevel = levels[index++];
                }
            }
        }

        /// <summary>
        /// Each level is written to its masked instrument, and the raw values are also kept by
        /// position in m_btSenseTrigLevel.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:TRIGger:LEVel:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:TRIGger:LEVel[:PMASk]")]
        public void BtSenseTriggerLevel(string fullText, int pmasIndex, int dut_port_mask, double[] levels)
        {
            bTrigArmedOnLastCommand = false;

            int index = 0;
            if (IsMaskAndValuesOk(m_btSensePorts[pmasIndex].ActiveMask, dut_port_mask, levels.Length, "QCOM:BT:SENSe:TRIGger:LEVel[:PMASk]"))
            {
                foreach (InstIo inst in m_btSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    inst.SenseSettings.TriggerLevel = levels[index++];
                }
                int j = 0; // for indexing the levels array
                foreach (int rfPort in m_btSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask)) // loop over all ports in the mask
                {
                    m_btSenseTrigLevel[j] = levels[j];
                    ++j;
                }
            }
        }

        /// <summary>
        /// Timeouts are stored unconverted on each masked instrument and kept by position in
        /// m_btSenseTrigTimeout.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:TRIGger:TIMEout:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:TRIGger:TIMEout[:PMASk]")]
        public void BtSenseTriggerTimeout(string fullText, int pmasIndex, int dut_port_mask, double[] timeouts)
        {
            bTrigArmedOnLastCommand = false;

            int index = 0;
            if (IsMaskAndValuesOk(m_btSensePorts[pmasIndex].ActiveMask, dut_port_mask, timeouts.Length, "QCOM:BT:SENSe:TRIGger:TIMEout[:PMASk]"))
            {
                foreach (InstIo inst in m_btSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    inst.SenseSettings.TriggerTimeout = timeouts[index++];
                }
                int j = 0; // for indexing the timeouts array
                foreach (int rfPort in m_btSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask)) // loop over all ports in the mask
                {
                    m_btSenseTrigTimeout[j] = timeouts[j];
                    ++j;
                }
            }
        }

        /// <summary>
        /// Offsets are stored unconverted on each masked instrument and kept by position in
        /// m_btSenseTrigOffset.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:TRIGger:OFFSet[:PMASk]")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:TRIGger:OFFSet:PMASk")]
        public void BtSenseTriggerOffset(string fullText, int pmasIndex, int dut_port_mask, double[] offsets)
        {
            bTrigArmedOnLastCommand = false;

            int index = 0;
            if (IsMaskAndValuesOk(m_btSensePorts[pmasIndex].ActiveMask, dut_port_mask, offsets.Length, "QCOM:BT:SENSe:TRIGger:OFFSet[:PMASk]"))
            {
                foreach (InstIo inst in m_btSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    inst.SenseSettings.TriggerOffset = offsets[index++];
                }
                int j = 0; // for indexing the offsets array
                foreach (int rfPort in m_btSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask)) // loop over all ports in the mask
                {
                    m_btSenseTrigOffset[j] = offsets[j];
                    ++j;
                }
            }
        }

        /// <summary>
        /// Each capture time is capped at 10 in the current time unit before being converted to
        /// seconds. For example, 20 with MS becomes 10 and is stored as 0.01 s, while 20 with US is
        /// stored as 1e-5 s.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:DWELl:PMASk")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:BT:SENSe:DWELl[:PMASk]")]
        public void BtSenseDwell(string fullText, int pmasIndex, int dut_port_mask, double[] capture_times)
        {
            bTrigArmedOnLastCommand = false;

            int index = 0;
            if (IsMaskAndValuesOk(m_btSensePorts[pmasIndex].ActiveMask, dut_port_mask, capture_times.Length, "QCOM:BT:SENSe:DWELl[:PMASk]"))
            {
                foreach (InstIo inst in m_btSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    inst.SenseSettings.DwellTime = bt_timeUnitsMultiplier * Math.Min(10.0, capture_times[index++]);
                }
            }
        }

        #endregion  
    }
}

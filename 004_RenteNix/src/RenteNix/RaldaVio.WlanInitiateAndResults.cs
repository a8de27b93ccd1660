/*
 * Handles intercepted WLAN SCPI commands that start a transmit (sense) measurement on one or more
 * DUTs, and answers the result queries that follow. WlanSenseInitiate parses the DUT list and
 * shuts down sources left from a receive test. It then clears m_txModResults, configures each
 * DUT's sense ports and instruments, and starts the measurement through the PXA path or through
 * the WLAN or SEQAN application. WlanFetch does work only on the PXA model. The CALCulate queries
 * format per-port values from m_txModResults, or query the instruments directly for flatness, so
 * they belong after an initiate. Settings made by configure commands, such as sense standard,
 * stream counts and smask tables, are consumed here and partly reset after each non-CW run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;

using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Compared only with 1 in this file: under the ParamStd sense method a value of 1 skips
        /// the per-instrument OFDMA RU CSV generation, and any other value lets it run when
        /// m_wlanSenseOFDMA is set.
        /// </summary>
        private int m_wlanOfdmaAutoSense;

        #region Fetch Sense Commands

        /// <summary>
        /// Starts a transmit measurement for each DUT listed in the command. With no DUT list it
        /// measures DUT 1. The PXA path and the CW path return after the first DUT, so later
        /// entries in a multi-DUT list are processed only on the remaining path.
        /// </summary>
        [Intercept("QCOM:WLAN:SENSe:INITiate")]
        public void WlanSenseInitiate(string fullText)
        {
            // When the previous test was a receive test and loopback is off, the ARB, list
            // sequencing and output of every source on the last receive DUT are turned off before
            // measuring. Only module 0 also gets its sync setting disabled.
            if (lastTestRx && m_wlanloopbackTest == 0)
            {
                foreach (InstIo inst in m_wlanSourcePorts[latestRxDutIndex].ActiveInsts)
                {
                    if (inst.ModuleIndex == 0) { inst.Write("SOUR:SYNC:SETT:ENAB OFF"); }
                    inst.Write("SOUR:RAD:ARB OFF");
                    inst.Write("SOUR:LIST OFF");
                    inst.Write("OUTP OFF");
                }
            }
            // These flags tell the receive-side handlers that the source state has already been
            // switched away from receive.
            lastTestRx = false;
            lastTestTx = true;
            // Continuous sweep is turned off so the later measurement calls control when
            // acquisition starts.
            m_exmInsts.WriteConfigured("init:cont off");
            Platform.Ext.ResultBase.resultTechTypeFlag = Platform.Ext.ResultBase.ResultTechType.None;

            // Every handler in this file clears this flag, so any command other than the arming
            // one leaves the trigger treated as not armed.
            bTrigArmedOnLastCommand = false;

            List<int> dut_index = new List<int>();

            try
            {
                // Extracts the DUT list between the parentheses after '@'. For "...(@1,2)", pos
                // points at '(', size is 5, and Substring(pos + 2, 3) yields "1,2", which gives
                // DUTs 1 and 2. A text without '@' selects DUT 1. Any parse exception appends DUT
                // 1 to whatever was already added, so "(@1,x)" yields [1, 1].
                if (fullText.Contains('@'))
                {
                    int pos = fullText.IndexOf("(");
                    int size = fullText.IndexOf(")") - pos;
                    string subS = fullText.Substring(pos + 2, size - 2);
                    Console.WriteLine(subS);
                    string[] names = subS.Split(',');

                    foreach (string name in names)
                    {
                        dut_index.Add(Int32.Parse(name));
                    }
                }
                else { dut_index.Add(1); }
            }
            catch { dut_index.Add(1); }
            // The last DUT in the list is recorded as the latest transmit DUT.
            latestTxDutIndex = dut_index[dut_index.Count - 1];

            bIsSourceListArmed = false;
            // Results are cleared once before measuring, so a later query sees only data from
            // this run, for every listed DUT.
            m_txModResults.Reset();
            foreach (int i in dut_index)
            {
                // An unconfigured sense method only pushes an SCPI error. The loop still goes on
                // to the port, smask and measurement steps for this DUT.
                if (m_wlanWlanSenseMethod == WlanSenseMethod.NotConfigured)
                {
                    m_wlanScpiErrors.PushErrorInvalidStringData("QCOM:WLAN:SENSe:INITiate --> No sense parameters configured ");
                }
                else if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                {
                    // set number of expected streams
                    for (int nss = 0; nss < m_senseNSS.Length; nss++)
                    {
                        // Copies the requested spatial-stream counts so SetMimoFlags and, after
                        // the run, the flatness query can see them.
                        m_SenseStreamCounts[nss] = m_senseNSS[nss];
                    }

                    // configure WLANTX 0000 checks
                    int sensePortMask = m_wlanSensePorts[i].ActiveMask;

                    // configure wlan bw
                    m_wlanSenseStd[0] = GetWlanStd(m_senseParameterStd[0], m_senseFreqBw[0]);
                    // MIMO flags are derived from the first entry only: the first stream count and
                    // the first sense standard, which is computed from the first configured
                    // standard and bandwidth.
                    SetMimoFlags(i, sensePortMask, m_SenseStreamCounts[0], m_wlanSenseStd[0]);

                    // configure sense with amp/phase segments
                    WlanSenseConfigureParameters(i, sensePortMask);

                    // RU configuration runs once per active sense instrument, in ActiveInsts
                    // order. m indexes the per-instrument arrays of standard, RU count, tone plan
                    // and MCS, so those arrays need at least one entry per active instrument.
                    if (m_wlanSenseOFDMA && m_wlanOfdmaAutoSense != 1)
                    {
                        // Configure RU
                        int m = 0;
                        foreach (InstIo inst in m_wlanSensePorts[i].ActiveInsts)
                        {
                            GenerateCSVFile(inst, m_wlanSenseStd[m], m_senseRUCount[m], m_senseRUTonePlan[m], m_senseRUMCS[m], m);
                            m += 1;
                        }
                    }
                }
                else if (m_wlanWlanSenseMethod == WlanSenseMethod.Param && m_wlanSenseOFDMA) // added on 2/16/2017
                {
                    // Configure RU
                    int m = 0;
                    // Under the Param method every instrument gets the same m_wlanSenseStdOld
                    // standard, while RU count, tone plan and MCS are still taken per instrument.
                    foreach (InstIo inst in m_wlanSensePorts[i].ActiveInsts)
                    {
                        GenerateCSVFile(inst, m_wlanSenseStdOld, m_senseRUCount[m], m_senseRUTonePlan[m], m_senseRUMCS[m], m);
                        m += 1;
                    }
                }

                // Port routing and the sense correction table are switched only on models other
                // than PXA and MXG, and only when senseMimoSyncReconf is set.
                if (m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG)
                {
                    if (senseMimoSyncReconf)
                    {
                        RFPortConfigurationSense(i);
                        CorrectionTableSwitch(i, CorrDirection.SENSE);
                    }
                }

                // In this method m_wlanSenseStd[0] is assigned only on the ParamStd path; the
                // other methods use whatever value it already holds.
                if (m_wlanSenseStd[0] != "CW")
                {

                    m_wlanSenseUsedWlanMode = WlanSenseUseWlanMode(i);

                    int k = 0;
                    foreach (InstIo inst in m_wlanSensePorts[i].ActiveInsts)
                    {
                        // reconfigure when EVM average changes
                        if (senseMimoSyncReconf)
                        {
                            // With reconfiguration on, each instrument is switched to the WLAN
                            // application when WLAN mode is used or for an AX standard with more
                            // than one stream; otherwise it is switched to SEQAN.
                            if (m_wlanSenseUsedWlanMode || (m_wlanSenseStd[0] != null && m_wlanSenseStd[0].Contains("AX") && m_wlan11axsteamcount > 1))
                            {
                                inst.Write("INST:SEL WLAN");
                                // The *OPC? query blocks until the application switch has
                                // completed, so the following setup is not sent to a half-switched
                                // instrument.
                                inst.Query("*OPC?");
                            }
                            else
                            {
                                inst.Write("INST:SEL SEQAN");
                                inst.Query("*OPC?");
                            }
                        }

                        // k runs in step with ActiveInsts, so m_wlanConfigSmask and
                        // m_wlanConfigSmaskTables are indexed per active instrument. An empty
                        // table name selects the center-based mask; any other name selects that
                        // custom table.
                        if (m_wlanConfigSmask[k])
                        {
                            if (senseMimoSyncReconf)
                            {
                                if (m_wlanConfigSmaskTables[k] == "")
                                {
                                    // The module index is passed one-based, so module 0 is passed
                                    // as 1.
                                    WlanConfigureSmaskCenter(i, inst.ModuleIndex + 1, k, 0); /* wlan center-based smask switch */
                                }
                                else
                                {
                                    WlanConfigureCustomSmaskTable(i, inst.ModuleIndex + 1, m_wlanConfigSmaskTables[k], k); /* wlan customer smask switch */
                                }
                            }
                            else if (k == 0)
                            {
                                // Without reconfiguration only the first active instrument (k ==
                                // 0) gets its spectral mask set up.
                                if (m_wlanConfigSmaskTables[k] == "")
                                {
                                    WlanConfigureSmaskCenter(i, inst.ModuleIndex + 1, k, 0); /* wlan center-based smask switch */
                                }
                                else
                                {
                                    WlanConfigureCustomSmaskTable(i, inst.ModuleIndex + 1, m_wlanConfigSmaskTables[k], k); /* wlan customer smask switch */
                                }
                            }
                        }
                        k += 1;
                    }

                    // On PXA the OBM initiate handles the whole measurement. The return skips the
                    // stream-count and table resets below, along with every remaining DUT.
                    if (m_model == InstrumentModel.PXA)
                    {
                        Output.Log("Information", "", "WlanSenseInitiateOBM_PXA", "");
                        WlanSenseInitiateOBM_PXA(i, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower);
                        return;
                    }

                    // WLAN-mode use is evaluated again after the application switches above, and
                    // this result picks the measurement path.
                    m_wlanSenseUsedWlanMode = WlanSenseUseWlanMode(i);
                    if (m_wlanSenseUsedWlanMode)
                    {
                        // The average count comes from the first active instrument's module. A
                        // global EVM average above 1 replaces it only when that per-module count
                        // is 1; for example, a module count of 1 with m_wlanevmaveragenum 5 gives
                        // 5, while a module count of 3 stays 3.
                        int averageNum = m_senseAverageCount[m_wlanSensePorts[i].FirstActiveInst.ModuleIndex];

                        if (m_wlanevmaveragenum > 1 && averageNum == 1)
                            averageNum = m_wlanevmaveragenum;

                        if (m_useB2HWFix)
                        {
                            // With m_useB2HWFix set, averaging is done here rather than in the
                            // instrument. Each cycle runs one initiate and one fetch, and the
                            // 1-based cycle number is passed to the fetch.
                            for (int cycle = 1; cycle <= averageNum; cycle++)
                            {
                                // HW workaround--average SENSE measurements at the measurement server level
                                Output.Log("Information", "", "WlanSenseInitiateWlanB20", "");
                                WlanSenseInitiateWlanB20(i, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower);

                                Output.Log("Information", "", "WlanFetchWlanB20", "");
                                WlanFetchWlanB20(i, cycle, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower);
                            }
                        }
                        else
                        {
                            // With reconfiguration on, the full EVM initiate is used; otherwise
                            // the variant without reconfiguration is used. Both receive the
                            // average count computed above.
                            if (senseMimoSyncReconf)
                            {
                                Output.Log("Information", "", "WlanEVMInit", "");
                                WlanEVMInit(i, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower, m_senseOFDMA, averageNum);
                            }
                            else
                            {
                                Output.Log("Information", "", "WlanEVMInitNoSyncReconf", "");
                                WlanEVMInitNoSyncReconf(i, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower, m_senseOFDMA, averageNum);
                            }
                        }
                    }
                    else
                    {
                        // Measurements outside WLAN mode go through the SEQAN sequence analyzer
                        // path.
                        Output.Log("Information", "", "WlanSenseInitiateSeqan", "");
                        WlanSenseInitiateSeqan(i, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower, m_senseOFDMA);
                    }

                    // reset stream count
                    InitializeInt(ref m_PreviousSenseStreamCounts, m_PreviousSenseStreamCounts.Length, 1);
                    // This run's stream counts are handed to m_PreviousSenseStreamCounts, whose
                    // first entry the spectral flatness query reads. The requested counts, NSS,
                    // smask table names and OFDMA pilot positions are then reinitialized, and the
                    // bandwidth is marked unconfigured, so the next run starts from defaults.
                    m_PreviousSenseStreamCounts = m_SenseStreamCounts; // added dec 2016
                    InitializeInt(ref m_SenseStreamCounts, m_SenseStreamCounts.Length, 1);
                    InitializeInt(ref m_senseNSS, m_senseNSS.Length, 1);
                    InitializeString(ref m_wlanConfigSmaskTables, m_wlanConfigSmaskTables.Length, "");
                    InitializeInt(ref m_ofdma_pilot_positions, m_ofdma_pilot_positions.Length, 0);
                    m_wlanBwIsConfigured = false;
                }
                else
                {
                    // CW signals are measured only on PXA here. The return ends the method for
                    // every model, so no later DUT is handled and none of the resets above run.
                    if (m_model == InstrumentModel.PXA)
                    {
                        CWMeasurement_PXA(i);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Used for both fetch spellings. It parses the DUT list in the same way as
        /// WlanSenseInitiate. Work is done only on PXA, and only for a non-CW standard. The return
        /// after the first DUT means only that DUT is fetched; on other models the loop does
        /// nothing.
        /// </summary>
        [Intercept("QCOM:WLAN:SENSe:FETCh")]
        [Intercept("QCOM:WLAN:FETCh")]
        public void WlanFetch(string fullText, int fetcIndex)
        {
            bTrigArmedOnLastCommand = false;
            List<int> dut_index = new List<int>();

            try
            {
                if (fullText.Contains('@'))
                {
                    int pos = fullText.IndexOf("(");
                    int size = fullText.IndexOf(")") - pos;
                    string subS = fullText.Substring(pos + 2, size - 2);
                    Console.WriteLine(subS);
                    string[] names = subS.Split(',');

                    foreach (string name in names)
                    {
                        dut_index.Add(Int32.Parse(name));
                    }
                }
                else { dut_index.Add(1); }
            }
            catch { dut_index.Add(1); }

            foreach (int i in dut_index)
            {
                if (m_model == InstrumentModel.PXA)
                {
                    if (m_wlanSenseStdOld != "CW")
                    {
                        WlanFetchOBM_PXA(i, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the active port mask of the sense port set selected by the query index.
        /// </summary>
        [Intercept("QCOM:WLAN:SENSe:PMASk?")]
        [Intercept("QCOM:WLAN:SENSe:PORT?")]
        public Int32 WlanSensePort(string fullText, Int32 pmasIndex)
        {
            return m_wlanSensePorts[pmasIndex].ActiveMask;
        }

        /// <summary>
        /// Answers with status -1, the active mask, then one "BCC" per active module; for example,
        /// two active modules with mask M give "-1,M,BCC,BCC".
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:FEC?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:FEC?")]
        public string WlanCalculateFec(string fullText, Int32 fecIndex)
        {
            bTrigArmedOnLastCommand = false;
            StringBuilder sb;
            sb = new StringBuilder();
            sb.AppendFormat("-1,{0}", m_wlanSensePorts[fecIndex].ActiveMask);

            int numActPorts = m_wlanSensePorts[fecIndex].ActiveModules.Count;
            for (int i = 0; i < numActPorts; i++)
            {
                sb.AppendFormat(",BCC");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Data rate comes from the stored results and is formatted per active port by
        /// ActivePortResultTxMod.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:RATE?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:RATE?")]
        public string WlanCalculateRate(string fullText, Int32 rateIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(rateIndex, m_txModResults.DataRate, true);
        }

        /// <summary>
        /// For the 11b EVM standard "1999" with the BG standard, each chain EVM in dB is converted
        /// as 20*log10(10^(x/20)/sqrt(2)), which is x minus about 3.01 dB. For example, -20 dB
        /// becomes about -23.01 dB. The conversion fills a new array, so m_txModResults itself is
        /// not changed.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:EVM:CHAin?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EVM:CHAin?")]
        public string WlanCalculateEvmChain(string fullText, Int32 evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_wlan11bEvmStandard.Equals("1999") && m_wlanSenseStd[0] == "BG")
            {
                double[] evmChain_db = new double[m_txModResults.EvmChain.Length];
                for (int i = 0; i < m_txModResults.EvmChain.Length; i++)
                {
                    evmChain_db[i] = 20 * Math.Log10(Math.Pow(10, m_txModResults.EvmChain[i] / 20) / Math.Pow(2, 0.5));
                }
                return ActivePortResultTxMod(evmIndex, evmChain_db, false);
            }
            else
            {
                return ActivePortResultTxMod(evmIndex, m_txModResults.EvmChain, false);
            }
        }

        /// <summary>
        /// Applies the same "1999"/BG dB conversion as the chain EVM query, here to the per-chain
        /// minimum values.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EVM:CHAin:MINimum?")]
        [Intercept("QCOM:WLAN:CALCulate:EVM:CHAin:MINimum?")]
        public string WlanCalculateEvmChainMin(string fullText, Int32 evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_wlan11bEvmStandard.Equals("1999") && m_wlanSenseStd[0] == "BG")
            {
                double[] evmChainMin_db = new double[m_txModResults.EvmChainMin.Length];
                for (int i = 0; i < m_txModResults.EvmChainMin.Length; i++)
                {
                    evmChainMin_db[i] = 20 * Math.Log10(Math.Pow(10, m_txModResults.EvmChainMin[i] / 20) / Math.Pow(2, 0.5));
                }
                return ActivePortResultTxMod(evmIndex, evmChainMin_db, false);
            }
            else
            {
                return ActivePortResultTxMod(evmIndex, m_txModResults.EvmChainMin, false);
            }
        }

        /// <summary>
        /// Applies the same "1999"/BG dB conversion as the chain EVM query, here to the per-chain
        /// maximum values.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EVM:CHAin:MAXimum?")]
        [Intercept("QCOM:WLAN:CALCulate:EVM:CHAin:MAXimum?")]
        public string WlanCalculateEvmChainMax(string fullText, Int32 evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_wlan11bEvmStandard.Equals("1999") && m_wlanSenseStd[0] == "BG")
            {
                double[] evmChainMax_db = new double[m_txModResults.EvmChainMax.Length];
                for (int i = 0; i < m_txModResults.EvmChainMax.Length; i++)
                {
                    evmChainMax_db[i] = 20 * Math.Log10(Math.Pow(10, m_txModResults.EvmChainMax[i] / 20) / Math.Pow(2, 0.5));
                }
                return ActivePortResultTxMod(evmIndex, evmChainMax_db, false);
            }
            else
            {
                return ActivePortResultTxMod(evmIndex, m_txModResults.EvmChainMax, false);
            }
        }

        /// <summary>
        /// Per-stream EVM is passed together with the average burst power, using the
        /// ActivePortResultTxMod overload that takes a second array.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EVM:STReam?")]
        [Intercept("QCOM:WLAN:CALCulate:EVM:STReam?")]
        public string WlanCalculateEvmStream(string fullText, Int32 evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(evmIndex, m_txModResults.EvmStream, m_txModResults.BurstPowerAvg);
        }

        /// <summary>
        /// The minimum EVM per stream is paired with the minimum burst power.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EVM:STReam:MINimum?")]
        [Intercept("QCOM:WLAN:CALCulate:EVM:STReam:MINimum?")]
        public string WlanCalculateEvmStreamMin(string fullText, Int32 evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(evmIndex, m_txModResults.EvmStreamMin, m_txModResults.BurstPowerAvgMin);
        }

        /// <summary>
        /// The maximum EVM per stream is paired with the maximum burst power.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:EVM:STReam:MAXimum?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EVM:STReam:MAXimum?")]
        public string WlanCalculateEvmStreamMax(string fullText, Int32 evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(evmIndex, m_txModResults.EvmStreamMax, m_txModResults.BurstPowerAvgMax);
        }

        /// <summary>
        /// The following error queries each pass one array of m_txModResults to
        /// ActivePortResultTxMod, with false as the third argument.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EAMPlitude?")]
        [Intercept("QCOM:WLAN:CALCulate:EAMPlitude?")]
        public string WlanCalculateEamplitudeAverage(string fullText, Int32 eampIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(eampIndex, m_txModResults.AmplitudeError, false);
        }

        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EPHase?")]
        [Intercept("QCOM:WLAN:CALCulate:EPHase?")]
        public string WlanCalculateEphaseAverage(string fullText, Int32 ephIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(ephIndex, m_txModResults.PhaseError, false);
        }

        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:ECLock:HZ?")]
        [Intercept("QCOM:WLAN:CALCulate:ECLock:HZ?")]
        public string WlanCalculateEclockHz(string fullText, Int32 efrIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(efrIndex, m_txModResults.ClockErrorHz, false);
        }

        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:ECLock[:PPM]?")]
        [Intercept("QCOM:WLAN:CALCulate:ECLock[:PPM]?")]
        public string WlanCalculateEclockPpm(string fullText, Int32 efrIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(efrIndex, m_txModResults.ClockErrorPpm, false);
        }

        [Intercept("QCOM:WLAN:CALCulate:EFRequency:HZ?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EFRequency:HZ?")]
        public string WlanCalculateEfrequencyHz(string fullText, Int32 efrIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(efrIndex, m_txModResults.FrequencyErrorHz, false);
        }

        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:EFRequency[:PPM]?")]
        [Intercept("QCOM:WLAN:CALCulate:EFRequency[:PPM]?")]
        public string WlanCalculateEfrequencyPpm(string fullText, Int32 efrIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(efrIndex, m_txModResults.FrequencyErrorPpm, false);
        }

        [Intercept("QCOM:WLAN:CALCulate:LEAKage?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:LEAKage?")]
        public string WlanCalculateLeakage(string fullText, Int32 leakIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(leakIndex, m_txModResults.IqLeakage, false);
        }

        /// <summary>
        /// The CW decision here uses m_wlanSenseStdOld rather than m_wlanSenseStd[0]. For CW the
        /// reply is fixed status 0 and mask 1, followed by the stored g_cwPower value.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:POWer:AVERage?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:POWer:AVERage?")]
        public string WlanCalculatePowerAverage(string fullText, Int32 powIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_wlanSenseStdOld != "CW")
            {
                return ActivePortResultTxMod(powIndex, m_txModResults.BurstPowerAvg, false);
            }
            else
            {
                return "0,1," + g_cwPower.ToString();
            }
        }

        /// <summary>
        /// The same CW reply as the average-power query is returned for the minimum.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:POWer:AVERage:MINimum?")]
        [Intercept("QCOM:WLAN:CALCulate:POWer:AVERage:MINimum?")]
        public string WlanCalculatePowerAverageMin(string fullText, Int32 powIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_wlanSenseStdOld != "CW")
            {
                return ActivePortResultTxMod(powIndex, m_txModResults.BurstPowerAvgMin, false);
            }
            else
            {
                return "0,1," + g_cwPower.ToString();
            }
        }

        /// <summary>
        /// The same CW reply as the average-power query is returned for the maximum.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:POWer:AVERage:MAXimum?")]
        [Intercept("QCOM:WLAN:CALCulate:POWer:AVERage:MAXimum?")]
        public string WlanCalculatePowerAverageMax(string fullText, Int32 powIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_wlanSenseStdOld != "CW")
            {
                return ActivePortResultTxMod(powIndex, m_txModResults.BurstPowerAvgMax, false);
            }
            else
            {
                return "0,1," + g_cwPower.ToString();
            }
        }

        /// <summary>
        /// Peak power and its minimum and maximum have no CW branch and always read from
        /// m_txModResults.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:POWer:PEAK?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:POWer:PEAK?")]
        public string WlanCalculatePowerPeak(string fullText, Int32 powIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(powIndex, m_txModResults.BurstPowerPeak, false);
        }

        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:POWer:PEAK:MINimum?")]
        [Intercept("QCOM:WLAN:CALCulate:POWer:PEAK:MINimum?")]
        public string WlanCalculatePowerPeakMin(string fullText, Int32 powIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(powIndex, m_txModResults.BurstPowerPeakMin, false);
        }

        [Intercept("QCOM:WLAN:CALCulate:POWer:PEAK:MAXimum?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:POWer:PEAK:MAXimum?")]
        public string WlanCalculatePowerPeakMax(string fullText, Int32 powIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultTxMod(powIndex, m_txModResults.BurstPowerPeakMax, false);
        }

        /// <summary>
        /// Measures spectral flatness in one of three ways. On PXA it runs a flatness measurement
        /// on the first EXM instrument. In WLAN mode with flatness enabled it uses the saved MIMO
        /// flatness trace. Otherwise it queries each SEQAN instrument's flatness trace. Each reply
        /// carries the deviation with the largest magnitude and its subcarrier or tone index.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SFLatness?")]
        [Intercept("QCOM:WLAN:CALCulate:SFLatness?")]
        public string WlanCalculateSpectralFlatness(string fullText, Int32 sflIndex)
        {
            int wlanStatus = 0;
            Int32 NumActPorts = m_wlanSensePorts[sflIndex].ActiveModules.Count;
            bTrigArmedOnLastCommand = false;

            string strReturn = null;
            if (m_model == InstrumentModel.PXA)
            {
                StringBuilder sbResults;
                sbResults = new StringBuilder();

                // The flatness measurement is configured and confirmed with *OPC? before the 20 ms
                // segment length is set. INIT is followed by a fixed one-second wait rather than a
                // completion query before fetching.
                m_exmInsts.Inst(0).Write("CONFigure:FLATness");
                m_exmInsts.Inst(0).Query("*OPC?");

                m_exmInsts.Inst(0).Write(":FLATness:SLENgth 20ms");
                m_exmInsts.Inst(0).Write("INIT");
                Thread.Sleep(1000);

                string[] pmax = m_exmInsts.Inst(0).Query("FETCH:FLAT?").Split(new char[] { ',' });

                double[] flat_stat_nums = new double[3];
                double[] ModMinMaxResults = flat_stat_nums;
                if (pmax != null) { ModMinMaxResults = StringArrayToDoubleArray(pmax); }

                // The reply opens with element 1 of the FETCH:FLAT? result and the active mask, so
                // that result must have at least two values.
                sbResults.AppendFormat("{0},{1}", ModMinMaxResults[1].ToString(), m_wlanSensePorts[sflIndex].ActiveMask);

                string[] flat_traces = m_exmInsts.Inst(0).Query("FETCH:FLAT2?").Split(new char[] { ',' });

                if (flat_traces != null)
                {
                    double[] flat_traces_double = StringArrayToDoubleArray(flat_traces);
                    double maxDev_in_dB = 9999;
                    double maxDev_in_dB_Temp = -9999;
                    int maxDev_in_dB_subc = 0;
                    int maxDev_in_dB_subc_Temp = 0;

                    int subcarrier_num = 0;
                    // Tracks both the lowest and the highest trace value, each with its subcarrier
                    // number, in a single pass.
                    for (int i = 0; i < flat_traces_double.Length; i++)
                    {
                        double this_value = flat_traces_double[i];
                        if (this_value < maxDev_in_dB)
                        {
                            maxDev_in_dB = this_value;
                            maxDev_in_dB_subc = subcarrier_num;
                        }
                        if (this_value > maxDev_in_dB_Temp)
                        {
                            maxDev_in_dB_Temp = this_value;
                            maxDev_in_dB_subc_Temp = subcarrier_num;
                        }

                        // subcarrier index runs 0, 1, -1, 2, -2, 3, -3, ...
                        if (subcarrier_num > 0)
                        {
                            subcarrier_num = subcarrier_num * (-1);
                        }
                        else
                        {
                            subcarrier_num = subcarrier_num * (-1);
                            subcarrier_num++;
                        }
                    }

                    double ModMinMaxResults_Temp = 0.0;
                    // The deviation with the larger magnitude wins, and a tie goes to the minimum.
                    // For example, a minimum of -1.5 dB at subcarrier -2 and a maximum of 1.2 dB
                    // at subcarrier 3 report "-1.5,-2".
                    if (maxDev_in_dB_Temp > -maxDev_in_dB)
                    {
                        subcarrier_num = maxDev_in_dB_subc_Temp;
                        ModMinMaxResults_Temp = maxDev_in_dB_Temp;
                    }
                    else
                    {
                        subcarrier_num = maxDev_in_dB_subc;
                        ModMinMaxResults_Temp = maxDev_in_dB;
                    }

                    sbResults.AppendFormat(",{0},{1}", ModMinMaxResults_Temp, subcarrier_num);
                }
                else
                {
                    // Fallback reply with status -1 and fixed placeholder values after the mask.
                    sbResults.AppendFormat("-1,{0}, ,9.91e37,9.91e37", m_wlanSensePorts[sflIndex].ActiveMask); //just return -1 as a place holder until we determine how to parse it
                }

                strReturn = sbResults.ToString();
                return strReturn;
            }
            else
            {
                // The MIMO flatness trace is used only when WLAN mode was used for the last
                // measurement and flatness is enabled. Otherwise the SEQAN traces are queried.
                if (m_wlanSenseUsedWlanMode && m_wlansflenable > 0)
                {
                    // Flatness needs to be disabled for older demod
                    if (m_wlanDemodHasMimoEnhancements)
                    {
                        // If Fetc:Wlan:MimoFlatness:Trace? has failed to return proper result, it return NaN so need not judge the m_txModResults.
                        try
                        {
                            // Get max value and everything
                            string[] mimoFlatnessTrace = m_wlanSavedEvmmFetches.evmm11.Split(new char[] { ',' });
                            // The tone index is the array position minus (1 + N/2). For example,
                            // with 56 tones the offset is 29, so array position 10 becomes tone
                            // -19. MaximumFlatness holds the trace minimum and MinimumFlatness the
                            // maximum. Whichever has the larger absolute value is reported, and a
                            // tie goes to the trace maximum.
                            double[] EvmmTraceToneArray = StringArrayToDoubleArray(mimoFlatnessTrace);
                            int NumOfTones = EvmmTraceToneArray.Length;
                            int tone_num = 1 + (NumOfTones / 2);
                            double MaximumFlatness = EvmmTraceToneArray.Min();
                            double MinimumFlatness = EvmmTraceToneArray.Max();
                            int LocankLoc = -1;
                            int ToneIndex = 0;
                            double FlatnessResult = -9999.9;
                            if (Math.Abs(MaximumFlatness) > Math.Abs(MinimumFlatness))
                            {
                                LocankLoc = Array.IndexOf(EvmmTraceToneArray, MaximumFlatness);
                                FlatnessResult = MaximumFlatness;
                            }
                            else
                            {
                                LocankLoc = Array.IndexOf(EvmmTraceToneArray, MinimumFlatness);
                                FlatnessResult = MinimumFlatness;
                            }
                            ToneIndex = LocankLoc - tone_num;

                            StringBuilder OutPutStr = new StringBuilder();

                            var s_std = "";
                            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                            {
                                s_std = m_wlanSenseStd[0];
                            }
                            else
                            {
                                s_std = m_wlanSenseStdOld;
                            }

                            // 3 preamble streams for 802.11ac 80MHz. --> right now just the inst is hardcoded
                            if (s_std == "ACT80" && m_wlanSensePorts[sflIndex].ActiveInsts.Count == 4 && m_PreviousSenseStreamCounts[0] > 1)
                            {
                                OutPutStr.AppendFormat("{0},{1}", 0, 3);
                            }
                            else
                            {
                                OutPutStr.AppendFormat("{0},{1}", 0, m_wlanSensePorts[sflIndex].ActiveMask);
                            }

                            // The same value and tone pair is repeated once per stream of the last
                            // run, using the first entry of m_PreviousSenseStreamCounts that
                            // WlanSenseInitiate stored.
                            for (int j = 0; j < m_PreviousSenseStreamCounts[0]; j++)
                            {
                                OutPutStr.AppendFormat(",{0},{1}", FlatnessResult, ToneIndex);
                            }

                            strReturn = OutPutStr.ToString();
                        }

                        catch
                        {
                            // Any failure while parsing or evaluating the trace produces status -1
                            // with the active mask and a placeholder value.
                            strReturn = string.Format("-1,{0},9.91e37", m_wlanSensePorts[sflIndex].ActiveMask);
                        }
                    }
                    else
                    {
                        strReturn = string.Format("-1,{0},9.91e37", m_wlanSensePorts[sflIndex].ActiveMask);
                    }
                }
                else
                {
                    // SEQAN Based flatness calculation
                    StringBuilder sbResults;
                    sbResults = new StringBuilder();

                    // If either of the output.bustergood is false, then return -1
                    for (int i = 0; i < NumActPorts; i++)
                    {
                        int instIndex = m_wlanSensePorts[sflIndex].ActiveModules[i].Inst.ModuleIndex;
                        if (!m_txModResults.BurstGood[instIndex])
                        {
                            wlanStatus = -1;
                            break;
                        }
                    }

                    sbResults.AppendFormat("{0},{1}", wlanStatus, m_wlanSensePorts[sflIndex].ActiveMask);
                    foreach (InstIo inst in m_wlanSensePorts[sflIndex].ActiveInsts)
                    {
                        // Each active instrument adds one deviation and subcarrier pair, chosen by
                        // the same min/max rule and subcarrier ordering as the PXA branch.
                        string[] flat_traces = inst.Query("FETC:LSEQ:ACQ1:AST1:WLAN:FLAT:TRAC?").Split(new char[] { ',' });

                        if (flat_traces != null)
                        {
                            double[] flat_traces_double = StringArrayToDoubleArray(flat_traces);
                            double maxDev_in_dB = 9999;
                            double maxDev_in_dB_Temp = -9999;
                            int maxDev_in_dB_subc = 0;
                            int maxDev_in_dB_subc_Temp = 0;

                            int subcarrier_num = 0;
                            for (int i = 0; i < flat_traces_double.Length; i++)
                            {
                                double this_value = flat_traces_double[i];
                                if (this_value < maxDev_in_dB)
                                {
                                    maxDev_in_dB = this_value;
                                    maxDev_in_dB_subc = subcarrier_num;
                                }
                                if (this_value > maxDev_in_dB_Temp)
                                {
                                    maxDev_in_dB_Temp = this_value;
                                    maxDev_in_dB_subc_Temp = subcarrier_num;
                                }

                                // subcarrier index runs 0, 1, -1, 2, -2, 3, -3, ...
                                if (subcarrier_num > 0)
                                {
                                    subcarrier_num = subcarrier_num * (-1);
                                }
                                else
                                {
                                    subcarrier_num = subcarrier_num * (-1);
                                    subcarrier_num++;
                                }
                            }

                            double ModMinMaxResults_Temp = 0.0;
                            if (maxDev_in_dB_Temp > -maxDev_in_dB)
                            {
                                subcarrier_num = maxDev_in_dB_subc_Temp;
                                ModMinMaxResults_Temp = maxDev_in_dB_Temp;
                            }
                            else
                            {
                                subcarrier_num = maxDev_in_dB_subc;
                                ModMinMaxResults_Temp = maxDev_in_dB;
                            }

                            sbResults.AppendFormat(",{0},{1}", ModMinMaxResults_Temp, subcarrier_num);
                        }
                        else
                        {
                            // The mask argument is not used by this format string, so only the two
                            // placeholder values are appended.
                            sbResults.AppendFormat(",9.91e37,9.91e37", m_wlanSensePorts[sflIndex].ActiveMask);
                        }
                        // The result string is rebuilt after each instrument, so it holds every
                        // pair gathered so far. With no active instruments it stays null.
                        strReturn = sbResults.ToString();
                    }
                }
                return strReturn;
            }
        }
        #endregion
    }
}

/*
 * Handles system, unit and path-loss commands by turning each into instrument writes and into
 * cached state shared across the partial class. SystemPreset resets the instruments in a way that
 * depends on the detected model. It also restores the default units, list segment values and WLAN
 * caches, and it may start an alignment whose end Opc later polls through bAlignmentInProgress.
 * The unit setters only update cached unit names and multipliers. Path-loss tables follow an order
 * of calls: StoreCorrection creates a table, SensePathLossCorrection or SourcePathLossCorrection
 * gives it a direction and port, and AddCorrection appends frequency and loss pairs and writes
 * them to correction sets chosen from that direction and from m_TalvavanPort, which
 * SenseRoutePortClose updates. Most handlers first clear bTrigArmedOnLastCommand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Resets the instruments and the cached settings to their preset state
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:SYSTem:PRESet")]
        public void SystemPreset()
        {
            // CL0SWIT-307:Reset the bTrigArmedOnLastCommand flag state to false when new QCom script is loaded , This generally gets triggered
            // at the begining when the Operator initiates the QCom script
            bTrigArmedOnLastCommand = false;
            // These are cleared before any instrument traffic, so collected WLAN SCPI errors and
            // the two path-loss choices left by a previous script do not carry into this one.
            m_wlanScpiErrors.Clear();
            g_UseKSSensePathLoss = false;
            g_UseKSSourcePathLoss = false;

            // CL0SWIT-519  start 
            xSA.Write("DIAG:APPL:LOAD?");
            // The list of loaded applications is read once here, before the model branches, and
            // both branches use it to skip an INST:SEL for an application that is already loaded.
            // BT and WLAN are found by a case-insensitive substring match on the whole reply,
            // while VSA needs an exact match on one cleaned item.
            string CurrMode = xSA.Read();
            // CL0SWIT-519  end

            if (m_model == InstrumentModel.PXA)
            {
                // PXA branch: only the first instrument gets its status cleared and automatic
                // alignment turned off. The branch ends with an early return, so the shared cache
                // reset at the end of the method never runs for PXA, and a shorter copy of those
                // resets follows inside this branch instead.
                m_exmInsts.DeviceClearConfigured();
                m_exmInsts.Inst(0).Write("*CLS");
                m_exmInsts.Inst(0).Write("CAL:AUTO:ALERT NONE");
                m_exmInsts.Inst(0).Write("CAL:AUTO OFF");

                // Each INST:SEL is followed by *OPC? and a read, which blocks until the instrument
                // reports the mode switch complete before the next command is sent.
                if (m_bluetoothIsLicensed && !CurrMode.ToUpper().Contains("BT"))
                {
                    xSA.Write("INST:SEL BT");
                    xSA.Write("*OPC?");
                    xSA.Read();
                }

                if (m_zigbeeIsLicensed)
                {
                    // The reply is a comma-separated list whose items may carry quotes,
                    // backslashes and a trailing newline. For example, a reply listing "SA" and
                    // "VSA" plus a newline splits into two items, and the second becomes VSA once
                    // those characters are stripped, so no INST:SEL VSA is sent.
                    string[] ApplModes = CurrMode.Split(',');
                    bool isZigbeeMode = false;
                    foreach (string mode in ApplModes)
                    {
                        // Remove trailing \ characters (from BECL51-93)
                        string fixedMode = mode.Replace("\\", "");
                        // Remove trailing double quotes (")
                        fixedMode = fixedMode.Replace("\"", "");
                        // Remove trailing \n characters
                        fixedMode = fixedMode.Replace("\n", "");
                        if (fixedMode == "VSA")
                        {
                            isZigbeeMode = true;
                            break;
                        }
                    }

                    if (!isZigbeeMode)
                    {
                        xSA.Write("INST:SEL VSA");
                        xSA.Write("*OPC?");
                        xSA.Read();
                    }
                }

                if (m_wlanIsLicensed && !CurrMode.ToUpper().Contains("WLAN"))
                {
                    xSA.Write("INST:SEL WLAN");
                    xSA.Write("*OPC?");
                    xSA.Read();
                }

                // Port assignment for correction sets is enabled again, which undoes any earlier
                // QCOM:MMEMory:CORRection:IGNore, so AddCorrection writes RF port commands after a
                // preset.
                bSkipPortCorrAssignment = false;

                // *RST returns the analyzer to its default settings, and the *OPC? read waits for
                // that to finish before *CLS clears the status left by the reset.
                xSA.Write("*RST");
                xSA.Write("*OPC?");
                xSA.Read();
                xSA.Write("*CLS");
                bTrigArmedOnLastCommand = false;

                // Cached units go back to milliseconds and hertz, with the same multipliers the
                // unit commands set for MS and HZ: 1e-3 seconds per millisecond and 1 hertz per
                // hertz.
                timeUnits = "MS";
                timeUnitsMultiplier = 1e-3;
                freqUnits = "HZ";
                freqUnitsMultiplier = 1;
                relativePowerUnits = "DBC";
                absolutePowerUnits = "DBM";
                Array.Resize(ref listSegmentDuration, 1); // Just a single element for LTE-TDD
                listSegmentDuration[0] = 1.0e-3;
                Array.Resize(ref listSegmentRLevl, 0);
                Array.Resize(ref listSegmentOperation, 1);
                listSegmentOperation[0] = 1;
                Array.Resize(ref listMeasOffset, 1);
                // The cached offset of 250e-6 plus the duration of 500e-6 add up to 750e-6, which
                // stays below the 1.0e-3 segment duration set above.
                listMeasOffset[0] = 250.0e-6;
                Array.Resize(ref listMeasDuration, 1);
                listMeasDuration[0] = 500.0e-6;
                Array.Resize(ref listSegmentFrequencyCenter, 1);
                listSegmentFrequencyCenter[0]= 1000.0e6;
                listSegmentCount = 1;
                centerFreq = 1000.0e6;
                refLevel = 30.0;
                dwellTime = 500.0e-6;
                measSampleCount = 1;
                bandWidth = 10e6;
                Waveform = "CW";
                trigType = "FREE run";
                iqRate = 10000000;
                iqCount = 20000;
                IQFormat = 0;
                latestArbPmask = 0;
                latestDutPortMask_Source = 0;
                latestDutPortMask_Sense = 0;

                //for WLAN 11ac
                latestPmaskIndex_Sense = 0;
                dut_port_mask_sense_change = false;
                sclRateNew = false;
                m_wlanSubCarrierSpacingAdjustRateNew = false;
                // The EVM IQ compensation returns to the value held in
                // m_wlanevmIqCompensationFromIniFile rather than to a fixed constant.
                m_wlanevmIqCompensation = m_wlanevmIqCompensationFromIniFile;

                // Inits for WLAN
                for (int port = 1; port < m_wlanSensePorts.Length; ++port)
                {
                    // The loop starts at index 1, so entry 0 of both port arrays keeps its active
                    // mask. m_wlanSourcePorts is indexed with the length of m_wlanSensePorts, so
                    // it must be at least as long.
                    m_wlanSensePorts[port].SetActiveMask(0);
                    m_wlanSourcePorts[port].SetActiveMask(0);
                }
                generatorRepeatCount = 0;

                m_wlanSenseParameters = "";
                m_senseAverageCount = new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
                m_sourceStreamCount = 1;
                // m_PreviousSenseStreamCounts and m_wlanTrigTypes are indexed with the lengths of
                // m_SenseStreamCounts and m_wlanRepeatCount, so each must be at least as long as
                // the array that drives its loop.
                for (int nIndex = 0; nIndex < m_SenseStreamCounts.Length; nIndex++)
                {
                    m_SenseStreamCounts[nIndex] = 1;
                    m_PreviousSenseStreamCounts[nIndex] = 1;
                }
                for (int nIndex = 0; nIndex < m_wlanRepeatCount.Length; nIndex++)
                {
                    m_wlanRepeatCount[nIndex] = 0;
                    m_wlanTrigTypes[nIndex] = TrigType.CONT;
                }
                for (int nIndex = 0; nIndex < m_wlanConfigSmaskTables.Length; nIndex++)
                {
                    m_wlanConfigSmaskTables[nIndex] = "";
                }

                // When isSASGConfig is set, the second instrument (index 1) is reset as well. Its
                // Query waits for the *OPC? reply, so *CLS follows the completed reset.
                if (isSASGConfig)
                {
                    m_exmInsts.CheckMessageSession();
                    m_exmInsts.Inst(1).Write("*RST");
                    m_exmInsts.Inst(1).Query("*OPC?");
                    m_exmInsts.Inst(1).Write("*CLS");
                }

                // For PXA, continuous initiation is switched off on the first instrument only, and
                // the return skips everything below.
                m_exmInsts.Inst(0).Write("init:cont off");
                return;
            }
            
            // For non-PXA models, the same clear and alignment-off commands go through
            // WriteConfigured instead of only the first instrument, and bSkipPortCorrAssignment is
            // reset as in the PXA branch.
            m_exmInsts.DeviceClearConfigured();
            m_exmInsts.WriteConfigured("*CLS");
            m_exmInsts.WriteConfigured("CAL:AUTO:ALERT NONE");
            m_exmInsts.WriteConfigured("CAL:AUTO OFF");
            bSkipPortCorrAssignment = false;

            // A complete preset puts the analyzer into the SEQAN mode and then resets it, with
            // each step confirmed by *OPC? before the next one.
            if (m_completePreset == 1)
            {
                if (m_model != InstrumentModel.UXM)
                {
                    // Running "system:preset" before setting Analyzer mode would enable Analyzer mode, which is not the intended behavior
                    xSA.Write(":SYST:PRES");
                }
                xSA.Write("*CLS");
                xSA.Write("CAL:AUTO:ALERT NONE");
                xSA.Write("CAL:AUTO OFF");
                xSA.Write("INST:SEL SEQAN");
                xSA.Write("*OPC?");
                xSA.Read();
                xSA.Write("*RST");
                xSA.Write("*OPC?");
                xSA.Read();
            }

            // UXM deletes all correction sets, fixes its input to RFIO1, and picks its output from
            // m_uxmSourcePort: 3 selects RFIO3 and any other value selects RFIO1. None of the
            // application selection, display, reference or alignment steps in the else branch run
            // for UXM.
            if (m_model == InstrumentModel.UXM)
            {
                xSA.Write(":CORR:CSET:ALL:DEL");
                xSA.Write("FEED:RF:PORT RFIO1");
                if(m_uxmSourcePort == 3)
                    xSA.Write("FEED:RF:PORT:OUTP RFIO3");
                else
                    xSA.Write("FEED:RF:PORT:OUTP RFIO1");
            }
            else
            { 

                // Source synchronization is stopped only when SOUR:SYNC:CONN? answers a nonzero
                // integer, and this happens before analyses are deleted and the instruments are
                // reset.
                if (m_exmInsts.MasterInst.QueryInt("SOUR:SYNC:CONN?") != 0)
                    m_exmInsts.MasterInst.Write("SOUR:SYNC:STOP");
                m_exmInsts.MasterInst.Write("SYST:COMM:ANAL:DEL:ALL");

                // In this branch each application switch also needs its test-mode flag equal to 1.
                // The PXA branch checks only the licence and the loaded list.
                if (m_bluetoothIsLicensed && m_TestModeEnable_Bt == 1 && !CurrMode.ToUpper().Contains("BT"))
                {
                    m_exmInsts.WriteConfigured("INST:SEL BT");
                    m_exmInsts.QueryConfigured("*OPC?");
                }

                if (m_zigbeeIsLicensed && m_TestModeEnable_Zigbee == 1)
                {
                    string[] ApplModes = CurrMode.Split(',');
                    bool isZigbeeMode = false;
                    foreach (string mode in ApplModes)
                    {
                        // Remove trailing \ characters (from BECL51-93)
                        string fixedMode = mode.Replace("\\", "");
                        // Remove trailing double quotes (")
                        fixedMode = fixedMode.Replace("\"", "");
                        // Remove trailing \n characters
                        fixedMode = fixedMode.Replace("\n", "");
                        if (fixedMode == "VSA")
                        {
                            isZigbeeMode = true;
                            break;
                        }
                    }

                    if (!isZigbeeMode)
                    {
                        m_exmInsts.WriteConfigured("INST:SEL VSA");
                        m_exmInsts.QueryConfigured("*OPC?");
                    }
                }

                if (m_wlanIsLicensed && m_TestModeEnable_Wlan == 1 && !CurrMode.ToUpper().Contains("WLAN"))
                {
                    m_exmInsts.WriteConfigured("INST:SEL WLAN");
                    m_exmInsts.QueryConfigured("*OPC?");
                }

                // The *RST and each INST:SEL are confirmed with *OPC? through QueryConfigured
                // before the next command. The release and deletion of analyses are written
                // without waiting.
                m_exmInsts.WriteConfigured("*RST");
                m_exmInsts.QueryConfigured("*OPC?");
                m_exmInsts.WriteConfigured("*CLS");

                m_exmInsts.WriteConfigured("SYST:COMM:ANAL:REL");
                m_exmInsts.WriteConfigured("SYST:COMM:ANAL:DEL:ALL");
   

                m_exmInsts.WriteConfigured("INST:SEL SEQAN");
                m_exmInsts.QueryConfigured("*OPC?");

                m_exmInsts.WriteConfigured("*RST");
                m_exmInsts.QueryConfigured("*OPC?");
                // When m_PathLossTableResetMethod is 0, every correction set is deleted. Any other
                // value sends CORR:CSET:ALL OFF instead of the delete.
                if (m_PathLossTableResetMethod == 0)
                {
                    m_exmInsts.WriteConfigured(":CORR:CSET:ALL:DEL");
                }
                else
                {
                    m_exmInsts.WriteConfigured(":CORR:CSET:ALL OFF");
                }
                m_exmInsts.WriteConfigured("*CLS");

                // Any nonzero m_resultDisplay turns both the display and the list-sequence result
                // display on, and zero turns both off, in a single combined command.
                if (m_resultDisplay != 0)
                {
                    m_exmInsts.WriteConfigured("DISP:ENAB 1;:LSEQ:RES:DISP 1");
                }
                else
                {
                    m_exmInsts.WriteConfigured("DISP:ENAB 0;:LSEQ:RES:DISP 0");
                }

                // set 10MHz reference if VXT
                if (m_model == InstrumentModel.VXT)
                {
                    // Exceptions from the VXT reference, sync and latch commands are caught and
                    // dropped, so a failure in this block does not stop the rest of the preset.
                    try
                    {
                        m_exmInsts.Inst(0).Write(":ROSC:SOUR:TYPE SENS");
                        m_exmInsts.Inst(0).Write("ROSC:EXT:FREQ 10000000");
                        // The fifth instrument (index 4) gets the same reference settings only
                        // when more than four instruments are present.
                        if (m_exmInsts.InstCount > 4)
                        {
                            m_exmInsts.Inst(4).Write(":ROSC:SOUR:TYPE SENS");
                            m_exmInsts.Inst(4).Write("ROSC:EXT:FREQ 10000000");
                        }
                        m_exmInsts.Inst(0).Write("SOUR:SYNC:RTS:STAT 1");

                        //MSMT5GWIFIQC-134360 reset the test speed for VxT equipment after ":SYST:PRES" call
                        resetTestSpeedFlag();

                        //MSMT5GWIFIQC-1809 set Clip FE Gain for VxT, FW Image must be at least 1.9.31.   
                        if (g_fwVersion > 1931)
                        {
                            // The latch is written only when g_fwVersion is above 1931. An
                            // m_wlanclipfegain above zero writes value 1, and zero or below writes
                            // 0.
                            if (m_wlanclipfegain > 0)
                            {
                                m_exmInsts.Inst(0).Write("SERVice:PRODuction:LATCh:SELect \"Receiver ClipFeGainState\"");
                                m_exmInsts.Inst(0).Write("SERVice:PRODuction:LATCh:VAL 1");
                            }
                            else
                            {
                                m_exmInsts.Inst(0).Write("SERVice:PRODuction:LATCh:SELect \"Receiver ClipFeGainState\"");
                                m_exmInsts.Inst(0).Write("SERVice:PRODuction:LATCh:VAL 0");
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                bSkipPortCorrAssignment = false;
                if (m_model == InstrumentModel.VXT)
                {
                    xSA.Write("FEED:RF:PORT RFIN");
                    xSA.Write("FEED:RF:PORT:OUTP RFOut");
                }
                // Calibration runs only when m_iscalNeeded is 1. With WLAN active or a VXT it goes
                // through WlanSystemCalibrateAll; otherwise an alignment starts only if
                // AlignmentRequired reports one is needed.
                if (IsWlanActivated() || m_model == InstrumentModel.VXT)
                {
                    if (m_iscalNeeded == 1)
                    {
                        if(m_iscalNeeded == 1)
                        {
                            WlanSystemCalibrateAll();
                        }
                    }
                }
                else
                {
                    if (m_iscalNeeded == 1)
                    {
                        if (AlignmentRequired())
                        {
                            if (m_model == InstrumentModel.EXM || m_model == InstrumentModel.VXT || m_model == InstrumentModel.UXM)
                            {
                                // Only execute Partial Alignment
                                xSA.Write("CAL:NPEN");
                            }
                            else
                            {
                                xSA.Write("CAL:ALL");
                                // A full alignment on the remaining models also starts a timer
                                // with an interval of 40000 ms (40 s), whose Elapsed event is
                                // handled by AlignmentTimer_Elapsed.
                                AlignmentTimer = new System.Timers.Timer();
                                AlignmentTimer.Elapsed += new System.Timers.ElapsedEventHandler(AlignmentTimer_Elapsed);
                                AlignmentTimer.Interval = 40000;
                                AlignmentTimer.Enabled = true;
                            }
                            // While this flag is set, Opc answers 0 for models other than EXM, VXT
                            // and UXM. For those three models it queries the instrument until the
                            // alignment bit clears.
                            bAlignmentInProgress = true;
                        }
                    }
                }

                // EXTC routes through MPAD and uses m_TalvavanPort for both the input port name
                // and the output bitmap. Models other than EXTC, EXM, VXT and UXM get LSEQ
                // attenuation set to 8, followed by INIT.
                if (m_model == InstrumentModel.EXTC)
                {
                    xSA.Write("MPAD ON");
                    xSA.Write("FEED:RF:PORT RFIN");
                    xSA.Write("FEED:RF:PORT:OUTP RFOut");
                    xSA.Write("MPAD:PORT:INP " + getPortName(m_TalvavanPort, false));
                    xSA.Write("MPAD:PORT:OUTP:BITM " + getPortBitmap(m_TalvavanPort));
                }
                else if (m_model != InstrumentModel.EXM && m_model != InstrumentModel.VXT && m_model != InstrumentModel.UXM)
                {
                    // preselector does not exist with EXM and VXT
                    // to protect from minimum power
                    xSA.Write("LSEQ:POW:ATT 8");
                    xSA.Write("INIT");
                }
            }

            // Shared tail for every non-PXA model: the cached units, a one-entry segment list and
            // the WLAN, MIMO and waveform caches are reset here. For example, centerFreq 1000.0e6
            // is 1 GHz, iqRate 10000000 is ten million, and iqCount 20000 at that rate spans 2 ms.
            freqUnits = "HZ";
            freqUnitsMultiplier = 1;
            //CL0SWIT-1326 Make sure to reset cached segment duration for the first segment to the default value of 1ms
            Array.Resize(ref listSegmentDuration, 1);
            listSegmentDuration[0] = 1.0e-3;
            timeUnits = "MS";
            timeUnitsMultiplier = 1e-3;
            freqUnits = "HZ";
            freqUnitsMultiplier = 1;
            relativePowerUnits = "DBC";
            absolutePowerUnits = "DBM";
            Array.Resize(ref listSegmentDuration, 1); // Just a single element for LTE-TDD
            listSegmentDuration[0] = 1.0e-3;
            Array.Resize(ref listSegmentRLevl, 0);
            Array.Resize(ref listSegmentOperation, 1);
            listSegmentOperation[0] = 1;
            Array.Resize(ref listMeasOffset, 1);
            listMeasOffset[0] = 250.0e-6;
            Array.Resize(ref listMeasDuration, 1);
            listMeasDuration[0] = 500.0e-6;
            Array.Resize(ref listSegmentFrequencyCenter, 1);
            listSegmentFrequencyCenter[0] = 1000.0e6;
            listSegmentCount = 1;
            centerFreq = 1000.0e6;
            refLevel = 30.0;
            dwellTime = 500.0e-6;
            measSampleCount = 1;
            bandWidth = 10e6;
            Waveform = "CW";
            trigType = "FREE run";
            iqRate = 10000000;
            iqCount = 20000;
            IQFormat = 0;
            // Inits for WLAN
            for (int port = 1; port < m_wlanSensePorts.Length; ++port)
            {
                m_wlanSensePorts[port].SetActiveMask(0);
                m_wlanSourcePorts[port].SetActiveMask(0);
            }
            generatorRepeatCount = 0;
            m_useB2HWFix = false;

            m_wlanSenseParameters = "";
            m_senseAverageCount = new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            m_sourceStreamCount = 1;
            m_wlanSourceArbEnumWfmParameter = "";

            //mimo variable
            senseMimoActive = false;
            senseMimoSyncReconf = false;
            lastTestRx = false;
            lastTestTx = false;
            dutIndex_old = 0;
            dut_port_mask_old = 0;
            nStreams_old = 0;
            std_old = "";
            bWlanSourceListSweepCount = false;

            //WLAN EHT MU
            waveformSampleRate = new System.Collections.Generic.Dictionary<string, double>();
            // New dictionaries replace the old ones, so every cached sample rate, sample size and
            // segment-mode entry is dropped.
            waveformSampleSize = new System.Collections.Generic.Dictionary<string, int> ();
            m_wlanSenseListModeSequenceConfigWithSegModeDic = new Dictionary<int, int>();

            for (int nIndex = 0; nIndex < m_SenseStreamCounts.Length; nIndex++)
            {
                m_SenseStreamCounts[nIndex] = 1;
                m_PreviousSenseStreamCounts[nIndex] = 1;
            }
            for (int nIndex = 0; nIndex < m_wlanRepeatCount.Length; nIndex++)
            {
                m_wlanRepeatCount[nIndex] = 0;
                m_wlanTrigTypes[nIndex] = TrigType.CONT;
            }
            for (int nIndex = 0; nIndex < m_wlanConfigSmaskTables.Length; nIndex++)
            {
                m_wlanConfigSmaskTables[nIndex] = "";
            }
            // Exactly 17 correction tables are reset, so wlanCorrectTablesForFW must hold at least
            // 17 non-null entries.
            for (int nIndex = 0; nIndex < 17; nIndex++)
            {
                wlanCorrectTablesForFW[nIndex].Reset();
            }

            newltfTestNode = false;
            sclRateNew = false;
            m_wlanSubCarrierSpacingAdjustRateNew = false;
            m_wlanevmIqCompensation = m_wlanevmIqCompensationFromIniFile;
            // Put Analyzer in Init Continuous Off mode
            if (m_model == InstrumentModel.UXM)
            {
                // UXM ends with continuous initiation off on xSA alone and returns early. Every
                // other non-PXA model sends it through WriteConfigured.
                xSA.Write("init:cont off");
                return;
            }
            m_exmInsts.WriteConfigured("init:cont off");
        }

        /// <summary>
        /// Returns the SCPI version number of the interceptor
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:SYSTem:VERSion?")]
        public string SystemVersion(string tech = "")
        {
            bTrigArmedOnLastCommand = false;
            // The comparison is exact and case-sensitive. WLAN gets the fixed string 2.0, TD-SCDMA
            // gets m_TDSCDMA_SCPIVersion, and any other text, including the empty default, gets
            // m_SCPIVersion.
            if (tech == "WLAN")
            {
                return "2.0";
            }
            else if (tech == "TD-SCDMA")
            {
                return m_TDSCDMA_SCPIVersion;
            }
            return m_SCPIVersion;
        }

        /// <summary>
        /// Returns the file version of the executing assembly. The tech argument is accepted but
        /// has no effect on the result.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:SYSTem:INSTrument:VERSion?")]
        public string SystemInstrumentVersion(string tech = "")
        {
            bTrigArmedOnLastCommand = false;
            Assembly n_assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo n_FileVersionInfo = FileVersionInfo.GetVersionInfo(n_assembly.Location);
            string versionFile = n_FileVersionInfo.FileVersion;
            return versionFile;
        }

        /// <summary>
        /// Answers 0 while an alignment started by SystemPreset is still in progress and 1
        /// otherwise, so a caller can poll it until it returns 1. This handler does not clear
        /// bTrigArmedOnLastCommand.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:SYSTem:OPC?")]
        public int Opc()
        {
            // verify whether calibration is being run on the instrument
            if (bAlignmentInProgress)
            {
                if(m_model == InstrumentModel.EXM || m_model == InstrumentModel.VXT || m_model == InstrumentModel.UXM)
                {
                    xSA.Write("STAT:OPER:COND?");
                    // The reply is parsed as an integer, and a set bit 0 is taken to mean the
                    // alignment is still running. For example, a reply of 1 returns 0 and keeps
                    // the flag set, while a reply of 0 clears bAlignmentInProgress and returns 1,
                    // so later calls skip the query. A reply that int.Parse cannot read throws out
                    // of Opc.
                    int operations = int.Parse(xSA.Read());
                    if ((operations & 1) > 0)
                        return 0;
                    else
                    {
                        bAlignmentInProgress = false;
                        return 1;
                    }
                }
                else
                    return 0;
            }
            else if(bIsArbSourceChanged)
            {
                // The flag is cleared first, then *OPC? waits for the instrument, and a further
                // m_arbSourceSettlingDelayMs milliseconds pass before 1 is returned, so the delay
                // is paid once per change. An alignment in progress takes priority over this
                // branch.
                bIsArbSourceChanged = false;
                xSA.Write("*OPC?");
                xSA.Read();
                Thread.Sleep(m_arbSourceSettlingDelayMs);
                return 1;
            }

            // if calibration is not running, set SA OPC to done
            return 1;
        }


        /// <summary>
        /// Returns identification of insturment
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("*IDN?")]
        public string Identification()
        {
            // PXA returns the analyzer identity, a semicolon, the second instrument's identity
            // when isSASGConfig is set (otherwise nothing), another semicolon and the assembly
            // file version. Without the second instrument, the result therefore has two adjacent
            // semicolons.
            if (m_model == InstrumentModel.PXA)
            {
                xSA.Write("*IDN?");

                Assembly n_assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo n_FileVersionInfo = FileVersionInfo.GetVersionInfo(n_assembly.Location);
                string versionFile = n_FileVersionInfo.FileVersion;

                // Newlines are removed from each identity reply so the joined string stays on one
                // line.
                string PXAInst = xSA.Read().Replace("\n", "") + ";";

                string SASGInst = string.Empty;

                if (isSASGConfig)
                {
                    m_exmInsts.Inst(1).Write("*IDN?");
                    SASGInst = m_exmInsts.Inst(1).Read().Replace("\n", "");                   
                }

                PXAInst = PXAInst + SASGInst + ";" + versionFile;

                return PXAInst;
            }
            // On other models, the source power is read and written back with a 0.01 nudge before
            // *IDN? is answered, and the sign of that nudge flips on every call.
            xSA.Write(":SOUR:POW?");
            double qcmPower = double.Parse(xSA.Read(), System.Globalization.CultureInfo.InvariantCulture);

            // The offset is only assigned at 0 and -150; at any other power it keeps the sign left
            // by the previous call. For example, at 0.0 the offset becomes -0.01, so -0.01 is
            // written and the offset flips to +0.01. On the next call -0.01 matches neither case,
            // so -0.01 + 0.01 = 0.0 is written and the offset flips back to -0.01.
            if (qcmPower == 0.0)
            {
                srcPowerOffset = -0.01;
            }
            else
            {
                // At -150 the offset becomes +0.01, so -149.99 is written, and the next call adds
                // the flipped -0.01 to return to -150.
                if (qcmPower == -150)
                {
                    srcPowerOffset = 0.01;
                }
            }

            qcmPower = qcmPower + srcPowerOffset;
            srcPowerOffset = -srcPowerOffset;

            xSA.Write(":SOUR:POW " + qcmPower.ToString());

            xSA.Write("*IDN?");
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string versionFile1 = fileVersionInfo.FileVersion;
            string idn = xSA.Read().Replace("\n", "") + ";" + versionFile1;
            return idn;
        }


        /// <summary>
        /// Sets the Absolute power units
        /// </summary>
        /// <remarks>
        /// Parameters
        /// ----------
        /// units  (String): DBM  means value is power corresponding to 1mW 
        ///
        /// Notes
        /// ------
        /// This is just used to cache the units, so they can be used by other commands. It is not
        /// used to set instrument setting. 
        ///
        /// </remarks>
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:POWer:ABSolute")]
        public void UnitPowerAbsolute(String units)
        {
            bTrigArmedOnLastCommand = false;

            // Only DBM, in any letter case, is stored. Any other text leaves absolutePowerUnits
            // unchanged and raises no error, and a null string throws from ToUpper.
            if (units.ToUpper() == "DBM")
            {
                absolutePowerUnits = "DBM";
                return;
            }
        }

        /// <summary>
        /// Reports the cached absolute power unit without querying the instrument.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:POWer:ABSolute?")]
        public String UnitPowerAbsolute()
        {
            bTrigArmedOnLastCommand = false;
            return absolutePowerUnits;
        }

        /// <summary>
        /// Sets the relative power units
        /// </summary>
        /// <remarks>
        /// Parameters
        /// ----------
        /// units  (String): DBC   means value is power in dB relative to carrier.
        ///
        /// Notes
        /// ------
        /// This is just used to cache the units, so they can be used by other commands. It is not
        /// used to set instrument setting. 
        ///
        /// </remarks>
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:POWer:RELative")]
        public void UnitPowerRelative(String units)
        {
            bTrigArmedOnLastCommand = false;
            // Same pattern as the absolute unit: only DBC, in any letter case, is stored, and
            // other text is ignored.
            if (units.ToUpper() == "DBC")
            {
                relativePowerUnits = "DBC";
                return;
            }
        }

        /// <summary>
        /// Reports the cached relative power unit without querying the instrument.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:POWer:RELative?")]
        public String UnitPowerRelative()
        {
            bTrigArmedOnLastCommand = false;
            return relativePowerUnits;
        }

        /// <summary>
        /// Sets the time units
        /// </summary>
        /// <remarks>
        /// Parameters
        /// ----------
        /// units  (String): MS means value is time in millisecond 
        ///                  US means value is time in microsecond, 
        ///
        /// Notes
        /// ------
        /// This is just used to cache the units, so they can be used by other commands. It is not
        /// used to set instrument setting. 
        ///
        /// </remarks>        
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:TIME")]
        public void UnitTime(String units)
        {
            bTrigArmedOnLastCommand = false;
            // MS and US, in any letter case, set the unit name and its multiplier in seconds per
            // unit: 1e-3 for MS and 1e-6 for US. Any other text leaves both unchanged, so the name
            // and the multiplier always change together.
            if (units.ToUpper() == "MS")
            {
                timeUnits = "MS";
                timeUnitsMultiplier = 1e-03;
                return;
            }
            if (units.ToUpper() == "US")
            {
                timeUnits = "US";
                timeUnitsMultiplier = 1e-06;
                return;
            }
        }

        /// <summary>
        /// Reports the cached time unit name only. The matching scale stays in timeUnitsMultiplier.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:TIME?")]
        public String UnitTime()
        {
            bTrigArmedOnLastCommand = false;
            return timeUnits;
        }

        /// <summary>
        /// Sets the frequency units
        /// </summary>
        /// <remarks>
        /// Parameters
        /// ----------
        /// units  (String): HZ means value is frequency in Hz 
        ///                  MHZ means value is frequency in MHz, 
        ///
        /// Notes
        /// ------
        /// This is just used to cache the units, so they can be used by other commands. It is not
        /// used to set instrument setting. 
        ///
        /// </remarks>        
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:FREQuency")]
        public void UnitFrequency(String units)
        {
            bTrigArmedOnLastCommand = false;
            // HZ sets a multiplier of 1 and MHZ sets 1e+6, the number of hertz per unit. For
            // example, 2400 times the MHZ multiplier is 2.4e9 Hz. Unknown text leaves both fields
            // as they were.
            if (units.ToUpper() == "HZ")
            {
                freqUnits = "HZ";
                freqUnitsMultiplier = 1;
                return;
            }
            if (units.ToUpper() == "MHZ")
            {
                freqUnits = "MHZ";
                freqUnitsMultiplier = 1e+6;
                return;
            }
        }

        /// <summary>
        /// Reports the cached frequency unit without querying the instrument.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:UNIT:FREQuency?")]
        public String UnitFrequency()
        {
            bTrigArmedOnLastCommand = false;
            return freqUnits;
        }


        #region Path Loss Translation Unit

        /// <summary>
        /// Creates an empty path-loss table under the given name. With m_setAuxAsDownlink at 1,
        /// names containing Aux map to 'DownlinkLosses' and other names containing Downlink map to
        /// 'AuxDownlinkLosses'. For example, 'AuxDownlinkLosses' contains Aux and so becomes
        /// 'DownlinkLosses'.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:MMEMory:STORe:CORRection")]
        public void StoreCorrection(String name)
        {
            bTrigArmedOnLastCommand = false;

            if (m_setAuxAsDownlink == 1 && name.Contains("Aux"))
            {
                name = "'DownlinkLosses'";
            }
            else if (m_setAuxAsDownlink == 1 && name.Contains("Downlink"))
            {
                name = "'AuxDownlinkLosses'";
            }

            pathLossTables.Add(new PathLossTable { Name = name });
        }

        /// <summary>
        /// Appends frequency and loss pairs to a stored table and writes the whole accumulated list
        /// to two correction sets on the analyzer. The table must already exist, and its direction
        /// should already be set, because the set numbers, the direction word and on VXT and UXM
        /// the port all come from it.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:MMEMory:ADD:CORRection")]
        public void AddCorrection(String name, double[] offsetAndLosslist)
        {
            try
            {
            // The name mapping here differs from the other table commands. When m_setAuxAsDownlink
            // is 0, data for an Aux name is dropped. When it is 1, Aux data goes to
            // 'DownlinkLosses', and data for a Downlink-named table is dropped.
            if (m_setAuxAsDownlink == 0 && name.Contains("Aux"))
            {
                return;
            }

            if (m_setAuxAsDownlink == 1 && name.Contains("Aux"))
            {
                name = "'DownlinkLosses'";
            }
            else if (m_setAuxAsDownlink == 1 && name.Contains("Downlink"))
            {
                return;
            }

            bTrigArmedOnLastCommand = false;

            // The list holds alternating frequency and loss values, so an odd count means one pair
            // is incomplete, and the command fails with an exception.
            if (offsetAndLosslist.Length % 2 != 0)
            {
                throw new ArgumentException("Number of offsets does not match number of frequencies.");
            }
            // Indexing by name requires the table created by StoreCorrection. New values are
            // appended, so repeated calls build one growing list.
            pathLossTables[name].OffsetAndLossList.AddRange(offsetAndLosslist);

            string rxCSNumber = "";
            string txCSNumber = "";
            string rxDirection = "";
            // EXTC addresses its correction sets under the MPAD prefix, and every other model uses
            // CORR:CSET.
            string corrType = "CORR:CSET";
            if (m_model == InstrumentModel.EXTC)
            {
                corrType = "MPAD:CORR:CSET";
            }

            // Sense tables take sets 1 and 3 with direction ANAL. Source tables take sets 2 and 4
            // unless some table already holds set 2, in which case they take 5 and 6. For example,
            // a first source table gets set 2, and a second source table added while the first
            // still exists gets set 5.
            if (pathLossTables[name].Direction == CorrDirection.SENSE)
            {
                rxCSNumber = "1";
                pathLossTables[name].CSet = 1;
                txCSNumber = "3";
                rxDirection = " ANAL";
            }
            else if (pathLossTables[name].Direction == CorrDirection.SOURCE)
            {
                if (!pathLossTables.ContainsCSet(2))
                {
                    rxCSNumber = "2";
                    txCSNumber = "4";
                    pathLossTables[name].CSet = 2;
                }
                else
                {
                    rxCSNumber = "5";
                    pathLossTables[name].CSet = 5;
                    txCSNumber = "6";
                }

                rxDirection = " SOUR";
            }
            int portConfigNumber = 0;

            // Most models use m_TalvavanPort, last set by SenseRoutePortClose. VXT uses 1 for
            // sense and, for source, 3 when the name contains Aux and 2 otherwise. UXM uses 1 for
            // sense and, for source, 3 when m_uxmSourcePort is 3 and 1 otherwise.
            if ((m_model != InstrumentModel.VXT) && (m_model != InstrumentModel.UXM))
            {
                portConfigNumber = m_TalvavanPort;
            }
            else if (m_model == InstrumentModel.VXT)
            {

                if (pathLossTables[name].Direction == CorrDirection.SENSE)
                {
                    portConfigNumber = 1;
                }
                else if (pathLossTables[name].Direction == CorrDirection.SOURCE)
                {
                    if (name.Contains("Aux"))
                        portConfigNumber = 3;
                    else
                        portConfigNumber = 2;
                }
            }
            else if (m_model == InstrumentModel.UXM)
            {

                if (pathLossTables[name].Direction == CorrDirection.SENSE)
                {
                    portConfigNumber = 1;
                }
                else if (pathLossTables[name].Direction == CorrDirection.SOURCE)
                {
                    if(m_uxmSourcePort == 3)
                        portConfigNumber = 3;
                    else
                        portConfigNumber = 1;
                }
            }
            
            // A port number still at 0, for example a VXT table with no direction, stops the
            // command with an exception before anything is written to the instrument.
            if (portConfigNumber == 0)
                throw new Exception("Path Loss Table has not been assigned a valid port");

            // Data is sent once the list holds at least one pair, and each call resends the entire
            // list. For example, after adding 1e9,-2 and then 2e9,-3, the second call writes
            // 1000000000,-2,2000000000,-3 to both sets.
            if (pathLossTables[name].OffsetAndLossList.Count >= 2)
            {
                string freqPoints = String.Join(",", pathLossTables[name].OffsetAndLossList);
                xSA.Write(corrType + rxCSNumber + ":DATA " + freqPoints);
                xSA.Write(corrType + txCSNumber + ":DATA " + freqPoints);
            }
            xSA.Write(corrType + rxCSNumber + " ON");
            // Unless port assignment was turned off through QCOM:MMEMory:CORRection:IGNore, the
            // first set is tied to the chosen port, and every model except VXT also gets the
            // port-direction command.
            if (!bSkipPortCorrAssignment)
            {
                xSA.Write(corrType + rxCSNumber + ":RF:PORT " + getPortName(portConfigNumber, false));
                if (m_model != InstrumentModel.VXT)
                {
                    xSA.Write(corrType + rxCSNumber + ":RF:PORT:" + getPortName(portConfigNumber, false) + rxDirection);
                }
            }
            
            // When port assignment is on, the second set is tied to port 2 on non-VXT models and
            // to the chosen port on VXT. It is then switched to STAT OFF after being enabled, so
            // only the first set stays active.
            xSA.Write(corrType + txCSNumber + " ON");
            if (!bSkipPortCorrAssignment)
            {
                if (m_model != InstrumentModel.VXT)
                {
                    xSA.Write(corrType + txCSNumber + ":RF:PORT " + getPortName(2, false));
                    xSA.Write(corrType + txCSNumber + ":RF:PORT:" + getPortName(2, false) + rxDirection);
                }
                else
                {
                    xSA.Write(corrType + txCSNumber + ":RF:PORT " + getPortName(portConfigNumber, false));
                }
            }
            xSA.Write(corrType + txCSNumber + ":STAT OFF");
            }
            catch(Exception e)
            {
                throw;
            }
        }


        /// <summary>
        /// Answers YES or NO depending on whether a cached table exists under the name, after the
        /// same Aux and Downlink swap that StoreCorrection applies. The instrument is not queried.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:MMEMory:DIRectory:CORRection")]
        [Agilent.Interceptor.Framework.Intercept("QCOM:MMEMory:DIRectory:CORRection?")]
        public String DirCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;

            if (m_setAuxAsDownlink == 1 && name.Contains("Aux"))
            {
                name = "'DownlinkLosses'";
            }
            else if (m_setAuxAsDownlink == 1 && name.Contains("Downlink"))
            {
                name = "'AuxDownlinkLosses'";
            }

            if (pathLossTables.Exists(name))
                return "YES";
            else
                return "NO";
        }

        /// <summary>
        /// Uses the same Aux and Downlink name swap as StoreCorrection, so it removes the table
        /// that StoreCorrection created for the same name.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:MMEMory:DELete:CORRection")]
        public void DeleteCorrection(string name)
        {
            bTrigArmedOnLastCommand = false;
            // Only the cached table is removed. No instrument command is sent.
            if (m_setAuxAsDownlink == 1 && name.Contains("Aux"))
            {
                name = "'DownlinkLosses'";
            }
            else if (m_setAuxAsDownlink == 1 && name.Contains("Downlink"))
            {
                name = "'AuxDownlinkLosses'";
            }
            pathLossTables.Delete(name);
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:SENSe:CORRection[:LOSS]")]
        public void SensePathLossCorrection(string tableName, int[] indexes)
        {
            bTrigArmedOnLastCommand = false;

            if (m_setAuxAsDownlink == 1 && tableName.Contains("Aux"))
            {
                tableName = "'DownlinkLosses'";
            }
            else if (m_setAuxAsDownlink == 1 && tableName.Contains("Downlink"))
            {
                tableName = "'AuxDownlinkLosses'";
            }

            // indexes must hold exactly two values, the DUT index and then the port index, and any
            // other count throws. A table name that does not exist is ignored without error. An
            // existing table is marked SENSE, which later leads AddCorrection to sets 1 and 3.
            if(indexes.Length == 2)
            {
                int dutIndex = indexes[0];
                int portIndex = indexes[1];
                if (pathLossTables.Exists(tableName))
                {
                    pathLossTables[tableName].Direction = CorrDirection.SENSE;
                    pathLossTables[tableName].PortIndex = portIndex;
                    pathLossTables[tableName].DutIndex = dutIndex;
                }
            }
            else
            {
                throw new Exception();
            }
        }

        [Agilent.Interceptor.Framework.Intercept("QCOM:SOURce:CORRection[:LOSS]")]
        public void SourcePathLossCorrection(string tableName, int[] indexes)
        {
            bTrigArmedOnLastCommand = false;

            if (m_setAuxAsDownlink == 1 && tableName.Contains("Aux"))
            {
                tableName = "'DownlinkLosses'";
            }
            else if (m_setAuxAsDownlink == 1 && tableName.Contains("Downlink"))
            {
                tableName = "'AuxDownlinkLosses'";
            }

            // Same two-value rule as the sense command. An existing table is marked SOURCE and
            // given the port index, which leads AddCorrection to sets 2 and 4, or 5 and 6.
            if (indexes.Length == 2)
            {
                int dutIndex = indexes[0];
                int portIndex = indexes[1];
                if (pathLossTables.Exists(tableName))
                {
                    pathLossTables[tableName].Direction = CorrDirection.SOURCE;
                    pathLossTables[tableName].PortIndex = portIndex;
                }
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Does not clear bTrigArmedOnLastCommand. The flag it sets is read by AddCorrection and
        /// cleared again by SystemPreset.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:MMEMory:CORRection:IGNore")]
        public void SkipPortCorrAssignment(String val)
        {
            // Only true in any letter case, or exactly 1, enables skipping. Every other value,
            // including yes or true with surrounding spaces, disables it.
            if ((val.ToLower() == "true") || (val == "1"))
            {
                bSkipPortCorrAssignment = true;
                return;
            }
            else
            {
                bSkipPortCorrAssignment = false;
                return;
            }
        }
    #endregion Path Loss Translation Unit

        /// <summary>
        /// BECL51-427 - To lookup and change port
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:SENSe:ROUTe:PORT:CLOSe")]
        public void SenseRoutePortClose(string fullText)
        {
            bTrigArmedOnLastCommand = false;
            List<int> PortList = new List<int>();
            try
            {
                // Ports are parsed from a channel list in parentheses. For example, (@1,5) gives
                // start 0 and a closing parenthesis at 5, so Substring(2, 3) yields 1,5, which
                // gives ports 1 and 5.
                if (fullText.Contains("@"))
                {
                    int start = fullText.IndexOf('(');
                    int length = fullText.IndexOf(')') - start;
                    string line = fullText.Substring(start + 2, length - 2);
                    Console.WriteLine(line);
                    string[] words = line.Split(',');
                    foreach (string word in words)
                    {
                        PortList.Add(Int32.Parse(word));
                    }
                }
                else
                {
                    // Text without @ selects port 1.
                    PortList.Add(1);
                }
            }
            catch
            {
                // Any exception while parsing also adds port 1, after whatever ports were already
                // parsed. For example, (@2,x) leaves the list as 2 and then 1.
                PortList.Add(1);
            }

            // EXTC parses the list but sends no routing and leaves m_TalvavanPort unchanged.
            if (m_model == InstrumentModel.EXTC)
                return;

            foreach (int portNum in PortList)
            {
                // Global port numbers map four to an instrument: (portNum - 1) / 4 is the
                // instrument index, and the local port runs from 1 to 4. For example, port 6 gives
                // instrument 1 and local port 6 - 4 = 2. Ports on instruments that are not present
                // are skipped.
                if (this.m_exmInsts.IsPresent((portNum - 1) / 4))
                {
                    int portConfigNumber = portNum - ((portNum - 1) / 4 * 4);
                    InstIo inst = this.m_exmInsts.Inst((portNum - 1) / 4);
                    if (inst.ModuleType == EXMModuleType.VXTHD)
                    {
                        // On a VXT half-duplex module, local ports 3 and 4 are not selected through
                        // FEED:RF:PORT. The input is fed from RFOut and the port is picked with
                        // HDUP:PORT:INP instead.
                        if (portConfigNumber == 3 || portConfigNumber == 4)
                        {
                            inst.Write(":FEED:RF:PORT RFOut");
                            inst.Write("HDUP:PORT:INP " + getPortName(portConfigNumber, false));
                        }
                        else
                        {
                            inst.Write("FEED:RF:PORT " + getPortName(portConfigNumber, false));
                        }
                    }
                    else
                    {
                        inst.Write("FEED:RF:PORT " + getPortName(portConfigNumber, false));
                    }
                    // m_TalvavanPort keeps the local port of the last present port in the list.
                    // For example, with (@1,6) and both instruments present it ends as 2, the
                    // value AddCorrection and the EXTC preset later use.
                    m_TalvavanPort = portConfigNumber;
                }
            }
            return;
        }
    }
}

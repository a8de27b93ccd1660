/*
 * Handles the WLAN sense-side remote commands for RaldaVio: routing and active-port masks,
 * per-port measurement switches, mask limit tables, analysis standard selection, and a CW power
 * and frequency-error measurement. Per-port commands walk a DUT port bit mask, map each set bit
 * either to a position in the parameter list or to a port number, and store the values in per-port
 * arrays shared with the rest of the class. The CW frequency-error commands must run in order: the
 * INITiate handler loads a one-acquisition list sequence into the shared seq object and arms the
 * trigger, and the FETCh and power-query handlers later read results out of seq. Most handlers
 * clear bTrigArmedOnLastCommand on entry, and only the list-sequencer branch of the CW INITiate
 * handler sets it true after arming. Errors that instrument calls report through a string are
 * queued on m_wlanScpiErrors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Agilent.Interceptor.Framework;
using Platform.Ext;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Returns the CW power measured by each active instrument of the sense port set at
        /// powIndex, reading the list-sequencer results that the INITiate handler armed. For each
        /// instrument it fetches results into the shared seq, passing 5 as the last argument, and
        /// queues any error text. On success it reads the ResultTxPower of the first analysis step
        /// of the first acquisition. m_lastFetchOk is overwritten on each pass, so afterwards it
        /// reflects only the last instrument. The status field is always 0 here. Example: mask 3
        /// with powers -10.5 and -11.2 gives "0,3,-10.5,-11.2".
        /// </summary>
        [Intercept("OBVIRO:WLAN:CALCulate:CW:POWer:AVERage?")]
        [Intercept("OBVIRO:WLAN:CALCulate[:FBWidth]:CW:POWer:AVERage?")]
        public string WlanCalculateCWPowerAverage(string fullText, int powIndex)
        {
            bTrigArmedOnLastCommand = false;

            StringBuilder sb = new StringBuilder();

            string respMeasPower = null;

            int status = 0;
            string strError = "";

            foreach (InstIo instIO in m_wlanSensePorts[powIndex].ActiveInsts)
            {
                ExtInstrument platInst = instIO.PlatformInst;
                int modNum = instIO.ModuleIndex;

                // Cleared before each call so that an earlier instrument's error text is not
                // pushed a second time.
                strError = "";
                m_lastFetchOk = platInst.GetListSequencerResults(seq, ref strError, 5);
                if (strError != "")
                {
    
                    m_wlanScpiErrors.PushError(strError);
                }
                if (m_lastFetchOk)
                {
                
                    // Only the first acquisition and its first analysis step are read, which
                    // matches the single-acquisition, single-step sequence that the INITiate
                    // handler builds.
                    var acq = seq.Acquisitions[0];
                    var res_acq = acq.Integrity;
                    var res_an = acq.AnalysisSteps[0].Integrity;

                    var anaInst = acq.AnalysisSteps[0];
                    var resultTxPower = anaInst.GetSpecificResult<ResultTxPower>();
                    respMeasPower += resultTxPower.Power.ToString();
                    respMeasPower += ",";
                }
            }
            
            // Each active instrument appends its power followed by a comma, and the last comma is
            // trimmed here. The reply is "status,activeMask,p1,p2,...". If no fetch succeeded,
            // respMeasPower is still null, and the power field is left empty.
            sb.AppendFormat("{0},{1},{2}", status, m_wlanSensePorts[powIndex].ActiveMask, (respMeasPower == null ? "" : respMeasPower.Substring(0, respMeasPower.Length - 1)));
            return (sb.ToString());
        }

        /// <summary>
        /// Starts a CW frequency-error measurement on each active instrument of the sense port set
        /// at initIndex, using the frequency and power stored for port index
        /// m_FreqErrorDutPortIndex. On PXA and MXG models the measurement runs to completion here
        /// with a swept analyzer and the counter marker, and the result goes to g_cwFreqError. On
        /// other models a list sequence is loaded and armed, and WlanFetchFreqError reads the
        /// result later.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:CW:INITiate")]
        public void WlanCWFreqErrorInit(string fullText, int initIndex)
        {
            bTrigArmedOnLastCommand = false;
            
            //analyzer always needs RF port reconfigure
            if (m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG)
            {
                // Port routing and the sense-direction correction table are set once, before any
                // instrument in the loop is configured.
                RFPortConfigurationSense(initIndex);
                CorrectionTableSwitch(initIndex, CorrDirection.SENSE);
            }

            foreach (InstIo instIO in m_wlanSensePorts[initIndex].ActiveInsts)
            {
                ExtInstrument platInst = instIO.PlatformInst;
                InstIo.SenseSettings_t settings = instIO.SenseSettings;

                //MXG - use analyzer
                if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
                {
                    // Each mode change is followed by an *OPC? query, so the next command is sent
                    // only after the instrument reports the previous one complete.
                    instIO.Write("INST:SEL SA");
                    instIO.Query("*OPC?");
                    instIO.Write("CONFigure:SANalyzer");
                    instIO.Query("*OPC?");
                    instIO.Write("init:cont off");
                    // Centers a 1 MHz span on the expected frequency with a 10 kHz bandwidth and
                    // turns on the frequency counter marker. Automatic attenuation is switched on
                    // and is then followed by a fixed attenuation of 6.
                    instIO.Write("freq:cent " + m_FreqErrorFreqs[m_FreqErrorDutPortIndex].ToString());
                    instIO.Write("freq:span 1e+6");
                    instIO.Write("band 10KHz");
                    instIO.Write("pow:att:auto on");
                    instIO.Write("pow:att 6");
                    instIO.Write("CALC:MARK:FCO ON ");
                    instIO.Write("init");
                    // The one-second wait gives the single sweep started by "init" time to run
                    // before the counter marker is read, because no *OPC? check is made here.
                    Thread.Sleep(1000);
                    string sFreqError = instIO.Query("CALC:MARK:FCO:X?");
                    Double dFreqError = Convert.ToDouble(sFreqError);
                    // The stored error is counted frequency minus expected frequency: a count of
                    // 2412001250 Hz against an expected 2412000000 Hz gives +1250.
                    g_cwFreqError = dFreqError - m_FreqErrorFreqs[m_FreqErrorDutPortIndex];
                }
                else
                {

                    // The shared seq is cleared so each INITiate leaves exactly one acquisition,
                    // which the fetch handlers read as Acquisitions[0].
                    seq.Acquisitions.Clear();
                    string triggerType = "IMMediate";

                    // A value of 1 in m_wlanXtalTriggerType selects the video trigger and 2
                    // selects RF burst. Any other value keeps immediate triggering.
                    if (m_wlanXtalTriggerType == 1)
                    {
                        triggerType = "VIDeo";
                    }
                    else if (m_wlanXtalTriggerType == 2)
                    {
                        triggerType = "RFBurst";
                    }

                    //for trigger level set to same as power 
                    double dwell = 0.010;
                    
                    // The trigger level follows the stored power plus an offset. Example: a power
                    // of -10 with an offset of -20 gives a trigger level of -30.
                    double dFreq = m_FreqErrorFreqs[m_FreqErrorDutPortIndex];
                    double dPower = m_FreqErrorPowers[m_FreqErrorDutPortIndex];
                    double dPowerTrigger = dPower + m_wlanXtalTriggerLevelOffset;

                    // Duration is the dwell times 1000, so the 0.010 dwell gives 10 for both the
                    // acquisition and its analysis step.
                    Platform.Ext.Acquisition acq = new Platform.Ext.Acquisition {
                        Number = 1,
                        Duration = dwell * 1000,
                        AvgCount = 1,
                        FreqChan = dFreq.ToString(),
                        Power = dPower,
                        InputTriggerType = triggerType,
                        InputTriggerLevel = dPowerTrigger,
                        InputTriggerDelay = 0,
                    };

                    // The step is tied to acq through its constructor and is also appended to
                    // acq.AnalysisSteps. The acquisition is then added to seq, so seq holds one
                    // acquisition with one step.
                    Platform.Ext.AnalysisStep step0 = new Platform.Ext.AnalysisStep(acq) {
                        Number = 1,
                        Power = dPower,
                        Duration = dwell * 1000,
                        MeasurementBitmap = 3
                    };
                    acq.AnalysisSteps.Add(step0);
                    seq.Acquisitions.Add(acq);
                    // The source-side sequencer is switched off before loading, so this sequence
                    // runs only on the analyzer side.
                    platInst.SequencerSettings.SourceSequencerEnabled = false;
                    string strError = "";
                    platInst.LoadSequence(seq, ref strError, m_destFilenameSuffix);
                    if (strError != "")
                    {
                        m_wlanScpiErrors.PushError(strError);
                    }
                    
                    // After the load, the center frequency of acquisition 1 is written again, and
                    // the trigger timeout is set to m_wlantriggertimeoutlen and enabled.
                    instIO.Write("LSEQ:ACQ1:SET:CNFR " + m_FreqErrorFreqs[m_FreqErrorDutPortIndex].ToString());
                    instIO.Write(":LSEQ:TIM:TRIG " + m_wlantriggertimeoutlen); //resample instead of repeat window timeout
                    instIO.Write(":LSEQ:TIM:TRIG:STAT 1");
                    strError = "";
                    platInst.ArmTrigger(ref strError);
                    if (strError != "")
                    {
                        m_wlanScpiErrors.PushError(strError);
                    }
                    // Set after arming, so the next command can tell that this one armed the
                    // trigger. The flag is set even when ArmTrigger reported an error.
                    bTrigArmedOnLastCommand = true;
                }
            }
        }

        /// <summary>
        /// Reads the list-sequencer result of the CW frequency-error sequence on each active
        /// instrument of the sense port set at initIndex. On PXA and MXG it returns at once,
        /// because WlanCWFreqErrorInit already measured and stored g_cwFreqError there, and the
        /// trigger flag is left unchanged. For every other model it fetches results into seq for
        /// each instrument and builds a "status,frequencyError" string from them.
        /// </summary>
        [Intercept("OBVIRO:WLAN:CW:FETCh")]
        public void WlanFetchFreqError(string fullText, int initIndex)
        {
            string strError = "";

            if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
            {
                return;
            }

            bTrigArmedOnLastCommand = false;

            foreach (InstIo instIO in m_wlanSensePorts[initIndex].ActiveInsts)
            {
                ExtInstrument platInst = instIO.PlatformInst;
                strError = "";
                platInst.GetListSequencerResults(seq, ref strError, 5);
                if (strError != "")
                {
                    m_wlanScpiErrors.PushError(strError);
                }

                // Bit 0 of the sequence-wide IntegritySummary forces the status to "1", whatever
                // the acquisition's own integrity is.
                bool overall = false;
                if ((seq.IntegritySummary & 1) > 0)
                {
                    overall = true;
                }
                
                string respMeasFreqError = "";
                var result = seq.Acquisitions[0].Integrity;
                // The status comes from the first acquisition's integrity, tested in priority
                // order. Bit 0 gives "1"; otherwise bit 1 gives "2"; otherwise any other bit
                // within the low ten bits (mask 1023) gives "-1"; otherwise the status is "0".
                // Example: integrity 6 has bit 1 set and yields "2", integrity 4 yields "-1", and
                // 1024 lies outside the mask and yields "0".
                if (((result & 1) > 0) || overall)
                {
                    respMeasFreqError += "1";
                }
                else if ((result & 2) > 0)
                {
                    respMeasFreqError += "2";
                }
                else if ((result & 1023) > 0)
                {
                    respMeasFreqError += "-1";
                }
                else
                {
                    respMeasFreqError += "0";
                }
                respMeasFreqError += ",";

                // When no phase-error result is attached to the first analysis step, the fixed
                // text 9.91e37 is appended in place of a frequency error.
                var phaseerror = seq.Acquisitions[0].AnalysisSteps[0].GetSpecificResult<ResultPhaseError>();

                if (phaseerror != null)
                {
                    respMeasFreqError += seq.Acquisitions[0].AnalysisSteps[0].GetSpecificResult<ResultPhaseError>().FreqError.ToString();
                }
                else
                {
                    respMeasFreqError += "9.91e37";
                }

            }
        }
           

        /// <summary>
        /// Defines which instruments serve the sense port set at pmasIndex for the given DUT port
        /// mask. VXT models use WlanRouteDefinePort_VXT and return, and all other models use
        /// WlanRouteDefinePort. Both routines receive false as the third argument and the same
        /// command name for error messages.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:ROUTe:PMASk")]
        [Intercept("OBVIRO:WLAN:SENSe:ROUTe[:PORT]")]
        public void WlanSenseRouteDefinePort(string fullText, int pmasIndex, int dut_port_mask, string[] inst_paths)
        {
            if (m_model == InstrumentModel.VXT)
            {
                WlanRouteDefinePort_VXT(dut_port_mask, inst_paths, false, m_wlanSensePorts[pmasIndex], "OBVIRO:WLAN:SENSe:ROUTe[:DEFINE][:PMASk]");
                return;
            }
            WlanRouteDefinePort(dut_port_mask, inst_paths, false, m_wlanSensePorts[pmasIndex], "OBVIRO:WLAN:SENSe:ROUTe[:DEFINE][:PMASk]");
        }

        /// <summary>
        /// Sets the active DUT port mask of the sense port set at pmasIndex and records it as the
        /// latest sense index and mask. dut_port_mask_sense_change is raised only when the same
        /// index is sent again with a different mask that equals m_wlamMaxMimoChannels or 1, and
        /// nothing here clears it. Example: after mask 3 on index 1, a new mask 1 on index 1 raises
        /// the flag, but a new mask 2 or a different index does not.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:PORT")]
        [Intercept("OBVIRO:WLAN:SENSe:PMASk")]
        public void WlanSensePort(string fullText, int pmasIndex, int dut_port_mask)
        {
            if (pmasIndex == latestPmaskIndex_Sense && dut_port_mask != latestDutPortMask_Sense) // Dut port mask 
            {
                if (dut_port_mask == m_wlamMaxMimoChannels || dut_port_mask == 1) // reset all analyzers
                {
                    dut_port_mask_sense_change = true;
                }
            }
            // The latest values are updated only after the comparison above, so the check always
            // compares against the previous call.
            latestPmaskIndex_Sense = pmasIndex;
            latestDutPortMask_Sense = dut_port_mask;

            WlanSetActivePortMask(dut_port_mask, m_wlanSensePorts[pmasIndex], "OBVIRO:WLAN:SENSe:PMASk");
        }

        [Intercept("OBVIRO:WLAN:SENSe:RESet[:PORT]")]
        [Intercept("OBVIRO:WLAN:SENSe:RESet[:PMASk]")]
        public void WlanSenseReset(int dut_port_mask)
        {
        }

        /// <summary>
        /// For each set bit of dut_port_mask, sets that port's modulation measurement switch from
        /// boolean text, taking parms in order. Values are stored by position among the set bits,
        /// not by port number: mask 0b101 with two values writes indices 0 and 1 for ports 1 and 3.
        /// A value that Str2Bool rejects queues a data-out-of-range error, and the loop moves on to
        /// the next bit.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:MODulation[:PMASk]")]
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:MODulation:PMASk")]
        public void WLanSenseConfigureModulation(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            int dutPort = 1;
            int dutIndex = 0;
            // Each pass tests the lowest bit and shifts right, so the loop ends once no higher
            // bits remain and a zero mask does nothing. parms must hold at least one value per set
            // bit, or indexing parms throws.
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x1) > 0)
                {
                    if (!Str2Bool(parms[dutIndex], ref m_wlanConfModulation[dutIndex]))
                    {
                        m_wlanScpiErrors.PushErrorDataOutOfRange("OBVIRO:WLAN:SENSe:CONFigure:MODulation " + parms[dutIndex]);
                    }
                    dutIndex++;
                }
                dut_port_mask >>= 1;
                dutPort++;
            }
        }

        /// <summary>
        /// Uses the same bit walk as the modulation handler and fills m_wlanConfigPower by set-bit
        /// position.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:POWer[:PMASk]")]
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:POWer:PMASk")]
        public void WLanSenseConfigurePower(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            int dutPort = 1;
            int dutIndex = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x1) > 0)
                {
                    if (!Str2Bool(parms[dutIndex], ref m_wlanConfigPower[dutIndex]))
                    {
                        m_wlanScpiErrors.PushErrorDataOutOfRange("OBVIRO:WLAN:SENSe:CONFigure:POWer: " + parms[dutIndex]);
                    }
                    dutIndex++;
                }
                dut_port_mask >>= 1;
                dutPort++;
            }
        }

        /// <summary>
        /// Only clears the trigger-armed flag. The mask and parameters are accepted without being
        /// stored.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:EFRequency[:PMASk]")]
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:EFRequency:PMASk")]
        public void WLanSenseConfigureEFrequency(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
        }

        /// <summary>
        /// Uses the same bit walk as the power handler and fills m_wlanConfigSmask by set-bit
        /// position.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:SMASk[:PMASk]")]
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:SMASk:PMASk")]
        public void WLanSenseConfigureSmask(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            int dutPort = 1;
            int dutIndex = 0;
            // The whole mask is saved before the loop, because the loop shifts dut_port_mask down
            // to zero.
            m_WlanSmaskPmask = dut_port_mask;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x1) > 0)
                {
                    if (!Str2Bool(parms[dutIndex], ref m_wlanConfigSmask[dutIndex]))
                    {
                        m_wlanScpiErrors.PushErrorDataOutOfRange("OBVIRO:WLAN:SENSe:CONFigure:SMASk: " + parms[dutIndex]);
                    }
                    dutIndex++;
                }
                dut_port_mask >>= 1;
                dutPort++;
            }
        }

        /// <summary>
        /// Fills m_wlanConfigObw by set-bit position in the same way as the other boolean handlers.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:OBW[:PMASk]")]
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:OBW:PMASk")]
        public void WLanSenseConfigureObw(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            int dutPort = 1;
            int dutIndex = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x1) > 0)
                {
                    if (!Str2Bool(parms[dutIndex], ref m_wlanConfigObw[dutIndex]))
                    {
                        m_wlanScpiErrors.PushErrorDataOutOfRange("OBVIRO:WLAN:SENSe:CONFigure:OBW " + parms[dutIndex]);
                    }
                    dutIndex++;
                }
                dut_port_mask >>= 1;
                dutPort++;
            }
        }

        
        /// <summary>
        /// Selects a stored custom spectral mask limit table for each set port. Unlike the boolean
        /// handlers, the name is taken by set-bit position but stored by port number (index dutPort
        /// - 1): mask 0b100 with {"'T1'"} stores "T1" at index 2. A name that matches a table
        /// stored by wlanStoreSmaskLimitTable is kept. "NONE" in any letter case clears the entry
        /// to an empty string, and any other name queues a data-out-of-range error.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:SMASk:TABLe:PMASk")]
        [Intercept("OBVIRO:WLAN:SENSe:CONFigure:SMASk:TABLe[:PMASk]")]
        public void wLanSenseConfigureSmaskLimitTable(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            int dutPort = 1;
            int dutIndex = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x1) > 0)
                {
                    // Quotes are removed from parms in place, in the same way that the store
                    // handler strips them from table names, so the quoted and unquoted forms find
                    // the same table.
                    parms[dutIndex] = parms[dutIndex].Replace("'", "");
                    if (customMaskTables.Contains(parms[dutIndex]))
                    {
                        m_wlanConfigSmaskTables[dutPort - 1] = parms[dutIndex];
                    }
                    else if (parms[dutIndex].ToUpper() == "NONE")
                    {
                        m_wlanConfigSmaskTables[dutPort - 1] = "";
                    }
                    else
                    {
                        m_wlanScpiErrors.PushErrorDataOutOfRange("OBVIRO:WLAN:SENSe:CONFigure:SMASk:TABLE[:PMASK] " + parms[dutIndex]);
                    }
                    dutIndex++;
                }
                dut_port_mask >>= 1;
                dutPort++;
            }
        }

        /// <summary>
        /// Stores a named custom mask table of flat offset and limit values, which the SMASk:TABLe
        /// handler can later select by name. Fewer than six values throws ArgumentException before
        /// anything is added. Quotes are stripped from the name first, and after the table is added
        /// the collection is indexed by that name to append the values.
        /// </summary>
        [Intercept("OBVIRO:WLAN:MEMory:STORe:SMASk:LIMit")]
        public void wlanStoreSmaskLimitTable(string name, double[] offsetAndLimitlist)
        {
            bTrigArmedOnLastCommand = false;

            if (offsetAndLimitlist.Length < 6)
            {
                throw new ArgumentException("Offset and Limit list must contain at least 6 values (2 mask segments).");
            }
            name = name.Replace("'", "");

            customMaskTables.Add(new CustomMaskTable
            {
                Name = name
            });
            customMaskTables[name].OffsetAndLimitList.AddRange(offsetAndLimitlist);
        }

        /// <summary>
        /// Parses pairs of standard name and stream count, then configures analyzer demodulation
        /// for the ports in dut_port_mask. It marks the sense method as Param and sets
        /// senseMimoSyncReconf. PXA models handle only a single-port mask, through the first
        /// instrument of m_exmInsts. Other models walk each set bit and address the module that
        /// serves that DUT port.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:PARameters:PMASk")]
        [Intercept("OBVIRO:WLAN:SENSe:PARameters")]
        [Intercept("OBVIRO:WLAN:SENSe:PARameters[:PMASk]")]
        public void WlanSenseParameters(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;

            m_wlanWlanSenseMethod = WlanSenseMethod.Param;
            senseMimoSyncReconf = true;

            // Holds up to 32 standard names, one per pair; entries left null are skipped below.
            string[] wlanSenseEnumStds = new string[32];

            try
            {
                    int i = 0;
                    // parms alternate name and stream count, so pair j reads parms[2j] and
                    // parms[2j+1]. Parsing stops at the first exception, which the empty catch
                    // swallows, and the pairs already read are kept. Example:
                    // {"'AX80'","2","'AC80'","1"} fills names 0 and 1 with counts 2 and 1, then
                    // stops at j = 2 when parms[4] is past the end. A count that fails int.Parse
                    // also stops parsing, after its name was stored.
                    for (int j = 0; j < parms.Length; j++)
                    {
                        wlanSenseEnumStds[j] = parms[i];
                        m_SenseStreamCounts[j] = int.Parse(parms[i + 1]);
                        i += 2;
                    }
            }
                catch
                { }

            for (int j = 0; j < wlanSenseEnumStds.Length; j++)
            {
                if (wlanSenseEnumStds[j] != null)
                {
                    //b35765
                    wlanSenseEnumStds[j] = wlanSenseEnumStds[j].Replace("'", "");

                    // After the quotes are removed, m_senseOFDMA[j] is true for any name
                    // containing "OFDMA" (case-sensitive) and false otherwise.
                    if (wlanSenseEnumStds[j].Contains("OFDMA"))
                    {
                        m_senseOFDMA[j] = true;                        
                    }
                    else
                    {
                        m_senseOFDMA[j] = false;
                    }
                }
            }

            int stdIndex = 0;
            int portNum = 1;

            if (m_model == InstrumentModel.PXA) //currently only PXA SU update
            {
                // Only masks with exactly one of the four lowest bits set are handled, and they
                // always use the first parsed name and count, whichever bit is set. Any other mask
                // does nothing on PXA.
                if (dut_port_mask == 1 || dut_port_mask == 2 || dut_port_mask == 4 || dut_port_mask == 8)
                {
                    string sense_param = wlanSenseEnumStds[stdIndex].Trim();
                    // WlanEnumNameToStd fills the standard, rate and OFDMA fields through ref. On
                    // success, the dwell time derived from the standard and rate is stored on the
                    // first active instrument, since stdIndex stays 0 in this branch.
                    if (WlanEnumNameToStd(sense_param, m_SenseStreamCounts[0], ref m_wlanSenseStdOld, ref m_wlanSenseRate, ref m_wlanSenseOFDMA))
                    {
                        m_wlanSenseParameters = sense_param;
                        double dutDwellTime = WlanStdRateToBurstTime(m_wlanSenseStdOld, m_wlanSenseRate);
                        List<InstIo> ports = m_wlanSensePorts[pmasIndex].ActiveInsts;
                        ports[stdIndex].SenseSettings.DwellTime = dutDwellTime;
                        InstIo instIO = ports[0];
                        
                        WlanSetMode(pmasIndex, 1, "WLAN");

                        // With m_11axTemp equal to 1, a name containing both "11AC_HT20" and
                        // "MCS9" is measured as AX80 with QAM1024. Unrecognized guard-interval and
                        // HE-LTF text then falls back to R1B4 and S1X.
                        if (m_11axTemp == 1)
                        {
                            //11ax temp fix
                            if (sense_param.Contains("11AC_HT20") && sense_param.Contains("MCS9"))
                            {
                                m_exmInsts.Inst(0).Write("RAD:STAN AX80");
                                m_exmInsts.Inst(0).Write("DEM:AX80:FORM QAM1024");
                                switch (m_wlan11axGI)
                                {
                                    case "1/4":
                                    default:
                                        m_exmInsts.Inst(0).Write("DEM:AX80:GINT R1B4");
                                        break;
                                    case "1/8":
                                        m_exmInsts.Inst(0).Write("DEM:AX80:GINT R1B8");
                                        break;
                                    case "1/16":
                                        m_exmInsts.Inst(0).Write("DEM:AX80:GINT R1B16");
                                        break;
                                }

                                switch (m_wlan11axHeLTF)
                                {
                                    case "1x":
                                    default:
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S1X");
                                        break;
                                    case "2x":
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S2X");
                                        break;
                                    case "4x":
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S4X");
                                        break;
                                }

                            }
                            else if (m_wlanSenseStdOld.ToUpper().Contains("AX"))
                            {
                                // For AX standards the rate selects the format: a rate above 9
                                // selects QAM1024, and 9 or below selects AUTO. Example: rate 11
                                // sends "DEM:<standard>:FORM QAM1024".
                                m_exmInsts.Inst(0).Write("RAD:STAN " + m_wlanSenseStdOld);

                                if (m_wlanSenseRate > 9)
                                { 
                                                m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":FORM QAM1024");
                                }
                                else
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":FORM AUTO");
                                }


                                switch (m_wlan11axGI)
                                {
                                    case "1/4":
                                    default:
                                        m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":GINT R1B4");
                                        break;
                                    case "1/8":
                                        m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":GINT R1B8");
                                        break;
                                    case "1/16":
                                        m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":GINT R1B16");
                                        break;
                                }

                                switch (m_wlan11axHeLTF)
                                {
                                    case "1x":
                                    default:
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S1X");
                                        break;
                                    case "2x":
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S2X");
                                        break;
                                    case "4x":
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S4X");
                                        break;
                                }
                            }
                            else
                            {
                                // Under this m_11axTemp setting, non-AX standards receive only the
                                // radio standard, with no format command.
                                m_exmInsts.Inst(0).Write("RAD:STAN " + m_wlanSenseStdOld);
                            }
                        }
                        else
                        {
                            // When m_11axTemp is not 1, AX standards fall back to SIG for
                            // unrecognized HE-LTF and guard-interval text, and non-AX standards
                            // are sent FORM SIG.
                            if (m_wlanSenseStdOld.ToUpper().Contains("AX"))
                            {
                                m_exmInsts.Inst(0).Write("RAD:STAN " + m_wlanSenseStdOld);

                                if (m_wlanSenseRate > 9)
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":FORM QAM1024");
                                }
                                else
                                {
                                    m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":FORM AUTO");
                                }

                                string strList = m_wlan11axHeLTF;
                                switch (strList)
                                {
                                    case "sig":
                                    default:
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE SIG");
                                        break;
                                    case "1x":
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S1X");
                                        break;
                                    case "2x":
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S2X");
                                        break;
                                    case "4x":
                                        m_exmInsts.Inst(0).Write("CALC:EVM:HLTF:SIZE S4X");
                                        break;
                                }

                                strList = m_wlan11axGI;
                                switch (strList)
                                {
                                    case "sig":
                                    default:
                                        m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":GINT SIG");
                                        break;
                                    case "1/4":
                                        m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":GINT R1B4");
                                        break;
                                    case "1/8":
                                        m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":GINT R1B8");
                                        break;
                                    case "1/16":
                                        m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":GINT R1B16");
                                        break;
                                }
                            }
                            else
                            {
                                m_exmInsts.Inst(0).Write("RAD:STAN " + m_wlanSenseStdOld);
                                m_exmInsts.Inst(0).Write("DEM:" + m_wlanSenseStdOld + ":FORM SIG");
                            }
                        }
                    }
                    else if (sense_param.ToLower().Contains("cw"))
                    {
                        // A name that the enum lookup rejects but that contains "cw" in any letter
                        // case switches the first instrument to spectrum analyzer mode with
                        // continuous sweep off, and records the standard as "CW".
                        m_exmInsts.Inst(0).Write("INST:SEL SA");
                        m_exmInsts.Inst(0).Query("*OPC?");
                        m_exmInsts.Inst(0).Write("CONFigure:SANalyzer");
                        m_exmInsts.Inst(0).Query("*OPC?");
                        m_exmInsts.Inst(0).Write("init:cont off");
                        m_wlanSenseStdOld = "CW";
                    }
                    else
                    {
                        m_wlanScpiErrors.PushErrorInvalidCharData("OBVIRO:WLAN:SENSe:PARameters " + sense_param);
                    }
                }
            }
            //MIMO +, handles up to 16 stream loop and works with up to 8 instruments
            else
            {
                // Each set bit takes the next parsed name in order through stdIndex, so mask
                // 0b0110 applies name 0 to port 2 and name 1 to port 3.
                while (dut_port_mask > 0)
                {
                    if ((dut_port_mask & 0x1) > 0)
                    {
                        string sense_param = wlanSenseEnumStds[stdIndex].Trim();

                        // instNum is the 1-based module number that serves this DUT port. It
                        // selects both the stream count and the instrument that m_exmInsts.Write
                        // addresses.
                        int instNum = m_wlanSensePorts[pmasIndex].DutPortToModuleNum(portNum) + 1;

                        if (WlanEnumNameToStd(sense_param, m_SenseStreamCounts[instNum - 1], ref m_wlanSenseStdOld, ref m_wlanSenseRate, ref m_wlanSenseOFDMA))
                        {
                            m_wlanSenseParameters = sense_param;
                            double dutDwellTime = WlanStdRateToBurstTime(m_wlanSenseStdOld, m_wlanSenseRate);
                            List<InstIo> ports = m_wlanSensePorts[pmasIndex].ActiveInsts;
                            // The dwell time goes to the active instrument at the same position as
                            // the name, not to the one numbered instNum.
                            ports[stdIndex].SenseSettings.DwellTime = dutDwellTime;

                            if (instNum < 2) //force only 1 instrument gets this command to prevent error on multiple instruments.
                            {
                                InstIo instIO = ports[0];
                                instIO.Write("SYST:COMM:ANAL:DEL:ALL");
                                if (m_model == InstrumentModel.VXT)
                                {
                                    instIO.Query("SYST:COMM:ANAL:REL:WCOM?");
                                }
                                //8 instrument max so no need to prevent delaying more then once, if MIMO+ 8x8 done.
                                Thread.Sleep(m_AnaylzerRemotesyncDelayMs);
                            }

                            //WLAN UPDATE COMMANDS = CONFIGURE:WLAN, CONFIGURE:SADemod, CONFIGURE:LOGDemod 
                            // USE WLAN FOR: 
                            //b/g, a/g mode with normal evm  b35433
                            //ax
                            if (WlanSenseUseWlanMode(pmasIndex))
                            {
                                WlanSetMode(pmasIndex, instNum, "WLAN");

                                m_exmInsts.Write(instNum, "RAD:STAN " + m_wlanSenseStdOld);
                                // BG and AG receive no FORM SIG command in either mode.
                                if (m_wlanSenseStdOld != "BG" && m_wlanSenseStdOld != "AG")
                                {
                                    m_exmInsts.Write(instNum, "DEM:" + m_wlanSenseStdOld + ":FORM SIG");
                                }

                            }
                            else   //configure:waveform not supported on PXA/B/MXG
                            {
                                // In sequence-analyzer mode, ACT80 and AXT80 are sent as AC80 and
                                // AX80, and every other standard name is sent unchanged.
                                m_exmInsts.Write(instNum, "INST:SEL SEQAN");
                                if (m_wlanSenseStdOld == "ACT80")
                                {
                                    m_exmInsts.Write(instNum, "LSEQ:WLAN:RAD:STAN AC80");
                                    m_exmInsts.Write(instNum, "LSEQ:WLAN:DEM:AC80:FORM SIG");
                                }
                                else if (m_wlanSenseStdOld == "AXT80")
                                {
                                    m_exmInsts.Write(instNum, "LSEQ:WLAN:RAD:STAN AX80");
                                    m_exmInsts.Write(instNum, "LSEQ:WLAN:DEM:AX80:FORM SIG");
                                }
                                else
                                {
                                    m_exmInsts.Write(instNum, "LSEQ:WLAN:RAD:STAN " + m_wlanSenseStdOld);
                                    if (m_wlanSenseStdOld != "BG" && m_wlanSenseStdOld != "AG")
                                    {
                                        m_exmInsts.Write(instNum, "LSEQ:WLAN:DEM:" + m_wlanSenseStdOld + ":FORM SIG");
                                    }
                                }
                                // The AX check here is case-sensitive, unlike the PXA branch.
                                // Unrecognized guard-interval or HE-LTF text falls back to SIG.
                                if (m_wlanSenseStdOld.Contains("AX"))
                                {
                                    string strList = m_wlan11axGI;
                                    switch (strList)
                                    {
                                        case "sig":
                                        default:
                                            m_exmInsts.Write(instNum, "LSEQ:WLAN:DEM:" + m_wlanSenseStdOld + ":GINT SIG");
                                            break;
                                        case "1/4":
                                            m_exmInsts.Write(instNum, "LSEQ:WLAN:DEM:" + m_wlanSenseStdOld + ":GINT R1B4");
                                            break;
                                        case "1/8":
                                            m_exmInsts.Write(instNum, "LSEQ:WLAN:DEM:" + m_wlanSenseStdOld + ":GINT R1B8");
                                            break;
                                        case "1/16":
                                            m_exmInsts.Write(instNum, "LSEQ:WLAN:DEM:" + m_wlanSenseStdOld + ":GINT R1B16");
                                            break;
                                    }

                                    strList = m_wlan11axHeLTF;
                                    switch (strList)
                                    {
                                        case "sig":
                                        default:
                                            m_exmInsts.Write(instNum, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE SIG");
                                            break;
                                        case "1x":
                                            m_exmInsts.Write(instNum, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE S1X");
                                            break;
                                        case "2x":
                                            m_exmInsts.Write(instNum, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE S2X");
                                            break;
                                        case "4x":
                                            m_exmInsts.Write(instNum, "CALC:LSEQ:WLAN:EVM:HLTF:SIZE S4X");
                                            break;
                                    }
                                }
                            }
                        }
                        else if (sense_param.ToLower().Contains("cw"))
                        {
                            // For a CW name, continuous sweep is only turned off on that module.
                            m_exmInsts.Write(instNum, "init:cont off");
                            m_wlanSenseStdOld = "CW";
                        }
                        else
                        {
                            m_wlanScpiErrors.PushErrorInvalidCharData("OBVIRO:WLAN:SENSe:PARameters " + sense_param);
                        }
                        // The index advances even when the name was rejected, so each later port
                        // still gets its own name.
                        stdIndex++; //add command increment so next command can process in series
                    }
                    dut_port_mask >>= 1;
                    portNum += 1;
                }
            }
        }

        /// <summary>
        /// Stores the standard name for each set port in m_senseParameterStd by position, trimmed,
        /// upper-cased and with quotes removed, and marks the sense method as ParamStd. PXA models
        /// always use mask 1, whatever mask was sent. Nothing is stored unless IsMaskAndValuesOk
        /// accepts the mask against the active mask and the number of values. Example: mask 5 with
        /// {" 'bg' ", "ax80"} stores "BG" and "AX80" at indices 0 and 1.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:PARameters:STANdard:PMASk")]
        [Intercept("OBVIRO:WLAN:SENSe:PARameters:STANdard[:PMASk]")]
        public void WLanSenseParametersStandard(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            if (m_model == InstrumentModel.PXA)
            {
                dut_port_mask = 1;
            }
            bTrigArmedOnLastCommand = false;

            m_wlanWlanSenseMethod = WlanSenseMethod.ParamStd;
            if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "OBVIRO:WLAN:SENSe:PARameters:STANdard[:PMASk]"))
            {
                int stdIdx = 0;
                // Only the number of ports returned matters here, because names are copied by
                // position.
                foreach (int i in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    m_senseParameterStd[stdIdx] = parms[stdIdx].Trim().ToUpper();

                    //b35765
                    m_senseParameterStd[stdIdx] = m_senseParameterStd[stdIdx].Replace("'", "");


                    stdIdx++;
                }
            }
        }
        
        /// <summary>
        /// Stores one port-bond value per set port in m_sensePortBond, by position, after
        /// IsMaskAndValuesOk accepts the mask and value count. Nothing is stored otherwise.
        /// </summary>
        [Intercept("OBVIRO:WLAN:SENSe:PBONd[:PMASk]")]
        [Intercept("OBVIRO:WLAN:SENSe:PBONd:PMASk")]
        public void WlanSensePortBond(string fullText, int pmasIndex, int dut_port_mask, int[] port_bonds)
        {
            bTrigArmedOnLastCommand = false;
            int portNum = 0;
            if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, port_bonds.Length, "OBVIRO:WLAN:SENSe:PBONd[:PMASk]"))
            {
                foreach (int i in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    m_sensePortBond[portNum] = port_bonds[portNum];
                    portNum++;
                }
            }
        }
    }
}

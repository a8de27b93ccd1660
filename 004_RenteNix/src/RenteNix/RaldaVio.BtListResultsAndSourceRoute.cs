/*
 * Emulates Bluetooth list-mode SCPI commands by turning them into commands and list sequences for
 * the analyzer and source instruments behind each DUT port. INITiate reads the stored
 * m_btSenseList* segment arrays and builds one ListSequence per used port, with one Acquisition
 * per segment and analysis steps for measured segments. It then configures, loads and arms each
 * instrument. FETCh and the CALCulate queries share bFetchDone, so the first query after an
 * INITiate fetches results once and later queries reuse sequencesResult. The source handlers route
 * ports, select the active mask, preset instruments and switch their RF output per port.
 */
using Platform.Ext;
using System;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
    /// <summary>
    /// This interceptor simulates a RALNOZA Test Executive instrument 
    /// </summary>
    public partial class RaldaVio : InterceptorBehavior
    {
        #region "General QCOM"

        /// <summary>
        /// Clears both flags first so that any CALCulate query after this arm fetches fresh
        /// results. The rest of the method is a sequence: parse the arm flags, work out the union
        /// of ports over all segments, build acquisitions per port, then write, load and arm each
        /// instrument in that union.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:INITiate")]
        public void BtSenseListInitiate(string[] parms)
        {
            bFetchDone = false;
            bTrigArmedOnLastCommand = false;
            // The segments are WLAN configurations, read as WLAN modulation results.
            ResultBase.resultTechTypeFlag = ResultBase.ResultTechType.None;
            int i = 0;
            int cnt = parms.Length;
            bool[] bArms = new bool[cnt];

            // Each parameter is parsed into bArms in order. A value that will not parse pushes a
            // data-out-of-range error, and parsing goes on with the next parameter.
            foreach (string p in parms)
            {
                if (!Str2Bool(p, ref bArms[i]))
                {
                    m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SENSe:LIST:SEGMent:SEGMent:INITiate " + p);
                }
                i++;
            }

            try
            {
                // listOperation is replaced per segment below. logType and dwell only feed the
                // power-offset adjustment.
                int listOperation = 1;
                int logType = USER_INFO_ELEMENT_COUNT;
                double maxCaptureDur = 1;

                // With no durations configured the method returns here, before the sequence is
                // cleared and before anything is written to an instrument.
                if (m_btSenseListDuration.Length < 1)
                {
                    return;
                }

                sequenceType = SequenceType.SingleAcq;

                //allow for NO dlyAfapp between segments
                bool allowSegSkip = true;
                double dlyAfapp = 600;
                double dwell = 0;
                int ppmCons2 = 10;
                // Clears the single-sequence acquisitions before the per-port sequences in seqs
                // are rebuilt.
                seq.Acquisitions.Clear();

                // ORs every segment's port mask into one union. For example, masks 1 and 4 give 5
                // (ports 1 and 3). The per-port arrays below are sized by the highest port in that
                // union, 3 here, and numportsinmask would be 2.
                int allSegsPortMask = 0;
                for (int segment = 0; segment < m_btSenseListSegmentCount; segment++)
                {
                    allSegsPortMask = allSegsPortMask | m_btSenseListSegmentPortMask[segment];
                }
                int highestPort = highestPortInPortMask(allSegsPortMask);
                int numportsinmask = Num1sInMask(allSegsPortMask);
                // START DEFINE ARRAYS TO STORE VALUES
                double[] m_Reflevel = new double[highestPort];
                double[] m_SegmentDuration = new double[highestPort];
                double[] m_MeasOffset = new double[highestPort];
                double[] m_MeasDuration = new double[highestPort];
                double[] m_Frequency = new double[highestPort];
                double[] m_PowerAvg_maxReflevel = new double[highestPort];
                double[] m_Duration_sum = new double[highestPort];
                int[] m_AverageCount = new int[highestPort];
                bool[] m_ConfModulation = new bool[highestPort];
                bool[] m_ConfPower = new bool[highestPort];
                bool[] m_ConfSmask = new bool[highestPort];
                string[] m_Parameter = new string[highestPort];

                // One ListSequence per port index. Only the entries whose bit is set in the union
                // are loaded onto an instrument later.
                seqs = InitializeArray<ListSequence>(highestPort);
                // END DEFINE ARRAYS TO STORE VALUES

                //START CALCULATION OF PORT SPECIFIC SETTINGS
                int PortCountArray = 0;
                // First pass over all segments: builds the per-port maximum reference level and
                // the per-port total duration. PortCountArray advances by each segment's port
                // count, because the m_btSenseList* arrays are flat and hold one entry per port
                // per segment.
                for (int segment = 0; segment < m_btSenseListSegmentCount; segment++)
                {
                    GetValuesBasedOnPortMask(ref m_Reflevel, m_btSenseListRefLevel, PortCountArray, m_btSenseListSegmentPortMask[segment], m_btSenseListFullCount);
                    // The first segment seeds the running maximum, and later segments raise it per
                    // port. For example, levels -10 then -5 on a port leave -5.
                    if (segment == 0)
                    { Array.Copy(m_Reflevel, m_PowerAvg_maxReflevel, highestPort); }
                    else
                    {
                        for (int index2_Reflevel = 0; index2_Reflevel < m_Reflevel.Length; index2_Reflevel++)
                        {
                            if (m_Reflevel[index2_Reflevel] > m_PowerAvg_maxReflevel[index2_Reflevel])
                            {
                                m_PowerAvg_maxReflevel[index2_Reflevel] = m_Reflevel[index2_Reflevel];
                            }
                        }
                    }

                    // A mask with every bit below highestPort set, e.g. highestPort 3 gives 2^3-1
                    // = 7. Durations are therefore read for all ports, whatever this segment's own
                    // mask is.
                    int sumAllPorts = (int)(Math.Pow(2, highestPort) - 1);
                    GetValuesBasedOnPortMask(ref m_SegmentDuration, m_btSenseListDuration, PortCountArray, sumAllPorts, m_btSenseListFullCount);
                    // Durations are summed per port across segments, e.g. segment durations 1 and
                    // 2 give a sum of 3. The sum is later averaged over the segment count to size
                    // each acquisition.
                    if (segment == 0)
                    { Array.Copy(m_SegmentDuration, m_Duration_sum, highestPort); }
                    else
                    {
                        for (int index3_Duration = 0; index3_Duration < m_SegmentDuration.Length; index3_Duration++)
                        {
                            m_Duration_sum[index3_Duration] += m_SegmentDuration[index3_Duration];
                        }
                    }
                    PortCountArray += m_btSenseListSegmentPortCount[segment];
                }

                // The first acquisition uses a video trigger with no output trigger. From the
                // second acquisition on, the trigger type switches to immediate.
                string plotyp = "VIDeo";
                string navig = "NONE";
                double[] nextFreq = new double[highestPort];
                double[] nextClockOffset = new double[highestPort];
                for (int port = 0; port < highestPort; port++)
                {
                    // -9999 only seeds the arrays that the change check below compares against.
                    // Both arrays are replaced by reference once the first acquisition is built.
                    nextFreq[port] = -9999;
                    nextClockOffset[port] = -9999;
                }
                double[] m_PowerAvg_captDur = new double[highestPort];
                double[] m_CaptureDur_srl = new double[highestPort];
                double[] m_DelayDur = new double[highestPort];
                Acquisition[] curAcq = InitializeArray<Acquisition>(highestPort);
                // lastAcq starts all null, so no previous acquisition is finished off on the first
                // segment.
                Acquisition[] lastAcq = new Acquisition[highestPort];
                AnalysisStep[] curStep = new AnalysisStep[highestPort];

                // acqNb rises once per segment, so acquisition N belongs to segment N. This
                // matches the ACQn configuration binding written after the sequence is loaded.
                int acqNb = 1; // acquisition number, incremented per segment
                int stepNb = 1; // analysis step number. has to be incremented when several acq on different ports are programmed at the same time
                int analysisstepcount = 0;
                double delta_powerSum = 0;
                // Reset so the second pass reads the flat per-segment arrays from their start
                // again.
                PortCountArray = 0;

                //START sequence settings per Segment
                for (int segment = 0; segment < m_btSenseListSegmentCount; segment++)
                {
                    // Second pass: loads this segment's per-port reference level, durations,
                    // measurement offset and length, frequency, enabled measurements and average
                    // count into the port-indexed arrays.
                    int segmentPortCount = m_btSenseListSegmentPortCount[segment];
                    int segmentPortMask = m_btSenseListSegmentPortMask[segment];

                    GetValuesBasedOnPortMask(ref m_Reflevel, m_btSenseListRefLevel, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_SegmentDuration, m_btSenseListDuration, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_MeasOffset, m_btSenseListMOffset, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_MeasDuration, m_btSenseListMDuration, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_Frequency, m_btSenseListFrequency, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_ConfModulation, m_btSenseListConfModulation, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_ConfPower, m_btSenseListConfPower, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_ConfSmask, m_btSenseListConfSmask, PortCountArray, segmentPortMask, m_btSenseListFullCount);
                    GetValuesBasedOnPortMask(ref m_AverageCount, m_btSenseListAverageCount, PortCountArray, segmentPortMask, m_btSenseListFullCount);


                    // A shorter, non-empty operation list applies its first entry to every
                    // segment. Otherwise the entry for this segment is used. An empty list reaches
                    // the indexed read, and the exception that follows is reported through the
                    // catch below.
                    if (m_btSenseListSegmentOperation.Length > 0 && m_btSenseListSegmentOperation.Length < m_btSenseListSegmentCount)
                    {
                        listOperation = m_btSenseListSegmentOperation[0];
                    }
                    else
                    {
                        listOperation = m_btSenseListSegmentOperation[segment];
                    }

                    // Set the acq config for each port used in any segment
                    for (int index2 = 0; index2 < highestPort; index2++)
                    {
                        if (((1 << index2) & allSegsPortMask) > 0) // checks which bits are set. 
                        {
                            // Before a port gets its next acquisition, the previous one is
                            // finished: its DelayAfter becomes the larger of the accumulated
                            // skipped-segment time times 1000 and dlyAfapp. For example, 0.8 gives
                            // 800 and is used, while 0.3 gives 300 and falls back to 600.
                            if (lastAcq[index2] != null)
                            {
                                if (m_DelayDur[index2] * 1000 > dlyAfapp)
                                {
                                    lastAcq[index2].DelayAfter = m_DelayDur[index2] * 1000;
                                }
                                else
                                {
                                    lastAcq[index2].DelayAfter = dlyAfapp;
                                }
                                // Trims the port's last analysis step so that offset plus duration
                                // ends 0.001 short of the previous acquisition's length.
                                if ((curStep[index2] != null) && ((curStep[index2].AbsoluteOffset + curStep[index2].Duration) >= lastAcq[index2].Duration))
                                {
                                    curStep[index2].Duration = lastAcq[index2].Duration - curStep[index2].AbsoluteOffset - 0.001; // to avoid offset+duration = total acq duration, always keep 1ns margin
                                }
                            }

                            // Selects whether the power offset resets to 0 or is lowered by
                            // dwell*logType. With dwell at 0 the subtraction leaves delta_powerSum
                            // unchanged.
                            if ((m_Frequency != nextFreq) || (!allowSegSkip && m_Reflevel != nextClockOffset) || ((m_CaptureDur_srl[index2] + m_SegmentDuration[index2]) > maxCaptureDur))
                            {
                                delta_powerSum = 0;
                            }
                            else
                            {
                                delta_powerSum -= dwell * logType;
                            }

                            // The capture and delay accumulators restart with each new
                            // acquisition. This is why the measurement offset below is based on
                            // this segment's own values.
                            m_CaptureDur_srl[index2] = 0;
                            m_DelayDur[index2] = 0;
                            if (acqNb > 1)
                            {
                                plotyp = "IMMediate";
                                navig = "NONE";
                            }
                            double new_PowerAvg_maxReflevel = m_Reflevel[index2];
                            // Frequency is scaled by 1e6 for the channel text (2402e6 gives
                            // "2402"). Power is the reference level plus 4. Duration is the mean
                            // segment duration times 1000, minus dlyAfapp, divided by the average
                            // count. For example, a sum of 3 over 3 segments gives 1000, minus 600
                            // gives 400, and an average of 2 gives 200.
                            curAcq[index2] = new Acquisition { Standard = "WLAN", Number = acqNb, FreqChan = (m_Frequency[index2] / 1e6).ToString(), Power = new_PowerAvg_maxReflevel + 4, DelayAfter = dlyAfapp, Duration = (((m_Duration_sum[index2] / m_btSenseListSegmentCount) * 1000) - dlyAfapp) / m_AverageCount[index2], InputTriggerType = plotyp, InputTriggerLevel = 20, OutputTrigger = navig, AvgCount = m_AverageCount[index2], InputTriggerDelay = trigOffset * 1000 };
                            seqs[index2].Acquisitions.Add(curAcq[index2]);
                            stepNb = 1;

                            // lastAcq now refers to the same array as curAcq. On the next segment,
                            // lastAcq[index2] is therefore still the acquisition built in this
                            // segment when it is finished off, because it is read before being
                            // replaced. nextFreq and nextClockOffset likewise take the current
                            // arrays' references.
                            lastAcq = curAcq;
                            nextFreq = m_Frequency;
                            nextClockOffset = m_Reflevel;
                            analysisstepcount = 0;
                        }
                        // The step power is capped at the acquisition power (reference + 4), and
                        // otherwise follows the reference level shifted by the running offset.
                        double new_PowerAvg_captDur = Math.Min(curAcq[index2].Power, m_Reflevel[index2] + delta_powerSum);

                        // The offset is scaled per average and by two thirds. For example, capture
                        // 0, measurement offset 0.003 and average 1 give 3 * 0.6667 = 2.
                        double new_MeasOffset = (m_CaptureDur_srl[index2] + m_MeasOffset[index2]) * 1000 / m_AverageCount[index2] * 0.6666666666666666; //try to match SS calc

                        // Only segments whose operation is non-zero and ports in the union get an
                        // analysis step. Other segments add their duration to the port's delay
                        // instead.
                        if (listOperation != 0 && (((1 << index2) & allSegsPortMask) > 0))
                        {
                            // Step duration is the measurement duration per average times 1000,
                            // minus the step offset. It is then capped at 100, and forced to 0.001
                            // when the measurement duration is under 0.001.
                            curStep[index2] = new AnalysisStep(curAcq[index2]) { Number = stepNb++, Power = new_PowerAvg_captDur, AbsoluteOffset = new_MeasOffset, Duration = ((m_MeasDuration[index2] / m_AverageCount[index2]) * 1000) - new_MeasOffset };
                            if (curStep[index2].Duration > 100)
                            {
                                curStep[index2].Duration = 100;
                            }
                            if (m_MeasDuration[index2] < 0.001)
                            {
                                curStep[index2].Duration = 0.001; //1 us, to make sure centering is right
                            }
                            // Bit 0x0001 is set even with power disabled. Modulation adds 0x0800
                            // and spectrum mask adds 0x0200, so all three give 0x0A01.
                            int measurementbitmap = 0x0001; //defaults to this
                            if (((m_ConfPower[index2])))
                            {
                                measurementbitmap |= 0x0001;
                            }
                            if (((m_ConfModulation[index2])))
                            {
                                measurementbitmap |= 0x0800;
                            }
                            if (((m_ConfSmask[index2])))
                            {
                                measurementbitmap |= 0x0200;
                            }
                            curStep[index2].MeasurementBitmap = measurementbitmap;
                            curAcq[index2].AnalysisSteps.Add(curStep[index2]);
                            analysisstepcount++;
                            m_DelayDur[index2] = 0;
                        }
                        else
                        {
                            // The delay accumulated here becomes the previous acquisition's
                            // DelayAfter when the next acquisition for this port is built.
                            m_DelayDur[index2] += m_SegmentDuration[index2];
                        }
                        // Both accumulators grow by this segment's duration. m_CaptureDur_srl
                        // feeds the next segment's change check and step offset.
                        m_PowerAvg_captDur[index2] += m_SegmentDuration[index2];
                        m_CaptureDur_srl[index2] += m_SegmentDuration[index2];
                    }

                    acqNb++;

                    PortCountArray += segmentPortCount;
                }

                // These list-sequence settings go to xSA once, before the per-instrument loop
                // below.
                xSA.Write("LSEQ:ASRL:ARUL EMAT");
                xSA.Write("LSEQ:ASRL ON");

                //choose equalization ppm based on type of instrument....EXM really needs another ppm
                if (m_model == InstrumentModel.EXM)
                {
                    ppmCons2 += 5;
                }

                // Math.Min caps the PPM constraint at 10, so any model-based increase above it is
                // limited to that ceiling.
                ppmCons2 = Math.Min(10, ppmCons2);

                int inst_no = 0;
                // One standard name per segment, filled once per instrument and reused for the ACQ
                // configuration bindings after loading.
                string[] seqNames = new string[m_btSenseListSegmentCount];
                // Walks the port union bit by bit; inst_no is the port index of the bit.
                for (; allSegsPortMask > 0; allSegsPortMask >>= 1, ++inst_no)
                {
                    // For example, a union of 0b101 configures Inst(1) with seqs[0] and Inst(3)
                    // with seqs[2], and skips index 1.
                    if ((allSegsPortMask & 1) == 1)
                    {
                        // Inst takes the DUT port number, so port index 0 goes to Inst(1).
                        InstIo tmp_xsa = m_btSensePorts[1].Inst(inst_no + 1);
                        // For each segment, selects the WLAN standard and adds a named
                        // configuration on this instrument. The loaded acquisitions are bound to
                        // these configurations by name afterwards.
                        for (int segment = 0; segment < m_btSenseListSegmentCount; segment++)
                        {
                            int segmentPortMask = m_btSenseListSegmentPortMask[segment];
                            GetValuesBasedOnPortMask(ref m_Parameter, m_btSenseListParameter, segment, segmentPortMask, m_btSenseListFullCount);
                            // The element of the segment's (highest) port is used. For example,
                            // mask 3 reads element 1.
                            WlanEnumNameToStdListMode(m_Parameter[highestPortInPortMask(segmentPortMask) - 1], ref seqNames[segment]);
                            // The segment's parameter is converted to a standard name by
                            // WlanEnumNameToStdListMode, and that name is used both here and in
                            // the CONFIG_WLAN_ configuration name.
                            tmp_xsa.Write("LSEQ:BT:RAD:STAN:WLAN " + seqNames[segment]);
                            tmp_xsa.Write("LSEQ:CONF:ADD WLAN,\"CONFIG_WLAN_" + seqNames[segment] + "\"");
                        }
                        //set the ppm constraint for all instruments
                        tmp_xsa.Write("LSEQ:ASRL:PPM " + ppmCons2.ToString());
                        tmp_xsa.Write("LSEQ:ASRL:MSNR 6");

                        tmp_xsa.Write("LSEQ:TIM:TRIG 4S");
                        if (SEQ_STUDIO_DEBUG == 1)
                        {
                            tmp_xsa.Write("LSEQ:TIM:TRIG:STAT 0");
                        }
                        else
                        {
                            tmp_xsa.Write("LSEQ:TIM:TRIG:STAT 0");
                        }
                        // 6/21/13:  RALNOZA requirement to increase gap trigger to cover ramping and switching time.  200us should be sufficient headroom target was 250us
                        tmp_xsa.Write("SERV:TRIG:LSEQ:GMAS:TYP LOW");
                        // Sets the gap trigger time to 0.2e-3 with the LOW type.
                        tmp_xsa.Write("SERV:TRIG:LSEQ:GMAS:TIM 0.2e-3");

                        // Reference-level auto rules are set on the platform instrument before the
                        // sequence is loaded.
                        tmp_xsa.PlatformInst.SequencerSettings.RFLevelAutoRules = SequencerSetup.RFLevelAutoRuleType.AsInCornerAutoLevel;

                        string taskId = "";
                        // LoadSequence fills taskId, which ArmTrigger below needs. The file name
                        // ends in "p" plus the port index, e.g. "p2".
                        tmp_xsa.PlatformInst.LoadSequence(seqs[inst_no], ref taskId, m_destFilenameSuffix + "p" + inst_no);

                        for (int index = 0; index < m_btSenseListSegmentCount; ++index)
                        {
                            // Binds acquisition N (1-based) to segment N's configuration. This
                            // relies on acqNb having risen once per segment.
                            tmp_xsa.Write("LSEQ:ACQ" + (index + 1) + ":CONF \"CONFIG_WLAN_" + seqNames[index] + "\"");
                        }
                        // Waits 1500 ms between loading and binding the sequence and arming the
                        // trigger with the same task id.
                        Thread.Sleep(1500);
                        tmp_xsa.PlatformInst.ArmTrigger(ref taskId, false, 5000, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while building, configuring or arming is reported as SCPI error
                // -300 with the exception text. Instruments handled before the failure stay
                // configured.
                m_btScpiErrors.PushError(-300, ":QCOM:BT:SENSe:LIST:INITiate " + ex.Message);
            }
        }


        #endregion

        #region "WLAN TxMod support"

        /// <summary>
        /// Fetches the list results and sets bFetchDone, so the CALCulate queries that follow reuse
        /// them instead of fetching again.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:FETCh")]
        public void BtSenseListFetch(string[] parms)
        {
            BtFetchList();
            bFetchDone = true;
        }

        /// <summary>
        /// Returns a fixed "2500" whatever the configured segment durations are.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:LIST:CONFigure:DURation?")]
        public String BtSenseListConfDuration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            return "2500";
        }


        /// <summary>
        /// Same pattern as the other CALCulate queries: fetch once if not yet done since the last
        /// INITiate, then pass the modulation-enabled flags, integrity and EVM of result set 0 to
        /// ActiveResultList.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:EVM?")]
        public String BtCalculateListSegmentEvm(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }

            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.EvmChain, m_btSenseListSegmentOperation);
        }

        /// <summary>
        /// Returns the data rate from result set 0, reported for the segments whose modulation flag
        /// is set.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:RATE?")]
        public String BtCalculateListSegmentRate(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }

            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.DataRate, m_btSenseListSegmentOperation);

        }

        /// <summary>
        /// Returns amplitude error, reported for the segments whose modulation flag is set.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:EAMPlitude?")]
        public String BtCalculateListSegmentEAmplitude(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.AmplitudeError, m_btSenseListSegmentOperation);

        }

        /// <summary>
        /// Returns phase error from the modulation results of result set 0.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:EPHase?")]
        public String BtCalculateListSegmentEPhase(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.PhaseError, m_btSenseListSegmentOperation);
        }

        /// <summary>
        /// Returns frequency error in Hz. The PPM form below reads a separate result array.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:EFRequency:HZ?")]
        public String BtCalculateListSegmentEFrequencyHz(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.FrequencyErrorHz, m_btSenseListSegmentOperation);
        }

        /// <summary>
        /// The bracketed PPM suffix lets this handler answer both the plain EFRequency query and
        /// the PPM form.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:EFRequency[:PPM]?")]

        public String BtCalculateListSegmentEFrequencyPpm(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.FrequencyErrorPpm, m_btSenseListSegmentOperation);

        }


        /// <summary>
        /// Returns clock error in Hz from result set 0, reported for the segments whose modulation
        /// flag is set.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:ECLock:HZ?")]

        public String BtCalculateListSegmentEClockHz(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.ClockErrorHz, m_btSenseListSegmentOperation);
        }

        /// <summary>
        /// The optional PPM suffix makes this the default ECLock query.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:ECLock[:PPM]?")]

        public String BtCalculateListSegmentEClockPpm(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.ClockErrorPpm, m_btSenseListSegmentOperation);
        }

        /// <summary>
        /// Returns IQ leakage, reported for the segments whose modulation flag is set.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:LEAKage?")]

        public String BtCalculateListSegmentLeakage(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfModulation,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.IqLeakage, m_btSenseListSegmentOperation);
        }

        /// <summary>
        /// Unlike the modulation queries, the reporting flags here come from the power
        /// configuration, and the values are the average burst power.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:POWer:AVERage?")]

        public String BtCalculateListSegmentPowerAverage(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfPower,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_txModResults.BurstPowerAvg, m_btSenseListSegmentOperation);
        }


        /// <summary>
        /// Reporting follows the spectrum-mask flags, and the values are the mask pass results.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:LIST:SEGMent:SMASk:MARGin:VIOLation?")]

        public String BtCalculateListSegmentSmaskMarginViolation(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (!bFetchDone)
            {
                BtFetchList();
                bFetchDone = true;
            }
            int consider_seg = 0;
            return ActiveResultList(m_btSenseListSegmentCount, m_btSenseListConfSmask,
                sequencesResult[consider_seg].m_txModResults.Integrity,
                sequencesResult[consider_seg].m_smaskResults.overallPass, m_btSenseListSegmentOperation);
        }

        #endregion
        #region "Source specific"

        /// <summary>
        /// Every routing form is passed to the shared WLAN routing helper with the Bluetooth source
        /// port set selected by pmasIndex.
        /// </summary>
        [Intercept("QCOM:BT:SOURce:ROUTe[:PORT]")]
        [Intercept("QCOM:BT:SOURce:ROUTe[:PMASk]")]
        [Intercept("QCOM:BT:SOURce:ROUTe:PMASk")]
        public void BtSourceRouteDefinePort(string fullText, int pmasIndex, int dut_port_mask, string[] inst_paths)
        {
            WlanRouteDefinePort(dut_port_mask, inst_paths, true, m_btSourcePorts[pmasIndex], "QCOM:BT:SOURce:ROUTe[:DEFINE][:PMASk]");
        }

        /// <summary>
        /// Both the mask and the single-port form set the active DUT port mask of the selected
        /// Bluetooth source port set.
        /// </summary>
        [Intercept("QCOM:BT:SOURce:PMASk")]
        [Intercept("QCOM:BT:SOURce:PORT")]
        public void BtSourcePort(string fullText, int pmasIndex, int dut_port_mask)
        {
            WlanSetActivePortMask(dut_port_mask, m_btSourcePorts[pmasIndex], "QCOM:BT:SOURce:PMASk");
        }

        [Intercept("QCOM:BT:SOURce:RESet:PMASk")]
        [Intercept("QCOM:BT:SOURce:RESet[:PMASk]")]
        [Intercept("QCOM:BT:SOURce:RESet[:PORT]")]
        public void BtSourceReset(string fullText, int pmasIndex, int dut_port_mask)
        {
            // Source sync for the port set is queried and stopped before any instrument is preset.
            WlanQueryAndStopSourceSync(pmasIndex);
            foreach (var inst in m_btSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
            {
                inst.Write(":SOUR:PRES");
            }
        }


        [Intercept("QCOM:BT:SOURce:STATe[:PORT]")]
        [Intercept("QCOM:BT:SOURce:STATe[:PMASk]")]
        [Intercept("QCOM:BT:SOURce:STATe:PMASk")]
        public void BtSourceState(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            // Nothing is written unless IsMaskAndValuesOk accepts the mask together with the
            // number of values.
            bTrigArmedOnLastCommand = false;
            if (IsMaskAndValuesOk(m_btSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length,
                "QCOM:BT:SOURce:STATe[:PMASk]"))
            {
                int i = 0;
                // Values are consumed in the order MaskInsts returns the instruments. Each one is
                // trimmed and upper-cased first, so " on " counts as ON.
                foreach (var inst in m_btSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    string stateVal = parms[i++].Trim().ToUpper();
                    switch (stateVal)
                    {
                        case ("1"):
                        case ("ON"):
                            {
                                // List mode is turned off before the output is switched, for both
                                // on and off.
                                inst.Write("SOUR:LIST OFF");
                                inst.Write("OUTP 1");
                                break;
                            }
                        case ("0"):
                        case ("OFF"):
                            {
                                inst.Write("SOUR:LIST OFF");
                                inst.Write("OUTP 0");
                                break;
                            }
                        default:
                            {
                                // An unknown value pushes an out-of-range error for that
                                // instrument only, and the remaining instruments are still
                                // handled.
                                m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SOURce:STATe[:PMASk] " + stateVal);
                                break;
                            }
                    }
                }
            }
        }

        #endregion
    }
}

/*
 * Turns intercepted text commands into actions on the WLAN source and sense instruments. Settings
 * go onto each active instrument's settings object, and some are also copied into fields of the
 * partial class so the query handlers can answer from them. The source list works in two steps:
 * the list configure/initiate command builds a source sequence from the stored segment arrays and
 * loads the waveforms and the sequence into every active instrument on source port 1, then the
 * segment initiate command starts the source on those same instruments. Trigger-type commands
 * validate a port mask and then store one trigger string per selected port. Several handlers clear
 * bTrigArmedOnLastCommand, and the segment initiate is the only handler here that sets it true.
 */
using System;
using System.Collections.Generic;
using System.Net.Mime;
using Agilent.Interceptor.Framework;

using System.Collections.Concurrent;
using System.Linq;

using System.Web.Script.Serialization;

using Platform.Ext;


namespace RenteNix
{
public partial class RaldaVio : InterceptorBehavior
{
        #region QCOM:WLAN:SOURce:LIST
        /// <summary>
        /// Rebuilds the source sequence from the configured list segments and loads it into each
        /// active instrument on source port 1. Any exception is pushed as an error, though a
        /// failure part way through still leaves only a partly loaded sequence.
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:LIST:CONFigure:INITiate")]
        [Intercept("QCOM:WLAN:SOURce:LIST:CONFiguration:INITiate")]
        public void WlanSourceListConfigInitiate(string fullText)
        {
            // These locals carry over from one segment and instrument to the next.
            // waveformDurationInMicroSec is only updated in sweep-count mode and otherwise stays
            // 0, and the overrun adjustment below only changes a step in that mode.
            string status = "";
            double waveformDurationInMicroSec = 0;
            bool outputTrigger = false;
            string dwellTimeType = "TIME";
            double dwellTime = 0;

            try
            {
                // Building a list does not count as arming; only the segment initiate command sets
                // this flag true again.
                bTrigArmedOnLastCommand = false;
                double delayAfter = 0;
                // The shared sequence object is emptied first, so no steps left over from an
                // earlier or failed build get loaded.
                seq.SourceSteps.Clear();
                // Holds one resolved waveform name per segment; the entry for segment 0 may be
                // rewritten later in the step loop.
                string[] waveform = new string[m_wlanSourceListSegmentCount];
                // This starting value is overwritten from m_wlanSourceListMOffset for each segment
                // before it is used.
                double startDelay = 100;
                string trigPoint = "IMMediate";
                // Step numbers run from 1 within one instrument's sequence and restart after each
                // load.
                int stepNum = 1;


                // A length mismatch is only reported as an error and does not stop the build. A
                // short array will still throw an index exception in the loops below, and the
                // catch at the end pushes it as an error.
                if (m_wlanSourceListSegmentCount > m_wlanSourceListPowLevel.Length)
                { m_wlanScpiErrors.PushError("ERROR 901 - Power level segments configured are shorter than total segment count configured"); }
                else if (m_wlanSourceListSegmentCount > m_wlanSourceListFrequency.Length)
                { m_wlanScpiErrors.PushError("ERROR 902 - Frequency segments configured are shorter than total segment count configured"); }
                else if (m_wlanSourceListSegmentCount > m_wlanSourceListDuration.Length)
                { m_wlanScpiErrors.PushError("ERROR 903 - Duration segments configured are shorter than total segment count configured"); }
                else if (m_wlanSourceListSegmentCount > m_wlanSourceListSegmentOperation.Length)
                { m_wlanScpiErrors.PushError("ERROR 904 - Operation segments configured are shorter than total segment count configured"); }

                // The load list always starts with NullWaveform.wfm, which the offset and trailing
                // null steps play, so it is loaded before any segment waveform.
                m_wlanSourceListWaveforms2Load.Clear();
                m_wlanSourceListWaveforms2Load.Add("NullWaveform.wfm");

                // Each segment's waveform name is resolved from its standard, bandwidth, FEC, MCS
                // and MI group entries. Every one of those arrays needs at least
                // m_wlanSourceListSegmentCount entries, or an index exception reaches the catch.
                for (int count = 0; count < m_wlanSourceListSegmentCount; count++)
                {
                    waveform[count] = GetWaveformNameFromParametersConfiguration(m_wlanSourceListParameterStd[count], m_wlanSourceListBandwidth[count], m_wlanSourceListSegmentFEC[count], m_wlanSourceListMCS[count], m_wlanSourceListSegmentMIGroup[count]);
                    // Names are deduplicated, so segments that share a waveform, or that resolve
                    // to NullWaveform.wfm, cause only one load. Example: segments resolving to A,
                    // B, A give the load list NullWaveform.wfm, A, B.
                    if (!m_wlanSourceListWaveforms2Load.Where((x) => x == waveform[count]).Any())
                    {
                        m_wlanSourceListWaveforms2Load.Add(waveform[count]); 
                    }
                }

                // Every active instrument on source port 1 gets the same waveforms and its own
                // copy of the sequence, built and loaded one instrument at a time.
                foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
                {
                    foreach (string waveform2Load in m_wlanSourceListWaveforms2Load)
                    {
                        WlanLoadArbWaveform(inst, "'" + waveform2Load + "'", "", false);
                        // The sample rate and size are read back straight after each load, so they
                        // belong to the waveform that was just loaded (GetWaveformDuration needs
                        // both). Only the first values seen for a name are kept.
                        double sampleRate = double.Parse(inst.Query(":SOURce:RADio:ARB:SCLock:RATE?"), System.Globalization.CultureInfo.InvariantCulture);
                        if (!waveformSampleRate.ContainsKey(waveform2Load))
                        {
                            waveformSampleRate.Add(waveform2Load, sampleRate);
                        }
                        // The sample size is the third comma-separated field of the catalog reply,
                        // parsed as an integer; a reply with fewer fields throws and ends the
                        // whole build through the catch.
                        if (!waveformSampleSize.ContainsKey(waveform2Load))
                            waveformSampleSize.Add(waveform2Load, Int32.Parse(inst.Query("SOURce:RADio:ARB:CATalog:WAVeform? \"" + waveform2Load + "\"").Split(',')[2]));
                    }

                   
                    // Port and correction setup for source port 1 runs for every model except PXA
                    // and MXG, after the waveforms are loaded and before the steps are built.
                    if (m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG)
                    {
                        RFPortConfigurationSource(1);
                        CorrectionTableSwitch(1, CorrDirection.SOURCE);
                    }

                    for (int count2 = 0; count2 < m_wlanSourceListSegmentCount; count2++)
                    {
                        double powerLevel = m_wlanSourceListPowLevel[count2];
                        double frequencyMHz = m_wlanSourceListFrequency[count2];
                        // The stored duration is multiplied by 1000 into the microsecond unit that
                        // the step durations and waveform lengths use.
                        double durationMicroSec = m_wlanSourceListDuration[count2] * 1000;
                        string op = "1";
                        string segmentOperation = m_wlanSourceListSegmentOperation[count2].ToString();
                        int sweepCount = m_wlanSourceListSweepCount[count2];


                        // The per-segment offset, also multiplied by 1000, becomes the length of
                        // the offset step that plays NullWaveform.wfm ahead of the segment's
                        // waveform.
                        startDelay = m_wlanSourceListMOffset[count2] * 1000;
                        // The waveform's length is only needed when the dwell is a repeat count,
                        // to turn counts into time for the overrun check and the trailing null
                        // step.
                        if (bWlanSourceListSweepCount)
                        {
                            waveformDurationInMicroSec = GetWaveformDuration(inst, waveform[count2]) * 1000;
                        }

                        if (count2 > 0)
                        {
                            trigPoint = "IMMediate";
                        }
                        if (op == "0" || op.ToLower() == "off")
                        {
                            waveform[count2] = "OFF";
                        }

                        // With continuous transmit set to 1, only segment 0 produces a step: a
                        // single CONTinuous step of zero duration that plays its waveform. Every
                        // later segment adds nothing to the sequence.
                        if (m_wlanListSourceContTx == 1)
                        {
                            // instead of CW have it run infinitely
                            if (count2 == 0)
                            {
                                SourceStep ss = new SourceStep()
                                {
                                    Number = stepNum++,
                                    DurationType = "CONTinuous",
                                    Duration = 0,
                                    DelayAfter = 0,
                                    Band = "NONE",
                                    Device = "DOWN",
                                    Frequency = (frequencyMHz / 1e6).ToString(),
                                    Power = powerLevel,
                                    Trigger = "IMMediate",
                                    TriggerDelay = "0",
                                    OutputTrigger = false,
                                    Waveform = waveform[count2]
                                };
                                seq.SourceSteps.Add(ss);

                            }
                        }
                        else
                        {

                            // In CW mode an extra silent CW step is added before segment 0's
                            // offset step, so it leads the whole sequence.
                            if (count2 == 0)
                            {
                                if (bWlanSourceListCW)
                                {
                                    SourceStep ssNull = new SourceStep
                                    {
                                        Number = stepNum++,
                                        Duration = durationMicroSec,
                                        DurationType = "CONTinuous",
                                        DelayAfter = delayAfter,
                                        Band = "NONE",
                                        Device = "DOWN",
                                        Frequency = (frequencyMHz / 1e6).ToString(),
                                        Power = -130, // turn off the power, so "CW" will not be played
                                        Trigger = "IMMediate",
                                        TriggerDelay = "0",
                                        OutputTrigger = false,
                                        Waveform = "CW" // play a dummy waveform, as all zero waveform will not be loaded
                                    };
                                    seq.SourceSteps.Add(ssNull);
                                }
                            }
                            // Only segment 0's entry is renamed, and only after the leading CW
                            // step was added, so the rename affects segment 0's main step.
                            if (count2 == 0)
                            {
                                if (bWlanSourceListCW && waveform[count2] != "CW")
                                {
                                    waveform[count2] = "Cont"; // In continous mode, if not CW, play loop infinitely
                                }
                            }


                            // In sweep-count mode the main step dwells for a number of waveform
                            // repeats, equal to the segment's sweep count plus
                            // m_wlanSourceListmodePacketCountAdjust. Otherwise it dwells for the
                            // segment duration in microseconds. Example: a sweep count of 10 with
                            // an adjust of 2 gives a COUNt dwell of 12.
                            if(bWlanSourceListSweepCount)
                            {
                                dwellTimeType = "COUNt";
                                dwellTime = sweepCount + m_wlanSourceListmodePacketCountAdjust;
                            }
                            else
                            {
                                dwellTimeType = "TIME";
                                dwellTime = durationMicroSec;
                            }

                            // offset segment
                            SourceStep ssMo = new SourceStep()
                            {
                                Number = stepNum++,
                                DurationType = "TIME",
                                Duration = startDelay,
                                DelayAfter = delayAfter,
                                Band = "NONE",
                                Device = "DOWN",
                                Frequency = (frequencyMHz / 1e6).ToString(),
                                Power = powerLevel,
                                Trigger = trigPoint,
                                TriggerDelay = "0",
                                OutputTrigger = outputTrigger,
                                Waveform = "NullWaveform.wfm"
                            };
                            seq.SourceSteps.Add(ssMo);

                            // main segment
                            SourceStep ss = new SourceStep()
                            {
                                Number = stepNum++,
                                DurationType = dwellTimeType,
                                Duration = dwellTime,
                                DelayAfter = delayAfter,
                                Band = "NONE",
                                Device = "DOWN",
                                Frequency = (frequencyMHz / 1e6).ToString(),
                                Power = powerLevel,
                                Trigger = trigPoint,
                                TriggerDelay = "0",
                                OutputTrigger = outputTrigger,
                                Waveform = waveform[count2]
                            };
                            // Compares the segment duration with the offset plus the dwell
                            // expressed as time. In sweep-count mode, an overrun cuts the count by
                            // the number of whole waveform lengths in the overrun plus one.
                            // Example: duration 1000, dwell 10, waveform 120 and offset 100 give
                            // an overrun of 300, so tmp2 = (int)(300 / 120 + 1) = 3, the count
                            // becomes 7, and warnings are logged.
                            if (durationMicroSec - dwellTime * waveformDurationInMicroSec - startDelay < 0)
                            {
                                double tmp = dwellTime * waveformDurationInMicroSec + startDelay - durationMicroSec;
                                int tmp2 = (int)(tmp / waveformDurationInMicroSec + 1);

                                if (bWlanSourceListSweepCount)
                                {
                                    ss.Duration = dwellTime - tmp2;
                                    Output.Log("WARNING", "", "QSEQ CONFIG ERROR--duration: " + durationMicroSec + ";Count: " + sweepCount, "");
                                    Output.Log("WARNING", "", "Adjust count to  " + ss.Duration, "");
                                }
                            }
                            seq.SourceSteps.Add(ss);

                            // null segment
                            if (bWlanSourceListSweepCount)
                            {
                                // Whatever time the offset and the counted repeats leave in the
                                // segment is filled by a NullWaveform.wfm step. Continuing the
                                // example above, 1000 - 7 * 120 - 100 = 60 gives a 60 microsecond
                                // null step; no step is added when nothing is left.
                                if (durationMicroSec - ss.Duration * waveformDurationInMicroSec - startDelay > 0)
                                {
                                    SourceStep ssNull = new SourceStep()
                                    {
                                        Number = stepNum++,
                                        DurationType = "TIME",
                                        Duration = durationMicroSec - ss.Duration * waveformDurationInMicroSec - startDelay,
                                        DelayAfter = delayAfter,
                                        Band = "NONE",
                                        Device = "DOWN",
                                        Frequency = (frequencyMHz / 1e6).ToString(),
                                        Power = powerLevel,
                                        Trigger = trigPoint,
                                        TriggerDelay = "0",
                                        OutputTrigger = outputTrigger,
                                        Waveform = "NullWaveform.wfm"
                                    };
                                    seq.SourceSteps.Add(ssNull);
                                }
                            }

                        }
                    }

                    // The sequencer is enabled before the sequence is loaded. status is cleared
                    // first because the load reports through the same ref string, and a non-empty
                    // result is pushed as an error without stopping the remaining instruments.
                    inst.PlatformInst.SequencerSettings.SourceSequencerEnabled = true;
                    status = "";
                    inst.PlatformInst.LoadSourceSequence(seq, ref status, m_destFilenameSuffix);
                    if(status != "")
                    {
                        m_wlanScpiErrors.PushError(status);
                    }

                    // Clearing the steps and restarting the numbering lets the next instrument's
                    // sequence be built from scratch.
                    seq.SourceSteps.Clear();
                    stepNum = 1;
                    // Set Default Source List Index to 0
                    inst.Write("SOUR:LIST 0");

                    // On VXT and MXG the RF blanking latch is first written 0, then written 1 only
                    // when the first segment's power is above m_wlanRFblanckingModeSwitch. Segment
                    // 0's power alone decides this for the whole list.
                    if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                    {
                        inst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                        inst.Write("SERVice:PRODuction:LATCh:VAL 0");
                        if (m_wlanSourceListPowLevel[0] > m_wlanRFblanckingModeSwitch)
                        {
                            inst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                            inst.Write("SERVice:PRODuction:LATCh:VAL 1");
                        }
                    }
                }

                // Logged once after all instruments are handled, even when status errors were
                // pushed along the way.
                Output.Log("INFO", "", "WlanSourceListConfigInitiate ARMed", "");  
            }
            catch (Exception ex)
            {
                // Any exception, including the index and parse failures above, ends the build at
                // that point and becomes a pushed error message; instruments not yet reached get
                // nothing from this call.
                m_wlanScpiErrors.PushError(ex.Message);
            }
        }

        /// <summary>
        /// Starts the source on each active instrument of source port 1, passing 5000 and pushing
        /// any status the call returns. It relies on the configure/initiate command having loaded
        /// the sequence first.
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:LIST:SEGMent:INITiate")]
        public void WlanSourceListInitiate(string fullText)
        {
            string status = "";

            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.PlatformInst.InitSource(ref status, 5000, null);
                if(status != "")
                {
                    m_wlanScpiErrors.PushError(status);
                }
            }
            // Both flags are set after the loop whether or not a status error was pushed.
            bIsSourceListArmed = true;
            bTrigArmedOnLastCommand = true;
            Output.Log("INFO", "", "WlanSourceListInitiate Start Transmitting", "");
        }

        /// <summary>
        /// Both duration queries answer a fixed "1000" without asking the instruments; the armed
        /// flag is the only state they change.
        /// </summary>
        [Intercept("QCOM:WLAN:SOURce:LIST:CONFigure:DURation?")]
        [Intercept("QCOM:WLAN:SOURce:LIST:MAXDuration?")]
        public string WlanSourceListConfigDuration(string fullText)
        {
            bTrigArmedOnLastCommand = false;
            return "1000";
        }

        /// <summary>
        /// The maximum segment count query likewise answers a fixed "5".
        /// </summary>
        [Intercept(":QCOM:WLAN:SOUR:LIST:SEGM:MAXC?")]
        public string WlanSourceListConfigCount(string fullText)
        {
            bTrigArmedOnLastCommand = false;
            return "5";
        }

        [Intercept(":QCOM:WLAN:SOUR:LIST:SEGM:ARB:STAT")]
        public void WlanSourceListSegmArbStat(string fullText)
        { }

        [Intercept(":QCOM:WLAN:SOUR:LIST:SEGM:STAT")]
        public void WlanSourceListSegmStat(string fullText)
        { }
        #endregion

        /// <summary>
        /// Stores analyzer trigger types for the ports that dut_port_mask selects in sense port
        /// group pmasIndex. It only does so once IsMaskAndValuesOk accepts the mask against that
        /// group's active mask and the number of trigger values.
        /// </summary>
        [Intercept("QCOM:WLAN:TRIGger:ANALyzer:TYPE:PMASk")]
        [Intercept("QCOM:WLAN:TRIGger:ANALyzer:SOURce[:PMASk]")]
        [Intercept("QCOM:WLAN:TRIGger:ANALyzer:SOURce:PMASk")]
        [Intercept("QCOM:WLAN:TRIGger:ANALyzer:TYPE[:PMASk]")]
        public void WlanTriggerAnalyzerType(string fullText, int pmasIndex, int dut_port_mask, int port_mask, string[] trigger)
        {
            bTrigArmedOnLastCommand = false;

            int count1 = 0;

            if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, trigger.Length, "QCOM:WLAN:TRIGger:ANALyzer:TYPE[:PMASk]"))
            {

                foreach (int num in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // Values are stored by position, one for each port the mask yields, starting
                    // at index 0 of m_senseTriggerType. Example: a mask giving two ports with
                    // triggers {"A", "B"} writes slots 0 and 1.
                    m_senseTriggerType[count1] = trigger[count1];
                    count1++;
                }
            }
        }

        /// <summary>
        /// Works like the analyzer handler, but checks against the source port group and stores
        /// into m_sourceTriggerType; the output-trigger variants land in the same array.
        /// </summary>
        [Intercept("QCOM:WLAN:TRIGger:ARB:TYPE[:PMASk]")]
        [Intercept("QCOM:WLAN:TRIGger:ARB:TYPE:PMASk")]
        [Intercept("QCOM:WLAN:TRIGger:ARB:OUTPut:TYPE:PMASk")]
        [Intercept("QCOM:WLAN:TRIGger:ARB:OUTPut:TYPE[:PMASk]")]
        public void WlanTriggerARBType(string fullText, int pmasIndex, int dut_port_mask, int port_mask, string[] trigger)
        {
            bTrigArmedOnLastCommand = false;

            int count1 = 0;

            if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, trigger.Length, "QCOM:TRIGger:ARB:TYPE[:PMASk]"))
            {

                foreach (int num in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    m_sourceTriggerType[count1] = trigger[count1];
                    count1++;
                }
            }
        }

        /// <summary>
        /// Only records the range-search setting; no instrument is written here.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:EVM:RANGe:SEARch")]
        public void WlanSenseEvmMeasTimePreset(string fullText, int isEnabled)
        {
            m_wlanSenseEvmRangeSearch = isEnabled;
        }

        /// <summary>
        /// Restores the EVM window on each active sense instrument: the interval goes to
        /// m_wlamMaxMimoChannels and the offset to 0. Both change flags are cleared, whereas the
        /// interval and offset commands set them true.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:EVM:TIME:PRESet")]
        public void WlanSenseEvmMeasTimePreset(string fullText)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.EvmMeasIntChangeFlag = false;
                inst.SenseSettings.EvmMeasInt = m_wlamMaxMimoChannels;
                inst.SenseSettings.EvmMeasOffsetChangeFlag = false;
                inst.SenseSettings.EvmMeasOffset = 0;
            }
        }

        [Intercept("KS:WLAN:SENSe:EVM:TIME:INTerval")]
        public void WlanSenseEvmMeasInt(string fullText, int measureInt)
        {
           foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.EvmMeasInt = measureInt;
                inst.SenseSettings.EvmMeasIntChangeFlag = true;
            }
            // Changing the interval discards the stored per-symbol EVM results; the offset handler
            // below leaves them in place.
            m_txEvmSymbolResults.Reset();
        }

        [Intercept("KS:WLAN:SENSe:EVM:TIME:OFFSet")]
        public void WlanSenseEvmMeasOffset(string fullText, int measureOffset)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.EvmMeasOffset = measureOffset;
                inst.SenseSettings.EvmMeasOffsetChangeFlag = true;
            }
        }

        [Intercept("KS:WLAN:SENSe:CALCulate:SYMBol?")]
        public string WlanSenseEvmSymbol1kResult(string fullText, int evmIndex)
        {
            return ActivePortResultTxEvmSymbol(evmIndex, m_txEvmSymbolResults.EvmSymbol);
        }
        [Intercept("KS:WLAN:SENSe:CALCulate:SYMBol:CHAIn?")]
        public string WlanSenseEvmSymbol1kResultPerChain(string fullText, int evmIndex)
        {
            // The chain number is the single character right after "CHAIn", so only single-digit
            // chains are read whole, and a non-digit there makes Convert.ToInt16 throw out of the
            // handler. Example: "...SYMBol:CHAIn3? 1" gives chain 3.
            int chainIndex = fullText.IndexOf("CHAIn");
            int chainNum = Convert.ToInt16(fullText.Substring(chainIndex + 5, 1));
            return ActivePortResultTxEvmSymbol(evmIndex, m_txEvmSymbolResults.EvmSymbol, chainNum);
        }

        [Intercept("KS:WLAN:SENSe:CALCulate:SYMBol:CHAIn:NUMBer")]
        public void WlanSenseEvmSymbol1kResultChainNumber(string fullText, int chainNumber)
        {
            // Stored for the per-index query, which takes its chain from this value rather than
            // from its own text.
            longPktEvmSymbolChainNumber = chainNumber;
        }

        [Intercept("KS:WLAN:SENSe:CALCulate:SYMBol:CHAIn:INDex?")]
        public string WlanSenseEvmSymbol1kResultPerIndex(string fullText, int dummyIndex)
        {
            // The index is the text between "INDex" and "?".
            int indexStart = fullText.IndexOf("INDex");
            int indexEnd = fullText.IndexOf("?");
            // Example: "...CHAIn:INDex12?" yields the substring "12" and index 12.
            int indexPerChain = Convert.ToInt16(fullText.Substring(indexStart + 5, indexEnd - indexStart - 5));

            // The EVM index is fixed at 1, and the chain comes from the last CHAIn:NUMBer command,
            // so that command must come first to select a different chain.
            return ActivePortResultTxEvmSymbolPerIndx(1, m_txEvmSymbolResults.EvmSymbol, longPktEvmSymbolChainNumber, indexPerChain);
        }

        [Intercept("KS:WLAN:SENSe:CONFigure:PACKet:PAYLoad:LENGth")]
        public void WlanSenseWfmPacketPayloadLenght(string fullText, int payloadLength)
        {
            // Stored only in the field; unlike the source payload command, no instrument setting
            // is written.
            m_wlandutPayloadLen = payloadLength;
        }

        /// <summary>
        /// The integer and text forms share one command. Each writes the value to every active
        /// sense instrument and copies it into m_wlanevmPilotTracking_Amp for the query. The field
        /// is only written inside the loop, so with no active instruments it keeps its old value.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:AMPLitudue")]
        public void WlanSenseEvmPilotTrackingAmp(string fullText, int pilotTrackAmp)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.EvmMeasPilotTrackingAmp = pilotTrackAmp;
                m_wlanevmPilotTracking_Amp = pilotTrackAmp;
            }
        }

        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:AMPLitudue")]
        public void WlanSenseEvmPilotTrackingAmp(string fullText, string pilotTrackAmp)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                // Any text containing "on", in any case, selects 1; everything else, including
                // "1", selects 0.
                if (pilotTrackAmp.ToLower().Contains("on"))
                {
                    inst.SenseSettings.EvmMeasPilotTrackingAmp = 1;
                    m_wlanevmPilotTracking_Amp = 1;
                }
                else
                {
                    inst.SenseSettings.EvmMeasPilotTrackingAmp = 0;
                    m_wlanevmPilotTracking_Amp = 0;
                }
            }
        }

        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:AMPLitudue?")]
        public string WlanSenseEvmPilotTrackingAmp(string fullText)
        {
            // Only 0 reads back as OFF; any other stored integer, such as 2 from the integer form,
            // reads ON.
            if(m_wlanevmPilotTracking_Amp == 0)
            { return "OFF"; }
            else return "ON";
        }

        /// <summary>
        /// Phase follows the same integer, text and query pattern as amplitude, copied into
        /// m_wlanevmPilotTracking_Phase.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:PHASe")]
        public void WlanSenseEvmPilotTrackingPhase(string fullText, int pilotTrackPhase)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.EvmMeasPilotTrackingPhase = pilotTrackPhase;
                m_wlanevmPilotTracking_Phase = pilotTrackPhase;
            }
        }
        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:PHASe")]
        public void WlanSenseEvmPilotTrackingPhase(string fullText, string pilotTrackPhase)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                if (pilotTrackPhase.ToLower().Contains("on"))
                {
                    inst.SenseSettings.EvmMeasPilotTrackingPhase = 1;
                    m_wlanevmPilotTracking_Phase = 1;
                }
                else
                {
                    inst.SenseSettings.EvmMeasPilotTrackingPhase = 0;
                    m_wlanevmPilotTracking_Phase = 0;
                }
            }
        }

        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:PHASe?")]
        public string WlanSenseEvmPilotTrackingPhase(string fullText)
        {
            if(m_wlanevmPilotTracking_Phase == 0)
            { return "OFF"; }
            else return "ON";
        }

        /// <summary>
        /// Timing follows the same pattern, copied into m_wlanevmPilotTracking_Timing.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:TIMing")]
        public void WlanSenseEvmPilotTrackingTiming(string fullText, int pilotTrackTiming)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.EvmMeasPilotTrackingTiming = pilotTrackTiming;
                m_wlanevmPilotTracking_Timing = pilotTrackTiming;
            }
        }
        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:TIMing")]
        public void WlanSenseEvmPilotTrackingTiming(string fullText, string pilotTrackTiming)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                if (pilotTrackTiming.ToLower().Contains("on"))
                {
                    inst.SenseSettings.EvmMeasPilotTrackingTiming = 1;
                    m_wlanevmPilotTracking_Timing = 1;
                }
                else
                {
                    inst.SenseSettings.EvmMeasPilotTrackingTiming = 0;
                    m_wlanevmPilotTracking_Timing = 0;
                }
            }
        }

        [Intercept("KS:WLAN:SENSe:EVM:PILot:TRACking:TIMing?")]
        public string WlanSenseEvmPilotTrackingTiming(string fullText)
        {
            if(m_wlanevmPilotTracking_Timing == 0)
            { return "OFF"; }
            else return "ON";
        }

        /// <summary>
        /// Frequency sync is written per instrument and copied into a field like the pilot
        /// settings, but its query returns the stored integer itself rather than ON or OFF.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:EVM:FREQuency:SYNC")]
        public void WlanSenseEvmFreqSync(string fullText, int freqSync)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.EvmMeasFreqSync = freqSync;
                m_wlanevmFreqSync = freqSync;
            }
        }

        [Intercept("KS:WLAN:SENSe:EVM:FREQuency:SYNC?")]
        public int WlanSenseEvmFreqSync(string fullText)
        {
            return m_wlanevmFreqSync;
        }

        /// <summary>
        /// All three stream-count fields take the same value. m_SenseStreamCounts gets it at
        /// positions 0 through one less than the number of active sense instruments, and with none
        /// active nothing changes.
        /// </summary>
        [Intercept("KS:WLAN:AX:STReam:COUNt")]
        public void WlanAxStreamCount(String fullText, int streamcount)
        {
            int index = 0;
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                m_wlan11axsteamcount = streamcount;
                m_sourceStreamCount = streamcount;
                m_SenseStreamCounts[index] = streamcount;
                index++;
            }
        }

        [Intercept("KS:WLAN:SENSe:EVM:COMP")]
        public void WlanSenseEvmIqComp(string fullText, int iqComp)
        {
            // Only 1 turns compensation on; every other value, such as 2 or -1, stores 0. No
            // instrument is written.
            if (iqComp == 1)
            {
                m_wlanevmIqCompensation = 1;
            }
            else
                m_wlanevmIqCompensation = 0;
        }

        [Intercept("KS:WLAN:SENSe:EVM:COMP?")]
        public int WlanSenseEvmIqComp(string fullText)
        {
            return m_wlanevmIqCompensation;
        }

        /// <summary>
        /// Reset clears the new-value flag and zeroes the rate on each instrument. The adjust
        /// command sets the rate and raises the flag, which is raised even when no instrument is
        /// active.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:CONFigure:SCSPacing:ADJust:RESet")]
        public void WlanSenseConfigureSubcarrierSpacingAdjustReset(string fullText)
        {
            m_wlanSubCarrierSpacingAdjustRateNew = false;
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.SubCarrierSpacingAdjustRate = 0;
            }
        }

        [Intercept("KS:WLAN:SENSe:CONFigure:SCSPacing:ADJust")]
        public void WlanSenseConfigureSubcarrierSpacingAdjust(string fullText, double ScSpacing)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                inst.SenseSettings.SubCarrierSpacingAdjustRate = ScSpacing;
            }
            m_wlanSubCarrierSpacingAdjustRateNew = true;
        }


        /// <summary>
        /// "ON" in any case switches all correction sets on; any other text switches them off.
        /// </summary>
        [Intercept("KS:WLAN:SENSe:CORR:ALL")]
        public void KSWlanSenseCorrCsetAllOper(String fullText, String operation)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                if (operation.ToUpper() == "ON")
                    inst.Write(":CORR:CSET:ALL ON");
                else
                    inst.Write(":CORR:CSET:ALL OFF");
            }
        }

        [Intercept("KS:WLAN:SENSe:RAD:STAN")]
        public void KSWlanSenseRadioStandard(String fullText,String mode)
        {
            foreach (InstIo inst in m_wlanSensePorts[1].ActiveInsts)
            {
                // The mode text is appended unchanged, so the instrument receives whatever the
                // caller sent.
                inst.Write("LSEQ:WLAN:RAD:STAN "+mode);
            }
        }

        // KS:WLAN:SOURce:WFM:MARKer:IMPRove
        [Intercept("KS:WLAN:SOURce:WFM:MARKer:IMPRove")]
        public void WlanSourceWfmMarkerImprove(string fullText, int markerOn)
        {
            // The marker setting follows the same integer, text and query pattern as pilot
            // tracking, applied to the source port instruments and copied into
            // m_wlanSourceWfmMarkerImprove.
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.wfmMarkerImproved = markerOn;
                m_wlanSourceWfmMarkerImprove = markerOn;
            }
        }
        [Intercept("KS:WLAN:SOURce:WFM:MARKer:IMPRove")]
        public void WlanSourceWfmMarkerImprove(string fullText, string markerOn)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                if (markerOn.ToLower().Contains("on"))
                {
                    inst.SourceSettings.wfmMarkerImproved = 1;
                    m_wlanSourceWfmMarkerImprove = 1;
                }
                else
                {
                    inst.SourceSettings.wfmMarkerImproved = 0;
                    m_wlanSourceWfmMarkerImprove = 0;
                }
            }
        }

        [Intercept("KS:WLAN:SOURce:WFM:MARKer:IMPRove?")]
        public string WlanSourceWfmMarkerImprove(string fullText)
        {
            if (m_wlanSourceWfmMarkerImprove == 0)
            { return "OFF"; }
            else return "ON";
        }

        [Intercept("KS:WLAN:SOURce:CONFigure:WFM:LENGth:METHod")]
        public void WlanSourceWfmLengthMethod(string fullText, string wfmlengthMethod)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                // The method text is stored as given, with no check of its value.
                inst.SourceSettings.WaveformLengthMethodFlag = wfmlengthMethod;
            }
        }



        [Intercept("KS:WLAN:SOURce:CONFigure:PACKet:PAYLoad:LENGth")]
        public void WlanSourceWfmPacketPayloadLength(string fullText, int payloadLength)
        {
            // Payload, symbol and packet lengths are each copied unchanged onto every active
            // source instrument; none is copied into a field, so nothing here can answer a query
            // for them.
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.payloadLength = payloadLength;
            }
        }

        [Intercept("KS:WLAN:SOURce:CONFigure:PACKet:PAYLoad:SYMBol:LENGth")]
        public void WlanSourceWfmPacketPayloadSymbolLength(string fullText, int payloadSymbolLength)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.payloadSymbolLength = payloadSymbolLength;
            }
        }
        [Intercept("KS:WLAN:SOURce:CONFigure:WFM:PACKet:LENGth")]
        public void WlanSourceWfmPacketLength(string fullText, int pktlengthus)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.packetLengthus = pktlengthus;
            }
        }

        /// <summary>
        /// Idle interval and duty cycle share the IdleInterval setting, and useDutCycleFlag records
        /// which of the two it holds. Whichever command comes last sets both.
        /// </summary>
        [Intercept("KS:WLAN:SOURce:CONFigure:WFM:IDLE:INTErval")]
        public void WlanSourceWfmIdleInterval(string fullText, int idleInterval)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.IdleInterval = idleInterval;
                inst.SourceSettings.useDutCycleFlag = false;
            }
        }

        [Intercept("KS:WLAN:SOURce:CONFigure:WFM:DUTY:CYCLe")]
        public void WlanSourceWfmDutyCycle(string fullText, int dutyCycle)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                // Only duty cycles from 1 to 99 are taken; 0, 100 or any other value leaves both
                // settings as they were, with no error.
                if (dutyCycle > 0 && dutyCycle < 100)
                { 
                inst.SourceSettings.IdleInterval = dutyCycle;
                inst.SourceSettings.useDutCycleFlag = true;
                }
            }
        }

        [Intercept("KS:WLAN:SOURce:CONFigure:WFM:LTF:SYZE")]
        public void WlanSourceWfmLTFSyze(string fullText, int ltfSyze)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                // 1 and 2 are kept as they are, and any other value, such as 3 or 0, becomes 4.
                if (ltfSyze==1)
                    inst.SourceSettings.LTFSyze = 1;
                else if (ltfSyze == 2)
                    inst.SourceSettings.LTFSyze = 2;
                else
                    inst.SourceSettings.LTFSyze = 4;
            }
        }

        /// <summary>
        /// Setting a rate raises sclRateNew even when no source instrument is active.
        /// </summary>
        [Intercept("KS:WLAN:SOURce:CONFigure:ARB:SCLK:RATE")]
        public void WlanSourceConfigureArbSclRate(string fullText, double sclRate)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.sclRate = sclRate;
            }
            sclRateNew = true;
        }

        [Intercept("KS:WLAN:SOURce:CONFigure:ARB:SCLK:RATE:RESet")]
        public void WlanSourceConfigureArbSclRateReset(string fullText)
        {
            // Reset zeroes both the rate and the adjust rate, so it undoes the rate and adjust
            // commands alike.
            sclRateNew = false;
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.sclRate = 0;
                inst.SourceSettings.sclkAdjustRate = 0;
            }
        }

        /// <summary>
        /// Writes only sclkAdjustRate and leaves sclRate alone, but raises the same sclRateNew flag
        /// as the rate command.
        /// </summary>
        [Intercept("KS:WLAN:SOURce:CONFigure:ARB:SCLK:ADJust")]
        public void WlanSourceConfigureArbSclRateAdjust(string fullText, double sclRate)
        {
            foreach (InstIo inst in m_wlanSourcePorts[1].ActiveInsts)
            {
                inst.SourceSettings.sclkAdjustRate = sclRate;
            }
            sclRateNew = true;
        }
    }
}

/*
 * Sets up and runs WLAN measurements on every active analyzer module of one DUT's sense ports, in
 * one of two ways. WlanSenseInitiateSeqan switches each module to SEQAN mode and writes EVM,
 * trigger hold-off and trigger-type settings. It then fills the shared seq object with
 * acquisitions and analysis steps, loads it, can sweep the preset power for the lowest EVM, and
 * arms without waiting. A second loop waits on each module, fetches through the TPC or normal
 * fetch helper, and retries while the burst is flagged bad. WlanSenseInitiateOBM instead drives a
 * direct EVM measurement with SCPI writes, an optional range search and a polled single run, and
 * keeps the raw fetch strings in m_wlanSavedEvmmFetches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using Agilent.Interceptor.Framework;
using Platform.Ext;


using System.Linq;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Runtime.CompilerServices;
using System.Threading;
using Platform;
using System.Linq.Expressions;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        //Sequence Analyzer Measurement
        private void WlanSenseInitiateSeqan(int dut_index, bool[] do_modulation, bool[] do_sem, bool[] do_obw, bool[] do_pow, bool[] do_OFDMA)
        {
            // Nothing in this method changes stdindex, so every module reads entry 0 of do_sem,
            // do_modulation, m_senseAverageCount, m_wlanSenseStd and the other per-standard
            // arrays.
            int stdindex = 0;
            string ret;
            string wlanStdSeqan;
            // It also decides the TPC branch in the fetch loop below, which works it out again
            // for each instrument.
            bool RefLevelTpc = false;   //This flag is used to indicate that the reference level is in TPC range, if so we will override the trigger type to be video
            // Keeps this value unless the ParamStd branch replaces it with
            // m_senseFreqBw[stdindex]; it is only passed on to ApplyMeasOptions.
            double am = 20000000.0;
            ExtInstrument extInstrument;
            InstIo.SenseSettings_t senset;
            List<int> DUTports_instantiated_temp;
            // trigholdlen feeds both the acquisition trigger delay and the duration sums below, so
            // it must be set before atrdur is computed.
            double atrdur, reflevel, freqHz, atrdur_second_analysis, MeasDur, trigholdlen, VideoDelay, AnalysisStepTime;
            string freqString;
            int do_chan_est;
            string triggerType;
            double triggerLevel;
            int ReplayGain;
            int average_count;
            int average_it;
            int average_ind;
            string InputTriggerType;
            // New Acquisition objects are made on each averaging pass and added to the shared seq,
            // so nothing made in one pass is reused in the next.
            Acquisition Seq_Acquisition_1, Seq_Acquisition_2;
            AnalysisStep Seq_Analys;

            int DUT_ind;
            string ACQstr;
            Acquisition Seq_Acquisition_3;
            // This first loop only configures and arms each module. All waiting and fetching is
            // left to the second loop, so every module is armed before any of them is waited on.
            foreach (InstIo inst in this.m_wlanSensePorts[dut_index].ActiveInsts)
            {

                // ParamStd takes both the standard and the bandwidth from the per-index arrays.
                // The other method uses the single m_wlanSenseStdOld string and leaves am at its
                // default.
                if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                {
                    wlanStdSeqan = this.m_wlanSenseStd[stdindex];
                    am = this.m_senseFreqBw[stdindex];

                }
                else
                {
                    wlanStdSeqan = this.m_wlanSenseStdOld;
                }
                // ModuleIndex is zero-based, while WlanSetMode is given the module number plus
                // one.
                WlanSetMode(dut_index, inst.ModuleIndex + 1, "SEQAN");
                extInstrument = inst.PlatformInst;
                senset = inst.SenseSettings;

                // The TPC branch needs all three conditions: reference level exactly 35 above the
                // trigger level (an exact double compare), a nonzero m_wlanTpcSpeedup, and no SEM.
                // Example: reference 10 and trigger -25 qualify, but trigger -24.5 does not.
                if (((senset.ReferenceLevel - senset.TriggerLevel) == 35) && (0 != m_wlanTpcSpeedup) && !do_sem[stdindex])
                {
                    RefLevelTpc = true; //We take this sweep in TPC range
                }
                else
                {
                    RefLevelTpc = false;
                }

                // The module's first DUT port is made zero-based and used below to index
                // m_wlanEvmChanEstMethod. Example: ports [3, 4] give DUT_ind 2. If the lookup
                // returns null, index 0 is used.
                DUTports_instantiated_temp = m_wlanSensePorts[dut_index].ModuleIndexToDutPorts(inst.ModuleIndex);
                DUT_ind = 0;
                if (DUTports_instantiated_temp != null)
                {
                    DUT_ind = DUTports_instantiated_temp[0] - 1;
                }
                //Translation of EVM configuration for WLAN AX SEQAN
                if (wlanStdSeqan == "AC20" ||
                    wlanStdSeqan == "AC40" ||
                    wlanStdSeqan == "AC80" ||
                    wlanStdSeqan == "ACT80" ||
                    wlanStdSeqan == "AC160" ||
                    wlanStdSeqan == "AX20" ||
                    wlanStdSeqan == "AX40" ||
                    wlanStdSeqan == "AX80" ||
                    wlanStdSeqan == "AXT80" ||
                    wlanStdSeqan == "AX160" ||
                    wlanStdSeqan == "N20" ||
                    wlanStdSeqan == "N40" ||
                    wlanStdSeqan.ToLower().Contains("ofdma"))
                {
                    // In the TPC branch none of the EVM sync, compensation or equalizer settings
                    // are written, so the module keeps whatever it had before.
                    if (RefLevelTpc != true)
                    {
                        // 11ax standards take the sync mode from the per-module CFO method and the
                        // others from the channel-estimation method. In both cases a
                        // case-sensitive "PPD" or "FULL" substring selects PPD and anything else
                        // selects PRE.
                        if (wlanStdSeqan.Contains("AX"))
                        {
                            if (m_wlanCFOMethod[inst.ModuleIndex].Contains("PPD") || m_wlanCFOMethod[inst.ModuleIndex].Contains("FULL"))
                            {
                                inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PPD");
                            }
                            else
                            {
                                inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PRE");
                            }
                        }
                        else
                        {
                            if (m_wlanEvmChanEstMethod[inst.ModuleIndex].Contains("PPD") || m_wlanEvmChanEstMethod[inst.ModuleIndex].Contains("FULL"))
                            {
                                inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PPD");
                            }
                            else
                            {
                                inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PRE");
                            }
                        }
                        // IQ compensation is written only for PXA and VXT models. It is on only
                        // for non-BG standards with m_wlanevmIqCompensation equal to 1.
                        if (InstrumentModel.PXA == this.m_model || InstrumentModel.VXT == this.m_model)
                        {
                            if (!wlanStdSeqan.Contains("BG") && m_wlanevmIqCompensation == 1)
                            {
                                inst.Write("LSEQ:WLAN:EVM:COMP ON");
                            }
                            else
                            {
                                inst.Write("LSEQ:WLAN:EVM:COMP OFF");
                            }
                        }

                        // Unlike the sync choice above, this needs an exact match (after
                        // upper-casing) with PRE or PREAMBLE to pick SEQ. Every other value, empty
                        // included, picks SDAT.
                        if (m_wlanEvmChanEstMethod[DUT_ind].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[DUT_ind].ToUpper() == "PREAMBLE")
                        {
                            inst.Write("CALC:LSEQ:WLAN:EVM:EQU:TMOD SEQ");
                        }
                        else
                        {
                            inst.Write("CALC:LSEQ:WLAN:EVM:EQU:TMOD SDAT");
                        }
                    }
                }

                //Determine if we need to set up a multiple acquisition for SEM
                if (do_sem[stdindex] && m_wlanMaskMultipleAcq != 0)
                {
                    // This is written only when SEM is requested and m_wlanMaskMultipleAcq is
                    // nonzero; nothing in this method turns it back off.
                    inst.Write("SERV:LSEQ:MULT:ACQ:STAT 1");
                }


                //Determine the trigger hold off
                trigholdlen = -0.01;
                // This branch runs only when a positive hold-off is set and the sweep is in TPC
                // range. The hold-off value is sent in microseconds by appending "e-6" (20 becomes
                // "20e-6"), and trigholdlen keeps its default of -0.01.
                if (m_wlantriggerholdoffseqan > 0 && RefLevelTpc != false)
                {
                    inst.Write("TRIG:LSEQ:HOLD:STAT 1");
                    inst.Write("TRIG:LSEQ:HOLD " + m_wlantriggerholdoffseqan + "e-6");
                    // A calibration hold type of 0 selects BELow; any other value selects ABOVe.
                    if (m_wlanCalibrationtriggerholdofftypeseqan == 0)
                    {
                        inst.Write("TRIG:LSEQ:HOLD:TYPE BEL");
                    }
                    else
                    {
                        inst.Write("TRIG:LSEQ:HOLD:TYPE ABOVe");
                    }
                }
                else if ((m_wlanVerificationtriggerholdoffseqan > 0 || m_wlanVerificationFor11agtriggerholdoffseqan > 0))
                {
                    // Verification hold-off is applied only outside TPC. In TPC range nothing is
                    // written here and trigholdlen stays at -0.01.
                    if (RefLevelTpc != true)
                    {
                        inst.Write("TRIG:LSEQ:HOLD:STAT 1");
                        if (m_wlantriggerholdofftypeseqan == 1)
                        {
                            inst.Write("TRIG:LSEQ:HOLD:TYPE ABOVe");
                            if (wlanStdSeqan == "AG")
                            {
                                inst.Write("TRIG:LSEQ:HOLD " + m_wlanVerificationFor11agtriggerholdoffseqan + "e-6");
                                // trigholdlen becomes minus the extra delay plus the hold-off,
                                // divided by 1000. Example: extra 5 and hold-off 10 give -0.015.
                                // The later "- trigholdlen" steps then lengthen the durations by
                                // that amount.
                                trigholdlen = (double)-(m_wlanextratriggerdelay + m_wlanVerificationFor11agtriggerholdoffseqan) / 1000d;
                            }
                            else if (wlanStdSeqan == "BG")
                            {
                                inst.Write("TRIG:LSEQ:HOLD " + m_wlanVerificationFor11btriggerholdoffseqan + "e-6");
                                trigholdlen = (double)-(m_wlanextratriggerdelay + m_wlanVerificationFor11btriggerholdoffseqan) / 1000d;
                            }
                            else
                            {
                                inst.Write("TRIG:LSEQ:HOLD " + m_wlanVerificationtriggerholdoffseqan + "e-6");
                                trigholdlen = (double)-(m_wlanextratriggerdelay + m_wlanVerificationtriggerholdoffseqan) / 1000d;
                            }
                        }
                        else
                        {
                            // With the BELow type only the hold-off value is sent and trigholdlen
                            // stays at -0.01.
                            inst.Write("TRIG:LSEQ:HOLD:TYPE BEL");
                            if (wlanStdSeqan == "AG")
                            {
                                inst.Write("TRIG:LSEQ:HOLD " + m_wlanVerificationFor11agtriggerholdoffseqan + "e-6");
                            }
                            else if (wlanStdSeqan == "BG")
                            {
                                inst.Write("TRIG:LSEQ:HOLD " + m_wlanVerificationFor11btriggerholdoffseqan + "e-6");
                            }
                            else
                            {
                                inst.Write("TRIG:LSEQ:HOLD " + m_wlanVerificationtriggerholdoffseqan + "e-6");
                            }
                        }
                    }

                }


                // The glitch mask is set only when the SEQAN hold-off is exactly zero, so a
                // negative value skips it as well.
                if (0 == this.m_wlantriggerholdoffseqan)
                {
                    extInstrument.SetGlitchMask("LOW", 0.00001);
                }

                //Determine the SEQAN acquisition time
                atrdur = 0;
                //Sample to sample 1 EVM acquisition time is one slot
                atrdur = senset.DwellTime * 1000 - trigholdlen;
                // atrdur is DwellTime times 1000 minus trigholdlen, and the second analysis
                // subtracts trigholdlen once more. Example: DwellTime 0.002 and trigholdlen -0.01
                // give atrdur 2.01 and atrdur_second_analysis 2.02.
                atrdur_second_analysis = atrdur - trigholdlen;
                MeasDur = atrdur_second_analysis;
                // When an EVM offset or interval change is flagged for a modulation sweep, the
                // analysis window is stretched 65 times. Example: 2.02 becomes 131.3.
                if ((inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag) && do_modulation[stdindex])
                {
                    MeasDur = atrdur_second_analysis * 65;
                }

                // A positive acquisition time replaces everything computed above. Example: 1500
                // gives MeasDur 1.5. Zero or a negative value keeps the computed MeasDur.
                if (m_wlanSeqAcqTime_us > 0)
                { //greater than 0 is valid
                    MeasDur = m_wlanSeqAcqTime_us * 0.001;//convert from us to ms, which is the designated value of MeasDur
                }
                // This is the DelayAfter default for the main acquisition; the TPC branch below
                // replaces it with m_wlantpcRefDelay.
                VideoDelay = 0.1;

                //-----    Setup measurements Seqan
                reflevel = senset.ReferenceLevel;
                freqHz = senset.Frequency;
                // The frequency is scaled by 1e-6 and formatted with the current culture. Example:
                // 2412000000 becomes "2412".
                freqString = ((double)1e-6 * freqHz).ToString();

                //do_chan_est uses for TX channel estimation mode
                if ("BG" == wlanStdSeqan)
                {
                    // Only BG gives 0 here. Every other standard gives a nonzero value, which the
                    // InitIsOfdm flags below read as OFDM.
                    do_chan_est = 0;

                }
                else
                {
                    do_chan_est = 2048;//TX channel estimation mode is OFDM(Preamble or AP'PP)
                }

                triggerLevel = senset.TriggerLevel;
                triggerType = "VIDeo";
                // Mode 1 picks RFBurst when the reference level is at or above the threshold (-10
                // with TPC speedup, otherwise m_wlanSequenceRFBTriggerUseThreshold) and IMMediate
                // below it. Example: speedup on and reference -12 give IMMediate. Mode 2 is
                // immediate, mode 0 is video, and any other value is RFBurst.
                if (1 == this.m_wlanSequenceTriggerSetup)
                { // #5175 defualt to RFBurst
                    if (senset.ReferenceLevel >= (0 != m_wlanTpcSpeedup ? -10.0 : this.m_wlanSequenceRFBTriggerUseThreshold))
                        triggerType = "RFBurst";
                    else
                        triggerType = "IMMediate";
                }
                else if (2 == this.m_wlanSequenceTriggerSetup)
                {
                    triggerType = "IMMediate";
                }
                else if (0 == this.m_wlanSequenceTriggerSetup)
                {
                    triggerType = "VIDeo";
                }
                else
                {
                    triggerType = "RFBurst";
                }

                // In TPC range the mode choice above is discarded. The trigger is always video at
                // the reference level plus the TPC offset; for example, reference 5 and offset -20
                // give -15.
                if (RefLevelTpc == true)
                {
                    triggerType = "VIDeo";
                    triggerLevel = reflevel + this.m_wlantpcTriggerLevelOffset;
                }
                else
                {
                    // A value of 1 keeps the trigger level from the sense settings. Any other
                    // value is an offset from the reference level: reference 10 and -30 give -20,
                    // and 0 puts the trigger at the reference level.
                    if (this.m_wlanTriggerLevelFromXtt != 1)
                    {
                        triggerLevel = senset.ReferenceLevel + (double)this.m_wlanTriggerLevelFromXtt;
                    }
                }

                Output.Log("Information", "", "SeqAcqTrigType is " + triggerType, "");
                Output.Log("Information", "", "SeqAcqTrigLevel is " + triggerLevel, "");

                // sequenceType and seq are shared class state.
                sequenceType = SequenceType.MultipleAcq;

                //Initiate settings for sequenced analyzer
                extInstrument.SequencerSettings.RFLevelAutoRules = SequencerSetup.RFLevelAutoRuleType.None;
                // Clearing seq here keeps each module's sequence free of acquisitions left from
                // the previous module before LoadAnalyzerSequence sends it.
                seq.Acquisitions.Clear();

                // ReplayGain is a measurement bitmap built by adding filter flags. Each flag is
                // added at most once per module, and the result becomes the MeasurementBitmap of
                // the modulation analysis step.
                ReplayGain = 0;
                AnalysisStepTime = 0;
                if (!RefLevelTpc)
                {
                    if (do_modulation[stdindex])
                    {
                        ReplayGain = ReplayGain + WlanMeasurementFilterType.EvmFilter;
                        if (!m_wlanDemodHasPower)
                        {
                            ReplayGain = ReplayGain + WlanMeasurementFilterType.OmitPowerAvgWarning;
                        }
                        // AC20 alone adds the differential EVM filter and writes its 25 MHz
                        // bandwidth.
                        if ("AC20" == wlanStdSeqan)
                        {
                            ReplayGain = ReplayGain + WlanMeasurementFilterType.DifferentialEvmFilter;
                            inst.Write("LSEQ:BIQD:DIF:BAND 25 MHz");
                        }

                        // 11ax standards use their own tracking setup; all other modulation sweeps
                        // go through ApplyTrackingForEVMSeqMode with the standard string.
                        if (!wlanStdSeqan.Contains("AX"))
                        {
                            ApplyTrackingForEVMSeqMode(inst, wlanStdSeqan, stdindex);
                        }
                        else
                        {
                            ApplyTrackingForEVMSeqModeFor11ax(inst, stdindex);
                        }
                        // The result holders for modulation are primed with the center frequency
                        // and the OFDM flag before any fetch.
                        m_txModResults.InitCenterFreq = freqHz;
                        m_txModResults.InitIsOfdm = do_chan_est != 0;
                    }
                    if (do_obw[stdindex])
                    {
                        ReplayGain = ReplayGain + WlanMeasurementFilterType.SpectrumFilter;
                    }

                }
                else
                { //This is for TXPWR gain error compensation, we enable EVM filter to inflate power buffer
                    // TPC sweeps enable only the EVM filter. Their timing comes from the TPC
                    // capture length and offset instead of the dwell time. Example: length 200,
                    // offset 50 and trigholdlen -0.01 give atrdur_second_analysis 0.26,
                    // AnalysisStepTime 0.06 and atrdur 0.2.
                    ReplayGain = ReplayGain + WlanMeasurementFilterType.EvmFilter;
                    VideoDelay = this.m_wlantpcRefDelay;

                    atrdur_second_analysis = (m_wlanTpcCaptureLen + m_wlanTpcCaptureOffset) * 0.001 - trigholdlen;
                    AnalysisStepTime = m_wlanTpcCaptureOffset * 0.001 - trigholdlen;
                    atrdur = m_wlanTpcCaptureLen * 0.001;
                }

                average_count = m_senseAverageCount[stdindex];
                average_it = 1;
                // This defaults to RFBurst even without OFDMA, because the SEM offset acquisitions
                // further down also use it.
                InputTriggerType = "RFBurst";
                if (do_OFDMA[stdindex] == true)
                {
                    // The OFDMA trigger setting maps 0 to immediate, 1 to video and 2 to RFBurst;
                    // any other value falls back to RFBurst.
                    switch (m_wlan11axOfdmaSisoTriggerType)
                    {
                        case 0:
                            InputTriggerType = "IMMediate";
                            break;
                        case 1:
                            InputTriggerType = "VIDeo";
                            break;
                        case 2:
                            InputTriggerType = "RFBurst";
                            break;
                        default:

                            InputTriggerType = "RFBurst";
                            break;
                    }
                }
                // The SEM block below overwrites triggerType during each pass. This copy keeps the
                // main acquisition's trigger the same on every averaging pass.
                string ModTriggerType = triggerType;
                for (average_ind = 0; average_ind < average_count; average_ind++)
                {
                    if (do_sem[stdindex])
                    {
                        // With SEM, each averaging pass takes N+1 acquisition numbers, where N is
                        // m_wlanFtmSemAcquisitionNumberSiso. Example: N = 5 numbers pass 0 from 1
                        // and pass 1 from 7. Without SEM, pass k is simply number k+1.
                        average_it = 1 + (m_wlanFtmSemAcquisitionNumberSiso + 1) * average_ind;
                    }
                    else
                    {
                        average_it = 1 + average_ind;
                    }

                    // Duration uses atrdur in TPC range or when no acquisition-time override is
                    // set, and the override converted to ms otherwise. OFDMA sweeps replace the
                    // trigger type and use the reference level plus the OFDMA offset as trigger
                    // level.
                    Seq_Acquisition_1 = new Acquisition
                    {
                        Number = average_it,
                        Standard = "WLAN",
                        Power = reflevel,
                        FreqChan = freqString,
                        DelayAfter = VideoDelay,
                        Duration = (RefLevelTpc == true || m_wlanSeqAcqTime_us <= 0) ? atrdur : m_wlanSeqAcqTime_us * 0.001,//convert from us to ms, which is the designated value of measdur
                        InputTriggerType = ((do_OFDMA[stdindex] == false) ? ModTriggerType : InputTriggerType),
                        InputTriggerLevel = (do_OFDMA[stdindex] == false) ? triggerLevel : (senset.ReferenceLevel + m_wlan11axOfdmaSisoTriggerLevelOffset),
                        OutputTrigger = "NONe",
                        InputTriggerDelay = trigholdlen
                    };
                    if (do_sem[stdindex])
                    {
                        // The RFBurst assignment is always replaced by one of the branches below.
                        // They follow the same mode rules as the main trigger, but read
                        // m_wlanSequenceSemTriggerSetup.
                        triggerType = "RFBurst";//spectral mask must use RFBurst    
                        if (this.m_wlanSequenceSemTriggerSetup == 1)
                        { // #5307 defualt to RFBurst
                            if (senset.ReferenceLevel >= (0 != m_wlanTpcSpeedup ? -10.0 : this.m_wlanSequenceRFBTriggerUseThreshold))
                                triggerType = "RFBurst";
                            else
                                triggerType = "IMMediate";
                        }
                        else if (this.m_wlanSequenceSemTriggerSetup == 2)
                        {
                            triggerType = "IMMediate";
                        }
                        else if (this.m_wlanSequenceSemTriggerSetup == 0)
                        {
                            triggerType = "VIDeo";
                        }
                        else
                        {
                            triggerType = "RFBurst";
                        }
                        // When SEM follows, the main acquisition gets a longer post-delay and the
                        // NORM input band.
                        Seq_Acquisition_1.DelayAfter = 0.3;
                        Seq_Acquisition_1.RFInputBand = "NORM";
                        seq.Acquisitions.Add(Seq_Acquisition_1);
                        // The mask result holder is primed with the same center frequency and OFDM
                        // flag as the modulation results.
                        SmaskResults.InitCenterFreq = freqHz;
                        SmaskResults.InitIsOfdm = (do_chan_est != 0);

                        //Start Setting up second acquisition for SEM
                        Seq_Acquisition_2 = new Acquisition
                        {
                            Number = 2 + (m_wlanFtmSemAcquisitionNumberSiso + 1) * average_ind,
                            Standard = "WLAN",
                            IntegrationType = "PRIMary",
                            DelayAfter = 0.5,
                            Power = reflevel + m_wlansempeakmargin,
                            FreqChan = freqString,
                            Duration = atrdur_second_analysis,
                            InputTriggerType = triggerType,
                            InputTriggerLevel = triggerLevel,
                            OutputTrigger = "NONe",
                            InputTriggerDelay = trigholdlen,
                            RFInputBand = "NORM"
                        };
                        // The second SEM acquisition is numbered 2+(N+1)*pass. It is set
                        // m_wlansempeakmargin above the reference level, uses the SEM trigger
                        // chosen above and runs for atrdur_second_analysis.
                        seq.Acquisitions.Add(Seq_Acquisition_2);
                        //--Assign analysis step for second acqusition
                        Seq_Analys = new AnalysisStep(Seq_Acquisition_2)
                        {
                            Number = 1,
                            Power = reflevel + m_wlansempeakmargin - 10,
                            AbsoluteOffset = (RefLevelTpc == true) ? AnalysisStepTime : 0.0,
                            Duration = MeasDur,
                            MeasurementBitmap = WlanMeasurementFilterType.SpectrumFilter
                        };
                        // -999 means no override: the computed offset stays. Any other value
                        // replaces it, even in TPC range.
                        if (-999 != m_wlanFtmSemTriggerDelaySiso)
                        {
                            Seq_Analys.AbsoluteOffset = m_wlanFtmSemTriggerDelaySiso;
                        }

                        // Works the same as the offset above: -999 keeps MeasDur, and any other
                        // value sets the analysis duration.
                        if (-999 != m_wlanFtmSemAcquisitionTimeSiso)
                        {
                            Seq_Analys.Duration = m_wlanFtmSemAcquisitionTimeSiso;
                        }

                        Seq_Acquisition_2.AnalysisSteps.Add(Seq_Analys);
                        //----Start Setting up the 3rd to rest acqusition for SEM

                        triggerType = "IMMediate";
                        // This runs from 3+(N+1)*pass up to (N+1)*(pass+1), which is N-1
                        // acquisitions per pass. Example: N = 5 and pass 0 give numbers 3 to 6. If
                        // N is below 2, the loop body does not run.
                        for (int sem_ind = (3 + (m_wlanFtmSemAcquisitionNumberSiso + 1) * average_ind); sem_ind <= ((m_wlanFtmSemAcquisitionNumberSiso + 1) * (average_ind + 1)); sem_ind++)
                        {
                            triggerType = "IMMediate";
                            // The first (N-1)/2 offsets (integer division) are LOWer and the rest
                            // UPPer. Example: N = 5 gives offsets 0 and 1 LOWer, 2 and 3 UPPer.
                            // With m_wlanTrigTypeForSeqMaskOffsetNumb = 1, offsets 0 and 2 use
                            // InputTriggerType and the others trigger immediately.
                            if (sem_ind - (3 + (m_wlanFtmSemAcquisitionNumberSiso + 1) * average_ind) < (m_wlanFtmSemAcquisitionNumberSiso - 1) / 2)
                            {
                                ACQstr = "LOWer";
                                // The first m_wlanTrigTypeForSeqMaskOffsetNumb offsets on each
                                // side use the input trigger type; the others trigger immediately.
                                if (sem_ind - (3 + (m_wlanFtmSemAcquisitionNumberSiso + 1) * average_ind) < m_wlanTrigTypeForSeqMaskOffsetNumb)
                                { triggerType = InputTriggerType; }
                            }
                            else
                            {
                                ACQstr = "UPPer";
                                if (sem_ind - (3 + (m_wlanFtmSemAcquisitionNumberSiso + 1) * average_ind) - (m_wlanFtmSemAcquisitionNumberSiso - 1) / 2 < m_wlanTrigTypeForSeqMaskOffsetNumb)
                                { triggerType = InputTriggerType; }
                            }

                            // These acquisitions set only the number, standard, trigger,
                            // integration side and delay here. Power, frequency and duration are
                            // not assigned.
                            Seq_Acquisition_3 = new Acquisition
                            {
                                Number = sem_ind,
                                Standard = "WLAN",
                                InputTriggerType = triggerType,
                                IntegrationType = ACQstr,
                                DelayAfter = 0.5
                            };

                            seq.Acquisitions.Add(Seq_Acquisition_3);



                        }




                    }
                    else
                    {
                        // Without SEM, each averaging pass adds only its main acquisition.
                        seq.Acquisitions.Add(Seq_Acquisition_1);
                    }

                    //-- Mod Analysis step
                    Seq_Analys = new AnalysisStep(Seq_Acquisition_1)
                    {
                        Number = 1,
                        Power = reflevel - 10,
                        AbsoluteOffset = (RefLevelTpc == true) ? AnalysisStepTime : 0.0,
                        Duration = (!RefLevelTpc && m_wlanSeqMeasTime_us > 0) ? m_wlanSeqMeasTime_us * 0.001 : MeasDur,//convert from us to ms, which is the designated value of measdur,
                        MeasurementBitmap = ReplayGain
                    };
                    // Each pass attaches one modulation analysis step to its main acquisition. It
                    // uses power 10 below reference and the ReplayGain bitmap, and its duration
                    // comes from m_wlanSeqMeasTime_us when positive outside TPC, otherwise
                    // MeasDur.
                    Seq_Acquisition_1.AnalysisSteps.Add(Seq_Analys);
                }

                //load sequence with trigger type for each acquisition and corresponding analysis step
                ret = "";
                // A non-empty ret after loading is pushed onto the SCPI error list, and setup goes
                // on with the timeout and arming.
                extInstrument.LoadAnalyzerSequence(seq, ref ret, m_destFilenameSuffix);
                if (ret != "")
                {
                    m_wlanScpiErrors.PushError(ret);
                }

                //Write additional trigger timeout and enable trigger timeout
                inst.Write(":LSEQ:TIM:TRIG " + m_wlantriggertimeoutlen);
                inst.Write(":LSEQ:TIM:TRIG:STAT 1");
                if (!RefLevelTpc)
                {
                    // Measurement options are not applied to TPC sweeps.
                    ApplyMeasOptions(inst, wlanStdSeqan, am);
                }
                if (do_OFDMA[stdindex] == true)
                {
                    // With OFDMA auto-detection off, the RU allocation is loaded from a CSV file
                    // named after the standard index. Example: CSV_filePath plus "_0.csv".
                    if (m_wlanOfdmaAutoSense != 1)
                    {
                        inst.Write(":CALC:LSEQ:WLAN:EVM:RUAL:DET:AUTO OFF");
                        LoadCSVFile(inst, CSV_filePath + "_" + stdindex + ".csv", false);

                    }
                    else
                    {
                        inst.Write(":CALC:LSEQ:WLAN:EVM:RUAL:DET:AUTO ON");
                    }
                }

                if (m_wlanevmaveragenum > 1 && average_count == 1)
                {
                    average_count = m_wlanevmaveragenum;
                }
                var k1 = 0;
                // The range search tries 8 preset power levels, from reference+10 down to
                // reference-4 in steps of 2. Each one is armed and waited on, then field 19 of the
                // fetch is parsed. Because m_MinEVM starts at 0.0, only a result below zero is
                // kept. If none is, index 0 wins and reference+10 is restored.
                if (m_wlanSenseEvmRangeSearch != 0)
                {
                    m_MinEVM = 0.0;
                    var BestEvmindex = 0;
                    for (k1 = 0; k1 < 8; k1++)
                    {
                        inst.Write("LSEQ:ACQ:SET:PPOW " + (senset.ReferenceLevel + 10 - k1 * 2).ToString());
                        ret = "";
                        inst.PlatformInst.ArmTrigger(ref ret, false, 5000, null);
                        string retEvm = inst.Query("FETCh:LSEQ?");
                        var retEvm_splt = retEvm.Split(',');
                        double evmresult = Convert.ToDouble(retEvm_splt[19]);
                        if (evmresult < m_MinEVM)
                        {
                            m_MinEVM = evmresult;
                            BestEvmindex = k1;
                        }
                    }
                    inst.Write("LSEQ:ACQ:SET:PPOW " + (senset.ReferenceLevel + 10 - BestEvmindex * 2).ToString());
                }

                // Arming without waiting lets the loop go straight on to the next module. The
                // result is collected by WaitTrigger in the second loop.
                inst.PlatformInst.ArmTriggerNoWait(ref ret, false, 5000, null);
                Output.Log("Information", "", "Init Sequence Analyzer #" + (inst.ModuleIndex + 1), "");

            }

            // The second loop works out RefLevelTpc again for each module, because the value left
            // by the first loop belongs to the last module configured there.
            foreach (InstIo inst in this.m_wlanSensePorts[dut_index].ActiveInsts)
            {
                ret = "";
                average_count = m_senseAverageCount[stdindex];
                RefLevelTpc = ((inst.SenseSettings.ReferenceLevel - inst.SenseSettings.TriggerLevel) == 35) && (0 != m_wlanTpcSpeedup) && !do_sem[stdindex];
                // Waits up to 20000 (twice the timeout used for arming) before fetching.
                inst.PlatformInst.WaitTrigger(ref ret, false, 20000, null);
                if (RefLevelTpc == true)
                {
                    // The pauses before and after the TPC fetch happen only when the reference
                    // level is 12 or below and ActiveMask is exactly 1.
                    if (inst.SenseSettings.ReferenceLevel <= 12.0 && m_wlanSensePorts[dut_index].ActiveMask == 1)
                    {
                        Output.Log("Information", "", "RefLevel:" + inst.SenseSettings.ReferenceLevel, "Delay" + m_wlantpcbeforedelay_ms + "ms");
                        Output.Log("Information", "", "ActiveMask:" + m_wlanSensePorts[dut_index].ActiveMask, "Delay" + m_wlantpcbeforedelay_ms + "ms");
                        System.Threading.Thread.Sleep(m_wlantpcbeforedelay_ms);
                    }
                    WlanFetchSeqanSingleModuleForTPC(inst, average_count);
                    if (inst.SenseSettings.ReferenceLevel <= 12.0 && m_wlanSensePorts[dut_index].ActiveMask == 1)
                    {
                        Output.Log("Information", "", "RefLevel:" + inst.SenseSettings.ReferenceLevel, "Delay" + m_wlantpcafterdelay_ms + "ms");
                        Output.Log("Information", "", "ActiveMask:" + m_wlanSensePorts[dut_index].ActiveMask, "Delay" + m_wlantpcafterdelay_ms + "ms");
                        System.Threading.Thread.Sleep(m_wlantpcafterdelay_ms);
                    }
                }
                else
                {
                    // Outside TPC, the full fetch gets the configured modulation, mask, OBW, power
                    // and OFDMA selections for this standard index.
                    WlanFetchSeqanSingleModule(inst, average_count, m_wlanConfModulation[stdindex], m_wlanConfigSmask[stdindex], m_wlanConfigObw[stdindex], m_wlanConfigPower[stdindex], m_senseOFDMA[stdindex]);
                }


                var retrycount = 0;

                // Retries happen only when m_wlanTpcSpeedup is not 1. They re-arm and fetch again,
                // up to m_wlantpcretrycount times, while the BurstGood entry of the first active
                // instrument's module (not the current one) is false.
                if (Convert.ToInt16(m_wlanTpcSpeedup) != 1)
                {
                    while (!(m_txModResults.BurstGood[m_wlanSensePorts[dut_index].FirstActiveInst.ModuleIndex]) && retrycount < m_wlantpcretrycount)
                    {
                        retrycount++;
                        inst.PlatformInst.ArmTrigger(ref ret, false, 5000, null);
                        if (RefLevelTpc == true)
                        {
                            WlanFetchSeqanSingleModuleForTPC(inst, average_count);
                        }
                        else
                        {
                            WlanFetchSeqanSingleModule(inst, average_count, m_wlanConfModulation[stdindex], m_wlanConfigSmask[stdindex], m_wlanConfigObw[stdindex], m_wlanConfigPower[stdindex], m_senseOFDMA[stdindex]);
                        }
                    }
                }

                // This is cleared once per module, so it is false once all modules are done.
                dut_port_mask_sense_change = false; //Reset the port mask flag after sense initiate is done.
            }
        }
        //OFDM BI Measurement
        private void WlanSenseInitiateOBM(int dut_index, bool[] do_modulation, bool[] do_sem, bool[] do_obw, bool[] do_pow)
        {
            // Unlike the SEQAN method, stdindex goes up at the end of each module pass, so
            // successive modules read successive entries of do_modulation and m_wlanSenseStd.
            int stdindex = 0;
            string ret = null;
            string wlanStdSeqan;
            InstIo.SenseSettings_t senset;
            double atrdur;
            double bw;
            int average_count;
            string[] retEvm;
            string Errorstr;
            string[] retEvm2;
            int evmm2size;
            string evmstr;
            int evmsizediff;

            foreach (InstIo inst in this.m_wlanSensePorts[dut_index].ActiveInsts)
            {
                if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                {
                    wlanStdSeqan = this.m_wlanSenseStd[stdindex];
                }
                else
                {
                    wlanStdSeqan = this.m_wlanSenseStdOld;
                }
                senset = inst.SenseSettings;
                // The OFDM flag is false only when the standard is exactly "BG".
                m_txModResults.InitIsOfdm = ("BG" != wlanStdSeqan);
                m_txModResults.InitCenterFreq = senset.Frequency;

                //Determine the sense acquisition time
                atrdur = -0.00001;//trigger delay in seconds
                // atrdur is a negative trigger delay of 10 microseconds. Subtracting it lengthens
                // the FFT time. Example: DwellTime 0.002 gives 0.00201.
                bw = senset.DwellTime - atrdur;
                //----- Setup measurements senseobm

                inst.Write("INST:SEL WLAN");
                // The *OPC? query blocks until the mode switch completes, before the center
                // frequency is written.
                inst.Query("*OPC?");

                inst.Write("FREQ:CENT {0}", senset.Frequency);
                // All EVM setup, the range search and the fetches happen only for modulation.
                // Otherwise only the mode and the frequency are written.
                if (do_modulation[stdindex])
                {
                    inst.Write("CONF:EVM:NDEF");
                    inst.Write("TRIG:EVM:SOUR VID");

                    inst.Write("TRIG:VID:LEV {0}", senset.TriggerLevel);
                    // The negative delay is sent as is and then enabled, so the capture starts
                    // slightly before the video trigger.
                    inst.Write("TRIG:VID:DEL {0}", atrdur);
                    inst.Write("TRIG:VID:DEL:STAT 1");

                    // Hold-off is fixed at 10 microseconds, below type, with a 2 s auto trigger so
                    // a missing burst does not block INIT forever.
                    inst.Write("TRIG:HOLD 10e-6");
                    inst.Write("TRIG:HOLD:STAT 1");
                    inst.Write("TRIG:HOLD:TYPE BEL");
                    inst.Write("TRIG:ATR:STAT 1");
                    inst.Write("TRIG:ATR 2s");

                    // This reads entry 0 of m_wlanEvmChanEstMethod, whereas the sync selection
                    // below indexes the same array by ModuleIndex.
                    if (m_wlanEvmChanEstMethod[0].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[0].ToUpper() == "PREAMBLE")
                    {
                        inst.Write(":EVM:EQU:TRA SEQ");
                    }
                    else
                    {
                        inst.Write(":EVM:EQU:TRA SDAT");
                    }


                    // Each pilot-tracking flag turns its option on only when it equals 1; any
                    // other value turns it off.
                    if (m_wlanevmPilotTracking_Timing == 1)
                    {
                        inst.Write(":EVM:TRAC:TIM 1");
                    }
                    else
                    {
                        inst.Write(":EVM:TRAC:TIM 0");
                    }

                    if (m_wlanevmPilotTracking_Phase == 1)
                    {
                        inst.Write(":CALC:EVM:PIL:TRAC:PHAS 1");
                    }
                    else
                    {
                        inst.Write(":CALC:EVM:PIL:TRAC:PHAS 0");
                    }

                    if (m_wlanevmPilotTracking_Amp == 1)
                    {
                        inst.Write(":EVM:TRAC:AMP 1");
                    }
                    else
                    {
                        inst.Write(":EVM:TRAC:AMP 0");
                    }
                    if (m_wlanEqSmoothing == 1)
                    {
                        // The smoothing length is written only when smoothing is on.
                        inst.Write(":CALC:EVM:SMEQ 1");
                        inst.Write(":CALC:EVM:SMEQ:LENG " + m_wlanEqSmoothinglen);
                    }
                    else
                    {
                        inst.Write(":CALC:EVM:SMEQ 0");
                    }

                    if (m_wlanEqUseLLTF == 0)
                    {
                        inst.Write(":CALC:EVM:EQU:LLTF 0");
                    }
                    else
                    {
                        inst.Write(":CALC:EVM:EQU:LLTF 1");//only 11n and 11ac can use LLTF measurement
                    }

                    inst.Write("CALC:EVM:PIL:TRAck:MODE PRE");

                    if (InstrumentModel.PXA == this.m_model || InstrumentModel.VXT == this.m_model)
                    {
                        if (!wlanStdSeqan.Contains("BG") && m_wlanevmIqCompensation == 1)
                        {
                            inst.Write(":EVM:COMP ON");
                        }
                        else
                        {
                            inst.Write(":EVM:COMP OFF");
                        }
                    }



                    // When an explicit sync setting is active, 2 selects PPD, 1 selects PPIL and
                    // anything else PRE. Otherwise an exact PRE or PREAMBLE method selects PRE and
                    // any other value PPD. That is the reverse of the default used in the SEQAN
                    // substring test.
                    if (m_wlanevmFreqSync_setting_active)
                    {
                        if (m_wlanevmFreqSync == 2)
                        {
                            inst.Write(":EVM:FREQ:SYNC PPD");
                        }
                        else if (m_wlanevmFreqSync == 1)
                        {
                            inst.Write(":EVM:FREQ:SYNC PPIL");
                        }
                        else
                        {
                            inst.Write(":EVM:FREQ:SYNC PRE");
                        }
                    }
                    else
                    {
                        if (wlanStdSeqan.Contains("AX"))
                        {

                            if (m_wlanCFOMethod[inst.ModuleIndex].ToUpper() == "PRE" || m_wlanCFOMethod[inst.ModuleIndex].ToUpper() == "PREAMBLE")
                            {
                                inst.Write("EVM:FREQ:SYNC PRE");
                            }
                            else
                            {
                                inst.Write("EVM:FREQ:SYNC PPD");
                            }

                        }
                        else
                        {
                            if (m_wlanEvmChanEstMethod[inst.ModuleIndex].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[inst.ModuleIndex].ToUpper() == "PREAMBLE")
                            {
                                inst.Write("EVM:FREQ:SYNC PRE");
                            }
                            else
                            {
                                inst.Write("EVM:FREQ:SYNC PPD");
                            }
                        }
                    }



                    inst.Write("DIAG:EVM:TIME:FFT {0}", bw);

                    // Averaging is always enabled. A count of 1 or less, including zero or
                    // negative, is sent as 1.
                    average_count = m_senseAverageCount[inst.ModuleIndex];
                    if (average_count > 1)
                    {
                        inst.Write("EVM:AVERage 1");
                        inst.Write("EVM:AVERage:COUNt {0}", average_count);
                    }
                    else
                    {
                        inst.Write("EVM:AVERage 1");
                        inst.Write("EVM:AVERage:COUNt 1");
                    }


                    // Symbol clock compensation is on whenever either the offset or the interval
                    // is changed.
                    if (inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag)
                    {
                        inst.Write(":CALC:EVM:SYMB:CLOC:COMP 1");
                    }
                    else
                    {
                        inst.Write(":CALC:EVM:SYMB:CLOC:COMP 0");
                    }
                    if (inst.SenseSettings.EvmMeasOffsetChangeFlag)
                    {
                        // The maximum result length is the interval plus the offset. Example:
                        // interval 20 and offset 5 give 25.
                        inst.Write("EVM:TIME:RES:MAX {0}", inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset);
                        inst.Write("EVM:TIME:OFFS {0}", inst.SenseSettings.EvmMeasOffset);

                    }
                    else
                    {
                        inst.Write("EVM:TIME:OFFS 0");
                    }
                    if (inst.SenseSettings.EvmMeasIntChangeFlag)
                    {
                        inst.Write("EVM:TIME:RES:AUTO ON");
                        inst.Write("EVM:TIME:INT {0}", inst.SenseSettings.EvmMeasInt);
                    }
                    else
                    {
                        // With no interval change, the result length and interval default to 16.
                        inst.Write("EVM:TIME:RES:MAX 16");
                        inst.Write("EVM:TIME:RES:AUTO ON");
                        inst.Write("EVM:TIME:INT 16");
                    }

                    inst.Write("POW:RANG " + senset.ReferenceLevel);
                    // The display reference is set 10 above the measurement range.
                    inst.Write("DISP:CHP:VIEW:WIND:TRAC:Y:RLEV " + (senset.ReferenceLevel + 10));

                    // A positive range search tries 8 ranges, from reference+6 down to reference-8
                    // in steps of 2. Each one runs *OPC?, INIT, and a 100 ms poll of the operation
                    // status until it reads 0, then parses field 1 of the EVM fetch. Only results
                    // below the starting 0.0 are kept.
                    if (m_wlanRangeSearch > 0)
                    {
                        m_wlanSavedEvmmFetches.Clear();
                        m_MinEVM = 0.0;
                        var Bestindex = 0;
                        for (var k = 0; k < 8; k++)
                        {
                            inst.Write("POW:RANG " + (senset.ReferenceLevel + 6 - k * 2).ToString());
                            inst.Query("*OPC?");
                            inst.Write("INIT");
                            do
                            {
                                System.Threading.Thread.Sleep(100);
                                ret = inst.Query("STAT:OPER:COND?");
                            } while (Convert.ToInt16(ret) != 0);

                            ret = inst.Query("FETC:EVM?");
                            retEvm = ret.Split(',');
                            if (m_MinEVM > Convert.ToDouble(retEvm[1]))
                            {
                                m_MinEVM = Convert.ToDouble(retEvm[1]);
                                Bestindex = k;
                            }
                        }
                        // Averaging and the search length (8 ms when averaging, 1 ms otherwise)
                        // are set only after the search, so the search sweeps themselves run with
                        // the earlier settings.
                        average_count = m_senseAverageCount[inst.ModuleIndex];
                        if (average_count > 1)
                        {
                            inst.Write("EVM:AVERage 1");
                            inst.Write("EVM:AVERage:COUNt {0}", average_count);
                            inst.Write("EVM:TIME:SLEN 8ms");
                        }
                        else
                        {

                            inst.Write("EVM:AVERage 1");
                            inst.Write("EVM:AVERage:COUNt 1");

                            inst.Write("EVM:TIME:SLEN 1ms");
                        }
                        m_wlanSavedEvmmFetches.Clear();
                        Errorstr = null;
                        // Reads the error queue every 10 ms until the reply contains "no error",
                        // emptying any errors left from the search.
                        do
                        {
                            System.Threading.Thread.Sleep(10);
                            Errorstr = inst.Query("SYST:ERR?");
                        } while (!(Errorstr.ToLower().Contains("\"no error\"")));
                        // Restores the range with the lowest EVM, or reference+6 if no result went
                        // below zero.
                        inst.Write("POW:RANG " + (senset.ReferenceLevel + 6 - Bestindex * 2).ToString());
                    }
                    else if (m_wlanRangeSearch == 0)
                    {
                        // A zero setting tries only two ranges, the reference level and 2 below
                        // it, and otherwise works like the 8-step search.
                        m_wlanSavedEvmmFetches.Clear();
                        m_MinEVM = 0.0;
                        var Bestindex = 0;
                        for (var k = 0; k < 2; k++)
                        {
                            inst.Write("POW:RANG " + (senset.ReferenceLevel - k * 2).ToString());
                            inst.Query("*OPC?");
                            inst.Write("INIT");
                            do
                            {
                                System.Threading.Thread.Sleep(100);
                                ret = inst.Query("STAT:OPER:COND?");
                            } while (Convert.ToInt16(ret) != 0);

                            ret = inst.Query("FETC:EVM?");
                            retEvm = ret.Split(',');
                            if (m_MinEVM > Convert.ToDouble(retEvm[1]))
                            {
                                m_MinEVM = Convert.ToDouble(retEvm[1]);
                                Bestindex = k;
                            }
                        }
                        average_count = m_senseAverageCount[inst.ModuleIndex];
                        if (average_count > 1)
                        {
                            inst.Write("EVM:AVERage 1");
                            inst.Write("EVM:AVERage:COUNt {0}", average_count);
                            inst.Write("EVM:TIME:SLEN 8ms");
                        }
                        else
                        {

                            inst.Write("EVM:AVERage 1");
                            inst.Write("EVM:AVERage:COUNt 1");

                            inst.Write("EVM:TIME:SLEN 1ms");
                        }
                        m_wlanSavedEvmmFetches.Clear();

                        Errorstr = null;
                        do
                        {
                            System.Threading.Thread.Sleep(10);
                            Errorstr = inst.Query("SYST:ERR?");
                        } while (!(Errorstr.ToLower().Contains("\"no error\"")));
                        inst.Write("POW:RANG " + (senset.ReferenceLevel - Bestindex * 2).ToString());


                    }
                    else
                    {
                        // A negative setting skips the search and keeps the range written before
                        // it.
                        m_wlanSavedEvmmFetches.Clear();
                    }
                    // The final measurement uses the same *OPC?, INIT and status-poll pattern as
                    // the search. Its raw fetch strings are stored for later parsing.
                    inst.Query("*OPC?");
                    inst.Write("INIT");
                    do
                    {
                        System.Threading.Thread.Sleep(100);
                        ret = inst.Query("STAT:OPER:COND?");
                    } while (Convert.ToInt16(ret) != 0);

                    m_wlanSavedEvmmFetches.evmm1 = inst.Query("FETC:EVM?");
                    if (inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag)
                    {
                        m_wlanSavedEvmmFetches.evmm2 = inst.Query("FETC:EVM2?");
                        retEvm2 = m_wlanSavedEvmmFetches.evmm2.Split(',');
                        // The EVM2 result is padded to at least 1000 fields, or to interval plus
                        // offset when that is larger. Example: 990 fields against size 1000 get
                        // ten ", -999" entries appended. A longer result is left unchanged.
                        evmm2size = (inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset) <= 1000 ? 1000 : inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset;
                        if (retEvm2.Length < evmm2size)
                        {
                            evmsizediff = evmm2size - retEvm2.Length;
                            evmstr = "";
                            for (var i1 = 0; i1 < evmsizediff; i1++)
                            {
                                evmstr = evmstr + ", -999";
                            }
                            m_wlanSavedEvmmFetches.evmm2 = m_wlanSavedEvmmFetches.evmm2 + evmstr;

                        }
                    }

                }
                stdindex++;

            }
        }
    }
}

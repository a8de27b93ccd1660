/*
 * Maps intercepted OBVIRO commands for the signal source, the source list, triggering and APvT
 * measurements onto instrument writes and onto fields of the RaldaVio partial class. Most setters
 * only store values, some scaled in place by timeUnitsMultiplier or freqUnitsMultiplier.
 * InitSourceList later reads the segment arrays, trigType and the model to build, load and
 * possibly initiate a source sequence. The APvT handlers expect OBVIRO:APVT:CONF:MODE first, which
 * registers instances 1 and 3 for WriteConfigured. SEGM:NUM then sizes the segment arrays before
 * the single-value segment setters run, and MEAS:INIT starts instance 3 before instance 1. Every
 * handler clears bTrigArmedOnLastCommand except APvTMeasInit, which sets it to true once both
 * measurements are started.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;       // Stopwatch

using System.Web.Script.Serialization;

using Platform.Ext;
using Agilent.Interceptor.Framework;


namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Selects the source waveform by name after stripping single quotes and comparing in upper
        /// case, so 'gmsk' and GMSK reach the same branch. On a UXM every name takes the CW branch.
        /// Otherwise each modulated name queries the ARB catalog, loads the mapped file from
        /// D:\NVARB only when it is not already listed, then selects it and turns ARB and
        /// modulation on. A name matching no branch writes nothing and leaves Waveform unchanged.
        /// </summary>
        [Intercept("OBVIRO:SOURce:WAVeform")]
        [Intercept("OBVIRO:GENErator:WAVEform")]
        [Intercept("OBVIRO:CDMA:GENErator:WAVEform")]
        [Intercept("OBVIRO:CDMA:SOURce:WAVeform")]
        [Intercept("OBVIRO:WCDMa:SOURce:WAVeform")]
        [Intercept("OBVIRO:GSM:SOURce:WAVeform")]
        [Intercept("OBVIRO:WCDMa:GENErator:WAVEform")]
        [Intercept("OBVIRO:GSM:GENErator:WAVEform")]
        public void generateWaveform(String waveform)
        {
            bTrigArmedOnLastCommand = false;
            waveform = waveform.Replace("'", "");

            String[] loadedWaveforms;

            if ((waveform.ToUpper() == "CW") || (m_model == InstrumentModel.UXM))
            {
                xSA.Write("SOUR:RAD:ARB OFF");
                xSA.Write("OUTP:MOD OFF");
                Waveform = "CW";
            }
            else if ((waveform.ToUpper() == "CDMA2000") && (m_model != InstrumentModel.UXM))
            {
                xSA.Write("OUTP:MOD OFF");
                xSA.Write("SOUR:RAD:ARB OFF");
                xSA.Write("SOUR:RAD:ARB:CAT?");
                // The catalog reply is split on commas, and each entry loses its double quotes and
                // leading spaces so it can be compared with the bare file constant; a reply of
                // "A", "B" becomes A and B.
                loadedWaveforms = (string[])xSA.ReadList(20000, VisaDevicePipeline.AsciiType.TrimEol, ",");
                for (int i = 0; i < loadedWaveforms.Length; i++)
                {
                    loadedWaveforms[i] = loadedWaveforms[i].Replace("\"", "");
                    loadedWaveforms[i] = loadedWaveforms[i].TrimStart(' ');
                }
                if (!loadedWaveforms.Contains(C2K_WAVEFORM))
                {
                    xSA.Write("SOUR:RAD:ARB:LOAD \"D:\\NVARB\\" + C2K_WAVEFORM + "\"");
                    // The *OPC? reply is read before going on, so the load has completed before
                    // the 2-second pause and the selection that follows.
                    xSA.Write("*OPC?"); xSA.Read();
                    System.Threading.Thread.Sleep(2000);
                }
                xSA.Write("SOUR:RAD:ARB:WAV \"" + C2K_WAVEFORM + "\"");
                xSA.Write("SOUR:RAD:ARB ON");
                xSA.Write("OUTP:MOD ON");
                // Waveform keeps the generic name rather than the file constant, so the query form
                // returns CDMA2000 whatever case the caller sent.
                Waveform = "CDMA2000";
            }
            else if ((waveform.ToUpper() == "WCDMA_R99") && (m_model != InstrumentModel.UXM))
            {
                // Same sequence as the CDMA2000 branch; this branch and the next two differ only
                // in the file constant they check, load and select, and in the name they store.
                xSA.Write("OUTP:MOD OFF");
                xSA.Write("SOUR:RAD:ARB OFF");
                xSA.Write("SOUR:RAD:ARB:CAT?");
                loadedWaveforms = (string[])xSA.ReadList(20000, VisaDevicePipeline.AsciiType.TrimEol, ",");
                for (int i = 0; i < loadedWaveforms.Length; i++)
                {
                    loadedWaveforms[i] = loadedWaveforms[i].Replace("\"", "");
                    loadedWaveforms[i] = loadedWaveforms[i].TrimStart(' ');
                }
                if (!loadedWaveforms.Contains(WCDMA_WAVEFORM))
                {
                    xSA.Write("SOUR:RAD:ARB:LOAD \"D:\\NVARB\\" + WCDMA_WAVEFORM + "\"");
                    xSA.Write("*OPC?"); xSA.Read();
                    System.Threading.Thread.Sleep(2000);
                }
                xSA.Write("SOUR:RAD:ARB:WAV \"" + WCDMA_WAVEFORM + "\"");
                xSA.Write("SOUR:RAD:ARB ON");
                xSA.Write("OUTP:MOD ON");
                Waveform = "WCDMA_R99";
            }
            else if ((waveform.ToUpper() == "WCDMA_R99_CPICH") && (m_model != InstrumentModel.UXM))
            {
                xSA.Write("OUTP:MOD OFF");
                xSA.Write("SOUR:RAD:ARB OFF");
                xSA.Write("SOUR:RAD:ARB:CAT?");

                loadedWaveforms = (string[])xSA.ReadList(20000, VisaDevicePipeline.AsciiType.TrimEol, ",");
                for (int i = 0; i < loadedWaveforms.Length; i++)
                {
                    loadedWaveforms[i] = loadedWaveforms[i].Replace("\"", "");
                    loadedWaveforms[i] = loadedWaveforms[i].TrimStart(' ');
                }
                if (!loadedWaveforms.Contains(WCDMA_WAVEFORM_CPICH_ONLY))
                {
                    xSA.Write("SOUR:RAD:ARB:LOAD \"D:\\NVARB\\" + WCDMA_WAVEFORM_CPICH_ONLY + "\"");
                    xSA.Write("*OPC?"); xSA.Read();
                    System.Threading.Thread.Sleep(2000);
                }
                xSA.Write("SOUR:RAD:ARB:WAV \"" + WCDMA_WAVEFORM_CPICH_ONLY + "\"");
                xSA.Write("SOUR:RAD:ARB ON");
                xSA.Write("OUTP:MOD ON");
                Waveform = "WCDMA_R99_CPICH";
            }

            else if ((waveform.ToUpper() == "GMSK") && (m_model != InstrumentModel.UXM))
            {
                xSA.Write("OUTP:MOD OFF");
                xSA.Write("SOUR:RAD:ARB OFF");
                xSA.Write("SOUR:RAD:ARB:CAT?");

                loadedWaveforms = (string[])xSA.ReadList(20000, VisaDevicePipeline.AsciiType.TrimEol, ",");
                for (int i = 0; i < loadedWaveforms.Length; i++)
                {
                    loadedWaveforms[i] = loadedWaveforms[i].Replace("\"", "");
                    loadedWaveforms[i] = loadedWaveforms[i].TrimStart(' ');
                }
                if (!loadedWaveforms.Contains(GSM_WAVEFORM))
                {
                    xSA.Write("SOUR:RAD:ARB:LOAD \"D:\\NVARB\\" + GSM_WAVEFORM + "\"");
                    xSA.Write("*OPC?"); xSA.Read();
                    System.Threading.Thread.Sleep(2000);
                }
                xSA.Write("SOUR:RAD:ARB:WAV \"" + GSM_WAVEFORM + "\"");
                xSA.Write("SOUR:RAD:ARB ON");
                xSA.Write("OUTP:MOD ON");
                Waveform = "GMSK";
            }
        }


        /// <summary>
        /// Returns only the name stored by the setter; nothing is read back from the instrument, so
        /// it reflects the last setter branch that matched.
        /// </summary>
        [Intercept("OBVIRO:GENErator:WAVEform?")]
        [Intercept("OBVIRO:GSM:GENErator:WAVEform?")]
        [Intercept("OBVIRO:CDMA:GENErator:WAVEform?")]
        [Intercept("OBVIRO:CDMA:SOURce:WAVeform?")]
        [Intercept("OBVIRO:WCDMa:SOURce:WAVeform?")]
        [Intercept("OBVIRO:GSM:SOURce:WAVeform?")]
        [Intercept("OBVIRO:SOURce:WAVeform?")]
        [Intercept("OBVIRO:WCDMa:GENErator:WAVEform?")]
        public String generateWaveform() // get
        {
            bTrigArmedOnLastCommand = false;
            return Waveform;
        }

        /// <summary>
        /// EXTC selects the output through a port bitmap, other models through the name returned by
        /// getPortName(port_ix, true). Any exception from the helpers or the write is replaced by
        /// ArgumentException("Invalid port"), so the original message is lost.
        /// </summary>
        [Intercept("OBVIRO:SOURce:PORT")]
        [Intercept("OBVIRO:SOURce:OUTPut:PORT")]
        public void sourceFeedPort(int port_ix) // used for any signals
        {
            bTrigArmedOnLastCommand = false;
            try
            {
            if (m_model == InstrumentModel.EXTC)
            {
                xSA.Write("MPAD:PORT:OUTP:BITM " + getPortBitmap(port_ix));
            }
            else
            {
                xSA.Write("FEED:RF:PORT:OUTP " + getPortName(port_ix, true));
            }
            }
            catch
            {
                throw new ArgumentException("Invalid port");
            }
        }
        
        /// <summary>
        /// Same port selection as sourceFeedPort, but an exception from the helpers or the write
        /// propagates unchanged instead of becoming ArgumentException.
        /// </summary>
        [Intercept("OBVIRO:EXX:SOURce:OUTPut:PORT")] // for 802.11 only - should use OBVIRO:SOURce:OUTPut:PORT
        [Intercept("OBVIRO:EXX:SOURce:PORT")]
        public void sourceExxFeedPort(int port)
        {
            bTrigArmedOnLastCommand = false;
            if (m_model == InstrumentModel.EXTC)
            {
                xSA.Write("MPAD:PORT:OUTP:BITM " + getPortBitmap(port));
            }
            else
            {
                xSA.Write("FEED:RF:PORT:OUTP " + getPortName(port, true));
            }
        }

        /****************** SOURCE LIST *******************************/
        [Intercept("OBVIRO:SOURce:LIST:SEGMent:COUNT")]
        public void SourceListSegmentCount(int count)
        {
            // Stores the count only. InitSourceList builds one timed step per counted segment, and
            // the fixed maximum reported by MAXCount is not checked here.
            bTrigArmedOnLastCommand = false;
            sourceListSegmentCount = count;

        }

        [Intercept("OBVIRO:SOURce:LIST:SEGMent:COUNT?")]
        public Int32 SourceListSegmentCount()
        {
            bTrigArmedOnLastCommand = false;
            return (sourceListSegmentCount);
        }

        /// <summary>
        /// The reply is a constant; nothing in this class limits the segment count to it.
        /// </summary>
        [Intercept("OBVIRO:SOURce:LIST:SEGMent:MAXCount?")]
        public string SourceListSegmentMaxcount()
        {
            bTrigArmedOnLastCommand = false;
            return ("1000");
        }

        /// <summary>
        /// Keeps a reference to the caller's array and scales it in place by timeUnitsMultiplier;
        /// for example, 2 with a multiplier of 0.001 is stored as 0.002.
        /// </summary>
        [Intercept("OBVIRO:SOURce:LIST:SEGMent:DURation")]
        public void SourceListSegmentDuration(double[] values)
        {
            bTrigArmedOnLastCommand = false;
            sourceListSegmentDuration = values;

            for (int i = 0; i < sourceListSegmentDuration.Length; i++)
                sourceListSegmentDuration[i] = sourceListSegmentDuration[i] * timeUnitsMultiplier;


        }

        /// <summary>
        /// Returns the stored values, which are already scaled; with a multiplier of 0.001, sending
        /// 2 reads back 0.002.
        /// </summary>
        [Intercept("OBVIRO:SOURce:LIST:SEGMent:DURation?")]
        public String SourceListSegmentDuration()
        {
            bTrigArmedOnLastCommand = false;
            return (String.Join(",", sourceListSegmentDuration));
        }

        [Intercept("OBVIRO:SOURce:LIST:SEGMent:STATe")]
        public void SourceListSegmentState(string[] values)
        {
            bTrigArmedOnLastCommand = false;
            // Stored as sent. InitSourceList treats "0" or "off" in any case as an off segment.
            sourceListSegmentState = values;
        }

        [Intercept("OBVIRO:SOURce:LIST:SEGMent:STATe?")]
        public String SourceListSegmentState()
        {
            bTrigArmedOnLastCommand = false;
            return (String.Join(",", sourceListSegmentState));
        }

        [Intercept("OBVIRO:SOURce:LIST:SEGMent:FREQuency")]
        public void SourceListSegmentFrequencyCenter(double[] values)
        {
            bTrigArmedOnLastCommand = false;
            // Scaled in place by freqUnitsMultiplier; InitSourceList later divides the stored
            // value by 1,000,000 for the step frequency.
            sourceListSegmentFrequencyCenter = values;

            for (int i = 0; i < sourceListSegmentFrequencyCenter.Length; i++)
                sourceListSegmentFrequencyCenter[i] = sourceListSegmentFrequencyCenter[i] * freqUnitsMultiplier;
        }

        [Intercept("OBVIRO:SOURce:LIST:SEGMent:POWer")]
        public void SourceListSegmentPower(double[] values)
        {
            bTrigArmedOnLastCommand = false;
            // Power is stored unscaled and is used as given, unless the low-level counter in
            // InitSourceList overrides it.
            sourceListSegmentPower = values;
        }

        [Intercept("OBVIRO:SOURce:LIST:SEGMent:POWer?")]
        public String SourceListSegmentPower()
        {
            bTrigArmedOnLastCommand = false;
            return (String.Join(",", sourceListSegmentPower));
        }

        [Intercept("OBVIRO:GSM:SOURce:LIST:SEGMent:WAVEform")]
        [Intercept("OBVIRO:SOURce:LIST:SEGMent:WAVEform")]
        [Intercept("OBVIRO:CDMA:SOURce:LIST:SEGMent:WAVEform")]
        [Intercept("OBVIRO:WCDMa:SOURce:LIST:SEGMent:WAVEform")]
        public void SourceListSegmentWaveform(string[] values)
        {
            bTrigArmedOnLastCommand = false;
            // Only single quotes are removed here. The generic names are mapped to file constants
            // in InitSourceList, not in this setter.
            sourceListSegmentWaveform = values;

            for (int i = 0; i < sourceListSegmentWaveform.Length; i++)
            {
                sourceListSegmentWaveform[i] = sourceListSegmentWaveform[i].Replace("'", "");
            }
        }

        [Intercept("OBVIRO:CDMA:SOURce:LIST:SEGMent:WAVEform?")]
        [Intercept("OBVIRO:GSM:SOURce:LIST:SEGMent:WAVEform?")]
        [Intercept("OBVIRO:SOURce:LIST:SEGMent:WAVEform?")]
        [Intercept("OBVIRO:WCDMa:SOURce:LIST:SEGMent:WAVEform?")]
        public String SourceListSegmentWaveform()
        {
            bTrigArmedOnLastCommand = false;
            return (String.Join(",", sourceListSegmentWaveform));
        }

        /// <summary>
        /// Builds one SourceStep per segment, loads the ARB files it needs, loads the sequence into
        /// the platform and, for timed-trigger modes, initiates it. Errors from the platform are
        /// queued on m_wlanScpiErrors. Any exception ends the build, and its message is queued too.
        /// </summary>
        [Intercept("OBVIRO:SOURce:LIST:INITiate")]
        [Intercept("OBVIRO:INIT:SOURce:LIST")]
        public void InitSourceList()
        {
            string errStr = "";
            try
            {
                bTrigArmedOnLastCommand = false;
                double delayAfter = 1;
                seq.SourceSteps.Clear();

                double power = 0, freq = 0;
                double dur = 0;
                string waveform;
                string state;
                string trigger = "IMMediate";
                bool bOutputTrigger = false;
                bool enableTimedTrigger = false;
                bool includeFirstSourceStep = false;

                // trigType picks how the sequence starts. IF gives the first step an INTernal
                // trigger and initiates the source after loading, and on non-UXM models it also
                // adds an extra continuous first step. SOURCE_LM sets the output trigger on every
                // timed step and only loads the sequence. Any other value, including FREE, uses
                // immediate triggers and initiates.
                if (trigType.ToUpper() == "IF")
                { 
                    trigger = "INTernal";
                    bOutputTrigger = false;
                    enableTimedTrigger = true;
                    if (m_model != InstrumentModel.UXM)
                    {
                        includeFirstSourceStep = true;
                    }
                }
                else if (trigType.ToUpper() == "SOURCE_LM")
                {
                    trigger = "IMMediate";
                    bOutputTrigger = true;
                    enableTimedTrigger = false;
                    includeFirstSourceStep = false;
                }
                else // for rf case (UXM/EXTC) - use internal timed trigger and immediate trigger from gpib
                { 
                    trigger = "IMMediate";
                    bOutputTrigger = false;
                    enableTimedTrigger = true;
                    includeFirstSourceStep = false;
                }

                int stepNum = 1;

                for (int i = 0; i < sourceListSegmentCount; i++)
                {

                    // When an array holds fewer entries than the segment count, entry 0 is reused
                    // for every segment; otherwise entry i is used. With a count of 3, power {-10}
                    // gives -10 three times, while {-10,-20,-30} gives one value each. A null or
                    // empty array throws here, which ends the build through the catch below.
                    if ((sourceListSegmentPower.Length >= 0) && 
                        (sourceListSegmentPower.Length < sourceListSegmentCount))
                        power = sourceListSegmentPower[0];
                    else
                        power = sourceListSegmentPower[i];

                    if ((sourceListSegmentFrequencyCenter.Length >= 0) && 
                        (sourceListSegmentFrequencyCenter.Length < sourceListSegmentCount))
                        freq = sourceListSegmentFrequencyCenter[0];
                    else
                        freq = sourceListSegmentFrequencyCenter[i];

                    if ((sourceListSegmentDuration.Length >= 0) && 
                        (sourceListSegmentDuration.Length < sourceListSegmentCount))
                        dur = sourceListSegmentDuration[0];
                    else
                        dur = sourceListSegmentDuration[i];

                    if ((sourceListSegmentWaveform.Length >= 0) && 
                        (sourceListSegmentWaveform.Length < sourceListSegmentCount))
                        waveform = sourceListSegmentWaveform[0];
                    else
                        waveform = sourceListSegmentWaveform[i];

                    if ((sourceListSegmentState.Length >= 0) && 
                        (sourceListSegmentState.Length < sourceListSegmentCount))
                        state = sourceListSegmentState[0];
                    else
                        state = sourceListSegmentState[i];

                    int op;
                    // The op read from the analyzer's operation list is not used below.
                    if ((listSegmentOperation.Length >= 0) && 
                        (listSegmentOperation.Length < sourceListSegmentCount))
                        op = listSegmentOperation[0];
                    else
                        op = listSegmentOperation[i];

                    // Only the first timed step can carry the INTernal trigger of IF mode; every
                    // later step starts immediately.
                    if (i > 0)
                        trigger = "IMMediate";

                    // An off state wins over the waveform name, and the four generic names become
                    // their file constants. Any other name passes through unchanged.
                    if ((state == "0") || (state.ToLower() == "off"))
                    {
                        waveform = "OFF";
                    }
                    else if (waveform.ToUpper() == "CDMA2000")
                    {
                        waveform = C2K_WAVEFORM;
                    }
                    else if (waveform.ToUpper() == "WCDMA_R99")
                    {
                        waveform = WCDMA_WAVEFORM;
                    }
                    else if (waveform.ToUpper() == "WCDMA_R99_CPICH")
                    {
                        waveform = WCDMA_WAVEFORM_CPICH_ONLY;
                    }
                    else if (waveform.ToUpper() == "GMSK")
                    {
                        waveform = GSM_WAVEFORM;
                    }
                    if (m_model == InstrumentModel.UXM)  // For UXM case CW waveform will be used always.
                    { 
                        waveform = "CW";
                    }
                    // A value of 1 cancels the extra first step even in IF mode. It is checked on
                    // each pass, but it only matters at i == 0.
                    if (m_removeFirstSourceStep == 1)
                    { 
                        includeFirstSourceStep = false;
                    }
                    // The counter is a field decremented once per segment, so a value of 2 sets
                    // the first two segments to -115 and leaves it at 0. The decrement persists
                    // after this call.
                    if (m_numberSourceStepsLowLevel > 0) // force the DUT into a known state before measuring
                    {
                        power = -115;
                        m_numberSourceStepsLowLevel--;
                    }
                    
                    // The extra step copies segment 0's power, frequency, duration and mapped
                    // waveform, but it is CONTinuous, starts immediately and has no output
                    // trigger. It takes step number 1, so the timed steps are then numbered from
                    // 2.
                    if ((i == 0) && 
                        includeFirstSourceStep)
                    {
                        SourceStep srcStep = new SourceStep
                        {
                            Number = stepNum++,
                            Duration = dur * 1000,
                            DurationType = "CONTinuous",
                            DelayAfter = delayAfter,
                            Band = "NONE",
                            Device = "DOWN",
                            Frequency = (freq / 1000000).ToString(),
                            Power = power,
                            Trigger = "IMMediate",
                            TriggerDelay = "0",
                            OutputTrigger = false,
                            Waveform = waveform
                        };
                        seq.SourceSteps.Add(srcStep);
                    }

                    if (i==0)
                        if ((includeFirstSourceStep) &&
                            (waveform!="CW"))
                                waveform = "Cont";

                    // Every step that is not CW or OFF is given "Cont" here, so the block above has
                    // no extra effect.
                    if (waveform != "CW" && waveform != "OFF")
                         waveform = "Cont";
                    
                
                    // Duration is multiplied by 1000, and Frequency is divided by 1,000,000 and
                    // passed as text; dur 0.002 and freq 1,900,000,000 give 2 and "1900". Number
                    // comes from stepNum, so numbering stays contiguous whether or not the extra
                    // step was added.
                    SourceStep src = new SourceStep
                    {
                        Number = stepNum++,
                        Duration = dur * 1000,
                        DurationType = "TIME",
                        DelayAfter = delayAfter,
                        Band = "NONE",
                        Device = "DOWN",
                        Frequency = (freq / 1000000).ToString(),
                        Power = power,
                        Trigger = trigger,
                        TriggerDelay = "0",
                        OutputTrigger = bOutputTrigger,
                        Waveform = waveform
                    };
                    seq.SourceSteps.Add(src);

                }


                // Collects each distinct name as stored by the setter, not the mapped file names,
                // and skips only the exact string CW. The comparison is case-sensitive, so a
                // lower-case cw is kept. Names come from the whole array even when it is longer
                // than the segment count.
                List<string> lwfm = new List<string>();
                foreach (string name in sourceListSegmentWaveform)
                {
                    if ((!lwfm.Contains(name)) && // not already in waveform list
                        (name != "CW")) // don't load CW
                    { 
                        lwfm.Add(name);
                    }
                }

                // load waveform list
                if (m_model != InstrumentModel.UXM)
                {
                    // No waveform files are loaded on a UXM, where every step was forced to CW
                    // above.
                    foreach (string nm in lwfm)
                    {
                        LoadWaveform(nm);
                    }
                }

                // Load source list steps into platform
                instrument.SequencerSettings.SourceSequencerEnabled = true;

                // errStr is reset before each platform call, so only text produced by that call is
                // queued.
                errStr = "";
                // The steps are passed with m_destFilenameSuffix. A non-empty error text is queued
                // but does not stop the clear and initiate that follow.
                instrument.LoadSourceSequence(seq, ref errStr, m_destFilenameSuffix);
                if (errStr != "")
                {
                    m_wlanScpiErrors.PushError(errStr);
                }

                // Clearing seq after loading leaves it empty between calls. If an exception is
                // thrown before this point, the partly built steps stay until the next call clears
                // them at its start.
                seq.SourceSteps.Clear();


                // Only IF and the default trigger type initiate the source here; SOURCE_LM leaves
                // the loaded sequence for the sequencer list mode.
                if (enableTimedTrigger)
                {
                    errStr = "";
                    instrument.InitSource(ref errStr, 5000, null);

                    if (errStr != "")
                    {
                        m_wlanScpiErrors.PushError(errStr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including index or null errors from the segment arrays, is
                // reported only through the error queue; the caller gets no exception.
                m_wlanScpiErrors.PushError(ex.Message);
            }

        }

        /****************** TRIGGER *******************************/

        [Intercept("OBVIRO:SENSe:TRIGger:TYPE")]
        public void triggerType(string type)
        {
            // Three spellings of free run are accepted in any case and all stored as FREE. An
            // unrecognized type keeps the previous trigType, which InitSourceList reads to choose
            // how the sequence starts.
            bTrigArmedOnLastCommand = false;

            if ((type.ToUpper() == "FREE RUN") || (type.ToUpper() == "FREE") || (type.ToUpper() == "FREERUN")) // free run: sync trigger
                trigType = "FREE"; // sequencer starts on sweep, on trig system
            else if (type.ToUpper() == "IF")
                trigType = "IF"; // sequencer off (full waveform), set IF triggers, on trig system, source seq is preloaded/initiated
            else if (type.ToUpper() == "SOURCE_LM")
                trigType = "SOURCE_LM"; // sequencer list mode, source seq is only loaded
           
            // unknown type : do nothing
            return;

        }

        [Intercept("OBVIRO:SENSe:TRIGger:TYPE?")]
        public string triggerType() // measResult->type //GET
        {
            bTrigArmedOnLastCommand = false;
            return trigType;
        }

        [Intercept("OBVIRO:SENSe:TRIGger:MODE")]
        public void triggerMode(string mode)
        {
            bTrigArmedOnLastCommand = false;

            // RISING and FALLING map to positive and negative video slope; any other text writes
            // nothing.
            if (mode.ToUpper() == "RISING")
                xSA.Write("TRIG:LSEQ:VID:SLOP POS");
            else if (mode.ToUpper() == "FALLING")
                xSA.Write("TRIG:LSEQ:VID:SLOP NEG");
            
            return;
        }

        [Intercept("OBVIRO:SENSe:TRIGger:MODE?")]
        public string triggerMode() // measResult->Mode
        {
            bTrigArmedOnLastCommand = false;
            // The slope is read back from the instrument. Any reply other than POS, compared in
            // upper case, is reported as FALLING.
            xSA.Write("TRIG:LSEQ:VID:SLOP?");
            string sResult=xSA.Read();
            if (sResult.ToUpper() == "POS")
                return ("RISING");
            return("FALLING");
        }

        [Intercept("OBVIRO:SENSe:TRIGger:LEVel")]
        public void triggerLevel(double level)
        {
            bTrigArmedOnLastCommand = false;
            // Stored unscaled. APvTMeasInit adds this value to refLevel when it sets the video
            // trigger level.
            trigLevel = level;
        }

        [Intercept("OBVIRO:SENSe:TRIGger:LEVel?")]
        public double triggerLevel() // measResult->level
        {
            bTrigArmedOnLastCommand = false;
            return trigLevel;
        }

        [Intercept("OBVIRO:SENSe:TRIGger:OFFSet")]
        public void triggerOffset(double Offset)
        {
            bTrigArmedOnLastCommand = false;
            // Stored scaled by timeUnitsMultiplier and divided back in the query, so the caller
            // reads the value it sent; with a multiplier of 0.001, 5 is kept as 0.005 and returned
            // as 5.
            trigOffset = Offset * timeUnitsMultiplier;
        }


        [Intercept("OBVIRO:SENSe:TRIGger:OFFSet?")]
        public double triggerOffset() // measResult->delay
        {
            bTrigArmedOnLastCommand = false;
            return trigOffset / timeUnitsMultiplier;
        }

        [Intercept("OBVIRO:APVT:CONF:MODE")]
        public void APvTModeConfiguration(string mode)
        {
            bTrigArmedOnLastCommand = false;
            // The mode is stored only for the CONF:MODE? query. Instance 1 is registered on
            // analyzer port 1 and instance 3 on port 2, so later WriteConfigured calls reach both.
            // The preset runs after registration, and the NR5G, single-measurement and PAVT
            // settings are written after the preset.
            apvtSegmentType = mode;
            m_exmInsts.Inst(1).IsAnalyzerConfigured = true;
            m_exmInsts.Inst(1).AnalyzerPort = 1;
            m_exmInsts.ConfiguredInsts.Add(m_exmInsts.Inst(1));
            m_exmInsts.Inst(3).IsAnalyzerConfigured = true;
            m_exmInsts.Inst(3).AnalyzerPort = 2;
            m_exmInsts.ConfiguredInsts.Add(m_exmInsts.Inst(3));
            SystemPreset();
            m_exmInsts.WriteConfigured("INST NR5G");
            m_exmInsts.WriteConfigured("INIT:CONT OFF");
            m_exmInsts.WriteConfigured("CONF:PAVT");
        }

        [Intercept("OBVIRO:APVT:SEGM:TYPE")]
        public void APvTSegmentType(string[] values)
        {
            bTrigArmedOnLastCommand = false;
            // A single value is copied into the first apvtSegmentListCount entries of the existing
            // array, so SEGM:NUM must come first to allocate it. Several values replace the array
            // outright, whatever their number. LEN, MLEN and OFFS follow the same rule.
            if (values.Length == 1)
            {
                for (int i = 0; i < apvtSegmentListCount; i++)
                {
                    apvtSegmentTypeList[i] = values[0];
                }
            }
            else
            {
                apvtSegmentTypeList = values;
            }
        }

        [Intercept("OBVIRO:APVT:CONF:MODE?")]
        public string APvTSegmentType()
        {
            // Returns the mode stored by APVT:CONF:MODE, not the per-segment type list.
            bTrigArmedOnLastCommand = false;
            return apvtSegmentType;
        }

        [Intercept("OBVIRO:APVT:SEGM:NUM")]
        public void APvTSegmentCount(int count)
        {
            bTrigArmedOnLastCommand = false;
            // Each call allocates fresh arrays and discards the values set earlier; a count of 4
            // gives four null types and four zero lengths, measurement lengths and offsets.
            apvtSegmentListCount = count;
            // Allocates the type, length, measurement-length and offset arrays to match the count.
            apvtSegmentTypeList = new string[count];
            apvtSegmentLengthList = new double[count];
            apvtSegmentMeasLengthList = new double[count];
            apvtSegmentOffsetList = new double[count];
        }

        [Intercept("OBVIRO:APVT:SEGM:LEN")]
        public void APvTSegmentLenght(double[] values) // multiple sets
        {
            bTrigArmedOnLastCommand = false;
            if (values.Length == 1)
            {
                for (int i = 0; i < apvtSegmentListCount; i++)
                {
                    apvtSegmentLengthList[i] = values[0];
                }
            }
            else
            {
                apvtSegmentLengthList = values;
            }
        }

        [Intercept("OBVIRO:APVT:SEGM:MLEN")]
        public void APvTSegmentMeasLenght(double[] values)
        {
            bTrigArmedOnLastCommand = false;
            if (values.Length == 1)
            {
                for (int i = 0; i < apvtSegmentListCount; i++)
                {
                    apvtSegmentMeasLengthList[i] = values[0];
                }
            }
            else
            {
                apvtSegmentMeasLengthList = values;
            }
        }

        [Intercept("OBVIRO:APVT:SEGM:OFFS")]
        public void APvTSegmentOffset(double[] values)
        {
            bTrigArmedOnLastCommand = false;
            if (values.Length == 1)
            {
                for (int i = 0; i < apvtSegmentListCount; i++)
                {
                    apvtSegmentOffsetList[i] = values[0];
                }
            }
            else
            {
                apvtSegmentOffsetList = values;
            }
        }

        [Intercept("OBVIRO:APVT:PORT:ORD")]
        public void APvTMeasPortOrder(string[] values)
        {
            bTrigArmedOnLastCommand = false;
        }

        [Intercept("OBVIRO:APVT:MEAS:BW")]
        public void APvTMeasBW(double bw)
        {
            bTrigArmedOnLastCommand = false;
        }

        [Intercept("OBVIRO:APVT:TRIG:TYPE")]
        public void APvTTrigType(int trigType)
        {
            bTrigArmedOnLastCommand = false;
            // Maps the analyzer trigger enum to the source text that APvTMeasInit writes. SEQ maps
            // to NONE, and any other value throws. The parameter hides the trigType field, which
            // this method leaves unchanged.
            switch (trigType)
            {
                case (int)AnalyzerTrigType.IMM:
                    apvtTriggerType = "IMMediate";
                    break;
                case (int)AnalyzerTrigType.VID:
                    apvtTriggerType = "VIDeo";
                    break;
                case (int)AnalyzerTrigType.EXT1:
                    apvtTriggerType = "EXTernal1";
                    break;
                case (int)AnalyzerTrigType.SEQ:
                    apvtTriggerType = "NONE";
                    break;
                default:
                    throw (new Exception("APVT trigger configuration not supported"));
            }
        }

        [Intercept("OBVIRO:APVT:TRIG:TIMEout")]
        public void APvTTrigTimeout(int trigTimeout)
        {
            bTrigArmedOnLastCommand = false;
            apvtTrigTimeout = trigTimeout;
        }

        [Intercept("OBVIRO:APVT:TRIG:LEV")]
        public void APvTTrigLevel(double trigLevel)
        {
            bTrigArmedOnLastCommand = false;
            apvtTrigLevel = trigLevel;
        }

        [Intercept("OBVIRO:APVT:TRIG:STAT?")]
        public string APvTTrigStatQuery()
        {
            bTrigArmedOnLastCommand = false;
            // A reply of 0 is reported as an error. Otherwise bit 1 decides between OK and
            // timeout.
            int status = int.Parse(m_exmInsts.Inst(0).Query("*OPC?"));
            if(status == 0)
            {
                // GetHashCode on an enum gives its underlying integer value, so the reply is that
                // number as text.
                return (ApvtTrigStatus.TRIG_ERROR.GetHashCode()).ToString();
            }
            else
            {
                if ((status & 1) != 0)	// Operation complete
                    return (ApvtTrigStatus.TRIG_OK.GetHashCode()).ToString();      // success
                return (ApvtTrigStatus.TRIG_TIMEOUT.GetHashCode()).ToString();
            }
        }

        [Intercept("OBVIRO:APVT:MEAS:INIT")]
        public void APvTMeasInit()
        {
            // Writes the shared settings to every configured instance and makes instance 1 the
            // sync master and instance 3 the slave. It then starts the slave, waits for it, and
            // starts the master. This handler does not clear bTrigArmedOnLastCommand at its start,
            // and it sets the flag at its end.
            int correction = 0;
            if (m_model == InstrumentModel.UXM)
            {
                correction = 10;                // correction setting for UXM to help the initial trigger
            }
            m_exmInsts.WriteConfigured("POWer:RANGe " + refLevel); // reference level
            m_exmInsts.WriteConfigured("FREQ:CENTer " + centerFreq); // center frequency
            // Only segment 0's measurement length and offset are used; 0.0005 and 0.0001 give an
            // interval of 0.0004, and the offset 0.0001 is also written.
            double measInterval = apvtSegmentMeasLengthList[0]-apvtSegmentOffsetList[0];
            m_exmInsts.WriteConfigured("SENSE:PAVTime:SEGMents " + apvtSegmentListCount);
            m_exmInsts.WriteConfigured("SENSE:PAVTime:SEGMents:INTerval " + measInterval);
            m_exmInsts.WriteConfigured("SENSE:PAVTime:SEGMents:OFFSet " + apvtSegmentOffsetList[0]);
            m_exmInsts.WriteConfigured("TRIG:PAVT:SOUR " + apvtTriggerType);
            // The video level is trigLevel plus refLevel minus the correction; with -20 and 10
            // this gives -20 on a UXM and -10 on other models.
            m_exmInsts.WriteConfigured("TRIG:VID:LEVel " + (trigLevel + refLevel - correction));
            
            // ANT1
            m_exmInsts.Inst(1).Write("PAVTime:SYNC MASTer");
            // ANT2
            m_exmInsts.Inst(3).Write("PAVTime:SYNC SLAVe");
            m_exmInsts.WriteConfigured("PAVTime:FERRor:IMMediate");
            m_exmInsts.WriteConfigured("PAVTime:FERRor:CORRection 1");
            m_exmInsts.WriteConfigured("DISP:PAVT:VIEW:WIND:TRAC:Y:AMPL:RLEV -10");
            m_exmInsts.WriteConfigured("DISP:PAVT:VIEW:WIND:TRAC:Y:AMPL:PDIV 2");

            m_exmInsts.Inst(3).Write("INIT:PAVT");
            // wait for ANT2 done
            int valANT2 = int.Parse(m_exmInsts.Inst(3).Query("STAT:OPER:COND?"));
            // Bit 32 is tested with a bitwise AND, so other set bits do not decide the loop; a
            // reply of 48 keeps polling and 16 ends it. int.Parse throws on a non-numeric reply.
            while ((valANT2 & 32) != 0)     // Execute state
            {
                valANT2 = int.Parse(m_exmInsts.Inst(3).Query("STAT:OPER:COND?"));
            }
            m_exmInsts.Inst(1).Write("INIT:PAVT");
            bTrigArmedOnLastCommand = true;
        }

        [Intercept("OBVIRO:APVT:MEAS:STAT?")]
        public string APvTMeasStatus()
        {
            bTrigArmedOnLastCommand = false;
            // Bits are checked in the order 16, 32, 64, so the first set bit decides the result;
            // 48 reports ANALYZER_ERR and 96 reports ANALYZER_INIT. Only a reply with none of
            // these bits set gives ANALYZER_OK.
            int status = int.Parse(m_exmInsts.Inst(1).Query("STAT:OPER:COND?"));
            if ((status & 16) != 0)   // Timeout state
                return (AnalyzerState.ANALYZER_ERR.GetHashCode()).ToString();
            if ((status & 32) != 0)    // Execute state
                return (AnalyzerState.ANALYZER_INIT.GetHashCode()).ToString();      // busy
            if ((status & 64) != 0)	// Operation complete
                return (AnalyzerState.ANALYZER_INIT.GetHashCode()).ToString();
            return (AnalyzerState.ANALYZER_OK.GetHashCode()).ToString();
        }

        [Intercept("OBVIRO:APVT:MEAS:SNGL:FREQ:ERR?")]
        public string APvTMeasFreqErrorSingle()
        {
            bTrigArmedOnLastCommand = false;
            // Returns the raw reply from instance 1 without parsing it.
            string freq = m_exmInsts.Inst(1).Query("FETCh:PAVT5?");
            return freq;
        }

        [Intercept("OBVIRO:APVT:MEAS:DUAL:FREQ:ERR?")]
        public string APvTMeasFreqErrorDual()
        {
            bTrigArmedOnLastCommand = false;
            // Queries instance 1 and then instance 3, and joins the two raw replies in that order
            // with a comma and a space.
            string freq1 = m_exmInsts.Inst(1).Query("FETCh:PAVT5?");
            string freq2 = m_exmInsts.Inst(3).Query("FETCh:PAVT5?");
            string retVal = freq1 + ", " + freq2;
            return retVal;
        }

        [Intercept("OBVIRO:APVT:SNGL:MEAS:PHAS?")]
        public string APvTMeasPhaseSingle()
        {
            bTrigArmedOnLastCommand = false;
            // Reads instance 1 only and returns its raw reply, as the single frequency error query
            // does.
            string phase = m_exmInsts.Inst(1).Query("FETCh:PAVT2?");
            return phase;
        }

    }
}

/*
 * Turns intercepted QCOM list-power, IQ-capture and source commands into analyzer writes and into
 * sequencer acquisitions held in the shared seq object. The list setters store per-segment arrays
 * in fields. InitPowerList reads those arrays, splits the segments into acquisitions with analysis
 * steps, configures the analyzer sequencer, loads seq and arms the trigger. PowerListStatus then
 * polls for completion, and FetchSensePowerList reads results back into the same seq and formats
 * them, so the expected order is set lists, init, status, fetch. The IQ path runs the same way
 * through IQRate/IQCount, InitIQ and FetchIQ. The list, init and source handlers clear
 * bTrigArmedOnLastCommand, and only the two init handlers set it to true after arming.
 */
namespace RenteNix
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Agilent.Interceptor;
    using Agilent.Interceptor.Framework;
    using Platform.Ext;

    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Stores the per-segment measurement durations and scales each one in place by
        /// timeUnitsMultiplier. For example, {1, 2} with a multiplier of 0.001 becomes {0.001,
        /// 0.002}.
        /// </summary>
        [InterceptAttribute("QCOM:SENSe:LIST:MDURation")]
        public void ListMDuration(double[] values)
        {
            // Any command other than a successful init marks the trigger as not armed by the most
            // recent command.
            bTrigArmedOnLastCommand = false; 

            // The field takes the caller's array reference, so the loop below scales the passed
            // array itself rather than a copy.
            listMeasDuration = values;
            for (int i = 0; i < listMeasDuration.Length; i++)
            {
                listMeasDuration[i] *= timeUnitsMultiplier;
            }
        }

        /// <summary>
        /// Returns the stored values after scaling, joined by commas, so they come back in the
        /// scaled form, not as originally sent.
        /// </summary>
        [InterceptAttribute("QCOM:SENSe:LIST:MDURation?")]
        public string ListMDuration ()
        {
            bTrigArmedOnLastCommand = false; 
            return string.Join(",", listMeasDuration);
        }

        /// <summary>
        /// Stores the per-segment operation types. InitPowerList and FetchSensePowerList treat 0 as
        /// a segment with no measurement (a blue bar) and any other value as a measured segment.
        /// </summary>
        [InterceptAttribute("QCOM:SENSe:LIST:SEGMent:OPERation")]
        public void ListSegmentOperation(int[] values)
        {
            bTrigArmedOnLastCommand = false; 
            listSegmentOperation = values;
        }

        /// <summary>
        /// All three command spellings run the same list build. Any exception inside it is reported
        /// through m_wlanScpiErrors and is not thrown to the caller.
        /// </summary>
        [InterceptAttribute("QCOM:INITiate:POWer:LIST:INITiate")]
        [InterceptAttribute("QCOM:POWer:LIST:INITiate")]
        [InterceptAttribute("QCOM:INITiate:POWer:LIST")]
        public void InitPowerList()
        {
            ResultBase.resultTechTypeFlag = ResultBase.ResultTechType.None;//Enable all measurements for sequencing.
            try
            {
                bTrigArmedOnLastCommand = false; 
                string error = "";
                double segmentRlevel;
                double segmentDuration;
                double measOffset;
                double measDuration;
                double measFreq;
                int segmentOpType;
                string triggerType = "";
                string outputTriggerType = "";
                // An acquisition is split once its accumulated segment time would pass
                // maxAcqDur_s. delayTolerance_ms is moved from Duration to DelayAfter whenever a
                // long trailing gap closes an acquisition.
                int userInfoElementCount = USER_INFO_ELEMENT_COUNT;
                double maxAcqDur_s = 1.0;
                double delayTolerance_ms = 0.01;

                // With no measurement durations, nothing is built or armed, and the previous seq
                // is left as it was.
                if (listMeasDuration.Length < 1)
                {
                    return;
                }
                // SingleAcq makes FetchSensePowerList report one result per segment instead of one
                // per acquisition.
                sequenceType = SequenceType.SingleAcq;


                // transTime_ms depends on whether the frequency changes, and it is the threshold
                // every trailing gap is compared against when an acquisition is closed.
                bool isFreqChange = CheckForFreqChange<double>(listSegmentFrequencyCenter);//true if consecutive freqs are different
                double transTime_ms = getMinTransitionTimeMs(isFreqChange);
                bool isOnlyFreqChange = false;
                bool isBand30kHzPowerSweep = false;

                // If even the shortest gap between segments is shorter than the transition time,
                // isOnlyFreqChange turns off splitting at the marker limit. For example, a 0.0005
                // s gap against a 1 ms transition gives 0.0005 < 0.001, so the flag is true.
                double minBlueBarGapInSecs = GetMinBlueBarGap(); ;//Best case possible time between seqlines
                if (minBlueBarGapInSecs < transTime_ms / 1000)
                {
                    isOnlyFreqChange = true;
                }
                

                double extRangeDiff;
                int markersPerAcq;
                double extRangeMargin_dB;
                // The filter type sets three values: extRangeDiff (dB taken off the level
                // compensation on each continuing split), the base markersPerAcq later sent as
                // PPM, and extRangeMargin_dB added to each acquisition level. Several types also
                // force isOnlyFreqChange. The match ignores case, and unknown names fall to the
                // default.
                switch (filterType.ToUpper())
                {
                    case "CDMA":
                        extRangeDiff = 0.0;
                        markersPerAcq = 6;
                        extRangeMargin_dB = 2.0;
                        isOnlyFreqChange = true;
                        
                        break;
                    case "BANDPASS_1_08MHZ":
                    case "BANDPASS_2_70MHZ":
                    case "BANDPASS_1_40MHZ":
                    case "BANDPASS_3MHZ":
                    case "BANDPASS_4_5MHZ":
                    case "BANDPASS_5MHZ":
                        extRangeDiff = 0.1;
                        markersPerAcq = 8;
                        extRangeMargin_dB = 0.0;
                        break;
                    case "BANDPASS_9MHZ":
                    case "BANDPASS_10MHZ":
                    case "BANDPASS_13_50MHZ":
                    case "BANDPASS_15MHZ":
                    case "BANDPASS_18MHZ":
                    case "BANDPASS_20MHZ":
                    case "BANDPASS_38MHZ":
                    case "BANDPASS_40MHZ":
                        extRangeDiff = 0.75;
                        markersPerAcq = 10;
                        extRangeMargin_dB = 0.0;
                        isOnlyFreqChange = true;
                        break;
                    case "WCDMA":
                    case "TDSCDMA":
                        extRangeDiff = 0.5;
                        markersPerAcq = 8;
                        extRangeMargin_dB = 0.0;
                        isOnlyFreqChange = true;
                        break;
                    case "BANDPASS_30KHZ":
                        extRangeDiff = 0.0;
                        markersPerAcq = 0;
                        extRangeMargin_dB = 0.0;
                        // This flag makes each analysis step use bitmap 8 instead of 1.
                        // FetchSensePowerList also reads ResultIQData power when the filter is
                        // BANDPASS_30KHZ.
                        isBand30kHzPowerSweep = true;
                        break;
                    case "GAUSSIAN_100KHZ":
                        extRangeDiff = 0.0;
                        markersPerAcq = 0;
                        extRangeMargin_dB = 0.0;
                        break;
                    case "GAUSSIAN_500KHZ":
                        extRangeDiff = 0.0;
                        markersPerAcq = 0;
                        extRangeMargin_dB = 0.0;
                        break;
                    default:
                        extRangeDiff = 0.0;
                        markersPerAcq = 6;
                        extRangeMargin_dB = 0.0;
                        break;
                }
                // seq is shared with the fetch handlers, so it is emptied before being rebuilt.
                seq.Acquisitions.Clear();
                // The first pass finds the highest segment level and sums all segment durations.
                // Whenever a list array is shorter than listSegmentCount, its first element stands
                // for every segment; for example, a single level of -10 with four segments gives
                // -10 four times.
                double maxPower = -999.0;
                double seqlineDurMs = 0.0;
                for (int i = 0; i < listSegmentCount; i++)//Get total seqline duration.
                {
                    //Get max power
                    if (listSegmentRLevl.Length >= 0 && listSegmentRLevl.Length < listSegmentCount)
                    {
                        segmentRlevel = listSegmentRLevl[0];
                    }
                    else
                    {
                        segmentRlevel = listSegmentRLevl[i];
                    }
                    if(segmentRlevel > maxPower)
                    {
                        maxPower = segmentRlevel;
                    }
                    //Get segline duration
                    if (listSegmentDuration.Length >= 0 && listSegmentDuration.Length < listSegmentCount)
                    {
                        segmentDuration = listSegmentDuration[0];
                    }
                    else
                    {
                        segmentDuration = listSegmentDuration[i];
                    }
                    // The sum is in list time units. It is multiplied by 1000 only for the initial
                    // Duration of each new acquisition, and that Duration is replaced when the
                    // acquisition is closed.
                    seqlineDurMs += segmentDuration;
                }
                //Get Trigger Type
                if (trigType.ToUpper() == "IF")
                {
                    if (m_model == InstrumentModel.VXT)
                    {
                        triggerType = "RFBurst";
                    }
                    else
                    {
                        triggerType = "VIDeo";
                    }
                    outputTriggerType = "INTernal";
                }
                else if (trigType.ToUpper() == "FREE RUN" || trigType.ToUpper() == "FREE" || trigType.ToUpper() == "FREERUN")
                {
                    triggerType = "IMMediate";
                    outputTriggerType = "NONE";
                }
                else if (trigType.ToUpper() == "SOURCE_LM")
                {
                    triggerType = "INTernal";
                    outputTriggerType = "NONE";

                }
                    
                double triggerHoldoffMarkerOffset = 0.0;

                // On VXT with a holdoff set, the holdoff is sent in microseconds. Only for the
                // ABOVe type is a negative marker offset in ms derived: a holdoff of 20 with an
                // extra delay of 5 gives -0.025. Later durations subtract this offset, which
                // lengthens them.
                if (m_model == InstrumentModel.VXT && m_wlantriggerholdoffseqan > 0)
                {
                    xSA.Write("TRIG:LSEQ:HOLD:STAT 1");
                    xSA.Write("TRIG:LSEQ:HOLD " + m_wlantriggerholdoffseqan + "e-6");
                    if (m_wlantriggerholdofftypeseqan == 1)
                    {
                        xSA.Write("TRIG:LSEQ:HOLD:TYPE ABOVe");
                        triggerHoldoffMarkerOffset = -(m_wlantriggerholdoffseqan + m_wlanextratriggerdelay) / 1e3;
                    }
                    else
                    {
                        xSA.Write("TRIG:LSEQ:HOLD:TYPE BEL");
                    }
                }

                

                // The -9999 start values make the first measured segment differ from the previous
                // frequency and level, so that segment opens an acquisition.
                double lastFreq = -9999.0;
                double lastLvl = -9999.0;
                // levelErrorCompenstion builds up extRangeDiff steps across splits.
                // durationOfSeqLinesThreshForMinBlueBarS holds only the blue-bar time after the
                // most recent measured segment. durationPlayingSameAcqS holds all segment time in
                // the current acquisition.
                double levelErrorCompenstion = 0.0;
                double durationOfSeqLinesThreshForMinBlueBarS = 0.0;
                double durationPlayingSameAcqS = 0.0;
                Acquisition acq = null;
                Acquisition acqPrev = null;
                AnalysisStep ana = null;
                int acqCount = 1;
                int anaStepCount = 1;
                // Counts the analysis steps added to the current acquisition and is compared with
                // userInfoElementCount for the marker-limit split.
                int blueBarCount = 0;
                
                // Moves by 40 dB down or up each time a large power change opens an acquisition,
                // and is added to that acquisition's power.
                double dopperRolloverErrorCorrection = 0.0;
                double threshForDopperRolloverErrorCorrection = 40.0;
                // The holdoff offset is applied to the first closed acquisition only and is then
                // zeroed.
                double localHoldOffMarkerOffset = triggerHoldoffMarkerOffset; 
                 
                // Each pass reads this segment's values from the lists, using element 0 of any
                // list shorter than listSegmentCount. It may close the current acquisition and
                // open a new one, and adds an analysis step or blue-bar time.
                for(int i = 0; i < listSegmentCount; i++)
                {

                    //Get segment level
                    if (listSegmentRLevl.Length >= 0 && listSegmentRLevl.Length < listSegmentCount)
                    {
                        segmentRlevel = listSegmentRLevl[0];
                    }
                    else
                    {
                        segmentRlevel = listSegmentRLevl[i];
                    }

                    //Get segline duration
                    if (listSegmentDuration.Length >= 0 && listSegmentDuration.Length < listSegmentCount)
                    {
                        segmentDuration = listSegmentDuration[0];
                    }
                    else
                    {
                        segmentDuration = listSegmentDuration[i];
                    }
                

                    //Get measurement offset
                    if (listMeasOffset.Length >= 0 && listMeasOffset.Length < listSegmentCount)
                    {
                        measOffset = listMeasOffset[0];
                    }
                    else
                    {
                        measOffset = listMeasOffset[i];
                    }

                    //Get measurement duration
                    if (listMeasDuration.Length >= 0 && listMeasDuration.Length < listSegmentCount)
                    {
                        measDuration = listMeasDuration[0];
                    }
                    else
                    {
                        measDuration = listMeasDuration[i];
                    }

                    //Get segment frequency
                    if (listSegmentFrequencyCenter.Length >= 0 && listSegmentFrequencyCenter.Length < listSegmentCount)
                    {
                        // Dividing by 1e6 means the frequency is compared and stored in scaled
                        // form; for example, 2570e6 becomes 2570.
                        measFreq = listSegmentFrequencyCenter[0] / 1e6;
                    }
                    else
                    {
                        measFreq = listSegmentFrequencyCenter[i] / 1e6;
                    }

                    //Get segment operation type

                    if (listSegmentOperation.Length >= 0 && listSegmentOperation.Length < listSegmentCount)
                    {
                        segmentOpType = listSegmentOperation[0];
                    }
                    else
                    {
                        segmentOpType = listSegmentOperation[i];
                    }

                    if (bUseIntantaneousFreq)
                    {
                        // When this flag is set, every segment uses centerFreq, so the frequency
                        // can only differ from lastFreq on the first measured segment.
                        measFreq = centerFreq / 1e6;
                    }
                    
                    // A power change counts as large when frequencies change and the segment is
                    // more than 40 dB below maxPower, or when it is above maxPower plus the
                    // current correction. For example, with max -5 and a segment at -50: 45 > 40
                    // gives true.
                    bool isLargePowerChanged = (isFreqChange && maxPower - segmentRlevel > threshForDopperRolloverErrorCorrection) ||
                                            (maxPower + dopperRolloverErrorCorrection < segmentRlevel);


                    // A new acquisition starts for a measured segment on a new frequency, on a new
                    // level (only while frequencies don't change), at the marker limit, or when
                    // this segment would push the acquisition past maxAcqDur_s. A large power
                    // change starts one even for a blue bar.
                    if (
                        (measFreq != lastFreq && segmentOpType != 0) || //new acquisition with different freq
                        (!isFreqChange && segmentRlevel != lastLvl && segmentOpType != 0) || //new acquisition with different power, only if not already new freq
                        (isLargePowerChanged) ||
                        (!isOnlyFreqChange && blueBarCount == userInfoElementCount && segmentOpType != 0) || //new acquisition with max markers
                            (durationPlayingSameAcqS + segmentDuration > maxAcqDur_s && segmentOpType != 0) //new acquisition if 1 s threshold reached
                           )
                    {
                        // Closing the previous acquisition: a trailing gap longer than the
                        // transition time becomes DelayAfter and is removed from Duration;
                        // otherwise DelayAfter is the transition time. Example: 0.010 s total with
                        // a 0.003 s gap and a 1 ms transition gives DelayAfter 3.01 and Duration
                        // 6.99 ms. A 0.0005 s gap instead gives DelayAfter 1 and Duration 9.5 ms.
                        if (acq != null)
                        {

                            if (durationOfSeqLinesThreshForMinBlueBarS * 1000 > transTime_ms)//if blue bar duration exceeds min blue bar threshold
                            {
                                acq.DelayAfter = durationOfSeqLinesThreshForMinBlueBarS * 1000;
                                acq.Duration = durationPlayingSameAcqS * 1000 - durationOfSeqLinesThreshForMinBlueBarS * 1000 - localHoldOffMarkerOffset;
                                acq.DelayAfter += delayTolerance_ms;
                                acq.Duration -= delayTolerance_ms;
                            }
                            else
                            {
                                acq.DelayAfter = transTime_ms;
                                acq.Duration = durationPlayingSameAcqS * 1000 + durationOfSeqLinesThreshForMinBlueBarS * 1000 
                                    - transTime_ms - localHoldOffMarkerOffset;



                            }

                            if (localHoldOffMarkerOffset != 0)
                            {
                                localHoldOffMarkerOffset = 0;
                            }

                            // The last step must end before its acquisition does. With an offset
                            // of 5, a duration of 3 and an acquisition of 7 ms, 8 >= 7, so the
                            // step shrinks to 1.999 ms.
                            if (ana != null && ana.AbsoluteOffset + ana.Duration >= acq.Duration)
                            {
                                ana.Duration = acq.Duration - ana.AbsoluteOffset - 0.001;
                            }

                        }
                        // The compensation resets on a new frequency, a new level without
                        // frequency changes, the time limit or a large power change. Any other
                        // split, such as reaching the marker limit, lowers it by extRangeDiff
                        // times userInfoElementCount; for example, 0.5 × 8 gives -4 dB more.
                        if (measFreq != lastFreq || (!isFreqChange && segmentRlevel != lastLvl
                                || (durationPlayingSameAcqS + segmentDuration > maxAcqDur_s || isLargePowerChanged)
                                )
                            )
                        {
                            levelErrorCompenstion = 0.0;
                        }
                        else
                        {
                            levelErrorCompenstion -= extRangeDiff * userInfoElementCount;
                        }
                        // A segment far below maxPower lowers the correction by 40 dB, and one
                        // above the corrected maximum raises it by 40 dB. This happens before the
                        // new acquisition is built, so its Power already includes the change.
                        if (isLargePowerChanged)
                        {
                            if (maxPower - segmentRlevel > threshForDopperRolloverErrorCorrection)
                            {
                                dopperRolloverErrorCorrection -= threshForDopperRolloverErrorCorrection;
                            }
                            else
                            {
                                dopperRolloverErrorCorrection += threshForDopperRolloverErrorCorrection;
                            }

                        }

                        //Reset for this bar
                        durationPlayingSameAcqS = 0.0;
                        durationOfSeqLinesThreshForMinBlueBarS = 0.0;

                        // acqCount holds the number the new acquisition will get, so every
                        // acquisition after the first triggers immediately with no output trigger.
                        // On VXT, the second acquisition instead outputs an INTernal trigger.
                        if(acqCount > 1)
                        {
                            triggerType = "IMMediate";
                            outputTriggerType = "NONE";
                        }
                        if (m_model == InstrumentModel.VXT && acqCount == 2)
                        {
                            triggerType = "IMMediate";
                            outputTriggerType = "INTernal";
                        }


                        //Add new acquisition
                        double adjustedSegLevel;
                        double instrumentErrorCompensationPower = 0.0;
                        double instrumentGainErrorCorrectionPower = 0.0;

                        // On UXM, 10 dB is taken off both the acquisition power and its trigger
                        // level.
                        if (m_model == InstrumentModel.UXM)
                        {
                            instrumentErrorCompensationPower = 10;
                            instrumentGainErrorCorrectionPower = 10;
                        }

                        // When frequencies change, every acquisition uses maxPower as its base
                        // level; otherwise it uses the level of the segment that opened it. The
                        // filter margin is then added.
                        if (isFreqChange)
                        {
                            adjustedSegLevel = maxPower;
                        }
                        else
                        {
                            adjustedSegLevel = segmentRlevel;
                        }

                        adjustedSegLevel += extRangeMargin_dB;
                        // From the second acquisition on, analysis-step durations no longer
                        // subtract the holdoff offset.
                        if (acqCount > 1)
                        {
                            triggerHoldoffMarkerOffset = 0;
                        }
                        // DelayAfter and Duration are starting values that are replaced when this
                        // acquisition is closed. The trigger level is relative to maxPower, and
                        // trigOffset is multiplied by 1e3.
                        acq = new Acquisition()
                        {
                            Number = acqCount++,
                            FreqChan = measFreq.ToString(),
                            Power = adjustedSegLevel + levelErrorCompenstion + dopperRolloverErrorCorrection - instrumentGainErrorCorrectionPower,
                            
                            DelayAfter = transTime_ms,
                            Duration = seqlineDurMs * 1000 - transTime_ms,
                            InputTriggerType = triggerType,
                            InputTriggerLevel = trigLevel + maxPower - instrumentErrorCompensationPower,
                            OutputTrigger = outputTriggerType,
                            InputTriggerDelay = trigOffset * 1e3
                        };

                        // These == tests on doubles match only frequencies exactly equal to the
                        // listed values after the division by 1e6.
                        if (m_model == InstrumentModel.UXM)
                        {
                            if (acq.Number == 2 || (acq.Number == 6 && (measFreq == 2689.99 || measFreq == 2570)))
                            {
                                if (acq.Power < -20)
                                {
                                    acq.Power = acq.Power + m_offsetAtLowSeqanRanges;
                                }
                            }
                        }

                        // At this frequency on UXM, the 10 dB taken off the trigger level is added
                        // back.
                        if (m_model == InstrumentModel.UXM && (measFreq == 3300)) {
                            acq.InputTriggerLevel += instrumentErrorCompensationPower;}

                        if (acq.Number == 2)
                            Agilent.Interceptor.Framework.Output.Log("Information", "", "Acq 2 power after change = " + acq.Power, "");
                        seq.Acquisitions.Add(acq);
                        // Step numbering and the marker count restart, and this segment's
                        // frequency and level become the reference for the next split test.
                        anaStepCount = 1;
                        acqPrev = acq;
                        lastFreq = measFreq;
                        lastLvl = segmentRlevel;
                        blueBarCount = 0;
                    }
                    //Add new ana
                    double thisLevelErrorCompenstion = acq != null ? Math.Min(acq.Power, segmentRlevel + levelErrorCompenstion) : segmentRlevel + levelErrorCompenstion;

                    // A measured segment adds a step at the acquisition time so far plus
                    // measOffset, in ms; for example, 0.004 s and 0.0005 s give an AbsoluteOffset
                    // of 4.5. Clearing the gap timer keeps it measuring only blue bars after this
                    // step.
                    if (segmentOpType != 0)
                    {//vector or spectrum measurement
                        if (!isBand30kHzPowerSweep)
                        {
                            ana = new AnalysisStep(acq)
                            {
                                Number = anaStepCount++,
                                Power = thisLevelErrorCompenstion,
                                AbsoluteOffset = (durationPlayingSameAcqS + measOffset) * 1000,
                                Duration = measDuration * 1000 - triggerHoldoffMarkerOffset,
                                MeasurementBitmap = 1
                            };
                        }
                        else
                        {
                            ana = new AnalysisStep(acq)
                            {
                                Number = anaStepCount++,
                                Power = thisLevelErrorCompenstion,
                                AbsoluteOffset = (durationPlayingSameAcqS + measOffset) * 1000,
                                Duration = measDuration * 1000 - triggerHoldoffMarkerOffset,
                                MeasurementBitmap = 8
                            };
                        }

                        acq.AnalysisSteps.Add(ana);
                        blueBarCount++;
                        durationOfSeqLinesThreshForMinBlueBarS = 0.0;
                    }
                    else
                    {//blue bar
                        // Blue-bar time builds up as the trailing gap that decides DelayAfter when
                        // the acquisition closes.
                        durationOfSeqLinesThreshForMinBlueBarS += segmentDuration;
                    }

                    // Every segment adds to the acquisition's time, which feeds the maxAcqDur_s
                    // split and the later step offsets.
                    durationPlayingSameAcqS += segmentDuration;
                }
                // The final acquisition is closed here. A single acquisition drops its trailing
                // gap, subtracts the holdoff offset and gets a fixed DelayAfter of 2. Otherwise
                // the same gap rule as in the loop applies, with no holdoff offset.
                if (acqPrev.Number == 1)
                {//ACQ 1 is the only acq
                    acqPrev.Duration = durationPlayingSameAcqS * 1000 - durationOfSeqLinesThreshForMinBlueBarS * 1000 - triggerHoldoffMarkerOffset;
                    acqPrev.DelayAfter = 2;
                }
                else
                {
                    if (durationOfSeqLinesThreshForMinBlueBarS * 1000 > transTime_ms)
                    {
                        acqPrev.DelayAfter = durationOfSeqLinesThreshForMinBlueBarS * 1000;
                        acqPrev.Duration = durationPlayingSameAcqS * 1000 - durationOfSeqLinesThreshForMinBlueBarS * 1000;
                        acqPrev.DelayAfter += delayTolerance_ms;
                        acqPrev.Duration -= delayTolerance_ms;
                    }
                    else
                    {
                        acqPrev.DelayAfter = transTime_ms;
                        acqPrev.Duration = durationPlayingSameAcqS * 1000 + durationOfSeqLinesThreshForMinBlueBarS * 1000 - transTime_ms;
                    }

                }

                // The same end clamp is applied to the last step of the last acquisition.
                if (ana != null && ana.AbsoluteOffset + ana.Duration >= acqPrev.Duration) {
                    ana.Duration = acqPrev.Duration - ana.AbsoluteOffset - 0.001;
                }


               

                xSA.Write("LSEQ:ASRL:ARUL EMAT");
                xSA.Write("LSEQ:ASRL ON");

                // The marker count is adjusted per model and then capped at 10. For example, a 10
                // MHz bandpass (10) on EXM gives 15, which is sent as 10.
                if (m_model == InstrumentModel.EXTC)
                {
                    markersPerAcq += 6;
                }
                else if (m_model == InstrumentModel.EXM)
                {
                    markersPerAcq += 5;
                }else if (m_model == InstrumentModel.UXM)
                {
                    markersPerAcq += -10+m_offsetPeakPowerMargin;
                }

                markersPerAcq = Math.Min(10, markersPerAcq);
                xSA.Write("LSEQ:ASRL:PPM " + markersPerAcq.ToString());
                xSA.Write("LSEQ:ASRL:MSNR 6");
                xSA.Write("LSEQ:TIM:TRIG 4S");
                // With SEQ_STUDIO_DEBUG equal to 1, the timer trigger is switched off; any other
                // value switches it on.
                if (SEQ_STUDIO_DEBUG == 1)
                {
                    xSA.Write("LSEQ:TIM:TRIG:STAT 0");
                }
                else
                {
                    xSA.Write("LSEQ:TIM:TRIG:STAT 1");
                }

                xSA.Write("SERV:TRIG:LSEQ:GMAS:TYP LOW");
                xSA.Write("SERV:TRIG:LSEQ:GMAS:TIM 0.2e-3");



                //Load sequence into SA
                instrument.SequencerSettings.RFLevelAutoRules = SequencerSetup.RFLevelAutoRuleType.None;
                error = "";
                // Load and arm errors come back as strings and are pushed to m_wlanScpiErrors.
                // They do not stop the steps that follow.
                instrument.LoadSequence(seq, ref error, m_destFilenameSuffix);
                if (error != "")
                {
                    m_wlanScpiErrors.PushError(error);
                }
                error = "";
                instrument.ArmTrigger(ref error);
                if (m_model == InstrumentModel.UXM)
                {
                    // On UXM the handler blocks for one second after arming.
                    System.Threading.Thread.Sleep(1000);
                }
                if (error != "")
                {
                    m_wlanScpiErrors.PushError(error);
                }
                // Set to true whenever no exception was thrown, even if error strings were pushed
                // above.
                bTrigArmedOnLastCommand = true;
                
            }
            catch (Exception ex)
            {
                // After an exception the armed flag stays false, since it was cleared at the start
                // of the try block.
                m_wlanScpiErrors.PushError(ex.Message);
            }
        }

        /// <summary>
        /// Reads the operation condition register as an integer. On VXT, exactly 512 returns "1".
        /// Otherwise any bit shared with m_wlamMaxMimoChannels returns "0" and none returns "1";
        /// for example, 8 with a mask of 8 gives "0". A parse failure returns "0".
        /// </summary>
        [InterceptAttribute("QCOM:SENSe:POWer:LIST:STATus?")]
        public string PowerListStatus()
        {
            bTrigArmedOnLastCommand = false;
            xSA.Write("STAT:OPER:COND?");
            string s = xSA.Read();
            try
            {
                if (m_model == InstrumentModel.VXT && Int32.Parse(s) == 512)
                {
                    return "1";
                }

                if ((Int32.Parse(s) & m_wlamMaxMimoChannels) > 0)
                {
                    return "0";
                }
                return "1";

            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Reads results into seq with the same arguments on every model except the last flag,
        /// which is true only on VXT. A failed read pushes any error and returns an empty string.
        /// </summary>
        [InterceptAttribute("QCOM:FETCH:SENSe:POWer:LIST?")]
        public string FetchSensePowerList()
        {
            bTrigArmedOnLastCommand = false; 
            string error = "";

            if (m_model == InstrumentModel.VXT)
            {
                if (!instrument.GetListSequencerResults(seq, ref error, 5, true))
                {
                    if (error != "")
                    {
                        m_wlanScpiErrors.PushError(error);
                    }
                    return "";
                }
            }
            else
            {
                if (!instrument.GetListSequencerResults(seq, ref error, 5, false))
                {
                    if (error != "")
                    {
                        m_wlanScpiErrors.PushError(error);
                    }
                    return "";
                }
            }
            // The source list sequencer is turned off after every successful result read.
            instrument.SetSourceListSequencer(false);

            string FypRet = "";
            int opType = 0;
            int anaNum = 0;
            double pwr = 0;
            int stepIntegrity = 0;
            // One integrity/power pair is written per segment. A blue-bar segment writes "#,0.0"
            // and decrements ana, so the same step is matched with the next segment, while anaNum
            // walks the segment list. Example: ops {1,0,1} with steps at -10.5 and -12 gives
            // "0,-10.5,#,0.0,0,-12".
            if (sequenceType == SequenceType.SingleAcq)
            {
                if (seq.Acquisitions.Count > 0)
                {
                    bool captureIntegrity = false;
                    for (int a = 0; a < seq.Acquisitions.Count; a++)
                    {
                        Acquisition acq = seq.Acquisitions[a];
                        int integrity = acq.Integrity;
                        // Once any acquisition has bit 2 set, every later measured step reports
                        // "2", because captureIntegrity is never cleared.
                        if ((integrity & 2) > 0)
                        {
                            captureIntegrity = true;
                        }
                        for (int ana = 0; ana < acq.AnalysisSteps.Count; ana++)
                        {

                            if (listSegmentOperation.Length >= 0 && listSegmentOperation.Length < listSegmentCount)
                            {
                                opType = listSegmentOperation[0];
                            }
                            else
                            {
                                opType = listSegmentOperation[anaNum];
                            }
                            if (opType == 0)
                            {//op type 0 means BLUE BAR.
                                if (a != 0 || ana != 0)
                                {
                                    FypRet += ",";
                                }
                                FypRet += "#,0.0";
                                ana--;
                            }
                            else
                            {
                                if (a != 0 || ana != 0)
                                {
                                    FypRet += ",";
                                }
                                stepIntegrity = acq.AnalysisSteps[ana].Integrity;
                                if (captureIntegrity)
                                {
                                    FypRet += "2";
                                }
                                else if ((stepIntegrity & 0x3ff) > 0)//if ResultBase.RESULT_INTEGRITY_ALL
                                {
                                    FypRet += "-1";
                                }
                                else
                                {
                                    FypRet += "0";
                                }
                                FypRet += ",";
                                // Power comes from ResultIQData for the 30 kHz bandpass filter and
                                // from ResultTxPower for all others.
                                if (filterType.ToUpper() == "BANDPASS_30KHZ")
                                {
                                    pwr = acq.AnalysisSteps[ana].GetSpecificResult<ResultIQData>().Power;
                                }
                                else
                                {
                                    pwr = acq.AnalysisSteps[ana].GetSpecificResult<ResultTxPower>().Power;
                                }
                                FypRet += pwr.ToString();
                            }
                            anaNum++;
                        }

                    }
                    //remaining blue bars...
                    for (; anaNum < listSegmentOperation.Length; anaNum++)
                    {
                        // Each segment left after the last analysis step repeats the last step's
                        // integrity code and power. For example, ops {1,1,0} add one more copy of
                        // the second step's result.
                        FypRet += ",";
                        if (captureIntegrity)
                        {
                            FypRet += "2";
                        }
                        else if ((stepIntegrity & 0x3ff) > 0)//if ResultBase.RESULT_INTEGRITY_ALL
                        {
                            FypRet += "-1";
                        }
                        else
                        {
                            FypRet += "0";
                        }
                        FypRet += "," + pwr.ToString();
                    }
                }
            }
            else
            {
                // Other sequence types write one pair per acquisition: "1" for acquisition bit 1
                // or sequence summary bit 1, then "2" for bit 2, "-1" for any low 10 bits, else
                // "0", followed by the first step's TxPower.
                bool bAllCapturesIntegrity = false;
                if ((seq.IntegritySummary & 0x1) > 0)
                {
                    bAllCapturesIntegrity = true;
                }
                for (int acqm = 0; acqm < seq.Acquisitions.Count; acqm++)
                {
                    if (acqm != 0)
                    {
                        FypRet += ",";
                    }
                    int integrity = seq.Acquisitions[acqm].Integrity;
                    if ((integrity & 1) > 0 || bAllCapturesIntegrity)
                    {
                        FypRet += "1";
                    }
                    else if ((integrity & 2) > 0)
                    {
                        FypRet += "2";
                    }
                    else if ((integrity & 0x3ff) > 0)
                    {//RESULT_INTEGRITY_ALL
                        FypRet += "-1";
                    }
                    else
                    {
                        FypRet += "0";
                    }
                    FypRet += ",";
                    FypRet += seq.Acquisitions[acqm].AnalysisSteps[0].GetSpecificResult<ResultTxPower>().Power.ToString();
                }
            }
            return FypRet;
        }

        [InterceptAttribute("QCOM:SENSe:IQ:RATE")]
        public void IQRate(double rate)
        {
            // The rate is scaled and truncated to an integer; for example, 10 with a multiplier of
            // 1e6 stores 10000000. The query divides it back.
            iqRate = (ulong)(rate * freqUnitsMultiplier);
        }

        [InterceptAttribute("QCOM:SENSe:IQ:RATE?")]
        public double IQRate()
        {
            return iqRate / freqUnitsMultiplier;
        }

        [InterceptAttribute("QCOM:SENSe:IQ:COUNt")]
        public void IQCount(double rate)
        {
            // The count is truncated to an integer, so 1000.7 is stored as 1000.
            iqCount = (ulong)rate;
        }

        [InterceptAttribute("QCOM:SENSe:IQ:COUNt?")]
        public double IQCount()
        {
            return iqCount;
        }

        [InterceptAttribute("QCOM:INITiate:IQ")]
        [InterceptAttribute("QCOM:IQ:INITiate")]
        public void InitIQ()
        {
            // Builds one acquisition with one IQ step (bitmap 8). Trigger settings other than IF
            // or free run leave the trigger type empty.
            bTrigArmedOnLastCommand = false;
            Platform.Ext.ResultBase.resultTechTypeFlag = Platform.Ext.ResultBase.ResultTechType.None;//Enable all measurements for sequencing.
            string error = "";
            seq.Acquisitions.Clear();
            string triggerType = "";
            if (trigType.ToUpper() == "IF"){
                triggerType = "VIDeo";}
            else if (trigType.ToUpper() == "FREE RUN" || trigType.ToUpper() == "FREE" || trigType.ToUpper() == "FREERUN"){
                triggerType = "IMMediate";}
            // count / rate gives seconds, multiplied by 1000 below; for example, 10000 samples at
            // 10e6 give 0.001 s, so Duration is 1 ms. The span is rate / 1.25, so 10e6 gives 8e6.
            double captureDurationMs = (double)iqCount / (double)iqRate;
            double listPostProcessFreqSpan = iqRate / 1.25;
            Acquisition acq = new Acquisition()
            {
                Number = 1,
                Duration = captureDurationMs * 1000,
                AvgCount = measSampleCount,
                FreqChan = (centerFreq / 1e6).ToString(),
                Power = refLevel,
                InputTriggerDelay = trigOffset * 1e3,
                InputTriggerType = triggerType,
                InputTriggerLevel = trigLevel + refLevel
            };
            AnalysisStep ana = new AnalysisStep(acq)
            {
                Number = 1,
                Power = refLevel,
                Duration = captureDurationMs * 1000,
                MeasurementBitmap = 8
            };
            acq.AnalysisSteps.Add(ana);
            seq.Acquisitions.Add(acq);
            // IQFormat 2 selects APH data and any other value selects RDAT. FetchIQ scales samples
            // only when IQFormat is 0.
            if (IQFormat == 2){
                xSA.Write("LSEQ:BIQD:TYPE APH");}
            else{
                xSA.Write("LSEQ:BIQD:TYPE RDAT");}
            xSA.Write("LSEQ:BIQD:DIF:BAND " + listPostProcessFreqSpan.ToString());
            xSA.Write("LSEQ:ASRL ON");
            xSA.Write("LSEQ:ASRL:ARUL EMAT");
            xSA.Write("LSEQ:ASRL:MSNR 8");
            xSA.Write("LSEQ:ASRL:PPM 0");
            xSA.Write("LSEQ:TIM:TRIG 4S");
            if (SEQ_STUDIO_DEBUG == 1)
            {
                xSA.Write("LSEQ:TIM:TRIG:STAT 0");
            }
            else
            {
                xSA.Write("LSEQ:TIM:TRIG:STAT 1");
            }
            xSA.Write("SERV:TRIG:LSEQ:GMAS:TYP LOW");
            xSA.Write("SERV:TRIG:LSEQ:GMAS:TIM 0.2e-3");




            // The source sequencer is disabled before loading this single capture.
            instrument.SequencerSettings.SourceSequencerEnabled = false;
            error = "";


            instrument.LoadSequence(seq, ref error, m_destFilenameSuffix);

            if (error != "")
            {
                m_wlanScpiErrors.PushError(error);
            }
            error = "";
            instrument.ArmTrigger(ref error);
            if (error != "")
            {
                m_wlanScpiErrors.PushError(error);
            }
            bTrigArmedOnLastCommand = true;
        }

        [InterceptAttribute("QCOM:FETCH:SENSe:IQ?")]
        public string FetchIQ()
        {
            xSA.Write ("FETCh:LSEQ:ACQ1:AST1:BIQD:IAMP?");
            byte[] iAmp = (byte[])xSA.ReadIEEEBlock(10000, VisaDevicePipeline.BinaryBlockType.BlockIeee4Byte, false, true);
            xSA.Write ("FETC:LSEQ:ACQ1:AST1:BIQD:QPH?");
            byte[] qPh = (byte[])xSA.ReadIEEEBlock(10000, VisaDevicePipeline.BinaryBlockType.BlockIeee4Byte, false, true);


            if(iAmp == null){
                return "";
            }

            int numSamples = iAmp.Length / 4;//float size = 4
            float[] iAmpFloat = new float[numSamples];
            float[] qPhFloat = new float[numSamples];

            //Need to fix data with occasional large value.  Set to last good data.
            int cnt;
            // From the second sample on, a value below -1e13 or above 1e12 is replaced by the
            // previous sample. The first sample is kept as read.
            for(cnt = 0; cnt < numSamples; cnt++){
                iAmpFloat[cnt] = BitConverter.ToSingle(iAmp, cnt * 4);
                qPhFloat[cnt] = BitConverter.ToSingle(qPh, cnt * 4);
                if(cnt > 0){
                    if (iAmpFloat[cnt] < -1e13 || iAmpFloat[cnt] > 1e12){
                        iAmpFloat[cnt] = iAmpFloat[cnt - 1];
                    }
                }
                if(cnt > 0){
                    if (qPhFloat[cnt] < -1e13 || qPhFloat[cnt] > 1e12){
                        qPhFloat[cnt] = qPhFloat[cnt - 1];
                    }
                }
            }
            float[] iqArrayScaled = new float[numSamples * 2];//one set of numSamples of I and another for Q
            float[] iqArray = new float[numSamples * 2];
            for(cnt = 0; cnt < numSamples; cnt++){
                iqArrayScaled[cnt * 2] = iAmpFloat[cnt] / (float)(Math.Sqrt(2));//power normalization
                iqArrayScaled[cnt * 2 + 1] = qPhFloat[cnt] / (float)(Math.Sqrt(2));
                iqArray[cnt * 2] = iAmpFloat[cnt];
                iqArray[cnt * 2 + 1] = qPhFloat[cnt];
            }

            int sampleCnt = iAmp.Length;
            byte[] iqBytes = new byte[sampleCnt * 2];
            byte[] byteArrayTemp = new byte[4];
            for(cnt = 0; cnt < numSamples * 2; cnt++){
                if (IQFormat == 0){
                    byteArrayTemp = BitConverter.GetBytes(iqArrayScaled[cnt]); //scaled for RDAT
                }
                else{
                    byteArrayTemp = BitConverter.GetBytes(iqArray[cnt]);
                }
                iqBytes[cnt * 4 + 0] = byteArrayTemp[0];
                iqBytes[cnt * 4 + 1] = byteArrayTemp[1];
                iqBytes[cnt * 4 + 2] = byteArrayTemp[2];
                iqBytes[cnt * 4 + 3] = byteArrayTemp[3];
            }
            BinaryBlock iqResultSb = new BinaryBlock(iqBytes);

            // The block text is returned after a fixed "2, 5" prefix.
            return "2, 5" + iqResultSb.ToString();
        }

        [InterceptAttribute("QCOM:SOURce:STATe")]
        public void sourceState(string state)
        {
            bTrigArmedOnLastCommand = false; 
            // The source list is switched off before the output state is set, and the state text
            // is passed through unchanged.
            xSA.Write("SOUR:LIST OFF");
            xSA.Write("OUTP " + state);
        }

        [InterceptAttribute("QCOM:SOURce:STATe?")]
        public string sourceState()
        {
            bTrigArmedOnLastCommand = false; 
            xSA.Write("OUTP?");
            return xSA.Read();
        }

        /// <summary>
        /// Returns the instrument maximum divided by freqUnitsMultiplier. Any read or parse failure
        /// returns 3.6e9 scaled the same way; for example, 3600 with a multiplier of 1e6.
        /// </summary>
        [InterceptAttribute("QCOM:SOURce:FREQuency:MAXimum?")]
        public double sourceFreqMax()
        {
            try
            {
                bTrigArmedOnLastCommand = false; 
                xSA.Write("SOURce:FREQuency? MAX");
                string s = xSA.Read();
                double max = Double.Parse(s);
                return max / freqUnitsMultiplier;
            }

            catch
            {
                return 3.6e9/freqUnitsMultiplier;
            }
        }

        /// <summary>
        /// Any read or parse failure returns 1e7 divided by freqUnitsMultiplier.
        /// </summary>
        [InterceptAttribute("QCOM:SOURce:FREQuency:MINimum?")]
        public double sourceFreqMin()
        {
            try
            {
                bTrigArmedOnLastCommand = false; 
                xSA.Write("SOURce:FREQuency? MIN");
                string s = xSA.Read();
                double min = Double.Parse(s);
                return min / freqUnitsMultiplier;
            }

            catch
            {
                return 1e7/freqUnitsMultiplier;
            }
        }

        [InterceptAttribute("QCOM:SOURce:FREQuency[:CENTer]")]
        public void sourceFreqCenter(double freq)
        {
            bTrigArmedOnLastCommand = false; 
            // With a 1e6 multiplier, values above 100000 are taken as already unscaled. So 2.4e9
            // is sent as is, while 2400 is sent as 2.4e9. Either way, the ARB source is flagged as
            // changed.
            if (freqUnitsMultiplier == 1e6 && freq > 100000){
                xSA.Write("SOUR:FREQ " + (freq * 1.0).ToString());
            }
            else{
                xSA.Write("SOUR:FREQ " + (freq * freqUnitsMultiplier).ToString());
            }
            bIsArbSourceChanged = true;
        }

        [InterceptAttribute("QCOM:SOURce:FREQuency[:CENTer]?")]
        public double sourceFreqCenter()
        {
            bTrigArmedOnLastCommand = false; 
            // Unlike the min/max queries, this query has no fallback, so a reply that cannot be
            // parsed throws.
            xSA.Write("SOUR:FREQ?");
            double freq = Double.Parse(xSA.Read());
            return freq / freqUnitsMultiplier;
        }

        [InterceptAttribute("QCOM:SOURce:POWer:LEVel:MAXimum?")]
        public double sourceLevelMax()
        {

            // If the query or parse fails, 0.0 is returned in place of the instrument maximum.
            try
            {
                bTrigArmedOnLastCommand = false; 
                xSA.Write("SOUR:POW? MAX");
                string s = xSA.Read();
                double max = Double.Parse(s);
                return max;
            }
            catch
            {
                return 0.0;
            }
        }

        [InterceptAttribute("QCOM:SOURce:POWer:LEVel:MINimum?")]
        public double sourceLevelMin()
        {
            // If the query or parse fails, -120.0 is returned in place of the instrument minimum.
            try
            {
                bTrigArmedOnLastCommand = false; 
                xSA.Write("SOUR:POW? MIN");
                string s = xSA.Read();
                double min = Double.Parse(s);
                return min;
            }
            catch
            {
                return -120.0;
            }
        }

        [InterceptAttribute("QCOM:SOURce:POWer")]
        public void sourcePower(double ampl)
        {
            bTrigArmedOnLastCommand = false; 
            // The level is sent as given, with no unit scaling, and the ARB source is flagged as
            // changed.
            xSA.Write("SOUR:POW " + ampl.ToString());
            bIsArbSourceChanged = true;
        }

        [InterceptAttribute("QCOM:SOURce:POWer?")]
        public string sourcePower()
        {
            bTrigArmedOnLastCommand = false; 
            // Returns the instrument reply as raw text, without parsing or scaling.
            xSA.Write("SOUR:POW?");
            return xSA.Read();
        }

    }

}

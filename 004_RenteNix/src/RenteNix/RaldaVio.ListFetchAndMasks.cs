/*
 * Reads list-mode sequencer results into per-port, per-segment result records, turns measurement
 * arrays into comma-separated reply strings, and checks port masks, route paths and string
 * parameters given with commands. WlanFetchList and BtFetchList fetch each sequence in seqs from
 * its instrument, then call ReadListSegment once per segment and average; ReadListSegment folds
 * each acquisition's results into sequencesResult. The fetches rebuild sequencesResult from
 * scratch, so results from an earlier fetch are replaced, and seqs must already hold the sequences
 * the list initiate loaded. The fetches set m_lastFetchOk, and fetch messages go to
 * m_wlanScpiErrors. The checking helpers also report there when m_wlanCommandsCheck is nonzero;
 * when it is zero they return true without checking.
 */
using System;
using Agilent.Interceptor.Framework;
using Platform.Ext;
using System.Threading;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {

        /// <summary>
        /// Joins the per-symbol EVM values of every active module of this DUT port into one string,
        /// first module first, then the rest in ActiveModules order. Each module contributes as
        /// many entries as the first module's EvmMeasInt. A zero becomes "Null". For example, two
        /// modules with EvmMeasInt 2 and rows {1.5, 0} and {0, 2.1} give "1.5,Null,Null,2.1". Rows
        /// of values are picked by each module's ModuleIndex, not by its position in ActiveModules.
        /// </summary>
        string ActivePortResultTxEvmSymbol(int dut_index, double[][] values)
        {
            int numActivemodules = m_wlanSensePorts[dut_index].ActiveModules.Count;
            StringBuilder returnStrBuilder = new StringBuilder();
            for (int j = 0; j < m_wlanSensePorts[dut_index].ActiveModules[0].Inst.SenseSettings.EvmMeasInt; j++)
            {
                if (values[m_wlanSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex][j] == 0)
                    returnStrBuilder.AppendFormat("Null,");
                else
                    returnStrBuilder.AppendFormat("{0},", values[m_wlanSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex][j]);
            }
            // The first module was written above, so this loop starts at position 1 and covers the
            // rest.
            for (int ii = 1; ii < numActivemodules; ii++)
            {
                int moduleIndexToGet = m_wlanSensePorts[dut_index].ActiveModules[ii].Inst.ModuleIndex;
                for (int j = 0; j < m_wlanSensePorts[dut_index].ActiveModules[0].Inst.SenseSettings.EvmMeasInt; j++)
                {
                    if (values[moduleIndexToGet][j] == 0)
                        returnStrBuilder.AppendFormat("Null,");
                    else
                        returnStrBuilder.AppendFormat("{0},", values[moduleIndexToGet][j]);
                }
            }
            int len = 0;
            for (int k = 0; k < numActivemodules; k++)
                len += m_wlanSensePorts[dut_index].ActiveModules[0].Inst.SenseSettings.EvmMeasInt;
            // Each entry is written with a trailing comma, so the last character is cut off.
            return returnStrBuilder.ToString().Substring(0, returnStrBuilder.ToString().Length - 1);
        }
        /// <summary>
        /// Same format as the overload above, but only the module whose ModuleIndex equals
        /// chainNumber is written, using that module's own EvmMeasInt. If no active module matches,
        /// the result is "-999".
        /// </summary>
        string ActivePortResultTxEvmSymbol(int dut_index, double[][] values,int chainNumber)
        {
            int numActivemodules = m_wlanSensePorts[dut_index].ActiveModules.Count;
            StringBuilder returnStrBuilder = new StringBuilder();
            Output.Log("Information", "", "ActiveModules ", numActivemodules.ToString());
            for (int ii = 0; ii < numActivemodules; ii++)
            {
                int moduleIndexToGet = m_wlanSensePorts[dut_index].ActiveModules[ii].Inst.ModuleIndex;
                if (moduleIndexToGet == chainNumber)
                {
                    for (int j = 0; j < m_wlanSensePorts[dut_index].ActiveModules[ii].Inst.SenseSettings.EvmMeasInt; j++)
                    {
                        if (values[moduleIndexToGet][j] == 0)
                            returnStrBuilder.AppendFormat("Null,");
                        else
                            returnStrBuilder.AppendFormat("{0},", values[moduleIndexToGet][j]);
                    }
                }
            }
            // An empty builder means no module matched chainNumber.
            if (returnStrBuilder.ToString().Length > 0)
                return returnStrBuilder.ToString().Substring(0, returnStrBuilder.ToString().Length - 1);
            else
                return "-999";
        }
        /// <summary>
        /// Gives the EVM of one symbol of one chain. A nonzero value is written without a comma,
        /// while a zero gives "Null," with one. The result is empty when no active module has
        /// ModuleIndex chainIndx.
        /// </summary>
        string ActivePortResultTxEvmSymbolPerIndx(int dut_index, double[][] values, int chainIndx, int symbolIndex)
        {
            int numActivemodules = m_wlanSensePorts[dut_index].ActiveModules.Count;
            StringBuilder returnStrBuilder = new StringBuilder();
            for (int ii = 0; ii < numActivemodules; ii++)
            {
                int moduleIndexToGet = m_wlanSensePorts[dut_index].ActiveModules[ii].Inst.ModuleIndex;
                if (moduleIndexToGet == chainIndx)
                {
                    if (values[moduleIndexToGet][symbolIndex] == 0)
                        returnStrBuilder.AppendFormat("Null,");
                    else
                        returnStrBuilder.AppendFormat("{0}", values[moduleIndexToGet][symbolIndex]);
                }
            }
            return returnStrBuilder.ToString();
        }

        /// <summary>
        /// Builds a "status,port mask,value" reply for a single result: "0,mask,value" on success,
        /// or "-1,mask,9.91e37" when the measurement failed.
        /// </summary>
        string ActivePortResultSeqan(int dut_index, bool meas_ok, double value)
        {
            string returnStri;
            if (meas_ok == true)
            {
                returnStri = string.Format("0,{0},{1}", m_wlanSensePorts[dut_index].ActiveMask, value);
            }
            else
            {
                returnStri = string.Format("-1,{0},9.91e37", m_wlanSensePorts[dut_index].ActiveMask);
            }

            return returnStri;
        }



        /// <summary>
        /// Bandwidth and frequency are compared in Hz. Above 40 MHz, bandwidth alone decides: up to
        /// 80 MHz gives 5, up to 160 MHz gives 7, and more gives 11. From 20 MHz up to 40 MHz the
        /// count depends on carrier frequency.
        /// </summary>
        int WlanSenseMaskAcqNumberInSeqMode(double bw, double freq)
        {
            //function to calculate the number of acquisitions in mask per segment (seqMode)
            if (bw > (double)40e6 && bw <= (double)80e6)
                return 5;
            if (bw > (double)80e6 && bw <= (double)160e6)
                return 7;
            if (bw > (double)160e6)
                return 11;

            // For example, 40e6 at 2.4e9 gives 3 and 40e6 at 5.5e9 gives 5.
            if (bw > (double)20e6 && bw <= (double)40e6)
            {
                if (freq < (double)3e9)
                    return 3;
                else
                    return 5;

            }
            else
            {
                // At 20 MHz or less, both frequency branches give 3.
                if (freq < (double)3e9)
                    return 3;
                else
                    return 3;
            }

        }



        /// <summary>
        /// Fetches the WLAN list results. For each DUT port up to the highest one any segment uses,
        /// it fetches seqs[jj] through every active instrument of sense port 1. It then walks each
        /// segment's averages and hands each modulation acquisition to ReadListSegment. The four
        /// arrays are indexed by segment and must be at least m_wlanSenseListSegmentCount long.
        /// </summary>
        void WlanFetchList(bool[] get_modulation, bool[] get_sem, bool[] get_pow, int[] average)
        {


            string message = "";
            int portMask = 0;
            int j;


            // Combines the port masks of all segments, so that every port used by any segment gets
            // a result slot.
            for (j = 0; j < m_wlanSenseListSegmentCount; j++)
            {
                portMask |= m_wlanSenseListSegmentPortMask[j];
            }
            // highestPortInPortMask turns the combined mask into a slot count; for example, mask
            // 0b0101 gives 3.
            int port_index = highestPortInPortMask(portMask);
            // Results are sized before the model check below, so a non-EXTC model still has one
            // slot per port up to the highest one, even though only slot 0 is fetched.
            sequencesResult = new SeqsResult[port_index];

            for (int pi = 0; pi < port_index; pi++)
            {
                sequencesResult[pi] = new SeqsResult();
                sequencesResult[pi].SeqsResults(m_wlanSenseListSegmentCount);
            }
            // For models other than EXTC, only a single port and a single sequence are processed.
            if (m_model != InstrumentModel.EXTC)
            {
                portMask = 1;
                port_index = 1;
            }

            int ai = 0;

            // The mask is shifted right one bit per pass, and the body runs once for each set bit.
            // Each pass uses the same port-1 instruments and sequences.
            for (; portMask > 0; portMask >>= 1)
            {
                if (0 != (portMask & 0x01))
                {
                    // ai is counted but not read in this method.
                    foreach (InstIo instIo in m_wlanSensePorts[1].ActiveInsts)
                    {
                        ai++;
                        ExtInstrument inst = instIo.PlatformInst;

                        // jj selects both the sequence seqs[jj] and the result slot
                        // sequencesResult[jj].
                        for (int jj = 0; jj < port_index; jj++)
                        {
                            // The fetch is skipped when no segment asks for modulation, power or
                            // mask. In that case the instrument is only turned off at the end.
                            if (Enumerable.Range(0, m_wlanSenseListSegmentCount).Any(s => get_modulation[s] || get_pow[s] || get_sem[s]))
                            {
                                message = "";
                                if (m_wlanlistmodesimulation == 0)
                                {
                                    // A non-empty message from the fetch is queued as an error,
                                    // but reading still depends only on m_lastFetchOk.
                                    m_lastFetchOk = inst.GetListSequencerResultsForListMode(seqs[jj], ref message, m_wlanListModetriggertimeoutlen);
                                    if (message != "")
                                    {
                                        m_wlanScpiErrors.PushError(message);
                                    }
                                }
                                else
                                {
                                    // The simulation path fills the sequence from
                                    // m_wlanlistmodesimulationResult instead of the instrument.
                                    m_lastFetchOk = inst.FillListSequencerResultsForListMode_SimulationMode(seqs[jj], m_wlanlistmodesimulationResult);
                                    if (message != "")
                                    {
                                        m_wlanScpiErrors.PushError(message);
                                    }
                                    // A failed simulated fill ends the whole fetch at once. Later
                                    // ports and instruments are not read, and
                                    // SetSourceListSequencer(false) is not reached for this
                                    // instrument.
                                    if (!m_lastFetchOk)
                                    {
                                        Output.Log("ERROR", "", "FillListSequencerResultsForListMode_SimulationMode error", "");
                                        return;
                                    }
                                }
                                // 4. We finally have our results fetched, so can read out all analysis result records off the analysis steps

                                for (int i = 0; i < m_wlanSenseListSegmentCount; i++)
                                {
                                    if (m_lastFetchOk == true && (get_modulation[i] || get_pow[i] || get_sem[i]))
                                    {
                                        int acqs_per_seg = 1;             // assume modulation only
                                        int mask_acq_offset = 0;

                                        // m_wlanSenseListBandwidth and m_wlanSenseListFrequency,
                                        // both in Hz, set the mask acquisition count. For example,
                                        // 80e6 at 5e9 gives 5, or 6 with a modulation acquisition
                                        // in front of them.
                                        if (get_sem[i])
                                        {
                                            // we have a mask result, so must step through 3, 5, 7 or 11 acqs/segment
                                            acqs_per_seg = WlanSenseMaskAcqNumberInSeqMode(m_wlanSenseListBandwidth[i], m_wlanSenseListFrequency[i]);

                                            if (get_modulation[i])
                                            {
                                                acqs_per_seg += 1;
                                            }

                                            // offset from the mod acq to the sem acq, if there is one
                                            mask_acq_offset = get_modulation[i] ? 1 : 0;
                                        }

                                        // CenterFrequency (used for ppm) is the same for all acqs in seg
                                        sequencesResult[jj].m_txModResults.InitCenterFreq = m_wlanSenseListFrequency[i];
                                        int total_acqs = acqs_per_seg * average[i];
                                        if (m_wlanSenseListMOffset[i] > 0)
                                        {
                                            total_acqs += 1;
                                        }

                                        // freerun is reset for each segment. Once a dummy
                                        // acquisition has been hit, it stays true for the
                                        // remaining averages of that segment, so each of them
                                        // reads one acquisition later.
                                        bool freerun = false;
                                        for (int ij = 1; ij <= average[i]; ij++)
                                        {
                                            // m_wlanSenseListAcqIndexPerSegment is 1-based, so 1
                                            // is subtracted. Averages are acqs_per_seg apart. For
                                            // example, start 4, acqs_per_seg 6 and ij 2 give index
                                            // 3 + 6 = 9.
                                            Acquisition acqMod = seqs[jj].Acquisitions[m_wlanSenseListAcqIndexPerSegment[i] - 1 + (ij - 1) * acqs_per_seg];

                                            // When the expected acquisition is listed in
                                            // dummyAcqPresent, the one right after it is read
                                            // instead.
                                            if (dummyAcqPresent.Contains(acqMod.Number) || freerun == true)
                                            {
                                                freerun = true;
                                                acqMod = seqs[jj].Acquisitions[m_wlanSenseListAcqIndexPerSegment[i] - 1 + 1 + (ij - 1) * acqs_per_seg];
                                            }
                                            else
                                            {
                                                freerun= false;
                                            }
                                            // ij is 1-based; ReadListSegment treats ij == 1 as the
                                            // first average of the segment.
                                            ReadListSegment(get_modulation[i], get_sem[i], get_pow[i], i, jj, ij, acqMod, mask_acq_offset);

                                        }
                                    }
                                }
                            }

                        }
                        // After all sequences have been read through this instrument, it is told
                        // to turn its source list sequencer off.
                        inst.SetSourceListSequencer(false);
                    }
                }
            }
        }

        /// <summary>
        /// Reads average ij of segment i into sequencesResult[jj]: modulation and power from
        /// acqMod, the mask from the acquisition mask_acq_offset after it in seqs[jj].
        /// </summary>
        void ReadListSegment(bool get_modulation, bool get_sem, bool get_pow, int i, int jj, int ij, Acquisition acqMod, int mask_acq_offset)
        {
            // The modulation part reads the first analysis step of acqMod. Integrity 0 means a
            // good burst.
            if (get_modulation)
            {

                int mIntegrity = acqMod.Integrity;
                AnalysisStep mStep = acqMod.AnalysisSteps[0];
                var mIntegrity1 = mStep.Integrity;
                ResultModulationAccuracy mRes = mStep.GetSpecificResult<ResultModulationAccuracy>();

                sequencesResult[jj].m_txModResults.Integrity[i] = (ResultBase.IntegrityIndicator)mIntegrity;
                // BurstGood is reset on the first average and can only change while it is still
                // true. Once one average fails, the segment stays bad for the rest of its
                // averages.
                if ((ij == 1) || sequencesResult[jj].m_txModResults.BurstGood[i])
                    sequencesResult[jj].m_txModResults.BurstGood[i] = (0 == mIntegrity) ? true : false;
                // Good integrity combined with an Error verdict is also treated as a failed burst
                // and reported as Incomplete.
                if (mIntegrity == 0)
                    if (mRes.Verdict == ResultBase.VerdictResult.Error)
                    {
                        sequencesResult[jj].m_txModResults.BurstGood[i] = false;
                        sequencesResult[jj].m_txModResults.Integrity[i] = ResultBase.IntegrityIndicator.Incomplete;
                    }
                // Only good bursts add to the averages. A failed average leaves the running values
                // as they were.
                if (sequencesResult[jj].m_txModResults.BurstGood[i] == true)
                {

                    // Non-OFDM EVM is the percent peak converted to dB: 10 % gives 20·log10(0.1) =
                    // -20 dB. The OFDM choice here reads the class-level
                    // m_txModResults.InitIsOfdm, while the clock error below reads the per-port
                    // one.
                    double dbChainEvmPeak = 20 * Math.Log10(mRes.EvmPeak11b1000Chips / 100.0);
                    calcMaxMin(m_txModResults.InitIsOfdm == true ? mRes.EvmRms : dbChainEvmPeak, ref sequencesResult[jj].m_txModResults.EvmChainMin[i], ref sequencesResult[jj].m_txModResults.EvmChainMax[i], ij);
                    sequencesResult[jj].m_txModResults.EvmChain[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.EvmChain[i], (m_txModResults.InitIsOfdm == true ? mRes.EvmRms : dbChainEvmPeak), ij);
                    calcMaxMin(m_txModResults.InitIsOfdm == true ? mRes.EvmRms : dbChainEvmPeak, ref sequencesResult[jj].m_txModResults.EvmStreamMin[i], ref sequencesResult[jj].m_txModResults.EvmStreamMax[i], ij);
                    sequencesResult[jj].m_txModResults.EvmStream[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.EvmStream[i], (m_txModResults.InitIsOfdm == true ? mRes.EvmRms : dbChainEvmPeak), ij);
                    // The ppm value divides the Hz error by the segment's centre frequency. For
                    // example, 2400 Hz at 2.4e9 gives 1 ppm. InitCenterFreq must therefore be set
                    // before this call, as both fetches do.
                    sequencesResult[jj].m_txModResults.FrequencyErrorHz[i] = addNextAverage(sequencesResult[jj].m_txModResults.FrequencyErrorHz[i], mRes.FrequencyError, ij);
                    sequencesResult[jj].m_txModResults.FrequencyErrorPpm[i] = addNextAverage(sequencesResult[jj].m_txModResults.FrequencyErrorPpm[i],
                        (mRes.FrequencyError * 1.0E6) / sequencesResult[jj].m_txModResults.InitCenterFreq, ij);

                    // OFDM signals report symbol clock error and other signals report chip clock
                    // error, both in ppm. The Hz value is ppm × 1e-6 × centre frequency, so 1 ppm
                    // at 2.4e9 gives 2400 Hz.
                    if (sequencesResult[jj].m_txModResults.InitIsOfdm == true)
                    {
                        sequencesResult[jj].m_txModResults.ClockErrorPpm[i] = addNextAverage(sequencesResult[jj].m_txModResults.ClockErrorPpm[i], mRes.SymbolClockError, ij);
                        sequencesResult[jj].m_txModResults.ClockErrorHz[i] = addNextAverage(sequencesResult[jj].m_txModResults.ClockErrorHz[i], mRes.SymbolClockError * 1.0E-6 * sequencesResult[jj].m_txModResults.InitCenterFreq, ij);
                    }
                    else
                    {
                        sequencesResult[jj].m_txModResults.ClockErrorPpm[i] = addNextAverage(sequencesResult[jj].m_txModResults.ClockErrorPpm[i], mRes.ChipClockError, ij);
                        sequencesResult[jj].m_txModResults.ClockErrorHz[i] = addNextAverage(sequencesResult[jj].m_txModResults.ClockErrorHz[i], mRes.ChipClockError * 1.0E-6 * sequencesResult[jj].m_txModResults.InitCenterFreq, ij);
                    }
                    sequencesResult[jj].m_txModResults.AmplitudeError[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.AmplitudeError[i], mRes.IqGainImbalance, ij);
                    sequencesResult[jj].m_txModResults.PhaseError[i] = addNextAverage(sequencesResult[jj].m_txModResults.PhaseError[i], mRes.IqQuadratureError, ij);
                    sequencesResult[jj].m_txModResults.IqLeakage[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.IqLeakage[i], mRes.IqOriginOffset, ij);
                    sequencesResult[jj].m_txModResults.DataRate[i] = addNextAverage(sequencesResult[jj].m_txModResults.DataRate[i], mRes.DataRate, ij);

                    if (m_wlanDemodHasPower == true)
                    {
                        // Use the burst power results for WLAN modulation accuracy demod
                        sequencesResult[jj].m_txModResults.BurstPowerAvg[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.BurstPowerAvg[i], mRes.BurstPowerAverage, ij);
                        sequencesResult[jj].m_txModResults.BurstPowerPeak[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.BurstPowerPeak[i], mRes.BurstPowerPeak, ij);
                    }
                    else
                    {
                        // Legacy (pre A.15.10) WLAN modulation accuracy demod doesn't have power results
                        sequencesResult[jj].m_txModResults.BurstPowerAvg[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.BurstPowerAvg[i], mStep.GetSpecificResult<ResultTxPower>().Power, ij);
                        // Without demod power results, peak power is the largest ResultTxPower
                        // seen across the averages rather than an average.
                        sequencesResult[jj].m_txModResults.BurstPowerPeak[i] = (sequencesResult[jj].m_txModResults.BurstPowerPeak[i] < mStep.GetSpecificResult<ResultTxPower>().Power) ? mStep.GetSpecificResult<ResultTxPower>().Power : sequencesResult[jj].m_txModResults.BurstPowerPeak[i];
                    }
                }
            }
            // The mask part sets its own Integrity, BurstGood and overallPass for the segment,
            // kept separately from the modulation ones.
            if (get_sem)
            {
                // The mask acquisition directly follows the
                // modulation acquisition (offset 1), or is acqMod
                // itself without one; Number is 1-based, hence the -1.
                Acquisition acqMask = seqs[jj].Acquisitions[acqMod.Number - 1 + mask_acq_offset];
                int mIntegrity = acqMask.Integrity;
                var mIntegrity1 = acqMask.AnalysisSteps[0].Integrity;
                AnalysisStep mStep = acqMask.AnalysisSteps[0];
                ResultSEM mRes = mStep.GetSpecificResult<ResultSEM>();

                sequencesResult[jj].m_smaskResults.Integrity[i] = (ResultBase.IntegrityIndicator)mIntegrity;
                // With good integrity, an Error verdict still marks the average Incomplete and the
                // burst bad. Otherwise BurstGood becomes true again, but only on the first average
                // or while it is still good.
                if (mIntegrity == 0)
                {
                    if (mRes.Verdict == ResultBase.VerdictResult.Error)
                    {
                        sequencesResult[jj].m_smaskResults.Integrity[i] = ResultBase.IntegrityIndicator.Incomplete;
                        if ((ij == 1) || sequencesResult[jj].m_smaskResults.BurstGood[i])
                            sequencesResult[jj].m_smaskResults.BurstGood[i] = false;
                    }
                    else if ((ij == 1) || sequencesResult[jj].m_smaskResults.BurstGood[i])
                        sequencesResult[jj].m_smaskResults.BurstGood[i] = (0 == mIntegrity) ? true : false;

                    // overallPass is written again on every average, so the last average decides
                    // it: 0 for Pass or Error, 1 for any other verdict.
                    if (mRes.Verdict == ResultBase.VerdictResult.Pass) sequencesResult[jj].m_smaskResults.overallPass[i] = 0;
                    else if (mRes.Verdict == ResultBase.VerdictResult.Error) sequencesResult[jj].m_smaskResults.overallPass[i] = 0; // if segment is Ignore or any acq in segment is Incomplete, we see Error
                    else sequencesResult[jj].m_smaskResults.overallPass[i] = 1;
                }
                else
                {
                    // Bad integrity marks the burst bad and gives overallPass 0.
                    if ((ij == 1) || sequencesResult[jj].m_smaskResults.BurstGood[i])
                        sequencesResult[jj].m_smaskResults.BurstGood[i] = false;
                    sequencesResult[jj].m_smaskResults.overallPass[i] = 0;
                }
                if (sequencesResult[jj].m_smaskResults.BurstGood[i] == true)
                {
                    // On the first good average, the number of margin ranges is taken from the
                    // class-level m_smaskResults.NumRanges.
                    if (ij == 1)
                        sequencesResult[jj].m_smaskResults.Margins[i].NumMeas = m_smaskResults.NumRanges;
                    sequencesResult[jj].m_smaskResults.Margins[i].AssignMaxPowersAndFreqs(ij, mRes.NegOffsetMinimumMarginLimitLine, mRes.PosOffsetMinimumMarginLimitLine, mRes.NegOffsetPeakOffsetFrequencyFromCentreFrequency, mRes.PosOffsetPeakOffsetFrequencyFromCentreFrequency);
                }

            }
            // Power-only reading runs only when neither modulation nor mask is requested, because
            // the modulation part already fills power.
            if (get_pow && !get_modulation  && !get_sem )
            {
                int mIntegrity = acqMod.Integrity;
                AnalysisStep mStep = acqMod.AnalysisSteps[0];
                var mIntegrity1 = acqMod.AnalysisSteps[0].Integrity;
                sequencesResult[jj].m_txModResults.Integrity[i] = (ResultBase.IntegrityIndicator)mIntegrity;
                // Here BurstGood is set only on the first average; later averages do not clear it.
                if (ij == 1)
                    sequencesResult[jj].m_txModResults.BurstGood[i] = (0 == mIntegrity) ? true : false;
                sequencesResult[jj].m_txModResults.BurstPowerAvg[i] = addNextLogAverage(sequencesResult[jj].m_txModResults.BurstPowerAvg[i], mStep.GetSpecificResult<ResultTxPower>().Power, ij);
                sequencesResult[jj].m_txModResults.BurstPowerPeak[i] = (sequencesResult[jj].m_txModResults.BurstPowerPeak[i] < mStep.GetSpecificResult<ResultTxPower>().Power) ? mStep.GetSpecificResult<ResultTxPower>().Power : sequencesResult[jj].m_txModResults.BurstPowerPeak[i];
            }
        }

        /// <summary>
        /// The BT list's fetch: each BT sense port's sequence that the list initiate loaded
        /// (seqs[jj] on the instrument of DUT port jj + 1) is fetched and its segments read into
        /// sequencesResult[jj] as WlanFetchList reads them. Acquisition i is segment i, averaged
        /// by the instrument; its one step measures what the initiate set for the port (power
        /// always, modulation 0x0800, mask 0x0200). A segment without a step (operation 0) is
        /// not read.
        /// </summary>
        void BtFetchList()
        {
            // One result slot is made for each sequence, including ports that have no
            // acquisitions.
            sequencesResult = new SeqsResult[seqs.Length];
            for (int jj = 0; jj < seqs.Length; jj++)
            {
                sequencesResult[jj] = new SeqsResult();
                sequencesResult[jj].SeqsResults(m_btSenseListSegmentCount);
                // a port no segment uses has no sequence
                if (seqs[jj].Acquisitions.Count == 0)
                    continue;
                string message = "";
                // Port jj is fetched through instrument jj + 1 of BT sense port 1, with the WLAN
                // list trigger timeout.
                m_lastFetchOk = m_btSensePorts[1].Inst(jj + 1).PlatformInst.GetListSequencerResultsForListMode(seqs[jj], ref message, m_wlanListModetriggertimeoutlen);
                if (message != "")
                {
                    m_wlanScpiErrors.PushError(message);
                }
                // A failed fetch stops reading this port, and its segments keep the freshly
                // created empty results.
                for (int i = 0; m_lastFetchOk && i < m_btSenseListSegmentCount; i++)
                {
                    Acquisition acq = seqs[jj].Acquisitions[i];
                    if (acq.AnalysisSteps.Count > 0)
                    {
                        int bitmap = acq.AnalysisSteps[0].MeasurementBitmap;
                        // FreqChan is parsed and scaled by 1e6 to give the centre frequency in Hz
                        // that the ppm calculations need.
                        sequencesResult[jj].m_txModResults.InitCenterFreq = double.Parse(acq.FreqChan) * 1e6;
                        // Mask offset 0 reads the mask result from this same acquisition, and ij 1
                        // treats it as the first and only average.
                        ReadListSegment((bitmap & 0x0800) != 0, (bitmap & 0x0200) != 0, true, i, jj, 1, acq, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Loads and runs a source list of stepCount CW steps whose durations come from
        /// stepLengthArray. It returns true once the operation status condition shows bit 12 as its
        /// highest set bit within m_wlantriggertimeoutlen seconds. Otherwise it aborts the list and
        /// returns false.
        /// </summary>
        bool WlanSenseListModeConfigureSourceList(InstIo inst, int stepCount, double[] stepLengthArray)
        {
            // configure list sequence
            Output.Log("INFO", "", "WlanSenseListModeConfigureSourceList, StepCount=" + stepCount, "");


            // stepLengthArray must have at least stepCount entries. Extra entries are ignored.
            if (stepLengthArray.Length < stepCount)
            {
                Output.Log("ERROR", "", "stepLengthArray.Length=" + stepLengthArray.Length, "");
                return false;
            }

            // Each setting is a comma-separated list with one entry per step, built starting from
            // step 0. For stepCount 3 with lengths a, b and c, the durations become "a, b, c".
            string step0_wavecatalog = "\"CW\"";
            string step0_transition_times = "1e-3";
            string step0_conf_freq  = "1e9";
            string step0_amplitude  = "-120";
            string step0_dur_type   = "TIME";
            string step0_dur_tco    = stepLengthArray[0].ToString();
            string step0_inp_trig   = "INT";
            string step0_out_trig   = "0";
            string step0_rad_band   = "NONE";
            int k;
            // Steps after the first use an immediate input trigger and output trigger 1, while
            // step 0 uses INT and 0.
            for (k = 1; k < stepCount; k++) 
            {
                step0_wavecatalog += " , \"CW\"";
                step0_transition_times += ", 1e-3";
                step0_conf_freq += ", 1e9";
                step0_amplitude += ", -120";
                step0_dur_type += ", TIME";
                step0_dur_tco += ", " + stepLengthArray[k].ToString();
                step0_inp_trig += ", IMM";
                step0_out_trig += ", 1";
                step0_rad_band += ", NONE";
            }

            // The running list is stopped and cleared first, so the settings below replace the
            // previous list rather than adding to it.
            inst.Write("SOUR:LIST 0");          // abort sequence, if it is running
            inst.Write("SOUR:LIST:SET:CLE");    // clear all current list sequence waveforms
            inst.Write("SOUR:LIST:NUMB:STEP " + stepCount);
            inst.Write("SOUR:LIST:SET:INP:TRIG " + step0_inp_trig);
            inst.Write("SOUR:LIST:SET:TRAN:TIME " + step0_transition_times);
            inst.Write("SOUR:LIST:SET:RAD:BAND " + step0_rad_band);
            inst.Write("SOUR:LIST:SET:CNFR " + step0_conf_freq);
            inst.Write("SOUR:LIST:SET:AMPL " + step0_amplitude);
            inst.Write("SOUR:LIST:SET:WAV  " + step0_wavecatalog);
            inst.Write("SOUR:LIST:SET:DUR:TYPE " + step0_dur_type);
            inst.Write("SOUR:LIST:SET:DUR:TCO " + step0_dur_tco);
            inst.Write("SOUR:LIST:SET:OUTP:TRIG " + step0_out_trig);

            // Each *OPC? query waits until the preceding write has completed before the next
            // command is sent.
            inst.Write("SOUR:LIST 1");          // start list sequence (must be waiting for trigger)
            inst.Query("*OPC?");

            inst.Write("SOUR:LIST:TRIG");       // force triggering of list sequence
            inst.Query("*OPC?");
            // wait for status bit 12 or timeout
            DateTime start_time = DateTime.Now;
            string statusStr = "";
            int eventReg = 0;
            DateTime time;
            TimeSpan span;
            do
            {
                // The status is polled every 50 ms until bit 12 reports or the timeout passes. The
                // timeout is checked only after a poll, so at least one poll is always made.
                System.Threading.Thread.Sleep(50);
                statusStr = inst.Query("STAT:OPER:COND?");
                // The shift keeps bit 12 and everything above it, so the test matches only when
                // bit 12 is the highest set bit. A reply outside the Int16 range throws.
                eventReg = Convert.ToInt16(statusStr) >> 12;
                if (eventReg == 1)
                    break;

                time = DateTime.Now;
                span = time.Subtract(start_time);

            } while (span.TotalSeconds <= m_wlantriggertimeoutlen);

            // On timeout the list is stopped so it does not keep running.
            if (eventReg != 1)
            {
                inst.Write("SOUR:LIST 0");
                inst.Query("*OPC?");
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Builds "status,value" pairs per segment. Ignored segments (operation 0 in the list's
        /// operations, the WLAN list's if none are given) give "#", a discarded first
        /// segment gives 0 with the 9.91E37 placeholder, Incomplete 1, Timeout 2, any other
        /// integrity -1.
        /// </summary>
        private string ActiveResultList(int count, bool[] meas_active, ResultBase.IntegrityIndicator[] integrity, double[] result, int[] operation = null)
        {
            string return_str = "";

            for (int i = 0; i < count; i++)
            {
                // Segments are separated by commas with no trailing comma. count must not exceed
                // the length of any of the arrays.
                if (i != 0)
                    return_str += ",";
                if ((operation ?? m_wlanSenseListSegmentOperation)[i] == 0)
                { // segment is IGNORE
                    return_str += "#,9.91E37";
                }
                else if ((i == 0) && (discardFirstSegment))
                {// first segment in IQUSer sequence, which discard is TRUE
                    return_str += "0,9.91E37";
                }
                else if (integrity[i] == ResultBase.IntegrityIndicator.Ok)
                { // segment is CAPTURE and there was no integrity error
                    return_str += string.Format("0,{0}", result[i]);
                }
                else
                { // CAPTURE segment with an integrity error 
                    switch (integrity[i])
                    {
                        case ResultBase.IntegrityIndicator.Incomplete:
                            return_str += "1,9.91E37";
                            break;

                        case ResultBase.IntegrityIndicator.Timeout:
                            return_str += "2,9.91E37";
                            break;

                        default:
                            return_str += "-1,9.91E37";
                            break;
                    }
                }
            }

            return return_str;
        }

        /// <summary>
        /// Accepts dut_port_mask when it is nonzero and all of its ports are in
        /// reference_port_mask. On failure it pushes a data-out-of-range error.
        /// </summary>
        bool IsMaskSubsetOrEqual(int reference_port_mask, int dut_port_mask, string scpi_str)
        {
            if (m_wlanCommandsCheck != 0)
            {
                if (dut_port_mask == 0)
                {
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " - invalid port mask: " + dut_port_mask.ToString());
                    return false;
                }
                // OR-ing in dut and XOR-ing away the reference leaves only the bits outside the
                // reference. For example, reference 0b0110 with dut 0b0010 gives 0 and is
                // accepted, while dut 0b1010 gives 0b1000 and is rejected.
                bool result = ((reference_port_mask | dut_port_mask) ^ reference_port_mask) == 0;
                if (!result)
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " - port mask " + dut_port_mask.ToString() + " not subset or equal to " + reference_port_mask.ToString());
                return result;
            }
            else
                return true;
        }

        /// <summary>
        /// Counts the set bits in a mask.
        /// </summary>
        int Num1sInMask(int port_mask)
        {
            int tmp = port_mask;
            int num1s = 0;

            while (tmp != 0)
            {
                // Each pass clears the lowest set bit. For example, 0b1011 takes three passes and
                // returns 3.
                tmp &= tmp - 1;
                num1s++;
            }
            return num1s;
        }
        /// <summary>
        /// Returns the 1-based position of the highest set bit: 0b0100 gives 3, and 0 or a negative
        /// mask gives 0.
        /// </summary>
        int highestPortInPortMask(int port_mask)
        {
            int i;
            for (i = 0; port_mask > 0 && i <= 128; i++, port_mask >>= 1)
                ;
            return i;
        }
        /// <summary>
        /// Accepts the command only when the checked mask is a subset of the active mask and one
        /// value is given per set bit of the checked mask.
        /// </summary>
        bool IsMaskAndValuesOk(int active_port_mask, int check_port_mask, int values_len, string scpi_str)
        {
            if (m_wlanCommandsCheck != 0)
            {
                if (!IsMaskSubsetOrEqual(active_port_mask, check_port_mask, scpi_str))
                    return false;
                int num_1s = Num1sInMask(check_port_mask);
                // The count must match exactly; too few values are rejected as well as too many.
                if (values_len != num_1s)
                {
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " : #paramters " + values_len.ToString() + " > #1's in port mask " + check_port_mask.ToString());
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Same subset rule as IsMaskSubsetOrEqual, but more than one set bit is also rejected.
        /// </summary>
        bool IsWlanSmaskTracePortMaskValid(int reference_port_mask, int dut_port_mask, string scpi_str)
        { // port mask for SMASk cmds is limited to a single port
            if (m_wlanCommandsCheck != 0)
            {
                if (dut_port_mask == 0)
                {
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " - invalid port mask: " + dut_port_mask.ToString());
                    return false;
                }
                int num_ones = Num1sInMask(dut_port_mask);
                if (num_ones > 1)
                {
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " - invalid port mask (too many ports): " + dut_port_mask.ToString());
                    return false;
                }
                bool result = ((reference_port_mask | dut_port_mask) ^ reference_port_mask) == 0;
                if (!result)
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " - port mask " + dut_port_mask.ToString() + " not subset or equal to " + reference_port_mask.ToString());
                return result;
            }
            else
                return true;
        }

        /// <summary>
        /// The checked mask must be a subset of the active mask, and the value count must equal
        /// m_sourceRUCountAllChains.
        /// </summary>
        bool IsMaskAndRUValuesOk_Source(int active_port_mask, int check_port_mask, int values_len, string scpi_str)
        {
            if (m_wlanCommandsCheck != 0)
            {
                if (!IsMaskSubsetOrEqual(active_port_mask, check_port_mask, scpi_str))
                    return false;
                if (values_len != m_sourceRUCountAllChains)
                {
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " : #paramters " + values_len.ToString() + " > #Total RUs count configured " + m_sourceRUCountAllChains);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same as the source check, but the value count must equal m_senseRUCountAllChains.
        /// </summary>
        bool IsMaskAndRUValuesOk_Sense(int active_port_mask, int check_port_mask, int values_len, string scpi_str)
        {
            if (m_wlanCommandsCheck != 0)
            {
                if (!IsMaskSubsetOrEqual(active_port_mask, check_port_mask, scpi_str))
                    return false;
                if (values_len != m_senseRUCountAllChains)
                {
                    m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_str + " : #paramters " + values_len.ToString() + " > #Total RUs count configured " + m_senseRUCountAllChains);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the absolute difference of the two frequencies to delta and returns true only
        /// when it is exactly 80e6. For example, 5.21e9 and 5.29e9 give delta 80e6.
        /// </summary>
        bool IsSmask80p80Combined(double freq1, double freq2, ref double delta)
        {
            delta = Math.Abs(freq1 - freq2);
            if (delta == 80e6)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Finds the 0-based positions of the two lowest set bits and returns true when there are
        /// at least two. For example, 0b1010 gives pos1 1, pos2 3 and true. A single set bit sets
        /// only pos1 and returns false, and 0 leaves both at -1.
        /// </summary>
        bool Num1sInPortBond(int portBond, ref int pos1, ref int pos2)
        {
            pos1 = -1;
            pos2 = -1;
            int tmpbond = portBond;
            int i = 0;
            while (tmpbond > 0)
            {
                if ((tmpbond & 0x1) == 1)
                {
                    if (pos1 == -1)
                        pos1 = i;
                    else
                    {
                        pos2 = i;
                        return true;
                    }
                }
                tmpbond = tmpbond >> 1;
                i++;
            }
            return false;

        }

        /// <summary>
        /// Turns automatic alignment off, then compares each module's current temperature and the
        /// time figure with those of its last full alignment. It returns true when any module
        /// exceeds the temperature or time limit.
        /// </summary>
        private bool WlanAlignmentRequired()
        {
            string[] temperature;
            string[] temperature_aligned;
            string[] time_aligned;

            // A PXA is queried on its first instrument only. Inside this branch the model is never
            // EXM, so the limits are 28800 and 3.
            if (m_model == InstrumentModel.PXA)
            {
                m_exmInsts.Inst(0).Write("CAL:AUTO:ALERT NONE");
                m_exmInsts.Inst(0).Write("CAL:AUTO OFF");
                int maxElapsedSecs = (m_model == InstrumentModel.EXM) ? 86400 : 28800;
                int maxTempDeltaDegC = (m_model == InstrumentModel.EXM) ? 5 : 3;
                m_exmInsts.Inst(0).Write("CAL:TEMP:CURR?");
                String strCurrTemp = (String)m_exmInsts.Inst(0).Read();
                m_exmInsts.Inst(0).Write("CAL:TEMP:LALL?");
                String strLastTemp = (String)m_exmInsts.Inst(0).Read();
                m_exmInsts.Inst(0).Write("CAL:TIME:LALL?");
                String strLastTime = (String)m_exmInsts.Inst(0).Read();
                double currTemp = Double.Parse(strCurrTemp);
                double alignTemp = Double.Parse(strLastTemp);
                double alignTime = Double.Parse(strLastTime);
                double tempDeltaDegC = Math.Abs(alignTemp - currTemp);
                if ((tempDeltaDegC > maxTempDeltaDegC) || (alignTime > maxElapsedSecs))
                    return true;
            }
            else
            {
                // Other models are queried on every configured module. EXM and VXT allow 86400 and
                // 5; the rest allow 28800 and 3.
                m_exmInsts.WriteConfigured("CAL:AUTO:ALERT NONE");
                m_exmInsts.WriteConfigured("CAL:AUTO OFF");
                int maxElapsedSecs = ((m_model == InstrumentModel.EXM) || (m_model == InstrumentModel.VXT)) ? 86400 : 28800;
                int maxTempDeltaDegC = ((m_model == InstrumentModel.EXM) || (m_model == InstrumentModel.VXT)) ? 5 : 3;
                temperature = m_exmInsts.QueryConfigured("CAL:TEMP:CURR?");
                temperature_aligned = m_exmInsts.QueryConfigured("CAL:TEMP:LALL?");
                time_aligned = m_exmInsts.QueryConfigured("CAL:TIME:LALL?");
                // The three reply arrays are indexed together by module. The first module past a
                // limit ends the check.
                for (int module_i = 0; module_i < temperature.Length; module_i++)
                {
                    double currTemp = Double.Parse(temperature[module_i]);
                    double alignTemp = Double.Parse(temperature_aligned[module_i]);
                    double alignTime = Double.Parse(time_aligned[module_i]);
                    double tempDeltaDegC = Math.Abs(alignTemp - currTemp);
                    if ((tempDeltaDegC > maxTempDeltaDegC) || (alignTime > maxElapsedSecs))
                    { // drift in any module reqires alignment
                        return true;
                    }
                }
            }

            // ran the length of the loop without detecting the need for alignment
            return false;

        }

        /// <summary>
        /// Accepts a string of at least two characters that starts and ends with the same quote,
        /// either double or single. For example, "\"CW\"" passes, while "\"CW" and a lone quote
        /// fail, and two quotes with nothing between them pass.
        /// </summary>
        bool IsValidScpiStringParm(string parm)
        { // make sure string begins and ends with matching quote and has width > 1
            if (parm.Length <= 1)
                return false;
            char first = parm[0];
            char last = parm[parm.Length - 1];
            if (first == '"' || first == '\'')
            {
                if (last == first)
                    return true;
            }

            return false;
        }

        bool IsWlanActivated()
        { // assume port1 is representative of whether WLAN has been activate on the route

            const int m_hardware_port = 1;
            // Port 1 counts as activated when it has active sense or source instruments.
            return (m_wlanSensePorts[m_hardware_port].ActiveInsts.Count > 0) || (m_wlanSourcePorts[m_hardware_port].ActiveInsts.Count > 0);
        }

        /// <summary>
        /// Turns the module part of a route path into a 0-based index, or -1. "inst" names and bare
        /// digits 0 to 3 are taken as indexes, while "TRX" names and a bare 4 are 1-based. So
        /// "inst2" gives 2, "TRX3" gives 2, "3" gives 3 and "4" gives 3.
        /// </summary>
        int WlanRouteModuleStringToIndex(string module_str)
        {
            int module_index = -1; // error
            int module_str_len = module_str.Length;
            int index_position = module_str_len - 1;
            if (Regex.Match(module_str, "^(inst)?[0-3]$", RegexOptions.IgnoreCase).Success)
            { // case is instX or X, where X is [0..3]
                // Both patterns end in one digit, so the last character is the number.
                module_index = Convert.ToInt32(module_str.Substring(index_position));
            }
            else if (Regex.Match(module_str, "^(TRX)?[1-4]$", RegexOptions.IgnoreCase).Success)
            { // case is TRXX or X, where X is [1..4]
                // must conver from module (1..4) to internal module index (0..3)
                module_index = Convert.ToInt32(module_str.Substring(index_position)) - 1;
            }
            Trace.WriteLine("WlanRouteModuleStringToIndex(" + module_str + ") = " + module_index.ToString());
            return module_index;
        }

        /// <summary>
        /// Accepts "RFIO" followed by one digit from 1 to 4, or the bare digit, in any letter case.
        /// For example, "rfio2" gives 2; anything else gives -1.
        /// </summary>
        int WlanRouteRfioStringToNumber(string rfio_str)
        {
            int rfio_num = -1; // error
            if (Regex.Match(rfio_str, "^(RFIO)?[1-4]$", RegexOptions.IgnoreCase).Success)
            { // case is RFIOX or X, where X is ("1".."4")
                rfio_num = Convert.ToInt32(rfio_str.Substring(rfio_str.Length - 1));
            }
            Trace.WriteLine("WlanRouteRfioStringToNumber(" + rfio_str + ") = " + rfio_num.ToString());
            return rfio_num;
        }

        /// <summary>
        /// Splits a quoted "module|rfio" path such as "\"inst1|RFIO3\"" into module 1 and RFIO 3.
        /// Success needs module 0 to 3, RFIO 1 to 4 and the module present in m_exmInsts. On
        /// failure, an invalid-string or out-of-range error is pushed and false is returned.
        /// </summary>
        bool WlanModuleRoutePathToModuleIndexAndRfio(string qpath, string scpi_command, out int module_index, out int rfio_num)
        {   // *** assumes supported EXM<->VSG config *** adjust for PXG or EXG equipment
            bool result;
            // qpath :: ("instX|rfioY") or ("TRXX|rfioY"), where X["1".."4"] and Y["1".."4"]
            if (!IsValidScpiStringParm(qpath))
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(scpi_command + " - invalid path: " + qpath);
                module_index = -1;
                rfio_num = -1;
                return false;
            }
            // Quotes are stripped and "module|rfio" is split, so a path without "|" gives an
            // invalid RFIO.
            string path = qpath.Substring(1, qpath.Length - 2);
            string[] module_and_rfio = path.Split('|');
            module_index = WlanRouteModuleStringToIndex(module_and_rfio[0]);
            rfio_num = module_and_rfio.Length > 1 ? WlanRouteRfioStringToNumber(module_and_rfio[1]) : -1;
            // Without "|", rfio_num stays -1, so the path fails this test.
            result = (0 <= module_index) && (module_index <= 3) && (1 <= rfio_num) && (rfio_num <= 4) && m_exmInsts.IsPresent(module_index);
            if (!result)
                m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_command + " - invalid module or RFIO: " + path);
            return result;
        }

        /// <summary>
        /// Turns a 1-based flat index into a module and an RFIO, four RFIOs per module, allowing
        /// modules 0 to 15 that are present in m_exmInsts.
        /// </summary>
        bool WlanModuleRouteIndexToModuleIndexAndRfio(string qpath, string scpi_command, out int module_index, out int rfio_num)
        { // this method should only be applied to EXM<->VSG applications
            bool result;
            int path = 0;
            try
            {
                // If the text does not parse, path stays 0. That gives module 0 and RFIO 0, so
                // both an invalid-string error and an out-of-range error are pushed.
                path = int.Parse(qpath);
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(scpi_command + " - invalid index: " + path.ToString());
            }
            // Integer division groups the indexes in fours. For example, index 6 gives module 1
            // and RFIO 2, and index 16 gives module 3 and RFIO 4.
            module_index = (path - 1) / 4;
            rfio_num = path - (module_index * 4);
            result = (0 <= module_index) && (module_index <= 15) && (1 <= rfio_num) && (rfio_num <= 4) && m_exmInsts.IsPresent(module_index);
            if (!result)
                m_wlanScpiErrors.PushErrorDataOutOfRange(scpi_command + " - invalid index: " + path.ToString());
            return result;
        }
    }
}

/*
 * Pulls WLAN transmitter results from a list-sequencer run on each sense instrument and stores
 * them in the shared per-module result tables (m_txModResults, m_obwResults, m_smaskResults,
 * m_OFDMA_txModResults, m_txEvmSymbolResults). Each method fills the shared seq object through
 * GetListSequencerResults and records the outcome in m_lastFetchOk. Any fetch error text goes onto
 * m_wlanScpiErrors. The methods then read analysis results from seq's acquisitions and send extra
 * SCPI queries through the InstIo for traces and OFDMA user data. WlanFetchSeqan takes one shot
 * per active instrument of a DUT port and sets min and max equal to each value. The two
 * SingleModule methods read avgCount acquisitions of one instrument and feed each pass into
 * running averages and min/max trackers keyed by the pass number.
 */
using System;
using Agilent.Interceptor.Framework;
using Platform.Ext;
using static Platform.Ext.ResultBase;
using System.Timers;
using System.Runtime.Serialization.Json;
using System.Net.Sockets;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Walks the active instruments of m_wlanSensePorts[dut_index] in order. i is the position
        /// in that list and selects the entry in each get_* array, so those arrays must be at least
        /// as long as ActiveInsts. Only instruments whose module has a sense average count of 1,
        /// with m_wlanevmaveragenum also 1, are fetched. The others leave seq and the result tables
        /// untouched, but i still advances for them.
        /// </summary>
        private void WlanFetchSeqan(int dut_index, string[] std, bool[] get_modulation, bool[] get_sem, bool[] get_obw, bool[] get_pow, bool[] get_OFDMA)
        {
            int i_module;
            int i = 0;
            int j;
            string fetch_error = "";
            string query_result;

            foreach (InstIo io in m_wlanSensePorts[dut_index].ActiveInsts)
            {
                ExtInstrument inst = io.PlatformInst;
                i_module = io.ModuleIndex;
                // This path reads only acquisition 0 and stores a single sample per module, so
                // both average counts must be 1 for it to run.
                if (m_senseAverageCount[i_module] == 1 && m_wlanevmaveragenum == 1)
                {
                    // fetch_error is passed by ref and checked for text afterwards. It is cleared
                    // before each call so an earlier instrument's message is not pushed a second
                    // time.
                    fetch_error = "";
                    // Fills the shared seq field with this instrument's results. Each loop pass
                    // overwrites m_lastFetchOk, so after the loop it holds only the last fetched
                    // instrument's outcome.
                    m_lastFetchOk = inst.GetListSequencerResults(seq, ref fetch_error, 5, false);
                    if (fetch_error != "")
                    {
                        m_wlanScpiErrors.PushError(fetch_error);
                    }
                    if (m_lastFetchOk)
                    {
                        // Only the first acquisition and its first analysis step are read. armStep
                        // and asis both name that same step.
                        Acquisition acq = seq.Acquisitions[0];
                        IntegrityIndicator acqInt = (IntegrityIndicator)acq.Integrity;
                        IntegrityIndicator analysisInt = (IntegrityIndicator)acq.AnalysisSteps[0].Integrity;

                        AnalysisStep armStep = acq.AnalysisSteps[0];
                        AnalysisStep asis = acq.AnalysisSteps[0];

                        if (get_modulation[i])
                        {
                            ResultModulationAccuracy modAccu = armStep.GetSpecificResult<ResultModulationAccuracy>();
                            // BurstGood is true only when the modulation result reports Ok
                            // integrity. Any other indicator marks the burst bad.
                            m_txModResults.BurstGood[i_module] = (ResultBase.IntegrityIndicator.Ok == modAccu.IntegrityValue);
                            // Divides by 100 and converts to dB: 10 gives 20 * log10(0.1) = -20
                            // dB, and 1 gives -40 dB. A value of 0 yields negative infinity. OFDM
                            // setups store EvmRms as is, and only non-OFDM setups use this dB
                            // value.
                            double evmpkdb = 20 * Math.Log10(modAccu.EvmPeak11b1000Chips / 100.0);
                            m_txModResults.EvmChain[i_module] = (m_txModResults.InitIsOfdm) ? modAccu.EvmRms : evmpkdb;
                            // A single-shot fetch, so min and max equal the one reading.
                            // WlanFetchSeqanSingleModule fills these through calcMaxMin instead.
                            m_txModResults.EvmChainMin[i_module] = m_txModResults.EvmChain[i_module];
                            m_txModResults.EvmChainMax[i_module] = m_txModResults.EvmChain[i_module];
                            m_txModResults.EvmStream[i_module] = (m_txModResults.InitIsOfdm) ? modAccu.EvmRms : evmpkdb;
                            m_txModResults.EvmStreamMin[i_module] = m_txModResults.EvmStream[i_module];
                            m_txModResults.EvmStreamMax[i_module] = m_txModResults.EvmStream[i_module];
                            m_txModResults.FrequencyErrorHz[i_module] = modAccu.FrequencyError;
                            // Example: a 12 kHz error at a 2.4 GHz InitCenterFreq gives 1e6 *
                            // 12000 / 2.4e9 = 5 ppm.
                            m_txModResults.FrequencyErrorPpm[i_module] = 1e6 * modAccu.FrequencyError / m_txModResults.InitCenterFreq;
                            // Clock error arrives in ppm: the symbol clock for OFDM, the chip
                            // clock otherwise. Hz is derived back from it at InitCenterFreq, e.g.
                            // 2 ppm at 5 GHz is 2e-6 * 5e9 = 10 kHz.
                            if (m_txModResults.InitIsOfdm)
                            {
                                m_txModResults.ClockErrorPpm[i_module] = modAccu.SymbolClockError;
                                m_txModResults.ClockErrorHz[i_module] = modAccu.SymbolClockError * 1e-6 * m_txModResults.InitCenterFreq;
                            }
                            else
                            {
                                m_txModResults.ClockErrorPpm[i_module] = modAccu.ChipClockError;
                                m_txModResults.ClockErrorHz[i_module] = modAccu.ChipClockError * 1e-6 * m_txModResults.InitCenterFreq;
                            }
                            m_txModResults.AmplitudeError[i_module] = modAccu.IqGainImbalance;
                            m_txModResults.PhaseError[i_module] = modAccu.IqQuadratureError;
                            m_txModResults.IqLeakage[i_module] = modAccu.IqOriginOffset;
                            // When the demodulator reports power, average and peak come from the
                            // modulation result. Otherwise both come from the TxPower result of
                            // the same step, so the stored peak equals the average.
                            if (m_wlanDemodHasPower)
                            {
                                m_txModResults.DataRate[i_module] = modAccu.DataRate;
                                m_txModResults.BurstPowerAvg[i_module] = modAccu.BurstPowerAverage;
                                m_txModResults.BurstPowerAvgMin[i_module] = m_txModResults.BurstPowerAvg[i_module];
                                m_txModResults.BurstPowerAvgMax[i_module] = m_txModResults.BurstPowerAvg[i_module];
                                m_txModResults.BurstPowerPeak[i_module] = modAccu.BurstPowerPeak;
                                m_txModResults.BurstPowerPeakMin[i_module] = m_txModResults.BurstPowerPeak[i_module];
                                m_txModResults.BurstPowerPeakMax[i_module] = m_txModResults.BurstPowerPeak[i_module];
                            }
                            else
                            {
                                m_txModResults.DataRate[i_module] = modAccu.DataRate;
                                m_txModResults.BurstPowerAvg[i_module] = asis.GetSpecificResult<ResultTxPower>().Power;
                                m_txModResults.BurstPowerAvgMin[i_module] = m_txModResults.BurstPowerAvg[i_module];
                                m_txModResults.BurstPowerAvgMax[i_module] = m_txModResults.BurstPowerAvg[i_module];
                                m_txModResults.BurstPowerPeak[i_module] = m_txModResults.BurstPowerAvg[i_module];
                                m_txModResults.BurstPowerPeakMin[i_module] = m_txModResults.BurstPowerPeak[i_module];
                                m_txModResults.BurstPowerPeakMax[i_module] = m_txModResults.BurstPowerPeak[i_module];
                            }

                            // Either change flag triggers a fresh query of the per-symbol EVM
                            // trace, which is then cut to the window of EvmMeasInt values starting
                            // at EvmMeasOffset.
                            if ((io.SenseSettings.EvmMeasOffsetChangeFlag) || (io.SenseSettings.EvmMeasIntChangeFlag))
                            {
                                //Fetch the evmm list again because the meas list have changed
                                string fetch_stmt;
                                fetch_stmt = ":FETC:LSEQ:ACQ:AST:MEASurement? RHO, \"EvmSymbolTrace\"";
                                m_wlanSavedEvmmFetches.evmm2 = io.Query(fetch_stmt);
                                string[] stringpair = m_wlanSavedEvmmFetches.evmm2.Split(',');
                                // The required count is 1000, or EvmMeasInt + EvmMeasOffset when
                                // that is larger, so the window below stays inside the padded
                                // list. Example: Int 200 and Offset 900 need 1100, while Int 100
                                // and Offset 50 need 1000.
                                int evmrequiredlength = (((io.SenseSettings.EvmMeasInt + io.SenseSettings.EvmMeasOffset) <= 1000) ? 1000 : io.SenseSettings.EvmMeasInt + io.SenseSettings.EvmMeasOffset);
                                // Short replies get one ", -999" per missing entry, so after the
                                // next split each pad reads " -999". Example: a 1000-value reply
                                // with a need of 1100 gets 100 pads, and the window then reads
                                // indices 900 to 1099.
                                if (stringpair.Length < evmrequiredlength)
                                {
                                    string temp_evm_pad = "";
                                    int temp_evm_index;
                                    for (temp_evm_index = 0; temp_evm_index < (evmrequiredlength - stringpair.Length); temp_evm_index++)
                                    {
                                        temp_evm_pad += ", " + "-999";
                                    }
                                    m_wlanSavedEvmmFetches.evmm2 += temp_evm_pad;
                                }
                                string[] etemp = m_wlanSavedEvmmFetches.evmm2.Split(',');
                                string[] stringpair2 = new string[io.SenseSettings.EvmMeasInt];
                                for (int k = 0; k < io.SenseSettings.EvmMeasInt; k++)
                                {
                                    // Copies EvmMeasInt values starting at EvmMeasOffset.
                                    // stringpair2[0] is read next, so EvmMeasInt must be at least
                                    // 1.
                                    stringpair2[k] = etemp[k + io.SenseSettings.EvmMeasOffset];
                                }
                                // An empty first entry leaves both EVM symbol tables unchanged for
                                // this module.
                                if (stringpair2[0] != "")
                                {
                                    double[] doublepair = StringArrayToDoubleArray(stringpair2);
                                    for (int k = 0; k < doublepair.Length; k++)
                                    {
                                        // EvmSymbol[i_module] must hold at least EvmMeasInt
                                        // entries, since each converted value is copied in by
                                        // index.
                                        m_txModResults.EvmSymbol[i_module][k] = doublepair[k];
                                    }
                                    // averageNumber[i_module] is passed before its post-increment.
                                    // The module's running count therefore rises by one per fetch
                                    // and is never reset in this method.
                                    m_txEvmSymbolResults.EvmSymbol[i_module] = addNextLogAverageArray(m_txEvmSymbolResults.EvmSymbol[i_module], doublepair, m_txEvmSymbolResults.averageNumber[i_module]++);
                                }
                            }
                        }
                        // OBW and SEM read the same analysis step as modulation, so every enabled
                        // measurement in this path comes from acquisition 0.
                        if (get_obw[i])
                        {
                            ResultOccupiedBandwith obwResult = armStep.GetSpecificResult<ResultOccupiedBandwith>();
                            m_obwResults.BurstGood[i_module] = (ResultBase.IntegrityIndicator.Ok == obwResult.IntegrityValue);
                            m_obwResults.Obw[i_module] = obwResult.OccupiedBandwidth;
                        }
                        if (get_sem[i])
                        {
                            ResultSEM semResult = armStep.GetSpecificResult<ResultSEM>();
                            m_smaskResults.BurstGood[i_module] = (ResultBase.IntegrityIndicator.Ok == semResult.IntegrityValue);

                            // Margins and the trace are refreshed only for an Ok SEM result. A bad
                            // result leaves whatever the tables held before.
                            if (m_smaskResults.BurstGood[i_module])
                            {
                                // NumMeas is set to NumRanges first. The peak offset frequencies
                                // and minimum-margin limit-line powers for negative and positive
                                // offsets are stored after it.
                                m_smaskResults.Margins[i_module].NumMeas = m_smaskResults.NumRanges;

                                m_smaskResults.Margins[i_module].AssignFreqs(semResult.NegOffsetPeakOffsetFrequencyFromCentreFrequency, semResult.PosOffsetPeakOffsetFrequencyFromCentreFrequency);
                                m_smaskResults.Margins[i_module].AssignPowers(semResult.NegOffsetMinimumMarginLimitLine, semResult.PosOffsetMinimumMarginLimitLine);


                                // The SEM trace is one comma-separated list from acquisition 1,
                                // analysis step 1, and is converted whole into the trace table.
                                query_result = io.Query(":FETC:LSEQ:ACQ1:AST1:MEAS? SEMask, 'Wlan_Sem_Trace'");
                                string[] stringpair = query_result.Split(',');
                                double[] doublepair = StringArrayToDoubleArray(stringpair);
                                m_smaskResults.Traces[i_module].AssignResults(doublepair);

                            }
                        }
                        if (get_OFDMA[i])
                        {
                            // UserInfo returns all user records as one flat comma-separated list,
                            // which the loop below cuts into records of USER_INFO_ELEMENT_COUNT
                            // values.
                            query_result = io.Query(":FETC:LSEQ:ACQ1:AST1:MEAS? RHO, 'UserInfo'");
                            string[] stringpair = query_result.Split(',');
                            double[] doublepair = StringArrayToDoubleArray(stringpair);
                            int count = 0;
                            // Each user record is USER_INFO_ELEMENT_COUNT values long. Data user j
                            // reads record j+count, count being the pilots skipped so far, so the
                            // loop ends when j+count reaches the last record. A pilot position of 0
                            // ends pilot matching, because the != 0 test makes it match nothing.
                            for (j = 0; (j + count) < (doublepair.Length / USER_INFO_ELEMENT_COUNT); j++)
                            {
                                // Example with five records and pilot positions starting 2, 0:
                                // users 0 and 1 read records 0 and 1. At j = 2 the pilot matches,
                                // count becomes 1, and user 2 reads record 3. User 3 reads record
                                // 4. At j = 4, 4 + 1 is not below 5, so four users are written.
                                if ((m_ofdma_pilot_positions[count]!=0)&&
                                    (m_ofdma_pilot_positions[count] == (j + count)))
                                {
                                    count++;
                                }
                                // Fields are picked by offset inside the record: 11 to EvmChain,
                                // 10 to BurstPowerAvg, 5 to DCM, 6 to FEC, 13 to DataRate, 15 to
                                // AmplitudeError, m_wlamMaxMimoChannels to PhaseError and 18 to
                                // BurstPowerPeak. Each min and max is set equal to the single
                                // value.
                                m_OFDMA_txModResults[j].EvmChain[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + 11];
                                m_OFDMA_txModResults[j].EvmChainMin[i_module] = m_OFDMA_txModResults[j].EvmChain[i_module];
                                m_OFDMA_txModResults[j].EvmChainMax[i_module] = m_OFDMA_txModResults[j].EvmChain[i_module];
                                m_OFDMA_txModResults[j].BurstPowerAvg[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + 10];
                                m_OFDMA_txModResults[j].BurstPowerAvgMin[i_module] = m_OFDMA_txModResults[j].BurstPowerAvg[i_module];
                                m_OFDMA_txModResults[j].BurstPowerAvgMax[i_module] = m_OFDMA_txModResults[j].BurstPowerAvg[i_module];
                                m_OFDMA_txModResults[j].DCM[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + 5];
                                m_OFDMA_txModResults[j].FEC[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + 6];
                                m_OFDMA_txModResults[j].DataRate[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + 13];
                                m_OFDMA_txModResults[j].AmplitudeError[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + 15];
                                m_OFDMA_txModResults[j].AmplitudeErrorMin[i_module] = m_OFDMA_txModResults[j].AmplitudeError[i_module];
                                m_OFDMA_txModResults[j].AmplitudeErrorMax[i_module] = m_OFDMA_txModResults[j].AmplitudeError[i_module];
                                m_OFDMA_txModResults[j].PhaseError[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + m_wlamMaxMimoChannels];
                                m_OFDMA_txModResults[j].PhaseErrorMin[i_module] = m_OFDMA_txModResults[j].PhaseError[i_module];
                                m_OFDMA_txModResults[j].PhaseErrorMax[i_module] = m_OFDMA_txModResults[j].PhaseError[i_module];
                                m_OFDMA_txModResults[j].BurstPowerPeak[i_module] = doublepair[USER_INFO_ELEMENT_COUNT * (j + count) + 18];
                                m_OFDMA_txModResults[j].BurstPowerPeakMin[i_module] = m_OFDMA_txModResults[j].BurstPowerPeak[i_module];
                                m_OFDMA_txModResults[j].BurstPowerPeakMax[i_module] = m_OFDMA_txModResults[j].BurstPowerPeak[i_module];
                            }
                        }
                    }
                    // Runs for every instrument that passed the average-count test, once its
                    // results have been read, whether or not the fetch succeeded.
                    inst.SetSourceListSequencer(false);
                }

                // Advances for every instrument, fetched or not, so i stays aligned with the get_*
                // arrays.
                i++;
            }
        }

        /// <summary>
        /// Power-only averaging for one instrument. It reads avgCount acquisitions, one per pass at
        /// index i_avg - 1, so seq must hold at least avgCount of them. Each TxPower reading feeds
        /// both the average and the peak power trackers of this module.
        /// </summary>
        private void WlanFetchSeqanSingleModuleForTPC(InstIo inst, int avgCount)
        {
            int i_module;
            string fetch_error = "";
            ExtInstrument platInst = inst.PlatformInst;
            i_module = inst.ModuleIndex;

            string std_upper = "";

            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                std_upper = m_wlanSenseStd[i_module];
            }

            fetch_error = "";
            m_lastFetchOk = platInst.GetListSequencerResults(seq, ref fetch_error, 5, false);
            if (fetch_error != "")
            {
                m_wlanScpiErrors.PushError(fetch_error);
            }


            // Nothing below runs when the fetch fails, so the result tables keep their previous
            // values.
            if (m_lastFetchOk)
            {
                int dut_channels = 1;
                int base_offset = 0;

                // i_avg starts at 1 and is handed to calcMaxMin and addNextLogAverage as the
                // 1-based sample number.
                for (int i_avg = 1; i_avg <= avgCount; i_avg++)
                {
                    Acquisition acq = seq.Acquisitions[dut_channels * (i_avg - 1) + base_offset];
                    IntegrityIndicator acqInt = (IntegrityIndicator)acq.Integrity;
                    IntegrityIndicator analysisInt = (IntegrityIndicator)acq.AnalysisSteps[0].Integrity;

                    AnalysisStep armStep = acq.AnalysisSteps[0];


                    ResultTxPower resultRSSI = acq.AnalysisSteps[0].GetSpecificResult<ResultTxPower>();

                    // BurstGood is sticky. Pass 1 always sets it, and later passes update it only
                    // while it is still true, so one bad pass keeps it false for the rest of the
                    // loop.
                    if ((i_avg == 1) || m_txModResults.BurstGood[i_module])
                    {
                        // A TxPower result counts as good when its integrity is Ok or equals
                        // indicator value 2. Any other value clears the flag.
                        m_txModResults.BurstGood[i_module] = ((ResultBase.IntegrityIndicator.Ok != resultRSSI.IntegrityValue) ? ((ResultBase.IntegrityIndicator)2 == resultRSSI.IntegrityValue) : true);
                    }
                    // A nonzero IntegritySummary for the whole sequence overrides the per-result
                    // test and marks the burst bad, even on pass 1. The sticky rule then keeps it
                    // false.
                    if (seq.IntegritySummary != 0)
                    {
                        m_txModResults.BurstGood[i_module] = false;
                    }

                    //***************************** Parse out and process data ***********
                    calcMaxMin(armStep.GetSpecificResult<ResultTxPower>().Power, ref m_txModResults.BurstPowerAvgMin[i_module], ref m_txModResults.BurstPowerAvgMax[i_module], i_avg);
                    m_txModResults.BurstPowerAvg[i_module] = addNextLogAverage(m_txModResults.BurstPowerAvg[i_module], armStep.GetSpecificResult<ResultTxPower>().Power, i_avg);

                    // The peak trackers get the same TxPower value as the average ones, so peak
                    // and average follow identical readings here.
                    calcMaxMin(armStep.GetSpecificResult<ResultTxPower>().Power, ref m_txModResults.BurstPowerPeakMin[i_module], ref m_txModResults.BurstPowerPeakMax[i_module], i_avg);
                    m_txModResults.BurstPowerPeak[i_module] = addNextLogAverage(m_txModResults.BurstPowerPeak[i_module], armStep.GetSpecificResult<ResultTxPower>().Power, i_avg);

                }
            }
        }
        /// <summary>
        /// Averaged fetch for one instrument over avgCount passes. Each pass reads its demodulation
        /// acquisition and, when get_sem is set, the SEM acquisition right after it. Modulation,
        /// OBW and SEM results fold into running averages and min/max trackers with i_avg as the
        /// 1-based pass number. Each BurstGood flag is sticky across passes.
        /// </summary>
        private void WlanFetchSeqanSingleModule(InstIo inst, int avgCount, bool get_modulation, bool get_sem, bool get_obw, bool get_pow, bool get_OFDMA)
        {
            int i_module;
            string fetch_error = "";
            ExtInstrument platInst = inst.PlatformInst;
            i_module = inst.ModuleIndex;

            string query_result;
   
            string std_upper = "";

            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                std_upper = m_wlanSenseStd[i_module];
            }
  
            fetch_error = "";
            // Logs entry to the fetch and then its outcome at INFO level, around the same
            // fetch-and-report pattern used by the other two methods.
            Output.Log("INFO", "", "WlanFetchSeqanSingleModule", "");
            m_lastFetchOk = platInst.GetListSequencerResults(seq, ref fetch_error, 10, false);
            Output.Log("INFO", "WlanFetchSeqanSingleModule", "m_lastFetchOk = " + m_lastFetchOk, "");
            if (fetch_error != "")
            {
                m_wlanScpiErrors.PushError(fetch_error);
            }


            if (m_lastFetchOk)
            {
                int dut_channels = 1;
                int base_offset = 0;
                // With SEM, each pass owns a block of m_wlanFtmSemAcquisitionNumberSiso + 1
                // acquisitions, with demodulation first and SEM at offset 1. Example: with that
                // setting at 1 the block is 2 wide, so pass 1 uses indices 0 and 1 and pass 3 uses
                // 4 and 5. Without SEM, passes are one acquisition apart.
                if (get_sem)
                {
                    dut_channels = m_wlanFtmSemAcquisitionNumberSiso+1;
                    base_offset = 1;
                }

                for(int i_avg=1;i_avg<=avgCount;i_avg++)
                {
                    // base_offset is not added here, so this is the first acquisition of the
                    // pass's block. seq needs at least dut_channels * (avgCount - 1) + base_offset
                    // + 1 acquisitions.
                    Acquisition acq = seq.Acquisitions[dut_channels * (i_avg - 1)];
                    IntegrityIndicator acqInt = (IntegrityIndicator)acq.Integrity;
                    IntegrityIndicator analysisInt = (IntegrityIndicator)acq.AnalysisSteps[0].Integrity;

                    AnalysisStep armStep = acq.AnalysisSteps[0];
                    
                    if (get_modulation)
                    {
                        ResultModulationAccuracy modAccu = armStep.GetSpecificResult<ResultModulationAccuracy>();
                        // Same sticky rule as the TPC path. A new Ok test is taken only on the
                        // first pass or while the flag is still true.
                        if ((i_avg == 1) || m_txModResults.BurstGood[i_module])
                        {
                            m_txModResults.BurstGood[i_module] = (ResultBase.IntegrityIndicator.Ok == modAccu.IntegrityValue);
                        }

                        // With a nonzero discard flag, a pass whose EvmRms is -990 or below
                        // updates nothing in this block, OFDMA included, while i_avg still
                        // advances. Later accepted passes hand the helpers the pass number i_avg,
                        // not a count of accepted passes. BurstGood has already been updated above
                        // either way.
                        if ((m_wlandiscardwrongmeasurement == 0) || (modAccu.EvmRms > -990))
                        {
                            //evm
                            double evmpkdb = 20 * Math.Log10(modAccu.EvmPeak11b1000Chips / 100.0);
                            // The same EVM value goes into both the chain and the stream
                            // accumulators: EvmRms for OFDM, the dB peak value otherwise. For
                            // example, a peak of 10 becomes -20 dB.
                            calcMaxMin((m_txModResults.InitIsOfdm) ? modAccu.EvmRms : evmpkdb, ref m_txModResults.EvmChainMin[i_module], ref m_txModResults.EvmChainMax[i_module], i_avg);
                            m_txModResults.EvmChain[i_module] = addNextLogAverage(m_txModResults.EvmChain[i_module], (m_txModResults.InitIsOfdm) ? modAccu.EvmRms : evmpkdb, i_avg);

                            calcMaxMin((m_txModResults.InitIsOfdm) ? modAccu.EvmRms : evmpkdb, ref m_txModResults.EvmStreamMin[i_module], ref m_txModResults.EvmStreamMax[i_module], i_avg);
                            m_txModResults.EvmStream[i_module] = addNextLogAverage(m_txModResults.EvmStream[i_module], (m_txModResults.InitIsOfdm) ? modAccu.EvmRms : evmpkdb, i_avg);

                            //freq error
                            m_txModResults.FrequencyErrorHz[i_module] = addNextAverage(m_txModResults.FrequencyErrorHz[i_module], modAccu.FrequencyError, i_avg);
                            // The ppm value is averaged separately from Hz, converted at this
                            // module's own sense frequency.
                            m_txModResults.FrequencyErrorPpm[i_module] = addNextAverage(m_txModResults.FrequencyErrorPpm[i_module], 1e6 * modAccu.FrequencyError / inst.SenseSettings.Frequency, i_avg);

                            //symbol clock error
                            if (m_txModResults.InitIsOfdm)
                            {
                                // Clock error in ppm comes straight from the instrument, and Hz is
                                // derived at this module's sense frequency. Example: 3 ppm at
                                // 2.437 GHz gives 3e-6 * 2.437e9 = 7311 Hz. ppm and Hz are
                                // averaged independently.
                                m_txModResults.ClockErrorPpm[i_module] = addNextAverage(m_txModResults.ClockErrorPpm[i_module], modAccu.SymbolClockError, i_avg);
                                m_txModResults.ClockErrorHz[i_module] = addNextAverage(m_txModResults.ClockErrorHz[i_module], modAccu.SymbolClockError * 1e-6 * inst.SenseSettings.Frequency, i_avg);
                            }
                            else
                            {
                                m_txModResults.ClockErrorPpm[i_module] = addNextAverage(m_txModResults.ClockErrorPpm[i_module], modAccu.ChipClockError, i_avg);
                                m_txModResults.ClockErrorHz[i_module] = addNextAverage(m_txModResults.ClockErrorHz[i_module], modAccu.ChipClockError * 1e-6 * inst.SenseSettings.Frequency, i_avg);
                            }

                            // Amplitude error and IQ leakage go through the log-average helper,
                            // while phase error uses the plain average.
                            m_txModResults.AmplitudeError[i_module] = addNextLogAverage(m_txModResults.AmplitudeError[i_module], modAccu.IqGainImbalance, i_avg);
                            m_txModResults.PhaseError[i_module] = addNextAverage(m_txModResults.PhaseError[i_module], modAccu.IqQuadratureError, i_avg);
                            m_txModResults.IqLeakage[i_module] = addNextLogAverage(m_txModResults.IqLeakage[i_module], modAccu.IqOriginOffset, i_avg);

                            //data rate
                            if (m_wlanDemodHasPower)
                            {
                                // Same power-source choice as the single-shot path. It uses the
                                // demodulator's own average and peak when it reports power, and
                                // otherwise the step's TxPower reading for both.
                                m_txModResults.DataRate[i_module] = addNextAverage(m_txModResults.DataRate[i_module], modAccu.DataRate, i_avg);
                                calcMaxMin(modAccu.BurstPowerAverage, ref m_txModResults.BurstPowerAvgMin[i_module], ref m_txModResults.BurstPowerAvgMax[i_module], i_avg);
                                m_txModResults.BurstPowerAvg[i_module] = addNextLogAverage(m_txModResults.BurstPowerAvg[i_module], modAccu.BurstPowerAverage, i_avg);
                                calcMaxMin(modAccu.BurstPowerPeak, ref m_txModResults.BurstPowerPeakMin[i_module], ref m_txModResults.BurstPowerPeakMax[i_module], i_avg);
                                m_txModResults.BurstPowerPeak[i_module] = addNextLogAverage(m_txModResults.BurstPowerPeak[i_module], modAccu.BurstPowerPeak, i_avg);

                            }
                            else
                            {
                                m_txModResults.DataRate[i_module] = addNextAverage(m_txModResults.DataRate[i_module], modAccu.DataRate, i_avg);
                                calcMaxMin(armStep.GetSpecificResult<ResultTxPower>().Power, ref m_txModResults.BurstPowerAvgMin[i_module], ref m_txModResults.BurstPowerAvgMax[i_module], i_avg);
                                m_txModResults.BurstPowerAvg[i_module] = addNextLogAverage(m_txModResults.BurstPowerAvg[i_module], armStep.GetSpecificResult<ResultTxPower>().Power, i_avg);

                                calcMaxMin(armStep.GetSpecificResult<ResultTxPower>().Power, ref m_txModResults.BurstPowerPeakMin[i_module], ref m_txModResults.BurstPowerPeakMax[i_module], i_avg);
                                m_txModResults.BurstPowerPeak[i_module] = addNextLogAverage(m_txModResults.BurstPowerPeak[i_module], armStep.GetSpecificResult<ResultTxPower>().Power, i_avg);
                            }

                            if ((inst.SenseSettings.EvmMeasOffsetChangeFlag) || (inst.SenseSettings.EvmMeasIntChangeFlag))
                            {
                                //fetch evm symbol trace
                                //Fetch the evmm list again because the meas list have changed
                                int seq_acq_num_eye = (dut_channels * (i_avg - 1) + 1);
                                string fetch_stmt;
   
                                // The trace is requested by 1-based acquisition number
                                // dut_channels * (i_avg - 1) + 1, which is the zero-based
                                // demodulation index used above. With a block of 2, pass 2 queries
                                // ACQ3, which is index 2.
                                fetch_stmt = ":FETC:LSEQ:ACQ" + (seq_acq_num_eye).ToString() + ":AST:MEASurement? RHO, \"EvmSymbolTrace\"";
 
                                m_wlanSavedEvmmFetches.evmm2 = inst.Query(fetch_stmt);

                                string[] stringpair = m_wlanSavedEvmmFetches.evmm2.Split(',');

                                // Same padding and window rules as in WlanFetchSeqan: at least
                                // 1000 entries, or EvmMeasInt + EvmMeasOffset when larger, with
                                // short replies padded with -999.
                                int evmrequiredlength = (((inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset) <= 1000) ? 1000 : inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset);

                                if (stringpair.Length < evmrequiredlength)
                                {
                                    string temp_evm_pad = "";
                                    int temp_evm_index;
                                    for (temp_evm_index = 0; temp_evm_index < (evmrequiredlength - stringpair.Length); temp_evm_index++)
                                    {
                                        temp_evm_pad += ", " + "-999";
                                    }
                                    m_wlanSavedEvmmFetches.evmm2 += temp_evm_pad;
                                }
                                string[] etemp = m_wlanSavedEvmmFetches.evmm2.Split(',');
                                string[] stringpair2 = new string[inst.SenseSettings.EvmMeasInt];
                                for (int i = 0; i < inst.SenseSettings.EvmMeasInt; i++)
                                {
                                    stringpair2[i] = etemp[i + inst.SenseSettings.EvmMeasOffset];
                                }

                                if (stringpair2[0] != "")
                                {
                                    double[] doublepair = StringArrayToDoubleArray(stringpair2);

                                    for (int i = 0; i < doublepair.Length; i++)
                                    {
                                        // EvmSymbol keeps only the latest accepted pass's trace,
                                        // while m_txEvmSymbolResults gets the running log average
                                        // with i_avg as the count.
                                        m_txModResults.EvmSymbol[i_module][i] = doublepair[i];
                                    }
                                    m_txEvmSymbolResults.EvmSymbol[i_module] = addNextLogAverageArray(m_txEvmSymbolResults.EvmSymbol[i_module], doublepair, i_avg);
                                    Output.Log("Information", "", "EvmSymbol", i_module.ToString());
                                }
                            }
                            // Reached only when get_modulation is set and the pass survived the
                            // discard test above.
                            if (get_OFDMA)
                            {
                                // The query names ACQ1 on every pass, so each pass reads the user
                                // records of the first acquisition.
                                query_result = inst.Query(":FETC:LSEQ:ACQ1:AST1:MEAS? RHO, 'UserInfo'");
                                string[] stringpair = query_result.Split(',');
                                double[] doublepair = StringArrayToDoubleArray(stringpair);
                                int count = 0;
                                int data_count = 0;

                                // Every record is visited here: a pilot record is skipped with
                                // continue, and data_count numbers the data users. Example with
                                // five records and pilot positions 2, 0: records 0 and 1 go to
                                // users 0 and 1, record 2 is skipped, and records 3 and 4 go to
                                // users 2 and 3. A pilot position of 0 never matches, so skipping
                                // stops at the first zero.
                                for (int j = 0; j < (doublepair.Length / USER_INFO_ELEMENT_COUNT); j++)
                                {
                                    if ((m_ofdma_pilot_positions[count] != 0) &&
                                        (m_ofdma_pilot_positions[count] == j))
                                    {
                                        count++;
                                        continue;
                                    }
                                    // Record offsets map to the same fields as in the single-shot
                                    // path. Every field gets calcMaxMin plus an average, except
                                    // DCM, FEC and DataRate, which are only averaged.
                                    calcMaxMin(doublepair[USER_INFO_ELEMENT_COUNT * j + 11], ref m_OFDMA_txModResults[data_count].EvmChainMin[i_module], ref m_OFDMA_txModResults[data_count].EvmChainMax[i_module], i_avg);
                                    m_OFDMA_txModResults[data_count].EvmChain[i_module] = addNextLogAverage(m_OFDMA_txModResults[data_count].EvmChain[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + 11], i_avg);

                                    calcMaxMin(doublepair[USER_INFO_ELEMENT_COUNT * j + 10], ref m_OFDMA_txModResults[data_count].BurstPowerAvgMin[i_module], ref m_OFDMA_txModResults[data_count].BurstPowerAvgMax[i_module], i_avg);
                                    m_OFDMA_txModResults[data_count].BurstPowerAvg[i_module] = addNextLogAverage(m_OFDMA_txModResults[data_count].BurstPowerAvg[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + 10], i_avg);

                                    m_OFDMA_txModResults[data_count].DCM[i_module] = addNextAverage(m_OFDMA_txModResults[data_count].DCM[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + 5], i_avg);
                                    m_OFDMA_txModResults[data_count].FEC[i_module] = addNextAverage(m_OFDMA_txModResults[data_count].FEC[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + 6], i_avg);

                                    m_OFDMA_txModResults[data_count].DataRate[i_module] = addNextAverage(m_OFDMA_txModResults[data_count].DataRate[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + 13], i_avg);

                                    calcMaxMin(doublepair[USER_INFO_ELEMENT_COUNT * j + 15], ref m_OFDMA_txModResults[data_count].AmplitudeErrorMin[i_module], ref m_OFDMA_txModResults[data_count].AmplitudeErrorMax[i_module], i_avg);
                                    m_OFDMA_txModResults[data_count].AmplitudeError[i_module] = addNextLogAverage(m_OFDMA_txModResults[data_count].AmplitudeError[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + 15], i_avg);

                                    calcMaxMin(doublepair[USER_INFO_ELEMENT_COUNT * j + m_wlamMaxMimoChannels], ref m_OFDMA_txModResults[data_count].PhaseErrorMin[i_module], ref m_OFDMA_txModResults[data_count].PhaseErrorMax[i_module], i_avg);
                                    m_OFDMA_txModResults[data_count].PhaseError[i_module] = addNextAverage(m_OFDMA_txModResults[data_count].PhaseError[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + m_wlamMaxMimoChannels], i_avg);

                                    //burst power peak
                                    calcMaxMin(doublepair[USER_INFO_ELEMENT_COUNT * j + 18], ref m_OFDMA_txModResults[data_count].BurstPowerPeakMin[i_module], ref m_OFDMA_txModResults[data_count].BurstPowerPeakMax[i_module], i_avg);
                                    m_OFDMA_txModResults[data_count].BurstPowerPeak[i_module] = addNextLogAverage(m_OFDMA_txModResults[data_count].BurstPowerPeak[i_module], doublepair[USER_INFO_ELEMENT_COUNT * j + 18], i_avg);
                                    // data_count grows only for data records, so
                                    // m_OFDMA_txModResults needs an entry for every non-pilot
                                    // record in the reply.
                                    data_count++;
                                }
                            }

                        }

                    }

                    if (get_obw)
                    {
                        ResultOccupiedBandwith obwResult = armStep.GetSpecificResult<ResultOccupiedBandwith>();
                        // OBW validity follows the same sticky rule, but the bandwidth itself is
                        // averaged on every pass whatever the flag says.
                        if ((i_avg == 1) || m_obwResults.BurstGood[i_module])
                        {
                            m_obwResults.BurstGood[i_module] = (ResultBase.IntegrityIndicator.Ok == obwResult.IntegrityValue);
                        }
                        m_obwResults.Obw[i_module] = addNextAverage(m_obwResults.Obw[i_module], obwResult.OccupiedBandwidth, i_avg);

                    }
                    if (get_sem)
                    {
                        // SEM is read from the acquisition at base_offset inside the pass's block.
                        // This branch runs only with get_sem, so base_offset is 1 here.
                        Acquisition semAcq = seq.Acquisitions[(dut_channels) * (i_avg - 1) + base_offset];
                        IntegrityIndicator semAcqInt = (IntegrityIndicator)semAcq.Integrity;
                        IntegrityIndicator semAnalysisInt = (IntegrityIndicator)semAcq.AnalysisSteps[0].Integrity;
                        AnalysisStep semArmStep = semAcq.AnalysisSteps[0];
                        ResultSEM semResult = semArmStep.GetSpecificResult<ResultSEM>();
                        if ((i_avg == 1) || m_smaskResults.BurstGood[i_module])
                        {
                            m_smaskResults.BurstGood[i_module] = (ResultBase.IntegrityIndicator.Ok == semResult.IntegrityValue);
                        }
                        // Once a pass reports bad SEM integrity the flag stays false, and neither
                        // margins nor trace are touched in that pass or any later one.
                        if (m_smaskResults.BurstGood[i_module])
                        {

                            // NumMeas is set once, on pass 1. Every pass then hands
                            // AssignMaxPowersAndFreqs its pass number with the new margins and
                            // peak frequencies.
                            if (i_avg == 1)
                            {
                                m_smaskResults.Margins[i_module].NumMeas = m_smaskResults.NumRanges;
                            }

                            m_smaskResults.Margins[i_module].AssignMaxPowersAndFreqs(i_avg, semResult.NegOffsetMinimumMarginLimitLine, semResult.PosOffsetMinimumMarginLimitLine, semResult.NegOffsetPeakOffsetFrequencyFromCentreFrequency, semResult.PosOffsetPeakOffsetFrequencyFromCentreFrequency);



                            // ACQ2 is the 1-based number of index 1, the pass-1 SEM acquisition
                            // when the block starts at 0.
                            if (i_avg == 1)
                            {
                                //just once for most of the instruments
                                query_result = inst.Query(":FETC:LSEQ:ACQ2:AST1:MEAS? SEMask, 'Wlan_Sem_Trace'");
                                string[] stringpair = query_result.Split(',');
                                double[] doublepair = StringArrayToDoubleArray(stringpair);
                                m_smaskResults.Traces[i_module].AssignResults(doublepair);
                            }
                        }
                    }
                }
                // Runs only after a successful fetch, once every pass has been read. A failed
                // fetch returns without calling it.
                platInst.SetSourceListSequencer(false);
            }
        }

    }
}

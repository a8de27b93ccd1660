/*
 * Fetched WLAN transmit results are unpacked and accumulated into shared result buffers:
 * m_txModResults, m_OFDMA_txModResults and m_txEvmSymbolResults for modulation, and m_smaskResults
 * for the spectral mask. There are three paths: an 802.11b 20 MHz path, an averaging path for
 * ac/ax (including OFDMA users and MIMO spectral masks), and a single-shot PXA path that
 * overwrites values without averaging. Modulation numbers are not queried here; they come from
 * comma-separated strings already stored in m_wlanSavedEvmmFetches, so those must be filled before
 * any of these methods runs. Spectral-mask data are queried live from the sense instruments, and
 * the averaging path first writes channel and segment selection commands.
 */
using System;
using System.Linq;
using Agilent.Interceptor.Framework;
using Platform;
using System.Web.Script.Serialization; // Include class for parsing JSON format as opposed to CSV format
using System.IO; //  Stream reader
namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        //QC 802.11b 20 / AC 802.11b Optimal
        private void WlanFetchWlanB20(int dut_index, int curAvg, bool[] get_modulation, bool[] get_sem, bool[] get_obw, bool[] get_pow)
        {
            InstIo wlanInst = m_exmInsts.MasterInst;

            // Modulation is unpacked when any of the first four flags is set, but every field
            // comes from the single saved evmm1 string.
            if (get_modulation[0] || get_modulation[1] || get_modulation[2] || get_modulation[3])
            {
                // Parsing depends on StringArrayToDoubleArray, so the string must hold at least 2
                // × 46 numeric fields for the two chains read below.
                string[] modResults = m_wlanSavedEvmmFetches.evmm1.Split(',');
                double[] modResultsDouble = StringArrayToDoubleArray(modResults);

                int senseOperation;
                // The chain count is fixed at two here, unlike the averaging path, which derives
                // it from the active instruments.
                senseOperation = 2;

                for (int k = 0; k < senseOperation; ++k)
                {
                    // Each chain owns a 46-field block. For k = 1 the base is 46, so burst-good
                    // comes from field 46, EVM from 47, frequency error from 53 and clock error
                    // from 57.
                    int i = 46 * k;
                    // A burst is good only when its first field is above -999; no good-state
                    // latching is done here, unlike WlanFetchWlanAvg.
                    m_txModResults.BurstGood[k] = (modResultsDouble[0 + i] > -999) ? true : false;

                    // The same EVM field feeds both the chain and the stream accumulators, so in
                    // this mode EvmChain and EvmStream always track identical inputs.
                    calcMaxMin(modResultsDouble[1 + i], ref m_txModResults.EvmChainMin[k], ref m_txModResults.EvmChainMax[k], curAvg);
                    m_txModResults.EvmChain[k] = addNextLogAverage(m_txModResults.EvmChain[k], modResultsDouble[1 + i], curAvg);

                    calcMaxMin(modResultsDouble[1 + i], ref m_txModResults.EvmStreamMin[k], ref m_txModResults.EvmStreamMax[k], curAvg);
                    m_txModResults.EvmStream[k] = addNextLogAverage(m_txModResults.EvmStream[k], modResultsDouble[1 + i], curAvg);

                    m_txModResults.FrequencyErrorHz[k] = addNextAverage(m_txModResults.FrequencyErrorHz[k], modResultsDouble[7 + i], curAvg);
                    // Ppm is derived from the Hz field rather than read. For example, 1000 Hz at
                    // InitCenterFreq 2.412e9 gives 1e9 / 2.412e9 ≈ 0.415 ppm.
                    m_txModResults.FrequencyErrorPpm[k] = addNextAverage(m_txModResults.FrequencyErrorPpm[k], (1e6 * modResultsDouble[7 + i]) / (m_txModResults.InitCenterFreq), curAvg);
                    
                    m_txModResults.ClockErrorPpm[k] = addNextAverage(m_txModResults.ClockErrorPpm[k], modResultsDouble[11 + i], curAvg);
                    // Hz is derived from the ppm field. For example, 2 ppm at 2.412e9 gives 2 ×
                    // 1e-6 × 2.412e9 = 4824 Hz.
                    m_txModResults.ClockErrorHz[k] = addNextAverage(m_txModResults.ClockErrorHz[k], modResultsDouble[11 + i] * 1e-6 * m_txModResults.InitCenterFreq, curAvg);
                    m_txModResults.AmplitudeError[k] = addNextAverage(m_txModResults.AmplitudeError[k], modResultsDouble[15 + i], curAvg);
                    m_txModResults.PhaseError[k] = addNextAverage(m_txModResults.PhaseError[k], modResultsDouble[17 + i], curAvg);
                    m_txModResults.IqLeakage[k] = addNextAverage(m_txModResults.IqLeakage[k], modResultsDouble[13 + i], curAvg);
                    m_txModResults.DataRate[k] = addNextAverage(m_txModResults.DataRate[k], modResultsDouble[(25) + i], curAvg);

                    // Burst powers go through the logarithmic average here, whereas
                    // WlanFetchWlanAvg uses addNextAverage for the same fields.
                    calcMaxMin(modResultsDouble[19 + i], ref m_txModResults.BurstPowerAvgMin[k], ref m_txModResults.BurstPowerAvgMax[k], curAvg);
                    m_txModResults.BurstPowerAvg[k] = addNextLogAverage(m_txModResults.BurstPowerAvg[k], modResultsDouble[19 + i], curAvg);

                    // The peak-power field position is taken from the USER_INFO_ELEMENT_COUNT
                    // constant plus the chain base.
                    calcMaxMin(modResultsDouble[(USER_INFO_ELEMENT_COUNT) + i], ref m_txModResults.BurstPowerPeakMin[k], ref m_txModResults.BurstPowerPeakMax[k], curAvg);
                    m_txModResults.BurstPowerPeak[k] = addNextLogAverage(m_txModResults.BurstPowerPeak[k], modResultsDouble[(USER_INFO_ELEMENT_COUNT) + i], curAvg);
                }
            }

            // The spectral mask is queried directly from the first active instrument of this DUT's
            // sense port, not taken from saved fetches.
            if (get_sem[0])
            {
                InstIo module = m_wlanSensePorts[dut_index].ActiveInsts[0];
                // The mask query returns frequency/power pairs. Segment 0 uses fields 0–1, 4–5,
                // 8–9, 12–13 (upper side) and 16–17 … 28–29 (lower side); segment 1 uses the
                // remaining pairs.
                string[] masksStr = module.Query("FETC:EVM27?").Split(',');
                string[] tracesStr = module.Query("FETC:EVM13?").Split(',');

                double[] traces = StringArrayToDoubleArray(tracesStr);
                double[] masksDouble = StringArrayToDoubleArray(masksStr);

                // Bin spacing spans the distance between the two sense centers plus 2.8e8, divided
                // over all trace points. With equal centers and 1000 points, that is 2.8e8 / 1000
                // = 2.8e5 Hz per point.
                double freqSpacing = Math.Abs(m_senseCenterFreq[1] - m_senseCenterFreq[0] + 2.8e8) / traces.Length;

                // First add the 20 MHz segment results
                m_smaskResults.Traces[0].AssignResults(traces.SubArray(0, traces.Length / 2));

                // Then add the 20 MHz portion of the second segment trace
                m_smaskResults.Traces[1].AssignResults(traces.SubArray(traces.Length / 2, traces.Length / 2));

                // Each mask side holds four frequency points. Each is converted through
                // IndexToFreq with the computed spacing and made relative to its segment's center,
                // then padded with two 9.91e-37 entries to six slots.
                double[] loLowerX = new double[] { 
                                            IndexToFreq(freqSpacing, masksDouble[16]) - m_senseCenterFreq[0], 
                                            IndexToFreq(freqSpacing, masksDouble[20]) - m_senseCenterFreq[0], 
                                            IndexToFreq(freqSpacing, masksDouble[24]) - m_senseCenterFreq[0],
                                            IndexToFreq(freqSpacing, masksDouble[28]) - m_senseCenterFreq[0],
                                            9.91e-37, 9.91e-37};
                double[] loLowerY = new double[] { masksDouble[17], masksDouble[21], masksDouble[25], masksDouble[29], 9.91e-37, 9.91e-37};

                // The upper side is filled from the highest field group downward (12, 8, 4, 0), so
                // its order is reversed relative to the lower side.
                double[] loUpperX = new double[] { 
                                            IndexToFreq(freqSpacing, masksDouble[12]) - m_senseCenterFreq[0],
                                            IndexToFreq(freqSpacing, masksDouble[8]) - m_senseCenterFreq[0], 
                                            IndexToFreq(freqSpacing, masksDouble[4]) - m_senseCenterFreq[0], 
                                            IndexToFreq(freqSpacing, masksDouble[0]) - m_senseCenterFreq[0],
                                            9.91e-37, 9.91e-37};
                double[] loUpperY = new double[] { masksDouble[13], masksDouble[9], masksDouble[5], masksDouble[1], 9.91e-37, 9.91e-37};

                // The second segment is measured relative to m_senseCenterFreq[1], with its pairs
                // interleaved between the first segment's pairs.
                double[] hiLowerX = new double[] { 
                                            IndexToFreq(freqSpacing, masksDouble[14]) - m_senseCenterFreq[1],
                                            IndexToFreq(freqSpacing, masksDouble[10]) - m_senseCenterFreq[1], 
                                            IndexToFreq(freqSpacing, masksDouble[6]) - m_senseCenterFreq[1], 
                                            IndexToFreq(freqSpacing, masksDouble[2]) - m_senseCenterFreq[1],
                                            9.91e-37, 9.91e-37};
                double[] hiLowerY = new double[] { masksDouble[15], masksDouble[11], masksDouble[7], masksDouble[3], 9.91e-37, 9.91e-37};

                double[] hiUpperX = new double[] { 
                                            IndexToFreq(freqSpacing, masksDouble[18]) - m_senseCenterFreq[1],
                                            IndexToFreq(freqSpacing, masksDouble[22]) - m_senseCenterFreq[1], 
                                            IndexToFreq(freqSpacing, masksDouble[26]) - m_senseCenterFreq[1], 
                                            IndexToFreq(freqSpacing, masksDouble[30]) - m_senseCenterFreq[1],
                                            9.91e-37, 9.91e-37};
                double[] hiUpperY = new double[] { masksDouble[19], masksDouble[23], masksDouble[27], masksDouble[31], 9.91e-37, 9.91e-37};


                // Both segments are marked good unconditionally; no sentinel check is made on the
                // mask data.
                m_smaskResults.BurstGood[0] = true;

                // NumMeas is set before AssignFreqs/AssignPowers on each margin, matching the
                // order used in every other mask path here.
                m_smaskResults.Margins[0].NumMeas = m_smaskResults.NumRanges;
                m_smaskResults.Margins[0].AssignFreqs(loLowerX, loUpperX);
                m_smaskResults.Margins[0].AssignPowers(loLowerY, loUpperY);

                m_smaskResults.BurstGood[1] = true;

                m_smaskResults.Margins[1].NumMeas = m_smaskResults.NumRanges;
                m_smaskResults.Margins[1].AssignFreqs(hiLowerX, hiUpperX);
                m_smaskResults.Margins[1].AssignPowers(hiLowerY, hiUpperY);
            }
        }

        //QC 802.11ax/ac Average test parameter
        private void WlanFetchWlanAvg(int dut_index, int curAvg, bool[] get_modulation, bool[] get_sem, bool[] get_obw, bool[] get_pow, bool[] get_ofdma)
        {
            InstIo wlanInst = m_exmInsts.MasterInst;

            string strSense80211Std;
            // The standard string comes either from the per-parameter standard list or from the
            // older single setting. All later branches compare it against "ACT80"/"AXT80" or test
            // it for "AX".
            if (this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                strSense80211Std = m_wlanSenseStd[0];
            else
                strSense80211Std = m_wlanSenseStdOld;

            // Four saved fetches are used: evmm1 for per-stream EVM, evmm7 for per-chain error and
            // power fields, evmm12 for data rate, and evmm2 for per-symbol EVM.
            if (get_modulation[0])
            {
                // Mod fetch 1
                string[] modResults1 = m_wlanSavedEvmmFetches.evmm1.Split(',');

                // Mod fetch 2
                string[] modResults2 = m_wlanSavedEvmmFetches.evmm7.Split(',');

                // Mod fetch 3
                string[] modResults3 = m_wlanSavedEvmmFetches.evmm12.Split(',');

                // Mod fetch 4
                string[] modResults4 = m_wlanSavedEvmmFetches.evmm2.Split(',');

                double[] fetchedValues1 = StringArrayToDoubleArray(modResults1);
                double[] fetchedValues2 = StringArrayToDoubleArray(modResults2);
                double[] fetchedValues3 = StringArrayToDoubleArray(modResults3);
                // This buffer is only replaced by parsed evmm2 values when that fetch is
                // non-empty; otherwise it stays unused.
                double[] fetchedValues4 = new double[1000];

                UserInfoSummarySnapshot userInfoSummary = new UserInfoSummarySnapshot();

                // By default one pass runs per active instrument. The 80 MHz stitched standards
                // override this from the stream count so that one instrument's fetch yields every
                // chain.
                int senseOperation = m_wlanSensePorts[dut_index].ActiveInsts.Count;
                if ( ( strSense80211Std== "ACT80" ) || ( strSense80211Std== "AXT80" ) )
                {
                    if ( m_SenseStreamCounts[0] == 4 )
                    {
                        // In this case, we are fooling the software to collect all 8 chain EVMs from PXA #1.
                        senseOperation = 8;
                    }
                    else if ( m_SenseStreamCounts[0] == 2 )
                    {
                        // In this case, we are fooling the software to collect all 4 chain EVMs from PXA #1.
                        senseOperation = 4;
                    }
                }

                // Results are stored under each active module's ModuleIndex k, not under the loop
                // index j, so the buffers are indexed by hardware module.
                for (int j = 0; j < senseOperation; ++j)
                {
                    // Mod results collected from a PXA use this offset. For example, Ph1 collects 80-109, Ph2 collects 110-139, 
                    // Ph3 collects 140-169, Ph4 collects 170-199. Even for a 4x4 case, Ph0 is matched to Ph1 EXM idx=1, Ph1 is matched to 
                    // Ph2 EXM idx=2, Ph2 is matched to Ph3 EXM idx=3, and Ph3 is matched to Ph4 EXM idx=4, pretending 8 180MHz PXAs. See
                    // WlanChannelizeParams and WlanAddDutParam functions.
                    int offsetx = 10 * j;

                    // Chain j's block in evmm7 starts at 30·j and its block in evmm1 at 10·j. For
                    // j = 2 (OFDM), burst-good is field 60 and chain EVM field 61 of evmm7, and
                    // stream EVM is field 21 of evmm1.
                    int offsety = 30 * j;
                    int k = m_wlanSensePorts[dut_index].ActiveModules[j].Inst.ModuleIndex;

                    // Bad results override good results
                    bool updateResults = (curAvg == 1 || m_txModResults.BurstGood[k]) ? true : false;

                    if (updateResults)
                        m_txModResults.BurstGood[k] = (fetchedValues2[0 + offsety] > -999) ? true : false;

                    // OFDM signals read EVM one field into the block; other signals read it three
                    // fields in. The "Max" reads below use the field just before.
                    int evm_offset = 3;
                    if (m_txModResults.InitIsOfdm)
                        evm_offset = 1;

                    calcMaxMin(fetchedValues2[evm_offset + offsety], ref m_txModResults.EvmChainMin[k], ref m_txModResults.EvmChainMax[k], curAvg);
                    m_txModResults.EvmChain[k] = addNextLogAverage(m_txModResults.EvmChain[k], fetchedValues2[evm_offset + offsety], curAvg);

                    // When the first active module averages more than once, EvmChainMax is
                    // overwritten by a log average of the field preceding the EVM field, replacing
                    // the value calcMaxMin just set.
                    if (m_senseAverageCount[m_wlanSensePorts[dut_index].FirstActiveInst.ModuleIndex] > 1)
                        m_txModResults.EvmChainMax[k] = addNextLogAverage(m_txModResults.EvmChainMax[k], fetchedValues2[evm_offset + offsety - 1], curAvg);

                    calcMaxMin(fetchedValues1[evm_offset + (offsetx)], ref m_txModResults.EvmStreamMin[k], ref m_txModResults.EvmStreamMax[k], curAvg);
                    m_txModResults.EvmStream[k] = addNextLogAverage(m_txModResults.EvmStream[k], fetchedValues1[evm_offset + (offsetx)], curAvg);

                    if (m_senseAverageCount[m_wlanSensePorts[dut_index].FirstActiveInst.ModuleIndex] > 1)
                        m_txModResults.EvmStreamMax[k] = addNextLogAverage(m_txModResults.EvmStreamMax[k], fetchedValues1[evm_offset + (offsetx) - 1], curAvg);

                    m_txModResults.FrequencyErrorHz[k] = addNextAverage(m_txModResults.FrequencyErrorHz[k], fetchedValues2[9 + offsety], curAvg);
                    m_txModResults.FrequencyErrorPpm[k] = addNextAverage(m_txModResults.FrequencyErrorPpm[k], fetchedValues2[11 + offsety], curAvg);

                    // Clock error is read once in ppm and converted to Hz with InitCenterFreq. For
                    // example, 2 ppm at 5.18e9 gives 10360 Hz.
                    double clockErrorPpm = fetchedValues2[13 + offsety];
                    m_txModResults.ClockErrorPpm[k] = addNextAverage(m_txModResults.ClockErrorPpm[k], clockErrorPpm, curAvg);
                    m_txModResults.ClockErrorHz[k] = addNextAverage(m_txModResults.ClockErrorHz[k], clockErrorPpm * 1e-6 * m_txModResults.InitCenterFreq, curAvg);

                    m_txModResults.AmplitudeError[k] = addNextAverage(m_txModResults.AmplitudeError[k], fetchedValues2[15 + offsety], curAvg);
                    m_txModResults.PhaseError[k] = addNextAverage(m_txModResults.PhaseError[k], fetchedValues2[19 + offsety], curAvg);
                    m_txModResults.IqLeakage[k] = addNextAverage(m_txModResults.IqLeakage[k], fetchedValues2[17 + offsety], curAvg);

                    // The data-rate field is chosen by the standard string and the evmm12 length,
                    // so a short AX fetch falls back to the first element.
                    if (strSense80211Std.Contains("AX") && fetchedValues3.Length >= 14)
                    {
                        m_txModResults.DataRate[k] = addNextAverage(m_txModResults.DataRate[k], fetchedValues3[13], curAvg); // For MIMO such as AX/11, the n_th element (14th) should be very last per-user data rate.
                    }
                    else
                    {
                        m_txModResults.DataRate[k] = addNextAverage(m_txModResults.DataRate[k], fetchedValues3[0], curAvg); // For SISO 11n or 11ac that have just one element in EVMM17
                    }

                    // An empty first field in evmm2 means no per-symbol EVM was saved, and the
                    // symbol arrays are left unchanged.
                    if (modResults4[0] != "")
                    {
                        fetchedValues4 = StringArrayToDoubleArray(modResults4);    // In here each EVMm6 array has to be extracted in position by position using a loop
                        // Chain j's symbols occupy a contiguous block of EvmMeasInt values. With
                        // EvmMeasInt = 10 and j = 1, elements 10–19 fill EvmSymbol[k][0..9].
                        for (int num = wlanInst.SenseSettings.EvmMeasInt, ii = 0; ii < num; ++ii)
                        {
                            m_txModResults.EvmSymbol[k][ii] = fetchedValues4[num * j + ii];                          
                        }
                        // The freshly copied symbol row is folded into m_txEvmSymbolResults with
                        // the same curAvg as the scalar results.
                        m_txEvmSymbolResults.EvmSymbol[k] = addNextLogAverageArray(m_txEvmSymbolResults.EvmSymbol[k], m_txModResults.EvmSymbol[k], curAvg);
                    }

                    calcMaxMin(fetchedValues2[27 + offsety], ref m_txModResults.BurstPowerAvgMin[k], ref m_txModResults.BurstPowerAvgMax[k], curAvg);
                    m_txModResults.BurstPowerAvg[k] = addNextAverage(m_txModResults.BurstPowerAvg[k], fetchedValues2[27 + offsety], curAvg);

                    calcMaxMin(fetchedValues2[29 + offsety], ref m_txModResults.BurstPowerPeakMin[k], ref m_txModResults.BurstPowerPeakMax[k], curAvg);
                    m_txModResults.BurstPowerPeak[k] = addNextAverage(m_txModResults.BurstPowerPeak[k], fetchedValues2[29 + offsety], curAvg);
                }

                // EVM - OFDMA MUMIMO
                if (get_ofdma[0])
                {
                    try
                    {
                        // CollectMIMOOFDMAValues turns the saved evmm20 fetch into per-user lists
                        // (DCM, coding, rate, IQ errors) and the user count used below.
                        userInfoSummary = CollectMIMOOFDMAValues(dut_index, wlanInst, m_wlanSavedEvmmFetches.evmm20);

                        string[] mainValues = m_wlanSavedEvmmFetches.evmm32.Split(',');

                        double[] mainValuesDoubled = StringArrayToDoubleArray(mainValues);

                        int user1Number = userInfoSummary.UserNumber;
                        // The OFDMA loops run over ActiveModules, not the possibly overridden
                        // senseOperation used for the chain loop above.
                        int senseOperation2 = m_wlanSensePorts[dut_index].ActiveModules.Count;
                        int k2 = 0;
                       
                        // auxid walks the user lists continuously across modules while i restarts
                        // at zero per module. With 4 users and 2 modules, module 0 consumes
                        // entries 0–1 and module 1 consumes 2–3, both into slots 0–1.
                        int auxid = 0;
                        for (int j = 0; j < senseOperation2; ++j)
                        {
                            k2 = m_wlanSensePorts[dut_index].ActiveModules[j].Inst.ModuleIndex;

                            // Users are split by integer division, so leftover users are not
                            // visited. For example, 5 users over 2 modules gives 2 per module, and
                            // entry 4 is never read.
                            for (int i = 0; i < userInfoSummary.UserNumber / senseOperation2; ++i)
                            {                                                                        
                                {
                                    // retrieving data values from Enum list auxid
                                    int DCM = userInfoSummary.Dcm[auxid];
                                    int CodingType = userInfoSummary.CodingType[auxid];
                                    double DataRateinMbps = userInfoSummary.DataRateinMbps[auxid];
                                    double IQGainImbalanceindB = userInfoSummary.IQGainImbalanceindB[auxid];
                                    double IQQuadratureErrorindeg = userInfoSummary.IQQuadratureErrorindeg[auxid];
                                    m_OFDMA_txModResults[i].DCM[k2] = addNextAverage(m_OFDMA_txModResults[i].DCM[k2], DCM, curAvg);
                                    m_OFDMA_txModResults[i].FEC[k2] = addNextAverage(m_OFDMA_txModResults[i].FEC[k2], CodingType, curAvg);
                                    m_OFDMA_txModResults[i].DataRate[k2] = addNextAverage(m_OFDMA_txModResults[i].DataRate[k2], DataRateinMbps, curAvg);
                                    calcMaxMin(IQGainImbalanceindB, ref m_OFDMA_txModResults[i].AmplitudeErrorMin[k2], ref m_OFDMA_txModResults[i].AmplitudeErrorMax[k2], curAvg);
                                    // IQ gain imbalance is log-averaged while quadrature error
                                    // below uses a linear average, each with its own min/max
                                    // tracking.
                                    m_OFDMA_txModResults[i].AmplitudeError[k2] = addNextLogAverage(m_OFDMA_txModResults[i].AmplitudeError[k2], IQGainImbalanceindB, curAvg);
                                    calcMaxMin(IQQuadratureErrorindeg, ref m_OFDMA_txModResults[i].PhaseErrorMin[k2], ref m_OFDMA_txModResults[i].PhaseErrorMax[k2], curAvg);
                                    m_OFDMA_txModResults[i].PhaseError[k2] = addNextAverage(m_OFDMA_txModResults[i].PhaseError[k2], IQQuadratureErrorindeg, curAvg);
                                    auxid++;
                                }
                            }
                        }

                        double EVM26 = 0;
                        double POW28 = 0;
                        // At exactly 80e6 bandwidth the second pass reads one more row of evmm32
                        // than the reported user count.
                        if (m_senseFreqBw[0] == 80e6)
                        {
                             user1Number++;
                        }
                        for (int j = 0; j < senseOperation2; j++)
                        {
                            k2 = m_wlanSensePorts[dut_index].ActiveModules[j].Inst.ModuleIndex;

                            for (int i = 0; i < user1Number; ++i)
                            {
                                // evmm32 is laid out in rows of 80 fields per user. EVM for module
                                // j is at i·80 + j and power at i·80 + m_wlamMaxMimoChannels + j;
                                // for example, user 1, module 0 reads EVM from field 80.
                                EVM26 = mainValuesDoubled[i * 80 + j];
                                calcMaxMin(EVM26, ref m_OFDMA_txModResults[i].EvmChainMin[k2], ref m_OFDMA_txModResults[i].EvmChainMax[k2], curAvg); 
                                m_OFDMA_txModResults[i].EvmChain[k2] = addNextLogAverage(m_OFDMA_txModResults[i].EvmChain[k2], mainValuesDoubled[i * 80 + j], curAvg);

                                POW28 = mainValuesDoubled[i * 80 + m_wlamMaxMimoChannels + j];
                                calcMaxMin(POW28, ref m_OFDMA_txModResults[i].BurstPowerAvgMin[k2], ref m_OFDMA_txModResults[i].BurstPowerAvgMax[k2], curAvg);
                                // The same power value feeds both the average and peak
                                // accumulators, so both track identical inputs here.
                                m_OFDMA_txModResults[i].BurstPowerAvg[k2] = addNextLogAverage(m_OFDMA_txModResults[i].BurstPowerAvg[k2], POW28, curAvg);

                                calcMaxMin(POW28, ref m_OFDMA_txModResults[i].BurstPowerPeakMin[k2], ref m_OFDMA_txModResults[i].BurstPowerPeakMax[k2], curAvg);
                                m_OFDMA_txModResults[i].BurstPowerPeak[k2] = addNextLogAverage(m_OFDMA_txModResults[i].BurstPowerPeak[k2], mainValuesDoubled[i * 80 + m_wlamMaxMimoChannels + j], curAvg);
                            }                                
                        }
                    }
                    catch (Exception ex)
                    {
                        // The full exception text goes to the log as ERROR, and processing
                        // continues with the spectral mask block.
                        Output.Log("ERROR", "", "OFDMA result error: " + ex.ToString(), "");
                    }
                }
            }

            if (get_sem[0])
            {
                int senseOperation = m_wlanSensePorts[dut_index].ActiveInsts.Count;
                // For 80MHz BW, smask numbers differ
                // But smask number for 160MHz is same as that for 80MHz case
                // 160MHz stitched emask is stored in the m_smaskResults[0] and [1] (so, behaves like 80MHz case)
                double smaskMarginNum1A = 0.0, smaskMarginNum1B = 0.0, smaskMarginNum2A = 0.0, smaskMarginNum2B = 0.0;
                double maskCenterFreq = 0.0;       
                double freqSpacing = 0.0;
                if ( ( strSense80211Std== "ACT80" ) || ( strSense80211Std== "AXT80" ) )
                {
                    // The port-bond value must contain exactly the bits Num1sInPortBond accepts.
                    // It then returns the two sense indices whose center frequencies describe the
                    // two segments.
                    int bondingNumber = m_sensePortBond[0];/// 2 (4x4), or 1 (2x2)
                    int index1 = 0, index2 = 0;
                    if ( Num1sInPortBond( bondingNumber, ref index1, ref index2 ) )
                    {
                        // IsSmask80p80Combined sets the shared maskCombined flag and fills
                        // freqSpacing through the ref argument. The lower of the two centers
                        // becomes the segment-1 reference.
                        maskCombined = IsSmask80p80Combined(m_senseCenterFreq[index1], m_senseCenterFreq[index2], ref freqSpacing);
                        if ( m_senseCenterFreq[index1] < m_senseCenterFreq[index2] )
                            maskCenterFreq = m_senseCenterFreq[index1];
                        else
                            maskCenterFreq = m_senseCenterFreq[index2];
                    }
                    else
                    {
                        // On a bad bond value, an error is pushed to the SCPI error queue,
                        // maskCenterFreq stays 0 and maskCombined is not updated, but mask
                        // processing still continues.
                        m_wlanScpiErrors.PushError( -800, "Spectral mask margin calculation error (combined - stitched)" );
                    }
                }
                // Mask results are only read when the demodulation supports MIMO masks; otherwise
                // m_smaskResults is left as it was.
                if (m_wlanDemodHasMimoSmask)
                {
                    for (int i = 0; i < senseOperation; ++i)
                    {
                        int j = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                        // 80MHz and 160MHz smask results to be combined in the single m_smaskResults buffer
                        if ( ( strSense80211Std== "ACT80" ) || ( strSense80211Std== "AXT80" ) )
                        {
                            // For the 80 MHz standards the channel number wraps over half the
                            // instruments: with 4 instruments, passes 0–3 select channels 1, 2, 1,
                            // 2. The segment is chosen by whether this pass's center equals the
                            // lower center found above.
                            m_wlanSensePorts[dut_index].FirstActiveInst.Write("EVMM:RES:CHAN {0}", i % (senseOperation / 2) + 1);
                            if (m_senseCenterFreq[i] == maskCenterFreq)
                                m_wlanSensePorts[dut_index].FirstActiveInst.Write("EVMM:RESult:SEGMent 1");
                            else
                                m_wlanSensePorts[dut_index].FirstActiveInst.Write("EVMM:RESult:SEGMent 2");
                        }
                        else
                        {
                            m_wlanSensePorts[dut_index].FirstActiveInst.Write("EVMM:RES:CHAN {0}", i + 1);
                        }
                        // Channel and segment must be written before these queries, since the
                        // trace and mask fetches return data for the currently selected result.
                        string[] traceResults = m_wlanSensePorts[dut_index].FirstActiveInst.Query("FETC:EVMM13?").Split(',');
                        double[] tr = StringArrayToDoubleArray(traceResults);
                        string[] maskResults = m_wlanSensePorts[dut_index].FirstActiveInst.Query("FETC:EVMM14?").Split(',');
                        double[] masksDouble = StringArrayToDoubleArray(maskResults);

                        double[] xVals, yVals, xVals2, yVals2;
                        int smaskEntryNum = masksDouble.Length / 4 + 1; // Pretend 1 more pair (0 frequency at the beginning) for case without mask vertices

                        if ( ( strSense80211Std== "ACT80" ) || ( strSense80211Std== "AXT80" ) )
                        {
                            // The 80 MHz fetch starts with m_wlamMaxMimoChannels extra leading
                            // values, which are dropped before the vertex groups are read.
                            int off4 = m_wlamMaxMimoChannels;

                            if (!maskCombined)
                            {
                                // These fields are read from the untrimmed array, before the
                                // leading values are removed.
                                smaskMarginNum1A = masksDouble[12]; // Combined single SMASK value from the two 80MHz portions
                                smaskMarginNum1B = masksDouble[13]; // Power
                                smaskMarginNum2A = masksDouble[14]; // Combined single SMASK value from the two 80MHz portions
                                smaskMarginNum2B = masksDouble[15]; // Power 
                            }
                        
                            double[] masksDouble2;
                            // If m_wlamMaxMimoChannels were 8 and the fetch held 28 values, the
                            // trimmed array would hold fields 8–27, giving 20 values.
                            masksDouble2 = new double[masksDouble.Length - off4]; // this is 80MHz spacing for 80+80MHz case
                            for ( int ii = 0; ii < masksDouble2.Length; ii++ )
                            {
                                masksDouble2[ii] = masksDouble[ii + off4];
                            }
                            masksDouble = masksDouble2;
                        }
                        // The entry count is recomputed after trimming; 20 remaining values give
                        // 20 / 4 + 1 = 6 entries.
                        smaskEntryNum = masksDouble.Length / 4 + 1; // Because first four values are segment 1 global SMASK, next four are segment 2

                        // Fewer than four values means no mask vertices, and the else branch marks
                        // this module's mask as bad.
                        if ( masksDouble.Length >= 4 )
                        {
                            xVals = new double[smaskEntryNum];
                            yVals = new double[smaskEntryNum];
                            xVals2 = new double[smaskEntryNum];
                            yVals2 = new double[smaskEntryNum];

                            for (int m = 0; m < smaskEntryNum; ++m)
                            {
                                // Entry 0 is either the captured first vertex (non-combined 80
                                // MHz) or a zero pair. Every later entry m reads the four-value
                                // group starting at (m − 1)·4.
                                if (m == 0)
                                {
                                    if ( ( strSense80211Std== "ACT80" ) || ( strSense80211Std== "AXT80" ) )
                                    {
                                        if (!maskCombined)
                                        {
                                            // Non-combined 80 MHz frequencies are moved half a
                                            // spacing toward the center: the lower side up, the
                                            // upper side down.
                                            xVals[m] = smaskMarginNum1A + freqSpacing / 2.0; // According to new 11ax backward compatible Wi-Fi analysis parameter, we need this freq offset (left->center, right->center)
                                            yVals[m] = smaskMarginNum2A - freqSpacing / 2.0;
                                            xVals2[m] = smaskMarginNum1B;
                                            yVals2[m] = smaskMarginNum2B;
                                        }
                                        else
                                        {
                                            xVals[m] = 0;
                                            yVals[m] = 0;
                                            xVals2[m] = 0;
                                            yVals2[m] = 0;
                                        }
                                    }
                                    else
                                    {
                                        xVals[m] = 0;
                                        yVals[m] = 0;
                                        xVals2[m] = 0;
                                        yVals2[m] = 0;
                                    }
                                }
                                else
                                {
                                    if ( ( strSense80211Std== "ACT80" ) || ( strSense80211Std== "AXT80" ) )
                                    {
                                        if (!maskCombined)
                                        {
                                            // Within each group, field 0 is the lower frequency, 1
                                            // the lower power, 2 the upper frequency and 3 the
                                            // upper power. For m = 2 these are fields 4, 5, 6 and
                                            // 7.
                                            xVals[m] = masksDouble[0 + (m - 1) * 4] + freqSpacing / 2.0;
                                            yVals[m] = masksDouble[2 + (m - 1) * 4] - freqSpacing / 2.0;
                                            xVals2[m] = masksDouble[1 + (m - 1) * 4];
                                            yVals2[m] = masksDouble[3 + (m - 1) * 4];
                                        }
                                        else
                                        {
                                            xVals[m] = masksDouble[0 + (m - 1) * 4];
                                            yVals[m] = masksDouble[2 + (m - 1) * 4];
                                            xVals2[m] = masksDouble[1 + (m - 1) * 4];
                                            yVals2[m] = masksDouble[3 + (m - 1) * 4];
                                        }
                                    }
                                    else
                                    {
                                        xVals[m] = masksDouble[0 + (m - 1) * 4];
                                        yVals[m] = masksDouble[2 + (m - 1) * 4];
                                        xVals2[m] = masksDouble[1 + (m - 1) * 4];
                                        yVals2[m] = masksDouble[3 + (m - 1) * 4];
                                    }
                                }
                            }

                            try
                            {
                                // The module is marked good before assignment. If AssignFreqs or
                                // AssignPowers throws, the trace is not assigned and only the
                                // message is logged.
                                m_smaskResults.BurstGood[j] = true;

                                m_smaskResults.Margins[j].NumMeas = m_smaskResults.NumRanges;
                                m_smaskResults.Margins[j].AssignFreqs(xVals, yVals);
                                m_smaskResults.Margins[j].AssignPowers(xVals2, yVals2); // Power values too

                                // BadCount is rebuilt from scratch, counting margins above zero
                                // among the first NumMeas entries.
                                m_smaskResults.Margins[j].BadCount = 0;
                                for ( int mi = 0; mi < m_smaskResults.Margins[j].NumMeas; mi++ )
                                {
                                    if ( m_smaskResults.Margins[j].Margins[mi] > 0 )
                                    {
                                        m_smaskResults.Margins[j].BadCount++;
                                    }
                                }

                                m_smaskResults.Traces[j].AssignResults(tr);

                            }catch (Exception ex)
                            {                             
                                Output.Log("Information", "", "Exception", ex.Message);
                            }
                        }
                        else
                        {
                            // Single -999 entries, together with NumMeas 0 and BurstGood false,
                            // record a mask fetch that had no vertices, while the trace is still
                            // stored.
                            Double[] doubleArray1 = new double[] { -999 };
                            Double[] doubleArray2 = new double[] { -999 };
                            Double[] doubleArray3 = new double[] { -999 };
                            Double[] doubleArray4 = new double[] { -999 };
                            xVals = doubleArray1;
                            yVals = doubleArray2;
                            xVals2 = doubleArray3;
                            yVals2 = doubleArray4;

                            m_smaskResults.BurstGood[j] = false;
                            m_smaskResults.Margins[j].NumMeas = 0;
                            m_smaskResults.Margins[j].AssignFreqs(xVals, yVals);
                            m_smaskResults.Margins[j].AssignPowers(xVals2, yVals2);
                            m_smaskResults.Traces[j].AssignResults(tr);
                        }
                    }
                }
            }                
        }

        private void WlanFetchOBM_PXA(int dut_index, bool[] get_modulation, bool[] get_sem, bool[] get_obw, bool[] get_pow)
        {
            InstIo wlanInst = m_exmInsts.MasterInst;

            // This path has no averaging: every result field is overwritten, and each min and max
            // is set equal to the new value.
            if (get_modulation[0] || get_modulation[1] || get_modulation[2] || get_modulation[3])
            {
                // Mod fetch 1
                string[] modResults1 = m_wlanSavedEvmmFetches.evmm1.Split(',');

                // Mod fetch 2
                string[] modResults2 = m_wlanSavedEvmmFetches.evmm2.Split(',');

                double[] fetchedValues = StringArrayToDoubleArray(modResults1);
                double[] fetchedValues2 = new double[1000];

                // The loop runs for the first stream count over the active instruments, and each
                // instrument reads the same fixed evmm1 fields at offsets 0–25.
                for (int j = m_SenseStreamCounts[0], i = 0; i < j; ++i)
                {
                    int k = m_wlanSensePorts[dut_index].ActiveInsts[i].ModuleIndex;
                    m_txModResults.BurstGood[k] = (fetchedValues[0] > -999) ? true : false;

                    m_txModResults.EvmChain[k] = fetchedValues[1];
                    m_txModResults.EvmChainMin[k] = m_txModResults.EvmChain[k];
                    m_txModResults.EvmChainMax[k] = m_txModResults.EvmChain[k];

                    m_txModResults.EvmStream[k] = fetchedValues[1];
                    m_txModResults.EvmStreamMin[k] = m_txModResults.EvmStream[k];
                    m_txModResults.EvmStreamMax[k] = m_txModResults.EvmStream[k];

                    m_txModResults.FrequencyErrorHz[k] = fetchedValues[7];
                    // Unlike the 802.11b path, ppm frequency error is read directly from field 9
                    // rather than derived from the Hz value.
                    m_txModResults.FrequencyErrorPpm[k] = fetchedValues[9];
                    double clockErrorPpm = fetchedValues[11];
                    m_txModResults.ClockErrorPpm[k] = clockErrorPpm;
                    m_txModResults.ClockErrorHz[k] = clockErrorPpm * 1e-6 * m_txModResults.InitCenterFreq;
                    m_txModResults.AmplitudeError[k] = fetchedValues[15];
                    m_txModResults.PhaseError[k] = fetchedValues[17];
                    m_txModResults.IqLeakage[k] = fetchedValues[13];
                    m_txModResults.DataRate[k] = fetchedValues[25];

                    m_txModResults.BurstPowerAvg[k] = fetchedValues[19];

                    if (modResults2[0] != "")
                    {
                        fetchedValues2 = StringArrayToDoubleArray(modResults2); // In here each EVMm6 array has to be extracted in position by position using a loop
                        for (int num = wlanInst.SenseSettings.EvmMeasInt, ii = 0; ii < num; ++ii)
                        {
                            // Symbol rows are sliced by module index k rather than loop index.
                            // With EvmMeasInt = 10 and k = 2, elements 20–29 are copied.
                            m_txModResults.EvmSymbol[k][ii] = fetchedValues2[num * k + ii];
                        }
                        // The symbol average uses its own per-module counter, passing the value
                        // before the post-increment and then advancing it for the next call.
                        m_txEvmSymbolResults.EvmSymbol[k] = addNextLogAverageArray(m_txEvmSymbolResults.EvmSymbol[k], m_txModResults.EvmSymbol[k], m_txEvmSymbolResults.averageNumber[k]++);
                    }

                    m_txModResults.BurstPowerAvgMin[k] = m_txModResults.BurstPowerAvg[k];
                    m_txModResults.BurstPowerAvgMax[k] = m_txModResults.BurstPowerAvg[k];

                    m_txModResults.BurstPowerPeak[k] = fetchedValues[21];
                    m_txModResults.BurstPowerPeakMin[k] = m_txModResults.BurstPowerPeak[k];
                    m_txModResults.BurstPowerPeakMax[k] = m_txModResults.BurstPowerPeak[k];
                }
            }

            if (get_sem[0])
            {
                int j = 0;
                foreach (InstIo module in m_wlanSensePorts[dut_index].ActiveInsts)
                {
                    j = module.ModuleIndex;
                    // Mask and trace are queried from each active instrument in turn and stored
                    // under that instrument's module index.
                    string[] masksStr = module.Query("FETC:SEM?").Split(',');
                    string[] tracesStr = module.Query("FETC:SEM2?").Split(',');

                    double[] masksDouble = StringArrayToDoubleArray(masksStr);
                    double[] tracesDouble = StringArrayToDoubleArray(tracesStr);

                    m_smaskResults.Traces[j].AssignResults(tracesDouble);

                    // As in WlanFetchOBM: six offset ranges, each 10 fields wide, give the lower- and
                    // upper-side frequencies of range k at 14 + 10k and 19 + 10k; the powers follow
                    // as pairs from field 70 on.
                    double[] negFreqs = new double[] { masksDouble[14], masksDouble[24], masksDouble[34], masksDouble[44], masksDouble[54], masksDouble[64] };
                    double[] posFreqs = new double[] { masksDouble[19], masksDouble[29], masksDouble[39], masksDouble[49], masksDouble[59], masksDouble[69] };
                    double[] negPowers = new double[] { masksDouble[70], masksDouble[72], masksDouble[74], masksDouble[76], masksDouble[78], masksDouble[80] };
                    double[] posPowers = new double[] { masksDouble[71], masksDouble[73], masksDouble[75], masksDouble[77], masksDouble[79], masksDouble[81] };


                    // Each queried module is marked good without checking the fetched values, and
                    // its margins get six ranges per side.
                    m_smaskResults.BurstGood[j] = true;

                    m_smaskResults.Margins[j].NumMeas = m_smaskResults.NumRanges;
                    m_smaskResults.Margins[j].AssignFreqs(negFreqs, posFreqs);
                    m_smaskResults.Margins[j].AssignPowers(negPowers, posPowers);
                }

            }

        }



}


}

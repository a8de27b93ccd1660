#region Using directives
using System;
using Agilent.Interceptor.Framework;
using System.Text;
#endregion

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        #region Private Methods
        /// <summary>
        /// Copies the saved modulation summary into the per-module result arrays for every active
        /// instrument on the port, then optionally reads the spectrum mask from each instrument.
        /// All arrays are indexed by ModuleIndex, not by position in ActiveInsts.
        /// </summary>
        private void WlanFetchOBM(int dut_index, bool[] get_modulation, bool[] get_sem, bool[] get_obw, bool[] get_pow)
        {
            // This value is not used again within this method.
            var inst = m_exmInsts.MasterInst;

            int iter = 0;
            foreach (var instio in m_wlanSensePorts[dut_index].ActiveInsts)
            {
                // ModuleIndex is the slot in every result array, so instruments that are not
                // active keep their previous values.
                iter = instio.ModuleIndex;
                // FETCh:OFDM:Meas:Summary from 1st analysis scheme:
                var temp = m_wlanSavedEvmmFetches.evmm1.Split(',');
                // The same saved summary string is parsed for every instrument, so all active
                // modules receive identical modulation values on this pass.
                double[] modrtnvalues = StringArrayToDoubleArray(temp);
                // The analyzer reports -999 in the first field when it could not demodulate the
                // burst. Any larger value marks the burst good, and the ActivePortResult methods
                // turn a false entry into a validity of -1.
                m_txModResults.BurstGood[iter] = (modrtnvalues[0] > -999 ? true : false);
                m_txModResults.EvmChain[iter] = modrtnvalues[1];
                // With a single fetch there is nothing to spread over, so the min and max start
                // equal to the value. calcMaxMin widens them on later averages.
                m_txModResults.EvmChainMin[iter] = m_txModResults.EvmChain[iter];
                m_txModResults.EvmChainMax[iter] = m_txModResults.EvmChain[iter];
                m_txModResults.EvmStream[iter] = modrtnvalues[1];
                m_txModResults.EvmStreamMin[iter] = m_txModResults.EvmStream[iter];
                m_txModResults.EvmStreamMax[iter] = m_txModResults.EvmStream[iter];
                m_txModResults.FrequencyErrorHz[iter] = modrtnvalues[7];
                m_txModResults.FrequencyErrorPpm[iter] = modrtnvalues[9];
                double temp_clok_ppm = modrtnvalues[11];
                m_txModResults.ClockErrorPpm[iter] = temp_clok_ppm;
                // The analyzer gives clock error only in ppm, so the Hz value is scaled by the
                // initial center frequency. For example, 10 ppm at 5.2e9 Hz gives 10 * 1e-6 *
                // 5.2e9 = 52000 Hz.
                m_txModResults.ClockErrorHz[iter] = temp_clok_ppm * 1.0e-06 * m_txModResults.InitCenterFreq;
                m_txModResults.AmplitudeError[iter] = modrtnvalues[15];
                m_txModResults.PhaseError[iter] = modrtnvalues[17];
                // [13]: I/Q Leakage
                m_txModResults.IqLeakage[iter] = modrtnvalues[13];
                m_txModResults.DataRate[iter] = modrtnvalues[25];
                m_txModResults.BurstPowerAvg[iter] = modrtnvalues[19];
                m_txModResults.BurstPowerAvgMin[iter] = m_txModResults.BurstPowerAvg[iter];
                m_txModResults.BurstPowerAvgMax[iter] = m_txModResults.BurstPowerAvg[iter];
                m_txModResults.BurstPowerPeak[iter] = modrtnvalues[21];
                m_txModResults.BurstPowerPeakMin[iter] = m_txModResults.BurstPowerPeak[iter];
                m_txModResults.BurstPowerPeakMax[iter] = m_txModResults.BurstPowerPeak[iter];
                // Per-symbol EVM is read only when the measurement offset or interval was changed,
                // because only then was the second analysis scheme fetched.
                if (instio.SenseSettings.EvmMeasOffsetChangeFlag || instio.SenseSettings.EvmMeasIntChangeFlag)
                {
                    // FETCh:OFDM:Meas:Symbol from 2nd analysis scheme
                    var temp2 = m_wlanSavedEvmmFetches.evmm2.Split(',');
                    // The window holds exactly EvmMeasInt symbols. temp2 must hold at least
                    // EvmMeasOffset + EvmMeasInt fields, or the copy below throws.
                    string[] temp3 = new string[instio.SenseSettings.EvmMeasInt];
                    for (int evm_index = 0; evm_index < instio.SenseSettings.EvmMeasInt; evm_index++)
                    {
                        // Takes the slice that starts at the offset. For example, offset 2 and
                        // interval 3 copy temp2[2], temp2[3] and temp2[4] into temp3[0..2].
                        temp3[evm_index] = (temp2[evm_index + instio.SenseSettings.EvmMeasOffset]);
                    }

                    // An empty first field means the symbol fetch returned nothing, so no values
                    // are stored and the symbol average count is left unchanged.
                    if (temp3[0] != "")
                    {
                        double[] return_values_evm_symbols = StringArrayToDoubleArray(temp3);
                        for (int index = 0; index < return_values_evm_symbols.Length; index++)
                        {
                            // EvmSymbol[iter] must already be at least as long as the symbol
                            // window.
                            m_txModResults.EvmSymbol[iter][index] = return_values_evm_symbols[index];
                        }
                        // averageNumber is incremented before the call, so the first result after
                        // a reset arrives with curAvg 1 and is copied rather than averaged. The
                        // returned array replaces the stored one, because after the first pass it
                        // is a new array.
                        m_txEvmSymbolResults.EvmSymbol[iter] = addNextLogAverageArray(m_txEvmSymbolResults.EvmSymbol[iter], return_values_evm_symbols, ++m_txEvmSymbolResults.averageNumber[iter]);
                    }
                }
            }//end for each

            // Only the first flag of get_sem is read. It decides the mask fetch for all active
            // instruments together.
            if (get_sem[0])//WlanFetchSEMask
            {
                int iter2 = 0;
                foreach (var instio in m_wlanSensePorts[dut_index].ActiveInsts)
                {
                    iter2 = instio.ModuleIndex;
                    // FETC:SEM? returns the per-range margin summary and FETC:SEM2? returns the
                    // trace. Both are queried on each instrument itself, unlike the modulation
                    // data, which comes from the saved fetch.
                    string[] mresultsstrings = instio.Query("FETC:SEM?").Split(',');
                    double[] mresults = StringArrayToDoubleArray(mresultsstrings);
                    string[] mresultsstrings2 = instio.Query("FETC:SEM2?").Split(',');
                    double[] mresults2 = StringArrayToDoubleArray(mresultsstrings2);
                    m_smaskResults.Traces[iter2].AssignResults(mresults2);
                    // Six offset ranges, each 10 fields wide. The two frequency values of range k
                    // sit at 14 + 10k and 19 + 10k, so the reply must have at least 82 fields.
                    double[] negFreqs = new double[]{ mresults[14], mresults[24], mresults[34], mresults[44], mresults[54], mresults[64] };
                    double[] posFreqs = new double[] { mresults[19], mresults[29], mresults[39], mresults[49], mresults[59], mresults[69] };
                    // Power values follow the range blocks as pairs from field 70 on. Range k uses
                    // fields 70 + 2k and 71 + 2k.
                    double[] negPowers = new double[] { mresults[70], mresults[72], mresults[74], mresults[76], mresults[78], mresults[80]};
                    double[] posPowers = new double[] { mresults[71], mresults[73], mresults[75], mresults[77], mresults[79], mresults[81] };
                    // The mask result is always marked good here. Validity for reporting comes
                    // from m_txModResults.BurstGood, not from this flag.
                    m_smaskResults.BurstGood[iter2] = true;
                    // NumMeas is set from the configured range count, while six entries are always
                    // supplied below.
                    m_smaskResults.Margins[iter2].NumMeas = m_smaskResults.NumRanges;
                    m_smaskResults.Margins[iter2].AssignFreqs(negFreqs, posFreqs);
                    m_smaskResults.Margins[iter2].AssignPowers(negPowers, posPowers);
                }
            }
        }
        /// <summary>
        /// Running average of dB values, done in linear power so the result is a power mean and not
        /// a mean of decibels. For example, an old value of 0 dB with curAvg 2 and a new value of
        /// 10 dB gives (1 * 1 + 10) / 2 = 5.5, which is 7.40 dB.
        /// </summary>
        private double addNextLogAverage(double oldVal, double newVal, int curAvg)
        {
            // curAvg 1 starts a new average, so the old value is ignored.
            if (curAvg == 1) return newVal;

            double val = Math.Pow(10, newVal / 10);
            double oldval = Math.Pow(10, oldVal / 10);

            // oldVal holds the mean of curAvg - 1 samples, so it is reweighted before the new
            // sample is added. curAvg must be at least 1, or the division goes wrong.
            double avgVal = (oldval * (curAvg - 1) + val) / curAvg;
            return 10 * Math.Log10(avgVal);
        }
        /// <summary>
        /// Array form of addNextLogAverage. On the first sample it writes into oldVal and returns
        /// that same array. Afterwards it returns a new 5000-entry array, so the caller must store
        /// the return value.
        /// </summary>
        private double[] addNextLogAverageArray(double[] oldVal, double[] newVal, int curAvg)
        {
            // Entries past newVal.Length stay 0 in the returned array. newVal must not exceed 5000
            // entries.
            double[] avgValues = new double[5000];
            if (curAvg == 1) // first time it's just one value
            {
                // oldVal must be at least as long as newVal, because it is written in place.
                for (int index = 0; index < newVal.Length; index++)
                {
                    oldVal[index] = newVal[index];
                }
                return oldVal;
            } // then it's not first.

            for (int index = 0; index < newVal.Length; index++)
            {
                double val = Math.Pow(10, newVal[index] / 10);
                // A stored value of 0 dB (linear 1) counts as a real past sample here. Entries
                // beyond the previous length are therefore averaged against 1 and not against
                // nothing.
                double oldval = Math.Pow(10, oldVal[index] / 10);

                double avgVal = (oldval * (curAvg - 1) + val) / curAvg;
                avgValues[index] = 10 * Math.Log10(avgVal);
            }
            return avgValues;
        }
        /// <summary>
        /// Linear running mean. For example, an old value of 4 with curAvg 3 and a new value of 10
        /// gives (4 * 2 + 10) / 3 = 6.
        /// </summary>
        private double addNextAverage(double oldVal, double newVal, int curAvg)
        {
            if (curAvg == 1) return newVal;

            return (oldVal * (curAvg - 1) + newVal) / curAvg;
        }
        /// <summary>
        /// Tracks the extremes across an averaging run. curAvg 1 discards any previous min and max,
        /// so the caller must pass the same count it passes to the averaging call.
        /// </summary>
        private void calcMaxMin(double newVal, ref double min, ref double max, int curAvg)
        {
            // this initializes the min and max for the next average.
            if (curAvg == 1)
            {
                min = newVal;
                max = newVal;
                return;
            }
            // regular checks.
            if (newVal < min)
            {
                min = newVal;
            }
            if (newVal > max)
            {
                max = newVal;
            }
        }
        /// <summary>
        /// Builds "validity,mask,v0,v1,..." with one value per active module. Validity is 0, or -1
        /// when any active module had a bad burst or a value had to be replaced.
        /// </summary>
        private string ActivePortResultTxMod(int dut_index, double[] values, bool dataRateResult)
        {           
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            // The loop stops at the first bad burst, because one failure is enough to mark the
            // whole answer invalid.
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            for (int i = 0; i < activeModCount; i++)
            {
                if (m_txModResults.BurstGood[m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                    break;
                }
            }

            // ******** Fix for B2H *********
            // Adding this based on logic used for getMDAmpCorr
            // As features get retrofitted, should be replaced with
            // a more elegant/general/extendable solution.
            for (int i = 0; i < values.Length; i++)
            {
                // An infinite value, or -999 in a data-rate answer, cannot be passed to the host
                // as a number. It is replaced by 9.91E+37 and the answer is flagged invalid. Only
                // data-rate answers treat -999 as invalid, since other quantities can legitimately
                // read -999.
                if (Double.IsInfinity(values[i]) || (dataRateResult == true && values[i] == -999.0))
                {
                    // values is changed in place, so the caller's array keeps the substitute after
                    // this returns.
                    values[i] = 9.91E+37;
                    result = -1;
                }
            }

            StringBuilder resultstr = new StringBuilder();
            // With this flag, values are taken by position in the active list (0, 1, 2...) rather
            // than by ModuleIndex. values must then be packed in active-module order.
            if (m_useB2HWFix)
            {
                //use index 0 for result to fill all out because we don't know how many listeners there are on this implementation
                resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, values[0]);
            }
            else
            {
                // Concatenate the return results
                resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, values[m_wlanSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex]);
            }
            // Starts at 1 because the first module's value is already written together with the
            // header.
            for (int i = 1; i < activeModCount; i++)
            {
                int module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_useB2HWFix)
                {
                    resultstr.AppendFormat(",{0}", values[i]);
                }
                else
                {
                    resultstr.AppendFormat(",{0}", values[module_index]);   // values from all Analyzers 
                }
            }
            return resultstr.ToString();
        }

        /// <summary>
        /// Like ActivePortResultTxMod, but with string values and no count field:
        /// "validity,mask,s0,s1,...", indexed by ModuleIndex.
        /// </summary>
        private string ActivePortResultOFDMATonePlan(int dut_index, string[] values)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            for (i = 0; i < activeModCount; i++)
            {
                int module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                    break;
                }
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1}", result, m_wlanSensePorts[dut_index].ActiveMask);
            for (i = 0; i < activeModCount; i++)
            {
                int module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                resultstr.AppendFormat(",{0}", values[module_index]);
            }

            return resultstr.ToString();
        }
        /// <summary>
        /// Answer format: "validity,mask,count," then one coding name per resource unit, module by
        /// module. count is the sum of the RU counts of every active module.
        /// </summary>
        private string ActivePortResultOFDMAFEC(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                // The total is summed over every module, as one value per RU of each module is
                // written below.
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    // A coding of 0.0 is reported as BCC and 1.0 as LDPC. Any other value is sent
                    // as the 9.91E37 placeholder, so the host always receives exactly one field
                    // per RU.
                    if (m_OFDMA_txModResults[j].FEC[module_index] == 0.0)
                    {
                        resultstr.AppendFormat(",BCC");
                    }
                    else if (m_OFDMA_txModResults[j].FEC[module_index] == 1.0)
                    {
                        resultstr.AppendFormat(",LDPC");
                    }
                    else
                    {
                        resultstr.AppendFormat(",9.91E37");
                    }
                }
                
            }

            return resultstr.ToString();
        }
        /// <summary>
        /// Same layout as the FEC answer, but the raw DCM value is written for each resource unit.
        /// </summary>
        private string ActivePortResultOFDMADCM(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                // m_OFDMA_txModResults is indexed by RU first and module second, so it must hold
                // at least as many RU entries as the largest m_senseRUCount.
                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].DCM[module_index]);
                }

            }

            return resultstr.ToString();
        }
        /// <summary>
        /// Same layout, with the per-RU data rate.
        /// </summary>
        private string ActivePortResultOFDMARate(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].DataRate[module_index]);
                }

            }

            return resultstr.ToString();
        }
        /// <summary>
        /// Same layout, with per-RU chain EVM. At 80 MHz every module contributes one more value
        /// after its RUs.
        /// </summary>
        private string ActivePortResultOFDMAEVM(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            // Check if we have any active 80 MHz. If so, add RU for it.
            if (m_senseFreqBw[0] == 80e6)
            {
                // Adds one value per active module, so the count stays equal to the number of
                // fields written below.
                numValues += activeModCount;
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].EvmChain[module_index]);
                }

                if (m_senseFreqBw[0] == 80e6)
                {
                    // The extra 80 MHz value is kept in the slot just after the last RU. For
                    // example, with 4 RUs it is read from entry 4, so the array needs
                    // m_senseRUCount + 1 entries.
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[m_senseRUCount[module_index]].EvmChain[module_index]);
                }
            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Same layout as the per-RU EVM answer, but with the per-RU maximum and no extra 80 MHz
        /// value.
        /// </summary>
        private string ActivePortResultOFDMAEVMMax(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].EvmChainMax[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU minimum chain EVM, in the same layout.
        /// </summary>
        private string ActivePortResultOFDMAEVMMin(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].EvmChainMin[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU amplitude error, in the same layout.
        /// </summary>
        private string ActivePortResultOFDMAEamp(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].AmplitudeError[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU maximum amplitude error.
        /// </summary>
        private string ActivePortResultOFDMAEampMax(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].AmplitudeErrorMax[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU minimum amplitude error.
        /// </summary>
        private string ActivePortResultOFDMAEampMin(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].AmplitudeErrorMin[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU phase error, in the same layout.
        /// </summary>
        private string ActivePortResultOFDMAEPhase(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].PhaseError[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU maximum phase error.
        /// </summary>
        private string ActivePortResultOFDMAEPhaseMax(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].PhaseErrorMax[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU minimum phase error.
        /// </summary>
        private string ActivePortResultOFDMAEPhaseMin(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].PhaseErrorMin[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU average burst power, in the same layout.
        /// </summary>
        private string ActivePortResultOFDMAAveragePower(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].BurstPowerAvg[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU maximum of the average burst power.
        /// </summary>
        private string ActivePortResultOFDMAAveragePowerMax(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].BurstPowerAvgMax[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU minimum of the average burst power.
        /// </summary>
        private string ActivePortResultOFDMAAveragePowerMin(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].BurstPowerAvgMin[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU peak burst power, in the same layout.
        /// </summary>
        private string ActivePortResultOFDMAPeakPower(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].BurstPowerPeak[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU maximum of the peak burst power.
        /// </summary>
        private string ActivePortResultOFDMAPeakPowerMax(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].BurstPowerPeakMax[module_index]);
                }

            }
            return resultstr.ToString();
        }
        /// <summary>
        /// Per-RU minimum of the peak burst power.
        /// </summary>
        private string ActivePortResultOFDMAPeakPowerMin(int dut_index)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            int i;
            int module_index;
            int numValues = 0;
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                if (m_txModResults.BurstGood[module_index] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                }
                numValues += m_senseRUCount[module_index];
            }

            StringBuilder resultstr = new StringBuilder();

            // Concatenate the return results
            resultstr.AppendFormat("{0},{1},{2}", result, m_wlanSensePorts[dut_index].ActiveMask, numValues);
            for (i = 0; i < activeModCount; i++)
            {
                module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;

                for (int j = 0; j < m_senseRUCount[module_index]; j++)
                {
                    resultstr.AppendFormat(",{0}", m_OFDMA_txModResults[j].BurstPowerPeakMin[module_index]);
                }

            }
            return resultstr.ToString();
        }


        /// <summary>
        /// Two values per module: "validity,mask,a0,b0,a1,b1,...". values1 and value2 are indexed
        /// the same way.
        /// </summary>
        private string ActivePortResultTxMod(int dut_index, double[] values1, double[] value2)
        {
            // Determine the QC "validity" of the measurement result
            int result = 0;       // QC validity value is 0 if Analyzer detected no errors
            int activeModCount = m_wlanSensePorts[dut_index].ActiveModules.Count;
            // 128 acts as a modulus that leaves every module index below 128 unchanged. Only the
            // 80 MHz MIMO case below folds indices.
            int useActiveModCount = 128;
            string std;
            // The standard comes from the per-port setting or from the older single setting,
            // depending on how sensing was configured.
            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                std = m_wlanSenseStd[0];
            }
            else
            {
                std = m_wlanSenseStdOld;
            }

            // For ACT80 with four modules and more than one stream, the four modules are folded
            // onto two results. For example, index 2 % 2 = 0 and index 3 % 2 = 1.
            if (std == "ACT80" && activeModCount == 4 && m_SenseStreamCounts[0] > 1)
            {
                useActiveModCount = 2;
            }
            else
            {
                useActiveModCount = 128;
            }

            foreach (InstIo instio in m_wlanSensePorts[dut_index].ActiveInsts)
            {
                // The folded index means that in the ACT80 case only results 0 and 1 are checked
                // for bad bursts.
                if (m_txModResults.BurstGood[instio.ModuleIndex % useActiveModCount] == false)
                {
                    result = -1; // QC validity is -1 if any Analyzer error
                    break;
                }
            }

            StringBuilder resultstr = new StringBuilder();
                // Index of the first active module, used for the first value pair.
                int module_index = m_wlanSensePorts[dut_index].ActiveModules[0].Inst.ModuleIndex % useActiveModCount;
                // ******** Fix for B2H *********
                // Adding this based on logic used for getMDAmpCorr
                // As features get retrofitted, should be replaced with
                // a more elegant/general/extendable solution.
                if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                {
                    // Recomputes the same standard as above. Nothing between the two reads changes
                    // it here.
                    std = m_wlanSenseStd[0];
                }
                else
                {
                    std = m_wlanSenseStdOld;
                }

                // Only use 2 meas streams for 80M MIMO
                if (std == "ACT80" && activeModCount == 4 && m_SenseStreamCounts[0] > 1)
                {
                    // Concatenate the return results
                    resultstr.AppendFormat("{0},{1},{2},{3}", result, "3", values1[module_index], value2[module_index]);
                    // Only the second active module is added, so exactly two value pairs are sent.
                    for (int i = 1; i < 2; i++)
                    {
                        module_index = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                        resultstr.AppendFormat(",{0}", values1[module_index % useActiveModCount]);   // values from all Instruments
                        resultstr.AppendFormat(",{0}", value2[module_index % useActiveModCount]);    // values from all Instruments                
                    }
                }
                else
                {
                    // With the flag, pairs are taken by position, as in the single-value overload.
                    if (m_useB2HWFix)
                    {
                        resultstr.AppendFormat("{0},{1},{2},{3}", result, m_wlanSensePorts[dut_index].ActiveMask, values1[0], value2[0]);

                    }
                    else
                    {
                        // Concatenate the return results
                        resultstr.AppendFormat("{0},{1},{2},{3}", result, m_wlanSensePorts[dut_index].ActiveMask, values1[module_index], value2[module_index]);
                    }


                    // Starts at 1 because the first pair is already written with the header.
                    for (int i = 1; i < activeModCount; i++)
                    {
                        int module_index2 = m_wlanSensePorts[dut_index].ActiveModules[i].Inst.ModuleIndex;
                        if (m_useB2HWFix)
                        {
                            resultstr.AppendFormat(",{0}", values1[i % useActiveModCount]);   // values from all Instruments
                            resultstr.AppendFormat(",{0}", value2[i % useActiveModCount]);    // values from all Instruments   
                        }
                        else
                        {
                            resultstr.AppendFormat(",{0}", values1[module_index2 % useActiveModCount]);   // values from all Instruments
                            resultstr.AppendFormat(",{0}", value2[module_index2 % useActiveModCount]);    // values from all Instruments                
                        }

                    }
                }
            return resultstr.ToString();
        }

        #endregion
    }
}

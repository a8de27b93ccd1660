/*
 * Sets up each active analyzer on a DUT's sense port for WLAN transmit measurements, and splits a
 * per-user EVM fetch string into a snapshot. WlanSenseInitiateOBM_PXA walks the port's active
 * instruments in order. For each one it writes the centre frequency, then, if that instrument's
 * flags ask for them, it configures and runs EVM, reads the results and starts SEM. A counter tied
 * to that order picks each instrument's entry in the flag arrays and the standard list. The shared
 * fields m_txModResults and m_wlanSavedEvmmFetches are rewritten on every pass that reaches them,
 * so after the loop they hold the last such instrument's values. CollectMIMOOFDMAValues reads the
 * comma-separated fetch as fixed-size per-user records of USER_INFO_ELEMENT_COUNT values and
 * copies chosen positions into a UserInfoSummarySnapshot.
 */
using System;
using System.Linq;
using Agilent.Interceptor.Framework;
using System.Windows;
using System.Windows.Threading;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Initiate OBM measurement for PXA.
        /// </summary>
        /// <param name="dut_index">Dut index.</param>
        /// <param name="do_modulation">Flags for configuring modulation measurement.</param>
        /// <param name="do_sem">Flags for configuring sem measurement.</param>
        /// <param name="do_obw">Flags for configuring obw measurement.</param>
        /// <param name="do_pow">Flags for configuring power measurement.</param>
        private void WlanSenseInitiateOBM_PXA(int dut_index, bool[] do_modulation, bool[] do_sem, bool[] do_obw, bool[] do_pow)
        {
            // Position of the current instrument in ActiveInsts. It indexes do_modulation, do_sem
            // and, in ParamStd mode, m_wlanSenseStd, so each of these needs at least one entry per
            // active instrument.
            int i = 0;

            string sense_std;
            RaldaVio.InstIo.SenseSettings_t sense_settings;
            string evmfetch;
            int stream_index;  // stream 1 .. StreamCount
            int sem_average_count, evm_average_count;

            foreach (RaldaVio.InstIo senseAnalyzer in this.m_wlanSensePorts[dut_index].ActiveInsts)
            {
                // In ParamStd mode each instrument gets its own standard from m_wlanSenseStd.
                // Otherwise every instrument shares the single m_wlanSenseStdOld value.
                if (this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                {
                    sense_std = this.m_wlanSenseStd[i];
                }
                else
                {
                    sense_std = this.m_wlanSenseStdOld;
                }
                sense_settings = senseAnalyzer.SenseSettings;

                // Only an exact "BG" counts as non-OFDM here. The compensation choice further down
                // uses Contains("BG") instead, so a longer string that holds BG is OFDM here but
                // still gets compensation off.
                this.m_txModResults.InitIsOfdm = ((sense_std == "BG") ? false : true);
                this.m_txModResults.InitCenterFreq = sense_settings.Frequency;
                // The centre frequency is written to every instrument, even when both its EVM and
                // SEM flags are false.
                senseAnalyzer.Write("FREQ:CENT {0}", sense_settings.Frequency);

                if (do_modulation[i])
                {
                    senseAnalyzer.Write("CONF:EVM:NDEF");
                    senseAnalyzer.Write("TRIG:EVM:SOUR IMM");
                    senseAnalyzer.Write("EVM:TIME:SLEN 40ms");  // allow just enough EVM measurement time.
                    // Use sequential channel estimation for preamble equalizer training if the field pilot is not used.
                    // otherwise use the symbol training sequence.
                    if (m_wlanEvmChanEstMethod[0].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[0].ToUpper() == "PREAMBLE")
                    {
                        senseAnalyzer.Write(":EVM:EQU:TRA SEQ");
                    }
                    else
                    {
                        senseAnalyzer.Write(":EVM:EQU:TRA SDAT"); // this has performance limitation: need to turn on EVM:TRAC:TIM as well
                    }

                    // Only the exact value 1 turns timing tracking on; 0, 2 or a negative value
                    // all write 0. The phase and amplitude settings below follow the same rule.
                    if (m_wlanevmPilotTracking_Timing == 1)
                    {
                        senseAnalyzer.Write(":EVM:TRAC:TIM 1");
                    }
                    else
                    {
                        senseAnalyzer.Write(":EVM:TRAC:TIM 0");
                    }

                    if (m_wlanevmPilotTracking_Phase == 1)
                    {
                        senseAnalyzer.Write(":CALC:EVM:PIL:TRAC:PHAS 1");
                    }
                    else
                    {
                        senseAnalyzer.Write(":CALC:EVM:PIL:TRAC:PHAS 0");
                    }

                    if (m_wlanevmPilotTracking_Amp == 1)
                    {
                        senseAnalyzer.Write(":EVM:TRAC:AMP 1");
                    }
                    else
                    {
                        senseAnalyzer.Write(":EVM:TRAC:AMP 0");
                    }

                    senseAnalyzer.Write("CALC:EVM:PIL:TRAck:MODE PRE");

                    // Compensation is written only for PXA and VXT, so on any other model the
                    // instrument keeps whatever setting it already had.
                    if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.VXT)
                    {
                        if ((sense_std.Contains("BG") == false) && (m_wlanevmIqCompensation == 1))
                        {
                            senseAnalyzer.Write(":EVM:COMP ON");  // on when the std is not 11bg
                        }
                        else
                        {
                            senseAnalyzer.Write(":EVM:COMP OFF");
                        }
                    }

                    // With the explicit setting active, a numeric code decides: 2 gives PPD, 1
                    // gives PPIL, and anything else gives PRE. Without it, the string settings at
                    // ModuleIndex decide. AX standards use m_wlanCFOMethod; all others reuse the
                    // channel-estimation method, where "PRE" or "PREAMBLE" gives PRE and anything
                    // else gives PPD.
                    if (m_wlanevmFreqSync_setting_active == true)
                    {
                        if (m_wlanevmFreqSync == 2)  // ppd
                        {
                            senseAnalyzer.Write(":EVM:FREQ:SYNC PPD");
                        }
                        else if (m_wlanevmFreqSync == 1)
                        {
                            senseAnalyzer.Write(":EVM:FREQ:SYNC PPIL");
                        }
                        else
                        {
                            senseAnalyzer.Write(":EVM:FREQ:SYNC PRE");
                        }
                    }
                    else
                    {
                        if (sense_std.Contains("AX"))
                        {
                            if (m_wlanCFOMethod[senseAnalyzer.ModuleIndex].ToUpper() == "PRE" || m_wlanCFOMethod[senseAnalyzer.ModuleIndex].ToUpper() == "PREAMBLE")
                            {
                                senseAnalyzer.Write("EVM:FREQ:SYNC PRE");
                            }
                            else
                            {
                                senseAnalyzer.Write("EVM:FREQ:SYNC PPD");
                            }
                        }
                        else
                        {
                            if (m_wlanEvmChanEstMethod[senseAnalyzer.ModuleIndex].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[senseAnalyzer.ModuleIndex].ToUpper() == "PREAMBLE")
                            {
                                senseAnalyzer.Write("EVM:FREQ:SYNC PRE");
                            }
                            else
                            {
                                senseAnalyzer.Write("EVM:FREQ:SYNC PPD");
                            }
                        }
                    }

                    if (m_wlanEqSmoothing == 1)
                    {
                        senseAnalyzer.Write(":CALC:EVM:SMEQ 1");
                        // The smoothing length is joined to the command by string concatenation,
                        // so whatever text m_wlanEqSmoothinglen produces is sent as it is.
                        senseAnalyzer.Write(":CALC:EVM:SMEQ:LENG " + m_wlanEqSmoothinglen);
                    }
                    else
                    {
                        senseAnalyzer.Write(":CALC:EVM:SMEQ 0");
                    }

                    if (m_wlanEqUseLLTF == 0)
                    {
                        senseAnalyzer.Write(":CALC:EVM:EQU:LLTF 0");
                    }
                    else
                    {
                        senseAnalyzer.Write(":CALC:EVM:EQU:LLTF 1");
                    }

                    // Averaging is switched on in both branches, and a count of 1 or less is sent
                    // as 1. For example, 5 sends COUNt 5, while 0 or -3 sends COUNt 1.
                    evm_average_count = m_senseAverageCount[senseAnalyzer.ModuleIndex];
                    if (evm_average_count > 1)
                    {
                        senseAnalyzer.Write("EVM:AVERage 1");
                        senseAnalyzer.Write("EVM:AVERage:COUNt {0}", evm_average_count);
                    }
                    else
                    {
                        senseAnalyzer.Write("EVM:AVERage 1");
                        senseAnalyzer.Write("EVM:AVERage:COUNt 1");
                    }

                    ApplyTrackingForEVMWlanMode(senseAnalyzer, sense_std, i);
                    // The *OPC? query waits for the instrument to report that all pending
                    // operations are complete. This makes sure the READ below is sent only after
                    // the optimization has finished.
                    senseAnalyzer.Write("EVM:OPT");
                    senseAnalyzer.Query("*OPC?");

                    // Clearing first means that if neither change flag is set, evmm2 is not left
                    // over from an earlier instrument or an earlier call.
                    this.m_wlanSavedEvmmFetches.Clear();
                    this.m_wlanSavedEvmmFetches.evmm1 = senseAnalyzer.Query("READ:EVM1?");

                    // EVM2 is fetched only when the offset or interval change flag is set. The
                    // number of streams comes from m_SenseStreamCounts[0] for every instrument.
                    if (senseAnalyzer.SenseSettings.EvmMeasOffsetChangeFlag || senseAnalyzer.SenseSettings.EvmMeasIntChangeFlag)
                    {
                        evmfetch = "";
                        for (stream_index = 1; stream_index <= this.m_SenseStreamCounts[0]; stream_index++)
                        {
                            evmfetch = "";
                            evmfetch = senseAnalyzer.Query("FETC:EVM2?");
                            // total counts the comma-separated values in this fetch. That count is
                            // compared with EvmMeasInt to decide how much padding is needed.
                            var total = evmfetch.Split(',');

                            if (stream_index == 1)
                            {
                                this.m_wlanSavedEvmmFetches.evmm2 = evmfetch;
                                // The stream's block is padded up to EvmMeasInt entries with ",
                                // -999". For example, EvmMeasInt 5 and a fetch of "a,b,c" give 3
                                // values, so two ", -999" are appended for 5 entries. A longer
                                // fetch is kept whole and not cut.
                                if (total.Length < senseAnalyzer.SenseSettings.EvmMeasInt)
                                {
                                    string evmm2_local = "";
                                    for (var j = 0; j < senseAnalyzer.SenseSettings.EvmMeasInt - total.Length; j++)
                                    {
                                        evmm2_local = evmm2_local + ", -999";
                                    }
                                    this.m_wlanSavedEvmmFetches.evmm2 = this.m_wlanSavedEvmmFetches.evmm2 + evmm2_local;
                                }
                            }
                            else
                            {
                                // Each later stream is joined with a comma and padded on its own.
                                // With 2 streams and EvmMeasInt 5, short fetches still add up to
                                // 10 entries, in blocks of 5 per stream.
                                this.m_wlanSavedEvmmFetches.evmm2 = this.m_wlanSavedEvmmFetches.evmm2 + "," + evmfetch;
                                if (total.Length < senseAnalyzer.SenseSettings.EvmMeasInt)
                                {
                                    string evmm2_local = "";
                                    for (int j = 0; j < senseAnalyzer.SenseSettings.EvmMeasInt - total.Length; j++)
                                    {
                                        evmm2_local = evmm2_local + ", -999";
                                    }
                                    this.m_wlanSavedEvmmFetches.evmm2 = this.m_wlanSavedEvmmFetches.evmm2 + evmm2_local;
                                }
                            }
                        }
                    }

                }

                // The SEM averaging count is written before INIT, as the EVM count is before
                // EVM:OPT.
                if (do_sem[i])
                {
                    // The SEM setup depends only on do_sem, so it also runs for an instrument
                    // whose EVM was skipped.
                    senseAnalyzer.Write("CONF:SEM:NDEF");
                    senseAnalyzer.Write("TRIG:SEM:SOUR IMM");
                    senseAnalyzer.Write("POW:RANG:OPT IMM");

                    // The same rule as the EVM count applies: averaging is always enabled, and any
                    // count of 1 or less is sent as 1.
                    sem_average_count = this.m_senseAverageCount[senseAnalyzer.ModuleIndex];
                    if (sem_average_count > 1)
                    {
                        senseAnalyzer.Write("SEM:AVERage 1");
                        senseAnalyzer.Write("SEM:AVERage:COUNt {0}", sem_average_count);
                    }
                    else
                    {
                        senseAnalyzer.Write("SEM:AVERage 1");
                        senseAnalyzer.Write("SEM:AVERage:COUNt 1");
                    }
                    // INIT is not followed by *OPC?, so this method returns without waiting for
                    // the SEM sweep to finish.
                    senseAnalyzer.Write("INIT");
                }

                // The counter moves forward once per instrument, after both blocks, so each
                // instrument uses exactly one entry of every per-instrument array.
                i++;
            }
        }


        /// <summary>
        /// Builds a per-user summary from a comma-separated EVM fetch. Field k of user i is read at
        /// index i * USER_INFO_ELEMENT_COUNT + k, with offsets running from 0 to 18. If the guard
        /// fails, the returned snapshot has no users filled in.
        /// </summary>
        private UserInfoSummarySnapshot CollectMIMOOFDMAValues(int dut_index, RaldaVio.InstIo MasterMIMOAnalyzerInst, string evmfetch)
        {
            UserInfoSummarySnapshot userInfo = new UserInfoSummarySnapshot();

            string s = evmfetch;
            var doubleArray = s.Split(',');
            var doubles = StringArrayToDoubleArray(doubleArray);

            // Parsing happens only when there is more than one field and at least one full record.
            if (s != null && doubleArray.Length != 1 && doubleArray.Length >= USER_INFO_ELEMENT_COUNT)
            {
                // Integer division drops a trailing partial record. For example, 2 *
                // USER_INFO_ELEMENT_COUNT + 3 fields give 2 users, and the last 3 values are
                // ignored.
                int user_number = doubleArray.Length / USER_INFO_ELEMENT_COUNT;
                userInfo.UserNumber = user_number;

                for (int i = 0; i < user_number; i++)
                {
                    // User names are zero-based, so the first user is "User0".
                    userInfo.UserName[i] = "User" + i.ToString();

                    // Field 14 is stored one-based: a value of 0 is kept as RUIndex 1.
                    userInfo.RUIndex[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 14] + 1; // HE only
                    userInfo.RUSize[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 7];  // capture RUSize earlier for subcarrier computation
                    int sc_start = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 8];
                    int sc_stop = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 9];
                    // The start and stop are cast to int and joined as text. For example, -122 and
                    // -96 give "-122 : -96".
                    var subcarrier_indices_str = sc_start.ToString() + " : " + sc_stop.ToString();
                    userInfo.SubCarrierStartIndex[i] = sc_start;
                    userInfo.SubCarrierStopIndex[i] = sc_stop;
                    userInfo.SubCarrierIndices[i] = subcarrier_indices_str;

                    int modtype = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 4];
                    // Field 4 is truncated to an int and turned into a modulation name by
                    // GetModType.
                    userInfo.ModFormat[i] = userInfo.GetModType(modtype);

                    // If value is invalid, then report it as -999.0.
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 10] <= -998)
                    {
                        userInfo.PowerindBm[i] = -999.0;
                    }
                    else
                    {
                        userInfo.PowerindBm[i] = doubles[i * USER_INFO_ELEMENT_COUNT + 10];
                    }
                    // If value is invalid, then report it as -999.0.
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 18] <= -998)
                    {
                        userInfo.PowerMax[i] = -999.0;
                    }
                    else
                    {
                        userInfo.PowerMax[i] = doubles[i * USER_INFO_ELEMENT_COUNT + 18];
                    }
                    // If value is invalid, then report it as -999.0.
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 11] <= -998)
                    {
                        userInfo.EvmindB[i] = -999.0;
                    }
                    else
                    {
                        userInfo.EvmindB[i] = doubles[i * USER_INFO_ELEMENT_COUNT + 11];
                    }

                    // A field-12 value below 1 leaves a blank mark, and 1 or more marks the user
                    // "F". For example, 0.5 gives " " and 1.0 gives "F".
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 12] < 1)
                    {
                        userInfo.PassFail[i] = " ";
                    }
                    else
                    {
                        userInfo.PassFail[i] = "F";
                    }
                    // If value is invalid, then report it as -999.0.
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 13] <= -998)
                    {
                        userInfo.DataRateinMbps[i] = -999.0;
                    }
                    else
                    {
                        userInfo.DataRateinMbps[i] = doubles[i * USER_INFO_ELEMENT_COUNT + 13];
                    }
                    // If value is invalid, then report it as -999.0.
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 15] <= -998)
                    {
                        userInfo.IQGainImbalanceindB[i] = -999.0;
                    }
                    else
                    {
                        userInfo.IQGainImbalanceindB[i] = doubles[i * USER_INFO_ELEMENT_COUNT + 15];
                    }
                    // If value is invalid, then report it as -999.0.
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 16] <= -998)
                    {
                        userInfo.IQQuadratureErrorindeg[i] = -999.0;
                    }
                    else
                    {
                        userInfo.IQQuadratureErrorindeg[i] = doubles[i * USER_INFO_ELEMENT_COUNT + 16];
                    }
                    // If value is invalid, then report it as -999.0.
                    if (doubles[i * USER_INFO_ELEMENT_COUNT + 17] <= -998 || doubles[i * USER_INFO_ELEMENT_COUNT + 17] >= 9.91E+10)
                    { // Sometimes Skew is reported as 9.91E+10, a number that is impossible.
                        userInfo.IQTimeSkewErrorinps[i] = -999.0;
                    }
                    else
                    {
                        userInfo.IQTimeSkewErrorinps[i] = doubles[i * USER_INFO_ELEMENT_COUNT + 17];
                    }
                    // Fields 0 to 3, 5 and 6 are stored by int casts, which truncate toward zero.
                    // For example, 7.9 becomes 7.
                    userInfo.MCS[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 3];
                    userInfo.StaId[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT];
                    userInfo.Nsts[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 1];
                    userInfo.TxBeamforming[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 2];
                    userInfo.Dcm[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 5];
                    userInfo.CodingType[i] = (int)doubles[i * USER_INFO_ELEMENT_COUNT + 6];
                }
            }
            // The snapshot is returned even when the guard failed, so callers get an object whose
            // user arrays were not filled.
            return userInfo;
        }
    }
}

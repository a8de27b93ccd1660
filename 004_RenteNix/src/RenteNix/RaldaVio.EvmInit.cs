/*
 * Sets up and runs a MIMO EVM measurement across the DUT's active analyzer units, optionally with
 * a spectrum emission mask, and keeps the raw fetch replies in m_wlanSavedEvmmFetches. Settings
 * come from the first active analyzer and the chosen WLAN standard. The primary analyzer is tuned
 * and triggered; the remote analyzers are released, then added to it by port and selected; the
 * EVMM type is chosen from how many analyzers take part. The two-segment standards ACT80 and AXT80
 * tune every analyzer and each segment separately and fetch results per segment. Each acquisition
 * starts with INIT, its status is polled within limits derived from m_wlantriggertimeoutlen, and
 * the results are fetched and passed to WlanFetchWlanAvg.
 */
using System;
using System.Collections.Generic;

using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Initializes the WLAN Sense per the XTT's Transmit Modulation WLAN input.
        /// </summary>
        /// <param name="dut_index">Dut index. Zero based.</param>
        /// <param name="do_modulation">Determines whether or not Modulation should be initialized.</param>
        /// <param name="do_sem">Determines whether or not SEM should be initialized.</param>
        /// <param name="do_obw">Determines whether or not OBW should be initialized.</param>
        /// <param name="do_pow">Determines whether or not Power should be initialized.</param>
        /// <param name="do_ofdma">Determines whether or not OFDMA results should be fetched.</param>
        /// <param name="averagingNum">Determines how many empty acquisitions to perform for Run Results Only</param>
        private void WlanEVMInit(int dut_index, bool[] do_modulation, bool[] do_sem, bool[] do_obw, bool[] do_pow, bool[] do_ofdma, int averagingNum)
        {
            // Sense settings come from the first active analyzer of the DUT's port. Frequency,
            // dwell time, reference level and trigger level below are all read from this one unit,
            // even when several analyzers are configured.
            InstIo.SenseSettings_t sensesettings = m_wlanSensePorts[dut_index].ActiveInsts[0].SenseSettings;
            
            string wlan_std;
            // The standard name decides almost every branch below. With ParamStd it is the first
            // entry of m_wlanSenseStd; otherwise m_wlanSenseStdOld is used. In that case any name
            // containing "AX" copies m_wlan11axsteamcount into every entry of m_SenseStreamCounts,
            // which later picks the segment count and drives the per-stream fetch loop.
            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                wlan_std = m_wlanSenseStd[0];
            }
            else
            {
                wlan_std = m_wlanSenseStdOld;
                if (wlan_std.Contains("AX"))
                {
                    for (int i = 0; i < m_SenseStreamCounts.Length; i++)
                    {
                        m_SenseStreamCounts[i] = m_wlan11axsteamcount;
                    }
                }
            }
            
            // min_symbollen is negative, so subtracting it lengthens a time by 10 µs. For
            // DwellTime 0.001 s and averagingNum 3, acqTime = 0.00101 s and acqTime2 = 0.00301 s.
            // The same value is also written as the RF-burst and video trigger delay, which places
            // the trigger 10 µs earlier.
            double min_symbollen = -0.00001;
            double acqTime = sensesettings.DwellTime - min_symbollen;
            double acqTime2 = sensesettings.DwellTime * averagingNum - min_symbollen;

            // Only "BG" is treated as non-OFDM; every other standard string, including unknown
            // ones, marks the result as OFDM.
            m_txModResults.InitIsOfdm = wlan_std != "BG";
            m_txModResults.InitCenterFreq = sensesettings.Frequency;

            InstIo inst = m_wlanSensePorts[dut_index].ActiveInsts[0]; // Primary analyzer unit to use

            // For the two-segment standards each active analyzer gets its own center frequency and
            // trigger level. These are taken by position from m_senseCenterFreq and
            // m_senseTrigLevel, so those arrays follow the order of ActiveInsts.
            if (wlan_std == "ACT80" || wlan_std== "AXT80") //in 2 analyzer systems set 2 carriers (only for 8x8 supports ACT80 WLAN standarts)
            {
                int index = 0;
                foreach (InstIo inst_item in m_wlanSensePorts[dut_index].ActiveInsts)
                {
                    inst_item.Write("FREQ:CENT {0}", (double)m_senseCenterFreq[index]);
                    //trigger level setup
                    if (m_wlanTriggerLevelFromXtt == 1) //read from xtt
                    {
                        inst_item.Write("TRIG:VID:LEV {0}", (double)m_senseTrigLevel[index]);  // we need to set this value in both analyzers
                    }             
                    else // not read from xtt
                    {
                        // When m_wlanTriggerLevelFromXtt is not 1, its value acts as an offset
                        // from the reference level. For a reference level of 10 and a value of
                        // -20, the trigger is set to -10.
                        inst_item.Write("TRIG:VID:LEV {0}", (double)sensesettings.ReferenceLevel + m_wlanTriggerLevelFromXtt);
                    }
                    index++;
                }
            }
            else
            {
                // Single-segment standards configure only the primary analyzer, using the
                // settings' own frequency and trigger level.
                inst.Write("FREQ:CENT {0}", sensesettings.Frequency);
                //trigger level setup
                if (m_wlanTriggerLevelFromXtt == 1) //read from xtt
                {
                    inst.Write("TRIG:VID:LEV {0}", sensesettings.TriggerLevel);   // we need to set this value in both analyzers
                }
                else // not read from xtt
                {
                    inst.Write("TRIG:VID:LEV {0}", (double)sensesettings.ReferenceLevel + m_wlanTriggerLevelFromXtt);
                }               

            }
            // Range and trigger holdoff go to the primary analyzer only, after frequency and
            // trigger level are set: a 10 µs holdoff, enabled, of type BEL.
            inst.Write("SENS:POW:RANG {0}", sensesettings.ReferenceLevel);
            inst.Write("TRIG:HOLD 10e-6");
            inst.Write("TRIG:HOLD:STAT 1");
            inst.Write("TRIG:HOLD:TYPE BEL");

            // Saved fetch strings are reset before any configuration, so the measurement loop
            // below starts from empty slots.
            m_wlanSavedEvmmFetches.Clear();

            // The MIMO EVM setup runs when EVM, FEVM, MaxIq or symbol clock error is requested, or
            // when more than one 11ax stream is configured. Otherwise only the SEM, OFDMA and
            // acquisition steps below are applied to the primary analyzer.
            if (do_modulation[(int)Measurement1.EVM] || do_modulation[(int)Measurement1.FEVM] || do_modulation[(int)Measurement1.MaxIq] || do_modulation[(int)Measurement1.SymbolClockError] || m_wlan11axsteamcount > 1)
            {
                List<InstIo> activeInsts = m_wlanSensePorts[dut_index].ActiveInsts;

                // Each analyzer on module 0 or 2 first drops all remote analyzers it holds and
                // releases the command link. It then waits m_AnaylzerRemotesyncDelayMs before a
                // new set of analyzers is built below.
                foreach (InstIo inst_item in activeInsts) //multianalyzer time sync is only working for modules A and C(0 and 2 indexes)
                {
                    if (inst_item.ModuleIndex == 0 || inst_item.ModuleIndex == 2)
                    {
                        inst_item.Write("SYST:COMM:ANAL:DEL:ALL");
                        inst_item.Query("SYST:COMM:ANAL:REL:WCOM?");
                        System.Threading.Thread.Sleep(m_AnaylzerRemotesyncDelayMs);
                    }
                }

                // The primary analyzer is switched into the EVMM measurement. The *OPC? query
                // blocks until that configuration completes, before any EVMM setting is written.
                inst = activeInsts[0];
                inst.Write("CONF:EVMM");
                inst.Query("*OPC?");
                // wmif is the primary module's first DUT port minus one, so port 3 gives index 2;
                // with no mapping it stays 0. It indexes the per-port channel-estimation and CFO
                // method arrays.
                List<int> dut_ports = m_wlanSensePorts[dut_index].ModuleIndexToDutPorts(inst.ModuleIndex);
                int wmif = 0;
                if (dut_ports != null)
                {
                    wmif = dut_ports[0] - 1;
                }

                // wlan_std is read again using the same rule as at the top.
                if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                {
                    wlan_std = m_wlanSenseStd[0];
                }
                else
                {
                    wlan_std = m_wlanSenseStdOld;
                }

                // Channel estimation from the preamble ("PRE" or "PREAMBLE", any case) selects
                // SEQ; any other value selects SDAT.
                if (m_wlanEvmChanEstMethod[wmif].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[wmif].ToUpper() == "PREAMBLE")
                {
                    inst.Write("CALC:EVMM:EQU:TMOD SEQ");
                }
                else
                {
                    inst.Write("CALC:EVMM:EQU:TMOD SDAT");
                }

                // Frequency sync is written only for the listed AC and N standards and for
                // anything containing "AX". Other standards keep the analyzer's current setting.
                if (wlan_std == "AC20" || wlan_std == "AC40" || wlan_std == "AC80" || wlan_std == "ACT80" || wlan_std == "AC160" || wlan_std == "N20" || wlan_std == "N40" || wlan_std.Contains("AX"))
                {
                    if (m_wlanevmFreqSync_setting_active) // feature flag goes true in ascii (interceptor writes) case only
                    {
                        // m_wlanevmFreqSync is compared against EvmmModes: PerPacket gives PPD,
                        // PerPreLeg gives PPIL, and any other value falls back to PRE.
                        if (m_wlanevmFreqSync == (int)EvmmModes.PerPacket)
                        {
                            inst.Write(":EVMM:FREQ:SYNC PPD");
                        }
                        else if (m_wlanevmFreqSync == (int)EvmmModes.PerPreLeg)
                        {
                            inst.Write(":EVMM:FREQ:SYNC PPIL");
                        }
                        else
                        {
                            inst.Write(":EVMM:FREQ:SYNC PRE");
                        }
                    }
                    else
                    {
                        // Without the explicit setting, 11ax chooses sync from the CFO method,
                        // while the other standards reuse the channel-estimation method. Preamble
                        // gives PRE; anything else gives PPD.
                        if (wlan_std.Contains("AX"))
                        {
                            if (m_wlanCFOMethod[wmif].ToUpper() == "PRE" || m_wlanCFOMethod[wmif].ToUpper() == "PREAMBLE")
                            {
                                inst.Write("EVMM:FREQ:SYNC PRE");
                            }
                            else
                            {
                                inst.Write("EVMM:FREQ:SYNC PPD");
                            }
                        }
                        else if (m_wlanEvmChanEstMethod[wmif].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[wmif].ToUpper() == "PREAMBLE")
                        {
                            inst.Write("EVMM:FREQ:SYNC PRE");
                        }
                        else
                        {
                            inst.Write("EVMM:FREQ:SYNC PPD");
                        }
                    }
                }

                // count is the number of analyzers joined into the MIMO measurement and picks
                // EVMM:TYPE below. For the two-segment standards it is fixed regardless of the
                // ActiveInsts count: 8 with four streams per segment, otherwise 4.
                int count = m_wlanSensePorts[dut_index].ActiveInsts.Count;
                if (wlan_std == "ACT80" || wlan_std == "AXT80")
                {
                    if (m_SenseStreamCounts[0] == 4)
                    {
                        count = 8;
                    }
                    else
                    {
                        count = 4;
                    }
                }

                // Smoothing Equalizer option
                if (m_wlanEqSmoothing == 1)
                {
                    // The smoothing length is appended only when smoothing is on. A value of 1
                    // enables smoothing; any other value disables it.
                    inst.Write(":CALC:EVMM:SMEQ 1");
                    inst.Write(":CALC:EVMM:SMEQ:LENG " + m_wlanEqSmoothinglen);
                }
                else
                {
                    inst.Write(":CALC:EVMM:SMEQ 0");
                }

                // Only 0 disables L-LTF use in the equalizer; every other value enables it.
                if (m_wlanEqUseLLTF == 0)
                {
                    inst.Write(":CALC:EVMM:EQU:LLTF 0");
                }
                else
                {
                    inst.Write(":CALC:EVMM:EQU:LLTF 1");
                }


                inst.Write(":EVMM:ACT:ANT:THR {0}", m_wlanActAntThreshold);

                // NDEF is sent after the measurement-specific settings above and before the
                // trigger and analyzer list are set.
                inst.Write("CONF:EVMM:NDEF");

                // Trigger source: mode 1 picks RFB for reference levels of 10 or more and VID
                // below that. Mode 2 is IMM, mode 0 is VID, and any other value is RFB. Only the
                // RFB and VID branches write trigger commands here; with IMM no source command is
                // sent.
                string sour = "RFB";
                if (m_wlanMimoEvmTriggerSetup == 1)   //auto selection
                {
                    if (sensesettings.ReferenceLevel >= 10)
                    {
                        sour = "RFB";
                    }
                    else
                    {
                        sour = "VID";
                    }

                }
                else if (m_wlanMimoEvmTriggerSetup == 2)   //IMMEDIATE
                {
                    sour = "IMM";
                }
                else if (m_wlanMimoEvmTriggerSetup == 0)   //VIDEO
                {
                    sour = "VID";
                }
                else
                {
                    sour = "RFB";
                }
                if (sour == "RFB")
                {
                    inst.Write("TRIG:EVMM:SOUR " + sour);
                    // The RF-burst delay is min_symbollen, which is -10 µs. The level follows the
                    // same from-XTT or offset rule as the video trigger above.
                    inst.Write("TRIG:RFB:DEL {0}", min_symbollen);
                    inst.Write("TRIG:RFB:DEL:STAT 1");
                    if (m_wlanTriggerLevelFromXtt == 1)
                    {
                        inst.Write("TRIG:RFB:LEV:ABS {0}", sensesettings.TriggerLevel);
                    }
                    else
                    {
                        inst.Write("TRIG:RFB:LEV:ABS {0}", (double)sensesettings.ReferenceLevel + m_wlanTriggerLevelFromXtt);
                    }
                }
                else if (sour == "VID")
                {
                    inst.Write("TRIG:EVMM:SOUR " + sour);
                    inst.Write("TRIG:VID:DEL {0}", min_symbollen);
                    inst.Write("TRIG:VID:DEL:STAT 1");
                    if (m_wlanTriggerLevelFromXtt == 1)
                        inst.Write("TRIG:VID:LEV {0}", sensesettings.TriggerLevel);
                    else
                        inst.Write("TRIG:VID:LEV {0}", (double)sensesettings.ReferenceLevel + m_wlanTriggerLevelFromXtt);
                }

                if (wlan_std == "ACT80" || wlan_std == "AXT80")
                {
                    // Every active analyzer gets the standard. The primary analyzer's two segment
                    // frequencies then come from the two lowest set bits of m_sensePortBond[0].
                    // For bitmask 0b0110, the first loop stops at idx 1 (SEGM1); idx and bitmask
                    // then advance past that bit, and the second loop stops at idx 2 (SEGM2). A
                    // segment is skipped when no further set bit lies within m_senseCenterFreq.
                    m_wlanSensePorts[dut_index].WriteAllActiveInst("RAD:STAN " + wlan_std);
                    int bitmask = m_sensePortBond[0];
                    int idx = 0;
                    for(; (bitmask & 0x01) == 0 && idx < m_senseCenterFreq.Length; idx++, bitmask >>= 1);
                    if (idx < m_senseCenterFreq.Length)
                        inst.Write("FREQ:CENT:SEGM1 " + m_senseCenterFreq[idx].ToString());
                    idx++; bitmask >>= 1;
                    for (; (bitmask & 0x01) == 0 && idx < m_senseCenterFreq.Length; idx++, bitmask >>= 1) ;
                    if (idx < m_senseCenterFreq.Length)
                        inst.Write("FREQ:CENT:SEGM2 " + m_senseCenterFreq[idx].ToString());
                }

                // Remote analyzers are added for every index 1 to count-1, then selected in a
                // second pass in the same order. Each module maps to port 5025 + 100 × (module mod
                // 4): module 1 gives 5125, and so does module 5. Modules 4 and above use the host
                // in m_addresses[0] instead of the loopback address. *OPC? after each command
                // waits for it to finish.
                for (int i = 1; i < count; i++)
                {
                    int module_index = activeInsts[i].ModuleIndex;
                    if (module_index < 4)
                    {
                        int port = 5025 + 100 * (module_index % 4); // 5025, 5125, 5225, or 5325

                        inst.Write("SYST:COMM:ANAL:ADD '127.0.0.1:{0}'", port);
                        inst.Query("*OPC?");
                    }
                    else
                    {
                        int port = 5025 + 100 * (module_index % 4); // 5025, 5125, 5225, or 5325
                        inst.Write("SYST:COMM:ANAL:ADD '" + m_addresses[0] + ":{0}'", port);
                        inst.Query("*OPC?");
                    }
                }
                for (int i = 1; i < count; i++)
                {
                    int module_index = activeInsts[i].ModuleIndex;
                    if (module_index < 4)
                    {
                        int port = 5025 + 100 * (module_index % 4); // 5025, 5125, 5225, or 5325
                        inst.Write("SYST:COMM:ANAL:SEL '127.0.0.1:{0}'", port);
                        inst.Query("*OPC?");
                    }
                    else
                    {
                        int port = 5025 + 100 * (module_index % 4); // 5025, 5125, 5225, or 5325

                        inst.Write("SYST:COMM:ANAL:SEL '" + m_addresses[0] + ":{0}'", port);
                        inst.Query("*OPC?");
                    }
                }

                // For two-segment standards the type counts analyzers per segment: 2 gives M1M1, 4
                // gives M2M2, 8 gives M4M4, and anything else M2M2. Other standards map 2, 3, 4, 6
                // and 8 analyzers directly; any other count sends no type.
                if (wlan_std == "ACT80" || wlan_std == "AXT80") //11AC 8x8 support
                {
                    if (count == 2)
                        inst.Write("EVMM:TYPE M1M1");
                    else if (count == 4)
                        inst.Write("EVMM:TYPE M2M2");
                    else if (count == (4 * 2))
                        inst.Write("EVMM:TYPE M4M4");
                    else
                        inst.Write("EVMM:TYPE M2M2");
                }
                else if (count == 2)
                    inst.Write("EVMM:TYPE M2M2");
                else if (count == 3)
                    inst.Write("EVMM:TYPE M3M3");
                else if (count == 4)
                    inst.Write("EVMM:TYPE M4M4");
                else if (count == 6)
                {
                    inst.Write("EVMM:TYPE M6M6");
                }
                else if (count == 8)
                    inst.Write("EVMM:TYPE M8M8");

                // senseMimoActive is set once the analyzers are added, selected and typed. The
                // remaining MIMO settings then go to ApplySettingsForMIMOEVM with the same
                // standard and port index.
                senseMimoActive = true;

                ApplySettingsForMIMOEVM(inst, wlan_std, wmif);

                // With multi-burst detection available, multi-burst mode 1 turns on filtering as
                // configured and sizes the search length. Any other mode disables multi-burst and
                // uses the single-burst length.
                if (m_wlanMIMOMultiBurstDetection)
                {
                    if (m_wlanEvmMultiBurstDetection == 1)
                    {
                        if (m_wlanEvmMultiBurstFilter == 1)
                        {
                            inst.Write("EVMM:EVM:MBUR:FILT 1");
                        }
                        else
                        {
                            inst.Write("EVMM:EVM:MBUR:FILT 0");
                        }
                        inst.Write("EVMM:EVM:MBUR 1");
                        // NumChannels is the per-instrument measurement interval when that was
                        // changed, otherwise m_wlamMaxMimoChannels.
                        int NumChannels;
                        if (inst.SenseSettings.EvmMeasIntChangeFlag)
                        {
                            NumChannels = inst.SenseSettings.EvmMeasInt;
                        }
                        else
                        {
                            NumChannels = m_wlamMaxMimoChannels;
                        }
                        if (m_wlanMimoSpeedOpt != 0)
                        {   // speed optimization
                            if (wlan_std.Contains("AC"))
                            {
                                // With speed optimization, AC uses (NumChannels × 4 + 74) µs plus
                                // 50 µs, so 8 channels give 106 + 50 = 156 µs. AX uses
                                // (NumChannels × m_wlamMaxMimoChannels + 174) µs plus 50 µs. Other
                                // standards, or speed optimization off, use acqTime2 plus another
                                // 10 µs.
                                inst.Write("EVMM:TIME:SLEN {0}", ((NumChannels * 4 + 64 + 10) * 1e-006 - min_symbollen + 4e-005));
                            }
                            else if (wlan_std.Contains("AX"))
                            {
                                inst.Write("EVMM:TIME:SLEN {0}", ((NumChannels * m_wlamMaxMimoChannels + 164 + 10) * 1e-006 - min_symbollen + 4e-005));
                            }
                            else
                            {   // AP TTCN or Edition tool scenario
                                inst.Write("EVMM:TIME:SLEN {0}", (acqTime2 - min_symbollen));
                            }
                        }
                        else
                        {   // AP TTCN or Edition tool scenario
                            inst.Write("EVMM:TIME:SLEN {0}", (acqTime2 - min_symbollen));
                        }
                    }
                    else
                    {
                        inst.Write("EVMMimo:EVM:MBURst 0");
                        // In single-burst mode the length is acqTime plus 10 µs, so a 1 ms dwell
                        // gives 1.02 ms; both values are logged.
                        inst.Write("EVMM:TIME:SLEN {0}", (acqTime - min_symbollen)); //the measurement interval needs to contain the burst entirely
                        Output.Log("Information", "", "WlanEVMInit acqTime= " + acqTime, "");
                        Output.Log("Information", "", "WlanEVMInit SLEN= " + (acqTime - min_symbollen), "");
                    }
                }

                // An explicit MIMO measurement time overrides any length set above, unless
                // multi-burst mode 1 is on. It is given in µs. With a nonzero subcarrier spacing
                // adjust rate it is divided by that rate, so 200 µs at rate 0.25 gives 0.0008 s.
                if (m_wlanWlanMimoMeasTime_us > 0 && m_wlanEvmMultiBurstDetection!=1) // xtt_wlan
                {
                    if (m_wlanSubCarrierSpacingAdjustRateNew && sensesettings.SubCarrierSpacingAdjustRate != 0.0)
                    {
                        inst.Write("EVMM:TIME:SLEN {0}", m_wlanWlanMimoMeasTime_us * 1e-06 / sensesettings.SubCarrierSpacingAdjustRate);
                        Output.Log("Information", "", "SubCarrierSpacingAdjustRate for acqTime= " + (m_wlanWlanMimoMeasTime_us * 1e-06 / sensesettings.SubCarrierSpacingAdjustRate), "");
                    }
                    else
                    {
                        inst.Write("EVMM:TIME:SLEN {0}", m_wlanWlanMimoMeasTime_us * 1e-06);
                        Output.Log("Information", "", "m_wlanWlanMimoMeasTime_us acqTime= " + (m_wlanWlanMimoMeasTime_us * 1e-06), "");
                    }                          
                }
            }

            #region SEM
            // Whenever the demodulator reports MIMO mask support, SEM is enabled or disabled on
            // the primary analyzer from the first entry of do_sem. The rest of this block runs
            // only when SEM is requested.
            if (m_wlanDemodHasMimoSmask)
            {

                inst.Write("DIAG:EVMM:SEM:ENAB {0}", do_sem[0] ? 1 : 0);

                if (do_sem[0])
                {
                    SmaskResults.InitCenterFreq = sensesettings.Frequency;
                    SmaskResults.InitIsOfdm = true;

                    if (m_wlanTriggerLevelFromXtt == 1) //read from xtt
                    {
                        // The SEM trigger uses the RF-burst level with the same from-XTT or offset
                        // rule, overwriting the level written in the EVM setup.
                        inst.Write("TRIG:RFB:LEV:ABS {0}", sensesettings.TriggerLevel);
                    }             
                    else // not read from xtt
                    {
                        inst.Write("TRIG:RFB:LEV:ABS {0}", (double)sensesettings.ReferenceLevel + m_wlanTriggerLevelFromXtt);
                    }

                    if(m_wlanMimoMaskMultipleAcq != 0) // xtt_wlan mimo mask muli burst support
                    {
                        inst.Write("DIAG:EVMM:SEM:MACQ 1");
                    }
                    inst.Write("DIAG:EVMM:SEM:WSP 1"); // set always. single burst will works properly and also"Stimulus" sent from XTT, indicating "PacketType= Stimulus" , then the Database will show Stimulus testcase.If we only support Multi-burst (always Tx contains Stimulus) then we can remove this code line

          
                    if (m_wlanMIMOMultiBurstDetection)
                    {
                        if (m_wlanEvmMultiBurstDetection == 1)
                        {
                            if (m_wlanEvmMultiBurstFilter == 1)
                            {
                                inst.Write("EVMM:EVM:MBUR:FILT 1");
                            }
                            else
                            {
                                inst.Write("EVMM:EVM:MBUR:FILT 0");
                            }
                            inst.Write("EVMM:SEM:MBUR 1 ");
                            // -999 means no override, and the SEM trigger delay then defaults to
                            // -2 µs. Otherwise the configured value is written in µs.
                            if (m_wlanFtmSemTriggerDelayMimo == -999)
                            {
                                inst.Write("DIAG:EVMM:SEM:TRIG:DEL -2us");
                            }
                            else
                            {
                                inst.Write("DIAG:EVMM:SEM:TRIG:DEL " + m_wlanFtmSemTriggerDelayMimo + "us");
                            }
                            // With no override, the FFT time follows the same per-standard
                            // formulas as the EVM search length, but with 2 µs instead of 10. AC
                            // with 8 channels therefore gives 98 + 50 = 148 µs.
                            if (m_wlanFtmSemAcquisitionTimeMimo == -999)
                            {
                                int NumChannels;
                                if (inst.SenseSettings.EvmMeasIntChangeFlag)
                                {
                                    NumChannels = inst.SenseSettings.EvmMeasInt;
                                }
                                else
                                {
                                    NumChannels = m_wlamMaxMimoChannels;
                                }
                                if (m_wlanMimoSpeedOpt != 0)
                                {   // speed optimization
                                    if (wlan_std.Contains("AC"))
                                    {
                                        inst.Write("DIAG:EVMM:TIME:FFT {0}", ((NumChannels * 4 + 64 + 2) * 1e-006 - min_symbollen + 4e-005));
                                    }
                                    else if (wlan_std.Contains("AX"))
                                    {
                                        inst.Write("DIAG:EVMM:TIME:FFT {0}", ((NumChannels * m_wlamMaxMimoChannels + 164 + 2) * 1e-006 - min_symbollen + 4e-005));
                                    }
                                    else
                                    {   // AP TTCN or Edition tool scenario
                                        inst.Write("DIAG:EVMM:TIME:FFT {0}", (acqTime2 - min_symbollen));
                                    }
                                }
                                else
                                {   // AP TTCN or Edition tool scenario
                                    inst.Write("DIAG:EVMM:TIME:FFT {0}", (acqTime2 - min_symbollen));
                                }
                            }
                            else
                            {
                                inst.Write("DIAG:EVMM:TIME:FFT {0}", m_wlanFtmSemAcquisitionTimeMimo);
                            }

                        }
                        else
                        {
                            // Single-burst SEM caps the FFT time at 0.0099 s; below that it uses
                            // acqTime plus 10 µs. An explicit acquisition time replaces both.
                            inst.Write("EVMM:SEM:MBUR 0 ");
                            if (m_wlanFtmSemAcquisitionTimeMimo == -999)
                            {
                                if (acqTime >= 0.0099)
                                {
                                    inst.Write("DIAG:EVMM:TIME:FFT 0.0099");
                                }
                                else
                                {
                                    inst.Write("DIAG:EVMM:TIME:FFT {0}", (acqTime - min_symbollen));
                                }
                            }
                            else
                            {
                                inst.Write("DIAG:EVMM:TIME:FFT {0}", m_wlanFtmSemAcquisitionTimeMimo);
                            }
                        }
                    }
                }
            }
            // OFDMA signal results are switched from the first m_senseOFDMA entry on every call,
            // whether or not the EVM or SEM setup ran.
            if (m_senseOFDMA[0]) 
            {
                inst.Write("EVMM:TIME:RESult:SIG 1");
            }
            else
            {
                inst.Write("EVMM:TIME:RESult:SIG 0");
            }
            

            #endregion
            // With averagingNum above 1, the analyzer averages internally over that many
            // acquisitions, so the loop runs once. With 1 the loop runs once without sending
            // averaging commands. With 0 or less the loop body does not run.
            int iterations = averagingNum; // do the actual a1 acquisition 'averaging' number of times (the result is just a fetch)

            if (averagingNum > 1)
            {
                inst.Write("EVMM:AVER ON");
                inst.Write("EVMM:AVER:COUN {0}", averagingNum);
                iterations = 1;
            }
            #region EVM
            {
                for (int ndx = 1; ndx <= iterations; ndx++)
                {
                    inst.Write("INIT");

                    // && binds tighter than ||. A second INIT 100 ms later is therefore sent for
                    // VXT firmware below 1968, and for any model when m_wlanMimoInitMethod is not
                    // 1.
                    if (g_fwVersion < 1968 && m_model == InstrumentModel.VXT || m_wlanMimoInitMethod != 1) // VXT Frenquency Coupling version already retunes the second LO, second INIT assures the second LO settles.
                    {
                        System.Threading.Thread.Sleep(100);
                        inst.Write("INIT");
                    }

                    DateTime mimoEVM = DateTime.Now;
                    string status;


                    // The operation status is polled every 50 ms until it reads 0, or until 2 ×
                    // m_wlantriggertimeoutlen seconds have passed since the INIT.
                    do
                    {
                        System.Threading.Thread.Sleep(50);
                        status = inst.Query("STAT:OPER:COND?");

                        if (Convert.ToInt16(status) == 0)
                        {
                            break;
                        }
                    } while (DateTime.Now.Subtract(mimoEVM).TotalSeconds <= m_wlantriggertimeoutlen * 2);

                    bool aborted = false;
                    // If bit 0x20 is set together with bit 0x08 or 0x10, the measurement is
                    // aborted and 5 s are allowed to pass. MIMO mode is released when resync is 1,
                    // and the whole method returns with no fetches.
                    if ((Convert.ToInt16(status) & (0x20)) > 0 && (Convert.ToInt16(status) & (0x18)) > 0)
                    {
                        inst.Write("ABOR");
                        System.Threading.Thread.Sleep(5000);
                        aborted = true;
                        if (m_wlanMimoResync == 1)
                        {
                            ReleaseMimoMode(inst, dut_index);
                        }
                        return;
                    }

                    try
                    {
                        // The second wait uses the same start time, so its limit is 4 ×
                        // m_wlantriggertimeoutlen seconds from INIT, not from the end of the first
                        // wait. A nonzero status after it aborts and leaves the iteration loop,
                        // releasing MIMO mode only when resync is 1.
                        do
                        {
                            System.Threading.Thread.Sleep(50);
                            status = inst.Query("STAT:OPER:COND?");

                            if (Convert.ToInt16(status) == 0)
                            {
                                break;
                            }
                            
                        } while (DateTime.Now.Subtract(mimoEVM).TotalSeconds <= m_wlantriggertimeoutlen * 4);
                        if (Convert.ToInt16(status) != 0)
                        {
                            inst.Write("ABOR");
                            System.Threading.Thread.Sleep(5000);
                            aborted = true;
                            if (m_wlanMimoResync == 1)
                            {
                                ReleaseMimoMode(inst, dut_index);
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Two-segment results with more than one stream are fetched per segment
                        // and joined with a comma, segment 1 first. Segment 1 is selected again
                        // afterwards, so later fetches start there.
                        if ((wlan_std == "ACT80" || wlan_std == "AXT80") && (m_SenseStreamCounts[0] > 1)) //11AC 8x8 support
                        {
                            inst.Write("EVMM:RESult:SEGMent 1"); //FW supports EVM measurement for several streams from segment measurement
                            m_wlanSavedEvmmFetches.evmm1 = inst.Query("FETC:EVMM?");
                            inst.Write("EVMM:RESult:SEGMent 2");
                            m_wlanSavedEvmmFetches.evmm1 = m_wlanSavedEvmmFetches.evmm1 + "," + inst.Query("FETC:EVMM?");
                            inst.Write("EVMM:RESult:SEGMent 1");
                        }
                        else
                        {
                            m_wlanSavedEvmmFetches.evmm1 = inst.Query("FETC:EVMM?");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A VISA timeout is logged as TIMEOUT, and any other exception is logged
                        // with its message. Both end the iteration loop, skipping the remaining
                        // fetches.
                        if (ex.Message.StartsWith("VI_ERROR_TMO"))
                        {
                            Output.Log("Debug", "", "WlanEVMInit MIMO EVM Measurement TIMEOUT ", "");
                        }
                        else
                        {
                            Output.Log("Debug", "", "WlanEVMInit MIMO EVM Measurement " + ex.Message, "");

                        }
                        break;
                    }
                

                    // EVMM7 follows the same per-segment fetch and join as EVMM above, again
                    // ending with segment 1 selected.
                    if ((wlan_std == "ACT80" || wlan_std == "AXT80") && (m_SenseStreamCounts[0] > 1)) //11AC 8x8 support
                    {
                        inst.Write("EVMM:RESult:SEGMent 1"); //FW supports EVM measurement for several streams from segment measurement
                        m_wlanSavedEvmmFetches.evmm7 = inst.Query("FETC:EVMM7?"); // Format0: EVMMAvgEveryStream 
                        inst.Write("EVMM:RESult:SEGMent 2");
                        m_wlanSavedEvmmFetches.evmm7 = m_wlanSavedEvmmFetches.evmm7 + "," + inst.Query("FETC:EVMM7?");
                        inst.Write("EVMM:RESult:SEGMent 1");
                    }
                    else
                    {
                        m_wlanSavedEvmmFetches.evmm7 = inst.Query("FETC:EVMM7?");
                    }

                    // For 11ax the EVMM20 reply is stored in the evmm12 slot; other standards use
                    // EVMM12.
                    if (wlan_std.Contains("AX"))
                    {
                        m_wlanSavedEvmmFetches.evmm12 = inst.Query("FETC:EVMM20?");
                    }
                    else
                    {
                        m_wlanSavedEvmmFetches.evmm12 = inst.Query("FETC:EVMM12?"); // Format 1 MaxEvmAllStreams acording to DBViewer
                    }                    
                    // With the SFL option set to 1, the channel result is switched to max EVM per
                    // channel before EVMM11 is fetched.
                    if (m_wlansflenable == 1 && !aborted) // xtt_wlan
                    {
                        inst.Write("EVMM:RES:CHAN 1"); // EVMMCHannel switch to Max EVM(% per channel)
                        m_wlanSavedEvmmFetches.evmm11 = inst.Query("FETC:EVMM11?"); // Format7 WorstCase - which Carrier/Stream    Format8 BcplSpatialStreamOffset
                    }

                    // When the measurement interval or offset was changed, EVMM5 is fetched for
                    // each stream from 1 to m_SenseStreamCounts[0], and all replies are joined
                    // into evmm2. Any reply with fewer than EvmMeasInt values is padded: with
                    // EvmMeasInt 5 and 3 values, ", -999, -999" is appended.
                    if (inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag)
                    {
                        string EVMChannels = "";
                        for (int streamindex = 1; streamindex <= m_SenseStreamCounts[0]; streamindex++)
                        { // EVM from every stream
                            inst.Write("EVMM:RES:STR {0}", streamindex);
                            EVMChannels = "";
                            EVMChannels = inst.Query("FETC:EVMM5?");
                            string[] splitEVM = EVMChannels.Split(',');
                            if (streamindex == 1)
                            {
                                m_wlanSavedEvmmFetches.evmm2 = EVMChannels;
                                if (splitEVM.Length < inst.SenseSettings.EvmMeasInt)
                                {
                                    string replaceString = "";
                                    for (int i = 0; i < (inst.SenseSettings.EvmMeasInt - splitEVM.Length); i++)
                                    {
                                        replaceString += ", -999";
                                    }
                                    m_wlanSavedEvmmFetches.evmm2 += replaceString;
                                }
                            }
                            else
                            {
                                m_wlanSavedEvmmFetches.evmm2 = m_wlanSavedEvmmFetches.evmm2 + "," + EVMChannels;
                                if (splitEVM.Length < inst.SenseSettings.EvmMeasInt)
                                {
                                    string replaceString = "";
                                    for (int i = 0; i < (inst.SenseSettings.EvmMeasInt - splitEVM.Length); i++)
                                    {
                                        replaceString += ", -999";
                                    }
                                    m_wlanSavedEvmmFetches.evmm2 += replaceString;
                                }
                            }
                        }
                    }

                    // The OFDMA fetches depend on the do_ofdma parameter, unlike the signal-result
                    // switch above, which reads m_senseOFDMA.
                    if (do_ofdma[0])
                    {
                        m_wlanSavedEvmmFetches.evmm20 = inst.Query("FETC:EVMM20?"); // In OFDMA mode. mode the number of EVM values might be changed depends on SU or UL MU packets
                        m_wlanSavedEvmmFetches.evmm32 = inst.Query("FETC:EVMM32?"); // Format 7 EVMMAllStreamsMaxEVM for OFDMA
                    }
                    try {
                        // The averaged results are fetched with the iteration number and the
                        // class's stored configuration arrays. An exception here is only logged,
                        // so the next iteration still runs.
                        WlanFetchWlanAvg(dut_index, ndx, m_wlanConfModulation, m_wlanConfigSmask, m_wlanConfigObw, m_wlanConfigPower, m_senseOFDMA);
                    }
                    catch (Exception ex)
                    {
                        Output.Log("Debug", "", "WlanEVMInit WlanFetchWlanAvg " + ex.Message, "");
                    }
                }
            }
            #endregion


        }

    }
}

/*
 * Sets up and runs WLAN EVM measurements on instruments by writing SCPI-style command strings
 * through InstIo and reading back the text replies. The MIMO path takes the first active
 * instrument of a DUT's sense port and configures it from that port's SenseSettings and from
 * member options. It then triggers the instrument, polls its status, stores the raw fetch strings
 * in m_wlanSavedEvmmFetches and calls WlanFetchWlanAvg on each pass. A separate path sets up every
 * active instrument and measures two frequency segments on the first one. Two overloads of
 * WlanSenseUseWlanMode decide whether WLAN mode is needed, and the per-port overload also sets
 * m_useB2HWFix from the port bonding masks.
 */
namespace RenteNix
{
    using Agilent.Interceptor.Framework;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public partial class RaldaVio : Agilent.Interceptor.Framework.InterceptorBehavior
    {
        /// <summary>
        /// Configures the first active instrument of the sense port for a MIMO EVM capture,
        /// optionally with a spectrum mask on the same capture. It then triggers it up to
        /// averagingNum times, fetches result strings into m_wlanSavedEvmmFetches and hands each
        /// pass to WlanFetchWlanAvg. Only index 0 of do_sem and do_ofdma is read.
        /// </summary>
        private void WlanEVMInitNoSyncReconf(int dut_index, bool[] do_modulation, bool[] do_sem, bool[] do_obw, bool[] do_pow, bool[] do_ofdma, int averagingNum)
        {
            // Frequency, trigger level, reference level and dwell time all come from the first
            // active instrument's SenseSettings, so ActiveInsts must not be empty.
            InstIo.SenseSettings_t senseSettings = this.m_wlanSensePorts[dut_index].ActiveInsts[0].SenseSettings;
            string senseStd;
            if (this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                senseStd = this.m_wlanSenseStd[0];
            }
            else
            {
                senseStd = this.m_wlanSenseStdOld;
                // In the legacy (non-ParamStd) path an 11ax standard overwrites every entry of
                // m_SenseStreamCounts with m_wlan11axsteamcount. The later segment fetch and the
                // per-stream EVMM5 loop then use that count. Contains("AX") matches any name
                // holding AX, such as AX20 or AXT80.
                if (senseStd.Contains("AX"))
                {
                    for (int i = 0; i < this.m_SenseStreamCounts.Length; i++)
                    {
                        this.m_SenseStreamCounts[i] = this.m_wlan11axsteamcount;
                    }
                }
            }
            // x is a negative 10 µs offset. It is written as the trigger delay, and subtracting it
            // lengthens each derived time by 10 µs. Example: DwellTime 1 ms and averagingNum 4
            // give acqTime 1.01 ms and time3 4.01 ms.
            double x = -1E-05;
            double acqTime = senseSettings.DwellTime - x;
            double time3 = (senseSettings.DwellTime * averagingNum) - x;
            // Only the exact string "BG" marks the results as non-OFDM; every other standard,
            // including an empty one, counts as OFDM.
            this.m_txModResults.InitIsOfdm = "BG" != senseStd;
            this.m_txModResults.InitCenterFreq = senseSettings.Frequency;
            InstIo instIo = this.m_wlanSensePorts[dut_index].ActiveInsts[0];
            // mimoMode is the number of active instruments on this port and selects the EVMM:TYPE
            // written further down.
            int mimoMode = this.m_wlanSensePorts[dut_index].ActiveInsts.Count;
            // These common settings are sent before the EVMM block, so they apply whether or not
            // the modulation branch runs.
            instIo.Write("FREQ:CENT {0}", senseSettings.Frequency);
            instIo.Write("TRIG:VID:LEV {0}", senseSettings.TriggerLevel);
            instIo.Write("SENS:POW:RANG {0}", senseSettings.ReferenceLevel);
            instIo.Write("TRIG:HOLD 10e-6");
            instIo.Write("TRIG:HOLD:STAT 1");
            instIo.Write("TRIG:HOLD:TYPE BEL");
            // Cleared before any fetch so values from an earlier run are not mixed with this run's
            // results; fields not fetched this time stay cleared.
            this.m_wlanSavedEvmmFetches.Clear();
            // The EVMM block runs when any of the first four modulation flags is set or the 11ax
            // stream count exceeds one. Evaluation stops at the first true flag, so a
            // do_modulation array shorter than four throws only when the earlier entries are
            // false.
            if (do_modulation[0] || do_modulation[1] || do_modulation[2] || do_modulation[3] || (this.m_wlan11axsteamcount > 1))
            {
                // The first DUT port mapped to this module, minus one, indexes the per-port method
                // arrays (channel estimation, CFO), so DUT ports are 1-based here. A null list
                // falls back to index 0; an empty list throws.
                List<int> list2 = this.m_wlanSensePorts[dut_index].ModuleIndexToDutPorts(instIo.ModuleIndex);
                int index = 0;
                if (list2 != null)
                {
                    index = list2[0] - 1;
                }
                if (this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                {
                    senseStd = this.m_wlanSenseStd[0];
                }
                else
                {
                    senseStd = this.m_wlanSenseStdOld;
                }
                instIo.Write("CONF:EVMM");
                // The channel-estimation method is compared case-insensitively: "PRE" or
                // "PREAMBLE" select SEQ, and any other value, including an empty string, selects
                // SDAT.
                if ((this.m_wlanEvmChanEstMethod[index].ToUpper() == "PRE") || (this.m_wlanEvmChanEstMethod[index].ToUpper() == "PREAMBLE"))
                {
                    instIo.Write("CALC:EVMM:EQU:TMOD SEQ");
                }
                else
                {
                    instIo.Write("CALC:EVMM:EQU:TMOD SDAT");
                }
                // Frequency sync is set only for the listed AC and N standards and for any AX
                // standard; others such as BG send nothing. The explicit m_wlanevmFreqSync setting
                // wins (2 gives PPD, 1 gives PPIL, any other value gives PRE). After that, AX
                // follows the CFO method and the rest follow the channel-estimation method.
                if (((((((senseStd == "AC20") || (senseStd == "AC40")) || ((senseStd == "AC80") || (senseStd == "ACT80"))) || (senseStd == "AC160")) || (senseStd == "N20")) || (senseStd == "N40")) || senseStd.Contains("AX"))
                {
                    if (this.m_wlanevmFreqSync_setting_active)
                    {
                        if (this.m_wlanevmFreqSync == 2)
                        {
                            instIo.Write(":EVMM:FREQ:SYNC PPD");
                        }
                        else if (this.m_wlanevmFreqSync == 1)
                        {
                            instIo.Write(":EVMM:FREQ:SYNC PPIL");
                        }
                        else
                        {
                            instIo.Write(":EVMM:FREQ:SYNC PRE");
                        }
                    }
                    else if (senseStd.Contains("AX"))
                    {
                        if ((this.m_wlanCFOMethod[index].ToUpper() == "PRE") || (this.m_wlanCFOMethod[index].ToUpper() == "PREAMBLE"))
                        {
                            instIo.Write("EVMM:FREQ:SYNC PRE");
                        }
                        else
                        {
                            instIo.Write("EVMM:FREQ:SYNC PPD");
                        }
                    }
                    else if ((this.m_wlanEvmChanEstMethod[index].ToUpper() == "PRE") || (this.m_wlanEvmChanEstMethod[index].ToUpper() == "PREAMBLE"))
                    {
                        instIo.Write("EVMM:FREQ:SYNC PRE");
                    }
                    else
                    {
                        instIo.Write("EVMM:FREQ:SYNC PPD");
                    }
                }
                // The smoothing length is sent only when smoothing equals exactly 1; any other
                // value, such as 2, turns smoothing off.
                if (this.m_wlanEqSmoothing == 1)
                {
                    instIo.Write(":CALC:EVMM:SMEQ 1");
                    instIo.Write(":CALC:EVMM:SMEQ:LENG " + this.m_wlanEqSmoothinglen);
                }
                else
                {
                    instIo.Write(":CALC:EVMM:SMEQ 0");
                }
                // Any non-zero m_wlanEqUseLLTF enables LLTF equalisation.
                if (this.m_wlanEqUseLLTF == 0)
                {
                    instIo.Write(":CALC:EVMM:EQU:LLTF 0");
                }
                else
                {
                    instIo.Write(":CALC:EVMM:EQU:LLTF 1");
                }
                instIo.Write(":EVMM:ACT:ANT:THR {0}", this.m_wlanActAntThreshold);
                instIo.Write("CONF:EVMM:NDEF");
                // The trigger source comes from m_wlanMimoEvmTriggerSetup. 0 gives VID and 2 gives
                // IMM. 1 gives RFB when the reference level is at least 10 (12 gives RFB, 5 gives
                // VID). Any other value gives RFB. IMM matches neither branch below, so no trigger
                // source, delay or level command is written for it.
                string triggerSource = "RFB";
                if (this.m_wlanMimoEvmTriggerSetup == 1)
                {
                    if (senseSettings.ReferenceLevel >= 10.0)
                    {
                        triggerSource = "RFB";
                    }
                    else
                    {
                        triggerSource = "VID";
                    }
                }
                else if (this.m_wlanMimoEvmTriggerSetup == 2)
                {
                    triggerSource = "IMM";
                }
                else if (this.m_wlanMimoEvmTriggerSetup == 0)
                {
                    triggerSource = "VID";
                }
                else
                {
                    triggerSource = "RFB";
                }
                // Both trigger branches write x as a -10 µs delay and reuse the port's trigger
                // level.
                if (triggerSource == "RFB")
                {
                    instIo.Write("TRIG:EVMM:SOUR RFB");
                    instIo.Write("TRIG:RFB:DEL {0}", x);
                    instIo.Write("TRIG:RFB:DEL:STAT 1");
                    instIo.Write("TRIG:RFB:LEV:ABS {0}", senseSettings.TriggerLevel);
                }
                else if (triggerSource == "VID")
                {
                    instIo.Write("TRIG:EVMM:SOUR VID");
                    instIo.Write("TRIG:VID:DEL {0}", x);
                    instIo.Write("TRIG:VID:DEL:STAT 1");
                    instIo.Write("TRIG:VID:LEV {0}", senseSettings.TriggerLevel);
                }
                // Only instrument counts of 2, 3, 4, 6 or 8 write a MIMO type; any other count,
                // such as 1 or 5, writes no type command.
                if (mimoMode == 2)
                {
                    instIo.Write("EVMM:TYPE M2M2");
                }
                else if (mimoMode == 3)
                {
                    instIo.Write("EVMM:TYPE M3M3");
                }
                else if (mimoMode == 4)
                {
                    instIo.Write("EVMM:TYPE M4M4");
                }
                else if (mimoMode == 6)
                {
                    instIo.Write("EVMM:TYPE M6M6");
                }
                else if (mimoMode == 8)
                {
                    instIo.Write("EVMM:TYPE M8M8");
                }
                // Called after the type command, so it runs with the MIMO type already chosen and
                // with the final standard and per-port index.
                this.ApplySettingsForMIMOEVM(instIo, senseStd, index);
                // Capture length (SLEN) and the multi-burst settings are written only when
                // m_wlanMIMOMultiBurstDetection is on; with it off, this method writes no SLEN at
                // all.
                if (this.m_wlanMIMOMultiBurstDetection)
                {
                    if (this.m_wlanEvmMultiBurstDetection == 1)
                    {
                        if (this.m_wlanEvmMultiBurstFilter == 1)
                        {
                            instIo.Write("EVMM:EVM:MBUR:FILT 1");
                        }
                        else
                        {
                            instIo.Write("EVMM:EVM:MBUR:FILT 0");
                        }
                        instIo.Write("EVMM:EVM:MBUR 1");
                        // The interval count is the instrument's EvmMeasInt only when its change
                        // flag is set; otherwise it is 16 (0x10).
                        int num5 = instIo.SenseSettings.EvmMeasIntChangeFlag ? instIo.SenseSettings.EvmMeasInt : 0x10;
                        // With speed optimisation on, SLEN is sized from the interval count n
                        // instead of the dwell time. AC uses (n·4+64) µs plus 50 µs, so n=16 gives
                        // 178 µs. AX uses (n·16+164) µs plus 50 µs, so n=16 gives 470 µs. The AC
                        // test comes first and "ACT80" contains "AC", so it takes the AC formula.
                        if (this.m_wlanMimoSpeedOpt != 0)
                        {
                            if (senseStd.Contains("AC"))
                            {
                                instIo.Write("EVMM:TIME:SLEN {0}", (((((double)num5) * 4.0) + 64.0) * 1E-06) - x + 4E-05);
                            }
                            else if (senseStd.Contains("AX"))
                            {
                                instIo.Write("EVMM:TIME:SLEN {0}", (((((double)num5) * 16.0) + 164.0) * 1E-06) - x + 4E-05);
                            }
                            else
                            {
                                // Other standards, and speed optimisation off, use time3 + 10 µs,
                                // i.e. dwell time × averages + 20 µs.
                                instIo.Write("EVMM:TIME:SLEN {0}", time3 - x);
                            }
                        }
                        else
                        {
                            instIo.Write("EVMM:TIME:SLEN {0}", time3 - x);
                        }
                    }
                    else
                    {
                        // The single-burst capture length is acqTime + 10 µs, i.e. dwell time + 20
                        // µs; both values are logged.
                        instIo.Write("EVMMimo:EVM:MBURst 0");
                        instIo.Write("EVMM:TIME:SLEN {0}", acqTime - x);
                        Output.Log("Information", "", "WlanEVMInit acqTime= " + acqTime, "");
                        Output.Log("Information", "", "WlanEVMInit SLEN= " + (acqTime - x), "");
                    }
                    // A positive m_wlanWlanMimoMeasTime_us replaces the SLEN written above, but
                    // only outside multi-burst mode. Microseconds are converted to seconds and,
                    // when the adjust-rate option is on with a non-zero rate, divided by that
                    // rate: 500 µs with rate 2 gives 250 µs. The zero check keeps the division
                    // from running on a zero rate.
                    if ((this.m_wlanWlanMimoMeasTime_us > 0) && (this.m_wlanEvmMultiBurstDetection != 1))
                    {
                        if (this.m_wlanSubCarrierSpacingAdjustRateNew && (senseSettings.SubCarrierSpacingAdjustRate != 0.0))
                        {
                            instIo.Write("EVMM:TIME:SLEN {0}", (((double)this.m_wlanWlanMimoMeasTime_us) * 1E-06) / senseSettings.SubCarrierSpacingAdjustRate);
                            Output.Log("Information", "", "SubCarrierSpacingAdjustRate for acqTime= " + ((((double)this.m_wlanWlanMimoMeasTime_us) * 1E-06) / senseSettings.SubCarrierSpacingAdjustRate), "");
                        }
                        else
                        {
                            instIo.Write("EVMM:TIME:SLEN {0}", ((double)this.m_wlanWlanMimoMeasTime_us) * 1E-06);
                            Output.Log("Information", "", "m_wlanWlanMimoMeasTime_us acqTime= " + (((double)this.m_wlanWlanMimoMeasTime_us) * 1E-06), "");
                        }
                    }
                }
            }
            // The spectrum mask shares the EVMM capture and is switched from do_sem[0]. Nothing
            // here is sent when m_wlanDemodHasMimoSmask is false.
            if (this.m_wlanDemodHasMimoSmask)
            {
                instIo.Write("DIAG:EVMM:SEM:ENAB {0}", do_sem[0] ? 1 : 0);
                if (do_sem[0])
                {
                    SmaskResults.InitCenterFreq = senseSettings.Frequency;
                    SmaskResults.InitIsOfdm = true;
                    instIo.Write("TRIG:RFB:LEV:ABS {0}", senseSettings.TriggerLevel);
                    instIo.Write("DIAG:EVMM:SEM:WSP 1");
                    if (this.m_wlanMimoMaskMultipleAcq != 0)
                    {
                        instIo.Write("DIAG:EVMM:SEM:MACQ 1");
                    }
                    // The multi-burst filter is written again under the same rule as in the EVMM
                    // block, so the mask branch sets it even when the modulation branch did not
                    // run.
                    if (this.m_wlanMIMOMultiBurstDetection)
                    {
                        if (this.m_wlanEvmMultiBurstDetection == 1)
                        {
                            if (this.m_wlanEvmMultiBurstFilter == 1)
                            {
                                instIo.Write("EVMM:EVM:MBUR:FILT 1");
                            }
                            else
                            {
                                instIo.Write("EVMM:EVM:MBUR:FILT 0");
                            }
                            instIo.Write("EVMM:SEM:MBUR 1 ");
                            // -999 marks an unset value, which makes the delay default to -2 µs.
                            // Otherwise the configured number is sent with a "us" suffix.
                            if (this.m_wlanFtmSemTriggerDelayMimo == -999.0)
                            {
                                instIo.Write("DIAG:EVMM:SEM:TRIG:DEL -2us");
                            }
                            else
                            {
                                instIo.Write("DIAG:EVMM:SEM:TRIG:DEL " + this.m_wlanFtmSemTriggerDelayMimo + "us");
                            }
                            // An unset (-999) acquisition time falls back to the same
                            // interval-based sizes as SLEN above (178 µs for AC and 470 µs for AX
                            // with 16 intervals). A set value is sent unchanged.
                            if (this.m_wlanFtmSemAcquisitionTimeMimo == -999.0)
                            {
                                int num9 = instIo.SenseSettings.EvmMeasIntChangeFlag ? instIo.SenseSettings.EvmMeasInt : 0x10;
                                if (this.m_wlanMimoSpeedOpt != 0)
                                {
                                    if (senseStd.Contains("AC"))
                                    {
                                        instIo.Write("DIAG:EVMM:TIME:FFT {0}", (((((double)num9) * 4.0) + 64.0) * 1E-06) - x + 4E-05);
                                    }
                                    else if (senseStd.Contains("AX"))
                                    {
                                        instIo.Write("DIAG:EVMM:TIME:FFT {0}", (((((double)num9) * 16.0) + 164.0) * 1E-06) - x + 4E-05);
                                    }
                                    else
                                    {
                                        instIo.Write("DIAG:EVMM:TIME:FFT {0}", time3 - x);
                                    }
                                }
                                else
                                {
                                    instIo.Write("DIAG:EVMM:TIME:FFT {0}", time3 - x);
                                }
                            }
                            else
                            {
                                instIo.Write("DIAG:EVMM:TIME:FFT {0}", this.m_wlanFtmSemAcquisitionTimeMimo);
                            }
                        }
                        else
                        {
                            instIo.Write("EVMM:SEM:MBUR 0 ");
                            // Without multi-burst, the unset default is acqTime capped at 0.0099:
                            // a 5 ms dwell gives 0.00501, and a 20 ms dwell gives 0.0099.
                            if (this.m_wlanFtmSemAcquisitionTimeMimo == -999.0)
                            {
                                if (acqTime >= 0.0099)
                                {
                                    instIo.Write("DIAG:EVMM:TIME:FFT 0.0099");
                                }
                                else
                                {
                                    instIo.Write("DIAG:EVMM:TIME:FFT {0}", acqTime);
                                }
                            }
                            else
                            {
                                instIo.Write("DIAG:EVMM:TIME:FFT {0}", this.m_wlanFtmSemAcquisitionTimeMimo);
                            }
                        }
                    }
                }
            }
            // Time-domain signal results follow the first m_senseOFDMA flag, not the do_ofdma
            // parameter.
            if (this.m_senseOFDMA[0])
            {
                instIo.Write("EVMM:TIME:RESult:SIG 1");
            }
            else
            {
                instIo.Write("EVMM:TIME:RESult:SIG 0");
            }
            // When averagingNum is above 1 the instrument averages internally and the loop runs
            // once. A value of 1 runs one pass without averaging. Zero or a negative value skips
            // the loop, so nothing is triggered or fetched.
            int num10 = averagingNum;
            if (averagingNum > 1)
            {
                instIo.Write("EVMM:AVER ON");
                instIo.Write("EVMM:AVER:COUN {0}", averagingNum);
                num10 = 1;
            }
            for (int num11 = 1; num11 <= num10; num11++)
            {
                // Each pass starts a measurement and polls the status condition every 50 ms until
                // it reads 0 or twice m_wlantriggertimeoutlen seconds have passed. A non-numeric
                // reply makes Convert.ToInt16 throw here, outside the try below.
                instIo.Write("INIT");
                DateTime start = DateTime.Now;
                string str7 = "";
                bool flag = false;
                TimeSpan span;
                do
                {
                    Thread.Sleep(50);
                    str7 = instIo.Query("STAT:OPER:COND?");
                    if (Convert.ToInt16(str7) == 0)
                    {
                        break;
                    }
                    span = DateTime.Now.Subtract(start);
                }
                while (span.TotalSeconds <= (this.m_wlantriggertimeoutlen * 2));
                // If bit 0x20 and either bit of 0x18 are set, the measurement is aborted and the
                // code waits 5 s (0x1388 ms). It then optionally releases MIMO mode and returns,
                // which also drops all remaining passes.
                if (((Convert.ToInt16(str7) & 0x20) > 0) && ((Convert.ToInt16(str7) & 0x18) > 0))
                {
                    instIo.Write("ABOR");
                    Thread.Sleep(0x1388);
                    flag = true;
                    if (this.m_wlanMimoResync == 1)
                    {
                        this.ReleaseMimoMode(instIo, dut_index);
                    }
                    return;
                }
                // The second poll keeps the same start time, so the total wait is up to four times
                // the timeout. If the status is still non-zero, the code aborts, waits 5 s,
                // optionally releases MIMO mode and leaves the loop. Any exception in this block
                // is logged and also leaves the loop.
                try
                {
                    do
                    {
                        Thread.Sleep(50);
                        str7 = instIo.Query("STAT:OPER:COND?");
                        if (Convert.ToInt16(str7) == 0)
                        {
                            break;
                        }
                        span = DateTime.Now.Subtract(start);
                    }
                    while (span.TotalSeconds <= (this.m_wlantriggertimeoutlen * 4));
                    if (Convert.ToInt16(str7) != 0)
                    {
                        instIo.Write("ABOR");
                        Thread.Sleep(0x1388);
                        flag = true;
                        if (this.m_wlanMimoResync == 1)
                        {
                            this.ReleaseMimoMode(instIo, dut_index);
                        }
                        break;
                    }
                    // For ACT80 or AXT80 with more than one stream, the results of segments 1 and
                    // 2 are comma-joined into evmm1. Segment 1 is selected again afterwards so
                    // later fetches read it.
                    if (((senseStd == "ACT80") || (senseStd == "AXT80")) && (this.m_SenseStreamCounts[0] > 1))
                    {
                        instIo.Write("EVMM:RESult:SEGMent 1");
                        this.m_wlanSavedEvmmFetches.evmm1 = instIo.Query("FETC:EVMM?");
                        instIo.Write("EVMM:RESult:SEGMent 2");
                        WlanSavedEvmFetches fetches = this.m_wlanSavedEvmmFetches;
                        fetches.evmm1 = fetches.evmm1 + "," + instIo.Query("FETC:EVMM?");
                        instIo.Write("EVMM:RESult:SEGMent 1");
                    }
                    else
                    {
                        this.m_wlanSavedEvmmFetches.evmm1 = instIo.Query("FETC:EVMM?");
                    }
                }
                catch (Exception exception)
                {
                    if (exception.Message.StartsWith("VI_ERROR_TMO"))
                    {
                        Output.Log("Debug", "", "WlanEVMInitNoSyncReconf MIMO EVM Measurement TIMEOUT ", "");
                    }
                    else
                    {
                        Output.Log("Debug", "", "WlanEVMInitNoSyncReconf MIMO EVM Measurement " + exception.Message, "");
                    }
                    break;
                }
                // AX standards store the EVMM20 reply in evmm12; all others store EVMM12.
                this.m_wlanSavedEvmmFetches.evmm7 = instIo.Query("FETC:EVMM7?");
                if (senseStd.Contains("AX"))
                {
                    this.m_wlanSavedEvmmFetches.evmm12 = instIo.Query("FETC:EVMM20?");
                }
                else
                {
                    this.m_wlanSavedEvmmFetches.evmm12 = instIo.Query("FETC:EVMM12?");
                }
                // evmm11 is fetched only when m_wlansflenable is 1, and channel 1 is selected
                // first.
                if ((this.m_wlansflenable == 1) && !flag)
                {
                    instIo.Write("EVMM:RES:CHAN 1");
                    this.m_wlanSavedEvmmFetches.evmm11 = instIo.Query("FETC:EVMM11?");
                }
                // When the measurement offset or interval was changed, EVMM5 is fetched for each
                // stream from 1 to m_SenseStreamCounts[0] and comma-joined into evmm2. Any stream
                // with fewer than EvmMeasInt entries is padded with ", -999": EvmMeasInt 16 with
                // 12 values appends four. An empty reply splits into one entry, so it receives
                // EvmMeasInt - 1 pads.
                if (instIo.SenseSettings.EvmMeasOffsetChangeFlag || instIo.SenseSettings.EvmMeasIntChangeFlag)
                {
                    string str9 = "";
                    string[] array;
                    for (int j = 1; j <= this.m_SenseStreamCounts[0]; j++)
                    {
                        instIo.Write("EVMM:RES:STR {0}", j);
                        str9 = "";
                        str9 = instIo.Query("FETC:EVMM5?");
                        array = str9.Split(new char[] { ',' });
                        if (j == 1)
                        {
                            this.m_wlanSavedEvmmFetches.evmm2 = str9;
                            if (array.Length < instIo.SenseSettings.EvmMeasInt)
                            {
                                string padding = "";
                                for (int k = 0; k < (instIo.SenseSettings.EvmMeasInt - array.Length); k++)
                                {
                                    padding = padding + ", -999";
                                }
                                this.m_wlanSavedEvmmFetches.evmm2 = this.m_wlanSavedEvmmFetches.evmm2 + padding;
                            }
                        }
                        else
                        {
                            WlanSavedEvmFetches fetches2 = this.m_wlanSavedEvmmFetches;
                            fetches2.evmm2 = fetches2.evmm2 + "," + str9;
                            if (array.Length < instIo.SenseSettings.EvmMeasInt)
                            {
                                string padding = "";
                                for (int m = 0; m < (instIo.SenseSettings.EvmMeasInt - array.Length); m++)
                                {
                                    padding = padding + ", -999";
                                }
                                this.m_wlanSavedEvmmFetches.evmm2 = this.m_wlanSavedEvmmFetches.evmm2 + padding;
                            }
                        }
                    }
                }
                // evmm20 is fetched only when do_ofdma[0] is set.
                if (do_ofdma[0])
                {
                    this.m_wlanSavedEvmmFetches.evmm20 = instIo.Query("FETC:EVMM20?");
                }
                // WlanFetchWlanAvg receives the 1-based pass number and the member configuration
                // arrays. Its exceptions are logged, and the loop goes on to the next pass.
                try
                {
                    this.WlanFetchWlanAvg(dut_index, num11, this.m_wlanConfModulation, this.m_wlanConfigSmask, this.m_wlanConfigObw, this.m_wlanConfigPower, this.m_senseOFDMA);
                }
                catch (Exception exception2)
                {
                    Output.Log("Debug", "", "WlanEVMInitNoSyncReconf WlanFetchWlanAvg " + exception2.Message, "");
                }
            }
        }

        /// <summary>
        /// Configures every active instrument for WLAN mode, then runs one EVM measurement on the
        /// first instrument with a separate centre frequency for each of two segments. Both segment
        /// results are stored comma-joined in evmm1. No status polling or averaging happens in this
        /// path.
        /// </summary>
        private void WlanSenseInitiateWlanB20(int dut_index, bool[] do_modulation, bool[] do_sem, bool[] do_obw, bool[] do_pow)
        {
            InstIo.SenseSettings_t senseSettings = this.m_wlanSensePorts[dut_index].ActiveInsts[0].SenseSettings;
            double num = -1E-05;
            // WriteAllActiveInst sends each setup command to every active instrument. RAD:STAN
            // uses m_wlanSenseStd[0] (or m_wlanSenseStdOld), while the standard chosen below may
            // use a different index.
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("INST:SEL WLAN", new object[0]);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("RAD:STAN " + ((this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd) ? this.m_wlanSenseStd[0] : this.m_wlanSenseStdOld), new object[0]);
            // Results are always marked OFDM here, with no BG check as in the MIMO path.
            this.m_txModResults.InitIsOfdm = true;
            this.m_txModResults.InitCenterFreq = senseSettings.Frequency;
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("TRIG:VID:DEL {0}", num);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("TRIG:VID:DEL:STAT 1", new object[0]);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("TRIG:ATR:STAT 1", new object[0]);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("TRIG:ATR 5s", new object[0]);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("SENS:POW:RANG {0}", senseSettings.ReferenceLevel);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("TRIG:HOLD 10e-6", new object[0]);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("TRIG:HOLD:STAT 1", new object[0]);
            this.m_wlanSensePorts[dut_index].WriteAllActiveInst("TRIG:HOLD:TYPE BEL", new object[0]);
            this.m_wlanSavedEvmmFetches.Clear();
            List<InstIo> activeInsts = this.m_wlanSensePorts[dut_index].ActiveInsts;
            InstIo io = activeInsts[0];
            // Uses the same per-port index rule as the MIMO path: the first mapped DUT port minus
            // one, or 0 for a null list. Here that index also selects the entry of m_wlanSenseStd.
            List<int> list2 = this.m_wlanSensePorts[dut_index].ModuleIndexToDutPorts(io.ModuleIndex);
            int num2 = 0;
            if (list2 != null)
            {
                num2 = list2[0] - 1;
            }
            string senseStd;
            if (this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                senseStd = this.m_wlanSenseStd[num2];
            }
            else
            {
                senseStd = this.m_wlanSenseStdOld;
            }
            // Tracking settings are applied before the equaliser and sync commands below.
            this.ApplyTrackingForEVMWlanMode(io, senseStd, num2);
            if ((this.m_wlanEvmChanEstMethod[num2].ToUpper() == "PRE") || (this.m_wlanEvmChanEstMethod[num2].ToUpper() == "PREAMBLE"))
            {
                io.Write("CALC:EVMM:EQU:TMOD SEQ");
            }
            else
            {
                io.Write("CALC:EVMM:EQU:TMOD SDAT");
            }
            // AX standards are listed by exact name here, so an AX name outside the list gets no
            // sync command. AX follows the CFO method and the others follow the channel-estimation
            // method: "PRE" or "PREAMBLE" give PRE, anything else gives PPD.
            if ((((((((senseStd == "AC20") || (senseStd == "AC40")) || ((senseStd == "AC80") || (senseStd == "ACT80"))) || ((senseStd == "AC160") || (senseStd == "AX20"))) || ((senseStd == "AX40") || (senseStd == "AX80"))) || (((senseStd == "AXT80") || (senseStd == "AX160")) || (senseStd == "N20"))) || (senseStd == "N40")))
            {
                if (senseStd.Contains("AX"))
                {
                    if ((this.m_wlanCFOMethod[num2].ToUpper() == "PRE") || (this.m_wlanCFOMethod[num2].ToUpper() == "PREAMBLE"))
                    {
                        io.Write("EVM:FREQ:SYNC PRE");
                    }
                    else
                    {
                        io.Write("EVM:FREQ:SYNC PPD");
                    }
                }
                else if ((this.m_wlanEvmChanEstMethod[num2].ToUpper() == "PRE") || (this.m_wlanEvmChanEstMethod[num2].ToUpper() == "PREAMBLE"))
                {
                    io.Write("EVM:FREQ:SYNC PRE");
                }
                else
                {
                    io.Write("EVM:FREQ:SYNC PPD");
                }
            }
            io.Write("CONF:EVM:NDEF");
            io.Write("TRIG:EVMM:SOUR VID");
            io.Write("DIAG:EVM:SEM:ENAB 1");
            // m_senseCenterFreq needs at least two entries; each one is written to its segment
            // before INIT.
            io.Write("FREQ:CENTer:SEGM1 {0}", this.m_senseCenterFreq[0]);
            io.Write("FREQ:CENTer:SEGM2 {0}", this.m_senseCenterFreq[1]);
            io.Write("INIT");
            // The segment 1 and segment 2 replies are comma-joined, and segment 1 is selected
            // again afterwards.
            io.Write("CALC:EVM:SEGM SEGM1");
            this.m_wlanSavedEvmmFetches.evmm1 = io.Query("FETC:EVM?");
            io.Write("CALC:EVM:SEGM SEGM2");
            WlanSavedEvmFetches fetches = this.m_wlanSavedEvmmFetches;
            fetches.evmm1 = fetches.evmm1 + "," + io.Query("FETC:EVM?");
            io.Write("CALC:EVM:SEGM SEGM1");
        }

        /// <summary>
        /// PXA models always use WLAN mode; otherwise only a first stream count above one does.
        /// This overload changes no fields.
        /// </summary>
        private bool WlanSenseUseWlanMode()
        {
            if (this.m_model == InstrumentModel.PXA)
            {
                return true;
            }
            return (this.m_SenseStreamCounts[0] > 1);
        }

        /// <summary>
        /// Decides WLAN mode for one sense port and, as a side effect, sets m_useB2HWFix. The flag
        /// is true only when the first active instrument is PXA or VXTHD, g_fwVersion is at least
        /// 0x6a4, and the standard is ACT80 or AXT80. It also needs exactly one stream and a bonded
        /// port pair on a single module.
        /// </summary>
        private bool WlanSenseUseWlanMode(int dut_index)
        {
            if (this.m_model == InstrumentModel.PXA)
            {
                return true;
            }
            int activeMask = this.m_wlanSensePorts[dut_index].ActiveMask;
            // The value Num1sInMask returns for the active mask picks the branch: 2, 4, 8 or
            // anything else.
            int num2 = Num1sInMask(activeMask);
            bool sameModule = false;
            int num3 = 0;
            int num4 = 1;
            int num5 = -1;
            int num6 = -1;
            // Bits of m_sensePortBond[0] are scanned from the lowest, with num4 as the 1-based bit
            // position; the first two set bits become ports num5 and num6. Example: bond 0b0110
            // gives ports 2 and 3. sameModule is true when both ports map to the same module
            // number.
            if (num2 == 2)
            {
                for (num3 = this.m_sensePortBond[0]; num3 > 0; num3 = num3 >> 1)
                {
                    if ((num3 & 1) == 1)
                    {
                        if (num5 == -1)
                        {
                            num5 = num4;
                        }
                        else
                        {
                            num6 = num4;
                            break;
                        }
                    }
                    num4++;
                }
                int num7 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num5);
                int num8 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num6);
                if (num7 == num8)
                {
                    sameModule = true;
                }
            }
            else if (num2 == 4)
            {
                // The second group is the first of m_sensePortBond[1] or [2] that differs from
                // [0]. The first group is tested, and only if its two ports sit on different
                // modules is the second group scanned.
                num3 = this.m_sensePortBond[0];
                int num10 = this.m_sensePortBond[1];
                if (num3 == num10)
                {
                    num10 = this.m_sensePortBond[2];
                }
                while (num3 > 0)
                {
                    if ((num3 & 1) == 1)
                    {
                        if (num5 == -1)
                        {
                            num5 = num4;
                        }
                        else
                        {
                            num6 = num4;
                            break;
                        }
                    }
                    num3 = num3 >> 1;
                    num4++;
                }
                int num11 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num5);
                int num12 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num6);
                if (num11 == num12)
                {
                    sameModule = true;
                }
                else
                {
                    // Resetting the position and ports makes the second scan count bit positions
                    // from 1 again.
                    num4 = 1;
                    num5 = -1;
                    num6 = -1;
                    while (num10 > 0)
                    {
                        if ((num10 & 1) == 1)
                        {
                            if (num5 == -1)
                            {
                                num5 = num4;
                            }
                            else
                            {
                                num6 = num4;
                                break;
                            }
                        }
                        num10 = num10 >> 1;
                        num4++;
                    }
                    num11 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num5);
                    num12 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num6);
                    if (num11 == num12)
                    {
                        sameModule = true;
                    }
                }
            }
            else if (num2 == 8)
            {
                // The second group is the first of bonds 1 to 4 that differs from bond 0. The same
                // two-stage module test as in the 4 case follows.
                int num15 = this.m_sensePortBond[0];
                int num16 = this.m_sensePortBond[1];
                if (num15 == num16)
                {
                    num16 = this.m_sensePortBond[2];
                }
                if (num15 == num16)
                {
                    num16 = this.m_sensePortBond[3];
                }
                if (num15 == num16)
                {
                    num16 = this.m_sensePortBond[4];
                }
                while (num15 > 0)
                {
                    if ((num15 & 1) == 1)
                    {
                        if (num5 == -1)
                        {
                            num5 = num4;
                        }
                        else
                        {
                            num6 = num4;
                            break;
                        }
                    }
                    num15 = num15 >> 1;
                    num4++;
                }
                int num17 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num5);
                int num18 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num6);
                if (num17 == num18)
                {
                    sameModule = true;
                }
                else
                {
                    num4 = 1;
                    num5 = -1;
                    num6 = -1;
                    while (num16 > 0)
                    {
                        if ((num16 & 1) == 1)
                        {
                            if (num5 == -1)
                            {
                                num5 = num4;
                            }
                            else
                            {
                                num6 = num4;
                                break;
                            }
                        }
                        num16 = num16 >> 1;
                        num4++;
                    }
                    num17 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num5);
                    num18 = this.m_wlanSensePorts[dut_index].DutPortToModuleNum(num6);
                    if (num17 == num18)
                    {
                        sameModule = true;
                    }
                }
            }
            else
            {
                // For any other branch value num5 becomes 0, which Math.Max below turns into index
                // 0.
                num5 = 0;
            }
            string senseStd;
            // In ParamStd mode the standard is indexed by num5 - 1, the first port of the last
            // group scanned. If the first group fails and the second is 0b1100, num5 is 3 and
            // m_wlanSenseStd[2] is used. A num5 of -1 falls back to index 0.
            if (this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                if (num5 < 0)
                {
                    senseStd = this.m_wlanSenseStd[0];
                }
                else
                {
                    senseStd = this.m_wlanSenseStd[Math.Max(num5 - 1, 0)];
                }
            }
            else
            {
                senseStd = this.m_wlanSenseStdOld;
            }
            if (((this.m_wlanSensePorts[dut_index].ActiveInsts[0].ModuleType == EXMModuleType.PXA) || (this.m_wlanSensePorts[dut_index].ActiveInsts[0].ModuleType == EXMModuleType.VXTHD)) && (this.g_fwVersion >= 0x6a4))
            {
                if ((senseStd == "ACT80") || (senseStd == "AXT80"))
                {
                    if (this.m_SenseStreamCounts[0] == 1)
                    {
                        if (sameModule)
                        {
                            this.m_useB2HWFix = true;
                        }
                        else
                        {
                            this.m_useB2HWFix = false;
                        }
                    }
                    else
                    {
                        this.m_useB2HWFix = false;
                    }
                }
                else
                {
                    this.m_useB2HWFix = false;
                }
            }
            else
            {
                this.m_useB2HWFix = false;
            }
            // WLAN mode is needed when the fix flag is set or when the first NSS value or the
            // first stream count exceeds one; the PXA early return leaves m_useB2HWFix untouched.
            return (((this.m_useB2HWFix || (this.m_senseNSS[0] > 1)) || (this.m_SenseStreamCounts[0] > 1)));
        }
    }
}

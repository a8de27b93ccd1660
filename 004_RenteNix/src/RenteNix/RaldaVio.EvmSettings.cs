/*
 * Builds instrument command strings for EVM analysis and sends them through InstIo.Write, in three
 * command trees: the list-sequence WLAN tree (LSEQ), the single-analyzer EVM tree, and the MIMO
 * EVMM tree. Each writer reads settings shared by the partial class: pilot tracking, IQ
 * compensation, symbol clock compensation, smoothing, LLTF, and per-module CFO and
 * channel-estimation method strings indexed by inst.ModuleIndex. Each writer also reads the
 * per-instrument SenseSettings offset and interval flags. ApplyMeasOptions uses an
 * optionalSettings entry keyed by m_wlanSenseParameters when there is one, and otherwise writes
 * built-in timing defaults. SetMimoFlags compares the current DUT, port mask, stream count and
 * standard with those remembered from its previous call, sets senseMimoSyncReconf, and stores the
 * new values. It may then call ReleaseMimoMode, which dissolves the analyzer grouping and returns
 * each analyzer to the sequence and WLAN applications.
 */
namespace RenteNix
{
    using Agilent.Interceptor.Framework;
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Web.Script.Serialization;
    using System.Linq;

    //This section provides the custom code to modify instrument commands
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Writes nothing when std is "BG". For "AG" only the three pilot tracking commands go out.
        /// Every other standard also gets IQ compensation on two models, frequency sync, symbol
        /// clock, smoothing and LLTF settings.
        /// </summary>
        void ApplyTrackingForEVMSeqMode(InstIo inst, string std, int instNum)
        {
            if (std != "BG")
            {
                inst.Write("CALC:LSEQ:WLAN:EVM:PIL:TRAC:TIM " + m_wlanevmPilotTracking_Timing);
                inst.Write("CALC:LSEQ:WLAN:EVM:PIL:TRAC:PHAS " + m_wlanevmPilotTracking_Phase);
                inst.Write("CALC:LSEQ:WLAN:EVM:PIL:TRAC:AMPL " + m_wlanevmPilotTracking_Amp);
                // "AG" stops here, after pilot tracking, so everything below applies only to
                // standards that are neither "BG" nor "AG".
                if (std != "AG")
                {
                    // Only these two models receive a compensation command. Other models get no
                    // write, so their current compensation state stays as it is.
                    if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.VXT)
                    {
                        // IQ Compensation setting
                        if (m_wlanevmIqCompensation == 1)
                            inst.Write("LSEQ:WLAN:EVM:COMP " + "ON");
                        else
                            inst.Write("LSEQ:WLAN:EVM:COMP " + "OFF");
                    }
                    // Standards containing "AX" take the method from m_wlanCFOMethod, and all
                    // others from m_wlanEvmChanEstMethod. Both arrays are indexed by
                    // inst.ModuleIndex, so each needs an entry for that module. Contains is an
                    // ordinal, case-sensitive substring test: "FULL_PACKET" selects PPD, while
                    // "ppd" or an empty string selects PRE.
                    if (std.Contains("AX"))
                    {
                        if (m_wlanCFOMethod[inst.ModuleIndex].Contains("PPD") || m_wlanCFOMethod[inst.ModuleIndex].Contains("FULL"))
                            inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PPD");
                        else
                            inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PRE");
                    }
                    else
                    {
                        if (m_wlanEvmChanEstMethod[inst.ModuleIndex].Contains("PPD") || m_wlanEvmChanEstMethod[inst.ModuleIndex].Contains("FULL"))
                            inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PPD");
                        else
                            inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PRE");
                    }

                    // SYMBOL CLOCK COMP
                    if (m_wlanSymbolClockComp != 0)
                        inst.Write(":CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 1");

                    // Smoothing is on only when the setting is exactly 1, and any other value,
                    // such as 2 or -1, turns it off. The length is sent only after smoothing has
                    // been switched on.
                    if (m_wlanEqSmoothing == 1)
                    {
                        inst.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 1");
                        inst.Write(":CALC:LSEQ:WLAN:EVM:SMEQ:LENG " + m_wlanEqSmoothinglen);
                    }
                    else
                        inst.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 0");

                    // EVM Equalizer Use LLTF
                    if (m_wlanEqUseLLTF == 0)
                        inst.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 0");
                    else
                        inst.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 1");
                }
            }
        }
        /// <summary>
        /// Sends the same commands as the AX path of ApplyTrackingForEVMSeqMode, but with no
        /// standard check. Pilot tracking, compensation, frequency sync, symbol clock, smoothing
        /// and LLTF are always written, and frequency sync always follows the CFO method.
        /// </summary>
        void ApplyTrackingForEVMSeqModeFor11ax(InstIo inst, int instNum)
        {            
            inst.Write("CALC:LSEQ:WLAN:EVM:PIL:TRAC:TIM " + m_wlanevmPilotTracking_Timing);
            inst.Write("CALC:LSEQ:WLAN:EVM:PIL:TRAC:PHAS " + m_wlanevmPilotTracking_Phase);
            inst.Write("CALC:LSEQ:WLAN:EVM:PIL:TRAC:AMPL " + m_wlanevmPilotTracking_Amp);
            if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.VXT)
            {
                // IQ Compensation setting
                if (m_wlanevmIqCompensation == 1)
                    inst.Write("LSEQ:WLAN:EVM:COMP " + "ON");
                else
                    inst.Write("LSEQ:WLAN:EVM:COMP " + "OFF");
            }
            // Uses the same case-sensitive substring rule as the sequence-mode writer: PPD or FULL
            // anywhere in the string selects PPD, and anything else selects PRE.
            if (m_wlanCFOMethod[inst.ModuleIndex].Contains("PPD") || m_wlanCFOMethod[inst.ModuleIndex].Contains("FULL"))
                inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PPD");
            else
                inst.Write("LSEQ:WLAN:EVM:FREQ:SYNC PRE");

            // SYMBOL CLOCK COMP
            if (m_wlanSymbolClockComp != 0)
                inst.Write(":CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 1");

            if (m_wlanEqSmoothing == 1)
            {
                inst.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 1");
                inst.Write(":CALC:LSEQ:WLAN:EVM:SMEQ:LENG " + m_wlanEqSmoothinglen);
            }
            else
                inst.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 0");

            // EVM Equalizer Use LLTF
            if (m_wlanEqUseLLTF == 0)
                inst.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 0");
            else
                inst.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 1");
        }
        /// <summary>
        /// Writes to the single-analyzer EVM tree instead of LSEQ, and only for standards other
        /// than "BG". The symbol clock write near the end of this block comes after the one below,
        /// so a nonzero m_wlanSymbolClockComp leaves clock compensation on even when both flags are
        /// clear.
        /// </summary>
        void ApplyTrackingForEVMWlanMode(InstIo inst, string std, int instNum)
        {
            if (std != "BG")
            {
                // Tracking Setting
                inst.Write("CALC:EVM:PIL:TRAC:TIM " + m_wlanevmPilotTracking_Timing);
                inst.Write("CALC:EVM:PIL:TRAC:PHAS " + m_wlanevmPilotTracking_Phase);
                inst.Write("CALC:EVM:PIL:TRAC:AMPL " + m_wlanevmPilotTracking_Amp);

                // Clock compensation is switched on when either a custom offset or a custom
                // interval is in effect, and switched off otherwise.
                if (inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag)
                {
                    inst.Write(":CALC:EVM:SYMB:CLOC:COMP 1");
                }
                else
                {
                    inst.Write(":CALC:EVM:SYMB:CLOC:COMP 0");
                }

                // The result maximum is set to interval plus offset. Example: interval 100 and
                // offset 20 write RES:MAX 120 and OFFS 20. Without the flag, the offset is written
                // as 0 explicitly.
                if (inst.SenseSettings.EvmMeasOffsetChangeFlag)
                {
                    inst.Write("EVM:TIME:RES:MAX {0}", inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset);
                    inst.Write("EVM:TIME:OFFS {0}", inst.SenseSettings.EvmMeasOffset);
                }
                else
                {
                    inst.Write("EVM:TIME:OFFS 0");
                }

                // The defaults in the else branch are written after the offset block. When only
                // the offset flag is set, RES:MAX therefore ends at 16, not at interval plus
                // offset. The interval is also set to 16.
                if (inst.SenseSettings.EvmMeasIntChangeFlag)
                {
                    inst.Write("EVM:TIME:RES:AUTO ON");
                    inst.Write("EVM:TIME:INT {0}", inst.SenseSettings.EvmMeasInt);
                }
                else
                {
                    inst.Write("EVM:TIME:RES:MAX 16");
                    inst.Write("EVM:TIME:RES:AUTO ON");
                    inst.Write("EVM:TIME:INT 16");
                }
                // Within this non-"BG" block, EVM:COMP ON is written only when the compensation
                // setting is exactly 1. Any other value sends no compensation command.
                if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.VXT)
                {
                    // IQ Compensation setting
                    if (std == "BG")
                    {
                        inst.Write("EVM:COMP OFF");
                    }
                    else
                        if (m_wlanevmIqCompensation == 1)
                        inst.Write("EVM:COMP ON");
                }

                //m_wlanevmFreqSync settings
                //0 = PREAMBLE
                //1 = PILOT
                //2 = FULL                    
                if (m_wlanevmFreqSync_setting_active)
                {
                    // An explicit sync setting takes precedence over the method strings: 2 gives
                    // PPD, 1 gives PPIL, and any other value, including a negative one, gives PRE.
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
                    // Here the method must be exactly PRE or PREAMBLE, ignoring case, to select
                    // PRE; any other text, empty included, selects PPD. These writes use the EVM
                    // command prefix.
                    if (std.Contains("AX"))
                    {
                        // Example: "preamble" matches after ToUpper and selects PRE. "PRE " with a
                        // trailing space does not match and selects PPD.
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

                // SYMBOL CLOCK COMP
                
                    if (m_wlanSymbolClockComp != 0)
                    inst.Write(":CALC:EVM:SYMB:CLOC:COMP 1");
            }
        }
        /// <summary>
        /// Mirrors ApplyTrackingForEVMWlanMode on the EVMM tree, but it has no standard gate and no
        /// model check for IQ compensation. It also folds m_wlanSymbolClockComp into the single
        /// clock compensation decision, and its default result maximum is 60, not 16.
        /// </summary>
        void ApplySettingsForMIMOEVM(InstIo inst, string std, int instNum)
        {
            // Tracking Setting
            inst.Write("CALC:EVMM:PIL:TRAC:TIM " + m_wlanevmPilotTracking_Timing);
            inst.Write("CALC:EVMM:PIL:TRAC:PHAS " + m_wlanevmPilotTracking_Phase);
            inst.Write("CALC:EVMM:PIL:TRAC:AMPL " + m_wlanevmPilotTracking_Amp);

            // Any one of the three conditions is enough to write clock compensation 1. Only when
            // all three are false is 0 written.
            if (inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag || m_wlanSymbolClockComp != 0)
            {
                inst.Write(":CALC:EVMM:SYMB:CLOC:COMP 1");
            }
            else
            {
                inst.Write(":CALC:EVMM:SYMB:CLOC:COMP 0");
            }

            // Example: interval 200 and offset 40 write RES:MAX 240 and OFFS 40. When the interval
            // flag is clear, the later default block replaces that maximum with 60.
            if (inst.SenseSettings.EvmMeasOffsetChangeFlag)
            {
                inst.Write("EVMM:TIME:RES:MAX {0}", inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset);
                inst.Write("EVMM:TIME:OFFS {0}", inst.SenseSettings.EvmMeasOffset);
            }
            else
            {
                inst.Write("EVMM:TIME:OFFS 0");
            }

            // Without a custom interval, the interval is fixed at 16 with automatic result length
            // on.
            if (inst.SenseSettings.EvmMeasIntChangeFlag)
            {
                inst.Write("EVMM:TIME:RES:AUTO ON");
                inst.Write("EVMM:TIME:INT {0}", inst.SenseSettings.EvmMeasInt);
            }
            else
            {
                inst.Write("EVMM:TIME:RES:MAX 60");
                inst.Write("EVMM:TIME:RES:AUTO ON");
                inst.Write("EVMM:TIME:INT 16");
            }

            // IQ Compensation setting
            if (std == "BG")
            {
                // "BG" always gets compensation off. Other standards get ON only when the setting
                // is exactly 1, and otherwise no command is sent.
                inst.Write("EVMM:COMP OFF");
            }
            else
                if (m_wlanevmIqCompensation == 1)
                inst.Write("EVMM:COMP ON");

            //m_wlanevmFreqSync settings
            //0 = PREAMBLE
            //1 = PILOT
            //2 = FULL                 
            if (m_wlanevmFreqSync_setting_active)
            {
                if (m_wlanevmFreqSync == 2)
                {
                    inst.Write(":EVMM:FREQ:SYNC PPD");
                }
                else if (m_wlanevmFreqSync == 1)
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
                // Same exact-match rule as the single-analyzer writer: PRE or PREAMBLE, in any
                // case, selects PRE, and any other text, empty included, selects PPD.
                if (std.Contains("AX"))
                {
                    if (m_wlanCFOMethod[inst.ModuleIndex].ToUpper() == "PRE" || m_wlanCFOMethod[inst.ModuleIndex].ToUpper() == "PREAMBLE")
                    {
                        inst.Write("EVMM:FREQ:SYNC PRE");
                    }
                    else
                    {
                        inst.Write("EVMM:FREQ:SYNC PPD");
                    }
                }
                else
                {
                    if (m_wlanEvmChanEstMethod[inst.ModuleIndex].ToUpper() == "PRE" || m_wlanEvmChanEstMethod[inst.ModuleIndex].ToUpper() == "PREAMBLE")
                    {
                        inst.Write("EVMM:FREQ:SYNC PRE");
                    }
                    else
                    {
                        inst.Write("EVMM:FREQ:SYNC PPD");
                    }
                }
                
            }
        }

        /// <summary>
        /// There are two paths. Without an optionalSettings entry, built-in defaults are written
        /// and the method returns early. With an entry, the override's timing is used unless a
        /// custom interval is flagged. bw is in hertz and is compared exactly with 5000000 and
        /// 10000000.
        /// </summary>
        void ApplyMeasOptions(InstIo inst, string std, double bw)
        {
            // The subcarrier spacing sent below is this value divided by 4 (78.125 kHz) or by 2
            // (156.25 kHz), or used undivided (312.5 kHz) for N20 on the override path. The double
            // is concatenated into the command text.
            double ehtPreambleScs = 312.5; //kHz
            SettingsOverride settings;
            if (optionalSettings.ContainsKey(m_wlanSenseParameters))
            {
                settings = optionalSettings[m_wlanSenseParameters];
            }
            else
            {
                // "BG" gets fixed timing: a 1 ms search length, interval 2794 and offset 22. The
                // result length is 2816, which is 2794 + 22, so the whole offset interval fits.
                if (std == "BG")
                {
                    inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 1e-3");
                    inst.Write("LSEQ:WLAN:EVM:TIME:INT 2794");
                    inst.Write("LSEQ:WLAN:EVM:TIME:OFFS 22");
                    inst.Write("LSEQ:WLAN:EVM:TIME:RESult:LENG 2816");
                    inst.Write("LSEQ:WLAN:EVM:TIME:RESult:AUTO 1");

                    // Filter text is tested with case-sensitive substrings, in order. Text
                    // containing "none" gives a rectangular reference with no alpha, and "gaus"
                    // gives a Gaussian reference. Anything else, including empty text, gives an RC
                    // reference with an RRC measurement filter. Text containing both substrings
                    // takes the "none" branch.
                    if (m_wlan11bFilterType.Contains("none"))
                    {
                        inst.Write("LSEQ:WLAN:EVM:FILT:REF:TYPE RECT");
                        inst.Write("LSEQ:WLAN:EVM:FILT:MEAS:TYPE NONE");
                    }
                    else if (m_wlan11bFilterType.Contains("gaus"))
                    {
                        inst.Write("LSEQ:WLAN:EVM:FILT:REF:TYPE GAUS");
                        inst.Write("LSEQ:WLAN:EVM:FILT:MEAS:TYPE NONE");
                        inst.Write("LSEQ:WLAN:EVM:FILT:ALPH " + m_wlan11bfilterAlpha);
                    }
                    else
                    {
                        inst.Write("LSEQ:WLAN:EVM:FILT:REF:TYPE RC");
                        inst.Write("LSEQ:WLAN:EVM:FILT:MEAS:TYPE RRC");
                        inst.Write("LSEQ:WLAN:EVM:FILT:ALPH " + m_wlan11bfilterAlpha);
                    }

                    // Equalizer value 0 means something different here. For "1999", 0 or a
                    // negative value turns the equalizer off. For other standards only a negative
                    // value turns it off, and 0 selects a length of 5 with the equalizer on.
                    if (m_wlan11bEvmStandard.Equals("1999"))
                    {
                        if (m_wlan11bEq > 0)
                        {
                            inst.Write("LSEQ:WLAN:EVM:EQU:LENG " + m_wlan11bEq);
                            inst.Write("LSEQ:WLAN:EVM:EQU ON");
                        }
                        else
                        {
                            inst.Write("LSEQ:WLAN:EVM:EQU OFF");
                        }
                    }
                    else //2005 or 2007 or 2012
                    {
                        if (m_wlan11bEq > 0)
                        {
                            inst.Write("LSEQ:WLAN:EVM:EQU:LENG " + m_wlan11bEq);
                            inst.Write("LSEQ:WLAN:EVM:EQU ON");
                        }
                        else if (m_wlan11bEq < 0)
                        {
                            inst.Write("LSEQ:WLAN:EVM:EQU OFF");
                        }
                        else
                        {
                            inst.Write("LSEQ:WLAN:EVM:EQU:LENG 5");
                            inst.Write("LSEQ:WLAN:EVM:EQU ON");
                        }
                    }
                }
                else
                {
                    // On the default path, a nonzero m_wlanSymbolClockComp also switches clock
                    // compensation on.
                    if (inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag || m_wlanSymbolClockComp != 0)
                    {
                        inst.Write("CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 1");
                    }
                    else
                    {
                        inst.Write("CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 0");
                    }
                    // Result maximum examples: interval 500 with offset 0 gives 500, interval 500
                    // with offset 100 gives 1000, and interval 900 with offset 200 gives 1100. The
                    // offset command itself is always written as 0 on this path.
                    if (inst.SenseSettings.EvmMeasOffsetChangeFlag)
                    {
                        if ((inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset) <= 1000)
                        {
                            if (inst.SenseSettings.EvmMeasOffset == 0)
                                inst.Write("LSEQ:WLAN:EVM:TIME:RESult:MAX {0}", inst.SenseSettings.EvmMeasInt);
                            else
                                inst.Write("LSEQ:WLAN:EVM:TIME:RESult:MAX 1000");
                        }
                        else
                            inst.Write("LSEQ:WLAN:EVM:TIME:RESult:MAX {0}", inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset);
                        inst.Write("LSEQ:WLAN:EVM:TIME:OFFS 0");
                    }
                    else
                    {
                        inst.Write("LSEQ:WLAN:EVM:TIME:OFFS 0");
                    }

                    // Two interval writes follow each other, and the second one decides the value.
                    // With interval plus offset at or below 1000 the interval ends at 1000;
                    // otherwise it ends at the sum. Example: interval 800 and offset 300 end at
                    // 1100.
                    if (inst.SenseSettings.EvmMeasIntChangeFlag)
                    {
                        inst.Write("LSEQ:WLAN:EVM:TIME:RESult:AUTO ON");
                        if (inst.SenseSettings.EvmMeasOffset == 0)
                            inst.Write("LSEQ:WLAN:EVM:TIME:INT {0}", inst.SenseSettings.EvmMeasInt);
                        else
                            inst.Write("LSEQ:WLAN:EVM:TIME:INT 1000");
                        if ((inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset) <= 1000)
                            inst.Write("LSEQ:WLAN:EVM:TIME:INT 1000");
                        else
                            inst.Write("LSEQ:WLAN:EVM:TIME:INT {0}", inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset);
                        // The narrow cases are N5, N10, or AG at exactly 5 MHz or 10 MHz. They get
                        // a 15 ms search length and reduced subcarrier spacing: 78.125 kHz for N5
                        // and AG at 5 MHz, and 156.25 kHz for N10 and AG at 10 MHz. N5 and N10 use
                        // the N20 command tree. All other cases get 5 ms.
                        if ((std == "N5") || (std == "N10") || ((std == "AG") && ((bw == 5000000) || (bw == 10000000))))
                        {
                            inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 15e-3");
                            if (std == "N5")
                                inst.Write("LSEQ:WLAN:DEM:N20:SUBC:SPAC " + (ehtPreambleScs / 4) + " kHz");
                            else if (std == "N10")
                                inst.Write("LSEQ:WLAN:DEM:N20:SUBC:SPAC " + (ehtPreambleScs / 2) + " kHz");
                            else if ((std == "AG") && (bw == 5000000))
                                inst.Write("LSEQ:WLAN:DEM:AG:SUBC:SPAC " + (ehtPreambleScs / 4) + " kHz");
                            else if ((std == "AG") && (bw == 10000000))
                                inst.Write("LSEQ:WLAN:DEM:AG:SUBC:SPAC " + (ehtPreambleScs / 2) + " kHz");
                        }
                        else
                        {
                            inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 5e-3");
                        }
                    }
                    else
                    {
                        // Without a custom interval, the result maximum and interval are both 16.
                        // The narrow-bandwidth search length and spacing rules are the same as
                        // above.
                        inst.Write("LSEQ:WLAN:EVM:TIME:RESult:MAX 16");
                        inst.Write("LSEQ:WLAN:EVM:TIME:RESult:AUTO ON");
                        inst.Write("LSEQ:WLAN:EVM:TIME:INT 16");
                        if ((std == "N5") || (std == "N10") || ((std == "AG") && ((bw == 5000000) || (bw == 10000000))))
                        {
                            inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 15e-3");
                            if (std == "N5")
                                inst.Write("LSEQ:WLAN:DEM:N20:SUBC:SPAC " + (ehtPreambleScs / 4) + " kHz");
                            else if (std == "N10")
                                inst.Write("LSEQ:WLAN:DEM:N20:SUBC:SPAC " + (ehtPreambleScs / 2) + " kHz");
                            else if ((std == "AG") && (bw == 5000000))
                                inst.Write("LSEQ:WLAN:DEM:AG:SUBC:SPAC " + (ehtPreambleScs / 4) + " kHz");
                            else if ((std == "AG") && (bw == 10000000))
                                inst.Write("LSEQ:WLAN:DEM:AG:SUBC:SPAC " + (ehtPreambleScs / 2) + " kHz");
                        }
                        else
                            inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 5e-3");
                    }
                }
                // This return keeps the default path out of the override code below. Because
                // settings is assigned only on the override path, the code after this point can
                // read it.
                return;
            }

            // On the override path, clock compensation is not written for the EXM model. The
            // decision uses only the two flags, and m_wlanSymbolClockComp is not considered.
            if (m_model != InstrumentModel.EXM)
            {
                if (inst.SenseSettings.EvmMeasOffsetChangeFlag || inst.SenseSettings.EvmMeasIntChangeFlag)
                {
                    inst.Write("CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 1");
                }
                else
                {
                    inst.Write("CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 0");
                }
            }

            // Unlike the default path, the flagged offset is passed through as written, and the
            // result maximum is interval plus offset. Example: 100 and 20 give 120.
            if (inst.SenseSettings.EvmMeasOffsetChangeFlag)
            {
                inst.Write("LSEQ:WLAN:EVM:TIME:RESult:MAX {0}", inst.SenseSettings.EvmMeasInt + inst.SenseSettings.EvmMeasOffset);
                inst.Write("LSEQ:WLAN:EVM:TIME:OFFS {0}", inst.SenseSettings.EvmMeasOffset);
            }
            else
            {
                inst.Write("LSEQ:WLAN:EVM:TIME:OFFS 0");
            }

            // A custom interval replaces all of the override's timing values. Only N5, N10 and N20
            // get a subcarrier spacing here, and bw is not examined, so AG at 5 MHz or 10 MHz
            // keeps a 5 ms search length.
            if (inst.SenseSettings.EvmMeasIntChangeFlag)
            {
                inst.Write("LSEQ:WLAN:EVM:TIME:RESult:AUTO ON");
                inst.Write("LSEQ:WLAN:EVM:TIME:INT {0}", inst.SenseSettings.EvmMeasInt);
                if (std == "N5")
                {
                    inst.Write("LSEQ:WLAN:DEM:N20:SUBC:SPAC " + (ehtPreambleScs / 4) + " kHz");
                    inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 15e-3");
                }
                else if (std == "N10")
                {
                    inst.Write("LSEQ:WLAN:DEM:N20:SUBC:SPAC " + (ehtPreambleScs / 2) + " kHz");
                    inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 15e-3");
                }
                else if (std == "N20")
                {
                    inst.Write("LSEQ:WLAN:DEM:N20:SUBC:SPAC " + ehtPreambleScs + " kHz");
                    inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 5e-3");
                }
                else
                {
                    inst.Write("LSEQ:WLAN:EVM:TIME:SLEN 5e-3");
                }
            }
            else
            {
                // These five values are concatenated as stored. When the offset flag is set, the
                // offset written just above is replaced here by ModAnalysisMeasOffset.
                inst.Write("LSEQ:WLAN:EVM:TIME:SLEN " + settings.ModAnalysisSearchLength);
                inst.Write("LSEQ:WLAN:EVM:TIME:INT " + settings.ModAnalysisMeasInterval);
                inst.Write("LSEQ:WLAN:EVM:TIME:OFFS " + settings.ModAnalysisMeasOffset);
                inst.Write("LSEQ:WLAN:EVM:TIME:RESult:AUTO " + settings.ModAnalysisResultLengthState);
                inst.Write("LSEQ:WLAN:EVM:TIME:RESult:LENG " + settings.ModAnalysisResultLength);
            }
        }
        //////for sense multistation, update current and previous DUT and port settings, decide if it's syncReconf
        void SetMimoFlags(int pmasIndex, int dut_port_mask, int numberStreams, string std)
        {
            // A resync is skipped only in one case: DUT index, port mask, stream count and
            // standard all equal the previous call, MIMO is active, the stream count is 8 or 6,
            // and the method is ParamStd. Example: the same configuration with 4 streams still
            // sets senseMimoSyncReconf to true.
            if ((pmasIndex == dutIndex_old) && (dut_port_mask == dut_port_mask_old) && (numberStreams == nStreams_old) && (std == std_old) && (senseMimoActive == true))
            {
                if ((numberStreams == 8) || (numberStreams == 6))
                {                    
                    if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
                    {
                        senseMimoSyncReconf = false;
                    }
                    else
                    {
                        senseMimoSyncReconf = true;
                    }
                }
                else
                {
                    senseMimoSyncReconf = true;
                }
            }
            else
            {
                senseMimoSyncReconf = true;
            }
            // The current values are stored after the decision, whatever it was, so the next call
            // compares against this call's configuration.
            dutIndex_old = pmasIndex;
            dut_port_mask_old = dut_port_mask;
            nStreams_old = numberStreams;
            std_old = std;
            // The release goes through the first active instrument of port pmasIndex, so that port
            // needs at least one active instrument. It happens only when MIMO is active, a resync
            // was decided, and m_wlanMimoResync is exactly 1.
            if ((senseMimoActive == true) && (senseMimoSyncReconf == true) && (m_wlanMimoResync == 1))
            {
                ReleaseMimoMode(m_wlanSensePorts[pmasIndex].ActiveInsts[0], pmasIndex);
            }
        }
        /// <summary>
        /// Does anything only when the given instrument's module index is 0 or 4; otherwise
        /// senseMimoActive keeps its value. senseMimoActive is cleared only after every step has
        /// succeeded.
        /// </summary>
        void ReleaseMimoMode(InstIo MasterMIMOAnalyzerInst, int dut_index)
        {
            try
            {
                if ((MasterMIMOAnalyzerInst.ModuleIndex == 0) || (MasterMIMOAnalyzerInst.ModuleIndex == 4))
                {
                    MasterMIMOAnalyzerInst.Write("SYST:COMM:ANAL:DEL:ALL");
                    // Query waits for the release reply. The fixed delay then runs before any
                    // analyzer is switched back.
                    MasterMIMOAnalyzerInst.Query("SYST:COMM:ANAL:REL:WCOM?");
                    Thread.Sleep(m_AnaylzerRemotesyncDelayMs);
                    // Every active analyzer of this DUT port is returned to the sequence analyzer
                    // application, with WLAN selected, by two semicolon-separated commands in one
                    // write.
                    foreach (InstIo anaylzer in m_wlanSensePorts[dut_index].ActiveInsts)
                    {
                        anaylzer.Write("INST:SEL SEQAN;SEL WLAN");
                    }
                    senseMimoActive = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, so the caller gets no signal of failure, and
                // senseMimoActive stays true when a step throws.
                Output.Log("Debug", "", "WlanEVMInitNoSyncReconf MIMO EVM Measurement " + ex.Message, "");
            }
        }
    }
}

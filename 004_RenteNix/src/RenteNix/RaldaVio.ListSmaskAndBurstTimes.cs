/*
 * Builds instrument commands and timing values for WLAN list-mode tests.
 * WlanListModeConfigureSmaskCenter picks spectral-mask offset segments for a standard string and
 * frequency band, and records the range count and the symmetric mask span in m_smaskResults. It
 * then writes the segments to the instrument through InstIo as "LSEQ:WLAN:SEM:..." commands. The
 * WlanBurstTime11a, 11b and 11n methods estimate a burst length in microseconds from rate and
 * payload. WlanStdRateToBurstTime chooses one of those formulas, or a fixed table picked by
 * m_wlandutPayloadLen, caps the result at 5000 µs and returns seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Web.Script.Serialization;
using System.Security.Cryptography;

using Agilent.Interceptor.Framework;	// Input,Output


namespace RenteNix
{
    // RaldaVio class implements the InterceptorBehavior.
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// List mode WLAN Spectral Mask Center Configuration
        /// </summary>
        /// <param name="inst">InstIo Class: Execute common SCPI commands</param>
        /// <param name="std">Interface Standard, Ex:- 'BG'</param>
        /// <param name="freqchannelIdx">Freq Channel band index</param>
        private void WlanListModeConfigureSmaskCenter(InstIo inst, string std, int freqchannelIdx = 0)
        {
            // Prefix shared by every command this method writes, so each one is addressed to the
            // list-sequence WLAN spectral-emission-mask settings.
            string scpist = "LSEQ:WLAN:";
            // The four arrays start empty and every switch case replaces them. Entry i of each
            // array describes one offset segment: its start frequency, its stop frequency, and its
            // relative power limits at the start and at the stop.
            double[] freq_start = new double[] { };
            double[] freq_stop = new double[] { };
            double[] powa_start = new double[] { };
            double[] powa_stop = new double[] { };
            string enabl = "";
            // Six relative-test entries, sent as the TEST list for every standard, including BG,
            // which defines only three segments.
            string bw = "REL,REL,REL,REL,REL,REL";
            Output.Log("INFO", "", "WLAN_LM_Standard:  " + std, "");
            // m_WlanFreqChannelBand is indexed by freqchannelIdx. The same band value then picks
            // the power limits inside most cases below.
            Output.Log("INFO", "", "WLAN_LM_Freq_Channel:  " + m_WlanFreqChannelBand[freqchannelIdx], "");
            // Strings that match no case fall through to the default layout, so an unknown
            // standard still produces a full command set rather than failing.
            switch (std)
            {
                case "BG":
                    // BG has three contiguous segments (0–11, 11–22 and 22–25 MHz) with flat
                    // limits of 0, -30 and -50.
                    freq_start = new double[] { 0e6, 11e6, 22e6, };
                    freq_stop = new double[] { 11e6, 22e6, 25e6, };
                    powa_start = new double[] { 0, -30, -50, };
                    powa_stop = new double[] { 0, -30, -50, };
                    // Six comma-separated flags, one per instrument range slot. Only the first
                    // three are on, matching BG's three segments.
                    enabl = "1,1,1,0,0,0";
                    // NumRanges is twice the segment count: 6 for BG's three segments and 10 for
                    // the five-segment layouts below.
                    m_smaskResults.NumRanges = 6;
                    break;

                case "AG":
                case "AC20":
                    // The 5 GHz branch and the branch for any other band hold the same values.
                    // Only the 2.4 GHz branch differs: its last two power limits drop to -45
                    // instead of -40.
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        freq_start = new double[] { 0e6, 9e6, 11e6, 20e6, 30e6, };
                        // The outermost stop is extended by m_wlanSemSpanOffset20, scaled from MHz
                        // to Hz. An offset of 2 gives 34e6 + 2e6 = 36e6, which also widens the
                        // mask span set after the switch.
                        freq_stop = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };

                    }
                    else if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz)  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 9e6, 11e6, 20e6, 30e6, };
                        freq_stop = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -45 };
                        powa_stop = new double[] { 0, -20, -28, -45, -45 };
                    }
                    else
                    {
                        freq_start = new double[] { 0e6, 9e6, 11e6, 20e6, 30e6, };
                        freq_stop = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    // Five flags on and the sixth off, matching the five segments defined in each
                    // branch above.
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                // N20 uses the same layout and limits as AG and AC20, including the 2.4 GHz -45
                // variant.
                case "N20":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        freq_start = new double[] { 0e6, 9e6, 11e6, 20e6, 30e6, };
                        freq_stop = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz)  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 9e6, 11e6, 20e6, 30e6, };
                        freq_stop = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -45 };
                        powa_stop = new double[] { 0, -20, -28, -45, -45 };

                    }//2.4
                    else
                    {
                        freq_start = new double[] { 0e6, 9e6, 11e6, 20e6, 30e6, };
                        freq_stop = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                // N40 doubles the 20 MHz boundaries: the ramp runs from 19 to 21 MHz and the outer
                // stop is 65 MHz plus m_wlanSemSpanOffset40.
                case "N40":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        // Limits drop from 0 to -20 across 19–21 MHz, then to -28 by 40 MHz and
                        // -40 by 60 MHz, and stay flat to the outer stop.
                        freq_start = new double[] { 0e6, 19e6, 21e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz)  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 19e6, 21e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -45 };
                        powa_stop = new double[] { 0, -20, -28, -45, -45 };

                    }//2.4
                    else
                    {
                        freq_start = new double[] { 0e6, 19e6, 21e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                // AC40 repeats the N40 layout exactly, with the same band branches.
                case "AC40":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        freq_start = new double[] { 0e6, 19e6, 21e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz)  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 19e6, 21e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -45 };
                        powa_stop = new double[] { 0, -20, -28, -45, -45 };

                    }//2.4
                    else
                    {
                        freq_start = new double[] { 0e6, 19e6, 21e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                // AC80 and ACT80 share one layout, with boundaries at 39, 41, 80 and 120 MHz and
                // an outer stop of 125 MHz plus m_wlanSemSpanOffset80.
                case "AC80":
                case "ACT80":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        freq_start = new double[] { 0e6, 39e6, 41e6, 80e6, 120e6, };
                        freq_stop = new double[] { 39e6, 41e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz)  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 39e6, 41e6, 80e6, 120e6, };
                        freq_stop = new double[] { 39e6, 41e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -45 };
                        powa_stop = new double[] { 0, -20, -28, -45, -45 };

                    }//2.4
                    else
                    {
                        freq_start = new double[] { 0e6, 39e6, 41e6, 80e6, 120e6, };
                        freq_stop = new double[] { 39e6, 41e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                // AC160 scales the pattern again (79, 81, 160 and 240 MHz). The outer stop is 250
                // MHz plus m_wlanSemSpanOffset160.
                case "AC160":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        freq_start = new double[] { 0e6, 79e6, 81e6, 160e6, 240e6, };
                        freq_stop = new double[] { 79e6, 81e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz)  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 79e6, 81e6, 160e6, 240e6, };
                        freq_stop = new double[] { 79e6, 81e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -45 };
                        powa_stop = new double[] { 0, -20, -28, -45, -45 };

                    }//2.4
                    else
                    {
                        freq_start = new double[] { 0e6, 79e6, 81e6, 160e6, 240e6, };
                        freq_stop = new double[] { 79e6, 81e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                // The AX cases test only for 5 GHz and send every other band to the else branch.
                // Both branches carry identical values with -40 at the far edge, so the band does
                // not change the AX result.
                case "AX20":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        // The first transition for AX20 is narrower than for AC20: 9.75–10.25 MHz
                        // instead of 9–11 MHz.
                        freq_start = new double[] { 0e6, 9.75e6, 10.25e6, 20e6, 30e6, };
                        freq_stop = new double[] { 9.75e6, 10.25e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 9.75e6, 10.25e6, 20e6, 30e6, };
                        freq_stop = new double[] { 9.75e6, 10.25e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };

                    }//2.4
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                case "AX40":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        // AX40 narrows the transition to 19.5–20.5 MHz and uses
                        // m_wlanSemSpanOffset40 on the outer stop.
                        freq_start = new double[] { 0e6, 19.5e6, 20.5e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19.5e6, 20.5e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 19.5e6, 20.5e6, 40e6, 60e6, };
                        freq_stop = new double[] { 19.5e6, 20.5e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };

                    }//2.4
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                case "AX80":
                // AX80 and AXT80 share one layout, with a transition at 39.5–40.5 MHz.
                case "AXT80":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        freq_start = new double[] { 0e6, 39.5e6, 40.5e6, 80e6, 120e6, };
                        freq_stop = new double[] { 39.5e6, 40.5e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 39.5e6, 40.5e6, 80e6, 120e6, };
                        freq_stop = new double[] { 39.5e6, 40.5e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };

                    }//2.4
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                case "AX160":
                    if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                    {
                        // AX160 places its transition at 79.5–80.5 MHz and its outer stop at 250
                        // MHz plus m_wlanSemSpanOffset160.
                        freq_start = new double[] { 0e6, 79.5e6, 80.5e6, 160e6, 240e6, };
                        freq_stop = new double[] { 79.5e6, 80.5e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    }
                    else  // 2.4GHz
                    {
                        freq_start = new double[] { 0e6, 79.5e6, 80.5e6, 160e6, 240e6, };
                        freq_stop = new double[] { 79.5e6, 80.5e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                        powa_start = new double[] { 0, 0, -20, -28, -40 };
                        powa_stop = new double[] { 0, -20, -28, -40, -40 };

                    }//2.4
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;

                // The default case uses the 20 MHz boundaries without any span offset, so its
                // outer stop is fixed at 34e6 whatever the offset fields hold.
                default:
                    freq_start = new double[] { 0e6, 9e6, 11e6, 20e6, 30e6, };
                    freq_stop = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 };
                    powa_start = new double[] { 0, 0, -20, -28, -40 };
                    powa_stop = new double[] { 0, -20, -28, -40, -40 };
                    enabl = "1,1,1,1,1,0";
                    m_smaskResults.NumRanges = 10;
                    break;
            }

            // Every case above assigns a non-empty freq_stop, so this branch is taken. The mask
            // span is symmetric around the carrier at ± the outermost stop. For BG that is ±25e6;
            // for AC80 with a zero offset it is ±125e6.
            if (freq_stop.Length > 0)
            {
                m_smaskResults.mask_freq_start = -freq_stop.Last();
                m_smaskResults.mask_freq_stop = +freq_stop.Last();
            }

            // Each array is sent as a comma-separated list. String.Join calls double.ToString on
            // each value, so 11e6 goes out as "11000000" and 9.75e6 as "9750000". The four lists
            // are written first, then TEST, and STAT last.
            inst.Write(scpist + "SEM:OFFS:LIST:FREQ:STAR " + String.Join(",", freq_start));
            inst.Write(scpist + "SEM:OFFS:LIST:FREQ:STOP " + String.Join(",", freq_stop));
            inst.Write(scpist + "SEM:OFFS:LIST:STAR:RCAR " + String.Join(",", powa_start));
            inst.Write(scpist + "SEM:OFFS:LIST:STOP:RCAR " + String.Join(",", powa_stop));
            if (bw != "")
                inst.Write(scpist + "SEM:OFFS:LIST:TEST " + bw);
            // The enable flags are written last. They switch on the range slots whose frequencies
            // and limits were just sent.
            inst.Write(scpist + "SEM:OFFS:LIST:STAT " + enabl);
        }

        //=========================================================================
        /// <summary>
        /// Wlan 802.11a burst duration
        /// </summary>
        /// <param name="rate_mbps">Data Rate</param>
        /// <param name="pdsu_len">Payload Length</param>
        private int WlanBurstTime11a(int rate_mbps, int pdsu_len = 1500)
        {
            // Payload bits plus 22 extra bits. The default 1500-byte payload gives 8 × 1500 + 22 =
            // 12022.
            int nData = 8 * pdsu_len + 22;
            // A symbol carries rate_mbps × 4 bits, and the count is rounded up so a partly filled
            // last symbol still counts. Rate 6 gives 12022 / 24 = 500.9, so 501 symbols. Rate 54
            // gives 12022 / 216 = 55.7, so 56 symbols.
            int nSym = (int)Math.Ceiling((double)nData / (double)(rate_mbps * 4));
            // Each symbol adds 4 µs on top of the constant USER_INFO_ELEMENT_COUNT. At rate 54 the
            // symbol part is 56 × 4 = 224.
            int t = USER_INFO_ELEMENT_COUNT + 4 * nSym;
            // Results under 300 are raised to 300, so 300 is the smallest duration this method
            // returns.
            if (t < 300) t = 300;
            return t;
        }

        //=========================================================================
        /// <summary>
        /// Wlan 802.11b burst duration
        /// </summary>
        /// <param name="rate_mbps_i">Data Rate in Mbps (5 stands for 5.5)</param>
        /// <param name="pdsu_len">Payload Length</param>
        /// <param name="long_preamble">Long preamble</param>
        private int WlanBurstTime11b(int rate_mbps_i, int pdsu_len = 1500, bool long_preamble = true)
        {//us
            // An integer rate of 5 stands for 5.5 Mbps. Every other value is used unchanged.
            double rate_mbps = (rate_mbps_i == 5) ? 5.5 : rate_mbps_i;
            // The 192 µs preamble is used when long_preamble is set or the rate is 1 Mbps.
            // Otherwise it is 96 µs, so rate 1 always gets 192.
            int preamble = (long_preamble || (rate_mbps == 1)) ? 192 : 96;
            // pdsu_len * 8 is an int product that is then divided by a double. At 11 Mbps, 12000 /
            // 11 = 1090.9 µs; at 5.5 Mbps, 12000 / 5.5 = 2181.8 µs.
            double pd_us = pdsu_len * 8 / rate_mbps;
            // The payload time is truncated, then preamble and 4 µs are added. A long preamble at
            // 11 Mbps gives 192 + 1090 + 4 = 1286. A short preamble at 2 Mbps gives 96 + 6000 + 4
            // = 6100.
            int us = preamble + (int)pd_us + 4;
            return us;
        }
        //=========================================================================
        /// <summary>
        /// Wlan 802.11n burst duration
        /// </summary>
        /// <param name="mcs">MCS Index</param>
        /// <param name="ht">HT Mode</param>
        /// <param name="pdsu_len">PSDU Length</param>
        /// <param name="long_gi">Guard Interval</param>
        public int WlanBurstTime11n(int mcs, int ht = 20, int pdsu_len = 1500, bool long_gi = true)
        {
            // Bits per symbol for the eight modulation columns, keyed by USER_INFO_ELEMENT_COUNT
            // and 40. The ht argument must equal one of these keys, or the lookup below throws
            // KeyNotFoundException. The column is chosen by mcs % 8.
            Dictionary<int, int[]> data_per_sym = new Dictionary<int, int[]>()
            {
                {USER_INFO_ELEMENT_COUNT, new int[]{26,52,78,104,156,208,234,260}},
                {40, new int[]{54,108,162,216,324,432,486,540}}
                };
            // nES is 2 for mcs 21–23 and 28–31, and 1 for every other index.
            int nES = (21 <= mcs && mcs <= 23 || 28 <= mcs && mcs <= 31) ? 2 : 1;
            // NSS is indexed by mcs / 8, so mcs 0–7 gives 1, 8–15 gives 2, and 16–31 gives 4. An
            // mcs of 32 or more throws IndexOutOfRangeException. nESn is indexed by nES, which is
            // only 1 or 2 here.
            int[] NSS = new int[] { 1, 2, 4, 4 };
            int[] nESn = new int[] { 0, 1, 2, 4 };
            // Preamble time is 32 plus 4 per count. For mcs 7: 32 + 4 × (1 + 1) = 40. For mcs 21:
            // 32 + 4 × (4 + 2) = 56.
            int t_preamble = (32 + 4 * (NSS[mcs / 8] + nESn[nES]));
            // Info bits are the payload bits plus m_wlamMaxMimoChannels plus 6 bits for each nES.
            int ninfo = 8 * pdsu_len + m_wlamMaxMimoChannels + (6 * nES);
            // Integer division truncates, so a partly filled final symbol is dropped. With ht 40
            // and mcs 7 the divisor is 540, so an ninfo of 12012 gives 22 symbols (12012 / 540 =
            // 22.2).
            int nsym = ninfo / data_per_sym[ht][mcs % 8];
            double gi = (long_gi == true) ? 4 : 3.6;
            // The symbol time is truncated after scaling by the guard-interval factor. For 22
            // symbols, 4 gives 88 and 3.6 gives 79.2, which becomes 79.
            int t = t_preamble + (int)(gi * nsym);
            return t;
        }


        /// <summary>
        /// Returns seconds, not microseconds. The standard string chooses a formula or table, rate
        /// is the argument to it, and any result above DEFAULT_DELAY is clamped.
        /// </summary>
        double WlanStdRateToBurstTime(string std, int rate)
        {
            // Every table has twelve entries and is read with rate as a zero-based index. For the
            // table-driven cases, rate must be 0–11, or the lookup throws
            // IndexOutOfRangeException.
            int[] wlandut_rate_arr_11b = new int[] { 1352, 696, 480, 368, 260, 204, 188, 172, 152, 152, 128, 4000 };
            int[] wlandut_rate_arr_11g = new int[] { 672, 356, 252, 182, 148, 120, 112, 104, 96, 88, 84, 80 };
            int[] wlandut_rate_arr_11a = new int[] { 332, 188, 140, 116, 92, 80, 76, 72, 68, 64, 60, 60 };
            int[] wlandut_rate_arr_11n_20 = new int[] { 1940, 992, 676, 516, 360, 280, 252, 232, 200, 200, 168, 4000 };
            int[] wlandut_rate_arr_11n_40 = new int[] { 956, 500, 348, 272, 196, 156, 144, 132, 120, 112, 104, 96 };
            int[] wlandut_rate_arr_11ac_20 = new int[] { 464, 252, 184, 148, 112, 96, 88, 84, 76, 72, 72, 68 };
            int[] wlandut_rate_arr_11n_80 = new int[] { 5132, 2588, 1740, 1316, 892, 680, 608, 552, 552, 468, 380, 4000 };
            int[] wlandut_rate_arr_11ac_40 = new int[] { 2492, 1268, 860, 656, 452, 348, 316, 288, 248, 224, 204, 188 };
            int[] wlandut_rate_arr_11ac_80 = new int[] { 1172, 608, 420, 324, 232, 184, 168, 156, 136, 128, 116, 108 };
            int[] wlandut_rate_arr_11ac_160 = new int[] { 18552, 9296, 6212, 4668, 3128, 2356, 2100, 1892, 1584, 1584, 1276, 4000 };
            int[] wlandut_rate_arr_11ax_160 = new int[] { 28956, 4500, 3012, 2272, 1528, 1156, 1032, 932, 784, 712, 636, 576 };
            int[] wlandut_rate_arr_11ax_80 = new int[] { 4156, 2100, 1412, 1072, 728, 556, 500, 452, 384, 352, 316, 288 };
            int[] wlandut_rate_arr_11ax_20 = new int[] { 49420, 44900, 43392, 42640, 35164, 31428, 32420, 33216, 31048, 31048, 27536, 40000 };
            int[] wlandut_rate_arr_11ax_40 = new int[] { 23816, 21640, 20916, 20552, 16952, 15152, 15632, 16016, 14972, 14936, 14576, 14288 };
            int[] wlandut_rate_arr_11be_40 = new int[] { 11016, 10012, 9676, 9508, 7848, 7016, 7236, 7416, 6932, 6916, 6748, 6616 };
            int[] wlandut_rate_arr_11ax_320 = new int[] { 1220, 644, 452, 356, 260, 212, 196, 180, 164, 146, 148, 132 };
            int[] wlandut_rate_arr_11ax_160_ = new int[] { 644, 356, 260, 212, 164, 132, 132, 116, 116, 100, 100, 100 };
            int[] wlandut_rate_arr_11ax_80_ = new int[] { 340, 196, 164, 132, 116, 100, 100, 100, 84, 84, 84, 84 };
            int[] wlandut_rate_arr_11ax_320_ = new int[] { 1748, 900, 628, 484, 340, 276, 244, 228, 196, 180, 180, 164 };
            int[] wlandut_rate_arr_11ax_160__ = new int[] { 900, 484, 340, 276, 196, 164, 148, 148, 132, 116, 116, 116 };
            int[] wlandut_rate_arr_11ax_80__ = new int[] { 468, 260, 196, 164, 132, 116, 100, 100, 100, 100, 84, 84 };
            int[] wlandut_rate_arr_11ax_320__ = new int[] { 4484, 2276, 1540, 1172, 804, 612, 548, 500, 436, 388, 356, 324 };
            int[] wlandut_rate_arr_11ax_160___ = new int[] { 2276, 1172, 804, 612, 436, 340, 308, 276, 244, 228, 212, 196 };
            int[] wlandut_rate_arr_11ax_80___ = new int[] { 1108, 580, 404, 324, 228, 196, 180, 164, 148, 132, 132, 116 };
            int[] wlandut_rate_arr_11ax_320____ = new int[] { 17604, 8836, 5908, 4452, 2980, 2260, 2004, 1812, 1524, 1380, 1236, 1108 };
            int[] wlandut_rate_arr_11ax_160____ = new int[] { 8836, 4452, 2980, 2260, 1524, 1156, 1028, 932, 788, 724, 644, 580 };
            int[] wlandut_rate_arr_11ax_80____ = new int[] { 4244, 2148, 1460, 1108, 756, 580, 532, 484, 404, 372, 340, 308 };
            int[] wlandut_rate_arr_11ax_320_____ = new int[] { 43956, 39940, 38596, 37924, 31284, 27956, 28836, 29556, 27620, 27556, 26884, 26356 };
            int[] wlandut_rate_arr_11ax_160______ = new int[] { 22004, 20004, 19332, 18996, 15668, 14004, 14452, 14804, 13844, 13812, 13476, 13204 };
            int[] wlandut_rate_arr_11ax_80______ = new int[] { 10532, 9588, 9268, 9108, 7508, 6724, 6932, 7108, 6644, 6628, 6468, 6340 };
            // DEFAULT_DELAY is both the fallback value and the upper cap applied before returning.
            int DEFAULT_DELAY = 5000; // us

            // A standard that matches no case, or hits the empty default, keeps 5000 µs.
            int t_us = DEFAULT_DELAY;
            switch (std)
            {
                case "AG":
                case "11A_6_MBPS":
                case "11A_9_MBPS":
                case "11A_12_MBPS":
                case "11A_18_MBPS":
                case "11A_24_MBPS":
                case "11A_36_MBPS":
                case "11A_48_MBPS":
                case "11A_54_MBPS":
                    // For these strings rate is passed as a data rate in Mbps, not as a table
                    // index. The payload is fixed at 1500 bytes rather than taken from
                    // m_wlandutPayloadLen.
                    t_us = WlanBurstTime11a(rate, 1500);
                    break;
                case "BG":
                case "11B_LONG_1_MBPS":
                case "11B_LONG_2_MBPS":
                case "11B_LONG_5_5_MBPS":
                case "11B_LONG_11_MBPS":
                case "11B_SHORT_2_MBPS":
                case "11B_SHORT_5_5_MBPS":
                case "11B_SHORT_11_MBPS":
                    // rate is in Mbps here, with 5 meaning 5.5. A long preamble is always
                    // requested, even for the strings containing SHORT.
                    t_us = WlanBurstTime11b(rate, 1500, true);
                    break;
                case "N5":
                    // N5 and N10 take the 20 MHz formula result and multiply it by 8 and 4. This
                    // makes them the most likely to reach the 5000 µs cap.
                    t_us = 8 * WlanBurstTime11n(rate, 20, 1500, true);
                    break;
                case "N10":
                    t_us = 4 * WlanBurstTime11n(rate, 20, 1500, true);
                    break;
                case "N20":
                    t_us = WlanBurstTime11n(rate, 20, 1500, true);
                    break;
                case "N40":
                    t_us = WlanBurstTime11n(rate, 40, 1500, true);
                    break;
                case "AC20":
                    // AC20 picks a table by payload tier: up to 1024, up to 1500, up to 4096, up
                    // to 15000, and above. Each tier reads the table named in that branch at index
                    // rate.
                    if (m_wlandutPayloadLen <= 1024)
                    {
                        t_us = wlandut_rate_arr_11b[rate];
                    }
                    else if (m_wlandutPayloadLen <= 1500)
                    {
                        t_us = wlandut_rate_arr_11n_20[rate];
                    }
                    else if (m_wlandutPayloadLen <= 4096)
                    {
                        t_us = wlandut_rate_arr_11n_80[rate];
                    }
                    else if (m_wlandutPayloadLen <= 15000)
                    {
                        t_us = wlandut_rate_arr_11ac_160[rate];
                    }
                    else
                    {
                        t_us = wlandut_rate_arr_11ax_20[rate];
                    }
                    break;
                // AC40 uses the same payload tiers as AC20, each with its own table.
                case "AC40":
                    if (m_wlandutPayloadLen <= 1024)
                    {
                        t_us = wlandut_rate_arr_11g[rate];
                    }
                    else if (m_wlandutPayloadLen <= 1500)
                    {
                        t_us = wlandut_rate_arr_11n_40[rate];
                    }
                    else if (m_wlandutPayloadLen <= 4096)
                    {
                        t_us = wlandut_rate_arr_11ac_40[rate];
                    }
                    else if (m_wlandutPayloadLen <= 15000)
                    {
                        t_us = wlandut_rate_arr_11ax_160[rate];
                    }
                    else
                    {
                        t_us = wlandut_rate_arr_11ax_40[rate];
                    }
                    break;
                // AC80 and ACT80 share the same five tiers. Payloads above 15000 read the table
                // named 11be_40.
                case "AC80":
                case "ACT80":
                    if (m_wlandutPayloadLen <= 1024)
                    {
                        t_us = wlandut_rate_arr_11a[rate];
                    }
                    else if (m_wlandutPayloadLen <= 1500)
                    {
                        t_us = wlandut_rate_arr_11ac_20[rate];
                    }
                    else if (m_wlandutPayloadLen <= 4096)
                    {
                        t_us = wlandut_rate_arr_11ac_80[rate];
                    }
                    else if (m_wlandutPayloadLen <= 15000)
                    {
                        t_us = wlandut_rate_arr_11ax_80[rate];
                    }
                    else
                    {
                        t_us = wlandut_rate_arr_11be_40[rate];
                    }
                    break;
                // The AX cases use 16000 as the fourth tier boundary, not 15000. A 15500-byte
                // payload therefore lands in the fourth AX tier but in the last AC tier.
                case "AX20":
                    if (m_wlandutPayloadLen <= 1024)
                    {
                        t_us = wlandut_rate_arr_11ax_320[rate];
                    }
                    else if (m_wlandutPayloadLen <= 1500)
                    {
                        t_us = wlandut_rate_arr_11ax_320_[rate];
                    }
                    else if (m_wlandutPayloadLen <= 4096)
                    {
                        t_us = wlandut_rate_arr_11ax_320__[rate];
                    }
                    else if (m_wlandutPayloadLen <= 16000)
                    {
                        t_us = wlandut_rate_arr_11ax_320____[rate];
                    }
                    else
                    {
                        t_us = wlandut_rate_arr_11ax_320_____[rate];

                    }
                    break;
                // AX40 reads the tables whose names end in 160 with one to six underscores, one
                // table per tier.
                case "AX40":
                    if (m_wlandutPayloadLen <= 1024)
                    {
                        t_us = wlandut_rate_arr_11ax_160_[rate];
                    }
                    else if (m_wlandutPayloadLen <= 1500)
                    {
                        t_us = wlandut_rate_arr_11ax_160__[rate];
                    }
                    else if (m_wlandutPayloadLen <= 4096)
                    {
                        t_us = wlandut_rate_arr_11ax_160___[rate];
                    }
                    else if (m_wlandutPayloadLen <= 16000)
                    {
                        t_us = wlandut_rate_arr_11ax_160____[rate];
                    }
                    else
                    {
                        t_us = wlandut_rate_arr_11ax_160______[rate];
                    }
                    break;
                case "AX80":
                // AX80 and AXT80 read the tables whose names end in 80 with underscores, following
                // the same tier boundaries as AX20.
                case "AXT80":
                    if (m_wlandutPayloadLen <= 1024)
                    {
                        t_us = wlandut_rate_arr_11ax_80_[rate];
                    }
                    else if (m_wlandutPayloadLen <= 1500)
                    {
                        t_us = wlandut_rate_arr_11ax_80__[rate];
                    }
                    else if (m_wlandutPayloadLen <= 4096)
                    {
                        t_us = wlandut_rate_arr_11ax_80___[rate];
                    }
                    else if (m_wlandutPayloadLen <= 16000)
                    {
                        t_us = wlandut_rate_arr_11ax_80____[rate];
                    }
                    else
                    {
                        t_us = wlandut_rate_arr_11ax_80______[rate];
                    }
                    break;
                default:
                    break;
            }
            // Many table entries exceed the cap and are clamped: the first AX20 entry above 16000
            // bytes, 43956, becomes 5000.
            if (t_us > DEFAULT_DELAY)
                t_us = DEFAULT_DELAY;

            // Converts microseconds to seconds. 1286 µs becomes 0.001286, and the capped 5000
            // becomes 0.005.
            return 1e-6 * t_us;
        }
    }
}

/*
 * Configures the offset list of an instrument mask on channel `trx`, taking the segment tables
 * either from built-in values chosen by standard, band and power class, or from a named entry in
 * customMaskTables. Both methods follow the same path. They resolve the sense standard for `idx`,
 * pick a command prefix from WlanSenseUseWlanMode(dut_index), and fill four parallel arrays of
 * start/stop offsets and start/stop limits. They then record NumRanges and a symmetric span in
 * m_smaskResults. Last, they send the lists through m_exmInsts.Write, ending with the state flags.
 */
using System;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        //####################################################################################

        private void WlanConfigureSmaskCenter(int dut_index, int trx, int idx, int freqchannelIdx=0)
        {
            // Each entry of the lists is one segment running from FreqList[i] to FreqOffsetList[i]
            // in Hz, with LimitStart[i] and LimitStop[i] as its limits at the two ends. `idx`
            // selects the standard and the power class, and `freqchannelIdx`, which defaults to 0,
            // selects the band entry.
            string wlanSenseStd;
            // With ParamStd the standard comes from m_wlanSenseStd[idx]. Any other method uses the
            // single m_wlanSenseStdOld value, whatever `idx` is.
            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                wlanSenseStd = m_wlanSenseStd[idx];
            }
            else
            {
                wlanSenseStd = m_wlanSenseStdOld;
            }
            bool EnableHTMF = false;
            if("BG" == wlanSenseStd)EnableHTMF = true;

            
            // dut_index is used only here. When WlanSenseUseWlanMode is true, commands go out
            // bare, as "SEM:OFFS:LIST:FREQ:STAR …". Otherwise each one is sent as
            // "LSEQ:WLAN:SEM:OFFS:LIST:FREQ:STAR …".
            string prefix = WlanSenseUseWlanMode(dut_index) ? "" : "LSEQ:WLAN:";
            // Different standards require different offset lists
            double[] FreqList = new double[0];
            // Every switch branch below, default included, replaces all four arrays, so these
            // empty placeholders never reach the writes. In every branch the four arrays have the
            // same length, because each is joined and sent on its own with nothing checking that
            // they line up.
            double[] FreqOffsetList = new double [0];
            double[] LimitStart = new double [0];
            double[] LimitStop = new double [0];
            // Enable sweeps according to standard
            string state = "";
            // Assign weights for limit fail determination
            string limit_fail_mask = "REL,REL,REL,REL,REL,REL";

            // The match is an exact, case-sensitive string comparison. Any unlisted value,
            // including null, goes to default. In every branch each stop offset equals the next
            // segment's start offset, so the segments tile the range from 0 up to the last stop
            // without gaps.
            switch (wlanSenseStd)
            {
                case "BG":
                    {
                        // Three segments, 0–11, 11–22 and 22–33 MHz. Start and stop limits are
                        // equal, so each segment is flat at 0, -30 and -50. This branch reads
                        // neither the band nor any span offset.
                        FreqList = new double[] { 0, 11e6, 22e6 };
                        FreqOffsetList = new double[] { 11e6,22e6,33e6 };
                        LimitStart = new double[] { 0, -30, -50 };
                        LimitStop = new double[] { 0, -30, -50 };
                        // The six flags are positional. Only the first three are on, matching the
                        // three list entries.
                        state =  "1,1,1,0,0,0";
                        // NumRanges is twice the number of list entries in every branch: 3 entries
                        // give 6 here, 5 give 10 and 6 give 12.
                        m_smaskResults.NumRanges = 6;
                    }
                    break;
                 case "AG":
                 case "AC20": 
                     {
                         // The band is read from m_WlanFreqChannelBand[freqchannelIdx]. As an
                         // example, take 5 GHz with m_wlanSemSpanOffset20 = 2. The segments are
                         // then 0–9 MHz flat at 0, 9–11 ramping 0 to -20, 11–20 ramping -20 to
                         // -28, 20–30 ramping -28 to -40, and 30–36 flat at -40.
                         if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                         {
                             FreqList = new double[] { 0, 9e6, 11e6, 20e6, 30e6 };
                             FreqOffsetList = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                             LimitStart = new double[] { 0, 0, -20, -28, -40 };
                             LimitStop = new double[] { 0, -20, -28, -40, -40 };
                         }
                         else
                         {
                             // Both sides are cast to int, which compares the underlying enum
                             // values just as a direct comparison would. The 6 GHz table differs
                             // from the 5 GHz one only in its last two limits, -45 instead of -40.
                             if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 9e6, 11e6, 20e6, 30e6 };
                                FreqOffsetList = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -45 };
                                LimitStop = new double[] { 0, -20, -28, -45, -45 };
                            }
                            else
                            {
                                // Any band that is neither 5 GHz nor 6 GHz lands here, and it gets
                                // the same values as the 5 GHz table.
                                FreqList = new double[] { 0, 9e6, 11e6, 20e6, 30e6 };
                                FreqOffsetList = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                         }
                        // Five entries, so the sixth flag is off.
                        state =  "1,1,1,1,1,0";  
                        m_smaskResults.NumRanges = 10;
                     }
                    break;
                    
                // N20 repeats the AG/AC20 tables as separate literals. Changing one case does not
                // change the other.
                case "N20":
                    {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        { 
                           FreqList = new double[] { 0, 9e6, 11e6, 20e6, 30e6 };
                           FreqOffsetList = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                           LimitStart = new double[] { 0, 0, -20, -28, -40 };
                           LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 9e6, 11e6, 20e6, 30e6 };
                                FreqOffsetList = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -45 };
                                LimitStop = new double[] { 0, -20, -28, -45, -45 };
                            }
                            else
                            {
                                FreqList = new double[] { 0, 9e6, 11e6, 20e6, 30e6 };
                                FreqOffsetList = new double[] { 9e6, 11e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";  
                        m_smaskResults.NumRanges = 10;
                    }
                    break;

                case "N40":
                {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        { 
                            // These segment edges are the 20 MHz ones doubled: 19, 21, 40 and 60
                            // MHz. The last stop is 65 MHz plus m_wlanSemSpanOffset40 MHz, so an
                            // offset of 5 ends the mask at 70e6.
                            FreqList = new double[] { 0, 19e6, 21e6, 40e6, 60e6 };
                            FreqOffsetList = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                            LimitStart = new double[] { 0, 0, -20, -28, -40 };
                            LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 19e6, 21e6, 40e6, 60e6 };
                                FreqOffsetList = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -45 };
                                LimitStop = new double[] { 0, -20, -28, -45, -45 };
                            }
                            else
                            {
                                FreqList = new double[] { 0, 19e6, 21e6, 40e6, 60e6 };
                                FreqOffsetList = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";  
                        m_smaskResults.NumRanges = 10;
                    }
                    break;
                    
                // AC40 repeats the N40 values for all three band branches.
                case "AC40":
                {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        { 
                           FreqList = new double[] { 0, 19e6, 21e6, 40e6, 60e6 };
                           FreqOffsetList = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                           LimitStart = new double[] { 0, 0, -20, -28, -40 };
                           LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 19e6, 21e6, 40e6, 60e6 };
                                FreqOffsetList = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -45 };
                                LimitStop = new double[] { 0, -20, -28, -45, -45 };
                            }
                            else
                            {
                                FreqList = new double[] { 0, 19e6, 21e6, 40e6, 60e6 };
                                FreqOffsetList = new double[] { 19e6, 21e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";  
                        m_smaskResults.NumRanges = 10;
                    }
                    break;
                    
                case "AC80":
                case "ACT80":
                    {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        {  
                            // The edges are 39, 41, 80 and 120 MHz, and the last stop is 125 MHz
                            // plus m_wlanSemSpanOffset80 MHz.
                            FreqList = new double[] { 0, 39e6, 41e6, 80e6, 120e6 };
                            FreqOffsetList = new double[] { 39e6, 41e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                            LimitStart = new double[] { 0, 0, -20, -28, -40 };
                            LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 39e6, 41e6, 80e6, 120e6 };
                                FreqOffsetList = new double[] { 39e6, 41e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -45 };
                                LimitStop = new double[] { 0, -20, -28, -45, -45 };
                            }
                            else
                            {
                                FreqList = new double[] { 0, 39e6, 41e6, 80e6, 120e6 };
                                FreqOffsetList = new double[] { 39e6, 41e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";
                        m_smaskResults.NumRanges = 10;
                    }
                    break;
                    
                case "AC160":
                    {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        {    
                            // The edges are 79, 81, 160 and 240 MHz, and the last stop is 250 MHz
                            // plus m_wlanSemSpanOffset160 MHz.
                            FreqList = new double[] { 0, 79e6, 81e6, 160e6, 240e6 };
                            FreqOffsetList = new double[] { 79e6, 81e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                            LimitStart = new double[] { 0, 0, -20, -28, -40 };
                            LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 79e6, 81e6, 160e6, 240e6 };
                                FreqOffsetList = new double[] { 79e6, 81e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -45 };
                                LimitStop = new double[] { 0, -20, -28, -45, -45 };
                            }
                            else
                            {
                                FreqList = new double[] { 0, 79e6, 81e6, 160e6, 240e6 };
                                FreqOffsetList = new double[] { 79e6, 81e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";
                        m_smaskResults.NumRanges = 10;
                    }
                    break;
                    
                
                // The inner edges sit at 9.75 and 10.25 MHz rather than 9 and 11. All three band
                // branches here are identical and end at -40, so 6 GHz does not get the -45 used
                // by the AC and N cases.
                case "AX20":
                case "AXOFDMA20":
                    {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        { 
                           FreqList = new double[] { 0, 9.75e6, 10.25e6, 20e6, 30e6 };
                           FreqOffsetList = new double[] { 9.75e6, 10.25e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                           LimitStart = new double[] { 0, 0, -20, -28, -40 };
                           LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            // This branch gives the same values as the 5 GHz and fallback
                            // branches.
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 9.75e6,10.25e6, 20e6, 30e6 };
                                FreqOffsetList = new double[] { 9.75e6, 10.25e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                           
                            else
                            { 
                                FreqList = new double[] { 0, 9.75e6, 10.25e6, 20e6, 30e6 };
                                FreqOffsetList = new double[] { 9.75e6, 10.25e6, 20e6, 30e6, 34e6 + m_wlanSemSpanOffset20 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";
                        m_smaskResults.NumRanges = 10;
                    }
                    break;
                    
                case "AX40":
                case "AXOFDMA40":
                    {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        { 
                           // For the 40 MHz width the inner edges are 19.5 and 20.5 MHz. The 6 GHz
                           // branch again keeps -40.
                           FreqList = new double[] { 0, 19.5e6, 20.5e6, 40e6, 60e6 };
                           FreqOffsetList = new double[] { 19.5e6, 20.5e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                           LimitStart = new double[] { 0, 0, -20, -28, -40 };
                           LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 19.5e6, 20.5e6, 40e6, 60e6 };
                                FreqOffsetList = new double[] { 19.5e6, 20.5e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                           
                            else
                            { 
                                FreqList = new double[] { 0, 19.5e6, 20.5e6, 40e6, 60e6 };
                                FreqOffsetList = new double[] { 19.5e6, 20.5e6, 40e6, 60e6, 65e6 + m_wlanSemSpanOffset40 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";                         
                        m_smaskResults.NumRanges = 10;
                    }
                    break;
                case "AX80":
                case "AXT80":
                case "AXOFDMA80":
                    {
                        // Three standard names share the 80 MHz table, with inner edges at 39.5
                        // and 40.5 MHz and a last stop of 125 MHz plus m_wlanSemSpanOffset80 MHz.
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        {
                            FreqList = new double[] { 0, 39.5e6, 40.5e6, 80e6, 120e6 };
                            FreqOffsetList = new double[] { 39.5e6, 40.5e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                            LimitStart = new double[] { 0, 0, -20, -28, -40 };
                            LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 39.5e6, 40.5e6, 80e6, 120e6 };
                                FreqOffsetList = new double[] { 39.5e6, 40.5e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                            else
                            {
                                FreqList = new double[] { 0, 39.5e6, 40.5e6, 80e6, 120e6 };
                                FreqOffsetList = new double[] { 39.5e6, 40.5e6, 80e6, 120e6, 125e6 + m_wlanSemSpanOffset80 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";
                        m_smaskResults.NumRanges = 10;
                    }
                    break;
                    
                case "AX160":
                    {
                        if (m_WlanFreqChannelBand[freqchannelIdx] == WlanFreqChannelBand.WlanFreqChannelBand_5GHz)
                        {  
                            // The edges are 79.5, 80.5, 160 and 240 MHz, and the last stop is 250
                            // MHz plus m_wlanSemSpanOffset160 MHz. All band branches end at -40.
                            FreqList = new double[] { 0, 79.5e6, 80.5e6, 160e6, 240e6 };
                            FreqOffsetList = new double[] { 79.5e6, 80.5e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                            LimitStart = new double[] { 0, 0, -20, -28, -40 };
                            LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        }
                        else
                        {
                            if ((int)m_WlanFreqChannelBand[freqchannelIdx] == (int)WlanFreqChannelBand.WlanFreqChannelBand_6GHz)
                            {
                                FreqList = new double[] { 0, 79.5e6, 80.5e6, 160e6, 240e6 };
                                FreqOffsetList = new double[] { 79.5e6, 80.5e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                            else
                            {
                                FreqList = new double[] { 0, 79.5e6, 80.5e6, 160e6, 240e6 };
                                FreqOffsetList = new double[] { 79.5e6, 80.5e6, 160e6, 240e6, 250e6 + m_wlanSemSpanOffset160 * 1e6 };
                                LimitStart = new double[] { 0, 0, -20, -28, -40 };
                                LimitStop = new double[] { 0, -20, -28, -40, -40 };
                            }
                        }
                        state =  "1,1,1,1,1,0";
                        m_smaskResults.NumRanges = 10;
                    }
                    break;

                case "P5":
                    {
                        // Six segments with a fixed last stop of 10 MHz. The band and the span
                        // offsets are not read. With class "C" the segments are 0–2.25 flat at 0,
                        // 2.25–2.5 ramping 0 to -26, 2.5–2.75 ramping -26 to -32, 2.75–5 ramping
                        // -32 to -40, 5–7.5 ramping -40 to -50, and 7.5–10 flat at -50.
                        FreqList = new double[] { 0, 2.25e6, 2.5e6, 2.75e6, 5e6, 7.50e6 };
                        FreqOffsetList = new double[] { 2.25e6, 2.5e6,2.75e6, 5e6 , 7.50e6, 10e6 };
                        // The power class is matched by exact, case-sensitive string equality
                        // against "B", "C" and "D". A null entry compares unequal without throwing
                        // and falls through to the last branch.
                        if(m_sensePowerClass[idx] == "B")
                        {
                            LimitStart = new double[] { 0, 0,-16, -20, -28, -40 };
                            LimitStop = new double[] { 0, -16,-20, -28, -40, -40 };
                        }
                        else if(m_sensePowerClass[idx] == "C")
                        {
                            LimitStart = new double[] { 0, 0,-26, -32, -40, -50 };
                            LimitStop = new double[] { 0, -26,-32, -40, -50, -50 };
                        }
                        else if(m_sensePowerClass[idx] == "D")
                        {
                            LimitStart = new double[] { 0, 0,-35, -45, -55, -65 };
                            LimitStop = new double[] { 0, -35, -45, -55, -65, -65 };
                        }
                        else
                        { 
                            // Every class value other than "B", "C" or "D", including empty or
                            // null, gets this table.
                            LimitStart = new double[] { 0, 0,-10, -20, -28, -40 };
                            LimitStop = new double[] { 0, -10,-20, -28, -40, -40 };
                        }
                        // All six flags are on, matching the six entries.
                        state =  "1,1,1,1,1,1";
                        // This assigns the same six REL values the variable already holds, so the
                        // TEST command is unchanged.
                        limit_fail_mask = "REL,REL,REL,REL,REL,REL";
                        m_smaskResults.NumRanges = 12;
                    }
                    break;
                case "P10":
                case "JP10":   // the name GetWlanStd and WlanEnumNameToStd give 10 MHz 11p
                    {
                        // The 10 MHz layout uses edges at 4.5, 5, 5.5, 10 and 15 MHz and ends at a
                        // fixed 18 MHz. The power-class tables are the same as for P5.
                        FreqList = new double[] { 0,  4.5e6,  5e6,   5.5e6, 10e6,  15e6 };
                        FreqOffsetList = new double[] {4.5e6,5e6,5.5e6,10e6,15e6, 18e6 };
                        if(m_sensePowerClass[idx] == "B")
                        {
                            LimitStart = new double[] { 0, 0, -16, -20, -28, -40 };
                            LimitStop = new double[] { 0, -16, -20, -28, -40, -40 };
                        }
                        else if(m_sensePowerClass[idx] == "C")
                        {
                            LimitStart = new double[] { 0, 0, -26, -32, -40, -50 };
                            LimitStop = new double[] { 0, -26, -32, -40, -50, -50 };
                        }
                        else if(m_sensePowerClass[idx] == "D")
                        {
                            LimitStart = new double[] { 0, 0, -35, -45, -55, -65 };
                            LimitStop = new double[] { 0, -35, -45, -55, -65, -65 };
                        }
                        else
                        { 
                            LimitStart = new double[] { 0, 0, -10, -20, -28, -40 };
                            LimitStop = new double[] { 0, -10, -20, -28, -40, -40 };
                        }
                        state =  "1,1,1,1,1,1";
                        limit_fail_mask = "REL,REL,REL,REL,REL,REL";
                        m_smaskResults.NumRanges = 12;
                    }
                    break;
                case "P20":
                    {
                        // The 20 MHz layout uses edges at 9, 10, 11, 20 and 30 MHz and ends at a
                        // fixed 35 MHz, with the same power-class tables as P5 and P10.
                        FreqList = new double[] { 0,  9e6, 10e6,  11e6,  20e6,  30e6 };
                        FreqOffsetList = new double[] {9e6, 10e6, 11e6, 20e6, 30e6, 35e6 };
                        if(m_sensePowerClass[idx] == "B")
                        {
                            LimitStart = new double[] { 0, 0, -16, -20, -28, -40 };
                            LimitStop = new double[] { 0, -16, -20, -28, -40, -40 };
                        }
                        else if(m_sensePowerClass[idx] == "C")
                        {
                            LimitStart = new double[] { 0, 0, -26, -32, -40, -50 };
                            LimitStop = new double[] { 0, -26, -32, -40, -50, -50 };
                        }
                        else if(m_sensePowerClass[idx] == "D")
                        {
                            LimitStart = new double[] { 0, 0, -35, -45, -55, -65 };
                            LimitStop = new double[] { 0, -35, -45, -55, -65, -65 };
                        }
                        else
                        { 
                            LimitStart = new double[] { 0, 0, -10, -20, -28, -40 };
                            LimitStop = new double[] { 0, -10, -20, -28, -40, -40 };
                        }
                        state =  "1,1,1,1,1,1";
                        limit_fail_mask = "REL,REL,REL,REL,REL,REL";
                        m_smaskResults.NumRanges = 12;
                    }
                    break;
                default:
                    {
                        // Unlisted standards get the 20 MHz table without a band lookup. The last
                        // stop is fixed at 34 MHz, because m_wlanSemSpanOffset20 is not added
                        // here.
                        FreqList = new double[] { 0, 9e6, 11e6, 20e6, 30e6 };
                        FreqOffsetList = new double[] { 9e6, 11e6, 20e6, 30e6,34e6 };
                        LimitStart = new double[] { 0, 0, -20, -28, -40 };
                        LimitStop = new double[] { 0, -20, -28, -40, -40 };
                        state =  "1,1,1,1,1,0";                        
                        m_smaskResults.NumRanges = 10;
                    }
                    break;

            }
            
            // Write signal mask

            if (FreqOffsetList.Length > 0)
            {
                // The recorded span is symmetric about the carrier, running from minus the last
                // stop to plus it. For example, AC80 with m_wlanSemSpanOffset80 = 0 gives -125e6
                // to 125e6. In this method the guard always passes, because every branch fills
                // FreqOffsetList.
                m_smaskResults.mask_freq_start = 0 - FreqOffsetList[FreqOffsetList.Length - 1];
                m_smaskResults.mask_freq_stop = FreqOffsetList[FreqOffsetList.Length - 1];
            }
            // Each array is joined with commas using each double's own text form, so 9e6 is sent
            // as "9000000" and 9.75e6 as "9750000". All commands go to the instrument selected by
            // `trx`.
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:FREQ:STAR " + String.Join(",", FreqList));
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:FREQ:STOP " + String.Join(",", FreqOffsetList));
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:STAR:RCAR " + String.Join(",", LimitStart));
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:STOP:RCAR " + String.Join(",", LimitStop));
            // No path in this method leaves limit_fail_mask empty, so the TEST command is always
            // sent here.
            if (limit_fail_mask != "")
            {
                m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:TEST " + limit_fail_mask);
            }
            // The state list always has six flags, even when the lists hold fewer entries, as with
            // BG's three and the five of most cases.
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:STAT " + state);
        }

        #region custom mask
        /// <summary>
        /// Takes the four segment lists, the state string and the limit-fail mask from the
        /// customMaskTables entry keyed by `table`. Band and power class play no part here. The
        /// resolved standard only decides whether TEST is sent.
        /// </summary>
        private void WlanConfigureCustomSmaskTable(int dut_index, int trx, string table, int idx)
        {
            string wlanSenseStd;
            // The standard is resolved the same way as in WlanConfigureSmaskCenter.
            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                wlanSenseStd = m_wlanSenseStd[idx];
            }
            else
            {
                wlanSenseStd = m_wlanSenseStdOld;
            }
            bool EnableHTMF = false;
            if ("BG" == wlanSenseStd) EnableHTMF = true;

            // The prefix here depends on WlanSenseUseWlanMode(dut_index), as in the centre path.
            string prefix = WlanSenseUseWlanMode(dut_index) ? "" : "LSEQ:WLAN:";

            // The arrays are used exactly as the table returns them. Nothing here checks that the
            // four have matching lengths or that they agree with the state string.
            double[]    FreqList          = customMaskTables[table].GetStartFreqs();
            double[]    FreqOffsetList    = customMaskTables[table].GetStopFreqs();
            double[]    LimitStart        = customMaskTables[table].GetStartLimits();
            double[]    LimitStop         = customMaskTables[table].GetStopLimits();
            string      state             = customMaskTables[table].GetStates();
            string limit_fail_mask = customMaskTables[table].GetLimitFailMask();
            // The same twice-the-entries rule as the built-in tables applies here, taken from the
            // start list, so 5 starts give 10. The span below comes from the stop list instead.
            m_smaskResults.NumRanges = FreqList.Length * 2;
            // The guard matters here because a table may return an empty stop list. In that case
            // mask_freq_start and mask_freq_stop keep whatever values m_smaskResults already held.
            if (FreqOffsetList.Length > 0)
            {
                m_smaskResults.mask_freq_start = 0 - FreqOffsetList[FreqOffsetList.Length - 1];
                m_smaskResults.mask_freq_stop = FreqOffsetList[FreqOffsetList.Length - 1];
            }

            // The commands are written in the same order as in the built-in path, with STAT last.
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:FREQ:STAR " + String.Join(",", FreqList));
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:FREQ:STOP " + String.Join(",", FreqOffsetList));
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:STAR:RCAR " + String.Join(",", LimitStart));
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:STOP:RCAR " + String.Join(",", LimitStop));
            // TEST is sent only for these four exact, case-sensitive names. For any other standard
            // this method sends no TEST command, unlike WlanConfigureSmaskCenter, which always
            // sends one.
            if (wlanSenseStd == "P5" || wlanSenseStd == "P10" || wlanSenseStd == "JP10" || wlanSenseStd == "P20")
            {
                m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:TEST " + limit_fail_mask);
            }
            m_exmInsts.Write(trx, prefix + "SEM:OFFS:LIST:STAT " + state);
        }
        #endregion
    }
}

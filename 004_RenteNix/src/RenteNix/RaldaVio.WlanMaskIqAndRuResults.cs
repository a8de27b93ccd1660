/*
 * Answers WLAN spectral-mask, IQ-trace and resource-unit result queries and stores sense-list
 * segment settings, with each handler bound to one or more command patterns through Intercept
 * attributes. The spectral-mask queries read shared measurement state (m_smaskResults,
 * m_txModResults and the port selection in m_wlanSensePorts) and report whatever it holds when the
 * query arrives. They format it as comma-separated text that starts with a status, 0 for success
 * and -1 for failure. The RUNit queries pass their index to matching ActivePortResultOFDMA*
 * helpers and return the helper's text. The SENSe:LIST setters fill per-segment arrays, and the
 * port-mask setter also updates the active port mask of sense port 1.
 */
using System;
using Agilent.Interceptor.Framework;
using System.Linq;
using Platform;
using System.Text;


#pragma warning disable 618

namespace RenteNix
{
    #region Intercept class

    public partial class RaldaVio : InterceptorBehavior
    {
        #region SMAS Commands


        /// <summary>
        /// Builds "err,activeMask" followed by one block per active module that has measurements:
        /// ",count,badCount" and then count pairs of frequency and negated margin. err is -1 if any
        /// active module's modulation burst was bad, otherwise 0. A module whose NumMeas is 0 adds
        /// nothing, not even its count, so readers cannot assume one block per active module.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:SMASk:MARGin?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SMASk:MARGin?")]
        public string WlanCalculateSpectralMaskMargin(string fullText, int smasIndex)
        {
            bTrigArmedOnLastCommand = false;
            var err = 0;
            // Sometimes when there are two streams on Port 1 or Port 2 for EHT20 OFDMA, the spectral mask margin didn't return right info.
            // This is only for EHT20 OFDMA, for the other standards, the active module(s) should agree with the number of Rx counts.              
            int replaceMod = 128;
            // The number of active modules on the queried sense port; it bounds both loops below
            // and is also the modulus of the B2 fix.
            var activeModNumber = this.m_wlanSensePorts[smasIndex].ActiveModules.Count;
            string testStd;
            // The standard is taken from the first sense-standard entry when the
            // parameter-standard method is in use, and from the single stored standard otherwise.
            if (m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
            {
                testStd = m_wlanSenseStd[0];
            }
            else
            { 
                testStd = m_wlanSenseStdOld;
            }
            // For ACT80/AXT80 only, a port with 4 active modules after a 2-stream sense, or 8
            // after a 4-stream sense, has its burst checks folded onto indexes 0 and 1.
            if ((testStd == "ACT80" || testStd == "AXT80"))
            {
                if ((activeModNumber == 4 && m_PreviousSenseStreamCounts[0]== 2))
                {
                    replaceMod = 2;
                }
            }
            
            if((testStd == "ACT80" || testStd == "AXT80"))
            {
                if ((activeModNumber == 8 && m_PreviousSenseStreamCounts[0] == 4))
                {
                    replaceMod = 2;
                }
            }
            
            // Example with replaceMod 2 and module indexes 0..3: the loop checks BurstGood[0],
            // [1], [0], [1]. With the default 128, indexes below 128 are used unchanged. The loop
            // stops at the first bad burst.
            for(int i = 0; i < activeModNumber;i++)
            {
                var modIdx = this.m_wlanSensePorts[smasIndex].ActiveModules[i].Inst.ModuleIndex;
                if (!m_txModResults.BurstGood[modIdx % replaceMod])
                {
                    err = -1;
                    break;
                }
            }
            var margins = new StringBuilder();
            // The header is the status and then the port's active mask, for example "0,3" for a
            // good burst on a port with mask 3.
            margins.AppendFormat("{0},{1}", err, this.m_wlanSensePorts[smasIndex].ActiveMask);

            for (int hd = 0; hd < activeModNumber; hd++)
            {
                 var modIdx = this.m_wlanSensePorts[smasIndex].ActiveModules[hd].Inst.ModuleIndex;
                 bool smask_good = m_smaskResults.BurstGood[modIdx];
                 int cnt = m_smaskResults.Margins[modIdx].NumMeas;
                 int bad = m_smaskResults.Margins[modIdx].BadCount;
                // This test always uses the module's own entry, even when the B2 fix below reads a
                // different entry for the data.
                if (cnt != 0)
                {
                    int hd2Mac = -1;
                    if(m_useB2HWFix)
                    {   
                        // With the fix on, results are read by loop position rather than module
                        // index. Because hd is always below activeModNumber, hd % hd2Mac equals
                        // hd. For example, modules with indexes 4 and 5 read entries 0 and 1
                        // instead of 4 and 5.
                        hd2Mac = activeModNumber;
                        // B2 when there are 2 stations on one port is giving spectral mask in 
                        // two consecutive bursts(may be that has created issue with B2 hw). 
                        // As start of spectral mask measurement is fine, we need to just repeat the readouts up to total station count
                        smask_good = m_smaskResults.BurstGood[hd % hd2Mac];
                        cnt = m_smaskResults.Margins[hd % hd2Mac].NumMeas;
                        bad = m_smaskResults.Margins[hd % hd2Mac].BadCount;
                    }
                    // The count and bad count are written before the points, so a reader knows how
                    // many pairs follow.
                    margins.AppendFormat(",{0},{1}", cnt, bad);
                    for (int i = 0; i < cnt; i++)
                    {                        
                        // Each point is written as the frequency and then the margin with its sign
                        // flipped and four decimals, so a stored margin of 3.5 is written as
                        // -3.5000. When the mask burst is bad, the same number of 9.91e37 pairs is
                        // written instead, so the pair count still matches cnt.
                        if (smask_good)
                            if(m_useB2HWFix)
                                margins.AppendFormat(",{0},{1:0.0000}",m_smaskResults.Margins[hd % hd2Mac].Freqs[i],-(m_smaskResults.Margins[hd % hd2Mac].Margins[i]));
                            else
                                margins.AppendFormat(",{0},{1:0.0000}", m_smaskResults.Margins[modIdx].Freqs[i], -(m_smaskResults.Margins[modIdx].Margins[i]));
                        else
                            margins.Append(",9.91e37,9.91e37");
                    }
                }
            }
                        
            // for debugging - not truncated
            Output.Log("Information", "", string.Format(":QCOM:WLAN:CALC:SMAS1:MARG? (not truncated) = {0}", margins));
            string retStr = margins.ToString();
            return retStr;
        }

        /// <summary>
        /// Returns "0, mask" followed by one "start, stop" pair for each set bit of the active
        /// mask. Every pair carries the same start and stop values. For example, mask 5 (binary
        /// 101) gives two identical pairs. Mask 0 gives just "0, 0". Unlike the other replies here,
        /// this one separates fields with ", ".
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SMASk:MARGin:FREQuency:ENDPoints?")]
        [Intercept("QCOM:WLAN:CALCulate:SMASk:MARGin:FREQuency:ENDPoints?")]
        public string CalcSmaskMarginFreqEndpoints(string fullText, int smasIndex)
        {
            //margin must be recalculated when SMAS1:RES is executed
            bTrigArmedOnLastCommand = false;
            int err = 1, portIdx = 0;
            // The bits are consumed by shifting right, so only the local copy changes and the
            // port's stored mask stays intact.
            int mask = this.m_wlanSensePorts[smasIndex].ActiveMask;

            string resString = ("0, " + mask.ToString());
            // analyze the input port_mask
            while (mask > 0)
            {
                if ((mask & 0x01) > 0) // if the corresponding port is active
                    // so far it can only get the same min and max freq for all the ports
                    // Since data_reset will set mask_freq_set_init again
                {
                    resString = resString + ", " + this.m_smaskResults.mask_freq_start.ToString() + ", " + this.m_smaskResults.mask_freq_stop.ToString();
                    portIdx++;
                }
                // shift for next bit
                mask >>= 1;
                err += 1;
            }
            
            return resString;
        }


        
        // ":QCOM:WLAN:CALCulate:SMASk:TRACe:POWer[:PMASk]?"
        // Intercept for X3C (single station) provided for legacy script support
        [Intercept("QCOM:WLAN:CALCulate:SMASk:TRACe:POWer[:PMASk]?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SMASk:TRACe:POWer[:PMASk]?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SMASk:TRACe:POWer[:PORT]?")]
        [Intercept("QCOM:WLAN:CALCulate:SMASk:TRACe:POWer[:PORT]?")]
        public string WlanCalculateSmasTracePower(string fullText, int smasIndex, int dut_port_mask)
        {
            bTrigArmedOnLastCommand = false;
            // The requested port mask is checked against the sense port's active mask before any
            // result is read. On failure this query replies with a three-field error, unlike the
            // two-field error used for a bad burst.
            if (!this.IsWlanSmaskTracePortMaskValid(this.m_wlanSensePorts[smasIndex].ActiveMask, dut_port_mask, "QCOM:WLAN:CALCulate:SMASk:TRACe:POWer[:PMASk]?"))
            {
                return "-1,0,9.91e37";
            }
            string res;

            int mimoPortIdx = 0;
            // The mask is turned into a port index by shifting right until it equals 1. For
            // example, mask 4 takes two shifts and gives index 2. A mask with several bits reaches
            // 1 at its highest set bit, so 6 also gives index 2. Mask 0 never reaches 1 and runs
            // out of shifts.
            while ((dut_port_mask != 1) && (mimoPortIdx < m_wlamMaxMimoChannels))
            {
                dut_port_mask >>= 1;
                mimoPortIdx++;
            }
            // Still not 1 here means the mask was 0 or needed more than m_wlamMaxMimoChannels
            // shifts.
            if (dut_port_mask != 1)
            {
                return "-1,0,9.91e37";
            }

            if (this.m_smaskResults.BurstGood[mimoPortIdx])
            {
                StringBuilder sb = new StringBuilder();
                // The reply is "0,<point count>,<powers>", with the powers joined in their default
                // string form.
                sb.AppendFormat("0,{0},{1}", m_smaskResults.Traces[mimoPortIdx].Powers.Length, String.Join(",", m_smaskResults.Traces[mimoPortIdx].Powers));
                res = sb.ToString();
            }
            else
            {
                // A bad burst for this port returns no trace data, only the -1 status and a zero
                // count.
                res = "-1,0";
            }
            return res;
        }

        // ":QCOM:WLAN:CALCulate:SMASk:TRACe:FREQuency[:PMASk]?"
        // Intercept for X3C (single station) provided for legacy script support
        [Intercept("QCOM:WLAN:CALCulate:SMASk:TRACe:FREQuency[:PMASk]?")]
        [Intercept("QCOM:WLAN:CALCulate:SMASk:TRACe:FREQuency[:PORT]?")]
        [Intercept("QCOM:WLAN:CALCulate:SMASk[:FBWidth]:TRACe:FREQuency[:PMASk]?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SMASk:TRACe:FREQuency[:PORT]?")]
        public string WlanCalculateSmaskTraceFrequencies(string fullText, int smasIndex,int dut_port_mask)
        {
            bTrigArmedOnLastCommand = false;
            // The same port-mask check and bit-to-index conversion as the power-trace query are
            // applied here.
            if (!this.IsWlanSmaskTracePortMaskValid(this.m_wlanSensePorts[smasIndex].ActiveMask, dut_port_mask, "QCOM:WLAN:CALCulate:SMASk:TRACe:FREQuency[:PMASk]?"))
            {
                return "-1,0";
            }
            string res;

            int mimoPortIdx = 0;
            while ((dut_port_mask != 1) && (mimoPortIdx < m_wlamMaxMimoChannels))
            {
                dut_port_mask >>= 1;
                mimoPortIdx++;
            }
            if (dut_port_mask != 1)
            {
                return "-1,0"; 
            }

            if (this.m_smaskResults.BurstGood[mimoPortIdx])
            {
                // The span comes from the standard of this port's own index, not from entry 0 as
                // in the margin query. It must be computed and passed to CalculateSmaskFrequencies
                // before Freqs is read on the next lines.
                double spectralMaskSpan = WlanStdToSmaskSpan(m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd ? m_wlanSenseStd[mimoPortIdx] : m_wlanSenseStdOld);
                m_smaskResults.Traces[mimoPortIdx].CalculateSmaskFrequencies(spectralMaskSpan);
                StringBuilder sb = new StringBuilder();
                // The count field reports Powers.Length, the number of power points, followed by
                // the frequency list.
                sb.AppendFormat("0,{0},{1}", m_smaskResults.Traces[mimoPortIdx].Powers.Length, String.Join(",", m_smaskResults.Traces[mimoPortIdx].Freqs));
                res = sb.ToString();
            }
            else
            {
                res = "-1,0";
            }
            return res;
        }

        // ":QCOM:WLAN:CALCulate:SMASk:TRACe:MASK[:PMASk]?"
        // Intercept for X3C (single station) provided for legacy script support
        [Intercept("QCOM:WLAN:CALCulate:SMASk:TRACe:MASK[:PMASk]?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SMASk:TRACe:MASK[:PMASk]?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:SMASk:TRACe:MASK[:PORT]?")]
        [Intercept("QCOM:WLAN:CALCulate:SMASk:TRACe:MASK[:PORT]?")]
        public string WlanCalculateSmaskTraceMask(string fullText, int smasIndex, int dut_port_mask)
        {
            bTrigArmedOnLastCommand = false;
            if (!this.IsWlanSmaskTracePortMaskValid(this.m_wlanSensePorts[smasIndex].ActiveMask, dut_port_mask, "QCOM:WLAN:CALCulate:SMASk:TRACe:MASK[:PMASk]?"))
            {
                return "-1,0";
            }
            string res;

            int mimoPortIdx = 0;
            while ((dut_port_mask != 1) && (mimoPortIdx < m_wlamMaxMimoChannels))
            {
                dut_port_mask >>= 1;
                mimoPortIdx++;
            }
            if (dut_port_mask != 1)
            {
                // A mask that never reduces to a single bit gets a three-field error here. The
                // earlier validity failure, the bad-burst case and an unknown standard all use the
                // two-field "-1,0".
                return "-1,0,9.91e37";
            }



            if (this.m_smaskResults.BurstGood[mimoPortIdx])
            {
                SivPlatform.IEnhSpectralMask testMask = null;

                // The number of trace points is passed to every mask builder below.
                var ptscnt = m_smaskResults.Traces[mimoPortIdx].Powers.Length;

                var smaskstd = m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd ? m_wlanSenseStd[mimoPortIdx] : m_wlanSenseStdOld;
                // Only the band of the first entry is checked. Any band other than 2.4 GHz selects
                // the 5G mask builders.
                if (m_WlanFreqChannelBand[0] != WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz)
                {
                    // Span arguments are (base + offset) * 2. The base is 34 for 20-wide
                    // standards, 65 for 40, 125 for 80 and 250 for 160. With a zero offset these
                    // give 68, 130, 250 and 500. BG and the P standards take only the point count.
                    switch (smaskstd)
                    {
                        case "BG":
                            testMask = m_wlanSmaskFactory.Get11b(ptscnt);
                            break;
                        case "AG":
                            testMask = m_wlanSmaskFactory.Get11a5G(ptscnt, (34+this.m_wlanSemSpanOffset20) * 2);
                            break;
                        case "N20":
                            testMask = m_wlanSmaskFactory.Get11n205G(ptscnt, (34 + this.m_wlanSemSpanOffset20) * 2);
                            break;
                        case "N40":
                            testMask = m_wlanSmaskFactory.Get11n405G(ptscnt, (65 + this.m_wlanSemSpanOffset40) * 2);
                            break;
                        case "AC20":
                            testMask = m_wlanSmaskFactory.Get11ac205G(ptscnt, (34 + this.m_wlanSemSpanOffset20) * 2);
                            break;
                        case "AC40":
                            testMask = m_wlanSmaskFactory.Get11ac405G(ptscnt, (65 + this.m_wlanSemSpanOffset40) * 2);
                            break;
                        case "AC80":
                        case "ACT80":
                            testMask = m_wlanSmaskFactory.Get11ac805G(ptscnt, (125 + this.m_wlanSemSpanOffset80) * 2);
                            break;
                        case "AC160":
                            testMask = m_wlanSmaskFactory.Get11ac1605G(ptscnt, (250 + this.m_wlanSemSpanOffset160) * 2);
                            break;
                        case "AX20":
                        case "AXOFDMA20":
                            testMask = m_wlanSmaskFactory.Get11ax20(ptscnt, (34 + this.m_wlanSemSpanOffset20) * 2);
                            break;
                        case "AXOFDMA40":
                        case "AX40":
                            testMask = m_wlanSmaskFactory.Get11ax40(ptscnt, (65 + this.m_wlanSemSpanOffset40 )* 2);
                            break;
                        case "AXOFDMA80":
                        case "AX80":
                        case "AXT80":
                            testMask = m_wlanSmaskFactory.Get11ax80(ptscnt, (125 + this.m_wlanSemSpanOffset80) * 2);
                            break;
                        case "AXOFDMA160":
                        case "AX160":
                            testMask = m_wlanSmaskFactory.Get11ax160(ptscnt, (250 + this.m_wlanSemSpanOffset160) * 2);
                            break;
                        case "P5":
                            testMask = m_wlanSmaskFactory.Get11p5(ptscnt);
                            break;
                        case "P10":
                        case "JP10":
                            testMask = m_wlanSmaskFactory.Get11p10(ptscnt);
                            break;
                        case "P20":
                            testMask = m_wlanSmaskFactory.Get11p20(ptscnt);
                            break;
                        default:
                            testMask = null;
                            break;
                    }
                }
                else
                {
                    // In the 2.4 GHz branch, AG, N20, N40, AC20 and AC40 use the 2G builders.
                    // AC80, AC160, the AX variants and the P standards use the same builders as
                    // the other branch.
                    switch (smaskstd)
                    {
                        case "BG":
                            testMask = m_wlanSmaskFactory.Get11b(ptscnt);
                            break;
                        case "AG":
                            testMask = m_wlanSmaskFactory.Get11a2G(ptscnt, (34 + this.m_wlanSemSpanOffset20 )* 2);
                            break;
                        case "N20":
                            testMask = m_wlanSmaskFactory.Get11n202G(ptscnt, (34 + this.m_wlanSemSpanOffset20 )* 2);
                            break;
                        case "N40":
                            testMask = m_wlanSmaskFactory.Get11n402G(ptscnt, (65 + this.m_wlanSemSpanOffset40 )* 2);
                            break;
                        case "AC20":
                            testMask = m_wlanSmaskFactory.Get11ac202G(ptscnt, (34 + this.m_wlanSemSpanOffset20 )* 2);
                            break;
                        case "AC40":
                            testMask = m_wlanSmaskFactory.Get11ac402G(ptscnt, (65 + this.m_wlanSemSpanOffset40) * 2);
                            break;
                        case "AC80":
                        case "ACT80":
                            testMask = m_wlanSmaskFactory.Get11ac805G(ptscnt, (125 + this.m_wlanSemSpanOffset80) * 2);
                            break;
                        case "AC160":
                            testMask = m_wlanSmaskFactory.Get11ac1605G(ptscnt, (250 + this.m_wlanSemSpanOffset160) * 2);
                            break;
                        case "AXOFDMA20":
                        case "AX20":
                            testMask = m_wlanSmaskFactory.Get11ax20(ptscnt, (34 + this.m_wlanSemSpanOffset20) * 2);
                            break;
                        case "AXOFDMA40":
                        case "AX40":
                            testMask = m_wlanSmaskFactory.Get11ax40(ptscnt, (65 + this.m_wlanSemSpanOffset40) * 2);
                            break;
                        case "AXOFDMA80":
                        case "AX80":
                        case "AXT80":
                            testMask = m_wlanSmaskFactory.Get11ax80(ptscnt, (125 + this.m_wlanSemSpanOffset80) * 2);
                            break;
                        case "AXOFDMA160":
                        case "AX160":
                            testMask = m_wlanSmaskFactory.Get11ax160(ptscnt, (250 + this.m_wlanSemSpanOffset160 )* 2);
                            break;
                        case "P5":
                            testMask = m_wlanSmaskFactory.Get11p5(ptscnt);
                            break;
                        case "P10":
                        case "JP10":
                            testMask = m_wlanSmaskFactory.Get11p10(ptscnt);
                            break;
                        case "P20":
                            testMask = m_wlanSmaskFactory.Get11p20(ptscnt);
                            break;
                        default:
                            testMask = null;
                            break;
                    }
                }

                // An unrecognised standard string leaves testMask null, and the query reports
                // failure instead of calling Mask().
                if (testMask == null)
                {
                    return "-1,0";
                }
                StringBuilder sb = new StringBuilder();
                // The reply carries the trace's point count followed by the mask values from the
                // selected builder.
                sb.AppendFormat("0,{0},{1}", m_smaskResults.Traces[mimoPortIdx].Powers.Length, String.Join(",", testMask.Mask()));
                res = sb.ToString();
            }
            else
            {
                res = "-1,0";
            }
            return res;
        }

        /// <summary>
        /// Reads two binary blocks from the instruments selected by the port mask and returns
        /// interleaved 32-bit floats as "0,&lt;byte count&gt;,&lt;block&gt;". The return inside the
        /// loop means only the first selected instrument is ever read. If MaskInsts yields no
        /// instrument, the reply is "-1".
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:IQ:TRACe?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:IQ:TRACe:PMASk?")]
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:IQ:TRACe?")]
        public string WlanGetIQTrace(string fullText, int pmasIndex, int dut_port_mask)
        {

            // The port mask selects which instruments are read.
            int switchnumber = dut_port_mask;

            byte[] timed1, timed2;
            foreach (RaldaVio.InstIo x in this.m_wlanSensePorts[pmasIndex].MaskInsts(switchnumber))
            {
                // Both fetches return raw byte blocks. Each block is read as consecutive 4-byte
                // floats in the machine's byte order.
                timed1 = (((Platform.InstrumentBase)x.PlatformInst).ScpiQueryBlock("FETCh:LSEQ:ACQ1:AST1:BIQD:IAMP?", false));
                timed2 = (((Platform.InstrumentBase)x.PlatformInst).ScpiQueryBlock("FETC:LSEQ:ACQ1:AST1:BIQD:QPH?", false));

                // Only the first block is checked. A null first block ends the query with an empty
                // string rather than a status.
                if (timed1 == null)
                {
                    return "";
                }
                // The sample count comes from the first block alone, for example 4000 bytes giving
                // 1000 samples. Both blocks are read to that length.
                int sampleCount = timed1.Length / 4;
                float[] echoidata = new float[sampleCount];
                float[] echoqdata = new float[sampleCount];

                for (int idata = 0; idata < sampleCount; idata++)
                {
                    echoidata[idata] = BitConverter.ToSingle(timed1, idata * 4);
                    echoqdata[idata] = BitConverter.ToSingle(timed2, idata * 4);
                }

                // Both output arrays interleave the two blocks: even slots take samples from the
                // first block and odd slots from the second. The first array divides every value
                // by sqrt(2), about 0.7071. The second keeps the values unchanged.
                float[] IQ_real1 = new float[sampleCount * 2];
                float[] IQ_imag1 = new float[sampleCount * 2];

                for (int idata = 0; idata < sampleCount; idata++)
                {
                    IQ_real1[idata * 2] = echoidata[idata] / (float)Math.Sqrt(2);
                    IQ_real1[idata * 2 + 1] = echoqdata[idata] / (float)Math.Sqrt(2);

                    IQ_imag1[idata * 2] = echoidata[idata];
                    IQ_imag1[idata * 2 + 1] = echoqdata[idata];
                }

                    // Create a band of data to pass to IQ Tools
                    int count = timed1.Length;
                    // The output needs two floats of 4 bytes per sample, which is timed1.Length *
                    // 2 bytes. For example, 1000 samples give 8000 bytes.
                    byte[] FinalIQData = new byte[count * 2];
                    byte[] timeData = new byte[4];

                    for (int i = 0; i < sampleCount * 2; ++i)
                    {
                        // IQFormat 0 selects the sqrt(2)-scaled values, and any other value
                        // selects the unscaled ones.
                        if (IQFormat == 0)
                            timeData = BitConverter.GetBytes(IQ_real1[i]);
                        else
                            timeData = BitConverter.GetBytes(IQ_imag1[i]        );
                        // The four bytes of each float are copied to offset i * 4, so the output
                        // keeps the machine byte order of BitConverter.
                        FinalIQData[i * 4 + 0] = timeData[0];
                        FinalIQData[i * 4 + 1] = timeData[1];
                        FinalIQData[i * 4 + 2] = timeData[2];
                        FinalIQData[i * 4 + 3] = timeData[3];
                    }
                    BinaryBlock block = new BinaryBlock(FinalIQData);
                    // The byte count in the reply is the length of the payload before it is
                    // wrapped in the BinaryBlock.
                    return String.Format("0,{0},{1}", FinalIQData.Length, block);
                
            }
     


            return "-1";
        }

        /// <summary>
        /// Always returns the fixed reply "0,1, 40000000", whatever index or mask is given.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate[:FBWidth]:IQ:SRATe?")]
        public string WlanGetIQTraceSampleRate(string fullText, int pmasIndex, int dut_port_mask)
        {
            return "0,1, 40000000";
        }

        [Intercept("QCOM:WLAN:SENSe:RUTPlan?")]
        public string WlanSenseRUTPlan(string fullText, int dut_index)
        {
            bTrigArmedOnLastCommand = false;
            // The tone plan reply is built from the DUT index and the stored RU tone plan setting.
            return ActivePortResultOFDMATonePlan(dut_index, this.m_senseRUTonePlan);
        }

        #endregion
        #region Autocal & Measurement commands

        /// <summary>
        /// Each RUNit query below clears the trigger-armed flag and returns its helper's string
        /// unchanged. The integer argument is passed straight through to the helper.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:RUNit:FEC?")]
        public string WlanCalculateRUnitFEC(string fullText, int fecIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAFEC(fecIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:DCM?")]
        public string WlanCalculateRUnitDCM(string fullText, int dcmIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMADCM(dcmIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:RATE?")]
        public string WlanCalculateRUnitRate(string fullText, int rateIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMARate(rateIndex);
        }

        /// <summary>
        /// Plain, MINimum and MAXimum variants map to three separate helpers, so any combined
        /// statistics come from those helpers and not from this file.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:RUNit:EVM:CHAin?")]
        public string WlanCalculateOFDMAChainEVM(string fullText, int evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEVM(evmIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EVM:CHAin:MINimum?")]
        public string WlanCalculateOFDMAChainEVMMin(string fullText, int evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEVMMin(evmIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EVM:CHAin:MAXimum?")]
        public string WlanCalculateOFDMAChainEVMMax(string fullText, int evmIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEVMMax(evmIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EAMPlitude?")]
        public string WlanCalculateOFDMAChainEAmplitude(string fullText, int eampIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEamp(eampIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EAMPlitude:MINimum?")]
        public string WlanCalculateOFDMAChainEAmplitudeMin(string fullText, int eampIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEampMin(eampIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EAMPlitude:MAXimum?")]
        public string WlanCalculateOFDMAChainEAmplitudeMax(string fullText, int eampIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEampMax(eampIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EPHase?")]
        public string WlanCalculateOFDMAChainEPhase(string fullText, int ephaseIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEPhase(ephaseIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EPHase:MINimum?")]
        public string WlanCalculateOFDMAChainEPhaseMin(string fullText, int ephaseIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEPhaseMin(ephaseIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:EPHase:MAXimum?")]
        public string WlanCalculateOFDMAChainEPhaseMax(string fullText, int ephaseIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAEPhaseMax(ephaseIndex);
        }

        /// <summary>
        /// The power queries follow the same pattern, with average and peak each split into plain,
        /// minimum and maximum helpers.
        /// </summary>
        [Intercept("QCOM:WLAN:CALCulate:RUNit:POWer:AVERage?")]
        public string WlanCalculateOFDMAPowerAverage(string fullText, int averPowerIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAAveragePower(averPowerIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:POWer:AVERage:MINimum?")]
        public string WlanCalculateOFDMAPowerAverageMin(string fullText, int averPowerIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAAveragePowerMin(averPowerIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:POWer:AVERage:MAXimum?")]
        public string WlanCalculateOFDMAPowerAverageMax(string fullText, int averPowerIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAAveragePowerMax(averPowerIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:POWer:PEAK?")]
        public string WlanCalculateOFDMAPowerPeak(string fullText, int peakPowerIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAPeakPower(peakPowerIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:POWer:PEAK:MINimum?")]
        public string WlanCalculateOFDMAPowerPeakMin(string fullText, int peakPowerIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAPeakPowerMin(peakPowerIndex);
        }

        [Intercept("QCOM:WLAN:CALCulate:RUNit:POWer:PEAK:MAXimum?")]
        public string WlanCalculateOFDMAPowerPeakMax(string fullText, int peakPowerIndex)
        {
            bTrigArmedOnLastCommand = false;
            return ActivePortResultOFDMAPeakPowerMax(peakPowerIndex);
        }
        #endregion

        #region WlanSenseList
        [Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:COUNt")]
        public void WlanSenseListCount(int count)
        {
            // This must be the first command sent from a list since it sets up
            // the other SENSe:LIST subsystem vars.  We'll save it, and do the 'real work'
            // when the list is enabled.
            bTrigArmedOnLastCommand = false;
            // The count is only stored here. The DURation, MDURation, MOFFset and OPERation
            // setters size their arrays from their own argument counts, not from this value.
            this.m_wlanSenseListSegmentCount = count;
        }

        [Intercept(":QCOM:WLAN:SENSe:LIST:SEGMent:DURation")]
        public void WlanSenseListDuration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int count = parms.Length;
                // The old array is replaced before parsing starts. If parsing fails, earlier
                // values are lost and entries from the failing index onward stay 0.
                this.m_wlanSenseListDuration = new double[count];
                for (i = 0; i < count; i++)
                {
                    // Each text value is parsed with Double.Parse, which uses the current culture,
                    // and then scaled by timeUnitsMultiplier. For example, "2" with a multiplier
                    // of 0.001 gives 0.002.
                    this.m_wlanSenseListDuration[i] = Double.Parse(parms[i]) * this.timeUnitsMultiplier;
                }
            }
            catch
            {
                // The error names the index that failed to parse. A null parameter array also ends
                // up here, reported at index 0.
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SENSe:LIST:SEGMent:DURation at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SENSe:LIST:SEGMent:MDURation")]
        public void WlanSenseListMDuration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int count = parms.Length;
                // The measurement-duration list follows the same rules as DURation: it is replaced
                // first, each value is scaled by timeUnitsMultiplier, and the failing index is
                // reported.
                this.m_wlanSenseListMDuration = new double[count];
                for (i = 0; i < count; i++)
                {
                    this.m_wlanSenseListMDuration[i] = Double.Parse(parms[i]) * this.timeUnitsMultiplier;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SENSe:LIST:SEGMent:MDURation at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SENSe:LIST:SEGMent:MOFFset")]
        public void WlanSenseListMOffset(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int count = parms.Length;
                // The measurement-offset list follows the same rules and uses the same time-unit
                // scaling.
                this.m_wlanSenseListMOffset = new double[count];
                for (i = 0; i < count; i++)
                {
                    this.m_wlanSenseListMOffset[i] = Double.Parse(parms[i]) * this.timeUnitsMultiplier;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SENSe:LIST:SEGMent:MOFFset at index " + i.ToString());
            }
        }
        

        [Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:DINDex")]
        public void WlanSenseListDINDex(int[] values)
        {
            // Values are written into the existing array without resizing, so there must not be
            // more values than the array holds. Entries beyond the values given keep their
            // previous contents.
            int numValues = values.Length;
            for (int i = 0; i < numValues; i++)
            {
                this.m_wlanSenseListDutIndex[i] = values[i];
            }
        }

        [Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:OPERation")]
        public void WlanSenseListOperation(int[] values)
        {
            bTrigArmedOnLastCommand = false;
            int numValues = values.Length;

            
            // The operation list is replaced by a new array of exactly the given length, so
            // shorter lists drop earlier trailing entries.
            this.m_wlanSenseListSegmentOperation = new int[numValues];

            for (int i = 0; i < numValues; i++)
            {
                this.m_wlanSenseListSegmentOperation[i] = values[i];
            }
        }

        [Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:PMASk")]
        public void WlanSenseListPort(int[] dut_port_masks)
        {
            // For each segment, the mask is stored together with the Num1sInMask result.
            // m_wlanSenseListFullCount is the sum of those results over all segments.
            int maskCount = dut_port_masks.Length;
            this.m_wlanSenseListSegmentPortMask = new int[maskCount];
            this.m_wlanSenseListSegmentPortCount = new int[maskCount];
            this.m_wlanSenseListFullCount = 0;
            int port_mask = 0;

            for (int i = 0; i < maskCount; i++)
            {
                this.m_wlanSenseListSegmentPortMask[i] = dut_port_masks[i];
                this.m_wlanSenseListSegmentPortCount[i] = this.Num1sInMask(dut_port_masks[i]);
                this.m_wlanSenseListFullCount += this.Num1sInMask(dut_port_masks[i]);
                // All segment masks are OR-ed together. For example, masks {1, 3} give 3, and that
                // union becomes the active mask of m_wlanSensePorts[1].
                port_mask |= dut_port_masks[i];
            }

            WlanSetActivePortMask(port_mask, m_wlanSensePorts[1], "QCOM:WLAN:SENSe:LIST:SEGMent:PMASk");
        }
        #endregion
    }

    #endregion
}

/*
 * Handles intercepted Bluetooth SCPI commands in three groups. Per-port setters spread a parameter
 * list over the set bits of a DUT port mask. INITiate and FETCh parse an optional "(@n,m)" segment
 * list and dispatch to an OBM or SEQAN routine. CALCulate queries hand stored result sets for one
 * DUT to ActivePortResultTxAnalysis for formatting. The shared field m_btSenseStd drives every
 * choice: a standard containing "LEC" selects the OBM routines, while "BAS", "EDR" or anything
 * containing "LE" decide which result sets a query returns. Every handler except the port-mask
 * query starts by clearing bTrigArmedOnLastCommand.
 */
using System;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Walks the port mask from its lowest bit. k is the 1-based port number of the current
        /// bit, and i indexes parms and advances only on set bits, so values are consumed in port
        /// order. Example: mask 5 (binary 101) with parms [4, 0] sets port 1 to 4 and port 3 to 1,
        /// because a zero is stored as 1. A mask of zero or below skips the loop and leaves every
        /// stored count unchanged.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:AVERage:COUNt[:PMASk]")]
        [Intercept("QCOM:BT:SENSe:AVERage:COUNt:PMASk")]
        public void BtSenseAverageCount(string fullText, int pmasIndex, int dut_port_mask, int[] parms)
        {
            bTrigArmedOnLastCommand = false;

            int k = 1;
            int i = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x1) > 0)
                {
                    // If parms holds fewer values than the mask has set bits, the index error on
                    // parms is caught and that port falls back to a count of 1, so the remaining
                    // ports are still visited.
                    try
                    {
                        if (parms[i] == 0)
                        {
                            m_btSenseAverageCount[k - 1] = 1;
                        }
                        else
                        {
                            m_btSenseAverageCount[k - 1] = parms[i];
                        }
                    }
                    catch
                    {
                        m_btSenseAverageCount[k - 1] = 1;
                    }
                    i++;
                }
                k = k + 1;
                // Each shift consumes one port. The loop ends once no higher bits remain, so ports
                // above the highest set bit are never touched.
                dut_port_mask = dut_port_mask >> 1;
            }
            return;
        }

        /// <summary>
        /// Uses the same mask walk as the average-count setter and stores the address strings as
        /// given. There is no fallback here, so a parms array shorter than the number of set bits
        /// throws out of the handler after the earlier ports have already been written.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:BDADdress:PMASk")]
        [Intercept("QCOM:BT:SENSe:BDADdress[:PMASk]")]
        public void BtSenseBDaddress(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int k = 1;
            int i = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 0x1) > 0)
                {
                    m_btSenseBDaddress[k - 1] = parms[i];
                    i++;
                }
                k = k + 1;
                dut_port_mask = dut_port_mask >> 1;
            }
            return;
        }

        /// <summary>
        /// Runs a measurement over one or more list segments in two passes. First every segment's
        /// RF port is configured. Then m_txModResults is reset once and each segment is initiated
        /// in list order. bIsSourceListArmed is cleared before either pass.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:INITiate")]
        public void BtSenseInitiate(string fullText)
        {
            bTrigArmedOnLastCommand = false;
            // Sets the shared ResultBase technology flag to Interconnect before any segment is
            // configured or started.
            Platform.Ext.ResultBase.resultTechTypeFlag = Platform.Ext.ResultBase.ResultTechType.Interconnect;
            var segs = new System.Collections.Generic.List<int>();
            // Any parse failure, such as a non-numeric entry, falls back to adding segment 1.
            // Numbers parsed before the failure stay in the list, so "(@2,x)" yields segments 2
            // and 1.
            try
            {
                // A segment list is read only when the text contains "@". Example: for
                // "...INITiate (@1,3)" the substring starts two characters after "(", which skips
                // "(@", and stops before ")". That gives "1,3", which splits into segments 1 and
                // 3.
                if (fullText.Contains("@"))
                {
                    int start = fullText.IndexOf("(");
                    int len = fullText.IndexOf(")") - start;
                    string list = fullText.Substring(start + 2, len - 2);
                    Console.WriteLine(list);
                    var intstrs = list.Split(new Char[] { ',' });
                    foreach (var st in intstrs)
                    {
                        segs.Add(int.Parse(st));
                    }


                } else
                {
                    //send segment 1
                    segs.Add(1);
                }

            } catch
            {
                //send segment 1
                segs.Add(1);
            }

            bIsSourceListArmed = false;

            foreach (var seg in segs)
            {
                BtRFPortConfigurationSense(seg);
            }

            // Reset exactly once per INITiate, after all ports are configured and before the first
            // segment is initiated.
            m_txModResults.Reset();

            foreach (var seg in segs)
            {
                // The standard is tested once per segment but reads the same field each time, so a
                // single run uses the OBM routine (standard containing "LEC") or the SEQAN routine
                // for every segment. The three configuration fields are passed unchanged to each
                // call.
                if (m_btSenseStd.Contains("LEC"))
                    BtSenseInitiateObm(seg,m_btConfModulation,m_btConfigPower,m_btConfigSpectrum);
                else
                    BtSenseInitiateSeqan(seg, m_btConfModulation, m_btConfigPower, m_btConfigSpectrum);
            }

            return;


        }

        /// <summary>
        /// Parses the optional "(@...)" list the same way INITiate does, including the fallback to
        /// segment 1. It then fetches with segment 1 through the OBM or SEQAN routine, chosen by
        /// the same "LEC" test.
        /// </summary>
        [Intercept("QCOM:BT:FETCh")]
        [Intercept("QCOM:BT:SENSe:FETCh")]
        public void BtFetch(string fullText, int fetcIndex)
        {
            bTrigArmedOnLastCommand = false;
            var segs = new System.Collections.Generic.List<int>();
            try
            {
                if (fullText.Contains("@"))
                {
                    int start = fullText.IndexOf("(");
                    int len = fullText.IndexOf(")") - start;
                    string list = fullText.Substring(start + 2, len - 2);
                    Console.WriteLine(list);
                    var intstrs = list.Split(new Char[] { ',' });
                    foreach (var st in intstrs)
                    {
                        segs.Add(int.Parse(st));
                    }


                }
                else
                {
                    //send segment 1
                    segs.Add(1);
                }

            }
            catch
            {
                //send segment 1
                segs.Add(1);
            }


            if (m_btSenseStd.Contains("LEC"))
                BtFetchObm(1, m_btConfModulation, m_btConfigPower, m_btConfigSpectrum);
            else
                BtFetchSeqan(1, m_btConfModulation, m_btConfigPower, m_btConfigSpectrum);
        }



        /// <summary>
        /// Returns the active mask of the sense port at pmasIndex and leaves
        /// bTrigArmedOnLastCommand untouched. An index outside m_btSensePorts throws.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:PMASk?")]
        public int BtSensePort(string fullText, int pmasIndex)
        {
            return m_btSensePorts[pmasIndex].ActiveMask;
        }

        /// <summary>
        /// The queries share one pattern: choose result sets by m_btSenseStd, pass them with
        /// dutIndex to ActivePortResultTxAnalysis, and return an empty string for any standard that
        /// matches no branch. The first test is "BAS" or contains "LE", so an LE standard never
        /// reaches a later EDR branch. Here BAS and LE report GFSK average and peak power, and EDR
        /// reports the GFSK and DPSK average powers.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:POWer?")]
        public string BtCalculateOutputPower(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.GFSKAvgPower, m_btTxAnalysisResults.GFSKPeakPower);
            else if (m_btSenseStd == "EDR")
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDRGFSKAvgPower, m_btTxAnalysisResults.EDRDPSKAvgPower);

            return "";
        }

        [Intercept("QCOM:BT:CALCulate:MODulation:DELTa:FONE:AVERage?")]
        public string BtCalculateDeltaF1Avg(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.DeltaF1Avg);

            return "";
        }

        [Intercept("QCOM:BT:CALCulate:MODulation:DELTa:FTWO?")]
        public string BtCalculateDeltaF2Values(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.DeltaF2Avg, m_btTxAnalysisResults.MinDeltaF2Max);

            return "";
        }
        [Intercept("QCOM:BT:CALCulate:MODulation:FREQuency?")]
        public string BtCalculateCarrierFreqValues(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            return "TODO";
        }

        /// <summary>
        /// Both branches pass the same two result sets. The split only decides that a standard
        /// outside BAS, LE and EDR gets an empty reply.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:MODulation:DRIFt?")]
        public string BtCalculateDrift(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.MaxFreqDrift, m_btTxAnalysisResults.MaxDriftRate);
            else if (m_btSenseStd == "EDR")
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.MaxFreqDrift, m_btTxAnalysisResults.MaxDriftRate);

            return "";
        }

        /// <summary>
        /// BAS and LE answer with ICFT, and EDR answers with EDRFreqOffsetWi. The PPM query below
        /// selects the same sets.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:MODulation:EFRequency[:HZ]?")]
        public string BtCalculateICFTHz(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.ICFT);
            else if (m_btSenseStd == "EDR")
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDRFreqOffsetWi);

            return "";
        }

        [Intercept("QCOM:BT:CALCulate:MODulation:EFRequency:PPM?")]
        public string BtCalculateICFTPpm(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.ICFT);
            else if (m_btSenseStd == "EDR")
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDRFreqOffsetWi);

            return "";

        }

        /// <summary>
        /// Bandwidth and ACP read from the spectrum result stores m_btObwResults and
        /// m_btAcpwResults rather than m_btTxAnalysisResults. They return the same reply for BAS,
        /// LE and EDR.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:SPECtrum:BANDwidth?")]
        public string BtCalculateSpectrumBw(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btObwResults.dBBandwidth);
            else if (m_btSenseStd == "EDR")
                return ActivePortResultTxAnalysis(dutIndex, m_btObwResults.dBBandwidth);

            return "";
        }

        [Intercept("QCOM:BT:CALCulate:SPECtrum:ACP?")]
        public string BtCalculateSpectrumAcp(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "BAS" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btAcpwResults.BtPwrResults);
            else if (m_btSenseStd == "EDR")
                return ActivePortResultTxAnalysis(dutIndex, m_btAcpwResults.BtPwrResults);

            return "";
        }

        /// <summary>
        /// The EDR modulation queries and the relative-power query accept "EDR" or any standard
        /// containing "LE". "BAS" gets an empty string.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:MODulation:EDR:DEVM?")]
        public string BtCalculateModEDRDEVM(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "EDR" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDRRmsDEVM, m_btTxAnalysisResults.EDRPeakDEVM);

            return "";
        }

        [Intercept("QCOM:BT:CALCulate:MODulation:EDR:OMEGa?")]
        public string BtCalculateModEDROmega(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "EDR" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDRFreqOffsetWi, m_btTxAnalysisResults.EDRFreqOffsetWo, m_btTxAnalysisResults.EDRFreqOffsetWio);

            return "";
        }


        [Intercept("QCOM:BT:CALCulate:MODulation:EDR:PERCent?")]
        public string BtCalculateModEDRPercent(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "EDR" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDR99PctDEVM);

            return "";
        }

        [Intercept("QCOM:BT:CALCulate:POWer:EDR:RELative?")]
        public string BtCalculatePowerEDRRelative(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd == "EDR" || m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDRRelativePower);

            return "";
        }

        /// <summary>
        /// Here the LE test comes first. LE pairs ICFT with MinDeltaF2Max, BAS pairs
        /// EDRFreqOffsetWi with MinDeltaF2Max, and EDR falls through to an empty string.
        /// </summary>
        [Intercept("QCOM:BT:CALCulate:MODulation:INITial:FREQuency:OFFSet?")]
        public string BtCalculateInitialFrequencyOffset(string fullText, int dutIndex)
        {
            bTrigArmedOnLastCommand = false;
            if (m_btSenseStd.Contains("LE"))
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.ICFT, m_btTxAnalysisResults.MinDeltaF2Max);
            else if (m_btSenseStd == "BAS")
                return ActivePortResultTxAnalysis(dutIndex, m_btTxAnalysisResults.EDRFreqOffsetWi, m_btTxAnalysisResults.MinDeltaF2Max);

            return "";
        }

    }
}

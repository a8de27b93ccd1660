/*
 * Stores the per-segment settings of a WLAN sense list, with one handler for each intercepted
 * command. Each handler receives the command's parameters as a string array and rebuilds one array
 * field, where element i belongs to segment i. A command always replaces the whole list; it never
 * appends to or merges with the previous one. The boolean CONFigure lists go through Str2Bool and
 * report every rejected entry without stopping. The numeric and string lists are filled inside a
 * try block, and the first failure ends the loop with an invalid-string-data error that names the
 * failing index. Three handlers do more: STANdard sets the sense method, FREQuency derives a band
 * per segment, and NSS sets discardFirstSegment.
 */
using System;
using System.Web.Script.Serialization;
using Agilent.Interceptor.Framework;


namespace RenteNix
{
    /// <summary>
    /// Entry point for this module.  All Framework modules are children that subclass the InterceptorBehavior class.  The Interceptor class
    /// indicates that this module will publish methods that might be identical to methods that exist in teh underlying class.  This Interceptor
    /// class provides the core Framework functions CallBackMethodX(); These functions are provided for convenience so that modules targeting
    /// a scripting process can access internal methods that would otherwise not be exposed to the scripting engine.
    /// </summary>
    public partial class RaldaVio : Agilent.Interceptor.Framework.InterceptorBehavior
    {
        // --------------------------------------CONFIGURE---------------------

        [Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:MODulation")]
        public void WLanSenseListConfModulation(string[] parms)
        {
            // Every handler in this file clears this flag before doing anything else, so no
            // segment-list command leaves it set from an earlier command.
            bTrigArmedOnLastCommand = false;
            int ctr = 0;
            int cnt = parms.Length;
            // The array is reallocated to this command's parameter count, so the old list is
            // dropped. An empty command leaves an empty list rather than the previous values.
            m_wlanSenseListConfModulation = new bool[cnt];
            foreach (String parm in parms)
            {
                // A rejected entry is reported as out of range but the loop carries on, so every
                // bad entry in the command produces its own error.
                if (!Str2Bool(parm, ref m_wlanSenseListConfModulation[ctr]))
                    m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:MODulation " + parm);
                // ctr supplies the slot index that foreach does not give, keeping slot i paired
                // with parameter i.
                ctr++;
            }
        }

        /// <summary>
        /// Follows the same pattern as the MODulation handler, filling the power flag list.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:POWer")]
        public void WLanSenseListConfPower(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ctr = 0;
            int cnt = parms.Length;
            m_wlanSenseListConfPower = new bool[cnt];
            foreach (String parm in parms)
            {
                if (!Str2Bool(parm, ref m_wlanSenseListConfPower[ctr]))
                    m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:POWer " + parm);
                ctr++;
            }
        }


        /// <summary>
        /// Follows the same pattern as the MODulation handler, filling the spectral-mask flag list.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:SMASk")]
        public void WLanSenseListConfSMask(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ctr = 0;
            int cnt = parms.Length;
            m_wlanSenseListConfSmask = new bool[cnt];
            foreach (String parm in parms)
            {
                if (!Str2Bool(parm, ref m_wlanSenseListConfSmask[ctr]))
                    m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:SMASk " + parm);
                ctr++;
            }
        }

        /// <summary>
        /// Follows the same pattern as the MODulation handler, filling the EFRequency flag list.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:EFRequency")]
        public void WLanSenseListConfEFrequency(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ctr = 0;
            int cnt = parms.Length;
            m_wlanSenseListConfEFreq = new bool[cnt];
            foreach (String parm in parms)
            {
                if (!Str2Bool(parm, ref m_wlanSenseListConfEFreq[ctr]))
                    m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SENSe:LIST:SEGMent:CONFigure:EFRequency " + parm);
                ctr++;
            }
        }



        // -------------------------Other---------------------------------------
        //                        SET/GET Parameters
        // ---------------------------------------------------------------

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:PARameters:STANdard")]
        public void WlanSenseListParametersStd(string[] parms)
        {
            
            bTrigArmedOnLastCommand = false;
            // Only this handler changes m_wlanWlanSenseMethod: sending the standard list selects
            // ParamStd even if no other list is sent.
            m_wlanWlanSenseMethod = WlanSenseMethod.ParamStd;
            // Allocated before the try, so a failure part way through keeps the entries already
            // copied and leaves the rest null.
            m_wlanSenseListParameterStd = new string[parms.Length];
            int ii = 0;

            try 
            {
                for (int i =0; i<parms.Length; i++) // String type
                {
                    // i and ii advance together. ii exists so the catch block can report how far
                    // the copy got.
                    m_wlanSenseListParameterStd[i] = parms[ii];
                    // Every single quote is removed, not just the outer pair, so 'HT' and HT both
                    // become HT. A null entry makes Replace throw, which is reported at that
                    // index.
                    m_wlanSenseListParameterStd[i] = m_wlanSenseListParameterStd[i].Replace("'",""); // to support both 'HT' or HT
                    ii++;
                }

            }
            catch
            {
                // After the first failure the loop has already exited, so only one error is pushed
                // per command however many entries are bad.
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((":QCOM:WLAN:SENSe:LIST:SEGMent:PARameters:STANdard at index " + ii.ToString()));
            }
        }

        /// <summary>
        /// Both spellings of the bandwidth header route to this one handler and fill the same list.
        /// </summary>
        [Agilent.Interceptor.Framework.Intercept(@"QCOM:WLAN:SENSe:LIST:SEGMent:FREQuency:BANDwidth")]
        [Agilent.Interceptor.Framework.Intercept(@"QCOM:WLAN:SENSe:LIST:SEGMent:FREQuency:BWIDth")]
        public void WlanSenseListBW(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                // Allocated inside the try, before the loop, so on failure earlier entries stay
                // parsed and later ones stay 0.
                m_wlanSenseListBandwidth = new double[cnt];
                for (int i = 0; i < cnt; i++) // Double
                {
                    // Each value is parsed as an integer and then widened to double, with no unit
                    // multiplier. For example, "20" is stored as 20.0, while "20.5" or "20e6"
                    // throws and is reported at that index.
                    m_wlanSenseListBandwidth[i] = Int32.Parse(parms[i]);
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(
                    @":QCOM:WLAN:SENSe:LIST:SEGMent:FREQuency:BWIDth at index " + ii.ToString());
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:PBONd")]
        public void WlanSenseListPBond(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListPBond = new int[cnt];
                for (int i = 0; i < cnt; i++) // int
                {
                    // Integer parse: "2" is stored as 2, while "2.0" or an empty string throws and
                    // ends the loop.
                    m_wlanSenseListPBond[i] = Int32.Parse(parms[i]);
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((":QCOM:WLAN:SENSe:LIST:SEGMent:PBONd at index " + ii.ToString()));
            }
        }



        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:MCS")]
        public void WlanSenseListMCS(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListMCS = new int[cnt];
                for (int i = 0; i < cnt; i++) // int
                {
                    // Same integer parsing as PBONd. The catch reports the position of the first
                    // value that is not a whole number.
                    m_wlanSenseListMCS[i] = Int32.Parse(parms[i]);
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((":QCOM:WLAN:SENSe:LIST:SEGMent:MCS at index " + ii.ToString()));
            }
        }


        [Agilent.Interceptor.Framework.Intercept(@"QCOM:WLAN:SENSe:LIST:SEGMent:NSS")]
        public void WlanSenseListNSS(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListNSS = new int[cnt];
                for (int i = 0; i < cnt; i++) // int
                {
                    // NSS values are whole numbers. Parsing stops at the first one that is not.
                    m_wlanSenseListNSS[i] = Int32.Parse(parms[i]);
                    ii++;
                }

                // Only the first segment decides the flag. For example, "0,1,2" sets
                // discardFirstSegment and "1,1,2" clears it. An empty list makes this index throw,
                // which the catch reports at index 0 and which leaves the flag unchanged.
                if (m_wlanSenseListNSS[0] == 0)
                {
                    discardFirstSegment = true;
                }
                else
                {
                    discardFirstSegment = false;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((":QCOM:WLAN:SENSe:LIST:SEGMent:NSS at index " + ii.ToString()));
            }
        }


        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:FREQuency[:CENTer]")]
        public void WlanSenseListFrequency(string[] parms)
        {
            // ii is declared before the flag is cleared, but that order has no effect because both
            // happen before the try.
            int ii = 0;
            bTrigArmedOnLastCommand = false;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListFrequency = new double[cnt];
                // The band array is allocated alongside the frequencies, so the two always have
                // the same length.
                m_WlanFreqChannelBand = new WlanFreqChannelBand[cnt];

                for (int i = 0; i < cnt; i++) // Double
                {
                    // freqUnitsMultiplier scales the parsed number into the hertz values compared
                    // below. For example, with a multiplier of 1, "2412e6" becomes 2.412e9.
                    // Parsing uses the current culture's number format.
                    m_wlanSenseListFrequency[i] = Double.Parse(parms[i]) * freqUnitsMultiplier;
                    // ii counts parsed entries, so if a later entry fails, the catch names that
                    // entry's position.
                    ii++;

                    // Bands are chosen from the scaled value. 5.18e9 falls in (3e9, 5.945e9) and
                    // gets the 5 GHz band. 2.412e9 is below 3e9 and gets 2.4 GHz. 6.1e9 is in
                    // [5.945e9, 8e9) and gets 6 GHz.
                    if (m_wlanSenseListFrequency[i] > 3e9 && m_wlanSenseListFrequency[i] < 5.945e9) // 3GHz to match the query function
                    {
                        m_WlanFreqChannelBand[i] = WlanFreqChannelBand.WlanFreqChannelBand_5GHz;
                    }
                    else if (m_wlanSenseListFrequency[i] < 3e9)
                    {
                        m_WlanFreqChannelBand[i] = WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz;
                    }
                    else if (m_wlanSenseListFrequency[i] >= 5.945e9 && m_wlanSenseListFrequency[i] < 8e9)
                    {
                        // A value of exactly 3e9, or 8e9 and above, matches no branch. Its band
                        // slot then keeps the enum's default (zero) value.
                        m_WlanFreqChannelBand[i] = WlanFreqChannelBand.WlanFreqChannelBand_6GHz;
                    }
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((":QCOM:WLAN:SENSe:LIST:SEGMent:FREQuency at index " + ii.ToString()));
            }

        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:POWer:REFerence[:LEVel]")]
        public void WlanSenseListRefLevel(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListRefLevel = new double[cnt];
                for (int i = 0; i < cnt; i++) // Double
                {
                    // Stored as parsed, with no unit multiplier. For example, "-10.5" becomes
                    // -10.5.
                    m_wlanSenseListRefLevel[i] = Double.Parse(parms[i]);
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((":QCOM:WLAN:SENSe:LIST:SEGMent:POWer:REFerence[:LEVel] at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:TRIGger:LEVel")]
        public void WlanSenseListTriggerLevel(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListTriggerLevel = new double[cnt];
                for (int i = 0; i < cnt; i++) // double
                {
                    // Trigger levels are stored as parsed with Double.Parse, without any unit
                    // scaling.
                    m_wlanSenseListTriggerLevel[i] = Double.Parse(parms[i]);
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((":QCOM:WLAN:SENSe:LIST:SEGMent:TRIGger:LEVel at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:TRIGger:OFFSet")]
        public void WlanSenseListTriggerOffset(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListTriggerOffset = new double[cnt];
                for (int i = 0; i < cnt; i++) // double
                {
                    // timeUnitsMultiplier scales each offset, so the stored value depends on the
                    // current time-unit setting when this command runs.
                    m_wlanSenseListTriggerOffset[i] = Double.Parse(parms[i]) * timeUnitsMultiplier;
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:LIST:SEGMent:TRIGger:OFFset at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:AVERage:COUNt")]
        public void WlanSenseListAverageCount(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListAverageCount = new int[cnt];
                for (int i = 0; i < cnt; i++) // int
                {
                    // Counts must be whole numbers. Parsing stops at the first one that is not.
                    m_wlanSenseListAverageCount[i] = Int32.Parse(parms[i]);
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:LIST:SEGMent:AVERage:COUNt at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:LINK")]
        public void WlanSenseListSegmentLink(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListSegmentLink = new string[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    // Link entries are copied as received: no parsing, no trimming and no quote
                    // stripping, unlike the standard list.
                    m_wlanSenseListSegmentLink[i] = parms[i];
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:LIST:SEGMent:LINK at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:PPDU")]
        public void WlanSenseListSegmentPPDU(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListSegmentPPDU = new string[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    // PPDU entries are stored as received. Any quotes around them stay part of the
                    // value.
                    m_wlanSenseListSegmentPPDU[i] = parms[i];
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:LIST:SEGMent:PPDU at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:FEC")]
        public void WlanSenseListSegmentFEC(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListSegmentFEC = new string[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    // FEC entries are copied verbatim. No check is made against a set of allowed
                    // values.
                    m_wlanSenseListSegmentFEC[i] = parms[i];
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:LIST:SEGMent:FEC at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:DCM")]
        public void WlanSenseListSegmentDCM(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListSegmentDCM = new int[cnt];
                for (int i = 0; i < cnt; i++) // int
                {
                    // DCM values are parsed as whole numbers. For example, "1" is stored as 1, and
                    // anything non-numeric ends the loop with an error.
                    m_wlanSenseListSegmentDCM[i] = Int32.Parse(parms[i]);
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:LIST:SEGMent:DCM at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:EVM:OCEM")]
        public void WlanSenseListSegmentEvmOcem(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListSegmentEvmOcem = new string[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    // The OCEM entries are stored as received, one string per segment.
                    m_wlanSenseListSegmentEvmOcem[i] = parms[i];
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:EVM:OCEM at index " + ii.ToString()));
            }
        }

        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:CFO:OEM")]
        public void WlanSenseListSegmentCfoOem(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                m_wlanSenseListSegmentCfoOem = new string[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    // The CFO OEM entries are stored as received, one string per segment.
                    m_wlanSenseListSegmentCfoOem[i] = parms[i];
                    ii++;
                }

            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:CFO:OEM at index " + ii.ToString()));
            }
        }



        [Agilent.Interceptor.Framework.Intercept(@":QCOM:WLAN:SENSe:LIST:SEGMent:SMASk:CLASs")]
        public void WlanSenseListSegmentSmaskClass(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int ii = 0;
            try
            {
                int cnt = parms.Length;
                // The SMASk CLASs command fills m_wlanSenseListSegmentSemPowerClass. Code reading
                // the class values must use that field.
                m_wlanSenseListSegmentSemPowerClass = new string[cnt];
                for (int i = 0; i < cnt; i++)
                {
                    // Class entries are copied verbatim, quotes included, one per segment.
                    m_wlanSenseListSegmentSemPowerClass[i] = parms[i];
                    ii++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData
                ((@":QCOM:WLAN:SENSe:LIST:SEGMent:SMASk:CLASs at index " + ii.ToString()));
            }
        }
    }
}
